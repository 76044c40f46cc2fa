/*
 * Loads observation types for a machine from one of three endpoints chosen by mode, and posts a
 * justified stop. Results come back as an ObservableCollection ready for binding. If mode 1
 * returns nothing, the lookup falls back to mode 2 with id -1. Exceptions in either method show an
 * error alert instead of propagating, and the stop method reports success when the server's
 * integer code is above -1.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.PerdidasModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FendaFen.Portable.Services
{
    public class AsignarParadaJustificadaService
    {
        /// <summary>
        /// Field initializers run once per instance, so the URLs use whatever mainPath held when
        /// the service was constructed; a later change to mainPath is not picked up by an existing
        /// instance.
        /// </summary>
        readonly string[] urls = {
            GlobalObject.UserData.mainPath + "Perdidas/Get_GruposTiposObservacionesPorMaquina",
            GlobalObject.UserData.mainPath + "Perdidas/Get_GruposPadresTiposObservacionesPorMaquina",
            GlobalObject.UserData.mainPath + "Perdidas/Get_TiposObservacionesPorMaquina_v2"
        };
        public async Task<System.Collections.ObjectModel.ObservableCollection<ItemObservacionesTipo>> obtenerObservaciones(int id, int modo)
        {
            var observaciones = new System.Collections.ObjectModel.ObservableCollection<ItemObservacionesTipo>();
            try
            {
                // modo indexes urls directly: 0, 1 or 2. Any other value throws
                // IndexOutOfRangeException, which the catch below turns into an alert and an empty
                // collection.
                string url = urls[modo];
                var content = new StringContent(JsonConvert.SerializeObject(new PerdidasPorMaquinaRequest(id)));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await GlobalObject.BypassPostAsync(url, content);
                if (!response.IsSuccessStatusCode) { 
                    return observaciones;
                }
                var responseObservaciones = JsonConvert.DeserializeObject<listaObservacionesTipo>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                // If data deserializes as null, the Count check throws and the catch returns the
                // null just assigned here rather than the empty collection.
                observaciones = responseObservaciones.data;
                // Fallback: an empty reply in mode 1 retries in mode 2 with id -1. The recursion
                // ends after one step because mode 2 never recurses.
                if (responseObservaciones.data.Count == 0 && modo == 1)
                {
                    return await obtenerObservaciones(-1, 2);
                }
                return observaciones;
            }
            catch (Exception)
            {
                // The alert is not awaited, so the empty collection returns immediately.
                _ = Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorSinDefinir, LangFile.Aceptar);
                return observaciones;
            }
        }
        public async Task<bool> crearParadaJustificada(ParadaJustificadaRequest request)
        {
            try
            {
                string url = GlobalObject.UserData.mainPath + "XamarinApp/asignar_parada_justificada";
                var content = new StringContent(JsonConvert.SerializeObject(request));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await GlobalObject.BypassPostAsync(url, content);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                // Same contract as the OF assignment: a bare integer reply where any value above
                // -1 means success.
                int resCode = JsonConvert.DeserializeObject<int>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                return resCode > -1;
            }
            catch (Exception)
            {
                // This uses a stop-specific error text, unlike the generic message in
                // obtenerObservaciones.
                _ = Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorParadaJustificada, LangFile.Aceptar);
                return false;
            }
        }
    }
}
