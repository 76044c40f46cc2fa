/*
 * Builds the machine home screen's data from a web server and decides what happens when the user's
 * session ends. TareasEnEjecucionYParadas takes the user's active clock-ins and looks up open
 * multiple operations and unjustified stops. It then either opens a page to justify a stop, opens
 * a page to finish an operation, or deactivates the clock-ins and closes the whole session through
 * GlobalObject. The remaining methods are HTTP calls that reuse the authorization header of
 * GlobalObject.client. When a call fails they return empty results instead of throwing, and
 * cargarMaquinas also shows an alert.
 */
using FendaFen.Portable.Models.MaquinasModel;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Models.MaquinaModel;
using MaquinaModel = FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using FendaFen.Portable.Idiomas;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.DeviceInfo;
using System.Threading.Tasks;
using System.Net.Http;
using System;
using System.Net.Http.Headers;
using FendaFen.Portable.Models;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.Models.PerdidasModel;

namespace FendaFen.Portable.Services
{
    public class MaquinasHomeService
    {
        /// <summary>
        /// Shared by every call to TareasEnEjecucionYParadas; supplies the active and pending
        /// multiple operations of a machine.
        /// </summary>
        private OperacionesService _operacionesService = new OperacionesService();
        /// <summary>
        /// Supplies the unjustified stops for a comma-separated list of machine ids.
        /// </summary>
        private PerdidasService _perdidasService = new PerdidasService();

