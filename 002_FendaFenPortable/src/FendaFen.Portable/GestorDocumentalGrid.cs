/*
 * Handles a grid cell tap by passing the tapped row's item to
 * GlobalObject.GestorDocumental.IrGestorDocumentalVisor, then letting the grid run its own default
 * cell-tap handling.
 */
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;

namespace FendaFen.Portable
{
    public class GestorDocumentalGrid : DataGridCommand
    {
        public GestorDocumentalGrid() : base()
        {
            // This Id makes the command take over the grid's cell-tap action.
            this.Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // The item is null when the row is not a GestionDocumentalItem.
            var FicheroBase = (parameter as DataGridCellInfo).Item as FendaFen.Portable.Models.GestionDocumental.GestionDocumentalItem;
            Models.GlobalObject.GestorDocumental.IrGestorDocumentalVisor(FicheroBase);
            // Runs the grid's built-in tap handling as well.
            this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellTap, parameter);
        }
    }
}
