/*
 * Lists the orders referenced by one machine operation, each with its own lot, colada and
 * serial-number request flags.
 */
using System.Collections.Generic;

namespace FendaFen.Portable.Models.MaquinaModels
{
    public class OFsReferenciadas
    {
        public int idMaquina { get; set; }
        public string nombreOperacion { get; set; }
        /// <summary>
        /// Stays null until assigned, since no constructor creates the list.
        /// </summary>
        public List<OF> ofsReferenciadas { get; set; }
        public bool volverAPreguntar { get; set; }

    }

    public class OF
    {
        public string numeroOF { get; set; }
        public int idOperacion { get; set; }
        public bool solicitar_lote { get; set; }
        public bool solicitar_colada { get; set; }
        public bool solicitar_nserie { get; set; }
        public string NumPreparaciones { get; set; }
        public string NumPrepExistentes { get; set; }
    }

}
