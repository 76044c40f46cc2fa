/*
 * A bindable record of one stored quality measurement for a machine and operation, with the value,
 * limits, photo, operator and validation state. Every public property wraps a private field and
 * raises PropertyChanged under its own lower-case name, just as ValorCalidad does. The constructor
 * copies its arguments and sets ModificadoPor to -1 and the limit strings and first-sample flag to
 * null, whatever the caller knows. No colouring, range checks or parsing happen in this type.
 */
using System;
using System.ComponentModel;

namespace FendaFen.Portable.Models.Calidad
{
    public class ValorHistoricoCalidad : INotifyPropertyChanged
    {
        private int Id;
        private int IdMaquina;
        private int IdHistorico_operaciones;
        private int IdOFs_Operaciones_Valor;
        private string Valor;
        private string ObservacionResponsable;
        private bool ValorFueraLimites;
        private string Foto;
        private string Foto64;
        /// <summary>
        /// This date is not nullable, unlike FechaValidacion, so each record carries a measurement
        /// date even when it has not been validated.
        /// </summary>
        private DateTime Fecha;
        private int IdUtillajeNSerie;
        private string Frecuencia;
        private int IdOperario;
        private bool Validada;
        private DateTime? FechaValidacion;
        private int IdOperarioValidacion;
        /// <summary>
        /// The limits and nominal value are held as strings, not as the doubles ValorCalidad uses.
        /// Any range comparison would therefore need its own parsing.
        /// </summary>
        private string Maximo;
        private string Minimo;
        private string VNominal;
        /// <summary>
        /// -1 means no modifier has been recorded; the constructor always starts with this value.
        /// </summary>
        private int ModificadoPor;
        private bool? EsPrimera;
        private bool InputarSoloDecimales;

        /// <summary>
        /// Arguments are positional, and several neighbouring ones share a type, so a swapped pair
        /// of ints or strings compiles silently. ModificadoPor, the limit strings and EsPrimera
        /// cannot be passed here and have to be set through their properties afterwards.
        /// </summary>
        public ValorHistoricoCalidad(int id, int idMaquina, int idHistorico_operaciones, int idOFs_Operaciones_Valor, string valor, string observacionResponsable
            , bool valorFueraLimites, string foto, string foto64, DateTime fecha, int idUtillajeNSerie, string frecuencia, int idOperario,
            bool validada, DateTime? fechaValidacion, int idOperarioValidacion, bool inputarSoloDecimales, int tipoFrecuencia)
        {
            this.Id = id;
            this.IdMaquina = idMaquina;
            this.IdHistorico_operaciones = idHistorico_operaciones;
            this.IdOFs_Operaciones_Valor = idOFs_Operaciones_Valor;
            this.Valor = valor;
            this.ObservacionResponsable = observacionResponsable;
            this.ValorFueraLimites = valorFueraLimites;
            this.Foto = foto;
            this.Foto64 = foto64;
            this.Fecha = fecha;
            this.IdUtillajeNSerie = idUtillajeNSerie;
            this.Frecuencia = frecuencia;
            this.IdOperario = idOperario;
            this.Validada = validada;
            this.FechaValidacion = fechaValidacion;
            this.IdOperarioValidacion = idOperarioValidacion;
            // Reset to the "no modifier" value on every construction, regardless of the other
            // arguments.
            this.ModificadoPor = -1;
            // The limits start as null rather than empty strings; callers fill them in through
            // maximo, minimo and vnominal.
            this.Minimo = null;
            this.Maximo = null;
            this.VNominal = null;
            this.EsPrimera = null;
            this.InputarSoloDecimales = inputarSoloDecimales;
            // Assigned through the property because no private field of the same name exists apart
            // from _tipoFrecuencia. No handler is attached yet, so the notification has no effect.
            this.tipoFrecuencia = tipoFrecuencia;
        }

