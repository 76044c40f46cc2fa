/*
 * Queries piece counts for an operation and posts an undifferentiated OF assignment. Both methods
 * serialize a request to JSON, send it through the GlobalObject helpers and pass the reply through
 * Webservices.getTempJson before deserializing it. getResumenPiezas has no catch, so network or
 * parse exceptions reach its caller, while asignarOFIndiferida turns any exception into an alert
 * and false.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFIndiferidaRequest;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FendaFen.Portable.Services
{
    public class AsignarOFIndiferidoService
    {
        /// <summary>
        /// The result is either empty (HTTP failure or no rows) or exactly three ints in the order
        /// hechas, cantidad, restantes, which the view model reads by index.
        /// </summary>
        public async Task<System.Collections.Generic.List<int>> getResumenPiezas (int idOperacion)
        {
            var resumenPiezas = new System.Collections.Generic.List<int>();
            string url = GlobalObject.UserData.mainPath + "Perdidas/GetHechas";
            var content = new StringContent(JsonConvert.SerializeObject(new GetConteoRequest(idOperacion)));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = content;
            var response = await GlobalObject.BypassSendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                return resumenPiezas;
            }
            // Only the first row of the response is used; any further rows are ignored.
            var resultadoPiezas = JsonConvert.DeserializeObject<ConteoResponseList>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
            if (resultadoPiezas.data.Count == 0)
            {
                return resumenPiezas;
            }
            int hechas = resultadoPiezas.data[0].hechos;
            int cantidad = resultadoPiezas.data[0].cantidad;
            // Worked example: cantidad 100 and hechos 40 give restantes 60; if hechos exceeds
            // cantidad the value goes negative.
            int restantes = cantidad - hechas;
            resumenPiezas.Add(hechas);
            resumenPiezas.Add(cantidad);
            resumenPiezas.Add(restantes);
            return resumenPiezas;
        }
        public async Task<bool> asignarOFIndiferida(AsignarOFIndiferidaRequest request)
        {
            try
            {
                string url = GlobalObject.UserData.mainPath + "XamarinApp/asignar_operacion_indiferida";
                var content = new StringContent(JsonConvert.SerializeObject(request));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await GlobalObject.BypassPostAsync(url, content);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                // The server replies with a bare integer code: -1 or lower means failure, and 0 or
                // higher counts as success.
                int resCode = JsonConvert.DeserializeObject<int>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                return resCode > -1;
            }
            catch (Exception)
            {
                // The alert Task is discarded, so false is returned while the dialog is still
                // showing.
                _ = Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorSinDefinir, LangFile.Aceptar);
                return false;
            }
        }
    }
}
