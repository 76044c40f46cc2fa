/*
 * Shows a machine's maintenance tasks and lets the operator start one, pull up its document or
 * read its notes. The constructor blocks on obtenerMantenimientos, which posts the machine id to
 * the web service and binds the returned items, newest next-due first, to the list. Tapping an
 * item asks whether the work is new or a previous one, then posts a maintenance request and a
 * machine state change. It then sends the item through MessagingCenter and closes the modal page.
 * Every web call retries itself after a successful token refresh when the server answers
 * Unauthorized.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Nito.AsyncEx;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataControls;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MantenimientosAsignar : ContentPage
    {
        /// <summary>
        /// Starts at -1 and is set once in the constructor; every request body is built from this
        /// field.
        /// </summary>
        int idMaquina = -1;
        /// <summary>
        /// Holds the last list downloaded; its data collection is replaced after each load.
        /// </summary>
        ListaMantenimientos mantenimientosMaquina;
        bool offline;
        bool mantenimientoSeleccionado;
        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        public MantenimientosAsignar(string nombreMaquina, int idMaquina, bool offline)
        {
            InitializeComponent();
            // The title joins the localized section name with the machine name given by the
            // caller.
            lbl_tituloVentana.Text = LangFile.Mantenimientos + " - " + nombreMaquina;
            this.idMaquina = idMaquina;
            this.offline = offline;
            // AsyncContext.Run waits for the async void load, so the list is bound before the page
            // is shown.
            AsyncContext.Run(() => obtenerMantenimientos(idMaquina));
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
        }
        #endregion
        #region manejadores
        /// <summary>
        /// seleccionar un mantenimiento de la lista
        /// </summary>
        async void SeleccionarMantenimiento(object sender, EventArgs e)
        {
            // The tapped item arrives as the gesture's CommandParameter, so the casts fail if the
            // XAML binds anything else.
            var sendertem = (TappedEventArgs)e;
            itemMantenimiento item = (itemMantenimiento)sendertem.Parameter;
            bool esNuevo = true;
            // The new/previous question is asked only for items whose colorVisible flag is set;
            // any other item is always treated as new.
            if (item.colorVisible)
            {
                esNuevo = await DisplayAlert("",LangFile.QueMantenimientoVasARealizar, LangFile.Nuevo, LangFile.Anterior);
            }
            item.esNuevo = esNuevo;

            if (await DisplayAlert("", LangFile.SeguroIniciarMantenimiento, LangFile.Aceptar, LangFile.Cancelar))
            {
                // The end date is a fixed constant, while the start and maintenance times both
                // take the same now value.
                var fechaFin = new DateTime(1950, 1, 1, 0, 0, 0);
                var fechaIni = DateTime.Now;
                // The maintenance request is posted with asignarAMaquina true, and then the state
                // change is sent. Both wait to finish before the page notifies listeners and
                // closes.
                AsyncContext.Run(() => realizarMantenimiento(item, true));
                // State "4" and loss type 4 are passed with operation, plan and history ids of
                // "-1" and an empty program name.
                AsyncContext.Run(() => asignarEstado(idMaquina, "4", LangFile.Mantenimiento, fechaFin, fechaIni, "-1", "-1", "-1", "", offline, item.id.ToString(), fechaIni, 4));
                mantenimientoSeleccionado = true;
                // Subscribers get the chosen item with esNuevo already set by the question above.
                MessagingCenter.Send<MantenimientosAsignar, itemMantenimiento>(this, "mantenimientoAsignado", item);
                Back(new object(), new EventArgs());
            }
        }
        /// <summary>
        /// modificar un mantenimiento
        /// </summary>
        public void modificarMantenimiento(object sender, EventArgs e)
        {
            Switch mantenimiento = (Switch)sender;
            // The switch is disabled at once, so each row can be changed only one time per page
            // load.
            mantenimiento.IsEnabled = false;
            itemMantenimiento mantenimientoSeleccionado = (itemMantenimiento)mantenimiento.BindingContext;
            // Only turning the switch on sends a request; asignarAMaquina is false here, and the
            // call is not awaited.
            if (mantenimiento.IsToggled)
            {
                realizarMantenimiento(mantenimientoSeleccionado, false);
            }
        }
        /// <summary>
        /// modificar un mantenimiento
        /// </summary>
        public async void realizarMantenimiento(itemMantenimiento mantenimientoSeleccionado, bool asignarAMaquina)
        {
            string path = GlobalObject.UserData.mainPath + "XamarinApp/RealizarMantenimiento";
            // The request carries the machine id, the item id, its time type, its next date and
            // its new/previous flag.
            HacerMantenimientoClass mantenimiento = new HacerMantenimientoClass(idMaquina,mantenimientoSeleccionado.id, mantenimientoSeleccionado.idTipoFechaTiempo,mantenimientoSeleccionado.fechaProximo,mantenimientoSeleccionado.esNuevo, asignarAMaquina);
            var stringContent = new StringContent(JsonConvert.SerializeObject(mantenimiento));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = stringContent
            };
            var response = await GlobalObject.BypassSendAsync(httpRequest);
            if (!response.IsSuccessStatusCode)
            {
                // On Unauthorized the method calls itself again only if the refresh succeeds. A
                // failed refresh ends silently, and any other failure shows an error alert.
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        realizarMantenimiento(mantenimientoSeleccionado, asignarAMaquina);
                        return;
                    }
                }
                else
                {
                    await DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta, LangFile.Aceptar);
                    return;
                }
            }
        }
        /// <summary>
        /// asigna un estado a una máquina
        /// </summary>
        private async void asignarEstado(int id, string tipoProceso, string textoDescripcion, DateTime fechaFin, DateTime fechaIni, string idOperacion, string idPlanificado, string idHistoricoProcesos, string nombrePrograma, bool offline, string idMantenimiento, DateTime fechaMantenimiento, int idMantienimientoTipoPerdida)
        {
           string path = GlobalObject.UserData.mainPath + "Maquinas/AsignarEstado";
            // The body is built from this.idMaquina, not from the id parameter, which is only
            // handed on to the retry.
            DatosEstadoClass tipoProcesoMaquina = new DatosEstadoClass(this.idMaquina, fechaIni, fechaFin, tipoProceso, textoDescripcion, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantienimientoTipoPerdida.ToString(), idMantenimiento, fechaMantenimiento.ToString(), "", -1, false, null, "", "", "", false);
            var stringContent = new StringContent(JsonConvert.SerializeObject(tipoProcesoMaquina));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await GlobalObject.BypassPostAsync(path, stringContent);
            if (!response.IsSuccessStatusCode)
            {
                // Only Unauthorized is handled, by refresh and retry. Any other failure is ignored
                // with no message.
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        asignarEstado(id, tipoProceso, textoDescripcion, fechaFin, fechaIni, idOperacion, idPlanificado, idHistoricoProcesos, nombrePrograma, offline, idMantenimiento, fechaMantenimiento, idMantienimientoTipoPerdida);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Rellena la lista de mantenimientos
        /// </summary>
        private async void obtenerMantenimientos(int id)
        {
            string path = GlobalObject.UserData.mainPath + "XamarinMenuHMI/Get_MantenimientosRecientes_Xamarin";
            // The machine id is serialized as a string inside an idMaquinaClass body.
            var stringContent = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(idMaquina.ToString())));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = stringContent
            };
            var response = await GlobalObject.BypassSendAsync(httpRequest);
            if (response.IsSuccessStatusCode)
            {
                // The raw reply goes through Webservices.getTempJson before it is deserialized.
                string json = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                mantenimientosMaquina = JsonConvert.DeserializeObject<ListaMantenimientos>(json);
                var mantenimientos = mantenimientosMaquina.data.Select(mantenimiento =>
                {
                    // esRuta is derived here: an item with a non-empty nombreRuta is opened as a
                    // route rather than as a PDF or link.
                    mantenimiento.esRuta = !string.IsNullOrEmpty(mantenimiento.nombreRuta);
                    return mantenimiento;
                }).ToList();
                mantenimientosMaquina.data = new System.Collections.ObjectModel.ObservableCollection<itemMantenimiento>(mantenimientos);
                // The ItemsSource is a sorted query over the collection, not the
                // ObservableCollection itself.
                MantenimeintoslistView.ItemsSource = mantenimientosMaquina.data.OrderByDescending(mantenimiento => mantenimiento.fechaProximo);
            }
            else
            {
                if (response.ReasonPhrase.Equals("Unauthorized"))
                {
                    //Refrescar Acceso
                    if (GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // The retry is not awaited, so the list appears whenever that second
                        // request finishes.
                        obtenerMantenimientos(id);
                    }
                }
            }
        }
        /// <summary>
        /// Descargar pdf del mantenimiento
        /// </summary>
        public async void AbrirPDF(object sender, EventArgs e)
        {
            // The loading popup opens first, and every exit path below, including the catch,
            // closes it again.
            PopUpCarga.IsOpen = true;
            try
            {
                var mantImg = (TappedEventArgs)e;
                var mant = (itemMantenimiento)mantImg.Parameter;
                // Routes come first, then a link takes precedence over a PDF. Only when both are
                // empty is the error alert shown.
                if (mant.esRuta)
                {
                    // gestionarRuta is async void, so the popup closes before its download or
                    // navigation completes.
                    gestionarRuta(mant);
                    PopUpCarga.IsOpen = false;
                    return;
                }
                if (string.IsNullOrEmpty(mant.PDF) && string.IsNullOrEmpty(mant.link))
                {
                    PopUpCarga.IsOpen = false;
                    await DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                    PopUpCarga.IsOpen = false;
                    return;
                }
                if (!string.IsNullOrEmpty(mant.link))
                {
                    await Launcher.OpenAsync(new Uri(mant.link));
                    PopUpCarga.IsOpen = false;
                    return;
                }
                if (string.IsNullOrEmpty(mant.PDF))
                {
                    PopUpCarga.IsOpen = false;
                    return;
                }
                PDF pdf = new PDF(mant.PDF);
                var fileRute = await pdf.obtenerMantenimiento();
                if (string.IsNullOrEmpty(fileRute))
                {
                    // This alert is not awaited; the popup closes while the alert is still on
                    // screen.
                    _ = DisplayAlert(LangFile.Error, LangFile.ErrorObtenerPdf, LangFile.Aceptar);
                    PopUpCarga.IsOpen = false;
                    return;
                }
                // The file path returned by obtenerMantenimiento is passed on to be downloaded and
                // opened.
                pdf.DowndLoadAndExecutePDF(fileRute);
                PopUpCarga.IsOpen = false;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                await DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                PopUpCarga.IsOpen = false;
            }
        }
        /// <summary>
        /// Descargar ruta del mantenimiento
        /// </summary>
        public async void gestionarRuta(itemMantenimiento mantenimiento)
        {
            // A directory opens a document browser page rooted at nombreRuta. Any other route is
            // fetched as a single file and opened under its own name.
            if(mantenimiento.esDir)
            {
                GestorDocumental g = new GestorDocumental(new DatosMaquina(), "", mantenimiento.nombreRuta);
                _ = Application.Current.MainPage.Navigation.PushModalAsync(g,false);
                return;
            }
            var gesDoc = new GesDocHelper();
            EzSmb.Node file = await gesDoc.obternerNodo(mantenimiento.nombreRuta);
            gesDoc.DowndLoadAndExecute(file, file.Name);
        }
        /// <summary>
        /// método para ir hacia atrás
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            // On iOS a "volviendoAtras" message is sent before the modal is popped, so subscribers
            // hear it while this page is still on the stack.
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<MantenimientosAsignar>(this, "volviendoAtras");
            }
            _ = Application.Current.MainPage.Navigation.PopModalAsync();
        }
        private void abrirObservacion(object sender, EventArgs e)
        {
            // The note text is read from the CommandParameter of the image's first gesture
            // recognizer, so the image must have one.
            TapGestureRecognizer observacionTap = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            string observacion = observacionTap.CommandParameter.ToString();
            // An empty note or a lone "-" shows the localized "no observations" text instead.
            if(string.IsNullOrEmpty(observacion) || observacion.Equals("-"))
            {
                labelObservacion.Text = LangFile.NoHayObservacionesMantenimientos;
                popUpObservacion.IsOpen = true;
                stackPopUpObservacion.IsVisible = true;
                return;
            }
            labelObservacion.Text = observacion;
            popUpObservacion.IsOpen = true;
            stackPopUpObservacion.IsVisible = true;
        }
        private void aceptar(object sender, EventArgs e)
        {
            // Closing hides both the popup and its inner stack, which abrirObservacion makes
            // visible together.
            popUpObservacion.IsOpen = false;
            stackPopUpObservacion.IsVisible = false;
        }
        #endregion
    }
}
