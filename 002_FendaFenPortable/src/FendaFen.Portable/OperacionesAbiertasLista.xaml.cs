/*
 * Shows, as a modal page, the open operations of a set of machines handed in by the caller, and
 * keeps that list current while the user closes them. Each "operacionCerrada" message from
 * FinalizarPararOperacion triggers a new service query built from the machine ids still listed.
 * The list is then redrawn, or the page closes itself when nothing is left open, and with
 * cerrarSesion set it also ends the whole session. Tapping an item opens FinalizarPararOperacion
 * modally for that operation.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using FendaFen.Portable.Services.MaquinasService;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperacionesAbiertasLista : ContentPage
    {
        public ObservableCollection<OperacionesAbiertas> listaOperacionesAbiertasItemsSource;
        private OperacionesService _operacionesService;
        bool cerrarSesion;
        public OperacionesAbiertasLista(ObservableCollection<OperacionesAbiertas> operacionesAbiertas, bool cerrarSesion = false)
        {
            InitializeComponent();

            MessagingCenterSubscribe();

            _operacionesService = new OperacionesService();

            listaOperacionesAbiertasItemsSource = new ObservableCollection<OperacionesAbiertas>();
            // Replaces the collection made just above, so the list works on the caller's own
            // collection instance.
            listaOperacionesAbiertasItemsSource = operacionesAbiertas;
            operacionesAbiertasLista.ItemsSource = listaOperacionesAbiertasItemsSource;

            this.cerrarSesion = cerrarSesion;

        }

        public async Task MessagingCenterSubscribe()
        {
            // The handler does not await the refresh; errors are handled inside
            // GetOperacionesAbiertas.
            MessagingCenter.Subscribe<FinalizarPararOperacion, int>(this, "operacionCerrada", (sender, args) =>
            {
                GetOperacionesAbiertas();

            });

        }

        public async Task GetOperacionesAbiertas()
        {
            try
            {
                // Sends the machine ids as one comma-separated string, e.g. machines 3 and 7 give
                // "3,7"; after a refresh only machines that still had open operations are asked
                // about.
                var idMaquinas = string.Join(",", listaOperacionesAbiertasItemsSource.Select(f => f.idMaquina).ToList());

                ObservableCollection<OperacionesAbiertas> operacionesAbiertas = await _operacionesService.TieneOperacionesAbiertas(idMaquinas);
                
                if (operacionesAbiertas.Count() == 0)
                {
                    // The "volviendoAtras" message is sent only on iOS, before the page is popped.
                    if (Device.RuntimePlatform == "iOS")
                        MessagingCenter.Send(this, "volviendoAtras");

                    // Drops the subscription before leaving so later closings elsewhere do not
                    // reload this page.
                    MessagingCenter.Unsubscribe<FinalizarPararOperacion, int>(this, "operacionCerrada");
                    Application.Current.MainPage.Navigation.PopModalAsync();

                    if (cerrarSesion)
                        GlobalObject.Maquinas.CerrarSesionTotal();

                    return;
                }

                // The new result replaces the collection, so ItemsSource must be reassigned for
                // the list to show it.
                listaOperacionesAbiertasItemsSource = operacionesAbiertas;
                operacionesAbiertasLista.ItemsSource = listaOperacionesAbiertasItemsSource;

            }
            catch (Exception ex)
            {
                // On failure the error is only written out and the list keeps its previous items.
                Console.WriteLine(ex.ToString());

            }
        }

        public void Back(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == "iOS")
                MessagingCenter.Send(this, "volviendoAtras");

            MessagingCenter.Unsubscribe<FinalizarPararOperacion, int>(this, "operacionCerrada");
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public void Click_Operacion(object sender, EventArgs args)
        {
            if (operacionesAbiertasLista.SelectedItems.Count() > 0)
            {
                // Only the first selected item is opened, even if several are selected.
                OperacionesAbiertas operacion = (OperacionesAbiertas)operacionesAbiertasLista.SelectedItems[0];

                var finalizarPararOperacionPage = new FinalizarPararOperacion(new DatosMaquina {
                    id = operacion.idMaquina,
                    idOperacion = operacion.idOperacion,
                    idProceso = operacion.idHP,
                    idHistoricoOperaciones = operacion.idHO,
                    numeroSerieHP = operacion.numSerie,
                    idProcesos_Tipo = operacion.idProcesosTipo
                }, true, false, false, false);
                NavigationPage.SetHasNavigationBar(finalizarPararOperacionPage, true);
                // The push is not awaited, so this handler returns before the new page is shown.
                Application.Current.MainPage.Navigation.PushModalAsync(finalizarPararOperacionPage);
            }

    
        }

    }
}
