/*
 * Fetches the document management entries for one operation id. It posts a
 * GestionDocumentalRequest as JSON to the server and returns the data list unwrapped from the
 * ListaGestionDocumental reply. The post goes through GlobalObject.BypassPostAsync rather than a
 * client created here, and no exception is caught in this class.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.GestionDocumental;
using EzSmb;

using Newtonsoft.Json;

using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

using Xamarin.Forms;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;

namespace FendaFen.Portable.Services
{
    public class GestionDocumentalService
    {
        /// <summary>
        /// REST API PARA CARGAR LAS OPERACIONES DEL GESTOR DOCUMENTAL
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<GestionDocumentalItem>> CargarListaGestorDocumental(string idOp)
        {
            // Starting with an empty collection means a non-success status returns an empty list
            // instead of null.
            var listaGestionDocumental = new ObservableCollection<GestionDocumentalItem>();

            var url = GlobalObject.UserData.mainPath + "GestionDocumental/GetGestionDocumentalXam";


            var request = new GestionDocumentalRequest(idOp);


            var content = new StringContent(
                JsonConvert.SerializeObject(
                    request
                )
            );
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // Network or parsing errors are not caught here, so they propagate to whoever awaits
            // this method.
            HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);
            if (response.IsSuccessStatusCode)
            {
                var responseContent = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                // With these settings, null JSON values leave properties at their defaults and
                // unknown fields are skipped, so extra fields in the reply do not make
                // deserialization fail.
                var opciones = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                };
                var gestionDocumental = JsonConvert.DeserializeObject<ListaGestionDocumental>(responseContent, opciones);
                // Only the data member of the wrapper reaches the caller, and the wrapper's other
                // fields are discarded.
                listaGestionDocumental = gestionDocumental.data;
            }
            return listaGestionDocumental;
        }
    }
}
