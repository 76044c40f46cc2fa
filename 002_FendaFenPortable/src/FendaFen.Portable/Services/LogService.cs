/*
 * Sends log entries to a remote server as JSON over HTTP, with each endpoint built from
 * GlobalObject.UserData.mainPath. Both methods are async void, so callers cannot await them or
 * learn whether a post worked. Any exception, including one from unset user data, is caught and
 * dropped.
 */
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace FendaFen.Portable.Services
{
    public class LogService
    {
        public async void log(string screen, string message)
        {
            try
            {
                
                string url = GlobalObject.UserData.mainPath + "Log/registrar";

                using (HttpClient client = new System.Net.Http.HttpClient())
                {
                    // The new client copies the Authorization header from the shared
                    // GlobalObject.client, so the post carries the same credentials.
                    client.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    // The anonymous type's property names become the JSON keys, and Usuario is
                    // filled from the user's RefreshToken.
                    var httpContent = new StringContent(JsonConvert.SerializeObject(new { UsuarioID = GlobalObject.UserData.Id, Usuario = GlobalObject.UserData.RefreshToken, Pantalla = screen, Mensaje = message }));
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var httpResponse = await client.PostAsync(url, httpContent);

                    if (httpResponse.IsSuccessStatusCode)
                    {

                    }
                }


            }
            catch (Exception e)
            {
                return;
            }

        }
        public async void logs_zitu(LogModel model)
        {
            try
            {
                string uri = GlobalObject.UserData.mainPath + "XamarinApp/Insert_Logs_Zitu";
                var httpContent = new StringContent(JsonConvert.SerializeObject(model));
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                // Posts through GlobalObject.BypassPostAsync rather than a local HttpClient.
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, httpContent);
                if (response.IsSuccessStatusCode)
                {

                    // The response body is read, but its text is then discarded.
                    string content = await response.Content.ReadAsStringAsync();
                    return;
                }


            }
            catch (Exception e)
            {
                return;
            }

        }
    }
}
