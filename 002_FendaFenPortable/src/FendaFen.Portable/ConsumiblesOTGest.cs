/*
 * Plain data classes carry AlmacenItem and consumable records, and ConsumiblesActivoItem adds
 * display-only computed text that Newtonsoft.Json skips: assignment counts, and used versus useful
 * time as hh:mm:ss. AlmacenItem and ConsumiblesActivoItem raise PropertyChanged for their
 * seleccionado flag, so two-way bindings such as a row checkbox stay in sync with the item. Small
 * request classes take ids and a position through their constructors and expose them as settable
 * properties. Four DataGridCommand subclasses take over a grid's cell tap, hop back to the UI
 * thread, and then let the grid run its default tap handling.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    /// <summary>
    /// A record holding its own fields plus listaConsumibles. Only seleccionado raises change
    /// notifications, so changing any other property after binding will not refresh a bound view.
    /// </summary>
    public class AlmacenItem : INotifyPropertyChanged
    {
        public int id { get; set;}
        public int idTipoAlmacen { get; set; }
        public int idTipoPuesto { get; set; }
        public int idPuesto { get; set; }
        public int idSeccion { get; set; }
        public string nombre { get; set; }
        public string imagen { get; set; }
        public string descripcion { get; set; }
        public int capacidad { get; set; }
        public string tipoAlmacen { get; set; }
        public string seccion { get; set; }
        public bool tienePosiciones { get; set; }
        public string total { get; set; }
        public ObservableCollection<ConsumiblesActivoItem> listaConsumibles { get; set; }
        /// <summary>
        /// Backing field for seleccionado. Write through the property, or listeners are not told of
        /// the change.
        /// </summary>
        private bool Seleccionado;
        public bool seleccionado
        {
            get { return Seleccionado; }
            set
            {
                // Only a real change raises PropertyChanged, which stops a two-way binding from
                // echoing the same value back and forth.
                if (Seleccionado != value)
                {
                    Seleccionado = value;
                    NotifyPropertyChanged("seleccionado");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName when it is omitted. The setters pass the literal
        /// "seleccionado" instead, and that text must match the property name for bindings to
        /// refresh.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One position (posicion in idAlmacen) with optional consumable data. The nullable fields can
    /// hold null where the data has none, and the [JsonIgnore] properties below derive display text
    /// from them without being serialized.
    /// </summary>
    public class ConsumiblesActivoItem : INotifyPropertyChanged
    {
        public int posicion { get; set; }
        public int idAlmacen { get; set; }
        public int? idHistorico_Consumibles { get; set; }
        public bool tieneConsumible { get; set; }
        public string herramienta { get; set; }
        public string tipoHerramienta { get; set; }
        public string nSerie { get; set; }
        public int? idConsumible { get; set; }
        public DateTime? fechaIni { get; set; }
        public DateTime? fechaFin { get; set; }
        public int? tUsado { get; set; }
        public int? vidaUtil { get; set; }
        public double? fiabilidad { get; set; }
        public bool? baja { get; set; }
        public int? asignado1 { get; set; }
        public int? asignado2 { get; set; }

        /// <summary>
        /// Shows the two assignment counters as "a/b". For example, asignado1 = 3 and asignado2 = 5
        /// give "3/5". If either counter is null the result is "-".
        /// </summary>
        [JsonIgnore]
        public string asignadoAux
        {
            get
            {
                if(asignado1==null || asignado2==null)
                {
                    return "-";
                }
                return asignado1.ToString() + "/" + asignado2.ToString();
            }
        }

        /// <summary>
        /// Treats tUsado and vidaUtil as seconds and returns "hh:mm:ss / hh:mm:ss", or "-" if
        /// either is null. For example, tUsado = 3725 gives 1 h, 125 s left, 2 min, 5 s, so
        /// "01:02:05". With vidaUtil = 7200 the whole result is "01:02:05 / 02:00:00".
        /// </summary>
        [JsonIgnore]
        public string tiempoUso
        {
            get
            {
                // Seconds below this get a leading zero. Hours and minutes use the same threshold
                // of 10, written inline.
                int minSegundos = 10;
                if (tUsado == null || vidaUtil == null)
                {
                    return "-";
                }
                String htiempoUso = "";
                // Dividing as decimal keeps the fraction so that Math.Floor decides the rounding.
                // Integer division would truncate toward zero instead.
                decimal? HorastUsado = Math.Floor((decimal)tUsado.GetValueOrDefault() / 3600);
                decimal? MintUsado = Math.Floor(((decimal)tUsado.GetValueOrDefault() -(HorastUsado.GetValueOrDefault()*3600)) / 60);
                decimal? SegtUsado = ((decimal)tUsado.GetValueOrDefault() - (HorastUsado.GetValueOrDefault() * 3600) - (MintUsado.GetValueOrDefault() * 60));

                String strHorastUsado = "";
                String strMintUsado = "";
                String strSegtUsado ="";

                // Pads to two digits only below 10, so 100 or more hours print in full. For
                // example, 360000 s gives "100:00:00".
                if (HorastUsado < 10)
                {
                    strHorastUsado = "0" + HorastUsado;
                }
                else
                {
                    strHorastUsado = HorastUsado.ToString();
                }
                if (MintUsado < 10)
                {
                    strMintUsado = "0" + MintUsado;
                }
                else
                {
                    strMintUsado = MintUsado.ToString();
                }
                if (SegtUsado < minSegundos)
                {
                    strSegtUsado = "0"+SegtUsado.ToString();
                }
                else
                {
                    strSegtUsado = SegtUsado.ToString();
                }
                // The digits are built first, then a negative tUsado gets a leading "-".
                if (strHorastUsado + ":" + strMintUsado + ":" + strSegtUsado=="00:00:00"){
                    htiempoUso = "00:00:00";
                }
                else if (tUsado < 0) { 
                htiempoUso = "-" +strHorastUsado+":"+ strMintUsado + ":" + strSegtUsado;
                }
                else
                {
                    htiempoUso = strHorastUsado + ":" + strMintUsado + ":" + strSegtUsado;
                }


                // Repeats the same split and padding for vidaUtil, reusing the hour, minute and
                // second variables. They are overwritten here, so htiempoUso has to be finished
                // before this point.
                String hVidaUtil = "";
                 HorastUsado = Math.Floor((decimal)vidaUtil.GetValueOrDefault() / 3600);
                 MintUsado = Math.Floor(((decimal)vidaUtil.GetValueOrDefault() - (HorastUsado.GetValueOrDefault() * 3600)) / 60);
                 SegtUsado = ((decimal)vidaUtil.GetValueOrDefault() - (HorastUsado.GetValueOrDefault() * 3600) - (MintUsado.GetValueOrDefault() * 60));

                 strHorastUsado = "";
                 strMintUsado = "";
                 strSegtUsado = "";

                if (HorastUsado < 10)
                {
                    strHorastUsado = "0" + HorastUsado;
                }
                else
                {
                    strHorastUsado = HorastUsado.ToString();
                }
                if (MintUsado < 10)
                {
                    strMintUsado = "0" + MintUsado;
                }
                else
                {
                    strMintUsado = MintUsado.ToString();
                }
                if (SegtUsado < minSegundos)
                {
                    strSegtUsado = "0" + SegtUsado.ToString();
                }
                else
                {
                    strSegtUsado = SegtUsado.ToString();
                }
                // Same sign handling as above, keyed on vidaUtil.
                if (strHorastUsado + ":" + strMintUsado + ":" + strSegtUsado == "00:00:00")
                {
                    hVidaUtil = "00:00:00";
                }
                else if (vidaUtil < 0)
                {
                    hVidaUtil = "-" + strHorastUsado + ":" + strMintUsado + ":" + strSegtUsado;
                }
                else
                {
                    hVidaUtil = strHorastUsado + ":" + strMintUsado + ":" + strSegtUsado;
                }
                // Joins used time and useful time with " / ".
                return htiempoUso +" / "+ hVidaUtil;
            }
        }

        /// <summary>
        /// True only when tieneConsumible is set and asignado2 is above zero. A null asignado2
        /// makes the lifted comparison false, so the result is false too.
        /// </summary>
        [JsonIgnore]
        public bool muestraGestion
        {
            get
            {
                if (tieneConsumible && asignado2>0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Same notify-on-change pattern as AlmacenItem.seleccionado. The row checkbox template
        /// binds to this name two-way.
        /// </summary>
        private bool Seleccionado;
        public bool seleccionado
        {
            get { return Seleccionado; }
            set
            {
                if (Seleccionado != value)
                {
                    Seleccionado = value;
                    NotifyPropertyChanged("seleccionado");
                }
            }
        }
        public string referenciaHerramienta { get; set;}

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Groups results in three collections: almacenesTodos and almacenes of AlmacenItem, and
    /// consumiblesActivos of ConsumiblesActivoItem. ObservableCollection lets a bound list see
    /// later adds and removes.
    /// </summary>
    public class AlmacenesConConsumiblesResponse
    {
        public ObservableCollection<AlmacenItem> almacenesTodos { get; set; }
        public ObservableCollection<AlmacenItem> almacenes { get; set; }
        public ObservableCollection<ConsumiblesActivoItem> consumiblesActivos { get; set; }
    }

    /// <summary>
    /// Flat record with no change notification. idsContenido and idsContenidoList are separate
    /// properties, and nothing here keeps them in step.
    /// </summary>
    public class HerramientaItem
    {
        public int id { get; set; }
        public int idConsumibles_tipos { get; set; }
        public int idConsumibles_fabricantes { get; set; }
        public string nombre { get; set; }
        public string descripcion{ get; set; }
        public bool tieneNserie { get; set; }
        public int numContenido { get; set; }
        public int vidaUtil { get; set; }
        public double fiabilidad { get; set; }
        public double diametro { get; set; }
        public double longitud { get; set; }
        public double angulo { get; set; }
        public int salto { get; set; }
        public string idERP { get; set; }
        public double coste { get; set; }
        public string tipo_consumible { get; set;}
        public int cantidadNSeries { get; set; }
        public string idsContenido { get; set; }
        public List<int> idsContenidoList{ get; set; }
    }

    /// <summary>
    /// Unlike ConsumiblesActivoItem, its dates, counters, fiabilidad values and baja are
    /// non-nullable. When not set they hold 0, false or DateTime.MinValue rather than null.
    /// </summary>
    public class NserieHerramientaItem
    {
        public int id { get; set; }
        public int idConsumible { get; set; }
        public string consumible { get; set; }
        public string nSerie { get; set; }
        public bool tieneNserie { get; set; }
        public string tipo_en { get; set; }
        public int id_en { get; set; }
        public string en { get; set; }
        public DateTime fechaIni { get; set; }
        public DateTime fechaFin { get; set; }
        public int tUsado { get; set; }
        public int vidaUtil { get; set; }
        public double fiabilidad { get; set; }
        public double fiabilidadActual{ get; set; }
        public int restante { get; set; }
        public bool baja { get; set; }
    }

    /// <summary>
    /// Holds a single id given to the constructor. The public setter still lets it be changed
    /// afterwards.
    /// </summary>
    public class ConsumiblesRequestGest
    {
        public ConsumiblesRequestGest(int id) {
            this.id = id;
        }
        public int id { get; set; }
    }
    /// <summary>
    /// Holds the filtro text exactly as passed, including null or empty.
    /// </summary>
    public class NseriesConFiltroRequest
    {
        public NseriesConFiltroRequest(string f){
            this.filtro = f;
        }
        public string filtro { get; set; }
    }

    /// <summary>
    /// Constructor order is (idAlmacen, history id, posicion), and the second argument lands in id.
    /// AnnadirConsumibleRequest takes (posicion, idAlmacen, history id), so swapping calls between
    /// the two mixes values without any error.
    /// </summary>
    public class MoverAAlmacenConsumibleRequest
    {
        public MoverAAlmacenConsumibleRequest(int idA, int idHc, int pos) {
            this.idAlmacen = idA;
            this.id = idHc;
            this.posicion = pos;
        }
        public int idAlmacen { get; set;}
        public int id { get; set; }
        public int posicion { get; set; }
    }

    /// <summary>
    /// idHCP goes to idHistoricoConsumiblesPadre and idHc to id. Neither value is checked.
    /// </summary>
    public class MoverAConsumibleConsumibleRequest
    {
        public MoverAConsumibleConsumibleRequest(int idHCP, int idHc)
        {
            this.idHistoricoConsumiblesPadre = idHCP;
            this.id = idHc;
        }
        public int idHistoricoConsumiblesPadre { get; set; }
        public int id { get; set; }
    }

    /// <summary>
    /// Same three values as MoverAAlmacenConsumibleRequest, but posicion comes first and the
    /// history id is stored in idHistorico_Consumibles instead of id.
    /// </summary>
    public class AnnadirConsumibleRequest
    {
        public AnnadirConsumibleRequest(int pos, int idA, int idHc)
        {
            this.posicion = pos;
            this.idAlmacen = idA;
            this.idHistorico_Consumibles = idHc;
        }
        public int posicion { get; set; }
        public int idAlmacen { get; set; }
        public int idHistorico_Consumibles { get; set; }
    }

    /// <summary>
    /// Like AnnadirConsumibleRequest, with idHistoricoConsumiblesPadre in place of idAlmacen.
    /// </summary>
    public class AnnadirConsumibleRequestAConsumible
    {
        public AnnadirConsumibleRequestAConsumible(int pos, int idHcp, int idHc)
        {
            this.posicion = pos;
            this.idHistoricoConsumiblesPadre = idHcp;
            this.idHistorico_Consumibles = idHc;
        }
        public int posicion { get; set; }
        public int idHistoricoConsumiblesPadre { get; set; }
        public int idHistorico_Consumibles { get; set; }
    }

    /// <summary>
    /// Setting Id to CellTap makes the grid send cell taps to this command in place of its built-in
    /// handler. Execute then hands the tap back to that handler.
    /// </summary>
    public class HerramientasGrid : DataGridCommand
    {

        public HerramientasGrid() : base()
        {
            this.Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;// Check if the command can be executed on the current DataGrid.
        }

        /// <summary>
        /// StartNew returns at once, and the lambda posts straight back to the UI thread. As a
        /// result, the default CellTap runs after this tap handler has returned rather than inside
        /// it.
        /// </summary>
        public override void Execute(object parameter)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HerramientaItem cellItem = (HerramientaItem)((parameter as Telerik.XamarinForms.DataGrid.DataGridCellInfo).Item);
                    // Owner is the grid this command is attached to. Passing the same parameter
                    // lets its default CellTap behaviour run as if the tap had not been
                    // intercepted.
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellTap, parameter);
                });
            });
        }
    }

    /// <summary>
    /// Same deferred tap pattern as HerramientasGrid, for a grid whose cell items are
    /// NserieHerramientaItem.
    /// </summary>
    public class NserieHerramientasGrid : DataGridCommand
    {

        public NserieHerramientasGrid() : base()
        {
            this.Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;// Check if the command can be executed on the current DataGrid.
        }

        public override void Execute(object parameter)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NserieHerramientaItem cellItem = (NserieHerramientaItem)((parameter as Telerik.XamarinForms.DataGrid.DataGridCellInfo).Item);
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellTap, parameter);
                });
            });
        }
    }

    /// <summary>
    /// Another NserieHerramientaItem grid command, identical in behaviour to
    /// NserieHerramientasGrid.
    /// </summary>
    public class NserieSinHerramientasGrid : DataGridCommand
    {

        public NserieSinHerramientasGrid() : base()
        {
            this.Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;// Check if the command can be executed on the current DataGrid.
        }

        public override void Execute(object parameter)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NserieHerramientaItem cellItem = (NserieHerramientaItem)((parameter as Telerik.XamarinForms.DataGrid.DataGridCellInfo).Item);
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellTap, parameter);
                });
            });
        }
    }

    /// <summary>
    /// Same deferred tap pattern as HerramientasGrid, for a grid whose cell items are AlmacenItem.
    /// </summary>
    public class AlmacenesGrid : DataGridCommand
    {

        public AlmacenesGrid() : base()
        {
            this.Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;// Check if the command can be executed on the current DataGrid.
        }

        public override void Execute(object parameter)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlmacenItem cellItem = (AlmacenItem)((parameter as Telerik.XamarinForms.DataGrid.DataGridCellInfo).Item);
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellTap, parameter);
                });
            });
        }
    }
}
