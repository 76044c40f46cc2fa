/*
 * Reads and updates palletizing data for a machine through the server's XamarinPaletizado
 * endpoints. The three GET methods return null on a failure status or any exception, not an empty
 * collection, so callers must check for null. The two POST methods send the model as JSON and let
 * any failure reach the caller as an exception. Responses go through
 * Webservices.getTempJsonWithNulls, which, going by its name, keeps JSON nulls, unlike the "-1"
 * replacement in MaquinasHomeService.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Paletizado;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Models.DistribucionTiempos;

namespace FendaFen.Portable.Services
{
    public class PaletizadoService
    {
        /// <summary>
        /// Both ids are URL path segments; machine 5 with system 2 requests
        /// ".../GetPaletizadoByMaquinaId/5/2".
        /// </summary>
        public async Task<ObservableCollection<PaletizadoModel>> GetPaletizadoByMaquinaId(int idMaquina, int idSistemaDePaletizado)
        {
            // Stays null unless a success response is deserialized, so null is also what callers
            // get on failure.
            ObservableCollection<PaletizadoModel> paletizadoPalets = null;
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinPaletizado/GetPaletizadoByMaquinaId/" + idMaquina + "/" + idSistemaDePaletizado;
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    // The GET methods here use a fresh HttpClient carrying the session's
                    // authorization header, while the POST methods use
                    // GlobalObject.BypassPostAsync.
                    var response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        //Leyendo la respuesta
                        var responseJson = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                        //Aplicando el JSON deserializado al objeto directamente(es menos eficiente que en dos pasos como se hace habitualmente)
                        paletizadoPalets = JsonConvert.DeserializeObject<ObservableCollection<PaletizadoModel>>(responseJson);
                        return paletizadoPalets;
                    }

                    return paletizadoPalets;
                }
            }
            catch (Exception)
            {
                return paletizadoPalets;
            }
        }

        /// <summary>
        /// Returns the palletizing entries still to be charged to the machine as multiple
        /// operations; null on any failure.
        /// </summary>
        public async Task<ObservableCollection<AsignacionMultiple>> GetPaletizadoParaImputarByMaquinaId(int idMaquina)
        {
            ObservableCollection<AsignacionMultiple> paletizadoPalets = null;
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinPaletizado/GetPaletizadoParaImputarByMaquinaId/" + idMaquina;
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        //Leyendo la respuesta
                        var responseJson = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                        //Aplicando el JSON deserializado al objeto directamente(es menos eficiente que en dos pasos como se hace habitualmente)
                        paletizadoPalets = JsonConvert.DeserializeObject<ObservableCollection<AsignacionMultiple>>(responseJson);
                        return paletizadoPalets;
                    }

                    return paletizadoPalets;
                }
            }
            catch (Exception)
            {
                return paletizadoPalets;
            }
        }

        /// <summary>
        /// Sends the whole collection in one POST; a non-success status becomes an
        /// HttpRequestException thrown by EnsureSuccessStatusCode.
        /// </summary>
        public async Task ActualizarPaletizado(ObservableCollection<PaletizadoModel> Data)
        {
            try
            {
                var acualizarPaletizado = GlobalObject.UserData.mainPath + "XamarinPaletizado/ActualizarPaletizado";
                var stringContentRequest = new StringContent(JsonConvert.SerializeObject(Data));
                stringContentRequest.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await GlobalObject.BypassPostAsync(acualizarPaletizado, stringContentRequest);
                response.EnsureSuccessStatusCode();

                // Always true at this point, since EnsureSuccessStatusCode has already thrown on
                // failure; the body is read and its processed result discarded.
                if (response.IsSuccessStatusCode)
                {
                    //Leyendo la respuesta
                    Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the caller sees the original exception and stack trace.
                throw;
            }
        }

        /// <summary>
        /// Returns the time distribution used to prepare palletizing for the machine; null on any
        /// failure.
        /// </summary>
        public async Task<ObservableCollection<DistribucionTiemposModel>> GetPaletizadoParaPreparacionByMaquinaId(int idMaquina)
        {
            ObservableCollection<DistribucionTiemposModel> paletizadoPalets = null;
            try
            {
                var url = GlobalObject.UserData.mainPath + "XamarinPaletizado/GetPaletizadoParaPreparacionByMaquinaId/" + idMaquina;
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                    var response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        //Leyendo la respuesta
                        var responseJson = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                        //Aplicando el JSON deserializado al objeto directamente(es menos eficiente que en dos pasos como se hace habitualmente)
                        paletizadoPalets = JsonConvert.DeserializeObject<ObservableCollection<DistribucionTiemposModel>>(responseJson);
                        return paletizadoPalets;
                    }

                    return paletizadoPalets;

                }
            }
            catch (Exception)
            {
                return paletizadoPalets;
            }
        }

        /// <summary>
        /// Posts a single model to start palletizing; like ActualizarPaletizado, it returns nothing
        /// and throws on any failure.
        /// </summary>
        public async Task IniciarPaletizado(PaletizadoModel Data)
        {
            try
            {
                var acualizarPaletizado = GlobalObject.UserData.mainPath + "XamarinPaletizado/IniciarPaletizado";
                var stringContentRequest = new StringContent(JsonConvert.SerializeObject(Data));
                stringContentRequest.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await GlobalObject.BypassPostAsync(acualizarPaletizado, stringContentRequest);
                response.EnsureSuccessStatusCode();

                if (response.IsSuccessStatusCode)
                {
                    //Leyendo la respuesta
                    Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                }
            }
            catch (Exception)
            {
                throw;
            }
        }


    }
}
