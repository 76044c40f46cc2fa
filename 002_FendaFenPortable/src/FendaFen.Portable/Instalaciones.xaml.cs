/*
 * Shows a machine's installations and parameters. The constructor builds the item templates, binds
 * the page to a view model created from the machine id, and sizes the popup image from the main
 * page size. Appearing is passed on to the view model, and layout and entry events are sent to
 * subscribers through MessagingCenter.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.ViewModels.Maquinas;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Instalaciones : ContentPage
    {
        InstalacionesViewModel vm;
        Dictionary<int, Color> proceso2Color;
        

        public Instalaciones(MaquinaModel.MaquinaData datosMaquina)
        {
            // Maps process numbers to display colours; processes 7 and 8 share one colour.
            proceso2Color = new Dictionary<int, Color> { { 1, Color.FromHex("#00D6BE") }, { 2, Color.FromHex("#E7CB68") }, { 3, Color.FromHex("#096844") }, { 4, Color.FromHex("#99AFC6") }, { 5, Color.FromHex("#CF8729") }, { 6, Color.FromHex("#D33737") }, { 7, Color.FromHex("#424242") }, { 8, Color.FromHex("#424242") } };
            
            InitializeComponent();
            // Passing a factory to DataTemplate builds a new view for each installation item.
            parentLayout.ItemTemplate = new DataTemplate(CrearPlantillaInstalacion);
            listaParametros.ItemTemplate = CrearPlantillaParametro();
            vm = new FendaFen.Portable.ViewModels.Maquinas.InstalacionesViewModel(datosMaquina.id);            
            BindingContext = vm;
               
            
                // Scales the height, turns a decimal comma into a dot and keeps the text before
                // the dot, so the value is truncated: a height of 813.3 gives 731.97, which
                // becomes 731.
                int alturaPantalla = int.Parse((Application.Current.MainPage.Height * 0.9).ToString().Replace(',', '.').Split('.')[0]);
                int anchoPantalla = int.Parse((Application.Current.MainPage.Width * 0.85).ToString().Replace(',', '.').Split('.')[0]);
                PopUpImage.HeightRequest = alturaPantalla;
                PopUpImage.WidthRequest = anchoPantalla;
        
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
          
            // Runs on every appearance, not only the first.
            vm.onAppearing();

        }
        private void HamburgetBtnPressed(object sender, EventArgs e)
        {           
           
            
            
        }
        private void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        private void parentLayout_ChildAdded(object sender, ElementEventArgs e)
        {
            try
            {
                // Sends the list height each time a child is added; any exception is ignored.
                MessagingCenter.Send(this, "alturaValorEjeTemperatura", parentLayout.Height);
            }
            catch
            {
            }
        }

        private void activarGuardar(object sender, EventArgs e)
        {
            // Only an Entry sender goes on; its ReturnCommandParameter carries the parameter.
            if (sender.GetType() == typeof(Entry))
            {
                MaquinaModel.HMIParametrosClass otro = new MaquinaModel.HMIParametrosClass();

                otro = (MaquinaModel.HMIParametrosClass)((Entry)sender).ReturnCommandParameter;
                // A null parameter is replaced by an empty instance, so subscribers never get
                // null.
                MessagingCenter.Send(this, "activarGuardar", otro ?? new MaquinaModel.HMIParametrosClass());
            }

        }

    }
}
