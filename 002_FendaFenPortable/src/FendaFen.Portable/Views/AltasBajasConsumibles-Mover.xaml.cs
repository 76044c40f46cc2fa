/*
 * Drives a page for moving or removing a stock consumable from a store, opened with the chosen
 * consumable, its store, the current history list and a list position. The constructor stores
 * these and reads the removal mode from the application properties, then starts an asynchronous
 * load without awaiting it. The load fills the store, type and consumable pickers and then either
 * pre-fills them from the chosen consumable or hides the controls that need one. Pre-filling shows
 * either a grid of individual history rows or a quantity stepper, depending on whether the
 * consumable has serial numbers and on the mode. The web-service helpers post a JSON filter under
 * the user's mainPath, pass the body through Webservices.getTempJson and deserialize it. On an
 * exception they show an alert and return the empty collection they started with.
 */
using FendaFen.Portable.Auxiliares;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AltasBajasConsumibles_Mover : ContentPage
	{
        ObservableCollection<Models.Consumibles.itemAlmacen> listaAlmacenes;
        ObservableCollection<Models.Consumibles.itemTipoHerramienta> listaTiposHerramientas;
        ObservableCollection<Models.Consumibles.itemHerramienta> listaHerramientas;
        /// <summary>
        /// Null when the page opens with no consumable; cargarDatosIniciales then takes its
        /// empty-form branch.
        /// </summary>
        Models.Consumibles.itemHerramienta consumibleSeleccionado;
        Models.Consumibles.itemAlmacen almacenSeleccionado;
        ObservableCollection<Models.Consumibles.itemHerramienta> listaHistorico;
        bool moverConHijos;
        /// <summary>
        /// Removal mode from the application properties: 1 is FIFO and 2 lets the user pick rows.
        /// No other value matches a branch in cargarDatosSeleccionado.
        /// </summary>
        int tipo_baja_consumibles;
        /// <summary>
        /// Stock count taken from the incoming consumable; in FIFO mode with position -1 it becomes
        /// the stepper's upper limit.
        /// </summary>
        int cantidadAuxi;
        /// <summary>
        /// Compared only with -1: any other value caps the FIFO quantity at 1.
        /// </summary>
        int posicionSeleccionada;
        public AltasBajasConsumibles_Mover (Models.Consumibles.itemHerramienta consumible, Models.Consumibles.itemAlmacen almacen, ObservableCollection<Models.Consumibles.itemHerramienta> listaHistoricoActual, int posicion)
		{
			InitializeComponent ();
            posicionSeleccionada = posicion;
            consumibleSeleccionado = consumible;
            NombreOperario.Text = Models.GlobalObject.UserData.Nombre + " " + Models.GlobalObject.UserData.Apellido1;
            if(consumible != null)
            {
                cantidadAuxi = consumible.cantidad;
            }
            almacenSeleccionado = almacen;
            listaHistorico = listaHistoricoActual;
            moverConHijos = false;
            if (Application.Current.Properties.ContainsKey("tipo_baja_consumibles"))
            {
                // int.Parse throws if the stored property is not an integer string; when the key
                // is absent the mode defaults to FIFO.
                tipo_baja_consumibles = int.Parse(Application.Current.Properties["tipo_baja_consumibles"].ToString());
            }
            else
            {
                tipo_baja_consumibles = 1;
            }
            // Called without await, so the constructor returns and the page can appear before the
            // pickers are filled.
            cargarDatosIniciales();
		}

        /// <summary>
        /// Runs as async void, so its awaits continue after the constructor has returned. The empty
        /// collections created first are replaced by the awaited results.
        /// </summary>
        private async void cargarDatosIniciales()
        {
            listaAlmacenes = new ObservableCollection<Models.Consumibles.itemAlmacen>();
            listaTiposHerramientas = new ObservableCollection<Models.Consumibles.itemTipoHerramienta>();
            listaHerramientas = new ObservableCollection<Models.Consumibles.itemHerramienta>();

            // The three lists load one after another. The pickers get their sources only after all
            // three arrive, so they stay empty until then.
            listaAlmacenes = await get_Almacenes();
            listaTiposHerramientas = await get_Tipos();
            listaHerramientas = await get_Consumibles();

            comboAlmacenes.ItemsSource = listaAlmacenes;
            comboTipoConsumibles.ItemsSource = listaTiposHerramientas;
            comboConsumibles.ItemsSource = listaHerramientas;

            // With a consumable, the pickers are pre-selected and the overlay is handled there.
            // Without one, the overlay is hidden, the consumable picker is disabled, and the grid
            // and stepper stay hidden.
            if (consumibleSeleccionado != null)
            {
                cargarDatosSeleccionado();
            }
            else
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
                comboConsumibles.IsEnabled = false;
                gridConsumibles.IsVisible = false;
                Cantidad.IsVisible = false;
            }
        }

        /// <summary>
        /// Must run after cargarDatosIniciales has set the three lists, since it searches them. It
        /// shows the loading overlay for its whole run and hides it at the end in every mode
        /// branch.
        /// </summary>
        private async void cargarDatosSeleccionado()
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;
            // The store is matched by name against the consumable's location text; Find gives null
            // when no store has that name, which hides the capacity label below.
            comboAlmacenes.SelectedItem = listaAlmacenes.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.ubicacion));
            if(comboAlmacenes.SelectedItem != null)
            {
                Label_Data_Almacen.Text = Idiomas.LangFile.Capacidad + ": " + ((Models.Consumibles.itemAlmacen)comboAlmacenes.SelectedItem).total;
                Label_Data_Almacen.IsVisible = true;
            }
            else
            {
                Label_Data_Almacen.IsVisible = false;
            }
            // Type and consumable are matched the same way, by name equality with the consumable's
            // tipo and nombre.
            comboTipoConsumibles.SelectedItem = listaTiposHerramientas.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.tipo));
            comboConsumibles.SelectedItem = listaHerramientas.ToList().Find(x => x.nombre.Equals(consumibleSeleccionado.nombre));

            ObservableCollection<Models.Consumibles.itemHerramienta> listaAux;
            // Serial-numbered items are moved row by row, so the grid lists every history row with
            // this id whose location equals the selected store's name, oldest tUsado first. With
            // no store selected the null-conditional yields null, and only rows whose ubicacion is
            // null match.
            if(consumibleSeleccionado.tieneNserie)
            {
                listaAux = Conversiones.ToObservableCollection(listaHistorico.ToList().FindAll(x => x.id == consumibleSeleccionado.id && x.ubicacion == ((Models.Consumibles.itemAlmacen)comboAlmacenes.SelectedItem)?.nombre));
                gridConsumibles.ItemsSource = Conversiones.ToObservableCollection(listaAux.OrderBy(x => x.tUsado));
                gridConsumibles.IsVisible = true;
                BusquedaEntry.IsVisible = true;
            }
            else
            {
                switch (tipo_baja_consumibles)
                {
                    //FIFO
                    case 1:
                        // FIFO uses the same history filter only to check that stock exists; the
                        // user picks a quantity instead of rows.
                        listaAux = Conversiones.ToObservableCollection(listaHistorico.ToList().FindAll(x => x.id == consumibleSeleccionado.id && x.ubicacion == ((Models.Consumibles.itemAlmacen)comboAlmacenes.SelectedItem)?.nombre));
                        if (listaAux != null && listaAux.Count != 0)
                        {
                            // With a position the stepper is fixed at 1. With -1 it runs from 1 up
                            // to the stock count; for a consumable with cantidad 5 the maximum
                            // becomes 5.
                            if (posicionSeleccionada != -1)
                            {
                                // The stepper is shown only when a store matched, but its value
                                // and limit are set either way.
                                if(((Models.Consumibles.itemAlmacen)comboAlmacenes.SelectedItem) != null)
                                {
                                    Cantidad.IsVisible = true;
                                }
                                Cantidad.Value = 1;
                                Cantidad.Maximum = 1;
                                BusquedaEntry.IsVisible = false;
                            }
                            else
                            {
                                if (((Models.Consumibles.itemAlmacen)comboAlmacenes.SelectedItem) != null)
                                {
                                    Cantidad.IsVisible = true;
                                }
                                Cantidad.Value = 1;
                                Cantidad.Maximum = cantidadAuxi;
                                BusquedaEntry.IsVisible = false;
                            }
                        }
                        else
                        {
                            // No matching history rows: the accept button is disabled so nothing
                            // can be submitted, and the user is told no item is available.
                            Cantidad.IsVisible = false;
                            BusquedaEntry.IsVisible = false;
                            Btn_Aceptar.IsEnabled = false;
                            await DisplayAlert("", Idiomas.LangFile.NoHayNingunaHerramientaDisponible, "", Idiomas.LangFile.Aceptar);
                        }
                        break;
                    //SIN FIFO
                    case 2:
                        // Without FIFO the rows come from the server, filtered by the pickers just
                        // set, and the user ticks the ones to remove.
                        listaAux = await get_datos_baja_sin_fifo();
                        gridConsumibles.ItemsSource = Conversiones.ToObservableCollection(listaAux.OrderBy(x => x.tUsado));
                        gridConsumibles.IsVisible = true;
                        BusquedaEntry.IsVisible = true;
                        break;
                }
            }
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Returns the idHistorico of every grid row whose seleccionado flag is set, in grid order,
        /// and an empty collection when none is ticked. The grid's ItemsSource must already have
        /// been set by cargarDatosSeleccionado; a null source makes the foreach throw.
        /// </summary>
        private ObservableCollection<int> comprobarHaySeleccionados()
        {
            IEnumerable<Models.Consumibles.itemHerramienta> listaItem = (IEnumerable<Models.Consumibles.itemHerramienta>)gridConsumibles.ItemsSource;
            ObservableCollection<int> listaIds = new ObservableCollection<int>();
            foreach(Models.Consumibles.itemHerramienta item in listaItem)
            {
                if(item.seleccionado)
                {
                    listaIds.Add(item.idHistorico);
                }
            }
            return listaIds;
        }

        /// <summary>
        /// Flattens the id field of each server result into an int array, keeping the order; an
        /// empty input gives an empty array.
        /// </summary>
        private int[] convertirIds(ObservableCollection<Models.Consumibles.itemAuxiliar> ids)
        {
            ObservableCollection<int> a = new ObservableCollection<int>();
            foreach(Models.Consumibles.itemAuxiliar id in ids)
            {
                a.Add(id.id);
            }
            return a.ToArray();
        }

        //ACCESO A WEBSERVICE//

        //Cogemos la lista de historico para la baja sin FIFO FILTRADO por almacen/consumible/tipoConsumible
        private async Task<ObservableCollection<Models.Consumibles.itemHerramienta>> get_datos_baja_sin_fifo()
        {
            ObservableCollection<Models.Consumibles.itemHerramienta> listaConsumibles = new ObservableCollection<Models.Consumibles.itemHerramienta>();
            string myUrl = Models.GlobalObject.UserData.mainPath + "Consumibles/Get_historico_consumibles_para_baja_seleccion_xamarin";
            Models.Consumibles.filtroConsumiblesXamarin filtro = new Models.Consumibles.filtroConsumiblesXamarin();
            // Each picker with no selection is sent as -1 instead of an id.
            if (((Models.Consumibles.itemAlmacen)comboAlmacenes.SelectedItem) != null)
            {
                filtro.idAlmacen = ((Models.Consumibles.itemAlmacen)comboAlmacenes.SelectedItem).id;
            }
            else
            {
                filtro.idAlmacen = -1;
            }
            if (((Models.Consumibles.itemHerramienta)comboConsumibles.SelectedItem) != null)
            {
                filtro.idConsumible = ((Models.Consumibles.itemHerramienta)comboConsumibles.SelectedItem).id;
            }
            else
            {
                filtro.idConsumible = -1;
            }
            if (((Models.Consumibles.itemTipoHerramienta)comboTipoConsumibles.SelectedItem) != null)
            {
                filtro.idTipoConsumible = ((Models.Consumibles.itemTipoHerramienta)comboTipoConsumibles.SelectedItem).id;
            }
            else
            {
                filtro.idTipoConsumible = -1;
            }

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(filtro);
            var content = new System.Net.Http.StringContent(json);
            // StringContent defaults to text/plain, so the content type is replaced with
            // application/json before posting.
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            try
            {
                System.Net.Http.HttpResponseMessage response = await Models.GlobalObject.BypassPostAsync(myUrl, content);
                // A non-success status shows no alert here; the method falls through and returns
                // the empty collection.
                if (response.IsSuccessStatusCode)
                {
                    // The raw body goes through getTempJson before deserialization, so the
                    // returned list is whatever that call yields, null included.
                    var stringResult = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    listaConsumibles = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Models.Consumibles.itemHerramienta>>(stringResult);
                    return listaConsumibles;
                }
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }
            return listaConsumibles;
        }

        //Cogemos la lista de ids del historico segun la cantidad seleccionada
        private async Task<ObservableCollection<Models.Consumibles.itemAuxiliar>> get_ids_consumibles()
        {
            ObservableCollection<Models.Consumibles.itemAuxiliar> ids = new ObservableCollection<Models.Consumibles.itemAuxiliar>();
            string myUrl = Models.GlobalObject.UserData.mainPath + "Consumibles/Get_consumibles_ids_xamarin";
            // Asks for as many history ids as the stepper value, truncated to int, for the
            // selected store and consumable. Both pickers need a selection: this line runs before
            // the try, so a null selection throws to the caller instead of showing an alert.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new Models.Consumibles.consumiblesIDRequest() { n = (int)Cantidad.Value, idAlmacen = ((Models.Consumibles.itemAlmacen)comboAlmacenes.SelectedItem).id, idConsumible = ((Models.Consumibles.itemHerramienta)comboConsumibles.SelectedItem).id });
            var content = new System.Net.Http.StringContent(json);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            try
            {
                System.Net.Http.HttpResponseMessage response = await Models.GlobalObject.BypassPostAsync(myUrl, content);
                if (response.IsSuccessStatusCode)
                {
                    var stringResult = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    ids = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Models.Consumibles.itemAuxiliar>>(stringResult);
                    return ids;
                }
                else
                {
                    await DisplayAlert("", Idiomas.LangFile.ErrorGuardar, "", Idiomas.LangFile.Aceptar);
                }
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }
            return ids;
        }

        //Cogemos la lista de hijos activos ASOCIADOS a un consumible del historico
        private async Task<ObservableCollection<Models.Consumibles.itemAuxiliar>> get_ids_hijos_activos(int id)
        {
            ObservableCollection<Models.Consumibles.itemAuxiliar> ids = new ObservableCollection<Models.Consumibles.itemAuxiliar>();
            string myUrl = Models.GlobalObject.UserData.mainPath + "Consumibles/get_ids_hijos_activos";
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new ConsumiblesRequestGest(id));
            var content = new System.Net.Http.StringContent(json);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            try
            {
                System.Net.Http.HttpResponseMessage response = await Models.GlobalObject.BypassPostAsync(myUrl, content);
                // As in get_datos_baja_sin_fifo, a non-success status returns the empty collection
                // without an alert.
                if (response.IsSuccessStatusCode)
                {
                    var stringResult = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    ids = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Models.Consumibles.itemAuxiliar>>(stringResult);
                    return ids;
                }
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }
            return ids;
        }
    }
}
