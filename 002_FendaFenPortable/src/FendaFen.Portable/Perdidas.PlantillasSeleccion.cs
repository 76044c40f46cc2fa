/*
 * Builds the DataTemplate factories that the Telerik data grid on this page uses for its selection
 * column header and cells, a justification icon and a two-line work-order reference. Each factory
 * lambda creates new controls every time the grid asks for one, so every header or cell gets its
 * own control and its own event handlers. Header checkboxes call Seleccionar_Todos, and cell
 * checkboxes keep the row's seleccionado flag in step while calling Comprobar_Seleccionados.
 * BuscarRecurso finds styles in page resources before application resources.
 */
using Newtonsoft.Json;
using System.Net.Http;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Perdidas : ContentPage
    {
        // Header of the selection column: checks or unchecks every row.
        private DataTemplate CrearPlantillaCabeceraSeleccion()
        {
            // The header checkbox always starts unchecked. Whatever Seleccionar_Todos does to the
            // rows does not change this box.
            return new DataTemplate(() =>
            {
                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    IsChecked = false,
                    Color = Color.White
                };
                checkBox.CheckedChanged += Seleccionar_Todos;
                return checkBox;
            });
        }

        // Cell of the selection column, bound to the row's selected flag.
        private DataTemplate CrearPlantillaCeldaSeleccion()
        {
            return new DataTemplate(() =>
            {
                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Color = Color.White
                };
                checkBox.CheckedChanged += Comprobar_Seleccionados;
                // TwoWay writes user clicks back into the row's seleccionado property.
                // CheckedChanged is raised whenever IsChecked changes, including when the binding
                // sets it, so Comprobar_Seleccionados can also run while rows are bound.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("seleccionado", BindingMode.TwoWay));
                return checkBox;
            });
        }

        // Icon shown only for rows that need a justification.
        private DataTemplate CrearPlantillaIconoJustificar()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Margin = new Thickness(0, 0, 5, 0),
                    FontFamily = "FontIcono",
                    FontSize = 40,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The style comes from BuscarRecurso and is null when the key is missing or the
                // value is not a Style. In that case the label keeps only the properties set here.
                label.Style = BuscarRecurso("iconos-grid-l") as Style;
                label.Text = "\uE962";
                label.TextColor = Color.White;
                label.VerticalTextAlignment = TextAlignment.Center;

                // For rows whose justificar value matches "false", the text turns transparent. The
                // icon is hidden but still takes its space, so the column layout stays the same.
                var trigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("justificar"),
                    Value = "false"
                };
                trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Transparent });
                label.Triggers.Add(trigger);
                return label;
            });
        }

        // Work-order reference split over two lines.
        private DataTemplate CrearPlantillaRefOFDosLineas()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                // The top margin on the first line and the bottom margin on the second pad the
                // pair as a block, with no gap between the two lines.
                var primeraLinea = new Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(primeraLinea, 0);
                primeraLinea.SetBinding(Label.TextProperty, new Binding("refOFPrimeraLinea"));
                grid.Children.Add(primeraLinea);

                var segundaLinea = new Label
                {
                    Margin = new Thickness(0, 0, 5, 15),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(segundaLinea, 1);
                segundaLinea.SetBinding(Label.TextProperty, new Binding("refOFSegundaLinea"));
                grid.Children.Add(segundaLinea);

                return grid;
            });
        }

        /// <summary>
        /// Page-level entries win over application-level ones with the same key. Either Resources
        /// collection may be null, and that case is skipped.
        /// </summary>
        private object BuscarRecurso(string clave)
        {
            object valor;
            if (Resources != null && Resources.TryGetValue(clave, out valor))
                return valor;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(clave, out valor))
                return valor;
            return null;
        }
    }
}
