/*
 * Handles a double tap on a document grid cell by sending the tapped item to the viewer, then
 * letting the grid run its own double-tap handling.
 */
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.ViewModels.GestionDocumental;
using FendaFen.Portable.Models.GestionDocumental;
using Telerik.XamarinForms.Input;

namespace FendaFen.Portable
{
    #region Comandos DataGrid
    public partial class GestorDocumentalFiltro : ContentPage
    {
    }

    public class GestorDocumentalFiltroGrid : DataGridCommand
    {

        public GestorDocumentalFiltroGrid()
        {
            // Binding the Id to CellDoubleTap makes this command take the place of the grid's
            // built-in handler for that gesture.
            this.Id = DataGridCommandId.CellDoubleTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // The parameter must be a DataGridCellInfo whose Item is a GestionDocumentalItem, or
            // this cast throws.
            var _item = (GestionDocumentalItem)(parameter as DataGridCellInfo).Item;

            Models.GlobalObject.GestorDocumentalFiltro.IrGestorDocumentalVisor(_item);

            // Because this command replaces the default one, the grid's own double-tap behaviour
            // runs only through this call.
            Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellDoubleTap, parameter);
        }

    }

    #endregion

}
