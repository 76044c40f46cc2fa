using System;

namespace FendaFen.Portable.Models
{
    // Operacion que sigue abierta en una maquina del operario (peticion: idsMaquina y numOperario).
    public class OperacionesAbiertas
    {
        public string idsMaquina { get; set; }
        public int numOperario { get; set; }

        public int idMaquina { get; set; }
        public string nombreMaquina { get; set; }
        public int idOperacion { get; set; }
        public int idHP { get; set; }
        public int idHO { get; set; }
        public int idProcesosTipo { get; set; }
        public string numeroOF { get; set; }
        public string numSerie { get; set; }
        public string nombrePieza { get; set; }
        public string nombreOperacion { get; set; }
    }

    // Peticion para repartir la preparacion entre las operaciones de una asignacion multiple.
    public class PartirPreparacionMultiple
    {
        public int IdMaquina { get; set; }
        public int IdOperacion { get; set; }
        public int IdOperacionManual { get; set; }
        public int IdHistorico_operaciones { get; set; }
        public int IdOperario { get; set; }
        public DateTime Fechaini { get; set; }
        public bool AsignarOperacion { get; set; }
    }
}
