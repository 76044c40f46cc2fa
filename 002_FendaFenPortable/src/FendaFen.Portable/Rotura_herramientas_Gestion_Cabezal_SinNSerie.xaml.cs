/*
 * Lets an operator pick one tool from a history list to fill a consumable's position on a machine,
 * then posts the change to the server and returns to the tool-breakage management page. The
 * constructor stores the machine, the consumable being replaced and the data needed to rebuild the
 * previous page, then fills the grid with the history sorted by usage. Row selection and the
 * checkbox both write each item's seleccionado flag, and the accept button reads that flag to take
 * the first selected item. Depending on botonAzul, that item is either added straight to the
 * position, or the current consumable is first moved to a destination store and then replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Consumibles;
using Newtonsoft.Json;
using System.Net.Http;
using Telerik.XamarinForms.Input;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Rotura_herramientas_Gestion_Cabezal_SinNSerie : ContentPage
    {
        private DatosMaquina maquinaActual;
        private ObservableCollection<itemHerramienta> listaHistorico;
        private GestionConsumibleItem consumibleActual;
        /// <summary>
        /// Chooses the accept path: true adds the selected tool directly, false moves the current
        /// consumable to almacenDestino first.
        /// </summary>
        private Boolean botonAzul;

        //Cuando volvemos a la pestaña de Gestion rotura herramienta tenemos que recibir todos los datos
        private AlmacenItem almacenDestino;
        /// <summary>
        /// These four values are never changed here; they are handed back unchanged to every
        /// Roturadeherramienta_Gestion page this screen opens.
        /// </summary>
        private AlmacenItem almacenVuelta;
        private ConsumiblesActivoItem consumibleVuelta;
        
        private ObservableCollection<AlmacenItem> listaAlmacenesVuelta;
        private ObservableCollection<ConsumiblesActivoItem> listaConsumiblesVuelta;


        public Rotura_herramientas_Gestion_Cabezal_SinNSerie(DatosMaquina maquina, ObservableCollection<itemHerramienta> listaHistoricoActual,
             GestionConsumibleItem consumible, Boolean azul, 
             AlmacenItem alm, ConsumiblesActivoItem cons, ObservableCollection<AlmacenItem> lAlmTodos, ObservableCollection<ConsumiblesActivoItem> listaConsumiblesTodos, AlmacenItem almacenDst)
        {
            InitializeComponent();

            // The operator's name and first surname, joined by one space.
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            maquinaActual = maquina;
            listaHistorico = listaHistoricoActual;                        
            consumibleActual = consumible;
            botonAzul = azul;
            almacenDestino = almacenDst;
            
            //De esta manera se cuando vuelvo a la anterior ventana recibire todos los datos nuevamente
            //Se recibiran donde se ubica el consumible que se ha roto ahora y ayuda a mostrar los botones
            almacenVuelta = alm;
            consumibleVuelta = cons;

            listaAlmacenesVuelta = lAlmTodos;
            listaConsumiblesVuelta = listaConsumiblesTodos;

            // Runs after every field is set, since it reads listaHistorico.
            cargarDatosIniciales();        
        }

        private async void cargarDatosIniciales() 
        {
            // Replaces the list with a new collection sorted by tUsado ascending, so the grid and
            // every later cast of ItemsSource see this sorted copy rather than the caller's
            // collection.
            listaHistorico = new ObservableCollection<itemHerramienta>(listaHistorico.OrderBy(x => x.tUsado));
            gridConsumibles.ItemsSource = listaHistorico;           
        }

        /// <summary>
        /// Gathers the idHistorico of every flagged row from the grid's source; Btn_Aceptar only
        /// uses the count, to tell whether anything is selected.
        /// </summary>
        private ObservableCollection<int> comprobarHaySeleccionados()
        {
            ObservableCollection<itemHerramienta> lHistoricoHerramientas = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;

            ObservableCollection<int> idHistoricoSeleccionados = new ObservableCollection<int>();

            foreach (itemHerramienta elementoActual in lHistoricoHerramientas)
            {
                if (elementoActual.seleccionado == true)
                {
                    idHistoricoSeleccionados.Add(elementoActual.idHistorico);
                }
            }
            return idHistoricoSeleccionados;
        }
        /// <summary>
        /// Adds the chosen tool to the consumable's position with a single request; on success it
        /// returns to the management page, and on failure it only closes the loading popup and
        /// stays here with no message.
        /// </summary>
        private async void GuardarHerramientaSeleccionada(itemHerramienta item)
        {
            int posicionActual = consumibleActual.posicion;
            int idHistoricoPadre = consumibleActual.idHistorico_ConsumiblesPadre;
            int idHistoricoSeleccionad = item.idHistorico;

            PopUpCarga.IsOpen = true;
            // Short pause so the loading popup can show before the request starts.
            await Task.Delay(300);

            string URL_MoverAlmacen = GlobalObject.UserData.mainPath + "Consumibles/Annadir_Consumible_A_Consumible";

            // The request carries the position, the parent history id of the consumable being
            // replaced and the history id of the chosen tool.
            StringContent content_MoverAlmacen = new StringContent(JsonConvert.SerializeObject(new AnnadirConsumibleRequestAConsumible(posicionActual, idHistoricoPadre, idHistoricoSeleccionad)));
            content_MoverAlmacen.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var con = await GlobalObject.BypassPostAsync(URL_MoverAlmacen, content_MoverAlmacen);
            if (con.IsSuccessStatusCode)
            {
                PopUpCarga.IsOpen = false;

                //Volvemos
                Roturadeherramienta_Gestion page = new Roturadeherramienta_Gestion(maquinaActual, almacenVuelta, consumibleVuelta, listaAlmacenesVuelta, listaConsumiblesVuelta);
                NavigationPage.SetHasNavigationBar(page, false);
                await Navigation.PushModalAsync(page);
            }
            else
            {
                PopUpCarga.IsOpen = false;
            }
        }
        /// <summary>
        /// Does nothing when almacen is null, not even opening the popup. Otherwise it sends two
        /// requests in order: first the current consumable goes to the given store at its position,
        /// and only if that succeeds is the chosen tool added to the same position.
        /// </summary>
        public async void CambiarHerramientaSeleccionada(AlmacenItem almacen, itemHerramienta item)
        {
            if (almacen != null)
            {
                //Que necesito enviar y recibir
                int posicionActual = consumibleActual.posicion;
                int idHistoricoPadre = consumibleActual.idHistorico_ConsumiblesPadre;
                int idHistoricoSeleccionad = item.idHistorico;

                PopUpCarga.IsOpen = true;
                await Task.Delay(300);

                //MoverAAlmacen                        
                string URL_MoverAlmacen = GlobalObject.UserData.mainPath + "Consumibles/Mover_A_Almacen_Consumible";

                // Moves the consumable being replaced, identified by its own
                // idHistorico_Consumibles, not the chosen tool's id.
                StringContent content_MoverAlmacen = new StringContent(JsonConvert.SerializeObject(new MoverAAlmacenConsumibleRequest(almacen.id, consumibleActual.idHistorico_Consumibles, posicionActual)));
                content_MoverAlmacen.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var con = await GlobalObject.BypassPostAsync(URL_MoverAlmacen, content_MoverAlmacen);
                if (con.IsSuccessStatusCode)
                {
                    //Meter el nuevo
                    string URL_MoverMaquina = GlobalObject.UserData.mainPath + "Consumibles/Annadir_Consumible_A_Consumible";

                    StringContent content_MoverMaquina = new StringContent(JsonConvert.SerializeObject(new AnnadirConsumibleRequestAConsumible(posicionActual, idHistoricoPadre, idHistoricoSeleccionad)));
                    content_MoverMaquina.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var con2 = await GlobalObject.BypassPostAsync(URL_MoverMaquina, content_MoverMaquina);
                    if (con2.IsSuccessStatusCode)
                    {
                        PopUpCarga.IsOpen = false;
                        //Volvemos
                        Roturadeherramienta_Gestion page = new Roturadeherramienta_Gestion(maquinaActual, almacenVuelta, consumibleVuelta, listaAlmacenesVuelta, listaConsumiblesVuelta);
                        NavigationPage.SetHasNavigationBar(page, false);
                        await Navigation.PushModalAsync(page);
                    }
                    else
                    {
                        // A failure here leaves the store move from the first request in place;
                        // this method sends nothing to reverse it, and only the status code is
                        // shown.
                        PopUpCarga.IsOpen = false;
                        await DisplayAlert("", con2.StatusCode.ToString(), LangFile.Aceptar);
                    }
                }
                else
                {
                    // Failure of the first request closes the popup with no message and skips the
                    // second request.
                    PopUpCarga.IsOpen = false;
                }
            }
        }
       

        /// <summary>
        /// Like Btn_Cancelar_Clicked, it opens a new management page modally with the saved return
        /// data rather than popping this one.
        /// </summary>
        public async void Back(System.Object sender, System.EventArgs args)
        {
            Roturadeherramienta_Gestion page = new Roturadeherramienta_Gestion(maquinaActual, almacenVuelta, consumibleVuelta, listaAlmacenesVuelta, listaConsumiblesVuelta);
            NavigationPage.SetHasNavigationBar(page, false);
            await Navigation.PushModalAsync(page);
        }
        private async void Btn_Cancelar_Clicked(object sender, EventArgs e)
        {
            if (sender == null) { return; }

            Roturadeherramienta_Gestion page = new Roturadeherramienta_Gestion(maquinaActual, almacenVuelta, consumibleVuelta, listaAlmacenesVuelta, listaConsumiblesVuelta);
            NavigationPage.SetHasNavigationBar(page, false);          
            await Navigation.PushModalAsync(page);
        }
        private async void Btn_Aceptar_Clicked(object sender, EventArgs e)
        {
            if (sender == null) { return; }

            // An empty selection shows a prompt and sends nothing.
            if (comprobarHaySeleccionados().Count == 0)
            {
               await DisplayAlert("", LangFile.SeleccionarElemento, "",LangFile.Aceptar);
            }
            else
            {
                // Takes the first flagged item in grid order; CheckBox_CheckedChanged normally
                // leaves just one flagged.
                var itemGuardar = ((ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource).First(x => x.seleccionado == true);

                if (botonAzul == true)
                {
                    // Called without await, so this handler returns before the request finishes.
                    GuardarHerramientaSeleccionada(itemGuardar);
                }
                else
                {
                    CambiarHerramientaSeleccionada(almacenDestino, itemGuardar);
                }
            }
        }



        /// <summary>
        /// Mirrors the grid's selection changes onto the seleccionado flag, touching only items
        /// that are in the current source list.
        /// </summary>
        private async void OnClickSeleccionarRow(System.Object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            ObservableCollection<itemHerramienta> listaHistoricoHerramientas = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;

            foreach (itemHerramienta itemHerramienta in e.AddedItems)
            {
                if (listaHistoricoHerramientas.Contains(itemHerramienta))
                {
                    itemHerramienta.seleccionado = true;
                }
            }

            foreach (itemHerramienta itemHerramientaD in e.RemovedItems)
            {
                if (listaHistoricoHerramientas.Contains(itemHerramientaD))
                {
                    itemHerramientaD.seleccionado = false;
                }
            }

        }
        /// <summary>
        /// Only checking is handled, and it enforces a single selection: every row whose
        /// idHistorico differs loses its flag. For example, with ids 5, 7 and 9, checking 7 leaves
        /// only 7 flagged. Rows that share the checked id all stay flagged, and unchecking changes
        /// nothing here.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null) 
            { return; }

            if (e.Value)
            {
                itemHerramienta item = (itemHerramienta)(sender as CheckBox).BindingContext;

                ObservableCollection<itemHerramienta> listaHistoricoHerramientas = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
                foreach (itemHerramienta itemHerramienta in listaHistoricoHerramientas)
                {
                    if (itemHerramienta.idHistorico != item.idHistorico)
                    {
                        itemHerramienta.seleccionado = false;
                    }
                    else
                    {
                        itemHerramienta.seleccionado = true;
                    }
                }
            }
        }
    }
}
