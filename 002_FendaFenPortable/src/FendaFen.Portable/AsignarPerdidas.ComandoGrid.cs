/*
 * Intercepts row taps on a Telerik data grid: the tapped row's item goes to the AsignarPerdidas
 * page held on GlobalObject, then the grid's own tap selection still runs.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.PerdidasModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class AsignarPerdidas : ContentPage
    {
    }

    public class PerdidaDataGrid : DataGridCommand
    {
        public PerdidaDataGrid()
        {
            // Using the tap-row-selection id makes this command take the place of the grid's
            // built-in handler for that gesture.
            this.Id = DataGridCommandId.TapRowSelectionGesture;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            Task.Factory.StartNew(() =>
            {
                // The page and grid work is queued onto the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var cellInfo = parameter as DataGridCellInfo;
                    // The row item must be an ItemObservacionesTipo, or this cast throws.
                    GlobalObject.AsignarPerdidas.seleccionarObservacion((ItemObservacionesTipo)cellInfo.Item);
                    // Running the default command after the page call keeps normal row selection.
                    base.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.TapRowSelectionGesture, parameter);
                });
            });
        }

    }
}
