/*
 * Drives the removal step of a ContentPage for consumable items. Picker events narrow the item
 * list by type, by warehouse and by a serial-number search. The accept button then chooses a
 * removal path from four things: the selected item's serial-number flag, its asignado2 count, a
 * yes/no prompt and tipo_baja_consumibles. Each chosen path posts JSON to server endpoints under
 * GlobalObject.UserData.mainPath. The methods share page state through consumibleSeleccionado,
 * darBajaConHijos, listaHerramientas and listaHistorico, so handle_cambio_consumible assigns the
 * item that Btn_Aceptar_Clicked later reads. Successful removals and cancelling both call
 * volverAtras and then pop the modal page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Consumibles;
using Newtonsoft.Json;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles_Baja : ContentPage
    {
        /// <summary>
        /// Posts the ids from comprobarHaySeleccionados, wrapped in a bajaAuxiXamarin with the
        /// darBajaConHijos flag, and leaves the page on success. The flag is read from the field
        /// rather than passed in, so callers must set it first, as Btn_Aceptar_Clicked does before
        /// every call. Because the method is async void, callers cannot await it, and exceptions
        /// raised inside the try blocks become alerts instead of propagating.
        /// </summary>
        private async void dar_baja_conNSerie()
        {
            // With the flag false, only the single request is sent. The else branch sends the same
            // request and then handles child items one by one.
            if (!darBajaConHijos)
            {
                string url = GlobalObject.UserData.mainPath + "Consumibles/Deshechar_historico_consumible_ids_xamarin";

                // The selection is materialized into an array, so the request carries a fixed
                // snapshot of the ids chosen at this moment.
                int[] ids = comprobarHaySeleccionados().ToArray();
                bajaAuxiXamarin baja = new bajaAuxiXamarin();
                baja.ids = ids;
                baja.eliminarHijos = darBajaConHijos;
                StringContent content = new StringContent(JsonConvert.SerializeObject(baja));
                // The content type is set explicitly because StringContent built from a plain
                // string defaults to text/plain.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    
                    // Only a success status navigates away. Any other status shows the save-error
                    // alert and keeps the page open, so the user can retry.
                    var response = await GlobalObject.BypassPostAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {
                        volverAtras();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("", Idiomas.LangFile.ErrorGuardar, "", Idiomas.LangFile.Aceptar);
                    }
                }
                catch (HttpRequestException e)
                {
                    // Connection failures, timeouts surfaced as TaskCanceledException, and any
                    // other error each get their own localized message. The general Exception
                    // clause must stay last, or it would absorb the two specific ones.
                    await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
                }
                catch (TaskCanceledException e)
                {
                    await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
                }
                catch (Exception e)
                {
                    await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
                }
            }
            else
            {
                string url = GlobalObject.UserData.mainPath + "Consumibles/Deshechar_historico_consumible_ids_xamarin";

                // The ids array is reused below to look up each parent's children, so the child
                // lookups cover exactly the parents that were just sent.
                int[] ids = comprobarHaySeleccionados().ToArray();
                bajaAuxiXamarin baja = new bajaAuxiXamarin();
                baja.ids = ids;
                baja.eliminarHijos = darBajaConHijos;
                StringContent content = new StringContent(JsonConvert.SerializeObject(baja));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                try
                {

                    // Children are processed only after the parent request succeeds. If that
                    // request fails, no child is touched.
                    var response = await GlobalObject.BypassPostAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {
                        // Children are removed through a separate endpoint, one request per child.
                        String url_hijos = GlobalObject.UserData.mainPath + "Consumibles/Dar_De_Baja_Hijos";
                        // Collects every child id handled in this call.
                        ObservableCollection<int> idsAuxi = new ObservableCollection<int>();
                        ObservableCollection<itemAuxiliar> lista = new ObservableCollection<itemAuxiliar>();
                        foreach (int padreActual in ids)
                        {
                            // Lookups run sequentially, one awaited call per parent. Parents 10
                            // and 12, with two and three active children, give two lookups and
                            // five child posts, each awaited in turn.
                            lista = await get_ids_hijos_activos(padreActual);
                            foreach (itemAuxiliar hijo in lista)
                            {
                                idsAuxi.Add(hijo.id);

                                // Each child request body is a ConsumiblesRequestGest built from
                                // that child's id alone.
                                StringContent gestion = new StringContent(JsonConvert.SerializeObject(new ConsumiblesRequestGest(hijo.id)));
                                gestion.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                                var responseGestion = await GlobalObject.BypassPostAsync(url_hijos, gestion);

                                // A failed child shows the save-error alert, but the loop carries
                                // on and the page still closes afterwards. A thrown exception
                                // instead jumps to the catch blocks and skips the remaining
                                // children.
                                if (!responseGestion.IsSuccessStatusCode)
                                {
                                    await DisplayAlert("", Idiomas.LangFile.ErrorGuardar, "", Idiomas.LangFile.Aceptar);
                                }
                            }
                        }
                        


                        // The page is left only after every child has been attempted.
                        volverAtras();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("", Idiomas.LangFile.ErrorGuardar, "", Idiomas.LangFile.Aceptar);
                    }
                }
                catch (HttpRequestException e)
                {
                    await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
                }
                catch (TaskCanceledException e)
                {
                    await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
                }
                catch (Exception e)
                {
                    await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
                }

            }

        }

        /// <summary>
        /// Fetches the warehouse list. On success it returns the deserialized almacenesTodos. On a
        /// non-success status, or after a caught exception and its alert, it returns the empty
        /// collection created at the start.
        /// </summary>
        private async Task<ObservableCollection<itemAlmacen>> get_Almacenes()
        {
            ObservableCollection<itemAlmacen> listaAlmacenes = new ObservableCollection<itemAlmacen>();
            String url = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes";
            // The request carries an empty body labelled as JSON and is sent by POST, the same way
            // as the other loaders.
            StringContent content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                var response = await GlobalObject.BypassPostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    // The raw body passes through Webservices.getTempJson before it is
                    // deserialized into the ListaAlmacenes wrapper.
                    ListaAlmacenes almacenes = JsonConvert.DeserializeObject<ListaAlmacenes>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                    listaAlmacenes = almacenes.almacenesTodos;
                    return listaAlmacenes;
                }
            }
            catch (HttpRequestException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }
            // Reached on a non-success status or after an exception, and returns the empty
            // collection.
            return listaAlmacenes;
        }

        /// <summary>
        /// Fetches the item types with the same pattern as get_Almacenes, reading the data property
        /// of ListaTiposHerramientas. It falls back to an empty collection in the same cases.
        /// </summary>
        private async Task<ObservableCollection<itemTipoHerramienta>> get_Tipos()
        {
            ObservableCollection<itemTipoHerramienta> listaTipos = new ObservableCollection<itemTipoHerramienta>();
            String url = GlobalObject.UserData.mainPath + "Consumibles/Get_consumiblesTipos_Xamarin";
            StringContent content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                var response = await GlobalObject.BypassPostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    // The body is unwrapped by Webservices.getTempJson before deserialization, as
                    // in the other loaders.
                    ListaTiposHerramientas tiposHerramientas = JsonConvert.DeserializeObject<ListaTiposHerramientas>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                    listaTipos = tiposHerramientas.data;
                    return listaTipos;
                }
            }
            catch (HttpRequestException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }
            return listaTipos;
        }

        /// <summary>
        /// Fetches the item catalog into a collection of itemHerramienta, using the same request,
        /// unwrap and fallback pattern as the two loaders above.
        /// </summary>
        private async Task<ObservableCollection<itemHerramienta>> get_Consumibles()
        {
            ObservableCollection<itemHerramienta> listaTipos = new ObservableCollection<itemHerramienta>();
            String url = GlobalObject.UserData.mainPath + "Consumibles/Get_consumibles_Xamarin";
            StringContent content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                var response = await GlobalObject.BypassPostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    // The data property of the ListaHerramientas wrapper becomes the returned
                    // collection.
                    ListaHerramientas listaHerramientas = JsonConvert.DeserializeObject<ListaHerramientas>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                    listaTipos = listaHerramientas.data;
                    return listaTipos;
                }
            }
            catch (HttpRequestException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }
            return listaTipos;
        }

        /// <summary>
        /// Leaves the page without sending anything, running volverAtras before the modal is
        /// popped.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            volverAtras();
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// A null sender makes the handler return without leaving the page.
        /// </summary>
        private void Btn_Cancelar_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            volverAtras();
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Chooses how the removal runs. When asignado2 is above zero, the user is asked whether
        /// children should be included, and the answer decides darBajaConHijos. Without that count,
        /// the flag is always false. Serial-numbered items go to dar_baja_conNSerie. Other items
        /// branch on tipo_baja_consumibles: 1 fetches ids and hands them to dar_baja, 2 uses the
        /// grid selection. Any other value does nothing.
        /// </summary>
        private async void Btn_Aceptar_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // With asignado2 = 3, answer Si, tieneNserie false and tipo 1, the flag becomes true
            // and get_ids_consumibles feeds dar_baja. With asignado2 = 0, the prompt is skipped
            // entirely.
            if (consumibleSeleccionado.asignado2 > 0)
            {
               if(await DisplayAlert("", Idiomas.LangFile.tenerEnCuentaHijosBaja , Idiomas.LangFile.Si, Idiomas.LangFile.No))
                {
                    if (consumibleSeleccionado.tieneNserie)
                    {
                        // An empty selection only shows an alert, and nothing is sent.
                        if (comprobarHaySeleccionados().Count == 0)
                        {
                            await DisplayAlert("", Idiomas.LangFile.SeleccionarElemento, "", Idiomas.LangFile.Aceptar);
                        }
                        else
                        {
                            // Set before the call because dar_baja_conNSerie reads this field
                            // rather than a parameter.
                            darBajaConHijos = true;
                            // Not awaited, since the callee is async void, so this handler returns
                            // while the requests are still running.
                            dar_baja_conNSerie();
                        }
                    }
                    else
                    {
                        switch (tipo_baja_consumibles)
                        {
                            case 1:
                                {
                                    darBajaConHijos = true;
                                    // The ids are fetched and awaited first, so dar_baja receives
                                    // the complete list as its argument.
                                    ObservableCollection<itemAuxiliar> ids_a_dar_de_baja = await get_ids_consumibles();
                                    dar_baja(ids_a_dar_de_baja);
                                }
                                break;
                            case 2:
                                // Type 2 relies on rows picked in the grid, so it needs a
                                // selection, just like serial-numbered items.
                                if (comprobarHaySeleccionados().Count == 0)
                                {
                                    await DisplayAlert("", Idiomas.LangFile.SeleccionarElemento, "", Idiomas.LangFile.Aceptar);
                                }
                                else
                                {
                                    darBajaConHijos = true;
                                    dar_baja_conNSerie();
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // The user declined, so the same three routes run with the flag cleared.
                    if (consumibleSeleccionado.tieneNserie)
                    {
                        if (comprobarHaySeleccionados().Count == 0)
                        {
                            await DisplayAlert("", Idiomas.LangFile.SeleccionarElemento, "", Idiomas.LangFile.Aceptar);
                        }
                        else
                        {
                            darBajaConHijos = false;
                            dar_baja_conNSerie();
                        }
                    }
                    else
                    {
                        switch (tipo_baja_consumibles)
                        {
                            case 1:
                                {
                                    darBajaConHijos = false;
                                    ObservableCollection<itemAuxiliar> ids_a_dar_de_baja = await get_ids_consumibles();
                                    dar_baja(ids_a_dar_de_baja);
                                }
                                break;
                            case 2:
                                if (comprobarHaySeleccionados().Count == 0)
                                {
                                    await DisplayAlert("", Idiomas.LangFile.SeleccionarElemento, "", Idiomas.LangFile.Aceptar);
                                }
                                else
                                {
                                    darBajaConHijos = false;
                                    dar_baja_conNSerie();
                                }
                                break;

                        }
                    }
                }
            
            
            }
            else
            {
                // No assigned count: no prompt is shown, and every route runs with the flag false.
                if (consumibleSeleccionado.tieneNserie)
                {
                    if (comprobarHaySeleccionados().Count == 0)
                    {
                        await DisplayAlert("", Idiomas.LangFile.SeleccionarElemento, "", Idiomas.LangFile.Aceptar);
                    }
                    else
                    {
                        darBajaConHijos = false;
                        dar_baja_conNSerie();
                    }
                }
                else
                {
                    // Branches on tipo_baja_consumibles exactly as in the prompted cases above.
                    switch (tipo_baja_consumibles)
                    {
                        case 1:
                            {
                                darBajaConHijos = false;
                                ObservableCollection<itemAuxiliar> ids_a_dar_de_baja = await get_ids_consumibles();
                                dar_baja(ids_a_dar_de_baja);
                            }
                            break;
                        case 2:
                            if (comprobarHaySeleccionados().Count == 0)
                            {
                                await DisplayAlert("", Idiomas.LangFile.SeleccionarElemento, "", Idiomas.LangFile.Aceptar);
                            }
                            else
                            {
                                darBajaConHijos = false;
                                dar_baja_conNSerie();
                            }
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// When a type is chosen, this enables the item picker and fills it with the entries of
        /// listaHerramientas whose idConsumibles_tipos equals the type's id. Type id 4 keeps only
        /// items with idConsumibles_tipos 4. Filtering works on a copy, so listaHerramientas keeps
        /// every item for later type changes.
        /// </summary>
        private void handle_cambio_tipo(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            RadListPicker cambio_tipo = (sender as RadListPicker);
            if (cambio_tipo.SelectedItem != null)
            {
                comboConsumibles.IsEnabled = true;
                comboConsumibles.ItemsSource =
                    (new List<itemHerramienta>(this.listaHerramientas).FindAll(
                            x => x.idConsumibles_tipos == ((itemTipoHerramienta)cambio_tipo.SelectedItem).id))
                        .ToObservableCollection<itemHerramienta>();
            }

            // If an item is already selected and its tipo differs from the new type's nombre, the
            // selection is cleared. The grid, quantity control and search box are then hidden, so
            // no choice from another type stays on screen.
            if (cambio_tipo.SelectedItem != null && comboConsumibles.SelectedItem != null &&
                ((itemHerramienta)comboConsumibles.SelectedItem).tipo !=
                ((itemTipoHerramienta)cambio_tipo.SelectedItem).nombre)
            {
                comboConsumibles.SelectedItem = null;
                gridConsumibles.IsVisible = false;
                Cantidad.IsVisible = false;
                BusquedaEntry.IsVisible = false;
            }
        }

        /// <summary>
        /// Records the chosen item and builds what the user selects from. Serial-numbered items get
        /// a filtered grid of listaHistorico rows. Other items get either a quantity control (tipo
        /// 1) or a grid from get_datos_baja_sin_fifo (tipo 2).
        /// </summary>
        private async void handle_cambio_consumible(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            RadListPicker cambio_consumible = (sender as RadListPicker);
            if (cambio_consumible.SelectedItem != null)
            {
                // Stored in a field because Btn_Aceptar_Clicked and the tipo 1 branch below read
                // it later.
                consumibleSeleccionado = (itemHerramienta)comboConsumibles.SelectedItem;
            }

            if (cambio_consumible.SelectedItem != null &&
                ((itemHerramienta) cambio_consumible.SelectedItem).tieneNserie == true)
            {
                // Rows are narrowed in three steps. First, keep rows with the same id as the item.
                // Next, if a warehouse is chosen, keep rows whose ubicacion equals its nombre.
                // Last, if the search box has text, keep rows whose nSerie contains it. With
                // search "A1", nSerie "XA12" is kept and "B12" is dropped. The match is
                // case-sensitive.
                ObservableCollection<itemHerramienta> listaAux = ((new List<itemHerramienta>(listaHistorico).FindAll(
                        x => x.id ==
                             ((itemHerramienta) cambio_consumible
                                 .SelectedItem).id)))
                    .ToObservableCollection<itemHerramienta>();
                if ((itemAlmacen) comboAlmacenes.SelectedItem != null)
                {
                    listaAux = ((new List<itemHerramienta>(listaAux).FindAll(x =>
                        x.ubicacion == ((itemAlmacen) comboAlmacenes.SelectedItem).nombre)))
                        .ToObservableCollection<itemHerramienta>();
                }

                if (!String.IsNullOrEmpty(BusquedaEntry.Text))
                {
                    listaAux = ((new List<itemHerramienta>(listaAux)).FindAll(x => x.nSerie.Contains(BusquedaEntry.Text)))
                        .ToObservableCollection<itemHerramienta>();
                }

                // Showing the grid and the search box here lets the user pick the individual rows
                // that comprobarHaySeleccionados later collects.
                gridConsumibles.ItemsSource = listaAux;
                gridConsumibles.IsVisible = true;
                BusquedaEntry.IsVisible = true;

            }
            else if (cambio_consumible.SelectedItem != null &&
                     ((itemHerramienta) cambio_consumible.SelectedItem).tieneNserie == false)
            {
                switch (tipo_baja_consumibles)
                {
                    case 1:
                        {
                            // Takes the largest cantidad among this item's history rows, starting
                            // from 1, so the maximum is never below 1. Rows with 3 and 7 give 7,
                            // while rows with only 0 give 1.
                            List<itemHerramienta> auxiliar = (new List<itemHerramienta>(listaHistorico)).FindAll(x => x.id == this.consumibleSeleccionado.id);
                            int cantidad_maxima = 1;
                            if (auxiliar != null && auxiliar.Count != 0)
                            {
                                foreach (itemHerramienta yt in auxiliar)
                                {
                                    if (yt.cantidad > cantidad_maxima)
                                    {
                                        cantidad_maxima = yt.cantidad;
                                    }
                                }

                                // The quantity control is shown only when a warehouse is selected,
                                // but its value and maximum are reset either way.
                                if ((itemAlmacen)comboAlmacenes.SelectedItem != null)
                                {
                                    Cantidad.IsVisible = true;
                                }
                                Cantidad.Value = 1;
                                Cantidad.Maximum = cantidad_maxima;

                                BusquedaEntry.IsVisible = false;
                                // Accept is enabled only when history rows exist for the item.
                                Btn_Aceptar.IsEnabled = true;

                            }
                            else
                            {
                                // With no rows, the quantity control and search box are hidden and
                                // accept is disabled, so a removal cannot be started, and the user
                                // is told nothing is available.
                                Cantidad.IsVisible = false;
                                BusquedaEntry.IsVisible = false;
                                Btn_Aceptar.IsEnabled = false;
                                await DisplayAlert("", Idiomas.LangFile.NoHayNingunaHerramientaDisponible, "", Idiomas.LangFile.Aceptar);
                            }
                        }
                        break;
                    case 2:
                        {
                            // Unlike the serial-numbered branch, the rows come from a fresh
                            // get_datos_baja_sin_fifo call each time an item is picked. They then
                            // pass the same id, warehouse and search filters.
                            ObservableCollection<itemHerramienta> listaAux = ((new List<itemHerramienta>(await get_datos_baja_sin_fifo())).FindAll(
                                x => x.id ==
                                     ((itemHerramienta) cambio_consumible
                                         .SelectedItem).id)).ToObservableCollection<itemHerramienta>();
                            if ((itemAlmacen) comboAlmacenes.SelectedItem != null)
                            {
                                listaAux = ((new List<itemHerramienta>(listaAux).FindAll(x =>
                                    x.ubicacion == ((itemAlmacen) comboAlmacenes.SelectedItem).nombre)))
                                    .ToObservableCollection<itemHerramienta>();
                            }

                            if (!String.IsNullOrEmpty(BusquedaEntry.Text))
                            {
                                listaAux = ((new List<itemHerramienta>(listaAux)).FindAll(x =>
                                        x.nSerie.Contains(BusquedaEntry.Text)))
                                    .ToObservableCollection<itemHerramienta>();
                            }

                            // The grid gets the filtered rows, and the search box stays visible so
                            // the list can be narrowed further.
                            gridConsumibles.ItemsSource = listaAux;
                            gridConsumibles.IsVisible = true;
                            BusquedaEntry.IsVisible = true;

                        }
                        break;

                }



            }



        }
    }
}
