/*
 * Code-behind for a settings page. It fills a language picker from a static map of culture codes
 * to language texts, shows the saved debug flag from Application.Current.Properties, and shows the
 * user's name. When a language is accepted, the UI thread culture and LangFile culture are set and
 * the code is stored under "cultura". Then save persists the properties and posts the code to the
 * server under GlobalObject.UserData.mainPath. The debug toggle switches mainPath between a test
 * and a production base address, so it decides which server later requests, including the language
 * update, reach.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Nito.AsyncEx;
using Plugin.LocalNotifications;
using Plugin.LocalNotifications.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Telerik.XamarinForms.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ajustes : ContentPage
    {
        /// <summary>
        /// Shared by every instance of the page. Keys are culture names passed to CultureInfo, and
        /// values are the texts shown in the picker.
        /// </summary>
        private static Dictionary<string, string> Idiomas = new Dictionary<string, string>();

        public Ajustes()
        {
            InitializeComponent();
            //Añadimos los idiomas disponibles al control RadListPicker
            ObtenerIdiomas();
            // The picker lists the languages in the order the dictionary enumerates them.
            List<Idioma> lidiomas = ToList(Idiomas);
            this.ViewModel_Idioma_list.ItemsSource = lidiomas;

            //Activamos el toggle del modoDebug segun corresponda
            bool b = (bool)Xamarin.Forms.Application.Current.Properties["modoDebugg"];
            // The constructor expects "modoDebugg" to already hold a bool. A missing key throws
            // KeyNotFoundException, and a value of another type throws InvalidCastException.
            this.toggleActivateDebugg.IsToggled = b;

            //Pintamos datos del usuario
            this.NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
        }

        /// <summary>
        /// Each key is overwritten if present and added if not, so repeated calls keep exactly the
        /// three entries "es", "en-GB" and "it". Their values are re-read from LangFile on every
        /// call.
        /// </summary>
        public static void ObtenerIdiomas()
        {
            //Datos de la app
            if (Idiomas.ContainsKey("es"))
            {
                Idiomas["es"] = LangFile.ES;
            }
            else
            {
                Idiomas.Add("es", LangFile.ES);
            }

            if (Idiomas.ContainsKey("en-GB"))
            {
                Idiomas["en-GB"] = LangFile.EN;
            }
            else
            {
                Idiomas.Add("en-GB", LangFile.EN);
            }

            if (Idiomas.ContainsKey("it"))
            {
                Idiomas["it"] = LangFile.IT;
            }
            else
            {
                Idiomas.Add("it", LangFile.IT);
            }
        }

        /// <summary>
        /// Refreshes the map and returns the shared static instance itself, so any caller's changes
        /// affect this page as well.
        /// </summary>
        public static Dictionary<string, string> getIdiomas()
        {
            ObtenerIdiomas();
            return Idiomas;
        }

        public void onClickIdiomaCambio(object sender, EventArgs e)
        {
            RadListPicker rlp = sender as RadListPicker;
            Idioma selectedIdioma = (Idioma)rlp.SelectedItem;
        }

        //Convertimos un diccionario a lista
        public static List<Idioma> ToList(Dictionary<string, string> dic)
        {
            List<Idioma> idiomaList= new List<Idioma>();
            for (int i = 0; i < dic.Count; i++)
            {
                // Idioma takes the display text first and the culture code second.
                Idioma id = new Idioma(dic.ElementAt(i).Value, dic.ElementAt(i).Key);
                idiomaList.Add(id);
            }
            return idiomaList;
        }

        //Aceptar RadPopUP
        public void aceptarIdiomaClicked(object sender, EventArgs e)
        {
            System.Console.WriteLine("aceptarIdiomaClicked");

            RadListPicker rlp = sender as RadListPicker;
            Idioma selectedIdioma = (Idioma)rlp.SelectedItem;

            //Extraemos la cultura de la selección del radlistpicker
            string getCultura = selectedIdioma.cultura;

            // A code such as "en-GB" becomes the thread's UI culture. LangFile.Culture is then set
            // so that LangFile's strings resolve in that language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(getCultura);

            //Actualizamos la cultura en la clase
            LangFile.Culture = new System.Globalization.CultureInfo(getCultura);
            // This has to be stored before save runs, because save reads "cultura" to build the
            // request body.
            Application.Current.Properties["cultura"] = getCultura;

            //Guardar propiedad y colores
            AsyncContext.Run(save);
        }

        //Cerrar RadPopUP
        public void cerrarIdioma(object sender, EventArgs e)
        {
            System.Console.WriteLine("cerrarIdioma");
        }

        /// <summary>
        /// Persists the properties first, so the chosen culture and debug flag survive a restart.
        /// It then posts the user's Id, IdDb and culture, along with 0 and false, as JSON.
        /// </summary>
        private async void save()
        {
            await Application.Current.SavePropertiesAsync();

            //Actualizamos idioma del usuario en BBDD
            string urlFinal = GlobalObject.UserData.mainPath + "Menu/updateUserLang";
            StringContent cc = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new updateUserSettingsRequest(GlobalObject.UserData.Id, GlobalObject.UserData.IdDb, Application.Current.Properties["cultura"].ToString(), 0, false)));
            // The JSON content type is set on the content headers rather than the request headers.
            cc.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // The URL is mainPath followed by "Menu/updateUserLang", so mainPath needs a trailing
            // slash.
            var resp = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, urlFinal) { Content = cc });

        }

        //Nose porque he tenido que hacer esto pero el back del navbar de Ajustes da el error de "classCastException"
        //envio un "Messagingcenter" para que la pagina a la que vuelve ajustes refresque por defecto el rating 
        public void Back(object sender, EventArgs args)
        {
            //solo aplicable a IOS
            if (Device.RuntimePlatform == Device.iOS) {
                // Subscribers listening for "volviendoAtras" from this page type receive this page
                // as the sender.
                MessagingCenter.Send(this, "volviendoAtras");
            }

            //Regresar
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        //DEVELOP METHODS
        public void OnClickModoDebugg(object sender, EventArgs args)
        {
            // The flag is only written to memory here and is saved to storage the next time
            // SavePropertiesAsync runs in save.
            bool b = this.toggleActivateDebugg.IsToggled;
            Xamarin.Forms.Application.Current.Properties["modoDebugg"] = b;

            if ((bool)Xamarin.Forms.Application.Current.Properties["modoDebugg"])
            {
                // The environment variable takes precedence, and the fixed address is used only
                // when the variable is unset. The new base applies to every later request built
                // from mainPath.
                GlobalObject.UserData.mainPath = Environment.GetEnvironmentVariable("FENDAFEN_SERVIDOR_PRUEBAS") ?? "https://testapi.example/";
            }
            else
            {
                GlobalObject.UserData.mainPath = Environment.GetEnvironmentVariable("FENDAFEN_SERVIDOR") ?? "https://appapi.example/";
            }

        }
    }
}
