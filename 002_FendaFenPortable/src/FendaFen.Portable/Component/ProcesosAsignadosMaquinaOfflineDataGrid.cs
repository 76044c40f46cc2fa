/*
 * Telerik DataGrid cell-tap command that passes the tapped row, as a
 * ProcesosAsignadosMaquinaOffline, to the shared GlobalObject selection object, then lets the grid
 * run its default cell-tap handling.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FendaFen.Portable.Models;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public class ProcesosAsignadosMaquinaOfflineDataGrid : DataGridCommand
    {
        public ProcesosAsignadosMaquinaOfflineDataGrid()
        {
            this.Id = DataGridCommandId.CellTap;
        }
        public override bool CanExecute(object parameter)
        {
            return true;
        }
        public override void Execute(object parameter)
        {
            // The background task only hands the work back to the UI thread, so selection and
            // default handling run after Execute returns.
            Task.Factory.StartNew(new Action(() =>
            {
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    // Expects a DataGridCellInfo parameter whose Item is a
                    // ProcesosAsignadosMaquinaOffline.
                    ProcesosAsignadosMaquinaOffline selosRow = (ProcesosAsignadosMaquinaOffline)(parameter as DataGridCellInfo).Item;
                    GlobalObject.MaquinaOfflineSeleccionEnproceso.Seleccionar_Proceso(selosRow);
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellTap, parameter);
                }));
            }));
        }
    }
}
