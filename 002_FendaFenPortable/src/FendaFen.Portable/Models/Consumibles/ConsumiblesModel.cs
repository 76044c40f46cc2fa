/*
 * Models for consumable tools, warehouses and serial numbers, plus grid helpers that drive their
 * display. The selectable row types itemHerramienta, itemAlmacen and itemNSerie raise
 * PropertyChanged from their setters, so bound cells refresh. ConsumibleGrid flips
 * itemHerramienta.seleccionado on every cell tap, and the style selector picks a border style for
 * each planned row. Times held as whole seconds are turned into signed hh:mm:ss strings by
 * [JsonIgnore] getters. These are recomputed on every read and left out of Newtonsoft
 * serialization. The remaining classes are plain list and request holders.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataGrid.Commands;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;

namespace FendaFen.Portable.Models.Consumibles
{
    public class itemHerramienta : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for seleccionado. In this class only the notifying setter writes it.
        /// </summary>
        private bool Seleccionado;

        public int id { get; set; }
        public int idHistorico { get; set; }
        public int idConsumibles_tipos { get; set; }
        public string nombre { get; set; }
        public int cantidad { get; set; }
        public string tipo { get; set; }
        public string ubicacion { get; set; }
        public string nSerie { get; set; }
        /// <summary>
        /// tUsado and vidaUtil are read as seconds by the formatters below, and negative values are
        /// shown with a leading minus.
        /// </summary>
        public int tUsado { get; set; }
        public int vidaUtil { get; set; }
        [JsonIgnore]
        public string vidaUtilAuxi { 
            get {

                string result = "";
                // Casting to decimal before Math.Abs keeps int.MinValue from throwing
                // OverflowException, which Math.Abs on that int would do.
                var horas1 = Math.Floor(Math.Abs((decimal)vidaUtil) / (decimal)(3600));
                var minutos1 = Math.Floor((Math.Abs((decimal)vidaUtil) - (horas1 * 3600)) / (decimal)60);
                var segundos1 = (Math.Abs((decimal)vidaUtil) - (horas1 * 3600) - (minutos1 * 60));

                string verdaderohoras1 = "";
                string verdaderominutos1 = "";
                string verdaderosegundos1 = "";


                // A part below 10 gets a leading zero; parts of 10 or more print unchanged.
                if (horas1 < 10)
                {
                    verdaderohoras1 = "0" + horas1.ToString();
                }
                else
                {
                    verdaderohoras1 = horas1.ToString();
                }
                if (minutos1 < 10)
                {
                    verdaderominutos1 = "0" + minutos1.ToString();
                }
                else
                {
                    verdaderominutos1 = minutos1.ToString();
                }
                if (segundos1 < 10)
                {
                    verdaderosegundos1 = "0" + segundos1.ToString();
                }
                else
                {
                    verdaderosegundos1 = segundos1.ToString();
                }

                // All three parts are zero only when vidaUtil is 0, so zero stays unsigned. The
                // sign comes from the original value because the parts were built from its
                // absolute value.
                if (verdaderohoras1 + ":" + verdaderominutos1 + ":" + verdaderosegundos1 == "00:00:00")
                {
                    result = "00:00:00";
                }
                else if (vidaUtil < 0)
                {
                    result = "-" + verdaderohoras1 + ":" + verdaderominutos1 + ":" + verdaderosegundos1;
                }
                else
                {
                    result = verdaderohoras1 + ":" + verdaderominutos1 + ":" + verdaderosegundos1;
                }
                return result;
            }
        }
        public int asignado1 { get; set; }
        public int asignado2 { get; set; }
        public bool tieneNserie { get; set; }
        /// <summary>
        /// Raises PropertyChanged only on a real change, so assigning the current value again
        /// refreshes nothing. ConsumibleGrid depends on this event to show its toggle.
        /// </summary>
        public bool seleccionado 
        { 
            get
            {
                return Seleccionado;
            } 
            set
            {
                if (Seleccionado != value)
                {
                    this.Seleccionado = value;
                    NotifyPropertyChanged();
                }
            } 
        }
        [JsonIgnore]
        public string tiempoUso { 
            get {

                string result = "";
                var horas = Math.Floor(Math.Abs((decimal)tUsado) / (decimal)(3600));
                var minutos = Math.Floor((Math.Abs((decimal)tUsado) - (horas * 3600)) / (decimal)60);
                var segundos = (Math.Abs((decimal)tUsado) - (horas * 3600) - (minutos * 60));

                string verdaderohoras = "";
                string verdaderominutos = "";
                string verdaderosegundos = "";


                if (horas < 10)
                {
                    verdaderohoras = "0" + horas.ToString();
                }
                else
                {
                    verdaderohoras = horas.ToString();
                }
                if (minutos < 10)
                {
                    verdaderominutos = "0" + minutos.ToString();
                }
                else
                {
                    verdaderominutos = minutos.ToString();
                }
                if (segundos < 10)
                {
                    verdaderosegundos = "0" + segundos.ToString();
                }
                else
                {
                    verdaderosegundos = segundos.ToString();
                }
                if (verdaderohoras + ":" + verdaderominutos + ":" + verdaderosegundos == "00:00:00")
                {
                    result = "00:00:00";
                }
                else if(tUsado<0)
                {
                    result = "-"+verdaderohoras + ":" + verdaderominutos + ":" + verdaderosegundos;
                }
                else
                {
                    result = verdaderohoras + ":" + verdaderominutos + ":" + verdaderosegundos;
                }



                // Second pass repeats the same formatting for vidaUtil. Its result is returned on
                // both branches below.
                string result2 = "";
                var horas2 = Math.Floor(Math.Abs((decimal)vidaUtil) / (decimal)(3600));
                var minutos2 = Math.Floor((Math.Abs((decimal)vidaUtil) - (horas2 * 3600)) / (decimal)60);
                var segundos2 = (Math.Abs((decimal)vidaUtil) - (horas2 * 3600) - (minutos2 * 60));

                string verdaderohoras2 = "";
                string verdaderominutos2 = "";
                string verdaderosegundos2 = "";


                if (horas2 < 10)
                {
                    verdaderohoras2 = "0" + horas2.ToString();
                }
                else
                {
                    verdaderohoras2 = horas2.ToString();
                }
                if (minutos2 < 10)
                {
                    verdaderominutos2 = "0" + minutos2.ToString();
                }
                else
                {
                    verdaderominutos2 = minutos2.ToString();
                }
                if (segundos2 < 10)
                {
                    verdaderosegundos2 = "0" + segundos2.ToString();
                }
                else
                {
                    verdaderosegundos2 = segundos2.ToString();
                }

                if (verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2 == "00:00:00")
                {
                    result2 = "00:00:00";
                }
                else if (vidaUtil < 0)
                {
                    result2 = "-" + verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2;
                }
                else
                {
                    result2 = verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2;
                }

                if (tieneNserie)
                {
                    return result + " / " + result2;
                }
                else
                {
                    return result2;
                }

            }
        }


        [JsonIgnore]
        public string asignado { get {
                if (string.IsNullOrEmpty(nSerie))
                {
                    return "";

                }
                else
                {
                    return asignado1.ToString() + "/" + asignado2.ToString();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass no argument. The
        /// null check skips raising the event when nobody is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public string referencia { get; set; }
        
    }
    public class ListaHerramientas
    {
        public ObservableCollection<itemHerramienta> data { get; set; }
    }

    /// <summary>
    /// Warehouse row. Only seleccionado raises a change event, so later changes to the other
    /// properties do not reach bound views.
    /// </summary>
    public class itemAlmacen : INotifyPropertyChanged
    {
        private bool Seleccionado;

        public int id { get; set; }
        public string nombre { get; set; }
        public bool tienePosiciones { get; set; }
        public int capacidad { get; set; }
        public string total { get; set; }
        public bool seleccionado
        {
            get
            {
                return Seleccionado;
            }
            set
            {
                if (Seleccionado != value)
                {
                    this.Seleccionado = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class ListaAlmacenes
    {
        public ObservableCollection<itemAlmacen> almacenesTodos { get; set; }

    }
    public class itemTipoHerramienta
    {
        public int id { get; set; }
        public string nombre { get; set; }
    }
    public class ListaTiposHerramientas
    {
        public ObservableCollection<itemTipoHerramienta> data { get; set; }

    }
    public class ListaConsumiblesConPosiciones
    {
        public ObservableCollection<ConsumiblesActivoItem> consumiblesActivos { get; set; }
    }
    /// <summary>
    /// Serial-number entry. The nSerie setter raises PropertyChanged whenever the string actually
    /// differs, so bindings to nSerie see each edit.
    /// </summary>
    public class itemNSerie : INotifyPropertyChanged
    {
        private string NSerie;
        public int id { get; set; }
        public int orden { get; set; }
        public string nSerie
        {
            get
            {
                return NSerie;
            }
            set
            {
                if (NSerie != value)
                {
                    this.NSerie = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class filtroConsumiblesXamarin { 
        public string busqueda { get; set; }
        public int idAlmacen { get; set; }
        public int idTipoConsumible { get; set; }
        public int idConsumible { get; set; }

    }
    public class altaConsumibles
    {
        public string[] nSeries { get; set; }
        public int idAlmacen { get; set; }
        public int idConsumible { get; set; }
        

    }
    public class ConsumiblesRequestGest { 
        public int id { get; set; }
    }

    /// <summary>
    /// Cell-tap command for grids whose rows are itemHerramienta.
    /// </summary>
    public class ConsumibleGrid : DataGridCommand
    {
        public ConsumibleGrid()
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
            var DataContext = (itemHerramienta)cellInfo.Item;
           
            // The toggle goes through the notifying setter, so the row's display updates. A tap on
            // any cell of the row flips it.
            bool selecc = DataContext.seleccionado;
            DataContext.seleccionado = !selecc;
        }
    }
    public class consumiblesIDRequest {
        public int n { get; set; }
        public int idAlmacen { get; set; }
        public int idConsumible { get; set; }
    }
    public class itemAuxiliar { 
        public int id { get; set; }

    }
    public class moverAuxiliar
    {
        public int[] ids { get; set; }
        public int idAlmacen { get; set; }
        public int posicion { get; set; }
    }
    public class moverHijosAuxiliar
    {
        public int id { get; set; }
        public int idAlmacen { get; set; }
        
    }
    public class bajaAuxiXamarin
    {
        public int[] ids { get; set; }
        public bool eliminarHijos { get; set; }
    }

    /// <summary>
    /// Planned-consumable row. When hayEnAlmacen is false, the derived strings come back blank or
    /// null; only the colour getter ignores that flag.
    /// </summary>
    public class itemHerramientaPlanificado
    {
        public int orden { get; set; }
        public string referencia { get; set; }
        public string consumible { get; set; }
        public int idConsumible { get; set; }
        public int idOperacion { get; set; }
        public string tipo { get; set; }
        public string ubicacion { get; set; }
        public bool hayEnAlmacen { get; set; }
        [JsonIgnore]
        public bool noHayEnAlmacen { get { return !hayEnAlmacen; } }
        public int asignado1 { get; set; }
        public int asignado2 { get; set; }
        public int tUsado { get; set; }
        public int vidaUtil { get; set; }
        public int tiempoEstimadoConsumible { get; set; }
        public string nSerie { get; set; }
        public bool enCabezal { get; set; }
        public int cantidadAlmacen { get; set; }

        [JsonIgnore]
        public string nSerieAuxi
        { get
            {
                if (hayEnAlmacen)
                {
                    if(nSerie == "-1")
                    {
                        return "";
                    }
                    else
                    {
                        return nSerie;
                    }
                }
                else
                {
                    return "";
                }
                 
            }
        }
        public bool tieneNSerie { get; set; }
        [JsonIgnore]
        public string tiempoEstimadoConsumibleAuxi
        { get
            {
                string result = "";
                var horas2 = Math.Floor(Math.Abs((decimal)tiempoEstimadoConsumible) / (decimal)(3600));
                var minutos2 = Math.Floor((Math.Abs((decimal)tiempoEstimadoConsumible) - (horas2 * 3600)) / (decimal)60);
                var segundos2 = (Math.Abs((decimal)tiempoEstimadoConsumible) - (horas2 * 3600) - (minutos2 * 60));

                string verdaderohoras2 = "";
                string verdaderominutos2 = "";
                string verdaderosegundos2 = "";


                if (horas2 < 10)
                {
                    verdaderohoras2 = "0" + horas2.ToString();
                }
                else
                {
                    verdaderohoras2 = horas2.ToString();
                }
                if (minutos2 < 10)
                {
                    verdaderominutos2 = "0" + minutos2.ToString();
                }
                else
                {
                    verdaderominutos2 = minutos2.ToString();
                }
                if (segundos2 < 10)
                {
                    verdaderosegundos2 = "0" + segundos2.ToString();
                }
                else
                {
                    verdaderosegundos2 = segundos2.ToString();
                }

                if (verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2 == "00:00:00")
                {
                    result = "00:00:00";
                }
                else if (tiempoEstimadoConsumible < 0)
                {
                    result = "-" + verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2;
                }
                else
                {
                    result = verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2;
                }

                if (hayEnAlmacen)
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
        }
        
        [JsonIgnore]
        public Color tiempoEstimadoConsumibleColor
        {
            get
            {
                if (tiempoEstimadoConsumible > (vidaUtil - tUsado))
                {
                    return Color.FromHex("#f16a72");
                }
                else
                {
                    return Color.FromHex("#36A884");
                }
            }
        }
        [JsonIgnore]
        public string tiempoUso
        {
            get
            {

                string result = "";
                var horas = Math.Floor(Math.Abs((decimal)tUsado) / (decimal)(3600));
                var minutos = Math.Floor((Math.Abs((decimal)tUsado) - (horas * 3600)) / (decimal)60);
                var segundos = (Math.Abs((decimal)tUsado) - (horas * 3600) - (minutos * 60));

                string verdaderohoras = "";
                string verdaderominutos = "";
                string verdaderosegundos = "";


                if (horas < 10)
                {
                    verdaderohoras = "0" + horas.ToString();
                }
                else
                {
                    verdaderohoras = horas.ToString();
                }
                if (minutos < 10)
                {
                    verdaderominutos = "0" + minutos.ToString();
                }
                else
                {
                    verdaderominutos = minutos.ToString();
                }
                if (segundos < 10)
                {
                    verdaderosegundos = "0" + segundos.ToString();
                }
                else
                {
                    verdaderosegundos = segundos.ToString();
                }
                if (verdaderohoras + ":" + verdaderominutos + ":" + verdaderosegundos == "00:00:00")
                {
                    result = "00:00:00";
                }
                else if (tUsado < 0)
                {
                    result = "-" + verdaderohoras + ":" + verdaderominutos + ":" + verdaderosegundos;
                }
                else
                {
                    result = verdaderohoras + ":" + verdaderominutos + ":" + verdaderosegundos;
                }



                string result2 = "";
                var horas2 = Math.Floor(Math.Abs((decimal)vidaUtil) / (decimal)(3600));
                var minutos2 = Math.Floor((Math.Abs((decimal)vidaUtil) - (horas2 * 3600)) / (decimal)60);
                var segundos2 = (Math.Abs((decimal)vidaUtil) - (horas2 * 3600) - (minutos2 * 60));

                string verdaderohoras2 = "";
                string verdaderominutos2 = "";
                string verdaderosegundos2 = "";


                if (horas2 < 10)
                {
                    verdaderohoras2 = "0" + horas2.ToString();
                }
                else
                {
                    verdaderohoras2 = horas2.ToString();
                }
                if (minutos2 < 10)
                {
                    verdaderominutos2 = "0" + minutos2.ToString();
                }
                else
                {
                    verdaderominutos2 = minutos2.ToString();
                }
                if (segundos2 < 10)
                {
                    verdaderosegundos2 = "0" + segundos2.ToString();
                }
                else
                {
                    verdaderosegundos2 = segundos2.ToString();
                }

                if (verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2 == "00:00:00")
                {
                    result2 = "00:00:00";
                }
                else if (vidaUtil < 0)
                {
                    result2 = "-" + verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2;
                }
                else
                {
                    result2 = verdaderohoras2 + ":" + verdaderominutos2 + ":" + verdaderosegundos2;
                }
                if (hayEnAlmacen)
                {
                    return result + "/" + result2;
                }
                else {
                    return "";
                }
            }
        }
        [JsonIgnore]
        public string asignado
        {
            get
            {
                if (hayEnAlmacen)
                {
                    if (nSerie != "-1")
                    {
                        return asignado1.ToString() + "/" + asignado2.ToString();
                    }
                    else
                    {
                        return "";

                    }
                }
                else
                {
                    return "";
                }
            }
        }

    }

    /// <summary>
    /// There is no parameterless constructor, so both ids must be given when it is built.
    /// </summary>
    public class ConsumiblesPlanificadorRequest
    {
        public int idOperacion { get; set; }
        public int idMaquina { get; set; }

        public ConsumiblesPlanificadorRequest(int idOpera, int idMaq)
        {
            idOperacion = idOpera;
            idMaquina = idMaq;
        }
    }
    /// <summary>
    /// Picks a border style for each cell. Rows of itemHerramientaPlanificado that are not in stock
    /// get SeleccionableStyle1; everything else gets NormalStyle, including non-cell items and rows
    /// of other types. Both styles are assigned from outside, and an unassigned one is returned as
    /// null.
    /// </summary>
    public class MyCellDecorationStyleSelectorConsumiblePlanificado : DataGridStyleSelector
    {

        public DataGridBorderStyle NormalStyle { get; set; }
        public DataGridBorderStyle SeleccionableStyle1 { get; set; }
        public override DataGridStyle SelectStyle(object item, BindableObject container)
        {
            var cellInfo = item as DataGridCellInfo;

            if (cellInfo != null)
            {

                var ec = cellInfo.Item as itemHerramientaPlanificado;
                if (ec != null)
                {
                    if (ec.noHayEnAlmacen == true)
                    {
                        return SeleccionableStyle1;
                    }
                    else
                    {
                        return NormalStyle;
                    }
                }
                return NormalStyle;
            }
            return NormalStyle;
        }


    }
}
