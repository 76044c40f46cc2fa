/*
 * Plain request record with no logic: start and end times, three piece counts, operation, machine
 * and operator identifiers, colada/nserie/lote strings, offline and finished flags, an operation
 * order and numeroOF.
 */
using Xamarin.Forms;

using System;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using System.Runtime.CompilerServices;

namespace FendaFen.Portable.Models.AsignarOFIndiferidaRequest
{
    public class AsignarOFIndiferidaRequest
    {
        public DateTime fechaInicio { get; set; }
        public DateTime fechaFin { get; set; }

        /// <summary>
        /// The three counts are independent ints; nothing here sums them or rejects negatives.
        /// </summary>
        public int piezasTerminadas { get; set; }
        public int piezasAchatarradas { get; set; }
        public int piezasApartadas { get; set; }

        /// <summary>
        /// Identifiers mix types: idOperacion through idHistoricoProcesos are strings, while
        /// idProcesoTipo, idMantenimiento and idPlanificadoLargo are ints.
        /// </summary>
        public string idOperacion { get; set; }
        public string idPlanificado { get; set; }
        public string idMaquina { get; set; }
        public string numoperario { get; set; }
        public string idHistoricoProcesos { get; set; }
        public int idProcesoTipo { get; set; }
        public int idMantenimiento { get; set; }
        public int idPlanificadoLargo { get; set; }
        public string colada { get; set; }
        public string nserie { get; set; }
        public string lote { get; set; }
        public bool offline { get; set; }
        public bool finalizado { get; set; }
        public int ordenOperacion { get; set; }
        //nombre OF
        public string numeroOF { get; set; }
    }
}
