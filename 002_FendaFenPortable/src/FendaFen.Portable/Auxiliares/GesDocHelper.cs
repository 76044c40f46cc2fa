/*
 * Connects to a document store over SMB with a server, user and password taken from application
 * properties, lists a folder's entries as GestionDocumentalItem rows, and copies a file into local
 * app storage to open it with the device's default app. obternerNodo turns a user path into a
 * Node, and GetDirectoryFIles and DowndLoadAndExecute work on such nodes. Listing and download
 * errors are shown to the user as an alert instead of being thrown.
 */
using EzSmb;
using Newtonsoft.Json;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using FendaFen.Portable.Models.GestionDocumental;
using System;
using System.Threading.Tasks;

namespace FendaFen.Portable.Auxiliares {
    public class GesDocHelper {
        /// <summary>
        /// Read once, when the helper is constructed; a missing key makes the constructor throw, so
        /// all three properties must be set before an instance is created.
        /// </summary>
        readonly string serv = (string)Xamarin.Forms.Application.Current.Properties["ServSmb_GestorDocumental"];
        readonly string user = (string)Xamarin.Forms.Application.Current.Properties["UserSmb_GestorDocumental"];
        readonly string pass = (string)Xamarin.Forms.Application.Current.Properties["PassSmb_GestorDocumental"];
        public async Task<Node> obternerNodo(string path) {
            // A path whose first backslash segment is exactly the server is used as it is. Any
            // other path gets backslashes, loses trailing ones, and gets the server in front
            // unless it already contains it: with server S, "docs/a/" becomes "S\docs\a".
            if (path.Split('\\')[0].Equals(serv)) {
                return await Node.GetNode(path, user, pass, false);
            } else {
                string path1 = path.Replace('/', '\\').TrimEnd('\\');
                if (!path.Contains(serv.Replace("/", "\\"))) {
                    path1 = serv + "\\" + path.Replace('/', '\\').TrimEnd('\\');

                }
                return await Node.GetNode(path1, user, pass, false);
            }
        }
        public async Task<List<GestionDocumentalItem>> GetDirectoryFIles(Node carpeta) {

            List<GestionDocumentalItem> listaFicheros = new List<GestionDocumentalItem>();
            try {
                IReadOnlyList<Node> ficherosCarpeta = await carpeta.GetList("*", null);
                foreach (Node fic in ficherosCarpeta) {
                    var gestionDocumentalItem_Temp = new GestionDocumentalItem();
                    gestionDocumentalItem_Temp.nombre = fic.Name;
                    gestionDocumentalItem_Temp.ficheroURL = fic.FullPath;
                    gestionDocumentalItem_Temp.fichero = fic.FullPath;
                    gestionDocumentalItem_Temp.fecha = fic.Created.ToString();
                    gestionDocumentalItem_Temp.isDir = fic.Type == NodeType.Folder;

                    listaFicheros.Add(gestionDocumentalItem_Temp);
                }
                return listaFicheros;
            } catch (Exception e) {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("ERROR", e.Message, "OK");
                return listaFicheros;

            }




        }
        /// <summary>
        /// async void: callers cannot await it, and every exception is reported through the alert
        /// below. The whole file is held in memory before it is written.
        /// </summary>
        public async void DowndLoadAndExecute(Node archivo, string fichero) {
            try {
                string exportfile = rutaDentroDe(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), fichero);
                var streamFile = archivo.GetReaderStream();
                byte[] results = ReadFully(streamFile);
                File.WriteAllBytes(exportfile, results);
                await Launcher.OpenAsync(new OpenFileRequest() {
                    File = new ReadOnlyFile(exportfile)
                });
            } catch (Exception e) {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("ERROR", e.Message, "OK");
            }


        }
        /// <summary>
        /// Resolves nombre against carpetaBase and throws unless the result lies inside it: with
        /// base /data/app, "x.pdf" gives /data/app/x.pdf, while "../x" resolves to /data/x and
        /// throws. An empty base means the current directory.
        /// </summary>
        private static string rutaDentroDe(string carpetaBase, string nombre) {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(carpetaBase) ? "." : carpetaBase);
            string full = Path.GetFullPath(Path.Combine(baseFull, nombre));
            string prefijo = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            if (!full.StartsWith(prefijo, StringComparison.Ordinal)) {
                throw new UnauthorizedAccessException("Nombre de fichero no válido: " + nombre);
            }
            return full;
        }
        /// <summary>
        /// Read all the content of a input Stream and returns it as a byte[].
        /// </summary>
        public byte[] ReadFully(Stream input) {
            // Copies in 16 KB chunks until Read returns 0, so the stream's length need not be
            // known.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream()) {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
