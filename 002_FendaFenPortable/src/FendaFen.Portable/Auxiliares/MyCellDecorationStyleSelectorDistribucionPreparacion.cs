/*
 * Picks a cell decoration for a data grid row from how many OF entries the row's item holds. More
 * than one entry gives Style1, and one or none gives Style2. A null item gets a fresh, empty
 * style.
 */
using System.Collections.Generic;
using FendaFen.Portable.Models.MaquinaModels;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares
{
    public class MyCellDecorationStyleSelectorDistribucionPreparacion : DataGridStyleSelector
    {
        public override DataGridCellDecorationStyle GetStyle(object item)
        {
            if (item != null)
            {
                // The row item must be a DataGridRow whose Item is a List<OF>; otherwise the cast
                // throws. For example, a list of 2 OFs gets Style1 and a list of 1 gets Style2.
                if (((List<OF>)(((DataGridRow)item).Item)).Count > 1)
                {
                   return this.Style1;
                }
                else
                {
                   return this.Style2;
                }
            }
            else
            {
                return new DataGridCellDecorationStyle();
            }
        }

        public DataGridCellDecorationStyle Style1 { get; set; }
        public DataGridCellDecorationStyle Style2 { get; set; }
    }
}
