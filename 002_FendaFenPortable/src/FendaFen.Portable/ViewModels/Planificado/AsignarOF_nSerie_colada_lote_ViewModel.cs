/*
 * Lets the user pick rows of numeroSerie, colada and lote for one operation on a machine. In
 * single mode one row is assigned at once through AsignarOF_ejecutar or sent back by message; with
 * AsignacionMultiple, several rows are returned together. The constructor stores the caller's
 * flags, restores two persisted filter toggles and starts cargarDatos, which loads the lists,
 * adjusts row states and fills GridNSeriesFiltrado. onAppearing must run so the page's
 * MessagingCenter messages reach the handlers. A data popup, fed by a sub popup, inserts or
 * updates records, and itemSeleccionado and asignarNSerieDirectamente link row selection to that
 * save.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.AsignarOF_nSerieModel;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Planificado
{
    /// <summary>
    /// Implements MaquinaModel and passes itself to NavegacionMaquina. Every property setter raises
    /// OnPropertyChanged with the property name as a literal string, so renaming a property means
    /// changing that string too.
    /// </summary>
    public class AsignarOF_nSerie_colada_lote_ViewModel:BaseModel,MaquinaModel
    {

        /// <summary>
        /// Created in the constructor from the machine and this view model; Back uses it before
        /// closing the page.
        /// </summary>
        public readonly NavegacionMaquina navegacion;
        private Planificado_AsignarOFService _planificado_AsignarOFService; 
        private OperacionesService _operacionesService;
        private CalidadService _calidadService;

        /// <summary>
        /// Full lists as loaded by cargarDatos: _gridNSeriesOriginal holds the part's rows behind
        /// the main grid, and _gridDatosOperacionOriginal holds the rows offered in the sub popup.
        /// Every filter rebuilds its visible collection from these, and each reload replaces them.
        /// </summary>
        public ObservableCollection<AsignarOF_nSerieModel> _gridNSeriesOriginal, _gridDatosOperacionOriginal;

        /// <summary>
        /// Loaded once by id in cargarDatos and reused on later reloads. AceptarDatosOperacion
        /// reads idParte from it, so it must be loaded before the data popup is accepted.
        /// </summary>
        public Operaciones operacion;
        public DatosMaquina maquina; 
        private int idOperacion;
        /// <summary>
        /// Set by the caller. When true, a single row chosen in Seleccionar_Linea is assigned to
        /// the operation here; when false, the row is sent back with the "NSerie_Seleccionado"
        /// message.
        /// </summary>
        private bool asignarDirectamente;
        /// <summary>
        /// Both flags are passed unchanged to AsignarOF_a_operacion; if either is true,
        /// AsignarOF_ejecutar also pops extra modal pages afterwards.
        /// </summary>
        private bool pararOperacionAnterior;
        private  bool finalizarOperacionAnterior;
        /// <summary>
        /// When true, cargarDatos sets idEstado to 5 on rows whose idHistorico_operacionesActual
        /// equals the machine's idHistoricoOperaciones.
        /// </summary>
        private bool piezaAchatarrada;
        /// <summary>
        /// Optional. When present, its data entries marked terminado set matching rows (same
        /// nSerie, colada and lote) to idEstado 3 during cargarDatos.
        /// </summary>
        private Update_CantidadesYEstadoOperacionLista updateLista;
        /// <summary>
        /// Set by Seleccionar_Linea when a row lacks a required colada or lote. It makes
        /// AceptarDatosOperacion update that row and retry the selection instead of inserting; only
        /// CancelarDatosOperacion clears it.
        /// </summary>
        private bool asignarNSerieDirectamente;
        /// <summary>
        /// Row being edited or completed. EditarLinea and Seleccionar_Linea set it, and
        /// AceptarDatosOperacion uses its id for the update.
        /// </summary>
        private AsignarOF_nSerieModel itemSeleccionado;
        

        /// <summary>
        /// Each command getter builds a new Command on every read, wrapping one method with no
        /// CanExecute check.
        /// </summary>
        public ICommand CAnnadirNuevo
        {
            get
            {
                return new Command(() =>
                {
                    AnnadirNuevo();
                });
            }
        }
        public ICommand CAnnadirNuevo_SubPopUp
        {
            get
            {
                return new Command(() =>
                {
                    AnnadirNuevo_SubPopUp();
                });
            }
        }
        public ICommand CSinEmpezar
        {
            get
            {
                return new Command(() =>
                {
                    SinEmpezar();
                });
            }
        }
        public ICommand CNoRealizables
        {
            get
            {
                return new Command(() =>
                {
                    NoRealizables();
                });
            }
        }
        public ICommand CBuscar
        {
            get
            {
                return new Command(() =>
                {
                    Buscar();
                });
            }
        }
        public ICommand CBuscar_SubPopUp
        {
            get
            {
                return new Command(() =>
                {
                    Buscar_SubPopUp();
                });
            }
        }
        public ICommand CCancelarDatosOperacion
        {
            get
            {
                return new Command(() =>
                {
                    CancelarDatosOperacion();
                });
            }
        }
        public ICommand CCancelarSubDatosOperacion
        {
            get
            {
                return new Command(() =>
                {
                    CancelarSubDatosOperacion();
                });
            }
        }
        public ICommand CAceptarDatosOperacion
        {
            get
            {
                return new Command(() =>
                {
                    AceptarDatosOperacion();
                });
            }
        }
        public ICommand CSeleccionarLote
        {
            get
            {
                return new Command(()=>
                {
                    SeleccionarLote();
                });
            }
        }
        public ICommand CSeleccionarNSerie
        {
            get
            {
                return new Command(() =>
                {
                    SeleccionarNSerie();
                });
            }
        }
        public ICommand CSeleccionarColada
        {
            get
            {
                return new Command(() =>
                {
                    SeleccionarColada();
                });
            }
        }

        public ICommand CAceptar
        {
            get
            {
                return new Command(() =>
                {
                    Aceptar();
                });
            }
        }
        /// <summary>
        /// Takes the tapped row as the command parameter and opens the data popup filled with its
        /// values.
        /// </summary>
        public ICommand CEditarLinea
        {
            get
            {
                return new Command<AsignarOF_nSerieModel>((AsignarOF_nSerieModel item) =>
                {
                    EditarLinea(item); 
                });
            } 
        }

        bool _isBusy;
        public bool IsBusy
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
        /// <summary>
        /// Chooses between single selection, where a tap finishes the screen, and multiple
        /// selection, where taps collect rows in SelectedItems until Aceptar.
        /// </summary>
        private bool asignacionMultiple;
        public bool AsignacionMultiple
        {
            get
            {
                return asignacionMultiple;
            }
            set
            {
                asignacionMultiple = value;
                OnPropertyChanged("AsignacionMultiple");
            }
        }

        /// <summary>
        /// Visibility of the popup that edits colada, lote and numero de serie. AnnadirNuevo shows
        /// it, and the cancel and accept commands hide it.
        /// </summary>
        bool _popUpDatosOperacion_Visible;
        public bool PopUpDatosOperacion_Visible
        {
            get
            {
                return _popUpDatosOperacion_Visible;
            }
            set
            {
                _popUpDatosOperacion_Visible = value;
                OnPropertyChanged("PopUpDatosOperacion_Visible");
            }
        }
        /// <summary>
        /// Visibility of the nested popup that fills one field of the data popup, chosen by
        /// TipoSeleccionado_SubPopUp.
        /// </summary>
        bool _subPopUpDatosOperacion_Visible;
        public bool SubPopUpDatosOperacion_Visible
        {
            get
            {
                return _subPopUpDatosOperacion_Visible;
            }
            set
            {
                _subPopUpDatosOperacion_Visible = value;
                OnPropertyChanged("SubPopUpDatosOperacion_Visible");
            }
        }
        /// <summary>
        /// When true, rows with idEstado 3 are included in the main grid. The value is stored in
        /// Application.Current.Properties under "SinEmpezarSeleccionado_NSerie" and saved.
        /// </summary>
        bool _sinEmpezarSeleccionado;
        public bool SinEmpezarSeleccionado
        {
            get
            {
                return _sinEmpezarSeleccionado;
            }
            set
            {
                _sinEmpezarSeleccionado = value;
                OnPropertyChanged("SinEmpezarSeleccionado");
            }
        }
        /// <summary>
        /// When true, rows with idEstado 2 are included in the main grid; stored under
        /// "NoRealizablesSeleccionado_NSerie".
        /// </summary>
        bool _noRealizablesSeleccionado;
        public bool NoRealizablesSeleccionado
        {
            get
            {
                return _noRealizablesSeleccionado;
            }
            set
            {
                _noRealizablesSeleccionado = value;
                OnPropertyChanged("NoRealizablesSeleccionado");
            }
        }
        /// <summary>
        /// Search text for Buscar, matched case-insensitively against numeroSerie,
        /// numeroSerieCliente, colada and lote.
        /// </summary>
        string _entry_Buscar;
        public string Entry_Buscar
        {
            get { return _entry_Buscar; }
            set
            {
                _entry_Buscar = value;
                OnPropertyChanged("Entry_Buscar");
            }
        }

        string _watermark_Buscar;
        public string Watermark_Buscar
        {
            get { return _watermark_Buscar; }
            set
            {
                _watermark_Buscar = value;
                OnPropertyChanged("Watermark_Buscar");
            }
        }
        /// <summary>
        /// Rows shown in the main grid, rebuilt as a new collection from _gridNSeriesOriginal by
        /// cargarDatos, SinEmpezar, NoRealizables and Buscar.
        /// </summary>
        ObservableCollection<AsignarOF_nSerieModel> _gridNSeriesFiltrado;
        public ObservableCollection<AsignarOF_nSerieModel> GridNSeriesFiltrado
        {
            get
            {
                return _gridNSeriesFiltrado;
            }
            set
            {
                _gridNSeriesFiltrado = value;
                OnPropertyChanged("GridNSeriesFiltrado");
            }
        }
        /// <summary>
        /// Rows collected in multiple-selection mode, one entry per id; Aceptar sends them with
        /// "NSeries_Seleccionados".
        /// </summary>
        ObservableCollection<AsignarOF_nSerieModel> _selectedItems;
        public ObservableCollection<AsignarOF_nSerieModel> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }
        string _titulo_SubPopUp;
        public string Titulo_SubPopUp
        {
            get { return _titulo_SubPopUp; }
            set
            {
                _titulo_SubPopUp = value;
                OnPropertyChanged("Titulo_SubPopUp");
            }
        }
        string _watermark_SubPopUp;
        public string Watermark_SubPopUp
        {
            get { return _watermark_SubPopUp; }
            set
            {
                _watermark_SubPopUp = value;
                OnPropertyChanged("Watermark_SubPopUp");
            }
        }
        /// <summary>
        /// Filter text for Buscar_SubPopUp over the nombre of sub popup rows; cleared whenever the
        /// sub popup closes.
        /// </summary>
        string _entry_Buscar_SubPopUp;
        public string Entry_Buscar_SubPopUp
        {
            get { return _entry_Buscar_SubPopUp; }
            set
            {
                _entry_Buscar_SubPopUp = value;
                OnPropertyChanged("Entry_Buscar_SubPopUp");
            }
        }
        /// <summary>
        /// Values being edited in the data popup; AceptarDatosOperacion copies them into the record
        /// it saves.
        /// </summary>
        string _entry_Colada_PopUp;
        public string Entry_Colada_PopUp
        {
            get { return _entry_Colada_PopUp; }
            set
            {
                _entry_Colada_PopUp = value;
                OnPropertyChanged("Entry_Colada_PopUp");
            }
        }
        string _entry_Lote_PopUp;
        public string Entry_Lote_PopUp
        {
            get { return _entry_Lote_PopUp; }
            set
            {
                _entry_Lote_PopUp = value;
                OnPropertyChanged("Entry_Lote_PopUp");
            }
        }
        string _entry_NSerie_PopUp;
        public string Entry_NSerie_PopUp
        {
            get { return _entry_NSerie_PopUp; }
            set
            {
                _entry_NSerie_PopUp = value;
                OnPropertyChanged("Entry_NSerie_PopUp");
            }
        }

        /// <summary>
        /// Flags bound alongside the three entries. Setting an entry does not update its flag, so
        /// every method that changes the entries recomputes the flags with string.IsNullOrEmpty.
        /// </summary>
        bool _entry_Colada_PopUp_IsEmpty;
        public bool Entry_Colada_PopUp_IsEmpty
        {
            get { return _entry_Colada_PopUp_IsEmpty; }
            set
            {
                _entry_Colada_PopUp_IsEmpty = value;
                OnPropertyChanged("Entry_Colada_PopUp_IsEmpty");
            }
        }
        bool _entry_Lote_PopUp_IsEmpty;
        public bool Entry_Lote_PopUp_IsEmpty
        {
            get { return _entry_Lote_PopUp_IsEmpty; }
            set
            {
                _entry_Lote_PopUp_IsEmpty = value;
                OnPropertyChanged("Entry_Lote_PopUp_IsEmpty");
            }
        }
        bool _entry_NSerie_PopUp_IsEmpty;
        public bool Entry_NSerie_PopUp_IsEmpty
        {
            get { return _entry_NSerie_PopUp_IsEmpty; }
            set
            {
                _entry_NSerie_PopUp_IsEmpty = value;
                OnPropertyChanged("Entry_NSerie_PopUp_IsEmpty");
            }
        }


        /// <summary>
        /// Free text typed in the sub popup; AnnadirNuevo_SubPopUp copies it to the field chosen by
        /// TipoSeleccionado_SubPopUp.
        /// </summary>
        string _entry_SubPopUp;
        public string Entry_SubPopUp
        {
            get { return _entry_SubPopUp; }
            set
            {
                _entry_SubPopUp = value;
                OnPropertyChanged("Entry_SubPopUp");
            }
        }
        /// <summary>
        /// 1 for colada, 2 for lote and 3 for numero de serie, as set by SeleccionarColada,
        /// SeleccionarLote and SeleccionarNSerie. With any other value, the sub popup handlers
        /// change no field.
        /// </summary>
        int _tipoSeleccionado_SubPopUp;
        public int TipoSeleccionado_SubPopUp
        {
            get { return _tipoSeleccionado_SubPopUp; }
            set
            {
                _tipoSeleccionado_SubPopUp = value;
                OnPropertyChanged("TipoSeleccionado_SubPopUp");
            }
        }

        /// <summary>
        /// Sub popup height in whole units, derived from the main page height by the Seleccionar
        /// methods.
        /// </summary>
        int _height_SubPopUp;
        public int Height_SubPopUp
        {
            get { return _height_SubPopUp; }
            set
            {
                _height_SubPopUp = value;
                OnPropertyChanged("Height_SubPopUp");
            }
        }
        /// <summary>
        /// Rows listed in the sub popup: deduplicated by nombre in PrepararGrid_SubPopUp and
        /// narrowed by Buscar_SubPopUp.
        /// </summary>
        ObservableCollection<AsignarOF_nSerieModel> _gridDatosOperacionFiltrado;
        public ObservableCollection<AsignarOF_nSerieModel> GridDatosOperacionFiltrado
        {
            get
            {
                return _gridDatosOperacionFiltrado;
            }
            set
            {
                _gridDatosOperacionFiltrado = value;
                OnPropertyChanged("GridDatosOperacionFiltrado");
            }
        }
        /// <summary>
        /// Which fields a row must have. Seleccionar_Linea checks colada and lote in single mode;
        /// Aceptar checks all three in multiple mode.
        /// </summary>
        bool _solicitarColada;
        public bool SolicitarColada
        {
            get
            {
                return _solicitarColada;
            }
            set
            {
                _solicitarColada = value;
                OnPropertyChanged("SolicitarColada");
            }
        }
        bool _solicitarLote;
        public bool SolicitarLote
        {
            get
            {
                return _solicitarLote;
            }
            set
            {
                _solicitarLote = value;
                OnPropertyChanged("SolicitarLote");
            }
        }
        bool _solicitarNSerie;
        public bool SolicitarNSerie
        {
            get
            {
                return _solicitarNSerie;
            }
            set
            {
                _solicitarNSerie = value;
                OnPropertyChanged("SolicitarNSerie");
            }
        }
      

        /// <summary>
        /// Stores the caller's flags and creates its own service instances. cargarDatos is started
        /// at the end without being awaited, so the constructor returns while loading is still
        /// under way.
        /// </summary>
        public AsignarOF_nSerie_colada_lote_ViewModel(DatosMaquina maquina, int idOperacion, bool solicitarColada, bool solicitarLote, bool solicitarNSerie, 
            bool asignarDirectamente, bool pararOperacionAnterior, bool finalizarOperacionAnterior, Update_CantidadesYEstadoOperacionLista updateLista, bool piezaAchatarrada, bool asignacionMultiple)
        {
            this.navegacion = new NavegacionMaquina(maquina, this);
            _calidadService = new CalidadService();
            _planificado_AsignarOFService = new Planificado_AsignarOFService();
            _operacionesService = new OperacionesService(); 
            this.idOperacion = idOperacion;
            this.asignarDirectamente = asignarDirectamente;
            this.maquina = maquina;
            this.pararOperacionAnterior = pararOperacionAnterior;
            this.finalizarOperacionAnterior = finalizarOperacionAnterior;
            this.piezaAchatarrada = piezaAchatarrada;
            this.updateLista = updateLista;
            this.AsignacionMultiple = asignacionMultiple; 
            
            
            // On first use the two filter keys are missing. Each missing key defaults to false and
            // the store is saved on the main thread, so the reads below always find both keys.
            if (!Application.Current.Properties.ContainsKey("SinEmpezarSeleccionado_NSerie")
                || !Application.Current.Properties.ContainsKey("NoRealizablesSeleccionado_NSerie"))
            {
                if (!Application.Current.Properties.ContainsKey("SinEmpezarSeleccionado_NSerie"))
                {
                    Application.Current.Properties["SinEmpezarSeleccionado_NSerie"] = false;
                }
                if (!Application.Current.Properties.ContainsKey("NoRealizablesSeleccionado_NSerie"))
                {
                    Application.Current.Properties["NoRealizablesSeleccionado_NSerie"] = false;
                }
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.SavePropertiesAsync();
                });
            }

            
            // The toggles are restored before cargarDatos runs, because its first grid filter
            // reads them.
            SinEmpezarSeleccionado = Convert.ToBoolean(Application.Current.Properties["SinEmpezarSeleccionado_NSerie"]);
            NoRealizablesSeleccionado = Convert.ToBoolean(Application.Current.Properties["NoRealizablesSeleccionado_NSerie"]);

            this.PopUpDatosOperacion_Visible = false;
            this.SubPopUpDatosOperacion_Visible = false;

            Watermark_Buscar = LangFile.Buscar;
            this.SolicitarColada = solicitarColada;
            this.SolicitarLote = solicitarLote;
            this.SolicitarNSerie = solicitarNSerie;
            // Entries start empty, with their IsEmpty flags set to true to match.
            this.Entry_Colada_PopUp = "";
            this.Entry_Lote_PopUp = "";
            this.Entry_NSerie_PopUp = "";
            this.Entry_Colada_PopUp_IsEmpty = true; 
            this.Entry_Lote_PopUp_IsEmpty = true; 
            this.Entry_NSerie_PopUp_IsEmpty = true;

            // Starts empty; only filled when AsignacionMultiple is true.
            SelectedItems = new ObservableCollection<AsignarOF_nSerieModel>();

            cargarDatos();

        }
        /// <summary>
        /// Must be called by the page when it appears, because the constructor does not subscribe
        /// to any message.
        /// </summary>
        public void onAppearing()
        {
            suscribirseMessageCenters();
        }    
        /// <summary>
        /// Registers four handlers for messages sent by the AsignarOF_nSerie_colada_lote page: a
        /// sub popup pick, selecting a row, deselecting a row, and "dispose", which removes all
        /// four subscriptions.
        /// </summary>
        public void suscribirseMessageCenters()
        {
            MessagingCenter.Subscribe<AsignarOF_nSerie_colada_lote, AsignarOF_nSerieModel>(this, "selectRow", (sender, arg) =>
            {
                this.seleccionar_SubPopUp(arg);
            });
            MessagingCenter.Subscribe<AsignarOF_nSerie_colada_lote, AsignarOF_nSerieModel>(this, "Seleccionar_Linea", (sender, arg) =>
            {
                Seleccionar_Linea(arg);

            });
            MessagingCenter.Subscribe<AsignarOF_nSerie_colada_lote, AsignarOF_nSerieModel>(this, "Deseleccionar_Linea", (sender, arg) =>
            {
                Deseleccionar_Linea(arg);

            });
            MessagingCenter.Subscribe<AsignarOF_nSerie_colada_lote>(this, "dispose", (sender) =>
            {
                unsuscribeMessageCenters(); 
            });
        }
        /// <summary>
        /// Removes the same four subscriptions, with matching sender and argument types, so this
        /// view model stops receiving the page's messages.
        /// </summary>
        private void unsuscribeMessageCenters()
        {
            MessagingCenter.Unsubscribe<AsignarOF_nSerie_colada_lote, AsignarOF_nSerieModel>(this, "selectRow");
            MessagingCenter.Unsubscribe<AsignarOF_nSerie_colada_lote, AsignarOF_nSerieModel>(this, "Seleccionar_Linea");
            MessagingCenter.Unsubscribe<AsignarOF_nSerie_colada_lote, AsignarOF_nSerieModel>(this, "Deseleccionar_Linea");
            MessagingCenter.Unsubscribe<AsignarOF_nSerie_colada_lote>(this, "dispose");
        }
        /// <summary>
        /// Reloads both lists, adjusts row states, numbers the rows and publishes the filtered main
        /// grid. An exception clears IsBusy and is otherwise ignored.
        /// </summary>
        public async Task cargarDatos()
        {
            try
            {
                IsBusy = true;
                
                if(operacion == null)
                {
                    // ConfigureAwait(false) lets the rest of the method continue off the UI
                    // thread. That is why the grid and IsBusy are set inside
                    // BeginInvokeOnMainThread below.
                    operacion = await _operacionesService.Get_Operacion_By_Id(idOperacion).ConfigureAwait(false);
                }

                _gridDatosOperacionOriginal = await _planificado_AsignarOFService.Get_NSeries();
                // Needs operacion for idParte and idOperacion, so the operation must be loaded
                // first.
                _gridNSeriesOriginal = await _planificado_AsignarOFService.Get_NSeries_By_IdParte(operacion.idParte, operacion.idOperacion);

                // The state rules run in order on each row, so a later rule overrides an earlier
                // one. For example, with operacionPreviaFinalizada and piezaAchatarrada both true,
                // a row whose idHistorico_operacionesActual equals the machine's
                // idHistoricoOperaciones becomes 3 and then 5, and state 5 passes the grid filter.
                int index = 0;
                foreach (AsignarOF_nSerieModel item in _gridNSeriesOriginal)
                {
                    if(updateLista != null)
                    {
                        // A row matches only when nSerie, colada and lote are all equal, and only
                        // a match marked terminado changes the state.
                        Update_CantidadesYEstadoOperacion updateCantidadesYEstadoOperacion = updateLista.data.FirstOrDefault(f => f.nSerie == item.numeroSerie &&
                           f.colada == item.colada && f.lote == item.lote);
                        if (updateCantidadesYEstadoOperacion != null && updateCantidadesYEstadoOperacion.terminado)
                        {
                            item.idEstado = 3;
                        }
                    }    
                    if (maquina.operacionPreviaFinalizada)
                    {
                        // Rows of the current history entry become 3. Rows of the previous entry
                        // go from 2 back to 1, and any other state is kept.
                        if (item.idHistorico_operacionesActual == maquina.idHistoricoOperaciones)
                        {
                            item.idEstado = 3;
                        }
                        else if (item.idHistorico_operacionesAnterior == maquina.idHistoricoOperaciones)
                        {
                            if(item.idEstado == 2)
                            {
                                item.idEstado = 1;
                            }
                        } 
                    }
                    if(piezaAchatarrada)
                    {
                        if(maquina.idHistoricoOperaciones == item.idHistorico_operacionesActual)
                        {
                            item.idEstado = 5;
                        }
                    }

                    // index is the row's 0-based position in the full list, not in the filtered
                    // grid.
                    item.index = index;
                    index++;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                // Filter shared with SinEmpezar, NoRealizables and Buscar: state 3 shows only with
                // SinEmpezarSeleccionado, state 2 only with NoRealizablesSeleccionado, and every
                // other state always. For example, states [1,2,3,5] with only
                // SinEmpezarSeleccionado on give [1,3,5].
                this.GridNSeriesFiltrado = new ObservableCollection<AsignarOF_nSerieModel>(_gridNSeriesOriginal.Where(f =>
                     {
                         if(SinEmpezarSeleccionado && f.idEstado == 3)
                         {
                             return true;
                         }
                         if (NoRealizablesSeleccionado && f.idEstado == 2)
                         {
                             return true;
                         }
                         if (f.idEstado == 2 || f.idEstado == 3)
                         {
                             return false;  
                         }
                         return true; 
                     }));

                IsBusy = false;
                });
            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Closes the page without animation. On iOS it first sends "dispose" with this view model
        /// as sender. The pop is not awaited, so callers continue at once.
        /// </summary>
        public void Back()
        {
            navegacion.setPrimerPlano(false);
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "dispose");  
            }
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
        /// <summary>
        /// Only opens the data popup. The entries keep whatever the caller left in them: empty for
        /// a new row, or a row's values when called from EditarLinea or Seleccionar_Linea.
        /// </summary>
        public void AnnadirNuevo()
        {
            this.PopUpDatosOperacion_Visible = true;
        }
        /// <summary>
        /// Uses the free text typed in the sub popup as the value of the field chosen by
        /// TipoSeleccionado_SubPopUp, then closes the sub popup and clears its text.
        /// </summary>
        public void AnnadirNuevo_SubPopUp()
        {
            if (this.TipoSeleccionado_SubPopUp == 1)
            {
                Entry_Colada_PopUp = Entry_SubPopUp;
            }
            else if (this.TipoSeleccionado_SubPopUp == 2)
            {
                Entry_Lote_PopUp = Entry_SubPopUp;
            }
            else if (this.TipoSeleccionado_SubPopUp == 3)
            {
                Entry_NSerie_PopUp = Entry_SubPopUp;
            }
            this.SubPopUpDatosOperacion_Visible = false;
            Entry_Colada_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Colada_PopUp); 
            Entry_Lote_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Lote_PopUp);
            Entry_NSerie_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_NSerie_PopUp);
            this.Entry_SubPopUp = ""; 
            this.Entry_Buscar_SubPopUp = "";
        }
        /// <summary>
        /// Handler for "selectRow". Works like AnnadirNuevo_SubPopUp but takes the value from the
        /// picked row's nombre, which PrepararGrid_SubPopUp filled from colada or lote.
        /// </summary>
        public void seleccionar_SubPopUp(AsignarOF_nSerieModel item)
        {
            if (this.TipoSeleccionado_SubPopUp == 1)
            {
                Entry_Colada_PopUp = item.nombre;
            }
            else if (this.TipoSeleccionado_SubPopUp == 2)
            {
                Entry_Lote_PopUp = item.nombre;
            }
            else if (this.TipoSeleccionado_SubPopUp == 3)
            {
                Entry_NSerie_PopUp = item.nombre; 
            }
            this.SubPopUpDatosOperacion_Visible = false;
            Entry_Colada_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Colada_PopUp);
            Entry_Lote_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Lote_PopUp);
            Entry_NSerie_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_NSerie_PopUp);
            this.Entry_SubPopUp = "";
            this.Entry_Buscar_SubPopUp = "";
        }
        /// <summary>
        /// Flips SinEmpezarSeleccionado, rebuilds the grid from the full list and stores the new
        /// value. Only the state filter is applied, so text in Entry_Buscar does not affect the
        /// result until Buscar runs again.
        /// </summary>
        public void SinEmpezar()
        {
            IsBusy = true;
            SinEmpezarSeleccionado = !SinEmpezarSeleccionado; 
            GridNSeriesFiltrado = new ObservableCollection<AsignarOF_nSerieModel>(_gridNSeriesOriginal.Where(f =>
            {
                if (SinEmpezarSeleccionado && f.idEstado == 3)
                {
                    return true;
                }
                if (NoRealizablesSeleccionado && f.idEstado == 2)
                {
                    return true;
                }
                if (f.idEstado == 2 || f.idEstado == 3)
                {
                    return false;
                }
                return true;
            }));
            IsBusy = false;
            Application.Current.Properties["SinEmpezarSeleccionado_NSerie"] = SinEmpezarSeleccionado;
            Device.BeginInvokeOnMainThread(() => {
                Application.Current.SavePropertiesAsync();
            });
        }
        /// <summary>
        /// Same as SinEmpezar, for NoRealizablesSeleccionado and rows in state 2.
        /// </summary>
        public void NoRealizables()
        {
            IsBusy = true;
            NoRealizablesSeleccionado = !NoRealizablesSeleccionado;
            GridNSeriesFiltrado = new ObservableCollection<AsignarOF_nSerieModel>(_gridNSeriesOriginal.Where(f =>
            {
                if (SinEmpezarSeleccionado && f.idEstado == 3)
                {
                    return true;
                }
                if (NoRealizablesSeleccionado && f.idEstado == 2)
                {
                    return true;
                }
                if (f.idEstado == 2 || f.idEstado == 3)
                {
                    return false;
                }
                return true;
            }));
            IsBusy = false;
            Application.Current.Properties["NoRealizablesSeleccionado_NSerie"] = NoRealizablesSeleccionado;
            Device.BeginInvokeOnMainThread(() => {
                Application.Current.SavePropertiesAsync();
            });
        }
        /// <summary>
        /// Combines the state filter with the search text over the full list.
        /// </summary>
        public void Buscar()
        {
            IsBusy = true;
            Console.WriteLine("BUSCAR ______________________________: " + Entry_Buscar);

            GridNSeriesFiltrado = new ObservableCollection<AsignarOF_nSerieModel>(_gridNSeriesOriginal.Where(
                f =>
                {
                    // Same state rule as the other filters, written as a single negated test.
                    if ((f.idEstado == 2 || f.idEstado == 3)
                        && !(SinEmpezarSeleccionado && f.idEstado == 3)
                        && !(NoRealizablesSeleccionado && f.idEstado == 2))
                    {
                        return false;
                    }

                    // Empty text keeps every row that passes the state rule. Otherwise a null
                    // field counts as empty and matching is a case-insensitive substring test; for
                    // example, "ab" matches lote "XAB1".
                    return string.IsNullOrEmpty(Entry_Buscar)
                       || (f.numeroSerie ?? "").ToLower().Contains(Entry_Buscar.ToLower())
                       || (f.numeroSerieCliente ?? "").ToLower().Contains(Entry_Buscar.ToLower())
                       || (f.colada ?? "").ToLower().Contains(Entry_Buscar.ToLower())
                       || (f.lote ?? "").ToLower().Contains(Entry_Buscar.ToLower());
                }
            ));
            IsBusy = false;
        }
        /// <summary>
        /// Narrows the sub popup list by a case-insensitive substring test on nombre over the whole
        /// _gridDatosOperacionOriginal. Any exception is written to the console, and the visible
        /// list stays as it was.
        /// </summary>
        public void Buscar_SubPopUp()
        {
            try {
                IsBusy = true;
                GridDatosOperacionFiltrado = new ObservableCollection<AsignarOF_nSerieModel>(_gridDatosOperacionOriginal.Where(
                    f =>
                    {
                        return f.nombre.ToLower().Contains(Entry_Buscar_SubPopUp.ToLower());
                    }
                ));
                IsBusy = false;
            }catch(Exception mEx)
            {
                Console.WriteLine(mEx.ToString());
            }

        }

        /// <summary>
        /// Closes the data popup without saving, clears the entries and their flags, and ends any
        /// pending completion started by Seleccionar_Linea.
        /// </summary>
        public void CancelarDatosOperacion()
        {
            this.PopUpDatosOperacion_Visible = false;
            this.asignarNSerieDirectamente = false;
            this.Entry_Colada_PopUp = "";
            this.Entry_Lote_PopUp = "";
            this.Entry_NSerie_PopUp = "";
            Entry_Colada_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Colada_PopUp);
            Entry_Lote_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Lote_PopUp);
            Entry_NSerie_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_NSerie_PopUp);
        }
        /// <summary>
        /// Closes the sub popup and clears its text; the data popup entries are kept.
        /// </summary>
        public void CancelarSubDatosOperacion()
        {
            this.SubPopUpDatosOperacion_Visible = false;
            this.Entry_SubPopUp = "";
            this.Entry_Buscar_SubPopUp = "";
        }
        /// <summary>
        /// Saves the popup values. Without asignarNSerieDirectamente, it inserts a new record or
        /// updates the selected one, then clears the entries and reloads. With it, it updates
        /// itemSeleccionado's record and retries the selection.
        /// </summary>
        public async void AceptarDatosOperacion()
        {
            IsBusy = true; 
            this.PopUpDatosOperacion_Visible = false;

            if (!asignarNSerieDirectamente)
            {
                AsignarOF_nSerieModel item = new AsignarOF_nSerieModel();
                item.idParte = operacion.idParte;
                item.numeroSerie = Entry_NSerie_PopUp;
                item.colada = Entry_Colada_PopUp;
                item.lote = Entry_Lote_PopUp;

                // The update is used only when AsignacionMultiple is on and a row was set by
                // EditarLinea. The selection is cleared afterwards, so the next accept inserts.
                if (!this.AsignacionMultiple || this.itemSeleccionado == null)
                {
                    await _planificado_AsignarOFService.Insert_OFs_Partes_NumerosDeSerie(item);
                }
                else
                {
                    item.id = this.itemSeleccionado.id; 
                    await _planificado_AsignarOFService.Update_OFs_Partes_NumerosDeSerie(item);
                    this.itemSeleccionado = null; 
                }
               
                this.Entry_Colada_PopUp = "";
                this.Entry_Lote_PopUp = "";
                this.Entry_NSerie_PopUp = "";
                Entry_Colada_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Colada_PopUp);
                Entry_Lote_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Lote_PopUp);
                Entry_NSerie_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_NSerie_PopUp);
                 IsBusy = false;

               // Reloads so that the new or changed record appears in the grid with fresh states.
               cargarDatos();
            }
            else
            {
                // Reached after Seleccionar_Linea found a required colada or lote missing on
                // itemSeleccionado.
                AsignarOF_nSerieModel item = new AsignarOF_nSerieModel();
                item.id = itemSeleccionado.id; 
                item.idParte = operacion.idParte;
                item.numeroSerie = Entry_NSerie_PopUp;
                item.colada = Entry_Colada_PopUp;
                item.lote = Entry_Lote_PopUp;

                await _planificado_AsignarOFService.Update_OFs_Partes_NumerosDeSerie(item);

                // Copies the saved values onto the in-memory row so that Seleccionar_Linea checks
                // them. If a required field is still empty, Seleccionar_Linea opens the popup
                // again.
                itemSeleccionado.numeroSerie = item.numeroSerie;
                itemSeleccionado.colada = item.colada;
                itemSeleccionado.lote = item.lote;
                this.Seleccionar_Linea(itemSeleccionado); 
            }
        }
        
        /// <summary>
        /// The height is the integer part of 70% of the page height. For example, 812.5 * 0.7 =
        /// 568.75, printed as "568.75" or "568,75" depending on the culture, normalised to a dot
        /// and split, gives 568.
        /// </summary>
        public void SeleccionarLote()
        {
            this.SubPopUpDatosOperacion_Visible = true;
            this.Titulo_SubPopUp = LangFile.Lote;
            this.Watermark_SubPopUp = LangFile.IntroduzcaLote;
            this.TipoSeleccionado_SubPopUp = 2;
            this.Height_SubPopUp = int.Parse(((Application.Current.MainPage.Height) * 0.7).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
            // Fills the sub popup list with distinct lote values.
            PrepararGrid_SubPopUp(2); 
        }
        public void SeleccionarColada()
        {
            this.SubPopUpDatosOperacion_Visible = true;
            this.Titulo_SubPopUp = LangFile.Colada;
            this.Watermark_SubPopUp = LangFile.IntroduzcaColada;
            this.TipoSeleccionado_SubPopUp = 1;
            this.Height_SubPopUp = int.Parse(((Application.Current.MainPage.Height) * 0.7).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
            PrepararGrid_SubPopUp(1);
        }
        /// <summary>
        /// Numero de serie uses a smaller popup (50% of the page height) and builds no list, so
        /// only typed text can fill it.
        /// </summary>
        public void SeleccionarNSerie()
        {
            this.SubPopUpDatosOperacion_Visible = true;
            this.Titulo_SubPopUp = LangFile.Nserie;
            this.Watermark_SubPopUp = LangFile.IntroduzcaNSerie;
            this.TipoSeleccionado_SubPopUp = 3;
            this.Height_SubPopUp = int.Parse(((Application.Current.MainPage.Height) * 0.5).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Copies colada (1) or lote (2) into each source row's nombre and keeps the first row for
        /// each non-empty nombre; rows with an empty or null nombre are always kept. For example,
        /// colada values A, A, B and empty give A (index 0), B (1) and empty (2). For other tipo
        /// values, nombre is left as it was.
        /// </summary>
        private void PrepararGrid_SubPopUp(int tipo)
        {
            int index = 0;
            this.GridDatosOperacionFiltrado = new ObservableCollection<AsignarOF_nSerieModel>();
            foreach (AsignarOF_nSerieModel item in _gridDatosOperacionOriginal)
            {
                if(tipo == 1)
                {
                    item.nombre = item.colada;
                }
                else if(tipo == 2)
                {
                    item.nombre = item.lote;
                }
                if(GridDatosOperacionFiltrado.Where(f => string.Equals(f.nombre, item.nombre) && !string.IsNullOrEmpty(f.nombre)).Count() == 0)
                {
                    item.index = index; 
                    GridDatosOperacionFiltrado.Add(item);
                    index++;
                }
            }
         
            // Assigning through the property raises GridDatosOperacionFiltrado's change
            // notification with the finished list.
            GridDatosOperacionFiltrado = new ObservableCollection<AsignarOF_nSerieModel>(GridDatosOperacionFiltrado);
        }

        /// <summary>
        /// Handler for "Seleccionar_Linea". In single mode, a row missing a required colada or lote
        /// opens the data popup to complete it. Otherwise the row is assigned here and the page
        /// closed, or the page is closed and the row sent to the caller. In multiple mode, the row
        /// is only added to SelectedItems.
        /// </summary>
        private async void Seleccionar_Linea(AsignarOF_nSerieModel item)
        {
            if (!this.AsignacionMultiple)
            {
                // Numero de serie is not checked here; only Aceptar checks it.
                if ((this.SolicitarColada && string.IsNullOrEmpty(item.colada)) || (this.SolicitarLote && string.IsNullOrEmpty(item.lote)))
                {
                    this.asignarNSerieDirectamente = true; 
                    itemSeleccionado = item;
                    Entry_Colada_PopUp = item.colada;
                    Entry_Lote_PopUp = item.lote;
                    Entry_NSerie_PopUp = item.numeroSerie; 
                    Entry_Colada_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Colada_PopUp);
                    Entry_Lote_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Lote_PopUp);
                    Entry_NSerie_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_NSerie_PopUp);
                    this.AnnadirNuevo();
                    return;
                }
                if (asignarDirectamente == true)
                {
                    try
                    {
                        // Back runs only when assignment succeeds. A failure keeps the page open
                        // and shows the exception message.
                        await AsignarOF_ejecutar(item);
                        Back();
                    }
                    catch (Exception mEx)
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, mEx.Message, LangFile.Aceptar);
                    }
                }
                else
                {
                    // Closes the page first, then sends "NSerie_Seleccionado" with the row to any
                    // subscriber.
                    Back();
                    MessagingCenter.Send(this, "NSerie_Seleccionado", item);
                }
            }
            else
            {

                // Rows are matched by id, so tapping a selected row twice adds it only once.
                if(SelectedItems.Where(f => f.id == item.id).Count() == 0)
                {
                    SelectedItems.Add(item);
                    item.seleccionado = true;
                }
                Console.WriteLine(GridNSeriesFiltrado);
            }
        }
        /// <summary>
        /// Handler for "Deseleccionar_Linea". In multiple mode it rebuilds SelectedItems without
        /// any entry having that id and clears the row's mark; in single mode it does nothing.
        /// </summary>
        private void Deseleccionar_Linea(AsignarOF_nSerieModel item)
        {
            if (this.AsignacionMultiple)
            {
                this.SelectedItems = new ObservableCollection<AsignarOF_nSerieModel>(SelectedItems.Where(f => f.id != item.id));
                item.seleccionado = false;
            }
        }
        /// <summary>
        /// Finishes multiple selection. Every selected row must have each requested field, and the
        /// loop stops at the first row that lacks one. Valid and non-empty: close the page and send
        /// "NSeries_Seleccionados" with SelectedItems. Invalid: warn to complete the information.
        /// Empty: warn to choose an option.
        /// </summary>
        private void Aceptar()
        {
            IsBusy = true;
            bool valido = true; 
            foreach (var item in this.SelectedItems)
            {
                if((this.SolicitarColada && string.IsNullOrEmpty(item.colada)) ||
                   (this.SolicitarLote && string.IsNullOrEmpty(item.lote)) ||
                   (this.SolicitarNSerie && string.IsNullOrEmpty(item.numeroSerie)))
                {
                    valido = false;
                }
                if (!valido)
                {
                    break;
                }
            }
            IsBusy = false;
            if (valido && this.SelectedItems.Count > 0)
            {
                this.Back();   
                MessagingCenter.Send<AsignarOF_nSerie_colada_lote_ViewModel, ObservableCollection<AsignarOF_nSerieModel>>(this, "NSeries_Seleccionados", SelectedItems);
            }
            else if(!valido)
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.DebeCompletarInformacion, LangFile.Aceptar);
            }
            else
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeleccionaOpcion, LangFile.Aceptar);
            }
        }
        /// <summary>
        /// Remembers the row and opens the data popup with its values. When AsignacionMultiple is
        /// on, AceptarDatosOperacion then updates this row.
        /// </summary>
        private void EditarLinea(AsignarOF_nSerieModel item)
        {

            Console.WriteLine(item); 
            this.itemSeleccionado = item;
            this.Entry_Colada_PopUp = item.colada;
            this.Entry_Lote_PopUp = item.lote;
            this.Entry_NSerie_PopUp = item.numeroSerie;
            Entry_Colada_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Colada_PopUp);
            Entry_Lote_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_Lote_PopUp);
            Entry_NSerie_PopUp_IsEmpty = string.IsNullOrEmpty(Entry_NSerie_PopUp);
            this.AnnadirNuevo(); 
        }
        /// <summary>
        /// Assigns the operation to the machine with the row's colada, numeroSerie and lote. It may
        /// then create quality frequencies and close extra pages. Any exception clears IsBusy, is
        /// logged and rethrown so that Seleccionar_Linea can show it.
        /// </summary>
        private async Task AsignarOF_ejecutar(AsignarOF_nSerieModel item)
        {
            try
            {
                IsBusy = true;
                var idHistoricoProceso = maquina.idHistorico_procesos.ToString();
                // new DateTime() is DateTime.MinValue; it is passed as the date argument.
                DateTime fecha = new DateTime();

                

                // of.id is -1, and idOperacion is the operation id as text.
                OFsResponse of = new OFsResponse();
                of.idOperacion = idOperacion.ToString();
                of.id = -1;
                // Snapshot of the machine with idProcesosTipo fixed to 1 and terminarOperacion set
                // to false. The machine's numeroSerieHP, coladaHP and loteHP are passed alongside
                // the row's values.
                DatosMaquinaAsignarOF maquinaActual = new DatosMaquinaAsignarOF();
                maquinaActual.id = maquina.id;
                maquinaActual.idProcesosTipo = 1;
                maquinaActual.puestoOffline = maquina.puestoOffline;
                maquinaActual.idOperacion = maquina.idOperacion;
                maquinaActual.idProceso = maquina.idProceso;
                maquinaActual.idHistoricoOperaciones = maquina.idHistoricoOperaciones;
                maquinaActual.piezasTerminadas = maquina.piezasTerminadas;
                maquinaActual.piezasAchatarradas = maquina.piezasAchatarradas;
                maquinaActual.piezasApartadas = maquina.piezasApartadas;
                maquinaActual.esSemiautomatica = maquina.semiAutomatica;
                maquinaActual.terminarOperacion = false;
                maquinaActual.nSerie = maquina.numeroSerieHP;
                maquinaActual.colada = maquina.coladaHP;
                maquinaActual.lote = maquina.loteHP;
                await _planificado_AsignarOFService.AsignarOF_a_operacion(of, idHistoricoProceso, maquinaActual,
                    item.colada, item.numeroSerie, item.lote, fecha, null, this.finalizarOperacionAnterior,
                    this.pararOperacionAnterior, maquinaActual.idOperacion, maquinaActual.idProceso, maquinaActual.idHistoricoOperaciones,
                    maquinaActual.piezasTerminadas, maquinaActual.piezasAchatarradas, maquinaActual.piezasApartadas,
                    maquinaActual.esSemiautomatica, maquinaActual.terminarOperacion, maquinaActual.nSerie, maquinaActual.colada, maquinaActual.lote);

                // Runs only when the "pedirColadaLote" property exists and parses as true.
                // bool.Parse throws on any other text, which goes to the catch below.
                if (Application.Current.Properties.ContainsKey("pedirColadaLote") &&
                   bool.Parse(Application.Current.Properties["pedirColadaLote"].ToString()))
                {
                    CrearFrecuenciasTeoricasRequest req = new CrearFrecuenciasTeoricasRequest()
                    {
                        idMaquina = maquinaActual.id,
                        idOperacion = this.idOperacion,
                        idOperario = GlobalObject.UserData.numOperario
                    };
                    await _calidadService.crearFrecuenciasTeoricas(req);
                }


                // When the previous operation is stopped or finished, one more modal page is
                // popped, plus another when "mostrarResumenTerminarOperacion" is true.
                // Seleccionar_Linea then calls Back, which pops again. None of these pops is
                // awaited.
                if (pararOperacionAnterior || this.finalizarOperacionAnterior)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        MessagingCenter.Send(this, "volviendoAtras");
                    }
                    Application.Current.MainPage.Navigation.PopModalAsync();
                    bool mostrar = Application.Current.Properties.ContainsKey("mostrarResumenTerminarOperacion") &&
                        Convert.ToBoolean(Application.Current.Properties["mostrarResumenTerminarOperacion"]);
                    if (mostrar)
                    {
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                }
            }

            catch (Exception mEx)
            {
                IsBusy = false;
                Console.WriteLine(mEx.ToString());
                throw;
            }
        }
    }
}
