/*
 * Shows the manuals of one machine and lets the user open them or browse into folders. The list is
 * loaded from the web service and can be replaced with a folder's contents, which come either from
 * the server by folder id or from the document-management helper by path. Navigation state is
 * shared across methods: `root`, `enRuta`, `currentFolder` and the `rootManuales` snapshot.
 * Opening a folder updates this state, and `Back` walks up through route parents or restores the
 * snapshot. When the root list is already showing, `Back` closes the modal page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataControls;
using Nito.AsyncEx;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Manuales;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Input;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using EzSmb;
using FendaFen.Portable.Models.GestionDocumental;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Manuales : ContentPage
	{
		/// <summary>
		/// List currently bound to the list view; each navigation step replaces its `data`.
		/// </summary>
		private ListaManuales manualesMaquina;
		private DatosMaquina maquinaActual;
		/// <summary>
		/// True while the top-level list is showing; `abrirCarpeta` clears it and the
		/// return-to-root branch of `conseguirManualesPadre` sets it again.
		/// </summary>
		private bool root = true;
        /// <summary>
        /// Copy of the top-level list, taken when leaving the root, so `Back` can restore it
        /// without a new request.
        /// </summary>
        private ListaManuales rootManuales = new ListaManuales();
        private bool enRuta = false;
        /// <summary>
        /// Route-based folder being shown; its `padre` chain lets `Back` climb one level at a time.
        /// </summary>
        private Manual currentFolder;
        public Manuales(DatosMaquina maq)
		{
            InitializeComponent();
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            maquinaActual = maq;
			// Starts the top-level load for this machine through Nito's AsyncContext, which runs
			// the call on its own single-threaded context.
			AsyncContext.Run(() => { obtenerManuales(maquinaActual.id); });
            var imgbtntap = new TapGestureRecognizer();
            imgbtntap.Tapped += HamburgetBtnPressed;

            ImageHolder.GestureRecognizers.Add(imgbtntap);
        }

		private async void obtenerManuales(int id)
		{
            // For example, machine id 7 gives mainPath + "Maquinas/manuales/7".
            var url = GlobalObject.UserData.mainPath + "Maquinas/manuales/" + id;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                // Replaces every occurrence of the text "null", so `"carpeta":null` becomes
                // `"carpeta":-1`, which `assignDataSource` reads as a manual with no folder.
                jsonResponse = jsonResponse.Replace("null", "-1"); // Cuando hay null en el json falla el parseo
                try
                {
                    manualesMaquina = JsonConvert.DeserializeObject<ListaManuales>(jsonResponse);
                    assignDataSource();
                }
                catch (Exception e)
                {
                    // On a parse failure the error is only logged, and the list view keeps
                    // whatever it showed before.
                    System.Console.WriteLine(e.Message);
                }
            }
            else if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                // After an access refresh succeeds the same request is issued again; if the
                // refresh fails nothing is shown.
                if(GlobalObject.GestionUsuarios.RefreshAccess())
                    obtenerManuales(id);
            }
        }

		private async void obtenerManualesCarpeta(int idCarpeta)
		{
            // Folder contents are requested by both folder id and machine id.
            var url = GlobalObject.UserData.mainPath + "Maquinas/manualesCarpeta/" + idCarpeta + "/" + maquinaActual.id;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                jsonResponse = jsonResponse.Replace("null", "-1"); // Cuando hay null en el json falla el parseo
                try
                {
                    manualesMaquina = JsonConvert.DeserializeObject<ListaManuales>(jsonResponse);
                    // Unlike the top-level load, this result is bound without filtering out
                    // manuals that belong to a folder.
                    ManualeslistView.ItemsSource = manualesMaquina.data;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }
            }
            else if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                if(GlobalObject.GestionUsuarios.RefreshAccess())
                    obtenerManualesCarpeta(idCarpeta);
            }
        }

        /// <summary>
        /// Marks route directories, keeps only manuals without a folder, and stores that filtered
        /// list back into `manualesMaquina`, so the root snapshot later holds only what was
        /// visible.
        /// </summary>
        public void assignDataSource()
        {
            List<Manual> filteredList = new List<Manual>();
            foreach (Manual m in manualesMaquina.data)
            {
                // A directory counts as route-based only when it also has a path name.
                m.esDirRuta = m.esDir && !String.IsNullOrEmpty(m.nombreRuta);
                // Filtramos para que unicamente se muestren los manuales sin carpeta
                if (String.IsNullOrEmpty(m.carpeta) || m.carpeta.Equals("-1"))
                    filteredList.Add(m);
            }
            ManualeslistView.ItemsSource = filteredList;

            manualesMaquina.data = new ObservableCollection<Manual>(filteredList);
        }

		public void AbrirManual(object sender, EventArgs e)
		{
			// The tap parameter is the `Manual` of the tapped row.
			var manualSeleccionado = (Manual)((TappedEventArgs)e).Parameter;
			// Any failure, such as a malformed link URI, is ignored, and the tap does nothing.
			try
			{
                if (manualSeleccionado.esLink)
                    Device.OpenUri(new Uri(manualSeleccionado.pdf));
                else if (!manualSeleccionado.esDir)
                    abrirArchivo(manualSeleccionado);
                else
                    abrirCarpeta(manualSeleccionado);
            }
            catch(Exception)
            {
            }
		}
        private async void abrirArchivo(Manual manualSeleccionado)
        {
            // Files with a path are downloaded and opened through the document-management helper,
            // not the PDF helper.
            if (!String.IsNullOrEmpty(manualSeleccionado.nombreRuta))
            {
                GesDocHelper gestorDocumental = new GesDocHelper();
                Node n = await gestorDocumental.obternerNodo(manualSeleccionado.nombreRuta);
                gestorDocumental.DowndLoadAndExecute(n, manualSeleccionado.nombreRuta);
                return;
            }
            PDF PDF = new PDF(manualSeleccionado.pdf);
            string path = await PDF.obtenerManual(manualSeleccionado.id);
            // An empty path from the PDF helper means the manual could not be fetched, so an alert
            // is shown.
            if (String.IsNullOrEmpty(path))
            {
                await DisplayAlert(LangFile.Error, LangFile.ErrorObtenerPdf, LangFile.Aceptar);
                return;
            }
            PDF.DowndLoadAndExecutePDF(path);
        }

        private async void abrirCarpeta(Manual manualSeleccionado)
        {
            // The snapshot is taken only on the first step away from the root, so deeper folders
            // never overwrite it.
            if (root)
                rootManuales.data = new ObservableCollection<Manual>(manualesMaquina.data); // Copiamos el root
            root = false;
            if (manualSeleccionado.esDir && !String.IsNullOrEmpty(manualSeleccionado.nombreRuta))
            {
                // Obtenemos contenido de la ruta
                enRuta = true;
                GesDocHelper gestorDocumental = new GesDocHelper();
                Node n = await gestorDocumental.obternerNodo(manualSeleccionado.nombreRuta);
                List<GestionDocumentalItem> elementosFichero = await gestorDocumental.GetDirectoryFIles(n);
                manualesMaquina.data = getListaManuales(elementosFichero);
                ManualeslistView.ItemsSource = manualesMaquina.data;

                // Establecemos que directorio es el actual
                asignarRutaPadre(manualSeleccionado);
                currentFolder = manualSeleccionado;
            }
            else
            {
                // Server folders are loaded without awaiting; the list view changes when the
                // request completes.
                obtenerManualesCarpeta(manualSeleccionado.idCarpeta);
                //No establecemos nada a currentfolder porque esta se usa unicamente para la navegacion basada en rutas
            }
        }

        private void asignarRutaPadre(Manual manualSeleccionado)
        {
            // A folder with no parent path yet is linked to the folder it was opened from. One
            // opened from the root gets an empty path, which later sends `Back` straight to the
            // root. An existing `rutaPadre` is left untouched.
            if (String.IsNullOrEmpty(manualSeleccionado.rutaPadre) && currentFolder != null)
            {
                manualSeleccionado.rutaPadre = currentFolder.nombreRuta;
                manualSeleccionado.padre = currentFolder;
            }
            else if (String.IsNullOrEmpty(manualSeleccionado.rutaPadre) && currentFolder == null)
            {
                manualSeleccionado.rutaPadre = "";
            }
        }

        /// <summary>
        /// Builds display entries from document items; only the directory flags, path and display
        /// text are set.
        /// </summary>
        private ObservableCollection<Manual> getListaManuales(List<GestionDocumentalItem> elementosFichero)
        {
            ObservableCollection<Manual> ManualesList = new ObservableCollection<Manual>();
            foreach (var f in elementosFichero)
            {
                Manual m = new Manual
                {
                    esDir = f.isDir,
                    esDirRuta = f.isDir,
                    nombreRuta = f.fichero,
                    texto = f.nombre
                };
                ManualesList.Add(m);
            }
            return ManualesList;
        }

        private void HamburgetBtnPressed(object sender, EventArgs e)
        {
            Drawer.IsOpen = true;
        }

       private async void conseguirManualesPadre()
       {
            // Example: root, then A, then B. B's parent path is A's path, so `Back` lists A and
            // makes A current. A's parent path is empty, so the next `Back` restores the root.
            if (enRuta && !String.IsNullOrEmpty(currentFolder?.rutaPadre))
            {
                GesDocHelper gestorDocumental = new GesDocHelper();
                Node n = await gestorDocumental.obternerNodo(currentFolder.rutaPadre);
                List<GestionDocumentalItem> elementosFichero = await gestorDocumental.GetDirectoryFIles(n);
                manualesMaquina.data = getListaManuales(elementosFichero);
                ManualeslistView.ItemsSource = manualesMaquina.data;
                currentFolder = currentFolder.padre;
            }
            else // Volvemos al inicio en las versiones no enRuta o cuando ya estemos al final de la ruta
            {
                // The working list gets a fresh copy, while the view is bound to the snapshot
                // itself.
                manualesMaquina.data = new ObservableCollection<Manual>(rootManuales.data);
                ManualeslistView.ItemsSource = rootManuales.data;
                currentFolder = null;
                root = true;
            }
       }

        public void Back(object sender, EventArgs args)
		{
			if (!root)
			{
				conseguirManualesPadre();
			}
			else
			{
                // On iOS a "volviendoAtras" message is sent before the page is popped.
                if(Device.RuntimePlatform == "iOS")
                    MessagingCenter.Send(this, "volviendoAtras");
				// Already at the root, so `Back` leaves the page by popping the modal.
				Application.Current.MainPage.Navigation.PopModalAsync();
			}
		}
	}
}
