/*
 * Shows the recent maintenance tasks of one machine and lets the operator complete them. The
 * constructor stores the machine, publishes the page in GlobalObject and loads the list from the
 * web service, binding the deserialized items to the list view. Switching an item on posts a
 * completion request built from that item and the stored machine. Requests go through
 * GlobalObject's send helpers, and an Unauthorized reply triggers an access refresh and then a
 * repeat of the same call. Tapping an item opens its link or downloads its PDF, and the side
 * drawer's buttons push the other machine pages.
 */
using System;
using Xamarin.Forms;
using Telerik.XamarinForms.Input;
using Nito.AsyncEx;
using System.Net.Http;
using FendaFen.Portable.Auxiliares;
using Newtonsoft.Json;
using FendaFen.Portable.Models.MaquinaModel;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using Xamarin.Essentials;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Primitives;
using FendaFen.Portable.Models;

namespace FendaFen.Portable {
    ///<summary>
    ///Clase de mantenimientos, implementa la ListView para mostrar los mediante un DataTemplate
    ///en el que cada columna corresponde a una variable de la clase, tambien tiene el menu flotante.
    ///Al seleccionar uno de los mantenimientos mediante el switch, se realizara el mantenimiento.
    ///</summary>

    public partial class Mantenimientos : ContentPage {
        /// <summary>
        /// Machine whose maintenance tasks are shown; set only by the parameterized constructor and
        /// read by the maintenance requests and by most drawer pages.
        /// </summary>
        MaquinaData maquinaActual;
        /// <summary>
        /// Last list deserialized from the web service; its data collection is the list view's item
        /// source.
        /// </summary>
        ListaMantenimientos mantenimientosMaquina;

        ///<summary>
        ///Constructor basico de mantenimientos.
        ///</summary>

        public Mantenimientos() {
            // Builds only the XAML layout; no machine is stored and nothing is loaded.
            InitializeComponent();
        }

        ///<summary>
        ///Constructor de mantenimientos, recibe los datos de la maquina de la que mostrar sus mantenimientos
        ///<param name="maquinaActual">Datos de la maquina de la que se muestran los mantenimientos.</param> 
        ///</summary>

        public Mantenimientos(MaquinaData maquinaActual) {
            InitializeComponent();
            // Publishes this instance through GlobalObject.Mantenimientos, replacing whatever page
            // was stored there before.
            GlobalObject.Mantenimientos = this;
            this.maquinaActual = maquinaActual;
            // The field must be assigned before this call because the request body reads
            // maquinaActual.id, not the id argument; AsyncContext.Run executes the load on its own
            // single-threaded context.
            AsyncContext.Run(() => obtenerMantenimientos(maquinaActual.id));
            var HamburgetTap = new TapGestureRecognizer();
            // Tapping the image holder opens the drawer; the header shows UserData.Nombre and
            // Apellido1 separated by one space.
            HamburgetTap.Tapped += HamburgetBtnPressed; ImageHolder.GestureRecognizers.Add(HamburgetTap); NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
        }

        ///<summary>
        ///Realiza una llamada al webservice para obtener los mantenimientos de la maquina y ponerlos en el listView.
        ///<param name="id">Identificador de la maquina de la que se buscan los mantenimientos.</param> 
        ///</summary>

        async void obtenerMantenimientos(int id) {
            var url = GlobalObject.UserData.mainPath + "XamarinApp/Get_MantenimientosRecientes_Xamarin";
            // The machine id is serialized as text inside idMaquinaClass, so id 42 is sent as
            // "42".
            var json = JsonConvert.SerializeObject(new idMaquinaClass(maquinaActual.id.ToString()));
            var content = new StringContent(json);
            // Marks the body as JSON; StringContent on its own would send text/plain.
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, url) {
                Content = content
            };

            // Sent through GlobalObject's shared helper rather than a local HttpClient.
            var response = await GlobalObject.BypassSendAsync(request);

