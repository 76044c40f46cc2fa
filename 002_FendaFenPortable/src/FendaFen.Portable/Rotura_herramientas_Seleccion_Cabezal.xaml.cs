/*
 * A modal page where an operator picks a replacement tool from the consumables history and assigns
 * it to the selected store and slot. Each time the page appears, it loads the store and tool-type
 * filter lists from the server and then fills the grid by posting the current filter; every filter
 * change fetches the grid again. Accept takes the first checked row. Serial-numbered tools are
 * assigned directly; for the others a second query resolves which history record to use, depending
 * on a stored setting. The caller's colour flag chooses between a plain add and moving the current
 * consumable to a destination store before the add. After a successful add, the answer to the
 * sub-consumables question decides which page is pushed next.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.Consumibles;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Rotura_herramientas_Seleccion_Cabezal : ContentPage
    {
        /// <summary>
        /// Store options for the filter combo, rebuilt on every appearance; get_datos_baja_sin_fifo
        /// reads them back through the combo's ItemsSource to turn a row's location name into a
        /// store id.
        /// </summary>
        private ObservableCollection<itemAlmacen> listaAlmacenes;
        private ObservableCollection<itemTipoHerramienta> listaTiposHerramientas;
        /// <summary>
        /// Store being refilled; its id, and its slot position when tienePosiciones is set, go into
        /// the Annadir_Consumible request.
        /// </summary>
        private AlmacenItem almacenSeleccionado;
        /// <summary>
        /// Consumable currently in the slot; its posicion is reused for the new tool, and its
        /// idHistorico_Consumibles is what gets moved on the non-blue path.
        /// </summary>
        private ConsumiblesActivoItem consumibleSeleccionado;
        private DatosMaquina maquinaActual;
        private ObservableCollection<AlmacenItem> listaAlmacenesTodos;
        /// <summary>
        /// Store that receives the current consumable when botonAzul is false and the move-then-add
        /// path runs.
        /// </summary>
        private AlmacenItem almacenDestino;
        /// <summary>
        /// Mode for tools without a serial number: 1 picks the lowest-id history record
        /// automatically, 2 opens a separate selection page, and any other value does nothing on
        /// Accept.
        /// </summary>
        private int tipo_baja_consumibles;
        /// <summary>
        /// True only when the caller passed "azul"; selects GuardarHerramientaSeleccionada instead
        /// of CambiarHerramientaSeleccionada.
        /// </summary>
        private bool botonAzul;
        /// <summary>
        /// Not read on this page; it is handed unchanged to every page pushed from here.
        /// </summary>
        private ObservableCollection<ConsumiblesActivoItem> listaConsumiblesVuelta;
        /// <summary>
        /// Only stores the caller's context; no server call happens until OnAppearing.
        /// </summary>
        public Rotura_herramientas_Seleccion_Cabezal(DatosMaquina maquina, AlmacenItem almacen, ConsumiblesActivoItem consumible, ObservableCollection<AlmacenItem> lAlmTodos, string color, AlmacenItem alm, ObservableCollection<ConsumiblesActivoItem> listaConsumiblesTodos)
        {
            InitializeComponent();
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            almacenSeleccionado = almacen;
            consumibleSeleccionado = consumible;
            maquinaActual = maquina;
            listaAlmacenesTodos = lAlmTodos;
            almacenDestino = alm;
            listaConsumiblesVuelta = listaConsumiblesTodos;
            // Any other string, including null, yields false, so the move-then-add path is the
            // default.
            if (color == "azul")
            {
                botonAzul = true;
            } else
            {
                botonAzul= false;
            }
            // The setting is stored as an object, so it goes through ToString and int.Parse; a
            // non-numeric stored value makes this constructor throw, and an absent key falls back
            // to mode 1.
            if(Application.Current.Properties.ContainsKey("tipo_baja_consumibles"))
            {
                tipo_baja_consumibles = int.Parse(Application.Current.Properties["tipo_baja_consumibles"].ToString());
            } else
            {
                tipo_baja_consumibles = 1;
            }
        }
        /// <summary>
        /// Runs every time the page becomes visible again, including after a pushed modal is
        /// closed, so combos and grid reload each time.
        /// </summary>
        protected override void OnAppearing()
        {
            cargarDatosInicialesFiltro();
        }
        /// <summary>
        /// Fetches stores and then types one after the other, binds them to the combos, and only
        /// then starts the grid load. filtrarDatos is not awaited, so this method can finish before
        /// the grid is filled.
        /// </summary>
        private async void cargarDatosInicialesFiltro()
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
        /// Shows the loading popup during the request. The grid always receives a new collection,
        /// so any checked rows are lost on each refresh. A failed response shows an empty grid.
        /// </summary>
        private async void filtrarDatos()
        {
            PopUpCarga.IsOpen = true;
            ObservableCollection<itemHerramienta> lista = await Get_historico_consumibles();
            gridConsumibles.ItemsSource = lista;
            PopUpCarga.IsOpen = false;
        }
        /// <summary>
        /// Returns the idHistorico of every row whose seleccionado flag is set; Btn_Aceptar_Click
        /// only checks whether the count is zero. The cast assumes filtrarDatos has already bound
        /// an ObservableCollection&lt;itemHerramienta&gt;.
        /// </summary>
        private ObservableCollection<int> comprobarHaySeleccionados()
        {
            ObservableCollection<itemHerramienta> lista = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            ObservableCollection<int> idsHistorico = new ObservableCollection<int>();
            foreach (itemHerramienta herramienta in lista)
            {
                if (herramienta.seleccionado)
                {
                    idsHistorico.Add(herramienta.idHistorico);
                }
            }
            return idsHistorico;
        }
        /// <summary>
        /// Posts an empty JSON body. The response text passes through Webservices.getTempJson
        /// before it is deserialized, and the list comes from almacenesTodos. A non-success status
        /// returns an empty collection.
        /// </summary>
        private async Task<ObservableCollection<itemAlmacen>> get_Almacenes()
        {
            ObservableCollection<itemAlmacen> listaAlmacenes = new ObservableCollection<itemAlmacen>();
            String urlServicio = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes";

            StringContent content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await GlobalObject.BypassPostAsync(urlServicio, content);
            if (responseMessage.IsSuccessStatusCode)
            {
                string tempJson = Webservices.getTempJson(await responseMessage.Content.ReadAsStringAsync());
                ListaAlmacenes obj = JsonConvert.DeserializeObject<ListaAlmacenes>(tempJson);
                listaAlmacenes = obj.almacenesTodos;
                return listaAlmacenes;
            }
            return listaAlmacenes;
        }

        /// <summary>
        /// Builds the filter from the three controls: empty text becomes "", and an unselected
        /// store or type becomes -1. For example, with no store chosen and type id 3 selected, it
        /// sends idAlmacen -1 and idTipoConsumible 3.
        /// </summary>
        private async Task<ObservableCollection<itemHerramienta>> Get_historico_consumibles()
        {
            ObservableCollection<itemHerramienta> listaConsumibles = new ObservableCollection<itemHerramienta>();
            String urlServicio = GlobalObject.UserData.mainPath + "Consumibles/Get_historico_consumibles_Xamarin";
            filtroConsumiblesXamarin filtro = new filtroConsumiblesXamarin();
            filtro.busqueda = string.IsNullOrEmpty(BusquedaEntry.Text) ? "" : BusquedaEntry.Text;
            filtro.idAlmacen = comboAlmacenes.SelectedItem == null ? -1 : ((itemAlmacen)comboAlmacenes.SelectedItem).id;
            filtro.idTipoConsumible = comboTiposHerramientas.SelectedItem == null ? -1 : ((itemTipoHerramienta)comboTiposHerramientas.SelectedItem).id;

            string dataJson = JsonConvert.SerializeObject(filtro);

            StringContent content = new StringContent(dataJson);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await GlobalObject.BypassPostAsync(urlServicio, content);
            if (responseMessage.IsSuccessStatusCode)
            {
                string tempJson = Webservices.getTempJson(await responseMessage.Content.ReadAsStringAsync());
                ListaHerramientas obj = JsonConvert.DeserializeObject<ListaHerramientas>(tempJson);
                listaConsumibles = obj.data;
                return listaConsumibles;
            }
            return listaConsumibles;
        }
        /// <summary>
        /// Same request pattern as get_Almacenes; the list is read from the data property, and a
        /// non-success status returns an empty collection.
        /// </summary>
        private async Task<ObservableCollection<itemTipoHerramienta>> get_Tipos()
        {
            ObservableCollection<itemTipoHerramienta> listaTipos = new ObservableCollection<itemTipoHerramienta>();
            String urlServicio = GlobalObject.UserData.mainPath + "Consumibles/Get_consumiblesTipos_Xamarin";

            StringContent content = new StringContent("");
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await GlobalObject.BypassPostAsync(urlServicio, content);
            if (responseMessage.IsSuccessStatusCode)
            {
                string tempJson = Webservices.getTempJson(await responseMessage.Content.ReadAsStringAsync());
                ListaTiposHerramientas obj = JsonConvert.DeserializeObject<ListaTiposHerramientas>(tempJson);
                listaTipos = obj.data;
                return listaTipos;
            }
            return listaTipos;
        }
        /// <summary>
        /// Plain add path: posts the chosen history record to the selected store at the slot's
        /// position, then pushes the next page. For example, a slot at posicion 4 in a store
        /// without positions is sent as position -1. A non-success response ends the method without
        /// any message.
        /// </summary>
        private async void GuardarHerramientaSeleccionada(itemHerramienta item)
        {
            int posicion = consumibleSeleccionado.posicion;
            if(!almacenSeleccionado.tienePosiciones)
            {
                posicion = -1;
            }
            int idAlmacen = almacenSeleccionado.id;
            int idHistorico_Consumibles = item.idHistorico;
            // The 300 ms wait runs before the request on both assignment paths.
            await Task.Delay(300);
            String urlServicio = GlobalObject.UserData.mainPath + "Consumibles/Annadir_Consumible";
            string dataJson = JsonConvert.SerializeObject(new AnnadirConsumibleRequest(posicion, idAlmacen, idHistorico_Consumibles));
            StringContent content = new StringContent(dataJson);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            HttpResponseMessage responseMessage = await GlobalObject.BypassPostAsync(urlServicio, content);
            if (responseMessage.IsSuccessStatusCode)
            {
                // The question is asked only when asignado2 is positive and differs from
                // asignado1; otherwise, or when the operator answers no, a fresh breakage page for
                // the machine is pushed.
                if (item.asignado2 > 0 && item.asignado1 != item.asignado2)
                {
                    bool answer = await DisplayAlert("", LangFile.DeseaAsignarSubconsumibles, LangFile.Si, LangFile.No);
                    if (answer)
                    {
                        // The management page receives consumibleSeleccionado, so the new history
                        // id is written into it before the page is built.
                        consumibleSeleccionado.idHistorico_Consumibles = idHistorico_Consumibles;
                        Roturadeherramienta_Gestion _Gestion = new Roturadeherramienta_Gestion(maquinaActual, almacenSeleccionado, consumibleSeleccionado, listaAlmacenesTodos, listaConsumiblesVuelta);
                        NavigationPage.SetHasNavigationBar(_Gestion, false);
                        await this.Navigation.PushModalAsync(_Gestion);
                    } else
                    {
                        Roturadeherramienta rotura = new Roturadeherramienta(maquinaActual); //Handle para nueva navegacion a Rotura_de_herramientas
                        NavigationPage.SetHasNavigationBar(rotura, false);
                        await this.Navigation.PushModalAsync(rotura);
                    }
                } else
                {
                    Roturadeherramienta rotura = new Roturadeherramienta(maquinaActual); //Handle para nueva navegacion a Rotura_de_herramientas
                    NavigationPage.SetHasNavigationBar(rotura, false);
                    await this.Navigation.PushModalAsync(rotura);
                }
            }
        }
        /// <summary>
        /// Move-then-add path: first moves the slot's current consumable to almacen, and only if
        /// that succeeds adds the chosen record to almacenSeleccionado at the same position. Unlike
        /// GuardarHerramientaSeleccionada, this path sends the position without checking
        /// tienePosiciones. A null almacen makes the method do nothing at all.
        /// </summary>
        public async void CambiarHerramientaSeleccionada(AlmacenItem almacen, itemHerramienta item)
        {
            if (almacen != null)
            {
                int posicion = consumibleSeleccionado.posicion;
                int idAlmacen = almacenSeleccionado.id;
                int idHistorico_Consumibles = item.idHistorico;
                PopUpCarga.IsOpen = true;

                await Task.Delay(300);

                // Without a current history id there is nothing to move, so the popup closes and
                // no request is sent.
                if (consumibleSeleccionado.idHistorico_Consumibles != null)
                {
                    String urlServicio = GlobalObject.UserData.mainPath + "Consumibles/Mover_A_Almacen_Consumible";

                    // idHistorico_Consumibles is nullable; the cast is reached only after the null
                    // check above.
                    string dataJson = JsonConvert.SerializeObject(new MoverAAlmacenConsumibleRequest(almacen.id, (int)consumibleSeleccionado.idHistorico_Consumibles, posicion));
                    StringContent content = new StringContent(dataJson);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    HttpResponseMessage responseMessage = await GlobalObject.BypassPostAsync(urlServicio, content);
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        urlServicio = GlobalObject.UserData.mainPath + "Consumibles/Annadir_Consumible";
                        dataJson = JsonConvert.SerializeObject(new AnnadirConsumibleRequest(posicion, idAlmacen, idHistorico_Consumibles));
                        content = new StringContent(dataJson);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        responseMessage = await GlobalObject.BypassPostAsync(urlServicio, content);
                        // The popup is closed on every branch before a page is pushed or an alert
                        // is shown, because this path opened it itself.
                        if (responseMessage.IsSuccessStatusCode)
                        {
                            if (item.asignado2 > 0 && item.asignado1 != item.asignado2)
                            {
                                bool answer = await DisplayAlert("", LangFile.DeseaAsignarSubconsumibles, LangFile.Si, LangFile.No);
                                if (answer)
                                {
                                    PopUpCarga.IsOpen = false;
                                    consumibleSeleccionado.idHistorico_Consumibles = idHistorico_Consumibles;
                                    Roturadeherramienta_Gestion _Gestion = new Roturadeherramienta_Gestion(maquinaActual, almacenSeleccionado, consumibleSeleccionado, listaAlmacenesTodos, listaConsumiblesVuelta); //Handle para nueva navegacion
                                    NavigationPage.SetHasNavigationBar(_Gestion, false);
                                    await this.Navigation.PushModalAsync(_Gestion);
                                } else
                                {
                                    PopUpCarga.IsOpen = false;
                                    Roturadeherramienta rotura = new Roturadeherramienta(maquinaActual);
                                    NavigationPage.SetHasNavigationBar(rotura, false);
                                    await this.Navigation.PushModalAsync(rotura);
                                }
                            } else
                            {
                                PopUpCarga.IsOpen = false;
                                Roturadeherramienta rotura = new Roturadeherramienta(maquinaActual); //Handle para nueva navegacion
                                NavigationPage.SetHasNavigationBar(rotura, false);
                                await this.Navigation.PushModalAsync(rotura);
                            }
                        } else
                        {
                            PopUpCarga.IsOpen = false;
                            // A failed add shows the HTTP status name; a failed move above only
                            // closes the popup.
                            await DisplayAlert("", responseMessage.StatusCode.ToString(), LangFile.Aceptar);
                        }
                    }
                    else
                    {
                        PopUpCarga.IsOpen = false;
                    }
                } else
                {
                    PopUpCarga.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Resolves the concrete history records for a tool without a serial number. The row's
        /// ubicacion and tipo names are matched against the combo lists by nombre to recover ids,
        /// with -1 when no name matches. For example, a row located in the store whose nombre maps
        /// to id 7 sends idAlmacen 7. The response is deserialized straight into a collection, with
        /// no wrapper object.
        /// </summary>
        private async Task<ObservableCollection<itemHerramienta>> get_datos_baja_sin_fifo(itemHerramienta item)
        {
            ObservableCollection<itemHerramienta> listaConsumibles = new ObservableCollection<itemHerramienta>();
            String urlServicio = GlobalObject.UserData.mainPath + "Consumibles/Get_historico_consumibles_para_baja_seleccion_xamarin";
            filtroConsumiblesXamarin filtro = new filtroConsumiblesXamarin();

            itemAlmacen almacen = ((ObservableCollection<itemAlmacen>)comboAlmacenes.ItemsSource).FirstOrDefault(x => x.nombre == item.ubicacion);
            if (almacen != null)
            {
                filtro.idAlmacen = almacen.id;
            } else
            {
                filtro.idAlmacen = -1;
            }
            filtro.idConsumible = item.id;
            itemTipoHerramienta tipoConsumible = ((ObservableCollection<itemTipoHerramienta>)comboTiposHerramientas.ItemsSource).FirstOrDefault(x => x.nombre == item.tipo);
            if (tipoConsumible != null)
            {
                filtro.idTipoConsumible = tipoConsumible.id;
            } else
            {
                filtro.idTipoConsumible = -1;
            }
            string dataJson = JsonConvert.SerializeObject(filtro);

            StringContent content = new StringContent(dataJson);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage responseMessage = await GlobalObject.BypassPostAsync(urlServicio, content);
            if (responseMessage.IsSuccessStatusCode)
            {
                string tempJson = Webservices.getTempJson(await responseMessage.Content.ReadAsStringAsync());
                listaConsumibles = JsonConvert.DeserializeObject<ObservableCollection<itemHerramienta>>(tempJson);
                return listaConsumibles;
            }
            return listaConsumibles;
        }
        
        /// <summary>
        /// On iOS it first broadcasts "volviendoAtras" with this page as sender. It then pops the
        /// top modal from the application's main page navigation without awaiting it.
        /// </summary>
        public async void Back(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<Rotura_herramientas_Seleccion_Cabezal>(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        /// <summary>
        /// Runs the grid query again with whatever filter values the controls currently hold.
        /// </summary>
        private void Btn_Filtrar_Clicked(object sender, EventArgs e)
        {
            if (sender == null) return;
            filtrarDatos();
        }
        /// <summary>
        /// Resets the controls to the values Get_historico_consumibles treats as no filter (empty
        /// text, -1 ids) and reloads.
        /// </summary>
        private void Btn_Limpiar_Filtro_Clicked(object sender, EventArgs e)
        {
            if (sender == null) return;
            BusquedaEntry.Text = "";
            comboAlmacenes.SelectedItem = null;
            comboTiposHerramientas.SelectedItem = null;
            filtrarDatos();
        }
        /// <summary>
        /// Same behaviour as Back.
        /// </summary>
        private async void Btn_Cancelar_Click(object sender, EventArgs e)
        {
            if (sender == null) return;
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<Rotura_herramientas_Seleccion_Cabezal>(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        /// <summary>
        /// Takes the first selected row in grid order, even if more than one is selected. The
        /// assignment methods are async void and are not awaited, so this handler returns while
        /// their requests are still running.
        /// </summary>
        private async void Btn_Aceptar_Click(object sender, EventArgs e)
        {
            if (sender == null) return;
            ObservableCollection<int> idsSeleccionados = comprobarHaySeleccionados();
            if (idsSeleccionados.Count == 0)
            {
                // The empty accept text and the cancel label make the alert's single visible
                // button the localized Aceptar.
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                return;
            } else
            {
                
                itemHerramienta herramienta = ((ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource).First(x => x.seleccionado == true); //handle para cuando tenga N serie
                if (herramienta.tieneNserie)
                {
                    if (botonAzul)
                    {
                         GuardarHerramientaSeleccionada(herramienta);
                    }
                    else
                    {
                        //Cambiar a buffer
                        CambiarHerramientaSeleccionada(almacenDestino, herramienta);
                        
                    }
                    
                } else
                {
                    // Tools without a serial number can have several history records, so the row
                    // is expanded into its candidate records first.
                    var listaConsumibles = await get_datos_baja_sin_fifo(herramienta);
                    switch(tipo_baja_consumibles)
                    {
                        case 1: // case no FIFO
                            // Sorting by idHistorico ascending makes index 0 the lowest id. For
                            // example, ids 12, 5 and 9 give 5. An empty result leaves the page
                            // unchanged with no message.
                            listaConsumibles = new ObservableCollection<itemHerramienta>(listaConsumibles.OrderBy(x => x.idHistorico));
                            if (listaConsumibles.Count == 0)
                            {
                                break;
                            }
                            if (botonAzul)
                            {
                                GuardarHerramientaSeleccionada(listaConsumibles[0]);
                            }
                            else
                            {
                                //Cambiar a buffer
                                CambiarHerramientaSeleccionada(almacenDestino, listaConsumibles[0]);
                            }
                            break;
                        case 2:
                            // The selection page receives the resolved list and all of this page's
                            // context, including botonAzul and almacenDestino, so it can run the
                            // same assignment paths itself.
                            Rotura_herramientas_Seleccion_Cabezal_SinNSerie rotura = new Rotura_herramientas_Seleccion_Cabezal_SinNSerie(maquinaActual, listaConsumibles,almacenSeleccionado, consumibleSeleccionado, listaAlmacenesTodos, botonAzul, almacenDestino, listaConsumiblesVuelta); //Handle para nueva navegacion a Rotura_herramientas_Seleccion cabezal
                            NavigationPage.SetHasNavigationBar(rotura, false);
                            await this.Navigation.PushModalAsync(rotura);
                            break;
                    }
                    
                }
            } 
        }
        /// <summary>
        /// Mirrors the grid's selection changes into each row's seleccionado flag. The Contains
        /// check skips items that are not in the currently bound collection.
        /// </summary>
        private async void OnClickSeleccionarRow(object sender, DataGridSelectionChangedEventArgs e)
        {
            ObservableCollection<itemHerramienta> itemsGrid = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            foreach (itemHerramienta item in e.AddedItems)
            {
                if (itemsGrid.Contains(item))
                {
                    item.seleccionado = true;
                }
            }
            foreach (itemHerramienta item in e.RemovedItems)
            {
                if (itemsGrid.Contains(item))
                {
                    item.seleccionado = false;
                }
            }
        }

        /// <summary>
        /// Checking a box clears the flag on every other row by idHistorico, so at most one row
        /// stays selected through this handler. For example, checking id 8 while id 3 is checked
        /// leaves only id 8. Unchecking does nothing here.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null) return;
            if (e.Value)
            {
                itemHerramienta elementoMarcado = (itemHerramienta)((sender as CheckBox).BindingContext);
                foreach (itemHerramienta item in (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource)
                {
                    if (item.idHistorico != elementoMarcado.idHistorico)
                    {
                        item.seleccionado = false;
                    } else
                    {
                        item.seleccionado = true;
                    }
                }
            }
        }

        /// <summary>
        /// A change of tool type reloads the grid with the new filter.
        /// </summary>
        private void handle_cambio_tipo(object sender, EventArgs e)
        {
            if (sender == null) return;

            filtrarDatos();
        }
        /// <summary>
        /// A change of store reloads the grid with the new filter.
        /// </summary>
        private void handle_cambio_almacen(object sender, EventArgs e)
        {
            if (sender == null) return;
            filtrarDatos();
        }
        /// <summary>
        /// Every keystroke starts a separate grid request, each opening and closing the loading
        /// popup.
        /// </summary>
        public async void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null) return;
            filtrarDatos();
        }
    }
}
