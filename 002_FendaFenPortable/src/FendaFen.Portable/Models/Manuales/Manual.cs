/*
 * Data types for manual entries: Manual carries identifiers as strings, path and folder fields,
 * link and directory flags, and a padre reference to another Manual, while ListaManuales wraps an
 * observable collection of them under data.
 */
using FendaFen.Portable.ViewModels;
using Newtonsoft.Json;
using Telerik.XamarinForms.Primitives;

namespace FendaFen.Portable.Models.Manuales
{
    public class Manual : BaseModel
    {
        public string id { get; set; }
        public string texto { get; set; }
        public string idTipo { get; set; }
        public string pdf { get; set; }
        public string nombreRuta { get; set; }
        public string rutaPadre { get; set; }
        public bool esLink { get; set; }
        public string tipo { get; set; }
        public int idCarpeta { get; set; }
        public string idPadre { get; set; }
        public string carpeta { get; set; }
        public bool esDir { get; set; }
        public bool esDirRuta { get; set; }
        /// <summary>
        /// Object reference to the parent entry, null when unset.
        /// </summary>
        public Manual padre { get; set; }

        public Manual()
        {

        }
    }

    public class ListaManuales
    {
        public System.Collections.ObjectModel.ObservableCollection<Manual> data { get; set; }

    }
}
