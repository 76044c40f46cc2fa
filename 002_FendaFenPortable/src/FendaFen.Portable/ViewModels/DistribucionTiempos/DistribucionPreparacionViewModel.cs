using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models.DistribucionTiempos;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.ViewModels.Planificado;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;


namespace FendaFen.Portable.ViewModels.DistribucionTiempos
{
    /// <summary>
    /// Para controlar todo lo relacionado con distribuir el tiempo de un preparación y asignar un OF en una máquina.
    /// </summary>
    public class DistribucionPreparacionViewModel : BaseModel, MaquinaModel
    {
        //Precargamos los datos por defecto de la operación
        private DistribucionTiemposModel selectedOperacion = new DistribucionTiemposModel();

        #region DatosPorDefecto
        /// <summary>
        /// Template for the trailing blank row. Its empty orden is what the checks in this class
        /// use to tell the add-slot apart from real rows, and idOperacion -1 marks it as having no
        /// operation. Grid rows are made from it through Copy, and CEditar replaces it with what
        /// Copy returns for a tapped blank row.
        /// </summary>
        private DistribucionTiemposModel datosPorDefecto =
            new DistribucionTiemposModel() 
            { 
                orden = "",
                numeroOF = "",
                nombreCliente = "",
                nombrePieza = "",
                nombreOperacion = "",
                refOFPrimeraLinea = "",
                refOFSegundaLinea = "",
                nSerie = "",
                colada = "",
                lote = "",
                porcentaje_editable = false,
                idOperacion = -1,
                index = 0
            };   
        #endregion

        /// <summary>
        /// Machine passed to the constructor. Its ids, counters, flags such as puestoOffline and
        /// distribuirTiempoOperacion, and its HP serial, heat and lot values feed the service calls
        /// below.
        /// </summary>
        private DatosMaquina maquinaActual;
        /// <summary>
        /// Built with this view model in the constructor. It is used to clear the foreground flag
        /// on Back and to open the quality screen after finishing.
        /// </summary>
        public readonly NavegacionMaquina navegacion;

        /// <summary>
        /// Each view model creates its own service instances and keeps them for its lifetime.
        /// </summary>
        private MaquinaService _maquinaService = new MaquinaService();
        private OperacionesService _operacionesService = new OperacionesService();
        private PaletizadoService _paletizadoService = new PaletizadoService();
        private Planificado_AsignarOFService _planificado_AsignarOFService = new Planificado_AsignarOFService();
        private CalidadService _calidadService = new CalidadService();

        #region Getters && Setters
        /// <summary>
        /// Set to true while data loads and while the confirm actions run.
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
        private bool _isBusy;

        /// <summary>
        /// When true, cargarDatos loads the stored distribution for finishing the setup instead of
        /// building rows, and no blank add-row is appended.
        /// </summary>
        public bool Terminar
        {
            get { return _terminar; }
            set 
            { 
                _terminar = value;
                OnPropertyChanged("Terminar");
            }
        }
        private bool _terminar;

        /// <summary>
        /// When not finishing, chooses between a row prefilled from the machine (false) and an
        /// empty placeholder row (true). In Aceptar it chooses between AsignarPreparacion and
        /// AsignarOperaciones.
        /// </summary>
        public bool AsignarOperacion
        {
            get { return _asignarOperacion; }
            set 
            {
                _asignarOperacion = value;
                OnPropertyChanged("AsignarOperacion");
            }
        }
        private bool _asignarOperacion;

        /// <summary>
        /// When true, finished quantities are handled as totals. cargarDatos seeds
        /// cantidadTerminada with the manual counter, and TerminarPreparacion subtracts that
        /// counter again before saving, so only the difference is sent.
        /// </summary>
        public bool ImputarCantidadesTotales
        {
            get { return _imputarCantidadesTotales; }
            set 
            { 
                _imputarCantidadesTotales = value;
                OnPropertyChanged("ImputarCantidadesTotales");
            }
        }
        private bool _imputarCantidadesTotales;

        /// <summary>
        /// Read from the appLimitarTerminadasSuperiorAPlanificadas app property in the constructor
        /// and exposed with change notification.
        /// </summary>
        public bool LimitarCantidades
        {
            get { return _limitarCantidades; }
            set 
            { 
                _limitarCantidades = value;
                OnPropertyChanged("LimitarCantidades");
            }
        }
        private bool _limitarCantidades;

        /// <summary>
        /// Rows bound to the distribution grid. Each row's index equals its position, and numbered
        /// rows carry orden equal to position plus one, which eliminarFila relies on when it
        /// removes by orden.
        /// </summary>
        public ObservableCollection<DistribucionTiemposModel> GridAsignacionMultiple
        {
            get { return _gridAsignacionMultiple; }
            set
            {                
                _gridAsignacionMultiple = value;
                OnPropertyChanged("GridAsignacionMultiple");          
            }
        }
        private ObservableCollection<DistribucionTiemposModel> _gridAsignacionMultiple;

        //Para ir atrás en la navegación
        public ICommand BackCommand
        {
            get
            {
                // Each read of these command properties returns a new Command instance wrapping
                // the handler.
                return new Command(() =>
                {                    
                    Back();
                });
            }
        }

        //Para aceptar la configuración del grid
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

