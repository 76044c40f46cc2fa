/*
 * Shows a roller temperature reading on a gauge and colours it by where it falls in its range,
 * closes the current modal page, and mirrors each layer's pressure and motor-speed values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Telerik.XamarinForms.DataVisualization.Gauges;

namespace FendaFen.Portable
{
    public partial class HMIExtrusoras : ContentPage
    {
        public void cargarDatosGrafico_tempRodilloHalador (int min, int max, int valor)
        {
            Axis_tempRodilloHalador.Minimum = min;
            Axis_tempRodilloHalador.Maximum = max;        

            Valor_tempRodilloHalador.Value = valor; 
            EjeValor_tempRodilloHalador.Value = max;

            TextValor_tempRodilloHalador.Text = valor.ToString();

            //change color
            if(valor > min && valor < (((max-min)*0.75)+min))
            {
                Valor_tempRodilloHalador.Fill = Color.FromHex("#00c0d5");
            }else if (valor < (((max - min) * 0.9) + min))
            {
                Valor_tempRodilloHalador.Fill = Color.FromHex("#f1bc38");
            }else
            {
                Valor_tempRodilloHalador.Fill = Color.FromHex("#f6565b");
            }

        }
 

        public void Back(object sender, EventArgs args)
        {
            // The "volviendoAtras" message is sent only on iOS, and before the pop.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                Xamarin.Forms.MessagingCenter.Send(this, "volviendoAtras");
            }

            // The pop is not awaited, so Back returns before the page closes.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            foreach (ExtrusoraCapa capa in capas)
            {
                // Each value becomes 100 minus itself, so 30 turns into 70, and a second click
                // restores it.
                capa.presion_Valor = 100 - capa.presion_Valor;
                capa.revolucionesMotor_Valor = 100 - capa.revolucionesMotor_Valor;
            }
        }
    }

}
