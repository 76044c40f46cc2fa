/*
 * Shows a machine's production history in a Telerik data grid and serves as a drawer-menu hub that
 * opens the other pages for that same machine. The machine-aware constructor registers the page in
 * GlobalObject.Cotas, stores the machine, starts the asynchronous download and binds the grid to
 * the page's ObservableCollection, so rows appear whenever the download fills it.
 * AbrirCotasCalidad2 takes one history row and opens a detail page for it. FinalizarOperacion
 * posts the end of a machine's assignment and, on an Unauthorized reply, repeats itself after a
 * successful token refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using MaquinaModel = FendaFen.Portable.Models.MaquinaModel;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.PdfViewer;
using ZXing;
using ZXing.Net.Mobile.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Common;
using Nito.AsyncEx;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CotasCalidad : ContentPage
	{
        /// <summary>
        /// The grid is bound to this instance once; loadHistoricoProduccion empties and refills it
        /// in place instead of replacing it, so the binding keeps seeing updates.
        /// </summary>
        public ObservableCollection<historicoProduccion> historicoProduccion = new ObservableCollection<historicoProduccion>();
		/// <summary>
		/// Set only by the machine-aware constructor; every drawer handler and the history request
		/// read it.
		/// </summary>
		MaquinaModel.MaquinaModel.MaquinaData maquinaActual;

        /// <summary>
        /// Only builds the XAML: no machine is stored, nothing is registered or downloaded and the
        /// grid gets no ItemsSource.
        /// </summary>
        public CotasCalidad ()
		{
			InitializeComponent ();
		}

		public CotasCalidad(MaquinaModel.MaquinaModel.MaquinaData maquina)
		{
			InitializeComponent();
            // Registration comes before the load so other code can reach this instance while the
            // download is still running.
            GlobalObject.Cotas = this;

            maquinaActual = maquina;

            // Not awaited (async void), so the constructor continues immediately; binding the grid
            // afterwards is fine because the collection raises change events as rows arrive.
            loadHistoricoProduccion();

            var fichar = new TapGestureRecognizer();
            fichar.Tapped += HamburgetBtnPressed;
            ImageHolder.GestureRecognizers.Add(fichar);

            gridHistoricoProduccion.ItemsSource = this.historicoProduccion;
        }

        /// <summary>
        /// Errors after the first await are caught here and turned into alerts; callers have no
        /// task to await, so they cannot know when loading ends.
        /// </summary>
        public async void loadHistoricoProduccion()
        {
            try
            {
                // A failure to add the grid command is only logged, so the history request still
                // runs.
                this.gridHistoricoProduccion.Commands.Add(new FiltroDataGridCotas());
            }
            catch(Exception e )
            {
                Console.WriteLine(e.Message);
            }

            // For a machine id 7 and IdDb 2, the path ends in
            // "XamarinApp/GetHistoricoProduccion/7/2" appended to mainPath.
            var reqUri = (GlobalObject.UserData.mainPath + "XamarinApp/GetHistoricoProduccion/" + maquinaActual.id.ToString() + "/" + GlobalObject.UserData.IdDb.ToString());
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, reqUri);
            HttpResponseMessage response;
            try
            {
                response = await GlobalObject.BypassSendAsync(requestMessage);

                // A non-success status leaves the existing rows untouched and shows no alert.
                if (response.IsSuccessStatusCode)
                {
                    // The raw body passes through Webservices.getTempJson before deserialization;
                    // the result must match historicoProduccionList.
                    String json = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    historicoProduccionList dataList = JsonConvert.DeserializeObject<historicoProduccionList>(json);

                    // Removing from the last index down keeps the remaining indexes stable while
                    // the grid is notified of each removal.
                    for (var i = this.historicoProduccion.Count - 1; i >= 0; i--)
                        this.historicoProduccion.RemoveAt(i);

                    // Rows are copied one by one so each Add raises its own notification; a null
                    // list here throws into the generic catch after the old rows are already
                    // cleared.
                    for (int i = 0; i < dataList.data.Count; i++)
                    {
                        this.historicoProduccion.Add(dataList.data[i]);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // Catch order matters: connection failures, then timeouts (TaskCanceledException),
                // then anything else, each with its own message shown on the application's main
                // page.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// The drawer is closed before the modal push so it is not left open on return; the push is
        /// not awaited.
        /// </summary>
        public void AbrirCotasCalidad2(historicoProduccion selectedItem)
        {
            Drawer.IsOpen = false;
            CotasCalidad2 cotas2 = new CotasCalidad2(maquinaActual, selectedItem);
            NavigationPage.SetHasNavigationBar(cotas2, true);
            Navigation.PushModalAsync(cotas2);
        }

        /// <summary>
        /// Pops the modal stack on the main thread, so this only returns correctly when the page
        /// was pushed modally.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(async () => {
                await Navigation.PopModalAsync().ConfigureAwait(true);
            });
        }

        /// <summary>
        /// Wired in the constructor to taps on ImageHolder.
        /// </summary>
        private void HamburgetBtnPressed(object sender, EventArgs e) // Function for the Hamburguer button
        {
            this.Drawer.IsOpen = true;
        }

        /// <summary>
        /// Pushes a fresh page for the same machine, which registers itself in GlobalObject.Cotas
        /// and downloads the history again.
        /// </summary>
        void test_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            CotasCalidad page = new CotasCalidad(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, true);
            Navigation.PushAsync(page);
        }

        void Maquina_clicked(object sender, EventArgs e)
        {
            var maquina = maquinaActual;
            var id = maquina.id;

            Drawer.IsOpen = false;
            // Application.Current.Properties must contain "Interface", otherwise the dictionary
            // indexer throws KeyNotFoundException.
            var type = Xamarin.Forms.Application.Current.Properties["Interface"].ToString();

            // idMaquinasL and permisosMaquinasL are read as parallel lists: the position of the
            // machine id selects its permission.
            int index = GlobalObject.UserData.idMaquinasL.IndexOf(maquina.id);

            // User types "0" and "1" always get the Maquina page modally; other users get it only
            // with a "Write" interface, an active clock-in on this machine and RealizadorYCodigos
            // permission, and otherwise the HMI page on the normal stack. The && short-circuits,
            // so the permission list is read only when the earlier checks pass.
            if (GlobalObject.UserData.Usuarios_TiposId.Equals("0") ||
                GlobalObject.UserData.Usuarios_TiposId.Equals("1"))
            {
                var page = new Maquina(maquina);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushModalAsync(page);
            }
            else if (type.Equals("Write") &&
                GlobalObject.ListaFichajes.activo(maquina) &&
                GlobalObject.UserData.permisosMaquinasL[index] == (int)TipoPermisoOperario.RealizadorYCodigos)
            {
                var page = new Maquina(maquina);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushModalAsync(page);
            }
            else
            {
                var page = new HMI(maquina);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushAsync(page);
            }
        }

        void Ajustes_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Ajustes page = new Ajustes();
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }

        void LecturaEscritura_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            ReadWrite page = new ReadWrite();
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }

        void MaquinasActivas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            MaquinasActivas page = new MaquinasActivas();
            NavigationPage.SetHasNavigationBar(page, true);
            Navigation.PushAsync(page);
        }

        void Manuales_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            // Manuales expects a DatosMaquina, so one is built from the current machine.
            DatosMaquina maqmin = new DatosMaquina(maquinaActual);

            Manuales page = new Manuales(maqmin);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }

        void Alarmas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Alarmas page = new Alarmas(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }
        
        void HProcesos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            HistoricoProcesos page = new HistoricoProcesos(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }

        void Notas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Notas page = new Notas(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }

        void Turnos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Turnos page = new Turnos(false, false);
            NavigationPage.SetHasNavigationBar(page, true);
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// Logout is delegated to the page held in GlobalObject.Maquinas, which must be set when
        /// this is tapped.
        /// </summary>
        void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        void Mantenimiento_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Mantenimientos page = new Mantenimientos(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }

        void FueraTaller_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            FueraTaller page = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// Persists Application.Properties; async void, so callers cannot wait for the write.
        /// </summary>
        private async void save()
        {
            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Ends the current assignment of maq. Offline machines post to
        /// XamarinApp/finalizarAsignacionOffline; others post to Perdidas/finalizarAsignacion. On
        /// success the page is popped from the normal navigation stack. Network errors become the
        /// same alerts as in loadHistoricoProduccion.
        /// </summary>
        public async void FinalizarOperacion(MaquinaModel.MaquinaModel.MaquinaData maq)
        {
            var qrVal = false;

            try
            {
                if (maq.puestoOffline) // Máquina antigua offline
                {
                    var url = (GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline");

                    string piezasReal = maq.idProceso.ToString();
                    // The offline body is OFRequestClass built from the operation and the process
                    // id, serialized as JSON.
                    var content = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(maq.Operacion.ToString(), piezasReal)));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    var response2 = await GlobalObject.BypassPostAsync(url, content);

                    if (response2.IsSuccessStatusCode)
                    {
                        // The offline post is cleared locally only after the server accepted the
                        // request, before the page is popped.
                        GlobalObject.MaquinaOffline.limpiarPuesto();

                        Device.BeginInvokeOnMainThread(async () => {
                            await Navigation.PopAsync().ConfigureAwait(true);
                        });
                    }
                    else if (response2.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // Only an "Unauthorized" reason phrase with a successful RefreshAccess
                        // leads to a retry, which reruns this whole method with the same machine
                        // inside AsyncContext.Run; any other failure status ends silently.
                        AsyncContext.Run(() => FinalizarOperacion(maq));
                    }
                }
                else
                {
                    if (qrVal) // Asignación online
                    {
                        string cantidadParcial = await this.DisplayPromptAsync(LangFile.PiezasRealizadas, LangFile.PreguntaPiezasRealizadas, "OK", "Cancel", keyboard: Keyboard.Numeric, initialValue: "0");

                        int cantidadPiezasRealizadas = -1;

                        if (cantidadParcial != null)
                            int.TryParse(cantidadParcial, out cantidadPiezasRealizadas);

                        if (cantidadPiezasRealizadas >= 0)
                        {
                            var url = (GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion");

                            string maqui = maq.idProceso.ToString();
                            string piezasReal = cantidadPiezasRealizadas.ToString();
                            var content = new StringContent(JsonConvert.SerializeObject(new OFRequestClass(maqui, piezasReal)));
                            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                            var response2 = await GlobalObject.BypassPostAsync(url, content);

                            if (response2.IsSuccessStatusCode)
                            {
                                Device.BeginInvokeOnMainThread(async () => {
                                    await Navigation.PopAsync().ConfigureAwait(true);
                                });
                            }
                            else if (response2.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                            {
                                AsyncContext.Run(() => FinalizarOperacion(maq));
                            }
                        }
                    }
                    else // Maquina antigua online
                    {
                        var url = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";

                        // The online body carries only the process id, wrapped in idMaquinaClass.
                        var content = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(maq.idProceso.ToString())));
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                        var response2 = await GlobalObject.BypassPostAsync(url, content);

                        if (response2.IsSuccessStatusCode)
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                await Navigation.PopAsync().ConfigureAwait(true);
                            });
                        }
                        else if (response2.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            // Same retry rule as the offline branch: rerun only after
                            // RefreshAccess reports success.
                            AsyncContext.Run(() => FinalizarOperacion(maq));
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Opens the losses page modally for the current machine, but only while
        /// GlobalObject.estoyEnBonos is false; otherwise the event does nothing.
        /// </summary>
        private void AbrirPerdidas(object sender, EventArgs e)
        {
            if (!GlobalObject.estoyEnBonos)
            {
                Perdidas page = new Perdidas(new DatosMaquina(maquinaActual), false, false, false, false);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushModalAsync(page);
            }
        }
    }
}
