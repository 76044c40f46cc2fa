/*
 * Plain data holders with no logic: ItemManual carries one manual entry's fields, and
 * ListaItemManual wraps a collection of them.
 */
using System.Collections.ObjectModel;

namespace FendaFen.Portable
{
    public class ItemManual
    {
        public int id { get; set; }
        public string texto { get; set; }
        public int idTipo { get; set; }
        public string pdf { get; set; }
        public bool esLink { get; set; }
        public int idMaquina { get; set; }
        public string tipo { get; set; }
        public string archivoBase64 { get; set; }
    }

    public class ListaItemManual
    {
        /// <summary>
        /// ObservableCollection raises change notifications on add or remove; stays null until
        /// assigned.
        /// </summary>
        public ObservableCollection<ItemManual> data { get; set; }
    }
}
