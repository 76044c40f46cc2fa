/*
 * Fetches quality-control history from the server at three levels (parent rows, pieces, and
 * per-dimension values), reshapes it for display, and also uploads photos and posts entered values
 * and validations back. Every call builds its URL from GlobalObject.UserData.mainPath plus a
 * "XamarinApp/..." route, sends JSON or multipart content, and returns an empty collection, empty
 * string or -1 when the HTTP status is not a success. The parent-row formatter calls
 * PonerleGuionPalabraDosLineas to decide where a hyphen goes when text is split over two lines.
 * getHistoricoCalidadCotas calls getdatosSerieUtillaje first, then evaluates formula rows against
 * the measurements of other rows in the same response. The class keeps no instance state; it reads
 * only the global user data (mainPath, OcultarParte).
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.HistoricoCalidad;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FendaFen.Portable.Services
{
    /// <summary>
    /// Stateless service: each method creates its own request and result objects, so one instance
    /// can be shared or recreated freely.
    /// </summary>
    public class HistoricoCalidadService
    {
        /// <summary>
        /// Posts the search word and the "incorrectas" flag, deserializes the parent rows, then
        /// fills each row's two-line display fields for end date, OF, Pieza, Parte and Operacion.
        /// If the status is not a success, the empty collection created first is returned.
        /// </summary>
        public async Task<ObservableCollection<GridInicialHistoricoModel>> getHistoricoCalidadPadre(string palabraBuscar, Boolean incorrectas)
        {
            ObservableCollection<GridInicialHistoricoModel> lista = new ObservableCollection<GridInicialHistoricoModel>();

            var uri = GlobalObject.UserData.mainPath + "XamarinApp/getHistoricoCalidadPadre";
            // The filter object is serialized as the whole JSON body; the content type is set on
            // the next step because StringContent defaults to text/plain.
            HttpContent content = new StringContent(JsonConvert.SerializeObject(new dataFiltrar(palabraBuscar, incorrectas)));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                // The body goes through Webservices.getTempJsonWithNulls before parsing; the
                // settings then ignore JSON nulls and any property the model lacks, so fields that
                // are absent or null keep the model's default values.
                var responseString = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                var newSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore, };
                lista = JsonConvert.DeserializeObject<ObservableCollection<GridInicialHistoricoModel>>(responseString, newSettings);
                foreach (var fila in lista)
                {
                    if (fila.fechaFin.HasValue)
                    {
                        DateTime fecha = fila.fechaFin.Value;
                        // Only minutes are zero-padded; day, month and hour are not. For example,
                        // day 5, month 3, hour 9 and minute 7 give "5/3/" plus the year on the
                        // first line and "9:07" on the second.
                        string minutos = fecha.Minute < 10 ? "0" + fecha.Minute.ToString() : fecha.Minute.ToString();
                        fila.fechaFinAuxPrimeraParte = fecha.Day.ToString() + "/" + fecha.Month.ToString() + "/" + fecha.Year.ToString();
                        fila.fechaFinAuxSegundaParte = fecha.Hour.ToString() + ":" + minutos;
                    }
                    else
                    {
                        // With no end date only the first line is set, to the localized
                        // "enProceso" text; the second-line field is not assigned.
                        fila.fechaFinAuxPrimeraParte = LangFile.enProceso;
                    }

                    // Separar el OF para que sea mostrable en la vista
                    if (fila.OF.Length > 10)
                    {
                        // OF is cut into lines of up to 10 characters. Over 20 characters, the
                        // second line takes characters 10–19 and adds "...", so a 25-character OF
                        // loses its last 5. At 11–20 characters the second line is the remainder;
                        // for 14 characters that gives 10 + 4. OF never gets a hyphen, unlike the
                        // fields below.
                        fila.OFPrimeraParte = fila.OF.Substring(0, 10);
                        if (fila.OF.Length > 20)
                        {
                            fila.OFSegundaParte = fila.OF.Substring(10, 10) + "...";
                        }
                        else
                        {
                            fila.OFSegundaParte = fila.OF.Substring(10, fila.OF.Length - 10);
                        }
                    }
                    else
                    {
                        fila.OFPrimeraParte = fila.OF;
                        fila.OFSegundaParte = "";
                    }

                    // Separar pieza
                    if (fila.Pieza.Length > 15)
                    {
                        // Pieza splits at 15 characters. Over 30, the second line is characters
                        // 15–28 plus "..." (17 characters in all). A Pieza of exactly 30 takes the
                        // else branch and keeps all 15 remaining characters.
                        fila.PiezaPrimeraParte = fila.Pieza.Substring(0, 15);
                        if (fila.Pieza.Length > 30)
                        {
                            fila.PiezaSegundaParte = fila.Pieza.Substring(15, 14) + "...";
                        }
                        else
                        {
                            fila.PiezaSegundaParte = fila.Pieza.Substring(15, fila.Pieza.Length - 15);
                        }
                        // Both parts are non-empty here: the first has 15 characters and the
                        // second at least 1, which the hyphen check needs because it indexes the
                        // last and first characters. When the break falls between two letters, the
                        // first line grows to 16 characters with a trailing "-".
                        if (PonerleGuionPalabraDosLineas(fila.PiezaPrimeraParte, fila.PiezaSegundaParte))
                        {
                            fila.PiezaPrimeraParte = fila.PiezaPrimeraParte + "-";
                        }
                    }
                    else
                    {
                        fila.PiezaPrimeraParte = fila.Pieza;
                        fila.PiezaSegundaParte = "";
                    }
                    // When the user setting OcultarParte is on, the Parte display fields are left
                    // untouched for every row.
                    if (!GlobalObject.UserData.OcultarParte)
                    {
                        // Separar Parte
                        if (fila.Parte.Length > 12)
                        {
                            // Parte uses 12-character lines. Over 24 characters, the second line
                            // is 11 characters plus "...", so both lines stay close to the same
                            // width.
                            fila.PartePrimeraParte = fila.Parte.Substring(0, 12);
                            if (fila.Parte.Length > 24)
                            {
                                fila.ParteSegundaParte = fila.Parte.Substring(12, 11) + "...";
                            }
                            else
                            {
                                fila.ParteSegundaParte = fila.Parte.Substring(12, fila.Parte.Length - 12);
                            }
                            if (PonerleGuionPalabraDosLineas(fila.PartePrimeraParte, fila.ParteSegundaParte))
                            {
                                fila.PartePrimeraParte = fila.PartePrimeraParte + "-";
                            }
                        }
                        else
                        {
                            fila.PartePrimeraParte = fila.Parte;
                            fila.ParteSegundaParte = "";
                        }
                    }
                    // Separar Operacion
                    if (fila.Operacion.Length > 15)
                    {
                        // Operacion follows the same 15/14 split and hyphen rule as Pieza.
                        fila.OperacionPrimeraParte = fila.Operacion.Substring(0, 15);
                        if (fila.Operacion.Length > 30)
                        {
                            fila.OperacionSegundaParte = fila.Operacion.Substring(15, 14) + "...";
                        }
                        else
                        {
                            fila.OperacionSegundaParte = fila.Operacion.Substring(15, fila.Operacion.Length - 15);
                        }
                        if (PonerleGuionPalabraDosLineas(fila.OperacionPrimeraParte, fila.OperacionSegundaParte))
                        {
                            fila.OperacionPrimeraParte = fila.OperacionPrimeraParte + "-";
                        }
                    }
                    else
                    {
                        fila.OperacionPrimeraParte = fila.Operacion;
                        fila.OperacionSegundaParte = "";
                    }
                }
                return lista;
            }
            // Reached only on a non-success status, returning the empty collection.
            return lista;
        }
        /// <summary>
        /// Posts the operation id and textoDesatendido, then sets each piece's single-line
        /// validation label: either "d/m/yyyy h:mm" with zero-padded minutes, or the localized
        /// "sinValidar" text when there is no validation date.
        /// </summary>
        public async Task<ObservableCollection<GridSegundoHistoricoModel>> getHistoricoCalidadPiezas(int idOfs_Operacion, string textoDesatendido)
        {

            ObservableCollection<GridSegundoHistoricoModel> lista = new ObservableCollection<GridSegundoHistoricoModel>();

            var uri = GlobalObject.UserData.mainPath + "XamarinApp/getHistoricoCalidadPiezas";
            HttpContent content = new StringContent(JsonConvert.SerializeObject(new dataFiltrarPiezas(idOfs_Operacion, textoDesatendido)));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var responseString = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                var newSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore, };
                lista = JsonConvert.DeserializeObject<ObservableCollection<GridSegundoHistoricoModel>>(responseString, newSettings);

                // The two passes split rows on fechaValidacion.HasValue, so each row gets exactly
                // one label. The ForEach extension comes from Xamarin.Forms.Internals, and the
                // bare return only ends the lambda.
                lista.Where(x => x.fechaValidacion.HasValue).ForEach(x =>
                {
                    DateTime fecha = x.fechaValidacion.Value;
                    string minutos = fecha.Minute < 10 ? "0" + fecha.Minute.ToString() : fecha.Minute.ToString();
                    x.fechaValidacionAux = fecha.Day.ToString() + "/" + fecha.Month.ToString() + "/" + fecha.Year.ToString() + " " + fecha.Hour.ToString() + ":" + minutos;
                    return;
                });

                lista.Where(x => !x.fechaValidacion.HasValue).ForEach(x =>
                { 
                    x.fechaValidacionAux = LangFile.sinValidar;
                    return;
                });
                return lista;
            }
            return lista;
        }
        /// <summary>
        /// Posts the filter, deserializes the dimension rows, loads tooling serial numbers for
        /// every tool those rows reference, then decorates each row: icon image, serial list,
        /// tri-state check, evaluated formula value, and a dictionary from orden to the formula
        /// rows that read it. Returns both together in a DataCotas.
        /// </summary>
        public async Task<DataCotas> getHistoricoCalidadCotas(int idOfs_Operacion, string idsValores,int frecuencia, int idMaquina, bool esAuditoria)
        {

            ObservableCollection<GridTerceroHistoricoModel> lista = new ObservableCollection<GridTerceroHistoricoModel>();
            Dictionary<int, List<GridTerceroHistoricoModel>> dictValoresFuncion = new Dictionary<int, List<GridTerceroHistoricoModel>>();

            // Starting with an empty DataCotas means a failed request returns empty containers
            // instead of null.
            DataCotas data = new DataCotas(lista, dictValoresFuncion);

            var uri = GlobalObject.UserData.mainPath + "XamarinApp/getHistoricoCalidadCotas";
            HttpContent content = new StringContent(JsonConvert.SerializeObject(new dataFiltrarCotas(idOfs_Operacion, idsValores, frecuencia, idMaquina, esAuditoria)));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var responseString = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                var newSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore, };
                lista = JsonConvert.DeserializeObject<ObservableCollection<GridTerceroHistoricoModel>>(responseString, newSettings);

                ObservableCollection<numSerieUtillaje> listaAux = new ObservableCollection<numSerieUtillaje>();

                // All tool ids except -1 are de-duplicated and comma-joined; rows with ids 4, 4, 7
                // and -1 give "4,7". The result is sent in a single serial-number request, and the
                // matches are then filtered locally for each row.
                String idConsumibleAFiltrar = String.Join(",", lista.ToList().FindAll(x => x.idUtillaje != -1).Select(x => x.idUtillaje).Distinct().ToList());
                listaAux = await getdatosSerieUtillaje(idConsumibleAFiltrar);

                foreach (GridTerceroHistoricoModel valor in lista)
                {
                    // The Base64 icon is decoded once. The stream factory wraps the same bytes in
                    // a new MemoryStream each time the image source asks for a stream, so the
                    // image can be loaded more than once.
                    byte[] imageAsBytes = Convert.FromBase64String(valor.icono64);
                    valor.sourceIcono = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));

                    //Sacamos la lista de series completa para ese consumible
                    ObservableCollection<numSerieUtillaje> listaAuxiliar = new ObservableCollection<numSerieUtillaje>();
                    // Solo si es un consumible la entra, si no le ponemos la lista vacía

                    if (valor.idUtillaje > 0)
                    {
                        // Only ids above zero get matching serial numbers; other rows keep the
                        // empty list created just above, so the index lookup at the end of the
                        // loop finds nothing for them.
                        listaAuxiliar = new ObservableCollection<numSerieUtillaje>(listaAux.ToList().FindAll(x => x.idConsumible == valor.idUtillaje));
                    }
                    valor.listaSerieUtillajes = listaAuxiliar;

                    //Modificamos el medicionResponsable a true o false dependiendo de si el valorBooleano es 1 o 0
                    if (valor.TipoValorBooleano)
                    {
                        // Checkeado is tri-state. For boolean rows, "1" gives true, "0" gives
                        // false, and anything else, including null or empty, gives null.
                        // Non-boolean rows are always null.
                        if (valor.medicionResponsable == "1")
                        {
                            valor.Checkeado = true;
                        }
                        else if(valor.medicionResponsable == "0")
                        {
                            valor.Checkeado = false;
                        }
                        else
                        {
                            valor.Checkeado = null;
                        }
                    }
                    else
                    {
                        valor.Checkeado = null;
                    }

                    //Aqui deberia calcular la funcion ya que tiene que estar rellena la medicion
                    if (valor.esFuncion)
                    {
                        // The formula is read as: character 0 is "=", character 1 is skipped, and
                        // the rest is split on "#". In each segment, the first character is a
                        // single-digit orden of another row and the second character is the
                        // operator applied to the next segment. For example, a remainder of
                        // "1-#2*#3" with measurements 10, 4 and 2 is evaluated strictly left to
                        // right as (10−4)*2 = 12, with no operator precedence.
                        if (valor.funcion[0] == '=')
                        {
                            try
                            {
                                //TENEMOS ESA VALOR Y SE LO TENEMOS QUE AÑADIR A LA LISTA DE FUNCION (PARTE = FUNCION SI ES W ENTONCES METE LA COTA Y LA OPERACION)
                                double resultado = 0;
                                string[] data1 = valor.funcion.Substring(2).Split('#');
                                for (Int32 n = 0; n < data1.Length; n++)
                                {
                                    if (n == 0)
                                    {
                                        string todo = data1[n];
                                        int cota1ABuscar = Int32.Parse(todo[0].ToString());

                                        // Añadimos este gridValor combinado a la lista de funcion (al diccionario correspondiente)
                                       try
                                        { 
                                            // The formula row is added to the list of the orden it
                                            // reads only if that key already exists. Keys are
                                            // created when a plain row is processed, so this
                                            // relies on that row having come earlier in the loop.
                                            // Contains keeps a formula that names the same orden
                                            // twice from being stored twice.
                                            if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                            {
                                                if (!dictValoresFuncion[cota1ABuscar].Contains(valor))
                                                {
                                                    dictValoresFuncion[cota1ABuscar].Add(valor);
                                                }
                                            }
                                       }catch (Exception e)
                                       {
                                            System.Console.WriteLine("Encontramos el fallo1" + e.Message);
                                       }
                                        // The referenced row is found by orden. Its measurement is
                                        // parsed after replacing "," with "." and using the
                                        // invariant culture, so "3,5" and "3.5" both give 3.5, and
                                        // an empty measurement counts as 0. A missing row or an
                                        // unparsable value throws and ends up in the outer catch.
                                        GridTerceroHistoricoModel cotaOperacion = lista.ToList().Find(p => p.orden == cota1ABuscar);
                                        //Antes de hacer el parse veo si la medicion es vacia o no
                                        if (!string.IsNullOrEmpty(cotaOperacion.medicionResponsable))
                                        {
                                            resultado = Double.Parse(cotaOperacion.medicionResponsable.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            resultado = 0;
                                        }
                                    }
                                    else
                                    {
                                        string todo = data1[n];
                                        // The operator comes from the previous segment's second
                                        // character. The current segment supplies only the next
                                        // operand, and the last segment's operator character is
                                        // never read.
                                        char operacion = data1[n - 1][1];
                                        int cota1ABuscar = Int32.Parse(todo[0].ToString());

                                        // Añadimos este gridValor combinado a la lista de funcion (al diccionario correspondiente)
                                       try
                                       {
                                            if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                            {
                                                if (!dictValoresFuncion[cota1ABuscar].Contains(valor))
                                                {
                                                    dictValoresFuncion[cota1ABuscar].Add(valor);
                                                }
                                            }
                                        }catch (Exception e)
                                        {
                                            System.Console.WriteLine("Encontramos el fallo2" + e.Message);
                                        }
                                        GridTerceroHistoricoModel cotaOperacion = lista.ToList().Find(p => p.orden == cota1ABuscar);
                                        // Any operator character other than - + * / matches no
                                        // case, so that operand is skipped and the running result
                                        // is unchanged.
                                        switch (operacion)
                                        {
                                            case '-':
                                                if (!string.IsNullOrEmpty(cotaOperacion.medicionResponsable))
                                                {
                                                    resultado = resultado - Double.Parse(cotaOperacion.medicionResponsable.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    resultado = resultado - Double.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                break;
                                            case '+':
                                                if (!string.IsNullOrEmpty(cotaOperacion.medicionResponsable))
                                                {
                                                    resultado = resultado + Double.Parse(cotaOperacion.medicionResponsable.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    resultado = resultado + Double.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                break;
                                            case '*':
                                                if (!string.IsNullOrEmpty(cotaOperacion.medicionResponsable))
                                                {
                                                    resultado = resultado * Double.Parse(cotaOperacion.medicionResponsable.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    resultado = resultado * Double.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                break;
                                            case '/':
                                                if (!string.IsNullOrEmpty(cotaOperacion.medicionResponsable))
                                                {
                                                    resultado = resultado / Double.Parse(cotaOperacion.medicionResponsable.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    resultado = resultado / Double.Parse("0.0", System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                break;
                                        }
                                    }
                                }

                                // The double is formatted with the current culture, then any comma
                                // is turned into a dot, so the stored measurement uses the same
                                // dot form the parser above accepts.
                                valor.medicionResponsable = resultado.ToString().Replace(',', '.');
                            }
                            catch (Exception e)
                            {
                                // Any failure while evaluating a formula, such as a segment too
                                // short to hold an operator, a non-digit orden, a missing
                                // referenced row or a bad number, clears the computed measurement
                                // instead of stopping the load.
                                valor.medicionResponsable = null;
                            }

                        }
                        else
                        {
                            // A formula row whose formula does not start with "=" gets no computed
                            // value.
                            valor.medicionResponsable = null;
                        }

                    }
                    else //Simplemente metemos en el diccionario el gridvalor
                    {
                      try
                      {
                            //Añadimos al diccionario el valor solo si no estaba ya guardado de antes (caso de que sea una funcion el que encuentra primero al diccionario)
                            if (!dictValoresFuncion.ContainsKey(valor.orden))
                            {
                                // Each plain row creates an empty list under its own orden;
                                // formula rows later add themselves to it. The ContainsKey check
                                // also keeps a repeated orden from making Add throw.
                                dictValoresFuncion.Add(valor.orden, new List<GridTerceroHistoricoModel>());
                            }
                      }
                      catch (Exception e)
                      {
                            System.Console.WriteLine("Encontramos el fallo3" + e.Message);
                      }
                    }

                    try
                    {
                        // idUtillajeNSerie is used as a position in this row's serial list, not as
                        // an id. An out-of-range index, including any index into an empty list,
                        // throws and is swallowed, leaving the selection unset.
                        valor.NSerieUtillajeSeleccionado = valor.listaSerieUtillajes[valor.idUtillajeNSerie];
                    }
                    catch (Exception e) { }
                }
                // A new DataCotas is built because lista now refers to the deserialized
                // collection, not the empty one held by the initial data object.
                data = new DataCotas(lista, dictValoresFuncion);
                return data;
            }
            return data;
        }

        /// <summary>
        /// Sends a GET with the comma-joined tool ids as the last path segment, using
        /// GlobalObject.client directly instead of the Bypass helpers the other calls use. Returns
        /// the deserialized serial numbers, or an empty collection on a non-success status.
        /// </summary>
        public async Task<ObservableCollection<numSerieUtillaje>> getdatosSerieUtillaje(String listaUtillajesTodos)
        {
            ObservableCollection<numSerieUtillaje> listaNumSerie = new ObservableCollection<numSerieUtillaje>();

            var uri = GlobalObject.UserData.mainPath + "XamarinApp/getdatosSerieUtillaje/" + listaUtillajesTodos;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
            HttpResponseMessage response = await GlobalObject.client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var responseString = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                var newSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore, };
                listaNumSerie = JsonConvert.DeserializeObject<ObservableCollection<numSerieUtillaje>>(responseString, newSettings);
                return listaNumSerie;
            }
            return listaNumSerie;
        }

        /// <summary>
        /// Returns the raw response body for the requested image name appended to the route,
        /// without any JSON processing. A non-success status gives "".
        /// </summary>
        public async Task<string> solicitarImagenHistoricoCalidad(string imagen)
        {
            var uri = GlobalObject.UserData.mainPath + "XamarinApp/Get_ImagenesHistoricoValoresCalidad/" + imagen;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
            HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            return "";

        }
        /// <summary>
        /// Uploads the picked photo as multipart form data under the field "file", with the device
        /// path as the file name; both are wrapped in quotes. Returns the URL from the ApiResponse
        /// when its error flag is false, and "" for an error flag or a non-success status.
        /// </summary>
        public async Task<string> uploadImage(MediaFile _mediaFile)
        {
            string url = "";
            var request = new MultipartFormDataContent();
            // The StreamContent wraps the MediaFile's stream, which is read when the request is
            // sent.
            request.Add(new StreamContent(_mediaFile.GetStream()), "\"file\"", $"\"{_mediaFile.Path}\"");

            var uri = GlobalObject.UserData.mainPath + "XamarinApp/uploadImages";

            var response = await GlobalObject.BypassPostAsync(uri, request);
            if (response.IsSuccessStatusCode)
            {
                // Parseamos la respueta
                ApiResponse apiResponse = JsonConvert.DeserializeObject<ApiResponse>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                if (!apiResponse.error)
                {
                    url = apiResponse.url;
                    return url;
                }
                return "";
            }
            return "";
        }

        /// <summary>
        /// Saves edited dimension values. The list is serialized to a JSON string, and that string
        /// is embedded in a SetValoresCalidadRequest with false and -1, which is serialized again
        /// as the body. The response, after Webservices.getTempJson, must parse as an integer, or
        /// int.Parse throws. -1 means the HTTP call failed.
        /// </summary>
        public async Task<int> SetValoresCalidadHistorico(ObservableCollection<GridTerceroHistoricoModel> listaValoresAEnviar)
        {
            var uri = GlobalObject.UserData.mainPath + "XamarinApp/Set_ValoresCalidadHistorico";
            HttpContent content = new StringContent(JsonConvert.SerializeObject(new SetValoresCalidadRequest(JsonConvert.SerializeObject(listaValoresAEnviar), false,-1)));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                // Sacamos el resultado
                return int.Parse(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
            }
            return -1;
        }
        /// <summary>
        /// Same double-serialized request and integer reply as SetValoresCalidadHistorico, sent to
        /// the dimension-validation route; -1 on a non-success status.
        /// </summary>
        public async Task<int> ValidarValoresCalidadHistorico(ObservableCollection<GridTerceroHistoricoModel> listaValoresAEnviar)
        {
            var uri = GlobalObject.UserData.mainPath + "XamarinApp/Validar_ValoresCalidadHistorico";
            HttpContent content = new StringContent(JsonConvert.SerializeObject(new SetValoresCalidadRequest(JsonConvert.SerializeObject(listaValoresAEnviar), false, -1)));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                // Sacamos el resultado
                return int.Parse(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
            }
            return -1;
        }
        /// <summary>
        /// Sends piece-level validation models instead of dimension rows, with the same request
        /// wrapper and the same integer or -1 result.
        /// </summary>
        public async Task<int> ValidarValoresCalidadHistoricoPiezas(ObservableCollection<ModelValidacionPiezas> listaValoresAEnviar)
        {
            var uri = GlobalObject.UserData.mainPath + "XamarinApp/Validar_ValoresCalidadHistoricoPiezas";
            HttpContent content = new StringContent(JsonConvert.SerializeObject(new SetValoresCalidadRequest(JsonConvert.SerializeObject(listaValoresAEnviar), false, -1)));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                // Sacamos el resultado
                return int.Parse(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
            }
            return -1;
        }
        /// <summary>
        /// Same shape as the piece validation but posted to the parent-level validation route, so a
        /// whole parent row is validated at once.
        /// </summary>
        public async Task<int> ValidarValoresCalidadHistoricoPadre(ObservableCollection<ModelValidacionPiezas> listaValoresAEnviar)
        {
            var uri = GlobalObject.UserData.mainPath + "XamarinApp/Validar_ValoresCalidadHistoricoPadre";
            HttpContent content = new StringContent(JsonConvert.SerializeObject(new SetValoresCalidadRequest(JsonConvert.SerializeObject(listaValoresAEnviar), false, -1)));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                // Sacamos el resultado
                return int.Parse(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
            }
            return -1;
        }
        /// <summary>
        /// Unlike the Set/Validar calls, the dataNuevaPieza object is serialized directly as the
        /// body, without the SetValoresCalidadRequest wrapper. The reply is parsed with the
        /// null-tolerant settings into valoresRecibidos; a non-success status returns an empty
        /// collection.
        /// </summary>
        public async Task<ObservableCollection<valoresRecibidos>> SetValoresAuditoriaHistorico(dataNuevaPieza datos)
        {
            var uri = GlobalObject.UserData.mainPath + "XamarinApp/SetValoresAuditoriaHistorico";
            HttpContent content = new StringContent(JsonConvert.SerializeObject(datos));

            ObservableCollection<valoresRecibidos> datosRecibidos = new ObservableCollection<valoresRecibidos>();
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                // Sacamos el resultado
                var responseString = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                var newSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore, };
                datosRecibidos = JsonConvert.DeserializeObject<ObservableCollection<valoresRecibidos>>(responseString, newSettings);
            }
            return datosRecibidos;
            
        }

        /// <summary>
        /// Returns true only when the last character of palabra1 and the first character of
        /// palabra2 are both something other than a space, "_", "-" or a digit 0–9, meaning the
        /// split cut through a word and needs a hyphen. "ABCDE" and "FG" give true; "ABC1" and "X"
        /// give false, as do "ABC" and " X". Both strings must be non-empty, since their end
        /// characters are indexed directly.
        /// </summary>
        public bool PonerleGuionPalabraDosLineas(string palabra1, string palabra2)
        {
            if (palabra1[palabra1.Length - 1] != ' ' && palabra1[palabra1.Length - 1] != '_' && palabra1[palabra1.Length - 1] != '-' && palabra1[palabra1.Length - 1] != '0' && palabra1[palabra1.Length - 1] != '1' && palabra1[palabra1.Length - 1] != '2' && palabra1[palabra1.Length - 1] != '3' && palabra1[palabra1.Length - 1] != '4' && palabra1[palabra1.Length - 1] != '5' && palabra1[palabra1.Length - 1] != '6' && palabra1[palabra1.Length - 1] != '7' && palabra1[palabra1.Length - 1] != '8' && palabra1[palabra1.Length - 1] != '9' && palabra2[0] != ' ' && palabra2[0] != '_' && palabra2[0] != '-' && palabra2[0] != '0' && palabra2[0] != '1' && palabra2[0] != '2' && palabra2[0] != '3' && palabra2[0] != '4' && palabra2[0] != '5' && palabra2[0] != '6' && palabra2[0] != '7' && palabra2[0] != '8' && palabra2[0] != '9')
            {
                return true;
            }
            return false;
        }
    }
}
