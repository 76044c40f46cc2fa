/*
 * Drives a modal page where the operator attaches a loss reason to the items picked on the calling
 * screen. CargarDatos loads three levels of loss reasons for the machine (groups, losses,
 * sub-losses) and shows the highest level that has entries. Each tap in seleccionarObservacion
 * moves one level down, filtering the next level by idSuperior, until a leaf is chosen. The leaf
 * may first need a typed explanation, an OF chosen on the AsignarOF page, or a causing operation.
 * It is then either handed back through MessagingCenter or posted to
 * Perdidas/guardarObservaciones. Replies from the AsignarOF view model arrive through the two
 * MessagingCenter subscriptions made in the constructor, and both read and write the same
 * observacionAGuardar and operacion fields.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFIndiferidaRequest;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.ViewModels.Planificado;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsignarPerdidas : ContentPage
    {
        /// <summary>
        /// Only the items whose seleccionado flag was set in the list passed to the constructor,
        /// kept in that list's order; every save request covers all of them.
        /// </summary>
        public List<ItemAsignOperacionesNew> Seleccionados = new List<ItemAsignOperacionesNew>();

        /// <summary>
        /// Full, unfiltered reason lists for each level as returned by the service;
        /// seleccionarObservacion filters the lower two into PerdidasFiltrado and
        /// SubperdidasFiltrado.
        /// </summary>
        public listaObservacionesTipo GrupoPerdidas = new listaObservacionesTipo();
        public listaObservacionesTipo Perdidas = new listaObservacionesTipo();
        public listaObservacionesTipo Subperdidas = new listaObservacionesTipo();
        public listaObservacionesTipo PerdidasFiltrado = new listaObservacionesTipo();
        public listaObservacionesTipo SubperdidasFiltrado = new listaObservacionesTipo();
        /// <summary>
        /// Whichever list the grid is currently showing; it stays null if all three levels come
        /// back empty.
        /// </summary>
        public listaObservacionesTipo Observaciones;

        public int idMaquina = 0;
        public int idGrupo = 0;
        public int idPadre = 0;
        bool UsaGruposDePerdidas;
        private bool grupos = false;
        private bool padres = false;
        private bool hijos = false;
        private bool noHayPadres = false;

        /// <summary>
        /// When true, the chosen reason is sent back with the "observacionSeleccionada" message
        /// instead of being saved here; when false, piezaAchatarrada decides between the
        /// "perdidaPiezaAchatarrada" message and a direct save.
        /// </summary>
        readonly bool multijustificacion = false;
        readonly bool piezaAchatarrada = false;
        /// <summary>
        /// OF data received from the AsignarOF view model; guardarInformacion sends it with the
        /// request, while GuardarObservacion always sends null.
        /// </summary>
        private AsignarOFIndiferidaRequest operacion;
        /// <summary>
        /// Leaf reason waiting to be saved; the "operacionSeleccionada" handler reads its
        /// solicitarOperacion, so it must be set before that message arrives.
        /// </summary>
        private ItemObservacionesTipo observacionAGuardar;
        /// <summary>
        /// Becomes true only when an OF arrives through "operacionSeleccionada";
        /// EscribirExplicacion and GuardarObservacion reset it to false.
        /// </summary>
        private bool tieneOF;
        private bool tieneOperacion;
        private readonly PerdidasService _perdidasService = new PerdidasService();
        private readonly OperacionesService _operacionesService = new OperacionesService();
        /// <summary>
        /// Level flags for seleccionarObservacion: CargarDatos sets at most one of them, and each
        /// step clears the current one and sets the next, so at most one is true at a time.
        /// </summary>
        private bool isGrupoPerdidas = false;
        private bool isPerdidas = false;
        private bool isSubperdidas = false;
        /// <summary>
        /// Causing-operation id passed to both save requests; it starts at -1.
        /// </summary>
        private int idOperacionCausante = -1;
        private DatosMaquina maquinaActual;
        private ObservableCollection<Operaciones> operacionesLista;
        /// <summary>
        /// Set to true when an incoming AsignarOF message leads to the causing-operation popup.
        /// </summary>
        private bool subscribeAsignarOFSolicitarOperacion;

        public AsignarPerdidas(ObservableCollection<ItemAsignOperacionesNew> listado,
            int idMaquina, bool multijustificacion = false, DatosMaquina maquinaActual = null,
            bool tieneOperacion = false, bool piezaAchatarrada = false)
        {
            InitializeComponent();

            // Shows the logged-in operator's first name and first surname in the header.
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;

            this.multijustificacion = multijustificacion;
            this.piezaAchatarrada = piezaAchatarrada;
            this.maquinaActual = maquinaActual;
            this.tieneOperacion = tieneOperacion;
            // Publishes this page through GlobalObject so other screens can reach the open
            // instance.
            GlobalObject.AsignarPerdidas = this;
            // Empties the list so only the items copied by the loop below remain.
            Seleccionados.RemoveRange(0, Seleccionados.Count);

            for (int i = 0; i < listado.Count; i++) {
                if (listado[i].seleccionado) {
                    Seleccionados.Add(listado[i]);
                }
            }
            this.idMaquina = idMaquina;
            
            // Not awaited: the constructor returns and the subscriptions below are registered
            // while the three service calls are still running. CargarDatos closes the loading
            // popup when it finishes.
            CargarDatos();

            // Reply from the AsignarOF flow once an OF is picked. It fills in the OF's dates from
            // the selected items and then either asks for the causing operation or saves through
            // guardarInformacion, which sends the OF along.
            MessagingCenter.Subscribe<Planificado_AsignarOF_ViewModel, AsignarOFIndiferidaRequest>(this, "operacionSeleccionada", (sender, infOperacion) =>
            {
                operacion = infOperacion;
                tieneOF = true;

                // The start date is parsed from the last selected item and the end date from the
                // first. With three items, for example, fechaInicio comes from index 2 and
                // fechaFin from index 0.
                operacion.fechaInicio = DateTime.Parse(Seleccionados[Seleccionados.Count - 1].fechaini);
                operacion.fechaFin = DateTime.Parse(Seleccionados[0].fechafin);

                if (observacionAGuardar.solicitarOperacion) {
                    System.Console.Write("SOLICITAR OPERACION");
                    subscribeAsignarOFSolicitarOperacion = true;
                    cargarPopUpOperacionesCausantes();
                } else {
                    // For a scrapped part the handler saves nothing here.
                    if (!piezaAchatarrada) {
                        guardarInformacion(Seleccionados, observacionAGuardar);
                    }
                }
            });

            // Keeps the OF and the reason sent back by the AsignarOF view model; if that reason
            // needs a causing operation, the popup opens right away.
            MessagingCenter.Subscribe<Planificado_AsignarOF_ViewModel, Planificado_AsignarOF_ViewModel.ItemPerdidaOF>(this, "observacionSeleccionada",
                (sender, infObservacion) =>
                {
                    operacion = infObservacion.informacionOF;
                    observacionAGuardar = infObservacion.observacion;
                    if (infObservacion.observacion.solicitarOperacion) {
                        System.Console.Write("SOLICITAR OPERACION");
                        subscribeAsignarOFSolicitarOperacion = true;
                        cargarPopUpOperacionesCausantes();
                    }
                });

            // Hides the part column when the stored "Ocultar_Parte" property is true; a missing
            // key leaves the column visible.
            bool params_seguridad = false;

            if (Application.Current.Properties.ContainsKey("Ocultar_Parte")) {
                params_seguridad = (bool)Application.Current.Properties["Ocultar_Parte"];
            }

            if (params_seguridad) {
                columnaParte.IsVisible = false;
            }

        }
        /// <summary>
        /// Handles a tap on a grid row, branching on the current level flag. Choosing a group or
        /// loss swaps the grid to its children and adds another PerdidaDataGrid command. A sub-loss
        /// leaf goes on to the explanation or save step. Any exception is swallowed, so a failed
        /// step leaves the grid as it was.
        /// </summary>
        public void seleccionarObservacion(ItemObservacionesTipo item)
        {
            try {
                if (isGrupoPerdidas) {
                    isGrupoPerdidas = false;
                    isPerdidas = true;
                    // Loss rows belong to the group whose id equals their idSuperior; the item's
                    // id is converted to int for the comparison.
                    PerdidasFiltrado.data = new ObservableCollection<ItemObservacionesTipo>(Perdidas.data.Where(f => f.idSuperior == Convert.ToInt32(item.id)));
                    if (PerdidasFiltrado.data.Count != 0) {
                        gridTipoPerdidas.Commands.Add(new PerdidaDataGrid());
                        gridTipoPerdidas.ItemsSource = PerdidasFiltrado.data;
                        Observaciones = PerdidasFiltrado;
                    } else {
                        // A group with no losses recurses with the same item, now in loss mode, so
                        // sub-losses are looked up by the group's id. If none match either, the
                        // group itself is treated as the chosen leaf.
                        this.seleccionarObservacion(item);
                    }
                } else if (isPerdidas) {
                    isPerdidas = false;
                    isSubperdidas = true;
                    // Same parent-child filter one level down: sub-losses whose idSuperior equals
                    // the chosen loss's id.
                    SubperdidasFiltrado.data = new ObservableCollection<ItemObservacionesTipo>(Subperdidas.data.Where(f => f.idSuperior == Convert.ToInt32(item.id)));
                    if (SubperdidasFiltrado.data.Count != 0) {
                        gridTipoPerdidas.Commands.Add(new PerdidaDataGrid());
                        gridTipoPerdidas.ItemsSource = SubperdidasFiltrado.data;
                        Observaciones = SubperdidasFiltrado;
                    } else {
                        this.seleccionarObservacion(item);
                    }
                } else if (isSubperdidas) {
                    // Any positive requiereExplicacion opens the text prompt; zero saves at once
                    // with an empty description.
                    if (item.requiereExplicacion > 0) {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EscribirExplicacion(Seleccionados, item);
                        });
                    } else {
                        // Clears any text kept from an earlier selection of the same item before
                        // saving.
                        item.descripcion = "";
                        // Runs GuardarObservacion inside a Nito.AsyncEx context; that method
                        // itself posts its work back to the main thread.
                        Nito.AsyncEx.AsyncContext.Run(() =>
                        {
                            GuardarObservacion(Seleccionados, item);
                        });
                    }
                }
            } catch (Exception e) {
            }
        }

        /// <summary>
        /// Asks for the explanation text and then passes the reason to GuardarObservacion on the
        /// main thread.
        /// </summary>
        private async void EscribirExplicacion(List<ItemAsignOperacionesNew> items, ItemObservacionesTipo observacion)
        {
            tieneOF = false;
            // DisplayPromptAsync returns null when the user cancels, and the entered text
            // otherwise.
            string result = await DisplayPromptAsync(observacion.titulo, LangFile.Observacion, LangFile.Aceptar, LangFile.Cancelar);

            // Cancelling closes the loading popup and abandons the selection.
            if (result == null) {
                PopUpCarga.IsOpen = false;
                return;
            } else if (result.Equals("") && observacion.requiereExplicacion == 1) {
                await DisplayAlert(LangFile.ObservacionRequerida, LangFile.ObservacionRequeridaMsg, LangFile.Aceptar);
                EscribirExplicacion(items, observacion);
                return;
            }

            // The typed text travels as the reason's descripcion in the save request.
            observacion.descripcion = result;
            string itemsID = "";

            for (int i = 0; i < items.Count; i++) {
                itemsID = itemsID + items[i].id + ";";
            }

            // Stored so the MessagingCenter handlers can find this reason if the AsignarOF flow
            // answers later.
            observacionAGuardar = observacion;
            
            Device.BeginInvokeOnMainThread(() => GuardarObservacion(items, observacion));
        }

        /// <summary>
        /// Decides what happens to the chosen reason, all inside one main-thread callback. It may
        /// open AsignarOF to pick an OF, open the causing-operation popup, return the reason by
        /// message, or post it to the server. The keys "asignar_operacion_asignar_perdida_app" and
        /// "confirmacionAlJustificarPerdida" are read straight from Application.Current.Properties,
        /// so they must exist there.
        /// </summary>
        public async void GuardarObservacion(List<ItemAsignOperacionesNew> items, ItemObservacionesTipo observacion)
        {
            observacionAGuardar = observacion;
            tieneOF = false;

            Device.BeginInvokeOnMainThread(async () =>
            {

                // In multi-justification mode nothing is posted here; every path that does not
                // open a popup or AsignarOF sends the reason back with "observacionSeleccionada"
                // and closes the page.
                if (multijustificacion) {
                    // A reason that asks for an OF only does so when the machine has no current
                    // operation.
                    if (observacion.solicitarOF && !tieneOperacion) {
                        //SOLICITAR OF
                        var answer = true;

                        // When the setting is true, AsignarOF opens without asking; otherwise the
                        // user confirms.
                        if (!Convert.ToBoolean(Application.Current.Properties["asignar_operacion_asignar_perdida_app"])) {
                            answer = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso,
                            LangFile.PerdidaSinOperacion, LangFile.Si, LangFile.No);
                        }
                        if (answer) {
                            // The AsignarOF page gets the current machine's data, so maquinaActual
                            // must not be null on this path.
                            AsignarOF asignarOF = new AsignarOF(
                                new DatosMaquinaAsignarOF
                                {
                                    nombre = this.maquinaActual.nombre,
                                    id = this.idMaquina,
                                    idProceso = this.maquinaActual.idProceso,
                                    idProcesosTipo = this.maquinaActual.idProcesos_Tipo,
                                    puestoOffline = this.maquinaActual.puestoOffline,
                                    multipuesto = this.maquinaActual.multipuesto,
                                    nSerie = this.maquinaActual.numeroSerieHP
                                }, null, "", false, null, true, false, null, false, false);

                            NavigationPage.SetHasNavigationBar(asignarOF, false);
                            Application.Current.MainPage.Navigation.PushModalAsync(asignarOF, false);

                            // The reason is announced right after AsignarOF opens, so the listener
                            // is told which reason the OF will go with.
                            MessagingCenter.Send(this, "observacionSeleccionada", observacion);
                        } else {
                            // Declining the OF falls back to the causing-operation popup, or
                            // otherwise returns the reason without an OF.
                            if (observacion.solicitarOperacion) {
                                System.Console.Write("SOLICITAR OPERACION");
                                cargarPopUpOperacionesCausantes();
                            } else {
                                MessagingCenter.Send(this, "observacionSeleccionada", observacion);
                                PopUpCarga.IsOpen = false;
                                Application.Current.MainPage.Navigation.PopModalAsync(false);
                            }
                        }
                    } else if (observacion.solicitarOperacion) {
                        System.Console.Write("SOLICITAR OPERACION");
                        cargarPopUpOperacionesCausantes();                      
                    } else {
                        MessagingCenter.Send(this, "observacionSeleccionada", observacion);
                        PopUpCarga.IsOpen = false;
                        Application.Current.MainPage.Navigation.PopModalAsync(false);
                    }
                } else {
                    // Single-item mode: accepting opens AsignarOF and returns, and the later
                    // "operacionSeleccionada" reply saves through guardarInformacion. Declining
                    // falls through to the steps below.
                    if (observacion.solicitarOF && !tieneOperacion) {
                        var answer = true;

                        if (!Convert.ToBoolean((Application.Current.Properties["asignar_operacion_asignar_perdida_app"]))) {
                            answer = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso,
                            LangFile.PerdidaSinOperacion, LangFile.Si, LangFile.No);
                        }
                        if (answer) {
                            // Same machine data as the multi-justification call, but the two
                            // boolean arguments after the null are swapped (false, true instead of
                            // true, false).
                            AsignarOF asignarOF = new AsignarOF(
                            new DatosMaquinaAsignarOF
                            {
                                nombre = this.maquinaActual.nombre,
                                id = this.idMaquina,
                                idProceso = this.maquinaActual.idProceso,
                                idProcesosTipo = this.maquinaActual.idProcesos_Tipo,
                                puestoOffline = this.maquinaActual.puestoOffline,
                                multipuesto = this.maquinaActual.multipuesto,
                                nSerie = this.maquinaActual.numeroSerieHP
                            }, null, "", false, null, false, true, null, false, false);

                            NavigationPage.SetHasNavigationBar(asignarOF, false);
                            Application.Current.MainPage.Navigation.PushModalAsync(asignarOF, false);

                            MessagingCenter.Send(this, "observacionSeleccionada", observacion);
                            return;
                        } 
                    }

                    // The order of these branches sets precedence: the causing operation first,
                    // then the scrapped-part message, and only then a direct save.
                    if (observacion.solicitarOperacion) {
                        System.Console.Write("SOLICITAR OPERACION");
                        cargarPopUpOperacionesCausantes();
                    } else if (piezaAchatarrada) {
                        MessagingCenter.Send(this, "perdidaPiezaAchatarrada", observacion);
                        PopUpCarga.IsOpen = false;
                        Application.Current.MainPage.Navigation.PopModalAsync(false);
                    } else {
                        // Item ids are joined with a trailing separator. Ids 12 and 15, for
                        // example, give "12;15;".
                        string itemsID = "";

                        for (int i = 0; i < items.Count; i++) {
                            itemsID = itemsID + items[i].id + ";";
                        }

                        // The process type comes from the first selected item and defaults to 0
                        // when nothing was selected.
                        int idProcesos_Tipo = 0;

                        if (items.Count > 0) {
                            idProcesos_Tipo = items[0].idProcesos_Tipo;
                        }

                        //Preguntar si se desea justificar
                        if (Convert.ToBoolean(Application.Current.Properties["confirmacionAlJustificarPerdida"])) {
                            // If the user declines the confirmation, the loading popup closes and
                            // nothing is sent.
                            if (!await DisplayAlert("", LangFile.SeguroQueDeseaJustificarConPerdida
                                + " " + observacion.titulo + "?", LangFile.Aceptar, LangFile.Cancelar))
                            {
                                PopUpCarga.IsOpen = false;
                                return;
                            }
                        }

                        // The endpoint is built on the user's base path from
                        // GlobalObject.UserData.
                        var uri_app = GlobalObject.UserData.mainPath + "Perdidas/guardarObservaciones";


                        // Direct saves send tieneOF as false and a null operation; only
                        // guardarInformacion includes OF data.
                        var contenido = new StringContent(JsonConvert.SerializeObject(new ObservacionRequestClass(idMaquina.ToString(), itemsID,
                    observacion.idTipoPerdida, observacion.descripcion, observacion.id, this.maquinaActual.idHistoricoOperaciones,
                    this.idOperacionCausante, false, null, idProcesos_Tipo)));

                        contenido.Headers.ContentType = new
                        System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                        try {
                            var response =
                                    await GlobalObject.BypassPostAsync(uri_app, contenido);

                            // On success the calling loss screen shows the reason's title, all its
                            // rows are deselected, and this modal closes.
                            if (response.IsSuccessStatusCode) {
                                GlobalObject.Perdidas.UpdateItemSourceObservacion(observacion.titulo);
                                GlobalObject.Perdidas.Deseleccionar_Grid_Todos();
                                Navigation.PopModalAsync(false);
                                PopUpCarga.IsOpen = false;
                            } else {
                                // An Unauthorized reply refreshes the session and, if that works,
                                // runs the whole method again. This repeats the confirmation
                                // dialog as well. Any other failure leaves the page open with no
                                // message.
                                if (response.ReasonPhrase.Equals("Unauthorized")) {
                                    if (GlobalObject.GestionUsuarios.RefreshAccess()) {
                                        this.GuardarObservacion(items, observacion);
                                        return;
                                    }
                                }
                            }
                        } catch (System.Net.Http.HttpRequestException e) {
                            // Connection errors and timeouts get their own alerts; any other
                            // exception gets a generic error alert.
                            await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                        } catch (System.Threading.Tasks.TaskCanceledException e) {
                            await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                        } catch (Exception e) {
                            await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                        }
                    }
                }

            });
        }

        /**
         * Info: Metodo para guardar informacion de justificacion
         **/
        private async void guardarInformacion(List<ItemAsignOperacionesNew> items, ItemObservacionesTipo observacion)
        {
            // Posts the reason together with the OF received from AsignarOF, built the same way as
            // the direct save in GuardarObservacion. Unlike that save, it sends tieneOF and
            // operacion and swallows unexpected exceptions without an alert. It is called from the
            // "operacionSeleccionada" handler.
            try {
                string itemsID = "";

                for (int i = 0; i < items.Count; i++) {
                    itemsID = itemsID + items[i].id + ";";
                }

                int idProcesos_Tipo = 0;

                if (items.Count > 0) {
                    idProcesos_Tipo = items[0].idProcesos_Tipo;
                }

                //Preguntar si se desea justificar
                if (Convert.ToBoolean(Application.Current.Properties["confirmacionAlJustificarPerdida"])) {
                    if (!await DisplayAlert("", LangFile.SeguroQueDeseaJustificarConPerdida
                        + " " + observacion.titulo + "?", LangFile.Aceptar, LangFile.Cancelar)) {
                        PopUpCarga.IsOpen = false;
                        return;
                    }
                }

                var uri_app = GlobalObject.UserData.mainPath + "Perdidas/guardarObservaciones";

                // Here operacion and tieneOF are the values set by the "operacionSeleccionada"
                // handler.
                var contenido = new StringContent(JsonConvert.SerializeObject(new ObservacionRequestClass(idMaquina.ToString(), itemsID,
                    observacion.idTipoPerdida, observacion.descripcion, observacion.id, this.maquinaActual.idHistoricoOperaciones,
                    this.idOperacionCausante, tieneOF, operacion, idProcesos_Tipo)));

                contenido.Headers.ContentType = new
                System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response =
                        await GlobalObject.BypassPostAsync(uri_app, contenido);

                if (response.IsSuccessStatusCode) {
                    GlobalObject.Perdidas.UpdateItemSourceObservacion(observacion.titulo);
                    GlobalObject.Perdidas.Deseleccionar_Grid_Todos();
                    Navigation.PopModalAsync(false);
                    PopUpCarga.IsOpen = false;
                } else {
                    // An Unauthorized reply refreshes access and retries the whole method,
                    // including the confirmation dialog.
                    if (response.ReasonPhrase.Equals("Unauthorized")) {
                        if (GlobalObject.GestionUsuarios.RefreshAccess()) {
                            this.guardarInformacion(items, observacion);
                            return;
                        }
                    }
                }
            } catch (System.Net.Http.HttpRequestException e) {
                // Network and timeout failures are reported; any other exception ends the method
                // silently, with the loading popup still open.
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            } catch (System.Threading.Tasks.TaskCanceledException e) {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            } catch (Exception e) {
            }
        }


        /**
         * Info: Metodo para saber que se ha seleccionado (POSIBLES VARIANTES)
         **/
        private async Task<bool> posiblesVariantes()
        {
            // Returns the stored reason to the caller by message and closes the page. It sends
            // "observacionSeleccionada" in multi-justification mode and "perdidaPiezaAchatarrada"
            // for a scrapped part. It returns true when either case applied and false when the
            // caller still has to save.
            ItemObservacionesTipo observacion = observacionAGuardar;

            if (multijustificacion) {
                MessagingCenter.Send(this, "observacionSeleccionada", observacion);
                PopUpCarga.IsOpen = false;
                Application.Current.MainPage.Navigation.PopModalAsync(false);
                return true;
            } else {
                if (piezaAchatarrada) {
                    MessagingCenter.Send(this, "perdidaPiezaAchatarrada", observacion);
                    PopUpCarga.IsOpen = false;
                    Application.Current.MainPage.Navigation.PopModalAsync(false);
                    return true;
                }
            }

            // Neither mode applies, so the page stays open.
            return false;
        }

        /// <summary>
        /// Fetches the three reason levels for idMaquina one after another, then shows the first
        /// non-empty one and sets the matching level flag. If all three are empty, no flag is set,
        /// so seleccionarObservacion ignores taps. The loading popup closes either way.
        /// </summary>
        private async Task CargarDatos()
        {
            try {
                // Groups, then losses, then sub-losses; if any call throws, the later ones are
                // skipped and the generic error alert is shown.
                GrupoPerdidas = await _perdidasService.getGruposPerdidas(idMaquina);

                this.Perdidas = await _perdidasService.getPerdidas(idMaquina);

                Subperdidas = await _perdidasService.getSubperdidas(idMaquina);

                // The grid's first PerdidaDataGrid command; each level change in
                // seleccionarObservacion adds another.
                gridTipoPerdidas.Commands.Add(new PerdidaDataGrid());
                // A machine without groups starts at the loss level, and one without groups or
                // losses starts at the sub-loss level, where a tap saves immediately.
                if (GrupoPerdidas.data.Count != 0) {
                    isGrupoPerdidas = true;
                    gridTipoPerdidas.ItemsSource = GrupoPerdidas.data;
                    Observaciones = GrupoPerdidas;
                } else if (Perdidas.data.Count != 0) {
                    isPerdidas = true;
                    gridTipoPerdidas.ItemsSource = Perdidas.data;
                    Observaciones = Perdidas;
                } else if (Subperdidas.data.Count != 0) {
                    isSubperdidas = true;
                    gridTipoPerdidas.ItemsSource = Subperdidas.data;
                    Observaciones = Subperdidas;
                }
                PopUpCarga.IsOpen = false;
            } catch (Exception e) {
                // The popup is closed before the alert so the error is not hidden behind it.
                PopUpCarga.IsOpen = false;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }
    }
}
