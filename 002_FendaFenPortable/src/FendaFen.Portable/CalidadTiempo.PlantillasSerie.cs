/*
 * Builds list item templates that show each series' nSerie value in white inside a stack. The
 * background is transparent normally and a fixed color when selected. Both variants share one
 * factory, and the label style is looked up in the page's resources before the application's.
 */
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class CalidadTiempo : ContentPage
    {
        private const string ClaveEstiloListado = "valores-listado_key";

        /// <summary>
        /// Opaque color (alpha 1) used only by the selected-item template.
        /// </summary>
        private static readonly Color ColorSerieSeleccionada = new Color(0.21176470816135406, 0.658823549747467, 0.5176470875740051, 1d);

        private DataTemplate CrearPlantillaSerie()
        {
            return CrearPlantillaSerie(Color.Transparent);
        }

        private DataTemplate CrearPlantillaSerieSeleccionada()
        {
            return CrearPlantillaSerie(ColorSerieSeleccionada);
        }

        private DataTemplate CrearPlantillaSerie(Color fondo)
        {
            // The factory runs per displayed item, so items never share views; fondo is captured
            // by the closure.
            return new DataTemplate(() =>
            {
                var etiqueta = new Label
                {
                    Margin = new Thickness(10d),
                    HorizontalOptions = LayoutOptions.Start,
                    Style = BuscarEstilo(ClaveEstiloListado)
                };
                etiqueta.SetBinding(Label.TextProperty, "nSerie");
                // Local value, so it overrides any text color the style sets.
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

        private Style BuscarEstilo(string clave)
        {
            object valor;
            // A key missing from page resources falls through to the application dictionary.
            if (Resources != null && Resources.TryGetValue(clave, out valor))
            {
                return (Style)valor;
            }
            return (Style)Application.Current.Resources[clave];
        }
    }
}
