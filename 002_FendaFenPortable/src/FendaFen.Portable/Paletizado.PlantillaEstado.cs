/*
 * Builds, in code, a status indicator whose look is chosen by the bound "estado" value, using two
 * overlapping views in one grid cell. A 35-unit Path and an icon-font Label both start hidden.
 * Data triggers on "estado" show the Path for "1" to "4" and the Label for "5" and "6", changing
 * fill, geometry, colour or glyph as needed. Any other value matches no trigger, so the cell stays
 * empty. Each call creates new controls, so the returned grid is never shared.
 */
namespace FendaFen.Portable
{
    using Xamarin.Forms;
    using Xamarin.Forms.Shapes;

    public partial class Paletizado : ContentPage
    {
        private static object LoadEstadoTemplate()
        {
            // One converter parses the default geometry and the alternative geometries that the
            // state 3 and 4 triggers set.
            var geometryConverter = new PathGeometryConverter();

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };

            // The defaults are the state 1 look: the base geometry filled with #058267.
            // Stretch.Fill scales the 14-unit path data to the 35x35 request.
            var path = new Path
            {
                Aspect = Stretch.Fill,
                Data = (Geometry)geometryConverter.ConvertFromInvariantString("M14 7C14 10.866 10.866 14 7 14C3.13401 14 0 10.866 0 7C0 3.13401 3.13401 0 7 0C10.866 0 14 3.13401 14 7Z"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Fill = new SolidColorBrush(Color.FromHex("#058267")),
                WidthRequest = 35d,
                HeightRequest = 35d,
                IsVisible = false
            };

            // Triggers compare the bound value with these string literals. When the value stops
            // matching, Xamarin restores what the setters changed, so the Path goes back to hidden
            // with its default fill and geometry.
            path.Triggers.Add(new DataTrigger(typeof(Path))
            {
                Binding = new Binding("estado"),
                Value = "1",
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });

            // State 2 keeps the default geometry and only recolours it.
            path.Triggers.Add(new DataTrigger(typeof(Path))
            {
                Binding = new Binding("estado"),
                Value = "2",
                Setters =
                {
                    new Setter { Property = Shape.FillProperty, Value = new SolidColorBrush(Color.FromHex("#D99F54")) },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });

            path.Triggers.Add(new DataTrigger(typeof(Path))
            {
                Binding = new Binding("estado"),
                Value = "3",
                Setters =
                {
                    new Setter
                    {
                        // For state 3, this swaps in a geometry made of two closed subpaths, drawn
                        // in grey.
                        Property = Path.DataProperty,
                        Value = geometryConverter.ConvertFromInvariantString("M7 13C10.3137 13 13 10.3137 13 7C13 3.68629 10.3137 1 7 1C3.68629 1 1 3.68629 1 7C1 10.3137 3.68629 13 7 13ZM7 14C10.866 14 14 10.866 14 7C14 3.13401 10.866 0 7 0C3.13401 0 0 3.13401 0 7C0 10.866 3.13401 14 7 14Z")
                    },
                    new Setter { Property = Shape.FillProperty, Value = new SolidColorBrush(Color.FromHex("#A2A2A2")) },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });

            path.Triggers.Add(new DataTrigger(typeof(Path))
            {
                Binding = new Binding("estado"),
                Value = "4",
                Setters =
                {
                    new Setter
                    {
                        // Every Path trigger also sets IsVisible, because the base value is false.
                        Property = Path.DataProperty,
                        Value = geometryConverter.ConvertFromInvariantString("M13 7C13 10.3137 10.3137 13 7 13C5.80784 13 4.69689 12.6523 3.76302 12.0528L7 7L10.237 1.9472C11.8989 3.01408 13 4.87845 13 7ZM14 7C14 10.866 10.866 14 7 14C3.13401 14 0 10.866 0 7C0 3.13401 3.13401 0 7 0C10.866 0 14 3.13401 14 7Z")
                    },
                    new Setter { Property = Shape.FillProperty, Value = new SolidColorBrush(Color.FromHex("#007A80")) },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });

            // The Path and Label share one cell. No value makes both of them visible, so at most
            // one shows.
            grid.Children.Add(path);

            // The initial Text and TextColor never appear, because the Label is visible only while
            // a state 5 or 6 trigger overrides both.
            var label = new Label
            {
                FontFamily = "FontIcono",
                FontSize = 35d,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "\uE984",
                TextColor = Color.FromHex("#058267"),
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            label.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("estado"),
                Value = "6",
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#22b1b2") },
                    new Setter { Property = Label.TextProperty, Value = "\uE909" },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });

            label.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("estado"),
                Value = "5",
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#A2A2A2") },
                    new Setter { Property = Label.TextProperty, Value = "\uE92E" },
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });

            grid.Children.Add(label);

            return grid;
        }
    }
}
