/*
 * Reads induction furnace data from the web service: one furnace by id, and the recipe cycles of a
 * furnace for a given induction machine type. Each method opens its own HttpClient and reuses the
 * Authorization header of GlobalObject.client. It then runs a GET and deserializes the body after
 * passing it through Auxiliares.Webservices.getTempJsonWithNulls. Both methods catch every
 * exception, so a failure comes back as an empty object or null rather than as a thrown error.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.HornosInduccionModel;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;


namespace FendaFen.Portable.Services.MaquinasService
{
    public class HornosInduccionService
    {

        public async Task<HornoInduccion> getHornoInduccionById(int id)
        {
            // Starts as an empty HornoInduccion, which is what callers get on a failed status or
            // an exception instead of null.
            HornoInduccion hornoInduccion = new HornoInduccion();
            try
            {
                string urlWService = GlobalObject.UserData.mainPath + "XamarinHornosInduccion/GetHornoInduccionById/" + id;


                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;



                    var response = await client.GetAsync(urlWService);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Auxiliares.Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        // The service answers with an array and only its first element is used. An
                        // empty or null array throws here, is caught below, and the empty object
                        // is returned instead.
                        hornoInduccion = JsonConvert.DeserializeObject<HornoInduccion[]>(resultTask)[0];

                        return hornoInduccion;
                    }


                    else
                    {
                        return hornoInduccion;
                    }

                }

            }
            catch (Exception)
            {
                return hornoInduccion;
            }
        }

        public async Task<CiclosRecetas[]> getListaRecetasById(int id, int tipoMaquinaInduccion)
        {
            try
            {
                // Both values go into the path: id 7 and type 2 give .../GetListaRecetasById/7/2.
                string urlWService = GlobalObject.UserData.mainPath + "XamarinHornosInduccion/GetListaRecetasById/" + id + "/" + tipoMaquinaInduccion;


                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                    GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var response = await client.GetAsync(urlWService);

                    if (response.IsSuccessStatusCode)
                    {
                        string resultTask = Auxiliares.Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                        return JsonConvert.DeserializeObject<CiclosRecetas[]>(resultTask);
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
