using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.ViewModels.Planificado;
using SharpCifs.Util.Sharpen;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static FendaFen.Portable.ViewModels.Planificado.Planificado_AsignarOF_ViewModel;

namespace FendaFen.Portable.ViewModels.PerdidasViewModel
{
    /// <summary>
    /// Drives the split of one stop (item) into consecutive time ranges, each justified with its
    /// own observation. Ranges stay contiguous: each range starts where the previous one ends, and
    /// the last one ends at FechaLimite.
    /// </summary>
    public class MultiPerdidaViewModel : BaseModel
    {
        #region Commands

        public ICommand CabrirPopUpObservaciones
        {
            get
            {
                // A new page is built every time the command runs, always for the single item this
                // view model was created with.
                return new Command<TimelineItem>(
                    execute: (TimelineItem timeStamp) =>
                    {
                        AsignarPerdidas asignarObservaciones = new AsignarPerdidas(new ObservableCollection<ItemAsignOperacionesNew> { item },
                                                        idMaquina, multijustificacion: true,
                                                        maquinaActual: maquinaActual, tieneOperacion: tieneOperacion,
                                                        piezaAchatarrada: false);
                        // The "observacionSeleccionada" handlers write into selectedTimeStamp, so
                        // it has to point at the tapped range before that page can answer.
                        selectedTimeStamp = timeStamp;
                        NavigationPage.SetHasNavigationBar(asignarObservaciones, false);
                        Application.Current.MainPage.Navigation.PushModalAsync(asignarObservaciones, false);
                    }
                );
            }
        }

        public ICommand CcerrarPopUpObservaciones
        {
            get
            {
                return new Command(() =>
                {
                    PopUpObservacionesVisible = false;
                });
            }
        }

        public ICommand CeliminarTimestamp
        {
            get
            {
                return new Command<TimelineItem>(execute: (TimelineItem timestamp) =>
                {
                    deleteTimestamp(timestamp);
                });
            }
        }

        public ICommand CjustificarParada
        {
            get
            {
                return new Command(justifyStop);
            }
        }
        #endregion

        #region GuiProps
        public DateTime FechaLimite
        {
            get => fechaLimite;
            set
            {
                fechaLimite = value;
                OnPropertyChanged("FechaLimite");
            }
        }

        public ObservableCollection<TimelineItem> TimelinePerdidas
        {
            get => timelinePerdidas;
            set
            {
                timelinePerdidas = value;
                OnPropertyChanged("TimelinePerdidas");
            }
        }

        public bool PopUpObservacionesVisible
        {
            get => popUpObservacionesVisible;
            set
            {
                popUpObservacionesVisible = value;
                OnPropertyChanged("PopUpObservacionesVisible");
            }
        }

        /// <summary>
        /// Colección de observaciones elegibles por el usuario para asignar pérdidas.
        /// </summary>
        public ObservableCollection<ItemObservacionesTipo> Observaciones
        {
            get => observaciones;
            set
            {
                observaciones = value;
                OnPropertyChanged("Observaciones");
            }
        }
        #endregion

        #region Private & Readonly Properties, Services and Models
        private readonly AsignarParadaJustificadaService asignarParadaJustificadaService = new AsignarParadaJustificadaService();
        private readonly MultiPerdidaService multiPerdidaService = new MultiPerdidaService();

        private readonly int idMaquina;
        private readonly ItemAsignOperacionesNew item;
        private readonly bool usaGruposPerdidas;

        private TimelineItem selectedTimeStamp = new TimelineItem();
        private int idOperacionCausante = -1;
        private int modo;
        private bool justificarHastaFinProceso;
        private DatosMaquina maquinaActual;
        private bool tieneOperacion;
        private DateTime fechaLimite;
        private ObservableCollection<TimelineItem> timelinePerdidas = new ObservableCollection<TimelineItem>();
        private bool popUpObservacionesVisible;
        private ObservableCollection<ItemObservacionesTipo> observaciones;
        #endregion

