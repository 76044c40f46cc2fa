/*
 * Reads the program repositories and records program operations through the web service. The three
 * Get methods share one path: a new HttpClient with the Authorization header of
 * GlobalObject.client sends a GET, and the body is passed through
 * Webservices.getTempJsonWithNulls. The body is then deserialized with settings that skip null
 * values and unknown fields, and any exception is logged under the calidad category. The two
 * Insert methods post an object as JSON through GlobalObject.BypassPostAsync and report the
 * outcome as 1 or 0.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using System.Net.Http.Headers;
using FendaFen.Portable.Models.VisorProgramas;
using System.Collections.ObjectModel;

namespace FendaFen.Portable.Services
{
    public class VisorProgramasService
    {
        /// <summary>
        /// Used only by the Get methods to log caught exceptions.
        /// </summary>
        LogService logs = new LogService();

        //
        // Lista de todos los repositorios
        //
        public async Task<ObservableCollection<RepositorioModel>> GetRepositorios()
        {
            // Created before the try so that a failed status or a caught exception gives back an
            // empty collection instead of null.
            ObservableCollection<RepositorioModel> listaValores = new ObservableCollection<RepositorioModel>();

            try
            {
                string rutaWebService = GlobalObject.UserData.mainPath + "XamarinRepositorioProgramas/getRepositorios";
                var request = new HttpRequestMessage(HttpMethod.Get, rutaWebService);

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;

                    // SendAsync uses the prepared GET message; a request message can be sent only
                    // once, so it is built anew on every call.
                    var response = await client.SendAsync(request);
                    
                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        // NullValueHandling.Ignore leaves a property at its default when the JSON
                        // value is null. MissingMemberHandling.Ignore lets fields with no matching
                        // property pass without an error.
                        JsonSerializerSettings jss = new JsonSerializerSettings() {  NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };

                        // This assignment replaces the empty collection, so a body that
                        // deserializes to null leaves listaValores null.
                        listaValores = JsonConvert.DeserializeObject<ObservableCollection<RepositorioModel>>(resultTask, jss);



                        return listaValores;
                    }
                    else
                    {
                        return listaValores;
                    }
                }
            }
            catch (Exception e)
            {
                logs.log("calidad", "Error GetRepositorios:" + e.Message);
                return listaValores;
            }
        }
        //
        // Lista de los repositorios de las máquinas
        //
        public async Task<ObservableCollection<RepositorioMaquina>> GetRepositoriosMaquinas()
        {
            // Uses the same empty-collection fallback as GetRepositorios, for the list of
            // repositories linked to machines.
            ObservableCollection<RepositorioMaquina> listaValores = new ObservableCollection<RepositorioMaquina>();
            try
            {
                string rutaWebService = GlobalObject.UserData.mainPath + "XamarinRepositorioProgramas/getRepositoriosMaquinas";
                var request = new HttpRequestMessage(HttpMethod.Get, rutaWebService);

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var response = await client.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        JsonSerializerSettings jss = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };

                        listaValores = JsonConvert.DeserializeObject<ObservableCollection<RepositorioMaquina>>(resultTask, jss);
                        
                        return listaValores;
                    }
                    else
                    {
                        return listaValores;
                    }
                }
            }
            catch (Exception e)
            {
                logs.log("calidad", "Error GetRepositorios:" + e.Message);
                return listaValores;
            }
        }
        //
        // Lista de todos programas de un repositorio dado
        //
        public async Task<ObservableCollection<RepositorioProgramaModel>> GetRepositoriosProgramas(int idMaquina)
        {
            // Empty fallback for a failed status or an exception, as in the other Get methods.
            ObservableCollection<RepositorioProgramaModel> listaValores = new ObservableCollection<RepositorioProgramaModel>();

            try
            {


                // The machine id is the last path segment: id 12 gives
                // .../getRepositoriosProgramas/12.
                string rutaWebService = GlobalObject.UserData.mainPath + "XamarinRepositorioProgramas/getRepositoriosProgramas/" + idMaquina;
                var request = new HttpRequestMessage(HttpMethod.Get, rutaWebService);

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var response = await client.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        JsonSerializerSettings jss = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };

                        listaValores = JsonConvert.DeserializeObject<ObservableCollection<RepositorioProgramaModel>>(resultTask, jss);
                        return listaValores;
                    }
                    else
                    {
                        return listaValores;
                    }
                }
            }
            catch (Exception e)
            {
                logs.log("calidad", "Error GetRepositoriosProgramas:" + e.Message);
                return listaValores;
            }
        }
        //
        // Resultado de operacion de programas en una máquina
        //
        public async Task<int> Insert_ProgramaEnMaquina(ProgramaEnMaquina Data)
        {
            // Returns 1 if the server accepts the record and 0 on any other status. Unlike the Get
            // methods there is no try/catch, so network errors reach the caller.
            string rutaWebService = GlobalObject.UserData.mainPath + "XamarinRepositorioProgramas/insert_programaEnMaquina";

            // The whole Data object is serialized with default settings, so its public properties
            // become the JSON body.
            var json = JsonConvert.SerializeObject(Data);
            HttpContent contentPost = new StringContent(json);
            contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // No Unauthorized retry is made here, unlike in MaquinasMecanizadoService; an
            // Unauthorized reply simply yields 0.
            var response = await GlobalObject.BypassPostAsync(rutaWebService, contentPost);

            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        //
        // Resultado de operacion de un programa en el repositorio
        //
        public async Task<int> Insert_ProgramaEnRepositorio(ProgramaEnRepositorio Data)
        {
            // Follows the same post-and-report pattern as Insert_ProgramaEnMaquina, sent to the
            // repository endpoint: 1 on success, 0 on any other status, and exceptions are not
            // caught.
            string rutaWebService = GlobalObject.UserData.mainPath + "XamarinRepositorioProgramas/insert_programaEnRepositorio";

            var json = JsonConvert.SerializeObject(Data);
            HttpContent contentPost = new StringContent(json);
            contentPost.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(rutaWebService, contentPost);

            if (response.IsSuccessStatusCode)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
