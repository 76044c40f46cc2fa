/*
 * Builds list-row templates that show either the "colada" or the "lote" text of each item; both
 * templates share one cell builder that binds the label to the given path and greys out rows whose
 * idEstado is "5".
 */
using Xamarin.Forms;

namespace FendaFen.Portable {
    public partial class AsignarOF_nSerie_colada_lote : ContentPage {
        private static DataTemplate CrearPlantillaColada () {
            // The lambda runs once per displayed item, so every row gets its own grid, label and
            // trigger.
            return new DataTemplate (() => CrearCeldaTexto ("colada"));
        }

        private static DataTemplate CrearPlantillaLote () {
            return new DataTemplate (() => CrearCeldaTexto ("lote"));
        }

        private static Grid CrearCeldaTexto (string ruta) {
            var grid = new Grid {
                HorizontalOptions = LayoutOptions.Center
            };

            // While the bound idEstado equals "5", the row is disabled and drawn at 60% opacity;
            // when it stops matching, the setters revert.
            var trigger = new DataTrigger (typeof (Grid)) {
                Binding = new Binding ("idEstado"),
                Value = "5"
            };
            trigger.Setters.Add (new Setter {
                Property = VisualElement.IsEnabledProperty,
                Value = false
            });
            trigger.Setters.Add (new Setter {
                Property = VisualElement.OpacityProperty,
                Value = 0.6
            });
            grid.Triggers.Add (trigger);

            var label = new Label ();
            Grid.SetRow (label, 0);
            label.Margin = new Thickness (0, 15, 5, 0);
            label.FontSize = 20;
            label.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // ruta is a binding path resolved against each row's own binding context.
            label.SetBinding (Label.TextProperty, ruta);
            grid.Children.Add (label);

            return grid;
        }
    }
}
