/*
 * Carries an operation's ids, sequence, name, machine, history record and start time, a continuar
 * flag, and the optional process, serial, heat, lot and program fields. It has no logic.
 */
using FendaFen.Portable.ViewModels;
using System;

namespace FendaFen.Portable.Models.MaquinaModels
{
    public class OperacionManual
    {
        public int idOperacionManual { get; set; }
        public int idProcesos_Tipo { get; set; }
        public bool continuar { get; set; }
        public int idOperacion { get; set; }
        public string secuencia { get; set; }
        public string nombreOperacion { get; set; }

        public int idMaquina { get; set; }
        public int idHistoricoOperaciones { get; set; }
        /// <summary>
        /// Defaults to DateTime.MinValue when left unset.
        /// </summary>
        public DateTime fechaIni { get; set; }
        public bool puestoOffline { get; set; }

        // Si la máquina posee uno o ninguno, "no -1 ambos", de los siguientes campos:
        public int idProceso { get; set; }
        public string numeroSerieHP { get; set; }
        public string coladaHP { get; set; }
        public string loteHP { get; set; }
        public string nombrePrograma { get; set; }
    }
}
