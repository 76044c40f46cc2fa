/*
 * Lets an operator manage the child consumables that hang under one parent consumable on a
 * machine, with add, change and decommission actions per child row. Each time the page appears it
 * reloads the tool catalogue and the parent with its children from the web service, and shows the
 * children in a grid. The change action is a two-step popup: pick a warehouse, then, if that
 * warehouse has numbered positions, pick a free position; then a move request is posted and the
 * page reloads. The row handlers store the clicked child in consumibleSeleccionado and tag it with
 * the parent's id. CambiarHerramientaSeleccionada later reads that child to build the move
 * request.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Roturadeherramienta_Gestion : ContentPage
    {
        /// <summary>
        /// Replaced in the constructor by the caller's collection. It is the source of the
        /// warehouse picker grid and is passed on to the add page.
        /// </summary>
        private ObservableCollection<AlmacenItem> listaAlmacenesTodos = new ObservableCollection<AlmacenItem>();
        /// <summary>
        /// Replaced wholesale on each successful catalogue load, with every item's idsContenidoList
        /// rebuilt from its text form.
        /// </summary>
        private ObservableCollection<HerramientaItem> listaHerramientas = new ObservableCollection<HerramientaItem>();
        private ObservableCollection<NserieHerramientaItem> listaNserieHerramientas = new ObservableCollection<NserieHerramientaItem>();

        private DatosMaquina maquinaActual;
        private AlmacenItem almacen;
        /// <summary>
        /// Active consumible that identifies the parent to load; its idHistorico_Consumibles is
        /// cast to int, so it must have a value when the page loads.
        /// </summary>
        private ConsumiblesActivoItem consumible;
        private HerramientaItem nuevaHerramientaSeleccionada;
        private NserieHerramientaItem nuevaNserieHerramientaSeleccionada;
        /// <summary>
        /// Child row last acted on by add or change, with its parent id overwritten. The move
        /// request reads it, so a change click must set it before a warehouse is accepted.
        /// </summary>
        public GestionConsumibleItem consumibleSeleccionado;
        /// <summary>
        /// Null until the parent load succeeds; the add and change handlers read its id without a
        /// null check.
        /// </summary>
        public GestionConsumibleItem consumiblePadre;
        /// <summary>
        /// All active consumibles across warehouses, used to count occupied slots when a warehouse
        /// is chosen.
        /// </summary>
        private ObservableCollection<ConsumiblesActivoItem> listaConsumiblesVuelta;
        /// <summary>
        /// Set to 1 by the add handler and 3 by the change handler; public so it can be read from
        /// outside the page.
        /// </summary>
        public int operacionARealizar;

        /// <summary>
        /// Only stores references to the caller's objects; the title needs maquinaActual, so m must
        /// not be null.
        /// </summary>
        public Roturadeherramienta_Gestion(DatosMaquina m, AlmacenItem alm, ConsumiblesActivoItem cons, ObservableCollection<AlmacenItem> lAlmTodos,ObservableCollection<ConsumiblesActivoItem> listaConsumiblesTodos)
        {
            InitializeComponent();
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            this.maquinaActual = m;
            this.almacen = alm;
            this.consumible = cons;
            this.listaAlmacenesTodos = lAlmTodos;
            this.listaConsumiblesVuelta = listaConsumiblesTodos;
            lbl_tituloVentana.Text = LangFile.Cabezal + " - " + maquinaActual.nombre;
            // Registers this instance globally after all fields are set, so anything reaching it
            // through GlobalObject sees a ready page.
            GlobalObject.Roturadeherramienta_Gestion = this;
        }


        /// <summary>
        /// Runs on every appearance, so the grid is refreshed whenever the page is shown again.
        /// </summary>
        protected override void OnAppearing()
        {
            Cargar_Datos();
        }

        /// <summary>
        /// Both loaders are async void, so they start one after the other without waiting and their
        /// requests overlap; neither reports completion to the caller.
        /// </summary>
        private void Cargar_Datos()
        {
            Cargar_Consumibles();
            Cargar_Consumible_Padre();
        }

        /// <summary>
        /// Counts entries in this warehouse that carry a history id, taken as occupied slots.
        /// Example: three such entries in a warehouse with capacity 4 leave one slot, so the
        /// position step opens.
        /// </summary>
        private int contar_consumibles_asociados(AlmacenItem almacen)
        {
            return listaConsumiblesVuelta.Where(x => x.idAlmacen == almacen.id && x.idHistorico_Consumibles.HasValue).ToList().Count;
        }

        /// <summary>
        /// Returns the position of the first flagged row, or -1 when none is flagged. The grid
        /// source must be the collection set when the position step opens.
        /// </summary>
        private int getPosicionSeleccionadoModal()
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
       /// Returns the first flagged warehouse, or null; selection is read from the item flags, not
       /// from the grid's SelectedItems.
       /// </summary>
       private AlmacenItem getAlmacenesSeleccionadoModal()
        {
            foreach (var item in (ObservableCollection<AlmacenItem>)gridAlmacenes.ItemsSource)
            {
                if (item.seleccionado)
                {
                    return item;
                }
            }
            return null;
        }


        /// <summary>
        /// Posts with no body; on a failed status the previous catalogue is kept.
        /// </summary>
        private async void Cargar_Consumibles()
        {
            var webservice = GlobalObject.UserData.mainPath + "Consumibles/Get_consumibles";
            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, webservice));
            if (response.IsSuccessStatusCode)
            {

                listaHerramientas = JsonConvert.DeserializeObject<ObservableCollection<HerramientaItem>>(await response.Content.ReadAsStringAsync());
                for (int i = 0; i < listaHerramientas.Count; i++)
                {
                    if (String.IsNullOrEmpty(listaHerramientas[i].idsContenido))
                    {
                        listaHerramientas[i].idsContenidoList = new List<int>();
                    }
                    else
                    {
                        // Splits a comma list such as "3,7" into [3, 7]; int.Parse throws on any
                        // piece that is not an integer, such as an empty piece from ",,".
                        listaHerramientas[i].idsContenidoList = listaHerramientas[i].idsContenido.Split(',').Select(int.Parse).ToList();
                    }
                }

            }
        }


        /// <summary>
        /// Shows the loading popup, which is closed on both the success and the failure path.
        /// </summary>
        private async void Cargar_Consumible_Padre()
        {
            PopUpCarga.IsOpen = true;
            await Task.Delay(300);
            var webservice = GlobalObject.UserData.mainPath + "Consumibles/Get_Consumible_Con_Hijos";
            // The cast from the nullable id throws if the active consumible has no history id.
            var json = JsonConvert.SerializeObject(new ConsumiblesRequestGest((int)consumible.idHistorico_Consumibles));
            StringContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            HttpResponseMessage response = await GlobalObject.BypassPostAsync(webservice, content);
            if (response.IsSuccessStatusCode)
            {
                var consumibleHijo = JsonConvert.DeserializeObject<GestionConsumibleItem>(await response.Content.ReadAsStringAsync());
                // The single result is wrapped in a collection, and only its first element is used
                // below.
                var listaConsumiblesPadres = new ObservableCollection<GestionConsumibleItem>() { consumibleHijo };

                datoPadre.Text = LangFile.ConsumiblePrincipal + ": " + listaConsumiblesPadres[0].nombre;
                consumiblePadre = listaConsumiblesPadres[0];
                // The children grid is bound directly to the parent's child list, so the add,
                // change and decommission handlers receive these objects.
                gridConsumiblesHijos.ItemsSource = listaConsumiblesPadres[0].listaConsumiblesHijos;

                PopUpCarga.IsOpen = false;

            }
            else
            {
                PopUpCarga.IsOpen = false;
            }
        }

        /// <summary>
        /// Returns the warehouse's active consumibles with positions, or an empty collection when
        /// the request fails. The raw response goes through Webservices.getTempJsonWithNulls before
        /// deserialising.
        /// </summary>
        private async Task<ObservableCollection<ConsumiblesActivoItem>> Get_almacenes_con_consumibles_activos(int id)
        {
            ObservableCollection <ConsumiblesActivoItem> listaConsumibles = new ObservableCollection<ConsumiblesActivoItem>();
            var webservice = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes_con_consumibles_activos";
            var json = JsonConvert.SerializeObject(new ConsumiblesRequestGest(id));
            StringContent content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            HttpResponseMessage response = await GlobalObject.BypassPostAsync(webservice, content);
            if (response.IsSuccessStatusCode)
            {

                var consumibles = JsonConvert.DeserializeObject<FendaFen.Portable.Models.Consumibles.ListaConsumiblesConPosiciones>(Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync()));
                listaConsumibles = consumibles.consumiblesActivos;
                return listaConsumibles;
            }
            else
            {
                return listaConsumibles;
            }
        }

        /// <summary>
        /// Public entry point for the move; a null warehouse does nothing. A position of -1 is used
        /// for warehouses without positions. On success it reloads the whole page, and on failure
        /// it only closes the popup.
        /// </summary>
        public async void CambiarHerramientaSeleccionada(AlmacenItem almacen, int posicion)
        {
            if (almacen != null)
            {
                PopUpCarga.IsOpen = true;
                await Task.Delay(300);
                var webservice = GlobalObject.UserData.mainPath + "Consumibles/Mover_A_Almacen_Consumible";
                var json = JsonConvert.SerializeObject(new MoverAAlmacenConsumibleRequest(almacen.id, consumibleSeleccionado.idHistorico_Consumibles, posicion));
                StringContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(webservice, content);
                if (response.IsSuccessStatusCode)
                {
                    PopUpCarga.IsOpen = false;
                    Cargar_Datos();
                }
                else
                {
                    PopUpCarga.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Opens the add page as a modal without a navigation bar. It receives this page's machine,
        /// warehouse, active consumible and lists, the selected child, the value "azul" and a null
        /// argument.
        /// </summary>
        private async void AñadirConsumible(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var consumible= button.CommandParameter as GestionConsumibleItem;

            operacionARealizar = 1;
            consumibleSeleccionado = consumible;
            consumibleSeleccionado.idHistorico_ConsumiblesPadre = consumiblePadre.idHistorico_Consumibles;
            Rotura_herramientas_Gestion_Cabezal mantenimiento = new Rotura_herramientas_Gestion_Cabezal(maquinaActual, almacen, this.consumible, listaAlmacenesTodos, "azul",consumibleSeleccionado,null,this.listaConsumiblesVuelta);
            NavigationPage.SetHasNavigationBar(mantenimiento, false);
            await Navigation.PushModalAsync(mantenimiento);
        }

        /// <summary>
        /// Starts the change flow on the warehouse step, using the full warehouse list as the
        /// picker source.
        /// </summary>
        private async void CambiarConsumible(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var consumible = button.CommandParameter as GestionConsumibleItem;

            //Para el caso de cambiar consumible
            operacionARealizar = 3;
            consumibleSeleccionado = consumible;
            consumibleSeleccionado.idHistorico_ConsumiblesPadre = consumiblePadre.idHistorico_Consumibles;
            PopUpSeleccionarAlmacen.IsOpen = true;
            bloqueAlmacenElegir.IsVisible = true;
            bloqueAlmacenPosiciones.IsVisible = false;

            gridAlmacenes.ItemsSource = listaAlmacenesTodos;
            // Clears the grid selection, then unflags the warehouse left flagged from a previous
            // run. Only the first flagged item is found, so at most one flag is cleared here.
            gridAlmacenes.SelectedItems.Clear();
            var elementoSeleccionado = getAlmacenesSeleccionadoModal();

            if (elementoSeleccionado != null)
            {
                elementoSeleccionado.seleccionado = false;
            }
        }



        /// <summary>
        /// The default parameters let this be called from code with no arguments; it also hides
        /// both steps so the next opening starts clean.
        /// </summary>
        private void CerrarSeleccionarAlmacen_Clicked(object sender = null, EventArgs e = null)
        {
            PopUpSeleccionarAlmacen.IsOpen = false;
            bloqueAlmacenElegir.IsVisible = false;
            bloqueAlmacenPosiciones.IsVisible = false;
        }

        /// <summary>
        /// First step of the change flow. A warehouse with positions opens the position step only
        /// if capacity exceeds occupied slots; for example, capacity 5 with 5 occupied shows the
        /// full alert. A warehouse without positions moves the child at once with position -1.
        /// </summary>
        private async void Btn_Aceptar_Modal_Clicked(object sender = null, EventArgs e = null)
        {
            var almacenElegido = getAlmacenesSeleccionadoModal();

            if (almacenElegido != null)
            {
                if (almacenElegido.tienePosiciones)
                {
                    int consumiblesAsociados = contar_consumibles_asociados(almacenElegido);
                    if (almacenElegido.capacidad > consumiblesAsociados)
                    {
                       AlmacenLabel.Text = LangFile.AlmacenSeleccionado + almacenElegido.nombre;
                        bloqueAlmacenElegir.IsVisible = false;
                        bloqueAlmacenPosiciones.IsVisible = true;
                       var consumibles= await Get_almacenes_con_consumibles_activos(almacenElegido.id);
                        gridPosiciones.ItemsSource = consumibles;
                    }
                    else
                    {
                        await DisplayAlert("", LangFile.almacenLleno, "", LangFile.Aceptar);
                    }

                }
                else
                {
                    PopUpSeleccionarAlmacen.IsOpen = false;
                    CambiarHerramientaSeleccionada(almacenElegido, -1);
                }
            }
            else
            {
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Second step. The warehouse is read again from the warehouse grid's flags, so those flags
        /// must survive the switch between steps.
        /// </summary>
        private async void Btn_Aceptar_Modal_Clicked2(object sender, EventArgs e)
        {

            if(sender == null)
            {
                return;
            }
            var posicionSeleccionado = getPosicionSeleccionadoModal();
            if (posicionSeleccionado != -1)
            {
                var almacenSeleccionado = getAlmacenesSeleccionadoModal();
                PopUpSeleccionarAlmacen.IsOpen = false;
                CambiarHerramientaSeleccionada(almacenSeleccionado, posicionSeleccionado);
            }
            else
            {
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
            }

        }

        /// <summary>
        /// Mirrors grid selection into the items' seleccionado flags, ignoring items not in the
        /// current position list.
        /// </summary>
        private async void OnClickSeleccionarRowModal(object sender, DataGridSelectionChangedEventArgs e)
        {
            var listaHerramientaActual = (ObservableCollection<ConsumiblesActivoItem>)gridPosiciones.ItemsSource;
            foreach (var itemAdd in e.AddedItems)
            {
                if (listaHerramientaActual.Contains(itemAdd))
                {
                    ((ConsumiblesActivoItem)itemAdd).seleccionado = true;
                }
                        
            }

            foreach (var itemRemove in e.RemovedItems)
            {
                if (listaHerramientaActual.Contains(itemRemove))
                {
                    ((ConsumiblesActivoItem)itemRemove).seleccionado = false;
                }
            }
        }

        /// <summary>
        /// Checking a box unflags every other position. The checked one is flagged only when it
        /// holds no consumible, so occupied positions cannot be chosen. Unchecking changes nothing
        /// here.
        /// </summary>
        private void CheckBox_CheckedChangedModal(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            if (e.Value)
            {
                var checkbox = (ConsumiblesActivoItem)(sender as CheckBox).BindingContext;
                foreach (var item in (ObservableCollection<ConsumiblesActivoItem>)gridPosiciones.ItemsSource)
                {
                    if (item.posicion != checkbox.posicion)
                    {
                        item.seleccionado = false;
                    }
                    else
                    {
                        if (!checkbox.tieneConsumible)
                        {
                            item.seleccionado = true;
                        }
                        else
                        {
                            item.seleccionado = false;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Same flag mirroring as the position grid, applied to the warehouse list.
        /// </summary>
        private async void OnClickSeleccionarRowModalAlmacen(object sender, DataGridSelectionChangedEventArgs e)
        {
            var listaAlmacenActual = (ObservableCollection<AlmacenItem>)gridAlmacenes.ItemsSource;
            foreach (var itemAdd in e.AddedItems)
            {
                if (listaAlmacenActual.Contains(itemAdd))
                {
                    ((AlmacenItem)itemAdd).seleccionado = true;
                }

            }

            foreach (var itemRemove in e.RemovedItems)
            {
                if (listaAlmacenActual.Contains(itemRemove))
                {
                    ((AlmacenItem)itemRemove).seleccionado = false;
                }
            }
        }

        /// <summary>
        /// Keeps a single warehouse flagged, matching rows by id rather than by reference.
        /// </summary>
        private void CheckBox_CheckedChangedModalAlmacen(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            if (e.Value)
            {
                var checkbox = (AlmacenItem)(sender as CheckBox).BindingContext;
                foreach (var item in (ObservableCollection<AlmacenItem>)gridAlmacenes.ItemsSource)
                {
                    if (item.id != checkbox.id)
                    {
                        item.seleccionado = false;
                    }
                    else
                    {
                        item.seleccionado = true;   
                    }
                }

            }
        }


        /// <summary>
        /// Asks for confirmation, then posts the decommission. On success the loading popup stays
        /// open until the reload of the parent closes it.
        /// </summary>
        private async void DarDeBajaConsumible(object sender, EventArgs e)
        {
            var button = (Button)sender;
            GestionConsumibleItem consumible = button.CommandParameter as GestionConsumibleItem;
            if (consumible != null)
            {
                var answer = await DisplayAlert(LangFile.DarDeBaja, LangFile.SeguroDarDeBajaConsumible, LangFile.Si, LangFile.No);
                if (answer)
                {
                    PopUpCarga.IsOpen = true;
                    await Task.Delay(300);
                    var webservice = GlobalObject.UserData.mainPath + "Consumibles/Dar_De_Baja_Consumible";
                    var json = JsonConvert.SerializeObject(new ConsumiblesRequestGest(consumible.idHistorico_Consumibles));
                    StringContent content = new StringContent(json);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await GlobalObject.BypassPostAsync(webservice, content);
                    if (response.IsSuccessStatusCode)
                    {
                        Cargar_Datos();
                    }
                    else
                    {
                        PopUpCarga.IsOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// On iOS it broadcasts "volviendoAtras" before closing; the modal is popped through the
        /// application's main page navigation rather than this page's.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == "iOS") MessagingCenter.Send(this, "volviendoAtras");
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
