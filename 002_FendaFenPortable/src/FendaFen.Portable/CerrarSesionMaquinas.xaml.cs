/*
 * Xamarin.Forms page that shows the signed-in operator's name and hands its data and tap handling
 * to a view model. Each tap handler unwraps the tapped item's model and forwards it, and data
 * reloads whenever the page appears.
 */
using static FendaFen.Portable.Models.GlobalObject;
using FendaFen.Portable.ViewModels.CerrarSesion;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CerrarSesionMaquinas : ContentPage

    {
        public CerrarSesionViewModel vm;

        public CerrarSesionMaquinas()
		{
			InitializeComponent();

            // UserData comes from the static GlobalObject import and must already be set when the
            // page is built.
            NombreOperario.Text = UserData.Nombre + " " + UserData.Apellido1;

            vm = new CerrarSesionViewModel();
            BindingContext = vm;
        }

        private void ClickOperacion(object sender, EventArgs e)
        {           
            // The cast assumes the tap gesture's parameter is a CerrarSesionModel, or it throws.
            var model = (Models.CerrarSesion.CerrarSesionModel)((TappedEventArgs)e).Parameter;
            vm.Click_Operacion(model);
        }

        private void ClickBonos(object sender, EventArgs e)
        {            
            var model = (Models.CerrarSesion.CerrarSesionModel)((TappedEventArgs)e).Parameter;
            vm.Click_Bonos(model);
        }

        private void ClickTurnos(object sender, EventArgs e)
        {         
            var model = (Models.CerrarSesion.CerrarSesionModel)((TappedEventArgs)e).Parameter;
            vm.Click_Turno(model);
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so returning to the page refreshes its data.
            vm.cargarDatos();
        }
    }
}
