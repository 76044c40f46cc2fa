/*
 * Shows a machine's current notes in a Telerik data grid and serves as a hub for moving to that
 * machine's other pages through a side drawer. The constructor that takes a machine registers the
 * page in GlobalObject, stores the machine, and runs obtenerNotas. obtenerNotas posts the machine
 * id as JSON, patches and deserializes the reply, binds it to the grid, then resets the grid's
 * commands to one filter. Drawer handlers close the drawer and open the next page for the same
 * machine, mostly as modals. FinalizarOperacion posts the end of an assignment and pops the top
 * modal on success.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Auxiliares;
using Newtonsoft.Json;
using FendaFen.Portable.Models;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Models.MaquinaModel;
using Nito.AsyncEx;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notas : ContentPage
    {
        /// <summary>
        /// Last list returned by the server; its data collection is what the grid displays.
        /// </summary>
        public listaNotasMaquinas NotasList;
        /// <summary>
        /// Set only by the machine constructor; with the parameterless constructor it stays null,
        /// yet the drawer handlers and FinalizarOperacion's callers pass it on or dereference it.
        /// </summary>
        private FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual;
        public Notas()
        {
            InitializeComponent();
            // Every new Notas page overwrites this global, so it refers to the most recently built
            // instance.
            GlobalObject.Notas = this;
        }

        public Notas(FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual)
        {
            InitializeComponent();
            GlobalObject.Notas = this;
            this.maquinaActual = maquinaActual;
            // obtenerNotas is async void, so the lambda is an Action; AsyncContext.Run pumps its
            // own context until the method's awaited work ends, so the grid is filled before the
            // constructor goes on.
            AsyncContext.Run(() => obtenerNotas(maquinaActual.id));


            // The tap recognizer on ImageHolder is the only shown way the drawer is opened.
            var onHamburgerTap = new TapGestureRecognizer();
            onHamburgerTap.Tapped += HamburgetBtnPressed;
            ImageHolder.GestureRecognizers.Add(onHamburgerTap);
        }

        /// <summary>
        /// Loads the notes for machine id, binds them to gridNotas, then replaces the grid's
        /// commands; an Unauthorized reply triggers a token refresh and a fresh call instead.
        /// </summary>
        public async void obtenerNotas(int id)
        {
            var apiEndPoint = GlobalObject.UserData.mainPath + "Hmi/Get_NotasActualesMaquinaXamarin";
            // The request body is an idMaquinaClass holding the id as a string, e.g. id 7 is sent
            // as "7".
            var request = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(id.ToString())));
            request.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(apiEndPoint, request);

            if (response.IsSuccessStatusCode)
            {
                // The raw body goes through Webservices.getTempJson before it is parsed.
                string result = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                // Every occurrence of the text null becomes -1, including any inside quoted
                // values, so {"valor":null} is parsed as {"valor":-1}.
                result = result.Replace("null", "-1");
                NotasList = JsonConvert.DeserializeObject<listaNotasMaquinas>(result);
                gridNotas.ItemsSource = NotasList.data;
            }
            else
            {
                // When RefreshAccess succeeds the method calls itself without awaiting and returns
                // at once, so the command reset below runs only in the repeated call; any other
                // failure leaves the grid as it was and still resets the commands.
                if ((response.ReasonPhrase.Equals("Unauthorized")) && (GlobalObject.GestionUsuarios.RefreshAccess()))
                {
                    obtenerNotas(id);
                    return;
                }
            }

            try
            {
                // Removing from the last index down keeps the remaining indexes valid; repeated
                // loads therefore end with a single FiltroDataGrid instead of stacking filters.
                for (int i = (gridNotas.Commands.Count - 1); i >= 0; i--)
                    gridNotas.Commands.RemoveAt(i);
                gridNotas.Commands.Add(new FiltroDataGrid());
            }
            catch(Exception e)
            {
                // A failure while swapping commands is only written to the console and the page
                // stays usable.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Opens CrearNota for a new note on the current machine as a modal page.
        /// </summary>
        private void Crear_Nota_button_Clicked(object sender, EventArgs e)
        {
            var login = new CrearNota(maquinaActual);
            NavigationPage.SetHasNavigationBar(login, true);
            Navigation.PushModalAsync(login);
        }

        /// <summary>
        /// Public so the grid's row logic can pass the chosen item; opens the same CrearNota page
        /// seeded with that note.
        /// </summary>
        public void Editar_Nota_Clicked(itemNotasMaquinas notaSeleccionada)
        {
            var login = new CrearNota(notaSeleccionada,maquinaActual);
            NavigationPage.SetHasNavigationBar(login, true);
            Navigation.PushModalAsync(login);
        }

        public void Back(object sender, EventArgs args)
        {
            // Pops the top modal from the application's main page navigation, not from this page's
            // own Navigation.
            App.Current.MainPage.Navigation.PopModalAsync();
        }

        private void HamburgetBtnPressed(object sender, EventArgs e)
        {
            Drawer.IsOpen = true;
        }

        /// <summary>
        /// Unlike the other drawer entries this uses PushAsync, which needs the page to sit inside
        /// a NavigationPage.
        /// </summary>
        private void test_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new CotasCalidad(maquinaActual);
            NavigationPage.SetHasNavigationBar(activaPage, true);
            Navigation.PushAsync(activaPage);
        }

        private void Maquina_clicked(object sender, EventArgs e)
        {
            // posId indexes permisosMaquinasL in parallel with idMaquinasL; if the machine id is
            // missing it is -1, and indexing with it fails once that condition is reached, which
            // short-circuiting delays until the interface and sign-in checks both pass.
            int posId = GlobalObject.UserData.idMaquinasL.IndexOf(maquinaActual.id);
            Drawer.IsOpen = false;
            // Reading the Interface property throws if that key was never stored in
            // Application.Current.Properties.
            string interfaz = Application.Current.Properties["Interface"].ToString();

            // User types "0" and "1" always get the Maquina page, whatever the interface mode or
            // permissions.
            if (GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1"))
            {
                var maquinaPage = new Maquina(maquinaActual);
                NavigationPage.SetHasNavigationBar(maquinaPage, false);
                Navigation.PushModalAsync(maquinaPage);
            }
            else if (interfaz.Equals("Write") && GlobalObject.ListaFichajes.activo(maquinaActual) && GlobalObject.UserData.permisosMaquinasL[posId] == (int)TipoPermisoOperario.RealizadorYCodigos)
            {
                // Other users reach Maquina only in Write mode, with an active sign-in on this
                // machine and the RealizadorYCodigos permission for it.
                var maquinaPage = new Maquina(maquinaActual);
                NavigationPage.SetHasNavigationBar(maquinaPage, false);
                Navigation.PushModalAsync(maquinaPage);
            }
            else
            {
                // Every remaining case opens the HMI page instead.
                var maquinaPage = new HMI(maquinaActual);
                NavigationPage.SetHasNavigationBar(maquinaPage, false);
                Navigation.PushModalAsync(maquinaPage);
            }
        }

        private void Ajustes_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new Ajustes();
            NavigationPage.SetHasNavigationBar(activaPage, false);
            Navigation.PushModalAsync(activaPage);
        }

        private void LecturaEscritura_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new ReadWrite();
            NavigationPage.SetHasNavigationBar(activaPage, false);
            Navigation.PushModalAsync(activaPage);
        }

        private void MaquinasActivas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new MaquinasActivas();
            NavigationPage.SetHasNavigationBar(activaPage, true);
            Navigation.PushModalAsync(activaPage);
        }

        private void Manuales_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new Manuales(new DatosMaquina(maquinaActual));
            NavigationPage.SetHasNavigationBar(activaPage, false);
            Navigation.PushModalAsync(activaPage);
        }

        private void Alarmas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new Alarmas(maquinaActual);
            NavigationPage.SetHasNavigationBar(activaPage, false);
            Navigation.PushModalAsync(activaPage);
        }

        private void HProcesos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new HistoricoProcesos(maquinaActual);
            NavigationPage.SetHasNavigationBar(activaPage, false);
            Navigation.PushModalAsync(activaPage);
        }
        private void Notas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            // A new Notas page on top re-registers GlobalObject.Notas and fetches the notes again
            // for the same machine.
            var activaPage = new Notas(maquinaActual);
            NavigationPage.SetHasNavigationBar(activaPage, false);
            Navigation.PushModalAsync(activaPage);
        }

        private void Turnos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            // Turnos is not given the current machine.
            var activaPage = new Turnos(false, false);
            NavigationPage.SetHasNavigationBar(activaPage, true);
            Navigation.PushModalAsync(activaPage);
        }

        private void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            // Sign-out is delegated to the Maquinas page stored in GlobalObject, which must be set
            // for this to work.
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        private void Mantenimiento_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new Mantenimientos(maquinaActual);
            NavigationPage.SetHasNavigationBar(activaPage, false);
            Navigation.PushModalAsync(activaPage);
        }

        private void FueraTaller_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var activaPage = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(activaPage, false);
            Navigation.PushModalAsync(activaPage);
        }

        /// <summary>
        /// async void, so a caller cannot await or observe a failure of SavePropertiesAsync.
        /// </summary>
        private async void save()
        {
            await App.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Ends the assignment for maq, through the offline endpoint when the post is offline and
        /// through Perdidas/finalizarAsignacion otherwise, popping the top modal on success.
        /// </summary>
        public async void FinalizarOperacion(FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maq)
        {
            bool condPiezas = false;
            if (maq.puestoOffline)
            {
                string apiEndPoint = GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline";
                String idRequest = maq.idProceso.ToString();
                // The offline request packs the operation and process id into an OFRequestClass,
                // both as strings.
                var request = new StringContent(JsonConvert.SerializeObject(new OFRequestClass((maq.Operacion).ToString(), idRequest)));
                request.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response1 = await GlobalObject.BypassPostAsync(apiEndPoint, request);

                if (response1.IsSuccessStatusCode)
                {
                    // Local offline post state is cleared before the modal is popped.
                    GlobalObject.MaquinaOffline.limpiarPuesto();
                    App.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    // After a successful refresh the whole method is rerun through
                    // AsyncContext.Run, which blocks the calling thread until the retry finishes.
                    if ((response1.ReasonPhrase.Equals("Unauthorized")) && (GlobalObject.GestionUsuarios.RefreshAccess()))
                        AsyncContext.Run(() => FinalizarOperacion(maq));
                }
            }
            else
            {
                if (condPiezas)
                {
                    String idProceso = maq.idProceso.ToString();
                    string input = await DisplayPromptAsync(LangFile.PiezasRealizadas, LangFile.PreguntaPiezasRealizadas, "OK", "Cancel", null, -1, Keyboard.Numeric, "0");
                    int pzasConseguidas = -1;
                    if (input != null)
                    {
                        int.TryParse(input, out pzasConseguidas);
                    }
                    if (pzasConseguidas >= 0)
                    {
                        var apiEndPoint = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                        string idProcesoString = maq.idProceso.ToString();
                        string pzasConseguidasString = pzasConseguidas.ToString();
                        var request = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(idProcesoString, pzasConseguidasString)));
                        request.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        var response1 = await GlobalObject.BypassPostAsync(apiEndPoint, request);

                        if (response1.IsSuccessStatusCode)
                        {
                            App.Current.MainPage.Navigation.PopModalAsync();
                        }
                        else
                        {
                            if ((response1.ReasonPhrase.Equals("Unauthorized")) && (GlobalObject.GestionUsuarios.RefreshAccess()))
                                AsyncContext.Run(() => FinalizarOperacion(maq));
                        }
                    }
                }
                else
                {
                    var apiEndPoint = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                    // The online request reuses idMaquinaClass to carry the process id, not a
                    // machine id.
                    var request = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(maq.idProceso.ToString())));
                    request.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response1 = await GlobalObject.BypassPostAsync(apiEndPoint, request);

                    if (response1.IsSuccessStatusCode)
                    {
                        App.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        if ((response1.ReasonPhrase.Equals("Unauthorized")) && (GlobalObject.GestionUsuarios.RefreshAccess()))
                            AsyncContext.Run(() => FinalizarOperacion(maq));
                    }
                }
            }
            
        }

        private void AbrirPerdidas(object sender, EventArgs e)
        {
            // While the global estoyEnBonos flag is set, tapping does nothing.
            if (!GlobalObject.estoyEnBonos)
            {
                // Perdidas receives a DatosMaquina built from the current machine and all four
                // flags set to false.
                Perdidas perdidasPage = new Perdidas(new DatosMaquina(maquinaActual), false, false, false, false);
                NavigationPage.SetHasNavigationBar(perdidasPage, false);
                Navigation.PushModalAsync(perdidasPage);
            }
        }
    }
}
