/*
 * Drives the edit popup of the Validador page. Abrir_Popup fills its date pickers, combos and text
 * fields from the first selected item. The ValueChanged handlers then keep the proyecto, pieza,
 * parte, programa and serial-number combos consistent while the user edits: lower combos are
 * rebound to subsets of the full lists filtered by the chosen parent id, and choosing a lower item
 * selects its parents upward. The shared comboChanging flag makes each guarded handler ignore the
 * change events raised by these programmatic assignments. After each change ngIfs recomputes which
 * rows and inputs are visible, and accepting writes back through actualizarJValidador before the
 * popup closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaFen.Portable;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Validador : ContentPage
    {
        /// <summary>
        /// Loads the popup from a selection. The whole list is kept in selectedItems, but only the
        /// first item's values are shown. Combos are filled from the top (tipo, perdida, proyecto)
        /// down through the hierarchy, then lotes, operario and the text fields. Visibility is
        /// computed last, because ngIfs reads the selections and the usaLotes field set before it.
        /// </summary>
        public void Abrir_Popup(List<ItemValidador> listaSeleccionados)
        {
            // Raised first so that the SelectedItem assignments below do not run the ValueChanged
            // handlers, which would refilter and clear the combos being filled. It is lowered only
            // after the popup is open.
            comboChanging = true;
            selectedItems = listaSeleccionados;
            // Every later field read uses this item; the other selected items are not consulted
            // here.
            firstSelectedItem = listaSeleccionados.FirstOrDefault();

            //DateTime
            Rdtp_fechaIni.Date = firstSelectedItem.fechaini;
            Rdtp_fechaFin.Date = firstSelectedItem.fechafin;

            //Tipo
            ViewModelTipo comboTipoList = new ViewModelTipo();
            // The tipo list holds string values, so the numeric id is compared as text; with no
            // match the selection becomes null.
            var selectedTipo = comboTipoList.Items.Where(x => x.Value == firstSelectedItem.idProcesos_Tipo.ToString()).FirstOrDefault();
            comboTipo.SelectedItem = selectedTipo;

            //Perdida
            MyCombo selectedPerdida = comboPerdidasList.Items.Where(x => x.value == firstSelectedItem.idPerdida).FirstOrDefault();
            comboPerdidas.SelectedItem = selectedPerdida;

            //Cargar Proyecto,Pieza,Partes,Programa o Nserie
            MyComboProyecto selectedProyecto = comboProyectosList.Items.Where(x => x.value == firstSelectedItem.idCamprint_proyecto).FirstOrDefault();

            comboProyectos.SelectedItem = selectedProyecto;

            #region Cargar Pieza,Partes y Programa 
            // The serial-number list is narrowed by the deepest level set in the item: by parte
            // when idCamprint_parte > 0, else by pieza, else by proyecto. Example: proyecto 5,
            // pieza 12 and parte 0 bind the piezas of OF 5, the partes whose idPieza is "12", the
            // full programas list, and the nseries whose idPieza is "12".
            if (firstSelectedItem.idCamprint_proyecto > 0)
            {
                var comboPiezasFiltrado = comboPiezasList.Items.Where(x => x.idOF == firstSelectedItem.idCamprint_proyecto);
                // Rebinding to a new collection built from the filtered query limits the pieza
                // combo to pieces of this project.
                comboPiezas.BindingContext = new MyComboPiezaList(new System.Collections.ObjectModel.ObservableCollection<MyComboPieza>(comboPiezasFiltrado));
                MyComboPieza selectedPieza = comboPiezasFiltrado.Where(x => x.value == firstSelectedItem.idCamprint_pieza).FirstOrDefault();

                comboPiezas.SelectedItem = selectedPieza;
                if (firstSelectedItem.idCamprint_pieza > 0)
                {
                    // Partes store idPieza as a string, hence the ToString on the numeric pieza
                    // id.
                    var comboPartesFiltrado = comboPartesList.Items.Where(x => (x.idPieza == firstSelectedItem.idCamprint_pieza.ToString()));

                    comboPartes.BindingContext = new MyComboParteList(new System.Collections.ObjectModel.ObservableCollection<MyComboParte>(comboPartesFiltrado));
                    MyComboParte selectedParte = comboPartesFiltrado.Where(x => x.value == firstSelectedItem.idCamprint_parte).FirstOrDefault();

                    comboPartes.SelectedItem = selectedParte;
                    if (firstSelectedItem.idCamprint_parte > 0)
                    {
                        // Programas and nseries are both narrowed by the parte id here, compared
                        // as numbers.
                        var comboProgramasFiltrado = comboProgramasList.Items.Where(x => x.idParte == firstSelectedItem.idCamprint_parte);

                        comboProgramas.BindingContext = new MyComboProgramaList(new System.Collections.ObjectModel.ObservableCollection<MyComboPrograma>(comboProgramasFiltrado));
                        MyComboPrograma selectedPrograma = comboProgramasFiltrado.Where(x => x.value == firstSelectedItem.idCamprint_programa).FirstOrDefault();
                        comboProgramas.SelectedItem = selectedPrograma;
                        var comboNseriesFiltrado = comboNseriesList.Items.Where(x => x.idParte == firstSelectedItem.idCamprint_parte);

                        comboNseries.BindingContext = new MyComboNseriesList(new System.Collections.ObjectModel.ObservableCollection<MyComboNseries>(comboNseriesFiltrado));
                        // Runs after the nseries combo is rebound, since cargarNserie reads that
                        // BindingContext to pick the item and to decide on manual entry.
                        cargarNserie(firstSelectedItem.idHPi, firstSelectedItem.nuevoNserie);


                    }
                    else
                    {
                        // With no parte, programas go back to the full unfiltered list with no
                        // selection.
                        comboProgramas.BindingContext = comboProgramasList;
                        comboProgramas.SelectedItem = null;

                        var comboNseriesFiltrado = comboNseriesList.Items.Where(x => (x.idPieza == firstSelectedItem.idCamprint_pieza.ToString()));

                        comboNseries.BindingContext = new MyComboNseriesList(new System.Collections.ObjectModel.ObservableCollection<MyComboNseries>(comboNseriesFiltrado));
                        cargarNserie(firstSelectedItem.idHPi, firstSelectedItem.nuevoNserie);
                    }
                }
                else
                {
                    // With no pieza, partes and programas show their full lists, and only the
                    // nseries are narrowed, by project.
                    comboPartes.BindingContext = comboPartesList;
                    comboPartes.SelectedItem = null;
                    comboProgramas.BindingContext = comboProgramasList;
                    comboProgramas.SelectedItem = null;

                    //Filtramos nserie del proyecto seleccionado
                    var comboNseriesFiltrado = comboNseriesList.Items.Where(x => x.idOF == firstSelectedItem.idCamprint_proyecto);

                    comboNseries.BindingContext = new MyComboNseriesList(new System.Collections.ObjectModel.ObservableCollection<MyComboNseries>(comboNseriesFiltrado));
                    cargarNserie(firstSelectedItem.idHPi, firstSelectedItem.nuevoNserie);
                }

            }
            else
            {
                // With no project, every dependent combo shows its full list with nothing
                // selected. The manual serial entry is turned off and emptied, and cargarNserie is
                // not called on this path.
                comboPiezas.BindingContext = comboPiezasList;
                comboPiezas.SelectedItem = null;
                comboPartes.BindingContext = comboPartesList;
                comboPartes.SelectedItem = null;
                comboProgramas.BindingContext = comboProgramasList;
                comboProgramas.SelectedItem = null;

                comboNseries.BindingContext = comboNseriesList;
                nSerieTextInput = false;
                comboNseries.SelectedItem = null; 
                nuevoNserie = "";
            }
            #endregion


            //Cantidad del lote
            cargarCantidadLotes(firstSelectedItem.usaLotes, firstSelectedItem.cantidadParte, firstSelectedItem.cantidadLotesHistoricoOperacion);

            //Operario
            MyComboOperario selectedOperario = comboOperarioList.Items.Where(x => x.valor == firstSelectedItem.idOperario).FirstOrDefault();
            comboOperario.SelectedItem = selectedOperario;

            //Descripcion
            edt_Descripcion.Text = firstSelectedItem.descripcion;

            //Observaciones
            edt_Observacion.Text = firstSelectedItem.observacion;

            ngIfs();

            // Opened only once all values and visibilities are in place.
            PopUpEditar.IsOpen = true;
            comboChanging = false;

        }

        /// <summary>
        /// Recomputes the visibility of the popup rows from the visible* flags and the current
        /// selections. Each call sets every listed control, so it can be rerun after any change.
        /// Both row2 and row2_2 follow visibleProyecto.
        /// </summary>
        private void ngIfs()
        {
            #region Tipo
            if (visibleTipo)
            {
                row1.IsVisible = true;
            }
            else
            {
                row1.IsVisible = false;
            }
            #endregion
            #region Proyecto
            if (visibleProyecto)
            {
                row2.IsVisible = true;

            }
            else
            {
                row2.IsVisible = false;

            }
            //Pieza-Partes
            if (visibleProyecto)
            {
                row2_2.IsVisible = true;
            }
            else
            {
                row2_2.IsVisible = false;
            }
            #endregion

            #region Operario

            if (visibleOperario)
            {
                row3.IsVisible = true;

            }
            else
            {
                row3.IsVisible = false;

            }
            #endregion

            #region Observaciones
            //Observaciones
            if (visibleObservaciones)
            {
                row4.IsVisible = true;
            }
            else
            {
                row4.IsVisible = false;

            }
            #endregion




            #region Perdidas
            //Observaciones en perdidas
            if (comboPerdidas.SelectedItem != null && visibleTipo)
            {
                // The pérdida row needs both a chosen pérdida and the tipo row being visible.
                row5.IsVisible = true;
            }
            else
            {
                row5.IsVisible = false;
            }
            #endregion


            #region NSerie y NSerie Manual
            //Text input nserie
            if (nSerieTextInput && comboNseries.SelectedItem == null)
            {
                // The manual serial field appears only when manual input is allowed and no
                // existing serial is selected, the same rule cargarNserie applies at its end.
                ntry_nuevonSerie.IsVisible = true;

            }
            else
            {
                ntry_nuevonSerie.IsVisible = false;

            }
            #endregion

            #region Cantidad Lote
            // The usaLotes field comes from cargarCantidadLotes.
            if (usaLotes)
            {
                num_CantidadLote.IsVisible = true;
            }
            else
            {
                num_CantidadLote.IsVisible = false;

            }
            #endregion
        }
        /// <summary>
        /// Chooses between picking an existing serial and typing a new one, using the nseries list
        /// currently bound to comboNseries, so callers rebind that list first. Manual input starts
        /// allowed and is turned off if any item has idPans &gt; 0. Then the item whose idHP equals
        /// idHPi is selected. Example: two items with idPans 0 and no idHP match leave
        /// nSerieTextInput true with no selection, so the text field shows. A single item with
        /// idPans 3 hides the field whether or not a match is found.
        /// </summary>
        private void cargarNserie(int idHPi, string nuevoNserie)
        {
            nSerieTextInput = true;
            // Keeps the given text as the pending new serial.
            this.nuevoNserie = nuevoNserie;

            var comboNSeries = ((MyComboNseriesList)comboNseries.BindingContext).Items;

            for (int i = 0; i < comboNSeries.Count; i++)
            {
                if (comboNSeries[i].idPans > 0)
                {
                    nSerieTextInput = false;
                }
            }
            // With no match the selection is null, which lets the manual field show if input is
            // still allowed.
            var selectedNserie = comboNSeries.Where(x => x.idHP == idHPi).FirstOrDefault();

            comboNseries.SelectedItem = selectedNserie;
            if (nSerieTextInput && comboNseries.SelectedItem == null)
            {
                ntry_nuevonSerie.IsVisible = true;

            }
            else
            {
                ntry_nuevonSerie.IsVisible = false;
            }
        }
        /// <summary>
        /// Sets the lot quantity shown and the usaLotes field read by ngIfs. The quantity is the
        /// historical operation quantity when lots are used, otherwise a fixed 1.
        /// </summary>
        private void cargarCantidadLotes(bool usaLotes, int cantidadParte, int cantidadLotesHistoricoOperacion)
        {
            if (usaLotes)
            {
                //Cantidad lotes historico
                num_CantidadLote.Value = cantidadLotesHistoricoOperacion;
                this.usaLotes = true;

            }
            else
            {


                //Cantidad lotes 1
                num_CantidadLote.Value = 1;
                this.usaLotes = false;
            }
        }


        //ValuesChanged
        private void tipoChanged(Object sender, EventArgs e)
        {
            // Guard shared by the combo handlers. While the flag is set, the change events raised
            // by a handler's own assignments, or by Abrir_Popup, return at once. A single user
            // change therefore does not cascade into nested refiltering.
            if (!comboChanging)
            {
                comboChanging = true;
                // The tipo selection only affects visibility here.
                Tipo selectedTipo = (Tipo)comboTipo.SelectedItem;
                
                ngIfs();

                comboChanging = false;
            }

        }
        private void perdidaChanged(Object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;
                ngIfs();
                comboChanging = false;
            }

        }
        /// <summary>
        /// A chosen project narrows piezas, partes, programas and nseries to its idOF and clears
        /// their selections. Clearing the project restores all four full lists.
        /// </summary>
        private void ProyectoValueChanged(Object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;
                MyComboProyecto selectedProyecto = (MyComboProyecto)comboProyectos.SelectedItem;
                if (selectedProyecto != null)
                {
                    var comboPiezasFiltrado = comboPiezasList.Items.Where(x => x.idOF == selectedProyecto.value);
                    comboPiezas.BindingContext = new MyComboPiezaList(new System.Collections.ObjectModel.ObservableCollection<MyComboPieza>(comboPiezasFiltrado));
                    comboPiezas.SelectedItem = null;

                    var comboPartesFiltrado = comboPartesList.Items.Where(x => x.idOF == selectedProyecto.value);
                    comboPartes.BindingContext = new MyComboParteList(new System.Collections.ObjectModel.ObservableCollection<MyComboParte>(comboPartesFiltrado));
                    comboPartes.SelectedItem = null;

                    var comboProgramasFiltrado = comboProgramasList.Items.Where(x => x.idOF == selectedProyecto.value);
                    comboProgramas.BindingContext = new MyComboProgramaList(new System.Collections.ObjectModel.ObservableCollection<MyComboPrograma>(comboProgramasFiltrado));
                    comboProgramas.SelectedItem = null;

                    var comboNseriesFiltrado = comboNseriesList.Items.Where(x => x.idOF == selectedProyecto.value);

                    comboNseries.BindingContext = new MyComboNseriesList(new System.Collections.ObjectModel.ObservableCollection<MyComboNseries>(comboNseriesFiltrado));
                    comboNseries.SelectedItem = null;
                    // Reapplies the original item's serial. If its idHP is in the new project's
                    // list it is selected again; otherwise the manual-input rule decides.
                    cargarNserie(firstSelectedItem.idHPi, firstSelectedItem.nuevoNserie);
                }
                else
                {
                    comboPiezas.BindingContext = comboPiezasList;
                    comboPiezas.SelectedItem = null;
                    comboPartes.BindingContext = comboPartesList;
                    comboPartes.SelectedItem = null;
                    comboProgramas.BindingContext = comboProgramasList;
                    comboProgramas.SelectedItem = null;
                    comboNseries.BindingContext = comboNseriesList;
                    comboNseries.SelectedItem = null;
                }
                ngIfs();
                comboChanging = false;
            }

        }
        /// <summary>
        /// A chosen pieza selects its project upward and narrows partes, programas and nseries to
        /// its id, compared as text. Clearing the pieza refilters those three by the currently
        /// selected project instead.
        /// </summary>
        private void PiezaValueChanged(Object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;
                MyComboPieza selectedPieza = (MyComboPieza)comboPiezas.SelectedItem;

                if (selectedPieza != null)
                {
                    var selectedProyecto = comboProyectosList.Items.Where(x => x.value == selectedPieza.idOF).FirstOrDefault();
                    comboProyectos.SelectedItem = selectedProyecto;

                    var comboPartesFiltrado = comboPartesList.Items.Where(x => x.idPieza == selectedPieza.value.ToString());
                    comboPartes.BindingContext = new MyComboParteList(new System.Collections.ObjectModel.ObservableCollection<MyComboParte>(comboPartesFiltrado));
                    comboPartes.SelectedItem = null;


                    var comboProgramasFiltrado = comboProgramasList.Items.Where(x => x.idPieza == selectedPieza.value.ToString());
                    comboProgramas.BindingContext = new MyComboProgramaList(new System.Collections.ObjectModel.ObservableCollection<MyComboPrograma>(comboProgramasFiltrado));
                    comboProgramas.SelectedItem = null;

                    var comboNseriesFiltrado = comboNseriesList.Items.Where(x => x.idPieza == selectedPieza.value.ToString());

                    comboNseries.BindingContext = new MyComboNseriesList(new System.Collections.ObjectModel.ObservableCollection<MyComboNseries>(comboNseriesFiltrado));
                    comboNseries.SelectedItem = null;
                    cargarNserie(firstSelectedItem.idHPi, firstSelectedItem.nuevoNserie);
                }
                else
                {
                    //Volvemos a cargar el listado de partes de el proyecto seleccionado (si tiene)
                    MyComboProyecto proyectoSelected = (MyComboProyecto)comboProyectos.SelectedItem;
                    // Filters by the project that stays selected in the project combo.
                    var comboPartesFiltrado = comboPartesList.Items.Where(x => x.idOF == proyectoSelected.value);
                    comboPartes.BindingContext = new MyComboParteList(new System.Collections.ObjectModel.ObservableCollection<MyComboParte>(comboPartesFiltrado));
                    comboPartes.SelectedItem = null;

                    //Volvemos a cargar el listado de programas de el proyecto seleccionado (si tiene)
                    var comboProgramasFiltrado = comboProgramasList.Items.Where(x => x.idOF == proyectoSelected.value);
                    comboProgramas.BindingContext = new MyComboProgramaList(new System.Collections.ObjectModel.ObservableCollection<MyComboPrograma>(comboProgramasFiltrado));
                    comboProgramas.SelectedItem = null;

                    //Volvemos a cargar el listado de nseries de el proyecto seleccionado (si tiene)
                    var comboNseriesFiltrado = comboNseriesList.Items.Where(x => x.idOF == proyectoSelected.value);

                    comboNseries.BindingContext = new MyComboNseriesList(new System.Collections.ObjectModel.ObservableCollection<MyComboNseries>(comboNseriesFiltrado));
                    comboNseries.SelectedItem = null;
                    cargarNserie(firstSelectedItem.idHPi, firstSelectedItem.nuevoNserie);
                }
                ngIfs();
                comboChanging = false;
            }

        }
        /// <summary>
        /// A chosen parte selects its project and pieza upward and narrows programas and nseries to
        /// that parte. Without a parte, those lists are refiltered by the selected pieza. If
        /// neither is selected, the lists stay as they were and only visibility is updated.
        /// </summary>
        private void ParteValueChanged(Object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;
                //Parte changed
                MyComboParte selectedParte = (MyComboParte)comboPartes.SelectedItem;

                if (selectedParte != null)
                {
                    var selectedProyecto = comboProyectosList.Items.Where(x => x.value == selectedParte.idOF).FirstOrDefault();
                    comboProyectos.SelectedItem = selectedProyecto;

                    // Pieza values are numeric while parte.idPieza is text, so the pieza value is
                    // converted before comparing.
                    var selectedPieza = comboPiezasList.Items.Where(x => x.value.ToString() == selectedParte.idPieza).FirstOrDefault();
                    comboPiezas.SelectedItem = selectedPieza;


                    var comboProgramasFiltrado = comboProgramasList.Items.Where(x => x.idParte == selectedParte.value);
                    comboProgramas.BindingContext = new MyComboProgramaList(new System.Collections.ObjectModel.ObservableCollection<MyComboPrograma>(comboProgramasFiltrado));
                    comboProgramas.SelectedItem = null;

                    var comboNseriesFiltrado = comboNseriesList.Items.Where(x => x.idParte == selectedParte.value);

                    comboNseries.BindingContext = new MyComboNseriesList(new System.Collections.ObjectModel.ObservableCollection<MyComboNseries>(comboNseriesFiltrado));
                    comboNseries.SelectedItem = null;
                    cargarNserie(firstSelectedItem.idHPi, firstSelectedItem.nuevoNserie);
                }
                else if (comboPiezas.SelectedItem != null)
                {
                    //Volvemos a cargar el listado de programas de la pieza seleccionado (si tiene)
                    MyComboPieza selectedPieza = (MyComboPieza)comboPiezas.SelectedItem;
                    
                    var comboProgramasFiltrado = comboProgramasList.Items.Where(x => x.idPieza == selectedPieza.value.ToString());
                    comboProgramas.BindingContext = new MyComboProgramaList(new System.Collections.ObjectModel.ObservableCollection<MyComboPrograma>(comboProgramasFiltrado));
                    comboProgramas.SelectedItem = null;

                    //Volvemos a cargar el listado de nseries de el proyecto seleccionado (si tiene)
                    var comboNseriesFiltrado = comboNseriesList.Items.Where(x => x.idPieza == selectedPieza.value.ToString());

                    comboNseries.BindingContext = new MyComboNseriesList(new System.Collections.ObjectModel.ObservableCollection<MyComboNseries>(comboNseriesFiltrado));
                    comboNseries.SelectedItem = null;
                    cargarNserie(firstSelectedItem.idHPi, firstSelectedItem.nuevoNserie);
                }
                ngIfs();
                comboChanging = false;
            }

        }
        /// <summary>
        /// A chosen programa only selects its project, pieza and parte upward. The lists are not
        /// refiltered, and clearing the programa changes nothing but visibility.
        /// </summary>
        private void ProgramaValueChanged(Object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;
                MyComboPrograma selectedPrograma = (MyComboPrograma)comboProgramas.SelectedItem;
                if (selectedPrograma != null)
                {
                    var selectedProyecto = comboProyectosList.Items.Where(x => x.value == selectedPrograma.idOF).FirstOrDefault();
                    comboProyectos.SelectedItem = selectedProyecto;

                    var selectedPieza = comboPiezasList.Items.Where(x => x.value.ToString() == selectedPrograma.idPieza).FirstOrDefault();
                    comboPiezas.SelectedItem = selectedPieza;

                    var selectedParte = comboPartesList.Items.Where(x => x.value == selectedPrograma.idParte).FirstOrDefault();
                    comboPartes.SelectedItem = selectedParte;
                }

                ngIfs();
                comboChanging = false;

            }
        }
        /// <summary>
        /// Selecting a serial can hide the manual field, so visibility is recomputed.
        /// </summary>
        private void nSerieValueChanged(Object SEnder, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;
                ngIfs();

                comboChanging = false;
            }
        }

        /// <summary>
        /// Not guarded by comboChanging: every text edit is copied into nuevoNserie, the same field
        /// cargarNserie sets.
        /// </summary>
        private void nuevoNSerieValueChanged(Object sender, EventArgs e)
        {
            nuevoNserie = ntry_nuevonSerie.Text;
        }

        private void operarioValueChanged(object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;
                ngIfs();

                comboChanging = false;
            }
        }

        /// <summary>
        /// Writes the edits back through actualizarJValidador before closing.
        /// </summary>
        private void Aceptar_Popup_Clicked(object sender, EventArgs e)
        {
            actualizarJValidador();
            PopUpEditar.IsOpen = false;
        }

        /// <summary>
        /// Closes without writing back. The controls keep their values until the next Abrir_Popup
        /// reloads them.
        /// </summary>
        private void Cancelar_Popup_Clicked(object sender, EventArgs e)
        {
            PopUpEditar.IsOpen = false;
        }
    }
}
