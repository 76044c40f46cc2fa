/*
 * Shows one machine's executed processes for a single day in a grid, lets the user pick another
 * day from a calendar, and serves as a hub whose side drawer opens other machine pages. The
 * constructor registers the page in GlobalObject, binds an observable collection to the grid and
 * starts loading today's list. CargarHProcesos posts the user id, machine id and day, then
 * replaces the collection's contents with the returned items. Calendar selection sends the chosen
 * day back into CargarHProcesos. FinalizarOperacion posts the end of the machine's assignment and
 * closes the top modal page on success, and every request turns exceptions into localized alerts.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.PerdidasModel;
using Nito.AsyncEx;
using Plugin.LocalNotifications;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Forms.Internals;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HistoricoProcesos : ContentPage
	{
        /// <summary>
        /// Holds the whole deserialized response from the last successful load; the grid reads only
        /// its data items, copied into listaHProcesosItemsSource.
        /// </summary>
        listadProcesos listaEjecutados;
        /// <summary>
        /// Set once as the grid's ItemsSource and then only mutated in place, so the grid follows
        /// each Remove and Add through collection-change notifications.
        /// </summary>
        ObservableCollection<ItemProceso> listaHProcesosItemsSource;
        /// <summary>
        /// Supplies the machine id for every history request and is passed to each drawer page; the
        /// parameterless constructor leaves it unset.
        /// </summary>
        private MaquinaModel.MaquinaData maquinaActual;
        /// <summary>
        /// Starts at default(DateTime), so the first calendar pick always differs from it and
        /// triggers a load.
        /// </summary>
        private DateTime DiaSeleccionado;
        DateTime hoy = DateTime.Now;

		/// <summary>
		/// Builds only the XAML layout: no machine is stored, the grid gets no items source and
		/// nothing is loaded.
		/// </summary>
		public HistoricoProcesos()
		{
			InitializeComponent ();
		}

		public HistoricoProcesos (MaquinaModel.MaquinaData maquinaActual)
		{
			InitializeComponent ();
            // Assigns a fresh RadCalendar object to the calendario field after InitializeComponent
            // has run.
            calendario = new RadCalendar();
            hoy = DateTime.Now;
            // Makes this instance reachable through GlobalObject; a later page built with this
            // constructor replaces the reference.
            GlobalObject.HistoricoProcesos = this;
            listaHProcesosItemsSource = new ObservableCollection<ItemProceso>();
            // The binding is made before the load starts, so items added when the response arrives
            // show up without rebinding.
            gridPerdidas.ItemsSource = listaHProcesosItemsSource;
            this.maquinaActual = maquinaActual;
            // Not awaited (async void), so the constructor returns and the page can appear before
            // the day's data arrives.
            CargarHProcesos(hoy);

            // Tapping ImageHolder opens the side drawer through HamburgetBtnPressed.
            var HamburgetBtnTap = new TapGestureRecognizer();
            HamburgetBtnTap.Tapped += HamburgetBtnPressed;

            ImageHolder.GestureRecognizers.Add(HamburgetBtnTap);

        }

        /// <summary>
        /// Fire-and-forget loader for one day's history; callers cannot await it, and exceptions
        /// are caught here and shown as alerts rather than propagated.
        /// </summary>
        public async void CargarHProcesos(DateTime dia)
        {
            string url = GlobalObject.UserData.mainPath + "Perdidas/getHistoricoProcesos/";

            // Builds day/month/year with no zero padding, e.g. day 5 of month 3 gives "5/3/"
            // followed by the four-digit year.
            string dt = dia.Day.ToString() + "/" + dia.Month.ToString() + "/" + dia.Year.ToString();
            PerdidasRequestClass request = new PerdidasRequestClass(
                GlobalObject.UserData.Id,
                this.maquinaActual.id,
                dt
            );

            var content = new StringContent(JsonConvert.SerializeObject(request));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            
            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    // Webservices.getTempJson turns the raw response body into the JSON text that
                    // is deserialized below.
                    string result = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    // Replaces every occurrence of the text "null" anywhere in the JSON, so null
                    // fields deserialize as -1 instead of null.
                    result = result.Replace("null", "-1");

                    listaEjecutados = JsonConvert.DeserializeObject<listadProcesos>(result);

                    // Empties the bound collection item by item from the end, so each RemoveAt
                    // leaves the remaining indices unchanged.
                    for (int i = listaHProcesosItemsSource.Count - 1; i >= 0; i--)
                    {
                        listaHProcesosItemsSource.RemoveAt(i);
                    }
                    
                    // Copies the items in server order; an empty data list leaves the grid empty.
                    for(int i = 0; i < listaEjecutados.data.Count; i++)
                    {
                        listaHProcesosItemsSource.Add(listaEjecutados.data[i]);
                    }
                    
                }
                else
                {
                    // On an "Unauthorized" reason phrase, access is refreshed and the same day is
                    // requested again only when RefreshAccess returns true; any other failure
                    // status is left without a message.
                    if (response.ReasonPhrase.Equals("Unauthorized"))
                    {
                        if(GlobalObject.GestionUsuarios.RefreshAccess()) { CargarHProcesos(dia); }
                    }
                }
            }
            catch (HttpRequestException exc)
            {
                // HttpRequestException is reported as no connection, TaskCanceledException as a
                // timeout and any other exception as a generic error, each in a dialog on the main
                // page.
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException exc)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception exc)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

		public void AbrirCalendario(System.Object sender, System.EventArgs e)
		{
            // Only reveals the calendar frame; it is hidden again in seleccionarDia once a
            // different day is chosen.
            CalendarFrame.IsVisible = true;
		}

		public void seleccionarDia(System.Object sender, EventArgs e)
		{
			// Expects sender to be a RadCalendar that has a selected date; SelectedDate.Value is
			// read without a null check.
			RadCalendar c = (sender as RadCalendar);
			DateTime data = c.SelectedDate.Value;

			// Times are dropped on both sides, so choosing the day already shown leaves the
			// calendar open and sends no request.
			if (data.Date != DiaSeleccionado)
			{
				DiaSeleccionado = data.Date;
                CalendarFrame.IsVisible = false;
                CargarHProcesos(data);
			}
		}

        public void Back(object sender, EventArgs args)
        {
           
            // Closes the top modal page of the application's main page without awaiting it.
            Application.Current.MainPage.Navigation.PopModalAsync();

        }

        private void HamburgetBtnPressed(object sender, EventArgs e)
        {
            Drawer.IsOpen = true;
        }

        /// <summary>
        /// Unlike the other drawer entries, this one pushes CotasCalidad onto the navigation stack
        /// instead of showing it modally, with the navigation bar visible.
        /// </summary>
        private void test_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            CotasCalidad cc = new CotasCalidad(maquinaActual);
            NavigationPage.SetHasNavigationBar(cc, true);
            Navigation.PushAsync(cc);
        }

        private void Maquina_clicked(object sender, EventArgs e)
        {
            var maq = maquinaActual;
            var id = maquinaActual.id;
            Drawer.IsOpen = false;

            // Reads the stored "Interface" property, which is compared to "Write" below.
            String type = Application.Current.Properties["Interface"].ToString();


            // The permission for this machine sits in permisosMaquinasL at the same index as its
            // id in idMaquinasL.
            int indexInArray = GlobalObject.UserData.idMaquinasL.IndexOf(maq.id);

            // User types "0" and "1" always get the Maquina page; because && short-circuits, the
            // permission index is read only when the interface is "Write" and
            // ListaFichajes.activo(maq) is true.
            if (GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1"))
            {
                Maquina m = new Maquina(maq);
                NavigationPage.SetHasNavigationBar(m, false);
                Navigation.PushModalAsync(m);
            }
            else if(type.Equals("Write") && GlobalObject.ListaFichajes.activo(maq) && GlobalObject.UserData.permisosMaquinasL[indexInArray] == (int)TipoPermisoOperario.RealizadorYCodigos)
            {
                    Maquina m = new Maquina(maq);
                    NavigationPage.SetHasNavigationBar(m, false);
                    Navigation.PushModalAsync(m);
            }
            else
            {
                    HMI m = new HMI(maq);
                    NavigationPage.SetHasNavigationBar(m, false);
                    Navigation.PushModalAsync(m);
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
            ReadWrite lec = new ReadWrite();
            NavigationPage.SetHasNavigationBar(lec, false);
            Navigation.PushModalAsync(lec);
        }

        private void MaquinasActivas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            MaquinasActivas ma = new MaquinasActivas();
            NavigationPage.SetHasNavigationBar(ma, true);
            Navigation.PushModalAsync(ma);
        }

        private void Manuales_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Manuales ma = new Manuales(new DatosMaquina(maquinaActual));
            NavigationPage.SetHasNavigationBar(ma, false);
            Navigation.PushModalAsync(ma);
        }

        private void Alarmas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Alarmas sl = new Alarmas(maquinaActual);
            NavigationPage.SetHasNavigationBar(sl, false);
            Navigation.PushModalAsync(sl);
        }

        /// <summary>
        /// Opens a new instance of this same page for the same machine, which also makes the new
        /// instance the one held in GlobalObject.HistoricoProcesos.
        /// </summary>
        private void HProcesos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            HistoricoProcesos histP = new HistoricoProcesos(maquinaActual);
            NavigationPage.SetHasNavigationBar(histP, false);
            Navigation.PushModalAsync(histP);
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
            Turnos turnos = new Turnos(false, false);
            NavigationPage.SetHasNavigationBar(turnos, true);
            Navigation.PushModalAsync(turnos);
        }

        private void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            // Delegates to the handler on the page held in GlobalObject.Maquinas, passing the same
            // sender and arguments.
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        private void Mantenimiento_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            Mantenimientos mant = new Mantenimientos(maquinaActual);
            NavigationPage.SetHasNavigationBar(mant, false);
            Navigation.PushModalAsync(mant);
        }

        private void FueraTaller_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            FueraTaller ft = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(ft, false);
            Navigation.PushModalAsync(ft);
        }

        async void save()
        {
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Ends the machine's current assignment on the server and closes the top modal page only
        /// after a successful response.
        /// </summary>
        public async void FinalizarOperacion(MaquinaModel.MaquinaData maq)
        {
            bool terminado = false;

            try
            {
                // Offline posts go to a separate endpoint, send Operacion together with idProceso,
                // and have their own exception handlers.
                if (maq.puestoOffline)
                {
                    string url = GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline";

                    string operacion = maq.idProceso.ToString();

                    OFRequestClass requestClass = new OFRequestClass(maq.Operacion.ToString(), operacion);

                    try
                    {
                        var content = new StringContent(JsonConvert.SerializeObject(requestClass));
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);
                        if (response.IsSuccessStatusCode)
                        {
                            // Clears the offline post through GlobalObject.MaquinaOffline before
                            // the modal page is closed.
                            GlobalObject.MaquinaOffline.limpiarPuesto();
                            Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                        else
                        {
                            // As in CargarHProcesos, an "Unauthorized" reason phrase leads to one
                            // RefreshAccess call and, if it returns true, a full retry with the
                            // same machine.
                            if (response.ReasonPhrase.Equals("Unauthorized"))
                            {
                                if (GlobalObject.GestionUsuarios.RefreshAccess())
                                {
                                    FinalizarOperacion(maq);
                                }
                            }
                        }
                    }
                    catch (HttpRequestException exc)
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                    }
                    catch (TaskCanceledException exc)
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado
                            , "", LangFile.Aceptar);
                    }
                    catch (Exception exc)
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                    }
                }
                else
                {
                    if (terminado)
                    {
                        string result = await DisplayPromptAsync(LangFile.PiezasRealizadas, 
                            LangFile.PreguntaPiezasRealizadas, "OK", "Cancel", null, -1, Keyboard.Numeric, "0");
                        int piezas = -1;

                        if (result != null)
                        {
                            int.TryParse(result, out piezas);
                        }

                        if (piezas >= 0)
                        {
                            string url = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";

                            string operacion = maq.idProceso.ToString();
                            string piezasFinales = piezas.ToString();

                            OFRequestClass requestClass = new OFRequestClass(operacion, piezasFinales);

                            try
                            {
                                var content = new StringContent(JsonConvert.SerializeObject(requestClass));

                                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);
                                if (response.IsSuccessStatusCode)
                                {
                                    Application.Current.MainPage.Navigation.PopModalAsync();
                                }
                                else
                                {
                                    if (response.ReasonPhrase.Equals("Unauthorized"))
                                    {
                                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                                        {
                                            FinalizarOperacion(maq);
                                        }
                                    }
                                }
                            }
                            catch (HttpRequestException exc)
                            {
                                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion
                                    , "", LangFile.Aceptar);
                            }
                            catch (TaskCanceledException exc)
                            {
                                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado
                                    , "",  LangFile.Aceptar);
                            }
                            catch (Exception exc)
                            {
                                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "",  LangFile.Aceptar);
                            }
                        }
                    }
                    else
                    {

                        // This path sends only idProceso, wrapped in idMaquinaClass, to
                        // finalizarAsignacion.
                        string url = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";

                        idMaquinaClass requestClass = new idMaquinaClass((maq.idProceso.ToString()));


                        var content = new StringContent(JsonConvert.SerializeObject(requestClass));
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        // Exceptions from this request are handled by the outer catch blocks,
                        // which show the same three alerts.
                        HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);
                        if (response.IsSuccessStatusCode)
                        {
                            Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                        else
                        {
                            if (response.ReasonPhrase.Equals("Unauthorized"))
                            {
                                if (GlobalObject.GestionUsuarios.RefreshAccess())
                                {
                                    FinalizarOperacion(maq);
                                }
                            }
                        }
                    }
                }

            }
            catch (HttpRequestException exc)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException exc)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado
                        ,"", LangFile.Aceptar);
            }
            catch (Exception exc)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        private void AbrirPerdidas(System.Object sender, System.EventArgs e)
        {
            // While GlobalObject.estoyEnBonos is true, the handler returns without opening
            // anything.
            if (GlobalObject.estoyEnBonos)
            {
                return;
            }
            else
            {
                // Opens the losses page for the current machine with all four flags set to false.
                Perdidas p = new Perdidas(new DatosMaquina(maquinaActual), false, false, false,false);
                NavigationPage.SetHasNavigationBar(p, false);
                Navigation.PushModalAsync(p);
            }
        }
    }
}
