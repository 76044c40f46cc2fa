/*
 * Code-behind of the quality history page: it creates the history view model, makes it the binding
 * context and shows the operator's name and first surname. Each time the page appears it reloads
 * the parent list, and when it disappears it closes the loading popup if that popup is open.
 * Selecting a grid row opens CalidadHistorico_Piezas modally, passing it the chosen row and this
 * same view model instance. On iOS, a selection also subscribes to "volviendoAtras" from the
 * detail page, which reloads the list, and to "dispose" from Maquinas, which removes both
 * subscriptions.
 */
using System;
using System.Linq;
using FendaFen.Portable.ViewModels;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalidadHistorico : ContentPage
    {
        private FendaFen.Portable.ViewModels.HistoricoCalidad.historicoCalidadViewModel vm;
        public CalidadHistorico()
        {
            InitializeComponent();
            vm = new FendaFen.Portable.ViewModels.HistoricoCalidad.historicoCalidadViewModel();
            this.BindingContext = vm;
            NombreOperario.Text = Models.GlobalObject.UserData.Nombre + " " + Models.GlobalObject.UserData.Apellido1;
        }


        protected override void OnAppearing()
        {
            vm.cargarDatosListaPadre();
        }

        protected override void OnDisappearing()
        {
            if (PopUpCarga != null)
                if (PopUpCarga.IsOpen)
                    PopUpCarga.IsOpen = false;
        }

        void onDisappearingIOS()
        {
            if (Device.RuntimePlatform == Device.iOS)
                subscribe2MessaginCenters();
        }

        void onAppearingIOS()
        {
            vm.cargarDatosListaPadre();
        }
        void subscribe2MessaginCenters()
        {
            MessagingCenter.Subscribe<CalidadHistorico_Piezas>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });
            MessagingCenter.Subscribe<Maquinas>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });
        }

        void unsubscribeFromMessaginCenters()
        {
            MessagingCenter.Unsubscribe<CalidadHistorico_Piezas>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Maquinas>(this, "dispose");
        }

        private async void OnClickSeleccionarRow(object sender, DataGridSelectionChangedEventArgs e)
        {

            // Selection changes also fire when rows are only deselected; with nothing added there
            // is no row to open, so the handler stops here.
            if (e.AddedItems.ToList().Count == 0)
                return;

            onDisappearingIOS();
            MessagingCenter.Send(this, "dispose");
            var PagConDatos = new CalidadHistorico_Piezas((Models.HistoricoCalidad.GridInicialHistoricoModel)(e.AddedItems.ToList()[0]), vm);
            NavigationPage.SetHasNavigationBar(PagConDatos, true);
            await Navigation.PushModalAsync(PagConDatos);


        }
    }
}
