/*
 * Builds a Xamarin.Forms page that takes its title from localized resources, turns on its data
 * form and data grid each time it appears, and offers two series templates. Both templates come
 * from one factory and differ only in background color. Each shows a white label bound to
 * "nSerie", styled by looking up a key in the page resources first and then the application
 * resources.
 */
using FendaFen.Portable.Helpers;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.ViewModels.Calidad;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calidad : ContentPage
    {
        public Calidad()
        {
            InitializeComponent();
            Title = Resx.AppResources.tituloInforme;
        }

        /// <summary>
        /// A getter runs the factory again, so every read returns a new DataTemplate.
        /// </summary>
        public DataTemplate PlantillaSerie => CrearPlantillaSerie(Color.Transparent);

        public DataTemplate PlantillaSerieResaltada => CrearPlantillaSerie(Color.FromRgb(54, 168, 132));

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Adds 10 units of padding left and right and 20 above and below, on iOS only.
                Padding = new Thickness(10, 20);
            }

            // Runs on every appearance, so the controls are enabled again each time the page
            // returns.
            NivelDetalle();
        }
        private void NivelDetalle()
        {
            tlRadDataForm.IsEnabled = true;
            tlRadDataGrid.IsEnabled = true;
        }

        private DataTemplate CrearPlantillaSerie(Color fondo)
        {
            return new DataTemplate(() =>
            {
                var contenedor = new StackLayout
                {
                    BackgroundColor = fondo,
                    HorizontalOptions = LayoutOptions.Start
                };

                var etiqueta = new Label
                {
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Start,
                    Style = BuscarEstilo("valores-listado_key"),
                    TextColor = Color.White
                };
                etiqueta.SetBinding(Label.TextProperty, "nSerie");

                contenedor.Children.Add(etiqueta);
                return contenedor;
            });
        }

        private Style BuscarEstilo(string clave)
        {
            // Returns null if neither dictionary has the key, or if the value found is not a
            // Style.
            if (Resources != null && Resources.TryGetValue(clave, out var estilo))
                return estilo as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(clave, out estilo))
                return estilo as Style;

            return null;
        }
    }
}
