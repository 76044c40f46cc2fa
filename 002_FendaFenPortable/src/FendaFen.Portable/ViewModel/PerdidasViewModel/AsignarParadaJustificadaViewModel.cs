using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.ViewModels;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModel.PerdidasViewModel
{
    /// <summary>
    /// Observaciones de la pantalla AsignarParadaJustificada: carga las del primer nivel, baja a las hijas de la
    /// observación elegida y crea la parada justificada que la pantalla envía.
    /// </summary>
    public class AsignarParadaJustificadaViewModel : BaseModel
    {
        private readonly AsignarParadaJustificadaService asignarParadaJustificadaService = new AsignarParadaJustificadaService();
        private int modo; //0 -> grupos de pérdidas, 1 -> padres, 2 -> observaciones
        private ObservableCollection<ItemObservacionesTipo> observaciones;

        public ObservableCollection<ItemObservacionesTipo> Observaciones
        {
            get => observaciones;
            set
            {
                observaciones = value;
                OnPropertyChanged("Observaciones");
            }
        }

        public AsignarParadaJustificadaViewModel(int idMaquina)
        {
            // A missing "UsaGruposDePerdidas" property counts as false.
            bool usaGruposPerdidas = Application.Current.Properties.ContainsKey("UsaGruposDePerdidas") &&
               (bool)Application.Current.Properties["UsaGruposDePerdidas"];
            // Without loss groups the first level is skipped, and loading starts at the parents.
            modo = usaGruposPerdidas ? 0 : 1;

            // Each selection moves one level down, stopping at 2. Selecting at level 2 reloads
            // level 2 with the new id.
            MessagingCenter.Subscribe<AsignarParadaJustificada, int>(this, "perdidaSeleccionada", (sender, idObservacion) =>
            {
                if (modo < 2)
                    modo++;
                cargarObservaciones(idObservacion);
            });

            MessagingCenter.Subscribe<AsignarParadaJustificada, ParadaJustificadaRequest>(this, "crearParadaJustificada", async (sender, request) =>
            {
                // The modal page closes only when the service reports success.
                if (await asignarParadaJustificadaService.crearParadaJustificada(request))
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
            });

            // The page must send "dispose" when leaving. Until then the view model stays
            // subscribed to all three messages, including this one.
            MessagingCenter.Subscribe<AsignarParadaJustificada>(this, "dispose", (sender) =>
            {
                MessagingCenter.Unsubscribe<AsignarParadaJustificada, int>(this, "perdidaSeleccionada");
                MessagingCenter.Unsubscribe<AsignarParadaJustificada, ParadaJustificadaRequest>(this, "crearParadaJustificada");
                MessagingCenter.Unsubscribe<AsignarParadaJustificada>(this, "dispose");
            });

            // The first load uses the machine id when loss groups are used, and 0 otherwise.
            cargarObservaciones(usaGruposPerdidas ? idMaquina : 0);
        }

        private async void cargarObservaciones(int id)
        {
            Observaciones = await asignarParadaJustificadaService.obtenerObservaciones(id, modo);
        }
    }
}