            if (response.IsSuccessStatusCode) {
                var result = await response.Content.ReadAsStringAsync();
                // The raw body is passed through Webservices.getTempJson first, so
                // ListaMantenimientos must match that output, not the raw response.
                result = Webservices.getTempJson(result);
                mantenimientosMaquina = JsonConvert.DeserializeObject<ListaMantenimientos>(result);
                // Replaces the list view's items with the freshly loaded data.
                MantenimeintoslistView.ItemsSource = mantenimientosMaquina.data;
            } else {
                // Only an Unauthorized reason phrase is handled: after a successful refresh the
                // same load runs again, and any other failure leaves the item source unchanged.
                if (response.ReasonPhrase.Equals("Unauthorized")) {
                    if (GlobalObject.GestionUsuarios.RefreshAccess()) { obtenerMantenimientos(id); }
                }
            }

        }

        ///<summary>
        ///Evento de cuando se activa o desactiva el switch del Mantenimiento.
        ///<param name="sender">Switch al que pertenece el evento.</param> 
        ///<param name="e">Parametros del evento.</param> 
        ///</summary>

        public void modificarMantenimiento(Object sender, EventArgs e) {
            var obj = (Switch)sender;
            // The switch is disabled as soon as it changes and nothing here enables it again, so
            // each item can be toggled once per page load.
            obj.IsEnabled = false;
            var mantenimientoSeleccionado = (itemMantenimiento)obj.BindingContext;
            // Only switching on sends a request; switching off sends nothing.
            if (obj.IsToggled) {
                // Passing false completes the maintenance instead of only assigning it to the
                // machine.
                realizarMantenimiento(mantenimientoSeleccionado, obj, false);
            }
        }

        ///<summary>
        ///Realiza una llamada al webservice para modificar un mantenimiento concreto de la maquina.
        ///<param name="mantenimientoSeleccionado">Mantenimiento que se quiere realizar.</param>
        ///<param name="obj">Switch.</param> 
        ///<param name="asignarAMaquina">Si es true el mantenimiento se asigna a la maquina pero no se finaliza.</param> 
        ///</summary>

        public async void realizarMantenimiento(itemMantenimiento mantenimientoSeleccionado, Switch obj, bool asignarAMaquina) {

            var url = GlobalObject.UserData.mainPath + "XamarinApp/RealizarMantenimiento";
            // The body combines the machine id with the item's id, type and next due date; the
            // fifth argument is fixed at false and the sixth carries asignarAMaquina.
            var json = JsonConvert.SerializeObject(new HacerMantenimientoClass(maquinaActual.id, mantenimientoSeleccionado.id, mantenimientoSeleccionado.idTipo,
                mantenimientoSeleccionado.fechaProximo, false, asignarAMaquina));
            var content = new StringContent(json);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, url) {
                Content = content
            };

            var response = await GlobalObject.BypassSendAsync(request);

