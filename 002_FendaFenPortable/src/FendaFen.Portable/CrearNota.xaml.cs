/*
 * A page for creating a new note on a machine or editing an existing one. The constructor used
 * decides the mode by showing either the insert or the update button. Each button's handler reads
 * the editor text and the switch, posts them as JSON to the web service, and on success reloads
 * the machine's notes and closes the modal. An "Unauthorized" reply triggers an access refresh and
 * a retry of the same handler, and exceptions become localized alerts.
 */
using FendaFen.Portable.Auxiliares;

using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrearNota : ContentPage
    {
        /// <summary>
        /// Machine whose notes are reloaded after a successful post; insert also sends its id. Only
        /// the two parameterized constructors set it.
        /// </summary>
        private MaquinaModel.MaquinaData maquinaActual;
        /// <summary>
        /// Note being edited, set only by the edit constructor; ActualizarNota takes its id from
        /// here.
        /// </summary>
        private itemNotasMaquinas nota;
        public CrearNota()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Create mode: only the insert button is visible.
        /// </summary>
        public CrearNota(MaquinaModel.MaquinaData maquinaActual)
        {
            this.maquinaActual = maquinaActual;
            InitializeComponent();
            InsertarButton.IsVisible = true;
            ActualizarButton.IsVisible = false;
        }
        /// <summary>
        /// Edit mode: InitializeComponent runs before the editor and switch are filled from the
        /// note, because the named controls only exist after that call.
        /// </summary>
        public CrearNota(itemNotasMaquinas nota, MaquinaModel.MaquinaData maquinaActual)
        {
            this.maquinaActual = maquinaActual;
            InitializeComponent();
            DescripcionNota.Text = nota.texto;
            PermanenteSwitch.IsToggled = nota.permanente;
            InsertarButton.IsVisible = false;
            ActualizarButton.IsVisible = true;
            this.nota = nota;
        }

        private async void InsertarNota(object sender, EventArgs args)
        {
            string uri = GlobalObject.UserData.mainPath + "Hmi/CrearNota";
            string idMaq = maquinaActual.id.ToString();
            string texto = DescripcionNota.Text;
            // The switch state travels as a numeric string: toggled on gives Convert.ToInt32(true)
            // = 1, so "1"; off gives "0".
            string permanenteJson = Convert.ToInt32(PermanenteSwitch.IsToggled).ToString();

            // Here NotaClass receives the machine id as its first argument, whereas ActualizarNota
            // passes the note id in that position.
            var stringConent = new StringContent(JsonConvert.SerializeObject(new NotaClass(idMaq, texto, permanenteJson)));
            stringConent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                var response = await GlobalObject.BypassPostAsync(uri, stringConent);
                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                   Webservices.getTempJson(responseBody);
                    // The notes reload runs to completion inside AsyncContext.Run before the modal
                    // page is popped.
                    AsyncContext.Run(() =>
                    {
                        GlobalObject.Notas.obtenerNotas(maquinaActual.id);
                    }
                    );
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    // Only a failure whose reason phrase is exactly "Unauthorized" is handled. If
                    // RefreshAccess returns true, the handler calls itself, re-reading the
                    // controls and building a fresh request. Any other failed status shows
                    // nothing.
                    if(response.ReasonPhrase.Equals("Unauthorized"))
                    {
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            InsertarNota(sender, args);
                        }
                    }
                }
            }
            catch (HttpRequestException)
            {
                // HttpRequestException maps to the no-connection message and TaskCanceledException
                // to the timeout message. The general Exception handler comes last so that it only
                // catches what the two specific handlers do not.
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }
        }
        /// <summary>
        /// Same flow as InsertarNota, but it posts to the update endpoint and identifies the note
        /// by its own id instead of the machine id.
        /// </summary>
        private async void ActualizarNota(object sender, EventArgs args)
        {
            string idNota = nota.id.ToString();
            string uri = GlobalObject.UserData.mainPath + "Hmi/ActualizarNota";
            string descrip = DescripcionNota.Text;
            string permanenteJson = Convert.ToInt32(PermanenteSwitch.IsToggled).ToString();

            var stringConent = new StringContent(JsonConvert.SerializeObject(new NotaClass(idNota, descrip, permanenteJson)));
            stringConent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                var response = await GlobalObject.BypassPostAsync(uri, stringConent);
                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
              Webservices.getTempJson(responseBody);
                    AsyncContext.Run(() =>
                    {
                        // The notes are still reloaded by machine id, so the edited note's machine
                        // list is refreshed.
                        GlobalObject.Notas.obtenerNotas(maquinaActual.id);
                    }
                    );
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    // Same single retry rule as on insert: a refreshed access re-runs this handler
                    // with the current editor contents.
                    if (response.ReasonPhrase.Equals("Unauthorized"))
                    {
                        if (GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            ActualizarNota(sender, args);
                        }
                    }
                }
            }
            catch (HttpRequestException)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }
        }
    }
}
