/*
 * Marks an OF row whose count of existing preparations is known and differs from its planned count
 * by returning Style2. Every other row gets Style1. A null item gets a fresh, empty style.
 */
using FendaFen.Portable.Models.MaquinaModels;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable.Auxiliares
{
    public class MyCellDecorationStyleSelectorDistribucionPreparacionLineasOF : DataGridStyleSelector
    {
        public override DataGridCellDecorationStyle GetStyle(object item)
        {
            if (item != null)
            {
                OF itemOF = ((OF)(((DataGridRow)item).Item));

                // Both a null and an empty NumPrepExistentes fall to Style1. For example, "2"
                // against "3" gives Style2, and "3" against "3" gives Style1.
                if ((itemOF.NumPrepExistentes != null) && (itemOF.NumPrepExistentes != "") 
                    && (itemOF.NumPrepExistentes != itemOF.NumPreparaciones))
                {
                    return this.Style2;
                }
                else
                {
                    return this.Style1;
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
