/*
 * Backs the screen where an operator picks a planned OF operation for the current machine and then
 * records that choice. Lists are loaded from Planificado_AsignarOFService in a short mode (corto)
 * or a full mode (todas), filtered by toggles, free text and advanced-search settings, and
 * published whole through GridOF. A choice arrives by command, MessagingCenter message or scanned
 * sticker, may pass through popups or another page that collect colada, lote and serial number,
 * and ends in a dispatch picked by constructor flags. That dispatch reads shared fields
 * (selectedOF, items, colada, lote, Entry_Nserietext), and the message handlers work only after
 * onAppearing registers them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOF_nSerieModel;
using FendaFen.Portable.Models.AsignarOFIndiferidaRequest;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.DistribucionTiempos;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.Paletizado;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using Nito.AsyncEx;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace FendaFen.Portable.ViewModels.Planificado
{
    /// <summary>
    /// Passed as itself into NavegacionMaquina in the constructor, so the navigation helper holds a
    /// reference back to this view model.
    /// </summary>
    public class Planificado_AsignarOF_ViewModel : BaseModel, MaquinaModel
    {
        /// <summary>
        /// Built once in the constructor from a DatosMaquina wrapping maquinaActual; MarcarOF uses
        /// it to open the page that asks for serial number, colada and lote.
        /// </summary>
        public readonly NavegacionMaquina navegacion;
        private readonly Planificado_AsignarOFService _planificado_AsignarOFService;
        private readonly CalidadService _calidadService;
        private readonly AsignarOFIndiferidoService _asignarOFIndiferidoService;
        /// <summary>
        /// Filled only by the "observacionSeleccionada" message from AsignarPerdidas;
        /// volverAMultijustificacion reads its solicitarOperacion, so that message must arrive
        /// before the multijustificación path runs.
        /// </summary>
        private ItemObservacionesTipo observacion;
        private FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maqData;
        /// <summary>
        /// These four flags and perdida are fixed at construction and pick the outcome of every
        /// dispatch, checked in this order: multijustificacion, distribucionPreparacion,
        /// paletizado, justificarPerdida, indiferido, then perdida being non-null, else
        /// AsignarOF_ejecutar. With several set, the earliest in that order wins.
        /// </summary>
        private readonly bool multijustificacion;
        private readonly bool justificarPerdida;
        private readonly bool distribucionPreparacion;
        private readonly bool paletizado;
        /// <summary>
        /// When non-null it supplies fechaInicio and fechaFin to asignarOFPerdidas; its presence
        /// alone selects that path once the earlier flags are false.
        /// </summary>
        private readonly AsignarOfABonosClass perdida;
        /// <summary>
        /// Starts true; AsignarOF_ejecutar copies and clears it, so only the first successful
        /// assignment by this instance pops pages off the modal stack.
        /// </summary>
        private bool primerPlano;

        /// <summary>
        /// Work items whose ids are joined into the assignment request; seleccionarOF adds one
        /// built from maquinaActual.idProceso when the list is empty and no Perdidas page is on the
        /// navigation stack.
        /// </summary>
        public List<ItemAsignOperacionesNew> Seleccionados = new List<ItemAsignOperacionesNew>();
        /// <summary>
        /// Raw colada/lote rows from the service; listaColada keeps the first row per distinct
        /// colada and listaLote the first row per distinct lote within the chosen colada.
        /// GridColada and GridLote show these lists or filtered copies of them.
        /// </summary>
        public ObservableCollection<listaLoteColada> listaLoteColada = new ObservableCollection<listaLoteColada>();
        public ObservableCollection<listaLoteColada> listaLote = new ObservableCollection<listaLoteColada>();
        public ObservableCollection<listaLoteColada> listaColada = new ObservableCollection<listaLoteColada>();
        /// <summary>
        /// Only the value "preparacion" matters: it makes AsignarOF_ejecutar send idProcesosTipo 3
        /// instead of 1. The constructor replaces null with "" so the Equals call there cannot
        /// throw.
        /// </summary>
        private string estado = "";

        /// <summary>
        /// Every command property builds a new Command on each read, so a view gets whichever
        /// instance it reads at binding time; the wrapped methods run without being awaited.
        /// </summary>
        public ICommand Ccorto => new Command(() => corto());
        public ICommand CClick_Label => new Command(() => OnClickLabelVerOperacionesNoRealizables());
        public ICommand CClick_Compatibles => new Command(() => OnClickLabelVerPlanificadosCompatibles());
        public ICommand CPopupColadaLoteDORTALIX_Cancelar_Clicked => new Command(() => PopupColadaLoteDORTALIX_Cancelar_Clicked());
        public ICommand CPopupColadaLoteDORTALIX_Aceptar_Clicked => new Command(() => PopupColadaLoteDORTALIX_Aceptar_Clicked());
        public ICommand COnClickVerColadaLoteTodos_tapped => new Command(() => OnClickVerColadaLoteTodos_tapped());

        public ICommand COnClickVerColadaLoteFinalizados_tapped =>
            new Command(() => OnClickVerColadaLoteFinalizados_tapped());

        public ICommand CPopupNserieColadaLote_Cancelar_Clicked =>
            new Command(() => PopupNserieColadaLote_Cancelar_Clicked());

        public ICommand CPopupNserieColadaLote_Aceptar_Clicked =>
            new Command(() => PopupNserieColadaLote_Aceptar_Clicked());

        public ICommand CCancelar_Popup_Clicked => new Command(() => Cancelar_Popup_Clicked());
        public ICommand CNuevaBusqueda => new Command(() => NuevaBusqueda());
        public ICommand CBusquedaAvanzada => new Command(() => BusquedaAvanzada());
        public ICommand CBuscar_Popup_Clicked => new Command(() => Buscar_Popup_Clicked());
        /// <summary>
        /// Receives the tapped grid row as an OFsResponse and sends it into the same selection path
        /// used by the "selectRow" message.
        /// </summary>
        public ICommand COFSeleccionada => new Command<OFsResponse>((item) => seleccionarOF(item));
        public ICommand CLeerPegatina => new Command(() => leerPegatina());

        /// <summary>
        /// Raised by list loads and assignment paths and lowered at their end or in their catch
        /// blocks, so a failed load still releases the busy indicator.
        /// </summary>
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

        /// <summary>
        /// Set from the inverse of GlobalObject.UserData.OcultarParte in the constructor.
        /// </summary>
        private bool _columnaParteVisible;

        public bool ColumnaParteVisible
        {
            get { return _columnaParteVisible; }
            set
            {
                _columnaParteVisible = value;
                OnPropertyChanged("ColumnaParteVisible");
            }
        }

        private ObservableCollection<OFsResponse> _gridOF;
        private bool _toggleVerOperacionesNoRealizables;
        private bool _toggleVerPlanificadasCompatibles;
        private bool toggleVerOperacionesFinalizadas;
        /// <summary>
        /// FilterGridEntry_text narrows the colada grid and FilterGridEntry_text2 the lote grid;
        /// the second one also becomes the new lote name when the operator confirms a lote that is
        /// not in the grid.
        /// </summary>
        private string _filterGridEntry_text;
        private string _filterGridEntry_text2;
        private ObservableCollection<listaLoteColada> _gridColada;
        private ObservableCollection<listaLoteColada> _gridLote;
        private bool _bloqueGridColadaVisible;
        private bool _bloqueGridLoteVisible;
        /// <summary>
        /// The two sub-popup flags drive PopupIsOpen: every handler that changes them sets
        /// PopupIsOpen to false while either sub-popup is open and to true when both are closed.
        /// </summary>
        private bool _popUpNserieColadaLoteOpen;
        private bool popupIsOpen;
        private bool _popUpColadaLoteDORTALIXOpen;
        private bool _panel_NserieVisible;
        private bool _panel_ColadaVisible;
        private bool _panel_LoteVisible;
        private string _entry_Nserietext;
        private string _entry_Coladatext;
        private string _entry_Lotetext;
        private bool _PopupNserieColadaLote_AceptarEnabled;
        private string _labelColadaSeleccionada_text;

        /// <summary>
        /// Last operation chosen; every dispatch target and every colada/lote query reads it, so it
        /// must be set before any of them runs.
        /// </summary>
        public OFsResponse selectedOF;
        /// <summary>
        /// Work items captured when an operation is marked; AsignarOF_ejecutar joins all their ids
        /// and asignarOFIndiferida passes only the first one.
        /// </summary>
        public List<ItemAsignOperacionesNew> items;
        private bool _ToggleVerColadaLoteTodosToggled;
        private string _BusquedaLabelText;
        private bool _PopUpBusquedaAvanzadaOpen;
        private string _BusquedaAvanzadaEntryText;
        private bool _chck_SoloMaqCompatiblesChecked;
        private bool _chck_MostrarFinalizadasChecked;
        private bool _Buscar_Popup_BtnEnabled;

        /// <summary>
        /// Buscar_Popup_Clicked moves the current text into the Previo field before storing the new
        /// one; filtroCambiado compares the pair to decide whether the full list must be fetched
        /// again.
        /// </summary>
        private string textoBusquedaAvanzadaPrevio = "";
        private string textoBusquedaAvanzada = "";

        /// <summary>
        /// Maps sticker parameter names, matched without regard to case, to the OFsResponse
        /// property names that filtroOperaciones reads by reflection. "fase" maps to "ignorar",
        /// which is skipped when matching, and "nSerie" becomes "numeroSerie". A sticker parameter
        /// whose name is not a key here makes the dictionary lookup in transformarParametro throw.
        /// </summary>
        private Dictionary<string, string> tipoParametro2NombreVariable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase){
                                                                                                            { "of","refOF" },
                                                                                                            { "cliente","Cliente" },
                                                                                                            { "plano","nombrePlano" },
                                                                                                            { "pieza","nombrePieza" },
                                                                                                            { "parte","nombreParte" },
                                                                                                            { "refpieza","refPieza" },
                                                                                                            { "orden","oFsorden" },
                                                                                                            { "secuencia","secuencia" },
                                                                                                            { "fase", "ignorar" },
                                                                                                            { "operacion","nombrePrograma" },
                                                                                                            { "colada","colada" },
                                                                                                            { "nSerie","numeroSerie" },
                                                                                                            { "lote", "lote" }
                                                                                                        }; // Palabras usadas para referirse a parametros debidividos por separador.
        /// <summary>
        /// Current advanced-search settings passed to every getOF call: by default only compatible
        /// machines and no finished operations. The Previo copies feed filtroCambiado.
        /// </summary>
        private bool soloMaqCompatiblesBusquedaAvanzadaPrevio = false;
        private bool soloMaqCompatiblesBusquedaAvanzada = true;
        private bool mostrarFinalizadasBusquedaAvanzadaPrevio = false;
        private bool mostrarFinalizadasBusquedaAvanzada = false;

        /// <summary>
        /// Bound by the grid; each refresh assigns a new collection instead of editing the old one,
        /// so the change notification is what updates the view.
        /// </summary>
        public ObservableCollection<OFsResponse> GridOF
        {
            get { return _gridOF; }
            set
            {
                _gridOF = value;
                OnPropertyChanged("GridOF");
            }
        }

        public bool ToggleVerOperacionesNoRealizables
        {
            get { return _toggleVerOperacionesNoRealizables; }
            set
            {
                _toggleVerOperacionesNoRealizables = value;
                OnPropertyChanged("ToggleVerOperacionesNoRealizables");
            }
        }

        public bool ToggleVerPlanificadasCompatibles
        {
            get { return _toggleVerPlanificadasCompatibles; }
            set
            {
                _toggleVerPlanificadasCompatibles = value;
                OnPropertyChanged("ToggleVerPlanificadasCompatibles");
            }
        }

        public bool ToggleVerOperacionesFinalizadas
        {
            get { return toggleVerOperacionesFinalizadas; }
            set
            {
                toggleVerOperacionesFinalizadas = value;
                OnPropertyChanged("ToggleVerOperacionesFinalizadas");
            }
        }

        public string FilterGridEntry_text
        {
            get { return _filterGridEntry_text; }
            set
            {
                _filterGridEntry_text = value;
                OnPropertyChanged("FilterGridEntry_text");
            }
        }

        public string FilterGridEntry_text2
        {
            get { return _filterGridEntry_text2; }
            set
            {
                _filterGridEntry_text2 = value;
                OnPropertyChanged("FilterGridEntry_text2");
            }
        }

        public ObservableCollection<listaLoteColada> GridColada
        {
            get { return _gridColada; }
            set
            {
                _gridColada = value;
                OnPropertyChanged("GridColada");
            }
        }

        public ObservableCollection<listaLoteColada> GridLote
        {
            get { return _gridLote; }
            set
            {
                _gridLote = value;
                OnPropertyChanged("GridLote");
            }
        }

        public bool BloqueGridColadaVisible
        {
            get { return _bloqueGridColadaVisible; }
            set
            {
                _bloqueGridColadaVisible = value;
                OnPropertyChanged("BloqueGridColadaVisible");
            }
        }

        public bool BloqueGridLoteVisible
        {
            get { return _bloqueGridLoteVisible; }
            set
            {
                _bloqueGridLoteVisible = value;
                OnPropertyChanged("BloqueGridLoteVisible");
            }
        }

        public bool PopUpNserieColadaLoteOpen
        {
            get { return _popUpNserieColadaLoteOpen; }
            set
            {
                _popUpNserieColadaLoteOpen = value;
                OnPropertyChanged("PopUpNserieColadaLoteOpen");
            }
        }

        public bool PopupIsOpen
        {
            get { return popupIsOpen; }
            set
            {
                popupIsOpen = value;
                OnPropertyChanged("PopupIsOpen");
            }
        }

        public bool PopUpColadaLoteDORTALIXOpen
        {
            get { return _popUpColadaLoteDORTALIXOpen; }
            set
            {
                _popUpColadaLoteDORTALIXOpen = value;
                OnPropertyChanged("PopUpColadaLoteDORTALIXOpen");
            }
        }

        public bool Panel_NserieVisible
        {
            get { return _panel_NserieVisible; }
            set
            {
                _panel_NserieVisible = value;
                OnPropertyChanged("Panel_NserieVisible");
            }
        }

        public bool Panel_ColadaVisible
        {
            get { return _panel_ColadaVisible; }
            set
            {
                _panel_ColadaVisible = value;
                OnPropertyChanged("Panel_ColadaVisible");
            }
        }

        public bool Panel_LoteVisible
        {
            get { return _panel_LoteVisible; }
            set
            {
                _panel_LoteVisible = value;
                OnPropertyChanged("Panel_LoteVisible");
            }
        }

        public string Entry_Nserietext
        {
            get { return _entry_Nserietext; }
            set
            {
                _entry_Nserietext = value;
                OnPropertyChanged("Entry_Nserietext");
            }
        }

        public string Entry_Coladatext
        {
            get { return _entry_Coladatext; }
            set
            {
                _entry_Coladatext = value;
                OnPropertyChanged("Entry_Coladatext");
            }
        }

        public string Entry_Lotetext
        {
            get { return _entry_Lotetext; }
            set
            {
                _entry_Lotetext = value;
                OnPropertyChanged("Entry_Lotetext");
            }
        }

        public bool PopupNserieColadaLote_AceptarEnabled
        {
            get { return _PopupNserieColadaLote_AceptarEnabled; }
            set
            {
                _PopupNserieColadaLote_AceptarEnabled = value;
                OnPropertyChanged("PopupNserieColadaLote_AceptarEnabled");
            }
        }

        public string LabelColadaSeleccionada_text
        {
            get { return _labelColadaSeleccionada_text; }
            set
            {
                _labelColadaSeleccionada_text = value;
                OnPropertyChanged("LabelColadaSeleccionada_text");
            }
        }

        /// <summary>
        /// Static, so every instance shares it; each constructor overwrites it with its machine id
        /// and getOF calls use whichever machine was set last.
        /// </summary>
        public static int idMaquina;

        /// <summary>
        /// Its idProcesosTipo is overwritten by AsignarOF_ejecutar before each assignment and then
        /// read by the multijustificación and pérdida requests.
        /// </summary>
        private DatosMaquinaAsignarOF maquinaActual;
        /// <summary>
        /// Filled by the colada/lote popup, the text entries, a scanned sticker or the
        /// "NSerie_Seleccionado" message, and sent with whichever dispatch runs next.
        /// </summary>
        private string lote;
        private string colada;
        private bool indiferido;
        /// <summary>
        /// The list currently loaded (short, full or compatible); NuevaBusqueda filters from this
        /// list rather than fetching again.
        /// </summary>
        public FendaFen.Portable.Models.AsignarOFModel.listadOF OFs;
        /// <summary>
        /// OFsCortas is fetched once and then reused; OFsLargas is fetched again when it is null or
        /// filtroCambiado reports a change; OFsCortasCompatibles is fetched each time the
        /// compatibles toggle is switched on.
        /// </summary>
        private FendaFen.Portable.Models.AsignarOFModel.listadOF OFsCortas, OFsLargas, OFsCortasCompatibles;

        /// <summary>
        /// Working copy rebuilt step by step by each filter pass before its sorted contents are
        /// copied into GridOF.
        /// </summary>
        public FendaFen.Portable.Models.AsignarOFModel.listadOF OFsFiltrado;
        /// <summary>
        /// True while the scanner page is shown; the disappearing page sends "dispose", and this
        /// flag makes unsuscribe2MessageCenters skip removal once so the scan result can still be
        /// handled.
        /// </summary>
        private bool scanning;
        /// <summary>
        /// Re-entrancy guard for AsignarOF_ejecutar so a double tap cannot send two assignments for
        /// the same choice.
        /// </summary>
        private bool asignandoOf;


        /// <summary>
        /// 1 means the short list (corto) is shown and 2 the full list (todas); toggle handlers use
        /// it to reload the same mode. Before the first load it is 0, and those switches then do
        /// nothing.
        /// </summary>
        public int OFsSeleccionadas;

        public bool ToggleVerColadaLoteTodosToggled
        {
            get { return _ToggleVerColadaLoteTodosToggled; }
            set
            {
                _ToggleVerColadaLoteTodosToggled = value;
                OnPropertyChanged("ToggleVerColadaLoteTodosToggled");
            }
        }

        public string BusquedaLabelText
        {
            get { return _BusquedaLabelText; }
            set
            {
                _BusquedaLabelText = value;
                OnPropertyChanged("BusquedaLabelText");
            }
        }

        public bool PopUpBusquedaAvanzadaOpen
        {
            get { return _PopUpBusquedaAvanzadaOpen; }
            set
            {
                _PopUpBusquedaAvanzadaOpen = value;
                OnPropertyChanged("PopUpBusquedaAvanzadaOpen");
            }
        }

        public string BusquedaAvanzadaEntryText
        {
            get { return _BusquedaAvanzadaEntryText; }
            set
            {
                _BusquedaAvanzadaEntryText = value;
                OnPropertyChanged("BusquedaAvanzadaEntryText");
            }
        }

        public bool chck_SoloMaqCompatiblesChecked
        {
            get { return _chck_SoloMaqCompatiblesChecked; }
            set
            {
                _chck_SoloMaqCompatiblesChecked = value;
                OnPropertyChanged("chck_SoloMaqCompatiblesChecked");
            }
        }

        public bool chck_MostrarFinalizadasChecked
        {
            get { return _chck_MostrarFinalizadasChecked; }
            set
            {
                _chck_MostrarFinalizadasChecked = value;
                OnPropertyChanged("chck_MostrarFinalizadasChecked");
            }
        }

        public bool Buscar_Popup_BtnEnabled
        {
            get { return _Buscar_Popup_BtnEnabled; }
            set
            {
                _Buscar_Popup_BtnEnabled = value;
                OnPropertyChanged("Buscar_Popup_BtnEnabled");
            }
        }

        /// <summary>
        /// Initialised from maq.verLectorPegatina to show or hide the sticker scanner control.
        /// </summary>
        private bool lectorPegatinaVisible;

        public bool LectorPegatinaVisible
        {
            get
            {
                return lectorPegatinaVisible;
            }
            set
            {
                lectorPegatinaVisible = value;
                OnPropertyChanged("LectorPegatinaVisible");
            }
        }

        /// <summary>
        /// Sets flags, services and machine state before anything reads them, then registers the
        /// "subscribe" message so that returning from AsignarOFIndiferida can register all handlers
        /// again. On Android and iOS the first load runs on a pool thread via Task.Run; on UWP
        /// AsignarOFInit is called directly and, being async void, returns to the constructor at
        /// its first await. Other platforms start with no load.
        /// </summary>
        public Planificado_AsignarOF_ViewModel(DatosMaquinaAsignarOF maq,
            ObservableCollection<ItemAsignOperacionesNew> listado, string estado,
            bool indiferido = false, FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData maqDat = null, bool multijustificacion = false,
            bool justificarPerdida = false, AsignarOfABonosClass perdida = null,
            bool distribucionPreparacion = false, bool paletizado = false)
        {
            this.multijustificacion = multijustificacion;
            this.justificarPerdida = justificarPerdida;
            this.distribucionPreparacion = distribucionPreparacion;
            this.paletizado = paletizado;
            this.perdida = perdida;
            primerPlano = true;
            // True means neither sub-popup is open, matching the rule the popup handlers apply
            // later.
            PopupIsOpen = true;
            _planificado_AsignarOFService = new Planificado_AsignarOFService();
            _calidadService = new CalidadService();
            _asignarOFIndiferidoService = new AsignarOFIndiferidoService();
            this.maquinaActual = maq;
            this.LectorPegatinaVisible = maq.verLectorPegatina;
            this.maqData = maqDat;
            // Written to the static field shared by all instances, so the last constructed view
            // model decides which machine getOF queries.
            idMaquina = maquinaActual.id;
            // Null becomes "" so estado.Equals("preparacion") in AsignarOF_ejecutar cannot throw.
            this.estado = estado ?? "";
            this.indiferido = indiferido;
            this.ColumnaParteVisible = !GlobalObject.UserData.OcultarParte;
            navegacion = new NavegacionMaquina(new DatosMaquina(maquinaActual), this);

            MessagingCenter.Subscribe<AsignarOFIndiferida>(this, "subscribe",
                (sender) => { suscribirse2MessageCenters(); });
            if (listado != null)
            {
                // The incoming items are copied into a new list, so later additions by
                // seleccionarOF do not change the caller's collection.
                this.Seleccionados = new List<ItemAsignOperacionesNew>(listado);
            }

            if (Xamarin.Forms.Device.RuntimePlatform == "Android" || Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                Task.Run(() => { AsignarOFInit(); });
            }
            if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
            {
                AsignarOFInit();
            }
        }

        /// <summary>
        /// The page must call this each time it appears; until then none of the grid, popup or
        /// selection messages reach this view model.
        /// </summary>
        public void onAppearing()
        {
            this.suscribirse2MessageCenters();
        }

        /// <summary>
        /// Registers every handler the AsignarOF page and related view models send to;
        /// unsuscribe2MessageCenters removes them when "dispose" arrives, except during a scan.
        /// </summary>
        private void suscribirse2MessageCenters()
        {
            MessagingCenter.Subscribe<FendaFen.Portable.Planificado>(this, "actualizarSwitch",
                (sender) => { verOperacionesNoRealizables(); });
            MessagingCenter.Subscribe<AsignarOF>(this, "actualizarSwitch",
                (sender) => { verOperacionesNoRealizables(); });
            MessagingCenter.Subscribe<FendaFen.Portable.Planificado>(this, "actualizarSwitchCompatibles",
                (sender) => { verPlanificadasCompatibles(); });
            MessagingCenter.Subscribe<AsignarOF>(this, "actualizarSwitchCompatibles",
                (sender) => { verPlanificadasCompatibles(); });
            MessagingCenter.Subscribe<AsignarOF, OFsResponse>(this, "selectRow",
                (sender, arg) =>
                {
                    seleccionarOF(arg);
                });
            MessagingCenter.Subscribe<AsignarOF, string>(this, "FilterGridEntryColada_change",
                (sender, arg) => { FilterGridEntryColada_change(arg);});
            MessagingCenter.Subscribe<AsignarOF, string>(this, "FilterGridEntryLote_change",
                (sender, arg) => { FilterGridEntryLote_change(arg);});
            MessagingCenter.Subscribe<AsignarOF, DataGridSelectionChangedEventArgs>(this,
                "OnClickSeleccionarRow",
                (sender, arg) => { OnClickSeleccionarRow(arg);});
            MessagingCenter.Subscribe<AsignarOF, DataGridSelectionChangedEventArgs>(this,
                "OnClickSeleccionarRow2",
                (sender, arg) => { OnClickSeleccionarRow2(arg);});
            MessagingCenter.Subscribe<AsignarOF>(this, "OnClickVerColadaLoteTodos_toggled",
                (sender) => { procesarColadaLoteDORTALIX();});
            MessagingCenter.Subscribe<AsignarOF>(this, "OnClickVerColadaLoteFinalizados_toggled",
                (sender) => { procesarColadaLoteDORTALIX();});
            MessagingCenter.Subscribe<AsignarOF>(this, "ntry_Nserie_Colada_Lote_TextChanged",
                (sender) => { ntry_Nserie_Colada_Lote_TextChanged();});
            MessagingCenter.Subscribe<AsignarOF>(this, "BusquedaAvanzadaEntry_TextChanged",
                (sender) => { BusquedaAvanzadaEntry_TextChanged();});
            MessagingCenter.Subscribe<AsignarPerdidas, ItemObservacionesTipo>(this, "observacionSeleccionada",
                (sender, observacion) => { this.observacion = observacion; });
            MessagingCenter.Subscribe<AsignarOF>(this, "dispose",
                (sender) => { unsuscribe2MessageCenters(); });
            // The serial-number page returns one choice: the entries and the colada/lote fields
            // are filled and the current selectedOF goes through
            // comprobarOperacionesSeleccionadas. With any of the three values non-empty it
            // dispatches at once; with all empty it falls back to MarcarOF or MarcarOFAnterior.
            MessagingCenter.Subscribe<AsignarOF_nSerie_colada_lote_ViewModel, AsignarOF_nSerieModel>(this, "NSerie_Seleccionado",
                (sender, arg) =>
                {
                    this.Entry_Nserietext = arg.numeroSerie;
                    this.Entry_Coladatext = arg.colada;
                    this.Entry_Lotetext = arg.lote;
                    this.colada = arg.colada;
                    this.lote = arg.lote;
                    this.comprobarOperacionesSeleccionadas(
                        new List<OFsResponse>() { this.selectedOF }, 
                        this.Entry_Coladatext, 
                        this.Entry_Lotetext, 
                        this.Entry_Nserietext
                    );
                });
            // The serial-number page returns several serial numbers: one DistribucionTiemposModel
            // is built per entry and the whole set is broadcast as "operacionesSeleccionadas"
            // before the popups are closed and one modal page is popped.
            MessagingCenter.Subscribe<AsignarOF_nSerie_colada_lote_ViewModel, ObservableCollection<AsignarOF_nSerieModel>>(this, "NSeries_Seleccionados",
                (sender, arg) =>
                {
                    ObservableCollection<AsignarOF_nSerieModel> nSeries = arg;
                    ObservableCollection<DistribucionTiemposModel> operacionesSeleccionadas = volverADistribucionPreparacion_asignarMultiplesNseries(nSeries);

                    MessagingCenter.Send<Planificado_AsignarOF_ViewModel, ObservableCollection<DistribucionTiemposModel>>(
                        this,
                        "operacionesSeleccionadas",
                        operacionesSeleccionadas
                    );

                    this.PopUpBusquedaAvanzadaOpen = false;
                    this.PopUpColadaLoteDORTALIXOpen = false;
                    this.PopUpNserieColadaLoteOpen = false;

                    Panel_NserieVisible = false;
                    Panel_ColadaVisible = false;
                    Panel_LoteVisible = false;

                    this.IsBusy = false;

                    // Se ejecuta uno por uno para que no se bugue la implementacion de Telerik
                    Application.Current.MainPage.Navigation.PopModalAsync(false);
                });
            // Persists the compatible-machines checkbox in Application.Current.Properties under
            // the same key BusquedaAvanzada reads, and saves the properties on the main thread.
            MessagingCenter.Subscribe<AsignarOF>(this, "chck_SoloMaqCompatibles_change",
                (sender) => 
                {
                    Application.Current.Properties["chck_SoloMaqCompatiblesChecked_AsignarOF"] = this.chck_SoloMaqCompatiblesChecked;
                    Device.BeginInvokeOnMainThread(() => { Application.Current.SavePropertiesAsync(); });
                }
            );
        }

        /// <summary>
        /// Called by the "dispose" message. The "subscribe" registration made in the constructor is
        /// not removed here, so AsignarOFIndiferida can still bring all handlers back.
        /// </summary>
        private void unsuscribe2MessageCenters()
        {
            if (scanning)
            {
                scanning = false; //Si estamos escaneando, nos salimos de OnAppearing que ha llamado a Disappering y hemos borrado la suscripcion antes de que se pudiera leer el mensaje.
                return;
            }

            MessagingCenter.Unsubscribe<FendaFen.Portable.Planificado>(this, "actualizarSwitch");
            MessagingCenter.Unsubscribe<AsignarOF>(this, "actualizarSwitch");
            MessagingCenter.Unsubscribe<AsignarOF, OFsResponse>(this, "selectRow");
            MessagingCenter.Unsubscribe<Planificado_AsignarOF_ViewModel,
                Planificado_AsignarOF_ViewModel.ItemPerdidaOF>(this, "observacionSeleccionada");
            MessagingCenter.Unsubscribe<AsignarOF, string>(this, "FilterGridEntryColada_change");
            MessagingCenter.Unsubscribe<AsignarOF, string>(this, "FilterGridEntryLote_change");
            MessagingCenter.Unsubscribe<AsignarOF, DataGridSelectionChangedEventArgs>(this,
                "OnClickSeleccionarRow");
            MessagingCenter.Unsubscribe<AsignarOF, DataGridSelectionChangedEventArgs>(this,
                "OnClickSeleccionarRow2");
            MessagingCenter.Unsubscribe<AsignarOF>(this, "OnClickVerColadaLoteTodos_toggled");
            MessagingCenter.Unsubscribe<AsignarOF>(this, "OnClickVerColadaLoteFinalizados_toggled");
            MessagingCenter.Unsubscribe<AsignarOF>(this, "ntry_Nserie_Colada_Lote_TextChanged");
            MessagingCenter.Unsubscribe<AsignarOF>(this, "BusquedaAvanzadaEntry_TextChanged");
            MessagingCenter.Unsubscribe<AsignarOF_nSerie_colada_lote_ViewModel, AsignarOF_nSerieModel>(this, "NSerie_Seleccionado");
            MessagingCenter.Unsubscribe<AsignarOF_nSerie_colada_lote_ViewModel, ObservableCollection<AsignarOF_nSerieModel>>(this, "NSeries_Seleccionados");
            MessagingCenter.Unsubscribe<AsignarOF>(this, "chck_SoloMaqCompatibles_change");
            MessagingCenter.Unsubscribe<AsignarOF>(this, "dispose");
        }

        /// <summary>
        /// Creates the empty OFs and OFsFiltrado containers that corto and todas write into, then
        /// loads the short list; it must run before any other list refresh.
        /// </summary>
        public async void AsignarOFInit()
        {
            OFs = new listadOF();
            OFsFiltrado = new listadOF();
            await corto();
        }

        /// <summary>
        /// Builds the short-list grid. OFsCortas is fetched only when null, so later
        /// advanced-search changes do not refresh it here. The two toggles choose the source (all
        /// short rows or compatible rows) and whether rows with cantidadPosibles of 0 are kept; the
        /// compatible source relies on verPlanificadasCompatibles having loaded
        /// OFsCortasCompatibles. Any exception is written to the console and only the busy flag is
        /// reset, leaving GridOF as it was.
        /// </summary>
        private async Task corto()
        {
            IsBusy = true;
            try
            {
                OFsSeleccionadas = 1;
                OFsFiltrado.data.Clear();

                if (OFsCortas == null)
                {
                    OFsCortas = await _planificado_AsignarOFService.getOF(1, idMaquina, textoBusquedaAvanzada, soloMaqCompatiblesBusquedaAvanzada, mostrarFinalizadasBusquedaAvanzada, false);
                    OFs.data = new ObservableCollection<OFsResponse>(OFsCortas.data);
                }
                else
                {
                    // Restores OFs to the short list when another mode left it holding a different
                    // number of rows.
                    if (OFs.data.Count != OFsCortas.data.Count)
                    {
                        OFs.data = new ObservableCollection<OFsResponse>(OFsCortas.data);
                    }
                }
                if (ToggleVerOperacionesNoRealizables)
                {
                    if (!ToggleVerPlanificadasCompatibles)
                    {
                        OFsFiltrado.data = new ObservableCollection<OFsResponse>(OFsCortas.data);
                    }
                    else
                    {
                        OFsFiltrado.data = new ObservableCollection<OFsResponse>(OFsCortasCompatibles.data);
                    }
                }
                else
                {
                    if (!ToggleVerPlanificadasCompatibles)
                    {
                        OFsFiltrado.data = new ObservableCollection<OFsResponse>(
                            OFsCortas.data.Where(response => response.cantidadPosibles > 0));
                    }
                    else
                    {
                        OFsFiltrado.data = new ObservableCollection<OFsResponse>
                            (OFsCortasCompatibles.data.Where(response => response.cantidadPosibles > 0));
                    }
                }

				// Unless finished operations are requested, rows whose idOperacion equals the
				// machine's current idOperacion are dropped when that previous operation is
				// finished. Example: machine idOperacion "15" with operacionPreviaFinalizada true
				// removes the rows of operation 15; with operacionPreviaFinalizada false every row
				// stays.
				OFsFiltrado.data = new ObservableCollection<OFsResponse>(OFsFiltrado.data.Where(f => 
					    (mostrarFinalizadasBusquedaAvanzada)
					 || (!mostrarFinalizadasBusquedaAvanzada && 
								 (
							           (maquinaActual.operacionPreviaFinalizada && Convert.ToInt32(maquinaActual.idOperacion) != Convert.ToInt32(f.idOperacion)) //En el momento de finalizar la operacion previa listamos todas sus siguientes
							        || (!maquinaActual.operacionPreviaFinalizada)
								 )
					    )
					)
				);

				// Sorted by planCorden, then refOF, then nombrePieza, then secuencia as a number,
				// so "10" comes after "9"; a secuencia that is not numeric throws and is caught
				// below.
				GridOF = new ObservableCollection<OFsResponse>(OFsFiltrado.data.OrderBy(x => x.planCorden).ThenBy(x => x.refOF.ToString()).ThenBy(x => x.nombrePieza).ThenBy(x => Convert.ToInt32(x.secuencia)));
                IsBusy = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the full-list grid. It clears BusquedaLabelText, so the next NuevaBusqueda
        /// matches every row, and it does not raise IsBusy itself. After an advanced search that
        /// changed any setting, filtroCambiado stays true and every later call fetches again until
        /// a search repeats the same values.
        /// </summary>
        private async Task todas()
        {
            BusquedaLabelText = "";
            try
            {
                OFsSeleccionadas = 2;
                OFsFiltrado.data.Clear();
                if (OFsLargas == null || filtroCambiado())
                {
                    OFsLargas = await _planificado_AsignarOFService.getOF(2, idMaquina, textoBusquedaAvanzada, soloMaqCompatiblesBusquedaAvanzada, mostrarFinalizadasBusquedaAvanzada, false);
                    OFs.data = new ObservableCollection<OFsResponse>(OFsLargas.data);
                }
                else
                {
                    if (OFs.data.Count != OFsLargas.data.Count)
                    {
                        OFs.data = new ObservableCollection<OFsResponse>(OFsLargas.data);
                    }
                }

                // Rows with idOperacion 0 or below are dropped; a non-numeric idOperacion makes
                // Int32.Parse throw, which ends in the catch block.
                OFsFiltrado.data = new ObservableCollection<OFsResponse>(OFsLargas.data.Where(response => Int32.Parse(response.idOperacion) > 0));

                if (!ToggleVerOperacionesNoRealizables)
                {
                    OFsFiltrado.data = new ObservableCollection<OFsResponse>(OFsFiltrado.data.Where(response => response.cantidadPosibles > 0));
                }

                OFsFiltrado.data = new ObservableCollection<OFsResponse>(OFsFiltrado.data.Where(f => 
					(mostrarFinalizadasBusquedaAvanzada)
					|| (!mostrarFinalizadasBusquedaAvanzada && 
								(
							           (maquinaActual.operacionPreviaFinalizada && Convert.ToInt32(maquinaActual.idOperacion) != Convert.ToInt32(f.idOperacion)) //En el momento de finalizar la operacion previa listamos todas sus siguientes
							        || (!maquinaActual.operacionPreviaFinalizada)
								 )
					    )
					)
				);

                // Same order as the short list but without planCorden, since the full list is
                // sorted by OF reference first.
                GridOF = new ObservableCollection<OFsResponse>(OFsFiltrado.data.OrderBy(x => x.refOF.ToString()).ThenBy(x => x.nombrePieza).ThenBy(x => Convert.ToInt32(x.secuencia)));
                IsBusy = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Leaves OFsLargas non-null after a failed fetch because procesarPegatina reads
                // OFsLargas.data right after awaiting this method.
                OFsLargas = OFsLargas ?? new listadOF();
                IsBusy = false;
            }
        }

        /// <summary>
        /// True when any advanced-search setting differs from its previous value. Example: previous
        /// text "" and current "778" gives true, so todas fetches the full list again.
        /// </summary>
        private bool filtroCambiado()
        {
            return (textoBusquedaAvanzada != textoBusquedaAvanzadaPrevio ||
                    soloMaqCompatiblesBusquedaAvanzada != soloMaqCompatiblesBusquedaAvanzadaPrevio ||
                    mostrarFinalizadasBusquedaAvanzadaPrevio != mostrarFinalizadasBusquedaAvanzada);
        }

        /// <summary>
        /// Flips the toggle first so the reload below already sees the new value.
        /// </summary>
        private async void OnClickLabelVerOperacionesNoRealizables()
        {
            ToggleVerOperacionesNoRealizables = !ToggleVerOperacionesNoRealizables;
            verOperacionesNoRealizables();
        }

        /// <summary>
        /// Reloads whichever mode is showing; the toggle itself is read inside corto and todas.
        /// </summary>
        private async void verOperacionesNoRealizables()
        {
            switch (OFsSeleccionadas)
            {
                case 1 :
                    await corto();
                    break;
                case 2 :
                    await todas();
                    break;
            }
        }

        private async void OnClickLabelVerPlanificadosCompatibles()
        {
            ToggleVerPlanificadasCompatibles = !ToggleVerPlanificadasCompatibles;
            verPlanificadasCompatibles();
        }

        /// <summary>
        /// When switched on, the compatible short list is fetched each time and written straight to
        /// OFs and GridOF, leaving out the finished-operation rule used by corto. When switched
        /// off, the current mode is rebuilt from its cached list.
        /// </summary>
        private async void verPlanificadasCompatibles()
        {
            if (ToggleVerPlanificadasCompatibles)
            {
                OFsCortasCompatibles = await _planificado_AsignarOFService.getOF(1, idMaquina, textoBusquedaAvanzada, soloMaqCompatiblesBusquedaAvanzada, mostrarFinalizadasBusquedaAvanzada, true);

                // si queremos ver las operaciones donde (cantidadPosibles = 0)
                if (ToggleVerOperacionesNoRealizables)
                {
                    OFs.data = new ObservableCollection<OFsResponse>(OFsCortasCompatibles.data);
                }
                else
                {
                    OFs.data = new ObservableCollection<OFsResponse>(OFsCortasCompatibles.data.Where(response => response.cantidadPosibles > 0));
                }
                GridOF = new ObservableCollection<OFsResponse>(OFs.data.OrderBy(x => x.planCorden).ThenBy(x => x.refOF.ToString()).ThenBy(x => x.nombrePieza).ThenBy(x => Convert.ToInt32(x.secuencia)));
            }
            else
            {
                switch (OFsSeleccionadas)
                {
                    case 1:
                        await corto();
                        break;
                    case 2:
                        await todas();
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a default work item built from the machine's idProceso when the list is empty and
        /// no Perdidas page is on the navigation stack, so later steps always have an item to send.
        /// A UserData.IdDb of 53 takes the MarcarOFAnterior path; every other value takes MarcarOF.
        /// Both run inside Nito AsyncContext.Run on the calling thread.
        /// </summary>
        private void seleccionarOF(OFsResponse item)
        {
            if (!FendaFen.Portable.Models.GlobalObject.Navigation.NavigationStack.Any(p => p is Perdidas) && Seleccionados.Count == 0)
            {
                Seleccionados.Add(new ItemAsignOperacionesNew(maquinaActual.idProceso.ToString()));
            }

            if (GlobalObject.UserData.IdDb != 53)
            {
                AsyncContext.Run(() => MarcarOF(Seleccionados, item));
            }
            else
            {
                AsyncContext.Run(() => MarcarOFAnterior(Seleccionados, item));
            }
        }

        /// <summary>
        /// Records the chosen operation and work items, then decides what to ask for. With the
        /// "pedirColadaLote" app property set to true it opens the DORTALIX colada/lote popup;
        /// otherwise the three solicitar flags choose between dispatching at once and opening the
        /// serial/colada/lote popup with the matching panels. The property text must parse as a
        /// bool or bool.Parse throws.
        /// </summary>
        private async void MarcarOFAnterior(List<ItemAsignOperacionesNew> items, OFsResponse selectedOF)
        {
            this.selectedOF = selectedOF;
            this.items = items;

            if (Application.Current.Properties.ContainsKey("pedirColadaLote") &&
                bool.Parse(Application.Current.Properties["pedirColadaLote"].ToString()))
            {
                PopUpColadaLoteDORTALIXOpen = true;
                BloqueGridColadaVisible = true;
                // Starts from unfinished colada/lote rows for this operation on this machine; the
                // popup toggles later switch to other queries in procesarColadaLoteDORTALIX.
                listaLoteColada =
                    await _planificado_AsignarOFService.get_lote_colada_sinFinalizar(int.Parse(selectedOF.idOperacion), maquinaActual.id);

                listaLote = new ObservableCollection<listaLoteColada>();
                listaColada = new ObservableCollection<listaLoteColada>();
                colada = "";
                lote = "";

                FilterGridEntry_text = "";
                FilterGridEntry_text2 = "";

                if (listaLoteColada.Count == 0)
                {
                    this.GridColada = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    this.GridColada = new ObservableCollection<listaLoteColada>();
                    // Keeps the first row for each distinct colada, so the first grid lists every
                    // colada once; the rows are the same objects as in listaLoteColada.
                    foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada i in listaLoteColada)
                    {
                        if (!listaColada.Any(x => x.colada == i.colada))
                        {
                            listaColada.Add(i);
                        }
                    }

                    this.GridColada = listaColada;
                }

                // The DORTALIX popup was just opened, so the check below always sets PopupIsOpen
                // to false on this path.
                PopUpNserieColadaLoteOpen = false;
                if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
                {
                    PopupIsOpen = false;
                }
                else
                {
                    PopupIsOpen = true;
                }

                ToggleVerColadaLoteTodosToggled = false;
                IsBusy = false;
            }


            else if (selectedOF.solicitar_Lote == false && selectedOF.solicitar_N_Serie == false &&
                     selectedOF.solicitar_Colada == false)
            {
                if (multijustificacion)
                {
                    volverAMultijustificacion();
                }
                else if (distribucionPreparacion)
                {
                    volverADistribucionPreparacion();
                }
                else if (paletizado)
                {
                    volverAPaletizado();
                }
                else if (justificarPerdida)
                {
                    volverAAsignarPerdida();
                }
                else if (indiferido)
                {
                    asignarOFIndiferida();
                }
                else if (perdida != null)
                {
                    asignarOFPerdidas();
                }
                else
                {
                    AsignarOF_ejecutar();
                }
            }
            else if (selectedOF.solicitar_Lote == true && selectedOF.solicitar_N_Serie == false &&
                     selectedOF.solicitar_Colada == false)
            {
                Panel_NserieVisible = false;
                Panel_ColadaVisible = false;
                Panel_LoteVisible = true;
                PopUpNserieColadaLoteOpen = true;
                Entry_Nserietext = "";
                Entry_Coladatext = "";
                Entry_Lotetext = "";
                PopupNserieColadaLote_AceptarEnabled = false;
                if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
                {
                    PopupIsOpen = false;
                }
                else
                {
                    PopupIsOpen = true;
                }

                IsBusy = false;
            }
            else if (selectedOF.solicitar_Lote == false && selectedOF.solicitar_N_Serie == true &&
                     selectedOF.solicitar_Colada == false)
            {
                Panel_NserieVisible = true;
                Panel_ColadaVisible = false;
                Panel_LoteVisible = false;
                PopUpNserieColadaLoteOpen = true;
                Entry_Nserietext = "";
                Entry_Coladatext = "";
                Entry_Lotetext = "";
                PopupNserieColadaLote_AceptarEnabled = false;
                if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
                {
                    PopupIsOpen = false;
                }
                else
                {
                    PopupIsOpen = true;
                }

                IsBusy = false;
            }
            else if (selectedOF.solicitar_Lote == false && selectedOF.solicitar_N_Serie == false &&
                     selectedOF.solicitar_Colada == true)
            {
                Panel_NserieVisible = false;
                Panel_ColadaVisible = true;
                Panel_LoteVisible = false;
                PopUpNserieColadaLoteOpen = true;
                Entry_Nserietext = "";
                Entry_Coladatext = "";
                Entry_Lotetext = "";
                PopupNserieColadaLote_AceptarEnabled = false;
                if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
                {
                    PopupIsOpen = false;
                }
                else
                {
                    PopupIsOpen = true;
                }

                IsBusy = false;
            }
            else if (selectedOF.solicitar_Lote == false && selectedOF.solicitar_N_Serie == true &&
                     selectedOF.solicitar_Colada == true)
            {
                Panel_NserieVisible = true;
                Panel_ColadaVisible = true;
                Panel_LoteVisible = false;
                PopUpNserieColadaLoteOpen = true;
                Entry_Nserietext = "";
                Entry_Coladatext = "";
                Entry_Lotetext = "";
                PopupNserieColadaLote_AceptarEnabled = false;
                if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
                {
                    PopupIsOpen = false;
                }
                else
                {
                    PopupIsOpen = true;
                }

                IsBusy = false;
            }
            else if (selectedOF.solicitar_Lote == true && selectedOF.solicitar_N_Serie == false &&
                     selectedOF.solicitar_Colada == true)
            {
                Panel_NserieVisible = false;
                Panel_ColadaVisible = true;
                Panel_LoteVisible = true;
                PopUpNserieColadaLoteOpen = true;
                Entry_Nserietext = "";
                Entry_Coladatext = "";
                Entry_Lotetext = "";
                PopupNserieColadaLote_AceptarEnabled = false;
                if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
                {
                    PopupIsOpen = false;
                }
                else
                {
                    PopupIsOpen = true;
                }

                IsBusy = false;
            }
            else
            {
                // Combinations not handled above (lote with serial number, or all three) open no
                // popup: whatever the entries currently hold is taken and dispatched.
                colada = Entry_Coladatext;
                lote = Entry_Lotetext;

                if (multijustificacion)
                {
                    volverAMultijustificacion();
                }
                else if (distribucionPreparacion)
                {
                    volverADistribucionPreparacion();
                }
                else if (paletizado)
                {
                    volverAPaletizado();
                }
                else if (justificarPerdida)
                {
                    volverAAsignarPerdida();
                }
                else if (indiferido)
                {
                    asignarOFIndiferida();
                }
                else if (perdida != null)
                {
                    asignarOFPerdidas();
                }
                else
                {
                    AsignarOF_ejecutar();
                }
            }
        }

        /// <summary>
        /// Records the choice, then either dispatches at once when no data is requested or opens
        /// the serial/colada/lote page for this operation. That page answers through the
        /// "NSerie_Seleccionado" or "NSeries_Seleccionados" message, which resumes the flow in the
        /// handlers registered by suscribirse2MessageCenters.
        /// </summary>
        private async void MarcarOF(List<ItemAsignOperacionesNew> items, OFsResponse selectedOF)
        {
            this.selectedOF = selectedOF;
            this.items = items;

            if (selectedOF.solicitar_Lote == false && selectedOF.solicitar_N_Serie == false &&
                selectedOF.solicitar_Colada == false)
            {
                if (multijustificacion)
                {
                    volverAMultijustificacion();
                }
                else if (distribucionPreparacion)
                {
                    volverADistribucionPreparacion();
                }
                else if (paletizado)
                {
                    volverAPaletizado();
                }
                else if (justificarPerdida)
                {
                    volverAAsignarPerdida();
                }
                else if (indiferido)
                {
                    asignarOFIndiferida();
                }
                else if (perdida != null)
                {
                    asignarOFPerdidas();
                }
                else
                {
                    AsignarOF_ejecutar();
                }
            }
            else
            {
                this.navegacion.navegarAsignarOF_nSerie_colada_lote(new DatosMaquina(maquinaActual),
                    Convert.ToInt32(selectedOF.idOperacion),
                    selectedOF.solicitar_Colada,
                    selectedOF.solicitar_Lote,
                    selectedOF.solicitar_N_Serie,
                    false,
                    false,
                    false,
                    null,
                    false,
                    this.distribucionPreparacion);
            }
        }

        /// <summary>
        /// Sends the assignment to the service and stores the returned history id on selectedOF.
        /// Only the first success pops pages: one, plus two more when the machine's previous
        /// operation was finished or stopped. asignandoOf is released only on that first-success
        /// path or on an exception, so after a success with primerPlano already false the flag
        /// stays set and later calls return at the guard.
        /// </summary>
        private async void AsignarOF_ejecutar()
        {
            try
            {
                if (asignandoOf)
                    return;
                IsBusy = true;
                asignandoOf = true;

                string itemsTrabajo = "";

                // Work item ids are joined with a trailing separator each; ids "4" and "7" give
                // "4;7;".
                for (int i = 0; i < items.Count; i++)
                {
                    itemsTrabajo += items[i].id + ";";
                }

                // Process type 1 is used for normal work and 3 when the screen was opened in
                // "preparacion" state; the value stays on maquinaActual for later requests.
                maquinaActual.idProcesosTipo = 1;
                if (estado.Equals("preparacion"))
                {
                    maquinaActual.idProcesosTipo = 3;
                }

                int idHist = await _planificado_AsignarOFService.AsignarOF_a_operacion(
                    selectedOF, itemsTrabajo, maquinaActual, colada, Entry_Nserietext, lote,
                    default(DateTime), null, maquinaActual.operacionPreviaFinalizada,
                    maquinaActual.operacionPreviaParada, maquinaActual.idOperacion, maquinaActual.idProceso,
                    maquinaActual.idHistoricoOperaciones, maquinaActual.piezasTerminadas,
                    maquinaActual.piezasAchatarradas, maquinaActual.piezasApartadas, maquinaActual.esSemiautomatica,
                    maquinaActual.terminarOperacion, maquinaActual.nSerie, maquinaActual.colada, maquinaActual.lote);
                selectedOF.idHistorico = idHist;

                // When colada/lote prompting is on, the quality service is also asked to create
                // the theoretical frequencies for this machine, operation and operator.
                if (Application.Current.Properties.ContainsKey("pedirColadaLote") &&
                    bool.Parse(Application.Current.Properties["pedirColadaLote"].ToString()))
                {
                    var swCrearFrTeoricas = Stopwatch.StartNew();
                    var request = new CrearFrecuenciasTeoricasRequest()
                    {
                        idMaquina = maquinaActual.id,
                        idOperacion = int.Parse(selectedOF.idOperacion),
                        idOperario = GlobalObject.UserData.numOperario
                    };

                    await _calidadService.crearFrecuenciasTeoricas(request);

                    swCrearFrTeoricas.Stop();
                }

                // Lets an open Perdidas view show the operation just assigned.
                if (GlobalObject.Perdidas != null)
                {
                    GlobalObject.Perdidas.UpdateItemSourceOF(selectedOF);
                }

                // The flag is read and cleared before popping, so a second call on this instance
                // skips the navigation below.
                bool primerPlanoAux = primerPlano;
                primerPlano = false;
                if (primerPlanoAux)
                {
                    // On iOS, listeners get a "volviendoAtras" message before the modal page is
                    // popped.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        MessagingCenter.Send<Planificado_AsignarOF_ViewModel>(this, "volviendoAtras");
                    }
                    
                    Application.Current.MainPage.Navigation.PopModalAsync();
                    asignandoOf = false;
                    if (maquinaActual.operacionPreviaFinalizada || maquinaActual.operacionPreviaParada)
                    {
                        Application.Current.MainPage.Navigation.PopModalAsync();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Any failure, including a service error, releases the guard and busy flag and
                // shows a generic error alert on the main thread.
                Console.WriteLine(ex.ToString());
                asignandoOf = false;
                IsBusy = false;
                Device.BeginInvokeOnMainThread(() =>
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, "", LangFile.Aceptar));
            }
        }

        /// <summary>
        /// The DORTALIX popup has two steps. Cancel in the colada step closes the popup and clears
        /// the choice; cancel in the lote step goes back to the colada step and clears only the
        /// lote.
        /// </summary>
        private void PopupColadaLoteDORTALIX_Cancelar_Clicked()
        {
            if (BloqueGridColadaVisible)
            {
                PopUpColadaLoteDORTALIXOpen = false;
                colada = "";
                lote = "";
                FilterGridEntry_text = "";
                FilterGridEntry_text = "";
            }
            else
            {
                FilterGridEntry_text = "";
                BloqueGridLoteVisible = false;
                BloqueGridColadaVisible = true;
                lote = "";
            }

            if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
            {
                PopupIsOpen = false;
            }
            else
            {
                PopupIsOpen = true;
            }
        }

        /// <summary>
        /// In the colada step it takes the first flagged colada row, switches to the lote step and
        /// lists that colada's distinct lotes with their flags cleared. In the lote step it takes
        /// the first flagged lote, or offers to create one from the filter text, then dispatches.
        /// Only the colada step and the final assignment branch reach the sort and PopupIsOpen
        /// update at the end.
        /// </summary>
        private async void PopupColadaLoteDORTALIX_Aceptar_Clicked()
        {
            if (BloqueGridColadaVisible)

            {
                // Nothing happens until a colada row is flagged; with several flagged, the first
                // in grid order wins.
                if (GridColada.Count == 0 ||
                    GridColada.Where(x => x.seleccionado == true).ToList().Count == 0)
                {
                    return;
                }

                listaLoteColada select =
                    GridColada.Where(x => x.seleccionado == true).ToList()[0];
                colada = select.colada;

                LabelColadaSeleccionada_text = LangFile.ColadaSeleccionada + " " + colada;
                BloqueGridLoteVisible = true;
                BloqueGridColadaVisible = false;

                ObservableCollection<listaLoteColada> lotesColada =
                    listaLoteColada.ToList().FindAll(x => x.colada == this.colada).ToObservableCollection();

                listaLote = new ObservableCollection<listaLoteColada>();
                foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada j in lotesColada)
                {
                    if (!listaLote.Any(x => x.lote == j.lote))
                    {
                        listaLote.Add(j);
                    }
                }

                // Clears the flag on the row objects themselves, which are shared with
                // listaLoteColada and listaLote, so no lote is preselected when the step opens.
                GridLote = new ObservableCollection<listaLoteColada>(listaLote.Select(lote =>
                {
                    lote.seleccionado = false;
                    return lote;
                }));
            }
            else
            {
                // No lote flagged: an empty filter text means nothing happens; a typed text that
                // matches no row (for example "A12") asks whether to create a new lote with that
                // name and stops if the operator declines.
                if (GridLote.Count == 0 ||
                    GridLote.Where(x => x.seleccionado == true).ToList().Count == 0)
                {
                    if (string.IsNullOrEmpty(FilterGridEntry_text2))
                    {
                        return;
                    }
                    else
                    {
                        //ha escrito y no existe en el grid lote
                        string queHacer = LangFile.LoteNoExisteCrear;
                        bool ok = await Application.Current.MainPage.DisplayAlert("", queHacer, LangFile.Aceptar,
                            LangFile.Cancelar);
                        if (ok)
                        {
                            this.lote = FilterGridEntry_text2;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    var select = GridLote.Where(x => x.seleccionado == true).ToList()[0];
                    this.lote = select.lote;
                }

                // Every branch below except the last returns, so the sort and popup update that
                // follow run only after AsignarOF_ejecutar.
                PopUpNserieColadaLoteOpen = false;
                if (multijustificacion)
                {
                    volverAMultijustificacion();
                    return;
                }
                else if (distribucionPreparacion)
                {
                    volverADistribucionPreparacion();
                    return;
                }
                else if (paletizado)
                {
                    volverAPaletizado();
                    return;
                }
                else if (justificarPerdida)
                {
                    volverAAsignarPerdida();
                    return;
                }
                else if (indiferido)
                {
                    asignarOFIndiferida();
                    return;
                }
                else if (perdida != null)
                {
                    asignarOFPerdidas();
                    return;
                }
                else
                {
                    AsignarOF_ejecutar();
                }
            }
            
            GridLote = new ObservableCollection<FendaFen.Portable.Models.AsignarOFModel.listaLoteColada>(GridLote.OrderBy(x => x.lote.ToString()));

            if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
            {
                PopupIsOpen = false;
            }
            else
            {
                PopupIsOpen = true;
            }
        }


        /// <summary>
        /// Always filters from the full distinct list rather than the current grid, so shortening
        /// the text widens the result again. Matching is a case-sensitive substring test: "12"
        /// matches "A123" but not "a1b2". Empty text restores listaColada itself, so selection
        /// flags are kept.
        /// </summary>
        private void FilterGridEntryColada_change(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                if (listaColada.Count == 0)
                {
                    GridColada = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    GridColada = listaColada;
                }
            }
            else
            {
                if (listaColada.Count == 0)
                {
                    GridColada = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    GridColada =
                        listaColada.ToList().FindAll(x => x.colada.Contains(item)).ToObservableCollection();
                }
            }
        }

        /// <summary>
        /// Same rules as the colada filter, applied to listaLote and the lote value.
        /// </summary>
        private void FilterGridEntryLote_change(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                if (listaLote.Count == 0)
                {
                    GridLote = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    GridLote = listaLote;
                }
            }
            else
            {
                if (listaLote.Count == 0)
                {
                    GridLote = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    GridLote = listaLote.ToList().FindAll(x => x.lote.Contains(item)).ToObservableCollection();
                }
            }
        }

        /// <summary>
        /// Selection is kept on each row's seleccionado flag rather than read from the grid; only
        /// rows in the current GridColada are changed, and the Aceptar handler later reads the
        /// flags.
        /// </summary>
        private void OnClickSeleccionarRow(DataGridSelectionChangedEventArgs e)
        {
            foreach (listaLoteColada elm in e.AddedItems)
            {
                if (GridColada.Contains(elm))
                {
                    elm.seleccionado = true;
                }
            }

            foreach (listaLoteColada elm in e.RemovedItems)
            {
                if (GridColada.Contains(elm))
                {
                    elm.seleccionado = false;
                }
            }
        }

        /// <summary>
        /// Same as the colada version, for rows of GridLote.
        /// </summary>
        private void OnClickSeleccionarRow2(DataGridSelectionChangedEventArgs e)
        {
            foreach (listaLoteColada elm in e.AddedItems)
            {
                if (GridLote.Contains(elm))
                {
                    elm.seleccionado = true;
                }
            }

            foreach (listaLoteColada elm in e.RemovedItems)
            {
                if (GridLote.Contains(elm))
                {
                    elm.seleccionado = false;
                }
            }
        }

        private async void procesarColadaLoteDORTALIX()
        {
            ObservableCollection<listaLoteColada> listaAux = new ObservableCollection<listaLoteColada>();
            if (ToggleVerColadaLoteTodosToggled && ToggleVerOperacionesFinalizadas)
            {
                IsBusy = true;
                listaLoteColada =
                    await _planificado_AsignarOFService.get_lote_colada_todos(int.Parse(selectedOF.idOperacion));

                listaLote = new ObservableCollection<listaLoteColada>();
                listaColada = new ObservableCollection<listaLoteColada>();
                if (listaLoteColada.Count == 0)
                {
                    GridColada = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada i in listaLoteColada)
                    {
                        if (!listaColada.Any(x => x.colada == i.colada))
                        {
                            listaColada.Add(i);
                        }
                    }

                    this.GridColada = listaColada;
                }


                listaAux = listaLoteColada.ToList().FindAll(x => x.colada == this.colada).ToObservableCollection();
                listaLote = new ObservableCollection<listaLoteColada>();

                foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada j in listaAux)
                {
                    if (!listaLote.Any(x => x.lote == j.lote))
                    {
                        listaLote.Add(j);
                    }
                }

                GridLote = listaLote;

                if (!string.IsNullOrEmpty(FilterGridEntry_text))
                {
                    if (listaColada.Count == 0)
                    {
                        GridColada = new ObservableCollection<listaLoteColada>();
                    }
                    else
                    {
                        GridColada = listaColada.ToList().FindAll(x => x.colada.Contains(FilterGridEntry_text))
                            .ToObservableCollection();
                    }
                }

                if (!string.IsNullOrEmpty(FilterGridEntry_text2))
                {
                    if (listaLote.Count == 0)
                    {
                        GridLote = new ObservableCollection<listaLoteColada>();
                    }
                    else
                    {
                        GridLote = listaLote.ToList().FindAll(x => x.lote.Contains(FilterGridEntry_text2)).ToObservableCollection();
                    }
                }

                IsBusy = false;
            }


            else if (ToggleVerColadaLoteTodosToggled == false && ToggleVerOperacionesFinalizadas == false)
            {
                IsBusy = true;
                listaLoteColada =
                    await _planificado_AsignarOFService.get_lote_colada_sinFinalizar(int.Parse(selectedOF.idOperacion), maquinaActual.id);

                listaLote = new ObservableCollection<listaLoteColada>();
                listaColada = new ObservableCollection<listaLoteColada>();

                if (listaLoteColada.Count == 0)
                {
                    GridColada = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada i in listaLoteColada)
                    {
                        if (!listaColada.Any(x => x.colada == i.colada))
                        {
                            listaColada.Add(i);
                        }
                    }

                    this.GridColada = listaColada;
                }


                listaAux = listaLoteColada.ToList().FindAll(x => x.colada == this.colada).ToObservableCollection();

                listaLote = new ObservableCollection<listaLoteColada>();
                foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada j in listaAux)
                {
                    if (!listaLote.Any(x => x.lote == j.lote))
                    {
                        listaLote.Add(j);
                    }
                }

                GridLote = listaLote;

                if (!string.IsNullOrEmpty(FilterGridEntry_text))
                {
                    if (listaColada.Count == 0)
                    {
                        GridColada = new ObservableCollection<listaLoteColada>();
                    }
                    else
                    {
                        GridColada = listaColada.ToList().FindAll(x => x.colada.Contains(FilterGridEntry_text))
                            .ToObservableCollection();
                    }
                }

                if (!string.IsNullOrEmpty(FilterGridEntry_text2))
                {
                    if (listaLote.Count == 0)
                    {
                        GridLote = new ObservableCollection<listaLoteColada>();
                    }
                    else
                    {
                        GridLote = listaLote.ToList().FindAll(x => x.lote.Contains(FilterGridEntry_text2)).ToObservableCollection();
                    }
                }

                IsBusy = false;
            }


            else if (ToggleVerColadaLoteTodosToggled == true && ToggleVerOperacionesFinalizadas == false)
            {
                IsBusy = true;
                listaLoteColada =
                    await _planificado_AsignarOFService.get_lote_colada_sinFinalizar(int.Parse(selectedOF.idOperacion), -1);

                listaLote = new ObservableCollection<listaLoteColada>();
                listaColada = new ObservableCollection<listaLoteColada>();

                if (listaLoteColada.Count == 0)
                {
                    GridColada = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada i in listaLoteColada)
                    {
                        if (!listaColada.Any(x => x.colada == i.colada))
                        {
                            listaColada.Add(i);
                        }
                    }

                    this.GridColada = listaColada;
                }


                listaAux = listaLoteColada.ToList().FindAll(x => x.colada == this.colada).ToObservableCollection();

                listaLote = new ObservableCollection<listaLoteColada>();
                foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada j in listaAux)
                {
                    if (!listaLote.Any(x => x.lote == j.lote))
                    {
                        listaLote.Add(j);
                    }
                }

                GridLote = listaLote;

                if (!string.IsNullOrEmpty(FilterGridEntry_text))
                {
                    if (listaColada.Count == 0)
                    {
                        GridColada = new ObservableCollection<listaLoteColada>();
                    }
                    else
                    {
                        GridColada = listaColada.ToList().FindAll(x => x.colada.Contains(FilterGridEntry_text))
                            .ToObservableCollection();
                    }
                }

                if (!string.IsNullOrEmpty(FilterGridEntry_text2))
                {
                    if (listaLote.Count == 0)
                    {
                        GridLote = new ObservableCollection<listaLoteColada>();
                    }
                    else
                    {
                        GridLote = listaLote.ToList().FindAll(x => x.lote.Contains(FilterGridEntry_text2)).ToObservableCollection();
                    }
                }

                IsBusy = false;
            }
            else
            {
                IsBusy = true;
                listaLoteColada = await _planificado_AsignarOFService.get_lote_colada_Finalizado(int.Parse(selectedOF.idOperacion));

                listaLote = new ObservableCollection<listaLoteColada>();
                listaColada = new ObservableCollection<listaLoteColada>();

                if (listaLoteColada.Count == 0)
                {
                    GridColada = new ObservableCollection<listaLoteColada>();
                }
                else
                {
                    foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada i in listaLoteColada)
                    {
                        if (!listaColada.Any(x => x.colada == i.colada))
                        {
                            listaColada.Add(i);
                        }
                    }

                    this.GridColada = listaColada;
                }


                listaAux = listaLoteColada.ToList().FindAll(x => x.colada == this.colada).ToObservableCollection();

                listaLote = new ObservableCollection<listaLoteColada>();
                foreach (FendaFen.Portable.Models.AsignarOFModel.listaLoteColada j in listaAux)
                {
                    if (!listaLote.Any(x => x.lote == j.lote))
                    {
                        listaLote.Add(j);
                    }
                }

                GridLote = listaLote;

                if (!string.IsNullOrEmpty(FilterGridEntry_text))
                {
                    if (listaColada.Count == 0)
                    {
                        GridColada = new ObservableCollection<listaLoteColada>();
                    }
                    else
                    {
                        GridColada = listaColada.ToList().FindAll(x => x.colada.Contains(FilterGridEntry_text))
                            .ToObservableCollection();
                    }
                }

                if (!string.IsNullOrEmpty(FilterGridEntry_text2))
                {
                    if (listaLote.Count == 0)
                    {
                        GridLote = new ObservableCollection<listaLoteColada>();
                    }
                    else
                    {
                        GridLote = listaLote.ToList().FindAll(x => x.lote.Contains(FilterGridEntry_text2)).ToObservableCollection();
                    }
                }

                GridColada = new ObservableCollection<listaLoteColada>(GridColada.OrderBy(x => x.colada.ToString()));
                GridLote = new ObservableCollection<listaLoteColada>(GridLote.OrderBy(x => x.lote.ToString()));
                IsBusy = false;
            }
        }

        private void OnClickVerColadaLoteTodos_tapped()
        {
            if (ToggleVerColadaLoteTodosToggled)
            {
                ToggleVerColadaLoteTodosToggled = false;
            }
            else
            {
                ToggleVerColadaLoteTodosToggled = true;
            }

            this.procesarColadaLoteDORTALIX();
        }

        /// <summary>
        /// Flips the finished toggle and reloads the colada/lote grids with the matching query.
        /// </summary>
        public void OnClickVerColadaLoteFinalizados_tapped()
        {
            ToggleVerOperacionesFinalizadas = !ToggleVerOperacionesFinalizadas;
            this.procesarColadaLoteDORTALIX();
        }


        /// <summary>
        /// Closing this popup leaves PopupIsOpen true unless the DORTALIX popup is still open.
        /// </summary>
        private void PopupNserieColadaLote_Cancelar_Clicked()
        {
            PopUpNserieColadaLoteOpen = false;
            PopupNserieColadaLote_AceptarEnabled = false;
            if (PopUpNserieColadaLoteOpen || PopUpColadaLoteDORTALIXOpen)
            {
                PopupIsOpen = false;
            }
            else
            {
                PopupIsOpen = true;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Uses the colada and lote last copied from the entries by
        /// ntry_Nserie_Colada_Lote_TextChanged. IsBusy is raised only for the three assignment
        /// paths; the return paths clear it themselves.
        /// </summary>
        private async void PopupNserieColadaLote_Aceptar_Clicked()
        {
            if (multijustificacion)
            {
                volverAMultijustificacion();
            }
            else if (distribucionPreparacion)
            {
                volverADistribucionPreparacion();
            }
            else if (paletizado)
            {
                volverAPaletizado();
            }
            else if (justificarPerdida)
            {
                volverAAsignarPerdida();
            }
            else
            {
                IsBusy = true;
                if (indiferido)
                {
                    asignarOFIndiferida();
                }
                else if (perdida != null)
                {
                    asignarOFPerdidas();
                }
                else
                {
                    AsignarOF_ejecutar();
                }
            }
        }

        /// <summary>
        /// Aceptar is enabled only when every visible entry is non-empty; pairs are checked before
        /// single panels. Example: serial and colada panels shown with serial "5" and colada ""
        /// keep Aceptar disabled. The entry texts are then copied into colada and lote on every
        /// change.
        /// </summary>
        private void ntry_Nserie_Colada_Lote_TextChanged()
        {
            if (Panel_NserieVisible == true && Panel_ColadaVisible == true)
            {
                if (Entry_Nserietext != "" && Entry_Coladatext != "")
                {
                    PopupNserieColadaLote_AceptarEnabled = true;
                }
                else
                {
                    PopupNserieColadaLote_AceptarEnabled = false;
                }
            }
            else if (Panel_ColadaVisible == true && Panel_LoteVisible == true)
            {
                if (Entry_Coladatext != "" && Entry_Lotetext != "")
                {
                    PopupNserieColadaLote_AceptarEnabled = true;
                }
                else
                {
                    PopupNserieColadaLote_AceptarEnabled = false;
                }
            }
            else if (Panel_LoteVisible == true)
            {
                if (Entry_Lotetext != "")
                {
                    PopupNserieColadaLote_AceptarEnabled = true;
                }
                else
                {
                    PopupNserieColadaLote_AceptarEnabled = false;
                }
            }
            else if (Panel_NserieVisible == true)
            {
                if (Entry_Nserietext != "")
                {
                    PopupNserieColadaLote_AceptarEnabled = true;
                }
                else
                {
                    PopupNserieColadaLote_AceptarEnabled = false;
                }
            }
            else if (Panel_ColadaVisible == true)
            {
                if (Entry_Coladatext != "")
                {
                    PopupNserieColadaLote_AceptarEnabled = true;
                }
                else
                {
                    PopupNserieColadaLote_AceptarEnabled = false;
                }
            }

            colada = Entry_Coladatext;
            lote = Entry_Lotetext;
        }

        /// <summary>
        /// Text filter over the list already loaded in OFs, with no fetch: a row is kept when
        /// OFValido matches and, unless the non-realizable toggle is on, cantidadPosibles is above
        /// 0. The same finished-operation rule as corto and todas is applied before sorting.
        /// </summary>
        private void NuevaBusqueda()
        {
            OFsFiltrado.data.Clear();

            OFsFiltrado.data = new ObservableCollection<OFsResponse>(OFs.data.Where(OF => (OFValido(OF) && (ToggleVerOperacionesNoRealizables || OF.cantidadPosibles > 0))));

			OFsFiltrado.data = new ObservableCollection<OFsResponse>(OFsFiltrado.data.Where(f => 
				    (mostrarFinalizadasBusquedaAvanzada)
				 || (!mostrarFinalizadasBusquedaAvanzada && 
							 (
						           (maquinaActual.operacionPreviaFinalizada && Convert.ToInt32(maquinaActual.idOperacion) != Convert.ToInt32(f.idOperacion)) //En el momento de finalizar la operacion previa listamos todas sus siguientes
						        || (!maquinaActual.operacionPreviaFinalizada)
							 )
				    )
				)
			);

			GridOF = new ObservableCollection<OFsResponse>(OFsFiltrado.data.OrderBy(x => x.refOF.ToString()).ThenBy(x => x.nombrePieza).ThenBy(x => Convert.ToInt32(x.secuencia)));

		}

        /// <summary>
        /// A row passes when any of six fields contains the label text, ignoring case; "abc"
        /// matches a cliente of "ABC Metal", and an empty text matches every row. Testimado is
        /// compared through its ToString form.
        /// </summary>
        private bool OFValido(OFsResponse OF)
        {
            if (!OF.refOF.Contains(this.BusquedaLabelText, StringComparison.OrdinalIgnoreCase) &&
                !OF.cliente.Contains(this.BusquedaLabelText, StringComparison.OrdinalIgnoreCase) &&
                !OF.nombrePieza.Contains(this.BusquedaLabelText, StringComparison.OrdinalIgnoreCase) &&
                !OF.nombreParte.Contains(this.BusquedaLabelText, StringComparison.OrdinalIgnoreCase) &&
                !OF.nombrePrograma.Contains(this.BusquedaLabelText, StringComparison.OrdinalIgnoreCase) &&
                !OF.Testimado.ToString().Contains(this.BusquedaLabelText, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Opens the advanced search with an empty text, the stored compatible-machines choice
        /// (true when none has been stored yet) and finished operations always unchecked.
        /// </summary>
        public void BusquedaAvanzada()
        {
            this.PopUpBusquedaAvanzadaOpen = true;
            BusquedaAvanzadaEntryText = "";
            if (!Application.Current.Properties.ContainsKey("chck_SoloMaqCompatiblesChecked_AsignarOF"))
            {
                Application.Current.Properties["chck_SoloMaqCompatiblesChecked_AsignarOF"] = true;
            }
            this.chck_SoloMaqCompatiblesChecked = Convert.ToBoolean(Application.Current.Properties["chck_SoloMaqCompatiblesChecked_AsignarOF"]);
            this.chck_MostrarFinalizadasChecked = false;
        }

        /// <summary>
        /// Relies on BusquedaAvanzada having set the text to "" before the first change.
        /// </summary>
        private void BusquedaAvanzadaEntry_TextChanged()
        {
            if (BusquedaAvanzadaEntryText.Equals(""))
            {
                Buscar_Popup_BtnEnabled = false;
            }
            else
            {
                Buscar_Popup_BtnEnabled = true;
            }
        }

        /// <summary>
        /// An empty text shows an error and stops. Otherwise the non-realizable toggle is forced
        /// on, each setting is shifted into its Previo field before the new value is stored, and
        /// the full list is reloaded. todas is not awaited; it lowers IsBusy when it finishes or
        /// fails.
        /// </summary>
        private void Buscar_Popup_Clicked()
        {
            IsBusy = true;
            if (String.IsNullOrEmpty(BusquedaAvanzadaEntryText))
            {
                Device.BeginInvokeOnMainThread(() =>
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorTextoBusquedaVacio, LangFile.Aceptar));
                IsBusy = false;
                return;
            }

            ToggleVerOperacionesNoRealizables = true;
            textoBusquedaAvanzadaPrevio = textoBusquedaAvanzada;
            textoBusquedaAvanzada = this.BusquedaAvanzadaEntryText;
            soloMaqCompatiblesBusquedaAvanzadaPrevio = soloMaqCompatiblesBusquedaAvanzada;
            soloMaqCompatiblesBusquedaAvanzada = chck_SoloMaqCompatiblesChecked;
            mostrarFinalizadasBusquedaAvanzadaPrevio = mostrarFinalizadasBusquedaAvanzada;
            mostrarFinalizadasBusquedaAvanzada = chck_MostrarFinalizadasChecked;
            PopUpBusquedaAvanzadaOpen = false;
            this.todas();
        }

        private void Cancelar_Popup_Clicked()
        {
            PopUpBusquedaAvanzadaOpen = false;
        }


        /// <summary>
        /// Pushes the AsignarOFIndiferida page with the chosen operation, the first work item id,
        /// the machine and the collected colada, lote and serial number; that page completes the
        /// assignment.
        /// </summary>
        private void asignarOFIndiferida()
        {
            AsignarOFIndiferida asignarOFIndiferida = new AsignarOFIndiferida(selectedOF, items[0].id, maquinaActual,
                colada, lote, Entry_Nserietext);

            Application.Current.MainPage.Navigation.PushModalAsync(asignarOFIndiferida, false);
        }

        /// <summary>
        /// Sends the assignment for the loss period in perdida. A failure shows an error and stays
        /// on the page; a success shows a confirmation and pops one modal page without animation.
        /// </summary>
        private async void asignarOFPerdidas()
        {
            AsignarOFIndiferidaRequest request = new AsignarOFIndiferidaRequest();
            request.idOperacion = selectedOF.idOperacion;
            request.idPlanificado = selectedOF.id.ToString();
            request.idMaquina = this.maquinaActual.id.ToString();
            request.numoperario = GlobalObject.UserData.numOperario.ToString();
            request.idHistoricoProcesos = selectedOF.idHistorico.ToString();
            request.idProcesoTipo = 1; //Se hace trabajo
            request.idMantenimiento = 0; //Se deja mantenimiento a 0
            request.idPlanificadoLargo = -1;
            // Missing values are sent as empty strings instead of null.
            request.colada = colada ?? "";
            request.lote = lote ?? "";
            request.nserie = Entry_Nserietext ?? "";
            request.offline = this.maquinaActual.puestoOffline;
            request.fechaInicio = perdida.fechaInicio;
            request.fechaFin = perdida.fechaFin;

            bool exito = await _asignarOFIndiferidoService.asignarOFIndiferida(request);

            if (!exito)
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, "", LangFile.Aceptar);
                return;
            }

            Application.Current.MainPage.DisplayAlert(LangFile.Exito, LangFile.OperacionCorrecta, LangFile.Aceptar);
            
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Scanning is unavailable on UWP. The scanning flag is set before the scanner page is
        /// pushed so the "dispose" sent while this page disappears does not remove the
        /// subscriptions. Only an explicit Denied permission stops here; other non-granted statuses
        /// still open the scanner.
        /// </summary>
        private async void leerPegatina()
        {
            if (Device.RuntimePlatform.Equals("UWP"))
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.errorFuncionNoSoportada, LangFile.Aceptar);
                return;
            }

            this.scanning = true;

            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if(status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }
            
            if(status == PermissionStatus.Denied)
            {
                return;
            }

            ZXingScannerPage scanPage = new ZXingScannerPage();

            // The result handler runs off the UI thread, so stopping the scanner, popping its page
            // and parsing the text are marshalled to the main thread.
            scanPage.OnScanResult += (result) =>
            {
                // Stop scanning
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.scanning = false;
                    scanPage.IsScanning = false;
                    scanPage.IsVisible = false;

                    Application.Current.MainPage.Navigation.PopModalAsync(false);
                    this.procesarPegatina(result.Text);
                });
            };
            Application.Current.MainPage.Navigation.PushModalAsync(scanPage, false);
        }

        /// <summary>
        /// Parses the sticker text with the configuration from the service, by separator or by
        /// fixed widths, then looks for matching operations first in the short list and then in the
        /// full list. Colada, serial number and lote values are taken from the parsed parameters
        /// and passed on with the matches.
        /// </summary>
        private async void procesarPegatina(String datosPegatina)
        {
            ConfiguracionPegatina configPegatina = await this._planificado_AsignarOFService.getStickerConfiguration();
            if (configPegatina == null)
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorLeerPegatina, LangFile.Aceptar);
                return;
            }

            // A configuration with an empty parameter list cannot match anything, so the error is
            // shown at once.
            if (configPegatina.parametros?.Count() == 0)
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorLeerPegatina, LangFile.Aceptar);
                return;
            }

            List<ParametroPegatina> parametros = new List<ParametroPegatina>();
            if (configPegatina.tieneSeparador) {
                // Only the first character of the configured separator is used.
                parametros = this.conseguirParametrosPorSeparador(datosPegatina, configPegatina.parametros, configPegatina.separador.ToCharArray()[0]);
            } else {
                parametros = this.conseguirParametrosPorLargura(datosPegatina, configPegatina.parametros);
            }

            List<OFsResponse> operacionesFiltradas = OFsCortas.data.Where(operacion => this.filtroOperaciones(operacion, parametros)).ToList();
            if (operacionesFiltradas.Count > 0)
            {
                // Example: parameters of, secuencia, lote and sticker "A1;3;L7" match rows with
                // refOF "A1" and secuencia "3", and pass "L7" as the lote.
                string colada = parametros.FirstOrDefault(parametro => parametro.nombre.Equals("colada"))?.valor ?? "";
                string nserie = parametros.FirstOrDefault(parametro => parametro.nombre.Equals("numeroSerie"))?.valor ?? "";
                string lote = parametros.FirstOrDefault(parametro => parametro.nombre.Equals("lote"))?.valor ?? "";

                this.comprobarOperacionesSeleccionadas(operacionesFiltradas, colada, lote, nserie);
            }
            else
            {
                // The full list is loaded only if it is missing or empty, using the
                // configuration's search settings and no search text.
                if (OFsLargas == null || OFsLargas.data.Count == 0) 
                {
                    soloMaqCompatiblesBusquedaAvanzada = configPegatina.soloMaquinasCompatibles;
                    mostrarFinalizadasBusquedaAvanzada = configPegatina.mostrarFinalizadas;
                    textoBusquedaAvanzada = "";
                    await todas(); 
                }

                operacionesFiltradas = OFsLargas.data.Where(operacion => this.filtroOperaciones(operacion, parametros)).ToList();
                if (operacionesFiltradas.Count > 0)
                {
                    string colada = parametros.FirstOrDefault(parametro => parametro.nombre.Equals("colada"))?.valor ?? "";
                    string nserie = parametros.FirstOrDefault(parametro => parametro.nombre.Equals("numeroSerie"))?.valor ?? "";
                    string lote = parametros.FirstOrDefault(parametro => parametro.nombre.Equals("lote"))?.valor ?? "";

                    this.comprobarOperacionesSeleccionadas(operacionesFiltradas, colada, lote, nserie);
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorLeerPegatina, LangFile.Aceptar);
                }
            }
        }

        /// <summary>
        /// The number of pieces must equal the number of configured parameters; otherwise an error
        /// is shown and an empty list is returned, which matches no operation. Pieces are paired
        /// with parameters by position.
        /// </summary>
        private List<ParametroPegatina> conseguirParametrosPorSeparador(String datosPegatina, List<ParametroPegatina> parametros, char separador)
        {
            string[] datos = datosPegatina.Split(separador);
            if (datos.Length != parametros.Count)
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorLeerPegatina, LangFile.Aceptar);
                return new List<ParametroPegatina>();
            }

            parametros = parametros.Select((parametro, index) => this.transformarParametro(parametro, datos[index])).ToList();
            return parametros;
        }

        /// <summary>
        /// Fails with an empty list when the fixed widths add up to more than the text length. Any
        /// parameter of width 0 takes the variable-length part. Example without one: widths 3 and 2
        /// on "ABC12XYZ" give "ABC" and "12", and the rest is ignored.
        /// </summary>
        private List<ParametroPegatina> conseguirParametrosPorLargura(String datosPegatina, List<ParametroPegatina> parametros)
        {
            if (parametros.Sum(parametro => parametro.largura) > datosPegatina.Length) 
            {
                return new List<ParametroPegatina>();
            }

            if (parametros.Where(parametro => parametro.largura == 0).Count() > 0) 
            {
                return this.conseguirParametrosConDatoDinamico(parametros, datosPegatina);
            }

            return this.conseguirParametros(parametros, datosPegatina);
        }

        /// <summary>
        /// One width-0 parameter absorbs what is left after the fixed ones. Leading fixed
        /// parameters are cut from the start, trailing ones from the end, and the remainder goes to
        /// the width-0 parameter. Example: widths 2, 0, 3 on "AB12345XYZ" give "AB", then "XYZ",
        /// then "12345". The result order differs from the configured order, and
        /// parametros.Reverse() reverses the caller's list in place.
        /// </summary>
        private List<ParametroPegatina> conseguirParametrosConDatoDinamico(List<ParametroPegatina> parametros, String datosPegatina)
        {
            int currentIndex = 0;

            bool candidatoInicio = parametros[0].largura == 0;
            bool candidatoFinal = parametros[parametros.Count() -1].largura == 0;
            bool candidatoCentro = !candidatoInicio && !candidatoFinal;

            List<ParametroPegatina> nuevosParametros = new List<ParametroPegatina>();
            
            if (candidatoFinal || candidatoCentro) {
                foreach (var parametro in parametros)
                {
                    if (parametro.largura == 0) break;
                    string datoParametro = datosPegatina.Substring(currentIndex, parametro.largura);
                    currentIndex += parametro.largura;
                    datosPegatina = datosPegatina.Substring(currentIndex);
                    currentIndex = 0;
                    nuevosParametros.Add(this.transformarParametro(parametro, datoParametro));
                }
            }

            if (candidatoInicio || candidatoCentro) {
                parametros.Reverse();
                // Walks back from the last character; each step cuts its width from the end and
                // moves the index to the new last character.
                currentIndex = datosPegatina.Count() - 1;
                foreach (var parametro in parametros)
                {
                    if (parametro.largura == 0) break;
                    string datoParametro = datosPegatina.Substring(currentIndex - (parametro.largura -1), parametro.largura);
                    currentIndex -= parametro.largura - 1;
                    datosPegatina = datosPegatina.Substring(0, currentIndex);
                    currentIndex -= 1;
                    nuevosParametros.Add(this.transformarParametro(parametro, datoParametro));
                }
            }

            ParametroPegatina parametroCentral = parametros.First(parametro => parametro.largura == 0);
            parametroCentral = this.transformarParametro(parametroCentral, datosPegatina);
            nuevosParametros.Add(parametroCentral);
            return nuevosParametros;
        }

        /// <summary>
        /// The shared index advances inside the Select lambda; ToList runs it once in order, so
        /// each parameter takes the next slice.
        /// </summary>
        private List<ParametroPegatina> conseguirParametros(List<ParametroPegatina> parametros, String datosPegatina)
        {
            int currentIndex = 0; 
            return parametros.Select(parametro =>
            {
                String datoParametro = "";
                datoParametro = datosPegatina.Substring(currentIndex, parametro.largura);
                currentIndex += parametro.largura;
                return this.transformarParametro(parametro, datoParametro);
            }).ToList();
        }

        /// <summary>
        /// Nameless or "ignorar" parameters come back unchanged and without a value. Any other name
        /// is replaced by its property name from the map unless it already is colada, lote or
        /// numeroSerie, and the slice becomes its value.
        /// </summary>
        private ParametroPegatina transformarParametro(ParametroPegatina parametro, String dato) 
        {
            if (string.IsNullOrEmpty(parametro.nombre) || parametro.nombre.ToLower().Equals("ignorar")) return parametro;
            if (!this.ignorarParametro(parametro.nombre)) parametro.nombre = this.tipoParametro2NombreVariable[parametro.nombre.ToLower()];
            parametro.valor = dato;
            return parametro;
        }

        /// <summary>
        /// These names are not compared against operation properties; colada, lote and numeroSerie
        /// are carried as separate values instead.
        /// </summary>
        private bool ignorarParametro(String nombreParametro) 
        {
            return string.IsNullOrEmpty(nombreParametro) ||
                nombreParametro.ToLower().Equals("ignorar") ||
                nombreParametro.Equals("colada") ||
                nombreParametro.Equals("lote") ||
                nombreParametro.Equals("numeroSerie"); 
        }

        /// <summary>
        /// An empty parameter list matches nothing. Every remaining parameter must equal, as exact
        /// strings, the property of the same name read by reflection, with null read as "".
        /// Fixed-width padding is not trimmed, so "A1 " does not match refOF "A1".
        /// </summary>
        private bool filtroOperaciones(OFsResponse operacion, List<ParametroPegatina> parametros)
        {
            if (parametros.Count == 0) return false;

            foreach (ParametroPegatina parametro in parametros)
            {
                if (this.ignorarParametro(parametro.nombre))
                {
                    continue;
                }
                
                String propiedad = Convert.ToString(operacion.GetType().GetProperty(parametro.nombre).GetValue(operacion, null) ?? "");
                if (!parametro.valor.Equals(propiedad))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Among several matches the lowest oFsorden wins, and the first one wins on a tie. Without
        /// colada, lote or serial number the normal marking path runs and may ask for them; with
        /// any of them the values are stored and the dispatch runs directly, skipping the prompts.
        /// </summary>
        private void comprobarOperacionesSeleccionadas(List<OFsResponse> operacionesSeleccionadas, String colada, String lote, String nserie)
        {
            OFsResponse operacion = operacionesSeleccionadas[0];

            if (operacionesSeleccionadas.Count > 1) {
                foreach (OFsResponse operacionActual in operacionesSeleccionadas) 
                {
                    if (operacionActual.oFsorden < operacion.oFsorden) 
                    {
                        operacion = operacionActual;
                    }
                }
            }

            if (string.IsNullOrEmpty(colada) && string.IsNullOrEmpty(lote) && string.IsNullOrEmpty(nserie)) 
            {
                if (GlobalObject.UserData.IdDb != 53)
                {
                    this.MarcarOF(this.Seleccionados, operacion);
                } else
                {
                    this.MarcarOFAnterior(this.Seleccionados, operacion);
                }
            } 
            else 
            {
                this.selectedOF = operacion;
                this.colada = colada;
                this.lote = lote;
                this.Entry_Nserietext = nserie;
                
                if (multijustificacion) {
                    this.volverAMultijustificacion();
                }
                else if (distribucionPreparacion) {
                    this.volverADistribucionPreparacion();
                }
                else if (paletizado) {
                    this.volverAPaletizado();
                }
                else if (justificarPerdida) {
                    this.volverAAsignarPerdida();
                }
                else if (indiferido) {
                    this.asignarOFIndiferida();
                }
                else if (perdida != null) {
                    this.asignarOFPerdidas();
                }
                else {
                    this.AsignarOF_ejecutar();
                }
            }
        }

        /// <summary>
        /// Payload of the "observacionSeleccionada" message: the chosen observation together with
        /// the assignment data for the operation.
        /// </summary>
        [Serializable]
        public class ItemPerdidaOF
        {
            public ItemObservacionesTipo observacion { get; set; }
            public AsignarOFIndiferidaRequest informacionOF { get; set; }
        }

        /// <summary>
        /// Sends the chosen operation and the stored observation to the multijustificación screen.
        /// Piece counts are 0 and the planning and maintenance ids are -1. It closes every popup
        /// and pops one modal page, and a second one when the observation does not ask for an
        /// operation; observacion must therefore be set before this runs.
        /// </summary>
        public void volverAMultijustificacion()
        {
            var itemPerdidaOF = new ItemPerdidaOF();

            itemPerdidaOF.observacion = observacion;
            itemPerdidaOF.informacionOF = new AsignarOFIndiferidaRequest()
            {
                piezasTerminadas = 0,
                piezasAchatarradas = 0,
                piezasApartadas = 0,
                idOperacion = selectedOF.idOperacion,
                idPlanificado = "-1",
                idMaquina = maquinaActual.id.ToString(), //Para seleccionar los trabajos de la maquina que toque
                numoperario = GlobalObject.UserData.numOperario.ToString(),
                idHistoricoProcesos = selectedOF.idHistorico.ToString(),
                idProcesoTipo = maquinaActual.idProcesosTipo,
                idMantenimiento = -1,
                idPlanificadoLargo = -1,
                colada = colada,
                nserie = Entry_Nserietext,
                lote = lote,
                offline = this.maquinaActual.puestoOffline,
                finalizado = false,
                ordenOperacion = selectedOF.oFsorden,
                numeroOF = selectedOF.refOF
            };

            Xamarin.Forms.MessagingCenter.Send(this, "observacionSeleccionada", itemPerdidaOF);

            this.PopUpBusquedaAvanzadaOpen = false;
            this.PopUpColadaLoteDORTALIXOpen = false;
            this.PopUpNserieColadaLoteOpen = false;

            Panel_NserieVisible = false;
            Panel_ColadaVisible = false;
            Panel_LoteVisible = false;

            this.IsBusy = false;

            // Se ejecuta uno por uno para que no se bugue la implementacion de Telerik
            Application.Current.MainPage.Navigation.PopModalAsync(false);
            if (!itemPerdidaOF.observacion.solicitarOperacion)
            {
                Application.Current.MainPage.Navigation.PopModalAsync(false);
            }
        }

        /// <summary>
        /// Sends one DistribucionTiemposModel for the chosen operation with the collected colada,
        /// serial number and lote, then closes the popups and pops one modal page. cantidad must
        /// convert to an int.
        /// </summary>
        public void volverADistribucionPreparacion()
        {
            DistribucionTiemposModel operacion = new DistribucionTiemposModel();
            operacion.idOperacion = Convert.ToInt32(selectedOF.idOperacion);
            operacion.idMaquina = maquinaActual.id;
            operacion.idOperario = GlobalObject.UserData.numOperario;
            operacion.colada = this.colada;
            operacion.nSerie = Entry_Nserietext;
            operacion.lote = this.lote;
            operacion.numeroOF = this.selectedOF.refOF;
            operacion.nombreCliente = this.selectedOF.cliente;
            operacion.nombrePieza = this.selectedOF.nombrePieza;
            operacion.nombreOperacion = this.selectedOF.nombrePrograma;
            operacion.cantidadTotal = Convert.ToInt32(selectedOF.cantidad);
            operacion.tiempoEstimado = selectedOF.tiempoEstimado;

            Xamarin.Forms.MessagingCenter.Send(this, "operacionSeleccionada", operacion);

            this.PopUpBusquedaAvanzadaOpen = false;
            this.PopUpColadaLoteDORTALIXOpen = false;
            this.PopUpNserieColadaLoteOpen = false;

            Panel_NserieVisible = false;
            Panel_ColadaVisible = false;
            Panel_LoteVisible = false;

            this.IsBusy = false;

            // Se ejecuta uno por uno para que no se bugue la implementacion de Telerik
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Builds one model per serial-number entry with the same operation data; three entries
        /// give three models that differ only in colada, serial number and lote.
        /// </summary>
        public ObservableCollection<DistribucionTiemposModel> volverADistribucionPreparacion_asignarMultiplesNseries(ObservableCollection<AsignarOF_nSerieModel> nSeries_multiples)
        {
            var operacionesSeleccionadas = new ObservableCollection<DistribucionTiemposModel>();
            DistribucionTiemposModel operacion;
            foreach (AsignarOF_nSerieModel nSerie in nSeries_multiples) 
            {
                operacion = new DistribucionTiemposModel();
                operacion.idOperacion = Convert.ToInt32(selectedOF.idOperacion);
                operacion.idMaquina = maquinaActual.id;
                operacion.idOperario = GlobalObject.UserData.numOperario;
                operacion.numeroOF = this.selectedOF.refOF;
                operacion.nombreCliente = this.selectedOF.cliente;
                operacion.nombrePieza = this.selectedOF.nombrePieza;
                operacion.nombreOperacion = this.selectedOF.nombrePrograma;
                operacion.cantidadTotal = Convert.ToInt32(selectedOF.cantidad);
                operacion.tiempoEstimado = selectedOF.tiempoEstimado;
                operacion.colada = nSerie.colada;
                operacion.nSerie = nSerie.numeroSerie;
                operacion.lote = nSerie.lote;
                operacionesSeleccionadas.Add(operacion);
            }

            return operacionesSeleccionadas;
        }

        /// <summary>
        /// Sends the chosen operation to the palletising screen as
        /// "operacionSeleccionadaPaletizado", then closes the popups and pops one modal page.
        /// </summary>
        public void volverAPaletizado()
        {
            PaletizadoModel operacion = new PaletizadoModel();
            operacion.idOperacion = Convert.ToInt32(selectedOF.idOperacion);
            operacion.idMaquina = maquinaActual.id;
            operacion.colada = this.colada;
            operacion.nSerie = Entry_Nserietext;
            operacion.lote = this.lote;
            operacion.numeroOF = this.selectedOF.refOF;
            operacion.nombreCliente = this.selectedOF.cliente;
            operacion.nombrePieza = this.selectedOF.nombrePieza;
            operacion.nombreOperacion = this.selectedOF.nombrePrograma;

            Xamarin.Forms.MessagingCenter.Send(this, "operacionSeleccionadaPaletizado", operacion);

            this.PopUpBusquedaAvanzadaOpen = false;
            this.PopUpColadaLoteDORTALIXOpen = false;
            this.PopUpNserieColadaLoteOpen = false;

            Panel_NserieVisible = false;
            Panel_ColadaVisible = false;
            Panel_LoteVisible = false;

            this.IsBusy = false;

            // Se ejecuta uno por uno para que no se bugue la implementacion de Telerik
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Builds the same request as volverAMultijustificacion but sends it as
        /// "operacionSeleccionada"; MessagingCenter tells it apart from the
        /// DistribucionTiemposModel message of the same name by its argument type. The page is
        /// popped with animation first, and the send is posted to the main thread instead of being
        /// made inline.
        /// </summary>
        public async void volverAAsignarPerdida()
        {
            var operacion = new AsignarOFIndiferidaRequest()
            {
                piezasTerminadas = 0,
                piezasAchatarradas = 0,
                piezasApartadas = 0,
                idOperacion = selectedOF.idOperacion,
                idPlanificado = "-1",
                idMaquina = maquinaActual.id.ToString(), //Para seleccionar los trabajos de la maquina que toque
                numoperario = GlobalObject.UserData.numOperario.ToString(),
                idHistoricoProcesos = selectedOF.idHistorico.ToString(),
                idProcesoTipo = maquinaActual.idProcesosTipo,
                idMantenimiento = -1,
                idPlanificadoLargo = -1,
                colada = colada,
                nserie = Entry_Nserietext,
                lote = lote,
                offline = this.maquinaActual.puestoOffline,
                finalizado = false,
                ordenOperacion = selectedOF.oFsorden,
                numeroOF = selectedOF.refOF
            };

            this.PopUpBusquedaAvanzadaOpen = false;
            this.PopUpColadaLoteDORTALIXOpen = false;
            this.PopUpNserieColadaLoteOpen = false;

            Panel_NserieVisible = false;
            Panel_ColadaVisible = false;
            Panel_LoteVisible = false;

            this.IsBusy = false;

            // Se ejecuta uno por uno para que no se bugue la implementacion de Telerik
            Application.Current.MainPage.Navigation.PopModalAsync();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(this, "operacionSeleccionada", operacion);
            });
        }
    }
}
