/*
 * Fetches maintenance documents and machine manuals from the application's web API, and writes
 * base64 content to a local file that the device then opens. Both fetch methods handle errors the
 * same way: connection failures, timeouts and other exceptions each show a localized alert. Any
 * failure or unsuccessful status returns an empty string. The constructor's name is both the
 * document obtenerMantenimiento asks for and the file name DowndLoadAndExecutePDF writes.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares {
    public class PDF {
        private string pdfName;

		public PDF(string pdfName) {
            // Null becomes an empty name, so the URL and file-path code below never gets null.
            this.pdfName = pdfName ?? "";
		}

        public async Task<string> obtenerMantenimiento() {
            
            var api = GlobalObject.UserData.mainPath + "XamarinApp/Get_DocumentoMantenimiento/" + pdfName;
            var request = new HttpRequestMessage(HttpMethod.Get, api);
            try {
                // A non-success status skips the return and falls through to the empty string at
                // the end.
                var response = await GlobalObject.BypassSendAsync(request);
                if (response.IsSuccessStatusCode) {

                    return await response.Content.ReadAsStringAsync();
                } 
            } catch (HttpRequestException e) {
                var temp = e;
                // The alert passes an empty accept label and the localized Aceptar as its cancel
                // button.
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            } catch (TaskCanceledException e) {
                var temp = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            } catch (Exception e) {
                //Aquí pasará si no hay ningún paquete o error interno del servidor
                var temp = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return "";
        }

        public async Task<string> obtenerManual(string idManual) {            
            var api = GlobalObject.UserData.mainPath + "Maquinas/manual/" + idManual;
            // The POST carries an empty body marked as JSON; the URL alone identifies the manual.
            var emptyContent = new StringContent("");
            emptyContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try {
                var response = await GlobalObject.BypassPostAsync(api, emptyContent);
                if (response.IsSuccessStatusCode) {
                    var content = await response.Content.ReadAsStringAsync();
                    // Only the first item's base64 file is returned. An empty or null data list
                    // throws, and the general catch turns that into the generic alert and "".
                    return JsonConvert.DeserializeObject<ListaItemManual>(Webservices.getTempJson(content)).data[0].archivoBase64;
                } 
            } catch (HttpRequestException e) {
                var temp = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            } catch (TaskCanceledException e) {
                var temp = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            } catch (Exception e) {
                //Aquí pasará si no hay ningún paquete o error interno del servidor
                var temp = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return "";
        }

        /// <summary>
        /// pdf is base64 text, such as the value obtenerManual returns. Invalid base64, a failed
        /// write or a name outside the app folder all end in the alert.
        /// </summary>
        public async void DowndLoadAndExecutePDF(string pdf) {
            try {
                // An empty pdfName resolves to the folder itself, which fails the prefix check in
                // rutaDentroDe and is reported through the alert.
                string exportfile = rutaDentroDe(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), pdfName);

                MemoryStream streamFile = new MemoryStream(Convert.FromBase64String(pdf));
                byte[] results = ReadFully(streamFile);

				File.WriteAllBytes(exportfile, results);

				await Launcher.OpenAsync(new OpenFileRequest()
				{
					File = new ReadOnlyFile(exportfile)
				});

			} catch (Exception e) {
                await Application.Current.MainPage.DisplayAlert("ERROR", e.Message, "OK");
            }
        }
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
		private byte[] ReadFully(Stream input) {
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