        public ICommand CAceptarTerminar
        {
            get
            {
                return new Command(() =>
                {
                    TerminarPreparacion();
                });
            }
        }

        public ICommand CEditar
        {
            get
            {
                return new Command<DistribucionTiemposModel>((DistribucionTiemposModel fila) =>
                {
                    // A row with an empty orden is the blank add-slot, so datosPorDefecto is
                    // replaced with what Copy returns for it before the row becomes the target.
                    // Filled rows are simply targeted for overwrite.
                    if (string.IsNullOrEmpty(fila.orden))
                    {
                        datosPorDefecto = datosPorDefecto.Copy(fila);
                        selectedOperacion = fila;
                    }
                    else
                        selectedOperacion = fila;

                    // The grid does not change here. It changes only when a selection message
                    // arrives and actualizarGrid writes into selectedOperacion.
                    navegarAsignarOF();
                });
            }
        }

        public ICommand CEliminar
        {
            get
            {
                return new Command<DistribucionTiemposModel>((DistribucionTiemposModel fila) =>
                {                    
                    // eliminarFila ignores rows without orden, so the blank add-slot cannot be
                    // removed.
                    eliminarFila(fila);
                });
            }
        }
        #endregion

        #region CONSTRUCTOR && INIT
        public DistribucionPreparacionViewModel(DatosMaquina maquina, bool terminar, bool esPaletizado, bool asignarOperacion)
        {
            // IsBusy stays true until cargarDatos finishes or fails. Because cargarDatos is async
            // void, the constructor does not wait for it.
            IsBusy = true;
            
            navegacion = new NavegacionMaquina(maquina, this);

            maquinaActual = maquina;
            Terminar = terminar;
            AsignarOperacion = asignarOperacion;

            // These Properties entries are read with the indexer, so a key that was never stored
            // throws during construction.
            ImputarCantidadesTotales = Convert.ToBoolean(
                                         Application.Current.Properties["imputarCantidadesTotales"]);
            LimitarCantidades = Convert.ToBoolean(
                                         Application.Current.Properties["appLimitarTerminadasSuperiorAPlanificadas"]);

            // Value 1 selects the equal-split rule in actualizarPorcentajes, and only then is the
            // percentage of new blank rows editable.
            if (Convert.ToInt32(Application.Current.Properties["idDistribucionTiempoPreparacion"]) == 1)
                datosPorDefecto.porcentaje_editable = true;

            // cargarDatos runs synchronously up to its first await. In the branches that call a
            // service, the subscriptions below are therefore registered before the grid is loaded.
            cargarDatos();
            subscribers();
        }

        public async void onAppearing()
        {
        }
        #endregion

