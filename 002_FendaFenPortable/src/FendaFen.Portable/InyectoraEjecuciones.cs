/*
 * Plain data record with public get/set auto-properties and no behavior; InyectoraDataList holds a
 * list of these.
 */
using System;

namespace FendaFen.Portable
{
		public class InyectoraEjecuciones
    {
        public int id { get; set; }

        public int idMaquina { get; set; }

        /// <summary>
        /// Left unset, this is default(DateTime); it is kept separately from the string
        /// horaServidor.
        /// </summary>
        public DateTime fecha { get; set; }

        public string inicioPrograma { get; set; }

        public string nombrePrograma { get; set; }

        public int lineaPrograma { get; set; }

        /// <summary>
        /// Typed as object, so whatever value is assigned is stored as is, and readers must check
        /// its runtime type before use.
        /// </summary>
        public object herramientaActual { get; set; }

        public int idHistorico_Procesos { get; set; }

        public object idCanales { get; set; }

        public int idOperario { get; set; }

        public string operario { get; set; }

        public object tipoEjecucion { get; set; }

        public object tReal { get; set; }

        public int idProcesos_tipo { get; set; }

        public string nCavidades { get; set; }

        public string material { get; set; }

        public string refMaterial { get; set; }

        public string refMolde { get; set; }

        public string tonelaje { get; set; }

        public int idCiclo { get; set; }

        public object nCiclo { get; set; }

        public string of { get; set; }

        public string cliente { get; set; }

        public string pieza { get; set; }

        public int cantidad { get; set; }

        public int cuantasHechas { get; set; }

        public int tiempoEstimadoEjecucion { get; set; }

        public int tiempoPredictivoEjecucion { get; set; }

        public string horaServidor { get; set; }

        /// <summary>
        /// Empty, so each property starts at its default: 0 for int, null for string and object.
        /// </summary>
        public InyectoraEjecuciones()
        {
        }
    }
}
