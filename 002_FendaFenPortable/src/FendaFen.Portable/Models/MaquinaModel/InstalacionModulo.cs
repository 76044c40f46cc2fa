/*
 * Holds one gauge-style value, with its range, current reading, unit, icon and history, plus the
 * chart series and axis sizes used to draw it. EjeTemperatura holds one axis label value and its
 * height.
 */
using System.Collections.ObjectModel;

namespace FendaFen.Portable.Models.MaquinaModel
{
    public class InstalacionModulo
    {
        public int id { get; set; }
        public string nombre { get; set; }
        public int tipoGrafico { get; set; }
        public int tipoDato { get; set; }
        public int minimo { get; set; }
        public int maximo { get; set; }
        public float valor { get; set; }
        public string codigoIcono { get; set; }
        public string unidad { get; set; }
        public string valoresHistoricos { get; set; }
        public string fechas { get; set; }
        /// <summary>
        /// ObservableCollection notifies bound charts when points are added or removed. Replacing
        /// the whole collection raises nothing, because this class has no change notification.
        /// </summary>
        public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> dataGrafico { get; set; }
        public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> dataGraficoMedia { get; set; }

        public ObservableCollection<EjeTemperatura> datosEjeTemperatura { get; set; }
        public int alturaTemperatura { get; set; }
        public int alturaTemperaturaTransparente { get; set; }
        public int margenDerechoPosicion { get; set; }
        public int cantidadLabelEje { get; set; }
    }

    public class EjeTemperatura
    {
        public int valor { get; set; }
        public double heightLabelValor { get; set; }
    }
}
