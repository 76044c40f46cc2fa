/*
 * Lets an operator switch the logged-in user. Tapping an entry in the operator list stores that
 * user's name and opens a password popup. Accepting the popup first checks, on every platform
 * except UWP, that the running app version is still supported. It then runs the login
 * synchronously, and if a user ends up active, applies that user's language and replaces the main
 * page with the shifts page. The fields carry the chosen name, database id and password from the
 * tap handler to the accept handler and on into the login request.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Idiomas;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Services;
using Xamarin.Essentials;
using Nito.AsyncEx;
using System.Linq;
using FendaFen.Portable.Models;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CambioUsuario : ContentPage
    {
        string NombreUsuario = "";
        /// <summary>
        /// Stays -1 until a tap copies the database id stored under the "idDb" application
        /// property.
        /// </summary>
        int IdDb = -1;
        string pass = "";

        ConfiguracionMaquinasService _configuracionService = new ConfiguracionMaquinasService();

        public CambioUsuario()
        {
            // The operator data is built before the view exists, and the list's source is assigned
            // only after InitializeComponent has created OperarioslistView.
            OperariosList DataOperarios = new OperariosList();
            InitializeComponent();

            OperarioslistView.ItemsSource = DataOperarios.usuarios.data;
        }

        public void CambiarUsuario(object sender, EventArgs e)
        {
            // The tap gesture's parameter carries the user name, so the cast requires the handler
            // to be wired to a tap gesture.
            var tgr = (TappedEventArgs)e;
            NombreUsuario = tgr.Parameter.ToString();
            IdDb = Convert.ToInt32(Application.Current.Properties["idDb"]);
            // Clears the previous entry so a password typed for another user is not resent.
            ntry_Pass.Text = "";
            PopUpPassword.IsOpen = true;
            PopUpPasswordWrapper.IsVisible = true;
        }

        async private void Aceptar_Popup_Clicked(object sender, EventArgs e)
        {
            pass = ntry_Pass.Text;

            if (!Device.RuntimePlatform.Equals("UWP"))
            {
                // Counts the compatible versions reported by the service that equal the current
                // user's app version; a count of zero means this build is no longer accepted.
                var actualizacionesCompatibles = (await _configuracionService.obtenerActualizacionesCompatibles())
                  .Where(element => element.version.Equals(GlobalObject.UserData.versionApp)).Count();

                if (actualizacionesCompatibles <= 0)
                {
                    bool respuesta = await DisplayAlert(LangFile.Aviso, LangFile.AppNoActualizada, LangFile.ActualizarAhora, LangFile.Cancelar);
                    if (respuesta)
                    {
                        try
                        {
                            // Opens the iOS store page on iOS and the Android store page on every
                            // other platform; returning afterwards skips the login whether or not
                            // the user chose to update.
                            if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                            {
                                await Browser.OpenAsync("https://apps.apple.com/es/app/example-app/id0000000000", BrowserLaunchMode.SystemPreferred);   
                            }else
                            {
                                await Browser.OpenAsync("https://play.google.com/store/apps/details?id=com.example.app", BrowserLaunchMode.SystemPreferred);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                    return;
                }
            }

            // Blocks until the async login, including its awaited request and storage calls, has
            // finished, so the active-user index read below reflects this attempt.
            AsyncContext.Run(() => userLogin(IdDb, NombreUsuario, pass));

            try
            {
                int usuarioPos = GlobalObject.GestionUsuarios.usuarioActivo;

                // -1 means no user has been made active.
                if (usuarioPos == -1)
                {

                    DisplayAlert("Error", LangFile.ErrorLogin, LangFile.Aceptar);
                    PopUpPassword.IsOpen = false;
                    PopUpPasswordWrapper.IsVisible = false;
                    return;
                }

                try
                {
                    // An index outside userList throws here and is reported as a login error.
                    GlobalObject.UserData = GlobalObject.GestionUsuarios.userList[usuarioPos];
                }
                catch (Exception)
                {
                    DisplayAlert("Error", LangFile.ErrorLogin, LangFile.Aceptar);
                    PopUpPassword.IsOpen = false;
                    PopUpPasswordWrapper.IsVisible = false;
                    return;
                }


                // The user's language code, for example "es", sets both the thread UI culture and
                // the resource culture, so the next page loads its strings in that language.
                String langPos = GlobalObject.UserData.Idioma;

                //Idioma
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(langPos);
                LangFile.Culture = new System.Globalization.CultureInfo(langPos);

                Turnos principal = new Turnos(false, false);

                NavigationPage.SetHasNavigationBar(principal, false);
                // Replacing MainPage discards this page and its popup; the new root hides its
                // navigation bar.
                Application.Current.MainPage = new NavigationPage(principal);

                PopUpPassword.IsOpen = false;
                PopUpPasswordWrapper.IsVisible = false;
            }
            catch (Exception)
            {
                DisplayAlert("Error", LangFile.ErrorLogin, LangFile.Aceptar);
                PopUpPassword.IsOpen = false;
                PopUpPasswordWrapper.IsVisible = false;
            }
        }

        private void Cancelar_Popup_Clicked(object sender, EventArgs e)
        {
            PopUpPassword.IsOpen = false;
            PopUpPasswordWrapper.IsVisible = false;
        }

        /// <summary>
        /// Posts the credentials to the authenticate endpoint under the current user's base path.
        /// On success it registers or reactivates the returned user, sets a bearer token on a new
        /// shared client and persists the login details.
        /// </summary>
        async void userLogin(int UserId, string userName, string password)
        {
            var requestUri = GlobalObject.UserData.mainPath + "usuarios/authenticate";

            var Authenticate = new AuthenticateUser(userName, password, UserId);
            var contenido = new StringContent(JsonConvert.SerializeObject(Authenticate));
            contenido.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {

                HttpResponseMessage httpResponseMessage = await GlobalObject.BypassPostAsync(requestUri, contenido);
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    // The new client is what carries the returned user's token on later requests.
                    GlobalObject.client = new HttpClient();
                    UserData userData = JsonConvert.DeserializeObject<UserData>(await httpResponseMessage.Content.ReadAsStringAsync());
                    // posicion returns -1 for an unknown user; that user is appended and becomes
                    // active at Count - 1, so with two users already listed the new one is at
                    // index 2.
                    int posicionUsuario = GlobalObject.GestionUsuarios.posicion(userData);
                    //Se añade usuario a la lista de usuario y se pone como activo.

                    if (posicionUsuario == -1)
                    {
                        GlobalObject.GestionUsuarios.userList.Add(userData);
                        GlobalObject.GestionUsuarios.usuarioActivo = GlobalObject.GestionUsuarios.userList.Count - 1;
                    }
                    else
                    {
                        GlobalObject.GestionUsuarios.usuarioActivo = posicionUsuario;
                    }

                    GlobalObject.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userData.JwtToken);
                    Xamarin.Forms.Application.Current.Properties["email"] = userName;
                    // The password goes to secure storage, while the name and database id go to
                    // the application properties saved just below.
                    await SecureStorage.SetAsync("password", password);
                    Xamarin.Forms.Application.Current.Properties["idDb"] = UserId;

                    Xamarin.Forms.Application.Current.SavePropertiesAsync();

                }
                else
                {
                    DisplayAlert("Error", LangFile.ErrorDatos, LangFile.Aceptar);
                }
            }

            catch (HttpRequestException ex)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error,
                  LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException ex)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error,
                  LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error,
                  LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        public void Back(object sender, EventArgs args)
        {
            // Closes this page by popping the top modal page from the main page's navigation
            // stack.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
