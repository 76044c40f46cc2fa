/*
 * Handles the data grid's begin-edit action for piece rows. From a background task it hands off to
 * the UI thread, sends the edited row's item to
 * GlobalObject.ValidacionPiezas.CambiarEstadoCalidad, then runs the grid's default begin-edit so
 * editing still proceeds.
 */
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid.Commands;
using FendaFen.Portable;
using Xamarin.Forms;
using FendaFen.Portable.Models;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    public class gridPiezasCommand : DataGridCommand
    {
        public gridPiezasCommand()
        {
            // Registering under the BeginEdit id makes this command run in place of the grid's own
            // begin-edit handling.
            this.Id = DataGridCommandId.BeginEdit;
        }
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DataGridCellInfo info = ((EditContext)parameter).CellInfo;
                    GlobalObject.ValidacionPiezas.CambiarEstadoCalidad((itemValidacionPiezas)info.Item);
                    // Running the default command after the call keeps the grid's normal edit
                    // behaviour; leaving it out would stop the cell from entering edit mode.
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.BeginEdit, parameter);
                });
            });
        }
    }
}
