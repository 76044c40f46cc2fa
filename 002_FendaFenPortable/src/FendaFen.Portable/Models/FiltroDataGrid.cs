/*
 * Handles a double-tap on a data grid cell by passing the tapped row's item to the notes editing
 * handler on the global object, then letting the grid run its own default double-tap behavior.
 */
using Telerik.XamarinForms.DataGrid.Commands;

namespace FendaFen.Portable
{
    public class FiltroDataGrid : DataGridCommand
    {
        public FiltroDataGrid()
        {
            this.Id = DataGridCommandId.CellDoubleTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            var gridCell = parameter as Telerik.XamarinForms.DataGrid.DataGridCellInfo;
            // The direct cast requires each row item to be an itemNotasMaquinas, otherwise it
            // throws InvalidCastException.
            var item = (itemNotasMaquinas)gridCell.Item;
            Models.GlobalObject.Notas.Editar_Nota_Clicked(item);
            // right here you also need to call ExecuteDefaultCommand like below
            this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellDoubleTap, parameter);
        }
    }
}
