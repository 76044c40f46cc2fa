/*
 * Shows the pieces recorded for one operation in the quality history and lets the user drill into
 * one piece's dimension readings. The constructor keeps the operation id from the selected
 * first-grid row and sets the passed view model as binding context, so OnAppearing reloads the
 * pieces through it each time the page is shown. Selecting a piece row has the view model load
 * that piece's dimension data, then opens a modal page built from the same row and view model.
 * Machine and piece grid selections and the two filter entries only broadcast their values through
 * MessagingCenter, with this page as sender.
 */
using FendaFen.Portable.Models.HistoricoCalidad;
using FendaFen.Portable.ViewModels.HistoricoCalidad;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalidadHistorico_Piezas : ContentPage
    {
        /// <summary>
        /// Stays -1 until the constructor copies the selected row's id, and every data load on this
        /// page passes this id.
        /// </summary>
        int idOfs_Operacion = -1;

        /// <summary>
        /// The same instance is handed to the pushed dimensions page, so data loaded there and here
        /// lives in one object.
        /// </summary>
        historicoCalidadViewModel vm;

        public CalidadHistorico_Piezas(GridInicialHistoricoModel itemSeleccionado, historicoCalidadViewModel vm1)
        {
            InitializeComponent();

            idOfs_Operacion = itemSeleccionado.idOFs_Operacion;

            vm = vm1;
            BindingContext = vm1;
        }

        protected override void OnAppearing()
        {
            vm.cargarDatosPiezas(idOfs_Operacion);

        }

        protected override void OnDisappearing()
        {
            // Closes the loading popup if it is still open when the page leaves. The null check
            // covers the case where the named element is not present.
            if(PopUpCarga != null && PopUpCarga.IsOpen)
                PopUpCarga.IsOpen = false;
        }

        void onDisappearingIOS()
        {
            // Subscriptions are made only on iOS. On any other platform this returns with nothing
            // registered.
            if (Device.RuntimePlatform != "iOS")
                return;

            subscribe2MessaginCenters();
        }

        void onAppearingIOS()
        {
            vm.cargarDatosListaPadre();
        }

        void subscribe2MessaginCenters()
        {
            // A "volviendoAtras" message from either a dimensions page or the view model reloads
            // the parent list.
            MessagingCenter.Subscribe<CalidadHistorico_cotas>(this, "volviendoAtras", (sender) => {
                // actualizar la lista
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<historicoCalidadViewModel>(this, "volviendoAtras", (sender) => {
                // actualizar la lista
                onAppearingIOS();
            });

            // A "dispose" message from an instance of this class removes all three subscriptions,
            // matching each sender type and message name registered here.
            MessagingCenter.Subscribe<CalidadHistorico_Piezas>(this, "dispose", (sender) => {
                unsubscribeFromMessaginCenters();
            });
        }

        void unsubscribeFromMessaginCenters()
        {
            MessagingCenter.Unsubscribe<CalidadHistorico_cotas>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<historicoCalidadViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CalidadHistorico_Piezas>(this, "dispose");
        }

        /// <summary>
        /// Selección del row en pieza
        /// </summary>
        private async void OnClickSeleccionarRow(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            // AddedItems can be empty when the selection is cleared, and only the first added item
            // is used.
            if (e.AddedItems.ToList().Count > 0)
            {

                GridSegundoHistoricoModel selectedPiezaModal = (GridSegundoHistoricoModel)(e.AddedItems.ToList()[0]);

                // A piece label containing "(A)" sets the last flag to true. The new page receives
                // the inverse of validadas, so an already validated piece arrives as false.
                vm.cargarDatosCotas(idOfs_Operacion, selectedPiezaModal.valores,
                    selectedPiezaModal.frecuencia, selectedPiezaModal.observacionResponsable,
                    selectedPiezaModal.idMaquina, selectedPiezaModal.pieza.Contains("(A)"));

                CalidadHistorico_cotas contentPageHistoricoPartCalc = new CalidadHistorico_cotas(idOfs_Operacion,
                    selectedPiezaModal.valores, selectedPiezaModal.frecuencia, vm, selectedPiezaModal.observacionResponsable,
                    !selectedPiezaModal.validadas);

                //Set Page because navigation bars are hidden by default. This does not affect the main app navigation bars.
                NavigationPage.SetHasNavigationBar(contentPageHistoricoPartCalc, true);

                //Push New Page
                await Navigation.PushModalAsync(contentPageHistoricoPartCalc);
            }
        }

        /// <summary>
        /// Selección del row en maquina
        /// </summary>
        private async void OnClickSeleccionarRowMaquina(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            if (e.AddedItems.ToList().Count > 0)
            {

                dataMaquinaModalHistoricoCalidad selectedMaquinaModal = (dataMaquinaModalHistoricoCalidad)(e.AddedItems.ToList()[0]);

                // Listeners get the row's data object, with this page as the typed sender.
                MessagingCenter.Send(this, "selectRowMaquina", selectedMaquinaModal);
                
            }
        }

        /// <summary>
        /// Selección del row en piezas
        /// </summary>
        private async void OnClickSeleccionarRowPiezas(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            if (e.AddedItems.ToList().Count > 0)
            {
                dataNuevaPieza selectedPiezaModal = (dataNuevaPieza)(e.AddedItems.ToList()[0]);

                MessagingCenter.Send(this, "selectRowPieza", selectedPiezaModal);
            }
        }

        /// <summary>
        /// Método que capta cuando se cambia el texto
        /// </summary>
        void Entry_TextMaquinasChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null)
                return;

            // Sends when either the old or the new text is non-empty, so clearing the box still
            // sends the empty new text, while empty to empty is skipped. For example, "ab" to ""
            // sends "".
            if (!string.IsNullOrEmpty(e.NewTextValue) || !string.IsNullOrEmpty(e.OldTextValue))
            {
                MessagingCenter.Send(this, "FilterGridEntryMaquinas_change", e.NewTextValue);
            }

        }

        void Entry_TextPiezasChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null)
                return;

            if (!string.IsNullOrEmpty(e.NewTextValue) || !string.IsNullOrEmpty(e.OldTextValue))
            {
                // Follows the same rule as the machine filter, under its own message name.
                MessagingCenter.Send(this, "FilterGridEntryPiezas_change", e.NewTextValue);
            }
        }
    }
}