        /// <summary>
        /// Ends early, without closing the session, when it opens a justification or
        /// finish-operation page; otherwise it falls through to the dispose message and
        /// CerrarSesionTotal. indicesListaFichajes are positions in GlobalObject.ListaFichajes.data
        /// and are only used on the plain-close path.
        /// </summary>
        public async Task TareasEnEjecucionYParadas(List<itemFichajeMaquinas> listaFichajes, List<int> indicesListaFichajes, bool Justificar_paradas_app, string nombre = "")
        {
            //Por cada máquina que tengamos fichada activa, vamos a comprobar si le queda alguna parada por justificar o una operación en ejecución
            string idMaquinas = "";
            // Holds the puestoOffline of the last entry in the list, because the loop overwrites
            // it on each pass; it is passed only to the finish-operation page.
            bool puestoOffline = false;
            // The passed value is reset here and recomputed: it ends true if any entry in
            // listaFichajes has justificar_paradas_app set.
            Justificar_paradas_app = false;
            //Primero construyo una cadena con todas las máquinas que tenemos fichadas activas
            for (int i = 0; i <= listaFichajes.Count - 1; i++)
            {
                idMaquinas = idMaquinas + listaFichajes[i].idMaquina.ToString() + ",";
                puestoOffline = listaFichajes[i].puestoOffline;
                if (Justificar_paradas_app == false && listaFichajes[i].justificar_paradas_app == true)
                {
                    Justificar_paradas_app = true;
                }
            }

            idMaquinas = idMaquinas.TrimEnd(',');
            //Comprobamos las operaciones Multiples
            int idMaquinaAux = -1;
            // Operations are queried only for the first clock-in's machine; with no clock-ins the
            // id stays -1.
            if (listaFichajes.Count > 0)
            {
                idMaquinaAux = listaFichajes[0].idMaquina;
            }

            ObservableCollection<AsignacionMultiple> InfAsignacionMultiple = await _operacionesService.Get_operaciones_activas(idMaquinaAux);
            ObservableCollection<AsignacionMultiple> InfAsignacionMultiplePendiente = await _operacionesService.Get_operaciones_pendientes(idMaquinaAux);
            bool tieneOperacionesAbiertas = InfAsignacionMultiple.Count > 0 || InfAsignacionMultiplePendiente.Count > 0;
            // Requires this application property to exist and hold a bool; when it is false, open
            // operations are ignored and never block closing the session.
            if (!(bool)App.Current.Properties["cerrarSesion_ensennarOperaciones"])
            {
                tieneOperacionesAbiertas = false;
            }


            bool operacionesAbiertas = tieneOperacionesAbiertas;
            //Comprobamos si las máquinas tienen paradas sin justificar
            listadAsignOperacionesNew listaParadasNoJustificadas = await _perdidasService.TienePerdidasSinJustificar(idMaquinas);

            listadAsignOperacionesNew paradasPorMaquina = new listadAsignOperacionesNew();
            // Parses the id string back to ints; RemoveEmptyEntries turns an empty string into an
            // empty array, so the loops below do nothing when there are no clock-ins.
            int[] maquinasArray = Array.ConvertAll(idMaquinas.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
            for (int i = 0; i < maquinasArray.Length; i++)
            {
                int idMaquina = maquinasArray[i];
                // Keeps only the first stop with justificar set for each machine, so a machine
                // with three pending stops contributes one entry; stops without justificar are
                // dropped entirely.
                if (listaParadasNoJustificadas.data.FirstOrDefault(f => f.idMaquina == idMaquina && f.justificar == true) != null)
                {
                    //Nos quedamos con la primera parada por justificar de cada máquina
                    paradasPorMaquina.data.Add(listaParadasNoJustificadas.data.FirstOrDefault(f => f.idMaquina == idMaquina && f.justificar == true));
                }
            }
            listaParadasNoJustificadas = paradasPorMaquina;


            /* ----------------- DESACTIVAR MAQUINAS QUE NO TENGAN OPERACIONES EN CURSO O PERDIDAS SIN JUSTIFICAR -------------- */
            int[] maquinasArray2 = Array.ConvertAll(idMaquinas.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
            // A machine with no kept stop is deactivated only when there are no open operations;
            // UpdateFichajes persists the change after each such machine.
            for (int i = 0; i < maquinasArray2.Length; i++)
            {
                int idMaquina = maquinasArray2[i];
                //Solo si no hay operaciones multiples (operaciones que no tiene un usuario asociado) activas, lo que quiere decir es, si el HMI no tiene el usuario a si mismo asociado ni otro usuario son operaciones multiples
                if (listaParadasNoJustificadas.data.Where(f => f.idMaquina == idMaquina).Count() == 0 && !tieneOperacionesAbiertas)
                {
                    // FindIndex matches by idMaquina in the global list, which is the same list
                    // whose active entries the caller passed in.
                    int indice = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);
                    GlobalObject.ListaFichajes.data[indice].activo = false;
                    GlobalObject.ListaFichajes.data[indice].activoTemp = false;
                    await GlobalObject.Turnos.UpdateFichajes();
                }
            }

            if (listaParadasNoJustificadas.data.Count > 0 & Justificar_paradas_app)
            {
                // Puts the shift state to "ini" before the justification page is shown.
                GlobalObject.Turnos.estado = "ini";
                if (listaParadasNoJustificadas.data.Count > 0 & Justificar_paradas_app)
                {
                    // A page is opened only when exactly one machine has a pending stop; with two
                    // or more, the method returns without navigating.
                    if(listaParadasNoJustificadas.data.Count == 1)
                    {
                        //ESTA FILTRADO PARA QUE LLEVE EL idMaquina Y NO -1
                        ItemAsignOperacionesNew ItemParada = listaParadasNoJustificadas.data.Where(f => f.justificar == true).First();

                        // idProceso is -1 because a stop justified here is not tied to a known
                        // process; the boolean arguments select how the Perdidas page behaves.
                        Perdidas perdidas = new Perdidas(new DatosMaquina
                        {
                            id = ItemParada.idMaquina,
                            nombre = ItemParada.nombre_Maquina,
                            idProceso = -1,
                            puestoOffline = ItemParada.puestoOffline,
                            multipuesto = ItemParada.multipuesto,
                            escaneoPegatina_hmi = ItemParada.escaneoPegatina_hmi,
                            numeroSerieHP = ItemParada.nSerie,
                            idOperacion = ItemParada.idOperacion,
                            idHistoricoOperaciones = ItemParada.idHO,
                            idProcesos_Tipo = ItemParada.idTipoProceso
                        }, false, false, true, false);

                        NavigationPage.SetHasNavigationBar(perdidas, true);
                        await Application.Current.MainPage.Navigation.PushModalAsync(perdidas);
                    }
                    return;
                }
            }
            else if(!operacionesAbiertas)
            {
                // Reached with no stop to justify and no open operations: only the caller's
                // indices are deactivated, and they are saved once, after the loop.
                for (int i = 0; i <= indicesListaFichajes.Count - 1; i++)
                {
                    //Desactivamos el numerito de la máquina cuando cerramos sesión, ya que no vamos a tener ninguna máquina fichada activa
                    GlobalObject.ListaFichajes.data[indicesListaFichajes[i]].activo = false;
                    GlobalObject.ListaFichajes.data[indicesListaFichajes[i]].activoTemp = false;
                }
                await GlobalObject.Turnos.UpdateFichajes();
            }
            else if(operacionesAbiertas)
            {
                // The finish page opens only when exactly one clock-in is still active. With more
                // than one, the method simply returns and keeps the session.
                if(tieneOperacionesAbiertas && GlobalObject.ListaFichajes.activoLength() == 1)
                {
                    AsignacionMultiple operacion;
                    // An active operation takes precedence over a pending one; one of the two
                    // lists is non-empty because tieneOperacionesAbiertas is true.
                    if (InfAsignacionMultiple.Count > 0)
                    {
                        operacion = InfAsignacionMultiple[0];
                    }
                    else
                    {
                        operacion = InfAsignacionMultiplePendiente[0];
                    }

                    TerminarAsignacionMultiple terminar = new TerminarAsignacionMultiple(new DatosMaquina
                    {
                        id = operacion.idMaquina,
                        idOperacion = operacion.idOperacion,
                        idProceso = operacion.idHistorico_procesos,
                        idHistoricoOperaciones = operacion.idHistorico_operaciones,
                        numeroSerieHP = operacion.nSerie,
                        puestoOffline = puestoOffline
                    }, true, false, true);
                    NavigationPage.SetHasNavigationBar(terminar, true);
                    // The modal push is not awaited, so the method returns immediately while the
                    // page opens.
                    _ = Application.Current.MainPage.Navigation.PushModalAsync(terminar);
                }

                return;
            }

            // Reached only on the plain-close path; subscribers to "dispose" are told to release
            // their resources before the session is closed.
            MessagingCenter.Send(this, "dispose");

            GlobalObject.Maquinas.CerrarSesionTotal();
        }

        /// <summary>
        /// Returns two lists built from the same response: maquinas and maquinasTodas. Every error
        /// is reported to the user with an alert and produces empty lists instead of an exception.
        /// </summary>
        public async Task<MaquinasModel.cargarMaquinasResponse> cargarMaquinas()
        {
            MaquinasModel.cargarMaquinasResponse cargarMaquinasResponse = new MaquinasModel.cargarMaquinasResponse(new MaquinasModel.MaquinaDataList { }, new MaquinasModel.MaquinaDataList { });
            // The device id is a URL path segment, so '+', '=' and '/' are each replaced with '0';
            // "ab+c/d=" becomes "ab0c0d0".
            var url = GlobalObject.UserData.mainPath + "XamarinMaquinasHome/GetDatosMaquinasXamarin" + "/" + CrossDeviceInfo.Current.Id.Replace('+', '0').Replace('=', '0').Replace('/', '0');
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // Each call uses its own HttpClient but reuses the session's authorization
                    // header from the shared client.
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var response = await httpClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        //Leyendo la respuesta
                        var responseJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync()).Replace("null", "-1");
                        //Aplicando el JSON deserializado al objeto directamente(es menos eficiente que en dos pasos como se hace habitualmente)
                        var data = JsonConvert.DeserializeObject<MaquinasModel.MaquinaDataList>(responseJson);
                        // Deserializing twice gives two separate object graphs, so changes to one
                        // list do not appear in the other.
                        var data2 = JsonConvert.DeserializeObject<MaquinasModel.MaquinaDataList>(responseJson);
                        cargarMaquinasResponse = new MaquinasModel.cargarMaquinasResponse(data,data2);
                    }
                    return cargarMaquinasResponse;
                }
                catch (HttpRequestException e)
                {
                    _ = e;
                    // DisplayAlert takes accept and then cancel, so an empty accept text leaves
                    // one button labelled with LangFile.Aceptar.
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException t)
                {
                    _ = t;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception e)
                {
                    _ = e;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }

