/*
 * Loads one machine's records for a chosen day from a web service into a grid, lets the user check
 * rows and open an edit popup, and posts the records back either as validated or only updated. The
 * constructor shows or hides the part column according to the user setting. It then starts, on
 * background tasks, seven combo loaders and the grid load; each one posts to a path under
 * GlobalObject.UserData.mainPath and binds its result on the main thread. A calendar pick resets
 * fechaSeleccionada and reloads the grid. The edit handlers choose which popup field groups are
 * visible before calling Abrir_Popup, and both save handlers share guardar, with PopUpCarga shown
 * while loading or saving.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Validador : ContentPage
    {
        /// <summary>
        /// The machine whose id goes into both the load request and the update request.
        /// </summary>
        private MaquinaData maquinaActual;
        /// <summary>
        /// listaValidador and listaValidadorFiltrada are deserialized separately from the same
        /// response text, so they are distinct objects with equal content. The grid and the edit
        /// handlers work on the filtered copy, while guardar sends listaValidador.
        /// </summary>
        private ListaValidador listaValidador;
        private ListaValidador listaValidadorFiltrada;

        /// <summary>
        /// Always one tick before the chosen instant, so a calendar date at midnight becomes
        /// 23:59:59.9999999 of the previous day; it is sent to the server in every load request.
        /// </summary>
        private DateTime fechaSeleccionada;

        /// <summary>
        /// Each combo list is filled by its GetCombo* method and stays null if that request fails.
        /// </summary>
        private MyComboList comboPerdidasList;
        private MyComboProyectoList comboProyectosList;
        private MyComboPiezaList comboPiezasList;
        private MyComboParteList comboPartesList;
        private MyComboProgramaList comboProgramasList;
        private MyComboNseriesList comboNseriesList;
        private MyComboOperarioList comboOperarioList;

        string nuevoNserie = "";
        private List<ItemValidador> selectedItems;
        private ItemValidador firstSelectedItem;
        private bool nSerieTextInput;
        private bool usaLotes;

        private bool comboChanging;

        /// <summary>
        /// Set by the edit handlers just before Abrir_Popup to decide which field groups the popup
        /// shows: Editar turns on all four, and each other handler turns on exactly one.
        /// </summary>
        private bool visibleTipo = true;
        private bool visibleProyecto = true;
        private bool visibleOperario = true;
        private bool visibleObservaciones = true;

        private int filtradoPor = 1;

        public Validador(MaquinaData maquinaActual)
        {

            InitializeComponent();

            // Stores this page in a global so it can be reached from outside the page.
            GlobalObject.Validador = this;

            if (GlobalObject.UserData.OcultarParte)
            {
                columnaParte.IsVisible = false;
                comboPartes.IsVisible = false;
            }
            else
            {
                columnaParte.IsVisible = true;
                comboPartes.IsVisible = true;
            }

            // Starts from now minus one tick, matching the offset seleccionarDia applies to picked
            // dates.
            fechaSeleccionada = DateTime.Now.AddTicks(-1);

            this.maquinaActual = maquinaActual;

            // The loaders run on the thread pool, so the constructor returns before any data
            // arrives. Combos and grid load concurrently with no guaranteed order.
            Device.BeginInvokeOnMainThread(() =>
            {
                Task.Run(() => GetCombos());
                Task.Run(() => GetValidador());
            });

            // Tapping ImageHolder raises HamburgetBtnPressed.
            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += HamburgetBtnPressed;
            ImageHolder.GestureRecognizers.Add(gestureRecognizer);

        }
        /// <summary>
        /// Task.Run is not awaited, so this returns at once and each combo is bound whenever its
        /// own request finishes, in any order.
        /// </summary>
        public void GetCombos()
        {

            Task.Run(() => GetComboPerdidas());
            Task.Run(() => GetComboProyectos());
            Task.Run(() => GetComboPiezas());
            Task.Run(() => GetComboPartes());
            Task.Run(() => GetComboProgramas());
            Task.Run(() => GetComboNseries());
            Task.Run(() => GetComboOperarios());

        }

        #region GET COMBO
        /// <summary>
        /// Posts with no body and, on success, deserializes the text returned by
        /// Webservices.getTempJson, wraps it and binds it to the combo. On a failed status the
        /// combo keeps its previous binding context. The six loaders below follow this same pattern
        /// with a different endpoint and item type.
        /// </summary>
        public async void GetComboPerdidas()
        {
            string Uri_Perdidas = GlobalObject.UserData.mainPath + "Perdidas/GetCombo";

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, Uri_Perdidas));
            if (response.IsSuccessStatusCode)
            {
                var items = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<MyCombo>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                comboPerdidasList = new MyComboList(items);

                // This method runs on a background task, so the UI binding must be marshalled to
                // the main thread.
                Device.BeginInvokeOnMainThread(() => { comboPerdidas.BindingContext = comboPerdidasList; });
            }
        }

        public async void GetComboProyectos()
        {
            string Uri_Proyectos = GlobalObject.UserData.mainPath + "Of/GetComboConCliente";

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, Uri_Proyectos));
            if (response.IsSuccessStatusCode)
            {
                var items = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<MyComboProyecto>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                comboProyectosList = new MyComboProyectoList(items);

                Device.BeginInvokeOnMainThread(() => { comboProyectos.BindingContext = comboProyectosList; });
            }
        }

        public async void GetComboPiezas()
        {
            string Uri_Pieza = GlobalObject.UserData.mainPath + "Piezas/GetComboXamarin";

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, Uri_Pieza));
            if (response.IsSuccessStatusCode)
            {
                var items = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<MyComboPieza>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                comboPiezasList = new MyComboPiezaList(items);

                Device.BeginInvokeOnMainThread(() => { comboPiezas.BindingContext = comboPiezasList; });
            }
        }

        public async void GetComboPartes()
        {
            string Uri_Partes = GlobalObject.UserData.mainPath + "Partes/GetComboXamarin";

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, Uri_Partes));
            if (response.IsSuccessStatusCode)
            {
                var items = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<MyComboParte>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                comboPartesList = new MyComboParteList(items);

                Device.BeginInvokeOnMainThread(() => { comboPartes.BindingContext = comboPartesList; });
            }
        }

        public async void GetComboProgramas()
        {
            string Uri_Programas = GlobalObject.UserData.mainPath + "Operaciones/GetCombo";

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, Uri_Programas));
            if (response.IsSuccessStatusCode)
            {
                var items = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<MyComboPrograma>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                comboProgramasList = new MyComboProgramaList(items);

                Device.BeginInvokeOnMainThread(() => { comboProgramas.BindingContext = comboProgramasList; });
            }
        }

        public async void GetComboNseries()
        {
            string Uri_Nseries = GlobalObject.UserData.mainPath + "Validador/Get_piezas_Nserie_SinParte";

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, Uri_Nseries));
            if (response.IsSuccessStatusCode)
            {
                var items = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<MyComboNseries>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                comboNseriesList = new MyComboNseriesList(items);

                Device.BeginInvokeOnMainThread(() => { comboNseries.BindingContext = comboNseriesList; });
            }
        }

        public async void GetComboOperarios()
        {
            string Uri_Operarios = GlobalObject.UserData.mainPath + "Operarios/GetCombo";

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, Uri_Operarios));
            if (response.IsSuccessStatusCode)
            {
                var items = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<MyComboOperario>>(Webservices.getTempJson(await response.Content.ReadAsStringAsync()));
                comboOperarioList = new MyComboOperarioList(items);

                Device.BeginInvokeOnMainThread(() => { comboOperario.BindingContext = comboOperarioList; });
            }
        }
        #endregion GET COMBO

        /// <summary>
        /// Shows the loading popup, waits 300 ms, and posts the machine id, the date and localized
        /// labels. It then rebuilds both lists and binds the filtered copy to the grid. Every exit
        /// path closes the popup except the retry branch, where the new call takes over the popup.
        /// </summary>
        public async void GetValidador()
        {

            Device.BeginInvokeOnMainThread(() => { PopUpCarga.IsOpen = true; });

            await Task.Delay(300);
            string url = GlobalObject.UserData.mainPath + "Validador/GetValidadorXam";
            // The nineteen LangFile strings are passed positionally in the current language, so
            // their order must match the ValidadorGetRequest constructor.
            StringContent body = new StringContent(JsonConvert.SerializeObject(new ValidadorGetRequest(maquinaActual.id, fechaSeleccionada, LangFile.Ejecucion, LangFile.Parada, LangFile.Preparacion, LangFile.Mantenimiento, LangFile.Alarma, LangFile.Apagada, LangFile.Canal, LangFile.NombrePrograma, LangFile.Descripcion, LangFile.Operario, LangFile.OF, LangFile.Cliente, LangFile.RefPieza, LangFile.Pieza, LangFile.Operacion, LangFile.OperacionNoEncontrada, LangFile.Duracion, LangFile.Inicio, LangFile.Fin)));
            body.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, url) { Content = body });

            if (response.IsSuccessStatusCode)
            {
                string responseContent = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                // Deserializing twice rather than sharing one instance keeps changes to one list
                // from appearing in the other.
                listaValidador = JsonConvert.DeserializeObject<ListaValidador>(responseContent);
                listaValidadorFiltrada = JsonConvert.DeserializeObject<ListaValidador>(responseContent);
                // Both lists come from the same text, so they have the same length and index i
                // addresses the same record in each. Clearing seleccionado means no row starts
                // checked after a reload.
                for (int i = 0; i < listaValidador.data.Count; i++)
                {
                    listaValidador.data[i].seleccionado = false;
                    listaValidadorFiltrada.data[i].seleccionado = false;
                }

                Device.BeginInvokeOnMainThread(() => { gridValidador.ItemsSource = listaValidadorFiltrada.data; });

                Device.BeginInvokeOnMainThread(() =>
                {
                    PopUpCarga.IsOpen = false;
                });
            }
            else if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                // On Unauthorized, a true result from RefreshAccess starts the whole load again.
                // The recursive call is not awaited, and it reopens the popup and repeats the 300
                // ms wait.
                if (GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    GetValidador();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopUpCarga.IsOpen = false;
                    });
                }
            }
            else
            {
                // Any other failure only closes the popup, and the grid keeps whatever it showed
                // before.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopUpCarga.IsOpen = false;
                });
            }

        }

        #region INTERFACE
        /// <summary>
        /// Shows or hides the calendar frame; picking a day that differs from the current one also
        /// hides it.
        /// </summary>
        public void AbrirCalendario(object sender, EventArgs e)
        {
            CalendarFrame.IsVisible = !CalendarFrame.IsVisible;
        }

        /// <summary>
        /// The picked date gets the same one-tick offset as fechaSeleccionada before the
        /// comparison. Re-picking the current day therefore does nothing: the frame stays open and
        /// no reload happens.
        /// </summary>
        public void seleccionarDia(object sender, EventArgs e)
        {
            RadCalendar item = (RadCalendar)sender;
            var fechaaux = ((DateTime)item.SelectedDate).AddTicks(-1);

            if (fechaaux != fechaSeleccionada)
            {
                fechaSeleccionada = ((DateTime)item.SelectedDate).AddTicks(-1);
                CalendarFrame.IsVisible = false;
                GetValidador();
            }
        }

        /// <summary>
        /// Shows all four field groups. It collects the checked rows of the filtered list in grid
        /// order and opens the popup only when at least one is checked.
        /// </summary>
        public void Editar(object sender, EventArgs e)
        {
            visibleTipo = true;
            visibleProyecto = true;
            visibleOperario = true;
            visibleObservaciones = true;

            var checkeados = new List<ItemValidador>();

            for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
            {
                if (listaValidadorFiltrada.data[i].seleccionado)
                {
                    checkeados.Add(listaValidadorFiltrada.data[i]);
                }
            }

            if (checkeados.Count > 0)
            {
                Abrir_Popup(checkeados);
            }
        }
        /// <summary>
        /// Same selection rule as Editar, but only the project group is shown.
        /// </summary>
        public void Editar_OF(object sender, EventArgs e)
        {
            visibleTipo = false;
            visibleProyecto = true;
            visibleOperario = false;
            visibleObservaciones = false;

            var checkeados = new List<ItemValidador>();

            for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
            {
                if (listaValidadorFiltrada.data[i].seleccionado)
                {
                    checkeados.Add(listaValidadorFiltrada.data[i]);
                }
            }

            if (checkeados.Count > 0)
            {
                Abrir_Popup(checkeados);
            }
        }
        /// <summary>
        /// Same selection rule as Editar, but only the operator group is shown.
        /// </summary>
        public void Editar_Operario(object sender, EventArgs e)
        {
            visibleTipo = false;
            visibleProyecto = false;
            visibleOperario = true;
            visibleObservaciones = false;

            var checkeados = new List<ItemValidador>();

            for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
            {
                if (listaValidadorFiltrada.data[i].seleccionado)
                {
                    checkeados.Add(listaValidadorFiltrada.data[i]);
                }
            }

            if (checkeados.Count > 0)
            {
                Abrir_Popup(checkeados);
            }
        }
        /// <summary>
        /// Same selection rule as Editar, but only the type group is shown.
        /// </summary>
        public void Editar_Tipo(object sender, EventArgs e)
        {
            visibleTipo = true;
            visibleProyecto = false;
            visibleOperario = false;
            visibleObservaciones = false;

            var checkeados = new List<ItemValidador>();

            for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
            {
                if (listaValidadorFiltrada.data[i].seleccionado)
                {
                    checkeados.Add(listaValidadorFiltrada.data[i]);
                }
            }

            if (checkeados.Count > 0)
            {
                Abrir_Popup(checkeados);
            }
        }
        #endregion INTERFACE

        #region GUARDAR CAMBIOS
        /// <summary>
        /// Saves with the validado flag set to true.
        /// </summary>
        public async void guardarValidar(object sender, EventArgs e)
        {

            await guardar(true);
        }

        /// <summary>
        /// Saves with the validado flag set to false, sending the same data as guardarValidar.
        /// </summary>
        public async void guardarActualizar(object sender, EventArgs e)
        {
            await guardar(false);
        }

        /// <summary>
        /// Sends every record of listaValidador, not only the checked or filtered ones, with the
        /// machine id, the flag and the current time. The grid is not reloaded afterwards. The
        /// popup stays open while an error alert is awaited and closes after the alert is
        /// dismissed.
        /// </summary>
        private async Task guardar(bool validado)
        {
            Device.BeginInvokeOnMainThread(() => { PopUpCarga.IsOpen = true; });
            string url = GlobalObject.UserData.mainPath + "Validador/Update";
            StringContent httpContent = new StringContent(JsonConvert.SerializeObject(new UpdateValidadorRequest(listaValidador.data, maquinaActual.id, validado, DateTime.Now)));
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, httpContent);

            if (response.IsSuccessStatusCode)
            {
                string responseContent = await response.Content.ReadAsStringAsync();
                // The body is read as an integer status. For example, "-1" shows the error alert,
                // while "0" or "12" shows nothing.
                int aux = int.Parse(responseContent.ToString());
                if (aux < 0)
                {
                    await DisplayAlert("Error", LangFile.ErrorValidar, LangFile.Aceptar);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    PopUpCarga.IsOpen = false;
                });

            }
            else
            {
                // A non-success status shows the same error alert as a negative result.
                await DisplayAlert("Error", LangFile.ErrorValidar, LangFile.Aceptar);
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopUpCarga.IsOpen = false;
                });
            }
        }
        #endregion GUARDAR CAMBIOS
    }
}