        /// <summary>
        /// Builds the grid for the current mode. Finishing loads the stored distribution with
        /// counters. Otherwise a palletising machine loads its rows from PaletizadoService, and any
        /// other machine gets one row from the machine or an empty placeholder, depending on
        /// AsignarOperacion. On success, every case sends configurarColumnas.
        /// </summary>
        private async void cargarDatos()
        {
            try
            {
                if (Terminar == false)
                {
                    if (maquinaActual.idSistemaDePaletizado <= 0)
                    {
                        if (AsignarOperacion == false)
                        {
                            DistribucionTiemposModel operacion = new DistribucionTiemposModel();

                            //Añadimos la operaciones a la distribución
                            operacion.orden = "1";
                            operacion.numeroOF = maquinaActual._OF;
                            operacion.nombreCliente = maquinaActual.nombreCliente;
                            operacion.nombrePieza = maquinaActual.nombrePieza;
                            operacion.nombreOperacion = maquinaActual.nombreOperacion;
                            operacion.refOFPrimeraLinea = operacion.numeroOF + " - " + operacion.nombreCliente;
                            operacion.refOFSegundaLinea = operacion.nombrePieza + " - " + operacion.nombreOperacion;
                            operacion.nSerie = maquinaActual.numeroSerieHP;
                            operacion.colada = maquinaActual.coladaHP;
                            operacion.lote = maquinaActual.loteHP;
                            operacion.nSerie_visible = true;
                            // A serial, heat or lot value that is empty or a single dash hides
                            // that column for the row. The same rule is repeated for each row
                            // source except the finishing load, which only checks nSerie for
                            // emptiness.
                            if (string.IsNullOrEmpty(operacion.nSerie) || operacion.nSerie.Equals("-"))
                            { operacion.nSerie_visible = false; }
                            operacion.colada_visible = true;
                            if (string.IsNullOrEmpty(operacion.colada) || operacion.colada.Equals("-"))
                            { operacion.colada_visible = false; }
                            operacion.lote_visible = true;
                            if (string.IsNullOrEmpty(operacion.lote) || operacion.lote.Equals("-"))
                            { operacion.lote_visible = false; }
                            operacion.porcentaje_editable = false;
                            if (Convert.ToInt32(Application.Current.Properties["idDistribucionTiempoPreparacion"]) == 1)
                                operacion.porcentaje_editable = true;
                            // The single operation starts with the whole 100 percent.
                            operacion.porcentaje = 100;
                            operacion.idOperacion = maquinaActual.idOperacion;
                            operacion.cantidadTotal = maquinaActual.cantidad;
                            // The machine's estimate is multiplied by its quantity, e.g. 2.5 times
                            // 40 pieces gives 100.
                            operacion.tiempoEstimado = maquinaActual.tiempoEstimado * maquinaActual.cantidad;

                            GridAsignacionMultiple = new ObservableCollection<DistribucionTiemposModel>{ operacion };
                        }
                        else
                        {
                            // Placeholder row with orden 1 but idOperacion -1, so Aceptar refuses
                            // to continue until an operation is chosen for it through CEditar.
                            DistribucionTiemposModel operacion = new DistribucionTiemposModel();

                            //Añadimos la operaciones a la distribución
                            operacion.orden = "1";
                            operacion.numeroOF = "";
                            operacion.nombreCliente = "";
                            operacion.nombrePieza = "";
                            operacion.nombreOperacion = "";
                            operacion.refOFPrimeraLinea = " - ";
                            operacion.refOFSegundaLinea = " - ";
                            operacion.nSerie = "";
                            operacion.colada = "";
                            operacion.lote = "";
                            operacion.nSerie_visible = true;
                            if (string.IsNullOrEmpty(operacion.nSerie) || operacion.nSerie.Equals("-"))
                            { operacion.nSerie_visible = false; }
                            operacion.colada_visible = true;
                            if (string.IsNullOrEmpty(operacion.colada) || operacion.colada.Equals("-"))
                            { operacion.colada_visible = false; }
                            operacion.lote_visible = true;
                            if (string.IsNullOrEmpty(operacion.lote) || operacion.lote.Equals("-"))
                            { operacion.lote_visible = false; }
                            operacion.porcentaje_editable = false;
                            if (Convert.ToInt32(Application.Current.Properties["idDistribucionTiempoPreparacion"]) == 1)
                                operacion.porcentaje_editable = true;
                            operacion.porcentaje = 100;
                            operacion.idOperacion = -1;
                            operacion.cantidadTotal = 0;
                            operacion.tiempoEstimado = 0;

                            GridAsignacionMultiple = new ObservableCollection<DistribucionTiemposModel> { operacion };
                        }

                        // Appends the blank add-slot built from datosPorDefecto by Copy, so the
                        // grid ends with the row CEditar uses to add operations.
                        GridAsignacionMultiple.Add(datosPorDefecto.Copy(datosPorDefecto));

                        //Actualizamos los índex de cada fila del grid
                        int i = 0;
                        // index mirrors each row's position, including the blank row at the end.
                        foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
                        {
                            item.index = i;
                            i++;
                        }
                    }
                    else
                    {
                        // Palletising machines take their rows from the service; display lines,
                        // column visibility and percentage editability are then rebuilt for each
                        // returned row.
                        GridAsignacionMultiple = await _paletizadoService.GetPaletizadoParaPreparacionByMaquinaId(maquinaActual.id);

                        foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
                        {
                            item.refOFPrimeraLinea = item.numeroOF + " - " + item.nombreCliente;
                            item.refOFSegundaLinea = item.nombrePieza + " - " + item.nombreOperacion;
                            item.nSerie_visible = true;
                            if (string.IsNullOrEmpty(item.nSerie) || item.nSerie.Equals("-"))
                            { item.nSerie_visible = false; }
                            item.colada_visible = true;
                            if (string.IsNullOrEmpty(item.colada) || item.colada.Equals("-"))
                            { item.colada_visible = false; }
                            item.lote_visible = true;
                            if (string.IsNullOrEmpty(item.lote) || item.lote.Equals("-"))
                            { item.lote_visible = false; }

                            item.porcentaje_editable = false;
                            if (Convert.ToInt32(Application.Current.Properties["idDistribucionTiempoPreparacion"]) == 1)
                                item.porcentaje_editable = true;
                        }

                        //Para poder añadir más operaciones
                        GridAsignacionMultiple.Add(datosPorDefecto.Copy(datosPorDefecto));

                        //Actualizamos los porcentajes de las fillas que tenemos
                        actualizarPorcentajes();

                        //Actualizamos los índex de cada fila del grid
                        int i = 0;
                        foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
                        {
                            item.index = i;
                            i++;
                        }

                        // Assigns a new collection holding the same rows, so the bound grid
                        // receives a different instance after the in-place edits above.
                        GridAsignacionMultiple = new ObservableCollection<DistribucionTiemposModel>(GridAsignacionMultiple);
                    }              
                }
                else
                {
                    //Cargamos la preparación con las operaciones correspondientes    
                    GridAsignacionMultiple = new ObservableCollection<DistribucionTiemposModel>();

                    //Cargamos la distribución de la operación
                    try 
                    {
                        // If this call fails, the error is shown and the grid stays as the empty
                        // collection created above, so the rest of the load runs with no rows.
                        GridAsignacionMultiple = await _operacionesService.Get_DistribucionPreparacion(maquinaActual.id);
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage.DisplayAlert(LangFile.Error, ex.Message, LangFile.Aceptar);
                        });
                    }

                    string idMaquina = maquinaActual.id.ToString();

                    // Comma-separated operation ids, e.g. operations 12 and 15 give "12,15". With
                    // no rows the string stays empty.
                    string idOperaciones = "";
                    if (GridAsignacionMultiple.Count > 0)
                        idOperaciones = string.Join(",", GridAsignacionMultiple.Select(f => f.idOperacion));

                    ObservableCollection<HistoricoContador> cotxOperaciones =
                        await _operacionesService.Get_Info_Contador(idMaquina, idOperaciones);

                    int orden = 1;

                    foreach (DistribucionTiemposModel itemGrid in GridAsignacionMultiple)
                    {
                        itemGrid.refOFPrimeraLinea = itemGrid.numeroOF + " - " + itemGrid.nombreCliente;
                        itemGrid.refOFSegundaLinea = itemGrid.nombrePieza + " - " + itemGrid.nombreOperacion;
                        itemGrid.orden = orden.ToString();                        
                        orden++;

                        // A counter entry must match both the machine and the row's operation.
                        // Without a match, the row counts no pieces and all of cantidadTotal
                        // remains.
                        HistoricoContador cotx = cotxOperaciones.FirstOrDefault(f =>
                                                f.idMaquina == maquinaActual.id
                                                && f.idOperacion == itemGrid.idOperacion);

                        if (cotx != null)
                        {
                            itemGrid.contadorTotalOperacionManual = cotx.contadorTotalOperacionManual;

                            // Remaining pieces never go below zero: cantidadTotal 100 with a
                            // counter of 30 gives 70, and with a counter of 120 gives 0.
                            if (itemGrid.cantidadTotal > itemGrid.contadorTotalOperacionManual)
                                itemGrid.piezasRestantes =
                                    itemGrid.cantidadTotal - itemGrid.contadorTotalOperacionManual;
                            else
                                itemGrid.piezasRestantes = 0;
                        }
                        else
                        {
                            itemGrid.contadorTotalOperacionManual = 0;
                            itemGrid.piezasRestantes = itemGrid.cantidadTotal;
                        }

                        itemGrid.nSerie_visible = true;
                        if (string.IsNullOrEmpty(itemGrid.nSerie))
                        { itemGrid.nSerie_visible = false; }

                        // With total imputation, the finished quantity starts at the counter value
                        // and remaining pieces show the full cantidadTotal, overriding the values
                        // computed above.
                        if (ImputarCantidadesTotales)
                        {
                            itemGrid.cantidadTerminada = itemGrid.contadorTotalOperacionManual;
                            itemGrid.piezasRestantes = itemGrid.cantidadTotal;
                        }
                    }
                }
                
