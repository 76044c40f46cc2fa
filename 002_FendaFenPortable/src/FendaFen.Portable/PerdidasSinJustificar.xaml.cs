/*
 * Shows, as a modal page, the machines that still have unjustified losses, listing only items
 * whose justificar flag is set. When a Perdidas page sends "cargarPerdidas", the page asks
 * PerdidasService again about the machines it currently lists and keeps only those still flagged.
 * Once none remain, it unsubscribes and closes itself, then either asks about open operations or
 * sends "cerrarTurno" with the machine ids, optionally ending the whole session. Tapping a machine
 * opens a Perdidas page built from the selected item, and Back unsubscribes and closes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerdidasSinJustificar : ContentPage
    {
        /// <summary>
        /// Current list; its machine ids drive each refresh query, so it is replaced whenever the
        /// list shrinks.
        /// </summary>
        public listadAsignOperacionesNew listaPerdidasSinJustificarItemsSource;
        private PerdidasService _perdidasService;
        bool tieneOperacionesAbiertas;
        bool cerrarSesion;
        /// <summary>
        /// When cerrarSesion is true, a successful close-out also calls
        /// GlobalObject.Maquinas.CerrarSesionTotal, and the flag is passed on to
        /// OperacionesAbiertasLista.
        /// </summary>
        public PerdidasSinJustificar(listadAsignOperacionesNew perdidasSinJustificar, bool tieneOperacionesAbiertas, bool cerrarSesion = false)
        {
            InitializeComponent();

            MessagingCenterSubscribe();
            _perdidasService = new PerdidasService();
            listaPerdidasSinJustificarItemsSource = perdidasSinJustificar;
            // Deferred LINQ query: only entries with justificar set are shown.
            PerdidasSinJustificarLista.ItemsSource = listaPerdidasSinJustificarItemsSource.data.Where(f => f.justificar);
            this.tieneOperacionesAbiertas = tieneOperacionesAbiertas;
            this.cerrarSesion = cerrarSesion;
        }

        public async Task MessagingCenterSubscribe()
        {
            // Both closing paths unsubscribe this page before popping it, so later messages no
            // longer trigger a refresh.
            MessagingCenter.Subscribe<Perdidas, int>(this, "cargarPerdidas", (sender, args) =>
            {
                // Not awaited; GetPerdidasSinJustificar catches its own exceptions.
                GetPerdidasSinJustificar();
            });
        }
        public async Task GetPerdidasSinJustificar()
        {
            try
            {
                //Comparar que las máquinas que tenía en el listado siguen sin perdidas justificadas.
                string idsMaquina = String.Join(",", listaPerdidasSinJustificarItemsSource.data.Select(f => f.idMaquina).ToList());
                // Ids are comma-joined for the service, e.g. machines 3 and 7 give "3,7".
                listadAsignOperacionesNew perdidasSinJustificar = await _perdidasService.TienePerdidasSinJustificar(idsMaquina);

                //De las máquinas en las que sigo a la espera de justificar quiero mantener mis máquinas sin justificar y añadirle las nuevas.
                listadAsignOperacionesNew nuevoPerdidasSinJustificar = new listadAsignOperacionesNew();

                // Parses the same ids back; an empty list splits into one empty string, which
                // int.Parse rejects, ending in the catch block.
                var idmaquinasList = Array.ConvertAll(idsMaquina.Split(','), int.Parse).ToList();

                //Analizo si es alguna de las máquinas que estaba en espera de justificar
                foreach (int idMaquina in idmaquinasList)
                {
                    //Si esta en mi lista de máquinas sin justificar mantengo mi info guardada.
                    if (perdidasSinJustificar.data.FirstOrDefault(f => f.idMaquina == idMaquina && f.justificar) != null)
                    {
                        // Keeps the first flagged entry per original machine and drops machines
                        // the service adds, e.g. listed 3,7 with 7 and 9 flagged keeps only 7.
                        nuevoPerdidasSinJustificar.data.Add(
                            perdidasSinJustificar.data.FirstOrDefault(f => f.idMaquina == idMaquina && f.justificar));
                    }
                }

                perdidasSinJustificar = nuevoPerdidasSinJustificar;

                // No flagged machine left: every loss in this list has been justified.
                if(perdidasSinJustificar.data.Where(f => f.justificar).Count() == 0)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        MessagingCenter.Send(this, "volviendoAtras");
                    }

                    MessagingCenter.Unsubscribe<Perdidas, int>(this, "cargarPerdidas");
                    // The pop is not awaited, so the following steps run while the page closes.
                    Application.Current.MainPage.Navigation.PopModalAsync();

                    // Casting the property throws if the key is absent, which lands in the catch
                    // block.
                    if (tieneOperacionesAbiertas && (bool)Application.Current.Properties["cerrarSesion_pararOperacion"])
                    {
                        PreguntarOperacionesAbiertas(idsMaquina);
                    }
                    else
                    {
                        MessagingCenter.Send(this, "cerrarTurno", idsMaquina);

                        if (cerrarSesion)
                            GlobalObject.Maquinas.CerrarSesionTotal();
                    }
                }
                else
                {
                    // Some machines are still unjustified, so the shown list shrinks to them.
                    listaPerdidasSinJustificarItemsSource = perdidasSinJustificar;

                    PerdidasSinJustificarLista.ItemsSource = listaPerdidasSinJustificarItemsSource.data.Where(f => f.justificar);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        public async Task PreguntarOperacionesAbiertas(string idsMaquina)
        {
            // DisplayAlert returns true for Si; choosing No skips the open-operations window and
            // closes the shift directly.
            if (!await Application.Current.MainPage.DisplayAlert(Idiomas.LangFile.Aviso, Idiomas.LangFile.AvisoOperaciones, Idiomas.LangFile.Si, Idiomas.LangFile.No))
            {
                MessagingCenter.Send(this, "cerrarTurno", idsMaquina);
            } else
            {
                //Ventana para finalizar operaciones
                if (tieneOperacionesAbiertas)
                {
                    // Loads the open operations for the same machine ids before pushing the window
                    // that finalizes them.
                    OperacionesAbiertasLista operacionesAbiertasLista = new OperacionesAbiertasLista(await new OperacionesService().TieneOperacionesAbiertas(idsMaquina), cerrarSesion);
                    NavigationPage.SetHasNavigationBar(operacionesAbiertasLista, true);

                    await Application.Current.MainPage.Navigation.PushModalAsync(operacionesAbiertasLista);
                }
            }
        }

        /// <summary>
        /// Default arguments let this run both as a XAML event handler and from code.
        /// </summary>
        public void Back(object sender = null, EventArgs args = null)
        {
            MessagingCenter.Unsubscribe<Perdidas, int>(this, "cargarPerdidas");
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }

            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public void Click_Maquina(object sender = null, EventArgs args = null)
        {
            // With nothing selected the tap does nothing; otherwise only the first selected item
            // is used.
            if (PerdidasSinJustificarLista.SelectedItems.Count() > 0)
            {
                var perdidaMaquina = (ItemAsignOperacionesNew)PerdidasSinJustificarLista.SelectedItems[0];

                // Copies the selected item's fields into a DatosMaquina with idProceso fixed at
                // -1.
                Perdidas perdida = new Perdidas(new DatosMaquina { id = perdidaMaquina.idMaquina, nombre = perdidaMaquina.nombre_Maquina,
                    idProceso = -1, puestoOffline = perdidaMaquina.puestoOffline, multipuesto = perdidaMaquina.multipuesto,
                    escaneoPegatina_hmi = perdidaMaquina.escaneoPegatina_hmi, numeroSerieHP = perdidaMaquina.nSerie, idOperacion = perdidaMaquina.idOperacion,
                    idHistoricoOperaciones = perdidaMaquina.idHO,idProcesos_Tipo = perdidaMaquina.idTipoProceso}, true);

                //Este código es necesario para la navegación de pagina dentro de pop up
                NavigationPage.SetHasNavigationBar(perdida, true);

                Application.Current.MainPage.Navigation.PushModalAsync(perdida);
            }
        }
    }
}
