/*
 * Shows the current operator's quality-production history in a data grid, loaded from the server
 * in the background as soon as the page is built. The constructor starts DescargarListado on a
 * pool thread. A continuation shows a generic alert only when that task faults. DescargarListado
 * posts the operator id held in Persistencia.SQLite to the history endpoint and reads the reply as
 * UTF-8 text. On success it deserializes the reply into historicoProduccionList and binds its rows
 * on the main thread. On failure it shows one alert for a server error and another for any other
 * status.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Platform;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Services;
using FendaFen.Portable.Persistencia;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.Primitives;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using Plugin.DeviceInfo;
using System.Net;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CotasCalidad : ContentPage
    {
        public CotasCalidad()
        {
            InitializeComponent();

            // Task.Run keeps the HTTP call off the UI thread. The continuation runs on a pool
            // thread and only if DescargarListado throws, for example when PostAsync cannot reach
            // the server. It therefore routes the alert through BeginInvokeOnMainThread.
            Task.Run(() => DescargarListado()).ContinueWith(t =>
            {
                var error = t.Exception;
                Device.BeginInvokeOnMainThread(async () => await App.Current.MainPage.DisplayAlert("Aviso", "Ha habido un error. Inténtelo de nuevo.", "Cerrar"));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public async Task DescargarListado()
        {
            var auxProduccion = new HttpClient();
            // The request URL is the configured server_name with the endpoint path appended as is,
            // so server_name must end with a slash.
            Uri uri = new Uri(Persistencia.SQLite.server_name + "historicoProduccion/getHistoricoProduccionCalidad");

            // The body is just the operator id as decimal text, so id 42 is sent as "42". A bare
            // number is valid JSON, which matches the content type set below.
            var content = new StringContent(FendaFen.Portable.Persistencia.SQLite.id_operario.ToString());
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var postServicio = await auxProduccion.PostAsync(uri, content);
            // The body is read before the status is checked.
            var byteData = await postServicio.Content.ReadAsByteArrayAsync();
            UTF8Encoding encoding = new UTF8Encoding();
            var responseString = encoding.GetString(byteData, 0, byteData.Length);

            // Only a 2xx status leads to deserialization and a grid update.
            if (postServicio.IsSuccessStatusCode == true)
            {
                try
                {  
                    historicoProduccionList valor = JsonConvert.DeserializeObject<historicoProduccionList>(responseString);
                    // The whole ItemsSource is replaced on the main thread, because this method
                    // runs on the pool thread started by the constructor.
                    Device.BeginInvokeOnMainThread(() => gridHistoricoProduccion.ItemsSource = valor.data);
                }
                catch (Exception e)
                {
                   
                }                
            }
            else
            {
                // A 500 response gets its own message. Every other non-success status, such as 404
                // or 401, gets the retry message.
                if (postServicio.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Device.BeginInvokeOnMainThread(async () => await App.Current.MainPage.DisplayAlert("Aviso", "Ha habido un error inesperado.", "Cerrar"));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => await App.Current.MainPage.DisplayAlert("Aviso", "Ha habido un error. Inténtelo de nuevo.", "Cerrar"));
                }          
            }
        }

        #region Opciones Menu
        /// <summary>
        /// Both start-menu handlers share MenuInicio_Click.
        /// </summary>
        private void MenuInicioTodasaprendo(object sender, EventArgs e)
        {
            MenuInicio_Click();
        }

        private void MenuInicio(object sender, EventArgs e)
        {
            MenuInicio_Click();
        }

        /// <summary>
        /// The menu handlers from here to the end of the region have empty bodies, so tapping those
        /// entries does nothing on this page.
        /// </summary>
        private void OpcionesMaquina(object sender, EventArgs e)
        {
        }

        private void OpcionesMantenimiento(object sender, EventArgs e)
        {
        }

        private void Manuales(object sender, EventArgs e)
        {
        }

        private void OpcionesMantenimientosPreventivos(object sender, EventArgs e)
        {
        }

        private void OpcionesFueraTaller(object sender, EventArgs e)
        {
        }

        private void OpcionesPerfil(object sender, EventArgs e)
        {
        }

        private void OpcionesInstrucciones(object sender, EventArgs e)
        {
        }

        private void OpcionesCorreos(object sender, EventArgs e)
        {
        }

        private void OpcionesLectorEscritura(object sender, EventArgs e)
        {
        }

        private void OpcionesNotas(object sender, EventArgs e)
        {
        }

        private void OpcionesMaquinas(object sender, EventArgs e)
        {
        }

        private void OpcionesIncidencias(object sender, EventArgs e)
        {
        }

        private void OpcionesAjustes(object sender, EventArgs e)
        {
        }

        private void OpcionesCerrarSesion(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
