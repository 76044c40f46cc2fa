/*
 * Builds two series-row templates that differ only in background, transparent or green for the
 * selected row, each showing the item's nSerie in white.
 */
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Calidad : ContentPage
    {
        private const string EstiloValoresListado = "valores-listado_key";

        private static readonly Color ColorSerieSeleccionada = Color.FromRgb(54, 168, 132);

        public DataTemplate PlantillaSerie { get; } = CrearPlantillaSerie(Color.Transparent);

        public DataTemplate PlantillaSerieSeleccionada { get; } = CrearPlantillaSerie(ColorSerieSeleccionada);

        private static DataTemplate CrearPlantillaSerie(Color fondo)
        {
            // The lambda runs once per rendered item, so rows never share a Label or StackLayout.
            return new DataTemplate(() =>
            {
                var etiqueta = new Label
                {
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Start
                };
                // The style is looked up by key in the resources and is applied again if that
                // resource later changes.
                etiqueta.SetDynamicResource(VisualElement.StyleProperty, EstiloValoresListado);
                etiqueta.SetBinding(Label.TextProperty, "nSerie");
                // As a local value, white overrides any text color the style sets.
                etiqueta.TextColor = Color.White;

                var contenedor = new StackLayout
                {
                    BackgroundColor = fondo,
                    HorizontalOptions = LayoutOptions.Start
                };
                contenedor.Children.Add(etiqueta);
                return contenedor;
            });
        }
    }
}