        public MultiPerdidaViewModel(ItemAsignOperacionesNew item, int idMaquina, DatosMaquina maquinaActual = null, bool tieneOperacion = false)
        {
            this.item = item;
            this.idMaquina = idMaquina;
            this.maquinaActual = maquinaActual;
            this.tieneOperacion = tieneOperacion;
            // Parsed with the current culture. This end date stays fixed for the view model's
            // lifetime and closes the last range.
            FechaLimite = DateTime.Parse(item.fechafin);
            // A missing "UsaGruposDePerdidas" setting counts as false.
            usaGruposPerdidas = Application.Current.Properties.ContainsKey("UsaGruposDePerdidas") &&
               (bool)Application.Current.Properties["UsaGruposDePerdidas"];
            modo = !usaGruposPerdidas ? 1 : 0; //0 -> usa grupos de pérddidas.  1 -> solo observaciones

            // Subscriptions come first so that no message from the child pages is missed.
            // loadPopUpData is async void and returns at its first await, so Observaciones stays
            // null until the first request completes.
            subscribe2MessagingCenters();
            initTimeline();
            loadPopUpData();
        }

        /// <summary>
        /// Subscribes this view to receive updates from other parts of the Application. Such as other ViewModels and Views.
        /// </summary>
        public void subscribe2MessagingCenters()
        {

            MessagingCenter.Subscribe<AsignarMultiPerdida, DateTime>(this, "fechaFinSeleccionada", (sender, fechaSeleccionada) =>
            {
                addTimeStamp(fechaSeleccionada);
            });

            // Three subscriptions share the name "observacionSeleccionada". MessagingCenter tells
            // them apart by sender and argument type, so each source page reaches only its own
            // handler. A plain observation clears any operation on the range, while the
            // ItemPerdidaOF variants attach one and set TieneOF. All of them overwrite
            // idOperacionCausante, so the observation chosen last, for any range, is the one sent
            // with the justification.
            MessagingCenter.Subscribe<AsignarPerdidas, ItemObservacionesTipo>(this, "observacionSeleccionada", (sender, observacion) =>
            {
                selectedTimeStamp.observacion = observacion;
                PopUpObservacionesVisible = false;
                selectedTimeStamp.Operacion = null;
                selectedTimeStamp.TieneOF = false;
                idOperacionCausante = observacion.idOperacionCausante;
            });

            MessagingCenter.Subscribe<Planificado_AsignarOF_ViewModel, ItemPerdidaOF>
            (this, "observacionSeleccionada", (sender, infObservacion) =>
            {
                selectedTimeStamp.observacion = infObservacion.observacion;
                selectedTimeStamp.TieneOF = true;
                selectedTimeStamp.Operacion = infObservacion.informacionOF;
                PopUpObservacionesVisible = false;
                idOperacionCausante = infObservacion.observacion.idOperacionCausante; ;
            });

            MessagingCenter.Subscribe<AsignarPerdidas, ItemPerdidaOF>(this, "observacionSeleccionada", (sender, infObservacion) =>
            {
                selectedTimeStamp.observacion = infObservacion.observacion;
                selectedTimeStamp.TieneOF = true;
                selectedTimeStamp.Operacion = infObservacion.informacionOF;
                PopUpObservacionesVisible = false;
                idOperacionCausante = infObservacion.observacion.idOperacionCausante;
            });

            MessagingCenter.Subscribe<AsignarMultiPerdida, bool>(this, "justificarProcesoEntero", (sender, toggled) =>
            {
                justificarHastaFinProceso = toggled;
            });

            MessagingCenter.Subscribe<AsignarMultiPerdida>(this, "dispose", (sender) =>
            {
                MessagingCenter.Unsubscribe<AsignarMultiPerdida, DateTime>(this, "fechaFinSeleccionada");
                MessagingCenter.Unsubscribe<AsignarMultiPerdida>(this, "dispose");
                MessagingCenter.Unsubscribe<AsignarMultiPerdida, bool>(this, "justificarProcesoEntero");
            });
        }

