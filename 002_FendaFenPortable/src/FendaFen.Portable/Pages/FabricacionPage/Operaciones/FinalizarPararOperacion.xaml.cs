/*
 * Shows the finish-or-stop screen for the current machine operation. On load it fetches the
 * counter history and the planned quantity to fill in the piece counts. Its buttons then finish
 * the operation, stop it, or only record quantities. Finishing and stopping follow the same path:
 * block re-entry with the primerPlano, parandoOperacion and finalizandoOperacion flags, ask the
 * operator to confirm the count, offer a new operation on manual machines, and otherwise post the
 * quantities and close the modal. An Unauthorized reply triggers a token refresh and the same
 * request is sent again.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Net.Http;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models.AsignarOFModel;
using System.Collections.ObjectModel;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalizarPararOperacion : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Machine and operation being closed; its ids, flags and serial number feed every request
        /// this page sends.
        /// </summary>
        DatosMaquina maquinaActual;
        /// <summary>
        /// parandoOperacion and finalizandoOperacion are set while a stop or finish is in progress,
        /// and primerPlano is cleared once this page hands control to another page. Each handler
        /// checks all three, so a second tap cannot start a second request. endiferido is copied
        /// into the request as finalizar_OFO or parar_OFO.
        /// </summary>
        bool parandoOperacion, finalizandoOperacion, primerPlano, cerrarTurno, cerrarTurnoDirectamente, endiferido;
        /// <summary>
        /// Counter values from the first history entry loaded in EnseñarPaneles; they stay at zero
        /// when the counting panel is not used.
        /// </summary>
        int piezasSugeridas;
        int piezasConfirmadasTurno;
        int piezasAchatarradasTurno;
        int piezasAchatarradasTotal;
        /// <summary>
        /// Total of pieces already confirmed for the operation; used to work out the pieces still
        /// to produce and in the GuardarConteo confirmation text.
        /// </summary>
        int piezasConfirmadasTotal;

        private OperacionesService _operacionesService = new OperacionesService();

        /// <summary>
        /// cerrarTurno, cerrarTurnoDirectamente and endiferido are only stored here.
        /// ensenarContinuar decides whether CrearBotonContinuar is called.
        /// </summary>
        public FinalizarPararOperacion(DatosMaquina maquinaActual, bool cerrarTurno = false, bool endiferido = false, bool cerrarTurnoDirectamente = false, bool ensenarContinuar = false)
        {
            InitializeComponent();

            this.maquinaActual = maquinaActual;
            primerPlano = true;
            this.cerrarTurno = cerrarTurno;
            this.cerrarTurnoDirectamente = cerrarTurnoDirectamente;
            this.endiferido = endiferido;

            // Called without being awaited, so the constructor returns while the counts are still
            // loading behind the loading popup.
            EnseñarPaneles();
            if (ensenarContinuar)
            {
                CrearBotonContinuar();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set again each time the page reappears, so the buttons work again after returning
            // from a page that promptComenzarOtraOp pushed on top.
            primerPlano = true;
        }

        /// <summary>
        /// Fills the counting panel and the progress labels. The loading popup stays visible until
        /// both the history lookup and the planned-quantity request are done.
        /// </summary>
        async void EnseñarPaneles()
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;
            // Both branches need a serial number and a lot not to be requested, and differ only in
            // the coil flag, so the counting panel appears whenever no serial number and no lot
            // are requested.
            if ((!maquinaActual.solicitar_N_Serie && !maquinaActual.solicitar_Colada && !maquinaActual.solicitar_Lote) ||
                (!maquinaActual.solicitar_N_Serie && maquinaActual.solicitar_Colada && !maquinaActual.solicitar_Lote))
            {
                // Only the first history entry is read; it holds both the per-shift and the
                // whole-operation counters.
                ObservableCollection<HistoricoContador> historico = await _operacionesService.Get_Info_Contador("" + maquinaActual.id, "" + maquinaActual.idOperacion);
                piezasSugeridas = historico[0].piezasSugeridas;
                piezasConfirmadasTurno = historico[0].contadorManual;
                piezasAchatarradasTurno = historico[0].contadorManualAchatarradas;
                piezasAchatarradasTotal = historico[0].contadorTotalOperacionManualAchatarradas;
                piezasConfirmadasTotal = historico[0].contadorTotalOperacionManual;

                // When sugerirPiezas is set, the finished-pieces input starts at the suggested
                // counter value instead of its default.
                if (maquinaActual.sugerirPiezas)
                {
                    ntry_PiezasTerminadas.Value = piezasSugeridas;
                }


                panel_conteo.IsVisible = true;
                panel_Proceso.IsVisible = true;
                panel_Proceso.VerticalOptions = Xamarin.Forms.LayoutOptions.Start;
            }
            else
            {
                // With serial, lot or both requested, only the process panel is shown and it is
                // centred, so the Finish and Stop handlers skip the count confirmation.
                panel_conteo.IsVisible = false;
                panel_Proceso.IsVisible = true;
                panel_Proceso.VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand;
            }

            if (!String.IsNullOrEmpty("" + maquinaActual.idOperacion))
            {

                // Asks the server for the planned quantity of the operation, so the page can show
                // confirmed/planned and the pieces still to produce.
                string url = GlobalObject.UserData.mainPath + "Perdidas/GetHechas";

                StringContent content = new StringContent(JsonConvert.SerializeObject(
                    new GetConteoRequest(maquinaActual.idOperacion)
                ));

                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = content;

                try
                {
                    HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        // The body goes through Webservices.getTempJson before deserialising. Only
                        // the first entry's cantidad is used; an empty list leaves the labels
                        // unchanged.
                        ConteoResponseList respone = JsonConvert.DeserializeObject<ConteoResponseList>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));

                        if(respone.data.Count > 0)
                        {
                            int aProducir = respone.data[0].cantidad;
                            // Example: planned 100 and 30 already confirmed gives 70 remaining and
                            // the label "30/100". Planned 100 and 120 confirmed gives -20, which
                            // is clamped to 0.
                            int restantes = aProducir - piezasConfirmadasTotal;
                            if(restantes < 0)
                            {
                                restantes = 0;
                            }

                            // Label updates are posted to the UI thread because this code runs
                            // after an awaited network call.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                                lbl_PiezasContadorEstimado.Text = "" + piezasSugeridas;
                                lbl_PiezasConfirmadas.Text = "" + piezasConfirmadasTurno;
                                lbl_PiezasAchatarradasTurno.Text = "" + piezasAchatarradasTurno;
                                lbl_PiezasAchatarradasTotal.Text = "" + piezasAchatarradasTotal;
                                lbl_PiezasAProducir.Text = piezasConfirmadasTotal + "/" + aProducir;
                                lbl_PiezasRestantes.Text = restantes.ToString();
                                // With appLimitarTerminadasSuperiorAPlanificadas on, the
                                // finished-pieces input cannot go above the remaining count. With
                                // the example above it stops at 70, or at 0 once the plan is
                                // exceeded.
                                if (Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["appLimitarTerminadasSuperiorAPlanificadas"]))
                                {
                                    ntry_PiezasTerminadas.Maximum = restantes;
                                }
                            });

                        }
                    }
                }
                catch (HttpRequestException eHttp)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException e1)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception e2)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }

            }
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Confirms the entered count against piezasConfirmadasTotal. Example: 5 entered and 20
        /// previously gives a new total of 25. On acceptance the counting panel is swapped for the
        /// process panel; nothing is sent to the server here.
        /// </summary>
        async void GuardarConteo(object sender, EventArgs e)
        {
            var confirmation = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                "",
                "Has confirmado " + ntry_PiezasTerminadas.Value + " pieza(s). Las confirmadas previamente eran " + piezasConfirmadasTotal + ", y el nuevo total es " + (piezasConfirmadasTotal + ntry_PiezasTerminadas.Value) + ", es correcto? ",
                LangFile.Aceptar,
                LangFile.Cancelar
            );
            if (confirmation)
            {
                panel_conteo.IsVisible = false;
                panel_Proceso.IsVisible = true;
            }
        }

        /// <summary>
        /// Finish button handler. The whole page is disabled while it runs and enabled again on
        /// every exit path.
        /// </summary>
        public async void FinalizarOperacion(object sender, EventArgs args)
        {
            main.IsEnabled = false;
            // Rejects the tap when another page is in front or a finish or stop is already
            // running.
            if (!primerPlano || parandoOperacion || finalizandoOperacion)
            {
                main.IsEnabled = true;
                return;
            }

            finalizandoOperacion = true;
            // The count is confirmed only when the counting panel is visible. This message uses
            // maquinaActual.confirmadas as the previous total, not piezasConfirmadasTotal.
            if (panel_conteo.IsVisible)
            {
                var confirmation = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                            "",
                            "Has confirmado " + ntry_PiezasTerminadas.Value + " pieza(s). Las confirmadas previamente eran " + maquinaActual.confirmadas + ", y el nuevo total es " + (maquinaActual.confirmadas + ntry_PiezasTerminadas.Value) + ", es correcto? ",
                            LangFile.Aceptar,
                            LangFile.Cancelar
                        );
                if (!confirmation)
                {
                    finalizandoOperacion = false;
                    main.IsEnabled = true;
                    return;
                }


                // avisoManualYAutomaticoDiferentes must return true for the finish to continue;
                // false cancels it and clears the flag.
                if (!await avisoManualYAutomaticoDiferentes()){
                    finalizandoOperacion = false;
                    main.IsEnabled = true;
                    return;
                }
            }
            
            // A second confirmation is always asked, with or without the counting panel.
            var confirmation2 = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                "",
                LangFile.seguroTerminarOperacion,
                LangFile.Aceptar,
                LangFile.Cancelar
            );
            if (!confirmation2)
            {
                finalizandoOperacion = false;
                main.IsEnabled = true;
                return;
            }
            finalizandoOperacion = true;
            await FinalizarOperacion_Ejecutar();
            main.IsEnabled = true;
        }
        /// <summary>
        /// Reads the quantities, lets promptComenzarOtraOp take over on manual machines, and
        /// otherwise posts to the offline or online finish endpoint, depending on puestoOffline.
        /// </summary>
        public async Task FinalizarOperacion_Ejecutar()
        { 
            try
            {
                int idMaquina = maquinaActual.id,
                    idOperacion = maquinaActual.idOperacion,
                    idProceso = maquinaActual.idProceso,
                    idHistorico_Operaciones = maquinaActual.idHistoricoOperaciones;
                bool esSemiautomatica = maquinaActual.semiAutomatica;
                int PiezasTerminadas = 0,
                    PiezasAchatarradas = 0,
                    PiezasApartadas = 0;

                // The input controls are null-checked, so any of the three quantities may be sent
                // as 0.
                if (ntry_PiezasTerminadas != null)
                {
                    PiezasTerminadas = (int)ntry_PiezasTerminadas.Value;
                }
                if (ntry_PiezasAchatarradas != null)
                {
                    PiezasAchatarradas = (int)ntry_PiezasAchatarradas.Value;
                }
                if (ntry_PiezasApartadas != null)
                {
                    PiezasApartadas = (int)ntry_PiezasApartadas.Value;
                }

                // When a serial number is set and is not the literal "-", exactly one finished
                // piece is reported, whatever was entered.
                if(!string.IsNullOrEmpty(maquinaActual.numeroSerieHP))
                {
                    if (maquinaActual.numeroSerieHP?.Equals("-") != true)
                    {
                        PiezasTerminadas = 1;
                    }
                }

                // A true result means the operator chose to start another operation. The new page
                // gets these quantities and this method sends nothing.
                var result = await promptComenzarOtraOp(idOperacion, idHistorico_Operaciones, PiezasTerminadas, PiezasAchatarradas, PiezasApartadas, true);
                if (result)
                {
                    return;
                }

                // Offline stations post a GuardarConteoRequest to the XamarinApp endpoint and
                // clear the local station state after success.
                if (maquinaActual.puestoOffline)
                {
                    string url = GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline";
                    StringContent content = new StringContent(JsonConvert.SerializeObject(
                         new GuardarConteoRequest(
                             idProceso,
                             "" + maquinaActual.idOperacion,
                             idMaquina,
                             GlobalObject.UserData.Id,
                             PiezasTerminadas,
                             PiezasAchatarradas,
                             PiezasApartadas,
                             idHistorico_Operaciones,
                             maquinaActual.numeroSerieHP,
                             new DateTime(),
                             false,
                             "",
                             ""
                             )
                     ));
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // After success the page sets primerPlano false, calls volviendo and closes
                    // itself without animation.
                    HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {
                        primerPlano = false;

                        GlobalObject.MaquinaOffline.limpiarPuesto();
                        volviendo();
                        Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);

                        finalizandoOperacion = false;
                    }
                    else if (response.ReasonPhrase.Equals("Unauthorized"))
                    {
                        // On Unauthorized, a successful token refresh resends the whole finish by
                        // calling this method again. If the refresh fails, control falls through
                        // to clear the flag.
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            FinalizarOperacion_Ejecutar();
                            return;
                        }
                    }
                }
                else
                {
                    // Online stations post to Perdidas/finalizarAsignacion. The offline flag in
                    // the request is false here, and finalizar_OFO carries endiferido.
                    string url = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                    StringContent content = new StringContent(JsonConvert.SerializeObject(
                         new FinalizarAsignacionOfflineRequest(
                             "" + idMaquina,
                             "" + idOperacion,
                             ""+ idProceso,
                             ""+ idHistorico_Operaciones,
                             esSemiautomatica,
                             PiezasTerminadas,
                             PiezasAchatarradas,
                             PiezasApartadas,
                             maquinaActual.numeroSerieHP,
                             false,
                             new DateTime(),
                             false,
                             "",
                             "")
                        { finalizar_OFO = endiferido }
                     ));
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {
                        // With terminarOperacionesAnteriores on, the earlier operations of the
                        // same route, up to this operation's order, are also closed through the
                        // service.
                        if (Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["terminarOperacionesAnteriores"]))
                        {
                            await _operacionesService.TerminarOperacionesAnteriores(maquinaActual.idRuta, maquinaActual.ordenOperacion);
                        }

                        primerPlano = false;
                        volviendo();
                        Navigation.PopModalAsync(false);

                        finalizandoOperacion = false;
                    }
                    else if (response.ReasonPhrase.Equals("Unauthorized"))
                    {
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            FinalizarOperacion_Ejecutar();
                            return;
                        }
                    }
                }

                // Reached after a non-success reply that was not retried, so the Finish button can
                // be used again.
                finalizandoOperacion = false;
            }
            catch (HttpRequestException e)
            {
                finalizandoOperacion = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                finalizandoOperacion = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                finalizandoOperacion = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Stop button handler; it has the same guards and count confirmation as FinalizarOperacion
        /// but no second "are you sure" prompt.
        /// </summary>
        public async void PararOperacion(object sender, EventArgs args)
        {
            main.IsEnabled = false;
            if (!primerPlano || parandoOperacion || finalizandoOperacion)
            {
                main.IsEnabled = true;
                return;
            }
            
            // Set before the first await, so a second tap during the confirmation dialog is
            // rejected by the guard above.
            parandoOperacion = true;

            if (panel_conteo.IsVisible)
            {
                var confirmation = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                            "",
                            "Has confirmado " + ntry_PiezasTerminadas.Value + " pieza(s). Las confirmadas previamente eran " + maquinaActual.confirmadas + ", y el nuevo total es " + (maquinaActual.confirmadas + ntry_PiezasTerminadas.Value) + ", es correcto? ",
                            LangFile.Aceptar,
                            LangFile.Cancelar
                        );
                if (!confirmation)
                {
                    parandoOperacion = false;
                    main.IsEnabled = true;

                    return;
                }

                
                if (!await avisoManualYAutomaticoDiferentes()){
                    parandoOperacion = false;
                    main.IsEnabled = true;

                    return;
                }
            }
            parandoOperacion = true;
            await PararOperacion_Ejecutar();
            main.IsEnabled = true;
        }

        /// <summary>
        /// Stop request shared by online and offline stations: puestoOffline travels inside the
        /// request, and parar_OFO carries endiferido.
        /// </summary>
        public async Task PararOperacion_Ejecutar()
        {
            string url = GlobalObject.UserData.mainPath + "Perdidas/pararAsignacion";

            // Ids are sent as strings; idOperacion and idHistorico_Operaciones are converted back
            // to int for promptComenzarOtraOp.
            string idMaquina = ""+ maquinaActual.id;
            string idOperacion = "" + maquinaActual.idOperacion;
            string idProceso = "" + maquinaActual.idProceso;
            string idHistorico_Operaciones = "" + maquinaActual.idHistoricoOperaciones;
            bool esSemiautomatica = maquinaActual.semiAutomatica;

            int PiezasTerminadas = 0;
            int PiezasAchatarradas = 0;
            int PiezasApartadas = 0;

            if (ntry_PiezasTerminadas != null)
            {
                PiezasTerminadas = (int)ntry_PiezasTerminadas.Value;
            }
            if (ntry_PiezasAchatarradas != null)
            {
                PiezasAchatarradas = (int)ntry_PiezasAchatarradas.Value;
            }
            if (ntry_PiezasApartadas != null)
            {
                PiezasApartadas = (int)ntry_PiezasApartadas.Value;
            }
            // Passes finalizada false, so a new operation started from here records the previous
            // one as stopped.
            var result = await promptComenzarOtraOp(Convert.ToInt32(idOperacion), Convert.ToInt32(idHistorico_Operaciones), PiezasTerminadas, PiezasAchatarradas, PiezasApartadas, false);
            if (result)
            {
                return;
            }

            // The request is built before the try block, so only the send and the reply handling
            // are covered by the error alerts.
            StringContent content = new StringContent(JsonConvert.SerializeObject(
                 new FinalizarAsignacionOfflineRequest(
                     idMaquina,
                     idOperacion,
                     idProceso,
                     idHistorico_Operaciones,
                     esSemiautomatica,
                     PiezasTerminadas,
                     PiezasAchatarradas,
                     PiezasApartadas,
                     maquinaActual.numeroSerieHP,
                     maquinaActual.puestoOffline,
                     new DateTime(),
                     false,
                     "",
                     "")
                { parar_OFO = endiferido }
             ));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    primerPlano = false;
                    volviendo();
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();

                    parandoOperacion = false;
                }else if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    // On Unauthorized, a successful token refresh resends the stop by calling this
                    // method again and returns.
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        PararOperacion_Ejecutar();
                        return;
                    }
                }

                // Offline stations clear the local station state only after a successful stop.
                if (maquinaActual.puestoOffline && response.IsSuccessStatusCode)
                {
                    GlobalObject.MaquinaOffline.limpiarPuesto();
                }
                parandoOperacion = false;
            }
            catch (HttpRequestException e)
            {
                parandoOperacion = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                parandoOperacion = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                parandoOperacion = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        /// Método que comprueba si el usuario quiere continuar haciendo otra operación, tras acabar la actual.
        /// <param name="idOperacion">Integer que representa la operación a finalizar</param>
        /// <param name="idHistorico_Operaciones">Integer que representa el histórico de la operación a finalizar</param>
        /// <param name="PiezasTerminadas">Entero que representa las piezas terminadas</param>
        /// <param name="PiezasAchatarradas">Entero que representa las piezas achatarradas</param>
        /// <param name="PiezasApartadas">Entero que representa las piezas apartadas</param>
        /// <param name="finalizada">Booleano que representa si la operación a finalizar esta finalizada(true) o parada(false)</param>
        /// <returns>Devuelve true o false dependiendo de si el usuario quiere continuar con una nueva operación inmediatamente</returns>
        public async Task<bool> promptComenzarOtraOp(int idOperacion, int idHistorico_Operaciones, int PiezasTerminadas, int PiezasAchatarradas, int PiezasApartadas, bool finalizada)
        {
            if (!maquinaActual.manual)
            {
                return false;
            }

            var confirmation = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.comenzarOtraOperacion, LangFile.Aceptar, LangFile.Cancelar);
            if (!confirmation)
            {
                return false;
            }

            // Builds the assignment page with the machine data and with the ids, quantities and
            // serial number of the operation being closed. operacionPreviaFinalizada and
            // operacionPreviaParada are always opposites, set from finalizada.
            var seleccionOF = new AsignarOF(new DatosMaquinaAsignarOF {
                        nombre = maquinaActual.nombre,
                        id = maquinaActual.id,
                        idProceso = maquinaActual.idProceso,
                        idProcesosTipo = maquinaActual.idProcesos_Tipo,
                        puestoOffline = maquinaActual.puestoOffline,
                        multipuesto = maquinaActual.multipuesto,
                        verLectorPegatina = maquinaActual.escaneoPegatina_hmi,
                        
                        idOperacion = idOperacion,
                        idHistoricoOperaciones = idHistorico_Operaciones,

                        piezasTerminadas = PiezasTerminadas,
                        piezasAchatarradas = PiezasAchatarradas,
                        piezasApartadas = PiezasApartadas,
                        operacionPreviaFinalizada = finalizada,
                        operacionPreviaParada = !finalizada,

                        esSemiautomatica = maquinaActual.semiAutomatica,

                        nSerie = maquinaActual.numeroSerieHP
                    },
                    null, "", false, null, false, false, null, false, false);
            // The new page is shown modally without a navigation bar, on top of this page.
            NavigationPage.SetHasNavigationBar(seleccionOF, false);
            Application.Current.MainPage.Navigation.PushModalAsync(seleccionOF);

            // Clears the in-progress flags, and primerPlano false keeps this page's buttons
            // inactive until OnAppearing runs again.
            primerPlano = false;
            finalizandoOperacion = false;
            parandoOperacion = false;

            return true;

        }

        /// <summary>
        /// Continue button handler: records the quantities without changing the operation state and
        /// then leaves the page. It does not use the re-entry guards.
        /// </summary>
        public async void ClickContinuar(object sender, EventArgs args)
        {
            int PiezasTerminadas = 0;
            int PiezasAchatarradas = 0;
            int PiezasApartadas = 0;

            if (ntry_PiezasTerminadas != null)
            {
                PiezasTerminadas = (int)ntry_PiezasTerminadas.Value;
            }
            if (ntry_PiezasAchatarradas != null)
            {
                PiezasAchatarradas = (int)ntry_PiezasAchatarradas.Value;
            }
            if (ntry_PiezasApartadas != null)
            {
                PiezasApartadas = (int)ntry_PiezasApartadas.Value;
            }

            Update_CantidadesYEstadoOperacion dataOperacion = new Update_CantidadesYEstadoOperacion();
            dataOperacion.idMaquina = maquinaActual.id.ToString();
            dataOperacion.idProceso = maquinaActual.idProceso.ToString();
            // dataOperacion carries the machine, process, palletising system, operation and
            // history ids together with the three quantities.
            dataOperacion.idSistemaDePaletizadoPalets = maquinaActual.idSistemaDePaletizado;
            dataOperacion.idOperacion = maquinaActual.idOperacion.ToString();
            dataOperacion.idHistorico_operaciones = maquinaActual.idHistoricoOperaciones.ToString();
            dataOperacion.piezasTerminadas = PiezasTerminadas;
            dataOperacion.piezasAchatarradas = PiezasAchatarradas;
            dataOperacion.piezasApartadas = PiezasApartadas;
            dataOperacion.esSemiAutomatica = maquinaActual.semiAutomatica;
            dataOperacion.offline = maquinaActual.puestoOffline;
            // Uses the operation's start date fechaIni, unlike the finish and stop requests, which
            // send a default DateTime.
            dataOperacion.fecha = maquinaActual.fechaIni;
            dataOperacion.nSerie = maquinaActual.numeroSerieHP;
            // terminado and parado are both false, so the operation stays running.
            dataOperacion.terminado = false;
            dataOperacion.parado = false;
            dataOperacion.endiferido = false;

            // The service takes a list, so the single update is wrapped in a one-item collection.
            ObservableCollection<Update_CantidadesYEstadoOperacion> lista = new ObservableCollection<Update_CantidadesYEstadoOperacion>();
            lista.Add(dataOperacion);

            Update_CantidadesYEstadoOperacionLista listaUpdate = new Update_CantidadesYEstadoOperacionLista();
            listaUpdate.data = lista;
            // soloImputarCantidades marks the update as quantities only.
            listaUpdate.soloImputarCantidades = true;

            // Back runs after the update call returns, and the page closes even when
            // ClickContinuar was passed zero quantities.
            await _operacionesService.Update_CantidadesYEstadoOperacion(listaUpdate);
            Back();
        }

        /// <summary>
        /// Parameters are optional so Back can serve both as an event handler and as a direct call.
        /// volviendo is awaited before this modal page is popped.
        /// </summary>
        public async void Back(object sender = null, EventArgs args = null)
        {
            await volviendo();
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

    }
}
