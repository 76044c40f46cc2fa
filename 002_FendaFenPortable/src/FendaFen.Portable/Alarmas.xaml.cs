/*
 * Shows the alarm history of one machine and serves as a hub to the other machine screens through
 * a side drawer. The constructor that takes a machine fetches the history from the web service,
 * cleans the JSON and binds its data list to the list view. A tap on the header image opens the
 * drawer. The drawer handlers close it and push a new modal page, mostly built from the stored
 * machine, and pick the machine screen by user type and permissions. Other methods finish a
 * machine operation through one of three POST endpoints, or clear the session and go back to
 * login, retrying after a successful token refresh on an Unauthorized reply.
 */
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Label = Xamarin.Forms.Label;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Alarmas : ContentPage
    {
        /// <summary>
        /// Deserialized alarm history; its data list is the list view's item source. It stays null
        /// until a fetch succeeds.
        /// </summary>
        AlarmasListClass alarmasMaquina;
        /// <summary>
        /// Machine this page was opened for, passed on to most of the pages the drawer opens.
        /// </summary>
        MaquinaModel.MaquinaData maquinaActual;

        /// <summary>
        /// Builds only the XAML. It loads no alarms, attaches no tap handler to the header image
        /// and leaves the machine unset.
        /// </summary>
        public Alarmas()
        {
            InitializeComponent();
        }

        public Alarmas(MaquinaModel.MaquinaData maquinaActual)
        {
            InitializeComponent();
            this.maquinaActual = maquinaActual;

            // obtenerAlarmas is async void, so it runs inside a Nito AsyncContext, which waits for
            // its pending continuations. The constructor therefore blocks until the list is filled
            // or the error alert has been handled.
            AsyncContext.Run(() => obtenerAlarmas(maquinaActual.id));
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += HamburgetBtnPressed;
            ImageHolder.GestureRecognizers.Add(tapGestureRecognizer);
            // Operator label shows the first name and first surname of the logged-in user.
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
        }

        /// <summary>
        /// Gets the machine's alarm history by id, turns it into AlarmasListClass and binds it.
        /// Failures are reported through alerts on the application's main page rather than thrown
        /// to the caller.
        /// </summary>
        private async void obtenerAlarmas(int id)
        {
            string endpoint = GlobalObject.UserData.mainPath + "Maquinas/historicoAlarmas/" + id.ToString();
            var historicoWS = new HttpRequestMessage(HttpMethod.Get, endpoint);
            try
            {
                var response = await GlobalObject.BypassSendAsync(historicoWS);
                if (response.IsSuccessStatusCode)
                {
                    var historico = await response.Content.ReadAsStringAsync();
                    // Webservices.getTempJson reshapes the raw body before parsing; its output is
                    // what the null replacement and deserialization work on.
                    historico = Webservices.getTempJson(historico);
                    // Every occurrence of the text "null" becomes -1, including JSON null
                    // literals. A payload such as {"codigo":null} is parsed as codigo = -1.
                    historico = historico.Replace("null", "-1");
                    alarmasMaquina = JsonConvert.DeserializeObject<AlarmasListClass>(historico);
                    AlarmaslistView.ItemsSource = alarmasMaquina.data;
                }
                else
                {
                    // Only a reply whose reason phrase is exactly "Unauthorized" triggers a token
                    // refresh. If RefreshAccess returns false, or the failure is any other status,
                    // the method ends without a message.
                    if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // Calls the method again after the refresh. The call is not awaited, so
                        // this attempt returns before the retry ends.
                        obtenerAlarmas(id);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // HttpRequestException is treated as having no connection.
                await Application.Current.MainPage.DisplayAlert(
                    LangFile.Error,
                    LangFile.SinConexion,
                    "",
                    LangFile.Aceptar);
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException is treated as the request timing out.
                await Application.Current.MainPage.DisplayAlert(
                    LangFile.Error,
                    LangFile.TiempoEsperaAgotado,
                    "",
                    LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                // Any other exception, including a deserialization error, gets the generic error
                // message.
                await Application.Current.MainPage.DisplayAlert(
                    LangFile.Error,
                    LangFile.AlgunError,
                    "",
                    LangFile.Aceptar);
            }
        }

        public void Back(object sender, EventArgs args)
        {
            // Pops from the application's main page navigation stack, not from this page's
            // Navigation, which the drawer handlers push onto.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private void HamburgetBtnPressed(object sender, EventArgs e)
        {
            Drawer.IsOpen = true;
        }

        /// <summary>
        /// Unlike the other drawer items, this one uses PushAsync instead of a modal push and keeps
        /// the navigation bar visible.
        /// </summary>
        private void test_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;

            var cotasCalidadMenuPage = new CotasCalidad(maquinaActual);
            NavigationPage.SetHasNavigationBar(cotasCalidadMenuPage, true);
            Navigation.PushAsync(cotasCalidadMenuPage);
        }

        private void Maquina_clicked(object sender, EventArgs e)
        {
            // The local copy shadows the field; all the checks below use it.
            MaquinaModel.MaquinaData maquinaActual = this.maquinaActual;
            Drawer.IsOpen = false;
            // The stored "Interface" property holds the read/write mode; only "Write" can lead to
            // the editable machine page for operators.
            string estado = Application.Current.Properties["Interface"].ToString();
            // The machine's position in the user's machine id list is used to index the parallel
            // permissions list. Because of short-circuit evaluation, that index is read only when
            // the mode is Write and the clock-in is active.
            var i = GlobalObject.UserData.idMaquinasL.IndexOf(maquinaActual.id);
            // User types "0" and "1" always get the full Maquina page, whatever the mode or
            // permissions.
            if (GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1"))
            {
                var maquinaPage = new Maquina(maquinaActual);
                NavigationPage.SetHasNavigationBar(maquinaPage, false);
                Navigation.PushModalAsync(maquinaPage);
            }
            else if (estado.Equals("Write") && GlobalObject.ListaFichajes.activo(maquinaActual) && GlobalObject.UserData.permisosMaquinasL[i] == (int)TipoPermisoOperario.RealizadorYCodigos)
            {
                var maquinaPage = new Maquina(maquinaActual);
                NavigationPage.SetHasNavigationBar(maquinaPage, false);
                Navigation.PushModalAsync(maquinaPage);
            }
            else
            {
                // All other users, for example an operator in read mode or one without
                // RealizadorYCodigos permission on this machine, get the HMI view.
                var maquinaPage = new HMI(maquinaActual);
                NavigationPage.SetHasNavigationBar(maquinaPage, false);
                Navigation.PushModalAsync(maquinaPage);
            }
        }

        private void Ajustes_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var AjustesPage = new Ajustes();
            NavigationPage.SetHasNavigationBar(AjustesPage, false);
            Navigation.PushModalAsync(AjustesPage);
        }

        private void LecturaEscritura_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var LecturaEscrituraPage = new ReadWrite();
            NavigationPage.SetHasNavigationBar(LecturaEscrituraPage, false);
            Navigation.PushModalAsync(LecturaEscrituraPage);
        }

        private void MaquinasActivas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var maquinasPage = new MaquinasActivas();
            NavigationPage.SetHasNavigationBar(maquinasPage, true);
            Navigation.PushModalAsync(maquinasPage);
        }

        private void Manuales_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;

            var manualesPage = new Manuales(new DatosMaquina(maquinaActual));
            NavigationPage.SetHasNavigationBar(manualesPage, false);
            Navigation.PushModalAsync(manualesPage);
        }

        private void Alarmas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;

            // Opens another instance of this same page on top, which fetches the history again.
            var alarmasPage = new Alarmas(maquinaActual);
            NavigationPage.SetHasNavigationBar(alarmasPage, false);
            Navigation.PushModalAsync(alarmasPage);
        }

        private void HProcesos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;

            var hprocesosPage = new HistoricoProcesos(maquinaActual);
            NavigationPage.SetHasNavigationBar(hprocesosPage, false);
            Navigation.PushModalAsync(hprocesosPage);
        }

        private void Notas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;

            var notasPage = new Notas(maquinaActual);
            NavigationPage.SetHasNavigationBar(notasPage, false);
            Navigation.PushModalAsync(notasPage);
        }

        private void Turnos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var turnoPage = new Turnos(false, false);
            NavigationPage.SetHasNavigationBar(turnoPage, true);
            Navigation.PushModalAsync(turnoPage);
        }

        private void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            // Logout is handled by the Maquinas page's own handler.
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        private void Mantenimiento_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var mantenimientosPage = new Mantenimientos(maquinaActual);
            NavigationPage.SetHasNavigationBar(mantenimientosPage, false);
            Navigation.PushModalAsync(mantenimientosPage);
        }

        private void FueraTaller_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var fueraTallerPage = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(fueraTallerPage, false);
            Navigation.PushModalAsync(fueraTallerPage);
        }

        /// <summary>
        /// Saves Application.Current.Properties without waiting; the caller gets control back at
        /// once.
        /// </summary>
        private async void save()
        {
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Clears all in-memory users, marks no user active and forgets the saved email. Properties
        /// are saved before the main page is replaced by a fresh login NavigationPage, which drops
        /// the current modal stack.
        /// </summary>
        private async void CerrarSesionTotal()
        {
            GlobalObject.GestionUsuarios.userList = new List<UserData>();
            GlobalObject.GestionUsuarios.usuarioActivo = -1;
            if (Application.Current.Properties.ContainsKey("email"))
                Application.Current.Properties.Remove("email");

            await Application.Current.SavePropertiesAsync();

            var loginPage = new Login(false, "");
            NavigationPage.SetHasNavigationBar(loginPage, false);
            Application.Current.MainPage = new NavigationPage(loginPage);

        }



        /// <summary>
        /// Ends the machine's current assignment by posting to one of three endpoints, chosen first
        /// by whether the post is offline. A success pops the top modal page.
        /// </summary>
        public async void FinalizarOperacion(MaquinaModel.MaquinaData maq)
        {
            Boolean perdida = false;
            if (maq.puestoOffline) //es offline
            {
                String url = GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline";
                var id = maq.idProceso.ToString();
                // The offline request carries the operation as its first value and the process id
                // as its second.
                var asig = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(maq.Operacion.ToString(), id)));
                asig.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await GlobalObject.BypassPostAsync(url, asig);
                if (response.IsSuccessStatusCode)
                {
                    // The local offline post state is cleared only after the server confirms.
                    GlobalObject.MaquinaOffline.limpiarPuesto();
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // Runs the whole method again after the token refresh, including the
                        // branch choice, then returns so this call does nothing more.
                        AsyncContext.Run(() => FinalizarOperacion(maq));
                        return;
                    }
                }
            }
            else if (perdida) //tiene Perdidas
            {
                // Asks for the number of finished pieces with a numeric keyboard and "0" as the
                // initial value. Cancel returns null.
                string label = await DisplayPromptAsync(LangFile.PiezasRealizadas, LangFile.PreguntaPiezasRealizadas, "OK", "Cancel", null, -1, Keyboard.Numeric, "0");
                int output = -1;
                if (label != null)
                {
                    // If parsing fails, TryParse sets output to 0, so text like "abc" is sent as 0
                    // pieces. A cancel keeps -1 and nothing is sent.
                    int.TryParse(label, out output);
                }
                if (output >= 0)
                {
                    String url = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                    var id = maq.idProceso.ToString();
                    var numpzs = output.ToString();
                    // Here the process id comes first and the piece count second, for example
                    // ("57", "12") for 12 pieces on process 57.
                    var final = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(id, numpzs)));
                    final.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var response = await GlobalObject.BypassPostAsync(url, final);

                    if (response.IsSuccessStatusCode)
                    {
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            AsyncContext.Run(() => FinalizarOperacion(maq));
                            return;
                        }
                    }
                }
            }
            else //no tiene Perdidas
            {
                String url = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                // Without a piece count, only the process id is sent, wrapped in idMaquinaClass.
                var final = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(maq.idProceso.ToString())));
                final.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await GlobalObject.BypassPostAsync(url, final);
                if (response.IsSuccessStatusCode)
                {
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        AsyncContext.Run(() => FinalizarOperacion(maq));
                        return;
                    }
                }
            }
        }

        private void AbrirPerdidas(object sender, EventArgs e)
        {
            // Losses are opened only when the bonus screen flag is not set; otherwise the tap does
            // nothing.
            if (!GlobalObject.estoyEnBonos)
            {
                var homePage = new Perdidas(new DatosMaquina(maquinaActual), false, false, false, false);
                NavigationPage.SetHasNavigationBar(homePage, false);
                Navigation.PushModalAsync(homePage);
            }

        }
    }
}
