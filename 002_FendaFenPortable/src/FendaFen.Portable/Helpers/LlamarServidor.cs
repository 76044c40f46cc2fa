using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using FendaFen.Portable.Models;

namespace FendaFen.Portable.Helpers
{
    // Llamadas al servidor de la aplicación que devuelven el texto de la respuesta
    public class LlamarServidor
    {
        public async Task<string> EnviarPostAsync(string url)
        {
            HttpResponseMessage respuesta = await GlobalObject.BypassPostAsync(url, new StringContent(""));
            return await respuesta.Content.ReadAsStringAsync();
        }
    }

    public static class AppServicio
    {
        // Dirección del servidor al que está conectada la aplicación, sin la barra final
        public static string ObtenerServidor()
        {
            return GlobalObject.UserData.mainPath.TrimEnd('/');
        }
    }

    // Respuesta de la hora del servidor: la fecha de hoy (yyyy-MM-dd)
    public class SystemTime
    {
        public string response;
    }

    public static class CharlasHelper
    {
        // Fecha a 'dias' días de la fecha dada, en su mismo formato (yyyy-MM-dd); con "FECHA_HOY" la fecha dada es la de hoy
        public static string CalcularFecha(string fecha, string referencia, int dias)
        {
            DateTime dia = referencia == "FECHA_HOY" ? DateTime.ParseExact(fecha, "yyyy-MM-dd", CultureInfo.InvariantCulture) : DateTime.Today;
            return dia.AddDays(dias).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
