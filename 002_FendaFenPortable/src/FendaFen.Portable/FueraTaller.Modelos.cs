/*
 * Defines the check-box cell template for the FueraTaller page and the data classes sent and
 * received as JSON: a wrapper holding a collection of OF rows, the row type itself, and a request
 * type made of identifier strings. Each row keeps its values in private uppercase auto-properties
 * and exposes lowercase public properties that raise PropertyChanged only when the value really
 * changes. The template binds each check box two-way to a row's "seleccionado" property, so
 * ticking a box writes straight into the row and fires its change event. Dates on rows go through
 * LocalDateTimeConverter whenever Newtonsoft.Json reads or writes them.
 */
using FendaFen.Portable.Auxiliares;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class FueraTaller : ContentPage
    {
        #region plantillas
        /// <summary>
        /// A new DataTemplate is built on every read of this property. Each cell it creates is a
        /// CheckBox, and the binding finds the row's property by the string path, so the path must
        /// match the public lowercase name exactly.
        /// </summary>
        DataTemplate SeleccionadoTemplate
        {
            get
            {
                return new DataTemplate(() =>
                {
                    CheckBox check = new CheckBox
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        Color = Color.Black
                    };
                    // With TwoWay, a tap on the box sets seleccionado on the bound row, and that
                    // setter raises PropertyChanged. The path string is not checked when the code
                    // compiles, so renaming the property leaves the box unbound without any error.
                    check.SetBinding(CheckBox.IsCheckedProperty, "seleccionado", BindingMode.TwoWay);
                    return check;
                });
            }
        }
        #endregion
    }

    [Serializable]
    public class ListaOFsFueraTaller
    {
        /// <summary>
        /// Newtonsoft.Json serializes public fields, so the collection appears under the JSON key
        /// "data".
        /// </summary>
        public ObservableCollection<OFsFueraTallerClass> data;

        public ListaOFsFueraTaller(ObservableCollection<OFsFueraTallerClass> datos)
        {
            // Keeps the caller's collection reference, so later adds or removes made through
            // either reference show up in both. A null argument is stored as it is.
            data = datos;
        }


    }

    [Serializable]
    public class OFsFueraTallerClass : INotifyPropertyChanged
    {
        /// <summary>
        /// These private properties are only storage. Newtonsoft.Json skips non-public members by
        /// default, so only the lowercase public properties appear in the JSON.
        /// </summary>
        int Id { get; set; }
        int IdOperacion { get; set; }
        int RefOF { get; set; }
        string NomrePieza { get; set; }
        string NombreParte { get; set; }
        string NombrePrograma { get; set; }
        string Cliente { get; set; }
        string SubCliente { get; set; }
        int Planificado { get; set; }
        int TiempoEstimado { get; set; }
        DateTime FechaSalida { get; set; }
        DateTime FechaEntrada { get; set; }
        bool Fuera { get; set; }
        int IdHPFuera { get; set; }
        bool Seleccionado { get; set; }

        public int id
        {
            get { return Id; }
            set
            {
                // The equality guard stops repeated assignments from raising events. For example,
                // setting id to 5 twice raises PropertyChanged only once.
                if (Id != value)
                {
                    Id = value;
                    // The name is passed as a literal and must match the property name exactly, or
                    // bound listeners will not refresh.
                    NotifyPropertyChanged("id");
                }
            }
        }

        public int idOperacion
        {
            get { return IdOperacion; }
            set
            {
                if (IdOperacion != value)
                {
                    IdOperacion = value;
                    NotifyPropertyChanged("idOperacion");
                }
            }
        }

        public int refOF
        {
            get { return RefOF; }
            set
            {
                if (RefOF != value)
                {
                    RefOF = value;
                    NotifyPropertyChanged("refOF");
                }
            }
        }

        public string nomrePieza
        {
            get { return NomrePieza; }
            set
            {
                // For strings, != compares values rather than references, so changing null to ""
                // counts as a change and raises the event.
                if (NomrePieza != value)
                {
                    NomrePieza = value;
                    NotifyPropertyChanged("nomrePieza");
                }
            }
        }

        public string nombreParte
        {
            get { return NombreParte; }
            set
            {
                if (NombreParte != value)
                {
                    NombreParte = value;
                    NotifyPropertyChanged("nombreParte");
                }
            }
        }

        public string nombrePrograma
        {
            get { return NombrePrograma; }
            set
            {
                if (NombrePrograma != value)
                {
                    NombrePrograma = value;
                    NotifyPropertyChanged("nombrePrograma");
                }
            }
        }

        public string cliente
        {
            get { return Cliente; }
            set
            {
                if (Cliente != value)
                {
                    Cliente = value;
                    NotifyPropertyChanged("cliente");
                }
            }
        }

        public string subCliente
        {
            get { return SubCliente; }
            set
            {
                if (SubCliente != value)
                {
                    SubCliente = value;
                    NotifyPropertyChanged("subCliente");
                }
            }
        }

        public int planificado
        {
            get { return Planificado; }
            set
            {
                if (Planificado != value)
                {
                    Planificado = value;
                    NotifyPropertyChanged("planificado");
                }
            }
        }

        public int tiempoEstimado
        {
            get { return TiempoEstimado; }
            set
            {
                if (TiempoEstimado != value)
                {
                    TiempoEstimado = value;
                    NotifyPropertyChanged("tiempoEstimado");
                }
            }
        }
        /// <summary>
        /// LocalDateTimeConverter handles this member's conversion to and from JSON. If the JSON
        /// has no value for it, the field keeps DateTime's default.
        /// </summary>
        [JsonConverter(typeof(LocalDateTimeConverter))]
        public DateTime fechaSalida
        {
            get
            {
                return FechaSalida;
            }
            set
            {
                // DateTime comparison looks only at ticks and ignores Kind, so a value that
                // differs only in Kind is not stored and raises nothing.
                if (FechaSalida != value)
                {
                    FechaSalida = value;
                    NotifyPropertyChanged("fechaSalida");
                }
            }
        }
        [JsonConverter(typeof(LocalDateTimeConverter))]
        public DateTime fechaEntrada
        {
            get
            {
                return FechaEntrada;
            }
            set
            {
                if (FechaEntrada != value)
                {
                    FechaEntrada = value;
                    NotifyPropertyChanged("fechaEntrada");
                }

            }
        }

        public bool fuera
        {
            get { return Fuera; }
            set
            {
                if (Fuera != value)
                {
                    Fuera = value;
                    NotifyPropertyChanged("fuera");
                }
            }
        }

        public int idHPFuera
        {
            get { return IdHPFuera; }
            set
            {
                if (IdHPFuera != value)
                {
                    IdHPFuera = value;
                    NotifyPropertyChanged("idHPFuera");
                }
            }
        }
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

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null check covers the case where nothing has subscribed yet. The
            // CallerMemberName default applies only when the argument is left out, and every
            // setter here passes its name explicitly.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class FueraTallerOFRequestListClass
    {
        /// <summary>
        /// The list is null until a caller assigns it, and it is written under the JSON key "data".
        /// </summary>
        public List<FueraTallerOFRequestClass> data;
    }
    [Serializable]
    public class FueraTallerOFRequestClass
    {
        public string idPlanificados { get; set; }
        public string idOperacion { get; set; }
        public string idMaquina { get; set; }
        public string idHPs { get; set; }



        /// <summary>
        /// The parameter names match the property names, so Newtonsoft.Json can match JSON keys to
        /// this constructor, which is the class's only one. Each value is stored as the string it
        /// arrives as.
        /// </summary>
        public FueraTallerOFRequestClass(string idPlanificados, string idOperacion, string idMaquina, string idHPs)
        {
            this.idPlanificados = idPlanificados;
            this.idOperacion = idOperacion;
            this.idMaquina = idMaquina;
            this.idHPs = idHPs;
        }
    }
}
