/*
 * Holds the view models and small parameter carriers for the quality-history screens.
 * GridSegundoHistoricoModel is one row of the pieces grid and GridTerceroHistoricoModel one row of
 * the measurements grid. Most of their properties have a backing field and raise PropertyChanged
 * through a CallerMemberName helper, so bound controls refresh when they are assigned. Two
 * DataGridStyleSelector subclasses read the pintarRojo and pintarNaranja flags of those rows to
 * pick a red, orange or normal cell border. JsonIgnore marks computed or display-only members so
 * Newtonsoft serialization skips them. The remaining classes are plain constructor-filled holders
 * that pass ids, filters and flags between screens.
 */
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;

namespace FendaFen.Portable.Models.HistoricoCalidad
{
    /// <summary>
    /// Row of the pieces grid. Properties with a backing field notify on every set, while the plain
    /// auto-properties further down (validadas, sinValidar, nombreMaquina, idMaquina) raise
    /// nothing, so changing those after binding does not refresh the UI.
    /// </summary>
    public class GridSegundoHistoricoModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept as a string, not a number. It is also the suffix shown by the computed pieza
        /// property.
        /// </summary>
        private string _cantidad;
        public string cantidad
        {
            get => _cantidad;
            set
            {

                _cantidad = value;
                // Raised on every assignment, even when the value is unchanged; only seleccionado
                // compares before notifying.
                NotifyPropertyChanged();
            }
        }

        private string _valores;
        public string valores
        {
            get => _valores;
            set
            {

                _valores = value;
                NotifyPropertyChanged();
            }
        }

        private int _frecuencia;
        public int frecuencia
        {
            get => _frecuencia;
            set
            {

                _frecuencia = value;
                NotifyPropertyChanged();
            }
        }

