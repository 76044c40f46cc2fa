/*
 * Signs a user in to a remote server and prepares the session. The page reads an employee id, user
 * name and password, posts them to the server's usuarios/authenticate endpoint, records the
 * returned user in GlobalObject.GestionUsuarios and puts its JWT as a bearer header on the shared
 * GlobalObject.client. The credentials are kept in Application properties and SecureStorage, so
 * that on a later construction autoLogin can send the same request without input. After
 * authentication, nextPage checks the app version against the server's compatible list, switches
 * to the user's language, and loads configuration flags, permissions and operator data into
 * Application properties and GlobalObject.UserData. It then replaces MainPage with Turnos. Every
 * endpoint URL is built by appending a path to GlobalObject.UserData.mainPath.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {

        /// <summary>
        /// Refers to the UserData instance that the constructor places in GlobalObject.UserData; it
        /// stays null when the page is opened after a server change.
        /// </summary>
        private UserData userInGame;
        /// <summary>
        /// Raw entry texts copied by SignInProcedure; CheckInformation validates them before login
        /// sends them.
        /// </summary>
        public string idInput;
        public string userInput;
        public string passInput;
        /// <summary>
        /// Base URL written into the authenticated user's mainPath, used only when
        /// desdeCambioServidor is true.
        /// </summary>
        public string path;

        /// <summary>
        /// When true, the existing GlobalObject.UserData, and with it its mainPath, is kept for the
        /// authentication request instead of being replaced by a fresh UserData.
        /// </summary>
        public bool desdeCambioServidor;

        LangFile langFile = new LangFile();

        readonly ConfiguracionMaquinasService configuracionMaquinasService = new ConfiguracionMaquinasService();

        /// <summary>
        /// Resets session flags, wires the shared navigation and connectivity objects, creates a
        /// new HttpClient, applies the saved culture and, if the device is online and credentials
        /// were saved earlier, starts autoLogin.
        /// </summary>
        public Login(bool desdeCambioServidor = false, string path = "")
        {
            InitializeComponent();

            // Both flags are reset each time the login page is constructed.
            Application.Current.Properties["modoDebugg"] = false;
            Application.Current.Properties["estaEnPantallaPerdidas"] =false;

            GlobalObject.Navigation = Navigation;

            new NoConection();
            GlobalObject.SinConexion.setConnectivityChanged();
            // Any bearer header set earlier is dropped, because a new client starts with no
            // default headers.
            GlobalObject.client = new HttpClient();

            // Fallback culture used when no "cultura" property has been saved.
            string lang = "ES";

			this.path = path;
            this.desdeCambioServidor = desdeCambioServidor;

            if (Application.Current.Properties.ContainsKey("cultura"))
            {
                lang = Application.Current.Properties["cultura"].ToString();
            }

            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            // Setting both the thread UI culture and LangFile.Culture makes the LangFile strings
            // shown on this page follow the saved language.
            LangFile.Culture = new CultureInfo(lang);

            if (!desdeCambioServidor)
            {
                // A fresh UserData is used only on a normal start; after a server change the
                // existing one is kept so its mainPath still points at the chosen server.
                GlobalObject.UserData = new UserData();
                userInGame = GlobalObject.UserData;
            }

            // The entries start empty; autoLogin fills them again with the stored values.
            lbl_UserID.Text = "";
            lbl_Username.Text = "";
            lbl_Password.Text = "";

            // With no internet, the error view is forced and autoLogin is skipped, so saved
            // credentials are not tried until the page is constructed again.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                GlobalObject.SinConexion.ForcedDisplayError();
                return;
            }

            // userLogin writes "email" after a successful sign-in, so its presence means stored
            // credentials exist for autoLogin.
            if (Application.Current.Properties.ContainsKey("email"))
            {
                autoLogin();
            }

        }
        /// <summary>
        /// Handler for the manual sign-in: it shows the spinner, validates the three entries, runs
        /// the blocking login and either alerts and hides the spinner or continues to nextPage.
        /// </summary>
        private void SignInProcedure(object sender, EventArgs e)
        {
            
            Device.BeginInvokeOnMainThread(() =>
            {
                actInd.IsVisible = true;
                actInd.IsRunning = true;
            });

            // The entry texts are copied into fields because CheckInformation and login read the
            // fields rather than the controls.
            idInput = lbl_UserID.Text;
            userInput = lbl_Username.Text;
            passInput = lbl_Password.Text;

            if (!CheckInformation())
            {
                DisplayAlert("Login", LangFile.ErrorDatos, LangFile.Aceptar);
                Device.BeginInvokeOnMainThread(() =>
                {
                    actInd.IsVisible = false;
                    actInd.IsRunning = false;
                });
            }
            else
            {
  

                // login blocks until the authentication request has finished, so its result
                // reflects the server's answer.
                var checkUsuario = login();
                if (!checkUsuario)
                {
                    DisplayAlert("Login", LangFile.ErrorLoginUsuario, LangFile.Aceptar);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        actInd.IsVisible = false;
                        actInd.IsRunning = false;
                    });
                }
                else
                {
                    // nextPage is async void and is not awaited, so this handler returns while the
                    // version check and the data loading are still running.
                    nextPage();

                }
            }
         

        }
        /// <summary>
        /// Requires all three inputs to be non-empty and the id to parse as an int, for example
        /// "0042" passes while "12a", " 7" or "99999999999" (beyond Int32) fail; this guarantees
        /// the Int32.Parse in userLogin succeeds.
        /// </summary>
        public bool CheckInformation()
        {
            if (string.IsNullOrEmpty(userInput) || string.IsNullOrEmpty(passInput) || string.IsNullOrEmpty(idInput))
            {
                return false;
            }

            int empCode;
            return int.TryParse(idInput, out empCode);
        }
        /// <summary>
        /// Runs userLogin synchronously and then selects the active user from GestionUsuarios; it
        /// returns false when no user is active or when any step throws.
        /// </summary>
        public bool login()
        {
            try
            {

                // The lambda calls an async void method; AsyncContext tracks such operations and
                // Run returns only after they complete, which is why the following line can read
                // the index userLogin sets.
                AsyncContext.Run(() =>  userLogin(idInput, userInput, passInput));
                int i = GlobalObject.GestionUsuarios.usuarioActivo;
                // -1 marks no active user; userLogin writes this index only after a successful,
                // non-null response.
                if (i == -1)
                {
                    return false;
                }


                try
                {
                    // The stored list entry, not a copy, becomes the session's UserData, so the
                    // later writes to mainPath, permisoCalidadUser and numOperario land on that
                    // entry.
                    GlobalObject.UserData = GlobalObject.GestionUsuarios.userList[i];

                    if (desdeCambioServidor)
                    {
                        // After a server change, the authenticated user's mainPath is overwritten
                        // so that later requests go to the chosen server.
                        GlobalObject.UserData.mainPath = path;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    DisplayAlert("Error", LangFile.ErrorLogin, LangFile.Aceptar);
                    return false;
                }

            }
            catch (Exception)
            {

                return false;
            }


        }
        /// <summary>
        /// Posts the credentials as JSON and, on success, registers the returned user, sets the
        /// bearer token, stores the credentials, sends any pending machine configuration and saves
        /// the properties; errors are shown in an alert.
        /// </summary>
        async void userLogin(string UserId, string userName, string password)
        {
            try
            {
                string url = GlobalObject.UserData.mainPath + "usuarios/authenticate";
                // AuthenticateUser takes the user name, the password and the numeric id in this
                // order.
                var content = new StringContent(JsonConvert.SerializeObject(new AuthenticateUser(userName, password, Int32.Parse(UserId))));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.client.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {

                    UserData uDat = JsonConvert.DeserializeObject<UserData>(await response.Content.ReadAsStringAsync());

                    // posicion returns -1 for a user not yet in userList; a new user is appended
                    // and its index becomes active, for example a list of 2 gives index 2.
                    int posicion = GlobalObject.GestionUsuarios.posicion(uDat);
                    if (uDat != null)
                    {
                        if (posicion == -1)
                        {
                            GlobalObject.GestionUsuarios.userList.Add(uDat);
                            GlobalObject.GestionUsuarios.usuarioActivo = GlobalObject.GestionUsuarios.userList.Count - 1;
                        }
                        else
                        {
                            GlobalObject.GestionUsuarios.usuarioActivo = posicion;
                        }

                        // Later requests on the shared client carry this token; autoLogin sets the
                        // same header on the new client it creates.
                        GlobalObject.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", uDat.JwtToken);

                        // The name and the id go to Application properties and the passwords to
                        // SecureStorage; autoLogin reads "email", "password" and "idDb" back.
                        Application.Current.Properties["email"] = userName;
                        await SecureStorage.SetAsync("password", password);
                        Application.Current.Properties["FirstEmail"] = userName;
                        await SecureStorage.SetAsync("FirstPassword", password);
                        Application.Current.Properties["idDb"] = UserId;

                        // A machine list saved under "MaquinasConfiguradas" is sent once: the key
                        // is removed right after crearConfiguracion starts.
                        if (Application.Current.Properties.ContainsKey("MaquinasConfiguradas"))
                        {
                            GlobalObject.MaquinasConfiguradas = JsonConvert.DeserializeObject<List<MaquinaData>>(Application.Current.Properties["MaquinasConfiguradas"].ToString());
                            crearConfiguracion(GlobalObject.MaquinasConfiguradas);
                            // crearConfiguracion received the list as an argument and filters it
                            // before its first await, so clearing the global here does not affect
                            // what it sends.
                            GlobalObject.MaquinasConfiguradas = null;
                            Application.Current.Properties.Remove("MaquinasConfiguradas");
                        }

                        // Persists the property changes made above; the save is started on the
                        // main thread and not awaited.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.SavePropertiesAsync();
                        });
                    }

                }
            }
            catch (Exception e)
            {
                DisplayAlert("Error", LangFile.ErrorRespuesta + " " + e.Message, LangFile.Aceptar);

                // Only IsVisible is cleared here; IsRunning keeps its value.
                actInd.IsVisible = false;
            
            }
        }
        /// <summary>
        /// Sends the ids of the machines marked guardadaEnApp, together with a device id, to
        /// ConfiguracionMaquinasService; callers do not await it.
        /// </summary>
        private async void crearConfiguracion(List<MaquinaData> maquinasConfiguradas)
        {
            // Ids are joined with commas; for machines 3 (saved), 5 (not saved) and 8 (saved) the
            // text is "3,8".
            string idMaquinasConfiguradaApp = string.Join(",", maquinasConfiguradas?.Where(maquina => maquina.guardadaEnApp).Select(maquina => maquina.id).ToList());

            // Each '+', '=' and '/' in the device id becomes '0', so "a+b/c=" is sent as "a0b0c0".
            await configuracionMaquinasService.guardarConfiguracionMaquinas(idMaquinasConfiguradaApp, CrossDeviceInfo.Current.Id.Replace('+', '0').Replace('=', '0').Replace('/', '0'));
        }
        /// <summary>
        /// Repeats the authentication with the credentials stored by userLogin, fills the entries
        /// with them and, for a user not yet in userList, switches to a new HttpClient, stores the
        /// session and continues to nextPage.
        /// </summary>
        async void autoLogin()
        {
          
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    actInd.IsVisible = true;
                    actInd.IsRunning = true;
                });

                string url = GlobalObject.UserData.mainPath + "usuarios/authenticate";
                string usu = Application.Current.Properties["email"].ToString();
                string pass = await SecureStorage.GetAsync("password");
                // "idDb" was stored as the entry text; Convert.ToInt32 turns it back into the
                // number sent to the server.
                Int32 Id = Convert.ToInt32(Application.Current.Properties["idDb"]);

                lbl_Username.Text = usu.ToString();
                lbl_Password.Text = pass.ToString();
                lbl_UserID.Text = Id.ToString();
                var content = new StringContent(JsonConvert.SerializeObject(new AuthenticateUser(usu, pass, Id)));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.client.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {

                    UserData uDat = JsonConvert.DeserializeObject<UserData>(await response.Content.ReadAsStringAsync());

                    int posicion = GlobalObject.GestionUsuarios.posicion(uDat);
                    // Every follow-up step sits in this branch, so it runs only when the returned
                    // user was not already in userList.
                    if (posicion == -1)
                    {
                        GlobalObject.GestionUsuarios.userList.Add(uDat);
                        GlobalObject.GestionUsuarios.usuarioActivo = GlobalObject.GestionUsuarios.userList.Count - 1;


                        // The replacement client keeps cookies, does not follow redirects and
                        // carries the stored user name and password as network credentials, in
                        // addition to the bearer header set below.
                        GlobalObject.client = new HttpClient(new HttpClientHandler()
                        {
                            AllowAutoRedirect = false,
                            UseCookies = true,
                            Credentials = new System.Net.NetworkCredential(usu, pass)
                        });
                        GlobalObject.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", uDat.JwtToken);

                        if (Application.Current.Properties.ContainsKey("MaquinasConfiguradas"))
                        {
                            GlobalObject.MaquinasConfiguradas = JsonConvert.DeserializeObject <List<MaquinaData>>(Application.Current.Properties["MaquinasConfiguradas"].ToString());
                            crearConfiguracion(GlobalObject.MaquinasConfiguradas);
                            GlobalObject.MaquinasConfiguradas = null;
                            Application.Current.Properties.Remove("MaquinasConfiguradas");
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.SavePropertiesAsync();
                        });

                        // Unlike login, the deserialized object itself becomes the session's
                        // UserData.
                        GlobalObject.UserData = uDat;

                        if (desdeCambioServidor)
                        {
                            GlobalObject.UserData.mainPath = path;
                        }

                        nextPage();
                        return;
                    }
                }
                else
                {
                    // A non-success status shows the generic response error and hides the spinner,
                    // leaving the entries filled for a manual retry.
                    DisplayAlert("Error", LangFile.ErrorRespuesta, LangFile.Aceptar);
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        actInd.IsVisible = false;
                        actInd.IsRunning = false;
                    });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                DisplayAlert("Error", LangFile.ErrorRespuesta, LangFile.Aceptar);
                Device.BeginInvokeOnMainThread(() =>
                {
                    actInd.IsVisible = false;
                    actInd.IsRunning = false;
                });
            }
                   
        }
        /// <summary>
        /// Blocks progress when the app version is not listed as compatible, except on UWP;
        /// otherwise it applies the user's language, loads configuration, permissions and operator
        /// data, and replaces MainPage with Turnos. Any exception is shown in an alert and the page
        /// stays put.
        /// </summary>
        public async void nextPage()
        {
            try
            {
               

                    if (!Device.RuntimePlatform.Equals("UWP"))
                    {
                        ObservableCollection<versionesCompatibles> configMaquinas = await configuracionMaquinasService.obtenerActualizacionesCompatibles();

                        // The comparison is an exact string match on version; for example, with a
                        // compatible list of "2.1" and "2.2" and versionApp "2.0", the count is 0
                        // and the update prompt appears.
                        if (configMaquinas.Where(element => element.version.Equals(GlobalObject.UserData.versionApp)).Count() <= 0)
                        {
                            actInd.IsVisible = false;
                            actInd.IsRunning = false;

                            // The prompt returns true for the update button; either answer ends
                            // nextPage below, so login does not continue with an incompatible
                            // version.
                            var avisoActualizacion = await DisplayAlert(LangFile.Aviso, LangFile.AppNoActualizada, 
                                LangFile.ActualizarAhora, 
                                LangFile.Cancelar);
                            if (avisoActualizacion)
                            {

                                try
                                {

                                    if (Device.RuntimePlatform=="iOS")
                                    {
                                        await Browser.OpenAsync(new Uri("https://apps.store.example/app/shopfloor/id0000000000"), BrowserLaunchMode.SystemPreferred);
                                    }
                                    else
                                    {
                                        await Browser.OpenAsync(new Uri("https://play.store.example/store/apps/details?id=com.example.shopfloor"), BrowserLaunchMode.SystemPreferred);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.ToString());
                                }
                            }

                            return;
                        }
                    }

                // The user's Idioma must be a culture name that CultureInfo accepts; otherwise the
                // constructor throws and the catch shows the message.
                string lang = GlobalObject.UserData.Idioma;
                

                LangFile.Culture = new CultureInfo(lang);

                Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);

                // Only the configuration load is waited for, so the properties it writes are in
                // place before Turnos is created.
                AsyncContext.Run(obtenerConfiguraciones);
                // obtenerPermisos and getDatosUsuarios are async void and not waited for; the page
                // switch below goes ahead while they run.
                obtenerPermisos();
                getDatosUsuarios();

                // NavigationPage.SetHasNavigationBar hides the bar, and MainPage is replaced
                // rather than pushed, so no navigation stack leads back to this page.
                Turnos turnoPage = new Turnos(false,true);

                NavigationPage.SetHasNavigationBar(turnoPage, false);

                Application.Current.MainPage = turnoPage;

            }
            catch (Exception e)
            {
                DisplayAlert("Error nextPage", e.Message, "Aceptar");
            }
        }
        /// <summary>
        /// Fetches the server configuration and copies the fields of its first entry into
        /// Application properties under matching keys, then saves them;
        /// GlobalObject.EstadosAnteriores is reset whether or not the request succeeds.
        /// </summary>
        private async void obtenerConfiguraciones()
        {
            string url = GlobalObject.UserData.mainPath + "XamarinApp/getConfiguraciones";


            var request = new HttpRequestMessage(HttpMethod.Get, url);

            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {


                // Webservices.getTempJson processes the raw response body before Json.NET maps it
                // onto configuracion; only data[0] is read, so the list must hold at least one
                // entry.
                configuracion maquinaTerminar =
                  JsonConvert.DeserializeObject<configuracion>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                Application.Current.Properties["TiempoParada"] = maquinaTerminar.data[0].TiempoParada;

                Application.Current.Properties["CambioOperacion"] = maquinaTerminar.data[0].CambioOperacion;
                Application.Current.Properties["OperarioPuedeCambiarOperacionAutomatica"] = maquinaTerminar.data[0].OperarioPuedeCambiarOperacionAutomatica;

                Application.Current.Properties["Validador_AsignarPerdida"] = maquinaTerminar.data[0].Validador_AsignarPerdida;
                Application.Current.Properties["Validador_AsignarOF"] = maquinaTerminar.data[0].Validador_AsignarOF;
                Application.Current.Properties["Validador_AsignarOperario"] = maquinaTerminar.data[0].Validador_AsignarOperario;
                Application.Current.Properties["Validador_Repetido"] = maquinaTerminar.data[0].Validador_Repetido;

                Application.Current.Properties["TipoVista"] = maquinaTerminar.data[0].TipoVista;

                Application.Current.Properties["Justificar_paradas_app"] = maquinaTerminar.data[0].Justificar_paradas_app;
                Application.Current.Properties["Ocultar_Parte"] = maquinaTerminar.data[0].Ocultar_Parte;

                Application.Current.Properties["Permitir_valorCalidadFueraLimites"] = maquinaTerminar.data[0].Permitir_valorCalidadFueraLimites;


                Application.Current.Properties["UsaGruposDePerdidas"] = maquinaTerminar.data[0].UsaGruposDePerdidas;



                // Each "|" becomes a backslash, so "|srv|docs" is stored as "\srv\docs".
                Application.Current.Properties["ServSmb_GestorDocumental"] = maquinaTerminar.data[0].ServSmb_GestorDocumental.Replace("|", @"\");
                Application.Current.Properties["UserSmb_GestorDocumental"] = maquinaTerminar.data[0].UserSmb_GestorDocumental;
                Application.Current.Properties["PassSmb_GestorDocumental"] = maquinaTerminar.data[0].PassSmb_GestorDocumental;
                Application.Current.Properties["tipo_baja_consumibles"] = maquinaTerminar.data[0].tipo_baja_consumibles;
                        
                // The key starts with an upper-case letter while the field starts with a
                // lower-case one.
                Application.Current.Properties["TipoInicioSesion"] = maquinaTerminar.data[0].tipoInicioSesion;
                Application.Current.Properties["pedirColadaLote"] = maquinaTerminar.data[0].pedirColadaLote;
                Application.Current.Properties["verLote"] = maquinaTerminar.data[0].verLote;
                Application.Current.Properties["verColada"] = maquinaTerminar.data[0].verColada;
                Application.Current.Properties["verNSerie"] = maquinaTerminar.data[0].verNSerie;
                Application.Current.Properties["pedirCierreOperacionAnterior"] = maquinaTerminar.data[0].pedirCierreOperacionAnterior;
                Application.Current.Properties["appLimitarTerminadasSuperiorAPlanificadas"] = maquinaTerminar.data[0].appLimitarTerminadasSuperiorAPlanificadas;
                Application.Current.Properties["cerrarSesion_pararOperacion"] = maquinaTerminar.data[0].cerrarSesion_pararOperacion;
                Application.Current.Properties["asignar_operacion_asignar_perdida_app"] = maquinaTerminar.data[0].asignar_operacion_asignar_perdida_app;
                Application.Current.Properties["sugerirPiezasTerminadas"] = maquinaTerminar.data[0].sugerirPiezasTerminadas;
                Application.Current.Properties["avisoContadorDiferente"] = maquinaTerminar.data[0].avisoContadorDiferente;
                Application.Current.Properties["terminarOperacionesAnteriores"] = maquinaTerminar.data[0].terminarOperacionesAnteriores;
                Application.Current.Properties["redirigirDirectamenteHMI"] = maquinaTerminar.data[0].redirigirDirectamenteHMI;
                Application.Current.Properties["cerrarSesionDirecto"] = maquinaTerminar.data[0].cerrarSesionDirecto;
                Application.Current.Properties["cerrarSesion_Nuevo"] = maquinaTerminar.data[0].cerrarSesion_Nuevo;
                Application.Current.Properties["idDistribucionTiempoPreparacion"] = maquinaTerminar.data[0].idDistribucionTiempoPreparacion;
                Application.Current.Properties["cerrarSesion_justificarParadas"] = maquinaTerminar.data[0].cerrarSesion_justificarParadas;
                Application.Current.Properties["perdidasJustificadas_redirigirHMI"] = maquinaTerminar.data[0].perdidasJustificadas_redirigirHMI;
                Application.Current.Properties["ensennarCantidadesTotales"] = maquinaTerminar.data[0].ensennarCantidadesTotales;
                Application.Current.Properties["imputarCantidadesTotales"] = maquinaTerminar.data[0].imputarCantidadesTotales;
                Application.Current.Properties["mostrarOperacionesPendientesTurno"] = maquinaTerminar.data[0].mostrarOperacionesPendientesTurno;
                Application.Current.Properties["cerrarSesion_ensennarOperaciones"] = maquinaTerminar.data[0].cerrarSesion_ensennarOperaciones;
                Application.Current.Properties["idHome_informacionPieza_DAT"] = maquinaTerminar.data[0].idHome_informacionPieza_DAT;
                Application.Current.Properties["sugerirTurnoHastaFinal"] = maquinaTerminar.data[0].sugerirTurnoHastaFinal;
                Application.Current.Properties["avisarTPreparacionMayorAEstimado"] = maquinaTerminar.data[0].avisarTPreparacionMayorAEstimado;
                Application.Current.Properties["mostrarResumenTerminarOperacion"] = maquinaTerminar.data[0].mostrarResumenTerminarOperacion;
                Application.Current.Properties["pedirCantidadesPreparacion"] = maquinaTerminar.data[0].pedirCantidadesPreparacion;
                Application.Current.Properties["mostrarResumenAlFinalizarTurno"] = maquinaTerminar.data[0].mostrarResumenAlFinalizarTurno;
                Application.Current.Properties["permitirValidarTodasCalidad"] = maquinaTerminar.data[0].permitirValidarTodasCalidad;
                Application.Current.Properties["terminarOperacion_ProponerCantidades"] = maquinaTerminar.data[0].terminarOperacion_ProponerCantidades;
                Application.Current.Properties["continuarConPrimeraPreparacionAsignada"] = maquinaTerminar.data[0].continuarConPrimeraPreparacionAsignada;
                Application.Current.Properties["confirmacionAlJustificarPerdida"] = maquinaTerminar.data[0].confirmacionAlJustificarPerdida; 
                Application.Current.Properties["proponerHoraActualEnTurnoTeorico"] = maquinaTerminar.data[0].proponerHoraActualEnTurnoTeorico;
                Application.Current.Properties["pararPreparacionAlTerminarTurno"] = maquinaTerminar.data[0].pararPreparacionAlTerminarTurno;
                Application.Current.Properties["cerrarSesion_segundosEnsennarOperaciones"] = maquinaTerminar.data[0].cerrarSesion_segundosEnsennarOperaciones;
               
                // The save runs on the main thread and is not awaited.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.SavePropertiesAsync();
                });
            }

            GlobalObject.EstadosAnteriores = new Dictionary<string, string>();

        }
        /// <summary>
        /// Reads the user's quality permission from the first returned entry into
        /// GlobalObject.UserData; deserialization or indexing errors are shown in an alert, and
        /// EstadosAnteriores is reset afterwards.
        /// </summary>
        private async void obtenerPermisos()
        {
            string url = GlobalObject.UserData.mainPath + "XamarinApp/getPermisos";


            var request = new HttpRequestMessage(HttpMethod.Get, url);

            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    ObservableCollection<permisoModel> mM =
                  JsonConvert.DeserializeObject<ObservableCollection<permisoModel>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                    // An empty result makes mM[0] throw, which the catch turns into an alert.
                    GlobalObject.UserData.permisoCalidadUser = mM[0].permisoCalidad;

                   
                }
                catch (Exception e)
                {
                    DisplayAlert("Error obtenerPermisos", e.Message, "Aceptar");
                }

            }

            GlobalObject.EstadosAnteriores = new Dictionary<string, string>();

        }
        /// <summary>
        /// Reads the operator number from the first returned entry into GlobalObject.UserData, with
        /// the same error handling and reset as obtenerPermisos.
        /// </summary>
        private async void getDatosUsuarios()
        {
            string url = GlobalObject.UserData.mainPath + "XamarinApp/getDatosUsuarios";


            var request = new HttpRequestMessage(HttpMethod.Get, url);

            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    ObservableCollection<datosUsuarioModel> mM =
                  JsonConvert.DeserializeObject<ObservableCollection<datosUsuarioModel>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                    GlobalObject.UserData.numOperario = mM[0].numOperario;

                }
                catch (Exception e)
                {
                    DisplayAlert("Error getDatosUsuarios", e.Message, "Aceptar");
                }

            }

            GlobalObject.EstadosAnteriores = new Dictionary<string, string>();

        }
        /// <summary>
        /// Outside UWP, tapping an entry moves the login grid to the top with a zero top margin and
        /// smaller padding; OnGridClicked restores the centred layout.
        /// </summary>
        public void OnEntryClicked(object sender, EventArgs args)
        {
            if (!Device.RuntimePlatform.Equals("UWP"))
            {
                gridLogin.Margin = new Thickness(100, 0, 100, 15);
                gridLogin.VerticalOptions = LayoutOptions.StartAndExpand;
                gridLogin.Padding = new Thickness(10, 10);
            }
                
        }
        /// <summary>
        /// Outside UWP, restores the centred layout with a 25-unit top margin and 20-unit vertical
        /// padding.
        /// </summary>
        public void OnGridClicked(object sender, EventArgs args)
        {
            if (!Device.RuntimePlatform.Equals("UWP"))
            {
                gridLogin.VerticalOptions = LayoutOptions.CenterAndExpand;
                gridLogin.Margin = new Thickness(100, 25, 100, 15);
                gridLogin.Padding = new Thickness(10, 20);
            }
                
               
        }
        class Token
        {
            public int Id
            {
                get;
                set;
            }
            public string access_token { get; set; }
            public string error_description { get; set; }
            public DateTime expire_data { get; set; }
        }
        /// <summary>
        /// Json.NET fills public fields by name; obtenerPermisos reads only permisoCalidad of the
        /// first element.
        /// </summary>
        public class permisoModel
        {
            public Int32 permisoCalidad;

        }

        /// <summary>
        /// nextPage matches version against UserData.versionApp; numVersion is not read here.
        /// </summary>
        public class versionesCompatibles
        {
            public int numVersion;
            public string version;

        }

        public class datosUsuarioModel
        {
            public Int32 numOperario;

        }
        /// <summary>
        /// Wrapper for the configuration response; obtenerConfiguraciones reads only data[0].
        /// </summary>
        public class configuracion
        {
            public List<valoresConfiguracion> data;
        }
        /// <summary>
        /// Each field is copied into an Application property in obtenerConfiguraciones; fields
        /// missing from the JSON keep their defaults of false, 0 or null.
        /// </summary>
        public class valoresConfiguracion
        {
            public bool CambioOperacion;
            public int TiempoParada;
            public bool OperarioPuedeCambiarOperacionAutomatica;

            public bool Validador_AsignarPerdida;
            public bool Validador_AsignarOF;
            public bool Validador_AsignarOperario;
            public bool Validador_Repetido;

            public string TipoVista;

            public bool Justificar_paradas_app;
            public bool Ocultar_Parte;
            public bool Permitir_valorCalidadFueraLimites;

            public bool UsaGruposDePerdidas;

            /// <summary>
            /// obtenerConfiguraciones calls Replace on this value, so the response must contain it
            /// as a string.
            /// </summary>
            public string ServSmb_GestorDocumental;
            public string UserSmb_GestorDocumental;
            public string PassSmb_GestorDocumental;

            public int tipo_baja_consumibles;

            public string tipoInicioSesion;
            public bool pedirColadaLote;

            

            public bool verNSerie;
            public bool pedirCierreOperacionAnterior;
            public bool appLimitarTerminadasSuperiorAPlanificadas;
            public bool cerrarSesion_pararOperacion;
            public bool asignar_operacion_asignar_perdida_app;
            public bool sugerirPiezasTerminadas;
            public bool avisoContadorDiferente;
            public bool terminarOperacionesAnteriores;
            public bool redirigirDirectamenteHMI;
            public bool cerrarSesionDirecto;

            public bool cerrarSesion_Nuevo;

            public int idDistribucionTiempoPreparacion;
            public bool cerrarSesion_justificarParadas;
            public bool perdidasJustificadas_redirigirHMI;

            public bool ensennarCantidadesTotales;
            public bool imputarCantidadesTotales;
            public bool mostrarOperacionesPendientesTurno;
            public bool cerrarSesion_ensennarOperaciones;
            public int idHome_informacionPieza_DAT;
            public bool sugerirTurnoHastaFinal;
            public bool avisarTPreparacionMayorAEstimado;
            public bool mostrarResumenTerminarOperacion;
            public bool pedirCantidadesPreparacion;
            public bool mostrarResumenAlFinalizarTurno;
            public bool permitirValidarTodasCalidad;
            public bool terminarOperacion_ProponerCantidades;

            public bool continuarConPrimeraPreparacionAsignada;
            public bool confirmacionAlJustificarPerdida;
            public bool proponerHoraActualEnTurnoTeorico;
            public bool pararPreparacionAlTerminarTurno;
            public int cerrarSesion_segundosEnsennarOperaciones;


            public bool verColada;
            public bool verLote;
        }

        
    }
}
