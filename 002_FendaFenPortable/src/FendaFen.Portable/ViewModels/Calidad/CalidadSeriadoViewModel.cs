/*
 * Drives the quality-measurement screen for one serial piece of a machine operation. It loads the
 * operation's quality configuration and its dimension ("cota") definitions, matches them to the
 * stored history rows for this piece, and creates blank rows for the current piece number when
 * none exist yet. The result is published as ListaTab1 for binding. The page sends edits through
 * MessagingCenter messages that toggle yes/no answers, pick tool serial numbers, and check typed
 * measurements; each check colours out-of-tolerance rows and recomputes formula dimensions through
 * dictValoresFuncion. Commands take photos, save rows unvalidated, validate them after tolerance
 * and observation checks, or switch to a view of every dimension across operations. Successful
 * saves and validations reload everything through cargarDatosIniciales.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    /// <summary>
    /// Every service call below is keyed by the DatosMaquina passed in: its idOperacion,
    /// numeroSerieHP, id and idHistoricoOperaciones. The view model keeps two parallel sources:
    /// listaValores holds dimension definitions and listaHistoricoValores holds stored
    /// measurements, and each displayed ValorCalidad is built by joining the two on
    /// idOFs_Operaciones_Valor.
    /// </summary>
    public class CalidadSeriadoViewModel : BaseModel
    {
        /// <summary>
        /// Set to true at the start of each load, message handler and save, and back to false when
        /// each finishes. The setter raises PropertyChanged on every assignment, even when the
        /// value does not change.
        /// </summary>
        bool _isBusy;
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
        /// Stays false while loading and on every early exit. It becomes true only after ListaTab1
        /// has been built from history rows.
        /// </summary>
        bool _contenedorDatosVisible;
        public bool ContenedorDatosVisible
        {
            get { return _contenedorDatosVisible; }
            set
            {
                _contenedorDatosVisible = value;
                OnPropertyChanged("ContenedorDatosVisible");
            }
        }

        /// <summary>
        /// Created once in the constructor. It performs every load and save the screen makes:
        /// configuration, definitions, history, tools, image upload and download, saving and
        /// validation.
        /// </summary>
        private readonly CalidadService _calidadService;
        /// <summary>
        /// The machine/operation/piece context. Its fields select which definitions and history
        /// rows are loaded. In CargarTodasCotasCalidad, idHistoricoOperaciones decides which rows
        /// belong to the current operation.
        /// </summary>
        private readonly DatosMaquina maquinaActual;

        /// <summary>
        /// Stays null until the first CargarTodasCotasCalidad call, which loads every definition
        /// for the operation and serial number. Later toggles reuse it, and calcularFuncion reads
        /// it only while TodasCotasSeleccionado is true.
        /// </summary>
        private ObservableCollection<ValorCalidad> cotasCalidadTodas;
        /// <summary>
        /// History rows for all dimensions. Like cotasCalidadTodas, it is loaded once on the first
        /// CargarTodasCotasCalidad call and then read when formulas are evaluated in the
        /// all-dimensions view.
        /// </summary>
        private ObservableCollection<ValorHistoricoCalidad> listaHistoricoValoresTodos;
        /// <summary>
        /// Serial-number records for every tool referenced by the loaded definitions, as returned
        /// by getdatosSerieUtillaje. asociarValoresUtillajes filters it by idConsumible to build
        /// the picker lists.
        /// </summary>
        private ObservableCollection<numSerieUtillaje> listaUtillajesDB = new ObservableCollection<numSerieUtillaje>();
        /// <summary>
        /// One entry is added per definition with utillaje &gt; 0. If two definitions share a tool,
        /// that tool gets two entries, and the later Find calls return the first one.
        /// obtenerUtillajes replaces this list on each load so a reload does not keep adding
        /// entries.
        /// </summary>
        private List<ListaNumSerieUtillajeParaAsociar> listaUtillajes = new List<ListaNumSerieUtillajeParaAsociar>();

        /// <summary>
        /// Dependency index for formula dimensions. The key is the orden of a plain dimension, and
        /// the value lists the formula rows whose expression references "#orden". Keys are created
        /// only by add2Diccionario, and calcularFuncion appends only under keys that already exist.
        /// A formula is therefore linked to a dimension only if that dimension was processed
        /// earlier in the same loop.
        /// </summary>
        private Dictionary<int, List<ValorCalidad>> dictValoresFuncion = new Dictionary<int, List<ValorCalidad>>();
        
        /// <summary>
        /// The constructor subscribes to messages first, so page messages are handled from the
        /// start. initialize is async void, so the constructor returns before any data has loaded.
        /// </summary>
        public CalidadSeriadoViewModel(DatosMaquina maquina)
        {
            _calidadService = new CalidadService();
            maquinaActual = maquina;
            subscribe2MessageCenters();
            initialize();
        }

        #region Declaraciones Privadas

        /// <summary>
        /// Read from Application.Current.Properties in cargarConfiguracionInicial, defaulting to
        /// false. When true, validarValores lets the operator confirm and continue with
        /// out-of-range values; when false, validation stops with a warning.
        /// </summary>
        private bool Permitir_valorCalidadFueraLimites;
        private int numPrimerasPiezasOk;
        private int idPiezaNoOkNoCriticas;
        private int idPiezaNoOkCriticas;
        /// <summary>
        /// Observation-prompt mode used by validarValores. Values 1 and 4 require a non-empty
        /// observation when values are out of range. Value 1 also prompts when values are in range.
        /// Value 3 prompts only when at least one row is critical.
        /// </summary>
        private int idObservaciones;
        private bool resetearFrecuencias;
        /// <summary>
        /// Copied into each blank history row created in procesarFrecuenciasPorValor. Each row then
        /// carries its own inputarSoloDecimales flag, which the value checks read and clear after
        /// the first conversion.
        /// </summary>
        private bool inputarSoloDecimales;
        /// <summary>
        /// Set only after the configuration loads successfully. initialize checks it so that data
        /// loading does not run after the no-configuration warning and navigation back.
        /// </summary>
        private bool configuracionCargada;

        /// <summary>
        /// The rows bound to the main tab. procesarCotasHistorico and CargarTodasCotasCalidad
        /// replace the whole collection instead of editing it, so the setter's PropertyChanged
        /// refreshes the view. Messages with idLista 1 and the value checks look up their rows
        /// here.
        /// </summary>
        ObservableCollection<ValorCalidad> _listaTab1;
        public ObservableCollection<ValorCalidad> ListaTab1
        {
            get
            {
                return this._listaTab1;
            }

            set
            {
                this._listaTab1 = value;
                OnPropertyChanged("ListaTab1");
            }
        }

        /// <summary>
        /// Set in cargarDatosIniciales from the piece text, the serial number and numeroPieza. It
        /// is also passed to the validation confirm prompt.
        /// </summary>
        private string _primerTabTitulo;
        public string PrimerTabTitulo
        {
            get
            {
                return this._primerTabTitulo;
            }

            set
            {
                this._primerTabTitulo = value;
                OnPropertyChanged("PrimerTabTitulo");
            }
        }

        /// <summary>
        /// Piece position returned by getPosicionPieza. Its string form is written as frecuencia on
        /// every new, saved or validated row, which ties each stored measurement to this piece
        /// number.
        /// </summary>
        private int numeroPieza;
        #endregion

        #region Declaraciones Publicas
        /// <summary>
        /// Starts true and is recomputed on every history load. It becomes false as soon as any
        /// history row for the piece is marked validada.
        /// </summary>
        private bool _valoresEditables = true;
        public bool ValoresEditables
        {
            get
            {
                return this._valoresEditables;
            }

            set
            {
                this._valoresEditables = value;
                OnPropertyChanged("ValoresEditables");
            }
        }

        /// <summary>
        /// Target list for MessagingCenter messages with idLista 5 and the list that
        /// guardarValoresUltimasValidadas sends. This class only reads it.
        /// </summary>
        ObservableCollection<ValorCalidad> _listaVistaUltimasValidadas;
        public ObservableCollection<ValorCalidad> ListaVistaUltimasValidadas
        {
            get
            {
                return this._listaVistaUltimasValidadas;
            }

            set
            {
                this._listaVistaUltimasValidadas = value;
                OnPropertyChanged("ListaVistaUltimasValidadas");
            }
        }

        /// <summary>
        /// False while loading or saving. It is set back to true once rows are shown or a save,
        /// validation or prompt ends.
        /// </summary>
        private bool _botonesEnable;
        public bool BotonesEnable
        {
            get
            {
                return this._botonesEnable;
            }

            set
            {
                this._botonesEnable = value;
                OnPropertyChanged("BotonesEnable");
            }
        }

        /// <summary>
        /// Shows the photo popup. handle_image_click opens it once ImagenPopUp holds the row's
        /// image, and the close, replace and delete commands hide it.
        /// </summary>
        private bool _abrirPopUpFoto;
        public bool AbrirPopUpFoto
        {
            get
            {
                return this._abrirPopUpFoto;
            }

            set
            {
                this._abrirPopUpFoto = value;
                OnPropertyChanged("AbrirPopUpFoto");
            }
        }
        private ImageSource _imagenPopUp;
        public ImageSource ImagenPopUp
        {
            get
            {
                return this._imagenPopUp;
            }

            set
            {
                this._imagenPopUp = value;
                OnPropertyChanged("ImagenPopUp");
            }
        }
        /// <summary>
        /// Dimension definitions for the current operation and piece, loaded in
        /// cargarDatosIniciales. An empty result is replaced by an empty collection and triggers
        /// the no-dimensions exit.
        /// </summary>
        private ObservableCollection<ValorCalidad> listaValores;
        /// <summary>
        /// Stored measurement rows for the current piece. When the service returns none,
        /// procesarFrecuenciasPorValor fills this collection with one blank row per definition
        /// before saving them.
        /// </summary>
        private ObservableCollection<ValorHistoricoCalidad> listaHistoricoValores;

        /// <summary>
        /// Opens the last-validated overlay. verUltimasValidadas sets it before loading its data,
        /// and cancelarUltimasValidadas clears it.
        /// </summary>
        private bool _openUltimasValidadas;
        public bool OpenUltimasValidadas
        {
            get
            {
                return this._openUltimasValidadas;
            }

            set
            {
                this._openUltimasValidadas = value;
                OnPropertyChanged("OpenUltimasValidadas");
            }
        }

        private ObservableCollection<ultimasValidadasInfoGrid> _listaUltimasValidadas;
        public ObservableCollection<ultimasValidadasInfoGrid> ListaUltimasValidadas
        {
            get
            {
                return this._listaUltimasValidadas;
            }

            set
            {
                this._listaUltimasValidadas = value;
                OnPropertyChanged("ListaUltimasValidadas");
            }
        }

        /// <summary>
        /// Flipped at the start of every CargarTodasCotasCalidad call. While true, calcularFuncion
        /// takes its referenced values from the all-dimensions collections instead of the current
        /// ones.
        /// </summary>
        private bool _todasCotasSeleccionado;
        public bool TodasCotasSeleccionado
        {
            get
            {
                return this._todasCotasSeleccionado;
            }

            set
            {
                this._todasCotasSeleccionado = value;
                OnPropertyChanged("TodasCotasSeleccionado");
            }
        }

        /// <summary>
        /// The row whose photo popup is open. Btn_Reemplazar_Foto and Btn_Eliminar_Foto act on it,
        /// so it must be set by handle_image_click before those commands run.
        /// </summary>
        ValorCalidad valorCalidadSeleccionadoModal;
        /// <summary>
        /// Holds the operator number from GlobalObject.UserData.numOperario. The rows themselves
        /// record GlobalObject.UserData.Id as idOperario.
        /// </summary>
        int idOperario;


        /// <summary>
        /// This column flag and the next three are set together by VisibilidadColumnas each time
        /// the rows are rebuilt during loading.
        /// </summary>
        bool _utillajeVisible_Tab1;
        public bool UtillajeVisible_Tab1
        {
            get
            {
                return this._utillajeVisible_Tab1;
            }

            set
            {
                this._utillajeVisible_Tab1 = value;
                OnPropertyChanged("UtillajeVisible_Tab1");
            }
        }
        bool _nSerieUtillajeVisible_Tab1;
        public bool NSerieUtillajeVisible_Tab1
        {
            get
            {
                return this._nSerieUtillajeVisible_Tab1;
            }

            set
            {
                this._nSerieUtillajeVisible_Tab1 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab1");
            }
        }

        bool _cantPiezasRevisarVisible;
        public bool CantPiezasRevisarVisible
        {
            get
            {
                return this._cantPiezasRevisarVisible;
            }

            set
            {
                this._cantPiezasRevisarVisible = value;
                OnPropertyChanged("CantPiezasRevisarVisible");
            }
        }

        bool _importanciaCaracteristicaVisible;
        public bool ImportanciaCaracteristicaVisible
        {
            get
            {
                return this._importanciaCaracteristicaVisible;
            }

            set
            {
                this._importanciaCaracteristicaVisible = value;
                OnPropertyChanged("ImportanciaCaracteristicaVisible");
            }
        }
        #endregion


        #region Comandos de la pagina

        /// <summary>
        /// Each getter builds a new Command on every access. CImage_Handler receives the tapped row
        /// as its parameter, and the other photo commands act on valorCalidadSeleccionadoModal.
        /// </summary>
        public ICommand CImage_Handler
        {
            get
            {
                return new Command<ValorCalidad>(x => handle_image_click(x));
            }
        }

        public ICommand CImage_Close
        {
            get
            {
                return new Command(() => cerrarFotoOperacion());
            }
        }

        public ICommand CImage_Reemplazar
        {
            get
            {
                return new Command(() => Btn_Reemplazar_Foto());
            }
        }

        public ICommand CImage_Eliminar
        {
            get
            {
                return new Command(() => Btn_Eliminar_Foto());
            }
        }

        /// <summary>
        /// The string parameter is passed to validarTab, which ignores it and always validates
        /// ListaTab1 under PrimerTabTitulo.
        /// </summary>
        public ICommand CValidar
        {
            get
            {
                return new Command<string>(x => validarTab(x));
            }
        }
        
        public ICommand CGuardar
        {
            get
            {
                return new Command(() => guardarValores());
            }
        }

        public ICommand CUltimasValidadas
        {
            get
            {
                return new Command(() => verUltimasValidadas());
            }
        }

        public ICommand CCancelarUltimasValidadas
        {
            get
            {
                return new Command(() => cancelarUltimasValidadas());
            }
        }

        /// <summary>
        /// Each execution toggles between the current-operation dimensions and every dimension for
        /// the operation and serial number.
        /// </summary>
        public ICommand CCargarTodasCotasCalidad
        {
            get
            {
                return new Command(() => CargarTodasCotasCalidad());
            }
        }

        #endregion
        #region Metodos de la pagina y auxiliares

        /// <summary>
        /// Unsubscribe runs before each Subscribe, so calling this again on the same instance keeps
        /// one handler per message. Every handler here accepts only messages sent by a
        /// CalidadSeriado page, and the two value checks always edit ListaTab1.
        /// </summary>
        private void subscribe2MessageCenters()
        {
            MessagingCenter.Unsubscribe<CalidadSeriado, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo");
            MessagingCenter.Subscribe<CalidadSeriado, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo", (sender, arg) =>
            {
                modeloEnvioDatosCombosUtillaje tmp = arg;
                actualizarCombos(tmp);
            });

            MessagingCenter.Unsubscribe<CalidadSeriado, modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo");
            // idBoton 0 means the yes button and 1 means the no button. Any other value is
            // ignored.
            MessagingCenter.Subscribe<CalidadSeriado, modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo", (sender, arg) =>
            {
                modeloEnvioDatosBotonesSiNo tmp = arg;
                switch (tmp.idBoton)
                {
                    case 0:
                        actualizarSi(tmp);
                        break;

                    case 1:
                        actualizarNo(tmp);
                        break;
                }
            });

            MessagingCenter.Unsubscribe<CalidadSeriado, modeloEnvioDatosValores>(this, "checkValueComplete");
            // checkValueComplete and checkFocusOut run the same check on ListaTab1. The first
            // reacts to value completion and the second to focus loss.
            MessagingCenter.Subscribe<CalidadSeriado, modeloEnvioDatosValores>(this, "checkValueComplete", (sender, arg) =>
            {
                modeloEnvioDatosValores tmp = arg;
                valueCompletedCheck(tmp, ListaTab1);
            });

            MessagingCenter.Unsubscribe<CalidadSeriado, modeloEnvioDatosValores>(this, "checkFocusOut");
            MessagingCenter.Subscribe<CalidadSeriado, modeloEnvioDatosValores>(this, "checkFocusOut", (sender, arg) =>
            {
                modeloEnvioDatosValores tmp = arg;
                valueFocusOutCheck(tmp, ListaTab1);
            });

        }

        /// <summary>
        /// The steps run in strict order. Configuration must load first because
        /// cargarDatosIniciales depends on fields it sets. VisibilidadColumnas runs last because it
        /// reads ListaTab1 and listaValores. If the configuration is missing, loading stops after
        /// the warning.
        /// </summary>
        private async void initialize()
        {
            await cargarConfiguracionInicial();
            if (!configuracionCargada) return;
            await cargarDatosIniciales();
            VisibilidadColumnas();
        }
        /// <summary>
        /// Shows a column only when at least one row needs it. Nothing changes if ListaTab1 has not
        /// been built yet.
        /// </summary>
        private void VisibilidadColumnas()
        {
            if (ListaTab1 != null)
            {
                // A tool column counts as needed only for names that are not null, empty, or "-".
                // So a list whose names are all "-" keeps it hidden.
                UtillajeVisible_Tab1 = ListaTab1.Where(f => (f.utillajeNombre != "" && f.utillajeNombre != "-" && f.utillajeNombre != null)).Count() > 0;
                NSerieUtillajeVisible_Tab1 = ListaTab1.Where(f => (f.mostrarUtillaje == true)).Count() > 0;
                // The pieces-to-review count is taken from the definitions in listaValores, not
                // from the displayed rows. Rows with tipoFrecuencia 2 enable it, and the
                // importance column follows the same flag.
                CantPiezasRevisarVisible = listaValores.Where(f => (f.tipoFrecuencia == 2)).Count() > 0;
                ImportanciaCaracteristicaVisible = CantPiezasRevisarVisible;
            }
        }

        /// <summary>
        /// Loads the configuration for maquinaActual.idOperacion and copies its fields into this
        /// instance. IsBusy is set here and stays true through cargarDatosIniciales until rows are
        /// shown.
        /// </summary>
        private async Task cargarConfiguracionInicial()
        {
            IsBusy = true;
            configuracionCalidadOperacion config = await _calidadService.CargarConfiguracionCalidadOperacion(maquinaActual.idOperacion);
            
            // With no configuration the screen hides its data, warns, and leaves.
            // configuracionCargada stays false, so initialize does not go on to load data.
            if (config == null)
            {
                ContenedorDatosVisible = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.nohayoperacionasignada, LangFile.Aceptar);
                volverAtras();
                // volverAtras only sends a message on iOS. The modal pop runs on every platform
                // and is not awaited.
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                IsBusy = false;
                return;
            }
            numPrimerasPiezasOk = config.primerasPiezasNum;
            idPiezaNoOkNoCriticas = config.IdControlarCotasNoCriticas;
            idPiezaNoOkCriticas = config.IdControlarCotasCriticas;
            idObservaciones = config.IdObservacionPiezas;
            resetearFrecuencias = config.resetearFrecuencia;
            inputarSoloDecimales = config.inputarSoloDecimales;
            // A stored value under this key must be a bool for the cast to work. A missing key
            // means values out of limits cannot be accepted.
            Permitir_valorCalidadFueraLimites = (Application.Current.Properties.ContainsKey("Permitir_valorCalidadFueraLimites")) ? (bool)Application.Current.Properties["Permitir_valorCalidadFueraLimites"] : false;
            configuracionCargada = true;
        }

        /// <summary>
        /// Runs at start-up and again after each successful save or validation. It reloads the
        /// piece number, definitions, history and tools, then builds ListaTab1 along one of two
        /// paths: existing history rows are displayed, or new blank rows are created first.
        /// </summary>
        private async Task cargarDatosIniciales()
        {
            idOperario = GlobalObject.UserData.numOperario;
            BotonesEnable = false;
            ContenedorDatosVisible = false;
            AbrirPopUpFoto = false;
            // The piece position is fetched before anything else because the title and every saved
            // row's frecuencia use it.
            numeroPieza = await _calidadService.getPosicionPieza(maquinaActual.idOperacion, maquinaActual.numeroSerieHP, maquinaActual.id);

            var d = await _calidadService.CargarValoresCalidadSeriado(maquinaActual.idOperacion, maquinaActual.numeroSerieHP, maquinaActual.id);
            listaValores = d ?? new ObservableCollection<ValorCalidad>();

            // With no definitions there is nothing to measure, so the screen warns, navigates back
            // and stops loading.
            if (listaValores.Count == 0)
            {
                ContenedorDatosVisible = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.noCotasCalidad, LangFile.Aceptar);
                volverAtras();
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                IsBusy = false;
                return;
            }
            // When any definition has tipoFrecuencia 2, the service is asked to create time-based
            // quality rows before history is read. Those rows can then appear in the history
            // loaded next.
            if (listaValores.Where(f => (f.tipoFrecuencia == 2)).Count() > 0)
            {
                await _calidadService.Crear_ValoresCalidad_Tiempo(maquinaActual.id, maquinaActual.idOperacion, maquinaActual.numeroSerieHP, maquinaActual.coladaHP, maquinaActual.loteHP);
            }

            listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);

            // Runs after listaValores is loaded because it collects the tool ids from those
            // definitions.
            await obtenerUtillajes();

            PrimerTabTitulo = LangFile.Pieza + " " + maquinaActual.numeroSerieHP + " N.Pieza: " + numeroPieza.ToString();

            // Existing history means the piece was already started: rows are displayed as stored.
            // Otherwise the theoretical frequencies are updated and blank rows are created through
            // procesarFrecuenciasPorValor.
            if (listaHistoricoValores.Count > 0)
            {
                procesarListaValoresHistorico();
                BotonesEnable = true;
                IsBusy = false;
                ContenedorDatosVisible = true;
            }
            else
            {
                await _calidadService.updateNserieFrecuenciasTeoricas(maquinaActual.idOperacion, maquinaActual.numeroSerieHP);
                // procesarListaValores ends in the async void procesarFrecuenciasPorValor, which
                // is not awaited. This method can therefore return before the rows exist.
                procesarListaValores();
            }


        }

        /// <summary>
        /// Builds a comma-separated id list from the definitions' tool ids, excluding -1 and
        /// removing repeats. For example, tool ids 4, 7, 4, -1 become "4,7". That list is sent to
        /// getdatosSerieUtillaje.
        /// </summary>
        private async Task obtenerUtillajes()
        {
            string todosUtillajes=  string.Join(",", listaValores.ToList().FindAll(x => x.utillaje != -1).Select(x => x.utillaje).Distinct());
            listaUtillajesDB = await _calidadService.getdatosSerieUtillaje(todosUtillajes);
            // Cleared on every load so that asociarValoresUtillajes starts from an empty list when
            // data is reloaded after a save.
            listaUtillajes = new List<ListaNumSerieUtillajeParaAsociar>();
        }

        /// <summary>
        /// Path for a piece that already has history. The editable flag must be set before the rows
        /// are built.
        /// </summary>
        private void procesarListaValoresHistorico()
        {
            // Editable only when no stored row is validated; one validated row locks all values.
            ValoresEditables = (listaHistoricoValores.Where(valor => valor.validada == true).Count() == 0);
            asociarValoresUtillajes();
            procesarCotasHistorico();
        }

        /// <summary>
        /// Path for a new piece: tool lists are built first, and then blank history rows are
        /// created and shown.
        /// </summary>
        private void procesarListaValores()
        {
            asociarValoresUtillajes();
            procesarFrecuenciasPorValor();
        }

        /// <summary>
        /// Builds one picker source per definition that uses a tool. Definitions with utillaje 0 or
        /// -1 get none. Each entry holds the serial numbers from listaUtillajesDB whose
        /// idConsumible equals the definition's utillaje.
        /// </summary>
        private void asociarValoresUtillajes()
        {
            foreach (var valor in listaValores)
            {
                if (valor.utillaje > 0)
                {
                    ObservableCollection<numSerieUtillaje> tmpListaSerieUtillaje = new ObservableCollection<numSerieUtillaje>();
                    tmpListaSerieUtillaje = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == valor.utillaje).ToObservableCollection<numSerieUtillaje>();

                    ListaNumSerieUtillajeParaAsociar lista = new ListaNumSerieUtillajeParaAsociar();
                    lista.numSerieLista = tmpListaSerieUtillaje;
                    lista.idConsumible = valor.utillaje;
                    listaUtillajes.Add(lista);
                }
            }

        }

        /// <summary>
        /// Adds one blank history row per definition to listaHistoricoValores, with no measurement,
        /// no photo, unvalidated, and frecuencia set to the current numeroPieza. The rows are then
        /// sent to Crear_ValoresCalidad, and only after it succeeds are they turned into displayed
        /// rows.
        /// </summary>
        private async void procesarFrecuenciasPorValor()
        {
            foreach (var valor in listaValores)
            {
                ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(
                    -1, // id de ValorHistoricoCalidad
                    maquinaActual.id, // id de OFs_Operaciones_Maquinas_Historico
                    maquinaActual.idHistoricoOperaciones, // id de Historico_operaciones
                    valor.idOFs_Operaciones_Valor, // id de OFs_Operaciones_Valor
                    null, // Medicion
                    "", // foto
                    false, // validada
                    "", // observacionResponsable
                    "", // axora
                    DateTime.Now, // fecha de la validación
                    -1, // idOperario
                    numeroPieza.ToString(), // frecuencia
                    -1, // idUtillajeNserie
                    false, // valorFueraLimites
                    null, // fechaValidada
                    -1, // idOperarioValidacion
                    inputarSoloDecimales,
                    valor.tipoFrecuencia
                    );
                listaHistoricoValores.Add(valorHistorico);
            }

            // A result of -1 means creation failed. The screen then navigates back and the rows
            // are never shown, so IsBusy stays as it was.
            if (await _calidadService.Crear_ValoresCalidad(listaHistoricoValores.ToList()) == -1)
            {
                volverAtras();
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                procesarCotasHistorico();
                // This runs here as well because this method is not awaited by initialize.
                // initialize's own VisibilidadColumnas call can run before ListaTab1 exists.
                VisibilidadColumnas();
                BotonesEnable = true;
                IsBusy = false;
                ContenedorDatosVisible = true;
            }
        }

        /// <summary>
        /// Joins each history row to its definition by idOFs_Operaciones_Valor and builds a fresh
        /// ValorCalidad from both. History rows without a matching definition are skipped. The
        /// result is sorted by orden into ListaTab1. If any row throws, the catch only logs the
        /// count of rows built so far, and ListaTab1 is not replaced.
        /// </summary>
        private void procesarCotasHistorico()
        {
            int contador = 0;
            try
            {
                ObservableCollection<ValorCalidad> listaAMostrar = new ObservableCollection<ValorCalidad>();
                foreach (var valorHistorico in listaHistoricoValores)//Son los registros que hay en la base de datos de valores de calidad de esa pieza y numero de pieza
                {
                    var elegido = listaValores.ToList().Find(p => p.idOFs_Operaciones_Valor == valorHistorico.idOFs_Operaciones_Valor);

                    //elegido es la operacion concreta (con detalles concretos asociados) y valorHistorico son los registros guardados en la base de datos de valores de calidad
                    if (elegido != null)
                    {
                        // Links the tool's serial-number list to the definition so the picker can
                        // show it. Find returns null when no entry has this tool id, and reading
                        // numSerieLista then throws into the catch.
                        if (elegido != null && elegido.utillaje > 0 && listaUtillajes.Count > 0)
                        {
                            elegido.serieUtillaje = listaUtillajes.Find(x => x.idConsumible == elegido.utillaje).numSerieLista;
                            elegido.mostrarUtillaje = true;
                        }

                        double valorNominalAMostrar = elegido.valorNominal;
                        double toleranciaMinAMostrar = elegido.toleranciaMin;
                        double toleranciaMaxAMostrar = elegido.toleranciaMax;
                        // A nominal value and limits stored on the history row take precedence
                        // over the definition's. They are parsed with ',' turned into '.' under
                        // the invariant culture, so "10,5" and "10.5" both give 10.5.
                        if (!string.IsNullOrEmpty(valorHistorico.vnominal))
                        {
                            valorNominalAMostrar = double.Parse(valorHistorico.vnominal.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        if (!string.IsNullOrEmpty(valorHistorico.minimo))
                        {
                            toleranciaMinAMostrar = double.Parse(valorHistorico.minimo.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }

                        if (!string.IsNullOrEmpty(valorHistorico.maximo))
                        {
                            toleranciaMaxAMostrar = double.Parse(valorHistorico.maximo.Replace(',', '.'), CultureInfo.InvariantCulture); ;
                        }
                        // The definition row also takes the history row's operation id.
                        // calcularFuncion uses it to find the history row of a referenced
                        // dimension.
                        elegido.idHistoricoOperaciones = valorHistorico.idHistorico_operaciones;
                        
                        // Definition data supplies names, limits, formula, tool and frequency
                        // settings. The history row supplies the stored measurement, tool serial,
                        // out-of-limit flag, operator, photo path and frecuencia. The
                        // second-to-last argument is the definition's id.
                        var calidad = new ValorCalidad(
                             -1
                            , valorHistorico.idOFs_Operaciones_Valor
                            , -1
                            , valorHistorico.idHistorico_operaciones
                            , elegido.orden
                            , elegido.valor
                            , elegido.nombreControl
                            , elegido.nombreTolerancia
                            , elegido.icono
                            , elegido.icono64
                            , valorNominalAMostrar
                            , toleranciaMinAMostrar
                            , toleranciaMaxAMostrar
                            , elegido.unidades
                            , elegido.critico
                            , elegido.esFuncion
                            , elegido.funcion
                            , elegido.dejaImagen
                            , elegido.ruta
                            , elegido.utillaje
                            , elegido.utillajeNombre
                            , elegido.frecuencia1_cant
                            , elegido.frecuencia1_porcen1
                            , elegido.frecuencia1_porcen2
                            , elegido.frecuencia2_cant
                            , elegido.frecuencia2_porcen1
                            , elegido.frecuencia2_porcen2
                            , elegido.frecuencia3_cant
                            , elegido.frecuencia3_porcen1
                            , elegido.frecuencia3_porcen2
                            , elegido.frecuencia4_cant
                            , elegido.frecuencia4_porcen1
                            , elegido.frecuencia4_porcen2
                            , elegido.frecuencia5_cant
                            , elegido.frecuencia5_porcen1
                            , elegido.frecuencia5_porcen2
                            , elegido.resto_cant
                            , elegido.resto_porcen1
                            , elegido.resto_porcen2
                            , elegido.cambioOperario_cant
                            , elegido.cambioOperario_porcen1
                            , elegido.cambioOperario_porcen2
                            , valorHistorico.valor
                            , valorHistorico.idUtillajeNSerie
                            , valorHistorico.valorFueraLimites
                            , elegido.tipoValor
                            , elegido.cantidad
                            , valorHistorico.idOperario
                            , valorHistorico.foto
                            , valorHistorico.foto
                            , valorHistorico.foto64
                            , valorHistorico.inputarSoloDecimales
                            , elegido.EsCotaActual
                            , valorHistorico.frecuencia
                            , elegido.tipoFrecuencia
                            , elegido.cantPiezasRevisar
                            , elegido.importanciaCaracteristica
                            , elegido.desdeMaquina
                            , elegido.idVariableMaquina
                            , elegido.valorVariable
                            , elegido.id
                            , elegido.ordenOperacion
                        );
                        // Values read from the machine are copied into the measurement, with ','
                        // replaced by '.', but only while the row is still unvalidated. Validated
                        // rows keep their stored value.
                        if (calidad.desdeMaquina && !calidad.validada)
                        {
                            calidad.Medicion = calidad.valorVariable.Replace(',', '.');
                        }

                        // Formula rows get their value computed now and are registered as
                        // dependents of the dimensions they reference. Plain rows become possible
                        // keys in dictValoresFuncion. Because of this order, a formula is linked
                        // only to dimensions that appear earlier in listaHistoricoValores.
                        if (calidad.esFuncion)
                        {
                            calcularFuncion(calidad, valorHistorico);
                        }
                        else
                        {
                            add2Diccionario(calidad);
                        }
                        calidad.serieUtillaje = elegido.serieUtillaje;

                        calidad.mostrarUtillaje = elegido.mostrarUtillaje;
                        // Turns the stored tool serial id into the picker index. For example, if
                        // the list holds ids 10, 12, 15 and idUtillajeNSerie is 12, selectedIndex
                        // becomes 1. If the id is not in the list, IndexOf(null) gives -1.
                        if (calidad.idUtillajeNSerie != -1)
                        {
                            //esto es para setear el nserie en el picker
                            calidad.selectedIndex = calidad.serieUtillaje.IndexOf(calidad.serieUtillaje.ToList().Find(p => p.id == calidad.idUtillajeNSerie));
                        }
                        listaAMostrar.Add(calidad);

                        contador++;

                    }
                    
                }
                ListaTab1 = new ObservableCollection<ValorCalidad>(listaAMostrar.OrderBy(p => p.orden));
            }
            catch (Exception)
            {
                Console.WriteLine(contador);
            }
        }

        /// <summary>
        /// Computes a formula row's Medicion from stored values. The formula starts with '=' and
        /// then has terms that are integer constants or "#n" references to the dimension whose
        /// orden is n. Terms are applied strictly left to right with no operator precedence. Any
        /// exception, including an empty formula or a reference with no matching dimension, leaves
        /// the value "0".
        /// </summary>
        private void calcularFuncion(ValorCalidad value, ValorHistoricoCalidad agrupado)
        {
            // A non-empty formula that does not start with '=' is not evaluated: the row's
            // measurement is cleared and the method returns.
            if (value.funcion.Length > 0)
            {
                if (!(value.funcion[0].Equals('=')))
                {
                    value.Medicion = null;
                    return;
                }
            }

            try
            {
                //funcion
                double valorCalculadoFuncion = 0;
                List<string> listaPartes = new List<string>();
                // Each match is a run of characters from the class followed by digits. The class
                // spans '#' through '/' plus '*', so it covers '#', '+', '-', '*' and '/'. For
                // example, "=#3-#1" becomes the parts "#3" and "-#1", and empty matches are
                // dropped.
                string regex = @"([+#-\/\*]*)(\d*)";
                MatchCollection mc = Regex.Matches(value.funcion.Substring(1), regex);

                foreach (Match m in mc)
                {
                    if (!string.IsNullOrEmpty(m.Value))
                    {
                        listaPartes.Add(m.Value);
                    }
                }

                for (int j = 0; j < listaPartes.Count; j++)
                {
                    if (j == 0)
                    {
                        string primer = listaPartes[j];
                        // The first part has no operator. "#3" loads dimension 3's stored value,
                        // while a plain number such as "5" is parsed directly.
                        if (primer.Contains('#'))
                        {
                            var cota = primer.ToString().Substring(1);
                            int cota1ABuscar = int.Parse(cota.ToString());
                            try
                            {
                                // Registers this formula under the referenced dimension so that
                                // later edits of that dimension recompute it. The Contains check
                                // stops the same row object from being added twice. A missing key
                                // leaves the formula unregistered.
                                if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                {
                                    if (!dictValoresFuncion[cota1ABuscar].Contains(value))
                                    {
                                        dictValoresFuncion[cota1ABuscar].Add(value);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                System.Console.WriteLine("Encontramos el fallo1");
                            }
                            // Resolves the reference in two steps. First, the definition with the
                            // matching orden is found. Then its history row is found with the same
                            // operation id, definition id and frecuencia as the formula's own row,
                            // so the value comes from the same piece.
                            var cota1Aux = (TodasCotasSeleccionado ? cotasCalidadTodas : listaValores).ToList().Find(p => p.orden == cota1ABuscar);
                            var datosAux = (TodasCotasSeleccionado ? listaHistoricoValoresTodos : listaHistoricoValores).ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);
                            if (TodasCotasSeleccionado)
                            {
                                cota1Aux = cotasCalidadTodas.ToList().Find(p => p.orden == cota1ABuscar);
                                datosAux = listaHistoricoValoresTodos.ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);
                            }
                            // A referenced dimension with no stored value counts as 0.
                            if (!string.IsNullOrEmpty(datosAux.valor))
                            {
                                valorCalculadoFuncion = double.Parse(datosAux.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                valorCalculadoFuncion = 0;
                            }
                        }
                        else
                        {
                            // A plain first term is parsed with the current culture, unlike the
                            // invariant parsing used for stored values.
                            valorCalculadoFuncion = double.Parse(primer);
                        }
                    }
                    else
                    {
                        // Every later part begins with its operator character. For "-#1", the sign
                        // is '-' and the rest is "#1", which is a reference to orden 1.
                        string valorConSigno = listaPartes[j];
                        char signo = valorConSigno[0];
                        string valorSinSigno = valorConSigno.ToString().Substring(1);
                        int cota1ABuscar = 0;
                        double valorSignoSU = 0;
                        if (valorSinSigno[0] == '#')
                        {
                            cota1ABuscar = int.Parse(valorSinSigno.ToString().Substring(1));

                            var cota1Aux = (TodasCotasSeleccionado ? cotasCalidadTodas : listaValores).ToList().Find(p => p.orden == cota1ABuscar);
                            var datosAux = (TodasCotasSeleccionado ? listaHistoricoValoresTodos : listaHistoricoValores).ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);
                            if (string.IsNullOrEmpty(datosAux.valor))
                            {
                                valorSignoSU = 0;
                            }
                            else
                            {
                                valorSignoSU = double.Parse(datosAux.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            // A constant term gets -1 as its reference, which skips dictionary
                            // registration below. Its digits are parsed as a number.
                            cota1ABuscar = -1;
                            valorSignoSU = double.Parse(valorSinSigno.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }

                        try
                        {
                            if (cota1ABuscar != -1)
                            {
                                if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                {
                                    if (!dictValoresFuncion[cota1ABuscar].Contains(value))
                                    {
                                        dictValoresFuncion[cota1ABuscar].Add(value);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            System.Console.WriteLine("Encontramos el fallo2");
                        }


                        // Terms fold into the running total one at a time. For example, "=#3-#1*2"
                        // with dimension 3 = 10 and dimension 1 = 4 gives (10 - 4) * 2 = 12, not
                        // 10 - 8. Any other operator character leaves the total unchanged.
                        if (signo.Equals('-'))
                        {
                            valorCalculadoFuncion -= valorSignoSU;
                        }
                        else if (signo.Equals('+'))
                        {
                            valorCalculadoFuncion += valorSignoSU;
                        }
                        else if (signo.Equals('*'))
                        {
                            valorCalculadoFuncion *= valorSignoSU;
                        }
                        else if (signo.Equals('/'))
                        {
                            // These are doubles, so dividing by a zero term gives infinity or NaN
                            // rather than an exception.
                            valorCalculadoFuncion = valorCalculadoFuncion / valorSignoSU;
                        }

                    };
                }
                // The result is written in the current culture's format with any ',' turned into
                // '.', so a Spanish "7,5" is stored as "7.5".
                value.Medicion = valorCalculadoFuncion.ToString().Replace(',', '.');
            }
            catch (Exception)
            {
                value.Medicion = double.Parse("0.0", CultureInfo.InvariantCulture).ToString();
            }
        }
        /// <summary>
        /// Creates an empty dependent list for a plain dimension's orden if none exists. Formula
        /// rows processed afterwards add themselves to it in calcularFuncion.
        /// </summary>
        private void add2Diccionario(ValorCalidad value)
        {
            try
            {
                if (!dictValoresFuncion.ContainsKey(value.orden))
                {
                    dictValoresFuncion.Add(value.orden, new List<ValorCalidad>());
                }
            }
            catch (Exception)
            {
                System.Console.WriteLine("Encontramos el fallo3");
            }
        }
        /// <summary>
        /// Turns a decimals-only entry into a full value within the tolerance band by trying
        /// integer parts in turn. For example, with min 9.8, max 10.2 and input "1": 9.1 is not
        /// above 9.8, so 10.1 is tried, and it is below 10.2, so 10.1 is returned.
        /// </summary>
        private double conseguirValorDeDecimales(string decimales, ValorCalidad cota)
        {
            // Integer part of the lower limit. With min 12.3 and input "45", this gives 12.45,
            // which is above 12.3 and is returned right away.
            int baseInteger = Convert.ToInt32(Math.Floor(cota.toleranciaMin));
            // Both ',' and '.' are removed, so "0,45", "0.45" and "045" all become digits appended
            // after the point.
            string decimalesSinPuntoOComa = decimales.Replace(',', '.').Replace(".","");
            double vAuxDouble = double.Parse(baseInteger.ToString() + '.' + decimalesSinPuntoOComa, CultureInfo.InvariantCulture);

            if (vAuxDouble > cota.toleranciaMin)
            {
                return vAuxDouble;
            }

            // Second try: the integer part of the upper limit, accepted only when the result is
            // strictly below that limit.
            baseInteger = Convert.ToInt32(Math.Floor(cota.toleranciaMax));
            vAuxDouble = double.Parse(baseInteger.ToString() + '.' + decimalesSinPuntoOComa, CultureInfo.InvariantCulture);
            if (vAuxDouble < cota.toleranciaMax)
            {
                return vAuxDouble;
            }

            // Last resort: one less than the upper limit's integer part. For example, min 9.8, max
            // 10.05 and input "5" gives 9.5 after 9.5 and 10.5 were rejected. This value is
            // returned without checking it against the limits.
            baseInteger = baseInteger - 1;
            return double.Parse(baseInteger.ToString() + '.' + decimalesSinPuntoOComa, CultureInfo.InvariantCulture);

        }
        /// <summary>
        /// Applies a tool serial choice from the page. Rows are found by their valor text, and Find
        /// returns the first match. The operator id is recorded on the row, and idLista values
        /// other than 1 and 5 are ignored.
        /// </summary>
        void actualizarCombos(modeloEnvioDatosCombosUtillaje modelo)
        {
            IsBusy = true;

            switch (modelo.idLista)
            {
                case 1:
                    ValorCalidad valorTemporal =ListaTab1.ToList().Find(x=> x.valor == modelo.valorEnLista);
                    valorTemporal.idOperario = GlobalObject.UserData.Id;
                    valorTemporal.selectedIndex = modelo.idSeleccionadoUtillaje;
                    break;
                case 5:
                    ValorCalidad valorTemporal5 = ListaVistaUltimasValidadas.ToList().Find(x => x.valor == modelo.valorEnLista);
                    valorTemporal5.idOperario = GlobalObject.UserData.Id;
                    valorTemporal5.selectedIndex = modelo.idSeleccionadoUtillaje;
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Handles the yes button as a three-state toggle. Pressing yes on a row already set to yes
        /// clears it to null; otherwise the row becomes yes.
        /// </summary>
        void actualizarSi(modeloEnvioDatosBotonesSiNo modelo)
        {
            IsBusy = true;

            int idLista = modelo.idLista;
            switch (idLista)
            {
                case 1:
                    ValorCalidad valorTemporal = ListaTab1.ToList().Find(x => x.valor == modelo.valorEnLista);
                    valorTemporal.idOperario = GlobalObject.UserData.Id;
                    // checkeado is a nullable bool: true means yes, false means no, and null means
                    // unanswered. guardarValores and validarValores map these to "1", "0" and no
                    // value.
                    if (valorTemporal.checkeado == true) {
                        valorTemporal.checkeado = null;
                    } else {
                        valorTemporal.checkeado = true;
                    }
                    break;
                case 5:
                    ValorCalidad valorTemporal5 = ListaVistaUltimasValidadas.ToList().Find(x => x.valor == modelo.valorEnLista);
                    valorTemporal5.idOperario = GlobalObject.UserData.Id;
                    if (valorTemporal5.checkeado == true)
                    {
                        valorTemporal5.checkeado = null;
                    }
                    else
                    {
                        valorTemporal5.checkeado = true;
                    }
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Mirror of actualizarSi for the no button. Pressing no on a row already set to no clears
        /// it to null; otherwise the row becomes no.
        /// </summary>
        void actualizarNo(modeloEnvioDatosBotonesSiNo modelo)
        {
            IsBusy = true;

            int idLista = modelo.idLista;
            switch (idLista)
            {
                case 1:
                    ValorCalidad valorTemporal = ListaTab1.ToList().Find(x => x.valor == modelo.valorEnLista);
                    valorTemporal.idOperario = GlobalObject.UserData.Id;
                    if (valorTemporal.checkeado == false)
                    {
                        valorTemporal.checkeado = null;
                    }
                    else
                    {
                        valorTemporal.checkeado = false;
                    }
                    break;
                case 5:
                    ValorCalidad valorTemporal5 = ListaVistaUltimasValidadas.ToList().Find(x => x.valor == modelo.valorEnLista);
                    valorTemporal5.idOperario = GlobalObject.UserData.Id;
                    if (valorTemporal5.checkeado == false)
                    {
                        valorTemporal5.checkeado = null;
                    }
                    else
                    {
                        valorTemporal5.checkeado = false;
                    }
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Checks a typed value when entry completes. The row is found in listaAEditar by
        /// idOFs_Operaciones_Valor, its text is converted, every formula that depends on it is
        /// recomputed, and the row is coloured against its limits. Text rows only get the empty
        /// check. If conversion throws, the value is cleared and the dependent formulas are
        /// recomputed with this dimension counted as 0.
        /// </summary>
        void valueCompletedCheck(modeloEnvioDatosValores modelo, ObservableCollection<ValorCalidad> listaAEditar)
        {
            IsBusy = true;
            var valor = listaAEditar.ToList().Find(x => x.idOFs_Operaciones_Valor == modelo.idValor);
            valor.idOperario = GlobalObject.UserData.Id;
            // A text row is flagged orange only while it is empty. No number parsing or formula
            // work happens for text rows.
            if (valor.tipoValorTexto)
            {
                valor.pintarNaranja = string.IsNullOrEmpty(valor.Medicion);
                IsBusy = false;
            }
            else
            {
                try
                {
                    double dMedicion = 0;
                    // Decimals-only rows are converted against their tolerance band, and the flag
                    // is cleared. Only the first completed entry is read as decimals; later edits
                    // of the same row are parsed as full numbers.
                    if (valor.inputarSoloDecimales)
                    {
                        dMedicion = conseguirValorDeDecimales(modelo.value, valor);
                        valor.inputarSoloDecimales = false;
                    }
                    else
                    {
                        // Accepts either ',' or '.' as the decimal separator, so "10,25" becomes
                        // 10.25.
                        dMedicion = double.Parse(modelo.value.Replace(',', '.'), CultureInfo.InvariantCulture);
                    }
                    // Recomputes each formula registered under this dimension's orden. References
                    // to this dimension use the new value from dMedicion, because the row's
                    // Medicion has not been updated yet. Other references use the current Medicion
                    // of rows in listaAEditar.
                    if (dictValoresFuncion.ContainsKey(valor.orden))
                    {
                        foreach (ValorCalidad item in dictValoresFuncion[valor.orden])
                        {
                            double datoFuncion = 0;
                            List<string> listaValoresSeparados = new List<string>();
                            string regexValoresSeparados = @"([+#-\/\*]*)(\d*)";
                            // The formula is split with the same pattern as calcularFuncion.
                            // Substring(1) drops the leading '='; a formula without it was cleared
                            // earlier and is not registered.
                            MatchCollection mcValoresSeparados = Regex.Matches(item.funcion.Substring(1), regexValoresSeparados);

                            foreach (Match m in mcValoresSeparados)
                            {
                                if (!string.IsNullOrEmpty(m.Value))
                                {
                                    listaValoresSeparados.Add(m.Value);
                                }
                            }

                            for (int j = 0; j < listaValoresSeparados.Count; j++)
                            {
                                if (j == 0)
                                {
                                    string primerValorListaSeparados = listaValoresSeparados[j];
                                    if (primerValorListaSeparados.Contains('#'))
                                    {
                                        var cotaValorListaSeparados = primerValorListaSeparados.ToString().Substring(1);
                                        int cota1ABuscar = int.Parse(cotaValorListaSeparados.ToString());
                                        // A self-reference takes the value just typed. For
                                        // "=#3-#1" with dimension 1 being edited to 2.5 and
                                        // dimension 3 showing "10", the result is 10 - 2.5 = 7.5.
                                        if (cota1ABuscar == valor.orden)
                                        {
                                            if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                            {
                                                datoFuncion = double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion = 0;
                                            }
                                        }
                                        else
                                        {
                                            // Other referenced dimensions are read from the
                                            // displayed rows, and an empty Medicion counts as 0.
                                            // If no row has that orden, the null lookup throws
                                            // into the catch below.
                                            var datosActualizadosFuncion = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                            if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                            {
                                                datoFuncion = double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A plain first term is parsed with the current culture.
                                        datoFuncion = double.Parse(primerValorListaSeparados);
                                    }
                                }
                                else
                                {
                                    string valorConSigno = listaValoresSeparados[j];
                                    char signo = valorConSigno[0];
                                    string valorSinSigno = valorConSigno.ToString().Substring(1);
                                    int cota1ABuscar = 0;
                                    if (valorSinSigno[0] == '#')
                                    {
                                        cota1ABuscar = int.Parse(valorSinSigno.ToString().Substring(1));
                                    }
                                    else
                                    {
                                        cota1ABuscar = -1;
                                    }
                                    if (cota1ABuscar != -1)
                                    {
                                        // Same left-to-right folding as calcularFuncion. The
                                        // operand is the new value for this dimension, or the
                                        // displayed value of another row.
                                        if (cota1ABuscar == valor.orden)
                                        {
                                            if (signo.Equals('-'))
                                            {
                                                if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                                {
                                                    datoFuncion -= double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('+'))
                                            {
                                                if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                                {
                                                    datoFuncion += double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('*'))
                                            {
                                                if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                                {
                                                    datoFuncion *= double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('/'))
                                            {
                                                if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                                {
                                                    datoFuncion /= double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " MEDICION => " + datoFuncion.ToString());
                                        }
                                        else
                                        {
                                            // Other rows are read by orden from the displayed
                                            // list; an empty value counts as 0.
                                            var datosActualizadosFuncion = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                            if (signo.Equals('-'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion -= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('+'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion += double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('*'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion *= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('/'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion /= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Constant terms are parsed with the current culture
                                        // before being applied.
                                        if (signo.Equals('-'))
                                        {
                                            datoFuncion -= double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('+'))
                                        {
                                            datoFuncion += double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('*'))
                                        {
                                            datoFuncion *= double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('/'))
                                        {
                                            datoFuncion /= double.Parse(valorSinSigno);
                                        }
                                    }
                                }
                            }
                            // Rounded to 4 decimals with halves away from zero, so 7.123456
                            // becomes "7.1235". The separator is normalised to '.'.
                            item.Medicion = Math.Round(datoFuncion, 4, MidpointRounding.AwayFromZero).ToString().Replace(',', '.');

                        }

                    }

                    // The limits go through a string and are parsed back under the invariant
                    // culture, so the comparison works the same under any UI culture.
                    var dMin = double.Parse(valor.toleranciaMin.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                    var dMax = double.Parse(valor.toleranciaMax.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

                    // Text rows took the earlier branch, so only yes/no rows get here. Their
                    // colours are cleared and the number is written back.
                    if (valor.tipoValorBooleano || valor.tipoValorTexto)
                    {
                        valor.pintarRojo = false;
                        valor.pintarNaranja = false;
                        valor.Medicion = dMedicion.ToString(); ;
                    }
                    else if (dMedicion >= dMin && dMedicion <= dMax)
                    {
                        valor.pintarRojo = false;
                        valor.pintarNaranja = false;
                        valor.Medicion = dMedicion.ToString("G", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Out of range: non-critical rows are painted orange and critical rows
                        // red. For example, 10.25 against max 10.2 is orange unless the row is
                        // critical. The value is stored in invariant "G" format either way.
                        if (!valor.critico)
                        {
                            valor.pintarRojo = false;
                            valor.pintarNaranja = true;
                            valor.Medicion = dMedicion.ToString("G", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            valor.pintarRojo = true;
                            valor.pintarNaranja = false;
                            valor.Medicion = dMedicion.ToString("G", CultureInfo.InvariantCulture);
                        }
                    }

                }
                catch (Exception)
                {
                    // The value could not be converted, so it is cleared. Dependent formulas are
                    // recomputed below with this dimension counted as 0, so they do not keep
                    // results based on the old value.
                    valor.Medicion = "";
                    if (dictValoresFuncion.ContainsKey(valor.orden))
                    {
                        foreach (ValorCalidad item in dictValoresFuncion[valor.orden])
                        {
                            double datoFuncion = 0;
                            List<string> listaValoresSeparados = new List<string>();
                            string regexValoresSeparados = @"([+#-\/\*]*)(\d*)";
                            MatchCollection mcValoresSeparados = Regex.Matches(item.funcion.Substring(1), regexValoresSeparados);


                            foreach (Match m in mcValoresSeparados)
                            {
                                if (!string.IsNullOrEmpty(m.Value))
                                {
                                    listaValoresSeparados.Add(m.Value);
                                }
                            }

                            for (int j = 0; j < listaValoresSeparados.Count; j++)
                            {
                                if (j == 0)
                                {
                                    string primerValorListaSeparados = listaValoresSeparados[j];
                                    System.Console.WriteLine("[valueFocusOutCheck]: PRIMER VALOR");
                                    System.Console.WriteLine("[valueFocusOutCheck]: numero1 => " + primerValorListaSeparados);
                                    if (primerValorListaSeparados.Contains('#'))
                                    {
                                        var cotaValorListaSeparados = primerValorListaSeparados.ToString().Substring(1);
                                        int cota1ABuscar = int.Parse(cotaValorListaSeparados.ToString());
                                        System.Console.WriteLine("[valueFocusOutCheck]: cota1ABuscar => " + cota1ABuscar.ToString());
                                        // In this recovery pass every self-reference contributes
                                        // 0. For example, "=#3-#1" with dimension 1 unreadable and
                                        // dimension 3 at 10 gives 10.
                                        if (cota1ABuscar == valor.orden)
                                        {
                                            if (!string.IsNullOrEmpty("0.0"))
                                            {
                                                datoFuncion = double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion = 0;
                                            }
                                        }
                                        else
                                        {
                                            var datosActualizadosFuncion = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                            if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                            {
                                                datoFuncion = double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        datoFuncion = double.Parse(primerValorListaSeparados);
                                    }
                                    System.Console.WriteLine("[valueFocusOutCheck]: Primer valor => " + datoFuncion.ToString());
                                }
                                else
                                {
                                    string valorConSigno = listaValoresSeparados[j];
                                    char signo = valorConSigno[0];
                                    string valorSinSigno = valorConSigno.ToString().Substring(1);
                                    System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " cota => " + valorSinSigno);
                                    int cota1ABuscar = 0;
                                    if (valorSinSigno[0] == '#')
                                    {
                                        cota1ABuscar = int.Parse(valorSinSigno.ToString().Substring(1));
                                    }
                                    else
                                    {
                                        cota1ABuscar = -1;
                                    }
                                    System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " cota1ABuscar => " + cota1ABuscar.ToString());
                                    System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " calidad.orden => " + valor.orden.ToString());
                                    if (cota1ABuscar != -1)
                                    {
                                        // Each operator applies 0 for this dimension. Dividing by
                                        // it gives infinity or NaN, because these are doubles.
                                        if (cota1ABuscar == valor.orden)
                                        {
                                            if (signo.Equals('-'))
                                            {
                                                if (!string.IsNullOrEmpty("0.0"))
                                                {
                                                    datoFuncion -= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('+'))
                                            {
                                                if (!string.IsNullOrEmpty("0.0"))
                                                {
                                                    datoFuncion += double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('*'))
                                            {
                                                if (!string.IsNullOrEmpty("0.0"))
                                                {
                                                    datoFuncion *= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('/'))
                                            {
                                                if (!string.IsNullOrEmpty("0.0"))
                                                {
                                                    datoFuncion /= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " MEDICION => " + datoFuncion.ToString());
                                        }
                                        else
                                        {
                                            var datosActualizadosFuncion = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                            if (signo.Equals('-'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion -= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('+'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion += double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('*'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion *= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('/'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion /= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (signo.Equals('-'))
                                        {
                                            datoFuncion -= double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('+'))
                                        {
                                            datoFuncion += double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('*'))
                                        {
                                            datoFuncion *= double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('/'))
                                        {
                                            datoFuncion /= double.Parse(valorSinSigno);
                                        }
                                    }
                                }
                            }
                            // Unlike the success path, this result is not rounded; it is only
                            // normalised to '.'.
                            item.Medicion = datoFuncion.ToString().Replace(',', '.');
                        }
                    }
                }
            }
            IsBusy = false;
        }
        /// <summary>
        /// Runs the same checks as valueCompletedCheck when the entry loses focus: row lookup,
        /// decimals conversion, dependent formula recomputation, range colouring, and the recovery
        /// pass that treats this dimension as 0. Because both handlers can run for one edit, a
        /// decimals-only row is converted by whichever runs first, since the flag is cleared
        /// afterwards.
        /// </summary>
        void valueFocusOutCheck(modeloEnvioDatosValores modelo, ObservableCollection<ValorCalidad> listaAEditar)
        {
            IsBusy = true;
            // Find returns null when no row has this idValor. The next line then throws, and that
            // exception is not caught here.
            var valor = listaAEditar.ToList().Find(x => x.idOFs_Operaciones_Valor == modelo.idValor);
            valor.idOperario = GlobalObject.UserData.Id;
            if (valor.tipoValorTexto)
            {
                valor.pintarNaranja = string.IsNullOrEmpty(valor.Medicion);
                IsBusy = false;
            }
            else
            {
                try
                {
                    double dMedicion = 0;
                    // The first handler to convert clears inputarSoloDecimales. A later handler
                    // for the same edit parses the text as a full number.
                    if (valor.inputarSoloDecimales)
                    {
                        dMedicion = conseguirValorDeDecimales(modelo.value, valor);
                        valor.inputarSoloDecimales = false;
                    }
                    else
                    {
                        dMedicion = double.Parse(modelo.value.Replace(',', '.'), CultureInfo.InvariantCulture);
                    }
                    System.Console.WriteLine("SARTU DA!!");
                    // Formulas depending on this dimension are recomputed before the row's own
                    // Medicion is updated. That is why the new value is taken from dMedicion and
                    // not from the row.
                    if (dictValoresFuncion.ContainsKey(valor.orden))
                    {
                        foreach (ValorCalidad item in dictValoresFuncion[valor.orden])
                        {
                            double datoFuncion = 0;
                            List<string> listaValoresSeparados = new List<string>();
                            string regexValoresSeparados = @"([+#-\/\*]*)(\d*)";
                            MatchCollection mcValoresSeparados = Regex.Matches(item.funcion.Substring(1), regexValoresSeparados);

                            foreach (Match m in mcValoresSeparados)
                            {
                                if (!string.IsNullOrEmpty(m.Value))
                                {
                                    listaValoresSeparados.Add(m.Value);
                                }
                            }

                            System.Console.WriteLine("ITEM: " + item.valor);
                            System.Console.WriteLine("LISTA SEPARADA: " + string.Join("//",listaValoresSeparados));
                            for (int j = 0; j < listaValoresSeparados.Count; j++)
                            {
                                if (j == 0)
                                {
                                    string primerValorListaSeparados = listaValoresSeparados[j];
                                    System.Console.WriteLine(primerValorListaSeparados);

                                    if (primerValorListaSeparados.Contains('#'))
                                    {
                                        var cotaValorListaSeparados = primerValorListaSeparados.ToString().Substring(1);
                                        int cota1ABuscar = int.Parse(cotaValorListaSeparados.ToString());
                                        // A self-reference uses the value just typed, and any
                                        // other reference reads the displayed row with that orden.
                                        if (cota1ABuscar == valor.orden)
                                        {
                                            if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                            {
                                                datoFuncion = double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion = 0;
                                            }
                                        }
                                        else
                                        {
                                            var datosActualizadosFuncion = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                            if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                            {
                                                datoFuncion = double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        datoFuncion = double.Parse(primerValorListaSeparados);
                                    }
                                }
                                else
                                {
                                    string valorConSigno = listaValoresSeparados[j];
                                    char signo = valorConSigno[0];
                                    string valorSinSigno = valorConSigno.ToString().Substring(1);
                                    int cota1ABuscar = 0;
                                    if (valorSinSigno[0] == '#')
                                    {
                                        cota1ABuscar = int.Parse(valorSinSigno.ToString().Substring(1));
                                    }
                                    else
                                    {
                                        cota1ABuscar = -1;
                                    }
                                    System.Console.WriteLine("COTA: " + valorSinSigno);
                                    if (cota1ABuscar != -1)
                                    {
                                        if (cota1ABuscar == valor.orden)
                                        {
                                            if (signo.Equals('-'))
                                            {
                                                if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                                {
                                                    datoFuncion -= double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('+'))
                                            {
                                                if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                                {
                                                    datoFuncion += double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('*'))
                                            {
                                                if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                                {
                                                    datoFuncion *= double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('/'))
                                            {
                                                if (!string.IsNullOrEmpty(dMedicion.ToString()))
                                                {
                                                    datoFuncion /= double.Parse(dMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " MEDICION => " + datoFuncion.ToString());
                                        }
                                        else
                                        {
                                            // Another referenced row is found by orden in
                                            // listaAEditar, and its empty value counts as 0.
                                            var datosActualizadosFuncion = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                            if (signo.Equals('-'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion -= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('+'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion += double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('*'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion *= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else if (signo.Equals('/'))
                                            {
                                                if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                {
                                                    datoFuncion /= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    datoFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Constant operands are parsed with the current culture.
                                        if (signo.Equals('-'))
                                        {
                                            datoFuncion -= double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('+'))
                                        {
                                            datoFuncion += double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('*'))
                                        {
                                            System.Console.WriteLine("BIDERKETA: " + valorSinSigno);
                                            datoFuncion *= double.Parse(valorSinSigno);
                                        }
                                        else if (signo.Equals('/'))
                                        {
                                            datoFuncion /= double.Parse(valorSinSigno);
                                        }
                                    }
                                }
                            }

                            // Rounded to four decimals, halves away from zero, and written with
                            // '.' as the separator.
                            item.Medicion = Math.Round(datoFuncion, 4, MidpointRounding.AwayFromZero).ToString().Replace(',', '.');

                        }

                    }

                    // The limits are normalised through the invariant culture before comparing, as
                    // in valueCompletedCheck.
                    var dMin = double.Parse(valor.toleranciaMin.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                    var dMax = double.Parse(valor.toleranciaMax.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

                    if (valor.tipoValorBooleano || valor.tipoValorTexto)
                    {
                        valor.pintarRojo = false;
                        valor.pintarNaranja = false;
                        valor.Medicion = dMedicion.ToString();
                    }
                    else if (dMedicion >= dMin && dMedicion <= dMax)
                    {
                        valor.pintarRojo = false;
                        valor.pintarNaranja = false;
                        valor.Medicion = dMedicion.ToString("G", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Out-of-range values are painted orange for non-critical rows and red for
                        // critical ones. The value is kept in invariant "G" format in both cases.
                        if (!valor.critico)
                        {
                            valor.pintarRojo = false;
                            valor.pintarNaranja = true;
                            valor.Medicion = dMedicion.ToString("G", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            valor.pintarRojo = true;
                            valor.pintarNaranja = false;
                            valor.Medicion = dMedicion.ToString("G", CultureInfo.InvariantCulture);
                        }
                    }

                }
                catch (Exception)
                {
                    // Conversion failed, so the value is cleared and dependent formulas are
                    // recomputed with this dimension as 0. The result is not rounded.
                    valor.Medicion = "";
                    if (dictValoresFuncion.ContainsKey(valor.orden))
                    {
                        foreach (ValorCalidad item in dictValoresFuncion[valor.orden])
                        {
                            double datoFuncion = 0;
                            List<string> listaValoresSeparados = new List<string>();
                            string regexValoresSeparados = @"([+#-\/\*]*)(\d*)";
                            MatchCollection mcValoresSeparados = Regex.Matches(item.funcion.Substring(1), regexValoresSeparados);


                            foreach (Match m in mcValoresSeparados)
                            {
                                if (!string.IsNullOrEmpty(m.Value))
                                {
                                    listaValoresSeparados.Add(m.Value);
                                }
                            }

                            for (int j = 0; j < listaValoresSeparados.Count; j++)
                            {
                                if (j == 0)
                                {
                                    string primerValorListaSeparados = listaValoresSeparados[j];
                                    System.Console.WriteLine("[valueFocusOutCheck]: PRIMER VALOR");
                                    System.Console.WriteLine("[valueFocusOutCheck]: numero1 => " + primerValorListaSeparados);
                                    if (primerValorListaSeparados.Contains('#'))
                                    {

                                        var cotaValorListaSeparados = primerValorListaSeparados.ToString().Substring(1);
                                        int cota1ABuscar = int.Parse(cotaValorListaSeparados.ToString());
                                        System.Console.WriteLine("[valueFocusOutCheck]: cota1ABuscar => " + cota1ABuscar.ToString());
                                        // In the recovery pass the edited dimension contributes 0
                                        // as the first term.
                                        if (cota1ABuscar == valor.orden)
                                        {
                                            if (!string.IsNullOrEmpty("0.0"))
                                            {
                                                datoFuncion = double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion = 0;
                                            }
                                        }
                                        else
                                        {
                                            var datosActualizadosFuncion = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                            if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                            {
                                                datoFuncion = double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        datoFuncion = double.Parse(primerValorListaSeparados);
                                    }
                                    System.Console.WriteLine("[valueFocusOutCheck]: Primer valor => " + datoFuncion.ToString());
                                }
                                else
                                {
                                    string valorConSigno = listaValoresSeparados[j];
                                    char signo = valorConSigno[0];
                                    string valorSinSigno = valorConSigno.ToString().Substring(1);
                                    System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " cota => " + valorSinSigno);
                                    int cota1ABuscar = 0;
                                    if (valorSinSigno[0] == '#')
                                    {
                                        cota1ABuscar = int.Parse(valorSinSigno.ToString().Substring(1));
                                    }
                                    else
                                    {
                                        cota1ABuscar = -1;
                                    }
                                    System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " cota1ABuscar => " + cota1ABuscar.ToString());
                                    System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " calidad.orden => " + valor.orden.ToString());
                                    // A reference to the edited dimension applies 0 with its
                                    // operator. Any other reference is handled below by reading
                                    // that row, and constants by parsing.
                                    if ((cota1ABuscar != -1 && cota1ABuscar == valor.orden))
                                    {
                                        if (signo.Equals('-'))
                                        {
                                            if (!string.IsNullOrEmpty("0.0"))
                                            {
                                                datoFuncion -= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                        }
                                        else if (signo.Equals('+'))
                                        {
                                            if (!string.IsNullOrEmpty("0.0"))
                                            {
                                                datoFuncion += double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                        }
                                        else if (signo.Equals('*'))
                                        {
                                            if (!string.IsNullOrEmpty("0.0"))
                                            {
                                                datoFuncion *= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                        }
                                        else if (signo.Equals('/'))
                                        {
                                            if (!string.IsNullOrEmpty("0.0"))
                                            {
                                                datoFuncion /= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                datoFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                        }
                                        System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " MEDICION => " + datoFuncion.ToString());
                                    }
                                    else
                                    {
                                        // References to other dimensions read their displayed
                                        // values, with an empty value counting as 0.
                                        if (cota1ABuscar != -1)
                                        {
                                            {
                                                var datosActualizadosFuncion = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                                if (signo.Equals('-'))
                                                {
                                                    if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                    {
                                                        datoFuncion -= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                    }
                                                    else
                                                    {
                                                        datoFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                    }
                                                }
                                                else if (signo.Equals('+'))
                                                {
                                                    if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                    {
                                                        datoFuncion += double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                    }
                                                    else
                                                    {
                                                        datoFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                                    }
                                                }
                                                else if (signo.Equals('*'))
                                                {
                                                    if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                    {
                                                        datoFuncion *= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                    }
                                                    else
                                                    {
                                                        datoFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                    }
                                                }
                                                else if (signo.Equals('/'))
                                                {
                                                    if (!string.IsNullOrEmpty(datosActualizadosFuncion.Medicion))
                                                    {
                                                        datoFuncion /= double.Parse(datosActualizadosFuncion.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                    }
                                                    else
                                                    {
                                                        datoFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (signo.Equals('-'))
                                            {
                                                datoFuncion -= double.Parse(valorSinSigno);
                                            }
                                            else if (signo.Equals('+'))
                                            {
                                                datoFuncion += double.Parse(valorSinSigno);
                                            }
                                            else if (signo.Equals('*'))
                                            {
                                                datoFuncion *= double.Parse(valorSinSigno);
                                            }
                                            else if (signo.Equals('/'))
                                            {
                                                datoFuncion /= double.Parse(valorSinSigno);
                                            }
                                        }
                                    }

                                }
                            }
                            // Written without rounding, with the separator normalised to '.'.
                            item.Medicion = datoFuncion.ToString().Replace(',', '.');
                        }

                    }

                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Shows the row's photo or starts the camera. A stored photo path without a local capture
        /// is downloaded as base64 first. Any base64 data then opens the popup, and with no photo
        /// at all the camera opens.
        /// </summary>
        private async void handle_image_click(ValorCalidad elemento)
        {
            if (!string.IsNullOrEmpty(elemento.foto) && elemento.myMediaFile == null)
            {
                string foto64 = await _calidadService.solicitarImagenHistoricoCalidad(elemento.foto);
                elemento.foto64 = foto64;
            }
            // A local capture always has foto64 filled by FotoCamara, so both conditions lead to
            // decoding foto64 here.
            if ((!string.IsNullOrEmpty(elemento.foto64)) || elemento.myMediaFile != null)
            {
                byte[] data = Convert.FromBase64String(elemento.foto64);
                ImagenPopUp = ImageSource.FromStream(() => new MemoryStream(data));
                AbrirPopUpFoto = true;
                // Remembered so that the popup's replace and delete commands act on this row.
                valorCalidadSeleccionadoModal = elemento;
            }
            else
            {
                FotoCamara(elemento);
            }
        }

        void cerrarFotoOperacion()
        {
            AbrirPopUpFoto = false;
        }

        /// <summary>
        /// Closes the popup and opens the camera for the same row. A new capture replaces
        /// myMediaFile and foto64.
        /// </summary>
        void Btn_Reemplazar_Foto()
        {
            AbrirPopUpFoto = false;
            FotoCamara(valorCalidadSeleccionadoModal);
        }

        /// <summary>
        /// Clears both the local capture and the stored path and data, so the row has no photo from
        /// now on. The current user is recorded as the row's operator.
        /// </summary>
        void Btn_Eliminar_Foto()
        {
            valorCalidadSeleccionadoModal.myMediaFile = null;
            valorCalidadSeleccionadoModal.foto = "";
            valorCalidadSeleccionadoModal.foto64 = "";
            valorCalidadSeleccionadoModal.idOperario = GlobalObject.UserData.Id;
            valorCalidadSeleccionadoModal.tieneFoto = false;
            AbrirPopUpFoto = false;
        }

        /// <summary>
        /// Takes a photo with Plugin.Media. The file is stored on the row for upload at save time,
        /// and its bytes are kept as base64 for the popup. Any failure is logged or ignored, and
        /// the row keeps whatever it had before.
        /// </summary>
        private async void FotoCamara(ValorCalidad elemento)
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // On devices without a usable camera, a message is shown and nothing changes.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.mensaje, "El dispositivo no soporta esta función ", "Ok");
                    return;
                }
                var seleccionado = elemento;
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "myImage.jpg"
                });
                // The row's file is replaced before the null check. Cancelling the camera
                // therefore clears any earlier capture on this row.
                seleccionado.myMediaFile = file;
                if (elemento.myMediaFile == null)
                {
                    return;
                }

                // The whole image is read into one buffer sized from the stream length and kept as
                // base64. This is the data handle_image_click decodes for the popup.
                Stream inputStream = elemento.myMediaFile.GetStream();
                byte[] bytes = new byte[inputStream.Length];

                try
                {
                    await inputStream.ReadAsync(bytes, 0, (int)inputStream.Length);
                    elemento.foto64 = Convert.ToBase64String(bytes);
                    elemento.idOperario = GlobalObject.UserData.Id;
                    elemento.tieneFoto = true;
                }

                catch (Exception)
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR [FotoCamara]: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the current-operation rows without validating them. Each row is normalised,
        /// pending photos are uploaded, and the rows are sent with SetValoresCalidad. A successful
        /// save shows a confirmation and reloads the screen.
        /// </summary>
        private async void guardarValores()
        {
            IsBusy = true;
            BotonesEnable = false;

            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();

            foreach (var valor in ListaTab1)
            {
                // Yes/no rows store "1" for yes and "0" for no. Only a no answer counts as out of
                // limits, and an unanswered row stores no value.
                if (valor.tipoValorBooleano)
                {
                    if (valor.checkeado == true)
                    {
                        valor.Medicion = "1";
                        valor.valorFueraLimites = false;
                    }
                    else if (valor.checkeado == false)
                    {
                        valor.Medicion = "0";
                        valor.valorFueraLimites = true;
                    }
                    else
                    {
                        valor.Medicion = null;
                        valor.valorFueraLimites = false;
                    }
                }
                else if (valor.tipoValorNumerico)
                {
                    // Numeric rows are checked against their inclusive limits only when a value
                    // exists. An empty value keeps its previous out-of-limits flag.
                    if (!string.IsNullOrEmpty(valor.Medicion))
                    {
                        if (double.Parse(valor.Medicion, CultureInfo.InvariantCulture) >= valor.toleranciaMin && double.Parse(valor.Medicion, CultureInfo.InvariantCulture) <= valor.toleranciaMax)
                        {
                            valor.valorFueraLimites = false;
                        }
                        else
                        {
                            valor.valorFueraLimites = true;
                        }
                    }
                }
                else if (valor.tipoValorTexto)
                {
                    // A text row counts as out of limits when it is empty.
                    valor.valorFueraLimites = string.IsNullOrEmpty(valor.Medicion);
                }

                valor.fecha = DateTime.Now;
                valor.frecuencia = numeroPieza.ToString();

                //si para este elemento una lista desplegable de utillajes y se ha seleccionado uno, reseteamos el idUtillajeNSerie
                if (valor.serieUtillaje != null && valor.serieUtillaje.Count > 0 && valor.selectedIndex != -1)
                {
                    // The picker's index is turned into the tool serial id. Without a list or with
                    // selectedIndex -1, no tool serial is stored.
                    valor.idUtillajeNSerie = valor.serieUtillaje[valor.selectedIndex].id;
                }
                else
                {
                    valor.idUtillajeNSerie = -1;
                }
                // A plain save always leaves rows unvalidated and clears any validation date and
                // user. The icon data is dropped before sending.
                valor.validada = false;
                valor.fechaValidada = null;
                valor.idOperarioValidacion = -1;
                valor.imagenIcono64 = null;
                // In the all-dimensions view, only rows of the current operation are sent. Rows
                // from other operations are normalised but not saved.
                if (valor.EsCotaActual == true)
                {
                    listaValoresAEnviar.Add(valor);
                }
                
            }

            foreach (var valor in listaValoresAEnviar)
            {

                // Photos are uploaded first so that each row stores the server path. One failed
                // upload stops the save before any values are sent.
                if (valor.myMediaFile != null)
                {
                    var ruta = await _calidadService.uploadImage(valor.myMediaFile);
                    if (!string.IsNullOrEmpty(ruta))
                    {
                        valor.foto = ruta;
                    }
                    else
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        IsBusy = false;
                        BotonesEnable = true;
                        return;
                    }
                }
                valor.myMediaFile = null;
            }
            // A result above 0 means the save succeeded.
            var codigo = await _calidadService.SetValoresCalidad(listaValoresAEnviar, true);
            if (codigo > 0)
            {
                // Aceptar is the cancel button, so DisplayAlert returns false when it is pressed.
                // That is when the reload runs.
                if (!(await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar)))
                {
                    IsBusy = false;
                    BotonesEnable = true;
                    await cargarDatosIniciales();
                }
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
            }

        }

        /// <summary>
        /// Same flow as guardarValores for ListaVistaUltimasValidadas, except that every row is
        /// sent, text rows get no out-of-limits check, and success only shows the confirmation
        /// without reloading.
        /// </summary>
        private async void guardarValoresUltimasValidadas()
        {
            IsBusy = true;
            BotonesEnable = false;

            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();

            foreach (var valor in ListaVistaUltimasValidadas)
            {
                if (valor.tipoValorBooleano)
                {
                    if (valor.checkeado == true)
                    {
                        valor.Medicion = "1";
                        valor.valorFueraLimites = false;
                    }
                    else if (valor.checkeado == false)
                    {
                        valor.Medicion = "0";
                        valor.valorFueraLimites = true;
                    }
                    else
                    {
                        valor.Medicion = null;
                        valor.valorFueraLimites = false;
                    }
                }
                else if (valor.tipoValorNumerico)
                {
                    if (!string.IsNullOrEmpty(valor.Medicion))
                    {
                        if (double.Parse(valor.Medicion, CultureInfo.InvariantCulture) >= valor.toleranciaMin && double.Parse(valor.Medicion, CultureInfo.InvariantCulture) <= valor.toleranciaMax)
                        {
                            valor.valorFueraLimites = false;
                        }
                        else
                        {
                            valor.valorFueraLimites = true;
                        }
                    }
                }

                valor.fecha = DateTime.Now;
                valor.frecuencia = numeroPieza.ToString();

                //si para este elemento una lista desplegable de utillajes y se ha seleccionado uno, reseteamos el idUtillajeNSerie
                if (valor.serieUtillaje != null && valor.serieUtillaje.Count > 0 && valor.selectedIndex != -1)
                {
                    valor.idUtillajeNSerie = valor.serieUtillaje[valor.selectedIndex].id;
                }
                else
                {
                    valor.idUtillajeNSerie = -1;
                }
                valor.validada = false;
                valor.fechaValidada = null;
                valor.idOperarioValidacion = -1;
                valor.imagenIcono64 = null;
                listaValoresAEnviar.Add(valor);
            }

            foreach (var valor in listaValoresAEnviar)
            {

                if (valor.myMediaFile != null)
                {
                    var ruta = await _calidadService.uploadImage(valor.myMediaFile);
                    if (!string.IsNullOrEmpty(ruta))
                    {
                        valor.foto = ruta;
                    }
                    else
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        IsBusy = false;
                        BotonesEnable = true;
                        return;
                    }
                }
                valor.myMediaFile = null;
            }
            var codigo = await _calidadService.SetValoresCalidad(listaValoresAEnviar, true);
            if (codigo > 0)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
            }

        }

        /// <summary>
        /// The parameter is ignored; the main tab is always validated.
        /// </summary>
        private void validarTab(string x) {
            Btn_Validar_Clicked(ListaTab1, PrimerTabTitulo, true);
        }

        /// <summary>
        /// Asks for confirmation, using the tab title in the message. Continuing passes the list to
        /// validarValores without awaiting it, and cancelling restores the buttons.
        /// </summary>
        private async void Btn_Validar_Clicked(IEnumerable lista, string tabtitulo, bool tabVisible)
        {
            IsBusy = true;
            BotonesEnable = false;
            // LangFile.Continuar is the accept button, so a true result means the operator chose
            // to continue.
            if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", LangFile.deseaValidarPieza +" " + tabtitulo + "?", LangFile.Continuar, LangFile.Cancelar))
            {
                validarValores(lista, tabtitulo, tabVisible);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
            }
        }

        /// <summary>
        /// Validates every row of the list. Rows are marked validada with the current time and
        /// user, and the run tracks whether any value is out of limits and whether any row is
        /// critical. It then applies the out-of-limits permission and the observation rule, uploads
        /// photos, and sends the rows through validar_valores. Success reloads the screen.
        /// </summary>
        private async void validarValores(IEnumerable lista, string tabtitulo, bool tabVisible)
        {
            bool marcarComoPrimera = false;

            int cartelObservaciones = idObservaciones;
            string observacion = null;
            bool valorFueraLimites = false;
            bool hayValoresCriticos = false;

            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();

            // When tabVisible is false, nothing is collected, and the flow below sends an empty
            // list.
            if (tabVisible)
            {
                foreach (var valor in lista)
                {
                    ValorCalidad elemento = (ValorCalidad)valor;
                    if (elemento.tipoValorBooleano)
                    {
                        if (elemento.checkeado == true)
                        {
                            elemento.Medicion = "1";
                            elemento.valorFueraLimites = false;
                        }
                        else if (elemento.checkeado == false)
                        {
                            // A no answer on a yes/no row is out of limits and sends validation
                            // down the confirmation path.
                            elemento.Medicion = "0";
                            elemento.valorFueraLimites = true;
                            valorFueraLimites = true;
                        }
                        else
                        {
                            elemento.Medicion = null;
                            elemento.valorFueraLimites = false;
                        }
                    }
                    else if (elemento.tipoValorNumerico)
                    {
                        if (!string.IsNullOrEmpty(elemento.Medicion))
                        {
                            if (double.Parse(elemento.Medicion, CultureInfo.InvariantCulture) >= elemento.toleranciaMin && double.Parse(elemento.Medicion, CultureInfo.InvariantCulture) <= elemento.toleranciaMax)
                            {
                                elemento.valorFueraLimites = false;
                            }
                            else
                            {
                                elemento.valorFueraLimites = true;
                                valorFueraLimites = true;
                            }
                        }
                        else
                        {
                            // An empty numeric value counts as out of range for validation,
                            // although it keeps its own row flag.
                            valorFueraLimites = true;
                        }

                    }
                    // Any critical row in the list counts, whether or not its own value is in
                    // range. This matters for observation mode 3.
                    if (elemento.critico == true)
                    {
                        hayValoresCriticos = true;
                    }
                    elemento.fecha = DateTime.Now;
                    elemento.frecuencia = numeroPieza.ToString();
                    elemento.idOperario = GlobalObject.UserData.Id;

                    //si para este elemento una lista desplegable de utillajes y se ha seleccionado uno, reseteamos el idUtillajeNSerie
                    if (elemento.serieUtillaje != null && elemento.serieUtillaje.Count > 0 && elemento.selectedIndex != -1)
                    {
                        elemento.idUtillajeNSerie = elemento.serieUtillaje[elemento.selectedIndex].id;
                    }
                    else {
                        elemento.idUtillajeNSerie = -1;
                    }
                    // Every row is stamped as validated by the current user at the current time.
                    // These stamps go out with the request.
                    elemento.validada = true;
                    elemento.fechaValidada = DateTime.Now;
                    elemento.idOperarioValidacion = GlobalObject.UserData.Id;
                    elemento.imagenIcono64 = null;

                    listaValoresAEnviar.Add(elemento);
                }
            }

            // Any out-of-limit value changes the flow. If the setting allows it, the operator is
            // asked to continue; otherwise validation stops with a warning.
            if (valorFueraLimites)
            {
                if (Permitir_valorCalidadFueraLimites)
                {
                    if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", LangFile.valoresFueraRango + LangFile.quiereContinuar, LangFile.Continuar, LangFile.Cancelar))
                    {
                        // With out-of-range values, modes 1 and 4, or mode 3 when any row is
                        // critical, ask for an observation.
                        if (cartelObservaciones == 1 || cartelObservaciones == 4 || (cartelObservaciones == 3 && hayValoresCriticos == true))
                        {
                            observacion = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync(LangFile.Observacion, "", LangFile.Aceptar, LangFile.Cancelar);
                            // An empty or cancelled observation ends the validation without
                            // sending anything.
                            if (string.IsNullOrWhiteSpace(observacion))
                            {
                                IsBusy = false;
                                BotonesEnable = true;
                                return;
                            }
                        }
                        // Photos are uploaded before sending, and each row gets the observation. A
                        // failed upload stops everything before validar_valores runs.
                        foreach (var valor in listaValoresAEnviar)
                        {
                            if (valor.myMediaFile != null)
                            {
                                var ruta = await _calidadService.uploadImage(valor.myMediaFile);
                                if (!string.IsNullOrEmpty(ruta))
                                {
                                    valor.foto = ruta;
                                }
                                else {
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                                    IsBusy = false;
                                    BotonesEnable = true;
                                    return;
                                }
                            }
                            valor.myMediaFile = null;
                            valor.observacionResponsable = observacion;
                            if (marcarComoPrimera)
                            {
                                valor.esPrimera = true;
                            }
                        }
                        // A result above 0 means the validation was stored. Dismissing the
                        // confirmation reloads the piece, which then shows the validated state.
                        var codigo = await _calidadService.validar_valores(listaValoresAEnviar, true);
                        if (codigo > 0)
                        {
                            if (!(await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar)))
                            {
                                IsBusy = false;
                                BotonesEnable = true;
                                await cargarDatosIniciales();
                            }
                        }
                        else
                        {
                            IsBusy = false;
                            BotonesEnable = true;
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        }
                    }
                    else
                    {
                        IsBusy = false;
                        BotonesEnable = true;
                    }
                }
                else {
                    // Out-of-range values are not allowed under this setting, so validation stops
                    // here with a warning.
                    IsBusy = false;
                    BotonesEnable = true;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", LangFile.valoresFueraRango, "", LangFile.Cancelar);
                }
            }
            else
            {
                // Mode 4 asks only when values are out of range. Here the prompt is for mode 1, or
                // mode 3 with a critical row, and an empty answer does not stop validation.
                if (cartelObservaciones == 1 || (cartelObservaciones == 3 && hayValoresCriticos == true))
                {
                    observacion = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync(LangFile.Observacion, "", LangFile.Aceptar, LangFile.Cancelar);
                }
                // Photos are uploaded in order, and each row gets the observation, which may be
                // null. A failed upload ends the validation before anything is sent.
                foreach (var valor in listaValoresAEnviar)
                {
                    if (valor.myMediaFile != null)
                    {
                        var ruta = await _calidadService.uploadImage(valor.myMediaFile);
                        if (!string.IsNullOrEmpty(ruta))
                        {
                            valor.foto = ruta;
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                            IsBusy = false;
                            BotonesEnable = true;
                            return;
                        }
                    }
                    valor.myMediaFile = null;
                    valor.observacionResponsable = observacion;
                    if (marcarComoPrimera)
                    {
                        valor.esPrimera = true;
                    }
                }
                // Same success handling as the out-of-range path: a positive result shows the
                // confirmation, and dismissing it reloads the piece.
                var codigo = await _calidadService.validar_valores(listaValoresAEnviar, true);
                if (codigo > 0)
                {
                    if (!(await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar)))
                    {
                        IsBusy = false;
                        BotonesEnable = true;
                        await cargarDatosIniciales();
                    }
                }
                else
                {
                    IsBusy = false;
                    BotonesEnable = true;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                }
            }

        }

        /// <summary>
        /// The overlay opens before the data arrives, and the list appears when
        /// getUltimasValidadasSeriado returns.
        /// </summary>
        private async void verUltimasValidadas()
        {
            OpenUltimasValidadas = true;
            ListaUltimasValidadas = await _calidadService.getUltimasValidadasSeriado(maquinaActual.id, maquinaActual.idHistoricoOperaciones);
        }

        private async void cancelarUltimasValidadas()
        {
            OpenUltimasValidadas = false;
        }


        /// <summary>
        /// Sends "volviendoAtras" only on iOS. Callers then pop the modal page themselves on every
        /// platform.
        /// </summary>
        private void volverAtras()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<CalidadSeriadoViewModel>(this, "volviendoAtras");
            }

        }

        /// <summary>
        /// Toggles between the current-operation rows and all dimensions for the operation and
        /// serial number. The all-dimensions data is loaded once and cached. History rows are
        /// matched to definitions in cotasCalidadTodas, and definitions without any history are
        /// added as blank rows. The result is sorted by operation order and then by orden. On any
        /// exception, only IsBusy is reset.
        /// </summary>
        public async void CargarTodasCotasCalidad()
        {
            try
            {
                IsBusy = true;
                // Flipped before loading, so calcularFuncion below already reads the
                // all-dimensions collections when switching on.
                TodasCotasSeleccionado = !TodasCotasSeleccionado;
                var listaAMostrar = new ObservableCollection<ValorCalidad>();
                // The first call loads every definition and every history row. Later toggles reuse
                // them in either direction.
                if (cotasCalidadTodas == null)
                {
                    var d = await _calidadService.CargarTodosValoresCalidadSeriado(maquinaActual.idOperacion, maquinaActual.numeroSerieHP);
                    cotasCalidadTodas = d ?? new ObservableCollection<ValorCalidad>();

                    listaHistoricoValoresTodos = await _calidadService.CargarTodosHistoricoValoresCalidad(maquinaActual.idOperacion,maquinaActual.numeroSerieHP);
                }
                // History rows come from the current piece when switching off, and from all
                // operations when switching on. Definitions always come from cotasCalidadTodas.
                var horrenSortaBerria = listaHistoricoValores;
                if (TodasCotasSeleccionado)
                {
                    horrenSortaBerria = listaHistoricoValoresTodos;
                }
                foreach (var valorHistorico in horrenSortaBerria)
                {
                    var elegido = cotasCalidadTodas.ToList().Find(p => p.idOFs_Operaciones_Valor == valorHistorico.idOFs_Operaciones_Valor);
                    if (elegido != null)
                    {
                        // Exists is checked first, so a tool with no serial-number entry leaves
                        // the row without a picker instead of throwing.
                        if (elegido != null && elegido.utillaje > 0 && listaUtillajes.Exists(x => x.idConsumible == elegido.utillaje))
                        {
                            elegido.serieUtillaje = listaUtillajes.Find(x => x.idConsumible == elegido.utillaje).numSerieLista;
                            elegido.mostrarUtillaje = true;
                        }

                        double valorNominalAMostrar = elegido.valorNominal;
                        double toleranciaMinAMostrar = elegido.toleranciaMin;
                        double toleranciaMaxAMostrar = elegido.toleranciaMax;

                        // As in procesarCotasHistorico, stored nominal and limit values take
                        // precedence and are parsed with ',' turned into '.'.
                        if (!string.IsNullOrEmpty(valorHistorico.vnominal))
                        {
                            valorNominalAMostrar = double.Parse(valorHistorico.vnominal.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        if (!string.IsNullOrEmpty(valorHistorico.minimo))
                        {
                            toleranciaMinAMostrar = double.Parse(valorHistorico.minimo.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }

                        if (!string.IsNullOrEmpty(valorHistorico.maximo))
                        {
                            toleranciaMaxAMostrar = double.Parse(valorHistorico.maximo.Replace(',', '.'), CultureInfo.InvariantCulture); ;
                        }
                        elegido.idHistoricoOperaciones = valorHistorico.idHistorico_operaciones;
                        // Built like the rows in procesarCotasHistorico, except that the
                        // second-to-last argument is the history row's id and not the
                        // definition's.
                        var calidad = new ValorCalidad(
                              -1
                            , valorHistorico.idOFs_Operaciones_Valor
                            , -1
                            , valorHistorico.idHistorico_operaciones
                            , elegido.orden
                            , elegido.valor
                            , elegido.nombreControl
                            , elegido.nombreTolerancia
                            , elegido.icono
                            , elegido.icono64
                            , valorNominalAMostrar
                            , toleranciaMinAMostrar
                            , toleranciaMaxAMostrar
                            , elegido.unidades
                            , elegido.critico
                            , elegido.esFuncion
                            , elegido.funcion
                            , elegido.dejaImagen
                            , elegido.ruta
                            , elegido.utillaje
                            , elegido.utillajeNombre
                            , elegido.frecuencia1_cant
                            , elegido.frecuencia1_porcen1
                            , elegido.frecuencia1_porcen2
                            , elegido.frecuencia2_cant
                            , elegido.frecuencia2_porcen1
                            , elegido.frecuencia2_porcen2
                            , elegido.frecuencia3_cant
                            , elegido.frecuencia3_porcen1
                            , elegido.frecuencia3_porcen2
                            , elegido.frecuencia4_cant
                            , elegido.frecuencia4_porcen1
                            , elegido.frecuencia4_porcen2
                            , elegido.frecuencia5_cant
                            , elegido.frecuencia5_porcen1
                            , elegido.frecuencia5_porcen2
                            , elegido.resto_cant
                            , elegido.resto_porcen1
                            , elegido.resto_porcen2
                            , elegido.cambioOperario_cant
                            , elegido.cambioOperario_porcen1
                            , elegido.cambioOperario_porcen2
                            , valorHistorico.valor
                            , valorHistorico.idUtillajeNSerie
                            , valorHistorico.valorFueraLimites
                            , elegido.tipoValor
                            , elegido.cantidad
                            , valorHistorico.idOperario
                            , valorHistorico.foto
                            , valorHistorico.foto
                            , valorHistorico.foto64
                            , valorHistorico.inputarSoloDecimales
                            , elegido.EsCotaActual
                            , valorHistorico.frecuencia
                            , elegido.tipoFrecuencia
                            , elegido.cantPiezasRevisar
                            , elegido.importanciaCaracteristica
                            , elegido.desdeMaquina
                            , elegido.idVariableMaquina
                            , elegido.valorVariable
                            , valorHistorico.id
                            , elegido.ordenOperacion
                        );
                        if (calidad.desdeMaquina && !calidad.validada)
                        {
                            calidad.Medicion = calidad.valorVariable.Replace(',', '.');
                        }

                        if (calidad.esFuncion)
                        {
                            calcularFuncion(calidad, valorHistorico);
                        }
                        else
                        {
                            add2Diccionario(calidad);
                        }
                        calidad.serieUtillaje = elegido.serieUtillaje;

                        calidad.mostrarUtillaje = elegido.mostrarUtillaje;
                        // The null check on serieUtillaje matters here, because definitions
                        // without a tool list reach this line too.
                        if (calidad.idUtillajeNSerie != -1 && calidad.serieUtillaje != null)
                        {
                            //esto es para setear el nserie en el picker
                            calidad.selectedIndex = calidad.serieUtillaje.IndexOf(calidad.serieUtillaje.ToList().Find(p => p.id == calidad.idUtillajeNSerie));
                        }

                        // Only rows from the machine's current history operation are marked
                        // current. guardarValores sends only those rows.
                        if (calidad.idHistoricoOperaciones == maquinaActual.idHistoricoOperaciones)
                        {
                            calidad.EsCotaActual = true;
                        }
                        else {
                            calidad.EsCotaActual = false;
                        }
                        listaAMostrar.Add(calidad);

                    }
                }
                if (TodasCotasSeleccionado)
                {
                    // Definitions with no history row for any operation are collected here and
                    // added as blank, unvalidated rows.
                    var cotasSinAsignar = cotasCalidadTodas.ToList().FindAll(x => !listaHistoricoValoresTodos.Select(f => f.idOFs_Operaciones_Valor).Contains(x.idOFs_Operaciones_Valor));
                    foreach (var item in cotasSinAsignar)
                    {
                        // A blank row takes the definition's own id in the idOFs_Operaciones_Valor
                        // position, gets -1 ids and empty values, frecuencia "-1", and
                        // ordenOperacion 99999. The large order value sorts these rows after every
                        // operation when the list is ordered.
                        var calidad = new ValorCalidad(
                              -1
                            , item.id
                            ,-1
                            ,-1
                            , item.orden
                            , item.valor
                            , item.nombreControl
                            , item.nombreTolerancia
                            , item.icono
                            , item.icono64
                            , item.valorNominal
                            , item.toleranciaMin
                            , item.toleranciaMax
                            , item.unidades
                            , item.critico
                            , item.esFuncion
                            , item.funcion
                            , item.dejaImagen
                            , item.ruta
                            , item.utillaje
                            , item.utillajeNombre
                            , item.frecuencia1_cant
                            , item.frecuencia1_porcen1
                            , item.frecuencia1_porcen2
                            , item.frecuencia2_cant
                            , item.frecuencia2_porcen1
                            , item.frecuencia2_porcen2
                            , item.frecuencia3_cant
                            , item.frecuencia3_porcen1
                            , item.frecuencia3_porcen2
                            , item.frecuencia4_cant
                            , item.frecuencia4_porcen1
                            , item.frecuencia4_porcen2
                            , item.frecuencia5_cant
                            , item.frecuencia5_porcen1
                            , item.frecuencia5_porcen2
                            , item.resto_cant
                            , item.resto_porcen1
                            , item.resto_porcen2
                            , item.cambioOperario_cant
                            , item.cambioOperario_porcen1
                            , item.cambioOperario_porcen2
                            , ""
                            ,-1
                            ,false
                            , item.tipoValor
                            , item.cantidad
                            , -1
                            , ""
                            , ""
                            , ""
                            , false
                            , false
                            ,"-1"
                            , item.tipoFrecuencia
                            , item.cantPiezasRevisar
                            , item.importanciaCaracteristica
                            , item.desdeMaquina
                            , item.idVariableMaquina
                            , item.valorVariable
                            , -1
                            , 99999
                        );
                        // A blank row still shows the machine-read value when its definition is
                        // read from the machine.
                        if (calidad.desdeMaquina && !calidad.validada)
                        {
                            calidad.Medicion = calidad.valorVariable.Replace(',', '.');
                        }
                        listaAMostrar.Add(calidad);
                       

                    }
                    Console.WriteLine(cotasSinAsignar);
                }

               
               // Sorted by operation order first and then by dimension order. For example, rows
               // (op 1, orden 3), (op 99999, orden 1), (op 1, orden 2) end up as (1,2), (1,3),
               // (99999,1).
               var horren = listaAMostrar.OrderBy(p => p.ordenOperacion).ThenBy(p=>p.orden).ToList();
               ListaTab1 = new ObservableCollection<ValorCalidad>(horren);

                IsBusy = false;
            }
            catch (Exception)
            {
                // Any failure leaves ListaTab1 as it was and only clears the busy flag.
                // TodasCotasSeleccionado keeps its new value.
                IsBusy = false;
            }
            
            
        }


        #endregion
    }
}
