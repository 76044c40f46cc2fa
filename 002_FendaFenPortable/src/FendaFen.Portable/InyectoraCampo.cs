/*
 * Holds one set of values (a name, several text and numeric values, a step, a middle and a current
 * value) and raises PropertyChanged whenever any of them is assigned. Each lowercase public
 * property wraps a capitalized private field. The constructor and ActualizarCampo both write
 * through those properties, so every assignment goes through NotifyPropertyChanged and is reported
 * under the property's own name.
 */
using System.ComponentModel;

namespace FendaFen.Portable
{
	public class InyectoraCampo : INotifyPropertyChanged
    {


        /// <summary>
        /// Stays null until a handler subscribes; NotifyPropertyChanged checks for that before
        /// raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These backing fields are read and written only inside the lowercase properties below;
        /// writing a field directly would skip the change notification.
        /// </summary>
        private int Id;
        private string Nombre;
        private string ValorActualStr;
        private string Dim;
        private string Programado;
        private string Toler;
        private double Minimo;
        private double Maximo;
        private double Step;
        private double Middle;
        private double ValorActual;

        /// <summary>
        /// Assigns through the properties, but no handler can be attached while the object is still
        /// being built, so these writes raise nothing.
        /// </summary>
        public InyectoraCampo(int id, string nombre,  string valorActualStr, string dim, string programado, string toler, double minimo, double maximo, double step, double middle,  double valorActual)
        {
            this.id = id;
            this.nombre = nombre;
            this.valorActualStr = valorActualStr;
            this.dim = dim;
            this.programado = programado;
            this.toler = toler;
            this.minimo = minimo;
            this.maximo = maximo;
            this.step = step;
            this.middle = middle;
            this.valorActual = valorActual;
        }

        /// <summary>
        /// Rewrites every value except id on the same object, so existing subscribers keep
        /// receiving updates. Each of the ten assignments raises its own PropertyChanged, even when
        /// the new value equals the old one.
        /// </summary>
        public void ActualizarCampo(string nombre, string valorActualStr, string dim, string programado, string toler, double minimo, double maximo, double step, double middle, double valorActual)
        {
            this.nombre = nombre;
            this.valorActualStr = valorActualStr;
            this.dim = dim;
            this.programado = programado;
            this.toler = toler;
            this.minimo = minimo;
            this.maximo = maximo;
            this.step = step;
            this.middle = middle;
            this.valorActual = valorActual;
        }
        /// <summary>
        /// Every property follows this pattern: store the value, then notify under the property's
        /// name (here "id"), which CallerMemberName supplies.
        /// </summary>
        public int id
        {
            get { return Id; }
            set
            {
                this.Id = value;
                NotifyPropertyChanged();
            }
        }

        public string nombre
        {
            get { return Nombre; }
            set
            {
                this.Nombre = value;
                NotifyPropertyChanged();
            }
        }

        public string valorActualStr
        {
            get { return ValorActualStr; }
            set
            {
                this.ValorActualStr = value;
                NotifyPropertyChanged();
            }
        }

        public string dim
        {
            get { return Dim; }
            set
            {
                this.Dim = value;
                NotifyPropertyChanged();
            }
        }

        public string programado
        {
            get { return Programado; }
            set
            {
                this.Programado = value;
                NotifyPropertyChanged();
            }
        }

        public string toler
        {
            get { return Toler; }
            set
            {
                this.Toler = value;
                NotifyPropertyChanged();
            }
        }

        public double minimo
        {
            get { return Minimo; }
            set
            {
                this.Minimo = value;
                NotifyPropertyChanged();
            }
        }

        public double maximo
        {
            get { return Maximo; }
            set
            {
                this.Maximo = value;
                NotifyPropertyChanged();
            }
        }

        public double step
        {
            get { return Step; }
            set
            {
                this.Step = value;
                NotifyPropertyChanged();
            }
        }

        public double middle
        {
            get { return Middle; }
            set
            {
                this.Middle = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Independent of valorActualStr: setting one does not change or notify the other.
        /// </summary>
        public double valorActual
        {
            get { return ValorActual; }
            set
            {
                this.ValorActual = value;
                NotifyPropertyChanged();
            }
        }


        /// <summary>
        /// Setters call this with no argument, and CallerMemberName fills in the calling member's
        /// name. Listeners therefore receive the lowercase property name, such as "valorActual",
        /// not the capitalized field name.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The null-conditional call skips raising when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }



    }
}
