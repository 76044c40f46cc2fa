using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidacionPiezas : ContentPage
    {
        public listaValidacionPiezas VPiezasList;
        Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual;
        public bool tieneLinea;

        /// <summary>
        /// This constructor loads no data and leaves VPiezasList and maquinaActual unset.
        /// </summary>
        public ValidacionPiezas()
        {
            InitializeComponent();
        }

        public ValidacionPiezas(Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual)
        {
            InitializeComponent();
            // Registers this instance as the globally reachable page. A later construction
            // replaces the reference.
            Models.GlobalObject.ValidacionPiezas = this;
            this.maquinaActual = maquinaActual;
            // Runs the async load inside its own context so the constructor waits for it before
            // returning.
            Nito.AsyncEx.AsyncContext.Run(() => obtenerValidacionPiezas(maquinaActual.id));
        }

        /// <summary>
        /// Obtiene del servidor la lista de piezas pendientes de validar su calidad, las mete en su lista
        /// y se las pasa a su dataGrid.
        /// </summary>
        /// <param name="id">Maquina actual</param>
        public async void obtenerValidacionPiezas(int id)
        {
            //Obtenemos las piezas pendientes de validar de WS
            string url = Models.GlobalObject.UserData.mainPath + "Hmi/cargarPiezasSinValidarXamarin";
            //El metodo del webservices usa un id de maquina en forma de string
            string idMaquina = id.ToString();
            var credentials = new Auxiliares.idMaquinaClass(idMaquina);
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(credentials));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            System.Net.Http.HttpResponseMessage resp = await Models.GlobalObject.BypassPostAsync(url, content);
            //Si nos da un OK de respuesta
            if (resp.IsSuccessStatusCode)
            {
                //Contiene la lista
                string respuesta = Auxiliares.Webservices.getTempJson(await resp.Content.ReadAsStringAsync());
                // The replace runs over the whole JSON text, not only null values, so every
                // occurrence of "null" (including inside strings) becomes -1 before deserializing.
                respuesta = respuesta.Replace("null", "-1");
                VPiezasList = Newtonsoft.Json.JsonConvert.DeserializeObject<listaValidacionPiezas>(respuesta);
                //Les metemos el estado de calidad del grid a Correcto  y el numero de serie a vacío
                foreach (itemValidacionPiezas data in VPiezasList.data)
                {
                    // Every row starts as correct with an empty serial number, whatever the server
                    // sent.
                    data.egoera = true;
                    data.nSerie = "";
                }
                //Cargamos el grid con la lista
                gridPiezas.ItemsSource = VPiezasList.data;

                //Añadimos el control de agrupar columnas
                try
                {
                    // Existing commands are removed from the end so the remaining indices stay
                    // valid. Clearing first keeps a reload from adding a second grid command.
                    for (int i = gridPiezas.Commands.Count - 1; i >= 0; i--)
                    {
                        gridPiezas.Commands.RemoveAt(i);
                    }
                    gridPiezas.Commands.Add(new gridPiezasCommand());
                }
                catch (Exception e) { Console.WriteLine(e.Message); }

                //Vemos si tiene piezas por linea
                if (respuesta.Contains("detallado"))
                {
                    tieneLinea = true;
                }
                else
                {
                    tieneLinea = false;
                }
            }
            //Si no
            else
            {
                //Miramos a ver si nos dice que no estamos autorizado
                if (resp.ReasonPhrase.Equals("Unauthorized"))
                {
                    //Refrescamos access token
                    if (Models.GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // Retries with the same machine after a successful token refresh. The
                        // retry is not awaited, and a failed refresh ends without a message.
                        obtenerValidacionPiezas(id);
                    }
                }
            }
        }

        /// <summary>
        /// Intercambia el estado de calidad que se ve en el grid de la pieza entre correcta e incorrecta.
        /// Se ha pulsado el ok o el cancel de la imagen del grid.
        /// </summary>
        /// <param name="Item">El objeto de portable con los datos </param>
        public void CambiarEstadoCalidad(itemValidacionPiezas Item)
        {
            bool encontrado = false;
            int i = 0;
            // Linear search keyed by both idHistorico_Procesos and numeroOF. Only the first match
            // is toggled, and an item with no match changes nothing.
            while (!encontrado && i < VPiezasList.data.Count)
            {
                if (VPiezasList.data[i].idHistorico_Procesos == Item.idHistorico_Procesos && VPiezasList.data[i].numeroOF.Equals(Item.numeroOF))
                {
                    encontrado = true;
                    VPiezasList.data[i].egoera = !VPiezasList.data[i].egoera;
                }
                else
                {
                    i++;
                }
            }
        }

        #region Botones presionados

        /// <summary>
        /// Valida la calidad en el servidor web y devuelvo hacia atrás
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void validarCalidad(object sender, EventArgs e)
        {
            //Buscamos si ha puesto en en la calidad una pieza correcta
            //Obtenemos piezas
            var ListaPiezas = (System.Collections.ObjectModel.ObservableCollection<itemValidacionPiezas>)gridPiezas.ItemsSource;
            //Si es correcta la sumamos
            List<string> ListaIdHistoricoOf = new List<string>();
            List<string> ListaIdPlanificado = new List<string>();
            List<string> ListaIdOperacion = new List<string>();
            List<string> ListaEstadoCalidad = new List<string>();
            List<string> ListaNumeroSerie = new List<string>();

            //Cojemos los campos de las piezas
            for (int i = 0; i < ListaPiezas.Count; i++)
            {
                // Only rows still marked correct are sent, so every entry added to the state list
                // is "True".
                if (ListaPiezas[i].egoera)
                {
                    ListaIdHistoricoOf.Add(ListaPiezas[i].idHistorico_Procesos.ToString());
                    ListaIdPlanificado.Add(ListaPiezas[i].idPlanificado.ToString());
                    ListaIdOperacion.Add(ListaPiezas[i].idOperacion.ToString());
                    ListaEstadoCalidad.Add(ListaPiezas[i].egoera.ToString());
                    try
                    {
                        ListaNumeroSerie.Add(ListaPiezas[i].nSerie);
                    }
                    catch
                    {
                        ListaNumeroSerie.Add("");
                    }
                }
            }
            //Convertimos a strings los campos
            string HistoricoOf = String.Join(",", ListaIdHistoricoOf);
            string Planificados = String.Join(",", ListaIdPlanificado);
            string Operaciones = String.Join(",", ListaIdOperacion);
            string Estados = String.Join(",", ListaEstadoCalidad);
            string NumerosSerie = String.Join(",", ListaNumeroSerie);

            string url = Models.GlobalObject.UserData.mainPath + "Hmi/validarCalidad";
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new ValidarCalidadClass(maquinaActual.id.ToString(), Operaciones, Operaciones, Planificados, "", "", "", HistoricoOf, Estados, NumerosSerie)));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            System.Net.Http.HttpResponseMessage resp = await Models.GlobalObject.BypassPostAsync(url, content);
            //Si nos da un OK de respuesta
            if (resp.IsSuccessStatusCode)
            {
                //Contiene la lista
                string respuesta = Auxiliares.Webservices.getTempJson(await resp.Content.ReadAsStringAsync());
                respuesta = respuesta.Replace("null", "-1");
                // Any "error" substring in the response counts as a failed validation.
                if (respuesta.Contains("error"))
                {
                    await DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.ErrorRespuesta, Idiomas.LangFile.Aceptar);
                } else
                {
                    // Pops only while a ValidacionPiezas page is still on the global navigation
                    // stack, so nothing is popped if it has already been left.
                    bool estaEnLaPila = Models.GlobalObject.Navigation.NavigationStack.Any(p => p is ValidacionPiezas);
                    if (estaEnLaPila)
                    {
                        // Navigation is changed on the main thread because this code may continue
                        // off it after the awaits.
                        Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync().ConfigureAwait(true));
                    }
                    
                }
            }
            //Si no
            else
            {
                //Miramos a ver si nos dice que no estamos autorizado
                if (resp.ReasonPhrase.Equals("Unauthorized"))
                {
                    //Refrescamos access token
                    if (Models.GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // Resends the whole validation with the same event arguments after the
                        // token is refreshed.
                        validarCalidad(sender, e);
                    }
                }
            }
        }

        public void VerResumen(object sender, EventArgs e)
        {
            ValidacionPiezasResumen vpr = new ValidacionPiezasResumen(maquinaActual);
            NavigationPage.SetHasNavigationBar(vpr, true);
            Navigation.PushAsync(vpr);
        }

        #endregion
    }
}