                //Configuramos las columnas
                MessagingCenter.Send(this, "configurarColumnas");

                IsBusy = false;
            }
            catch (Exception ex)
            {
                // A failure anywhere in the load shows its message on the main thread and clears
                // IsBusy, leaving the grid as far as it was built.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, ex.Message, LangFile.Aceptar);
                });
                IsBusy = false;                
            }
        }
                
        //Escuchamos al view para actualizar los datos que que se le pasa
        private void subscribers()
        {
            // Both subscriptions accept messages only from Planificado_AsignarOF_ViewModel senders
            // and write into selectedOperacion, so CEditar must have chosen the target row before
            // they arrive.
            MessagingCenter.Subscribe<Planificado_AsignarOF_ViewModel, DistribucionTiemposModel>(this, "operacionSeleccionada", (sender, infOperacion) =>
            {
                actualizarGrid(infOperacion);
            });

            MessagingCenter.Subscribe<Planificado_AsignarOF_ViewModel, ObservableCollection<DistribucionTiemposModel>>
                (this, "operacionesSeleccionadas", (sender, infOperacion) =>
            {
                //En el caso de seleccionar varias hay que llamar varias veces al actualizargrid
                int index = 0;
                foreach (DistribucionTiemposModel item in infOperacion)
                {
                    DistribucionTiemposModel operacion = new DistribucionTiemposModel();

                    // The first item fills the row chosen in CEditar. Each further item appends a
                    // Copy of datosPorDefecto as the new trailing blank row, then targets the row
                    // just before it, the previous blank row. That row's orden is the Max of the
                    // orden strings converted and plus one, e.g. "1", "2" and blank give "3".
                    if (index != 0)
                    {
                        operacion = operacion.Copy(datosPorDefecto);

                        GridAsignacionMultiple.Add(operacion);

                        selectedOperacion = GridAsignacionMultiple[GridAsignacionMultiple.Count() - 2];
                        selectedOperacion.orden = (Convert.ToInt32(GridAsignacionMultiple.Select(f => f.orden).Max()) + 1).ToString();
                    }

                    // The target already has an orden at this point, so actualizarGrid does not
                    // append another blank row for it.
                    actualizarGrid(item);
                    index++;
                }
            });
        }
        //Actualizara los datos del item del grid que le pasemos y comprobar que le quede por añadir una línea más
        private void actualizarGrid(DistribucionTiemposModel infOperacion)
        {
            // Overwrites the target row with the selected operation's data and rebuilds its
            // display lines and visibility flags; the row object itself stays where it is in the
            // grid.
            selectedOperacion.numeroOF = infOperacion.numeroOF;
            selectedOperacion.nombreCliente = infOperacion.nombreCliente;
            selectedOperacion.nombrePieza = infOperacion.nombrePieza;
            selectedOperacion.nombreOperacion = infOperacion.nombreOperacion;
            selectedOperacion.refOFPrimeraLinea = selectedOperacion.numeroOF + " - " + selectedOperacion.nombreCliente;
            selectedOperacion.refOFSegundaLinea = selectedOperacion.nombrePieza + " - " + selectedOperacion.nombreOperacion;
            selectedOperacion.nSerie = infOperacion.nSerie;
            selectedOperacion.colada = infOperacion.colada;
            selectedOperacion.lote = infOperacion.lote;
            selectedOperacion.nSerie_visible = true;
            if (string.IsNullOrEmpty(selectedOperacion.nSerie) || selectedOperacion.nSerie.Equals("-"))
            { selectedOperacion.nSerie_visible = false; }
            selectedOperacion.colada_visible = true;
            if (string.IsNullOrEmpty(selectedOperacion.colada) || selectedOperacion.colada.Equals("-"))
            { selectedOperacion.colada_visible = false; }
            selectedOperacion.lote_visible = true;
            if (string.IsNullOrEmpty(selectedOperacion.lote) || selectedOperacion.lote.Equals("-"))
            { selectedOperacion.lote_visible = false; }
            selectedOperacion.porcentaje_editable = false;
            if (Convert.ToInt32(Application.Current.Properties["idDistribucionTiempoPreparacion"]) == 1)
                selectedOperacion.porcentaje_editable = true;
            selectedOperacion.idOperacion = infOperacion.idOperacion;
            selectedOperacion.cantidadTotal = infOperacion.cantidadTotal;
            // The estimate is multiplied by the row quantity, as in cargarDatos.
            selectedOperacion.tiempoEstimado = infOperacion.tiempoEstimado * selectedOperacion.cantidadTotal;

            // A target without orden is the blank add-slot. It is numbered after the current Max
            // orden, and a new blank row is appended so one slot always remains for another
            // operation.
            if (string.IsNullOrEmpty(selectedOperacion.orden))
            {
                selectedOperacion.orden = (Convert.ToInt32(GridAsignacionMultiple.Select(f => f.orden).Max()) + 1).ToString();

                GridAsignacionMultiple.Add(datosPorDefecto.Copy(datosPorDefecto));
            }

            //Actualizamos los índex de cada fila del grid
            int i = 0;
            foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
            {
                item.index = i;
                i++;
            }

            // In modes 1 to 3, percentages are recomputed over all numbered rows after each
            // change, overwriting any value the user typed.
            actualizarPorcentajes();            
        }

        #region Comportamiento
        /// <summary>
        /// Splits 100 percent across rows with a non-empty orden, using the rule stored in
        /// idDistribucionTiempoPreparacion; any other value leaves percentages unchanged. Results
        /// are rounded to two decimals, so their sum can differ slightly from 100, which the
        /// tolerance in Aceptar absorbs.
        /// </summary>
        private void actualizarPorcentajes()
        {
            double porcentaje = 100;

            int idDistTiempoPrep = Convert.ToInt32(Application.Current.Properties["idDistribucionTiempoPreparacion"]);
            switch (idDistTiempoPrep)
            {
                // The equal split divides by the row count minus one to discount the single blank
                // row: three operations plus the blank row give 100 / 3 = 33.33 each.
                case 1:
                    //Equitativo
                    double lineasCalculo = GridAsignacionMultiple.Count - 1;
                    foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
                    {
                        if (!string.IsNullOrEmpty(item.orden))
                        { item.porcentaje = (float)Math.Round(porcentaje / lineasCalculo, 2); }
                    }
                    break;
                // By quantity, each row gets its share of the summed cantidadTotal, e.g. 30 and 10
                // pieces give 75 and 25. The sum runs over every row, the blank one included, and
                // a zero sum gives a non-numeric double result instead of an exception.
                case 2:
                    //Por cantidad
                    double cotxPrep = GridAsignacionMultiple.Select(f => f.cantidadTotal).Sum();

                    foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
                    {
                        if (!string.IsNullOrEmpty(item.orden))
                        { item.porcentaje = (float)Math.Round((item.cantidadTotal / cotxPrep) * 100, 2); }
                    }
                    break;
                // By estimated time, the same proportion is applied over tiempoEstimado, e.g. 90
                // and 30 give 75 and 25.
                case 3:
                    //Por tiempo estimado
                    double tprepPrep = GridAsignacionMultiple.Select(f => f.tiempoEstimado).Sum();

                    foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
                    {
                        if (!string.IsNullOrEmpty(item.orden))
                        { item.porcentaje = (float)Math.Round((item.tiempoEstimado / tprepPrep) * 100, 2); }
                    }
                    break;
                default:
                    return;
            }
        }
        //Actualizamos el orden de las líneas una vez se ha eliminado una
        private void actualizarOrden()
        {
            // Renumbers by position. The counter advances for every row, so each numbered row gets
            // its position plus one, e.g. rows 1, 3 and blank after a removal become 1, 2 and
            // blank. Blank rows keep their empty orden.
            int orden = 0;
            foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
            {
                if (!string.IsNullOrEmpty(item.orden))
                {
                    if((orden+1)!=Convert.ToInt32(item.orden))
                    {
                        item.orden = (orden+1).ToString();
                    }
                }
                orden++;
            }
        }
        #endregion

        #region Botones pantalla       
        private void Back()
        {
            // Clears the foreground flag before leaving. On iOS, dispose and volviendoAtras are
            // also broadcast; the modal is then popped without animation and without awaiting.
            navegacion.setPrimerPlano(false);

            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "dispose");
                MessagingCenter.Send(this, "volviendoAtras");
            }

            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        private async void Aceptar()
        {
            IsBusy = true;

            // The fixed date is passed on as the end date, and the current time as the start date.
            System.DateTime fecha = new System.DateTime(1950, 1, 1, 0, 0, 0);
            System.DateTime fechaIni = System.DateTime.Now;

            double porcentajeTotal = 0;
            foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
            {
                // A percentage above 100 is scaled down by 100, e.g. 2500 becomes 25.
                if (item.porcentaje > 100)
                    item.porcentaje = item.porcentaje / 100;
                
                // The string form uses a dot as decimal separator whatever the device culture,
                // e.g. 33,33 becomes 33.33.
                item.porcentajeString = item.porcentaje.ToString().Replace(',', '.');

                //Controlamos que si te manda un "-" no capture ese dato
                if (item.colada == "-")
                { item.colada = ""; }
                if (item.nSerie == "-")
                { item.nSerie = ""; }
                if (item.lote == "-")
                { item.lote = ""; }

                // The total includes every row in the grid, the blank add-slot too.
                porcentajeTotal += item.porcentaje;
            }

            // A first row with idOperacion -1 means no operation was picked. This is checked
            // before the percentage total, and either failure clears IsBusy and stops here.
            if (GridAsignacionMultiple[0].idOperacion == -1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.NoHayOperaciones, LangFile.Aceptar);
                });

                IsBusy = false;
                return;
            }
            else if (porcentajeTotal < 99.5 || 100.5 < porcentajeTotal)
            {
                // The total must be within half a point of 100, so 99.99 from three equal shares
                // passes while 90 does not.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.PorcentajeIncorrecto, LangFile.Aceptar);
                });

                IsBusy = false;
                return;
            }

            // AsignarOperacion decides whether the rows register a setup state on the machine or
            // are assigned as the machine's operations.
            if (AsignarOperacion == false)
            {
                await AsignarPreparacion(fecha, fechaIni);
            }
            else
            {
                await AsignarOperaciones();
            }

            IsBusy = false;
        }

        private async System.Threading.Tasks.Task AsignarPreparacion(System.DateTime fechaFin, System.DateTime fechaIni)
        {
            // When the machine distributes operation time, the quantities of its manual operation
            // are updated before the new state is set.
            if (maquinaActual.distribuirTiempoOperacion)
            {
                await _operacionesService.Update_CantidadesDistribucion_By_idOperacionManual(maquinaActual.idOperacionManual);
            }

            // The state call uses the first row's operation, name, serial, heat and lot, and
            // passes the whole grid. A result of 1 is treated as success below.
            int posAsignarEstado = await _maquinaService.asignarEstado(maquinaActual.id, "3", LangFile.Preparacion, fechaFin, fechaIni, GridAsignacionMultiple[0].idOperacion.ToString(), "-1", "-1", GridAsignacionMultiple[0].nombreOperacion, maquinaActual.puestoOffline, "0", fechaIni, 4, false, GridAsignacionMultiple, GridAsignacionMultiple[0].nSerie, GridAsignacionMultiple[0].colada, GridAsignacionMultiple[0].lote);

            // Offline stations that distribute time also call PartirPreparaciónMultiple with the
            // machine's manual operation, historic and start data, with AsignarOperacion set.
            if (maquinaActual.puestoOffline && maquinaActual.distribuirTiempoOperacion)
            {
                await _operacionesService.PartirPreparaciónMultiple(new PartirPreparacionMultiple()
                {
                    IdOperacionManual = maquinaActual.idOperacionManual,
                    IdMaquina = maquinaActual.id,
                    IdOperacion = maquinaActual.idOperacion,
                    IdHistorico_operaciones = maquinaActual.idHistoricoOperaciones,
                    Fechaini = maquinaActual.fechaIni,
                    IdOperario = GlobalObject.UserData.numOperario,
                    AsignarOperacion = true
                });
            }

            // On success, listeners get preparacion and the modal closes. On failure only an error
            // is shown, and the page stays open.
            if (posAsignarEstado == 1)
            {
                MessagingCenter.Send(this, "preparacion");
                Application.Current.MainPage.Navigation.PopModalAsync(false);
                IsBusy = false;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionIni, LangFile.Aceptar);
                });
            }
        }

        private async System.Threading.Tasks.Task AsignarOperaciones()
        {
            await AsignarOF_ejecutar();
        }

        async System.Threading.Tasks.Task AsignarOF_ejecutar()
        {
            try
            { 
                IsBusy = true;

                // Describes the current machine for the assignment service with its operation,
                // process, piece counts and HP values; idProcesosTipo is fixed to 1.
                DatosMaquinaAsignarOF datosOF = new DatosMaquinaAsignarOF();

                datosOF.id = maquinaActual.id;
                
                datosOF.idOperacion = maquinaActual.idOperacion;
                datosOF.idProceso = maquinaActual.idProceso;
                datosOF.idHistoricoOperaciones = maquinaActual.idHistoricoOperaciones;
                datosOF.esSemiautomatica = maquinaActual.semiAutomatica;
                datosOF.piezasTerminadas = maquinaActual.piezasTerminadas;
                datosOF.piezasAchatarradas = maquinaActual.piezasAchatarradas;
                datosOF.piezasApartadas = maquinaActual.piezasApartadas;
                datosOF.nSerie = maquinaActual.numeroSerieHP;

                datosOF.puestoOffline = maquinaActual.puestoOffline;

                datosOF.colada = maquinaActual.coladaHP;
                datosOF.lote = maquinaActual.loteHP;

                datosOF.idProcesosTipo = 1;

                // fecha keeps the default DateTime unless a previous operation is finished or
                // stopped, in which case it comes from GetDateFromTimezone. If both flags are set,
                // the stop call uses a second reading.
                DateTime fecha = new DateTime();
                if (maquinaActual.operacionPreviaFinalizada)
                {
                    fecha = await new UsuariosService().GetDateFromTimezone();
                    await _planificado_AsignarOFService.finalizarOperacion(datosOF, fecha);
                }

                if (maquinaActual.operacionPreviaParada)
                {
                    fecha = await new UsuariosService().GetDateFromTimezone();
                    await _planificado_AsignarOFService.pararOperacion(datosOF, fecha);
                }

                OFsResponse Of = new OFsResponse();
                // Only the first row's operation goes into the OF request; the whole grid is
                // passed alongside it.
                Of.idOperacion = GridAsignacionMultiple[0].idOperacion.ToString();
                Of.idMaquina = maquinaActual.id.ToString();

                await _planificado_AsignarOFService.AsignarOF_a_operacion(
                    Of, 
                    maquinaActual.idProceso.ToString(), 
                    datosOF, 
                    GridAsignacionMultiple[0].colada, 
                    GridAsignacionMultiple[0].nSerie, 
                    GridAsignacionMultiple[0].lote, 
                    fecha, 
                    GridAsignacionMultiple);

                // The split call is made only when a previous operation was stopped or finished,
                // and only for offline stations that distribute time.
                if (maquinaActual.operacionPreviaParada || maquinaActual.operacionPreviaFinalizada)
                {
                    if (maquinaActual.puestoOffline && maquinaActual.distribuirTiempoOperacion)
                    {
                        await _operacionesService.PartirPreparaciónMultiple(new PartirPreparacionMultiple()
                        {
                            IdOperacionManual = maquinaActual.idOperacionManual,
                            IdMaquina = maquinaActual.id,
                            IdOperacion = maquinaActual.idOperacion,
                            IdHistorico_operaciones = maquinaActual.idHistoricoOperaciones,
                            Fechaini = maquinaActual.fechaIni,
                            IdOperario = GlobalObject.UserData.numOperario,
                            AsignarOperacion = true
                        });
                    }
                }

                if(Device.RuntimePlatform == "iOS")
                {
                    //Mandamos un mensaje para que estemos al tanto de que se ha pulsado volver a atrás en iOS
                    MessagingCenter.Send(this, "volviendoAtras");
                }
                // Closes this page. When a previous operation was finished or stopped, two more
                // modals are popped, three in all.
                await Application.Current.MainPage.Navigation.PopModalAsync();                

                if(maquinaActual.operacionPreviaFinalizada || maquinaActual.operacionPreviaParada)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Errors are written to the console and shown. Steps completed before the failure,
                // including any pops, stay done.
                Console.WriteLine(ex.ToString());
                IsBusy = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, ex.Message, LangFile.Aceptar);
                });
            }
        }

        private async void TerminarPreparacion()
        {
            IsBusy = true;

            // A missing or empty grid stops here with a warning, since the state call below reads
            // the first row.
            if (GridAsignacionMultiple == null || GridAsignacionMultiple.Count == 0)
            {
                IsBusy = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.NoHayOperaciones, LangFile.Aceptar);
                });
                return;
            }

            System.DateTime fechaFin = new System.DateTime(1950, 1, 1, 0, 0, 0);
            System.DateTime fechaIni = System.DateTime.Now;

            var tipoProceso = "-1";
            // Offline stations send process type 1, others -1.
            if(maquinaActual.puestoOffline)
            {
                tipoProceso = "1";
            }

            if (ImputarCantidadesTotales)
            {
                foreach (DistribucionTiemposModel item in GridAsignacionMultiple)
                {
                    // Total imputation turns totals back into increments: 50 entered with a
                    // counter of 40 saves 10, and a total below the counter saves 0.
                    item.cantidadTerminada = item.cantidadTerminada - item.contadorTotalOperacionManual;

                    if (item.cantidadTerminada < 0)
                        item.cantidadTerminada = 0;
                }
            }

            // Quantities are saved before the stop state is set, so they stay saved even if the
            // state call fails.
            await _operacionesService.Update_CantidadesDistribucionPreparacion(GridAsignacionMultiple);

            // The stop state uses the first row's operation but the machine's own serial, heat and
            // lot, and passes no grid.
            var posAsignarEstado = await _maquinaService.asignarEstado(maquinaActual.id,
                                                             tipoProceso,
                                                             LangFile.Parada,
                                                             fechaFin,
                                                             fechaIni,
                                                             GridAsignacionMultiple[0].idOperacion.ToString(),
                                                             "-1",
                                                             maquinaActual.idProceso.ToString(),
                                                             GridAsignacionMultiple[0].nombreOperacion,
                                                             maquinaActual.puestoOffline,
                                                             "0",
                                                             System.DateTime.Now,
                                                             4,
                                                             false,
                                                             null,
                                                             maquinaActual.numeroSerieHP,
                                                             maquinaActual.coladaHP,
                                                             maquinaActual.loteHP);

            // Offline stations also call PartirPreparaciónMultiple, here without AsignarOperacion,
            // before the result is checked. Both branches then handle success and failure the same
            // way.
            if (maquinaActual.puestoOffline)
            {
                await _operacionesService.PartirPreparaciónMultiple(new PartirPreparacionMultiple()
                {
                    IdOperacionManual = maquinaActual.idOperacionManual,
                    IdMaquina = maquinaActual.id,
                    IdOperacion = maquinaActual.idOperacion,
                    IdHistorico_operaciones = maquinaActual.idHistoricoOperaciones,
                    Fechaini = maquinaActual.fechaIni,
                    IdOperario = GlobalObject.UserData.numOperario
                });

                // On success, listeners get terminarPreparacion, the modal is popped without
                // awaiting, and pending quality values are then checked.
                if (posAsignarEstado == 1)
                {
                    MessagingCenter.Send(this, "terminarPreparacion");
                    Application.Current.MainPage.Navigation.PopModalAsync(false);

                    await ComprobarCalidadTiempo();
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionFin, LangFile.Aceptar);
                    });
                }
            }
            else
            {
                if (posAsignarEstado == 1)
                {
                    MessagingCenter.Send(this, "terminarPreparacion");
                    Application.Current.MainPage.Navigation.PopModalAsync(false);

                    await ComprobarCalidadTiempo();
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPreparacionFin, LangFile.Aceptar);
                    });
                }
            }
        }
        #endregion

        #region Calidad
        private async System.Threading.Tasks.Task ComprobarCalidadTiempo()
        {
            var _datosMaquina = maquinaActual;

            // Creates time-based quality values for the machine's current operation, serial, heat
            // and lot, then reloads the history to look for unvalidated entries.
            await _calidadService.Crear_ValoresCalidad_Tiempo(maquinaActual.id, maquinaActual.idOperacion,
                                                              maquinaActual.numeroSerieHP, maquinaActual.coladaHP,
                                                              maquinaActual.loteHP);

            var historicoValoresCotas =
                await _calidadService.CargarHistoricoValoresCalidad(_datosMaquina);

            // hwPendWP ends true only when at least one history entry has validada false.
            var hwPendWP = true;
            var pendTMfalse = historicoValoresCotas.FirstOrDefault(f => f.validada == false);
            if (pendTMfalse == null)
            {
                hwPendWP = false;
            }

            if (hwPendWP)
            {
                // Accepting the prompt opens the quality screen; cancelling just ends the check.
                bool ok = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.CotasCalidadPendientes, LangFile.Aceptar, LangFile.Cancelar);

                if (ok)
                {
                    navegacion.navegarCalidad(false, true);
                }
            }
        }
        #endregion

        #region Utils
        private void navegarAsignarOF()
        {
            // The page receives only the machine fields set here. The grid changes only when a
            // Planificado_AsignarOF_ViewModel sends one of the messages handled in subscribers.
            AsignarOF newPage = new AsignarOF(new DatosMaquinaAsignarOF()
            {
                nombre = maquinaActual.nombre,
                id = maquinaActual.id,
                idProceso = maquinaActual.idProceso,
                idProcesosTipo = maquinaActual.idProcesos_Tipo,
                puestoOffline = maquinaActual.puestoOffline,
                multipuesto = maquinaActual.multipuesto,
                nSerie = maquinaActual.numeroSerieHP
            }, null, "", false, null, false, false, null, true, false);

            NavigationPage.SetHasNavigationBar(newPage, false);
            Application.Current.MainPage.Navigation.PushModalAsync(newPage, false);
        }

        private void eliminarFila(DistribucionTiemposModel fila)
        {
            // A numbered row is removed at position orden minus one, which holds while orden
            // matches position. Percentages are recomputed before renumbering; this order is fine
            // because they depend only on which rows have an orden.
            if (!string.IsNullOrEmpty(fila.orden)) {
                GridAsignacionMultiple.RemoveAt(Convert.ToInt32(fila.orden)-1);
                actualizarPorcentajes();
                actualizarOrden();
                // Self-assignment goes through the setter, which raises the GridAsignacionMultiple
                // change again for the bound grid.
                GridAsignacionMultiple = GridAsignacionMultiple;
            }
        }

        /// <summary>
        /// Returns the serial, heat and lot visibility switches from app properties, in that fixed
        /// order.
        /// </summary>
        public bool[] visibilidadColumnas()
        {
            bool visNSerie = Convert.ToBoolean(Application.Current.Properties["verNSerie"]);
            bool visColada = Convert.ToBoolean(Application.Current.Properties["verColada"]);
            bool visLote = Convert.ToBoolean(Application.Current.Properties["verLote"]);

            return new bool[] { visNSerie, visColada, visLote };
        }
        #endregion
    }
}
