/*
 * Code-behind for a machining-machine page: the constructor builds the view model from the given
 * machine data, sizes the image popup from the main page size and colours two charts by the
 * machine's process type. Appearing and disappearing are forwarded to the view model, and a
 * parameter entry's value is checked before being broadcast through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Chart;
using FendaFen.Portable.ViewModels.Maquinas;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Models;
using System.Globalization;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaquinasMecanizado : ContentPage
    {
        private MaquinaMecanizadoViewModel vm;

        public MaquinasMecanizado(MaquinaData datosMaquina)
        {
            // Process-type ids 1 to 8 map to chart colours, with 7 and 8 sharing one; any other id
            // makes the lookup in loadChartColors throw.
            proceso2Color = new Dictionary<int, Color>{
                { 1,Color.FromHex( "#00D6BE" ) },
                { 2,Color.FromHex("#E7CB68")},
                { 3,Color.FromHex("#096844")},
                { 4,Color.FromHex("#99AFC6")},
                { 5,Color.FromHex("#CF8729")},
                { 6,Color.FromHex("#D33737")},
                { 7,Color.FromHex("#424242")},
                { 8,Color.FromHex("#424242")},
            };


            InitializeComponent();
            // Named elements such as listaParametros exist only after InitializeComponent, so the
            // row template is set here.
            listaParametros.ItemTemplate = new DataTemplate(CrearFilaParametro);

            vm = new MaquinaMecanizadoViewModel(datosMaquina);
            BindingContext = vm;

            // Keeps the whole-number part of 90% of the page height whatever the decimal
            // separator, e.g. 812.5 * 0.9 = 731.25 gives "731,25" or "731.25", then "731", then
            // 731.
            var height = int.Parse((Application.Current.MainPage.Height * 0.9).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
            var width = int.Parse((Application.Current.MainPage.Width * 0.85).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
            PopUpImage.HeightRequest = height;
            PopUpImage.WidthRequest = width;

            // Must run after vm is set, because the colours depend on vm.maquinaActual.
            loadChartColors();
        }

        private void loadChartColors()
        {

            // Entries are cleared first so the palette has exactly two: the process colour, then
            // dark grey.
            colorPorcentajeLote.Palette.Entries.Clear();
            colorPorcentajeLote.Palette.Entries.Add(new PaletteEntry() { FillColor = proceso2Color[vm.maquinaActual.idProcesos_Tipo] });
            colorPorcentajeLote.Palette.Entries.Add(new PaletteEntry() { FillColor = Color.FromHex("#333333") });

            colorPorcentajePieza.Palette.Entries.Clear();
            colorPorcentajePieza.Palette.Entries.Add(new PaletteEntry { FillColor = proceso2Color[vm.maquinaActual.idProcesos_Tipo] });
            colorPorcentajePieza.Palette.Entries.Add(new PaletteEntry { FillColor = Color.FromHex("#333333") });


        }


        protected override void OnAppearing()
        {
            // Not awaited, so base.OnAppearing runs without waiting for the view model's work on
            // the thread pool; exceptions from it are discarded.
            loaderAppearing();
            base.OnAppearing();
        }

        public async Task loaderAppearing()
        {
            try
            {
                if (vm == null) return;
                await Task.Run(() =>
                {
                    vm.onAppearing();
                });
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Delegates to the shared logout handler.
        /// </summary>
        void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        protected override void OnDisappearing()
        {
            PopUpCargaStack.IsVisible = false;
            vm.onDisappearing();
        }

        /// <summary>
        /// Entry senders only: the row's item is marked valid when valor parses as a decimal in the
        /// current culture, and is sent either way, e.g. "abc" goes out with isValido false.
        /// </summary>
        private void activarGuardar(object sender, EventArgs e)
        {
            var item = new HMIParametrosClass();

            if (sender.GetType() == typeof(Entry))
            {
                item = (HMIParametrosClass)((Entry)sender).ReturnCommandParameter;

                decimal myDec;
                if (item != null && decimal.TryParse(item.valor, out myDec))
                {
                    item.isValido = true;
                    MessagingCenter.Send(this, "activarGuardar", item);
                }
                else if (item != null)
                {
                    item.isValido = false;
                    MessagingCenter.Send(this, "activarGuardar", item);
                }
            }
        }




    }
}
