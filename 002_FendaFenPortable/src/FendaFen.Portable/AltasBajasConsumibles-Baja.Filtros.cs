/*
 * Filters and presents the stock a user can write off on the consumables removal page. When the
 * warehouse picker or the search text changes, entries for the chosen consumable are narrowed by
 * warehouse name and serial-number substring, sorted by tUsado and bound to gridConsumibles. For
 * items without serial numbers outside mode 2, the page instead sizes the Cantidad input and
 * toggles Btn_Aceptar. Mode 2 reloads its rows through get_datos_baja_sin_fifo on every change,
 * while the other paths read the listaHistorico field. Grid selection is mirrored onto each row's
 * seleccionado flag, and the quantity input is kept non-null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Consumibles;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
#pragma warning disable 109

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles_Baja : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Runs when a warehouse is picked. It updates the capacity label first. Everything after
        /// that needs both a consumable and a warehouse to be selected, and otherwise leaves the
        /// grid and quantity controls as they were.
        /// </summary>
        private async void handle_cambio_almacen(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            var picker = sender as RadListPicker;

            if (picker.SelectedItem != null)
            {
                // The label joins the localized capacity caption to the selected warehouse's
                // total.
                Label_Data_Almacen.Text = LangFile.Capacidad + ": " + ((itemAlmacen)picker.SelectedItem).total;
                Label_Data_Almacen.IsVisible = true;
            }
            else
            {
                Label_Data_Almacen.IsVisible = false;
            }


            // Serial-numbered consumables are listed unit by unit in the grid instead of being
            // chosen by quantity.
            if (comboConsumibles.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie && picker.SelectedItem != null)
            {
                // Filters run in a fixed order: consumable id, then location name, then serial
                // substring. Each step builds a new collection, so listaHistorico itself is not
                // modified.
                ObservableCollection<itemHerramienta> lista = listaHistorico.ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();
                if (picker.SelectedItem != null)
                {
                    lista = lista.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)picker.SelectedItem).nombre).ToObservableCollection();
                }

                if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                {
                    // string.Contains is ordinal and case-sensitive, so a search for "ab12" does
                    // not match a serial "AB12".
                    lista = lista.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                }
                // Rows are sorted by ascending tUsado, so the lowest values appear first in the
                // grid.
                lista = new ObservableCollection<itemHerramienta>(lista.OrderBy(x => x.tUsado));
                gridConsumibles.ItemsSource = lista;
                gridConsumibles.IsVisible = true;
            }
            else if (comboConsumibles.SelectedItem != null && !((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie && picker.SelectedItem != null)
            {

                // Mode 2 fetches its rows asynchronously on each change instead of reading
                // listaHistorico. It shows them in the grid even for items without serial numbers.
                if (tipo_baja_consumibles == 2)
                {
                    ObservableCollection<itemHerramienta> lista2 = (await get_datos_baja_sin_fifo()).ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();
                    if (picker.SelectedItem != null)
                    {
                        lista2 = lista2.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)picker.SelectedItem).nombre).ToObservableCollection();
                    }

                    if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                    {
                        lista2 = lista2.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                    }
                    lista2 = new ObservableCollection<itemHerramienta>(lista2.OrderBy(x => x.tUsado));
                    gridConsumibles.ItemsSource = lista2;
                    gridConsumibles.IsVisible = true;
                }
                else
                {
                    ObservableCollection<itemHerramienta> lista = listaHistorico.ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();
                    if (picker.SelectedItem != null)
                    {
                        lista = lista.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)picker.SelectedItem).nombre).ToObservableCollection();
                    }

                    if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                    {
                        lista = lista.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                    }
                    // The maximum is the largest single row's cantidad, not the sum, and it never
                    // drops below 1. For example, rows with 3 and 5 give Maximum 5, and rows that
                    // all have 0 still give 1.
                    int cantidadMax = 1;
                    if (lista != null && lista.Count > 0)
                    {
                        foreach (itemHerramienta herramienta in lista)
                        {
                            if (herramienta.cantidad > cantidadMax)
                            {
                                cantidadMax = herramienta.cantidad;
                            }
                        }

                        // The quantity input is only revealed when comboAlmacenes has a selection,
                        // even though the value and maximum are reset regardless.
                        if (comboAlmacenes.SelectedItem != null)
                        {
                            Cantidad.IsVisible = true;
                        }
                        Cantidad.Value = 1;
                        Cantidad.Maximum = cantidadMax;
                        // Quantity mode does not use serial search, so the search box is hidden
                        // here.
                        BusquedaEntry.IsVisible = false;
                        Btn_Aceptar.IsEnabled = true;
                    }
                    else
                    {

                        // With no matching stock, acceptance is blocked and the user is told no
                        // item is available.
                        Cantidad.IsVisible = false;
                        BusquedaEntry.IsVisible = false;
                        Btn_Aceptar.IsEnabled = false;
                        await DisplayAlert("", LangFile.NoHayNingunaHerramientaDisponible, "", LangFile.Aceptar);
                    }
                }
            }
        }

        /// <summary>
        /// Reruns the same filtering when the search text changes. Unlike the warehouse handler,
        /// the warehouse filter here is optional and is read from comboAlmacenes rather than the
        /// sender.
        /// </summary>
        public async void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (comboConsumibles.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie)
            {
                // Without a warehouse selection, rows from every location for this consumable are
                // shown.
                ObservableCollection<itemHerramienta> lista = listaHistorico.ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();

                if (comboAlmacenes.SelectedItem != null)
                {
                    lista = lista.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem).nombre).ToObservableCollection();
                }

                if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                {
                    lista = lista.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                }
                lista = new ObservableCollection<itemHerramienta>(lista.OrderBy(x => x.tUsado));
                gridConsumibles.ItemsSource = lista;
                gridConsumibles.IsVisible = true;
            }
            else if (comboConsumibles.SelectedItem != null && !((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie)
            {
                if (tipo_baja_consumibles == 2)
                {
                    ObservableCollection<itemHerramienta> lista2 = (await get_datos_baja_sin_fifo()).ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();
                    if (comboAlmacenes.SelectedItem != null)
                    {
                        lista2 = lista2.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem).nombre).ToObservableCollection();
                    }

                    if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                    {
                        lista2 = lista2.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                    }
                    lista2 = new ObservableCollection<itemHerramienta>(lista2.OrderBy(x => x.tUsado));
                    gridConsumibles.ItemsSource = lista2;
                    gridConsumibles.IsVisible = true;
                }
                else
                {
                    ObservableCollection<itemHerramienta> lista = listaHistorico.ToList().FindAll(x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id).ToObservableCollection();
                    if (comboAlmacenes.SelectedItem != null)
                    {
                        lista = lista.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem).nombre).ToObservableCollection();
                    }

                    if (!string.IsNullOrEmpty(BusquedaEntry.Text))
                    {
                        lista = lista.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)).ToObservableCollection();
                    }

                    // This branch only toggles the quantity input and the accept button.
                    // Cantidad.Value and Maximum keep whatever the warehouse handler set, and with
                    // no warehouse selected nothing changes at all.
                    if (lista.Count == 0 && comboAlmacenes.SelectedItem != null)
                    {
                        Cantidad.IsVisible = false;
                        Btn_Aceptar.IsEnabled = false;
                        await DisplayAlert("", LangFile.NoHayNingunaHerramientaDisponible, "", LangFile.Aceptar);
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
        /// Copies the grid's selection changes onto each row's seleccionado flag, so later code can
        /// read the chosen units from the bound collection.
        /// </summary>
        private async void OnClickSeleccionarRow(object sender, DataGridSelectionChangedEventArgs e)
        {
            // The cast assumes ItemsSource was set by one of the filter handlers above, which
            // always assign an ObservableCollection of itemHerramienta.
            ObservableCollection<itemHerramienta> lista = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            foreach (itemHerramienta herr in e.AddedItems)
            {
                // Only rows still present in the currently bound collection are flagged or
                // unflagged.
                if (lista.Contains(herr))
                {
                    herr.seleccionado = true;
                }
            }

            foreach (itemHerramienta herr in e.RemovedItems)
            {
                if (lista.Contains(herr))
                {
                    herr.seleccionado = false;
                }
            }
        }

        /// <summary>
        /// Wired to a focus event, so a value the user cleared is restored to 1 when focus changes
        /// rather than on each keystroke.
        /// </summary>
        private void handle_Cantidad_Changed(object sender, FocusEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // The sender is expected to be a RadNumericInput; Value is nullable, which is why an
            // empty input shows up as null.
            var picker = sender as RadNumericInput;
            if (picker.Value == null)
            {
                picker.Value = 1;
            }
        }

        /// <summary>
        /// Signals a backward navigation through MessagingCenter with this page as sender. This
        /// only happens on iOS, so on other platforms the method does nothing.
        /// </summary>
        private void volverAtras()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                // Subscribers must listen for the "volviendoAtras" message with this page type as
                // the sender type to receive it.
                MessagingCenter.Send(this, "volviendoAtras");
            }
        }
    }
}
