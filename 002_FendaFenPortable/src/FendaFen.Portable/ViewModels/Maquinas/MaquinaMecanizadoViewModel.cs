/// [NOMBRE: GRAFICOS USANDO LECTURAS REALES]                             *            
/// [VERSION: v. 1.0.0.0]                                                  *            
/// [SPRINT: 1]                                                            *   
/// [CU: 1.0.]                                                             *            
/// [FECHA: 28/01/2020]                                                    *            
/// [DESCRIPCION: CAMBIAR VALORES GRAFICOS TIEMPO DESDE FINAL CICLO Y Material Cargado]                     *            

/// [NOMBRE: CAMBIOS APP MANTENIMIENTOS ]                                  *            
/// [VERSION: v. 1.0.0.0]                                                  *            
/// [SPRINT: 1]                                                            *   
/// [CU: 1.0.]                                                             *            
/// [FECHA: 17/06/2020]                                                    *            
/// [DESCRIPCION: CAMBIOS LÓGICA COLORES Y PDF EN MANTENIMIENTO]           *            

/// [NOMBRE: CAMBIOS GRAFICOS CIRCULANTES ]                                *            
/// [VERSION: v. 1.0.0.0]                                                  *            
/// [SPRINT: 2]                                                            *   
/// [CU: 2.0.]                                                             *            
/// [FECHA: 26/08/2020]                                                    *            
/// [DESCRIPCION: CAMBIOS GRAFICOS CIRCULANTES EJES MECANIZADO]            *   

/// [UPDATE: 30/06/2020]                                                   
/// [UPDATE: La lógica que disponía ViewModels, se ha trasladado a FuncionalidadesMaquinas poder hacer funcionalidades genéricas]
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.MaquinasModel;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.ViewModels.Maquina;
using EzSmb;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using static FendaFen.Portable.Models.MaquinasModel.MaquinasModel;

namespace FendaFen.Portable.ViewModels.Maquinas
{
    public partial class MaquinaMecanizadoViewModel:BaseModel, MaquinaModel
    {
        /// <summary>
        /// Runs the machining-machine screen. It loads a machine record and its axis readings from
        /// services, copies them into many bindable properties, and works out elapsed, cycle and
        /// forecast times for the batch and for the current piece. onAppearing is the entry point:
        /// it resets the MessagingCenter handlers, loads the HMI parameters and the unjustified
        /// stops, runs reloadAllDataMaquina once, and then starts a 5-second refresh timer and a
        /// 30-second stop check. Both timers end when the next onAppearing cancels their token or
        /// when navegacion reports the screen is no longer in front. Each refresh fetches the
        /// record and the axis values together, then CargarDatos applies the record to
        /// maquinaActual and recomputes visibility, maintenance status and the time charts in a
        /// fixed order. Commands open dialogs, popups and modal pages, or call the menu, quality
        /// and machining services; the handlers that change state call onAppearing again to reload
        /// everything.
        /// </summary>
        int num = 0;
        /// <summary>
        /// Used by cambioDeHerramientaSeriado to ask the quality service to recreate the
        /// theoretical frequencies after a tool change.
        /// </summary>
        private readonly CalidadService _calidadService;
        /// <summary>
        /// Source of the token captured by both refresh timers. onAppearing cancels the previous
        /// source before creating a new one, so timers started by an earlier appearance stop at
        /// their next tick instead of running next to the new ones.
        /// </summary>
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Supplies the machine record (reloadData) and the axis readings (CargarDatosEjesMaquina)
        /// for each refresh.
        /// </summary>
        private MaquinasMecanizadoService _maquinasMecanizadoService;
        /// <summary>
        /// Holds the DatosMaquina used for navigation and its own foreground flag. The timers and
        /// most page openers read that flag through getPrimerPlano; it is separate from the
        /// primerPlano field used by the drawer handlers.
        /// </summary>
        NavegacionMaquina navegacion;
        /// <summary>
        /// Service for parameters, unjustified stops, maintenances, state changes, scrapping,
        /// photos and operation assignment.
        /// </summary>
        private readonly MaquinasMenuService maquinasMenuService;
        private bool shouldRun = true;
        /// <summary>
        /// Last photo returned by the camera. FotoCamara uploads it and Btn_Eliminar_Foto drops it.
        /// </summary>
        MediaFile myMediaFile;
        /// <summary>
        /// Base64 copy of the current operation's photo, used as a cache by handle_camara_click. An
        /// empty value means the photo must be fetched from the server or taken again, which is why
        /// scrapping a piece, moving to the next operation and deleting the photo clear it.
        /// </summary>
        string foto64;
        /// <summary>
        /// Every command property is expression-bodied, so each read builds a new Command around
        /// the handler. Handlers that are async void return at their first await, so the command
        /// completes before the service work does.
        /// </summary>
        public ICommand CGuardar_conteo => new Command(() => GuardarConteo());
        public ICommand CIRMaquinas => new Command(() => IrAMaquinas());
        public ICommand CAbrirPreparacion => new Command(() => AbrirPreparacion());
        /// <summary>
        /// Passes an empty mode string. AbrirPreparacion uses the same navigation with
        /// "preparacion" when preparation is started without an order.
        /// </summary>
        public ICommand CAbrirAsignarOperaciones => new Command(() => navegacion.navegarAsignarOF(""));
        /// <summary>
        /// The maintenance page gets a MaquinaViewModel built from maquinaActual as it is when the
        /// command is read.
        /// </summary>
        public ICommand CMarcarMantenimiento => new Command(() => navegacion.navegarMantenimientos(new MaquinaViewModel(maquinaActual)));
        public ICommand CAchatarrarPieza => new Command(() => AchatarrarPieza());
        public ICommand CAbrirFinalizarPararOperacion => new Command(() => navegacion.navegarTerminarOperacion());
        public ICommand CAbrirTerminarPieza => new Command(() => navegacion.navegarTerminarPieza());
        public ICommand CSiguienteOperacion => new Command(() => SiguienteOperacion());
        public ICommand CAbrirRoturaHerramienta => new Command(() => navegacion.navegarCabezal());
        public ICommand CAbrirAltasBajasConsumibles => new Command(() => navegacion.navegarHerramientas());
        public ICommand CAbrirCambioPlaca => new Command(() => AbrirCambioPlaca());
        public ICommand CAbrirPlanificado => new Command(() => navegacion.navegarPlanificado());
        public ICommand CAbrirPerdidas => new Command(() => navegacion.navegarPerdidas());
        public ICommand CAbrirHMI => new Command(() => AbrirHMI());
        public ICommand CAbrirCalidad => new Command(() => navegacion.navegarCalidad(false, false));
        public ICommand CAbrirIncidencias => new Command(() => AbrirIncidencias());
        public ICommand CAbrirGestorDocumental => new Command(() => navegacion.navegarGestorDocumental());
        public ICommand CAbrirGestorDocumentalFiltro => new Command(() => AbrirGestorDocumentalFiltro());
        public ICommand Chandle_camara_click => new Command(() => handle_camara_click());
        public ICommand Chandle_cerrar_imagen => new Command(() => handle_cerrar_imagen());
        public ICommand CBtn_Reemplazar_Foto => new Command(() => Btn_Reemplazar_Foto());
        public ICommand CBtn_Eliminar_Foto => new Command(() => Btn_Eliminar_Foto());
        public ICommand Chandle_observacion_click => new Command(() => handle_observacion_click());
        public ICommand Chandle_salir_observacion => new Command(() => handle_salir_observacion());
        public ICommand Chandle_aceptar_cambio_herramienta => new Command(() => cambioDeHerramienta());
        public ICommand CHamburgetBtnPressed => new Command(() => HamburgetBtnPressed());
        public ICommand CManuales_clicked => new Command(() => navegacion.navegarManuales());
        public ICommand CAlarmas_clicked => new Command(() => Alarmas_clicked());
        public ICommand CMantenimiento_clicked => new Command(() => Mantenimiento_clicked());
        public ICommand CFueraTaller_clicked => new Command(() => FueraTaller_clicked());
        public ICommand CValidador_clicked => new Command(() => Validador_clicked());
        public ICommand CHProcesos_clicked => new Command(() => HProcesos_clicked());
        public ICommand CNotas_clicked => new Command(() => Notas_clicked());
        public ICommand CLecturaEscritura_Clicked => new Command(() => LecturaEscritura_Clicked());
        public ICommand CAjustes_Clicked => new Command(() => Ajustes_Clicked());
        public ICommand CAbrirPDF => new Command(() => AbrirPDF());
        public ICommand CCambioHerramienta => new Command(() => AbrirPopupCambioHerramienta());
        /// <summary>
        /// The two parameter commands receive the bound HMIParametrosClass row. insertarParametro
        /// falls back to ParametroActual when that row is null.
        /// </summary>
        public ICommand CommandPolimero => new Command(() => clickPolimero());
        public ICommand CommandCerrarPolimero => new Command(() => cerrarPolimero());
        public ICommand CommandValidarPolimero => new Command<HMIParametrosClass>((parametro) => comprobarParametros(parametro));
        public ICommand CommandGuardarPolimero => new Command<HMIParametrosClass>((parametro) => insertarParametro(parametro));
        public ICommand CommandCerrarPopUpPolimero => new Command(() => cerrarPopUpPolimero());

