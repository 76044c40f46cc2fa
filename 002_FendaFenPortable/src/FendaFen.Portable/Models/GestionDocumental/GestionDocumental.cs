/*
 * Holds plain models for the document manager. An item describes a file or a folder: isDir marks
 * folders, and padre links an item to its parent. ListaGestionDocumental wraps a collection of
 * items. The request carries just the operation id whose documents are wanted.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaFen.Portable.Models.GestionDocumental
{
    /// <summary>
    /// Documento o carpeta del gestor documental: los que devuelve el servidor y los que se leen de la carpeta compartida.
    /// </summary>
    public class GestionDocumentalItem
    {
        public string nombre { get; set; }
        public string fichero { get; set; }
        public string ficheroURL { get; set; }
        public string fecha { get; set; }
        public bool isDir { get; set; }
        public bool esLink { get; set; }
        public string refOF { get; set; }
        public string cliente { get; set; }
        public string pieza { get; set; }
        public string operacion { get; set; }
        public string ficheroPadreURL { get; set; }
        public GestionDocumentalItem padre { get; set; }

        /// <summary>
        /// fecha is parsed with the current culture. A parseable value is shown as day/month/year
        /// and 24-hour hours:minutes. A null or unparseable fecha is returned unchanged.
        /// </summary>
        public string fechatxt
        {
            get
            {
                DateTime f;
                return DateTime.TryParse(fecha, out f) ? f.ToString("dd/MM/yyyy HH:mm") : fecha;
            }
        }
    }

    public class ListaGestionDocumental
    {
        public ObservableCollection<GestionDocumentalItem> data { get; set; }
    }

    public class GestionDocumentalRequest
    {
        public GestionDocumentalRequest(string idOperacion)
        {
            this.idOperacion = idOperacion;
        }
        public string idOperacion { get; set; }
    }
}
