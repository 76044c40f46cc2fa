using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.ViewModels.Maquinas;
using Xamarin.Forms;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable
{
    public partial class MaquinaOffline : ContentPage
    {
        private MaquinaOfflineViewModel vm;

        // Valores de las piezas del puesto que muestra la lista de valores (ViewModel_ValoresPieza).
        public System.Collections.Generic.List<ValoresPieza_SourceItem> listaValoresPiezas = new System.Collections.Generic.List<ValoresPieza_SourceItem>();

        // Puesto offline de la maquina: su ViewModel carga y refresca los datos.
        public MaquinaOffline(MaquinaData maq, OFsResponse ofs) : this()
        {
            // The static reference always points to the most recently constructed instance.
            GlobalObject.MaquinaOffline = this;
            FotoslistView.ItemTemplate = new DataTemplate(CrearPlantillaPopUpImage);
            vm = new MaquinaOfflineViewModel(maq);
            BindingContext = vm;
        }

        // El puesto se ha quedado sin operacion: se vuelven a cargar sus datos.
        public void limpiarPuesto()
        {
            // Reloading goes through a message, so it only takes effect if something is subscribed
            // to "cargarDatosMaquinasOffline".
            MessagingCenter.Send(this, "cargarDatosMaquinasOffline");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription runs on every appearance, not once, paired with the "dispose"
            // message sent on disappearing.
            vm.subscribe2MessagingCenters();
            vm.onAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The view model is not called directly on disappearing. A "dispose" message is sent
            // with this page as the sender instead.
            MessagingCenter.Send(this, "dispose");
        }
    }
}
