/*
 * Asks the server for its current date with a GET to XamarinUsuarios/GetDateFromTimezone, on a
 * short-lived HttpClient that copies the Authorization header of the shared GlobalObject.client.
 */
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Models;
using FendaFen.Portable.Auxiliares;

namespace FendaFen.Portable.Services.MaquinasService
{
    public class UsuariosService
    {
        public async Task<DateTime> GetDateFromTimezone()
        {
            // Returned unchanged (0001-01-01 00:00) on a non-success status or any exception, so
            // callers must treat that value as "no date".
            DateTime date = new DateTime();
            try
            {
                var uri = GlobalObject.UserData.mainPath + "XamarinUsuarios/GetDateFromTimezone";
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = FendaFen.Portable.Models.GlobalObject.client.DefaultRequestHeaders.Authorization;
                    HttpResponseMessage response = await httpClient.GetAsync(uri);

                    if (!response.IsSuccessStatusCode)
                    {
                        return date;
                    }

                    var tempJson = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                    // Expects the cleaned body to be a JSON date value; anything else throws and
                    // falls into the catch.
                    date = JsonConvert.DeserializeObject<DateTime>(tempJson);
                    return date;
                }
            }
            catch (Exception)
            {
                return date;
            }
        }
    }
}
