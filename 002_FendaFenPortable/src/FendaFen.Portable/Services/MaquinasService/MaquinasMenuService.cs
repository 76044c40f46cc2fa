/*
 * Wraps the server calls behind a machine's HMI menu: maintenance history, order (OF) assignment,
 * finishing operations, scrapping parts, machine states, operation images, unjustified stops and
 * machine parameters. Each method builds a URL from GlobalObject.UserData.mainPath, serializes a
 * request model to JSON, and sends it through GlobalObject.BypassPostAsync, or BypassSendAsync for
 * the GET calls. Each then turns the response into a result or a failure value such as false, 0,
 * -1, null or an empty object. Several methods call themselves again when the ReasonPhrase is
 * "Unauthorized" and GestionUsuarios.RefreshAccess() returns true, so they keep retrying for as
 * long as refreshes succeed and the server still refuses. AsignarOF_ejecutar runs getOF first and,
 * on success, pushes the updated OF into GlobalObject.Perdidas.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.IO;
using System.Xml.Serialization;
using Plugin.Media.Abstractions;
using System.Net.Http.Headers;
using FendaFen.Portable.Models;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using FendaFen.Portable.Models.MaquinaModel;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable.Services.MaquinasService
{
    /// <summary>
    /// Holds no fields, so every call depends only on its arguments and on the shared GlobalObject
    /// state, such as the base path, user data and the token refresh.
    /// </summary>
    class MaquinasMenuService
    {
        /// <summary>
        /// Returns the recent maintenance items for one machine, or an empty collection on a
        /// non-success status or any exception, so callers never receive null from this method. It
        /// does not retry on Unauthorized.
        /// </summary>
        public async Task<ObservableCollection<itemMantenimiento>> obtenerMantenimientos(String idMaquina)
        {
            string mantenimientos_xamarin = GlobalObject.UserData.mainPath + "XamarinMenuHMI/Get_MantenimientosRecientes_Xamarin";
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(idMaquina)));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, mantenimientos_xamarin);
            request.Content = httpContent;
            try
            {
                var response = await GlobalObject.BypassPostAsync(mantenimientos_xamarin, httpContent);
                if (response.IsSuccessStatusCode)
                {
                    // The body is passed through Webservices.getTempJson before being
                    // deserialized, and only the wrapper's data collection is returned.
                    ListaMantenimientos data = JsonConvert.DeserializeObject<ListaMantenimientos>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                    return data.data;
                }
            }
            catch (Exception e)
            {
                return new ObservableCollection<itemMantenimiento>();
            }
            return new ObservableCollection<itemMantenimiento>();
        }

        /// <summary>
        /// Reports true only on a success status. On Unauthorized with a successful refresh it
        /// returns the result of a fresh recursive attempt. Every other case gives false.
        /// Exceptions from the post are not caught here and reach the caller.
        /// </summary>
        public async Task<bool> FinalizarOperacion_Ejecutar(int terminadas, int achatarradas, int apartadas, DatosMaquina maq)
        {
            var api_asignar = GlobalObject.UserData.mainPath + "XamarinMenuHMI/finalizarAsignacion";

            string id = maq.id.ToString();
            string operacionActualId = maq.idOperacion.ToString();
            string idprocesos = maq.idProceso.ToString();
            string idhistoricoactual = maq.idHistoricoOperaciones.ToString();
            // The seriado flag sent to the server is taken from the machine's semiAutomatica
            // value.
            bool esSeriado = maq.semiAutomatica;

            // The constructor takes the three piece counts in the order finished, scrapped, set
            // aside, followed by the machine's serial number; keep that order when changing the
            // call.
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new FinalizarAsignacionOfflineRequest(id, operacionActualId, idprocesos, idhistoricoactual, esSeriado, terminadas, achatarradas, apartadas, maq.numeroSerieHP)));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(api_asignar, httpContent);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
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

        //LLamada al servicio para obtener un listado de operaciones a las que se les puede asignar una OF
        public async Task<listadOF> getOF(String idMaquina)
        {
            // Requests every OF for the machine with an empty search text and all three boolean
            // filters set to false.
            var api_cargarOFsTodas = GlobalObject.UserData.mainPath + "XamarinMenuHMI/cargarOFsAsignarOperacionesTodas";
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new OFBusquedaRequestClass(idMaquina, "", false, false, false)));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(api_cargarOFsTodas, httpContent);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // The raw text is rewritten before parsing. Escaped \r\n pairs become spaces,
                    // and every occurrence of the text null becomes -1, including occurrences
                    // inside string values. For example, "obs":null arrives as "obs":-1.
                    listadOF ofs = JsonConvert.DeserializeObject<listadOF>(json.Replace("\\r\\n", " ").Replace("null", "-1"));
                    return ofs;
                }
                catch (Exception e)
                {
                    // A parse failure, an Unauthorized response whose refresh fails, and any other
                    // error status all give an empty listadOF rather than null.
                    return new listadOF();
                }
            }
            else
            {
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        return await getOF(idMaquina);
                    }
                }
                else
                {
                    return new listadOF();
                }
            }
            return new listadOF();
        }

        // LLamada al servicio para asignar una OF a una operacion
        public async Task AsignarOF_ejecutar(int idOperacionActual, int idOperacionSiguiente, String colada, String lote, String numeroSerie, DatosMaquina maquinaActual)
        {
            // Reloads the full OF list on each call to find the entry whose idOperacion matches
            // the next operation.
            listadOF ofs = await getOF(maquinaActual.id.ToString());
            // idOperacion is a string, so int.Parse runs for each entry. A non-numeric value
            // throws, and since there is no try block around this line the exception leaves the
            // method. If no entry matches, the method returns without sending anything.
            OFsResponse selectedOFNuevo = ofs.data.Where(x => int.Parse(x.idOperacion) == idOperacionSiguiente).FirstOrDefault();
            if (selectedOFNuevo == null)
            {
                return;
            }
            var selectedOFActual = ofs.data.Where(x => int.Parse(x.idOperacion) == idOperacionActual);

            var api_asignarOF = GlobalObject.UserData.mainPath + "XamarinMenuHMI/asignar_OF_a_operacion";
            // The request carries the chosen OF's operation id and id, the machine, the operator
            // number, the machine's process type, its offline post, and the colada, serial number
            // and lote. Every other position gets a fixed literal.
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new saveOFRequestClass(selectedOFNuevo.idOperacion, selectedOFNuevo.id.ToString(), maquinaActual.id.ToString(), GlobalObject.UserData.numOperario.ToString(), "-1", maquinaActual.idProcesos_Tipo, 0, 0, 0, 0, -1, maquinaActual.puestoOffline, colada, numeroSerie, lote, default(DateTime))));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(api_asignarOF, httpContent);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var responseToken = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    // The server answers with the new historic id, possibly quoted. Quotes are
                    // stripped before parsing, so a body of "57" becomes the integer 57 and is
                    // stored on the chosen OF.
                    responseToken = responseToken.Replace("\"", "");
                    selectedOFNuevo.idHistorico = int.Parse(responseToken);
                    if (GlobalObject.Perdidas != null)
                        GlobalObject.Perdidas.UpdateItemSourceOF(selectedOFNuevo);
                }catch(Exception e)
                {
                    // A parse failure only writes to the console. idHistorico then keeps its
                    // previous value, and the losses screen is not refreshed.
                    Console.WriteLine("No recarga perdidas." + e.Message);
                }
            }
            else
            {
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, maquinaActual);
                    }
                }
            }
        }

        //LLamada al servicio para aschatarrar una pieza
        public async Task<int> achatarrarPieza(int idhistoricooperaciones, bool offline, int idMaquina, int idOperacion, int idProceso, bool esSeriado = true)
        {
            // Returns 1 on a success status and 0 otherwise. There is no Unauthorized retry, so an
            // expired token also gives 0.
            var url_Achatarrar_Pieza = GlobalObject.UserData.mainPath + "XamarinMenuHMI/AchatarrarPieza";
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new AchatarrarPiezaModel(idhistoricooperaciones, offline, idMaquina, idOperacion, idProceso, esSeriado)));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(url_Achatarrar_Pieza, httpContent);
            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            return 0;
        }

        // LLamada al servicio para pararAutomaticamente una maquina
        public async Task<int> asignarEstado(int id, String tipoProceso, String textoDescripcion, DateTime fechaFin, DateTime fechaIni, String idOperacion, String idPlanificado, String idHistoricoProcesos, String nombrePrograma, bool offline, string idMantenimiento, DateTime fechaMantenimiento, int idMantienimientoTipoPerdida, bool pararPreparacion = false)
        {
            // Returns 1 on success and -1 in every other case, including an Unauthorized response
            // whose refresh fails.
            var url_asignar_estado = GlobalObject.UserData.mainPath + "XamarinMenuHMI/AsignarEstado";
            // The parameters list fechaFin before fechaIni, but DatosEstadoClass receives fechaIni
            // first. fechaMantenimiento is sent as DateTime.ToString(), which uses the current
            // culture's format. The slots that terminarEstado fills with motivoMantenimiento and
            // idOperacionManual get "" and -1 here.
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new DatosEstadoClass(id, fechaIni, fechaFin, tipoProceso, textoDescripcion, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantienimientoTipoPerdida.ToString(), idMantenimiento, fechaMantenimiento.ToString(), "", -1, pararPreparacion)));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(url_asignar_estado, httpContent);
            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            else
            {
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        return await asignarEstado(id, tipoProceso, textoDescripcion, fechaFin, fechaIni, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento, idMantienimientoTipoPerdida, pararPreparacion);
                    }
                }
                else
                {
                    return -1;
                }
            }
            return -1;
        }

        //LLamada al servicio para subir una imagen de una operacion
        public async Task<int> uploadImage(MediaFile _mediaFile, int idHistoricoOperaciones)
        {
            // Sends the image as multipart form data under the field name file. The file name
            // packs the media path, the historic operation id and the user id, joined by "::". For
            // example, /img/a.jpg, 15 and 7 give /img/a.jpg::15::7.
            var content = new MultipartFormDataContent();
            content.Add(new StreamContent(_mediaFile.GetStream()), "\"file\"",
            $"\"{_mediaFile.Path + "::" + idHistoricoOperaciones.ToString() + "::" + GlobalObject.UserData.Id.ToString()}\"");

            var add_imageen_operacion = GlobalObject.UserData.mainPath + "XamarinMenuHMI/Add_imagen_operacion";
            var response = await GlobalObject.BypassPostAsync(add_imageen_operacion, content);
            if (response.IsSuccessStatusCode)
            {
                // On success the server's integer is returned after getTempJson unwrapping. Any
                // other status gives -1, and exceptions from the stream or the post are not
                // caught.
                return JsonConvert.DeserializeObject<int>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
            }
            return -1;
        }

        //LLamada a los servicios para imagenes
        public async Task<string> solicitarImagenOperacion(int idHistoricoOperaciones)
        {
            // The historic id goes in the URL path of a GET request. The body is returned as raw
            // text with no getTempJson step, and any failure status yields an empty string.
            var url_imagenesOperacion = GlobalObject.UserData.mainPath + "XamarinMenuHMI/Get_ImagenesOperacion/" + idHistoricoOperaciones.ToString();
            var response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Get, url_imagenesOperacion));
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Removal also goes through a GET whose URL ends with the historic id.
        /// </summary>
        public async Task<int> eliminarImagenOperacion(int idHistoricoOperaciones)
        {
            var url_imagenesOperacion = GlobalObject.UserData.mainPath + "XamarinMenuHMI/Eliminar_ImagenesOperacion/" + idHistoricoOperaciones.ToString();
            var response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Get, url_imagenesOperacion));
            if (response.IsSuccessStatusCode)
            {
                // The raw body is parsed with int.Parse without getTempJson, so any body that is
                // not a plain integer throws to the caller.
                return int.Parse(await response.Content.ReadAsStringAsync());
            }
            else
            {
                return -1;
            }
        }

        //LLamada al servicio para obtenr las paradas no justificadas
        public async Task<listadAsignOperacionesNew> Get_paradasNoJustificadas(int idMaquina)
        {
            // Starts from a new empty list so that every path ends with a non-null value, either
            // this one or the server's.
            listadAsignOperacionesNew listaParadasNoJustificadas = new listadAsignOperacionesNew();


            var api_getMaquinasProximoTurno = GlobalObject.UserData.mainPath + "XamarinPerdidas/Get_paradasNoJustificadas";
            // The request pairs the machine id, converted to text, with the logged-in user's id.
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new idMaquinaOperarioClass(idMaquina.ToString(), GlobalObject.UserData.Id )));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(api_getMaquinasProximoTurno, httpContent);
            if (response.IsSuccessStatusCode)
            {
                var responseString = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                listaParadasNoJustificadas = JsonConvert.DeserializeObject<listadAsignOperacionesNew>(responseString);

                return listaParadasNoJustificadas;
            }
            else if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                LogModel modelo = new LogModel();
                modelo.pantalla = "Maquina";
                modelo.mensaje = "Get_paradasNoJustificadas";
                modelo.token = GlobalObject.UserData.RefreshToken;
                modelo.userid = "";
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("email"))
                {
                    modelo.userid = Xamarin.Forms.Application.Current.Properties["email"].ToString() + " - " + Xamarin.Forms.Application.Current.Properties["idDb"].ToString();
                }
                
                // A successful refresh repeats the whole call. A failed refresh falls through and
                // returns the empty list created at the start.
                if (GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    return await Get_paradasNoJustificadas(idMaquina);
                }
            }
            return listaParadasNoJustificadas;
        }

        // Conseguir parámetros de una máquina seleccionada
        public async Task<HMIParametrosClass[]> getMaquinasParametrosByMaquina(int idMaquina)
        {
            // Fetches every parameter defined for one machine. It returns null on a non-success
            // status or any exception, so callers must check for null before using the array.
            string obtenerHmiParametrosMaquina = GlobalObject.UserData.mainPath + "XamarinMenuHMI/Get_maquinas_parametrosMaquinaById";
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(idMaquina.ToString())));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, obtenerHmiParametrosMaquina);
            request.Content = httpContent;
            try
            {
                var response = await GlobalObject.BypassPostAsync(obtenerHmiParametrosMaquina, httpContent);
                if (response.IsSuccessStatusCode)
                {
                    HMIParametrosClass[] data = JsonConvert.DeserializeObject<HMIParametrosClass[]>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));

                    foreach (var param in data)
                    {
                        // Commas in each value become dots, so "12,5" becomes "12.5". A null valor
                        // throws here, and the catch then makes the whole call return null.
                        param.valor = param.valor.ToString().Replace(",", ".");
                    }
                    return data;
                }
            }
            catch (Exception e)
            {
                return null;
            }
            return null;
        }

        // LLamada al servicio para actualizar los parámetros intorducidos por los operarios
        public async Task<int> insertarHMIParametro(HMIParametrosClass param)
        {
            try
            {
                // Only the operator, the parameter id, the date and the value are copied, so every
                // other property of param is sent with its default value.
                HMIParametrosClass parametroAGuardar = new HMIParametrosClass
                {
                    idOperario = param.idOperario,
                    idMaquinas_parametros = param.idMaquinas_parametros,
                    fecha = param.fecha,
                    valor = param.valor

                };

                string url_save_HMIparametros = GlobalObject.UserData.mainPath + "XamarinMenuHMI/insert_HMIparametros";

                StringContent httpContent = new StringContent(JsonConvert.SerializeObject(parametroAGuardar));
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await GlobalObject.BypassPostAsync(url_save_HMIparametros, httpContent);
                if (response.IsSuccessStatusCode)
                {
                    // Returns the integer the server sends back. A failure status or any exception
                    // gives -1.
                    return JsonConvert.DeserializeObject<int>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                }
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        //LLamada al servicio para terminar un estado
        public async Task<int> terminarEstado(int id, String tipoProceso, String textoDescripcion, DateTime fechaFin, DateTime fechaIni, String idOperacion, String idPlanificado, String idHistoricoProcesos, String nombrePrograma, bool offline, String idMantenimiento, DateTime fechaMantenimiento, int idMantienimientoTipoPerdida, int idOperacionManual, String motivoMantenimiento = "")
        {
            // Mirrors asignarEstado on the TerminarEstado endpoint: 1 on success, -1 otherwise,
            // with the same recursive retry after a successful refresh.
            var url_terminar_estado = GlobalObject.UserData.mainPath + "XamarinMenuHMI/TerminarEstado";
            // Uses the same constructor order as asignarEstado, with fechaIni before fechaFin.
            // Unlike that call, it sends the caller's motivoMantenimiento, which defaults to "",
            // and idOperacionManual.
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new DatosEstadoClass(id, fechaIni, fechaFin, tipoProceso, textoDescripcion, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantienimientoTipoPerdida.ToString(), idMantenimiento, fechaMantenimiento.ToString(), motivoMantenimiento, idOperacionManual)));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(url_terminar_estado, httpContent);
            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            else
            {
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        return await terminarEstado(id, tipoProceso, textoDescripcion, fechaFin, fechaIni, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento, idMantienimientoTipoPerdida, idOperacionManual, motivoMantenimiento);
                    }
                }
                else
                {
                    return -1;
                }
            }
            return -1;
        }
    }
}
