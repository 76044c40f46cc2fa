/*
 * Drives a three-level quality history screen: a filtered list of parent entries, the piece rows
 * of one operation, and the measurement rows (cotas) of one piece, each loaded from
 * HistoricoCalidadService into an ObservableCollection that the pages bind to. Commands from the
 * pages and MessagingCenter messages from the CalidadHistorico_cotas and CalidadHistorico_Piezas
 * pages drive the edits: yes/no toggles, numeric entry with tolerance colouring, recomputation of
 * formula-derived rows through dictValoresFuncion, and camera photos held as base64 until they are
 * uploaded. Saving asks for an observation, stamps every measurement row, uploads pending photos,
 * sends the list to the service and then closes the modal page. An audit flow lets the user pick a
 * machine and a piece number, registers the audit values and opens a new measurement page with
 * this same instance. IsBusy and HabilitarBotones are toggled around most service calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Newtonsoft.Json;

using System.Linq;
using Telerik.XamarinForms.DataGrid;

using FendaFen.Portable.Services;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.HistoricoCalidad;
using FendaFen.Portable.Idiomas;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace FendaFen.Portable.ViewModels.HistoricoCalidad
{
    /// <summary>
    /// Derives from BaseModel; every bindable setter below calls its OnPropertyChanged with the
    /// property name as a literal string, so renaming a property also needs that string changed or
    /// bindings stop updating.
    /// </summary>
    public class historicoCalidadViewModel : BaseModel
    {
        /// <summary>
        /// Maps the orden of a measurement row to the rows whose funcion formula uses it.
        /// cargarDatosCotas replaces it as a whole, and valueCompletedCheck and valueFocusOutCheck
        /// read it after an edit to recompute derived values. It stays empty until cotas are
        /// loaded, so edits made before then recompute nothing.
        /// </summary>
        Dictionary<int, List<GridTerceroHistoricoModel>> dictValoresFuncion = new Dictionary<int, List<GridTerceroHistoricoModel>>() { };

        /// <summary>
        /// Default text prefilled in every observation prompt. cargarDatosCotas sets it from the
        /// caller's value, and the prompts never write back to it, so the user's last answer is not
        /// offered again.
        /// </summary>
        string ObservacionResponsable = "";
        /// <summary>
        /// One service instance, created in the constructor and used for every load, save, photo
        /// upload and image download.
        /// </summary>
        readonly HistoricoCalidadService _historicoCalidadService;
        /// <summary>
        /// Each command property builds a new Command on every read because of the expression body.
        /// The typed commands receive the tapped row from the page as their parameter.
        /// CImage_Handler either opens the photo popup or starts the camera for a measurement row.
        /// </summary>
        public ICommand CImage_Handler => new Command<GridTerceroHistoricoModel>((x) => handle_image_click(x));
        public ICommand CImage_Close => new Command(() => { this.cerrarFotoOperacion(); });

        /// <summary>
        /// Replace and delete act on the row remembered in valorCalidadSeleccionadoModal when
        /// handle_image_click opened the popup.
        /// </summary>
        public ICommand CImage_Reemplazar => new Command(() => { this.Btn_Reemplazar_Foto(); });

        /// <summary>
        /// Deleting only clears the row's photo fields locally; the change reaches the server with
        /// the next save of the measurement list.
        /// </summary>
        public ICommand CImage_Eliminar => new Command(() => { this.Btn_Eliminar_Foto(); });
        /// <summary>
        /// Parent-level actions. Validation acts on every selected parent row, while apartar and
        /// achatarrar receive the single tapped row.
        /// </summary>
        public ICommand CValidarPadre => new Command(() => { this.handle_validarPadre(); });
        public ICommand CApartarPadre => new Command<GridInicialHistoricoModel>((x) => handle_apartarPadre(x));
        public ICommand CAchatarrarPadre => new Command<GridInicialHistoricoModel>((x) => handle_achatarrarPadre(x));
        /// <summary>
        /// CValidarCotas and CGuardarCotas prepare ListaHistoricoCotas in the same way and differ
        /// only in which service call receives it.
        /// </summary>
        public ICommand CValidarCotas => new Command(() => { this.handle_validarCotas(); });
        public ICommand CGuardarCotas => new Command(() => { this.handle_guardarCotas(); });
        public ICommand CValidarPiezas => new Command(() => { this.handle_validarPiezas(); });
        /// <summary>
        /// Clearing resets the filter fields and reloads, and filtering reloads with the current
        /// fields. Both ask the service again instead of filtering the loaded list locally.
        /// </summary>
        public ICommand CLimpiarFiltro => new Command(() =>
        {
            this.handle_limpiarFiltro();
        });
        public ICommand CFiltrar => new Command(() =>
        {
            this.handle_filtrar();
        });
        /// <summary>
        /// Yes and no taps on boolean measurement rows. Each tap cycles the row's three-state
        /// Checkeado value.
        /// </summary>
        public ICommand CSiClicked => new Command<GridTerceroHistoricoModel>((x) => actualizarSi(x));
        public ICommand CNoClicked => new Command<GridTerceroHistoricoModel>((x) => actualizarNo(x));

        /// <summary>
        /// Starts the audit flow. The popup then uses the Cancelar and Aceptar commands below to
        /// move between the machine step and the piece step.
        /// </summary>
        public ICommand CAuditoria => new Command(() =>
        {
            this.auditoria_click();
        });
        public ICommand CPopupGridPiezas_Cancelar_Clicked => new Command(() =>
        {
            this.gridPiezas_Cancelar_Clicked();
        });
        public ICommand CPopupGridPiezas_Aceptar_Clicked => new Command(() =>
        {
            this.gridPiezas_Aceptar_Clicked();
        });
        /// <summary>
        /// Closes the current modal page without animation.
        /// </summary>
        public ICommand BackCommand => new Command(() =>
        {
            this.Back();
        });
        /// <summary>
        /// Image shown in the photo popup, built from the base64 text of the selected row.
        /// </summary>
        ImageSource _imagenPopUp;
        public ImageSource ImagenPopUp
        {
            get { return _imagenPopUp; }
            set
            {
                _imagenPopUp = value;
                OnPropertyChanged("ImagenPopUp");
            }
        }

        /// <summary>
        /// Visibility of the photo popup. handle_image_click sets it, and closing, replacing or
        /// deleting the photo clears it.
        /// </summary>
        bool _abrirPopUpFoto;
        public bool AbrirPopUpFoto
        {
            get { return _abrirPopUpFoto; }
            set
            {
                _abrirPopUpFoto = value;
                OnPropertyChanged("AbrirPopUpFoto");
            }
        }

        /// <summary>
        /// Parent entries returned for the current search text and toggle. Only rows whose
        /// seleccionado flag is set are sent by handle_validarPadre.
        /// </summary>
        ObservableCollection<GridInicialHistoricoModel> _listaHistoricoPadre;
        public ObservableCollection<GridInicialHistoricoModel> ListaHistoricoPadre
        {
            get { return _listaHistoricoPadre; }
            set
            {
                _listaHistoricoPadre = value;
                OnPropertyChanged("ListaHistoricoPadre");
            }
        }

        /// <summary>
        /// Piece rows of one operation. handle_validarPiezas takes the operation id from the first
        /// row, and auditoria_click groups these rows by machine.
        /// </summary>
        ObservableCollection<GridSegundoHistoricoModel> _listaHistoricoPiezas;
        public ObservableCollection<GridSegundoHistoricoModel> ListaHistoricoPiezas
        {
            get { return _listaHistoricoPiezas; }
            set
            {
                _listaHistoricoPiezas = value;
                OnPropertyChanged("ListaHistoricoPiezas");
            }
        }

        /// <summary>
        /// Measurement rows of one piece. The toggle, combo and entry handlers edit them in place,
        /// and the save commands send the whole list.
        /// </summary>
        ObservableCollection<GridTerceroHistoricoModel> _listaHistoricoCotas;
        public ObservableCollection<GridTerceroHistoricoModel> ListaHistoricoCotas
        {
            get { return _listaHistoricoCotas; }
            set
            {
                _listaHistoricoCotas = value;
                OnPropertyChanged("ListaHistoricoCotas");
            }
        }

        /// <summary>
        /// Busy flag raised around service calls and row edits.
        /// </summary>
        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                // Any exception thrown while listeners are notified is discarded, so the new value
                // is kept and the caller carries on.
                try
                {
                    OnPropertyChanged("IsBusy");
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Cleared while a load or save runs and set again when it ends, including on the error
        /// paths. It starts false, so the buttons stay off until the first load finishes.
        /// </summary>
        bool _habilitarBotones;
        public bool HabilitarBotones
        {
            get { return _habilitarBotones; }
            set
            {
                _habilitarBotones = value;
                OnPropertyChanged("HabilitarBotones");
            }
        }

        /// <summary>
        /// Column visibility flags. The constructor sets them once from the user data and the
        /// application properties.
        /// </summary>
        bool _mostrarParte;
        public bool MostrarParte
        {
            get { return _mostrarParte; }
            set
            {
                _mostrarParte = value;
                OnPropertyChanged("MostrarParte");
            }
        }

        bool _mostrarLote;
        public bool MostrarLote
        {
            get { return _mostrarLote; }
            set
            {
                _mostrarLote = value;
                OnPropertyChanged("MostrarLote");
            }
        }

        bool _mostrarColada;
        public bool MostrarColada
        {
            get { return _mostrarColada; }
            set
            {
                _mostrarColada = value;
                OnPropertyChanged("MostrarColada");
            }
        }

        bool _mostrarNSerie;
        public bool MostrarNSerie
        {
            get { return _mostrarNSerie; }
            set
            {
                _mostrarNSerie = value;
                OnPropertyChanged("MostrarNSerie");
            }
        }

        /// <summary>
        /// Search text that handle_filtrar passes to the service; handle_limpiarFiltro resets it to
        /// an empty string.
        /// </summary>
        string _palabraBuscar;
        public string PalabraBuscar
        {
            get { return _palabraBuscar; }
            set
            {
                _palabraBuscar = value;
                OnPropertyChanged("PalabraBuscar");
            }
        }

        bool _correctasToggle;
        public bool CorrectasToggle
        {
            get { return _correctasToggle; }
            set
            {
                _correctasToggle = value;
                OnPropertyChanged("CorrectasToggle");
            }
        }

        /// <summary>
        /// Passed by handle_filtrar as the second argument of getHistoricoCalidadPadre.
        /// </summary>
        bool _incorrectasToggle;
        public bool IncorrectasToggle
        {
            get { return _incorrectasToggle; }
            set
            {
                _incorrectasToggle = value;
                OnPropertyChanged("IncorrectasToggle");
            }
        }
        /// <summary>
        /// Shows the audit selection popup. auditoria_click opens it; Cancelar on the first step or
        /// Aceptar on the piece step closes it.
        /// </summary>
        bool _PopUpElegirPiezas;
        public bool PopUpElegirPiezas
        {
            get { return _PopUpElegirPiezas; }
            set
            {
                _PopUpElegirPiezas = value;
                OnPropertyChanged("PopUpElegirPiezas");
            }
        }

        /// <summary>
        /// Filter box texts of the audit popup, cleared whenever a step is entered. The filtering
        /// itself runs on the FilterGridEntry messages subscribed in the constructor.
        /// </summary>
        string _FilterGridEntryMaquinas_text;
        public string FilterGridEntryMaquinas_text
        {
            get { return _FilterGridEntryMaquinas_text; }
            set
            {
                _FilterGridEntryMaquinas_text = value;
                OnPropertyChanged("FilterGridEntryMaquinas_text");
            }
        }
        string _FilterGridEntryPiezas_text;
        public string FilterGridEntryPiezas_text
        {
            get { return _FilterGridEntryPiezas_text; }
            set
            {
                _FilterGridEntryPiezas_text = value;
                OnPropertyChanged("FilterGridEntryPiezas_text");
            }
        }
        /// <summary>
        /// Filtered piece list shown in the audit popup. Its items are the same objects as those in
        /// dataGridPiezasGlobal, so a seleccionado flag set through either collection shows in
        /// both.
        /// </summary>
        ObservableCollection<dataNuevaPieza> _GridPiezasModal;
        public ObservableCollection<dataNuevaPieza> GridPiezasModal
        {
            get { return _GridPiezasModal; }
            set
            {
                _GridPiezasModal = value;
                OnPropertyChanged("GridPiezasModal");
            }
        }
        /// <summary>
        /// Filtered machine list of the audit popup, sharing its item objects with
        /// dataGridMaquinasGlobal. gridPiezas_Cancelar_Clicked restores it to that full collection.
        /// </summary>
        ObservableCollection<dataMaquinaModalHistoricoCalidad> _GridMaquinasModal;
        public ObservableCollection<dataMaquinaModalHistoricoCalidad> GridMaquinasModal
        {
            get { return _GridMaquinasModal; }
            set
            {
                _GridMaquinasModal = value;
                OnPropertyChanged("GridMaquinasModal");
            }
        }
        /// <summary>
        /// Chooses which audit step is visible. auditoria_click and the popup buttons switch the
        /// two flags as a pair, one true and the other false.
        /// </summary>
        bool _MostrarGridMaquinas;
        public bool MostrarGridMaquinas
        {
            get { return _MostrarGridMaquinas; }
            set
            {
                _MostrarGridMaquinas = value;
                OnPropertyChanged("MostrarGridMaquinas");
            }
        }
        bool _MostrarGridPiezas;
        public bool MostrarGridPiezas
        {
            get { return _MostrarGridPiezas; }
            set
            {
                _MostrarGridPiezas = value;
                OnPropertyChanged("MostrarGridPiezas");
            }
        }
        /// <summary>
        /// Popup size in whole device units, computed once in the constructor from the main page
        /// size.
        /// </summary>
        int _HeightPantalla;
        public int HeightPantalla
        {
            get { return _HeightPantalla; }
            set
            {
                _HeightPantalla = value;
                OnPropertyChanged("HeightPantalla");
            }
        }

        int _WidthPantalla;
        public int WidthPantalla
        {
            get { return _WidthPantalla; }
            set
            {
                _WidthPantalla = value;
                OnPropertyChanged("WidthPantalla");
            }
        }

        /// <summary>
        /// GlobalObject.UserData, the verLote, verColada and verNSerie application properties and a
        /// laid-out main page must all exist before this view model is created. A missing property
        /// key throws in the dictionary indexer.
        /// </summary>
        public historicoCalidadViewModel()
        {
            _historicoCalidadService = new HistoricoCalidadService();
            MostrarParte = !GlobalObject.UserData.OcultarParte;
            // Each flag is stored as text and read with bool.Parse, so any text other than true or
            // false, in any letter case, throws.
            MostrarLote = bool.Parse(Application.Current.Properties["verLote"].ToString());
            MostrarColada = bool.Parse(Application.Current.Properties["verColada"].ToString());
            MostrarNSerie = bool.Parse(Application.Current.Properties["verNSerie"].ToString());
            // Buttons stay disabled until the first load completes. The filter starts with empty
            // search text and both toggles off.
            HabilitarBotones = false;
            CorrectasToggle = false;
            IncorrectasToggle = false;
            PalabraBuscar = "";
            // Truncates 90 percent of the height to an integer by going through text. The
            // culture's decimal separator becomes a dot, and everything after the first dot is
            // dropped. For a height of 731, the product of about 657.9 becomes "657" and then 657.
            HeightPantalla = (int.Parse((Application.Current.MainPage.Height * 0.90).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture));
            // Width uses 85 percent of the main page width with the same text-based truncation.
            WidthPantalla = (int.Parse((Application.Current.MainPage.Width * 0.85).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture));
            MostrarGridPiezas = false;
            MostrarGridMaquinas = false;
            // Subscriptions for messages from the measurement page. A combo change, a completed
            // entry and a lost focus each carry the edited row, and the handlers find the matching
            // row in ListaHistoricoCotas by idOFs_Operaciones_Valor.
            MessagingCenter.Subscribe<CalidadHistorico_cotas, GridTerceroHistoricoModel>(this, "cambioCombo", (sender, arg) =>
            {
                GridTerceroHistoricoModel calidad = arg;
                cambioComboCheck(calidad);
            });
            // checkValueComplete and checkFocusOut run the same recomputation. Only the
            // completed-entry path writes the row back into the list afterwards.
            MessagingCenter.Subscribe<CalidadHistorico_cotas, GridTerceroHistoricoModel>(this, "checkValueComplete", (sender, arg) =>
            {
                GridTerceroHistoricoModel modelo = arg;
                valueCompletedCheck(modelo);
            });
            MessagingCenter.Subscribe<CalidadHistorico_cotas, GridTerceroHistoricoModel>(this, "checkFocusOut", (sender, arg) =>
            {
                GridTerceroHistoricoModel modelo = arg;
                valueFocusOutCheck(modelo);
            });
            // Keeps a single machine selected: all machines in the full list are unmarked first,
            // then the one with the sent id is marked. First throws if the filtered list no longer
            // holds that machine.
            MessagingCenter.Subscribe<CalidadHistorico_Piezas, dataMaquinaModalHistoricoCalidad>(this, "selectRowMaquina", (sender, arg) =>
            {
                dataMaquinaModalHistoricoCalidad modelo = arg;
                foreach (var m in dataGridMaquinasGlobal) { m.seleccionado = false; }
                GridMaquinasModal.First(x => x.id == modelo.id).seleccionado = true;
            });
            // Same single selection for pieces, matched by the pieza text instead of an id.
            MessagingCenter.Subscribe<CalidadHistorico_Piezas, dataNuevaPieza>(this, "selectRowPieza", (sender, arg) =>
            {
                dataNuevaPieza modelo = arg;
                foreach (var p in dataGridPiezasGlobal) { p.seleccionado = false; }
                GridPiezasModal.First(x => x.pieza == modelo.pieza).seleccionado = true;
            });
            // Rebuilds the visible machine list from the full list, keeping the machines whose
            // nombre contains the typed text, ignoring case. An empty filter text matches every
            // machine.
            MessagingCenter.Subscribe<CalidadHistorico_Piezas, string>(this, "FilterGridEntryMaquinas_change", (sender, arg) =>
            {
                string modelo = arg;
                GridMaquinasModal = new ObservableCollection<dataMaquinaModalHistoricoCalidad>(dataGridMaquinasGlobal.ToList().FindAll(x => x.nombre.ToLower().Contains(modelo.ToLower())));
            });
            // Same filtering for pieces on the pieza text. For instance, typing 1 keeps piece 1 as
            // well as piece 10.
            MessagingCenter.Subscribe<CalidadHistorico_Piezas, string>(this, "FilterGridEntryPiezas_change", (sender, arg) =>
            {
                string modelo = arg;
                GridPiezasModal = new ObservableCollection<dataNuevaPieza>(dataGridPiezasGlobal.ToList().FindAll(x => x.pieza.ToLower().Contains(modelo.ToLower())));
            });
        }
        /// <summary>
        /// Loads the parent list. handle_filtrar is async void, so this method returns at that
        /// method's first await, and the list arrives later through the ListaHistoricoPadre
        /// notification.
        /// </summary>
        public async void cargarDatosListaPadre()
        {
            handle_filtrar();
        }
        /// <summary>
        /// Replaces the piece list for one operation, passing LangFile.desconocido to the service.
        /// The result is always 1; callers await it only to know that the load has finished.
        /// </summary>
        public async Task<int> cargarDatosPiezas(int idOfs_Operacion)
        {
            HabilitarBotones = false;
            IsBusy = true;
            ListaHistoricoPiezas = await _historicoCalidadService.getHistoricoCalidadPiezas(idOfs_Operacion, LangFile.desconocido);
            IsBusy = false;
            HabilitarBotones = true;
            return 1;
        }
        /// <summary>
        /// Loads the measurement rows and the formula map for one piece in a single service call.
        /// The list is emptied first so the grid shows no old rows while the call runs.
        /// observacionResponsable becomes the default text of later prompts.
        /// </summary>
        public async Task<int> cargarDatosCotas(int idOfs_Operacion, string idsValores, int frecuencia, string observacionResponsable, int idMaquina, bool esAuditoria)
        {

            IsBusy = true;
            HabilitarBotones = false;
            ListaHistoricoCotas = new ObservableCollection<GridTerceroHistoricoModel>();
            ObservacionResponsable = observacionResponsable;
            DataCotas data = await _historicoCalidadService.getHistoricoCalidadCotas(idOfs_Operacion, idsValores, frecuencia, idMaquina, esAuditoria);
            // The formula map and the rows are replaced together from the same response.
            dictValoresFuncion = data.dictData;
            ListaHistoricoCotas = data.gridData;
            IsBusy = false;
            HabilitarBotones = true;
            return 1;
        }
        /// <summary>
        /// Validates every selected parent entry after asking for an observation. Cancelling the
        /// prompt returns null and aborts with no changes, while an empty answer still goes ahead.
        /// </summary>
        private async void handle_validarPadre()
        {
            IsBusy = true;
            // The prompt is limited to 100 characters and prefilled with ObservacionResponsable;
            // the null arguments leave the placeholder and keyboard at their defaults.
            string observacion = await Application.Current.MainPage.DisplayPromptAsync(LangFile.observacionResponsable, "", LangFile.Aceptar, LangFile.Cancelar, null, 100, null, this.ObservacionResponsable);
            if (observacion == null)
            {
                IsBusy = false;
                return;
            }
            // Only rows with seleccionado set are sent. With none selected, the error alert below
            // is shown and no call is made.
            List<GridInicialHistoricoModel> listaPadres = ListaHistoricoPadre.Where(x => x.seleccionado).ToList();
            ObservableCollection<ModelValidacionPiezas> listToInsert = new ObservableCollection<ModelValidacionPiezas>();
            foreach (var item in listaPadres)
            {
                // One record per selected parent, built from its idOFs_Operacion, the observation
                // and the current user, with -1 in the other numeric fields and false in the last
                // flag.
                ModelValidacionPiezas vacio = new ModelValidacionPiezas(-1, item.idOFs_Operacion, -1, observacion, GlobalObject.UserData.Id, (-1), false);
                listToInsert.Add(vacio);
            }
            if (listToInsert.Count > 0)
            {
                // A positive result counts as success; zero or a negative value shows the error
                // alert.
                var response = await _historicoCalidadService.ValidarValoresCalidadHistoricoPadre(listToInsert);
                if (response > 0)
                {
                    // Aceptar is passed as the cancel button of this alert, so tapping it returns
                    // false and the parent list is then reloaded from the service.
                    if (!await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar))
                    {
                        IsBusy = false;
                        cargarDatosListaPadre();
                    }
                }
                else
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                    return;
                }
            }
            else
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                return;
            }
        }
        /// <summary>
        /// Sends the measurement rows for validation. Each row is first stamped with the
        /// observation, date, user and derived result, and any photo taken on the device is
        /// uploaded, in list order. An upload that returns nothing stops the loop with an error,
        /// and the service is not called.
        /// </summary>
        private async void handle_validarCotas()
        {
            IsBusy = true;
            HabilitarBotones = false;
            // The prompt is the same as in the parent validation. Cancelling turns the buttons
            // back on and leaves every row unchanged.
            string observacion = await Application.Current.MainPage.DisplayPromptAsync(LangFile.observacionResponsable, "", LangFile.Aceptar, LangFile.Cancelar, null, 100, null, this.ObservacionResponsable);
            if (observacion == null)
            {
                IsBusy = false;
                HabilitarBotones = true;
                return;
            }
            // Rows are modified in place and in display order, so the collection sent to the
            // service is the same one the grid shows.
            foreach (GridTerceroHistoricoModel valor in ListaHistoricoCotas)
            {
                valor.observacionResponsable = observacion;
                // Boolean rows turn the three-state Checkeado into the stored value: true gives
                // "1" and counts as within limits, false gives "0" and counts as outside them, and
                // null gives no value and is not flagged.
                if (valor.TipoValorBooleano)
                {
                    if (valor.Checkeado == true)
                    {
                        valor.medicionResponsable = "1";
                        valor.valorFueraLimites = false;
                    }
                    else if (valor.Checkeado == false)
                    {
                        valor.medicionResponsable = "0";
                        valor.valorFueraLimites = true;
                    }
                    else
                    {
                        valor.medicionResponsable = null;
                        valor.valorFueraLimites = false;
                    }
                }
                else
                {
                    // Numeric rows that have a value are checked against inclusive tolerances
                    // after the comma becomes a dot. For example, "10,1" against 9.8 to 10.2 is
                    // within limits. An empty value keeps its earlier valorFueraLimites, and text
                    // that is not a number throws in double.Parse.
                    if (valor.TipoValorNumerico)
                    {
                        if (!string.IsNullOrEmpty(valor.medicionResponsable))
                        {
                            if (double.Parse(valor.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture) >= valor.toleranciaMin && double.Parse(valor.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture) <= valor.toleranciaMax)
                            {
                                valor.valorFueraLimites = false;
                            }
                            else
                            {
                                valor.valorFueraLimites = true;
                            }
                        }
                    }
                }
                // Date and user are overwritten on every row at each save, including rows the user
                // did not touch.
                valor.fecha = DateTime.Now;
                valor.idOperario = GlobalObject.UserData.Id;
                // sourceIcono is cleared on every row before the list is sent.
                valor.sourceIcono = null;
                // A captured photo is uploaded first, and the reference the service returns is
                // stored in foto, which is the field the save sends.
                if (valor.myMediaFile != null)
                {
                    string response = await _historicoCalidadService.uploadImage(valor.myMediaFile);
                    if (!string.IsNullOrEmpty(response))
                    {
                        valor.foto = response;
                    }
                    else
                    {
                        // When an upload fails, the save call is never reached. Rows before this
                        // one have already been stamped, and their media files cleared.
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        IsBusy = false;
                        HabilitarBotones = true;
                        return;
                    }
                }
                // Clearing the media file after a successful upload keeps a later save from
                // uploading the same photo again.
                valor.myMediaFile = null;
            }
            // The whole list is sent, not only the changed rows; a positive result means success.
            var response2 = await _historicoCalidadService.ValidarValoresCalidadHistorico(ListaHistoricoCotas);
            if (response2 > 0)
            {
                // As in handle_validarPadre, Aceptar is the alert's cancel button, so tapping it
                // leads on to closing the page.
                if (!await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar))
                {
                    IsBusy = false;
                    HabilitarBotones = true;
                    // On iOS only, volviendoAtras is sent through MessagingCenter before the modal
                    // page is popped.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        MessagingCenter.Send(this, "volviendoAtras");
                    }
                    // The pop is started without being awaited, so the method returns while the
                    // page is still closing.
                    Application.Current.MainPage.Navigation.PopModalAsync();
                    return;
                }
            }
            else
            {
                IsBusy = false;
                HabilitarBotones = true;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                return;
            }
        }
        /// <summary>
        /// Does the same preparation, upload and closing as handle_validarCotas but calls
        /// SetValoresCalidadHistorico instead of ValidarValoresCalidadHistorico. Any change to the
        /// stamping rules has to be made in both methods.
        /// </summary>
        private async void handle_guardarCotas()
        {
            IsBusy = true;
            HabilitarBotones = false;
            string observacion = await Application.Current.MainPage.DisplayPromptAsync(LangFile.observacionResponsable, "", LangFile.Aceptar, LangFile.Cancelar, null, 100, null, this.ObservacionResponsable);
            if (observacion == null)
            {
                IsBusy = false;
                HabilitarBotones = true;
                return;
            }
            foreach (GridTerceroHistoricoModel valor in ListaHistoricoCotas)
            {
                valor.observacionResponsable = observacion;
                if (valor.TipoValorBooleano)
                {
                    if (valor.Checkeado == true)
                    {
                        valor.medicionResponsable = "1";
                        valor.valorFueraLimites = false;
                    }
                    else if (valor.Checkeado == false)
                    {
                        valor.medicionResponsable = "0";
                        valor.valorFueraLimites = true;
                    }
                    else
                    {
                        valor.medicionResponsable = null;
                        valor.valorFueraLimites = false;
                    }
                }
                else
                {
                    if (valor.TipoValorNumerico)
                    {
                        if (!string.IsNullOrEmpty(valor.medicionResponsable))
                        {
                            if (double.Parse(valor.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture) >= valor.toleranciaMin && double.Parse(valor.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture) <= valor.toleranciaMax)
                            {
                                valor.valorFueraLimites = false;
                            }
                            else
                            {
                                valor.valorFueraLimites = true;
                            }
                        }
                    }
                }
                valor.fecha = DateTime.Now;
                valor.idOperario = GlobalObject.UserData.Id;
                valor.sourceIcono = null;
                // Same upload rule as in validation: an empty response aborts before the list is
                // saved.
                if (valor.myMediaFile != null)
                {
                    string response = await _historicoCalidadService.uploadImage(valor.myMediaFile);
                    if (!string.IsNullOrEmpty(response))
                    {
                        valor.foto = response;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        IsBusy = false;
                        HabilitarBotones = true;
                        return;
                    }
                }
                valor.myMediaFile = null;
            }
            // A positive result means the list was saved; the modal page then closes just as it
            // does after validation.
            var response2 = await _historicoCalidadService.SetValoresCalidadHistorico(ListaHistoricoCotas);
            if (response2 > 0)
            {
                if (!await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar))
                {
                    IsBusy = false;
                    HabilitarBotones = true;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        MessagingCenter.Send(this, "volviendoAtras");
                    }
                    Application.Current.MainPage.Navigation.PopModalAsync();
                    return;
                }
            }
            else
            {
                IsBusy = false;
                HabilitarBotones = true;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                return;
            }
        }
        /// <summary>
        /// Validates the selected piece rows that still have pending values, then reloads the piece
        /// list. ListaHistoricoPiezas must hold at least one row, because the operation id comes
        /// from its first row.
        /// </summary>
        private async void handle_validarPiezas()
        {
            IsBusy = true;
            HabilitarBotones = false;
            int idOFs_operacion = ListaHistoricoPiezas[0].idOFs_Operacion;
            List<GridSegundoHistoricoModel> listadoElementos = ListaHistoricoPiezas.Where(x => x.seleccionado == true).ToList();
            ObservableCollection<ModelValidacionPiezas> listaf = new ObservableCollection<ModelValidacionPiezas>();
            foreach (GridSegundoHistoricoModel elemento in listadoElementos)
            {
                // Selected rows whose sinValidar flag is false add nothing, so selecting only
                // validated rows ends in the error alert.
                if (elemento.sinValidar)
                {
                    String[] spearator = { "," };
                    // valores holds comma-separated integer ids, and each id becomes one record,
                    // so "12,15,18" yields three. Any part that is not an integer, including an
                    // empty one, throws in int.Parse.
                    String[] listaValoresIndividual = elemento.valores.Split(spearator, StringSplitOptions.None);
                    foreach (var item in listaValoresIndividual)
                    {
                        // The audit flag of each record is whether the row's pieza text contains
                        // "(A)".
                        ModelValidacionPiezas validacionPiezas = new ModelValidacionPiezas(elemento.frecuencia, idOFs_operacion, int.Parse(item), elemento.observacionResponsable, GlobalObject.UserData.Id, elemento.idMaquina, elemento.pieza.Contains("(A)"));
                        listaf.Add(validacionPiezas);
                    }
                }
            }
            // With nothing to send, the error alert is shown and the service is not called.
            if (listaf.Count > 0)
            {
                var response = await _historicoCalidadService.ValidarValoresCalidadHistoricoPiezas(listaf);
                if (response > 0)
                {
                    // Tapping Aceptar, the cancel button of this alert, leads to reloading this
                    // operation's piece list.
                    if (!await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar))
                    {
                        IsBusy = false;
                        HabilitarBotones = true;
                        // The reload is started without being awaited; it sets and clears the busy
                        // flags itself.
                        cargarDatosPiezas(idOFs_operacion);
                    }

                }
                else
                {
                    IsBusy = false;
                    HabilitarBotones = true;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                    return;
                }
            }
            else
            {
                IsBusy = false;
                HabilitarBotones = true;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                return;
            }
        }
        private async void handle_apartarPadre(GridInicialHistoricoModel item)
        {
            string respuesta = await Application.Current.MainPage.DisplayPromptAsync(LangFile.apartarPieza, LangFile.Observaciones, LangFile.Aceptar, LangFile.Cancelar);
            return;
        }
        private async void handle_achatarrarPadre(GridInicialHistoricoModel item)
        {
            string respuesta = await Application.Current.MainPage.DisplayPromptAsync(LangFile.achatarrarPieza, LangFile.Observaciones, LangFile.Aceptar, LangFile.Cancelar);
            return;
        }
        /// <summary>
        /// Resets both toggles and the search text, then reloads through handle_filtrar.
        /// </summary>
        private void handle_limpiarFiltro()
        {
            CorrectasToggle = false;
            IncorrectasToggle = false;
            PalabraBuscar = "";
            handle_filtrar();
        }
        /// <summary>
        /// Asks the service for the parent list with the current search text and IncorrectasToggle,
        /// and replaces ListaHistoricoPadre as a whole with the result.
        /// </summary>
        private async void handle_filtrar()
        {
            HabilitarBotones = false;
            IsBusy = true;
            ListaHistoricoPadre = await _historicoCalidadService.getHistoricoCalidadPadre(PalabraBuscar, IncorrectasToggle);
            IsBusy = false;
            HabilitarBotones = true;
        }
        /// <summary>
        /// Cycles a boolean row on a yes tap: null or false become true, and true goes back to
        /// null. Rows with editable false are ignored. Example: starting from null, Si gives true,
        /// Si again gives null, then No gives false.
        /// </summary>
        private void actualizarSi(GridTerceroHistoricoModel calidad)
        {
            if (calidad.editable == false)
            {
                return;
            }
            IsBusy = true;
            // The row is looked up again in ListaHistoricoCotas by idOFs_Operaciones_Valor, and
            // [0] throws if no row matches.
            GridTerceroHistoricoModel miGridSelected = ListaHistoricoCotas.Where<GridTerceroHistoricoModel>(x => x.idOFs_Operaciones_Valor == calidad.idOFs_Operaciones_Valor).ToList<GridTerceroHistoricoModel>()[0];
            // Records the current user as the one who last changed the row.
            miGridSelected.idOperario = GlobalObject.UserData.Id;
            if (miGridSelected.Checkeado == true)
            {
                miGridSelected.Checkeado = null;
            }
            else
            {
                miGridSelected.Checkeado = true;
            }
            IsBusy = false;
        }
        /// <summary>
        /// Mirror of actualizarSi for a no tap: null or true become false, and false goes back to
        /// null.
        /// </summary>
        private void actualizarNo(GridTerceroHistoricoModel calidad)
        {
            if (calidad.editable == false)
            {
                return;
            }
            IsBusy = true;
            GridTerceroHistoricoModel miGridSelected = ListaHistoricoCotas.Where<GridTerceroHistoricoModel>(x => x.idOFs_Operaciones_Valor == calidad.idOFs_Operaciones_Valor).ToList<GridTerceroHistoricoModel>()[0];
            miGridSelected.idOperario = GlobalObject.UserData.Id;
            if (miGridSelected.Checkeado == false)
            {
                miGridSelected.Checkeado = null;
            }
            else
            {
                miGridSelected.Checkeado = false;
            }
            IsBusy = false;

        }
        /// <summary>
        /// Copies the chosen idUtillajeNSerie from the message onto the matching row and records
        /// the user.
        /// </summary>
        private void cambioComboCheck(GridTerceroHistoricoModel calidad)
        {
            IsBusy = true;
            GridTerceroHistoricoModel miGridSelected = ListaHistoricoCotas.Where<GridTerceroHistoricoModel>(x => x.idOFs_Operaciones_Valor == calidad.idOFs_Operaciones_Valor).ToList<GridTerceroHistoricoModel>()[0];
            miGridSelected.idOperario = GlobalObject.UserData.Id;
            miGridSelected.idUtillajeNSerie = calidad.idUtillajeNSerie;
            IsBusy = false;
        }
        /// <summary>
        /// Runs when an entry is completed. It parses the typed value, recomputes every
        /// formula-derived row that uses this row, and colours the row by its tolerances. If
        /// parsing or the recomputation throws, the value is cleared and the dependent rows are
        /// recomputed with this row counted as 0.
        /// </summary>
        private void valueCompletedCheck(GridTerceroHistoricoModel modelo)
        {
            IsBusy = true;
            // The edited row is taken from ListaHistoricoCotas by id, so the object sent with the
            // message is not itself changed; [0] throws when no row matches.
            var valor = ListaHistoricoCotas.Where(x => x.idOFs_Operaciones_Valor == modelo.idOFs_Operaciones_Valor).ToList()[0];
            valor.idOperario = GlobalObject.UserData.Id;

            // resultado always gets a parsed value before any later use, so these first values
            // never reach a result.
            double? resultado = 0.0;
            try
            {
                resultado = new double?(0);
                // Commas become dots so that both decimal styles parse: "10,5" and "10.5" both
                // give 10.5. An empty or null value throws and goes to the catch.
                resultado = new double?(double.Parse(valor.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture));
                // Derived rows are recomputed only when the edited row's orden is a key of the
                // map.
                if (dictValoresFuncion.ContainsKey(valor.orden))
                {
                    foreach (GridTerceroHistoricoModel item in dictValoresFuncion[valor.orden])
                    {
                        double res = 0;
                        // funcion is read from its third character on and split on #. Each part
                        // starts with the single-digit orden of a source row, and every part
                        // except the last holds, at position 1, the operator applied to the next
                        // part. Evaluation runs strictly left to right, with no precedence.
                        string[] arregloOperaciones = item.funcion.Substring(2).Split('#');
                        for (int posiCota = 0; posiCota < arregloOperaciones.Length; posiCota++)
                        {
                            // The first part sets the starting value. The edited row contributes
                            // the newly parsed number, any other row its stored text, and an empty
                            // row counts as 0.
                            if (posiCota == 0)
                            {
                                string cota = arregloOperaciones[posiCota];
                                // Only one character is read, so orden values above 9 cannot be
                                // referenced in a formula.
                                int cota1ABuscar = int.Parse(cota[0] + "");
                                if (cota1ABuscar == valor.orden) //si la cota a buscar es la cota modificada.
                                {
                                    if (!string.IsNullOrEmpty(resultado.ToString()))
                                    {
                                        res = double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        res = 0;
                                    }
                                }
                                else //si la cota a buscar no es la cota modificada.
                                {
                                    // Every orden named in a formula must exist in
                                    // ListaHistoricoCotas. Otherwise Find returns null, reading
                                    // its value throws, and control goes to the catch.
                                    GridTerceroHistoricoModel cotaBuscadaLista = ListaHistoricoCotas.ToList().Find(p => p.orden == cota1ABuscar);
                                    if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                    {
                                        res = double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        res = 0;
                                    }
                                }
                            }
                            else
                            {
                                string cota = arregloOperaciones[posiCota];
                                // The operator comes from the previous part. For parts "1-", "2*"
                                // and "3" with values 10, 2 and 3, the result is (10 - 2) * 3 =
                                // 24, not 10 - 6.
                                string signo = arregloOperaciones[posiCota - 1][1] + "";
                                int cota1ABuscar = int.Parse(cota[0] + "");
                                if (cota1ABuscar == valor.orden) //si la cota a buscar es la cota modificada.
                                {
                                    // For the edited row, the parsed resultado is applied with the
                                    // operator. An operator other than -, +, * or / leaves the
                                    // running value unchanged.
                                    switch (signo.ToString())
                                    {
                                        case "-":
                                            if (!string.IsNullOrEmpty(resultado.ToString()))
                                            {
                                                res = res - double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res = res - double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "+":
                                            if (!string.IsNullOrEmpty(resultado.ToString()))
                                            {
                                                res = res + double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res = res + double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "*":
                                            if (!string.IsNullOrEmpty(resultado.ToString()))
                                            {
                                                res = res * double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res = res * double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "/":
                                            if (!string.IsNullOrEmpty(resultado.ToString()))
                                            {
                                                res = res / double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res = res / double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else //si la cota a buscar no es la cota modificada.
                                {
                                    // Other source rows are applied with their stored text, and an
                                    // empty one counts as 0. Dividing by such a 0 gives infinity
                                    // or NaN rather than an exception.
                                    GridTerceroHistoricoModel cotaBuscadaLista = ListaHistoricoCotas.ToList().Find(p => p.orden == cota1ABuscar);
                                    switch (signo.ToString())
                                    {
                                        case "-":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res - double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res - double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "+":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res + double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res + double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "*":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res * double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res * double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "/":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res / double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res / double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                }
                            }
                        }

                        // The result is written as text, with any comma turned into a dot. Setting
                        // a derived row here does not run this method for that row, so formulas
                        // that use a derived row only see its new value when one of their own
                        // sources is edited next.
                        item.medicionResponsable = res.ToString().Replace(',', '.');
                    }
                }
                // Tolerances go to text and back to double with the comma replaced, so they
                // compare as plain numbers in any culture.
                double tolMin = double.Parse(valor.toleranciaMin.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                double tolMax = double.Parse(valor.toleranciaMax.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

                // Colouring: a value within the inclusive range gets no colour; outside it, a
                // non-critical row turns orange and a critical row red. Example: 10.5 against 9.8
                // to 10.2 on a critical row sets only pintarRojo.
                if (resultado == null)
                {
                    valor.pintarRojo = false;
                    valor.pintarNaranja = false;
                    valor.medicionResponsable = resultado + "";
                }
                else if ((resultado >= tolMin) && (resultado <= tolMax))
                {
                    valor.pintarRojo = false;
                    valor.pintarNaranja = false;
                    valor.medicionResponsable = resultado + "";
                }
                else if ((!valor.critico))
                {
                    valor.pintarRojo = false;
                    valor.pintarNaranja = true;
                    valor.medicionResponsable = resultado + "";

                }
                else
                {
                    valor.pintarRojo = true;
                    valor.pintarNaranja = false;
                    valor.medicionResponsable = resultado + "";

                }
                // The stored text is rewritten from the parsed number in the current culture.
                // "10.50" comes back as 10.5, or as 10,5 where the culture uses a comma.
                valor.medicionResponsable = resultado + "";
            }
            catch (Exception ex)
            {
                // On this failure path the typed text is cleared, and the pintar flags keep their
                // previous values.
                valor.medicionResponsable = "";
                // Dependent rows are recomputed with the edited row counted as 0, using the same
                // left-to-right evaluation as above.
                if (dictValoresFuncion.ContainsKey(valor.orden))
                {
                    foreach (GridTerceroHistoricoModel item in dictValoresFuncion[valor.orden])
                    {
                        double res = 0;
                        string[] arregloOperaciones = item.funcion.Substring(2).Split('#');
                        for (int posiCota = 0; posiCota < arregloOperaciones.Length; posiCota++)
                        {
                            if (posiCota == 0)
                            {
                                string cota = arregloOperaciones[posiCota];
                                int cota1ABuscar = int.Parse(cota[0] + "");
                                if (cota1ABuscar == valor.orden) //si la cota a buscar es la cota modificada.
                                {
                                    if (!string.IsNullOrEmpty(0.0.ToString()))
                                    {
                                        res = double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        res = 0;
                                    }
                                }
                                else //si la cota a buscar no es la cota modificada.
                                {
                                    GridTerceroHistoricoModel cotaBuscadaLista = ListaHistoricoCotas.ToList().Find(p => p.orden == cota1ABuscar);
                                    if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                    {
                                        res = double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        res = 0;
                                    }
                                }
                            }
                            else
                            {
                                string cota = arregloOperaciones[posiCota];
                                string signo = arregloOperaciones[posiCota - 1][1] + "";
                                int cota1ABuscar = int.Parse(cota[0] + "");
                                if (cota1ABuscar == valor.orden) //si la cota a buscar es la cota modificada.
                                {
                                    switch (signo.ToString())
                                    {
                                        case "-":
                                            if (!string.IsNullOrEmpty(0.0.ToString()))
                                            {
                                                res -= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "+":
                                            if (!string.IsNullOrEmpty(0.0.ToString()))
                                            {
                                                res += double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res += double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "*":
                                            if (!string.IsNullOrEmpty(0.0.ToString()))
                                            {
                                                res *= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "/":
                                            if (!string.IsNullOrEmpty(0.0.ToString()))
                                            {
                                                res /= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else //si la cota a buscar no es la cota modificada.
                                {
                                    GridTerceroHistoricoModel cotaBuscadaLista = ListaHistoricoCotas.ToList().Find(p => p.orden == cota1ABuscar);
                                    switch (signo.ToString())
                                    {
                                        case "-":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res - double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res - double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "+":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res + double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res + double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "*":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res * double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res * double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "/":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res / double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res / double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                }
                            }
                        }

                        item.medicionResponsable = res.ToString().Replace(',', '.');
                    }
                }
            }
            // Writing the row back to its own index makes the ObservableCollection raise a replace
            // notification, so bound grids redraw it. valueFocusOutCheck does not do this.
            int posicionCotaModificada = ListaHistoricoCotas.IndexOf(valor);
            if (posicionCotaModificada != -1)
            {
                ListaHistoricoCotas[posicionCotaModificada] = valor;
            }


            IsBusy = false;
        }
        /// <summary>
        /// Does the same parsing, recomputation and colouring as valueCompletedCheck, run when the
        /// entry loses focus. Unlike that method, it does not write the row back into
        /// ListaHistoricoCotas afterwards.
        /// </summary>
        private void valueFocusOutCheck(GridTerceroHistoricoModel modelo)
        {
            IsBusy = true;
            // Same lookup by id as in valueCompletedCheck; [0] throws when no row matches.
            var valor = ListaHistoricoCotas.Where(x => x.idOFs_Operaciones_Valor == modelo.idOFs_Operaciones_Valor).ToList()[0];
            valor.idOperario = GlobalObject.UserData.Id;

            try
            {
                double? resultado = new double?(0);
                // A value that does not parse, including an empty one, jumps to the catch, which
                // clears it and recomputes the dependent rows with 0.
                resultado = new double?(double.Parse(valor.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture));
                if (dictValoresFuncion.ContainsKey(valor.orden))
                {
                    foreach (GridTerceroHistoricoModel item in dictValoresFuncion[valor.orden])
                    {
                        double res = 0;
                        // Same formula format as in valueCompletedCheck: the two leading
                        // characters are skipped, the parts are split on #, each with its digit
                        // first and its operator second.
                        string[] arregloOperaciones = item.funcion.Substring(2).Split('#');
                        for (int posiCota = 0; posiCota < arregloOperaciones.Length; posiCota++)
                        {
                            if (posiCota == 0)
                            {
                                string cota = arregloOperaciones[posiCota];
                                int cota1ABuscar = int.Parse(cota[0] + "");
                                if (cota1ABuscar == valor.orden) //si la cota a buscar es la cota modificada.
                                {
                                    if (!string.IsNullOrEmpty(resultado.ToString()))
                                    {
                                        res = double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        res = 0;
                                    }
                                }
                                else //si la cota a buscar no es la cota modificada.
                                {
                                    GridTerceroHistoricoModel cotaBuscadaLista = ListaHistoricoCotas.ToList().Find(p => p.orden == cota1ABuscar);
                                    if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                    {
                                        res = double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        res = 0;
                                    }
                                }
                            }
                            else
                            {
                                string cota = arregloOperaciones[posiCota];
                                string signo = arregloOperaciones[posiCota - 1][1] + "";
                                int cota1ABuscar = int.Parse(cota[0] + "");
                                if (cota1ABuscar == valor.orden) //si la cota a buscar es la cota modificada.
                                {
                                    switch (signo.ToString())
                                    {
                                        case "-":
                                            if (!string.IsNullOrEmpty(resultado.ToString()))
                                            {
                                                res -= double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "+":
                                            if (!string.IsNullOrEmpty(resultado.ToString()))
                                            {
                                                res += double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res += double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "*":
                                            if (!string.IsNullOrEmpty(resultado.ToString()))
                                            {
                                                res *= double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "/":
                                            if (!string.IsNullOrEmpty(resultado.ToString()))
                                            {
                                                res /= double.Parse(resultado.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else //si la cota a buscar no es la cota modificada.
                                {
                                    GridTerceroHistoricoModel cotaBuscadaLista = ListaHistoricoCotas.ToList().Find(p => p.orden == cota1ABuscar);
                                    switch (signo.ToString())
                                    {
                                        case "-":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res - double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res - double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "+":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res + double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res + double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "*":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res * double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res * double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "/":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res / double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res / double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                }
                            }
                        }

                        item.medicionResponsable = res.ToString().Replace(',', '.');
                    }
                }
                // Tolerance colouring follows the same rule as in valueCompletedCheck.
                double tolMin = double.Parse(valor.toleranciaMin.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                double tolMax = double.Parse(valor.toleranciaMax.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

                if (resultado == null)
                {
                    valor.pintarRojo = false;
                    valor.pintarNaranja = false;
                    valor.medicionResponsable = resultado + "";
                }
                else if ((resultado >= tolMin) && (resultado <= tolMax))
                {
                    valor.pintarRojo = false;
                    valor.pintarNaranja = false;
                    valor.medicionResponsable = resultado + "";
                }
                else if ((!valor.critico))
                {
                    valor.pintarRojo = false;
                    valor.pintarNaranja = true;
                    valor.medicionResponsable = resultado + "";

                }
                else
                {
                    valor.pintarRojo = true;
                    valor.pintarNaranja = false;
                    valor.medicionResponsable = resultado + "";

                }
                // Rewritten in the current culture's form, as in valueCompletedCheck.
                valor.medicionResponsable = resultado + "";

            }
            catch (Exception ex)
            {
                // Failure path as in valueCompletedCheck: the value is cleared, the colours are
                // kept and the dependent rows are recomputed with 0.
                valor.medicionResponsable = "";
                if (dictValoresFuncion.ContainsKey(valor.orden))
                {
                    foreach (GridTerceroHistoricoModel item in dictValoresFuncion[valor.orden])
                    {
                        double res = 0;
                        string[] arregloOperaciones = item.funcion.Substring(2).Split('#');
                        for (int posiCota = 0; posiCota < arregloOperaciones.Length; posiCota++)
                        {
                            if (posiCota == 0)
                            {
                                string cota = arregloOperaciones[posiCota];
                                int cota1ABuscar = int.Parse(cota[0] + "");
                                if (cota1ABuscar == valor.orden) //si la cota a buscar es la cota modificada.
                                {
                                    if (!string.IsNullOrEmpty(0.0.ToString()))
                                    {
                                        res = double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        res = 0;
                                    }
                                }
                                else //si la cota a buscar no es la cota modificada.
                                {
                                    GridTerceroHistoricoModel cotaBuscadaLista = ListaHistoricoCotas.ToList().Find(p => p.orden == cota1ABuscar);
                                    if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                    {
                                        res = double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        res = 0;
                                    }
                                }
                            }
                            else
                            {
                                string cota = arregloOperaciones[posiCota];
                                string signo = arregloOperaciones[posiCota - 1][1] + "";
                                int cota1ABuscar = int.Parse(cota[0] + "");
                                if (cota1ABuscar == valor.orden) //si la cota a buscar es la cota modificada.
                                {
                                    switch (signo.ToString())
                                    {
                                        case "-":
                                            if (!string.IsNullOrEmpty(0.0.ToString()))
                                            {
                                                res -= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "+":
                                            if (!string.IsNullOrEmpty(0.0.ToString()))
                                            {
                                                res += double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res += double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "*":
                                            if (!string.IsNullOrEmpty(0.0.ToString()))
                                            {
                                                res *= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "/":
                                            if (!string.IsNullOrEmpty(0.0.ToString()))
                                            {
                                                res /= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                res /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else //si la cota a buscar no es la cota modificada.
                                {
                                    GridTerceroHistoricoModel cotaBuscadaLista = ListaHistoricoCotas.ToList().Find(p => p.orden == cota1ABuscar);
                                    switch (signo.ToString())
                                    {
                                        case "-":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res - double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res - double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "+":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res + double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res + double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "*":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res * double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res * double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        case "/":
                                            if (!string.IsNullOrEmpty(cotaBuscadaLista.medicionResponsable))
                                            {
                                                res = res / double.Parse(cotaBuscadaLista.medicionResponsable.Replace(',', '.'), CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                res = res / double.Parse("0.0", CultureInfo.InvariantCulture);
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                }
                            }
                        }

                        item.medicionResponsable = res.ToString().Replace(',', '.');
                    }
                }
            }
            IsBusy = false;
        }
        /// <summary>
        /// Opens the audit popup. When the piece rows involve more than one machine, the user picks
        /// a machine first; otherwise the piece step opens at once for the only machine. At least
        /// one piece row is needed, since the single-machine branch reads the first row of the
        /// first group.
        /// </summary>
        void auditoria_click()
        {
            //Obtenemos el nº de maquinas.
            PopUpElegirPiezas = true;
            FilterGridEntryMaquinas_text = "";
            FilterGridEntryPiezas_text = "";

            // GroupBy is deferred, so each later ToList or Count regroups the collection instance
            // that ListaHistoricoPiezas held at this moment, even after cargarDatosPiezas assigns
            // a new one.
            listaAgrupadaMaquinas = ListaHistoricoPiezas.GroupBy(x => x.idMaquina);
            // One group or fewer leads straight to the piece step.
            if (listaAgrupadaMaquinas.ToList().Count > 1)
            {

                //Si durante el proceso el operario ha indicado 2 maquinas, le mostramos un grid de maquinas para preguntar con cual desea registrar
                MostrarGridMaquinas = true;
                MostrarGridPiezas = false;
                // The visible and full lists are both rebuilt, so selections from an earlier run
                // of the popup are not carried over.
                GridMaquinasModal = new ObservableCollection<dataMaquinaModalHistoricoCalidad>();
                GridPiezasModal = new ObservableCollection<dataNuevaPieza>();
                dataGridMaquinasGlobal = new ObservableCollection<dataMaquinaModalHistoricoCalidad>();
                dataGridPiezasGlobal = new ObservableCollection<dataNuevaPieza>();
                foreach (var item in listaAgrupadaMaquinas.ToList())
                {
                    // One machine entry per group, named and identified from the group's first
                    // row.
                    dataMaquinaModalHistoricoCalidad vacio = new dataMaquinaModalHistoricoCalidad(item.ToList()[0].nombreMaquina, item.ToList()[0].idMaquina);
                    GridMaquinasModal.Add(vacio);
                    dataGridMaquinasGlobal.Add(vacio);
                }
            }
            else
            {
                //En el caso de solo tener 1 maquina saltamos al grid de piezas
                MostrarGridMaquinas = false;
                MostrarGridPiezas = true;
                FilterGridEntryPiezas_text = "";
                GridPiezasModal = new ObservableCollection<dataNuevaPieza>();
                dataGridPiezasGlobal = new ObservableCollection<dataNuevaPieza>();
                // The first row of the only group supplies the operation, the machine and the
                // piece count.
                GridSegundoHistoricoModel elemento = listaAgrupadaMaquinas.ToList()[0].ToList()[0];
                // The count is the part after the slash once the LangFile.Pieza prefix and the
                // audit mark are removed. For LangFile.Pieza followed by " 3/5(A)", it is 5. Text
                // without a slash throws.
                int cantidad = int.Parse(elemento.pieza.Replace(LangFile.Pieza + " ", "").Replace("(A)", "").Split('/')[1]);
                // Piece numbers run from 1 to the count inclusive; a count of 0 gives an empty
                // grid.
                for (int i = 1; i <= cantidad; i++)
                {
                    dataNuevaPieza vacio = new dataNuevaPieza(i, elemento.idOFs_Operacion, elemento.idMaquina, LangFile.Pieza + " " + i.ToString());
                    GridPiezasModal.Add(vacio);
                    dataGridPiezasGlobal.Add(vacio);
                }
            }
        }
        /// <summary>
        /// Back button of the audit popup. It closes the popup on the machine step or when there is
        /// only one machine; otherwise it returns from the piece step to the machine step.
        /// </summary>
        void gridPiezas_Cancelar_Clicked()
        {
            if (MostrarGridMaquinas || listaAgrupadaMaquinas.Count() <= 1)
            { PopUpElegirPiezas = false; }
            else
            {
                MostrarGridPiezas = false;
                MostrarGridMaquinas = true;
                // The full machine list is shown again and its selected machine is unmarked. First
                // throws if none is marked, but one is marked whenever the piece step was reached
                // through Aceptar.
                GridMaquinasModal = dataGridMaquinasGlobal;
                GridMaquinasModal.First(x => x.seleccionado == true).seleccionado = false;
                FilterGridEntryMaquinas_text = "";
            }
        }
        /// <summary>
        /// Forward button of the audit popup. From the machine step it builds the piece list of the
        /// selected machine; from the piece step it registers the audit for the selected piece and
        /// opens a measurement page for it.
        /// </summary>
        async void gridPiezas_Aceptar_Clicked()
        {
            if (MostrarGridMaquinas)
            {
                //Si estamos en la seleccion de maquina, le mostramos las piezas.
                MostrarGridMaquinas = false;
                MostrarGridPiezas = true;
                FilterGridEntryPiezas_text = "";
                GridPiezasModal = new ObservableCollection<dataNuevaPieza>();
                // A machine must be selected; First throws otherwise.
                dataMaquinaModalHistoricoCalidad maquina = GridMaquinasModal.First(x => x.seleccionado == true);
                // The group whose key matches the machine id supplies the first row, and its count
                // is parsed the same way as in auditoria_click.
                GridSegundoHistoricoModel elemento = listaAgrupadaMaquinas.ToList().Find(x => x.Key == maquina.id).ToList()[0];
                int cantidad = int.Parse(elemento.pieza.Replace(LangFile.Pieza + " ", "").Replace("(A)", "").Split('/')[1]);
                for (int i = 1; i <= cantidad; i++)
                {
                    dataNuevaPieza vacio = new dataNuevaPieza(i, elemento.idOFs_Operacion, maquina.id, LangFile.Pieza + " " + i.ToString());
                    GridPiezasModal.Add(vacio);
                    // Pieces are appended to dataGridPiezasGlobal, which auditoria_click emptied
                    // when the popup opened.
                    dataGridPiezasGlobal.Add(vacio);
                }
            }
            else
            {
                // The popup closes before the service calls start.
                PopUpElegirPiezas = false;
                //Si estamos en la seleccion de las piezas insertamos en la operacion el valor de auditoria y abrimos la calidad partiendo de los valores que nos devuelva la primera opcion.
                dataNuevaPieza pieza = GridPiezasModal.First(x => x.seleccionado == true);
                // The selected piece must exist, since First throws otherwise. The service returns
                // the value records created for the audit, and their valor_id values are joined
                // with commas: ids 41, 42 and 43 become "41,42,43".
                ObservableCollection<valoresRecibidos> valoresnuevos = await _historicoCalidadService.SetValoresAuditoriaHistorico(pieza);
                string valoresParseados = String.Join(",", valoresnuevos.Select(x => x.valor_id.ToString()).ToList());
                //Volvemos a cargar los datosde la pieza
                await this.cargarDatosPiezas(pieza.idOfs_Operacion);
                // The two loads are awaited in order, so the piece list is fresh before the audit
                // row is searched for. The cotas load passes an empty observation and esAuditoria
                // true.
                await this.cargarDatosCotas(pieza.idOfs_Operacion, valoresParseados, pieza.frecuencia, "", pieza.idMaquina, true);
                // A 300 ms pause follows the loads, before the lookup.
                await Task.Delay(300);
                // The audit row is the piece row with the same frecuencia and machine whose pieza
                // text carries (A). The lookup must find such a row, since its validadas flag is
                // read next.
                GridSegundoHistoricoModel itemSeleccionadoEnPiezas = ListaHistoricoPiezas.FirstOrDefault(x => (pieza.frecuencia == x.frecuencia) && (pieza.idMaquina == x.idMaquina) && (x.pieza.Contains("(A)")));
                // Una vez cargados los datos, seleccionamos el elemento de ListaHistoricoPiezas que sea la pieza
                CalidadHistorico_cotas calidad = new CalidadHistorico_cotas(pieza.idOfs_Operacion, valoresParseados, pieza.frecuencia, this, "", !itemSeleccionadoEnPiezas.validadas);
                // The new page receives this same view model instance and the negated validadas
                // flag of the audit row, and is shown modally with a navigation bar.
                NavigationPage.SetHasNavigationBar(calidad, true);
                // Awaited so that the method ends only after the page has been pushed.
                await Application.Current.MainPage.Navigation.PushModalAsync(calidad);
            }
        }
        /// <summary>
        /// Pops the current modal page without animation.
        /// </summary>
        private async void Back()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
        /// <summary>
        /// Photo cell tap: shows the stored or captured photo in the popup, or opens the camera
        /// when the row has none. Rows with editable false are ignored.
        /// </summary>
        async void handle_image_click(GridTerceroHistoricoModel elemento)
        {
            if (elemento.editable == false)
            {
                return;
            }
            // A photo stored on the server that has not been replaced locally is downloaded as
            // base64 into foto64 before display.
            if (!string.IsNullOrEmpty(elemento.foto) && elemento.myMediaFile == null)
            {
                var response = await _historicoCalidadService.solicitarImagenHistoricoCalidad(elemento.foto);
                elemento.foto64 = response;
            }

            if (!string.IsNullOrEmpty(elemento.foto64) || elemento.myMediaFile != null)
            {
                // foto64 is decoded here; FotoCamara also fills foto64 whenever it sets a captured
                // media file.
                byte[] data = Convert.FromBase64String(elemento.foto64);
                // The factory creates a fresh MemoryStream over the same bytes each time the image
                // source is read.
                ImagenPopUp = ImageSource.FromStream(() => new System.IO.MemoryStream(data));
                AbrirPopUpFoto = true;
                // Remembered for the replace and delete buttons of the popup.
                this.valorCalidadSeleccionadoModal = elemento;
            }
            else
            {
                // A row with neither a stored nor a captured photo goes straight to the camera.
                this.FotoCamara(elemento);
            }
        }
        /// <summary>
        /// Hides the photo popup without changing the row.
        /// </summary>
        private void cerrarFotoOperacion()
        {
            AbrirPopUpFoto = false;
        }
        /// <summary>
        /// Row whose photo the popup is showing. handle_image_click sets it, and the replace and
        /// delete buttons use it.
        /// </summary>
        GridTerceroHistoricoModel valorCalidadSeleccionadoModal = null;
        bool validada = false;
        /// <summary>
        /// Closes the popup and takes a new photo for the same row. The new capture replaces the
        /// media file and foto64, and the old foto reference stays until the next save uploads the
        /// new photo.
        /// </summary>
        private void Btn_Reemplazar_Foto()
        {
            AbrirPopUpFoto = false;
            this.FotoCamara(valorCalidadSeleccionadoModal);
        }
        /// <summary>
        /// Clears the local capture, the stored reference and the base64 text, so the next save
        /// sends the row without a photo, and records the user.
        /// </summary>
        private void Btn_Eliminar_Foto()
        {
            valorCalidadSeleccionadoModal.myMediaFile = null;
            valorCalidadSeleccionadoModal.foto = "";
            valorCalidadSeleccionadoModal.foto64 = "";
            valorCalidadSeleccionadoModal.idOperario = GlobalObject.UserData.Id;
            AbrirPopUpFoto = false;
        }
        /// <summary>
        /// Takes a photo for a row and keeps both the media file, which is uploaded at save time,
        /// and its base64 text, which is used for display.
        /// </summary>
        async void FotoCamara(GridTerceroHistoricoModel elemento)
        {
            // The media plugin is initialised before every use.
            await CrossMedia.Current.Initialize();

            // Stops with a message when there is no camera or taking photos is not supported.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.mensaje, "El dispositivo no soporta esta función ", "Ok");
                return;
            }
            // The result is assigned straight to the row, so cancelling the camera leaves
            // myMediaFile null while any earlier foto64 stays.
            elemento.myMediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Sample",
                Name = "myImage.jpg",
            });

            // When no photo was taken, nothing else changes.
            if (elemento.myMediaFile == null)
            {
                return;
            }
            Stream stream = elemento.myMediaFile.GetStream();
            // The whole file is read into a buffer sized from the stream length.
            byte[] bytes = new byte[stream.Length];
            await stream.ReadAsync(bytes, 0, (int)stream.Length);
            // foto64 is what handle_image_click decodes for the popup.
            elemento.foto64 = Convert.ToBase64String(bytes);
            elemento.idOperario = GlobalObject.UserData.Id;
        }

        //Atributos auditoria
        ObservableCollection<dataNuevaPieza> dataGridPiezasGlobal;
        /// <summary>
        /// Full, unfiltered machine and piece lists of the audit popup. The filter messages rebuild
        /// the visible lists from these.
        /// </summary>
        ObservableCollection<dataMaquinaModalHistoricoCalidad> dataGridMaquinasGlobal;
        /// <summary>
        /// Piece rows grouped by idMaquina and kept between the popup steps, so Aceptar and
        /// Cancelar can find the chosen machine's rows and the number of machines.
        /// </summary>
        IEnumerable<IGrouping<int, GridSegundoHistoricoModel>> listaAgrupadaMaquinas;

    }
}
