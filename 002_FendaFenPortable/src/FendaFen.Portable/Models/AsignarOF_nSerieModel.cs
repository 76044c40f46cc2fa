/*
 * Row model for a serial-number grid plus a grid cell-tap command. The row's identifying data are
 * plain auto-properties; only seleccionado notifies, and only when its value changes. The command
 * registers for DataGridCommandId.CellTap, always reports it can run, and reads the tapped row
 * from the cell info.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;

namespace FendaFen.Portable.Models.AsignarOF_nSerieModel
{
    [SerializableAttribute]
    public class AsignarOF_nSerieModel : INotifyPropertyChanged
    {
        public int id { get; set; }
        public string numeroSerieCliente { get; set; }
        public string numeroSerie { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }
        public int idEstado { get; set; }
        public string nombre { get; set; }
        public int index { get; set; }
        public int idParte { get; set; }
        public int idRuta { get; set; }
        public int idHistorico_operacionesActual { get; set; }
        public int idHistorico_operacionesAnterior { get; set; }

        /// <summary>
        /// Private auto-property used as backing store; Json.NET skips it by default, while the
        /// public seleccionado is serialized.
        /// </summary>
        private bool _seleccionado { get; set; }

        public bool seleccionado
        {
            get { return _seleccionado; }
            set
            {
                if (_seleccionado != value)
                {
                    _seleccionado = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class AsignarOF_nSerieGrid : DataGridCommand
    {
        public AsignarOF_nSerieGrid()
        {
            this.Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            DataGridCellInfo cellInfo = parameter as DataGridCellInfo;

            // The as cast gives null when parameter is not a DataGridCellInfo, and the dereference
            // then throws NullReferenceException; a row of another type makes the hard cast throw
            // InvalidCastException.
            AsignarOF_nSerieModel myClass = (AsignarOF_nSerieModel)cellInfo.Item;
        }
    }
}
