/*
 * Display row for recently validated pieces: text for OF, piece, part, route, operation, colada,
 * lote, nSerie, operator and cotasOK, plus the piece number, the validation time and two ids
 * linking back to the operation.
 */
using System;

namespace FendaFen.Portable.Models.Calidad
{
    public class ultimasValidadasInfoGrid
    {
        public string nombreOF { get; set; }
        public string pieza { get; set; }
        public string parte { get; set; }
        public string ruta { get; set; }
        public string operacion { get; set; }
        public int numPieza { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }
        public string nSerie { get; set; }
        public string operario { get; set; }
        public string cotasOK { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so a row whose time was never set shows DateTime.MinValue.
        /// </summary>
        public DateTime fechaValidacion { get; set; }
        public int idOperacion { get; set; }
        public int idHistorico_Operaciones { get; set; }

        public ultimasValidadasInfoGrid()
        {
        }
    }
}
