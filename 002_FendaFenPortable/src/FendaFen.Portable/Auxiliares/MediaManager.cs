using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace FendaFen.Portable.Auxiliares
{
    // Ficheros de texto de la aplicación (registro de errores) y su envío por correo al soporte
    public static class MediaManager
    {
        // Dirección de correo del soporte de la aplicación
        public static string EmailAppSettingsxamarin = "";

        public static Actividad LastActivitypublic = new Actividad();

        /// <summary>
        /// The "FendaFen" folder is created on every call so callers can write at once.
        /// CreateDirectory does nothing when the folder exists.
        /// </summary>
        public static string RutaFichero(string nombreFichero)
        {
            string carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FendaFen");
            Directory.CreateDirectory(carpeta);
            return Path.Combine(carpeta, nombreFichero);
        }

        /// <summary>
        /// With anadir false the file is replaced. Either way, one newline is added after the text.
        /// </summary>
        public static void EscribirTextoEnFichero(string nombreFichero, string texto, bool anadir)
        {
            if (anadir)
                File.AppendAllText(RutaFichero(nombreFichero), texto + Environment.NewLine);
            else
                File.WriteAllText(RutaFichero(nombreFichero), texto + Environment.NewLine);
        }

        // La actividad de la aplicación, que abre el correo del dispositivo
        public class Actividad
        {
            /// <summary>
            /// Only opens a mailto link. The file is not attached; its path goes at the end of the
            /// body. Recipients are joined with commas without escaping.
            /// </summary>
            public Task SendEmailWithFileAttachedAsync(string cuerpo, string[] destinatarios, string asunto, string nombreFichero)
            {
                return Launcher.OpenAsync(new Uri("mailto:" + string.Join(",", destinatarios) + "?subject=" + Uri.EscapeDataString(asunto)
                    + "&body=" + Uri.EscapeDataString(cuerpo + "\n" + RutaFichero(nombreFichero))));
            }
        }
    }
}
