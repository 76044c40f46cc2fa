/*
 * Drives the quality-control screen for one machine. The constructor stores the machine, the
 * chosen frequency and an application-wide flag, then wires MessagingCenter messages from the view
 * to handlers that update combos, yes/no buttons and typed values, according to the window mode.
 * In mode 1 it starts loading the operation's quality configuration and sends each value message
 * to ListaTab1 to ListaTab4 by list id. In mode 2 it loads the last-validated data, sends every
 * value message to ListaVistaUltimasValidadas and also listens for a save message. The remaining
 * members are commands and bindable properties, and each setter raises OnPropertyChanged so the
 * bound view refreshes.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /// <summary>
        /// ventana selects which view this instance serves, 1 or 2. Any other value leaves only the
        /// machine, the frequency and the flag set, with no subscriptions and nothing loaded.
        /// frecuencia is stored as given, without a range check.
        /// </summary>
        public CalidadViewModel(DatosMaquina maq, int ventana, int frecuencia)
        {
            // The service is created once here and is then used by every data call of this
            // instance.
            _calidadService = new CalidadService();
            maquinaActual = maq;
            frecuenciaSeleccionada = frecuencia;
            // The indexer needs the key to exist in Application.Current.Properties, unlike the
            // checked read in cargarconfiguracionInicial. Convert.ToBoolean turns a stored null
            // into false, and a stored bool or a "True"/"False" string into its value.
            PermitirValidarTodasCalidad = Convert.ToBoolean(Application.Current.Properties["permitirValidarTodasCalidad"]);

            if (ventana == 1)
            {
                // Starts with an empty list and the panel closed, so bindings see a non-null
                // collection before any data arrives.
                ListaUltimasValidadas = new ObservableCollection<ultimasValidadasInfoGrid>();
                OpenUltimasValidadas = false;
                // The call is not awaited, so the constructor returns while the configuration is
                // still loading. The configuration fields keep their defaults until the service
                // call completes.
                cargarconfiguracionInicial();
                // Unsubscribe before Subscribe keeps this instance registered at most once per
                // message. The sender type argument means only messages sent by a
                // FendaFen.Portable.Calidad object reach this handler.
                MessagingCenter.Unsubscribe<FendaFen.Portable.Calidad, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo");
                MessagingCenter.Subscribe<FendaFen.Portable.Calidad,
                    modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo", (sender, arg) =>
                    {
                        actualizarCombos(arg);
                    }
                );
                MessagingCenter.Unsubscribe<FendaFen.Portable.Calidad,
                    modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo");
                MessagingCenter.Subscribe<FendaFen.Portable.Calidad,
                    modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo", (sender, arg) =>
                    {
                        var datosSiNo = arg;
                        // idBoton 0 is routed to the yes handler and 1 to the no handler. Any
                        // other id is ignored silently.
                        switch (datosSiNo.idBoton)
                        {
                            case 0:
                                actualizarSi(datosSiNo);
                                break;

                            case 1:
                                actualizarNo(datosSiNo);
                                break;

                            default:
                                break;
                        }
                    }
                );
                // Same pattern for the message raised when a value entry is completed. The payload
                // carries the list id used below.
                MessagingCenter.Unsubscribe<FendaFen.Portable.Calidad,
                    modeloEnvioDatosValores>(this, "checkValueComplete");
                MessagingCenter.Subscribe<FendaFen.Portable.Calidad,
                    modeloEnvioDatosValores>(this, "checkValueComplete", (sender, arg) =>
                    {
                        var datosValores = arg;
                        // idLista chooses the tab list to check against: 1 maps to ListaTab1, 2 to
                        // ListaTab2, 3 to ListaTab3 and 4 to ListaTab4. Any other id drops the
                        // message with no check. For example, a payload with idLista 3 is checked
                        // only against ListaTab3.
                        switch (datosValores.idLista)
                        {
                            case 1:
                                valueCompletedCheck(datosValores, ListaTab1);
                                break;

                            case 2:
                                valueCompletedCheck(datosValores, ListaTab2);
                                break;

                            case 3:
                                valueCompletedCheck(datosValores, ListaTab3);
                                break;

                            case 4:
                                valueCompletedCheck(datosValores, ListaTab4);
                                break;

                            default:
                                break;
                        }
                    }
                );

                // Routed like checkValueComplete, but for the message raised when an input loses
                // focus, so it goes to the focus-out check instead.
                MessagingCenter.Unsubscribe<FendaFen.Portable.Calidad,
                    modeloEnvioDatosValores>(this, "checkFocusOut");
                MessagingCenter.Subscribe<FendaFen.Portable.Calidad,
                    modeloEnvioDatosValores>(this, "checkFocusOut", (sender, arg) =>
                    {
                        var datosValores = arg;
                        switch (datosValores.idLista)
                        {
                            case 1:
                                valueFocusOutCheck(datosValores, ListaTab1);
                                break;

                            case 2:
                                valueFocusOutCheck(datosValores, ListaTab2);
                                break;

                            case 3:
                                valueFocusOutCheck(datosValores, ListaTab3);
                                break;

                            case 4:
                                valueFocusOutCheck(datosValores, ListaTab4);
                                break;

                            default:
                                break;
                        }
                    }
                );
            }
            else if (ventana == 2)
            {
                // Mode 2 loads the last-validated data instead of the operation configuration. Its
                // subscriptions use Calidad_UltimasValidadas as sender type, so messages from the
                // tabbed page never reach an instance in this mode.
                cargarDatosInicialesUltimasValidadas();
                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas,
                    modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas,
                    modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo", (sender, arg) =>
                    {
                        actualizarCombos(arg);
                    }
                );

                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas,
                    modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas,
                    modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo", (sender, arg) =>
                    {
                        var datosSiNo = arg;
                        switch (datosSiNo.idBoton)
                        {
                            case 0:
                                actualizarSi(datosSiNo);
                                break;

                            case 1:
                                actualizarNo(datosSiNo);
                                break;

                            default:
                                break;
                        }
                    }
                );
                // As in mode 1, any earlier registration of this instance for the message is
                // removed before subscribing again.
                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas,
                    modeloEnvioDatosValores>(this, "checkValueComplete");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas,
                    modeloEnvioDatosValores>(this, "checkValueComplete", (sender, arg) =>
                    {
                        // This view has a single list, so the payload's list id is not consulted.
                        valueCompletedCheck(arg, ListaVistaUltimasValidadas);
                    }
                );
                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas,
                    modeloEnvioDatosValores>(this, "checkFocusOut");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas,
                    modeloEnvioDatosValores>(this, "checkFocusOut", (sender, arg) =>
                    {
                        // The focus-out check also always targets the single last-validated list.
                        valueFocusOutCheck(arg, ListaVistaUltimasValidadas);
                    }
                );
                // Only mode 2 subscribes to this parameterless save message, and it saves through
                // the last-validated path.
                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas>(this, "guardarDatos");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas>(this, "guardarDatos", (sender) =>
                {
                    guardarValoresUltimasValidadas();
                }
                );
            }
        }

        #region MessagingCenter

        /// <summary>
        /// Fetches the quality configuration of the machine's operation and copies it into fields,
        /// replacing each null setting with 0 or false so later code can read plain values. Only
        /// when a configuration exists does it go on to cargarDatosIniciales. Otherwise it hides
        /// the data area and offers to leave the page.
        /// </summary>
        private async Task cargarconfiguracionInicial()
        {
            var confCalidadOperacion = await _calidadService.CargarConfiguracionCalidadOperacion(maquinaActual.idOperacion);
            if (confCalidadOperacion != null)
            {
                // Example: a configuration whose primerasPiezasNum is null leaves
                // numPrimerasPiezasOk at 0. A value of 5 is copied as 5. The four settings below
                // follow the same null-to-default rule.
                if (confCalidadOperacion.primerasPiezasNum == null)
                {
                    numPrimerasPiezasOk = 0;
                }
                else
                {
                    numPrimerasPiezasOk = confCalidadOperacion.primerasPiezasNum;
                }
                if (confCalidadOperacion.IdControlarCotasNoCriticas == null)
                {
                    idPiezaNoOkNoCriticas = 0;
                }
                else
                {
                    idPiezaNoOkNoCriticas = confCalidadOperacion.IdControlarCotasNoCriticas;
                }
                if (confCalidadOperacion.IdControlarCotasCriticas == null)
                {
                    idPiezaNoOkCriticas = 0;
                }
                else
                {
                    idPiezaNoOkCriticas = confCalidadOperacion.IdControlarCotasCriticas;
                }
                if (confCalidadOperacion.IdObservacionPiezas == null)
                {
                    idObservaciones = 0;
                }
                else
                {
                    idObservaciones = confCalidadOperacion.IdObservacionPiezas;
                }
                // Null reset and decimal-only settings become false, the same as an explicit
                // false.
                if (confCalidadOperacion.resetearFrecuencia == null)
                {
                    resetearFrecuencias = false;
                }
                else
                {
                    resetearFrecuencias = confCalidadOperacion.resetearFrecuencia;
                }
                if (confCalidadOperacion.inputarSoloDecimales == null)
                {
                    inputarSoloDecimales = false;
                }
                else
                {
                    inputarSoloDecimales = confCalidadOperacion.inputarSoloDecimales;
                }
                // The key is checked first, so a missing entry means false. When the key is
                // present it must hold a bool, because the direct cast throws on any other type.
                if (Application.Current.Properties.ContainsKey("Permitir_valorCalidadFueraLimites"))
                {
                    Permitir_valorCalidadFueraLimites = (bool)Application.Current.Properties["Permitir_valorCalidadFueraLimites"];
                }
                else
                {
                    Permitir_valorCalidadFueraLimites = false;
                }
                // Runs only after every configuration field above has been assigned, so it sees
                // the final settings.
                cargarDatosIniciales();
            }
            else
            {
                // Without a configuration the data container is hidden and the user is told that
                // no operation is assigned.
                ContenedorDatosVisible = false;
                // The accept text is empty and only the cancel text is set. DisplayAlert returns
                // false when cancel is chosen, which leads back and closes the modal page.
                if (!await Application.Current.MainPage.DisplayAlert("", FendaFen.Portable.Idiomas.LangFile.nohayoperacionasignada, "", FendaFen.Portable.Idiomas.LangFile.Cancelar))
                {
                    volverAtras();
                    // PopModalAsync is not awaited, so IsBusy is reset while the page may still be
                    // closing.
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
                // Cleared here whatever the user chose in the alert. This method does not change
                // IsBusy on the path that loads data.
                IsBusy = false;
            }
        }

        #endregion MessagingCenter

        #region Variables

        /// <summary>
        /// Readonly: assigned only in the constructor.
        /// </summary>
        private readonly CalidadService _calidadService;
        private DatosMaquina maquinaActual;
        private ObservableCollection<ValorCalidad> cotasCalidadTodas;
        private ObservableCollection<ValorHistoricoCalidad> listaHistoricoValoresTodos;

        private int idOperario = -1;
        private int frecuenciaSeleccionada;
        /// <summary>
        /// Set in cargarconfiguracionInicial from the application properties, and false when the
        /// key is absent.
        /// </summary>
        private bool Permitir_valorCalidadFueraLimites;
        /// <summary>
        /// These configuration fields are filled by cargarconfiguracionInicial. Until that call
        /// finishes they hold their defaults, 0 and false.
        /// </summary>
        private int numPrimerasPiezasOk;
        private int idPiezaNoOkNoCriticas;
        private int idPiezaNoOkCriticas;
        private int idObservaciones;
        private Boolean resetearFrecuencias;
        private bool inputarSoloDecimales;
        private bool datosInicialesCargados;
        /// <summary>
        /// Both utillaje lists start empty rather than null.
        /// </summary>
        private ObservableCollection<numSerieUtillaje> listaUtillajesDB = new ObservableCollection<numSerieUtillaje>();
        private List<ListaNumSerieUtillajeParaAsociar> listaUtillajes = new List<ListaNumSerieUtillajeParaAsociar>();
        /// <summary>
        /// Starts empty; its values are lists of ValorCalidad keyed by an int.
        /// </summary>
        private Dictionary<int, List<FendaFen.Portable.Models.Calidad.ValorCalidad>> dictValoresFuncion = new Dictionary<int, List<ValorCalidad>>();
        private ValorCalidad valorCalidadSeleccionadoModal;
        private ObservableCollection<ValorCalidad> listaValores;

        private ObservableCollection<ValorHistoricoCalidad> listaHistoricoValores;

        /// <summary>
        /// Each read of a command property builds a new Command, so every binding gets its own
        /// instance. No command here passes a CanExecute delegate, so each one reports that it can
        /// always execute.
        /// </summary>
        public ICommand CImage_Handler
        {
            get
            {
                // The bound CommandParameter is passed to handle_image_click as a ValorCalidad.
                return new Command<ValorCalidad>(x =>
                {
                    handle_image_click(x);
                });
            }
        }

        public ICommand CImage_Close
        {
            get
            {
                return new Command(() =>
                {
                    cerrarFotoOperacion();
                });
            }
        }

        public ICommand CImage_Reemplazar
        {
            get
            {
                return new Command(() =>
                {
                    Btn_Reemplazar_Foto();
                });
            }
        }

        public ICommand CImage_Eliminar
        {
            get
            {
                return new Command(() =>
                {
                    Btn_Eliminar_Foto();
                });
            }
        }

        public ICommand CValidar
        {
            get
            {
                // The string CommandParameter from the view is passed unchanged to validarTab. The
                // same holds for validarTodas below.
                return new Command<string>(x =>
                {
                    validarTab(x);
                });
            }
        }

        public ICommand CValidarTodas
        {
            get
            {
                return new Command<string>(x =>
                {
                    validarTodas(x);
                });
            }
        }

        public ICommand CGuardar
        {
            get
            {
                // Takes no parameter; the save runs through guardarValores, separate from the mode
                // 2 save reached by message.
                return new Command(() =>
                {
                    guardarValores();
                });
            }
        }

        public ICommand CUltimasValidadas
        {
            get
            {
                return new Command(() =>
                {
                    verUltimasValidadas();
                });
            }
        }

        public ICommand CCancelarUltimasValidadas
        {
            get
            {
                // Bound to the cancel action of the last-validated view.
                return new Command(() =>
                {
                    cancelarUltimasValidadas();
                });
            }
        }

        public ICommand CCargarTodasCotasCalidad
        {
            get
            {
                return new Command(() =>
                {
                    CargarTodasCotasCalidad();
                });
            }
        }

        private ObservableCollection<ultimasValidadasInfoGrid> _listaUltimasValidadas;

        /// <summary>
        /// Assigning replaces the whole collection and raises a change notification. Adding or
        /// removing items is reported by the ObservableCollection itself, without this setter.
        /// </summary>
        public ObservableCollection<ultimasValidadasInfoGrid> ListaUltimasValidadas
        {
            get { return _listaUltimasValidadas; }
            set
            {
                _listaUltimasValidadas = value;
                OnPropertyChanged("ListaUltimasValidadas");
            }
        }

        private ObservableCollection<ValorCalidad> _listaTab1;

        /// <summary>
        /// ListaTab1 to ListaTab4 hold the values of each tab. The mode 1 message handlers choose
        /// among them by idLista 1 to 4, so the list order must stay aligned with those ids.
        /// </summary>
        public ObservableCollection<ValorCalidad> ListaTab1
        {
            get { return _listaTab1; }
            set
            {
                _listaTab1 = value;
                OnPropertyChanged("ListaTab1");
            }
        }

        private ObservableCollection<ValorCalidad> _listaTab2;

        public ObservableCollection<ValorCalidad> ListaTab2
        {
            get { return _listaTab2; }
            set
            {
                _listaTab2 = value;
                OnPropertyChanged("ListaTab2");
            }
        }

        private ObservableCollection<ValorCalidad> _listaTab3;

        public ObservableCollection<ValorCalidad> ListaTab3
        {
            get { return _listaTab3; }
            set
            {
                _listaTab3 = value;
                OnPropertyChanged("ListaTab3");
            }
        }

        private ObservableCollection<ValorCalidad> _listaTab4;

        public ObservableCollection<ValorCalidad> ListaTab4
        {
            get { return _listaTab4; }
            set
            {
                _listaTab4 = value;
                OnPropertyChanged("ListaTab4");
            }
        }

        private ObservableCollection<ValorCalidad> _listaVistaUltimasValidadas;

        /// <summary>
        /// In mode 2 this list is the only target of both value checks.
        /// </summary>
        public ObservableCollection<ValorCalidad> ListaVistaUltimasValidadas
        {
            get { return _listaVistaUltimasValidadas; }
            set
            {
                _listaVistaUltimasValidadas = value;
                OnPropertyChanged("ListaVistaUltimasValidadas");
            }
        }

        #endregion Variables

        #region ViewModel

        private string _primerTabTitulo;

        /// <summary>
        /// The tab titles, enable flags and visibility flags below come in groups of four, one per
        /// tab, matching ListaTab1 to ListaTab4.
        /// </summary>
        public string PrimerTabTitulo
        {
            get { return _primerTabTitulo; }
            set
            {
                _primerTabTitulo = value;
                OnPropertyChanged("PrimerTabTitulo");
            }
        }

        private string _segundoTabTitulo;

        public string SegundoTabTitulo
        {
            get { return _segundoTabTitulo; }
            set
            {
                _segundoTabTitulo = value;
                OnPropertyChanged("SegundoTabTitulo");
            }
        }

        private string _tercerTabTitulo;

        public string TercerTabTitulo
        {
            get { return _tercerTabTitulo; }
            set
            {
                _tercerTabTitulo = value;
                OnPropertyChanged("TercerTabTitulo");
            }
        }

        private string _cuartoTabTitulo;

        public string CuartoTabTitulo
        {
            get { return _cuartoTabTitulo; }
            set
            {
                _cuartoTabTitulo = value;
                OnPropertyChanged("CuartoTabTitulo");
            }
        }

        private bool _tabPrimeroEnable;

        /// <summary>
        /// Enable and visible are separate flags, so a tab can be shown but not selectable.
        /// </summary>
        public bool TabPrimeroEnable
        {
            get { return _tabPrimeroEnable; }
            set
            {
                _tabPrimeroEnable = value;
                OnPropertyChanged("TabPrimeroEnable");
            }
        }

        private bool _tabSegundoEnable;

        public bool TabSegundoEnable
        {
            get { return _tabSegundoEnable; }
            set
            {
                _tabSegundoEnable = value;
                OnPropertyChanged("TabSegundoEnable");
            }
        }

        private bool _tabTerceroEnable;

        public bool TabTerceroEnable
        {
            get { return _tabTerceroEnable; }
            set
            {
                _tabTerceroEnable = value;
                OnPropertyChanged("TabTerceroEnable");
            }
        }

        private bool _tabCuartoEnable;

        public bool TabCuartoEnable
        {
            get { return _tabCuartoEnable; }
            set
            {
                _tabCuartoEnable = value;
                OnPropertyChanged("TabCuartoEnable");
            }
        }

        private bool _primerTabVisible;

        public bool PrimerTabVisible
        {
            get { return _primerTabVisible; }
            set
            {
                _primerTabVisible = value;
                OnPropertyChanged("PrimerTabVisible");
            }
        }

        private bool _segundoTabVisible;

        public bool SegundoTabVisible
        {
            get { return _segundoTabVisible; }
            set
            {
                _segundoTabVisible = value;
                OnPropertyChanged("SegundoTabVisible");
            }
        }

        private bool _tercerTabVisible;

        public bool TercerTabVisible
        {
            get { return _tercerTabVisible; }
            set
            {
                _tercerTabVisible = value;
                OnPropertyChanged("TercerTabVisible");
            }
        }

        private bool _cuartoTabVisible;

        public bool CuartoTabVisible
        {
            get { return _cuartoTabVisible; }
            set
            {
                _cuartoTabVisible = value;
                OnPropertyChanged("CuartoTabVisible");
            }
        }

        private bool _contenedorDatosVisible;

        /// <summary>
        /// Set to false in cargarconfiguracionInicial when no configuration is found for the
        /// operation.
        /// </summary>
        public bool ContenedorDatosVisible
        {
            get { return _contenedorDatosVisible; }
            set
            {
                _contenedorDatosVisible = value;
                OnPropertyChanged("ContenedorDatosVisible");
            }
        }

        private bool _utillajeVisible_Tab1;

        /// <summary>
        /// The utillaje and serial-number visibility flags are kept per tab, so each tab can show
        /// or hide them on its own.
        /// </summary>
        public bool UtillajeVisible_Tab1
        {
            get { return _utillajeVisible_Tab1; }
            set
            {
                _utillajeVisible_Tab1 = value;
                OnPropertyChanged("UtillajeVisible_Tab1");
            }
        }

        private bool _nSerieUtillajeVisible_Tab1;

        public bool NSerieUtillajeVisible_Tab1
        {
            get { return _nSerieUtillajeVisible_Tab1; }
            set
            {
                _nSerieUtillajeVisible_Tab1 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab1");
            }
        }

        private bool _utillajeVisible_Tab2;

        public bool UtillajeVisible_Tab2
        {
            get { return _utillajeVisible_Tab2; }
            set
            {
                _utillajeVisible_Tab2 = value;
                OnPropertyChanged("UtillajeVisible_Tab2");
            }
        }

        private bool _nSerieUtillajeVisible_Tab2;

        public bool NSerieUtillajeVisible_Tab2
        {
            get { return _nSerieUtillajeVisible_Tab2; }
            set
            {
                _nSerieUtillajeVisible_Tab2 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab2");
            }
        }

        private bool _utillajeVisible_Tab3;

        public bool UtillajeVisible_Tab3
        {
            get { return _utillajeVisible_Tab3; }
            set
            {
                _utillajeVisible_Tab3 = value;
                OnPropertyChanged("UtillajeVisible_Tab3");
            }
        }

        private bool _nSerieUtillajeVisible_Tab3;

        public bool NSerieUtillajeVisible_Tab3
        {
            get { return _nSerieUtillajeVisible_Tab3; }
            set
            {
                _nSerieUtillajeVisible_Tab3 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab3");
            }
        }

        private bool _utillajeVisible_Tab4;

        public bool UtillajeVisible_Tab4
        {
            get { return _utillajeVisible_Tab4; }
            set
            {
                _utillajeVisible_Tab4 = value;
                OnPropertyChanged("UtillajeVisible_Tab4");
            }
        }

        private bool _nSerieUtillajeVisible_Tab4;

        public bool NSerieUtillajeVisible_Tab4
        {
            get { return _nSerieUtillajeVisible_Tab4; }
            set
            {
                _nSerieUtillajeVisible_Tab4 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab4");
            }
        }

        private bool _cantPiezasRevisarVisible;

        public bool CantPiezasRevisarVisible
        {
            get { return _cantPiezasRevisarVisible; }
            set
            {
                _cantPiezasRevisarVisible = value;
                OnPropertyChanged("CantPiezasRevisarVisible");
            }
        }

        private bool _importanciaCaracteristicaVisible;

        public bool ImportanciaCaracteristicaVisible
        {
            get { return _importanciaCaracteristicaVisible; }
            set
            {
                _importanciaCaracteristicaVisible = value;
                OnPropertyChanged("ImportanciaCaracteristicaVisible");
            }
        }

        private bool _isBusy;

        /// <summary>
        /// Set to false in cargarconfiguracionInicial when the configuration is missing.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private bool _abrirPopUpFoto;

        public bool AbrirPopUpFoto
        {
            get { return _abrirPopUpFoto; }
            set
            {
                _abrirPopUpFoto = value;
                OnPropertyChanged("AbrirPopUpFoto");
            }
        }

        private bool _openUltimasValidadas;

        /// <summary>
        /// Starts false in mode 1, paired with the empty ListaUltimasValidadas set in the
        /// constructor.
        /// </summary>
        public bool OpenUltimasValidadas
        {
            get { return _openUltimasValidadas; }
            set
            {
                _openUltimasValidadas = value;
                OnPropertyChanged("OpenUltimasValidadas");
            }
        }

        private ImageSource _imagenPopUp;

        /// <summary>
        /// Holds the image shown while AbrirPopUpFoto is true; both are plain bindable values.
        /// </summary>
        public ImageSource ImagenPopUp
        {
            get { return _imagenPopUp; }
            set
            {
                _imagenPopUp = value;
                OnPropertyChanged("ImagenPopUp");
            }
        }

        private bool _botonesEnable;

        public bool BotonesEnable
        {
            get { return _botonesEnable; }
            set
            {
                _botonesEnable = value;
                OnPropertyChanged("BotonesEnable");
            }
        }

        private bool[] _selectedTabs;

        /// <summary>
        /// Only assigning a new array raises a change notification. Writing one element in place
        /// does not, so the view refreshes only when the array is replaced.
        /// </summary>
        public bool[] SelectedTabs
        {
            get { return _selectedTabs; }
            set
            {
                _selectedTabs = value;
                OnPropertyChanged("SelectedTabs");
            }
        }

        private bool _todasCotasSeleccionado;

        public bool TodasCotasSeleccionado
        {
            get { return _todasCotasSeleccionado; }
            set
            {
                _todasCotasSeleccionado = value;
                OnPropertyChanged("TodasCotasSeleccionado");
            }
        }

        private bool _permitirValidarTodasCalidad;

        /// <summary>
        /// Read once from the application properties in the constructor, before either window mode
        /// starts loading.
        /// </summary>
        public bool PermitirValidarTodasCalidad
        {
            get { return _permitirValidarTodasCalidad; }
            set
            {
                _permitirValidarTodasCalidad = value;
                OnPropertyChanged("PermitirValidarTodasCalidad");
            }
        }

        #endregion ViewModel
    }
}
