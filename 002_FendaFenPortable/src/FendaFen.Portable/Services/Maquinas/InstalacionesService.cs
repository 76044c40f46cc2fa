/*
 * Loads installations from the web service: one installation by id, every installation, and the
 * modules of one installation. All three methods build a URL under GlobalObject.UserData.mainPath
 * and open a new HttpClient carrying the Authorization header of GlobalObject.client. Each then
 * sends a GET, passes the body through Auxiliares.Webservices.getTempJsonWithNulls and
 * deserializes it. On a failed status or an exception, the single-item call falls back to an empty
 * Instalacion and the list calls return null.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FendaFen.Portable.Services.MaquinasService
{
    public class InstalacionesService
    {
        public async Task<Instalacion> getInstalacionById(int id, bool tieneHistoricoProcesos = false)
        {
            // Returned unchanged when the status is not a success or anything throws, so callers
            // get a blank Instalacion instead of null.
            Instalacion instalacion = new Instalacion();
            try
            {
                // The bool is appended in its ToString form, so the path ends in /True or /False:
                // id 5 with the default gives .../GetInstalacionById/5/False.
                string urlWService = GlobalObject.UserData.mainPath + "XamarinInstalaciones/GetInstalacionById/" + id + "/" + tieneHistoricoProcesos;


                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;



                    var response = await client.GetAsync(urlWService);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Auxiliares.Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        // Only the first element of the returned array is kept; an empty array
                        // throws, and the catch returns the blank Instalacion.
                        instalacion = JsonConvert.DeserializeObject<Instalacion[]>(resultTask)[0];

                        return instalacion;
                    }
                    else
                    {
                        return instalacion;
                    }

                }

            }
            catch (Exception)
            {
                return instalacion;
            }
        }

        public async Task<Instalacion[]> getInstalacionesAll()
        {
            try
            {
                string urlWService = GlobalObject.UserData.mainPath + "XamarinInstalaciones/GetInstalacionesAll/";


                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;



                    var response = await client.GetAsync(urlWService);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Auxiliares.Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        return JsonConvert.DeserializeObject<Instalacion[]>(resultTask);                        
                    }
                    else
                    {
                        // Null here, not an empty array, so callers must check for null before
                        // iterating.
                        return null;
                    }

                }

            }
            catch (Exception)
            {
                return null;
            }
        }


        public async Task<InstalacionModulo[]> GetInstalacionesModulos(int id, bool tieneHistoricoProcesos = false)
        {
            try
            {
                // Uses the same id and /True or /False suffix as getInstalacionById, sent to the
                // modules endpoint.
                string urlWService = GlobalObject.UserData.mainPath + "XamarinInstalaciones/GetInstalacionesModulos/" + id + "/" + tieneHistoricoProcesos;


                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;



                    var response = await client.GetAsync(urlWService);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Auxiliares.Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        return JsonConvert.DeserializeObject<InstalacionModulo[]>(resultTask);
                    }
                    else
                    {
                        return null;
                    }

                }

            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