        private int _idOFs_Operacion;
        public int idOFs_Operacion
        {
            get => _idOFs_Operacion;
            set
            {

                _idOFs_Operacion = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Built on each read as the localized piece word, a space and cantidad. With cantidad "3"
        /// the result is that word followed by " 3"; a null cantidad leaves only the word and a
        /// trailing space. The cantidad setter notifies only "cantidad", so bindings on pieza are
        /// not told to re-read.
        /// </summary>
        [JsonIgnore]
        public string pieza => Idiomas.LangFile.Pieza + " " + cantidad;

        private bool _esPrimeraPiezaOk;
        public bool esPrimeraPiezaOk
        {
            get => _esPrimeraPiezaOk;
            set
            {

                _esPrimeraPiezaOk = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Read by MyCellDecorationStyleSelectorHistoricoCalidadPiezas, where red takes precedence:
        /// with both flags true the row gets RojoStyle.
        /// </summary>
        private bool _pintarRojo;
        public bool pintarRojo
        {
            get => _pintarRojo;
            set
            {

                _pintarRojo = value;
                NotifyPropertyChanged();
            }
        }

        private bool _pintarNaranja;
        public bool pintarNaranja
        {
            get => _pintarNaranja;
            set
            {

                _pintarNaranja = value;
                NotifyPropertyChanged();
            }
        }
        string _operario;
        public string operario
        {
            get => _operario;
            set
            {
                _operario = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// criticosOk, otrosOk and totalOk are free strings set from outside; nothing here derives
        /// totalOk from the other two.
        /// </summary>
        string _criticosOk;
        public string criticosOk
        {
            get => _criticosOk;
            set
            {
                _criticosOk = value;
                NotifyPropertyChanged();
            }
        }

        string _otrosOk;
        public string otrosOk
        {
            get => _otrosOk;
            set
            {
                _otrosOk = value;
                NotifyPropertyChanged();
            }
        }

        string _totalOk;
        public string totalOk
        {
            get => _totalOk;
            set
            {
                _totalOk = value;
                NotifyPropertyChanged();
            }
        }


        /// <summary>
        /// The nullable date and the string fechaValidacionAux below are independent fields;
        /// assigning one never updates the other.
        /// </summary>
        DateTime? _fechaValidacion;
        public DateTime? fechaValidacion
        {
            get => _fechaValidacion;
            set
            {
                _fechaValidacion = value;
                NotifyPropertyChanged();
            }
        }

        string _fechaValidacionAux;
        public string fechaValidacionAux
        {
            get => _fechaValidacionAux;
            set
            {
                _fechaValidacionAux = value;
                NotifyPropertyChanged();
            }
        }

        string _observacionResponsable;
        public string observacionResponsable
        {
            get => _observacionResponsable;
            set
            {
                _observacionResponsable = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Casing differs from the other members; bindings and JSON mapping go by this exact name.
        /// </summary>
        int _IdObservacionPiezas;
        public int IdObservacionPiezas
        {
            get => _IdObservacionPiezas;
            set
            {
                _IdObservacionPiezas = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification.
        /// </summary>
        public bool validadas { get; set; }

        public bool sinValidar { get; set; }

        public string nombreMaquina { get; set; }
        public int idMaquina { get; set; }



        bool Seleccionado;

        public bool seleccionado
        {
            get { return this.Seleccionado; }
            set
            {
                // Compares first, so assigning the current value raises no event. The property
                // name is passed explicitly here instead of relying on CallerMemberName.
                if (this.Seleccionado != value)
                {
                    this.Seleccionado = value;
                    this.NotifyPropertyChanged("seleccionado");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name. The
        /// null-conditional invoke makes the call harmless when no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Leaves every member at its default: null strings and date, zero ints, false flags.
        /// </summary>
        public GridSegundoHistoricoModel()
        {
        }
    }

    // Clase que se usa para crear la lista de mediciones que se guarda
    public class GridTerceroHistoricoModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Este booleano se establece mediante triggers en las cotas del histórico de calidad y en la auditoría por control numérico.
        /// Es el que técnicamente se establece y se utiliza para saber si el valor de la medida está o no fuera de tolerancias.
        /// </summary>
        private bool _valorFueraLimites;

        /// <summary>
        /// Indica si la medición incluye los valores tolerancia nominal, limite min y limite max para que la app
        /// se encargue de calcular si el valor está o no dentro de los límites de tolerancia.
        /// </summary>
        public bool mostrarValoresFueraLimites { get; set; }

        /// <summary>
        /// Booleano que indica si la medida es parte de una auditoria por control numérico, para que no aparezca la opción de auditarse.
        /// </summary>
        public bool esAuditoria { get; set; }
        /// <summary>
        /// Identificador que tiene la máquina a la que pertenece la cota de calidad.
        /// </summary>
        public int idMaquina { get; set; }
        /// <summary>
        /// The plain auto-properties here (critico, valor, icono, icono64) raise no
        /// PropertyChanged.
        /// </summary>
        public bool critico { get; set; }

        public string valor { get; set; }

        public string icono { get; set; }

        public string icono64 { get; set; }

        /// <summary>
        /// Booleano que técnicamente se establece y se utiliza para saber si el valor de la medida está o no fuera de tolerancias.
        /// </summary>
        public bool valorFueraLimites
        {
            // Returns the stored flag as set from outside; nothing in this class compares the
            // measurement with valorNominal, toleranciaMin or toleranciaMax.
            get => _valorFueraLimites;
            set
            {

                _valorFueraLimites = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable, so an unset date stays null rather than DateTime.MinValue.
        /// </summary>
        DateTime? _fecha;
        /// <summary>
        /// La fecha es para poder obtener en su momento la medida completa para establecer si está dentro o fuera de tolerancias.
        /// </summary>
        public DateTime? fecha
        {
            get => _fecha;
            set
            {
                _fecha = value;
                NotifyPropertyChanged();
            }
        }

        DateTime? _fechaValidacionResponsable;

        public DateTime? fechaValidacionResponsable
        {
            get => _fechaValidacionResponsable;
            set
            {
                _fechaValidacionResponsable = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// validadaResponsable and validada are ints, not booleans, so callers may store values
        /// other than 0 and 1.
        /// </summary>
        int _validadaResponsable;
        public int validadaResponsable
        {
            get => _validadaResponsable;
            set
            {
                _validadaResponsable = value;
                NotifyPropertyChanged();
            }
        }

        int _validada;
        public int validada
        {
            get => _validada;
            set
            {
                _validada = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Display-only image, kept out of JSON; icono and icono64 are the serialized string forms.
        /// </summary>
        [JsonIgnore]
        public ImageSource sourceIcono { get; set; }

        /// <summary>
        /// Tolerancia nominal utilizada para saber si la medida es correcta o no al medir.
        /// </summary>
        public double valorNominal { get; set; }

        /// <summary>
        /// Limite min de tolerancias para saber si la medida es correcta o no al medir.
        /// </summary>
        public double toleranciaMin { get; set; }

        /// <summary>
        /// Limite max de tolerancias para saber si la medida es correcta o no al medir.
        /// </summary>
        public double toleranciaMax { get; set; }

        public string utillajeNombre { get; set; }

        /// <summary>
        /// idUtillaje notifies on change, while idUtillajeNSerie and NSerieUtillajeSeleccionado
        /// below are plain properties that do not.
        /// </summary>
        int _idUtillaje;
        public int idUtillaje
        {
            get => _idUtillaje;
            set
            {
                _idUtillaje = value;
                NotifyPropertyChanged();
            }
        }

        public int idUtillajeNSerie { get; set; }

        public Models.Calidad.numSerieUtillaje NSerieUtillajeSeleccionado { get; set; }

        public bool tieneNSerieUtillaje { get; set; }

        string _medicionResponsable;
        public string medicionResponsable
        {
            get => _medicionResponsable;
            set
            {
                _medicionResponsable = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Notifies so bound input controls can switch between read-only and editable.
        /// </summary>
        bool _editable;
        public bool editable
        {
            get => _editable;
            set
            {
                _editable = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Consumed by MyCellDecorationStyleSelectorHistoricoCalidadCotas with the same
        /// red-over-orange precedence as the pieces grid.
        /// </summary>
        private bool _pintarRojo;
        public bool pintarRojo
        {
            get => _pintarRojo;
            set
            {

                _pintarRojo = value;
                NotifyPropertyChanged();
            }
        }

        private bool _pintarNaranja;
        public bool pintarNaranja
        {
            get => _pintarNaranja;
            set
            {

                _pintarNaranja = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// tieneFoto and noTieneFoto are separate fields; nothing in this class keeps them
        /// opposite, so callers must assign both.
        /// </summary>
        private bool _tieneFoto;
        public bool tieneFoto
        {
            get => _tieneFoto;
            set
            {

                _tieneFoto = value;
                NotifyPropertyChanged();
            }
        }

        private bool _noTieneFoto;
        public bool noTieneFoto
        {
            get => _noTieneFoto;
            set
            {

                _noTieneFoto = value;
                NotifyPropertyChanged();
            }
        }

        public bool dejaImagen { get; set; }

        /// <summary>
        /// foto, fotoVieja and foto64 are three independent strings; setting one never changes the
        /// others.
        /// </summary>
        string _foto;
        public string foto
        {
            get => _foto;
            set
            {
                _foto = value;
                NotifyPropertyChanged();
            }
        }

        string _fotoVieja;
        public string fotoVieja
        {
            get => _fotoVieja;
            set
            {
                _fotoVieja = value;
                NotifyPropertyChanged();
            }
        }

        string _foto64;
        public string foto64
        {
            get => _foto64;
            set
            {
                _foto64 = value;
                NotifyPropertyChanged();
            }
        }

        string _observacion;
        public string observacion
        {
            get => _observacion;
            set
            {
                _observacion = value;
                NotifyPropertyChanged();
            }
        }

        string _observacionResponsable;
        public string observacionResponsable
        {
            get => _observacionResponsable;
            set
            {
                _observacionResponsable = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// El tipo de valor indica si la medida es del tipo numérico.
        /// Los valores posibles son los siguientes:
        ///     -1 = numérico (número)
        ///     1 = booleano (0 = false, 1 = true)
        /// </summary>
        public int tipoValor { get; set; }

        /// <summary>
        /// -1 gives true, 1 gives false, and any other value (for example 0) falls back to true.
        /// For every int it is the exact negation of TipoValorBooleano.
        /// </summary>
        [JsonIgnore]
        public bool TipoValorNumerico
        {
            get
            {
                if (this.tipoValor == -1)
                {
                    return true;

                }
                else if (this.tipoValor == 1)
                {
                    return false;

                }
                else return true;
            }
        }

        /// <summary>
        /// True only when tipoValor is 1. Any other value, including unlisted ones, yields false.
        /// </summary>
        [JsonIgnore]

        public bool TipoValorBooleano
        {
            get
            {
                if (this.tipoValor == -1)
                {
                    return false;
                }
                else if (this.tipoValor == 1)
                {
                    return true;
                } else return false;
            }
        }

        [JsonIgnore]
        bool? _Checkeado;

        /// <summary>
        /// Nullable, so besides checked and unchecked there is an unset state (null), which is the
        /// initial value. The setter notifies on every assignment.
        /// </summary>
        public bool? Checkeado
        {
            get => _Checkeado;
            set
            {
                _Checkeado = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// A esta ProopertyChanged se le llama para cualquier evento del Binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Función que notifica cada cambio del Binding.
        /// </summary>
        /// <param name="propertyName">Propiedad en la que se hizo el cambio</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Same null-safe notification as in the pieces row: nothing happens when no handler is
            // attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Replacing the whole collection raises no notification; only changes inside the
        /// ObservableCollection are observable.
        /// </summary>
        public ObservableCollection<FendaFen.Portable.Models.Calidad.numSerieUtillaje> listaSerieUtillajes { get; set; }

        int _idOperarioResponsable;

        public int idOperarioResponsable
        {
            get => _idOperarioResponsable;
            set
            {
                _idOperarioResponsable = value;
                NotifyPropertyChanged();
            }
        }

        int _idOperario;
        public int idOperario
        {
            get => _idOperario;
            set
            {
                _idOperario = value;
                NotifyPropertyChanged();
            }
        }

        public bool esFuncion { get; set; }

        public string funcion { get; set; }

        public bool esFuncionEnabled { get; set; }

        /// <summary>
        /// orden, frecuencia and the id properties here are plain values with no notification.
        /// </summary>
        public int orden { get; set; }

        public int frecuencia { get; set; }

        public int idHistorico_operaciones { get; set; }

        public int idOFs_Operaciones_Valor { get; set; }

        /// <summary>
        /// Holds a media file from the media plugin; assigning it notifies so bound image controls
        /// can refresh.
        /// </summary>
        MediaFile _myMediaFile;
        public MediaFile myMediaFile
        {
            get => _myMediaFile;
            set
            {
                _myMediaFile = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Raw stored measurement; for boolean types it holds "1" or "0" as text. It has no change
        /// notification, so medicionAux bindings do not refresh on their own.
        /// </summary>
        public string medicion { get; set; }

        /// <summary>
        /// Display text derived on each read and excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public string medicionAux
        {
            get
            {
                // Only for tipoValor 1: "1" maps to the localized yes and "0" to the localized no.
                // Any other text, including null or empty, maps to the undefined label. Every
                // other tipoValor returns medicion unchanged, so "12.5" is shown as "12.5".
                if (tipoValor == 1)
                {
                    if (medicion == "1")
                    {
                        return Idiomas.LangFile.Si;
                    }
                    else if (medicion == "0")
                    {
                        return Idiomas.LangFile.No;
                    }
                    else
                    {
                        return Idiomas.LangFile.sinDefinir;
                    }
                }
                else
                {
                    return medicion;
                }
            }
        }

    }

    /// <summary>
    /// Filter arguments: a search text and a flag for showing only incorrect entries.
    /// </summary>
    public class dataFiltrar
    {
        public dataFiltrar(string palabraBuscar, bool incorrectas)
        {
            this.palabraBuscar = palabraBuscar;
            this.incorrectas = incorrectas;
        }
        public string palabraBuscar { get; set; }
        public bool incorrectas { get; set; }

    }

    public class dataFiltrarPiezas
    {
        /// <summary>
        /// The constructor takes the id first, while the properties list textoDesatendido first;
        /// callers follow the constructor order.
        /// </summary>
        public dataFiltrarPiezas(int idOfs_Operacion, string textoDesatendido)
        {
            this.idOfs_Operacion = idOfs_Operacion;
            this.textoDesatendido = textoDesatendido;
        }
        public string textoDesatendido { get; set; }
        public int idOfs_Operacion { get; set; }
    }

    public class dataFiltrarCotas
    {
        /// <summary>
        /// Bundles the filter for a measurement list. idsValores is a single string, not a
        /// collection, so any separator format is up to the caller and receiver.
        /// </summary>
        public dataFiltrarCotas(int idOfs_Operacion, string idsValores, int frecuencia, int idMaquina, bool esAuditoria)
        {
            this.idOfs_Operacion = idOfs_Operacion;
            this.idsValores = idsValores;
            this.frecuencia = frecuencia;
            this.idMaquina = idMaquina;
            this.esAuditoria = esAuditoria;
        }
        public int idOfs_Operacion { get; set; }
        public string idsValores { get; set; }
        public int frecuencia { get; set; }
        public int idMaquina { get; set; }
        public bool esAuditoria { get; set; }
    }

    /// <summary>
    /// Chooses the cell border for the pieces grid from the flags of the bound
    /// GridSegundoHistoricoModel.
    /// </summary>
    public class MyCellDecorationStyleSelectorHistoricoCalidadPiezas : DataGridStyleSelector
    {
        public DataGridBorderStyle NormalStyle { get; set; }

        public DataGridBorderStyle RojoStyle
        {
            get;
            set;
        }

        public DataGridBorderStyle NaranjaStyle
        {
            get;
            set;
        }

        public override DataGridStyle SelectStyle(object item, BindableObject container)
        {
            // The as-cast yields null for anything that is not a DataGridCellInfo instead of
            // throwing.
            var cellInfo = item as DataGridCellInfo;

            if (cellInfo != null)
            {
                var empleado = cellInfo.Item as GridSegundoHistoricoModel;

                if (empleado != null)
                {
                    // Checked before orange, so a row with both flags set is painted red.
                    if (empleado.pintarRojo)
                    {
                        return this.RojoStyle;
                    }
                    else if (empleado.pintarNaranja)
                    {
                        return this.NaranjaStyle;
                    }
                    else
                    {
                        return this.NormalStyle;
                    }
                }

                // Reached when the cell's item is not a pieces-grid row. Every fallback returns
                // NormalStyle, which is null unless it has been assigned.
                return this.NormalStyle;
            }

            return this.NormalStyle;
        }
    }

    /// <summary>
    /// Same selection logic as the pieces selector, applied to measurement rows of type
    /// GridTerceroHistoricoModel.
    /// </summary>
    public class MyCellDecorationStyleSelectorHistoricoCalidadCotas : DataGridStyleSelector
    {
        public DataGridBorderStyle NormalStyle { get; set; }

        public DataGridBorderStyle RojoStyle
        {
            get;
            set;
        }

        public DataGridBorderStyle NaranjaStyle
        {
            get;
            set;
        }

        public override DataGridStyle SelectStyle(object item, BindableObject container)
        {
            var cellInfo = item as DataGridCellInfo;

            if (cellInfo != null)
            {
                var empleado = cellInfo.Item as GridTerceroHistoricoModel;

                if (empleado != null)
                {
                    // Red is checked first, so a measurement with both flags set is painted red.
                    if (empleado.pintarRojo)
                    {
                        return this.RojoStyle;
                    }
                    else if (empleado.pintarNaranja)
                    {
                        return this.NaranjaStyle;
                    }
                    else
                    {
                        return this.NormalStyle;
                    }
                }

                return this.NormalStyle;
            }

            return this.NormalStyle;
        }
    }

    /// <summary>
    /// Pairs a measurement row with the id of the button pressed, so one object can travel as a
    /// single command parameter.
    /// </summary>
    public class modeloEnvioDatosBotonesSiNoHistorico
    {
        public GridTerceroHistoricoModel valorEnLista { get; set; }
        public int idBoton { get; set; }

        public modeloEnvioDatosBotonesSiNoHistorico(GridTerceroHistoricoModel vl, int idB)
        {
            valorEnLista = vl;
            idBoton = idB;
        }
    }

    /// <summary>
    /// Holds the same measurement rows in two forms: an observable collection for the grid and
    /// lists grouped under an int key. The constructor stores the references it is given without
    /// copying them.
    /// </summary>
    public class DataCotas
    {
        public ObservableCollection<GridTerceroHistoricoModel> gridData { get; set; }
        public Dictionary<int, List<GridTerceroHistoricoModel>> dictData { get; set; }

        public DataCotas(ObservableCollection<GridTerceroHistoricoModel> grid, Dictionary<int, List<GridTerceroHistoricoModel>> dict)
        {
            gridData = grid;
            dictData = dict;
        }
    }

    public class ModelValidacionPiezas
    {
        public int frecuencia { get; set; }
        public int idOfs_Operacion { get; set; }
        public int idOperario { get; set; }
        public int idMaquina { get; set; }
        public int idOFs_Operaciones_Valor { get; set; }
        public string observacionResponsable { get; set; }
        public bool esAuditoria { get; set; }

        /// <summary>
        /// The parameter order differs from the property order: idOFs_Operaciones_Valor is third,
        /// observacionResponsable fourth and idOperario fifth, so positional callers must follow
        /// this signature.
        /// </summary>
        public ModelValidacionPiezas(int frecuencia, int idOfs_Operacion, int idOFs_Operaciones_Valor, string observacionResponsable, int idOperario, int idMaquina, bool esAuditoria)
        {
            this.frecuencia = frecuencia;
            this.idOfs_Operacion = idOfs_Operacion;
            this.idOperario = idOperario;
            this.idOFs_Operaciones_Valor = idOFs_Operaciones_Valor;
            this.observacionResponsable = observacionResponsable;
            this.idMaquina = idMaquina;
            this.esAuditoria = esAuditoria;
        }
    }

    public class dataNuevaPieza
    {
        /// <summary>
        /// seleccionado always starts false; the other values come straight from the arguments.
        /// </summary>
        public dataNuevaPieza(int frecuencia, int idOfs_Operacion, int idMaquina, string pieza)
        {
            this.frecuencia = frecuencia;
            this.idOfs_Operacion = idOfs_Operacion;
            this.idMaquina = idMaquina;
            this.pieza = pieza;
            this.seleccionado = false;
        }
        public int frecuencia { get; set; }
        public int idOfs_Operacion { get; set; }
        public int idMaquina { get; set; }
        public string pieza { get; set; }
        public bool seleccionado { get; set; }
    }

    public class dataMaquinaModalHistoricoCalidad
    {
        /// <summary>
        /// Name and id pair for a machine choice in the modal, starting unselected.
        /// </summary>
        public dataMaquinaModalHistoricoCalidad(string nombre, int id)
        {
            this.nombre = nombre;
            this.id = id;
            this.seleccionado = false;
        }
        public string nombre { get; set; }
        public int id { get; set; }
        public bool seleccionado { get; set; }
    }

    /// <summary>
    /// Single-field holder. If it is filled by Newtonsoft deserialization, the property name must
    /// match the incoming key, so renaming it would leave valor_id at 0.
    /// </summary>
    public class valoresRecibidos
    {
        public int valor_id { get; set; }
    }
}
