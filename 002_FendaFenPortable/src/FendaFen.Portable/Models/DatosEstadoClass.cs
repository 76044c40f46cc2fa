/*
 * Plain request objects for a machine's state change and for scrapping a piece. Each constructor
 * copies its arguments one to one into public settable properties, so a caller builds the whole
 * request in one call and can still adjust any field afterwards. The scrapping model with a loss
 * reuses the base constructor for the six shared values and only adds the loss id and a note.
 */
using System;
using System.Collections.ObjectModel;
using FendaFen.Portable.Models.DistribucionTiempos;

namespace FendaFen.Portable.Models
{
    // Peticion para asignar o terminar un estado (ejecucion, parada, preparacion, mantenimiento...) de una maquina.
    public class DatosEstadoClass
    {
        /// <summary>
        /// Ids here mix types: idMaquina and idOperacionManual are int, while idOperacion,
        /// idPlanificado, idHistoricoProcesos and the maintenance ids are strings.
        /// </summary>
        public int idMaquina { get; set; }
        public DateTime fechaIni { get; set; }
        public DateTime fechaFin { get; set; }
        public string tipoProceso { get; set; }
        public string textoDescripcion { get; set; }
        public string idOperacion { get; set; }
        public string idPlanificado { get; set; }
        public string idHistoricoProcesos { get; set; }
        public string nombrePrograma { get; set; }
        public bool offline { get; set; }
        public string idMantenimientoTipoPerdida { get; set; }
        public string idMantenimiento { get; set; }
        /// <summary>
        /// A string, not a DateTime like fechaIni and fechaFin, so it is stored exactly as the
        /// caller formats it.
        /// </summary>
        public string fechaMantenimiento { get; set; }
        public string motivoMantenimiento { get; set; }
        public int idOperacionManual { get; set; }
        public bool pararPreparacion { get; set; }
        /// <summary>
        /// The caller's collection reference is stored as is, so adding or removing lines there
        /// later also changes this request; null unless given.
        /// </summary>
        public ObservableCollection<DistribucionTiemposModel> preparacionMultiple { get; set; }
        public string nSerie { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }
        public bool continuar { get; set; }

        /// <summary>
        /// Fourteen required parameters come in fixed order, several of them adjacent strings, so
        /// the compiler can't catch two swapped ids. If the seven optional ones are left out,
        /// idOperacionManual is -1, pararPreparacion and continuar are false, preparacionMultiple
        /// is null, and nSerie, colada and lote are empty strings.
        /// </summary>
        public DatosEstadoClass(int idMaquina, DateTime fechaIni, DateTime fechaFin, string tipoProceso, string textoDescripcion,
            string idOperacion, string idPlanificado, string idHistoricoProcesos, string nombrePrograma, bool offline,
            string idMantenimientoTipoPerdida, string idMantenimiento, string fechaMantenimiento, string motivoMantenimiento,
            int idOperacionManual = -1, bool pararPreparacion = false, ObservableCollection<DistribucionTiemposModel> preparacionMultiple = null,
            string nSerie = "", string colada = "", string lote = "", bool continuar = false)
        {
            this.idMaquina = idMaquina;
            this.fechaIni = fechaIni;
            this.fechaFin = fechaFin;
            this.tipoProceso = tipoProceso;
            this.textoDescripcion = textoDescripcion;
            this.idOperacion = idOperacion;
            this.idPlanificado = idPlanificado;
            this.idHistoricoProcesos = idHistoricoProcesos;
            this.nombrePrograma = nombrePrograma;
            this.offline = offline;
            this.idMantenimientoTipoPerdida = idMantenimientoTipoPerdida;
            this.idMantenimiento = idMantenimiento;
            this.fechaMantenimiento = fechaMantenimiento;
            this.motivoMantenimiento = motivoMantenimiento;
            this.idOperacionManual = idOperacionManual;
            this.pararPreparacion = pararPreparacion;
            this.preparacionMultiple = preparacionMultiple;
            this.nSerie = nSerie;
            this.colada = colada;
            this.lote = lote;
            this.continuar = continuar;
        }
    }

    // Peticion para achatarrar la pieza en curso de una operacion.
    public class AchatarrarPiezaModel
    {
        /// <summary>
        /// Unlike DatosEstadoClass, every id of this request is an int, idOperacion included.
        /// </summary>
        public int idHistoricoOperaciones { get; set; }
        public bool offline { get; set; }
        public int idMaquina { get; set; }
        public int idOperacion { get; set; }
        public int idProceso { get; set; }
        public bool esSeriado { get; set; }

        public AchatarrarPiezaModel(int idHistoricoOperaciones, bool offline, int idMaquina, int idOperacion, int idProceso, bool esSeriado)
        {
            this.idHistoricoOperaciones = idHistoricoOperaciones;
            this.offline = offline;
            this.idMaquina = idMaquina;
            this.idOperacion = idOperacion;
            this.idProceso = idProceso;
            this.esSeriado = esSeriado;
        }
    }

    // La misma peticion, con la perdida que justifica la pieza achatarrada.
    public class AchatarrarPiezaConPerdidaModel : AchatarrarPiezaModel
    {
        public int idPerdida { get; set; }
        public string observacion { get; set; }

        /// <summary>
        /// The first six parameters go to the base constructor in its order; idPerdida and
        /// observacion come last.
        /// </summary>
        public AchatarrarPiezaConPerdidaModel(int idHistoricoOperaciones, bool offline, int idMaquina, int idOperacion, int idProceso, bool esSeriado, int idPerdida, string observacion)
            : base(idHistoricoOperaciones, offline, idMaquina, idOperacion, idProceso, esSeriado)
        {
            this.idPerdida = idPerdida;
            this.observacion = observacion;
        }
    }
}
