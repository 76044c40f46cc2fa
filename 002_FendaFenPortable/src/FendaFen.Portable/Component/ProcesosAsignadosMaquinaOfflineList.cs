/*
 * Data shapes for assigned processes: a wrapper holding an observable collection of rows, and the
 * serializable row type that the tap command casts each tapped grid item to.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaFen.Portable
{
    /// <summary>
    /// Procesos asignados máquina offline list.
    /// </summary>
    public class ProcesosAsignadosMaquinaOfflineList
    {
        /// <summary>
        /// ObservableCollection raises change notifications, so bound views update when rows are
        /// added or removed.
        /// </summary>
        public ObservableCollection<ProcesosAsignadosMaquinaOffline> data { get; set; }
    }

    [Serializable]
    public class ProcesosAsignadosMaquinaOffline
    {
        public string idHistorico_Procesos { get; set; }
        public string refOF { get; set; }
        public string cliente { get; set; }
        public string pieza { get; set; }
        public string parte { get; set; }
        public string operacion { get; set; }
        public int    idOperacion { get; set; }
        public DateTime fechaini { get; set; }
        public string operario { get; set; }
        public bool   parado { get; set; }
    }
}
