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
            Lista_Imagen_De_PopUp.ItemTemplate = new DataTemplate(CargarPlantillaFoto);
            vm = new MaquinaViewModel(maq);
            BindingContext = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm?.onAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm?.onDisappearing();
        }
    }
}
