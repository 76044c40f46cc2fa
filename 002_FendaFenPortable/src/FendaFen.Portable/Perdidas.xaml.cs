/*
 * A Xamarin.Forms page lists a machine's grouped entries for the current shift, fetched from a web
 * service, with two switches that filter stops and executions. The constructor reads display and
 * validator flags from Application.Current.Properties, copies machine fields into datosMaq and
 * binds the grid to an observable collection. OnAppearing starts a load on a background task and,
 * when the shared "estaEnPantallaPerdidas" property is false, a 300-second timer that reloads
 * while continuarTimers is true and cargandoPerdidas is false. CargarPerdidas posts the request,
 * rewrites the JSON text, splits long text fields into two display lines per item, calls
 * filtrarPerdidas on the main thread and may pop the modal page once nothing needs justifying.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.PerdidasModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Telerik.XamarinForms.Input;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Perdidas : ContentPage
    {
        /// <summary>
        /// Last deserialized response; CargarPerdidas overwrites its items' display fields in place
        /// and later counts them for the auto-return check.
        /// </summary>
        private listadAsignOperacionesNew listaEjecutados;
        /// <summary>
        /// Bound to gridPerdidas in the constructor and cleared on the main thread at the start of
        /// each successful load.
        /// </summary>
        public ObservableCollection<ItemAsignOperacionesNew> listaEjecutadosItemsSource;      
        DatosMaquina maquinaActual;
        /// <summary>
        /// These flags are read once in the constructor from Application properties and are false
        /// whenever the key is missing.
        /// </summary>
        bool operarioPuedeCambiarOperacionAutomatica;
        bool Validador_AsignarPerdida_b;
        bool Validador_AsignarOF_b;
        bool Validador_AsignarOperario_b;
        bool Validador_Repetido_b;
        /// <summary>
        /// When true, the part column is hidden and CargarPerdidas skips building the two part
        /// lines.
        /// </summary>
        private bool Ocultar_Parte;
        private bool Ver_Lote;
        private bool Ver_Colada;
        private bool Ver_NSerie;
        /// <summary>
        /// Copy of selected DatosMaquina fields with some renamed, such as idProcesos_Tipo to
        /// idProcesosTipo and numeroSerieHP to nSerie.
        /// </summary>
        DatosMaquinaAsignarOF datosMaq;
        /// <summary>
        /// True while CargarPerdidas runs; the timer skips a reload while it is set so loads do not
        /// overlap.
        /// </summary>
        public bool cargandoPerdidas;
        /// <summary>
        /// False until the first successful load reaches the auto-return check, so that check can
        /// only pop the page on the second or later load.
        /// </summary>
        public bool anteriormenteEnBonos = false;
        /// <summary>
        /// Set just before popping so later timer loads never pop the page a second time.
        /// </summary>
        public bool volviendoAtras = false;
        /// <summary>
        /// When false, the next timer tick stops the timer and clears "estaEnPantallaPerdidas".
        /// </summary>
        public bool continuarTimers = true;
        bool fromPerdidasSinJustificar;
        /// <summary>
        /// Any of fromTurnos, cerrarSesion or fromCerrarSesion being true disables the automatic
        /// return in CargarPerdidas.
        /// </summary>
        bool fromTurnos;
        bool cerrarSesion;
        bool fromCerrarSesion;

        /// <summary>
        /// All origin flags default to false; the constructor only prepares the UI and does no
        /// network work, which starts in OnAppearing.
        /// </summary>
        public Perdidas(DatosMaquina maquinaActual,bool fromPerdidasSinJustificar = false, bool fromTurnos = false, bool cerrarSesion = false, bool fromCerrarSesion = false)
        {
            // Must run before any named control below is touched, since it creates them from the
            // XAML.
            InitializeComponent();
            ///Solo visible si puestoOffline = true
            Asignar_Operacion_Indiferido.IsVisible = maquinaActual.puestoOffline;
            Asignar_Pararada_Justificada.IsVisible = maquinaActual.puestoOffline;
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            // Publishes this page through GlobalObject; each new page replaces the previous
            // reference.
            GlobalObject.Perdidas = this;
            listaEjecutadosItemsSource = new ObservableCollection<ItemAsignOperacionesNew>();
            this.fromPerdidasSinJustificar = fromPerdidasSinJustificar;
            this.fromTurnos = fromTurnos;
            this.cerrarSesion = cerrarSesion;
            this.fromCerrarSesion = fromCerrarSesion;
            // Binding the observable collection means later Clear calls show in the grid without
            // rebinding.
            gridPerdidas.ItemsSource = listaEjecutadosItemsSource;
            gridPerdidas.Commands.Add(new PerdidasGrid());

            this.maquinaActual = maquinaActual;
            datosMaq = new DatosMaquinaAsignarOF()
            {
                nombre = maquinaActual.nombre,
                id = maquinaActual.id,
                idProceso = maquinaActual.idProceso,
                idProcesosTipo = maquinaActual.idProcesos_Tipo,
                puestoOffline = maquinaActual.puestoOffline,
                multipuesto = maquinaActual.multipuesto,
                verLectorPegatina = maquinaActual.escaneoPegatina_hmi,
                nSerie = maquinaActual.numeroSerieHP
            };

            // Title is LangFile.Bonos plus the machine name, replaced just below when the user's
            // IdDb is 7.
            lbl_tituloVentana.Text = LangFile.Bonos + " - " + maquinaActual.nombre;

            if (GlobalObject.UserData.IdDb==7)
            {
                lbl_tituloVentana.Text = LangFile.Imputaciones + " - " + maquinaActual.nombre;
                columnaLote.HeaderText = LangFile.Rueda;
            }

            // Each property read checks ContainsKey first and casts the stored value to bool; a
            // missing key yields false.
            if (Application.Current.Properties.ContainsKey("Ocultar_Parte"))
            {
                Ocultar_Parte = (bool)Application.Current.Properties["Ocultar_Parte"];
            }
            else
            {
                Ocultar_Parte = false;
            }

            if (Application.Current.Properties.ContainsKey("verLote"))
            {
                Ver_Lote = (bool)Application.Current.Properties["verLote"]; ;
            }
            else
            {
                Ver_Lote = false;
            }
            if (Application.Current.Properties.ContainsKey("verColada"))
            {
                Ver_Colada = (bool)Application.Current.Properties["verColada"]; ;
            }
            else
            {
                Ver_Colada = false;
            }
            if (Application.Current.Properties.ContainsKey("verNSerie"))
            {
                Ver_NSerie = (bool)Application.Current.Properties["verNSerie"];
            }
            else
            {
                Ver_NSerie = false;
            }

            // Only hides the column; when false the column keeps whatever visibility the XAML
            // gives it.
            if (Ocultar_Parte == true)
                columnaParte_2lineas.IsVisible = false;

            columnaLote.IsVisible = Ver_Lote;
            columnaColada.IsVisible = Ver_Colada;
            columnaNSerie.IsVisible = Ver_NSerie;

            // The Toggled handler is detached while the saved value is restored so restoring does
            // not run onclickMostrarParadas, then attached again.
            if (Application.Current.Properties.ContainsKey("MostrarParadas"))
            {
                ToggleMostrarParadas.Toggled -= onclickMostrarParadas;
                ToggleMostrarParadas.IsToggled = (bool)Application.Current.Properties["MostrarParadas"];
                ToggleMostrarParadas.Toggled += onclickMostrarParadas;
                Application.Current.SavePropertiesAsync();
            }
            else
            {
                ToggleMostrarParadas.Toggled -= onclickMostrarParadas;
                ToggleMostrarParadas.IsToggled = false;
                ToggleMostrarParadas.Toggled += onclickMostrarParadas;

                // A missing key is created as false and saved so later reads of "MostrarParadas"
                // find it.
                Application.Current.Properties.Add("MostrarParadas", false);
                Application.Current.SavePropertiesAsync();
            }

            if (Application.Current.Properties.ContainsKey("MostrarEjecuciones"))
            {
                // Same detach, set, attach pattern as the stops switch, for the executions switch.
                ToggleMostrarEjecuciones.Toggled -= onclickMostrarEjecuciones;
                ToggleMostrarEjecuciones.IsToggled = (bool)Application.Current.Properties["MostrarEjecuciones"];
                ToggleMostrarEjecuciones.Toggled += onclickMostrarEjecuciones;
                Application.Current.SavePropertiesAsync();
            }
            else
            {
                ToggleMostrarEjecuciones.Toggled -= onclickMostrarEjecuciones;
                ToggleMostrarEjecuciones.IsToggled = false;
                ToggleMostrarEjecuciones.Toggled += onclickMostrarEjecuciones;

                // Adds the default the first time so the key exists on later visits.
                Application.Current.Properties.Add("MostrarEjecuciones", false);
                Application.Current.SavePropertiesAsync();
            }


            if (Application.Current.Properties.ContainsKey("OperarioPuedeCambiarOperacionAutomatica"))
            {
                operarioPuedeCambiarOperacionAutomatica = (bool)Application.Current.Properties["OperarioPuedeCambiarOperacionAutomatica"];
            }
            else operarioPuedeCambiarOperacionAutomatica = false;

            if (Application.Current.Properties.ContainsKey("Validador_AsignarPerdida"))
            {
                Validador_AsignarPerdida_b = (bool)Application.Current.Properties["Validador_AsignarPerdida"];
            }
            else Validador_AsignarPerdida_b = false;

            if (Application.Current.Properties.ContainsKey("Validador_AsignarOF"))
            {
                Validador_AsignarOF_b = (bool)Application.Current.Properties["Validador_AsignarOF"];
            }
            else Validador_AsignarOF_b = false;

            if (Application.Current.Properties.ContainsKey("Validador_AsignarOperario"))
            {
                Validador_AsignarOperario_b = (bool)Application.Current.Properties["Validador_AsignarOperario"];
            }
            else Validador_AsignarOperario_b = false;

            if (Application.Current.Properties.ContainsKey("Validador_Repetido"))
            {
                Validador_Repetido_b = (bool)Application.Current.Properties["Validador_Repetido"];
            }
            else Validador_Repetido_b = false;

            // Each validator view shows only when its flag was stored as true.
            Validador_AsignarPerdida.IsVisible = Validador_AsignarPerdida_b;
            Validador_AsignarOF.IsVisible = Validador_AsignarOF_b;
            Validador_AsignarOperario.IsVisible = Validador_AsignarOperario_b;
            Validador_Repetido.IsVisible = Validador_Repetido_b;
        }

        protected override void OnAppearing()
        {
                // Reset on every appearance so an already running timer keeps reloading after the
                // page is shown again.
                continuarTimers = true;
                GlobalObject.estoyEnBonos = true;
                // The load runs off the UI thread with the switch states read at this moment; its
                // int result is not observed.
                Task.Run(() => CargarPerdidas(ToggleMostrarParadas.IsToggled, ToggleMostrarEjecuciones.IsToggled));

                // The "estaEnPantallaPerdidas" key must already exist, since the indexer throws
                // KeyNotFoundException otherwise; if the page reappears within 300 seconds, the
                // flag is still true and no second timer starts.
                if ((bool)Application.Current.Properties["estaEnPantallaPerdidas"] == false)
                {
                    Application.Current.Properties["estaEnPantallaPerdidas"] = true;
                    // Callback runs every 300 seconds; returning true keeps the timer, returning
                    // false stops it.
                    Device.StartTimer(TimeSpan.FromSeconds(300), () => { 
                        try
                        {
                            if (!continuarTimers)
                            {
                                // Clearing the flag before stopping lets the next OnAppearing
                                // start a fresh timer.
                                Application.Current.Properties["estaEnPantallaPerdidas"] = false;
                                return false;
                            }
                            else
                            {
                                // A tick that arrives while a load is still running is skipped,
                                // not queued.
                                if (cargandoPerdidas == false)
                                {
                                    Task.Run(() => CargarPerdidas(ToggleMostrarParadas.IsToggled, ToggleMostrarEjecuciones.IsToggled));
                                }
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception in the tick keeps the timer alive for the next
                            // interval.
                            return true;
                        }
                        
                    });
                }
        }

        /// <summary>
        /// Returns 0 after a completed or non-success response and -1 when an exception is caught;
        /// the switches are set to the filter being applied.
        /// </summary>
        public async Task<int> CargarPerdidas(bool SoloParadas, bool SoloEjecuciones)
        {
            // Cleared on every exit except the token-refresh retry, where the retry call sets and
            // clears it itself.
            cargandoPerdidas = true;
            ToggleMostrarParadas.IsToggled = SoloParadas;
            ToggleMostrarEjecuciones.IsToggled = SoloEjecuciones;
            // Stays DateTime's default value when no "iniRealTurno" was stored, and that default
            // is sent in the request.
            DateTime iniRealTurno = new DateTime();
            if (Application.Current.Properties.ContainsKey("iniRealTurno"))
            {
                iniRealTurno = (DateTime)Application.Current.Properties["iniRealTurno"];
            }

            // Loading popup is shown through the main thread because this method usually runs on a
            // background task.
            Device.BeginInvokeOnMainThread(()=> { PopUpCarga.IsVisible = true; PopUpCargaStack.IsVisible = true;});
            string url1 = GlobalObject.UserData.mainPath + "Bonos/Get_bonos_agrupados_general";
            // Body is the JSON of a BonosRequestClass built from the user Id, the machine id as
            // text and the shift start.
            var content1 = new StringContent(
                JsonConvert.SerializeObject(
                    new BonosRequestClass(
                        GlobalObject.UserData.Id,
                        maquinaActual.id.ToString(),
                        iniRealTurno
                       )));
            content1.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                var resultadoResponse = await GlobalObject.client.PostAsync(url1, content1);
                if (resultadoResponse.IsSuccessStatusCode)
                {
                    string resultado = Webservices.getTempJson(await resultadoResponse.Content.ReadAsStringAsync());
                    // The replacements act on the whole text, including inside string values; for
                    // example "[{\"a\":null}]" wrapped in quotes becomes [{"a":-1}] after removing
                    // backslashes, unquoting the array and turning null into -1.
                    resultado = resultado.Replace("\\", "");
                    resultado = resultado.Replace("]\"", "]");
                    resultado = resultado.Replace("\"[", "[");
                    resultado = resultado.Replace("null", "-1");

                    listaEjecutados = JsonConvert.DeserializeObject<listadAsignOperacionesNew>(resultado);

                    // Awaited on the main thread so the grid is empty before items are rewritten;
                    // it stays empty until filtrarPerdidas runs.
                    await Device.InvokeOnMainThreadAsync(() => listaEjecutadosItemsSource.Clear());

                    for (int i = 0; i < listaEjecutados.data.Count; i++)
                    {
                        // Dates are padded with a space on each side, for example " 05/03/2024 "
                        // and " 14:30:00 ".
                        DateTime fechaIni = Conversiones.stringToDate(listaEjecutados.data[i].fechaini);
                        DateTime fechaFin = Conversiones.stringToDate(listaEjecutados.data[i].fechafin);
                        listaEjecutados.data[i].fechainitxtSinHora = " " + fechaIni.ToString("dd/MM/yyyy") + " ";
                        listaEjecutados.data[i].horainitxt = " " + fechaIni.ToString("HH:mm:ss") + " ";
                        listaEjecutados.data[i].fechafintxtSinHora = " " + fechaFin.ToString("dd/MM/yyyy") + " ";
                        listaEjecutados.data[i].horafintxt = " " + fechaFin.ToString("HH:mm:ss") + " ";

                        // refOF splits at 10 characters with no hyphen; a 25-character value gives
                        // its first 10, then characters 10 to 19 plus "...", while a 15-character
                        // value gives 10 and the remaining 5.
                        if (listaEjecutados.data[i].refOF.Length > 10)
                        {
                            listaEjecutados.data[i].refOFPrimeraLinea = listaEjecutados.data[i].refOF.Substring(0, 10);
                            if (listaEjecutados.data[i].refOF.Length > 20)
                            {
                                listaEjecutados.data[i].refOFSegundaLinea = listaEjecutados.data[i].refOF.Substring(10, 10) + "...";
                            }
                            else listaEjecutados.data[i].refOFSegundaLinea = listaEjecutados.data[i].refOF.Substring(10, listaEjecutados.data[i].refOF.Length - 10);
                        }
                        else
                        {
                            listaEjecutados.data[i].refOFPrimeraLinea = listaEjecutados.data[i].refOF;
                            listaEjecutados.data[i].refOFSegundaLinea = "";
                        }

                        // descripcion splits at 8 characters; a 12-character value gives 8 and 4,
                        // and when PonerleGuionPalabraDosLineas returns true a "-" is appended to
                        // the first line.
                        if (listaEjecutados.data[i].descripcion.Length > 8)
                        {
                            listaEjecutados.data[i].descripcionPrimeraLinea = listaEjecutados.data[i].descripcion.Substring(0, 8);
                            if (listaEjecutados.data[i].descripcion.Length > 16)
                            {

                                listaEjecutados.data[i].descripcionSegundaLinea = listaEjecutados.data[i].descripcion.Substring(8, 8) + "...";

                            }
                            else
                                listaEjecutados.data[i].descripcionSegundaLinea = listaEjecutados.data[i].descripcion.Substring(8, listaEjecutados.data[i].descripcion.Length - 8);

                            if(PonerleGuionPalabraDosLineas(listaEjecutados.data[i].descripcionPrimeraLinea, listaEjecutados.data[i].descripcionSegundaLinea))
                                listaEjecutados.data[i].descripcionPrimeraLinea = listaEjecutados.data[i].descripcionPrimeraLinea + "-";
                        }
                        else
                        {
                            listaEjecutados.data[i].descripcionPrimeraLinea = listaEjecutados.data[i].descripcion;
                            listaEjecutados.data[i].descripcionSegundaLinea = "";
                        }

                        // nombrePrograma splits at 15; above 30 the second line holds 14
                        // characters plus "...", so a 40-character name keeps characters 15 to 28
                        // and drops the rest, while exactly 30 gives a full 15-character second
                        // line.
                        if (listaEjecutados.data[i].nombrePrograma.Length > 15)
                        {
                            listaEjecutados.data[i].nombreProgramaPrimeraLinea = listaEjecutados.data[i].nombrePrograma.Substring(0, 15);
                            if (listaEjecutados.data[i].nombrePrograma.Length > 30)
                            {
                                listaEjecutados.data[i].nombreProgramaSegundaLinea = listaEjecutados.data[i].nombrePrograma.Substring(15, 14) + "...";
                            }
                            else listaEjecutados.data[i].nombreProgramaSegundaLinea = listaEjecutados.data[i].nombrePrograma.Substring(15, listaEjecutados.data[i].nombrePrograma.Length - 15);

                            if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].nombreProgramaPrimeraLinea, listaEjecutados.data[i].nombreProgramaSegundaLinea))
                                listaEjecutados.data[i].nombreProgramaPrimeraLinea = listaEjecutados.data[i].nombreProgramaPrimeraLinea + "-";
                        }
                        else
                        {
                            listaEjecutados.data[i].nombreProgramaPrimeraLinea = listaEjecutados.data[i].nombrePrograma;
                            listaEjecutados.data[i].nombreProgramaSegundaLinea = "";
                        }

                        // numeroPlano uses the same 15, 14 and 30 limits and the same hyphen check
                        // as nombrePrograma.
                        if (listaEjecutados.data[i].numeroPlano.Length > 15)
                        {
                            listaEjecutados.data[i].numeroPlanoPrimeraLinea = listaEjecutados.data[i].numeroPlano.Substring(0, 15);
                            if (listaEjecutados.data[i].numeroPlano.Length > 30)
                            {
                                listaEjecutados.data[i].numeroPlanoSegundaLinea = listaEjecutados.data[i].numeroPlano.Substring(15, 14) + "...";
                            }
                            else listaEjecutados.data[i].numeroPlanoSegundaLinea = listaEjecutados.data[i].numeroPlano.Substring(15, listaEjecutados.data[i].numeroPlano.Length - 15);

                            if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].numeroPlanoPrimeraLinea, listaEjecutados.data[i].numeroPlanoSegundaLinea))
                                listaEjecutados.data[i].numeroPlanoPrimeraLinea = listaEjecutados.data[i].numeroPlanoPrimeraLinea + "-";
                        }
                        else
                        {
                            listaEjecutados.data[i].numeroPlanoPrimeraLinea = listaEjecutados.data[i].numeroPlano;
                            listaEjecutados.data[i].numeroPlanoSegundaLinea = "";
                        }

                        // Part lines are built only when the part column is shown; the limits are
                        // 12 for the first line and 11 plus "..." above 24.
                        if (Ocultar_Parte == false)
                        {
                            if (listaEjecutados.data[i].parte.Length > 12)
                            {
                                listaEjecutados.data[i].partePrimeraLinea = listaEjecutados.data[i].parte.Substring(0, 12);
                                if (listaEjecutados.data[i].parte.Length > 24)
                                {
                                    listaEjecutados.data[i].parteSegundaLinea = listaEjecutados.data[i].parte.Substring(12, 11) + "...";
                                }
                                else listaEjecutados.data[i].parteSegundaLinea = listaEjecutados.data[i].parte.Substring(12, listaEjecutados.data[i].parte.Length - 12);

                                if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].partePrimeraLinea, listaEjecutados.data[i].parteSegundaLinea))
                                    listaEjecutados.data[i].partePrimeraLinea = listaEjecutados.data[i].partePrimeraLinea + "-";

                            }
                            else
                            {
                                listaEjecutados.data[i].partePrimeraLinea = listaEjecutados.data[i].parte;
                                listaEjecutados.data[i].parteSegundaLinea = "";
                            }
                        }

                    }
                    // Runs only after every item has its display fields, with the same filter
                    // values that were set on the switches.
                    await Device.InvokeOnMainThreadAsync(() => filtrarPerdidas(SoloParadas, SoloEjecuciones)); 
                    
                    // Auto-return needs a prior load, "perdidasJustificadas_redirigirHMI" true and
                    // no turnos or logout origin; otherwise the else branch marks that a load has
                    // happened.
                    if(anteriormenteEnBonos == true && Convert.ToBoolean(Application.Current.Properties["perdidasJustificadas_redirigirHMI"]) == true && fromTurnos == false && cerrarSesion == false && fromCerrarSesion == false)
                    {
                        // Zero items with justificar set to true, on a later load, lets the page
                        // return on its own.
                        int cuantasNoSonJustificadas = listaEjecutados.data.Where(f => f.justificar == true).Count();
                        if(cuantasNoSonJustificadas == 0  && volviendoAtras == false)
                        {
                            volviendoAtras = true;
                            // On iOS a "volviendoAtras" message is sent from this page before the
                            // modal page is popped.
                            if(Device.RuntimePlatform == Device.iOS)
                                MessagingCenter.Send(this,"volviendoAtras");
                            
                            // Pops the top modal page from the application's MainPage navigation.
                            await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.Navigation.PopModalAsync());
                        }
                    }
                    else
                        anteriormenteEnBonos = true;
                    

                }
                else if (resultadoResponse.ReasonPhrase.Equals("Unauthorized"))
                {
                    LogModel log = new LogModel();
                    log.pantalla = "Bonos";
                    log.mensaje = "getProcesosObservaciones";
                    log.token = GlobalObject.UserData.RefreshToken;
                    log.userid = "";
                    if (Application.Current.Properties.ContainsKey("email"))
                    {
                        log.userid = Application.Current.Properties["email"].ToString() + " - " + Application.Current.Properties["idDb"].ToString();
                    }

                    // When the refresh succeeds, the load is retried with the current switch
                    // states without awaiting it, and 0 is returned at once; a failed refresh
                    // falls through to hide the popup and return 0.
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        CargarPerdidas(ToggleMostrarParadas.IsToggled, ToggleMostrarEjecuciones.IsToggled);
                        return 0;
                    }
                }
            }
            catch (Exception)
            {
                // On an exception the popup is hidden and the flag cleared; the collection may
                // already have been cleared or items partly rewritten.
                Device.BeginInvokeOnMainThread(() => { PopUpCarga.IsVisible = false; PopUpCargaStack.IsVisible = false; });
                cargandoPerdidas = false;
                return -1;
            }
            // Reached after a success or any non-success status other than a refreshed
            // Unauthorized; non-success leaves the grid unchanged.
            Device.BeginInvokeOnMainThread(() => { PopUpCarga.IsVisible = false; PopUpCargaStack.IsVisible = false; });

            cargandoPerdidas = false;
            return 0;
        }
    }
}
