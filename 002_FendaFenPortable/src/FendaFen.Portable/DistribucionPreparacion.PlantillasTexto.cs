/*
 * Builds data templates that each lay out a Grid of 20-point labels, with every label bound by
 * path to one property of the item being shown. A shared helper makes and places each label, and
 * the four template methods differ only in path, row, margin and alignment.
 */
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Input;
using FendaFen;
using Plugin.Media;
using Newtonsoft.Json;
using Xamarin.Forms;
using Plugin.LocalNotifications;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    public partial class DistribucionPreparacion : ContentPage
    {
        /// <summary>
        /// Grid.SetRow is an attached property, so it only takes effect once the label sits in a
        /// Grid. The path binds against the BindingContext the label inherits.
        /// </summary>
        private static Label CrearEtiquetaCelda(int fila, Thickness margen, LayoutOptions alineacion, string ruta)
        {
            var etiqueta = new Label
            {
                Margin = margen,
                FontSize = 20,
                HorizontalOptions = alineacion
            };
            Grid.SetRow(etiqueta, fila);
            etiqueta.SetBinding(Label.TextProperty, ruta);
            return etiqueta;
        }

        private static DataTemplate PlantillaColumnaOrden()
        {
            // The factory runs each time the template creates content, so every cell gets its own
            // Grid and labels instead of sharing one view.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // Only this column centres its value; the others start-align.
                grid.Children.Add(CrearEtiquetaCelda(0, new Thickness(0, 15, 5, 0), LayoutOptions.CenterAndExpand, "orden"));
                return grid;
            });
        }

        private static DataTemplate PlantillaColumnaRefOF2Lineas()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // The top margin here and the bottom margin on row 1 pad the two lines as one
                // block.
                grid.Children.Add(CrearEtiquetaCelda(0, new Thickness(0, 15, 5, 0), LayoutOptions.Start, "refOFPrimeraLinea"));
                grid.Children.Add(CrearEtiquetaCelda(1, new Thickness(0, 0, 5, 15), LayoutOptions.Start, "refOFSegundaLinea"));
                return grid;
            });
        }

        private static DataTemplate PlantillaColumnaNSerie()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.Children.Add(CrearEtiquetaCelda(0, new Thickness(0, 15, 5, 0), LayoutOptions.Start, "nSerie"));
                return grid;
            });
        }

        private static DataTemplate PlantillaColumnaColada()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.Children.Add(CrearEtiquetaCelda(0, new Thickness(0, 15, 5, 0), LayoutOptions.Start, "colada"));
                return grid;
            });
        }
    }
}
