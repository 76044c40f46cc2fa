/*
 * Holds quantity records per machine and operator, a wrapper carrying an observable list of them,
 * and a grid cell-tap command that inverts the seleccionado flag of the tapped record.
 * HMICantidades does not implement INotifyPropertyChanged, so the flip raises no change event of
 * its own.
 */
using System;
using System.Collections.ObjectModel;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;
using Telerik.XamarinForms.DataControls.ListView;



namespace FendaFen.Portable.Models.Cantidades
{
        [Serializable]
        public class HMICantidades
        {
        public int id { get; set; }
            public int cantidadAchatarrada { get; set; }

            public int cantidadApartada { get; set; }
            public int cantidadTerminada { get; set; }
            public DateTime fecha { get; set; }
            public string fechaAnnadir { get; set; }
            public DateTime fechafin { get; set; }
            public DateTime fechaini { get; set; }
            public int idHistorico_operaciones { get; set; }
            public int idHistoricoProcesos { get; set; }
            public int idMaquina { get; set; }
            public bool eliminar { get; set; }
            public bool insertar { get; set; }
            public string nombreMaquina { get; set; }
            public string nombreOperario { get; set; }
            public int idOperario { get; set; }
            public bool seleccionado { get; set; }
            public string idsHO { get; set; }
            public string idsHP { get; set; }
        }

        public class UpdateHMICantidades
        {
            public ObservableCollection<HMICantidades> listaHMICantidades { get; set; }
        }
    
    public class HMICantidadesGrid : DataGridCommand
    {
        public HMICantidadesGrid()
        {
            // Registering under CellTap routes the grid's cell taps to Execute.
            Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            // No precondition: every tap is accepted.
            return true;
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not DataGridCellInfo leaves cellInfo null and the next line
            // throws NullReferenceException. A row of another type throws InvalidCastException.
            var cellInfo = parameter as DataGridCellInfo;
            var DataContext = (HMICantidades)cellInfo.Item;

            bool selecc = DataContext.seleccionado;
            // Each tap inverts the flag, so two taps on the same row restore it.
            DataContext.seleccionado = !selecc;
        }
    }

}
