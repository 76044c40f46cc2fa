/*
 * Shows the quality values for one machine's current operation in a list. The constructor binds an
 * empty collection, then starts CargarValoresCalidad inside an AsyncContext. That method posts the
 * machine's identifiers as JSON, deserializes the reply into a new collection and rebinds the list
 * to it. Any error leaves the list empty, and the loading popup is closed either way. The
 * remaining handlers close the photo popup and navigate back.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.MaquinaModel;
using Nito.AsyncEx;
using Plugin.Connectivity;
using Plugin.LocalNotifications;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisorCalidad : ContentPage
    {
        /// <summary>
        /// Replaced as a whole after a successful load, so the list's ItemsSource has to be
        /// reassigned each time this field changes.
        /// </summary>
        private ObservableCollection<ValorCalidad> listaValores;
        private MaquinaModel.MaquinaData maquinaActual;
        public VisorCalidad(MaquinaModel.MaquinaData maq)
        {
            InitializeComponent();
            maquinaActual = maq;
            listaValores = new ObservableCollection<ValorCalidad>();
            RadList_ValoresPieza.ItemsSource = listaValores;
            AsyncContext.Run(() => CargarValoresCalidad(maquinaActual));
        }

        public async void CargarValoresCalidad(MaquinaModel.MaquinaData maquinaActual)
        {
            try
            {
            string path = GlobalObject.UserData.mainPath + "XamarinApp/Get_ValoresCalidad";
            // The body carries the operation id, the history-of-operations id and the machine id,
            // in that order.
            StringContent content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new ValoresCalidadRequest(maquinaActual.idOperacion, maquinaActual.idHistoricoOperaciones,maquinaActual.id)));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            System.Net.Http.HttpResponseMessage response = await GlobalObject.BypassPostAsync(path, content);
            if (response.IsSuccessStatusCode)
            {
                ListaValorCalidad valorCalidad = Newtonsoft.Json.JsonConvert.DeserializeObject<ListaValorCalidad>(Auxiliares.Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                // Assigning a new collection to the field does not update the list, which is why
                // the next line rebinds it.
                listaValores = valorCalidad.data;
                RadList_ValoresPieza.ItemsSource = listaValores;
            }
            }
            catch (Exception)
            {
            }
            finally
            {
            // Because this is in finally, the loading popup closes after success, after a failed
            // status and after a swallowed exception.
            PopUpCarga.IsOpen = false;
            }
        }



        public void ValueColorChangeCheck(object sender, TextChangedEventArgs e)
        {
        }

        void Ver_Foto(object sender, System.EventArgs e)
        {
            var value = ((Button)sender).CommandParameter;
        }

        public void CerrarPopupFoto(object sender, EventArgs e)
        {
            popup_foto.IsOpen = false;
            // Clears the image so a previous photo is not kept after the popup closes.
            img_popup.Source = "";
        }

        public void Back(object sender, System.EventArgs args)
        {
            // Navigation runs on the main thread.
            Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync().ConfigureAwait(true));
        }
    }
}
