/*
 * Event handlers for a page that adds consumables to a warehouse. Choosing a type filters the
 * consumable picker. Once both a consumable and a warehouse are chosen, the quantity input is
 * reset to 1 and capped from the warehouse's total text. For consumables with serial numbers, a
 * grid of serial-number rows is also shown. Changing the quantity grows or trims that grid. The
 * autocomplete button instead rebuilds the grid with generated serials. The handlers share the
 * fields consumibleSeleccionado, orden and tipoSeleccionado, and show the loading overlay while
 * rows are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Input;
using FendaFen.Portable.Models.Consumibles;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles_Alta : ContentPage
    {
        private void handle_Cantidad_Changed(object sender, ValueChangedEventArgs e)
        {
            if(sender == null)
                return;

            // Only consumables with serial numbers show the grid, so quantity changes for other
            // consumables leave the rows alone.
            if (gridNseries.IsVisible)
            {
                PopUpCarga.IsVisible = true;
                PopUpCargaStack.IsVisible = true;
                RadNumericInput input = sender as RadNumericInput;
                ObservableCollection<itemNSerie> observableList = (ObservableCollection<itemNSerie>)gridNseries.ItemsSource;
                int ID_nSerie = observableList.Count;
                // Trimming removes rows from the end by their orden, so orden values must run
                // 1..Count. For example, with 5 rows and a value of 3, orden 5 and then orden 4
                // are removed. Single throws unless exactly one row carries that orden.
                if (input.Value < observableList.Count)
                {
                    for (int i = ID_nSerie; i > input.Value; i--)
                    {
                        var nserieEliminar = observableList.Where(s => s.orden == ID_nSerie).Single();
                        observableList.Remove(nserieEliminar);
                        ID_nSerie--;
                    }
                }
                else if (input.Value > observableList.Count)
                {
                    // Growing appends blank rows that continue the numbering. For example, with 2
                    // rows and a value of 4, rows with id and orden 3 and 4 are added, each with
                    // an empty serial.
                    for (int i = ID_nSerie; i < input.Value; i++)
                    {
                        observableList.Add(new itemNSerie { id = ID_nSerie + 1, orden = ID_nSerie + 1, nSerie = "" });
                        ID_nSerie++;
                    }
                }
                gridNseries.ItemsSource = observableList;
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
            }
        }

        private async void Btn_autocompletar_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
                return;

            // Refreshes the cached consumable when the picker now holds a different id. The cast
            // assumes the picker has a selection.
            if(consumibleSeleccionado == null || consumibleSeleccionado.id != ((itemHerramienta) comboConsumibles.SelectedItem).id)
                 consumibleSeleccionado = (itemHerramienta) comboConsumibles.SelectedItem;

            // The awaited number is the base for the new ids. It is fetched before the overlay is
            // shown.
            int ID_nSerie = await Get_consumible_nSerie();
            int ordenNSerie = 1;

            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;
            ObservableCollection<itemNSerie> listaNSeries = new ObservableCollection<itemNSerie>();
            // Builds a new list, so any serials already typed into the grid are replaced. Ids
            // continue from the fetched number while orden restarts at 1. For example, with a base
            // of 7 and a quantity of 2, the ids are 8 and 9, the orden values are 1 and 2, and the
            // serials are the consumable id followed by "_NS_8" and "_NS_9".
            while (Cantidad.Value > listaNSeries.Count)
            {
                listaNSeries.Add(new itemNSerie { id = ID_nSerie + 1, orden = ordenNSerie, nSerie = consumibleSeleccionado.id + "_NS_" + (ID_nSerie + 1) });
                ID_nSerie++;
                ordenNSerie++;
            }          
            gridNseries.ItemsSource = listaNSeries;
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Evento para controlar las acciones al cambiar el selector de consumibles
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_cambio_consumible(object sender, EventArgs e)
        {
            if(sender == null)
                return;

            RadListPicker item = sender as RadListPicker;

            if (item.SelectedItem != null)
                consumibleSeleccionado = (itemHerramienta)comboConsumibles.SelectedItem; 

            // Nothing is set up until both pickers have a selection. orden is 1 for consumables
            // with serial numbers and 0 otherwise.
            if (item.SelectedItem != null && comboAlmacenes.SelectedItem != null && ((itemHerramienta)item.SelectedItem).tieneNserie)
            {
                orden = 1;
                cargarDatosGrid();
                gridNseries.IsVisible = true;
                Btn_Autocompletar.IsVisible = true;
                Cantidad.IsVisible = true;
                Cantidad.Value = 1;
                // The warehouse total is split on '/' and the first number is subtracted from the
                // second. For example, "3/10" gives a maximum of 7. Text without a '/' or with
                // non-numeric parts makes int.Parse or the index throw.
                Cantidad.Maximum = int.Parse(((itemAlmacen)comboAlmacenes.SelectedItem).total.Split('/')[1]) - int.Parse(((itemAlmacen)comboAlmacenes.SelectedItem).total.Split('/')[0]);
            }
            else if (item.SelectedItem != null && comboAlmacenes.SelectedItem != null && !((itemHerramienta)item.SelectedItem).tieneNserie)
            {
                // This branch leaves the grid's visibility untouched; it is hidden only when the
                // type picker clears the consumable.
                orden = 0;
                Cantidad.IsVisible = true;
                Cantidad.Value = 1;
                Cantidad.Maximum = int.Parse(((itemAlmacen)comboAlmacenes.SelectedItem).total.Split('/')[1]) - int.Parse(((itemAlmacen)comboAlmacenes.SelectedItem).total.Split('/')[0]);
            }
        }

        /// <summary>
        /// Evento para controlar las acciones al cambiar el selector de almacenes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_cambio_almacen(object sender, EventArgs e)
        {
            if(sender == null)
                return;

            RadListPicker item = sender as RadListPicker;

            if ((itemAlmacen) item.SelectedItem != null)
            {
                // The label shows the warehouse total text unchanged, next to the localized
                // capacity caption.
                Label_Data_Almacen.Text = LangFile.Capacidad + ": " + ((itemAlmacen)item.SelectedItem).total;
                Label_Data_Almacen.IsVisible = true;
            }
            else
            {
                Label_Data_Almacen.IsVisible = false;
            }

            // This repeats the consumable handler's setup, so the form ends in the same state
            // whichever picker is chosen last.
            if (comboConsumibles.SelectedItem != null && (itemAlmacen)item.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie)
            {
                orden = 1;
                cargarDatosGrid();
                gridNseries.IsVisible = true;
                Btn_Autocompletar.IsVisible = true;
                Cantidad.IsVisible = true;
                Cantidad.Value = 1;
                Cantidad.Maximum = int.Parse(((itemAlmacen) comboAlmacenes.SelectedItem).total.Split('/')[1]) - int.Parse(((itemAlmacen)comboAlmacenes.SelectedItem).total.Split('/')[0]);
            }
            else if (comboConsumibles.SelectedItem != null && (itemAlmacen)item.SelectedItem != null && !((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie)
            {
                orden = 0;
                Cantidad.IsVisible = true;
                Cantidad.Value = 1;
                Cantidad.Maximum = int.Parse(((itemAlmacen)comboAlmacenes.SelectedItem).total.Split('/')[1]) - int.Parse(((itemAlmacen)comboAlmacenes.SelectedItem).total.Split('/')[0]);
            }
        }

        /// <summary>
        /// Evento para controlar las acciones al cambiar el selector de tipo de consumibles
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handle_cambio_tipo(object sender, EventArgs e)
        {
            if(sender == null)
                return;

            RadListPicker item = sender as RadListPicker;

            if ((itemTipoHerramienta)item.SelectedItem != null)
            {
                comboConsumibles.IsEnabled = true;
                tipoSeleccionado = true;
                // Limits the consumables to those whose type id matches the chosen type.
                comboConsumibles.ItemsSource = listaHerramientas.ToList().FindAll(x => x.idConsumibles_tipos == ((itemTipoHerramienta)item.SelectedItem).id);
            }

            // A consumable already chosen is kept only if its tipo text equals the new type's
            // name. Otherwise it is cleared and the serial grid and autocomplete button are
            // hidden.
            if ((itemTipoHerramienta)item.SelectedItem != null && comboConsumibles.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tipo != ((itemTipoHerramienta)item.SelectedItem).nombre)
            {
                comboConsumibles.SelectedItem = null;
                gridNseries.IsVisible = false;
                Btn_Autocompletar.IsVisible = false;
                orden = 0;
            }
        }
        public void volverAtras()
        {
            // The "volviendoAtras" message is sent only on iOS; on other platforms this method
            // does nothing.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
        }
    }
}
