/*
 * Shows a manual's PDF on a page: the constructor fills the operator name label, stores the manual
 * and starts the fetch. The fetch posts an empty JSON body to a URL built from the user's mainPath
 * and the manual id. It then decodes the first returned item's Base64 content and gives the bytes
 * to the PDF viewer.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Manuales;
using Newtonsoft.Json;
using System;

using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;

using System.Net.Http.Headers;
using FendaFen.Portable.Auxiliares;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualesVisor : ContentPage
    {
        private Manual manualItem;
        public ManualesVisor(Manual item)
        {

            InitializeComponent();
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " +
                                             GlobalObject.UserData.Apellido1;
            // Must be set before GetManualPdf runs, because the request URL is built from its id.
            manualItem = item;
            // This is async void and cannot be awaited, so the constructor returns and the page
            // shows before the PDF arrives.
            GetManualPdf();
        }

        public async void GetManualPdf()
        {
            string url = GlobalObject.UserData.mainPath + "Maquinas/manual/" + manualItem.id;
            string jsonBody = "";
            StringContent stringContent = new StringContent(jsonBody);
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
            // A non-success status leaves the viewer empty, with nothing shown or logged.
            if (response.IsSuccessStatusCode)
            {
                var jsonResult = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                try
                {

                    ListaItemManual listaEmpleados = JsonConvert.DeserializeObject<ListaItemManual>(jsonResult);
                    // An empty data list also leaves the viewer blank; JSON or Base64 errors are
                    // caught below and only written to the console.
                    if (listaEmpleados.data.Count > 0)
                    {
                        byte[] bytes = Convert.FromBase64String(listaEmpleados.data[0].archivoBase64);
                        this.pdfViewer.Source = bytes;
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        public void Back(Object sender, EventArgs args)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
