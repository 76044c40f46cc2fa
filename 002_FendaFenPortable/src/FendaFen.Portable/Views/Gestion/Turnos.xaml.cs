/*
 * Runs the page where an operator starts and ends shifts on machines. The constructor subscribes
 * to messages from other screens that close a machine's operation or shift. Each handler marks
 * that machine inactive in GlobalObject.ListaFichajes, resets estado to "ini" and refreshes the
 * list through UpdateFichajes, using the last pressed button kept in objGlobal. Pressing a start
 * button in login mode "1" opens an hours popup, which Get_Ultima_Operacion_Maquina_Turno_Actual
 * fills from the server. Confirming the popup checks the span and posts the shift in
 * Registrar_Turno, which starts the timer and then calls AceptarTerminarTurnos. The iniciandoTurno
 * flag stops a second start while a request is in flight.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.ViewModels;
using FendaFen.Portable.ViewModels.TurnosViewModel;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Turnos : ContentPage
    {
        private OperacionesService _operacionesService;
        private PerdidasService _perdidasService;
        private MaquinaService _maquinaService;
        private Page paginaMaquinas;
        /// <summary>
        /// Chosen start and end of the shift; Handle_Iniciar_Turno_Rango_Horas and Registrar_Turno
        /// read both of them.
        /// </summary>
        DateTime tpFechaInicio;
        DateTime tpFechaFin;
        /// <summary>
        /// Registrar_Turno adds the id of each machine whose shift is already open under another
        /// operator.
        /// </summary>
        public List<int> activos = new List<int>();
        public List<int> numoperarios;
        public string nombreAux;
        private int indexAux;
        public listaNotasMaquinas listaNotas;
        /// <summary>
        /// Set by the start/end click handler and read later by Registrar_Turno, so a button press
        /// must come before the popup is confirmed.
        /// </summary>
        private int idMaquinaSeleccionada;
        private bool isPuestoOffline;
        private string horaServidor;
        /// <summary>
        /// Last start/end button pressed; the message handlers and Registrar_Turno reuse it when
        /// refreshing the list or finishing the start.
        /// </summary>
        Xamarin.Forms.Button objGlobal;
        /// <summary>
        /// Holds "ini" or "fin", the same keys used by textoEstado and colorEstado.
        /// </summary>
        public string estado = "";
        private LogService logs;
        /// <summary>
        /// Re-entry guard: set while a shift registration is in progress, so clicks and popup
        /// confirmations return at once.
        /// </summary>
        private bool iniciandoTurno;


        /// <summary>
        /// Maps estado to the localized button caption: "ini" shows start shift, "fin" shows end
        /// shift.
        /// </summary>
        private readonly Dictionary<string, string> textoEstado = new Dictionary<string, string>
        {
            {"ini", LangFile.ComenzarTurno},
            {"fin", LangFile.TerminarTurno}
        };

        private readonly Dictionary<string, Color> colorEstado = new Dictionary<string, Color>
        {
            { "ini", GlobalObject.Azul },
            { "fin", Color.DarkOrange }
        };

        /// <summary>
        /// Factories that build a machine's panel page from its MaquinaData, keyed by an integer
        /// machine kind; only kinds 1 and 5 have an entry.
        /// </summary>
        private readonly Dictionary<int, Func<MaquinaData, Page>> panelMaquinas = new Dictionary<int, Func<MaquinaData, Page>>
        {
            {1, (maq) => new Maquina(maq)},
            {5, (maq) => new HornosInduccion(maq)},
        };

        /// <summary>
        /// Factories that build the HMI page for machine kinds 1 to 5.
        /// </summary>
        private readonly Dictionary<int, Func<MaquinaData, Page>> HmiMaquinas = new Dictionary<int, Func<MaquinaData, Page>>
        {
            {1, (maq)=> new HMI(maq)},
            {2, (maq) => new HMIExtrusoras(maq)},
            {3, (maq) => new HMIImpresoras(maq)},
            {4, (maq) => new HMIInyectoras(maq)},
            {5, (maq) => new HMIHornos(maq)},
        };

        /// <summary>
        /// Shift start as reported by the server; Get_Ultima_Operacion_Maquina_Turno_Actual sets it
        /// and Registrar_Turno sends it and stores it as "iniRealTurno".
        /// </summary>
        private DateTime fechaIniTurno;

        public Turnos(bool ConImagen = false, bool fromLogin = false)
        {
            try
            {
                logs = new LogService();
                _operacionesService = new OperacionesService();
                _perdidasService = new PerdidasService();
                _maquinaService = new MaquinaService();
                InitializeComponent();
                // Publishes this instance globally so other code can reach the page.
                GlobalObject.Turnos = this;
                //Cambiar interfaz lectura/escritura
                if (!Application.Current.Properties.ContainsKey("Interface"))
                {
                    // On first run, defaults the interface mode to "Write" and persists the
                    // properties, blocking until save runs.
                    Application.Current.Properties.Add("Interface", "Write");
                    AsyncContext.Run(() => save());
                }
                BindingContext = new TurnosViewModel();
                // A closed operation arrives with the machine id. The id must be in ListaFichajes,
                // otherwise FindIndex gives -1 and the indexer throws.
                MessagingCenter.Subscribe<FinalizarPararOperacion, int>(this, "operacionCerrada", (sender, idMaquina) =>
                {
                    int myPos = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina.Equals(idMaquina));
                    GlobalObject.ListaFichajes.data[myPos].activo = false;
                    GlobalObject.ListaFichajes.data[myPos].activoTemp = false;
                    estado = "ini";
                    // AsyncContext.Run blocks until the list refresh finishes; only after that is
                    // the loading popup hidden.
                    AsyncContext.Run(() => UpdateFichajes(objGlobal));
                    PopUpCarga.IsVisible = false;
                    PopUpCargaStack.IsVisible = false;
                });
                // Same handling as above when the close comes from a multiple-assignment screen.
                MessagingCenter.Subscribe<TerminarAsignacionMultipleViewModel, int>(this, "operacionCerrada", (sender, idMaquina) =>
                {
                    int myPos = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina.Equals(idMaquina));
                    GlobalObject.ListaFichajes.data[myPos].activo = false;
                    GlobalObject.ListaFichajes.data[myPos].activoTemp = false;
                    estado = "ini";
                    AsyncContext.Run(() => UpdateFichajes(objGlobal));
                    PopUpCarga.IsVisible = false;
                    PopUpCargaStack.IsVisible = false;
                });
                MessagingCenter.Subscribe<PerdidasSinJustificar, string>(this, "cerrarTurno", (sender, idsMaquina) =>
                {
                    // The payload is a comma-separated id list, e.g. "3,7" becomes [3, 7];
                    // int.Parse throws on any non-numeric piece.
                    List<int> idsMaquinaNum = (Array.ConvertAll(idsMaquina.Split(','), int.Parse)).ToList();
                    // Each id is marked inactive and the list is refreshed once per id, not once
                    // for the whole batch.
                    foreach (int idMaquina in idsMaquinaNum)
                    {
                        int myPos = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina.Equals(idMaquina));
                        GlobalObject.ListaFichajes.data[myPos].activo = false;
                        GlobalObject.ListaFichajes.data[myPos].activoTemp = false;
                        estado = "ini";
                        AsyncContext.Run(() => UpdateFichajes(objGlobal));
                        PopUpCarga.IsVisible = false;
                        PopUpCargaStack.IsVisible = false;
                    }
                });
                // A shift close requested from the losses screen first asks the service for the
                // machine's active and pending operations.
                MessagingCenter.Subscribe<Perdidas, int>(this, "cerrarTurno", async (sender, idMaquina) =>
                {
                    int indexMaquina = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina.Equals(idMaquina));
                    ObservableCollection<AsignacionMultiple> InfAsignacionMultiple = await _operacionesService.Get_operaciones_activas(idMaquina);
                    ObservableCollection<AsignacionMultiple> infOperacionesPendientes = await _operacionesService.Get_operaciones_pendientes(idMaquina);
                    bool tieneOperacionesAbiertas = InfAsignacionMultiple.Count > 0 || infOperacionesPendientes.Count > 0;
                    // When "cerrarSesion_ensennarOperaciones" is off, open operations are ignored
                    // and the shift closes directly; the stored value must be a bool for this
                    // cast.
                    if (!(bool)Xamarin.Forms.Application.Current.Properties["cerrarSesion_ensennarOperaciones"])
                    {
                        tieneOperacionesAbiertas = false;
                    }
                    if (tieneOperacionesAbiertas)
                    {
                        // With operations still open, ACCIONcerrarOrden takes over the close
                        // instead of marking the machine inactive here.
                        ACCIONcerrarOrden(indexMaquina, idMaquina);
                    }
                    else
                    {
                        GlobalObject.ListaFichajes.data[indexMaquina].activo = false;
                        GlobalObject.ListaFichajes.data[indexMaquina].activoTemp = false;
                        estado = "ini";
                        AsyncContext.Run(() => UpdateFichajes(objGlobal));
                        PopUpCarga.IsVisible = false;
                        PopUpCargaStack.IsVisible = false;
                    }
                });
                // User types "0" and "1" count as administrator or supervisor.
                bool isAdminOrSup = GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1");
                // Auto-start only when exactly one machine is visible, the
                // "redirigirDirectamenteHMI" setting is on and the user is not an admin or
                // supervisor.
                bool triggerIniciarTurno = GlobalObject.ListaFichajes.visibleLength() == 1 && Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["redirigirDirectamenteHMI"]) && !isAdminOrSup;
                if (triggerIniciarTurno && fromLogin)
                {
                    // Coming straight from login, this simulates pressing the start/end button for
                    // that single machine.
                    clickRadButtonIniciarTerminarTurno();
                    return;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Writes Application.Current.Properties to persistent storage.
        /// </summary>
        async void save()
        {
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Cancel closes the hours popup and re-enables the main grid that the popup disabled.
        /// </summary>
        void Handle_Cancelar_Turnos(object sender, System.EventArgs e)
        {
            PopUpHoras.IsVisible = false;
            ContenidoGrid.IsEnabled = true;
        }

        void IniciarTerminarTurno_Clicked(object sender, System.EventArgs e)
        {
            IniciarTerminarTurno_Clicked_Auxiliar(sender, e);
        }

        /// <summary>
        /// With soloInicioTurno true, a button that currently shows end shift does nothing, so only
        /// starts can happen.
        /// </summary>
        void IniciarTerminarTurno_Clicked_Auxiliar(object sender, System.EventArgs e, bool soloInicioTurno = false)
        {
            if (iniciandoTurno)
            {
                return;
            }
            // The sender's BindingContext must be an itemFichajeMaquinas; its machine id, offline
            // flag and server time are kept for later steps.
            Xamarin.Forms.Button obj = (Xamarin.Forms.Button)sender;
            objGlobal = (Xamarin.Forms.Button)sender;
            itemFichajeMaquinas data = (itemFichajeMaquinas)obj.BindingContext;
            var idMaquina = data.idMaquina;
            idMaquinaSeleccionada = data.idMaquina;
            isPuestoOffline = data.puestoOffline;
            horaServidor = data.horaServidor;
            // In login mode "1" the button caption picks the action: end shift goes straight to
            // AceptarTerminarTurnos, any other caption opens the hours popup. Other modes call
            // AceptarTerminarTurnos directly.
            if (Xamarin.Forms.Application.Current.Properties["TipoInicioSesion"].ToString() == "1")
            {
                // This local estado hides the field of the same name; it only holds the button
                // caption.
                string estado = obj.Text;

                if (estado.Equals(LangFile.TerminarTurno))
                {
                    if (!soloInicioTurno)
                    {
                        AceptarTerminarTurnos(obj, soloInicioTurno);
                    }
                }
                else
                {
                    PopUpHoras.IsVisible = true;
                    ContenidoGrid.IsEnabled = false;
                    TurnoSemanaRequest turno = new TurnoSemanaRequest();
                    turno.idMaquina = idMaquina.ToString();
                    // Not awaited: the popup shows at once and its combos fill when the server
                    // answers.
                    Get_Ultima_Operacion_Maquina_Turno_Actual(turno);

                }

            }
            else
            {
                idMaquinaSeleccionada = data.idMaquina;
                AceptarTerminarTurnos(obj, soloInicioTurno);
            }
        }

        void Handle_Iniciar_Turno_Rango_Horas(object sender, System.EventArgs e)
        {
            if (iniciandoTurno)
            {
                return;
            }
            // An end time not after the start is read as the next day, e.g. 22:00 to 06:00 becomes
            // an 8 hour shift.
            var fechaFin = tpFechaFin;
            if (tpFechaInicio >= tpFechaFin)
            {
                fechaFin = tpFechaFin.AddDays(1);
            }

            // Spans over 12 hours are rejected, e.g. 08:00 to 21:00 is 13 hours and only raises
            // the alert.
            if ((fechaFin - tpFechaInicio).TotalHours > 12)
            {
                iniciandoTurno = false;
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Mensaje", "La diferencia de horas del turno es demasiado grande. (Diferencia maxima 12h)", "OK");
                return;
            }

            // Not awaited, so the grid is re-enabled while the registration is still running.
            Registrar_Turno(fechaFin);
            ContenidoGrid.IsEnabled = true;
        }

        /// <summary>
        /// Posts the chosen shift as JSON to RegistrarTurno, using the machine, times and operator
        /// number gathered earlier.
        /// </summary>
        private async Task Registrar_Turno(DateTime fechaFin)
        {
            string aviso;
            
            // Set before any network call so that further taps are ignored; each error path below
            // clears it again.
            iniciandoTurno = true;
            string turnoUrl = GlobalObject.UserData.mainPath + "XamarinApp/RegistrarTurno/";

            var turno = new Turno();
            turno.idMaquina = idMaquinaSeleccionada.ToString();
            turno.fechaInicio = tpFechaInicio;
            turno.fechaFin = fechaFin;
            turno.fechaIniTurno = fechaIniTurno;
            turno.idOperario = GlobalObject.UserData.numOperario.ToString();

            // Keeps the server's shift start in the app properties; the save is started but not
            // awaited.
            Application.Current.Properties["iniRealTurno"] = fechaIniTurno;
            Xamarin.Forms.Application.Current.SavePropertiesAsync();

            var jsonContent = new StringContent(JsonConvert.SerializeObject(turno));
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var req = new HttpRequestMessage(HttpMethod.Post, turnoUrl);
            req.Content = jsonContent;

            HttpResponseMessage response;
            try
            {
                // Any exception from the shared client, such as no connection, ends the attempt
                // with an alert.
                response = await GlobalObject.client.SendAsync(req);
            }
            catch (Exception)
            {
                iniciandoTurno = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Error al registrar el turno, intentalo de nuevo", "OK");
                return;
            }

            if (!response.IsSuccessStatusCode)
            {
                iniciandoTurno = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Error al consultar los turnos de la semana, hay turnos asignados?", "OK");
                return;
            }

            var resultado = await response.Content.ReadAsStringAsync();
            // An error with code -2 means the machine already has an open shift, and resp.operario
            // names its holder.
            var resp = JsonConvert.DeserializeObject<ApiResponse>(resultado);

            if (resp.error)
            {
                //HAY TURNOS
                if (resp.code == -2)
                {
                    try
                    {
                        // If the holder's name matches the current user's "Nombre Apellido1", the
                        // open shift is the user's own and nothing more is shown.
                        if (resp.operario == GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1)
                        {
                            iniciandoTurno = false;
                            return;
                        }
                        // Otherwise the machine is remembered and a localized warning naming the
                        // other operator is shown on the UI thread, offering to close their shift.
                        activos.Add(idMaquinaSeleccionada);
                        aviso = LangFile.Abierto + " " + LangFile.Por + " " + resp.operario;
                        aviso = aviso + " " + LangFile.CerrarAOtro;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            alertaTurnoOccupado(GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquinaSeleccionada), aviso, resp.operario, new List<int> { idMaquinaSeleccionada }, new List<int> { idMaquinaSeleccionada }, new List<string>());
                        });
                        iniciandoTurno = false;
                    }
                    catch (Exception e)
                    {
                        iniciandoTurno = false;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Error al registrar el turno, intentalo de nuevo", "OK");
                    }
                }
                else
                {
                    iniciandoTurno = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Error al registrar el turno, intentalo de nuevo", "OK");
                }
            }
            else
            {
                // On success the timer singleton is started with the shift end, machine, offline
                // flag and server time, then the popup closes and the start is finished.
                Auxiliares.Timer.GetInstance(300).StartTimer(fechaFin, idMaquinaSeleccionada, isPuestoOffline, horaServidor);
                PopUpHoras.IsVisible = false;
                AceptarTerminarTurnos(objGlobal, false);
            }
        }

        /// <summary>
        /// Asks the server for the machine's current or last shift and fills the start and end
        /// combos in 5 minute steps, choosing default selections.
        /// </summary>
        public async Task Get_Ultima_Operacion_Maquina_Turno_Actual(TurnoSemanaRequest turno)
        {
            string turnoUrl = GlobalObject.UserData.mainPath + "turnos/getultimaoperacionturno";
            var jsonContent = new StringContent(JsonConvert.SerializeObject(turno));
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var req = new HttpRequestMessage(HttpMethod.Post, turnoUrl);
            req.Content = jsonContent;
            try
            {
                var response = await GlobalObject.client.SendAsync(req);
                if (response.IsSuccessStatusCode)
                {
                    var resultado = await response.Content.ReadAsStringAsync();
                    var resp = JsonConvert.DeserializeObject<TurnoDB>(resultado);
                    var ultimoTurno = resp.data;
                    // The reference time comes from the server's horaActual, not the device clock.
                    DateTime now = ultimoTurno.horaActual;
                    now.AddDays(1);
                    bool proponerEstaHora = Convert.ToBoolean(Application.Current.Properties["proponerHoraActualEnTurnoTeorico"]);
                    // Current time rounded down to 5 minutes, e.g. 10:37 becomes 10:35.
                    DateTime horaActualRedondeadaMenos = new DateTime(now.Year, now.Month, now.Day, now.Hour, ((int)Math.Floor((double)now.Minute / 5) * 5), 0);

                    this.comboFechaIni.ItemsSource = new ObservableCollection<comboFechas>();
                    comboFechas item1 = new comboFechas();
                    string hF, mF;
                    int pos = 0;
                    // True when the last shift's start lies after the server time, so a new start
                    // is proposed from now.
                    bool necesarioIncrementarTurno = ultimoTurno.fechaInicio > now;
                    if (ultimoTurno.tieneTurno && necesarioIncrementarTurno)
                    {
                        // The new proposal keeps the old length in hours and minutes only. E.g. a
                        // 14:00–22:00 shift at 10:37 becomes 10:35–18:35, since 37/5 = 7.4 rounds
                        // to 35.
                        TimeSpan diff = ultimoTurno.fechaFin.Subtract(ultimoTurno.fechaInicio);
                        int horasSiguienteTurno = diff.Hours;
                        int minutosSiguienteTurno = diff.Minutes;
                        ultimoTurno.fechaInicio = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddMinutes((int)Math.Round((double)now.Minute / 5) * 5);
                        // With "sugerirTurnoHastaFinal" on, the server's end time is kept
                        // unchanged.
                        if (!Convert.ToBoolean(Application.Current.Properties["sugerirTurnoHastaFinal"]))
                        {
                            ultimoTurno.fechaFin = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddMinutes((int)Math.Round((double)now.Minute / 5) * 5);
                            ultimoTurno.fechaFin = ultimoTurno.fechaFin.AddHours(horasSiguienteTurno);
                            ultimoTurno.fechaFin = ultimoTurno.fechaFin.AddMinutes(minutosSiguienteTurno);
                        }

                    }
                    // No shift on record: start at now rounded to the nearest 5 minutes (10:38
                    // gives 10:40) and end 8 hours later.
                    if (!ultimoTurno.tieneTurno)
                    {
                        ultimoTurno.fechaInicio = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddMinutes((int)Math.Round((double)now.Minute / 5) * 5);
                        ultimoTurno.fechaFin = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddMinutes((int)Math.Round((double)now.Minute / 5) * 5);
                        ultimoTurno.fechaFin = ultimoTurno.fechaFin.AddHours(8);
                    }

                    // Start options run from 10 hours before the proposed start up to now. The
                    // preselection is the proposed start, or the rounded-down current time when
                    // "proponerHoraActualEnTurnoTeorico" is on.
                    for (var dt = ultimoTurno.fechaInicio.AddHours(-10); dt <= now; dt = dt.AddMinutes(5))
                    {
                        // Pads hours and minutes to two digits, e.g. 7 and 5 give "07:05".
                        hF = dt.Hour.ToString().Length < 2 ? ("0" + dt.Hour.ToString()) : dt.Hour.ToString();
                        mF = dt.Minute.ToString().Length < 2 ? ("0" + dt.Minute.ToString()) : dt.Minute.ToString();

                        this.comboFechaIni.ItemsSource.Add(new comboFechas(hF + ":" + mF, dt));
                        if (dt == ultimoTurno.fechaInicio && !proponerEstaHora)
                        {
                            this.comboFechaIni.SelectedItem = this.comboFechaIni.ItemsSource[pos];
                        }
                        else if (dt == horaActualRedondeadaMenos && proponerEstaHora)
                        {
                            this.comboFechaIni.SelectedItem = this.comboFechaIni.ItemsSource[pos];
                        }
                        pos++;
                    }

                    // When the start had to be moved, the latest option is selected instead,
                    // replacing the choice made in the loop.
                    if (necesarioIncrementarTurno)
                    {
                        this.comboFechaIni.SelectedItem = this.comboFechaIni.ItemsSource[pos - 1];
                    }

                    this.comboFechaFin.ItemsSource = new ObservableCollection<comboFechas>();
                    comboFechas item = new comboFechas();
                    pos = 0;
                    // End options run from now rounded to 5 minutes up to 12 hours ahead. An
                    // option is preselected only if it equals fechaFin exactly.
                    for (var dt = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddMinutes((int)Math.Round((double)now.Minute / 5) * 5); dt <= now.AddHours(12); dt = dt.AddMinutes(5))
                    {
                        hF = dt.Hour.ToString().Length < 2 ? ("0" + dt.Hour.ToString()) : dt.Hour.ToString();
                        mF = dt.Minute.ToString().Length < 2 ? ("0" + dt.Minute.ToString()) : dt.Minute.ToString();

                        this.comboFechaFin.ItemsSource.Add(new comboFechas(hF + ":" + mF, dt));
                        if (dt == ultimoTurno.fechaFin)
                        {
                            this.comboFechaFin.SelectedItem = this.comboFechaFin.ItemsSource[pos];
                        }
                        pos++;
                    }
                    // Kept so Registrar_Turno can send the server's shift start.
                    this.fechaIniTurno = ultimoTurno.fechaIniTurno;

                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Error al consultar los turnos de la semana, hay asignados turnos?", "OK");
                }
            }
            catch (Exception e)
            {
                // Any failure, including parse errors, is shown to the user with its message.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
            }
        }



        void Handle_Cambia_HoraFin(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Returns whether the machine has losses that still need justifying, by posting the user
        /// and machine ids to getProcesosObservaciones.
        /// </summary>
        private async Task<bool> tienePerdidasMaquina(int idMaquina)
        {
            string url = GlobalObject.UserData.mainPath + "Perdidas/getProcesosObservaciones";
            PerdidasRequestClass req = new PerdidasRequestClass(GlobalObject.UserData.Id, idMaquina, "", default(DateTime));
            var jsonContent = new StringContent(JsonConvert.SerializeObject(req));
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // A separate HttpClient is used, copying the authorization header from the shared
            // client.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;
                var response = await httpClient.PostAsync(url, jsonContent);
                // On an "Unauthorized" reason phrase the access is refreshed and the whole call is
                // retried. If the refresh fails, the non-success check below returns false.
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        return await tienePerdidasMaquina(idMaquina);
                    }
                }
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                else
                {
                    try
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        string responseJson = FendaFen.Portable.Auxiliares.Webservices.getTempJson(result);
                        // Cleans the text before parsing: backslashes are removed, quoted arrays
                        // are unquoted ("\"[1]\"" becomes "[1]"), and every "null" text becomes
                        // -1.
                        responseJson = responseJson.Replace("\\", "").Replace("]\"", "]").Replace("\"[", "[").Replace("null", "-1");
                        listadAsignOperacionesNew mivara = JsonConvert.DeserializeObject<listadAsignOperacionesNew>(responseJson);
                        if (mivara == null) return false;
                        if (mivara.data == null) return false;
                        // True as soon as any returned loss has justificar set; a null result or
                        // null data gives false.
                        return mivara.data.Where(perdida => perdida.justificar).Count() > 0;
                    }
                    catch (Exception e)
                    {
                        // Parse errors are shown on the UI thread and reported as no pending
                        // losses.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage.DisplayAlert("Error [tienePerdidasMaquina]: ", e.Message, "Aceptar");
                        });
                        return false;
                    }
                }
            }
        }

    }
}
