/*
 * Defines the data shapes used for perdidas, justification, validador buttons and bonos requests.
 * Request classes are filled through positional constructors, and list wrappers expose a data
 * collection for received items. ItemAsignOperacionesNew is a grid row that derives display text
 * from its date strings and raises PropertyChanged when its selection or visibility changes.
 * PerdidasGrid ties these together by toggling a row's selection each time the row is tapped in a
 * Telerik DataGrid. ItemObservacionesTipo nests into a tree through hijos.
 */
using System;
using System.Collections.ObjectModel;
using FendaFen.Portable.Auxiliares;

namespace FendaFen.Portable.Models.PerdidasModel
{
    public class MaquinaAJustificar
    {
        public int idMaquina { get; set; }
        public bool justificar { get; set; }
        
    }
    /// <summary>
    /// Carries a time window, the chosen ItemObservacionesTipo, and the machine, operation and
    /// history ids in one request.
    /// </summary>
    public class ParadaJustificadaRequest
    {
        public DateTime fechaInicio { get; set; }
        public DateTime fechaFin { get; set; }
        public ItemObservacionesTipo observacionPerdida { get; set; }
        public int idMaquina { get; set; }
        public int idOperacion { get; set; }
        public int idHistoricoOperaciones { get; set; }
    }

    [Serializable]
    public class ObservacionRequestClass
    {
        public string idMaquina { get; set; }
        public string Procesos { get; set; }
        public string idTipoPerdidaObservacion { get; set; }
        public string observacion { get; set; }
        public string idTipo { get; set; }
        public bool tieneOF { get; set; }
        /// <summary>
        /// Typed as object, so any value is accepted and Newtonsoft serializes it by its runtime
        /// type.
        /// </summary>
        public object operacion { get; set; }
        public int idHistorico_operaciones { get; set; }
        public int idOperacionCausante { get; set; }
        public int idProcesos_Tipo_Justificado { get; set; }

        /// <summary>
        /// Positional constructor. The machine, process and type ids are strings, while the history
        /// and operation ids are ints. When omitted, tieneOF defaults to false, operacion to null
        /// and idProcesos_Tipo_Justificado to 0.
        /// </summary>
        public ObservacionRequestClass(string idMaquina, string Procesos, string idTipoPerdidaObservacion, string observacion, string idTipo, int idHistorico_operaciones, int idOperacionCausante, bool tieneOF = false, object operacion = null, int idProcesos_Tipo_Justificado = 0)
        {
            this.idMaquina                  = idMaquina;
            this.Procesos                   = Procesos;
            this.idTipoPerdidaObservacion   = idTipoPerdidaObservacion;
            this.observacion                = observacion;
            this.idTipo                     = idTipo;
            this.tieneOF                    = tieneOF;
            this.operacion                  = operacion;
            this.idHistorico_operaciones    = idHistorico_operaciones;
            this.idOperacionCausante        = idOperacionCausante;
            this.idProcesos_Tipo_Justificado = idProcesos_Tipo_Justificado;
            this.idProcesos_Tipo_Justificado = idProcesos_Tipo_Justificado;
        }
    }


    [Serializable]
    public class PerdidasPorMaquinaRequest
    {
        public int idMaquina { get; set; }

        public PerdidasPorMaquinaRequest(int idMaquina)
        {
            this.idMaquina = idMaquina;
        }
    }

    /// <summary>
    /// data stays null until assigned or deserialized, since no constructor creates it.
    /// </summary>
    public class listadBotonesValidador
    {
        public ObservableCollection<ItemBotonesValidador> data;
    }

    [Serializable]
    public class ItemBotonesValidador
    {
        public bool Validador_AsignarPerdida { get; set; }
        public bool Validador_AsignarOF { get; set; }
        public bool Validador_AsignarOperario { get; set; }
        public bool Validador_Repetido { get; set; }
    }

    [Serializable]
    public class listadAsignOperacionesNew
    {
        public ObservableCollection<ItemAsignOperacionesNew> data;
        /// <summary>
        /// Starts with an empty collection, so items can be added and bound without a null check,
        /// unlike the other list wrappers here.
        /// </summary>
        public listadAsignOperacionesNew()
        {
            data = new ObservableCollection<ItemAsignOperacionesNew>();
        }
    }

