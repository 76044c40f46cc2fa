/*
 * Backs the machines home screen by fetching the machine list and per-machine counters from the
 * services and filtering it by the user's machine permissions. Each machine becomes a display item
 * with an execution time, a progress percentage and a two-slice chart, and machines with
 * unjustified stops are flagged. cargarDatos runs the first load with up to three attempts, then
 * PonerBucleEnMarcha starts three repeating Device timers: a machine reload every 10 s, a time
 * recalculation every 120 s and a losses reload every 300 s. maquinas, Items, horaServidor and
 * TiemposMaquinas are shared by all these paths. The flags cargandoMaquinas, cargandoPerdidas,
 * panelErrorAbierto and continuarTimers keep the timers from overlapping a load, from working
 * behind an error alert and from running after the page is gone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.MaquinasModel;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable.ViewModels.Maquinas
{
    /// <summary>
    /// Inherits OnPropertyChanged from BaseModel; every bindable property below raises it on each
    /// set, even when the value does not change.
    /// </summary>
    public class MaquinasHomeViewModel : BaseModel
    {
        /// <summary>
        /// Service clients created in the constructor: the first loads the machine list, the
        /// per-machine times and the task/stop operations; the second loads the unjustified stops.
        /// </summary>
        MaquinasHomeService _maquinasService = null;
        MaquinaService _maquinaService = null;

        /// <summary>
        /// Machine list after CargarMaquinas has dropped inactive machines and machines the user
        /// may not see; the display passes read it by index. It stays null until the first
        /// successful load.
        /// </summary>
        public MaquinasModel.MaquinaDataList maquinas = null;
        /// <summary>
        /// Unfiltered list from the same response, kept as received.
        /// </summary>
        public MaquinasModel.MaquinaDataList maquinasTodas = null;
        
        /// <summary>
        /// Server clock, taken from each row's horaServidor during a load and advanced by 10 s on
        /// each short timer tick. All execution times are measured against it rather than against
        /// the device clock.
        /// </summary>
        DateTime horaServidor;

        /// <summary>
        /// continuarTimers is the run flag every timer checks; continuaEnPantalla records that the
        /// timers are already running, so PonerBucleEnMarcha does not start a second set.
        /// </summary>
        public bool continuarTimers = false;
        public bool continuaEnPantalla = false;

        /// <summary>
        /// Debug panel flag, loaded from the modoDebugg application property in onAppearing.
        /// </summary>
        bool showDebugg = false;
        public bool ShowDebugg
        {
            get => showDebugg;
            set
            {
                showDebugg = value;
                OnPropertyChanged("ShowDebugg");
            }
        }

        /// <summary>
        /// Debug log of machine load durations in seconds, newest first, with entries separated by
        /// the &amp;#10; line-break entity; it grows on every load.
        /// </summary>
        string diferenciaTiempo = "";
        public string DiferenciaTiempo
        {
            get => diferenciaTiempo;
            set
            {
                diferenciaTiempo = value;
                OnPropertyChanged("DiferenciaTiempo");
            }
        }

        /// <summary>
        /// Same kind of debug log as DiferenciaTiempo, filled by each completed losses load.
        /// </summary>
        string diferenciaBonos = "";
        public string DiferenciaBonos
        {
            get => diferenciaBonos;
            set
            {
                diferenciaBonos = value;
                OnPropertyChanged("DiferenciaBonos");
            }
        }

        /// <summary>
        /// Debug log of the 10 s timer ticks, newest first.
        /// </summary>
        string startTimer = "";
        public string StartTimer
        {
            get => startTimer;
            set
            {
                startTimer = value;
                OnPropertyChanged("StartTimer");
            }
        }

        /// <summary>
        /// Set while the connection error alert is on screen; the timers keep ticking but skip
        /// their work until it is cleared.
        /// </summary>
        bool panelErrorAbierto = false;
        /// <summary>
        /// Replaced on every PonerBucleEnMarcha call and cancelled in onDisappearing.
        /// </summary>
        CancellationTokenSource tokenSource;
        /// <summary>
        /// Display items bound to the list; each pass replaces the whole collection instead of
        /// editing it in place.
        /// </summary>
        ObservableCollection<MaquinaModel.MaquinaData> _Items;

        public ObservableCollection<MaquinaModel.MaquinaData> Items
        {
            get { return _Items; }
            set
            {
                _Items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Set to "Error!" when the first load leaves maquinas null.
        /// </summary>
        string maquinasActivasS;
        public string MaquiansActivasS
        {
            get => maquinasActivasS;
            set
            {
                maquinasActivasS = value;
                OnPropertyChanged();
            }
        }

        string maquianasConfiguradasS;
        public string MaquianasConfiguradasS
        {
            get => maquianasConfiguradasS;
            set
            {
                maquianasConfiguradasS = value;
                OnPropertyChanged();
            }
        }

        bool equals;
        public bool Equals
        {
            get => equals;
            set
            {
                equals = value;
                OnPropertyChanged();
            }
        }

        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Machines with their sinJustificar flag from the last losses load. CargarMaquinas copies
        /// these flags onto fresh rows, so the 10 s reload keeps them between the 300 s losses
        /// loads.
        /// </summary>
        List<MaquinaModel.MaquinaData> listaPerdidas;
        public List<MaquinaModel.MaquinaData> ListaPerdidas
        {
            get => listaPerdidas;
            set
            {
                listaPerdidas = value;
                OnPropertyChanged();
            }
        }

        bool _isReloading;
        public bool IsReloading
        {
            get { return _isReloading; }
            set
            {
                _isReloading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Scroll position; EjecutarDatosBucle reassigns it to itself so bound views receive a
        /// PropertyChanged for it.
        /// </summary>
        int _posScroll;
        public int PosScroll
        {
            get { return _posScroll; }
            set
            {
                _posScroll = value;
                OnPropertyChanged("PosScroll");
            }
        }

        /// <summary>
        /// Whether to show serial numbers, read from the verNSerie application property.
        /// </summary>
        bool _ensennarNSerie;
        public bool EnsennarNSerie
        {
            get { return _ensennarNSerie; }
            set
            {
                _ensennarNSerie = value;
                OnPropertyChanged("EnsennarNSerie");
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command. Running it repeats the full cargarDatos
        /// sequence, which starts the timer loop only when none is running.
        /// </summary>
        public System.Windows.Input.ICommand CReloadMaquinas
        {
            get
            {
                return new Command(() => {
                    cargarDatos();
                });
            }
        }

        /// <summary>
        /// The counter service is used by CargarMaquinas; logs receives the error entry written by
        /// comprobarConexion.
        /// </summary>
        OperacionesService _operacionesService = new OperacionesService();
        LogService logs = new LogService();
        /// <summary>
        /// Both flags start true. A short timer tick skips reloading while cargandoMaquinas is set,
        /// and the 300 s timer skips losses until the delayed first load from
        /// cargarPerdidasPrimeraVez has finished.
        /// </summary>
        bool cargandoMaquinas = true;
        bool cargandoPerdidas = true;
        /// <summary>
        /// When false, and the other conditions in cargarDatos hold, the first load redirects
        /// straight to the machine's HMI instead of showing the list.
        /// </summary>
        bool procesarDatos = true;

        /// <summary>
        /// Reads the verNSerie setting, which must already be stored in the application properties.
        /// </summary>
        public MaquinasHomeViewModel(bool procesarDatos = true)
        {
            this.procesarDatos = procesarDatos;
            _maquinasService = new MaquinasHomeService();
            _maquinaService = new MaquinaService();
            DiferenciaTiempo = "";
            DiferenciaBonos = "";
            StartTimer = "";
            EnsennarNSerie = Convert.ToBoolean(Application.Current.Properties["verNSerie"]);
            PosScroll = 0;
        }

        /// <summary>
        /// async void, so callers continue as soon as it reaches its first await.
        /// EjecutarDatosTiempos is started without awaiting it, so that recalculation works on
        /// whatever maquinas and Items hold at that moment. The method then waits for up to three
        /// machine load attempts.
        /// </summary>
        public async void cargarDatos()
        {
            cargandoMaquinas = true;
            IsReloading = true;
            IsBusy = true;
            EjecutarDatosTiempos();
            await cargarMaquinasWrapper();

            // User type ids "0" and "1" count as responsible; the comparison is on strings.
            var esOperarioResponsable = (GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1"));

            //Si el operario tiene solo una maquina asignada y el ajuste de redirigir esta activado, y el operario no es responsable le mandamos directamente al HMI de la maquina
            if(GlobalObject.ListaFichajes.visibleLength() == 1 && Convert.ToBoolean(Application.Current.Properties["redirigirDirectamenteHMI"]) && !esOperarioResponsable && !procesarDatos)
            {
                // The page listening for this message does the navigation; on this path the list
                // is not finished and no timers are started.
                MessagingCenter.Send<MaquinasHomeViewModel>(this, "redirigirDirectamenteHMI");
            }
            else
            {
                // Still null only if no load has ever succeeded, because a failed attempt leaves
                // the previous list in place.
                if (maquinas == null)
                {
                    IsBusy = false;
                    IsReloading = false;
                    MaquiansActivasS = "Error!";
                    return;
                }
                maquinas.data = maquinas.data;
                IsBusy = false;
                IsReloading = false;
                cargandoMaquinas = false;
                // Starts the repeating timers; if they are already running it only creates a new
                // token source.
                PonerBucleEnMarcha();
            }
        }

        /// <summary>
        /// Tries CargarMaquinas up to three times. Example: failures on attempts 1 and 2 each wait
        /// 300 ms before retrying, and a failure on attempt 3 opens the connection check instead.
        /// cargandoMaquinas is cleared after every attempt so the 10 s timer can try again later.
        /// </summary>
        private async Task cargarMaquinasWrapper()
        {
            for (int i = 0; i < 3; i++)
            {
                var res = await CargarMaquinas();
                cargandoMaquinas = false;
                if (res) break;

                if(i == 2)
                {
                    // Not awaited; the alert runs on its own while this method returns.
                    comprobarConexion();
                }
                else
                {
                    // Pauses the current thread for 300 ms between attempts.
                    Thread.Sleep(300);
                }
            }
        }
        

        /// <summary>
        /// Raises panelErrorAbierto for as long as the alert is open, so the timers skip their
        /// work. With internet access it probes the API host on port 80 with a 5000 ms timeout and
        /// appends the result to the message; otherwise the message says there is no internet. The
        /// flag is cleared after the alert is dismissed, on both the normal path and the exception
        /// path.
        /// </summary>
        private async void comprobarConexion()
        {
            try
            {
                panelErrorAbierto = true;
                string aux = "";
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    var reachable = await Plugin.Connectivity.CrossConnectivity.Current.IsRemoteReachable(GlobalObject.UserData.mainPath, 80, 5000);
                    aux = "Status, se puede conectar con la API: " + reachable.ToString();
                }
                else
                {
                    aux = "No Internet";
                }
                // Logged under the turnos category before the alert is shown.
                logs.log("turnos", "Error al cargar las maquinas!!");
                IsBusy = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta + " " + aux, LangFile.Aceptar);
                panelErrorAbierto = false;
            }
            catch(Exception e)
            {
                IsBusy = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta + " Error: " + e.Message, LangFile.Aceptar);
                panelErrorAbierto = false;
            }
            
        }

        /// <summary>
        /// Builds the two slices of the progress ring: the executed share and the remainder.
        /// Negative inputs are raised to 0, so (-5, 105) gives slices 0 and 105; values above 100
        /// pass through unchanged.
        /// </summary>
        private static ObservableCollection<MaquinasModel.CategoricalData> GetCategoricalData(int v1, int v2)
        {
            if(v1 < 0)
            {
                v1 = 0;
            }
            if (v2 < 0)
            {
                v2 = 0;
            }
            return new ObservableCollection<MaquinasModel.CategoricalData>()
            {
                new MaquinasModel.CategoricalData(){Category = "Ejecucion", Value = v1},
                new MaquinasModel.CategoricalData(){Category = "Empty", Value = v2},
            };
        }

        /// <summary>
        /// continuarTimers must be true before cargarDatos runs, otherwise the timers it starts
        /// stop on their first tick. cargarDatos and cargarPerdidasPrimeraVez are async void, so
        /// the IsBusy = false at the end runs once both reach their first await, overriding the
        /// true that cargarDatos set.
        /// </summary>
        public async void onAppearing()
        {
            // The unboxing cast needs modoDebugg stored as a bool.
            ShowDebugg = (bool)Application.Current.Properties["modoDebugg"];
            IsBusy = true;

            continuarTimers = true;

            cargarDatos();
            cargarPerdidasPrimeraVez();

            IsBusy = false;
        }


        /// <summary>
        /// Clearing continuarTimers makes each timer return false on its next tick and reset
        /// continuaEnPantalla, so a later PonerBucleEnMarcha can start a fresh set.
        /// </summary>
        public void onDisappearing()
        {
            IsBusy = false;
            continuarTimers = false;
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Runs the first losses load 10 s after the page appears. Until it finishes,
        /// cargandoPerdidas stays true and the 300 s timer skips losses.
        /// </summary>
        public async void cargarPerdidasPrimeraVez()
        {
            await Task.Delay(10000);
            cargarPerdidas();
        }
        
        /// <summary>
        /// Starts three independent timers, guarded by continuaEnPantalla. Each tick follows the
        /// same rule: return false to stop once continuarTimers is false, keep ticking without work
        /// while the error alert is open, and otherwise do its work and keep running while
        /// continuarTimers is true.
        /// </summary>
        public async void PonerBucleEnMarcha()
        {
            tokenSource = new CancellationTokenSource();
            CancellationToken ct = tokenSource.Token;

            if (!continuaEnPantalla)
            {
                continuaEnPantalla = true;

                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    // Debug trace of tick times, newest first.
                    StartTimer = System.DateTime.Now.ToString() + " &#10; " + StartTimer;

                    if (!continuarTimers)
                    {
                        continuaEnPantalla = false;
                        return false;
                    }
                    else if (panelErrorAbierto)
                    {
                        return true;
                    }
                    else
                    {
                        // Moves the server clock forward by the tick length so execution times
                        // keep advancing between reloads; a successful reload then resets it from
                        // the server rows.
                        horaServidor = horaServidor.AddSeconds(10);
                        if (!cargandoMaquinas)
                        {
                            // Not awaited; the cargandoMaquinas check stops a tick from starting a
                            // second load while one is running, since CargarMaquinas sets that
                            // flag first.
                            cargarMaquinasWrapper();
                        }
                        return continuarTimers;
                    }
                });
                

                // Every 2 minutes, refetches the per-machine times and recalculates execution time
                // and progress for all items.
                Device.StartTimer(TimeSpan.FromSeconds(120), () =>
                {
                    if (!continuarTimers)
                    {
                        continuaEnPantalla = false;
                        return false;
                    }
                    else if (panelErrorAbierto)
                    {
                        return true;
                    }
                    else
                    {
                        EjecutarDatosTiempos();

                        return continuarTimers;
                    }
                });

                // Every 5 minutes, reloads the unjustified stops unless a previous losses load is
                // still running.
                Device.StartTimer(TimeSpan.FromSeconds(300), () =>
                {
                    if (!continuarTimers)
                    {
                        continuaEnPantalla = false;
                        return false;
                    }
                    else if (panelErrorAbierto)
                    {
                        return true;
                    }
                    else
                    {
                        if (!cargandoPerdidas)
                        {
                            cargarPerdidas();
                        }

                        return continuarTimers;
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds Items from maquinas.data and refreshes each item's display fields. A second
        /// pass then computes execution time and progress from the cached TiemposMaquinas. The two
        /// parts have separate try blocks, so a failure while building Items still lets the time
        /// pass run; any exception is only written to the console. The second pass indexes Items
        /// and maquinas.data with the same i, so it relies on the first pass leaving them in the
        /// same order and length.
        /// </summary>
        private async void EjecutarDatosBucle()
        {
            try
            {
                // Re-raises PropertyChanged for the scroll position and tells the page to restore
                // it, because Items is about to be replaced.
                PosScroll = PosScroll;
                MessagingCenter.Send<MaquinasHomeViewModel>(this, "recargarPosicion");
                Items = new ObservableCollection<MaquinaModel.MaquinaData>(maquinas.data);

                // Every item starts unmarked; the loop below marks those it matches as refreshed,
                // and the rest are dropped at the end.
                Items = new ObservableCollection<MaquinaModel.MaquinaData>(Items.Select((item) =>
                                                                {
                                                                    item.refreshed = false;
                                                                    return item;
                                                                }));

                for (int i = 0; i < maquinas.data.Count; i++)
                {
                    MaquinaModel.MaquinaData maquinaItem = null;
                    // Offline (mixed) stations can appear once per process, so they are matched on
                    // id and idProceso; other machines are matched on id alone.
                    if (!maquinas.data[i].puestoOffline)
                    {
                        maquinaItem = Items.FirstOrDefault(x => x.id == maquinas.data[i].id);
                    }
                    else
                    {
                        //Si es puesto mixto, cojo la maquina con su proceso
                        maquinaItem = Items.FirstOrDefault(x => x.id == maquinas.data[i].id && x.idProceso == maquinas.data[i].idProceso);
                    }

                    // When no item matches, the machine's own row becomes a new item, and its
                    // execution time and progress are computed here before it is added.
                    if (maquinaItem == null)
                    {
                        //No existe en el listado
                        maquinaItem = maquinas.data[i];
                        DateTime inicioPrograma = maquinaItem.inicioPrograma.stringToDate();
                        // Elapsed time since the program start, plus one second. Example: server
                        // 10:00:00 and start 08:59:30 give 1:00:31. A span of 1 day 2 h shows as
                        // 26:.., because days are folded into hours.
                        TimeSpan diferencia = (horaServidor - inicioPrograma).Add(new TimeSpan(0, 0, 1));
                        string tiempoEnEsteEstado = diferencia.ToString("hh\\:mm\\:ss");
                        maquinaItem.tiempoEjecucion = string.Format("{0}:{1}:{2}", diferencia.Days * 24 + diferencia.Hours, diferencia.Minutes.ToString("D2"), diferencia.Seconds.ToString("D2"));

                        // A zero estimate adds 1 s to the total, so the total used below is not 0.
                        int exsesoTEstimado = 0;
                        if (maquinaItem.tiempoEstimado != null)
                        {
                            if (TimeSpan.Parse(maquinaItem.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds == 0)
                            {
                                exsesoTEstimado = 1;
                            }
                        }


                        // Progress from counters is the larger of the manual and automatic counts
                        // over the ordered quantity; manual 30, automatic 45 and quantity 100 give
                        // 45. For a single-piece order the share of the estimate not yet used is
                        // taken instead: 150 s elapsed of 600 s gives 75.
                        double porcentaje = ((Convert.ToDouble(Math.Max(maquinaItem.contadorManualTotal, maquinaItem.contadorAutomaticoTotal)) / Convert.ToDouble(maquinaItem.cantidad)) * 100);
                        var tiempoTotalMaquina = TimeSpan.Parse(maquinaItem.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds + exsesoTEstimado;
                        if (maquinaItem.cantidad == 1 && tiempoTotalMaquina != 0)
                        {
                            porcentaje = (100 - (((TimeSpan.Parse(tiempoEnEsteEstado, CultureInfo.InvariantCulture).TotalSeconds * 100) / tiempoTotalMaquina)));
                        }

                        var graficoEjecucion = new ObservableCollection<MaquinasModel.CategoricalData>();

                        // Above 100 %, or with no operation, the ring is drawn full. This branch
                        // uses 99/1, while the time pass below uses 100/1.
                        if (porcentaje > 100 || !maquinaItem.hasOperacion)
                        {
                            graficoEjecucion = GetCategoricalData(99, 1);
                            maquinaItem.porcentaje = "99";
                        }
                        else
                        {
                            graficoEjecucion = GetCategoricalData(Convert.ToInt32(porcentaje), (100 - Convert.ToInt32(porcentaje)));
                            maquinaItem.porcentaje = Convert.ToInt32(porcentaje).ToString();
                        }
                        
                        maquinaItem.circuloEjecucionData = graficoEjecucion;

                        Items.Add(maquinaItem);
                    }
                    // Copies the latest values from the source row onto the matched item, so bound
                    // views keep the same object.
                    if (maquinaItem != null)
                    {
                        maquinaItem.refreshed = true;

                        // Client, operation and part names are cut to 20 characters for display.
                        maquinaItem.Cliente = maquinas.data[i].Cliente.Length > 20 ? maquinas.data[i].Cliente.Substring(0, 20) : maquinas.data[i].Cliente;
                        maquinaItem.control = maquinas.data[i].control;
                        maquinaItem.finalizado = maquinas.data[i].finalizado;
                        maquinaItem.automatico = maquinas.data[i].automatico;
                        maquinaItem.guardadaEnApp = maquinas.data[i].guardadaEnApp;
                        maquinaItem.id = maquinas.data[i].id;
                        maquinaItem.idERP = maquinas.data[i].idERP;
                        maquinaItem.imagen = maquinas.data[i].imagen;
                        maquinaItem.inicioPrograma = maquinas.data[i].inicioPrograma;
                        maquinaItem.horaServidor = maquinas.data[i].horaServidor;
                        maquinaItem.ip = maquinas.data[i].ip;
                        maquinaItem.lineaPrograma = maquinas.data[i].lineaPrograma;
                        maquinaItem.marca = maquinas.data[i].marca;
                        maquinaItem.nombre = maquinas.data[i].nombre;
                        maquinaItem.nombreHerramienta = maquinas.data[i].nombreHerramienta;
                        maquinaItem.nombrePrograma = maquinas.data[i].nombrePrograma;
                        maquinaItem.numSerie = maquinas.data[i].numSerie;
                        maquinaItem.Operacion = maquinas.data[i].Operacion.Length > 20 ? maquinas.data[i].Operacion.Substring(0, 20) : maquinas.data[i].Operacion;
                        maquinaItem.Operario = maquinas.data[i].Operario;
                        maquinaItem.ordenModelo = maquinas.data[i].ordenModelo;
                        maquinaItem.Parte = maquinas.data[i].Parte;
                        maquinaItem.Pieza = maquinas.data[i].Pieza.Length > 20 ? maquinas.data[i].Pieza.Substring(0, 20) : maquinas.data[i].Pieza;
                        maquinaItem.idPieza = maquinas.data[i].idPieza;
                        maquinaItem.puerto = maquinas.data[i].puerto;
                        maquinaItem.textoMantenimiento = maquinas.data[i].textoMantenimiento;
                        maquinaItem.idMantenimiento = maquinas.data[i].idMantenimiento;
                        maquinaItem.textoPrograma = maquinas.data[i].textoPrograma;

                        maquinaItem.tieneImagen = maquinas.data[i].tieneImagen;
                        maquinaItem.imagenestado = maquinas.data[i].imagenestado;
                        maquinaItem.excesoTemperatura = maquinas.data[i].excesoTemperatura;
                        maquinaItem.estadoNombre = maquinas.data[i].estadoNombre;

                        maquinaItem.ejecucionChartVisible = maquinas.data[i].ejecucionChartVisible;
                        maquinaItem.paradaChartVisible = maquinas.data[i].paradaChartVisible;
                        maquinaItem.preparacionChartVisible = maquinas.data[i].preparacionChartVisible;
                        maquinaItem.mantenimientoChartVisible = maquinas.data[i].mantenimientoChartVisible;
                        maquinaItem.alarmaChartVisible = maquinas.data[i].alarmaChartVisible;
                        maquinaItem.apagadoChartVisible = maquinas.data[i].apagadoChartVisible;

                        maquinaItem.idProcesos_Tipo = maquinas.data[i].idProcesos_Tipo;
                        maquinaItem.idProceso = maquinas.data[i].idProceso;
                        maquinaItem.asignarOperaciones_hmi = maquinas.data[i].asignarOperaciones_hmi;
                        maquinaItem.preparacion_hmi = maquinas.data[i].preparacion_hmi;
                        maquinaItem.mantenimiento_hmi = maquinas.data[i].mantenimiento_hmi;
                        maquinaItem.roturaHerramienta_hmi = maquinas.data[i].roturaHerramienta_hmi;
                        maquinaItem.cambioPlaca_hmi = maquinas.data[i].cambioPlaca_hmi;
                        maquinaItem.perdidas_hmi = maquinas.data[i].perdidas_hmi;
                        maquinaItem.usa_Lotes = maquinas.data[i].usa_Lotes;
                        maquinaItem.solicitar_Lote = maquinas.data[i].solicitar_Lote;
                        maquinaItem.solicitar_Colada = maquinas.data[i].solicitar_Colada;
                        maquinaItem.solicitar_N_Serie = maquinas.data[i].solicitar_N_Serie;
                        maquinaItem.cantidad = maquinas.data[i].cantidad;
                        maquinaItem.hechas = maquinas.data[i].hechas;
                        // Orders with no OF number ("-" or empty) show no done/quantity text;
                        // otherwise, for example, 12 done of 50 shows "12/50".
                        if (maquinas.data[i]._OF == "-" || maquinas.data[i]._OF == "")
                        {
                            maquinaItem.hechasCantidad = "";
                        }
                        else
                        {
                            maquinaItem.hechasCantidad = maquinas.data[i].hechas.ToString() + "/" + maquinas.data[i].cantidad.ToString();
                        }
                        maquinaItem.operacionCalidad = maquinas.data[i].operacionCalidad;
                        maquinaItem.idOperacion_Tipo = maquinas.data[i].idOperacion_Tipo;

                        maquinaItem.numValoresCalidad = maquinas.data[i].numValoresCalidad;
                        maquinaItem.numValoresGuardadosCalidad = maquinas.data[i].numValoresGuardadosCalidad;
                        maquinaItem.numValoresValidadosCalidad = maquinas.data[i].numValoresValidadosCalidad;
                        maquinaItem.idHistoricoOperaciones = maquinas.data[i].idHistoricoOperaciones;
                        maquinaItem._OF = maquinas.data[i]._OF;

                        // An item has an operation unless the operation text is empty or "-", or
                        // the operation is finished; without one the progress ring is drawn full.
                        if (string.IsNullOrEmpty(maquinas.data[i].Operacion) || maquinas.data[i].Operacion.Equals("-") || maquinas.data[i].finalizado)
                        {
                            maquinaItem.hasOperacion = false;
                        }
                        else
                        {
                            maquinaItem.hasOperacion = true;
                        }

                        maquinaItem.NombrePiezaEnsennar = maquinas.data[i].Pieza;
                        // The idHome_informacionPieza_DAT setting picks the part label: 2 shows
                        // the drawing number, 3 the part reference, and any other value the part
                        // name.
                        if(Convert.ToInt32(Application.Current.Properties["idHome_informacionPieza_DAT"]) == 2)
                        {
                            maquinaItem.NombrePiezaEnsennar = maquinas.data[i].numeroPlano;
                        }else if (Convert.ToInt32(Application.Current.Properties["idHome_informacionPieza_DAT"]) == 3)
                        {
                            maquinaItem.NombrePiezaEnsennar = maquinas.data[i].referenciaPieza;
                        }
                    }
                }


                // Keeps only the items matched in this pass, dropping machines that are no longer
                // in maquinas.data.
                Items = new ObservableCollection<MaquinaModel.MaquinaData>(Items.Where(item => item.refreshed));
            } catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }

            try
            {
                //Datos tiempos
                for (int i = 0; i < maquinas.data.Count; i++)
                {
                    // Uses the TiemposMaquinas cached by the last EjecutarDatosTiempos; a machine
                    // without an entry gets an empty TiempoMaquina.
                    var tiempoMaquina = TiemposMaquinas.Where(tiempo => tiempo.idMaquina == maquinas.data[i].id).FirstOrDefault();

                    if (tiempoMaquina == null)
                    {
                        tiempoMaquina = new TiempoMaquina();
                    }

                    double tiempoLote = tiempoMaquina.tiempoLote;

                    //Sacar tiempo estimado pieza rapida
                    if (!maquinas.data[i].usa_Lotes && maquinas.data[i].idOperacion > 0)
                    {
                        // A machine that does not work in batches but has an operation is measured
                        // on its last piece, and its estimate becomes per piece. Example: 3600 s
                        // for a quantity of 4 gives 0:15:00; a quantity below 1 counts as 1.
                        tiempoLote = tiempoMaquina.tiempoUltimaPieza;
                        int dividirPor = Items[i].cantidad;
                        if (dividirPor < 1)
                        {
                            dividirPor = 1;
                        }
                        TimeSpan tiempoEstimadoRapido = TimeSpan.FromSeconds(Items[i].tiempoEstimadoSegundos / dividirPor);

                        Items[i].tiempoEstimado = string.Format("{0}:{1}:{2}", tiempoEstimadoRapido.Days * 24 + tiempoEstimadoRapido.Hours, tiempoEstimadoRapido.Minutes.ToString("D2"), tiempoEstimadoRapido.Seconds.ToString("D2"));
                    }

                    // Process type 3 uses the preparation times, batch or last piece according to
                    // usa_Lotes.
                    if (Items[i].idProcesos_Tipo == 3)
                    {
                        tiempoLote = maquinas.data[i].usa_Lotes ? tiempoMaquina.tiempoLotePrep : tiempoMaquina.tiempoUltimaPiezaPrep;
                    }

                    DateTime inicioPrograma = Items[i].inicioPrograma.stringToDate();
                    TimeSpan diferencia = (horaServidor - inicioPrograma).Add(new TimeSpan(0, 0, 1));
                    string tiempoEnEsteEstado = diferencia.ToString("hh\\:mm\\:ss");
                    Items[i].tiempoEjecucion = string.Format("{0}:{1}:{2}", diferencia.Days * 24 + diferencia.Hours, diferencia.Minutes.ToString("D2"), diferencia.Seconds.ToString("D2"));

                    int exsesoTEstimado = 0;
                    if (Items[i].tiempoEstimado != null)
                    {
                        if (TimeSpan.Parse(Items[i].tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds == 0)
                        {
                            exsesoTEstimado = 1;
                        }
                    }

                    // The total expected time is the per-piece estimate, multiplied by the
                    // quantity for batch machines; for example, 0:02:00 for 50 pieces gives 6000
                    // s.
                    double tiempoTotalMaquina = Items[i].tiempoEstimado != null ? TimeSpan.Parse(Items[i].tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds : 0;

                    if (Items[i].usa_Lotes)
                    {
                        tiempoTotalMaquina = tiempoTotalMaquina * Items[i].cantidad;
                    }

                    tiempoTotalMaquina = tiempoTotalMaquina + exsesoTEstimado;

                    // For a single piece with a known total, progress is 100 -
                    // tiempoLote*100/total; 150 s against 600 s gives 75.
                    double porcentaje = ((Convert.ToDouble(Math.Max(Items[i].contadorManualTotal, Items[i].contadorAutomaticoTotal)) / Convert.ToDouble(Items[i].cantidad)) * 100);
                    if (Items[i].cantidad == 1 && tiempoTotalMaquina != 0)
                    {
                        porcentaje = (100 - ((tiempoLote * 100) /  (tiempoTotalMaquina)));
                    }

                    var graficoEjecucion = new ObservableCollection<MaquinasModel.CategoricalData>();

                    if (porcentaje > 100 || !Items[i].hasOperacion)
                    {
                        graficoEjecucion = GetCategoricalData(100, 1);
                        Items[i].porcentaje = "100";
                    }
                    else
                    {
                        // The text keeps a negative value such as -20, while the ring is clamped
                        // to 0/100. Convert.ToInt32 rounds to the nearest integer with ties to
                        // even, so 44.5 gives 44.
                        Items[i].porcentaje = Convert.ToInt32(porcentaje).ToString();

                        if (porcentaje < 0)
                        {
                            porcentaje = 0;
                        }
                        graficoEjecucion = GetCategoricalData(Convert.ToInt32(porcentaje), (100 - Convert.ToInt32(porcentaje)));
                    }

                    Items[i].circuloEjecucionData = graficoEjecucion;

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Fetches the machine list, then the counters for the active machines, and prepares each
        /// row's counter labels before filtering the list by the user's permissions. It returns
        /// false and leaves maquinas untouched when the response or either list is missing. On
        /// success it replaces maquinas and maquinasTodas, reapplies the last losses flags and runs
        /// EjecutarDatosBucle.
        /// </summary>
        private async Task<bool> CargarMaquinas()
        {
            Stopwatch swCargarMaquinas = Stopwatch.StartNew();
            cargandoMaquinas = true;

            DateTime inicio = System.DateTime.Now;
            var respuestaMaquinas = await _maquinasService.cargarMaquinas();
            var ress = respuestaMaquinas == null ? new MaquinasModel.cargarMaquinasResponse(null, null) : respuestaMaquinas;

            // Comma-separated ids of the active machines, for example "3,7"; "-1" when there are
            // none, so the counter request still gets a value.
            var idsMaquinas = "-1";
            if (ress.maquinas != null && ress.maquinas.data.Where(f => f.activa == true).Count() > 0)
            {
                idsMaquinas = string.Join(",", ress.maquinas.data.Where(f => f.activa == true).Select(f => f.id));
            }
            
            // The counter request is made even when the machine response is missing; its result is
            // only used on the success path.
            var contadoresInfo = await _operacionesService.Get_Info_Contador(idsMaquinas, "");

            DateTime fin = System.DateTime.Now;
            DiferenciaTiempo = (fin - inicio).TotalSeconds.ToString() + " &#10; " + DiferenciaTiempo;
            if (ress.maquinas == null || ress.maquinasTodas == null)
            {
                cargandoMaquinas = false;
                return false;
            }
            else
            {
                maquinas = ress.maquinas;
                maquinasTodas = ress.maquinasTodas;
                // Runs from the end because rows are removed inside the loop; removing at i leaves
                // the rows not yet visited at their indices.
                for(int i = maquinas.data.Count - 1; i >= 0; i--)
                {
                    //Le indico que la obtuvo de la API, si no, si falla le mostrará esta info!!
                    maquinas.data[i].guardadaEnApp = true;
                    if (maquinas.data[i].tiempoEjecucion == null) {
                        maquinas.data[i].tiempoEjecucion = "-";
                    }
                    maquinas.data[i].EnsennarNSerie = maquinas.data[i].solicitar_N_Serie;
                    // ensennarCantidadesTotales chooses between showing operation totals in the
                    // main label and showing shift counts with the totals in grey.
                    if (Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
                    {
                        maquinas.data[i].ensennarContadorTurnoConfirmadas = false;
                    }
                    else
                    {
                        maquinas.data[i].ensennarContadorTurnoConfirmadas = true;
                    }

                    // Counters match on machine and operation, and apply only to rows with a
                    // history record above 0.
                    var contador = contadoresInfo.FirstOrDefault(f => f.idMaquina == maquinas.data[i].id && f.idOperacion == maquinas.data[i].idOperacion);
                    if (contador != null && maquinas.data[i].idHistoricoOperaciones > 0)
                    {
                        maquinas.data[i].contadorManualTotal = contador.contadorTotalOperacionManual;
                        maquinas.data[i].contadorAutomaticoTotal = contador.contadorTotalOperacionAutomatico;

                        // Example with a manual total of 45 and quantity 100: totals mode shows
                        // "45/100"; otherwise the main label shows the shift count and the grey
                        // label "(45/100)".
                        if (Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
                        {
                            maquinas.data[i].contadorManualBlanco = contador.contadorTotalOperacionManual + "/" + maquinas.data[i].cantidad;
                            maquinas.data[i].contadorAutomaticoBlanco = contador.contadorTotalOperacionAutomatico + "/" + maquinas.data[i].cantidad;
                            maquinas.data[i].contadorAchatarradasBlanco = contador.contadorTotalOperacionManualAchatarradas.ToString();
                        }
                        else
                        {
                            maquinas.data[i].contadorManualBlanco = contador.contadorManual.ToString();
                            maquinas.data[i].contadorAutomaticoBlanco = contador.contadorAutomatico.ToString();
                            maquinas.data[i].contadorAchatarradasBlanco = contador.contadorManualAchatarradas.ToString();
                            maquinas.data[i].contadorManualGris = "(" + contador.contadorTotalOperacionManual + "/" + maquinas.data[i].cantidad + ")";
                            maquinas.data[i].contadorAutomaticoGris = "(" + contador.contadorTotalOperacionAutomatico + "/" + maquinas.data[i].cantidad + ")";
                            maquinas.data[i].contadorAchatarradasGris = "(" + contador.contadorTotalOperacionManualAchatarradas + ")";
                        }
                    }
                    else
                    {
                        // Without a history record the labels are blank; with a record but no
                        // counter data they read "0".
                        if ((maquinas.data[i].idHistoricoOperaciones <= 0))
                        {
                            maquinas.data[i].contadorManualTotal = 0;
                            maquinas.data[i].contadorAutomaticoTotal = 0;
                            maquinas.data[i].contadorManualBlanco = "";
                            maquinas.data[i].contadorAutomaticoBlanco = "";
                            maquinas.data[i].contadorManualGris = "";
                            maquinas.data[i].contadorAutomaticoGris = "";
                            maquinas.data[i].contadorAchatarradasBlanco = "";
                            maquinas.data[i].contadorAchatarradasGris = "";
                        }
                        else
                        {
                            maquinas.data[i].contadorManualTotal = 0;
                            maquinas.data[i].contadorAutomaticoTotal = 0;
                            maquinas.data[i].contadorManualBlanco = "0";
                            maquinas.data[i].contadorAutomaticoBlanco = "0";
                            maquinas.data[i].contadorManualGris = "0";
                            maquinas.data[i].contadorAutomaticoGris = "0";
                            maquinas.data[i].contadorAchatarradasBlanco = "0";
                            maquinas.data[i].contadorAchatarradasGris = "0";
                        }
                    }

                    //Si estamos ante un maxifile
                    if (maquinas.data[i].tipo_maquina == 5)
                    {
                        // Type 5 machines take their counts and labels from the confirmed and
                        // estimated values in the row itself, replacing anything set above.
                        maquinas.data[i].contadorManualTotal = Convert.ToInt32(maquinas.data[i].confirmadas);
                        maquinas.data[i].contadorAutomaticoTotal = Convert.ToInt32(maquinas.data[i].contadorEstimado);
                        maquinas.data[i].contadorManualBlanco = maquinas.data[i].confirmadasLabel;
                        maquinas.data[i].contadorAutomaticoBlanco = maquinas.data[i].contadorEstimadoLabel;
                        maquinas.data[i].contadorTotalConfirmadas = maquinas.data[i].confirmadasLabel;
                        maquinas.data[i].contadorAchatarradasBlanco = "";
                        maquinas.data[i].contadorAchatarradasGris = "";
                        maquinas.data[i].contadorManualGris = "";
                        maquinas.data[i].contadorAutomaticoGris = "";
                    }

                    //Si es un tiempo muerto
                    if (maquinas.data[i].idProcesos_Tipo == 4)
                    {
                        // Process type 4 clears every counter; it is checked after type 5, so it
                        // wins when both apply.
                        maquinas.data[i].contadorManualTotal = 0;
                        maquinas.data[i].contadorAutomaticoTotal = 0;
                        maquinas.data[i].contadorManualBlanco = "";
                        maquinas.data[i].contadorAutomaticoBlanco = "";
                        maquinas.data[i].contadorAchatarradasBlanco = "";
                        maquinas.data[i].contadorManualGris = "";
                        maquinas.data[i].contadorAutomaticoGris = "";
                        maquinas.data[i].contadorAchatarradasGris = "";
                    }

                    // Each row overwrites the server clock, so after the backward loop it holds
                    // the value from the first row, even if that row is removed below.
                    horaServidor = maquinas.data[i].horaServidor.stringToDate();

                    //Si el dispositivo tiene una maquina asignada,
                    //o el resposable permite que los operarios citados en una maquina la vean,
                    //dejo la maquina en el listado, si no la quito del listado

                    bool encontrado = false;
                    // A row stays only if its machine id is in the user's machine list with a
                    // non-zero permission and the machine is active. A matched row that fails the
                    // check is removed at once and the search stops, while rows never matched are
                    // removed after the search. encontrado keeps a row from being removed twice.
                    for(int j = 0; j < GlobalObject.UserData.idMaquinasL.Count; j++)
                    {
                        int idMaquina = GlobalObject.UserData.idMaquinasL[j];
                        if (idMaquina.Equals(maquinas.data[i].id))
                        {
                            encontrado = true;
                            //Si no ve la máquina la quito del listado!!
                            if (GlobalObject.UserData.permisosMaquinasL[j] == 0 || !maquinas.data[i].activa)
                            {
                                maquinas.data.RemoveAt(i);
                                break;
                            }
                        }
                    }

                    if (!encontrado)
                    {
                        maquinas.data.RemoveAt(i);
                    }
                }
                cargandoMaquinas = false;

                // Carries the sinJustificar flags of the last losses load over to the fresh rows.
                // For a machine with no matching row, FirstOrDefault returns null, and the empty
                // catch skips it.
                if(ListaPerdidas != null && maquinas.data.Count != 0)
                {
                    
                    foreach(MaquinaModel.MaquinaData maqPerdida in ListaPerdidas)
                    {
                        try
                        {
                            maquinas.data.FirstOrDefault(maq => maq.id == maqPerdida.id).sinJustificar = maqPerdida.sinJustificar;
                        }
                        catch
                        {

                        }
                    }
                }

                // It has no await inside, so Items is fully rebuilt before this method returns
                // true.
                EjecutarDatosBucle();
                swCargarMaquinas.Stop();
                
                return true;
            }
        }


        /// <summary>
        /// Forwards the arguments to the service unchanged.
        /// </summary>
        public async Task TareasEnEjecucionYParadas(List<itemFichajeMaquinas> listaFichajes, List<int> indicesListaFichajes, bool Justificar_paradas_app, string nombre = "")
        {
            await _maquinasService.TareasEnEjecucionYParadas(listaFichajes, indicesListaFichajes, Justificar_paradas_app, nombre);
        }

        /// <summary>
        /// Loads the stops still to be justified since the shift start and sets sinJustificar on
        /// each machine: true when a stop marked justificar exists for it, false otherwise. The
        /// flags are written on the MaquinaData objects shared with maquinas.data, then copied to
        /// ListaPerdidas and onto the matching Items. On any exception cargandoPerdidas is cleared
        /// and the duration is not logged.
        /// </summary>
        private async Task cargarPerdidas()
        {
            cargandoPerdidas = true;

            DateTime inicio = System.DateTime.Now;
            Stopwatch swCargarPerdidas = Stopwatch.StartNew();

            //Primero buscamos las asignaciones de la máquina estén o no activas, ya que si alguien se ha desfichado
            //de forma incorrecta y nadie ha fichado después en la maquina tendriamos marcada la parada como justificada

            try
            {
                DateTime fechaRealTurno = DateTime.Now;

                // The shift start comes from iniRealTurno when that key is stored; otherwise the
                // current time is used.
                if (Application.Current.Properties.ContainsKey("iniRealTurno"))
                {
                    fechaRealTurno = (DateTime)Application.Current.Properties["iniRealTurno"];
                }

                listadAsignOperacionesNew historicosJustificar = new listadAsignOperacionesNew();

                // -1 requests the stops for all machines.
                historicosJustificar = await _maquinaService.Get_paradasNoJustificadas(-1, fechaRealTurno, "");

                historicosJustificar.data = new ObservableCollection<ItemAsignOperacionesNew>(historicosJustificar.data.Where(f => f.justificar));

                // A new list holding the same objects as maquinas.data, so setting sinJustificar
                // here also changes those rows.
                var listaAuxPerdidas = new List<MaquinaModel.MaquinaData>(maquinas.data);
                
                foreach(MaquinaModel.MaquinaData maquinaActiva in listaAuxPerdidas)
                {
                    var aux = historicosJustificar.data.FirstOrDefault(maquinaAJustificar => maquinaAJustificar.idMaquina == maquinaActiva.id);
                    if (aux == null)
                    {
                        //Si no existe no hay ninguna parada por justificar
                        maquinaActiva.sinJustificar = false;
                    }
                    else
                    {
                        //Si existe miro el estado justificado que tiene
                        maquinaActiva.sinJustificar = aux.justificar;
                    }
                }

                ListaPerdidas = new List<MaquinaModel.MaquinaData>(listaAuxPerdidas);

                foreach (MaquinaModel.MaquinaData maqPerdida in ListaPerdidas)
                {
                    // A machine missing from Items makes FirstOrDefault return null, which ends
                    // the loop through the catch.
                    Items.FirstOrDefault(maq => maq.id == maqPerdida.id).sinJustificar = maqPerdida.sinJustificar;
                }

                swCargarPerdidas.Stop();
            }
            catch (Exception e)
            {
                cargandoPerdidas = false;
                return;
            }
            

            DateTime fin = System.DateTime.Now;
            // Prepends the load duration to the debug text, newest first.
            DiferenciaBonos = (fin - inicio).TotalSeconds.ToString() + " &#10; " + DiferenciaBonos;
            cargandoPerdidas = false;
        }

        /// <summary>
        /// Per-machine time data, fetched in EjecutarDatosTiempos and reused by EjecutarDatosBucle
        /// between fetches. The code here assigns the field directly, so the property's
        /// PropertyChanged is not raised.
        /// </summary>
        ObservableCollection<TiempoMaquina> TiemposMaquinas;
        public ObservableCollection<TiempoMaquina> tiemposMaquinas
        {
            get { return TiemposMaquinas; }
            set
            {
                TiemposMaquinas = value;
                OnPropertyChanged("TiemposMaquinas");
            }
        }

        /// <summary>
        /// Refetches TiemposMaquinas, then recalculates execution time, expected time and progress
        /// for every machine, with the same rules as the second pass of EjecutarDatosBucle. It
        /// reads Items[i] alongside maquinas.data[i], so both must be loaded and in the same order.
        /// Any exception, including one from a single machine, ends the loop and is written to the
        /// console.
        /// </summary>
        public async Task EjecutarDatosTiempos()
        {
            try
            {
                TiemposMaquinas = await _maquinasService.getTiemposMaquinas();

                //Datos tiempos
                for (int i = 0; i < maquinas.data.Count; i++)
                {
                    var tiempoMaquina = TiemposMaquinas.FirstOrDefault(tiempo => tiempo.idMaquina == maquinas.data[i].id) ?? new TiempoMaquina();

                    double tiempoBase = tiempoMaquina.tiempoLote;

                    //Sacar tiempo estimado pieza rapida
                    if (!maquinas.data[i].usa_Lotes && maquinas.data[i].idOperacion > 0)
                    {
                        tiempoBase = tiempoMaquina.tiempoUltimaPieza;
                        // A quantity below 1 counts as 1; 3600 s over 4 pieces gives 0:15:00.
                        int piezas = Math.Max(Items[i].cantidad, 1);
                        TimeSpan estimadoPorPieza = TimeSpan.FromSeconds(Items[i].tiempoEstimadoSegundos / piezas);
                        Items[i].tiempoEstimado = string.Format("{0}:{1}:{2}", estimadoPorPieza.Days * 24 + estimadoPorPieza.Hours, estimadoPorPieza.Minutes.ToString("D2"), estimadoPorPieza.Seconds.ToString("D2"));
                    }

                    if (Items[i].idProcesos_Tipo == 3)
                    {
                        tiempoBase = maquinas.data[i].usa_Lotes ? tiempoMaquina.tiempoLotePrep : tiempoMaquina.tiempoUltimaPiezaPrep;
                    }

                    // Same elapsed-plus-one-second rule as EjecutarDatosBucle, but the start is
                    // parsed with DateTime.Parse under the current culture rather than with
                    // stringToDate.
                    TimeSpan transcurrido = (horaServidor - DateTime.Parse(Items[i].inicioPrograma)).Add(new TimeSpan(0, 0, 1));
                    Items[i].tiempoEjecucion = string.Format("{0}:{1}:{2}", transcurrido.Days * 24 + transcurrido.Hours, transcurrido.Minutes.ToString("D2"), transcurrido.Seconds.ToString("D2"));

                    // Adds 1 s to a zero estimate so that tiempoPrevisto is not 0 below.
                    int sumaSiCero = 0;
                    if (Items[i].tiempoEstimado != null && TimeSpan.Parse(Items[i].tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds == 0)
                    {
                        sumaSiCero = 1;
                    }

                    double tiempoPrevisto = TimeSpan.Parse(Items[i].tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds;
                    if (Items[i].usa_Lotes)
                    {
                        tiempoPrevisto *= Items[i].cantidad;
                    }
                    tiempoPrevisto += sumaSiCero;

                    double avance = Convert.ToDouble(Math.Max(Items[i].contadorManualTotal, Items[i].contadorAutomaticoTotal)) / Convert.ToDouble(Items[i].cantidad) * 100;
                    if (Items[i].cantidad == 1 && tiempoPrevisto != 0)
                    {
                        // Share of the expected time not yet used; tiempoBase 150 s against 600 s
                        // gives 75.
                        avance = 100 - (tiempoBase * 100 / tiempoPrevisto);
                    }

                    ObservableCollection<MaquinasModel.CategoricalData> grafico;
                    // Above 100 %, or without an operation, the ring is full (100/1); a negative
                    // value keeps its text, but the ring is clamped to 0.
                    if (avance > 100 || !Items[i].hasOperacion)
                    {
                        grafico = GetCategoricalData(100, 1);
                        Items[i].porcentaje = "100";
                    }
                    else
                    {
                        Items[i].porcentaje = Convert.ToInt32(avance).ToString();
                        if (avance < 0)
                        {
                            avance = 0;
                        }
                        grafico = GetCategoricalData(Convert.ToInt32(avance), 100 - Convert.ToInt32(avance));
                    }

                    Items[i].circuloEjecucionData = grafico;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
