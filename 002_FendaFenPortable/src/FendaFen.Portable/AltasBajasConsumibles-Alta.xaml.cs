/*
 * Lets the current user register consumables into an almacén. The constructor stores the
 * consumable and the history collection passed by the caller, then starts cargarDatosIniciales,
 * which loads almacenes, consumable types and consumables from web service endpoints and binds
 * them to three pickers. When a consumable was passed in, cargarDatosSeleccionado preselects it,
 * sets the quantity limit and builds the serial-number grid. Btn_Aceptar_Clicked validates the
 * selections and the grid, then dar_alta builds the serial list, rejects serials already present
 * in the history collection and posts the registration. The PopUpCarga/PopUpCargaStack overlay is
 * shown and hidden around each of these steps.
 */
using System;
using System.Collections.Generic;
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
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AltasBajasConsumibles_Alta : ContentPage
    {
        /// <summary>
        /// Item sources for the three pickers; listaHerramientasHistorico is the caller's
        /// collection, used only by the duplicate check in dar_alta.
        /// </summary>
        ObservableCollection<itemAlmacen> listaAlmacenes;
        ObservableCollection<itemTipoHerramienta> listaTiposHerramientas;
        ObservableCollection<itemHerramienta> listaHerramientas;
        ObservableCollection<itemHerramienta> listaHerramientasHistorico;

        /// <summary>
        /// Running id for grid rows, starting at 1 and never reset after construction, so ids keep
        /// rising across rebuilds while each row's own orden restarts at 1. Example: two rebuilds
        /// of 2 rows give ids 1,2 then 3,4, with orden 1,2 both times.
        /// </summary>
        int orden;

        /// <summary>
        /// Consumable passed by the caller; it may be null, which leaves the pickers unselected at
        /// start.
        /// </summary>
        itemHerramienta consumibleSeleccionado;
        bool tipoSeleccionado;
        bool tieneNSerie;

        /// <summary>
        /// Filled by crearNSeries and read by dar_alta right after awaiting it.
        /// </summary>
        string[] numSeriesAuxi;
        /// <summary>
        /// cargarDatosIniciales is async void and not awaited, so the constructor returns before
        /// any data has arrived.
        /// </summary>
        public AltasBajasConsumibles_Alta(itemHerramienta consumible, ObservableCollection<itemHerramienta> listaHistorico)
        {
            InitializeComponent();

            orden = 1;

            consumibleSeleccionado = consumible;
            listaHerramientasHistorico = listaHistorico;

            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;

            cargarDatosIniciales();
        }
        private async void cargarDatosIniciales()
        {
            listaAlmacenes = new ObservableCollection<itemAlmacen>();
            listaTiposHerramientas = new ObservableCollection<itemTipoHerramienta>();
            listaHerramientas = new ObservableCollection<itemHerramienta>();

            // The requests run one after another. If a request fails, its loader returns an empty
            // collection, so the matching picker stays empty.
            listaAlmacenes = await get_Almacenes();
            // Only almacenes whose tienePosiciones is false are offered.
            listaAlmacenes = listaAlmacenes.ToList().FindAll(x => x.tienePosiciones == false).ToObservableCollection();
            listaTiposHerramientas = await get_Tipos();
            listaHerramientas = await get_Consumibles();

            comboAlmacenes.ItemsSource = listaAlmacenes;
            comboTipoConsumibles.ItemsSource = listaTiposHerramientas;
            comboConsumibles.ItemsSource = listaHerramientas;

            // With a preselected consumable, its own routine fills the form; otherwise the form
            // starts empty.
            if(consumibleSeleccionado != null)
                cargarDatosSeleccionado();
            else
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;

                tipoSeleccionado = false;

                // Without a preselected consumable, the consumables picker is disabled and the
                // quantity, serial grid and autocomplete button stay hidden.
                comboConsumibles.IsEnabled = false;
                tieneNSerie = false;
                gridNseries.IsVisible = false;
                Btn_Autocompletar.IsVisible = false;
                Cantidad.IsVisible = false;
            }
        }
        /// <summary>
        /// Selects the passed consumable's almacén, type and item by comparing names, because the
        /// pickers hold the freshly loaded instances rather than the caller's object.
        /// </summary>
        private void cargarDatosSeleccionado()
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;

            tipoSeleccionado = true;

            comboConsumibles.IsEnabled = true;

            tieneNSerie = consumibleSeleccionado.tieneNserie;
            gridNseries.IsVisible = consumibleSeleccionado.tieneNserie;

            // The almacén is matched against the consumable's ubicacion. If there is no match, the
            // picker stays empty and the capacity label is hidden.
            itemAlmacen itemAlmacen = listaAlmacenes.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.ubicacion));

            if (itemAlmacen == null)
            {
                comboAlmacenes.SelectedItem = null;
                Label_Data_Almacen.IsVisible = false;
            }
            else
            {
                comboAlmacenes.SelectedItem = listaAlmacenes.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.ubicacion));
                Label_Data_Almacen.Text = LangFile.Capacidad + ": " + ((itemAlmacen)(comboAlmacenes.SelectedItem)).total;
                Label_Data_Almacen.IsVisible = true;

                // total is read as two integers separated by '/', and the maximum quantity is the
                // second minus the first. Example: "30/100" gives Maximum 70. Int32.Parse throws
                // FormatException if either part is not an integer.
                Cantidad.Maximum = Int32.Parse(itemAlmacen.total.Split('/')[1]) - Int32.Parse(itemAlmacen.total.Split('/')[0]);
            }

            // Find returns null when no name matches, which leaves that picker with no selection.
            comboTipoConsumibles.SelectedItem = listaTiposHerramientas.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.tipo));
            comboConsumibles.SelectedItem = listaHerramientas.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.nombre));

            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;

            Cantidad.IsVisible = true;
            // The quantity is set to 1 before the grid is built, so the grid opens with a single
            // row.
            Cantidad.Value = 1;

            if (consumibleSeleccionado.tieneNserie)
            {
                cargarDatosGrid();
            }
        }
        /// <summary>
        /// Replaces the grid's source with one blank row per unit of Cantidad.Value. Example: a
        /// value of 3 gives rows with orden 1, 2 and 3 and the next three orden field ids.
        /// </summary>
        private void cargarDatosGrid()
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;

            ObservableCollection<itemNSerie> GridElements = new ObservableCollection<itemNSerie>();
            for (int n = 0; n < Cantidad.Value; n++)
            {
                GridElements.Add(new itemNSerie
                {
                    id = orden,
                    orden = n + 1,
                    nSerie = ""
                });
                orden += 1;
            }
            gridNseries.ItemsSource = GridElements;

            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }
        /// <summary>
        /// Returns the non-blank serials typed in the grid, or an empty array when the passed
        /// consumable has no serials. The cast requires ItemsSource to be the collection set by
        /// cargarDatosGrid.
        /// </summary>
        private string[] obtenerNSeries()
        {
            List<string> numSeries = new List<string>();

            if (consumibleSeleccionado.tieneNserie)
            {
                foreach (itemNSerie item in (ObservableCollection<itemNSerie>)(gridNseries.ItemsSource))
                {
                    if (!string.IsNullOrEmpty(item.nSerie))
                    {
                        numSeries.Add(item.nSerie);
                    }
                }
            }
            return numSeries.ToArray();
        }
        /// <summary>
        /// Returns true when any row is still blank, meaning the grid is incomplete. An empty grid
        /// returns false.
        /// </summary>
        private bool comprobarNSeries()
        {
            foreach (itemNSerie item in (ObservableCollection<itemNSerie>)(gridNseries.ItemsSource))
            {
                if (string.IsNullOrEmpty(item.nSerie))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Generates one serial per unit, numbered on from the count returned by the server.
        /// Example: id 7, count 4 and quantity 2 give "7_NS_5" and "7_NS_6". When the count request
        /// fails it returns -1, so numbering starts at "7_NS_0".
        /// </summary>
        private async Task crearNSeries()
        {
            List<string> numSeries = new List<string>();

            int numEquipos = await Get_consumible_nSerie();

            for (int n = 0; n < Cantidad.Value; n++)
            {
                numSeries.Add(consumibleSeleccionado.id.ToString() + "_NS_" + (numEquipos + 1).ToString());
                numEquipos += 1;
            }
            numSeriesAuxi = numSeries.ToArray();
        }
        /// <summary>
        /// Posts an empty JSON body and passes the response text through Webservices.getTempJson
        /// before deserializing it. A non-success status returns an empty collection. HTTP errors,
        /// timeouts and other exceptions each show their own alert and also return an empty
        /// collection.
        /// </summary>
        async Task<ObservableCollection<itemAlmacen>> get_Almacenes()
        {
            ObservableCollection<itemAlmacen> listaAlmacenes = new ObservableCollection<itemAlmacen>();

            string url = GlobalObject.UserData.mainPath + "Consumibles/Get_almacenes";

            StringContent DescJson = new StringContent("");
            DescJson.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, DescJson);

                if (response.IsSuccessStatusCode)
                {
                    ListaAlmacenes listResponse = JsonConvert.DeserializeObject<ListaAlmacenes>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));

                    listaAlmacenes = listResponse.almacenesTodos;

                    return listaAlmacenes;
                }
            }
            catch (HttpRequestException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return listaAlmacenes;
        }
        /// <summary>
        /// Same request and error pattern as get_Almacenes, returning the data list of consumable
        /// types.
        /// </summary>
        async Task<ObservableCollection<itemTipoHerramienta>> get_Tipos()
        {
            ObservableCollection<itemTipoHerramienta> listaTipos = new ObservableCollection<itemTipoHerramienta>();

            string url = GlobalObject.UserData.mainPath + "Consumibles/Get_consumiblesTipos_Xamarin";

            StringContent DescJson = new StringContent("");
            DescJson.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, DescJson);

                if (response.IsSuccessStatusCode)
                {
                    ListaTiposHerramientas listResponse = JsonConvert.DeserializeObject<ListaTiposHerramientas>(Webservices.getTempJson(await
                   response.Content.ReadAsStringAsync()));

                    listaTipos = listResponse.data;

                    return listaTipos;
                }
            }
            catch (HttpRequestException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return listaTipos;
        }
        /// <summary>
        /// Same pattern again, returning the data list of consumables.
        /// </summary>
        async Task<ObservableCollection<itemHerramienta>> get_Consumibles()
        {
            ObservableCollection<itemHerramienta> listaTipos = new ObservableCollection<itemHerramienta>();

            string url = GlobalObject.UserData.mainPath + "Consumibles/Get_consumibles_Xamarin";

            StringContent DescJson = new StringContent("");
            DescJson.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, DescJson);

                if (response.IsSuccessStatusCode)
                {
                    ListaHerramientas listResponse = JsonConvert.DeserializeObject<ListaHerramientas>(Webservices.getTempJson(await
                   response.Content.ReadAsStringAsync()));

                    listaTipos = listResponse.data;

                    return listaTipos;
                }
            }
            catch (HttpRequestException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return listaTipos;
        }
        /// <summary>
        /// Sends the passed consumable's id and returns the integer the server sends back. A
        /// non-success status returns -1, and so does any exception, after its alert.
        /// </summary>
        async Task<int> Get_consumible_nSerie()
        {
            string url = GlobalObject.UserData.mainPath + "Consumibles/Get_consumible_nSerie";

            StringContent JsonContact = new StringContent(JsonConvert.SerializeObject(new ConsumiblesRequestGest(consumibleSeleccionado.id)));
            JsonContact.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, JsonContact);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<int>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    return -1;
                }
            }
            catch (HttpRequestException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            return -1;
        }
        /// <summary>
        /// The picker's selected consumable decides which serial branch runs, but generated serials
        /// use consumibleSeleccionado's id.
        /// </summary>
        private async void dar_alta()
        {
            string url = GlobalObject.UserData.mainPath + "Consumibles/Insert_historico_consumibles_xamarin";
            int idConsumible = ((itemHerramienta)(comboConsumibles.SelectedItem)).id;
            int idAlmacen = ((itemAlmacen)(comboAlmacenes.SelectedItem)).id;
            string[] numSeries = { };

            // Comprobamos si el consumible tiene nserie. 
            if (((itemHerramienta)(comboConsumibles.SelectedItem)).tieneNserie)
            {
                numSeries = obtenerNSeries();
            }
            // Si no tiene le creamos un nº de serie que se insertará en nserie de la tabla consumiblesHistorico
            // Esto sirve para deshacer un alta de un consumible que no tiene nserie
            else
            {
                await crearNSeries();
                numSeries = numSeriesAuxi;
            }

            // INICIO COMPROBACION DE QUE EL CONSUMIBLE O SU NUMERO DE SERIE YA ESTAN EN EL HISTORICO
            if ((((itemHerramienta)(comboConsumibles.SelectedItem)).tieneNserie) && (listaHerramientasHistorico.ToList().FindAll(x => x.id == ((itemHerramienta)(comboConsumibles.SelectedItem)).id).Any(x => numSeries.Contains(x.nSerie))))
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;

                await DisplayAlert("",LangFile.existeElementoAlta,"",LangFile.Aceptar);
                return;
            }
            // FIN COMPROBACION DE QUE EL CONSUMIBLE O SU NUMERO DE SERIE YA ESTAN EN EL HISTORICO

            StringContent altaJson = new StringContent(JsonConvert.SerializeObject(new altaConsumibles
            {
                idAlmacen = idAlmacen,
                idConsumible = idConsumible,
                nSeries = numSeries
            }));


            // The body carries the selected almacén id, the consumable id and the serials, whether
            // typed or generated.
            altaJson.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                // Every branch below hides the overlay that Btn_Aceptar_Clicked showed before
                // calling this method.
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, altaJson);

                if (response.IsSuccessStatusCode)
                {
                    PopUpCarga.IsVisible = false;
                    PopUpCargaStack.IsVisible = false;

                    // On success the page runs volverAtras and then closes the modal;
                    // PopModalAsync is not awaited.
                    volverAtras();
                    Application.Current.MainPage.Navigation.PopModalAsync();                    
                }
                else
                {
                    PopUpCarga.IsVisible = false;
                    PopUpCargaStack.IsVisible = false;

                    await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
                }
            }
            catch (HttpRequestException)
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;

                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;

                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception)
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;

                await DisplayAlert("", LangFile.ErrorGuardar, "", LangFile.Aceptar);
            }
        }
        /// <summary>
        /// Uses the same close sequence as the cancel button.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            volverAtras();
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        void Btn_Cancelar_Clicked(object sender, System.EventArgs e)
        {
            // A null sender ends the handler without closing the page.
            if (sender is null) { return; }

            volverAtras();
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        /// <summary>
        /// All three pickers must have a selection. For a passed consumable with serials, every
        /// grid row must also be filled before dar_alta runs.
        /// </summary>
        async void Btn_Aceptar_Clicked(object sender, System.EventArgs e)
        {
            if (sender is null) { return; }

            if (comboAlmacenes.SelectedItem == null || comboConsumibles.SelectedItem == null || comboTipoConsumibles.SelectedItem == null)
            {
                await DisplayAlert("", LangFile.DebeSeleccionar, "", LangFile.Aceptar);
                return;
            }

            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;

            // The completeness check reads consumibleSeleccionado rather than the picker, so it
            // assumes a consumable was passed to the constructor.
            if (consumibleSeleccionado.tieneNserie)
            {
                if (comprobarNSeries())
                {
                    PopUpCarga.IsVisible = false;
                    PopUpCargaStack.IsVisible = false;

                    await DisplayAlert("", LangFile.RellenarTodosNSeries, "", LangFile.Aceptar);
                    return;
                }
                else
                {
                    // dar_alta is async void and not awaited, so this handler returns while the
                    // request is still running, with the overlay left up until dar_alta hides it.
                    dar_alta();
                }
            }
            else
            {
                dar_alta();
            }
        }
    }
}
