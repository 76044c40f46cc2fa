/*
 * Fetches the user list by POSTing a JSON body to the Usuarios/getAllUsers endpoint under the
 * configured base path, then deserializes the reply into a listadUsuarios. The OperariosList
 * constructor calls GetOperariosData, which blocks on the async getOperarios, so the list is
 * filled before construction returns. Failures do not propagate: a non-success status or a caught
 * exception yields an empty list. UsuariosResponse is the shape each user in the reply binds to.
 */
using FendaFen.Portable;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Nito.AsyncEx;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public class OperariosList
    {
        public listadUsuarios usuarios = new listadUsuarios();

        public OperariosList()
        {
            usuarios = new listadUsuarios();
            // This runs the HTTP request synchronously, so constructing OperariosList blocks the
            // calling thread until the request finishes or fails.
            usuarios = GetOperariosData();
        }

        public static listadUsuarios GetOperariosData()
        {
            listadUsuarios usuarios = new listadUsuarios();
            // AsyncContext.Run runs the task on a single-threaded context and waits for it, which
            // gives a synchronous caller the result.
            usuarios = AsyncContext.Run(() => getOperarios() );            

            return usuarios;
        }

        public static async Task<listadUsuarios> getOperarios()
        {
            string url = GlobalObject.UserData.mainPath + "Usuarios/getAllUsers";

            // The request body is the JSON form of this object, built from "2".
            usuarioTypeClass soloTipoUsuario = new usuarioTypeClass("2");

            StringContent queryString = new StringContent(JsonConvert.SerializeObject(soloTipoUsuario));
            queryString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");


            try
            {

                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, queryString);

                if (response.IsSuccessStatusCode)
                {
                    var responseJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    // Every occurrence of the text null becomes -1 before deserializing, so a JSON
                    // null for an int property such as NumOperario arrives as -1.
                    responseJson = responseJson.Replace("null", "-1");
                    return JsonConvert.DeserializeObject<listadUsuarios>(responseJson);
                }
                else
                {
                    // A non-success status returns an empty list without showing an alert.
                    return new listadUsuarios();
                }
            }
            catch (HttpRequestException exception)
            {

                // Each handler shows an error alert and then falls through to the empty-list
                // return at the end. Timeouts are caught before the general case so they get their
                // own message.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            
            }
            catch (System.Exception exception)
            {
 
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError , "", LangFile.Aceptar);

            }
            
            return new listadUsuarios();
        }
    }

    [Serializable]
    public class UsuariosResponse
    {
        public int Id { get; set; }
        public string NombreUsuario { get; set; }
        public string Nombre { get; set; }
        /// <summary>
        /// The parts are joined with single spaces, so if Apellido2 is null or empty the result
        /// ends in a space.
        /// </summary>
        public string NombreCompleto { get { return Nombre + " " + Apellido1 + " " + Apellido2; } }
        public string Apellido1 { get; set; }
        public string Apellido2 { get; set; }
        public string Email { get; set; }
        public int Usuarios_TiposId { get; set; }
        public int NumOperario { get; set; }
        public string IdERP { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public bool EstaVerificado { get; set; }
        public int IdDb { get; set; }
        public string Idioma { get; set; }
        public int Tema { get; set; }
        public bool MenuExpandido { get; set; }
        public bool Activo { get; set; }
        public string IdMaquinas { get; set; }
        public string PermisoMaquinas { get; set; }
        public string ContraseñaHMI { get; set; }
        public decimal Coste { get; set; }
        public string UsuarioTipo { get; set; }
        public int GestionUsuarios { get; set; }
    
    }
}
