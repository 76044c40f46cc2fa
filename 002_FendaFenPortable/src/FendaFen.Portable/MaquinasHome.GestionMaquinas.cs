/*
 * Machine list page. It loads the machines from the server when the device is online and from
 * local storage otherwise, then opens the page that matches the selected machine's GrupoApp. It
 * also toggles the side drawer and navigates to history, shifts, version check and the machine
 * create and edit pages. Errors raise a local notification with the message and stack trace. A
 * failed list load always replaces the main page with CerrarSesion, while the download and
 * selection handlers do so only when the device is connected.
 */
using FendaFen.Portable.Controllers;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaquinasHome : ContentPage
	{
		public MaquinasHome()
		{
			InitializeComponent();
			// The quality history button shows only when the company's IsDocumentacion flag is
			// false.
			bool IsOn = EmpresaController.GetEmpresa().IsDocumentacion;
			
			if (IsOn==false)
			{ 
				Historico_calidad_Menu_button.IsVisible = true;
			}else
			{
				Historico_calidad_Menu_button.IsVisible = false;
			}
			// Para mostrar el role del Usuario
			lbl_operario_menu.Text = UserController.GetUserData().UserRole;

			//Para mostrar la empresa a la que esta conectada
			lbl_empresa_menu.Text = EmpresaController.GetEmpresa().Nombre;

			// The version label joins fixed text, the entry assembly's name and
			// VersionTracking.CurrentVersion.
			lbl_version_menu.Text = "Zentaria Productividad | " + System.Reflection.Assembly.GetEntryAssembly().GetName().Name + " | " + "Versión " + VersionTracking.CurrentVersion;
			
		}

		/// <summary>
		/// Reloads the list on every appearance, so returning from a machine page refreshes it. The
		/// load finishes before base.OnAppearing runs.
		/// </summary>
		protected override async void OnAppearing()
		{
			await CargarListado();
			base.OnAppearing();
		}

		/// <summary>
		/// Shows the loading overlay, chooses the source from CrossConnectivity and binds the
		/// result to MaquinaslistView. The overlay is hidden after both success and a handled
		/// exception.
		/// </summary>
		public async Task CargarListado()
		{
			PopUpCargaStack.IsVisible = true;
			var Maquinas = new MaquinaController();

			try
			{
				if (CrossConnectivity.Current.IsConnected == true)
				{
					//Consulta por Servicio de las Maquinas que trabajan en un modulo
					var result = await Maquinas.GetMaquinasServer();

					//Guarda el resultado de la consulta por Modulo y con Typado de Datos
					MaquinaslistView.ItemsSource = result;

				}
				else
				{
					var MaquinasLocal = new FendaFen.Portable.Services.Local.Controller_Lecturas();
					// The local query is materialized with ToList before it is bound.
					var result = MaquinasLocal.GetMaquinasLocal().ToList();
					MaquinaslistView.ItemsSource = result;
				}


			}
			catch (Exception ex)
			{
				await Plugin.LocalNotifications.CrossLocalNotifications.Current.Show("Ha Surgido un Error", "Error al CargarListadoLocal-> -> SQL " + ex.Message + "  " + ex.StackTrace, DateTime.Now.Ticks + 1300, "");
				// Any load error ends on the CerrarSesion page, which replaces the whole
				// navigation root.
				App.Current.MainPage = new CerrarSesion();
			}
			PopUpCargaStack.IsVisible = false;
		}

		/// <summary>
		/// The radio button works as a trigger: each state change toggles the drawer, and then the
		/// button is reset to unchecked.
		/// </summary>
		public void controladorChecked_ButtonMenu(object sender, StateChangedEventArgs args)
		{
			OpenMenu();
			((RadioButton)sender).IsChecked = false;
		}


		private async void btn_Generar_Datos_Click(object sender, EventArgs e)
		{
			try
			{
				if (CrossConnectivity.Current.IsConnected == true)
				{
					// Runs DownloadData.AjustesApp on a thread-pool task only when connected;
					// nothing happens offline. The task returns true once AjustesApp finishes.
					Task<bool> task = new Task<bool>(() =>
					{
					Services.Conectividad.DownloadData.AjustesApp();
						return true;
					});
					task.Start();
					bool a = await task;

				}
			}
			catch (Exception ex)
			{
				await Plugin.LocalNotifications.CrossLocalNotifications.Current.Show("Ha Surgido un Error", "Error en la conexión Ajustes* -> -> " + ex.Message + "  " + ex.StackTrace, DateTime.Now.Ticks + 1300, "");
				if (CrossConnectivity.Current.IsConnected == true)
				{
					// When connected, the main page is replaced with CerrarSesion and a
					// CerrarSesion page is also pushed.
					App.Current.MainPage = new CerrarSesion();
					await Navigation.PushAsync(new CerrarSesion());
				}
			}
		}

		/// <summary>
		/// Stores the selected machine's GrupoApp and the machine itself in shared static holders
		/// before any navigation, then opens the page mapped to GrupoApp.
		/// </summary>
		public async void PickerMaquinasItemSelected(object s, EventArgs e)
		{

			try
			{
				if (MaquinaslistView.SelectedItem != null)
				{
					{
						FendaFen.Portable.Services.Controladores.ListadoCondicionalesApp.GrupoScan = ((FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData)MaquinaslistView.SelectedItem).GrupoApp;
						Plugin.DeviceInfo.Abstractions.DevicePlatform plataforma = Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform;

						//Aqui Metodo para Filtrar la maquina a trabajar
						var maquina = ((FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData)MaquinaslistView.SelectedItem);
						FendaFen.Portable.Services.Usuario.UsuarioSistema.UsuSistElegido.Maquina = maquina;

						//Pagina a abrir segun el grupo de la maquina
						Func<FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData, Page> paginaMaquina = maq => new Maquina(maq);
						// Maquina General and Caldera both open Maquina. HMI Instalaciones and HMI
						// Atemperadores both open HMIInstalaciones with an Instalacion copied from
						// the machine's id and nombre. Example: GrupoApp "HMI Hornos" pushes
						// HMIHornos for the machine.
						var paginasPorGrupo = new Dictionary<string, Func<FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData, Page>>
						{
							{ "Maquina General", paginaMaquina },
							{ "Caldera", paginaMaquina },
							{ "Horno de Induccion", maq => new HornosInduccion(maq) },
							{ "Instalaciones", maq => new Instalaciones(maq) },
							{ "Instalaciones Sin Proceso", maq => new InstalacionesSinProceso(maq) },
							{ "HMI", maq => new HMI(maq) },
							{ "HMI Extrusoras", maq => new HMIExtrusoras(maq) },
							{ "HMI Imposoras", maq => new HMIImpresoras(maq) },
							{ "HMI Inyectoras", maq => new HMIInyectoras(maq) },
							{ "HMI Hornos", maq => new HMIHornos(maq) },
							{ "HMI Instalaciones", maq => new HMIInstalaciones(new FendaFen.Portable.Models.Instalaciones.InstalacionesModel.Instalacion { id = maq.id, nombre = maq.nombre }) },
							{ "HMI Atemperadores", maq => new HMIInstalaciones(new FendaFen.Portable.Models.Instalaciones.InstalacionesModel.Instalacion { id = maq.id, nombre = maq.nombre }) }
						};

						Func<FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData, Page> crearPagina;
						// A null or unmapped GrupoApp opens no page, but the selection is still
						// cleared.
						if (maquina.GrupoApp != null && paginasPorGrupo.TryGetValue(maquina.GrupoApp, out crearPagina))
						{
							// Only iOS and Android push a page; on any other platform nothing
							// opens.
							switch (plataforma)
							{
								case Plugin.DeviceInfo.Abstractions.DevicePlatform.iOS:
									await Navigation.PushAsync(crearPagina(maquina));
									break;
								case Plugin.DeviceInfo.Abstractions.DevicePlatform.Android:
									await Navigation.PushAsync(crearPagina(maquina));
									break;
							}
						}
						// Clearing the selection lets the same machine be chosen again.
						MaquinaslistView.SelectedItem = null;

					}
				}
				else
				{
					await Plugin.LocalNotifications.CrossLocalNotifications.Current.Show("No hay una maquina Seleccionada", "No has seleccionado una Maquina ", DateTime.Now.Ticks + 1300, "");
				}
			}
			catch (Exception ex)
			{
				await Plugin.LocalNotifications.CrossLocalNotifications.Current.Show("Ha Surgido un Error", "Error al seleccionar una Maquina -> " + ex.Message + "  " + ex.StackTrace, DateTime.Now.Ticks + 1300, "");
				if (CrossConnectivity.Current.IsConnected == true)
				{
					App.Current.MainPage = new CerrarSesion();
					await Navigation.PushAsync(new CerrarSesion());
				}
			}
		}


		public void CloseMenu()
		{
			Drawer.IsOpen = false;
		}

		/// <summary>
		/// Toggles the drawer instead of only opening it.
		/// </summary>
		public void OpenMenu()
		{
			if (Drawer.IsOpen == true)
			{
				Drawer.IsOpen = false;
			}
			else
			{
				Drawer.IsOpen = true;
			}
		}

		#region Botones Opciones
		public async void HistoricoRegistrosTemp_combo(Object sender, EventArgs e)
		{

			await Navigation.PushAsync(new HistoricoT());
		}

		public async void Turnos_combo(Object sender, EventArgs e)
		{

			await Navigation.PushAsync(new Turnos());
		}

		private async void Maquina_Seleccionada(object sender, Telerik.XamarinForms.DataControls.ListView.SelectionChangedEventArgs e)
		{
			// Each selection adds a new Image to ImageHolder while ImageController reports an
			// image, so repeated selections stack images.
			if (FendaFen.Portable.Controllers.ImageController.Hay_imagen_de_Talla() == true)
			{
				var imag = new Image();
				imag.Source = FendaFen.Portable.Controllers.ImageController.ViewImage();
				ImageHolder.Children.Add(imag);


			}

		}

		private async void CloseImage_tapped(object sender, EventArgs e)
		{
			// Resets the shared current-image id and value before removing the displayed images.
			FendaFen.Portable.Services.ImagenesLocales.ImagenEnUso.Id = "";
			FendaFen.Portable.Services.ImagenesLocales.ImagenEnUso.ImagenEnUso = "";
			ImageHolder.Children.Clear();
		}

		public async void ComprobarVersion_combo(Object sender, EventArgs e)
		{
			// The overlay is hidden once PushAsync completes.
			PopUpCargaStack.IsVisible = true;
			await Navigation.PushAsync(new UpdateVersion());
			PopUpCargaStack.IsVisible = false;
		}

		private void OnEditar(object sender, EventArgs e)
		{
			// Does nothing when no machine is selected.
			if (MaquinaslistView.SelectedItem == null)
			{
				return;
			}
			var atributo2 = ((FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData)MaquinaslistView.SelectedItem).Nombre;
			// Replaces the main page instead of pushing, so the navigation stack is discarded;
			// EditarMaquina receives only the machine's Nombre.
			Xamarin.Forms.Application.Current.MainPage = new EditarMaquina(atributo2);

		}

		private async void OnEliminar(object sender, EventArgs e)
		{
			//creamos una alerta si la respuesta entre parentesis es true hara todo lo de dentro entre las llaves.
			if (await Application.Current.MainPage.DisplayAlert("Alerta!", "¿Desea eliminar la Maquina? ", "Si", "No"))
			{
				try
				{
					var atributo2 = ((FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData)MaquinaslistView.SelectedItem).Nombre;
				}
				catch (Exception ex)
				{

				}
			}
		}

		private void OnAdd(object sender, EventArgs e)
		{
			// Like OnEditar, this replaces the main page instead of pushing onto the stack.
			Xamarin.Forms.Application.Current.MainPage = new CrearMaquina();

		}
		#endregion

		#region Popups
		private void On_Click_Show_Image(object sender, EventArgs e)
		{
		}
		#endregion

	}
}
