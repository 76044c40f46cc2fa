/*
 * Builds the cell templates for this page's data grid columns. The selection column is a checkbox
 * bound two-way to each row's "seleccionado" flag and wired to Comprobar_Seleccionados. Both
 * serial-number columns reuse one text helper that differs only in the bound property and greys
 * out rows whose idEstado is "5".
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.ViewModels.Planificado;
using System.Drawing;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class AsignarOF_nSerie_colada_lote : ContentPage
    {
        // Plantilla de la columna de selección: casilla enlazada a "seleccionado"
        private DataTemplate CrearPlantillaSeleccion()
        {
            return new DataTemplate(() =>
            {
                var casilla = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Color = Xamarin.Forms.Color.White
                };
                // The handler is attached before the binding, so a new cell whose item is already
                // selected also raises Comprobar_Seleccionados.
                casilla.CheckedChanged += Comprobar_Seleccionados;
                // TwoWay writes each tick back to the row item's seleccionado.
                casilla.SetBinding(CheckBox.IsCheckedProperty, new Binding("seleccionado", BindingMode.TwoWay));
                return casilla;
            });
        }

        private DataTemplate CrearPlantillaNumeroSerie()
        {
            // Passes the row property path that the label binds to.
            return CrearPlantillaTextoConEstado("numeroSerie");
        }

        private DataTemplate CrearPlantillaNumeroSerieCliente()
        {
            return CrearPlantillaTextoConEstado("numeroSerieCliente");
        }

        // Celda de texto que se deshabilita y atenúa cuando idEstado vale "5"
        private DataTemplate CrearPlantillaTextoConEstado(string ruta)
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { HorizontalOptions = LayoutOptions.Center };

                // The trigger sits on the containing Grid, so its 0.6 opacity dims the whole cell,
                // label included.
                var disparador = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("idEstado"),
                    Value = "5"
                };
                disparador.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                disparador.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
                grid.Triggers.Add(disparador);

                var etiqueta = new Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(etiqueta, 0);
                // The path is resolved against the row item used as the cell's binding context.
                etiqueta.SetBinding(Label.TextProperty, new Binding(ruta));
                grid.Children.Add(etiqueta);

                return grid;
            });
        }
    }
}