            // A successful reply needs no further action here: the switch stays on and disabled.
            if (response.IsSuccessStatusCode) {

            } else {
                if (response.ReasonPhrase.Equals("Unauthorized")) {
                    // On Unauthorized the request is repeated with the same item, switch and flag
                    // after a successful refresh; any other failure shows a localized error alert.
                    if (GlobalObject.GestionUsuarios.RefreshAccess()) { realizarMantenimiento(mantenimientoSeleccionado, obj, asignarAMaquina); }
                } else {
                    await DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta, LangFile.Aceptar);
                }
            }
        }

        public void deshacerMantenimiento(itemMantenimiento mantenimientoSeleccionado) {

        }

        ///<summary>
        ///Descarga el PDF del mantenimiento y lo abre, o abre el link proporcionado.
        ///<param name="sender">Elemento que se pulsa.</param>
        ///<param name="e">Parametros del evento.</param>
        ///</summary>

        public async void AbrirPDF(object sender, EventArgs e) {
            // The loading popup opens first, and every exit path below closes it again, the catch
            // included.
            PopUpCarga.IsOpen = true;
            try {
                // The tapped item arrives as the gesture's parameter; any other argument type
                // throws on the cast and is handled by the catch.
                itemMantenimiento PDF = (itemMantenimiento)((TappedEventArgs)e).Parameter;

                // With neither a PDF nor a link there is nothing to open, which is reported as an
                // error.
                if (string.IsNullOrEmpty(PDF.PDF) && string.IsNullOrEmpty(PDF.link)) {
                    PopUpCarga.IsOpen = false;
                    await DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                    return;
                }
                // A link takes priority over a PDF: an item that has both opens only the link, in
                // the system's default handler.
                if (!string.IsNullOrEmpty(PDF.link)) {
                    await Launcher.OpenAsync(new Uri(PDF.link));
                    PopUpCarga.IsOpen = false;
                    return;
                }
                if (string.IsNullOrEmpty(PDF.PDF)) {
                    PopUpCarga.IsOpen = false;
                    return;
                }

                // The item's PDF value is handed to Auxiliares.PDF, which resolves it to a
                // download URL; an empty result counts as a failed lookup.
                Auxiliares.PDF DescargarPDF = new Auxiliares.PDF(PDF.PDF);
                var url = await DescargarPDF.obtenerMantenimiento();

                if (string.IsNullOrEmpty(url)) {
                    DisplayAlert(LangFile.Error, LangFile.ErrorObtenerPdf, LangFile.Aceptar);
                    PopUpCarga.IsOpen = false;
                    return;
                }

                // Downloads and opens the file; the popup closes as soon as this call returns.
                DescargarPDF.DowndLoadAndExecutePDF(url);
                PopUpCarga.IsOpen = false;

            } catch (Exception ex) {
                // Any failure, such as a malformed link rejected by the Uri constructor, is
                // written to the console and reported with the generic open error.
                Console.WriteLine(ex.Message);
                await DisplayAlert(LangFile.Error, LangFile.ErrorAbrir, LangFile.Aceptar);
                PopUpCarga.IsOpen = false;
            }
        }


        [Obsolete]
        public void OpenURL(string url) {
            // Opens the address with the platform's default handler through the Device API.
            Device.OpenUri(new Uri(url));
        }

        ///<summary>
        ///Evento que hace que se cierre la ventana y se vuelva a la anterior.
        ///<param name="sender">Boton que pulsa el evento.</param>
        ///<param name="args">Parametros del evento.</param>
        ///</summary>

        public void Back(object sender, EventArgs args) {
            // Pops the top modal page from the application's main page navigation, which closes
            // this page when it is that top modal.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }

        ///<summary>
        ///Evento que se realiza al pulsar el boton del menu desplegable.
        ///</summary>

        void HamburgetBtnPressed(object sender, EventArgs e) {
            // Opens the side drawer; most menu handlers below close it before navigating.
            Drawer.IsOpen = true;
        }

        #region Botones Menu Desplegable

        private void test_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            // Pushed onto the navigation stack with its bar shown, unlike most entries here, which
            // are opened modally.
            var page = new CotasCalidad(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, true);
            Navigation.PushAsync(page);
        }

        private void Maquina_clicked(object sender, EventArgs e) {
            MaquinaData maquinaActual = this.maquinaActual;
            Drawer.IsOpen = false;
            // The stored Interface property must exist, because reading a missing key from
            // Properties throws.
            var interfaz = Xamarin.Forms.Application.Current.Properties["Interface"].ToString();
            // Position of this machine in the user's machine list; the permission at the same
            // position in permisosMaquinasL belongs to it, and -1 means the machine is not listed.
            var pos = GlobalObject.UserData.idMaquinasL.IndexOf(maquinaActual.id);
            // User types "0" and "1" always get the Maquina page. Others get it only in Write
            // mode, when ListaFichajes.activo reports this machine and the permission is
            // RealizadorYCodigos; everyone else gets HMI. For example, a type "2" user under any
            // interface other than Write always lands on HMI.
            if (GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1")) {
                var page = new Maquina(maquinaActual);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushModalAsync(page);
            }else if(interfaz.Equals("Write")&& GlobalObject.ListaFichajes.activo(maquinaActual) && GlobalObject.UserData.permisosMaquinasL[pos]==(int)TipoPermisoOperario.RealizadorYCodigos){
                var page = new Maquina(maquinaActual);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushModalAsync(page);
            } else {
                var page = new HMI(maquinaActual);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushModalAsync(page);
            }
        }

        private void Ajustes_Clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            var page = new Ajustes();
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }

        private void LecturaEscritura_Clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            var page = new ReadWrite();
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }

        private void MaquinasActivas_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            var page = new MaquinasActivas();
            NavigationPage.SetHasNavigationBar(page, true);
            Navigation.PushModalAsync(page);
        }

        private void Manuales_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            // Manuales receives the machine wrapped in DatosMaquina rather than the raw
            // MaquinaData.
            var page = new Manuales(new DatosMaquina(maquinaActual));
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }

        private void Alarmas_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            var page = new Alarmas(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }

        private void HProcesos_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            var page = new HistoricoProcesos(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }

        private void Notas_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            var page = new Notas(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }

        private void Turnos_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            // Turnos opens with both flags false and its navigation bar shown.
            var page = new Turnos(false, false);
            NavigationPage.SetHasNavigationBar(page, true);
            Navigation.PushModalAsync(page);
        }

        private void CerrarSesion_Clicked(object sender, EventArgs e) {
            // Delegates sign-out to the machines page held in GlobalObject; the drawer is left as
            // it is.
            GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        private void Mantenimiento_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            // Opens a new maintenance page for the same machine, which reloads the list and takes
            // over GlobalObject.Mantenimientos.
            var page = new Mantenimientos(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }

        private void FueraTaller_clicked(object sender, EventArgs e) {
            Drawer.IsOpen = false;
            var page = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }

        #endregion

        /// <summary>
        /// Writes Application.Current.Properties to persistent storage.
        /// </summary>
        async void save() { await Xamarin.Forms.Application.Current.SavePropertiesAsync(); }


        ///<summary>
        ///Mediante una llamda al webservice se finaliza la seleccion de una operacion.
        ///<param name="maq">Maquina de la que se quiere finalizar la seleccion.</param> 
        ///</summary>

        public async void FinalizarOperacion(MaquinaData maq) {
            // Offline stations end the assignment with the operation and process ids and then
            // clear the offline station state; other stations send only the process id, wrapped in
            // idMaquinaClass, to a different endpoint.
            if (maq.puestoOffline) {
                var url = GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline";
                var idProceso = maq.idProceso.ToString();
                var json = JsonConvert.SerializeObject(new OFRequestClass(maq.Operacion.ToString(), idProceso));
                var content = new StringContent(json);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await GlobalObject.BypassPostAsync(url, content);

                if (response.IsSuccessStatusCode) {
                    // The offline station is cleared before the current modal page is popped.
                    GlobalObject.MaquinaOffline.limpiarPuesto();
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                } else {
                    if (response.ReasonPhrase.Equals("Unauthorized")) {
                        // After a successful refresh the whole method runs again inside
                        // AsyncContext.Run and this call returns.
                        if (GlobalObject.GestionUsuarios.RefreshAccess()) { AsyncContext.Run(() => FinalizarOperacion(maq)); return; }
                    }
                }
            } else {
                var url = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
                var json = JsonConvert.SerializeObject(new FendaFen.Portable.Auxiliares.idMaquinaClass(maq.idProceso.ToString()));
                var content = new StringContent(json);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await GlobalObject.BypassPostAsync(url, content);

                if (response.IsSuccessStatusCode) {
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                } else {
                    if (response.ReasonPhrase.Equals("Unauthorized")) {
                        // Same refresh-and-retry as the offline branch; any other failure leaves
                        // the page open without a message.
                        if (GlobalObject.GestionUsuarios.RefreshAccess()) { AsyncContext.Run(() => FinalizarOperacion(maq)); }
                    }
                }
            }
        }

        ///<summary>
        ///Evento que abre la ventana de seleccion de perdidas de un proceso.
        ///<param name="sender">Boton que ejecuta el evento.</param>
        ///<param name="e">Parametros del evento.</param>
        ///</summary>

        private void AbrirPerdidas(object sender, EventArgs e) {
            // Nothing opens while GlobalObject.estoyEnBonos is set.
            if (!GlobalObject.estoyEnBonos) {
                // Perdidas receives the machine wrapped in DatosMaquina and four flags, all false.
                var page = new Perdidas(new DatosMaquina(maquinaActual), false, false, false, false);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushModalAsync(page);
            }
        }
    }
}
