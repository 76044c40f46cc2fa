/*
 * Defines the shapes that the production-history JSON is read into and the command that reacts to
 * a tapped grid cell. historicoProduccionList wraps the response's "data" array. Json.NET fills
 * that array into an ObservableCollection of historicoProduccion rows. Each row exposes
 * lower-camel public properties that match the JSON keys, backed by private auto-properties. Each
 * setter raises PropertyChanged only when the value really changes, so a bound grid redraws just
 * the altered cell. FiltroDataGridCotas is tied to CellTap. It hands the tapped row to
 * GlobalObject.Cotas.AbrirCotasCalidad2 and then lets the grid run its default tap handling.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using Telerik.XamarinForms.DataGrid.Commands;
using System.Net.Http.Headers;

namespace FendaFen.Portable
{
    public class historicoProduccionList
    {
        /// <summary>
        /// Json.NET maps this to the response's "data" key. If that key is absent, the property
        /// stays null.
        /// </summary>
        public ObservableCollection<historicoProduccion> data { get; set; }
    }


    public class historicoProduccion : INotifyPropertyChanged
    {

        /// <summary>
        /// These private auto-properties are the storage for the public properties below. Json.NET
        /// reads only public members by default, so it ignores them, and JSON keys bind only to the
        /// lower-camel properties.
        /// </summary>
        int Id_operaciones_Tipos { get; set; }
        string Nombre { get; set; }
        int CantidadTotal { get; set; }
        double Hechos { get; set; }
        DateTime FechaIni { get; set; }
        DateTime FechaFin { get; set; }
        int Cantidad { get; set; }
        int Edicion { get; set; }
        int Lote { get; set; }
        string FotoOperario { get; set; }
        string TextoIncidencia { get; set; }
        int Valor { get; set; }
        string Observacion { get; set; }
        bool ValorFueraLimites { get; set; }

        public int id_operaciones_Tipos
        {
            get { return Id_operaciones_Tipos; }
            set
            {
                // The equality guard suppresses redundant events. Setting 7 when the value is
                // already 7 raises nothing, while changing it from 7 to 8 raises
                // "id_operaciones_Tipos". The remaining setters follow the same pattern.
                if (Id_operaciones_Tipos != value)
                {
                    Id_operaciones_Tipos = value;
                    NotifyPropertyChanged("id_operaciones_Tipos");
                }
            }
        }

        public string nombre
        {
            get { return Nombre; }
            set
            {
                if (Nombre != value)
                {
                    Nombre = value;
                    NotifyPropertyChanged("nombre");
                }
            }
        }

        public int cantidadTotal
        {
            get { return CantidadTotal; }
            set
            {
                if (CantidadTotal != value)
                {
                    CantidadTotal = value;
                    NotifyPropertyChanged("cantidadTotal");
                }
            }
        }

        public double hechos
        {
            get { return Hechos; }
            set
            {
                // This is an exact double comparison. 0.1 + 0.2 differs from 0.3 and would still
                // raise the event.
                if (Hechos != value)
                {
                    Hechos = value;
                    NotifyPropertyChanged("hechos");
                }
            }
        }

        /// <summary>
        /// Both dates are parsed through LocalDateTimeConverter instead of Json.NET's default
        /// DateTime handling.
        /// </summary>
        [JsonConverter(typeof(LocalDateTimeConverter))]
        public DateTime fechaIni
        {
            get { return FechaIni; }
            set
            {
                if (FechaIni != value)
                {
                    FechaIni = value;
                    NotifyPropertyChanged("fechaIni");
                }
            }
        }
        [JsonConverter(typeof(LocalDateTimeConverter))]
        public DateTime fechaFin
        {
            get { return FechaFin; }
            set
            {
                if (FechaFin != value)
                {
                    FechaFin = value;
                    NotifyPropertyChanged("fechaFin");
                }
            }
        }

        public int cantidad
        {
            get { return Cantidad; }
            set
            {
                if (Cantidad != value)
                {
                    Cantidad = value;
                    NotifyPropertyChanged("cantidad");
                }
            }
        }

        public int edicion
        {
            get { return Edicion; }
            set
            {
                if (Edicion != value)
                {
                    Edicion = value;
                    NotifyPropertyChanged("edicion");
                }
            }
        }
        public int lote
        {
            get { return Lote; }
            set
            {
                if (Lote != value)
                {
                    Lote = value;
                    NotifyPropertyChanged("lote");
                }
            }
        }

        public string fotoOperario
        {
            get { return FotoOperario; }
            set
            {
                if (FotoOperario != value)
                {
                    FotoOperario = value;
                    NotifyPropertyChanged("fotoOperario");
                }
            }
        }

        public string textoIncidencia
        {
            get { return TextoIncidencia; }
            set
            {
                if (TextoIncidencia != value)
                {
                    TextoIncidencia = value;
                    NotifyPropertyChanged("textoIncidencia");
                }
            }
        }

        public int valor
        {
            get { return Valor; }
            set
            {
                if (Valor != value)
                {
                    Valor = value;
                    NotifyPropertyChanged("valor");
                }
            }
        }

        public string observacion
        {
            get { return Observacion; }
            set
            {
                if (Observacion != value)
                {
                    Observacion = value;
                    NotifyPropertyChanged("observacion");
                }
            }
        }

        /// <summary>
        /// The JSON key "valorFueraLimites" fills this flag through the same change-guarded setter
        /// as the other fields.
        /// </summary>
        public bool valorFueraLimites
        {
            get { return ValorFueraLimites; }
            set
            {
                if (ValorFueraLimites != value)
                {
                    ValorFueraLimites = value;
                    NotifyPropertyChanged("valorFueraLimites");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes the property name explicitly. CallerMemberName would supply the
        /// calling property's name only if a setter called this method with no argument. The
        /// null-conditional invoke does nothing when no view has subscribed yet.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #region Filtro
    public class FiltroDataGridCotas : DataGridCommand
    {
        public FiltroDataGridCotas()
        {
            // Setting Id to CellTap makes the grid route every cell tap to this command instead of
            // its built-in handler.
            this.Id = DataGridCommandId.CellTap;
        }

        public override bool CanExecute(object parameter)
        {
            // There is no precondition, so every tap is accepted.
            return true;
        }

        public override void Execute(object parameter)
        {
            // The tap parameter is a DataGridCellInfo whose Item is the tapped row object. The
            // cast expects rows to be historicoProduccion, which is what CotasCalidad binds as
            // ItemsSource.
            var auxItem = parameter as DataGridCellInfo;
            historicoProduccion item = (historicoProduccion)auxItem.Item;

            FendaFen.Portable.Models.GlobalObject.Cotas.AbrirCotasCalidad2(item);

            // After the custom action, the grid's default CellTap behaviour still runs, so taps
            // keep their normal grid effect in addition to opening the quality view.
            this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CellTap, parameter);
        }
    }
    #endregion
}
