/*
 * Builds a two-row cell template that shows the bound "TProc" text above a blank spacer, and
 * supplies a style selector that picks a cell border style from the row's idTipoProceso. The
 * template factory is private to the Perdidas page, while the selector is a separate public class
 * whose ten style properties must be assigned before the grid asks it for styles. Rows with
 * idTipoProceso 1 through 9 get the matching numbered style, and any other row or cell gets
 * NormalStyle.
 */
#pragma warning disable
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Telerik.XamarinForms.DataGrid;
	using FendaFen.Portable.Models;

	public partial class Perdidas : ContentPage
	{
        private static DataTemplate CreateTipoProcesoTemplate()
        {
            // The lambda runs for each cell the template creates, so every cell gets its own Grid
            // and labels rather than sharing one instance.
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                var tipoProcesoLabel = new Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(tipoProcesoLabel, 0);
                // "TProc" resolves against the cell's binding context, so the label shows that
                // property of the row item.
                tipoProcesoLabel.SetBinding(Label.TextProperty, "TProc");
                grid.Children.Add(tipoProcesoLabel);

                // Holds a single space so the label still takes a line of height, and its bottom
                // margin of 15 pads the cell.
                var espacioLabel = new Label
                {
                    Margin = new Thickness(0, 0, 5, 15),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start,
                    Text = " "
                };
                Grid.SetRow(espacioLabel, 1);
                grid.Children.Add(espacioLabel);

                return grid;
            });
        }
    }

    public class MyCellDecorationStyleSelector : DataGridStyleSelector
    {
        /// <summary>
        /// A style left unassigned stays null, and the selector then returns null for the rows
        /// mapped to it.
        /// </summary>
        public DataGridBorderStyle NormalStyle { get; set; }
        public DataGridBorderStyle SeleccionableStyle1 { get; set; }
        public DataGridBorderStyle SeleccionableStyle2 { get; set; }
        public DataGridBorderStyle SeleccionableStyle3 { get; set; }
        public DataGridBorderStyle SeleccionableStyle4 { get; set; }
        public DataGridBorderStyle SeleccionableStyle5 { get; set; }
        public DataGridBorderStyle SeleccionableStyle6 { get; set; }
        public DataGridBorderStyle SeleccionableStyle7 { get; set; }
        public DataGridBorderStyle SeleccionableStyle8 { get; set; }
        public DataGridBorderStyle SeleccionableStyle9 { get; set; }

        /// <summary>
        /// For example, a row with idTipoProceso 4 returns SeleccionableStyle4, while 0 or 10 falls
        /// through to NormalStyle.
        /// </summary>
        public override DataGridStyle SelectStyle(object item, BindableObject container)
        {
            var dataGridCellInfo = item as DataGridCellInfo;
            if (dataGridCellInfo != null )
            {
                // The as cast yields null for any other row type, which sends that cell to
                // NormalStyle.
                var model = dataGridCellInfo.Item as Models.PerdidasModel.ItemAsignOperacionesNew;
                if (model != null )
                {
                    if(model.idTipoProceso == 1)
                    {
                        return SeleccionableStyle1;
                    }
                    else if (model.idTipoProceso == 2)
                    {
                        return SeleccionableStyle2;
                    }
                    else if (model.idTipoProceso == 3)
                    {
                        return SeleccionableStyle3;
                    }
                    else if (model.idTipoProceso == 4)
                    {
                        return SeleccionableStyle4;
                    }
                    else if (model.idTipoProceso == 5)
                    {
                        return SeleccionableStyle5;
                    }
                    else if (model.idTipoProceso == 6)
                    {
                        return SeleccionableStyle6;
                    }
                    else if (model.idTipoProceso == 7)
                    {
                        return SeleccionableStyle7;
                    }
                    else if (model.idTipoProceso == 8)
                    {
                        return SeleccionableStyle8;
                    }
                    else if (model.idTipoProceso == 9)
                    {
                        return SeleccionableStyle9;
                    }
                    else
                    {
                        return NormalStyle;
                    }
                }
                else
                {
                    return NormalStyle;
                }
            }
            // Reached when the item passed in is not a DataGridCellInfo.
            return NormalStyle;
        }
    }
}
