/*
 * Downloads the file named by a document item over SMB and opens a local copy in an external
 * viewer. The user, password and server come from the application's stored properties. The
 * constructor starts the download as soon as the page is built. ReadFully copies the network
 * stream into memory, the bytes are written to the documents folder, and the platform launcher
 * opens that copy. Back closes the page through the modal navigation stack.
 */
using FendaFen.Portable.Models.GestionDocumental;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestorDocumentalVisor : ContentPage
    {
        GestionDocumentalItem gestionDocumentalItem;
        public GestorDocumentalVisor(GestionDocumentalItem item)
        {
            InitializeComponent();
            gestionDocumentalItem = item;
            // The download runs synchronously inside the constructor, and any failure is reported
            // through an alert instead of being thrown.
            getFileContents();
        }
        public void getFileContents()
        {
            try
            {
                // If a property key is missing, its value stays an empty string and the URL is
                // still built.
                string UserSmb_GestorDocumental = "";
                string PassSmb_GestorDocumental = "";
                string ServSmb_GestorDocumental = "";
                if (Application.Current.Properties.ContainsKey("UserSmb_GestorDocumental"))
                {
                    UserSmb_GestorDocumental = (string)Xamarin.Forms.Application.Current.Properties["UserSmb_GestorDocumental"];
                }
                if (Application.Current.Properties.ContainsKey("PassSmb_GestorDocumental"))
                {
                    PassSmb_GestorDocumental = (string)Xamarin.Forms.Application.Current.Properties["PassSmb_GestorDocumental"];
                }
                if (Application.Current.Properties.ContainsKey("ServSmb_GestorDocumental"))
                {
                    ServSmb_GestorDocumental = (string)Xamarin.Forms.Application.Current.Properties["ServSmb_GestorDocumental"];
                }
                // For example, fichero "a/b.pdf" becomes "user:pass@server/a/b.pdf".
                string rutaCompleta = UserSmb_GestorDocumental + ":" + PassSmb_GestorDocumental + "@" + ServSmb_GestorDocumental + "/" + this.gestionDocumentalItem.fichero;
                SharpCifs.Smb.SmbFileInputStream input = new SharpCifs.Smb.SmbFileInputStream("smb://" + rutaCompleta);
                try
                {
                    var bytes = ReadFully(input);
                    string targetPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    int lastIndex = 1;
                    // With "a/b.pdf" the split gives 2 parts, so index 1 picks "b.pdf". A name
                    // without a slash keeps lastIndex 1, which picks the whole name.
                    if (this.gestionDocumentalItem.fichero.Contains("/"))
                    {
                        lastIndex = this.gestionDocumentalItem.fichero.Split('/').Length;
                    }
                    string fileName = this.gestionDocumentalItem.fichero.Split('/')[lastIndex - 1].Replace("/", "_").Replace("'", ".");
                    string newPath = System.IO.Path.Combine(targetPath, fileName);
                    // Any existing file with the same name in the documents folder is overwritten.
                    File.WriteAllBytes(newPath, bytes);
                    // The launch is not awaited, so this method returns before the viewer opens.
                    Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(newPath)                        
                    });

                }
                catch (Exception ex)
                {
                    // Reports read, write and launch errors. The outer catch covers failures while
                    // building the SMB stream.
                    Application.Current.MainPage.DisplayAlert("ERROR", ex.Message, "OK");
                }

            }catch(Exception e)
            {
                Application.Current.MainPage.DisplayAlert("Mensaje", "Error: " + e.Message, "Ok");
            }
            
        }
        public byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Read returns 0 at the end of the stream. Only the bytes read are written,
                // because the last chunk may be partial.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        public void Back(object sender, EventArgs args)
        {
            // Removes the top page of the modal stack, which closes this page when it was shown
            // modally.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
