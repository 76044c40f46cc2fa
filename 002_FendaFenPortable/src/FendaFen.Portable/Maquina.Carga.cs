using FendaFen.Portable.ViewModels.Maquina;
using Xamarin.Forms;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable
{
    public partial class Maquina : ContentPage
    {
        public MaquinaViewModel vm;

        // Panel de control de la maquina: su ViewModel carga y refresca los datos.
        public Maquina(MaquinaData maq) : this()
        {
            // Each photo cell is built by CargarPlantillaFoto, whose commands resolve through this
            // page's BindingContext, the view model set just below.
            Lista_Imagen_De_PopUp.ItemTemplate = new DataTemplate(CargarPlantillaFoto);
            vm = new MaquinaViewModel(maq);
            BindingContext = vm;
        }

        // Visor de calidad y validacion de piezas: cada una en su NavigationPage, donde su codigo navega
        void VisorCalidad_clicked(object sender, System.EventArgs e)
        {
            // The drawer is closed before the modal push so that it is not left open behind the
            // pushed page.
            vm.DrawerMenuIsOpen = false;
            Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new VisorCalidad(vm.maquinaActual)));
        }

        void ValidacionPiezas_clicked(object sender, System.EventArgs e)
        {
            vm.DrawerMenuIsOpen = false;
            var validacion = new NavigationPage(new ValidacionPiezas(vm.maquinaActual));
            // Only the validation page publishes its own Navigation globally, and it does so
            // before the push so that it is already set when that page appears.
            Models.GlobalObject.Navigation = validacion.Navigation;
            Application.Current.MainPage.Navigation.PushModalAsync(validacion);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // vm is null when the page was built through the parameterless constructor alone, so
            // the view model call is skipped.
            vm?.onAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm?.onDisappearing();
        }
    }
}
