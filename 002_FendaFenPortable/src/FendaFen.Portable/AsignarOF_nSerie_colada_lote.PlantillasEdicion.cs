/*
 * Builds two cell templates in code for the page's data grids, plus a style selector that
 * alternates cell borders by row. The edit template puts a white icon label in a centered grid.
 * Tapping it runs the CEditarLinea command from the BindingContext of the element named "main",
 * with the row's item as parameter. The name template shows the item's nombre.
 */
using Xamarin.Forms;
using FendaFen.Portable.Models;
using FendaFen.Portable.ViewModels.Planificado;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Auxiliares;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataGrid.Commands;
using FendaFen.Portable.Models.AsignarOF_nSerieModel;

namespace FendaFen.Portable
{
    public partial class AsignarOF_nSerie_colada_lote : ContentPage
    {
        private DataTemplate CreateEditarLineaTemplate()
        {
            // The factory runs for every cell the grid builds, so each cell gets its own grid, tap
            // recognizer and label.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.HorizontalOptions = LayoutOptions.Center;

                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.CEditarLinea", source: this.FindByName<object>("main")));
                // The "." path passes the row's own item as the parameter, so the command knows
                // which line was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tap);

                Label icono = new Label();
                icono.FontFamily = "FontIcono";
                object estilo;
                // Page resources are checked first, then the application's; if neither holds the
                // key, estilo stays null and the label gets no style.
                if (!Resources.TryGetValue("titulo_key", out estilo))
                    Application.Current.Resources.TryGetValue("titulo_key", out estilo);
                icono.Style = (Style)estilo;
                icono.HorizontalOptions = LayoutOptions.Center;
                icono.Text = "\uE97E";
                icono.TextColor = Color.White;
                icono.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(icono);

                return grid;
            });
        }

        private DataTemplate CreateNombreTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.HorizontalOptions = LayoutOptions.Center;

                Label nombre = new Label();
                Grid.SetRow(nombre, 0);
                nombre.Margin = new Thickness(0, 15, 5, 0);
                nombre.FontSize = 20;
                nombre.HorizontalOptions = LayoutOptions.StartAndExpand;
                nombre.SetBinding(Label.TextProperty, new Binding("nombre"));
                grid.Children.Add(nombre);

                return grid;
            });
        }
    }

    public class MyCellDecorationStyleSelectNSerie : DataGridStyleSelector
    {
        public DataGridBorderStyle Style1 { get; set; }
        public DataGridBorderStyle Style2 { get; set; }

        public override DataGridStyle SelectStyle(object item, BindableObject container)
        {
            if (item is DataGridCellInfo)
            {
                DataGridCellInfo info = (DataGridCellInfo)item;

                if (info.Item is AsignarOF_nSerieModel)
                {
                    AsignarOF_nSerieModel r = (AsignarOF_nSerieModel)info.Item;
                    // Index 4 gives Style1 and index 7 gives Style2; a negative odd index has
                    // remainder -1 and also gets Style2. Cells of other item types, and anything
                    // that is not a DataGridCellInfo, get Style1.
                    if ((r.index % 2) == 0)
                    {
                        return this.Style1;
                    }else
                        return this.Style2;
                }else
                    return this.Style1;
            }else
                return this.Style1;
            
        }
    }
}
