/*
 * Lets the operator finish a piece on the current machine. The constructor starts EnseñarPaneles,
 * which reads the machine's flags to choose which inputs to show (piece count, serial number,
 * batch, heat) and loads counters from OperacionesService and the planned quantity from the
 * Perdidas/GetHechas endpoint. When the machine carries a serial number, a two-step picker lists
 * the distinct heats first and then the batches of the chosen heat. btn_Guardar_Clicked checks the
 * visible inputs, posts them through TerminarPieza and closes the modal on success. The panel
 * flags set at load decide both which inputs are checked and which values are sent.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using FendaFen.Portable.Models.FinalizarPieza;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalizarPieza : ContentPage
    {
        /// <summary>
        /// Every heat/batch row for the operation, loaded when the serial-number picker is shown.
        /// listaColadas and listaLotes are filtered views rebuilt from it.
        /// </summary>
        ObservableCollection<listaLoteColada> listaLoteColada = new ObservableCollection<listaLoteColada>();
        ObservableCollection<listaLoteColada> listaColadas = new ObservableCollection<listaLoteColada>();
        ObservableCollection<listaLoteColada> listaLotes = new ObservableCollection<listaLoteColada>();
        private readonly Planificado_AsignarOFService _planificado_AsignarOFService;
        private OperacionesService _operacionesService = new OperacionesService();
        DatosMaquina maquinaActual;
        /// <summary>
        /// These flags are set once in EnseñarPaneles and read again on save. Inputs whose panel is
        /// hidden are sent as empty strings or zero.
        /// </summary>
        bool mostrarPanelConteoPiezas = false;
        bool mostrarPanelNserie = false;
        bool mostrarPanelLote = false;
        bool mostrarPanelColada = false;
        /// <summary>
        /// Starts empty, so getListaColada's final selection finds no match until a heat has been
        /// accepted in btn_Aceptar_Clicked.
        /// </summary>
        string coladaSeleccionada = "";
        /// <summary>
        /// Set just before TerminarPieza is awaited and cleared on both the success and failure
        /// paths, so a second save cannot post while one is in flight.
        /// </summary>
        bool terminandoPieza = false;
        /// <summary>
        /// Passed unchanged into every TerminarPiezaRequest.
        /// </summary>
        bool piezaTerminada;
        /// <summary>
        /// These counters are filled only when the counting panel is shown. piezasConfirmadasTotal
        /// also feeds the remaining-pieces figure.
        /// </summary>
        int piezasSugeridas;
        int piezasConfirmadasTurno;
        int piezasAchatarradasTurno;
        int piezasAchatarradasTotal;
        int piezasConfirmadasTotal;
        public FinalizarPieza(DatosMaquina maquinaActual)
        {
            InitializeComponent();
            this.maquinaActual = maquinaActual;
            _planificado_AsignarOFService = new Services.Planificado_AsignarOFService();
            // The sticker-scan popup follows escaneoPegatina_hmi. EnseñarPaneles is async void, so
            // the constructor returns while loading continues behind the loading popup.
            PopupColadaLoteCAF_LeerPegatina.IsVisible = maquinaActual.escaneoPegatina_hmi;
            EnseñarPaneles();
        }

        /// <summary>
        /// Opens the loading popup, decides which panels are visible and fetches counters and
        /// planned totals. If the serial section is visible, it also loads heat/batch rows. The
        /// loading popup is closed at the end once all of this completes.
        /// </summary>
        async void EnseñarPaneles()
        {
            PopUpCarga.IsOpen = true;
            PopUpCargaStack.IsVisible = true;
            bool usaLotes = maquinaActual.usa_Lotes;
            bool pideNSerie = maquinaActual.solicitar_N_Serie;
            bool pideColada = maquinaActual.solicitar_Colada;
            bool pideLote = maquinaActual.solicitar_Lote;
            // The counting panel appears in only two cases: nothing is requested, or only the heat
            // is requested. For example, solicitar_Colada alone shows both the counting and heat
            // panels, while any request for serial number or batch hides counting.
            if ((!maquinaActual.solicitar_N_Serie && !maquinaActual.solicitar_Colada && !maquinaActual.solicitar_Lote) || (!maquinaActual.solicitar_N_Serie && maquinaActual.solicitar_Colada && !maquinaActual.solicitar_Lote)) { mostrarPanelConteoPiezas = true; }
            if (pideNSerie)
            {
                mostrarPanelNserie = true;
            }
            if (pideColada)
            {
                mostrarPanelColada = true;
            }
            if (pideLote)
            {
                mostrarPanelLote = true;
            }
            panel_conteo.IsVisible = mostrarPanelConteoPiezas;
            panel_Nserie.IsVisible = mostrarPanelNserie;
            panel_lote.IsVisible = mostrarPanelLote;
            panel_colada.IsVisible = mostrarPanelColada;
            // The serial section is shown only when numeroSerieHP is non-empty and is not "-".
            gTermSeriado.IsVisible = !(string.IsNullOrEmpty(maquinaActual.numeroSerieHP) || maquinaActual.numeroSerieHP.Equals("-"));
            if (mostrarPanelConteoPiezas)
            {
                piezasSugeridas = await _operacionesService.Get_PiezasSugeridas(maquinaActual.id, maquinaActual.idOperacion, maquinaActual.idHistoricoOperaciones, false);
                // Only the first row is read and there is no count check, so the service must
                // return at least one row. This call is outside the try block below.
                ObservableCollection<HistoricoContador> contadores = await _operacionesService.Get_Info_Contador(maquinaActual.id.ToString(), maquinaActual.idOperacion.ToString());
                piezasConfirmadasTurno = contadores[0].contadorManual;
                piezasAchatarradasTurno = contadores[0].contadorManualAchatarradas;
                piezasAchatarradasTotal = contadores[0].contadorTotalOperacionManualAchatarradas;
                piezasConfirmadasTotal = contadores[0].contadorTotalOperacionManual;
                // With sugerirPiezas set, the finished-pieces entry is prefilled with the
                // suggested count.
                if (maquinaActual.sugerirPiezas)
                {
                    ntry_PiezasTerminadas.Value = piezasSugeridas;
                }
            }
            if (gTermSeriado.IsVisible)
            {
                // While the heat/batch picker popup is open, the save area sTermSeriado is hidden.
                PopUpEstadoPieza.IsOpen = true;
                PopUpEstadoPiezaWrapper.IsVisible = true;
                listaLoteColada = await _planificado_AsignarOFService.get_lote_colada_sinFinalizar(maquinaActual.idOperacion, maquinaActual.id);
                getListaColada();
                sTermSeriado.IsVisible = false;
            }
            if (mostrarPanelConteoPiezas && maquinaActual.idOperacion.ToString() != null && maquinaActual.idOperacion.ToString() != "")
            {
                string stringURL = GlobalObject.UserData.mainPath + "Perdidas/GetHechas";
                StringContent stringContent = new StringContent(JsonConvert.SerializeObject(new GetConteoRequest(maquinaActual.idOperacion)));
                stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, stringURL);
                request.Content = stringContent;

                try
                {
                    HttpResponseMessage httpResponse = await GlobalObject.BypassSendAsync(request);
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        string responseString = Webservices.getTempJson(await httpResponse.Content.ReadAsStringAsync());
                        ConteoResponseList conteoResponseList = JsonConvert.DeserializeObject<ConteoResponseList>(responseString);
                        if (conteoResponseList.data.Count > 0)
                        {
                            int piezasHechas = conteoResponseList.data[0].hechos;
                            int aProducir = conteoResponseList.data[0].cantidad;
                            // Remaining is the planned quantity minus the total confirmed, floored
                            // at zero. With cantidad 100 and 120 confirmed, restantes is 0, not
                            // -20.
                            int restantes = aProducir - piezasConfirmadasTotal;
                            if (restantes < 0) { restantes = 0; }
                            // Label updates run on the UI thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_PiezasContadorEstimado.Text = piezasSugeridas.ToString();
                                lbl_PiezasConfirmadas.Text = piezasConfirmadasTurno.ToString();
                                lbl_PiezasAchatarradasTurno.Text = piezasAchatarradasTurno.ToString();
                                lbl_PiezasAchatarradasTotal.Text = piezasAchatarradasTotal.ToString();
                                lbl_PiezasAProducir.Text = piezasConfirmadasTotal.ToString() + "/" + aProducir;
                                lbl_PiezasRestantes.Text = restantes.ToString();
                                // When the app property appLimitarTerminadasSuperiorAPlanificadas
                                // is true, the finished-pieces entry cannot exceed the remaining
                                // count. With restantes 0 that caps it at 0.
                                if (Convert.ToBoolean(Application.Current.Properties["appLimitarTerminadasSuperiorAPlanificadas"]))
                                {
                                    ntry_PiezasTerminadas.Maximum = restantes;
                                }
                            });
                        }
                    }
                }
                catch (HttpRequestException)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }
            }
            PopUpCarga.IsOpen = false;
            PopUpCargaStack.IsVisible = false;
        }
        /// <summary>
        /// Builds the heat list with one row per distinct heat, keeping the first row seen. Rows
        /// (C1,L1), (C1,L2), (C2,L3) give the C1/L1 and C2/L3 rows. It then selects the first entry
        /// and finally sets SelectedItem to the row matching coladaSeleccionada, or null if none
        /// matches.
        /// </summary>
        void getListaColada()
        {
            listaColadas.Clear();
            foreach (var loteColada in listaLoteColada)
            {
                if (!listaColadas.Any(x => x.colada == loteColada.colada))
                {
                    listaColadas.Add(loteColada);
                }
            }
            rdgColadas.ItemsSource = listaColadas;
            if (listaColadas.Count > 0) { rdgColadas.SelectItem(listaColadas[0]); }
            rdgColadas.SelectedItem = listaColadas.FirstOrDefault(coladaLote => (coladaLote.colada == coladaSeleccionada));
        }
        /// <summary>
        /// Builds the batch list for the chosen heat with one row per distinct batch.
        /// </summary>
        void getListaLotes(string coladaSeleccionada)
        {
            listaLotes.Clear();
            foreach (var loteColada in listaLoteColada.Where(loteColada => loteColada.colada.Equals(coladaSeleccionada)).ToList())
            {
                //Saltar el lote del listado si es el mismo que el de la numeroSerieHP
                if (maquinaActual.numeroSerieHP.Contains(coladaSeleccionada) && maquinaActual.numeroSerieHP.Contains(loteColada.lote)) { continue; }
                // Duplicates are compared by batch text only; the heat is already fixed by the
                // Where filter.
                if (!listaLotes.Any(x => x.lote == loteColada.lote)) { listaLotes.Add(loteColada); }
            }
            rdgLotes.ItemsSource = listaLotes;
        }

        /// <summary>
        /// Posts the finished-piece data and returns true only on a success status. An Unauthorized
        /// reason phrase triggers a token refresh and a recursive retry. Any other status falls
        /// through to false. Caught exceptions show an alert and also return false.
        /// </summary>
        public async Task<bool> TerminarPieza(string nSerie, string lote, string colada, int PiezasTerminadas, int PiezasAchatarradas, int PiezasApartadas)
        {
            string stringURL = GlobalObject.UserData.mainPath + "Perdidas/TerminarPieza";

            StringContent stringContent = new StringContent(JsonConvert.SerializeObject(new TerminarPiezaRequest(maquinaActual.id, nSerie, lote, colada, maquinaActual.usa_Lotes, maquinaActual.idHistoricoOperaciones, GlobalObject.UserData.Id, PiezasTerminadas, PiezasAchatarradas, PiezasApartadas, maquinaActual.puestoOffline, maquinaActual.idOperacion, maquinaActual.idProceso, piezaTerminada)));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                HttpResponseMessage httpResponse = await GlobalObject.BypassPostAsync(stringURL, stringContent);
                if (httpResponse.IsSuccessStatusCode)
                {
                    return true;
                }
                else if (httpResponse.ReasonPhrase.Equals("Unauthorized"))//Al estar caducado el token peta el sevidor con error 401
                {
                    // Hides the loading popup before any refresh prompt or retry.
                    PopUpCarga.IsOpen = false;
                    // The retry runs only when RefreshAccess returns true, and its own result
                    // becomes this call's result.
                    if (GlobalObject.GestionUsuarios.RefreshAccess() && await TerminarPieza(nSerie, lote, colada, PiezasTerminadas, PiezasAchatarradas, PiezasApartadas))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (HttpRequestException)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return false;
        }


        /// <summary>
        /// sTermSeriado.IsEnabled works as the re-entry lock for this handler. Every return path
        /// below sets it back to true.
        /// </summary>
        private async void btn_Guardar_Clicked(object sender, EventArgs e)
        {
            //Comprobaciones
            if (!sTermSeriado.IsEnabled) { return; }
            //Desactivar ScrollView
            sTermSeriado.IsEnabled = false;

            int PiezasTerminadas = 0;
            int PiezasAchatarradas = 0;
            int PiezasApartadas = 0;
            string nSerie = "";
            string lote = "";
            string colada = "";
            // Inputs are checked in the order serial, batch, heat. The first visible input that is
            // empty shows an alert, unlocks the form and stops.
            if (mostrarPanelNserie && ntry_Nserie.Text == "") { await DisplayAlert("", LangFile.NSerieNoVacio, LangFile.Aceptar); sTermSeriado.IsEnabled = true; return; }
            if (mostrarPanelLote && ntry_Lote.Text == "") { await DisplayAlert("", LangFile.LoteNoVacio, LangFile.Aceptar); sTermSeriado.IsEnabled = true; return; }
            if (mostrarPanelColada && ntry_Colada.Text == "") { await DisplayAlert("", LangFile.ColadaNoVacio, LangFile.Aceptar); sTermSeriado.IsEnabled = true; return; }
            if (mostrarPanelConteoPiezas)
            {
                // Each numeric entry is read only if it exists, and its value is truncated to int.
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
                // If avisoManualYAutomaticoDiferentes returns false, the save is abandoned and the
                // form is unlocked.
                if (!await avisoManualYAutomaticoDiferentes()) { sTermSeriado.IsEnabled = true; return; }
            }
            if (mostrarPanelNserie) { nSerie = ntry_Nserie.Text; }
            if (mostrarPanelLote) { lote = ntry_Lote.Text; }
            if (mostrarPanelColada) { colada = ntry_Colada.Text; }

            PopUpCarga.IsOpen = true;
            await Task.Delay(300);
            bool terminado_ok = true;
            // If no panel is shown, nothing is posted and terminado_ok stays true, so the page
            // just closes.
            if (mostrarPanelConteoPiezas || mostrarPanelNserie || mostrarPanelLote || mostrarPanelColada)
            {
                // A second save that arrives while a post is running returns here and leaves the
                // loading popup open.
                if (terminandoPieza) { sTermSeriado.IsEnabled = true; return; }
                terminandoPieza = true;
                terminado_ok = await TerminarPieza(nSerie, lote, colada, PiezasTerminadas, PiezasAchatarradas, PiezasApartadas);
            }
            if (terminado_ok)
            {
                PopUpCarga.IsOpen = false;
                terminandoPieza = false;
                volviendo();
                await Application.Current.MainPage.Navigation.PopModalAsync();
                sTermSeriado.IsEnabled = true;
            }
            else
            {
                PopUpCarga.IsOpen = false;
                terminandoPieza = false;
                await DisplayAlert("", LangFile.ErrorValidar, LangFile.Aceptar);
                sTermSeriado.IsEnabled = true;
            }
        }

        /// <summary>
        /// In the batch step, Cancel steps back to the heat list. Otherwise it calls volviendo and
        /// pops the modal without awaiting.
        /// </summary>
        private void btn_Cancelar_Clicked(object sender, EventArgs e)
        {
            if (gLote.IsVisible)
            {
                gLote.IsVisible = false;
                gColada.IsVisible = true;
                return;
            }
            volviendo();
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Drives the two-step picker. The first press, in the heat step, switches to the batch
        /// step and fills the batch list for the chosen heat. The next press needs a selected batch
        /// and passes heat and batch to acabarYEmpezarPieza. The alerts are not awaited, so the
        /// handler returns at once.
        /// </summary>
        private void btn_Aceptar_Clicked(object sender, EventArgs e)
        {
            if (rdgColadas.SelectedItems.Count == 0)
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SeleccionaColada, LangFile.Aceptar);
                return;
            }
            // Re-read from the heat grid on every press, including in the batch step, so the heat
            // passed on is whatever that grid has selected.
            coladaSeleccionada = ((listaLoteColada)rdgColadas.SelectedItems[0]).colada;
            if (gColada.IsVisible)
            {
                gColada.IsVisible = false;
                gLote.IsVisible = true;
                getListaLotes(coladaSeleccionada);
            }
            else
            {
                if (rdgLotes.SelectedItems.Count == 0)
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SeleccionaLote, LangFile.Aceptar);
                    return;
                }
                string loteSeleccionado = ((listaLoteColada)rdgLotes.SelectedItems[0]).lote;
                acabarYEmpezarPieza(coladaSeleccionada, loteSeleccionado);
            }
        }
    }
}
