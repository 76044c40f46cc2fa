/*
 * Models a JSON payload of piece validation rows: listaValidacionPiezas wraps the rows in an
 * observable collection, and each itemValidacionPiezas keeps its values in private auto-properties
 * behind lower-case public properties. Each public setter stores the value and raises
 * PropertyChanged with the public property's name, so bound views refresh. Two read-only
 * properties derive display values, a formatted duration and a status image, from the stored
 * fields.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FendaFen.Portable.Auxiliares;
using System.Collections.ObjectModel;

namespace FendaFen.Portable
{
    [Serializable]
    public class listaValidacionPiezas
    {
       /// <summary>
       /// An ObservableCollection lets a bound grid see rows being added or removed, not only
       /// changes to each row's fields.
       /// </summary>
       public ObservableCollection<itemValidacionPiezas> data;
    }

    [Serializable]
    public class itemValidacionPiezas : INotifyPropertyChanged
    {
        private Int32 IdOperacion { get; set; }
        public Int32 idOperacion { get => IdOperacion; set { IdOperacion = value; NotifyPropertyChanged("idOperacion"); } }

        private Int32 IdHistorico_Procesos { get; set; }
        public Int32 idHistorico_Procesos { get => IdHistorico_Procesos; set { IdHistorico_Procesos = value; NotifyPropertyChanged("idHistorico_Procesos"); } }

        private String NombrePieza { get; set; }
        public String nombrePieza { get => NombrePieza; set { NombrePieza = value; NotifyPropertyChanged("nombrePieza"); } }
        
        private String NombrePrograma { get; set; }
        public String nombrePrograma { get => NombrePrograma; set { NombrePrograma = value; NotifyPropertyChanged("nombrePrograma"); } }

        private Boolean Egoera { get; set; }
        public Boolean egoera { get => Egoera; set { Egoera = value; NotifyPropertyChanged("egoera"); } }

        private Int32 TiempoEjecucion { get; set; }
        public Int32 tiempoEjecucion { get => TiempoEjecucion; set { TiempoEjecucion = value; NotifyPropertyChanged("tiempoEjecucion"); } }

        /// <summary>
        /// Turns the stored seconds into days.hours:minutes:seconds; for example 90061 seconds
        /// gives "1.01:01:01".
        /// </summary>
        public String Tejecucion
        {
            get
            {
                TimeSpan t = TimeSpan.FromSeconds(TiempoEjecucion);
                return t.ToString(@"d\.hh\:mm\:ss");
            }
        }


        private Int32 Cantidad { get; set; }
        public Int32 cantidad { get => Cantidad; set { Cantidad = value; NotifyPropertyChanged("cantidad"); } }

        private DateTime FechaIni { get; set; }

        /// <summary>
        /// Both date properties are read and written through LocalDateTimeConverter instead of the
        /// serializer's default date handling.
        /// </summary>
        [JsonConverter(typeof(LocalDateTimeConverter))]
        public DateTime fechaIni { get => FechaIni; set { FechaIni = value; NotifyPropertyChanged("fechaIni"); } }


        private DateTime FechaFin { get; set; }

        [JsonConverter(typeof(LocalDateTimeConverter))]
        public DateTime fechaFin { get => FechaFin; set { FechaFin = value; NotifyPropertyChanged("fechaFin"); } }

        private String NumeroOF { get; set; }
        public String numeroOF { get => NumeroOF; set { NumeroOF = value; NotifyPropertyChanged("numeroOF"); } }

        private String Parte { get; set; }
        public String parte { get => Parte; set { Parte = value; NotifyPropertyChanged("parte"); } }

        private Int32 IdPlanificado { get; set; }
        public Int32 idPlanificado { get => IdPlanificado; set { IdPlanificado = value; NotifyPropertyChanged("idPlanificado"); } }

        private Boolean Detallado { get; set; }
        public Boolean detallado { get => Detallado; set { Detallado = value; NotifyPropertyChanged("detallado"); } }

        private Boolean Visible { get; set; }
        public Boolean visible { get =>  Visible; set { Visible = value; NotifyPropertyChanged("visible"); } }

        private Boolean Resumen { get; set; }
        public Boolean resumen { get => Resumen; set { Resumen = value; NotifyPropertyChanged("resumen"); } }

        private Boolean Ocultado { get; set; }
        public Boolean ocultado { get => Ocultado; set { Ocultado = value; NotifyPropertyChanged("ocultado"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// JsonIgnore keeps this display-only value out of serialized JSON. The returned file name
        /// becomes an ImageSource through Xamarin.Forms' implicit conversion from string.
        /// </summary>
        [JsonIgnore]
        public Xamarin.Forms.ImageSource ImgCalidadCorrecto
        {
            get
            {
                if (egoera)
                {
                    return "Check.png";
                }
                else
                {
                    return "Ixa.png";
                }
            }
        }

        private String NSerie { get; set; }
        /// <summary>
        /// Unlike the other setters, this one compares first: assigning a value equal to the
        /// current one changes nothing and raises no event. It always assigns when the current
        /// value is null.
        /// </summary>
        public String nSerie { get => NSerie; set { if (nSerie == null || !nSerie.Equals(value)) { NSerie = value; NotifyPropertyChanged("nSerie"); } } }

        /// <summary>
        /// CallerMemberName would supply the caller's name, but every setter passes the public name
        /// explicitly; with no subscribers the call does nothing.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        
    }
}
