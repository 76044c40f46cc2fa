/*
 * Supplies the editable quantity cells for the DistribucionPreparacion page's data grid and a
 * style selector for that grid's cell borders. Two column templates share one cell factory that
 * puts a numeric input, two-way bound to the row's scrapped or set-aside quantity, inside a grid.
 * The input is disabled and dimmed whenever the row's nSerie_visible matches "True". Its control
 * template is looked up by key in page resources, then application resources. The selector
 * alternates two border styles by the row's index.
 */
using System;
using FendaFen.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using Telerik.XamarinForms.Primitives;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataVisualization;
using Telerik.XamarinForms.Input;

using FendaFen.Portable.Models.DistribucionTiempos;
using FendaFen.Portable.Auxiliares;
using SkiaSharp;
using Plugin.DeviceInfo;
using Newtonsoft.Json;



namespace FendaFen.Portable
{
	public partial class DistribucionPreparacion : ContentPage
	{
        private DataTemplate CrearPlantillaCantidadAchatarrada()
        {
            // The factory lambda runs once per realized cell, so each row gets its own input and
            // binding.
            return new DataTemplate(() => CrearCeldaCantidad("cantidadAchatarrada"));
        }

        private DataTemplate CrearPlantillaCantidadApartada()
        {
            return new DataTemplate(() => CrearCeldaCantidad("cantidadApartada"));
        }

        /// <summary>
        /// rutaCantidad is the property path on the row item that the input reads and writes.
        /// </summary>
        private Grid CrearCeldaCantidad(String rutaCantidad)
        {
            Grid grid = new Grid();

            // Minimum 0 with Step 1 keeps the spinner from going negative.
            RadNumericInput radNumericInput = new RadNumericInput
            {
                WidthRequest = 125,
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0,
                Margin = new Thickness(10, 0, 10, 0),
                Step = 1
            };
            radNumericInput.SetBinding(RadNumericInput.ValueProperty, new Binding(rutaCantidad, BindingMode.TwoWay));
            // If neither resource dictionary holds the key, the template is set to null.
            radNumericInput.ControlTemplate = BuscarPlantillaControl("OriginalRadNumericInputControlTemplatePequeño");

            // While the bound value matches "True" the setters below apply; when it stops matching
            // they revert.
            DataTrigger triggerSerie = new DataTrigger(typeof(RadNumericInput))
            {
                Binding = new Binding("nSerie_visible"),
                Value = "True"
            };
            triggerSerie.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            triggerSerie.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            radNumericInput.Triggers.Add(triggerSerie);

            grid.Children.Add(radNumericInput);
            return grid;
        }

        /// <summary>
        /// Page resources win over application ones. A page entry under the key that is not a
        /// ControlTemplate yields null without consulting the application.
        /// </summary>
        private ControlTemplate BuscarPlantillaControl(String clave)
        {
            object plantilla;
            if (this.Resources != null && this.Resources.TryGetValue(clave, out plantilla))
            {
                return plantilla as ControlTemplate;
            }

            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(clave, out plantilla))
            {
                return plantilla as ControlTemplate;
            }

            return null;
        }
    }

    public class MyCellDecorationStyleSelectorDistribucionPreparacion : DataGridStyleSelector
    {


        public DataGridBorderStyle Style1 { get; set; }
        public DataGridBorderStyle Style2 { get; set; }
        public override DataGridStyle SelectStyle(object item, BindableObject container)
        {

            DataGridCellInfo dataGridCellInfo = item as DataGridCellInfo;
            

            if (null != dataGridCellInfo)
            {
                DistribucionTiemposModel dataGridRow = dataGridCellInfo.Item as DistribucionTiemposModel;
                if (null != dataGridRow)
                {
                    // Index 0 gives Style1, 1 gives Style2, 2 gives Style1. A negative odd index
                    // like -1 gives Style2 because -1 % 2 is -1.
                    if (dataGridRow.index % 2 == 0)
                    {
                        return this.Style1;
                    }

                    return this.Style2;
                }

                // Cells whose row item is not a DistribucionTiemposModel fall back to Style1.
                return this.Style1;
            }

            return this.Style1;
        }
    }
}
