using System.Collections.ObjectModel;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    /// <summary>
    /// Página para terminar, parar o actualizar las cantidades de las operaciones de una asignación múltiple
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TerminarAsignacionMultiple : ContentPage
    {
        TerminarAsignacionMultipleViewModel vm;

        /// <summary>
        /// All flags default to false and both collections to null. They are passed to the view
        /// model in this same order, so adding a parameter means keeping both argument lists
        /// aligned.
        /// </summary>
        public TerminarAsignacionMultiple(DatosMaquina maquina, bool terminarPararOperacion = false, bool terminarPararPieza = false, bool operacionesActivas = false,
            bool operacionesPendientes = false, bool permitirContinuar = false, bool cerrarTurnoDirectamente = false, bool cerrarTurno = false, bool esResumen = false,
            ObservableCollection<AsignacionMultiple> infAsignacionMultiple = null, ObservableCollection<AsignacionMultiple> infAsignacionMultiplePendiente = null)
        {
            InitializeComponent();
            vm = new TerminarAsignacionMultipleViewModel(maquina, terminarPararOperacion, terminarPararPieza, operacionesActivas, operacionesPendientes,
                permitirContinuar, cerrarTurnoDirectamente, cerrarTurno, esResumen, infAsignacionMultiple, infAsignacionMultiplePendiente);
            BindingContext = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base call on every appearance, not only the first, so the view model
            // must tolerate repeated calls.
            vm.onAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.onDisappearing();
        }
    }
}
