/*
 * Shows a machine's storage locations as tabs, each listing its active consumables, and lets the
 * operator add, retire, move or manage one of them. CargarAlmacenes fetches storages and
 * consumables in a single POST, builds one tab per storage from a Roturadeherramienta_ListView,
 * and then loads the tool catalogue. The list views reach this page through
 * GlobalObject.Roturadeherramienta and call the four public actions. Each action stores the chosen
 * storage and consumable in shared fields before it opens another page or the storage-selection
 * popup. Moving a consumable is a two-step popup: pick a storage, then, if that storage has
 * positions, pick a free position. On iOS, pages opened from here send "volviendoAtras" when they
 * close, and this page answers with a reload.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Consumibles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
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
    public partial class Roturadeherramienta : ContentPage
    {
        /// <summary>
        /// The machine whose storages are loaded: its id is sent in the load request and its name
        /// appears in the title.
        /// </summary>
        DatosMaquina maquinaActual;
        /// <summary>
        /// Storage list offered in the move popup and passed to the pages opened from here;
        /// replaced by every successful load.
        /// </summary>
        ObservableCollection<AlmacenItem> listaAlmacenesTodos = new ObservableCollection<AlmacenItem>();
        /// <summary>
        /// Storages shown as tabs, one tab each, in server order; replaced by every successful
        /// load.
        /// </summary>
        ObservableCollection<AlmacenItem> listaAlmacenes = new ObservableCollection<AlmacenItem>();
        ObservableCollection<ConsumiblesActivoItem> listaConsumiblesTodos = new ObservableCollection<ConsumiblesActivoItem>();
        ObservableCollection<HerramientaItem> listaHerramientas = new ObservableCollection<HerramientaItem>();
        ObservableCollection<NserieHerramientaItem> listaNserieHerramientas = new ObservableCollection<NserieHerramientaItem>();
        HerramientaItem nuevaHerramientaSeleccionada;
        NserieHerramientaItem nuevaNserieHerramientaSeleccionada;

        /// <summary>
        /// Context written by each public action and read later by the move, retire and navigation
        /// code, which act on whatever was stored last.
        /// </summary>
        public AlmacenItem almacenSeleccionado;
        public ConsumiblesActivoItem consumibleSeleccionado;
        public int operacionARealizar; //1-->añadir, 2-->dar de baja, 3-->cambiar consumible, 4-->gestionar consumible

        /// <summary>
        /// Needs GlobalObject.UserData to be set, because the operator's first name and first
        /// surname are shown in the header.
        /// </summary>
        public Roturadeherramienta(DatosMaquina m)
        {
            InitializeComponent();
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            maquinaActual = m;
            lbl_tituloVentana.Text = LangFile.Cabezal + " - " + maquinaActual.nombre;

            // Registers this instance globally, so any later construction of the page replaces the
            // reference.
            GlobalObject.Roturadeherramienta = this;
        }

        /// <summary>
        /// Runs each time the page becomes visible, so the whole tab set is rebuilt from the server
        /// on every appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            Cargar_Datos();
        }

        //Carga los almacenes de la máquina con sus consumibles
        private async void Cargar_Datos()
        {
            CargarAlmacenes();
        }

        /// <summary>
        /// Counts only consumables in this storage that have a history id; entries without one do
        /// not use up capacity. Example: capacidad 10 with 10 counted entries means the storage is
        /// full.
        /// </summary>
        private int contar_consumibles_asociados(AlmacenItem almacen)
        {
            return listaConsumiblesTodos.Where(x => x.idAlmacen == almacen.id && x.idHistorico_Consumibles != null).ToList().Count;
        }

        /// <summary>
        /// Returns the position of the first flagged row, or -1 if no row is flagged, which the
        /// second accept button treats as "nothing chosen".
        /// </summary>
        private int getPosicionSeleccionadoModal()
        {
            ObservableCollection<ConsumiblesActivoItem> listaDatos = (ObservableCollection<ConsumiblesActivoItem>)gridPosiciones.ItemsSource;
            foreach (ConsumiblesActivoItem c in listaDatos)
            {
                if (c.seleccionado)
                {
                    return c.posicion;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first flagged storage, or null; selection is read from the seleccionado
        /// flags, not from the grid's own SelectedItems.
        /// </summary>
        private AlmacenItem getAlmacenesSeleccionadoModal()
        {
            ObservableCollection<AlmacenItem> listaDatos = (ObservableCollection<AlmacenItem>)gridAlmacenes.ItemsSource;
            foreach (AlmacenItem c in listaDatos)
            {
                if (c.seleccionado)
                {
                    return c;
                }
            }
            return null;
        }

        private async void CargarAlmacenes()
        {
            // Shows the loading popup and waits 300 ms before sending the request; each path that
            // does not return early closes the popup again at the end.
            PopUpCarga.IsOpen = true;
            PopUpCargaStack.IsVisible = true;
            await Task.Delay(300);

            string url = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes_con_consumibles_activos_by_idMaquina";
            // The body is ConsumiblesRequestGest built from the machine id, serialized to JSON and
            // sent with an explicit application/json content type.
            HttpContent c = new StringContent(JsonConvert.SerializeObject(new ConsumiblesRequestGest(maquinaActual.id)));
            c.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, c);

            if (response.IsSuccessStatusCode)
            {
                try
                {
                    string responseBody = await response.Content.ReadAsStringAsync();

                    // The response text goes through Webservices.getTempJsonWithNulls before it is
                    // deserialized.
                    AlmacenesConConsumiblesResponse almacenesConConsumiblesRespons = JsonConvert.DeserializeObject<AlmacenesConConsumiblesResponse>(Webservices.getTempJsonWithNulls(responseBody));

                    listaAlmacenesTodos = almacenesConConsumiblesRespons.almacenesTodos;
                    listaAlmacenes = almacenesConConsumiblesRespons.almacenes;

                    // With no storages, the popup closes and an alert is shown; the existing tabs
                    // stay as they were because the Clear call comes later.
                    if (listaAlmacenes.Count == 0)
                    {
                        PopUpCarga.IsOpen = false;
                        PopUpCargaStack.IsVisible = false;
                        await DisplayAlert("", LangFile.maquinaSinAlmacenesAsignados, "", LangFile.Aceptar);
                        return;
                    }

                    listaConsumiblesTodos = almacenesConConsumiblesRespons.consumiblesActivos;
                    // The tabs are cleared before the rebuild, so repeated loads do not add
                    // duplicate tabs.
                    tabView.Items.Clear();
                    for (int i = 0; i < listaAlmacenes.Count; i++)
                    {
                        // Groups consumables by idAlmacen into a fresh collection for each tab,
                        // keeping server order. Example: items with idAlmacen 3, 5, 3 give storage
                        // 3 two entries.
                        List<ConsumiblesActivoItem> listaConsumiblesPorAlmacen = listaConsumiblesTodos.Where(x => x.idAlmacen == listaAlmacenes[i].id).ToList();
                        listaAlmacenes[i].listaConsumibles = new ObservableCollection<ConsumiblesActivoItem>();

                        foreach (ConsumiblesActivoItem item in listaConsumiblesPorAlmacen)
                        {
                            listaAlmacenes[i].listaConsumibles.Add(item);
                        }

                        TabViewItem item2 = new TabViewItem
                        {
                            HeaderText = listaAlmacenes[i].nombre,
                            Header = new TabViewHeaderItem
                            {
                                Text = listaAlmacenes[i].nombre,
                                ControlTemplate = Resources["EstilosTabs"] as ControlTemplate,
                            },
                        };
                        // Only the Content of a new Roturadeherramienta_ListView goes into the
                        // tab, with a fixed height of 750.
                        item2.Content = new Roturadeherramienta_ListView(listaAlmacenes[i]).Content;
                        item2.Content.HeightRequest = 750;
                        tabView.Items.Add(item2);
                    }

                    // Cargar_Consumibles is async void, so this method continues and closes the
                    // popup before the catalogue arrives.
                    Cargar_Consumibles();

                }
                catch (Exception)
                {
                    // Any exception while parsing or building tabs only closes the popup; the
                    // fields keep whatever was assigned before the failure.
                    PopUpCarga.IsOpen = false;
                    PopUpCargaStack.IsVisible = false;
                }
            }
            // Also reached when the status code is not a success, so a failed request leaves the
            // old tabs and shows no message.
            PopUpCargaStack.IsVisible = false;
            PopUpCarga.IsOpen = false;
        }

        private async void Cargar_Consumibles()
        {
            string url = GlobalObject.UserData.mainPath + "Consumibles/Get_consumibles";
            // POST with no body; if the status is not a success, the previous listaHerramientas is
            // kept.
            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, url));

            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                listaHerramientas = JsonConvert.DeserializeObject<ObservableCollection<HerramientaItem>>(responseBody);
            }
        }

        /// <summary>
        /// Fetches the consumables of one storage, including their positions, for the positions
        /// grid; returns an empty collection when the status is not a success.
        /// </summary>
        private async Task<ObservableCollection<ConsumiblesActivoItem>> Get_almacenes_con_consumibles_activos(int id)
        {
            ObservableCollection<ConsumiblesActivoItem> listaConsumibles = new ObservableCollection<ConsumiblesActivoItem>();
            string url = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes_con_consumibles_activos";

            HttpContent c = new StringContent(JsonConvert.SerializeObject(new ConsumiblesRequestGest(id)));
            c.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, c);

            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                ListaConsumiblesConPosiciones listaConsumiblesConPosiciones = JsonConvert.DeserializeObject<ListaConsumiblesConPosiciones>(Webservices.getTempJsonWithNulls(responseBody));
                listaConsumibles = listaConsumiblesConPosiciones.consumiblesActivos;
                return listaConsumibles;
            }
            return listaConsumibles;
        }

        //Mueve el consumible seleccionado al almacén y posición indicados
        public async void CambiarHerramientaSeleccionada(AlmacenItem almacen, int posicion)
        {
            // Without a target storage the call does nothing, and the loading popup is never
            // opened.
            if (almacen == null)
            {
                return;
            }

            // Only consumables with a history id can be moved, so the ?? 0 in the request below is
            // never used after this check.
            if (consumibleSeleccionado.idHistorico_Consumibles == null)
            {
                return;
            }

            PopUpCarga.IsOpen = true;
            PopUpCargaStack.IsVisible = true;

            string url = GlobalObject.UserData.mainPath + "Consumibles/Mover_A_Almacen_Consumible";
            // A posicion of -1 is sent for storages without positions.
            HttpContent c = new StringContent(JsonConvert.SerializeObject(new MoverAAlmacenConsumibleRequest(almacen.id, consumibleSeleccionado.idHistorico_Consumibles ?? 0, posicion)));
            c.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, c);
            
            if (response.IsSuccessStatusCode)
            {
                // After a successful move, asks whether to assign subconsumables when asignado2 >
                // 0 and differs from asignado1. Example: 2 and 4 asks; 4 and 4 reloads directly.
                if (consumibleSeleccionado.asignado2 > 0 && consumibleSeleccionado.asignado1 != consumibleSeleccionado.asignado2)
                {
                    if (await DisplayAlert("", LangFile.DeseaAsignarSubconsumibles, LangFile.Si, LangFile.No))
                    {
                        PopUpCarga.IsOpen = false;
                        PopUpCargaStack.IsVisible = false;

                        // On yes, opens the management page for the same consumable without
                        // reloading here; the iOS subscription set here reloads when that page
                        // sends its return message.
                        onDisappearingIOS();
                        Roturadeherramienta_Gestion view = new Roturadeherramienta_Gestion(maquinaActual, almacenSeleccionado, consumibleSeleccionado, listaAlmacenesTodos, listaConsumiblesTodos);
                        NavigationPage.SetHasNavigationBar(view, false);
                        await Navigation.PushModalAsync(view);
                        return;
                    }
                    else
                    {
                        PopUpCarga.IsOpen = false;
                        PopUpCargaStack.IsVisible = false;
                        Cargar_Datos();
                    }     
                }
                else
                {
                    PopUpCarga.IsOpen = false;
                    PopUpCargaStack.IsVisible = false;
                    Cargar_Datos();
                }
            }
            else 
            {
                // A failed move only closes the popup: no message, no reload, and the storage
                // popup is already closed.
                PopUpCarga.IsOpen = false;
                PopUpCargaStack.IsVisible = false;
            }
        }

        //Fija el consumible a añadir de esta máquina en Operacion 1-->Añadir
        public async void Añadir_Consumible(AlmacenItem almacen, ConsumiblesActivoItem consumible)
        {
            // Opens the head-selection page for this consumable, passing "azul" and null along
            // with the shared lists.
            operacionARealizar = 1;
            almacenSeleccionado = almacen;
            consumibleSeleccionado = consumible;
            onDisappearingIOS();
            Rotura_herramientas_Seleccion_Cabezal view = new Rotura_herramientas_Seleccion_Cabezal(maquinaActual, almacenSeleccionado, consumibleSeleccionado, listaAlmacenesTodos, "azul", null, listaConsumiblesTodos);
            NavigationPage.SetHasNavigationBar(view, false);
            await Navigation.PushModalAsync(view);
        }

        //Fija el consumible a dar de baja Operación 2 -> Dar de baja
        public void Dar_De_Baja_Consumible(AlmacenItem almacen, ConsumiblesActivoItem consumible)
        {
            operacionARealizar = 2;
            almacenSeleccionado = almacen;
            consumibleSeleccionado = consumible;
            // The confirmation dialog and the request happen in DarDeBajaHerramienta.
            DarDeBajaHerramienta();
        }

        //Fija el consumible a cambiar Operación 3 -> Cambiar
        public void Cambiar_Consumible(AlmacenItem almacen, ConsumiblesActivoItem consumible)
        {
            operacionARealizar = 3;
            almacenSeleccionado = almacen;
            consumibleSeleccionado = consumible;

            // Opens the popup at the storage step, with every storage as a choice and any previous
            // grid selection cleared.
            PopUpSeleccionarAlmacen.IsOpen = true;
            bloqueAlmacenElegir.IsVisible = true;
            bloqueAlmacenPosiciones.IsVisible = false;

            gridAlmacenes.ItemsSource = listaAlmacenesTodos;
            gridAlmacenes.SelectedItems.Clear();

            // Clears the flag on the first storage still marked from an earlier use, because the
            // accept buttons read these flags.
            AlmacenItem almacenSeleccionadoModal = getAlmacenesSeleccionadoModal();

            if (almacenSeleccionadoModal != null)
            {
                almacenSeleccionadoModal.seleccionado = false;
            }
        }

        //Fija el consumible a gestionar Operación 4 -> Gestionar
        public async void Gestionar_Consumible(AlmacenItem almacen, ConsumiblesActivoItem consumible)
        {
            operacionARealizar = 4;
            almacenSeleccionado = almacen;
            consumibleSeleccionado = consumible;
            onDisappearingIOS();
            // Opens the management page directly, with no request sent from this page.
            Roturadeherramienta_Gestion view = new Roturadeherramienta_Gestion(maquinaActual, almacenSeleccionado, consumibleSeleccionado, listaAlmacenesTodos, listaConsumiblesTodos);
            NavigationPage.SetHasNavigationBar(view, false);
            await Navigation.PushModalAsync(view);
        }

        //---> Botones y elementos de la ventana modal desplegable elegir almacén

        //Cierra la ventana modal de seleccion de almacén
        private void CerrarSeleccionarAlmacen_Clicked(object sender = null, EventArgs e = null)
        {
            // Hides both popup steps, so the next opening starts from whichever step the caller
            // makes visible.
            PopUpSeleccionarAlmacen.IsOpen = false;
            bloqueAlmacenElegir.IsVisible = false;
            bloqueAlmacenPosiciones.IsVisible = false;
        }

        //Acepta el almacen seleccionado
        private async void Btn_Aceptar_Modal_Clicked(object sender = null, EventArgs e = null)
        {
            AlmacenItem almacenSeleccionadoModal = getAlmacenesSeleccionadoModal();

            if (almacenSeleccionadoModal != null)
            {
                // Storages with positions go to a second step for choosing a slot; others are
                // moved at once with position -1.
                if (almacenSeleccionadoModal.tienePosiciones)
                {
                    int numConsumiblesAsociados = contar_consumibles_asociados(almacenSeleccionadoModal);

                    // The free-capacity check uses contar_consumibles_asociados. Example:
                    // capacidad 8 with 8 counted entries shows almacenLleno and keeps the popup at
                    // the storage step.
                    if (almacenSeleccionadoModal.capacidad > numConsumiblesAsociados)
                    {
                        AlmacenLabel.Text = LangFile.AlmacenSeleccionado + almacenSeleccionadoModal.nombre;
                        bloqueAlmacenElegir.IsVisible = false;
                        bloqueAlmacenPosiciones.IsVisible = true;

                        // Fills the positions grid with that storage's consumables, fetched from
                        // the server.
                        ObservableCollection<ConsumiblesActivoItem> listaConsosAlmacenSeleccionado = await Get_almacenes_con_consumibles_activos(almacenSeleccionadoModal.id);
                        gridPosiciones.ItemsSource = listaConsosAlmacenSeleccionado;
                        return;
                    }
                    else
                    {
                        await DisplayAlert("", LangFile.almacenLleno, "", LangFile.Aceptar);
                        return;
                    }

                    
                }
                else 
                {
                    PopUpSeleccionarAlmacen.IsOpen = false;

                    CambiarHerramientaSeleccionada(almacenSeleccionadoModal, -1);
                }
            }
            else
            {
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Second-step accept: it reads the chosen position and then reads the storage flag again,
        /// so the storage picked in step one must still be flagged.
        /// </summary>
        private async void Btn_Aceptar_Modal_Clicked2(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }


            int posicionSeleccionada = getPosicionSeleccionadoModal();

            if (posicionSeleccionada != -1)
            {
                AlmacenItem almacenSeleccionadoModal = getAlmacenesSeleccionadoModal();
                PopUpSeleccionarAlmacen.IsOpen = false;
                CambiarHerramientaSeleccionada(almacenSeleccionadoModal, posicionSeleccionada);
            }
            else
            {
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
            }
        }

        //Recibe las posiciones seleccionadas en el grid de la pantalla modal
        private void OnClickSeleccionarRowModal(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Mirrors the grid's added and removed rows into seleccionado flags, ignoring rows
            // that are not in the current source.
            ObservableCollection<ConsumiblesActivoItem> listaDatos = (ObservableCollection<ConsumiblesActivoItem>)gridPosiciones.ItemsSource;

            foreach (ConsumiblesActivoItem r in e.AddedItems)
            {
                if (listaDatos.Contains(r))
                {
                    r.seleccionado = true;
                }
            }

            foreach (ConsumiblesActivoItem r in e.RemovedItems)
            {
                if (listaDatos.Contains(r))
                {
                    r.seleccionado = false;
                }
            }
        }

        //Recibe la posición elegida en el check de la pantalla modal
        private void CheckBox_CheckedChangedModal(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Only checking acts here. The matching position is flagged only if it holds no
            // consumable, so an occupied slot cannot be chosen, and every other row is cleared.
            // Unchecking leaves the flags as they are.
            if (e.Value)
            {
                ConsumiblesActivoItem consumibleSeleccionado = (ConsumiblesActivoItem)((sender as CheckBox).BindingContext);
                ObservableCollection<ConsumiblesActivoItem> listaDatos = (ObservableCollection<ConsumiblesActivoItem>)gridPosiciones.ItemsSource;

                foreach (ConsumiblesActivoItem c in listaDatos)
                {
                    // Rows are matched by posicion, not by reference, so every row sharing that
                    // position follows the same rule.
                    if (c.posicion != consumibleSeleccionado.posicion)
                    {
                        c.seleccionado = false;
                    }
                    else 
                    {
                        if (!consumibleSeleccionado.tieneConsumible)
                        {
                            c.seleccionado = true;
                        }
                        else
                        {
                            c.seleccionado = false;
                        }
                    }
                }
            }
        }

        private async void OnClickSeleccionarRowModalAlmacen(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Same mirroring as the positions grid, applied to storage rows.
            ObservableCollection<AlmacenItem> listaDatos = (ObservableCollection<AlmacenItem>)gridAlmacenes.ItemsSource;
          
            foreach (AlmacenItem a in e.AddedItems)
            {
                if (listaDatos.Contains(a))
                {
                    a.seleccionado = true;
                }
            }

            foreach (AlmacenItem a in e.RemovedItems)
            {
                if (listaDatos.Contains(a))
                {
                    a.seleccionado = false;
                }
            }
        }

        //Recibe el almacen elegido en el check de la pantalla modal
        private void CheckBox_CheckedChangedModalAlmacen(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (e.Value)
            {
                AlmacenItem almacenSeleccionado = (AlmacenItem)((sender as CheckBox).BindingContext);
                ObservableCollection<AlmacenItem> listaDatos = (ObservableCollection<AlmacenItem>)gridAlmacenes.ItemsSource;

                foreach (AlmacenItem a in listaDatos)
                {
                    // Rows are matched by id; every other storage loses its flag, leaving only the
                    // checked storage flagged.
                    if (a.id != almacenSeleccionado.id)
                    {
                        a.seleccionado = false;
                    }
                    else
                    {
                        a.seleccionado = true;
                    }
                }
            }
        }

        private async void DarDeBajaHerramienta()
        {
            // Asks for confirmation first; answering No leaves everything unchanged.
            if (await DisplayAlert(LangFile.DarDeBaja, LangFile.SeguroDarDeBajaConsumible, LangFile.Si, LangFile.No))
            {
                PopUpCarga.IsOpen = true;
                PopUpCargaStack.IsVisible = true;
                await Task.Delay(300);

                // Without a history id, the popup is closed and no request is sent.
                if (consumibleSeleccionado.idHistorico_Consumibles != null)
                {
                    string url = GlobalObject.UserData.mainPath + "Consumibles/Dar_De_Baja_Consumible";

                    HttpContent c = new StringContent(JsonConvert.SerializeObject(new ConsumiblesRequestGest(consumibleSeleccionado.idHistorico_Consumibles ?? 0)));
                    c.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, c);

                    if (response.IsSuccessStatusCode)
                    {
                        // On success, CargarAlmacenes rebuilds the tabs and closes the loading
                        // popup itself.
                        CargarAlmacenes();
                    }
                    else 
                    {
                        PopUpCargaStack.IsVisible = false;
                        PopUpCarga.IsOpen = false;
                    }
                }
                else
                {
                    PopUpCargaStack.IsVisible = false;
                    PopUpCarga.IsOpen = false;
                }
            }
        }

        //Volver atrás
        public void Back(object sender, EventArgs args)
        {
            // On iOS, sends "volviendoAtras" before the modal is popped; PopModalAsync is not
            // awaited.
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<Roturadeherramienta>(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        //APIs necesarias para crear una sobrecarga de este mensaje debido al fallo de las animaciones de la ios 14.

        public void onDisappearingIOS()
        {
            // Subscribes only on iOS. It is called before every page this screen opens, so the
            // return message from those pages triggers a reload.
            if (Device.RuntimePlatform != "iOS")
            {
                return;
            }
            subscribe2MessaginCenters();
        }

        public void onAppearingIOS()
        {
            // Reloads everything, just as OnAppearing does.
            Cargar_Datos();
        }


        //Funciones necesarias para los mensajesCenter que compensan el fallo de la ios 14
        private void subscribe2MessaginCenters()
        {
            // A "volviendoAtras" message from either opened page reloads this one; a "dispose"
            // message from NavegacionMaquina removes all three subscriptions.
            MessagingCenter.Subscribe<Roturadeherramienta_Gestion>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });
            MessagingCenter.Subscribe<Rotura_herramientas_Seleccion_Cabezal>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });
            MessagingCenter.Subscribe<FendaFen.Portable.FuncionalidadesMaquina.NavegacionMaquina>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });
        }

        private void unsubscribeFromMessaginCenters()
        {
            // Removes the same three subscriptions that subscribe2MessaginCenters adds.
            MessagingCenter.Unsubscribe<Roturadeherramienta_Gestion>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Rotura_herramientas_Seleccion_Cabezal>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<FendaFen.Portable.FuncionalidadesMaquina.NavegacionMaquina>(this, "dispose");
        }
    }
}
