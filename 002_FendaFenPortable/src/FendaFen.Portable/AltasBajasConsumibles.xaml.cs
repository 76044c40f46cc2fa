/*
 * Shows a list of consumables fetched from a web service, filtered by search text, warehouse and
 * type, and opens add, remove or move pages for the row the user has selected. Each time the page
 * appears it loads warehouses and types, fills the two combos, preselects the type of any item
 * given to the constructor, then runs the filtered query. Grid selection changes set a
 * seleccionado flag on rows, and the button handlers find the chosen consumable through that flag.
 * Moving goes through a popup with two steps: pick a warehouse, then, only if that warehouse has
 * positions, pick a position before the move page opens. Each service call posts JSON to a path
 * under the user's main path and falls back to an empty collection, with an alert on a caught
 * exception.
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
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AltasBajasConsumibles : ContentPage
    {
        /// <summary>
        /// Filled by cargarDatosInicialesFiltro and reused by the move popup as the warehouse
        /// grid's source, so the popup shows the list from the last time the page appeared.
        /// </summary>
        ObservableCollection<itemAlmacen> listaAlmacenes;
        ObservableCollection<itemTipoHerramienta> listaTiposHerramientas;
        /// <summary>
        /// Item the page was opened for; it is never cleared, so its type is selected again on
        /// every reappearance.
        /// </summary>
        itemHerramientaPlanificado itemPasado;
        bool appearing;
        public AltasBajasConsumibles(itemHerramientaPlanificado item = null)
        {
            InitializeComponent();

            // Shows the user's first name and first surname joined by one space.
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            // With a given item the search box is filled with its consumable name before the first
            // load, so the first query is already narrowed to it.
            if (item != null)
            {
                appearing = true;
                itemPasado = item;
                BusquedaEntry.Text = item.consumible;
            }
        }

        #region Eventos

        /// <summary>
        /// Runs on every appearance, including the return from the modal pages pushed below, so the
        /// combos and the grid are reloaded each time.
        /// </summary>
        protected override void OnAppearing()
        {
            cargarDatosInicialesFiltro();
        }

        #endregion

        #region Metodos-Consultas-Generales
        /// <summary>
        /// Warehouses and types are awaited one after the other, and the grid is filtered only
        /// after both combos have their sources and the type preselection, so the first query can
        /// use that type.
        /// </summary>
        async void cargarDatosInicialesFiltro()
        {
            listaAlmacenes = new ObservableCollection<itemAlmacen>();
            listaTiposHerramientas = new ObservableCollection<itemTipoHerramienta>();

            listaAlmacenes = await get_Almacenes();
            listaTiposHerramientas = await get_Tipos();

            comboAlmacenes.ItemsSource = listaAlmacenes;
            comboTiposHerramientas.ItemsSource = listaTiposHerramientas;

            // Compares each type's nombre with the given item's tipo without breaking the loop, so
            // the last match wins; if nothing matches the combo keeps whatever it had.
            if (itemPasado != null)
            {
                foreach (itemTipoHerramienta i in listaTiposHerramientas)
                {
                    if (i.nombre == itemPasado.tipo)
                    {
                        comboTiposHerramientas.SelectedItem = i;
                    }
                }
                appearing = false;
            }
            // Runs even when the lookups returned empty collections, in which case the filter is
            // sent with -1 for both combos.
            filtrarDatos();
        }

        /// <summary>
        /// Shows the loading overlay while the query runs and hides it afterwards; the grid gets a
        /// new collection, so flags set on the previous rows are no longer seen by the button
        /// handlers.
        /// </summary>
        async void filtrarDatos()
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;

            ObservableCollection<itemHerramienta> listaConsumibles = await Get_historico_consumibles();

            gridConsumibles.ItemsSource = listaConsumibles;

            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Returns the position of the first flagged row in the position grid, or -1 when no row is
        /// flagged; a row whose own position is -1 is therefore read the same as no choice.
        /// </summary>
        int getPosicionSeleccionadoModal()
        {
            foreach (var item in (ObservableCollection<ConsumiblesActivoItem>)gridPosiciones.ItemsSource)
            {
                if (item.seleccionado)
                {
                    return item.posicion;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first warehouse in the popup grid whose seleccionado flag is set, or null
        /// when none is.
        /// </summary>
        itemAlmacen getAlmacenesSeleccionadoModal()
        {
            foreach (var item in (ObservableCollection<itemAlmacen>)gridAlmacenes.ItemsSource)
            {
                if (item.seleccionado)
                {
                    return item;
                }
            }

            return null;
        }
        #endregion

        #region Metodos de Conexion

        /// <summary>
        /// Posts an empty JSON body and, on a success status, returns almacenesTodos from the
        /// response after passing the raw text through Webservices.getTempJson.
        /// </summary>
        private async Task<ObservableCollection<itemAlmacen>> get_Almacenes()
        {
            ObservableCollection<itemAlmacen> listaAlmacenes = new ObservableCollection<itemAlmacen>();
            var uri = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes";

            var json = new StringContent("");
            json.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, json);
                if (response.IsSuccessStatusCode)
                {
                    string tempJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    ListaAlmacenes listaResponse = JsonConvert.DeserializeObject<ListaAlmacenes>(tempJson);

                    listaAlmacenes = listaResponse.almacenesTodos;

                    return listaAlmacenes;
                }
            }
            catch (HttpRequestException e)
            {
                // Catches are ordered from specific to general: HttpRequestException shows the
                // no-connection text, TaskCanceledException (how HttpClient reports a timeout) the
                // timeout text, and anything else a generic error.
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }

            // Reached on a non-success status, which shows no alert, or after an alert; either way
            // the caller gets an empty collection.
            return listaAlmacenes;
        }

        private async Task<ObservableCollection<itemHerramienta>> Get_historico_consumibles()
        {
            ObservableCollection<itemHerramienta> listaConsumibles = new ObservableCollection<itemHerramienta>();
            var uri = GlobalObject.UserData.mainPath + "Consumibles/Get_historico_consumibles_Xamarin";

            // An empty search box is sent as "", and a combo with no selection as -1 instead of an
            // id.
            var filtro = new filtroConsumiblesXamarin
            {
                busqueda = string.IsNullOrEmpty(BusquedaEntry.Text) ? "" : BusquedaEntry.Text,
                idAlmacen = comboAlmacenes.SelectedItem == null ? -1 : ((itemAlmacen)comboAlmacenes.SelectedItem).id,
                idTipoConsumible = comboTiposHerramientas.SelectedItem == null ? -1 : ((itemTipoHerramienta)comboTiposHerramientas.SelectedItem).id,
            };

            var json = new StringContent(JsonConvert.SerializeObject(filtro));
            json.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, json);
                if (response.IsSuccessStatusCode)
                {
                    string tempJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    // Null values and JSON members with no matching property are ignored when the
                    // response is read into ListaHerramientas.
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    settings.MissingMemberHandling = MissingMemberHandling.Ignore;

                    // A failed deserialization is swallowed here with no alert, so the method
                    // falls through to return an empty collection.
                    try
                    {
                        ListaHerramientas listaResponse = JsonConvert.DeserializeObject<ListaHerramientas>(tempJson, settings);

                        listaConsumibles = listaResponse.data;

                        return listaConsumibles;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (HttpRequestException e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }

            return listaConsumibles;
        }

        /// <summary>
        /// Same request pattern as get_Almacenes with an empty body, but the types are read from
        /// the response's data property.
        /// </summary>
        private async Task<ObservableCollection<itemTipoHerramienta>> get_Tipos()
        {
            ObservableCollection<itemTipoHerramienta> listaTipos = new ObservableCollection<itemTipoHerramienta>();
            var uri = GlobalObject.UserData.mainPath + "Consumibles/Get_consumiblesTipos_Xamarin";

            var json = new StringContent("");
            json.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, json);
                if (response.IsSuccessStatusCode)
                {
                    string tempJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());

                    ListaTiposHerramientas listaResponse = JsonConvert.DeserializeObject<ListaTiposHerramientas>(tempJson);

                    listaTipos = listaResponse.data;

                    return listaTipos;
                }
            }
            catch (HttpRequestException e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }

            return listaTipos;
        }

        /// <summary>
        /// Sends the warehouse id wrapped in ConsumiblesRequestGest and returns the
        /// consumiblesActivos rows, each with a posicion and a seleccionado flag used by
        /// getPosicionSeleccionadoModal.
        /// </summary>
        private async Task<ObservableCollection<ConsumiblesActivoItem>> Get_almacenes_con_consumibles_activos(int id)
        {
            ObservableCollection<ConsumiblesActivoItem> listaConsumibles = new ObservableCollection<ConsumiblesActivoItem>();
            var uri = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes_con_consumibles_activos";

            var json = new StringContent(JsonConvert.SerializeObject(new ConsumiblesRequestGest(id)));
            json.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, json);
                if (response.IsSuccessStatusCode)
                {
                    // Uses getTempJsonWithNulls here instead of the getTempJson used by the other
                    // calls.
                    string tempJson = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());

                    ListaConsumiblesConPosiciones listaResponse = JsonConvert.DeserializeObject<ListaConsumiblesConPosiciones>(tempJson);

                    listaConsumibles = listaResponse.consumiblesActivos;

                    return listaConsumibles;
                }
            }
            catch (HttpRequestException e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                _ = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }

            return listaConsumibles;
        }

        #endregion

        #region Eventos Boton
        /// <summary>
        /// On iOS the "volviendoAtras" message is sent with this page as sender before the modal
        /// page is popped.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<AltasBajasConsumibles>(this, "volviendoAtras");
            }

            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// A null sender returns without doing anything; the same guard opens each button handler
        /// below.
        /// </summary>
        private void Btn_Filtrar_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            filtrarDatos();
        }

        private void Btn_Limpiar_Filtro_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // Clearing all three filters before reloading makes the query go out with "" and -1
            // for both combos.
            BusquedaEntry.Text = "";
            comboAlmacenes.SelectedItem = null;
            comboTiposHerramientas.SelectedItem = null;

            filtrarDatos();
        }

        private async void Btn_Alta_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Find returns the first flagged consumable, or null when none is flagged, and the add
            // page receives that value together with the whole current collection.
            ObservableCollection<itemHerramienta> itemsConsumibles = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            itemHerramienta itemSeleccionado = itemsConsumibles.ToList().Find(x => x.seleccionado == true);

            onDisappearingIOS();

            var newPage = new AltasBajasConsumibles_Alta(itemSeleccionado, itemsConsumibles);
            NavigationPage.SetHasNavigationBar(newPage, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(newPage);
        }

        private async void Btn_Baja_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Same steps as the add button, but opens the remove page.
            ObservableCollection<itemHerramienta> itemsConsumibles = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            itemHerramienta itemSeleccionado = itemsConsumibles.ToList().Find(x => x.seleccionado == true);

            onDisappearingIOS();

            var newPage = new AltasBajasConsumibles_Baja(itemSeleccionado, itemsConsumibles);
            NavigationPage.SetHasNavigationBar(newPage, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(newPage);
        }

        private async void Btn_Mover_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Opens the popup at its first step: the warehouse list is shown and the position list
            // hidden.
            PopUpMover.IsOpen = true;
            PopUpMoverStack.IsVisible = true;

            bloqueAlmacenElegir.IsVisible = true;
            bloqueAlmacenPosiciones.IsVisible = false;

            gridAlmacenes.ItemsSource = listaAlmacenes;
            // Clears the grid's selection, then resets the flag of the first warehouse still
            // flagged from an earlier use, so the accept step starts without a stale choice; only
            // that first flagged warehouse is reset.
            gridAlmacenes.SelectedItems.Clear();
            itemAlmacen itemSeleccionado = getAlmacenesSeleccionadoModal();
            if (itemSeleccionado != null)
            {
                itemSeleccionado.seleccionado = false;
            }
        }

        /// <summary>
        /// Hides both popup steps and closes the popup without changing any selection flags.
        /// </summary>
        private void Btn_Cancelar_Modal_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            bloqueAlmacenElegir.IsVisible = false;
            bloqueAlmacenPosiciones.IsVisible = false;

            PopUpMover.IsOpen = false;
            PopUpMoverStack.IsVisible = false;
        }

        /// <summary>
        /// Accept on the warehouse step: the loading overlay stays up while the choice is checked
        /// and, for a warehouse with positions, while the positions load.
        /// </summary>
        private async void Btn_Aceptar_Modal_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;

            itemAlmacen itemAlmacenSeleccionado = getAlmacenesSeleccionadoModal();
            if(itemAlmacenSeleccionado != null)
            {

                // A warehouse with positions moves the popup to its second step and loads that
                // warehouse's positions into gridPosiciones; the popup stays open so
                // Btn_Aceptar_Modal_Clicked2 can finish.
                if (itemAlmacenSeleccionado.tienePosiciones)
                {
                    AlmacenLabel.Text = LangFile.AlmacenSeleccionado + itemAlmacenSeleccionado.nombre;

                    bloqueAlmacenElegir.IsVisible = false;
                    bloqueAlmacenPosiciones.IsVisible = true;

                    ObservableCollection<ConsumiblesActivoItem> listaConsumible = await Get_almacenes_con_consumibles_activos(itemAlmacenSeleccionado.id);
                    gridPosiciones.ItemsSource = listaConsumible;

                    PopUpCarga.IsVisible = false;
                    PopUpCargaStack.IsVisible = false;
                }
                else
                {
                    // A warehouse without positions closes every popup and opens the move page
                    // directly with position -1.
                    ObservableCollection<itemHerramienta> itemsConsumibles = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
                    itemHerramienta itemSeleccionado = itemsConsumibles.ToList().Find(x => x.seleccionado == true);

                    PopUpMover.IsOpen = false;
                    PopUpMoverStack.IsVisible = false;
                    PopUpCarga.IsVisible = false;
                    PopUpCargaStack.IsVisible = false;

                    onDisappearingIOS();

                    var newPage = new AltasBajasConsumibles_Mover(itemSeleccionado, itemAlmacenSeleccionado, itemsConsumibles, -1);
                    NavigationPage.SetHasNavigationBar(newPage, false);
                    await Application.Current.MainPage.Navigation.PushModalAsync(newPage);
                }
            }
            else
            {
                // With no warehouse flagged, the overlay is hidden and the user is asked to select
                // an item; the popup stays open.
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Accept on the position step; the warehouse is read again from the warehouse grid, whose
        /// flags still hold the choice made on the first step.
        /// </summary>
        private async void Btn_Aceptar_Modal_Clicked2(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            int posicionSeleccionado = getPosicionSeleccionadoModal();

            if (posicionSeleccionado != -1)
            {
                ObservableCollection<itemHerramienta> itemsConsumibles = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
                itemHerramienta itemSeleccionado = itemsConsumibles.ToList().Find(x => x.seleccionado == true);
                itemAlmacen itemAlmacenSeleccionado = getAlmacenesSeleccionadoModal();

                // Only the move popup is closed here; the loading overlay was already hidden when
                // the positions finished loading.
                PopUpMover.IsOpen = false;
                PopUpMoverStack.IsVisible = false;

                onDisappearingIOS();

                var newPage = new AltasBajasConsumibles_Mover(itemSeleccionado, itemAlmacenSeleccionado, itemsConsumibles, posicionSeleccionado);
                NavigationPage.SetHasNavigationBar(newPage, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(newPage);

            }else{
                // With no position flagged the popup stays open on the position step after the
                // alert.
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
            }

        }
        #endregion

        #region Check
        /// <summary>
        /// Keeps each row's seleccionado flag in step with the grid selection; the Contains checks
        /// limit this to items of the collection currently bound, which is the flag the button
        /// handlers search with Find.
        /// </summary>
        private async void OnClickSeleccionarRow(Object sender, DataGridSelectionChangedEventArgs e)
        {
            ObservableCollection<itemHerramienta> itemsConsumibles = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;

            foreach (var item in e.AddedItems)
            {
                if (itemsConsumibles.Contains(item))
                {
                    ((itemHerramienta)item).seleccionado = true;
                }
            }
            foreach (var item in e.RemovedItems)
            {
                if (itemsConsumibles.Contains(item))
                {
                    ((itemHerramienta)item).seleccionado = false;
                }
            }
        }

        void CheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
        }
        #endregion
    }
}
