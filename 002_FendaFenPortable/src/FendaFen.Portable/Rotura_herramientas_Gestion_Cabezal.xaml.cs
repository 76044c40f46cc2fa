/*
 * A Xamarin.Forms modal page where the operator picks a replacement consumable from a filtered
 * history list and attaches it at a position of a parent consumable. Each time the page appears,
 * it loads the warehouse and type lists from the server into the two combos and then fills the
 * grid with the filtered history. Any filter change reloads the grid. On accept, the single
 * selected row is resolved: rows with a serial number are used as they are, while others trigger a
 * second query and are then either picked automatically or chosen on a follow-up page, depending
 * on the stored tipo_baja_consumibles setting. The "azul" path only attaches the item; the other
 * path first moves the current consumable to a destination warehouse and then attaches the new
 * one.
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
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Rotura_herramientas_Gestion_Cabezal : ContentPage
    {
        ObservableCollection<itemAlmacen> listaAlmacenes;
        ObservableCollection<itemTipoHerramienta> listaTiposHerramientas;
        /// <summary>
        /// Source of the position, the parent history id and the parent consumable id that every
        /// filter and request on this page is built from.
        /// </summary>
        private GestionConsumibleItem consumibleActual;
        private DatosMaquina maquinaActual;
        /// <summary>
        /// Chooses how a row without a serial number is resolved on accept: 1 takes the lowest
        /// idHistorico automatically, 2 opens a selection page, and any other value does nothing.
        /// </summary>
        private int tipo_baja_consumibles;
        /// <summary>
        /// True only for the "azul" colour; it selects the attach-only path instead of the
        /// move-then-attach path.
        /// </summary>
        private bool botonAzul;
        /// <summary>
        /// Target warehouse for the move-then-attach path; when it is null,
        /// CambiarHerramientaSeleccionada returns without doing anything.
        /// </summary>
        AlmacenItem almacenDestino;
        /// <summary>
        /// This field and the three that follow are not used here; they are only handed on to the
        /// selection page in case 2 of Btn_Aceptar_Click.
        /// </summary>
        AlmacenItem almacenVuelta;
        ConsumiblesActivoItem consumibleVuelta;
        ObservableCollection<AlmacenItem> listaAlmacenesVuelta;
        ObservableCollection<ConsumiblesActivoItem> listaConsumiblesVuelta;

        public Rotura_herramientas_Gestion_Cabezal(DatosMaquina maquina, AlmacenItem alm, ConsumiblesActivoItem cons, ObservableCollection<AlmacenItem> lAlmTodos, string color, GestionConsumibleItem consumible, AlmacenItem almacenDst, ObservableCollection<ConsumiblesActivoItem> listaConsumiblesTodos)
        {
            InitializeComponent();
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            consumibleActual = consumible;
            maquinaActual = maquina;
            almacenDestino = almacenDst;
            almacenVuelta = alm;
            consumibleVuelta = cons;
            listaAlmacenesVuelta = lAlmTodos;
            listaConsumiblesVuelta = listaConsumiblesTodos;
            // The comparison is exact and case-sensitive, so "Azul", null or any other colour all
            // take the move-then-attach path.
            if (color == "azul")
            {
                botonAzul = true;
            }
            else
            {
                botonAzul = false;
            }

            if (Application.Current.Properties.ContainsKey("tipo_baja_consumibles"))
            {
                // The setting is stored as an object and parsed from its string form, so a
                // non-integer value would make int.Parse throw inside the constructor.
                tipo_baja_consumibles = int.Parse(Application.Current.Properties["tipo_baja_consumibles"].ToString());
            }
            else
            {
                // Default when the setting was never stored: automatic choice of the oldest entry
                // by idHistorico.
                tipo_baja_consumibles = 1;
            }
        }

        /// <summary>
        /// Runs on every appearance, including the return from the modal selection page, so both
        /// combos and the grid are reloaded each time.
        /// </summary>
        protected override void OnAppearing()
        {
            cargarDatosInicialesFiltro();
        }

        /// <summary>
        /// The combos must receive their ItemsSource before any accept, because
        /// get_datos_baja_sin_fifo casts those sources back to look up ids by name.
        /// </summary>
        async void cargarDatosInicialesFiltro()
        {
            listaAlmacenes = new ObservableCollection<itemAlmacen>();
            listaTiposHerramientas = new ObservableCollection<itemTipoHerramienta>();

            listaAlmacenes = await get_Almacenes();
            listaTiposHerramientas = await get_Tipos();

            comboAlmacenes.ItemsSource = listaAlmacenes;
            comboTiposHerramientas.ItemsSource = listaTiposHerramientas;
            filtrarDatos();
        }
        
        /// <summary>
        /// Each call is independent and none is cancelled, so when filter events arrive quickly the
        /// request that completes last sets the grid contents.
        /// </summary>
        async void filtrarDatos()
        {
            PopUpCarga.IsOpen = true;
            ObservableCollection<itemHerramienta> lista = await Get_historico_consumibles();
            gridConsumibles.ItemsSource = lista;
            PopUpCarga.IsOpen = false;
        }
        /// <summary>
        /// Collects the idHistorico of every row whose seleccionado flag is set; for example,
        /// flagged rows 5 and 8 give [5, 8]. It expects the grid to have been loaded already.
        /// </summary>
        ObservableCollection<int> comprobarHaySeleccionados()
        {
            ObservableCollection<itemHerramienta> listaConsumibles = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;

            ObservableCollection<int> seleccionados = new ObservableCollection<int>();
            foreach (itemHerramienta item in listaConsumibles)
            {
                if (item.seleccionado)
                {
                    seleccionados.Add(item.idHistorico);
                }
            }
            return seleccionados;
        }

        /// <summary>
        /// Posts an empty body and unwraps almacenesTodos from the response. A non-success status
        /// or a parse error yields an empty list, but an exception thrown by the POST itself is
        /// outside the try and is not caught here.
        /// </summary>
        private async Task<ObservableCollection<itemAlmacen>> get_Almacenes()
        {
            ObservableCollection<itemAlmacen> listaAlmacenes = new ObservableCollection<itemAlmacen>();
            var Uri = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes";
            var content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(Uri, content);
            if (response.IsSuccessStatusCode)
            {
                string json;
                try {
                    json = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    dynamic results = JsonConvert.DeserializeObject<ListaAlmacenes>(json);
                    listaAlmacenes = results.almacenesTodos;

                    return listaAlmacenes;
                } catch (Exception e)
                {
                    return listaAlmacenes;
                }
            }
            return listaAlmacenes;
        }

        /// <summary>
        /// Builds the filter from the current UI state. An empty search becomes "", and an
        /// unselected combo is sent as -1. For example, search "fresa" with no warehouse and type
        /// id 3 sends busqueda "fresa", idAlmacen -1 and idTipoConsumible 3, always scoped to the
        /// parent consumable's id.
        /// </summary>
        private async Task<ObservableCollection<itemHerramienta>> Get_historico_consumibles()
        {
            ObservableCollection<itemHerramienta> listaConsumibles = new ObservableCollection<itemHerramienta>();
            var Uri = GlobalObject.UserData.mainPath + "Consumibles/Get_historico_consumibles_Xamarin_gestion";

            filtroConsumiblesXamarin filtro = new filtroConsumiblesXamarin
            {
                busqueda = string.IsNullOrEmpty(BusquedaEntry.Text) ? "" : BusquedaEntry.Text,
                idAlmacen = (comboAlmacenes.SelectedItem == null) ? -1 : ((itemAlmacen)comboAlmacenes.SelectedItem).id,
                idTipoConsumible = (comboTiposHerramientas.SelectedItem == null) ? -1 : ((itemTipoHerramienta)comboTiposHerramientas.SelectedItem).id,
                idConsumible = consumibleActual.idComsumiblePadre
            };

            var content = new StringContent(JsonConvert.SerializeObject(filtro));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(Uri, content);
            if (response.IsSuccessStatusCode)
            {
                string json;
                try
                {
                    json = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    dynamic results = JsonConvert.DeserializeObject<ListaHerramientas>(json);
                    // The rows come from the data property of the wrapper; a failure at any point
                    // leaves the grid bound to an empty collection.
                    listaConsumibles = results.data;
                    return listaConsumibles;
                }
                catch (Exception e)
                {
                    return listaConsumibles;
                }
            }
            return listaConsumibles;
        }

        /// <summary>
        /// Same pattern as get_Almacenes, except that the list is taken from the data property.
        /// </summary>
        private async Task<ObservableCollection<itemTipoHerramienta>> get_Tipos()
        {
            ObservableCollection<itemTipoHerramienta> listaTipos = new ObservableCollection<itemTipoHerramienta>();
            var Uri = GlobalObject.UserData.mainPath + "Consumibles/Get_consumiblesTipos_Xamarin";
            var content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(Uri, content);
            if (response.IsSuccessStatusCode)
            {
                string json;
                try
                {
                    json = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    dynamic results = JsonConvert.DeserializeObject<ListaTiposHerramientas>(json);
                    return listaTipos = results.data;
                }
                catch (Exception e)
                {
                    return listaTipos;
                }
            }
            return listaTipos;
        }

        /// <summary>
        /// Rebuilds a filter for the chosen row by mapping its display names back to ids. The
        /// warehouse is matched on nombre against item.ubicacion and the type on nombre against
        /// item.tipo, and -1 is used when no name matches. The search text is left at its default.
        /// </summary>
        async Task<ObservableCollection<itemHerramienta>> get_datos_baja_sin_fifo(itemHerramienta item)
        {
            ObservableCollection<itemHerramienta> listaConsumibles = new ObservableCollection<itemHerramienta>();
            var Uri = GlobalObject.UserData.mainPath + "Consumibles/Get_historico_consumibles_para_baja_seleccion_xamarin";

            filtroConsumiblesXamarin filtro = new filtroConsumiblesXamarin();
            itemAlmacen itemAlmacen = ((ObservableCollection<itemAlmacen>)comboAlmacenes.ItemsSource).FirstOrDefault(x => x.nombre == item.ubicacion);
            if(itemAlmacen != null)
            {
                filtro.idAlmacen = itemAlmacen.id;
            } else
            {
                filtro.idAlmacen = -1;
            }
            filtro.idConsumible = item.id;
            itemTipoHerramienta itemTipoHerramienta = ((ObservableCollection<itemTipoHerramienta>)comboTiposHerramientas.ItemsSource).FirstOrDefault(x => x.nombre == item.tipo);
            if(itemTipoHerramienta != null)
            {
                filtro.idTipoConsumible = itemTipoHerramienta.id;
            } else
            {
                filtro.idTipoConsumible = -1;
            }


            var content = new StringContent(JsonConvert.SerializeObject(filtro));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(Uri, content);
            if (response.IsSuccessStatusCode)
            {
                var json = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                // Unlike the other queries, the body is deserialized straight into a collection
                // with no try block, so malformed JSON propagates to Btn_Aceptar_Click.
                listaConsumibles = JsonConvert.DeserializeObject<ObservableCollection<itemHerramienta>>(json);
                return listaConsumibles;
            }
            return listaConsumibles;
        }

        /// <summary>
        /// Attach-only path. It sends the position, the parent history id and the chosen row's
        /// idHistorico; success closes this modal, and failure just hides the loading popup without
        /// a message.
        /// </summary>
        async void GuardarHerramientaSeleccionada(itemHerramienta item)
        {
            var posicion = consumibleActual.posicion;
            var idHistoricoConsumiblesPadre = consumibleActual.idHistorico_ConsumiblesPadre;
            var idHistorico_Consumibles = item.idHistorico;

            PopUpCarga.IsOpen = true;
            await Task.Delay(300);
            var Uri = GlobalObject.UserData.mainPath + "Consumibles/Annadir_Consumible_A_Consumible";
            var content = new StringContent(JsonConvert.SerializeObject(new AnnadirConsumibleRequestAConsumible(posicion, idHistoricoConsumiblesPadre, idHistorico_Consumibles)));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(Uri, content);
            if (response.IsSuccessStatusCode)
            {
                PopUpCarga.IsOpen = false;
                Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                PopUpCarga.IsOpen = false;
            }
        }

        /// <summary>
        /// Move-then-attach path. First the current consumable (its own idHistorico_Consumibles) is
        /// moved to the given warehouse at the same position, and only if that succeeds is the
        /// chosen row attached. When the attach fails, the move has already been applied and the
        /// status code is shown to the user.
        /// </summary>
        public async void CambiarHerramientaSeleccionada(AlmacenItem almacen, itemHerramienta item)
        {
            if (almacen != null)
            {
                var posicion = consumibleActual.posicion;
                var idHistoricoConsumiblesPadre = consumibleActual.idHistorico_ConsumiblesPadre;
                var idHistorico_Consumibles = item.idHistorico;

                PopUpCarga.IsOpen = true;
                await Task.Delay(300);
                var Uri = GlobalObject.UserData.mainPath + "Consumibles/Mover_A_Almacen_Consumible";
                var content = new StringContent(JsonConvert.SerializeObject(new MoverAAlmacenConsumibleRequest(almacen.id, consumibleActual.idHistorico_Consumibles, posicion)));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await GlobalObject.BypassPostAsync(Uri, content);
                if (response.IsSuccessStatusCode)
                {
                    var UriConsumible = GlobalObject.UserData.mainPath + "Consumibles/Annadir_Consumible_A_Consumible";
                    var contentConsumible = new StringContent(JsonConvert.SerializeObject(new AnnadirConsumibleRequestAConsumible(posicion, idHistoricoConsumiblesPadre, idHistorico_Consumibles)));
                    contentConsumible.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var responseConsumible = await GlobalObject.BypassPostAsync(UriConsumible, contentConsumible);
                    if (responseConsumible.IsSuccessStatusCode)
                    {
                        PopUpCarga.IsOpen = false;
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    } else
                    {
                        PopUpCarga.IsOpen = false;
                        await DisplayAlert("", responseConsumible.StatusCode.ToString(), LangFile.Aceptar);
                    }

                } else
                {
                    // A failed move is silent apart from closing the popup, and nothing has been
                    // attached.
                    PopUpCarga.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Closes the modal without sending anything to the server.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        void Btn_Filtrar_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            filtrarDatos();
        }

        /// <summary>
        /// Clears the text and both combos so that the next query sends "" and -1 for every filter
        /// field.
        /// </summary>
        void Btn_Limpiar_Filtro_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            BusquedaEntry.Text = "";
            comboAlmacenes.SelectedItem = null;
            comboTiposHerramientas.SelectedItem = null;
            filtrarDatos();
        }

        void Btn_Cancelar_Click(object sender, System.EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Validates that at least one row is flagged, then takes the first flagged row. The
        /// checkbox handler normally keeps it to one, but grid selection can flag several.
        /// </summary>
        async void Btn_Aceptar_Click(object sender, System.EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (comprobarHaySeleccionados().Count == 0)
            {
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
            }
            else
            {
                ObservableCollection<itemHerramienta> listaConsumibles = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
                itemHerramienta seleccionado = listaConsumibles.First(item => item.seleccionado == true);
                // A row with a serial number is a concrete unit, so it is used directly; without
                // one, the concrete history entry must first be looked up.
                if (seleccionado.tieneNserie)
                {
                    if (botonAzul)
                    {
                        GuardarHerramientaSeleccionada(seleccionado);
                    }
                    else
                    {
                        CambiarHerramientaSeleccionada(almacenDestino, seleccionado);
                    }
                }
                else
                {
                    // The result depends on the name-to-id mapping in get_datos_baja_sin_fifo; an
                    // empty result makes case 1 end silently.
                    ObservableCollection<itemHerramienta> lConsumibles = await get_datos_baja_sin_fifo(seleccionado);
                    switch (tipo_baja_consumibles)
                    {
                        case 1: //ordenar por el idHistorico
                            // Oldest-first choice: for returned idHistorico values 12, 7 and 9,
                            // the entry with 7 is used.
                            var listaOrdenada = lConsumibles.OrderBy(x => x.idHistorico).ToList();
                            if (listaOrdenada.Count == 0)
                            {
                                break;
                            }
                            if (botonAzul)
                            {
                                GuardarHerramientaSeleccionada(listaOrdenada[0]);
                            }
                            else
                            {
                                CambiarHerramientaSeleccionada(almacenDestino, listaOrdenada[0]);
                            }
                            break;
                        case 2: //usuario escoje
                            // The selection page receives the candidate list together with all the
                            // context it needs to complete either path itself.
                            Rotura_herramientas_Gestion_Cabezal_SinNSerie rotura_herramientas_Gestion_Cabezal_SinNSerie = new Rotura_herramientas_Gestion_Cabezal_SinNSerie(maquinaActual, lConsumibles, consumibleActual, botonAzul, almacenVuelta, consumibleVuelta, listaAlmacenesVuelta, listaConsumiblesVuelta, almacenDestino);
                            NavigationPage.SetHasNavigationBar(rotura_herramientas_Gestion_Cabezal_SinNSerie, false);
                            await Navigation.PushModalAsync(rotura_herramientas_Gestion_Cabezal_SinNSerie);
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Mirrors the grid's selection changes onto each row's seleccionado flag, ignoring items
        /// that are not in the currently bound list. Rows stay flagged until the grid removes them,
        /// so several rows can be flagged at once.
        /// </summary>
        async void OnClickSeleccionarRow(object sender, DataGridSelectionChangedEventArgs e)
        {
            ObservableCollection<itemHerramienta> lista = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            foreach (itemHerramienta obj in e.AddedItems)
            {
                if (lista.Contains(obj))
                {
                    itemHerramienta item = obj;
                    item.seleccionado = true;
                }
            }
            foreach (itemHerramienta obj in e.RemovedItems)
            {
                if (lista.Contains(obj))
                {
                    itemHerramienta item = obj;
                    item.seleccionado = false;
                }
            }
        }

        /// <summary>
        /// Checking a box makes that row the only flagged one, matched by idHistorico, so any rows
        /// sharing that id are all flagged. Unchecking is not handled here.
        /// </summary>
        void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (e.Value == true)
            {
                var evt = (sender as CheckBox);
                itemHerramienta item = (itemHerramienta)evt.BindingContext;
                ObservableCollection<itemHerramienta> lista = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
                foreach (itemHerramienta obj in lista)
                {
                    if (obj.idHistorico != item.idHistorico)
                    {
                        obj.seleccionado = false;
                    }
                    else
                    {
                        obj.seleccionado = true;
                    }
                }
            }
        }

        /// <summary>
        /// A type change reloads the grid using the new selection.
        /// </summary>
        void handle_cambio_tipo(object sender, EventArgs e)
        {
            if(sender == null)
            {
                return;
            }
            filtrarDatos();
        }

        /// <summary>
        /// A warehouse change reloads the grid using the new selection.
        /// </summary>
        void handle_cambio_almacen(object sender, EventArgs e)
        {
            if(sender == null)
            {
                return;
            }
            filtrarDatos();
        }

        /// <summary>
        /// Reloads the grid on every text change, so each keystroke sends a new history request.
        /// </summary>
        public async void Entry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            filtrarDatos();
        }
    }
}
