/*
 * Wraps the server calls for machine operations: checking for open operations, reading previous
 * and active operations, suggested piece counts, time distributions, counters and serial numbers,
 * and sending quantity and state updates. Most methods build a URL from
 * GlobalObject.UserData.mainPath plus path segments, open a short-lived HttpClient carrying the
 * Authorization header copied from GlobalObject.client, and send a GET or a JSON POST. Two methods
 * go through GlobalObject.BypassPostAsync instead. Response text passes through
 * Webservices.getTempJson or getTempJsonWithNulls before Newtonsoft deserializes it. Failures are
 * mostly swallowed and turned into a fallback value (null, -1, an empty collection or a fresh
 * object), while a few POST methods retry once access is refreshed or show an alert.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOF_nSerieModel;
using FendaFen.Portable.Models.DistribucionTiempos;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.MaquinaModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable.Services.MaquinasService
{
    /// <summary>
    /// Holds no state of its own; every call reads GlobalObject.UserData and GlobalObject.client at
    /// the moment it runs, so these must be populated before any method is used.
    /// </summary>
    public class OperacionesService
    {
        /// <summary>
        /// Posts the operator number and the machine id string, and returns the parsed list, or
        /// null on a non-success status or a parse failure. The request itself sits outside any
        /// try, so network exceptions from PostAsync reach the caller.
        /// </summary>
        public async Task<ObservableCollection<OperacionesAbiertas>> TieneOperacionesAbiertas(string idsMaquina)
        {
            // The route is appended with no separator, so mainPath has to end with the slash.
            var s_Url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/TieneOperacionesAbiertas";

            // The request body reuses the response model; only the two assigned fields carry
            // meaning, and the rest serialize with their defaults.
            OperacionesAbiertas Maquina = new OperacionesAbiertas();
            Maquina.numOperario = GlobalObject.UserData.numOperario;
            Maquina.idsMaquina = idsMaquina;

            string jsonContent = JsonConvert.SerializeObject(Maquina);
            StringContent content = new StringContent(jsonContent);
            // StringContent defaults to text/plain, so the media type is overridden for the server
            // to read the body as JSON.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // Each call creates its own client and disposes it when the using block ends.
            using (var httpClient = new HttpClient())
            {
                // The header is read from the shared client at this point, so the recursive retry
                // below picks up whatever token RefreshAccess stored.
                httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                var response = await httpClient.PostAsync(s_Url, content);
                // The check compares the reason text, not the status code. When refresh succeeds,
                // the whole method runs again from the start, rebuilding the request with the new
                // header. When refresh returns false, control falls through to the status check
                // and the method returns null.
                if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    //Todo correcto, ahora llamamos de nuevo al mismo método para realizar la petición
                    return await TieneOperacionesAbiertas(idsMaquina);
                }
                // Callers must treat null as a failed call; an empty list means the server
                // answered with no rows.
                if (!response.IsSuccessStatusCode)
                    return null;

                // The text is rewritten over its whole length before parsing: every backslash is
                // removed, ]" becomes ] and "[ becomes [, and each null becomes -1. This turns an
                // array sent as a quoted string into a real array. For example,
                // "x":"[{\"k\":null}]" becomes "x":[{"k":-1}]. The replacements also hit string
                // values that contain these characters.
                try
                {
                    //Se recibe una lista asi que diferente modelo
                    return JsonConvert.DeserializeObject<ObservableCollection<OperacionesAbiertas>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()).Replace(@"\", "").Replace("]\"", "]").Replace("\"[", "[").Replace("null", "-1"));

                }
                catch (Exception ex)
                {
                    // The alert is posted to the UI thread because this code may be running
                    // elsewhere; it is not awaited, so null is returned before the user closes it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error [TieneOperacionesAbiertas]: ", ex.Message, "Aceptar");
                    }
                   );
                    return null;
                }
            }
        }

        /// <summary>
        /// Fetches the operations before a given order in a manufacturing order and returns null on
        /// a non-success status or any exception. numeroOF is concatenated as-is, so it must not
        /// contain characters that change the path.
        /// </summary>
        public async Task<ObservableCollection<Models.MaquinaModels.Operaciones>> Get_Operaciones_Anterior(string numeroOF, int ordenOperacion)
        {
            // This GET has no Unauthorized retry; a 401 is just a non-success and yields null.
            try
            {
                var s_UrlGetOperaciones = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_Operaciones_Anterior/" + numeroOF + "/" + ordenOperacion;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(s_UrlGetOperaciones);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    // Uses the getTempJsonWithNulls variant with no string rewriting, unlike the
                    // open-operations call.
                    var maquina = JsonConvert.DeserializeObject<ObservableCollection<Models.MaquinaModels.Operaciones>>(Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync()));
                    return maquina;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the server's suggested piece count, or -1 on a non-success status, an exception,
        /// or a body that is not an integer. A -1 sent by the server cannot be told apart from a
        /// failure.
        /// </summary>
        public async Task<int> Get_PiezasSugeridas(int idMaquina, int idOperacion, int idHistorico_operaciones, bool endiferido)
        {
            int piezasSugeridas = -1;
            try
            {
                // The flag is turned into 0 or 1 because concatenating a bool would put True or
                // False in the path. For example, 5, 12, 300, true gives
                // .../Get_PiezasSugeridas/5/12/300/1.
                int Endiferido = 0;
                if (endiferido == true)
                {
                    Endiferido = 1;
                }

                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_PiezasSugeridas/" + idMaquina + "/" + idOperacion + "/" + idHistorico_operaciones + "/" + Endiferido;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return piezasSugeridas;
                    }
                    var content = Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync());
                    // The cleaned body must be a bare JSON number such as 42; anything else throws
                    // and the catch returns -1.
                    piezasSugeridas = JsonConvert.DeserializeObject<int>(content);
                    return piezasSugeridas;
                }
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Asks the server to close the operations before the given order on a route. Success,
        /// failure and exceptions all end the same way, so the caller gets no signal of the
        /// outcome.
        /// </summary>
        public async Task TerminarOperacionesAnteriores(int idRuta, int ordenOperacion)
        {
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/TerminarOperacionesAnteriores/" + idRuta + "/" + ordenOperacion;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return;
                    }
                    return;
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts from an empty collection so that failures return an empty list rather than null.
        /// If the body is the JSON literal null, the deserialized value, and so the result, is
        /// null.
        /// </summary>
        public async Task<ObservableCollection<DistribucionTiemposModel>> Get_DistribucionPreparacion(int idMaquina)
        {
            ObservableCollection<DistribucionTiemposModel> distribucion = new ObservableCollection<DistribucionTiemposModel>();
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_DistribucionPreparacion/" + idMaquina;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return distribucion;
                    }
                    var content = Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync());
                    distribucion = JsonConvert.DeserializeObject<ObservableCollection<DistribucionTiemposModel>>(content);
                    return distribucion;
                }
            }
            catch (Exception ex)
            {
                return distribucion;
            }
        }

        /// <summary>
        /// Posts the whole distribution collection as a JSON array. There is no try here, so
        /// network exceptions reach the caller. After a successful access refresh, the method
        /// resends the same collection and returns. A non-success status shows the localized
        /// save-error alert, and a success does nothing further.
        /// </summary>
        public async Task Update_CantidadesDistribucionPreparacion(ObservableCollection<DistribucionTiemposModel> distribucion)
        {
            var s_Url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Update_CantidadesDistribucionPreparacion";

            string jsonContent = JsonConvert.SerializeObject(distribucion);
            StringContent content = new StringContent(jsonContent);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                var response = await httpClient.PostAsync(s_Url, content);
                if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    //Todo correcto, ahora llamamos de nuevo al mismo método para realizar la petición
                    await Update_CantidadesDistribucionPreparacion(distribucion);
                    return;
                }
                if (!response.IsSuccessStatusCode)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorGuardar, LangFile.Aceptar);
                    }
                   );
                    return;
                }
            }
        }

        /// <summary>
        /// Sends the manual operation id as a GET path segment. Non-success statuses and exceptions
        /// end silently.
        /// </summary>
        public async Task Update_CantidadesDistribucion_By_idOperacionManual(int idOperacionManual)
        {
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Update_CantidadesDistribucion_By_idOperacionManual/" + idOperacionManual;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return;
                    }
                    var content = Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync());
                    return;
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Posts to the multiple-operations controller and follows the same refresh-then-resend and
        /// save-error alert pattern as the distribution update. The request sits outside any try,
        /// so exceptions propagate.
        /// </summary>
        public async Task PartirPreparaciónMultiple(PartirPreparacionMultiple itemHP)
        {
            var url = GlobalObject.UserData.mainPath + "XamarinOperacionesMultiples/PartirPreparaciónMultiple";

            string jsonContent = JsonConvert.SerializeObject(itemHP);
            StringContent content = new StringContent(jsonContent);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                var response = await httpClient.PostAsync(url, content);
                if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    //Todo correcto, ahora llamamos de nuevo al mismo método para realizar la petición
                    await PartirPreparaciónMultiple(itemHP);
                    return;
                }
                if (!response.IsSuccessStatusCode)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorGuardar, LangFile.Aceptar);
                    }
                   );
                    return;
                }
            }
        }

        /// <summary>
        /// Both ids are strings that default to empty, and they are sent in the POST body as
        /// idsMaquinas and idsOperaciones. The retry passes the same two values through unchanged.
        /// Failures return the empty collection created first.
        /// </summary>
        public async Task<ObservableCollection<HistoricoContador>> Get_Info_Contador(string idMaquina = "", string idOperaciones = "")
        {
            ObservableCollection<HistoricoContador> infContador = new ObservableCollection<HistoricoContador>();
            try
            {
                var s_Url = GlobalObject.UserData.mainPath + "HistoricoMaquinasDatos/Get_Info_Contador";

                HistoricoContador maquinasHistorico = new HistoricoContador();
                maquinasHistorico.idsMaquinas = idMaquina;
                maquinasHistorico.idsOperaciones = idOperaciones;

                string jsonContent = JsonConvert.SerializeObject(maquinasHistorico);
                StringContent content = new StringContent(jsonContent);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var response = await httpClient.PostAsync(s_Url, content);
                    if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        //Todo correcto, ahora llamamos de nuevo al mismo método para realizar la petición
                        return await Get_Info_Contador(idMaquina, idOperaciones);
                    }
                    if (!response.IsSuccessStatusCode)
                        return infContador;

                    // The request body variable is reused to hold the cleaned response text.
                    jsonContent = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                    infContador = JsonConvert.DeserializeObject<ObservableCollection<HistoricoContador>>(jsonContent);

                    return infContador;
                }
            }
            catch (Exception ex)
            {
                return infContador;
            }
        }

        /// <summary>
        /// Returns the first row the server sends for the previous operation. The fallback depends
        /// on how the call fails. An empty array, or any exception, returns a fresh object with
        /// terminadoAnterior set to true. A non-success status returns a fresh object with that
        /// flag left at its default.
        /// </summary>
        public async Task<MaquinaData> Get_operacion_anterior(int idMaquina, int idOperacion)
        {
            MaquinaData maquinaOperacionAnterior = new MaquinaData();
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_operacion_anterior/" + idMaquina + "/" + idOperacion;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return maquinaOperacionAnterior;
                    }
                    var opAnterior = JsonConvert.DeserializeObject<MaquinaData[]>(Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync()));
                    // Only element 0 is kept; any further rows are dropped.
                    if (opAnterior.Length > 0)
                        maquinaOperacionAnterior = opAnterior[0];
                    else
                        maquinaOperacionAnterior.terminadoAnterior = true;

                    return maquinaOperacionAnterior;
                }
            }
            catch (Exception ex)
            {
                maquinaOperacionAnterior.terminadoAnterior = true;
                return maquinaOperacionAnterior;
            }
        }

        /// <summary>
        /// Sends the quantity and state list through GlobalObject.BypassPostAsync rather than a
        /// local client. The response is cleaned and then ignored, and errors only reach the
        /// console, so the caller cannot learn whether the update was applied.
        /// </summary>
        public async Task Update_CantidadesYEstadoOperacion(Update_CantidadesYEstadoOperacionLista Data)
        {
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Update_CantidadesYEstadoOperacion";

                string jsonContent = JsonConvert.SerializeObject(Data);
                StringContent content = new StringContent(jsonContent);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    var jsonContentResult = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR [Update_CantidadesYEstadoOperacion]: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the active multiple assignments for a machine, or an empty collection on a
        /// non-success status or an exception. A JSON null body yields null.
        /// </summary>
        public async Task<ObservableCollection<AsignacionMultiple>> Get_operaciones_activas(int idMaquina)	//de multiples
        {
            ObservableCollection<AsignacionMultiple> operacionesActivas = new ObservableCollection<AsignacionMultiple>();
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_operaciones_activas/" + idMaquina;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return operacionesActivas;
                    }
                    var content = Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync());
                    operacionesActivas = JsonConvert.DeserializeObject<ObservableCollection<AsignacionMultiple>>(content);
                    return operacionesActivas;
                }
            }
            catch (Exception ex)
            {
                return operacionesActivas;
            }
        }

        /// <summary>
        /// Has the same shape and fallbacks as the active-operations call, but targets the
        /// pending-operations route.
        /// </summary>
        public async Task<ObservableCollection<AsignacionMultiple>> Get_operaciones_pendientes(int idMaquina)	//de multiples
        {
            ObservableCollection<AsignacionMultiple> operacionesActivas = new ObservableCollection<AsignacionMultiple>();
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_operaciones_pendientes/" + idMaquina;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return operacionesActivas;
                    }
                    var content = Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync());
                    operacionesActivas = JsonConvert.DeserializeObject<ObservableCollection<AsignacionMultiple>>(content);
                    return operacionesActivas;
                }
            }
            catch (Exception ex)
            {
                return operacionesActivas;
            }
        }

        /// <summary>
        /// Fetches a list and returns its first element. An empty list throws on xz[0]; the
        /// exception is caught and the blank instance created at the top is returned. The same
        /// blank instance is returned on a non-success status.
        /// </summary>
        public async Task<Models.MaquinaModels.Operaciones> Get_Operacion_By_Id(int idOperacion)
        {
            Models.MaquinaModels.Operaciones operaciones = new Models.MaquinaModels.Operaciones();
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_Operacion_By_Id/" + idOperacion;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    // ConfigureAwait(false) lets the rest of this method continue off the captured
                    // context, so nothing after it may touch UI objects directly.
                    var responseUser = await httpClient.GetAsync(url).ConfigureAwait(false);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return operaciones;
                    }
                    var content = Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync());
                    var xz = JsonConvert.DeserializeObject<ObservableCollection<Models.MaquinaModels.Operaciones>>(content);
                    operaciones = xz[0];
                    return operaciones;
                }
            }
            catch (Exception ex)
            {
                return operaciones;
            }
        }

        /// <summary>
        /// Fetches the distribution rows for the machine's current multiple operations. A
        /// non-success status or an exception returns an empty collection.
        /// </summary>
        public async Task<ObservableCollection<DistribucionTiemposModel>> Get_Operaciones_Multiples_Actuales(int idMaquina)
        {
            ObservableCollection<DistribucionTiemposModel> operaciones = new ObservableCollection<DistribucionTiemposModel>();
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_Operaciones_Multiples_Actuales/" + idMaquina;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return operaciones;
                    }
                    var content = Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync());
                    operaciones = JsonConvert.DeserializeObject<ObservableCollection<DistribucionTiemposModel>>(content);
                    return operaciones;
                }
            }
            catch (Exception ex)
            {
                return operaciones;
            }
        }

        /// <summary>
        /// Posts an AsignarOF_nSerieModel that carries only the serial-number row id and the part
        /// id, through GlobalObject.BypassPostAsync. Failures return an empty collection.
        /// </summary>
        public async Task<ObservableCollection<AsignarOF_nSerieModel>> Get_NSeries_NoAcabadas(int idOFs_Partes_NumerosDeSerie, int idParte)
        {
            ObservableCollection<AsignarOF_nSerieModel> nSeries_NoAcabadas = new ObservableCollection<AsignarOF_nSerieModel>();
            try
            {
                var s_Url = GlobalObject.UserData.mainPath + "XamarinAsignarOF/Get_NSeries_NoAcabadas";
                using (var httpClient = new HttpClient())
                {
                    string toSend = JsonConvert.SerializeObject(new AsignarOF_nSerieModel { id = idOFs_Partes_NumerosDeSerie, idParte = idParte });
                    StringContent content1 = new StringContent(toSend);
                    content1.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    var response = await GlobalObject.BypassPostAsync(s_Url, content1);

                    if (!response.IsSuccessStatusCode)
                        return nSeries_NoAcabadas;

                    // The outgoing JSON variable is reused to hold the cleaned response text.
                    toSend = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                    nSeries_NoAcabadas = JsonConvert.DeserializeObject<ObservableCollection<AsignarOF_nSerieModel>>(toSend);
                    return nSeries_NoAcabadas;
                }
            }
            catch (Exception ex)
            {
                return nSeries_NoAcabadas;
            }
        }

        /// <summary>
        /// Reads the manual operation data for a machine as a collection. A non-success status or
        /// an exception returns an empty collection.
        /// </summary>
        public async Task<ObservableCollection<OperacionManual>> Get_Ultima_OperacionManual_ByIdMaquina(int idMaquina)
        {
            ObservableCollection<OperacionManual> operaciones = new ObservableCollection<OperacionManual>();
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/Get_Ultima_OperacionManual_ByIdMaquina/" + idMaquina;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var responseUser = await httpClient.GetAsync(url);//Con el await se vuelve al método anterior que engloba a todas las llamadas.

                    if (!responseUser.IsSuccessStatusCode)
                    {
                        return operaciones;
                    }
                    var content = Webservices.getTempJsonWithNulls(await responseUser.Content.ReadAsStringAsync());
                    operaciones = JsonConvert.DeserializeObject<ObservableCollection<OperacionManual>>(content);
                    return operaciones;
                }
            }
            catch (Exception ex)
            {
                return operaciones;
            }
        }

        /// <summary>
        /// Tells the server to continue with preparation on the machine. Returns 1 on a success
        /// status and -1 on a non-success status or an exception. The response body is never read.
        /// </summary>
        public async Task<int> UpdateContinuarConPreparacion(int idMaquina)
        {
            try
            {
                var s_Url = GlobalObject.UserData.mainPath + "XamarinGestionOperaciones/UpdateContinuarConPreparacion/" + idMaquina;

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var response = await httpClient.GetAsync(s_Url);

                    if (!response.IsSuccessStatusCode)
                        return -1;
                    return 1;
                }
            }
            catch (Exception ex)
            {
                return -1;
            }
        }
    }
}
