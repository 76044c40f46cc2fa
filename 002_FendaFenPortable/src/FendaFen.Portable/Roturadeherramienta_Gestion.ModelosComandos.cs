/*
 * Defines a page's checkbox cell template, a serialisable consumable-item model and four Telerik
 * DataGrid row-tap commands. The template binds each checkbox two-way to a row's "seleccionado"
 * property and subscribes the page's CheckBox_CheckedChangedModal handler. The model stores tUsado
 * and vidaUtil as second counts and turns them into an "hh:mm:ss / hh:mm:ss" string. When
 * huecoVacio is set, its display properties show "-" instead. Each command takes over the grid's
 * RowTap, posts to the UI thread, casts the tapped row's item, and then runs the grid's default
 * RowTap handling.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Roturadeherramienta_Gestion : ContentPage
    {
        private DataTemplate CrearPlantillaSeleccionado()
        {
            // The factory lambda runs once per generated cell, so each row gets its own CheckBox
            // and its own handler subscription. TwoWay mode writes the tick back to the bound row
            // object.
            return new DataTemplate(() =>
            {
                CheckBox checkBox = new CheckBox();
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "seleccionado", BindingMode.TwoWay);
                // CheckedChanged fires on any IsChecked change, including changes the binding
                // makes when a row's data is applied, not only on user taps.
                checkBox.CheckedChanged += CheckBox_CheckedChangedModal;
                checkBox.HorizontalOptions = LayoutOptions.Center;
                checkBox.Color = Color.White;
                return checkBox;
            });
        }
    }

    /// <summary>
    /// Newtonsoft serialises the plain properties, while the [JsonIgnore] display properties are
    /// computed on read and left out of the JSON.
    /// </summary>
    public class GestionConsumibleItem
    {
        public int idHistorico_Consumibles { get; set; } = 0;
        string _nombre;
        public string nombre
        {
            get
            {
                return _nombre;
            }
            set
            {
                _nombre = value;
            }
        }
        string _tipo;
        public string tipo
        {
            get
            {
                return _tipo;
            }
            set
            {
                _tipo = value;
            }
        }
        string _nSerie;
        public string nSerie
        {
            get
            {
                return _nSerie;
            }
            set
            {
                _nSerie = value;
            }
        }
        public int idHistorico_ConsumiblesPadre { get; set; }
        public int tUsado { get; set; }
        public int vidaUtil { get; set; }
        /// <summary>
        /// fiabilidad and posicion start at zero unless the JSON or the caller sets them.
        /// </summary>
        public double fiabilidad { get; set; } = 0;
        public int posicion { get; set; } = 0;
        public bool tieneNserie { get; set; }
        /// <summary>
        /// Both counts are split into hours, minutes and seconds the same way. For example, tUsado
        /// 3725 and vidaUtil 7200 give "01:02:05 / 02:00:00".
        /// </summary>
        [JsonIgnore]
        public string tiempoUso
        {
            get
            {
                // Converting to Decimal makes the divisions fractional so Math.Floor can take
                // whole hours and minutes.
                Decimal tAnos = tUsado;
                Decimal vAnos = vidaUtil;

                // An empty slot skips all formatting and shows a single "-" rather than a time
                // pair.
                if (huecoVacio) { return "-"; };
                string tiempoUsoAux = "";


                // For 3725 seconds: hR = floor(3725/3600) = 1, mR = floor(125/60) = 2, and sR =
                // 125 - 60*2 = 5.
                Decimal hR = Math.Floor(tAnos / 3600);
                Decimal mR = Math.Floor((tAnos - (hR * 3600)) / 60);
                Decimal sR = (tAnos - (hR * 3600) - (mR * 60));
                string hRStr = "";
                string mRStr = "";
                string sRStr = "";
                // Pads to two digits only below ten, so 123 hours prints as "123" and the string
                // grows past the hh format.
                if (hR < 10)
                {
                    hRStr = "0" + hR.ToString();
                }
                else
                {
                    hRStr = hR.ToString();
                }
                if (mR < 10) { mRStr = "0" + mR.ToString(); } else { mRStr = mR.ToString(); }
                if (sR < 10) { sRStr = "0" + sR.ToString(); } else { sRStr = sR.ToString(); }

                // A zero count ends up as "00:00:00"; any other non-negative count uses the padded
                // parts as they are.
                if (hRStr + ":" + mRStr + ":" + sRStr == "00:00:00")
                {
                    tiempoUsoAux = "00:00:00";
                }
                else
                if (tUsado < 0)
                {
                    tiempoUsoAux = "-" + hRStr + ":" + mRStr + ":" + sRStr;
                }
                else
                {
                    tiempoUsoAux = hRStr + ":" + mRStr + ":" + sRStr;
                }


                string vUtilAux = "";
                // Same breakdown applied to vidaUtil, e.g. 7200 gives hR2 = 2, mR2 = 0, sR2 = 0,
                // which becomes "02:00:00".
                Decimal hR2 = Math.Floor(vAnos / 3600);
                Decimal mR2 = Math.Floor((vAnos - (hR2 * 3600)) / 60);
                Decimal sR2 = (vAnos - (hR2 * 3600) - (mR2 * 60));
                string hRStr2 = "";
                string mRStr2 = "";
                string sRStr2 = "";
                if (hR2 < 10)
                {
                    hRStr2 = "0" + hR2.ToString();
                }
                else
                {
                    hRStr2 = hR2.ToString();
                }
                if (mR2 < 10) { mRStr2 = "0" + mR2.ToString(); } else { mRStr2 = mR2.ToString(); }
                if (sR2 < 10) { sRStr2 = "0" + sR2.ToString(); } else { sRStr2 = sR2.ToString(); }

                if (hRStr2 + ":" + mRStr2 + ":" + sRStr2 == "00:00:00")
                {
                    vUtilAux = "00:00:00";
                }
                else
                if (vidaUtil < 0)
                {
                    vUtilAux = "-" + hRStr2 + ":" + mRStr2 + ":" + sRStr2;
                }
                else
                {
                    vUtilAux = hRStr2 + ":" + mRStr2 + ":" + sRStr2;
                }

                // Used time comes first and useful life second, joined by " / ".
                return tiempoUsoAux + " / " + vUtilAux;
            }
        }
        public int numContenido { get; set; } = 0;
        public int nivel { get; set; }
        /// <summary>
        /// This single flag drives every "-" placeholder and the noHuecoVacio negation below.
        /// </summary>
        public bool huecoVacio { get; set; } = false;
        public int idComsumible { get; set; }
        public int idComsumiblePadre { get; set; }

        [JsonIgnore]
        public string nombreAux
        {
            get
            {
                if (huecoVacio == true)
                {
                    return "-";
                }
                else
                {
                    return nSerie;
                }
            }
        }

        [JsonIgnore]
        public string tipoAux
        {
            get
            {
                if (huecoVacio == true)
                {
                    return "-";
                }
                else
                {
                    return tipo;
                }
            }
        }

        [JsonIgnore]
        public string nSerieAux
        {
            get
            {
                if (huecoVacio == true)
                {
                    return "-";
                }
                else
                {
                    return nSerie;
                }
            }
        }

        [JsonIgnore]
        public bool noHuecoVacio
        {
            get
            {
                if (huecoVacio == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// No initializer, so this stays null until JSON or the caller assigns a collection.
        /// </summary>
        public ObservableCollection<GestionConsumibleItem> listaConsumiblesHijos { get; set; }
    }

    /// <summary>
    /// Setting Id to RowTap in the constructor makes the grid's command service invoke this command
    /// when a row is tapped.
    /// </summary>
    public class HerramientasGrid_Gestion : DataGridCommand
    {
        public HerramientasGrid_Gestion()
        {
            this.Id = DataGridCommandId.RowTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// StartNew hops to a pool thread, which posts straight back to the UI thread, so the work
        /// runs after the current tap event returns. If the parameter is not a DataGridCellInfo,
        /// the "as" yields null and reading Item throws. If the item is not a HerramientaItem, the
        /// cast throws.
        /// </summary>
        public override void Execute(object parameter)
        {
            Task displayAlert = Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HerramientaItem aux = (HerramientaItem)(parameter as DataGridCellInfo).Item;
                    // Hands the same parameter to the grid's built-in RowTap behaviour, so the
                    // default tap handling still happens after this override.
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.RowTap, parameter);
                });
            });
        }
    }

    /// <summary>
    /// Same deferred pattern as above, but the tapped row's item must be an NserieHerramientaItem.
    /// </summary>
    public class NserieHerramientasGrid_Gestion : DataGridCommand
    {
        public NserieHerramientasGrid_Gestion()
        {
            this.Id = DataGridCommandId.RowTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            Task displayAlert = Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NserieHerramientaItem aux = (NserieHerramientaItem)(parameter as DataGridCellInfo).Item;
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.RowTap, parameter);
                });
            });
        }
    }

    /// <summary>
    /// Identical to the previous command, including the NserieHerramientaItem cast, so both can
    /// serve grids bound to that item type.
    /// </summary>
    public class NserieSinHerramientasGrid_Gestion : DataGridCommand
    {
        public NserieSinHerramientasGrid_Gestion()
        {
            this.Id = DataGridCommandId.RowTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            Task displayAlert = Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NserieHerramientaItem aux = (NserieHerramientaItem)(parameter as DataGridCellInfo).Item;
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.RowTap, parameter);
                });
            });
        }
    }

    /// <summary>
    /// Same pattern for grids whose rows hold AlmacenItem objects. The cast fails for any other
    /// item type.
    /// </summary>
    public class AlmacenesGrid_Gestion : DataGridCommand
    {
        public AlmacenesGrid_Gestion()
        {
            this.Id = DataGridCommandId.RowTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            Task displayAlert = Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlmacenItem aux = (AlmacenItem)(parameter as DataGridCellInfo).Item;
                    this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.RowTap, parameter);
                });
            });
        }
    }
}
