/*
 * Shows the machine list for the logged-in user and opens the right page for a tapped machine, and
 * also runs the side drawer's navigation and logout. MaquinasHomeViewModel is the binding context
 * and holds list state such as PosScroll and IsBusy. The page drives the view model's onAppearing
 * and onDisappearing calls from its own lifecycle. A tap goes through AbrirMaquina, which blocks
 * repeat taps with _bloqueoClick, into AbrirMaquina2. AbrirMaquina2 chooses among an offline page,
 * a generic Maquina page, an HMI page or a control panel built from the two type-keyed
 * dictionaries. Logout reads flags from Application.Current.Properties and then either hands
 * active clock-ins to the view model, shows CerrarSesionMaquinas, or calls CerrarSesionTotal,
 * which puts Login in place as the root page.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using static FendaFen.Portable.Models.Instalaciones.InstalacionesModel;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.ViewModels.Maquinas;
using Nito.AsyncEx;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Maquinas : ContentPage
    {
        /// <summary>
        /// Stops a second tap from opening another machine page. AbrirMaquina sets it to true
        /// before navigating, and only OnAppearing and OnAppearingIOS set it back to false, so taps
        /// work again once the list is shown anew.
        /// </summary>
        private bool _bloqueoClick;
        /// <summary>
        /// Bound as BindingContext in the constructor and created before any MessagingCenter
        /// handler that reads it is registered.
        /// </summary>
        public MaquinasHomeViewModel vm;

        /// <summary>
        /// Used only by AbrirMaquina2, to get the hours since the operator's last clock-in on a
        /// machine.
        /// </summary>
        public TurnosService _turnosService = new TurnosService();

        /// <summary>
        /// Assigns every maquina type to a function that instantiates its control panel.
        /// </summary>
        private readonly Dictionary<int, Func<MaquinaData, Page>> panelMaquinas = new Dictionary<int, Func<MaquinaData, Page>>() {
            { 1, maq => new Maquina(maq) },             //Control maquina izquierda
            { 2, maq => new Maquina(maq) },             //Control maquina derecha
            { 3, maq => new Maquina(maq) },             //Control maquina Gemela (No deberia utilizarse)
            { 4, maq => new Maquina(maq) },             //Control maquina puesto Individual
            { 5, maq => new HornosInduccion(maq) },     //Control Horno Inducción
            { 13, maq => new Instalaciones(maq) },       //Control Maquinas torre de enfriamiento
            { 14, maq => new InstalacionesSinProceso(maq)} //Control Maquinas torre de enfriamiento (No quiere proceso actual)
        };
        /// <summary>
        /// Assigns every maquina type to a function that instantiates its HMI panel.
        /// </summary>
        private readonly Dictionary<int, Func<MaquinaData, Page>> HmiMaquinas = new Dictionary<int, Func<MaquinaData, Page>>() {
            { 1, maq => new HMI(maq) },
            { 2, maq => new HMIExtrusoras(maq) },
            { 3, maq => new HMIImpresoras(maq) },
            { 4, maq => new HMIInyectoras(maq) },
            { 5, maq => new HMIHornos(maq) },
            { 13, maq => new HMIInstalaciones(new Instalacion { id = maq.id, nombre = maq.nombre }) },
            { 14, maq => new HMIInstalaciones(new Instalacion { id = maq.id, nombre = maq.nombre })}
        };

        /// <summary>
        /// procesarDatos is passed unchanged to MaquinasHomeViewModel.
        /// </summary>
        public Maquinas(bool procesarDatos = true)
        {
            // Registers this instance globally so other code can reach the page, for example to
            // call TareasEnEjecucionYParadas or OnAppearingIOS; each new Maquinas page replaces
            // the previous reference.
            Models.GlobalObject.Maquinas = this;
            InitializeComponent();

            // Replaces '+', '=' and '/' in the device id with '0', so an id such as "a+b/c=" is
            // shown as "a0b0c0".
            dispositivo.Text = CrossDeviceInfo.Current.Id.Replace('+', '0').Replace('=', '0').Replace('/', '0');

            lbl_empresa_menu.Text = Models.GlobalObject.UserData.NombreEmpresa;
            // The side menu and the header both show first name and first surname joined by one
            // space.
            lbl_operario_menu.Text = Models.GlobalObject.UserData.Nombre + " "
                 + Models.GlobalObject.UserData.Apellido1;
            NombreOperario.Text = Models.GlobalObject.UserData.Nombre
               + " " + Models.GlobalObject.UserData.Apellido1;
            lbl_version_menu.Text = LangFile.Version + ": " + GlobalObject.UserData.versionApp; //Versión barra lateral

            // The Maquinas and read/write buttons appear only when Usuarios_TiposId is "0" or "1",
            // the same pair that AbrirMaquina2 treats as supervisor.
            Maquinas_Menu_button.IsVisible = Models.GlobalObject.UserData.Usuarios_TiposId.Equals("0") || Models.GlobalObject.UserData.Usuarios_TiposId.Equals("1");
            LecturaEscritura_Menu_button.IsVisible = Models.GlobalObject.UserData.Usuarios_TiposId.Equals("0") || Models.GlobalObject.UserData.Usuarios_TiposId.Equals("1");
            // The quality history button appears only when permisoCalidadUser equals 2.
            Historico_calidad_Menu_button.IsVisible = Models.GlobalObject.UserData.permisoCalidadUser.Equals(2);
            vm = new MaquinasHomeViewModel(procesarDatos);
            BindingContext = vm;
            _bloqueoClick = false;
            // This subscription lasts for the page's lifetime, unlike the HMI redirect listener.
            // Each "recargarPosicion" message scrolls back to vm.PosScroll.
            MessagingCenter.Subscribe<MaquinasHomeViewModel>(this, "recargarPosicion", (sender2) =>
            {
                RecargarPosicion();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Coming back to the list after a machine page re-enables taps before the view model
            // reloads.
            _bloqueoClick = false;
            vm.onAppearing();

            // Listener de redirección directa a la HMI
            MessagingCenter.Subscribe<MaquinasHomeViewModel>(this, "redirigirDirectamenteHMI", (sender) =>
            {
                // The subscription is added on each appearance and removed in OnDisappearing, so
                // the redirect only fires while this page is shown.
                redirigirDirectamenteHMI();
            });
        }

        /// <summary>
        /// listaFichajes and indicesListaFichajes are parallel lists: entry i of the second is the
        /// position of item i of the first in GlobalObject.ListaFichajes.data, as
        /// CerrarSesion_Clicked builds them. As async void, callers continue without waiting for
        /// it.
        /// </summary>
        public async void TareasEnEjecucionYParadas(List<itemFichajeMaquinas> listaFichajes, List<int> indicesListaFichajes, bool Justificar_paradas_app, string nombre = "")
        {
            // The busy indicator stays on until the view model's task completes.
            vm.IsBusy = true;
            await vm.TareasEnEjecucionYParadas(listaFichajes, indicesListaFichajes, Justificar_paradas_app, nombre);
            vm.IsBusy = false;
        }
        private async void RecargarPosicion()
        {
            // Skipped on UWP. On other platforms the item at PosScroll is brought into view
            // without animation; -1 is the group index for an ungrouped list.
            if (!"UWP".Equals(Device.RuntimePlatform))
            {
                MaquinaslistView.ScrollTo(vm.PosScroll, -1, ScrollToPosition.MakeVisible, false);
            }
        }

        void OnCollectionViewScrolled(System.Object sender, ItemsViewScrolledEventArgs e)
        {
            // Saves the first visible index on every scroll, so RecargarPosicion can return to it
            // later.
            vm.PosScroll = e.FirstVisibleItemIndex;
        }

        private void AbrirMaquina(System.Object sender, System.EventArgs e)
        {
            // Ignores the tap while an earlier one is still being handled.
            if (_bloqueoClick) return;
            // Sends "dispose" before a machine page opens, as Calidad_clicked also does.
            MessagingCenter.Send(this, "dispose");
            _bloqueoClick = true;

            vm.IsBusy = true;
            // The tapped machine arrives as the tap parameter. redirigirDirectamenteHMI builds the
            // same TappedEventArgs itself, so both paths share this code.
            MaquinaData maq = ((MaquinaData)((TappedEventArgs)e).Parameter);
            AbrirMaquina2(maq);
        }
        /// <summary>
        /// Checks in order: offline post, unknown type, then the inactivity rule for choosing HMI,
        /// and finally the control panel. It does not read or set _bloqueoClick, so code that calls
        /// it directly gets no double-tap guard.
        /// </summary>
        public async void AbrirMaquina2(MaquinaData maq)
        {
            // An offline post always opens the offline selection page, whatever its machine type.
            if (maq.puestoOffline)
            {
                var maquinaOffline = new MaquinaOfflineSeleccionEnproceso(maq);
                NavigationPage.SetHasNavigationBar(maquinaOffline, false);
                OnDisappearingIOS();
                Navigation.PushModalAsync(maquinaOffline, false);
                vm.IsBusy = false;
                return;
            }
            else if (!panelMaquinas.Keys.Contains(maq.tipo_maquina) || !HmiMaquinas.Keys.Contains(maq.tipo_maquina))
            {
                Maquina maquina = new Maquina(maq);
                NavigationPage.SetHasNavigationBar(maquina, false);
                OnDisappearingIOS();
                Navigation.PushModalAsync(maquina, false);
                vm.IsBusy = false;
                return;
            }


            bool supervisor = Models.GlobalObject.UserData.Usuarios_TiposId.Equals("0")
                || Models.GlobalObject.UserData.Usuarios_TiposId.Equals("1");

            // idMaquinasL and permisosMaquinasL are parallel: the machine id's index in the first
            // gives its permission in the second.
            int posMaquina = Models.GlobalObject.UserData.idMaquinasL.IndexOf(maq.id);
            string interfaz = Application.Current.Properties["Interface"].ToString();
            // True only in the "Write" interface, with an active clock-in on this machine and
            // RealizadorYCodigos permission; any other mix counts as no shift started.
            var turnoIniciado = interfaz.Equals("Write")
                   && Models.GlobalObject.ListaFichajes.activo(maq)
                   && Models.GlobalObject.UserData.permisosMaquinasL[posMaquina] == (int)TipoPermisoOperario.RealizadorYCodigos;
            // If operario is innactive for over 8 hours
            if (!supervisor && maq.tipo_maquina != (int)Models.MaquinasModel.MaquinasModel.MachineType.InductionOvens)
            {
                // Only non-supervisors on machines that are not induction ovens make this call.
                // Example: a started shift always goes to the panel; with no started shift, 10
                // hours opens HMI and 8 hours opens the panel, since the test is strictly greater.
                int horas = await _turnosService.getHorasUltimoFichaje(maq.id, Models.GlobalObject.UserData.numOperario);

                if (!turnoIniciado && horas > 8)
                {
                    // The HMI page is built from the same type key, so types 13 and 14 get an
                    // Instalacion copied from the machine's id and nombre.
                    Page maquina_hmi = HmiMaquinas[maq.tipo_maquina](maq);
                    NavigationPage.SetHasNavigationBar(maquina_hmi, false);
                    OnDisappearingIOS();
                    Navigation.PushModalAsync(maquina_hmi, false);
                    vm.IsBusy = false;
                    return;
                }
            }

            // Abrir Panel de control de la máquina
            Page maquina_panel_de_control = panelMaquinas[maq.tipo_maquina](maq);
            // Each machine page is pushed modally without animation and with its navigation bar
            // hidden. OnDisappearingIOS runs before every push and returns at once on platforms
            // other than iOS.
            NavigationPage.SetHasNavigationBar(maquina_panel_de_control, false);
            OnDisappearingIOS();
            Navigation.PushModalAsync(maquina_panel_de_control, false);
            // IsBusy is cleared as soon as the push has started.
            vm.IsBusy = false;
        }

        void HamburgetBtnPressed(System.Object sender, System.EventArgs e)
        {
            // Opens the drawer; each menu handler below closes it before it navigates.
            Drawer.IsOpen = true;
        }

        private void Ajustes_Clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            Ajustes ajustes = new Ajustes();
            NavigationPage.SetHasNavigationBar(ajustes, false);
            OnDisappearingIOS();
            Navigation.PushModalAsync(ajustes, false);
        }

        private void Cambiar_Servidor_Clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            CambiarServidor ajustes = new CambiarServidor();
            NavigationPage.SetHasNavigationBar(ajustes, false);
            OnDisappearingIOS();
            Navigation.PushModalAsync(ajustes, false);
        }

        private void LecturaEscritura_Clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            ReadWrite ajustes = new ReadWrite();
            NavigationPage.SetHasNavigationBar(ajustes, false);
            OnDisappearingIOS();
            // Unlike Ajustes and CambiarServidor, this push uses the default animation.
            Navigation.PushModalAsync(ajustes);
        }

        private void MaquinasActivas_clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            MaquinasActivas ajustes = new MaquinasActivas();
            // MaquinasActivas and Turnos keep their navigation bar shown, unlike the settings
            // pages.
            NavigationPage.SetHasNavigationBar(ajustes, true);
            OnDisappearingIOS();
            Navigation.PushModalAsync(ajustes, false);
        }


        private void Turnos_clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            Turnos ajustes = new Turnos(false, false);
            NavigationPage.SetHasNavigationBar(ajustes, true);
            OnDisappearingIOS();
            Navigation.PushModalAsync(ajustes);
        }
        //Historico Calidad
        private void Calidad_clicked(object sender, System.EventArgs e)
        {
            Drawer.IsOpen = false;
            // Like opening a machine, this sends "dispose" before the page is pushed.
            MessagingCenter.Send(this, "dispose");
            CalidadHistorico ajustes = new CalidadHistorico();
            NavigationPage.SetHasNavigationBar(ajustes, true);
            OnDisappearingIOS();
            Navigation.PushModalAsync(ajustes, false);
        }

        /// <summary>
        /// The default arguments let code call it as well as the button. The button stays disabled
        /// during the flow, and exceptions are only written to debug output.
        /// </summary>
        public async void CerrarSesion_Clicked(object sender = null, EventArgs e = null)
        {
            try
            {
                CerrarSesion_Menu_button.IsEnabled = false;
                bool cerrarSesion_justificarParadas = false;

                // A missing key counts as false.
                if (Application.Current.Properties.ContainsKey("cerrarSesion_justificarParadas"))
                {
                    cerrarSesion_justificarParadas = (bool)Application.Current.Properties["cerrarSesion_justificarParadas"];
                }
                else
                {
                    cerrarSesion_justificarParadas = false;
                }

                bool cerrarSesionDirecto = Convert.ToBoolean(Application.Current.Properties["cerrarSesionDirecto"]);
                bool cerrarSesionNuevo = Convert.ToBoolean(Application.Current.Properties["cerrarSesion_Nuevo"]);
                bool cerrarSesionOperacion = Convert.ToBoolean(Application.Current.Properties["cerrarSesion_ensennarOperaciones"]);

                Drawer.IsOpen = false;

                // Logout is the default action, so when cerrarSesionDirecto and cerrarSesion_Nuevo
                // are both true the action sheet is skipped.
                string action = LangFile.CerrarSesion;

                if (!cerrarSesionDirecto || !cerrarSesionNuevo)
                {
                    // The sheet returns the tapped option's text: the Cancelar text, or null when
                    // dismissed. Neither matches a branch below, so cancelling just re-enables the
                    // button.
                    action = await DisplayActionSheet(LangFile.CerrarSesion + ": " + LangFile.CerrarSesionMessage,
                    LangFile.Cancelar, null, new string[] { LangFile.CerrarSesion, LangFile.CambiarUsuario });
                }

                if (action != null && action.Equals(LangFile.CerrarSesion))
                {
                    // Fichajes Activos
                    List<itemFichajeMaquinas> listaFichajesActivos = new List<itemFichajeMaquinas>();
                    List<int> indicesListaFichajesActivos = new List<int>();
                    // Collects the active clock-ins together with their positions in
                    // GlobalObject.ListaFichajes.data.
                    for (int i = 0; i <= GlobalObject.ListaFichajes.data.Count - 1; i++)
                    {
                        if (GlobalObject.ListaFichajes.data[i].activo)
                        {
                            listaFichajesActivos.Add(GlobalObject.ListaFichajes.data[i]);
                            indicesListaFichajesActivos.Add(i);
                        }
                    }

                    // Older flow: any active clock-in triggers one question. Yes hands them to
                    // TareasEnEjecucionYParadas; no or none logs out completely.
                    if (!cerrarSesionNuevo)
                    {
                        if (listaFichajesActivos.Count > 0)
                        {
                            if (await DisplayAlert(LangFile.Aviso, LangFile.TurnosAbiertos, LangFile.Si, LangFile.No))
                            {
                                this.TareasEnEjecucionYParadas(listaFichajesActivos, indicesListaFichajesActivos, cerrarSesion_justificarParadas);
                            }
                            else
                            {
                                // AsyncContext.Run blocks until CerrarSesionTotal returns.
                                AsyncContext.Run(() => CerrarSesionTotal());
                            }
                        }
                        else
                        {
                            AsyncContext.Run(() => CerrarSesionTotal());
                        }
                    }
                    else
                    {
                        // New flow with confirmation. One active clock-in with neither flag asks
                        // the user; if either flag is set, CerrarSesionMaquinas opens. Several
                        // clock-ins go straight to CerrarSesionMaquinas, and none logs out.
                        if (!cerrarSesionDirecto)
                        {
                            if (listaFichajesActivos.Count == 1)
                            {
                                if (!cerrarSesion_justificarParadas && !cerrarSesionOperacion)
                                {
                                    if (await DisplayAlert(LangFile.Aviso, LangFile.TurnoAbierto, LangFile.Si, LangFile.No))
                                    {
                                        this.TareasEnEjecucionYParadas(listaFichajesActivos, indicesListaFichajesActivos, cerrarSesion_justificarParadas);
                                    }
                                    else
                                    {
                                        AsyncContext.Run(() => CerrarSesionTotal());
                                    }
                                }
                                else
                                {
                                    CerrarSesionMaquinas pag = new CerrarSesionMaquinas();
                                    NavigationPage.SetHasNavigationBar(pag, false);
                                    await Navigation.PushModalAsync(pag, false);
                                }

                            }
                            else if (listaFichajesActivos.Count > 1)
                            {
                                CerrarSesionMaquinas pag = new CerrarSesionMaquinas();
                                NavigationPage.SetHasNavigationBar(pag, false);
                                await Navigation.PushModalAsync(pag, false);
                            }
                            else
                            {
                                AsyncContext.Run(() => CerrarSesionTotal());
                            }
                        }
                        else
                        {
                            // Direct new flow with one active clock-in: both flags open
                            // CerrarSesionMaquinas, exactly one flag calls
                            // TareasEnEjecucionYParadas, and neither flag closes everything.
                            // Example: justificar true and operaciones false calls
                            // TareasEnEjecucionYParadas.
                            if (listaFichajesActivos.Count == 1)
                            {

                                if (cerrarSesion_justificarParadas && cerrarSesionOperacion)
                                {
                                    CerrarSesionMaquinas pag = new CerrarSesionMaquinas();
                                    NavigationPage.SetHasNavigationBar(pag, false);
                                    await Navigation.PushModalAsync(pag, false);
                                }
                                else
                                {
                                    if (cerrarSesion_justificarParadas || cerrarSesionOperacion)
                                    {
                                        this.TareasEnEjecucionYParadas(listaFichajesActivos, indicesListaFichajesActivos, cerrarSesion_justificarParadas);
                                    }
                                    else
                                    {
                                        if (!cerrarSesion_justificarParadas && !cerrarSesionOperacion)
                                        {
                                            // Marks every clock-in in the list as inactive, not
                                            // only the single active one, before
                                            // UpdateFichajes(null) and logout.
                                            foreach (var item in GlobalObject.ListaFichajes.data)
                                            {
                                                item.activo = false;
                                            }

                                            GlobalObject.Turnos.UpdateFichajes(null);
                                            AsyncContext.Run(() => CerrarSesionTotal());
                                        }

                                    }
                                }


                            }
                            else if (listaFichajesActivos.Count > 1)
                            {
                                CerrarSesionMaquinas pag = new CerrarSesionMaquinas();
                                NavigationPage.SetHasNavigationBar(pag, false);
                                await Navigation.PushModalAsync(pag, false);
                            }
                            else
                            {
                                AsyncContext.Run(() => CerrarSesionTotal());
                            }
                        }
                    }

                }
                else if (action != null && action.Equals(LangFile.CambiarUsuario))
                {
                    // Changing user opens CambioUsuario with its navigation bar shown and keeps
                    // the current session.
                    CambioUsuario cambioUsuario = new CambioUsuario();
                    NavigationPage.SetHasNavigationBar(cambioUsuario, true);
                    OnDisappearingIOS();
                    await Navigation.PushModalAsync(cambioUsuario);
                }
                CerrarSesion_Menu_button.IsEnabled = true;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                CerrarSesion_Menu_button.IsEnabled = true;
            }
        }
        /// <summary>
        /// Empties the stored user list, removes the saved email and stops the view model. It then
        /// replaces the app's root with Login, which also drops any modal pages above this one.
        /// </summary>
        public void CerrarSesionTotal()
        {
            // Limpiar usuarios guardados
            GlobalObject.GestionUsuarios.userList = new List<UserData>();
            GlobalObject.GestionUsuarios.usuarioActivo = -1;
            if (Application.Current.Properties.ContainsKey("email"))
            {
                Application.Current.Properties.Remove("email");
            }
            // The save is started but not awaited, so the method goes on at once.
            Application.Current.SavePropertiesAsync();
            if (vm != null)
            {
                vm.onDisappearing();
            }

            // switch to Login page
            Login Login = new Login(false, "");

            NavigationPage.SetHasNavigationBar(Login, false);
            // The root swap is posted to the main thread, because this method can run inside
            // AsyncContext.Run.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new NavigationPage(Login);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Hides the loading popup before the view model's onDisappearing.
            PopUpCargaStack.IsVisible = false;
            vm.onDisappearing();
            // Only the HMI redirect listener is removed; the recargarPosicion subscription stays.
            MessagingCenter.Unsubscribe<MaquinasHomeViewModel>(this, "redirigirDirectamenteHMI");
        }
        /// <summary>
        /// Simulates a tap on each non-null list item. The first tap sets _bloqueoClick and nothing
        /// in the loop resets it, so only the first non-null machine opens.
        /// </summary>
        private async void redirigirDirectamenteHMI()
        {
            foreach (MaquinaData item in MaquinaslistView.ItemsSource)
            {
                if (item != null)
                {
                    TappedEventArgs args = new TappedEventArgs(item);
                    this.AbrirMaquina(null, args);

                }
            }
        }

        /// <summary>
        /// Does what OnAppearing does except add the HMI redirect listener.
        /// </summary>
        public void OnAppearingIOS()
        {
            _bloqueoClick = false;
            vm.onAppearing();
        }

        private void OnDisappearingIOS()
        {
            // Returns at once on platforms other than iOS, where OnDisappearing does this cleanup.
            if ("iOS" != Device.RuntimePlatform) return;
            PopUpCargaStack.IsVisible = false;
            vm.onDisappearing();
            subscribe2MessaginCenters();
        }
    }
}
