/*
 * Reacts to selection changes in the consumable and warehouse pickers of the page. Each time, it
 * rebuilds what the page shows from the selected consumable, the selected warehouse and the serial
 * search text. Both handlers read the shared history list listaHistorico, the mode in
 * tipo_baja_consumibles and the same controls, so a change in either picker applies the same
 * filters again. Items with serial numbers are listed one by one in gridConsumibles. Items without
 * one either get a quantity capped by the largest stored quantity or, in mode 2, a list from
 * get_datos_baja_sin_fifo.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Telerik.XamarinForms.Input;
using FendaFen.Portable.Models.Consumibles;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using ZXing.Net.Mobile.Forms;

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles_Mover : ContentPage
    {
        /// <summary>
        /// Runs when the consumable picker changes. The sender must be a RadListPicker, because the
        /// `as` cast yields null for any other type and reading SelectedItem would then throw.
        /// </summary>
        private async void handle_cambio_consumible(object sender, EventArgs e)
        {
            if (sender == null)
                return;

            RadListPicker nPicker = sender as RadListPicker;

            if (nPicker.SelectedItem != null)
            {
                // This reads comboConsumibles, not nPicker, so it assumes the event comes from
                // that picker. The mode 1 branch below looks up history by this field's id in the
                // same call.
                consumibleSeleccionado = (itemHerramienta)comboConsumibles.SelectedItem;
            }

            //Consumible con n/serie
            if (nPicker.SelectedItem != null && ((itemHerramienta)nPicker.SelectedItem).tieneNserie == true)
            {
                // For serial-numbered items, this keeps history rows with the picked consumable's
                // id. It then narrows them by warehouse name when a warehouse is picked, and by
                // serial substring when the search box has text. Each step builds a new
                // collection, and FindAll keeps the order of listaHistorico.
                ObservableCollection<itemHerramienta> temporal = Auxiliares.Conversiones.ToObservableCollection(listaHistorico.ToList().FindAll(x => x.id == ((itemHerramienta)nPicker.SelectedItem).id));

                // Filtrar por almacén
                if (comboAlmacenes.SelectedItem != null)
                {
                    temporal = Auxiliares.Conversiones.ToObservableCollection(temporal.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem).nombre));
                }

                // Filtrar por N serie
                if (!String.IsNullOrEmpty(BusquedaEntry.Text))
                {
                    // String.Contains is ordinal and case-sensitive, so the search text "B1"
                    // matches serial "AB12" but "b1" does not.
                    temporal = Auxiliares.Conversiones.ToObservableCollection(temporal.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)));
                }

                var temporalOrdenado = temporal.OrderBy(x => x.tUsado);

                // Showing the grid and the search box lets the user pick a single serial and
                // narrow the list further.
                gridConsumibles.ItemsSource = temporal;
                gridConsumibles.IsVisible = true;
                BusquedaEntry.IsVisible = true;


            }
            // Consumible sin n / serie
            else if (nPicker.SelectedItem != null && ((itemHerramienta)nPicker.SelectedItem).tieneNserie == false)
            {

                // The mode decides the source: mode 1 uses stored history with a quantity control,
                // and mode 2 loads the FIFO list. Any other value changes nothing here.
                switch (tipo_baja_consumibles)
                {
                    //Listado que ya existen en el almacen
                    case 1:

                        var resultado = listaHistorico.ToList().FindAll(x => x.id == consumibleSeleccionado.id);

                        // maximoPosible becomes the largest cantidad among the matching rows, but
                        // never less than 1. Rows with 3, 7 and 5 give 7; rows that are all 0 give
                        // 1. These rows are not filtered by warehouse.
                        int maximoPosible = 1;

                        if (resultado != null && resultado.Count > 0)
                        {
                            foreach (var cons in resultado)
                            {
                                if (cons.cantidad > maximoPosible)
                                {
                                    maximoPosible = cons.cantidad;
                                }
                            }

                            Btn_Aceptar.IsEnabled = true;

                            // When a position is already chosen (not -1), the quantity is fixed at
                            // one unit. Otherwise the user may pick up to maximoPosible.
                            if (posicionSeleccionada != -1)
                            {
                                if (comboAlmacenes.SelectedItem != null)
                                {
                                    Cantidad.IsVisible = true;
                                }

                                Cantidad.Value = 1;
                                Cantidad.Maximum = 1;
                                BusquedaEntry.IsVisible = false;
                            }
                            else
                            {
                                // In this branch Cantidad is shown whether or not a warehouse is
                                // picked, and its current Value is kept.
                                Cantidad.IsVisible = true;
                                if (comboAlmacenes.SelectedItem != null)
                                {
                                    Cantidad.IsVisible = true;
                                }
                                Cantidad.Maximum = maximoPosible;
                                BusquedaEntry.IsVisible = false;
                            }



                        }
                        else
                        {
                            // When there is no stock of this consumable, quantity and search are
                            // hidden, acceptance is blocked and the user is alerted. The alert has
                            // an empty title and empty accept text; the localized Aceptar is its
                            // cancel button.
                            Cantidad.IsVisible = false;
                            BusquedaEntry.IsVisible = false;
                            Btn_Aceptar.IsEnabled = false;
                            await this.DisplayAlert("", LangFile.NoHayNingunaHerramientaDisponible, "", LangFile.Aceptar);
                        }
                        break;


                    // Observabledatos fifo
                    case 2:
                        // Mode 2 awaits the FIFO data on every selection change, then applies the
                        // same id, warehouse and serial filters as the serial branch.
                        var listado = await get_datos_baja_sin_fifo();

                        ObservableCollection<itemHerramienta> conversion = Conversiones.ToObservableCollection(listado.ToList().FindAll(
                            x => x.id == ((itemHerramienta)nPicker.SelectedItem).id));

                        // Filtrar por almacén
                        if (comboAlmacenes.SelectedItem != null)
                        {
                            conversion = Conversiones.ToObservableCollection(conversion.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem).nombre));
                        }

                        // Filtrar por n serie
                        if (!String.IsNullOrEmpty(BusquedaEntry.Text))
                        {
                            conversion = Conversiones.ToObservableCollection(conversion.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)));
                        }

                        var ordenado = conversion.OrderBy(x => x.tUsado);

                        gridConsumibles.ItemsSource = conversion;
                        gridConsumibles.IsVisible = true;
                        BusquedaEntry.IsVisible = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs when the warehouse picker changes, with the same rule on the sender. It shows the
        /// selected warehouse's total as its capacity, then refreshes the list only when both a
        /// consumable and a warehouse are picked. Clearing the warehouse hides the label but leaves
        /// the grid as it was.
        /// </summary>
        private async void handle_cambio_almacen(object sender, EventArgs e)
        {
            if (sender == null)
                return;

            RadListPicker nPicker = sender as RadListPicker;

            if (nPicker.SelectedItem != null)
            {
                Label_Data_Almacen.Text = LangFile.Capacidad + ": " + ((itemAlmacen)nPicker.SelectedItem).total;
                Label_Data_Almacen.IsVisible = true;
            }
            else
            {
                Label_Data_Almacen.IsVisible = false;
            }

            // Uses the same filtering as the serial branch of handle_cambio_consumible, except
            // that the search box visibility is left unchanged.
            if (comboConsumibles.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie == true && nPicker.SelectedItem != null)
            {
                ObservableCollection<itemHerramienta> temporal = Auxiliares.Conversiones.ToObservableCollection(listaHistorico.ToList().FindAll(
                    x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id));

                // Filtrar por almacén
                if (nPicker.SelectedItem != null)
                {
                    temporal = Auxiliares.Conversiones.ToObservableCollection(temporal.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)nPicker.SelectedItem).nombre));
                }

                // Filtrar por n serie
                if (!String.IsNullOrEmpty(BusquedaEntry.Text))
                {
                    temporal = Auxiliares.Conversiones.ToObservableCollection(temporal.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)));
                }

                var temporalOrdenado = temporal.OrderBy(x => x.tUsado);

                gridConsumibles.ItemsSource = temporal;
                gridConsumibles.IsVisible = true;
            }
            else if (comboConsumibles.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tieneNserie == false && nPicker.SelectedItem != null)
            {
                // Unlike handle_cambio_consumible, every mode other than 2 goes to the history
                // branch, not only mode 1.
                switch (tipo_baja_consumibles)
                {
                    // Lista archivo fifo
                    case 2:
                        var listado = await get_datos_baja_sin_fifo();

                        ObservableCollection<itemHerramienta> conversion = Conversiones.ToObservableCollection(listado.ToList().FindAll(
                            x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id));

                        // Filtrar por almacén
                        if (nPicker.SelectedItem != null)
                        {
                            conversion = Conversiones.ToObservableCollection(conversion.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)nPicker.SelectedItem).nombre));
                        }

                        // Filtrar por n serie
                        if (!String.IsNullOrEmpty(BusquedaEntry.Text))
                        {
                            conversion = Conversiones.ToObservableCollection(conversion.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)));
                        }

                        var ordenado = conversion.OrderBy(x => x.tUsado);

                        gridConsumibles.ItemsSource = conversion;
                        gridConsumibles.IsVisible = true;
                        break;
                    //Lista listados existentes en l ALMACEN
                    default:
                        ObservableCollection<itemHerramienta> temporal = Auxiliares.Conversiones.ToObservableCollection(listaHistorico.ToList().FindAll(
                            x => x.id == ((itemHerramienta)comboConsumibles.SelectedItem).id));

                        // Filtrar por almacén
                        if (nPicker.SelectedItem != null)
                        {
                            temporal = Auxiliares.Conversiones.ToObservableCollection(temporal.ToList().FindAll(x => x.ubicacion == ((itemAlmacen)nPicker.SelectedItem).nombre));
                        }

                        // Filtrar por n serie
                        if (!String.IsNullOrEmpty(BusquedaEntry.Text))
                        {
                            temporal = Auxiliares.Conversiones.ToObservableCollection(temporal.ToList().FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)));
                        }


                        // Here the maximum comes from rows already filtered to this warehouse and
                        // serial text, so it can be lower than the one the consumable picker sets.
                        // For example, rows of 7 in another warehouse and 2 in the selected one
                        // give 2. posicionSeleccionada is not consulted here.
                        int maximoPosible = 1;

                        if (temporal != null && temporal.Count > 0)
                        {
                            foreach (var cons in temporal)
                            {
                                if (cons.cantidad > maximoPosible)
                                {
                                    maximoPosible = cons.cantidad;
                                }
                            }
                            if (comboAlmacenes.SelectedItem != null)
                            {
                                Cantidad.IsVisible = true;
                            }
                            // The value is reset to 1, which always fits because the new Maximum
                            // is at least 1.
                            Cantidad.Value = 1;
                            Cantidad.Maximum = maximoPosible;
                            BusquedaEntry.IsVisible = false;
                            Btn_Aceptar.IsEnabled = true;
                        }
                        else
                        {
                            Cantidad.IsVisible = false;
                            BusquedaEntry.IsVisible = false;
                            Btn_Aceptar.IsEnabled = false;
                            await this.DisplayAlert("", LangFile.NoHayNingunaHerramientaDisponible, "", LangFile.Aceptar);
                        }
                        break;
                }


            }
        }


    }

}
