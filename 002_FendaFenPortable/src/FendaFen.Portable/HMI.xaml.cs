/*
 * Shows a live status page for one machine. The constructor stores the machine, fills the operator
 * and company labels, loads data once and binds the state donut charts, then starts two timers.
 * CargarCampos fetches the machine's values by id, posts a request for real-time axis data and
 * asks for counter history, then writes the counter labels from the result. Every failure goes
 * through MostrarError, which allows one alert at a time. A side drawer opens other pages modally,
 * passing the current machine to those whose constructors take one.
 */
using System;
using FendaFen.Portable.Models.MaquinaModel;
using System.Collections.ObjectModel;
using FendaFen.Portable.Services.MaquinasService;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using FendaFen.Portable.Models.MaquinaModels;
using Xamarin.Forms;
using FendaFen.Portable.Models;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Auxiliares;
using System.Net.Http.Headers;

using Newtonsoft.Json;
using Nito.AsyncEx;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.DataControls;
using FendaFen.Portable.Services;
using Plugin.LocalNotifications.Abstractions;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Chart;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HMI : ContentPage
    {
       
        
        OperacionesService _operacionesService = new OperacionesService();

        /// <summary>
        /// Machine passed to the constructor. Its id, idOperacion, idHistoricoOperaciones,
        /// cantidad, idProcesos_Tipo and circuloEjecucionData drive every request, label and chart
        /// on this page.
        /// </summary>
        public FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual;

        ObservableCollection<DatosTiempoRealEjesItem> ejesListViewItemSource = new ObservableCollection<DatosTiempoRealEjesItem>();

        /// <summary>
        /// Values from the GetById call, replaced on each reload whose status is a success. A
        /// failed status leaves the previous value in place.
        /// </summary>
        public HmiData maquinaActualValores;
        /// <summary>
        /// Axis rows from the real-time endpoint, replaced on each reload whose status is a
        /// success.
        /// </summary>
        public ObservableCollection<DatosTiempoRealEjesItem> datosEjesTiempoReal;

        MaquinasHomeService _maquinasService = new MaquinasHomeService();
        public HMI(FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maq)
        {

            this.InitializeComponent();
            // Each row of the axis list is built from the template that
            // PlantillaEje.LoadDataTemplate produces.
            EjeslistView.ItemTemplate = new DataTemplate(new PlantillaEje().LoadDataTemplate);

            maquinaActual = maq;


            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;




            // The first load runs inside a Nito AsyncContext, so the constructor waits for it
            // before the charts are bound and the timers start.
            AsyncContext.Run(() => CargarCampos());



            DibujarCampos();

            //Actualiza Estados e info cada 5 segundos
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                // Checked on every tick. When this page is on top of the modal stack, it reloads
                // and keeps the timer. When another page covers it, the timer stays alive without
                // reloading. Once the page is popped, Contains is false and the timer stops for
                // good.
                var navigationStack = GlobalObject.Navigation.ModalStack;

                if (navigationStack.Count > 0 &&
                    navigationStack[navigationStack.Count - 1] == this)
                {
                    CargarCampos();
                    return true;
                }
                return navigationStack.Contains(this);
            });

            // Rebinds the charts every two minutes. Unlike the 5-second timer, it stops
            // permanently the first time another page covers this one, even if this page later
            // returns to the top.
            Device.StartTimer(TimeSpan.FromSeconds(120), () =>
            {
                DibujarCampos();
                var navigationStack = GlobalObject.Navigation.ModalStack;

                if (navigationStack.Count > 0 &&
                    navigationStack[navigationStack.Count - 1] == this)
                {
                    return true;
                }
                return false;
            });

            // Tapping the image holder opens the side drawer.
            ImageHolder.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {


                    HamburgetBtnPressed();
                })
            });

            NombreEmpresa.Text = GlobalObject.UserData.NombreEmpresa;
            Operario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            // Version label combines the localized word "Version" with the app version held in the
            // user data.
            Version_app.Text = LangFile.Version + ": " + GlobalObject.UserData.versionApp;
        }

        /// <summary>
        /// Runs three sequential requests: machine values, axis data and counter history. It then
        /// sets the six counter labels and finishes with cargar_TRealCursor. Being async void,
        /// callers cannot await it, so the 5-second timer can start a new load while the previous
        /// one is still running.
        /// </summary>
        public async void CargarCampos()
        {
            try
            {
                // GET endpoint built from the user's base path plus the machine id, for example
                // mainPath + "CentroMecanizado/GetById/7".
                String URL = GlobalObject.UserData.mainPath + "CentroMecanizado/GetById/" + maquinaActual.id.ToString();
                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri(@URL),
                    Method = HttpMethod.Get
                };

                var httpResponseMessage = await GlobalObject.BypassSendAsync(request);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var jsonMaquina = Auxiliares.Webservices.getTempJson(await httpResponseMessage.Content.ReadAsStringAsync());

                    // Every "null" in the JSON text becomes -1 before deserializing, so missing
                    // values arrive as -1 instead of null.
                    jsonMaquina = jsonMaquina.Replace("null", "-1");

                    maquinaActualValores = JsonConvert.DeserializeObject<HmiData>(jsonMaquina);
                }

                // The axis data uses a POST whose JSON body is a DatosTiempoRealEjesRequest built
                // from the machine id.
                var URL_DatosTiempoRealEjes = GlobalObject.UserData.mainPath + "Hmi/Get_DatosTiempoReal_ejes_det";

                var Content_DatosTiempoRealEjes = new StringContent(
                   JsonConvert.SerializeObject(new DatosTiempoRealEjesRequest(maquinaActual.id)));


                // StringContent defaults to text/plain, so the content type is set explicitly to
                // JSON.
                Content_DatosTiempoRealEjes.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response_timpo_real_ejes = await GlobalObject.BypassPostAsync(@URL_DatosTiempoRealEjes, Content_DatosTiempoRealEjes);

                if (response_timpo_real_ejes.IsSuccessStatusCode)
                {
                    var jsonEjes = Auxiliares.Webservices.getTempJson(await response_timpo_real_ejes.Content.ReadAsStringAsync());

                    jsonEjes = jsonEjes.Replace("null", "-1");

                    datosEjesTiempoReal = JsonConvert.DeserializeObject<ObservableCollection<DatosTiempoRealEjesItem>>(jsonEjes);
                }

                // Counter history for this machine and its current operation. The first entry
                // feeds every counter label.
                ObservableCollection<HistoricoContador> historicoContadores = await _operacionesService.Get_Info_Contador(maquinaActual.id.ToString(), maquinaActual.idOperacion.ToString());

                // Counters are shown only when history rows exist and the machine has a history
                // operation (idHistoricoOperaciones > 0). The two branches below cover the cases
                // where one of these conditions fails.
                if (historicoContadores.Count > 0 && maquinaActual.idHistoricoOperaciones > 0)
                {
                    // App setting that chooses the layout. When true, the white labels show totals
                    // against the target, for example a manual total of 12 with cantidad 50 gives
                    // "12/50". The grey labels are then cleared.
                    if (Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["ensennarCantidadesTotales"]))
                    {
                        LabelContadorManualBlanco.Text = historicoContadores[0].contadorTotalOperacionManual.ToString() + "/" + maquinaActual.cantidad.ToString();
                        LabelContadorAutomaticoBlanco.Text = historicoContadores[0].contadorTotalOperacionAutomatico.ToString() + "/" + maquinaActual.cantidad.ToString();
                        LabelContadorAchatarradasBlanco.Text = historicoContadores[0].contadorManualAchatarradas.ToString();
                        LabelContadorManualGris.Text = "";
                        LabelContadorAutomaticoGris.Text = "";
                        LabelContadorAchatarradasGris.Text = "";
                    }
                    else
                    {
                        // Current counts go in the white labels and the totals go in parentheses
                        // in the grey ones, for example "(12/50)". The grey scrap label shows only
                        // its total, without a target.
                        LabelContadorManualBlanco.Text = historicoContadores[0].contadorManual.ToString();
                        LabelContadorAutomaticoBlanco.Text = historicoContadores[0].contadorAutomatico.ToString();
                        LabelContadorManualGris.Text = "(" + historicoContadores[0].contadorTotalOperacionManual.ToString() + "/" + maquinaActual.cantidad.ToString() + ")";
                        LabelContadorAchatarradasBlanco.Text = historicoContadores[0].contadorManualAchatarradas.ToString();
                        LabelContadorAutomaticoGris.Text = "(" + historicoContadores[0].contadorTotalOperacionAutomatico.ToString() + "/" + maquinaActual.cantidad.ToString() + ")";
                        LabelContadorAchatarradasGris.Text = "(" + historicoContadores[0].contadorTotalOperacionManualAchatarradas.ToString() + ")";
                    }                    
                }
                else if (maquinaActual.idHistoricoOperaciones <= 0)
                {
                    // With no history operation there is nothing to count, so all six labels are
                    // blanked.
                    LabelContadorManualBlanco.Text = "";
                    LabelContadorAutomaticoBlanco.Text = "";
                    LabelContadorAchatarradasBlanco.Text = "";
                    LabelContadorManualGris.Text = "";
                    LabelContadorAutomaticoGris.Text = "";
                    LabelContadorAchatarradasGris.Text = "";
                } else {
                    // A history operation exists but no counter rows came back, so every label
                    // shows zero.
                    LabelContadorManualBlanco.Text = "0";
                    LabelContadorAutomaticoBlanco.Text = "0";
                    LabelContadorAchatarradasBlanco.Text = "0";
                    LabelContadorManualGris.Text = "0";
                    LabelContadorAutomaticoGris.Text = "0";
                    LabelContadorAchatarradasGris.Text = "0";
                }

                // Process type 4 overrides whichever branch ran above: the white labels show
                // dashes and the grey ones are cleared.
                if (maquinaActual.idProcesos_Tipo == 4)
                {
                    LabelContadorManualBlanco.Text = "-";
                    LabelContadorAutomaticoBlanco.Text = "-";
                    LabelContadorAchatarradasBlanco.Text = "-";
                    LabelContadorManualGris.Text = "";
                    LabelContadorAutomaticoGris.Text = "";
                    LabelContadorAchatarradasGris.Text = "";
                }

                // Awaited last, so any exception it raises is handled by the catch blocks below.
                await cargar_TRealCursor();
            }
            catch (HttpRequestException f)
            {
                // A network failure shows the localized "no connection" message.
                await MostrarError(LangFile.SinConexion);
            }
            catch (TaskCanceledException f)
            {
                // A timed-out request shows the localized "timeout" message.
                await MostrarError(LangFile.TiempoEsperaAgotado);
            }
            catch (Exception le)
            {
                // Any other exception shows a generic error message.
                await MostrarError(LangFile.AlgunError);

            }
        }

        /// <summary>
        /// True while an error alert is on screen. It stops repeated timer ticks from stacking
        /// alerts.
        /// </summary>
        bool alertaErrorVisible;

        /// <summary>
        /// Returns at once if an alert is already showing. The flag is set before dispatching to
        /// the main thread and cleared in finally once the alert is dismissed. The returned task
        /// completes before the alert appears.
        /// </summary>
        private async Task MostrarError(string mensaje)
        {
            if (alertaErrorVisible)
                return;
            alertaErrorVisible = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, mensaje, LangFile.Aceptar);
                }
                finally
                {
                    alertaErrorVisible = false;
                }
            });
        }

        /// <summary>
        /// Points all six state donut charts at the same circuloEjecucionData of the stored
        /// machine.
        /// </summary>
        public async Task DibujarCampos()
        {
            DonutChartEje.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartPar.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartPre.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartMan.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartAlar.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartApa.ItemsSource = maquinaActual.circuloEjecucionData;
        }
        
        /// <summary>
        /// The parameter shadows the field, so the charts and frame visibility follow the machine
        /// passed in, not the one stored in maquinaActual. Each frame's IsVisible comes from the
        /// matching *ChartVisible flag.
        /// </summary>
        public void refrescarGraficoEstado(FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual)
        {
            DonutChartEje.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartPar.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartPre.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartMan.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartAlar.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartApa.ItemsSource = maquinaActual.circuloEjecucionData;
            EjeFrame.IsVisible = maquinaActual.ejecucionChartVisible;
            ParFrame.IsVisible = maquinaActual.paradaChartVisible;
            PreFrame.IsVisible = maquinaActual.preparacionChartVisible;
            ManFrame.IsVisible = maquinaActual.mantenimientoChartVisible;
            AlarFrame.IsVisible = maquinaActual.alarmaChartVisible;
            ApaFrame.IsVisible = maquinaActual.apagadoChartVisible;

        }

        public void Back(System.Object sender, System.EventArgs args)
        {
            // On iOS, a "volviendoAtras" message is sent before leaving the page.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }

            // Pops the top modal page from the application's main page, which ends both timers on
            // their next tick.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }

        //Abre el menu lateral
        void HamburgetBtnPressed()
        {
            // Opens the side drawer.
            Drawer.IsOpen = true;
        }

        void test_clicked(object sender, System.EventArgs e)
        {
            // Every drawer action closes the drawer before pushing its page.
            Drawer.IsOpen = false;
            // Opens CotasCalidad for this machine, with the navigation bar shown.
            var report = new CotasCalidad(maquinaActual);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(report, true);
            this.Navigation.PushModalAsync(report);
        }

        void Maquina_clicked(object sender, System.EventArgs e)
        {
            var maq = maquinaActual;



            Drawer.IsOpen = false;


            // Interface setting read from the app properties. Only "Write" can lead to the Maquina
            // page for operators.
            String Permiso = Xamarin.Forms.Application.Current.Properties["Interface"].ToString();
            // Position of the machine id in idMaquinasL, used to read the matching entry in
            // permisosMaquinasL. The two lists are read in step.
            int i = GlobalObject.UserData.idMaquinasL.IndexOf(maq.id);

            // User types "0" and "1" always open the Maquina page.
            if (GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1"))
            {
                    var report = new Maquina(maq);
                    NavigationPage.SetHasNavigationBar(report, false);
                    this.Navigation.PushModalAsync(report);

            }
            else
            {

                // Other users reach Maquina only with write access, an active clock-in on this
                // machine and the RealizadorYCodigos permission for it. Otherwise a new HMI page
                // for the same machine is pushed.
                if (Permiso.Equals("Write") && GlobalObject.ListaFichajes.activo(maq) && GlobalObject.UserData.permisosMaquinasL[i] == (int)TipoPermisoOperario.RealizadorYCodigos)
                {
                            var report = new Maquina(maq);
                            NavigationPage.SetHasNavigationBar(report, false);
                            this.Navigation.PushModalAsync(report);
                        
                    
                }
                else
                {
                    var report = new HMI(maq);

                    NavigationPage.SetHasNavigationBar(report, false);

                    this.Navigation.PushModalAsync(report);

                }
            }
        }

        void Ajustes_Clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            // Opens the settings page without a navigation bar.
            var report = new Ajustes();
            NavigationPage.SetHasNavigationBar(report, false);
            this.Navigation.PushModalAsync(report);
        }


        void LecturaEscritura_Clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            // Opens the ReadWrite page without a navigation bar.
            var report = new ReadWrite();
            NavigationPage.SetHasNavigationBar(report, false);
            this.Navigation.PushModalAsync(report);

        }

        void MaquinasActivas_clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            // Opens the active machines list with the navigation bar shown.
            var report = new MaquinasActivas();
            NavigationPage.SetHasNavigationBar(report, true);
            this.Navigation.PushModalAsync(report);

        }

        void Manuales_clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;

            // Manuales takes a DatosMaquina built from the current machine rather than the machine
            // itself.
            var manual = new Manuales(new DatosMaquina(maquinaActual));

            NavigationPage.SetHasNavigationBar(manual, false);

            this.Navigation.PushModalAsync(manual);
        }

        void Alarmas_clicked(object sender, System.EventArgs e)
        {

            Drawer.IsOpen = false;
            // Opens the alarms page for the current machine.
            var alarmas = new Alarmas(maquinaActual);

            NavigationPage.SetHasNavigationBar(alarmas, false);
            this.Navigation.PushModalAsync(alarmas);
        }
        void HProcesos_clicked(System.Object sender, System.EventArgs e)
        {

            Drawer.IsOpen = false;
            // Opens the process history page for the current machine.
            var hProcesos = new HistoricoProcesos(maquinaActual);

            NavigationPage.SetHasNavigationBar(hProcesos, false);
            this.Navigation.PushModalAsync(hProcesos);
        }

        void Notas_clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            // Opens the notes page for the current machine.
            var notasPag = new Notas(maquinaActual);

            NavigationPage.SetHasNavigationBar(notasPag, false);
            this.Navigation.PushModalAsync(notasPag);
        }

        void Turnos_clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            // Opens Turnos with both constructor flags false and the navigation bar shown.
            var turnos = new Turnos(false, false);

            NavigationPage.SetHasNavigationBar(turnos, true);
            this.Navigation.PushModalAsync(turnos);

        }

        void CerrarSesion_Clicked(object sender, System.EventArgs e)
        {
            // Logout is handed to the handler on GlobalObject.Maquinas, forwarding the same sender
            // and arguments.
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        void Mantenimiento_clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            // Opens the maintenance page for the current machine.
            var manual = new Mantenimientos(maquinaActual);

            NavigationPage.SetHasNavigationBar(manual, false);

            this.Navigation.PushModalAsync(manual);
        }

    }
}
