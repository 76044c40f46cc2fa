/*
 * Page code-behind that builds a machine-configuration view model from the device id and binds it,
 * then turns switch toggles and navigation into MessagingCenter messages with this page as sender.
 * It holds no state beyond the view model.
 */
using System;
using System.Runtime;
using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;
using System.Runtime;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FendaFen.Portable {
	[XamlFilePathAttribute ("MaquinasActivas.xaml")]
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MaquinasActivas : ContentPage {
		readonly ViewModels.viewModelConfiguracionMaquinas vm;

		public MaquinasActivas ()
			{
				InitializeComponent ();
				// '+', '=' and '/' each become '0', so an id like "ab+/=" becomes "ab000".
				var stableUdid = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id.Replace ('+', '0').Replace ('=', '0').Replace ('/', '0');
				
				//Instanciamos el viewModel
				vm = new ViewModels.viewModelConfiguracionMaquinas (stableUdid);
				this.BindingContext = vm;
		}

		public void ActiveMachine (object sender, EventArgs e)
		{
			try {
				Switch sw = (Switch)sender;
				// The row item comes from the switch's BindingContext; a sender that is not a
				// Switch, or a context of another type, throws and is only logged below.
				var idMachine = (Models.MaquinaModels.EstadoMaquina)sw?.BindingContext;
				if (idMachine == null) {
					return;
				}
				if (sw.IsToggled) {
					MessagingCenter.Send (this, "activarMaquina", idMachine.idMaquina);
				} else {
					MessagingCenter.Send (this, "desactivarMaquina", idMachine.idMaquina);
				}
			} catch (Exception je) {
				Console.WriteLine (je.Message);
			}
		}

		void Switch_Toggled (object sender, ToggledEventArgs e)
		{
			// The select-all switch's current state decides the message, not the event arguments.
			if (switch_SelectAll.IsToggled) {
				//Activar todas las máquinas
				MessagingCenter.Send (this, "activarTodas");
			} else {
				//Desactivar todas las máquinas
				MessagingCenter.Send (this, "desactivarTodas");
			}
		}

		public void Back (object sender, EventArgs args)
		{
			// The extra back message is sent only on iOS, before the modal is popped without
			// animation.
			if (Device.RuntimePlatform == "iOS") {
				MessagingCenter.Send<MaquinasActivas> (this, "volviendoAtras");
			}
			Application.Current.MainPage.Navigation.PopModalAsync (false);
		}

		protected override void OnDisappearing ()
		{
			// A dispose message goes out every time the page disappears.
			MessagingCenter.Send (this, "dispose");
		}
	}
}
