/*
 * Keeps process-wide shared state in static properties: one reference for each of many application
 * object types, the signed-in user's data, the shared HttpClient, the navigation stack, the
 * configured machines, previous states, a write flag and a set of colors. Nothing here initializes
 * them, so every reference stays null and every flag false until other code assigns it, and
 * readers must run after that assignment. The Bypass helpers wrap the shared HttpClient. When the
 * device lacks internet access they return a synthetic 100 Continue response instead of making a
 * call. RegistrarLog builds on the post helper to send a LogModel as JSON.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net;

namespace FendaFen.Portable.Models
{
    /// <summary>
    /// Static, so there is exactly one copy of each value for the whole process. The properties are
    /// plain get/set pairs with no locking, validation or change notification, so the last writer
    /// wins and no listener is told of a change.
    /// </summary>
    public static class GlobalObject
    {
        #region Static fields
        /// <summary>
        /// Backing field for UserData. RegistrarLog reads mainPath through it, so it must be set
        /// before any log is sent, or the read throws inside RegistrarLog's try block.
        /// </summary>
        static UserData user;
        static GestionUsuarios gestionUsuarios;
        static MainPage mainPage;
        static Login login;
        static Turnos turnos;
        static Maquina maquina;
        static Maquinas maquinas;
        static Perdidas perdidas;
        static GestorDocumental gestorDocumental;
        static GestorDocumentalFiltro gestorDocumentalFiltro;
        static HistoricoProcesos historicoProcesos;
        static AsignarPerdidas asignarPerdidas;
        static AsignarOperario asignarOperario;
        static AsignarOF asignarOF;
        static Incidencias incidencias;
        static Notas notas;
        static NoConection sinconexion;
        static ValidacionPiezas validacionPiezas;
        static ValidacionPiezasResumen validacionPiezasResumen;
        static Mantenimientos mantenimientos;
        static MaquinaOffline maquinaOffline;
        static MaquinaOfflineSeleccionEnproceso maquinaOfflineSeleccionEnproceso;
        static FueraTaller fueraTaller;
        static Validador validador;
        static CotasCalidad cotas;
        static CotasCalidad2 cotas2;
        static Roturadeherramienta roturadeherramienta;
        static Roturadeherramienta_Gestion roturadeherramienta_Gestion;
        
        #endregion

        #region User
        internal static UserData UserData
        {
            get => user;
            set => user = value;
        }
        #endregion
        #region GestionUsuarios
        internal static GestionUsuarios GestionUsuarios
        {
            get => gestionUsuarios;
            set => gestionUsuarios = value;
        }
        #endregion
        #region Login
        internal static Login Login
        {
            get => login;
            set => login = value;
        }

        #endregion

        #region Turnos
        internal static Turnos Turnos
        {
            get => turnos;
            set => turnos = value;
        }
        #endregion
        #region Perdidas
        internal static Perdidas Perdidas
        {
            get => perdidas;
            set => perdidas = value;
        }
        #endregion
        #region GestorDocumental
        internal static GestorDocumental GestorDocumental
        {
            get => gestorDocumental;
            set => gestorDocumental = value;
        }
        #endregion
        #region GestorDocumentalFiltro
        internal static GestorDocumentalFiltro GestorDocumentalFiltro
        {
            get => gestorDocumentalFiltro;
            set => gestorDocumentalFiltro = value;
        }
        #endregion
        #region HistoricoProcesos
        internal static HistoricoProcesos HistoricoProcesos
        {
            get => historicoProcesos;
            set => historicoProcesos = value;
        }
        #endregion
        #region Maquina
        internal static Maquina Maquina
        {
            get => maquina;
            set => maquina = value;
        }
        #endregion
        #region Maquinas
        internal static Maquinas Maquinas
        {
            get => maquinas;
            set => maquinas = value;
        }
        #endregion
        #region AsignarPerdidas
        internal static AsignarPerdidas AsignarPerdidas
        {
            get => asignarPerdidas;
            set => asignarPerdidas = value;
        }
        #endregion
        #region AsignarOperario
        internal static AsignarOperario AsignarOperario
        {
            get => asignarOperario;
            set => asignarOperario = value;
        }
        #endregion        
        #region AsignarOF
        internal static AsignarOF AsignarOF
        {
            get => asignarOF;
            set => asignarOF = value;
        }
        #endregion
        #region Incidencias
        internal static Incidencias Incidencias
        {
            get => incidencias;
            set => incidencias = value;
        }
        #endregion
        #region Notas
        internal static Notas Notas
        {
            get => notas;
            set => notas = value;
        }
        #endregion
        #region MainPage
        internal static MainPage MainPage
        {
            get => mainPage;
            set => mainPage = value;
        }

        internal static NoConection SinConexion
        {
            get => sinconexion;
            set => sinconexion = value;
        }

        internal static ValidacionPiezas ValidacionPiezas
        {
            get => validacionPiezas;
            set => validacionPiezas = value;
        }          
        
        internal static ValidacionPiezasResumen ValidacionPiezasResumen
        {
            get => validacionPiezasResumen;
            set => validacionPiezasResumen = value;
        }

        /// <summary>
        /// Public static field rather than a property, read and written directly by other code;
        /// false until something sets it.
        /// </summary>
        public static bool estoyEnBonos;

        internal static Mantenimientos Mantenimientos
        {
            get => mantenimientos;
            set => mantenimientos = value;
        }

        internal static MaquinaOffline MaquinaOffline
        {
            get => maquinaOffline;
            set => maquinaOffline = value;
        }

        internal static MaquinaOfflineSeleccionEnproceso MaquinaOfflineSeleccionEnproceso
        {
            get => maquinaOfflineSeleccionEnproceso;
            set => maquinaOfflineSeleccionEnproceso = value;
        }
        internal static FueraTaller FueraTaller
        {
            get => fueraTaller;
            set => fueraTaller = value;
        }

        internal static Validador Validador
        {
            get => validador;
            set => validador = value;
        }

        internal static CotasCalidad Cotas
        {
            get => cotas;
            set => cotas = value;
        }
        internal static CotasCalidad2 Cotas2
        {
            get => cotas2;
            set => cotas2 = value;
        }

        internal static Roturadeherramienta Roturadeherramienta
        {
            get => roturadeherramienta;
            set => roturadeherramienta = value;
        }

        internal static Roturadeherramienta_Gestion Roturadeherramienta_Gestion
        {
            get => roturadeherramienta_Gestion;
            set => roturadeherramienta_Gestion = value;
        }


        #endregion

        static App app;
        internal static App App
        {
            get => app;
            set => app = value;
        }
        /// <summary>
        /// Shared HttpClient used by every Bypass helper. It must be assigned before the first
        /// request, since the helpers call it without a null check.
        /// </summary>
        static System.Net.Http.HttpClient _client;
        internal static System.Net.Http.HttpClient client
        {
            get => _client;
            set => _client = value;
        }
        /// <summary>
        /// Stored navigation stack reference, null until assigned.
        /// </summary>
        static Xamarin.Forms.INavigation navigation;
        internal static Xamarin.Forms.INavigation Navigation {
            get => navigation;
            set => navigation = value;
        }
       
        

        /// <summary>
        /// No empty list is created here, so this stays null until assigned and readers must check
        /// for null.
        /// </summary>
        static List<MaquinaModel.MaquinaModel.MaquinaData> maquinasConfiguradas;
        internal static List<MaquinaModel.MaquinaModel.MaquinaData> MaquinasConfiguradas
        {
            get => maquinasConfiguradas;
            set => maquinasConfiguradas = value;
        }

        /// <summary>
        /// Like the machine list, the dictionary is not created here and stays null until assigned.
        /// </summary>
        static Dictionary<string, string> estadosAnteriores;
        internal static System.Collections.Generic.Dictionary<string, string> EstadosAnteriores
        {
            get => estadosAnteriores;
            set => estadosAnteriores = value;
        }

        /// <summary>
        /// Backs TieneEscritura despite the different name; false until it is assigned.
        /// </summary>
        static bool lecturaEscritura;
        internal static bool TieneEscritura
        {
            get => lecturaEscritura;
            set => lecturaEscritura = value;
        }

        static listaFichajeMaquinas listaFichajes;
        internal static listaFichajeMaquinas ListaFichajes
        {
            get => listaFichajes;
            set => listaFichajes = value;
        }


        // COLORES
        internal static Xamarin.Forms.Color background;
        /// <summary>
        /// Each color can be reached both through its internal field and through its property. They
        /// share one storage, so a write through either path is seen by the other.
        /// </summary>
        internal static Xamarin.Forms.Color Background
        {
            get => background;
            set => background = value;
        }
        internal static Xamarin.Forms.Color rojo;
        internal static Xamarin.Forms.Color Rojo
        {
            get => rojo;
            set => rojo = value;
        }
        internal static Xamarin.Forms.Color azul;
        internal static Xamarin.Forms.Color azulTransparente;
        internal static Xamarin.Forms.Color Azul
        {
            get => azul;
            set => azul = value;
        }
        internal static Xamarin.Forms.Color AzulTransparente
        {
            get => azulTransparente;
            set => azulTransparente = value;
        }
        internal static Xamarin.Forms.Color azul2;
        internal static Xamarin.Forms.Color Azul2
        {
            get => azul2;
            set => azul2 = value;
        }
        internal static Xamarin.Forms.Color gris;
        internal static Xamarin.Forms.Color Gris
        {
            get => gris;
            set => gris = value;
        }
        internal static Xamarin.Forms.Color amarillo;
        internal static Xamarin.Forms.Color Amarillo
        {
            get => amarillo;
            set => amarillo = value;
        }
        internal static Xamarin.Forms.Color verde;
        internal static Xamarin.Forms.Color Verde
        {
            get => verde;
            set => verde = value;
        }
        internal static Xamarin.Forms.Color blanco;
        internal static Xamarin.Forms.Color Blanco
        {
            get => blanco;
            set => blanco = value;
        }
        internal static Xamarin.Forms.Color morado;
        internal static Xamarin.Forms.Color Morado
        {
            get => morado;
            set => morado = value;
        }

        #region Funciones auxiliares HTTPClient

        /// <summary>
        /// Only the Internet access level counts as online; None, Local, ConstrainedInternet and
        /// Unknown all return a new 100 Continue response without touching the client. That
        /// response has IsSuccessStatusCode false, because only 200–299 count as success, so
        /// callers see a failure rather than an exception. There is no try/catch here, so an
        /// exception thrown by GetAsync reaches the caller.
        /// </summary>
        public static async Task<HttpResponseMessage> BypassGetAsync(string requestUri)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                return await GlobalObject.client.GetAsync(requestUri);
            }
            else
            {
                return new HttpResponseMessage(HttpStatusCode.Continue);
            }
        }
        /// <summary>
        /// Same offline rule as the GET helper, but every exception from SendAsync is turned into
        /// the same 100 Continue response, whether it comes from a null client, a timeout or a lost
        /// connection. Callers therefore cannot tell an offline device from a failed request by
        /// status code alone.
        /// </summary>
        public static async Task<HttpResponseMessage> BypassSendAsync(HttpRequestMessage request)
        {
            try
            { 
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    return  await GlobalObject.client.SendAsync(request);     
                }
                else
                {
                    return new HttpResponseMessage(HttpStatusCode.Continue);
                }
            }
            catch (Exception e)
            { 
                return new HttpResponseMessage(HttpStatusCode.Continue);
            }
        }
        /// <summary>
        /// Mirrors BypassSendAsync for a POST of content to requestUri. For example, a connection
        /// dropped mid-request yields a 100 Continue response with IsSuccessStatusCode false
        /// instead of a thrown HttpRequestException.
        /// </summary>
        public static async Task<HttpResponseMessage> BypassPostAsync(string requestUri, HttpContent content)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    return await GlobalObject.client.PostAsync(requestUri, content);
                }
                else
                {
                    return new HttpResponseMessage(HttpStatusCode.Continue);
                }
            }
            catch (Exception e)
            {  
                return new HttpResponseMessage(HttpStatusCode.Continue);
            }
        }

        /// <summary>
        /// Sends one LogModel to the server's log endpoint and does not act on the outcome, so a
        /// rejected or offline post simply returns. Only exceptions thrown while building or
        /// sending the request reach the catch block, which shows the message in an alert.
        /// </summary>
        public static async Task RegistrarLog(LogModel model)
        {
            try
            {
                string mainPath = UserData.mainPath;
                // The path is appended with no separator, so mainPath must end in a slash, as both
                // of its fallback values do.
                string url = mainPath + "log/registrar";

                // Serialized with Newtonsoft defaults, so property names go out exactly as
                // declared in LogModel. The content type is then replaced with application/json
                // because StringContent defaults to text/plain.
                var formContent2 = new StringContent(JsonConvert.SerializeObject(model));
                formContent2.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                HttpResponseMessage mensajeRespuesta;
                mensajeRespuesta = await BypassPostAsync(url, formContent2);
                var results = mensajeRespuesta.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                // DisplayAlert is not awaited, so RegistrarLog completes without waiting for the
                // alert to be dismissed. Showing it needs Application.Current and its MainPage to
                // be set.
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("ERROR", e.Message, "OK");
            }
          
        }
        #endregion
    }

    /// <summary>
    /// Shape of a server reply carrying an error flag, a numeric code, a url and an operario value.
    /// It is internal, so only this assembly can use it.
    /// </summary>
    internal class ApiResponse
    {
        public bool error { get; set; }
        public int code { get; set; }
        public string url { get; set; }

        public string operario { get; set; }
    }

    /// <summary>
    /// Payload posted by RegistrarLog. fecha is a non-nullable DateTime, so an unset value is
    /// serialized as DateTime.MinValue.
    /// </summary>
    public class LogModel
    {
        public int id { get; set;}
        public string userid { get; set;}
        public DateTime fecha { get; set;}
        public string token{ get; set;}
        public string pantalla { get; set;}
        public string mensaje { get; set;}
    }

    /// <summary>
    /// The signed-in user's record as read from JSON. Each JsonProperty fixes its JSON key, while
    /// members without one are matched by their own names under Newtonsoft's defaults.
    /// </summary>
    public class UserData
    {
        #region User data API
        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("NombreEmpresa")] 
        public string NombreEmpresa { get; set; }

        [JsonProperty("NombreDeUsuario")]
        public string NombreDeUsuario { get; set; }

        [JsonProperty("Nombre")] 
        public string Nombre { get; set; }

        [JsonProperty("Apellido1")] 
        public string Apellido1 { get; set; }

        [JsonProperty("Apellido2")] 
        public string Apellido2 { get; set; }

        [JsonProperty("Email")] 
        public string Email { get; set; }

        [JsonProperty("Usuarios_TiposId")] 
        public string Usuarios_TiposId { get; set; }

        [JsonProperty("IdERP")] 
        public string IdERP { get; set; }

        [JsonProperty("Created")] 
        public DateTime Created { get; set; }

        /// <summary>
        /// Nullable, unlike Created, so a missing Updated stays null, whereas a missing Created
        /// stays DateTime.MinValue.
        /// </summary>
        [JsonProperty("Updated")] 
        public DateTime? Updated { get; set; }

        [JsonProperty("EstaVerificado")] 
        public bool EstaVerificado { get; set; }

        [JsonProperty("JwtToken")] 
        public string JwtToken { get; set; }

        [JsonProperty("IdDb")] 
        public int IdDb { get; set; }

        [JsonProperty("Idioma")] 
        public string Idioma { get; set; }

        [JsonProperty("Tema")] 
        public int Tema { get; set; }

        [JsonProperty("MenuExpandido")] 
        public bool MenuExpandido { get; set; }

        /// <summary>
        /// Holds the raw string from the JSON key idMaquinas. idMaquinasL is meant to hold a list
        /// of ints, but nothing here fills it, so it stays null unless other code sets it or the
        /// JSON carries an idMaquinasL key.
        /// </summary>
        [JsonProperty("idMaquinas")] 
        public string idMaquinasStr { get; set; }

        public List<int> idMaquinasL { get; set; }

        /// <summary>
        /// Same split as the machine ids: the raw string comes from the key permisoMaquinas, and
        /// permisosMaquinasL is not filled here.
        /// </summary>
        [JsonProperty("permisoMaquinas")] 
        public string permisoMaquinasStr { get; set; }

        public List<int> permisosMaquinasL { get; set; }

        [JsonProperty("ContraseñaHMI")] 
        public string ContraseñaHMI { get; set; }

        [JsonProperty("Coste")] 
        public decimal Coste { get; set; }

        [JsonProperty("UsuarioTipo")] 
        public string UsuarioTipo { get; set; }

        [JsonProperty("GestionUsuarios")] 
        public int GestionUsuarios { get; set; }

        [JsonProperty("RefreshToken")] 
        public string RefreshToken { get; set; }

        [JsonProperty("OcultarParte")] 
        public bool OcultarParte { get; set; }

        /// <summary>
        /// Public fields, not properties; Newtonsoft still reads and writes public fields by
        /// default, under these exact names.
        /// </summary>
        public int permisoCalidadUser;
        public int numOperario;

        public string TimeZone { get; set; }
        #endregion

        public List<itemMaquinas> permisosMaquinasApartados { get; set; }

        /// <summary>
        /// Base address for API calls, read from an environment variable each time a UserData is
        /// constructed, with a built-in address used when the variable is absent. mainPath and
        /// server1 read the same variable, so they are equal whenever it is set.
        /// </summary>
        public string mainPath = Environment.GetEnvironmentVariable("FENDAFEN_SERVIDOR") ?? "https://appapi.example/";
        public string server1 = Environment.GetEnvironmentVariable("FENDAFEN_SERVIDOR") ?? "https://api1.example/";
        /// <summary>
        /// Reads a separate variable, so server2 can differ from server1 even when the first
        /// variable is set.
        /// </summary>
        public string server2 = Environment.GetEnvironmentVariable("FENDAFEN_SERVIDOR2") ?? "https://api2.example/";
        public string versionApp = "25/09/2024";
        public int numeroVersionApp = 101;
    }

    /// <summary>
    /// Credentials plus a database id. The only constructor takes all three, in the order email,
    /// password, database id.
    /// </summary>
    public class AuthenticateUser
    {
        public string email { get; set; }
        public string password { get; set; }
        public int idDb { get; set; }

        public AuthenticateUser(string e, string p, int db)
        {
            email = e;
            password = p;
            idDb = db;
        }
    }
}
