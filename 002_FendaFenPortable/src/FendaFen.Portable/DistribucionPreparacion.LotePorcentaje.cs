/*
 * Builds, in code, the visual trees for two list item templates of DistribucionPreparacion: one
 * shows a row's lote as a label, the other a numeric entry for its porcentaje. Each
 * LoadDataTemplate call returns a new Grid whose bindings resolve against the item's
 * BindingContext. The percentage template reads resources from the owning page through root and
 * sends every text edit to the page's ValueChangeCheck handler, so root must be assigned before
 * that template is loaded.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable  {
	public partial class DistribucionPreparacion : ContentPage  {

        private sealed partial class PlantillaLote
        {
            internal object[] parentValues;
            internal DistribucionPreparacion root;

            internal object LoadDataTemplate()
            {
                BindingExtension be;
                Label label;
                Grid grid;

                grid = new Grid();
                // A separate name scope per created grid keeps element names from colliding
                // between repeated list items.
                NameScope.SetNameScope(grid, new NameScope());
                label = new Label
                {
                    Margin = new Thickness(0,15,5,0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start
                };
                be = new BindingExtension
                {
                    Path = "lote"
                };
                // The binding has no Source, so the label text follows whichever item the grid is
                // bound to.
                label.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)be).ProvideValue(null));
                grid.Children.Add(label);
                return grid;
            }
        }

        private sealed class PlantillaPorcentaje
        {
            internal object[] parentValues;
            internal DistribucionPreparacion root;

            internal object LoadDataTemplate()
            {
                BindingExtension be;
                Grid grid;

                grid = new Grid();
                NameScope.SetNameScope(grid, new NameScope());
                Telerik.XamarinForms.Input.RadEntry p_entryMasedit = new Telerik.XamarinForms.Input.RadEntry
                {
                    Margin = new Thickness(5),
                    FontSize = 20,
                    BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.20)
                };
                // The cast throws if the page resource under this key is missing or of another
                // type; the same holds for the style read below.
                p_entryMasedit.BorderStyle = (Telerik.XamarinForms.Input.BorderStyle)root.ObtenerRecurso("border-entry_key");
                p_entryMasedit.HorizontalOptions = LayoutOptions.FillAndExpand;
                p_entryMasedit.HorizontalTextAlignment = TextAlignment.Start;
                be = new BindingExtension();
                be.Path = "porcentaje_editable";
                // Items whose porcentaje_editable is false still show the value but cannot be
                // edited.
                p_entryMasedit.SetBinding(VisualElement.IsEnabledProperty, ((IMarkupExtension<BindingBase>)be).ProvideValue(null));
                p_entryMasedit.Keyboard = Keyboard.Numeric;
                // Values set directly on the entry outrank setters from this style, so the style
                // only supplies properties not set here.
                p_entryMasedit.Style = (Style)root.ObtenerRecurso("valores-listado_key_entry");
                be = new BindingExtension();
                be.Path = "porcentaje";
                p_entryMasedit.SetBinding(Telerik.XamarinForms.Input.RadEntry.TextProperty, ((IMarkupExtension<BindingBase>)be).ProvideValue(null));
                p_entryMasedit.TextColor = Color.White;
                // Every created entry subscribes the same page handler, so one method handles
                // edits from all rows.
                p_entryMasedit.TextChanged += root.ValueChangeCheck;
                p_entryMasedit.VerticalOptions = LayoutOptions.Center;
                // While the bound porcentaje matches "0" the entry is hidden; when the value
                // changes, the trigger restores IsVisible.
                var c = new DataTrigger(typeof(Telerik.XamarinForms.Input.RadEntry))
                {
                    Binding = new Xamarin.Forms.Binding("porcentaje"),
                    Value = "0"
                };
                c.Setters.Add(new Setter { Property = Xamarin.Forms.VisualElement.IsVisibleProperty, Value = new Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("false") });
                p_entryMasedit.Triggers.Add(c);

                grid.Children.Add(p_entryMasedit);
                return grid;
            }
        }

        private sealed partial class PlantillaListado
        {
            internal object[] parentValues;
            internal DistribucionPreparacion root;
        }

    }
}