        public int id
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
                NotifyPropertyChanged("id");
            }
        }
        public int idMaquina
        {
            get
            {
                return IdMaquina;
            }
            set
            {
                IdMaquina = value;
                NotifyPropertyChanged("idMaquina");
            }
        }
        public int idHistorico_operaciones
        {
            get
            {
                return IdHistorico_operaciones;
            }
            set
            {
                IdHistorico_operaciones = value;
                NotifyPropertyChanged("idHistorico_operaciones");
            }
        }
        public int idOFs_Operaciones_Valor
        {
            get
            {
                return IdOFs_Operaciones_Valor;
            }
            set
            {
                IdOFs_Operaciones_Valor = value;
                NotifyPropertyChanged("idOFs_Operaciones_Valor");
            }
        }
        public string valor
        {
            get
            {
                return Valor;
            }
            set
            {
                Valor = value;
                NotifyPropertyChanged("valor");
            }
        }
        public string observacionResponsable
        {
            get
            {
                return ObservacionResponsable;
            }
            set
            {
                ObservacionResponsable = value;
                NotifyPropertyChanged("observacionResponsable");
            }
        }
        public bool valorFueraLimites
        {
            get
            {
                return ValorFueraLimites;
            }
            set
            {
                ValorFueraLimites = value;
                NotifyPropertyChanged("valorFueraLimites");
            }
        }
        public string foto
        {
            get
            {
                return Foto;
            }
            set
            {
                Foto = value;
                NotifyPropertyChanged("foto");
            }
        }
        public string foto64
        {
            get
            {
                return Foto64;
            }
            set
            {
                Foto64 = value;
                NotifyPropertyChanged("foto64");
            }
        }
        public DateTime fecha
        {
            get
            {
                return Fecha;
            }
            set
            {
                Fecha = value;
                NotifyPropertyChanged("fecha");
            }
        }
        public int idUtillajeNSerie
        {
            get
            {
                return IdUtillajeNSerie;
            }
            set
            {
                IdUtillajeNSerie = value;
                NotifyPropertyChanged("idUtillajeNSerie");
            }
        }
        public string frecuencia
        {
            get
            {
                return Frecuencia;
            }
            set
            {
                Frecuencia = value;
                NotifyPropertyChanged("frecuencia");
            }
        }
        public int idOperario
        {
            get
            {
                return IdOperario;
            }
            set
            {
                IdOperario = value;
                NotifyPropertyChanged("idOperario");
            }
        }
        public bool validada
        {
            get
            {
                return Validada;
            }
            set
            {
                Validada = value;
                NotifyPropertyChanged("validada");
            }
        }
        public DateTime? fechaValidacion
        {
            get
            {
                return FechaValidacion;
            }
            set
            {
                FechaValidacion = value;
                NotifyPropertyChanged("fechaValidacion");
            }
        }
        public int idOperarioValidacion
        {
            get
            {
                return IdOperarioValidacion;
            }
            set
            {
                IdOperarioValidacion = value;
                NotifyPropertyChanged("idOperarioValidacion");
            }
        }
        /// <summary>
        /// Stored and notified as text with no check that it is a number or that it is above
        /// minimo.
        /// </summary>
        public string maximo
        {
            get
            {
                return Maximo;
            }
            set
            {
                Maximo = value;
                NotifyPropertyChanged("maximo");
            }
        }
        public string minimo
        {
            get
            {
                return Minimo;
            }
            set
            {
                Minimo = value;
                NotifyPropertyChanged("minimo");
            }
        }
        public string vnominal
        {
            get
            {
                return VNominal;
            }
            set
            {
                VNominal = value;
                NotifyPropertyChanged("vnominal");
            }
        }
        /// <summary>
        /// Starts at -1 from the constructor and changes only when a caller sets it.
        /// </summary>
        public int modificadoPor
        {
            get
            {
                return ModificadoPor;
            }
            set
            {
                ModificadoPor = value;
                NotifyPropertyChanged("modificadoPor");
            }
        }
        public bool? esPrimera
        {
            get
            {
                return EsPrimera;
            }
            set
            {
                EsPrimera = value;
                NotifyPropertyChanged("esPrimera");
            }
        }
        public bool inputarSoloDecimales
        {
            get
            {
                return InputarSoloDecimales;
            }
            set
            {
                InputarSoloDecimales = value;
                NotifyPropertyChanged("inputarSoloDecimales");
            }
        }
        /// <summary>
        /// This field keeps the underscore-prefixed style, unlike the capitalised fields declared
        /// earlier; the public property stays lower-case like the others.
        /// </summary>
        int _tipoFrecuencia;
        public int tipoFrecuencia
        {
            get
            {
                return _tipoFrecuencia;
            }
            set
            {
                _tipoFrecuencia = value;
                NotifyPropertyChanged("tipoFrecuencia");
            }
        }
        /// <summary>
        /// Stays null until a binding or caller subscribes, so changes made before that raise
        /// nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in is what listeners receive. Every setter here passes its property's
        /// lower-case name explicitly, so renaming a property means changing that string too.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
