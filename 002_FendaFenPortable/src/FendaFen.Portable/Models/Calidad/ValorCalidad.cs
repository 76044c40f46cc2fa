/*
 * Holds one quality-control characteristic of an operation and the measurement taken for it, as a
 * bindable model in which each public property raises PropertyChanged under its own name. The long
 * constructor copies its arguments into private fields and decodes the base64 icon into an
 * ImageSource. It then derives the numeric, boolean and text flags from tipoValor and marks the
 * current measurement red or orange by checking it against the inclusive tolerance range: red when
 * the characteristic is critical, orange otherwise. These derived flags are computed only in the
 * constructor. Later assignments to Medicion, the tolerances or tipoValor through their setters do
 * not recompute them. The parameterless constructor skips all of this and leaves every field at
 * its default.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Media.Abstractions;

namespace FendaFen.Portable.Models.Calidad
{
    /// <summary>
    /// Public properties use the lower-case names and wrap the capitalised private fields. Medicion
    /// and EsCotaActual are the reverse, with a capitalised property over a lower-case field.
    /// Bindings have to use the public names, because those are the strings passed to
    /// NotifyPropertyChanged.
    /// </summary>
    public class ValorCalidad : INotifyPropertyChanged
    {
        /// <summary>
        /// This is a plain auto-property with no change notification, so a binding on posicionFrecu
        /// does not see later assignments. Neither constructor sets it, so it starts at 0.
        /// </summary>
        public int posicionFrecu { get; set; }
        //Datos variables a modificar:

        private int Id;
        private int IdOFs_Operaciones_Valor;
        private int IdOperacion;
        private int IdHistoricoOperaciones;
        private int Orden;
        private string Valor;
        private string NombreControl;
        private string NombreTolerancia;
        private string Icono;
        private string Icono64;
        private ImageSource ImagenIcono64;
        /// <summary>
        /// Nominal value plus the two limits; the constructor treats toleranciaMin and
        /// toleranciaMax as an inclusive range when it colours a numeric measurement.
        /// </summary>
        private double ValorNominal;
        private double ToleranciaMin;
        private double ToleranciaMax;
        private string Unidades;
        private bool Critico;
        private bool EsFuncion;
        private string Funcion;
        /// <summary>
        /// Starts as the opposite of EsFuncion. After that the two are independent, because neither
        /// setter updates the other.
        /// </summary>
        private bool EsFuncionEnabled;
        private bool DejaImagen;
        private string Ruta;
        private int Utillaje;
        private string UtillajeNombre;

        /// <summary>
        /// Each frequency tier, plus Resto and CambioOperario below, is a group of one _cant and
        /// two _porcen integers. They are stored exactly as passed, with no range checks and no
        /// relationship enforced between the three.
        /// </summary>
        private int Frecuencia1_cant;
        private int Frecuencia1_porcen1;
        private int Frecuencia1_porcen2;

        private int Frecuencia2_cant;
        private int Frecuencia2_porcen1;
        private int Frecuencia2_porcen2;

        private int Frecuencia3_cant;
        private int Frecuencia3_porcen1;
        private int Frecuencia3_porcen2;

        private int Frecuencia4_cant;
        private int Frecuencia4_porcen1;
        private int Frecuencia4_porcen2;

        private int Frecuencia5_cant;
        private int Frecuencia5_porcen1;
        private int Frecuencia5_porcen2;

        private int Resto_cant;
        private int Resto_porcen1;
        private int Resto_porcen2;

        private int CambioOperario_cant;
        private int CambioOperario_porcen1;
        private int CambioOperario_porcen2;

        private int IdUtillajeNSerie;
        /// <summary>
        /// Supplied by the caller and never derived here. It is therefore not kept in step with
        /// PintarRojo or PintarNaranja, which the constructor works out from the measurement
        /// itself.
        /// </summary>
        private bool ValorFueraLimites;
        /// <summary>
        /// Type code for the measurement: 1 boolean, 2 numeric, 3 text, and -1 is handled as
        /// numeric at first. Any other code leaves all three type flags false, so none of the
        /// colouring branches runs.
        /// </summary>
        private int TipoValor;
        private int Cantidad;

        /// <summary>
        /// At most one of these three is true after the long constructor, because each comes from a
        /// distinct tipoValor comparison. Their setters do not clear the others, so exclusivity is
        /// not kept afterwards.
        /// </summary>
        private bool TipoValorNumerico;
        private bool TipoValorBooleano;
        private bool TipoValorTexto;
        private bool MostrarUtillaje;
        /// <summary>
        /// Starts as an empty collection in the long constructor but as null with the parameterless
        /// one.
        /// </summary>
        private ObservableCollection<numSerieUtillaje> SerieUtillaje;

        private string Foto;
        private string FotoVieja;
        private string Foto64;

        //Datos que se rellenan tras el primer muestreo
        private DateTime? Fecha;
        private int IdOperario;        
        private bool Validada;
        private DateTime? FechaValidada;
        private int IdOperarioValidacion;
        private string Frecuencia;

        //SelectedIndex por el tipo boolean:
        private int SelectedIndex;

        //Pintar en rojo la medicion
        private bool PintarRojo;

        //Pintar en amarillo la medicion si esta en limites de aviso
        private bool PintarNaranja;

        /// <summary>
        /// Tri-state answer for boolean characteristics: true for a stored "1", false for "0", and
        /// null when there is no usable answer.
        /// </summary>
        private bool? Checkeado;
        /// <summary>
        /// Raw measurement text as typed or stored. Numeric values may use a comma or a dot as the
        /// decimal separator, because the constructor swaps commas for dots before parsing.
        /// </summary>
        private string medicion;
        private MediaFile MyMediaFile;
        private bool TieneFoto;
        /// <summary>
        /// Derived in the constructor only from whether foto64 is non-empty. Setting foto or foto64
        /// later does not update it.
        /// </summary>
        public bool tieneFoto
        {
            get
            {
                return TieneFoto;
            }
            set
            {
                TieneFoto = value;
                NotifyPropertyChanged("tieneFoto");
            }
        }
        private string ObservacionResponsable;
        private bool? EsPrimera;
        /// <summary>
        /// Passed through unchanged. Nothing in this class looks at it when handling the
        /// measurement.
        /// </summary>
        private bool InputarSoloDecimales;

        /// <summary>
        /// Like posicionFrecu, this is an auto-property with no notification. It is set only by the
        /// long constructor's last argument.
        /// </summary>
        public int ordenOperacion { get; set; }

        /// <summary>
        /// The parameter list is positional and very long, so callers must keep the exact argument
        /// order; several neighbouring parameters share a type and would not be caught by the
        /// compiler if swapped. Steps that read earlier results, such as the type flags used for
        /// colouring, depend on the order of the statements below.
        /// </summary>
        public ValorCalidad(int id, int idOFs_Operaciones_Valor, int idOperacion, int idHistoricoOperaciones, int orden,
            string valor, string nombreControl, string nombreTolerancia, string icono, string icono64, double valorNominal, double toleranciaMin,
            double toleranciaMax, string unidades, bool critico, bool esFuncion, string funcion, bool dejaImagen, string ruta,
            int utillaje, string utillajeNombre, int frecuencia1_cant, int frecuencia1_porcen1, int frecuencia1_porcen2, int frecuencia2_cant, int frecuencia2_porcen1,
            int frecuencia2_porcen2, int frecuencia3_cant, int frecuencia3_porcen1, int frecuencia3_porcen2, int frecuencia4_cant, int frecuencia4_porcen1, int frecuencia4_porcen2,
            int frecuencia5_cant, int frecuencia5_porcen1, int frecuencia5_porcen2, int resto_cant, int resto_porcen1, int resto_porcen2,
            int cambioOperario_cant, int cambioOperario_porcen1, int cambioOperario_porcen2, string medicion, int idUtillajeNSerie, bool valorFueraLimites,
            int tipoValor, int cantidad, int idOperario, string foto, string fotoVieja, string foto64, bool inputarSoloDecimales, bool esCotaActual, string frecuencia, int tipoFrecuencia,
            int cantPiezasRevisar, string importanciaCaracteristica, bool desdeMaquina, int idVariableMaquina, string valorVariable, int idHistorico_Operaciones_Valor, int ordenOperacion)
        {
            Id = id;
            IdOFs_Operaciones_Valor = idOFs_Operaciones_Valor;
            IdOperacion = idOperacion;
            IdHistoricoOperaciones = idHistoricoOperaciones;
            Orden = orden;
            Valor = valor;
            NombreControl = nombreControl;
            NombreTolerancia = nombreTolerancia;
            Icono = icono;
            Icono64 = icono64;
            ValorNominal = valorNominal;
            ToleranciaMin = toleranciaMin;
            ToleranciaMax = toleranciaMax;
            Unidades = unidades;
            Critico = critico;
            EsFuncion = esFuncion;
            // A value computed by a function starts disabled, and a value entered by hand starts
            // enabled.
            EsFuncionEnabled = !esFuncion;
            Funcion = funcion;
            DejaImagen = dejaImagen;
            Ruta = ruta;
            Utillaje = utillaje;
            UtillajeNombre = utillajeNombre;
            Frecuencia1_cant = frecuencia1_cant;
            Frecuencia1_porcen1 = frecuencia1_porcen1;
            Frecuencia1_porcen2 = frecuencia1_porcen2;
            Frecuencia2_cant = frecuencia2_cant;
            Frecuencia2_porcen1 = frecuencia2_porcen1;
            Frecuencia2_porcen2 = frecuencia2_porcen2;
            Frecuencia3_cant = frecuencia3_cant;
            Frecuencia3_porcen1 = frecuencia3_porcen1;
            Frecuencia3_porcen2 = frecuencia3_porcen2;
            Frecuencia4_cant = frecuencia4_cant;
            Frecuencia4_porcen1 = frecuencia4_porcen1;
            Frecuencia4_porcen2 = frecuencia4_porcen2;
            Frecuencia5_cant = frecuencia5_cant;
            Frecuencia5_porcen1 = frecuencia5_porcen1;
            Frecuencia5_porcen2 = frecuencia5_porcen2;
            Resto_cant = resto_cant;
            Resto_porcen1 = resto_porcen1;
            Resto_porcen2 = resto_porcen2;
            CambioOperario_cant = cambioOperario_cant;
            CambioOperario_porcen1 = cambioOperario_porcen1;
            CambioOperario_porcen2 = cambioOperario_porcen2;
            // Assigns through the Medicion property because the parameter medicion hides the field
            // of the same name. Writing medicion = medicion here would only assign the parameter
            // to itself.
            Medicion = medicion;
            IdUtillajeNSerie = idUtillajeNSerie;
            ValorFueraLimites = valorFueraLimites;
            TipoValor = tipoValor;
            Cantidad = cantidad;
            // The flags have to be set before the colouring branches below, which read them.
            TipoValorNumerico = tipoValor == 2;
            TipoValorBooleano = tipoValor == 1;
            TipoValorTexto = tipoValor == 3;

            if (tipoValor == -1) //Si es tipo -1, al principio siempre sera numérico
            {
                TipoValorNumerico = true;
            }

            MostrarUtillaje = false;
            SerieUtillaje = new ObservableCollection<numSerieUtillaje>();

            // Convert.FromBase64String throws for a null or malformed icono64, so the long
            // constructor requires a valid base64 icon string.
            byte[] data = Convert.FromBase64String(icono64);
            // FromStream takes a factory, so every load of the image opens a new MemoryStream over
            // the same decoded byte array captured by the lambda.
            ImagenIcono64 = ImageSource.FromStream(() => new System.IO.MemoryStream(data));

            Foto = foto;
            FotoVieja = fotoVieja;
            Foto64 = foto64;
            // Only foto64 decides this. A file path in foto with an empty foto64 still gives
            // false.
            tieneFoto = !String.IsNullOrEmpty(foto64);

            Fecha = null;
            IdOperario = idOperario;
            Validada = false;
            FechaValidada = null;
            // -1 marks that no operator has validated this value yet. The parameterless
            // constructor leaves 0 here instead.
            IdOperarioValidacion = -1;
            PintarRojo = false;
            PintarNaranja = false;

            // Reads the property backing the flag set a few lines above. For example, tipoValor 1
            // makes it true, and tipoValor -1 makes it false and goes on to the numeric branch.
            if (tipoValorBooleano)
            {
                // The comparison is exact and ordinal, so "1" and "0" are the only recognised
                // answers; values such as "true" or " 1" fall to the final else.
                if (medicion == "1")
                {
                    Checkeado = true;
                }
                else if (medicion == "0")
                {
                    // A "0" answer counts as a failure of the check, coloured red when the
                    // characteristic is critical and orange otherwise.
                    Checkeado = false;
                    if (critico)
                    {
                        PintarRojo = true;
                    }
                    else
                    {
                        PintarNaranja = true;
                    }
                }
                else
                {
                    // Goes through the property setter. No handler can be attached yet during
                    // construction, so the notification has no effect.
                    checkeado = null;
                }
            }

            else if (TipoValorNumerico && !String.IsNullOrEmpty(medicion))
            {
                // Reached only for numeric values with a non-empty measurement, so an unanswered
                // numeric characteristic stays uncoloured.
                if (critico)
                {
                    // The value is parsed with the invariant culture after commas become dots.
                    // With toleranciaMin 9.8 and toleranciaMax 10.2, "10,5" parses as 10.5 and
                    // fails the upper check, so it is red. "10.2" sits on the limit and is inside.
                    // Text that is not a number makes double.Parse throw. "NaN" parses and fails
                    // both negated comparisons, so it is coloured.
                    if (!(double.Parse(medicion.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) >= toleranciaMin ) || !(double.Parse(medicion.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) <= toleranciaMax))
                    {
                            PintarRojo = true;
                    }
                }
                else
                {
                    // Same inclusive range test as the critical case, but an out-of-range value is
                    // marked orange instead of red.
                    if (!(double.Parse(medicion.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) >= toleranciaMin) || !(double.Parse(medicion.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) <= toleranciaMax))
                    {
                            PintarNaranja = true;
                    }
                }
            }

            // -1 means no picker item is selected. With the parameterless constructor this is 0
            // instead.
            SelectedIndex = -1;
            MyMediaFile = null;
            ObservacionResponsable = null;
            EsPrimera = null;
            InputarSoloDecimales = inputarSoloDecimales;
            // Runs after the boolean and numeric branches. An empty text measurement is marked
            // orange even for critical characteristics, because this check does not look at
            // critico.
            if (TipoValorTexto && String.IsNullOrEmpty(Medicion))
            {
                pintarNaranja = true;
            }

            // this. is required because the parameter has exactly the same name as the private
            // field.
            this.esCotaActual = esCotaActual;

            Frecuencia = frecuencia;
            // These assignments go through the public properties, whose names match the
            // parameters, so this. selects the property rather than the parameter.
            this.tipoFrecuencia = tipoFrecuencia;
            this.cantPiezasRevisar = cantPiezasRevisar;
            this.importanciaCaracteristica = importanciaCaracteristica;
            this.desdeMaquina = desdeMaquina;
            this.idVariableMaquina = idVariableMaquina;
            this.valorVariable = valorVariable;
            this.idHistorico_Operaciones_Valor = idHistorico_Operaciones_Valor;

            this.ordenOperacion = ordenOperacion;

        }
        public ValorCalidad()
        { }

        public int id
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
                NotifyPropertyChanged("id");
            }
        }
        public int idOFs_Operaciones_Valor
        {
            get
            {
                return IdOFs_Operaciones_Valor;
            }
            set
            {
                IdOFs_Operaciones_Valor = value;
                NotifyPropertyChanged("idOFs_Operaciones_Valor");
            }
        }
        public int idOperacion
        {
            get
            {
                return IdOperacion;
            }
            set
            {
                IdOperacion = value;
                NotifyPropertyChanged("idOperacion");
            }
        }
        public int idHistoricoOperaciones
        {
            get
            {
                return IdHistoricoOperaciones;
            }
            set
            {
                IdHistoricoOperaciones = value;
                NotifyPropertyChanged("idHistoricoOperaciones");
            }
        }
        public int orden
        {
            get
            {
                return Orden;
            }
            set
            {
                Orden = value;
                NotifyPropertyChanged("orden");
            }
        }
        public string valor
        {
            get
            {
                return Valor;
            }
            set
            {
                Valor = value;
                NotifyPropertyChanged("valor");
            }
        }
        public string nombreControl
        {
            get
            {
                return NombreControl;
            }
            set
            {
                NombreControl = value;
                NotifyPropertyChanged("nombreControl");
            }
        }
        public string nombreTolerancia
        {
            get
            {
                return NombreTolerancia;
            }
            set
            {
                NombreTolerancia = value;
                NotifyPropertyChanged("nombreTolerancia");
            }
        }
        public string icono
        {
            get
            {
                return Icono;
            }
            set
            {
                Icono = value;
                NotifyPropertyChanged("icono");
            }
        }
        public string icono64
        {
            get
            {
                return Icono64;
            }
            set
            {
                Icono64 = value;
                NotifyPropertyChanged("icono64");
            }
        }
        /// <summary>
        /// Built once by the constructor from icono64. Setting icono64 later does not rebuild it,
        /// so both have to be assigned to change the displayed icon.
        /// </summary>
        public ImageSource imagenIcono64
        {
            get
            {
                return ImagenIcono64;
            }
            set
            {
                ImagenIcono64 = value;
                NotifyPropertyChanged("imagenIcono64");
            }
        }
        public double valorNominal
        {
            get
            {
                return ValorNominal;
            }
            set
            {
                ValorNominal = value;
                NotifyPropertyChanged("valorNominal");
            }
        }
        public double toleranciaMin
        {
            get
            {
                return ToleranciaMin;
            }
            set
            {
                ToleranciaMin = value;
                NotifyPropertyChanged("toleranciaMin");
            }
        }
        public double toleranciaMax
        {
            get
            {
                return ToleranciaMax;
            }
            set
            {
                ToleranciaMax = value;
                NotifyPropertyChanged("toleranciaMax");
            }
        }
        public string unidades
        {
            get
            {
                return Unidades;
            }
            set
            {
                Unidades = value;
                NotifyPropertyChanged("unidades");
            }
        }
        public bool critico
        {
            get
            {
                return Critico;
            }
            set
            {
                Critico = value;
                NotifyPropertyChanged("critico");
            }
        }
        public bool esFuncion
        {
            get
            {
                return EsFuncion;
            }
            set
            {
                EsFuncion = value;
                NotifyPropertyChanged("esFuncion");
            }
        }
        public bool esFuncionEnabled
        {
            get
            {
                return EsFuncionEnabled;
            }
            set
            {
                EsFuncionEnabled = value;
                NotifyPropertyChanged("esFuncionEnabled");
            }  
        }
        public string funcion
        {
            get
            {
                return Funcion;
            }
            set
            {
                Funcion = value;
                NotifyPropertyChanged("funcion");
            }
        }
        public bool dejaImagen
        {
            get
            {
                return DejaImagen;
            }
            set
            {
                DejaImagen = value;
                NotifyPropertyChanged("dejaImagen");
            }
        }
        public string ruta
        {
            get
            {
                return Ruta;
            }
            set
            {
                Ruta = value;
                NotifyPropertyChanged("ruta");
            }
        }
        public int utillaje
        {
            get
            {
                return Utillaje;
            }
            set
            {
                Utillaje = value;
                NotifyPropertyChanged("utillaje");
            }
        }
        public string utillajeNombre
        {
            get
            {
                return UtillajeNombre;
            }
            set
            {
                UtillajeNombre = value;
                NotifyPropertyChanged("utillajeNombre");
            }
        }
        public int frecuencia1_cant
        {
            get
            {
                return Frecuencia1_cant;
            }
            set
            {
                Frecuencia1_cant = value;
                NotifyPropertyChanged("frecuencia1_cant");
            }
        }
        public int frecuencia1_porcen1
        {
            get
            {
                return Frecuencia1_porcen1;
            }
            set
            {
                Frecuencia1_porcen1 = value;
                NotifyPropertyChanged("frecuencia1_porcen1");
            }
        }
        public int frecuencia1_porcen2
        {
            get
            {
                return Frecuencia1_porcen2;
            }
            set
            {
                Frecuencia1_porcen2 = value;
                NotifyPropertyChanged("frecuencia1_porcen2");
            }
        }
        public int frecuencia2_cant
        {
            get
            {
                return Frecuencia2_cant;
            }
            set
            {
                Frecuencia2_cant = value;
                NotifyPropertyChanged("frecuencia2_cant");
            }
        }
        public int frecuencia2_porcen1
        {
            get
            {
                return Frecuencia2_porcen1;
            }
            set
            {
                Frecuencia2_porcen1 = value;
                NotifyPropertyChanged("frecuencia2_porcen1");
            }
        }
        public int frecuencia2_porcen2
        {
            get
            {
                return Frecuencia2_porcen2;
            }
            set
            {
                Frecuencia2_porcen2 = value;
                NotifyPropertyChanged("frecuencia2_porcen2");
            }
        }
        public int frecuencia3_cant
        {
            get
            {
                return Frecuencia3_cant;
            }
            set
            {
                Frecuencia3_cant = value;
                NotifyPropertyChanged("frecuencia3_cant");
            }
        }
        public int frecuencia3_porcen1
        {
            get
            {
                return Frecuencia3_porcen1;
            }
            set
            {
                Frecuencia3_porcen1 = value;
                NotifyPropertyChanged("frecuencia3_porcen1");
            }
        }
        public int frecuencia3_porcen2
        {
            get
            {
                return Frecuencia3_porcen2;
            }
            set
            {
                Frecuencia3_porcen2 = value;
                NotifyPropertyChanged("frecuencia3_porcen2");
            }
        }
        public int frecuencia4_cant
        {
            get
            {
                return Frecuencia4_cant;
            }
            set
            {
                Frecuencia4_cant = value;
                NotifyPropertyChanged("frecuencia4_cant");
            }
        }
        public int frecuencia4_porcen1
        {
            get
            {
                return Frecuencia4_porcen1;
            }
            set
            {
                Frecuencia4_porcen1 = value;
                NotifyPropertyChanged("frecuencia4_porcen1");
            }
        }
        public int frecuencia4_porcen2
        {
            get
            {
                return Frecuencia4_porcen2;
            }
            set
            {
                Frecuencia4_porcen2 = value;
                NotifyPropertyChanged("frecuencia4_porcen2");
            }
        }
        public int frecuencia5_cant
        {
            get
            {
                return Frecuencia5_cant;
            }
            set
            {
                Frecuencia5_cant = value;
                NotifyPropertyChanged("frecuencia5_cant");
            }
        }
        public int frecuencia5_porcen1
        {
            get
            {
                return Frecuencia5_porcen1;
            }
            set
            {
                Frecuencia5_porcen1 = value;
                NotifyPropertyChanged("frecuencia5_porcen1");
            }
        }
        public int frecuencia5_porcen2
        {
            get
            {
                return Frecuencia5_porcen2;
            }
            set
            {
                Frecuencia5_porcen2 = value;
                NotifyPropertyChanged("frecuencia5_porcen2");
            }
        }
        public int resto_cant
        {
            get
            {
                return Resto_cant;
            }
            set
            {
                Resto_cant = value;
                NotifyPropertyChanged("resto_cant");
            }
        }
        public int resto_porcen1
        {
            get
            {
                return Resto_porcen1;
            }
            set
            {
                Resto_porcen1 = value;
                NotifyPropertyChanged("resto_porcen1");
            }
        }
        public int resto_porcen2
        {
            get
            {
                return Resto_porcen2;
            }
            set
            {
                Resto_porcen2 = value;
                NotifyPropertyChanged("resto_porcen2");
            }
        }
        public int cambioOperario_cant
        {
            get
            {
                return CambioOperario_cant;
            }
            set
            {
                CambioOperario_cant = value;
                NotifyPropertyChanged("cambioOperario_cant");
            }
        }
        public int cambioOperario_porcen1
        {
            get
            {
                return CambioOperario_porcen1;
            }
            set
            {
                CambioOperario_porcen1 = value;
                NotifyPropertyChanged("cambioOperario_porcen1");
            }
        }
        public int cambioOperario_porcen2
        {
            get
            {
                return CambioOperario_porcen2;
            }
            set
            {
                CambioOperario_porcen2 = value;
                NotifyPropertyChanged("cambioOperario_porcen2");
            }
        }
        /// <summary>
        /// The property notifies as "Medicion". It does not re-run the colouring done in the
        /// constructor, so a new value leaves pintarRojo, pintarNaranja and checkeado as they were.
        /// </summary>
        public string Medicion
        {
            get
            {
                return medicion;
            }
            set
            {
                medicion = value;
                NotifyPropertyChanged("Medicion");
            }
        }
        public int idUtillajeNSerie
        {
            get
            {
                return IdUtillajeNSerie;
            }
            set
            {
                IdUtillajeNSerie = value;
                NotifyPropertyChanged("idUtillajeNSerie");
            }
        }
        public bool valorFueraLimites
        {
            get
            {
                return ValorFueraLimites;
            }
            set
            {
                ValorFueraLimites = value;
                NotifyPropertyChanged("valorFueraLimites");
            }
        }
        public int tipoValor
        {
            get
            {
                return TipoValor;
            }
            set
            {
                TipoValor = value;
                NotifyPropertyChanged("tipoValor");
            }
        }
        public int cantidad
        {
            get
            {
                return Cantidad;
            }
            set
            {
                Cantidad = value;
                NotifyPropertyChanged("cantidad");
            }
        }


        /// <summary>
        /// The setter changes only this flag. Switching type at runtime means clearing the other
        /// two flags separately.
        /// </summary>
        public bool tipoValorNumerico
        {
            get
            {
                return TipoValorNumerico;
            }
            set
            {
                TipoValorNumerico = value;
                NotifyPropertyChanged("tipoValorNumerico");
            }
        }
        public bool tipoValorBooleano
        {
            get
            {
                return TipoValorBooleano;
            }
            set
            {
                TipoValorBooleano = value;
                NotifyPropertyChanged("tipoValorBooleano");
            }
        }
        public bool tipoValorTexto
        {
            get
            {
                return TipoValorTexto;
            }
            set
            {
                TipoValorTexto = value;
                NotifyPropertyChanged("tipoValorTexto");
            }
        }
        public ObservableCollection<numSerieUtillaje> serieUtillaje
        {
            get
            {
                return SerieUtillaje;
            }
            set
            {
                SerieUtillaje = value;
                NotifyPropertyChanged("serieUtillaje");
            }
        }
        public bool mostrarUtillaje
        {
            get
            {
                return MostrarUtillaje;
            }
            set
            {
                MostrarUtillaje = value;
                NotifyPropertyChanged("mostrarUtillaje");
            }
        }
        public string foto
        {
            get
            {
                return Foto;
            }
            set
            {
                Foto = value;
                NotifyPropertyChanged("foto");
            }
        }
        public string foto64
        {
            get
            {
                return Foto64;
            }
            set
            {
                Foto64 = value;
                NotifyPropertyChanged("foto64");
            }
        }
        public string fotoVieja
        {
            get
            {
                return FotoVieja;
            }
            set
            {
                FotoVieja = value;
                NotifyPropertyChanged("fotoVieja");
            }
        }
        public DateTime? fecha
        {
            get
            {
                return Fecha;
            }
            set
            {
                Fecha = value;
                NotifyPropertyChanged("fecha");
            }
        }
        public int idOperario
        {
            get
            {
                return IdOperario;
            }
            set
            {
                IdOperario = value;
                NotifyPropertyChanged("idOperario");
            }
        }
        public bool validada
        {
            get
            {
                return Validada;
            }
            set
            {
                Validada = value;
                NotifyPropertyChanged("validada");
            }
        }
        public DateTime? fechaValidada
        {
            get
            {
                return FechaValidada;
            }
            set
            {
                FechaValidada = value;
                NotifyPropertyChanged("fechaValidada");
            }
        }
        public int idOperarioValidacion
        {
            get
            {
                return IdOperarioValidacion;
            }
            set
            {
                IdOperarioValidacion = value;
                NotifyPropertyChanged("idOperarioValidacion");
            }
        }
        public string frecuencia
        {
            get
            {
                return Frecuencia;
            }
            set
            {
                Frecuencia = value;
                NotifyPropertyChanged("frecuencia");
            }
        }
        /// <summary>
        /// Picker index for boolean characteristics. It starts at -1 and is not linked to checkeado
        /// by anything in this class.
        /// </summary>
        public int selectedIndex
        {
            get
            {
                return SelectedIndex;
            }
            set
            {
                SelectedIndex = value;
                NotifyPropertyChanged("selectedIndex");
            }
        }

        /// <summary>
        /// Red marks an out-of-range or failed value on a critical characteristic. It is set by the
        /// constructor and otherwise only changes through this setter.
        /// </summary>
        public bool pintarRojo
        {
            get
            {
                return PintarRojo;
            }
            set
            {
                PintarRojo = value;
                NotifyPropertyChanged("pintarRojo");
            }
        }
        public bool pintarNaranja
        {
            get
            {
                return PintarNaranja;
            }
            set
            {
                PintarNaranja = value;
                NotifyPropertyChanged("pintarNaranja");
            }
        }
        /// <summary>
        /// Backed by the nullable Checkeado field, so null passes through to bindings as a third,
        /// unanswered state.
        /// </summary>
        public bool? checkeado
        {
            get
            {
                return Checkeado;
            }
            set
            {
                Checkeado = value;
                NotifyPropertyChanged("checkeado");
            }
        }
        /// <summary>
        /// Holds a media file from Plugin.Media. Both constructors leave it null, so a photo only
        /// appears here once a caller assigns one.
        /// </summary>
        public MediaFile myMediaFile
        {
            get
            {
                return MyMediaFile;
            }
            set
            {
                MyMediaFile = value;
                NotifyPropertyChanged("myMediaFile");
            }
        }
        public string observacionResponsable
        {
            get
            {
                return ObservacionResponsable;
            }
            set
            {
                ObservacionResponsable = value;
                NotifyPropertyChanged("observacionResponsable");
            }
        }
        /// <summary>
        /// Nullable flag that the long constructor resets to null whatever data is passed, so it
        /// starts as unknown.
        /// </summary>
        public bool? esPrimera
        {
            get
            {
                return EsPrimera;
            }
            set
            {
                EsPrimera = value;
                NotifyPropertyChanged("esPrimera");
            }
        }
        public bool inputarSoloDecimales
        {
            get
            {
                return InputarSoloDecimales;
            }
            set
            {
                InputarSoloDecimales = value;
                NotifyPropertyChanged("inputarSoloDecimales");
            }
        }

        private bool esCotaActual;

        /// <summary>
        /// Notifies as "EsCotaActual", with the capital letter, unlike most properties in this
        /// class.
        /// </summary>
        public bool EsCotaActual
        {
            get
            {
                return esCotaActual;
            }
            set
            {
                esCotaActual = value;
                NotifyPropertyChanged("EsCotaActual");
            }
        }
        /// <summary>
        /// Neither this nor the other underscore-prefixed fields below are validated; the
        /// constructor stores its arguments unchanged through their properties.
        /// </summary>
        int _tipoFrecuencia;
        public int tipoFrecuencia
        {
            get
            {
                return _tipoFrecuencia;
            }
            set
            {
                _tipoFrecuencia = value;
                NotifyPropertyChanged("tipoFrecuencia");
            }
        }
        private int _cantPiezasRevisar;

        public int cantPiezasRevisar
        {
            get
            {
                return _cantPiezasRevisar;
            }
            set
            {
                _cantPiezasRevisar = value;
                NotifyPropertyChanged("cantPiezasRevisar");
            }
        }
        private string _importanciaCaracteristica;

        public string importanciaCaracteristica
        {
            get
            {
                return _importanciaCaracteristica;
            }
            set
            {
                _importanciaCaracteristica = value;
                NotifyPropertyChanged("importanciaCaracteristica");
            }
        }

        bool _desdeMaquina;
        public bool desdeMaquina
        {
            get
            {
                return _desdeMaquina;
            }
            set
            {
                _desdeMaquina = value;
                NotifyPropertyChanged("desdeMaquina");
            }
        }
        int _idVariableMaquina;
        public int idVariableMaquina
        {
            get
            {
                return _idVariableMaquina;
            }
            set
            {
                _idVariableMaquina = value;
                NotifyPropertyChanged("idVariableMaquina");
            }
        }

        string _valorVariable;
        public string valorVariable
        {
            get
            {
                return _valorVariable;
            }
            set
            {
                _valorVariable = value;
                NotifyPropertyChanged("valorVariable");
            }
        }

        int _idHistorico_Operaciones_Valor;
        public int idHistorico_Operaciones_Valor
        {
            get
            {
                return _idHistorico_Operaciones_Valor;
            }
            set
            {
                _idHistorico_Operaciones_Valor = value;
                NotifyPropertyChanged("idHistorico_Operaciones_Valor");
            }
        }

        /// <summary>
        /// With no subscribers the event is null. That is why every assignment made during
        /// construction raises nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass the property name explicitly, so renaming a property means updating its
        /// string too. CallerMemberName fills in the caller's name only when the argument is left
        /// out.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
