/*
 * Shows a machine's tool history items in a grid, sorted by tUsado, and lets the operator pick one
 * by checkbox or row selection; each item's seleccionado flag carries the choice between the
 * handlers. On Accept, the botonAzul flag given at construction picks the flow. One flow adds the
 * chosen history item to the selected store. The other first moves the current consumable to a
 * destination store, then adds the chosen item. Both post JSON to REST endpoints under
 * GlobalObject.UserData.mainPath. Each then opens a sub-consumable management page or the
 * tool-breakage page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Models;
using System.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using ZXing;
using Plugin.DeviceInfo;
using System.Net.Http;
using System.Net.Http.Headers;
using FendaFen.Portable.Models.Consumibles;
using FendaFen.Portable.Idiomas;
using Plugin.Connectivity;
using EzSmb;
using SharpCifs.Smb;

namespace FendaFen.Portable
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Rotura_herramientas_Seleccion_Cabezal_SinNSerie : ContentPage
	{
        DatosMaquina maquinaActual;
        private ObservableCollection<itemHerramienta> listaHistorico;
        /// <summary>
        /// Store that receives the chosen item; its id and tienePosiciones decide where the
        /// Annadir_Consumible request places it.
        /// </summary>
        AlmacenItem almacenSeleccionado;
        /// <summary>
        /// Consumable currently fitted; its posicion is reused for the new item, and its
        /// idHistorico_Consumibles identifies what gets moved out.
        /// </summary>
        ConsumiblesActivoItem consumibleSeleccionado;
        ObservableCollection<AlmacenItem> listaAlmacenesTodos;
        /// <summary>
        /// Destination store for the outgoing consumable; it is used only when botonAzul is false.
        /// </summary>
        AlmacenItem almacenDestino;
        /// <summary>
        /// Chosen by the caller: true means add only, false means move the old consumable and then
        /// add.
        /// </summary>
        bool botonAzul;
        /// <summary>
        /// Passed through unchanged to Roturadeherramienta_Gestion.
        /// </summary>
        private ObservableCollection<ConsumiblesActivoItem> listaConsumiblesVuelta;

        /// <summary>
        /// InitializeComponent runs first so that NombreOperario and gridConsumibles exist before
        /// they are filled.
        /// </summary>
        public Rotura_herramientas_Seleccion_Cabezal_SinNSerie(DatosMaquina maquina, ObservableCollection<itemHerramienta> listaHistoricoActual, AlmacenItem almacen, ConsumiblesActivoItem consumible, ObservableCollection<AlmacenItem> lAlmTodos, bool azul, AlmacenItem alm, ObservableCollection<ConsumiblesActivoItem> listaConsumiblesTodos)
        {
            InitializeComponent ();
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            maquinaActual = maquina;
            listaHistorico = listaHistoricoActual;
            consumibleSeleccionado = consumible;
            almacenSeleccionado = almacen;
            listaAlmacenesTodos = lAlmTodos;
            this.botonAzul = azul;
            this.almacenDestino = alm;
            listaConsumiblesVuelta = listaConsumiblesTodos;
            cargarDatosIniciales();
        }

        /// <summary>
        /// Rebinds the grid to a new collection ordered ascending by tUsado, so items used 5, 2 and
        /// 9 show as 2, 5, 9. From here on, every handler reads gridConsumibles.ItemsSource rather
        /// than the caller's collection.
        /// </summary>
        private async void cargarDatosIniciales()
        {
            listaHistorico = new ObservableCollection<itemHerramienta>(listaHistorico.OrderBy(x => x.tUsado));
            gridConsumibles.ItemsSource = listaHistorico;
        }

        /// <summary>
        /// Collects the idHistorico of every item flagged seleccionado, in grid order, and returns
        /// an empty collection when none is flagged. Btn_Aceptar uses only its count.
        /// </summary>
        private ObservableCollection<int> comprobarHaySeleccionados()
        {
            ObservableCollection<itemHerramienta> listaModificada = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            ObservableCollection<int> idsFiltradas = new ObservableCollection<int>();
            foreach (itemHerramienta item in listaModificada)
            {
                if (item.seleccionado == true)
                {
                    idsFiltradas.Add(item.idHistorico);
                }
            }
            return idsFiltradas;
        }

        private async void GuardarHerramientaSeleccionada(itemHerramienta item)
        {
            int posicion = consumibleSeleccionado.posicion;
            // A store without positions gets -1 instead of the consumable's position.
            if (!almacenSeleccionado.tienePosiciones)
            {
                posicion = -1;
            }
            int idAlmacen = almacenSeleccionado.id;
            int idHistorico_Consumibles = item.idHistorico;

            await Task.Delay(300);

            // The request only records the item in the store; navigation happens only when it
            // succeeds, and a failed response leaves the page as it is.
            var restMethod = GlobalObject.UserData.mainPath + "Consumibles/Annadir_Consumible";
            var content = new StringContent(JsonConvert.SerializeObject(new AnnadirConsumibleRequest(posicion, idAlmacen, idHistorico_Consumibles)));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(restMethod, content);

            if (response.IsSuccessStatusCode)
            {
                // Offers sub-consumable assignment only when asignado2 is positive and differs
                // from asignado1. For example, 2 and 1 prompts, 0 and 1 does not, and 3 and 3 does
                // not.
                if (item.asignado2 > 0 && item.asignado1 != item.asignado2)
                {
                    if (await DisplayAlert("", LangFile.DeseaAsignarSubconsumibles, LangFile.Si, LangFile.No))
                    {
                        Roturadeherramienta_Gestion gestion = new Roturadeherramienta_Gestion(this.maquinaActual, this.almacenSeleccionado, this.consumibleSeleccionado, listaAlmacenesTodos, listaConsumiblesVuelta);
                        NavigationPage.SetHasNavigationBar(gestion, false);
                        await Navigation.PushModalAsync(gestion);
                    }
                    else
                    {
                        Roturadeherramienta vuelta = new Roturadeherramienta(this.maquinaActual);
                        NavigationPage.SetHasNavigationBar(vuelta, false);
                        await Navigation.PushModalAsync(vuelta);
                    }
                }
                else
                {
                    Roturadeherramienta vuelta1 = new Roturadeherramienta(this.maquinaActual);
                    NavigationPage.SetHasNavigationBar(vuelta1, false);
                    await Navigation.PushModalAsync(vuelta1);
                }
            }
        }

        /// <summary>
        /// Nothing happens when almacen is null. There are two chained posts: first the current
        /// consumable moves to almacen, then the chosen item is added to almacenSeleccionado at the
        /// same position. The second post is sent only if the first succeeds. Unlike the add-only
        /// flow, posicion is sent as it stands, whatever tienePosiciones says.
        /// </summary>
        public async void CambiarHerramientaSeleccionada(AlmacenItem almacen, itemHerramienta item)
        {
            if (almacen != null)
            {
                int posicion = consumibleSeleccionado.posicion;
                int idAlmacen = almacenSeleccionado.id;
                int idHistorico_Consumibles = item.idHistorico;

                // The loading popup opened here is closed on every branch below before navigating
                // or returning.
                PopUpCarga.IsOpen = true;
                await Task.Delay(300);
                // With no history id on the current consumable there is nothing to move, so the
                // method only closes the popup.
                if (consumibleSeleccionado.idHistorico_Consumibles != null)
                {
                    var restMethod = GlobalObject.UserData.mainPath + "Consumibles/Mover_A_Almacen_Consumible";
                    var content = new StringContent(JsonConvert.SerializeObject(new MoverAAlmacenConsumibleRequest(almacen.id, (int)consumibleSeleccionado.idHistorico_Consumibles, posicion)));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var response = await GlobalObject.BypassPostAsync(restMethod, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var restMethod2 = GlobalObject.UserData.mainPath + "Consumibles/Annadir_Consumible";
                        var content2 = new StringContent(JsonConvert.SerializeObject(new AnnadirConsumibleRequest(posicion, idAlmacen, idHistorico_Consumibles)));
                        content2.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        var response2 = await GlobalObject.BypassPostAsync(restMethod2, content2);
                        if (response2.IsSuccessStatusCode)
                        {
                            // This uses the same asignado1/asignado2 test as the add-only flow,
                            // but these pages are pushed with PushAsync instead of modally.
                            if (item.asignado2 > 0 && item.asignado1 != item.asignado2)
                            {
                                if (await DisplayAlert("", LangFile.DeseaAsignarSubconsumibles, LangFile.Si, LangFile.No))
                                {
                                    PopUpCarga.IsOpen = false;
                                    // Points the consumable at the newly added history id, so that
                                    // the management page works on the item just fitted.
                                    this.consumibleSeleccionado.idHistorico_Consumibles = idHistorico_Consumibles;
                                    Roturadeherramienta_Gestion gestion = new Roturadeherramienta_Gestion(this.maquinaActual, this.almacenSeleccionado, this.consumibleSeleccionado, listaAlmacenesTodos, listaConsumiblesVuelta);
                                    NavigationPage.SetHasNavigationBar(gestion, false);
                                    await Navigation.PushAsync(gestion);
                                }
                                else
                                {
                                    PopUpCarga.IsOpen = false;
                                    Roturadeherramienta vuelta = new Roturadeherramienta(this.maquinaActual);
                                    NavigationPage.SetHasNavigationBar(vuelta, false);
                                    await Navigation.PushAsync(vuelta);
                                }
                            }
                            else
                            {
                                PopUpCarga.IsOpen = false;
                                Roturadeherramienta vuelta1 = new Roturadeherramienta(this.maquinaActual);
                                NavigationPage.SetHasNavigationBar(vuelta1, false);
                                await Navigation.PushAsync(vuelta1);
                            }
                        }
                        else
                        {
                            PopUpCarga.IsOpen = false;
                            // A failed add is reported by its HTTP status code. By this point the
                            // move has already been sent.
                            await DisplayAlert("", response2.StatusCode.ToString(), LangFile.Aceptar);
                        }
                    }
                    else
                    {
                        // A failed move only closes the popup, with no message.
                        PopUpCarga.IsOpen = false;
                    }
                }
                else
                {
                    PopUpCarga.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Goes back by pushing a new tool-breakage page modally for the same machine, rather than
        /// popping this one.
        /// </summary>
        public async void Back(object sender, EventArgs args)
        {
            Roturadeherramienta gestion = new Roturadeherramienta(this.maquinaActual);
            NavigationPage.SetHasNavigationBar(gestion, false);
            await Navigation.PushModalAsync(gestion);
        }

        private async void Btn_Cancelar_Clicked(object sender, EventArgs e)
        {
            // A null sender is ignored, so the handler only acts on real control events.
            if (sender == null)
            {
                return;
            }
            Roturadeherramienta gestion = new Roturadeherramienta(this.maquinaActual);
            NavigationPage.SetHasNavigationBar(gestion, false);
            await Navigation.PushModalAsync(gestion);
        }

        private async void Btn_Aceptar_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // At least one flagged item is required before either flow runs.
            if (comprobarHaySeleccionados().Count == 0)
            {
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                return;
            }
            else
            {
                // Takes the first flagged item in the sorted grid order. The checkbox handler
                // keeps a single flag, but row selection can flag several items.
                itemHerramienta item = ((ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource).First(x => x.seleccionado == true);
                if (botonAzul)
                {
                    // Both flows are async void, so this handler returns before the requests
                    // finish.
                    GuardarHerramientaSeleccionada(item);
                }
                else
                {
                    CambiarHerramientaSeleccionada(this.almacenDestino, item);
                }
            }
            return;
        }

        private async void OnClickSeleccionarRow(object sender, DataGridSelectionChangedEventArgs e)
        {
            ObservableCollection<itemHerramienta> listaModificada = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;
            // Mirrors grid row selection into seleccionado. Only items still in the grid's current
            // source are touched.
            foreach (itemHerramienta item in e.AddedItems)
            {
                if (listaModificada.Contains(item))
                {
                    item.seleccionado = true;
                }
            }
            foreach (itemHerramienta item in e.RemovedItems)
            {
                if (listaModificada.Contains(item))
                {
                    item.seleccionado = false;
                }
            }
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // Only checking a box acts here; unchecking leaves the flags as they are.
            if (e.Value)
            {
                var checkbox = sender as CheckBox;
                // The checkbox's BindingContext is the row's itemHerramienta.
                itemHerramienta item = (itemHerramienta)checkbox.BindingContext;
                ObservableCollection<itemHerramienta> listaModificada = (ObservableCollection<itemHerramienta>)gridConsumibles.ItemsSource;

                // Matching on idHistorico makes the checkbox a single choice. Every other row is
                // cleared, and any row sharing the checked id is set.
                foreach (itemHerramienta itemMod in listaModificada)
                {
                    if (itemMod.idHistorico != item.idHistorico)
                    {
                        itemMod.seleccionado = false;
                    }
                    else
                    {
                        itemMod.seleccionado = true;
                    }
                }
            }
        }
    }
}
