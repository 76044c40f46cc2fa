/*
 * Drives a quality-data entry screen for one machine's operation. It exposes bindable lists,
 * visibility flags and commands to the view, and each setter raises a property-change
 * notification. The constructor picks one of two modes from its ventana argument. Mode 1 loads the
 * operation's quality configuration through CalidadService, stores it in private fields and then
 * loads the initial data. Mode 2 loads the last validated values instead. In both modes,
 * MessagingCenter messages from the matching view type are routed to handlers that update combos,
 * yes/no buttons and entered values in the list for that mode.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadTiempoViewModel : BaseModel
    {
        private int idOperario = -1;
        private ObservableCollection<numSerieUtillaje> listaUtillajesDB = new ObservableCollection<numSerieUtillaje>();
        private List<ListaNumSerieUtillajeParaAsociar> listaUtillajes = new List<ListaNumSerieUtillajeParaAsociar>();
        private readonly CalidadService _calidadService;
        private DatosMaquina maquinaActual;
        private Dictionary<int, List<ValorCalidad>> dictValoresFuncion = new Dictionary<int, List<ValorCalidad>>();
        private ObservableCollection<ValorCalidad> cotasCalidadTodas;
        /// <summary>
        /// Set once, from the constructor's frecuencia argument.
        /// </summary>
        private int frecuenciaSeleccionada;
        /// <summary>
        /// Read from the application properties in cargarconfiguracionInicial. It is false when
        /// that key is absent.
        /// </summary>
        private Boolean Permitir_valorCalidadFueraLimites;
        /// <summary>
        /// These six settings are filled from the operation's quality configuration in
        /// cargarconfiguracionInicial. If no configuration comes back, they keep their default
        /// values of 0 or false.
        /// </summary>
        private int numPrimerasPiezasOk;
        private int idPiezaNoOkNoCriticas;
        private int idPiezaNoOkCriticas;
        private int idObservaciones;
        private Boolean resetearFrecuencias;
        private Boolean inputarSoloDecimales;


        private Boolean datosInicialesCargados;
        private ValorCalidad valorCalidadSeleccionadoModal;
        private ObservableCollection<ValorCalidad> listaValores;
        private ObservableCollection<ValorHistoricoCalidad> listaHistoricoValores;
        private ObservableCollection<ultimasValidadasInfoGrid> _listaUltimasValidadas;
        private ObservableCollection<ValorCalidad> _listaTab1;
        private ObservableCollection<ValorCalidad> _listaTab4;
        private ObservableCollection<ValorCalidad> _listaVistaUltimasValidadas;
        private bool _contenedorDatosVisible;
        private bool _botones_Visibles;
        private bool _utillajeVisible_Tab1;
        private bool _nSerieUtillajeVisible_Tab1;
        private bool _utillajeVisible_Tab2;
        private bool _nSerieUtillajeVisible_Tab2;
        private bool _utillajeVisible_Tab3;
        private bool _nSerieUtillajeVisible_Tab3;
        private bool _utillajeVisible_Tab4;
        private bool _nSerieUtillajeVisible_Tab4;
        private bool _cantPiezasRevisarVisible;
        private bool _importanciaCaracteristicaVisible;
        private bool _isBusy;
        private bool _abrirPopUpFoto;
        private bool _openUltimasValidadas;
        
        private ImageSource _imagenPopUp;
        private bool _botonesEnable;
        /// <summary>
        /// Replacing the whole array raises SelectedTabs. Writing a single element of the array
        /// raises no notification, so views bound to it are not told of that change.
        /// </summary>
        private bool[] _selectedTabs;
        private bool _todasCotasSeleccionado;
        private bool _permitirValidarTodasCalidad;

        /// <summary>
        /// Each read of a command property builds a new Command, so two reads give two distinct
        /// instances. The typed commands pass the binding's CommandParameter, a ValorCalidad or a
        /// string, straight to their handler.
        /// </summary>
        public ICommand CImage_Handler => new Command<ValorCalidad>((x) => handle_image_click(x));
        public ICommand CImage_Close => new Command(() => cerrarFotoOperacion());
        public ICommand CImage_Reemplazar => new Command(() => Btn_Reemplazar_Foto());
        public ICommand CImage_Eliminar => new Command(() => Btn_Eliminar_Foto());
        public ICommand CValidar => new Command<string>((x) => validarTab(x));
        public ICommand CValidarTodas => new Command<string>((x) => validarTodas(x));
        public ICommand CValidarAnteriores => new Command<string>((x) => validarAnteriores(x));
        public ICommand CGuardar => new Command(() => guardarValores());
        public ICommand CUltimasValidadas => new Command(() => verUltimasValidadas());
        public ICommand CCancelarUltimasValidadas => new Command(() => cancelarUltimasValidadas());
        public ICommand CCargarTodasCotasCalidad => new Command(() => CargarTodasCotasCalidad());

        /// <summary>
        /// Every property setter from here on stores the value and raises PropertyChanged with its
        /// own name. It does this even when the value is unchanged, so bound views refresh on each
        /// assignment.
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
        public ObservableCollection<ValorCalidad> ListaTab1
        {
            get { return _listaTab1; }
            set
            {
                _listaTab1 = value;
                OnPropertyChanged("ListaTab1");
            }
        }
        public ObservableCollection<ValorCalidad> ListaTab4
        {
            get { return _listaTab4; }
            set
            {
                _listaTab4 = value;
                OnPropertyChanged("ListaTab4");
            }
        }
        public ObservableCollection<ValorCalidad> ListaVistaUltimasValidadas
        {
            get { return _listaVistaUltimasValidadas; }
            set
            {
                _listaVistaUltimasValidadas = value;
                OnPropertyChanged("ListaVistaUltimasValidadas");
            }
        }

        public bool ContenedorDatosVisible
        {
            get { return _contenedorDatosVisible; }
            set
            {
                _contenedorDatosVisible = value;
                OnPropertyChanged("ContenedorDatosVisible");
            }
        }
        public bool Botones_Visibles
        {
            get { return _botones_Visibles; }
            set
            {
                _botones_Visibles = value;
                OnPropertyChanged("Botones_Visibles");
            }
        }
        public bool UtillajeVisible_Tab1
        {
            get { return _utillajeVisible_Tab1; }
            set
            {
                _utillajeVisible_Tab1 = value;
                OnPropertyChanged("UtillajeVisible_Tab1");
            }
        }
        public bool NSerieUtillajeVisible_Tab1
        {
            get { return _nSerieUtillajeVisible_Tab1; }
            set
            {
                _nSerieUtillajeVisible_Tab1 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab1");
            }
        }
        public bool UtillajeVisible_Tab2
        {
            get { return _utillajeVisible_Tab2; }
            set
            {
                _utillajeVisible_Tab2 = value;
                OnPropertyChanged("UtillajeVisible_Tab2");
            }
        }
        public bool NSerieUtillajeVisible_Tab2
        {
            get { return _nSerieUtillajeVisible_Tab2; }
            set
            {
                _nSerieUtillajeVisible_Tab2 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab2");
            }
        }
        public bool UtillajeVisible_Tab3
        {
            get { return _utillajeVisible_Tab3; }
            set
            {
                _utillajeVisible_Tab3 = value;
                OnPropertyChanged("UtillajeVisible_Tab3");
            }
        }
        public bool NSerieUtillajeVisible_Tab3
        {
            get { return _nSerieUtillajeVisible_Tab3; }
            set
            {
                _nSerieUtillajeVisible_Tab3 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab3");
            }
        }
        public bool UtillajeVisible_Tab4
        {
            get { return _utillajeVisible_Tab4; }
            set
            {
                _utillajeVisible_Tab4 = value;
                OnPropertyChanged("UtillajeVisible_Tab4");
            }
        }
        public bool NSerieUtillajeVisible_Tab4
        {
            get { return _nSerieUtillajeVisible_Tab4; }
            set
            {
                _nSerieUtillajeVisible_Tab4 = value;
                OnPropertyChanged("NSerieUtillajeVisible_Tab4");
            }
        }
        public bool CantPiezasRevisarVisible
        {
            get { return _cantPiezasRevisarVisible; }
            set
            {
                _cantPiezasRevisarVisible = value;
                OnPropertyChanged("CantPiezasRevisarVisible");
            }
        }
        public bool ImportanciaCaracteristicaVisible
        {
            get { return _importanciaCaracteristicaVisible; }
            set
            {
                _importanciaCaracteristicaVisible = value;
                OnPropertyChanged("ImportanciaCaracteristicaVisible");
            }
        }
        /// <summary>
        /// In mode 1 this is cleared in the no-configuration branch of cargarconfiguracionInicial,
        /// whatever the user answers.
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
        public bool AbrirPopUpFoto
        {
            get { return _abrirPopUpFoto; }
            set
            {
                _abrirPopUpFoto = value;
                OnPropertyChanged("AbrirPopUpFoto");
            }
        }
        public bool OpenUltimasValidadas
        {
            get { return _openUltimasValidadas; }
            set
            {
                _openUltimasValidadas = value;
                OnPropertyChanged("OpenUltimasValidadas");
            }
        }
        
        public ImageSource ImagenPopUp
        {
            get { return _imagenPopUp; }
            set
            {
                _imagenPopUp = value;
                OnPropertyChanged("ImagenPopUp");
            }
        }
        public Boolean BotonesEnable
        {
            get { return _botonesEnable; }
            set
            {
                _botonesEnable = value;
                OnPropertyChanged("BotonesEnable");
            }
        }

        public bool[] SelectedTabs
        {
            get { return _selectedTabs; }
            set
            {
                _selectedTabs = value;
                OnPropertyChanged("SelectedTabs");
            }
        }
        public bool TodasCotasSeleccionado
        {
            get { return _todasCotasSeleccionado; }
            set
            {
                _todasCotasSeleccionado = value;
                OnPropertyChanged("TodasCotasSeleccionado");
            }
        }
        public bool PermitirValidarTodasCalidad
        {
            get { return _permitirValidarTodasCalidad; }
            set
            {
                _permitirValidarTodasCalidad = value;
                OnPropertyChanged("PermitirValidarTodasCalidad");
            }
        }

        
        /// <summary>
        /// ventana selects the mode: 1 for the main entry screen, 2 for the last-validated view.
        /// Any other value skips both branches and only sets Botones_Visibles. The two flags only
        /// affect button visibility and default to false.
        /// </summary>
        public CalidadTiempoViewModel(DatosMaquina maq, int ventana, int frecuencia, Boolean desdeTerminarOeracion = false, Boolean desdeTerminarPreparacion = false)
        {
            _calidadService = new CalidadService();

            maquinaActual = maq;
            frecuenciaSeleccionada = frecuencia;
            // Convert.ToBoolean accepts a stored bool or a string such as "True". The result
            // controls whether validating all quality values at once is offered.
            PermitirValidarTodasCalidad = Convert.ToBoolean(Application.Current.Properties["permitirValidarTodasCalidad"]);
            
            if (ventana == 1) //Resto maquinas
            {
                // The last-validated list starts empty and closed in mode 1. It is opened later
                // through the CUltimasValidadas command.
                ListaUltimasValidadas = new ObservableCollection<ultimasValidadasInfoGrid>();
                OpenUltimasValidadas = false;
                // The returned Task is not awaited. The constructor therefore goes on to register
                // the message handlers while the configuration request is still pending.
                cargarconfiguracionInicial();
                

                // Unsubscribe before Subscribe removes any earlier registration of this instance
                // for the same message and sender type, so each handler fires once per message.
                // The CalidadTiempo type argument means only messages sent by a CalidadTiempo are
                // delivered here.
                MessagingCenter.Unsubscribe<CalidadTiempo, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo");
                MessagingCenter.Subscribe<CalidadTiempo, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo", (sender, arg) =>
                {
                    modeloEnvioDatosCombosUtillaje values = arg;
                    actualizarCombos(values);
                });

                MessagingCenter.Unsubscribe<CalidadTiempo, modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo");
                MessagingCenter.Subscribe<CalidadTiempo, modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo", (sender, arg) =>
                {
                    modeloEnvioDatosBotonesSiNo values = arg;
                    // idBoton 0 calls actualizarSi and idBoton 1 calls actualizarNo. Any other id
                    // is ignored.
                    switch (values.idBoton)
                    {
                        case 0:
                            actualizarSi(values);
                            break;
                        case 1:
                            actualizarNo(values);
                            break;
                    }
                });

                MessagingCenter.Unsubscribe<CalidadTiempo, modeloEnvioDatosValores>(this, "checkValueComplete");
                MessagingCenter.Subscribe<CalidadTiempo, modeloEnvioDatosValores>(this, "checkValueComplete", (sender, arg) =>
                {
                    modeloEnvioDatosValores values = arg;
                    // idLista chooses which bound list the completed value is checked against: 1
                    // means ListaTab1 and 4 means ListaTab4. Other ids, for example 2 or 3, fall
                    // through and do nothing.
                    switch (values.idLista)
                    {
                        case 1:
                            valueCompletedCheck(values, this.ListaTab1);
                            break;
                        case 4:
                            valueCompletedCheck(values, this.ListaTab4);
                            break;
                    }
                });

                // Uses the same idLista routing as checkValueComplete, but for focus-out events,
                // which valueFocusOutCheck handles.
                MessagingCenter.Unsubscribe<CalidadTiempo, modeloEnvioDatosValores>(this, "checkFocusOut");
                MessagingCenter.Subscribe<CalidadTiempo, modeloEnvioDatosValores>(this, "checkFocusOut", (sender, arg) =>
                {
                    modeloEnvioDatosValores values = arg;
                    switch (values.idLista)
                    {
                        case 1:
                            valueFocusOutCheck(values, this.ListaTab1);
                            break;
                        case 4:
                            valueFocusOutCheck(values, this.ListaTab4);
                            break;
                    }
                });
            }
            else if (ventana == 2) //Ultimas validadas
            {
                // Mode 2 does not load the operation configuration. It fills its data through
                // cargarDatosInicialesUltimasValidadas. The subscriptions below mirror mode 1 but
                // only accept Calidad_UltimasValidadas as the sender type.
                cargarDatosInicialesUltimasValidadas();

                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo", (sender, arg) =>
                {
                    modeloEnvioDatosCombosUtillaje values = arg;
                    actualizarCombos(values);
                });

                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas, modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas, modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo", (sender, arg) =>
                {
                    modeloEnvioDatosBotonesSiNo values = arg;
                    switch (values.idBoton)
                    {
                        case 0:
                            actualizarSi(values);
                            break;
                        case 1:
                            actualizarNo(values);
                            break;
                    }
                });

                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas, modeloEnvioDatosValores>(this, "checkValueComplete");
                // idLista is not inspected here. Every value message is checked against
                // ListaVistaUltimasValidadas.
                MessagingCenter.Subscribe<Calidad_UltimasValidadas, modeloEnvioDatosValores>(this, "checkValueComplete", (sender, arg) =>
                {
                    modeloEnvioDatosValores values = arg;
                    valueCompletedCheck(values, this.ListaVistaUltimasValidadas);
                });

                // As in mode 1, focus-out events go to valueFocusOutCheck, here always against
                // ListaVistaUltimasValidadas.
                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas, modeloEnvioDatosValores>(this, "checkFocusOut");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas, modeloEnvioDatosValores>(this, "checkFocusOut", (sender, arg) =>
                {
                    modeloEnvioDatosValores values = arg;
                    valueFocusOutCheck(values, this.ListaVistaUltimasValidadas);
                });

                // Only mode 2 listens for guardarDatos. The message carries no payload, and the
                // handler saves through guardarValoresUltimasValidadas.
                MessagingCenter.Unsubscribe<Calidad_UltimasValidadas>(this, "guardarDatos");
                MessagingCenter.Subscribe<Calidad_UltimasValidadas>(this, "guardarDatos", (sender) =>
                {
                    guardarValoresUltimasValidadas();
                });
            }

            // Buttons show only when both desdeTerminarOeracion and desdeTerminarPreparacion are
            // false. For example, desdeTerminarPreparacion = true gives false, and both false
            // gives true.
            Botones_Visibles = (!desdeTerminarPreparacion) && (!desdeTerminarOeracion);

        }







        /// <summary>
        /// Requests the quality configuration for maquinaActual.idOperacion and copies it into the
        /// settings fields. If a configuration exists, it continues with cargarDatosIniciales. If
        /// not, it hides the data container and lets the user leave the page.
        /// </summary>
        private async Task cargarconfiguracionInicial()
        {
            configuracionCalidadOperacion configuracion = await _calidadService.CargarConfiguracionCalidadOperacion(maquinaActual.idOperacion);
            
            if (configuracion != null)
            {
                // Each setting is copied into its field before cargarDatosIniciales is called, so
                // the configuration is already in place when the initial data loads.
                if (configuracion.primerasPiezasNum != null) { numPrimerasPiezasOk = configuracion.primerasPiezasNum; }
                if (configuracion.IdControlarCotasNoCriticas != null) { idPiezaNoOkNoCriticas = configuracion.IdControlarCotasNoCriticas; }
                if (configuracion.IdControlarCotasCriticas != null) { idPiezaNoOkCriticas = configuracion.IdControlarCotasCriticas; }
                if (configuracion.IdObservacionPiezas != null) { idObservaciones = configuracion.IdObservacionPiezas; }
                if (configuracion.resetearFrecuencia != null) { resetearFrecuencias = configuracion.resetearFrecuencia; }
                if (configuracion.inputarSoloDecimales != null) { inputarSoloDecimales = configuracion.inputarSoloDecimales; }

                // The cast requires the stored value to be a Boolean, otherwise it throws
                // InvalidCastException. A missing key gives false.
                if (Application.Current.Properties.ContainsKey("Permitir_valorCalidadFueraLimites")) { Permitir_valorCalidadFueraLimites = (Boolean)Application.Current.Properties["Permitir_valorCalidadFueraLimites"]; }
                else { Permitir_valorCalidadFueraLimites = false; }

                // Runs only when a configuration was found. With no configuration, no initial data
                // is loaded.
                cargarDatosIniciales();
            }
            else
            {
                // The data container is hidden before the alert appears, so no entry fields show
                // behind it.
                ContenedorDatosVisible = false;
                // DisplayAlert returns false when the LangFile.Cancelar button is pressed. In that
                // case volverAtras runs and the modal page is popped; the PopModalAsync Task is
                // not awaited.
                if (!await App.Current.MainPage.DisplayAlert("", LangFile.nohayoperacionasignada, "", LangFile.Cancelar))
                {
                    volverAtras();
                    App.Current.MainPage.Navigation.PopModalAsync();
                }
                // IsBusy is cleared in this branch whatever the answer, including after the modal
                // page has been popped.
                IsBusy = false;
            }
        }

    }
}
