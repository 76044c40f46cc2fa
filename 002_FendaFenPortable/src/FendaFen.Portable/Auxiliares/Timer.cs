/*
 * Watches a machine's active clock-in against a shift end time. When the end passes, it either
 * shows a session summary page or closes the shift itself and returns to login. GetInstance
 * creates the single Timer, and StartTimer schedules a repeating device timer that advances its
 * own clock and raises change notifications for Ticks. Closing a shift marks the machine's
 * GlobalObject.ListaFichajes entry inactive and reports offline stations to the server. It then
 * clears the user session.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares {
	public sealed class Timer : BaseModel {
		public int Ticks { get { return _ticks; } set { _ticks = value; OnPropertyChanged("Ticks"); } }

		private readonly int interval;

		private static Timer _instance;
        int _ticks;

		private Timer(int interval) {
			this.interval = interval;
		}

		/// <summary>
		/// The first call fixes the interval; later arguments are ignored.
		/// </summary>
		public static Timer GetInstance(int interval = 0) {
			if (_instance == null) {
				_instance = new Timer(interval);
			}
			return _instance;
		}

		public void StartTimer(DateTime fechaFin, int idMaquina = -1, bool isPuestoOffline = false, string horaServidor = "") {
            DateTime currentTime = DateTime.Now;
            if (!horaServidor.Equals("")) {
                // Starts from the server's time when one is given, parsed with the current
                // culture, so the end check follows server time and not the device clock.
                currentTime = DateTime.Parse(horaServidor);
            }
			        

			// Each call starts another independent device timer, and all of them increment the
			// same Ticks.
			Device.StartTimer(TimeSpan.FromSeconds(interval), () => {
				// The clock moves by the interval and is never re-read. With interval 60 and
				// fechaFin five minutes after the start, the fifth tick equals fechaFin and the
				// sixth ends the shift.
				currentTime = currentTime.AddSeconds(interval);
                Ticks++;

                //Comprobamos que estamos en la pantalla principal
                if (GlobalObject.ListaFichajes.
                    data.Find(fichaje => fichaje.idMaquina == idMaquina)?.activo != true) {
                    return false;
                }

                if (fechaFin < currentTime) {
                    if (Convert.ToBoolean(Application.Current.Properties["mostrarResumenAlFinalizarTurno"])) {
                        CerrarSesionMaquinas cerrarSesion = new CerrarSesionMaquinas();
                        NavigationPage.SetHasNavigationBar(cerrarSesion, false);
                        Application.Current.MainPage.Navigation.PushModalAsync(cerrarSesion, false);
                    } else {
                        cerrarTurno(idMaquina, isPuestoOffline);
                    }
                    return false;
				
			}
				return true;
			});


		}
        async void cerrarTurno(int idMaquina, bool isPuestoOffline = false) {
            // The default idMaquina of -1 returns here before any state changes.
            if (idMaquina <= 0) {
                return;
            }
            //Cambiamos el Activo a False
            var posicion = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);
            GlobalObject.ListaFichajes.data[posicion].activo = false;
            GlobalObject.ListaFichajes.data[posicion].activoTemp = false;

            List<int> idM = new List<int>();
            List<int> idS = new List<int>();
            List<string> note = new List<string>();
            List<int> idsNotas = new List<int>();
            //Recorremos la lista de fichajes para cambiar el estado y actualizar máquinas
            for (int i = 0; i < GlobalObject.ListaFichajes.data.Count; i++) {
                if (GlobalObject.ListaFichajes.data[i].activo) {
                    idM.Add(GlobalObject.ListaFichajes.data[i].idMaquina);
                } else {
                    idS.Add(GlobalObject.ListaFichajes.data[i].idMaquina);
                    
                }
                note.Add(GlobalObject.ListaFichajes.data[i].nota);
                idsNotas.Add(GlobalObject.ListaFichajes.data[i].idMaquina);
            }
            if (isPuestoOffline) {
                // Only offline stations report the closing to the server, and that call finishes
                // before the session is cleared.
                await actualizarTurno(idMaquina);
            }
            
            cerrarSesion();
		}
		
        async Task actualizarTurno(int idMaquina) {
            var api = GlobalObject.UserData.mainPath +"FichajesApp/cerrarFichajeAutomatico";
            var content = new StringContent(JsonConvert.SerializeObject(new { 
                numoperario = GlobalObject.UserData.numOperario,
                maquina = idMaquina
            }));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var request = new HttpRequestMessage(HttpMethod.Post, api) {
                Content = content
            };
            var response = await GlobalObject.BypassSendAsync(request);
        }
        private async void cerrarSesion() {
            GlobalObject.GestionUsuarios.userList = new List<UserData>();
            GlobalObject.GestionUsuarios.usuarioActivo = -1;
            if (Application.Current.Properties.ContainsKey("email")) {
                Application.Current.Properties.Remove("email");
            }
            // Not awaited, so navigation can start before the properties are saved.
            Application.Current.SavePropertiesAsync();

            Login Login = new Login(false, "");
            if (GlobalObject.Maquina != null) {
                GlobalObject.Maquina.vm.navegacion.setPrimerPlano(false);
            }
            if (GlobalObject.Maquinas != null) {
                GlobalObject.Maquinas.vm.continuarTimers = false;
            }

            NavigationPage.SetHasNavigationBar(Login, false);
            // Replaces the whole navigation stack with the login page on the UI thread.
            Device.BeginInvokeOnMainThread(() => {
                Application.Current.MainPage = new NavigationPage(Login);
            });
        }
    }
}
