/*
 * Home screen for machines: tapping a machine item picks a detail page from two factory tables
 * keyed by machine type, based on offline state, user type and write permission, and pushes it
 * modally. A side drawer opens settings, server, read/write, active machines, shifts and quality
 * pages, and its logout option first lets the view model close any active machine sign-ins. The
 * view model is started and stopped with the page lifecycle. On iOS, pushing a page also stops it
 * and subscribes to "volviendoAtras" messages so that returning pages restart it. _bloqueoClick
 * stops repeated taps until the page becomes active again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nito.AsyncEx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using System.Diagnostics;
using FendaFen.Portable.Models;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaquinasHome : ContentPage
    {
		/// <summary>
		/// Set by the first tap in AbrirMaquina and cleared only in OnAppearing and OnAppearingIOS,
		/// so further taps are ignored until this page is shown again.
		/// </summary>
		private bool _bloqueoClick = false;
        private FendaFen.Portable.ViewModels.Maquinas.MaquinasViewModel vm;

        /// <summary>
        /// Factories for the full panel pages, keyed by the int value of the machine type;
        /// AbrirMaquina2 uses them only for user types "0"/"1" or users with write access. Every
        /// key here is also a key of HmiMaquinas, which AbrirMaquina2 relies on when it falls back
        /// to an HMI page.
        /// </summary>
        private readonly Dictionary<int, Func<MaquinaData, Page>> panelMaquinas = new Dictionary<int, Func<MaquinaData, Page>>()
        {
            { (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.NormalMachine, (maq) => { return new Maquina(maq); } },
            { (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.InductionOvens, (maq) => { return new HornosInduccion(maq); } },
            { (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.Facilities, (maq) => { return new Instalaciones(maq); } },
            { (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.FacilitiesWithoutProcess, (maq) => { return new InstalacionesSinProceso(maq); } },
        };

		/// <summary>
		/// Factories for the HMI view of each machine type. Both facilities types build an
		/// HMIInstalaciones page from an Instalacion that carries only the machine's id and nombre.
		/// Extrusion, printing and injection types appear only here, so they always open as HMI.
		/// </summary>
		private readonly Dictionary<int, Func<MaquinaData, Page>> HmiMaquinas = new Dictionary<int, Func<MaquinaData, Page>>()
		{
			{ (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.NormalMachine, (maq) => { return new HMI(maq); } },
			{ (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.ExtrusionMachines, (maq) => { return new HMIExtrusoras(maq); } },
			{ (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.PrintingMachines, (maq) => { return new HMIImpresoras(maq); } },
			{ (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.InjectionMachines, (maq) => { return new HMIInyectoras(maq); } },
			{ (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.InductionOvens, (maq) => { return new HMIHornos(maq); } },
			{ (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.Facilities, (maq) => { return new HMIInstalaciones(new Models.Instalaciones.InstalacionesModel.Instalacion { id = maq.id, nombre = maq.nombre }); } },
			{ (int)FendaFen.Portable.Models.MaquinasModel.MaquinasModel.MachineType.FacilitiesWithoutProcess, (maq) => { return new HMIInstalaciones(new Models.Instalaciones.InstalacionesModel.Instalacion { id = maq.id, nombre = maq.nombre }); } },
		};
		public MaquinasHome()
        {
            // Must run before the label assignments below, which use controls created from the
            // XAML.
            InitializeComponent();
            // The view model is created before it becomes the binding context.
            // GlobalObject.UserData must already be filled, because the menu labels read from it.
            vm = new ViewModels.Maquinas.MaquinasViewModel();
            BindingContext = vm;
            GlobalObject.Maquinas = new Maquinas(true);

            lbl_empresa_menu.Text = GlobalObject.UserData.NombreEmpresa;
            lbl_operario_menu.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            lbl_version_menu.Text = LangFile.Version + ": " + GlobalObject.UserData.versionApp;
        }

        protected override void OnAppearing()
        {
            Debug.WriteLine("MaquinasHome onAppearing");
			base.OnAppearing();
			// Reopens the tap lock so machines can be opened again after returning to this page.
			_bloqueoClick = false;
            // Paired with vm.onDisappearing in OnDisappearing, so the view model only runs while
            // the page is visible.
            vm.onAppearing();
		}

        protected override void OnDisappearing()
        {
            Debug.WriteLine("MaquinasHome onDisappearing");
            base.OnDisappearing();
			vm.onDisappearing();
		}

        /// <summary>
        /// Tap handler for a machine item; the gesture parameter must be a DatosHome or the cast
        /// throws. IsBusy stays true until AbrirMaquina2 pushes a page.
        /// </summary>
        void AbrirMaquina(object sender, EventArgs e)
        {
            if (_bloqueoClick) return;
            _bloqueoClick = true;
			vm.IsBusy = true;
			var t = (Models.Home.DatosHome)((TappedEventArgs)e).Parameter;
			AbrirMaquina2(t);
		}

        /// <summary>
        /// Checks run in order and each pushes one page and returns: offline station, type in
        /// neither table, HMI-only type, user without panel rights, and finally the panel page. For
        /// example, ExtrusionMachines is only in HmiMaquinas, so it always opens HMIExtrusoras.
        /// NormalMachine is in both tables, so it opens Maquina only for user types "0"/"1" or when
        /// interface_Write is true, and HMI otherwise.
        /// </summary>
        public void AbrirMaquina2(Models.Home.DatosHome datos)
        {
            var maq = new MaquinaData(datos);
            if (maq.puestoOffline)
            {
                var maquina = new MaquinasOffline(maq);
                NavigationPage.SetHasNavigationBar(maquina, false);
                // On iOS, this stops the view model and subscribes to the return messages before
                // the modal page covers this one.
                OnDisappearingIOS();
                Navigation.PushModalAsync(maquina, false);
                vm.IsBusy = false;
                return;
            }

            // A machine type missing from both tables falls back to the generic Maquina panel
            // rather than failing a dictionary lookup.
            if (!(panelMaquinas.Keys.Contains(maq.tipo_maquina) || HmiMaquinas.Keys.Contains(maq.tipo_maquina)))
            {
                var m = new Maquina(maq);
				NavigationPage.SetHasNavigationBar(m, false);
				OnDisappearingIOS();
				Navigation.PushModalAsync(m, false);
				vm.IsBusy = false;
				return;
			}

            // Types with only an HMI factory open it whatever the user's rights are.
            if (!panelMaquinas.Keys.Contains(maq.tipo_maquina) && HmiMaquinas.Keys.Contains(maq.tipo_maquina))
            {
                var nuevaMaquina = HmiMaquinas[maq.tipo_maquina](maq);
                NavigationPage.SetHasNavigationBar(nuevaMaquina, false);
                OnDisappearingIOS();
                Navigation.PushModalAsync(nuevaMaquina, false);
                vm.IsBusy = false;
                return;
            }

            // User type ids "0" and "1" get the panel page without the write checks below.
            bool userTipo = GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1");
            // idMaquinasL and permisosMaquinasL are parallel lists, so the permission for this
            // machine sits at the machine id's position in idMaquinasL.
            int indice = GlobalObject.UserData.idMaquinasL.IndexOf(maq.id);
            // Write access needs all three: the stored "Interface" property equal to "Write", an
            // active sign-in on this machine, and RealizadorYCodigos permission. Because of
            // short-circuiting, the permission list is read only when the first two hold.
            bool interface_Write = Application.Current.Properties["Interface"].ToString().Equals("Write")
                                && GlobalObject.ListaFichajes.activo(maq)
                                && GlobalObject.UserData.permisosMaquinasL[indice] == (int)TipoPermisoOperario.RealizadorYCodigos;

            // Reached only for types present in both tables, so this HMI lookup always finds a
            // factory.
            if (!userTipo && !interface_Write)
            {
                var nuevaMaquina = HmiMaquinas[maq.tipo_maquina](maq);
                NavigationPage.SetHasNavigationBar(nuevaMaquina, false);
                OnDisappearingIOS();
                Navigation.PushModalAsync(nuevaMaquina, false);
                vm.IsBusy = false;
                return;
            }

            // User type "0"/"1", or full write access, opens the panel page for the type.
            Page Maquina = panelMaquinas[maq.tipo_maquina](maq);
            NavigationPage.SetHasNavigationBar(Maquina, false);
            OnDisappearingIOS();
            Navigation.PushModalAsync(Maquina, false);
            vm.IsBusy = false;
        }

        void HamburgetBtnPressed(object sender, EventArgs e)
        {
            // Opens the side menu; each menu handler below closes it again before pushing its
            // page.
            Drawer.IsOpen = true;
        }

        void Ajustes_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var AjustesPage = new Ajustes();

            NavigationPage.SetHasNavigationBar(AjustesPage, false);
			OnDisappearingIOS();
			Navigation.PushModalAsync(AjustesPage, false);
        }

        void Cambiar_Servidor_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var CambiarServidor = new CambiarServidor();

            NavigationPage.SetHasNavigationBar(CambiarServidor, false);
			OnDisappearingIOS();
			Navigation.PushModalAsync(CambiarServidor, false);
	    }
        void LecturaEscritura_Clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var ReadWrite = new ReadWrite();

            NavigationPage.SetHasNavigationBar(ReadWrite, false);
            OnDisappearingIOS();
			// Unlike the other drawer pages, this one is pushed with the default animation.
			Navigation.PushModalAsync(ReadWrite);
		}


        void MaquinasActivas_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var MaquinasActivas = new MaquinasActivas();

            NavigationPage.SetHasNavigationBar(MaquinasActivas, true);
			OnDisappearingIOS();
			Navigation.PushModalAsync(MaquinasActivas, false);
		}

        void Turnos_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var TurnosPage = new Turnos(false, false);
            NavigationPage.SetHasNavigationBar(TurnosPage, true);
			OnDisappearingIOS();
			Navigation.PushModalAsync(TurnosPage);
		}

        void Calidad_clicked(object sender, EventArgs e)
        {
            Drawer.IsOpen = false;
            var Calidad = new CalidadHistorico();
            NavigationPage.SetHasNavigationBar(Calidad, true);
			OnDisappearingIOS();
			Navigation.PushModalAsync(Calidad, false);
		}

        public async void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            // The flag is read from the app properties and is false when the key has never been
            // stored. It is passed on to the view model if the user chooses to process open
            // sign-ins.
            bool Justificar_paradas_app = false;

            if (App.Current.Properties.ContainsKey("Justificar_paradas_app"))
            {
                Justificar_paradas_app = (bool)App.Current.Properties["Justificar_paradas_app"];
            }
            else
            {
                Justificar_paradas_app = false;
            }

            Drawer.IsOpen = false;
            // Cancelling returns the cancel text or null, and neither matches the two branches
            // below, so nothing happens.
            var CerrarSesion = await DisplayActionSheet(LangFile.CerrarSesion + ": " + LangFile.CerrarSesionMessage, LangFile.Cancelar, null, LangFile.CerrarSesion, LangFile.CambiarUsuario);

            if (CerrarSesion != null && CerrarSesion.Equals(LangFile.CerrarSesion))
            {
                // Active sign-ins are collected together with their positions in
                // ListaFichajes.data, and both lists are passed as a pair to the view model.
                List<itemFichajeMaquinas> listaFichajesActivos = new List<itemFichajeMaquinas>();
                List<int> indicesListaFichajesActivos = new List<int>();
                for (int i = 0; i <= GlobalObject.ListaFichajes.data.Count - 1; i++)
                {
                    if (GlobalObject.ListaFichajes.data[i].activo)
                    {
                        listaFichajesActivos.Add(GlobalObject.ListaFichajes.data[i]);
                        indicesListaFichajesActivos.Add(i);
                    }
                }

                if (listaFichajesActivos.Count > 0)
                {
                    // If the user agrees, open tasks and stops are handled first and the logout
                    // happens at the end of TareasEnEjecucionYParadas; otherwise the session
                    // closes straight away.
                    bool value = await DisplayAlert(LangFile.Aviso, LangFile.TurnosAbiertos, LangFile.Si, LangFile.No);
                    if (value)
                    {
                        TareasEnEjecucionYParadas(listaFichajesActivos, indicesListaFichajesActivos, Justificar_paradas_app);
                    }
                    else
                    {
                        // Runs CerrarSesionTotal inside a Nito AsyncContext and blocks until it
                        // returns.
                        AsyncContext.Run(() => CerrarSesionTotal());
                    }
                }
                else
                {
                    AsyncContext.Run(() => CerrarSesionTotal());
                }
            }
            else if (CerrarSesion != null && CerrarSesion.Equals(LangFile.CambiarUsuario))
            {
                // Changing user keeps this page underneath and pushes the user switch page
                // modally.
                CambioUsuario cambioUsuario = new CambioUsuario();
                NavigationPage.SetHasNavigationBar(cambioUsuario, true);
                OnDisappearingIOS();
                await Navigation.PushModalAsync(cambioUsuario);
            }
        }

        /// <summary>
        /// Ends the session. It empties the user list, sets usuarioActivo to -1 for no active user,
        /// removes the stored email and saves the properties without waiting. It then stops the
        /// view model and replaces MainPage with a new NavigationPage on Login, discarding the
        /// whole current navigation stack.
        /// </summary>
        void CerrarSesionTotal()
        {
            GlobalObject.GestionUsuarios.userList = new List<Models.UserData>();
            GlobalObject.GestionUsuarios.usuarioActivo = -1;
            if (Application.Current.Properties.ContainsKey("email")) Application.Current.Properties.Remove("email");
            Application.Current.SavePropertiesAsync();
            // The null check covers a call before the constructor has created vm.
            if (vm != null)
            {
                vm.onDisappearing();
            }
            var Login = new Login(false, "");
            NavigationPage.SetHasNavigationBar(Login, false);

            // MainPage is swapped on the main thread because this can be reached after an await or
            // from AsyncContext.Run.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new NavigationPage(Login);
            });
        }

        /// <summary>
        /// async void, so CerrarSesion_Clicked does not wait for it. IsBusy stays on while the view
        /// model processes the open sign-ins, and logout only follows once that call has finished.
        /// </summary>
        public async void TareasEnEjecucionYParadas(List<itemFichajeMaquinas> listaFichajes, List<int> indicesListaFichajes, bool Justificar_paradas_app, String nombre = "")
        {
            vm.IsBusy = true;
            await vm.TareasEnEjecucionYParadas(listaFichajes, indicesListaFichajes, Justificar_paradas_app, nombre);
            vm.IsBusy = false;
            CerrarSesionTotal();
        }

		/// <summary>
		/// iOS counterpart of OnAppearing, reached through the "volviendoAtras" subscriptions when
		/// a pushed page returns. It restarts the view model and clears the tap lock.
		/// </summary>
		public void OnAppearingIOS()
		{
            Debug.WriteLine("NavigateBackApp: OnAppearingIOS - " + vm?.GetType().ToString());
			_bloqueoClick = false;
			vm.onAppearing();
		}

        void OnDisappearingIOS()
        {
            // Other platforms return here and rely on OnAppearing/OnDisappearing instead.
            if (Device.RuntimePlatform != Device.iOS) return;
            // Hides the loading popup so it is not showing when this page comes back.
            PopUpCargaStack.IsVisible = false;
            vm.onDisappearing();
            // Subscribing at this point lets the pushed page's "volviendoAtras" message call
            // OnAppearingIOS.
            subscribe2MessaginCenters();
        }

        /// <summary>
        /// Subscriptions are made per sender type, so only messages from these listed view models
        /// and pages restart this page. A "dispose" message from Turnos removes all of them.
        /// </summary>
        private void subscribe2MessaginCenters()
        {
            MessagingCenter.Subscribe<ViewModels.Maquina.MaquinaViewModel>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<ViewModels.Maquinas.HornosInduccionViewModel>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<ViewModels.Maquinas.MaquinaMecanizadoViewModel>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<MaquinaOffline>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<HMI>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<HMIExtrusoras>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<HMIImpresoras>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<HMIInyectoras>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<HMIHornos>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<Ajustes>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<CambiarServidor>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<ReadWrite>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<MaquinasActivas>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            MessagingCenter.Subscribe<CalidadHistorico>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });

            // Turnos has no "volviendoAtras" subscription here; its "dispose" message is used only
            // to unsubscribe.
            MessagingCenter.Subscribe<Turnos>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });
        }

        /// <summary>
        /// Removes every subscription made in subscribe2MessaginCenters, including the Turnos
        /// "dispose" one. After that, return messages no longer call OnAppearingIOS until the next
        /// push subscribes again.
        /// </summary>
        private void unsubscribeFromMessaginCenters()
        {
            MessagingCenter.Unsubscribe<ViewModels.Maquina.MaquinaViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<ViewModels.Maquinas.HornosInduccionViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<ViewModels.Maquinas.MaquinaMecanizadoViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<MaquinaOffline>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMI>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMIExtrusoras>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMIImpresoras>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMIInyectoras>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMIHornos>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Ajustes>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CambiarServidor>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<ReadWrite>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<MaquinasActivas>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Turnos>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CalidadHistorico>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Turnos>(this, "dispose");
        }
	}
}
