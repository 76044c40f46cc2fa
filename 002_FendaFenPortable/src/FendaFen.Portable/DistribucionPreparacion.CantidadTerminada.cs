/*
 * Builds the finished-quantity cell of a row as two numeric inputs stacked in the same grid cell,
 * both two-way bound to the row's cantidadTerminada. The page-level LimitarCantidades flag makes
 * exactly one of them visible: the free one when it is false, the capped one when it is true. Both
 * inputs get the same triggers, and the control templates come from page or application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Input;
using Xamarin.Essentials;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable
{
    public partial class DistribucionPreparacion : ContentPage
    {
        // Row cell with the finished-quantity inputs: one free, one capped at the remaining pieces.
        private View CrearPlantillaCantidadTerminada()
        {
            // Neither input sets a row or column other than 0, so they overlap, which works
            // because visibility keeps only one on screen.
            var grid = new Grid();

            var cantidadLibre = new RadNumericInput
            {
                WidthRequest = 125,
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0,
                Margin = new Thickness(10, 0, 10, 0)
            };
            cantidadLibre.SetBinding(RadNumericInput.ValueProperty, new Binding("cantidadTerminada", BindingMode.TwoWay));
            // The inverse converter makes this input visible exactly when the capped input below
            // is hidden.
            cantidadLibre.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("BindingContext.LimitarCantidades", converter: (IValueConverter)BuscarRecurso("InverseBoolConverter"), source: main));
            cantidadLibre.Step = 1;
            cantidadLibre.ControlTemplate = (ControlTemplate)BuscarRecurso("OriginalRadNumericInputControlTemplatePequeño");
            AgregarDisparadores(cantidadLibre);
            grid.Children.Add(cantidadLibre);

            var cantidadLimitada = new RadNumericInput
            {
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0,
                WidthRequest = 125,
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetColumn(cantidadLimitada, 0);
            cantidadLimitada.SetBinding(RadNumericInput.ValueProperty, new Binding("cantidadTerminada", BindingMode.TwoWay));
            // The maximum follows the row's piezasRestantes, so with 5 pieces left the input stops
            // at 5.
            cantidadLimitada.SetBinding(RadNumericInput.MaximumProperty, new Binding("piezasRestantes"));
            cantidadLimitada.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.LimitarCantidades", source: main));
            cantidadLimitada.Step = 1;
            cantidadLimitada.ControlTemplate = (ControlTemplate)BuscarRecurso("OriginalRadNumericInputControlTemplatePequeño");
            AgregarDisparadores(cantidadLimitada);
            grid.Children.Add(cantidadLimitada);

            return grid;
        }

        private void AgregarDisparadores(RadNumericInput entrada)
        {
            // The DataTrigger converts "True" to the bound property's type, so a true
            // ImputarCantidadesTotales on the page matches it.
            var imputarTotales = new DataTrigger(typeof(RadNumericInput))
            {
                Binding = new Binding("BindingContext.ImputarCantidadesTotales", source: main),
                Value = "True"
            };
            // A Binding used as a setter value is applied as a binding, so the minimum tracks the
            // row's contadorTotalOperacionManual while the trigger is active.
            imputarTotales.Setters.Add(new Setter
            {
                Property = RadNumericInput.MinimumProperty,
                Value = new Binding("contadorTotalOperacionManual")
            });
            entrada.Triggers.Add(imputarTotales);

            var conNumeroSerie = new DataTrigger(typeof(RadNumericInput))
            {
                Binding = new Binding("nSerie_visible"),
                Value = "True"
            };
            // Rows showing a serial number get a disabled, dimmed quantity input.
            conNumeroSerie.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            conNumeroSerie.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            entrada.Triggers.Add(conNumeroSerie);
        }

        private object BuscarRecurso(string clave)
        {
            // Page resources take precedence over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(clave, out var recurso))
                return recurso;
            return Application.Current.Resources[clave];
        }
    }
}