                // After any exception both lists are reset to empty, non-null lists, so callers
                // can iterate them without checking for null.
                cargarMaquinasResponse.maquinas.data = new List<MaquinaModel.MaquinaModel.MaquinaData>();
                cargarMaquinasResponse.maquinasTodas.data = new List<MaquinaModel.MaquinaModel.MaquinaData>();
                return cargarMaquinasResponse;
            }
        }

        /// <summary>
        /// Fetches the times of all machines; a failure status or any exception yields an empty
        /// collection.
        /// </summary>
        public async Task<ObservableCollection<TiempoMaquina>> getTiemposMaquinas()
        {
            var url = GlobalObject.UserData.mainPath + "XamarinMaquinasHome/getTiemposMaquinas";
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var response = await httpClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        //Leyendo la respuesta
                        var responseJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync()).Replace("null", "-1");
                        //Aplicando el JSON deserializado al objeto directamente(es menos eficiente que en dos pasos como se hace habitualmente)
                        return JsonConvert.DeserializeObject<ObservableCollection<TiempoMaquina>>(responseJson);
                    }
                    else
                        return new ObservableCollection<TiempoMaquina>();
                }
                catch (Exception e)
                {
                    return new ObservableCollection<TiempoMaquina>();
                }
            }
        }

        /// <summary>
        /// Same as getTiemposMaquinas, but the machine id is appended as a path segment.
        /// </summary>
        public async Task<ObservableCollection<TiempoMaquina>> getTiemposMaquinasById(int idMaquina)
        {
            var url = GlobalObject.UserData.mainPath + "XamarinMaquinasHome/getTiemposMaquinasById/"+ idMaquina;
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var response = await httpClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        //Leyendo la respuesta
                        var responseJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync()).Replace("null", "-1");
                        //Aplicando el JSON deserializado al objeto directamente(es menos eficiente que en dos pasos como se hace habitualmente)
                        return JsonConvert.DeserializeObject<ObservableCollection<TiempoMaquina>>(responseJson);
                    }
                    else
                        return new ObservableCollection<TiempoMaquina>();
                }
                catch (Exception e)
                {
                    return new ObservableCollection<TiempoMaquina>();
                }
            }
        }

        /// <summary>
        /// Unlike the GET methods, this one posts the id as a JSON body through
        /// GlobalObject.BypassPostAsync and does not replace "null" in the response.
        /// </summary>
        public async Task<ObservableCollection<TiempoMaquina>> cargar_tiempos(string idMaquina)
        {
            var url = GlobalObject.UserData.mainPath + "HistoricoMaquinasDatos/cargar_tiempos";
            var stringContentRequest = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(idMaquina)));
            stringContentRequest.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = stringContentRequest;

            try
            {
                var response = await GlobalObject.BypassPostAsync(url, stringContentRequest);

                if (response.IsSuccessStatusCode)
                {
                    //Leyendo la respuesta
                    var responseJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    //Aplicando el JSON deserializado al objeto directamente(es menos eficiente que en dos pasos como se hace habitualmente)
                    return JsonConvert.DeserializeObject<ObservableCollection<TiempoMaquina>>(responseJson);
                }
            }
            catch (Exception e)
            {
                return new ObservableCollection<TiempoMaquina>();
            }

            // Reached when the server answers with a non-success status.
            return new ObservableCollection<TiempoMaquina>();
        }
    }
}
