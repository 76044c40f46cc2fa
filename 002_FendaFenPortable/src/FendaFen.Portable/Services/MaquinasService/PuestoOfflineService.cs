/*
 * Sends a machine's process-type change to the web API as an authorized GET whose URL path carries
 * three ids; the reply is read as alarm records, and any exception is caught so the call never
 * throws.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FendaFen.Portable.Services.MaquinasService
{
    public class PuestoOfflineService
    {
        public async Task Update_Procesos_Tipo(int idMaquina, int idHistorico_Procesos, int idProcesos_Tipo)
        {
            try
            {
                // Ids go in order machine, history entry, process type, so 5, 12, 3 gives
                // .../Update_Procesos_Tipo/5/12/3.
                string apiUrl = GlobalObject.UserData.mainPath + "XamarinPuestoOffline/Update_Procesos_Tipo/" + idMaquina.ToString()
                + "/" + idHistorico_Procesos.ToString() + "/" + idProcesos_Tipo.ToString();

                using (HttpClient httpClient = new HttpClient())
                {
                    // Reuses the shared client's credentials on this short-lived client.
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var response = await httpClient.GetAsync(apiUrl);
                    AlarmasClass[] data = JsonConvert.DeserializeObject<AlarmasClass[]>(Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync()));
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
