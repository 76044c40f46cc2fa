/*
 * Runs a page for writing off consumables. The constructor keeps the passed consumable and history
 * list, reads the write-off mode from application properties and starts loading.
 * cargarDatosIniciales fills the warehouse, type and consumable pickers. When a consumable was
 * passed, cargarDatosSeleccionado then preselects them by name and shows either a tickable grid of
 * history rows or a quantity control, depending on the serial-number flag and the mode. Requests
 * post JSON to paths under GlobalObject.UserData.mainPath and report failures as alerts. dar_baja
 * posts the chosen ids for write-off and, when darBajaConHijos is set, then writes off each active
 * child.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Consumibles;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AltasBajasConsumibles_Baja : ContentPage
    {
        /// <summary>
        /// Picker sources; cargarDatosSeleccionado matches their entries by nombre against the
        /// passed consumable, so all three must be loaded before it runs.
        /// </summary>
        ObservableCollection<itemAlmacen> listaAlmacenes;
        ObservableCollection<itemTipoHerramienta> listaTiposHerramientas;
        ObservableCollection<itemHerramienta> listaHerramientas;
        itemHerramienta consumibleSeleccionado;
        /// <summary>
        /// Holds the same collection instance the caller passed. It is only filtered here, by
        /// consumable id and warehouse name, to build the serial-numbered and FIFO views.
        /// </summary>
        ObservableCollection<itemHerramienta> listaHistorico;
        /// <summary>
        /// Chooses the dar_baja branch: false posts the ids only, while true also writes off each
        /// id's active children afterwards.
        /// </summary>
        bool darBajaConHijos = false;
        int tipo_baja_consumibles; //0 proyecto, 1 fifo, 2 con fecha
        /// <summary>
        /// Quantity of the passed consumable, captured at construction and used as the FIFO
        /// quantity maximum; it stays 0 when no consumable is passed.
        /// </summary>
        int cantidadAuxi;
        /// <summary>
        /// A null consumible opens the page with empty selections; otherwise its ubicacion, tipo
        /// and nombre drive the preselection.
        /// </summary>
        public AltasBajasConsumibles_Baja(itemHerramienta consumible,ObservableCollection<itemHerramienta> listaHistoricoActual)
        {
            InitializeComponent();
            consumibleSeleccionado = consumible;
            if (consumible != null)
            {
                cantidadAuxi = consumible.cantidad;
            }
            listaHistorico = listaHistoricoActual;
            darBajaConHijos = false;
            // The mode defaults to 1 (FIFO) when the property was never stored. A stored value
            // that is not an integer makes int.Parse throw while the page is being built.
            if (Application.Current.Properties.ContainsKey("tipo_baja_consumibles"))
            {
                tipo_baja_consumibles = int.Parse(Application.Current.Properties["tipo_baja_consumibles"].ToString());
            }
            else
            {
                tipo_baja_consumibles = 1;
            }
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1; ;
            // Started without awaiting, so the constructor returns and the page can appear while
            // the pickers are still loading.
            cargarDatosIniciales();
        }

        private async void cargarDatosIniciales()
        {
            listaAlmacenes = new ObservableCollection<itemAlmacen>();
            listaTiposHerramientas = new ObservableCollection<itemTipoHerramienta>();
            listaHerramientas = new ObservableCollection<itemHerramienta>();
            // The three loads run one after another, and the selection step below needs all three
            // lists in place.
            listaAlmacenes = await get_Almacenes();
            listaTiposHerramientas = await get_Tipos();
            listaHerramientas = await get_Consumibles();

            comboAlmacenes.ItemsSource = listaAlmacenes;
            comboTipoConsumibles.ItemsSource = listaTiposHerramientas;
            comboConsumibles.ItemsSource = listaHerramientas;
            if (consumibleSeleccionado != null)
            {
                cargarDatosSeleccionado();
            }
            else
            {
                // Without a preselected consumable nothing is loaded into the grid. The loading
                // overlay is therefore closed here, the consumable picker stays disabled and both
                // result views are hidden.
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
                comboConsumibles.IsEnabled = false;

                gridConsumibles.IsVisible = false;
                Cantidad.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the loading overlay while it runs and hides it again at the end, including modes
        /// where neither branch loads anything.
        /// </summary>
        private async void cargarDatosSeleccionado()
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;

            // Find returns null when no warehouse's nombre equals the consumable's ubicacion,
            // which leaves the picker empty and the capacity label hidden.
            comboAlmacenes.SelectedItem = listaAlmacenes.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.ubicacion));
            if (comboAlmacenes.SelectedItem != null)
            {
                Label_Data_Almacen.Text = LangFile.Capacidad + ": " + ((itemAlmacen)comboAlmacenes.SelectedItem).total;
                Label_Data_Almacen.IsVisible = true;
            }
            else
            {
                Label_Data_Almacen.IsVisible = false;
            }
            comboTipoConsumibles.SelectedItem = listaTiposHerramientas.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.tipo));
            comboConsumibles.SelectedItem = listaHerramientas.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.nombre));
            // Serial-numbered items are written off individually, so every matching history row is
            // listed for ticking.
            if (consumibleSeleccionado.tieneNserie == true)
            {
                // With no warehouse selected the ?. yields null, so only history rows whose
                // ubicacion is null match; the rows are then ordered by ascending tUsado.
                var itemsConsumibles = listaHistorico.ToList().FindAll(x => x.id == consumibleSeleccionado.id && x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem)?.nombre).ToObservableCollection();
                itemsConsumibles = itemsConsumibles.OrderBy(x => x.tUsado).ToObservableCollection();
                gridConsumibles.ItemsSource = itemsConsumibles;
                gridConsumibles.IsVisible = true;
                BusquedaEntry.IsVisible = true;
            }
            else
            {
                //tipo_baja_consumibles = 0 proyecto
                if (tipo_baja_consumibles == 1) //1 fifo
                {
                    // FIFO only needs to know that stock exists. Rows are filtered as in the
                    // serial branch but only counted, and the quantity control decides how many
                    // units go.
                    var historicoFifo = listaHistorico.ToList().FindAll(x => x.id == consumibleSeleccionado.id && x.ubicacion == ((itemAlmacen)comboAlmacenes.SelectedItem)?.nombre).ToObservableCollection();
                    if (historicoFifo != null && historicoFifo.Count != 0)
                    {
                        if ((itemAlmacen)comboAlmacenes.SelectedItem != null)
                        {
                            Cantidad.IsVisible = true;
                        }
                        // Example: a consumable passed with cantidad 5 gives a control starting at
                        // 1 with maximum 5. The control is shown only when a warehouse was
                        // matched.
                        Cantidad.Value = 1;
                        Cantidad.Maximum = cantidadAuxi;
                        BusquedaEntry.IsVisible = false;
                    }
                    else
                    {
                        // With no stock in the matched warehouse, the accept button is disabled so
                        // nothing can be submitted from this state.
                        Cantidad.IsVisible = false;
                        BusquedaEntry.IsVisible = false;
                        Btn_Aceptar.IsEnabled = false;
                        await DisplayAlert("", LangFile.NoHayNingunaHerramientaDisponible, "", LangFile.Aceptar);
                    }
                }
                else if (tipo_baja_consumibles == 2) //2 con fecha
                {
                    //Obtener de webservice
                    var itemsConsumibles = await get_datos_baja_sin_fifo();
                    // get_datos_baja_sin_fifo returns an empty collection on a failure status or
                    // exception, so the sort and grid assignment still run and simply show no
                    // rows.
                    itemsConsumibles = itemsConsumibles.OrderBy(x => x.tUsado).ToObservableCollection();
                    gridConsumibles.ItemsSource = itemsConsumibles;
                    gridConsumibles.IsVisible = true;
                    BusquedaEntry.IsVisible = true;
                }

            }
            // Also reached for items without serial numbers when the mode is 0 or any value other
            // than 1 and 2; in that case no grid or quantity control has been set up.
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Collects the idHistorico of every ticked grid row in grid order, not the consumable id;
        /// for example, rows 7 ticked and 9 unticked give [7]. The grid must have been filled
        /// first, because a null ItemsSource makes the loop throw. Every source this page assigns
        /// is an ObservableCollection, which the cast requires.
        /// </summary>
        private ObservableCollection<int> comprobarHaySeleccionados()
        {
            var listaAux = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            ObservableCollection<int> ids = new ObservableCollection<int>();
            foreach (itemHerramienta x in listaAux)
            {
                if (x.seleccionado == true)
                {
                    ids.Add(x.idHistorico);
                }
            }
            return ids;
        }

        /// <summary>
        /// Projects the server's itemAuxiliar list to plain ids in the same order for the request
        /// body; an empty list gives an empty array.
        /// </summary>
        private int[] convertirIds(ObservableCollection<itemAuxiliar> ids)
        {
            ObservableCollection<int> idsNueva = new ObservableCollection<int>();
            foreach (var item in ids)
            {
                idsNueva.Add(item.id);
            }
            return idsNueva.ToArray();
        }

        /// <summary>
        /// Asks the server for the history rows eligible for write-off under the current picker
        /// selections; it is used by the dated mode.
        /// </summary>
        private async Task<ObservableCollection<itemHerramienta>> get_datos_baja_sin_fifo()
        {
            ObservableCollection<itemHerramienta> listaConsumibles = new ObservableCollection<itemHerramienta>();
            var url = GlobalObject.UserData.mainPath + "Consumibles/Get_historico_consumibles_para_baja_seleccion_xamarin";

            var datos = new filtroConsumiblesXamarin();

            // Each unselected picker is sent as -1; for example, warehouse 3 chosen with no type
            // gives idAlmacen 3 and idTipoConsumible -1.
            if ((itemAlmacen)comboAlmacenes.SelectedItem != null)
                datos.idAlmacen = ((itemAlmacen)comboAlmacenes.SelectedItem).id;
            else
                datos.idAlmacen = -1;

            if ((itemHerramienta)comboConsumibles.SelectedItem != null)
                datos.idConsumible = ((itemHerramienta)comboConsumibles.SelectedItem).id;
            else
                datos.idConsumible = -1;

            if ((itemTipoHerramienta)comboTipoConsumibles.SelectedItem != null)
                datos.idTipoConsumible = ((itemTipoHerramienta)comboTipoConsumibles.SelectedItem).id;
            else
                datos.idTipoConsumible = -1;

            var content = new StringContent(JsonConvert.SerializeObject(datos));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {

                var response = await GlobalObject.BypassPostAsync(url, content);
                // A non-success status falls through to return the empty collection without an
                // alert.
                if (response.IsSuccessStatusCode)
                {
                    string responseObject = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    listaConsumibles = JsonConvert.DeserializeObject<ObservableCollection<itemHerramienta>>(responseObject);
                    return listaConsumibles;
                }
            }
            catch (HttpRequestException e)
            {
                var ex = e;
                // The specific catches must precede the general Exception one. The alerts go to
                // the main page, and the method still returns the empty collection.
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                var ex = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                var ex = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return listaConsumibles;
        }

        /// <summary>
        /// Asks the server which history ids to take, sending Cantidad's value with the selected
        /// warehouse and consumable ids. Both pickers must have a selection: the request is built
        /// before the try, so an empty picker throws to the caller instead of raising an alert.
        /// </summary>
        private async Task<ObservableCollection<itemAuxiliar>> get_ids_consumibles()
        {
            ObservableCollection<itemAuxiliar> ids = new ObservableCollection<itemAuxiliar>();
            var url = GlobalObject.UserData.mainPath + "Consumibles/Get_consumibles_ids_xamarin";


            var datos = new consumiblesIDRequest() { n = (int)Cantidad.Value, idAlmacen = ((itemAlmacen)comboAlmacenes.SelectedItem).id, idConsumible = ((itemHerramienta)comboConsumibles.SelectedItem).id };

            var content = new StringContent(JsonConvert.SerializeObject(datos));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {

                var response = await GlobalObject.BypassPostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    string responseObject = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    ids = JsonConvert.DeserializeObject<ObservableCollection<itemAuxiliar>>(responseObject);
                    return ids;
                }
                // Unlike the other loaders, a non-success status here raises a save-error alert
                // before the empty list is returned.
                await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
            }
            catch (HttpRequestException e)
            {
                var ex = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                var ex = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                var ex = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return ids;
        }
        /// <summary>
        /// Fetches the ids of the active children of one history id. Any failure returns an empty
        /// list, which makes dar_baja skip that parent's children.
        /// </summary>
        private async Task<ObservableCollection<itemAuxiliar>> get_ids_hijos_activos(int id)
        {
            ObservableCollection<itemAuxiliar> ids = new ObservableCollection<itemAuxiliar>();
            var url = GlobalObject.UserData.mainPath + "Consumibles/get_ids_hijos_activos";


            var datos = new ConsumiblesRequestGest(id);

            var content = new StringContent(JsonConvert.SerializeObject(datos));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {

                var response = await GlobalObject.BypassPostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    string responseObject = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    ids = JsonConvert.DeserializeObject<ObservableCollection<itemAuxiliar>>(responseObject);
                    return ids;
                }
            }
            catch (HttpRequestException e)
            {
                var ex = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                var ex = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                var ex = e;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return ids;
        }

        /// <summary>
        /// Both branches post the same ids to the same write-off endpoint, passing darBajaConHijos
        /// as eliminarHijos; they differ only in the follow-up for children. On success volverAtras
        /// runs and then the modal page is popped. On a failure status or exception the page stays
        /// open after an alert.
        /// </summary>
        private async void dar_baja(ObservableCollection<itemAuxiliar> ids)
        {
            if (darBajaConHijos == false)
            {
                var url = GlobalObject.UserData.mainPath + "Consumibles/Deshechar_historico_consumible_ids_xamarin";
                int[] ids2 = convertirIds(ids);
                var datos = new bajaAuxiXamarin() { ids = ids2, eliminarHijos = darBajaConHijos };

                var content = new StringContent(JsonConvert.SerializeObject(datos));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    var response = await GlobalObject.BypassPostAsync(url, content);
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
                catch (HttpRequestException e)
                {
                    var ex = e;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException e)
                {
                    var ex = e;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception e)
                {
                    var ex = e;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }
            }
            else
            {
                var url = GlobalObject.UserData.mainPath + "Consumibles/Deshechar_historico_consumible_ids_xamarin";
                int[] ids2 = convertirIds(ids);
                var datos = new bajaAuxiXamarin() { ids = ids2, eliminarHijos = darBajaConHijos };

                var content = new StringContent(JsonConvert.SerializeObject(datos));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                try
                {
                    var response = await GlobalObject.BypassPostAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {

                        // Runs only after the parent write-off succeeded. Example: ids [4, 6],
                        // where 4 has active children 10 and 11 and 6 has none, give two posts,
                        // for 10 and 11.
                        var urlm = GlobalObject.UserData.mainPath + "Consumibles/Dar_De_Baja_Hijos";
                        ObservableCollection<int> idsAuxi = new ObservableCollection<int>();
                        ObservableCollection<itemAuxiliar> ids_hijos_activos = new ObservableCollection<itemAuxiliar>();
                        foreach (int idsQuitar in ids2)
                        {

                            ids_hijos_activos = await get_ids_hijos_activos(idsQuitar);
                            foreach (itemAuxiliar idq in ids_hijos_activos)
                            {
                                idsAuxi.Add(idq.id);
                                var contentm = new StringContent(JsonConvert.SerializeObject(new ConsumiblesRequestGest(idq.id)));
                                contentm.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                                var responsem = await GlobalObject.BypassPostAsync(urlm, contentm);
                                // A failed child post only raises an alert, and the loop
                                // continues. An exception from a post instead jumps to the catches
                                // below, skipping the remaining children and the navigation back.
                                if (!responsem.IsSuccessStatusCode)
                                {
                                    await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                                }
                            }

                        }
                        // Navigation back happens even if some child posts failed.
                        volverAtras();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                    }
                }
                catch (HttpRequestException e)
                {
                    var ex = e;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                }
                catch (TaskCanceledException e)
                {
                    var ex = e;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                }
                catch (Exception e)
                {
                    var ex = e;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }

            }
        }

    }
}
