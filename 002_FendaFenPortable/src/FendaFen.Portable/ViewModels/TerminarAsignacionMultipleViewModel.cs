/*
 * View model for the screen where an operator records produced, scrapped and set-aside piece
 * quantities, and sets a stop or finish state, for each active and pending operation of one
 * machine, and then saves them. The constructor picks one of two modes. The edit mode loads the
 * rows and their counter history from the services. The summary mode takes the rows it is given
 * and computes the preview counters. Aceptar checks the rows and then either opens a summary copy
 * of this screen or calls Guardar. Guardar can stop and resume several times: first for the
 * time-quality prompt, then for the finish-or-stop popup, then after optionally starting another
 * operation, before it sends the updates and navigates away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FendaFen.Portable.Models.DistribucionTiempos;
using System.Collections.ObjectModel;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.Models.AsignarOF_nSerieModel;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.ViewModels.Calidad;

namespace FendaFen.Portable.ViewModels
{
    /// <summary>
    /// One instance serves one machine for one visit to the screen. The row objects in the lists
    /// are changed in place by the popups and by the save, so the collections and
    /// operacionSeleccionada are the state that the commands share.
    /// </summary>
    public class TerminarAsignacionMultipleViewModel :BaseModel, MaquinaModel
    {
        /// <summary>
        /// The machine being edited. The constructor overwrites its distribuirTiempo flags from the
        /// matching fichaje, and promptComenzarOtraOp and Guardar write piece counts and
        /// previous-operation flags into it before navigating.
        /// </summary>
        DatosMaquina maquinaActual;
        /// <summary>
        /// Constructor flag that says the screen was opened to finish or stop operations. It is
        /// separate from the bindable TerminarOperacion property, which only holds the operator's
        /// answer in the finish-or-stop popup and is copied into the update list.
        /// </summary>
        private bool terminarOperacion;
        private bool terminarPieza;
        /// <summary>
        /// When true, rows still marked as on the machine are not locked and are still sent on
        /// save. When false, Aceptar refuses to continue while any active row has no stop or finish
        /// state.
        /// </summary>
        private bool permitirContinuar;
        private bool cerrarTurnoDirectamente;
        private bool cerrarTurno;
        public readonly NavegacionMaquina navegacion;
        /// <summary>
        /// Read once from the application property of the same name. When true, Aceptar opens a
        /// summary copy of this screen instead of saving, and Guardar pops two modal pages at the
        /// end instead of one.
        /// </summary>
        private bool mostrarResumenTerminarOperacion;

        /// <summary>
        /// Guard for the first step of Guardar. While it is false, Guardar only sets it, runs the
        /// time-quality check and returns. Every later call goes on to the real save.
        /// </summary>
        private bool cotasPreguntado;

        #region ATRIBUTOS
        /// <summary>
        /// The row that the state and quantity popups act on. The row commands assign it before
        /// they open a popup, so OperacionParada, OperacionTerminada and OperacionEnCurso always
        /// change whichever row opened the last popup.
        /// </summary>
        private AsignacionMultiple operacionSeleccionada = new AsignacionMultiple();

        /// <summary>
        /// Set while loading or saving. Aceptar and the cancel popup also reset it; Guardar leaves
        /// it true when it stops to show a popup.
        /// </summary>
        private bool _isBusy = false;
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
        /// Shown only when the avisoContadorDiferente property is on and the machine has an
        /// automatic counter. The same pair of conditions controls each row's
        /// avisarContadorDiferente and the mismatch warning in Aceptar.
        /// </summary>
        private bool _leyendaVisible;
        public bool LeyendaVisible
        {
            get { return _leyendaVisible; }
            set
            {
                _leyendaVisible = value;
                OnPropertyChanged("LeyendaVisible");
            }
        }

        /// <summary>
        /// Chosen in the constructor. Later rules override earlier ones, so a pending-only screen
        /// always shows the Pendientes title, even in summary mode.
        /// </summary>
        private string _labelTitulo;
        public string LabelTitulo
        {
            get { return _labelTitulo; }
            set
            {
                _labelTitulo = value;
                OnPropertyChanged("LabelTitulo");
            }
        }

        private bool _esResumen;
        public bool EsResumen
        {
            get { return _esResumen; }
            set
            {
                _esResumen = value;
                OnPropertyChanged("EsResumen");
            }
        }

        private string _cabeceraCantidades;
        public string CabeceraCantidades
        {
            get { return _cabeceraCantidades; }
            set
            {
                _cabeceraCantidades = value;
                OnPropertyChanged("CabeceraCantidades");
            }
        }

        private bool _operacionesActivas;
        public bool OperacionesActivas
        {
            get { return _operacionesActivas; }
            set
            {
                _operacionesActivas = value;
                OnPropertyChanged("OperacionesActivas");
            }
        }

        private bool _operacionesPendientes;
        public bool OperacionesPendientes
        {
            get { return _operacionesPendientes; }
            set
            {
                _operacionesPendientes = value;
                OnPropertyChanged("OperacionesPendientes");
            }
        }

        /// <summary>
        /// Pixel heights for the active and pending lists. Only CalculateCollectionViewHeight
        /// writes them, from the row counts, so they must be recalculated after either collection
        /// is replaced.
        /// </summary>
        private double _collectionViewHeight;
        public double CollectionViewHeight
        {
            get { return _collectionViewHeight; }
            set
            {
                _collectionViewHeight = value;
                OnPropertyChanged("CollectionViewHeight");
            }
        }

        private double _collectionViewHeightPendiente;
        public double CollectionViewHeightPendiente
        {
            get { return _collectionViewHeightPendiente; }
            set
            {
                _collectionViewHeightPendiente = value;
                OnPropertyChanged("CollectionViewHeightPendiente");
            }
        }

        private double _cabeceraHeight;
        public double CabeceraHeight
        {
            get { return _cabeceraHeight; }
            set
            {
                _cabeceraHeight = value;
                OnPropertyChanged("CabeceraHeight");
            }
        }

        private bool _popUpAbierto;
        public bool PopUpAbierto
        {
            get { return _popUpAbierto; }
            set
            {
                _popUpAbierto = value;
                OnPropertyChanged("PopUpAbierto");
            }
        }

        /// <summary>
        /// Copied from appLimitarTerminadasSuperiorAPlanificadas. When it is false, cargarDatos
        /// gives every row a remaining-pieces limit of 999999999.
        /// </summary>
        private bool _limitarCantidades;
        public bool LimitarCantidades
        {
            get { return _limitarCantidades; }
            set
            {
                _limitarCantidades = value;
                OnPropertyChanged("LimitarCantidades");
            }
        }

        private ObservableCollection<AsignacionMultiple> _infAsignacionMultiple;
        public ObservableCollection<AsignacionMultiple> InfAsignacionMultiple
        {
            get { return _infAsignacionMultiple; }
            set
            {
                _infAsignacionMultiple = value;
                OnPropertyChanged("InfAsignacionMultiple");
            }
        }

        private ObservableCollection<AsignacionMultiple> _infAsignacionMultiplePendiente;
        public ObservableCollection<AsignacionMultiple> InfAsignacionMultiplePendiente
        {
            get { return _infAsignacionMultiplePendiente; }
            set
            {
                _infAsignacionMultiplePendiente = value;
                OnPropertyChanged("InfAsignacionMultiplePendiente");
            }
        }

        /// <summary>
        /// The summary-mode inputs: the row lists passed to the constructor. cargarResumen filters
        /// them into InfAsignacionMultiple and InfAsignacionMultiplePendiente, which are what the
        /// view lists show.
        /// </summary>
        private ObservableCollection<AsignacionMultiple> _infAsignacionMultipleResumen;
        public ObservableCollection<AsignacionMultiple> InfAsignacionMultipleResumen
        {
            get { return _infAsignacionMultipleResumen; }
            set
            {
                _infAsignacionMultipleResumen = value;
                OnPropertyChanged("InfAsignacionMultipleResumen");
            }
        }

        private ObservableCollection<AsignacionMultiple> _infAsignacionMultiplePendienteResumen;
        public ObservableCollection<AsignacionMultiple> InfAsignacionMultiplePendienteResumen
        {
            get { return _infAsignacionMultiplePendienteResumen; }
            set
            {
                _infAsignacionMultiplePendienteResumen = value;
                OnPropertyChanged("InfAsignacionMultiplePendienteResumen");
            }
        }

        /// <summary>
        /// Shown by Guardar to ask whether a piece-finishing save should finish or only stop the
        /// operation. Its three buttons map to CancelarQueHacerConOperacion,
        /// TerminarQueHacerConOperacion and PararQueHacerConOperacion.
        /// </summary>
        private bool _popUpQueHacerConOperacion_Visible;
        public bool PopUpQueHacerConOperacion_Visible
        {
            get { return _popUpQueHacerConOperacion_Visible; }
            set
            {
                _popUpQueHacerConOperacion_Visible = value;
                OnPropertyChanged("PopUpQueHacerConOperacion_Visible");
            }
        }

        private bool _popUpNSeriesPendientes_Visible;
        public bool PopUpNSeriesPendientes_Visible
        {
            get { return _popUpNSeriesPendientes_Visible; }
            set
            {
                _popUpNSeriesPendientes_Visible = value;
                OnPropertyChanged("PopUpNSeriesPendientes_Visible");
            }
        }

        /// <summary>
        /// The time-quality popup opened by ComprobarCotasCalidadTiempo. The two ValidarConAnterior
        /// flags switch between the validate-with-previous button and the message shown when the
        /// previous values are not all validated.
        /// </summary>
        private bool _popUpAnnadirCalidad_Visible;
        public bool PopUpAnnadirCalidad_Visible
        {
            get { return _popUpAnnadirCalidad_Visible; }
            set
            {
                _popUpAnnadirCalidad_Visible = value;
                OnPropertyChanged("PopUpAnnadirCalidad_Visible");
            }
        }

        private bool _validarConAnteriorCalidad_Visible;
        public bool ValidarConAnteriorCalidad_Visible
        {
            get { return _validarConAnteriorCalidad_Visible; }
            set
            {
                _validarConAnteriorCalidad_Visible = value;
                OnPropertyChanged("ValidarConAnteriorCalidad_Visible");
            }
        }

        private bool _validarConAnteriorMensajeCalidad_Visible;
        public bool ValidarConAnteriorMensajeCalidad_Visible
        {
            get { return _validarConAnteriorMensajeCalidad_Visible; }
            set
            {
                _validarConAnteriorMensajeCalidad_Visible = value;
                OnPropertyChanged("ValidarConAnteriorMensajeCalidad_Visible");
            }
        }

        /// <summary>
        /// The operator's finish answer from the finish-or-stop popup. Guardar copies it into the
        /// update list, and promptComenzarOtraOp copies it into the data for the next screen.
        /// </summary>
        private bool _terminarOperacion;
        public bool TerminarOperacion
        {
            get { return _terminarOperacion; }
            set
            {
                _terminarOperacion = value;
                OnPropertyChanged("TerminarOperacion");
            }
        }

        /// <summary>
        /// Set once the finish-or-stop popup has been answered, so that the next Guardar call skips
        /// the question. CancelarQueHacerConOperacion clears it so the question is asked again.
        /// </summary>
        private bool _terminarOperacionPreguntado;
        public bool TerminarOperacionPreguntado
        {
            get { return _terminarOperacionPreguntado; }
            set
            {
                _terminarOperacionPreguntado = value;
                OnPropertyChanged("TerminarOperacionPreguntado");
            }
        }
        #endregion

        #region SERVICES
        /// <summary>
        /// Each view model creates its own service instances, and all loading and saving in this
        /// class goes through these three objects.
        /// </summary>
        private PaletizadoService _paletizadoService = new PaletizadoService();
        private OperacionesService _operacionesService = new OperacionesService();
        private CalidadService _calidadService = new CalidadService();
        #endregion

        #region COMANDOS
        /// <summary>
        /// These properties build a new Command on each read. The two row commands first store the
        /// tapped row in operacionSeleccionada and then open the popup, and that order is what lets
        /// the state commands that follow know which row to change.
        /// </summary>
        public ICommand BackCommand => new Command(() => Back());
        public ICommand CGuardar => new Command(() => Guardar());
        public ICommand CAceptar => new Command(() => Aceptar());
        public ICommand CAbrirPopUpEstado => new Command<AsignacionMultiple>((fila) => { operacionSeleccionada = fila; AbrirPopUpEstado(); });
        public ICommand CCerrarPopUpEstado => new Command(() => CerrarPopUpEstado());
        public ICommand CAbrirPopUpCantidades => new Command<AsignacionMultiple>((fila) => { operacionSeleccionada = fila; AbrirPopUpCantidades(); });
        public ICommand COperacionParada => new Command(() => OperacionParada());
        public ICommand COperacionTerminada => new Command(() => OperacionTerminada());
        public ICommand COperacionEnCurso => new Command(() => OperacionEnCurso());
        public ICommand CCancelarQueHacerConOperacion => new Command(() => CancelarQueHacerConOperacion());
        public ICommand CTerminarQueHacerConOperacion => new Command(() => TerminarQueHacerConOperacion());
        public ICommand CPararQueHacerConOperacion => new Command(() => PararQueHacerConOperacion());

        public ICommand CNuevoCalidad => new Command(() => NuevoCalidad());
        public ICommand CValidarConAnteriorCalidad => new Command(() => ValidarConAnteriorCalidad());
        public ICommand CValidarConSiguienteCalidad => new Command(() => ValidarConSiguienteCalidad());
        #endregion

        /// <summary>
        /// infAsignacionMultiple and infAsignacionMultiplePendiente are only read in summary mode.
        /// In edit mode they are stored but never used, because cargarDatos loads fresh rows from
        /// the services.
        /// </summary>
        public TerminarAsignacionMultipleViewModel(DatosMaquina maquina, bool terminarPararOperacion, bool terminarPararPieza, bool operacionesActivas, bool operacionesPendientes, bool permitirContinuar, bool cerrarTurnoDirectamente, bool cerrarTurno, bool esResumen,
                                                   ObservableCollection<AsignacionMultiple> infAsignacionMultiple = null, ObservableCollection<AsignacionMultiple> infAsignacionMultiplePendiente = null)
        {
            this.navegacion = new NavegacionMaquina(maquina, this);
            this.maquinaActual = maquina;
            this.terminarOperacion = terminarPararOperacion;
            this.terminarPieza = terminarPararPieza;
            this.EsResumen = esResumen;
            // Requires a fichaje in GlobalObject.ListaFichajes for this machine. FindIndex returns
            // -1 when there is none, and the index on the next line then throws.
            var fichaje = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == maquina.id);
            maquina.distribuirTiempoOperacion = GlobalObject.ListaFichajes.data[fichaje].distribuirTiempoOperacion;
            maquina.distribuirTiempoPreparacion = GlobalObject.ListaFichajes.data[fichaje].distribuirTiempoPreparacion;

            this.InfAsignacionMultipleResumen = infAsignacionMultiple;
            this.InfAsignacionMultiplePendienteResumen = infAsignacionMultiplePendiente;

            this.LabelTitulo = LangFile.ActualizarCantidades;
            // Title priority. With finish plus piece the title is TerminarPararPieza, finish alone
            // gives TerminarParar, and piece alone gives TerminarPieza. Otherwise it stays
            // ActualizarCantidades, and summary mode and pending-only mode then override it in
            // that order.
            if (terminarOperacion && !terminarPieza)
                this.LabelTitulo = LangFile.TerminarParar;
            else if (terminarOperacion && terminarPieza)
                this.LabelTitulo = LangFile.TerminarPararPieza;
            else if (terminarPieza)
                this.LabelTitulo = LangFile.TerminarPieza;
            if (EsResumen)
                this.LabelTitulo = LangFile.ConfirmacionGuardar;

            if (!operacionesActivas & operacionesPendientes)
                this.LabelTitulo = LangFile.Pendientes;

            this.CabeceraCantidades = LangFile.Total;
            // When only shift quantities are shown, the header reads "Turno" followed by the total
            // in parentheses, matching the parenthesised totals that cargarDatos writes into each
            // row's counters.
            if (!Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
                this.CabeceraCantidades = LangFile.Turno + "      (" + LangFile.Total + ")";
            if (esResumen)
                this.CabeceraCantidades = LangFile.ActualizacionUltima;

            this.OperacionesActivas = operacionesActivas;
            this.OperacionesPendientes = operacionesPendientes;
            this.permitirContinuar = permitirContinuar;
            this.cerrarTurnoDirectamente = cerrarTurnoDirectamente;
            this.cerrarTurno = cerrarTurno;
            this.PopUpAbierto = false;
            // These values are read from Application.Current.Properties once here and copied into
            // fields or bindable properties. Changing the application properties later does not
            // affect an instance that is already open.
            this.LimitarCantidades = Convert.ToBoolean(Application.Current.Properties["appLimitarTerminadasSuperiorAPlanificadas"]);

            LeyendaVisible = Convert.ToBoolean(Application.Current.Properties["avisoContadorDiferente"]) && maquinaActual.tieneContadorAutomatico;

            mostrarResumenTerminarOperacion = Convert.ToBoolean(Application.Current.Properties["mostrarResumenTerminarOperacion"]);

            // Both loaders are async void and are not awaited, so the constructor returns and
            // subscribers runs before loading has finished.
            if (EsResumen)
                cargarResumen();
            else
                cargarDatos();

            subscribers();
        }

        public void onAppearing()
        {
        }

        public void onDisappearing()
        {
        }

        /// <summary>
        /// Loads the rows for edit mode. It fetches the active rows (or palletising rows), then the
        /// pending rows, then one batch of counter history for all their operation ids. It fills
        /// each row's display counters, suggestions and remaining-pieces limit from that history
        /// and sizes the lists. On any exception it only clears IsBusy, recalculates the heights
        /// and logs.
        /// </summary>
        private async void cargarDatos()
        {
            IsBusy = true;
            this.InfAsignacionMultiple = new ObservableCollection<AsignacionMultiple>();
            this.InfAsignacionMultiplePendiente = new ObservableCollection<AsignacionMultiple>();

            try
            {
                // A machine with a palletising system always gets its rows from the palletising
                // service, whatever the OperacionesActivas value is. Without one, the active list
                // stays empty unless OperacionesActivas is true.
                if (maquinaActual.idSistemaDePaletizado > 0)
                {
                    this.InfAsignacionMultiple = await _paletizadoService.GetPaletizadoParaImputarByMaquinaId(this.maquinaActual.id);
                }
                else
                {
                    if (OperacionesActivas)
                        this.InfAsignacionMultiple = await _operacionesService.Get_operaciones_activas(this.maquinaActual.id);
                }

                if (OperacionesPendientes)
                    this.InfAsignacionMultiplePendiente = await _operacionesService.Get_operaciones_pendientes(this.maquinaActual.id);

                // Builds a comma-separated id list for Get_Info_Contador. For example, active ids
                // 5 and 7 with pending id 9 give "5,7,9". With no active rows this gives just "9",
                // so the join never starts with a stray comma.
                var listaIdOperacionesActivas = string.Join(",", InfAsignacionMultiple.Select(f => f.idOperacion));
                var listaIdOperacionesPendientes = string.Join(",", InfAsignacionMultiplePendiente.Select(f => f.idOperacion));
                string listaIds;
                if (OperacionesActivas && OperacionesPendientes)
                {
                    if (InfAsignacionMultiple.Count() > 0 && InfAsignacionMultiplePendiente.Count() > 0)
                        listaIds = listaIdOperacionesActivas + "," + listaIdOperacionesPendientes;
                    else if (InfAsignacionMultiple.Count() > 0)
                        listaIds = listaIdOperacionesActivas;
                    else
                        listaIds = listaIdOperacionesPendientes;
                } else
                {
                    if (OperacionesActivas)
                        listaIds = listaIdOperacionesActivas;
                    else
                        listaIds = listaIdOperacionesPendientes;
                }


                var listaHistoricoContadores = await _operacionesService.Get_Info_Contador("" + maquinaActual.id, listaIds);

                // Settings are copied onto every row because the row templates bind to the row's
                // own flags. A row is locked (bloquearCantidades) only when it is on the machine,
                // continuing is not allowed, and the screen is finishing operations.
                foreach (var asigM in InfAsignacionMultiple)
                {
                    asigM.parte_visible = !Convert.ToBoolean(Application.Current.Properties["Ocultar_Parte"]);
                    asigM.terminarOperacionVisible = terminarOperacion;
                    asigM.popUpEstadoAbierto = false;
                    asigM.popUpCantidadesAbierto = false;
                    asigM.soloImputarCantidades = !terminarOperacion && !terminarPieza;
                    asigM.bloquearCantidades = asigM.enMaquina && !permitirContinuar && terminarOperacion;
                    asigM.imputarCantidadesTotales = false;
                    if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                        asigM.imputarCantidadesTotales = true;
                    asigM.avisarContadorDiferente = Convert.ToBoolean(Application.Current.Properties["avisoContadorDiferente"]) && maquinaActual.tieneContadorAutomatico;
                    asigM.verContadorTurno = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);

                    // Rows with no history entry take the else branch below. That branch shows
                    // zero counters over cantidadTotal and allows the full cantidadTotal as
                    // remaining pieces.
                    var datoHistoricoContador = listaHistoricoContadores.FirstOrDefault(f => f.idOperacion == asigM.idOperacion);
                    if (datoHistoricoContador != null)
                    {
                        // No saco el dato "en turno" sino el total de la operacion 
                        if (!Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
                        {
                            // In shift mode the operation totals are wrapped in parentheses for
                            // display, and the shift values are stored separately in the *Turno
                            // fields. cargarResumen later adds the new quantities to those *Turno
                            // fields.
                            asigM.contadorManual = "(" + datoHistoricoContador.contadorTotalOperacionManual + "/" + asigM.cantidadTotal + ")";
                            asigM.contadorAutomatico = "(" + datoHistoricoContador.contadorTotalOperacionAutomatico + "/" + asigM.cantidadTotal + ")";
                            asigM.contadorAchatarradas = "(" + datoHistoricoContador.contadorTotalOperacionManualAchatarradas + ")";
                            asigM.contadorApartadas = "(" + datoHistoricoContador.contadorTotalOperacionManualApartadas + ")";
                            asigM.contadorManualTurno = datoHistoricoContador.contadorManual;
                            asigM.contadorAutomaticoTurno = datoHistoricoContador.contadorAutomatico;
                            asigM.contadorAchatarradasTurno = datoHistoricoContador.contadorManualAchatarradas;
                            asigM.contadorApartadasTurno = datoHistoricoContador.contadorManualApartadas;
                        }
                        else
                        {
                            asigM.contadorManual = datoHistoricoContador.contadorTotalOperacionManual + "/" + asigM.cantidadTotal;
                            asigM.contadorAutomatico = datoHistoricoContador.contadorTotalOperacionAutomatico + "/" + asigM.cantidadTotal;
                            asigM.contadorAchatarradas = datoHistoricoContador.contadorTotalOperacionManualAchatarradas + "";
                            asigM.contadorApartadas = datoHistoricoContador.contadorTotalOperacionManualApartadas + "";
                        }
                        // The *Total fields hold the operation's accumulated counts. With
                        // imputarCantidadesTotales on, the operator types a running total, and
                        // Guardar subtracts contadorManualTotal to get the new pieces.
                        asigM.contadorManualTotal = datoHistoricoContador.contadorTotalOperacionManual;
                        asigM.contadorAchatarradasTotal = datoHistoricoContador.contadorTotalOperacionManualAchatarradas;
                        asigM.contadorApartadasTotal = datoHistoricoContador.contadorTotalOperacionManualApartadas;
                        if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                            asigM.piezasConfirmadas = datoHistoricoContador.contadorTotalOperacionManual;
                        // sugerirPiezasTerminadas pre-fills the confirmed pieces and overrides the
                        // value set just above. The shift suggestion is used in shift mode and the
                        // total suggestion when totals are imputed.
                        if (Convert.ToBoolean(Application.Current.Properties["sugerirPiezasTerminadas"]))
                        {
                            if (!Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                                asigM.piezasConfirmadas = datoHistoricoContador.piezasSugeridas;
                            else
                                asigM.piezasConfirmadas = datoHistoricoContador.piezasSugeridasTotal;
                        }
                        if (!Convert.ToBoolean(Application.Current.Properties["avisoContadorDiferente"]))
                            asigM.piezasSugeridas = datoHistoricoContador.piezasSugeridas;
                        else
                            asigM.piezasSugeridas = datoHistoricoContador.piezasSugeridasTotal;

                        // Example: cantidadTotal 100, shift manual counter 30, operation total 40.
                        // Since 100 is greater than 30, the remaining pieces are 100 minus 40,
                        // which is 60. The test uses the shift counter while the subtraction uses
                        // the operation total.
                        if (Convert.ToInt32(asigM.cantidadTotal) > datoHistoricoContador.contadorManual)
                            asigM.piezasRestantes = Convert.ToInt32(asigM.cantidadTotal) - datoHistoricoContador.contadorTotalOperacionManual;
                        else
                            asigM.piezasRestantes = 0;
                    }
                    else
                    {
                        asigM.contadorManual = "0/" + asigM.cantidadTotal;
                        asigM.contadorAutomatico = "0/" + asigM.cantidadTotal;
                        asigM.contadorAchatarradas = "0";
                        asigM.contadorApartadas = "0";
                        // Shift mode wraps the zero counters in parentheses, which matches the
                        // format of rows that do have history.
                        if (asigM.verContadorTurno)
                        {
                            asigM.contadorManual = "(" + asigM.contadorManual + ")";
                            asigM.contadorAutomatico = "(" + asigM.contadorAutomatico + ")";
                            asigM.contadorAchatarradas = "(" + asigM.contadorAchatarradas + ")";
                            asigM.contadorApartadas = "(" + asigM.contadorApartadas + ")";
                        }
                        asigM.contadorManualTotal = 0;
                        asigM.contadorAchatarradasTotal = 0;
                        asigM.contadorApartadasTotal = 0;
                        asigM.contadorManualTurno = 0;
                        asigM.contadorAutomaticoTurno = 0;
                        asigM.contadorAchatarradasTurno = 0;
                        asigM.contadorApartadasTurno = 0;
                        asigM.piezasRestantes = Convert.ToInt32(asigM.cantidadTotal);
                        asigM.piezasSugeridas = 0;
                    }

                    // These two overrides run after the history branch. Totals mode resets the
                    // remaining limit to the full cantidadTotal, and with the limit switched off
                    // 999999999 replaces any value computed above.
                    if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                        asigM.piezasRestantes = Convert.ToInt32(asigM.cantidadTotal);

                    if (!LimitarCantidades)
                        asigM.piezasRestantes = 999999999;
                }

                // The same preparation as for the active rows, applied to the pending rows with
                // the same history list.
                foreach (var asigM in InfAsignacionMultiplePendiente)
                {
                    asigM.parte_visible = !Convert.ToBoolean(Application.Current.Properties["Ocultar_Parte"]);
                    asigM.terminarOperacionVisible = terminarOperacion;
                    asigM.popUpEstadoAbierto = false;
                    asigM.popUpCantidadesAbierto = false;
                    asigM.soloImputarCantidades = !terminarOperacion && !terminarPieza;
                    asigM.bloquearCantidades = asigM.enMaquina && !permitirContinuar && terminarOperacion;
                    asigM.imputarCantidadesTotales = false;
                    if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                        asigM.imputarCantidadesTotales = true;
                    asigM.avisarContadorDiferente = Convert.ToBoolean(Application.Current.Properties["avisoContadorDiferente"]) && maquinaActual.tieneContadorAutomatico;
                    asigM.verContadorTurno = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);

                    var datoHistoricoContador = listaHistoricoContadores.FirstOrDefault(f => f.idOperacion == asigM.idOperacion);
                    if (datoHistoricoContador != null)
                    {
                        // No saco el dato "en turno" sino el total de la operacion 
                        if (!Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
                        {
                            asigM.contadorManual = "(" + datoHistoricoContador.contadorTotalOperacionManual + "/" + asigM.cantidadTotal + ")";
                            asigM.contadorAutomatico = "(" + datoHistoricoContador.contadorTotalOperacionAutomatico + "/" + asigM.cantidadTotal + ")";
                            asigM.contadorAchatarradas = "(" + datoHistoricoContador.contadorTotalOperacionManualAchatarradas + ")";
                            asigM.contadorApartadas = "(" + datoHistoricoContador.contadorTotalOperacionManualApartadas + ")";
                            asigM.contadorManualTurno = datoHistoricoContador.contadorManual;
                            asigM.contadorAutomaticoTurno = datoHistoricoContador.contadorAutomatico;
                            asigM.contadorAchatarradasTurno = datoHistoricoContador.contadorManualAchatarradas;
                            asigM.contadorApartadasTurno = datoHistoricoContador.contadorManualApartadas;
                        }
                        else
                        {
                            asigM.contadorManual = datoHistoricoContador.contadorTotalOperacionManual + "/" + asigM.cantidadTotal;
                            asigM.contadorAutomatico = datoHistoricoContador.contadorTotalOperacionAutomatico + "/" + asigM.cantidadTotal;
                            asigM.contadorAchatarradas = datoHistoricoContador.contadorTotalOperacionManualAchatarradas + "";
                            asigM.contadorApartadas = datoHistoricoContador.contadorTotalOperacionManualApartadas + "";
                        }
                        asigM.contadorManualTotal = datoHistoricoContador.contadorTotalOperacionManual;
                        asigM.contadorAchatarradasTotal = datoHistoricoContador.contadorTotalOperacionManualAchatarradas;
                        asigM.contadorApartadasTotal = datoHistoricoContador.contadorTotalOperacionManualApartadas;
                        if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                            asigM.piezasConfirmadas = datoHistoricoContador.contadorTotalOperacionManual;
                        if (Convert.ToBoolean(Application.Current.Properties["sugerirPiezasTerminadas"]))
                        {
                            if (!Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                                asigM.piezasConfirmadas = datoHistoricoContador.piezasSugeridas;
                            else
                                asigM.piezasConfirmadas = datoHistoricoContador.piezasSugeridasTotal;
                        }
                        if (!Convert.ToBoolean(Application.Current.Properties["avisoContadorDiferente"]))
                            asigM.piezasSugeridas = datoHistoricoContador.piezasSugeridas;
                        else
                            asigM.piezasSugeridas = datoHistoricoContador.piezasSugeridasTotal;

                        if (Convert.ToInt32(asigM.cantidadTotal) > datoHistoricoContador.contadorManual)
                            asigM.piezasRestantes = Convert.ToInt32(asigM.cantidadTotal) - datoHistoricoContador.contadorTotalOperacionManual;
                        else
                            asigM.piezasRestantes = 0;
                    }
                    else
                    {
                        asigM.contadorManual = "0/" + asigM.cantidadTotal;
                        asigM.contadorAutomatico = "0/" + asigM.cantidadTotal;
                        asigM.contadorAchatarradas = "0";
                        asigM.contadorApartadas = "0";
                        if (asigM.verContadorTurno)
                        {
                            asigM.contadorManual = "(" + asigM.contadorManual + ")";
                            asigM.contadorAutomatico = "(" + asigM.contadorAutomatico + ")";
                            asigM.contadorAchatarradas = "(" + asigM.contadorAchatarradas + ")";
                            asigM.contadorApartadas = "(" + asigM.contadorApartadas + ")";
                        }
                        asigM.contadorManualTotal = 0;
                        asigM.contadorAchatarradasTotal = 0;
                        asigM.contadorApartadasTotal = 0;
                        asigM.contadorManualTurno = 0;
                        asigM.contadorAutomaticoTurno = 0;
                        asigM.contadorAchatarradasTurno = 0;
                        asigM.contadorApartadasTurno = 0;
                        asigM.piezasRestantes = Convert.ToInt32(asigM.cantidadTotal);
                        asigM.piezasSugeridas = 0;
                    }

                    if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                        asigM.piezasRestantes = Convert.ToInt32(asigM.cantidadTotal);

                    if (!LimitarCantidades)
                        asigM.piezasRestantes = 999999999;
                }

                // Replacing the collections with copies raises property-changed for both lists, so
                // the view rebinds to the rows that were just changed.
                this.InfAsignacionMultiple = new ObservableCollection<AsignacionMultiple>(InfAsignacionMultiple);
                this.InfAsignacionMultiplePendiente = new ObservableCollection<AsignacionMultiple>(InfAsignacionMultiplePendiente);

                // Must run after the lists are final, because the heights come from their counts.
                CalculateCollectionViewHeight();

                // Only the first active row is used for the serial-number check. The popup appears
                // when the service returns any unfinished serial numbers for that row's
                // idOFs_Partes_NumerosDeSerie and idParte.
                if (terminarPieza && InfAsignacionMultiple.Count > 0)
                {
                    int idOfs_Parte_NSerie = InfAsignacionMultiple[0].idOFs_Partes_NumerosDeSerie;
                    //ATENCION: el idOperacion no se para la operacion anterior del array, sino para la operacion que tiene el n de serie indicado al lado.
                    int idParte = InfAsignacionMultiple[0].idParte;

                    //Servicio de n° de series
                    ObservableCollection<AsignarOF_nSerieModel> ofOperNSerieAcabadas = await _operacionesService.Get_NSeries_NoAcabadas(idOfs_Parte_NSerie, idParte);
                    if (ofOperNSerieAcabadas == null || ofOperNSerieAcabadas.Count == 0)
                        PopUpNSeriesPendientes_Visible = false;
                    else
                        PopUpNSeriesPendientes_Visible = true;
                }
                IsBusy = false;
            } catch (Exception e)
            {
                IsBusy = false;
                CalculateCollectionViewHeight();
                Console.WriteLine("ERROR cargarDatos terminar operacion cargar datos: " + e.ToString());
            }

        }

        /// <summary>
        /// Builds the summary view. It keeps only the rows that Guardar would send, using the same
        /// condition, and writes each kept row's after-save preview counters into its *Resumen
        /// fields. The rows are added by reference from the Resumen collections, so those same
        /// objects carry the preview values.
        /// </summary>
        private async void cargarResumen()
        {
            // Guardar unicamente las relevantes, solo las que hayan sido modificadas.
            this.InfAsignacionMultiple = new ObservableCollection<AsignacionMultiple>();
            foreach (AsignacionMultiple asigM in InfAsignacionMultipleResumen)
            {
                // A row is kept when it is edited or has any quantity, is not left on the machine
                // (or continuing is allowed), and the screen is finishing an operation or a piece.
                // A row is also kept when it has any quantity and the screen is not finishing
                // operations.
                if (((asigM.editado || asigM.piezasConfirmadas > 0 || asigM.piezasAchatarradas > 0 || asigM.piezasApartadas > 0) && (!asigM.enMaquina || permitirContinuar) && (terminarOperacion || terminarPieza)) || ((asigM.piezasConfirmadas > 0 || asigM.piezasAchatarradas > 0 || asigM.piezasApartadas > 0) && !terminarOperacion))
                {
                    int piezas;
                    // With totals imputed, the typed value is a running total. Example: 55 typed
                    // over a recorded 40 gives 15 new pieces. A typed value below the recorded
                    // total gives 0, never a negative number.
                    if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                    {
                        piezas = asigM.piezasConfirmadas - asigM.contadorManualTotal;
                        if (piezas < 0)
                            piezas = 0;
                    }
                    else
                        piezas = asigM.piezasConfirmadas;

                    //Se pinta siempre el contador completo para asegurarnos de que corresponde.
                    asigM.contadorManualResumen = "(" + (asigM.contadorManualTotal + piezas).ToString() + "/" + asigM.cantidadTotal + ")";
                    // Example in shift mode: contadorManualTotal 40, piezasConfirmadas 10 and
                    // cantidadTotal 100 give "(50/100)". Scrap and set-aside totals simply add the
                    // typed values.
                    asigM.contadorAchatarradasResumen = "(" + (asigM.contadorAchatarradasTotal + asigM.piezasAchatarradas).ToString() + ")";
                    asigM.contadorApartadasResumen = "(" + (asigM.contadorApartadasTotal + asigM.piezasApartadas).ToString() + ")";
                    asigM.contadorManualTurnoResumen = asigM.contadorManualTurno + piezas;
                    asigM.contadorAchatarradasTurnoResumen = asigM.contadorAchatarradasTurno + asigM.piezasAchatarradas;
                    asigM.contadorApartadasTurnoResumen = asigM.contadorApartadasTurno + asigM.piezasApartadas;


                    // The automatic counter preview depends on the machine's counter type. Type 2
                    // copies the manual preview and type 3 shows zero, but only when confirmed
                    // pieces are positive. In every other case the loaded automatic values are
                    // kept.
                    if (maquinaActual.id_contador_turno_tipo_DAT == 2 && asigM.piezasConfirmadas > 0) //Contador = manual
                    {
                        asigM.contadorAutomaticoResumen = asigM.contadorManualResumen;
                        asigM.contadorAutomaticoTurnoResumen = asigM.contadorManualTurnoResumen;
                    }
                    else if (maquinaActual.id_contador_turno_tipo_DAT == 3 && asigM.piezasConfirmadas > 0) //Sin contador
                    {
                        asigM.contadorAutomaticoResumen = "(0//" + asigM.cantidadTotal + ")";
                        asigM.contadorAutomaticoTurnoResumen = 0;
                    }
                    else
                    {
                        //Contador = automatico
                        asigM.contadorAutomaticoResumen = asigM.contadorAutomatico;
                        asigM.contadorAutomaticoTurnoResumen = asigM.contadorAutomaticoTurno;
                    }

                    InfAsignacionMultiple.Add(asigM);
                }
            }
            // Ahora tb necesito el resumen de las pendientes.
            this.InfAsignacionMultiplePendiente = new ObservableCollection<AsignacionMultiple>();
            // The same filter and preview computation as above, applied to the pending rows.
            foreach (AsignacionMultiple asigM in InfAsignacionMultiplePendienteResumen)
            {
                if (((asigM.editado || asigM.piezasConfirmadas > 0 || asigM.piezasAchatarradas > 0 || asigM.piezasApartadas > 0) && (!asigM.enMaquina || permitirContinuar) && (terminarOperacion || terminarPieza)) || ((asigM.piezasConfirmadas > 0 || asigM.piezasAchatarradas > 0 || asigM.piezasApartadas > 0) && !terminarOperacion))
                {
                    int piezas;
                    if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                    {
                        piezas = asigM.piezasConfirmadas - asigM.contadorManualTotal;
                        if (piezas < 0)
                            piezas = 0;
                    }
                    else
                        piezas = asigM.piezasConfirmadas;

                    //Se pinta siempre el contador completo para asegurarnos de que corresponde.
                    asigM.contadorManualResumen = "(" + (asigM.contadorManualTotal + piezas).ToString() + "/" + asigM.cantidadTotal + ")";
                    asigM.contadorAchatarradasResumen = "(" + (asigM.contadorAchatarradasTotal + asigM.piezasAchatarradas).ToString() + ")";
                    asigM.contadorApartadasResumen = "(" + (asigM.contadorApartadasTotal + asigM.piezasApartadas).ToString() + ")";
                    asigM.contadorManualTurnoResumen = asigM.contadorManualTurno + piezas;
                    asigM.contadorAchatarradasTurnoResumen = asigM.contadorAchatarradasTurno + asigM.piezasAchatarradas;
                    asigM.contadorApartadasTurnoResumen = asigM.contadorApartadasTurno + asigM.piezasApartadas;


                    if (maquinaActual.id_contador_turno_tipo_DAT == 2 && asigM.piezasConfirmadas > 0) //Contador = manual
                    {
                        asigM.contadorAutomaticoResumen = asigM.contadorManualResumen;
                        asigM.contadorAutomaticoTurnoResumen = asigM.contadorManualTurnoResumen;
                    }
                    else if (maquinaActual.id_contador_turno_tipo_DAT == 3 && asigM.piezasConfirmadas > 0) //Sin contador
                    {
                        asigM.contadorAutomaticoResumen = "(0//" + asigM.cantidadTotal + ")";
                        asigM.contadorAutomaticoTurnoResumen = 0;
                    }
                    else
                    {
                        //Contador = automatico
                        asigM.contadorAutomaticoResumen = asigM.contadorAutomatico;
                        asigM.contadorAutomaticoTurnoResumen = asigM.contadorAutomaticoTurno;
                    }

                    InfAsignacionMultiplePendiente.Add(asigM);
                }
            }

            CalculateCollectionViewHeight();

            // Repeats the unfinished-serial-number check from cargarDatos so that the summary
            // screen can show the same popup.
            if (terminarPieza && InfAsignacionMultiple.Count > 0)
            {
                int idOfs_Parte_NSerie = InfAsignacionMultiple[0].idOFs_Partes_NumerosDeSerie;
                //ATENCION: el idOperacion no se para la operacion anterior del array, sino para la operacion que tiene el n de serie indicado al lado.
                int idParte = InfAsignacionMultiple[0].idParte;

                //Servicio de n° de series
                ObservableCollection<AsignarOF_nSerieModel> ofOperNSerieAcabadas = await _operacionesService.Get_NSeries_NoAcabadas(idOfs_Parte_NSerie, idParte);
                if (ofOperNSerieAcabadas == null || ofOperNSerieAcabadas.Count == 0)
                    PopUpNSeriesPendientes_Visible = false;
                else
                    PopUpNSeriesPendientes_Visible = true;
            }
        }

        private void subscribers()
        {
            // Only edit-mode instances listen for GuardarDatos, so a summary instance never reacts
            // to it. The handler marks the quality step as done and resumes Guardar past it.
            if (!EsResumen)
            {
                MessagingCenter.Subscribe<CalidadTiempo>(this, "GuardarDatos", (sender) =>
                {
                    this.cotasPreguntado = true;
                    Guardar();
                });
            }
        }

        /// <summary>
        /// Called from Back. It removes the GuardarDatos handlers for both sender types.
        /// </summary>
        private void unsubscribers()
        {
            MessagingCenter.Unsubscribe<CalidadTiempoViewModel>(this, "GuardarDatos");
            MessagingCenter.Unsubscribe<CalidadTiempo>(this, "GuardarDatos");
        }

        /// <summary>
        /// Each list gets one item-template height plus 25 spacing per row. Example: 3 rows on a
        /// phone give 3 × 54 + 75 = 237; 4 rows on a tablet give 4 × 100 + 100 = 500. The header is
        /// 35 on a phone and 55 otherwise.
        /// </summary>
        private void CalculateCollectionViewHeight()
        {

            try
            {
                double alturaItemTemplate;
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        alturaItemTemplate = 54;
                        CabeceraHeight = 35;
                        break;
                    case TargetIdiom.Tablet:
                        alturaItemTemplate = 100;
                        CabeceraHeight = 55;
                        break;
                    case TargetIdiom.Desktop:
                        alturaItemTemplate = 100;
                        CabeceraHeight = 55;
                        break;
                    default:
                        alturaItemTemplate = 100;
                        CabeceraHeight = 55;
                        break;
                }

                double altura_collection = (InfAsignacionMultiple.Count * alturaItemTemplate) + (25 * InfAsignacionMultiple.Count);
                double altura_collection_pendiente = (this.InfAsignacionMultiplePendiente.Count * alturaItemTemplate) + (25 * this.InfAsignacionMultiplePendiente.Count);
                double extraH = 0;
                CollectionViewHeight = altura_collection + extraH;
                CollectionViewHeightPendiente = altura_collection_pendiente + extraH;
            }
            catch (Exception e)
            {
                // If the calculation fails, the tablet sizes of 100 per row and a 55 header are
                // used.
                double altura_collection = (InfAsignacionMultiple.Count * 100) + (25 * InfAsignacionMultiple.Count);
                double altura_collection_pendiente = (this.InfAsignacionMultiplePendiente.Count * 100) + (25 * this.InfAsignacionMultiplePendiente.Count);
                double extraH = 0;
                CollectionViewHeight = altura_collection + extraH;
                CollectionViewHeightPendiente = altura_collection_pendiente + extraH;

                CabeceraHeight = 55;

                Console.Write(e.Message);
            }
            ;
        }

        /// <summary>
        /// Flags every active row as having quantities that differ from the suggestion. Aceptar
        /// then shows its mismatch warning for the non-serial rows when the counter warning applies
        /// to this machine.
        /// </summary>
        public void SetSugeridas()
        {
            foreach (var asigM in InfAsignacionMultiple)
            {
                asigM.piezasSugeridasDiferentes = true;
            }
        }

        /// <summary>
        /// On iOS, the dispose and volviendoAtras messages are sent before the modal pop. Event
        /// handlers are removed after the pop has been requested.
        /// </summary>
        public void Back()
        {
            navegacion.setPrimerPlano(false);
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<TerminarAsignacionMultipleViewModel>(this, "dispose");
                MessagingCenter.Send<TerminarAsignacionMultipleViewModel>(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync(false);
            unsubscribers();
        }

        /// <summary>
        /// These popup helpers only toggle the flags on operacionSeleccionada and the screen-wide
        /// PopUpAbierto, so the matching row command must have set the row first.
        /// </summary>
        private void AbrirPopUpEstado()
        {
            operacionSeleccionada.popUpEstadoAbierto = true;
            PopUpAbierto = true;
        }

        private void CerrarPopUpEstado()
        {
            operacionSeleccionada.popUpEstadoAbierto = false;
            operacionSeleccionada.popUpCantidadesAbierto = false;
            PopUpAbierto = false;
        }

        private void AbrirPopUpCantidades()
        {
            operacionSeleccionada.popUpCantidadesAbierto = true;
            PopUpAbierto = true;

            // Reactivar el copy paste de los entry no visibles
            this.InfAsignacionMultiple = new ObservableCollection<AsignacionMultiple>(InfAsignacionMultiple);
            this.InfAsignacionMultiplePendiente = new ObservableCollection<AsignacionMultiple>(InfAsignacionMultiplePendiente);

        }

        /// <summary>
        /// Puts the selected row on hold and marks it edited so that Guardar sends it. The lock is
        /// recalculated, and is always false here because enMaquina has just been cleared.
        /// </summary>
        private void OperacionParada()
        {
            operacionSeleccionada.enEspera = true;
            operacionSeleccionada.enMaquina = false;
            operacionSeleccionada.terminado = false;
            operacionSeleccionada.terminarOperacion = false;
            operacionSeleccionada.pararOperacion = true;
            operacionSeleccionada.editado = true;
            operacionSeleccionada.popUpEstadoAbierto = false;
            PopUpAbierto = false;
            operacionSeleccionada.bloquearCantidades = operacionSeleccionada.enMaquina && !permitirContinuar && terminarOperacion;

            // Reset del piezasConfirmadas
            if (Convert.ToInt32(operacionSeleccionada.cantidadTotal) == 1 || ( operacionSeleccionada.nSerie_visible && !operacionSeleccionada.anteriormenteTerminado))
                operacionSeleccionada.piezasConfirmadas = 0;

        }

        /// <summary>
        /// Marks the selected row as finished and edited, and may then propose confirmed pieces.
        /// </summary>
        private void OperacionTerminada()
        {
            operacionSeleccionada.enEspera = false;
            operacionSeleccionada.enMaquina = false;
            operacionSeleccionada.terminado = true;
            operacionSeleccionada.terminarOperacion = true;
            operacionSeleccionada.pararOperacion = false;
            operacionSeleccionada.editado = true;
            operacionSeleccionada.popUpEstadoAbierto = false;
            PopUpAbierto = false;
            operacionSeleccionada.bloquearCantidades = operacionSeleccionada.enMaquina && !permitirContinuar && terminarOperacion;

            // Read as (single piece and not yet counted) or (serial and not finished before).
            // Example: cantidadTotal 1 and contadorManualTotal 0 give 1 piece, and 0 + 1 = 1 when
            // totals are imputed.
            if (Convert.ToInt32(operacionSeleccionada.cantidadTotal) == 1 && operacionSeleccionada.contadorManualTotal < Convert.ToInt32(operacionSeleccionada.cantidadTotal) || ( operacionSeleccionada.nSerie_visible && !operacionSeleccionada.anteriormenteTerminado))
            {
                if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                    operacionSeleccionada.piezasConfirmadas = operacionSeleccionada.contadorManualTotal + 1;
                else
                    operacionSeleccionada.piezasConfirmadas = 1;
            }
            // Las que no sean n_serie
            if (Convert.ToBoolean(Application.Current.Properties["terminarOperacion_ProponerCantidades"]) && !operacionSeleccionada.nSerie_visible)
            {
                if(Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                    operacionSeleccionada.piezasConfirmadas = Convert.ToInt32(operacionSeleccionada.cantidadTotal);
                else
                    operacionSeleccionada.piezasConfirmadas = Convert.ToInt32(operacionSeleccionada.cantidadTotal) - operacionSeleccionada.contadorManualTotal;
                if (operacionSeleccionada.piezasConfirmadas < 0)
                    operacionSeleccionada.piezasConfirmadas = 0;
            }
        }

        /// <summary>
        /// Marks the row as running again. Since enMaquina becomes true, the row is locked when
        /// continuing is not allowed during a finishing screen. A single-piece row has its
        /// confirmed pieces cleared.
        /// </summary>
        private void OperacionEnCurso()
        {
            operacionSeleccionada.enEspera = false;
            operacionSeleccionada.enMaquina = true;
            operacionSeleccionada.terminado = false;
            operacionSeleccionada.terminarOperacion = false;
            operacionSeleccionada.pararOperacion = false;
            operacionSeleccionada.editado = true;
            operacionSeleccionada.popUpEstadoAbierto = false;
            PopUpAbierto = false;
            operacionSeleccionada.bloquearCantidades = operacionSeleccionada.enMaquina && !permitirContinuar && terminarOperacion;

            if (Convert.ToInt32(operacionSeleccionada.cantidadTotal) == 1)
                operacionSeleccionada.piezasConfirmadas = 0;
        }

        /// <summary>
        /// Saves in stages and can return early for each prompt. Each prompt's handler calls
        /// Guardar again, and the flags stop the prompt from being repeated. The final stage sends
        /// the time distribution and the quantity and state updates, then either hands off to
        /// serial-number assignment, closes the shift, or goes back.
        /// </summary>
        private async void Guardar()
        {
            IsBusy = true;
            // First stage: the time-quality check. ComprobarCotasCalidadTiempo or one of the
            // quality buttons calls Guardar again once the flag is set. IsBusy stays true while
            // the prompt is open.
            if (!this.cotasPreguntado)
            {
                this.cotasPreguntado = true;
                ComprobarCotasCalidadTiempo();
                return;
            }

           

            
            Update_CantidadesYEstadoOperacionLista updateLista = new Update_CantidadesYEstadoOperacionLista();
            updateLista.terminarOperacion = TerminarOperacion;

            bool imputado = false;
            // Second stage: the finish-or-stop question. It is asked only for piece finishing
            // outside shift closing, and only when the machine does not distribute time or all the
            // rows belong to one operation. Example: two rows of the same operation with
            // distribution on gives one distinct operation, so the popup is shown.
            if (terminarOperacion && !cerrarTurno && !cerrarTurnoDirectamente && terminarPieza && !TerminarOperacionPreguntado) {

                //Solo se distingue de terminar y finalizar cuando es una operación pendiente con una series.
                var numeroOperacionesDistintas = InfAsignacionMultiple.Select(f=>f.idOperacion).Distinct ().ToList ().Count ();
                if ((maquinaActual.distribuirTiempoOperacion && numeroOperacionesDistintas == 1) || !maquinaActual.distribuirTiempoOperacion)
                {
                    PopUpQueHacerConOperacion_Visible = true;
                    TerminarOperacionPreguntado = true;
                    return;
                }
            }

            // Third stage: when any row is marked finished or stopped, or the machine palletises,
            // the operator may start another operation. A true result (imputado) sends the save
            // down the else branch below, which neither navigates back nor closes the shift.
            if (terminarOperacion && !cerrarTurno && !cerrarTurnoDirectamente)
            {
                int numParados = InfAsignacionMultiple.Where(f => f.terminarOperacion).Count();
                bool terminados = numParados > 0;
                int numTerminados = InfAsignacionMultiple.Where(f => f.pararOperacion).Count();
                bool parados = numTerminados > 0;
                if (terminados)
                {
                    imputado = await promptComenzarOtraOp(true);
                }
                else if (parados || maquinaActual.idSistemaDePaletizado > 0)
                {
                    imputado = await promptComenzarOtraOp(false);
                }
            }

            updateLista.data = new ObservableCollection<Update_CantidadesYEstadoOperacion>();
            updateLista.soloImputarCantidades = !terminarOperacion && !terminarPieza;
            if (maquinaActual.distribuirTiempoOperacion) {
                updateLista.esImputacionMultiple = true;
            }
            // Uses the same row filter as cargarResumen. Active rows are sent with endiferido
            // false and esSeriado from nSerie_visible. Pending rows further down use endiferido
            // true and take esSeriado from solicitar_N_Serie.
            foreach (var asigM in InfAsignacionMultiple)
            {
                // Enviar unicamente las relevantes, solo las que hayan sido modificadas.
                if ((asigM.editado || asigM.piezasConfirmadas > 0 || asigM.piezasAchatarradas > 0 || asigM.piezasApartadas > 0) && (!asigM.enMaquina || permitirContinuar) && (terminarOperacion || terminarPieza) || ((asigM.piezasConfirmadas > 0 || asigM.piezasAchatarradas > 0 || asigM.piezasApartadas > 0) && !terminarOperacion))
                {
                    int piezas = asigM.piezasConfirmadas;
                    int achatarradas = asigM.piezasAchatarradas;
                    int apartadas = asigM.piezasApartadas;
                    // Example with totals imputed: confirmed 50 over a recorded total of 50 gives
                    // 0 new pieces. In quantity-only mode, such a row with no scrap or set-aside
                    // pieces is then added by neither branch below.
                    if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                        piezas = piezas - asigM.contadorManualTotal;
                    if (piezas < 0)
                        piezas = 0;

                    Update_CantidadesYEstadoOperacion update = new Update_CantidadesYEstadoOperacion();
                    update.idMaquina = "" + asigM.idMaquina;
                    update.idProceso = "" + asigM.idHistorico_procesos;
                    update.idOperacion = "" + asigM.idOperacion;
                    update.idHistorico_operaciones = "" + asigM.idHistorico_operaciones;
                    update.piezasTerminadas = piezas;
                    update.piezasAchatarradas = achatarradas;
                    update.piezasApartadas = apartadas;
                    update.esSemiAutomatica = maquinaActual.semiAutomatica;
                    update.offline = maquinaActual.puestoOffline;
                    update.nSerie = asigM.nSerie;
                    update.colada = asigM.colada;
                    update.lote = asigM.lote;
                    update.terminado = asigM.terminarOperacion;
                    update.parado = asigM.pararOperacion;
                    update.idSistemaDePaletizadoPalets = asigM.idSistemaDePaletizadoPalets;
                    update.endiferido = false;
                    update.idHOAM = asigM.idHOAM;
                    update.esOperacionActual = asigM.esOperacionActual;
                    update.esSeriado = asigM.nSerie_visible;
                    // When not finishing, a row is sent only if it carries a positive quantity.
                    // When finishing an operation or a piece, every filtered row is sent,
                    // including rows whose only change is their state.
                    if (!terminarOperacion)
                    {
                        if (update.piezasTerminadas > 0 || update.piezasAchatarradas > 0 || update.piezasApartadas > 0)
                        {
                            updateLista.data.Add(update);
                            continue;
                        }
                    }
                    if (terminarOperacion || terminarPieza)
                    {
                        updateLista.data.Add(update);
                    }
                }
            }
            // Ahora guardamos también las pendientes
            foreach (var asigM in InfAsignacionMultiplePendiente)
            {
                // Enviar unicamente las relevantes, solo las que hayan sido modificadas.
                if ((asigM.editado || asigM.piezasConfirmadas > 0 || asigM.piezasAchatarradas > 0 || asigM.piezasApartadas > 0) && (!asigM.enMaquina || permitirContinuar) && (terminarOperacion || terminarPieza) || ((asigM.piezasConfirmadas > 0 || asigM.piezasAchatarradas > 0 || asigM.piezasApartadas > 0) && !terminarOperacion))
                {
                    int piezas = asigM.piezasConfirmadas;
                    int achatarradas = asigM.piezasAchatarradas;
                    int apartadas = asigM.piezasApartadas;
                    if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                        piezas = piezas - asigM.contadorManualTotal;
                    if (piezas < 0)
                        piezas = 0;

                    Update_CantidadesYEstadoOperacion update = new Update_CantidadesYEstadoOperacion();
                    update.idMaquina = "" + asigM.idMaquina;
                    update.idProceso = "" + asigM.idHistorico_procesos;
                    update.idOperacion = "" + asigM.idOperacion;
                    update.idHistorico_operaciones = "" + asigM.idHistorico_operaciones;
                    update.piezasTerminadas = piezas;
                    update.piezasAchatarradas = achatarradas;
                    update.piezasApartadas = apartadas;
                    update.esSemiAutomatica = maquinaActual.semiAutomatica;
                    update.offline = maquinaActual.puestoOffline;
                    update.nSerie = asigM.nSerie;
                    update.colada = asigM.colada;
                    update.lote = asigM.lote;
                    update.terminado = asigM.terminarOperacion;
                    update.parado = asigM.pararOperacion;
                    update.endiferido = true;
                    update.idHOAM = asigM.idHOAM;
                    update.esOperacionActual = asigM.esOperacionActual;
                    update.esSeriado = asigM.solicitar_N_Serie;
                    if (!terminarOperacion)
                    {
                        if (update.piezasTerminadas > 0 || update.piezasAchatarradas > 0 || update.piezasApartadas > 0)
                        {
                            updateLista.data.Add(update);
                            continue;
                        }
                    }
                    if (terminarOperacion || terminarPieza)
                    {
                        updateLista.data.Add(update);
                    }
                }
            }

            // In both branches the time distribution is sent first, with one entry per update. A
            // serial row sets piezaTerminada and any other row sets terminado.
            if(!imputado)
            {
                ObservableCollection<DistribucionTiemposModel> distribucionTiempos = new ObservableCollection<DistribucionTiemposModel>();
                foreach (Update_CantidadesYEstadoOperacion upLista in updateLista.data)
                {
                    DistribucionTiemposModel distTiempos = new DistribucionTiemposModel();
                    distTiempos.cantidadTerminada = upLista.piezasTerminadas;
                    distTiempos.cantidadAchatarrada = upLista.piezasAchatarradas;
                    distTiempos.cantidadApartada = upLista.piezasApartadas;
                    if (upLista.esSeriado)
                        distTiempos.piezaTerminada = upLista.terminado;
                    else 
                        distTiempos.terminado = upLista.terminado;
                    distTiempos.idHOAM = upLista.idHOAM;
                    distribucionTiempos.Add(distTiempos);
                }

                await _operacionesService.Update_CantidadesDistribucionPreparacion(distribucionTiempos);

                // Piece finishing without an operation finish does not send the updates here. It
                // stores the first update's quantities on the machine and passes updateLista on to
                // the serial-number, cast and lot assignment screen, with that entry's parado flag
                // as the terminado argument.
                if (terminarPieza && !terminarOperacion)
                {
                    bool hayDatos = updateLista.data.Count > 0;
                    bool terminado = hayDatos && updateLista.data[0].parado;
                    maquinaActual.piezasTerminadas = hayDatos ? updateLista.data[0].piezasTerminadas : 0;
                    maquinaActual.piezasAchatarradas = hayDatos ? updateLista.data[0].piezasAchatarradas : 0;
                    maquinaActual.piezasApartadas = hayDatos ? updateLista.data[0].piezasApartadas : 0;

                    navegacion.navegarAsignarOF_nSerie_colada_lote(maquinaActual, Convert.ToInt32(maquinaActual.idOperacion), maquinaActual.solicitar_Colada, maquinaActual.solicitar_Lote, maquinaActual.solicitar_N_Serie, true, terminado, !terminado, updateLista, false, false);
                }
                else
                {
                    await _operacionesService.Update_CantidadesYEstadoOperacion(updateLista);
                }
                
                // Offline machines that distribute time also split their preparation after
                // finishing, using the current operator's number.
                if (this.maquinaActual.puestoOffline && maquinaActual.distribuirTiempoOperacion && terminarOperacion)
                {
                    PartirPreparacionMultiple partirPreparacion = new PartirPreparacionMultiple();
                    partirPreparacion.IdOperacionManual = this.maquinaActual.idOperacionManual;
                    partirPreparacion.IdMaquina = this.maquinaActual.id;
                    partirPreparacion.IdOperacion = this.maquinaActual.idOperacion;
                    partirPreparacion.IdHistorico_operaciones = this.maquinaActual.idHistoricoOperaciones;
                    partirPreparacion.Fechaini = this.maquinaActual.fechaIni;
                    partirPreparacion.IdOperario = GlobalObject.UserData.numOperario;
                    partirPreparacion.AsignarOperacion = true;


                    await _operacionesService.PartirPreparaciónMultiple(partirPreparacion);
                }

                if (cerrarTurno)

                {
                    // Shift closing is left to whoever receives operacionCerrada with the machine
                    // id. The screen then continues to Back below.
                    MessagingCenter.Send<TerminarAsignacionMultipleViewModel, int>(this, "operacionCerrada", this.maquinaActual.id);
                }
                else if (cerrarTurnoDirectamente)
                {
                    // Closing the shift directly deactivates the first active fichaje, which
                    // throws if none is active. It then updates the fichajes and ends the whole
                    // session without navigating back.
                    int idMaquina = GlobalObject.ListaFichajes.data.Where(f => f.activo).First().idMaquina;
                    var indice = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);
                    GlobalObject.ListaFichajes.data[indice].activo = false;
                    GlobalObject.ListaFichajes.data[indice].activoTemp = false;
                    GlobalObject.Turnos.UpdateFichajes();
                    GlobalObject.Maquinas.CerrarSesionTotal();
                    IsBusy = false;
                    return;
                }

                IsBusy = false;
                // Back runs twice when the summary setting is on, which pops two modal pages. A
                // pure piece finish skips both, because the serial-number screen was opened
                // instead.
                if (!terminarPieza || terminarOperacion)
                {
                    Back();
                    if (mostrarResumenTerminarOperacion)
                    {
                        Back();
                    }
                }
            }
            else
            {
                ObservableCollection<DistribucionTiemposModel> distribucionTiempos = new ObservableCollection<DistribucionTiemposModel>();
                foreach (Update_CantidadesYEstadoOperacion upLista in updateLista.data)
                {
                    DistribucionTiemposModel distTiempos = new DistribucionTiemposModel();
                    distTiempos.cantidadTerminada = upLista.piezasTerminadas;
                    distTiempos.cantidadAchatarrada = upLista.piezasAchatarradas;
                    distTiempos.cantidadApartada = upLista.piezasApartadas;
                    if (upLista.esSeriado)
                        distTiempos.piezaTerminada = upLista.terminado;
                    else
                        distTiempos.terminado = upLista.terminado;
                    distTiempos.idHOAM = upLista.idHOAM;
                    distribucionTiempos.Add(distTiempos);
                }

                await _operacionesService.Update_CantidadesDistribucionPreparacion(distribucionTiempos);

                // Actualiza la cantidad de la operacion manual
                Update_CantidadesYEstadoOperacionLista updateLista2 = new Update_CantidadesYEstadoOperacionLista(updateLista);
                foreach (Update_CantidadesYEstadoOperacion upLista in updateLista2.data)
                {
                    if (upLista.esOperacionActual)
                        updateLista.data.Remove(upLista);
                }
                await _operacionesService.Update_CantidadesYEstadoOperacion(updateLista);
            }
        }

        /// <summary>
        /// Checks the rows, asks for any confirmations, closes every row popup, then shows the
        /// summary or saves. Each check that is refused clears IsBusy and returns without saving.
        /// </summary>
        private async void Aceptar()
        {
            
            IsBusy = true;
            // State checks apply only to machines without palletising and only when finishing.
            // Every active row needs a stop or finish state, unless continuing is allowed, the
            // cerrarSesion_pararOperacion setting is off and the operator accepts the
            // active-processes warning.
            if (maquinaActual.idSistemaDePaletizado <= 0)
            {
                if (terminarOperacion || terminarPieza)
                {
                    if (InfAsignacionMultiple.Where(f => !f.pararOperacion && !f.terminarOperacion).Count() > 0)
                    {
                        if (!permitirContinuar || Convert.ToBoolean(Application.Current.Properties["cerrarSesion_pararOperacion"]))
                        {
                            if (terminarPieza)
                                await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeleccioneEstadoPieza, LangFile.Aceptar);
                            else
                                await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeleccioneEstado, LangFile.Aceptar);
                            IsBusy = false;
                            return;
                        }
                        else if (!await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.ProcesosActivosPendientes, LangFile.Aceptar, LangFile.Cancelar))
                        {
                            IsBusy = false;
                            return;
                        }
                    }
                    // Ahora ya guarda tb las pendientes en el insert/update aunque no se muestre la distribucion
                    if (InfAsignacionMultiplePendiente.Where(f => (f.piezasConfirmadas > 0 || f.piezasAchatarradas > 0 || f.piezasApartadas > 0) && !f.pararOperacion && !f.terminarOperacion).Count() > 0)
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeleccioneEstadoOperacionesPendientes, LangFile.Aceptar);
                        IsBusy = false;
                        return;
                    }
                }
            }
            // The mismatch confirmation covers non-serial rows whose quantities differ from the
            // suggestion, and it is shown only when the counter warning applies to this machine.
            if (InfAsignacionMultiple.Where(f => f.piezasSugeridasDiferentes && !f.nSerie_visible).Count() > 0 || InfAsignacionMultiplePendiente.Where(f => f.piezasSugeridasDiferentes && !f.nSerie_visible).Count() > 0)
            {
                if (Convert.ToBoolean(Application.Current.Properties["avisoContadorDiferente"]) && maquinaActual.tieneContadorAutomatico)
                {
                    if (!await Application.Current.MainPage.DisplayAlert(LangFile.SeguroQueDeseaGuardar, LangFile.HayValoresQueNoCoinciden, LangFile.Aceptar, LangFile.VolverARevisar))
                    {
                        IsBusy = false;
                        return;
                    }
                }
            }
            // Si se para o termina alguna mostrar aviso de confirmacion
            if (terminarOperacion && !terminarPieza)
            {
                // The finish confirmation is skipped when the summary setting is on, because the
                // summary screen serves as the confirmation.
                if (InfAsignacionMultiple.Where(f => f.terminarOperacion).Count() > 0 && !mostrarResumenTerminarOperacion)
                {
                    if (!await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.SeguroQueDeseaTerminarOperaciones, LangFile.Aceptar, LangFile.Cancelar))
                    {
                        IsBusy = false;
                        return;
                    }
                }
            }

            foreach (AsignacionMultiple asigM in this.InfAsignacionMultiple)
            {
                asigM.popUpCantidadesAbierto = false;
                asigM.popUpEstadoAbierto = false;
                PopUpAbierto = false;
            }
            foreach (AsignacionMultiple asigM in this.InfAsignacionMultiplePendiente)
            {
                asigM.popUpCantidadesAbierto = false;
                asigM.popUpEstadoAbierto = false;
                PopUpAbierto = false;
            }

            if (mostrarResumenTerminarOperacion)
            {
                // Opens a summary copy in summary mode that carries the same flags and both
                // current lists. The save then happens from that copy.
                navegacion.navegarTerminarOperacionAsignacionMultiple(maquinaActual, terminarOperacion, terminarPieza, OperacionesActivas, OperacionesPendientes, permitirContinuar, cerrarTurnoDirectamente, cerrarTurno, true, InfAsignacionMultiple, InfAsignacionMultiplePendiente);
            }
            else
            {
                Guardar();
            }
            // Guardar is async void and is not awaited, so this line runs as soon as Guardar
            // reaches its first await or returns early.
            IsBusy = false;
        }

        /// <summary>
        /// Returns true only after navigating to the next screen. It returns false for non-manual
        /// machines and when the operator declines, and in that case Guardar continues with its
        /// normal save. finalizada becomes operacionPreviaFinalizada and its negation becomes
        /// operacionPreviaParada.
        /// </summary>
        public async Task<bool> promptComenzarOtraOp(bool finalizada)
        {

            if (!maquinaActual.manual)
            {
                return false;
            }

            if (!await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.comenzarOtraOperacion, LangFile.Aceptar, LangFile.Cancelar))
            {
                return false;
            }

            int piezasTerminadas = 0;
            int piezasAchatarradas = 0;
            int piezasApartadas = 0;

            // Only the first active row's quantities are passed on, using the same totals-mode
            // subtraction and clamping as Guardar.
            if (InfAsignacionMultiple.Count() > 0)
            {
                // Enviar las cantidades de la primera fila
                int piezas;
                if (Convert.ToBoolean(Application.Current.Properties["imputarCantidadesTotales"]))
                {
                    piezas = InfAsignacionMultiple[0].piezasConfirmadas - InfAsignacionMultiple[0].contadorManualTotal;
                    if (piezas < 0)
                        piezas = 0;
                }
                else
                    piezas = InfAsignacionMultiple[0].piezasConfirmadas;
                piezasTerminadas = piezas;
                piezasAchatarradas = InfAsignacionMultiple[0].piezasAchatarradas;
                piezasApartadas = InfAsignacionMultiple[0].piezasApartadas;
            }

            DatosMaquinaAsignarOF variableparametrolocaliXD = new DatosMaquinaAsignarOF()
            {
                nombre = maquinaActual.nombre,
                id = maquinaActual.id,
                idProceso = maquinaActual.idProceso,
                idProcesosTipo = maquinaActual.idProcesos_Tipo,
                puestoOffline = maquinaActual.puestoOffline,
                multipuesto = maquinaActual.multipuesto,
                verLectorPegatina = maquinaActual.escaneoPegatina_hmi,
                operacionPreviaFinalizada = finalizada,
                operacionPreviaParada = !finalizada,
                idOperacion = maquinaActual.idOperacion,
                terminarOperacion = TerminarOperacion,
                esSemiautomatica = maquinaActual.semiAutomatica,
                nSerie = maquinaActual.numeroSerieHP,
                piezasTerminadas = piezasTerminadas,
                piezasAchatarradas = piezasAchatarradas,
                piezasApartadas = piezasApartadas,
                idHistoricoOperaciones = maquinaActual.idHistoricoOperaciones,
                colada = maquinaActual.coladaHP,
                lote = maquinaActual.loteHP,
            };

            // Machines without palletising go to AsignarOF, or to DistribucionPreparacion when
            // they distribute time, and in that case the counts are written into maquinaActual.
            // Machines with palletising go to Paletizado.
            if (maquinaActual.idSistemaDePaletizado <= 0)
            {
                // Navegar a Asignar OF
                if (!maquinaActual.distribuirTiempoOperacion)
                {
                    AsignarOF paginaAsignarOf;
                    paginaAsignarOf = new AsignarOF(variableparametrolocaliXD);
                    NavigationPage.SetHasNavigationBar(paginaAsignarOf, true);
                    await Application.Current.MainPage.Navigation.PushModalAsync(paginaAsignarOf);
                }
                else
                {
                    maquinaActual.operacionPreviaFinalizada = finalizada;
                    maquinaActual.operacionPreviaParada = !finalizada;
                    maquinaActual.piezasTerminadas = piezasTerminadas;
                    maquinaActual.piezasAchatarradas = piezasAchatarradas;
                    maquinaActual.piezasApartadas = piezasApartadas;
                    DistribucionPreparacion paginaDistribucion;
                    paginaDistribucion = new DistribucionPreparacion(maquinaActual, false, false, true);
                    NavigationPage.SetHasNavigationBar(paginaDistribucion, false);
                    await Application.Current.MainPage.Navigation.PushModalAsync(paginaDistribucion);
                }
                
            }
            else
            {
                Paletizado paginaPaletizado;
                paginaPaletizado = new Paletizado(maquinaActual, true );
                NavigationPage.SetHasNavigationBar(paginaPaletizado, true);
                await Application.Current.MainPage.Navigation.PushModalAsync(paginaPaletizado);
            }
            IsBusy = false;
            return true;
        }

        /// <summary>
        /// Closes the question and clears both answer flags, so the next save asks again. IsBusy is
        /// cleared because Guardar returned while it was still set.
        /// </summary>
        public void CancelarQueHacerConOperacion()
        {
            PopUpQueHacerConOperacion_Visible = false;
            TerminarOperacion = false;
            TerminarOperacionPreguntado = false;
            IsBusy = false;
        }

        /// <summary>
        /// Both answers mark the question as handled and call Guardar again. They differ only in
        /// the TerminarOperacion value that is sent with the updates.
        /// </summary>
        public void TerminarQueHacerConOperacion()
        {
            PopUpQueHacerConOperacion_Visible = false;
            TerminarOperacion = true;
            TerminarOperacionPreguntado = true;
            Guardar();
        }

        public void PararQueHacerConOperacion()
        {
            PopUpQueHacerConOperacion_Visible = false;
            TerminarOperacion = false;
            TerminarOperacionPreguntado = true;
            Guardar();
        }

        /// <summary>
        /// Runs only as Guardar's first stage, after cotasPreguntado is set. A machine without time
        /// quality calls Guardar again immediately, and that call proceeds to the save.
        /// </summary>
        private async void ComprobarCotasCalidadTiempo()
        {
            try
            {
                if (maquinaActual.tieneCalidadTiempo)
                {
                    PopUpAnnadirCalidad_Visible = true;
                    ValidarConAnteriorCalidad_Visible = true;
                    ValidarConAnteriorMensajeCalidad_Visible = false;
                }
                else
                {
                    Guardar();
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR [ComprobarCotasCalidadTiempo]: " + e.ToString());
            }
        }

        /// <summary>
        /// Creates quality values and a cota without validation, then opens the quality screen.
        /// This path does not call Guardar; the save resumes through the GuardarDatos message
        /// handled in subscribers.
        /// </summary>
        private async void NuevoCalidad()
        {
            PopUpAnnadirCalidad_Visible = false;
            ValidarConAnteriorMensajeCalidad_Visible = false;

            await _calidadService.Crear_ValoresCalidad_Tiempo(
                maquinaActual.id,
                maquinaActual.idOperacion,
                maquinaActual.numeroSerieHP,
                maquinaActual.coladaHP,
                maquinaActual.loteHP
            );
            await _calidadService.Crear_CotaCalidad_Tiempo(
                maquinaActual.id,
                maquinaActual.idOperacion,
                maquinaActual.numeroSerieHP,
                maquinaActual.coladaHP,
                maquinaActual.loteHP,
                false
            );

            navegacion.navegarCalidad(true, false);

           

            IsBusy = false;
        }

        /// <summary>
        /// Accepts the previous quality values only if every current value has a validated history
        /// entry with the same idOFs_Operaciones_Valor. An empty list of current values counts as
        /// all found.
        /// </summary>
        private async void ValidarConAnteriorCalidad()
        {
            try
            {
                // Guardar = crear el nuevo valor + asignacion de cota a operacion
                var dtHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(
                    maquinaActual
                );
                var dtValoresCalidad = await _calidadService.CargarValoresCalidad(maquinaActual);

                var encontradasTodas = true;

                foreach (var val in dtValoresCalidad)
                {
                    var valDatos = dtHistoricoValores.FirstOrDefault(
                        f => f.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor && f.validada
                    );
                    if (valDatos == null)
                        encontradasTodas = false;
                }

                // When a match is missing, the popup stays open, and the validate button is
                // replaced by the message so the operator can choose another option.
                if (!encontradasTodas)
                {
                    ValidarConAnteriorCalidad_Visible = false;
                    ValidarConAnteriorMensajeCalidad_Visible = true;
                }
                else
                {
                    PopUpAnnadirCalidad_Visible = false;

                    await _calidadService.Crear_ValoresCalidad_Tiempo(
                        maquinaActual.id,
                        maquinaActual.idOperacion,
                        maquinaActual.numeroSerieHP,
                        maquinaActual.coladaHP,
                        maquinaActual.loteHP
                    );
                    // The trailing true is the only difference from the calls in NuevoCalidad and
                    // ValidarConSiguienteCalidad, which pass false.
                    await _calidadService.Crear_CotaCalidad_Tiempo(
                        maquinaActual.id,
                        maquinaActual.idOperacion,
                        maquinaActual.numeroSerieHP,
                        maquinaActual.coladaHP,
                        maquinaActual.loteHP,
                        true
                    );

                    Guardar();
                }
            }catch(Exception e)
            {
                Console.WriteLine("ERROR [ValidarConAnteriorCalidad]: " + e.Message);
                PopUpAnnadirCalidad_Visible = false;
                Guardar();
            }
        }

        /// <summary>
        /// Creates the values and the cota without validation and saves straight away, with no
        /// navigation to the quality screen.
        /// </summary>
        private async void ValidarConSiguienteCalidad()
        {
            PopUpAnnadirCalidad_Visible = false;
            ValidarConAnteriorMensajeCalidad_Visible = false;
            await _calidadService.Crear_ValoresCalidad_Tiempo(
                maquinaActual.id,
                maquinaActual.idOperacion,
                maquinaActual.numeroSerieHP,
                maquinaActual.coladaHP,
                maquinaActual.loteHP
            );
            await _calidadService.Crear_CotaCalidad_Tiempo(
                maquinaActual.id,
                maquinaActual.idOperacion,
                maquinaActual.numeroSerieHP,
                maquinaActual.coladaHP,
                maquinaActual.loteHP,
                false
            );
            Guardar();
        }
    }
}
