namespace FendaFen.Portable
{
    using FendaFen.Portable.Auxiliares;
    using FendaFen.Portable.Idiomas;
    using FendaFen.Portable.Models;
    using FendaFen.Portable.Models.MaquinaModel;
    using Newtonsoft.Json;
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Telerik.XamarinForms.DataGrid;
    using Telerik.XamarinForms.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Incidencias : ContentPage
    {
        /// <summary>
        /// Static, so every instance shares it. Each constructor call overwrites it, and all
        /// instances then use the machine passed most recently.
        /// </summary>
        public static MaquinaModel.MaquinaData maquinaActual;
        private DateTime fechaSeleccionada;
        private ListaIncidencias listaIncidencias;

        public Incidencias(MaquinaModel.MaquinaData maq)
        {
            maquinaActual = maq;
            // Stores this instance globally. Opening another Incidencias page replaces the
            // reference.
            GlobalObject.Incidencias = this;
            InitializeComponent();

            // Must come after InitializeComponent, which creates lbl_tituloVentana.
            lbl_tituloVentana.Text = LangFile.Incidencias + " - "+ maquinaActual.nombre;

            //Cargamos la fecha actual, que es la fecha que se tiene que marcar nada más abrir la ventana.
            fechaSeleccionada = DateTime.Now.AddTicks(-1);

            #region CARGAMOS DATOS
            // The grid command is registered before any data arrives, so it is in place when the
            // first rows are shown.
            gridIncidencias.Commands.Add(new IncidenciaDataGrid());

            #endregion
            // Runs the first load off the UI thread. This is why every UI change inside
            // CargarIncidencias goes through BeginInvokeOnMainThread.
            Task.Run(() => CargarIncidencias());

            #region OCULTAMOS LA COLUMNA DE LOS PARTES
            // The else branch sets the column visible explicitly, so the column always follows the
            // user setting.
            if (GlobalObject.UserData.OcultarParte)
            {
                columnaParte.IsVisible = false;
            }
            else { columnaParte.IsVisible = true; }
            #endregion
        }

        /// <summary>
        /// Shows the loading popup, posts the filters and fills the grid. Callers do not await it.
        /// Every exit path closes the popup, either directly or through the repeated call after a
        /// token refresh.
        /// </summary>
        public async void CargarIncidencias()
        {
            #region ENSEÑAMOS CARGA
            Device.BeginInvokeOnMainThread(() =>
            {
                PopUpCarga.IsOpen = true;
            });
            // Gives the popup time to open before the request starts.
            await Task.Delay(300);
            #endregion
            // Preparamos los filtrados para enviarlos a la API
            var Url = GlobalObject.UserData.mainPath + "Incidencias/GetIncidenciasXam";

            // The range runs from midnight of the day fechaSeleccionada falls on until one tick
            // before this time tomorrow. At 14:30 the end is 14:29:59.9999999 the next day.
            var incidenciasRequest = new IncidenciasGetRequest(
                -1,                                 // -1 porque no estamos pidiendo una en concreto
                maquinaActual.id.ToString(),        // Solo mostramos las de la máquina seleccionada, no se pueden cambiar filtros
                ToggleAbierto.IsToggled,            // Solo mostramos incidencias que están abiertas o cerradas
                fechaSeleccionada.Date,             // Cogemos las incidencias desde esta fecha
                DateTime.Now.AddDays(1).AddTicks(-1)       // Recogemos desde la fecha hasta mañana a esta hora
                );

            var content = new StringContent(JsonConvert.SerializeObject(incidenciasRequest));
            // Replaces StringContent's default text/plain type so the API reads the body as JSON.
            // The charset parameter is not carried over.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, Url)
            {
                Content = content
            };

            try
            {
                // A request message can be sent only once. The retry after a token refresh builds
                // a new one by calling the method again.
                HttpResponseMessage result = await GlobalObject.BypassSendAsync(request);
                if (result.IsSuccessStatusCode)
                {
                    var apiResult = Webservices.getTempJson(await result.Content.ReadAsStringAsync());
                    // If data comes back null, the loop below throws. The general catch then shows
                    // AlgunError.
                    listaIncidencias = JsonConvert.DeserializeObject<ListaIncidencias>(apiResult);

                    // Traducción a Strings de la gravedad y de afectaProduccion.
                    for (int i = 0; i < listaIncidencias.data.Count; i++)
                    {
                        #region Traducimos la constante "gravedad" a String
                        // A gravedad other than 1, 2 or 3 leaves gravedadStr as it was
                        // deserialized.
                        if (listaIncidencias.data[i].gravedad == 1)
                        {
                            listaIncidencias.data[i].gravedadStr = LangFile.Leve;
                        }
                        if (listaIncidencias.data[i].gravedad == 2)
                        {
                            listaIncidencias.data[i].gravedadStr = LangFile.Media;
                        }
                        if (listaIncidencias.data[i].gravedad == 3)
                        {
                            listaIncidencias.data[i].gravedadStr = LangFile.Grave;
                        }
                        #endregion

                        #region Traducimos la constante "afectaProduccion" a String
                        if (listaIncidencias.data[i].afectaProduccion)
                        {
                            listaIncidencias.data[i].afectaProduccionStr = LangFile.Si;
                        }
                        else
                        {
                            listaIncidencias.data[i].afectaProduccionStr = LangFile.No;
                        }
                        #endregion
                    }
                    // Captured in a local so the UI callback shows this result, even if a later
                    // load replaces listaIncidencias first.
                    var datos = listaIncidencias.data;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        gridIncidencias.ItemsSource = datos;
                        PopUpCarga.IsOpen = false;
                    });
                    return;
                }
                else if (result.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // Not awaited. The new call reopens the popup and sends a fresh request.
                        CargarIncidencias();
                        return;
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
                    // Any other failure status closes the popup without an alert.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopUpCarga.IsOpen = false;
                    });
                    return;
                }
            }
            catch (HttpRequestException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopUpCarga.IsOpen = false;
                });
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopUpCarga.IsOpen = false;
                });
                // TaskCanceledException is what HttpClient raises on a timeout, so this catch must
                // stay before the general Exception catch.
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopUpCarga.IsOpen = false;
                });
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }

        /// <summary>
        /// Evento para detectar el click del toggle, y lanzas las funciones necesarias.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickAbierto(object sender, EventArgs e)
        {
            // Runs on the UI thread, unlike the constructor's load. The UI updates are marshalled
            // either way.
            CargarIncidencias();
        }

        /// <summary>
        /// Al presionar la palabra "Abierto" cambiará el estado del toggle tambien (para mejor usabilidad
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickLabelAbierto(object sender, EventArgs e)
        {
            if (ToggleAbierto.IsToggled)
            {
                ToggleAbierto.IsToggled = false;
            }
            else
            {
                ToggleAbierto.IsToggled = true;
            }
        }


        /// <summary>
        /// Abrimos el calendario
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AbrirCalendario(object sender, EventArgs e)
        {
            CalendarFrame.IsVisible = !CalendarFrame.IsVisible;
        }

        /// <summary>
        /// Al presionar un dia del calendario, lanzará esta función para recargar los datos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void seleccionarDia(object sender, EventArgs e)
        {
            // SelectedDate.Value throws if the calendar has no selection. The tick subtracted
            // means a midnight selection becomes 23:59:59.9999999 of the previous day.
            var fNueva = ((RadCalendar)sender).SelectedDate.Value.AddTicks(-1);
            // Picking the same day again neither reloads nor closes the calendar.
            if (fNueva != fechaSeleccionada)
            {
                fechaSeleccionada = fNueva;

                // ===> Cerramos el calendario
                CalendarFrame.IsVisible = false;

                // ===> Cargamos las incidencias
                CargarIncidencias();
            }
        }

        /// <summary>
        /// Funcion para la navegación en la ventana de las incidencias. Es la que lanza la pantalla de nueva incidencia.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_NuevaIncidencia_Clicked(object sender, EventArgs e)
        {
            // No id is passed, so the page opens as a new incidencia. RedirigirIncidencia passes
            // one to edit an existing incidencia.
            var page = new FendaFen.Portable.Incidencia(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            await this.Navigation.PushModalAsync(page);
        }

        public void Back(object sender, EventArgs args)
        {
            // Pops whatever modal page is on top of MainPage's stack, without awaiting it.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Al presionar en la incidencia de la lista, redirigimos a la incidencia para que el usuario pueda editarla
        /// </summary>
        /// <param name="selectedIncidencia"></param>
        public async void RedirigirIncidencia(ItemIncidencias selectedIncidencia)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                // Activamos el cargador.
                PopUpCarga.IsOpen = true;
            });
            await Task.Delay(300);

            // selectedIncidencia must not be null. The popup stays open until the push has
            // completed.
            var page = new FendaFen.Portable.Incidencia(maquinaActual,selectedIncidencia.id);
            NavigationPage.SetHasNavigationBar(page, false);
            await this.Navigation.PushModalAsync(page);
            Device.BeginInvokeOnMainThread(() =>
            {
                // Desactivamos el cargador.
                PopUpCarga.IsOpen = false;
            });

        }
    }
}
