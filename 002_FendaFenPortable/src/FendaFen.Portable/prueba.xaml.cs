/*
 * Shows a modal page bound to a MaquinaViewModel that listens to MessagingCenter only while the
 * page is shown; the page sends the motivoMantenimiento text as "finalizarMantenimiento" and
 * closes with an unanimated modal pop.
 */
using FendaFen.Portable.ViewModels.Maquina;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class prueba : ContentPage
    {
        MaquinaViewModel vm;
        public prueba(MaquinaViewModel vm)
        {
            InitializeComponent();
            this.vm = vm;
            BindingContext = vm;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the unsubscribe in OnDisappearing.
            vm.subscribe2MessagingCenters();
        }


        public void Back(Object sender, EventArgs args)
        {
            //cod diferencia IOS vs ANDROID
            if (Device.RuntimePlatform == Device.iOS)
            {
                // MessagingCenter.Send runs subscribers synchronously, so on iOS they react before
                // the pop below starts.
                MessagingCenter.Send(this, "volviendoAtras");
            }
            //fin cod diferencia IOS vs ANDROID
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        void rbGuardar_clicked(object sender, System.EventArgs e)
        {
            TerminarMantenimiento();
        }
        private void TerminarMantenimiento()
        {
            string cadena;
            cadena = motivoMantenimiento.Text;

            // Subscribers get this only if they subscribe with sender type prueba, argument type
            // string and this exact message name.
            MessagingCenter.Send<prueba, string>(this, "finalizarMantenimiento", cadena);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.unsuscribeFromMessaginCenters();
        }

    }
}
