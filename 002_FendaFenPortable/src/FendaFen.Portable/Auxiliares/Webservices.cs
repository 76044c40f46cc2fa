using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace FendaFen.Portable.Auxiliares
{
    // Lectura de las respuestas del servidor.
    public static class Webservices
    {
        // El JSON de la respuesta, sin los campos a null (los modelos se quedan con su valor por defecto).
        public static string getTempJson(string respuesta)
        {
            return leer(respuesta, false);
        }

        // El JSON de la respuesta tal como llega, con sus null.
        public static string getTempJsonWithNulls(string respuesta)
        {
            return leer(respuesta, true);
        }

        // Si el servidor manda el JSON dentro de una cadena, se saca de ella.
        private static string leer(string respuesta, bool conNulls)
        {
            // Input that is not JSON comes back unchanged. A JSON string holding plain text comes
            // back as that text, unquoted.
            JToken json;
            try
            {
                json = JToken.Parse(respuesta);
                // Double-encoded JSON, such as "\"{\\\"a\\\":1}\"", is parsed again to give
                // {"a":1}.
                if (json.Type == JTokenType.String)
                {
                    string texto = (string)json;
                    string inicio = texto.TrimStart();
                    if (!inicio.StartsWith("{") && !inicio.StartsWith("["))
                        return texto;
                    json = JToken.Parse(texto);
                }
            }
            catch (JsonException)
            {
                return respuesta;
            }
            // Only properties are removed. Null array items and a top-level null stay.
            if (!conNulls && json is JContainer contenedor)
            {
                // ToList takes a copy first, because removing while walking Descendants would
                // break the enumeration.
                foreach (var campo in contenedor.Descendants().OfType<JProperty>().Where(p => p.Value.Type == JTokenType.Null).ToList())
                    campo.Remove();
            }
            // Output is compact, with no indentation.
            return json.ToString(Formatting.None);
        }
    }
}
