/*
 * Wraps the server calls that a machine-operation screen makes. Each method builds a URL from
 * GlobalObject.UserData.mainPath plus an endpoint route, sends a JSON body, a GET or a multipart
 * upload, and turns the reply into a model, a status number, a bool or nothing. Most POST methods
 * go through GlobalObject.BypassPostAsync. When such a reply fails with the reason phrase
 * "Unauthorized", they call GlobalObject.GestionUsuarios.RefreshAccess and, if it returns true,
 * call themselves again with the same arguments. Several read paths unwrap the body with
 * Webservices.getTempJson before deserializing, and some rewrite JSON nulls to -1 first. The class
 * keeps no state of its own; user id, base path, auth header and open screens all come from
 * GlobalObject.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Models;
using FendaFen.Portable.Auxiliares;
using Xamarin.Forms;
using System.Net.Http.Headers;
using System.Collections.ObjectModel;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.PerdidasModel;
using Plugin.Media.Abstractions;
using Nito.AsyncEx;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Models.DistribucionTiempos;
using Plugin.LocalNotifications;

namespace FendaFen.Portable.Services
{
    /// <summary>
    /// Holds no fields, so any instance behaves the same as any other and can be created wherever a
    /// call is needed.
    /// </summary>
    public class MaquinaService
    {

        /// <summary>
        /// Fetches grouped records for one machine, or for a set of machines, on a given date and
        /// keeps only the entries flagged justificar. When idsMaquinas is "", the filter is
        /// idMaquina as text, so idMaquina 7 sends "7". Any other idsMaquinas string is sent
        /// exactly as given in place of idMaquina. Every failure path ends in an empty
        /// listadAsignOperacionesNew, so callers get an object back rather than null.
        /// </summary>
        public async Task<listadAsignOperacionesNew> Get_paradasNoJustificadas(int idMaquina, DateTime fecha, string idsMaquinas = "")
        {
            try
            {
                // Starting value, returned as-is when the reply fails and no token refresh takes
                // place.
                listadAsignOperacionesNew listPerdidas = new listadAsignOperacionesNew();
                string paginaConsulta = GlobalObject.UserData.mainPath + "Bonos/Get_bonos_agrupados_general";

                string idsMaquinasFiltro = idMaquina.ToString();
                // The check compares against "" and not against null, so an explicit null argument
                // differs from "" and is sent as the filter in place of idMaquina.
                if (idsMaquinas != "")
                {
                    idsMaquinasFiltro = idsMaquinas;
                }

                // The body pairs the logged-in user's id with the filter string and the date,
                // serialized by Json.NET.
                StringContent _content = new StringContent(
                    JsonConvert.SerializeObject(
                    new BonosRequestClass(GlobalObject.UserData.Id, idsMaquinasFiltro, fecha)));

                // StringContent defaults to a text/plain content type, so the JSON media type is
                // set explicitly for the server to bind the body as JSON; every POST in this class
                // repeats this step.
                _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

                if (response.IsSuccessStatusCode)
                {
                    string everything = await response.Content.ReadAsStringAsync();
                    // The raw body passes through Webservices.getTempJson before deserializing,
                    // the same unwrapping step the other read methods here use.
                    var temp = Auxiliares.Webservices.getTempJson(everything);
                    listPerdidas = JsonConvert.DeserializeObject<listadAsignOperacionesNew>(temp);

                    // Rebuilds data as a new ObservableCollection holding only the entries whose
                    // justificar is true. If data came back null, Where throws and the general
                    // catch below leads to an empty result.
                    listPerdidas.data = new ObservableCollection<ItemAsignOperacionesNew>(listPerdidas.data.Where(f => f.justificar == true));


                    return listPerdidas;
                }
                else
                {
                    // Matches the reason phrase text, which is "Unauthorized" for a standard HTTP
                    // 401 reply.
                    if (response.ReasonPhrase.Equals("Unauthorized"))
                    {
                        LogModel log = new LogModel();
                        log.pantalla = "Maquina";
                        log.mensaje = "Get_paradasNoJustificadas";
                        log.token = GlobalObject.UserData.RefreshToken;
                        log.userid = "";
                        if (Application.Current.Properties.ContainsKey("email"))
                        {
                            log.userid = Application.Current.Properties["email"].ToString() + " - " + Application.Current.Properties["idDb"].ToString();
                        }

                        // After a successful token refresh, the whole request is repeated with the
                        // same arguments and that result is returned. If the refresh fails,
                        // control falls through to return listPerdidas, which is still the empty
                        // object.
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            return await Get_paradasNoJustificadas(idMaquina, fecha, idsMaquinas);
                        }
                    }
                }

                return listPerdidas;
            }
            catch (HttpRequestException ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
                // A failed connection shows a localized error alert on the main page, then falls
                // through to the empty result at the end.
                await Application.Current.MainPage.DisplayAlert(FendaFen.Portable.Idiomas.LangFile.Error, FendaFen.Portable.Idiomas.LangFile.SinConexion, "", FendaFen.Portable.Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
                // HttpClient reports a request timeout as TaskCanceledException, so this branch
                // shows the timeout message instead of the no-connection one.
                await Application.Current.MainPage.DisplayAlert(FendaFen.Portable.Idiomas.LangFile.Error, FendaFen.Portable.Idiomas.LangFile.TiempoEsperaAgotado, "", FendaFen.Portable.Idiomas.LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
            }
            // Reached only after a caught exception: a fresh empty object.
            return new listadAsignOperacionesNew();
        }


        /// <summary>
        /// Fetches the current data of one machine for the logged-in operator and returns the first
        /// element of the reply's list. A fresh MaquinaData comes back when the list is empty, the
        /// reply fails or an exception occurs. This method does not refresh the token on an
        /// "Unauthorized" reply.
        /// </summary>
        public async Task<Models.MaquinaModel.MaquinaModel.MaquinaData> recargarDatosMaquina(int idMaquina)
        {
            Models.MaquinaModel.MaquinaModel.MaquinaData listmaq = new Models.MaquinaModel.MaquinaModel.MaquinaData();
            string paginaConsulta = GlobalObject.UserData.mainPath + "Maquinas/GetDatosMaquinasXamarin_ById";

            // The machine id travels as text next to the operator's user id.
            StringContent _content = new StringContent(
                JsonConvert.SerializeObject(
                new idMaquinaOperarioClass(idMaquina.ToString(), GlobalObject.UserData.Id)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);
                if (response.IsSuccessStatusCode)
                {
                    string everything = await response.Content.ReadAsStringAsync();
                    var temp = Auxiliares.Webservices.getTempJson(everything);
                    // Every "null" in the JSON text becomes -1 before deserializing into the list
                    // type, so numeric fields with no value arrive as -1 in the MaquinaData items
                    // rather than failing to parse.
                    Models.MaquinasModel.MaquinasModel.MaquinaDataList listMaquinasActuales = JsonConvert.DeserializeObject<Models.MaquinasModel.MaquinasModel.MaquinaDataList>(temp.Replace("null", "-1"));
                    // With zero items, control leaves the if and returns the empty MaquinaData
                    // created at the top.
                    if (listMaquinasActuales.data.Count > 0)
                    {
                        listmaq = listMaquinasActuales.data[0];


                        return listmaq;
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
                await Application.Current.MainPage.DisplayAlert(FendaFen.Portable.Idiomas.LangFile.Error, FendaFen.Portable.Idiomas.LangFile.SinConexion, "", FendaFen.Portable.Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
                await Application.Current.MainPage.DisplayAlert(FendaFen.Portable.Idiomas.LangFile.Error, FendaFen.Portable.Idiomas.LangFile.TiempoEsperaAgotado, "", FendaFen.Portable.Idiomas.LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
                // Unlike Get_paradasNoJustificadas, any other exception here, parsing errors
                // included, also raises a generic error alert.
                await Application.Current.MainPage.DisplayAlert(FendaFen.Portable.Idiomas.LangFile.Error, FendaFen.Portable.Idiomas.LangFile.AlgunError, "", FendaFen.Portable.Idiomas.LangFile.Aceptar);
            }
            return listmaq;
        }

        /// <summary>
        /// Loads the axis values of a machine. The reply carries arrays encoded as JSON strings, so
        /// the text is reshaped before deserializing. On refusal or error, an empty
        /// ValoresEjesMaquinaList is returned.
        /// </summary>
        public async Task<ValoresEjesMaquinaList> CargarDatosEjesMaquina(string idMaquina)
        {
            ValoresEjesMaquinaList maquinaActualValores = new Models.MaquinaModel.MaquinaModel.ValoresEjesMaquinaList();

            string paginaConsulta = GlobalObject.UserData.mainPath + "Maquinas/GetDatosEjesMaquina";

            StringContent _content = new StringContent(JsonConvert.SerializeObject(
                new idMaquinaClass(idMaquina)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

                if (response.IsSuccessStatusCode)
                {
                    string everything = await response.Content.ReadAsStringAsync();
                    var temp = Auxiliares.Webservices.getTempJson(everything);

                    // Removing backslashes first exposes the quotes inside the encoded arrays so
                    // the next two replacements can match. For example, "ejes":"[1,2]" becomes
                    // "ejes":"[1,2] after the first of them and "ejes":[1,2] after the second,
                    // which is a real JSON array.
                    temp = temp.Replace("\\", "");
                    temp = temp.Replace("]\"", "]");
                    temp = temp.Replace("\"[", "[");
                    // JSON nulls are turned into -1 after the reshaping, so missing axis values
                    // read as -1.
                    temp = temp.Replace("null", "-1");

                    maquinaActualValores = JsonConvert.DeserializeObject<Models.MaquinaModel.MaquinaModel.ValoresEjesMaquinaList>(temp);

                    return maquinaActualValores;
                }
                else
                {
                    if (response.ReasonPhrase.Equals("Unauthorized"))
                    {
                        // When the refresh succeeds, the same machine is queried again and that
                        // result is returned.
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            return await CargarDatosEjesMaquina(idMaquina);
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
                await Application.Current.MainPage.DisplayAlert(FendaFen.Portable.Idiomas.LangFile.Error, FendaFen.Portable.Idiomas.LangFile.SinConexion, "", FendaFen.Portable.Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
                await Application.Current.MainPage.DisplayAlert(FendaFen.Portable.Idiomas.LangFile.Error, FendaFen.Portable.Idiomas.LangFile.TiempoEsperaAgotado, "", FendaFen.Portable.Idiomas.LangFile.Aceptar);
            }
            catch { }
            return maquinaActualValores;
        }

        /// <summary>
        /// Fetches the recent maintenance items of a machine and returns the data collection of the
        /// reply. A new empty collection comes back on a failed reply or on any exception, and
        /// there is no token refresh on this path.
        /// </summary>
        public async Task<ObservableCollection<itemMantenimiento>> obtenerMantenimientos(string idMaquina)
        {

            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinMenuHMI/Get_MantenimientosRecientes_Xamarin";

            StringContent _content = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(idMaquina)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, paginaConsulta);

            request.Content = _content;
            try
            {
                // The post reuses the same JSON body that holds the machine id.
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);
                if (response.IsSuccessStatusCode)
                {
                    string everything = await response.Content.ReadAsStringAsync();
                    var temp = Auxiliares.Webservices.getTempJson(everything);
                    ListaMantenimientos list = JsonConvert.DeserializeObject<ListaMantenimientos>(temp);
                    return list.data;
                }

            }
            catch (Exception ex)
            {
                _ = ex; //Evitar error de variable sin utilizar
                return new ObservableCollection<itemMantenimiento>();
            }
            return new ObservableCollection<itemMantenimiento>();

        }
        /// <summary>
        /// Reports how many pieces ended as terminadas, achatarradas and apartadas for the
        /// operation currently loaded on maq. The ids come from maq, together with its
        /// semiAutomatica flag and numeroSerieHP. Returns true on success and false otherwise.
        /// There is no try/catch here, so network exceptions reach the caller.
        /// </summary>
        public async Task<bool> FinalizarOperacion_Ejecutar(int terminadas, int achatarradas, int apartadas, Models.MaquinaModel.MaquinaModel.MaquinaData maq)
        {
            string paginaConsulta = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";

            // The request constructor takes these ids as strings, so each numeric id is converted
            // here.
            string idMaq = maq.id.ToString();
            string idOperacion = maq.idOperacion.ToString();
            string idProceso = maq.idProceso.ToString();
            string idHistoricoOperaciones = maq.idHistoricoOperaciones.ToString();
            bool semiautomatica = maq.semiAutomatica;

            StringContent _content = new StringContent(
                JsonConvert.SerializeObject(
                new FinalizarAsignacionOfflineRequest(idMaq, idOperacion, idProceso,
                idHistoricoOperaciones, semiautomatica, terminadas, achatarradas, apartadas, maq.numeroSerieHP)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                // After a successful refresh, the same counts are posted again and that outcome is
                // returned. A failed refresh leads to false.
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        return await FinalizarOperacion_Ejecutar(terminadas, achatarradas, apartadas, maq);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Loads every OF that can be assigned to the machine, searching with an empty text and
        /// three false flags. Unlike most read methods here, the body is not passed through
        /// getTempJson. The try covers only reading and parsing, so exceptions from the post itself
        /// reach the caller.
        /// </summary>
        public async Task<listadOF> getOF(string idMaquina)
        {
            string paginaConsulta = GlobalObject.UserData.mainPath + "perdidas/cargarOFsAsignarOperacionesTodas";

            StringContent _content = new StringContent(
                JsonConvert.SerializeObject(
                new OFBusquedaRequestClass(idMaquina, "", false, false, false)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

            if (response.IsSuccessStatusCode)
            {
                try
                {
                    string everything = await response.Content.ReadAsStringAsync();

                    // In the C# literal, "\\r\\n" is the four characters backslash, r, backslash,
                    // n: the escaped line break inside JSON string values. Each one is replaced by
                    // a space so text fields come through on one line.
                    everything = everything.Replace("\\r\\n", " ");
                    // JSON nulls become -1 so numeric OF fields without a value still deserialize.
                    everything = everything.Replace("null", "-1");

                    var temp = everything;
                    listadOF list = JsonConvert.DeserializeObject<listadOF>(temp);

                    return list;

                }
                catch (Exception erre)
                {
                    _ = erre; // Evitar error de variable sin utilizar
                    // A parse failure gives an empty listadOF instead of an exception.
                    return new listadOF();
                }

            }
            else
            {
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {

                    // On a 401 reply with a successful refresh, the list is requested again. If
                    // the refresh fails, an empty list comes back, and any other failure also
                    // yields an empty list.
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        return await getOF(idMaquina);

                    }
                    return new listadOF();
                }
                return new listadOF();
            }
        }

        /// <summary>
        /// Assigns the OF whose idOperacion equals idOperacionSiguiente to the machine. It loads
        /// the OF list through getOF, picks the matching item, and posts it with the operator
        /// number, the machine's process type and offline flag, and colada, numeroSerie and lote.
        /// On success it stores the returned historic id on the chosen item and passes that item to
        /// GlobalObject.Perdidas when that screen exists. Nothing is returned, so the only visible
        /// result is that update.
        /// </summary>
        public async Task AsignarOF_ejecutar(int idOperacionActual, int idOperacionSiguiente, string colada, string lote, string numeroSerie, Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual)
        {
            listadOF list = await getOF(maquinaActual.id.ToString());
            // idOperacion is a string on each item and is parsed per item, so idOperacionSiguiente
            // 15 matches an item holding "15". A non-numeric value throws FormatException, which
            // is not caught here.
            var selectedOFNuevo = list.data.Where(x => int.Parse(x.idOperacion) == idOperacionSiguiente).FirstOrDefault();
            // With no matching OF, nothing is sent to the server.
            if (selectedOFNuevo == null)
            {
                return;
            }
            var siguienteOF = list.data.Where(x => int.Parse(x.idOperacion) == idOperacionActual);

            string paginaConsulta = GlobalObject.UserData.mainPath + "Perdidas/asignar_OF_a_operacion";

            // The request constructor is positional. It takes the OF's idOperacion and id, the
            // machine id, the operator number, then fixed "-1", four 0s and -1, then the offline
            // flag, colada, numeroSerie and lote. Note that numeroSerie comes before lote here,
            // while the method's parameters list lote first.
            StringContent _content = new StringContent(JsonConvert.SerializeObject(new saveOFRequestClass(selectedOFNuevo.idOperacion, selectedOFNuevo.id.ToString(), maquinaActual.id.ToString(), GlobalObject.UserData.numOperario.ToString(), "-1", maquinaActual.idProcesos_Tipo, 0, 0, 0, 0, -1, maquinaActual.puestoOffline, colada, numeroSerie, lote)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

            if (response.IsSuccessStatusCode)
            {
                try
                {
                    string everything = await response.Content.ReadAsStringAsync();
                    var temp = Auxiliares.Webservices.getTempJson(everything);

                    // The reply is a quoted number, for example "123" with its quotes. The quotes
                    // are stripped and the rest is parsed to 123. A non-numeric reply makes
                    // int.Parse throw into the catch below.
                    temp = temp.Replace("\"", "");
                    selectedOFNuevo.idHistorico = int.Parse(temp);

                    // Perdidas is null when that screen has not been created, and in that case
                    // only the item's idHistorico changes.
                    if (GlobalObject.Perdidas != null)
                    {
                        GlobalObject.Perdidas.UpdateItemSourceOF(selectedOFNuevo);
                    }

                }
                catch (Exception error)
                {
                    // Parse or update failures are only written to the console; the assignment on
                    // the server is not undone.
                    System.Console.WriteLine("No recarga perdidas." + error.Message);
                }

            }
            else
            {
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {

                    // After a successful refresh, the assignment starts again with the same
                    // arguments.
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, maquinaActual);

                    }
                }
            }
        }

        /// <summary>
        /// Posts a state change for machine id with its time window, description texts, related
        /// ids, maintenance data and optional preparation and serial details. Returns 1 on success,
        /// -1 on failure, or the result of the retry after a successful token refresh. Note that
        /// the signature takes fechaFin before fechaIni, while DatosEstadoClass receives fechaIni
        /// first.
        /// </summary>
        public async Task<int> asignarEstado(int id, string tipoProceso, string textoDescripcion, DateTime fechaFin, DateTime fechaIni, string idOperacion, string idPlanificado, string idHistoricoProcesos, string nombrePrograma, bool offline, string idMantenimiento, DateTime fechaMantenimiento, int idMantienimientoTipoPerdida, bool pararPreparacion = false, ObservableCollection<DistribucionTiemposModel> preparacionMultiple = null, string nSerie = "", string colada = "", string lote = "", bool continuar = false)
        {
            int estadoAsignado = -1;
            string paginaConsulta = GlobalObject.UserData.mainPath + "Maquinas/AsignarEstado";

            // fechaMantenimiento is sent as text through DateTime.ToString(), which formats with
            // the device's current culture. The loss type id is also sent as text, and "" and -1
            // fill fixed slots, while the optional parameters are passed through unchanged.
            StringContent _content = new StringContent(
                JsonConvert.SerializeObject(
                new DatosEstadoClass(id, fechaIni, fechaFin, tipoProceso, textoDescripcion,
                idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline,
                idMantienimientoTipoPerdida.ToString(), idMantenimiento, fechaMantenimiento.ToString(), "", -1,
                pararPreparacion, preparacionMultiple, nSerie, colada, lote, continuar)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

            if (response.IsSuccessStatusCode)
            {
                estadoAsignado = 1;
            }
            else
            {

                if (response.ReasonPhrase.Equals("Unauthorized"))
                {

                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // The retry forwards every argument, optional ones included, in the same
                        // order as the signature.
                        estadoAsignado = await asignarEstado(id, tipoProceso, textoDescripcion, fechaFin, fechaIni, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento, idMantienimientoTipoPerdida, pararPreparacion, preparacionMultiple, nSerie, colada, lote, continuar);
                    }
                }
            }
            return estadoAsignado;
        }

        /// <summary>
        /// Same body, result codes and retry flow as asignarEstado, but posted to the
        /// AsignarEstadoAnterior route. A change to the DatosEstadoClass arguments in one method
        /// normally needs the same change in the other.
        /// </summary>
        public async Task<int> asignarEstadoAnterior(int id, string tipoProceso, string textoDescripcion, DateTime fechaFin, DateTime fechaIni, string idOperacion, string idPlanificado, string idHistoricoProcesos, string nombrePrograma, bool offline, string idMantenimiento, DateTime fechaMantenimiento, int idMantienimientoTipoPerdida, bool pararPreparacion = false, ObservableCollection<DistribucionTiemposModel> preparacionMultiple = null, string nSerie = "", string colada = "", string lote = "", bool continuar = false)
        {
            int estadoAsignado = -1;
            string paginaConsulta = GlobalObject.UserData.mainPath + "Maquinas/AsignarEstadoAnterior";

            StringContent _content = new StringContent(
                JsonConvert.SerializeObject(
                new DatosEstadoClass(id, fechaIni, fechaFin, tipoProceso, textoDescripcion,
                idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline,
                idMantienimientoTipoPerdida.ToString(), idMantenimiento, fechaMantenimiento.ToString(), "", -1,
                pararPreparacion, preparacionMultiple, nSerie, colada, lote, continuar)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

            if (response.IsSuccessStatusCode)
            {
                estadoAsignado = 1;
            }
            else
            {

                if (response.ReasonPhrase.Equals("Unauthorized"))
                {

                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        estadoAsignado = await asignarEstadoAnterior(id, tipoProceso, textoDescripcion, fechaFin, fechaIni, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento, idMantienimientoTipoPerdida, pararPreparacion, preparacionMultiple, nSerie, colada, lote, continuar);
                    }
                }
            }
            return estadoAsignado;
        }

        /// <summary>
        /// Ends a state for machine id and returns 1 on success or -1 on failure, with the same
        /// refresh-and-retry rule as asignarEstado. It uses the shorter DatosEstadoClass
        /// constructor: motivoMantenimiento takes the slot where the other two methods send "", and
        /// no preparation, serial, colada or lote data is sent.
        /// </summary>
        public async Task<int> terminarEstado(int id, string tipoProceso, string textoDescripcion, DateTime fechaFin, DateTime fechaIni, string idOperacion, string idPlanificado, string idHistoricoProcesos, string nombrePrograma, bool offline, string idMantenimiento, DateTime fechaMantenimiento, int idMantienimientoTipoPerdida, string motivoMantenimiento = "")
        {

            int estadoAsignado = -1;
            string paginaConsulta = GlobalObject.UserData.mainPath + "Maquinas/TerminarEstado";

            StringContent _content = new StringContent(
                JsonConvert.SerializeObject(
                new DatosEstadoClass(id, fechaIni, fechaFin, tipoProceso, textoDescripcion,
                idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline,
                idMantienimientoTipoPerdida.ToString(), idMantenimiento, fechaMantenimiento.ToString(), motivoMantenimiento, -1)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

            if (response.IsSuccessStatusCode)
            {
                estadoAsignado = 1;
            }
            else
            {

                if (response.ReasonPhrase.Equals("Unauthorized"))
                {

                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        estadoAsignado = await terminarEstado(id, tipoProceso, textoDescripcion, fechaFin, fechaIni, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento, idMantienimientoTipoPerdida, motivoMantenimiento);
                    }
                }
            }
            return estadoAsignado;

        }

        /// <summary>
        /// Finishes the operation loaded on maq. Offline stations (puestoOffline) post to the
        /// offline route, clear the offline station and close the top modal page. Online stations
        /// post their process id to Perdidas/finalizarAsignacion and close the top modal page. The
        /// method is async void, so callers cannot await it, and success shows only as the modal
        /// page closing.
        /// </summary>
        public async void FinalizarOperacion(Models.MaquinaModel.MaquinaModel.MaquinaData maq, string operacion = "")
        {

            bool PreguntarCantidad = false;


            if (maq.puestoOffline) //Offline
            {
                string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline";
                string idProceso = maq.idProceso.ToString();
                // OFRequestClass receives the operation first and the process id second.
                StringContent _content = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(maq.Operacion.ToString(), idProceso)));

                _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

                if (response.IsSuccessStatusCode)
                {
                    // The offline station is cleared before the modal page is popped.
                    GlobalObject.MaquinaOffline.limpiarPuesto();
                    // PopModalAsync removes the topmost modal page. The call is not awaited, so
                    // the method goes on while the page closes.
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {

                    if (response.ReasonPhrase.Equals("Unauthorized"))
                    {

                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            // AsyncContext.Run runs the retried call on its own single-threaded
                            // context and blocks this thread until that call completes. The
                            // offline branch does not use operacion, so passing only maq is enough
                            // here.
                            AsyncContext.Run(() => FinalizarOperacion(maq));


                        }
                    }
                }
            }
            else if (PreguntarCantidad) //online preguntarCantidad
            {
                var number = await Application.Current.MainPage.DisplayPromptAsync(FendaFen.Portable.Idiomas.LangFile.PiezasRealizadas, FendaFen.Portable.Idiomas.LangFile.PreguntaPiezasRealizadas, initialValue: "0", keyboard: Keyboard.Numeric);
                int cantidadint = -1;
                if (number != null)
                {
                    int.TryParse(number, out cantidadint);
                }

                if (cantidadint >=0)
                {
                    string paginaConsulta = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                    string idProceso = maq.idProceso.ToString();

                    if (!(operacion.Equals("")))//Acabar operacion de mecanizado
                    {
                        idProceso = operacion;
                    }
                    string cantidad = cantidadint.ToString();

                    StringContent _content = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(idProceso, cantidad)));

                    _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

                    if (response.IsSuccessStatusCode)
                    {


                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {

                        if (response.ReasonPhrase.Equals("Unauthorized"))
                        {

                            if (GlobalObject.GestionUsuarios.RefreshAccess())
                            {
                                AsyncContext.Run(() => FinalizarOperacion(maq));

                            }
                        }
                    }
                }
            }
            else //Online
            {

                // Online path.
                string paginaConsulta = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                string idProceso = maq.idProceso.ToString();


                // A non-empty operacion replaces the machine's idProceso, so operacion "42" sends
                // "42" instead of maq.idProceso.
                if (!(operacion.Equals("")))//Acabar operacion de mecanizado
                {
                    idProceso = operacion;
                }

                // idMaquinaClass serves here as the wrapper for the process id string.
                StringContent _content = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(idProceso)));

                _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

                if (response.IsSuccessStatusCode)
                {


                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {

                    if (response.ReasonPhrase.Equals("Unauthorized"))
                    {

                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            // Unlike the offline retry, this one also passes operacion, so the
                            // retried request targets the same process id.
                            AsyncContext.Run(() => FinalizarOperacion(maq, operacion));

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts the piece's history, machine, operation and process ids with the offline and
        /// esSeriado flags. Returns 1 when the server accepts and 0 otherwise. There is no token
        /// refresh and no catch, so network exceptions reach the caller.
        /// </summary>
        public async Task<int> achatarrarPieza(int idhistoricooperaciones, bool offline, int idMaquina, int idOperacion, int idProceso, bool esSeriado)
        {
            int validacion = 0;
            string paginaConsulta = GlobalObject.UserData.mainPath + "Maquinas/AchatarrarPieza";

            StringContent _content = new StringContent(
                JsonConvert.SerializeObject(
                new AchatarrarPiezaModel(idhistoricooperaciones, offline, idMaquina, idOperacion, idProceso, esSeriado)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

            if (response.IsSuccessStatusCode)
            {
                validacion = 1;
            }
            return validacion;
        }

        /// <summary>
        /// Sends a GET with the history id in the path through BypassSendAsync and returns the body
        /// text unparsed. Returns "" on a failed reply.
        /// </summary>
        public async Task<string> solicitarImagenOperacion(int idHistoricoOperaciones)
        {
            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinApp/Get_ImagenesOperacion/" + idHistoricoOperaciones.ToString();

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, paginaConsulta);

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                string nombreImagen = await response.Content.ReadAsStringAsync();
                return nombreImagen;
            }

            return "";
        }

        /// <summary>
        /// Returns every image record of an operation, parsed from the JSON body. The send sits
        /// outside the try, so only read and parse errors are turned into an empty collection; a
        /// failed reply also gives an empty collection.
        /// </summary>
        public async Task<ObservableCollection<FotoOperacion>> solicitarImagenesOperacion(int idHistoricoOperaciones)
        {
            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinApp/Get_TodasImagenesOperacion/" + idHistoricoOperaciones.ToString();

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, paginaConsulta);

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);
            try
            {
                if (response.IsSuccessStatusCode)
                {
                    string nombreImagen = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ObservableCollection<FotoOperacion>>(nombreImagen);
                }
                return new ObservableCollection<FotoOperacion>();
            }
            catch(Exception ex)
            {
                Console.WriteLine("ERROR [solicitarImagenesOperacion]: " + ex.ToString());
                return new ObservableCollection<FotoOperacion>();
            }

        }

        /// <summary>
        /// Asks the server to delete an image through a GET with its id in the path, and returns
        /// the number the body contains. Returns -1 on a failed reply. A non-numeric body makes
        /// int.Parse throw to the caller.
        /// </summary>
        public async Task<int> eliminarImagenOperacion(int id)
        {
            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinApp/Eliminar_ImagenesOperacion/" + id.ToString();

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, paginaConsulta);

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                int nombreImagen = int.Parse(await response.Content.ReadAsStringAsync());

                return nombreImagen;
            }

            return -1;
        }

        /// <summary>
        /// Uploads a photo as multipart form data. The file name field packs the local path,
        /// history id, user id and machine id joined by "::" and wrapped in quotes; for path p,
        /// history 12, user 3 and machine 7 it reads "p::12::3::7". Returns the number parsed from
        /// the unwrapped reply, or -1 on a failed reply.
        /// </summary>
        public async Task<int> uploadImage(MediaFile _mediaFile, int idHistoricoOperaciones, int idMaquina)
        {
            var content = new MultipartFormDataContent();
            content.Add(new StreamContent(_mediaFile.GetStream()), "\"file\"",
                "\"" + _mediaFile.Path + "::" + idHistoricoOperaciones.ToString() + "::" + GlobalObject.UserData.Id.ToString() + "::" + idMaquina.ToString() + "\"");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(GlobalObject.UserData.mainPath + "XamarinApp/Add_imagen_operacion", content);
            if (response.IsSuccessStatusCode)
            {
                var everything = await response.Content.ReadAsStringAsync();
                var temp = Auxiliares.Webservices.getTempJson(everything);
                return JsonConvert.DeserializeObject<int>(temp);
            }
            return -1;
        }

        /// <summary>
        /// Returns the count of quality values for an operation and serial number. The result is
        /// the parsed number on success, -1 on a failed reply, and 0 when an exception occurs,
        /// because resultado keeps its starting value. Callers can therefore tell a refused reply
        /// (-1) from an error (0).
        /// </summary>
        public async Task<int> getNumValoresCalidad(int idOperacion, string nSerie)
        {
            int resultado = 0;
            try
            {
                // nSerie is appended to the path as given, without encoding.
                string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinApp/getNumValoresCalidad/" + idOperacion.ToString() + @"/" + nSerie;

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, paginaConsulta);

                HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    resultado = int.Parse(await response.Content.ReadAsStringAsync());
                    return resultado;
                }
                return -1;
            }
            catch (Exception err)
            {
                _ = err; //Evitar error de variable sin utilizar
                return resultado;
            }
        }

        /// <summary>
        /// Fetches the referenced OFs of a machine through a new HttpClient created for this call
        /// instead of the shared helpers. A failed reply or an exception gives an empty
        /// OFsReferenciadas.
        /// </summary>
        public async Task<OFsReferenciadas> getOFsReferenciadas(int idMaquina)
        {
            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinMaquinasMecanizado/GetOfsReferenciadas/" + idMaquina.ToString();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, paginaConsulta);

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // Copying the Authorization header from GlobalObject.client gives this
                    // separate client the same credentials as the shared one.
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        string everything = await response.Content.ReadAsStringAsync();

                        return JsonConvert.DeserializeObject<OFsReferenciadas>(everything);
                    }
                    else
                    {
                        return new OFsReferenciadas();
                    }
                }
                catch (Exception ex)
                {
                    _ = ex; //Evitar error de variable sin utilizar
                    return new OFsReferenciadas();
                }
            }
        }

        /// <summary>
        /// Asks the server to remove the machine's references. The method is async void and every
        /// path returns nothing, so callers cannot await it or learn the outcome, and exceptions
        /// are swallowed.
        /// </summary>
        public async void eliminarReferencias(int idMaquina)
        {
            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinMaquinasMecanizado/EliminarReferencias/" + idMaquina.ToString();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, paginaConsulta);

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        string everything = await response.Content.ReadAsStringAsync();

                        return;
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _ = ex; //Evitar error de variable sin utilizar
                    return;
                }
            }
        }

        /// <summary>
        /// Asks the server to mark the machine's OF references. Like eliminarReferencias, it is
        /// async void, uses its own HttpClient with the copied auth header, and discards the reply
        /// and any exception.
        /// </summary>
        public async void marcarOFsReferencias(int idMaquina)
        {

            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinMaquinasMecanizado/MarcarOFsReferencias/" + idMaquina.ToString();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, paginaConsulta);

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        string everything = await response.Content.ReadAsStringAsync();

                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _ = ex; //Evitar error de variable sin utilizar
                    return;
                }
            }
        }

        /// <summary>
        /// Fetches the alarm description of a machine through its own HttpClient with the copied
        /// auth header. A failed reply or an exception gives a new empty AlarmaData.
        /// </summary>
        public async Task<Models.MaquinaModel.MaquinaModel.AlarmaData> GetDescripcionDeAlarmaMaquina(int idMaquina)
        {
            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinMaquinasMecanizado/GetDescripcionDeAlarmaMaquina/" + idMaquina.ToString();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, paginaConsulta);

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        string everything = await response.Content.ReadAsStringAsync();

                        return JsonConvert.DeserializeObject<Models.MaquinaModel.MaquinaModel.AlarmaData>(everything);
                    }
                    else
                    {
                        return new Models.MaquinaModel.MaquinaModel.AlarmaData();
                    }
                }
                catch (Exception ex)
                {
                    _ = ex; //Evitar error de variable sin utilizar
                    return new Models.MaquinaModel.MaquinaModel.AlarmaData();
                }
            }
        }

        /// <summary>
        /// Same flow as achatarrarPieza, returning 1 on acceptance and 0 otherwise, but posted to
        /// the Achatarrar_BaseNueva route. Its body also carries the loss id idPerdida and the
        /// free-text observacion.
        /// </summary>
        public async Task<int> Achatarrar_BaseNueva(int idhistoricooperaciones, bool offline, int idMaquina,
            int idOperacion, int idProceso, bool esSeriado, int idPerdida, string observacion)
        {
            int validacion = 0;
            string paginaConsulta = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Achatarrar_BaseNueva";

            StringContent _content = new StringContent(
                JsonConvert.SerializeObject(
                new AchatarrarPiezaConPerdidaModel(idhistoricooperaciones, offline, idMaquina, idOperacion, idProceso, esSeriado,
                idPerdida, observacion)));

            _content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(paginaConsulta, _content);

            if (response.IsSuccessStatusCode)
            {
                validacion = 1;
            }
            return validacion;
        }
    }
}