    /// <summary>
    /// Row model for operation grids. Only seleccionado and visible raise PropertyChanged, so
    /// changes to any other property are not pushed to bound views.
    /// </summary>
    [Serializable]
    public class ItemAsignOperacionesNew : System.ComponentModel.INotifyPropertyChanged
    {
        public int idMaquina { get; set; }
        public string nombre_Maquina { get; set; }
        public string tipoproceso { get; set; }
        public string refOF { get; set; }
        public string refOFPrimeraLinea { get; set; }
        public string refOFSegundaLinea { get; set; }
        public string numeroPlano { get; set; }
        public string numeroPlanoPrimeraLinea { get; set; }
        public string numeroPlanoSegundaLinea { get; set; }
        public string nombrePrograma { get; set; }
        public string nombreProgramaPrimeraLinea { get; set; }
        public string nombreProgramaSegundaLinea { get; set; }
        public string fechaini { get; set; }
        public string fechafin { get; set; }
        /// <summary>
        /// Recomputed on every read: fechaini is parsed through Conversiones.stringToDate and
        /// formatted with the current culture. The empty setter discards assignments, so the text
        /// always follows fechaini.
        /// </summary>
        public string fechainitxt
        {
            get
            {
                return Conversiones.stringToDate(fechaini).ToString();
            }
            set { }
        }
        public string fechafintxt
        {
            get
            {
                // This is 1000 ticks past DateTime.MinValue, a tenth of a millisecond. Any end
                // date at or before it, such as DateTime.MinValue itself, is shown as "-" instead
                // of a date.
                DateTime fecha = new DateTime(1000);
                DateTime fechaDate = Conversiones.stringToDate(fechafin);
                if (fechaDate <= fecha)
                {
                    return "-";
                }
                return fechaDate.ToString();
            }
            set { }
        }
        public string fechainitxtSinHora { get; set; }
        public string horainitxt { get; set; }
        public string fechafintxtSinHora { get; set; }
        public string horafintxt { get; set; }

        public string descripcion { get; set; }
        public string descripcionPrimeraLinea { get; set; }
        public string descripcionSegundaLinea { get; set; }

        public string id { get; set; }
        public string parte { get; set; }
        public string partePrimeraLinea { get; set; }
        public string parteSegundaLinea { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }
        public string nSerie { get; set; }

        public int idTipoProceso { get; set; }

        public bool justificar { get; set; }

        private bool Seleccionado;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so setting the same value
        /// twice fires once.
        /// </summary>
        public bool seleccionado
        {
            get
            {
                return Seleccionado;
            }
            set
            {
                if (Seleccionado != value)
                {
                    Seleccionado = value;
                    NotifyPropertyChanged("seleccionado");
                }
            }
        }

        /// <summary>
        /// End minus start as a TimeSpan string, recomputed on each read. A start of 08:00 and an
        /// end of 09:30 on the same day give "01:30:00", and an end ten minutes before the start
        /// gives "-00:10:00".
        /// </summary>
        public string TProc
        {
            get
            {
                DateTime dt1 = Conversiones.stringToDate(fechaini);
                DateTime dt2 = Conversiones.stringToDate(fechafin);
                TimeSpan difference = dt2 - dt1;
                return difference.ToString();
            }
        }

        private bool Visible;
        public bool visible
        {
            get
            {
                return Visible;
            }
            set
            {
                if (Visible != value)
                {
                    Visible = value;
                    NotifyPropertyChanged("visible");
                }
            }
        }

        public bool puestoOffline { get; set; }
        public bool multipuesto { get; set; }
        public bool escaneoPegatina_hmi { get; set; }

        public int idOperacion { get; set; }
        public int ordenOperacion { get; set; }

