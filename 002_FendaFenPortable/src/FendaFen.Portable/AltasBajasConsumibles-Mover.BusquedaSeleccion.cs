/*
 * Filters and selects consumable items for moving or writing off. Each keystroke in the search box
 * filters by the chosen consumable, the warehouse and the serial text. Whether the result reaches
 * gridConsumibles depends on tieneNserie and tipo_baja_consumibles. Grid selection and row
 * checkboxes keep each row's seleccionado flag in step. The quantity input falls back to 1 when
 * left empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.Consumibles;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using System.Net.Http;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Common;

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles_Mover : ContentPage
    {
        /// <summary>
        /// Only on iOS does this send "volviendoAtras" through MessagingCenter, with this page as
        /// sender; on other platforms it does nothing.
        /// </summary>
        private void volverAtras()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
        }
        /// <summary>
        /// Does nothing when no consumable is selected. Otherwise filters in a fixed order:
        /// consumable id, then warehouse name if a warehouse is chosen, then serial text if the box
        /// is not empty.
        /// </summary>
        public async void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            if (comboConsumibles.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie)
            {
                ObservableCollection<itemHerramienta> lista_serie_consumibles = listaHistorico.ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();
                if (comboAlmacenes.SelectedItem != null)
                {
                    lista_serie_consumibles = lista_serie_consumibles.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem).nombre).ToObservableCollection();
                }
                if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                {
                    // Contains is an ordinal, case-sensitive substring test, so "ab12" matches
                    // serial "Xab123" but not "AB12".
                    lista_serie_consumibles = lista_serie_consumibles.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                }
                // Sorted ascending by tUsado before being bound, so the grid is replaced by a new
                // collection on every keystroke.
                lista_serie_consumibles = lista_serie_consumibles.OrderBy(x => x.tUsado).ToList().ToObservableCollection();
                gridConsumibles.ItemsSource = lista_serie_consumibles;
                gridConsumibles.IsVisible = true;
            }
            else if (comboConsumibles.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie == false)
            {

                // Type 2 awaits a fresh list from get_datos_baja_sin_fifo on each text change
                // instead of using listaHistorico, then applies the same filters and ordering.
                if (this.tipo_baja_consumibles == 2)
                {
                    ObservableCollection<itemHerramienta> listaSinFifo = (await get_datos_baja_sin_fifo()).ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();
                    if (comboAlmacenes.SelectedItem != null)
                    {
                        listaSinFifo = listaSinFifo.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem).nombre).ToObservableCollection();
                    }
                    if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                    {
                        listaSinFifo = listaSinFifo.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                    }
                    listaSinFifo = listaSinFifo.OrderBy(x => x.tUsado).ToList().ToObservableCollection();
                    gridConsumibles.ItemsSource = listaSinFifo;
                    gridConsumibles.IsVisible = true;
                }
                else
                {
                    // Here the filtered list is never bound to the grid; its count only decides
                    // whether the quantity input and the accept button are offered.
                    ObservableCollection<itemHerramienta> lista_serie_consumibles = listaHistorico.ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();
                    if (comboAlmacenes.SelectedItem != null)
                    {
                        lista_serie_consumibles = lista_serie_consumibles.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem).nombre).ToObservableCollection();
                    }
                    if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                    {
                        lista_serie_consumibles = lista_serie_consumibles.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                    }

                    // With a warehouse chosen and no match, hides Cantidad, disables Btn_Aceptar
                    // and shows an alert; with no warehouse chosen, neither control is changed.
                    if (lista_serie_consumibles.Count == 0 && comboAlmacenes.SelectedItem != null)
                    {
                        Cantidad.IsVisible = false;
                        Btn_Aceptar.IsEnabled = false;
                        await this.DisplayAlert("", LangFile.NoHayNingunaHerramientaDisponible, "", LangFile.Aceptar);
                        return;
                    }
                    else if (comboAlmacenes.SelectedItem != null)
                    {
                        Cantidad.IsVisible = true;
                        Btn_Aceptar.IsEnabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the grid's selection changes into each row's seleccionado flag, touching only
        /// rows that are in the current ItemsSource.
        /// </summary>
        private async void OnClickSeleccionarRow(object sender, DataGridSelectionChangedEventArgs e)
        {
            ObservableCollection<itemHerramienta> lista = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            foreach (itemHerramienta row in e.AddedItems)
            {
                if (lista.Contains(row))
                {
                    row.seleccionado = true;
                }
            }
            foreach (itemHerramienta row in e.RemovedItems)
            {
                if (lista.Contains(row))
                {
                    row.seleccionado = false;
                }
            }
        }
        /// <summary>
        /// Makes checkbox selection exclusive: when posicionSeleccionada is not -1 and a box
        /// becomes checked, only rows sharing its idHistorico stay selected. Unchecking a box
        /// changes no flags here.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            if (posicionSeleccionada != -1 && e.Value)
            {
                // The checked row is read from the checkbox's BindingContext, so the box must be
                // bound to an itemHerramienta.
                itemHerramienta item = (itemHerramienta)(sender as CheckBox).BindingContext;
                foreach (itemHerramienta row in (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource)
                {
                    if (row.idHistorico != item.idHistorico)
                    {
                        row.seleccionado = false;
                    }
                    else {
                        row.seleccionado = true;
                    }
                }
            }
        }
        /// <summary>
        /// Runs when the quantity input's focus changes; it fills in a default so an empty quantity
        /// is never left behind.
        /// </summary>
        private void handle_Cantidad_Changed(object sender, FocusEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            var num = sender as RadNumericInput;
            if (!num.Value.HasValue)
            {
                // An empty value is replaced by 1.0, so clearing the field and leaving it yields a
                // quantity of 1.
                num.Value = 1.0;
            }
        }
    }
}
