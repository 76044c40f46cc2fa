/*
 * Builds the item views for two list templates that show a series number. Each LoadDataTemplate
 * call returns a new StackLayout holding a white Label bound to "nSerie". The label's style is
 * found through BuscarEstilo, which looks in the resources of the elements in parentValues before
 * the application's resources. The two templates differ only in background colour, which lets a
 * selected row stand out.
 */
#pragma warning disable 1591

using Xamarin.Forms;

namespace FendaFen.Portable {
    public partial class Calidad_UltimasValidadas : ContentPage {
        private sealed partial class PlantillaValoresPieza1 {
            /// <summary>
            /// Checks parents in array order, so an earlier element's resource wins. Entries that
            /// are not VisualElements are skipped.
            /// </summary>
            private static Style BuscarEstilo(object[] parentValues, string key) {
                if (parentValues != null) {
                    foreach (object parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value)) {
                            // Throws InvalidCastException if the resource stored under the key is
                            // not a Style.
                            return (Style)value;
                        }
                    }
                }
                // Used when parentValues is null or no parent defines the key. The indexer throws
                // if the application resources lack the key too.
                return (Style)Application.Current.Resources[key];
            }

            internal sealed class PlantillaSerie {
                internal object[] parentValues;
                internal Calidad_UltimasValidadas root;
                public PlantillaSerie() {
                }

                /// <summary>
                /// Each call creates new controls, so every list row gets its own instances.
                /// </summary>
                internal object LoadDataTemplate() {
                    StackLayout stackLayout = new StackLayout();
                    stackLayout.BackgroundColor = Color.Transparent;
                    stackLayout.HorizontalOptions = LayoutOptions.Start;

                    Label label = new Label();
                    label.TextColor = Color.White;
                    label.HorizontalOptions = LayoutOptions.Start;
                    // Resolved against each row's BindingContext. If the item has no nSerie
                    // property, the text stays empty.
                    label.SetBinding(Label.TextProperty, "nSerie");
                    // Values set directly on the label, such as TextColor and Margin, take
                    // precedence over the style's setters.
                    label.Style = BuscarEstilo(parentValues, "valores-listado_key");
                    label.Margin = new Thickness(10.0);

                    stackLayout.Children.Add(label);
                    return stackLayout;
                }
            }

            internal sealed class PlantillaSerieSeleccionada {
                internal object[] parentValues;
                internal Calidad_UltimasValidadas root;
                public PlantillaSerieSeleccionada() {
                }

                internal object LoadDataTemplate() {
                    StackLayout stackLayout = new StackLayout();
                    // This colour is the only difference from PlantillaSerie.
                    stackLayout.BackgroundColor = Color.FromHex("#36A884");
                    stackLayout.HorizontalOptions = LayoutOptions.Start;

                    Label label = new Label();
                    label.TextColor = Color.White;
                    label.HorizontalOptions = LayoutOptions.Start;
                    label.SetBinding(Label.TextProperty, "nSerie");
                    label.Style = BuscarEstilo(parentValues, "valores-listado_key");
                    label.Margin = new Thickness(10.0);

                    stackLayout.Children.Add(label);
                    return stackLayout;
                }
            }
        }
    }
}

#pragma warning restore 1591
