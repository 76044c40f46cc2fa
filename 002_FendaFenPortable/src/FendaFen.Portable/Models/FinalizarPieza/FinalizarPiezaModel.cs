/*
 * Carries one request to close the current piece on a machine: the machine, operator, operation,
 * process and history ids, the nSerie, lote and colada strings, whether lots are used and the
 * station is offline, and three piece counts. The single constructor sets every property from the
 * argument of the same name, and the public setters still let each value be changed later.
 */
namespace FendaFen.Portable.Models.FinalizarPieza
{
    /// <summary>
    /// Termina la pieza en curso de una máquina con sus cantidades
    /// </summary>
    public class TerminarPiezaRequest
    {
        public int idMaquina { get; set; }
        public string nSerie { get; set; }
        public string lote { get; set; }
        public string colada { get; set; }
        public bool usaLotes { get; set; }
        public int idHistoricoOperaciones { get; set; }
        public int idOperario { get; set; }
        /// <summary>
        /// The three counts are stored separately; the class neither adds them up nor compares them
        /// with each other.
        /// </summary>
        public int piezasTerminadas { get; set; }
        public int piezasAchatarradas { get; set; }
        public int piezasApartadas { get; set; }
        public bool puestoOffline { get; set; }
        public int idOperacion { get; set; }
        public int idProceso { get; set; }
        public bool piezaTerminada { get; set; }

        /// <summary>
        /// No argument is checked: null nSerie, lote or colada values and negative counts are
        /// stored exactly as given.
        /// </summary>
        public TerminarPiezaRequest(int idMaquina, string nSerie, string lote, string colada, bool usaLotes, int idHistoricoOperaciones, int idOperario, int piezasTerminadas, int piezasAchatarradas, int piezasApartadas, bool puestoOffline, int idOperacion, int idProceso, bool piezaTerminada)
        {
            this.idMaquina = idMaquina;
            this.nSerie = nSerie;
            this.lote = lote;
            this.colada = colada;
            this.usaLotes = usaLotes;
            this.idHistoricoOperaciones = idHistoricoOperaciones;
            this.idOperario = idOperario;
            this.piezasTerminadas = piezasTerminadas;
            this.piezasAchatarradas = piezasAchatarradas;
            this.piezasApartadas = piezasApartadas;
            this.puestoOffline = puestoOffline;
            this.idOperacion = idOperacion;
            this.idProceso = idProceso;
            this.piezaTerminada = piezaTerminada;
        }
    }
}
