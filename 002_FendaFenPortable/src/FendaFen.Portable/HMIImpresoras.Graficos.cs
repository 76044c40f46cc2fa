/*
 * Part of the HMIImpresoras page that loads readings into six gauges and closes the page. Each
 * cargarDatosGrafico_ method takes a range and a reading, sets that gauge's axis bounds, its value
 * shape and a second indicator fixed at max, writes the reading as text, and colors the value
 * shape by where the reading falls in the range. The two dryer temperature gauges add a degree
 * sign to their text, while the other four show the bare number. Back closes the page by popping
 * the modal stack, and on iOS it sends a message first.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Shapes;

using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http;
using Telerik.XamarinForms.DataVisualization.Gauges;


namespace FendaFen.Portable
{
	public partial class HMIImpresoras : ContentPage
    {
        /// <summary>
        /// Colors the value shape in three bands relative to the range. With min=0 and max=100, a
        /// reading of 50 is cyan, 80 is amber and 95 is red. A reading at or below min fails the
        /// first test but passes the second, so it also shows amber.
        /// </summary>
        public void cargarDatosGrafico_secadorTempBCD(int min, int max, double valor)
        {
            Axis_secadorTempBCD.Minimum = min;
            Axis_secadorTempBCD.Maximum = max;
            Valor_secadorTempBCD.Value = valor;
            // This indicator always takes max, so it marks the end of the axis and does not follow
            // the reading.
            EjeValor_secadorTempBCD.Value = max;

            // double.ToString follows the current culture, so the decimal separator depends on the
            // device settings.
            TextValor_secadorTempBCD.Text = valor.ToString() + "°";

            // Both thresholds are offsets from min, not fractions of max. With min=20 and max=220,
            // cyan needs a reading above 20 and below 170, and amber covers readings below 200.
            if (valor > min && valor < (((max - min) * .75) + min))
            {
                Valor_secadorTempBCD.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * .9 + min))
            {
                Valor_secadorTempBCD.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_secadorTempBCD.Fill = Color.FromHex("#f6565b");
            }
        }

        /// <summary>
        /// Same bands and indicator handling as the dryer gauge above, applied to the tunnel dryer
        /// controls. Its text also gets a degree sign.
        /// </summary>
        public void cargarDatosGrafico_secadorTunelTempBCD(int min, int max, double valor)
        {
            Axis_secadorTunelTempBCD.Minimum = min;
            Axis_secadorTunelTempBCD.Maximum = max;
            Valor_secadorTunelTempBCD.Value = valor;
            EjeValor_secadorTunelTempBCD.Value = max;

            TextValor_secadorTunelTempBCD.Text = valor.ToString() + "°";

            if (valor > min && valor < (((max - min) * .75) + min))
            {
                Valor_secadorTunelTempBCD.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * .9 + min))
            {
                Valor_secadorTunelTempBCD.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_secadorTunelTempBCD.Fill = Color.FromHex("#f6565b");
            }
        }

        public void cargarDatosGrafico_desbobinadora(int min, int max, double valor)
        {
            Axis_desbobinadora.Minimum = min;
            Axis_desbobinadora.Maximum = max;
            Valor_desbobinadora.Value = valor;
            EjeValor_desbobinadora.Value = max;

            // This text has no unit suffix, unlike the two temperature gauges.
            TextValor_desbobinadora.Text = valor.ToString();

            if (valor > min && valor < (((max - min) * .75) + min))
            {
                Valor_desbobinadora.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * .9 + min))
            {
                Valor_desbobinadora.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_desbobinadora.Fill = Color.FromHex("#f6565b");
            }
        }

        public void cargarDatosGrafico_tomaDeAlimentacion(int min, int max, double valor)
        {
            Axis_tomaDeAlimentacion.Minimum = min;
            Axis_tomaDeAlimentacion.Maximum = max;
            Valor_tomaDeAlimentacion.Value = valor;
            EjeValor_tomaDeAlimentacion.Value = max;

            // This method follows the same pattern as the other gauges, with no unit suffix on the
            // text.
            TextValor_tomaDeAlimentacion.Text = valor.ToString();

            if (valor > min && valor < (((max - min) * .75) + min))
            {
                Valor_tomaDeAlimentacion.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * .9 + min))
            {
                Valor_tomaDeAlimentacion.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_tomaDeAlimentacion.Fill = Color.FromHex("#f6565b");
            }
        }

        public void cargarDatosGrafico_accionadorRodilloEnfriamiento(int min, int max, double valor)
        {
            Axis_accionadorRodilloEnfriamiento.Minimum = min;
            Axis_accionadorRodilloEnfriamiento.Maximum = max;
            Valor_accionadorRodilloEnfriamiento.Value = valor;
            EjeValor_accionadorRodilloEnfriamiento.Value = max;

            TextValor_accionadorRodilloEnfriamiento.Text = valor.ToString();

            if (valor > min && valor < (((max - min) * .75) + min))
            {
                Valor_accionadorRodilloEnfriamiento.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * .9 + min))
            {
                Valor_accionadorRodilloEnfriamiento.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_accionadorRodilloEnfriamiento.Fill = Color.FromHex("#f6565b");
            }
        }

        /// <summary>
        /// The last gauge in this file, using the same 75 and 90 percent bands and the same end
        /// marker at max.
        /// </summary>
        public void cargarDatosGrafico_bobinadora(int min, int max, double valor)
        {
            Axis_bobinadora.Minimum = min;
            Axis_bobinadora.Maximum = max;
            Valor_bobinadora.Value = valor;
            EjeValor_bobinadora.Value = max;

            TextValor_bobinadora.Text = valor.ToString();

            if (valor > min && valor < (((max - min) * .75) + min))
            {
                Valor_bobinadora.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * .9 + min))
            {
                Valor_bobinadora.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_bobinadora.Fill = Color.FromHex("#f6565b");
            }
        }

        public void Back(object sender, EventArgs args)
        {
            // Subscribers get the "volviendoAtras" message only on iOS. It is sent before the
            // modal pop starts.
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<HMIImpresoras>(this, "volviendoAtras");
            }
            // The pop is not awaited, so Back returns before the navigation finishes. It relies on
            // this page being on top of the main page's modal stack.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
