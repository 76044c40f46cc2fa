using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FendaFen.Portable.Services
{
    /// <summary>
    /// Client for the XamarinCalidad endpoints under mainPath. Methods with a try/catch log or
    /// swallow errors and return their initial value. Methods without one let network and parsing
    /// exceptions reach the caller.
    /// </summary>
    public class CalidadService
    {
        public async Task<ObservableCollection<ValorCalidad>> CargarValoresCalidad(DatosMaquina maquinaActual)
        {
            // Returned unchanged when the status is not a success. Exceptions from the request are
            // not caught here.
            ObservableCollection<ValorCalidad> listaValores = new ObservableCollection<ValorCalidad>();
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Get_ValoresCalidad";
            // Request carries operation, historical-operation and machine ids taken from the
            // current machine.
            var objeto = new ValoresCalidadRequest(maquinaActual.idOperacion, maquinaActual.idHistoricoOperaciones, maquinaActual.id);

            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                    //deserializar json en objeto C#
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    // NullValueHandling.Ignore skips JSON nulls, so members keep their initialized
                    // values. MissingMemberHandling.Ignore drops response fields the type lacks.
                    // If the parsed text is the JSON literal null, the caller gets null instead of
                    // the empty collection.
                    listaValores = JsonConvert.DeserializeObject<ObservableCollection<ValorCalidad>>(responseParseado, settings);

                    return listaValores;
                }
                else
                    return listaValores;
            }
        }
        public async Task<ObservableCollection<ValorCalidad>> CargarValoresCalidadSeriado(int idOperacion, string nSerie, int idMaquina)
        {
            ObservableCollection<ValorCalidad> listaValores = new ObservableCollection<ValorCalidad>();
            try
            {
                //objetos para request
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/get_valores_calidad_seriado/" + idOperacion.ToString() + "/" + nSerie + "/" + idMaquina.ToString();

                var request = new HttpRequestMessage(HttpMethod.Get, url);

                using (var httpClient = new HttpClient())
                {
                    // A fresh HttpClient gets only the Authorization header from the shared
                    // client, read at call time. Other default headers or settings of the shared
                    // client are not carried over.
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                    if (response.IsSuccessStatusCode)
                    {
                        //leer todo el contenido y convertirlo a un json string
                        string responseBody = await response.Content.ReadAsStringAsync();
                        string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                        //deserializar json en objeto C#
                        JsonSerializerSettings settings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        };
                        listaValores = JsonConvert.DeserializeObject<ObservableCollection<ValorCalidad>>(responseParseado, settings);

                        return listaValores;
                    }
                    else
                        return listaValores;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller sees the empty collection, the
                // same as a failed status.
                logs.log("calidad", "Error CargarValoresCalidadSeriado:" + ex.Message);
                return listaValores;
            }
        }
        public async Task<ObservableCollection<ValorCalidad>> Get_TodosValoresCalidad(int idOperacion)
        {
            ObservableCollection<ValorCalidad> listaValores = new ObservableCollection<ValorCalidad>();
            try
            {
                //objetos para request
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Get_TodosValoresCalidad/" + idOperacion.ToString();

                var request = new HttpRequestMessage(HttpMethod.Get, url);

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                    if (response.IsSuccessStatusCode)
                    {
                        //leer todo el contenido y convertirlo a un json string
                        string responseBody = await response.Content.ReadAsStringAsync();
                        string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                        //deserializar json en objeto C#
                        JsonSerializerSettings settings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        };
                        listaValores = JsonConvert.DeserializeObject<ObservableCollection<ValorCalidad>>(responseParseado, settings);

                        return listaValores;
                    }
                    else
                        return listaValores;
                }
            }
            catch (Exception ex)
            {
                // The log text names CargarTodosValoresCalidadSeriado although this is
                // Get_TodosValoresCalidad. Search by that text when tracing this method.
                logs.log("calidad", "Error CargarTodosValoresCalidadSeriado:" + ex.Message);
                return listaValores;
            }
        }
        public async Task<ObservableCollection<ValorCalidad>> CargarTodosValoresCalidadSeriado(int idOperacion, string nSerie)
        {
            ObservableCollection<ValorCalidad> listaValores = new ObservableCollection<ValorCalidad>();
            try
            {
                //objetos para request
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/getTodosValoresCalidadSeriado/" + idOperacion.ToString() + "/" + nSerie;

                var request = new HttpRequestMessage(HttpMethod.Get, url);

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                    if (response.IsSuccessStatusCode)
                    {
                        //leer todo el contenido y convertirlo a un json string
                        string responseBody = await response.Content.ReadAsStringAsync();
                        string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                        //deserializar json en objeto C#
                        JsonSerializerSettings settings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        };
                        listaValores = JsonConvert.DeserializeObject<ObservableCollection<ValorCalidad>>(responseParseado, settings);

                        return listaValores;
                    }
                    else
                        return listaValores;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; returns the empty collection.
                logs.log("calidad", "Error CargarTodosValoresCalidadSeriado:" + ex.Message);
                return listaValores;
            }
        }
        public async Task<ObservableCollection<ValorHistoricoCalidad>> CargarTodosHistoricoValoresCalidad(int idOperacion, string nSerie)
        {
            ObservableCollection<ValorHistoricoCalidad> listaValores = new ObservableCollection<ValorHistoricoCalidad>();
            try
            {
                //objetos para request
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/CargarTodosHistoricoValoresCalidad/" + idOperacion.ToString() + "/" + nSerie;

                var request = new HttpRequestMessage(HttpMethod.Get, url);

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                    if (response.IsSuccessStatusCode)
                    {
                        //leer todo el contenido y convertirlo a un json string
                        string responseBody = await response.Content.ReadAsStringAsync();
                        string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                        //deserializar json en objeto C#
                        JsonSerializerSettings settings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        };
                        listaValores = JsonConvert.DeserializeObject<ObservableCollection<ValorHistoricoCalidad>>(responseParseado, settings);

                        return listaValores;
                    }
                    else
                        return listaValores;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; returns the empty collection.
                logs.log("calidad", "Error CargarTodosHistoricoValoresCalidad:" + ex.Message);
                return listaValores;
            }
        }
        public async Task<ObservableCollection<ValorHistoricoCalidad>> CargarHistoricoValoresCalidad(DatosMaquina maquinaActual)
        {
            ObservableCollection<ValorHistoricoCalidad> listaHistoricoValores = new ObservableCollection<ValorHistoricoCalidad>();
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Get_HistoricoValoresCalidad";
            // The last flag is true only when the machine has a non-empty numeroSerieHP, so serial
            // and non-serial history are requested differently.
            var objeto = new ValoresHistoricoCalidadRequest(maquinaActual.idOperacion, maquinaActual.idHistoricoOperaciones, maquinaActual.id, !string.IsNullOrEmpty(maquinaActual.numeroSerieHP));

            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                    //deserializar json en objeto C#
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    listaHistoricoValores = JsonConvert.DeserializeObject<ObservableCollection<ValorHistoricoCalidad>>(responseParseado, settings);

                    return listaHistoricoValores;
                }
                else
                    return listaHistoricoValores;
            }
        }

        public async Task<ObservableCollection<numSerieUtillaje>> getdatosSerieUtillaje(string listaUtillajesTodos)
        {
            ObservableCollection<numSerieUtillaje> listaNumSerie = new ObservableCollection<numSerieUtillaje>();
            // The argument is appended to the path unchanged, so it must already be in the format
            // the route expects.
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/getdatosSerieUtillaje/" + listaUtillajesTodos;

            var request = new HttpRequestMessage(HttpMethod.Get, url);

            // Uses the shared client directly. Exceptions are not caught and reach the caller.
            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                //leer todo el contenido y convertirlo a un json string
                string responseBody = await response.Content.ReadAsStringAsync();
                string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                //deserializar json en objeto C#
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                listaNumSerie = JsonConvert.DeserializeObject<ObservableCollection<numSerieUtillaje>>(responseParseado, settings);

                return listaNumSerie;
            }
            else
                return listaNumSerie;
        }
        public async Task<int> Crear_ValoresCalidad(List<ValorHistoricoCalidad> valoresAñadir)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Crear_ValoresCalidad";
            // The list is serialized to a JSON string and then wrapped in the request, which is
            // serialized again. The server receives the values as one string field, not as a
            // nested array.
            var objeto = new SetHistoricoValoresCalidadRequest(JsonConvert.SerializeObject(valoresAñadir));
            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                }
                else
                    return -1;
            }
            // Returns 1 on any success status without reading the body, and -1 otherwise. The
            // server's response content is not inspected.
            return 1;
        }
        public async Task<int> Crear_ValoresCalidad_Tiempo(int idMaquina, int idOperacion, string nSerie, string colada, string lote)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Crear_ValoresCalidad_Tiempo";
            // A lone "-" is treated as no value and sent as an empty string. Any other text,
            // including " -" or "--", goes through unchanged. The same applies to colada and lote.
            if (nSerie == "-")
                nSerie = "";
            if (colada == "-")
                colada = "";
            if (lote == "-")
                lote = "";
            var objeto = new ValoresCalidadRequest(idOperacion, nSerie, colada, lote, idMaquina, false);
            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                }
                else
                    return -1;
            }
            // 1 on a success status, -1 otherwise; the body is ignored.
            return 1;
        }
        public async Task<int> Eliminar_HistoricoValoresCalidad(DatosMaquina maq)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Eliminar_HistoricoValoresCalidad";
            // Built the same way as in CargarHistoricoValoresCalidad, so deletion targets the same
            // serial or non-serial history the loader returns.
            var objeto = new ValoresHistoricoCalidadRequest(maq.idOperacion, maq.idHistoricoOperaciones, maq.id, !string.IsNullOrEmpty(maq.numeroSerieHP));

            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    string data = Webservices.getTempJson(responseBody);
                    //parsear datos en json a string

                    return Int32.Parse(data);
                }
                else
                    return -1;
            }
        }

        public async Task<String> solicitarImagenHistoricoCalidad(string imagen)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Get_ImagenesHistoricoValoresCalidad/" + imagen;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            //hacer la llamada
            HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);

            //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
            if (response.IsSuccessStatusCode)
            {
                //leer todo el contenido y convertirlo a un json string
                return await response.Content.ReadAsStringAsync();
            }
            else
                return "";
        }

        public async Task<int> validar_valores(ObservableCollection<ValorCalidad> listaValoresAEnviar, bool seriado = false)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Set_ValoresCalidad";
            // This posts to the same Set_ValoresCalidad endpoint as SetValoresCalidad. The -1
            // stands in for idMaquina, which only the ValidarTodas and ValidarAnterior variants
            // send.
            var objeto = new SetValoresCalidadRequest(JsonConvert.SerializeObject(listaValoresAEnviar), seriado, -1);

            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    //parsear datos en json a string
                    string data = Webservices.getTempJson(responseBody);

                    // Throws FormatException if the parsed body is not an integer. The exception
                    // propagates to the caller, because this method has no catch.
                    return Int32.Parse(data);
                }
                else
                    return -1;
            }
        }
        public async Task<int> ValidarTodas_ValoresCalidad(ObservableCollection<ValorCalidad> listaValoresAEnviar, int idMaquina, bool seriado = false)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/ValidarTodas_ValoresCalidad";
            // Same payload as ValidarAnterior_ValoresCalidad apart from the endpoint, which
            // decides whether all values or only the previous ones are validated.
            var objeto = new SetValoresCalidadRequest(JsonConvert.SerializeObject(listaValoresAEnviar), seriado, idMaquina);

            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    //parsear datos en json a string
                    string data = Webservices.getTempJson(responseBody);

                    return Int32.Parse(data);
                }
                else
                    return -1;
            }
        }
        public async Task<int> ValidarAnterior_ValoresCalidad(ObservableCollection<ValorCalidad> listaValoresAEnviar, int idMaquina, bool seriado = false)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/ValidarAnterior_ValoresCalidad";
            // Same payload shape as SetValoresCalidad, but the real idMaquina is sent and the
            // endpoint differs.
            var objeto = new SetValoresCalidadRequest(JsonConvert.SerializeObject(listaValoresAEnviar), seriado, idMaquina);

            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    //parsear datos en json a string
                    string data = Webservices.getTempJson(responseBody);

                    return Int32.Parse(data);
                }
                else
                    return -1;
            }
        }


        public async Task<int> SetValoresCalidad(ObservableCollection<ValorCalidad> listaValoresAEnviar, bool seriado = false)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Set_ValoresCalidad";
            var objeto = new SetValoresCalidadRequest(JsonConvert.SerializeObject(listaValoresAEnviar), seriado, -1);

            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    //parsear datos en json a string
                    string data = Webservices.getTempJson(responseBody);

                    return Int32.Parse(data);
                }
                // Reached only on a non-success status. Parse errors in the success branch throw
                // instead of being logged.
                logs.log("calidad", "Error SetValoresCalidad: no se guardo bien");

                return -1;
            }
        }

        public async Task<string> uploadImage(MediaFile _mediaFile)
        {
            var multiContent = new MultipartFormDataContent();
            var streamContent = new StreamContent(_mediaFile.GetStream());
            var filePath = _mediaFile.Path;
            // Field name and file name are wrapped in literal quotes and written into the
            // Content-Disposition header as given. filePath is the full local path of the media
            // file.
            multiContent.Add(streamContent, "\"file\"", "\"" + filePath + "\"");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(GlobalObject.UserData.mainPath + "XamarinCalidad/uploadImages", multiContent);

            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                string data = Webservices.getTempJson(responseBody);
                // The parsed body must be an ApiResponse object. Its error flag decides whether
                // url is returned.
                ApiResponse result = JsonConvert.DeserializeObject<ApiResponse>(data);
                // A failed status and a server-reported error both give "". Callers treat an empty
                // string as "no image uploaded".
                if (!result.error)
                    return result.url;
                else
                    return "";
            }
            else
                return "";
        }
        public async Task<configuracionCalidadOperacion> CargarConfiguracionCalidadOperacion(int idOperacion)
        {
            //objetos para request
            configuracionCalidadOperacion configuracion = new configuracionCalidadOperacion();

            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Get_ConfiguracionCalidadOperacion";
            // Only the operation id is meaningful here; the other two ids are sent as -1.
            var objeto = new ValoresCalidadRequest(idOperacion, -1, -1);

            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                    //deserializar json en objeto C#
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    // Only the first configuration is used. An empty array gives null, while a
                    // failed status gives a default-constructed object, so callers must handle
                    // both.
                    ObservableCollection<configuracionCalidadOperacion> _lista = JsonConvert.DeserializeObject<ObservableCollection<configuracionCalidadOperacion>>(responseParseado, settings);
                    if (_lista.Count > 0)
                        return _lista[0];
                    else
                        return null;
                }
                else
                    return configuracion;
            }
        }
        public async Task<ObservableCollection<ultimasValidadasInfoGrid>> getUltimasValidadas(int idOperacion)
        {
            ObservableCollection<ultimasValidadasInfoGrid> lista = new ObservableCollection<ultimasValidadasInfoGrid>();

            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/get_ultimas_validadas/" + idOperacion.ToString();
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            // Shared client, no try/catch: network or deserialization errors propagate to the
            // caller.
            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                //leer todo el contenido y convertirlo a un json string
                string responseBody = await response.Content.ReadAsStringAsync();
                string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                //deserializar json en objeto C#
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                lista = JsonConvert.DeserializeObject<ObservableCollection<ultimasValidadasInfoGrid>>(responseParseado, settings);

                return lista;
            }
            else
                return lista;
        }
        public async Task<ObservableCollection<ultimasValidadasInfoGrid>> getUltimasValidadasSeriado(int idMaquina, int idHistoricoOperaciones)
        {
            ObservableCollection<ultimasValidadasInfoGrid> lista = new ObservableCollection<ultimasValidadasInfoGrid>();
            try
            {
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/get_ultimas_validadas_seriado/" + idMaquina.ToString() + "/" + idHistoricoOperaciones.ToString();
                var request = new HttpRequestMessage(HttpMethod.Get, url);

                HttpResponseMessage response = await GlobalObject.client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                    //deserializar json en objeto C#
                    lista = JsonConvert.DeserializeObject<ObservableCollection<ultimasValidadasInfoGrid>>(responseParseado);

                    return lista;
                }
                else
                    return lista;
            }
            catch (Exception ex)
            {
                // Any failure, including a JSON null mismatch, ends here without logging and
                // yields an empty list.
                return lista;
            }
        }
        public async Task<int> crearFrecuenciasTeoricas(CrearFrecuenciasTeoricasRequest crearFrecuenciasTeoricasRequest)
        {
            // Stays -1 on a failed status or any exception, so -1 is the only failure signal. The
            // server's own integer is returned otherwise.
            int success = -1;
            //url
            try
            {
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/crear_frecuencias_teoricas";
                //objeto para serializar
                var json = JsonConvert.SerializeObject(crearFrecuenciasTeoricasRequest);
                using (var httpClient = new HttpClient())
                using (var stringContent = new StringContent(json))
                {
                    stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    //hacer la llamada
                    HttpResponseMessage response = await httpClient.PostAsync(url, stringContent);
                    //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                    if (response.IsSuccessStatusCode)
                    {
                        //leer todo el contenido y convertirlo a un json string
                        string responseBody = await response.Content.ReadAsStringAsync();
                        string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                        //deserializar json en objeto C#
                        success = JsonConvert.DeserializeObject<int>(responseParseado);
                        return success;
                    }
                    else
                        return success;
                }
            }
            catch (Exception ex)
            {
                // Swallowed without logging; -1 is returned.
                return success;
            }
        }
        public async Task<int> getPosicionPieza(int idOperacion, string nSerie, int idMaquina)
        {
            // -1 means no position could be obtained, either from a failed status or from an
            // exception, which is logged.
            int posicion = -1;
            try
            {
                //objetos para request
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/get_posicion_pieza/" + idOperacion.ToString() + "/" + nSerie + "/" + idMaquina.ToString();

                var request = new HttpRequestMessage(HttpMethod.Get, url);

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                    if (response.IsSuccessStatusCode)
                    {
                        //leer todo el contenido y convertirlo a un json string
                        string responseBody = await response.Content.ReadAsStringAsync();
                        string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                        //deserializar json en objeto C#
                        posicion = JsonConvert.DeserializeObject<int>(responseParseado);

                        return posicion;
                    }
                    else
                        return posicion;
                }
            }
            catch (Exception ex)
            {
                logs.log("calidad", "Error getPosicionPieza:" + ex.Message);
                return posicion;
            }
        }
        public async Task<int> updateNserieFrecuenciasTeoricas(int idOperacion, string nSerie)
        {
            // -1 on failure. Otherwise it is whatever integer the server returns, which may itself
            // be -1.
            int succes = -1;
            try
            {
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/actualizar_frecuencias_teoricas/" + idOperacion.ToString() + "/" + nSerie;

                var request = new HttpRequestMessage(HttpMethod.Get, url);

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                    if (response.IsSuccessStatusCode)
                    {
                        //leer todo el contenido y convertirlo a un json string
                        string responseBody = await response.Content.ReadAsStringAsync();
                        string responseParseado = Webservices.getTempJsonWithNulls(responseBody);
                        //deserializar json en objeto C#

                        succes = JsonConvert.DeserializeObject<int>(responseParseado);

                        return succes;
                    }
                    else
                        return succes;
                }
            }
            catch (Exception ex)
            {
                // Swallowed without logging; -1 is returned.
                return succes;
            }
        }
        public async Task<List<int>> Get_Tiempo_Calidad(int idOperacion)
        {
            List<int> result = new List<int>();
            try
            {
                //objetos para request
                string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Get_Tiempo_Calidad/" + idOperacion.ToString();
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                    //leer todo el contenido y convertirlo a un json string
                    string responseBody = await response.Content.ReadAsStringAsync();
                    //deserializar json en objeto C#
                    result = JsonConvert.DeserializeObject<List<int>>(responseBody);
                    return result;
                }
                else
                    return new List<int>();
            }
            catch (Exception ex)
            {
                // Swallowed without logging; the caller gets an empty list unless deserialization
                // had already replaced it.
                return result;
            }
        }
        public async Task<int> Crear_CotaCalidad_Tiempo(int idMaquina, int idOperacion, string nSerie, string colada, string lote, bool validarConAnterior = false)
        {
            //objetos para request
            string url = GlobalObject.UserData.mainPath + "XamarinCalidad/Crear_CotaCalidad_Tiempo";
            // Same "-" to empty mapping as in Crear_ValoresCalidad_Tiempo. This variant also
            // forwards validarConAnterior instead of always sending false.
            if (nSerie == "-")
                nSerie = "";
            if (colada == "-")
                colada = "";
            if (lote == "-")
                lote = "";
            var objeto = new ValoresCalidadRequest(idOperacion, nSerie, colada, lote, idMaquina, validarConAnterior);
            //serializar objeto a json
            var json = JsonConvert.SerializeObject(objeto);
            using (var stringContent = new StringContent(json))
            {
                //anadir al header
                stringContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //hacer la llamada
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, stringContent);
                //si se ha tenido exito convertir el (json) Httpresponse a objeto C#
                if (response.IsSuccessStatusCode)
                {
                }
                else
                    return -1;
            }
            // 1 on a success status, -1 otherwise; the body is ignored.
            return 1;
        }
        /// <summary>
        /// One LogService per CalidadService instance, used by the catch blocks under the "calidad"
        /// tag.
        /// </summary>
        private LogService logs = new LogService();
    }
}
