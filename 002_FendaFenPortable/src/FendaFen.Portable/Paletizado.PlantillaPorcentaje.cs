/*
 * Builds in code the cell template for the percentage column of the palletizing page. Each call
 * creates a grid holding one numeric entry whose text and enabled state come from the bound item's
 * "porcentaje" and "porcentaje_editable" values. Styles are looked up by key, first in the
 * enclosing elements and then in the application resources. Every edit is reported to the owning
 * page.
 */
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    /// <summary>
    /// Clase que muestra el paletizado
    /// </summary>
	public partial class Paletizado : ContentPage
	{
        private sealed partial class PlantillaPorcentaje
        {
            /// <summary>
            /// Elements searched in order by FindResource. It must be set before LoadDataTemplate
            /// runs, because the loop iterates it directly.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Owning page. It must be set before LoadDataTemplate, which subscribes its handler to
            /// each entry.
            /// </summary>
            internal Paletizado root;

            internal object LoadDataTemplate()
            {
                Grid grid = new Grid();

                RadEntry radEntry = new RadEntry();
                radEntry.Margin = new Thickness(5);
                radEntry.SetValue(RadEntry.FontSizeProperty, 20d);
                radEntry.BackgroundColor = new Color(0, 0, 0, 0.2);
                radEntry.BorderStyle = (BorderStyle)FindResource("border-entry_key");
                radEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                radEntry.SetValue(RadEntry.HorizontalTextAlignmentProperty, TextAlignment.Start);
                radEntry.SetBinding(VisualElement.IsEnabledProperty, "porcentaje_editable");
                radEntry.SetValue(RadEntry.KeyboardProperty, Keyboard.Numeric);
                radEntry.Style = (Style)FindResource("valores-listado_key_entry");
                radEntry.SetBinding(RadEntry.TextProperty, "porcentaje");
                radEntry.SetValue(RadEntry.TextColorProperty, Color.White);
                // Each created entry adds the same page handler, so a text change in any row
                // reaches root.ValueChangeCheck.
                radEntry.TextChanged += this.root.ValueChangeCheck;
                radEntry.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(radEntry);

                return grid;
            }

            private object FindResource(string key)
            {
                object value;
                // The first parent whose own dictionary holds the key wins. Entries that are not
                // visual elements are skipped.
                foreach (object parent in this.parentValues)
                {
                    VisualElement element = parent as VisualElement;
                    if (element != null && element.Resources.TryGetValue(key, out value))
                        return value;
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;

                // A key found nowhere yields null rather than throwing.
                return null;
            }
        }

        private sealed partial class PlantillaAccion
        {
            internal object[] parentValues;
            internal Paletizado root;

            public PlantillaAccion()
            {
            }
        }
    }
}
