/*
 * Shows a live view of one installation's fields. The constructor puts a header entry with the
 * installation's name in the list, loads data once and draws it, then starts a 5-second timer that
 * reloads and redraws. CargarCampos stores the parsed server response in instalacionesResult, and
 * DibujarCampos reads it to add or update one CampoInstalacion per referenced field. A generation
 * counter lets OnDisappearing stop the timer and OnAppearing start a new one.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Instalaciones;
using Newtonsoft.Json;
using Telerik.XamarinForms.Primitives;
using Nito.AsyncEx;

namespace FendaFen.Portable
{
    public partial class HMIInstalaciones : ContentPage
    {
        ObservableCollection<CampoInstalacion> campos = new ObservableCollection<CampoInstalacion>();
        InstalacionesModel.Instalacion instalacion;
        InstalacionesModel.InstalacionesDataList instalacionesResult;
        /// <summary>
        /// Bumped on every start and every disappearance; a running timer keeps firing only while
        /// its captured value still matches.
        /// </summary>
        int generacionTimer;
        bool timerDetenido;
        

        public HMIInstalaciones(InstalacionesModel.Instalacion inst)
        {
            InitializeComponent();
            instalacion = inst;
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            // The header entry uses -1 as idReferencia, so DibujarCampos updates it in place for
            // any incoming item whose id is -1.
            CampoInstalacion campoInstalacion = new CampoInstalacion(true, false, -1, inst.nombre, "", 0, 100, 0, "0");
            
            campos.Add(campoInstalacion);
            CamposListView.ItemsSource = campos;
            // AsyncContext.Run waits for the async void load to finish, so the first draw below
            // has data to show.
            AsyncContext.Run(() => CargarCampos());
            DibujarCampos();
            IniciarTimer();
        }

        private void IniciarTimer()
        {
            int generacion = ++generacionTimer;
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                // Returning false ends this Device timer, which is how OnDisappearing stops an
                // older loop without holding a reference to it.
                if (generacion != generacionTimer)
                    return false;
                // CargarCampos is not awaited here, so the draw below uses whatever result the
                // previous load stored.
                CargarCampos();
                DibujarCampos();
                return true;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The first appearance does nothing because the constructor already started a timer.
            if (timerDetenido)
            {
                timerDetenido = false;
                IniciarTimer();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            timerDetenido = true;
            generacionTimer++;
        }

        public async void CargarCampos()
        {
            string cadena = GlobalObject.UserData.mainPath 
            + "Instalaciones/Get_instalaciones_temporal_byId_Xam/" + instalacion.id.ToString();

            var request = new HttpRequestMessage(HttpMethod.Get, cadena);

            try {

                HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);
                

                // A non-success status leaves the previous instalacionesResult in place, so the
                // page keeps showing the last data.
                if (response.IsSuccessStatusCode)
                {
                    var responseText = Webservices.getTempJson( await response.Content.ReadAsStringAsync());
                    // Every "null" in the text becomes -1 before deserializing, so null numbers
                    // arrive as -1.
                    responseText = responseText.Replace("null", "-1");
                    instalacionesResult = JsonConvert.DeserializeObject<InstalacionesModel.InstalacionesDataList>(responseText);
                }
                

            }


            //excepciones
            catch (HttpRequestException ex)
            {
                _ = ex;
                Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar));
                //Algo falla en la conexión     
            }

            catch (TaskCanceledException ex)
            {
                _ = ex;
                //Se ha superado el timeout
                Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar));
            }                    

            catch (Exception ex)
            {
                //otra cosa falla
                _ = ex;

                Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar));
            }
        }
        
        public void DibujarCampos()
        {
            if (instalacionesResult == null || instalacionesResult.data == null)
                return;

            foreach (InstalacionesModel.Instalacion ins in instalacionesResult.data)
            {
                // The history must be a comma-separated list of invariant-culture numbers.
                // "1.5,2,3" becomes [3, 2, 1.5] after the reverse. An empty string throws here,
                // because the list it splits to holds only "".
                ObservableCollection<double> doubleValues = new ObservableCollection<double>(ins.valoresHistoricos.Split(new char[]{','}).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).Reverse().ToList());
                // The value is rounded to one decimal, so 23.46 with unit "bar" becomes "23.5
                // bar", formatted in the current culture.
                ins.valorStr = Math.Round(ins.valor, 1).ToString() + " " + ins.unidad;
        
                var cInst = campos.Where(i => i.idReferencia == ins.idReferencia).FirstOrDefault();
                if (cInst == null)
                {
                    
                    CampoInstalacion camp = new CampoInstalacion(false, true, ins.idReferencia, ins.nombre, 
                    ins.nombreCampo, ins.minimo, ins.maximo, ins.valor, ins.valorStr, doubleValues);
                    campos.Add(camp);
                }
                else
                {
                   cInst.data = cInst.GetCategoricalData(doubleValues);
                   cInst.valor = ins.valor;
                }
            }
        }
        public void Back(object sender, EventArgs args)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
