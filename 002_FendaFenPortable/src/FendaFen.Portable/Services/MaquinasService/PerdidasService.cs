/*
 * Reads and records machine loss (perdidas) data by POSTing JSON to paths under
 * GlobalObject.UserData.mainPath. Three lookups share one pattern: serialize a
 * PerdidasPorMaquinaRequest, post through BypassPostAsync, pass the body through
 * Webservices.getTempJson and deserialize a listaObservacionesTipo. Each returns null on a
 * non-success status or any exception. TienePerdidasSinJustificar posts the operator, machines and
 * shift start to a bonos endpoint, rewrites the response text, then splits each row's texts into
 * two display lines, using PonerleGuionPalabraDosLineas to add a hyphen when a cut falls inside a
 * word. The two write calls report 1 or 0 from the status code.
 */
using FendaFen.Portable.Models.PerdidasModel;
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
    //*****************************************************************************************************************************
    public class PerdidasService
    {
        /// <summary>
        /// Holds no state, so one instance can serve any number of calls.
        /// </summary>
        public PerdidasService() {

        }

        /// <summary>
        /// Esta función devuelve la lista de perdidas Para el HMIdC de comentarios, se obtiene a través de la máquina que lo está pidiendo.
        /// </summary>
        /// <param name="idMaquina">Identificador de la máquina</param>
        public async Task<listaObservacionesTipo> getGruposPerdidas(int idMaquina)
        {
            // Stays null on every failure path, so callers cannot tell an HTTP error from an
            // exception; they only see null.
            listaObservacionesTipo grupoPerdidas = null;
            try
            {
                string uri = GlobalObject.UserData.mainPath + "XamarinPerdidas/Get_GruposTiposObservacionesPorMaquina/";

                var namePc = new PerdidasPorMaquinaRequest(idMaquina);
                String json = JsonConvert.SerializeObject(namePc);

                StringContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    // The raw body is passed through Webservices.getTempJson before deserializing,
                    // as in the other two lookups.
                    var tempJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    grupoPerdidas = JsonConvert.DeserializeObject<listaObservacionesTipo>((tempJson));

                    return grupoPerdidas;
                }
                else
                {
                    return grupoPerdidas;
                }
            }
            catch (Exception)
            {
                // Catches everything, including JSON errors from the deserialize step, and returns
                // null.
                return grupoPerdidas;
            }
        }

        /// <summary>
        /// Esta función devuelve la lista de perdidas Para el HMIdC de comentarios, se obtiene a través de la máquina que lo está pidiendo.
        /// </summary>
        /// <param name="idMaquina">Identificador de la máquina</param>
        public async Task<listaObservacionesTipo> getPerdidas(int idMaquina)
        {
            listaObservacionesTipo perdidas = null;
            try
            {
                // Same request and response shape as getGruposPerdidas; only the endpoint differs.
                string uri = GlobalObject.UserData.mainPath + "XamarinPerdidas/Get_GruposPadresTiposObservacionesPorMaquina/";

                var namePc = new PerdidasPorMaquinaRequest(idMaquina);
                String json = JsonConvert.SerializeObject(namePc);

                StringContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    var tempJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    perdidas = JsonConvert.DeserializeObject<listaObservacionesTipo>((tempJson));

                    return perdidas;
                }
                else
                {
                    return perdidas;
                }
            }
            catch (Exception)
            {
                return perdidas;
            }
        }

        /// <summary>
        /// Esta función devuelve la lista de perdidas Para el HMIdC de comentarios, se obtiene a través de la máquina que lo está pidiendo.
        /// </summary>
        /// <param name="idMaquina">Identificador de la máquina</param>
        public async Task<listaObservacionesTipo> getSubperdidas(int idMaquina)
        {
            listaObservacionesTipo subperdidas = null;
            try
            {
                // Same pattern again, against the _v2 endpoint.
                string uri = GlobalObject.UserData.mainPath + "XamarinPerdidas/Get_TiposObservacionesPorMaquina_v2/";

                var namePc = new PerdidasPorMaquinaRequest(idMaquina);
                String json = JsonConvert.SerializeObject(namePc);

                StringContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    var tempJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    subperdidas = JsonConvert.DeserializeObject<listaObservacionesTipo>((tempJson));

                    return subperdidas;
                }
                else
                {
                    return subperdidas;
                }
            }
            catch (Exception)
            {
                return subperdidas;
            }
        }

        /// <summary>
        /// Esta función devuelve la lista de perdidas en tiempo de productividad sin justificar.
        /// </summary>
        public async Task<listadAsignOperacionesNew> TienePerdidasSinJustificar(string idsMaquinas)
        {
            // If the "iniRealTurno" property is missing, t stays DateTime.MinValue (year 1) and is
            // sent as-is. The steps before the try below are not covered by its catch.
            DateTime t = new DateTime();

            if (Application.Current.Properties.ContainsKey("iniRealTurno")) {
                t = (DateTime) Application.Current.Properties["iniRealTurno"];
            }

            var url = GlobalObject.UserData.mainPath + "Bonos/Get_bonos_agrupados_general";
            var namePc = new BonosRequestClass(GlobalObject.UserData.Id, idsMaquinas, t);
            String json = JsonConvert.SerializeObject(namePc);

            StringContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // Starts as an empty object, so a non-success status returns this empty result, while
            // an exception returns null.
            listadAsignOperacionesNew result = new listadAsignOperacionesNew();

            try
            {
                // Posts through GlobalObject.client directly, unlike the other calls in this
                // class, which use BypassPostAsync.
                HttpResponseMessage response = await GlobalObject.client.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    var tempJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    // Removes every backslash, then unwraps arrays that arrive quoted as strings.
                    // For example, "lista":"[1,2]" becomes "lista":[1,2].
                    tempJson = tempJson.Replace("\\", "");
                    tempJson = tempJson.Replace("]\"", "]");
                    tempJson = tempJson.Replace("\"[", "[");
                    // Every occurrence of the text null becomes -1, wherever it appears in the
                    // body, before deserializing.
                    tempJson = tempJson.Replace("null", "-1");
                    result = JsonConvert.DeserializeObject<listadAsignOperacionesNew>(tempJson);

                    // If data or any of the texts read below is null, the loop throws and the
                    // catch returns null.
                    for (int i = 0; i < result.data.Count; i++)
                    {
                        //cojo la fecha inicio sin hora
                        DateTime FechaIni = Conversiones.stringToDate(result.data[i].fechaini); 
                        DateTime FechaFin = Conversiones.stringToDate(result.data[i].fechafin);

                        // Dates and times are padded with a space on each side.
                        result.data[i].fechainitxtSinHora = " " + FechaIni.ToString("dd/MM/yyyy") + " ";
                        result.data[i].horainitxt = " " + FechaIni.ToString("HH:mm:ss") + " ";

                        result.data[i].fechafintxtSinHora = " " + FechaFin.ToString("dd/MM/yyyy") + " ";
                        result.data[i].horafintxt = " " + FechaFin.ToString("HH:mm:ss") + " ";

                        // At most 10 characters go on the first line. With 11–20 characters the
                        // rest goes on the second line. Above 20, the second line holds characters
                        // 10–19 plus "...". For example, a 25-character reference gives 10
                        // characters, then 10 characters followed by "...".
                        if (result.data[i].refOF.Length > 10)
                        {
                            result.data[i].refOFPrimeraLinea = result.data[i].refOF.Substring(0, 10);

                            if (result.data[i].refOF.Length > 20)
                            {
                                result.data[i].refOFSegundaLinea = result.data[i].refOF.Substring(10, 10) + "...";
                            }
                            else
                            {
                                result.data[i].refOFSegundaLinea = result.data[i].refOF.Substring(10, result.data[i].refOF.Length - 10);
                            }
                        }
                        else
                        {
                            result.data[i].refOFPrimeraLinea = result.data[i].refOF;
                            result.data[i].refOFSegundaLinea = "";
                        }

                        // Splits at 15 characters. With 16–30 characters the second line gets the
                        // rest. Above 30 it gets only 14 characters (indexes 15–28) plus "...".
                        // For example, a 32-character plano shows 15 characters, then 14 followed
                        // by "...".
                        if (result.data[i].numeroPlano.Length > 15)
                        {
                            result.data[i].numeroPlanoPrimeraLinea = result.data[i].numeroPlano.Substring(0, 15);
                            if (result.data[i].numeroPlano.Length > 30)
                            {
                                result.data[i].numeroPlanoSegundaLinea = result.data[i].numeroPlano.Substring(15, 14) + "...";
                            }
                            else
                            {
                                result.data[i].numeroPlanoSegundaLinea = result.data[i].numeroPlano.Substring(15, result.data[i].numeroPlano.Length - 15);
                            }
                            // The first line is always 15 characters and the second at least one
                            // here, so both indexes read by the check exist.
                            if (PonerleGuionPalabraDosLineas(result.data[i].numeroPlanoPrimeraLinea, result.data[i].numeroPlanoSegundaLinea))
                            {
                                result.data[i].numeroPlanoPrimeraLinea += "-";
                            }
                        }
                        else
                        {
                            result.data[i].numeroPlanoPrimeraLinea = result.data[i].numeroPlano;
                            result.data[i].numeroPlanoSegundaLinea = "";
                        }

                        // Same two-line rule with a 12-character first line; above 24 characters
                        // the second line takes 11 characters plus "...".
                        if (result.data[i].parte.Length > 12)
                        {
                            result.data[i].partePrimeraLinea = result.data[i].parte.Substring(0, 12);
                            if (result.data[i].parte.Length > 24)
                            {
                                result.data[i].parteSegundaLinea = result.data[i].parte.Substring(12, 11) + "...";
                            }
                            else
                            {
                                result.data[i].parteSegundaLinea = result.data[i].parte.Substring(12, result.data[i].parte.Length - 12);
                            }
                            if (PonerleGuionPalabraDosLineas(result.data[i].partePrimeraLinea, result.data[i].parteSegundaLinea))
                            {
                                result.data[i].partePrimeraLinea += "-";
                            }
                        }
                        else
                        {
                            result.data[i].partePrimeraLinea = result.data[i].parte;
                            result.data[i].parteSegundaLinea = "";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while posting, parsing or formatting yields null rather than a
                // partial result.
                return null;
            }
            return result;
        }

        /// <summary>
        /// There is no try here, so a network exception reaches the caller; otherwise it returns 1
        /// on a success status and 0 on any other.
        /// </summary>
        public async Task<int> update_perdida_HistoricoPiezas(string idPerdida, string descripcion, int idHistorico_piezas)
        {
            string uri = GlobalObject.UserData.mainPath + "XamarinPerdidas/Update_Perdida_Historico_Piezas";
            var perdidaPieza = new ItemPerdidaPiezaAchatarrada()
            {
                id = idPerdida,
                descripcion = descripcion,
                idHistorico_piezas = idHistorico_piezas
            };

            String json = JsonConvert.SerializeObject(perdidaPieza);
            StringContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);

            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Sends the scrapped count with the loss and causing operation; like the update call, it
        /// returns 1 or 0 and lets exceptions propagate.
        /// </summary>
        public async Task<int> Insert_perdida_historico_contador(int idMaquina, int piezasAchatarradas, int idPerdida, int idOperacionCausante)
        {
            string uri = GlobalObject.UserData.mainPath + "XamarinPerdidas/Insert_perdida_historico_contador";
            var contadorPieza = new ItemContadorPiezaAchatarrada()
            {
                idMaquina = idMaquina,
                piezasAchatarradas = piezasAchatarradas,
                idPerdida = idPerdida,
                idOperacionCausante = idOperacionCausante,
            };

            String json = JsonConvert.SerializeObject(contadorPieza);
            StringContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);

            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Comprueba que cuando se pone en dos líneas, no se corta por dentro de una palabra
        /// Así, si se empieza una palabra en una línea, se le pone un guión y se continua en la otra
        /// </summary>
        /// <param name="palabra1">Palabra de la primera línea</param>
        /// <param name="palabra2">Palabra de la segunda línea</param>
        /// <returns>
        /// Devuelve True cuando se ha cortado entre medías de una palabra
        /// Devuelve False cuando no ha sido así
        /// </returns>
        public bool PonerleGuionPalabraDosLineas(string palabra1, string palabra2)
        {
            // True only when the last character of palabra1 and the first of palabra2 are both
            // something other than a space, '_', '-' or a digit. For example, "TORNILLO" then "S
            // M8" gives 'O' and 'S', so true and a hyphen is added, while "PIEZA_" gives false. An
            // empty string makes the indexing throw.
            if (palabra1[palabra1.Length - 1] != ' ' && palabra1[palabra1.Length - 1] != '_' && palabra1[palabra1.Length - 1] != '-' &&
                palabra1[palabra1.Length - 1] != '0' && palabra1[palabra1.Length - 1] != '1' && palabra1[palabra1.Length - 1] != '2' && palabra1[palabra1.Length - 1] != '3' && palabra1[palabra1.Length - 1] != '4' &&
                palabra1[palabra1.Length - 1] != '5' && palabra1[palabra1.Length - 1] != '6' && palabra1[palabra1.Length - 1] != '7' && palabra1[palabra1.Length - 1] != '8' && palabra1[palabra1.Length - 1] != '9'
                 && palabra2[0] != ' ' && palabra2[0] != '_' && palabra2[0] != '-' &&
                palabra2[0] != '0' && palabra2[0] != '1' && palabra2[0] != '2' && palabra2[0] != '3' && palabra2[0] != '4' &&
                palabra2[0] != '5' && palabra2[0] != '6' && palabra2[0] != '7' && palabra2[0] != '8' && palabra2[0] != '9')
            {
                return true;
            }
            return false;
        }

    }
    //*****************************************************************************************************************************
}
