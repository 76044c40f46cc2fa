/*
 * Shows a machine's installations: the constructor wires item templates for two lists and binds a
 * view model built from the machine id. Lifecycle and control events are relayed to the view model
 * or broadcast through MessagingCenter from this page.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.ViewModels;
using FendaFen.Portable.ViewModels.Maquinas;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class InstalacionesSinProceso : ContentPage
    {
        InstalacionesViewModel vm;

        public InstalacionesSinProceso(MaquinaModel.MaquinaData datosMaquina)
        {
            // Must run before the template assignments, which use controls it creates.
            InitializeComponent();
            // Each module cell gets this page as root and as its parent value.
            parentLayout.ItemTemplate = new DataTemplate(new PlantillaModulo { root = this, parentValues = new object[] { this } }.LoadDataTemplate);
            listaParametros.ItemTemplate = CrearPlantillaParametro();
            vm = new InstalacionesViewModel(datosMaquina.id, false);

            BindingContext = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.onAppearing();
        }

        void HamburgetBtnPressed(object sender, EventArgs e)
        {
        }

        void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Subscribers receive dispose each time the page leaves view.
            MessagingCenter.Send(this, "dispose");
        }

        private void parentLayout_ChildAdded(object sender, ElementEventArgs e)
        {
            try
            {
                // Publishes the layout height after each added child; any failure is ignored.
                MessagingCenter.Send(this, "alturaValorEjeTemperatura", parentLayout.Height);
            }
            catch (Exception)
            {

            }
        }

        private void activarGuardar(object sender, EventArgs e)
        {
            MaquinaModel.HMIParametrosClass parametro = new MaquinaModel.HMIParametrosClass();

            // Only Entry senders trigger a message; a null command parameter becomes an empty
            // HMIParametrosClass, so subscribers never get null.
            if (sender.GetType() == typeof(Entry))
            {
                parametro = (MaquinaModel.HMIParametrosClass)((Entry)sender).ReturnCommandParameter;
                MessagingCenter.Send(this, "activarGuardar", parametro ?? new MaquinaModel.HMIParametrosClass());

            }
        }
    }
}
