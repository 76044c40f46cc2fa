/*
 * Takes over the grid's edit-cell command: on the main thread it passes the tapped cell's incident
 * row to GlobalObject.Incidencias.RedirigirIncidencia, then still runs the grid's default
 * edit-cell behaviour.
 */
using FendaFen.Portable.Models;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace FendaFen.Portable
{
	public class IncidenciaDataGrid : DataGridCommand
	{
		public IncidenciaDataGrid()
		{
			// Using the EditCell id makes the grid route its edit-cell action to this command.
			Id = (DataGridCommandId)EnumCommandId.EditCell;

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
                    // Throws if the parameter is not a DataGridCellInfo or its row is not an
                    // ItemIncidencias.
                    ItemIncidencias item
                        = (ItemIncidencias)(parameter as DataGridCellInfo).Item;

                    GlobalObject.Incidencias.RedirigirIncidencia(item);
					
                    Owner.CommandService.ExecuteDefaultCommand((DataGridCommandId)EnumCommandId.EditCell, parameter);
					
				});
            });
		}
		
	}
}
