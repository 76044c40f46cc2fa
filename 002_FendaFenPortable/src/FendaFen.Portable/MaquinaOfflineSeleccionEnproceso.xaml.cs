/*
 * Lists the processes the server reports as assigned to one machine and opens the MaquinaOffline
 * page for a chosen process or for a blank job. CargarProcesos posts the machine id, fills the
 * grid and, for a machine that is not multipuesto, decides on its first load alone: no process, or
 * a first process marked parado, leads to Nueva_Clicked, otherwise Seleccionar_Proceso takes
 * data[0]. Both paths write job fields into the shared maquinaActual before pushing MaquinaOffline
 * modally. On later loads of a non-multipuesto machine the top modal page is popped instead. An
 * Unauthorized reply refreshes access and repeats the request.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaquinaOfflineSeleccionEnproceso : ContentPage
    {
       

        MaquinaData maquinaActual;
        /// <summary>
        /// Cleared by the first OnAppearing; the constructor has already loaded the list, so only
        /// later appearances reload it.
        /// </summary>
        bool primeraVez = true;
        /// <summary>
        /// True until the first successful load of a non-multipuesto machine; after that, loads pop
        /// the modal page instead of opening MaquinaOffline.
        /// </summary>
        bool irDirectoAOffline = true;
        public MaquinaOfflineSeleccionEnproceso(MaquinaData maq)
        {
            InitializeComponent();
            
            // Keeps this page in a static slot of GlobalObject.
            GlobalObject.MaquinaOfflineSeleccionEnproceso = this;
            maquinaActual = maq;
            CargarProcesos();
        }
      
        protected override void OnAppearing()
        {
            if (!primeraVez)
            {
                CargarProcesos();
            }
            primeraVez = false;
        }

        public async void CargarProcesos()
        {
            string url = GlobalObject.UserData.mainPath + "XamarinApp/Get_procesosAsignadosMaquina";

            // The server filters by machine; the id travels as text inside a JSON body.
            idMaquinaClass _idMaquina = new idMaquinaClass(maquinaActual.id.ToString());
            var jsonString = JsonConvert.SerializeObject(_idMaquina);
            StringContent content = new StringContent(jsonString);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(url, content);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var json = await response.Content.ReadAsStringAsync();
                    ProcesosAsignadosMaquinaOfflineList o = JsonConvert.DeserializeObject<ProcesosAsignadosMaquinaOfflineList>(Webservices.getTempJson(json));

                    gridOperacionesAsignadas.ItemsSource = o.data;
                    gridOperacionesAsignadas.Commands.Add(new ProcesosAsignadosMaquinaOfflineDataGrid());

                    // Only a single-station machine skips the list, and only on the first load.
                    if (irDirectoAOffline && !maquinaActual.multipuesto)
                    {
                        irDirectoAOffline = false;
                        // An empty list or a stopped first process means there is no job to
                        // resume, so a blank job opens.
                        if (o.data.Count == 0)
                        {
                            this.Nueva_Clicked(null, null);
                            return;
                        }
                        else if (o.data[0].parado == true)
                        {
                            this.Nueva_Clicked(null, null);
                            return;
                        }
                        else
                        {
                            // Otherwise the first row is taken as the running process, for example
                            // data[0] with parado false.
                            Seleccionar_Proceso(o.data[0]);
                        }
                        return;
                    }
                    else if (!irDirectoAOffline && !maquinaActual.multipuesto)
                    {
                        irDirectoAOffline = false;
                        // Reached on reloads after the first; the popped page is whichever modal
                        // page is on top, and the pop is not awaited.
                        Application.Current.MainPage.Navigation.PopModalAsync(false);
                    }
                }
                catch (Exception ex)
                {

                    // Any failure while reading or parsing, including a null data list, is only
                    // logged.
                    Console.WriteLine("No carga piezas en produccion." + ex.Message);
                }

            }
            else if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                // Retries the whole load only if the refresh succeeds; other failed replies leave
                // the grid as it was.
                if (GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    CargarProcesos();
                }
            }
        }

        public async void Seleccionar_Proceso(ProcesosAsignadosMaquinaOffline selectedProc)
        {
            // The process fields are written onto maquinaActual before the request, so
            // MaquinaOffline receives them even if the info request fails.
            maquinaActual._OF = selectedProc.refOF;
            maquinaActual.Cliente = selectedProc.cliente;
            maquinaActual.Pieza = selectedProc.pieza;
            maquinaActual.Parte = selectedProc.parte;
            maquinaActual.Operacion = selectedProc.operacion;
            maquinaActual.Operario = GlobalObject.UserData.Nombre;
            // idHistorico_Procesos must be integer text; int.Parse throws otherwise, before any
            // request is made.
            maquinaActual.idProceso = int.Parse(selectedProc.idHistorico_Procesos);

            string url = GlobalObject.UserData.mainPath + "XamarinApp/Get_InfoProcesoEnCurso";
            string idProceso = selectedProc.idHistorico_Procesos.ToString();
            OFRequestClass ofRequest = new OFRequestClass(maquinaActual.id.ToString(), idProceso);
            var jsonString = JsonConvert.SerializeObject(ofRequest);
            StringContent content = new StringContent(jsonString);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await GlobalObject.BypassPostAsync(url, content);
            // Starts as an empty response so that every failure still opens the page with a blank
            // OF.
            OFsResponse selectedOF = new OFsResponse();
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var json = await response.Content.ReadAsStringAsync();
                    listadOF o = JsonConvert.DeserializeObject<listadOF>(Webservices.getTempJson(json));
                    if(o.data.Count > 0)
                    {
                        // Only the first OF of the reply is used.
                        selectedOF = o.data[0];
                    }                    
                }
                catch (Exception)
                {
                    selectedOF = new OFsResponse();
                }

            }
            else if (response.ReasonPhrase.Equals("Unauthorized"))
            {
                if (GlobalObject.GestionUsuarios.RefreshAccess())
                {
                    // The retry repeats the field writes and opens the page itself, so this call
                    // must stop here; if the refresh fails, the page opens with the empty OF.
                    Seleccionar_Proceso(selectedProc);
                    return;
                }
            }

            var mpo = new MaquinaOffline(maquinaActual, selectedOF);
            NavigationPage.SetHasNavigationBar(mpo, false);
            await this.Navigation.PushModalAsync(mpo, false);

        }

        public void Nueva_Clicked(object sender, EventArgs args)
        {

            // Dashes fill the job fields and idProceso is -1 when no process is selected; the
            // operator name is still set.
            maquinaActual._OF = "-";
            maquinaActual.Cliente = "-";
            maquinaActual.Pieza = "-";
            maquinaActual.Parte = "-";
            maquinaActual.Operacion = "-";
            maquinaActual.Operario = GlobalObject.UserData.Nombre;
            maquinaActual.idProceso = -1;
            var mpo = new MaquinaOffline(maquinaActual, new OFsResponse());
            NavigationPage.SetHasNavigationBar(mpo, false);
            // Not awaited, so the method returns before the push finishes.
            this.Navigation.PushModalAsync(mpo, false);
        }

        public void setMaquinaActual(MaquinaData maq)
        {
            // Later field writes go to the new instance, not to maq.
            this.maquinaActual = new MaquinaData(maq);
        }

        public void Back(object sender, EventArgs args)
        {
            // The pop is posted to the main thread, where navigation calls run.
            Device.BeginInvokeOnMainThread(async () => {
                // code to run on the main thread
                await Navigation.PopAsync().ConfigureAwait(true);
            });
        }
    }
}