        /// <summary>
        /// Load Popup data depending on the user preference.
        /// </summary>
        private async void loadPopUpData()
        {
            // With groups, the first level is requested for this machine with mode 0. Without
            // groups, id 0 and mode 1 are used.
            int idx = usaGruposPerdidas ? idMaquina : 0;
            Observaciones = await asignarParadaJustificadaService.obtenerObservaciones(idx, modo);

            //Get child observations. Each mode should return the following observations.
            int modoInicial = modo == 0 ? 1 : 2;
            foreach (var observacionPadre in Observaciones)
            {
                // The id is a string, so a non-numeric id throws here. Because this method is
                // async void, that exception is not returned to any caller.
                int idPadre = Convert.ToInt32(observacionPadre.id);
                observacionPadre.hijos = await getChildrenObservations(idPadre, modoInicial);
            }
        }

        /// <summary>
        /// Recursive method used to retrieve the following child observations. If a child observation has no children, return it.
        /// If it has children, make a recursive call to obtain the next child observations.
        /// </summary>
        /// <param name="idObservation">The observation parent id.</param>
        /// <param name="mode">Observations get method mode.</param>
        /// <returns>Returns the observations sent by the Server with each child observations.</returns>
        private async Task<ObservableCollection<ItemObservacionesTipo>> getChildrenObservations(int idObservation, int mode)
        {
            //Recursion stop codition
            if (mode == 2) // Last child observation
            {
                return await asignarParadaJustificadaService.obtenerObservaciones(idObservation, mode);
            }

            //Each iteration should return one observation followed by their children observations.
            ObservableCollection<ItemObservacionesTipo> observacionesPadre =
                   await asignarParadaJustificadaService.obtenerObservaciones(idObservation, mode);

            foreach (ItemObservacionesTipo observacionHija in observacionesPadre)
            {
                int idHija = Convert.ToInt32(observacionHija.id);
                observacionHija.hijos = await getChildrenObservations(idHija, 2);
            }

            return observacionesPadre;
        }

        /// <summary>
        /// Initializes the first timeline using data coming from the recieved Operation using dates.
        /// </summary>
        private void initTimeline()
        {
            TimelineItem primerTimeStamp = new TimelineItem()
            {
                id = 1,
                fechaInicio = DateTime.Parse(item.fechaini),
                fechaFin = FechaLimite,
            };
            TimelinePerdidas.Add(primerTimeStamp);
        }

        /// <summary>
        /// Adds a new and initializes a Timeline Item based on the DateTime Item sent as parameter.
        /// </summary>
        /// <param name="fechaSeleccionada">The date to be added to the timeline. This date is used to set the initial date for the next Timeline Item Element.</param>
        private void addTimeStamp(DateTime fechaSeleccionada)
        {
            // Selecting the limit itself adds nothing, because a new range would start and end at
            // FechaLimite.
            if (fechaSeleccionada == FechaLimite)
            {
                // No need to create a new time stamp if the start date for new element equals the timeline element end date.
                return;
            }

            // Matching is on fechaFin, so the edited range must already hold the selected date as
            // its end when the message arrives.
            int idx = findTimestampIndex(fechaSeleccionada);

            if (idx + 1 != TimelinePerdidas.Count)
            {
                // The timestamp wasn't the last element.
                updateTimeStampDates(idx);
                return;
            }

            // Example: with one range 08:00–18:00 whose end is set to 12:00, a second range
            // 12:00–18:00 with id 2 is appended.
            int lastId = TimelinePerdidas.Count + 1;

            TimelineItem nuevoTimeStamp = new TimelineItem()
            {
                id = lastId,
                fechaInicio = fechaSeleccionada,
                fechaFin = FechaLimite
            };
            TimelinePerdidas.Add(nuevoTimeStamp);
        }

