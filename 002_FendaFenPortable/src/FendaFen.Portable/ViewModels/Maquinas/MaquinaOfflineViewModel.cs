/*
 * Runs the dashboard for one machine. It exposes bindable labels, chart data, popup flags and
 * button blocks, plus commands that forward to the handlers further down. onAppearing subscribes
 * to MessagingCenter messages and loads the machine's HMI parameters and unjustified stops. It
 * then reloads everything once and starts two repeating timers: a 5 s one that reloads the machine
 * and a 30 s one that re-reads the stops. Each reload fetches a server snapshot and axis values,
 * copies the snapshot into maquinaActual and recomputes every label, visibility flag and time
 * chart in CargarDatos. maquinaActual, the two foreground flags and a CancellationTokenSource are
 * shared across calls, and the token retires the timers of an earlier onAppearing.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.MaquinasModel;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SharpCifs.Util.Sharpen;
using Telerik.XamarinForms.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable.ViewModels.Maquinas
{
    public partial class MaquinaOfflineViewModel : BaseModel, MaquinaModel
    {
        /// <summary>
        /// Used only by cambioDeHerramientaSeriado, which asks the quality service to recreate
        /// theoretical frequencies after a tool change on a serialised operation.
        /// </summary>
        private readonly CalidadService _calidadService = new CalidadService();
        /// <summary>
        /// Every command here is expression-bodied, so each read of the property builds a new
        /// Command. Each command only forwards to a handler in this class or to a navegacion
        /// method, and none of them has a CanExecute guard.
        /// </summary>
        public ICommand CGuardar_conteo => new Command(() => { GuardarConteo(); });
        public ICommand CIRMaquinas => new Command(() => { IrAMaquinas(); });
        public ICommand CAbrirPreparacion => new Command(() => { AbrirPreparacion(); });
        /// <summary>
        /// The empty string tells navegarAsignarOF that the assignment is opened directly;
        /// AbrirPreparacion passes "preparacion" instead when preparation is started on a machine
        /// without an OF.
        /// </summary>
        public ICommand CAbrirAsignarOperaciones => new Command(() => { navegacion.navegarAsignarOF(""); });
        /// <summary>
        /// Wraps the current maquinaActual in a fresh MaquinaViewModel on every execution, so the
        /// maintenance page sees the machine as it was at the moment of the tap.
        /// </summary>
        public ICommand CMarcarMantenimiento => new Command(() => { navegacion.navegarMantenimientos(new Maquina.MaquinaViewModel(maquinaActual)); });
        public ICommand CAchatarrarPieza => new Command(() => { AchatarrarPieza(); });
        public ICommand CAbrirFinalizarPararOperacion => new Command(() => { navegacion.navegarTerminarOperacion(); });
        public ICommand CAbrirTerminarPieza => new Command(() => { navegacion.navegarTerminarPieza(); });
        public ICommand CSiguienteOperacion => new Command(() => { SiguienteOperacion(); });
        public ICommand CAbrirRoturaHerramienta => new Command(() => { navegacion.navegarCabezal(); });
        public ICommand CAbrirAltasBajasConsumibles => new Command(() => { navegacion.navegarHerramientas(); });
        public ICommand CAbrirCambioPlaca => new Command(() => { AbrirCambioPlaca(); });
        public ICommand CAbrirPlanificado => new Command(() => { navegacion.navegarPlanificado(); });
        public ICommand CAbrirPerdidas => new Command(() => { navegacion.navegarPerdidas(); });
        public ICommand CAbrirHMI => new Command(() => { AbrirHMI(); });
        public ICommand CAbrirCalidad => new Command(() => { navegacion.navegarCalidad(false, false); });
        public ICommand CAbrirIncidencias => new Command(() => { AbrirIncidencias(); });
        public ICommand CAbrirGestorDocumental => new Command(() => { navegacion.navegarGestorDocumental(); });
        public ICommand CAbrirGestorDocumentalFiltro => new Command(() => { AbrirGestorDocumentalFiltro(); });
        /// <summary>
        /// The four photo commands share foto64 and the two image-block flags; together they view,
        /// replace, delete or capture the operation photo.
        /// </summary>
        public ICommand Chandle_camara_click => new Command(() => { handle_camara_click(); });
        public ICommand Chandle_cerrar_imagen => new Command(() => { handle_cerrar_imagen(); });
        public ICommand CBtn_Reemplazar_Foto => new Command(() => { Btn_Reemplazar_Foto(); });
        public ICommand CBtn_Eliminar_Foto => new Command(() => { Btn_Eliminar_Foto(); });
        public ICommand Chandle_observacion_click => new Command(() => { handle_observacion_click(); });
        public ICommand Chandle_salir_observacion => new Command(() => { handle_salir_observacion(); });
        /// <summary>
        /// Bound to the accept button of the tool-change popup that AbrirPopupCambioHerramienta
        /// opens.
        /// </summary>
        public ICommand Chandle_aceptar_cambio_herramienta => new Command(() => { cambioDeHerramienta(); });
        public ICommand CHamburgetBtnPressed => new Command(() => { HamburgetBtnPressed(); });
        public ICommand CManuales_clicked => new Command(() => { navegacion.navegarManuales(); });
        public ICommand CAlarmas_clicked => new Command(() => { Alarmas_clicked(); });
        public ICommand CMantenimiento_clicked => new Command(() => { Mantenimiento_clicked(); });
        public ICommand CFueraTaller_clicked => new Command(() => { FueraTaller_clicked(); });
        public ICommand CValidador_clicked => new Command(() => { Validador_clicked(); });
        public ICommand CHProcesos_clicked => new Command(() => { HProcesos_clicked(); });
        public ICommand CNotas_clicked => new Command(() => { Notas_clicked(); });
        public ICommand CLecturaEscritura_Clicked => new Command(() => { LecturaEscritura_Clicked(); });
        public ICommand CAjustes_Clicked => new Command(() => { Ajustes_Clicked(); });
        public ICommand CAbrirPDF => new Command(() => { AbrirPDF(); });
        public ICommand CCambioHerramienta => new Command(() => { AbrirPopupCambioHerramienta(); });
        /// <summary>
        /// NombreEmpresa, Operario and Version_app are filled once in the constructor from
        /// GlobalObject.UserData and are not refreshed by the periodic reload.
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
        /// Both captions always receive the same text; the constructor picks it from the user's
        /// database id.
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

        #region Propiedades de La vista

        /// <summary>
        /// Raised around the initial load in onAppearing and around several button actions; the
        /// catch blocks reset it so a failure does not leave the busy overlay on.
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
        /// The six preparation indicator flags and PreparacionGridIsEnabled are meant to be
        /// switched together through PreparacionLoadingState, which keeps the grid disabled while
        /// any indicator spins.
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
        /// Set as a group by MantenimientoLoadingState; the grid is enabled exactly when the
        /// indicator is off.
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
        /// When perdidas_hmi is on, exactly one of the normal and red bonus blocks is visible. The
        /// red one shows while unjustified stops exist and the view is in the foreground. Both are
        /// hidden when perdidas_hmi is off.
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
        /// The initial colour equals the one comprobarObservacion uses when there is no
        /// observation; CargarDatos uses a different dark colour for the same case and a
        /// translucent red when an observation exists.
        /// </summary>
        private Color _bloqueOperacionObservacionesBackgroundColor = Color.FromHex("#1e1f24");

        public Color BloqueOperacionObservacionesBackgroundColor
        {
            get => _bloqueOperacionObservacionesBackgroundColor;
            set
            {
                _bloqueOperacionObservacionesBackgroundColor = value;
                OnPropertyChanged("BloqueOperacionObservacionesBackgroundColor");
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
        /// Holds a flag, not a colour. CargarDatos sets it to false while a quality operation has
        /// saved values that are missing or not all validated. In every other case it sets it to
        /// true.
        /// </summary>
        private bool _bloqueCalidadBackgroundColor;

        public bool BloqueCalidadBackgroundColor
        {
            get => _bloqueCalidadBackgroundColor;
            set
            {
                _bloqueCalidadBackgroundColor = value;
                OnPropertyChanged("BloqueCalidadBackgroundColor");
            }
        }

        /// <summary>
        /// Derived in CargarDatos as the OR of the two image-block flags, so the camera feature
        /// counts as available whenever either block is shown.
        /// </summary>
        private bool funcionalidadCamaraDisponible;

        public bool FuncionalidadCamaraDisponible
        {
            get => funcionalidadCamaraDisponible;
            set
            {
                funcionalidadCamaraDisponible = value;
                OnPropertyChanged("FuncionalidadCamaraDisponible");
            }
        }

        /// <summary>
        /// The camera block and the image block are kept mutually exclusive by CargarDatos,
        /// FotoCamara and Btn_Eliminar_Foto. Both are forced off when camara_hmi is false.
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

        /// <summary>
        /// LabelTestimado and LabelTpredicho receive the estimated and predicted times only when an
        /// OF exists; otherwise establecerLosTiempos puts a placeholder in LabelTestimado.
        /// </summary>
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

        /// <summary>
        /// Filled from hechasCantidad as delivered by the server; it is shown as it arrives and not
        /// computed here.
        /// </summary>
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

        /// <summary>
        /// Takes the colour that the snapshot supplies for the current state, so the state name and
        /// its colour always come from the same refresh.
        /// </summary>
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
        /// CargarDatos points all six state donuts at the same circuloEjecucionData collection;
        /// which one is seen depends on the matching *FrameIsVisible flag.
        /// </summary>
        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartEjeItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartEjeItemsSource
        {
            get => _donutChartEjeItemsSource;
            set
            {
                _donutChartEjeItemsSource = value;
                OnPropertyChanged("DonutChartEjeItemsSource");
            }
        }

        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartParItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartParItemsSource
        {
            get => _donutChartParItemsSource;
            set
            {
                _donutChartParItemsSource = value;
                OnPropertyChanged("DonutChartParItemsSource");
            }
        }

        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartPreItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartPreItemsSource
        {
            get => _donutChartPreItemsSource;
            set
            {
                _donutChartPreItemsSource = value;
                OnPropertyChanged("DonutChartPreItemsSource");
            }
        }

        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartManItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartManItemsSource
        {
            get => _donutChartManItemsSource;
            set
            {
                _donutChartManItemsSource = value;
                OnPropertyChanged("DonutChartManItemsSource");
            }
        }

        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartAlarItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartAlarItemsSource
        {
            get => _donutChartAlarItemsSource;
            set
            {
                _donutChartAlarItemsSource = value;
                OnPropertyChanged("DonutChartAlarItemsSource");
            }
        }

        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartApaItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartApaItemsSource
        {
            get => _donutChartApaItemsSource;
            set
            {
                _donutChartApaItemsSource = value;
                OnPropertyChanged("DonutChartApaItemsSource");
            }
        }

        /// <summary>
        /// The six frame flags mirror the snapshot's per-state chart visibility. SeguroPrep also
        /// forces PreFrameIsVisible on right after a successful switch into preparation, before the
        /// reload arrives.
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
        /// Image for the current machine state, copied straight from the snapshot on each refresh.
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
        /// True when at least one maintenance is overdue by date, by remaining time, or by either,
        /// depending on its idTipoFechaTiempo.
        /// </summary>
        private bool _mantenimientoGridBackgroundRed;

        public bool MantenimientoGridBackgroundRed
        {
            get => _mantenimientoGridBackgroundRed;
            set
            {
                _mantenimientoGridBackgroundRed = value;
                OnPropertyChanged("MantenimientoGridBackgroundRed");
            }
        }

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
        /// This panel flag and the three block flags below share one formula. They need an
        /// operation plus either manual piece counting with HMI assignment, or a semi-automatic
        /// machine.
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
        /// Shown when the snapshot reports a following operation (existeSiguiente &gt; 0) and the
        /// machine is not semi-automatic.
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
        /// Offered only when there is no operation and HMI assignment is enabled, so it never shows
        /// together with the terminate panel of the manual-count path.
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
        /// This flag and the feature flags that follow mirror the snapshot's *_hmi switches on
        /// every refresh.
        /// </summary>
        private bool gestorDocumentalVisible;

        public bool GestorDocumentalVisible
        {
            get => gestorDocumentalVisible;
            set
            {
                gestorDocumentalVisible = value;
                OnPropertyChanged("GestorDocumentalVisible");
            }
        }

        private bool observacionVisible;

        public bool ObservacionVisible
        {
            get => observacionVisible;
            set
            {
                observacionVisible = value;
                OnPropertyChanged("ObservacionVisible");
            }
        }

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

        private bool calidadVisible;

        public bool CalidadVisible
        {
            get => calidadVisible;
            set
            {
                calidadVisible = value;
                OnPropertyChanged("CalidadVisible");
            }
        }

        private bool mantenimientosVisible;

        public bool MantenimientosVisible
        {
            get => mantenimientosVisible;
            set
            {
                mantenimientosVisible = value;
                OnPropertyChanged("MantenimientosVisible");
            }
        }

        private bool herramientaVisible;

        public bool HerramientaVisible
        {
            get => herramientaVisible;
            set
            {
                herramientaVisible = value;
                OnPropertyChanged("HerramientaVisible");
            }
        }

        private bool cabezalVisible;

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
        /// Axis readings are written by DibujarDatosEjesMaquina from every axis marked principal.
        /// If several are principal, the last one in the list wins.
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
        /// Donut data for spindle feed and the two potentiometers, taken from the principal axis
        /// after DibujarDatosEjesMaquina has computed the percentages.
        /// </summary>
        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartCabezalItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartCabezalItemsSource
        {
            get => _donutChartCabezalItemsSource;
            set
            {
                _donutChartCabezalItemsSource = value;
                OnPropertyChanged("DonutChartCabezalItemsSource");
            }
        }

        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartPot1ItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartPot1ItemsSource
        {
            get => _donutChartPot1ItemsSource;
            set
            {
                _donutChartPot1ItemsSource = value;
                OnPropertyChanged("DonutChartPot1ItemsSource");
            }
        }

        private ObservableCollection<MaquinasModel.CategoricalData> _donutChartPot2ItemsSource;

        public ObservableCollection<MaquinasModel.CategoricalData> DonutChartPot2ItemsSource
        {
            get => _donutChartPot2ItemsSource;
            set
            {
                _donutChartPot2ItemsSource = value;
                OnPropertyChanged("DonutChartPot2ItemsSource");
            }
        }

        /// <summary>
        /// Opened by SiguienteOperacion when no serial number, colada or lote is requested. Closed
        /// again by GuardarConteo, which then submits the three counts below.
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
        /// The finished, scrapped and set-aside counts are read once by GuardarConteo and sent with
        /// the operation-finish call.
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

        /// <summary>
        /// Spinner state for AchatarrarPieza. It is cleared only when the service returns 1 or 0.
        /// </summary>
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

        /// <summary>
        /// Rebuilt from foto64 each time handle_camara_click shows the photo popup.
        /// </summary>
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
        /// Recomputed on each refresh: the photo popup is allowed only when idOperacion is
        /// positive.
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
        /// Set to a third of the main page size by both the observation and the tool-change popups,
        /// so both popups share this size.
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

        /// <summary>
        /// Closed together with the tool-change popup by handle_salir_observacion.
        /// </summary>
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

        private bool _PopUpCambioHerramientasIsOpen;

        public bool PopUpCambioHerramientasIsOpen
        {
            get => _PopUpCambioHerramientasIsOpen;
            set
            {
                _PopUpCambioHerramientasIsOpen = value;
                OnPropertyChanged("PopUpCambioHerramientasIsOpen");
            }
        }

        /// <summary>
        /// Opened by the hamburger button and closed by each drawer entry before it navigates.
        /// </summary>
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
        /// True when the machine reports process type 3 and preparation is enabled. It is also set
        /// directly after the preparation start or stop calls succeed.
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
        /// The label fields from here down to LabelnSerie feed labelVisibles, which turns each
        /// non-empty one into a Tiene* flag.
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

        private string labelPiezasTotales;

        public string LabelPiezasTotales
        {
            get => labelPiezasTotales;
            set
            {
                labelPiezasTotales = value;
                OnPropertyChanged("LabelPiezasTotales");
            }
        }

        private string labelContador;

        public string LabelContador
        {
            get => labelContador;
            set
            {
                labelContador = value;
                OnPropertyChanged("LabelContador");
            }
        }

        private string labelManual;

        public string LabelManual
        {
            get => labelManual;
            set
            {
                labelManual = value;
                OnPropertyChanged("LabelManual");
            }
        }

        private string labelMalas;

        public string LabelMalas
        {
            get => labelMalas;
            set
            {
                labelMalas = value;
                OnPropertyChanged("LabelMalas");
            }
        }

        private string labelTiempoCiclo;

        public string LabelTiempoCiclo
        {
            get => labelTiempoCiclo;
            set
            {
                labelTiempoCiclo = value;
                OnPropertyChanged("LabelTiempoCiclo");
            }
        }

        private string labelFinPrevisto;

        public string LabelFinPrevisto
        {
            get => labelFinPrevisto;
            set
            {
                labelFinPrevisto = value;
                OnPropertyChanged("LabelFinPrevisto");
            }
        }

        private string desvioFinPrevisto;

        public string DesvioFinPrevisto
        {
            get => desvioFinPrevisto;
            set
            {
                desvioFinPrevisto = value;
                OnPropertyChanged("DesvioFinPrevisto");
            }
        }

        /// <summary>
        /// Number of unjustified stops in the last list fetched. It is updated by onAppearing and
        /// by the 30 s timer.
        /// </summary>
        private int cantidadBonos;

        public int CantidadBonos
        {
            get => cantidadBonos;
            set
            {
                cantidadBonos = value;
                OnPropertyChanged("CantidadBonos");
            }
        }

        /// <summary>
        /// Counts only the maintenances whose colorVisible is true, not the whole list returned by
        /// the service.
        /// </summary>
        private int cantidadMantenimientos;

        public int CantidadMantenimientos
        {
            get => cantidadMantenimientos;
            set
            {
                cantidadMantenimientos = value;
                OnPropertyChanged("CantidadMantenimientos");
            }
        }

        /// <summary>
        /// Both heights hold counts of true visibility flags, computed at the end of CargarDatos;
        /// see the arrays there for how each row is weighted.
        /// </summary>
        private int alturaBotonesFuncionalidadLinea1;

        public int AlturaBotonesFuncionalidadLinea1
        {
            get => alturaBotonesFuncionalidadLinea1;
            set
            {
                alturaBotonesFuncionalidadLinea1 = value;
                OnPropertyChanged("AlturaBotonesFuncionalidadLinea1");
            }
        }

        private int alturaBotonesFuncionalidadLinea2;

        public int AlturaBotonesFuncionalidadLinea2
        {
            get => alturaBotonesFuncionalidadLinea2;
            set
            {
                alturaBotonesFuncionalidadLinea2 = value;
                OnPropertyChanged("AlturaBotonesFuncionalidadLinea2");
            }
        }

        /// <summary>
        /// The lot percentage is kept as text with a trailing "%", or "-" when there is no OF.
        /// </summary>
        private string porcentajeLote;

        public string PorcentajeLote
        {
            get => porcentajeLote;
            set
            {
                porcentajeLote = value;
                OnPropertyChanged("PorcentajeLote");
            }
        }

        /// <summary>
        /// Two-slice donut for the lot: elapsed percentage and the remainder up to 100.
        /// </summary>
        private ObservableCollection<MaquinasModel.CategoricalData> data;

        public ObservableCollection<MaquinasModel.CategoricalData> Data
        {
            get => data;
            set
            {
                data = value;
                OnPropertyChanged("Data");
            }
        }

        private string actualLote;

        public string ActualLote
        {
            get => actualLote;
            set
            {
                actualLote = value;
                OnPropertyChanged("ActualLote");
            }
        }

        /// <summary>
        /// Elapsed lot seconds kept as a number next to the ActualLote text.
        /// calcularTiempoCicloYFin divides it by the pieces made.
        /// </summary>
        private int actualLoteSegundos;

        public int ActualLoteSegundos
        {
            get => actualLoteSegundos;
            set
            {
                actualLoteSegundos = value;
                OnPropertyChanged("ActualLoteSegundos");
            }
        }

        /// <summary>
        /// Formatted as a sign plus HH:MM:SS. "-" means time still remains against the estimate and
        /// "+" means the estimate is exceeded.
        /// </summary>
        private string desviacion;

        public string Desviacion
        {
            get => desviacion;
            set
            {
                desviacion = value;
                OnPropertyChanged("Desviacion");
            }
        }

        /// <summary>
        /// Same sign convention as Desviacion, applied to the average cycle against the estimated
        /// cycle.
        /// </summary>
        private string desviacionCiclo;

        public string DesviacionCiclo
        {
            get => desviacionCiclo;
            set
            {
                desviacionCiclo = value;
                OnPropertyChanged("DesviacionCiclo");
            }
        }

        private string porcentajePieza;

        public string PorcentajePieza
        {
            get => porcentajePieza;
            set
            {
                porcentajePieza = value;
                OnPropertyChanged("PorcentajePieza");
            }
        }

        private ObservableCollection<MaquinasModel.CategoricalData> dataPieza;

        public ObservableCollection<MaquinasModel.CategoricalData> DataPieza
        {
            get => dataPieza;
            set
            {
                dataPieza = value;
                OnPropertyChanged("DataPieza");
            }
        }

        private string actualPieza;

        public string ActualPieza
        {
            get => actualPieza;
            set
            {
                actualPieza = value;
                OnPropertyChanged("ActualPieza");
            }
        }

        /// <summary>
        /// Seconds since the last finished piece, or the lot seconds when no piece has been made
        /// yet.
        /// </summary>
        private int actualPiezaSegundos;

        public int ActualPiezaSegundos
        {
            get => actualPiezaSegundos;
            set
            {
                actualPiezaSegundos = value;
                OnPropertyChanged("ActualPiezaSegundos");
            }
        }

        private string desviacionPieza;

        public string DesviacionPieza
        {
            get => desviacionPieza;
            set
            {
                desviacionPieza = value;
                OnPropertyChanged("DesviacionPieza");
            }
        }

        /// <summary>
        /// Holds 0 to 100 after clamping, or -1 when the estimate times the remaining pieces is
        /// zero; the -1 case makes the chart all green.
        /// </summary>
        private int porcentajeDesviacionFinPrevisto;

        public int PorcentajeDesviacionFinPrevisto
        {
            get => porcentajeDesviacionFinPrevisto;
            set
            {
                porcentajeDesviacionFinPrevisto = value;
                OnPropertyChanged("PorcentajeDesviacionFinPrevisto");
            }
        }

        /// <summary>
        /// PorcentajeDesviacionGrafico and PorcentajeDesviacionGraficoRojo always add up to 100
        /// once calcularTiempoCicloYFin has run, or are both 0 after establecerLosTiempos.
        /// </summary>
        private int porcentajeDesviacionGrafico;

        public int PorcentajeDesviacionGrafico
        {
            get => porcentajeDesviacionGrafico;
            set
            {
                porcentajeDesviacionGrafico = value;
                OnPropertyChanged("PorcentajeDesviacionGrafico");
            }
        }

        private int porcentajeDesviacionGraficoRojo;

        public int PorcentajeDesviacionGraficoRojo
        {
            get => porcentajeDesviacionGraficoRojo;
            set
            {
                porcentajeDesviacionGraficoRojo = value;
                OnPropertyChanged("PorcentajeDesviacionGraficoRojo");
            }
        }

        /// <summary>
        /// Text form of the red share, for example "11%".
        /// </summary>
        private string porcentajeDesviacionFinPrevistoFormato;

        public string PorcentajeDesviacionFinPrevistoFormato
        {
            get => porcentajeDesviacionFinPrevistoFormato;
            set
            {
                porcentajeDesviacionFinPrevistoFormato = value;
                OnPropertyChanged("PorcentajeDesviacionFinPrevistoFormato");
            }
        }

        /// <summary>
        /// The Tiene* flags are recomputed by labelVisibles on each refresh. TieneOf also decides
        /// whether real time charts or placeholders are drawn.
        /// </summary>
        private bool tieneOf;

        public bool TieneOf
        {
            get => tieneOf;
            set
            {
                tieneOf = value;
                OnPropertyChanged("TieneOf");
            }
        }

        private bool noTieneOf;

        public bool NoTieneOf
        {
            get => noTieneOf;
            set
            {
                noTieneOf = value;
                OnPropertyChanged("NoTieneOf");
            }
        }

        private bool tieneCliente;

        public bool TieneCliente
        {
            get => tieneCliente;
            set
            {
                tieneCliente = value;
                OnPropertyChanged("TieneCliente");
            }
        }

        private bool tienePieza;

        public bool TienePieza
        {
            get => tienePieza;
            set
            {
                tienePieza = value;
                OnPropertyChanged("TienePieza");
            }
        }

        private bool tieneParte;

        public bool TieneParte
        {
            get => tieneParte;
            set
            {
                tieneParte = value;
                OnPropertyChanged("TieneParte");
            }
        }

        private bool tieneOperacion;

        public bool TieneOperacion
        {
            get => tieneOperacion;
            set
            {
                tieneOperacion = value;
                OnPropertyChanged("TieneOperacion");
            }
        }

        private bool tieneColada;

        public bool TieneColada
        {
            get => tieneColada;
            set
            {
                tieneColada = value;
                OnPropertyChanged("TieneColada");
            }
        }

        private bool tieneLote;

        public bool TieneLote
        {
            get => tieneLote;
            set
            {
                tieneLote = value;
                OnPropertyChanged("TieneLote");
            }
        }

        private bool tieneNSerie;

        public bool TieneNSerie
        {
            get => tieneNSerie;
            set
            {
                tieneNSerie = value;
                OnPropertyChanged("TieneNSerie");
            }
        }

        private bool ensennarLoteActual;

        public bool EnsennarLoteActual
        {
            get => ensennarLoteActual;
            set
            {
                ensennarLoteActual = value;
                OnPropertyChanged("EnsennarLoteActual");
            }
        }

        /// <summary>
        /// Index 0 to 7 of the last non-empty field in labelVisibles' order. It keeps its previous
        /// value when every field is empty.
        /// </summary>
        private int posicionObs;

        public int PosicionObs
        {
            get => posicionObs;
            set
            {
                posicionObs = value;
                OnPropertyChanged("PosicionObs");
            }
        }

        /// <summary>
        /// True when the machine has at least one HMI parameter; set in onAppearing from the length
        /// of the fetched array.
        /// </summary>
        private bool polimeroVisible;

        public bool PolimeroVisible
        {
            get => polimeroVisible;
            set
            {
                polimeroVisible = value;
                OnPropertyChanged("PolimeroVisible");
            }
        }

        /// <summary>
        /// The parameter popup is opened by clickPolimero and closed by cerrarPolimero, which both
        /// reset the primeraVez flag of every parameter.
        /// </summary>
        private bool _PopUpPolimeroIsOpen;

        public bool PopUpPolimeroIsOpen
        {
            get => _PopUpPolimeroIsOpen;
            set
            {
                _PopUpPolimeroIsOpen = value;
                OnPropertyChanged("PopUpPolimeroIsOpen");
            }
        }


        private double _contentContainer_polimerosWidthRequest;

        public double ContentContainer_polimerosWidthRequest
        {
            get => _contentContainer_polimerosWidthRequest;
            set
            {
                _contentContainer_polimerosWidthRequest = value;
                OnPropertyChanged("ContentContainer_polimerosWidthRequest");
            }
        }

        private double _contentContainer_polimerosHeightRequest;

        public double ContentContainer_polimerosHeightRequest
        {
            get => _contentContainer_polimerosHeightRequest;
            set
            {
                _contentContainer_polimerosHeightRequest = value;
                OnPropertyChanged("ContentContainer_polimerosHeightRequest");
            }
        }


        /// <summary>
        /// Bound list of HMI parameters, rebuilt from scratch in each onAppearing; activarGuardar
        /// and insertarParametro match entries by id.
        /// </summary>
        private ObservableCollection<HMIParametrosClass> itemsParametros;

        public ObservableCollection<HMIParametrosClass> ItemsParametros
        {
            get => itemsParametros;
            set
            {
                itemsParametros = value;
                OnPropertyChanged("ItemsParametros");
            }
        }

        #endregion

        #region Propiedades globales de la clase

        /// <summary>
        /// Provides the machine snapshot and the axis values that reloadAllDataMaquina fetches in
        /// parallel.
        /// </summary>
        private readonly MaquinasMecanizadoService _maquinasMecanizadoService;
        /// <summary>
        /// Rebuilt from maquinaActual on every refresh and handed to navegacion, so pages opened
        /// later receive the current data.
        /// </summary>
        private DatosMaquina datosMaquina;
        /// <summary>
        /// The one machine object all handlers read. CargarDatos updates it in place from each
        /// snapshot and derives a few fields on it (tiempoEjecucion, porcentaje, hasOperacion).
        /// </summary>
        public MaquinaData maquinaActual;
        /// <summary>
        /// Axis values from the latest CargarDatosEjesMaquina call; DibujarDatosEjesMaquina also
        /// stores computed donut data back into its entries.
        /// </summary>
        private ValoresEjesMaquinaList maquinaActualValores = new ValoresEjesMaquinaList();
        /// <summary>
        /// Latch so that the "OF not assigned" alert is shown once while the machine runs without
        /// an OF, not on every 5 s refresh.
        /// </summary>
        private bool mostrarOFnoAsignada;
        private int idMantenimientoPredefinido;
        /// <summary>
        /// Owns a second foreground flag (getPrimerPlano/setPrimerPlano) that the timers and
        /// several handlers check, separate from the primerPlano field below.
        /// </summary>
        private NavegacionMaquina navegacion;
        private readonly MaquinasMenuService maquinasMenuService;

        /// <summary>
        /// Cached result of the unjustified-stop query; its data count drives CantidadBonos and the
        /// red bonus block.
        /// </summary>
        public listadAsignOperacionesNew listaParadasNoJustificadas = new listadAsignOperacionesNew();
        /// <summary>
        /// Foreground flag local to this view model. It is cleared by onDisappearing, by the
        /// "dispose" message and by navigation handlers, and set again by onAppearing.
        /// </summary>
        public bool primerPlano = true;
        /// <summary>
        /// Latest snapshot from reloadData. CargarDatos applies it only when its id matches the
        /// current machine.
        /// </summary>
        private MaquinaData datosMaquinaHistorico;

        /// <summary>
        /// Server time parsed from each snapshot and used as "now" for the elapsed-time
        /// calculation.
        /// </summary>
        private DateTime horaServidor;

        /// <summary>
        /// Read once in the constructor; the refreshes in CargarDatos do not reassign it.
        /// </summary>
        public bool Justificar_paradas_app = false;
        /// <summary>
        /// When true, the automatic jump to the losses page in the bonus logic is suppressed.
        /// </summary>
        public bool alertaParadasNoJustificadasAbierto;
        /// <summary>
        /// Maintenances fetched on each refresh; used for the overdue warning, the count and the
        /// PDF lookup.
        /// </summary>
        private ObservableCollection<itemMantenimiento> mantenimientos = new ObservableCollection<itemMantenimiento>();
        /// <summary>
        /// The maintenance whose id equals maquinaActual.idMantenimiento, or null; AbrirPDF opens
        /// its document.
        /// </summary>
        private itemMantenimiento mantenimientoSeleccionado;
        /// <summary>
        /// True while the count popup or photo popup is open; ComprobarPerdidas returns early in
        /// that state so it does not navigate away from an open popup.
        /// </summary>
        private bool hayPopUpAbierto = false;
        /// <summary>
        /// Replaced on every onAppearing; cancelling the previous one makes the older timers return
        /// false on their next tick.
        /// </summary>
        private CancellationTokenSource cancellation;
        private int num;
        private bool shouldRun = true;
        /// <summary>
        /// Base64 of the photo held for the current operation. Empty means nothing is cached
        /// locally, and handle_camara_click then fetches from the server or opens the camera.
        /// </summary>
        private string foto64;

        #endregion
        /// <summary>
        /// Builds the services and the navigation helper around the given machine, and caches the
        /// user-derived captions. Nothing is loaded here; onAppearing performs the first load.
        /// </summary>
        public MaquinaOfflineViewModel(MaquinaData maq = null)
        {
            _maquinasMecanizadoService = new MaquinasMecanizadoService();
            DatosMaquina dm = new DatosMaquina(maq);
            navegacion = new NavegacionMaquina(dm, this);
            maquinasMenuService = new MaquinasMenuService();
            maquinaActual = maq;
            primerPlano = true;
            primeraVez = true;
            NombreEmpresa = GlobalObject.UserData.NombreEmpresa;
            Operario = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            Version_app = LangFile.Version + ": " + GlobalObject.UserData.versionApp;
            // A database id of 7 selects the Imputaciones caption for both bonus labels; every
            // other id uses Bonos.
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

        #region Metodos del viewmodel

        /// <summary>
        /// Registers four handlers on this instance. They trigger a reload, tear down on "dispose",
        /// finish a maintenance with a reason, and enable saving of an edited HMI parameter.
        /// </summary>
        public void subscribe2MessagingCenters() {
            MessagingCenter.Subscribe<MaquinaOffline>(this, "cargarDatosMaquinasOffline", (sender) =>
            {
                cargarDatosMaquinaOffline();
            });
            MessagingCenter.Subscribe<MaquinaOffline>(this, "dispose", (sender) =>
            {
                primerPlano = false;
                unsuscribeFromMessaginCenters();
            });
            // The maintenance reason arrives as the message argument and goes to SeguroMant, which
            // asks for confirmation before ending the state.
            MessagingCenter.Subscribe<prueba, string>(this, "finalizarMantenimiento", (sender, args) =>
            {
                // A null reason is turned into an empty string before it reaches the server call.
                var str = args ?? "";
                SeguroMant(str);
            });
            // Raised by the parameter editor when a value changes; activarGuardar decides whether
            // that change enables the save button.
            MessagingCenter.Subscribe<MaquinasOffline, HMIParametrosClass>(this, "activarGuardar", (sender, args) =>
            {
                activarGuardar(args);
            });
        }
        /// <summary>
        /// Removes the same four subscriptions that subscribe2MessagingCenters adds, so the pair
        /// can be called repeatedly.
        /// </summary>
        public void unsuscribeFromMessaginCenters()
        {
            MessagingCenter.Unsubscribe<MaquinaOffline>(this, "cargarDatosMaquinasOffline");
            MessagingCenter.Unsubscribe<prueba, string>(this, "finalizarMantenimiento");
            MessagingCenter.Unsubscribe<MaquinasOffline, HMIParametrosClass>(this, "activarGuardar");
            MessagingCenter.Unsubscribe<MaquinaOffline>(this, "dispose");
        }

        /// <summary>
        /// Message handler for "cargarDatosMaquinasOffline"; it simply reruns the full onAppearing
        /// sequence.
        /// </summary>
        private async void cargarDatosMaquinaOffline()
        {
            try
            {
                // onAppearing is async void and reports its own failures with an alert.
                onAppearing();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Entry point on each appearance and after state changes. It retires old timers,
        /// resubscribes, reloads parameters and stops, performs a full reload, and only then starts
        /// the two polling timers.
        /// </summary>
        public async void onAppearing()
        {
            try
            {
                // Cancelling first ensures that only the timers started by this call keep running;
                // timers from a previous call see the cancelled token and stop.
                cancellation?.Cancel();
                cancellation = new CancellationTokenSource();
                var token = cancellation.Token;
                // Unsubscribing before subscribing ensures a repeated call does not leave a second
                // handler for the same message on this instance.
                unsuscribeFromMessaginCenters();
                subscribe2MessagingCenters();
                // Each parameter is stamped with the current time and operator, linked to its own
                // id, marked not saveable, and flagged primeraVez. With that flag set, the first
                // change notification only clears it instead of enabling save.
                maquinasParametros = await maquinasMenuService.getMaquinasParametrosByMaquina(maquinaActual.id);
                ItemsParametros = new ObservableCollection<HMIParametrosClass>();
                foreach (var param in maquinasParametros)
                {
                    param.fecha = DateTime.Now;
                    param.idOperario = GlobalObject.UserData.Id;
                    if (param.valor.ToString().Replace(',', '.') == null) { param.valor.ToString(); }
                    param.idMaquinas_parametros = param.id;
                    param.guardarActivado = false;
                    param.primeraVez = true;
                    ItemsParametros.Add(param);
                }
                // An empty parameter array hides the parameter button; any entry shows it.
                if (maquinasParametros.Length == 0) { PolimeroVisible = false; } else { PolimeroVisible = true; }
                // The flags that follow reset the screen to a clean foreground state: busy on,
                // both foreground flags set, no popup recorded and both loading spinners off.
                IsBusy = true;
                navegacion.setPrimerPlano(true);
                primerPlano = true;
                hayPopUpAbierto = false;
                PreparacionLoadingState(false);
                MantenimientoLoadingState(false);
                var swParadasSinJustificar = Stopwatch.StartNew();
                var recargarBonos = false;
                // Another page can set this application property to ask for a reload of
                // unjustified stops after a loss has been justified.
                if (Application.Current.Properties.ContainsKey("perdidaJustificada"))
                {
                    recargarBonos = (bool)Application.Current.Properties["perdidaJustificada"];
                }

                // The stop list is fetched on the first appearance or when a justification was
                // signalled; otherwise the cached list (kept fresh by the 30 s timer) is reused.
                // The property is reset to false so the request is handled once.
                if (primeraVez || recargarBonos)
                {
                    primeraVez = false;
                    Application.Current.Properties["perdidaJustificada"] = false;
                    listaParadasNoJustificadas = await maquinasMenuService.Get_paradasNoJustificadas(maquinaActual.id);
                }
                // Reads data.Count of whichever list is current; the list is initialised in the
                // field declaration, so this runs even if no fetch happened yet.
                CantidadBonos = listaParadasNoJustificadas.data.Count;
                swParadasSinJustificar.Stop();
                // The first full reload is awaited so the screen is filled before the polling
                // timers start.
                await reloadAllDataMaquina();
                // Both timers are started on the main thread. A Device.StartTimer callback repeats
                // while it returns true, so each one stops as soon as the token is cancelled or
                // navegacion reports the view is not in the foreground.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Every 5 s the machine snapshot, axis values and all derived labels are
                    // reloaded.
                    Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                    {
                        var viewIsActiveAndVisible = navegacion.getPrimerPlano();
                        if (token.IsCancellationRequested)
                        {
                            return false;
                        }
                        if (!viewIsActiveAndVisible)
                        {
                            return false;
                        }

                        // The reload is started without awaiting, so a slow server response can
                        // overlap with the next tick.
                        reloadAllDataMaquina();
                        return viewIsActiveAndVisible;
                    });
                    // Every 30 s the unjustified-stop list is re-read; the timer also stops if
                    // primeraVez has been set back to true.
                    Device.StartTimer(TimeSpan.FromSeconds(30), () =>
                    {
                        var viewIsActiveAndVisible = navegacion.getPrimerPlano();
                        if (token.IsCancellationRequested)
                        {
                            return false;
                        }
                        if (primeraVez)
                        {
                            return false;
                        }
                        if (!viewIsActiveAndVisible)
                        {
                            return false;
                        }


                        getParadasNoJustificadas();
                        return viewIsActiveAndVisible;
                    });
                });
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // On any failure the busy overlay is cleared and the exception message is shown on
                // the main thread. If the failure happens before the timers are started, no
                // polling runs until the next onAppearing.
                IsBusy = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, ex.Message, LangFile.Aceptar);
                });
            }
        }
        /// <summary>
        /// Refreshes the unjustified-stop list and bonus blocks. The local primerPlano shadows the
        /// field and takes navegacion's foreground flag instead.
        /// </summary>
        public async void getParadasNoJustificadas()
        {
            var primerPlano = navegacion.getPrimerPlano();
            listaParadasNoJustificadas = await maquinasMenuService.Get_paradasNoJustificadas(maquinaActual.id);
            CantidadBonos = listaParadasNoJustificadas.data.Count;
            // Same three-way rule as in CargarDatos: blocks hidden without perdidas_hmi, red block
            // when stops exist and the view is in front, normal block otherwise. The & on two
            // bools gives the same result as &&.
            if (!maquinaActual.perdidas_hmi)
            {
                BloqueBonosIsVisible = false;
                BloqueBonosRojoIsVisible = false;
            }
            else if (listaParadasNoJustificadas.data.Count > 0 & primerPlano)
            {
                BloqueBonosIsVisible = false;
                BloqueBonosRojoIsVisible = true;

                // The losses page is opened automatically only when stop justification is required
                // in the app and no alert about it is marked open.
                if (Justificar_paradas_app && !alertaParadasNoJustificadasAbierto)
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

        /// <summary>
        /// Stops the view from acting as foreground and drops the message subscriptions. The timers
        /// stop separately through navegacion's flag or the next token cancel.
        /// </summary>
        public void onDisappearing()
        {
            IsBusy = false;
            primerPlano = false;
            unsuscribeFromMessaginCenters();
        }

        /// <summary>
        /// One switch for the whole preparation loading look: all six indicator flags follow
        /// encendido and the grid is disabled while they are on.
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
        /// Same idea as PreparacionLoadingState for the maintenance block, with a single indicator.
        /// </summary>
        public void MantenimientoLoadingState(bool encendido)
        {
            MantenimientoActIndIsEnabled = encendido;
            MantenimientoActIndIsRunning = encendido;
            MantenimientoActIndIsVisible = encendido;
            MantenimientoGridIsEnabled = !encendido;
        }

        //Aplicamos el prefijo publica a los metodos que recarguen los datos. 
        public async Task<int> reloadAllDataMaquina()
        {
            // Both fetches run concurrently and must both finish before the menu refresh, so
            // CargarDatos works on a new snapshot and new axis values together. The method always
            // returns 1.
            var asyncTask1 = Task.WhenAll(reloadData(), CargarDatosEjesMaquina());
            var asyncRes1 = await asyncTask1;
            // Runs synchronously after the awaits; its own async work (inside CargarDatos)
            // continues after this method has returned.
            reloadDataMenuMaquina();
            return 1;
        }

        /// <summary>
        /// Shows the "OF not assigned" alert when needed, then starts CargarDatos and checks the
        /// observation colour. Exceptions here are swallowed so that a timer tick never surfaces an
        /// error.
        /// </summary>
        public void reloadDataMenuMaquina()
        {
            try
            {
                var alertaMostrada = false;
                // An OF that is null, empty or "-" counts as missing. The alert appears only if
                // the latch is clear and the state name equals the localised execution state.
                if (string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-"))
                {
                    if (!mostrarOFnoAsignada && maquinaActual.estadoNombre.Equals(LangFile.Ejecucion))
                    {
                        mostrarOFnoAsignada = true;
                        alertaMostrada = true;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage
                                .DisplayAlert(LangFile.OFNoAsignado, LangFile.OFNoAsignadoDesc, LangFile.Aceptar);
                        });
                    }
                }

                if (!alertaMostrada && !maquinaActual.nombrePrograma.Equals(maquinaActual.nombrePrograma))
                {
                    mostrarOFnoAsignada = false;
                }

                // CargarDatos runs synchronously up to its first await, so when
                // comprobarObservacion runs, maquinaActual already holds the new snapshot.
                CargarDatos();
                comprobarObservacion();
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Last observation seen. comprobarObservacion and CargarDatos both compare against it and
        /// update it, so only the first of them to see a change recolours the block.
        /// </summary>
        private string observacionPrevia = "";

        /// <summary>
        /// Recolours the observation block when the observation text changed: translucent red for
        /// real text, dark for empty or "-".
        /// </summary>
        private void comprobarObservacion()
        {
            try
            {
                // A null observation throws here and is swallowed by the catch, which leaves the
                // colour unchanged.
                if (!maquinaActual.observaciones.Equals(observacionPrevia))
                {
                    observacionPrevia = maquinaActual.observaciones;
                    if (!maquinaActual.observaciones.Equals("-") &&
                        !string.IsNullOrEmpty(maquinaActual.observaciones))
                    {
                        BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#80F35049");
                    }
                    else
                    {
                        BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#1e1f24");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        //Hay que llamar en varios momentos del programa a este metodo, ya que hay casos en los que no tenemos permiso para actualizar los datos de la maquina. 
        //Lo hacemos a traves del identificador de la maquina
        //llamada desde el update
        public async Task<int> CargarDatosEjesMaquina()
        {
            // The machine id is sent as a string; the result replaces the previous axis values
            // entirely.
            maquinaActualValores = await _maquinasMecanizadoService.CargarDatosEjesMaquina(maquinaActual.id.ToString());
            return 1;
        }

        public async Task<int> reloadData()
        {
            // A null tiempoEjecucion in the snapshot is replaced with "-" before the snapshot is
            // stored, so later code never sees null there.
            var maq = await _maquinasMecanizadoService.recargarDatosMaquina(maquinaActual.id);
            if (maq.tiempoEjecucion == null)
            {
                maq.tiempoEjecucion = "-";
            }

            // Server time is parsed before the snapshot is stored; CargarDatos adds its 5 s offset
            // on top of this value.
            horaServidor = Conversiones.stringToDate(maq.horaServidor);
            datosMaquinaHistorico = maq;
            return 1;
        }

        public async void ComprobarPerdidas()
        {
            if (hayPopUpAbierto) { return; }
            if (!GlobalObject.estoyEnBonos)
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() => { navegacion.navegarPerdidas(); });
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Applies the stored snapshot to maquinaActual and recomputes every screen value. The
        /// steps are elapsed time, progress, labels, maintenance warning, block visibility,
        /// quality, photo, bonus, axis charts and time charts. Any exception aborts the rest of the
        /// refresh silently until the next tick.
        /// </summary>
        private async void CargarDatos()
        {
            try
            {
                if (datosMaquinaHistorico != null)
                {
                    // A snapshot for a different machine id is ignored, which leaves the screen as
                    // it was.
                    if (datosMaquinaHistorico.id == maquinaActual.id)
                    {
                        // The snapshot is passed to maquinaActual.copy, and everything below reads
                        // maquinaActual. The rebuilt DatosMaquina is handed to navegacion so pages
                        // opened later get this refresh's data.
                        maquinaActual.copy(datosMaquinaHistorico);
                        datosMaquina = new DatosMaquina(maquinaActual);
                        navegacion.setMaquina(datosMaquina);
                        // A photo can be shown only for a real operation, so the flag follows
                        // idOperacion > 0 on every refresh.
                        PopUpFotoHabilitado = maquinaActual.idOperacion > 0;
                        // Draws with the axis values already in memory; the values are fetched
                        // again and redrawn further down.
                        DibujarDatosEjesMaquina();
                        //Fecha del servidor en la que la máquina ha cargado la operación
                        var tempdate = Conversiones.stringToDate(maquinaActual.inicioPrograma);
                        // Example: inicioPrograma 08:00:00 and server time 09:30:10. The 5 s step
                        // gives 09:30:15, the extra second gives 1:30:16, and tiempoEjecucion
                        // becomes "1:30:16". Days fold into hours, so 1 day 2 h shows as "26:…".
                        horaServidor = horaServidor.AddSeconds(5);
                        var timespan = (horaServidor - tempdate).Add(new TimeSpan(0, 0, 1));
                        var str = timespan.ToString(@"hh\:mm\:ss");
                        // Hours are total hours without zero padding; minutes and seconds are
                        // padded to two digits.
                        maquinaActual.tiempoEjecucion = string.Format("{0}:{1}:{2}",
                            timespan.Days * 24 + timespan.Hours, timespan.Minutes.ToString("D2"), timespan.Seconds.ToString("D2"));

                        //Tiempo teorico de ejecucion de la operación
                        var segundosdelatope = 0;
                        // A zero estimated time adds 1 s to the divisor so the progress division
                        // below cannot divide by zero.
                        if (TimeSpan.Parse(maquinaActual.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds == 0)
                        {
                            segundosdelatope = 1;
                        }

                        // Progress is elapsed seconds × 100 ÷ estimated seconds. Example: 00:45:00
                        // elapsed against 01:30:00 estimated gives 2700 × 100 ÷ 5400 = 50. With a
                        // 00:00:00 estimate the divisor is 1, so any elapsed time gives a value
                        // above 100.
                        var avance =
                            TimeSpan.Parse(str, CultureInfo.InvariantCulture).TotalSeconds * 100 /
                            (TimeSpan.Parse(maquinaActual.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds + segundosdelatope);
                        // Progress over 100, or any process type other than 1, is shown as "99".
                        // Otherwise the value is rounded to a whole number.
                        if (avance > 100 || maquinaActual.idProcesos_Tipo != 1)
                        {
                            maquinaActual.porcentaje = "99";
                        }
                        else
                        {
                            maquinaActual.porcentaje = Convert.ToInt32(avance).ToString();
                        }

                        // hasOperacion is derived here and gates most button blocks below.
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
                        // The labels are copied one to one from the snapshot; the numeric ones are
                        // turned into text.
                        LabelnPiezas = maquinaActual.hechasCantidad;
                        EnsennarLoteActual = true;
                        // A lot of exactly one piece hides the current-lot display.
                        if (maquinaActual.cantidad == 1)
                        {
                            EnsennarLoteActual = false;
                        }

                        LabelnSerie = maquinaActual.numeroSerieHP;
                        // Must run after the OF, client, piece, part, operation, colada, lote and
                        // serial labels are filled, because it reads them to set the Tiene* flags
                        // that choose the time charts below.
                        labelVisibles();
                        LabelOperario = maquinaActual.Operario;
                        LabelMantenimiento = maquinaActual.textoMantenimiento;
                        // An empty tool name falls back to the generic tools caption; a null name
                        // is shown as null.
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

                        LabelNombre = maquinaActual.estadoNombre;
                        GridTEstIsVisible = true;
                        GridTPreIsVisible = true;
                        LabelNombreIsVisible = true;
                        // The state label, its colour and the temperature icon are set on every
                        // refresh from the snapshot's current state.
                        LabelNombreTextColor = maquinaActual.colorEstado;
                        if (maquinaActual.excesoTemperatura)
                        {
                            IconoTermometroIsVisible = true;
                        }
                        else
                        {
                            IconoTermometroIsVisible = false;
                        }

                        LabelTiempo = maquinaActual.tiempoEjecucion;
                        // All six state donuts share one data source; the frame flags below decide
                        // which of them is visible.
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
                        // Maintenances are fetched on every refresh. Only those with colorVisible
                        // count toward the badge.
                        mantenimientos =
                            await maquinasMenuService.obtenerMantenimientos(maquinaActual.id.ToString());
                        CantidadMantenimientos = mantenimientos.Count(c => c.colorVisible);
                        bool warn = false;
                        var warn2 = false;
                        foreach (var mant in mantenimientos)
                        {
                            // idTipoFechaTiempo chooses the overdue test: 1 compares the next date
                            // with now, 2 checks for negative remaining time, and 3 flags either.
                            // The loop stops at the first overdue maintenance.
                            switch (mant.idTipoFechaTiempo)
                            {
                                case 1:
                                    if (DateTime.Now > mant.fechaProximo)
                                    {
                                        warn = true;
                                        warn2 = true;
                                    }
                                    break;
                                case 2:
                                    if (mant.tiempoRestante < 0)
                                    {
                                        warn = true;
                                        warn2 = true;
                                    }

                                    break;
                                case 3:
                                    if (DateTime.Now > mant.fechaProximo || mant.tiempoRestante < 0)
                                    {
                                        warn = true;
                                        warn2 = true;
                                    }

                                    break;
                            }

                            if (warn2)
                            {
                                break;
                            }
                        }

                        // The title shows "finish maintenance" while the state is maintenance;
                        // otherwise it reports pending or no pending maintenances depending on
                        // warn. The red background follows warn alone.
                        if (!warn)
                        {
                            MantenimientoGridBackgroundRed = false;
                            if (LabelNombre.Equals(LangFile.Mantenimiento))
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
                            if (LabelNombre.Equals(LangFile.Mantenimiento))
                            {
                                MantenimientoGridTitulo = LangFile.FinalizarMantenimiento;
                            }
                            else
                            {
                                MantenimientoGridTitulo = LangFile.MantenimientosPendientes;
                            }
                        }

                        //Habilitar pdf mantenimiento
                        mantenimientoSeleccionado = mantenimientos.ToList().Find(x => x.id == maquinaActual.idMantenimiento);

                        // The PDF button appears only when the selected maintenance has a PDF or a
                        // link and the machine is currently in the maintenance state.
                        if (mantenimientoSeleccionado != null)
                        {
                            if (!string.IsNullOrEmpty(mantenimientoSeleccionado.PDF)
                                || !string.IsNullOrEmpty(mantenimientoSeleccionado.link))
                            {
                                // Compared with the localised maintenance state name, so it
                                // depends on the server returning the state name in the same
                                // language as the app.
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

                        // Example: with an operation, manual counting and HMI assignment on, the
                        // terminate, stop and scrap blocks all show. Without an operation none of
                        // them shows, even on a semi-automatic machine.
                        PanelTerminarPararAchatarrarIsVisible =
                            (maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual &&
                             maquinaActual.asignarOperaciones_hmi) ||
                            (maquinaActual.semiAutomatica && maquinaActual.hasOperacion);
                        BloqueTerminarPararOperaciones_3lineaIsVisible =
                            (maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual &&
                             maquinaActual.asignarOperaciones_hmi) ||
                            (maquinaActual.semiAutomatica && maquinaActual.hasOperacion);
                        // The terminate-piece block follows the same rule but is hidden for lots
                        // of one piece.
                        BloqueTerminarPieza_3lineaIsVisible =
                            ((maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual &&
                              maquinaActual.asignarOperaciones_hmi) ||
                             (maquinaActual.semiAutomatica && maquinaActual.hasOperacion)) &&
                            !(maquinaActual.cantidad == 1);
                        BloqueAchatarrar_3lineaIsVisible =
                            (maquinaActual.hasOperacion && maquinaActual.conteoPiezasManual &&
                             maquinaActual.asignarOperaciones_hmi) ||
                            (maquinaActual.semiAutomatica && maquinaActual.hasOperacion);
                        // A semi-automatic machine never shows the next-operation button, even
                        // when a following operation exists.
                        BloqueSiguiente_OperacionIsVisible =
                            maquinaActual.existeSiguiente > 0 && !maquinaActual.semiAutomatica;
                        // Assignment is offered only while there is no operation, so it never
                        // shows together with the operation blocks above.
                        BloqueAsignarOperacionesIsVisible = !maquinaActual.hasOperacion &&
                                                            maquinaActual.asignarOperaciones_hmi;
                        FueraTaller_Menu_buttonIsVisible = false;
                        BloquePlanificadoIsVisible = maquinaActual.planificado_hmi;
                        // Without preparation on the HMI both preparation grids are hidden.
                        // Process type 3 shows only the finish-preparation grid and marks
                        // EnPreparacion. Any other type shows the start grid.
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

                        // This observation check guards against null, unlike comprobarObservacion,
                        // and uses a different dark colour for the empty case.
                        if (maquinaActual.observaciones != null &&
                            !maquinaActual.observaciones.Equals(observacionPrevia))
                        {
                            observacionPrevia = maquinaActual.observaciones;
                            if (!maquinaActual.observaciones.Equals("-") &&
                                !string.IsNullOrEmpty(maquinaActual.observaciones))
                            {
                                BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#80F35049");
                            }
                            else
                            {
                                BloqueOperacionObservacionesBackgroundColor = Color.FromHex("#99313139");
                            }
                        }

                        // The quality block is always made visible, while CalidadVisible follows
                        // calidad_hmi.
                        BloqueCalidadIsVisible = true;
                        CalidadVisible = maquinaActual.calidad_hmi;
                        // With a quality operation and expected values: nothing saved or validated
                        // gives false, and saved ≠ validated (5 vs 3) gives false. Equal non-zero
                        // counts (5 vs 5) give true. && binds tighter than ||.
                        if (maquinaActual.operacionCalidad && maquinaActual.numValoresCalidad > 0)
                        {
                            if (maquinaActual.numValoresGuardadosCalidad == 0 &&
                                maquinaActual.numValoresValidadosCalidad == 0 || maquinaActual
                                    .numValoresGuardadosCalidad != maquinaActual.numValoresValidadosCalidad)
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

                        // A photo on the operation shows the image block; otherwise the camera
                        // block invites a capture.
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

                        // The camera switch overrides the previous choice and hides both blocks.
                        if (!maquinaActual.camara_hmi)
                        {
                            BloqueImagenOperacionCamaraIsVisible = false;
                            BloqueImagenOperacionImagenIsVisible = false;
                        }

                        // The non-short-circuit | evaluates both flags and gives the same result
                        // as ||.
                        FuncionalidadCamaraDisponible =
                            BloqueImagenOperacionCamaraIsVisible | BloqueImagenOperacionImagenIsVisible;
                        // Repeats the bonus rule of getParadasNoJustificadas but reads the
                        // primerPlano field instead of navegacion's flag.
                        if (!maquinaActual.perdidas_hmi)
                        {
                            BloqueBonosIsVisible = false;
                            BloqueBonosRojoIsVisible = false;
                        }
                        else if (listaParadasNoJustificadas.data.Count > 0 & primerPlano)
                        {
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
                        }

                        // Feature visibility is mirrored from the snapshot's *_hmi switches on
                        // every refresh.
                        HerramientaVisible = maquinaActual.herramientas_hmi;
                        CabezalVisible = maquinaActual.cabezal_hmi;
                        GestorDocumentalVisible = maquinaActual.gestorDocumental_hmi;
                        ObservacionVisible = maquinaActual.observaciones_hmi;
                        MantenimientosVisible = maquinaActual.mantenimiento_hmi;
                        // The axis values are fetched again here, after the awaited maintenance
                        // fetch, and redrawn so the axis donuts match this refresh.
                        await CargarDatosEjesMaquina();
                        DibujarDatosEjesMaquina();
                        // A null, empty or "-" observation is replaced by the localised "no
                        // observations" text.
                        var observacion = maquinaActual.observaciones;
                        if (string.IsNullOrEmpty(maquinaActual.observaciones))
                        {
                            observacion = LangFile.NoHayObservaciones;
                        }

                        if (string.IsNullOrEmpty(maquinaActual.observaciones) ||
                            maquinaActual.observaciones.Equals("-"))
                        {
                            observacion = LangFile.NoHayObservaciones;
                        }

                        ObservacionText = observacion;
                        // With an OF the order matters: the lot chart sets ActualLote and
                        // ActualLoteSegundos, the piece chart may copy them, and the cycle
                        // calculation uses both. Without an OF placeholders are shown.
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

                        // Each operation block counts twice and each preparation grid once.
                        // Example: only the assign block visible gives a height of 2; terminate
                        // panel plus start grid gives 3.
                        var arrayOperacion = new[]
                        {
                            BloqueAsignarOperacionesIsVisible,
                            BloqueAsignarOperacionesIsVisible,
                            PanelTerminarPararAchatarrarIsVisible,
                            PanelTerminarPararAchatarrarIsVisible,
                            PreparacionGridIsVisible,
                            TerminarPreparacionGridIsVisible
                        };
                        // The row heights are plain counts of true flags; the view decides how to
                        // scale them.
                        AlturaBotonesFuncionalidadLinea1 = arrayOperacion.Count(c => c);
                        var arrayMaquina = new[]
                        {
                            CalidadVisible,
                            BloqueBonosIsVisible,
                            BloqueBonosRojoIsVisible
                        };

                        // Quality plus exactly one bonus block gives 2; a machine without quality
                        // or losses gives 0.
                        AlturaBotonesFuncionalidadLinea2 = arrayMaquina.Count(c => c);
                        // A full collection is forced at the end of every refresh, so this cost is
                        // paid every 5 s.
                        GC.Collect();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Resets all Tiene* flags, then sets one for each non-empty label in a fixed order and
        /// records the last one's index in PosicionObs. NoTieneOf mirrors TieneOf.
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
            // Labels are compared with "" only; a null label throws, and CargarDatos' catch then
            // skips the rest of that refresh.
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

            // NoTieneOf is derived last so the view has a direct negated binding.
            NoTieneOf = !TieneOf;
        }

        /// <summary>
        /// Raw parameter array from the last onAppearing; ItemsParametros holds the same objects
        /// for binding.
        /// </summary>
        private Models.MaquinaModel.MaquinaModel.HMIParametrosClass[] maquinasParametros;

        /// <summary>
        /// The popup takes two thirds of the main page in each dimension. Example: a 1200 × 900
        /// page gives 800 × 600.
        /// </summary>
        private void clickPolimero()
        {
            ContentContainer_polimerosWidthRequest = Application.Current.MainPage.Width / 3 * 2;
            ContentContainer_polimerosHeightRequest = Application.Current.MainPage.Height / 3 * 2;
            // Re-stamping each parameter with the current time and setting primeraVez again means
            // the first change event after opening is ignored for save.
            foreach (var param in ItemsParametros)
            {
                param.fecha = DateTime.Now;
                param.primeraVez = true;
            }

            // The popup is opened after the sizes and flags are set, so it appears with the new
            // values.
            PopUpPolimeroIsOpen = true;
        }

        /// <summary>
        /// Closing also resets primeraVez so the next opening starts from the same
        /// ignored-first-change state.
        /// </summary>
        private void cerrarPolimero()
        {
            PopUpPolimeroIsOpen = false;
            foreach (var param in ItemsParametros) { param.primeraVez = true; }
        }

        public ICommand CommandPolimero => new Command(() => { clickPolimero(); });
        public ICommand CommandCerrarPolimero => new Command(() => { cerrarPolimero(); });

        /// <summary>
        /// Only the entry with the same id is touched. The first change after load or opening
        /// clears primeraVez, and any later change enables saving.
        /// </summary>
        private void activarGuardar(HMIParametrosClass param)
        {
            foreach (var maqParam in ItemsParametros)
            {
                // Uses the primeraVez of the incoming object, which may be the same instance held
                // in ItemsParametros.
                if (maqParam.id == param.id && !param.primeraVez)
                {
                    maqParam.guardarActivado = true;
                }
                else if (maqParam.id == param.id)
                {
                    maqParam.primeraVez = false;
                }
            }
        }

        /// <summary>
        /// The command parameter is the row's HMIParametrosClass, passed straight to
        /// insertarParametro.
        /// </summary>
        public ICommand CommandValidarPolimero =>
            new Command<HMIParametrosClass>((parametro) =>
            {
                insertarParametro(parametro);
            });

        /// <summary>
        /// Saves one parameter when its save button is enabled. The flag is cleared before the
        /// server call so a second tap during the call does not send it again.
        /// </summary>
        private async void insertarParametro(HMIParametrosClass param)
        {
            foreach (var maqParam in ItemsParametros)
            {
                if (maqParam.id == param.id && param.guardarActivado)
                {
                    maqParam.guardarActivado = false;
                    if (param.valor.ToString().Replace(',', '.') == null) { param.valor.ToString(); }
                    // The loop ends after the first matching id, so duplicate ids would only ever
                    // save once.
                    await maquinasMenuService.insertarHMIParametro(param);
                    return;
                }
            }
        }

        /// <summary>
        /// Elapsed lot seconds are |program start − server time| plus time already accumulated on
        /// the operation. Example: 08:00:00 to 09:00:00 plus 600 gives 4200 s; against 8400
        /// estimated this gives 50, then "50%" and a 50/50 donut.
        /// </summary>
        public void cargarGraficosTiemposLote()
        {
            var tiempoReal = (int)Math.Floor(Math.Abs((DateTime.Parse(maquinaActual.inicioPrograma) -
                                                       DateTime.Parse(maquinaActual.horaServidor)).TotalSeconds) +
                                             maquinaActual.tiempoAcumuladoOperacion);
            // The limited flag caps the result at 100, so 9000 s against 8400 s shows 100%.
            var percentage = calcularPorcentaje(tiempoReal, 100, Convert.ToInt32(maquinaActual.tiempoEstimadoSegundos),
                1, true);
            PorcentajeLote = percentage + "%";
            // The remainder slice is 100 minus the percentage so the donut always totals 100.
            Data = GetCategoricalDataLote(Convert.ToInt32(percentage), 100 -
                                                                       Convert.ToInt32(percentage));
            calcularTiempoLote();
        }

        //Lote
        private void calcularTiempoLote()
        {
            // The same elapsed sum as the chart but truncated by the int cast. It is stored as
            // seconds for the cycle maths and as HH:MM:SS text for display.
            var tiempoReal = (int)Math.Abs((DateTime.Parse(maquinaActual.inicioPrograma) -
                                            DateTime.Parse(maquinaActual.horaServidor)).TotalSeconds) +
                             maquinaActual.tiempoAcumuladoOperacion;
            // hanPasadoTiempo builds the text from the same dates and accumulated time.
            var dato = hanPasadoTiempo(DateTime.Parse(maquinaActual.inicioPrograma),
                DateTime.Parse(maquinaActual.horaServidor), maquinaActual.tiempoAcumuladoOperacion);
            ActualLoteSegundos = tiempoReal;
            ActualLote = dato;
            // The deviation is measured against the whole-lot estimate.
            calcularDesviacion(tiempoReal);
        }

        /// <summary>
        /// Works out the time spent on the current piece and its percentage of the per-piece
        /// estimate.
        /// </summary>
        public void cargarGraficosTiemposPieza()
        {
            int tiempoActual;
            int percentage;
            // With no pieces made, the current piece is the whole lot so far, in both text and
            // seconds.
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
                // The gap between server time and the last finished piece is divided by 1000,
                // floored and made positive, then used as seconds. Example: a difference of 125000
                // gives 125 → "00:02:05".
                var longLastDate = DateTime.Parse(maquinaActual.horaFinUltimaPieza).GetTime();
                var longServerDate =  DateTime.Parse(maquinaActual.horaServidor).GetTime();
                var tiempoReal = Math.Floor((double)((longServerDate - longLastDate) / 1000));
                ActualPiezaSegundos = (int)Math.Abs(tiempoReal);
                ActualPieza = formatoHHmmSS((int)Math.Abs(tiempoReal));
            }

            // The text is turned back into whole minutes and then seconds, so seconds are dropped.
            // Example: "00:20:30" gives 20 min and 1200 s.
            if (ActualPieza.Contains("d"))
            {
                tiempoActual = this.tiempoFormatoDiasAMinutos(ActualPieza) * 60;
            }
            else
            {
                tiempoActual = tiempoFormatoHorasAMinutos(ActualPieza) * 60;
            }

            // The per-piece estimate is estimado ÷ cantidad floored. Example: 8400 s over 10
            // pieces gives 840; 420 s spent gives 50%, and 1200 s is capped at 100%.
            percentage =
                (int)this.calcularPorcentaje(tiempoActual,
                    100, (int)Math.Floor((double)maquinaActual.tiempoEstimadoSegundos / (double)maquinaActual.cantidad), 1,
                    true);
            PorcentajePieza = percentage + "%";
            DataPieza = GetCategoricalDataLote(Convert.ToInt32(percentage), 100 -
                                                                            Convert.ToInt32(percentage));
        }

        public void calcularTiempoCicloYFin()
        {
            // Average cycle = lot seconds ÷ pieces made. Example: 3600 s and 4 pieces gives 900,
            // shown as "00:15:00".
            int tiempoCicloActual = 0;
            if (maquinaActual.hechas > 0)
            {
                if (maquinaActual.horaFinUltimaPieza != "-1" || maquinaActual.horaFinUltimaPieza != null)
                {
                    tiempoCicloActual = (int)((ActualLoteSegundos) / maquinaActual.hechas);
                    LabelTiempoCiclo = formatoHHmmSS(tiempoCicloActual);
                }
                else
                {
                    tiempoCicloActual = (int)((ActualLoteSegundos -
                                               ActualPiezaSegundos) / maquinaActual.hechas);
                    LabelTiempoCiclo = formatoHHmmSS(tiempoCicloActual);
                }
            }
            else
            {
                // With nothing made yet, the current piece time stands in as the cycle.
                tiempoCicloActual = ActualPiezaSegundos;
                LabelTiempoCiclo = ActualPieza;
            }

            // The estimated cycle is estimado ÷ cantidad using integer division; a zero quantity
            // keeps the actual cycle, which makes the deviation zero.
            var cicloEstimado = tiempoCicloActual;
            if (maquinaActual.cantidad != 0)
            {
                cicloEstimado = maquinaActual.tiempoEstimadoSegundos / maquinaActual.cantidad;
            }

            // A slower cycle gets "-". Example: 900 actual vs 800 estimated gives "-00:01:40"; 700
            // vs 800 gives "+00:01:40".
            var desviacionTiempoCiclo = tiempoCicloActual - cicloEstimado;
            if (desviacionTiempoCiclo > 0)
            {
                DesviacionCiclo = "-" + formatoHHmmSS(desviacionTiempoCiclo);
            }
            else
            {
                DesviacionCiclo = "+" + formatoHHmmSS(-desviacionTiempoCiclo);
            }

            // Remaining pieces; more pieces made than ordered is treated as one remaining.
            var resta = (int)(maquinaActual.cantidad - maquinaActual.hechas);
            if (resta < 0)
            {
                resta = 1;
            }

            // Expected finish = remaining pieces × current cycle. Example: 6 × 900 = 5400 →
            // "01:30:00".
            var tiempoFinPrevisto = resta * tiempoCicloActual;
            LabelFinPrevisto = formatoHHmmSS(tiempoFinPrevisto);
            int desviacionFinPrevisto = 0;
            if (maquinaActual.tiempoEstimadoSegundos * resta != 0)
            {
                desviacionFinPrevisto =
                    tiempoFinPrevisto / (maquinaActual.tiempoEstimadoSegundos * resta);
            }

            if (desviacionFinPrevisto > 0)
            {
                DesvioFinPrevisto = "-" + formatoHHmmSS(desviacionFinPrevisto);
            }
            else
            {
                DesvioFinPrevisto = "+" + formatoHHmmSS(-desviacionFinPrevisto);
            }

            // Red share = expected finish × 100 ÷ (estimado × remaining), clamped to 0–100.
            // Example: 5400 × 100 ÷ (8000 × 6) = 11, so red 11, green 89 and "11%".
            if (maquinaActual.tiempoEstimadoSegundos * resta != 0)
            {
                PorcentajeDesviacionFinPrevisto =
                    tiempoFinPrevisto * 100 / (maquinaActual.tiempoEstimadoSegundos * resta);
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
                PorcentajeDesviacionFinPrevistoFormato = PorcentajeDesviacionGraficoRojo + "%";
            }
            else
            {
                // -1 marks that no ratio could be computed; the check below turns it into a fully
                // green chart.
                PorcentajeDesviacionFinPrevisto = -1;
            }

            if (PorcentajeDesviacionFinPrevisto == -1)
            {
                PorcentajeDesviacionGrafico = 100;
                PorcentajeDesviacionGraficoRojo = 0;
            }
        }

        private double calcularPorcentaje(int valor, int sobre, int de, int decimales, Boolean limitado)
        {
            // Scales valor by sobre ÷ de through an integer multiply-and-divide by aux and rounds.
            // When limitado is set it caps at sobre, so 550 of a 100 scale ends as 100.
            double retornar = 0;
            // With de = 0 the result is sobre when valor > 0 and limited, or 0 otherwise. The -1
            // of the unlimited case is raised to 0 by the final clamp.
            if (de != 0)
            {
                var aux = 10 ^ decimales;
                double res2 = valor * sobre * aux / de;
                res2 = Math.Round(res2);

                if (res2 > sobre * aux && limitado)
                {
                    res2 = sobre * aux;
                }

                retornar = Math.Round(res2 / aux);
            }
            else if (valor > 0 && limitado)
            {
                retornar = sobre;
            }
            else if (!limitado)
            {
                retornar = -1;
            }

            // Negative results are always clamped to 0, so callers never receive a negative
            // percentage.
            if (retornar < 0)
            {
                retornar = 0;
            }

            return retornar;
        }

        /// <summary>
        /// Whole days in |ahora − fechaOrig| plus tiempo seconds, floored. Example: 90000 s gives
        /// 1.
        /// </summary>
        private double hanPasadoDias(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            var ts = ahora - fechaOrig;

            var realSeconds = Math.Abs(ts.TotalSeconds) + tiempo;
            return Math.Floor(realSeconds / 86400);
        }

        /// <summary>
        /// Formats |fechaOrig − ahora| + tiempo as HH:MM:SS with hours unbounded. Example: 3725.4 s
        /// gives "01:02:05", and 40000 s gives "11:06:40".
        /// </summary>
        private string hanPasadoTiempo(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            var ts = (fechaOrig - ahora);
            var realSeconds = Math.Abs(ts.TotalSeconds) + tiempo;
            var hours = (int)Math.Floor(realSeconds / 3600);
            var restoSeconds = realSeconds - (hours * 3600);
            var minuts = (int)Math.Floor(restoSeconds / 60) % 60;
            var restoMinutes = restoSeconds - (minuts * 60);
            var seconds = (int)Math.Floor(restoMinutes) % 60;
            var tiempoReturn = "";
            if (hours < 10)
            {
                tiempoReturn = tiempoReturn + "0" + hours;
            }
            else
            { tiempoReturn += hours; }

            tiempoReturn += ":";
            if (minuts < 10)
            {
                tiempoReturn = tiempoReturn + "0" + minuts;
            }
            else
            { tiempoReturn += minuts; }

            tiempoReturn += ":";
            if (seconds < 10)
            {
                tiempoReturn = tiempoReturn + "0" + seconds;
            }
            else
            { tiempoReturn += seconds; }

            return tiempoReturn;
        }

        /// <summary>
        /// Estimate minus actual. Time left gets "-" (5400 vs 3600 → "-00:30:00") and overrun gets
        /// "+" (5400 vs 6000 → "+00:10:00").
        /// </summary>
        private void calcularDesviacion(int tiempo)
        {
            var variacion = Convert.ToInt32(maquinaActual.tiempoEstimadoSegundos) - tiempo;
            if (variacion > 0)
            {
                Desviacion = "-" + formatoHHmmSS(variacion);
            }
            else
            {
                Desviacion = "+" + formatoHHmmSS(-variacion);
            }
        }

        /// <summary>
        /// Parses a days text into minutes: days from the first token, hours from the second token
        /// or, when a colon is present, from the third. Example: "2d 03h" gives 2880 + 180 = 3060.
        /// </summary>
        private int tiempoFormatoDiasAMinutos(string tiempo)
        {
            var proc1 = tiempo.Split(' ');
            var dias = Convert.ToInt32(proc1[0].Replace("d", "")) * 24 * 60;
            var horas = 0;
            if (tiempo.Contains(":"))
            {
                horas = Convert.ToInt32(proc1[2].Split(':')[0]) * 60;
            }
            else
            {
                horas = Convert.ToInt32(proc1[1].Replace("h", "")) * 60;
            }

            return dias + horas;
        }

        /// <summary>
        /// Reads only hours and minutes of an HH:MM:SS text. Example: "01:30:15" gives 90.
        /// </summary>
        private int tiempoFormatoHorasAMinutos(string tiempo)
        {
            var proc1 = tiempo.Split(':');
            var horas = Convert.ToInt32(proc1[0]) * 60;
            var minutos = Convert.ToInt32(proc1[1]);
            return horas + minutos;
        }

        /// <summary>
        /// True until the first onAppearing has loaded the stop list. The 30 s timer stops whenever
        /// it is true.
        /// </summary>
        private bool primeraVez = true;

        /// <summary>
        /// Placeholders for a machine without an OF: dashes for times, "+00:00:00" for deviations,
        /// and empty donuts (0 elapsed, 100 remaining).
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

        private string formatoHHmmSS(int segundos)
        {
            // Time is in seconds
            var time = segundos;
            // Splits seconds into hours, minutes and seconds without wrapping hours. Example: 3725
            // → "01:02:05" and 90000 → "25:00:00".
            var hours = time / 3600;
            var minutes = (time - (hours * 3600)) / 60;
            var seconds = time - ((hours * 3600) + (minutes * 60));
            return (addZero(hours) + ":" + addZero(minutes) + ":" + addZero(seconds));
        }

        private string formatoDHH(int segundos)
        {
            // Time is in seconds
            var time = segundos;
            // Days and remaining hours. Example: 90000 s → "1d 01h".
            var days = time / 86400;
            var hours = (time - (days * 86400)) / 3600;
            return (days.ToString() + "d " + addZero(hours) + "h");
        }

        /// <summary>
        /// Pads to two characters only when the decimal text is one character long.
        /// </summary>
        private string addZero(int number)
        {
            if (number.ToString().Length == 1)
            {
                return "0" + number.ToString();
            }
            return number.ToString();
        }

        public void DibujarDatosEjesMaquina()
        {

            // First pass: compute the donut data for each principal axis and write its readings to
            // the labels. Second pass: publish the stored donut data to the bound properties.
            if (maquinaActualValores != null && maquinaActualValores.data != null)
            {
                for (var i = 0; i < maquinaActualValores.data.Count; i++)
                {
                    // Only axes flagged principal feed the screen; the others are skipped.
                    if (maquinaActualValores.data[i].principal)
                    {
                        double rpmRes = 0;
                        // Spindle load is rpm × 100 over (fmax − fmin), and a zero range leaves 0.
                        // Example: 3000 rpm over 0–6000 gives 50, shown as a 50/50 donut.
                        if (maquinaActualValores.data[i].fmax - maquinaActualValores.data[i].fmin != 0)
                        {
                            rpmRes = maquinaActualValores.data[i].rpm * 100 /
                                     (maquinaActualValores.data[i].fmax -
                                      maquinaActualValores.data[i].fmin);
                        }
                        // Anything above 100 is drawn as a full ring (100/0), so the donut never
                        // gets a negative slice.
                        var auxChart = rpmRes > 100
                    ? new ViewModel_ChartEjes(100, 0)
                    : new ViewModel_ChartEjes(Convert.ToInt32(rpmRes),
                        100 - Convert.ToInt32(rpmRes));

                        // The computed data is stored on the axis entry so the second loop can
                        // publish it.
                        maquinaActualValores.data[i].circuloCabezalAvance = auxChart.Data;
                        LabelrpmValue = maquinaActualValores.data[i].rpm.ToString();
                        LabelfeedValue = maquinaActualValores.data[i].posactual.ToString();
                        LabelTemperaturaValue = maquinaActualValores.data[i].temp + "º";
                        LabelPotenciaValue = maquinaActualValores.data[i].consumo + "kw";

                        double res = 0;
                        // Each potentiometer percentage is reading × 100 ÷ its maximum, with a
                        // zero maximum giving 0. Example: 40 of 80 gives 50, and over 100 is drawn
                        // full.
                        if (maquinaActualValores.data[i].potenMax != 0)
                        {
                            res = maquinaActualValores.data[i].potenciometro * 100 /
                                  maquinaActualValores.data[i].potenMax;
                        }

                        var circuloData = new ObservableCollection<MaquinasModel.CategoricalData>();
                        if (res > 100)
                        {
                            // GetCategoricalData adds a fixed third slice, so these donuts differ
                            // in shape from the two-slice lot charts.
                            circuloData = GetCategoricalData(100, 0);
                        }
                        else
                        {
                            circuloData = GetCategoricalData(Convert.ToInt32(res), 100 - Convert.ToInt32(res));
                        }

                        maquinaActualValores.data[i].circuloPoten1 = circuloData;
                        LabelrpmValueP1 = maquinaActualValores.data[i].potenciometro.ToString();

                        double res2 = 0;
                        if (maquinaActualValores.data[i].potenMax2 != 0)
                        {
                            res2 = maquinaActualValores.data[i].potenciometro2 * 100 /
                                   maquinaActualValores.data[i].potenMax2;
                        }

                        var circuloData2 = new ObservableCollection<MaquinasModel.CategoricalData>();
                        if (res2 > 100)
                        {
                            circuloData2 = GetCategoricalData(100, 0);
                        }
                        else
                        {
                            circuloData2 = GetCategoricalData(Convert.ToInt32(res2), 100 -
                                                                                     Convert.ToInt32(res2));
                        }

                        maquinaActualValores.data[i].circuloPoten2 = circuloData2;
                        LabelrpmValueP2 = maquinaActualValores.data[i].potenciometro2.ToString();
                    }
                }
            }

            // Publishes from the same principal axes; with several principal axes the last one
            // ends up bound.
            if (maquinaActualValores != null && maquinaActualValores.data != null)
            {
                for (var i = 0; i < maquinaActualValores.data.Count; i++)
                {
                    if (maquinaActualValores.data[i].principal)
                    {
                        DonutChartCabezalItemsSource = maquinaActualValores.data[i].circuloCabezalAvance;
                        DonutChartPot1ItemsSource = maquinaActualValores.data[i].circuloPoten1;
                        DonutChartPot2ItemsSource = maquinaActualValores.data[i].circuloPoten2;
                    }
                }
            }
        }

        #endregion

        #region Métodos de los botones

        //FUNCIONALIDADES

        private async void GuardarConteo()
        {
            // The popup is closed and released first, so the loss check can act again once this
            // finishes.
            Popup_conteoOpen = false;
            hayPopUpAbierto = false;
            IsBusy = true;
            // Counts and operation details are captured before any await, so a 5 s refresh that
            // replaces maquinaActual's fields mid-call does not change what is sent.
            int ntP = Ntry_PiezasTerminadas;
            int ntA = Ntry_PiezasAchatarradas;
            int ntAp = Ntry_PiezasApartadas;
            var idOperacionActual = maquinaActual.idOperacion;
            var idOperacionSiguiente = maquinaActual.existeSiguiente;
            String colada = maquinaActual.coladaHP;
            String lote = maquinaActual.loteHP;
            String numeroSerie = maquinaActual.numeroSerieHP;
            DatosMaquina datos = new DatosMaquina(maquinaActual);
            // The next operation is assigned only when the finish call reports success; otherwise
            // the machine keeps its current operation.
            var sol = await maquinasMenuService.FinalizarOperacion_Ejecutar(ntP, ntA, ntAp, datos);
            // The colada, lote and serial of the finished operation are passed to the next
            // assignment.
            if (sol) { await maquinasMenuService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, datos); }
            IsBusy = false;
        }

        /// <summary>
        /// Confirms, then starts preparation (poner = true) or ends it. The start runs here; the
        /// end is delegated to stopEstadoPreparacion.
        /// </summary>
        public async void SeguroPrep(bool poner)
        {
            if (poner)
            {
                if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroPonerPrep,
                    LangFile.Aceptar, LangFile.Cancelar))
                {
                    PreparacionLoadingState(true);
                    // A fixed 1950 date is sent as the lower date argument, both here and in the
                    // other state calls.
                    var datemin = new DateTime(1950, 1, 1, 00, 00, 00);
                    var datenow = DateTime.Now;
                    // The start is sent with state "3" and the localised preparation name, with
                    // the current operation and program.
                    var res = await maquinasMenuService.asignarEstado(maquinaActual.id, "3", LangFile.Preparacion,
                        datemin, datenow, maquinaActual.idOperacion.ToString(), "-1", "-1",
                        maquinaActual.nombrePrograma, maquinaActual.puestoOffline, "0", datenow, 4, false);
                    // Only a result of 1 counts as success. It shows the preparation frame and
                    // reruns onAppearing; any other result shows an error and clears the loading
                    // look.
                    if (res == 1)
                    {
                        EjeFrameIsVisible = maquinaActual.ejecucionChartVisible;
                        ParFrameIsVisible = maquinaActual.paradaChartVisible;
                        ManFrameIsVisible = maquinaActual.mantenimientoChartVisible;
                        AlarFrameIsVisible = maquinaActual.alarmaChartVisible;
                        ApaFrameIsVisible = maquinaActual.apagadoChartVisible;
                        PreFrameIsVisible = true;

                        EnPreparacion = true;
                        PreparacionLoadingState(false);
                        // Rerunning onAppearing cancels the old timers and reloads, so the new
                        // state shows without waiting for the next tick.
                        onAppearing();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage.DisplayAlert(LangFile.Error,
                                LangFile.ErrorPreparacionIni,
                                LangFile.Aceptar);
                        });

                        PreparacionLoadingState(false);
                    }
                }
            }
            else
            {
                // Ending preparation asks a separate confirmation before the stop call.
                if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarPrep,
                    LangFile.Aceptar, LangFile.Cancelar))
                {
                    PreparacionLoadingState(true);
                    stopEstadoPreparacion(false);
                }
            }
        }

        /// <summary>
        /// Sends a stop state carrying the current operation, process and program. The puesto value
        /// is "1" for an offline station and "-1" otherwise.
        /// </summary>
        private async void stopEstadoPreparacion(bool offline)
        {
            var datemin = new DateTime(1950, 1, 1, 00, 00, 00);
            var datenow = DateTime.Now;
            var puestoOffline = "-1";
            if (maquinaActual.puestoOffline)
            {
                puestoOffline = "1";
            }

            // The local puestoOffline text goes in the second argument, while the boolean flag is
            // also passed separately.
            var res = await maquinasMenuService.asignarEstado(maquinaActual.id, puestoOffline, LangFile.Parada,
                datemin, datenow, maquinaActual.idOperacion.ToString(), "-1", maquinaActual.idProceso.ToString(),
                maquinaActual.nombrePrograma, maquinaActual.puestoOffline, idMantenimientoPredefinido.ToString(),
                DateTime.Now, 4, false);
            // On success the frames revert to the snapshot's values and the screen reloads; on
            // failure the loading look is cleared and an error is shown.
            if (res == 1)
            {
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
            else
            {
                PreparacionLoadingState(false);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error,
                        LangFile.ErrorPreparacionFin, LangFile.Aceptar);
                });
            }
        }

        /// <summary>
        /// Confirms ending a maintenance with the reason from the message, then closes the top
        /// modal page.
        /// </summary>
        public async void SeguroMant(string motivoMantenimiento)
        {
            if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarMant,
                LangFile.Aceptar, LangFile.Cancelar))
            {
                MantenimientoLoadingState(false);
                // estadoStop is async void, so the modal is popped without waiting for the server
                // result.
                estadoStop("0", motivoMantenimiento);
                Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }

        private async void estadoStop(String offline, string motivoMantenimiento = "")
        {
            var datemin = new DateTime(1950, 1, 1, 00, 00, 00);
            var datenow = DateTime.Now;
            //FORZAR ESTADO PARADA DEBE SER PUESTO OFFLINE -1 PORQUE NO LE CORRESPONDE ESTAR EN OFFLINE
            var res = await maquinasMenuService.terminarEstado(maquinaActual.id, "-1", LangFile.Parada,
                datemin, datenow, maquinaActual.idOperacion.ToString(), "-1", maquinaActual.idProceso.ToString(),
                maquinaActual.nombrePrograma, maquinaActual.puestoOffline, idMantenimientoPredefinido.ToString(),
                DateTime.Now, 4, maquinaActual.idOperacionManual, motivoMantenimiento);
            // Only a result of 1 refreshes the frames and reloads; any other result is ignored
            // silently.
            if (res == 1)
            {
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
        /// Opens the maintenance assignment page unless the machine is already in process type 4.
        /// </summary>
        private async void MarcarMantenimiento()
        {
            IsBusy = true;
            if (maquinaActual.idProcesos_Tipo != 4)
            {
                // The foreground check uses navegacion's flag while clearing the local field; a
                // view not in front returns at once.
                var estabaEnPrimerPlano = navegacion.getPrimerPlano();
                primerPlano = false;
                if (!estabaEnPrimerPlano)
                {
                    return;
                }
                MantenimientoLoadingState(true);
                var mantAs = new MantenimientosAsignar(maquinaActual.nombre, maquinaActual.id,
                    maquinaActual.puestoOffline);
                // The assignment page gets the machine name, id and offline flag and is shown
                // without a navigation bar.
                NavigationPage.SetHasNavigationBar(mantAs, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(mantAs);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Leaves the machine view and returns to the list.
        /// </summary>
        private void IrAMaquinas()
        {
            // Clearing navegacion's foreground flag makes both polling timers stop on their next
            // tick.
            navegacion.setPrimerPlano(false);

            // On iOS, "volviendoAtras" is sent before the modal is popped.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send<MaquinaOfflineViewModel>(this, "volviendoAtras");
            }

            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// With no OF and process type 3, preparation is ended. With no OF otherwise, the OF
        /// assignment page opens in preparation mode. With an OF, type 3 ends preparation and any
        /// other type starts it.
        /// </summary>
        private void AbrirPreparacion()
        {
            // A missing OF is again null, empty or "-", the same test as the alert in
            // reloadDataMenuMaquina.
            if (string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-"))
            {
                if (maquinaActual.idProcesos_Tipo == 3)
                {
                    SeguroPrep(false);
                    return;
                }
            }

            // The loading look is switched on before navigating, and the next onAppearing turns it
            // off again.
            if (string.IsNullOrEmpty(maquinaActual._OF) || maquinaActual._OF.Equals("-"))
            {
                PreparacionLoadingState(true);
                navegacion.navegarAsignarOF("preparacion");
            }
            else
            {
                if (maquinaActual.idProcesos_Tipo != 3)
                {
                    SeguroPrep(true);
                }
                else if (maquinaActual.idProcesos_Tipo == 3)
                {
                    SeguroPrep(false);
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.NoPreparacion,
                        LangFile.Aceptar);
                }
            }
        }

        /// <summary>
        /// Confirms, then reports one scrapped piece for the current historic operation, machine,
        /// operation and process. The cached photo is discarded first because it belongs to the
        /// piece being scrapped.
        /// </summary>
        public async void AchatarrarPieza()
        {
            foto64 = "";
            if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroAchatarrar,
                LangFile.Aceptar, LangFile.Cancelar))
            {
                AchatarrarActIndIsEnabled = true;
                AchatarrarActIndIsRunning = true;
                var res = await maquinasMenuService.achatarrarPieza(maquinaActual.idHistoricoOperaciones,
                    maquinaActual.puestoOffline, maquinaActual.id, maquinaActual.idOperacion, maquinaActual.idProceso,
                    true);
                // The spinner is cleared for results 1 and 0; other results leave it running.
                if (res == 1 || res == 0)
                {
                    AchatarrarActIndIsEnabled = false;
                    AchatarrarActIndIsRunning = false;
                }
            }
        }

        /// <summary>
        /// Moves to the next operation. When none of serial number, colada or lote is requested,
        /// the count popup collects the numbers and GuardarConteo finishes. Otherwise one finished
        /// piece is reported directly and the next operation is assigned.
        /// </summary>
        private async void SiguienteOperacion()
        {
            foto64 = "";
            IsBusy = true;
            var idOperacionActual = maquinaActual.idOperacion;
            var idOperacionSiguiente = maquinaActual.existeSiguiente;
            String colada = maquinaActual.coladaHP;
            String lote = maquinaActual.loteHP;
            String numeroSerie = maquinaActual.numeroSerieHP;
            // Both halves of the condition test the same three flags, so the popup opens exactly
            // when none of the three is requested.
            if ((maquinaActual.solicitar_N_Serie == false && maquinaActual.solicitar_Colada == false &&
                 maquinaActual.solicitar_Lote == false) ||
                (maquinaActual.solicitar_N_Serie == false && maquinaActual.solicitar_Colada == false &&
                 maquinaActual.solicitar_Lote == false))
            {
                Popup_conteoOpen = true;
                hayPopUpAbierto = true;
            }
            else
            {
                // The direct path reports 1 finished, 0 scrapped and 0 set aside, then assigns the
                // next operation only on success.
                DatosMaquina datos = new DatosMaquina(maquinaActual);
                var sol = await maquinasMenuService.FinalizarOperacion_Ejecutar(1, 0, 0, datos);
                if (sol) { await maquinasMenuService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, datos); }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Same foreground guard as the other page openers; this page is the only one shown with a
        /// navigation bar.
        /// </summary>
        private async void AbrirCambioPlaca()
        {
            var estabaEnPrimerPlano = navegacion.getPrimerPlano();
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            var cambioplaca = new Cambioplaca(maquinaActual);
            NavigationPage.SetHasNavigationBar(cambioplaca, true);
            await Application.Current.MainPage.Navigation.PushModalAsync(cambioplaca);
        }

        /// <summary>
        /// Chooses the HMI page by tipo_maquina: normal, extrusion, printing, injection or
        /// induction-oven machines each get their own page.
        /// </summary>
        private async void AbrirHMI()
        {
            var estabaEnPrimerPlano = navegacion.getPrimerPlano();
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            // Each type is tested separately; a type that matches none of the five opens nothing.
            if (maquinaActual.tipo_maquina == (int)MaquinasModel.MachineType.NormalMachine)
            {
                var examplepage = new HMI(maquinaActual);
                NavigationPage.SetHasNavigationBar(examplepage, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(examplepage);
            }

            if (maquinaActual.tipo_maquina == (int)MaquinasModel.MachineType.ExtrusionMachines)
            {
                var examplepage = new HMIExtrusoras(maquinaActual);
                NavigationPage.SetHasNavigationBar(examplepage, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(examplepage);
            }

            if (maquinaActual.tipo_maquina == (int)MaquinasModel.MachineType.PrintingMachines)
            {
                var examplepage = new HMIImpresoras(maquinaActual);
                NavigationPage.SetHasNavigationBar(examplepage, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(examplepage);
            }

            if (maquinaActual.tipo_maquina == (int)MaquinasModel.MachineType.InjectionMachines)
            {
                var examplepage = new HMIInyectoras(maquinaActual);
                NavigationPage.SetHasNavigationBar(examplepage, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(examplepage);
            }

            if (maquinaActual.tipo_maquina == (int)MaquinasModel.MachineType.InductionOvens)
            {
                var examplepage = new HMIHornos(maquinaActual);
                NavigationPage.SetHasNavigationBar(examplepage, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(examplepage);
            }
        }

        /// <summary>
        /// Opens the incidents page for the current machine behind the same foreground guard.
        /// </summary>
        private async void AbrirIncidencias()
        {
            var estabaEnPrimerPlano = navegacion.getPrimerPlano();
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            var incidencias = new Incidencias(maquinaActual);
            NavigationPage.SetHasNavigationBar(incidencias, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(incidencias);
        }

        /// <summary>
        /// Opens the document filter for this machine with an empty filter text.
        /// </summary>
        private async void AbrirGestorDocumentalFiltro()
        {
            var estabaEnPrimerPlano = navegacion.getPrimerPlano();
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            var gestorDoc = new GestorDocumentalFiltro(maquinaActual, "");
            NavigationPage.SetHasNavigationBar(gestorDoc, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(gestorDoc);
        }

        /// <summary>
        /// Opens the selected maintenance's document: a route through gestionarRuta, a link through
        /// the system launcher, or a downloaded PDF. A missing selection or any other exception
        /// ends in the generic open error.
        /// </summary>
        public async void AbrirPDF()
        {
            IsBusy = true;
            try
            {
                var maquinaObjetoLectura = mantenimientoSeleccionado;
                // Routes are handled first, so a route entry never reaches the PDF or link checks.
                if (maquinaObjetoLectura.esRuta)
                {
                    gestionarRuta(maquinaObjetoLectura);

                    IsBusy = false;
                    return;
                }

                // With neither PDF nor link there is nothing to open, and an error is shown.
                if (string.IsNullOrEmpty(maquinaObjetoLectura.PDF) &&
                    string.IsNullOrEmpty(maquinaObjetoLectura.link))
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir,
                        LangFile.Aceptar);
                    IsBusy = false;
                    return;
                }

                // A link takes priority over a PDF when both are present.
                if (!string.IsNullOrEmpty(maquinaObjetoLectura.link))
                {
                    await Launcher.OpenAsync(new Uri(maquinaObjetoLectura.link));
                    IsBusy = false;
                    return;
                }

                if (string.IsNullOrEmpty(maquinaObjetoLectura.PDF))
                {
                    IsBusy = false;
                    return;
                }

                // The PDF helper fetches the document; an empty result means the fetch failed and
                // an error is shown.
                var PDF = new PDF(maquinaObjetoLectura.PDF);
                var pdf = await PDF.obtenerMantenimiento();
                if (string.IsNullOrEmpty(pdf))
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorObtenerPdf,
                        LangFile.Aceptar);
                    IsBusy = false;
                    return;
                }

                // Not awaited; the busy flag is cleared as soon as the download has been started.
                PDF.DowndLoadAndExecutePDF(pdf);
                IsBusy = false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                IsBusy = false;
            }
        }

        /// <summary>
        /// A directory opens the document manager rooted at that path; a file is looked up by route
        /// and then downloaded and opened under its own name.
        /// </summary>
        public async void gestionarRuta(itemMantenimiento mantenimiento)
        {
            if (mantenimiento.esDir)
            {
                var gestorDocumental = new GestorDocumental(new DatosMaquina(), "",
                    mantenimiento.nombreRuta);
                Application.Current.MainPage.Navigation.PushModalAsync(gestorDocumental, false);
                return;
            }

            var gesDoc = new GesDocHelper();
            var file = await gesDoc.obternerNodo(mantenimiento.nombreRuta);
            gesDoc.DowndLoadAndExecute(file, file.Name);
        }

        private ImageSource ImagenPopUp;

        /// <summary>
        /// Shows the photo held in foto64, fetches the server photo when one exists but nothing is
        /// cached, or opens the camera when there is neither.
        /// </summary>
        public async void handle_camara_click()
        {
            if (!string.IsNullOrEmpty(foto64))
            {
                //Hay foto nueva cargada en el dispositivo. La mostramos en grande
                byte[] data = Convert.FromBase64String(foto64);
                // The stream factory builds a new MemoryStream on each call, so the image can be
                // read again after the first stream is consumed.
                Imagen_De_PopUpSource = ImageSource.FromStream(() => { return new MemoryStream(data); });
                PopUpFotoIsOpen = true;
                hayPopUpAbierto = true;
            }
            else if (maquinaActual.hayFotoOperacion && string.IsNullOrEmpty(foto64))
            {
                //Hay foto nueva cargada en el servidor. La mostramos en grande.
                foto64 = await maquinasMenuService.solicitarImagenOperacion(maquinaActual.idHistoricoOperaciones);
                // The fetched base64 is cached in foto64, so later taps show it without another
                // request.
                byte[] data = Convert.FromBase64String(foto64);
                Imagen_De_PopUpSource = ImageSource.FromStream(() => { return new MemoryStream(data); });
                PopUpFotoIsOpen = true;
                hayPopUpAbierto = true;
            }
            else
            {
                //No hay foto disponible, lamamos a la cámara
                FotoCamara();
            }
        }

        public async void handle_cerrar_imagen()
        {
            PopUpFotoIsOpen = false;
        }

        /// <summary>
        /// Closing the popup first lets FotoCamara replace the current photo with a new capture.
        /// </summary>
        public async void Btn_Reemplazar_Foto()
        {
            PopUpFotoIsOpen = false;
            hayPopUpAbierto = false;
            FotoCamara();
        }

        /// <summary>
        /// Local state is cleared and the camera block shown before the server delete; the service
        /// result is not checked.
        /// </summary>
        public async void Btn_Eliminar_Foto()
        {
            myMediaFile = null;
            foto64 = "";
            PopUpFotoIsOpen = false;
            hayPopUpAbierto = false;
            BloqueImagenOperacionCamaraIsVisible = true;
            BloqueImagenOperacionImagenIsVisible = false;
            var res = await maquinasMenuService.eliminarImagenOperacion(maquinaActual.idHistoricoOperaciones);
        }


        private MediaFile myMediaFile;

        /// <summary>
        /// Captures a photo, caches it as base64, switches to the image block, marks the operation
        /// as having a photo and uploads the file. A negative upload status shows a save error.
        /// </summary>
        private async void FotoCamara()
        {
            try
            {
                // The media plugin is initialised before its availability checks are read.
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.mensaje,
                        "El dispositivo no soporta esta función ", "Ok");
                    return;
                }

                // The plugin stores the capture with a fixed directory and name.
                var file = await CrossMedia.Current.TakePhotoAsync(new
                    StoreCameraMediaOptions
                    {
                        Directory = "Sample",
                        Name = "myImage.jpg"
                    });
                myMediaFile = file;

                // A cancelled capture returns null, and the method then leaves the previous photo
                // state untouched.
                if (myMediaFile == null)
                    return;

                var stream = myMediaFile.GetStream();
                byte[] bytes = new byte[stream.Length];
                await stream.ReadAsync(bytes, 0, (int)stream.Length);
                // Reads the stream into a buffer sized to its length and encodes the buffer as
                // base64 for later display.
                foto64 = Convert.ToBase64String(bytes);
                BloqueImagenOperacionCamaraIsVisible = false;
                BloqueImagenOperacionImagenIsVisible = true;
                maquinaActual.hayFotoOperacion = true;
                // The photo is shown locally before the upload result is known; a failed upload
                // only shows an alert.
                var uploadStatus =
                    await maquinasMenuService.uploadImage(myMediaFile, maquinaActual.idHistoricoOperaciones);
                if (uploadStatus < 0)
                {
                    await Application.Current.MainPage.DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the observation popup at one third of the page size with the current text.
        /// </summary>
        public void handle_observacion_click()
        {
            string observacion = maquinaActual.observaciones;
            if (string.IsNullOrEmpty(maquinaActual.observaciones))
            {
                observacion = LangFile.NoHayObservaciones;
            }

            // A null, empty or "-" observation is replaced by the localised "no observations"
            // text.
            if (string.IsNullOrEmpty(maquinaActual.observaciones) || maquinaActual.observaciones.Equals("-"))
            {
                observacion = LangFile.NoHayObservaciones;
            }

            ObservacionText = observacion;
            ContentContainer_observacionesWidthRequest = Application.Current.MainPage.Width / 3;
            ContentContainer_observacionesHeightRequest = Application.Current.MainPage.Height / 3;

            PopUpObservacionIsOpen = true;
        }

        /// <summary>
        /// Closes both popups that share the observation sizing, so one exit command serves both.
        /// </summary>
        public void handle_salir_observacion()
        {
            PopUpObservacionIsOpen = false;
            PopUpCambioHerramientasIsOpen = false;
        }

        /// <summary>
        /// Only opens the drawer; each entry closes it again before it navigates.
        /// </summary>
        private void HamburgetBtnPressed()
        {
            DrawerMenuIsOpen = true;
        }

        /// <summary>
        /// The drawer entries use the local primerPlano flag. A second tap before onAppearing runs
        /// again finds it false and returns, so the same page is not pushed twice.
        /// </summary>
        private async void Alarmas_clicked()
        {
            var estabaEnPrimerPlano = this.primerPlano;
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            DrawerMenuIsOpen = false;
            var salpage = new Alarmas(maquinaActual);
            NavigationPage.SetHasNavigationBar(salpage, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(salpage);
        }

        /// <summary>
        /// Goes through navegacion with a fresh MaquinaViewModel and no foreground check.
        /// </summary>
        private void Mantenimiento_clicked()
        {
            DrawerMenuIsOpen = false;

            var testPage = new Mantenimientos(maquinaActual);
            Maquina.MaquinaViewModel maq = new Maquina.MaquinaViewModel(maquinaActual);
            navegacion.navegarMantenimientos(maq);
        }

        /// <summary>
        /// The out-of-workshop, validator, process history and notes entries each push their page
        /// for the current machine under the same guard.
        /// </summary>
        private async void FueraTaller_clicked()
        {
            var estabaEnPrimerPlano = this.primerPlano;
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            DrawerMenuIsOpen = false;
            var salpage = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(salpage, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(salpage);
        }

        private async void Validador_clicked()
        {
            var estabaEnPrimerPlano = this.primerPlano;
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            DrawerMenuIsOpen = false;
            var salpage = new Validador(maquinaActual);
            NavigationPage.SetHasNavigationBar(salpage, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(salpage);
        }

        private async void HProcesos_clicked()
        {
            var estabaEnPrimerPlano = this.primerPlano;
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            DrawerMenuIsOpen = false;
            var salpage = new HistoricoProcesos(maquinaActual);
            NavigationPage.SetHasNavigationBar(salpage, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(salpage);
        }

        private async void Notas_clicked()
        {
            var estabaEnPrimerPlano = this.primerPlano;
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            DrawerMenuIsOpen = false;
            var salpage = new Notas(maquinaActual);
            NavigationPage.SetHasNavigationBar(salpage, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(salpage);
        }


        private void LecturaEscritura_Clicked()
        {
            var estabaEnPrimerPlano = this.primerPlano;
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                DrawerMenuIsOpen = false;
            }

            var salpage = new ReadWrite();
            NavigationPage.SetHasNavigationBar(salpage, false);
            Application.Current.MainPage.Navigation.PushModalAsync(salpage);
        }

        private async void Ajustes_Clicked()
        {
            var estabaEnPrimerPlano = this.primerPlano;
            primerPlano = false;
            if (!estabaEnPrimerPlano)
            {
                return;
            }

            DrawerMenuIsOpen = false;
            var salpage = new Ajustes();
            NavigationPage.SetHasNavigationBar(salpage, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(salpage);
        }

        /// <summary>
        /// Does nothing without an operation. On a serialised operation (serial not "-") the
        /// frequencies are recreated on the server; otherwise only the local cambioDeHerramienta
        /// flag is set.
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
            }
            else
            {
                maquinaActual.cambioDeHerramienta = true;
            }
        }

        /// <summary>
        /// Sends the machine, operation, operator number and a tool-change marker to the quality
        /// service. Any response of zero or below shows a recalculation error.
        /// </summary>
        private async void cambioDeHerramientaSeriado()
        {
            var request = new CrearFrecuenciasTeoricasRequest
            {
                idMaquina = maquinaActual.id,
                idOperacion = maquinaActual.idOperacion,
                idOperario = GlobalObject.UserData.numOperario,
                cambioDeHerramienta = true
            };
            var response = await _calidadService.crearFrecuenciasTeoricas(request);
            if (response <= 0)
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.errorRecalcularFrecuencias,
                    LangFile.Aceptar);
            }
        }

        //FUNCIONALIDADES

        #endregion

        #region auxiliaresVarios

        private static ObservableCollection<MaquinasModel.CategoricalData> GetCategoricalData(int v1, int v2)
        {
            // Three slices: the value, its remainder to 100 and a fixed 30. Example: 50 gives 50,
            // 50 and 30.
            return new ObservableCollection<MaquinasModel.CategoricalData>
            {
                new MaquinasModel.CategoricalData {Category = "Ejecucion", Value = v1},
                new MaquinasModel.CategoricalData {Category = "Empty", Value = v2},
                new MaquinasModel.CategoricalData {Category = "NoDibujable", Value = 30}
            };
        }

        private static ObservableCollection<MaquinasModel.CategoricalData> GetCategoricalDataLote(int v1, int v2)
        {
            // Two slices for the lot and piece charts; callers pass the value and 100 minus it.
            return new ObservableCollection<MaquinasModel.CategoricalData>
            {
                new MaquinasModel.CategoricalData {Category = "Ejecucion", Value = v1},
                new MaquinasModel.CategoricalData {Category = "Empty", Value = v2}
            };
        }



        #endregion

        #region Popups

        /// <summary>
        /// Reuses the observation container sizes, so both popups appear at one third of the main
        /// page.
        /// </summary>
        private void AbrirPopupCambioHerramienta()
        {
            ContentContainer_observacionesWidthRequest = Application.Current.MainPage.Width / 3;
            ContentContainer_observacionesHeightRequest = Application.Current.MainPage.Height / 3;

            PopUpCambioHerramientasIsOpen = true;
        }

        #endregion
    }
}
