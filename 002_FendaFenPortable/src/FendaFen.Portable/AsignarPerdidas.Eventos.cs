/*
 * Handles the loss-type page's events: filtering the grid by search text, stepping back through
 * the levels of losses, and a popup for picking the operation that caused the loss. After that
 * pick, the choice is saved or sent back. The flags isGrupoPerdidas, isPerdidas and isSubperdidas
 * mark which level the grid shows. Observaciones holds the list the search filters, so a back step
 * swaps both. cargarPopUpOperacionesCausantes opens the popup and dims the rest of the page,
 * Btn_Cancelar_Clicked undoes that, and Btn_Aceptar_Clicked reads the choice.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFIndiferidaRequest;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.ViewModels.Planificado;
using static FendaFen.Portable.ViewModels.Planificado.Planificado_AsignarOF_ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class AsignarPerdidas : ContentPage
    {
        private void BusquedaEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Any exception here, such as a null titulo or descripcion on an item, is swallowed
            // and the grid keeps the source it had.
            try
            {
                //Lista que recibo
                ObservableCollection<ItemObservacionesTipo> primerPromt = Observaciones.data;

                //Lista que me creo para hacer el filtrado
                ObservableCollection<ItemObservacionesTipo> listaFiltrado = new ObservableCollection<ItemObservacionesTipo>();

                //Variable que permite la busqueda no sensible a mayusculas
                StringComparison stringComparison = StringComparison.OrdinalIgnoreCase;
                //El texto a filtrar
                string texto = BusquedaEntry.Text;

                //Recorro la lista raiz y voy añadiendo en la lista filtrada aquellos que cumplen las condiciones
                for (int i = 0; i < primerPromt.Count; i++)
                {
                    // Matches titulo or descripcion case-insensitively and keeps the list's order;
                    // for example "tor" keeps an item titled "Motor", and an empty text keeps
                    // every item.
                    if (primerPromt[i].titulo.Contains(texto, stringComparison) || primerPromt[i].descripcion.Contains(texto, stringComparison) || texto.Equals(""))
                    {
                        listaFiltrado.Add(primerPromt[i]);
                    }

                }

                //Substituyo el data que se muestra por la filtrada
                gridTipoPerdidas.ItemsSource = listaFiltrado;

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Goes up one level and closes the modal at the top level. A level with no data is skipped
        /// by calling again with the flags already moved. From subperdidas with both
        /// PerdidasFiltrado and GrupoPerdidas empty, the calls go to perdidas, then grupo, then
        /// close the page.
        /// </summary>
        private void handle_navigate(object sender, EventArgs args)
        {
            if (isGrupoPerdidas)
            {
                isGrupoPerdidas = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync().ConfigureAwait(true);
                });
            }
            else if (isPerdidas)
            {
                isPerdidas = false;
                isGrupoPerdidas = true;
                if (GrupoPerdidas.data.Count != 0)
                {
                    // Each time this branch runs, another PerdidaDataGrid command is added to the
                    // grid.
                    gridTipoPerdidas.Commands.Add(new PerdidaDataGrid());
                    this.gridTipoPerdidas.ItemsSource = GrupoPerdidas.data;
                    // The search now filters this level's list.
                    Observaciones = GrupoPerdidas;
                }
                else
                {
                    handle_navigate(sender, args);
                }
            }
            else if (isSubperdidas)
            {
                isSubperdidas = false;
                isPerdidas = true;
                // PerdidasFiltrado.data may be null here; null counts as empty and the level is
                // skipped.
                if (PerdidasFiltrado.data != null && PerdidasFiltrado.data.Count != 0)
                {
                    gridTipoPerdidas.Commands.Add(new PerdidaDataGrid());
                    this.gridTipoPerdidas.ItemsSource = PerdidasFiltrado.data;
                    Observaciones = PerdidasFiltrado;
                }
                else
                {
                    handle_navigate(sender, args);
                }
            }
            else
            {
                // With no level flag set, the page simply closes.
                isGrupoPerdidas = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync().ConfigureAwait(true);
                });
            }
        }

        /// <summary>
        /// Este metodo carga las posibles operaciones causantes en el grid del popup.
        /// </summary>
        public async void cargarPopUpOperacionesCausantes()
        {
            try
            {
                // The popup is shown, and the header, search box and grid are disabled and dimmed
                // until Btn_Cancelar_Clicked restores them.
                popupOperacionCausante.IsVisible = true;
                cabecera.IsEnabled = false;
                busquedaEntryGrid.IsEnabled = false;
                gridTipoPerdidas.IsEnabled = false;

                cabecera.Opacity = 0.6;
                busquedaEntryGrid.Opacity = 0.6;
                gridTipoPerdidas.Opacity = 0.6;

                // The list is fetched once and reused on later openings. It comes from the first
                // selected item's OF and operation order, else from the operation the page was
                // opened with, else from the machine's OF when piezaAchatarrada. With none of
                // these, the information is saved at once without choosing an operation.
                if (operacionesLista == null || operacionesLista.Count == 0) {
                    if (Seleccionados.Count > 0 && Seleccionados[0].refOF != "-" && Seleccionados[0].refOF != "" && Seleccionados[0].ordenOperacion != -1)
                    {
                        operacionesLista = await _operacionesService.Get_Operaciones_Anterior(Seleccionados[0].refOF, Seleccionados[0].ordenOperacion);
                    }
                    else if (operacion != null && operacion.idOperacion != "")
                    {
                        operacionesLista = await _operacionesService.Get_Operaciones_Anterior(operacion.numeroOF, operacion.ordenOperacion);

                    } else if (maquinaActual._OF != "-" && maquinaActual._OF != "" && maquinaActual.ordenOperacion != -1 && piezaAchatarrada)
                    {
                        operacionesLista = await _operacionesService.Get_Operaciones_Anterior(maquinaActual._OF, maquinaActual.ordenOperacion);

                    }
                    else
                    {
                        guardarInformacion(Seleccionados, observacionAGuardar);
                        return;
                    }
                }

                posiblesOperacionesCausantesGrid.ItemsSource = operacionesLista;
                if (operacionesLista.Count != 0) //Si encuentra operaciones
                {
                    // First throws when the list holds no matching id, and Convert.ToInt32 throws
                    // on a non-numeric idOperacion; either way the catch below only writes to the
                    // console.
                    if (maquinaActual._OF != "-" && maquinaActual._OF != "" && maquinaActual.ordenOperacion != -1)
                    {
                        //Marcamos como seleccionada la operacion actual de la máquina
                        posiblesOperacionesCausantesGrid.SelectItem(operacionesLista.First(f => maquinaActual.idOperacion == f.idOperacion));
                    } else if (operacion != null && operacion.idOperacion != "")
                    {
                        //Marcamos como seleccionada la operacion de la que hemos partido
                        posiblesOperacionesCausantesGrid.SelectItem(operacionesLista.First(f => Convert.ToInt32( operacion.idOperacion ) == f.idOperacion));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }


        }

        public void Btn_Cancelar_Clicked(System.Object sender, System.EventArgs e) 
        {

            //Hacemos invisible el PopUp de seleccion de operaciones
            popupOperacionCausante.IsVisible = false;
            cabecera.IsEnabled = true;
            busquedaEntryGrid.IsEnabled = true;
            gridTipoPerdidas.IsEnabled = true;

            cabecera.Opacity = 1;
            busquedaEntryGrid.Opacity = 1;
            gridTipoPerdidas.Opacity = 1;
        }


        /// <summary>
        /// The causing operation is the grid's selection, else the machine's current operation in
        /// the list, else an empty new Operaciones. Then either the observation and operation are
        /// sent as "observacionSeleccionada" and the modal closes, or, when posiblesVariantes
        /// returns false, the information is saved.
        /// </summary>
        public async void Btn_Aceptar_Clicked(System.Object sender, System.EventArgs e)
        {
            //Conseguimos informacion de operacion causante
            Operaciones ope = new Operaciones();
            if (posiblesOperacionesCausantesGrid.SelectedItems.Count > 0)
            {
                ope = (Operaciones)posiblesOperacionesCausantesGrid.SelectedItem;
            } else
            {
                //Sin seleccion, usamos la operacion actual de la máquina
                ope = operacionesLista.FirstOrDefault(f => maquinaActual.idOperacion == f.idOperacion) ?? ope;
            }


            idOperacionCausante = ope.idOperacion;
            observacionAGuardar.idOperacionCausante = idOperacionCausante;
            if (subscribeAsignarOFSolicitarOperacion)
            {
                ItemPerdidaOF itemPerdidaOF = new ItemPerdidaOF
                {
                    observacion = observacionAGuardar,
                    informacionOF = operacion
                };
                MessagingCenter.Send(this, "observacionSeleccionada", itemPerdidaOF);
                // The pop runs without animation and is not awaited.
                App.Current.MainPage.Navigation.PopModalAsync(false);

            } else if (!await posiblesVariantes())
            {
                guardarInformacion(Seleccionados, observacionAGuardar);
            }
        }

    }
}