        /// <summary>
        /// Finds the index where the selected date exists.
        /// </summary>
        /// <param name="selectedDate">The date to search for.</param>
        /// <returns></returns>
        private int findTimestampIndex(DateTime selectedDate)
        {
            for (int i = 0; i < TimelinePerdidas.Count; i++)
            {
                if (TimelinePerdidas[i].fechaFin == selectedDate)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Updates the timeline dates when a new timestamp is added.
        /// </summary>
        /// <param name="updatedTimestampIndex">The index where the new timestamp was added.</param>
        private void updateTimeStampDates(int updatedTimestampIndex)
        {
            TimelineItem timestampAnterior = TimelinePerdidas[updatedTimestampIndex];
            TimelineItem timestampSiguiente = TimelinePerdidas[updatedTimestampIndex + 1];
            // Keeps the ranges contiguous: the next range starts at the new end.
            timestampSiguiente.fechaInicio = timestampAnterior.fechaFin;
            // If new date added is bigger than the next item dates, remove it.
            // This works only if you add a timestamp from the last element to some element before it.
            if (timestampAnterior.fechaFin >= timestampSiguiente.fechaFin)
            {
                timestampSiguiente.fechaFin = FechaLimite;
                // A new collection is assigned so that the TimelinePerdidas setter raises a change
                // for the bound view.
                TimelinePerdidas = new ObservableCollection<TimelineItem>(TimelinePerdidas.SubList(0, updatedTimestampIndex + 2));
            }
        }

        /// <summary>
        /// Deletes the selected timestamp.
        /// </summary>
        /// <param name="timestamp">The timestamp to delete.</param>
        private void deleteTimestamp(TimelineItem timestamp)
        {
            if (timestamp is null)
            {
                return;
            }

            // Both indexes are taken before removal, while they still refer to the old positions.
            int deletedTimestampIndex = TimelinePerdidas.IndexOf(timestamp);
            int lastElementIndex = TimelinePerdidas.Count - 1;
            TimelinePerdidas.Remove(timestamp);

            // Removing the last range makes the previous one last, so it is stretched to
            // FechaLimite.
            if (deletedTimestampIndex == lastElementIndex)
            {
                TimelinePerdidas[TimelinePerdidas.Count - 1].fechaFin = FechaLimite;
                return;
            }
            // After removal, the following range has shifted into deletedTimestampIndex. It now
            // starts at the end of the range before the gap.
            TimelinePerdidas[deletedTimestampIndex].fechaInicio = TimelinePerdidas[deletedTimestampIndex - 1].fechaFin;
        }

        /// <summary>
        /// Justifies the time stamps based on the time line formated elements.
        /// </summary>
        private async void justifyStop()
        {
            // formatTimeLine is lazy. Copying its result here runs it once, filling in missing
            // observations before the list is sent.
            var items = new ObservableCollection<TimelineItem>(formatTimeLine());
            bool correcto =
                await multiPerdidaService.justificarPerdida(items,
                item.id.Replace(';', ','),  justificarHastaFinProceso, maquinaActual.idHistoricoOperaciones,
                idOperacionCausante, item.idProcesos_Tipo, maquinaActual.id);

            // On failure only an error alert is shown, and the page stays open with its ranges.
            if (!correcto )
            {
                Application.Current.MainPage.DisplayAlert(LangFile.Error, "", LangFile.Aceptar);
                return;
            }
            Application.Current.MainPage.DisplayAlert(LangFile.OperacionCorrecta, "", LangFile.Aceptar);
            var observacionesSeleccionadas = items.Select(timestamp => timestamp.observacion.titulo).ToList();

            // Reload stops and deselect.
            GlobalObject.Perdidas.CargarPerdidas(false, false);
            GlobalObject.Perdidas.Deseleccionar_Grid_Todos();
            Application.Current.MainPage.Navigation.PopModalAsync(false);

        }

        /// <summary>
        /// Format the timeline causes cleaning the nulls.
        /// </summary>
        /// <returns>Return the list of timelines formatted.</returns>
        private IEnumerable<TimelineItem> formatTimeLine()
        {
            // Ranges with no observation get a placeholder with id "-1" and idTipoPerdida "-1".
            // The item itself is changed, so the placeholder stays on the timeline after sending.
            return TimelinePerdidas.Select(timestamp =>
            {
                if (timestamp.observacion == null)
                {
                    timestamp.observacion = new ItemObservacionesTipo
                    {
                        id = "-1",
                        descripcion = "",
                        idSuperior = -1,
                        idTipoPerdida = "-1",
                        requiereExplicacion = 0,
                        tieneSubtipos = false,
                        titulo = "",
                        solicitarOperacion = false
                    };
                }
                return timestamp;
            });
        }
    }
}
