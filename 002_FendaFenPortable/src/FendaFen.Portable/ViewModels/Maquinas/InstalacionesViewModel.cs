/*
 * Drives the screen for one installation. It fetches the installation and its sensor modules
 * through InstalacionesService, turns each module into chart or gauge data according to its
 * tipoGrafico, and exposes the results as bindable properties that raise OnPropertyChanged.
 * configurarVisibilidadBotones and cargarDatosConProceso derive button visibility, state colours
 * and lot and piece timings from the shared instalacionActual, and every command handler reads
 * that same object. onAppearing must run first: it awaits cargarDatos, loads HMI parameters and
 * unjustified stops, then starts a 60-second reload timer that ends once navegacion reports the
 * screen is no longer in the foreground. The constructor subscribes to MessagingCenter, and
 * onDisappearing unsubscribes.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.ViewModels.Maquina;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Plugin.Media.Abstractions;
using EzSmb;
using Telerik.XamarinForms.Chart;
using Xamarin.Forms;
using CategoricalData = FendaFen.Portable.Models.MaquinasModel.MaquinasModel.CategoricalData;

namespace FendaFen.Portable.ViewModels.Maquinas
{
    internal partial class InstalacionesViewModel : BaseModel, MaquinaModel
    {

        /// <summary>
        /// Built in the constructor around this view model. Every navegar* command goes through it,
        /// setMaquina gives it fresh machine data on each load, and its primer-plano flag decides
        /// whether the reload timer keeps ticking.
        /// </summary>
        NavegacionMaquina navegacion;
        /// <summary>
        /// Source of both the installation snapshot and its module list. Both calls also receive
        /// tieneHistoricoProcesos.
        /// </summary>
        readonly InstalacionesService instalacionesService;
        /// <summary>
        /// Handles most server actions on this screen: maintenance list, unjustified stops,
        /// parameters, operation finish and assign, scrapping, state changes and operation photos.
        /// </summary>
        readonly MaquinasMenuService maquinasMenuService;
        readonly CalidadService _calidadService;
        readonly AlarmasService alarmasService;
        
        /// <summary>
        /// Set once from the constructor argument and used as the key for every installation,
        /// alarm, parameter and stop lookup. The constructor's inline note equates it with the
        /// machine id.
        /// </summary>
        private int idInstalacion;
        /// <summary>
        /// Replaced by every cargarDatos call, including the 60-second timer reload. Handlers
        /// therefore see the latest server snapshot, but anything written into it locally, such as
        /// cambioDeHerramienta or hayFotoOperacion, lasts only until the next reload. It is null
        /// until the first load returns.
        /// </summary>
        public Instalacion instalacionActual;
        /// <summary>
        /// Raw modules from the service. cargarDatos copies each one into a new InstalacionModulo
        /// for ItemsModulos instead of binding these objects directly.
        /// </summary>
        InstalacionModulo[] instalacionModulos;
        /// <summary>
        /// True from construction and false after onDisappearing. configurarVisibilidadBotones
        /// shows the red unjustified-stops block only while it is true, whereas
        /// getParadasNoJustificadas and the timer ask navegacion instead.
        /// </summary>
        public bool primerPlano;

        /// <summary>
        /// Created empty in the constructor so it exists before onAppearing first fetches the real
        /// list. Its data count drives CantidadBonos and the red versus normal bonus block.
        /// </summary>
        public listadAsignOperacionesNew listaParadasNoJustificadas;
        /// <summary>
        /// Becomes true when any entry in GlobalObject.ListaFichajes has justificar_paradas_app
        /// set. Only then do pending unjustified stops trigger the automatic jump to the losses
        /// screen through ComprobarPerdidas.
        /// </summary>
        public bool Justificar_paradas_app;
        /// <summary>
        /// While true, the automatic call to ComprobarPerdidas is skipped in both places that would
        /// otherwise make it.
        /// </summary>
        public bool alertaParadasNoJustificadasAbierto;
        /// <summary>
        /// Set while the count popup or the photo popup is open, and cleared when they close
        /// through GuardarConteo or the photo buttons. ComprobarPerdidas returns early while it is
        /// set, so an automatic navigation cannot pull the user away from an open popup.
        /// </summary>
        bool hayPopUpAbierto;
        /// <summary>
        /// Starts true and is cleared on the first onAppearing. Unjustified stops are therefore
        /// fetched once per instance, and again only when the perdidaJustificada application
        /// property asks for it.
        /// </summary>
        bool primeraVez;
        /// <summary>
        /// Passed unchanged to both InstalacionesService calls. The single-argument constructor
        /// sets it to true.
        /// </summary>
        bool tieneHistoricoProcesos;
        /// <summary>
        /// Prevents each onAppearing from starting another 60-second timer. The timer clears it
        /// when it stops itself, so the next onAppearing can start a new one.
        /// </summary>
        bool timerRecargaActivo;

        //Añadir imagen operacion
        MediaFile myMediaFile;
        /// <summary>
        /// Base64 text of the current operation photo, used as a cache by handle_camara_click. It
        /// is cleared by SiguienteOperacion, AchatarrarPieza and Btn_Eliminar_Foto, and filled by
        /// FotoCamara or by a download from the server.
        /// </summary>
        string foto64;

        //Mantenimiento
        ObservableCollection<itemMantenimiento> mantenimientos;
        /// <summary>
        /// The maintenance whose id equals instalacionActual.idMantenimiento, found in
        /// cargarMantenimientos. It stays null when none matches, and AbrirPDF reads it.
        /// </summary>
        itemMantenimiento mantenimientoSeleccionado;
        /// <summary>
        /// Sent as text in the maintenance argument of asignarEstado when preparation is stopped.
        /// </summary>
        int idMantenimientoPredefinido;

        //Alarmas
        AlarmasClass[] alarmas;

        //Planificado
        FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass[] maquinasParametros;

        /// <summary>
        /// Each command property is expression-bodied, so every read builds a new Command that
        /// wraps the handler. The handlers hold the logic, and the commands only forward to them.
        /// </summary>
        public ICommand CHamburgetBtnPressed => new Command(() => HamburgetBtnPressed());
        public ICommand CIRMaquinas => new Command(() => IrAMaquinas());
        public ICommand CAbrirFinalizarPararOperacion => new Command(() => navegacion.navegarTerminarOperacion());
        public ICommand CSiguienteOperacion => new Command(() => SiguienteOperacion());
        public ICommand CAbrirTerminarPieza => new Command(() => navegacion.navegarTerminarPieza());
        public ICommand CAchatarrarPieza => new Command(() => AchatarrarPieza());
        /// <summary>
        /// Passes an empty string to navegarAsignarOF, while AbrirPreparacion passes "preparacion"
        /// to the same method when no OF is assigned yet.
        /// </summary>
        public ICommand CAbrirAsignarOperaciones => new Command(() => navegacion.navegarAsignarOF(""));
        public ICommand CAbrirPreparacion => new Command(() => AbrirPreparacion());
        public ICommand CAbrirCalidad => new Command(() => navegacion.navegarCalidad(false, false));
        public ICommand CAbrirPerdidas => new Command(() => navegacion.navegarPerdidas());
        public ICommand Chandle_camara_click => new Command(() => handle_camara_click());
        public ICommand CAbrirGestorDocumental => new Command(() => navegacion.navegarGestorDocumental());
        public ICommand CAbrirIncidencias => new Command(() => AbrirIncidencias());
        public ICommand CAbrirPlanificado => new Command(() => navegacion.navegarPlanificado());
        /// <summary>
        /// Receives the tapped module as the command parameter. clickAbrirGrafico opens a popup
        /// only for line-chart types 1 and 4.
        /// </summary>
        public ICommand CommandAbrirGrafico => new Command<InstalacionModulo>(parametro => 
        {
            clickAbrirGrafico(parametro);
        });
        public ICommand CommandCerrarGrafico => new Command(() => cerrarGrafico());
        public ICommand CAbrirPDF => new Command(() => AbrirPDF());
        /// <summary>
        /// Hands navegarMantenimientos a MaquinaViewModel built on a new, empty MaquinaData, not on
        /// instalacionActual.
        /// </summary>
        public ICommand CMarcarMantenimiento => new Command(() => navegacion.navegarMantenimientos(new MaquinaViewModel(new FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData())));

        public ICommand CAbrirAlarma => new Command(() => navegacion.navegarAlarmas());
        public ICommand CommandPolimero => new Command(() => clickPolimero());
        public ICommand CommandCerrarPolimero => new Command(() => cerrarPolimero());

        /// <summary>
        /// The bound parameter row arrives as the argument. insertarParametro sends it to the
        /// server only after activarGuardar has enabled saving for that row.
        /// </summary>
        public ICommand CommandValidarPolimero => new Command<FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass>(param => insertarParametro(param));

        public ICommand CManuales_clicked => new Command(() => navegacion.navegarManuales());

        public ICommand Chandle_observacion_click => new Command(() => handle_observacion_click());
        public ICommand Chandle_salir_observacion => new Command(() => handle_salir_observacion());

        /// <summary>
        /// Opens the confirmation popup. The actual change happens through
        /// Chandle_aceptar_cambio_herramienta, which calls cambioDeHerramienta.
        /// </summary>
        public ICommand CCambioHerramienta => new Command(() => AbrirPopupCambioHerramienta());
        public ICommand Chandle_aceptar_cambio_herramienta => new Command(() => cambioDeHerramienta());

        public ICommand CAbrirAltasBajasConsumibles => new Command(() => navegacion.navegarHerramientas());
        public ICommand CAbrirRoturaHerramienta => new Command(() => navegacion.navegarCabezal());

        /// <summary>
        /// Confirms the count popup that SiguienteOperacion opens for lot-based operations, and
        /// finishes the operation with the entered counts.
        /// </summary>
        public ICommand CGuardar_conteo => new Command(() => GuardarConteo());

        #region setter-getter

        private string _nombreEmpresa;
        public string NombreEmpresa
        {
            get { return _nombreEmpresa; }
            set { _nombreEmpresa = value; OnPropertyChanged("NombreEmpresa"); }
        }

        private string _operario;
        public string Operario
        {
            get { return _operario; }
            set { _operario = value; OnPropertyChanged("Operario"); }
        }

        private string _version_app;
        public string Version_app
        {
            get { return _version_app; }
            set { _version_app = value; OnPropertyChanged("Version_app"); }
        }

        private bool _drawerMenuIsOpen;
        public bool DrawerMenuIsOpen
        {
            get { return _drawerMenuIsOpen; }
            set { _drawerMenuIsOpen = value; OnPropertyChanged("DrawerMenuIsOpen"); }
        }

        private string _labelNombreMaquina;
        public string LabelNombreMaquina
        {
            get { return _labelNombreMaquina; }
            set { _labelNombreMaquina = value; OnPropertyChanged("LabelNombreMaquina"); }
        }

        private string ultimaLectura;
        public string UltimaLectura
        {
            get { return ultimaLectura; }
            set { ultimaLectura = value; OnPropertyChanged("UltimaLectura"); }
        }

        private ObservableCollection<InstalacionModulo> _ItemsModulos;
        public ObservableCollection<InstalacionModulo> ItemsModulos
        {
            get { return _ItemsModulos; }
            set { _ItemsModulos = value; OnPropertyChanged("ItemsModulos"); }
        }

        /// <summary>
        /// Despite the name, this holds a count of visible first-row functions, computed in
        /// configurarVisibilidadBotones, not a height in units.
        /// </summary>
        private int alturaBotonesFuncionalidadLinea1;
        public int AlturaBotonesFuncionalidadLinea1
        {
            get { return alturaBotonesFuncionalidadLinea1; }
            set { alturaBotonesFuncionalidadLinea1 = value; OnPropertyChanged("AlturaBotonesFuncionalidadLinea1"); }
        }

        private int alturaBotonesFuncionalidadLinea2;
        public int AlturaBotonesFuncionalidadLinea2
        {
            get { return alturaBotonesFuncionalidadLinea2; }
            set { alturaBotonesFuncionalidadLinea2 = value; OnPropertyChanged("AlturaBotonesFuncionalidadLinea2"); }
        }

        private bool _panelTerminarPararAchatarrarIsVisible;
        public bool PanelTerminarPararAchatarrarIsVisible
        {
            get { return _panelTerminarPararAchatarrarIsVisible; }
            set { _panelTerminarPararAchatarrarIsVisible = value; OnPropertyChanged("PanelTerminarPararAchatarrarIsVisible"); }
        }

        private bool _bloqueTerminarPararOperaciones_3lineaIsVisible;
        public bool BloqueTerminarPararOperaciones_3lineaIsVisible
        {
            get { return _bloqueTerminarPararOperaciones_3lineaIsVisible; }
            set { _bloqueTerminarPararOperaciones_3lineaIsVisible = value; OnPropertyChanged("BloqueTerminarPararOperaciones_3lineaIsVisible"); }
        }

        private bool _bloqueTerminarPieza_3lineaIsVisible;
        public bool BloqueTerminarPieza_3lineaIsVisible
        {
            get { return _bloqueTerminarPieza_3lineaIsVisible; }
            set { _bloqueTerminarPieza_3lineaIsVisible = value; OnPropertyChanged("BloqueTerminarPieza_3lineaIsVisible"); }
        }

        private bool _bloqueAchatarrar_3lineaIsVisible;
        public bool BloqueAchatarrar_3lineaIsVisible
        {
            get { return _bloqueAchatarrar_3lineaIsVisible; }
            set { _bloqueAchatarrar_3lineaIsVisible = value; OnPropertyChanged("BloqueAchatarrar_3lineaIsVisible"); }
        }

        private bool _bloqueSiguiente_OperacionIsVisible;
        public bool BloqueSiguiente_OperacionIsVisible
        {
            get { return _bloqueSiguiente_OperacionIsVisible; }
            set { _bloqueSiguiente_OperacionIsVisible = value; OnPropertyChanged("BloqueSiguiente_OperacionIsVisible"); }
        }

        private bool _bloqueAsignarOperacionesIsVisible;
        public bool BloqueAsignarOperacionesIsVisible
        {
            get { return _bloqueAsignarOperacionesIsVisible; }
            set { _bloqueAsignarOperacionesIsVisible = value; OnPropertyChanged("BloqueAsignarOperacionesIsVisible"); }
        }

        private bool enPreparacion;
        public bool EnPreparacion
        {
            get { return enPreparacion; }
            set { enPreparacion = value; OnPropertyChanged("EnPreparacion"); }
        }

        private bool _preparacionGridIsVisible;
        public bool PreparacionGridIsVisible
        {
            get { return _preparacionGridIsVisible; }
            set { _preparacionGridIsVisible = value; OnPropertyChanged("PreparacionGridIsVisible"); }
        }

        private bool _terminarPreparacionGridIsVisible;
        public bool TerminarPreparacionGridIsVisible
        {
            get { return _terminarPreparacionGridIsVisible; }
            set { _terminarPreparacionGridIsVisible = value; OnPropertyChanged("TerminarPreparacionGridIsVisible"); }
        }

        private bool _preparacionGridIsEnabled;
        public bool PreparacionGridIsEnabled
        {
            get { return _preparacionGridIsEnabled; }
            set { _preparacionGridIsEnabled = value; OnPropertyChanged("PreparacionGridIsEnabled"); }
        }

        private bool _preparacionActIndIsEnabled;
        public bool PreparacionActIndIsEnabled
        {
            get { return _preparacionActIndIsEnabled; }
            set { _preparacionActIndIsEnabled = value; OnPropertyChanged("PreparacionActIndIsEnabled"); }
        }

        private bool _preparacionActIndIsRunning;
        public bool PreparacionActIndIsRunning
        {
            get { return _preparacionActIndIsRunning; }
            set { _preparacionActIndIsRunning = value; OnPropertyChanged("PreparacionActIndIsRunning"); }
        }

        private bool _preparacionActInd2IsEnabled;
        public bool PreparacionActInd2IsEnabled
        {
            get { return _preparacionActInd2IsEnabled; }
            set { _preparacionActInd2IsEnabled = value; OnPropertyChanged("PreparacionActInd2IsEnabled"); }
        }

        private bool _preparacionActIndIsVisible;
        public bool PreparacionActIndIsVisible
        {
            get { return _preparacionActIndIsVisible; }
            set { _preparacionActIndIsVisible = value; OnPropertyChanged("PreparacionActIndIsVisible"); }
        }

        private bool _preparacionActInd2IsRunning;
        public bool PreparacionActInd2IsRunning
        {
            get { return _preparacionActInd2IsRunning; }
            set { _preparacionActInd2IsRunning = value; OnPropertyChanged("PreparacionActInd2IsRunning"); }
        }

        private bool _preparacionActInd2IsVisible;
        public bool PreparacionActInd2IsVisible
        {
            get { return _preparacionActInd2IsVisible; }
            set { _preparacionActInd2IsVisible = value; OnPropertyChanged("PreparacionActInd2IsVisible"); }
        }

        /// <summary>
        /// A flag rather than a colour. It is false when quality values are still pending for the
        /// operation, and true otherwise.
        /// </summary>
        private bool _bloqueCalidadBackgroundColor;
        public bool BloqueCalidadBackgroundColor
        {
            get { return _bloqueCalidadBackgroundColor; }
            set { _bloqueCalidadBackgroundColor = value; OnPropertyChanged("BloqueCalidadBackgroundColor"); }
        }

        private bool _bloqueBonosIsVisible;
        public bool BloqueBonosIsVisible
        {
            get { return _bloqueBonosIsVisible; }
            set { _bloqueBonosIsVisible = value; OnPropertyChanged("BloqueBonosIsVisible"); }
        }

        private string _label_bonos1;
        public string Label_bonos1
        {
            get { return _label_bonos1; }
            set { _label_bonos1 = value; OnPropertyChanged("Label_bonos1"); }
        }

        private string _label_bonos2;
        public string Label_bonos2
        {
            get { return _label_bonos2; }
            set { _label_bonos2 = value; OnPropertyChanged("Label_bonos2"); }
        }

        /// <summary>
        /// Shown in place of BloqueBonosIsVisible when unjustified stops exist and the screen is in
        /// the foreground. The two flags are always set as a pair.
        /// </summary>
        private bool _bloqueBonosRojoIsVisible;
        public bool BloqueBonosRojoIsVisible
        {
            get { return _bloqueBonosRojoIsVisible; }
            set { _bloqueBonosRojoIsVisible = value; OnPropertyChanged("BloqueBonosRojoIsVisible"); }
        }

        /// <summary>
        /// Number of unjustified stops in listaParadasNoJustificadas. It is refreshed by
        /// onAppearing and getParadasNoJustificadas.
        /// </summary>
        private int cantidadBonos;
        public int CantidadBonos
        {
            get { return cantidadBonos; }
            set { cantidadBonos = value; OnPropertyChanged("CantidadBonos"); }
        }

        private bool calidadVisible;
        public bool CalidadVisible
        {
            get { return calidadVisible; }
            set { calidadVisible = value; OnPropertyChanged("CalidadVisible"); }
        }

        private bool funcionalidadCamaraDisponible;
        public bool FuncionalidadCamaraDisponible
        {
            get { return funcionalidadCamaraDisponible; }
            set { funcionalidadCamaraDisponible = value; OnPropertyChanged("FuncionalidadCamaraDisponible"); }
        }

        private bool gestorDocumentalVisible;
        public bool GestorDocumentalVisible
        {
            get { return gestorDocumentalVisible; }
            set { gestorDocumentalVisible = value; OnPropertyChanged("GestorDocumentalVisible"); }
        }

        private bool _bloquePlanificadoIsVisible;
        public bool BloquePlanificadoIsVisible
        {
            get { return _bloquePlanificadoIsVisible; }
            set { _bloquePlanificadoIsVisible = value; OnPropertyChanged("BloquePlanificadoIsVisible"); }
        }

        private bool _bloqueImagenOperacionCamaraIsVisible;
        public bool BloqueImagenOperacionCamaraIsVisible
        {
            get { return _bloqueImagenOperacionCamaraIsVisible; }
            set { _bloqueImagenOperacionCamaraIsVisible = value; OnPropertyChanged("BloqueImagenOperacionCamaraIsVisible"); }
        }


        private bool _bloqueImagenOperacionImagenIsVisible;
        public bool BloqueImagenOperacionImagenIsVisible
        {
            get { return _bloqueImagenOperacionImagenIsVisible; }
            set { _bloqueImagenOperacionImagenIsVisible = value; OnPropertyChanged("BloqueImagenOperacionImagenIsVisible"); }
        }

        private Xamarin.Forms.ImageSource _imagen_De_PopUpSource;
        public Xamarin.Forms.ImageSource Imagen_De_PopUpSource
        {
            get { return _imagen_De_PopUpSource; }
            set { _imagen_De_PopUpSource = value; OnPropertyChanged("Imagen_De_PopUpSource"); }
        }

        private bool _popUpFotoIsOpen;
        public bool PopUpFotoIsOpen
        {
            get { return _popUpFotoIsOpen; }
            set { _popUpFotoIsOpen = value; OnPropertyChanged("PopUpFotoIsOpen"); }
        }

        private bool popUpFotoHabilitado;
        public bool PopUpFotoHabilitado
        {
            get { return popUpFotoHabilitado; }
            set { popUpFotoHabilitado = value; OnPropertyChanged("PopUpFotoHabilitado"); }
        }

        /// <summary>
        /// Opened by clickAbrirGrafico and closed by cerrarGrafico. The popup series come from
        /// DataGraficoPopUp and, for type 4, DataGraficoMediaPopUp.
        /// </summary>
        private bool popUpGraficoIsOpen;
        public bool PopUpGraficoIsOpen
        {
            get { return popUpGraficoIsOpen; }
            set { popUpGraficoIsOpen = value; OnPropertyChanged("PopUpGraficoIsOpen"); }
        }

        private double contentContainer_graficosHeightRequest;
        public double ContentContainer_graficosHeightRequest
        {
            get { return contentContainer_graficosHeightRequest; }
            set { contentContainer_graficosHeightRequest = value; OnPropertyChanged("ContentContainer_graficosHeightRequest"); }
        }

        private double contentContainer_graficosWidthRequest;
        public double ContentContainer_graficosWidthRequest
        {
            get { return contentContainer_graficosWidthRequest; }
            set { contentContainer_graficosWidthRequest = value; OnPropertyChanged("ContentContainer_graficosWidthRequest"); }
        }

        private ObservableCollection<CategoricalData> dataGraficoPopUp;
        public ObservableCollection<CategoricalData> DataGraficoPopUp
        {
            get { return dataGraficoPopUp; }
            set { dataGraficoPopUp = value; OnPropertyChanged("DataGraficoPopUp"); }
        }

        /// <summary>
        /// Mean line for the chart popup. It is only reassigned for type-4 modules, so opening a
        /// type-1 chart leaves the previous value in place.
        /// </summary>
        private ObservableCollection<CategoricalData> dataGraficoMediaPopUp;
        public ObservableCollection<CategoricalData> DataGraficoMediaPopUp
        {
            get { return dataGraficoMediaPopUp; }
            set { dataGraficoMediaPopUp = value; OnPropertyChanged("DataGraficoMediaPopUp"); }
        }

        /// <summary>
        /// Copied from the clicked module's tipoGrafico so the view can choose between the plain
        /// line chart (1) and the chart with the mean line (4).
        /// </summary>
        private int tipoGraficoPopUp;
        public int TipoGraficoPopUp
        {
            get { return tipoGraficoPopUp; }
            set { tipoGraficoPopUp = value; OnPropertyChanged("TipoGraficoPopUp"); }
        }

        private PaletteEntry colorGraficoPopUp;
        public PaletteEntry ColorGraficoPopUp
        {
            get { return colorGraficoPopUp; }
            set { colorGraficoPopUp = value; OnPropertyChanged("ColorGraficoPopUp"); }
        }

        private string nombreInstalacion;
        public string NombreInstalacion
        {
            get { return nombreInstalacion; }
            set { nombreInstalacion = value; OnPropertyChanged("NombreInstalacion"); }
        }

        private bool mantenimientosVisible;
        public bool MantenimientosVisible
        {
            get { return mantenimientosVisible; }
            set { mantenimientosVisible = value; OnPropertyChanged("MantenimientosVisible"); }
        }

        private bool alarmasVisible;
        public bool AlarmasVisible
        {
            get { return alarmasVisible; }
            set { alarmasVisible = value; OnPropertyChanged("AlarmasVisible"); }
        }

        private bool _mantenimientoGridBackgroundRed;
        public bool MantenimientoGridBackgroundRed
        {
            get { return _mantenimientoGridBackgroundRed; }
            set { _mantenimientoGridBackgroundRed = value; OnPropertyChanged("MantenimientoGridBackgroundRed"); }
        }

        /// <summary>
        /// Number of maintenances whose colorVisible is true. It does not count only the overdue
        /// ones.
        /// </summary>
        private int cantidadMantenimientos;
        public int CantidadMantenimientos
        {
            get { return cantidadMantenimientos; }
            set { cantidadMantenimientos = value; OnPropertyChanged("CantidadMantenimientos"); }
        }

        private string mantenimientoGridTitulo;
        public string MantenimientoGridTitulo
        {
            get { return mantenimientoGridTitulo; }
            set { mantenimientoGridTitulo = value; OnPropertyChanged("MantenimientoGridTitulo"); }
        }

        private bool _mantenimientoPDFIsVisible;
        public bool MantenimientoPDFIsVisible
        {
            get { return _mantenimientoPDFIsVisible; }
            set { _mantenimientoPDFIsVisible = value; OnPropertyChanged("MantenimientoPDFIsVisible"); }
        }

        private bool _mantenimientoActIndIsEnabled;
        public bool MantenimientoActIndIsEnabled
        {
            get { return _mantenimientoActIndIsEnabled; }
            set { _mantenimientoActIndIsEnabled = value; OnPropertyChanged("MantenimientoActIndIsEnabled"); }
        }

        private bool _mantenimientoActIndIsRunning;
        public bool MantenimientoActIndIsRunning
        {
            get { return _mantenimientoActIndIsRunning; }
            set { _mantenimientoActIndIsRunning = value; OnPropertyChanged("MantenimientoActIndIsRunning"); }
        }

        private bool _mantenimientoActIndIsVisible;
        public bool MantenimientoActIndIsVisible
        {
            get { return _mantenimientoActIndIsVisible; }
            set { _mantenimientoActIndIsVisible = value; OnPropertyChanged("MantenimientoActIndIsVisible"); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; OnPropertyChanged("IsBusy"); }
        }

        private int cantidadAlarmas;
        public int CantidadAlarmas
        {
            get { return cantidadAlarmas; }
            set { cantidadAlarmas = value; OnPropertyChanged("CantidadAlarmas"); }
        }
        private bool alarmaGridBackgroundRed;
        public bool AlarmaGridBackgroundRed
        {
            get { return alarmaGridBackgroundRed; }
            set { alarmaGridBackgroundRed = value; OnPropertyChanged("AlarmaGridBackgroundRed"); }
        }

        private string alarmaGridTitulo;

        public string AlarmaGridTitulo
        {
            get { return alarmaGridTitulo; }
            set { alarmaGridTitulo = value; OnPropertyChanged("AlarmaGridTitulo"); }
        }

        private bool polimeroVisible;
        public bool PolimeroVisible
        {
            get { return polimeroVisible; }
            set { polimeroVisible = value; OnPropertyChanged("PolimeroVisible"); }
        }

        private bool _PopUpPolimeroIsOpen;
        public bool PopUpPolimeroIsOpen
        {
            get { return _PopUpPolimeroIsOpen; }
            set { _PopUpPolimeroIsOpen = value; OnPropertyChanged("PopUpPolimeroIsOpen"); }
        }

        private double _contentContainer_polimerosWidthRequest;
        public double ContentContainer_polimerosWidthRequest
        {
            get { return _contentContainer_polimerosWidthRequest; }
            set { _contentContainer_polimerosWidthRequest = value; OnPropertyChanged("ContentContainer_polimerosWidthRequest"); }
        }

        private double _contentContainer_polimerosHeightRequest;
        public double ContentContainer_polimerosHeightRequest
        {
            get { return _contentContainer_polimerosHeightRequest; }
            set { _contentContainer_polimerosHeightRequest = value; OnPropertyChanged("ContentContainer_polimerosHeightRequest"); }
        }

        /// <summary>
        /// Parameter rows shown in the polymer popup. cargarParametros rebuilds them, and
        /// activarGuardar and insertarParametro use the id field to find a row.
        /// </summary>
        private ObservableCollection<FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass> itemsParametros;
        public ObservableCollection<FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass> ItemsParametros
        {
            get { return itemsParametros; }
            set { itemsParametros = value; OnPropertyChanged("ItemsParametros"); }
        }

        private string _observacionText;
        public string ObservacionText
        {
            get { return _observacionText; }
            set { _observacionText = value; OnPropertyChanged("ObservacionText"); }
        }

        private double _contentContainer_observacionesWidthRequest;

        public double ContentContainer_observacionesWidthRequest
        {
            get { return _contentContainer_observacionesWidthRequest; }
            set { _contentContainer_observacionesWidthRequest = value; OnPropertyChanged("ContentContainer_observacionesWidthRequest"); }
        }

        private double _contentContainer_observacionesHeightRequest;
        public double ContentContainer_observacionesHeightRequest
        {
            get { return _contentContainer_observacionesHeightRequest; }
            set { _contentContainer_observacionesHeightRequest = value; OnPropertyChanged("ContentContainer_observacionesHeightRequest"); }
        }

        private bool _PopUpObservacionIsOpen;
        public bool PopUpObservacionIsOpen
        {
            get { return _PopUpObservacionIsOpen; }
            set { _PopUpObservacionIsOpen = value; OnPropertyChanged("PopUpObservacionIsOpen"); }
        }

        private Xamarin.Forms.ImageSource _imagenEstadoImageSource;
        public Xamarin.Forms.ImageSource ImagenEstadoImageSource
        {
            get { return _imagenEstadoImageSource; }
            set { _imagenEstadoImageSource = value; OnPropertyChanged("ImagenEstadoImageSource"); }
        }

        private string _labelNombre;
        public string LabelNombre
        {
            get { return _labelNombre; }
            set { _labelNombre = value; OnPropertyChanged("LabelNombre"); }
        }

        private Xamarin.Forms.Color _labelNombreTextColor;
        public Xamarin.Forms.Color LabelNombreTextColor
        {
            get { return _labelNombreTextColor; }
            set { _labelNombreTextColor = value; OnPropertyChanged("LabelNombreTextColor"); }
        }

        private string _labelOperario;
        public string LabelOperario
        {
            get { return _labelOperario; }
            set { _labelOperario = value; OnPropertyChanged("LabelOperario"); }
        }

        private string _labelTiempo;
        public string LabelTiempo
        {
            get { return _labelTiempo; }
            set { _labelTiempo = value; OnPropertyChanged("LabelTiempo"); }
        }

        private string _labelPrograma;
        public string LabelPrograma
        {
            get { return _labelPrograma; }
            set { _labelPrograma = value; OnPropertyChanged("LabelPrograma"); }
        }

        private string labelPiezasTotales;
        public string LabelPiezasTotales
        {
            get { return labelPiezasTotales; }
            set { labelPiezasTotales = value; OnPropertyChanged("LabelPiezasTotales"); }
        }

        private string labelContador;
        public string LabelContador
        {
            get { return labelContador; }
            set { labelContador = value; OnPropertyChanged("LabelContador"); }
        }

        private string labelManual;
        public string LabelManual
        {
            get { return labelManual; }
            set { labelManual = value; OnPropertyChanged("LabelManual"); }
        }

        private string labelMalas;
        public string LabelMalas
        {
            get { return labelMalas; }
            set { labelMalas = value; OnPropertyChanged("LabelMalas"); }
        }

        /// <summary>
        /// TieneOf and the other Tiene* flags are recomputed by labelVisibles from whether the
        /// matching label text is empty. TieneOf also chooses between real timings and
        /// placeholders.
        /// </summary>
        private bool tieneOf;
        public bool TieneOf
        {
            get { return tieneOf; }
            set { tieneOf = value; OnPropertyChanged("TieneOf"); }
        }

        /// <summary>
        /// Always the inverse of TieneOf. labelVisibles sets it last.
        /// </summary>
        private bool noTieneOf;
        public bool NoTieneOf
        {
            get { return noTieneOf; }
            set { noTieneOf = value; OnPropertyChanged("NoTieneOf"); }
        }

        private bool tieneCliente;
        public bool TieneCliente
        {
            get { return tieneCliente; }
            set { tieneCliente = value; OnPropertyChanged("TieneCliente"); }
        }

        private bool tienePieza;
        public bool TienePieza
        {
            get { return tienePieza; }
            set { tienePieza = value; OnPropertyChanged("TienePieza"); }
        }

        private bool tieneParte;
        public bool TieneParte
        {
            get { return tieneParte; }
            set { tieneParte = value; OnPropertyChanged("TieneParte"); }
        }

        private bool tieneOperacion;
        public bool TieneOperacion
        {
            get { return tieneOperacion; }
            set { tieneOperacion = value; OnPropertyChanged("TieneOperacion"); }
        }

        private bool tieneColada;
        public bool TieneColada
        {
            get { return tieneColada; }
            set { tieneColada = value; OnPropertyChanged("TieneColada"); }
        }

        private bool tieneLote;
        public bool TieneLote
        {
            get { return tieneLote; }
            set { tieneLote = value; OnPropertyChanged("TieneLote"); }
        }

        private bool tieneNSerie;
        public bool TieneNSerie
        {
            get { return tieneNSerie; }
            set { tieneNSerie = value; OnPropertyChanged("TieneNSerie"); }
        }

        private string _labelOF;
        public string LabelOF
        {
            get { return _labelOF; }
            set { _labelOF = value; OnPropertyChanged("LabelOF"); }
        }

        private string _labelCliente;
        public string LabelCliente
        {
            get { return _labelCliente; }
            set { _labelCliente = value; OnPropertyChanged("LabelCliente"); }
        }

        private string _labelPieza;
        public string LabelPieza
        {
            get { return _labelPieza; }
            set { _labelPieza = value; OnPropertyChanged("LabelPieza"); }
        }

        private string _labelParte;
        public string LabelParte
        {
            get { return _labelParte; }
            set { _labelParte = value; OnPropertyChanged("LabelParte"); }
        }

        private string _labelOperacion;
        public string LabelOperacion
        {
            get { return _labelOperacion; }
            set { _labelOperacion = value; OnPropertyChanged("LabelOperacion"); }
        }

        private string labelnSerie;
        public string LabelnSerie
        {
            get { return labelnSerie; }
            set { labelnSerie = value; OnPropertyChanged("LabelnSerie"); }
        }

        private string labelColada;
        public string LabelColada
        {
            get { return labelColada; }
            set { labelColada = value; OnPropertyChanged("LabelColada"); }
        }

        private string labelLote;
        public string LabelLote
        {
            get { return labelLote; }
            set { labelLote = value; OnPropertyChanged("LabelLote"); }
        }

        private string porcentajePieza;
        public string PorcentajePieza
        {
            get { return porcentajePieza; }
            set { porcentajePieza = value; OnPropertyChanged("PorcentajePieza"); }
        }

        private ObservableCollection<CategoricalData> dataPieza;
        public ObservableCollection<CategoricalData> DataPieza
        {
            get { return dataPieza; }
            set { dataPieza = value; OnPropertyChanged("DataPieza"); }
        }

        private string actualPieza;
        public string ActualPieza
        {
            get { return actualPieza; }
            set { actualPieza = value; OnPropertyChanged("ActualPieza"); }
        }

        /// <summary>
        /// Elapsed seconds for the current piece. calcularTiempoCicloYFin reads it when no piece
        /// has been finished yet.
        /// </summary>
        private int actualPiezaSegundos;

        public int ActualPiezaSegundos
        {
            get { return actualPiezaSegundos; }
            set { actualPiezaSegundos = value; OnPropertyChanged("ActualPiezaSegundos"); }
        }

        private string desviacionPieza;
        public string DesviacionPieza
        {
            get { return desviacionPieza; }
            set { desviacionPieza = value; OnPropertyChanged("DesviacionPieza"); }
        }


        /// <summary>
        /// Percentage of the remaining estimate that the projected finish time uses, clamped to
        /// 0–100. It is -1 when there is no estimate to compare against, and that value switches
        /// the gauge to fully green.
        /// </summary>
        private int porcentajeDesviacionFinPrevisto;
        public int PorcentajeDesviacionFinPrevisto
        {
            get { return porcentajeDesviacionFinPrevisto; }
            set { porcentajeDesviacionFinPrevisto = value; OnPropertyChanged("PorcentajeDesviacionFinPrevisto"); }
        }

        private int porcentajeDesviacionGrafico;
        public int PorcentajeDesviacionGrafico
        {
            get { return porcentajeDesviacionGrafico; }
            set { porcentajeDesviacionGrafico = value; OnPropertyChanged("PorcentajeDesviacionGrafico"); }
        }

        /// <summary>
        /// Red and plain parts of the finish-time gauge. When an estimate exists they always add up
        /// to 100.
        /// </summary>
        private int porcentajeDesviacionGraficoRojo;
        public int PorcentajeDesviacionGraficoRojo
        {
            get { return porcentajeDesviacionGraficoRojo; }
            set { porcentajeDesviacionGraficoRojo = value; OnPropertyChanged("PorcentajeDesviacionGraficoRojo"); }
        }

        private string porcentajeDesviacionFinPrevistoFormato;
        public string PorcentajeDesviacionFinPrevistoFormato
        {
            get { return porcentajeDesviacionFinPrevistoFormato; }
            set { porcentajeDesviacionFinPrevistoFormato = value; OnPropertyChanged("PorcentajeDesviacionFinPrevistoFormato"); }
        }

        private string porcentajeLote;
        public string PorcentajeLote
        {
            get { return porcentajeLote; }
            set { porcentajeLote = value; OnPropertyChanged("PorcentajeLote"); }
        }

        private ObservableCollection<CategoricalData> data;
        public ObservableCollection<CategoricalData> Data
        {
            get { return data; }
            set { data = value; OnPropertyChanged("Data"); }
        }

        private string actualLote;
        public string ActualLote
        {
            get { return actualLote; }
            set { actualLote = value; OnPropertyChanged("ActualLote"); }
        }

        /// <summary>
        /// Elapsed lot seconds, including previously accumulated operation time. It is the base for
        /// the cycle-time average in calcularTiempoCicloYFin.
        /// </summary>
        private int actualLoteSegundos;
        public int ActualLoteSegundos
        {
            get { return actualLoteSegundos; }
            set { actualLoteSegundos = value; OnPropertyChanged("ActualLoteSegundos"); }
        }

        private string desviacion;
        public string Desviacion
        {
            get { return desviacion; }
            set { desviacion = value; OnPropertyChanged("Desviacion"); }
        }

        private string desviacionCiclo;
        public string DesviacionCiclo
        {
            get { return desviacionCiclo; }
            set { desviacionCiclo = value; OnPropertyChanged("DesviacionCiclo"); }
        }

        private string _labelTestimado;
        public string LabelTestimado
        {
            get { return _labelTestimado; }
            set { _labelTestimado = value; OnPropertyChanged("LabelTestimado"); }
        }

        private string labelTiempoCiclo;
        public string LabelTiempoCiclo
        {
            get { return labelTiempoCiclo; }
            set { labelTiempoCiclo = value; OnPropertyChanged("LabelTiempoCiclo"); }
        }

        private string labelFinPrevisto;
        public string LabelFinPrevisto
        {
            get { return labelFinPrevisto; }
            set { labelFinPrevisto = value; OnPropertyChanged("LabelFinPrevisto"); }
        }

        private string desvioFinPrevisto;
        public string DesvioFinPrevisto
        {
            get { return desvioFinPrevisto; }
            set { desvioFinPrevisto = value; OnPropertyChanged("DesvioFinPrevisto"); }
        }

        private string _labelTpredicho;
        public string LabelTpredicho
        {
            get { return _labelTpredicho; }
            set { _labelTpredicho = value; OnPropertyChanged("LabelTpredicho"); }
        }


        private string _labelHerramienta;
        public string LabelHerramienta
        {
            get { return _labelHerramienta; }
            set { _labelHerramienta = value; OnPropertyChanged("LabelHerramienta"); }
        }

        private bool _PopUpCambioHerramientasIsOpen;
        public bool PopUpCambioHerramientasIsOpen
        {
            get { return _PopUpCambioHerramientasIsOpen; }
            set { _PopUpCambioHerramientasIsOpen = value; OnPropertyChanged("PopUpCambioHerramientasIsOpen"); }
        }

        private bool herramientaVisible;
        public bool HerramientaVisible
        {
            get { return herramientaVisible; }
            set { herramientaVisible = value; OnPropertyChanged("HerramientaVisible"); }
        }

        private bool cabezalVisible;
        public bool CabezalVisible
        {
            get { return cabezalVisible; }
            set { cabezalVisible = value; OnPropertyChanged("CabezalVisible"); }
        }

        private bool colorEjecucion;
        public bool ColorEjecucion
        {
            get { return colorEjecucion; }
            set { colorEjecucion = value; OnPropertyChanged("ColorEjecucion"); }
        }

        private bool colorParada;
        public bool ColorParada
        {
            get { return colorParada; }
            set { colorParada = value; OnPropertyChanged("ColorParada"); }
        }

        private bool colorPreparacion;
        public bool ColorPreparacion
        {
            get { return colorPreparacion; }
            set { colorPreparacion = value; OnPropertyChanged("ColorPreparacion"); }
        }

        private bool colorMantenimiento;
        public bool ColorMantenimiento
        {
            get { return colorMantenimiento; }
            set { colorMantenimiento = value; OnPropertyChanged("ColorMantenimiento"); }
        }

        private bool colorMicroparada;
        public bool ColorMicroparada
        {
            get { return colorMicroparada; }
            set { colorMicroparada = value; OnPropertyChanged("ColorMicroparada"); }
        }

        private bool colorAlarma;
        public bool ColorAlarma
        {
            get { return colorAlarma; }
            set { colorAlarma = value; OnPropertyChanged("ColorAlarma"); }
        }

        private bool colorApagado;
        public bool ColorApagado
        {
            get { return colorApagado; }
            set { colorApagado = value; OnPropertyChanged("ColorApagado"); }
        }

        private bool _popup_conteoOpen;
        public bool Popup_conteoOpen
        {
            get { return _popup_conteoOpen; }
            set { _popup_conteoOpen = value; OnPropertyChanged("Popup_conteoOpen"); }
        }

        /// <summary>
        /// Finished, scrapped and set-aside counts typed into the count popup. GuardarConteo reads
        /// all three.
        /// </summary>
        private int _ntry_PiezasTerminadas;
        public int Ntry_PiezasTerminadas
        {
            get { return _ntry_PiezasTerminadas; }
            set { _ntry_PiezasTerminadas = value; OnPropertyChanged("Ntry_PiezasTerminadas"); }
        }

        private int _ntry_PiezasAchatarradas;
        public int Ntry_PiezasAchatarradas
        {
            get { return _ntry_PiezasAchatarradas; }
            set { _ntry_PiezasAchatarradas = value; OnPropertyChanged("Ntry_PiezasAchatarradas"); }
        }

        private int _ntry_PiezasApartadas;
        public int Ntry_PiezasApartadas
        {
            get { return _ntry_PiezasApartadas; }
            set { _ntry_PiezasApartadas = value; OnPropertyChanged("Ntry_PiezasApartadas"); }
        }

        private bool _achatarrarActIndIsEnabled;
        public bool AchatarrarActIndIsEnabled
        {
            get { return _achatarrarActIndIsEnabled; }
            set { _achatarrarActIndIsEnabled = value; OnPropertyChanged("AchatarrarActIndIsEnabled"); }
        }

        private bool _achatarrarActIndIsRunning;
        public bool AchatarrarActIndIsRunning
        {
            get { return _achatarrarActIndIsRunning; }
            set { _achatarrarActIndIsRunning = value; OnPropertyChanged("AchatarrarActIndIsRunning"); }
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Defaults tieneHP to true, so both service calls request process history.
        /// </summary>
        public InstalacionesViewModel(int id) : this(id, true)
        {
        }

        /// <summary>
        /// Creates the services and the navigator, copies user display data from GlobalObject, and
        /// subscribes to MessagingCenter. No server call happens here; loading waits for
        /// onAppearing.
        /// </summary>
        public InstalacionesViewModel(int id, bool tieneHP)
        {
            _calidadService = new CalidadService();
            primerPlano = true;
            listaParadasNoJustificadas = new listadAsignOperacionesNew();
            primeraVez = true;
            mantenimientos = new ObservableCollection<itemMantenimiento>();
            instalacionesService = new InstalacionesService();
            maquinasMenuService = new MaquinasMenuService();
            alarmasService = new AlarmasService();
            // navegacion needs this instance as its owner. Its setMaquina is only called later,
            // once cargarDatos has a snapshot.
            navegacion = new NavegacionMaquina(this);

            idInstalacion = id; //id = idMaquina
            tieneHistoricoProcesos = tieneHP;

            NombreEmpresa = GlobalObject.UserData.NombreEmpresa;
            Operario = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            Version_app = LangFile.Version + ": " + GlobalObject.UserData.versionApp;
            hayPopUpAbierto = false;
            primerPlano = true;
            // When the user's database id is 7, both bonus labels use the Imputaciones text; every
            // other database uses Bonos.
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

            Justificar_paradas_app = false;
            // A single entry with justificar_paradas_app true turns the flag on, and later entries
            // cannot turn it off. The loop requires GlobalObject.ListaFichajes.data to be
            // non-null.
            foreach (var data in GlobalObject.ListaFichajes.data)
            {
                if (!Justificar_paradas_app && data.justificar_paradas_app == true)
                {
                    Justificar_paradas_app = true;
                }
            }

            // Both the fill and the stroke of the popup chart use the same teal that
            // cargarDatosConProceso uses for the running-state label.
            ColorGraficoPopUp = new PaletteEntry(Xamarin.Forms.Color.FromHex("#00D6BE"), Xamarin.Forms.Color.FromHex("#00D6BE"));

            // The subscriptions last until onDisappearing or until an Instalaciones page sends
            // "dispose", and both paths go through unsubscribeFromMessaginCenters.
            subscribe2MessageCenters();
        }


        #endregion

        #region Functions
        /// <summary>
        /// Fetches the installation and its modules, then rebuilds everything derived from them.
        /// The two awaits sit outside the try, so a failing service call goes to the caller;
        /// onAppearing catches it, but the timer's call is not awaited.
        /// </summary>
        public async Task cargarDatos()
        {
            instalacionActual = await instalacionesService.getInstalacionById(idInstalacion, tieneHistoricoProcesos);
            instalacionModulos = await instalacionesService.GetInstalacionesModulos(idInstalacion, tieneHistoricoProcesos);
            // The navigator gets a DatosMaquina built from the fresh snapshot before any UI
            // mapping, so later navigations carry the data of this load.
            DatosMaquina datos = new DatosMaquina(instalacionActual);
            navegacion.setMaquina(datos);

            try
            {
                // Header, button visibility and process timings are computed only when an
                // installation came back.
                if (instalacionActual != null && !string.IsNullOrEmpty(instalacionActual.ToString()))
                {
                    LabelNombreMaquina = instalacionActual.nombre;
                    UltimaLectura = formatoUltimaLectura(instalacionActual.ultimaLectura);
                    configurarVisibilidadBotones();
                    // Only installations with process history get state colours, OF labels and lot
                    // and piece timings.
                    if (instalacionActual.tieneHistorico_Procesos == true)
                    {
                        cargarDatosConProceso();
                    }
                }
                // A new collection replaces the bound one on every load, including timer reloads,
                // so module charts are rebuilt from scratch each time.
                ItemsModulos = new ObservableCollection<InstalacionModulo>();
                foreach (InstalacionModulo modulo in instalacionModulos)
                {
                    InstalacionModulo modLocal = new InstalacionModulo();
                    modLocal.id = modulo.id;
                    modLocal.nombre = modulo.nombre;
                    modLocal.tipoGrafico = modulo.tipoGrafico;
                    modLocal.tipoDato = modulo.tipoDato;
                    modLocal.valor = modulo.valor;
                    modLocal.minimo = modulo.minimo;
                    modLocal.maximo = modulo.maximo;
                    // Wraps the icon code as a hexadecimal character reference for the icon font.
                    // For example, codigoIcono "f0e7" becomes "&#xf0e7;".
                    modLocal.codigoIcono = "&#x" + modulo.codigoIcono + ";";
                    modLocal.unidad = modulo.unidad;
                    modLocal.valoresHistoricos = modulo.valoresHistoricos;
                    modLocal.fechas = modulo.fechas; //setear antes que el dataGrafico
                    modLocal.cantidadLabelEje = 1;
                    modLocal.alturaTemperatura = 0;
                    modLocal.alturaTemperaturaTransparente = 0;
                    modLocal.margenDerechoPosicion = 0;

                    // Type 1 builds a line chart, type 4 a line chart plus a mean series, type 5 a
                    // ring gauge, and types 6 and 7 temperature bars with axis labels. Other types
                    // keep the defaults set above.
                    switch (modLocal.tipoGrafico)
                    {
                        case 1:
                            // A module with an empty fechas string gets no chart data, which
                            // avoids parsing an empty date.
                            if (modLocal.fechas != "")
                            {
                                // ultimosValoresFechas keeps the first ten comma-separated entries
                                // of each list, in their original order, and returns them joined
                                // again as [values, dates].
                                var valores = ultimosValoresFechas(modLocal.valoresHistoricos, modLocal.fechas, 10);
                                modLocal.dataGrafico = GetCategoricalDataList(valores[0], valores[1]);
                            }
                            break;
                        case 4:
                            if (modLocal.fechas != "")
                            {
                                var valores = ultimosValoresFechas(modLocal.valoresHistoricos, modLocal.fechas, 10);
                                modLocal.dataGrafico = GetCategoricalDataList(valores[0], valores[1]);
                                modLocal.dataGraficoMedia = GetCategoricalDataList(valores[0], valores[1], true);
                            }
                            break;
                        case 5:
                            // Maps valor into the minimo–maximo range as a percentage using float
                            // maths, then clamps it to 0–100. For example, valor 75 with range
                            // 50–150 gives 25, so the gauge slices are 25 and 75 plus the fixed
                            // 30-unit slice that GetCategoricalData adds.
                            int porcentaje = (int)((modLocal.valor - modLocal.minimo) * 100f / (modLocal.maximo - modLocal.minimo));
                            if (porcentaje > 100) { porcentaje = 100; }
                            if (porcentaje < 0) { porcentaje = 0; }
                            modLocal.dataGrafico = GetCategoricalData(porcentaje, 100 - porcentaje);
                            break;
                        case 6:
                        case 7:
                            int ejeLabelLimit = 10;
                            modLocal.datosEjeTemperatura = new ObservableCollection<EjeTemperatura>();
                            // Rounds minimo to the nearest ten for the first axis label.
                            // Math.Round uses banker's rounding here, so 23 becomes 20 and 25 also
                            // becomes 20 because 2.5 rounds to 2.
                            int valMiniEje = (int)(Math.Round((double)modLocal.minimo / 10) * 10);
                            if (modLocal.tipoGrafico == 6)
                            {
                                // Type 6 lists labels from maximo down to the rounded minimum in
                                // steps of 10, each rounded to a ten. For example, maximo 100 and
                                // minimo 20 give 100, 90, …, 20, which is nine labels.
                                for (int x = modLocal.maximo; x >= valMiniEje; x -= ejeLabelLimit)
                                {
                                    int finalValor = (int)(Math.Round((double)x / 10) * 10);
                                    EjeTemperatura datoTemperatura = new EjeTemperatura();
                                    datoTemperatura.valor = finalValor;
                                    modLocal.datosEjeTemperatura.Add(datoTemperatura);
                                }
                            }
                            else
                            {
                                // Type 7 lists labels upward and counts them in cantidadLabelEje,
                                // which is reset from the default 1 to 0 first. For example,
                                // minimo 0 and maximo 50 give six labels, 0 through 50.
                                modLocal.cantidadLabelEje = 0;
                                for (int x = valMiniEje; x <= modLocal.maximo; x += ejeLabelLimit)
                                {
                                    int finalValor = (int)(Math.Round((double)x / 10) * 10);
                                    EjeTemperatura datoTemperatura = new EjeTemperatura();
                                    datoTemperatura.valor = finalValor;
                                    modLocal.datosEjeTemperatura.Add(datoTemperatura);
                                    modLocal.cantidadLabelEje++;
                                }
                            }
                            // The filled height is 100 when valor reaches maximo; otherwise it is
                            // (valor - minimo) * 100 / range in integer maths. For example, valor
                            // 60 with range 20–120 gives 40 filled and 60 transparent. Unlike case
                            // 5, values below minimo are not clamped here.
                            int porcentajeModuloTemp = 100;
                            if (modLocal.valor < modLocal.maximo)
                            {
                                porcentajeModuloTemp = (int)(modLocal.valor - modLocal.minimo) * 100 / (modLocal.maximo - modLocal.minimo);
                            }
                            modLocal.alturaTemperatura = porcentajeModuloTemp;
                            modLocal.alturaTemperaturaTransparente = 100 - porcentajeModuloTemp;
                            // The right margin is 100 minus maximo. For example, maximo 80 gives
                            // 20.
                            modLocal.margenDerechoPosicion = 100 - modLocal.maximo;
                            break;
                    }
                    ItemsModulos.Add(modLocal);
                }
                // Empty, null or "-" observations all fall back to the NoHayObservaciones text.
                // handle_observacion_click repeats the same rule when the popup opens.
                string t = instalacionActual.observaciones;
                if (string.IsNullOrEmpty(instalacionActual.observaciones))
                {
                    t = LangFile.NoHayObservaciones;
                }

                if (string.IsNullOrEmpty(instalacionActual.observaciones) || instalacionActual.observaciones.Equals("-"))
                {
                    t = LangFile.NoHayObservaciones;
                }

                ObservacionText = t;
                // Both loaders are async void, so they run until their first await and cargarDatos
                // returns without waiting. Maintenance and alarm flags arrive later, and their
                // errors are swallowed inside them.
                cargarMantenimientos();
                cargarAlarmas();

            }
            catch (Exception)
            {
                // Any exception while mapping leaves the partly filled ItemsModulos bound and only
                // clears the busy indicator.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Derives hasOperacion from idOperacion, then sets every action-button flag from the
        /// snapshot. The two row counts at the end must be computed after the flags they read.
        /// </summary>
        public void configurarVisibilidadBotones()
        {

            try
            {

                // An idOperacion of 0 or less means no operation is assigned, and many of the
                // conditions below depend on that result.
                if (instalacionActual.idOperacion <= 0)
                {
                    instalacionActual.hasOperacion = false;
                }
                else
                {
                    instalacionActual.hasOperacion = true;
                }

                //botones operario / operacion
                PanelTerminarPararAchatarrarIsVisible = (instalacionActual.hasOperacion && instalacionActual.conteoPiezasManual && instalacionActual.asignarOperaciones_hmi) || (instalacionActual.semiAutomatica && instalacionActual.hasOperacion);
                // The panel and the third-row blocks share one condition: an operation must be
                // assigned, and either the machine is semi-automatic or both manual counting and
                // HMI assignment are on. Terminar pieza is also hidden when the lot quantity is
                // exactly 1.
                BloqueTerminarPararOperaciones_3lineaIsVisible = (instalacionActual.hasOperacion && instalacionActual.conteoPiezasManual && instalacionActual.asignarOperaciones_hmi) || (instalacionActual.semiAutomatica && instalacionActual.hasOperacion);
                BloqueTerminarPieza_3lineaIsVisible = ((instalacionActual.hasOperacion && instalacionActual.conteoPiezasManual && instalacionActual.asignarOperaciones_hmi) || (instalacionActual.semiAutomatica && instalacionActual.hasOperacion)) && instalacionActual.cantidad != 1;
                BloqueAchatarrar_3lineaIsVisible = (instalacionActual.hasOperacion && instalacionActual.conteoPiezasManual && instalacionActual.asignarOperaciones_hmi) || (instalacionActual.semiAutomatica && instalacionActual.hasOperacion);
                // existeSiguiente holds the next operation id, which SiguienteOperacion reuses.
                // Any positive value shows the button, except on semi-automatic machines.
                BloqueSiguiente_OperacionIsVisible = (instalacionActual.existeSiguiente > 0) && !instalacionActual.semiAutomatica;
                BloqueAsignarOperacionesIsVisible = !instalacionActual.hasOperacion && instalacionActual.asignarOperaciones_hmi;
                // With HMI preparation disabled, neither preparation button shows. Otherwise
                // idProcesos_Tipo 3, the preparation state in cargarDatosConProceso, shows the
                // end-preparation button, and any other state shows the start button.
                if (!instalacionActual.preparacion_hmi)
                {
                    PreparacionGridIsVisible = false;
                    TerminarPreparacionGridIsVisible = false;
                }
                else
                {

                    if (instalacionActual.idProcesos_Tipo == 3)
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
                }

                CalidadVisible = instalacionActual.calidad_hmi;
                // Quality is flagged (false) when the operation has quality values and either
                // nothing is saved or validated yet, or the saved and validated counts differ. For
                // example, 5 values with 3 saved and 2 validated gives false, while 3 saved and 3
                // validated gives true.
                if (instalacionActual.operacionCalidad && instalacionActual.numValoresCalidad > 0 && ((instalacionActual.numValoresGuardadosCalidad == 0 && instalacionActual.numValoresValidadosCalidad == 0) || instalacionActual.numValoresGuardadosCalidad != instalacionActual.numValoresValidadosCalidad))
                {
                    BloqueCalidadBackgroundColor = false;
                }
                else
                {
                    BloqueCalidadBackgroundColor = true;
                }


                if (!instalacionActual.perdidas_hmi)
                {
                    BloqueBonosIsVisible = false;
                    BloqueBonosRojoIsVisible = false;
                }
                else
                {
                    // With unjustified stops pending and the screen in front, the red block
                    // replaces the normal one. The user may also be sent to the losses screen
                    // automatically, unless the app setting is off or an alert is already open.
                    if (listaParadasNoJustificadas.data.Count > 0 && primerPlano)
                    {
                        BloqueBonosIsVisible = false;
                        BloqueBonosRojoIsVisible = true;
                        if (Justificar_paradas_app && alertaParadasNoJustificadasAbierto == false)
                        {
                            ComprobarPerdidas();
                        }
                    }
                    else
                    {
                        BloqueBonosIsVisible = true;
                        BloqueBonosRojoIsVisible = false;
                    }
                }

                // The assignment flag and the operation panel each appear twice, so each of them
                // adds 2 to the first-row count. For example, assignment visible plus
                // start-preparation visible gives 3.
                bool[] funcionalidadesLinea1 = {
                    BloqueAsignarOperacionesIsVisible,
                    BloqueAsignarOperacionesIsVisible,
                    PanelTerminarPararAchatarrarIsVisible,
                    PanelTerminarPararAchatarrarIsVisible,
                    PreparacionGridIsVisible,
                    TerminarPreparacionGridIsVisible
                };

                AlturaBotonesFuncionalidadLinea1 = funcionalidadesLinea1.Count(c => c == true);

                // The second-row count adds quality and whichever bonus block is visible, so it
                // ranges from 0 to 2 because the two bonus flags are set as a pair.
                bool[] funcionalidadesLinea2 = { CalidadVisible, BloqueBonosIsVisible, BloqueBonosRojoIsVisible };
                AlturaBotonesFuncionalidadLinea2 = funcionalidadesLinea2.Count(c => c == true);

                //funcionalidades de Visibilidad
                if (instalacionActual.hayFotoOperacion)
                {
                    BloqueImagenOperacionCamaraIsVisible = false;
                    BloqueImagenOperacionImagenIsVisible = true;

                }
                else
                {
                    BloqueImagenOperacionCamaraIsVisible = true;
                    BloqueImagenOperacionImagenIsVisible = false;
                }
                // With the camera feature off, both photo blocks are hidden whatever
                // hayFotoOperacion says. That overrides the choice made just above.
                if (!instalacionActual.camara_hmi)
                {
                    BloqueImagenOperacionCamaraIsVisible = false;
                    BloqueImagenOperacionImagenIsVisible = false;
                }

                // The camera function counts as available whenever either photo block is showing.
                FuncionalidadCamaraDisponible = BloqueImagenOperacionCamaraIsVisible || BloqueImagenOperacionImagenIsVisible;
                GestorDocumentalVisible = instalacionActual.gestorDocumental_hmi;
                BloquePlanificadoIsVisible = instalacionActual.planificado_hmi;

                // The photo popup is only enabled when an operation is assigned, using the same
                // idOperacion > 0 rule as hasOperacion.
                PopUpFotoHabilitado = (instalacionActual.idOperacion > 0);

                MantenimientosVisible = instalacionActual.mantenimiento_hmi;

                AlarmasVisible = instalacionActual.alarma_hmi;

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Fills the state banner, OF labels and timing figures for installations with process
        /// history. TieneOf, set by labelVisibles, decides between real timings and dashed
        /// placeholders.
        /// </summary>
        public void cargarDatosConProceso()
        {
            // All state flags are cleared first, so at most one colour flag is true afterwards. A
            // state id outside 1–9 leaves all of them false, and it also leaves the image and
            // label from the previous load.
            ColorEjecucion = false;
            ColorParada = false;
            ColorPreparacion = false;
            ColorMantenimiento = false;
            ColorMicroparada = false;
            ColorAlarma = false;
            ColorApagado = false;

            // States 6 and 7 render identically. States 5 and 9 share the image and the Otro label
            // but set different colour flags, and state 8 shares its image with them.
            switch (instalacionActual.idProcesos_Tipo)
            {
                case 1: //ejecucion
                    ImagenEstadoImageSource = "estadoejecucion.png";
                    ColorEjecucion = true;
                    LabelNombre = LangFile.Ejecucion;
                    LabelNombreTextColor = Xamarin.Forms.Color.FromHex("#00D6BE");
                    break;
                case 2: //parada
                    ImagenEstadoImageSource = "estadoparada.png";
                    ColorParada = true;
                    LabelNombre = LangFile.Parada;
                    LabelNombreTextColor = GlobalObject.Amarillo;
                    break;
                case 3: //preparacion
                    ImagenEstadoImageSource = "estadopreparacion.png";
                    ColorPreparacion = true;
                    LabelNombre = LangFile.Preparacion;
                    LabelNombreTextColor = GlobalObject.Verde;
                    break;
                case 4: //mantenimiento
                    ImagenEstadoImageSource = "estadomantenimiento.png";
                    ColorMantenimiento = true;
                    LabelNombre = LangFile.Mantenimiento;
                    LabelNombreTextColor = GlobalObject.Azul;
                    break;
                case 5: //microparadas
                    ImagenEstadoImageSource = "estadoapagada.png";
                    ColorMicroparada = true;
                    LabelNombre = LangFile.Otro;
                    LabelNombreTextColor = GlobalObject.Background;
                    break;
                case 6: //averias
                    ImagenEstadoImageSource = "estadoalarma.png";
                    ColorAlarma = true;
                    LabelNombre = LangFile.Alarma;
                    LabelNombreTextColor = GlobalObject.Rojo;
                    break;
                case 7: //Alarma Excel
                    ImagenEstadoImageSource = "estadoalarma.png";
                    ColorAlarma = true;
                    LabelNombre = LangFile.Alarma;
                    LabelNombreTextColor = GlobalObject.Rojo;
                    break;
                case 8: //Apagada
                    ImagenEstadoImageSource = "estadoapagada.png";
                    ColorApagado = true;
                    LabelNombre = LangFile.Apagada;
                    LabelNombreTextColor = GlobalObject.Gris;
                    break;
                case 9: //Otras Causas NO EFICIENCIAS_
                    ImagenEstadoImageSource = "estadoapagada.png";
                    ColorApagado = true;
                    LabelNombre = LangFile.Otro;
                    LabelNombreTextColor = GlobalObject.Gris;
                    break;
            }

            LabelOperario = instalacionActual.operario;
            // The program label is always a question mark.
            LabelPrograma = "?";
            LabelPiezasTotales = instalacionActual.cantidad.ToString();

            LabelContador = instalacionActual.contadorEstimado.ToString();
            LabelManual = instalacionActual.hechas.ToString();
            LabelMalas = instalacionActual.piezasAchatarradas.ToString();

            LabelOF = instalacionActual._OF;
            LabelCliente = instalacionActual.cliente;
            LabelPieza = instalacionActual.pieza;
            LabelParte = instalacionActual.parte;
            LabelOperacion = instalacionActual.operacion;
            LabelColada = instalacionActual.coladaHP;
            LabelLote = instalacionActual.loteHP;
            LabelnSerie = instalacionActual.numeroSerieHP;

            HerramientaVisible = instalacionActual.herramientas_hmi;
            CabezalVisible = instalacionActual.cabezal_hmi;
            // Only an empty tool name falls back to the generic Herramientas text. A null name is
            // copied as it is.
            if (instalacionActual.nombreHerramienta == "")
            {
                LabelHerramienta = LangFile.Herramientas;
            }
            else
            {
                LabelHerramienta = instalacionActual.nombreHerramienta;
            }

            // Elapsed time is measured against the server's clock, not the device's. For example,
            // a program start of 10:00:00 and a server time of 11:30:15 give 5415 s, shown as
            // "01:30:15".
            if (!string.IsNullOrEmpty(instalacionActual.inicioPrograma))
            {
                int tiempoTranscurrido = (int)(DateTime.Parse(instalacionActual.horaServidor) - DateTime.Parse(instalacionActual.inicioPrograma)).TotalSeconds;
                LabelTiempo = formatoHHmmSS(tiempoTranscurrido);

            }

            // Must run before TieneOf is read below, because it recomputes that flag from the
            // labels just assigned.
            labelVisibles();
            if (TieneOf)
            {
                LabelTestimado = formatoHHmmSS(instalacionActual.tiempoEstimado);
                LabelTpredicho = formatoHHmmSS(instalacionActual.tiempoPredictivo);

                // The order matters: the lot pass sets ActualLote and ActualLoteSegundos, which
                // the piece pass and then the cycle pass read.
                cargarGraficosTiemposLote();
                cargarGraficosTiemposPieza();
                calcularTiempoCicloYFin();
            }
            else
            {
                establecerLosTiempos();
            }
        }

        /// <summary>
        /// Each flag becomes true when the label copied from instalacionActual is not the empty
        /// string, so a "-" value still counts as present.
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
            }
            if (!LabelCliente.Equals(""))
            {
                TieneCliente = true;
            }
            if (!LabelPieza.Equals(""))
            {
                TienePieza = true;
            }
            if (!LabelParte.Equals(""))
            {
                TieneParte = true;
            }
            if (!LabelOperacion.Equals(""))
            {
                TieneOperacion = true;
            }
            if (!LabelColada.Equals(""))
            {
                TieneColada = true;
            }
            if (!LabelLote.Equals(""))
            {
                TieneLote = true;
            }
            if (!LabelnSerie.Equals(""))
            {
                TieneNSerie = true;
            }

            NoTieneOf = !TieneOf;
        }

        /// <summary>
        /// Elapsed lot time is the gap between program start and server time plus
        /// tiempoAcumuladoOperacion. For example, one hour plus 1800 accumulated gives 5400 s,
        /// which is 50% of a 10800 s estimate, so the ring gets 50 and 50.
        /// </summary>
        public void cargarGraficosTiemposLote()
        {
            int HMIworkingTime = (int)Math.Floor(Math.Abs((DateTime.Parse(instalacionActual.inicioPrograma) - DateTime.Parse(instalacionActual.horaServidor)).TotalSeconds) + instalacionActual.tiempoAcumuladoOperacion);
            // Capped at 100, so an overrun shows a full ring rather than a value above 100.
            double porcentaje = calcularPorcentaje(HMIworkingTime, 100, Convert.ToInt32(instalacionActual.tiempoEstimado), 1, true);
            PorcentajeLote = porcentaje.ToString() + "%";
            Data = GetCategoricalDataLote(Convert.ToInt32(porcentaje), 100 - Convert.ToInt32(porcentaje));

            // Runs after the percentage so that ActualLote and the deviation text match the same
            // elapsed seconds.
            calcularTiempoLote();

        }
        /// <summary>
        /// Recomputes the same elapsed lot seconds as the graph and stores both the number and its
        /// text. calcularDesviacion then compares that number with the estimate.
        /// </summary>
        private void calcularTiempoLote()
        {
            int HMIworkingTime = (int)Math.Abs((DateTime.Parse(instalacionActual.inicioPrograma) - DateTime.Parse(instalacionActual.horaServidor)).TotalSeconds) + instalacionActual.tiempoAcumuladoOperacion;
            // hanPasadoTiempo adds the accumulated seconds in the same way, so the text matches
            // ActualLoteSegundos.
            string HMIworkingTimeFormatted = hanPasadoTiempo(DateTime.Parse(instalacionActual.inicioPrograma), DateTime.Parse(instalacionActual.horaServidor), instalacionActual.tiempoAcumuladoOperacion);

            ActualLoteSegundos = HMIworkingTime;
            ActualLote = HMIworkingTimeFormatted;
            calcularDesviacion(HMIworkingTime);

        }

        /// <summary>
        /// Piece time comes from one of three sources: with no finished pieces it is the lot time;
        /// with no recorded end of the last piece, only the lot text is copied; otherwise it is
        /// server time minus the last piece's end.
        /// </summary>
        public void cargarGraficosTiemposPieza()
        {
            int dd, porcentaje;

            if (instalacionActual.hechas == 0) //aun no se ha hecho ninguna pieza
            {
                ActualPieza = ActualLote;
                ActualPiezaSegundos = ActualLoteSegundos;
            }
            else if (instalacionActual.horaFinUltimaPieza == "-1" || instalacionActual.horaFinUltimaPieza == null)
            {
                // Only the text is copied in this case. ActualPiezaSegundos keeps the value from
                // the previous load.
                ActualPieza = ActualLote;
            }
            else
            {
                // The difference between the two GetTime values is divided by 1000, so it is
                // treated as milliseconds and floored to whole seconds.
                long horaFinUltPiezaMillis = SharpCifs.Util.Sharpen.Extensions.GetTime(DateTime.Parse(instalacionActual.horaFinUltimaPieza));
                double unaPiezaTiempo = Math.Floor((double)((SharpCifs.Util.Sharpen.Extensions.GetTime(DateTime.Parse(instalacionActual.horaServidor)) - horaFinUltPiezaMillis) / 1000));
                ActualPiezaSegundos = (int)Math.Abs(unaPiezaTiempo);
                ActualPieza = formatoHHmmSS((int)Math.Abs(unaPiezaTiempo));
            }

            // The time text is turned back into whole minutes and then into seconds, so any
            // seconds are dropped. For example, "01:30:15" gives 90 minutes, which is 5400 s.
            if (ActualPieza.Contains("d"))
            {
                dd = tiempoFormatoDiasAMinutos(ActualPieza) * 60;
            }
            else
            {
                dd = tiempoFormatoHorasAMinutos(ActualPieza) * 60;
            }

            // Compares against one piece's share of the estimate. For example, 10800 s over 20
            // pieces gives 540 s per piece, so 270 s elapsed shows 50%, capped at 100.
            porcentaje = (int)calcularPorcentaje(dd, 100, (int)Math.Floor((double)instalacionActual.tiempoEstimado / (double)instalacionActual.cantidad), 1, true);

            PorcentajePieza = porcentaje.ToString() + "%";
            DataPieza = GetCategoricalDataLote(Convert.ToInt32(porcentaje), 100 - Convert.ToInt32(porcentaje));
        }

        /// <summary>
        /// Derives the average cycle, its deviation from the planned cycle, and the projected time
        /// for the remaining pieces. It reads the lot and piece seconds that the two graph methods
        /// have just set.
        /// </summary>
        public void calcularTiempoCicloYFin()
        {
            int unaPiezaSegundos = 0;
            // With pieces finished, the cycle is the lot time divided by the finished count. For
            // example, 5400 s over 9 pieces gives 600 s, shown as "00:10:00".
            if (instalacionActual.hechas > 0)
            {
                if (instalacionActual.horaFinUltimaPieza != "-1" || instalacionActual.horaFinUltimaPieza != null)
                {
                    unaPiezaSegundos = (int)(ActualLoteSegundos / instalacionActual.hechas);
                    LabelTiempoCiclo = formatoHHmmSS(unaPiezaSegundos);
                }
                else
                {
                    unaPiezaSegundos = (int)((ActualLoteSegundos - ActualPiezaSegundos) / instalacionActual.hechas);
                    LabelTiempoCiclo = formatoHHmmSS(unaPiezaSegundos);
                }
            }
            else
            {
                // With nothing finished yet, the running piece time is used as the cycle.
                unaPiezaSegundos = ActualPiezaSegundos;
                LabelTiempoCiclo = ActualPieza;
            }

            // The planned cycle is the estimate divided by the quantity. With a zero quantity it
            // equals the measured cycle, so the deviation becomes zero.
            int valCiclo = unaPiezaSegundos;
            if (instalacionActual.cantidad != 0)
            {
                valCiclo = instalacionActual.tiempoEstimado / instalacionActual.cantidad;
            }

            // In this comparison "-" means slower than planned. For example, 600 s against 540 s
            // gives "-00:01:00", and equal or faster gives "+".
            int desvCiclo = unaPiezaSegundos - valCiclo;
            if (desvCiclo > 0)
            {
                DesviacionCiclo = "-" + formatoHHmmSS(desvCiclo);
            }
            else
            {
                DesviacionCiclo = "+" + formatoHHmmSS(-desvCiclo);
            }

            // Remaining pieces are the quantity minus finished ones, and overproduction counts as
            // 1. For example, 20 planned and 9 finished leaves 11, and 11 × 600 s projects 6600 s,
            // shown as "01:50:00".
            int piezasRestantes = (int)(instalacionActual.cantidad - instalacionActual.hechas);
            if (piezasRestantes < 0)
            {
                piezasRestantes = 1;
            }

            int tiempoPrevisto = piezasRestantes * unaPiezaSegundos;
            LabelFinPrevisto = formatoHHmmSS(tiempoPrevisto);
            int tiempoEnRestantes = 0;
            // Subtracts tiempoEstimado × piezasRestantes from the projection. For example, 6600 -
            // 10800 × 11 = -112200, which shows as "+31:10:00". A zero product leaves the
            // deviation at 0.
            if (instalacionActual.tiempoEstimado * piezasRestantes != 0)
            {
                tiempoEnRestantes = tiempoPrevisto - (instalacionActual.tiempoEstimado * piezasRestantes);
            }

            if (tiempoEnRestantes > 0)
            {
                DesvioFinPrevisto = "-" + formatoHHmmSS(tiempoEnRestantes);
            }
            else
            {
                DesvioFinPrevisto = "+" + formatoHHmmSS(-tiempoEnRestantes);
            }
            if (instalacionActual.tiempoEstimado * piezasRestantes != 0)
            {
                // Widens to long before multiplying by 100. For example, 6600 × 100 / 118800 gives
                // 5, so the gauge shows 5 red, 95 plain, and "5%".
                PorcentajeDesviacionFinPrevisto = (int)((long)tiempoPrevisto * 100 / (instalacionActual.tiempoEstimado * piezasRestantes));
                if (PorcentajeDesviacionFinPrevisto > 100)
                {
                    PorcentajeDesviacionFinPrevisto = 100;
                }
                else if (PorcentajeDesviacionFinPrevisto < 0)
                {
                    PorcentajeDesviacionFinPrevisto = 0;
                }
                PorcentajeDesviacionGraficoRojo = (PorcentajeDesviacionFinPrevisto);
                PorcentajeDesviacionGrafico = 100 - (PorcentajeDesviacionFinPrevisto);
                PorcentajeDesviacionFinPrevistoFormato = PorcentajeDesviacionGraficoRojo.ToString() + "%";
            }
            else
            {
                // -1 marks a missing estimate; the block just below turns it into a fully plain
                // gauge.
                PorcentajeDesviacionFinPrevisto = -1;
            }
            if (PorcentajeDesviacionFinPrevisto == -1)
            {
                PorcentajeDesviacionGrafico = 100;
                PorcentajeDesviacionGraficoRojo = 0;
            }
        }

        /// <summary>
        /// Returns valor as a share of de, scaled to sobre. The integer product is divided by de,
        /// rounded, capped at sobre when limitado is true, and scaled back by _dec. For example,
        /// 5400 of 10800 with sobre 100 gives 50. A zero de returns sobre for positive limited
        /// values, and 0 otherwise.
        /// </summary>
        private double calcularPorcentaje(int valor, int sobre, int de, int decimales, bool limitado)
        {
            double porcentaje = 0;
            if (de != 0)
            {
                int _dec = 10 ^ decimales;
                double _porc = (double)(valor * sobre * _dec / de);
                _porc = Math.Round(_porc);
                if (_porc > (sobre * _dec) && limitado)
                { //para limitar los porcentajes a 0-100
                    _porc = sobre * _dec;
                }
                porcentaje = Math.Round(_porc / _dec);
            }
            else
            {
                if (valor > 0 && limitado)
                {
                    porcentaje = sobre;
                }
                else if (!limitado)
                {
                    // The -1 from this branch is reset to 0 by the final check, so callers never
                    // receive a negative percentage.
                    porcentaje = -1;
                }
            }

            if (porcentaje < 0)
            {
                porcentaje = 0;
            }

            return porcentaje;
        }

        private double hanPasadoDias(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            double tiempoSeg = Math.Abs((fechaOrig - ahora).TotalSeconds) + tiempo;
            return Math.Floor(tiempoSeg / 86400);
        }

        /// <summary>
        /// Formats the absolute gap between the two dates plus tiempo seconds as HH:mm:ss with
        /// hours uncapped. Fractional seconds are floored. For example, 5400 s plus 15 gives
        /// "01:30:15".
        /// </summary>
        private string hanPasadoTiempo(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            double daTiempo = Math.Abs((fechaOrig - ahora).TotalSeconds) + tiempo;
            int horas = (int)(Math.Floor(daTiempo / 3600));
            double resto = (daTiempo - horas * 3600);
            int minutos = (int)(Math.Floor(resto / 60) % 60);
            int segundos = (int)(Math.Floor(resto - minutos * 60) % 60);
            string cadena = "";

            if (horas < 10)
            {
                cadena += "0" + horas.ToString();
            }
            else
            {
                cadena += horas.ToString();
            }
            cadena += ":";
            if (minutos < 10)
            {
                cadena += "0" + minutos.ToString();
            }
            else
            {
                cadena += minutos.ToString();
            }
            cadena += ":";
            if (segundos < 10)
            {
                cadena += "0" + segundos.ToString();
            }
            else
            {
                cadena += segundos.ToString();
            }

            return cadena;
        }

        /// <summary>
        /// Subtracts the elapsed time from the estimate. In this comparison "-" means time is still
        /// left: a 10800 s estimate with 5400 s elapsed gives "-01:30:00", and an overrun gives
        /// "+".
        /// </summary>
        private void calcularDesviacion(int tiempo)
        {
            int i = Convert.ToInt32(instalacionActual.tiempoEstimado) - tiempo;
            if (i > 0)
            {
                Desviacion = "-" + formatoHHmmSS(i);
            }
            else
            {
                Desviacion = "+" + formatoHHmmSS(-i);
            }
        }

        /// <summary>
        /// Reads the day count from the first space-separated token and the hours from a later
        /// token, and ignores minutes. For example, "2d 05h" gives 2 × 1440 + 300 = 3180 minutes.
        /// </summary>
        private int tiempoFormatoDiasAMinutos(string tiempo)
        {
            string[] tiemposExtra = tiempo.Split(' ');
            int daminutos1 = Convert.ToInt32(tiemposExtra[0].Replace("d", "")) * 24 * 60;
            int daminutos2 = 0;

            if (tiempo.Contains(":"))
            {
                daminutos2 = Convert.ToInt32(tiemposExtra[2].Split(':')[0]) * 60;
            }
            else
            {
                daminutos2 = Convert.ToInt32(tiemposExtra[1].Replace("h", "")) * 60;
            }

            return daminutos1 + daminutos2;
        }

        /// <summary>
        /// Converts "HH:mm[:ss]" to minutes and ignores seconds. For example, "01:30:15" gives 90.
        /// A non-numeric part such as "--" makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        private int tiempoFormatoHorasAMinutos(string tiempo)
        {
            string[] tiemposExtra = tiempo.Split(':');
            int daminutos1 = Convert.ToInt32(tiemposExtra[0]) * 60;
            int daminutos2 = Convert.ToInt32(tiemposExtra[1]);
            return daminutos1 + daminutos2;
        }

        /// <summary>
        /// Placeholders for installations without an OF: both rings show 0 executed and 100 empty,
        /// and every time field shows dashes or a zero deviation.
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
        /// A two-slice ring. Callers pass a percentage and its complement, so the values add up to
        /// 100.
        /// </summary>
        private static ObservableCollection<CategoricalData> GetCategoricalDataLote(int v1, int v2)
        {
            return new ObservableCollection<CategoricalData>
            {
                new CategoricalData{Category = "Ejecucion", Value = v1},
                new CategoricalData{Category = "Empty", Value = v2},
            };
        }
        /// <summary>
        /// Called through MessagingCenter with a height measured by the page. Only type-6 modules
        /// are affected, and each axis label gets a tenth of the height with process history or a
        /// twentieth without, so 400 gives 40 or 20.
        /// </summary>
        public void alturaValoresEjesTemperatura(double height)
        {
            foreach (InstalacionModulo modLocal in ItemsModulos)
            {
                if (modLocal.tipoGrafico == 6)
                {
                    foreach (EjeTemperatura datoTemperatura in modLocal.datosEjeTemperatura)
                    {
                        if (instalacionActual.tieneHistorico_Procesos)
                        {
                            datoTemperatura.heightLabelValor = height / 10;
                        }
                        else
                        {
                            datoTemperatura.heightLabelValor = height / 20;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Loads the machine's maintenances, decides whether any is overdue, sets the grid colour
        /// and title, and selects the active maintenance for the PDF button. Errors are swallowed,
        /// so a failed call leaves the previous values.
        /// </summary>
        private async void cargarMantenimientos()
        {
            try
            {
                mantenimientos = await maquinasMenuService.obtenerMantenimientos(instalacionActual.id.ToString());

                CantidadMantenimientos = mantenimientos.Where(c => c.colorVisible == true).Count();
                bool hayMantenimientosPendientes = false;
                bool breakBucle = false;
                // Stops at the first overdue item. Type 1 is overdue once its next date has
                // passed, type 2 once its remaining time is negative, and type 3 when either
                // holds.
                foreach (itemMantenimiento mantenimiento in mantenimientos)
                {
                    switch (mantenimiento.idTipoFechaTiempo)
                    {
                        case 1: //1 - Dia			
                            if (DateTime.Now > mantenimiento.fechaProximo)
                            {
                                hayMantenimientosPendientes = true;
                                breakBucle = true;
                            }
                            break;
                        case 2: //2 - Tiempo
                            if (mantenimiento.tiempoRestante < 0)
                            {
                                hayMantenimientosPendientes = true;
                                breakBucle = true;
                            }
                            break;
                        case 3: //3 - Ciclo
                            if (DateTime.Now > mantenimiento.fechaProximo || mantenimiento.tiempoRestante < 0)
                            {
                                hayMantenimientosPendientes = true;
                                breakBucle = true;
                            }
                            break;
                    }

                    if (breakBucle)
                    {
                        break;
                    }
                }

                // The red background reflects only overdue items, while the title switches to
                // finishing maintenance whenever the machine is in state 4, whether or not
                // anything is overdue.
                if (hayMantenimientosPendientes == false)
                {
                    MantenimientoGridBackgroundRed = false;
                    if (instalacionActual.idProcesos_Tipo == 4)
                    {
                        MantenimientoGridTitulo = LangFile.FinalizarMantenimiento;
                    }
                    else
                    {
                        MantenimientoGridTitulo = LangFile.NoMantenimientosPendientes;
                    }
                }
                else
                {
                    MantenimientoGridBackgroundRed = true;
                    if (instalacionActual.idProcesos_Tipo == 4)
                    {
                        MantenimientoGridTitulo = LangFile.FinalizarMantenimiento;
                    }
                    else
                    {
                        MantenimientoGridTitulo = LangFile.MantenimientosPendientes;
                    }
                }

                // Find returns null when no maintenance matches, which keeps the PDF button
                // hidden.
                mantenimientoSeleccionado = mantenimientos.ToList().Find(x => x.id == instalacionActual.idMantenimiento);

                // The PDF button needs the maintenance state (4), a selected maintenance, and
                // either a PDF or a link on that maintenance.
                if (mantenimientoSeleccionado != null && (!string.IsNullOrEmpty(mantenimientoSeleccionado.PDF) || !string.IsNullOrEmpty(mantenimientoSeleccionado.link)) && instalacionActual.idProcesos_Tipo == 4)
                {
                    MantenimientoPDFIsVisible = true;
                }
                else
                {
                    MantenimientoPDFIsVisible = false;
                }


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Any alarm turns the alarm grid red and shows the Alarmas title. A failed call, including
        /// a null result, is swallowed and keeps the previous count.
        /// </summary>
        private async void cargarAlarmas()
        {
            try
            {
                alarmas = await alarmasService.getAlarmasByMaquinaId(idInstalacion);
                CantidadAlarmas = alarmas.Length;
                if (CantidadAlarmas > 0)
                {
                    AlarmaGridBackgroundRed = true;
                    AlarmaGridTitulo = LangFile.Alarmas;
                }
                else
                {
                    AlarmaGridBackgroundRed = false;
                    AlarmaGridTitulo = LangFile.SinAlarmas;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Enabled, running and visible always change together for the maintenance activity
        /// indicator.
        /// </summary>
        public void MantenimientoLoadingState(bool encendido)
        {
            MantenimientoActIndIsEnabled = encendido;
            MantenimientoActIndIsRunning = encendido;
            MantenimientoActIndIsVisible = encendido;
        }

        /// <summary>
        /// Adds a fixed 30-unit third slice after the two values. With slices that add up to 100,
        /// the real data therefore covers 100 of 130 units of the ring.
        /// </summary>
        private static ObservableCollection<CategoricalData> GetCategoricalData(int v1, int v2)
        {
            return new ObservableCollection<CategoricalData>
            {
                new CategoricalData{Category = "Ejecucion", Value = v1},
                new CategoricalData{Category = "Empty", Value = v2},
                new CategoricalData{Category = "NoDibujable", Value = 30},
            };
        }

        private ObservableCollection<CategoricalData> GetCategoricalDataList(string valoresHistoricos, string fechas, bool calcularMedia = false)
        {
            string[] valores = valoresHistoricos.Split(',');
            string[] fechasSplit = fechas.Split(',');



            ObservableCollection<CategoricalData> dataList = new ObservableCollection<CategoricalData>();
            if (calcularMedia) //calculamos la media
            {
                // Mean mode gives every date the same value. For example, "10,20,30" yields 20 for
                // each point, which draws a flat line.
                double media = 0;
                foreach (string val in valores)
                {
                    media += Convert.ToDouble(val);
                }
                media = media / valores.Length;


                foreach (string fecha in Enumerable.Reverse(fechasSplit))
                {

                    DateTime fechaParsed = DateTime.Parse(fecha);
                    string fechaFormato = addZero(fechaParsed.Hour) + ":" + addZero(fechaParsed.Minute);

                    CategoricalData categoricalData = new CategoricalData
                    {
                        Category = fechaFormato,
                        Value = media
                    };
                    dataList.Add(categoricalData);

                }
            }
            else
            {
                // Values are walked from last to first and paired with the date at the same
                // position counted from the end, so both lists should have the same length.
                int valPosicion = fechasSplit.Length - 1;
                foreach (string val in Enumerable.Reverse(valores))
                {
                    DateTime fecha = DateTime.Parse(fechasSplit[valPosicion]);
                    string fechaFormato = addZero(fecha.Hour) + ":" + addZero(fecha.Minute);
                    CategoricalData categoricalData = new CategoricalData
                    {
                        Category = fechaFormato,
                        Value = Convert.ToDouble(val)
                    };
                    dataList.Add(categoricalData);
                    valPosicion--;
                }
            }

            return dataList;
        }

        /// <summary>
        /// Runs on every appearance: sets the busy flag, reloads data and parameters, marks the
        /// screen as foreground for navegacion, fetches unjustified stops when needed, and ensures
        /// a single reload timer. Exceptions only clear IsBusy.
        /// </summary>
        public async void onAppearing()
        {
            try
            {
                IsBusy = true;
                await cargarDatos();
                cargarParametros();
                navegacion.setPrimerPlano(true);

                //nos aseguramos que cargamos los bonos solo cuando 1. es la primera vez que cargamos la clase 2. si has marcado un bono volvera a cargarse

                bool perdidaJustificada = false;
                // The perdidaJustificada application property is read and then reset to false
                // here, so each request to refetch unjustified stops is used only once.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("perdidaJustificada"))
                {
                    perdidaJustificada = (bool)Xamarin.Forms.Application.Current.Properties["perdidaJustificada"];
                }
                if (primeraVez || perdidaJustificada)
                {
                    primeraVez = false;
                    Xamarin.Forms.Application.Current.Properties["perdidaJustificada"] = false;
                    listaParadasNoJustificadas = await maquinasMenuService.Get_paradasNoJustificadas(idInstalacion);
                }
                CantidadBonos = listaParadasNoJustificadas.data.Count;
                if (!timerRecargaActivo)
                {
                    timerRecargaActivo = true;
                    // The timer is started on the main thread. Device.StartTimer repeats while the
                    // callback returns true, so the timer stops by itself once the screen leaves
                    // the foreground.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(60), () =>
                        {
                            // Reads the foreground state from navegacion; this local hides the
                            // primerPlano field.
                            bool primerPlano = navegacion.getPrimerPlano();
                            if (primerPlano)
                            {
                                // The reload is not awaited, so the callback returns at once and
                                // the reload finishes in the background.
                                cargarDatos();
                            }
                            else
                            {
                                // Clears the guard so that the next onAppearing can start a fresh
                                // timer.
                                timerRecargaActivo = false;
                            }
                            return primerPlano;
                        });
                    });
                }
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }


        }

        /// <summary>
        /// Loads the machine's HMI parameters into editable rows. The current value moves to
        /// valorAntiguo and the input starts blank, stamped with the operator and the current time,
        /// with saving disabled until activarGuardar sees a real edit.
        /// </summary>
        public async void cargarParametros()
        {
            maquinasParametros = await maquinasMenuService.getMaquinasParametrosByMaquina(idInstalacion);
            ItemsParametros = new ObservableCollection<FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass>();
            foreach (FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass polimero in maquinasParametros)
            {
                polimero.fecha = DateTime.Now;
                polimero.valorAntiguo = polimero.valor;
                polimero.valor = "";
                polimero.idOperario = GlobalObject.UserData.Id;
                polimero.idMaquinas_parametros = polimero.id;
                polimero.guardarActivado = false;
                polimero.primeraVez = true;
                ItemsParametros.Add(polimero);
            }
            // The polymer button shows only when at least one parameter exists.
            if (maquinasParametros.Length == 0)
            {
                PolimeroVisible = false;
            }
            else
            {
                PolimeroVisible = true;
            }
        }

        /// <summary>
        /// Marks the screen as background and drops the MessagingCenter subscriptions. The reload
        /// timer stops separately, on its next tick, through navegacion's own flag.
        /// </summary>
        public void onDisappearing()
        {
            IsBusy = false;
            primerPlano = false;
            unsubscribeFromMessaginCenters();
        }

        /// <summary>
        /// Each message is accepted from both Instalaciones and InstalacionesSinProceso pages,
        /// except "dispose", which only Instalaciones can send.
        /// </summary>
        private void subscribe2MessageCenters()
        {

            Xamarin.Forms.MessagingCenter.Subscribe<Instalaciones, double>(this, "alturaValorEjeTemperatura", (sender, args) =>
            {
                alturaValoresEjesTemperatura(args);
            });

            Xamarin.Forms.MessagingCenter.Subscribe<InstalacionesSinProceso, double>(this, "alturaValorEjeTemperatura", (sender, args) =>
            {
                alturaValoresEjesTemperatura(args);
            });

            Xamarin.Forms.MessagingCenter.Subscribe<InstalacionesSinProceso, FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass>(this, "activarGuardar", (sender, args) =>
            {
                activarGuardar(args);
            });
            Xamarin.Forms.MessagingCenter.Subscribe<Instalaciones, FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass>(this, "activarGuardar", (sender, args) => activarGuardar(args));

            Xamarin.Forms.MessagingCenter.Subscribe<Instalaciones>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });

        }

        /// <summary>
        /// MessagingCenter matches unsubscriptions by sender type, argument type and message name,
        /// so each line must mirror its subscription exactly or the handler stays registered.
        /// </summary>
        private void unsubscribeFromMessaginCenters()
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<Instalaciones, double>(this, "alturaValorEjeTemperatura");
            Xamarin.Forms.MessagingCenter.Unsubscribe<InstalacionesSinProceso, double>(this, "alturaValorEjeTemperatura");
            Xamarin.Forms.MessagingCenter.Unsubscribe<InstalacionesSinProceso, FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass>(this, "activarGuardar");
            Xamarin.Forms.MessagingCenter.Unsubscribe<Instalaciones, FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass>(this, "activarGuardar");
            Xamarin.Forms.MessagingCenter.Unsubscribe<Instalaciones>(this, "dispose");
        }

        /// <summary>
        /// Refetches unjustified stops for the loaded installation and reapplies the bonus-block
        /// rules from configurarVisibilidadBotones, but takes the foreground state from navegacion
        /// rather than the field.
        /// </summary>
        public async void getParadasNoJustificadas()
        {
            bool primerPlano = navegacion.getPrimerPlano();
            listaParadasNoJustificadas = await maquinasMenuService.Get_paradasNoJustificadas(instalacionActual.id);

            CantidadBonos = listaParadasNoJustificadas.data.Count;

            if (!instalacionActual.perdidas_hmi)
            {
                BloqueBonosIsVisible = false;
                BloqueBonosRojoIsVisible = false;
            }
            else
            {
                if (listaParadasNoJustificadas.data.Count > 0 & primerPlano)
                {
                    BloqueBonosIsVisible = false;
                    BloqueBonosRojoIsVisible = true;
                    if (Justificar_paradas_app && alertaParadasNoJustificadasAbierto == false)
                    {
                        ComprobarPerdidas();
                    }
                }
                else
                {
                    BloqueBonosIsVisible = true;
                    BloqueBonosRojoIsVisible = false;
                }
            }
        }

        /// <summary>
        /// Sends the user to the losses screen on the main thread, unless a popup is open or
        /// GlobalObject.estoyEnBonos says the user is already there.
        /// </summary>
        public async void ComprobarPerdidas()
        {
            if (hayPopUpAbierto)
            {
                return;
            }
            if (GlobalObject.estoyEnBonos == false)
            {
                try
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        navegacion.navegarPerdidas();
                    });
                }
                catch (Exception)
                {
                }
            }
        }

        private async void AbrirIncidencias()
        {

        }

        private void HamburgetBtnPressed()
        {
            DrawerMenuIsOpen = true;
        }

        /// <summary>
        /// Marks the screen as background first so the timer stops on its next tick. On iOS it
        /// sends "volviendoAtras", then pops this modal without animation and without awaiting the
        /// pop.
        /// </summary>
        private void IrAMaquinas()
        {
            navegacion.setPrimerPlano(false);
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                Xamarin.Forms.MessagingCenter.Send<InstalacionesViewModel>(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Finishes the current operation and assigns the next one. The ids and lot fields are
        /// copied before any await, because a timer reload can replace instalacionActual in the
        /// meantime.
        /// </summary>
        private async void SiguienteOperacion()
        {
            foto64 = "";
            IsBusy = true;

            int idOperacionActual = instalacionActual.idOperacion;
            int idOperacionSiguiente = instalacionActual.existeSiguiente;
            string colada = instalacionActual.coladaHP;
            string lote = instalacionActual.loteHP;
            string numeroSerie = instalacionActual.numeroSerieHP;

            // The condition reduces to lots in use without serial numbers, with or without colada.
            // In that case the count popup opens and GuardarConteo does the finishing.
            if ((instalacionActual.usa_Lotes && !instalacionActual.solicitar_N_Serie && !instalacionActual.solicitar_Colada) || (instalacionActual.usa_Lotes && !instalacionActual.solicitar_N_Serie && instalacionActual.solicitar_Colada))
            {
                Popup_conteoOpen = true;
                hayPopUpAbierto = true;
            }
            else
            {
                DatosMaquina datos = new DatosMaquina(instalacionActual);

                // Without the popup the operation finishes as 1 finished, 0 scrapped and 0 set
                // aside. The next OF is assigned only if the finish succeeds.
                bool result = await maquinasMenuService.FinalizarOperacion_Ejecutar(1, 0, 0, datos);
                if (result)
                {
                    //ahora asignamos la OF siguiente
                    await maquinasMenuService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, datos);
                }
            }

            // Runs straight after the popup opens as well, so the busy indicator is not shown
            // while the user fills the popup.
            IsBusy = false;
        }

        /// <summary>
        /// Asks for confirmation, then reports one scrapped piece for the current operation and
        /// process. Results 1 and 0 clear the activity indicator, as the inline note explains; any
        /// other result leaves it as it is.
        /// </summary>
        public async void AchatarrarPieza()
        {
            foto64 = "";
            if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroAchatarrar, LangFile.Aceptar, LangFile.Cancelar))
            {
                AchatarrarActIndIsEnabled = true;
                AchatarrarActIndIsRunning = true;

                int resp = await maquinasMenuService.achatarrarPieza(instalacionActual.idHistoricoOperaciones, instalacionActual.puestoOffline, instalacionActual.id, instalacionActual.idOperacion, instalacionActual.idProceso, true);
                if (resp == 1 || resp == 0)
                { //si se ha insertado o bien si estamos en modo offline				
                    AchatarrarActIndIsEnabled = false;
                    AchatarrarActIndIsRunning = false;
                }
            }
        }

        /// <summary>
        /// With no OF (null, empty or "-"), the machine either leaves preparation (state 3) or goes
        /// to OF assignment in preparation mode. With an OF, it toggles preparation on or off
        /// depending on whether the state is 3.
        /// </summary>
        private void AbrirPreparacion()
        {

            if (string.IsNullOrEmpty(instalacionActual._OF) || instalacionActual._OF.Equals("-"))
            {
                if (instalacionActual.idProcesos_Tipo == 3)
                {
                    SeguroPrep(false);
                    return;
                }
            }

            if (string.IsNullOrEmpty(instalacionActual._OF) || instalacionActual._OF.Equals("-"))
            {
                PreparacionLoadingState(true);
                navegacion.navegarAsignarOF("preparacion");
            }
            else
            {
                if (instalacionActual.idProcesos_Tipo != 3)
                {
                    SeguroPrep(true);
                }
                else if (instalacionActual.idProcesos_Tipo == 3)
                {
                    SeguroPrep(false);
                }
                else
                {
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.NoPreparacion, LangFile.Aceptar);
                }
            }


        }

        /// <summary>
        /// Both branches ask for confirmation first. Starting sends process type "3" with the
        /// Preparacion label and the current operation, and stopping goes through
        /// stopEstadoPreparacion.
        /// </summary>
        public async void SeguroPrep(bool poner)
        {
            if (poner)
            {
                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroPonerPrep, LangFile.Aceptar, LangFile.Cancelar))
                {
                    PreparacionLoadingState(true);

                    DateTime fechaIniCad = new DateTime(1950, 1, 1, 0, 0, 0);
                    DateTime fechaFinCad = DateTime.Now;
                    int estadoEnOperacion = 4;

                    int respuesta = await maquinasMenuService.asignarEstado(instalacionActual.id, "3", LangFile.Preparacion, fechaIniCad, fechaFinCad, instalacionActual.idOperacion.ToString(), "-1", "-1", "", instalacionActual.puestoOffline, "0", fechaFinCad, estadoEnOperacion, false);
                    if (respuesta == 1)
                    {
                        EnPreparacion = true;
                        PreparacionLoadingState(false);
                        // On success the whole screen reloads through onAppearing, which is not
                        // awaited, so the buttons reflect the new state.
                        onAppearing();
                        return;
                    }
                    else
                    {
                        // The error alert is posted to the main thread. The loading state is
                        // cleared just after, on the same path.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionIni, LangFile.Aceptar);
                        });
                    }

                    PreparacionLoadingState(false);
                }
            }
            else
            {
                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarPrep, LangFile.Aceptar, LangFile.Cancelar))
                {//parar
                    PreparacionLoadingState(true);
                    stopEstadoPreparacion(false);
                }
            }
        }

        /// <summary>
        /// Both activity indicators follow the flag, and the preparation grid is disabled while
        /// they run, so the action cannot be started twice.
        /// </summary>
        public void PreparacionLoadingState(bool encendido)
        {
            PreparacionActIndIsEnabled = encendido;
            PreparacionActIndIsRunning = encendido;
            PreparacionActIndIsVisible = encendido;
            PreparacionActInd2IsEnabled = encendido;
            PreparacionActInd2IsRunning = encendido;
            PreparacionActInd2IsVisible = encendido;
            PreparacionGridIsEnabled = !(encendido);
        }

        /// <summary>
        /// Sends a Parada state whose second argument is "1" for offline posts and "-1" otherwise,
        /// passing the current process id. Success reloads the screen, and failure clears the
        /// indicators and shows an error.
        /// </summary>
        private async void stopEstadoPreparacion(bool offline)
        {
            DateTime fechaIniCad = new DateTime(1950, 1, 1, 0, 0, 0);
            DateTime fechaFinCad = DateTime.Now;
            int estadoEnOperacion = 4;
            var puestoOffline = "-1";
            if (instalacionActual.puestoOffline)
            {
                puestoOffline = "1";
            }
            int respuesta = await maquinasMenuService.asignarEstado(instalacionActual.id, puestoOffline, LangFile.Parada, fechaIniCad, fechaFinCad, instalacionActual.idOperacion.ToString(), "-1", instalacionActual.idProceso.ToString(), "", instalacionActual.puestoOffline, idMantenimientoPredefinido.ToString(), DateTime.Now, estadoEnOperacion, false);
            if (respuesta == 1)
            {
                EnPreparacion = false;
                PreparacionLoadingState(false);
                onAppearing();
                return;
            }

            PreparacionLoadingState(false);
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionFin, LangFile.Aceptar);
            });



        }
        /// <summary>
        /// Closes the count popup, then finishes the operation with the three counts the user
        /// entered. The next OF is assigned only if the finish succeeds, using the ids and lot
        /// fields captured before the first await.
        /// </summary>
        private async void GuardarConteo()
        {
            Popup_conteoOpen = false;
            hayPopUpAbierto = false;
            IsBusy = true;
            int tryPiezasTerminadas = Ntry_PiezasTerminadas;
            int tryPiezasAchatarradas = Ntry_PiezasAchatarradas;
            int tryPiezasApartadas = Ntry_PiezasApartadas;

            int idOperacionActual = instalacionActual.idOperacion;
            int idOperacionSiguiente = instalacionActual.existeSiguiente;
            string colada = instalacionActual.coladaHP;
            string lote = instalacionActual.loteHP;
            string numeroSerie = instalacionActual.numeroSerieHP;
            DatosMaquina datos = new DatosMaquina(instalacionActual);
            bool result = await maquinasMenuService.FinalizarOperacion_Ejecutar(tryPiezasTerminadas, tryPiezasAchatarradas, tryPiezasApartadas, datos);

            if (result)
            {
                //ahora asignamos la OF siguiente
                await maquinasMenuService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, datos);
            }

            IsBusy = false;
        }
        /// <summary>
        /// Shows the cached photo if there is one. Otherwise it downloads the server photo when
        /// hayFotoOperacion is set, caching it in foto64, or takes a new photo. The image source
        /// builds a new MemoryStream each time it is read.
        /// </summary>
        public async void handle_camara_click()
        {
            if (!string.IsNullOrEmpty(foto64))
            {
                byte[] data = Convert.FromBase64String(foto64);
                Imagen_De_PopUpSource = Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(data));

                PopUpFotoIsOpen = true;
                hayPopUpAbierto = true;
            }
            else if (instalacionActual.hayFotoOperacion && string.IsNullOrEmpty(foto64))
            {
                foto64 = await maquinasMenuService.solicitarImagenOperacion(instalacionActual.idHistoricoOperaciones);

                byte[] data = Convert.FromBase64String(foto64);
                Imagen_De_PopUpSource = Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(data));

                PopUpFotoIsOpen = true;
                hayPopUpAbierto = true;
            }
            else
            {
                FotoCamara();
            }
        }

        public async void handle_cerrar_imagen()
        {
            PopUpFotoIsOpen = false;
        }

        /// <summary>
        /// Closes the photo popup and clears the popup flag before the camera opens, so
        /// ComprobarPerdidas is no longer held back.
        /// </summary>
        public async void Btn_Reemplazar_Foto()
        {
            PopUpFotoIsOpen = false;
            hayPopUpAbierto = false;
            FotoCamara();
        }

        /// <summary>
        /// Resets the local photo state and the UI before asking the server to delete the photo, so
        /// the camera block shows even if the deletion is still pending.
        /// </summary>
        public async void Btn_Eliminar_Foto()
        {
            myMediaFile = null;
            foto64 = "";
            PopUpFotoIsOpen = false;
            hayPopUpAbierto = false;
            BloqueImagenOperacionCamaraIsVisible = true;
            BloqueImagenOperacionImagenIsVisible = false;
            await maquinasMenuService.eliminarImagenOperacion(instalacionActual.idHistoricoOperaciones);

        }

        /// <summary>
        /// Takes a photo through Plugin.Media, caches it as base64, switches the UI to the image
        /// block, and uploads it. An unsupported camera shows an alert, a cancelled capture returns
        /// null and exits quietly, and exceptions are swallowed.
        /// </summary>
        private async void FotoCamara()
        {
            try
            {
                await Plugin.Media.CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.mensaje, "El dispositivo no soporta esta función ", "Ok");
                    return;
                }

                myMediaFile = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "myImage.jpg",
                });

                if (myMediaFile == null)
                {
                    return;
                }

                System.IO.Stream stream = myMediaFile.GetStream();

                byte[] bytes = new byte[stream.Length];
                await stream.ReadAsync(bytes, 0, (int)stream.Length);
                foto64 = Convert.ToBase64String(bytes);

                BloqueImagenOperacionCamaraIsVisible = false;
                BloqueImagenOperacionImagenIsVisible = true;
                // hayFotoOperacion is set before the upload, so a failed upload still leaves the
                // local snapshot marked as having a photo until the next reload.
                instalacionActual.hayFotoOperacion = true;

                int respuesta = await maquinasMenuService.uploadImage(myMediaFile, instalacionActual.idHistoricoOperaciones);

                // A negative upload result counts as an error and shows an alert. Zero and
                // positive results are silent.
                if (respuesta < 0)
                {
                    string error = LangFile.ErrorGuardar;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", error, "", LangFile.Aceptar);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the selected maintenance's document. Routes go to gestionarRuta, links take
        /// priority over PDFs, and a missing selection throws into the catch, which shows the
        /// generic open-error alert.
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
                }
                else if (string.IsNullOrEmpty(mantenimiento.PDF) && string.IsNullOrEmpty(mantenimiento.link))
                {
                    IsBusy = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                    IsBusy = false;
                }
                else
                {
                    if (!string.IsNullOrEmpty(mantenimiento.link))
                    {
                        await Xamarin.Essentials.Launcher.OpenAsync(new Uri(mantenimiento.link));
                        IsBusy = false;
                    }
                    else if (!string.IsNullOrEmpty(mantenimiento.PDF))
                    {
                        // The PDF helper first resolves the stored reference to a file name. An
                        // empty result aborts with an error, and otherwise the file is downloaded
                        // and opened.
                        PDF ObtenerPDF = new PDF(mantenimiento.PDF);

                        string fitxategia = await ObtenerPDF.obtenerMantenimiento();
                        if (string.IsNullOrEmpty(fitxategia))
                        {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorObtenerPdf, LangFile.Aceptar);
                            IsBusy = false;
                            return;
                        }

                        ObtenerPDF.DowndLoadAndExecutePDF(fitxategia);
                        IsBusy = false;

                    }


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                IsBusy = false;
            }
        }
        /// <summary>
        /// Directory routes open a GestorDocumental page modally with empty machine data and the
        /// path as its root. File routes fetch the EzSmb node through GesDocHelper, then download
        /// and open it under the node's name.
        /// </summary>
        public async void gestionarRuta(itemMantenimiento mantenimiento)
        {
            if (mantenimiento.esDir)
            {
                GestorDocumental gestorEspecialidad = new GestorDocumental(new DatosMaquina(), "", mantenimiento.nombreRuta);
                Application.Current.MainPage.Navigation.PushModalAsync(gestorEspecialidad, false);
            }
            else
            {
                GesDocHelper gesDoc = new GesDocHelper();
                Node nodo = await gesDoc.obternerNodo(mantenimiento.nombreRuta);
                gesDoc.DowndLoadAndExecute(nodo, nodo.Name);
            }
        }
        /// <summary>
        /// Only line-chart modules (types 1 and 4) open the popup. It charts the full history, not
        /// the ten-entry slice used on the tiles, and is sized to two thirds of the page.
        /// </summary>
        private void clickAbrirGrafico(InstalacionModulo parametro)
        {
            if (parametro.tipoGrafico == 1 || parametro.tipoGrafico == 4)
            {
                DataGraficoPopUp = GetCategoricalDataList(parametro.valoresHistoricos, parametro.fechas);
                NombreInstalacion = parametro.nombre;
                if (parametro.tipoGrafico == 4)
                {
                    DataGraficoMediaPopUp = GetCategoricalDataList(parametro.valoresHistoricos, parametro.fechas, true);
                }
                TipoGraficoPopUp = parametro.tipoGrafico;
                ContentContainer_graficosWidthRequest = Application.Current.MainPage.Width / 3 * 2;
                ContentContainer_graficosHeightRequest = Application.Current.MainPage.Height / 3 * 2;
                PopUpGraficoIsOpen = true;
            }
        }

        private void cerrarGrafico()
        {
            PopUpGraficoIsOpen = false;
        }

        /// <summary>
        /// Pads single-character numbers with a leading zero: 5 gives "05", 12 stays "12", and -5
        /// stays "-5" because it is already two characters.
        /// </summary>
        private string addZero(int number)
        {
            if (number.ToString().Length == 1)
            {
                return "0" + number.ToString();
            }
            else
            {
                return number.ToString();
            }
        }

        /// <summary>
        /// Keeps the first ultimosN entries, or fewer if either list is shorter, so both outputs
        /// have the same count. For example, three values and two dates are trimmed to two of each.
        /// </summary>
        private string[] ultimosValoresFechas(string valoresHistoricos, string fechas, int ultimosN)
        {
            List<string> valoresR = new List<string>();
            List<string> fechasR = new List<string>();

            string[] valSpeicha = valoresHistoricos.Split(',');
            string[] fecSplit = fechas.Split(',');

            int total = Math.Min(ultimosN, Math.Min(valSpeicha.Length, fecSplit.Length));
            for (int x = 0; x < total; x++)
            {
                valoresR.Add(valSpeicha[x]);
                fechasR.Add(fecSplit[x]);
            }
            return new string[] { String.Join(",", valoresR), String.Join(",", fechasR) };
        }

        /// <summary>
        /// Formats a parseable date as dd/MM/yyyy HH:mm. A null or unparseable string returns an
        /// empty string instead of throwing.
        /// </summary>
        private string formatoUltimaLectura(string fecha)
        {
            try
            {
                DateTime fechaParse = DateTime.Parse(fecha);
                return addZero(fechaParse.Day) + "/" + addZero(fechaParse.Month) + "/" + fechaParse.Year + " " + addZero(fechaParse.Hour) + ":" + addZero(fechaParse.Minute);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Splits whole seconds into hours, minutes and seconds, with hours uncapped. For example,
        /// 3725 gives "01:02:05" and 90000 gives "25:00:00". Callers negate negative deviations
        /// before calling, so the result has no minus signs.
        /// </summary>
        private string formatoHHmmSS(int segundos)
        {
            int totalSec = segundos;
            int hours = totalSec / 3600;
            int minutes = (totalSec - hours * 3600) / 60;
            int seconds = totalSec - (hours * 3600 + minutes * 60);
            return addZero(hours) + ":" + addZero(minutes) + ":" + addZero(seconds);
        }

        private string formatoDHH(int segundos)
        {
            int totalSec = segundos;
            int days = totalSec / 86400;
            int hours = (totalSec - days * 86400) / 3600;
            return days + "d " + addZero(hours) + "h";
        }


        /// <summary>
        /// Sizes the popup to two thirds of the page and stamps each parameter with the server
        /// time, allowing dates from eight hours earlier. primeraVez is reset so the first change
        /// message for a row does not enable saving.
        /// </summary>
        private void clickPolimero()
        {

            ContentContainer_polimerosWidthRequest = Application.Current.MainPage.Width / 3 * 2;
            ContentContainer_polimerosHeightRequest = Application.Current.MainPage.Height / 3 * 2;
            foreach (FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass parametro in ItemsParametros)
            {
                parametro.fecha = DateTime.Parse(instalacionActual.horaServidor);
                parametro.fechaMinimo = DateTime.Parse(instalacionActual.horaServidor).AddHours(-8);
                parametro.primeraVez = true;
            }
            PopUpPolimeroIsOpen = true;
        }

        /// <summary>
        /// Resetting primeraVez on close means the next opening again ignores the first change
        /// message for each row.
        /// </summary>
        private void cerrarPolimero()
        {
            PopUpPolimeroIsOpen = false;
            foreach (FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass parametro in ItemsParametros)
            {
                parametro.primeraVez = true;
            }
        }

        /// <summary>
        /// Receives a row's change message from the page. The first message for a row only clears
        /// primeraVez, and later ones enable saving for the row with the same id.
        /// </summary>
        private void activarGuardar(FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass param)
        {
            foreach (var parametro in ItemsParametros)
            {
                if (parametro.id == param.id && !param.primeraVez)
                {
                    parametro.guardarActivado = true;
                }
                else if (parametro.id == param.id)
                {
                    parametro.primeraVez = false;
                }
            }
        }

        /// <summary>
        /// Saves only the first row whose id matches the argument and whose saving is enabled. The
        /// flag is cleared before the await, so a second tap during the request sends nothing.
        /// </summary>
        private async void insertarParametro(FendaFen.Portable.Models.MaquinaModel.MaquinaModel.HMIParametrosClass param)
        {
            foreach (var parametro in ItemsParametros)
            {
                if (parametro.id == param.id && param.guardarActivado == true)
                {
                    parametro.guardarActivado = false;
                    await maquinasMenuService.insertarHMIParametro(param);
                    return;
                }
            }
        }

        /// <summary>
        /// Applies the same empty-or-"-" fallback as cargarDatos, then opens the observation popup
        /// at one third of the page size.
        /// </summary>
        private void handle_observacion_click()
        {
            string t = instalacionActual.observaciones;
            if (string.IsNullOrEmpty(instalacionActual.observaciones))
            {
                t = LangFile.NoHayObservaciones;
            }

            if (string.IsNullOrEmpty(instalacionActual.observaciones) || instalacionActual.observaciones.Equals("-"))
            {
                t = LangFile.NoHayObservaciones;
            }

            ObservacionText = t;
            ContentContainer_observacionesWidthRequest = Application.Current.MainPage.Width / 3;
            ContentContainer_observacionesHeightRequest = Application.Current.MainPage.Height / 3;
            PopUpObservacionIsOpen = true;
        }

        /// <summary>
        /// Shared close action for the observation popup and the tool-change popup, so it clears
        /// both flags.
        /// </summary>
        private void handle_salir_observacion()
        {
            PopUpObservacionIsOpen = false;
            PopUpCambioHerramientasIsOpen = false;
        }

        /// <summary>
        /// Reuses the observation container size properties, so both popups are sized to a third of
        /// the page.
        /// </summary>
        private void AbrirPopupCambioHerramienta()
        {
            ContentContainer_observacionesWidthRequest = Application.Current.MainPage.Width / 3;
            ContentContainer_observacionesHeightRequest = Application.Current.MainPage.Height / 3;
            PopUpCambioHerramientasIsOpen = true;
        }

        /// <summary>
        /// With an operation, serialised work (numeroSerieHP other than "-") recalculates the
        /// theoretical quality frequencies. Otherwise only a flag is set on the local snapshot, and
        /// the next reload replaces it.
        /// </summary>
        private void cambioDeHerramienta()
        {
            if (string.IsNullOrEmpty(instalacionActual.operacion) || instalacionActual.operacion.Equals("-"))
            {
                return; //No hay operacion no cambiar la herramienta
            }
            if (!instalacionActual.numeroSerieHP.Equals("-"))
            {
                cambioDeHerramientaSeriado();
            }
            else
            {
                instalacionActual.cambioDeHerramienta = true;
            }
        }

        /// <summary>
        /// Asks the quality service to recreate the theoretical frequencies for this machine,
        /// operation and operator with the tool-change flag set. A result of 0 or less shows an
        /// error alert.
        /// </summary>
        private async void cambioDeHerramientaSeriado()
        {

            CrearFrecuenciasTeoricasRequest crearFrecuenciasTeoricasRequest = new CrearFrecuenciasTeoricasRequest
            {
                idMaquina = instalacionActual.id,
                idOperacion = instalacionActual.idOperacion,
                idOperario = GlobalObject.UserData.numOperario,
                cambioDeHerramienta = true,
            };
            if (!(await _calidadService.crearFrecuenciasTeoricas(crearFrecuenciasTeoricasRequest) > 0))
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.errorRecalcularFrecuencias, LangFile.Aceptar);
            }


        }

        #endregion
    }

}
