/*
 * Serializable record of one machine's ids, names, image, time strings and state flags, plus a
 * grid cell-tap command for rows of that record. None of the record's properties raise change
 * events. The command accepts every tap and casts the tapped row to CerrarSesionModel, so a grid
 * using it must be bound to rows of that type.
 */
using System;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;

namespace FendaFen.Portable.Models.CerrarSesion
{
    [Serializable]
    public class CerrarSesionModel
    {
        public int idMaquina { get; set; }
        public string nombreMaquina { get; set; }
        public string imgMaquina { get; set; }
        public string numeroOF { get; set; }
        public string nombrePieza { get; set; }
        public string nombreOperacion { get; set; }
        public int idOperacion { get; set; }
        public string nombreCompletoOperacion { get; set; }
        public string tiempoSinJustificar { get; set; }
        public string tiempoFichado { get; set; }
        public bool operacionAbierta { get; set; }
        public bool bonosSinJustificar { get; set; }
        public bool turnoAbierto { get; set; }
        public bool turnoVisible { get; set; }
        public int idHP { get; set; }
        public int idHO { get; set; }
        public string numSerie { get; set; }
        public int idProcesosTipo { get; set; }
        public int idSistemaDePaletizado { get; set; }
        public bool cerrarSesion { get; set; }
    }

    public class CerrarSesionGrid : DataGridCommand
    {
        public CerrarSesionGrid()
        {
            // Registering under CellTap routes the grid's cell taps to Execute.
            Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not DataGridCellInfo leaves cellInfo null, and the next line
            // then throws NullReferenceException. A row of any other type throws
            // InvalidCastException.
            var cellInfo = parameter as DataGridCellInfo;
            var DataContext = (CerrarSesionModel)cellInfo.Item;
        }
    }
}
