/*
 * Handles a double-tap on a grid cell by passing the tapped row's item to
 * AsignarOperario.seleccionarUsuario on the UI thread, then running the grid's default double-tap
 * handling; Execute returns before either step runs.
 */
namespace FendaFen.Portable
{
    using System.Threading.Tasks;
    using Telerik.XamarinForms.DataGrid.Commands;
    using Xamarin.Forms;
    using Telerik.XamarinForms.DataGrid;

    public class UsuarioDataGrid : DataGridCommand
    {
        public UsuarioDataGrid()
        {
            this.Id = DataGridCommandId.CellDoubleTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            Task.Factory.StartNew(() => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var target = parameter as DataGridCellInfo;

                    // Expects a DataGridCellInfo whose Item is a UsuariosResponse; any other
                    // parameter or row type throws here.
                    Models.GlobalObject.AsignarOperario.seleccionarUsuario((UsuariosResponse)target.Item);

                    // invoke the default command..      
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellDoubleTap, parameter);
                });
            });
        }
    }
}
