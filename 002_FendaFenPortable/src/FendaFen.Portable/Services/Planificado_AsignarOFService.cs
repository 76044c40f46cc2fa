/*
 * Wraps the HTTP calls a machine terminal uses to list OFs, assign one to an operation, finish or
 * stop the running assignment, read lote and colada data and read or write serial numbers. Every
 * URL is built from GlobalObject.UserData.mainPath, and every body is JSON serialized with
 * Newtonsoft. Some calls use the shared GlobalObject.client or GlobalObject.BypassPostAsync. getOF
 * and the two serial-number readers open their own HttpClient and copy the shared client's
 * Authorization header onto it. Several methods respond to an Unauthorized reply by calling
 * GlobalObject.GestionUsuarios.RefreshAccess and, if it succeeds, calling themselves again. Most
 * failures end as an empty collection, null or -1 rather than an exception.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.DistribucionTiempos;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using Newtonsoft.Json;
using Xamarin.Forms;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.AsignarOF_nSerieModel;

namespace FendaFen.Portable.Services
{
    /// <summary>
    /// The only state is the endpoint array, and no method depends on another having run first.
    /// </summary>
    public class Planificado_AsignarOFService
    {
        /// <summary>
        /// Built once per instance from mainPath. A later change to mainPath therefore does not
        /// reach getOF, while every other method reads mainPath on each call. Index 0 is the short
        /// list and index 1 is the full search.
        /// </summary>
        private readonly string[] urls = {
            GlobalObject.UserData.mainPath + "Perdidas/cargarOFsAsignarOperacionesCorto",
            GlobalObject.UserData.mainPath + "Perdidas/cargarOFsAsignarOperacionesTodasBusqueda",
        };

        /// <summary>
        /// Obtiene las OFs para asignar operaciones a la máquina.
        /// </summary>
        /// <returns>Listado de OFs.</returns>
        public async Task<listadOF> getOF(int elegido, int idMaquina, string textoBusquedaAvanzada, bool soloMaqCompatiblesBusquedaAvanzada, bool mostrarFinalizadasBusquedaAvanzada, bool ensennarCompatibles = false)
        {
            // elegido is 1-based: 1 picks the short list and 2 the search endpoint. The ??
            // fallback applies only to a null entry. Any other elegido throws
            // IndexOutOfRangeException here, outside the try block, so the exception reaches the
            // caller.
            string url = urls[(elegido - 1)] ?? GlobalObject.UserData.mainPath + "Perdidas/cargarOFsAsignarOperacionesCorto";
            // The machine id travels as a string, together with the advanced-search text and the
            // three filter flags.
            OFBusquedaRequestClass busqueda = new OFBusquedaRequestClass(idMaquina.ToString(), textoBusquedaAvanzada, soloMaqCompatiblesBusquedaAvanzada, mostrarFinalizadasBusquedaAvanzada, ensennarCompatibles);
            StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(busqueda));
            jsonContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // The Authorization header is copied at call time, so this private client
                    // sends whatever bearer token the shared client holds at that moment,
                    // including on a retry.
                    client.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    HttpResponseMessage response = await client.PostAsync(url, jsonContent).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        // Escaped line breaks written inside the JSON text become spaces, and
                        // every literal null becomes -1 before deserialization. Fields the server
                        // leaves null therefore arrive as -1.
                        listadOF resultadosBusqueda = JsonConvert.DeserializeObject<listadOF>((await response.Content.ReadAsStringAsync()).Replace("\\r\\n", " ").Replace("null", "-1"));

                        // Local time is the fallback start when the list is empty or the first
                        // item has no server time.
                        DateTime fechaReferencia = DateTime.Now;

                        // Guardamos la hora del servidor
                        if(resultadosBusqueda.data.Count > 0)
                        {
                            // Only the first item's server time seeds the chain; the horaServidor
                            // values of later items are overwritten in the loop below.
                            if(resultadosBusqueda.data[0].horaServidor != null)
                            {
                                fechaReferencia = resultadosBusqueda.data[0].horaServidor.Value;
                            }
                        }

                        // Cálculo de tiempo de finalización de cada operación
                        for (int i = 0; i < resultadosBusqueda.data.Count; i++)
                        {
                            // Each item starts when the previous one is expected to end, so the
                            // order of the server's list decides the whole schedule.
                            resultadosBusqueda.data[i].fechaEntrada = fechaReferencia.ToString();

                            resultadosBusqueda.data[i].horaServidor = fechaReferencia;
                            // The next start is the current start plus tiempoEstimado ×
                            // cantidadPosibles seconds. For example, with a start of 10:00:00,
                            // tiempoEstimado 30 and cantidadPosibles 4, the next item starts at
                            // 10:02:00.
                            fechaReferencia = fechaReferencia.AddSeconds(resultadosBusqueda.data[i].tiempoEstimado * resultadosBusqueda.data[i].cantidadPosibles);
                        }

                        return resultadosBusqueda;
                    }
                    else if (response.ReasonPhrase.Equals("Unauthorized"))
                    {
                        // PROCESO PARA RENOVAR LA BEARER
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            // si ha logrado actualizar el token Bearer, volvemos a realizar la consulta anterior pero con el nuevo token.
                            return getOF(elegido, idMaquina, textoBusquedaAvanzada, soloMaqCompatiblesBusquedaAvanzada, mostrarFinalizadasBusquedaAvanzada, false).Result;
                        }
                        // Reached when RefreshAccess fails. On success, the retry above waits on
                        // the .Result of a new getOF call.
                        return new listadOF();
                    }
                    // Any other non-success status returns an empty listadOF with no message to
                    // the user.
                    return new listadOF();
                }
                catch (HttpRequestException)
                {
                    // Transport errors end silently with an empty result.
                    return new listadOF();
                }
                catch (Exception)
                {

                    // Every other exception, deserialization errors included, lands here. The
                    // alert is posted to the main thread because after ConfigureAwait(false) this
                    // code may be running on a pool thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, LangFile.Aceptar);

                    });

                    return new listadOF();
                }
            }
        }


        /// <summary>
        /// OBTENER LOTE COLADA DE LA OF
        /// </summary>
        /// <param name="idOperacion">operación de la que se obtienen los lotes y coladas</param>
        /// <returns>observable collection con los lotes y coladas</returns>
        public async Task<ObservableCollection<listaLoteColada>> get_lote_colada(int idOperacion)
        {
            // Returned as is on a non-success status. Exceptions thrown by SendAsync are not
            // caught in this method and reach the caller.
            ObservableCollection<listaLoteColada> lista = new ObservableCollection<listaLoteColada>();

            string url = GlobalObject.UserData.mainPath + "XamarinApp/get_lote_colada/" + idOperacion.ToString();

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Uses the shared client and its current Authorization header. There is no
            // token-refresh retry here.
            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                string resultado= Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                // The deserialized collection replaces the empty one. The four lote/colada readers
                // differ only in endpoint name and path segments.
                lista = JsonConvert.DeserializeObject<ObservableCollection<listaLoteColada>>(resultado);
                return lista;
            }
            else
            {
                return lista;
            }
        }

        /// <summary>
        /// OBTENER TODOS LOS LOTES COLADA DE LA OF
        /// </summary>
        /// <param name="idOperacion">operación de la que se obtienen los lotes y coladas</param>
        /// <returns>observable collection con los lotes y coladas</returns>
        public async Task<ObservableCollection<listaLoteColada>> get_lote_colada_todos(int idOperacion)
        {
            // Same flow as get_lote_colada, but against the get_lote_colada_todos endpoint.
            ObservableCollection<listaLoteColada> lista = new ObservableCollection<listaLoteColada>();

            string url = GlobalObject.UserData.mainPath + "XamarinApp/get_lote_colada_todos/" + idOperacion.ToString();

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                string resultado = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                lista = JsonConvert.DeserializeObject<ObservableCollection<listaLoteColada>>(resultado);
                return lista;
            }
            else
            {
                return lista;
            }
        }

        /// <summary>
        /// OBTENER LOTE COLADA SIN FINALIZAR DE LA OF
        /// </summary>
        /// <param name="idOperacion">operación de la que se obtienen los lotes y coladas</param>
        /// <param name="idMaquina">máquina de la operación</param>
        /// <returns>observable collection con los lotes y coladas</returns>
        public async Task<ObservableCollection<listaLoteColada>> get_lote_colada_sinFinalizar(int idOperacion, int idMaquina)
        {
            ObservableCollection<listaLoteColada> lista = new ObservableCollection<listaLoteColada>();

            // Both ids go in the path: operation 15 on machine 3 calls
            // .../get_lote_colada_sinFinalizar/15/3.
            string url = GlobalObject.UserData.mainPath + "XamarinApp/get_lote_colada_sinFinalizar/" + idOperacion.ToString() + "/" + idMaquina.ToString();

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                string resultado = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                lista = JsonConvert.DeserializeObject<ObservableCollection<listaLoteColada>>(resultado);
                return lista;
            }
            else
            {
                return lista;
            }
        }

        /// <summary>
        /// OBTENER LOTE COLADA FINALIZADO DE LA OF
        /// </summary>
        /// <param name="idOperacion">operación de la que se obtienen los lotes y coladas</param>
        /// <returns>observable collection con los lotes y coladas</returns>
        public async Task<ObservableCollection<listaLoteColada>> get_lote_colada_Finalizado(int idOperacion)
        {
            ObservableCollection<listaLoteColada> lista = new ObservableCollection<listaLoteColada>();

            // Same flow as get_lote_colada, but against the get_lote_colada_Finalizado endpoint.
            string url = GlobalObject.UserData.mainPath + "XamarinApp/get_lote_colada_Finalizado/" + idOperacion.ToString();

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                string resultado = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                lista = JsonConvert.DeserializeObject<ObservableCollection<listaLoteColada>>(resultado);
                return lista;
            }
            else
            {
                return lista;
            }
        }

        /// <summary>
        /// Obtiene los procesos asignados a la máquina.
        /// </summary>
        /// <returns>Procesos asignados, o null si la petición falla.</returns>
        public async Task<ProcesosAsignadosMaquinaOfflineList> getProcesosAsignadosMaquina(int maquinaActualId)
        {
            string url = GlobalObject.UserData.mainPath + "XamarinApp/Get_procesosAsignadosMaquina";

            // The machine id is wrapped in idMaquinaClass as a string, so the body carries a
            // single field.
            StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(maquinaActualId.ToString())));
            jsonContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            
            HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, jsonContent);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<ProcesosAsignadosMaquinaOfflineList>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
            }

            // null on any non-success status, so callers must check before use. No token refresh
            // is attempted.
            return null;
        }


        /// <summary>
        /// Asigna la OF a una operación.
        /// </summary>
        /// <returns>Resultado de la asignación, -1 si falla.</returns>
        public async Task<int> AsignarOF_a_operacion(OFsResponse selectedOF, string itemsID, DatosMaquinaAsignarOF maquinaActual, string colada, string Entry_Nserietext, string lote, DateTime fecha = new DateTime(), ObservableCollection<DistribucionTiemposModel> asignacionMultiple = null, bool operacionPreviaFinalizada = false, bool operacionPreviaParada = false, int idOperacion_Anterior = -1, int idProceso_Anterior = -1, int idHistorico_Operaciones_Anterior = -1, int piezasTerminadas_Anterior = 0, int piezasAchatarradas_Anterior = 0, int piezasApartadas_Anterior = 0, bool esSemiautomatica = false, bool terminarOperacion_Anterior = false, string nSerie_Anterior = "", string colada_Anterior = "", string lote_Anterior = "", bool estado = false, bool resultadoOperacion = false)
        {
            string servUrl = GlobalObject.UserData.mainPath + "Perdidas/asignar_OF_a_operacion";
            // Application.Current.Properties must hold "pedirColadaLote" with a value bool.Parse
            // accepts. Otherwise this line throws before any request is made.
            if (bool.Parse(Application.Current.Properties["pedirColadaLote"].ToString()))
            {
                if (!string.IsNullOrEmpty(colada) && !string.IsNullOrEmpty(lote))
                {
                    if (string.IsNullOrEmpty(Entry_Nserietext))
                    {
                        // Only when colada and lote are both present and no serial was typed:
                        // colada "C12" with lote "L3" gives "C12_L3".
                        Entry_Nserietext = colada + "_" + lote;
                    }
                }
            }
            

            // JSON que enviaremos al web service
            saveOFRequestClass requestOF = new saveOFRequestClass(
                selectedOF.idOperacion,
                selectedOF.id.ToString(), // ID DE LA PLANIFICACION
                maquinaActual.id.ToString(), // ID DE LA MAQUINA
                GlobalObject.UserData.numOperario.ToString(), // ID DE OPERARIO
                itemsID,
                maquinaActual.idProcesosTipo,
                0, // TIEMPO PREPARACION PARA UNIRLO AL TIEMPO DEFECTO DE LA OPERACION
                0, // TIEMPO FABRICACIÓN PARA UNIRLO AL TIEMPO ESTIMADO DE LA OPERACIÓN
                0, // TIEMPO CICLO DESDE LA APP, SE PASA A LA FUNCION Y COGE LA DEL OPERACIONTIPOS_DIRECT
                0, // HISTORICO OPERACIONES PARA ASIGNAR OF (VACIO)
                -1, // TIPO DE REGISTRO MANO DE OBRA (INCIALIZADO A -1 PUESTO QUE 0 ES YA UN TIPO DE REGISTRO (TIEMPO POR DEFECTO PREP + FACB))
                maquinaActual.puestoOffline,
                colada,
                Entry_Nserietext,
                lote,
                fecha,
                asignacionMultiple,
                operacionPreviaFinalizada,
                operacionPreviaParada,
                idOperacion_Anterior,
                idProceso_Anterior ,
                idHistorico_Operaciones_Anterior ,
                piezasTerminadas_Anterior ,
                piezasAchatarradas_Anterior ,
                piezasApartadas_Anterior ,
                esSemiautomatica,
                terminarOperacion_Anterior ,
                nSerie_Anterior,
                colada_Anterior,
                lote_Anterior
            );

            // The optional previous-operation arguments go into the request unchanged, so when a
            // caller passes none the defaults are sent: -1 ids, 0 pieces and empty strings.
            StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(requestOF));
            jsonContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // BypassPostAsync sends the request, and its response decides the result below.
            HttpResponseMessage response = await GlobalObject.BypassPostAsync(servUrl, jsonContent);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    // The body is expected to be a bare integer once quotes are stripped; for
                    // example "\"57\"" yields 57.
                    return Int32.Parse(Webservices.getTempJson(await response.Content.ReadAsStringAsync()).Replace("\"", ""));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("No recarga perdidas." + ex.Message);
                    // A body that does not parse is logged and yields -1, the same value as an
                    // HTTP failure, so callers cannot tell the two apart.
                    return -1;
                }
                
            }
            else
            {
                // PROCESO PARA RENOVAR LA BEARER
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    // The retry is awaited and passes the possibly rewritten Entry_Nserietext, so
                    // a combined colada_lote serial is reused as is. Repeats continue only while
                    // the server keeps answering Unauthorized and RefreshAccess keeps succeeding.
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // si ha logrado actualizar el token Bearer, volvemos a realizar la consulta anterior pero con el nuevo token.
                        return await AsignarOF_a_operacion(selectedOF, itemsID, maquinaActual, colada, Entry_Nserietext, lote, fecha, asignacionMultiple, operacionPreviaFinalizada, operacionPreviaParada, idOperacion_Anterior, idProceso_Anterior, idHistorico_Operaciones_Anterior, piezasTerminadas_Anterior, piezasAchatarradas_Anterior, piezasApartadas_Anterior, esSemiautomatica, terminarOperacion_Anterior, nSerie_Anterior, colada_Anterior, lote_Anterior);
                    }
                }

                // Reached for any non-Unauthorized failure, or when the token refresh fails.
                return -1;
            }


        }



        /// <summary>
        /// Método que envía por POST un Model con los datos para insertar en BBDD.
        /// </summary>
        private async void asignarEstado(int id, string tipoProceso, string textoDescripcion, DateTime fechaFin, DateTime fechaIni, string idOperacion, string idPlanificado, string idHistoricoProcesos, string nombrePrograma, bool offline, string idMantenimiento, DateTime fechaMantenimiento, int idMantienimientoTipoPerdida, int idMaquina)
        {
            // Posts a machine state record to Maquinas/AsignarEstado.
            string url = GlobalObject.UserData.mainPath + "Maquinas/AsignarEstado";

            // fechaMantenimiento and the loss-type id are sent as strings. The trailing arguments
            // are fixed values: empty strings, -1, false and null.
            DatosEstadoClass datos = new DatosEstadoClass(idMaquina, fechaIni, fechaFin, tipoProceso, textoDescripcion, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento.ToString(),idMantienimientoTipoPerdida.ToString()
                , "", -1, false, null,"","","",false);
            String asesor = JsonConvert.SerializeObject(datos);

            StringContent contentJson = new StringContent(asesor);
            contentJson.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // The method is async void, so callers cannot await it and get no signal of success or
            // failure.
            HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, contentJson);
            if (!response.IsSuccessStatusCode)
            {
                // A successful reply, or a failure other than Unauthorized, ends the method with
                // nothing returned.
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess()) // PROCESO PARA RENOVAR LA BEARER si ha logrado actualizar el token Bearer, volvemos a realizar la consulta anterior pero con el nuevo token.
                    {

                        // After a successful refresh the method calls itself with the same
                        // arguments, and that call is not awaited either.
                        asignarEstado(id, tipoProceso, textoDescripcion, fechaFin, fechaIni, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento, idMantienimientoTipoPerdida, idMaquina);
                    }
                    return;
                }
            }
        }



        /// <summary>
        /// OBTENER CONFIGURACIÓN PARA PEGATINA
        /// </summary>
        /// <returns>configuración de la pegatina</returns>
        public async Task<ConfiguracionPegatina> getStickerConfiguration()
        {
            // A default-constructed configuration is the fallback for every failure path,
            // including exceptions.
            ConfiguracionPegatina configuracion = new ConfiguracionPegatina();
            try
            {
                string url = GlobalObject.UserData.mainPath + "XamarinApp/get_sticker_configuration";

                var request = new HttpRequestMessage(HttpMethod.Get, url);
                // Uses the shared client. Any exception from the request or from deserialization
                // is caught below.
                HttpResponseMessage response = await GlobalObject.client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string resultado = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    configuracion = JsonConvert.DeserializeObject<ConfiguracionPegatina>(resultado);
                    return configuracion;
                }
                else
                {
                    return configuracion;
                }
            }
            catch (Exception)
            {
                return configuracion;
            }
        }



        /// <summary>
        /// Posts the end of the current assignment for the machine in datos, with its piece counts,
        /// and ignores the reply. When puestoOffline is true it calls
        /// XamarinApp/finalizarAsignacionOffline; otherwise it calls Perdidas/finalizarAsignacion.
        /// There is no token-refresh retry and nothing is returned, so callers learn of no failure
        /// except an exception thrown by the post.
        /// </summary>
        public async Task finalizarOperacion(DatosMaquinaAsignarOF datos, DateTime fecha)
        {
            int idPlanificado = datos.id;
            int idOperacion = datos.idOperacion;
            int idProceso = datos.idProceso;
            int idHistoricoOperaciones = datos.idHistoricoOperaciones;
            int piezasTerminadas = datos.piezasTerminadas;
            int piezasAchatarradas = datos.piezasAchatarradas;
            int piezasApartadas = datos.piezasApartadas;
            bool esSemiautomatica = datos.esSemiautomatica;
            bool terminarOperacion = datos.terminarOperacion;
            // "-" is treated as "no value" and sent as an empty string. The same applies to colada
            // and lote below.
            string nSerie = datos.nSerie == "-" ? "" : datos.nSerie;
            string colada = datos.colada == "-" ? "" : datos.colada;
            string lote = datos.lote == "-" ? "" : datos.lote; ;

            // Chosen from puestoOffline: offline stations post to
            // XamarinApp/finalizarAsignacionOffline, the rest to Perdidas/finalizarAsignacion.
            string servUrl = GlobalObject.UserData.mainPath + (datos.puestoOffline ? "XamarinApp/finalizarAsignacionOffline" : "Perdidas/finalizarAsignacion");

            GuardarConteoRequest model = new GuardarConteoRequest(idProceso,idOperacion.ToString(), idPlanificado,  GlobalObject.UserData.Id, piezasTerminadas, piezasAchatarradas, piezasApartadas, idHistoricoOperaciones, nSerie, fecha, terminarOperacion, colada, lote); //Asiganción manual
            // Both bodies are built on every call, but only one is sent. When puestoOffline is
            // true, the GuardarConteoRequest goes to the offline endpoint. Otherwise
            // Perdidas/finalizarAsignacion receives the FinalizarAsignacionOfflineRequest built
            // with false in its offline slot.
            FinalizarAsignacionOfflineRequest modelOffline = new FinalizarAsignacionOfflineRequest(idPlanificado.ToString(), idOperacion.ToString(), idProceso.ToString(), idHistoricoOperaciones.ToString(), esSemiautomatica, piezasTerminadas, piezasAchatarradas, piezasApartadas, nSerie, false, fecha, terminarOperacion, colada, lote); //Asiganción offline
            
            // Subimos finalización de conteo.
            StringContent contentJson = new StringContent(datos.puestoOffline ? JsonConvert.SerializeObject(model) : JsonConvert.SerializeObject(modelOffline));
            contentJson.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // The reply is not inspected.
            await GlobalObject.BypassPostAsync(servUrl, contentJson);
        }
        /// <summary>
        /// Posts a stop of the current assignment to Perdidas/pararAsignacion and ignores the
        /// reply. Unlike finalizarOperacion it always uses the same endpoint and body type. It
        /// sends datos.puestoOffline in the slot where finalizarOperacion passes false, and sends
        /// terminarOperacion false with empty colada and lote.
        /// </summary>
        public async Task pararOperacion(DatosMaquinaAsignarOF datos, DateTime fecha)
        {
            string idPlanificado = datos.id.ToString();
            string idOperacion = datos.idOperacion.ToString();
            string idProceso = datos.idProceso.ToString();
            string idHistoricoOperaciones = datos.idHistoricoOperaciones.ToString();
            int piezasTerminadas = datos.piezasTerminadas;
            int piezasAchatarradas = datos.piezasAchatarradas;
            int piezasApartadas = datos.piezasApartadas;
            bool esSemiautomatica = datos.esSemiautomatica;

            string servUrl = GlobalObject.UserData.mainPath + "Perdidas/pararAsignacion";
            // nSerie is passed unchanged here, without the "-" to empty mapping that
            // finalizarOperacion applies.
            FinalizarAsignacionOfflineRequest model = new FinalizarAsignacionOfflineRequest(idPlanificado, idOperacion, idProceso, idHistoricoOperaciones, esSemiautomatica, piezasTerminadas, piezasAchatarradas, piezasApartadas, datos.nSerie, datos.puestoOffline, fecha, false,"","");
            StringContent contentJson = new StringContent(JsonConvert.SerializeObject(model));
             contentJson.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // Fire-and-await only: no status check and no token refresh.
            await GlobalObject.BypassPostAsync(servUrl, contentJson);
        }



        /// <summary>
        /// OBTENER NSERIE DEL PARTE PARA LA OF
        /// </summary>
        /// <param name="idParte">parte del que se obtienen los números de serie</param>
        /// <param name="idOperacion">operación del parte</param>
        /// <returns>observable collection con los números de serie</returns>
        public async Task<ObservableCollection<AsignarOF_nSerieModel>> Get_NSeries_By_IdParte(int idParte, int idOperacion)
        {
            // Returned empty for failed requests, a failed token refresh and any exception.
            ObservableCollection<AsignarOF_nSerieModel> lista = new ObservableCollection<AsignarOF_nSerieModel>();
            string url = GlobalObject.UserData.mainPath + "XamarinAsignarOF/Get_NSeries_By_IdParte/" + idParte.ToString() + "/" + idOperacion.ToString();

            try{
                using(var httpClient = new HttpClient()){
                    // Copies the shared client's current bearer token onto this private client.
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var content = await httpClient.GetAsync(url);

                    // Unauthorized shares this branch with success, so the refresh path can run;
                    // other statuses return the empty list below.
                    if (content.IsSuccessStatusCode || content.ReasonPhrase.Equals("Unauthorized")){
                        if (content.ReasonPhrase.Equals("Unauthorized")){
                            if (GlobalObject.GestionUsuarios.RefreshAccess()){
                                // The retry builds a new client, which picks up whatever header
                                // the shared client then holds.
                                return await Get_NSeries_By_IdParte(idParte, idOperacion);
                            }
                        }else{
                            // Reads the body through getTempJsonWithNulls, whereas the lote/colada
                            // readers use getTempJson.
                            string respuesta = Webservices.getTempJsonWithNulls(await content.Content.ReadAsStringAsync());

                            lista = JsonConvert.DeserializeObject <ObservableCollection<AsignarOF_nSerieModel>>(respuesta);
                            return lista;
                        }
                        // Reached when Unauthorized arrives and RefreshAccess fails.
                        return lista;
                    }else{
                        return lista;
                    }
                }
            }catch (Exception){
                // Network, header and deserialization errors all end here with the empty list.
                return lista;
            }
            
        }


        /// <summary>
        /// OBTENER TODAS LAS NSERIE
        /// </summary>
        /// <returns>observable collection con los números de serie</returns>
        public async Task<ObservableCollection<AsignarOF_nSerieModel>> Get_NSeries()
        {
            // Same flow as Get_NSeries_By_IdParte, but with no path parameters.
            ObservableCollection<AsignarOF_nSerieModel> lista = new ObservableCollection<AsignarOF_nSerieModel>();
            string url = GlobalObject.UserData.mainPath + "XamarinAsignarOF/Get_NSeries";

            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var content = await httpClient.GetAsync(url);

                    if (content.IsSuccessStatusCode || content.ReasonPhrase.Equals("Unauthorized"))
                    {
                        if (content.ReasonPhrase.Equals("Unauthorized"))
                        {
                            if (GlobalObject.GestionUsuarios.RefreshAccess())
                            {
                                // Recursion ends when the server stops answering Unauthorized or
                                // RefreshAccess fails.
                                return await Get_NSeries();
                            }
                        }
                        else
                        {
                            string respuesta = Webservices.getTempJsonWithNulls(await content.Content.ReadAsStringAsync());

                            lista = JsonConvert.DeserializeObject<ObservableCollection<AsignarOF_nSerieModel>>(respuesta);
                            return lista;
                        }
                        return lista;
                    }
                    else
                    {
                        return lista;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception yields the empty list, so an empty result does not prove the
                // server has no serial numbers.
                return lista;
            }

        }

        /// <summary>
        /// Método para introdicir OF parte nserie
        /// </summary>
        /// <param name="Data">número de serie a insertar</param>
        public async Task Insert_OFs_Partes_NumerosDeSerie(AsignarOF_nSerieModel Data)
        {
            // Sends the whole model as JSON, and the server's reply is not read.
            string url = GlobalObject.UserData.mainPath + "XamarinAsignarOF/Insert_OFs_Partes_NumerosDeSerie";
            string asesor = JsonConvert.SerializeObject(Data);

            StringContent contentJson = new StringContent(asesor);
            contentJson.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            // No status check and no token refresh, so a rejected insert goes unnoticed by the
            // caller.
            await GlobalObject.BypassPostAsync(url, contentJson);
        }


        /// <summary>
        /// Método para modificar OF parte nserie
        /// </summary>
        /// <param name="Data">número de serie modificado</param>
        public async Task Update_OFs_Partes_NumerosDeSerie(AsignarOF_nSerieModel Data)
        {
            // Same shape as the insert call, but against the update endpoint.
            string url = GlobalObject.UserData.mainPath + "XamarinAsignarOF/Update_OFs_Partes_NumerosDeSerie";
            string asesor = JsonConvert.SerializeObject(Data);

            StringContent contentJson = new StringContent(asesor);
            contentJson.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            // The reply is ignored here too, so callers cannot confirm the update.
            await GlobalObject.BypassPostAsync(url, contentJson);
        }
    }
}
