/*
 * Shows, for one machine, a grid of rows fetched from the server, and lets the user post the
 * selected rows to one of two server endpoints. The machine-taking constructor stores the machine
 * and starts the load. The load fills oFsFuera, whose data collection is the grid source, and
 * keeps a separate full list in oFsFueraTodas. aplicarFiltro rebuilds the visible collection from
 * that full list using two toggles, and DarSalida and DarEntrada read the seleccionado flags of
 * the visible rows. A drawer menu opens other pages for the same machine, and FinalizarOperacion
 * posts the end of the machine's process to one of two endpoints.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using FendaFen.Portable.Models;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.MaquinaModel;


namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FueraTaller : ContentPage
    {
        /// <summary>
        /// Machine whose id goes into every request here and which is handed to the pages opened
        /// from the drawer; only the machine-taking constructor sets it.
        /// </summary>
        MaquinaModel.MaquinaData maquinaActual;
        /// <summary>
        /// List bound to the grid; aplicarFiltro empties and refills its data collection in place,
        /// and DarSalida and DarEntrada take the selected rows from it.
        /// </summary>
        ListaOFsFueraTaller oFsFuera;
        /// <summary>
        /// Full list of loaded rows that aplicarFiltro draws from; its data is a new collection, so
        /// clearing the visible collection does not empty it.
        /// </summary>
        ListaOFsFueraTaller oFsFueraTodas;

        /// <summary>
        /// Builds only the XAML controls: no machine is stored and nothing is loaded, so the
        /// handlers that read oFsFuera or maquinaActual have nothing to work on.
        /// </summary>
        public FueraTaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registers this page in GlobalObject.FueraTaller, stores the machine, starts the load and
        /// wires the hamburger image to open the drawer.
        /// </summary>
        public FueraTaller(MaquinaModel.MaquinaData maquinaActual)
        {
            InitializeComponent();
            GlobalObject.FueraTaller = this;

            // Has to come before cargarOfsFueraTaller, which reads maquinaActual.id to build its
            // request.
            this.maquinaActual = maquinaActual;
            // Async void and not awaited, so the constructor returns and the page shows before the
            // grid is filled.
            cargarOfsFueraTaller();
            var hambTap = new TapGestureRecognizer();
            hambTap.Tapped += HamburgetBtnPressed;
            ImageHolder.GestureRecognizers.Add(hambTap);
        }

        /// <summary>
        /// Posts the machine id as JSON to cargarOFsFueraTaller under mainPath, runs the reply body
        /// through Webservices.getTempJson and deserializes the result. When the reason phrase is
        /// "Unauthorized" and RefreshAccess returns true, it calls itself again with the refreshed
        /// access; when refresh fails, nothing is shown.
        /// </summary>
        public async void cargarOfsFueraTaller()
        {
            string dt = GlobalObject.UserData.mainPath + "XamarinApp/cargarOFsFueraTaller";
            var content = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(maquinaActual.id.ToString())));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage respuesta = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, dt) { Content = content });
            if (respuesta.IsSuccessStatusCode)
            {
                try
                {
                    var content2 = await respuesta.Content.ReadAsStringAsync();
                    content2 = Webservices.getTempJson(content2);
                    oFsFuera = JsonConvert.DeserializeObject<ListaOFsFueraTaller>(content2);

                    // Clears every row's seleccionado flag, so no row starts out selected whatever
                    // the server sent.
                    for (int i = 0; i < oFsFuera.data.Count; i++)
                    {
                        oFsFuera.data[i].seleccionado = false;
                    }

                    // Snapshot taken after the reset, so rows restored by the filter also start
                    // unselected.
                    oFsFueraTodas = new ListaOFsFueraTaller(new System.Collections.ObjectModel.ObservableCollection<OFsFueraTallerClass>(oFsFuera.data));

                    // aplicarFiltro edits this same collection in place and never reassigns
                    // ItemsSource.
                    gridFueraTaller.ItemsSource = oFsFuera.data;
                }
                catch (HttpRequestException)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException) 
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception e)
                {
                    DisplayAlert(LangFile.Error, e.Message, LangFile.Aceptar);
                }
            }
            else if (respuesta.ReasonPhrase.Equals("Unauthorized"))
            {
                // Each retry is a fresh call that sends the request again; retries go on for as
                // long as RefreshAccess keeps returning true and the server keeps answering
                // "Unauthorized".
                if (GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    cargarOfsFueraTaller();
                }
            }
        }

        /// <summary>
        /// Collects the selected visible rows into three parallel comma lists and posts them, with
        /// the machine id, to DarSalidaTaller. Only rows in oFsFuera.data are read, so a row hidden
        /// by the filter is not sent even if it was ticked. A non-success reply other than
        /// "Unauthorized" shows ErrorRespuesta.
        /// </summary>
        public async void DarSalida(object sender, EventArgs args)
        {
            // Each value is appended with a leading comma: two selected rows with planificado 7
            // and 9 give ",7,9". With nothing selected all three strings stay empty and the
            // request is still sent.
            string opIds = "";
            string Operacionids = "";
            string recurso = "";
            for (int i = 0; i < oFsFuera.data.Count; i++)
            {
                if (oFsFuera.data[i].seleccionado)
                {
                    // The three lists grow in the same loop, so the nth entry of each belongs to
                    // the same row.
                    opIds = opIds + "," + oFsFuera.data[i].planificado.ToString();
                    Operacionids = Operacionids + "," + oFsFuera.data[i].idOperacion.ToString();
                    recurso = recurso + "," + oFsFuera.data[i].idHPFuera.ToString();
                }
            }

            string dt = GlobalObject.UserData.mainPath + "XamarinApp/DarSalidaTaller";
            // Argument order is planificado list, idOperacion list, machine id, idHPFuera list.
            var content = new StringContent(JsonConvert.SerializeObject(new FueraTallerOFRequestClass(opIds, Operacionids, maquinaActual.id.ToString(), recurso)));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var request = new HttpRequestMessage(HttpMethod.Post, dt);
            request.Content = content;

            try
            {
                HttpResponseMessage respuesta = await GlobalObject.BypassSendAsync(request);
                if (respuesta.IsSuccessStatusCode)
                {
                    var content2 = await respuesta.Content.ReadAsStringAsync();
                    content2 = Webservices.getTempJson(content2);
                }
                else if (respuesta.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // The retry rebuilds the lists from the selection as it stands at the time
                        // of the retry.
                        DarSalida(sender, args);
                    }
                }
                else
                {
                    await DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta, LangFile.Aceptar);
                }
            }
            catch (HttpRequestException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception) 
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Same selection, payload and error handling as DarSalida, posted to DarEntradaTaller
        /// instead.
        /// </summary>
        public async void DarEntrada(object sender, EventArgs args)
        {
            string opIds = "";
            string Operacionids = "";
            string recurso = "";
            for (int i = 0; i < oFsFuera.data.Count; i++)
            {
                if (oFsFuera.data[i].seleccionado)
                {
                    opIds = opIds + "," + oFsFuera.data[i].planificado.ToString();
                    Operacionids = Operacionids + "," + oFsFuera.data[i].idOperacion.ToString();
                    recurso = recurso + "," + oFsFuera.data[i].idHPFuera.ToString();
                }
            }

            string dt = GlobalObject.UserData.mainPath + "XamarinApp/DarEntradaTaller";
            var content = new StringContent(JsonConvert.SerializeObject(new FueraTallerOFRequestClass(opIds, Operacionids, maquinaActual.id.ToString(), recurso)));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var request = new HttpRequestMessage(HttpMethod.Post, dt);
            request.Content = content;

            try
            {
                HttpResponseMessage respuesta = await GlobalObject.BypassSendAsync(request);
                if (respuesta.IsSuccessStatusCode)
                {
                    var content2 = await respuesta.Content.ReadAsStringAsync();
                    content2 = Webservices.getTempJson(content2);
                }
                else if (respuesta.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        DarEntrada(sender, args);
                    }
                }
                else
                {
                    await DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta, LangFile.Aceptar);
                }
            }
            catch (HttpRequestException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Rebuilds the visible rows from oFsFueraTodas using the two toggles and the year of
        /// fechaSalida. Both on: every row. Only ToggleFuera: rows with a year above 1950. Only
        /// ToggleSinSalida: rows with a year of 1950 or below. Both off: the grid stays empty. For
        /// example, a row whose fechaSalida year is 1 goes only into the ToggleSinSalida view.
        /// </summary>
        public void aplicarFiltro(object sender, EventArgs args)
        {
            // Removing from the last index down keeps each index valid, because no item before it
            // shifts.
            for (int i = oFsFuera.data.Count -1; i >= 0; i--)
            {
                oFsFuera.data.RemoveAt(i);
            }

            // Rows are re-added in the order of oFsFueraTodas, so the original order is kept
            // whatever rows were shown before.
            if (ToggleFuera.IsToggled && ToggleSinSalida.IsToggled)
            {
                for (int i = 0; i < oFsFueraTodas.data.Count; i++)
                {
                    oFsFuera.data.Add(oFsFueraTodas.data[i]);
                }
            }
            else if (ToggleFuera.IsToggled && !ToggleSinSalida.IsToggled)
            {
                for (int i = 0; i < oFsFueraTodas.data.Count; i++)
                {
                    if (oFsFueraTodas.data[i].fechaSalida.Year > 1950)
                    {
                        oFsFuera.data.Add(oFsFueraTodas.data[i]);
                    }
                }
            }
            else if (!ToggleFuera.IsToggled && ToggleSinSalida.IsToggled)
            {
                for (int i = 0; i < oFsFueraTodas.data.Count; i++)
                {
                    if (oFsFueraTodas.data[i].fechaSalida.Year <= 1950)
                    {
                        oFsFuera.data.Add(oFsFueraTodas.data[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Pops the top modal page from the application's main page navigation.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        #region Menu
        /// <summary>
        /// Opens the side drawer whose items are the handlers below; each of them closes it before
        /// navigating.
        /// </summary>
        private void HamburgetBtnPressed(object sender, EventArgs e)
        {
            Drawer.IsOpen = true;
        }

        /// <summary>
        /// Opens CotasCalidad with PushAsync, so it goes on the navigation stack with a bar instead
        /// of being shown modally like the other menu pages.
        /// </summary>
        private void test_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;

            CotasCalidad cotasCalidad = new CotasCalidad(maquinaActual);
            NavigationPage.SetHasNavigationBar(cotasCalidad, true);
            Navigation.PushAsync(cotasCalidad);
        }

        /// <summary>
        /// User types "0" and "1" always get the Maquina page. Other users get it only when the
        /// stored "Interface" property is "Write", ListaFichajes reports the machine active and the
        /// permission in permisosMaquinasL for this machine is RealizadorYCodigos. Everyone else
        /// gets the HMI page.
        /// </summary>
        private void Maquina_clicked(object sender, EventArgs e)
        {
            var maquina = maquinaActual;
            var maquinaId = maquina.id;
            Drawer.IsOpen = false;
            string interfazAct = Application.Current.Properties["Interface"].ToString();
            // idMaquinasL and permisosMaquinasL are read as parallel lists, so the machine's
            // position in the first picks its permission in the second.
            int idx = GlobalObject.UserData.idMaquinasL.IndexOf(maquinaId);
            if ((GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1")))
            {
                Maquina maquinaPage = new Maquina(maquina);
                NavigationPage.SetHasNavigationBar(maquinaPage, false);
                Navigation.PushModalAsync(maquinaPage);
            }
            else if (interfazAct.Equals("Write") && GlobalObject.ListaFichajes.activo(maquina) && GlobalObject.UserData.permisosMaquinasL[idx] == (int)TipoPermisoOperario.RealizadorYCodigos)
            {
                Maquina maquinaPage = new Maquina(maquina);
                NavigationPage.SetHasNavigationBar(maquinaPage, false);
                Navigation.PushModalAsync(maquinaPage);
            }
            else
            {
                HMI hmi = new HMI(maquina);
                NavigationPage.SetHasNavigationBar(hmi, false);
                Navigation.PushModalAsync(hmi);
            }
        }

        private void Ajustes_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Ajustes ajustes = new Ajustes();
            NavigationPage.SetHasNavigationBar(ajustes, false);
            Navigation.PushModalAsync(ajustes);
        }

        private void LecturaEscritura_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            ReadWrite readWrite = new ReadWrite();
            NavigationPage.SetHasNavigationBar(readWrite, false);
            Navigation.PushModalAsync(readWrite);
        }

        private void MaquinasActivas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            MaquinasActivas maquinasActivas = new MaquinasActivas();
            NavigationPage.SetHasNavigationBar(maquinasActivas, true);
            Navigation.PushModalAsync(maquinasActivas);
        }

        private void Manuales_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Manuales manuales = new Manuales(new DatosMaquina(maquinaActual));
            NavigationPage.SetHasNavigationBar(manuales, false);
            Navigation.PushModalAsync(manuales);
        }

        private void Alarmas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Alarmas alarmas = new Alarmas(maquinaActual);
            NavigationPage.SetHasNavigationBar(alarmas, false);
            Navigation.PushModalAsync(alarmas);
        }

        private void HProcesos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            HistoricoProcesos historicoProcesos = new HistoricoProcesos(maquinaActual);
            NavigationPage.SetHasNavigationBar(historicoProcesos, false);
            Navigation.PushModalAsync(historicoProcesos);
        }

        private void Notas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Notas notas = new Notas(maquinaActual);
            NavigationPage.SetHasNavigationBar(notas, false);
            Navigation.PushModalAsync(notas);
        }

        private void Turnos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            // Turnos is opened with both constructor flags false and with a navigation bar.
            Turnos turnos = new Turnos(false, false);
            NavigationPage.SetHasNavigationBar(turnos, true);
            Navigation.PushModalAsync(turnos);
        }

        /// <summary>
        /// Hands logout to the handler of the page held in GlobalObject.Maquinas; the drawer is not
        /// closed here.
        /// </summary>
        private void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        private void Mantenimiento_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Mantenimientos mantenimientos = new Mantenimientos(maquinaActual);
            NavigationPage.SetHasNavigationBar(mantenimientos, false);
            Navigation.PushModalAsync(mantenimientos);
        }

        /// <summary>
        /// Opens a new FueraTaller for the same machine on top of this one; its constructor
        /// replaces GlobalObject.FueraTaller with the new page.
        /// </summary>
        private void FueraTaller_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            FueraTaller fueraTaller = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(fueraTaller, false);
            Navigation.PushModalAsync(fueraTaller);
        }
        #endregion

        /// <summary>
        /// Persists Application.Current.Properties; being async void, a caller cannot wait for the
        /// save to finish.
        /// </summary>
        private async void save()
        {
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Ends the process of the given machine. An offline post sends Operacion and idProceso to
        /// finalizarAsignacionOffline, and otherwise idProceso alone goes to
        /// Perdidas/finalizarAsignacion. On success the top modal page is popped. On "Unauthorized"
        /// with a successful refresh, the whole method runs again for the same machine.
        /// </summary>
        public async void FinalizarOperacion(MaquinaModel.MaquinaData maq)
        {
            bool pedirPiezas = false;
            try
            {
                if (maq.puestoOffline)
                {
                    string dt = GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline";
                    string proc = maq.idProceso.ToString();
                    // The offline payload puts Operacion first and idProceso second in
                    // OFRequestClass.
                    var content = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(maq.Operacion.ToString(), proc)));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    HttpResponseMessage respuesta = await GlobalObject.BypassPostAsync(dt, content);
                    if (respuesta.IsSuccessStatusCode)
                    {
                        // The offline post is cleared through MaquinaOffline before the page is
                        // popped.
                        GlobalObject.MaquinaOffline.limpiarPuesto();
                        Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else if (respuesta.ReasonPhrase.Equals("Unauthorized"))
                    {
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            // AsyncContext.Run runs the retry in its own single-threaded context
                            // and blocks the calling thread until that nested call and its async
                            // work finish.
                            AsyncContext.Run(() => FinalizarOperacion(maq));
                        }
                    }
                }
                else if (pedirPiezas)
                {
                    string completed = await DisplayPromptAsync(LangFile.PiezasRealizadas, LangFile.PreguntaPiezasRealizadas, "OK", "Cancel", null, -1, Keyboard.Numeric, "0");

                    int piezas = -1;
                    if (completed != null)
                    {
                        int.TryParse(completed, out piezas);
                    }

                    if (piezas >= 0)
                    {
                        string dt = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                        string proc = maq.idProceso.ToString();
                        string piezasF = piezas.ToString();
                        var content = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(proc, piezasF)));
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                        HttpResponseMessage respuesta = await GlobalObject.BypassPostAsync(dt, content);
                        if (respuesta.IsSuccessStatusCode)
                        {
                            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                        else if (respuesta.ReasonPhrase.Equals("Unauthorized"))
                        {
                            if (GlobalObject.GestionUsuarios.RefreshAccess())
                            {
                                AsyncContext.Run(() => FinalizarOperacion(maq));
                            }
                        }
                    }
                }
                else
                {
                    string dt = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                    // idProceso is wrapped in idMaquinaClass, the same shape used to send a
                    // machine id in cargarOfsFueraTaller.
                    var content = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(maq.idProceso.ToString())));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");


                    HttpResponseMessage respuesta = await GlobalObject.BypassPostAsync(dt, content);
                    if (respuesta.IsSuccessStatusCode)
                    {
                        Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else if (respuesta.ReasonPhrase.Equals("Unauthorized"))
                    {
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            AsyncContext.Run(() => FinalizarOperacion(maq));
                        }
                    }
                }
            }
            catch (HttpRequestException)
            {
                // Only exceptions raised inside the try reach these handlers, which show a
                // connection, timeout or generic error on the application's main page.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        private void AbrirPerdidas(object sender, EventArgs e)
        {
        }
    }
}
