/*
 * Handles shift and clock-in queries for an operator: the machines the current operator is clocked
 * into, copying an operator's process, hours since the last clock-in, and hours clocked per
 * machine. Requests go through the GlobalObject Bypass helpers. A failed status is reported by an
 * alert plus an entry in the turnos log. On a bad status the queries fall back to an empty list,
 * null or 1000 instead of throwing.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.TurnosModel;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FendaFen.Portable.Services
{
    public class TurnosService
    {
        /// <summary>
        /// Writes the turnos-category log entries for failed responses.
        /// </summary>
        LogService logs = new LogService();

        public async Task<listaFichajeMaquinas> getFichajesMaquina()
        {
            string rutaWebService = GlobalObject.UserData.mainPath + "FichajesApp/getfichaje";

            int numOperario = GlobalObject.UserData.numOperario;
            int id = GlobalObject.UserData.Id;

            var numOperarioJson = new numOperarioClass(numOperario);
            // The device id has +, = and / replaced by 0 before it is sent, so ab+c/d= becomes
            // ab0c0d0.
            var idDispo = CrossDeviceInfo.Current.Id.Replace('+', '0').Replace('=', '0').Replace('/', '0');
            numOperarioJson.idDispositivo = idDispo;

            var json = JsonConvert.SerializeObject(numOperarioJson);
            HttpContent contentPost = new StringContent(json);
            contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var request = new HttpRequestMessage(HttpMethod.Post, rutaWebService)
            {
                Content = contentPost
            };
            var response = await GlobalObject.BypassSendAsync(request);

            // Unauthorized is checked before the success test. If RefreshAccess succeeds the
            // method calls itself again; otherwise an empty list is returned without an alert.
            if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                if (!GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    return new listaFichajeMaquinas();
                }
                else
                {
                    return await getFichajesMaquina();
                }
            }

            if (!response.IsSuccessStatusCode)
            {
                // DisplayAlert is queued on the main thread because this code can run on a
                // background thread after the await.
                Device.BeginInvokeOnMainThread(async () => {
                    Application.Current.MainPage.DisplayAlert("Error", LangFile.ErrorRespuesta, LangFile.Aceptar);
                });
                logs.log("turnos", "Error respuesta getFichajesMaquina, code:" + response.StatusCode.ToString());
                return new listaFichajeMaquinas();
            }

            try
            {

                string resultTask = await response.Content.ReadAsStringAsync();
                

                var fichajes = JsonConvert.DeserializeObject<listaFichajeMaquinas>(resultTask);

                // Keeps only entries whose visible flag is set; a null result or missing data list
                // throws here and is handled by the catch below.
                fichajes.data = fichajes.data.Where(fichaje => fichaje.visible).ToList();

                return fichajes;
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    Application.Current.MainPage.DisplayAlert("Error", e.Message, "Aceptar");
                });
                return new listaFichajeMaquinas();
            }
        }
        /// <summary>
        /// Returns nothing: a failed status shows an alert and is logged, and any exception is
        /// swallowed, so the caller gets no result either way.
        /// </summary>
        public async Task copiarProcesoOperario(int idMaquina, int numOperario)
        {
            try
            {
                //llamada webapi
                var response = await GlobalObject.BypassGetAsync(GlobalObject.UserData.mainPath + "XamarinApp/copiar_proceso_operario/" + idMaquina + "/" + numOperario);

                if (!response.IsSuccessStatusCode)
                {
                    logs.log("turnos", "Error respuesta copiarProcesosOperario, code: " + response.StatusCode);
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta, LangFile.Aceptar);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the int the server sends, or 1000 both on a non-success status and when the body
        /// does not parse as an int.
        /// </summary>
        public async Task<int> getHorasUltimoFichaje(int idMaquina, int numOperario)
        {
            string rutaWebService = GlobalObject.UserData.mainPath + "XamarinTurnos/getHorasUltimoFichaje/" + idMaquina + "/" + numOperario;
            var response = await GlobalObject.BypassGetAsync(rutaWebService);

            if (!response.IsSuccessStatusCode)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    Application.Current.MainPage.DisplayAlert("Error", LangFile.ErrorRespuesta, LangFile.Aceptar);
                });
                logs.log("turnos", "Error respuesta getHorasUltimoFichaje, code:" + response.StatusCode.ToString());
                return 1000;
            }

            try
            {
                string resultTask = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<int>(resultTask);
            }
            catch (Exception)
            {
                return 1000;
            }
        }
        public async Task<TurnosModelLista> getHorasFichadas(string idsMaquinas, int numOperario)
        {
            // idsMaquinas goes into the path unchanged, so it must already be in the form the
            // endpoint expects.
            string rutaWebService = GlobalObject.UserData.mainPath + "XamarinTurnos/getHorasFichadas/" + idsMaquinas + "/" + numOperario;
            var response = await GlobalObject.BypassGetAsync(rutaWebService);

            if (!response.IsSuccessStatusCode)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    Application.Current.MainPage.DisplayAlert("Error", LangFile.ErrorRespuesta, LangFile.Aceptar);
                });
                logs.log("turnos", "Error respuesta getHorasFichadas, code:" + response.StatusCode.ToString());
                // Null, not an empty list, on failure; callers must check for it.
                return null;
            }
            try
            {
                string resultTask = await response.Content.ReadAsStringAsync();

                var listaFichados = new TurnosModelLista();
                // The server returns a bare array, which becomes the data of a new
                // TurnosModelLista.
                listaFichados.data = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<TurnosModel>>(resultTask);

                return listaFichados;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
