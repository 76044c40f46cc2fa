/*
 * Builds the cell templates for a table of downloadable programs: a selection checkbox, the
 * program name, its version, and the operation name. Each method returns a DataTemplate whose
 * lambda creates new views for every item that uses it. The name, version and operation cells bind
 * label text by path to the item's "nombrePrograma", "version" and "nombreOperacion" properties,
 * while the checkbox binds nothing. The three text cells share one layout of a centered Grid with
 * margin 5 and font size 15.
 */
using FendaFen.Portable;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	public partial class VisorDescargarPrograma : ContentPage
	{
        /// <summary>
        /// The checkbox is centered and drawn white. No binding is set on it, so this template does
        /// not link its checked state to any item property.
        /// </summary>
        private static DataTemplate CrearPlantillaSeleccion()
        {
            // Because the template is built from a factory lambda, each item gets its own CheckBox
            // instance rather than one shared view.
            return new DataTemplate(() =>
            {
                var seleccion = new CheckBox
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Color = Color.White
                };
                return seleccion;
            });
        }

        private static DataTemplate CrearPlantillaNombrePrograma()
        {
            return new DataTemplate(() =>
            {
                var contenedor = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    Margin = new Thickness(5)
                };

                var lblNombre = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The grid declares no rows or columns, so row 0 is its single implicit cell.
                Grid.SetRow(lblNombre, 0);
                // The path is matched case-sensitively against the item's BindingContext. If the
                // item has no such property, the label's text stays unset.
                lblNombre.SetBinding(Label.TextProperty, new Binding("nombrePrograma"));
                contenedor.Children.Add(lblNombre);

                return contenedor;
            });
        }

        private static DataTemplate CrearPlantillaVersion()
        {
            return new DataTemplate(() =>
            {
                var contenedor = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    Margin = new Thickness(5)
                };

                // The prefix is fixed text with no binding, so every row shows the same "V".
                var lblPrefijo = new Label
                {
                    Text = "V",
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(lblPrefijo, 0);
                contenedor.Children.Add(lblPrefijo);

                // This label shares the prefix's single cell, so the two are layered. Its 20-unit
                // left margin shifts it right of the cell's start.
                var lblVersion = new Label
                {
                    FontSize = 15,
                    Margin = new Thickness(20, 0, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(lblVersion, 0);
                lblVersion.SetBinding(Label.TextProperty, new Binding("version"));
                contenedor.Children.Add(lblVersion);

                return contenedor;
            });
        }

        private static DataTemplate CrearPlantillaOperacion()
        {
            return new DataTemplate(() =>
            {
                var contenedor = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    Margin = new Thickness(5)
                };

                var lblOperacion = new Label
                {
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(lblOperacion, 0);
                // Only the operation's name is bound here, so any other data on the item is not
                // shown in this column.
                lblOperacion.SetBinding(Label.TextProperty, new Binding("nombreOperacion"));
                contenedor.Children.Add(lblOperacion);

                return contenedor;
            });
        }
    }
}
