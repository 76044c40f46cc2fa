/*
 * Holds the process-history records shown on the HistoricoProcesos page and picks how their grid
 * cells look. A listadProcesos wraps a collection of ItemProceso records whose fields are bound
 * from JSON. Each record exposes read-only text properties for the grid: formatted start and end
 * times, elapsed time, and estimated duration. MyCellDecorationStyleSelectorHP is a Telerik
 * DataGrid style selector that chooses a cell border style from the record's idTipoProceso.
 */
using FendaFen.Portable.Auxiliares;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	public partial class HistoricoProcesos : ContentPage
	{
	}

    public class listadProcesos
    {
        /// <summary>
        /// Newtonsoft.Json binds public fields as well as properties, so a JSON member named data
        /// fills this collection.
        /// </summary>
        public ObservableCollection<ItemProceso> data;
        public listadProcesos()
        {

        }
    }
    [Serializable]
    public class ItemProceso : INotifyPropertyChanged
    {
        public string tipoproceso { get; set; }
        public string refOF { get; set; }
        public string numeroPlano { get; set; }
        public string nombrePrograma { get; set; }
        [JsonConverter(typeof(LocalDateTimeConverter))]
        public DateTime fechaini { get; set; }
        [JsonConverter(typeof(LocalDateTimeConverter))]
        public DateTime fechafin { get; set; }
        public Double tiempoEstimado { get; set; }
        public String descripcion { get; set; }
        public String id { get; set; }
        public String parte { get; set; }
        public int idTipoProceso {get; set;}

        public TimeSpan TEstimado
        {
            // tiempoEstimado is read as seconds, so 5400 gives 01:30:00.
            get { return TimeSpan.FromSeconds(tiempoEstimado); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when a property
        /// raises the event without passing one.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public string fechainitxt
        {
            get { return formatFecha(fechaini).ToString(); }
        }
        public string fechafintxt
        {
            get
            {
                // This is only 1000 ticks after DateTime.MinValue, so an unset or default end time
                // counts as no end and shows "-".
                DateTime temp = new DateTime(1000);
                if (fechafin <= temp)
                    return "-";
                else
                    return formatFecha(fechafin).ToString();
            }
        }
       

        String formatFecha(DateTime fec)
        {
            // The "G" pattern under French culture gives a day-first date with a 24-hour time, as
            // dd/MM/yyyy HH:mm:ss.
            return fec.ToString("G", CultureInfo.CreateSpecificCulture("fr-FR"));
        }

        public string TProc { 
            get 
            {
                // With a start of 08:00:00 and an end of 09:30:15 on the same day this returns
                // "01:30:15". A span over a day gets a day prefix. An unset end time gives a
                // negative span.
                return (fechafin - fechaini).ToString();
            } 
        }

    }

    public class MyCellDecorationStyleSelectorHP : DataGridStyleSelector
    {
        public DataGridBorderStyle NormalStyle { get; set; }
        public DataGridBorderStyle SeleccionableStyle1 { get; set; }
        public DataGridBorderStyle SeleccionableStyle2 { get; set; }
        public DataGridBorderStyle SeleccionableStyle3 { get; set; }
        public DataGridBorderStyle SeleccionableStyle4 { get; set; }
        public DataGridBorderStyle SeleccionableStyle5 { get; set; }
        public DataGridBorderStyle SeleccionableStyle6 { get; set; }
        public DataGridBorderStyle SeleccionableStyle7 { get; set; }
        public DataGridBorderStyle SeleccionableStyle8 { get; set; }
        public DataGridBorderStyle SeleccionableStyle9 { get; set; }

        /// <summary>
        /// The grid passes a DataGridCellInfo for each cell. A cell of any other kind, a row that
        /// isn't an ItemProceso, or an idTipoProceso outside 1 to 9 falls back to NormalStyle.
        /// Otherwise ids 1 to 9 map directly to SeleccionableStyle1 to SeleccionableStyle9.
        /// </summary>
        public override DataGridStyle SelectStyle(object item, BindableObject container)
        {
            DataGridCellInfo gridcell = item as DataGridCellInfo;
            if (gridcell != null)
            {
                ItemProceso itemproceso = gridcell.Item as ItemProceso;
                if (itemproceso != null)
                {
                    if (itemproceso.idTipoProceso == 1)
                        return SeleccionableStyle1;
                    if (itemproceso.idTipoProceso == 2)
                        return SeleccionableStyle2;
                    if (itemproceso.idTipoProceso == 3)
                        return SeleccionableStyle3;
                    if (itemproceso.idTipoProceso == 4)
                        return SeleccionableStyle4;
                    if (itemproceso.idTipoProceso == 5)
                        return SeleccionableStyle5;
                    if (itemproceso.idTipoProceso == 6)
                        return SeleccionableStyle6;
                    if (itemproceso.idTipoProceso == 7)
                        return SeleccionableStyle7;
                    if (itemproceso.idTipoProceso == 8)
                        return SeleccionableStyle8;
                    if (itemproceso.idTipoProceso == 9)
                        return SeleccionableStyle9;
                    else
                        return NormalStyle;
                    
                }
                else
                    return NormalStyle;
            }
            else
                return NormalStyle;
        }
    }
}
