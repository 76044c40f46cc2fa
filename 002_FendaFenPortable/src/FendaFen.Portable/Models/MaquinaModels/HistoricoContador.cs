/*
 * Counter snapshot for one machine and operation, or for several given as the idsMaquinas and
 * idsOperaciones strings, with suggested-piece values. It has plain auto-properties only.
 */
using FendaFen.Portable.ViewModels;

namespace FendaFen.Portable.Models.MaquinaModels
{
    public class HistoricoContador
    {
        public int idMaquina { get; set; }
        public int idOperacion { get; set; }
        public string idsMaquinas { get; set; }
        public string idsOperaciones { get; set; }

        public int contadorAutomatico { get; set; }
        public int contadorManual { get; set; }
        public int contadorValidado { get; set; }
        public int contadorManualAchatarradas { get; set; }
        public int contadorManualApartadas { get; set; }
        public int contadorManualPreparacion { get; set; }

        /// <summary>
        /// These six counters mirror the six above one for one under the contadorTotalOperacion
        /// prefix. Nothing here keeps the two sets consistent, so each value must be filled from
        /// its own source.
        /// </summary>
        public int contadorTotalOperacionAutomatico { get; set; }
        public int contadorTotalOperacionManual { get; set; }
        public int contadorTotalOperacionValidado { get; set; }
        public int contadorTotalOperacionManualAchatarradas { get; set; }
        public int contadorTotalOperacionManualApartadas { get; set; }
        public int contadorTotalOperacionManualPreparacion { get; set; }
        public int id_contador_turno_tipo_DAT { get; set; }

        public int piezasSugeridas { get; set; }
        public int piezasSugeridasTotal { get; set; }

    }
}