        /// <summary>
        /// Builds the view model for one machine. It creates the services and the navigation helper
        /// around a DatosMaquina for maq, fills the header strings from GlobalObject.UserData and
        /// picks the label for the stop counters. Although maq defaults to null, the last statement
        /// reads maquinaActual.justificar_paradas_app, so a machine record must be supplied. No
        /// data is loaded here; loading starts in onAppearing.
        /// </summary>
        public MaquinaMecanizadoViewModel(MaquinaData maq = null)
        {
            _calidadService = new CalidadService();
            // Starting colour of the observations block. comprobarObservacion goes back to this
            // same colour when the note becomes empty or "-".
            this.BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#1e1f24");
            maquinaActualValores = new ValoresEjesMaquinaList();
            // Placeholder until onAppearing downloads the real list of unjustified stops.
            listaParadasNoJustificadas = new listadAsignOperacionesNew();
            primerPlano = true;
            mantenimientos = new ObservableCollection<itemMantenimiento>();
            observacionPrevia = "";
            // With primeraVez true, the first onAppearing downloads the unjustified stops whatever
            // the perdidaJustificada flag says.
            primeraVez = true;
            _maquinasMecanizadoService = new MaquinasMecanizadoService();
            var datMaq = new DatosMaquina(maq);
            navegacion = new NavegacionMaquina(datMaq, this);
            maquinasMenuService = new MaquinasMenuService();
            this.maquinaActual = maq;
            primerPlano = true;
            primeraVez = true;
            NombreEmpresa = GlobalObject.UserData.NombreEmpresa;
            Operario = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            Version_app = LangFile.Version + ": " + GlobalObject.UserData.versionApp;
            // With database id 7, both stop counters are labelled LangFile.Imputaciones; any other
            // id uses LangFile.Bonos.
            if (GlobalObject.UserData.IdDb == 7)
            {
                Label_bonos1 = LangFile.Imputaciones;
                Label_bonos2 = LangFile.Imputaciones;
            }
            else
            {
                Label_bonos1 = LangFile.Bonos;
                Label_bonos2 = LangFile.Bonos;
            }

            Justificar_paradas_app = maquinaActual.justificar_paradas_app;
        }
        /// <summary>
        /// Registers the four MessagingCenter handlers this screen reacts to. onAppearing
        /// unsubscribes before calling this, so repeated appearances leave one handler per message
        /// instead of stacking copies that would each run.
        /// </summary>
        public void subscribe2MessagingCenters()
        {
            // A MaquinaOffline sender asks for a full reload, which goes through
            // cargarDatosMaquinaOffline.
            MessagingCenter.Subscribe<MaquinaOffline>(this, "cargarDatosMaquinasOffline", (sender) =>
            {
                cargarDatosMaquinaOffline();
            });
            // The dispose message marks the screen as not in front and removes every subscription,
            // this one included. Later messages are then ignored until the next onAppearing
            // subscribes again.
            MessagingCenter.Subscribe<MaquinaOffline>(this, "dispose", (sender) =>
            {
                this.primerPlano = false;
                unsuscribeFromMessaginCenters();
            });
            MessagingCenter.Subscribe<prueba, string>(this, "finalizarMantenimiento", (sender, args)  =>
            {
                // A null reason becomes an empty string before the user is asked to end the
                // maintenance.
                string args2 = args ?? "";
                SeguroMant(args2);
            });
            // Parameter rows report edits through this message, and activarGuardar decides whether
            // the row's save button is enabled.
            MessagingCenter.Subscribe<MaquinasMecanizado, HMIParametrosClass>(this, "activarGuardar", (sender, args) =>
            {
                activarGuardar(args);
            });
        }
        /// <summary>
        /// Removes the same four subscriptions that subscribe2MessagingCenters registers. Called by
        /// onAppearing, onDisappearing and the dispose message.
        /// </summary>
        public void unsuscribeFromMessaginCenters()
        {
            MessagingCenter.Unsubscribe<MaquinaOffline>(this, "cargarDatosMaquinasOffline");
            MessagingCenter.Unsubscribe<prueba, string>(this, "finalizarMantenimiento");
            MessagingCenter.Unsubscribe<MaquinasMecanizado, HMIParametrosClass>(this, "activarGuardar");
            MessagingCenter.Unsubscribe<MaquinaOffline>(this, "dispose");
        }
        /// <summary>
        /// Runs onAppearing on a thread-pool task. Because onAppearing is async void, the awaited
        /// task completes when onAppearing reaches its first await, not when the reload ends.
        /// </summary>
        private async void cargarDatosMaquinaOffline()
        {
            await Task.Run(() => onAppearing());
        }
        /// <summary>
        /// Full load or reload of the screen, called when the page appears and after each
        /// successful state change. The order matters: old timers are cancelled and subscriptions
        /// reset, then parameters and unjustified stops are loaded, one awaited
        /// reloadAllDataMaquina fills the view, and only after that are the periodic timers started
        /// on the UI thread. Any exception clears IsBusy and skips the remaining steps, including
        /// starting the timers.
        /// </summary>
        public async void onAppearing()
		{
			try
			{
				// Cancelling first makes the timers from the previous call return false at their
				// next tick, because each timer checks the token it captured.
				cancellation?.Cancel();
				cancellation = new CancellationTokenSource();
				// The token is captured by the timer lambdas below. A later onAppearing replaces
				// cancellation, so each pair of timers stays tied to the call that created it.
				var token = cancellation.Token;
				unsuscribeFromMessaginCenters();
				subscribe2MessagingCenters();
				// The machine's HMI parameters are loaded for the polymer popup, and each row is
				// reset to an empty input. The stored value moves to valorAntiguo, the timestamp
				// becomes the device clock, the save button starts disabled, and primeraVez is set
				// so the first activarGuardar message for the row only arms it.
				maquinasParametros = await maquinasMenuService.getMaquinasParametrosByMaquina(maquinaActual.id);
				ItemsParametros = new ObservableCollection<HMIParametrosClass>();
				foreach (HMIParametrosClass param in maquinasParametros)
				{
					param.fecha = DateTime.Now;
					param.valorAntiguo = param.valor;
					param.valor = "";
					param.idOperario = FendaFen.Portable.Models.GlobalObject.UserData.Id;
					if (param.valor.ToString().Replace(',', '.') == null)
					{
						param.valor.ToString();
					}
					param.idMaquinas_parametros = param.id;
					param.guardarActivado = false;
					param.primeraVez = true;
					ItemsParametros.Add(param);
				}
				// The polymer button appears only when the machine has at least one parameter.
				if (maquinasParametros.Length == 0)
				{
					PolimeroVisible = false;
				}
				else
				{
					PolimeroVisible = true;
				}

				IsBusy = true;

				// Both foreground flags are set here. navegacion's flag drives the timers and the
				// page openers; the field drives the drawer handlers and the bonos checks.
				navegacion.setPrimerPlano(true);
				primerPlano = true;
				// Clearing hayPopUpAbierto lets ComprobarPerdidas navigate to the losses page
				// again.
				hayPopUpAbierto = false;

				// Spinners turned on before leaving for another page are switched off when the
				// screen comes back.
				PreparacionLoadingState(false);
				MantenimientoLoadingState(false);



				Stopwatch swParadasSinJustificar = Stopwatch.StartNew();
				/*
				 *	Con esto conseguimos coger los bonos cuando se cierra la ventana de Justificación (la que salta cuando se marca una parada sin justificar),
				 *	si esto no estuviera, la primera vez que se entra en la máquina, se coge efectivamente las paradas sin justificar, sin embargo si justificas estas paradas
				 *	y se vuelven a descargar, el número de Bonos sigue siendo el mismo (aunque ya no lo sean)
				 */
				bool eventoJustificado = false;
				if (Application.Current.Properties.ContainsKey("perdidaJustificada"))
				{
					eventoJustificado = (Boolean)Application.Current.Properties["perdidaJustificada"];
				}
				// The stops are downloaded on the first appearance, or when another screen has set
				// perdidaJustificada. Otherwise the list from the previous call is reused and only
				// its count is published again.
				if (primeraVez || eventoJustificado)
				{
					primeraVez = false;
					// The flag is reset before the download, so a later appearance downloads again
					// only if the flag is set once more.
					Application.Current.Properties["perdidaJustificada"] = false;
					listaParadasNoJustificadas = await maquinasMenuService.Get_paradasNoJustificadas(maquinaActual.id);
				}
				CantidadBonos = listaParadasNoJustificadas.data.Count;
				swParadasSinJustificar.Stop();

                // Awaited once, so the first set of data is in place before the timers start.
                await reloadAllDataMaquina();

				// The timers are started on the UI thread because onAppearing can run on a
				// thread-pool thread when it is reached through cargarDatosMaquinaOffline.
				Device.BeginInvokeOnMainThread(() =>
				{
					// Every 5 seconds, reload all data. Returning false ends the timer, which
					// happens when this call's token has been cancelled or navegacion reports the
					// screen is not in front. The reload is not awaited, so a slow response can
					// overlap the next tick.
					Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(5), () =>
					{
						var primerPlano = navegacion.getPrimerPlano();
						if (token.IsCancellationRequested)
						{
							return false;
						}
						if (primerPlano == false)
						{
							return false;
						}
						reloadAllDataMaquina();
						// At this point the local primerPlano is true, so returning it keeps the
						// timer running.
						return primerPlano;
					});

					// Every 30 seconds, refresh the unjustified stops and the bonos blocks through
					// getParadasNoJustificadas. The same stop conditions apply, plus a stop when
					// primeraVez is still true.
					Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(30), () =>
					{
						var primerPlano = navegacion.getPrimerPlano();
						if (token.IsCancellationRequested)
						{
							return false;
						}
						if (primeraVez == true)
						{
							return false;
						}
						if (primerPlano == false)
						{
							return false;
						}
						getParadasNoJustificadas();
						return primerPlano;
					});

					return;
				});
				// IsBusy is cleared as soon as the timer setup has been queued, not after the
				// first tick.
				IsBusy = false;
			}
			catch (Exception)
			{ 
				IsBusy = false;
			}
		}

		/// <summary>
		/// Downloads the unjustified stops and publishes their count, then chooses which bonos
		/// block is shown. Neither is shown when perdidas_hmi is false; the red block is shown when
		/// stops are pending and the screen is in front; the normal block is shown otherwise. With
		/// pending stops, Justificar_paradas_app set and no alert open, it asks ComprobarPerdidas
		/// to open the losses page. The foreground flag is read before the download, so it reflects
		/// the moment the tick fired.
		/// </summary>
		public async void getParadasNoJustificadas()
		{
			var primerPlano = navegacion.getPrimerPlano();
			listaParadasNoJustificadas = await maquinasMenuService.Get_paradasNoJustificadas(maquinaActual.id);
			CantidadBonos = listaParadasNoJustificadas.data.Count;
			if (maquinaActual.perdidas_hmi == false)
			{
				BloqueBonosIsVisible = false;
				BloqueBonosRojoIsVisible = false;
				return;
			}

			if (listaParadasNoJustificadas.data.Count > 0 & primerPlano == true)
			{
				BloqueBonosIsVisible = false;
				BloqueBonosRojoIsVisible = true;
				if (Justificar_paradas_app == true & alertaParadasNoJustificadasAbierto == false)
				{
					ComprobarPerdidas();
				}
				return;
			}
			BloqueBonosIsVisible = true;
			BloqueBonosRojoIsVisible = false;
		}
		/// <summary>
		/// Called when the page hides. It clears IsBusy and the primerPlano field and drops the
		/// subscriptions. The timers are not stopped here; they end on cancellation or when
		/// navegacion's foreground flag is false.
		/// </summary>
		public void onDisappearing()
		{
			IsBusy = false;
			primerPlano = false;
			unsuscribeFromMessaginCenters();
		}
		/// <summary>
		/// Switches the preparation block between loading and idle. true shows and runs both
		/// activity indicators and disables the grid so it cannot be tapped again; false does the
		/// reverse.
		/// </summary>
		public void PreparacionLoadingState(bool encendido)
		{
			PreparacionActIndIsEnabled = encendido;
			PreparacionActIndIsRunning = encendido;
			PreparacionActIndIsVisible = encendido;
			PreparacionActInd2IsEnabled = encendido;
			PreparacionActInd2IsRunning = encendido;
			PreparacionActInd2IsVisible = encendido;
			PreparacionGridIsEnabled = !encendido;
		}
		/// <summary>
		/// Same switch for the maintenance block, which has a single activity indicator.
		/// </summary>
		public void MantenimientoLoadingState(bool encendido)
		{
			MantenimientoActIndIsEnabled = encendido;
			MantenimientoActIndIsRunning = encendido;
			MantenimientoActIndIsVisible = encendido;
			MantenimientoGridIsEnabled = !encendido;
		}

		/// <summary>
		/// Fetches the machine record and the axis readings at the same time, then applies them
		/// through reloadDataMenuMaquina. If either fetch throws, the exception propagates and the
		/// menu step is skipped; when the 5-second timer calls this without awaiting, that
		/// exception goes unobserved. The returned 1 carries no information.
		/// </summary>
		public async Task<int> reloadAllDataMaquina()
		{
			await Task.WhenAll(reloadData(), CargarDatosEjesMaquina());
			reloadDataMenuMaquina();

			return 1;
		}
		/// <summary>
		/// Applies freshly fetched data to the screen. When the machine is in the execution state
		/// but has no order (empty or "-"), it shows the no-order alert and sets
		/// mostrarOFnoAsignada so later refreshes skip it. It then runs CargarDatos and
		/// comprobarObservacion; any exception in this sequence is swallowed.
		/// </summary>
		public void reloadDataMenuMaquina()
		{
			try
			{
				if ((string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-"))
					&& mostrarOFnoAsignada == false && maquinaActual.estadoNombre.Equals(LangFile.Ejecucion))
				{
					mostrarOFnoAsignada = true;
					// DisplayAlert is queued on the UI thread because this method can run on a
					// timer continuation.
					Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.MainPage.DisplayAlert(LangFile.OFNoAsignado, LangFile.OFNoAsignadoDesc, LangFile.Aceptar);
					});
				}
				else
				{
					if (!maquinaActual.nombrePrograma.Equals(maquinaActual.nombrePrograma))
					{
						mostrarOFnoAsignada = false;
					}
				}
				// CargarDatos is async void and returns at its first incomplete await, so
				// comprobarObservacion can run before CargarDatos has finished.
				CargarDatos();
				comprobarObservacion();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Recolours the observations block only when the note differs from observacionPrevia, the
		/// last note seen. A real note gets the first colour; "-" or an empty note brings back the
		/// constructor's colour. CargarDatos runs its own version of this check against the same
		/// observacionPrevia, so whichever check sees the change first recolours the block and the
		/// other finds the note unchanged. A null note makes Equals throw, and the empty catch
		/// leaves the colour as it was.
		/// </summary>
		private void comprobarObservacion()
		{
			try
			{
				if (!maquinaActual.observaciones.Equals(observacionPrevia))
				{
					observacionPrevia = maquinaActual.observaciones;
					if (!maquinaActual.observaciones.Equals("-") && !string.IsNullOrEmpty(maquinaActual.observaciones))
					{
						this.BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#80F35049");
					}
					else
					{
						this.BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#1e1f24");
					}
				}
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Replaces maquinaActualValores with the machine's current axis readings; the id is sent
		/// as a string. DibujarDatosEjesMaquina reads this list, so it must run after this has
		/// completed.
		/// </summary>
		public async Task<int> CargarDatosEjesMaquina()
		{
			maquinaActualValores = await _maquinasMecanizadoService.CargarDatosEjesMaquina(maquinaActual.id.ToString());
			return 1;
		}



		/// <summary>
		/// [NOMBRE: CAMBIO]                                                        *            
		/// [VERSION: v. 1.0.3]                                                     *            
		/// [SPRINT: 1]                                                             *   
		/// [CU: 2.0.]                                                              *            
		/// [FECHA: 30/07/2020]                                                     *            
		/// [DESCRIPCION: GUARDAR ULTIMA FECHA SERVIDOR]
		///			                             *            
		/// </summary>
		/// <returns></returns>
		public async Task<int> reloadData()
        {
            // Fetches the machine record and stores it in datosMaquinaHistorico, which CargarDatos
            // later copies onto maquinaActual. A null tiempoEjecucion is replaced by "-", and
            // horaServidor is reset to the server's clock so the elapsed times use server time,
            // not the device clock.
            MaquinaData data = await _maquinasMecanizadoService.recargarDatosMaquina(maquinaActual.id);
            if (data.tiempoEjecucion == null)
            {
                data.tiempoEjecucion = "-";
            }
            //Actualizamos la última fecha de la máquina por la 'hora' del servidor.
            horaServidor = Conversiones.stringToDate(data.horaServidor);
            //Nos ha llegado la máquina correctamente, exigimos el cambio.
            this.datosMaquinaHistorico = data;
            return 1;
        }

        /// <summary>
        /// Opens the losses page on the UI thread. It does nothing while a popup is open here
        /// (hayPopUpAbierto) or when GlobalObject.estoyEnBonos reports the user is already on that
        /// page. Called from getParadasNoJustificadas and CargarDatos whenever stops are pending.
        /// </summary>
        public async void ComprobarPerdidas()
        {
            if (hayPopUpAbierto == true)
            {
                return;
            }

            if (!GlobalObject.estoyEnBonos)
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        navegacion.navegarPerdidas();
                    });
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// [NOMBRE: LOTE]                                                        *            
        /// [VERSION: v. 1.0.3]                                                     *            
        /// [SPRINT: 1]                                                             *   
        /// [CU: 2.0.]                                                              *            
        /// [FECHA: 19/02/2021]                                                     *            
        /// [DESCRIPCION: SE HA HECHO USO DEL CACHE PARA CARGAR AL PRINCIPIO DE LA PAGINA
		///			     LOS DATOS DEL SERVICIO DE TRAER LOS DATOS DE LA MÁQUINA EN LUGAR DEL
		///				 SERVICIO DEL MENU
		///			     SE HA USADO TIMESPAN LOS DIAS HANDO DESAPARECIDO             *            
		/// </summary>
		/// <returns></returns>
        private async void CargarDatos()
        {
            // Copies the latest fetched record onto maquinaActual and recomputes everything the
            // screen shows. It runs only when datosMaquinaHistorico exists and has the same
            // machine id, so a record for another machine is ignored. Being async void, it keeps
            // running after reloadDataMenuMaquina returns. Any exception, including one from a
            // malformed time string, stops the rest silently and leaves the earlier values on
            // screen.
            try
            {
                if (this.datosMaquinaHistorico != null)
                {
                    if (this.datosMaquinaHistorico.id == maquinaActual.id)
                    {
                        // After copy, a new DatosMaquina is built from maquinaActual and handed to
                        // navegacion, so pages opened from here receive the new values.
                        maquinaActual.copy(datosMaquinaHistorico);
                        datosMaquina = new DatosMaquina(maquinaActual);
                        navegacion.setMaquina(datosMaquina);

                        // The photo popup is enabled only when an operation is loaded (idOperacion
                        // above 0).
                        PopUpFotoHabilitado = maquinaActual.idOperacion > 0;
                        // Redraws the axis charts with the readings loaded in this refresh.
                        DibujarDatosEjesMaquina();
                        //Formateo el texto de tiempo
                        DateTime horaini = Conversiones.stringToDate(maquinaActual.inicioPrograma);

                        // [NOMBRE: LOTE]
                        // EL TIEMPO DEL LOTE SE SACA DE LA HORA SERVIDOR MENOS LA HORA
                        // DEL COMIENZO DE ETAPA (O INICIO PROGRAMA SI ES OPERATIVIDAD)
                        horaServidor = horaServidor.AddSeconds(5);

                        // span is the server time, plus the 5 seconds added just above, minus the
                        // program start. Because reloadData resets horaServidor before each call
                        // here, the 5 seconds are added once per refresh and do not build up.
                        // tiempoEjecucion shows total hours: a span of 1 day 2 h 3 min 4 s becomes
                        // "26:03:04", with minutes and seconds padded to two digits and hours left
                        // unpadded.
                        TimeSpan span = horaServidor.Subtract(horaini);
                        TimeSpan span2 = span.Add(new TimeSpan(0, 0, 1));

                        // stringResult is the span plus one second, in hh:mm:ss. The hh part
                        // covers only the hours within a day; days are not part of stringResult.
                        string stringResult = span2.ToString(@"hh\:mm\:ss");
                        maquinaActual.tiempoEjecucion = string.Format("{0}:{1}:{2}", span.Days*24 +  span.Hours, span.Minutes.ToString("D2"), span.Seconds.ToString("D2"));


                        // Calculamos el porcentaje del tiempo

                        var tiempoEstimado = 0;

                        // When the estimated time parses to zero seconds, one second is added to
                        // the divisor below so it is not zero; otherwise nothing is added.
                        if (TimeSpan.Parse(maquinaActual.tiempoEstimado, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds == 0)
                        {
                            tiempoEstimado = 1;
                        }
                        else
                        {
                            tiempoEstimado = 0;
                        }
                        var porcentajee = 0.0;
                        // Example: stringResult "00:30:01" (1801 s) against tiempoEstimado
                        // "01:00:00" (3600 s) gives 1801 * 100 / 3600 ≈ 50.03, which
                        // Convert.ToInt32 shows as "50".
                        porcentajee = ( TimeSpan.Parse(stringResult, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds * 100) / (TimeSpan.Parse(maquinaActual.tiempoEstimado, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds + tiempoEstimado);
                        // The value becomes "99" when it is over 100 or when idProcesos_Tipo is
                        // anything other than 1, so the computed percentage appears only for that
                        // process type.
                        if (porcentajee > 100 || maquinaActual.idProcesos_Tipo != 1)
                        {
                            maquinaActual.porcentaje = "99";
                        }
                        else
                        {
                            maquinaActual.porcentaje = Convert.ToInt32(porcentajee).ToString();
                        }

                        // hasOperacion is derived here from idOperacion (above 0 means an
                        // operation is loaded), and most of the button rules below depend on it.
                        if (maquinaActual.idOperacion <= 0)
                        {
                            maquinaActual.hasOperacion = false;
                        }
                        else
                        {
                            maquinaActual.hasOperacion = true;
                        }

                        LabelNombreMaquina = maquinaActual.nombre;
                        LabelOF = maquinaActual._OF;
                        LabelCliente = maquinaActual.Cliente;
                        LabelPieza = maquinaActual.Pieza;
                        LabelParte = maquinaActual.Parte;
                        LabelOperacion = maquinaActual.Operacion;
                        LabelColada = maquinaActual.coladaHP;
                        LabelLote = maquinaActual.loteHP;
                        LabelPiezasTotales = maquinaActual.cantidad.ToString();
                        LabelContador = maquinaActual.contadorEstimado.ToString();
                        LabelManual = maquinaActual.hechas.ToString();
                        LabelMalas = maquinaActual.piezasAchatarradas.ToString();
                        LabelnPiezas = maquinaActual.hechasCantidad;
                        // The current-batch block is hidden for single-piece orders (cantidad 1).
                        EnsennarLoteActual = true;
                        if (maquinaActual.cantidad == 1)
                        {
                            EnsennarLoteActual = false;
                        }
                        LabelnSerie = maquinaActual.numeroSerieHP;
                        // labelVisibles must run after the labels above are set, because it reads
                        // them to set the Tiene* flags. TieneOf, set there, later chooses between
                        // the time charts and the placeholders.
                        labelVisibles();
                        LabelOperario = maquinaActual.Operario;
                        LabelMantenimiento = maquinaActual.textoMantenimiento;
                        // An empty tool name shows LangFile.Herramientas instead.
                        if (maquinaActual.nombreHerramienta == "")
                        {
                            LabelHerramienta = LangFile.Herramientas;
                        }
                        else
                        {
                            LabelHerramienta = maquinaActual.nombreHerramienta;
                        }
                        LabelPrograma = maquinaActual.nombrePrograma;

                        LabelNombre = "-";
                        LabelPorcentaje = maquinaActual.porcentaje;
                        if (LabelNombre.Equals(LangFile.Parada) || LabelNombre.Equals(LangFile.Mantenimiento))
                        {
                            if (!LabelNombre.Equals(maquinaActual.estadoNombre))
                            {
                                MantenimientoLoadingState(false);
                            }
                        }
                        // LabelNombre now holds the machine's state name. Its comparisons with
                        // LangFile.Mantenimiento below choose the maintenance title and whether
                        // the PDF button shows.
                        LabelNombre = maquinaActual.estadoNombre;
                        GridTEstIsVisible = true;
                        GridTPreIsVisible = true;
                        LabelNombreIsVisible = true;
                        LabelNombreTextColor = maquinaActual.colorEstado;
                        if (maquinaActual.excesoTemperatura == true)
                        {
                            this.IconoTermometroIsVisible = true;
                        }
                        else
                        {
                            this.IconoTermometroIsVisible = false;
                        }
                        LabelTiempo = maquinaActual.tiempoEjecucion;
                        // All six state donuts share the circuloEjecucionData series. The
                        // *ChartVisible flags copied next decide which of their frames are shown.
                        DonutChartEjeItemsSource = maquinaActual.circuloEjecucionData;
                        DonutChartParItemsSource = maquinaActual.circuloEjecucionData;
                        DonutChartPreItemsSource = maquinaActual.circuloEjecucionData;
                        DonutChartManItemsSource = maquinaActual.circuloEjecucionData;
                        DonutChartAlarItemsSource = maquinaActual.circuloEjecucionData;
                        DonutChartApaItemsSource = maquinaActual.circuloEjecucionData;
                        EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
                        ParFrameIsVisible = maquinaActual.paradaChartVisible;
                        PreFrameIsVisible = maquinaActual.preparacionChartVisible;
                        ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
                        AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
                        ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
                        ImagenEstadoImageSource = maquinaActual.imagenestado;

                        // The maintenance list is reloaded on every refresh.
                        // CantidadMantenimientos counts the entries whose colorVisible is set.
                        var b = await maquinasMenuService.obtenerMantenimientos(maquinaActual.id.ToString());
						mantenimientos = b;
                        CantidadMantenimientos = mantenimientos.Count(c => c.colorVisible);

                        // Scans the maintenances and stops at the first overdue one. Type 1 is
                        // overdue when fechaProximo is in the past, type 2 when tiempoRestante is
                        // negative, and type 3 when either holds; other type values are not
                        // checked. One overdue entry is enough to turn the grid red.
                        bool primeraCondicionANValida = false;
                        bool salirDelGrid = false;

                        foreach (itemMantenimiento man in mantenimientos)
                        {
                            switch (man.idTipoFechaTiempo)
                            {
                                case 1:
                                    //fecha
                                    if (DateTime.Now > man.fechaProximo)
                                    {
                                        primeraCondicionANValida = true;
                                        salirDelGrid = true;
                                    }
                                    break;
                                case 2:
                                    //tiempo restante
                                    if (man.tiempoRestante < 0)
                                    {
                                        primeraCondicionANValida = true;
                                        salirDelGrid = true;
                                    }
                                    break;
                                case 3:
                                    if (DateTime.Now > man.fechaProximo || man.tiempoRestante < 0)
                                    {
                                        primeraCondicionANValida = true;
                                        salirDelGrid = true;
                                    }
                                    break;
                            }
                            if (salirDelGrid == true)
                            {
                                break;
                            }
                        }

                        // In the maintenance state the title offers to finish the maintenance;
                        // otherwise it says whether any maintenance is pending. The red background
                        // follows the scan above whatever the state.
                        if (primeraCondicionANValida == false)
                        {
                            this.MantenimientoGridBackgroundRed = false;
                            if (LabelNombre.Equals(LangFile.Mantenimiento))
                            {
                                this.MantenimientoGridTitulo = LangFile.FinalizarMantenimiento;
                            }
                            else
                            {
                                this.MantenimientoGridTitulo = LangFile.NoMantenimientosPendientes;
                            }
                        }
                        else
                        {
                            this.MantenimientoGridBackgroundRed = true;
                            if (LabelNombre.Equals(LangFile.Mantenimiento))
                            {
                               this.MantenimientoGridTitulo = LangFile.FinalizarMantenimiento;
                            }
                            else
                            {
                                this.MantenimientoGridTitulo = LangFile.MantenimientosPendientes;
                            }
                        }

                        // The running maintenance is looked up by maquinaActual.idMantenimiento.
                        // The PDF button shows only while the state is maintenance and that entry
                        // has a PDF or a link; no match hides it.
                        this.mantenimientoSeleccionado = mantenimientos.ToList().Find(x => x.id == maquinaActual.idMantenimiento);
                        if (mantenimientoSeleccionado != null)
                        {
                            if (!string.IsNullOrEmpty(mantenimientoSeleccionado.PDF) || !string.IsNullOrEmpty(mantenimientoSeleccionado.link))
                            {
                                if (LabelNombre.Equals(LangFile.Mantenimiento))
                                {
                                    MantenimientoPDFIsVisible = true;
                                }
                                else
                                {
                                    MantenimientoPDFIsVisible = false;
                                }
                            }
                            else
                            {
                                MantenimientoPDFIsVisible = false;
                            }
                        }
                        else
                        {
                            MantenimientoPDFIsVisible = false;
                        }


                        // The finish/stop/scrap panel and its line buttons share one rule: an
                        // operation is loaded and either pieces are counted manually with
                        // asignarOperaciones_hmi on, or the machine is semi-automatic. The
                        // finish-piece button is also hidden for single-piece orders.
                        PanelTerminarPararAchatarrarIsVisible =
                            (maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual && maquinaActual.asignarOperaciones_hmi == true)
                            || (maquinaActual.semiAutomatica && maquinaActual.hasOperacion == true);
                        BloqueTerminarPararOperaciones_3lineaIsVisible =
                            (maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual && maquinaActual.asignarOperaciones_hmi == true)
                            || (maquinaActual.semiAutomatica && maquinaActual.hasOperacion == true);
                        BloqueTerminarPieza_3lineaIsVisible =
                            ((maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual && maquinaActual.asignarOperaciones_hmi == true) || (maquinaActual.semiAutomatica && maquinaActual.hasOperacion == true)) && !(maquinaActual.cantidad == 1);
                        BloqueAchatarrar_3lineaIsVisible =
                            (maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual && maquinaActual.asignarOperaciones_hmi == true)
                            || (maquinaActual.semiAutomatica && maquinaActual.hasOperacion == true);

                        // Next operation is offered when existeSiguiente is positive and the
                        // machine is not semi-automatic. Assigning operations is offered only when
                        // no operation is loaded and the HMI allows it.
                        BloqueSiguiente_OperacionIsVisible = maquinaActual.existeSiguiente > 0 && !maquinaActual.semiAutomatica;
                        BloqueAsignarOperacionesIsVisible = maquinaActual.hasOperacion == false && maquinaActual.asignarOperaciones_hmi == true;

                        FueraTaller_Menu_buttonIsVisible = false;

                        BloquePlanificadoIsVisible = maquinaActual.planificado_hmi;

                        // Preparation buttons are hidden when preparacion_hmi is off, and
                        // EnPreparacion is then left as it was. With idProcesos_Tipo 3 the
                        // finish-preparation grid shows and EnPreparacion is true; otherwise the
                        // start grid shows and EnPreparacion is false.
                        if (maquinaActual.preparacion_hmi == false)
                        {
                            PreparacionGridIsVisible = false;
                            TerminarPreparacionGridIsVisible = false;
                        }
                        else if (maquinaActual.idProcesos_Tipo == 3)
                        {
                            PreparacionGridIsVisible = false;
                            TerminarPreparacionGridIsVisible = true;
                            EnPreparacion = true;
                        }
                        else
                        {
                            PreparacionGridIsVisible = true;
                            TerminarPreparacionGridIsVisible = false;
                            EnPreparacion = false;
                        }


                        // Same note check as comprobarObservacion but with its own colour for the
                        // no-note case. It only acts if comprobarObservacion has not already
                        // stored this note in observacionPrevia.
                        if (maquinaActual.observaciones != null && !maquinaActual.observaciones.Equals(observacionPrevia))
                        {
                            observacionPrevia = maquinaActual.observaciones;
                            if (!maquinaActual.observaciones.Equals("-") && string.IsNullOrEmpty(maquinaActual.observaciones) == false)
                            {
                                BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#80F35049");
                            }
                            else
                            {
                                BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#99313139");
                            }
                        }
                        BloqueCalidadIsVisible = true;
                        CalidadVisible = maquinaActual.calidad_hmi;
                        // The quality flag is false when the operation has quality values and
                        // either none has been saved or validated yet, or the saved and validated
                        // counts differ. It is true otherwise, including for operations without
                        // quality checks. For example, 3 saved and 2 validated gives false; 3 and
                        // 3 gives true.
                        if (maquinaActual.operacionCalidad &&
                            (maquinaActual.numValoresCalidad > 0))
                        {
                            if ((maquinaActual.numValoresGuardadosCalidad == 0 && maquinaActual.numValoresValidadosCalidad == 0)
                                ||
                                (maquinaActual.numValoresGuardadosCalidad != maquinaActual.numValoresValidadosCalidad))
                            {
                                BloqueCalidadBackgroundColor = false;
                            }
                            else
                            {
                                BloqueCalidadBackgroundColor = true;
                            }
                        }
                        else
                        {
                            BloqueCalidadBackgroundColor = true;
                        }

                        // The photo block shows the image view when the operation already has a
                        // photo and the camera button when it has none. Both are hidden when
                        // camara_hmi is off. FuncionalidadCamaraDisponible is true when either
                        // view is shown.
                        if (maquinaActual.hayFotoOperacion)
                        {
                            BloqueImagenOperacionCamaraIsVisible = false;
                            BloqueImagenOperacionImagenIsVisible = true;
                        }
                        else
                        {
                            BloqueImagenOperacionCamaraIsVisible = true;
                            BloqueImagenOperacionImagenIsVisible = false;
                        }
                        if (maquinaActual.camara_hmi == false)
                        {
                            BloqueImagenOperacionCamaraIsVisible = false;
                            BloqueImagenOperacionImagenIsVisible = false;
                        }
                        FuncionalidadCamaraDisponible = BloqueImagenOperacionCamaraIsVisible | BloqueImagenOperacionImagenIsVisible;

                        // Same bonos rule as getParadasNoJustificadas, using the list from the
                        // last download; no new download happens here.
                        if (maquinaActual.perdidas_hmi == false)
                        {
                            BloqueBonosIsVisible = false;
                            BloqueBonosRojoIsVisible = false;
                        }
                        else if (listaParadasNoJustificadas.data.Count > 0 & primerPlano == true)
                        {
                            BloqueBonosIsVisible = false;
                            BloqueBonosRojoIsVisible = true;
                            if (Justificar_paradas_app == true & alertaParadasNoJustificadasAbierto == false)
                            {
                                ComprobarPerdidas();
                            }
                        }
                        else
                        {
                            BloqueBonosIsVisible = true;
                            BloqueBonosRojoIsVisible = false;
                        }


                        // Feature switches from the machine record show or hide each block
                        // directly.
                        HerramientaVisible = maquinaActual.herramientas_hmi;
                        CabezalVisible = maquinaActual.cabezal_hmi;
                        GestorDocumentalVisible = maquinaActual.gestorDocumental_hmi;
                        ObservacionVisible = maquinaActual.observaciones_hmi;
                        MantenimientosVisible = maquinaActual.mantenimiento_hmi;
                        

                        // Time figures are computed only when a program start is known. In that
                        // case the axis readings are fetched again and redrawn. With an order, the
                        // batch chart, the piece chart and the cycle and forecast figures are
                        // computed in that order, because each step reads values the one before it
                        // stored: ActualLote, ActualLoteSegundos and ActualPiezaSegundos. Without
                        // an order every time field gets a placeholder. Without a program start
                        // only the estimated and predicted labels are reset to "-".
                        if (string.IsNullOrEmpty(maquinaActual.inicioPrograma) == false)
                        {
                            await CargarDatosEjesMaquina();
                            DibujarDatosEjesMaquina();
                            var observa = maquinaActual.observaciones;
                            // An empty, null or "-" note shows LangFile.NoHayObservaciones in the
                            // popup text.
                            if (string.IsNullOrEmpty(maquinaActual.observaciones))
                            {
                                observa = LangFile.NoHayObservaciones;
                            }
                            if (string.IsNullOrEmpty(maquinaActual.observaciones) || maquinaActual.observaciones.Equals("-"))
                            {
                                observa = LangFile.NoHayObservaciones;
                            }
                            ObservacionText = observa;
                            if (TieneOf)
                            {
                                LabelTestimado = maquinaActual.tiempoEstimado;
                                LabelTpredicho = maquinaActual.tiempoPredictivo;
                                cargarGraficosTiemposLote();
                                cargarGraficosTiemposPieza();
                                calcularTiempoCicloYFin();
                            }
                            else
                            {
                                establecerLosTiempos();
                            }
                        }
                        else
                        {
                            LabelTestimado = "-";
                            LabelTpredicho = "-";
                        }


                        // Counts the visible buttons on the first row. Assignment and the
                        // finish/stop/scrap panel are each listed twice, so each counts as two
                        // slots. Example: assignment plus the start-preparation grid gives 2 + 1 =
                        // 3. The result ranges from 0 to 6.
                        bool[] listasBotones1linea = new bool[]{ 
                                BloqueAsignarOperacionesIsVisible, 
                                BloqueAsignarOperacionesIsVisible, 
                                PanelTerminarPararAchatarrarIsVisible, 
                                PanelTerminarPararAchatarrarIsVisible, 
                                PreparacionGridIsVisible,
                                TerminarPreparacionGridIsVisible};
                        AlturaBotonesFuncionalidadLinea1 = listasBotones1linea.Count( c => c == true);

                        // The second row counts quality and the two bonos blocks, from 0 to 3. The
                        // two bonos blocks were set as alternatives above, so at most one of them
                        // adds to this count.
                        bool[] listasBotones2linea = new bool[]{
                                CalidadVisible,
                                BloqueBonosIsVisible,
                                BloqueBonosRojoIsVisible};
                        AlturaBotonesFuncionalidadLinea2 = listasBotones2linea.Count(c => c == true);

                        // Forces a full garbage collection at the end of every refresh, which
                        // means every 5 seconds while the screen is in front.
                        GC.Collect();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets one visibility flag for each header field that is not an empty string. PosicionObs
        /// ends at the index of the last non-empty field, from 0 for the order to 7 for the serial
        /// number. Example: order and piece filled and everything else empty gives TieneOf and
        /// TienePieza true and PosicionObs 2. If every field is empty, PosicionObs keeps its
        /// previous value. A null label makes Equals throw, and CargarDatos' catch then stops the
        /// refresh.
        /// </summary>
        private void labelVisibles()
        {
            TieneOf = false;
            TieneCliente = false;
            TienePieza = false;
            TieneParte = false;
            TieneOperacion = false;
            TieneColada = false;
            TieneLote = false;
            TieneNSerie = false;

            if (!LabelOF.Equals(""))
            {
                TieneOf = true;
                PosicionObs = 0;
            }
            if (!LabelCliente.Equals(""))
            {
                TieneCliente = true;
                PosicionObs = 1;
            }
            if (!LabelPieza.Equals(""))
            {
                TienePieza = true;
                PosicionObs = 2;
            }
            if (!LabelParte.Equals(""))
            {
                TieneParte = true;
                PosicionObs = 3;
            }
            if (!LabelOperacion.Equals(""))
            {
                TieneOperacion = true;
                PosicionObs = 4;
            }
            if (!LabelColada.Equals(""))
            {
                TieneColada = true;
                PosicionObs = 5;
            }
            if (!LabelLote.Equals(""))
            {
                TieneLote = true;
                PosicionObs = 6;
            }
            if (!LabelnSerie.Equals(""))
            {
                TieneNSerie = true;
                PosicionObs = 7;
            }
            NoTieneOf = !TieneOf;
        }

		/// <summary>
		/// Reloads the parameters when the polymer popup opens. Each row is stamped with the server
		/// time from maquinaActual.horaServidor and gets a minimum date one day earlier. As in
		/// onAppearing, each row's value moves to valorAntiguo and the input is cleared. The popup
		/// is then sized to two thirds of the page in each direction and opened.
		/// </summary>
		private async void clickPolimero()
		{
			maquinasParametros = await maquinasMenuService.getMaquinasParametrosByMaquina(maquinaActual.id);
			ItemsParametros = new ObservableCollection<HMIParametrosClass>();
			foreach (HMIParametrosClass param in maquinasParametros)
			{
				param.fecha = DateTime.Parse(maquinaActual.horaServidor);
				param.fechaMinimo = DateTime.Parse(maquinaActual.horaServidor).AddDays(-1);
				param.valorAntiguo = param.valor;
				param.valor = "";
				param.idOperario = GlobalObject.UserData.Id;
				if (param.valor.ToString().Replace(',', '.') == null)
				{
					param.valor.ToString();
				}
				param.idMaquinas_parametros = param.id;
				param.guardarActivado = false;
				param.primeraVez = true;
				ItemsParametros.Add(param);
			}
			ContentContainer_polimerosWidthRequest = (Application.Current.MainPage.Width / 3) * 2;
			ContentContainer_polimerosHeightRequest = (Application.Current.MainPage.Height / 3) * 2;
			PopUpPolimeroIsOpen = true;
		}
		/// <summary>
		/// Closing the popup resets primeraVez on every row, so the first activarGuardar message
		/// after reopening only arms each row again.
		/// </summary>
		private void cerrarPolimero()
		{
			PopUpPolimeroIsOpen = false;
			foreach(HMIParametrosClass param in ItemsParametros)
			{
				param.primeraVez = true;
			}
		}

		/// <summary>
		/// Handles an edit report for one row and leaves rows with another id alone. If the
		/// reported parameter's primeraVez is false, the matching item's save flag follows
		/// isValido. If it is still true, only the matching item's primeraVez is cleared.
		/// </summary>
		private void activarGuardar(HMIParametrosClass param)
		{
			foreach (HMIParametrosClass item in ItemsParametros)
			{
				if(item.id == param.id && param.primeraVez == false)
				{
					if(param.isValido == true)
					{
						item.guardarActivado = true;
					}
					else
					{
						item.guardarActivado = false;
					}
				}
				else if(item.id == param.id)
				{
					item.primeraVez = false;
				}
				
			}
		}

		private void cerrarPopUpPolimero()
		{
			PopUpPolimeroAvisoIsOpen = false;
		}

		/// <summary>
		/// Before saving, checks every row. If any row's ultimaFecha is later than its fecha, it
		/// opens the warning popup, stores param in parametroActual and saves nothing. The popup
		/// uses one third of the page, through the observation popup size properties. Only when no
		/// row is newer is the parameter saved straight away.
		/// </summary>
		private void comprobarParametros(HMIParametrosClass param)
		{
			foreach (HMIParametrosClass item in ItemsParametros)
			{				
				// DateTime.Parse reads ultimaFecha with the device's current culture. fecha was
				// set by clickPolimero or onAppearing.
				if(DateTime.Parse(item.ultimaFecha) > item.fecha)
				{
					ContentContainer_observacionesWidthRequest = (Application.Current.MainPage.Width / 3);
					ContentContainer_observacionesHeightRequest = (Application.Current.MainPage.Height / 3);
					PopUpPolimeroAvisoIsOpen = true;
					this.parametroActual = param;
					return;
				}
			}
			insertarParametro(param);
		}

		/// <summary>
		/// Saves one parameter row. A null argument falls back to ParametroActual, the row
		/// comprobarParametros stored when it raised the warning. The save happens only when a row
		/// with the same id exists and the parameter's save flag is on. The item's flag is cleared
		/// before the service call, and the loop returns after the first match.
		/// </summary>
		private async void insertarParametro(HMIParametrosClass param)
		{
			PopUpPolimeroAvisoIsOpen = false;
			if (param == null)
			{
				param = this.ParametroActual;
			}
			foreach (HMIParametrosClass item in ItemsParametros)
			{
				if (item.id == param.id && param.guardarActivado == true)
				{
					item.guardarActivado = false;
					await maquinasMenuService.insertarHMIParametro(param);
					return;
				}
			}
		}

		/// <summary>
		/// Batch chart. Elapsed seconds are the absolute difference between program start and
		/// server time, plus tiempoAcumuladoOperacion, floored. calcularPorcentaje compares them
		/// with tiempoEstimadoSegundos, capped at 100. Example: start 10:00:00, server 10:30:00 and
		/// 600 s accumulated give 2400 s; against an estimate of 4800 s the chart shows 50%.
		/// calcularTiempoLote then stores the same elapsed time as text and as seconds.
		/// </summary>
		public void cargarGraficosTiemposLote()
        {
            var TiempoActual = Math.Floor(Math.Abs((DateTime.Parse(maquinaActual.inicioPrograma) - DateTime.Parse(maquinaActual.horaServidor)).TotalSeconds) + maquinaActual.tiempoAcumuladoOperacion);
            double porcentaje = calcularPorcentaje((int)TiempoActual, 100, Convert.ToInt32(maquinaActual.tiempoEstimadoSegundos), 1, true);
            PorcentajeLote = porcentaje.ToString() + "%";
            // The second slice is 100 minus the first, so the two slices sum to 100.
            Data = GetCategoricalDataLote(Convert.ToInt32(porcentaje), 100 - Convert.ToInt32(porcentaje));
            calcularTiempoLote();
        }
        /// <summary>
        /// Stores the elapsed batch time as seconds (ActualLoteSegundos) and as H:MM:SS text from
        /// hanPasadoTiempo, then derives Desviacion from the same seconds.
        /// cargarGraficosTiemposPieza and calcularTiempoCicloYFin read these values later, so this
        /// must run first.
        /// </summary>
        private void calcularTiempoLote()
        {
            double tiempoTotal = Math.Abs((DateTime.Parse(maquinaActual.inicioPrograma) - DateTime.Parse(maquinaActual.horaServidor)).TotalSeconds) + maquinaActual.tiempoAcumuladoOperacion;
            string tiempoTotalHHMMSS = hanPasadoTiempo(DateTime.Parse(maquinaActual.inicioPrograma), DateTime.Parse(maquinaActual.horaServidor), maquinaActual.tiempoAcumuladoOperacion);
            ActualLoteSegundos = (int)tiempoTotal;
            ActualLote = tiempoTotalHHMMSS;
            calcularDesviacion((int)tiempoTotal);
        }
        /// <summary>
        /// Piece chart. With no finished pieces, the piece time is the batch time. When the last
        /// piece's end is unknown ("-1" or null), only the text is copied from the batch and
        /// ActualPiezaSegundos keeps its previous value. Otherwise it is the seconds from the last
        /// piece's end to the server time. The text is then turned back into whole minutes,
        /// dropping the seconds, and compared with the estimate per piece.
        /// </summary>
        public void cargarGraficosTiemposPieza()
        {
            if (maquinaActual.hechas == 0)
            {
                ActualPieza = ActualLote;
                ActualPiezaSegundos = ActualLoteSegundos;
            }
            else if (maquinaActual.horaFinUltimaPieza == "-1" || maquinaActual.horaFinUltimaPieza == null)
            {
                ActualPieza = ActualLote;
            }
            else
            {
                var time1 = SharpCifs.Util.Sharpen.Extensions.GetTime(DateTime.Parse(maquinaActual.horaFinUltimaPieza));
                var time2 = SharpCifs.Util.Sharpen.Extensions.GetTime(DateTime.Parse(maquinaActual.horaServidor));
                // GetTime gives milliseconds, and dividing as long by 1000 truncates to whole
                // seconds. Example: last piece at 10:00:00 and server at 10:12:40 give 760 s and
                // "00:12:40".
                var d = Math.Floor((double)((time2 - time1) / 1000L));
                ActualPiezaSegundos = (int)Math.Abs(d); //diferencia en segundos
                ActualPieza = formatoHHmmSS((int)Math.Abs(d));
            }

            var tiempoPieza = 0;
            // Text containing "d" is read as the day-based format and anything else as HH:mm. Both
            // return minutes, which are multiplied back to seconds here. Example: "00:12:40" gives
            // 12 minutes, so 720 s.
            if (ActualPieza.Contains("d"))
            {
                tiempoPieza = tiempoFormatoDiasAMinutos(ActualPieza) * 60;
            }
            else
            {
                tiempoPieza = tiempoFormatoHorasAMinutos(ActualPieza) * 60;
            }
          
            // The target per piece is the batch estimate divided by cantidad and floored. Example:
            // 7200 s for 10 pieces gives 720 s, so the 720 s above shows as 100%.
            int porcentaje = (int)calcularPorcentaje(tiempoPieza, 100, (int)Math.Floor((double)maquinaActual.tiempoEstimadoSegundos / (double)maquinaActual.cantidad), 1, true);

            PorcentajePieza = porcentaje.ToString() + "%";
            DataPieza = GetCategoricalDataLote(Convert.ToInt32(porcentaje), 100 - Convert.ToInt32(porcentaje));
        }
        /// <summary>
        /// Cycle and forecast figures, built from the values the two chart methods stored. Worked
        /// example: cantidad 10, hechas 4, ActualLoteSegundos 3600 and tiempoEstimadoSegundos 7200.
        /// The real cycle is 900 s ("00:15:00") against a target of 720 s, so the deviation is 180
        /// s, shown as "-00:03:00". With 6 pieces left, the expected finish is 5400 s ("01:30:00"),
        /// and the finish deviation is 5400 - 43200 = -37800 s, shown as "+10:30:00".
        /// </summary>
        public void calcularTiempoCicloYFin()
        {

            int tiempolote = 0;
            if (maquinaActual.hechas > 0)
            {
                if (maquinaActual.horaFinUltimaPieza != "-1" || maquinaActual.horaFinUltimaPieza != null)
                {
                    // The cycle time is the batch time spread over the finished pieces, truncated
                    // to whole seconds.
                    tiempolote = (int)(ActualLoteSegundos / maquinaActual.hechas);
                    LabelTiempoCiclo = formatoHHmmSS(tiempolote);
                }
                else
                {
                    tiempolote = (int)((ActualLoteSegundos - ActualPiezaSegundos) / maquinaActual.hechas);
                    LabelTiempoCiclo = formatoHHmmSS(tiempolote);
                }
            }
            else
            {
                // With no finished pieces, the current piece time is used as the cycle time.
                tiempolote = ActualPiezaSegundos;
                LabelTiempoCiclo = ActualPieza;
            }

            int tiempoCicloTotal = tiempolote;
            // The target cycle is the batch estimate divided by cantidad, using integer division.
            // With cantidad 0 the real cycle is used as the target, which gives a zero deviation.
            if (maquinaActual.cantidad != 0)
            {
                tiempoCicloTotal = maquinaActual.tiempoEstimadoSegundos / maquinaActual.cantidad;
            }
            int desviacionCiclo = tiempolote - tiempoCicloTotal;

            // A positive deviation (slower than the target) is shown with "-"; zero or a negative
            // one is shown with "+" and the absolute value.
            if (desviacionCiclo > 0)
            {
                DesviacionCiclo = "-" + formatoHHmmSS(desviacionCiclo);
            }
            else
            {
                DesviacionCiclo = "+" + formatoHHmmSS(-desviacionCiclo);
            }
            int piezasRestantes = (int)(maquinaActual.cantidad - maquinaActual.hechas);
            // If more pieces are finished than ordered, one remaining piece is assumed. Exactly
            // zero remaining stays zero, which makes the forecast 0 and leads to the -1 branch
            // below.
            if (piezasRestantes < 0)
            {
                piezasRestantes = 1;
            }
            int finPrevisto = piezasRestantes * tiempolote;
            LabelFinPrevisto = formatoHHmmSS(finPrevisto);
            int desvio = 0;
            // The finish deviation compares the forecast with tiempoEstimadoSegundos times the
            // remaining pieces. When that product is 0 the deviation stays 0 and shows
            // "+00:00:00".
            if (maquinaActual.tiempoEstimadoSegundos * piezasRestantes != 0)
            {
                desvio = finPrevisto - (maquinaActual.tiempoEstimadoSegundos * piezasRestantes);

            }
            if (desvio > 0)
            {
                DesvioFinPrevisto = "-" + formatoHHmmSS(desvio);
            }
            else
            {
                DesvioFinPrevisto = "+" + formatoHHmmSS(-desvio);
            }
            if (maquinaActual.tiempoEstimadoSegundos * piezasRestantes != 0)
            {
                // The forecast as a percentage of that product, truncated and clamped to 0–100.
                // The red slice is this share and the other slice is the rest. In the example,
                // 5400 / 43200 is 12.5, truncated to 12: red 12, other 88, label "12%".
                PorcentajeDesviacionFinPrevisto = (int)((double)finPrevisto / (maquinaActual.tiempoEstimadoSegundos * piezasRestantes) * 100);
                if (PorcentajeDesviacionFinPrevisto > 100)
                {
                    PorcentajeDesviacionFinPrevisto = 100;
                }
                else if (PorcentajeDesviacionFinPrevisto < 0)
                {
                    PorcentajeDesviacionFinPrevisto = 0;
                }
                PorcentajeDesviacionGraficoRojo = PorcentajeDesviacionFinPrevisto;
                PorcentajeDesviacionGrafico = 100 - PorcentajeDesviacionFinPrevisto;
                PorcentajeDesviacionFinPrevistoFormato = PorcentajeDesviacionGraficoRojo.ToString() + "%";
            }
            else
            {
                // -1 marks that no percentage could be computed; the check below then fills the
                // non-red slice completely.
                PorcentajeDesviacionFinPrevisto = -1;
            }
            if (PorcentajeDesviacionFinPrevisto == -1)
            {
                PorcentajeDesviacionGrafico = 100;
                PorcentajeDesviacionGraficoRojo = 0;
            }

        }
        /// <summary>
        /// Returns valor as a percentage of de, scaled by sobre (both calls pass 100) and rounded
        /// to a whole number; with limitado the result is capped at sobre. When de is 0, the result
        /// is sobre if valor is positive and limitado is set, and 0 otherwise. The final clamp
        /// keeps the result from ever being negative. Examples: valor 2400 with de 4800 gives 50;
        /// valor 9000 with de 4800 and limitado gives 100.
        /// </summary>
        private double calcularPorcentaje(int valor, int sobre, int de, int decimales, bool limitado)
        {
            double returnable = 0;
            if (de != 0)
            {
                int decimalmultiplier = 10 ^ decimales;

                double ret = (valor * sobre * decimalmultiplier) / de;
                ret = Math.Round(ret);
                if (ret > sobre * decimalmultiplier && limitado)
                {
                    ret = sobre * decimalmultiplier;
                }
                returnable = Math.Round((ret / decimalmultiplier));
            }
            else if (valor > 0 & limitado)
            {
                returnable = sobre;
            }
            else if (!limitado)
            {
                returnable = -1;
            }
            if (returnable < 0)
            {
                returnable = 0;
            }
            return returnable;
        }
        /// <summary>
        /// Whole days between the two dates plus tiempo seconds, floored. Example: a total of 90000
        /// s gives 1.
        /// </summary>
        private double hanPasadoDias(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            return Math.Floor((Math.Abs((ahora - fechaOrig).TotalSeconds) + tiempo) / 86400);
        }
        /// <summary>
        /// Formats the absolute difference between the two dates, plus tiempo seconds, as HH:MM:SS.
        /// Hours do not wrap at 24, each part is padded to two digits, and the floors drop
        /// fractional seconds. Examples: 3725 s gives "01:02:05"; 90000 s gives "25:00:00".
        /// </summary>
        private string hanPasadoTiempo(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            double tiempoTotalMenosDias = Math.Abs((fechaOrig - ahora).TotalSeconds) + tiempo;
            int hoursRoundDown = (int)Math.Floor(tiempoTotalMenosDias / 3600);
            double tiempoTotalMenosDiasMenosHH = tiempoTotalMenosDias - hoursRoundDown * 3600;
            int minutesRoundDown = (int)Math.Floor(tiempoTotalMenosDiasMenosHH / 60) % 60;
            double f = (tiempoTotalMenosDiasMenosHH - minutesRoundDown * 60);
            int secondsRoundDown = (int)Math.Floor(f) % 60;
            string retorno = "";
            if (hoursRoundDown < 10)
            {
                retorno = retorno + "0" + hoursRoundDown;
            }
            else
            {
                retorno += hoursRoundDown;
            }
            retorno += ":";
            if (minutesRoundDown < 10)
            {
                retorno = retorno + "0" + minutesRoundDown;
            }
            else
            {
                retorno += minutesRoundDown;
            }
            retorno += ":";
            if (secondsRoundDown < 10)
            {
                retorno = retorno + "0" + secondsRoundDown;
            }
            else
            {
                retorno += secondsRoundDown;
            }
            return retorno;
        }
        /// <summary>
        /// Desviacion is the estimate minus the elapsed batch time. Time still left under the
        /// estimate is shown with "-"; time over it, or exactly on it, with "+". Example: with an
        /// estimate of 3600 s, 3000 s elapsed gives "-00:10:00" and 4000 s elapsed gives
        /// "+00:06:40".
        /// </summary>
        private void calcularDesviacion(int tiempo)
        {
            int result = Convert.ToInt32(maquinaActual.tiempoEstimadoSegundos) - tiempo;
            if (result > 0)
            {
                Desviacion = "-" + formatoHHmmSS(result);
            }
            else
            {
                Desviacion = "+" + formatoHHmmSS(-result);
            }
        }
        /// <summary>
        /// Converts text of the form "Nd HHh" into minutes. The first space-separated token without
        /// its "d" gives days, and the second without "h" gives hours. If the text contains a
        /// colon, the hours come instead from the part before the first colon of the third token.
        /// Minutes within the hour are not counted. Example: "2d 05h" gives 2 * 1440 + 5 * 60 =
        /// 3180. Too few tokens throw IndexOutOfRangeException.
        /// </summary>
        private int tiempoFormatoDiasAMinutos(string tiempo)
        {
            string[] splitted = tiempo.Split(' ');
            int minDias = Convert.ToInt32(splitted[0].Replace("d", "")) * 24 * 60;
            int minHoras = 0;
            if (tiempo.Contains(":"))
            {
                var op = splitted[2];
                minHoras = Convert.ToInt32(op.Split(':')[0]) * 60;
            }
            else
            {
                minHoras = Convert.ToInt32(splitted[1].Replace("h", "")) * 60;
            }
            return minDias + minHoras;
        }
        /// <summary>
        /// Reads "HH:mm" or "HH:mm:ss" as hours * 60 + minutes and ignores the seconds. Example:
        /// "01:25:40" gives 85. Hours of 24 or more, as hanPasadoTiempo produces, are accepted.
        /// </summary>
        private int tiempoFormatoHorasAMinutos(string tiempo)
        {
            string[] splitted = tiempo.Split(':');
            int hora = Convert.ToInt32(splitted[0]) * 60;
            int minuto = Convert.ToInt32(splitted[1]);
            return hora + minuto;
        }
        /// <summary>
        /// Placeholder values used when a program has started but no order is loaded. Every time
        /// gets dashes, every deviation "+00:00:00", and both charts go back to 0 done and 100
        /// remaining. LabelTpredicho is left unchanged.
        /// </summary>
        private void establecerLosTiempos()
        {
            PorcentajePieza = "-";
            DataPieza = GetCategoricalDataLote(0, 100);
            ActualPieza = "--:--:--";
            PorcentajeLote = "-";
            Data = GetCategoricalDataLote(0, 100);
            ActualLote = "--:--:--";
            Desviacion = "+00:00:00";
            LabelTestimado = "--:--:--";
            LabelTiempoCiclo = "--:--:--";
            DesviacionCiclo = "+00:00:00";
            LabelFinPrevisto = "--:--:--";
            DesvioFinPrevisto = "+00:00:00";
            PorcentajeDesviacionGrafico = 0;
            PorcentajeDesviacionGraficoRojo = 0;
        }
        /// <summary>
        /// Splits a count of seconds into hours (not wrapped at 24), minutes and seconds, each
        /// padded by addZero. Example: 3725 gives "01:02:05". The deviation code always passes the
        /// absolute value here.
        /// </summary>
        private string formatoHHmmSS(int segundos)
        {
            int time = segundos;
            int hours = time / 3600;
            int minutes = (time - (hours * 3600)) / 60;
            int seconds = time - ((hours * 3600) + (minutes * 60));
            return addZero(hours) + ":" + addZero(minutes) + ":" + addZero(seconds);
        }
        /// <summary>
        /// Formats seconds as "Nd HHh". Example: 93600 gives "1d 02h", the colon-free form that
        /// tiempoFormatoDiasAMinutos parses.
        /// </summary>
        private string formatoDHH(int segundos)
        {
            int time = segundos;
            int days = time / 86400;
            int hours = (time - (days * 86400)) / 3600;
            return days + "d " + addZero(hours) + "h";
        }
        /// <summary>
        /// Adds a leading zero to one-character numbers: 5 gives "05", while 12 and 125 stay as
        /// they are.
        /// </summary>
        private string addZero(int number)
        {
            if (number.ToString().Length == 1)
            {
                return "0" + number;
            }
            else
            {
                return number.ToString();
            }
        }

        /// <summary>
        /// Fills the axis labels and the three donut series from the entries flagged principal in
        /// maquinaActualValores. Each gauge is a percentage capped at 100. The spindle gauge is rpm
        /// over the fmax–fmin range; the potentiometers are their readings over potenMax and
        /// potenMax2. A zero range or maximum leaves the percentage at 0. Example: rpm 1500 with
        /// fmin 0 and fmax 6000 gives 25, so the chart gets 25 and 75. With several principal
        /// entries, the last one sets the labels and the bound series.
        /// </summary>
        public void DibujarDatosEjesMaquina()
        {
            if (maquinaActualValores != null)
                if (maquinaActualValores.data != null)
                    for (var i = 0; i < maquinaActualValores.data.Count; i++)
                    {
                        if (maquinaActualValores.data[i].principal == true)
                        {
                            double porcentaje = 0;
                            //Eje Medida
                            if (maquinaActualValores.data[i].fmax - maquinaActualValores.data[i].fmin != 0)
                            {
                                porcentaje = (maquinaActualValores.data[i].rpm * 100) / (maquinaActualValores.data[i].fmax - maquinaActualValores.data[i].fmin);
                            }
                            ViewModel_ChartEjes vm;
                            if (porcentaje > 100)
                            {
                                vm = new ViewModel_ChartEjes(100, 0);
                            }
                            else
                            {
                                vm = new ViewModel_ChartEjes(Convert.ToInt32(porcentaje), 100 - Convert.ToInt32(porcentaje));
                            }
                            // The series are kept on the entry itself so the second loop below can
                            // bind them to the chart properties.
                            maquinaActualValores.data[i].circuloCabezalAvance = vm.Data;
                            LabelrpmValue = maquinaActualValores.data[i].rpm.ToString();
                            LabelfeedValue = maquinaActualValores.data[i].posactual.ToString();
                            LabelTemperaturaValue = maquinaActualValores.data[i].temp.ToString() + "º";
                            LabelPotenciaValue = maquinaActualValores.data[i].consumo.ToString() + "kw";

                            double porcentaje2 = 0;
                            //Potenciometro 1
                            if (maquinaActualValores.data[i].potenMax != 0)
                            {
                                porcentaje2 = (maquinaActualValores.data[i].potenciometro * 100) / maquinaActualValores.data[i].potenMax;
                            }
                            ObservableCollection<CategoricalData> _poten1Valor;
                            if (porcentaje2 > 100)
                            {
                                _poten1Valor = GetCategoricalData(100, 0);
                            }
                            else
                            {
                                _poten1Valor = GetCategoricalData(Convert.ToInt32(porcentaje2), 100 - Convert.ToInt32(porcentaje2));
                            }
                            maquinaActualValores.data[i].circuloPoten1 = _poten1Valor;
                            LabelrpmValueP1 = maquinaActualValores.data[i].potenciometro.ToString();

                            double porcentaje3 = 0;
                            //Potenciometro 2
                            if (maquinaActualValores.data[i].potenMax2 != 0)
                            {
                                porcentaje3 = (maquinaActualValores.data[i].potenciometro2 * 100) / maquinaActualValores.data[i].potenMax2;
                            }
                            ObservableCollection<CategoricalData> _poten2Valor;
                            if (porcentaje3 > 100)
                            {
                                _poten2Valor = GetCategoricalData(100, 0);
                            }
                            else
                            {
                                _poten2Valor = GetCategoricalData(Convert.ToInt32(porcentaje3), 100 - Convert.ToInt32(porcentaje3));
                            }
                            maquinaActualValores.data[i].circuloPoten2 = _poten2Valor;
                            LabelrpmValueP2 = maquinaActualValores.data[i].potenciometro2.ToString();
                        }
                    }
            //Asigno los valores usados en el Gráfico
            if (maquinaActualValores != null && maquinaActualValores.data != null)
            {
                // Second pass: copies the principal entry's three series to the bound chart
                // properties.
                for (var i = 0; i < maquinaActualValores.data.Count; i++)
                {
                    if (maquinaActualValores.data[i].principal == true)
                    {
                        DonutChartCabezalItemsSource = maquinaActualValores.data[i].circuloCabezalAvance;
                        DonutChartPot1ItemsSource = maquinaActualValores.data[i].circuloPoten1;
                        DonutChartPot2ItemsSource = maquinaActualValores.data[i].circuloPoten2;
                    }
                }
            }
        }
        /// <summary>
        /// Confirms the piece-count popup. It closes the popup, then finishes the current operation
        /// with the three entered counts: Ntry_PiezasTerminadas, Ntry_PiezasAchatarradas and
        /// Ntry_PiezasApartadas, in that order. Only if that succeeds does it assign the next
        /// operation with the colada, lote and serial values. Those values are read into locals
        /// before the first await, so a refresh that changes maquinaActual in the meantime does not
        /// change them.
        /// </summary>
        private async void GuardarConteo()
        {
            Popup_conteoOpen = false;
            hayPopUpAbierto = false;
            IsBusy = true;
            int contadorEstimado = Ntry_PiezasTerminadas;
            int contadorPiezasManuales = Ntry_PiezasAchatarradas;
            int contadorPiezasMalas = Ntry_PiezasApartadas;
            int idOperacionActual = maquinaActual.idOperacion;
            int idOperacionSiguiente = maquinaActual.existeSiguiente;
            string colada = maquinaActual.coladaHP;
            string lote = maquinaActual.loteHP;
            string numeroSerie = maquinaActual.numeroSerieHP;

            DatosMaquina datos = new DatosMaquina(maquinaActual);
            if (await maquinasMenuService.FinalizarOperacion_Ejecutar(contadorEstimado, contadorPiezasManuales, contadorPiezasMalas, datos))
            {
                await maquinasMenuService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, datos);
            }
            IsBusy = false;
        }
        /// <summary>
        /// Asks for confirmation, then starts (poner true) or ends (poner false) the preparation
        /// state. Starting sends state "3" with LangFile.Preparacion, the current operation, the
        /// program and maintenance id "0". A result of 1 restores the chart frames, sets
        /// EnPreparacion and calls onAppearing to reload; any other result shows the start error.
        /// Ending is passed to stopEstadoPreparacion. A cancelled dialog changes nothing.
        /// </summary>
        public async void SeguroPrep(bool poner)
        {
            if (poner)
            {
                if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroPonerPrep, LangFile.Aceptar, LangFile.Cancelar))
                {
                    PreparacionLoadingState(true);
                    DateTime fechaDef = new DateTime(1950, 1, 1, 0, 0, 0);
                    DateTime fecha = DateTime.Now;
                    if (await maquinasMenuService.asignarEstado(maquinaActual.id,
                        "3",
                        LangFile.Preparacion,
                        fechaDef,
                        fecha,
                        maquinaActual.idOperacion.ToString(),
                        "-1",
                        "-1",
                        maquinaActual.nombrePrograma,
                        maquinaActual.puestoOffline,
                        "0",// preparacion id mantenimiento 0
                        fecha,
                        4,
                        false) == 1) { //es una operación manual?
                        EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
                        ParFrameIsVisible = maquinaActual.paradaChartVisible;
                        ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
                        AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
                        ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
                        PreFrameIsVisible = true;
                        EnPreparacion = true;
                        PreparacionLoadingState(false);
                        // onAppearing reloads the whole screen and restarts the timers with a new
                        // token, which cancels the current ones.
                        onAppearing();
                    }
                    else {
                        Device.BeginInvokeOnMainThread(() => {
                            Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionIni, LangFile.Aceptar);
                        });
                        PreparacionLoadingState(false);
                    }
                }
            }
            else
            {
                if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarPrep, LangFile.Aceptar, LangFile.Cancelar))
                {
                    PreparacionLoadingState(true);
                    stopEstadoPreparacion(false);
                }
            }
        }
        /// <summary>
        /// Ends preparation by setting the Parada state. The second argument is "1" for offline
        /// stations and "-1" otherwise, and the maintenance id is idMantenimientoPredefinido. On
        /// result 1 it restores the frame visibility from the machine record, clears EnPreparacion
        /// and reloads through onAppearing. Otherwise it shows the preparation-end error. The
        /// spinner is turned off in both cases.
        /// </summary>
        private async void stopEstadoPreparacion(bool offline)
        {
            DateTime fechaDef = new DateTime(1950, 1, 1, 0, 0, 0);
            DateTime fecha = DateTime.Now;
            var puestoOffline = "-1";
            if (maquinaActual.puestoOffline == true)
            {
                puestoOffline = "1";
            }
            if (await maquinasMenuService.asignarEstado(maquinaActual.id,
                puestoOffline,
                LangFile.Parada,
                fechaDef,
                fecha,
                maquinaActual.idOperacion.ToString(),
                "-1",
                maquinaActual.idProceso.ToString(),
                maquinaActual.nombrePrograma,
                maquinaActual.puestoOffline,
                idMantenimientoPredefinido.ToString(),
                DateTime.Now,
                4,
                false) == 1) { //es una operación manual?
                EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
                ParFrameIsVisible = maquinaActual.paradaChartVisible;
                PreFrameIsVisible = maquinaActual.preparacionChartVisible;
                ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
                AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
                ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
                EnPreparacion = false;
                PreparacionLoadingState(false);
                onAppearing();
            }
            else {
                PreparacionLoadingState(false);
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionFin, LangFile.Aceptar);
                });
            }
        }
        /// <summary>
        /// Handles the finalizarMantenimiento message. After confirmation it ends the maintenance
        /// with the given reason and closes the top modal page. estadoStop is not awaited, so the
        /// page is closed while the request is still running.
        /// </summary>
        public async void SeguroMant(string motivoMantenimiento)
        {
            if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarMant, LangFile.Aceptar, LangFile.Cancelar))
            {
                MantenimientoLoadingState(false);
                estadoStop("0", motivoMantenimiento);
                Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }
        /// <summary>
        /// Ends the current state through terminarEstado with the Parada name, passing
        /// idOperacionManual and the reason. On result 1 it restores the frame visibility and
        /// reloads through onAppearing; any other result shows nothing.
        /// </summary>
        private async void estadoStop(string offline, string motivoMantenimiento = "")
        {
            DateTime fechaDef = new DateTime(1950, 1, 1, 0, 0, 0);
            DateTime fecha = DateTime.Now;
            if (await maquinasMenuService.terminarEstado(maquinaActual.id,
                "-1",
                LangFile.Parada,
                fechaDef,
                fecha,
                maquinaActual.idOperacion.ToString(),
                "-1",
                maquinaActual.idProceso.ToString(),
                maquinaActual.nombrePrograma,
                maquinaActual.puestoOffline,
                idMantenimientoPredefinido.ToString(),
                DateTime.Now,
                4,
                maquinaActual.idOperacionManual,
                motivoMantenimiento) == 1) {
                EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
                ParFrameIsVisible = maquinaActual.paradaChartVisible;
                PreFrameIsVisible = maquinaActual.preparacionChartVisible;
                ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
                AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
                ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
                onAppearing();
            }
        }

        /// <summary>
        /// Opens the maintenance assignment page as a modal, except when idProcesos_Tipo is 4. It
        /// reads navegacion's foreground flag and clears primerPlano; if the screen was not in
        /// front, it returns before the spinner or the push.
        /// </summary>
        private async void MarcarMantenimiento()
        {
            IsBusy = true;
            if (maquinaActual.idProcesos_Tipo != 4)
            {
                var estabaEnPrimerPlano = navegacion.getPrimerPlano();
                primerPlano = false;
                if (estabaEnPrimerPlano == false)
                {
                    return;
                }
                MantenimientoLoadingState(true);
                MantenimientosAsignar pagina = new MantenimientosAsignar(maquinaActual.nombre, maquinaActual.id, maquinaActual.puestoOffline);
                NavigationPage.SetHasNavigationBar(pagina, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Leaves the machine screen. Clearing navegacion's foreground flag makes both timers
        /// return false at their next tick. On iOS a volviendoAtras message is sent before the
        /// modal is closed without animation.
        /// </summary>
        private void IrAMaquinas()
        {
            navegacion.setPrimerPlano(false);
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Chooses the preparation action. With no order (empty or "-") and idProcesos_Tipo 3, it
        /// offers to end preparation. With no order and any other type, it starts the spinner and
        /// opens order assignment in "preparacion" mode. With an order, it offers to start
        /// preparation, or to end it when idProcesos_Tipo is 3.
        /// </summary>
        private void AbrirPreparacion()
        {
            if ((string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-")) && maquinaActual.idProcesos_Tipo == 3)
            {
                SeguroPrep(false);
                return;
            }
            if (string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-"))
            {
                PreparacionLoadingState(true);
                navegacion.navegarAsignarOF("preparacion");
                return;
            }
            if (maquinaActual.idProcesos_Tipo != 3)
            {
                SeguroPrep(true);
            }
            else
            {
                SeguroPrep(false);
            }
        }

        /// <summary>
        /// Scraps one piece after confirmation. foto64 is cleared first so the next camera tap
        /// loads the photo from the server again. The activity indicator runs while achatarrarPieza
        /// is in progress.
        /// </summary>
        public async void AchatarrarPieza()
        {
            foto64 = "";
            if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroAchatarrar, LangFile.Aceptar, LangFile.Cancelar))
            {
                AchatarrarActIndIsEnabled = true;
                AchatarrarActIndIsRunning = true;
                int resultado = await maquinasMenuService.achatarrarPieza(maquinaActual.idHistoricoOperaciones, maquinaActual.puestoOffline, maquinaActual.id, maquinaActual.idOperacion, maquinaActual.idProceso, true);
                if (resultado == 1 || resultado == 0)
                {
                    AchatarrarActIndIsEnabled = false;
                    AchatarrarActIndIsRunning = false;
                }
            }
        }

        /// <summary>
        /// Moves to the next operation. When none of serial number, colada or lote is requested, it
        /// opens the count popup and GuardarConteo finishes the work with the counts entered there.
        /// Otherwise it finishes the current operation with counts 1, 0, 0 and assigns the next one
        /// at once, again only if finishing succeeded.
        /// </summary>
        private async void SiguienteOperacion()
        {
            foto64 = "";
            IsBusy = true;
            int idOperacionActual = maquinaActual.idOperacion;
            int idOperacionSiguiente = maquinaActual.existeSiguiente;
            string colada = maquinaActual.coladaHP;
            string lote = maquinaActual.loteHP;
            string numeroSerie = maquinaActual.numeroSerieHP;
            if (!maquinaActual.solicitar_N_Serie && !maquinaActual.solicitar_Colada && !maquinaActual.solicitar_Lote)
            {
                // hayPopUpAbierto keeps ComprobarPerdidas from navigating away while the count
                // popup is open.
                Popup_conteoOpen = true;
                hayPopUpAbierto = true;
            }
            else
            {
                DatosMaquina datos = new DatosMaquina(maquinaActual);
                if (await maquinasMenuService.FinalizarOperacion_Ejecutar(1, 0, 0, datos))
                {
                    await maquinasMenuService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, datos);
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Opens Cambioplaca for the machine if navegacion reports the screen in front; primerPlano
        /// is cleared before the push.
        /// </summary>
        private async void AbrirCambioPlaca()
        {
            var estabaEnPrimerPlano = navegacion.getPrimerPlano();
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            Cambioplaca pagina = new Cambioplaca(maquinaActual);
            NavigationPage.SetHasNavigationBar(pagina, true);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        /// <summary>
        /// Opens the HMI page that matches tipo_maquina. NormalMachine, ExtrusionMachines,
        /// PrintingMachines, InjectionMachines and InductionOvens each have their own page; any
        /// other type pushes nothing. As with the other openers, the screen must be in front by
        /// navegacion's flag.
        /// </summary>
        private async void AbrirHMI()
        {
            var estabaEnPrimerPlano = navegacion.getPrimerPlano();
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            if (maquinaActual.tipo_maquina == (int)MachineType.NormalMachine)
            {
                HMI pagina = new HMI(maquinaActual);
                NavigationPage.SetHasNavigationBar(pagina, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
            }
            if (maquinaActual.tipo_maquina == (int)MachineType.ExtrusionMachines)
            {
                HMIExtrusoras pagina = new HMIExtrusoras(maquinaActual);
                NavigationPage.SetHasNavigationBar(pagina, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
            }
            if (maquinaActual.tipo_maquina == (int)MachineType.PrintingMachines)
            {
                HMIImpresoras pagina = new HMIImpresoras(maquinaActual);
                NavigationPage.SetHasNavigationBar(pagina, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
            }
            if (maquinaActual.tipo_maquina == (int)MachineType.InjectionMachines)
            {
                HMIInyectoras pagina = new HMIInyectoras(maquinaActual);
                NavigationPage.SetHasNavigationBar(pagina, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
            }
            if (maquinaActual.tipo_maquina == (int)MachineType.InductionOvens)
            {
                HMIHornos pagina = new HMIHornos(maquinaActual);
                NavigationPage.SetHasNavigationBar(pagina, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
            }
        }

        /// <summary>
        /// Opens Incidencias under the same foreground check as the other openers.
        /// </summary>
        private async void AbrirIncidencias()
        {
            var estabaEnPrimerPlano = navegacion.getPrimerPlano();
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            Incidencias pagina = new Incidencias(maquinaActual);
            NavigationPage.SetHasNavigationBar(pagina, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        /// <summary>
        /// Opens the document manager filter with an empty starting filter, under the same
        /// foreground check.
        /// </summary>
        private async void AbrirGestorDocumentalFiltro()
        {
            var estabaEnPrimerPlano = navegacion.getPrimerPlano();
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            GestorDocumentalFiltro pagina = new GestorDocumentalFiltro(maquinaActual, "");
            NavigationPage.SetHasNavigationBar(pagina, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        /// <summary>
        /// Opens the document of the running maintenance. It tries, in order: a path (esRuta)
        /// through gestionarRuta; the error alert when there is neither PDF nor link; the link
        /// through Launcher; and finally the PDF downloaded by the PDF helper. No selected
        /// maintenance, or any exception, ends in the generic open error. IsBusy is cleared on
        /// every path.
        /// </summary>
        public async void AbrirPDF()
        {
            IsBusy = true;
            try
            {
                itemMantenimiento mantenimiento = mantenimientoSeleccionado;
                if (mantenimiento.esRuta)
                {
                    gestionarRuta(mantenimiento);
                    IsBusy = false;
                    return;
                }
                if (string.IsNullOrEmpty(mantenimiento.PDF) && string.IsNullOrEmpty(mantenimiento.link))
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                    return;
                }
                if (!string.IsNullOrEmpty(mantenimiento.link))
                {
                    await Launcher.OpenAsync(new Uri(mantenimiento.link));
                    IsBusy = false;
                    return;
                }
                PDF pdf = new PDF(mantenimiento.PDF);
                string ruta = await pdf.obtenerMantenimiento();
                if (string.IsNullOrEmpty(ruta))
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorObtenerPdf, LangFile.Aceptar);
                    IsBusy = false;
                    return;
                }
                pdf.DowndLoadAndExecutePDF(ruta);
                IsBusy = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                IsBusy = false;
            }
        }

        /// <summary>
        /// A directory path opens the document manager page at that path. A file path is resolved
        /// to a Node through GesDocHelper, then downloaded and opened.
        /// </summary>
        public async void gestionarRuta(itemMantenimiento mantenimiento)
        {
            if (mantenimiento.esDir)
            {
                GestorDocumental gestor = new GestorDocumental(new DatosMaquina(), "", mantenimiento.nombreRuta);
                Application.Current.MainPage.Navigation.PushModalAsync(gestor, false);
                return;
            }
            GesDocHelper gesDoc = new GesDocHelper();
            Node nodo = await gesDoc.obternerNodo(mantenimiento.nombreRuta);
            gesDoc.DowndLoadAndExecute(nodo, nodo.Name);
        }

        /// <summary>
        /// Camera button. A cached photo (foto64) is shown in the popup. If none is cached but the
        /// operation has a photo on the server, it is downloaded, cached and shown. Otherwise the
        /// camera opens for a new photo. Opening the popup sets hayPopUpAbierto.
        /// </summary>
        public async void handle_camara_click()
        {
            if (!string.IsNullOrEmpty(foto64))
            {
                byte[] bytes = Convert.FromBase64String(foto64);
                // The byte array is captured so that each stream request creates a new
                // MemoryStream over the same bytes.
                Imagen_De_PopUpSource = ImageSource.FromStream(() => new MemoryStream(bytes));
                PopUpFotoIsOpen = true;
                hayPopUpAbierto = true;
            }
            else if (maquinaActual.hayFotoOperacion && string.IsNullOrEmpty(foto64))
            {
                foto64 = await maquinasMenuService.solicitarImagenOperacion(maquinaActual.idHistoricoOperaciones);
                byte[] bytes = Convert.FromBase64String(foto64);
                Imagen_De_PopUpSource = ImageSource.FromStream(() => new MemoryStream(bytes));
                PopUpFotoIsOpen = true;
                hayPopUpAbierto = true;
            }
            else
            {
                FotoCamara();
            }
        }

        public void handle_cerrar_imagen()
        {
            PopUpFotoIsOpen = false;
        }

        /// <summary>
        /// Closes the popup and takes a new photo; FotoCamara replaces foto64 and uploads the new
        /// file.
        /// </summary>
        public void Btn_Reemplazar_Foto()
        {
            PopUpFotoIsOpen = false;
            hayPopUpAbierto = false;
            FotoCamara();
        }

        /// <summary>
        /// Clears the cached photo and switches the block back to the camera button before the
        /// server delete is sent, so the screen changes even if the delete fails.
        /// </summary>
        public async void Btn_Eliminar_Foto()
        {
            myMediaFile = null;
            foto64 = "";
            PopUpFotoIsOpen = false;
            hayPopUpAbierto = false;
            BloqueImagenOperacionCamaraIsVisible = true;
            BloqueImagenOperacionImagenIsVisible = false;
            await maquinasMenuService.eliminarImagenOperacion(maquinaActual.idHistoricoOperaciones);
        }

        /// <summary>
        /// Takes a photo with the Media plugin, keeps it as base64 in foto64, switches the block to
        /// the image view, sets hayFotoOperacion and uploads the file for the operation's history
        /// entry. A cancelled capture returns null and changes nothing. An upload result below 0
        /// shows the save error. Exceptions are swallowed.
        /// </summary>
        private async void FotoCamara()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.mensaje, "El dispositivo no soporta esta función ", "Ok");
                    return;
                }
                myMediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "myImage.jpg"
                });
                if (myMediaFile == null)
                {
                    return;
                }
                Stream stream = myMediaFile.GetStream();
                byte[] bytes = new byte[stream.Length];
                await stream.ReadAsync(bytes, 0, (int)stream.Length);
                foto64 = Convert.ToBase64String(bytes);
                BloqueImagenOperacionCamaraIsVisible = false;
                BloqueImagenOperacionImagenIsVisible = true;
                maquinaActual.hayFotoOperacion = true;
                if (await maquinasMenuService.uploadImage(myMediaFile, maquinaActual.idHistoricoOperaciones) < 0)
                {
                    await Application.Current.MainPage.DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the observations popup at one third of the page size. An empty, null or "-" note
        /// shows LangFile.NoHayObservaciones.
        /// </summary>
        public void handle_observacion_click()
        {
            var observa = maquinaActual.observaciones;
            if (string.IsNullOrEmpty(maquinaActual.observaciones))
            {
                observa = LangFile.NoHayObservaciones;
            }
            else if (maquinaActual.observaciones.Equals("-"))
            {
                observa = LangFile.NoHayObservaciones;
            }
            ObservacionText = observa;
            ContentContainer_observacionesWidthRequest = (Application.Current.MainPage.Width / 3);
            ContentContainer_observacionesHeightRequest = (Application.Current.MainPage.Height / 3);
            PopUpObservacionIsOpen = true;
        }

        /// <summary>
        /// Shared close handler for the observations and tool-change popups; both are closed
        /// whichever one was open.
        /// </summary>
        public void handle_salir_observacion()
        {
            PopUpObservacionIsOpen = false;
            PopUpCambioHerramientasIsOpen = false;
        }

        private void HamburgetBtnPressed()
        {
            DrawerMenuIsOpen = true;
        }

        /// <summary>
        /// The drawer handlers use the primerPlano field: they read it and clear it, so a second
        /// tap before onAppearing sets it again returns without pushing another page.
        /// </summary>
        private async void Alarmas_clicked()
        {
            var estabaEnPrimerPlano = primerPlano;
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            DrawerMenuIsOpen = false;
            Alarmas pagina = new Alarmas(maquinaActual);
            NavigationPage.SetHasNavigationBar(pagina, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        /// <summary>
        /// Closes the drawer and opens maintenances through navegacion with a MaquinaViewModel
        /// built from null, whereas CMarcarMantenimiento passes maquinaActual.
        /// </summary>
        private void Mantenimiento_clicked()
        {
            DrawerMenuIsOpen = false;
            new Mantenimientos(maquinaActual);
            MaquinaViewModel maquinaViewModel = new MaquinaViewModel(null);
            navegacion.navegarMantenimientos(maquinaViewModel);
        }

        /// <summary>
        /// Same read-and-clear guard as Alarmas_clicked before pushing FueraTaller.
        /// </summary>
        private async void FueraTaller_clicked()
        {
            var estabaEnPrimerPlano = primerPlano;
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            DrawerMenuIsOpen = false;
            FueraTaller pagina = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(pagina, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        private async void Validador_clicked()
        {
            var estabaEnPrimerPlano = primerPlano;
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            DrawerMenuIsOpen = false;
            Validador pagina = new Validador(maquinaActual);
            NavigationPage.SetHasNavigationBar(pagina, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        private async void HProcesos_clicked()
        {
            var estabaEnPrimerPlano = primerPlano;
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            DrawerMenuIsOpen = false;
            HistoricoProcesos pagina = new HistoricoProcesos(maquinaActual);
            NavigationPage.SetHasNavigationBar(pagina, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        private async void Notas_clicked()
        {
            var estabaEnPrimerPlano = primerPlano;
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            DrawerMenuIsOpen = false;
            Notas pagina = new Notas(maquinaActual);
            NavigationPage.SetHasNavigationBar(pagina, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        private void LecturaEscritura_Clicked()
        {
            var estabaEnPrimerPlano = primerPlano;
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                DrawerMenuIsOpen = false;
            }
            ReadWrite pagina = new ReadWrite();
            NavigationPage.SetHasNavigationBar(pagina, false);
            Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        private async void Ajustes_Clicked()
        {
            var estabaEnPrimerPlano = primerPlano;
            primerPlano = false;
            if (estabaEnPrimerPlano == false)
            {
                return;
            }
            DrawerMenuIsOpen = false;
            Ajustes pagina = new Ajustes();
            NavigationPage.SetHasNavigationBar(pagina, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(pagina);
        }

        /// <summary>
        /// Records a tool change for the loaded operation and does nothing when there is none
        /// (empty or "-"). When numeroSerieHP is not "-", the theoretical frequencies are recreated
        /// through the quality service; otherwise only maquinaActual.cambioDeHerramienta is set.
        /// </summary>
        private void cambioDeHerramienta()
        {
            if (string.IsNullOrEmpty(maquinaActual.Operacion) || maquinaActual.Operacion.Equals("-"))
            {
                return;
            }
            if (!maquinaActual.numeroSerieHP.Equals("-"))
            {
                cambioDeHerramientaSeriado();
                return;
            }
            maquinaActual.cambioDeHerramienta = true;
        }

        /// <summary>
        /// Asks the quality service to recreate the theoretical frequencies for this machine and
        /// operation with cambioDeHerramienta set, identifying the operator by numOperario. A
        /// result of 0 or less shows the recalculation error.
        /// </summary>
        private async void cambioDeHerramientaSeriado()
        {
            CrearFrecuenciasTeoricasRequest request = new CrearFrecuenciasTeoricasRequest
            {
                idMaquina = maquinaActual.id,
                idOperacion = maquinaActual.idOperacion,
                idOperario = GlobalObject.UserData.numOperario,
                cambioDeHerramienta = true
            };
            if (!(await _calidadService.crearFrecuenciasTeoricas(request) > 0))
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.errorRecalcularFrecuencias, LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Builds the three-slice series for the axis gauges: the value, the remainder, and a fixed
        /// third slice with category NoDibujable and value 30.
        /// </summary>
        private static ObservableCollection<CategoricalData> GetCategoricalData(int v1, int v2)
        {
            return new ObservableCollection<CategoricalData>
            {
                new CategoricalData { Category = "Ejecucion", Value = v1 },
                new CategoricalData { Category = "Empty", Value = v2 },
                new CategoricalData { Category = "NoDibujable", Value = 30 }
            };
        }

        /// <summary>
        /// Two-slice series for the batch and piece charts. Callers pass a percentage and 100 minus
        /// it.
        /// </summary>
        private static ObservableCollection<CategoricalData> GetCategoricalDataLote(int v1, int v2)
        {
            return new ObservableCollection<CategoricalData>
            {
                new CategoricalData { Category = "Ejecucion", Value = v1 },
                new CategoricalData { Category = "Empty", Value = v2 }
            };
        }

        /// <summary>
        /// Opens the tool-change popup at one third of the page, through the same size properties
        /// as the observations popup.
        /// </summary>
        private void AbrirPopupCambioHerramienta()
        {
            ContentContainer_observacionesWidthRequest = (Application.Current.MainPage.Width / 3);
            ContentContainer_observacionesHeightRequest = (Application.Current.MainPage.Height / 3);
            PopUpCambioHerramientasIsOpen = true;
        }

        public string NombreEmpresa
        {
            get
            {
                return _nombreEmpresa;
            }
            set
            {
                _nombreEmpresa = value;
                OnPropertyChanged("NombreEmpresa");
            }
        }

        public string Operario
        {
            get
            {
                return _operario;
            }
            set
            {
                _operario = value;
                OnPropertyChanged("Operario");
            }
        }

        public string Version_app
        {
            get
            {
                return _version_app;
            }
            set
            {
                _version_app = value;
                OnPropertyChanged("Version_app");
            }
        }

        public string Label_bonos1
        {
            get
            {
                return _label_bonos1;
            }
            set
            {
                _label_bonos1 = value;
                OnPropertyChanged("Label_bonos1");
            }
        }

        public string Label_bonos2
        {
            get
            {
                return _label_bonos2;
            }
            set
            {
                _label_bonos2 = value;
                OnPropertyChanged("Label_bonos2");
            }
        }

        /// <summary>
        /// Set while loading or running a service call; onAppearing, onDisappearing and the action
        /// handlers clear it.
        /// </summary>
        public Boolean IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public Boolean PreparacionActIndIsEnabled
        {
            get
            {
                return _preparacionActIndIsEnabled;
            }
            set
            {
                _preparacionActIndIsEnabled = value;
                OnPropertyChanged("PreparacionActIndIsEnabled");
            }
        }
        public Boolean PreparacionActIndIsRunning
        {
            get
            {
                return _preparacionActIndIsRunning;
            }
            set
            {
                _preparacionActIndIsRunning = value;
                OnPropertyChanged("PreparacionActIndIsRunning");
            }
        }
        public Boolean PreparacionActIndIsVisible
        {
            get
            {
                return _preparacionActIndIsVisible;
            }
            set
            {
                _preparacionActIndIsVisible = value;
                OnPropertyChanged("PreparacionActIndIsVisible");
            }
        }
        public Boolean PreparacionActInd2IsEnabled
        {
            get
            {
                return _preparacionActInd2IsEnabled;
            }
            set
            {
                _preparacionActInd2IsEnabled = value;
                OnPropertyChanged("PreparacionActInd2IsEnabled");
            }
        }
        public Boolean PreparacionActInd2IsRunning
        {
            get
            {
                return _preparacionActInd2IsRunning;
            }
            set
            {
                _preparacionActInd2IsRunning = value;
                OnPropertyChanged("PreparacionActInd2IsRunning");
            }
        }
        public Boolean PreparacionActInd2IsVisible
        {
            get
            {
                return _preparacionActInd2IsVisible;
            }
            set
            {
                _preparacionActInd2IsVisible = value;
                OnPropertyChanged("PreparacionActInd2IsVisible");
            }
        }
        public Boolean PreparacionGridIsEnabled
        {
            get
            {
                return _preparacionGridIsEnabled;
            }
            set
            {
                _preparacionGridIsEnabled = value;
                OnPropertyChanged("PreparacionGridIsEnabled");
            }
        }
        public Boolean MantenimientoActIndIsEnabled
        {
            get
            {
                return _mantenimientoActIndIsEnabled;
            }
            set
            {
                _mantenimientoActIndIsEnabled = value;
                OnPropertyChanged("MantenimientoActIndIsEnabled");
            }
        }
        public Boolean MantenimientoActIndIsRunning
        {
            get
            {
                return _mantenimientoActIndIsRunning;
            }
            set
            {
                _mantenimientoActIndIsRunning = value;
                OnPropertyChanged("MantenimientoActIndIsRunning");
            }
        }
        public Boolean MantenimientoActIndIsVisible
        {
            get
            {
                return _mantenimientoActIndIsVisible;
            }
            set
            {
                _mantenimientoActIndIsVisible = value;
                OnPropertyChanged("MantenimientoActIndIsVisible");
            }
        }
        public Boolean MantenimientoGridIsEnabled
        {
            get
            {
                return _mantenimientoGridIsEnabled;
            }
            set
            {
                _mantenimientoGridIsEnabled = value;
                OnPropertyChanged("MantenimientoGridIsEnabled");
            }
        }
        /// <summary>
        /// The normal and red bonos blocks are set as a pair by getParadasNoJustificadas and
        /// CargarDatos: at most one is true, and both are false when losses are disabled.
        /// </summary>
        public Boolean BloqueBonosIsVisible
        {
            get
            {
                return _bloqueBonosIsVisible;
            }
            set
            {
                _bloqueBonosIsVisible = value;
                OnPropertyChanged("BloqueBonosIsVisible");
            }
        }
        public Boolean BloqueBonosRojoIsVisible
        {
            get
            {
                return _bloqueBonosRojoIsVisible;
            }
            set
            {
                _bloqueBonosRojoIsVisible = value;
                OnPropertyChanged("BloqueBonosRojoIsVisible");
            }
        }

        private Color _bloqueOperacionObservacionesBackgroundColor;
        /// <summary>
        /// Colour of the observations block, chosen by comprobarObservacion and CargarDatos
        /// whenever the note changes.
        /// </summary>
        public Color BloqueOperacionObservacionesBackgroundColor
        {
            get
            {
                return _bloqueOperacionObservacionesBackgroundColor;
            }
            set
            {
                _bloqueOperacionObservacionesBackgroundColor = value;
                OnPropertyChanged("BloqueOperacionObservacionesBackgroundColor");
            }
        }
        public Boolean BloqueCalidadIsVisible
        {
            get
            {
                return _bloqueCalidadIsVisible;
            }
            set
            {
                _bloqueCalidadIsVisible = value;
                OnPropertyChanged("BloqueCalidadIsVisible");
            }
        }
        /// <summary>
        /// Set by CargarDatos: false when the operation's quality values are missing or not all
        /// validated, true otherwise.
        /// </summary>
        public Boolean BloqueCalidadBackgroundColor
        {
            get
            {
                return _bloqueCalidadBackgroundColor;
            }
            set
            {
                _bloqueCalidadBackgroundColor = value;
                OnPropertyChanged("BloqueCalidadBackgroundColor");
            }
        }

        /// <summary>
        /// True when either photo view is visible, as computed at the end of the camera section of
        /// CargarDatos.
        /// </summary>
        public Boolean FuncionalidadCamaraDisponible
        {
            get
            {
                return this.funcionalidadCamaraDisponible;
            }
            set
            {
                this.funcionalidadCamaraDisponible = value;
                OnPropertyChanged("FuncionalidadCamaraDisponible");
            }
        }
        public Boolean BloqueImagenOperacionCamaraIsVisible
        {
            get
            {
                return _bloqueImagenOperacionCamaraIsVisible;
            }
            set
            {
                _bloqueImagenOperacionCamaraIsVisible = value;
                OnPropertyChanged("BloqueImagenOperacionCamaraIsVisible");
            }
        }
        public Boolean BloqueImagenOperacionImagenIsVisible
        {
            get
            {
                return _bloqueImagenOperacionImagenIsVisible;
            }
            set
            {
                _bloqueImagenOperacionImagenIsVisible = value;
                OnPropertyChanged("BloqueImagenOperacionImagenIsVisible");
            }
        }

        public string LabelNombreMaquina
        {
            get
            {
                return _labelNombreMaquina;
            }
            set
            {
                _labelNombreMaquina = value;
                OnPropertyChanged("LabelNombreMaquina");
            }
        }
        public string LabelTestimado
        {
            get
            {
                return _labelTestimado;
            }
            set
            {
                _labelTestimado = value;
                OnPropertyChanged("LabelTestimado");
            }
        }
        public string LabelTpredicho
        {
            get
            {
                return _labelTpredicho;
            }
            set
            {
                _labelTpredicho = value;
                OnPropertyChanged("LabelTpredicho");
            }
        }
        public string LabelOF
        {
            get
            {
                return _labelOF;
            }
            set
            {
                _labelOF = value;
                OnPropertyChanged("LabelOF");
            }
        }
        public string LabelCliente
        {
            get
            {
                return _labelCliente;
            }
            set
            {
                _labelCliente = value;
                OnPropertyChanged("LabelCliente");
            }
        }
        public string LabelPieza
        {
            get
            {
                return _labelPieza;
            }
            set
            {
                _labelPieza = value;
                OnPropertyChanged("LabelPieza");
            }
        }
        public string LabelParte
        {
            get
            {
                return _labelParte;
            }
            set
            {
                _labelParte = value;
                OnPropertyChanged("LabelParte");
            }
        }
        public string LabelOperacion
        {
            get
            {
                return _labelOperacion;
            }
            set
            {
                _labelOperacion = value;
                OnPropertyChanged("LabelOperacion");
            }
        }
        public string LabelnPiezas
        {
            get
            {
                return _labelnPiezas;
            }
            set
            {
                _labelnPiezas = value;
                OnPropertyChanged("LabelnPiezas");
            }
        }
        public string LabelOperario
        {
            get
            {
                return _labelOperario;
            }
            set
            {
                _labelOperario = value;
                OnPropertyChanged("LabelOperario");
            }
        }
        public string LabelMantenimiento
        {
            get
            {
                return _labelMantenimiento;
            }
            set
            {
                _labelMantenimiento = value;
                OnPropertyChanged("LabelMantenimiento");
            }
        }
        public string LabelHerramienta
        {
            get
            {
                return _labelHerramienta;
            }
            set
            {
                _labelHerramienta = value;
                OnPropertyChanged("LabelHerramienta");
            }
        }
        public string LabelPrograma
        {
            get
            {
                return _labelPrograma;
            }
            set
            {
                _labelPrograma = value;
                OnPropertyChanged("LabelPrograma");
            }
        }
        /// <summary>
        /// Percentage text from CargarDatos, between 0 and 100, or "99" when capped or the process
        /// type is not 1.
        /// </summary>
        public string LabelPorcentaje
        {
            get
            {
                return _labelPorcentaje;
            }
            set
            {
                _labelPorcentaje = value;
                OnPropertyChanged("LabelPorcentaje");
            }
        }
        /// <summary>
        /// Machine state name after each refresh. CargarDatos compares it with
        /// LangFile.Mantenimiento to choose the maintenance title and the PDF button.
        /// </summary>
        public string LabelNombre
        {
            get
            {
                return _labelNombre;
            }
            set
            {
                _labelNombre = value;
                OnPropertyChanged("LabelNombre");
            }
        }
        public string MantenimientoGridTitulo
        {
            get
            {
                return _mantenimientoGridTitulo;
            }
            set
            {
                _mantenimientoGridTitulo = value;
                OnPropertyChanged("MantenimientoGridTitulo");
            }
        }
        public Boolean LabelPorcentajeIsVisible
        {
            get
            {
                return _labelPorcentajeIsVisible;
            }
            set
            {
                _labelPorcentajeIsVisible = value;
                OnPropertyChanged("LabelPorcentajeIsVisible");
            }
        }
        public Boolean LabelNombreIsVisible
        {
            get
            {
                return _labelNombreIsVisible;
            }
            set
            {
                _labelNombreIsVisible = value;
                OnPropertyChanged("LabelNombreIsVisible");
            }
        }
        private Color _labelNombreTextColor;
        public Color LabelNombreTextColor
        {
            get
            {
                return _labelNombreTextColor;
            }
            set
            {
                _labelNombreTextColor = value;
                OnPropertyChanged("LabelNombreTextColor");
            }
        }
        public Boolean GridTEstIsVisible
        {
            get
            {
                return _gridTEstIsVisible;
            }
            set
            {
                _gridTEstIsVisible = value;
                OnPropertyChanged("GridTEstIsVisible");
            }
        }
        public Boolean GridTPreIsVisible
        {
            get
            {
                return _gridTPreIsVisible;
            }
            set
            {
                _gridTPreIsVisible = value;
                OnPropertyChanged("GridTPreIsVisible");
            }
        }
        public Boolean IconoTermometroIsVisible
        {
            get
            {
                return _iconoTermometroIsVisible;
            }
            set
            {
                _iconoTermometroIsVisible = value;
                OnPropertyChanged("IconoTermometroIsVisible");
            }
        }
        /// <summary>
        /// Elapsed execution time as total hours:mm:ss, from CargarDatos.
        /// </summary>
        public string LabelTiempo
        {
            get
            {
                return _labelTiempo;
            }
            set
            {
                _labelTiempo = value;
                OnPropertyChanged("LabelTiempo");
            }
        }

        /// <summary>
        /// The six state donuts receive the same series; their frames' visibility decides which
        /// ones appear.
        /// </summary>
        public ObservableCollection<CategoricalData> DonutChartEjeItemsSource
        {
            get
            {
                return this._donutChartEjeItemsSource;
            }
            set
            {
                _donutChartEjeItemsSource = value;
                OnPropertyChanged("DonutChartEjeItemsSource");
            }
        }
        public ObservableCollection<CategoricalData> DonutChartParItemsSource
        {
            get
            {
                return this._donutChartParItemsSource;
            }
            set
            {
                _donutChartParItemsSource = value;
                OnPropertyChanged("DonutChartParItemsSource");
            }
        }
        public ObservableCollection<CategoricalData> DonutChartPreItemsSource
        {
            get
            {
                return this._donutChartPreItemsSource;
            }
            set
            {
                _donutChartPreItemsSource = value;
                OnPropertyChanged("DonutChartPreItemsSource");
            }
        }
        public ObservableCollection<CategoricalData> DonutChartManItemsSource
        {
            get
            {
                return this._donutChartManItemsSource;
            }
            set
            {
                _donutChartManItemsSource = value;
                OnPropertyChanged("DonutChartManItemsSource");
            }
        }

        public ObservableCollection<CategoricalData> DonutChartAlarItemsSource
        {
            get
            {
                return this._donutChartAlarItemsSource;
            }
            set
            {
                _donutChartAlarItemsSource = value;
                OnPropertyChanged("DonutChartAlarItemsSource");
            }
        }

        public ObservableCollection<CategoricalData> DonutChartApaItemsSource
        {
            get
            {
                return this._donutChartApaItemsSource;
            }
            set
            {
                _donutChartApaItemsSource = value;
                OnPropertyChanged("DonutChartApaItemsSource");
            }
        }
        public Boolean EjeFrameIsVisible
        {
            get
            {
                return _ejeFrameIsVisible;
            }
            set
            {
                _ejeFrameIsVisible = value;
                OnPropertyChanged("EjeFrameIsVisible");
            }
        }
        public Boolean ParFrameIsVisible
        {
            get
            {
                return _parFrameIsVisible;
            }
            set
            {
                _parFrameIsVisible = value;
                OnPropertyChanged("ParFrameIsVisible");
            }
        }
        public Boolean PreFrameIsVisible
        {
            get
            {
                return _preFrameIsVisible;
            }
            set
            {
                _preFrameIsVisible = value;
                OnPropertyChanged("PreFrameIsVisible");
            }
        }
        public Boolean ManFrameIsVisible
        {
            get
            {
                return _manFrameIsVisible;
            }
            set
            {
                _manFrameIsVisible = value;
                OnPropertyChanged("ManFrameIsVisible");
            }
        }
        public Boolean AlarFrameIsVisible
        {
            get
            {
                return _alarFrameIsVisible;
            }
            set
            {
                _alarFrameIsVisible = value;
                OnPropertyChanged("AlarFrameIsVisible");
            }
        }
        public Boolean ApaFrameIsVisible
        {
            get
            {
                return _apaFrameIsVisible;
            }
            set
            {
                _apaFrameIsVisible = value;
                OnPropertyChanged("ApaFrameIsVisible");
            }
        }
        public ImageSource ImagenEstadoImageSource
        {
            get
            {
                return _imagenEstadoImageSource;
            }
            set
            {
                _imagenEstadoImageSource = value;
                OnPropertyChanged("ImagenEstadoImageSource");
            }
        }
        public Boolean MantenimientoGridBackgroundRed
        {
            get
            {
                return _mantenimientoGridBackgroundRed;
            }
            set
            {
                _mantenimientoGridBackgroundRed = value;
                OnPropertyChanged("MantenimientoGridBackgroundRed");
            }
        }
        public Boolean MantenimientoPDFIsVisible
        {
            get
            {
                return _mantenimientoPDFIsVisible;
            }
            set
            {
                _mantenimientoPDFIsVisible = value;
                OnPropertyChanged("MantenimientoPDFIsVisible");
            }
        }
        /// <summary>
        /// Follows the operation rule in CargarDatos, together with the two 3linea flags that use
        /// the same condition.
        /// </summary>
        public Boolean PanelTerminarPararAchatarrarIsVisible
        {
            get
            {
                return _panelTerminarPararAchatarrarIsVisible;
            }
            set
            {
                _panelTerminarPararAchatarrarIsVisible = value;
                OnPropertyChanged("PanelTerminarPararAchatarrarIsVisible");
            }
        }
        public Boolean BloqueTerminarPararOperaciones_3lineaIsVisible
        {
            get
            {
                return _bloqueTerminarPararOperaciones_3lineaIsVisible;
            }
            set
            {
                _bloqueTerminarPararOperaciones_3lineaIsVisible = value;
                OnPropertyChanged("BloqueTerminarPararOperaciones_3lineaIsVisible");
            }
        }
        /// <summary>
        /// Same rule as the panel, but false for single-piece orders.
        /// </summary>
        public Boolean BloqueTerminarPieza_3lineaIsVisible
        {
            get
            {
                return _bloqueTerminarPieza_3lineaIsVisible;
            }
            set
            {
                _bloqueTerminarPieza_3lineaIsVisible = value;
                OnPropertyChanged("BloqueTerminarPieza_3lineaIsVisible");
            }
        }
        public Boolean BloqueAchatarrar_3lineaIsVisible
        {
            get
            {
                return _bloqueAchatarrar_3lineaIsVisible;
            }
            set
            {
                _bloqueAchatarrar_3lineaIsVisible = value;
                OnPropertyChanged("BloqueAchatarrar_3lineaIsVisible");
            }
        }
        public Boolean BloqueSiguiente_OperacionIsVisible
        {
            get
            {
                return _bloqueSiguiente_OperacionIsVisible;
            }
            set
            {
                _bloqueSiguiente_OperacionIsVisible = value;
                OnPropertyChanged("BloqueSiguiente_OperacionIsVisible");
            }
        }
        public Boolean BloqueAsignarOperacionesIsVisible
        {
            get
            {
                return _bloqueAsignarOperacionesIsVisible;
            }
            set
            {
                _bloqueAsignarOperacionesIsVisible = value;
                OnPropertyChanged("BloqueAsignarOperacionesIsVisible");
            }
        }
        public Boolean FueraTaller_Menu_buttonIsVisible
        {
            get
            {
                return _fueraTaller_Menu_buttonIsVisible;
            }
            set
            {
                _fueraTaller_Menu_buttonIsVisible = value;
                OnPropertyChanged("FueraTaller_Menu_buttonIsVisible");
            }
        }
        public Boolean BloquePlanificadoIsVisible
        {
            get
            {
                return _bloquePlanificadoIsVisible;
            }
            set
            {
                _bloquePlanificadoIsVisible = value;
                OnPropertyChanged("BloquePlanificadoIsVisible");
            }
        }

        public Boolean GestorDocumentalVisible
        {
            get
            {
                return this.gestorDocumentalVisible;
            }
            set
            {
                this.gestorDocumentalVisible = value;
                OnPropertyChanged("GestorDocumentalVisible");
            }

        }
        public Boolean ObservacionVisible
        {
            get
            {
                return this.observacionVisible;
            }
            set
            {
                this.observacionVisible = value;
                OnPropertyChanged("ObservacionVisible");
            }

        }
        public Boolean PreparacionGridIsVisible
        {
            get
            {
                return _preparacionGridIsVisible;
            }
            set
            {
                _preparacionGridIsVisible = value;
                OnPropertyChanged("PreparacionGridIsVisible");
            }
        }
        public Boolean TerminarPreparacionGridIsVisible
        {
            get
            {
                return _terminarPreparacionGridIsVisible;
            }
            set
            {
                _terminarPreparacionGridIsVisible = value;
                OnPropertyChanged("TerminarPreparacionGridIsVisible");
            }
        }
        public Boolean CalidadVisible
        {
            get
            {
                return this.calidadVisible;
            }
            set
            {
                this.calidadVisible = value;
                OnPropertyChanged("CalidadVisible");
            }

        }
        public Boolean MantenimientosVisible
        {
            get
            {
                return this.mantenimientosVisible;
            }
            set
            {
                this.mantenimientosVisible = value;
                OnPropertyChanged("MantenimientosVisible");
            }

        }
        public Boolean HerramientaVisible
        {
            get
            {
                return this.herramientaVisible;
            }
            set
            {
                this.herramientaVisible = value;
                OnPropertyChanged("HerramientaVisible");
            }

        }
        public Boolean CabezalVisible
        {
            get
            {
                return this.cabezalVisible;
            }
            set
            {
                this.cabezalVisible = value;
                OnPropertyChanged("CabezalVisible");
            }

        }
        public string LabelrpmValue
        {
            get
            {
                return _labelrpmValue;
            }
            set
            {
                _labelrpmValue = value;
                OnPropertyChanged("LabelrpmValue");
            }
        }
        public string LabelfeedValue
        {
            get
            {
                return _labelfeedValue;
            }
            set
            {
                _labelfeedValue = value;
                OnPropertyChanged("LabelfeedValue");
            }
        }
        public string LabelTemperaturaValue
        {
            get
            {
                return _labelTemperaturaValue;
            }
            set
            {
                _labelTemperaturaValue = value;
                OnPropertyChanged("LabelTemperaturaValue");
            }
        }
        public string LabelPotenciaValue
        {
            get
            {
                return _labelPotenciaValue;
            }
            set
            {
                _labelPotenciaValue = value;
                OnPropertyChanged("LabelPotenciaValue");
            }
        }
        public string LabelrpmValueP1
        {
            get
            {
                return _labelrpmValueP1;
            }
            set
            {
                _labelrpmValueP1 = value;
                OnPropertyChanged("LabelrpmValueP1");
            }
        }
        public string LabelrpmValueP2
        {
            get
            {
                return _labelrpmValueP2;
            }
            set
            {
                _labelrpmValueP2 = value;
                OnPropertyChanged("LabelrpmValueP2");
            }
        }
        public ObservableCollection<CategoricalData> DonutChartCabezalItemsSource
        {
            get
            {
                return this._donutChartCabezalItemsSource;
            }
            set
            {
                _donutChartCabezalItemsSource = value;
                OnPropertyChanged("DonutChartCabezalItemsSource");
            }
        }
        public ObservableCollection<CategoricalData> DonutChartPot1ItemsSource
        {
            get
            {
                return this._donutChartPot1ItemsSource;
            }
            set
            {
                _donutChartPot1ItemsSource = value;
                OnPropertyChanged("DonutChartPot1ItemsSource");
            }
        }
        public ObservableCollection<CategoricalData> DonutChartPot2ItemsSource
        {
            get
            {
                return this._donutChartPot2ItemsSource;
            }
            set
            {
                _donutChartPot2ItemsSource = value;
                OnPropertyChanged("DonutChartPot2ItemsSource");
            }
        }


        /// <summary>
        /// Opened by SiguienteOperacion and closed by GuardarConteo.
        /// </summary>
        public Boolean Popup_conteoOpen
        {
            get
            {
                return _popup_conteoOpen;
            }
            set
            {
                _popup_conteoOpen = value;
                OnPropertyChanged("Popup_conteoOpen");
            }
        }
        /// <summary>
        /// Bound to the count popup. GuardarConteo passes it as the first count to
        /// FinalizarOperacion_Ejecutar.
        /// </summary>
        public int Ntry_PiezasTerminadas
        {
            get
            {
                return _ntry_PiezasTerminadas;
            }
            set
            {
                _ntry_PiezasTerminadas = value;
                OnPropertyChanged("Ntry_PiezasTerminadas");
            }
        }
        /// <summary>
        /// Passed as the second count by GuardarConteo.
        /// </summary>
        public int Ntry_PiezasAchatarradas
        {
            get
            {
                return _ntry_PiezasAchatarradas;
            }
            set
            {
                _ntry_PiezasAchatarradas = value;
                OnPropertyChanged("Ntry_PiezasAchatarradas");
            }
        }
        /// <summary>
        /// Passed as the third count by GuardarConteo.
        /// </summary>
        public int Ntry_PiezasApartadas
        {
            get
            {
                return _ntry_PiezasApartadas;
            }
            set
            {
                _ntry_PiezasApartadas = value;
                OnPropertyChanged("Ntry_PiezasApartadas");
            }
        }
        public Boolean AchatarrarActIndIsEnabled
        {
            get
            {
                return _achatarrarActIndIsEnabled;
            }
            set
            {
                _achatarrarActIndIsEnabled = value;
                OnPropertyChanged("AchatarrarActIndIsEnabled");
            }
        }
        public Boolean AchatarrarActIndIsRunning
        {
            get
            {
                return _achatarrarActIndIsRunning;
            }
            set
            {
                _achatarrarActIndIsRunning = value;
                OnPropertyChanged("AchatarrarActIndIsRunning");
            }
        }
        public ImageSource Imagen_De_PopUpSource
        {
            get
            {
                return _imagen_De_PopUpSource;
            }
            set
            {
                _imagen_De_PopUpSource = value;
                OnPropertyChanged("Imagen_De_PopUpSource");
            }
        }
        public Boolean PopUpFotoIsOpen
        {
            get
            {
                return _popUpFotoIsOpen;
            }
            set
            {
                _popUpFotoIsOpen = value;
                OnPropertyChanged("PopUpFotoIsOpen");
            }
        }
        /// <summary>
        /// True only while an operation is loaded, as set at the start of CargarDatos.
        /// </summary>
        public Boolean PopUpFotoHabilitado
        {
            get
            {
                return this.popUpFotoHabilitado;
            }
            set
            {
                this.popUpFotoHabilitado = value;
                OnPropertyChanged("PopUpFotoHabilitado");
            }
        }
        public String ObservacionText
        {
            get
            {
                return _observacionText;
            }
            set
            {
                _observacionText = value;
                OnPropertyChanged("ObservacionText");
            }
        }
        /// <summary>
        /// Also used for the polymer warning and tool-change popups, always set to one third of the
        /// page width.
        /// </summary>
        public Double ContentContainer_observacionesWidthRequest
        {
            get
            {
                return _contentContainer_observacionesWidthRequest;
            }
            set
            {
                _contentContainer_observacionesWidthRequest = value;
                OnPropertyChanged("ContentContainer_observacionesWidthRequest");
            }
        }
        public double ContentContainer_observacionesHeightRequest
        {
            get
            {
                return _contentContainer_observacionesHeightRequest;
            }
            set
            {
                _contentContainer_observacionesHeightRequest = value;
                OnPropertyChanged("ContentContainer_observacionesHeightRequest");
            }
        }
        public Boolean PopUpObservacionIsOpen
        {
            get
            {
                return _PopUpObservacionIsOpen;
            }
            set
            {
                _PopUpObservacionIsOpen = value;
                OnPropertyChanged("PopUpObservacionIsOpen");
            }
        }
        public Boolean PopUpCambioHerramientasIsOpen
        {
            get
            {
                return _PopUpCambioHerramientasIsOpen;
            }
            set
            {
                _PopUpCambioHerramientasIsOpen = value;
                OnPropertyChanged("PopUpCambioHerramientasIsOpen");
            }
        }
        public Boolean DrawerMenuIsOpen
        {
            get
            {
                return _drawerMenuIsOpen;
            }
            set
            {
                _drawerMenuIsOpen = value;
                OnPropertyChanged("DrawerMenuIsOpen");
            }
        }
        /// <summary>
        /// Set when preparation starts or ends, and on refresh from idProcesos_Tipo 3.
        /// </summary>
        public bool EnPreparacion
        {
            get
            {
                return this.enPreparacion;
            }
            set
            {
                this.enPreparacion = value;
                OnPropertyChanged("EnPreparacion");
            }
        }

        public string LabelnSerie
        {
            get
            {
                return this.labelnSerie;
            }
            set
            {
                this.labelnSerie = value;
                OnPropertyChanged("LabelnSerie");
            }
        }
        public string LabelColada
        {
            get
            {
                return this.labelColada;
            }
            set
            {
                this.labelColada = value;
                OnPropertyChanged("LabelColada");
            }
        }
        public string LabelLote
        {
            get
            {
                return this.labelLote;
            }
            set
            {
                this.labelLote = value;
                OnPropertyChanged("LabelLote");
            }
        }
        public string LabelPiezasTotales
        {
            get
            {
                return this.labelPiezasTotales;
            }
            set
            {
                this.labelPiezasTotales = value;
                OnPropertyChanged("LabelPiezasTotales");
            }
        }
        public string LabelContador
        {
            get
            {
                return this.labelContador;
            }
            set
            {
                this.labelContador = value;
                OnPropertyChanged("LabelContador");
            }
        }
        public string LabelManual
        {
            get
            {
                return this.labelManual;
            }
            set
            {
                this.labelManual = value;
                OnPropertyChanged("LabelManual");
            }
        }
        public string LabelMalas
        {
            get
            {
                return this.labelMalas;
            }
            set
            {
                this.labelMalas = value;
                OnPropertyChanged("LabelMalas");
            }
        }
        public string LabelTiempoCiclo
        {
            get
            {
                return this.labelTiempoCiclo;
            }
            set
            {
                this.labelTiempoCiclo = value;
                OnPropertyChanged("LabelTiempoCiclo");
            }
        }
        public string LabelFinPrevisto
        {
            get
            {
                return this.labelFinPrevisto;
            }
            set
            {
                this.labelFinPrevisto = value;
                OnPropertyChanged("LabelFinPrevisto");
            }
        }
        public string DesvioFinPrevisto
        {
            get
            {
                return this.desvioFinPrevisto;
            }
            set
            {
                this.desvioFinPrevisto = value;
                OnPropertyChanged("DesvioFinPrevisto");
            }
        }
        /// <summary>
        /// Number of unjustified stops in the last downloaded list.
        /// </summary>
        public int CantidadBonos
        {
            get
            {
                return this.cantidadBonos;
            }
            set
            {
                this.cantidadBonos = value;
                OnPropertyChanged("CantidadBonos");
            }
        }
        /// <summary>
        /// Number of maintenances whose colorVisible is set.
        /// </summary>
        public int CantidadMantenimientos
        {
            get
            {
                return this.cantidadMantenimientos;
            }
            set
            {
                this.cantidadMantenimientos = value;
                OnPropertyChanged("CantidadMantenimientos");
            }
        }
        /// <summary>
        /// Visible first-row buttons counted at the end of CargarDatos, from 0 to 6.
        /// </summary>
        public int AlturaBotonesFuncionalidadLinea1
        {
            get
            {
                return this.alturaBotonesFuncionalidadLinea1;
            }
            set
            {
                this.alturaBotonesFuncionalidadLinea1 = value;
                OnPropertyChanged("AlturaBotonesFuncionalidadLinea1");
            }
        }
        /// <summary>
        /// Visible second-row blocks, from 0 to 3.
        /// </summary>
        public int AlturaBotonesFuncionalidadLinea2
        {
            get
            {
                return this.alturaBotonesFuncionalidadLinea2;
            }
            set
            {
                this.alturaBotonesFuncionalidadLinea2 = value;
                OnPropertyChanged("AlturaBotonesFuncionalidadLinea2");
            }
        }
        /// <summary>
        /// Batch percentage text such as "50%", or "-" in the placeholder state.
        /// </summary>
        public string PorcentajeLote
        {
            get
            {
                return this.porcentajeLote;
            }
            set
            {
                this.porcentajeLote = value;
                OnPropertyChanged("PorcentajeLote");
            }
        }


        /// <summary>
        /// Batch chart series: done slice and remaining slice.
        /// </summary>
        public ObservableCollection<CategoricalData> Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
                OnPropertyChanged("Data");
            }
        }
        public string ActualLote
        {
            get
            {
                return this.actualLote;
            }
            set
            {
                this.actualLote = value;
                OnPropertyChanged("ActualLote");
            }
        }
        /// <summary>
        /// Elapsed batch seconds written by calcularTiempoLote and read by
        /// cargarGraficosTiemposPieza and calcularTiempoCicloYFin.
        /// </summary>
        public int ActualLoteSegundos
        {
            get
            {
                return this.actualLoteSegundos;
            }
            set
            {
                this.actualLoteSegundos = value;
                OnPropertyChanged("ActualLoteSegundos");
            }
        }
        /// <summary>
        /// Signed batch deviation text: "-" under the estimate, "+" over it.
        /// </summary>
        public string Desviacion
        {
            get
            {
                return this.desviacion;
            }
            set
            {
                this.desviacion = value;
                OnPropertyChanged("Desviacion");
            }
        }
        /// <summary>
        /// Signed cycle deviation text: "-" slower than the target cycle, "+" otherwise.
        /// </summary>
        public string DesviacionCiclo
        {
            get
            {
                return this.desviacionCiclo;
            }
            set
            {
                this.desviacionCiclo = value;
                OnPropertyChanged("DesviacionCiclo");
            }
        }
        public string PorcentajePieza
        {
            get
            {
                return this.porcentajePieza;
            }
            set
            {
                this.porcentajePieza = value;
                OnPropertyChanged("PorcentajePieza");
            }
        }
        /// <summary>
        /// Piece chart series: done slice and remaining slice.
        /// </summary>
        public ObservableCollection<CategoricalData> DataPieza
        {
            get
            {
                return this.dataPieza;
            }
            set
            {
                this.dataPieza = value;
                OnPropertyChanged("DataPieza");
            }
        }
        public string ActualPieza
        {
            get
            {
                return this.actualPieza;
            }
            set
            {
                this.actualPieza = value;
                OnPropertyChanged("ActualPieza");
            }
        }
        /// <summary>
        /// Seconds since the last piece ended, or the batch seconds when no piece is finished. It
        /// keeps its previous value when the end time is unknown.
        /// </summary>
        public int ActualPiezaSegundos
        {
            get
            {
                return this.actualPiezaSegundos;
            }
            set
            {
                this.actualPiezaSegundos = value;
                OnPropertyChanged("ActualPiezaSegundos");
            }
        }
        public string DesviacionPieza
        {
            get
            {
                return this.desviacionPieza;
            }
            set
            {
                this.desviacionPieza = value;
                OnPropertyChanged("DesviacionPieza");
            }
        }
        /// <summary>
        /// Between 0 and 100, or -1 when no percentage could be computed.
        /// </summary>
        public int PorcentajeDesviacionFinPrevisto
        {
            get
            {
                return this.porcentajeDesviacionFinPrevisto;
            }
            set
            {
                this.porcentajeDesviacionFinPrevisto = value;
                OnPropertyChanged("PorcentajeDesviacionFinPrevisto");
            }
        }
        /// <summary>
        /// Non-red slice of the forecast chart: 100 minus the red share, 100 when the percentage is
        /// -1, and 0 in the placeholder state.
        /// </summary>
        public int PorcentajeDesviacionGrafico
        {
            get
            {
                return this.porcentajeDesviacionGrafico;
            }
            set
            {
                this.porcentajeDesviacionGrafico = value;
                OnPropertyChanged("PorcentajeDesviacionGrafico");
            }
        }
        /// <summary>
        /// Red slice of the forecast chart: the forecast share, or 0 when it could not be computed.
        /// </summary>
        public int PorcentajeDesviacionGraficoRojo
        {
            get
            {
                return this.porcentajeDesviacionGraficoRojo;
            }
            set
            {
                this.porcentajeDesviacionGraficoRojo = value;
                OnPropertyChanged("PorcentajeDesviacionGraficoRojo");
            }
        }
        /// <summary>
        /// Red share as text, such as "12%"; updated only when a percentage was computed.
        /// </summary>
        public string PorcentajeDesviacionFinPrevistoFormato
        {
            get
            {
                return this.porcentajeDesviacionFinPrevistoFormato;
            }
            set
            {
                this.porcentajeDesviacionFinPrevistoFormato = value;
                OnPropertyChanged("PorcentajeDesviacionFinPrevistoFormato");
            }
        }
        /// <summary>
        /// True when the order label is not empty; CargarDatos uses it to choose between the time
        /// charts and the placeholders. labelVisibles sets NoTieneOf to its negation.
        /// </summary>
        public Boolean TieneOf
        {
            get
            {
                return this.tieneOf;
            }
            set
            {
                this.tieneOf = value;
                OnPropertyChanged("TieneOf");
            }

        }
        public Boolean NoTieneOf
        {
            get
            {
                return this.noTieneOf;
            }
            set
            {
                this.noTieneOf = value;
                OnPropertyChanged("NoTieneOf");
            }
        }
        public Boolean TieneCliente
        {
            get
            {
                return this.tieneCliente;
            }
            set
            {
                this.tieneCliente = value;
                OnPropertyChanged("TieneCliente");
            }
        }
        public Boolean TienePieza
        {
            get
            {
                return this.tienePieza;
            }
            set
            {
                this.tienePieza = value;
                OnPropertyChanged("TienePieza");
            }
        }
        public Boolean TieneParte
        {
            get
            {
                return this.tieneParte;
            }
            set
            {
                this.tieneParte = value;
                OnPropertyChanged("TieneParte");
            }
        }
        public Boolean TieneOperacion
        {
            get
            {
                return this.tieneOperacion;
            }
            set
            {
                this.tieneOperacion = value;
                OnPropertyChanged("TieneOperacion");
            }
        }
        public Boolean TieneColada
        {
            get
            {
                return this.tieneColada;
            }
            set
            {
                this.tieneColada = value;
                OnPropertyChanged("TieneColada");
            }
        }
        public Boolean TieneLote
        {
            get
            {
                return this.tieneLote;
            }
            set
            {
                this.tieneLote = value;
                OnPropertyChanged("TieneLote");
            }
        }
        public Boolean TieneNSerie
        {
            get
            {
                return this.tieneNSerie;
            }
            set
            {
                this.tieneNSerie = value;
                OnPropertyChanged("TieneNSerie");
            }
        }
        /// <summary>
        /// False only for single-piece orders.
        /// </summary>
        public Boolean EnsennarLoteActual
        {
            get
            {
                return this.ensennarLoteActual;
            }
            set
            {
                this.ensennarLoteActual = value;
                OnPropertyChanged("EnsennarLoteActual");
            }
        }
        /// <summary>
        /// Index, from 0 to 7, of the last non-empty header field, as set by labelVisibles.
        /// </summary>
        public int PosicionObs
        {
            get
            {
                return this.posicionObs;
            }
            set
            {
                this.posicionObs = value;
                OnPropertyChanged("PosicionObs");
            }
        }

		/// <summary>
		/// True when the machine has at least one HMI parameter.
		/// </summary>
		public Boolean PolimeroVisible
		{
			get
			{
				return this.polimeroVisible;
			}
			set
			{
				this.polimeroVisible = value;
				OnPropertyChanged("PolimeroVisible");
			}
		}

		/// <summary>
		/// Warning popup opened by comprobarParametros; closed by cerrarPopUpPolimero or by
		/// insertarParametro.
		/// </summary>
		public Boolean PopUpPolimeroAvisoIsOpen
		{
			get
			{
				return _PopUpPolimeroAvisoIsOpen;
			}
			set
			{
				_PopUpPolimeroAvisoIsOpen = value;
				OnPropertyChanged("PopUpPolimeroAvisoIsOpen");
			}
		}

		public Boolean PopUpPolimeroIsOpen
		{
			get
			{
				return _PopUpPolimeroIsOpen;
			}
			set
			{
				_PopUpPolimeroIsOpen = value;
				OnPropertyChanged("PopUpPolimeroIsOpen");
			}
		}

		public Double ContentContainer_polimerosWidthRequest
		{
			get
			{
				return _contentContainer_polimerosWidthRequest;
			}
			set
			{
				_contentContainer_polimerosWidthRequest = value;
				OnPropertyChanged("ContentContainer_polimerosWidthRequest");
			}
		}
		public double ContentContainer_polimerosHeightRequest
		{
			get
			{
				return _contentContainer_polimerosHeightRequest;
			}
			set
			{
				_contentContainer_polimerosHeightRequest = value;
				OnPropertyChanged("ContentContainer_polimerosHeightRequest");
			}
		}

		/// <summary>
		/// Rebuilt on every onAppearing and every time the polymer popup opens. activarGuardar,
		/// comprobarParametros and insertarParametro look rows up by id.
		/// </summary>
		public  ObservableCollection<HMIParametrosClass> ItemsParametros
		{
			get
			{
				return this.itemsParametros;
			}
			set
			{
				this.itemsParametros = value;
				OnPropertyChanged("ItemsParametros");
			}
		}

		/// <summary>
		/// Set by comprobarParametros when the warning opens; insertarParametro uses it when called
		/// without a row.
		/// </summary>
		public HMIParametrosClass ParametroActual
		{
			get
			{
				return this.parametroActual;
			}
			set
			{
				this.parametroActual = value;
				OnPropertyChanged("ParametroActual");
			}
		}

        private string _nombreEmpresa;
        private string _operario;
        private string _version_app;
        private string _label_bonos1;
        private string _label_bonos2;
        private bool _isBusy;
        private bool _preparacionActIndIsEnabled;
        private bool _preparacionActIndIsRunning;
        private bool _preparacionActIndIsVisible;
        private bool _preparacionActInd2IsEnabled;
        private bool _preparacionActInd2IsRunning;
        private bool _preparacionActInd2IsVisible;
        private bool _preparacionGridIsEnabled;
        private bool _mantenimientoActIndIsEnabled;
        private bool _mantenimientoActIndIsRunning;
        private bool _mantenimientoActIndIsVisible;
        private bool _mantenimientoGridIsEnabled;
        private bool _bloqueBonosIsVisible;
        private bool _bloqueBonosRojoIsVisible;
        private bool _bloqueCalidadIsVisible;
        private bool _bloqueCalidadBackgroundColor;
        private bool funcionalidadCamaraDisponible;
        private bool _bloqueImagenOperacionCamaraIsVisible;
        private bool _bloqueImagenOperacionImagenIsVisible;
        private string _labelNombreMaquina;
        private string _labelTestimado;
        private string _labelTpredicho;
        private string _labelOF;
        private string _labelCliente;
        private string _labelPieza;
        private string _labelParte;
        private string _labelOperacion;
        private string _labelnPiezas;
        private string _labelOperario;
        private string _labelMantenimiento;
        private string _labelHerramienta;
        private string _labelPrograma;
        private string _labelPorcentaje;
        private string _labelNombre;
        private string _mantenimientoGridTitulo;
        private bool _labelPorcentajeIsVisible;
        private bool _labelNombreIsVisible;
        private bool _gridTEstIsVisible;
        private bool _gridTPreIsVisible;
        private bool _iconoTermometroIsVisible;
        private string _labelTiempo;
        private ObservableCollection<CategoricalData> _donutChartEjeItemsSource;
        private ObservableCollection<CategoricalData> _donutChartParItemsSource;
        private ObservableCollection<CategoricalData> _donutChartPreItemsSource;
        private ObservableCollection<CategoricalData> _donutChartManItemsSource;
        private ObservableCollection<CategoricalData> _donutChartAlarItemsSource;
        private ObservableCollection<CategoricalData> _donutChartApaItemsSource;
        private bool _ejeFrameIsVisible;
        private bool _parFrameIsVisible;
        private bool _preFrameIsVisible;
        private bool _manFrameIsVisible;
        private bool _alarFrameIsVisible;
        private bool _apaFrameIsVisible;
        private ImageSource _imagenEstadoImageSource;
        private bool _mantenimientoGridBackgroundRed;
        private bool _mantenimientoPDFIsVisible;
        private bool _panelTerminarPararAchatarrarIsVisible;
        private bool _bloqueTerminarPararOperaciones_3lineaIsVisible;
        private bool _bloqueTerminarPieza_3lineaIsVisible;
        private bool _bloqueAchatarrar_3lineaIsVisible;
        private bool _bloqueSiguiente_OperacionIsVisible;
        private bool _bloqueAsignarOperacionesIsVisible;
        private bool _fueraTaller_Menu_buttonIsVisible;
        private bool _bloquePlanificadoIsVisible;
        private bool gestorDocumentalVisible;
        private bool observacionVisible;
        private bool _preparacionGridIsVisible;
        private bool _terminarPreparacionGridIsVisible;
        private bool calidadVisible;
        private bool mantenimientosVisible;
        private bool herramientaVisible;
        private bool cabezalVisible;
        private string _labelrpmValue;
        private string _labelfeedValue;
        private string _labelTemperaturaValue;
        private string _labelPotenciaValue;
        private string _labelrpmValueP1;
        private string _labelrpmValueP2;
        private ObservableCollection<CategoricalData> _donutChartCabezalItemsSource;
        private ObservableCollection<CategoricalData> _donutChartPot1ItemsSource;
        private ObservableCollection<CategoricalData> _donutChartPot2ItemsSource;
        private bool _popup_conteoOpen;
        private int _ntry_PiezasTerminadas;
        private int _ntry_PiezasAchatarradas;
        private int _ntry_PiezasApartadas;
        private bool _achatarrarActIndIsEnabled;
        private bool _achatarrarActIndIsRunning;
        private ImageSource _imagen_De_PopUpSource;
        private bool _popUpFotoIsOpen;
        private bool popUpFotoHabilitado;
        private string _observacionText;
        private double _contentContainer_observacionesWidthRequest;
        private double _contentContainer_observacionesHeightRequest;
        private bool _PopUpObservacionIsOpen;
        private bool _PopUpCambioHerramientasIsOpen;
        private bool _drawerMenuIsOpen;
        private bool enPreparacion;
        private string labelnSerie;
        private string labelColada;
        private string labelLote;
        private string labelPiezasTotales;
        private string labelContador;
        private string labelManual;
        private string labelMalas;
        private string labelTiempoCiclo;
        private string labelFinPrevisto;
        private string desvioFinPrevisto;
        private int cantidadBonos;
        private int cantidadMantenimientos;
        private int alturaBotonesFuncionalidadLinea1;
        private int alturaBotonesFuncionalidadLinea2;
        private string porcentajeLote;
        private ObservableCollection<CategoricalData> data;
        private string actualLote;
        private int actualLoteSegundos;
        private string desviacion;
        private string desviacionCiclo;
        private string porcentajePieza;
        private ObservableCollection<CategoricalData> dataPieza;
        private string actualPieza;
        private int actualPiezaSegundos;
        private string desviacionPieza;
        private int porcentajeDesviacionFinPrevisto;
        private int porcentajeDesviacionGrafico;
        private int porcentajeDesviacionGraficoRojo;
        private string porcentajeDesviacionFinPrevistoFormato;
        private bool tieneOf;
        private bool noTieneOf;
        private bool tieneCliente;
        private bool tienePieza;
        private bool tieneParte;
        private bool tieneOperacion;
        private bool tieneColada;
        private bool tieneLote;
        private bool tieneNSerie;
        private bool ensennarLoteActual;
        private int posicionObs;
        private bool polimeroVisible;
        private bool _PopUpPolimeroAvisoIsOpen;
        private bool _PopUpPolimeroIsOpen;
        private double _contentContainer_polimerosWidthRequest;
        private double _contentContainer_polimerosHeightRequest;
        private ObservableCollection<HMIParametrosClass> itemsParametros;
        private HMIParametrosClass parametroActual;

		/// <summary>
		/// Wrapper rebuilt from maquinaActual on each refresh and handed to navegacion.
		/// </summary>
		DatosMaquina datosMaquina;
        /// <summary>
        /// The machine record on screen. CargarDatos calls its copy method with each fetched
        /// record, and every handler reads ids and flags from it.
        /// </summary>
        public MaquinaData maquinaActual;
        /// <summary>
        /// Axis readings, replaced by CargarDatosEjesMaquina and drawn by DibujarDatosEjesMaquina.
        /// </summary>
        ValoresEjesMaquinaList maquinaActualValores;

        /// <summary>
        /// Set once the no-order alert has been shown, so refreshes skip it.
        /// </summary>
        private Boolean mostrarOFnoAsignada = false;
        /// <summary>
        /// Sent as the maintenance id when ending preparation or a state.
        /// </summary>
        int idMantenimientoPredefinido = 0;
        /// <summary>
        /// Last downloaded unjustified stops; its count drives CantidadBonos and the bonos blocks.
        /// </summary>
        public listadAsignOperacionesNew listaParadasNoJustificadas;
        /// <summary>
        /// Foreground flag used by the drawer handlers, the bonos checks and the dispose message.
        /// It is separate from navegacion's flag, which the timers read.
        /// </summary>
        public Boolean primerPlano;
        /// <summary>
        /// Last record fetched by reloadData and applied by CargarDatos.
        /// </summary>
        private MaquinaData datosMaquinaHistorico;
        /// <summary>
        /// Server clock from the last reloadData, moved forward 5 seconds in CargarDatos before the
        /// elapsed time is computed.
        /// </summary>
        private DateTime horaServidor;
        /// <summary>
        /// Copied from the machine in the constructor; enables the automatic jump to the losses
        /// page.
        /// </summary>
        public Boolean Justificar_paradas_app = false;
        /// <summary>
        /// While true, the automatic jump to the losses page is skipped.
        /// </summary>
        public Boolean alertaParadasNoJustificadasAbierto = false;
        private ObservableCollection<itemMantenimiento> mantenimientos;
        /// <summary>
        /// Running maintenance found by CargarDatos; AbrirPDF opens its document.
        /// </summary>
        private itemMantenimiento mantenimientoSeleccionado;

        /// <summary>
        /// True while the count or photo popup is open; ComprobarPerdidas does not navigate then.
        /// </summary>
        bool hayPopUpAbierto;
        ImageSource ImagenPopUp;

        /// <summary>
        /// Last observation note seen, shared by comprobarObservacion and CargarDatos to detect
        /// changes.
        /// </summary>
        String observacionPrevia = "";

        /// <summary>
        /// True until the first onAppearing has downloaded the unjustified stops.
        /// </summary>
        bool primeraVez = true;
        /// <summary>
        /// Raw parameter array from the service, from which ItemsParametros is rebuilt.
        /// </summary>
        private HMIParametrosClass[] maquinasParametros;
    }
}
