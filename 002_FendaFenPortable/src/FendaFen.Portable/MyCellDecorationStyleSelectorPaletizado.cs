/*
 * Picks one of two border styles per grid cell, so cells whose row item is a PaletizadoModel
 * alternate by that model's index, with Style1 as the fallback.
 */
using FendaFen.Portable.Models.Paletizado;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    public class MyCellDecorationStyleSelectorPaletizado : DataGridStyleSelector
    {
        public DataGridBorderStyle Style1 { get; set; }
        public DataGridBorderStyle Style2 { get; set; }

        public override DataGridStyle SelectStyle(object item, Xamarin.Forms.BindableObject container)
        {
            DataGridCellInfo dataGridCellInfo = item as DataGridCellInfo;
            if (dataGridCellInfo != null)
            {
                PaletizadoModel model = dataGridCellInfo.Item as PaletizadoModel;
                if(model != null)
                {
                    // Even index gives Style1 and odd gives Style2, e.g. index 3 gives 3 % 2 == 1,
                    // so Style2; negative odd values give -1 and also get Style2.
                    if(model.index%2 == 0)
                    {
                        return Style1;
                    } else
                    {
                        return Style2;
                    }
                } else
                {
                    // Row items of any other type get Style1.
                    return Style1;
                }

            }
            // Style1 is also returned when the item isn't a DataGridCellInfo.
            return Style1;


        }
    }
}
