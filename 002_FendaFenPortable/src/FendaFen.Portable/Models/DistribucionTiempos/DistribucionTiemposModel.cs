/*
 * One row of a grid that splits a machine's preparation time among operations, plus a grid command
 * for item taps. Only orden, the two refOF lines, nSerie, colada, nSerie_visible and porcentaje
 * raise PropertyChanged when set, so a bound view refreshes for those alone. The other properties,
 * colada_visible and lote_visible included, change without telling bound views.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;

namespace FendaFen.Portable.Models.DistribucionTiempos
{
    /// <summary>
    /// Línea de la distribución del tiempo de preparación entre las operaciones de una máquina
    /// </summary>
    [Serializable]
    public class DistribucionTiemposModel : INotifyPropertyChanged
    {
        public int idMaquina { get; set; }
        public int idOperario { get; set; }
        public int idOperacion { get; set; }
        public int idHistorico_operaciones { get; set; }
        public int idHOAM { get; set; }
        private string _orden;
        public string orden { get { return _orden; } set { _orden = value; NotifyPropertyChanged(); } }
        public string numeroOF { get; set; }
        public string nombreCliente { get; set; }
        public string nombrePieza { get; set; }
        public string nombreOperacion { get; set; }

        private string _refOFPrimeraLinea, _refOFSegundaLinea, _nSerie, _colada;
        public string refOFPrimeraLinea { get { return _refOFPrimeraLinea; } set { _refOFPrimeraLinea = value; NotifyPropertyChanged(); } }
        public string refOFSegundaLinea { get { return _refOFSegundaLinea; } set { _refOFSegundaLinea = value; NotifyPropertyChanged(); } }
        public string nSerie { get { return _nSerie; } set { _nSerie = value; NotifyPropertyChanged(); } }
        public string colada { get { return _colada; } set { _colada = value; NotifyPropertyChanged(); } }
        public string lote { get; set; }

        private bool _nSerie_visible;
        public bool nSerie_visible { get { return _nSerie_visible; } set { _nSerie_visible = value; NotifyPropertyChanged(); } }
        public bool colada_visible { get; set; }
        public bool lote_visible { get; set; }

        public int index { get; set; }

        /// <summary>
        /// Only a flag; the porcentaje setter doesn't check it.
        /// </summary>
        public bool porcentaje_editable { get; set; }
        private float _porcentaje;
        public float porcentaje
        {
            get { return _porcentaje; }
            set { _porcentaje = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// Kept apart from porcentaje: setting either one leaves the other as it was.
        /// </summary>
        public string porcentajeString { get; set; }

        public int cantidadTotal { get; set; }
        public int tiempoEstimado { get; set; }
        public int contadorTotalOperacionManual { get; set; }
        public int piezasRestantes { get; set; }
        public int cantidadTerminada { get; set; }
        public int cantidadAchatarrada { get; set; }
        public int cantidadApartada { get; set; }
        public bool piezaTerminada { get; set; }
        public bool terminado { get; set; }

        /// <summary>
        /// Copia en esta línea los datos de la línea dada y la devuelve
        /// </summary>
        public DistribucionTiemposModel Copy(DistribucionTiemposModel origen)
        {
            // Returns a shallow clone of origen; the instance Copy is called on is neither read
            // nor changed.
            DistribucionTiemposModel copia = (DistribucionTiemposModel)origen.MemberwiseClone();
            // MemberwiseClone also copies the event's delegate field, so without this the copy
            // would notify the views bound to origen; cleared, the copy starts with no
            // subscribers.
            copia.PropertyChanged = null;
            return copia;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setting porcentaje raises
        /// PropertyChanged with "porcentaje".
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class DistribucionTiemposGrid : DataGridCommand
    {
        public DistribucionTiemposGrid()
        {
            // The grid picks commands by Id, so this one is tied to an item tap; CanExecute
            // returns true for every parameter.
            this.Id = DataGridCommandId.ItemTap;
        }

        public override bool CanExecute(Object parameter)
        {
            return true;
        }

        public override void Execute(Object parameter)
        {
            var item = (DistribucionTiemposModel)(parameter as DataGridCellInfo).Item;
        }
    }
}
