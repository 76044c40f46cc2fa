/*
 * Wraps three REST calls built on the server base path in GlobalObject.UserData.mainPath. They
 * read the machine states for a device, save which machines are active for a device, and list the
 * updates compatible with the running platform. The first two calls create a fresh HttpClient each
 * time and copy the Authorization header from the shared GlobalObject.client. The update query
 * sends through that shared client directly. Failures in the first two calls come back as default
 * results (an empty collection or false) rather than exceptions.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModels;
using Newtonsoft.Json;
using Plugin.DeviceInfo;

using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace FendaFen.Portable.Services
{
    public class ConfiguracionMaquinasService
    {
        /// <summary>
        /// Returns the machine states for the device whose id is appended as the last URL segment.
        /// A non-success status or any exception returns the empty collection created first, so
        /// callers cannot tell a failure from a device with no machines.
        /// </summary>
        public async Task<ObservableCollection<EstadoMaquina>> getEstadoMaquinas(string idDispositivo)
        {
            ObservableCollection<EstadoMaquina> configuracionMaquinas = new ObservableCollection<EstadoMaquina>();
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinApp/estadoMaquinas/" + idDispositivo;

                using (var httpClient = new HttpClient())
                {
                    // Copying the header makes this short-lived client carry the same credentials
                    // as the shared client, and it has to be set before GetAsync sends the
                    // request.
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    // Obtiene respuesta
                    HttpResponseMessage response = await httpClient.GetAsync(url);
                    // Validación respuesta
                    if (response.IsSuccessStatusCode)
                    {
                        // Serializa
                        var responseContent = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                        // Deserializa
                        configuracionMaquinas = JsonConvert.DeserializeObject<ObservableCollection<EstadoMaquina>>(responseContent);
                    }
                    return configuracionMaquinas;
                }
            }
            catch (Exception e)
            {
                return configuracionMaquinas;
            }
        }

        /// <summary>
        /// Posts a JSON object with the two strings maquinasActivas and idDispositivo. The result
        /// is the response body parsed as a Boolean, while false covers a non-success status, an
        /// unparseable body and network errors alike.
        /// </summary>
        public async Task<Boolean> guardarConfiguracionMaquinas(String maquinasActivas, String idDispositivo)
        {
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinApp/guardarConfiguracionMaquinas";

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    // Construye objeto
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        maquinasActivas = maquinasActivas,
                        idDispositivo = idDispositivo,
                    }));
                    // Sets the media type explicitly because StringContent built without one
                    // defaults to text/plain.
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // Realiza petición
                    HttpResponseMessage response = await httpClient.PostAsync(url, content);
                    // Validación respuesta
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<Boolean>(await response.Content.ReadAsStringAsync());
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// LLAMADA REST PARA OBTENER LAS ACTUALIZACIONES COMPATIBLES
        /// </summary>
        /// <returns>ObservableCollection<Login.versionesCompatibles></returns>
        public async Task<ObservableCollection<Login.versionesCompatibles>> obtenerActualizacionesCompatibles()
        {
            // Device.RuntimePlatform yields a platform name such as "Android" or "iOS", so the
            // server is asked only for that platform's updates.
            string url = GlobalObject.UserData.mainPath+"XamarinMenuHMI/Get_Actualizaciones/" + Device.RuntimePlatform;

            HttpRequestMessage peticion = new HttpRequestMessage(HttpMethod.Get, url);
            // Goes through the shared client, so its default headers apply. An exception thrown
            // while sending is not caught inside this method and reaches the caller.
            HttpResponseMessage httpResponse = await GlobalObject.client.SendAsync(peticion);
            var actualizaciones = new ObservableCollection<Login.versionesCompatibles>();
            if (httpResponse.IsSuccessStatusCode)
            {
                // Only reading and deserializing the body are guarded. If either fails, the
                // message goes to the console and the still-empty collection is returned.
                try
                {
                    string respuesta = Webservices.getTempJson(await httpResponse.Content.ReadAsStringAsync());

                    actualizaciones = JsonConvert.DeserializeObject<ObservableCollection<Login.versionesCompatibles>>(respuesta);
                    return actualizaciones;
                }
                catch (Exception e)
                {

                    System.Console.WriteLine("Error obtenerActualizacionesCompatibles", e.Message, "Aceptar");
                    return actualizaciones;
                }
            }
            else
            {
                return actualizaciones;
            }
            
            
        }
    }
}
