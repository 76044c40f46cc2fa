/*
 * Backs the undifferentiated OF assignment screen. The constructor starts loading the piece
 * summary for the selected operation into bindable properties. It then subscribes to
 * MessagingCenter messages sent by AsignarOFIndiferida. An "asignarOFIndiferida" message carries a
 * partly filled request, which is completed from the selected OF, machine, operator and batch
 * data, posted, and on success closes two modal pages. A "dispose" message removes both
 * subscriptions, so the page must send it or the handlers stay registered.
 */
using System;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFIndiferidaRequest;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.AsignarOFIndiferido
{
    public class AsignarOFIndiferidoViewModel : BaseModel
    {
        private readonly AsignarOFIndiferidoService asignarOFIndiferidoService;

        private readonly OFsResponse OFSeleccionada;
        private readonly DatosMaquinaAsignarOF maquinaActual;
        private readonly string idHistoricoProcesos;

        private readonly string colada;
        private readonly string lote;
        /// <summary>
        /// nSerie is not readonly because handleAsingarOFIndiferida may derive it from colada and
        /// lote.
        /// </summary>
        private string nSerie;

        private int piezasAProducir;
        public int PiezasAProducir { get => piezasAProducir;
            set { piezasAProducir = value; OnPropertyChanged("PiezasAProducir"); }
        }
        private int piezasHechas;
        public int PiezasHechas
        {
            get => piezasHechas;
            set { piezasHechas = value; OnPropertyChanged("PiezasHechas"); }
        }
        private int piezasRestantes;
        public int PiezasRestantes
        {
            get => piezasRestantes;
            set { piezasRestantes = value; OnPropertyChanged("PiezasRestantes"); }
        }
        private bool noSeriado;
        public bool NoSeriado
        {
            get => noSeriado;
            set { noSeriado = value; OnPropertyChanged("NoSeriado"); }
        }

        /// <summary>
        /// cargarDatos is async void and not awaited, so the subscriptions are active before the
        /// piece counts arrive. Bound properties show their defaults until then.
        /// </summary>
        public AsignarOFIndiferidoViewModel(OFsResponse OFSeleccionada, string idHistoricoProcesos , DatosMaquinaAsignarOF maquinaActual,string colada,string lote, string nSerie)
        {
            asignarOFIndiferidoService = new AsignarOFIndiferidoService();
            this.OFSeleccionada = OFSeleccionada;
            this.maquinaActual = maquinaActual;
            this.idHistoricoProcesos = idHistoricoProcesos;
            this.colada = colada;
            this.lote = lote;
            this.nSerie = nSerie;
            cargarDatos();
            subscribe2MessageCenters();
        }
        async private void cargarDatos()
        {
            // idOperacion is converted with Convert.ToInt32, so a non-numeric value throws here,
            // inside an async void method.
            var resumenPiezas = await asignarOFIndiferidoService.getResumenPiezas(Convert.ToInt32(OFSeleccionada.idOperacion));
            // An empty summary leaves all counts at 0 and NoSeriado at its default false, skipping
            // the setting check below.
            if(resumenPiezas.Count == 0) { 
                return;
            }
            PiezasHechas = resumenPiezas[0];
            PiezasAProducir = resumenPiezas [1]; 
            PiezasRestantes = resumenPiezas [2];
            NoSeriado = false;
            // NoSeriado becomes true only when the key exists and parses to false. A missing key
            // keeps it false, and a non-boolean value makes Boolean.Parse throw.
            if (Application.Current.Properties.ContainsKey("pedirColadaLote"))
            {
                if (!Boolean.Parse(Application.Current.Properties["pedirColadaLote"].ToString()))
                {
                    NoSeriado = true;
                }
            }
        }
        private void subscribe2MessageCenters()
        {
            // Only messages whose sender type is AsignarOFIndiferida reach these handlers.
            MessagingCenter.Subscribe<AsignarOFIndiferida, AsignarOFIndiferidaRequest>(this, "asignarOFIndiferida", (sender, args) =>
            {
                handleAsingarOFIndiferida(args);
            });
            MessagingCenter.Subscribe<AsignarOFIndiferida>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });
        }
        private void unsubscribeFromMessaginCenters()
        {
            MessagingCenter.Unsubscribe<AsignarOFIndiferida, AsignarOFIndiferidaRequest>(this, "asignarOFIndiferida");
            MessagingCenter.Unsubscribe<AsignarOFIndiferida>(this, "dispose");
        }

        async private void handleAsingarOFIndiferida(AsignarOFIndiferidaRequest request)
        {
            // A serial is composed only when both colada and lote are non-empty and no serial was
            // given. For example, "C1" and "L7" give "C1_L7". The result persists in the field for
            // later submissions.
            if (!((string.IsNullOrEmpty(colada)) || (string.IsNullOrEmpty(lote))) && string.IsNullOrEmpty(nSerie))
            {
                nSerie = colada + "_" + lote;
            }
            // Validation happens before any field is filled or any request is sent.
            if(request.fechaFin < request.fechaInicio)
            {
                _ = Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.fechaFinMenor, LangFile.Aceptar);
                return;
            }
            // These assignments overwrite whatever the sender put in these fields, so the view
            // model's state always wins.
            request.idOperacion = OFSeleccionada.idOperacion;
            request.idPlanificado = OFSeleccionada.id.ToString();
            request.idMaquina = maquinaActual.id.ToString();
            request.numoperario = GlobalObject.UserData.numOperario.ToString();
            request.idHistoricoProcesos = idHistoricoProcesos;
            request.idProcesoTipo = 1;
            request.idMantenimiento = 0;
            request.idPlanificadoLargo = -1;
            // Null batch values are sent as empty strings rather than JSON nulls.
            request.colada = colada ?? "";
            request.lote = lote ?? "";
            request.nserie = nSerie ?? "";
            request.offline = maquinaActual.puestoOffline;

            if (! await asignarOFIndiferidoService.asignarOFIndiferida(request))
            {
                // The service may already have shown its own alert on an exception, so the user
                // can see two dialogs.
                _ = Application.Current.MainPage.DisplayAlert(LangFile.Error, "", LangFile.Aceptar);
            }else
            {
                _ = Application.Current.MainPage.DisplayAlert(LangFile.Exito, "", LangFile.Aceptar);
                // Two modal pages are popped without animation, so this assumes at least two
                // modals are stacked above the main page.
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
            }
        }
    }
}
