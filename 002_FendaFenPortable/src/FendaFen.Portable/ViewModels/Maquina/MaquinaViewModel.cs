/*
 * Drives one machine's detail screen. Dozens of bindable properties feed its labels, counters,
 * donut charts, colours and visibility flags, and ICommand properties route button taps to methods
 * that change machine state or push modal pages. onAppearing subscribes to MessagingCenter and
 * awaits reloadAllDataMaquina, which fetches the server record and the axis values in parallel;
 * CargarDatos then maps that record into maquinaActual and every bound property. onAppearing also
 * starts 10, 60 and 120 second timers for reloads, the loss, quality and maintenance checks, and
 * the time calculations. The timers keep running only while primerPlano stays true, and the
 * navigation handlers clear it and call onDisappearing before pushing a page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.DistribucionTiempos;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Models.VisorProgramas;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.ViewModels.DistribucionTiempos;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using FendaFen.Portable.Models.MaquinaModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using MaquinasModel = FendaFen.Portable.Models.MaquinasModel;

namespace FendaFen.Portable.ViewModels.Maquina
{
	/// <summary>
	/// Every setter below stores the value and raises the inherited OnPropertyChanged with the
	/// property's literal name. There is no equality check, so assigning an unchanged value still
	/// notifies the view. The timers and several async void methods run at the same time and write
	/// the same fields, so the view shows whichever write finished last.
	/// </summary>
	public class MaquinaViewModel : BaseModel, MaquinaModel
	{
		// modal window top two line.
		public ICommand CNoContinuar => new Command(() => { MarcarOFsReferencias(); });
		/// <summary>
		/// Each command property is expression-bodied, so every read of the getter builds a new
		/// Command instance. Every constructor here takes only the action, so buttons are enabled
		/// or hidden only through the visibility properties below.
		/// </summary>
		public ICommand CCancelar => new Command(CerrarPopUpReferencias);
		/// <summary>
		/// Only hides the lot, cast and serial entry panel; the solicitado flag that asignarOF set
		/// is left as it was.
		/// </summary>
		public ICommand CcancelarRellenado => new Command(() => { RellenarLoteColadaNserie = false; });
		/// <summary>
		/// Receives the tapped OF from the binding. When that OF asks for lot, cast or serial data,
		/// the first call to asignarOF only opens the entry panel.
		/// </summary>
		public ICommand CAsignarOF => new Command<OF>((OF of) => { asignarOF(of); });


		// Modal window bottom buttons

		public ICommand CGuardar_conteo => new Command(GuardarConteo);

		/// <summary>
		/// Leaves the machine screen; see IrAMaquinas for how the foreground flag and the iOS
		/// messages are handled.
		/// </summary>
		public ICommand CIRMaquinas => new Command(IrAMaquinas);

		/// <summary>
		/// AbrirPreparacion chooses between starting preparation, ending it, or first assigning an
		/// OF.
		/// </summary>
		public ICommand CAbrirPreparacion => new Command(AbrirPreparacion);
		public ICommand CAbrirAsignarOperaciones => new Command(AsignarOperacion);
		/// <summary>
		/// Delegates to NavegacionMaquina and passes this view model along.
		/// </summary>
		public ICommand CMarcarMantenimiento => new Command(() => { navegacion.navegarMantenimientos(this); });
		public ICommand CAchatarrarPieza => new Command(AchatarrarPieza);
		/// <summary>
		/// Bound to AbrirTerminarPararOperacion, which picks the page from UserData.IdDb and
		/// solicitar_N_Serie.
		/// </summary>
		public ICommand CAbrirFinalizarPararOperacion => new Command(AbrirTerminarPararOperacion);
		public ICommand CAbrirTerminarPieza => new Command(AbrirTerminarPieza);
		/// <summary>
		/// Opens the finish-operation navigation in pending-operations mode.
		/// </summary>
		public ICommand CAbrirOperacionesPendientes => new Command(AbrirOperacionesPendientes);
		/// <summary>
		/// SiguienteOperacion either opens the count popup, or finishes the current operation with
		/// one piece and assigns the next one, depending on whether serial, cast or lot are
		/// requested.
		/// </summary>
		public ICommand CSiguienteOperacion => new Command(SiguienteOperacion);
		/// <summary>
		/// This group calls NavegacionMaquina directly. The navigation object keeps its own
		/// DatosMaquina, which CargarDatos refreshes through setMaquina.
		/// </summary>
		public ICommand CAbrirRoturaHerramienta => new Command(() => { navegacion.navegarCabezal(); });
		public ICommand CAbrirAltasBajasConsumibles => new Command(() => { navegacion.navegarHerramientas(); });
		public ICommand CAbrirCambioPlaca => new Command(AbrirCambioPlaca);
		/// <summary>
		/// The lambda calls AbrirPaletizado with its default argument, so palletizing opens without
		/// operation assignment; AsignarOperacion passes true instead.
		/// </summary>
		public ICommand CAbrirPaletizado => new Command(() => AbrirPaletizado());
		public ICommand CEmpezarPaletizado => new Command(EmpezarPaletizado);
		public ICommand CAbrirPlanificado => new Command(() => { navegacion.navegarPlanificado(); });
		public ICommand CAbrirPerdidas => new Command(() => { navegacion.navegarPerdidas(); });

		/// <summary>
		/// The program viewer popup is only a flag. The two viewer commands below clear it again
		/// after their page has been pushed.
		/// </summary>
		public ICommand CAbrirPopupVisorProgramas => new Command(AbrirPopupVisorProgramas);
		public ICommand CCerrarPopupVisorProgramas => new Command(CerrarPopupVisorProgramas);
		public ICommand CAbrirVisorDescargarPrograma => new Command(AbrirVisorDescargarPrograma);
		/// <summary>
		/// Upload passes the machine's repository id and download passes the current operation id;
		/// both open the same viewer page type.
		/// </summary>
		public ICommand CAbrirVisorSubirPrograma => new Command(AbrirVisorSubirPrograma);

		/// <summary>
		/// AbrirHMI picks one of five HMI page classes from tipo_maquina.
		/// </summary>
		public ICommand CAbrirHMI => new Command(AbrirHMI);
		/// <summary>
		/// Both flags are false here. ComprobarCalidadTiempo opens the same navigation with the
		/// second flag true when the end of preparation finds unvalidated quality values.
		/// </summary>
		public ICommand CAbrirCalidad => new Command(() => { navegacion.navegarCalidad(false, false); });
		public ICommand CAbrirIncidencias => new Command(AbrirIncidencias);

		public ICommand CAbrirGestorDocumental => new Command(() => { navegacion.navegarGestorDocumental(); });
		/// <summary>
		/// The filtered document manager receives maquinaActual itself, while AbrirGestorDocumental
		/// passes the DatosMaquina wrapper.
		/// </summary>
		public ICommand CAbrirGestorDocumentalFiltro => new Command(AbrirGestorDocumentalFiltro);


		// Operacion imagen
		public ICommand Chandle_camara_click => new Command(handle_camara_click);
		/// <summary>
		/// Goes straight to the camera even when a photo already exists, unlike
		/// handle_camara_click, which first shows the stored photos.
		/// </summary>
		public ICommand CAbrirCamara => new Command(AbrirCamara);
		public ICommand Chandle_cerrar_imagen => new Command(handle_cerrar_imagen);
		public ICommand CBtn_Reemplazar_Foto => new Command(Btn_Reemplazar_Foto);
		/// <summary>
		/// Receives the photo item from the binding; after the server deletion the photo list is
		/// reloaded.
		/// </summary>
		public ICommand CBtn_Eliminar_Foto => new Command<FotoOperacion>((FotoOperacion FotoOperacion) => { Btn_Eliminar_Foto(FotoOperacion); });


		// maquina observaciones
		public ICommand Chandle_observacion_click => new Command(handle_observacion_click);
		/// <summary>
		/// Only closes the observation popup; its text is rebuilt each time the popup opens.
		/// </summary>
		public ICommand Chandle_salir_observacion => new Command(handle_salir_observacion);

		// drawerMenu
		public ICommand CHamburgetBtnPressed => new Command(HamburgetBtnPressed);
		public ICommand CManuales_clicked => new Command(() => { navegacion.navegarManuales(); });
		/// <summary>
		/// Each drawer handler clears the foreground flag, stops the timers through onDisappearing,
		/// closes the drawer and pushes its page.
		/// </summary>
		public ICommand CAlarmas_clicked => new Command(Alarmas_clicked);
		public ICommand CMantenimiento_clicked => new Command(Mantenimiento_clicked);
		public ICommand CFueraTaller_clicked => new Command(FueraTaller_clicked);
		public ICommand CValidador_clicked => new Command(Validador_clicked);
		public ICommand CHProcesos_clicked => new Command(HProcesos_clicked);
		public ICommand CNotas_clicked => new Command(Notas_clicked);
		public ICommand CLecturaEscritura_Clicked => new Command(LecturaEscritura_Clicked);
		public ICommand CAjustes_Clicked => new Command(Ajustes_Clicked);
		/// <summary>
		/// Opens the document of mantenimientoSeleccionado, which cargarMantenimientos sets. Until
		/// a load has found a match, the call ends in AbrirPDF's catch and shows ErrorAbrir.
		/// </summary>
		public ICommand CAbrirPDF => new Command(AbrirPDF);


		// botones iconos abajo
		public ICommand CCambioHerramienta => new Command(cambioDeHerramienta);



		/// <summary>
		/// Pause and resume go through PuestoOfflineService and change only the process type;
		/// update_ejecucion restores idProcesos_tipoAnterior from the latest record.
		/// </summary>
		public ICommand CUpdate_Parada => new Command(update_parada);
		public ICommand CUpdate_Ejecucion => new Command(update_ejecucion);


		/// <summary>
		/// Filled once in the constructor from GlobalObject.UserData, like Operario and
		/// Version_app.
		/// </summary>
		private string _nombreEmpresa;
		public string NombreEmpresa
		{
			get => _nombreEmpresa;
			set
			{
				_nombreEmpresa = value;
				OnPropertyChanged("NombreEmpresa");
			}
		}

		private string _operario;
		public string Operario
		{
			get => _operario;
			set
			{
				_operario = value;
				OnPropertyChanged("Operario");
			}
		}

		/// <summary>
		/// Set by reloadData. It is false only when the logged user has Usuarios_TiposId 2 and the
		/// machine's idOperario differs from the user's numOperario. It also gates the
		/// pending-operations alert and the preparation overtime warning.
		/// </summary>
		private bool _tieneTurnoAbierto;
		public bool TieneTurnoAbierto
		{
			get => _tieneTurnoAbierto;
			set
			{
				_tieneTurnoAbierto = value;
				OnPropertyChanged("TieneTurnoAbierto");
			}
		}

		/// <summary>
		/// reloadData recomputes it as !distribuirTiempoPreparacion || distribuirTiempoOperacion ||
		/// idProcesos_Tipo != 3. It is therefore false only while a machine that distributes
		/// preparation time but not operation time is in process type 3. update_parada and
		/// update_ejecucion clear it before their call, and the next reload recomputes it.
		/// </summary>
		private bool _activarReanudarPararOperacion;
		public bool ActivarReanudarPararOperacion
		{
			get => _activarReanudarPararOperacion;
			set
			{
				_activarReanudarPararOperacion = value;
				OnPropertyChanged("ActivarReanudarPararOperacion");
			}
		}

		/// <summary>
		/// Same rule as TieneTurnoAbierto with the extra condition idOperario &gt; 0, so a machine
		/// with no operator keeps it true for every user.
		/// </summary>
		private bool _tieneTurnoAbiertoTerminarOp;
		public bool TieneTurnoAbiertoTerminarOp
		{
			get => _tieneTurnoAbiertoTerminarOp;
			set
			{
				_tieneTurnoAbiertoTerminarOp = value;
				OnPropertyChanged("TieneTurnoAbiertoTerminarOp");
			}
		}

		/// <summary>
		/// True while the server record has idHistoricoOperaciones &gt; 0; the constructor starts
		/// it at true until the first reload.
		/// </summary>
		private bool _tieneIdHO;
		public bool TieneIdHO
		{
			get => _tieneIdHO;
			set
			{
				_tieneIdHO = value;
				OnPropertyChanged("TieneIdHO");
			}
		}

		private string _version_app;
		public string Version_app
		{
			get => _version_app;
			set
			{
				_version_app = value;
				OnPropertyChanged("Version_app");
			}
		}

		/// <summary>
		/// Both bonus labels read Imputaciones when UserData.IdDb is 7 and Bonos otherwise; they
		/// are set once in the constructor.
		/// </summary>
		private string _label_bonos1;
		public string Label_bonos1
		{
			get => _label_bonos1;
			set
			{
				_label_bonos1 = value;
				OnPropertyChanged("Label_bonos1");
			}
		}

		private string _label_bonos2;
		public string Label_bonos2
		{
			get => _label_bonos2;
			set
			{
				_label_bonos2 = value;
				OnPropertyChanged("Label_bonos2");
			}
		}



		/// <summary>
		/// Raised around server calls and page pushes; onDisappearing clears it.
		/// </summary>
		private bool _isBusy;

		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				_isBusy = value;
				OnPropertyChanged("IsBusy");
			}
		}

		/// <summary>
		/// onAppearing raises the three loading flags together on the first appearance, and each
		/// loader clears its own; this one is cleared by getParadasNoJustificadas once the server
		/// replies.
		/// </summary>
		private bool bonosCargadosLoading = false;

		public bool BonosCargadosLoading
		{
			get => bonosCargadosLoading;
			set
			{
				bonosCargadosLoading = value;
				OnPropertyChanged("BonosCargadosLoading");
			}
		}

		/// <summary>
		/// comprobarNumValoresCalidad clears this only when the machine has a numeroSerieHP;
		/// without one it stays as onAppearing left it.
		/// </summary>
		private bool calidadCargadoLoading = false;

		public bool CalidadCargadoLoading
		{
			get => calidadCargadoLoading;
			set
			{
				calidadCargadoLoading = value;
				OnPropertyChanged("CalidadCargadoLoading");
			}
		}

		/// <summary>
		/// CargarListaRepositoriosMaquinas clears this before it awaits the repository list, so it
		/// drops almost as soon as loading starts.
		/// </summary>
		private bool repositorioCargadoLoading = false;

		public bool RepositorioCargadoLoading
		{
			get => repositorioCargadoLoading;
			set
			{
				repositorioCargadoLoading = value;
				OnPropertyChanged("RepositorioCargadoLoading");
			}
		}

		/// <summary>
		/// The six preparation indicator properties are written only by PreparacionLoadingState,
		/// always all together.
		/// </summary>
		private bool _preparacionActIndIsEnabled;
		public bool PreparacionActIndIsEnabled
		{
			get => _preparacionActIndIsEnabled;
			set
			{
				_preparacionActIndIsEnabled = value;
				OnPropertyChanged("PreparacionActIndIsEnabled");
			}
		}

		private bool _preparacionActIndIsRunning;
		public bool PreparacionActIndIsRunning
		{
			get => _preparacionActIndIsRunning;
			set
			{
				_preparacionActIndIsRunning = value;
				OnPropertyChanged("PreparacionActIndIsRunning");
			}
		}

		private bool _preparacionActIndIsVisible;
		public bool PreparacionActIndIsVisible
		{
			get => _preparacionActIndIsVisible;
			set
			{
				_preparacionActIndIsVisible = value;
				OnPropertyChanged("PreparacionActIndIsVisible");
			}
		}

		private bool _preparacionActInd2IsEnabled;
		public bool PreparacionActInd2IsEnabled
		{
			get => _preparacionActInd2IsEnabled;
			set
			{
				_preparacionActInd2IsEnabled = value;
				OnPropertyChanged("PreparacionActInd2IsEnabled");
			}
		}

		private bool _preparacionActInd2IsRunning;
		public bool PreparacionActInd2IsRunning
		{
			get => _preparacionActInd2IsRunning;
			set
			{
				_preparacionActInd2IsRunning = value;
				OnPropertyChanged("PreparacionActInd2IsRunning");
			}
		}

		private bool _preparacionActInd2IsVisible;
		public bool PreparacionActInd2IsVisible
		{
			get => _preparacionActInd2IsVisible;
			set
			{
				_preparacionActInd2IsVisible = value;
				OnPropertyChanged("PreparacionActInd2IsVisible");
			}
		}

		/// <summary>
		/// Written only by PreparacionLoadingState. It is false while loading, and also whenever
		/// preparation time is not distributed, operation time is, and an operation is assigned.
		/// </summary>
		private bool _preparacionGridIsEnabled;
		public bool PreparacionGridIsEnabled
		{
			get => _preparacionGridIsEnabled;
			set
			{
				_preparacionGridIsEnabled = value;
				OnPropertyChanged("PreparacionGridIsEnabled");
			}
		}

		/// <summary>
		/// The maintenance spinner and grid flags are written only by MantenimientoLoadingState,
		/// and the grid is enabled exactly when the spinners are off.
		/// </summary>
		private bool _mantenimientoActIndIsEnabled;
		public bool MantenimientoActIndIsEnabled
		{
			get => _mantenimientoActIndIsEnabled;
			set
			{
				_mantenimientoActIndIsEnabled = value;
				OnPropertyChanged("MantenimientoActIndIsEnabled");
			}
		}

		private bool _mantenimientoActIndIsRunning;
		public bool MantenimientoActIndIsRunning
		{
			get => _mantenimientoActIndIsRunning;
			set
			{
				_mantenimientoActIndIsRunning = value;
				OnPropertyChanged("MantenimientoActIndIsRunning");
			}
		}

		private bool _mantenimientoActIndIsVisible;
		public bool MantenimientoActIndIsVisible
		{
			get => _mantenimientoActIndIsVisible;
			set
			{
				_mantenimientoActIndIsVisible = value;
				OnPropertyChanged("MantenimientoActIndIsVisible");
			}
		}

		private bool _mantenimientoGridIsEnabled;
		public bool MantenimientoGridIsEnabled
		{
			get => _mantenimientoGridIsEnabled;
			set
			{
				_mantenimientoGridIsEnabled = value;
				OnPropertyChanged("MantenimientoGridIsEnabled");
			}
		}

		/// <summary>
		/// BloqueBonosIsVisible and BloqueBonosRojoIsVisible form a pair. getParadasNoJustificadas
		/// and CargarDatos set at most one of them true, the red one when unjustified stops exist,
		/// and both false when perdidas_hmi is off.
		/// </summary>
		private bool _bloqueBonosIsVisible;
		public bool BloqueBonosIsVisible
		{
			get => _bloqueBonosIsVisible;
			set
			{
				_bloqueBonosIsVisible = value;
				OnPropertyChanged("BloqueBonosIsVisible");
			}
		}

		private bool _bloqueBonosRojoIsVisible;
		public bool BloqueBonosRojoIsVisible
		{
			get => _bloqueBonosRojoIsVisible;
			set
			{
				_bloqueBonosRojoIsVisible = value;
				OnPropertyChanged("BloqueBonosRojoIsVisible");
			}
		}

		/// <summary>
		/// Starts as Transparent. comprobarObservacion and CargarDatos both write it when the
		/// observation text changes. For an empty or "-" text the first sets Transparent and the
		/// second sets the neutral colour.
		/// </summary>
		private Color _bloqueOperacionObservacionesBackgroundColor = Color.Transparent;
		public Color BloqueOperacionObservacionesBackgroundColor
		{
			get => _bloqueOperacionObservacionesBackgroundColor;
			set
			{
				_bloqueOperacionObservacionesBackgroundColor = value;
				OnPropertyChanged("BloqueOperacionObservacionesBackgroundColor");
			}
		}

		/// <summary>
		/// A flag, not a colour. ObtenerInformacionOperacionAnterior sets it true while the server
		/// reports at least one pending operation.
		/// </summary>
		private bool _backgrounColorRedOperacionesPendientes;
		public bool BackgrounColorRedOperacionesPendientes
		{
			get => _backgrounColorRedOperacionesPendientes;
			set
			{
				_backgrounColorRedOperacionesPendientes = value;
				OnPropertyChanged("BackgrounColorRedOperacionesPendientes");
			}
		}

		private bool _bloqueCalidadIsVisible;
		public bool BloqueCalidadIsVisible
		{
			get => _bloqueCalidadIsVisible;
			set
			{
				_bloqueCalidadIsVisible = value;
				OnPropertyChanged("BloqueCalidadIsVisible");
			}
		}

		/// <summary>
		/// The highlight colour marks pending quality values (nothing saved, or saved differs from
		/// validated) and the neutral colour is used otherwise. navegacion.calidadPorInputar is set
		/// in step with it.
		/// </summary>
		private Color _bloqueCalidadBackgroundColor;
		public Color BloqueCalidadBackgroundColor
		{
			get => _bloqueCalidadBackgroundColor;
			set
			{
				_bloqueCalidadBackgroundColor = value;
				OnPropertyChanged("BloqueCalidadBackgroundColor");
			}
		}

		/// <summary>
		/// While camara_hmi is on, the camera and image blocks are exclusive, chosen by
		/// hayFotoOperacion; both are hidden when camara_hmi is off. FotoCamara and
		/// Btn_Eliminar_Foto also switch them directly.
		/// </summary>
		private bool _bloqueImagenOperacionCamaraIsVisible;
		public bool BloqueImagenOperacionCamaraIsVisible
		{
			get => _bloqueImagenOperacionCamaraIsVisible;
			set
			{
				_bloqueImagenOperacionCamaraIsVisible = value;
				OnPropertyChanged("BloqueImagenOperacionCamaraIsVisible");
			}
		}

		private bool _bloqueImagenOperacionImagenIsVisible;
		public bool BloqueImagenOperacionImagenIsVisible
		{
			get => _bloqueImagenOperacionImagenIsVisible;
			set
			{
				_bloqueImagenOperacionImagenIsVisible = value;
				OnPropertyChanged("BloqueImagenOperacionImagenIsVisible");
			}
		}

		/// <summary>
		/// Header labels. CargarDatos fills them with "-" when the record's value is null and cuts
		/// OF, client, piece and operation to 20 characters.
		/// </summary>
		private string _labelNombreMaquina;
		public string LabelNombreMaquina
		{
			get => _labelNombreMaquina;
			set
			{
				_labelNombreMaquina = value;
				OnPropertyChanged("LabelNombreMaquina");
			}
		}

		private string _labelTestimado;
		public string LabelTestimado
		{
			get => _labelTestimado;
			set
			{
				_labelTestimado = value;
				OnPropertyChanged("LabelTestimado");
			}
		}

		private string _labelTpredicho;
		public string LabelTpredicho
		{
			get => _labelTpredicho;
			set
			{
				_labelTpredicho = value;
				OnPropertyChanged("LabelTpredicho");
			}
		}

		private string _labelOF;
		public string LabelOF
		{
			get => _labelOF;
			set
			{
				_labelOF = value;
				OnPropertyChanged("LabelOF");
			}
		}

		private string _labelCliente;
		public string LabelCliente
		{
			get => _labelCliente;
			set
			{
				_labelCliente = value;
				OnPropertyChanged("LabelCliente");
			}
		}

		/// <summary>
		/// Normally the truncated piece name. When the app property idHome_informacionPieza_DAT is
		/// 2 or 3, it is replaced by numeroPlano or referenciaPieza, without truncation.
		/// </summary>
		private string _labelPieza;
		public string LabelPieza
		{
			get => _labelPieza;
			set
			{
				_labelPieza = value;
				OnPropertyChanged("LabelPieza");
			}
		}
		private string _labelParte;
		public string LabelParte
		{
			get => _labelParte;
			set
			{
				_labelParte = value;
				OnPropertyChanged("LabelParte");
			}
		}

		/// <summary>
		/// Prefixed with the operation's secuencia and " - " when idOperacion &gt; 0; secuencia 20
		/// gives "20 - " followed by the name.
		/// </summary>
		private string _labelOperacion;
		public string LabelOperacion
		{
			get => _labelOperacion;
			set
			{
				_labelOperacion = value;
				OnPropertyChanged("LabelOperacion");
			}
		}

		private string _labelnPiezas;
		public string LabelnPiezas
		{
			get => _labelnPiezas;
			set
			{
				_labelnPiezas = value;
				OnPropertyChanged("LabelnPiezas");
			}
		}

		private string _labelContadorEstimado;
		public string LabelContadorEstimado
		{
			get => _labelContadorEstimado;
			set
			{
				_labelContadorEstimado = value;
				OnPropertyChanged("LabelContadorEstimado");
			}
		}

		private string _contadorTotalConfirmadas;
		public string ContadorTotalConfirmadas
		{
			get => _contadorTotalConfirmadas;
			set
			{
				_contadorTotalConfirmadas = value;
				OnPropertyChanged("ContadorTotalConfirmadas");
			}
		}

		private string _contadorTurnoConfirmadas;
		public string ContadorTurnoConfirmadas
		{
			get => _contadorTurnoConfirmadas;
			set
			{
				_contadorTurnoConfirmadas = value;
				OnPropertyChanged("ContadorTurnoConfirmadas");
			}
		}

		/// <summary>
		/// reloadData builds these counter strings. In totals mode the white text is total/cantidad
		/// and the grey text is empty; otherwise white holds the shift count and grey holds
		/// "(total/cantidad)". They are empty without a historic operation, "0" when the counter
		/// query returns nothing, and "-" in process type 4.
		/// </summary>
		private string _contadorManualBlanco;
		public string ContadorManualBlanco
		{
			get => _contadorManualBlanco;
			set
			{
				_contadorManualBlanco = value;
				OnPropertyChanged("ContadorManualBlanco");
			}
		}

		private string _contadorManualGris;
		public string ContadorManualGris
		{
			get => _contadorManualGris;
			set
			{
				_contadorManualGris = value;
				OnPropertyChanged("ContadorManualGris");
			}
		}

		private string _contadorAutomaticoBlanco;
		public string ContadorAutomaticoBlanco
		{
			get => _contadorAutomaticoBlanco;
			set
			{
				_contadorAutomaticoBlanco = value;
				OnPropertyChanged("ContadorAutomaticoBlanco");
			}
		}

		private string _contadorAutomaticoGris;
		public string ContadorAutomaticoGris
		{
			get => _contadorAutomaticoGris;
			set
			{
				_contadorAutomaticoGris = value;
				OnPropertyChanged("ContadorAutomaticoGris");
			}
		}

		private string _contadorAchatarradasBlanco;
		public string ContadorAchatarradasBlanco
		{
			get => _contadorAchatarradasBlanco;
			set
			{
				_contadorAchatarradasBlanco = value;
				OnPropertyChanged("ContadorAchatarradasBlanco");
			}
		}

		private string _contadorAchatarradasGris;
		public string ContadorAchatarradasGris
		{
			get => _contadorAchatarradasGris;
			set
			{
				_contadorAchatarradasGris = value;
				OnPropertyChanged("ContadorAchatarradasGris");
			}
		}

		private string _contadorTurnoEstimado;
		public string ContadorTurnoEstimado
		{
			get => _contadorTurnoEstimado;
			set
			{
				_contadorTurnoEstimado = value;
				OnPropertyChanged("ContadorTurnoEstimado");
			}
		}

		/// <summary>
		/// Copied from maquinaActual.contadorAutomatico in CargarDatos.
		/// </summary>
		private bool _isContadorAutomatico;
		public bool IsContadorAutomatico
		{
			get => _isContadorAutomatico;
			set
			{
				_isContadorAutomatico = value;
				OnPropertyChanged("IsContadorAutomatico");
			}
		}

		/// <summary>
		/// The inverse of the app property ensennarCantidadesTotales, which matches reloadData's
		/// choice of which count goes into the white text.
		/// </summary>
		private bool _ensennarContadorTurnoConfirmadas;
		public bool EnsennarContadorTurnoConfirmadas
		{
			get => _ensennarContadorTurnoConfirmadas;
			set
			{
				_ensennarContadorTurnoConfirmadas = value;
				OnPropertyChanged("EnsennarContadorTurnoConfirmadas");
			}
		}

		private bool _ensennarNSerie;
		public bool EnsennarNSerie
		{
			get => _ensennarNSerie;
			set
			{
				_ensennarNSerie = value;
				OnPropertyChanged("EnsennarNSerie");
			}
		}

		/// <summary>
		/// LabelnSerie, LabelColada and LabelLote are overwritten only when the new record has a
		/// non-empty value, so an earlier value stays visible when the record's field becomes
		/// empty.
		/// </summary>
		private string labelnSerie;
		public string LabelnSerie
		{
			get => labelnSerie;
			set
			{
				labelnSerie = value;
				OnPropertyChanged("LabelnSerie");
			}
		}

		private string labelColada;
		public string LabelColada
		{
			get => labelColada;
			set
			{
				labelColada = value;
				OnPropertyChanged("LabelColada");
			}
		}

		private string labelLote;
		public string LabelLote
		{
			get => labelLote;
			set
			{
				labelLote = value;
				OnPropertyChanged("LabelLote");
			}
		}

		private string _labelConfirmadas;
		public string LabelConfirmadas
		{
			get => _labelConfirmadas;
			set
			{
				_labelConfirmadas = value;
				OnPropertyChanged("LabelConfirmadas");
			}
		}

		private string _labelOperario;
		public string LabelOperario
		{
			get => _labelOperario;
			set
			{
				_labelOperario = value;
				OnPropertyChanged("LabelOperario");
			}
		}

		private string _labelMantenimiento;
		public string LabelMantenimiento
		{
			get => _labelMantenimiento;
			set
			{
				_labelMantenimiento = value;
				OnPropertyChanged("LabelMantenimiento");
			}
		}

		private string _labelHerramienta;
		public string LabelHerramienta
		{
			get => _labelHerramienta;
			set
			{
				_labelHerramienta = value;
				OnPropertyChanged("LabelHerramienta");
			}
		}

		private string _labelPrograma;
		public string LabelPrograma
		{
			get => _labelPrograma;
			set
			{
				_labelPrograma = value;
				OnPropertyChanged("LabelPrograma");
			}
		}

		/// <summary>
		/// Written by EjecutarDatosTiempos from the progress percentage; the calculation is
		/// explained there.
		/// </summary>
		private string _labelPorcentaje;
		public string LabelPorcentaje
		{
			get => _labelPorcentaje;
			set
			{
				_labelPorcentaje = value;
				OnPropertyChanged("LabelPorcentaje");
			}
		}

		/// <summary>
		/// The machine state name from estadoNombre. cargarMantenimientos compares it with
		/// LangFile.Mantenimiento, so that method's result depends on CargarDatos having run first.
		/// </summary>
		private string _labelNombre;
		public string LabelNombre
		{
			get => _labelNombre;
			set
			{
				_labelNombre = value;
				OnPropertyChanged("LabelNombre");
			}
		}

		/// <summary>
		/// Shows FinalizarMantenimiento text while the state name equals LangFile.Mantenimiento,
		/// and Mantenimiento text otherwise.
		/// </summary>
		private string _mantenimientoGridTitulo;
		public string MantenimientoGridTitulo
		{
			get => _mantenimientoGridTitulo;
			set
			{
				_mantenimientoGridTitulo = value;
				OnPropertyChanged("MantenimientoGridTitulo");
			}
		}


		/// <summary>
		/// LabelPorcentajeIsVisible and LabelNombreIsVisible are exclusive: the percentage shows
		/// when the execution chart is visible, and the coloured state name shows otherwise.
		/// </summary>
		private bool _labelPorcentajeIsVisible;
		public bool LabelPorcentajeIsVisible
		{
			get => _labelPorcentajeIsVisible;
			set
			{
				_labelPorcentajeIsVisible = value;
				OnPropertyChanged("LabelPorcentajeIsVisible");
			}
		}

		private bool _labelNombreIsVisible;
		public bool LabelNombreIsVisible
		{
			get => _labelNombreIsVisible;
			set
			{
				_labelNombreIsVisible = value;
				OnPropertyChanged("LabelNombreIsVisible");
			}
		}

		private Color _labelNombreTextColor;
		public Color LabelNombreTextColor
		{
			get => _labelNombreTextColor;
			set
			{
				_labelNombreTextColor = value;
				OnPropertyChanged("LabelNombreTextColor");
			}
		}


		/// <summary>
		/// CargarDatos sets both the estimated-time and predicted-time grids to true on every
		/// refresh.
		/// </summary>
		private bool _gridTEstIsVisible;
		public bool GridTEstIsVisible
		{
			get => _gridTEstIsVisible;
			set
			{
				_gridTEstIsVisible = value;
				OnPropertyChanged("GridTEstIsVisible");
			}
		}

		private bool _gridTPreIsVisible;
		public bool GridTPreIsVisible
		{
			get => _gridTPreIsVisible;
			set
			{
				_gridTPreIsVisible = value;
				OnPropertyChanged("GridTPreIsVisible");
			}
		}

		/// <summary>
		/// Mirrors excesoTemperatura of the latest record.
		/// </summary>
		private bool _iconoTermometroIsVisible;
		public bool IconoTermometroIsVisible
		{
			get => _iconoTermometroIsVisible;
			set
			{
				_iconoTermometroIsVisible = value;
				OnPropertyChanged("IconoTermometroIsVisible");
			}
		}

		/// <summary>
		/// Time elapsed since inicioPrograma, as H:MM:SS with hours not wrapped at 24; written by
		/// both reloadData and EjecutarDatosTiempos.
		/// </summary>
		private string _labelTiempo;
		public string LabelTiempo
		{
			get => _labelTiempo;
			set
			{
				_labelTiempo = value;
				OnPropertyChanged("LabelTiempo");
			}
		}

		/// <summary>
		/// EjecutarDatosTiempos assigns the same collection to all six state charts; the matching
		/// *FrameIsVisible flag decides which one the user sees.
		/// </summary>
		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartEjeItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartEjeItemsSource
		{
			get => _donutChartEjeItemsSource;
			set
			{
				_donutChartEjeItemsSource = value;
				OnPropertyChanged("DonutChartEjeItemsSource");
			}
		}

		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartParItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartParItemsSource
		{
			get => _donutChartParItemsSource;
			set
			{
				_donutChartParItemsSource = value;
				OnPropertyChanged("DonutChartParItemsSource");
			}
		}

		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartPreItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartPreItemsSource
		{
			get => _donutChartPreItemsSource;
			set
			{
				_donutChartPreItemsSource = value;
				OnPropertyChanged("DonutChartPreItemsSource");
			}
		}

		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartManItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartManItemsSource
		{
			get => _donutChartManItemsSource;
			set
			{
				_donutChartManItemsSource = value;
				OnPropertyChanged("DonutChartManItemsSource");
			}
		}

		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartAlarItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartAlarItemsSource
		{
			get => _donutChartAlarItemsSource;
			set
			{
				_donutChartAlarItemsSource = value;
				OnPropertyChanged("DonutChartAlarItemsSource");
			}
		}

		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartApaItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartApaItemsSource
		{
			get => _donutChartApaItemsSource;
			set
			{
				_donutChartApaItemsSource = value;
				OnPropertyChanged("DonutChartApaItemsSource");
			}
		}


		/// <summary>
		/// One frame per machine state, copied from the record's *ChartVisible flags. The
		/// preparation methods override PreFrameIsVisible as soon as a state change succeeds.
		/// </summary>
		private bool _ejeFrameIsVisible;
		public bool EjeFrameIsVisible
		{
			get => _ejeFrameIsVisible;
			set
			{
				_ejeFrameIsVisible = value;
				OnPropertyChanged("EjeFrameIsVisible");
			}
		}

		private bool _parFrameIsVisible;
		public bool ParFrameIsVisible
		{
			get => _parFrameIsVisible;
			set
			{
				_parFrameIsVisible = value;
				OnPropertyChanged("ParFrameIsVisible");
			}
		}

		private bool _preFrameIsVisible;
		public bool PreFrameIsVisible
		{
			get => _preFrameIsVisible;
			set
			{
				_preFrameIsVisible = value;
				OnPropertyChanged("PreFrameIsVisible");
			}
		}

		private bool _manFrameIsVisible;
		public bool ManFrameIsVisible
		{
			get => _manFrameIsVisible;
			set
			{
				_manFrameIsVisible = value;
				OnPropertyChanged("ManFrameIsVisible");
			}
		}

		private bool _alarFrameIsVisible;
		public bool AlarFrameIsVisible
		{
			get => _alarFrameIsVisible;
			set
			{
				_alarFrameIsVisible = value;
				OnPropertyChanged("AlarFrameIsVisible");
			}
		}

		private bool _apaFrameIsVisible;
		public bool ApaFrameIsVisible
		{
			get => _apaFrameIsVisible;
			set
			{
				_apaFrameIsVisible = value;
				OnPropertyChanged("ApaFrameIsVisible");
			}
		}

		/// <summary>
		/// Cast to ImageSource from the record's imagenestado in CargarDatos.
		/// </summary>
		private ImageSource _imagenEstadoImageSource;
		public ImageSource ImagenEstadoImageSource
		{
			get => _imagenEstadoImageSource;
			set
			{
				_imagenEstadoImageSource = value;
				OnPropertyChanged("ImagenEstadoImageSource");
			}
		}

		/// <summary>
		/// Highlight colour when cargarMantenimientos finds an overdue maintenance, neutral colour
		/// otherwise.
		/// </summary>
		private Color _mantenimientoGridBackgroundColor;
		public Color MantenimientoGridBackgroundColor
		{
			get => _mantenimientoGridBackgroundColor;
			set
			{
				_mantenimientoGridBackgroundColor = value;
				OnPropertyChanged("MantenimientoGridBackgroundColor");
			}
		}

		/// <summary>
		/// True only when the selected maintenance has a PDF or a link and the machine's state name
		/// equals LangFile.Mantenimiento.
		/// </summary>
		private bool _mantenimientoPDFIsVisible;
		public bool MantenimientoPDFIsVisible
		{
			get => _mantenimientoPDFIsVisible;
			set
			{
				_mantenimientoPDFIsVisible = value;
				OnPropertyChanged("MantenimientoPDFIsVisible");
			}
		}

		/// <summary>
		/// These action-panel flags share one base condition computed in CargarDatos: an operation
		/// exists, and either manual counting with operation assignment is enabled or the machine
		/// is semi-automatic.
		/// </summary>
		private bool _panelTerminarPararAchatarrarIsVisible;
		public bool PanelTerminarPararAchatarrarIsVisible
		{
			get => _panelTerminarPararAchatarrarIsVisible;
			set
			{
				_panelTerminarPararAchatarrarIsVisible = value;
				OnPropertyChanged("PanelTerminarPararAchatarrarIsVisible");
			}
		}

		private bool _bloqueTerminarPararOperaciones_3lineaIsVisible;
		public bool BloqueTerminarPararOperaciones_3lineaIsVisible
		{
			get => _bloqueTerminarPararOperaciones_3lineaIsVisible;
			set
			{
				_bloqueTerminarPararOperaciones_3lineaIsVisible = value;
				OnPropertyChanged("BloqueTerminarPararOperaciones_3lineaIsVisible");
			}
		}

		private bool _bloqueTerminarPieza_3lineaIsVisible;
		public bool BloqueTerminarPieza_3lineaIsVisible
		{
			get => _bloqueTerminarPieza_3lineaIsVisible;
			set
			{
				_bloqueTerminarPieza_3lineaIsVisible = value;
				OnPropertyChanged("BloqueTerminarPieza_3lineaIsVisible");
			}
		}

		private bool _bloqueAchatarrar_3lineaIsVisible;
		public bool BloqueAchatarrar_3lineaIsVisible
		{
			get => _bloqueAchatarrar_3lineaIsVisible;
			set
			{
				_bloqueAchatarrar_3lineaIsVisible = value;
				OnPropertyChanged("BloqueAchatarrar_3lineaIsVisible");
			}
		}

		/// <summary>
		/// Shown when existeSiguiente &gt; 0 on a machine that is neither semi-automatic nor
		/// distributing operation time.
		/// </summary>
		private bool _bloqueSiguiente_OperacionIsVisible;
		public bool BloqueSiguiente_OperacionIsVisible
		{
			get => _bloqueSiguiente_OperacionIsVisible;
			set
			{
				_bloqueSiguiente_OperacionIsVisible = value;
				OnPropertyChanged("BloqueSiguiente_OperacionIsVisible");
			}
		}


		/// <summary>
		/// Computed in CargarDatos and also read by ObtenerInformacionOperacionAnterior as a
		/// condition for its alert, so that alert depends on the last completed refresh.
		/// </summary>
		private bool _bloqueOperacionesPendientesIsVisible;
		public bool BloqueOperacionesPendientesIsVisible
		{
			get => _bloqueOperacionesPendientesIsVisible;
			set
			{
				_bloqueOperacionesPendientesIsVisible = value;
				OnPropertyChanged("BloqueOperacionesPendientesIsVisible");
			}
		}

		private bool _maquinaManual;
		public bool MaquinaManual
		{
			get => _maquinaManual;
			set
			{
				_maquinaManual = value;
				OnPropertyChanged("MaquinaManual");
			}
		}

		private bool _hasOperacion;
		public bool HasOperacion
		{
			get => _hasOperacion;
			set
			{
				_hasOperacion = value;
				OnPropertyChanged("HasOperacion");
			}
		}

		/// <summary>
		/// Shown when there is no operation and asignarOperaciones_hmi is on. On automatic machines
		/// with a palletizing system, CargarDatos hides it again afterwards.
		/// </summary>
		private bool _bloqueAsignarOperacionesIsVisible;
		public bool BloqueAsignarOperacionesIsVisible
		{
			get => _bloqueAsignarOperacionesIsVisible;
			set
			{
				_bloqueAsignarOperacionesIsVisible = value;
				OnPropertyChanged("BloqueAsignarOperacionesIsVisible");
			}
		}


		/// <summary>
		/// CargarDatos sets this to false on every refresh.
		/// </summary>
		private bool _fueraTaller_Menu_buttonIsVisible;
		public bool FueraTaller_Menu_buttonIsVisible
		{
			get => _fueraTaller_Menu_buttonIsVisible;
			set
			{
				_fueraTaller_Menu_buttonIsVisible = value;
				OnPropertyChanged("FueraTaller_Menu_buttonIsVisible");
			}
		}

		private bool _bloquePlanificadoIsVisible;
		public bool BloquePlanificadoIsVisible
		{
			get => _bloquePlanificadoIsVisible;
			set
			{
				_bloquePlanificadoIsVisible = value;
				OnPropertyChanged("BloquePlanificadoIsVisible");
			}
		}

		/// <summary>
		/// GestorDocumentalVisible, ObservacionVisible, CalidadVisible, MantenimientosVisible,
		/// HerramientaVisible and CabezalVisible mirror the record's *_hmi switches.
		/// </summary>
		bool gestorDocumentalVisible;
		public bool GestorDocumentalVisible
		{
			get => gestorDocumentalVisible;
			set
			{
				gestorDocumentalVisible = value;
				OnPropertyChanged("GestorDocumentalVisible");
			}
		}

		bool observacionVisible;
		public bool ObservacionVisible
		{
			get => observacionVisible;
			set
			{
				observacionVisible = value;
				OnPropertyChanged("ObservacionVisible");
			}
		}


		/// <summary>
		/// With preparacion_hmi on, exactly one of this and TerminarPreparacionGridIsVisible is
		/// true: the end grid in process type 3, the start grid otherwise.
		/// </summary>
		private bool _preparacionGridIsVisible;
		public bool PreparacionGridIsVisible
		{
			get => _preparacionGridIsVisible;
			set
			{
				_preparacionGridIsVisible = value;
				OnPropertyChanged("PreparacionGridIsVisible");
			}
		}

		private bool _terminarPreparacionGridIsVisible;
		public bool TerminarPreparacionGridIsVisible
		{
			get => _terminarPreparacionGridIsVisible;
			set
			{
				_terminarPreparacionGridIsVisible = value;
				OnPropertyChanged("TerminarPreparacionGridIsVisible");
			}
		}

		bool calidadVisible;
		public bool CalidadVisible
		{
			get => calidadVisible;
			set
			{
				calidadVisible = value;
				OnPropertyChanged("CalidadVisible");
			}
		}

		bool mantenimientosVisible;
		public bool MantenimientosVisible
		{
			get => mantenimientosVisible;
			set
			{
				mantenimientosVisible = value;
				OnPropertyChanged("MantenimientosVisible");
			}
		}

		bool herramientaVisible;
		public bool HerramientaVisible
		{
			get => herramientaVisible;
			set
			{
				herramientaVisible = value;
				OnPropertyChanged("HerramientaVisible");
			}
		}

		bool cabezalVisible;
		public bool CabezalVisible
		{
			get => cabezalVisible;
			set
			{
				cabezalVisible = value;
				OnPropertyChanged("CabezalVisible");
			}
		}

		/// <summary>
		/// True when the record has a palletizing system (idSistemaDePaletizado &gt; 0);
		/// onAppearing hides it until the first reload.
		/// </summary>
		bool paletizadoVisible;
		public bool PaletizadoVisible
		{
			get => paletizadoVisible;
			set
			{
				paletizadoVisible = value;
				OnPropertyChanged("PaletizadoVisible");
			}
		}

		/// <summary>
		/// Raw values of the principal axis, written by DibujarDatosEjesMaquina; when several axes
		/// are principal, the last one in the list wins.
		/// </summary>
		private string _labelrpmValue;
		public string LabelrpmValue
		{
			get => _labelrpmValue;
			set
			{
				_labelrpmValue = value;
				OnPropertyChanged("LabelrpmValue");
			}
		}

		private string _labelfeedValue;
		public string LabelfeedValue
		{
			get => _labelfeedValue;
			set
			{
				_labelfeedValue = value;
				OnPropertyChanged("LabelfeedValue");
			}
		}

		private string _labelTemperaturaValue;
		public string LabelTemperaturaValue
		{
			get => _labelTemperaturaValue;
			set
			{
				_labelTemperaturaValue = value;
				OnPropertyChanged("LabelTemperaturaValue");
			}
		}

		private string _labelPotenciaValue;
		public string LabelPotenciaValue
		{
			get => _labelPotenciaValue;
			set
			{
				_labelPotenciaValue = value;
				OnPropertyChanged("LabelPotenciaValue");
			}
		}

		private string _labelrpmValueP1;
		public string LabelrpmValueP1
		{
			get => _labelrpmValueP1;
			set
			{
				_labelrpmValueP1 = value;
				OnPropertyChanged("LabelrpmValueP1");
			}
		}

		private string _labelrpmValueP2;
		public string LabelrpmValueP2
		{
			get => _labelrpmValueP2;
			set
			{
				_labelrpmValueP2 = value;
				OnPropertyChanged("LabelrpmValueP2");
			}
		}


		/// <summary>
		/// Two-slice charts for spindle speed and the two potentiometers, built per axis by
		/// DibujarDatosEjesMaquina.
		/// </summary>
		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartCabezalItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartCabezalItemsSource
		{
			get => _donutChartCabezalItemsSource;
			set
			{
				_donutChartCabezalItemsSource = value;
				OnPropertyChanged("DonutChartCabezalItemsSource");
			}
		}

		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartPot1ItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartPot1ItemsSource
		{
			get => _donutChartPot1ItemsSource;
			set
			{
				_donutChartPot1ItemsSource = value;
				OnPropertyChanged("DonutChartPot1ItemsSource");
			}
		}

		private ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> _donutChartPot2ItemsSource;
		public ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> DonutChartPot2ItemsSource
		{
			get => _donutChartPot2ItemsSource;
			set
			{
				_donutChartPot2ItemsSource = value;
				OnPropertyChanged("DonutChartPot2ItemsSource");
			}
		}


		/// <summary>
		/// SiguienteOperacion opens this when no serial, cast or lot is requested, and
		/// GuardarConteo closes it. hayPopUpAbierto is set alongside it, so loss navigation waits
		/// meanwhile.
		/// </summary>
		private bool _popup_conteoOpen;
		public bool Popup_conteoOpen
		{
			get => _popup_conteoOpen;
			set
			{
				_popup_conteoOpen = value;
				OnPropertyChanged("Popup_conteoOpen");
			}
		}

		/// <summary>
		/// The finished, scrapped and set-aside counts typed into the count popup; GuardarConteo
		/// reads each once.
		/// </summary>
		private int _ntry_PiezasTerminadas;
		public int Ntry_PiezasTerminadas
		{
			get => _ntry_PiezasTerminadas;
			set
			{
				_ntry_PiezasTerminadas = value;
				OnPropertyChanged("Ntry_PiezasTerminadas");
			}
		}

		private int _ntry_PiezasAchatarradas;
		public int Ntry_PiezasAchatarradas
		{
			get => _ntry_PiezasAchatarradas;
			set
			{
				_ntry_PiezasAchatarradas = value;
				OnPropertyChanged("Ntry_PiezasAchatarradas");
			}
		}

		private int _ntry_PiezasApartadas;
		public int Ntry_PiezasApartadas
		{
			get => _ntry_PiezasApartadas;
			set
			{
				_ntry_PiezasApartadas = value;
				OnPropertyChanged("Ntry_PiezasApartadas");
			}
		}

		private bool _achatarrarActIndIsEnabled;
		public bool AchatarrarActIndIsEnabled
		{
			get => _achatarrarActIndIsEnabled;
			set
			{
				_achatarrarActIndIsEnabled = value;
				OnPropertyChanged("AchatarrarActIndIsEnabled");
			}
		}

		private bool _achatarrarActIndIsRunning;
		public bool AchatarrarActIndIsRunning
		{
			get => _achatarrarActIndIsRunning;
			set
			{
				_achatarrarActIndIsRunning = value;
				OnPropertyChanged("AchatarrarActIndIsRunning");
			}
		}

		private ImageSource _imagen_De_PopUpSource;
		public ImageSource Imagen_De_PopUpSource
		{
			get => _imagen_De_PopUpSource;
			set
			{
				_imagen_De_PopUpSource = value;
				OnPropertyChanged("Imagen_De_PopUpSource");
			}
		}

		/// <summary>
		/// CargarFoto rebuilds this on every load, with one decoded image per stored photo.
		/// </summary>
		private ObservableCollection<FotoOperacion> _lista_imagen_De_PopUpSource;
		public ObservableCollection<FotoOperacion> Lista_Imagen_De_PopUpSource
		{
			get => _lista_imagen_De_PopUpSource;
			set
			{
				_lista_imagen_De_PopUpSource = value;
				OnPropertyChanged("Lista_Imagen_De_PopUpSource");
			}
		}

		private bool _popUpFotoIsOpen;
		public bool PopUpFotoIsOpen
		{
			get => _popUpFotoIsOpen;
			set
			{
				_popUpFotoIsOpen = value;
				OnPropertyChanged("PopUpFotoIsOpen");
			}
		}

		/// <summary>
		/// True when an operation is assigned; set in CargarDatos.
		/// </summary>
		private bool popUpFotoHabilitado;
		public bool PopUpFotoHabilitado
		{
			get => popUpFotoHabilitado;
			set
			{
				popUpFotoHabilitado = value;
				OnPropertyChanged("PopUpFotoHabilitado");
			}
		}

		private string _observacionText;
		public string ObservacionText
		{
			get => _observacionText;
			set
			{
				_observacionText = value;
				OnPropertyChanged("ObservacionText");
			}
		}

		/// <summary>
		/// Set to a third of the main page's width and height whenever the observation popup opens.
		/// </summary>
		private double _contentContainer_observacionesWidthRequest;
		public double ContentContainer_observacionesWidthRequest
		{
			get => _contentContainer_observacionesWidthRequest;
			set
			{
				_contentContainer_observacionesWidthRequest = value;
				OnPropertyChanged("ContentContainer_observacionesWidthRequest");
			}
		}

		private double _contentContainer_observacionesHeightRequest;
		public double ContentContainer_observacionesHeightRequest
		{
			get => _contentContainer_observacionesHeightRequest;
			set
			{
				_contentContainer_observacionesHeightRequest = value;
				OnPropertyChanged("ContentContainer_observacionesHeightRequest");
			}
		}

		private bool _PopUpObservacionIsOpen;
		public bool PopUpObservacionIsOpen
		{
			get => _PopUpObservacionIsOpen;
			set
			{
				_PopUpObservacionIsOpen = value;
				OnPropertyChanged("PopUpObservacionIsOpen");
			}
		}

		private bool _drawerMenuIsOpen;
		public bool DrawerMenuIsOpen
		{
			get => _drawerMenuIsOpen;
			set
			{
				_drawerMenuIsOpen = value;
				OnPropertyChanged("DrawerMenuIsOpen");
			}
		}

		/// <summary>
		/// CargarDatos sets this from process type 3, and the preparation methods set it right
		/// after a state change succeeds. ObtenerInformacionOperacionAnterior skips its alert while
		/// it is true.
		/// </summary>
		private bool enPreparacion;
		public bool EnPreparacion
		{
			get => enPreparacion;
			set
			{
				enPreparacion = value;
				OnPropertyChanged("EnPreparacion");
			}
		}



		/// <summary>
		/// Computed at the end of CargarDatos: shown when the referenced-OF data belongs to this
		/// machine, lists at least one OF, and PreguntarReferencias is still true.
		/// </summary>
		private bool popUpOfsReferenciadasVisible;
		public bool PopUpOfsReferenciadasVisible
		{
			get => popUpOfsReferenciadasVisible;
			set
			{
				popUpOfsReferenciadasVisible = value;
				OnPropertyChanged("PopUpOfsReferenciadasVisible");
			}
		}

		/// <summary>
		/// onAppearing resets this to true. CerrarPopUpReferencias clears it, so the popup stays
		/// closed for the rest of that appearance.
		/// </summary>
		private bool preguntarReferencias;
		public bool PreguntarReferencias
		{
			get => preguntarReferencias;
			set
			{
				preguntarReferencias = value;
				OnPropertyChanged("PreguntarReferencias");
			}
		}

		/// <summary>
		/// Fetched for maquinaActual.id on every reloadData.
		/// </summary>
		private OFsReferenciadas oFsReferenciadas;
		public OFsReferenciadas OFsReferenciadas
		{
			get => oFsReferenciadas;
			set
			{
				oFsReferenciadas = value;
				OnPropertyChanged("OFsReferenciadas");
			}
		}

		/// <summary>
		/// Shows the lot, cast and serial entry panel before an OF that asks for them is assigned.
		/// </summary>
		private bool rellenarLoteColadaNserie;
		public bool RellenarLoteColadaNserie
		{
			get => rellenarLoteColadaNserie;
			set
			{
				rellenarLoteColadaNserie = value;
				OnPropertyChanged("RellenarLoteColadaNserie");
			}
		}

		private OF ofSeleccionada;

		/// <summary>
		/// Entry texts bound to that panel; asignarOF passes them as cast, serial and lot to
		/// AsignarOF_a_operacion.
		/// </summary>
		private String _entry_Nserietext;
		public String Entry_Nserietext
		{
			get => _entry_Nserietext;
			set
			{
				_entry_Nserietext = value;
				OnPropertyChanged("Entry_Nserietext");
			}
		}

		private String _entry_Coladatext;
		public String Entry_Coladatext
		{
			get => _entry_Coladatext;
			set
			{
				_entry_Coladatext = value;
				OnPropertyChanged("Entry_Coladatext");
			}
		}

		private String _entry_Lotetext;
		public String Entry_Lotetext
		{
			get => _entry_Lotetext;
			set
			{
				_entry_Lotetext = value;
				OnPropertyChanged("Entry_Lotetext");
			}
		}


		/// <summary>
		/// The constructor creates each service instance, and the view model keeps them for its
		/// whole life.
		/// </summary>
		private FendaFen.Portable.Services.MaquinaService _maquinaService;
		private FendaFen.Portable.Services.MaquinasService.OperacionesService _operacionesService;
		private FendaFen.Portable.Services.MaquinasService.PerdidasService _perdidasService;
		private FendaFen.Portable.Services.MaquinasHomeService _maquinasService;
		private readonly CalidadService _calidadService;
		private readonly Planificado_AsignarOFService _asignarOFService;
		private VisorProgramasService _visorProgramasService;
		/// <summary>
		/// Built in the constructor from a DatosMaquina wrapper and this view model. It also holds
		/// the foreground flag and the timer token source that onAppearing sets.
		/// </summary>
		public readonly NavegacionMaquina navegacion;


		public OF OFSeleccionada
		{
			get => ofSeleccionada;
			set
			{
				ofSeleccionada = value;
				OnPropertyChanged("OFSeleccionada");
			}
		}

		/// <summary>
		/// Debug timing logs. Each load prepends its duration in seconds and a separator, newest
		/// first, for display when ShowDebugg is on; DiferenciaCalidad and DiferenciaBonos work the
		/// same way.
		/// </summary>
		private string diferenciaGetMaquinas;
		public string DiferenciaGetMaquinas
		{
			get => diferenciaGetMaquinas;
			set
			{
				diferenciaGetMaquinas = value;
				OnPropertyChanged("DiferenciaGetMaquinas");
			}
		}

		private string diferenciaCalidad;
		public string DiferenciaCalidad
		{
			get => diferenciaCalidad;
			set
			{
				diferenciaCalidad = value;
				OnPropertyChanged("DiferenciaCalidad");
			}
		}

		private string diferenciaBonos;
		public string DiferenciaBonos
		{
			get => diferenciaBonos;
			set
			{
				diferenciaBonos = value;
				OnPropertyChanged("DiferenciaBonos");
			}
		}

		/// <summary>
		/// Timestamp log of the 10 second timer's ticks; StartTimer2 logs the 60 second timer.
		/// </summary>
		private string startTimer;
		public string StartTimer
		{
			get => startTimer;
			set
			{
				startTimer = value;
				OnPropertyChanged("StartTimer");
			}
		}

		private string startTimer2;
		public string StartTimer2
		{
			get => startTimer2;
			set
			{
				startTimer2 = value;
				OnPropertyChanged("StartTimer2");
			}
		}

		/// <summary>
		/// Read from the application property modoDebugg on every appearance.
		/// </summary>
		private bool showDebugg;
		public bool ShowDebugg
		{
			get => showDebugg;
			set
			{
				showDebugg = value;
				OnPropertyChanged("ShowDebugg");
			}
		}

		/// <summary>
		/// EnEjecucion holds for process types 1 and 3 and EnParada for type 2, both only with an
		/// operation assigned. update_parada and update_ejecucion flip them before the reload
		/// confirms the change.
		/// </summary>
		private bool enEjecucion;
		public bool EnEjecucion
		{
			get => enEjecucion;
			set
			{
				enEjecucion = value;
				OnPropertyChanged("EnEjecucion");
			}
		}

		private bool enParada;
		public bool EnParada
		{
			get => enParada;
			set
			{
				enParada = value;
				OnPropertyChanged("EnParada");
			}
		}

		/// <summary>
		/// AchatarrarPieza clears this when scrapping starts, and every reloadData sets it back.
		/// </summary>
		private bool contadorRecargado;
		public bool ContadorRecargado
		{
			get => contadorRecargado;
			set
			{
				contadorRecargado = value;
				OnPropertyChanged("ContadorRecargado");
			}
		}

		/// <summary>
		/// Description of the first alarm entry, fetched only while the alarm frame is visible.
		/// </summary>
		private string descripcionAlarma;
		public string DescripcionAlarma
		{
			get => descripcionAlarma;
			set
			{
				descripcionAlarma = value;
				OnPropertyChanged("DescripcionAlarma");
			}
		}

		/// <summary>
		/// Reads TerminarPieza when the record requests serial, cast or lot, and
		/// ActualizarCantidades otherwise.
		/// </summary>
		private string _labelTerminarPieza;
		public string LabelTerminarPieza
		{
			get => _labelTerminarPieza;
			set
			{
				_labelTerminarPieza = value;
				OnPropertyChanged("LabelTerminarPieza");
			}
		}

		// controlar el Visor de programas
		private bool _abrirPopupVisor;
		public bool AbrirPopupVisor
		{
			get => _abrirPopupVisor;
			set
			{
				_abrirPopupVisor = value;
				OnPropertyChanged("AbrirPopupVisor");
			}
		}

		/// <summary>
		/// Time left until the next quality check, computed by comprobarNumValoresCalidad; it reads
		/// "0:00:00" when no check interval applies.
		/// </summary>
		private string _tiempoCalidadRestante;

		public string TiempoCalidadRestante
		{
			get => _tiempoCalidadRestante;
			set
			{
				_tiempoCalidadRestante = value;
				OnPropertyChanged("TiempoCalidadRestante");
			}
		}

		private bool _tiempoCalidadTiempoVisible;

		public bool TiempoCalidadVisible
		{
			get => _tiempoCalidadTiempoVisible;
			set
			{
				_tiempoCalidadTiempoVisible = value;
				OnPropertyChanged("TiempoCalidadVisible");
			}
		}

		/// <summary>
		/// A flag despite its name: true when either the next-operation block or the
		/// pending-operations block takes the fourth column.
		/// </summary>
		private bool _bloque_CuartaColumna_Width;
		public bool Bloque_CuartaColumna_Width
		{
			get => _bloque_CuartaColumna_Width;
			set
			{
				_bloque_CuartaColumna_Width = value;
				OnPropertyChanged("Bloque_CuartaColumna_Width");
			}
		}


		/* Puesto offline */

		DatosMaquina datosMaquina;

		/// <summary>
		/// The working copy of the machine record that every method reads. After each reload,
		/// CargarDatos overwrites it from datosMaquinaHistorico through copy.
		/// </summary>
		public FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual;
		/// <summary>
		/// Axis values, replaced on every CargarDatosEjesMaquina call.
		/// </summary>
		FendaFen.Portable.Models.MaquinaModel.MaquinaModel.ValoresEjesMaquinaList maquinaActualValores;
		/// <summary>
		/// Lot time of the current operation from the last EjecutarDatosTiempos call.
		/// comprobarNumValoresCalidad counts the next quality check from it, and it is 0 before the
		/// first time load.
		/// </summary>
		int tiempoLote;
		/// <summary>
		/// Ensures the no-OF alert in reloadDataMenuMaquina is shown at most once per view model.
		/// </summary>
		bool mostrarOFnoAsignada = false;
		int idMantenimientoPredefinido;

		/// <summary>
		/// Unjustified stops from the last getParadasNoJustificadas call. CargarDatos checks its
		/// count, and the actualizarPerdidasSinAsignar message empties it.
		/// </summary>
		public listadAsignOperacionesNew listaParadasNoJustificadas;

		/// <summary>
		/// Foreground flag. Navigation handlers read and clear it as a one-shot guard, and the
		/// timers stop once it is false.
		/// </summary>
		public bool primerPlano;
		/// <summary>
		/// True while the timers run. A timer that sees the screen out of the foreground resets it,
		/// so the next onAppearing starts new timers.
		/// </summary>
		public bool continuaEnPantalla;
		/// <summary>
		/// cargandoMaquinas, cargandoBonos, cargandoCalidad and cargandoMantenimientos mark a load
		/// in progress, so a timer tick skips that load instead of starting an overlapping one.
		/// </summary>
		public bool cargandoMaquinas;
		public bool cargandoBonos;
		public bool cargandoCalidad;
		public bool cargandoMantenimientos;
		/// <summary>
		/// The record returned by the latest reloadData; CargarDatos copies it into maquinaActual
		/// only when the ids match.
		/// </summary>
		FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData datosMaquinaHistorico;
		FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData infOperacionAnteriorAux;
		/// <summary>
		/// Server time parsed in reloadData. CargarDatos adds 5 seconds on each call, and
		/// EjecutarDatosTiempos measures elapsed time against it.
		/// </summary>
		DateTime horaServidor;
		/// <summary>
		/// Copied from justificar_paradas_app. When it is true and there are unjustified stops,
		/// ComprobarPerdidas is called to open the losses page.
		/// </summary>
		public bool Justificar_paradas_app;
		public bool alertaParadasNoJustificadasAbierto;
		/// <summary>
		/// Prevents a second start-another-piece dialog while one is still waiting for an answer.
		/// </summary>
		bool preguntaLanzada;




		public MaquinaViewModel(FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maq = null)
		{
			// Creates the services, seeds the first-time flags and debug logs, fills the header
			// labels from user data, builds navegacion and subscribes to mantenimientoAsignado.
			// That subscription stays active after onDisappearing, because
			// unsuscribeFromMessaginCenters does not remove it. maq is dereferenced straight away,
			// so a record has to be passed in.
			_operacionesService = new FendaFen.Portable.Services.MaquinasService.OperacionesService();
			_perdidasService = new FendaFen.Portable.Services.MaquinasService.PerdidasService();
			_calidadService = new CalidadService();
			_asignarOFService = new Planificado_AsignarOFService();

			_bloqueOperacionObservacionesBackgroundColor = Color.Transparent;

			maquinaActualValores = new FendaFen.Portable.Models.MaquinaModel.MaquinaModel.ValoresEjesMaquinaList();
			listaParadasNoJustificadas = new listadAsignOperacionesNew();
			primerPlano = true;
			infOperacionAnteriorAux = new FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData();
			mantenimientos = new ObservableCollection<itemMantenimiento>();
			shouldRun = true;
			observacionPrevia = "";
			primeraVez = true;
			primeraVezTiempoPreparacion = true;
			primeraVezPerdidas = true;
			tienePerdidas = true;
			DiferenciaBonos = "";
			DiferenciaCalidad = "";
			DiferenciaGetMaquinas = "";
			TieneIdHO = true;
			StartTimer = "";
			StartTimer2 = "";
			ContadorRecargado = true;
			ActivarReanudarPararOperacion = true;

			Console.WriteLine(maq.idOperario);
			Console.WriteLine(GlobalObject.UserData.Usuarios_TiposId);


			_maquinaService = new FendaFen.Portable.Services.MaquinaService();
			_maquinasService = new MaquinasHomeService();

			// maquinaActual refers to the caller's maq object.
			maquinaActual = maq;
			// tienePerdidas starts from the record's sinJustificar and decides the first losses
			// colour in CargarDatos.
			tienePerdidas = maq.sinJustificar;

			// Se inyectan al constructor sus datos
			navegacion = new NavegacionMaquina(new DatosMaquina(maquinaActual), this);

			primerPlano = true;

			primeraVez = true;
			primeraVezTiempoPreparacion = true;
			primeraVezPerdidas = true;

			_visorProgramasService = new VisorProgramasService();

			TieneMantenimiento = false;
			SinMantenimiento = true;

			NombreEmpresa = GlobalObject.UserData.NombreEmpresa;
			Operario = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
			Version_app = LangFile.Version + ": " + GlobalObject.UserData.versionApp;
			PreguntarReferencias = true;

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

			NombreMantenimiento = "";
			TieneMantenimiento = false;
			SinMantenimiento = true;
			TieneRepositorio = false;

			// The maintenance page reports its choice here; a null item means no maintenance is
			// assigned, and the two flags stay opposite in both cases.
			MessagingCenter.Subscribe<MantenimientosAsignar, itemMantenimiento>(this, "mantenimientoAsignado", (sender, mantenimiento) =>
			{
				if (mantenimiento != null)
				{
					NombreMantenimiento = mantenimiento.nombreMantenimiento;
					TieneMantenimiento = true;
					SinMantenimiento = false;
				}
				else
				{
					TieneMantenimiento = false;
					SinMantenimiento = true;
				}
			});
		}

		public void subscribe2MessagingCenters()
		{
			// onAppearing calls this on every appearance, so the four handlers registered at the
			// end are removed first to avoid duplicates. cargarDatosMaquinasOffline, dispose and
			// finalizarMantenimiento are instead removed by unsuscribeFromMessaginCenters during
			// onDisappearing.
			MessagingCenter.Unsubscribe<AsignarPerdidas, ItemObservacionesTipo>(this, "perdidaPiezaAchatarrada");
			MessagingCenter.Unsubscribe<DistribucionPreparacionViewModel>(this, "preparacion");
			MessagingCenter.Unsubscribe<DistribucionPreparacionViewModel>(this, "terminarPreparacion");
			MessagingCenter.Unsubscribe<Perdidas, bool>(this, "actualizarPerdidasSinAsignar");
			MessagingCenter.Subscribe<MaquinaOffline>(this, "cargarDatosMaquinasOffline", (sender) =>
			{
				cargarDatosMaquinaOffline();
			});
			// A dispose message drops the foreground flag and removes the three subscriptions that
			// unsuscribeFromMessaginCenters handles.
			MessagingCenter.Subscribe<MaquinaOffline>(this, "dispose", (sender) =>
			{
				primerPlano = false;
				unsuscribeFromMessaginCenters();
			});
			MessagingCenter.Subscribe<prueba, string>(this, "finalizarMantenimiento", (sender, args) =>
			{
				// A null reason is passed on as an empty string.
				string motivo = args ?? "";
				SeguroMant(motivo);
			});
			MessagingCenter.Subscribe<AsignarPerdidas, ItemObservacionesTipo>(this, "perdidaPiezaAchatarrada", (sender, perdida) =>
			{
				// AsignarPerdidas raises this with the chosen loss. achatarrarPiezaConPerdida
				// checks achatarrada before its first await, and the flag set here makes later
				// messages return early until reloadData clears it.
				achatarrarPiezaConPerdida(perdida);
				achatarrada = true;
			});
			MessagingCenter.Subscribe<DistribucionPreparacionViewModel>(this, "preparacion", (sender) =>
			{
				// DistribucionPreparacion reports the start and the end of preparation through
				// these two messages.
				actualizarEstadoPreparacion(true);
			});
			MessagingCenter.Subscribe<DistribucionPreparacionViewModel>(this, "terminarPreparacion", (sender) =>
			{
				actualizarEstadoPreparacion(false);
			});
			MessagingCenter.Subscribe<Perdidas, bool>(this, "actualizarPerdidasSinAsignar", (sender, sinJustificar) =>
			{
				// Takes the losses page's result and resets primeraVezPerdidas, so the next
				// CargarDatos colours the losses block from tienePerdidas rather than from the
				// stop list. With no pending losses the list is emptied.
				maquinaActual.sinJustificar = sinJustificar;
				tienePerdidas = maquinaActual.sinJustificar;
				primeraVezPerdidas = true;
				if (!tienePerdidas)
				{
					listaParadasNoJustificadas.data = new ObservableCollection<ItemAsignOperacionesNew>();
				}
			});
		}

		public void unsuscribeFromMessaginCenters()
		{
			// Removes only the three subscriptions that subscribe2MessagingCenters does not remove
			// itself.
			MessagingCenter.Unsubscribe<MaquinaOffline>(this, "cargarDatosMaquinasOffline");
			MessagingCenter.Unsubscribe<prueba, string>(this, "finalizarMantenimiento");
			MessagingCenter.Unsubscribe<MaquinaOffline>(this, "dispose");
		}


		bool _tieneRepositorio;
		public bool TieneRepositorio
		{
			get => _tieneRepositorio;
			set
			{
				_tieneRepositorio = value;
				OnPropertyChanged("TieneRepositorio");
			}
		}

		RepositorioMaquina RepositorioMaquina;

		public RepositorioMaquina repositorioMaquina
		{
			get => RepositorioMaquina;
			set
			{
				RepositorioMaquina = value;
				OnPropertyChanged("RepositorioMaquina");
			}
		}

		public async void CargarListaRepositoriosMaquinas()
		{
			// Uses the first repository whose idMaquina matches. When none matches,
			// TieneRepositorio and RepositorioMaquina keep their previous values.
			RepositorioCargadoLoading = false;
			ObservableCollection<RepositorioMaquina> listaRepositoriosMaquinas = await _visorProgramasService.GetRepositoriosMaquinas();
			if (listaRepositoriosMaquinas.Where(rep => rep.idMaquina == maquinaActual.id).Count() > 0)
			{
				RepositorioMaquina = listaRepositoriosMaquinas.Where(rep => rep.idMaquina == maquinaActual.id).ToList()[0];
				TieneRepositorio = true;
			}
		}

		async void cargarDatosMaquinaOffline()
		{
			// An offline data-ready message reruns the whole appearance sequence.
			onAppearing();
		}


		public async void onAppearing()
		{
			// Resets the per-appearance flags and busy state, subscribes to messages again, and
			// marks the screen as foreground both here and in navegacion, whose flag the timers
			// read.
			AchatarrarActIndIsEnabled = false;
			AchatarrarActIndIsRunning = false;
			ContadorRecargado = true;
			ActivarReanudarPararOperacion = true;
			CalidadVisible = maquinaActual.calidad_hmi;
			PaletizadoVisible = false;

			// modoDebugg must exist in Application.Current.Properties and hold a bool, because the
			// value is unboxed directly.
			ShowDebugg = (bool)Xamarin.Forms.Application.Current.Properties["modoDebugg"];

			navegacion.setPrimerPlano(true);

			subscribe2MessagingCenters();
			IsBusy = true;
			primerPlano = true;
			hayPopUpAbierto = false;
			PreguntarReferencias = true;

			PreparacionLoadingState(false);
			MantenimientoLoadingState(false);

			var cronometro = Stopwatch.StartNew();

			AbrirPopupVisor = false;

			if (Application.Current.Properties.ContainsKey("perdidaJustificada"))
			{
				var hola = (bool)Application.Current.Properties["perdidaJustificada"];
			}

			// On the first appearance, or after the timers have stopped, everything is loaded and
			// new timers are started. Otherwise only the machine record is reloaded, because the
			// timers from the earlier appearance are still running.
			if (!continuaEnPantalla)
			{
				continuaEnPantalla = true;
				BonosCargadosLoading = true;
				CalidadCargadoLoading = true;
				RepositorioCargadoLoading = true;
				cronometro.Stop();
				await reloadAllDataMaquina();

				// These four are async void and run concurrently after the first reload;
				// cargarPrimeraVezBonosCalidad waits 2 seconds before its own loads.
				EjecutarDatosTiempos();
				ObtenerInformacionOperacionAnterior();
				cargarPrimeraVezBonosCalidad();
				CargarListaRepositoriosMaquinas();

				// The timers are created on the main thread. Device.StartTimer repeats a callback
				// while it returns true, so returning primerPlano stops each timer once the screen
				// leaves the foreground.
				Device.BeginInvokeOnMainThread(
					() =>
					{
						var cts2 = new CancellationTokenSource();
						navegacion.setTokenSource(cts2);
						var token = cts2.Token;
						// Every 10 seconds: refresh primerPlano from navegacion and start a reload
						// unless one is still in progress; the reload is not awaited.
						Device.StartTimer(TimeSpan.FromSeconds(10), () =>
						{
							StartTimer = DateTime.Now + " &#10; " + StartTimer;
							primerPlano = navegacion.getPrimerPlano();
							if (!primerPlano)
							{
								continuaEnPantalla = false;
								return false;
							}
							if (!cargandoMaquinas)
							{
								reloadAllDataMaquina();
							}
							return primerPlano;
						});

						// Every 120 seconds: recalculate the times and check pending operations.
						// This timer reads the field primerPlano, which the other two timers
						// refresh from navegacion.
						Device.StartTimer(TimeSpan.FromSeconds(120), () =>
						{
							if (!primerPlano)
							{
								continuaEnPantalla = false;
								return false;
							}
							EjecutarDatosTiempos();
							ObtenerInformacionOperacionAnterior();
							return primerPlano;
						});

						// Every 60 seconds: losses, quality and maintenance, each skipped while
						// its own previous load is still running.
						Device.StartTimer(TimeSpan.FromSeconds(60), () =>
						{
							StartTimer2 = DateTime.Now + " &#10; " + StartTimer2;
							primerPlano = navegacion.getPrimerPlano();
							if (!primerPlano)
							{
								continuaEnPantalla = false;
								return false;
							}
							if (!cargandoBonos)
							{
								getParadasNoJustificadas();
							}
							if (!cargandoCalidad)
							{
								comprobarNumValoresCalidad();
							}
							if (!cargandoMantenimientos)
							{
								cargarMantenimientos();
							}
							return primerPlano;
						});
					});
			}
			else
			{
				// Si esta en modo primer plano, actualizamos los datos de la maquina
				await reloadAllDataMaquina();
			}
			// Cleared after the first reload finishes; the unawaited loads started above may still
			// be running.
			IsBusy = false;
		}

		private async void EjecutarDatosTiempos()
		{
			// Loads this machine's times, then rewrites the per-piece estimate, the elapsed time,
			// the percentage and the six donut charts. Errors go to the console and leave the
			// previous values in place.
			try
			{
				TiemposMaquinas = await _maquinasService.cargar_tiempos(maquinaActual.id.ToString());
				var infOperacionActual = TiemposMaquinas.Where(tiempo => tiempo.idMaquina == maquinaActual.id).FirstOrDefault();
				// When no time entry matches, a default TiempoMaquina is used, so all times read
				// as its defaults.
				if (infOperacionActual == null)
				{
					infOperacionActual = new TiempoMaquina();
				}
				double tiempoUltimaPiezaHechás = infOperacionActual.tiempoLote;
				tiempoLote = infOperacionActual.tiempoLote;
				// Without lots and with an operation, the estimate shown is per piece:
				// tiempoEstimadoSegundos divided by cantidad, with cantidad raised to at least 1.
				// For example, 7200 s for 4 pieces gives 1800 s, shown as "0:30:00"; hours past 24
				// are added to the hour field instead of shown as days.
				if (!maquinaActual.usa_Lotes && maquinaActual.idOperacion > 0)
				{
					tiempoUltimaPiezaHechás = infOperacionActual.tiempoUltimaPieza;
					int cantidad = maquinaActual.cantidad;
					if (cantidad < 1)
					{
						cantidad = 1;
					}
					TimeSpan ts = TimeSpan.FromSeconds(maquinaActual.tiempoEstimadoSegundos / cantidad);
					maquinaActual.tiempoEstimado = string.Format("{0}:{1}:{2}", ts.Days * 24 + ts.Hours, ts.Minutes.ToString("D2"), ts.Seconds.ToString("D2"));
				}
				// In process type 3 the preparation times replace the production times.
				if (maquinaActual.idProcesos_Tipo == 3)
				{
					if (maquinaActual.usa_Lotes)
					{
						tiempoUltimaPiezaHechás = infOperacionActual.tiempoLotePrep;
					}
					else
					{
						tiempoUltimaPiezaHechás = infOperacionActual.tiempoUltimaPiezaPrep;

					}
				}
				// Elapsed time runs from inicioPrograma to the stored server time, plus one
				// second. For example, 1 day, 1 h, 3 min and 4 s becomes "25:03:05".
				var startTime = DateTime.Parse(maquinaActual.inicioPrograma);
				var fechaActual = horaServidor;
				var timeSpan = fechaActual - startTime;
				timeSpan = timeSpan.Add(new TimeSpan(0, 0, 1));
				timeSpan.ToString(@"hh\:mm\:ss");
				maquinaActual.tiempoEjecucion = string.Format("{0}:{1}:{2}", timeSpan.Days * 24 + timeSpan.Hours, timeSpan.Minutes.ToString("D2"), timeSpan.Seconds.ToString("D2"));
				// A zero estimate is raised to 1 second so the single-piece formula below cannot
				// divide by zero. A null estimate counts as 0, and the single-piece formula is
				// then skipped.
				int temMas = 0;
				if (maquinaActual.tiempoEstimado != null)
				{
					if (TimeSpan.Parse(maquinaActual.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds == 0)
					{
						temMas = 1;
					}
				}
				// With lots the estimate is per piece, so it is multiplied by cantidad to get the
				// lot total.
				double tiempoaHechás2 = maquinaActual.tiempoEstimado != null ? TimeSpan.Parse(maquinaActual.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds : 0;
				if (maquinaActual.usa_Lotes)
				{
					tiempoaHechás2 = tiempoaHechás2 * maquinaActual.cantidad;
				}
				tiempoaHechás2 = tiempoaHechás2 + temMas;
				// By default progress is the higher of the manual and automatic counters over the
				// ordered quantity; 30 of 120 gives 25. For a single piece it is the remaining
				// share of the estimate instead: a last piece of 600 s against an 1800 s estimate
				// gives 100 - 33.3 = 66.7, stored as 67.
				double porcentaje = ((Convert.ToDouble(Math.Max(maquinaActual.contadorManualTotal, maquinaActual.contadorAutomaticoTotal)) / Convert.ToDouble(maquinaActual.cantidad))) * 100;
				if (maquinaActual.cantidad == 1 && tiempoaHechás2 != 0)
				{
					porcentaje = 100 - Convert.ToDouble((tiempoUltimaPiezaHechás * 100) / tiempoaHechás2);
				}
				ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> listaDatos = new ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData>();
				// Over 100 percent, or no operation, draws a full ring (100 against 1).
				if (porcentaje > 100 || !maquinaActual.hasOperacion)
				{
					listaDatos = GetCategoricalData(100, 1);
					maquinaActual.porcentaje = "100";
					LabelPorcentaje = maquinaActual.porcentaje.ToString();
				}
				else
				{
					LabelPorcentaje = Convert.ToInt32(porcentaje) + "%";
					// Negative values are clamped to 0 for the stored percentage and the chart.
					if (porcentaje < 0)
					{
						porcentaje = 0;
					}
					maquinaActual.porcentaje = Convert.ToInt32(porcentaje).ToString();
					listaDatos = GetCategoricalData(Convert.ToInt32(porcentaje), 100 - Convert.ToInt32(porcentaje));
				}
				maquinaActual.circuloEjecucionData = listaDatos;
				DonutChartEjeItemsSource = maquinaActual.circuloEjecucionData;
				DonutChartParItemsSource = maquinaActual.circuloEjecucionData;
				DonutChartPreItemsSource = maquinaActual.circuloEjecucionData;
				DonutChartManItemsSource = maquinaActual.circuloEjecucionData;
				DonutChartAlarItemsSource = maquinaActual.circuloEjecucionData;
				DonutChartApaItemsSource = maquinaActual.circuloEjecucionData;
				LabelTiempo = maquinaActual.tiempoEjecucion;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}

		private async void ObtenerInformacionOperacionAnterior()
		{
			// Checks the machine's pending operations. The alert fires at most once per view
			// model, because only the constructor sets primeraVez to true. It also needs: no
			// preparation in progress, the app property pedirCierreOperacionAnterior, an open
			// shift and a visible pending block. Accepting opens the pending-operations page.
			try
			{
				BackgrounColorRedOperacionesPendientes = false;
				ObservableCollection<AsignacionMultiple> listaDeOperaciones = await _operacionesService.Get_operaciones_pendientes(maquinaActual.id);
				if (listaDeOperaciones.Count() > 0 && primeraVez && !EnPreparacion && Convert.ToBoolean(Application.Current.Properties["pedirCierreOperacionAnterior"]) && TieneTurnoAbierto && BloqueOperacionesPendientesIsVisible)
				{
					BackgrounColorRedOperacionesPendientes = true;
					primeraVez = false;
					Device.BeginInvokeOnMainThread(async () =>
					{
						if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.OperacionesPendientesAviso, LangFile.Aceptar, LangFile.Cancelar))
						{
							AbrirOperacionesPendientes();
						}
					});
				}
				// The highlight flag follows the list count whether or not the alert conditions
				// held.
				if (listaDeOperaciones.Count() > 0)
				{
					BackgrounColorRedOperacionesPendientes = true;
				}
				else
				{
					BackgrounColorRedOperacionesPendientes = false;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("ERROR ObtenerInformacionOperacionAnterior: " + ex.Message);
			}
		}

		private async void cargarPrimeraVezBonosCalidad()
		{
			// Waits 2 seconds after the first reload before the three loads that the 60 second
			// timer repeats afterwards.
			await Task.Delay(2000);
			getParadasNoJustificadas();
			comprobarNumValoresCalidad();
			cargarMantenimientos();
		}

		private async void comprobarNumValoresCalidad()
		{
			// The quality colour is refreshed here only for machines with a numeroSerieHP.
			// CargarDatos handles machines without a serial number, using the record's own counts.
			cargandoCalidad = true;
			// Cargar numero de calidad
			if (!string.IsNullOrEmpty(maquinaActual?.numeroSerieHP))
			{
				var inicio = DateTime.Now;
				var numValoresCalidad = await _maquinaService.getNumValoresCalidad(maquinaActual.idOperacion, maquinaActual.numeroSerieHP);
				CalidadCargadoLoading = false;
				var fin = DateTime.Now;
				DiferenciaCalidad = (fin - inicio).TotalSeconds + " &#10; " + DiferenciaCalidad;
				BloqueCalidadIsVisible = true;
				CalidadVisible = maquinaActual.calidad_hmi;
				if (maquinaActual.operacionCalidad && numValoresCalidad > 0)
				{
					// Values are pending when nothing is saved and nothing validated, or when the
					// saved and validated counts differ: 0/0 and 3/2 are highlighted, 3/3 is not.
					if ((maquinaActual.numValoresGuardadosCalidad == 0 && maquinaActual.numValoresValidadosCalidad == 0) ||
					   maquinaActual.numValoresGuardadosCalidad != maquinaActual.numValoresValidadosCalidad)
					{
						BloqueCalidadBackgroundColor = Color.FromHex("#80F35049");
						navegacion.calidadPorInputar = true;
					}
					else
					{
						BloqueCalidadBackgroundColor = Color.FromHex("#99313139");
						navegacion.calidadPorInputar = false;
					}
				}
				else
				{
					BloqueCalidadBackgroundColor = Color.FromHex("#99313139");
					navegacion.calidadPorInputar = false;
				}
			}

			try
			{
				// Each returned value is a check interval in seconds. The time left for an
				// interval is its next multiple strictly above tiempoLote, minus tiempoLote. With
				// tiempoLote 700, interval 300 gives 900 - 700 = 200 and interval 500 gives 1000 -
				// 700 = 300; the smaller, 200, shows as "0:03:20". An exact multiple such as 600
				// with interval 300 gives a full 300.
				List<int> tocaControl = await _calidadService.Get_Tiempo_Calidad(maquinaActual.idOperacion);
				int resultado = 999999999;

				TiempoCalidadVisible = false;
				foreach (int tiempo in tocaControl)
				{
					TiempoCalidadVisible = true;
					int aCalcular = ((int)Math.Floor(((decimal)tiempoLote / (decimal)tiempo)) + 1) * tiempo;
					int resAux = 0;
					if (aCalcular <= 0)
					{
						resAux = tiempo - tiempoLote;
					}
					else
					{
						resAux = aCalcular - tiempoLote;
					}

					resultado = Math.Min(resultado, resAux);
				}

				// The starting value survives only when the list is empty; the time shown is then
				// zero and TiempoCalidadVisible stays false.
				if (resultado == 999999999)
				{
					resultado = 0;
				}

				TimeSpan ts = new TimeSpan(0, 0, resultado);

				TiempoCalidadRestante = string.Format("{0}:{1}:{2}", ts.Days * 24 + ts.Hours, ts.Minutes.ToString("D2"), ts.Seconds.ToString("D2"));
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}

			cargandoCalidad = false;

		}

		public async void getParadasNoJustificadas()
		{
			// Loads the stops still unjustified up to now and sets the losses pair; every branch
			// clears cargandoBonos so the 60 second timer can load again. When stops are pending
			// and justificar_paradas_app is on, ComprobarPerdidas opens the losses page unless
			// alertaParadasNoJustificadasAbierto is set.
			try
			{
				cargandoBonos = true;
				var inicio = DateTime.Now;
				listaParadasNoJustificadas = await _maquinaService.Get_paradasNoJustificadas(maquinaActual.id, DateTime.Now, "");
				BonosCargadosLoading = false;
				var fin = DateTime.Now;
				DiferenciaBonos = (fin - inicio).TotalSeconds + " &#10; " + DiferenciaBonos;
				if (!maquinaActual.perdidas_hmi)
				{// noPerdidas
					BloqueBonosIsVisible = false;
					BloqueBonosRojoIsVisible = false;
					cargandoBonos = false;
					return;
				}
				else if (listaParadasNoJustificadas.data.Count > 0)
				{// Hay Perdidas
					BloqueBonosIsVisible = false;
					BloqueBonosRojoIsVisible = true;
					cargandoBonos = false;
					if (Justificar_paradas_app && !alertaParadasNoJustificadasAbierto)
					{
						ComprobarPerdidas();
					}
					return;
				}
				else
				{
					BloqueBonosIsVisible = true;
					BloqueBonosRojoIsVisible = false;
					cargandoBonos = false;
				}


			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				cargandoBonos = false;
			}

		}

		public void onDisappearing()
		{
			// Marks the screen as background here and in navegacion, so the timers stop at their
			// next tick, and removes the subscriptions made for each appearance.
			IsBusy = false;
			primerPlano = false;
			navegacion.setPrimerPlano(primerPlano);
			unsuscribeFromMessaginCenters();
		}

		/**
		 * GESTIONAR LAS MAQUINAS 
		 */
		public void PreparacionLoadingState(bool encendido)
		{
			// Switches both preparation spinners together. The grid is enabled only when not
			// loading, and not in the case where preparation time is not distributed, operation
			// time is, and an operation is assigned.
			PreparacionActIndIsEnabled = encendido;
			PreparacionActIndIsRunning = encendido;
			PreparacionActIndIsVisible = encendido;
			PreparacionActInd2IsEnabled = encendido;
			PreparacionActInd2IsRunning = encendido;
			PreparacionActInd2IsVisible = encendido;
			bool soloDistribuirPrep = (!maquinaActual.distribuirTiempoPreparacion && maquinaActual.distribuirTiempoOperacion && (maquinaActual.idOperacion > 0));
			PreparacionGridIsEnabled = !encendido && !soloDistribuirPrep;
		}

		public void MantenimientoLoadingState(bool encendido)
		{
			// Used while a maintenance state change is running; CargarDatos and SeguroMant turn it
			// off.
			MantenimientoActIndIsEnabled = encendido;
			MantenimientoActIndIsRunning = encendido;
			MantenimientoActIndIsVisible = encendido;
			MantenimientoGridIsEnabled = !encendido;
		}

		public async Task<int> reloadAllDataMaquina()
		{
			// Fetches the record and the axis values in parallel, then maps them through
			// reloadDataMenuMaquina. CargarDatos there is async void and not awaited, so
			// cargandoMaquinas clears before CargarDatos finishes its own awaits. The method
			// returns 1 once both fetches complete.
			cargandoMaquinas = true;
			await Task.WhenAll(
				reloadData(),
				CargarDatosEjesMaquina()
			);

			reloadDataMenuMaquina();
			cargandoMaquinas = false;

			return 1;
		}

		public void reloadDataMenuMaquina()
		{
			try
			{
				// Shows the no-OF alert once per view model, when the machine is running
				// (estadoNombre equals LangFile.Ejecucion) and the OF is empty or "-".
				if ((string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-")) &&
					!mostrarOFnoAsignada && maquinaActual.estadoNombre.Equals(LangFile.Ejecucion))
				{
					mostrarOFnoAsignada = true;
					Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.MainPage.DisplayAlert(
							LangFile.OFNoAsignado,
							LangFile.OFNoAsignadoDesc,
							LangFile.Aceptar);
					});
				}
				else
				{
					if (!maquinaActual.nombrePrograma.Equals(maquinaActual.nombrePrograma))
					{
						mostrarOFnoAsignada = false;
					}
				}

				// CargarDatos and comprobarObservacion share observacionPrevia; any exception
				// thrown here is swallowed.
				CargarDatos();
				comprobarObservacion();
			}
			catch (Exception e)
			{

			}
		}


		string observacionPrevia;
		private void comprobarObservacion()
		{
			// Acts only when the observation text changed since the last check. It shares
			// observacionPrevia with CargarDatos, so whichever sees a new text first sets the
			// colour and the other returns early. For an empty or "-" text this method sets
			// Transparent and CargarDatos sets the neutral colour. CargarDatos reaches its
			// observation step before this runs unless it first awaits an alarm description.
			try
			{
				if (maquinaActual.observaciones.Equals(observacionPrevia))
				{
					return;
				}
				observacionPrevia = maquinaActual.observaciones;
				if (!maquinaActual.observaciones.Equals("-") && !String.IsNullOrEmpty(maquinaActual.observaciones))
				{
					BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#80F35049");
				}
				else
				{
					BloqueOperacionObservacionesBackgroundColor = Color.Transparent;

				}

			}
			catch (Exception e)
			{

			}
		}
		public async Task<int> CargarDatosEjesMaquina()
		{
			// Replaces the stored axis values. CargarDatos calls this again before drawing, so one
			// reload fetches them twice.
			var valorEjesMaquina = await _maquinaService.CargarDatosEjesMaquina(maquinaActual.id.ToString());
			maquinaActualValores = valorEjesMaquina;

			return 1;
		}

		public async Task<int> reloadData()
		{
			// Fetches the machine record and its counter info, formats the counters, and derives
			// the shift and state flags, referenced OFs, server time and elapsed time. It then
			// hands the record to CargarDatos through datosMaquinaHistorico. If the server marks
			// the last piece as scrapped, it asks whether to start another.
			var inicio = DateTime.Now;
			var maquina = await _maquinaService.recargarDatosMaquina(maquinaActual.id);
			var infoContador = await _operacionesService.Get_Info_Contador(maquina.id.ToString(), maquina.idOperacion.ToString());
			ContadorRecargado = true;
			ActivarReanudarPararOperacion = !maquina.distribuirTiempoPreparacion || maquina.distribuirTiempoOperacion || maquina.idProcesos_Tipo != 3;
			if (infoContador.Count > 0 && maquina.idHistoricoOperaciones > 0)
			{
				// Counter example with totals of 12 manual, quantity 50 and a shift count of 3. In
				// totals mode the white text is "12/50" and grey is empty; otherwise white is "3"
				// and grey is "(12/50)".
				if (Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
				{
					maquina.contadorManualBlanco = infoContador[0].contadorTotalOperacionManual.ToString() + "/" + maquina.cantidad.ToString();
					maquina.contadorAutomaticoBlanco = infoContador[0].contadorTotalOperacionAutomatico.ToString() + "/" + maquina.cantidad.ToString();
					maquina.contadorAchatarradasBlanco = infoContador[0].contadorTotalOperacionManualAchatarradas.ToString();
					maquina.contadorManualGris = "";
					maquina.contadorAutomaticoGris = "";
					maquina.contadorAchatarradasGris = "";
				}
				else
				{
					maquina.contadorManualBlanco = infoContador[0].contadorManual.ToString();
					maquina.contadorAutomaticoBlanco = infoContador[0].contadorAutomatico.ToString();
					maquina.contadorAchatarradasBlanco = infoContador[0].contadorManualAchatarradas.ToString();
					maquina.contadorManualGris = "(" + infoContador[0].contadorTotalOperacionManual.ToString() + "/" + maquina.cantidad.ToString() + ")";
					maquina.contadorAutomaticoGris = "(" + infoContador[0].contadorTotalOperacionAutomatico.ToString() + "/" + maquina.cantidad.ToString() + ")";
					maquina.contadorAchatarradasGris = "(" + infoContador[0].contadorTotalOperacionManualAchatarradas.ToString() + ")";
				}
			}
			else if (maquina.idHistoricoOperaciones <= 0)
			{
				// No historic operation blanks every counter; a historic operation with no counter
				// rows shows zeros instead.
				maquina.contadorManualBlanco = "";
				maquina.contadorAutomaticoBlanco = "";
				maquina.contadorManualGris = "";
				maquina.contadorAutomaticoGris = "";
				maquina.contadorAchatarradasBlanco = "";
				maquina.contadorAchatarradasGris = "";
			}
			else
			{
				maquina.contadorManualBlanco = "0";
				maquina.contadorAutomaticoBlanco = "0";
				maquina.contadorManualGris = "0";
				maquina.contadorAutomaticoGris = "0";
				maquina.contadorAchatarradasBlanco = "0";
				maquina.contadorAchatarradasGris = "0";
			}

			// Process type 4 replaces the counters with "-" whatever was set above.
			if (maquina.idProcesos_Tipo == 4)
			{
				maquina.contadorManualBlanco = "-";
				maquina.contadorAutomaticoBlanco = "-";
				maquina.contadorAchatarradasBlanco = "-";
				maquina.contadorManualGris = "";
				maquina.contadorAutomaticoGris = "";
				maquina.contadorAchatarradasGris = "";
			}
			// Reopens the scrap guard once fresh data has arrived, so the next loss message can
			// scrap again.
			achatarrada = false;
			PaletizadoVisible = maquina.idSistemaDePaletizado > 0;
			// A user with Usuarios_TiposId 2 loses the open-shift flag when the machine belongs to
			// another operator number.
			if (maquina.idOperario != Convert.ToInt32(GlobalObject.UserData.numOperario) &&
				Convert.ToInt32(GlobalObject.UserData.Usuarios_TiposId) == 2)
			{// El maquina tiene otro OP
				TieneTurnoAbierto = false;
			}
			else
			{
				TieneTurnoAbierto = true;
			}
			if (maquina.idOperario != Convert.ToInt32(GlobalObject.UserData.numOperario) && maquina.idOperario > 0 &&
				Convert.ToInt32(GlobalObject.UserData.Usuarios_TiposId) == 2)
			{// El maquina tiene otro OP
				TieneTurnoAbiertoTerminarOp = false;
			}
			else
			{
				TieneTurnoAbiertoTerminarOp = true;
			}

			EnEjecucion = (maquina.idProcesos_Tipo == 1 || maquina.idProcesos_Tipo == 3) && maquina.idOperacion > 0;
			EnParada = maquina.idProcesos_Tipo == 2 && maquina.idOperacion > 0;
			CalidadVisible = maquina.calidad_hmi;


			var fin = DateTime.Now;
			DiferenciaGetMaquinas = (fin - inicio).TotalSeconds + " &#10; " + DiferenciaGetMaquinas;

			OFsReferenciadas = await _maquinaService.getOFsReferenciadas(maquinaActual.id);

			// Elapsed time here is measured from maquinaActual.inicioPrograma, which still holds
			// the previous record's value, because CargarDatos copies the new record in only
			// afterwards.
			horaServidor = maquina.horaServidor.stringToDate();
			DateTime inicioo = DateTime.Parse(maquinaActual.inicioPrograma);
			var hora = horaServidor;
			var timeSpanTT = hora - inicioo;
			var segundosTT = (int)(hora - inicioo).TotalSeconds;
			timeSpanTT = timeSpanTT.Add(new TimeSpan(0, 0, 1));
			timeSpanTT.ToString(@"hh\:mm\:ss");
			maquinaActual.tiempoEjecucion = string.Format("{0}:{1}:{2}", timeSpanTT.Days * 24 + timeSpanTT.Hours, timeSpanTT.Minutes.ToString("D2"), timeSpanTT.Seconds.ToString("D2"));
			LabelTiempo = maquinaActual.tiempoEjecucion;

			// One-time warning when preparation (process type 3) has run longer than the estimate,
			// for example 3700 s elapsed against 3600 s. It also needs the app property
			// avisarTPreparacionMayorAEstimado and an open shift.
			if (primeraVezTiempoPreparacion && Convert.ToBoolean(Application.Current.Properties["avisarTPreparacionMayorAEstimado"]) && TieneTurnoAbierto && segundosTT > maquinaActual.tiempoEstimadoSegundos && maquinaActual.idProcesos_Tipo == 3)
			{
				primeraVezTiempoPreparacion = false;
				Device.BeginInvokeOnMainThread(async () =>
				{
					Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.PreparacionSuperaEstimado, LangFile.Aceptar);
				});
			}

			if (maquina.tiempoEjecucion == null)
			{
				maquina.tiempoEjecucion = "-";
			}
			TieneIdHO = maquina.idHistoricoOperaciones > 0;
			LabelTerminarPieza = LangFile.ActualizarCantidades;
			if (maquina.solicitar_N_Serie || maquina.solicitar_Colada || maquina.solicitar_Lote)
			{
				LabelTerminarPieza = LangFile.TerminarPieza;
			}
			// datosMaquinaHistorico is the handoff to CargarDatos, and the record that the scrap,
			// quality and pause methods read later.
			datosMaquinaHistorico = maquina;
			ActivarReanudarPararOperacion = !maquina.distribuirTiempoPreparacion || maquina.distribuirTiempoOperacion || maquina.idProcesos_Tipo != 3;

			// A scrapped last piece triggers the start-another-piece question;
			// DeseaComenzarOtraPieza posts it to the main thread and returns at once.
			if (datosMaquinaHistorico.achatarrada == true)
			{
				await DeseaComenzarOtraPieza();
			}
			return 1;
		}

		public async void ComprobarPerdidas()
		{
			// Does nothing while a count or photo popup is open, or when the losses screen is
			// already active (GlobalObject.estoyEnBonos). Otherwise it navigates to the losses
			// page on the main thread.
			if (hayPopUpAbierto)
			{
				return;
			}
			if (!GlobalObject.estoyEnBonos)
			{
				if (Convert.ToInt32(GlobalObject.UserData.Usuarios_TiposId) == 2 || Convert.ToInt32(GlobalObject.UserData.Usuarios_TiposId) != 2)
				{

					try
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							navegacion.navegarPerdidas();
						});
					}
					catch (Exception ex)
					{

					}

				}
			}
		}
		async void CargarDatos()
		{
			try
			{
				// Maps datosMaquinaHistorico onto maquinaActual and every bound property. It runs
				// only when a record exists for the same machine id. Any exception ends it
				// silently and leaves the remaining properties as they were.
				if (datosMaquinaHistorico != null)
				{

					if (datosMaquinaHistorico.id == maquinaActual.id)
					{
						// After the copy, a new DatosMaquina is built and given to navegacion;
						// datosMaquina is also what the page-opening methods pass on.
						maquinaActual.copy(datosMaquinaHistorico);
						datosMaquina = new DatosMaquina(maquinaActual);
						navegacion.setMaquina(datosMaquina);

						PopUpFotoHabilitado = maquinaActual.idOperacion > 0;

						DibujarDatosEjesMaquina();

						DateTime inicio = maquinaActual.inicioPrograma.stringToDate();
						// horaServidor moves 5 seconds ahead on each call; reloadData sets it from
						// the server again before the next call.
						horaServidor = horaServidor.AddSeconds(5);
						var timeSpanTT = horaServidor - inicio;
						var timeSpan = timeSpanTT.Add(new TimeSpan(0, 0, 1));
						timeSpan.ToString(@"hh\:mm\:ss");

						if (maquinaActual.idOperacion <= 0)
						{
							maquinaActual.hasOperacion = false;
						}
						else
						{
							maquinaActual.hasOperacion = true;
						}
						LabelNombreMaquina = maquinaActual.nombre ?? "-";

						LabelTestimado = maquinaActual.tiempoEstimado ?? "-";
						LabelTpredicho = maquinaActual.tiempoPredictivo ?? "-";
						// Long strings are cut to their first 20 characters, so a 25-character OF
						// shows only its first 20; null becomes "-".
						LabelOF = (maquinaActual._OF?.Length > 20 ? maquinaActual._OF.Substring(0, 20) : maquinaActual._OF) ?? "-";
						LabelCliente = (maquinaActual.Cliente?.Length > 20 ? maquinaActual.Cliente.Substring(0, 20) : maquinaActual.Cliente) ?? "-";
						LabelPieza = (maquinaActual.Pieza?.Length > 20 ? maquinaActual.Pieza.Substring(0, 20) : maquinaActual.Pieza) ?? "-";

						if (Convert.ToInt32(Application.Current.Properties["idHome_informacionPieza_DAT"]) == 2)
						{
							LabelPieza = maquinaActual.numeroPlano;
						}
						else if (Convert.ToInt32(Application.Current.Properties["idHome_informacionPieza_DAT"]) == 3)
						{
							LabelPieza = maquinaActual.referenciaPieza;
						}
						LabelParte = maquinaActual.Parte ?? "-";
						LabelOperacion = (maquinaActual.Operacion.Length > 20 ? maquinaActual.Operacion.Substring(0, 20) : maquinaActual.Operacion) ?? "-";
						if (maquinaActual.idOperacion > 0)
						{
							LabelOperacion = maquinaActual.secuencia + " - " + LabelOperacion;
						}

						LabelnPiezas = maquinaActual.hechasCantidad;
						ContadorManualBlanco = maquinaActual.contadorManualBlanco;
						ContadorManualGris = maquinaActual.contadorManualGris;
						ContadorAutomaticoBlanco = maquinaActual.contadorAutomaticoBlanco;
						ContadorAutomaticoGris = maquinaActual.contadorAutomaticoGris;
						ContadorAchatarradasBlanco = maquinaActual.contadorAchatarradasBlanco;
						ContadorAchatarradasGris = maquinaActual.contadorAchatarradasGris;
						IsContadorAutomatico = maquinaActual.contadorAutomatico;
						EnsennarContadorTurnoConfirmadas = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);
						EnsennarNSerie = maquinaActual.solicitar_N_Serie;
						if (!string.IsNullOrEmpty(maquinaActual.numeroSerieHP))
						{
							LabelnSerie = maquinaActual.labelNumeroSerieHP;
						}
						if (!string.IsNullOrEmpty(maquinaActual.coladaHP))
						{
							LabelColada = maquinaActual.coladaHP;
						}
						if (!string.IsNullOrEmpty(maquinaActual.loteHP))
						{
							LabelLote = maquinaActual.loteHP;
						}
						LabelOperario = maquinaActual.Operario;
						LabelMantenimiento = maquinaActual.textoMantenimiento;
						LabelHerramienta = maquinaActual.nombreHerramienta;
						LabelPrograma = maquinaActual.nombrePrograma;
						LabelNombre = "-";
						if (LabelNombre.Equals(LangFile.Parada) || LabelNombre.Equals(LangFile.Mantenimiento))
						{
							if (!LabelNombre.Equals(maquinaActual.estadoNombre))
							{
								MantenimientoLoadingState(false);
							}

						}
						// The state name decides the maintenance grid title here, and PDF
						// visibility in cargarMantenimientos.
						LabelNombre = maquinaActual.estadoNombre;

						if (LabelNombre.Equals(LangFile.Mantenimiento))
						{
							MantenimientoGridTitulo = LangFile.FinalizarMantenimiento;
						}
						else
						{
							MantenimientoGridTitulo = LangFile.Mantenimiento;
						}

						GridTEstIsVisible = true;
						GridTPreIsVisible = true;

						if (maquinaActual.ejecucionChartVisible)
						{
							LabelPorcentajeIsVisible = true;
							LabelNombreIsVisible = false;
						}
						else
						{
							LabelPorcentajeIsVisible = false;
							LabelNombreIsVisible = true;
							LabelNombreTextColor = maquinaActual.colorEstado;
						}

						if (maquinaActual.excesoTemperatura)
						{
							IconoTermometroIsVisible = true;
						}
						else
						{
							IconoTermometroIsVisible = false;
						}

						EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
						ParFrameIsVisible = maquinaActual.paradaChartVisible;
						PreFrameIsVisible = maquinaActual.preparacionChartVisible;
						ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
						AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
						ApaFrameIsVisible = maquinaActual.apagadoChartVisible;

						ImagenEstadoImageSource = (ImageSource)maquinaActual.imagenestado;

						// The alarm description is fetched only while the alarm frame is visible.
						// This await lets comprobarObservacion run before the observation step
						// below.
						if (AlarFrameIsVisible)
						{
							var alarmaDescripcion = await _maquinaService.GetDescripcionDeAlarmaMaquina(maquinaActual.id);
							if (alarmaDescripcion != null)
							{
								DescripcionAlarma = alarmaDescripcion.data[0].descripcion;
								Console.WriteLine("Alarma desc");
								Console.WriteLine(DescripcionAlarma);
							}
						}

						// Base condition B: an operation exists, and either manual counting with
						// operation assignment is enabled or the machine is semi-automatic.
						// Finish/stop uses B alone. Finishing a piece also needs cantidad other
						// than 1 and no operation time distribution, and scrapping needs no
						// operation time distribution.
						PanelTerminarPararAchatarrarIsVisible = ((maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual && maquinaActual.asignarOperaciones_hmi) || (maquinaActual.semiAutomatica && maquinaActual.hasOperacion));
						BloqueTerminarPararOperaciones_3lineaIsVisible = ((maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual && maquinaActual.asignarOperaciones_hmi) || (maquinaActual.semiAutomatica && maquinaActual.hasOperacion));
						BloqueTerminarPieza_3lineaIsVisible = (((maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual && maquinaActual.asignarOperaciones_hmi) || (maquinaActual.semiAutomatica && maquinaActual.hasOperacion))
						&& maquinaActual.cantidad != 1
						&& !maquinaActual.distribuirTiempoOperacion);
						BloqueAchatarrar_3lineaIsVisible = (((maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual && maquinaActual.asignarOperaciones_hmi) || (maquinaActual.semiAutomatica && maquinaActual.hasOperacion))
						&& !maquinaActual.distribuirTiempoOperacion);
						BloqueSiguiente_OperacionIsVisible = (maquinaActual.existeSiguiente > 0) && !maquinaActual.semiAutomatica && !maquinaActual.distribuirTiempoOperacion;
						BloqueAsignarOperacionesIsVisible = !maquinaActual.hasOperacion && maquinaActual.asignarOperaciones_hmi;
						// Pending operations show on automatic or semi-automatic machines when the
						// next-operation block is hidden or the assign block is shown, and never
						// for UserData.IdDb 53. This reads BloqueAsignarOperacionesIsVisible
						// before the palletizing override below changes it.
						BloqueOperacionesPendientesIsVisible = (((!BloqueSiguiente_OperacionIsVisible && (maquinaActual.semiAutomatica || maquinaActual.automatica)) || (maquinaActual.semiAutomatica || maquinaActual.automatica) && BloqueAsignarOperacionesIsVisible) && !(GlobalObject.UserData.IdDb == 53));
						MaquinaManual = maquinaActual.manual;
						HasOperacion = maquinaActual.hasOperacion;
						// Reserves the fourth column when either of the two blocks is shown.
						Bloque_CuartaColumna_Width = BloqueSiguiente_OperacionIsVisible || BloqueOperacionesPendientesIsVisible;

						// Every refresh stops the preparation spinners, which ends any loading
						// state left by a preparation change.
						PreparacionLoadingState(false);

						if (maquinaActual.idSistemaDePaletizado > 0 && maquinaActual.automatica)
						{
							BloqueAsignarOperacionesIsVisible = false;
						}

						FueraTaller_Menu_buttonIsVisible = false;

						BloquePlanificadoIsVisible = maquinaActual.planificado_hmi;

						if (!maquinaActual.preparacion_hmi)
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

						if (!maquinaActual.observaciones.Equals(observacionPrevia))
						{
							observacionPrevia = maquinaActual.observaciones;
							if (!maquinaActual.observaciones.Equals("-") && !String.IsNullOrEmpty(maquinaActual.observaciones))
							{
								BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#80F35049");
							}
							else
							{
								BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#99313139");
							}
						}


						// Without a serial number, the quality colour comes from the record's own
						// numValoresCalidad and saved and validated counts. With one,
						// comprobarNumValoresCalidad asks the server. Both use the same pending
						// rule.
						if (string.IsNullOrEmpty(maquinaActual?.numeroSerieHP) || maquinaActual?.numeroSerieHP == "-")
						{
							BloqueCalidadIsVisible = true;
							CalidadVisible = maquinaActual.calidad_hmi;
							if (maquinaActual.operacionCalidad && maquinaActual.numValoresCalidad > 0)
							{
								if ((maquinaActual.numValoresGuardadosCalidad == 0 && maquinaActual.numValoresValidadosCalidad == 0) ||
								   maquinaActual.numValoresGuardadosCalidad != maquinaActual.numValoresValidadosCalidad)
								{
									BloqueCalidadBackgroundColor = Color.FromHex("#80F35049");
									navegacion.calidadPorInputar = true;
								}
								else
								{
									BloqueCalidadBackgroundColor = Color.FromHex("#99313139");
									navegacion.calidadPorInputar = false;
								}
							}
							else
							{
								BloqueCalidadBackgroundColor = Color.FromHex("#99313139");
								navegacion.calidadPorInputar = false;
							}
						}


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
						if (!maquinaActual.camara_hmi)
						{
							BloqueImagenOperacionCamaraIsVisible = false;
							BloqueImagenOperacionImagenIsVisible = false;
						}

						// Losses colour: both blocks are off when perdidas_hmi is off. The stop
						// list counts only after the first pass and while in the foreground. On
						// the first pass, tienePerdidas (from the constructor or the losses
						// message) decides, and primeraVezPerdidas is then cleared.
						if (!maquinaActual.perdidas_hmi)
						{// noPerdidas
							BloqueBonosIsVisible = false;
							BloqueBonosRojoIsVisible = false;
						}
						else if (listaParadasNoJustificadas.data.Count > 0 && !primeraVezPerdidas && primerPlano)
						{// Hay Perdidas y no es la primera vez que le hacemos la peticion
							BloqueBonosIsVisible = false;
							BloqueBonosRojoIsVisible = true;

							if (Justificar_paradas_app && !alertaParadasNoJustificadasAbierto)
							{
								ComprobarPerdidas();
							}
						}
						else
						{
							BloqueBonosIsVisible = true;
							BloqueBonosRojoIsVisible = false;
							if (primeraVezPerdidas)
							{
								BloqueBonosIsVisible = !tienePerdidas;
								BloqueBonosRojoIsVisible = tienePerdidas;
								primeraVezPerdidas = false;
							}
						}
						HerramientaVisible = maquinaActual.herramientas_hmi;
						CabezalVisible = maquinaActual.cabezal_hmi;
						GestorDocumentalVisible = maquinaActual.gestorDocumental_hmi;
						ObservacionVisible = maquinaActual.observaciones_hmi;
						MantenimientosVisible = maquinaActual.mantenimiento_hmi;

						// Axis values are fetched again and drawn, and only after that is the
						// referenced-OF popup computed.
						await CargarDatosEjesMaquina();

						DibujarDatosEjesMaquina();
						PopUpOfsReferenciadasVisible = OFsReferenciadas.idMaquina == maquinaActual.id && OFsReferenciadas.ofsReferenciadas.Count > 0 && PreguntarReferencias;

						GC.Collect();
					}


				}
			}
			catch (Exception)
			{

			}
		}

		public void DibujarDatosEjesMaquina()
		{
			// Builds charts and labels from each principal axis; other axes are skipped. When
			// several axes are principal, the last one sets the labels and charts.
			if (maquinaActualValores != null && maquinaActualValores.data != null)
			{
				for (int i = 0; i < maquinaActualValores.data.Count; i++)
				{
					var eje = maquinaActualValores.data[i];
					if (!eje.principal)
					{
						continue;
					}

					// Spindle fill is rpm divided by the range fmax - fmin. For example, 3000 rpm
					// in a 0 to 6000 range gives 50, drawn as 50 against 50. A zero range gives 0,
					// and anything above 100 draws a full ring. Convert.ToInt32 rounds halves to
					// the even integer.
					double progresoCabezal = 0;
					if (eje.fmax - eje.fmin != 0)
					{
						progresoCabezal = eje.rpm * 100f / (eje.fmax - eje.fmin);
					}
					FendaFen.Portable.Models.MaquinaModel.MaquinaModel.ViewModel_ChartEjes chartCabezal;
					if (progresoCabezal > 100)
					{
						chartCabezal = new FendaFen.Portable.Models.MaquinaModel.MaquinaModel.ViewModel_ChartEjes(100, 0);
					}
					else
					{
						chartCabezal = new FendaFen.Portable.Models.MaquinaModel.MaquinaModel.ViewModel_ChartEjes(Convert.ToInt32(progresoCabezal), 100 - Convert.ToInt32(progresoCabezal));
					}
					eje.circuloCabezalAvance = chartCabezal.Data;
					LabelrpmValue = eje.rpm.ToString();
					LabelfeedValue = eje.posactual.ToString();
					LabelTemperaturaValue = eje.temp.ToString();
					LabelPotenciaValue = eje.consumo.ToString();

					// The potentiometers follow the same rule against potenMax and potenMax2, each
					// guarded against a zero maximum.
					double progresoPoten1 = 0;
					if (eje.potenMax != 0)
					{
						progresoPoten1 = eje.potenciometro * 100f / eje.potenMax;
					}
					if (progresoPoten1 > 100)
					{
						eje.circuloPoten1 = GetCategoricalData(100, 0);
					}
					else
					{
						eje.circuloPoten1 = GetCategoricalData(Convert.ToInt32(progresoPoten1), 100 - Convert.ToInt32(progresoPoten1));
					}
					LabelrpmValueP1 = eje.potenciometro.ToString();

					double progresoPoten2 = 0;
					if (eje.potenMax2 != 0)
					{
						progresoPoten2 = eje.potenciometro2 * 100f / eje.potenMax2;
					}
					if (progresoPoten2 > 100)
					{
						eje.circuloPoten2 = GetCategoricalData(100, 0);
					}
					else
					{
						eje.circuloPoten2 = GetCategoricalData(Convert.ToInt32(progresoPoten2), 100 - Convert.ToInt32(progresoPoten2));
					}
					LabelrpmValueP2 = eje.potenciometro2.ToString();
				}
			}

			// A second pass assigns the charts only after every axis has been computed.
			if (maquinaActualValores != null && maquinaActualValores.data != null)
			{
				for (int i = 0; i < maquinaActualValores.data.Count; i++)
				{
					var eje = maquinaActualValores.data[i];
					if (eje.principal)
					{
						DonutChartCabezalItemsSource = eje.circuloCabezalAvance;
						DonutChartPot1ItemsSource = eje.circuloPoten1;
						DonutChartPot2ItemsSource = eje.circuloPoten2;
					}
				}
			}
		}

		private async Task DeseaComenzarOtraPieza()
		{
			try
			{
				// Posts the dialog to the main thread and returns immediately, so a caller's await
				// finishes before the user answers. The question is asked only on serial-number
				// machines, when UserData.IdDb is not 53 and no such dialog is open. Accepting
				// opens OF assignment for a new serial, cast and lot; cancelling opens the
				// finish-operation page.
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (!preguntaLanzada && GlobalObject.UserData.IdDb != 53 && datosMaquinaHistorico.solicitar_N_Serie)
					{
						preguntaLanzada = true;
						if (await Application.Current.MainPage.DisplayAlert(
								LangFile.Aviso,
								LangFile.DeseaComenzarOtraPieza,
								LangFile.Aceptar,
								LangFile.Cancelar))
						{
							navegacion.navegarAsignarOF_nSerie_colada_lote(
								new DatosMaquina(maquinaActual),
								Convert.ToInt32(maquinaActual.idOperacion),
								maquinaActual.solicitar_Colada,
								maquinaActual.solicitar_Lote,
								maquinaActual.solicitar_N_Serie,
								true,
								false,
								false,
								null,
								true,
								false
							);
						}
						else
						{
							navegacion.navegarTerminarOperacionAsignacionMultiple(datosMaquina, true, false, true, false, false, false, false, false);
						}

						preguntaLanzada = false;
					}
				});
			}
			catch (Exception)
			{

			}
		}

		public async void cargarMantenimientos()
		{
			// Marks the maintenance grid as overdue when any item is overdue. Type 1 is overdue
			// when fechaProximo has passed, type 2 when tiempoRestante is negative, and type 3
			// when either holds; the loop stops at the first overdue item. It then picks the item
			// matching idMantenimiento, which decides PDF visibility and, in maintenance state,
			// the displayed name.
			try
			{
				cargandoMantenimientos = true;
				mantenimientos = await _maquinaService.obtenerMantenimientos(maquinaActual.id.ToString());
				bool mantenimientoPorHacer = false;

				bool salir = false;
				foreach (itemMantenimiento mantenimientoaHacer in mantenimientos)
				{
					switch (mantenimientoaHacer.idTipoFechaTiempo)
					{
						case 1 when (DateTime.Now > mantenimientoaHacer.fechaProximo):
							mantenimientoPorHacer = true;
							salir = true;
							break;
						case 2 when (mantenimientoaHacer.tiempoRestante < 0):
							mantenimientoPorHacer = true;
							salir = true;
							break;
						case 3 when (DateTime.Now > mantenimientoaHacer.fechaProximo) || mantenimientoaHacer.tiempoRestante < 0:
							mantenimientoPorHacer = true;
							salir = true;
							break;
					}

					if (salir)
					{
						break;
					}
				}

				if (mantenimientoPorHacer)
				{
					MantenimientoGridBackgroundColor = Color.FromHex("#80F35049");
				}
				else
				{
					MantenimientoGridBackgroundColor = Color.FromHex("#99313139");
				}

				mantenimientoSeleccionado = mantenimientos.ToList().Find(x => x.id == maquinaActual.idMantenimiento);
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

				// This only ever sets TieneMantenimiento; the mantenimientoAsignado message with a
				// null item is what clears it.
				if (LabelNombre.Equals(LangFile.Mantenimiento) && mantenimientoSeleccionado != null)
				{
					TieneMantenimiento = true;
					SinMantenimiento = false;
					NombreMantenimiento = mantenimientoSeleccionado.nombreMantenimiento;
				}
				cargandoMantenimientos = false;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				cargandoMantenimientos = false;
			}
		}

		async void GuardarConteo()
		{
			// Closes the count popup, then finishes the operation with the typed counts. Only if
			// that succeeds is the next operation assigned. The ids, cast, lot and serial are read
			// before the first await, so a reload during the call does not change them.
			Popup_conteoOpen = false;
			hayPopUpAbierto = false;
			IsBusy = true;
			int ntry_PiezasTerminadas = Ntry_PiezasTerminadas;
			int ntry_PiezasAchatarradas = Ntry_PiezasAchatarradas;
			int ntry_PiezasApartadas = Ntry_PiezasApartadas;
			int idOperacionActual = maquinaActual.idOperacion;
			var idOperacionSiguiente = maquinaActual.existeSiguiente;
			string colada = maquinaActual.coladaHP;
			string lote = maquinaActual.loteHP;
			string numeroSerie = maquinaActual.numeroSerieHP;

			if (await _maquinaService.FinalizarOperacion_Ejecutar(ntry_PiezasTerminadas, ntry_PiezasAchatarradas, ntry_PiezasApartadas, maquinaActual))
			{
				await _maquinaService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, maquinaActual);
			}
			IsBusy = false;
		}

		/// <summary>
		/// Pregunta al usuario si esta seguro de que quiere poner la maquina en modo "Preparacion" y llama a la funcion actualizarEstadoPreparacion
		/// en caso de que si quiera ponerla en preparacion.
		/// </summary>
		public async void SeguroPrep(bool poner)
		{
			// poner true starts preparation and false ends it. To start: palletizing opens
			// Paletizado; with no preparation distribution the user confirms and the state is set
			// directly; with preparation distribution but no operation distribution, or no
			// operation assigned, the distribution page opens when asignarOperaciones_hmi is on.
			// With both distributions, the quantities are updated and the current multiple
			// operations are sent along with the state.
			if (poner)
			{
				if (maquinaActual.idSistemaDePaletizado > 0)
				{
					PreparacionLoadingState(true);
					DatosMaquina _maquinaSelected = new DatosMaquina(maquinaActual);
					var paletizado = new Paletizado(datosMaquina, false, true, false);
					NavigationPage.SetHasNavigationBar(paletizado, false);
					await Application.Current.MainPage.Navigation.PushModalAsync(paletizado);
				}
				else if (!maquinaActual.distribuirTiempoPreparacion)
				{
					IsBusy = true;
					var texto = LangFile.SeguroPonerPrep;
					if (!maquinaActual.asignarOperaciones_hmi)
					{
						texto = LangFile.SeguroPonerPrep1;
					}

					if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, texto, LangFile.Aceptar, LangFile.Cancelar))
					{
						PreparacionLoadingState(true);
						// Every state change in this class sends the same fixed fechaFin and the
						// current time as its start. A "-" in serial, cast or lot is sent as an
						// empty string, and a result of 1 means success.
						DateTime fechaFin = new DateTime(1950, 1, 1, 0, 0, 0);
						DateTime fechaIni = DateTime.Now;
						string nserie = maquinaActual.numeroSerieHP == "-" ? "" : maquinaActual.numeroSerieHP;
						string colada = maquinaActual.coladaHP == "-" ? "" : maquinaActual.coladaHP;
						string lote = maquinaActual.loteHP == "-" ? "" : maquinaActual.loteHP;
						if (await _maquinaService.asignarEstado(maquinaActual.id, "3", LangFile.Preparacion, fechaFin, fechaIni, maquinaActual.idOperacion.ToString(), "-1", "-1", maquinaActual.nombrePrograma, maquinaActual.puestoOffline, "0",
							fechaIni, 4, false, null, nserie, colada, lote, false) == 1)
						{
							EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
							ParFrameIsVisible = maquinaActual.paradaChartVisible;
							ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
							AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
							ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
							PreFrameIsVisible = true;
							EnPreparacion = true;
							PreparacionLoadingState(false);
							await reloadAllDataMaquina();
							IsBusy = false;
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								Application.Current.MainPage.DisplayAlert(
								   LangFile.Error,
								   LangFile.ErrorPreparacionIni,
								   LangFile.Aceptar);
							});

							PreparacionLoadingState(false);
							IsBusy = false;
						}


					}
					IsBusy = false;
				}
				else if ((maquinaActual.distribuirTiempoPreparacion && !maquinaActual.distribuirTiempoOperacion) ||
				(maquinaActual.distribuirTiempoPreparacion && maquinaActual.distribuirTiempoOperacion && maquinaActual.idOperacion <= 0))
				{
					IsBusy = true;
					if (maquinaActual.asignarOperaciones_hmi)
					{
						PreparacionLoadingState(true);
						DatosMaquina _maquinaSelected = new DatosMaquina(maquinaActual);
						var distribucionPreparacion = new DistribucionPreparacion(datosMaquina, false, false, false);
						NavigationPage.SetHasNavigationBar(distribucionPreparacion, false);
						await Application.Current.MainPage.Navigation.PushModalAsync(distribucionPreparacion);
						IsBusy = false;
					}
					else
					{
						string texto = LangFile.SeguroPonerPrep1;

						if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, texto, LangFile.Aceptar, LangFile.Cancelar))
						{
							PreparacionLoadingState(true);
							DateTime fechaFin = new DateTime(1950, 1, 1, 0, 0, 0);
							DateTime fechaIni = DateTime.Now;
							string nserie = maquinaActual.numeroSerieHP == "-" ? "" : maquinaActual.numeroSerieHP;
							string colada = maquinaActual.coladaHP == "-" ? "" : maquinaActual.coladaHP;
							string lote = maquinaActual.loteHP == "-" ? "" : maquinaActual.loteHP;
							if (await _maquinaService.asignarEstado(maquinaActual.id, "3", LangFile.Preparacion, fechaFin, fechaIni, maquinaActual.idOperacion.ToString(), "-1", "-1", maquinaActual.nombrePrograma, maquinaActual.puestoOffline, "0",
								fechaIni, 4, false, null, nserie, colada, lote, false) == 1)
							{
								EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
								ParFrameIsVisible = maquinaActual.paradaChartVisible;
								ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
								AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
								ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
								PreFrameIsVisible = true;
								EnPreparacion = true;
								PreparacionLoadingState(false);
								await reloadAllDataMaquina();
								IsBusy = false;
							}
							else
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									Application.Current.MainPage.DisplayAlert(
									   LangFile.Error,
									   LangFile.ErrorPreparacionIni,
									   LangFile.Aceptar);
								});

								PreparacionLoadingState(false);
							}
						}
					}
				}
				else if ((maquinaActual.distribuirTiempoPreparacion && maquinaActual.distribuirTiempoOperacion))
				{
					IsBusy = true;
					string texto = LangFile.SeguroPonerPrep;
					if (!maquinaActual.asignarOperaciones_hmi)
					{
						texto = LangFile.SeguroPonerPrep1;
					}

					if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, texto, LangFile.Aceptar, LangFile.Cancelar))
					{
						PreparacionLoadingState(true);

						DateTime fechaFin = new DateTime(1950, 1, 1, 0, 0, 0);
						DateTime fechaIni = DateTime.Now;

						// Quantities are updated and the current multiple operations fetched
						// before the state change, so that they can be passed with it.
						await _operacionesService.Update_CantidadesDistribucion_By_idOperacionManual(maquinaActual.idOperacionManual);

						ObservableCollection<DistribucionTiemposModel> operacionesMultiplesActuales = await _operacionesService.Get_Operaciones_Multiples_Actuales(maquinaActual.id);
						string nserie = maquinaActual.numeroSerieHP == "-" ? "" : maquinaActual.numeroSerieHP;
						string colada = maquinaActual.coladaHP == "-" ? "" : maquinaActual.coladaHP;
						string lote = maquinaActual.loteHP == "-" ? "" : maquinaActual.loteHP;
						var result = await _maquinaService.asignarEstado(maquinaActual.id, "3", LangFile.Preparacion, fechaFin, fechaIni, maquinaActual.idOperacion.ToString(), "-1", "-1", maquinaActual.nombrePrograma, maquinaActual.puestoOffline, "0",
							fechaIni, 4, false, operacionesMultiplesActuales, nserie, colada, lote, false);

						// Offline stations also split the multiple preparation with
						// AsignarOperacion true; stopEstadoPreparacion does the same with false.
						if (maquinaActual.puestoOffline)
						{
							PartirPreparacionMultiple partirPreparacionMultiple = new PartirPreparacionMultiple();
							partirPreparacionMultiple.IdOperacionManual = maquinaActual.idOperacionManual;
							partirPreparacionMultiple.IdMaquina = maquinaActual.id;
							partirPreparacionMultiple.IdOperacion = maquinaActual.idOperacion;
							partirPreparacionMultiple.IdHistorico_operaciones = maquinaActual.idHistoricoOperaciones;
							partirPreparacionMultiple.Fechaini = maquinaActual.fechaIni;
							partirPreparacionMultiple.IdOperario = GlobalObject.UserData.numOperario;
							partirPreparacionMultiple.AsignarOperacion = true;
							await _operacionesService.PartirPreparaciónMultiple(partirPreparacionMultiple);

						}

						if (result == 1)
						{
							EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
							ParFrameIsVisible = maquinaActual.paradaChartVisible;
							ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
							AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
							ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
							PreFrameIsVisible = true;
							EnPreparacion = true;
							PreparacionLoadingState(false);
							await reloadAllDataMaquina();
							IsBusy = false;
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								Application.Current.MainPage.DisplayAlert(
								   LangFile.Error,
								   LangFile.ErrorPreparacionIni,
								   LangFile.Aceptar);
							});

							PreparacionLoadingState(false);
							IsBusy = false;
						}
					}
					IsBusy = false;
				}
			}
			else
			{
				// To end preparation: palletizing opens the distribution page in end mode. Without
				// the app property pedirCantidadesPreparacion, the user confirms, unvalidated
				// time-based quality values are checked, and the state is stopped. Otherwise
				// asignarOperaciones_hmi decides between the distribution page and a
				// confirm-and-stop.
				if (maquinaActual.idSistemaDePaletizado > 0)
				{
					PreparacionLoadingState(true);
					DatosMaquina _maquinaSelected = new DatosMaquina(maquinaActual);
					var distribucionT = new DistribucionPreparacion(datosMaquina, true, true, false);
					NavigationPage.SetHasNavigationBar(distribucionT, false);
					await Application.Current.MainPage.Navigation.PushModalAsync(distribucionT);
					IsBusy = false;
				}
				else if (!Convert.ToBoolean(Application.Current.Properties["pedirCantidadesPreparacion"]))
				{
					if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarPrep, LangFile.Aceptar, LangFile.Cancelar))
					{
						IsBusy = true;
						await ComprobarCalidadTiempo();
						PreparacionLoadingState(true);
						await stopEstadoPreparacion(false);
						await reloadAllDataMaquina();
						IsBusy = false;
					}
				}
				else
				{
					if (maquinaActual.asignarOperaciones_hmi)
					{
						PreparacionLoadingState(true);
						DatosMaquina _maquinaSelected = new DatosMaquina(maquinaActual);
						var distribucionT = new DistribucionPreparacion(datosMaquina, true, false, false);
						NavigationPage.SetHasNavigationBar(distribucionT, false);
						await Application.Current.MainPage.Navigation.PushModalAsync(distribucionT);
						IsBusy = false;
					}
					else
					{
						if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarPrep, LangFile.Aceptar, LangFile.Cancelar))
						{
							PreparacionLoadingState(true);
							stopEstadoPreparacion(false);
						}
					}
				}
			}
		}

		private async void actualizarEstadoPreparacion(bool empezar = true)
		{
			// Reached through the preparacion and terminarPreparacion messages after the
			// distribution page has changed the state; it only sets the frames and reloads.
			EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
			ParFrameIsVisible = maquinaActual.paradaChartVisible;
			ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
			AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
			ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
			PreFrameIsVisible = empezar;
			EnPreparacion = empezar;
			PreparacionLoadingState(false);
			IsBusy = true;
			await reloadAllDataMaquina();
			IsBusy = false;
		}

		private async Task stopEstadoPreparacion(bool offline)
		{
			// Ends preparation by setting the Parada state with the machine's process id. The
			// process type sent is "1" for offline stations and "-1" otherwise, and the
			// distribution quantities are updated first.
			DateTime fechaFin = new DateTime(1950, 1, 1, 0, 0, 0);
			DateTime fechaIni = DateTime.Now;
			string replaceProcesosTipo = "-1";

			await _operacionesService.Update_CantidadesDistribucion_By_idOperacionManual(maquinaActual.idOperacionManual);
			if (maquinaActual.puestoOffline)
			{
				replaceProcesosTipo = "1";
			}

			string nserie = maquinaActual.numeroSerieHP == "-" ? "" : maquinaActual.numeroSerieHP;
			string colada = maquinaActual.coladaHP == "-" ? "" : maquinaActual.coladaHP;
			string lote = maquinaActual.loteHP == "-" ? "" : maquinaActual.loteHP;
			int result = await _maquinaService.asignarEstado(maquinaActual.id, replaceProcesosTipo, LangFile.Parada, fechaFin, fechaIni, maquinaActual.idOperacion.ToString(), "-1", maquinaActual.idProceso.ToString(), maquinaActual.nombrePrograma, maquinaActual.puestoOffline, idMantenimientoPredefinido.ToString(),
				DateTime.Now, 4, false, null, nserie, colada, lote, false);

			if (maquinaActual.puestoOffline)
			{
				PartirPreparacionMultiple partirPreparacionMultiple = new PartirPreparacionMultiple();
				partirPreparacionMultiple.IdOperacionManual = maquinaActual.idOperacionManual;
				partirPreparacionMultiple.IdMaquina = maquinaActual.id;
				partirPreparacionMultiple.IdOperacion = maquinaActual.idOperacion;
				partirPreparacionMultiple.IdHistorico_operaciones = maquinaActual.idHistoricoOperaciones;
				partirPreparacionMultiple.Fechaini = maquinaActual.fechaIni;
				partirPreparacionMultiple.IdOperario = GlobalObject.UserData.numOperario;
				partirPreparacionMultiple.AsignarOperacion = false;
				await _operacionesService.PartirPreparaciónMultiple(partirPreparacionMultiple);
			}

			if (result == 1)
			{
				EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
				ParFrameIsVisible = maquinaActual.paradaChartVisible;
				PreFrameIsVisible = maquinaActual.preparacionChartVisible;
				ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
				AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
				ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
				EnPreparacion = false;
				PreparacionLoadingState(false);
				IsBusy = true;
				await reloadAllDataMaquina();
				IsBusy = false;
			}
			else
			{
				PreparacionLoadingState(false);
				Device.BeginInvokeOnMainThread(() =>
				{
					Application.Current.MainPage.DisplayAlert(
					   LangFile.Error,
					   LangFile.ErrorPreparacionFin,
					   LangFile.Aceptar);
				});

			}
		}

		private async Task ComprobarCalidadTiempo()
		{
			// Creates the time-based quality values for the current operation, then loads their
			// history from datosMaquinaHistorico, the latest server record. If any value is
			// unvalidated, the user may go to quality entry before preparation ends.
			DatosMaquina _datosMaquina = new DatosMaquina(datosMaquinaHistorico);
			await _calidadService.Crear_ValoresCalidad_Tiempo(datosMaquinaHistorico.id, datosMaquinaHistorico.idOperacion, datosMaquinaHistorico.numeroSerieHP, datosMaquinaHistorico.coladaHP, datosMaquinaHistorico.loteHP);
			var valoresHistorico = await _calidadService.CargarHistoricoValoresCalidad(_datosMaquina);
			bool hacerPregunta = true;
			if (valoresHistorico.FirstOrDefault(f => f.validada == false) == null)
			{
				hacerPregunta = false;
			}
			if (hacerPregunta)
			{
				if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.CotasCalidadPendientes, LangFile.Aceptar, LangFile.Cancelar))
				{
					navegacion.navegarCalidad(false, true);
				}
			}
		}


		/// <summary>
		/// Pregunta al usuario si esta seguro de que quiere poner la maquina en modo "Mantenimiento" y ponerla en caso afirmativo.
		/// </summary>
		public async void SeguroMant(string motivoMantenimiento)
		{
			// Confirms ending maintenance, then stops the state, posts the finish request and
			// closes the modal. None of the three calls is awaited, so they run concurrently. On
			// iOS, volviendoAtras is also sent.
			if (await Application.Current.MainPage.DisplayAlert(
				LangFile.Aviso,
				LangFile.SeguroQuitarMant,
				LangFile.Aceptar,
				LangFile.Cancelar))
			{
				MantenimientoLoadingState(false);
				estadoStop("0", motivoMantenimiento);
				finalizarMantenimiento(mantenimientoSeleccionado);

				if (Device.RuntimePlatform == Device.iOS)
				{// Activa la terminar calibracion automatica pero para IOS
					MessagingCenter.Send(this, "volviendoAtras");
				}
				Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();

			}
		}


		public async void finalizarMantenimiento(itemMantenimiento mantenimientoSeleccionado)
		{
			// Posts the finish request as JSON to the user's mainPath. An Unauthorized reply
			// triggers RefreshAccess and, when that returns true, sends the same request again;
			// other failures are ignored. mantenimientoSeleccionado must be set, since the first
			// line reads it.
			Console.WriteLine(mantenimientoSeleccionado.nombreMantenimiento);
			string bypassUrl = GlobalObject.UserData.mainPath + "XamarinApp/FinalizarMantenimiento";
			var content = new StringContent(JsonConvert.SerializeObject(new
				HacerMantenimientoClass(
					maquinaActual.id,
					mantenimientoSeleccionado.id,
					mantenimientoSeleccionado.idTipoFechaTiempo,
					mantenimientoSeleccionado.fechaProximo,
					mantenimientoSeleccionado.esNuevo,
					true)));
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

			var requestMessage = new HttpRequestMessage(HttpMethod.Post, bypassUrl)
			{
				Content = content
			};

			var response = await GlobalObject.BypassSendAsync(requestMessage);
			if (!response.IsSuccessStatusCode)
			{
				if (response.ReasonPhrase.Equals(("Unauthorized")))
				{
					if (GlobalObject.GestionUsuarios.RefreshAccess())
					{
						finalizarMantenimiento(mantenimientoSeleccionado);
					}
				}
			}
		}


		/// <summary>
		/// Quita el estado de "Parada" a la maquina y actualiza el estado para ella. 
		/// </summary>
		private async void estadoStop(string offline, string motivoMantenimiento = "")
		{
			// Ends the current state through terminarEstado with the maintenance reason; when the
			// result is 1, the frames are reset and the data reloaded.
			DateTime fechaFin = new DateTime(1950, 1, 1, 0, 0, 0);
			DateTime fechaIni = DateTime.Now;
			if (await _maquinaService.terminarEstado(maquinaActual.id, "-1", LangFile.Parada, fechaFin, fechaIni, maquinaActual.idOperacion.ToString(), "-1", maquinaActual.idProceso.ToString(), maquinaActual.nombrePrograma, maquinaActual.puestoOffline, idMantenimientoPredefinido.ToString(),
				DateTime.Now, 4, motivoMantenimiento) == 1)
			{
				EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
				ParFrameIsVisible = maquinaActual.paradaChartVisible;
				PreFrameIsVisible = maquinaActual.preparacionChartVisible;
				ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
				AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
				ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
				IsBusy = true;
				await reloadAllDataMaquina();
				IsBusy = false;
			}
		}

		public void MarcarOFsReferencias()
		{
			// Marks the references on the server and hides the popup. PreguntarReferencias stays
			// true, so the popup comes back on the next refresh if references remain.
			_maquinaService.marcarOFsReferencias(maquinaActual.id);
			PopUpOfsReferenciadasVisible = false;
		}

		public void CerrarPopUpReferencias()
		{
			PreguntarReferencias = false;
			PopUpOfsReferenciadasVisible = false;
		}

		private void asignarOF(OF ofSeleccionada)
		{
			// Works in two steps. When the OF asks for cast, lot or serial and the panel has not
			// yet been shown, it opens the panel and stops. The next call assigns the OF using the
			// entry texts, removes the referenced OFs and hides the popup.
			OFSeleccionada = ofSeleccionada;
			if ((ofSeleccionada.solicitar_colada | ofSeleccionada.solicitar_lote | ofSeleccionada.solicitar_nserie) && !solicitado)
			{
				solicitado = true;
				RellenarLoteColadaNserie = true;
				return;
			}
			solicitado = false;
			OFsResponse response = new OFsResponse
			{
				idOperacion = ofSeleccionada.idOperacion.ToString(),
				id = -1
			};
			DatosMaquinaAsignarOF datosMaquina = new DatosMaquinaAsignarOF
			{
				nombre = maquinaActual.nombre,
				id = maquinaActual.id,
				idProceso = maquinaActual.idProceso,
				idProcesosTipo = maquinaActual.idProcesos_Tipo,
				puestoOffline = maquinaActual.puestoOffline,
				multipuesto = maquinaActual.multipuesto,
				nSerie = maquinaActual.numeroSerieHP
			};
			// The OF is assigned with its operation id and id -1, and the remaining arguments are
			// fixed empty or default values.
			_asignarOFService.AsignarOF_a_operacion(response, "", datosMaquina, Entry_Coladatext, Entry_Nserietext, Entry_Lotetext, default, null, false, false, -1, -1, -1, 0, 0, 0, false, false, "", "", "");
			_maquinaService.eliminarReferencias(maquinaActual.id);
			PopUpOfsReferenciadasVisible = false;
		}

		/** 
		 * LOS METODOS DE LA VENTANA
		 */



		private async void MarcarMantenimiento()
		{
			// Outside process type 4 it opens MantenimientosAsignar, which reports back through
			// mantenimientoAsignado. In type 4 it opens prueba, which sends
			// finalizarMantenimiento. The primerPlano guard applies only to the first branch.
			IsBusy = true;
			// Abrir ventana de mantenimiento
			if (maquinaActual.idProcesos_Tipo != 4)
			{
				bool guardar = primerPlano;
				primerPlano = false;
				if (!guardar)
				{
					return;
				}

				MantenimientoLoadingState(true);

				onDisappearing();
				var PM = new MantenimientosAsignar(maquinaActual.nombre, maquinaActual.id, maquinaActual.puestoOffline);
				NavigationPage.SetHasNavigationBar(PM, false);
				await Application.Current.MainPage.Navigation.PushModalAsync(PM);
			}
			else if (maquinaActual.idProcesos_Tipo == 4)
			{

				onDisappearing();
				var mPOD = new prueba(this);
				Application.Current.MainPage.Navigation.PushModalAsync(mPOD, false);
			}
			IsBusy = false;

		}


		private async void IrAMaquinas()
		{
			// Marks the screen as background before leaving so the timers stop; on iOS it also
			// sends dispose and volviendoAtras.
			primerPlano = false;
			navegacion.setPrimerPlano(false);

			if (Device.RuntimePlatform == Device.iOS)
			{// Si llaman a que estamos en la pantalla del maquina, terminamos la calibracion
				MessagingCenter.Send(this, "dispose");

				MessagingCenter.Send(this, "volviendoAtras");
			}
			await Application.Current.MainPage.Navigation.PopModalAsync(false);
		}

		private void AbrirPreparacion()
		{
			// With no OF during preparation, preparation ends. With no OF but with operation
			// assignment, no palletizing and no preparation distribution, OF assignment opens for
			// preparation. Otherwise process type 3 ends preparation and any other type starts it.
			if ((string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-")) && maquinaActual.idProcesos_Tipo == 3)
			{
				SeguroPrep(false);
				return;
			}
			if ((string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-")) && maquinaActual.asignarOperaciones_hmi && maquinaActual.idSistemaDePaletizado <= 0 && !maquinaActual.distribuirTiempoPreparacion)
			{
				// Ir a asignar OF, con resultado
				PreparacionLoadingState(true);
				navegacion.navegarAsignarOF("preparacion");
				return;
			}
			if (maquinaActual.idProcesos_Tipo != 3)
			{
				SeguroPrep(true);
				return;
			}
			if (maquinaActual.idProcesos_Tipo == 3)
			{
				SeguroPrep(false);
				return;
			}
			Application.Current.MainPage.DisplayAlert(LangFile.Aviso,
							 LangFile.NoPreparacion,
							 LangFile.Aceptar);
		}

		private async void AsignarOperacion()
		{
			// Without palletizing, OF assignment opens directly, unless operation time is
			// distributed, in which case DistribucionPreparacion opens in operation mode. With
			// palletizing, Paletizado opens for assignment.
			if (maquinaActual.idSistemaDePaletizado <= 0)
			{
				if (!maquinaActual.distribuirTiempoOperacion)
				{
					navegacion.navegarAsignarOF("");
				}
				else
				{
					DistribucionPreparacion distribucionPreparacion = new DistribucionPreparacion(datosMaquina, false, false, true);
					NavigationPage.SetHasNavigationBar(distribucionPreparacion, false);
					await Application.Current.MainPage.Navigation.PushModalAsync(distribucionPreparacion);
				}
			}
			else
			{
				AbrirPaletizado(true);
			}
		}

		private async void AbrirAsignarOperaciones(string estado)
		{
			// Builds the assignment data from maquinaActual, including the sticker scanner switch,
			// and opens AsignarOF after the timers are stopped.
			foto64 = "";

			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}

			IsBusy = true;
			var datosMaquina = new DatosMaquinaAsignarOF();
			datosMaquina.nombre = maquinaActual.nombre;
			datosMaquina.id = maquinaActual.id;
			datosMaquina.idProceso = maquinaActual.idProceso;
			datosMaquina.idProcesosTipo = maquinaActual.idProcesos_Tipo;
			datosMaquina.puestoOffline = maquinaActual.puestoOffline;
			datosMaquina.multipuesto = maquinaActual.multipuesto;
			datosMaquina.verLectorPegatina = maquinaActual.escaneoPegatina_hmi;
			datosMaquina.nSerie = maquinaActual.numeroSerieHP;

			onDisappearing();
			var asignarOF = new AsignarOF(datosMaquina, null, estado);
			await Application.Current.MainPage.Navigation.PushModalAsync(asignarOF, false);
			IsBusy = false;
		}
		bool achatarrandoPieza = false;
		private bool abriendoSiguienteOperacion;
		public async void AchatarrarPieza()
		{
			// achatarrandoPieza blocks repeated taps while the confirm dialog is open.
			// Serial-number machines go through AsignarPerdidas to pick a loss, which arrives
			// later through perdidaPiezaAchatarrada; other machines scrap directly without a loss.
			if (achatarrandoPieza)
			{
				return;
			}
			achatarrandoPieza = true;
			foto64 = "";
			if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroAchatarrar, LangFile.Aceptar, LangFile.Cancelar))
			{
				AchatarrarActIndIsEnabled = true;
				AchatarrarActIndIsRunning = true;
				ContadorRecargado = false;
				try
				{
					if (maquinaActual.solicitar_N_Serie)
					{
						//Mandamos a perdidas para achatarrar
						AsignarPerdidas asignarPerdidas = new AsignarPerdidas(new ObservableCollection<ItemAsignOperacionesNew> { new ItemAsignOperacionesNew(maquinaActual) }, maquinaActual.id, false, datosMaquina, true, true);
						NavigationPage.SetHasNavigationBar(asignarPerdidas, false);
						await Application.Current.MainPage.Navigation.PushModalAsync(asignarPerdidas);
					}
					else
					{
						achatarrarPiezaConPerdida();
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e.ToString());
					AchatarrarActIndIsEnabled = false;
					AchatarrarActIndIsRunning = false;
				}
			}
			achatarrandoPieza = false;
		}

		bool achatarrada = false;

		private async void achatarrarPiezaConPerdida(ItemObservacionesTipo perdida = null)
		{
			// Scraps through both service calls; without a loss, the reason is -1 and the text
			// empty. Serial-number machines also update and insert the loss, so they need one.
			// Results of 0 or 1 count as success, and only then are the spinners stopped and the
			// data reloaded. The start-another-piece question follows in every case.
			if (achatarrada)
			{
				return;
			}
			IsBusy = true;
			var motivo = -1;
			var observacion = "";

			if (perdida != null)
			{
				motivo = Convert.ToInt32(perdida.id);
				observacion = perdida.descripcion;
			}

			await _maquinaService.Achatarrar_BaseNueva(maquinaActual.idHistoricoOperaciones, maquinaActual.puestoOffline, maquinaActual.id, maquinaActual.idOperacion, maquinaActual.idProceso, maquinaActual.solicitar_N_Serie, motivo, observacion);


			// De la base vieja que se activo por error, para que no casque
			var result = await _maquinaService.achatarrarPieza(maquinaActual.idHistoricoOperaciones, maquinaActual.puestoOffline, maquinaActual.id, maquinaActual.idOperacion, maquinaActual.idProceso, maquinaActual.solicitar_N_Serie);

			var result_perdidaactualizada = 1;
			if (maquinaActual.solicitar_N_Serie)
			{
				result_perdidaactualizada = await _perdidasService.update_perdida_HistoricoPiezas(perdida.id, perdida.descripcion, maquinaActual.idHistorico_piezas);
				
			}
			var result_perdidaInsertada = 1;
			if (maquinaActual.solicitar_N_Serie)
			{
				result_perdidaInsertada = await _perdidasService.Insert_perdida_historico_contador(maquinaActual.id, 1, Convert.ToInt32(perdida.id), perdida.idOperacionCausante);
			}


			if (result == 1 || result == 0)
			{
				if (result_perdidaactualizada == 1 || result_perdidaactualizada == 0)
				{
					if (result_perdidaInsertada == 1 || result_perdidaInsertada == 0)
					{
						// Exito
						AchatarrarActIndIsEnabled = false;
						AchatarrarActIndIsRunning = false;
						await reloadAllDataMaquina();
					}
				}
			}
			IsBusy = false;

			await DeseaComenzarOtraPieza();
		}

		private async void AbrirFinalizarPararOperacion()
		{
			foto64 = "";
			// Pattern shared by the page-opening handlers: read and clear primerPlano and return
			// if it was already false, so a second tap does nothing. Then onDisappearing stops the
			// timers and subscriptions before the page is pushed.
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();

			var terminarOperacion = new FinalizarPararOperacion(datosMaquina, false, false, false, false);
			NavigationPage.SetHasNavigationBar(terminarOperacion, true);
			await Application.Current.MainPage.Navigation.PushModalAsync(terminarOperacion);

		}

		private async void AbrirTerminarPieza()
		{
			// UserData.IdDb 53 uses a separate finish-piece page. Serial-number machines open the
			// finish page without the foreground guard or onDisappearing, so the timers keep
			// running; other machines go through the guard.
			if (GlobalObject.UserData.IdDb == 53)
			{
				navegacion.navegarTerminarPieza();
				return;
			}
			else
			{
				if (maquinaActual.solicitar_N_Serie)
				{
					navegacion.navegarTerminarOperacionAsignacionMultiple(datosMaquina, false, true, true, false);
				}
				else
				{
					bool guardar = primerPlano;
					primerPlano = false;
					if (!guardar)
					{
						return;
					}
					onDisappearing();

					navegacion.navegarTerminarOperacionAsignacionMultiple(datosMaquina, false, false, true, false);
				}
			}
		}

		private async void AbrirTerminarPararOperacion()
		{
			// Same routing as AbrirTerminarPieza, with the first navigation flag set to true.
			if (GlobalObject.UserData.IdDb == 53)
			{
				navegacion.navegarTerminarOperacion();
				return;
			}
			else
			{
				if (maquinaActual.solicitar_N_Serie)
				{
					navegacion.navegarTerminarOperacionAsignacionMultiple(datosMaquina, true, true, true, false);
				}
				else
				{
					bool guardar = primerPlano;
					primerPlano = false;
					if (!guardar)
					{
						return;
					}
					onDisappearing();

					navegacion.navegarTerminarOperacionAsignacionMultiple(datosMaquina, true, false, true, false);
				}
			}

		}

		private async void AbrirOperacionesPendientes()
		{
			// Opens the finish page in pending-operations mode (last flag true).
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();

			navegacion.navegarTerminarOperacionAsignacionMultiple(datosMaquina, true, false, false, true);
		}

		private async void SiguienteOperacion()
		{
			// abriendoSiguienteOperacion blocks re-entry. Without serial, cast or lot, the count
			// popup collects the quantities and GuardarConteo finishes the operation later.
			// Otherwise one finished piece is booked and, on success, the next operation is
			// assigned.
			if (abriendoSiguienteOperacion)
			{
				return;
			}
			abriendoSiguienteOperacion = true;
			foto64 = "";
			IsBusy = true;
			int idOperacionActual = maquinaActual.idOperacion;
			var idOperacionSiguiente = maquinaActual.existeSiguiente;
			string colada = maquinaActual.coladaHP;
			string lote = maquinaActual.loteHP;
			string numeroSerie = maquinaActual.numeroSerieHP;

			if (!maquinaActual.solicitar_N_Serie && !maquinaActual.solicitar_Colada && !maquinaActual.solicitar_Lote)
			{
				Popup_conteoOpen = true;
				hayPopUpAbierto = true;
			}
			else
			{
				if (await _maquinaService.FinalizarOperacion_Ejecutar(1, 0, 0, maquinaActual))
				{
					await _maquinaService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, maquinaActual);
				}
			}
			IsBusy = false;
			abriendoSiguienteOperacion = false;
		}
		
		private async void AbrirRoturaHerramienta()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			Roturadeherramienta PM = new Roturadeherramienta(datosMaquina);
			NavigationPage.SetHasNavigationBar(PM, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(PM);
		}

		private async void AbrirAltasBajasConsumibles()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var AltasBajasConsumibles = new AltasBajasConsumibles(null);
			NavigationPage.SetHasNavigationBar(AltasBajasConsumibles, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(AltasBajasConsumibles);

		}

		private async void AbrirCambioPlaca()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var CambioDePlaca = new Cambioplaca(maquinaActual);
			NavigationPage.SetHasNavigationBar(CambioDePlaca, true);
			await Application.Current.MainPage.Navigation.PushModalAsync(CambioDePlaca);

		}

		private async void AbrirPaletizado(bool asignarOperacion = false)
		{
			// asignarOperacion true opens palletizing for assignment, as AsignarOperacion does;
			// the command passes false.
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var paletizado = new Paletizado(datosMaquina, asignarOperacion, false, false);
			NavigationPage.SetHasNavigationBar(paletizado, true);
			await Application.Current.MainPage.Navigation.PushModalAsync(paletizado);
		}

		private async void AbrirVisorSubirPrograma()
		{
			// Passes the machine id and the repository id, so RepositorioMaquina must already be
			// loaded; the popup flag is cleared after the push.
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var visor = new VisorDescargarPrograma(datosMaquina.id, RepositorioMaquina.idRepositorio );
			NavigationPage.SetHasNavigationBar(visor, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(visor);
			AbrirPopupVisor = false;
		}

		private async void AbrirVisorDescargarPrograma()
		{
			// Passes the machine id and the current operation id to the same viewer page type.
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var visor = new VisorDescargarPrograma(datosMaquina.id , datosMaquina.idOperacion);
			NavigationPage.SetHasNavigationBar(visor, true);
			await Application.Current.MainPage.Navigation.PushModalAsync(visor);
			AbrirPopupVisor = false;
		}

		private void AbrirPopupVisorProgramas()
		{
			AbrirPopupVisor = true;
		}

		private void CerrarPopupVisorProgramas()
		{
			AbrirPopupVisor = false;
		}

		private async void EmpezarPaletizado()
		{
			// Opens palletizing with its third flag set, unlike AbrirPaletizado, which sets the
			// assignment flag.
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var paletizado = new Paletizado(datosMaquina, false, false, true);
			NavigationPage.SetHasNavigationBar(paletizado, true);
			await Application.Current.MainPage.Navigation.PushModalAsync(paletizado);
		}

		private async void AbrirPlanificado()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var planificado = new FendaFen.Portable.Planificado(datosMaquina);
			NavigationPage.SetHasNavigationBar(planificado, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(planificado);
		}

		private async void AbrirPerdidas()
		{
			// Also returns when GlobalObject.estoyEnBonos is set.
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar || GlobalObject.estoyEnBonos)
			{
				return;
			}
			onDisappearing();
			var perdidas = new Perdidas(datosMaquina, false, false, false, false);
			NavigationPage.SetHasNavigationBar(perdidas, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(perdidas);
		}

		private async void AbrirHMI()
		{
			// Picks the HMI page from tipo_maquina; a type outside the five listed pushes no page.
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			if (maquinaActual.tipo_maquina == (int)MaquinasModel.MaquinasModel.MachineType.NormalMachine)
			{
				HMI HMI = new HMI(maquinaActual);
				NavigationPage.SetHasNavigationBar(HMI, false);
				await Application.Current.MainPage.Navigation.PushModalAsync(HMI);
			}
			if (maquinaActual.tipo_maquina == (int)MaquinasModel.MaquinasModel.MachineType.ExtrusionMachines)
			{
				HMIExtrusoras HMI = new HMIExtrusoras(maquinaActual);
				NavigationPage.SetHasNavigationBar(HMI, false);
				await Application.Current.MainPage.Navigation.PushModalAsync(HMI);
			}
			if (maquinaActual.tipo_maquina == (int)MaquinasModel.MaquinasModel.MachineType.PrintingMachines)
			{
				HMIImpresoras HMI = new HMIImpresoras(maquinaActual);
				NavigationPage.SetHasNavigationBar(HMI, false);
				await Application.Current.MainPage.Navigation.PushModalAsync(HMI);
			}
			if (maquinaActual.tipo_maquina == (int)MaquinasModel.MaquinasModel.MachineType.InjectionMachines)
			{
				HMIInyectoras HMI = new HMIInyectoras(maquinaActual);
				NavigationPage.SetHasNavigationBar(HMI, false);
				await Application.Current.MainPage.Navigation.PushModalAsync(HMI);
			}
			if (maquinaActual.tipo_maquina == (int)MaquinasModel.MaquinasModel.MachineType.InductionOvens)
			{
				HMIHornos HMI = new HMIHornos(maquinaActual);
				NavigationPage.SetHasNavigationBar(HMI, false);
				await Application.Current.MainPage.Navigation.PushModalAsync(HMI);
			}
		}

		private async void AbrirCalidad()
		{
			// Machines whose numeroSerieHP is not "-" open CalidadSeriado; the others open
			// Calidad.
			IsBusy = true;
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			if (!maquinaActual.numeroSerieHP.Equals("-"))
			{
				CalidadSeriado datosCalidad = new CalidadSeriado(datosMaquina);
				NavigationPage.SetHasNavigationBar(datosCalidad, false);
				IsBusy = false;
				await Application.Current.MainPage.Navigation.PushModalAsync(datosCalidad);
			}
			else
			{
				FendaFen.Portable.Calidad datosCalidad = new FendaFen.Portable.Calidad(datosMaquina);
				NavigationPage.SetHasNavigationBar(datosCalidad, false);
				IsBusy = false;
				await Application.Current.MainPage.Navigation.PushModalAsync(datosCalidad);
			}
		}

		private async void AbrirIncidencias()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var incidencias = new Incidencias(maquinaActual);
			NavigationPage.SetHasNavigationBar(incidencias, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(incidencias);
		}

		private async void AbrirGestorDocumental()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var gestorDoc = new GestorDocumental(datosMaquina, "", "");
			NavigationPage.SetHasNavigationBar(gestorDoc, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(gestorDoc);
		}

		private async void AbrirGestorDocumentalFiltro()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			var gestorDoc = new GestorDocumentalFiltro(maquinaActual, "");
			NavigationPage.SetHasNavigationBar(gestorDoc, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(gestorDoc);

		}

		public async void AbrirPDF()
		{
			// Order of checks: a route goes to gestionarRuta; neither PDF nor link shows an error;
			// a link opens through Launcher; otherwise the PDF path is resolved and downloaded.
			// Any exception, including having no selected maintenance, shows ErrorAbrir.
			IsBusy = true;

			try
			{
				itemMantenimiento mantenimiento;

				mantenimiento = mantenimientoSeleccionado;

				if (mantenimiento.esRuta)
				{
					gestionarRuta(mantenimiento);
					IsBusy = false;
					return;
				}

				if (string.IsNullOrEmpty(mantenimiento.PDF) && string.IsNullOrEmpty(mantenimiento.link))
				{
					IsBusy = false;
					await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
						LangFile.Error,
						LangFile.ErrorAbrir,
						LangFile.Aceptar);
					IsBusy = false;
					return;
				}

				if (!string.IsNullOrEmpty(mantenimiento.link))
				{
					await Launcher.OpenAsync(new Uri(mantenimiento.link));
					IsBusy = false;
					return;
				}

				if (string.IsNullOrEmpty(mantenimiento.PDF))
				{
					IsBusy = false;
					return;
				}

				PDF PDF = new PDF(mantenimiento.PDF);

				// An empty path from obtenerMantenimiento shows ErrorObtenerPdf and stops.
				string mPath = await PDF.obtenerMantenimiento();

				if (String.IsNullOrEmpty(mPath))
				{
					Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorObtenerPdf, LangFile.Aceptar);
					IsBusy = false;
					return;
				}

				PDF.DowndLoadAndExecutePDF(mPath);
				IsBusy = false;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
				IsBusy = false;
			}
		}

		public async void gestionarRuta(itemMantenimiento mantenimiento)
		{

			// A directory route opens GestorDocumental at that route with empty machine data; a
			// file route is looked up as a node, then downloaded and opened.
			if (mantenimiento.esDir)
			{
				onDisappearing();
				var gestorDoc = new GestorDocumental(new DatosMaquina(), "", mantenimiento.nombreRuta);
				Application.Current.MainPage.Navigation.PushModalAsync(gestorDoc, false);
				return;
			}

			GesDocHelper gesDoc = new GesDocHelper();

			var nodo = await gesDoc.obternerNodo(mantenimiento.nombreRuta);
			gesDoc.DowndLoadAndExecute(nodo, nodo.Name);
		}

		// OPERACION IMAGENES

		public async void handle_camara_click()
		{
			// If a photo exists, the stored photos are shown; if not, the camera opens.
			if (maquinaActual.hayFotoOperacion)
			{
				CargarFoto();
			}
			else
			{
				AbrirCamara();
			}
		}

		public async void CargarFoto()
		{
			// Each photo's base64 text is decoded once. The ImageSource factory wraps those bytes
			// in a new MemoryStream on every call, so the image can be read more than once.
			IsBusy = true;

			var listaImagenes = await _maquinaService.solicitarImagenesOperacion(maquinaActual.idHistoricoOperaciones);

			Lista_Imagen_De_PopUpSource = new ObservableCollection<FotoOperacion>();
			foreach (FotoOperacion image in listaImagenes)
			{
				byte[] data = Convert.FromBase64String(image.fotoOperario);

				FotoOperacion fotoOP = new FotoOperacion();
				fotoOP.id = image.id;
				fotoOP.fotoOperario = image.fotoOperario;
				fotoOP.imagen = ImageSource.FromStream(() => { return new MemoryStream(data); });

				Lista_Imagen_De_PopUpSource.Add(fotoOP);
			}

			PopUpFotoIsOpen = true;
			hayPopUpAbierto = true;
			IsBusy = false;
		}

		public async void handle_cerrar_imagen()
		{
			PopUpFotoIsOpen = false;
		}

		public async void Btn_Reemplazar_Foto()
		{
			// Closes the popup and opens the camera; the new photo is uploaded without deleting
			// the shown one here.
			PopUpFotoIsOpen = false;
			hayPopUpAbierto = false;
			AbrirCamara();
		}

		public async void Btn_Eliminar_Foto(FotoOperacion itemEliminar)
		{
			// Resets the local photo state and the blocks before deleting the photo on the server,
			// then reloads the list, which reopens the popup.
			myMediaFile = null;
			foto64 = "";
			BloqueImagenOperacionCamaraIsVisible = true;
			BloqueImagenOperacionImagenIsVisible = false;

			await _maquinaService.eliminarImagenOperacion(itemEliminar.id);

			CargarFoto();
		}

		private void AbrirCamara()
		{
			FotoCamara();
		}
		private MediaFile myMediaFile;
		private string foto64;
		ImageSource ImagenPopUp;
		private async void FotoCamara()
		{
			try
			{
				// Initialises the media plugin and stops with a message when no camera is
				// available. A cancelled capture returns null and changes nothing.
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					await Application.Current.MainPage.DisplayAlert(LangFile.mensaje, "El dispositivo no soporta esta función ", "Ok");
					return;
				}

				var cameraMedia = CrossMedia.Current;
				var mediaOptions = new StoreCameraMediaOptions
				{
					Directory = "Sample",
					Name = "myImage.jpg"
				};

				myMediaFile = await cameraMedia.TakePhotoAsync(mediaOptions);
				if (myMediaFile == null)
					return;

				// The blocks and hayFotoOperacion switch before the upload. A negative upload
				// result shows ErrorGuardar and leaves them switched.
				BloqueImagenOperacionCamaraIsVisible = false;
				BloqueImagenOperacionImagenIsVisible = true;
				maquinaActual.hayFotoOperacion = true;

				// The photo bytes are read in one call sized to the stream length and kept as
				// base64 in foto64.
				var stream = myMediaFile.GetStream();
				byte[] bytes = new byte[stream.Length];
				await stream.ReadAsync(bytes, 0, (int)stream.Length);
				foto64 = Convert.ToBase64String(bytes);

				IsBusy = true;

				if (await _maquinaService.uploadImage(myMediaFile, maquinaActual.idHistoricoOperaciones, maquinaActual.id) < 0)
				{
					await Application.Current.MainPage.DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
					IsBusy = false;
					return;
				}

				CargarFoto();
			}
			catch (Exception ex)
			{
				IsBusy = false;
			}
		}

		public void handle_observacion_click()
		{
			// Replaces the two-character sequence "rn" with a newline for display; an empty or "-"
			// text shows NoHayObservaciones instead.
			string textoPopup = maquinaActual.observaciones;
			textoPopup = textoPopup.Replace("rn", "\n");

			if (String.IsNullOrEmpty(maquinaActual.observaciones))
			{
				textoPopup = LangFile.NoHayObservaciones;
			}
			if (maquinaActual.observaciones.Equals("-"))
			{
				textoPopup = LangFile.NoHayObservaciones;
			}

			ObservacionText = textoPopup;
			ContentContainer_observacionesWidthRequest = Application.Current.MainPage.Width / 3;
			ContentContainer_observacionesHeightRequest = Application.Current.MainPage.Height / 3;
			PopUpObservacionIsOpen = true;
		}

		public void handle_salir_observacion()
		{
			PopUpObservacionIsOpen = false;
		}

		private void HamburgetBtnPressed()
		{
			DrawerMenuIsOpen = true;
		}


		private async void Manuales_clicked()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			DrawerMenuIsOpen = false;

			var manual = new Manuales(new DatosMaquina(maquinaActual));
			NavigationPage.SetHasNavigationBar(manual, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(manual);

		}

		private async void Alarmas_clicked()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			DrawerMenuIsOpen = false;

			var alarmas = new Alarmas(maquinaActual);
			NavigationPage.SetHasNavigationBar(alarmas, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(alarmas);
		}

		private async void Mantenimiento_clicked()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			DrawerMenuIsOpen = false;

			var mantenimientos = new Mantenimientos(maquinaActual);
			NavigationPage.SetHasNavigationBar(mantenimientos, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(mantenimientos);
		}

		private async void FueraTaller_clicked()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			DrawerMenuIsOpen = false;

			var mantenimientos = new FueraTaller(maquinaActual);
			NavigationPage.SetHasNavigationBar(mantenimientos, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(mantenimientos);
		}

		private async void Validador_clicked()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			DrawerMenuIsOpen = false;

			var validador = new Validador(maquinaActual);
			NavigationPage.SetHasNavigationBar(validador, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(validador);
		}

		private async void HProcesos_clicked()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			DrawerMenuIsOpen = false;

			var histProc = new HistoricoProcesos(maquinaActual);
			NavigationPage.SetHasNavigationBar(histProc, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(histProc);
		}

		private async void Notas_clicked()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			DrawerMenuIsOpen = false;

			var notas = new Notas(maquinaActual);
			NavigationPage.SetHasNavigationBar(notas, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(notas);
		}

		private void LecturaEscritura_Clicked()
		{
			// Unlike the other drawer handlers, a false primerPlano only closes the drawer; the
			// page is still pushed, and the push is not awaited.
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				DrawerMenuIsOpen = false;
			}
			onDisappearing();

			var lectura = new ReadWrite();
			NavigationPage.SetHasNavigationBar(lectura, false);
			Application.Current.MainPage.Navigation.PushModalAsync(lectura);


		}

		private async void Ajustes_Clicked()
		{
			bool guardar = primerPlano;
			primerPlano = false;
			if (!guardar)
			{
				return;
			}
			onDisappearing();
			DrawerMenuIsOpen = false;

			var lectura = new Ajustes();
			NavigationPage.SetHasNavigationBar(lectura, false);
			await Application.Current.MainPage.Navigation.PushModalAsync(lectura);
		}

		// CAMBIO DE HERRAMIENTA

		private void cambioDeHerramienta()
		{
			// Needs an operation. Machines with a serial number ask the server to recreate the
			// theoretical frequencies; the others only set cambioDeHerramienta on the record.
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
		/// Funcionalidad que habilitará la opción de cálculo de frecuencias en la siguiente pieza. Además se habilitarán las opciones necesarias 
		/// para calcular la siguiente frecuencia.
		/// </summary>
		private async void cambioDeHerramientaSeriado()
		{
			// The request flags a tool change for the current machine, operation and operator; a
			// result of 0 or less shows errorRecalcularFrecuencias.
			CrearFrecuenciasTeoricasRequest crearFrecuenciasTeoricasRequest = new CrearFrecuenciasTeoricasRequest
			{
				idMaquina = maquinaActual.id,
				idOperacion = maquinaActual.idOperacion,
				idOperario = GlobalObject.UserData.numOperario,
				cambioDeHerramienta = true
			};
			if (await _calidadService.crearFrecuenciasTeoricas(crearFrecuenciasTeoricasRequest) <= 0)
			{
				Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.errorRecalcularFrecuencias, LangFile.Aceptar);
			}
		}

		private async void update_parada()
		{
			// Sets process type 2 for the current process and shows the stopped state before the
			// reload confirms it.
			ActivarReanudarPararOperacion = false;
			PuestoOfflineService _puestoOfflineService = new PuestoOfflineService();
			IsBusy = true;
			await _puestoOfflineService.Update_Procesos_Tipo(datosMaquinaHistorico.id, datosMaquinaHistorico.idProceso, 2);
			EnEjecucion = false;
			EnParada = true;
			await reloadAllDataMaquina();
			IsBusy = false;
		}

		private async void update_ejecucion()
		{
			ActivarReanudarPararOperacion = false;
			PuestoOfflineService _puestoOfflineService = new PuestoOfflineService();
			IsBusy = true;
			// Restores idProcesos_tipoAnterior from the latest record, which undoes update_parada.
			int piden = datosMaquinaHistorico.idProcesos_tipoAnterior;
			await _puestoOfflineService.Update_Procesos_Tipo(datosMaquinaHistorico.id, datosMaquinaHistorico.idProceso, piden);
			EnEjecucion = true;
			EnParada = false;
			await reloadAllDataMaquina();
			IsBusy = false;
		}
		/// <summary>
		/// Two-slice chart data, Ejecucion with v1 and Empty with v2; callers pass a percentage and
		/// its remainder, such as 67 and 33.
		/// </summary>
		private static ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData> GetCategoricalData(int v1, int v2)
		{
			return new ObservableCollection<MaquinasModel.MaquinasModel.CategoricalData>
			{
				new MaquinasModel.MaquinasModel.CategoricalData {Category = "Ejecucion", Value = v1},
                new MaquinasModel.MaquinasModel.CategoricalData {Category = "Empty", Value = v2},
			};
		}

		ObservableCollection<FendaFen.Portable.Models.MaquinaModel.TiempoMaquina> TiemposMaquinas;
		ObservableCollection<itemMantenimiento> mantenimientos = new ObservableCollection<itemMantenimiento>();
		itemMantenimiento mantenimientoSeleccionado;

		/// <summary>
		/// Set when the count or photo popup opens, and cleared by GuardarConteo,
		/// Btn_Reemplazar_Foto and onAppearing. ComprobarPerdidas does not navigate while it is
		/// set.
		/// </summary>
		bool hayPopUpAbierto;
		CancellationTokenSource cancellation;
		int num = 0;
		bool shouldRun = true;


		/// <summary>
		/// Records that asignarOF has already opened the entry panel, so the next call goes on to
		/// assign.
		/// </summary>
		bool solicitado = false;


		/// <summary>
		/// Show-once flags: primeraVez for the pending-operations alert and
		/// primeraVezTiempoPreparacion for the preparation overtime warning.
		/// </summary>
		bool primeraVez = true;
		bool primeraVezTiempoPreparacion = true;


		/// <summary>
		/// primeraVezPerdidas makes the first losses colour come from tienePerdidas rather than
		/// from the stop list.
		/// </summary>
		bool primeraVezPerdidas = true;
		bool tienePerdidas = true;
		string nombreMantenimiento;
		/// <summary>
		/// NombreMantenimiento, TieneMantenimiento and SinMantenimiento are set by the
		/// mantenimientoAsignado message and by cargarMantenimientos; the two flags are always
		/// written as opposites.
		/// </summary>
		public string NombreMantenimiento
		{
			get => nombreMantenimiento;
			set
			{
				nombreMantenimiento = value;
				OnPropertyChanged("NombreMantenimiento");
			}
		}
		bool tieneMantenimiento;

		public bool TieneMantenimiento
		{
			get => tieneMantenimiento;
			set
			{
				tieneMantenimiento = value;
				OnPropertyChanged("TieneMantenimiento");
			}
		}
		bool sinMantenimiento;

		public bool SinMantenimiento
		{
			get => sinMantenimiento;
			set
			{
				sinMantenimiento = value;
				OnPropertyChanged("SinMantenimiento");
			}
		}
	}
}
