/*
 * Holds the data shapes for incident queries and their results. IncidenciasGetRequest bundles the
 * filter values passed to its constructor, ItemIncidencias describes one incident row, and
 * ListaIncidencias wraps a bindable collection of those rows.
 */
using FendaFen.Portable.Models;

namespace FendaFen.Portable
{
	public class IncidenciasGetRequest
	{
		public int Id { get; set; }
		public string IdMaquina { get; set; }
		public bool Abierto { get; set; }
		public System.DateTime Fini { get; set; }
		public System.DateTime Ffin { get; set; }
		public IncidenciasGetRequest(int id, string idMaquina, bool abierto, System.DateTime fini, System.DateTime ffin)
		{
			Id = id;
			IdMaquina = idMaquina;
			Abierto = abierto;
			Fini = fini;
			Ffin = ffin;
		}
	}
	
	/// <summary>
	/// One incident row; IncidenciaDataGrid casts a grid cell's Item to this type.
	/// </summary>
	public class ItemIncidencias
	{
		public int id{get; set; }
        public int idOperarioIncidencia{get; set; }
        public int idOperarioResuelto{get; set; }
        public int idMaquina{get; set; }
        public string maquina{get; set; }
        public System.DateTime fechaIncidencia{get; set; }
        /// <summary>
        /// A separate string form of the incident date; nothing here keeps it in step with
        /// fechaIncidencia.
        /// </summary>
        public string fechaIncidenciaGraf{get; set; }
        public string causa{get; set; }
        public bool afectaProduccion{get; set; }
        public string afectaProduccionStr{get; set; }
        public string descripcion{get; set; }
        public string cliente{get; set; }
        public string acciones { get; set; }
        /// <summary>
        /// Each new item starts as false unless it is assigned.
        /// </summary>
        public bool bloqueado{get; set; } = false;
        public int idHistoricoOperaciones { get; set; }
        public string operacion { get; set; }
        public string _OF { get; set; }
        public string pieza { get; set; }
        public string parte { get; set; }
        public string causaStr { get; set; }
        public int duracionSegundos { get; set; }
        public bool cerrado { get; set; }
        public int idHistoricoProcesos {get; set; }
        public string operarioIncidencia {get; set; }
        public string operarioResuelto {get; set; }
        public int gravedad {get; set; }
        public string gravedadStr { get; set; }
    }

    public class ListaIncidencias
    {
        /// <summary>
        /// ObservableCollection raises change notifications as rows are added or removed, so a
        /// bound grid updates; the property itself stays null until it is set.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ItemIncidencias> data { get; set; }

    }
}
