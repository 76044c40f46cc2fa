/*
 * Page that builds a view model from the passed item, machine and flags, binds it, and forwards
 * the user's choices (end date, leaf observation, whole-process toggle) to it as MessagingCenter
 * messages sent from this page. The view model subscribes in OnAppearing, and OnDisappearing sends
 * "dispose" as the matching counterpart.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.ViewModels.PerdidasViewModel;
using FendaFen.Portable.Idiomas;
using System; 
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsignarMultiPerdida : ContentPage
    {
        private readonly MultiPerdidaViewModel vm;
        public AsignarMultiPerdida(Models.PerdidasModel.ItemAsignOperacionesNew item, int idMaquina, bool procesoActivo, Models.DatosMaquina maquinaActual = null, bool tieneOperacion=false)
        {
            InitializeComponent();
            NombreOperario.Text = Models.GlobalObject.UserData.Nombre + " " + Models.GlobalObject.UserData.Apellido1;
            // Created once per page instance; it serves as the binding context and handles the
            // forwarded messages.
            vm = new MultiPerdidaViewModel(item, idMaquina, maquinaActual, tieneOperacion);
            BindingContext = vm;


            // The whole-process toggle is shown only when a process is active.
            justificarHastaFinProcesoWrapper.IsVisible = procesoActivo;
        } 
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so a page shown again resubscribes after the earlier
            // "dispose".
            vm.subscribe2MessagingCenters();
        } 
        void fechaFinSeleccionada(object sender, System.EventArgs e)
        {
            var item = (Telerik.XamarinForms.Input.RadDateTimePicker)sender;
            // A cleared picker has no date, and then nothing is sent.
            if (!item.Date.HasValue)
                return;
            var selectedDate = item.Date.Value;
            MessagingCenter.Send(this, "fechaFinSeleccionada", selectedDate);
        }
        void observacionSeleccionada(object sender, Telerik.XamarinForms.DataControls.TreeView.TreeViewItemEventArgs e)
        {
            // A null item becomes one with tieneSubtipos set, so the check below returns without
            // sending.
            var item = (Models.PerdidasModel.ItemObservacionesTipo)e.Item ?? new Models.PerdidasModel.ItemObservacionesTipo { tieneSubtipos = true };
            if (item.tieneSubtipos) //no deberia pasar nunca porque al seleccionar la observacion si tiene hijos se despligan en vez de ejecutar este metodo
                return;
             MessagingCenter.Send(this, "observacionSeleccionada", item);
        }
        void Back(object sender, System.EventArgs e)
        {
              // Pops without animation; the returned task is not awaited.
              Application.Current.MainPage.Navigation.PopModalAsync(false);
        } 
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "dispose");
        }
        void Switch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e) 
        {
            // The explicit type arguments set the sender and bool payload types that subscribers
            // must match.
            MessagingCenter.Send<AsignarMultiPerdida, bool>(this, "justificarProcesoEntero", this.toggleJustCompleta.IsToggled); 
        }

        public void DisabledButton(System.Object sender, System.EventArgs e)
        {
            // Disables both the button and the main element; nothing on this page enables them
            // again.
            JustificarMultiPerdida_button.IsEnabled = false;
            main.IsEnabled = false;
        }
    }
}
