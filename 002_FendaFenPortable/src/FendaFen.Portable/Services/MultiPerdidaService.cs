/*
 * Sends the timeline of stops chosen for justification, with the ids that identify the process,
 * operation and machine, to the server's multi-stop justification endpoint. It returns the boolean
 * the server answers with. A failure status or any exception returns false instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.PerdidasModel;
using Newtonsoft.Json;

namespace FendaFen.Portable.Services
{
    public class MultiPerdidaService
    {
        public async Task<bool> justificarPerdida(ObservableCollection<TimelineItem> timelinePerdidas, string idsHistoricoProceso, bool justificarHastaFinProceso, int idHistorico_operaciones, int idOperacionCausante, int idProcesos_Tipo_Justificado, int idMaquina)
        {
            // The anonymous object serializes each parameter under its own name, so renaming a
            // parameter changes the JSON field the server receives.
            var stringContentRequest = new StringContent(JsonConvert.SerializeObject(new
            {
                timelinePerdidas,
                idsHistoricoProceso,
                justificarHastaFinProceso,
                idHistorico_operaciones,
                idOperacionCausante,
                idProcesos_Tipo_Justificado,
                idMaquina
            }));
            stringContentRequest.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var url = GlobalObject.UserData.mainPath + "Perdidas/justificarMultiPerdida";

            try
            {
                var response = await GlobalObject.BypassPostAsync(url, stringContentRequest);

                if (response.IsSuccessStatusCode)
                {
                    //Leyendo la respuesta
                    var responseJson = await response.Content.ReadAsStringAsync();
                    //Aplicando el JSON deserializado al objeto directamente(es menos eficiente que en dos pasos como se hace habitualmente)
                    return JsonConvert.DeserializeObject<bool>(responseJson);
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
