/*
 * Drives a page that loads stock rows for a single consumable into gridConsumiblesHijos, then
 * takes the user through choosing a warehouse in gridAlmacenes and a storage position in
 * gridPosiciones. OnAppearing sets the texts, copies App.DatosCiclo.IDConsumiblePadre into
 * datoPadre2 and runs the query, which sends a request through App.peticionAPI and reads the
 * returned list back from it. Accepting a warehouse clears its check column and opens the position
 * block; accepting a position writes the choice into App.DatosCiclo. While either selection block
 * is visible, the back and exit actions only show an alert. Top-button and notification events
 * arrive through the two public listener methods, which run their work on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Conexiones;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Interfaces;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Input;
using FendaFen.Portable.Util;
using FendaFen.Portable.Modelos;
using Plugin.LocalNotifications;
using System.Collections;
using Telerik.XamarinForms.Primitives;
using System.Windows;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Xamarin.Essentials;
using Plugin.Connectivity;
using Plugin.DeviceInfo;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Roturadeherramienta_Gestion : ContentPage
    {
        #region Variables_Globales
        /// <summary>
        /// Becomes true once the stock grid has been filled; MostrarConsumiblesConStockNegativo
        /// checks it first, so later appearances of the page neither query nor refill the grid.
        /// </summary>
        public bool escuchador = false;
        public String datoPadreIDGlobal;
        /// <summary>
        /// Consumable id used to filter the query result; it is copied from
        /// App.DatosCiclo.IDConsumiblePadre on each appearance and, when that is null, takes the id
        /// of the first row returned.
        /// </summary>
        public String datoPadre2;
        /// <summary>
        /// Starts true and is set to false as soon as at least one row is added to the stock grid;
        /// it stays true when the filtered list is empty.
        /// </summary>
        public bool conStock = true;
        #endregion

        #region Constructor_Ventana
        public Roturadeherramienta_Gestion()
        {
            InitializeComponent();
        }
        #endregion

        #region Cambiar_Idioma_Ventana
        /// <summary>
        /// Textos que se muestran en la ventana
        /// </summary>
        private void Ventana_Idioma()
        {
            // Runs on every appearance, so besides translating labels it also hides both the
            // warehouse and the position blocks, leaving the page with neither selection step
            // open.
            lbl_tituloVentana.Text = Recursos.RoturaDeHerramienta;
            gridConsumiblesHijos.Columns[0].HeaderText = Recursos.Disponibles;
            bloqueAlmacenElegir.IsVisible = false;
            Btn_Aceptar_Modal.Text = Recursos.btnAceptar;
            Btn_Cancelar_Modal.Text = Recursos.btnCancelar;
            bloqueAlmacenPosiciones.IsVisible = false;
            Btn_Aceptar_Modal2.Text = Recursos.btnAceptar;
            Btn_Cancelar_Modal2.Text = Recursos.btnCancelar;
        }
        #endregion

        #region Inicializar_Ventana
        protected override async void OnAppearing()
        {
            try
            {
                #region Idioma_Ventana
                // Records this page as the active view in App.DatosCiclo before the texts and data
                // are loaded.
                App.DatosCiclo.VistaActiva = "Roturadeherramienta_Gestion.xaml.cs";
                Ventana_Idioma();
                #endregion
                // The loading popup stays open for the whole query; if any step throws, the
                // remaining steps, including closing it and base.OnAppearing, are skipped and only
                // the message is logged.
                PopUpCarga.IsOpen = true;
                // Refreshed on every appearance, but the grid is only rebuilt the first time
                // because escuchador is already true afterwards.
                datoPadre2 = App.DatosCiclo.IDConsumiblePadre;
                await MostrarConsumiblesConStockNegativo();
                PopUpCarga.IsOpen = false;

                base.OnAppearing();
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> OnAppearing -> " + ex.Message);
            }
        }
        #endregion

        #region Metodos_PopUps
        /// <summary>
        /// Metodo del popUp aceptar que elige un almacen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Btn_Aceptar_Modal_Clicked(object sender, EventArgs e)
        {
            try
            {
                PopUpCarga.IsOpen = true;
                // Stays 0 when no cell is selected, so the first row is used in that case; with
                // several selected cells the row of the last one in the list wins.
                int pos = 0;
                LinkedList<Object> almacenesSeleccionados = gridAlmacenes.SelectedCells;
                foreach (var almacen in almacenesSeleccionados)
                {
                    // RowIndex is turned into text and parsed back to an int to get the row
                    // number.
                    pos = Int32.Parse(((Telerik.XamarinForms.DataGrid.CellInfo)almacen).RowIndex.ToString());
                }

                // Resets the check column of the chosen row and of every other checked row, so no
                // warehouse stays ticked when the position step opens.
                limpiarGridAlmacenes(pos);

                // The label is built from App.Idcentro and App.Almacendefecto, not from the row
                // picked in gridAlmacenes; it ends in a trailing space that is later stored
                // unchanged in App.DatosCiclo.AlmacenSeleccionado.
                AlmacenLabel.Text = Recursos.AlmaPos + App.Idcentro + "/" + App.Almacendefecto + " ";
                gridPosiciones.IsVisible = true;
                PopUpSeleccionarConStock = false;
                bloqueAlmacenElegir.IsVisible = false;
                // Swapping from the warehouse block to the position block here moves the user to
                // the second step; Btn_Aceptar_Modal2_Clicked hides this block again.
                bloqueAlmacenPosiciones.IsVisible = true;
                PopUpCarga.IsOpen = false;
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Btn_Aceptar_Modal_Clicked -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo del popUp cancelar que cierra el popUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Cancelar_Modal_Clicked(object sender, EventArgs e)
        {
            try
            {
                PopUpCarga.IsOpen = true;
                // Cancel only hides the warehouse block; nothing in gridAlmacenes is reset and no
                // App.DatosCiclo value is written.
                PopUpSeleccionarConStock = false;
                bloqueAlmacenElegir.IsVisible = false;
                PopUpCarga.IsOpen = false;
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Btn_Cancelar_Modal_Clicked -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo del popUp aceptar que elige una posicion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Btn_Aceptar_Modal2_Clicked(object sender, EventArgs e)
        {
            try
            {
                PopUpCarga.IsOpen = true;
                // As in the warehouse step, defaults to row 0 and ends up as the row of the last
                // selected cell.
                int pos = 0;
                LinkedList<Object> posicionesSeleccionadas = gridPosiciones.SelectedCells;
                foreach (var posicion in posicionesSeleccionadas)
                {
                    pos = Int32.Parse(((Telerik.XamarinForms.DataGrid.CellInfo)posicion).RowIndex.ToString());
                }

                // Column 0 gives the row label and column 1 the column label of the chosen
                // position; ToString on a null cell value throws and the catch logs it.
                string fila = gridPosiciones.GetCellValue(pos, 0).ToString();
                string columna = gridPosiciones.GetCellValue(pos, 1).ToString();
                // Every row whose column 2 is not the text GLOBAL gets its check column reset;
                // rows marked GLOBAL keep whatever value they had.
                for (int i = 0; i < gridPosiciones.Items.Count; i++)
                {
                    if (!gridPosiciones.GetCellValue(i, 2).ToString().Equals("GLOBAL"))
                    {
                        // Column 3 is first set to 0, then a cell of the row is selected, and then
                        // column 3 is set to false, in that order.
                        gridPosiciones.SetCellValue(i, 3, 0);
                        gridPosiciones.SelectCellAtRowIndex(i, 2);
                        gridPosiciones.SetCellValue(i, 3, false);

                    }
                }

                // The chosen row is set true, selected and then set false, so after this step its
                // check column also reads false, like the cleared rows.
                gridPosiciones.SetCellValue(pos, 3, true);
                gridPosiciones.SelectCellAtRowIndex(pos, 3);
                gridPosiciones.SetCellValue(pos, 3, false);

                // Stored as column, dash, row; for fila "3" and columna "B" the value is "B-3".
                App.DatosCiclo.PosicionSelecionada = columna + "-" + fila;
                // Copies the label text built in the warehouse step, including its
                // Recursos.AlmaPos prefix and trailing space.
                App.DatosCiclo.AlmacenSeleccionado = AlmacenLabel.Text;

                bloqueAlmacenPosiciones.IsVisible = false;
                PopUpCarga.IsOpen = false;
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Btn_Aceptar_Modal_Clicked -> " + ex.Message);
            }
        }
        #endregion

        #region Metodos_Botones_Menu_Inferior
        /// <summary>
        /// Metodo de salir de la ventana
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Menu_botonInferior_Salir(object sender, EventArgs e)
        {
            try
            {
                // Leaving is refused while the warehouse step is open, and the same alert is shown
                // while the position step is open, so the user must finish or cancel the selection
                // first.
                if (bloqueAlmacenElegir.IsVisible)
                {
                    await DisplayAlert(Recursos.TituloAlerta, Recursos.AlertaCumplimentar, Recursos.btnAceptar);
                }
                else if (bloqueAlmacenPosiciones.IsVisible)
                {
                    await DisplayAlert(Recursos.TituloAlerta, Recursos.AlertaCumplimentar, Recursos.btnAceptar);
                }
                else
                {
                    // Navigation away only happens when neither selection block is visible.
                    MetodosGenerales.Menu_botones_navegacion_Salir(Navigation, Recursos.RoturaDeHerramienta);
                }
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Menu_botonInferior_Salir -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo al pulsar el boton de home
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Menu_botonInferior_Home(object sender, EventArgs e)
        {
            try
            {

                // Unlike the exit button, home navigates at once even if a selection block is
                // open.
                MetodosGenerales.Menu_botones_navegacion_Home(Navigation, Recursos.RoturaDeHerramienta);

            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Menu_botonInferior_Home -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo al pulsar el boton de configuracion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Menu_botonInferior_Configuracion(object sender, EventArgs e)
        {
            try
            {
                MetodosGenerales.Menu_botones_navegacion_Configuracion(Navigation, Recursos.RoturaDeHerramienta);
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Menu_botonInferior_Configuracion -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo al pulsar el boton de avisos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Menu_botonInferior_aviso(object sender, EventArgs e)
        {
            try
            {
                MetodosGenerales.Menu_botones_navegacion_Avisos(Navigation, Recursos.RoturaDeHerramienta);
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Menu_botonInferior_Avisos -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo al pulsar el boton de avisos solo se cambia el color del boton
        /// </summary>
        private void Menu_Avisos_Boton_Pulsado()
        {
            try
            {
                // Called for the "Avisos" event of EscucharBotonesSuperiores.
                MetodosGenerales.Menu_botones_navegacion_Pulsar_Boton_Avisos(1, 1, 1, 1);
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Menu_Avisos_Boton_Pulsado -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo al pulsar el boton de avisos de error solo se cambia el color del boton
        /// </summary>
        private void Menu_Avisos_Boton_Pulsado_Error()
        {
            try
            {
                // Called for the "AvisosRojo" event of EscucharBotonesSuperiores.
                MetodosGenerales.Menu_botones_navegacion_Pulsar_Boton_Avisos(2, 2, 2, 2);
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Menu_Avisos_Boton_Pulsado_Error -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo al pulsar el boton de avisos no pulsado solo se cambia el color del boton
        /// </summary>
        private void Menu_Avisos_Boton_No_pulsado()
        {
            try
            {
                // Called for the "AvisosQuitar" event of EscucharBotonesSuperiores.
                MetodosGenerales.Menu_botones_navegacion_Pulsar_Boton_Avisos(1, 2, 3, 4);
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Menu_Avisos_Boton_No_pulsado -> " + ex.Message);
            }
        }
        #endregion

        #region Escuchador
        /// <summary>
        /// Metodo para escuchar los eventos de los botones superiores
        /// </summary>
        /// <param name="tipo"></param>
        public void EscucharBotonesSuperiores(String tipo)
        {
            try
            {
                // The dispatched task is not awaited, so this method returns before the switch
                // runs and the catch below only covers scheduling the work.
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    switch (tipo)
                    {
                        case "atras":
                            // Same guard as Menu_botonInferior_Salir: while a selection block is
                            // open, back shows the alert instead of closing the session.
                            if (bloqueAlmacenElegir.IsVisible)
                            {
                                await DisplayAlert(Recursos.TituloAlerta, Recursos.AlertaCumplimentar, Recursos.btnAceptar);
                            }
                            else if (bloqueAlmacenPosiciones.IsVisible)
                            {
                                await DisplayAlert(Recursos.TituloAlerta, Recursos.AlertaCumplimentar, Recursos.btnAceptar);
                            }
                            else
                            {
                                MetodosGenerales.Menu_superior_botones_navegacion_cerrar_sesion(Navigation, true, lbl_tituloVentana.Text);
                            }
                            break;
                        case "home":
                            MetodosGenerales.Menu_superior_botones_navegacion_Home(Navigation, lbl_tituloVentana.Text);
                            break;
                        // "swipeI" and "swipeD" are accepted but do nothing on this page.
                        case "swipeI":
                            break;
                        case "swipeD":
                            break;
                        case "AvisosRojo":
                            Menu_Avisos_Boton_Pulsado_Error();
                            break;
                        case "Avisos":
                            Menu_Avisos_Boton_Pulsado();
                            break;
                        case "AvisosQuitar":
                            Menu_Avisos_Boton_No_pulsado();
                            break;
                        default:
                            break;
                    }
                    #region cambiarIdioma
                    // Runs after every event type, so a pending language change is applied even
                    // when tipo is unknown; a null or empty App.DatosIdiomaDeCambiar means there
                    // is nothing to apply.
                    if (App.DatosIdiomaDeCambiar != null && !App.DatosIdiomaDeCambiar.Equals(""))
                    {
                        MetodosGenerales.Menu_botones_navegacion_Actualizar_Idioma(false, Navigation, true);
                    }
                    #endregion
                });
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> EscucharBotonesSuperiores -> " + ex.Message);
            }
        }

        /// <summary>
        /// Metodo para escuchar las notificaciones locales
        /// </summary>
        /// <param name="tipo"></param>
        public void EscucharNotificacionesLocales(String tipo)
        {
            try
            {
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    switch (tipo)
                    {
                        case "tipo1":
                            // Only "tipo1" changes the bottom bar, replacing the alerts icon with
                            // the red image; "tipo2" and any other value leave it as it is.
                            iMenu_boton_Aviso.Source = ImageSource.FromFile("AvisosRojo.png");
                            break;
                        case "tipo2":
                            break;
                        default:
                            break;
                    }

                    #region cambiarIdioma
                    // Same language check as the top-button listener, but the update is called
                    // without the third argument.
                    if (App.DatosIdiomaDeCambiar != null && !App.DatosIdiomaDeCambiar.Equals(""))
                    {
                        MetodosGenerales.Menu_botones_navegacion_Actualizar_Idioma(false, Navigation);
                    }
                    #endregion
                });
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> EscucharNotificacionesLocales -> " + ex.Message);
            }
        }
        #endregion

        private async Task MostrarConsumiblesConStockNegativo()
        {
            try
            {
                // Waits 10 ms before the query starts; the rest of the work is then run on the
                // main thread and awaited.
                await Task.Delay(10);
                // Guards against rebuilding the grid on later appearances; once escuchador is true
                // the method does nothing.
                if (escuchador.Equals(false))
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        #region Llamadas
                        // The stored request data is first cleared with an empty DatosRest, then
                        // the new request is saved, and the result list is read straight back from
                        // App.peticionAPI with a fixed filter literal.
                        App.peticionAPI.GuardarDatoRest(new DatosRest());
                        DatosRest datosRest = new DatosRest();
                        datosRest.ConsultaterminadaAlistamienot = true;
                        datosRest.TipoConsulta = "listarSoloConsumiblesStockNegativos";
                        datosRest.ModuloDatosConsultasRest = "Roturadeherramienta_Gestion.xaml -> Roturadeherramienta_Gestion.xaml.cs -> Roturadeherramienta_Gestion.xaml_OnAppearing";
                        App.peticionAPI.GuardarStokcNegativoIncial(datosRest);
                        List<DatosConsumibleStockCentro> consumiblesSoloStockNegativosPrimero = App.peticionAPI.ConsumibilesStockNegativoIncial("broca");

                        bool escribir = false;
                        List<DatosConsumibleStockCentro> consumiblesSoloStockNegativos = new List<DatosConsumibleStockCentro>();
                        foreach (var consumible in consumiblesSoloStockNegativosPrimero)
                        {
                            // Keeps only the rows of one consumable: when datoPadre2 is null the
                            // first row is kept and its id becomes the filter, and every later row
                            // is kept only if its IDCONSUMIBLE matches. For returned ids A, B, A
                            // with no parent id, datoPadre2 becomes A and two rows are kept. A
                            // later row with a null IDCONSUMIBLE throws on Equals and the error is
                            // logged.
                            if (datoPadre2 == null)
                            {
                                escribir = true;

                                // Each kept row is copied field by field into a new object, so the
                                // filtered list holds its own instances rather than the ones
                                // returned by App.peticionAPI.
                                DatosConsumibleStockCentro datos = new DatosConsumibleStockCentro();
                                datos.IDCONSUMIBLE = consumible.IDCONSUMIBLE;
                                datos.CENTRO = consumible.CENTRO;
                                datos.ALMACEN = consumible.ALMACEN;
                                datos.FAMILIA = consumible.FAMILIA;
                                datos.HUECO = consumible.HUECO;
                                datos.Descripcion = consumible.Descripcion;
                                datos.STOCK = consumible.STOCK;
                                datos.DISPONIBLE = consumible.DISPONIBLE;
                                datos.ALMACENAMIENTO = consumible.ALMACENAMIENTO;
                                datos.RESERVA = consumible.RESERVA;
                                datos.COMENTARIO = consumible.COMENTARIO;
                                datos.BLOQ = consumible.BLOQ;
                                datos.PESO = consumible.PESO;
                                datos.SUSTITUTO = consumible.SUSTITUTO;
                                consumiblesSoloStockNegativos.Add(datos);

                                datoPadre2 = consumible.IDCONSUMIBLE;
                            }
                            else if (consumible.IDCONSUMIBLE.Equals(datoPadre2))
                            {
                                escribir = true;

                                DatosConsumibleStockCentro datos = new DatosConsumibleStockCentro();
                                datos.IDCONSUMIBLE = consumible.IDCONSUMIBLE;
                                datos.CENTRO = consumible.CENTRO;
                                datos.ALMACEN = consumible.ALMACEN;
                                datos.FAMILIA = consumible.FAMILIA;
                                datos.HUECO = consumible.HUECO;
                                datos.Descripcion = consumible.Descripcion;
                                datos.STOCK = consumible.STOCK;
                                datos.DISPONIBLE = consumible.DISPONIBLE;
                                datos.ALMACENAMIENTO = consumible.ALMACENAMIENTO;
                                datos.RESERVA = consumible.RESERVA;
                                datos.COMENTARIO = consumible.COMENTARIO;
                                datos.BLOQ = consumible.BLOQ;
                                datos.PESO = consumible.PESO;
                                datos.SUSTITUTO = consumible.SUSTITUTO;
                                consumiblesSoloStockNegativos.Add(datos);
                            }
                        }
                        #endregion
                        #region Rellenamos_Grid_Cambio_Consumible
                        // Only the id, warehouse, position taken from HUECO and stock reach the
                        // grid; the other copied fields are not shown.
                        ObservableCollection<Consumible_Grid> listaDeConsumible = new ObservableCollection<Consumible_Grid>();

                        foreach (DatosConsumibleStockCentro consumible in consumiblesSoloStockNegativos)
                        {
                            Consumible_Grid consumibleEnGrid = new Consumible_Grid();
                            consumibleEnGrid.idConsumible = consumible.IDCONSUMIBLE;
                            consumibleEnGrid.almacen = consumible.ALMACEN;
                            consumibleEnGrid.posicion = consumible.HUECO;
                            consumibleEnGrid.stock = consumible.STOCK;

                            listaDeConsumible.Add(consumibleEnGrid);
                            // Set inside the loop, so it changes only when at least one row was
                            // added.
                            conStock = false;
                        }
                        gridConsumiblesHijos.ItemsSource = listaDeConsumible;
                        // Marked only after the grid has been filled; if the query throws first,
                        // the flag stays false and the next appearance tries again.
                        escuchador = true;
                        #endregion
                    });
                }
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> MostarConsumiblesConStockNegativo -> " + ex.Message);
            }
        }

        private async void CheckBox_CheckedChangedModalAlmacen(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                PopUpCarga.IsOpen = true;
                // Counts the rows of gridAlmacenes whose seleccionado is true; with none checked
                // the accept button is disabled, and with one or more, for example two, it is
                // enabled. A null ItemsSource or a failing cast is logged and leaves the loading
                // popup open.
                int contador = 0;
                foreach (ItemGridAlmacenes almacen in (IEnumerable)gridAlmacenes.ItemsSource)
                {
                    if (almacen.seleccionado == true)
                    {
                        contador = contador + 1;
                    }
                }

                if (contador == 0)
                {
                    Btn_Aceptar_Modal.IsEnabled = false;
                }
                else
                {
                    Btn_Aceptar_Modal.IsEnabled = true;
                }
                PopUpCarga.IsOpen = false;
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> CheckBox_CheckedChangedModalAlmacen -> " + ex.Message);
            }
        }

        private async void limpiarGridAlmacenes(int pos)
        {
            try
            {
                // Declared async but contains no await, so it runs to completion before the caller
                // continues. The chosen row is selected in column 3 and set false before the loop,
                // so it ends unchecked even though the loop skips it.
                gridAlmacenes.SelectCellAtRowIndex(pos, 3);
                gridAlmacenes.SetCellValue(pos, 3, false);
                for (int i = 0; i < gridAlmacenes.Items.Count; i++)
                {
                    if (i != pos)
                    {
                        // Column 3 is read as text and compared with "True", the ToString form of
                        // a true bool; each such row other than pos is selected and set false, so
                        // afterwards no row is checked.
                        if (gridAlmacenes.GetCellValue(i, 3).ToString().Equals("True"))
                        {
                            gridAlmacenes.SelectCellAtRowIndex(i, 3);
                            gridAlmacenes.SetCellValue(i, 3, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> Menu_botonInferior_Salir -> " + ex.Message);
            }
        }

        private async void AñadirConsumible(object sender, EventArgs e)
        {
            try
            {
                // The loading popup is opened once here and closed at the end of each pass of the
                // loop below.
                PopUpCarga.IsOpen = true;


                bool consumibleAñadido = false;
                DatosConsumibleStockCentro datoRetorno;
                // The whole request is repeated until a returned row's IDCONSUMIBLE equals the
                // text of _idConsumible; a pass with no matching row, including an empty list,
                // starts another request.
                while (!consumibleAñadido)
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        #region Llamadas
                        // Clears the stored request data, saves the new request, then polls every
                        // 10 ms until App.peticionAPI reports the answer finished, before reading
                        // the list filtered by the text of _posicion_Almacen.
                        App.peticionAPI.GuardarDatoRest(new DatosRest());
                        DatosRest datosRest = new DatosRest();
                        datosRest.ConsultaterminadaAlistamienot = true;
                        datosRest.TipoConsulta = "listarSoloConsumiblesStockCentroSinAlmacenes";
                        datosRest.ModuloDatosConsultasRest = "Roturadeherramienta_Gestion.xaml -> Roturadeherramienta_Gestion.xaml.cs -> AñadirConsumible";
                        App.peticionAPI.GuardarStokcNegativoIncial(datosRest);
                        while (App.peticionAPI.RespuestaTerminadaBooleanoPaZ() == false)
                        {
                            await Task.Delay(10);
                        }
                        List<DatosConsumibleStockCentro> consumiblesSoloStockNegativos = App.peticionAPI.ConsumibilesStockNegativoIncial(_posicion_Almacen.Text);
                        bool escribir = false;
                        String IdcentroxD2 = "";

                        // While App.DatosCiclo.IDConsumiblePadre is null, the first row seeds the
                        // cycle data: centre, with a fixed fallback literal when CENTRO is null,
                        // operator from BLOQ, cycle, program name, an in-progress status and the
                        // parent id itself. Because the parent id is set there, later rows in the
                        // same pass only reach the else branch.
                        foreach (var consumible in consumiblesSoloStockNegativos)
                        {
                            ///Primera vez
                            if (App.DatosCiclo.IDConsumiblePadre == null)
                            {
                                escribir = true;

                                if (consumible.CENTRO == null)
                                {
                                    IdcentroxD2 = "WM01";
                                }
                                else
                                {
                                    IdcentroxD2 = consumible.CENTRO;
                                }

                                // App.DatosCiclo.Idcentro and App.Idcentro receive the same value;
                                // App.Idcentro is what the warehouse label in
                                // Btn_Aceptar_Modal_Clicked later shows.
                                App.DatosCiclo.Idcentro = IdcentroxD2;

                                App.Idcentro = IdcentroxD2;
                                App.Operario = consumible.BLOQ;
                                App.Ciclo = App.DatosCiclo.Ciclo;
                                App.Nombre_Programa = App.DatosCiclo.Programa_Activo;
                                App.Status = Recursos.EnProgreso;
                                // Set last in this branch, so the branch runs for one row only;
                                // OnAppearing copies this value into datoPadre2.
                                App.DatosCiclo.IDConsumiblePadre = consumible.IDCONSUMIBLE;

                            }
                            else if (consumible.IDCONSUMIBLE.Equals(App.DatosCiclo.IDConsumiblePadre))
                            {
                                escribir = true;
                            }

                            ///Sacar STOCK DEL CONSUMIBLE
                            if (_idConsumible.Text.Equals(consumible.IDCONSUMIBLE))
                            {
                                // Matching is checked on every row whichever parent-id branch ran;
                                // Equals on a null _idConsumible.Text throws, the outer catch logs
                                // it and the loop ends.
                                consumibleAñadido = true;
                                datoRetorno = consumible;
                            }
                        }

                        // Closes the loading popup after each pass, so when the loop repeats,
                        // later requests run with the popup already closed.
                        PopUpCarga.IsOpen = false;
                        #endregion
                    });
                }
            }
            catch (Exception ex)
            {
                Bitacora.escribir("Roturadeherramienta_Gestion.xaml.cs -> AñadirConsumible -> " + ex.Message);
            }
        }
    }
}
