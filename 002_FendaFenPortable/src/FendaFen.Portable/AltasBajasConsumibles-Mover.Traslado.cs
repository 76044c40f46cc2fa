/*
 * Moves consumables to a chosen warehouse and position by posting JSON to the server, optionally
 * also moving each consumable's active children, and loads warehouses, types and consumables for
 * the page's pickers. Btn_Aceptar_Clicked picks the path from consumibleSeleccionado, an optional
 * yes/no prompt and tipo_baja_consumibles. It sets the shared field moverConHijos and then calls
 * mover, with ids fetched by get_ids_consumibles, or mover_conNSerie, with the ids currently
 * selected on the page. Every request goes through GlobalObject.BypassPostAsync. When the main
 * move request succeeds the page calls volverAtras and pops itself; when it fails, a localized
 * alert is shown and the page stays open.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Consumibles;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Input;

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles_Mover : ContentPage
    {
        /// <summary>
        /// Posts a moverAuxiliar (ids from convertirIds, almacenSeleccionado.id,
        /// posicionSeleccionada) to Mover_historico_consumibles_xamarin. Because it is async void,
        /// callers cannot await it or see its exceptions, so every failure is reported here through
        /// an alert.
        /// </summary>
        private async void mover(ObservableCollection<itemAuxiliar> ids)
        {  
            // moverConHijos is read once, before the first await, so the value the caller set just
            // before the call decides the branch even if the field changes later.
            if (!moverConHijos)
            {
                string url_suma = GlobalObject.UserData.mainPath + "Consumibles/Mover_historico_consumibles_xamarin";
                var ids_consumiblesArray = convertirIds(ids);

                var movidoAuxi = new moverAuxiliar
                {
                    ids = ids_consumiblesArray,
                    idAlmacen = almacenSeleccionado.id,
                    posicion = posicionSeleccionada
                };

                var json = JsonConvert.SerializeObject(movidoAuxi);
                var content = new StringContent(json);
                // Replaces StringContent's default text/plain content type so the server reads the
                // body as JSON.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                try
                {
                    var response = await GlobalObject.BypassPostAsync(url_suma, content);
                    if (response.IsSuccessStatusCode)
                    {               
                        // volverAtras runs before the modal is popped, and the pop is not awaited,
                        // so the method ends while the navigation is still under way.
                        volverAtras();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        // A non-success status only shows the save error; nothing is undone and
                        // the page stays open so the user can retry.
                        await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                    }
                }
                catch (HttpRequestException)
                {
                    // HttpRequestException covers network failures such as having no connection.
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException)
                {
                    // HttpClient reports a request timeout as TaskCanceledException, which is why
                    // this message is about the waiting time.
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception)
                {
                    // Catches everything else thrown inside the try, so nothing escapes the async
                    // void method from this block.
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }

            }
            else
            {
                // The main request is the same as in the branch above. Children are handled only
                // after it succeeds, so a failed parent move never touches any children.
                string url_suma = GlobalObject.UserData.mainPath + "Consumibles/Mover_historico_consumibles_xamarin";
                var ids_consumiblesArray = convertirIds(ids);

                var movidoAuxi = new moverAuxiliar
                {
                    ids = ids_consumiblesArray,
                    idAlmacen = almacenSeleccionado.id,
                    posicion = posicionSeleccionada
                };


                var json = JsonConvert.SerializeObject(movidoAuxi);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                try
                {
                    var response = await GlobalObject.BypassPostAsync(url_suma, content);
                    if (response.IsSuccessStatusCode)
                    {
                        // Hacer el update es hijos
                        string url_suma_hijos = GlobalObject.UserData.mainPath + "Consumibles/Mover_A_Almacen_Hijos";
                        ObservableCollection<int> idsAuxi = new ObservableCollection<int>()
                        {
                        };
                        ObservableCollection<itemAuxiliar> ids_total_bajaHijos_array = new ObservableCollection<itemAuxiliar>()
                        {
                        };

                        // For each parent id, the active children are fetched and then posted one
                        // by one, all awaited in sequence. For example, two parents with 3 and 1
                        // active children give 1 main post, 2 child lookups and 4 child posts.
                        foreach (int id in ids_consumiblesArray)
                        {
                            // Reassigned on every parent, so the empty collection created above is
                            // replaced each time and only ever holds the current parent's
                            // children.
                            ids_total_bajaHijos_array = await get_ids_hijos_activos(id);
                            foreach (itemAuxiliar idaux in ids_total_bajaHijos_array)
                            {
                                idsAuxi.Add(idaux.id);
                                // The child payload carries only the child id and the target
                                // warehouse; no position is sent for children.
                                var movidoAuxiHijos = new moverHijosAuxiliar
                                {
                                    id = idaux.id,
                                    idAlmacen = almacenSeleccionado.id
                                };

                                var jsonHijos = JsonConvert.SerializeObject(movidoAuxiHijos);
                                var contentHijos = new StringContent(jsonHijos);
                                contentHijos.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                                // Each child has its own try, so one failing child shows an alert
                                // and the loop moves on to the next child instead of stopping.
                                try
                                {
                                    var response_hijos = await GlobalObject.BypassPostAsync(url_suma_hijos, contentHijos);
                                    if (response_hijos.IsSuccessStatusCode)
                                    {
                                        // Skips the rest of this iteration and goes on to the next
                                        // child.
                                        continue;
                                    }
                                    else
                                    {
                                        await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                                    }
                                }
                                catch (HttpRequestException)
                                {
                                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                                }
                                catch (TaskCanceledException)
                                {
                                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                                }
                                catch (Exception)
                                {
                                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                                }
                            }
                        }
                        // Reached after the loop even if some child requests failed, so the page
                        // closes once the parent move has succeeded.
                        volverAtras();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                    }
                }
                catch (HttpRequestException)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }
            }
        }

        /// <summary>
        /// Works like mover, but takes its ids from the items currently selected on the page.
        /// Callers only invoke it after checking that the selection is not empty.
        /// </summary>
        private async void mover_conNSerie()
        {         
            if (!moverConHijos)
            {
                string url_suma = GlobalObject.UserData.mainPath + "Consumibles/Mover_historico_consumibles_xamarin";
                // The selection is read at call time, so the ids sent are whatever is selected
                // when the method starts.
                var ids_consumiblesArray = comprobarHaySeleccionados().ToArray();

                var movidoAuxi = new moverAuxiliar
                {
                    ids = ids_consumiblesArray,
                    idAlmacen = almacenSeleccionado.id,
                    posicion = posicionSeleccionada
                };

                var json = JsonConvert.SerializeObject(movidoAuxi);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                try
                {
                    var response = await GlobalObject.BypassPostAsync(url_suma, content);           
                    if (response.IsSuccessStatusCode)
                    {
                        volverAtras();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                    }
                }
                catch (HttpRequestException)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }

            }
            else
            {
                string url_suma = GlobalObject.UserData.mainPath + "Consumibles/Mover_historico_consumibles_xamarin";
                // Same selection read as in the other branch; the children below are looked up for
                // exactly these ids.
                var ids_consumiblesArray = comprobarHaySeleccionados().ToArray();

                var movidoAuxi = new moverAuxiliar
                {
                    ids = ids_consumiblesArray,
                    idAlmacen = almacenSeleccionado.id,
                    posicion = posicionSeleccionada
                };

                var json = JsonConvert.SerializeObject(movidoAuxi);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                try
                {
                    var response = await GlobalObject.BypassPostAsync(url_suma, content);
                    if (response.IsSuccessStatusCode)
                    {
                        // Hacer el update es hijos
                        string url_suma_hijos = GlobalObject.UserData.mainPath + "Consumibles/Mover_A_Almacen_Hijos";
                        ObservableCollection<int> idsAuxi = new ObservableCollection<int>()
                        {
                        };
                        ObservableCollection<itemAuxiliar> ids_total_bajaHijos_array = new ObservableCollection<itemAuxiliar>()
                        {
                        };

                        // Same per-parent loop as in mover: look up the active children, then post
                        // one request per child.
                        foreach (int id in ids_consumiblesArray)
                        {
                            ids_total_bajaHijos_array = await get_ids_hijos_activos(id);
                            foreach (itemAuxiliar idaux in ids_total_bajaHijos_array)
                            {
                                idsAuxi.Add(idaux.id);

                                var movidoAuxiHijos = new moverHijosAuxiliar
                                {
                                    id = idaux.id,
                                    idAlmacen = almacenSeleccionado.id
                                };

                                var jsonHijos = JsonConvert.SerializeObject(movidoAuxiHijos);
                                var contentHijos = new StringContent(jsonHijos);
                                contentHijos.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                                // Unlike mover, child requests here have no try of their own. An
                                // exception on any child goes to the outer catches, which skips
                                // the remaining children and also skips volverAtras and the pop.
                                var response_hijos = await GlobalObject.BypassPostAsync(url_suma_hijos, contentHijos);
                                // A non-success status for a child shows the save alert and the
                                // loop carries on with the next child.
                                if (!response_hijos.IsSuccessStatusCode)
                                {
                                    await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                                }
                            }
                        }
                        volverAtras();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                    }
                }
                catch (HttpRequestException)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }
            }
        }

        /// <summary>
        /// Fetches all warehouses. On success the response text goes through
        /// Webservices.getTempJson, is deserialized into ListaAlmacenes, and almacenesTodos is
        /// returned. A non-success status returns the empty collection with no alert; an exception
        /// returns it after an alert.
        /// </summary>
        private async Task<ObservableCollection<itemAlmacen>> get_Almacenes()
        {
            ObservableCollection<itemAlmacen> listaAlmacenes = new ObservableCollection<itemAlmacen> { };
            string url_suma = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes";

            // The request body is an empty string but is still labeled as JSON.
            var content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                var response = await GlobalObject.BypassPostAsync(url_suma, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    // The raw response is passed through getTempJson before deserialization, so
                    // the DTOs are matched against its output rather than the raw body.
                    responseStr = Auxiliares.Webservices.getTempJson(responseStr);

                    ListaAlmacenes almacenes = JsonConvert.DeserializeObject<ListaAlmacenes>(responseStr);
                    listaAlmacenes = almacenes.almacenesTodos;
                    return listaAlmacenes;

                }
            }
            catch (HttpRequestException)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }


            // Reached only on a non-success status or after a handled exception, so callers get an
            // empty collection rather than null in those cases.
            return listaAlmacenes;
        }

        /// <summary>
        /// Same request pattern as get_Almacenes against the consumable types endpoint. It returns
        /// the data member of ListaTiposHerramientas, or an empty collection on failure.
        /// </summary>
        private async Task<ObservableCollection<itemTipoHerramienta>> get_Tipos()
        {
            ObservableCollection<itemTipoHerramienta> listaTipos = new ObservableCollection<itemTipoHerramienta> { };
            string url_suma = GlobalObject.UserData.mainPath + "Consumibles/Get_consumiblesTipos_Xamarin";

            var content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                var response = await GlobalObject.BypassPostAsync(url_suma, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    responseStr = Auxiliares.Webservices.getTempJson(responseStr);

                    ListaTiposHerramientas tipos = JsonConvert.DeserializeObject<ListaTiposHerramientas>(responseStr);
                    listaTipos = tipos.data;
                    return listaTipos;

                }
            }
            catch (HttpRequestException)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return listaTipos;
        }

        /// <summary>
        /// Same request pattern for the consumables themselves. Deserialization has its own catch,
        /// so a response that cannot be parsed quietly returns the empty collection without any
        /// alert.
        /// </summary>
        private async Task<ObservableCollection<itemHerramienta>> get_Consumibles()
        {
            ObservableCollection<itemHerramienta> listaTipos = new ObservableCollection<itemHerramienta> { };
            string url_suma = GlobalObject.UserData.mainPath + "Consumibles/Get_consumibles_Xamarin";

            var content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                var response = await GlobalObject.BypassPostAsync(url_suma, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    responseStr = Auxiliares.Webservices.getTempJson(responseStr);

                    // An unreadable body, or a null deserialization result that makes tipos.data
                    // throw, is swallowed here and never reaches the outer Exception alert.
                    try
                    {
                      ListaHerramientas tipos = JsonConvert.DeserializeObject<ListaHerramientas>(responseStr);
                      listaTipos = tipos.data;
                      return listaTipos;
                    }
                    catch(Exception)
                    {

                    }
                }
            }
            catch (HttpRequestException)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            // Empty collection after a non-success status, a parse failure or a handled request
            // error.
            return listaTipos;
        }

        /*
         * Metodo que vuelve a la página anterior
         */
        public void Back(object sender, EventArgs args)
        {
            // Same close sequence used after a successful move: volverAtras first, then pop the
            // modal page without awaiting it.
            volverAtras();
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /*
         * Metodo que se activa al clicar el botón Cancelar. Vuelve a la página anterior sin hacer nada.
         */
        private void Btn_Cancelar_Clicked(object sender, EventArgs e)
        {
            // A null sender makes the handler do nothing, so the page stays open.
            if (sender == null)
                return;

            // Closes the page without sending any request.
            volverAtras();
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /*
         * Metodo que se activa al clicar el botón Aceptar. Pregunta si se mueven también los hijos, comprueba que 
         * hay elementos seleccionados cuando hace falta y llama al metodo 'mover' o 'mover_conNSerie'
         */
        
        private async void Btn_Aceptar_Clicked(object sender, EventArgs e)
        {
            // A null sender ends the handler before any prompt or request.
            if (sender == null)
                return;

            // The prompt about children appears only when asignado2 is positive. The answer only
            // decides moverConHijos; the dispatch below is the same in every branch.
            if(consumibleSeleccionado.asignado2>0)
            {
                // DisplayAlert with two buttons returns true when the first button (Si) is
                // pressed, which means the children are moved too.
                var respuesta = await DisplayAlert("", LangFile.tenerEnCuentaHijosMover, LangFile.Si, LangFile.No);
                if (respuesta)
                {
                    // Consumables with a serial number always move by the user's explicit
                    // selection, whatever tipo_baja_consumibles holds.
                    if (consumibleSeleccionado.tieneNserie)
                    {
                        if (comprobarHaySeleccionados().Count == 0)
                        {
                            await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                        }
                        else
                        {
                            moverConHijos = true;
                            mover_conNSerie();
                        }
                    }

                    else
                    {
                        // Value 1 moves every id returned by get_ids_consumibles. Value 2 needs a
                        // non-empty selection. Any other value does nothing and shows no message.
                        switch (tipo_baja_consumibles)
                        {
                            case 1:
                                moverConHijos = true;
                                // The field is set before the call because mover reads it right
                                // away. The call is not awaited, so the handler finishes while the
                                // move is still running.
                                mover(await get_ids_consumibles());
                                break;
                            case 2:
                                if (comprobarHaySeleccionados().Count == 0)
                                {
                                   await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                                }
                                else
                                {
                                    moverConHijos = true;
                                    mover_conNSerie();
                                }
                                break;
                            default:
                                break;
                        } 
                    }
                }
                else
                {
                    // The user declined, so every path below clears moverConHijos and only the
                    // parents are moved.
                    if (consumibleSeleccionado.tieneNserie)
                    {
                        if (comprobarHaySeleccionados().Count == 0)
                        {
                            await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                        }
                        else
                        {
                            moverConHijos = false;
                            mover_conNSerie();
                        }
                    }
                    else
                    {
                        switch (tipo_baja_consumibles)
                        {
                            case 1:
                                moverConHijos = false;
                                // The ids are awaited here before mover starts, so that lookup
                                // completes before any move request is built.
                                ObservableCollection<itemAuxiliar> ids_total_baja = await get_ids_consumibles();
                                mover(ids_total_baja);
                                break;
                            case 2:
                                if (comprobarHaySeleccionados().Count == 0)
                                {
                                    await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                                }
                                else
                                {
                                    moverConHijos = false;
                                    mover_conNSerie();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            else
            {
                // With asignado2 at zero or below there is no prompt and children are never moved;
                // the dispatch matches the branches above.
                if (consumibleSeleccionado.tieneNserie)
                {
                    if (comprobarHaySeleccionados().Count == 0)
                    {
                        await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                    }
                    else
                    {
                        moverConHijos = false;
                        mover_conNSerie();
                    }
                }
                else
                {
                    // Same rules as before: 1 moves all fetched ids, 2 needs a selection, and any
                    // other value does nothing.
                    switch (tipo_baja_consumibles)
                    {
                        case 1:
                            moverConHijos = false;
                            ObservableCollection<itemAuxiliar> ids_total_baja = await get_ids_consumibles();
                            mover(ids_total_baja);
                            break;
                        case 2:
                            if (comprobarHaySeleccionados().Count == 0)
                            {
                                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                            }
                            else
                            {
                                moverConHijos = false;
                                mover_conNSerie();
                            }

                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the type picker changes. It narrows the consumable picker to the chosen type
        /// and hides the dependent controls when the selected consumable no longer belongs to that
        /// type.
        /// </summary>
        private void handle_cambio_tipo(object sender, EventArgs e)
        {
            if (sender == null)
                return;

            RadListPicker picker = sender as RadListPicker;

            // If the type selection was cleared, the consumable list keeps its previous items and
            // enabled state.
            if (picker.SelectedItem != null)
            {
                comboConsumibles.IsEnabled = true;
                // Filters by type id. For example, choosing a type with id 3 keeps only the
                // entries of listaHerramientas whose idConsumibles_tipos is 3, and ToList is
                // needed so that FindAll can be used.
                comboConsumibles.ItemsSource = listaHerramientas.ToList().FindAll((x) => x.idConsumibles_tipos == ((itemTipoHerramienta)picker.SelectedItem).id).ToObservableCollection();
            }

            // This check compares the consumable's tipo text with the type's nombre, not the ids
            // used by the filter above. A consumable whose type name matches stays selected; a
            // mismatch resets the selection.
            if (picker.SelectedItem != null && comboConsumibles.SelectedItem != null && ((itemHerramienta)comboConsumibles.SelectedItem).tipo != ((itemTipoHerramienta)picker.SelectedItem).nombre)
            {
                // Clearing the selection hides the grid, the quantity field and the search entry,
                // so they never show data for a consumable of another type.
                comboConsumibles.SelectedItem = null;
                gridConsumibles.IsVisible = false;
                Cantidad.IsVisible = false;
                BusquedaEntry.IsVisible = false;
            }
        }
    }
}
