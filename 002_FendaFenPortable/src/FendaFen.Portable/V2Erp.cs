/*
 * Gathers small screen helpers: an icon glyph, the general-parameter enum, a grid helper that sets
 * how many decimals numeric columns show, two empty control subclasses and a parameter dictionary
 * for a grid source. The decimal count for a grid comes from the Decimales table, looked up by
 * parameter.
 */
using System.Collections.Generic;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;

namespace FendaFen.Portable.V2Erp
{
    public static class IconFont
    {
        public const string MenuHamburguesa = "\u2261";
    }

    public static class Enumerados
    {
        public enum EnumParametrosGenerales
        {
            DECIUNID
        }
    }

    public static class GridHelper
    {
        public static List<DataGridColumn> HMICantidadesColumns = new List<DataGridColumn>();

        // Decimales con los que se muestra cada parámetro general.
        public static Dictionary<Enumerados.EnumParametrosGenerales, int> Decimales = new Dictionary<Enumerados.EnumParametrosGenerales, int>
        {
            { Enumerados.EnumParametrosGenerales.DECIUNID, 0 }
        };

        /// <summary>
        /// Applies the same format to every numeric column of the grid and leaves other columns
        /// unchanged. For example, DECIUNID maps to 0 and gives "{0:N0}". A parameter missing from
        /// Decimales throws KeyNotFoundException.
        /// </summary>
        public static void setParameterDecimaPrecision(Enumerados.EnumParametrosGenerales parametro, RadDataGrid grid)
        {
            foreach (var columna in grid.Columns.OfType<DataGridNumericalColumn>())
            {
                columna.CellContentFormat = "{0:N" + Decimales[parametro] + "}";
            }
        }
    }

    public class EntryControl : Entry
    {
    }

    public class DatePickerControl : DatePicker
    {
    }
}

namespace FendaFen.Portable.V2Erp.Models
{
    public class EditarHMICantidadesDeGridSource
    {
        public Dictionary<string, string> Parametros { get; set; } = new Dictionary<string, string>();
    }
}
