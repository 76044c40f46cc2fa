/*
 * Holds the data shapes behind choosing an OF for a machine: small request objects for loading,
 * searching and saving an assignment, and OFsResponse, the grid row. In OFsResponse, public
 * wrappers sit over private auto-properties and raise PropertyChanged only when a value really
 * changes. OFsResponse also derives read-only display values from those fields: TimeSpans from
 * second counts, h:mm:ss strings, joined labels and a consumable colour. listadOF keeps rows in an
 * ObservableCollection, and MyCellDecorationStyleSelectorAsignarOF reads each grid cell's row to
 * pick a border style from cantidadPosibles. The remaining classes carry machine state,
 * ConfiguracionPegatina settings and the Datum row shape without logic.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;

using FendaFen.Portable.Models.DistribucionTiempos;

namespace FendaFen.Portable.Models.AsignarOFModel
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns false for a null or empty toCheck, whereas string.Contains treats an empty value
        /// as found. Example: "Pieza A".Contains("pie", StringComparison.OrdinalIgnoreCase) gets
        /// IndexOf 0, so true.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            if (String.IsNullOrEmpty(toCheck))
            {
                return false;
            }
            // A null source makes source?.IndexOf yield a null int?, and null >= 0 is false, so a
            // null source returns false instead of throwing.
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }

    [Serializable]
    public class OFRequestClass
    {
        public string idMaquina { get; set; }
        public string idHistoricoProcesos { get; set; }

        public OFRequestClass(string idMaquina, string idHistoricoProcesos)
        {
            this.idMaquina = idMaquina;
            this.idHistoricoProcesos = idHistoricoProcesos;
        }
    }

    /// <summary>
    /// Search criteria for the OF list; every value is set once through the constructor.
    /// </summary>
    public class OFBusquedaRequestClass
    {
        public string idMaquina { get; set; }
        public string textoBusqueda { get; set; }
        public bool soloMaqCompatibles { get; set; }
        public bool mostrarFinalizadas { get; set; }
        public bool ensennarCompatibles { get; set; }

        /// <summary>
        /// ensennarCompatibles defaults to false, so calls passing only four arguments keep that
        /// flag off.
        /// </summary>
        public OFBusquedaRequestClass(string idMaquina, string textoBusqueda, bool soloMaqCompatibles, bool mostrarFinalizadas, bool ensennarCompatibles = false)
        {
            this.idMaquina = idMaquina;
            this.textoBusqueda = textoBusqueda;
            this.soloMaqCompatibles = soloMaqCompatibles;
            this.mostrarFinalizadas = mostrarFinalizadas;
            this.ensennarCompatibles = ensennarCompatibles;
        }
    }

    /// <summary>
    /// One selectable lot/colada row; only idHistorico_piezas, lote and colada take part in JSON,
    /// because the selection property and its backing field are both marked [JsonIgnore].
    /// </summary>
    public class listaLoteColada : INotifyPropertyChanged
    {
        [JsonIgnore]
        bool Seleccionado;

        public int idHistorico_piezas { get; set; }
        public string lote { get; set; }
        public string colada { get; set; }

        [JsonIgnore]
        public bool seleccionado
        {
            get => Seleccionado;
            set
            {
                // The equality guard means writing the same value again raises no event, so a
                // two-way binding echoing its own value does not loop.
                if (Seleccionado != value)
                {
                    Seleccionado = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// [CallerMemberName] fills propertyName with the calling member's name, here
        /// "seleccionado"; with no subscribers the null-conditional call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Save request filled entirely by the constructor; apart from fecha these are public fields,
    /// which Json.NET serializes just like properties.
    /// </summary>
    public class saveOFRequestClass
    {
        public string idOperacion;
        public string idPlanificado;
        public string idMaquina;
        public string numoperario;
        public string idHistoricoProcesos;
        public int idProcesoTipo;
        public int idMantenimiento;
        public int cantidadTerminados;
        public int cantidadRechazo;
        public int cantidadPlanificado;
        public int idPlanificadoLargo;
        public bool offline;
        public string colada;
        public string nserie;
        public string lote;
        public DateTime fecha { get; set; }

        /// <summary>
        /// Stays null unless the caller passes a collection, so readers must test it before
        /// iterating.
        /// </summary>
        public ObservableCollection<DistribucionTiemposModel> asignacionMultiple;

        public bool operacionPreviaFinalizada;
        public bool operacionPreviaParada;

        public int idOperacion_Anterior;
        public int idProceso_Anterior;
        public int idHistorico_Operaciones_Anterior;
        public int piezasTerminadas_Anterior;
        public int piezasAchatarradas_Anterior;
        public int piezasApartadas_Anterior;
        public bool esSemiautomatica;
        public bool terminarOperacion_Anterior;
        public string nSerie_Anterior;
        public string colada_Anterior;
        public string lote_Anterior;

        /// <summary>
        /// Only the first fifteen arguments are required. Omitted ones take fixed defaults: fecha
        /// becomes default(DateTime), i.e. DateTime.MinValue, the *_Anterior ids -1, the *_Anterior
        /// piece counts 0, the *_Anterior strings empty, asignacionMultiple null and each optional
        /// bool false. The parameter idProcesotipo, with a lower-case t, is stored in the field
        /// idProcesoTipo.
        /// </summary>
        public saveOFRequestClass(string idOperacion, string idPlanificado, string idMaquina, string numoperario, string idHistoricoProcesos, int idProcesotipo, int idMantenimiento, int cantidadTerminados, int cantidadRechazo, int cantidadPlanificado, int idPlanificadoLargo, bool offline, string colada, string nserie, string lote, DateTime fecha = new DateTime(), ObservableCollection<DistribucionTiemposModel> asignacionMultiple = null, bool operacionPreviaFinalizada = false, bool operacionPreviaParada = false, int idOperacion_Anterior = -1, int idProceso_Anterior = -1, int idHistorico_Operaciones_Anterior = -1, int piezasTerminadas_Anterior = 0, int piezasAchatarradas_Anterior = 0, int piezasApartadas_Anterior = 0, bool esSemiautomatica = false, bool terminarOperacion_Anterior = false, string nSerie_Anterior = "", string colada_Anterior = "", string lote_Anterior = "")
        {
            this.idOperacion = idOperacion;
            this.idPlanificado = idPlanificado;
            this.idMaquina = idMaquina;
            this.numoperario = numoperario;
            this.idHistoricoProcesos = idHistoricoProcesos;
            this.idProcesoTipo = idProcesotipo;
            this.idMantenimiento = idMantenimiento;
            this.cantidadTerminados = cantidadTerminados;
            this.cantidadRechazo = cantidadRechazo;
            this.cantidadPlanificado = cantidadPlanificado;
            this.idPlanificadoLargo = idPlanificadoLargo;
            this.offline = offline;
            this.colada = colada;
            this.nserie = nserie;
            this.lote = lote;
            this.fecha = fecha;
            this.asignacionMultiple = asignacionMultiple;
            this.operacionPreviaFinalizada = operacionPreviaFinalizada;
            this.operacionPreviaParada = operacionPreviaParada;
            this.idOperacion_Anterior = idOperacion_Anterior;
            this.idProceso_Anterior = idProceso_Anterior;
            this.idHistorico_Operaciones_Anterior = idHistorico_Operaciones_Anterior;
            this.piezasTerminadas_Anterior = piezasTerminadas_Anterior;
            this.piezasAchatarradas_Anterior = piezasAchatarradas_Anterior;
            this.piezasApartadas_Anterior = piezasApartadas_Anterior;
            this.esSemiautomatica = esSemiautomatica;
            this.terminarOperacion_Anterior = terminarOperacion_Anterior;
            this.nSerie_Anterior = nSerie_Anterior;
            this.colada_Anterior = colada_Anterior;
            this.lote_Anterior = lote_Anterior;
        }
    }

    /// <summary>
    /// Row of the OF list. The region below keeps each value in a private auto-property behind a
    /// lower-case public wrapper; Json.NET by default reads and writes only public members, so
    /// incoming JSON goes through the wrappers' setters.
    /// </summary>
    [SerializableAttribute]
    public class OFsResponse :INotifyPropertyChanged
    {
        #region aportadosPorLaQueryAPI
        private int Id { get; set; }
        private string IdOperacion { get; set; }
        private string IdMaquina { get; set; }
        private string RefOF { get; set; }
        private string NombrePieza { get; set; }
        private string NombreParte { get; set; }
        private string NombrePrograma { get; set; }
        private string Cliente { get; set; }
        private string SubCliente { get; set; }
        private string Planificado { get; set; }
        private int TiempoEstimado { get; set; }
        private int TiempoPreparacion { get; set; }
        private string FechaEntrada { get; set; }
        private string FechaSalida { get; set; }
        private int IdHPFuera { get; set; }
        private bool Fuera { get; set; }
        private int PlanCorden { get; set; }
        private int PlanLorden { get; set; }
        private int OFsorden { get; set; }
        private double Cantidad { get; set; }
        private double Hechos { get; set; }
        private double HechosAnterior { get; set; }
        private DateTime FechaEntrega { get; set; }
        private int IdHistorico { get; set; }
        private int CantidadPosibles { get; set; }
        private DateTime? HoraServidor { get; set; }
        private bool Usa_Lotes { get; set; }
        private bool Solicitar_Colada { get; set; }
        private bool Solicitar_N_Serie { get; set; }
        private bool Solicitar_Lote { get; set; }
        private int CantidadConsumible { get; set; }
        private int TiempoLibreConsumible { get; set; }


        /// <summary>
        /// Every wrapper in this region follows this pattern: compare with the stored value, then
        /// store and notify only on a difference, with [CallerMemberName] supplying the wrapper's
        /// own name, here "id".
        /// </summary>
        public int id
        {
            get => Id;
            set
            {
                if (Id != value)
                {
                    Id = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string idOperacion
        {
            get => IdOperacion;
            set
            {
                if (IdOperacion != value)
                {
                    IdOperacion = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string idMaquina
        {
            get => IdMaquina;
            set
            {
                if (IdMaquina != value)
                {
                    IdMaquina = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string refOF
        {
            get => RefOF;
            set
            {
                if (RefOF != value)
                {
                    RefOF = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string nombrePieza
        {
            get => NombrePieza;
            set
            {
                if (NombrePieza != value)
                {
                    NombrePieza = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string nombreParte
        {
            get => NombreParte;
            set
            {
                if (NombreParte != value)
                {
                    NombreParte = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string nombrePrograma
        {
            get => NombrePrograma;
            set
            {
                if (NombrePrograma != value)
                {
                    NombrePrograma = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string cliente
        {
            get => Cliente;
            set
            {
                if (Cliente != value)
                {
                    Cliente = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string subCliente
        {
            get => SubCliente;
            set
            {
                if (SubCliente != value)
                {
                    SubCliente = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string planificado
        {
            get => Planificado;
            set
            {
                if (Planificado != value)
                {
                    Planificado = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int tiempoEstimado
        {
            get => TiempoEstimado;
            set
            {
                if (TiempoEstimado != value)
                {
                    TiempoEstimado = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int tiempoPreparacion
        {
            get => TiempoPreparacion;
            set
            {
                if (TiempoPreparacion != value)
                {
                    TiempoPreparacion = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string fechaEntrada
        {
            get => FechaEntrada;
            set
            {
                if (FechaEntrada != value)
                {
                    FechaEntrada = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string fechaSalida
        {
            get => FechaSalida;
            set
            {
                if (FechaSalida != value)
                {
                    FechaSalida = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int idHPFuera
        {
            get => IdHPFuera;
            set
            {
                if (IdHPFuera != value)
                {
                    IdHPFuera = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool fuera
        {
            get => Fuera;
            set
            {
                if (Fuera != value)
                {
                    Fuera = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int planCorden
        {
            get => PlanCorden;
            set
            {
                if (PlanCorden != value)
                {
                    PlanCorden = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int planLorden
        {
            get => PlanLorden;
            set
            {
                if (PlanLorden != value)
                {
                    PlanLorden = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int oFsorden
        {
            get => OFsorden;
            set
            {
                if (OFsorden != value)
                {
                    OFsorden = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Compared with exact double equality, so even a tiny difference counts as a change and
        /// notifies.
        /// </summary>
        public double cantidad
        {
            get => Cantidad;
            set
            {
                if (Cantidad != value)
                {
                    Cantidad = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double hechos
        {
            get => Hechos;
            set
            {
                if (Hechos != value)
                {
                    Hechos = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double hechosAnterior
        {
            get => HechosAnterior;
            set
            {
                if (HechosAnterior != value)
                {
                    HechosAnterior = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public DateTime fechaEntrega
        {
            get => FechaEntrega;
            set
            {
                if (FechaEntrega != value)
                {
                    FechaEntrega = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int idHistorico
        {
            get => IdHistorico;
            set
            {
                if (IdHistorico != value)
                {
                    IdHistorico = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int cantidadPosibles
        {
            get => CantidadPosibles;
            set
            {
                if (CantidadPosibles != value)
                {
                    CantidadPosibles = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The lifted != on DateTime? treats two nulls as equal, so assigning null over null raises
        /// nothing, while null against a value counts as a change.
        /// </summary>
        public DateTime? horaServidor
        {
            get => HoraServidor;
            set
            {
                if (HoraServidor != value)
                {
                    HoraServidor = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool usa_Lotes
        {
            get => Usa_Lotes;
            set
            {
                if (Usa_Lotes != value)
                {
                    Usa_Lotes = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool solicitar_Colada
        {
            get => Solicitar_Colada;
            set
            {
                if (Solicitar_Colada != value)
                {
                    Solicitar_Colada = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool solicitar_N_Serie
        {
            get => Solicitar_N_Serie;
            set
            {
                if (Solicitar_N_Serie != value)
                {
                    Solicitar_N_Serie = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool solicitar_Lote
        {
            get => Solicitar_Lote;
            set
            {
                if (Solicitar_Lote != value)
                {
                    Solicitar_Lote = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int cantidadConsumible
        {
            get => CantidadConsumible;
            set
            {
                if (CantidadConsumible != value)
                {
                    CantidadConsumible = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int tiempoLibreConsumible
        {
            get => TiempoLibreConsumible;
            set
            {
                if (TiempoLibreConsumible != value)
                {
                    TiempoLibreConsumible = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
        #region olitem
        /// <summary>
        /// Treats TiempoEstimado as seconds; for example 3725 becomes 1 hour, 2 minutes and 5
        /// seconds.
        /// </summary>
        public TimeSpan Testimado
        {
            get => TimeSpan.FromSeconds(TiempoEstimado);
        }
        /// <summary>
        /// Same conversion for the preparation time, read from TiempoPreparacion as seconds.
        /// </summary>
        public TimeSpan Tpreparacion
        {
            get => TimeSpan.FromSeconds(TiempoPreparacion);
        }
        /// <summary>
        /// Picks a colour from the consumable fields in a fixed order where the first match wins: a
        /// negative cantidadConsumible returns the same colour as the final fallback, zero returns
        /// the second, a machine outside the accepted list the third, a positive amount with
        /// tiempoLibreConsumible at or below 0 the fourth, and anything else the fallback. Because
        /// the first two tests return early, the machine test only matters when cantidadConsumible
        /// is positive.
        /// </summary>
        public Color colorConsumible
        {
            get
            {
                // Reading the colour writes "" into idMaquinas when it is null, so this getter
                // changes that property as a side effect.
                if (this.idMaquinas == null)
                    this.idMaquinas = "";

                // An empty list accepts any machine; otherwise the list is split on '/' and each
                // part compared with exact, case-sensitive equality. Example: idMaquinas "3/7"
                // with idMaquina "7" is accepted, but "3/ 7" is not, because " 7" keeps its space.
                var isAceptedMachine = this.idMaquinas == "" || this.idMaquinas.Split('/').ToList().Any(maquina => maquina == this.idMaquina);

               
                if (cantidadConsumible < 0)
                {
                    return Color.FromHex("#36A884");
                }
                else if (cantidadConsumible == 0)
                {
                    return Color.FromHex("#f16a72");
                }
                else if (!isAceptedMachine)
                {
                    return Color.FromHex("#CC8020");
                }
                else if (cantidadConsumible > 0 && tiempoLibreConsumible <= 0)
                {
                    // Example: idMaquinas "3/7", idMaquina "7", cantidadConsumible 5 and
                    // tiempoLibreConsumible 0 pass the first three tests and reach this branch.
                    return Color.FromHex("#77C3EC");
                }
                else
                {
                    return Color.FromHex("#36A884");
                }
            }
        }
        /// <summary>
        /// Slash-separated machine ids read by colorConsumible; a plain auto-property, so changing
        /// it raises no PropertyChanged.
        /// </summary>
        public string idMaquinas { get; set; }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Plain auto-properties outside the notifying pattern; secuencia feeds
        /// Secuencia_Operacion.
        /// </summary>
        public string secuencia { get; set; }
        public string nombrePlano { get; set; }
        public string refPieza { get; set; }

        /// <summary>
        /// Public parameterless constructor, which Json.NET uses when one is present; it leaves
        /// every value at its type default.
        /// </summary>
        public OFsResponse()
        { }

        /// <summary>
        /// Copies through the public setters. cantidadPosibles, horaServidor, usa_Lotes, the three
        /// solicitar_ flags, idMaquinas, nombrePlano, refPieza and observaciones are not copied and
        /// keep their defaults, so a copy shows Ttotal as 0:00:00. Passing null throws
        /// NullReferenceException at the first read.
        /// </summary>
        public OFsResponse(OFsResponse of)
        {
            this.id = of.id;
            this.idOperacion = of.idOperacion;
            this.idMaquina = of.idMaquina;
            this.refOF = of.refOF;
            this.nombrePieza = of.nombrePieza;
            this.nombreParte = of.nombreParte;
            this.nombrePrograma = of.nombrePrograma;
            this.cliente = of.cliente;
            this.subCliente = of.subCliente;
            this.planificado = of.planificado;
            this.tiempoEstimado = of.tiempoEstimado;
            this.tiempoPreparacion = of.tiempoPreparacion;
            this.fechaEntrada = of.fechaEntrada;
            this.fechaSalida = of.fechaSalida;
            this.idHPFuera = of.idHPFuera;
            this.fuera = of.fuera;
            this.planCorden = of.planCorden;
            this.planLorden = of.planLorden;
            this.oFsorden = of.oFsorden;
            this.cantidad = of.cantidad;
            this.hechos = of.hechos;
            this.hechosAnterior = of.hechosAnterior;
            this.fechaEntrega = of.fechaEntrega;
            this.idHistorico = of.idHistorico;
            this.cantidadConsumible = of.cantidadConsumible;
            this.tiempoLibreConsumible = of.tiempoLibreConsumible;
            this.secuencia = of.secuencia;
        }
        
        /// <summary>
        /// Multiplies the per-piece estimate by cantidadPosibles and formats it as hours:mm:ss,
        /// with days folded into the hour figure. Example: tiempoEstimado 90 and cantidadPosibles
        /// 50 give 4500 s, shown as "1:15:00". The hour part is unpadded and can exceed 24; a
        /// negative cantidadPosibles makes each part negative.
        /// </summary>
        public string Ttotal
        {
            get
            {
                TimeSpan total = TimeSpan.FromSeconds(Testimado.TotalSeconds * cantidadPosibles);
                return $"{total.Days * 24 + total.Hours}:{total.Minutes.ToString("D2")}:{total.Seconds.ToString("D2")}";
            }
        }
        public string observaciones { get; set; }

        /// <summary>
        /// Same format for a single piece: 90000 s is 1 day and 1 hour, shown as "25:00:00" rather
        /// than wrapping to 1:00:00.
        /// </summary>
        public string TestiamadoFormatted
        {
            get => $"{Testimado.Days * 24 + Testimado.Hours}:{Testimado.Minutes.ToString("D2")}:{Testimado.Seconds.ToString("D2")}";
        }

        /// <summary>
        /// Same hour-folding format applied to the preparation time.
        /// </summary>
        public string TpreparacionFormatted
        {
            get => $"{Tpreparacion.Days * 24 + Tpreparacion.Hours}:{Tpreparacion.Minutes.ToString("D2")}:{Tpreparacion.Seconds.ToString("D2")}";
        }

        /// <summary>
        /// Concatenation turns a null part into an empty string, so refOF "OF12" with a null
        /// cliente yields "OF12 - ".
        /// </summary>
        public string OFCliente
        {
            get => refOF + " - " + cliente;
        }

        /// <summary>
        /// Interpolation also renders null as empty: secuencia "10" with a null nombrePrograma
        /// gives "10 - ".
        /// </summary>
        public string Secuencia_Operacion
        {
            get => $"{secuencia} - {nombrePrograma}";
        }

        /// <summary>
        /// Ordinal string equality against idMaquina; two nulls compare equal and return true.
        /// </summary>
        bool isPossibleMachine(string maquina)
        {
            return (maquina == (this.idMaquina)) ? true : false;
        }
    }

    /// <summary>
    /// data is created empty in the constructor, so a fresh listadOF never holds null; as a public
    /// field it can still be replaced wholesale.
    /// </summary>
    public class listadOF
    {
        public ObservableCollection<OFsResponse> data;
        public listadOF()
        {
            data = new ObservableCollection<OFsResponse>();
        }
    }

    /// <summary>
    /// Alternative row shape whose idOperacion, idMaquina and cantidad are ints and hechos a
    /// nullable double, unlike the string and double members of OFsResponse, so rows do not move
    /// between the two without conversion.
    /// </summary>
    public class Datum
    {
        public int id { get; set; }
        public int idOperacion { get; set; }
        public string refOF { get; set; }
        public string nombrePieza { get; set; }
        public string nombreParte { get; set; }
        public string nombrePrograma { get; set; }
        public string cliente { get; set; }
        public string subCliente { get; set; }
        public string planificado { get; set; }
        public string fechaSalida { get; set; }
        public string fechaEntrada { get; set; }
        public int tiempoEstimado { get; set; }
        public int tiempoPreparacion { get; set; }
        public bool fuera { get; set; }
        public int grupo { get; set; }
        public int planCorden { get; set; }
        public int oFsorden { get; set; }
        public int cantidad { get; set; }
        public double? hechos { get; set; }
        public int idMaquina { get; set; }
        public int pos { get; set; }
    }
    /// <summary>
    /// Wrapper for a JSON object with a data array of Datum; data stays null until assigned.
    /// </summary>
    public class Root3
    {
        public List<Datum> data { get; set; }
    }
    /// <summary>
    /// The grid asks SelectStyle for a style per cell; the three styles are settable properties,
    /// and an unset one makes the selector return null.
    /// </summary>
    public class MyCellDecorationStyleSelectorAsignarOF : DataGridStyleSelector
    {
        public DataGridBorderStyle NormalStyle { get; set; }
        public DataGridBorderStyle SeleccionableStyle1 { get; set; }
        public DataGridBorderStyle SeleccionableStyle2 { get; set; }

        public override DataGridStyle SelectStyle(object item, BindableObject container)
        {
            // The as casts yield null instead of throwing, so a non-cell item or a row that is not
            // OFsResponse falls back to NormalStyle. For an OFsResponse row the two tests cover
            // every int, so one of the Seleccionable styles is returned: cantidadPosibles 3 gives
            // SeleccionableStyle1, 0 or -2 gives SeleccionableStyle2.
            DataGridCellInfo cellInfo = item as DataGridCellInfo;
            if (cellInfo != null)
            {
                OFsResponse myClass = cellInfo.Item as OFsResponse;
                if (myClass != null)
                {
                    if (myClass.cantidadPosibles > 0)
                        return this.SeleccionableStyle1;
                    else if (myClass.cantidadPosibles <= 0)
                        return this.SeleccionableStyle2;
                    else
                        return this.NormalStyle;
                }
                else
                    return this.NormalStyle;
            }
            else
                return this.NormalStyle;
        }
    }

    /// <summary>
    /// Machine state carrier: identifiers, puestoOffline, multipuesto and verLectorPegatina flags,
    /// and the current operation's state (piece counts, finished and stopped flags, nSerie, colada,
    /// lote), named like the *_Anterior parameters of saveOFRequestClass.
    /// </summary>
    public class DatosMaquinaAsignarOF
    {
        public string nombre { get; set; }
        public int id { get; set; }
        public int idProceso { get; set; }
        public int idProcesosTipo { get; set; }
        public bool puestoOffline { get; set; }
        public bool multipuesto { get; set; }
        public bool verLectorPegatina { get; set; }
        public int idOperacion { get; set; }
        public int idHistoricoOperaciones { get; set; }
        public int piezasTerminadas { get; set; }
        public int piezasAchatarradas { get; set; }
        public int piezasApartadas { get; set; }
        public bool operacionPreviaFinalizada { get; set; }
        public bool operacionPreviaParada { get; set; }
        public bool terminarOperacion { get; set; }
        public bool esSemiautomatica { get; set; }
        public string nSerie { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }
    }

    /// <summary>
    /// parametros starts as an empty list, so code can add to it or loop over it without a null
    /// check unless it is later set to null.
    /// </summary>
    public class ConfiguracionPegatina
    {
        public string separador { get; set; }
        public bool tieneSeparador { get; set; }
        public bool soloMaquinasCompatibles { get; set; }
        public bool mostrarFinalizadas { get; set; }
        public List<ParametroPegatina> parametros { get; set; } = new List<ParametroPegatina>();
    }

    /// <summary>
    /// One parameter: nombre, an int largura and a string valor; nothing here ties largura to the
    /// length of valor.
    /// </summary>
    public class ParametroPegatina
    {
        public string nombre { get; set; }
        public int largura { get; set; }
        public string  valor { get; set; }
    }
}
