/*
 * Fetches the alarms of one machine from the web service with an authenticated GET and turns the
 * JSON answer into an AlarmasClass array. A new HttpClient is built for the call and takes the
 * Authorization header of the shared GlobalObject.client, so that header must be set before this
 * runs.
 */
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace FendaFen.Portable.Services.MaquinasService
{
    public class AlarmasService
    {
        public async Task<AlarmasClass[]> getAlarmasByMaquinaId(int id)
        {
            // Stays null unless the request succeeds, so a failed status or any exception gives
            // the caller null.
            AlarmasClass[] alarmas = null;
            try
            {
                string urlWService = GlobalObject.UserData.mainPath + "XamarinAlarmas/getAlarmasByMaquinaId/" + id;


                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;



                    var response = await client.GetAsync(urlWService);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Auxiliares.Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        alarmas = JsonConvert.DeserializeObject<AlarmasClass[]>(resultTask);

                        return alarmas;
                    }
                    else
                    {
                        return alarmas;
                    }

                }

            }
            catch (Exception)
            {
                return alarmas;
            }
        }
    }
}
