/*
 * Loads the complete list of document-management items from the web service, shows them in a
 * Telerik grid, and narrows the grid locally as the user types in five filter entries. The field
 * listaGestionDocumental always keeps the last downloaded list, while each filter pass builds a
 * new collection and binds only that to the grid, so clearing the entries brings every item back
 * without another request. The page stores itself in GlobalObject.GestorDocumentalFiltro when it
 * is built, and IrGestorDocumentalVisor opens a GestorDocumentalVisor modally for one chosen item.
 * The loading popup PopUpCarga is closed at the end of the load and after the viewer has been
 * pushed.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telerik.XamarinForms;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.DataVisualization;

using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.GestionDocumental;
using FendaFen.Portable.Idiomas;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using System.Collections.ObjectModel;
using ZXing;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestorDocumentalFiltro : ContentPage
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// The machine and operation id passed in by the caller; idOperacion is an empty string
        /// when the caller leaves it out.
        /// </summary>
        private Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual;
        private string idOperacion;

        /// <summary>
        /// The full list as downloaded; the filter handlers read from it but never change it.
        /// </summary>
        private ObservableCollection<GestionDocumentalItem> listaGestionDocumental;

        #endregion PRIVATE VARIABLES

        #region CONSTRUCTOR

        public GestorDocumentalFiltro(Models.MaquinaModel.MaquinaModel.MaquinaData maq, string idOp = "")
        {
            InitializeComponent();

            GlobalObject.GestorDocumentalFiltro = this;

            maquinaActual = maq;
            idOperacion = idOp;

            listaGestionDocumental = new ObservableCollection<GestionDocumentalItem>();
            // Binds an empty collection at once, so the grid has a source before the asynchronous
            // load finishes.
            gridGestorDocumental.ItemsSource = listaGestionDocumental;

            gridGestorDocumental.Commands.Add(new GestorDocumentalFiltroGrid());

            // Starts the load on the main thread after the constructor has returned; errors are
            // handled inside CargarListaGestorDocumental itself.
            Device.BeginInvokeOnMainThread(() =>
            {
                CargarListaGestorDocumental();
            });
        }

        /// <summary>
        /// Posts an empty JSON body to the endpoint, deserializes the reply and rebinds the grid. A
        /// reply with a non-success status shows no alert and leaves the list as it was.
        /// </summary>
        public async void CargarListaGestorDocumental()
        {
            string uri = GlobalObject.UserData.mainPath + "GestionDocumental/GetGestionDocumentalXam_Todos";

            StringContent content = new StringContent("");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            try
            {
                HttpResponseMessage result = await GlobalObject.BypassPostAsync(uri, content);

                if (result.IsSuccessStatusCode)
                {
                    string json = Webservices.getTempJson(await result.Content.ReadAsStringAsync());

                    ListaGestionDocumental doc = Newtonsoft.Json.JsonConvert.DeserializeObject<ListaGestionDocumental>(json);
                    // Replaces the field with the downloaded collection, so later filter passes
                    // work on this list and not on the empty one bound in the constructor.
                    listaGestionDocumental = doc.data;

                    // The grid has to be rebound here because the field now points to a new
                    // collection.
                    gridGestorDocumental.ItemsSource = listaGestionDocumental;
                }
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                // Each failure type gets its own localized message, with an empty cancel text and
                // Aceptar as the only button.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (System.Threading.Tasks.TaskCanceledException taskEx)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }

            // Reached after success, after a non-success status and after any caught exception, so
            // the popup closes in every case.
            PopUpCarga.IsOpen = false;
        }


        #endregion CONSTRUCTOR

        #region FUNCIONES

        /// <summary>
        /// An empty entry accepts every item, and a filled one needs a case-insensitive substring
        /// match, with all five conditions required together. For example, with OF "12" and the
        /// other entries empty, an item with refOF "OF-0123" is kept and "OF-0456" is dropped.
        /// </summary>
        private void filtro_TextChanged(object sender, TextChangedEventArgs e)
        {
            string nombre = ntry_Nombre.Text.ToLower();
            string of = ntry_OF.Text.ToLower();
            string cliente = ntry_Cliente.Text.ToLower();
            string pieza = ntry_Pieza.Text.ToLower();
            string operacion = ntry_Operacion.Text.ToLower();

            bool nombreEmpty = string.IsNullOrEmpty(nombre);
            bool ofEmpty = string.IsNullOrEmpty(of);
            bool clienteEmpty = string.IsNullOrEmpty(cliente);
            bool piezaEmpty = string.IsNullOrEmpty(pieza);
            bool opEmpty = string.IsNullOrEmpty(operacion);

            var newData = new ListaGestionDocumental();
            newData.data = new System.Collections.ObjectModel.ObservableCollection<GestionDocumentalItem>();


            foreach (GestionDocumentalItem elem in listaGestionDocumental)
            {
                if (nombreEmpty || !nombreEmpty && elem.nombre.ToLower().Contains(nombre))
                {
                    if (ofEmpty || !ofEmpty && elem.refOF.ToLower().Contains(of))
                    {
                        if (clienteEmpty || !clienteEmpty && elem.cliente.ToLower().Contains(cliente))
                        {
                            if (piezaEmpty || !piezaEmpty && elem.pieza.ToLower().Contains(pieza))
                            {
                                if (opEmpty || !opEmpty && elem.operacion.ToLower().Contains(operacion))
                                {
                                    newData.data.Add(elem);
                                }
                            }
                        }
                    }
                }
            }

            // Only the grid gets the filtered collection, so the next keystroke filters the full
            // list again rather than the previous result.
            gridGestorDocumental.ItemsSource = newData.data;
        }

        /// <summary>
        /// Applies the same five-field matching as filtro_TextChanged and gives the same result for
        /// the same entry texts.
        /// </summary>
        private void filtro_TextChanged2(object sender, TextChangedEventArgs e)
        {
            string nombre = ntry_Nombre.Text.ToLower();
            string of = ntry_OF.Text.ToLower();
            string cliente = ntry_Cliente.Text.ToLower();
            string pieza = ntry_Pieza.Text.ToLower();
            string operacion = ntry_Operacion.Text.ToLower();

            bool nombreEmpty = string.IsNullOrEmpty(nombre);
            bool ofEmpty = string.IsNullOrEmpty(of);
            bool clienteEmpty = string.IsNullOrEmpty(cliente);
            bool piezaEmpty = string.IsNullOrEmpty(pieza);
            bool opEmpty = string.IsNullOrEmpty(operacion);

            var newData = new ListaGestionDocumental();
            newData.data = new System.Collections.ObjectModel.ObservableCollection<GestionDocumentalItem>();

            foreach (GestionDocumentalItem elem in listaGestionDocumental)
            {
                if (nombreEmpty || !nombreEmpty && elem.nombre.ToLower().Contains(nombre))
                {
                    if (ofEmpty || !ofEmpty && elem.refOF.ToLower().Contains(of))
                    {
                        if (clienteEmpty || !clienteEmpty && elem.cliente.ToLower().Contains(cliente))
                        {
                            if (piezaEmpty || !piezaEmpty && elem.pieza.ToLower().Contains(pieza))
                            {
                                if (opEmpty || !opEmpty && elem.operacion.ToLower().Contains(operacion))
                                {
                                    newData.data.Add(elem);
                                }
                            }
                        }
                    }
                }
            }

            gridGestorDocumental.ItemsSource = newData.data;
        }

        public void Back(object sender, EventArgs args)
        {
            // Pops the top modal page from the application's main page, and the call is not
            // awaited.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }

        #endregion FUNCIONES

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Only opens the loading popup; nothing in this handler closes it again.
            PopUpCarga.IsOpen = true;
        }

        /// <summary>
        /// Shows the loading popup, waits 300 ms, creates the viewer for the item without a
        /// navigation bar, pushes it modally, and then closes the popup.
        /// </summary>
        public async void IrGestorDocumentalVisor(GestionDocumentalItem selectedItem)
        {
            PopUpCarga.IsOpen = true;

            await Task.Delay(300);

            var pv = new GestorDocumentalVisor(selectedItem);
            NavigationPage.SetHasNavigationBar(pv, false);
            await Navigation.PushModalAsync(pv);

            PopUpCarga.IsOpen = false;
        }
    }
}
