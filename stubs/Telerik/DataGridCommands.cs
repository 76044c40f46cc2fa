// Stand-in for Telerik UI for Xamarin: the data grid's commands (Telerik.XamarinForms.DataGrid.Commands). A command
// that the app adds to RadDataGrid.Commands takes the place of the built-in one with the same Id; the app's command
// can still run the built-in one through Owner.CommandService.ExecuteDefaultCommand.
using System;
using System.Linq;
using System.Windows.Input;

namespace Telerik.XamarinForms.DataGrid.Commands
{
    public enum DataGridCommandId { CellTap, CellDoubleTap, RowTap, ItemTap, TapRowSelectionGesture, BeginEdit }

    // What the edit commands (BeginEdit) are given: the cell being edited.
    public class EditContext
    {
        public EditContext(DataGridCellInfo cellInfo) => CellInfo = cellInfo;

        public DataGridCellInfo CellInfo { get; }
    }

    public abstract class DataGridCommand : ICommand
    {
        public DataGridCommandId Id { get; set; }
        public RadDataGrid Owner { get; internal set; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public virtual bool CanExecute(object parameter) => true;
        public virtual void Execute(object parameter) => Owner?.CommandService.ExecuteDefaultCommand(Id, parameter);
    }

    public class DataGridCommandService
    {
        readonly RadDataGrid owner;

        internal DataGridCommandService(RadDataGrid owner) => this.owner = owner;

        // Runs the app's command with this Id if there is one, else the built-in one.
        internal void ExecuteCommand(DataGridCommandId id, object parameter)
        {
            var command = owner.Commands.LastOrDefault(c => c.Id == id);
            if (command == null) ExecuteDefaultCommand(id, parameter);
            else if (command.CanExecute(parameter)) command.Execute(parameter);
        }

        // The built-in commands: a tap selects the row; the others have nothing of their own to do here.
        public void ExecuteDefaultCommand(DataGridCommandId id, object parameter)
        {
            // A BeginEdit id does nothing in this stub, unlike Telerik, where the built-in command
            // puts the cell into edit mode.
            if (id == DataGridCommandId.CellTap || id == DataGridCommandId.TapRowSelectionGesture)
                owner.TapSelect(parameter as DataGridCellInfo);
        }
    }
}
