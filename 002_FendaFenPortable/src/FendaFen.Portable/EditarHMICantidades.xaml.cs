/*
 * Edits the finished, scrapped and set-aside piece quantities recorded for the current machine and
 * the given idsHP, shown as a modal page. The constructor sets the grid column templates and an
 * empty list. Each time the page appears, GetCantidadesByIdHo fetches the rows from the server and
 * replaces that list. Adding rows, removing rows and checkbox changes act only on the in-memory
 * list, where removal just sets a flag. The grid is re-bound after each change because it shows a
 * filtered query rather than the collection itself. GuardarHMICantidades posts the whole list,
 * flags included, and closes the page on success.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Cantidades;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class EditarHMICantidades : ContentPage
    {
        #region Constructor
        /// <summary>
        /// Holds every row, including those flagged eliminar; the grid only shows rows with
        /// eliminar false, while saving sends all of them.
        /// </summary>
        public ObservableCollection<HMICantidades> listaHMICantidadesItemsSource;
        DatosMaquina maquinaActual;
        string idsHP;
        DateTime fechaini;
        DateTime fechafin;

        public EditarHMICantidades(DatosMaquina maquinaActual, string idsHP, DateTime fechaini, DateTime fechafin)
        {
            InitializeComponent();
            HMICantidades_fecha.CellContentTemplate = CrearPlantillaFecha();
            HMICantidades_maquina.CellContentTemplate = plantillaNombreMaquina;
            HMICantidades_operario.CellContentTemplate = plantillaNombreOperario;
            HMICantidades_terminadas.CellContentTemplate = plantillaCantidadTerminada;
            HMICantidades_achatarradas.CellContentTemplate = plantillaCantidadAchatarrada;
            HMICantidades_apartadas.CellContentTemplate = plantillaCantidadApartada;
            this.maquinaActual = maquinaActual;
            this.idsHP = idsHP;
            this.fechaini = fechaini;
            this.fechafin = fechafin;
            
            // cargarDatos contains no await, so it finishes before the constructor returns; the
            // server rows arrive later, from OnAppearing.
            cargarDatos();
            
        }
        #endregion

        #region Metodos
        public async Task cargarDatos()
        {
            listaHMICantidadesItemsSource = new ObservableCollection<HMICantidades>();
            // Where returns a plain query without collection-change notifications, so every later
            // edit reassigns ItemsSource instead of relying on the ObservableCollection to refresh
            // the grid.
            gridHMICantidades.ItemsSource = listaHMICantidadesItemsSource.Where(f => f.eliminar == false);

            gridHMICantidades.Commands.Add(new HMICantidadesGrid());

        }

        #region Botones
        public void Back(object sender, EventArgs args)
        {
            // On iOS, listeners of the volviendoAtras message are notified before the modal page
            // is popped; other platforms only pop.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send<EditarHMICantidades>(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Enables the delete button when at least one row of the full list is checked, including
        /// rows already hidden as eliminated. For example, checking one of three rows enables it,
        /// and unchecking that row again disables it.
        /// </summary>
        void Comprobar_Seleccionados(object sender = null, CheckedChangedEventArgs e = null)
        {
            HMICantidades itemTipoPerdida = (HMICantidades)((CheckBox)sender).BindingContext;

            bool cerrar = false;
            int contador = 0;
            for (int i = 0; i <= listaHMICantidadesItemsSource.Count - 1; i++)
            {
                if (listaHMICantidadesItemsSource[i].seleccionado)
                {
                    cerrar = true;
                    contador++;
                }
            }

            if (cerrar)
            {
                Eliminar_HMICantidades.IsEnabled = true;
            }
            else
            {
                Eliminar_HMICantidades.IsEnabled = false;
            }
        }

        public void AnnadirHMICantidades(object sender, EventArgs args)
        {
            var item = new HMICantidades();

            // An id and idHistoricoProcesos of -1, together with insertar true, mark a row the
            // server does not have yet; quantities start at zero and every date comes from the
            // start of the range.
            item.id = -1;
            item.cantidadAchatarrada = 0;
            item.cantidadApartada = 0;
            item.cantidadTerminada = 0;
            item.fecha = this.fechaini;
            item.fechaAnnadir = this.fechaini.ToString();
            item.fechafin = this.fechafin;
            item.fechaini = this.fechaini;
            item.idHistorico_operaciones = maquinaActual.idHistoricoOperaciones;
            item.idHistoricoProcesos = -1;
            item.idMaquina = maquinaActual.id;
            item.eliminar = false;
            item.insertar = true;
            item.nombreMaquina = maquinaActual.nombre;
            // The operator shown and stored for a new row is the logged-in user, not anyone chosen
            // on the page.
            item.nombreOperario = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            item.idOperario = GlobalObject.UserData.numOperario;
            item.seleccionado = false;
            item.idsHO = "";
            item.idsHP = idsHP;

            listaHMICantidadesItemsSource.Add(item);

            gridHMICantidades.ItemsSource = listaHMICantidadesItemsSource.Where(f => f.eliminar == false);
        }

        public void EliminarHMICantidades(object sender, EventArgs args)
        {

            // Deletion is only a flag: rows stay in the list so the save request can tell the
            // server which ones to remove. Each row's flag is set to match seleccionado, so a row
            // that was flagged earlier but is no longer checked becomes visible again.
            foreach (var item in listaHMICantidadesItemsSource)
            {
                if (item.seleccionado == false)
                {
                    item.eliminar = false;
                }
                else
                {
                    item.eliminar = true;
                }
            }

            gridHMICantidades.ItemsSource = listaHMICantidadesItemsSource.Where(f => f.eliminar == false);
        }

        public async void GuardarHMICantidades(object sender, EventArgs args)
        {
            string url = GlobalObject.UserData.mainPath + "XamarinPerdidas" + "/Update_HMI_CantidadesPiezasAsignadas";

            UpdateHMICantidades update = new UpdateHMICantidades();
            // The entire list is sent: rows flagged eliminar, rows flagged insertar and unchanged
            // rows alike.
            update.listaHMICantidades = listaHMICantidadesItemsSource;

            StringContent content = new StringContent(JsonConvert.SerializeObject(update));
            content.Headers.ContentType =
                new MediaTypeHeaderValue("application/json");

            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    string responseContent = await response.Content.ReadAsStringAsync();

                    await DisplayAlert(Idiomas.LangFile.OperacionCorrecta, "", Idiomas.LangFile.Aceptar);

                    // After a successful save, the page closes the same way as Back, including the
                    // iOS notification.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        MessagingCenter.Send<EditarHMICantidades>(this, "volviendoAtras");
                    }
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    // On a non-success status the page stays open with the edits intact, so the
                    // save can be retried.
                    await DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, Idiomas.LangFile.Aceptar);
                }

            }
            catch (HttpRequestException)
            {
                // Connection failures, cancelled requests such as timeouts, and any other
                // exception each show their own localized message; in every case the page stays
                // open.
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);

            }
        }
        #endregion

        #region Overrides
        protected override void OnAppearing()
        {
            // The fetch is not awaited and runs on every appearance, so returning to this page
            // reloads rows from the server and drops unsaved local edits whenever the server
            // returns any rows.
            _ = GetCantidadesByIdHo();
        }
        protected override void OnDisappearing() { }
        #endregion

        #endregion

        #region Internet


        public async Task GetCantidadesByIdHo()
        {
            string url = GlobalObject.UserData.mainPath + "Bonos/getCantidadesByIdHo";

            // The query sends the machine id, the current time and this page's idsHP; the date
            // range given to the constructor is not part of it.
            StringContent content = new StringContent(JsonConvert.SerializeObject(new HMICantidades()
            {
                idMaquina = maquinaActual.id,
                fecha = DateTime.Now,
                idsHO = "",
                idsHP = this.idsHP,
            }));
            content.Headers.ContentType =
                new MediaTypeHeaderValue("application/json");

            try
            {
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {

                    string responseContent = await response.Content.ReadAsStringAsync();
                    // The plain text replace turns every occurrence of null into -1 before
                    // deserializing, so "idHistoricoProcesos":null arrives as -1, the same marker
                    // used for new rows.
                    responseContent = Webservices.getTempJson(responseContent).Replace("null", "-1"); ;
                    ObservableCollection<HMICantidades> listaHMICantidades = JsonConvert.DeserializeObject<ObservableCollection<HMICantidades>>(responseContent);

                    // An empty result leaves the current list and grid untouched, so rows already
                    // added locally survive the reload.
                    if (listaHMICantidades.Count > 0)
                    {
                        listaHMICantidadesItemsSource = listaHMICantidades;

                        foreach (var item in listaHMICantidadesItemsSource)
                        {
                            // Server rows are stamped with this page's idsHP so that the save
                            // request carries it for every row.
                            item.idsHP = this.idsHP;
                        }

                        gridHMICantidades.ItemsSource = listaHMICantidadesItemsSource.Where(f => f.eliminar == false);

                    }
                }

            }
            catch (HttpRequestException)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.SinConexion, "", Idiomas.LangFile.Aceptar);
            }
            catch (TaskCanceledException)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.TiempoEsperaAgotado, "", Idiomas.LangFile.Aceptar);

            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Error, Idiomas.LangFile.AlgunError, "", Idiomas.LangFile.Aceptar);
            }



        }
    }
    #endregion
}
