/*
 * Drives the screen for one induction furnace. The view model is built with a machine id and loads
 * that furnace's record through HornosInduccionService. It maps the record onto bindable
 * properties (state, piece data, rates, times, recipe cycles, quality, maintenance, losses and
 * parameters) and exposes commands for the screen's buttons. onAppearing marks the screen as
 * foreground and awaits cargarDatos. It then starts five repeating timers that reload data, times,
 * maintenance, unjustified stops and quality until the screen leaves the foreground or a newer
 * onAppearing call replaces them. hornoActual is the shared record that every calculation and
 * action reads, so cargarDatos must have filled it before any command or timer uses it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.HornosInduccionModel;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.MaquinasModel;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Maquinas
{
    public class HornosInduccionViewModel : BaseModel, MaquinaModel
    {

        #region Variables Servicios

        /// <summary>
        /// Created in the constructor; supplies the furnace record and its recipe cycles to
        /// cargarDatos.
        /// </summary>
        private readonly HornosInduccionService hornosInduccionService;
        /// <summary>
        /// Used for most state-changing calls (finishing and assigning operations, scrapping, state
        /// changes, photos, parameters) and for the maintenance list.
        /// </summary>
        private readonly MaquinasMenuService maquinasMenuService;
        private readonly MaquinasMecanizadoService maquinasMecanizadoService;
        private readonly MaquinasHomeService _maquinasService;
        /// <summary>
        /// The two services below are created at field initialisation, unlike the four above, which
        /// the constructor creates.
        /// </summary>
        private readonly MaquinaService _maquinaService = new MaquinaService();
        private readonly CalidadService _calidadService = new CalidadService();
        #endregion

        #region Variables de control

        /// <summary>
        /// Navigation helper bound to this view model. It also holds the foreground flag that every
        /// timer checks and the calidadPorInputar flag set by comprobarNumValoresCalidad.
        /// </summary>
        private NavegacionMaquina navegacion;

        /// <summary>
        /// The last furnace record loaded by cargarDatos. Every calculation, timer callback and
        /// button action reads it, so it is null until the first load finishes, and any action
        /// fired before that fails on it.
        /// </summary>
        private HornoInduccion hornoActual;

        /// <summary>
        /// The raw parameter array from the last fetch. onAppearing and clickPolimero each replace
        /// it and copy its items into ItemsParametros.
        /// </summary>
        private MaquinaModel.HMIParametrosClass[] maquinasParametros;
        private ObservableCollection<itemMantenimiento> mantenimientos = new ObservableCollection<itemMantenimiento>();

        /// <summary>
        /// Machine id passed to the constructor and sent to every service call that is keyed by
        /// machine.
        /// </summary>
        private int maquinaActual;
        /// <summary>
        /// Sent as the predefined maintenance id by estadoStop and stopEstadoPreparacion.
        /// </summary>
        private int idMantenimientoPredefinido = 0;

        /// <summary>
        /// Last captured camera file, kept so it can be uploaded; Btn_Eliminar_Foto clears it.
        /// </summary>
        private Plugin.Media.Abstractions.MediaFile myMediaFile;
        /// <summary>
        /// Base64 copy of the operation photo. Once filled, handle_camara_click shows it without
        /// asking the server again. siguienteOperacion, AchatarrarPieza and Btn_Eliminar_Foto empty
        /// it so a later operation does not show the old image.
        /// </summary>
        private string foto64;
        ImageSource ImagenPopUp;
        /// <summary>
        /// While true, ComprobarPerdidas returns at once, so the losses page is not pushed over an
        /// open count or photo popup.
        /// </summary>
        private bool hayPopUpAbierto = false;

        /// <summary>
        /// Filled in the constructor from the first sign-in entry for this machine; it stays false
        /// when the machine has none. When true, getParadasNoJustificadas may open the losses page
        /// on its own.
        /// </summary>
        public bool Justificar_paradas_app;
        /// <summary>
        /// Checked by getParadasNoJustificadas before it calls ComprobarPerdidas.
        /// </summary>
        public bool alertaParadasNoJustificadasAbierto = false;

        #endregion

        #region Atributos maquinas

        /// <summary>
        /// The maintenance whose id matches hornoActual.idMantenimiento, chosen by
        /// cargarMantenimientos. AbrirPDF reads it, so it is null until a match is found.
        /// </summary>
        itemMantenimiento mantenimientoSeleccionado;
        /// <summary>
        /// Seconds of the current lot from the last cargar_tiempos result. The quality timer reads
        /// it to work out when the next quality check falls due.
        /// </summary>
        int tiempoLote;
        /// <summary>
        /// Generation counter for the timers. Each onAppearing call increments it and captures the
        /// new value. Timers from an earlier call see a mismatch on their next tick and stop, so
        /// repeated onAppearing calls do not pile up duplicate timers.
        /// </summary>
        int generacionTimers;


        private string observacionPrevia = "";
        /// <summary>
        /// True until cargarDatos first passes its unjustified-stops block. The 30-second and
        /// 1-minute timers stop at once while it is still true.
        /// </summary>
        private bool primeraVez = true;

        /// <summary>
        /// The list of unjustified stops. It is replaced on the first load, after a loss has been
        /// justified, and by the 30-second timer; CantidadBonos is its count.
        /// </summary>
        public listadAsignOperacionesNew listaParadasNoJustificadas = new listadAsignOperacionesNew();
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }


        private bool tieneMantenimiento;
        public bool TieneMantenimiento
        {
            get { return tieneMantenimiento; }
            set
            {
                tieneMantenimiento = value;
                OnPropertyChanged("TieneMantenimiento");
            }
        }

        private string nombreMantenimiento;

        public string NombreMantenimiento
        {
            get { return nombreMantenimiento; }
            set
            {
                nombreMantenimiento = value;
                OnPropertyChanged("NombreMantenimiento");
            }
        }

        private ObservableCollection<CiclosRecetas> listaCiclosRecetas = new ObservableCollection<CiclosRecetas>();
        public ObservableCollection<CiclosRecetas> ListaCiclosRecetas
        {
            get { return listaCiclosRecetas; }
            set
            {
                listaCiclosRecetas = value;
                OnPropertyChanged("ListaCiclosRecetas");
            }

        }

        /// <summary>
        /// False only for a user of type 2 who is not the operator on the furnace record; see
        /// cargarDatos.
        /// </summary>
        private bool _tieneTurnoAbierto;
        public bool TieneTurnoAbierto
        {
            get { return _tieneTurnoAbierto; }
            set
            {
                _tieneTurnoAbierto = value;
                OnPropertyChanged("TieneTurnoAbierto");
            }
        }

        private string operario;
        public string Operario
        {
            get { return operario; }
            set
            {
                operario = value;
                OnPropertyChanged("Operario");
            }
        }

        private string imagenEstado;
        public string ImagenEstado
        {
            get { return imagenEstado; }
            set
            {
                imagenEstado = value;
                OnPropertyChanged("ImagenEstado");
            }
        }
        private string nombreMaquina;
        public string NombreMaquina
        {
            get { return nombreMaquina; }
            set
            {
                nombreMaquina = value;
                OnPropertyChanged("NombreMaquina");
            }
        }

        private string tiempoEstado;
        public string TiempoEstado
        {
            get { return tiempoEstado; }
            set
            {
                tiempoEstado = value;
                OnPropertyChanged("TiempoEstado");
            }
        }

        private string estado;
        public string Estado
        {
            get { return estado; }
            set
            {
                estado = value;
                OnPropertyChanged("Estado");
            }
        }

        private string colorEstado;
        public string ColorEstado
        {
            get { return colorEstado; }
            set
            {
                colorEstado = value;
                OnPropertyChanged("ColorEstado");
            }
        }
        private string receta;
        public string Receta
        {
            get { return receta; }
            set
            {
                receta = value;
                OnPropertyChanged("Receta");
            }
        }
        private double eurosHora;
        public double EurosHora
        {
            get { return eurosHora; }
            set
            {
                eurosHora = value;
                OnPropertyChanged("EurosHora");
            }
        }

        private double eurosHoraEstimado;
        public double EurosHoraEstimado
        {
            get { return eurosHoraEstimado; }
            set
            {
                eurosHoraEstimado = value;
                OnPropertyChanged("EurosHoraEstimado");
            }
        }
        private double piezasHora;
        public double PiezasHora
        {
            get { return piezasHora; }
            set
            {
                piezasHora = value;
                OnPropertyChanged("PiezasHora");
            }
        }
        private double piezasHoraEstimado;
        public double PiezasHoraEstimado
        {
            get { return piezasHoraEstimado; }
            set
            {
                piezasHoraEstimado = value;
                OnPropertyChanged("PiezasHoraEstimado");
            }
        }
        private string iconoPorcentaje;
        public string IconoPorcentaje
        {
            get { return iconoPorcentaje; }
            set
            {
                iconoPorcentaje = value;
                OnPropertyChanged("IconoPorcentaje");
            }
        }
        private string eurosHoraPorcentajeFormateado;
        public string EurosHoraPorcentajeFormateado
        {
            get { return eurosHoraPorcentajeFormateado; }
            set
            {
                eurosHoraPorcentajeFormateado = value;
                OnPropertyChanged("EurosHoraPorcentajeFormateado");
            }
        }
        private double eurosHoraPorcentaje;
        public double EurosHoraPorcentaje
        {
            get { return eurosHoraPorcentaje; }
            set
            {
                eurosHoraPorcentaje = value;
                OnPropertyChanged("EurosHoraPorcentaje");
            }
        }


        private int piezasHechas;
        public int PiezasHechas
        {
            get { return piezasHechas; }
            set
            {
                piezasHechas = value;
                OnPropertyChanged("PiezasHechas");
            }
        }
        private int piezasTotal;
        public int PiezasTotal
        {
            get { return piezasTotal; }
            set
            {
                piezasTotal = value;
                OnPropertyChanged("PiezasTotal");
            }
        }

        private string tiempoEstimadoHHmmSS;
        public string TiempoEstimadoHHmmSS
        {
            get { return tiempoEstimadoHHmmSS; }
            set
            {
                tiempoEstimadoHHmmSS = value;
                OnPropertyChanged("TiempoEstimadoHHmmSS");
            }
        }

        private string finPrevistoHHmmSS;
        public string FinPrevistoHHmmSS
        {
            get { return finPrevistoHHmmSS; }
            set
            {
                finPrevistoHHmmSS = value;
                OnPropertyChanged("FinPrevistoHHmmSS");
            }
        }

        private string numeroOF;
        public string NumeroOF
        {
            get { return numeroOF; }
            set
            {
                numeroOF = value;
                OnPropertyChanged("NumeroOF");
            }
        }

        private string cliente;
        public string Cliente
        {
            get { return cliente; }
            set
            {
                cliente = value;
                OnPropertyChanged("Cliente");
            }
        }

        private string pieza;
        public string Pieza
        {
            get { return pieza; }
            set
            {
                pieza = value;
                OnPropertyChanged("Pieza");
            }
        }

        private string parte;
        public string Parte
        {
            get { return parte; }
            set
            {
                parte = value;
                OnPropertyChanged("Parte");
            }
        }

        private string nombreOperacion;
        public string NombreOperacion
        {
            get { return nombreOperacion; }
            set
            {
                nombreOperacion = value;
                OnPropertyChanged("NombreOperacion");
            }
        }

        private string colada;
        public string Colada
        {
            get { return colada; }
            set
            {
                colada = value;
                OnPropertyChanged("Colada");
            }
        }

        private string lote;
        public string Lote
        {
            get { return lote; }
            set
            {
                lote = value;
                OnPropertyChanged("Lote");
            }
        }

        private string numeroSerie;
        public string NumeroSerie
        {
            get { return numeroSerie; }
            set
            {
                numeroSerie = value;
                OnPropertyChanged("NumeroSerie");
            }
        }

        private string desviacion;
        public string Desviacion
        {
            get { return desviacion; }
            set
            {
                desviacion = value;
                OnPropertyChanged("Desviacion");
            }
        }

        private string actualLote;
        public string ActualLote
        {
            get { return actualLote; }
            set
            {
                actualLote = value;
                OnPropertyChanged("ActualLote");
            }
        }
        private string porcentajeLote;
        public string PorcentajeLote
        {
            get { return porcentajeLote; }
            set
            {
                porcentajeLote = value;
                OnPropertyChanged("PorcentajeLote");
            }
        }
        private string desviacionFinPrevisto;
        public string DesviacionFinPrevisto
        {
            get { return desviacionFinPrevisto; }
            set
            {
                desviacionFinPrevisto = value;
                OnPropertyChanged("DesviacionFinPrevisto");
            }
        }

        private int porcentajeDesviacionFinPrevisto = 0;
        public int PorcentajeDesviacionFinPrevisto
        {
            get { return porcentajeDesviacionFinPrevisto; }
            set
            {
                porcentajeDesviacionFinPrevisto = value;
                OnPropertyChanged("PorcentajeDesviacionFinPrevisto");
            }
        }

        private int porcentajeDesviacionGrafico = 0;
        public int PorcentajeDesviacionGrafico
        {
            get { return porcentajeDesviacionGrafico; }
            set
            {
                porcentajeDesviacionGrafico = value;
                OnPropertyChanged("PorcentajeDesviacionGrafico");
            }
        }

        private int porcentajeDesviacionGraficoRojo = 0;
        public int PorcentajeDesviacionGraficoRojo
        {
            get { return porcentajeDesviacionGraficoRojo; }
            set
            {
                porcentajeDesviacionGraficoRojo = value;
                OnPropertyChanged("PorcentajeDesviacionGraficoRojo");
            }
        }
        private string porcentajeDesviacionFinPrevistoFormato;
        public string PorcentajeDesviacionFinPrevistoFormato
        {
            get { return porcentajeDesviacionFinPrevistoFormato; }
            set
            {
                porcentajeDesviacionFinPrevistoFormato = value;
                OnPropertyChanged("PorcentajeDesviacionFinPrevistoFormato");
            }
        }

        private bool tieneOperacion;
        public bool TieneOperacion
        {
            get { return tieneOperacion; }
            set
            {
                tieneOperacion = value;
                OnPropertyChanged("TieneOperacion");
            }
        }

        private bool tieneCliente;
        public bool TieneCliente
        {
            get { return tieneCliente; }
            set
            {
                tieneCliente = value;
                OnPropertyChanged("TieneCliente");
            }
        }

        private bool tienePieza;
        public bool TienePieza
        {
            get { return tienePieza; }
            set
            {
                tienePieza = value;
                OnPropertyChanged("TienePieza");
            }
        }

        private bool tieneParte;
        public bool TieneParte
        {
            get { return tieneParte; }
            set
            {
                tieneParte = value;
                OnPropertyChanged("TieneParte");
            }
        }

        private bool tieneColada;
        public bool TieneColada
        {
            get { return tieneColada; }
            set
            {
                tieneColada = value;
                OnPropertyChanged("TieneColada");
            }
        }
        private bool tieneLote;
        public bool TieneLote
        {
            get { return tieneLote; }
            set
            {
                tieneLote = value;
                OnPropertyChanged("TieneLote");
            }
        }

        private bool tieneNSerie;
        public bool TieneNSerie
        {
            get { return tieneNSerie; }
            set
            {
                tieneNSerie = value;
                OnPropertyChanged("TieneNSerie");
            }
        }

        /// <summary>
        /// Row index that the observations label is placed on, taken from the last non-empty field
        /// checked in labelVisibles (1 for client up to 7 for serial number).
        /// </summary>
        private int posicionObs;
        public int PosicionObs
        {
            get { return posicionObs; }
            set
            {
                posicionObs = value;
                OnPropertyChanged("PosicionObs");
            }
        }

        /// <summary>
        /// Number of visible buttons on the first action row, counted at the end of cargarDatos.
        /// </summary>
        private int alturaBotonesFuncionalidadLinea1 = 0;
        public int AlturaBotonesFuncionalidadLinea1
        {
            get { return alturaBotonesFuncionalidadLinea1; }
            set
            {
                alturaBotonesFuncionalidadLinea1 = value;
                OnPropertyChanged("AlturaBotonesFuncionalidadLinea1");
            }
        }
        private int alturaBotonesFuncionalidadLinea2 = 0;
        public int AlturaBotonesFuncionalidadLinea2
        {
            get { return alturaBotonesFuncionalidadLinea2; }
            set
            {
                alturaBotonesFuncionalidadLinea2 = value;
                OnPropertyChanged("AlturaBotonesFuncionalidadLinea2");
            }
        }

        private bool asignarOperacion = false;
        public bool AsignarOperacion
        {
            get { return asignarOperacion; }
            set
            {
                asignarOperacion = value;
                OnPropertyChanged("AsignarOperacion");
            }
        }

        /// <summary>
        /// Two slices for the lot progress chart: the percentage executed and what remains.
        /// </summary>
        private ObservableCollection<MaquinasModel.CategoricalData> data;
        public ObservableCollection<MaquinasModel.CategoricalData> Data
        {
            get { return data; }
            set
            {
                data = value;
                OnPropertyChanged("Data");
            }
        }


        #endregion

        #region Atributos merged MaquinaDesktop
        private int cantidadMantenimientos;
        public int CantidadMantenimientos
        {
            get { return cantidadMantenimientos; }
            set
            {
                cantidadMantenimientos = value;
                OnPropertyChanged("CantidadMantenimientos");
            }
        }


        private Boolean _popup_conteoOpen;
        public Boolean Popup_conteoOpen
        {
            get { return _popup_conteoOpen; }
            set
            {
                _popup_conteoOpen = value;
                OnPropertyChanged("Popup_conteoOpen");
            }
        }

        private Boolean _achatarrarActIndIsEnabled = false;
        public Boolean AchatarrarActIndIsEnabled
        {
            get { return _achatarrarActIndIsEnabled; }
            set
            {
                _achatarrarActIndIsEnabled = value;
                OnPropertyChanged("AchatarrarActIndIsEnabled");
            }
        }

        private Boolean _achatarrarActIndIsRunning = false;
        public Boolean AchatarrarActIndIsRunning
        {
            get { return _achatarrarActIndIsRunning; }
            set
            {
                _achatarrarActIndIsRunning = value;
                OnPropertyChanged("AchatarrarActIndIsRunning");
            }
        }

        private Boolean _drawerMenuIsOpen;
        public Boolean DrawerMenuIsOpen
        {
            get { return _drawerMenuIsOpen; }
            set
            {
                _drawerMenuIsOpen = value;
                OnPropertyChanged("DrawerMenuIsOpen");
            }
        }

        private Boolean enPreparacion = false;
        public Boolean EnPreparacion
        {
            get { return enPreparacion; }
            set
            {
                enPreparacion = value;
                OnPropertyChanged("EnPreparacion");
            }
        }

        private int alturaRow;
        public int AlturaRow
        {
            get { return alturaRow; }
            set
            {
                alturaRow = value;
                OnPropertyChanged("AlturaRow");
            }
        }

        private int _paddingCard;
        public int paddingCard
        {
            get { return _paddingCard; }
            set
            {
                _paddingCard = value;
                OnPropertyChanged("paddingCard");
            }
        }

        private ImageSource _imagen_De_PopUpSource;
        public ImageSource Imagen_De_PopUpSource
        {
            get { return _imagen_De_PopUpSource; }
            set
            {
                _imagen_De_PopUpSource = value;
                OnPropertyChanged("Imagen_De_PopUpSource");
            }
        }

        private Boolean _popUpFotoIsOpen;
        public Boolean PopUpFotoIsOpen
        {
            get { return _popUpFotoIsOpen; }
            set
            {
                _popUpFotoIsOpen = value;
                OnPropertyChanged("PopUpFotoIsOpen");
            }

        }

        private Boolean popUpFotoHabilitado;
        public Boolean PopUpFotoHabilitado
        {
            get { return popUpFotoHabilitado; }
            set
            {
                popUpFotoHabilitado = value;
                OnPropertyChanged("PopUpFotoHabilitado");
            }
        }

        private Boolean _bloqueImagenOperacionCamaraIsVisible;
        public Boolean BloqueImagenOperacionCamaraIsVisible
        {
            get { return _bloqueImagenOperacionCamaraIsVisible; }
            set
            {
                _bloqueImagenOperacionCamaraIsVisible = value;
                OnPropertyChanged("BloqueImagenOperacionCamaraIsVisible");
            }
        }

        private Boolean _bloqueImagenOperacionImagenIsVisible;
        public Boolean BloqueImagenOperacionImagenIsVisible
        {
            get { return _bloqueImagenOperacionImagenIsVisible; }
            set
            {
                _bloqueImagenOperacionImagenIsVisible = value;
                OnPropertyChanged("BloqueImagenOperacionImagenIsVisible");
            }
        }

        private Boolean funcionalidadCamaraDisponible;
        public Boolean FuncionalidadCamaraDisponible
        {
            get { return funcionalidadCamaraDisponible; }
            set
            {
                funcionalidadCamaraDisponible = value;
                OnPropertyChanged("FuncionalidadCamaraDisponible");
            }
        }

        private string _observacionText;
        public string ObservacionText
        {
            get { return _observacionText; }
            set
            {
                _observacionText = value;
                OnPropertyChanged("ObservacionText");
            }
        }

        private double _contentContainer_observacionesWidthRequest;
        public double ContentContainer_observacionesWidthRequest
        {
            get { return _contentContainer_observacionesWidthRequest; }
            set
            {
                _contentContainer_observacionesWidthRequest = value;
                OnPropertyChanged("ContentContainer_observacionesWidthRequest");

            }


        }

        private double _contentContainer_observacionesHeightRequest;
        public double ContentContainer_observacionesHeightRequest
        {
            get { return _contentContainer_observacionesHeightRequest; }
            set
            {
                _contentContainer_observacionesHeightRequest = value;
                OnPropertyChanged("ContentContainer_observacionesHeightRequest");

            }

        }

        private Boolean _PopUpObservacionIsOpen = false;
        public Boolean PopUpObservacionIsOpen
        {
            get { return _PopUpObservacionIsOpen; }
            set
            {
                _PopUpObservacionIsOpen = value;
                OnPropertyChanged("PopUpObservacionIsOpen");
            }
        }


        private Boolean _bloqueCalidadIsVisible;
        public Boolean BloqueCalidadIsVisible
        {
            get { return _bloqueCalidadIsVisible; }
            set
            {
                _bloqueCalidadIsVisible = value;
                OnPropertyChanged("BloqueCalidadIsVisible");
            }
        }

        /// <summary>
        /// Despite its name this is a flag: false marks quality values still pending and true means
        /// none are pending.
        /// </summary>
        private Boolean _bloqueCalidadBackgroundColor;
        public Boolean BloqueCalidadBackgroundColor
        {
            get { return _bloqueCalidadBackgroundColor; }
            set
            {
                _bloqueCalidadBackgroundColor = value;
                OnPropertyChanged("BloqueCalidadBackgroundColor");
            }
        }

        private Boolean calidadVisible;
        public Boolean CalidadVisible
        {
            get { return calidadVisible; }
            set
            {
                calidadVisible = value;
                OnPropertyChanged("CalidadVisible");
            }
        }



        private Boolean _bloqueBonosIsVisible;
        public Boolean BloqueBonosIsVisible
        {
            get { return _bloqueBonosIsVisible; }
            set
            {
                _bloqueBonosIsVisible = value;
                OnPropertyChanged("BloqueBonosIsVisible");
            }
        }

        private int cantidadBonos;
        public int CantidadBonos
        {
            get { return cantidadBonos; }
            set
            {
                cantidadBonos = value;
                OnPropertyChanged("CantidadBonos");
            }
        }



        private Boolean _panelTerminarPararAchatarrarIsVisible;
        public Boolean PanelTerminarPararAchatarrarIsVisible
        {
            get { return _panelTerminarPararAchatarrarIsVisible; }
            set
            {
                _panelTerminarPararAchatarrarIsVisible = value;
                OnPropertyChanged("PanelTerminarPararAchatarrarIsVisible");
            }
        }
        private Boolean _bloqueTerminarPararOperaciones_3lineaIsVisible;
        public Boolean BloqueTerminarPararOperaciones_3lineaIsVisible
        {
            get { return _bloqueTerminarPararOperaciones_3lineaIsVisible; }
            set
            {
                _bloqueTerminarPararOperaciones_3lineaIsVisible = value;
                OnPropertyChanged("BloqueTerminarPararOperaciones_3lineaIsVisible");
            }
        }

        private Boolean _bloqueTerminarPieza_3lineaIsVisible;
        public Boolean BloqueTerminarPieza_3lineaIsVisible
        {
            get { return _bloqueTerminarPieza_3lineaIsVisible; }
            set
            {
                _bloqueTerminarPieza_3lineaIsVisible = value;
                OnPropertyChanged("BloqueTerminarPieza_3lineaIsVisible");
            }
        }

        private Boolean _bloqueAchatarrar_3lineaIsVisible;
        public Boolean BloqueAchatarrar_3lineaIsVisible
        {
            get { return _bloqueAchatarrar_3lineaIsVisible; }
            set
            {
                _bloqueAchatarrar_3lineaIsVisible = value;
                OnPropertyChanged("BloqueAchatarrar_3lineaIsVisible");
            }
        }

        private Boolean _bloqueSiguiente_OperacionIsVisible;
        public Boolean BloqueSiguiente_OperacionIsVisible
        {
            get { return _bloqueSiguiente_OperacionIsVisible; }
            set
            {
                _bloqueSiguiente_OperacionIsVisible = value;
                OnPropertyChanged("BloqueSiguiente_OperacionIsVisible");
            }
        }

        private Boolean mantenimientosVisible;

        public Boolean MantenimientosVisible
        {

            get { return mantenimientosVisible; }
            set
            {
                mantenimientosVisible = value;
                OnPropertyChanged("MantenimientosVisible");
            }
        }

        private Boolean mantenimientoGridBackgroundRed;

        public Boolean MantenimientoGridBackgroundRed
        {

            get { return mantenimientoGridBackgroundRed; }
            set
            {
                mantenimientoGridBackgroundRed = value;
                OnPropertyChanged("MantenimientoGridBackgroundRed");
            }
        }

        private string mantenimientoGridTitulo;

        public string MantenimientoGridTitulo
        {

            get { return mantenimientoGridTitulo; }
            set
            {
                mantenimientoGridTitulo = value;
                OnPropertyChanged("MantenimientoGridTitulo");
            }
        }

        #endregion

        #region Atributos specific Maquina


        private Boolean _mantenimientoActIndIsEnabled = false;
        public Boolean MantenimientoActIndIsEnabled
        {
            get { return _mantenimientoActIndIsEnabled; }
            set
            {
                _mantenimientoActIndIsEnabled = value;
                OnPropertyChanged("MantenimientoActIndIsEnabled");
            }
        }

        private Boolean _mantenimientoActIndIsRunning = false;
        public Boolean MantenimientoActIndIsRunning
        {
            get { return _mantenimientoActIndIsRunning; }
            set
            {
                _mantenimientoActIndIsRunning = value;
                OnPropertyChanged("MantenimientoActIndIsRunning");
            }
        }

        private Boolean _mantenimientoActIndIsVisible;
        public Boolean MantenimientoActIndIsVisible
        {
            get { return _mantenimientoActIndIsVisible; }
            set
            {
                _mantenimientoActIndIsVisible = value;
                OnPropertyChanged("MantenimientoActIndIsVisible");
            }
        }

        private Boolean _mantenimientoPDFIsVisible = false;
        public Boolean MantenimientoPDFIsVisible
        {
            get { return _mantenimientoPDFIsVisible; }
            set
            {
                _mantenimientoPDFIsVisible = value;
                OnPropertyChanged("MantenimientoPDFIsVisible");
            }
        }

        private Boolean popUpTerminarMantenimientoIsOpen;
        public Boolean PopUpTerminarMantenimientoIsOpen
        {
            get { return popUpTerminarMantenimientoIsOpen; }
            set
            {
                popUpTerminarMantenimientoIsOpen = value;
                OnPropertyChanged("PopUpTerminarMantenimientoIsOpen");
            }
        }

        private double _contentContainer_terminarMantenimientoWidthRequest;
        public double ContentContainer_terminarMantenimientoWidthRequest
        {
            get { return _contentContainer_terminarMantenimientoWidthRequest; }
            set
            {
                _contentContainer_terminarMantenimientoWidthRequest = value;
                OnPropertyChanged("ContentContainer_terminarMantenimientoWidthRequest");

            }


        }

        private double _contentContainer_terminarMantenimientoHeightRequest;
        public double ContentContainer_terminarMantenimientoHeightRequest
        {
            get { return _contentContainer_terminarMantenimientoHeightRequest; }
            set
            {
                _contentContainer_terminarMantenimientoHeightRequest = value;
                OnPropertyChanged("ContentContainer_terminarMantenimientoHeightRequest");

            }

        }

        private string observacionMantenimiento;
        public string ObservacionMantenimiento
        {
            get { return observacionMantenimiento; }
            set
            {
                observacionMantenimiento = value;
                OnPropertyChanged("ObservacionMantenimiento");
            }
        }

        private Boolean _PopUpPolimeroIsOpen;
        public Boolean PopUpPolimeroIsOpen
        {
            get { return _PopUpPolimeroIsOpen; }
            set
            {
                _PopUpPolimeroIsOpen = value;
                OnPropertyChanged("PopUpPolimeroIsOpen");
            }

        }

        private Boolean _PopUpPolimeroAvisoIsOpen;
        public Boolean PopUpPolimeroAvisoIsOpen
        {
            get { return _PopUpPolimeroAvisoIsOpen; }
            set
            {
                _PopUpPolimeroAvisoIsOpen = value;
                OnPropertyChanged("PopUpPolimeroAvisoIsOpen");
            }

        }

        private Boolean polimeroVisible;
        public Boolean PolimeroVisible
        {

            get { return polimeroVisible; }
            set
            {
                polimeroVisible = value;
                OnPropertyChanged("PolimeroVisible");
            }
        }

        private double _contentContainer_polimerosWidthRequest;
        public double ContentContainer_polimerosWidthRequest
        {
            get { return _contentContainer_polimerosWidthRequest; }
            set
            {
                _contentContainer_polimerosWidthRequest = value;
                OnPropertyChanged("ContentContainer_polimerosWidthRequest");

            }
        }

        private double _contentContainer_polimerosHeightRequest;
        public double ContentContainer_polimerosHeightRequest
        {
            get { return _contentContainer_polimerosHeightRequest; }
            set
            {
                _contentContainer_polimerosHeightRequest = value;
                OnPropertyChanged("ContentContainer_polimerosHeightRequest");

            }
        }

        private ObservableCollection<MaquinaModel.HMIParametrosClass> itemsParametros;
        public ObservableCollection<MaquinaModel.HMIParametrosClass> ItemsParametros
        {

            get { return itemsParametros; }
            set
            {
                itemsParametros = value;
                OnPropertyChanged("ItemsParametros");
            }
        }

        private MaquinaModel.HMIParametrosClass parametroActual;
        public MaquinaModel.HMIParametrosClass ParametroActual
        {
            get { return parametroActual; }
            set
            {
                parametroActual = value;
                OnPropertyChanged("ParametroActual");
            }
        }

        private string _tiempoCalidadRestante;
        public string TiempoCalidadRestante
        {
            get { return _tiempoCalidadRestante; }
            set
            {
                _tiempoCalidadRestante = value;
                OnPropertyChanged("TiempoCalidadRestante");

            }
        }

        private Boolean _tiempoCalidadTiempoVisible;
        public Boolean TiempoCalidadVisible
        {
            get { return _tiempoCalidadTiempoVisible; }
            set
            {
                _tiempoCalidadTiempoVisible = value;
                OnPropertyChanged("TiempoCalidadVisible");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each expression-bodied command builds a new Command on every read of the property. Every
        /// one forwards to a method below, and most of those methods read hornoActual, so they need
        /// cargarDatos to have run.
        /// </summary>
        public ICommand CommandTerminarOperacion => new Command(() => AbrirTerminarPararOperacion());
        public ICommand CommandSiguienteOperacion => new Command(() => siguienteOperacion());
        public ICommand CommandTerminarPieza => new Command(() => AbrirTerminarPieza());
        public ICommand CommandAchatarrar => new Command(() => AchatarrarPieza());
        /// <summary>
        /// Passes an empty string. clickPreparacion passes "preparacion" instead when preparation
        /// is asked for on a furnace without an order.
        /// </summary>
        public ICommand CommandAsignarOperacion => new Command(() => navegacion.navegarAsignarOF(""));
        public ICommand CommandIniciarPreparacion => new Command(() => clickPreparacion());
        public ICommand CommandCalidad => new Command(() => navegacion.navegarCalidad(false, false));
        public ICommand CommandBonos => new Command(() => navegacion.navegarPerdidas());
        public ICommand CommandMantenimientos => new Command(() => irAMantenimientos());
        public ICommand CommandCerrarTerminarMantenimiento => new Command(() => cerrarPopUpTerminarMantenimiento());
        public ICommand CommandPolimero => new Command(() => clickPolimero());
        public ICommand CommandCerrarPolimero => new Command(() => cerrarPolimero());
        public ICommand CommandManual => new Command(() => navegacion.navegarManuales());
        public ICommand CommandComentarios => new Command(() => test());
        public ICommand CHamburgetBtnPressed => new Command(() => HamburgetBtnPressed());
        public ICommand CIRMaquinas => new Command(() => IrAMaquinas());
        public ICommand CBtn_Reemplazar_Foto => new Command(() => Btn_Reemplazar_Foto());
        public ICommand CBtn_Eliminar_Foto => new Command(() => Btn_Eliminar_Foto());
        public ICommand Chandle_observacion_click => new Command(() => handle_observacion_click());
        public ICommand Chandle_salir_observacion => new Command(() => handle_salir_observacion());
        public ICommand CAbrirPDF => new Command(() => AbrirPDF());
        /// <summary>
        /// Binds with a parameter item. comprobarParametros may hold the save behind a warning
        /// popup, while CommandGuardarPolimero saves directly.
        /// </summary>
        public ICommand CommandValidarPolimero => new Command<MaquinaModel.HMIParametrosClass>((parametro) => comprobarParametros(parametro));
        public ICommand CommandGuardarPolimero => new Command<MaquinaModel.HMIParametrosClass>((parametro) => insertarParametro(parametro));
        public ICommand CommandCerrarPopUpPolimero => new Command(() => cerrarPopUpPolimero());
        public ICommand CommandActivarGuardar => new Command<MaquinaModel.HMIParametrosClass>((parametro) => activarGuardar(parametro));

        public ICommand CommandAceptarTerminarOperacion => new Command(() => terminarMantenimiento());

        public ICommand CommandCamara => new Command(() => handle_camara_click());

        public ICommand CommandGestorDocumental => new Command(() => navegacion.navegarGestorDocumental());

        public ICommand CommandIncidencias => new Command(() => test());

        public ICommand CommandPlanificador => new Command(() => navegacion.navegarPlanificado());
        #endregion

        /// <summary>
        /// Sets up services and navigation for one machine id without loading anything. Data
        /// arrives only when onAppearing runs cargarDatos.
        /// </summary>
        public HornosInduccionViewModel(int id)
        {
            hornosInduccionService = new HornosInduccionService();
            maquinasMenuService = new MaquinasMenuService();
            maquinasMecanizadoService = new MaquinasMecanizadoService();
            _maquinasService = new MaquinasHomeService();
            maquinaActual = id;
            navegacion = new NavegacionMaquina(this);
            PopUpTerminarMantenimientoIsOpen = false;
            NombreMantenimiento = "";

            // Requires GlobalObject.ListaFichajes.data to be filled before the view model is
            // built. Only the first matching entry is used when several exist for this machine.
            List<itemFichajeMaquinas> listaFichajes = GlobalObject.ListaFichajes.data.Where((x) => x.idMaquina == maquinaActual).ToList();
            if (listaFichajes.Count > 0)
            {
                Justificar_paradas_app = listaFichajes[0].justificar_paradas_app;
            }

            // Subscriptions stay active until a "dispose" message from HornosInduccion arrives;
            // see unsubscribeFromMessaginCenters.
            subscribe2MessageCenters();
        }


        /// <summary>
        /// Loads the furnace record and rebuilds every displayed value from it. Any exception is
        /// swallowed, so a failure part-way leaves the properties set so far in place and the rest
        /// unchanged. onAppearing awaits it once, and the 10-second timer then calls it without
        /// awaiting.
        /// </summary>
        public async System.Threading.Tasks.Task cargarDatos()
        {
            //Cargamos los datos de la maquina
            try
            {

                // Replaces the shared record that all later steps and every other method read.
                hornoActual = await hornosInduccionService.getHornoInduccionById(maquinaActual);

                // Convert.ToInt32 on a non-numeric user value throws, and the catch below ends the
                // whole load at this point.
                if (hornoActual.numOperario != Convert.ToInt32(GlobalObject.UserData.numOperario) && Convert.ToInt32(GlobalObject.UserData.Usuarios_TiposId) == 2)
                {
                    TieneTurnoAbierto = false;
                }
                else
                {
                    TieneTurnoAbierto = true;
                }

                // The navigation helper gets a fresh copy of the machine data on every load, so
                // screens opened from here see the latest record.
                DatosMaquina datosMaquina = new DatosMaquina(hornoActual);
                navegacion.setMaquina(datosMaquina);



                // Process type 3 is the one the switch below shows as Preparacion.
                if (hornoActual.idProcesos_Tipo == 3)
                {
                    EnPreparacion = true;
                }
                else
                {
                    EnPreparacion = false;
                }

                NombreMaquina = hornoActual.nombre;
                if (hornoActual.idOperacion > 0)
                {
                    TieneOperacion = true;
                }
                else
                {
                    TieneOperacion = false;
                }

                // Set from the field value before labelVisibles recomputes TieneOperacion from the
                // operation name. The two can therefore disagree, which can leave both true in the
                // button count at the end.
                AsignarOperacion = !tieneOperacion;

                Operario = hornoActual.operario;
                // Estado holds localized text, and later checks compare Estado with LangFile
                // strings to detect the state. Any process type not listed here leaves Estado
                // empty, so those checks fail.
                switch (hornoActual.idProcesos_Tipo)
                {
                    case 1:
                        Estado = LangFile.Ejecucion;
                        ColorEstado = "#00D6BE";
                        ImagenEstado = "estadoejecucion.png";
                        break;
                    case 2:
                        Estado = LangFile.Parada;
                        ColorEstado = "#e7cb68";
                        ImagenEstado = "estadoparada.png";
                        break;
                    case 3:
                        Estado = LangFile.Preparacion;
                        ColorEstado = "#096844";
                        ImagenEstado = "estadopreparacion.png";
                        break;
                    case 4:
                        Estado = LangFile.Mantenimiento;
                        ColorEstado = "#99AFC6";
                        ImagenEstado = "estadomantenimiento.png";
                        break;
                    case 6:
                        Estado = LangFile.Alarma;
                        ColorEstado = "#D33737";
                        ImagenEstado = "estadoalarma.png";
                        break;
                    case 8:
                        Estado = LangFile.Apagada;
                        ColorEstado = "#424242";
                        ImagenEstado = "estadoapagada.png";
                        break;
                    default:
                        Estado = "";
                        ColorEstado = "#FFFFFF";
                        ImagenEstado = "";
                        break;
                }

                Receta = hornoActual.receta;

                // Must run before cargarDatosPieza and labelVisibles. Its choice between real and
                // placeholder times reads TieneOperacion, which is still the value from
                // idOperacion at this point.
                cargarDatosPanelCentral(hornoActual);       //Unidades fabricadas  , Euros/Hora, Tiempo acumulado
                cargarDatosPieza(hornoActual);

                // Needs the string fields set by cargarDatosPieza. A null one throws on Equals and
                // the catch ends the load here.
                labelVisibles();

                // Cycles are requested per machine and per the furnace's induction type.
                CiclosRecetas[] listaRecetasCiclos = await hornosInduccionService.getListaRecetasById(maquinaActual, hornoActual.tipoMaquinaInduccion);
                cargarDatosCiclos(listaRecetasCiclos);

                // The camera block and the image block are mutually exclusive and follow whether
                // the operation already has a photo.
                BloqueImagenOperacionCamaraIsVisible = !(hornoActual.hayFotoOperacion);
                BloqueImagenOperacionImagenIsVisible = hornoActual.hayFotoOperacion;
                FuncionalidadCamaraDisponible = hornoActual.camara_hmi;
                if (hornoActual.idOperacion > 0)
                {
                    PopUpFotoHabilitado = true;
                }
                else
                {
                    PopUpFotoHabilitado = false;
                }
                CalidadVisible = hornoActual.calidad_hmi;
                // Example: with quality enabled and 5 values, 3 saved and 2 validated, the counts
                // differ, so the block is marked pending (false). With 3 saved and 3 validated it
                // is clear (true). With nothing saved and nothing validated it is also pending.
                if (hornoActual.operacionCalidad && hornoActual.numValoresCalidad > 0)
                {
                    if ((hornoActual.numValoresGuardadosCalidad == 0 && hornoActual.numValoresValidadosCalidad == 0) || hornoActual.numValoresGuardadosCalidad != hornoActual.numValoresValidadosCalidad)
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

                // A true flag stored in Application.Current.Properties forces a reload of
                // unjustified stops. It is reset before the fetch, so each true value triggers
                // only one reload.
                Boolean perdJustificada = false;
                if (Application.Current.Properties.ContainsKey("perdidaJustificada"))
                {
                    perdJustificada = (Boolean)Application.Current.Properties["perdidaJustificada"];
                }

                // Outside the first load and a flagged reload, the list is kept from earlier and
                // the 30-second timer refreshes it.
                if (primeraVez || perdJustificada)
                {
                    primeraVez = false;
                    Application.Current.Properties["perdidaJustificada"] = false;
                    listaParadasNoJustificadas = await _maquinaService.Get_paradasNoJustificadas(maquinaActual, DateTime.Now, "");
                }

                // Throws if the service returned a list without data, and the catch then skips
                // every step below.
                CantidadBonos = listaParadasNoJustificadas.data.Count;

                string obs = hornoActual.observaciones;
                if (String.IsNullOrEmpty(hornoActual.observaciones))
                {
                    obs = LangFile.NoHayObservaciones;
                }
                // A record holding only "-" is treated like an empty one.
                if ("-".Equals(hornoActual.observaciones))
                {
                    obs = LangFile.NoHayObservaciones;
                }
                ObservacionText = obs;




                // Each of these four flags works out to TieneOperacion as recomputed by
                // labelVisibles. The terminate-piece block also requires an order quantity other
                // than one.
                PanelTerminarPararAchatarrarIsVisible = (TieneOperacion && hornoActual.conteoPiezasManual && hornoActual.asignarOperaciones_hmi) || TieneOperacion;
                BloqueTerminarPararOperaciones_3lineaIsVisible = (TieneOperacion && hornoActual.conteoPiezasManual && hornoActual.asignarOperaciones_hmi) || TieneOperacion;
                BloqueTerminarPieza_3lineaIsVisible = ((TieneOperacion && hornoActual.conteoPiezasManual && hornoActual.asignarOperaciones_hmi) || TieneOperacion) && (hornoActual.cantidad != 1);
                BloqueAchatarrar_3lineaIsVisible = (TieneOperacion && hornoActual.conteoPiezasManual && hornoActual.asignarOperaciones_hmi) || TieneOperacion;
                // Positive only when a following operation id exists; siguienteOperacion uses that
                // id.
                BloqueSiguiente_OperacionIsVisible = hornoActual.existeSiguiente > 0;

                // In the stopped and maintenance states the maintenance spinner is switched off.
                if (Estado.Equals(LangFile.Parada) || Estado.Equals(LangFile.Mantenimiento))
                {
                    MantenimientoLoadingState(false);
                }
                bool[] arrayLinea1 = { TieneOperacion, TieneOperacion, AsignarOperacion, AsignarOperacion, true };
                AlturaBotonesFuncionalidadLinea1 = arrayLinea1.Count(c => c);
                bool[] arrayLinea2 = { CalidadVisible, true };
                AlturaBotonesFuncionalidadLinea2 = arrayLinea2.Count(c => c);

                // Phones get smaller row height and padding; every other idiom uses the same
                // larger values.
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:

                        AlturaRow = 7;
                        paddingCard = 5;
                        break;

                    case TargetIdiom.Tablet:

                        AlturaRow = 20;
                        paddingCard = 10;

                        break;

                    case TargetIdiom.Desktop:

                        AlturaRow = 20;
                        paddingCard = 10;

                        break;

                    default:

                        AlturaRow = 20;
                        paddingCard = 10;

                        break;
                }

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Recomputes the Tiene* flags from the piece strings so empty fields are hidden. Each
        /// non-empty field also moves PosicionObs to its own row, so the last non-empty one in this
        /// order wins. Example: client and lot set gives PosicionObs 6. If every field is empty,
        /// PosicionObs keeps its previous value.
        /// </summary>
        private void labelVisibles()
        {
            TieneCliente = false;
            TienePieza = false;
            TieneParte = false;
            // This overwrites the TieneOperacion set from idOperacion in cargarDatos, and the
            // panel visibility flags computed afterwards read the new value.
            TieneOperacion = false;
            TieneColada = false;
            TieneLote = false;
            TieneNSerie = false;
            if (!Cliente.Equals(""))
            {
                TieneCliente = true;
                PosicionObs = 1; // De esta manera en caso de superponerse cosas se muestra el siguiente debajo y no uno encima del otro. Esto pasaria si OF es de 2 lineas y tenemos pieza tambien por ejemplo
            }
            if (!Pieza.Equals(""))
            {
                TienePieza = true;
                PosicionObs = 2;
            }
            if (!Parte.Equals(""))
            {
                TieneParte = true;
                PosicionObs = 3;
            }
            if (!NombreOperacion.Equals(""))
            {
                TieneOperacion = true;
                PosicionObs = 4;
            }
            if (!Colada.Equals(""))
            {
                TieneColada = true;
                PosicionObs = 5;
            }
            if (!Lote.Equals(""))
            {
                TieneLote = true;
                PosicionObs = 6;
            }
            if (!NumeroSerie.Equals(""))
            {
                TieneNSerie = true;
                PosicionObs = 7;
            }
        }

        #region Mantenimientos

        /// <summary>
        /// Fetches the machine's maintenance list and sets the maintenance block's colour, title,
        /// count and PDF button. It is async void, so callers cannot await it and exceptions are
        /// not passed back. It reads hornoActual and Estado, so it must run after cargarDatos has
        /// loaded them.
        /// </summary>
        public async void cargarMantenimientos()
        {

            mantenimientos = await maquinasMenuService.obtenerMantenimientos(maquinaActual.ToString());

            MantenimientosVisible = hornoActual.mantenimiento_hmi;

            // The badge counts entries whose colorVisible flag is set, not the overdue ones found
            // below.
            CantidadMantenimientos = mantenimientos.Count(c => c.colorVisible);

            bool mostrarRojo = false;
            bool salir = false;


            // Scans in list order and stops at the first overdue entry, because one is enough to
            // turn the block red. Entries with any other idTipoFechaTiempo value are never treated
            // as overdue.
            foreach (itemMantenimiento mant in mantenimientos)
            {

                //Esta caducado. Si es por km no existe un caducado. Se pasa a rojo si queda menos de X km o ya ha excedido por eso nunca esta caducado por km
                switch (mant.idTipoFechaTiempo)
                {
                    case 1: //Caducidad

                        if (DateTime.Now > mant.fechaProximo)
                        {
                            mostrarRojo = true;
                            salir = true;
                        }
                        break;
                    case 2: //Tiempo




                        if (mant.tiempoRestante < 0)  //Tiempo restante siempre estará a segundos
                        {
                            mostrarRojo = true;
                            salir = true;
                        }
                        break;
                    case 3: //Caducidad + Tiempo



                        if ((DateTime.Now > mant.fechaProximo) || (mant.tiempoRestante < 0))
                        {
                            mostrarRojo = true;
                            salir = true;
                        }
                        break;

                }

                if (salir)
                {
                    break;
                }

            }

            // While the furnace is in maintenance the title always offers to finish it and
            // TieneMantenimiento is true, whatever the colour. Otherwise the title reports whether
            // any maintenance is pending.
            if (!mostrarRojo)
            {
                MantenimientoGridBackgroundRed = false;
                if (Estado.Equals(LangFile.Mantenimiento))
                {
                    MantenimientoGridTitulo = LangFile.FinalizarMantenimiento;
                    TieneMantenimiento = true;
                }
                else
                {
                    MantenimientoGridTitulo = LangFile.NoMantenimientosPendientes;
                    TieneMantenimiento = false;
                }
            }
            else
            {
                MantenimientoGridBackgroundRed = true;
                if (Estado.Equals(LangFile.Mantenimiento))
                {
                    MantenimientoGridTitulo = LangFile.FinalizarMantenimiento;
                    TieneMantenimiento = true;
                }
                else
                {
                    MantenimientoGridTitulo = LangFile.MantenimientosPendientes; //La label de finalizar mantenimiento tiene textos parecidos como finalizar todo el mantenimiento
                    TieneMantenimiento = false;
                }
            }

            // Picks the maintenance the furnace is currently in. With no match the PDF button is
            // hidden and AbrirPDF has nothing to open.
            mantenimientoSeleccionado = mantenimientos.ToList().Find(x => x.id == hornoActual.idMantenimiento);
            //Si entramos en mantenimiento y no es null
            if (mantenimientoSeleccionado != null)
            {
                // The document button appears only during maintenance and only when the entry has
                // a PDF or a link to open.
                if (!String.IsNullOrEmpty(mantenimientoSeleccionado.PDF) || !String.IsNullOrEmpty(mantenimientoSeleccionado.link))
                {
                    if (Estado.Equals(LangFile.Mantenimiento))
                    {
                        MantenimientoPDFIsVisible = true;
                        NombreMantenimiento = mantenimientoSeleccionado.nombreMantenimiento;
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


        }

        /// <summary>
        /// One flag drives the enabled, running and visible state of the maintenance spinner
        /// together.
        /// </summary>
        public void MantenimientoLoadingState(Boolean encendido)
        {
            MantenimientoActIndIsEnabled = encendido;
            MantenimientoActIndIsRunning = encendido;
            MantenimientoActIndIsVisible = encendido;

        }

        #endregion

        #region Acciones botones

        /// <summary>
        /// Clearing the foreground flag makes every running timer return false, and so stop, on its
        /// next tick.
        /// </summary>
        public void onDisappearing()
        {
            IsBusy = false;
            navegacion.setPrimerPlano(false);
        }


        /// <summary>
        /// Entry point each time the screen shows. It loads data, computes times, refreshes
        /// parameters, maintenance and quality, and then starts a new generation of timers. Every
        /// timer stops on its next tick once the screen leaves the foreground or onAppearing runs
        /// again. Any exception only clears IsBusy, so a failed first load starts no timers.
        /// </summary>
        public async void onAppearing()
        {

            try
            {
                IsBusy = true;

                // Set before the load so the timers created below find the screen in the
                // foreground.
                navegacion.setPrimerPlano(true);
                // Awaited so hornoActual exists before calcularTiempos and the timers read it.
                await cargarDatos();
                calcularTiempos(hornoActual);

                MaquinaModel.HMIParametrosClass[] parametros = await maquinasMenuService.getMaquinasParametrosByMaquina(maquinaActual);
                maquinasParametros = parametros;
                ItemsParametros = new ObservableCollection<MaquinaModel.HMIParametrosClass>();


                //Para meter en el item el id del operario que modifica
                foreach (MaquinaModel.HMIParametrosClass item in maquinasParametros)
                {
                    item.fecha = DateTime.Now;
                    item.valorAntiguo = item.valor;
                    item.valor = "";
                    item.idOperario = GlobalObject.UserData.Id;
                    if (item.valor.ToString().Replace(',', '.') == null)
                    {
                        item.valor.ToString();
                    }
                    item.idMaquinas_parametros = item.id;
                    item.guardarActivado = false;
                    item.primeraVez = true;

                    ItemsParametros.Add(item);

                }

                if (maquinasParametros.Length == 0)
                {
                    PolimeroVisible = false;
                }
                else
                {
                    PolimeroVisible = true;

                }


                MantenimientoLoadingState(false);

                // Not awaited, so the maintenance block fills in after onAppearing goes on.
                cargarMantenimientos();

                // Runs one quality check about two seconds after appearing instead of waiting for
                // the one-minute timer.
                cargarPrimeraVezCalidad();

                // Captured by each lambda below; a later increment makes these timers stop.
                int generacion = ++generacionTimers;
                // Device.StartTimer repeats while the callback returns true. The reload is not
                // awaited, so the 10-second cadence does not depend on how long a load takes.
                Device.StartTimer(new TimeSpan(0, 0, 10), () =>
                {
                    if (!navegacion.getPrimerPlano() || generacion != generacionTimers)
                    {
                        return false;
                    }
                    else
                    {
                        cargarDatos();
                        return navegacion.getPrimerPlano();
                    }
                });

                Device.StartTimer(new TimeSpan(0, 2, 0), () =>
                {
                    if (!navegacion.getPrimerPlano() || generacion != generacionTimers)
                    {
                        return false;
                    }
                    else
                    {
                        calcularTiempos(hornoActual);
                        return navegacion.getPrimerPlano();
                    }
                });

                Device.StartTimer(new TimeSpan(0, 0, 10), () =>
                {
                    if (!navegacion.getPrimerPlano() || generacion != generacionTimers)
                    {
                        return false;
                    }
                    else
                    {
                        cargarMantenimientos();
                        return navegacion.getPrimerPlano();
                    }
                });

                // Also stops for good if primeraVez is still true, which happens only when
                // cargarDatos failed before its unjustified-stops block.
                Device.StartTimer(new TimeSpan(0, 0, 30), () =>
                {
                    if (primeraVez)
                    {
                        return false;
                    }
                    if (!navegacion.getPrimerPlano() || generacion != generacionTimers)
                    {
                        return false;
                    }
                    else
                    {
                        getParadasNoJustificadas();
                        return navegacion.getPrimerPlano();
                    }
                });

                Device.StartTimer(new TimeSpan(0, 1, 0), () =>
                {
                    if (primeraVez)
                    {
                        return false;
                    }
                    if (!navegacion.getPrimerPlano() || generacion != generacionTimers)
                    {
                        return false;
                    }
                    else
                    {
                        comprobarNumValoresCalidad();
                        return navegacion.getPrimerPlano();
                    }
                });
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Bonos

        /// <summary>
        /// Refreshes the unjustified stops and decides whether to show the losses block or open the
        /// losses page. When losses are disabled on the machine, the block stays hidden. With
        /// pending stops and the screen in front, the block is hidden and the losses page may be
        /// pushed. With none pending, the block shows the count.
        /// </summary>
        public async void getParadasNoJustificadas()
        {
            listaParadasNoJustificadas = await _maquinaService.Get_paradasNoJustificadas(maquinaActual, DateTime.Now, "");

            if (!hornoActual.perdidas_hmi)
            {
                BloqueBonosIsVisible = false;
            }
            else
            {

                if (listaParadasNoJustificadas.data.Count > 0 && navegacion.getPrimerPlano())
                {
                    BloqueBonosIsVisible = false;

                    if (Justificar_paradas_app && !alertaParadasNoJustificadasAbierto)
                    {
                        ComprobarPerdidas();
                    }

                }
                else
                {
                    CantidadBonos = listaParadasNoJustificadas.data.Count;
                    BloqueBonosIsVisible = true;
                }
            }
        }
        #endregion

        #region Calidad

        /// <summary>
        /// Updates the quality highlight and the countdown to the next quality check. The highlight
        /// part runs only when the furnace has a serial number, and it also sets
        /// navegacion.calidadPorInputar. The countdown part swallows every exception, including one
        /// from a null hornoActual.
        /// </summary>
        private async void comprobarNumValoresCalidad()
        {

            if (!String.IsNullOrEmpty(hornoActual?.numeroSerieHP))
            {

                int numValoresCalidad = await _maquinaService.getNumValoresCalidad(hornoActual.idOperacion, hornoActual.numeroSerieHP);

                BloqueCalidadIsVisible = true;
                CalidadVisible = hornoActual.calidad_hmi;
                if (hornoActual.operacionCalidad && numValoresCalidad > 0)
                {
                    if ((hornoActual.numValoresGuardadosCalidad == 0 && hornoActual.numValoresValidadosCalidad == 0) || hornoActual.numValoresGuardadosCalidad != hornoActual.numValoresValidadosCalidad)
                    {
                        BloqueCalidadBackgroundColor = false;
                        navegacion.calidadPorInputar = true;
                    }
                    else
                    {
                        BloqueCalidadBackgroundColor = true;
                        navegacion.calidadPorInputar = false;
                    }
                }
                else
                {
                    BloqueCalidadBackgroundColor = true;
                    navegacion.calidadPorInputar = false;
                }
            }


            //Parte del tiempo
            try
            {
                // Each returned value is an interval in seconds. The countdown goes to the nearest
                // next multiple of any interval above the current lot time.
                List<int> tiempo = await _calidadService.Get_Tiempo_Calidad(hornoActual.idOperacion);
                int menor = 999999999;
                int resta;
                TiempoCalidadVisible = false;
                foreach (int x in tiempo)
                {
                    TiempoCalidadVisible = true;
                    // Next multiple of x strictly above tiempoLote. Example: lot 250 s and
                    // interval 100 give floor(2.5) + 1 = 3, so 300 and a remainder of 50 s. An
                    // interval of 0 makes the decimal division throw, and the catch skips the
                    // countdown.
                    int mult = ((int)Math.Floor((decimal)tiempoLote / x) + 1) * x;
                    if (mult <= 0)
                    {
                        resta = x - tiempoLote;
                    }
                    else
                    {
                        resta = mult - tiempoLote;
                    }
                    
                    menor = Math.Min(menor, resta);
                }
                // An empty interval list leaves the sentinel in place, so the countdown shows zero
                // and TiempoCalidadVisible stays false.
                if (menor == 999999999)
                {
                    menor = 0;
                }

                TimeSpan time = new TimeSpan(0, 0, menor);

                // Days are folded into the hour field. Example: 90061 s is 1 d 1 h 1 min 1 s,
                // shown as "25:01:01".
                TiempoCalidadRestante = (time.Days * 24 + time.Hours).ToString() + ":" + time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// async void with a fixed two-second delay, so onAppearing carries on without waiting for
        /// it.
        /// </summary>
        private async void cargarPrimeraVezCalidad()
        {
            await Task.Delay(2000);
            comprobarNumValoresCalidad();
        }

        #endregion

        #region RellenoDatosMaquinas

        /// <summary>
        /// Fills counts, hourly rates and euro figures, then chooses real state time or placeholder
        /// times depending on TieneOperacion.
        /// </summary>
        private void cargarDatosPanelCentral (HornoInduccion hornoActual)
        {
            //Cargamos los datos de la maquina en el panel central            
            PiezasHechas = hornoActual.cuantasHechas;
            PiezasTotal = hornoActual.cantidad;
            // The icon changes once the euros-per-hour percentage passes 100.
            if (hornoActual.porcentaje_euros_hora <= 100)
            {
                IconoPorcentaje = "&#xe957;";
            }
            else
            {
                IconoPorcentaje = "&#xe958;";
            }
            EurosHoraPorcentajeFormateado = hornoActual.porcentaje_euros_hora.ToString() + "%";
            EurosHoraPorcentaje = hornoActual.porcentaje_euros_hora;
            PiezasHora = hornoActual.piezas_hora;
            // Estimated hours for the whole order: execution time per piece times quantity, plus
            // preparation, in seconds divided by 3600. Example: 36 s each for 100 pieces with no
            // preparation is 1 h, so the estimated rate is floor(100 / 1) = 100 pieces per hour.
            double tiempoEstimadoPiezasOF = ((hornoActual.tiempoEstimadoEjecucion * hornoActual.cantidad) + hornoActual.tiempoEstimadoPreparacion) / 3600;
            // Estimates under 0.1 h (360 s) give an estimated rate of zero, and the later checks
            // on PiezasHoraEstimado treat zero as unknown.
            if (tiempoEstimadoPiezasOF < 0.1)
            {
                PiezasHoraEstimado = 0;
            }
            else
            {
                PiezasHoraEstimado = Math.Floor(hornoActual.cantidad / tiempoEstimadoPiezasOF);
            }

            // Rounded to two decimals. Example: 12.5 pieces/h at cost 0.333 is 4.1625, times 100
            // is 416.25, rounded to 416, giving 4.16.
            EurosHora = Math.Round(PiezasHora * hornoActual.coste * 100) / 100;
            EurosHoraEstimado = Math.Round(PiezasHoraEstimado * hornoActual.coste * 100) / 100;

            if (TieneOperacion)
            {
                calcularTiempoEstado(hornoActual);
            }
            else
            {
                // Without an operation every time and percentage field gets placeholder text and
                // the chart shows 0 against 100.
                establecerLosTiempos();
            }

        }

        private void cargarDatosPieza(HornoInduccion hornoActual)
        {

            NumeroOF = hornoActual.of;
            Cliente = hornoActual.cliente;
            Pieza = hornoActual.pieza;
            Parte = hornoActual.nombreParte;
            NombreOperacion = hornoActual.nombreOperacion;
            Colada = hornoActual.coladaHP;
            Lote = hornoActual.loteHP;
            NumeroSerie = hornoActual.numeroSerieHP;
        }

        /// <summary>
        /// Rebuilds the cycle list in place instead of replacing the collection, so the bound list
        /// gets its change notifications. Each entry is a new object with the cycle time formatted
        /// as HH:mm:ss.
        /// </summary>
        private void cargarDatosCiclos(CiclosRecetas[] recetaCiclo)
        {
            ListaCiclosRecetas.Clear();

            int piezas = 0;
            foreach (CiclosRecetas item in recetaCiclo)
            {
                int numeroCiclo = item.numeroCiclo;
                string tiempoCiclo = formatoHHmmSS(item.tiempoCiclo);
                DateTime fecha = item.fechaHora;
                bool cicloCortado = item.cicloCortado;
                piezas = piezas + item.piezas;
                string piezasAcumuladas = item.piezas.ToString();

                CiclosRecetas temporal = new CiclosRecetas
                {
                    numeroCiclo = numeroCiclo,
                    tiempoCicloFormatoHoras = tiempoCiclo,
                    fechaHora = fecha,
                    cicloCortado = cicloCortado,
                    piezasAcumuladas = piezasAcumuladas
                };

                ListaCiclosRecetas.Add(temporal);

            }

        }


        /// <summary>
        /// Splits seconds into hours, minutes and seconds with integer division. Example: 3725
        /// gives 1 h, 2 min and 5 s, shown as "01:02:05". Hours are not capped at 24, so 90000 s
        /// shows as "25:00:00".
        /// </summary>
        private string formatoHHmmSS(int segundos)
        {

            int num = segundos;

            int horas = num / 3600;

            int minutos = (num - (horas * 3600)) / 60;

            int restantes = num - ((horas * 3600) + (minutos * 60));

            return addZero(horas) + ":" + addZero(minutos) + ":" + addZero(restantes);
        }

        /// <summary>
        /// Example: 90000 s is 1 day and 3600 s left over, shown as "1d 01h"; leftover minutes are
        /// dropped.
        /// </summary>
        private string formatoDHH(int segundos)
        {

            int num = segundos;

            int dias = num / 86400;

            int horas = ((num - (dias * 86400)) / 3600);

            return dias.ToString() + "d " + addZero(horas) + "h";
        }

        /// <summary>
        /// Pads only one-character numbers, so 5 becomes "05" while 12 and 100 stay as they are.
        /// </summary>
        private string addZero(int number)
        {
            if (number.ToString().Length == 1)
            {
                return "0" + number.ToString();
            }

            return number.ToString();
        }

        /// <summary>
        /// Runs on appearing and every two minutes. calcularTiempoLote is async void, so the lot
        /// time and deviation may arrive after the percentage and estimate steps have finished.
        /// </summary>
        private void calcularTiempos(HornoInduccion hornoActual)
        {
            
            

            calcularTiempoEstado(hornoActual);    //Tiempo en el estado actual
            calcularTiempoLote(hornoActual);
            calcularPorcentajeLote(hornoActual);
            calcularEstimadoYFin(hornoActual);
        }

        private void establecerLosTiempos()
        {
            PorcentajeLote = "-";
            Data = GetCategoricalData(0, 100);
            ActualLote = "--:--:--";
            Desviacion = "+00:00:00";

            TiempoEstimadoHHmmSS = "--:--:--";
            FinPrevistoHHmmSS = "--:--:--";
            DesviacionFinPrevisto = "+00:00:00";
            PorcentajeDesviacionGrafico = 0;
            PorcentajeDesviacionGraficoRojo = 0;
        }

        /// <summary>
        /// Elapsed time in the current state, measured against the server clock in the record
        /// rather than the device clock.
        /// </summary>
        private void calcularTiempoEstado(HornoInduccion hornoActual)
        {

            
            DateTime fechaOrig = hornoActual.fecha;
            DateTime ahora = hornoActual.horaServidor;

            int segundos = (int)(ahora - fechaOrig).TotalSeconds;


            TiempoEstado = formatoHHmmSS(segundos);

        }

        /// <summary>
        /// A positive result means the lot is still under the per-piece estimate and gets a "-"
        /// sign. Example: estimate 600 and lot 450 show "-00:02:30", while lot 700 shows
        /// "+00:01:40". Equal times show "+00:00:00".
        /// </summary>
        private void calcularDesviacion(HornoInduccion hornoActual, int tiempo)
        {

            int estimado = hornoActual.tiempoEstimadoEjecucion;
            
            int desviacion = estimado - tiempo;
            if (desviacion > 0)
            {
                Desviacion = "-" + formatoHHmmSS(desviacion);
            }
            else
            {

                Desviacion = "+" + formatoHHmmSS((-1) * desviacion);
            }

        }

        /// <summary>
        /// Takes the lot time from the first cargar_tiempos entry and also stores it in tiempoLote
        /// for the quality countdown. With an empty result the display shows zero, and tiempoLote
        /// keeps its previous value.
        /// </summary>
        private async void calcularTiempoLote(HornoInduccion hornoActual)
        {


            hanPasadoTiempo(hornoActual.fecha, hornoActual.horaServidor, hornoActual.tiempoAcumuladoOperacion);
            
            ObservableCollection<TiempoMaquina> tiempos = await _maquinasService.cargar_tiempos(hornoActual.id.ToString());
            int aux = 0;
            if (tiempos.Count > 0)
            {
                aux = tiempos[0].tiempoLote;
                tiempoLote = tiempos[0].tiempoLote;
            }

            ActualLote = formatoHHmmSS(aux);

            calcularDesviacion(hornoActual, aux);
        }

        private void calcularPorcentajeLote(HornoInduccion hornoActual)
        {
            // Elapsed seconds: the absolute gap between the record's date and the server time,
            // plus the operation's accumulated seconds. This is then measured against the
            // per-piece estimate.
            int hanPasado = (int)Math.Floor(Math.Abs((hornoActual.fecha - hornoActual.horaServidor).TotalSeconds) + hornoActual.tiempoAcumuladoOperacion);
            // Passing true for the limit keeps the percentage at or below 100, so the remainder
            // slice of the chart stays non-negative.
            double porcentaje = calcularPorcentaje(hanPasado, 100, hornoActual.tiempoEstimadoEjecucion, 1, true);
            PorcentajeLote = porcentaje.ToString() + "%";
            Data = GetCategoricalData(Convert.ToInt32(porcentaje), 100 - (Convert.ToInt32(porcentaje)));

            
        }

        /// <summary>
        /// The first slice is labelled "Ejecucion" and the second "Empty"; callers pass values that
        /// add up to 100.
        /// </summary>
        private static ObservableCollection<MaquinasModel.CategoricalData> GetCategoricalData(int v1, int v2)
        {

            var data = new ObservableCollection<MaquinasModel.CategoricalData>
            {
                        new MaquinasModel.CategoricalData
                        {
                            Category = "Ejecucion",
                            Value = v1
                        },
                        new MaquinasModel.CategoricalData
                        {
                            Category = "Empty",
                            Value = v2
                        }
            };
            return data;
        }

        private double hanPasadoDias(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            double hanPasado = (Math.Abs((ahora - fechaOrig).TotalSeconds) + tiempo);
            return Math.Floor(hanPasado / (60 * 60 * 24));
        }

        private String hanPasadoTiempo(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            double hanPasado = (Math.Abs((fechaOrig - ahora).TotalSeconds) + tiempo);
            Int64 horas = ((int)Math.Floor(hanPasado / (60 * 60))) % 24;

            double resto = hanPasado - (horas * 60 * 60);
            Int64 minutos = ((int)Math.Floor(resto / 60)) % 60;

            Int64 segundos = ((int)Math.Floor((resto - (minutos * 60)) / 60)) % 60;

            String texto = "";
            if (horas < 10)
            {
                texto = texto + "0" + horas;
            }
            else
            {
                texto = texto + horas;
            }

            texto = texto + ":";

            if (minutos < 10)
            {
                texto = texto + "0" + minutos;
            }
            else
            {
                texto = texto + minutos;
            }

            texto = texto + ":";

            if (segundos < 10)
            {
                texto = texto + "0" + segundos;
            }
            else
            {
                texto = texto + segundos;
            }

            return texto;
        }

        /// <summary>
        /// Returns valor as a share of de, scaled to sobre and floored at zero. When de is zero it
        /// returns sobre if valor is positive and the limit is on, and zero otherwise.
        /// </summary>
        private double calcularPorcentaje(int valor, int sobre, int de, int decimales, Boolean limitado)
        {

            double numero = 0;
            if (de != 0)
            {
                int aux = 10 ^ decimales;
                double length = (valor * sobre * aux) / de;
                length = (Math.Round(length));
                if (length > ((sobre * aux)) && limitado)
                {
                    length = (sobre * aux);
                }

                numero = Math.Round(length / aux);
            }
            else
            {
                if (valor > 0 && limitado)
                {
                    numero = (sobre);
                }
                else if (!limitado)
                {
                    numero = -1;
                }

            }

            if (numero < 0)
            {
                numero = 0;
            }
            return numero;
        }




        /// <summary>
        /// Fills the estimated time, the expected finish and the rate comparison shown in the
        /// deviation bar.
        /// </summary>
        private void calcularEstimadoYFin(HornoInduccion hornoActual)
        {
            int estimado = hornoActual.tiempoEstimadoEjecucion;
            TiempoEstimadoHHmmSS = formatoHHmmSS(estimado);

            int finPrevisto = -1;
            if (hornoActual.piezas_hora != 0)
            {
                // Remaining pieces over the real hourly rate, in seconds. Example: 100 ordered, 40
                // done and 30 per hour give 60 × 3600 / 30 = 7200 s, shown as "02:00:00". A zero
                // rate leaves the sentinel -1, which shows as dashes.
                finPrevisto = (int)((hornoActual.cantidad - hornoActual.cuantasHechas) * 3600 / hornoActual.piezas_hora);
            }
            if (finPrevisto != -1)
            {

                FinPrevistoHHmmSS = formatoHHmmSS(finPrevisto);
            }
            else
            {
                FinPrevistoHHmmSS = "--:--:--";
            }

            if (PiezasHoraEstimado != 0)
            {

                int desviacion = (int)((hornoActual.cantidad - hornoActual.cuantasHechas) / PiezasHoraEstimado);
                DesviacionFinPrevisto = '+' + formatoHHmmSS(desviacion);
            }
            else
            {

                DesviacionFinPrevisto = "0";
            }


            if (PiezasHoraEstimado != 0)
            {
                // Real rate as a percentage of the estimate, capped at 100, with red showing the
                // shortfall. Example: 45 against 60 gives 75 with 25 red.
                PorcentajeDesviacionFinPrevisto = (int)(PiezasHora * 100 / PiezasHoraEstimado);
                if (PorcentajeDesviacionFinPrevisto > 100)
                {
                    PorcentajeDesviacionFinPrevisto = 100;
                }
                PorcentajeDesviacionGraficoRojo = 100 - PorcentajeDesviacionFinPrevisto;
                PorcentajeDesviacionFinPrevistoFormato = porcentajeDesviacionFinPrevisto.ToString() + "%";


            }
            else
            {

                PorcentajeDesviacionFinPrevisto = -1;
            }
            // With no estimated rate the bar is drawn fully green with no red.
            if (PorcentajeDesviacionFinPrevisto == -1)
            {
                PorcentajeDesviacionGrafico = 100;
                PorcentajeDesviacionGraficoRojo = 0;
            }

        }

        #endregion

        #region Click Acciones
        /// <summary>
        /// Moves to the next operation. When the furnace uses lots and does not ask for a serial
        /// number, whatever solicitar_Colada holds, it only opens the count popup. Otherwise it
        /// finishes the current operation and, only if that succeeds, assigns the next one,
        /// carrying over the current cast, lot and serial number.
        /// </summary>
        private async void siguienteOperacion()
        {
            foto64 = "";
            IsBusy = true;
            // Ids and piece data are copied before the service calls, so the assignment uses the
            // values from before the operation was finished.
            int idOperacionActual = hornoActual.idOperacion;
            int idOperacionSiguiente = hornoActual.existeSiguiente;

            string colada = hornoActual.coladaHP;
            string lote = hornoActual.loteHP;
            string numeroSerie = hornoActual.numeroSerieHP;

            if ((hornoActual.usa_Lotes && !(hornoActual.solicitar_N_Serie) && !(hornoActual.solicitar_Colada)) ||
                                             (hornoActual.usa_Lotes && !(hornoActual.solicitar_N_Serie) && hornoActual.solicitar_Colada))
            {
                Popup_conteoOpen = true;
                hayPopUpAbierto = true;
            }
            else
            {
                DatosMaquina datos = new DatosMaquina(hornoActual);

                if (await maquinasMenuService.FinalizarOperacion_Ejecutar(1, 0, 0, datos))
                {
                    await maquinasMenuService.AsignarOF_ejecutar(idOperacionActual, idOperacionSiguiente, colada, lote, numeroSerie, datos);
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Asks for confirmation, then scraps a piece of the current operation while a spinner
        /// runs. The spinner is switched off only when the service returns 0 or 1.
        /// </summary>
        public async void AchatarrarPieza()
        {
            foto64 = "";
            Boolean answer = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroAchatarrar, LangFile.Aceptar, LangFile.Cancelar);

            if (answer)
            {
                AchatarrarActIndIsEnabled = true;
                AchatarrarActIndIsRunning = true;

                int result = await maquinasMenuService.achatarrarPieza(hornoActual.idHistoricoOperaciones, hornoActual.puestoOffline, hornoActual.id, hornoActual.idOperacion, hornoActual.idProceso, true);

                if (result == 1 || result == 0)
                {
                    AchatarrarActIndIsEnabled = false;
                    AchatarrarActIndIsRunning = false;
                }

            }
        }

        /// <summary>
        /// With no order (empty or "-"), a furnace in preparation is asked to leave preparation,
        /// and any other goes to order assignment with "preparacion". With an order, it asks to
        /// enter preparation, or to leave it when already in process type 3.
        /// </summary>
        private void clickPreparacion()
        {
            if (String.IsNullOrEmpty(hornoActual.of) || hornoActual.of.Equals("-"))
            {
                if (hornoActual.idProcesos_Tipo == 3)
                {
                    SeguroPrep(false);
                    return;
                }
            }
            if (String.IsNullOrEmpty(hornoActual.of) || hornoActual.of.Equals("-"))
            {
                navegacion.navegarAsignarOF("preparacion");
                return;
            }

            if (hornoActual.idProcesos_Tipo != 3)
            {
                SeguroPrep(true);
                return;
            }
            if (hornoActual.idProcesos_Tipo == 3)
            {
                SeguroPrep(false);
                return;
            }
            Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.NoPreparacion, LangFile.Aceptar);


        }

        /// <summary>
        /// Reloads the machine parameters and opens the parameter popup at two thirds of the page
        /// size. Each item is dated from the server time with a minimum one day earlier, and its
        /// input is reset as in onAppearing.
        /// </summary>
        private async void clickPolimero()
        {
            MaquinaModel.HMIParametrosClass[] parametros = await maquinasMenuService.getMaquinasParametrosByMaquina(maquinaActual);
            maquinasParametros = parametros;
            ItemsParametros = new ObservableCollection<MaquinaModel.HMIParametrosClass>();


            //Para meter en el item el id del operario que modifica
            foreach (MaquinaModel.HMIParametrosClass item in maquinasParametros)
            {
                item.fecha = hornoActual.horaServidor;
                item.fechaMinimo = hornoActual.horaServidor.AddDays(-1);
                item.valorAntiguo = item.valor;
                item.valor = "";
                item.idOperario = GlobalObject.UserData.Id;
                if (item.valor.ToString().Replace(',', '.') == null)
                {
                    item.valor.ToString();
                }
                item.idMaquinas_parametros = item.id;
                item.guardarActivado = false;
                item.primeraVez = true;

                ItemsParametros.Add(item);

            }

            if (maquinasParametros.Length == 0)
            {
                PolimeroVisible = false;
            }
            else
            {
                PolimeroVisible = true;

            }


            ContentContainer_polimerosWidthRequest = (Application.Current.MainPage.Width / 3) * 2;
            ContentContainer_polimerosHeightRequest = (Application.Current.MainPage.Height / 3) * 2;
            PopUpPolimeroIsOpen = true;

        }

        /// <summary>
        /// Resetting primeraVez makes the next opening skip the first activarGuardar call again.
        /// </summary>
        private void cerrarPolimero()
        {
            PopUpPolimeroIsOpen = false;
            foreach (MaquinaModel.HMIParametrosClass item in ItemsParametros)
            {
                item.primeraVez = true;
            }
        }

        private void cerrarPopUpPolimero()
        {
            PopUpPolimeroAvisoIsOpen = false;
        }

        /// <summary>
        /// The first call for an item only clears its primeraVez flag, so the first notification
        /// after loading never enables saving. After that, saving is enabled exactly when the
        /// parameter reports itself valid.
        /// </summary>
        private void activarGuardar(MaquinaModel.HMIParametrosClass param)
        {
            foreach (MaquinaModel.HMIParametrosClass item in ItemsParametros)
            {
                if (item.id == param.id && !param.primeraVez)
                {
                    if (param.isValido)
                    {
                        item.guardarActivado = true;
                    }
                    else
                    {
                        item.guardarActivado = false;
                    }
                }
                else if (item.id == param.id)
                {
                    item.primeraVez = false;
                }
            }

        }

        /// <summary>
        /// If any parameter's last recorded date (parsed from text) is later than the time the list
        /// was loaded, it opens a warning popup instead of saving and keeps the parameter for
        /// insertarParametro. Otherwise it saves at once.
        /// </summary>
        private void comprobarParametros(MaquinaModel.HMIParametrosClass param)
        {
            foreach (MaquinaModel.HMIParametrosClass item in ItemsParametros)
            {
                if (DateTime.Parse(item.ultimaFecha) > item.fecha)
                {
                    ContentContainer_observacionesWidthRequest = Application.Current.MainPage.Width / 3;
                    ContentContainer_observacionesHeightRequest = Application.Current.MainPage.Height / 3;
                    PopUpPolimeroAvisoIsOpen = true;
                    // Written to the field directly, so no change notification is raised;
                    // insertarParametro reads it through the property when called with null.
                    parametroActual = param;

                    return;
                }
            }
            insertarParametro(param);


        }

        /// <summary>
        /// Closes the warning popup and saves the parameter only if its save flag is on. The
        /// matching item's flag is cleared before the await, and the loop ends after the first
        /// match.
        /// </summary>
        private async void insertarParametro(MaquinaModel.HMIParametrosClass param)
        {
            PopUpPolimeroAvisoIsOpen = false;
            if (param == null)
            {
                param = ParametroActual;
            }
            foreach (MaquinaModel.HMIParametrosClass item in ItemsParametros)
            {
                if (item.id == param.id && param.guardarActivado)
                {
                    item.guardarActivado = false;
                    await maquinasMenuService.insertarHMIParametro(param);


                    return;
                }
            }
        }

        /// <summary>
        /// Lets the HornosInduccion page trigger activarGuardar with a parameter and end both
        /// subscriptions with a "dispose" message.
        /// </summary>
        private void subscribe2MessageCenters()
        {



            MessagingCenter.Subscribe<HornosInduccion, MaquinaModel.HMIParametrosClass>(this, "activarGuardar", (sender, args) =>
            {
                activarGuardar(args);
            });

            MessagingCenter.Subscribe<HornosInduccion>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });
        }

        private void unsubscribeFromMessaginCenters()
        {

            MessagingCenter.Unsubscribe<HornosInduccion, MaquinaModel.HMIParametrosClass>(this, "activarGuardar");
            MessagingCenter.Unsubscribe<HornosInduccion>(this, "dispose");


        }

        /// <summary>
        /// While the furnace is in process type 4 (Mantenimiento in cargarDatos), this opens the
        /// popup to finish maintenance. Otherwise it opens the maintenance list with a new view
        /// model built on empty machine data.
        /// </summary>
        private void irAMantenimientos()
        {
            if (hornoActual.idProcesos_Tipo == 4)
            {
                ContentContainer_terminarMantenimientoWidthRequest = (Application.Current.MainPage.Width / 3) * 2;
                ContentContainer_terminarMantenimientoHeightRequest = (Application.Current.MainPage.Height / 3) * 2;
                PopUpTerminarMantenimientoIsOpen = true;

            }
            else
            {
                MaquinaModel.MaquinaData maquDatos = new MaquinaModel.MaquinaData();
                Maquina.MaquinaViewModel modelo = new Maquina.MaquinaViewModel(maquDatos);
                navegacion.navegarMantenimientos(modelo);
            }
        }


        private void cerrarPopUpTerminarMantenimiento()
        {
            PopUpTerminarMantenimientoIsOpen = false;
            ObservacionMantenimiento = "";

        }

        /// <summary>
        /// The observation string is passed before the field is cleared, so clearing does not
        /// change what SeguroMant receives. SeguroMant is not awaited, so the popup closes while
        /// the confirmation dialog is still shown.
        /// </summary>
        private void terminarMantenimiento()
        {
            SeguroMant(ObservacionMantenimiento);
            ObservacionMantenimiento = "";
            PopUpTerminarMantenimientoIsOpen = false;
        }

        /// <summary>
        /// The maintenance state ends only after the user confirms; cancelling leaves it unchanged.
        /// </summary>
        public async void SeguroMant(string motivoMantenimiento)
        {
            Boolean answer = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarMant, LangFile.Aceptar, LangFile.Cancelar);
            if (answer)
            {

                MantenimientoLoadingState(false);
                estadoStop(motivoMantenimiento);
            }
        }

        /// <summary>
        /// Ends the current state by sending a stopped state with the user's observation as the
        /// reason. The result is not checked and the screen is not reloaded here; the 10-second
        /// timer picks up the change.
        /// </summary>
        private async void estadoStop(string motivoMantenimiento = "")
        {
            DateTime fechaOriginal = new DateTime(1950, 1, 1, 0, 0, 0);   //Aunque no es un evento desde offline, debemos mandar una hora original para que al pasar del servidor a GMT0 no se quede con la hora cambiada

            await maquinasMenuService.terminarEstado(hornoActual.id, "-1", LangFile.Parada, fechaOriginal, DateTime.Now, hornoActual.idOperacion.ToString(), "-1", hornoActual.idProceso.ToString(), hornoActual.nombrePrograma, hornoActual.puestoOffline, idMantenimientoPredefinido.ToString(), DateTime.Now, 4, hornoActual.idOperacionManual, motivoMantenimiento);
        }

        /// <summary>
        /// Opens the selected maintenance's document. The order of checks is a route handled by
        /// gestionarRuta, then an error when there is no PDF and no link, then the link if present,
        /// then the named PDF. A null selection throws and is reported with the same open error.
        /// IsBusy is cleared on every path.
        /// </summary>
        public async void AbrirPDF()
        {
            IsBusy = true;
            try
            {

                itemMantenimiento mant = mantenimientoSeleccionado;
                if (mant.esRuta)
                {
                    gestionarRuta(mant);
                    IsBusy = false;
                    return;
                }


                if (String.IsNullOrEmpty(mant.PDF) && String.IsNullOrEmpty(mant.link))
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                    IsBusy = false;
                    return;
                }

                if (!String.IsNullOrEmpty(mant.link))
                {
                    await Xamarin.Essentials.Launcher.OpenAsync(new Uri(mant.link));
                    IsBusy = false;
                    return;
                }

                if (String.IsNullOrEmpty(mant.PDF))
                {
                    IsBusy = false;
                    return;
                }


                // The PDF name is first resolved to a file name; an empty result stops with an
                // error before any download.
                PDF PDF = new PDF(mant.PDF);
                string nombreFichero = await PDF.obtenerMantenimiento();
                if (string.IsNullOrEmpty(nombreFichero))
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorObtenerPdf, LangFile.Aceptar);
                    IsBusy = false;

                    return;
                }

                PDF.DowndLoadAndExecutePDF(nombreFichero);
                IsBusy = false;
            }
            catch (Exception exp)
            {
                System.Console.WriteLine(exp.Message);
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                IsBusy = false;
            }
        }

        /// <summary>
        /// A directory route opens the document manager modally at that path. A file route resolves
        /// an SMB node and downloads and opens it under its own name. Neither call is awaited.
        /// </summary>
        public async void gestionarRuta(itemMantenimiento mantenimiento)
        {
            if (mantenimiento.esDir)
            {


                GestorDocumental gestorDocumental = new GestorDocumental(new DatosMaquina(), "", mantenimiento.nombreRuta);

                Application.Current.MainPage.Navigation.PushModalAsync(gestorDocumental, false);
            }
            else
            {
                GesDocHelper gesDoc = new GesDocHelper();
                EzSmb.Node nodo = await gesDoc.obternerNodo(mantenimiento.nombreRuta);

                gesDoc.DowndLoadAndExecute(nodo, nodo.Name);
            }
        }

        /// <summary>
        /// Three cases in order: a photo already cached in foto64 is shown, a photo stored for the
        /// operation is fetched and cached, and with neither the camera opens.
        /// </summary>
        public async void handle_camara_click()
        {
            if (!String.IsNullOrEmpty(foto64))
            {
                var imageBytes = Convert.FromBase64String(foto64);

                Imagen_De_PopUpSource = ImageSource.FromStream(() => new System.IO.MemoryStream(imageBytes));
                PopUpFotoIsOpen = true;
                hayPopUpAbierto = true;
            }
            else if (hornoActual.hayFotoOperacion && String.IsNullOrEmpty(foto64))
            {
                foto64 = await maquinasMenuService.solicitarImagenOperacion(hornoActual.idHistoricoOperaciones);
                // Convert.FromBase64String throws on a reply that is not Base64, and this async
                // void method has no catch around it.
                var imageBytes = Convert.FromBase64String(foto64);

                Imagen_De_PopUpSource = ImageSource.FromStream(() => new System.IO.MemoryStream(imageBytes));
                PopUpFotoIsOpen = true;
                hayPopUpAbierto = true;
            }
            else
            {
                FotoCamara();
            }

        }

        /// <summary>
        /// Takes a photo, caches it as Base64, switches the screen to the image block, and then
        /// uploads it for the current operation. The screen switches before the upload, so a failed
        /// upload only shows an error and the local image stays. A cancelled capture returns null
        /// and changes nothing.
        /// </summary>
        private async void FotoCamara()
        {
            try
            {
                await Plugin.Media.CrossMedia.Current.Initialize();
                if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable ||
                    !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.mensaje, "El dispositivo no soporta esta función ", "Ok");
                    return;
                }
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "myImage.jpg"
                });
                myMediaFile = file;
                if (myMediaFile == null)
                    return;
                System.IO.Stream stream = myMediaFile.GetStream();
                var bytes = new byte[stream.Length];
                await stream.ReadAsync(bytes, 0, (int)stream.Length);
                foto64 = Convert.ToBase64String(bytes);

                BloqueImagenOperacionCamaraIsVisible = false;
                BloqueImagenOperacionImagenIsVisible = true;
                hornoActual.hayFotoOperacion = true;


                if (await maquinasMenuService.uploadImage(myMediaFile, hornoActual.idHistoricoOperaciones) < 0)
                {
                    await Application.Current.MainPage.DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                }

            }
            catch (Exception)
            {
            }
        }


        public async void handle_cerrar_imagen()
        {
            PopUpFotoIsOpen = false;

        }

        /// <summary>
        /// Closes the viewer and opens the camera. The new photo replaces foto64 and is uploaded by
        /// FotoCamara.
        /// </summary>
        public async void Btn_Reemplazar_Foto()
        {
            PopUpFotoIsOpen = false;
            hayPopUpAbierto = false;
            FotoCamara();



        }

        /// <summary>
        /// Clears the local photo and restores the camera block first, then deletes the stored
        /// image on the server without checking the result.
        /// </summary>
        public async void Btn_Eliminar_Foto()
        {
            myMediaFile = null;
            foto64 = "";
            PopUpFotoIsOpen = false;
            hayPopUpAbierto = false;
            BloqueImagenOperacionCamaraIsVisible = true;
            BloqueImagenOperacionImagenIsVisible = false;
            await maquinasMenuService.eliminarImagenOperacion(hornoActual.idHistoricoOperaciones);
        }

        /// <summary>
        /// The observation popup is sized to a third of the current page in each direction.
        /// </summary>
        public void handle_observacion_click()
        {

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
        /// <summary>
        /// Clearing the foreground flag first lets the timers stop before the page is popped. On
        /// iOS a "volviendoAtras" message is sent as well.
        /// </summary>
        private void IrAMaquinas()
        {
            navegacion.setPrimerPlano(false);
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send<HornosInduccionViewModel>(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync(false);

        }



        /// <summary>
        /// With poner true it enters preparation, and with false it leaves it. When preparation
        /// time is distributed and operations can be assigned on the HMI, both directions open the
        /// distribution page instead of changing state here. Successful state changes reload
        /// through onAppearing, which starts a new timer generation. Failures are reported on the
        /// main thread.
        /// </summary>
        public async void SeguroPrep(Boolean poner)
        {
            if (poner)
            {
                if (!hornoActual.distribuirTiempoPreparacion)
                {
                    Boolean answer = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroPonerPrep, LangFile.Aceptar, LangFile.Cancelar);

                    if (answer)
                    {
                        DateTime fechaOriginal = new DateTime(1950, 1, 1, 0, 0, 0);
                        DateTime dateNow = DateTime.Now;

                        // This path identifies the furnace by idMaquina through
                        // maquinasMenuService, while the one below uses hornoActual.id through
                        // _maquinaService. Both treat a result of 1 as success.
                        if (await maquinasMenuService.asignarEstado(hornoActual.idMaquina, "3", LangFile.Preparacion, fechaOriginal, dateNow, hornoActual.idOperacion.ToString(), "-1", "-1", hornoActual.nombrePrograma, hornoActual.puestoOffline, "0", dateNow, 4, false) == 1)
                        {
                            onAppearing();
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionIni, LangFile.Aceptar);
                            });
                        }
                    }
                }
                else
                {

                    //Si estamos en preparacion, tiraremos de la pagina de preparacion multiple para asignar las operaciones que se realizaran.
                    if (hornoActual.asignarOperaciones_hmi)
                    {
                        DistribucionPreparacion distribucionPreparacion = new DistribucionPreparacion(new DatosMaquina(hornoActual), false, false, false);
                        NavigationPage.SetHasNavigationBar(distribucionPreparacion, false);
                        await Application.Current.MainPage.Navigation.PushModalAsync(distribucionPreparacion);
                    }
                    else
                    {
                        //Si la maquina esta configurado para no asignar operaciones en preparacion, no tendremos la pagina de preparacion multiple
                        string mensaje = LangFile.SeguroPonerPrep1;
                        Boolean answer = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, mensaje, LangFile.Aceptar, LangFile.Cancelar);

                        if (answer)
                        {
                            DateTime fechaOriginal = new DateTime(1950, 1, 1, 0, 0, 0);
                            DateTime dateNow = DateTime.Now;


                            if (await _maquinaService.asignarEstado(hornoActual.id, "3", LangFile.Preparacion, fechaOriginal, dateNow, hornoActual.idOperacion.ToString(), "-1", "-1", hornoActual.nombrePrograma, hornoActual.puestoOffline, "0", dateNow, 4) == 1)
                            {
                                onAppearing();
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionIni, LangFile.Aceptar);
                                });
                            }
                        }
                    }

                }

            }
            else
            {
                if (!hornoActual.distribuirTiempoPreparacion)
                {

                    IsBusy = true;
                    // Pending quality values are checked, and the user may be offered the quality
                    // screen, before the confirmation to leave preparation is shown.
                    await ComprobarCalidadTiempo();
                    Boolean answer = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarPrep, LangFile.Aceptar, LangFile.Cancelar);

                    if (answer)
                    {
                        await stopEstadoPreparacion(false);
                    }
                    // Data is reloaded even when the user cancels, so the screen reflects the
                    // current state either way.
                    await cargarDatos();
                    IsBusy = false;
                }
                else
                {

                    if (hornoActual.asignarOperaciones_hmi)
                    {
                        DistribucionPreparacion distribucionPreparacion = new DistribucionPreparacion(new DatosMaquina(hornoActual), true, false, false);
                        NavigationPage.SetHasNavigationBar(distribucionPreparacion, false);
                        await Application.Current.MainPage.Navigation.PushModalAsync(distribucionPreparacion);
                    }
                    else
                    {
                        Boolean answer = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQuitarPrep, LangFile.Aceptar, LangFile.Cancelar);

                        if (answer)
                        {

                            stopEstadoPreparacion(false);
                        }
                    }


                }


            }
        }

        /// <summary>
        /// Sends a stopped state for the furnace with puesto "1" for an offline station and "-1"
        /// otherwise. A result of 1 reloads through onAppearing; anything else shows the
        /// end-of-preparation error.
        /// </summary>
        private async Task stopEstadoPreparacion(Boolean offline)
        {
            //Creamos un registro con el tiempo de preparacion para enviar al servidor
            DateTime fechaOriginal = new DateTime(1950, 1, 1, 0, 0, 0);   //Aunque no es un evento desde offline, debemos mandar una hora original para que al pasar del servidor a GMT0 no se quede con la hora cambiada
            String puesto;

            if (hornoActual.puestoOffline)
            {
                puesto = "1";
            }
            else
            {
                puesto = "-1";
            }

            if (await maquinasMenuService.asignarEstado(hornoActual.idMaquina, puesto, LangFile.Parada, fechaOriginal, DateTime.Now, hornoActual.idOperacion.ToString(), "-1", hornoActual.idProceso.ToString(), hornoActual.nombrePrograma, hornoActual.puestoOffline, idMantenimientoPredefinido.ToString(), DateTime.Now, 4, false) == 1)
            {
                onAppearing();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionFin, LangFile.Aceptar);
                });
            }
        }

        /// <summary>
        /// Creates the time-based quality values for the current operation and reloads the quality
        /// history. If any entry is not yet validated it offers the quality screen. An empty
        /// history counts as nothing pending.
        /// </summary>
        private async Task ComprobarCalidadTiempo()
        {
            DatosMaquina _datosMaquina = new DatosMaquina(hornoActual);
            await _calidadService.Crear_ValoresCalidad_Tiempo(hornoActual.id, hornoActual.idOperacion, hornoActual.numeroSerieHP, hornoActual.coladaHP, hornoActual.loteHP);

            ObservableCollection<ValorHistoricoCalidad> frecuenciaCalidad = await _calidadService.CargarHistoricoValoresCalidad(_datosMaquina);
            bool pendienteValidar = true;
            if (frecuenciaCalidad.FirstOrDefault(f => (f.validada == false)) == null)
            {
                pendienteValidar = false;
            }

            if (pendienteValidar)
            {
                bool answer = await App.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.CotasCalidadPendientes, LangFile.Aceptar, LangFile.Cancelar);
                if (answer)
                {
                    navegacion.navegarCalidad(false, true);
                }
            }
        }

        /// <summary>
        /// Opens the losses page on the main thread unless a popup is open or the user is already
        /// on the losses screen.
        /// </summary>
        public async void ComprobarPerdidas()
        {
            if (hayPopUpAbierto || GlobalObject.estoyEnBonos)
            {
                return;
            }
            try
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    Perdidas perdidas = new Perdidas(new DatosMaquina(hornoActual),false, false, false, false);

                    NavigationPage.SetHasNavigationBar(perdidas, false);


                    Application.Current.MainPage.Navigation.PushModalAsync(perdidas);
                });
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// With solicitar_N_Serie the terminate screen opens while this screen stays in the
        /// foreground. Otherwise onDisappearing runs first, which stops the timers, and the second
        /// flag is false.
        /// </summary>
        private async void AbrirTerminarPararOperacion()
        {
            DatosMaquina datos = new DatosMaquina(hornoActual);
            if (hornoActual.solicitar_N_Serie)
            {
                navegacion.navegarTerminarOperacionAsignacionMultiple(datos, true, true, true, false, false, false, false, false, null, null);
            }
            else
            {
                onDisappearing();
                navegacion.navegarTerminarOperacionAsignacionMultiple(datos, true, false, true, false, false, false, false, false, null, null);
            }
        }
        /// <summary>
        /// Same split as AbrirTerminarPararOperacion, but the first flag is false, which separates
        /// finishing a piece from finishing the operation.
        /// </summary>
        private async void AbrirTerminarPieza()
        {
            DatosMaquina datos = new DatosMaquina(hornoActual);
            if (hornoActual.solicitar_N_Serie)
            {

                navegacion.navegarTerminarOperacionAsignacionMultiple(datos, false, true, true, false, false, false, false, false, null, null);
            }
            else
            {
                onDisappearing();
                navegacion.navegarTerminarOperacionAsignacionMultiple(datos, false, false, true, false, false, false, false, false, null, null);


            }

        }
        private void test(MaquinaModel.HMIParametrosClass parametro = null)
        {

        }

        #endregion

    }
}
