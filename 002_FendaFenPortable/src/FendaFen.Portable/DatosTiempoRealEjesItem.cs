/*
 * Holds one item's live readings as bindable properties. Each setter stores its backing field and
 * then raises PropertyChanged with the property's name, so a bound view refreshes after every
 * assignment, even one that repeats the current value. The donut_Valor setter also picks a color
 * from three bands and assigns it through donut_Color, which raises its own notification before
 * the one for donut_Valor.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class DatosTiempoRealEjesItem : INotifyPropertyChanged
    {
        private int Idmaquina;
        public int idmaquina
        {
            get { return Idmaquina; }
            set
            {
                Idmaquina = value;
                NotifyPropertyChanged("idmaquina");
            }
        }

        private int Id;
        public int id
        {
            get { return Id; }
            set
            {
                Id = value;
                NotifyPropertyChanged("id");
            }
        }

        private bool Motor;
        public bool motor
        {
            get { return Motor; }
            set
            {
                Motor = value;
                NotifyPropertyChanged("motor");
            }
        }

        private int Orden;
        public int orden
        {
            get { return Orden; }
            set
            {
                Orden = value;
                NotifyPropertyChanged("orden");
            }
        }

        private double Rpm;
        public double rpm
        {
            get { return Rpm; }
            set
            {
                Rpm = value;
                NotifyPropertyChanged("rpm");
            }
        }

        private double Temp;
        public double temp
        {
            get { return Temp; }
            set
            {
                Temp = value;
                NotifyPropertyChanged("temp");
            }
        }

        private double Consumo;
        public double consumo
        {
            get { return Consumo; }
            set
            {
                Consumo = value;
                NotifyPropertyChanged("consumo");
            }
        }

        private double Posactual;
        public double posactual
        {
            get { return Posactual; }
            set
            {
                Posactual = value;
                NotifyPropertyChanged("posactual");
            }
        }

        private double Posrestante;
        public double posrestante
        {
            get { return Posrestante; }
            set
            {
                Posrestante = value;
                NotifyPropertyChanged("posrestante");
            }
        }


        private double Poscomando;
        public double poscomando
        {
            get { return Poscomando; }
            set
            {
                Poscomando = value;
                NotifyPropertyChanged("poscomando");
            }
        }

        private double Donut_Valor;
        public double donut_Valor
        {
            get { return Donut_Valor; }
            set
            {
                Donut_Valor = value;

                // Bands: a value strictly between 0 and 75 gets the first color, 75 up to just
                // under 90 gets the second, and 90 or more gets the third. For example, 80 fails
                // the first test and passes 80 < 90. A value of 0 or below also fails the first
                // test and, being under 90, takes the second color.
                if (donut_Valor > 0 && donut_Valor < 75)
                {
                    donut_Color = Color.FromHex("#36a884");
                }
                else if (donut_Valor < 90)
                {
                    donut_Color = Color.FromHex("#f1bc38");
                }
                else
                {
                    donut_Color = Color.FromHex("#f6565b");
                }

                // This is raised after the color assignment, so listeners see donut_Color change
                // first and donut_Valor second.
                NotifyPropertyChanged("donut_Valor");
            }
        }

        /// <summary>
        /// This is normally set by the donut_Valor setter, so a direct assignment is overwritten
        /// the next time donut_Valor is set.
        /// </summary>
        private Color Donut_Color;
        public Color donut_Color
        {
            get { return Donut_Color; }
            set
            {
                Donut_Color = value;
                NotifyPropertyChanged("donut_Color");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass the name explicitly; if they omit it, CallerMemberName supplies the calling
        /// member's name. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
