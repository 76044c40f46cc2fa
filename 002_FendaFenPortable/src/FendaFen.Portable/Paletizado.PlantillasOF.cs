/*
 * Builds Xamarin.Forms list templates: each template creates a fresh Grid of 20-point labels bound
 * by property path, and the machine template adds a 50x50 image. The image source is converted by
 * a converter found by key in page resources first, then in application resources.
 */
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class Paletizado : ContentPage
    {
        private DataTemplate CreateOrderReferenceTemplate()
        {
            // The factory lambda runs for each displayed item, so every item gets its own Grid and
            // labels.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // The three reference lines stack in rows 0 to 2, with no margin.
                grid.Children.Add(CreateTemplateLabel(0, "refOFPrimeraLinea", false));
                grid.Children.Add(CreateTemplateLabel(1, "refOFSegundaLinea", false));
                grid.Children.Add(CreateTemplateLabel(2, "refOFTerceraLinea", false));
                return grid;
            });
        }

        private DataTemplate CreateSerialNumberTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.Children.Add(CreateTemplateLabel(0, "nSerie", true));
                return grid;
            });
        }

        private DataTemplate CreateMachineTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { Margin = new Thickness(20) };

                var image = new Image
                {
                    HeightRequest = 50,
                    WidthRequest = 50,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetColumn(image, 0);
                // If no converter is found this gets null, and the binding passes the bound value
                // through unconverted.
                image.SetBinding(Image.SourceProperty, new Binding("imgMaquina", converter: FindImageConverter()));
                grid.Children.Add(image);

                // Column 1 puts the name to the right of the image in column 0.
                var label = CreateTemplateLabel(0, "nombreMaquina", true);
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        private static Label CreateTemplateLabel(int row, string path, bool withMargin)
        {
            var label = new Label
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start
            };
            if (withMargin)
            {
                // Thickness order is left, top, right, bottom: 15 above and 5 to the right.
                label.Margin = new Thickness(0, 15, 5, 0);
            }
            Grid.SetRow(label, row);
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private IValueConverter FindImageConverter()
        {
            object converter;
            // A page-level resource wins over the application one. If the key exists but is not an
            // IValueConverter, `as` returns null without trying the application resources.
            if (Resources != null && Resources.TryGetValue("base64ToImageSourceConverter", out converter))
            {
                return converter as IValueConverter;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue("base64ToImageSourceConverter", out converter))
            {
                return converter as IValueConverter;
            }
            return null;
        }
    }
}
