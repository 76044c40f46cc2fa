/*
 * Holds the readings and limits of one extruder layer as a bindable object: an id, name and order,
 * pressure and motor-revolution values with their Min, Max, unit and active flag, plus
 * transport-rate and motor-load values. Every public property setter stores into its private
 * backing field and then raises PropertyChanged with that property's own name, so bound views
 * refresh. Setting presion_Valor or revolucionesMotor_Valor also recomputes the matching color
 * property from where the value falls in its Min–Max range. The constructor assigns everything
 * through these setters and then computes both colors once more.
 */
using System;
using Xamarin.Forms;

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FendaFen.Portable
{
    public class ExtrusoraCapa : INotifyPropertyChanged
    {
        public ExtrusoraCapa(                    
                    int id, 
                    string nombre, 
                    int orden, 
                    bool presion_Activo, 
                    int presion_Min, 
                    int presion_Max, 
                    Double presion_Valor, 
                    string presion_Unidad, 
                    bool revolucionesMotor_Activo,
                    int revolucionesMotor_Min,
                    int revolucionesMotor_Max,
                    Double revolucionesMotor_Valor,
                    string revolucionesMotor_Unidad,
                    double rendimientoTasaTransporte_Valor,
                    double cargaMotor_Valor){

            // Bounds are assigned before values, so when the presion_Valor and
            // revolucionesMotor_Valor setters run here they already see the final Min and Max; the
            // blocks after the assignments then set both colors again, reading the constructor
            // parameters, which share the property names, rather than the fields.
            this.id = id;
            this.nombre = nombre;
            this.orden = orden;
            this.presion_Activo = presion_Activo;
            this.presion_Min = presion_Min;
            this.presion_Max = presion_Max;
            this.presion_Valor = presion_Valor;
            this.presion_Unidad = presion_Unidad;
            this.revolucionesMotor_Activo = revolucionesMotor_Activo;
            this.revolucionesMotor_Min = revolucionesMotor_Min;
            this.revolucionesMotor_Max = revolucionesMotor_Max;
            this.revolucionesMotor_Valor = revolucionesMotor_Valor;
            this.revolucionesMotor_Unidad = revolucionesMotor_Unidad;
            this.rendimientoTasaTransporte_Valor = rendimientoTasaTransporte_Valor;
            this.cargaMotor_Valor = cargaMotor_Valor;

            // Sacar los colores del valor
            if (presion_Valor > presion_Min && presion_Valor < ((presion_Max - presion_Min) * 0.75) + presion_Min)
            {
                // First band: the value lies strictly above Min and below Min plus 75% of the
                // range; with Min 0 and Max 200 the limit is 150, so a value of 100 lands here.
                this.presion_Color = Color.FromHex("#00c0d5");
            } 
            else if (presion_Valor < ((presion_Max - presion_Min) * 0.90) + presion_Min)
            {
                // Second band: anything that missed the first band but is below Min plus 90% of
                // the range, including values at or below Min; with Min 0 and Max 200, values 160,
                // exactly 150 and 0 all land here.
                this.presion_Color = Color.FromHex("#f1bc38");
            }
            else
            {
                // Third band: values at or above Min plus 90% of the range, e.g. 180 or anything
                // above Max with Min 0 and Max 200; when Min equals Max the range is zero and any
                // value above Min lands here.
                this.presion_Color = Color.FromHex("#f6565b");
            }

            // Same three bands as pressure, computed from the revolution limits; neither
            // revolucionesMotor_Activo nor presion_Activo takes part in choosing a color.
            if (revolucionesMotor_Valor > revolucionesMotor_Min && revolucionesMotor_Valor < ((revolucionesMotor_Max - revolucionesMotor_Min) * 0.75) + revolucionesMotor_Min)
            {
                this.revolucionesMotor_Color = Color.FromHex("#00c0d5");
            }
            else if (revolucionesMotor_Valor < ((revolucionesMotor_Max - revolucionesMotor_Min) * 0.90) + revolucionesMotor_Min)
            {
                this.revolucionesMotor_Color = Color.FromHex("#f1bc38");
            }
            else
            {
                this.revolucionesMotor_Color = Color.FromHex("#f6565b");
            }
        }

        /// <summary>
        /// Each capitalized private field backs the lower-case public property below it; bindings
        /// and callers use the public names, which are the names NotifyPropertyChanged reports.
        /// </summary>
        private int Id;
        public int id {
            get {
                return this.Id;
            }
            set {
                this.Id = value;
                NotifyPropertyChanged();
            }
        }

        private string Nombre;
        public string nombre {
            get {
                return this.Nombre;
            }
            set {
                this.Nombre = value;
                NotifyPropertyChanged();
            }
        }

        private int Orden;
        public int orden {
            get {
                return this.Orden;
            }
            set {
                this.Orden = value;
                NotifyPropertyChanged();
            }
        }

        private Boolean Presion_Activo;
        public Boolean presion_Activo {
            get {
                return this.Presion_Activo;
            }
            set {
                this.Presion_Activo = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Changing a bound does not recompute presion_Color; the color stays as it was until
        /// presion_Valor is set again.
        /// </summary>
        private int Presion_Min;
        public int presion_Min {
            get {
                return this.Presion_Min;
            }
            set {
                this.Presion_Min = value;
                NotifyPropertyChanged();
            }
        }

        private int Presion_Max;
        public int presion_Max {
            get {
                return this.Presion_Max;
            }
            set {
                this.Presion_Max = value;
                NotifyPropertyChanged();
            }
        }

        private Double Presion_Valor;
        public Double presion_Valor {
            get {
                return this.Presion_Valor;
            }
            // Only this setter and the constructor derive presion_Color, and they use the same
            // thresholds, so any change to the bands has to be made in both places.
            set {
                this.Presion_Valor = value;

                // Sacar los colores del valor
                if (presion_Valor > presion_Min && presion_Valor < ((presion_Max - presion_Min) * 0.75) + presion_Min)
                {
                    this.presion_Color = Color.FromHex("#00c0d5");
                }
                else if (presion_Valor < ((presion_Max - presion_Min) * 0.90) + presion_Min)
                {
                    this.presion_Color = Color.FromHex("#f1bc38");
                }
                else
                {
                    this.presion_Color = Color.FromHex("#f6565b");
                }

                // Raised after the color setter has already raised presion_Color, so listeners
                // receive the color change before the value change.
                NotifyPropertyChanged();
            }
        }

        private string Presion_Unidad;
        public string presion_Unidad {
            get {
                return this.Presion_Unidad;
            }
            set {
                this.Presion_Unidad = value;
                NotifyPropertyChanged();
            }
        }

        private Boolean RevolucionesMotor_Activo;
        public Boolean revolucionesMotor_Activo {
            get {
                return this.RevolucionesMotor_Activo;
            }
            set {
                this.RevolucionesMotor_Activo = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// As with pressure, changing revolucionesMotor_Min or revolucionesMotor_Max leaves
        /// revolucionesMotor_Color unchanged until revolucionesMotor_Valor is assigned again.
        /// </summary>
        private int RevolucionesMotor_Min;
        public int revolucionesMotor_Min {
            get {
                return this.RevolucionesMotor_Min;
            }
            set {
                this.RevolucionesMotor_Min = value;
                NotifyPropertyChanged();
            }
        }

        private int RevolucionesMotor_Max;
        public int revolucionesMotor_Max {
            get {
                return this.RevolucionesMotor_Max;
            }
            set {
                this.RevolucionesMotor_Max = value;
                NotifyPropertyChanged();
            }
        }

        private Double RevolucionesMotor_Valor;
        public Double revolucionesMotor_Valor {
            get {
                return this.RevolucionesMotor_Valor;
            }
            // Mirrors the presion_Valor setter: stores the value, reclassifies it against the
            // revolution limits using the 75% and 90% thresholds, raises revolucionesMotor_Color,
            // then raises revolucionesMotor_Valor.
            set
            {
                this.RevolucionesMotor_Valor = value;

                // Sacar los colores del valor
                if (revolucionesMotor_Valor > revolucionesMotor_Min && revolucionesMotor_Valor < ((revolucionesMotor_Max - revolucionesMotor_Min) * 0.75) + revolucionesMotor_Min)
                {
                    this.revolucionesMotor_Color = Color.FromHex("#00c0d5");
                }
                else if (revolucionesMotor_Valor < ((revolucionesMotor_Max - revolucionesMotor_Min) * 0.90) + revolucionesMotor_Min)
                {
                    this.revolucionesMotor_Color = Color.FromHex("#f1bc38");
                }
                else
                {
                    this.revolucionesMotor_Color = Color.FromHex("#f6565b");
                }

                NotifyPropertyChanged();
            }
        }

        private string RevolucionesMotor_Unidad;
        public string revolucionesMotor_Unidad {
            get {
                return this.RevolucionesMotor_Unidad;
            }
            set {
                this.RevolucionesMotor_Unidad = value;
                NotifyPropertyChanged();
            }
        }

        // Variables calculadas
        private Xamarin.Forms.Color Presion_Color; // Calculado a partir de los mins maxs y valor
        /// <summary>
        /// The setter is public, so a caller can put in any color, but the next assignment to
        /// presion_Valor overwrites it with the computed band color.
        /// </summary>
        public Xamarin.Forms.Color presion_Color {
            get {
                return this.Presion_Color;
            }
            set {
                this.Presion_Color = value;
                NotifyPropertyChanged();
            }
        }

        private Xamarin.Forms.Color RevolucionesMotor_Color;
        /// <summary>
        /// Derived the same way from the revolution value and limits; a color set directly here
        /// lasts only until revolucionesMotor_Valor is next assigned.
        /// </summary>
        public Xamarin.Forms.Color revolucionesMotor_Color {
            get {
                return this.RevolucionesMotor_Color;
            }
            set {
                this.RevolucionesMotor_Color = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Stored and notified only; no limits, unit, active flag or color are kept for this value
        /// or for cargaMotor_Valor.
        /// </summary>
        private Double RendimientoTasaTransporte_Valor;
        public Double rendimientoTasaTransporte_Valor {
            get {
                return this.RendimientoTasaTransporte_Valor;
            }
            set {
                this.RendimientoTasaTransporte_Valor = value;
                NotifyPropertyChanged();
            }
        }

        private Double CargaMotor_Valor;
        public Double cargaMotor_Valor {
            get {
                return this.CargaMotor_Valor;
            }
            set {
                this.CargaMotor_Valor = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so a call from a
        /// property setter reports that property's public name without passing it; when nothing has
        /// subscribed, the null check makes the call do nothing.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
