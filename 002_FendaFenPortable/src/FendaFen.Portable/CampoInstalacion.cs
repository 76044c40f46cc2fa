/*
 * A bindable item that describes one value with an integer range, display text and an optional
 * chart series, and raises a change notice on every property assignment so a bound view refreshes.
 * The main constructor fills the properties through their public setters, derives step and middle
 * from min and max, and turns an optional list of doubles into indexed chart points through
 * GetCategoricalData. The shorter constructor passes null, which leaves data unset.
 */
using FendaFen.Portable.Models.Instalaciones;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FendaFen.Portable
{
    public class CampoInstalacion : INotifyPropertyChanged
    {
        private bool EsInstalacion;
        /// <summary>
        /// Each lowercase public property wraps the capitalized private field above it and raises
        /// PropertyChanged with its own name on every set, even when the new value equals the old
        /// one.
        /// </summary>
        public bool esInstalacion { get { return EsInstalacion; } set { EsInstalacion = value; NotifyPropertyChanged("esInstalacion"); } }
        private bool EsCampo;
        public bool esCampo { get { return EsCampo; } set { EsCampo = value; NotifyPropertyChanged("esCampo"); } }
        private int IdReferencia;
        public int idReferencia { get { return IdReferencia; } set { IdReferencia = value; NotifyPropertyChanged("idReferencia"); } }
        private string Nombre;
        public string nombre { get { return Nombre; } set { Nombre = value; NotifyPropertyChanged("nombre"); } }
        private string NombreCampo;
        public string nombreCampo { get { return NombreCampo; } set { NombreCampo = value; NotifyPropertyChanged("nombreCampo"); } }
        private int Min;
        public int min { get { return Min; } set { Min = value; NotifyPropertyChanged("min"); } }
        private int Max;
        public int max { get { return Max; } set { Max = value; NotifyPropertyChanged("max"); } }
        private int Step;
        public int step { get { return Step; } set { Step = value; NotifyPropertyChanged("step"); } }
        private int Middle;
        public int middle { get { return Middle; } set { Middle = value; NotifyPropertyChanged("middle"); } }
        private double Valor;
        public double valor { get { return Valor; } set { Valor = value; NotifyPropertyChanged("valor"); } }
        private string ValorStr;
        public string valorStr { get { return ValorStr; } set { ValorStr = value; NotifyPropertyChanged("valorStr"); } }
        private ObservableCollection<InstalacionesModel.CategoricalData> Data;
        public ObservableCollection<InstalacionesModel.CategoricalData> data { get { return Data; } set { Data = value; NotifyPropertyChanged("data"); } }

        public CampoInstalacion(bool esInstalacion, bool esCampo, int idReferencia, string nombre, string nombreCampo, int min, int max, double valor, string valorStr, ObservableCollection<double> arrayValores)
        {
            this.esInstalacion = esInstalacion;
            this.esCampo = esCampo;
            this.idReferencia = idReferencia;
            this.nombre = nombre;
            this.nombreCampo = nombreCampo;
            this.min = min;
            this.max = max;
            // Integer division truncates: min 0 and max 12 give step 2, and any range under 5
            // gives step 0.
            this.step = (max - min) / 5;
            // Half the range, truncated, offset from min: min 3 and max 10 give 7 / 2 = 3, plus 3,
            // so middle is 6.
            this.middle = ((max - min) / 2) + min;
            this.valor = valor;
            this.valorStr = valorStr;

            // With a null list, data stays null rather than becoming an empty collection. The
            // check also guards GetCategoricalData, whose foreach would throw on null.
            if (arrayValores != null)
            {
                // Writes the backing field directly, so unlike the assignments above it raises no
                // notice.
                this.Data = GetCategoricalData(arrayValores);
            }
        }

        public CampoInstalacion(bool esInstalacion, bool esCampo, int idReferencia, string nombre, string nombreCampo, int min, int max, double valor, string valorStr)
            : this(esInstalacion, esCampo, idReferencia, nombre, nombreCampo, min, max, valor, valorStr, null)
        {
        }

        /// <summary>
        /// Categories are zero-based positions in enumeration order, as strings: [4.5, 7] becomes
        /// ("0", 4.5) and ("1", 7). An empty list gives an empty collection.
        /// </summary>
        public ObservableCollection<InstalacionesModel.CategoricalData> GetCategoricalData(ObservableCollection<double> arrayValores)
        {
            ObservableCollection<InstalacionesModel.CategoricalData> data = new ObservableCollection<InstalacionesModel.CategoricalData>();
            int i = 0;
            foreach (var valor in arrayValores)
            {
                data.Add(new InstalacionesModel.CategoricalData() { Category = i.ToString(), Value = valor });
                i++;
            }
            return data;
        }

        #region INotifyPropretyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass explicit names, so the caller-name default applies only to calls made
        /// without one. With no subscribers, nothing is raised.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
