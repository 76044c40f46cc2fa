/*
 * Colours a preparation line by its state. A row whose PreparacionEspecifica is completed, or has
 * alerts, gets CompletadaStyle, and any other row gets SinCompletarStyle. A null item, or a row
 * with no PreparacionEspecifica, gets a fresh, empty style.
 */
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable.Auxiliares
{
    public class MyCellDecorationStyleSelectorDistribucionPreparacionLineaPreparacion : DataGridStyleSelector
    {
        public override DataGridCellDecorationStyle GetStyle(object item)
        {
            if (item != null)
            {
                // A row whose Item is null skips both branches and reaches the empty style at the
                // end of the method.
                if (((PreparacionEspecifica)(((DataGridRow)item).Item)) != null)
                {

                    // Completada is compared as text, so only "1" or "2" count as completed. For
                    // example, Completada "0" with ConAlertas false gives SinCompletarStyle, and
                    // "0" with ConAlertas true gives CompletadaStyle.
                    if (
                        ((((PreparacionEspecifica)(((DataGridRow)item).Item)).Completada == "1") || ((PreparacionEspecifica)(((DataGridRow)item).Item)).Completada == "2")
                        || ((PreparacionEspecifica)(((DataGridRow)item).Item)).ConAlertas == true
                        )
                    {
                        return this.CompletadaStyle;
                    }
                    else
                    {
                        return this.SinCompletarStyle;
                    }

                }

            }
            else
            {
                return new DataGridCellDecorationStyle();
            }

            return new DataGridCellDecorationStyle();
        }


        public DataGridCellDecorationStyle CompletadaStyle { get; set; }
        public DataGridCellDecorationStyle SinCompletarStyle { get; set; }
    }
}
