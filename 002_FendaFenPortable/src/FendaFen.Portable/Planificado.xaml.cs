using System;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.ViewModels.Planificado;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Planificado : ContentPage
    {
        DatosMaquina maquinaActual;
        Planificado_AsignarOF_ViewModel vm;


        public Planificado(DatosMaquina maq)
        {
            InitializeComponent();
            maquinaActual = maq;

            // Copies only the fields the assign view model takes; idOperacion and
            // idHistoricoOperaciones are not carried over.
            DatosMaquinaAsignarOF maquinaActualAOF = new DatosMaquinaAsignarOF()
            {
               nombre = maquinaActual.nombre,
               id = maquinaActual.id,
               idProceso = maquinaActual.idProceso,
               idProcesosTipo = maquinaActual.idProcesos_Tipo,
               puestoOffline = maquinaActual.puestoOffline,
               multipuesto = maquinaActual.multipuesto,
               nSerie = maquinaActual.numeroSerieHP,
               
            };

            vm = new Planificado_AsignarOF_ViewModel(maquinaActualAOF, null, "", false, null, false, false, null, false, false);
            this.BindingContext = vm;
            // The title is the Planificado text plus the machine name; for example, machine "M3"
            // gives "<Planificado> - M3".
            tituloVentana.Text = LangFile.Planificado + " - " + maquinaActual.nombre;
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
        }

        protected override void OnDisappearing()
        {
            // Runs on every hide, including when a consumables or document modal is pushed over
            // this page.
            MessagingCenter.Unsubscribe<Planificado, bool>(this, "actualizarSwitch");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including the return from the consumables and document
            // modals.
            vm.onAppearing();
        }


        public void Back(object sender, EventArgs args)
        {
            // Compares against the literal "iOS", which is the value of Device.iOS.
            if(Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        async void Consumible_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // The row item arrives as the button's CommandParameter, bound in PlantillaConsumible.
            OFsResponse selectedOfsResponse = (sender as Button).CommandParameter as OFsResponse;

            Planificado_consumibles p = new Planificado_consumibles(maquinaActual, selectedOfsResponse);
            NavigationPage.SetHasNavigationBar(p, false);

            await Navigation.PushModalAsync(p);
        }

        async void GestorDocumental_Clicked(object sender, EventArgs e)
        {
            // For taps, the row arrives in TappedEventArgs.Parameter, set by the "." binding in
            // PlantillaGestorDocumental.
            OFsResponse selectedOfsResponse = (OFsResponse)((TappedEventArgs)e).Parameter;

            GestorDocumental gestor = new GestorDocumental(maquinaActual, selectedOfsResponse.idOperacion,"");
            NavigationPage.SetHasNavigationBar(gestor, false);

            await Navigation.PushModalAsync(gestor);
        }

        private void OnClickLabelVerPlanificadosCompatibles(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "actualizarSwitchCompatibles");
        }

        async void onclickVerOperacionesNoRealizables(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "actualizarSwitch");
        }

        private void abrirObservacion(object sender, EventArgs e)
        {
            string textObs = ((OFsResponse)((TapGestureRecognizer)((Image)sender).GestureRecognizers[0]).CommandParameter).observaciones;
            // "-" counts as no observation, the same as null or empty.
            if(string.IsNullOrEmpty(textObs) || textObs.Equals("-"))
            {
                labelObservacion.Text = LangFile.NoHayObservaciones;
                popUpObservacion.IsOpen = true;
                stackPopUpObservacion.IsVisible = true;
                return;
            }
            labelObservacion.Text = textObs;
            popUpObservacion.IsOpen = true;
            stackPopUpObservacion.IsVisible = true;
        }

        private void aceptar(object sender, EventArgs e)
        {
            popUpObservacion.IsOpen = false;
            stackPopUpObservacion.IsVisible = false;
        }
    }
}
