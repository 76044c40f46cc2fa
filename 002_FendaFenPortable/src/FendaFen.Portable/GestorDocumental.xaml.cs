/*
 * Browses the SMB document share for a machine operation and opens its files on the device. The
 * constructor reads the SMB user, password and server from the application properties, then either
 * loads the operation's list through the view model or, when a path is passed in, opens that
 * folder straight away. Each selected item goes through IrGestorDocumentalVisor, which opens links
 * as URIs, lists folders through GetDirectoryFIles or downloads files through DowndLoadAndExecute.
 * currentFolder is the folder on screen, chained to its parents through padre, and Back walks up
 * that chain.
 */
using System;
using System.IO;
using FendaFen.Portable.Models;
using FendaFen.Portable.ViewModels.GestionDocumental;
using EzSmb;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Models.GestionDocumental;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestorDocumental : ContentPage
    {
        // variables
        private DatosMaquina maquinaActual;
        private string idOperacion;
        private GestionDocumentalViewModel vm;
        /// <summary>
        /// Null while the operation's initial list is shown; set when a folder is entered and
        /// cleared when Back returns to that list.
        /// </summary>
        private GestionDocumentalItem currentFolder;
        private string user = "";
        private string pass = "";
        private string serv = "";
        /// <summary>
        /// Non-empty only when the page was opened on a path, in which case backing out of the top
        /// folder closes the page instead of showing the view model's list.
        /// </summary>
        private readonly string rutaPadre = "";


        // construct
        public GestorDocumental(DatosMaquina maq, string idOp="", string ruta="")
        {
            InitializeComponent();
            GlobalObject.GestorDocumental = this;

            maquinaActual = maq;
            rutaPadre = ruta;

            if (Application.Current.Properties.ContainsKey("UserSmb_GestorDocumental"))
            {
                user = (string)Application.Current.Properties["UserSmb_GestorDocumental"];
            }
            if (Application.Current.Properties.ContainsKey("PassSmb_GestorDocumental"))
            {
                pass = (string)Application.Current.Properties["PassSmb_GestorDocumental"];
            }
            if (Application.Current.Properties.ContainsKey("ServSmb_GestorDocumental"))
            {
                // Stored with backslashes because obtenerNodo compares it with the first
                // backslash-separated segment of a path.
                serv = ((string)Application.Current.Properties["ServSmb_GestorDocumental"]).Replace('/', '\\');
            }
            gridGestorDocumental.Commands.Add(new GestorDocumentalGrid());

            if (!string.IsNullOrEmpty(idOp))
            {
                idOperacion = idOp;
            }
            else
            {
                // With no explicit id, the machine's own operation id is used.
                idOperacion = maquinaActual.idOperacion.ToString();
            }

            if (!string.IsNullOrEmpty(ruta)) // si nos han llegado más parametros de ruta lo queremos ver 
            {
                vm = new GestionDocumentalViewModel();
                base.BindingContext = vm;
                PopUpCarga.BindingContext = vm;

                GestionDocumentalItem carp = new GestionDocumentalItem()
                {
                    isDir = true, 
                    fichero = ruta
                };
                // The item has no ficheroPadreURL and currentFolder is still null, so the visor
                // marks its parent as "root"; Back from it then closes the page through the
                // rutaPadre branch.
                IrGestorDocumentalVisor(carp);
            }
            else
            {
                vm = new GestionDocumentalViewModel(idOperacion);
                base.BindingContext = vm;
                PopUpCarga.BindingContext = vm;
                NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            }
        }

        // back button
        public async void Back(object sender, EventArgs args)
        {
            // No folder entered means the page is on its first list, so Back closes the modal.
            if (currentFolder == null)
            {
                volviendo();
                Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                if (string.IsNullOrEmpty(currentFolder.ficheroPadreURL))
                {
                    // Without a parent URL there is nothing to return to, so the button does
                    // nothing.
                    return;
                }
                else
                {
                    if (!string.IsNullOrEmpty(rutaPadre) && currentFolder.ficheroPadreURL.Equals("root")) 
                    {
                        volviendo();
                        Application.Current.MainPage.Navigation.PopModalAsync(false);
                    } else 
                    {
                        if (currentFolder.ficheroPadreURL.Equals("root"))
                        {
                            // The top folder of a normal session goes back to the operation's list
                            // rather than closing the page.
                            await vm.back2Root();
                            currentFolder = null;
                            return;
                        }

                        vm.IsBusy = true;
                        string filePath = currentFolder.ficheroPadreURL;
                        // Example: list, then folder A (parent "root", padre null), then B (parent
                        // A.fichero, padre A); Back from B fetches A's node and makes A current,
                        // and Back again takes the "root" branch.
                        Node carp4 = await obtenerNodo(filePath);

                        currentFolder = currentFolder.padre;
                        GetDirectoryFIles(carp4);

                        vm.IsBusy = false;
                    }
                }
            }
        }

        private void volviendo()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send<GestorDocumental>(this, "volviendoAtras");
            }
        }

        // visor
        public async void IrGestorDocumentalVisor(GestionDocumentalItem selectedItem)
        {
            vm.IsBusy = true;
            try
            {
                // Links skip SMB entirely and are handed to the platform launcher as a URI.
                if (selectedItem.esLink)
                {
                    await Launcher.OpenAsync(new Uri(selectedItem.fichero));
                    vm.IsBusy = false;
                    return;
                }
                Node carp = await obtenerNodo(selectedItem.fichero);
                if (selectedItem.isDir)
                {
                    // The parent is recorded only while empty, so an item keeps the chain it was
                    // first entered from.
                    if (string.IsNullOrEmpty(selectedItem.ficheroPadreURL) && currentFolder != null)
                    {
                        selectedItem.ficheroPadreURL = currentFolder.fichero;
                        selectedItem.padre = currentFolder;
                    }
                    else if (string.IsNullOrEmpty(selectedItem.ficheroPadreURL) && currentFolder == null)
                    {
                        selectedItem.ficheroPadreURL = "root";
                    }

                  
                    currentFolder = selectedItem;
                    GetDirectoryFIles(carp);
                }
                else
                {
                    DowndLoadAndExecute(carp, selectedItem.fichero);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("ERROR", "No se ha podido encontrar el documento: " + ex.Message, "OK");
            }
            // Reached after the folder, file and error paths; the link path clears the flag itself
            // before returning.
            vm.IsBusy = false;
        }

        // our methos
        public async System.Threading.Tasks.Task<Node> obtenerNodo(string path)
        {
            // obtenemos el node
            if (path.Split('\\')[0].Equals(serv)) // si la ruta contiene ya el servidor de smb
            {
                // A path whose first segment is already the server is used as it stands.
                return await Node.GetNode(path, user, pass);
            }
            else
            {
                // Example: serv "nas", path "manuales/m1/" gives "manuales\m1", and since "nas" is
                // not in the path, "nas\manuales\m1".
                string fullPath = path.Replace('/', '\\').TrimEnd('\\');

                // The server prefix is added only when the server text appears nowhere in the
                // path.
                if (!path.Contains(serv.Replace("/", "\\")))
                {
                    fullPath = serv + "\\" + path.Replace('/', '\\').TrimEnd('\\');
                }

                return await Node.GetNode(fullPath, user, pass);
            }
        }

        public async void DowndLoadAndExecute(Node archivo, string fichero)
        {
            try
            {
                // Downloads go to the app's local data folder, where a later file with the same
                // name overwrites the earlier copy.
                string pathFil = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                int l = 0;
                string ficheroSinPath = "";
                // The last path segment becomes the local name; when both separators occur, the
                // slash split runs second and wins, so "nas\docs/plano.pdf" ends as "plano.pdf". A
                // name with neither separator stays empty, so the target is the folder path
                // itself.
                if (fichero.Contains(@"\"))
                {
                    l = fichero.Split('\\').Length;
                    ficheroSinPath = fichero.Split('\\')[l - 1].Replace('/', '_').Replace('\'', '.');
                }
                if (fichero.Contains(@"/"))
                {
                    l = fichero.Split('/').Length;
                    ficheroSinPath = fichero.Split('/')[l - 1].Replace('/', '_').Replace('\'', '.');
                }
                string fich = Path.Combine(pathFil, ficheroSinPath);

                // The whole remote file is read into memory before being written, then opened with
                // the device's default handler.
                EzSmb.Streams.ReaderStream rs = archivo.GetReaderStream();
                byte[] tempFile = ReadFully(rs);
                File.WriteAllBytes(fich, tempFile);
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(fich)
                });
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("ERROR", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Copies the stream in 16 KB reads until Read returns 0, so a 40 KB file takes reads of
        /// 16, 16 and 8 KB; the input stream is left open.
        /// </summary>
        public byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        // methods
        public async void GetDirectoryFIles(Node carpeta)
        {
            try
            {
                // The "*" pattern asks for every entry, files and folders alike.
                Node[] Files = await carpeta.GetList("*");
                // The list is cleared only when entries came back, so an empty folder leaves the
                // previous listing on screen behind the alert.
                if (Files.Length > 0)
                    vm.clearListaGestionDocumental();
                else
                {
                    await Application.Current.MainPage.DisplayAlert("ERROR", "El directorio seleccionado esta vacío", "OK");
                    return;
                }

                foreach (var file in Files)
                {
                    GestionDocumentalItem a = new GestionDocumentalItem();
                    a.nombre = file.Name;
                    a.ficheroURL = file.FullPath;
                    // Both URL fields hold the node's full path; padre and ficheroPadreURL stay
                    // empty until the item is entered through the visor.
                    a.fichero = file.FullPath;
                    a.fecha = file.Created.ToString();
                    a.isDir = file.Type == NodeType.Folder;
                    vm.addListaGestionDocumental(a);
                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("ERROR", ex.Message, "OK");
            }
        }
    }
}
