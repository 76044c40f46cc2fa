/*
 * Shows live data for one injection machine. CargarCampos requests the machine's real-time record
 * by id into inyectorasResult, DibujarCampos draws it, and a five-second timer repeats both. The
 * first load finishes inside AsyncContext.Run before the first draw. Failures raise a single alert
 * through MostrarAlerta. alertaMostrada stays set until a later request succeeds, so a run of
 * failures shows only one alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class HMIInyectoras : ContentPage
    {
        Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual;
        InyectoraDataList inyectorasResult;
        ObservableCollection<InyectoraCampo> campos = new ObservableCollection<InyectoraCampo>();
        volatile bool alertaMostrada;

        public HMIInyectoras(Models.MaquinaModel.MaquinaModel.MaquinaData iny)
        {
            InitializeComponent();
            maquinaActual = iny;
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            CamposListView.ItemTemplate = new DataTemplate(new PlantillaCampo().LoadDataTemplate);
            CamposListView.ItemsSource = campos;
            ImageHolder.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => HamburgetBtnPressed()) });

            AsyncContext.Run(() => CargarCampos());
            DibujarCampos();
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                var navigationStack = GlobalObject.Navigation.ModalStack;
                // Loads and draws only while this page is on top. While another modal page covers
                // it, the timer keeps running without loading, and it stops once the page has left
                // the modal stack.
                if (navigationStack.Count > 0 && navigationStack[navigationStack.Count - 1] == this)
                {
                    CargarCampos();
                    DibujarCampos();
                    return true;
                }
                return navigationStack.Contains(this);
            });
        }

        public async void CargarCampos()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, GlobalObject.UserData.mainPath + "Hmi/CargaTiempoRealInyectora_byId_Xam/" + maquinaActual.id);
            try
            {
                var response = await GlobalObject.BypassSendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    // Every literal null in the response text becomes -1 before deserializing.
                    var json = Webservices.getTempJson(await response.Content.ReadAsStringAsync()).Replace("null", "-1");
                    inyectorasResult = JsonConvert.DeserializeObject<InyectoraDataList>(json);
                    // A success re-arms MostrarAlerta, so the next failure can alert again.
                    alertaMostrada = false;
                }
            }
            catch (HttpRequestException)
            {
                MostrarAlerta(LangFile.SinConexion);
            }
            catch (TaskCanceledException)
            {
                // A timed-out HTTP request throws TaskCanceledException, which is reported here as
                // the wait-time message.
                MostrarAlerta(LangFile.TiempoEsperaAgotado);
            }
            catch (Exception)
            {
                MostrarAlerta(LangFile.AlgunError);
            }
        }

        private void MostrarAlerta(string mensaje)
        {
            if (alertaMostrada) return;
            alertaMostrada = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Errors from showing the alert are discarded so they do not escape this async
                // lambda on the main thread.
                try
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, mensaje, "", LangFile.Aceptar);
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
