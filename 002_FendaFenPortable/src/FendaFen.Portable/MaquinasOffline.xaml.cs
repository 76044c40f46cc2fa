/*
 * Code-behind for a Xamarin.Forms page that shows one machine's data, built from the MaquinaData
 * passed to it. The constructor sets up the parameter list template, creates the view model as
 * binding context and colors two charts by the machine's process type. When the page appears, the
 * view model's onAppearing runs on a background thread. When it disappears, the page hides its
 * loading popup and calls onDisappearing. Editing an Entry sends an "activarGuardar" message that
 * carries that entry's parameter.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Common;
using System.Net.Http;
using static Telerik.XamarinForms.Primitives.RadSideDrawer;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using FendaFen.Portable.Services;
using FendaFen.Portable.ViewModels.Maquinas;
using Telerik.XamarinForms.Chart;
using FendaFen.Portable.Models.MaquinaModel;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using Plugin.Connectivity;
using System.ComponentModel.Design;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MaquinasOffline : ContentPage
    {
        MaquinaOfflineViewModel vm;

        /// <summary>
        /// Maps a process type id to a chart fill color for keys 1 to 8, with 7 and 8 sharing a
        /// color; any other id makes loadChartColors throw KeyNotFoundException.
        /// </summary>
        Dictionary<int, Color> proceso2Color = new Dictionary<int, Color>()
        {
            { 1, Color.FromHex("#00D6BE") },
            { 2, Color.FromHex("#E7CB68") },
            { 3, Color.FromHex("#096844") },
            { 4, Color.FromHex("#99AFC6") },
            { 5, Color.FromHex("#CF8729") },
            { 6, Color.FromHex("#D33737") },
            { 7, Color.FromHex("#424242") },
            { 8, Color.FromHex("#424242") }
        };

        public MaquinasOffline(MaquinaModel.MaquinaData datosMaquina)
        {
            InitializeComponent();
            // Each parameter row is built by PlantillaParametro, which is given this page as its
            // root.
            listaParametros.ItemTemplate = new DataTemplate(new PlantillaParametro { root = this }.LoadDataTemplate);
            // The view model must exist before loadChartColors, which reads vm.maquinaActual.
            vm = new MaquinaOfflineViewModel(datosMaquina);
            BindingContext = vm;
            int reference = (int)(Application.Current.MainPage.Height*0.9);
            int reference2 = (int)(Application.Current.MainPage.Width*0.85);
            loadChartColors();

        }
        private void loadChartColors()
        {

            // Clearing first leaves exactly two palette entries: the first value is drawn in the
            // process color and the second in dark gray.
            colorPorcentajeLote.Palette.Entries.Clear();
            this.colorPorcentajeLote.Palette.Entries.Add(new PaletteEntry() { FillColor = proceso2Color[this.vm.maquinaActual.idProcesos_Tipo] });
            this.colorPorcentajeLote.Palette.Entries.Add(new PaletteEntry() { FillColor = Color.FromHex("#333333") });
            colorPorcentajePieza.Palette.Entries.Clear();
            this.colorPorcentajePieza.Palette.Entries.Add(new PaletteEntry() { FillColor = proceso2Color[this.vm.maquinaActual.idProcesos_Tipo] });
            this.colorPorcentajePieza.Palette.Entries.Add(new PaletteEntry() { FillColor = Color.FromHex("#333333") });
        }

        protected override void OnAppearing()
        {
            // This call is not awaited, so OnAppearing returns before loading finishes.
            loaderAppearing();
            base.OnAppearing();
        }

        public async Task loaderAppearing()
        {
            try
            {
                if (vm == null)
                    return;
                // Task.Run keeps vm.onAppearing off the UI thread, and any exception it raises is
                // caught and ignored below.
                await Task.Run(() =>
                {
                    vm.onAppearing();
                });
            }
            catch (Exception)
            {

            }
        }

        private void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            // Logging out is handed to the shared Maquinas object.
            Models.GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        protected override void OnDisappearing()
        {
            this.PopUpCargaStack.IsVisible = false;
            vm.onDisappearing();
        }

        void activarGuardar(object sender, EventArgs e)
        {

            // The exact type check means Entry subclasses send no message.
            if (sender.GetType() == typeof(Entry))
            {
                var entry = (Entry)sender;
                var param = (HMIParametrosClass)entry.ReturnCommandParameter;
                // A null parameter is replaced by a new empty HMIParametrosClass, so subscribers
                // always receive an object.
                MessagingCenter.Send(this, "activarGuardar", param == null ? new HMIParametrosClass() : param);
            }
        }


    }
}