        public int idHO { get; set; }
        public int idProcesos_Tipo { get; set; }
        public int idTipoPerdida { get; set; }
        public int tiemporeal { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The explicit names passed by the setters must match the property names for bindings to
        /// update. With no subscribers, nothing is raised.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public ItemAsignOperacionesNew()
        { }

        public ItemAsignOperacionesNew(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// Copies the machine's identity, OF, program and process data. fechaini and fechafin both
        /// take the current time, so TProc starts near zero. The PrimeraLinea and SegundaLinea
        /// texts are left null.
        /// </summary>
        public ItemAsignOperacionesNew(MaquinaModel.MaquinaModel.MaquinaData maq)
        {
            this.idMaquina = maq.id;
            this.nombre_Maquina = maq.nombre;
            this.tipoproceso = "";
            this.refOF = maq._OF;
            this.numeroPlano = maq.Parte;
            this.nombrePrograma = maq.nombrePrograma;

            this.fechaini = DateTime.Now.ToString();
            this.fechafin = DateTime.Now.ToString();

            this.descripcion = "";

            // Numeric ids are stored as text through ToString; for example, an idProceso of 42
            // becomes "42".
            this.id = maq.idProceso.ToString();
            this.parte = maq.Parte.ToString();
            this.colada = maq.coladaHP.ToString();
            this.lote = maq.loteHP.ToString();
            this.nSerie = maq.numSerie.ToString();
            this.idTipoProceso = maq.idProcesos_Tipo;
            this.justificar = false;

            this.puestoOffline = maq.puestoOffline;
            this.multipuesto = maq.multipuesto;
            this.escaneoPegatina_hmi = maq.escaneoPegatina_hmi;

            this.idOperacion = maq.idOperacion;
            this.idHO = maq.idHistoricoOperaciones;
            this.idProcesos_Tipo = maq.idProcesos_Tipo;
            this.idTipoPerdida = -1;

        }

    }

    [Serializable]
    public class listaObservacionesTipo
    {
        /// <summary>
        /// data stays null until assigned or deserialized.
        /// </summary>
        public ObservableCollection<ItemObservacionesTipo> data;
    }

    [Serializable]
    public class ItemObservacionesTipo
    {
        public string id { get; set; }
        public string idTipoPerdida { get; set; }
        public string titulo { get; set; }
        public string descripcion { get; set; }
        public int requiereExplicacion { get; set; }
        public bool tieneSubtipos { get; set; }
        public int idSuperior { get; set; }
        public bool solicitarOF { get; set; }
        public bool solicitarOperacion { get; set; }
        public int idOperacionCausante { get; set; }
        /// <summary>
        /// Child types nest recursively, giving a tree of any depth. hijos has no initializer, so
        /// code walking the tree must allow for null.
        /// </summary>
        public ObservableCollection<ItemObservacionesTipo> hijos { get; set; }
    }

    public class PerdidasRequestClass
    {
        public int idOperario { get; set; }
        public int idMaquina { get; set; }
        public string fechaCal { get; set; }
        public DateTime fechaIniTurno { get; set; }
        

        /// <summary>
        /// fechaIniTurno defaults to new DateTime(), which is DateTime.MinValue, when the caller
        /// omits it.
        /// </summary>
        public PerdidasRequestClass(int idOperario, int idMaquina, string fechaCal, DateTime fechaIniTurno = new DateTime())
        {
            this.idOperario = idOperario;
            this.idMaquina = idMaquina;
            this.fechaCal = fechaCal;
            this.fechaIniTurno = fechaIniTurno;
        }
    }
    /// <summary>
    /// Neither parameterized constructor sets idMaquina, so it stays 0; machine ids travel in
    /// idsMaquina as text.
    /// </summary>
    public class BonosRequestClass
    {
        public int idOperario { get; set; }
        public int idMaquina { get; set; }
        public string idsMaquina { get; set; }
        public DateTime fecha { get; set; }
        public bool isApp { get; set; }
        /// <summary>
        /// Sets isApp to true; the parameterless constructor leaves it false.
        /// </summary>
        public BonosRequestClass(int idOperario, string idsMaquina, DateTime fecha)
        {
            this.idOperario = idOperario;
            this.idsMaquina = idsMaquina;
            this.fecha = fecha;
            this.isApp = true;
        }

        /// <summary>
        /// Single-machine form: a machine id of 7 becomes idsMaquina "7", and fecha stays
        /// DateTime.MinValue.
        /// </summary>
        public BonosRequestClass(int idOperario, int idMaquina)
        {
            this.idOperario = idOperario;
            this.idsMaquina = idMaquina.ToString();
            this.isApp = true;
        }

        public BonosRequestClass()
        {  }
    }
    public class PerdidasNoJustificadasRequest
    {
        public int idOperario { get; set; }
        public int idMaquina { get; set; }
        public int tiempoParadaMaquina { get; set; }

        public PerdidasNoJustificadasRequest(int idOperario, int idMaquina, int tiempoParadaMaquina)
        {
            this.idOperario = idOperario;
            this.idMaquina = idMaquina;
            this.tiempoParadaMaquina = tiempoParadaMaquina;
        }
    }
    public class idHistorico_ProcesosClass
    {
        public string idHistorico_Procesos { get; set; }

        public idHistorico_ProcesosClass(string id)
        {
            this.idHistorico_Procesos = id;
        }
    }
    /// <summary>
    /// Registered under the RowTap command id, so the grid invokes it when a row is tapped.
    /// </summary>
    public class PerdidasGrid : Telerik.XamarinForms.DataGrid.Commands.DataGridCommand
    {
        public PerdidasGrid()
        {
            this.Id = Telerik.XamarinForms.DataGrid.Commands.DataGridCommandId.RowTap;
        }

        /// <summary>
        /// Every tap is accepted; no row is filtered out here.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // The parameter must be a DataGridCellInfo whose Item is an ItemAsignOperacionesNew.
            // The toggle goes through the seleccionado setter, so bound views receive a
            // PropertyChanged on each tap.
            ItemAsignOperacionesNew a = ((Telerik.XamarinForms.DataGrid.DataGridCellInfo)parameter).Item as ItemAsignOperacionesNew;
            a.seleccionado = !a.seleccionado;
        }
    }
    public class AsignarOfABonosClass
    {
        public DateTime fechaInicio { get; set; }
        public DateTime fechaFin { get; set; }
    }

    public class ItemPerdidaPiezaAchatarrada
    {
        public string id { get; set; }
        public string idTipoPerdida { get; set; }
        public string titulo { get; set; }
        public string descripcion { get; set; }
        public int requiereExplicacion { get; set; }
        public bool tieneSubtipos { get; set; }
        public int idHistorico_piezas { get; set; }
    }

    public class ItemContadorPiezaAchatarrada
    {
        public int idMaquina { get; set; }
        public int piezasAchatarradas { get; set; }
        public int idPerdida { get; set; }
        public int idOperacionCausante { get; set; }
    }
}
