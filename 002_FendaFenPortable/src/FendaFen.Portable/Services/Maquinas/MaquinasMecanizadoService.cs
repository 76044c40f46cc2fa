/*
 * Talks to the machining-machine endpoints: reloads one machine's data, loads the current axis
 * values of a machine, and closes a machine state. Each call serializes a small request object to
 * JSON, posts it through GlobalObject.BypassPostAsync and reads the answer. None of them catches
 * exceptions, so network or parse errors reach the caller. The axis and state calls run themselves
 * again after an Unauthorized reply once GlobalObject.GestionUsuarios.RefreshAccess returns true.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using static FendaFen.Portable.Models.MaquinasModel.MaquinasModel;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace FendaFen.Portable.Services.MaquinasService
{
    public class MaquinasMecanizadoService
    {
        public async Task<MaquinaData> recargarDatosMaquina(int idMaquina)
        {
            // Returned empty when the post fails or the list comes back with no items.
            MaquinaData maquina = new MaquinaData();

            string rutaWebService = GlobalObject.UserData.mainPath + "XamarinMaquinasMecanizado/GetDatosMaquinasXamarin_ById";

            var json = JsonConvert.SerializeObject(new idMaquinaOperarioClass(idMaquina.ToString(), GlobalObject.UserData.Id));

            HttpContent contentPost = new StringContent(json);
            contentPost.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(rutaWebService, contentPost);

            if (response.IsSuccessStatusCode)
            {
                string resultTask = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                // Every occurrence of the text null becomes -1 before parsing, so JSON null values
                // arrive in MaquinaData as -1.
                resultTask = resultTask.Replace("null", "-1");

                var listaMaquinas = JsonConvert.DeserializeObject<MaquinaDataList>(resultTask);

                // Only the first machine in the list is returned, since the request asks for a
                // single id.
                if (listaMaquinas.data.Count > 0)
                {
                    maquina = listaMaquinas.data[0];
                    return maquina;
                }                
            }

            return maquina;
        }

        public async Task<ValoresEjesMaquinaList> CargarDatosEjesMaquina(string idMaquina)
        {
            ValoresEjesMaquinaList maquinaActualValores = new ValoresEjesMaquinaList();

            string rutaWebService = GlobalObject.UserData.mainPath + "XamarinMaquinasMecanizado/GetDatosEjesMaquina";

            var json = JsonConvert.SerializeObject(new idMaquinaClass(idMaquina));

            HttpContent contentPost = new StringContent(json);
            contentPost.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(rutaWebService, contentPost);

            if (response.IsSuccessStatusCode)
            {
                // These steps turn arrays sent as quoted strings into plain JSON arrays.
                // Backslashes go first so escaped quotes become plain; then the quotes around the
                // brackets are dropped. For example, "x":"[\"a\"]" becomes "x":"["a"]" and then
                // "x":["a"].
                string resultTask = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                resultTask = resultTask.Replace("\\", "");
                resultTask = resultTask.Replace("]\"", "]");
                resultTask = resultTask.Replace("\"[", "[");

                resultTask = resultTask.Replace("null", "-1");
                
                maquinaActualValores = JsonConvert.DeserializeObject<ValoresEjesMaquinaList>(resultTask);
                return maquinaActualValores;
            }
            else if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                if (GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    return await CargarDatosEjesMaquina(idMaquina);
                }
            }

            return maquinaActualValores;
        }

        /// <summary>
        /// Returns 1 when the server accepts the state end and -1 otherwise. The parameters take
        /// fechaFin before fechaIni, while DatosEstadoClass receives fechaIni first.
        /// </summary>
        public async Task<int> terminarEstado(int id, string tipoProceso, string textoDescripcion, DateTime fechaFin, DateTime fechaIni, string idOperacion, string idPlanificado, string idHistoricoProcesos, string nombrePrograma, bool offline, string idMantenimiento, DateTime fechaMantenimiento, int idMantienimientoTipoPerdida, int idOperacionManual, string motivoMantenimiento = "")
        {
            string rutaWebService = GlobalObject.UserData.mainPath + "XamarinMaquinasMecanizado/TerminarEstado";

            // The loss type id and fechaMantenimiento are sent as their ToString text, so the date
            // format follows the current culture.
            var json = JsonConvert.SerializeObject(new DatosEstadoClass(id, fechaIni, fechaFin, tipoProceso, textoDescripcion, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantienimientoTipoPerdida.ToString(),
                                                                        idMantenimiento, fechaMantenimiento.ToString(), motivoMantenimiento));

            HttpContent contentPost = new StringContent(json);
            contentPost.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(rutaWebService, contentPost);

            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            else if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                // Repeats the whole call with the same arguments after a successful token refresh.
                if (GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    return await terminarEstado(id, tipoProceso, textoDescripcion, fechaFin, fechaIni, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento, idMantienimientoTipoPerdida, idOperacionManual, motivoMantenimiento);
                }

            }

            return -1;
        }
    }
}
