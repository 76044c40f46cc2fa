using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Home;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.MaquinasModel;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SharpCifs.Util.Sharpen;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Maquinas
{
    /// <summary>  
    ///   Creates the ViewModel class for binding with View  
    /// </summary>  
    public class MaquinasViewModel : BaseModel
    {
        //llama al servicio de obtener maquinas para que vaya al metodo para conseguir esta informacion
        private readonly MaquinasHomeService _maquinasService;
        private readonly InstalacionesService _instalacionesService;

        //array con todas las maquinas, usado para el ERP
        public MaquinasModel.MaquinaDataList maquinas;
        public MaquinasModel.MaquinaDataList maquinasTodas;

        //contador de hora servidor
        private DateTime horaServidor;

        private bool continuarTimers = false;

        private bool panelErrorAbierto = false;

        private CancellationTokenSource tokenSource;
        

        //resultados de maquinas sin datos
        public Instalacion[] resultInstalaciones;

         //items que mostrará el listView de maquinas
        private ObservableCollection<DatosHome> _Items;
        private LogService logs=new LogService();

        //lo mismo pero para las instalaciones
        private ObservableCollection<Instalacion> _ItemsInstalaciones;

        //contadores tanto en el detalle como en la pagina inicial
        private string maquinasActivasS;

        private string maquianasConfiguradasS;


        //usado en el spinner para mostrar la carga de datos
        private bool equals;

        private bool _isBusy;

        //bool por si hay que recargar las máquinas al entrar en la vista y ya se habían guardado
        private bool _isReloading;

        //bool para controlar si hay que rescatar los datos de las maquinas
        private bool cargandoMaquinas = true;
        //rellenar pie del mapa
        private ObservableCollection<MaquinasModel.CategoricalData> data;
        private string a;

        /// <summary>  
        /// Gets or sets the items.  
        /// items that the listview will show 
        /// </summary>  
        public ObservableCollection<DatosHome> Items
        {
            get => _Items;
            set
            {
                _Items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>  
        /// Gets or sets the items.  
        /// items that the listview will show for installations
        /// </summary>  
        public ObservableCollection<Instalacion> ItemsInstalaciones
        {
            get => _ItemsInstalaciones;
            set
            {
                _ItemsInstalaciones = value;
                OnPropertyChanged("ItemsInstalaciones");
            }
        }

        /// <summary>  
        /// Gets or sets the cut of maquinas activas.  
        /// Count of active machines showed in the label of the tab bar at the bottom of the screen
        /// </summary>  
        public string MaquiansActivasS
        {
            get => maquinasActivasS;
            set
            {
                maquinasActivasS = value;
                OnPropertyChanged("MaquiansActivasS");
            }
        }

        /// <summary>  
        /// Gets or sets the count of maquinas configuradas.  
        /// Count of configured machines showed in the label of the tab bar at the bottom of the screen
        /// </summary>  
        public string MaquianasConfiguradasS
        {
            get => maquianasConfiguradasS;
            set
            {
                maquianasConfiguradasS = value;
                OnPropertyChanged("MaquianasConfiguradasS");
            }
        }


        /// <summary>  
        /// Gets or sets the equals.  
        /// Used for showing the spinner while data is loading
        /// </summary>  
        public bool Equals
        {
            get => equals;
            set
            {
                equals = value;
                OnPropertyChanged("Equals");
            }
        }

        /// <summary>  
        /// Gets or sets the IsBusy.  
        /// Used for showing the spinner while data is loading  
        /// </summary>  
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>  
        /// Gets or sets the IsReloading.  
        /// Used for recharging the data of machines before entering the view
        /// </summary>  
        public bool IsReloading
        {
            get => _isReloading;
            set
            {
                _isReloading = value;
                OnPropertyChanged("IsReloading");
            }
        }

        /// <summary>  
        /// Gets or sets the categoricaldata for the map.  
        /// 
        /// </summary>  
        public ObservableCollection<MaquinasModel.CategoricalData> Data
        {
            get => data;
            set
            {
                data = value;
                OnPropertyChanged("Data");
            }
        }
        /// <summary>  
        /// Gets or sets the text that is used for text 
        /// 
        /// </summary>  
        public string A { get { return a; } set { a = value; OnPropertyChanged("A"); } }


        /// <summary>  
        /// Gets the CReloadMaquinas command that reloads all the data for maquinas 
        /// 
        /// </summary>  
        public ICommand CReloadMaquinas => new Command(() => { cargarDatos(); });



        /// <summary>  
        /// Constructor for MaquinasViewModel.  
        /// Initializes new service for machines and installations    
        /// </summary>  
        public MaquinasViewModel()
        {
            _maquinasService = new MaquinasHomeService();
            _instalacionesService = new InstalacionesService();
            // The load is started without awaiting it, so the lines below run as soon as the first
            // await inside it yields.
            cargarDatos();
            Data = GetCategoricalData(50, 50);
            // This shows the value of the first slice of the placeholder 50/50 chart, which is 50.
            A = Data[0].Value.ToString();
        }

        /// <summary>
        /// Loads machines data
        /// </summary>
        public async void cargarDatos()
        {
            // cargandoMaquinas is set first so that any running timer stops on its next tick
            // instead of starting a parallel load.
            cargandoMaquinas = true;
            IsReloading = true;
            IsBusy = true;

            await cargarMaquinasWrapper();

            // On failure the polling timer is not started and IsReloading stays true; only the
            // counter label shows the error.
            if (maquinas == null)
            {
                IsBusy = false;
                MaquiansActivasS = "Error!";
                return;
            }

            IsBusy = false;
            IsReloading = false;

            cargandoMaquinas = false;
            PonerBucleEnMarcha();

        }

        /// <summary>
        /// Wrapper to call CargarMaquinas
        /// </summary>
        private async Task cargarMaquinasWrapper()
        {
            // There are up to three attempts, with a 300 ms pause after the first two failures.
            // Only after the third failure is the connectivity alert shown.
            for (int i = 0; i < 3; i++)
            {
                if (await CargarMaquinas()) break;
                if (i != 2)
                {
                    Thread.Sleep(300);
                }
                else
                {
                    comprobarConexion();
                }
            }
        }
        /// <summary>
        /// Checks internet connectivity
        /// </summary>  
        private async void comprobarConexion()
        {
            try
            {
                // This flag pauses timer reloads while the alert is open. It is cleared on both
                // the normal path and the exception path, after the alert is dismissed.
                panelErrorAbierto = true;
                string conectividadStr = "";
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // This probes port 80 of the API host with a 5000 ms timeout, only when the
                    // device reports internet access.
                    bool isReachable = await CrossConnectivity.Current.IsRemoteReachable(GlobalObject.UserData.mainPath, 80, 5000);
                    conectividadStr = "Status, se puede conectar con la API: " + isReachable;

                }
                else
                {
                    conectividadStr = "No Internet";
                }
                //error al cargar datos

                logs.log("turnos", "Error al cargar las maquinas!!");
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta + " " + conectividadStr, LangFile.Aceptar);
                panelErrorAbierto = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorRespuesta + " Error: " + ex.Message, LangFile.Aceptar);
                panelErrorAbierto = false;
            }
        }
        /// <summary>
        /// Method that fills the donunt chart used in a machine
        /// </summary>  
        private static ObservableCollection<MaquinasModel.CategoricalData> GetCategoricalData(int v1, int v2)
        {
            return new ObservableCollection<MaquinasModel.CategoricalData>
            {
                new MaquinasModel.CategoricalData { Category = "Ejecucion", Value = v1 },
                new MaquinasModel.CategoricalData { Category = "Empty", Value = v2 }
            };
        }

        /// <summary>
        /// starts the timer to recharge again the data
        /// </summary>
        public async void onAppearing()
        {
            IsBusy = true;
            continuarTimers = true;
            await cargarMaquinasWrapper();
            PonerBucleEnMarcha();
            IsBusy = false;
        }

        /// <summary>
        /// Removes the timer to recharge again the data
        /// </summary>
        public void onDisappearing()
        {
            IsBusy = false;
            continuarTimers = false;
            tokenSource?.Cancel();
        }

        /// <summary>
        /// creates the timer to recharge again the data
        /// </summary>
        public void PonerBucleEnMarcha()
        {
            // Each call creates a new token source, and onDisappearing cancels only the latest
            // one. The timer callback notices the cancellation on its next tick and returns false,
            // which stops Device.StartTimer.
            tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // Returning false ends this timer for good. Whoever set cargandoMaquinas must call
                // PonerBucleEnMarcha again; cargarDatos and onAppearing do so after loading.
                if (!continuarTimers || cargandoMaquinas)
                {
                    //si hay que parar los timers o ya se estan cargando las maquinas desde la interfaz, cancelamos este timer
                    return false;
                }

                // Returning true keeps the timer alive without reloading, so polling resumes by
                // itself once the connectivity alert is dismissed.
                if (panelErrorAbierto)
                {
                    //si hay un error, detenemos los timers de las maquinas hasta que se cierre el popup de conectividad detectada
                    return true;
                }

                // The local server clock is advanced by the timer period between loads. The next
                // successful CargarMaquinas overwrites it with the server value.
                horaServidor = horaServidor.AddSeconds(10);

                cargarMaquinasWrapper();

                // The timer keeps ticking every 10 s only while the view is shown.
                return continuarTimers;
            });
        }

        /// <summary>
        /// it fills the machines and installations with the data loaded in CargarMaquinas()
        /// </summary>
        private void EjecutarDatosBucle()
        {
            try
            {

                // A new collection replaces the old one, so the list is rebuilt from scratch on
                // every load, with installations first and machines after.
                Items = new ObservableCollection<DatosHome>();

                foreach (Instalacion instalacion in resultInstalaciones)
                {
                    DatosHome v = new DatosHome();
                    v.refreshed = true;
                    v.tieneHistorico_Procesos = instalacion.tieneHistorico_Procesos;
                    if (v.tieneHistorico_Procesos)
                    {
                        v.tipo_maquina = 13;
                    }
                    else
                    {
                        v.tipo_maquina = 14;
                    }
                    v.nombre = instalacion.nombre;
                    v.esInstalacion = true;
                    v.id = instalacion.id;

                    // Installations get empty strings so that these bound labels show blank text
                    // rather than null.
                    v._OF = "";
                    v.Cliente = "";
                    v.Pieza = "";
                    v.Parte = "";
                    v.Operacion = "";
                    v.hechasCantidad = "";
                    v.hechasCantidad = "";
                    v.Operario = "";
                    v.textoMantenimiento = "";
                    Items.Add(v);
                }
                for (int i = 0; i < maquinas.data.Count; i++)
                {
                    DatosHome vi = new DatosHome();
                    vi.refreshed = true;
                    vi.esInstalacion = false;
                    vi.Cliente = maquinas.data[i].Cliente;
                    vi.control = maquinas.data[i].control;
                    vi.finalizado = maquinas.data[i].finalizado;
                    vi.automatico = maquinas.data[i].automatico;
                    vi.guardadaEnApp = maquinas.data[i].guardadaEnApp;
                    vi.id = maquinas.data[i].id;
                    vi.idERP = maquinas.data[i].idERP;
                    vi.imagen = maquinas.data[i].imagen;
                    vi.inicioPrograma = maquinas.data[i].inicioPrograma;
                    vi.horaServidor = maquinas.data[i].horaServidor;
                    vi.ip = maquinas.data[i].ip;
                    vi.lineaPrograma = maquinas.data[i].lineaPrograma;
                    vi.marca = maquinas.data[i].marca;
                    vi.nombre = maquinas.data[i].nombre;
                    vi.puestoOffline = maquinas.data[i].puestoOffline;
                    vi.nombreHerramienta = maquinas.data[i].nombreHerramienta;
                    vi.nombrePrograma = maquinas.data[i].nombrePrograma;
                    vi.numSerie = maquinas.data[i].numSerie;
                    // Long texts are cut to 32 characters plus "...", so a 40-character operation
                    // becomes 35 characters. A null operation passes through unchanged, because
                    // the null-conditional length comparison is false.
                    if (maquinas.data[i].Operacion?.Length > 32)
                    {
                        vi.Operacion = maquinas.data[i].Operacion.Substring(0, 32) + "...";
                    }
                    else
                    {
                        vi.Operacion = maquinas.data[i].Operacion;
                    }

                    vi.Operario = maquinas.data[i].Operario;
                    vi.ordenModelo = maquinas.data[i].ordenModelo;
                    vi.Parte = maquinas.data[i].Parte;
                    if (maquinas.data[i].Pieza?.Length > 32)
                    {
                        vi.Pieza = maquinas.data[i].Pieza.Substring(0, 32) + "...";
                    }
                    else
                    {
                        vi.Pieza = maquinas.data[i].Pieza;
                    }
                    vi.idPieza = maquinas.data[i].idPieza;
                    vi.puerto = maquinas.data[i].puerto;
                    // Only an empty string gets the localized "no pending maintenance" text; null
                    // is copied as it is.
                    if (maquinas.data[i].textoMantenimiento != "")
                    {
                        vi.textoMantenimiento = maquinas.data[i].textoMantenimiento;
                    }
                    else
                    {
                        vi.textoMantenimiento = LangFile.NoMantenimientosPendientes;
                    }
                    vi.idMantenimiento = maquinas.data[i].idMantenimiento;
                    vi.textoPrograma = maquinas.data[i].textoPrograma;
                    vi.tieneImagen = maquinas.data[i].tieneImagen;
                    vi.imagenestado = maquinas.data[i].imagenestado;
                    vi.excesoTemperatura = maquinas.data[i].excesoTemperatura;
                    vi.estadoNombre = maquinas.data[i].estadoNombre;

                    vi.ejecucionChartVisible = maquinas.data[i].ejecucionChartVisible;
                    vi.paradaChartVisible = maquinas.data[i].paradaChartVisible;
                    vi.preparacionChartVisible = maquinas.data[i].preparacionChartVisible;
                    vi.mantenimientoChartVisible =
                        maquinas.data[i].mantenimientoChartVisible;
                    vi.alarmaChartVisible = maquinas.data[i].alarmaChartVisible;
                    vi.apagadoChartVisible = maquinas.data[i].apagadoChartVisible;

                    vi.idProcesos_Tipo = maquinas.data[i].idProcesos_Tipo;
                    vi.idProceso = maquinas.data[i].idProceso;
                    vi.asignarOperaciones_hmi = maquinas.data[i].asignarOperaciones_hmi;
                    vi.preparacion_hmi = maquinas.data[i].preparacion_hmi;
                    vi.mantenimiento_hmi = maquinas.data[i].mantenimiento_hmi;
                    vi.roturaHerramienta_hmi = maquinas.data[i].roturaHerramienta_hmi;
                    vi.cambioPlaca_hmi = maquinas.data[i].cambioPlaca_hmi;
                    vi.perdidas_hmi = maquinas.data[i].perdidas_hmi;
                    vi.usa_Lotes = maquinas.data[i].usa_Lotes;
                    vi.solicitar_Lote = maquinas.data[i].solicitar_Lote;
                    vi.solicitar_Colada = maquinas.data[i].solicitar_Colada;
                    vi.solicitar_N_Serie = maquinas.data[i].solicitar_N_Serie;
                    vi.cantidad = maquinas.data[i].cantidad;
                    // vi.cantidad is forced to at least 1 because it is the divisor used for the
                    // per-piece times below. The raw maquinas.data[i].cantidad, still possibly 0,
                    // is what the pieces/hour estimate and the "hechas/cantidad" text use.
                    if (maquinas.data[i].cantidad == 0)
                    {
                        vi.cantidad = 1; //fix para que no salga division por cero
                    }
                    vi.hechas = maquinas.data[i].hechas;
                    // The done/quantity text is left blank when there is no order, which is marked
                    // by "-" or an empty string.
                    if (maquinas.data[i]._OF == "-" || maquinas.data[i]._OF == "")
                    {
                        vi.hechasCantidad = "";
                    }
                    else
                    {
                        vi.hechasCantidad = maquinas.data[i].hechas + "/" + maquinas.data[i].cantidad;
                    }
                    vi.operacionCalidad = maquinas.data[i].operacionCalidad;
                    vi.idOperacion_Tipo = maquinas.data[i].idOperacion_Tipo;
                    vi.numValoresCalidad = maquinas.data[i].numValoresCalidad;
                    vi.numValoresGuardadosCalidad = maquinas.data[i].numValoresGuardadosCalidad;
                    vi.numValoresValidadosCalidad = maquinas.data[i].numValoresValidadosCalidad;
                    vi.tipo_maquina = maquinas.data[i].tipo_maquina;
                    vi.tRestanteCalidadFormato =
                        formatoHHmmSS(maquinas.data[i].tRestanteCalidad);
                    vi.piezas_hora = maquinas.data[i].piezas_hora;
                    // Seconds are converted to hours. Below 0.1 h (360 s) the estimate is 0. For
                    // example, 50 pieces in 7200 s gives 2 h and 25 pieces/h.
                    double tiempoEstimado = maquinas.data[i].tiempoEstimadoSegundos / 3600d;
                    if (tiempoEstimado < 0.1)
                    {
                        vi.piezas_horaEstimado = 0;
                    }
                    else
                    {
                        vi.piezas_horaEstimado = (int)Math.Floor(maquinas.data[i].cantidad / tiempoEstimado);
                    }
                    // This rounds to two decimals, so 12.3456 becomes 12.35.
                    vi.eurosHora = Math.Round(maquinas.data[i].piezas_hora * maquinas.data[i].coste * 100) / 100;
                    vi.eurosHoraEstimado = Math.Round(vi.piezas_horaEstimado * maquinas.data[i].coste * 100) / 100;
                    vi.porcentaje_euros_horaFormato = maquinas.data[i].porcentaje_euros_hora.ToString() + "%";
                    vi.idHistoricoOperaciones = maquinas.data[i].idHistoricoOperaciones;
                    vi._OF = maquinas.data[i]._OF;
                    // A machine has no active operation when the operation is null, empty or "-",
                    // or when the job is finished. In that case, placeholder times are shown
                    // instead of charts.
                    if (string.IsNullOrEmpty(maquinas.data[i].Operacion) || maquinas.data[i].Operacion.Equals("-") || maquinas.data[i].finalizado)
                    {
                        vi.hasOperacion = false;
                    }
                    else
                    {
                        vi.hasOperacion = true;
                    }
                    if (vi.hasOperacion)
                    {
                        vi.tiempoEstimado = formatoHHmmSS(maquinas.data[i].tiempoEstimadoSegundos);
                        vi.tiempoPredictivo = formatoHHmmSS(maquinas.data[i].tiempoPredictivoSegundos);
                        vi.tiempoEstimadoPieza = formatoHHmmSS(maquinas.data[i].tiempoEstimadoSegundos / vi.cantidad);
                        vi.tiempoPredictivoPieza = formatoHHmmSS(maquinas.data[i].tiempoPredictivoSegundos / vi.cantidad);

                        // The order matters: the batch step sets tiempoLoteSegundos and
                        // tiempoLoteFormato, which the piece step reads, and the piece step sets
                        // tiempoPiezaSegundos, which the cycle step reads.
                        vi = cargarGraficosTiemposLote(vi);
                        vi = cargarGraficosTiemposPieza(vi);
                        vi = calcularTiempoCicloYFin(vi);

                    }
                    else
                    {
                        vi = establecerLosTiempos(vi);
                    }

                    Items.Add(vi);


                }

                //limpiamos los items que han venido en null del log
                Items = new ObservableCollection<DatosHome>(Items.Where(item => item.refreshed));
            }
            catch (Exception e)
            {
                // On an exception, Items keeps the rows added before the failure.
                Console.WriteLine(e.Message);
            }
        }
          
        /// <summary>
        /// Method that fills the donunt chart used in a machine calculating batch times
        /// </summary>  
        public DatosHome cargarGraficosTiemposLote(DatosHome maquinaActual)
        {
            maquinaActual = calcularTiempoLote(maquinaActual);

            // This gives the batch progress as a percentage of the estimated batch time, capped at
            // 100. For example, 1800 s of 3600 s gives 50.
            double valorGrafico = calcularPorcentaje(maquinaActual.tiempoLoteSegundos, 100, maquinaActual.tiempoEstimadoSegundos, 1, true);

            maquinaActual.porcentajeLote = valorGrafico.ToString() + "%";

            // The two slices always add up to 100.
            maquinaActual.dataGraficoLote = GetCategoricalDataLote(Convert.ToInt32(valorGrafico), 100 - Convert.ToInt32(valorGrafico));

            return maquinaActual;
        }

        /// <summary>
        /// Method that calculates batch time from timestamps
        /// </summary>  
        private DatosHome calcularTiempoLote(DatosHome maquinaActual)
        {
            // The batch time is the absolute gap between program start and server time, plus the
            // accumulated operation seconds. For example, a start at 10:00:00, a server time of
            // 10:30:00 and 600 accumulated seconds give 2400 s. DateTime.Parse uses the current
            // culture, and it throws if either string does not parse.
            int tiempoLote = (int)(Math.Abs((DateTime.Parse(maquinaActual.inicioPrograma) - DateTime.Parse(maquinaActual.horaServidor)).TotalSeconds)) + maquinaActual.tiempoAcumuladoOperacion;//segundos
            // Hours are not wrapped at 24, so 90000 s gives "25:00:00".
            string tiempoFormato = hanPasadoTiempo(DateTime.Parse(maquinaActual.inicioPrograma), DateTime.Parse(maquinaActual.horaServidor), maquinaActual.tiempoAcumuladoOperacion);
            maquinaActual.tiempoLoteSegundos = tiempoLote;
            maquinaActual.tiempoLoteFormato = tiempoFormato;
            maquinaActual = calcularDesviacion(tiempoLote, maquinaActual);
            return maquinaActual;
        }

        /// <summary>
        /// Method that fills the donunt chart used in a machine calculating unit times
        /// </summary>  
        public DatosHome cargarGraficosTiemposPieza(DatosHome maquinaActual)
        {
            // When no piece is done yet, the current piece has taken the whole batch time.
            if (maquinaActual.hechas == 0)
            {
                //si no ha hecho ninguna?
                maquinaActual.tiempoPiezaFormato = maquinaActual.tiempoLoteFormato;
                maquinaActual.tiempoPiezaSegundos = maquinaActual.tiempoLoteSegundos;

            }
            else if ((maquinaActual.horaFinUltimaPieza != "-1") && (maquinaActual.horaFinUltimaPieza != null))
            {
                long tiempoInicioLote1 = (DateTime.Parse(maquinaActual.horaFinUltimaPieza)).GetTime();
                // The timestamp difference is divided by 1000 to get seconds, and the absolute
                // value is then used.
                double Diferencia1 = Math.Floor((double)((DateTime.Parse(maquinaActual.horaServidor).GetTime() - tiempoInicioLote1) / 1000));
                maquinaActual.tiempoPiezaSegundos = (int)Math.Abs(Diferencia1);
                maquinaActual.tiempoPiezaFormato = formatoHHmmSS((int)Math.Abs(Diferencia1));
            }
            else
            {
                maquinaActual.tiempoPiezaFormato = maquinaActual.tiempoLoteFormato;
            }

            int tiempoPiezaSegundos;
            // The piece time is parsed back from its text, so seconds are dropped. For example,
            // "01:30:45" becomes 90 min, or 5400 s. A "d" in the text selects the day-format
            // parser, because formatoHHmmSS never produces a "d".
            if (maquinaActual.tiempoPiezaFormato.Contains("d"))
            {
                tiempoPiezaSegundos = tiempoFormatoDiasAMinutos(maquinaActual.tiempoPiezaFormato) * 60;
            }
            else
            {
                tiempoPiezaSegundos = tiempoFormatoHorasAMinutos(maquinaActual.tiempoPiezaFormato) * 60;
            }
            //porcentaje pieza
            int valorGrafico = (int)calcularPorcentaje(tiempoPiezaSegundos, 100, (int)Math.Floor((double)maquinaActual.tiempoEstimadoSegundos / (double)maquinaActual.cantidad), 1, true);
            maquinaActual.porcentajePieza = valorGrafico.ToString() + "%";

            maquinaActual.dataGraficoPieza = GetCategoricalDataLote(Convert.ToInt32(valorGrafico), 100 - Convert.ToInt32(valorGrafico));

            return maquinaActual;

        }

        /// <summary>
        /// Method that calculates unit time from timestamps
        /// </summary>  
        public DatosHome calcularTiempoCicloYFin(DatosHome maquinaActual)
        {
            int tiempoCicloSegundos;

            if (maquinaActual.hechas > 0)
            {
                if ((maquinaActual.horaFinUltimaPieza != "-1") && (maquinaActual.horaFinUltimaPieza != null))
                {
                    // When the end of the last piece is known, the cycle is the batch time divided
                    // by pieces done; for example, 3600 s and 10 pieces give 360 s. Otherwise the
                    // running piece's time is taken out first.
                    tiempoCicloSegundos = (int)(maquinaActual.tiempoLoteSegundos / maquinaActual.hechas);
                    maquinaActual.tiempoCiclo = formatoHHmmSS(tiempoCicloSegundos);
                }
                else
                {
                    tiempoCicloSegundos = (int)((maquinaActual.tiempoLoteSegundos - maquinaActual.tiempoPiezaSegundos) / maquinaActual.hechas);
                    maquinaActual.tiempoCiclo = formatoHHmmSS(tiempoCicloSegundos);
                }
            }
            else
            {
                tiempoCicloSegundos = maquinaActual.tiempoPiezaSegundos;
                maquinaActual.tiempoCiclo = maquinaActual.tiempoPiezaFormato;
            }

            int tiempoEstimadoEnSegundos = tiempoCicloSegundos;
            // cantidad is at least 1 at this point when called from EjecutarDatosBucle.
            if (maquinaActual.cantidad != 0)
            {
                tiempoEstimadoEnSegundos = maquinaActual.tiempoEstimadoSegundos / maquinaActual.cantidad;
            }

            // A positive deviation means the cycle took longer than the estimate and is shown with
            // "-". For example, a cycle of 400 s against an estimate of 360 s gives "-00:00:40".
            // The value is negated before formatting because formatoHHmmSS only pads non-negative
            // parts correctly.
            int desvioEnSegundos = tiempoCicloSegundos - tiempoEstimadoEnSegundos;
            if (desvioEnSegundos > 0)
            {
                maquinaActual.desvioCiclo = "-" + formatoHHmmSS(desvioEnSegundos);
            }
            else
            {
                maquinaActual.desvioCiclo = "+" + formatoHHmmSS(-desvioEnSegundos);
            }
            return maquinaActual;
        }

        /// <summary>
        /// Method that calculates percentage
        /// </summary>  
        private double calcularPorcentaje(int valor, int sobre, int de, int decimales, bool limitado)
        {
            double valorGrafico = 0;
            if (de != 0)
            {
                double multiplicador = Math.Pow(10, decimales);
                double calculo = (valor * sobre * multiplicador) / de;
                calculo = Math.Round(calculo);
                if ((calculo > sobre * multiplicador) && limitado) calculo = sobre * multiplicador;
                valorGrafico = Math.Round(calculo / multiplicador);
            }
            else if ((valor > 0) && (limitado)) valorGrafico = sobre;
            else if (!limitado) valorGrafico = -1;

            if (valorGrafico < 0)
            {
                valorGrafico = 0;
            }
            return valorGrafico;
        }

        /// <summary>
        /// Method that calculates delta days
        /// </summary>  
        private double hanPasadoDias(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            // This counts whole days, floored. For example, 90000 s gives 1.
            return Math.Floor((Math.Abs((ahora - fechaOrig).TotalSeconds) + tiempo) / 86400);
        }

        /// <summary>
        /// Method that calculates delta time  
        /// </summary>  
        private string hanPasadoTiempo(DateTime fechaOrig, DateTime ahora, int tiempo)
        {
            string tiempoConsumido = "";
            double tiempoConsumidoSegundos = Math.Abs((fechaOrig - ahora).TotalSeconds) + tiempo;
            int horas = ((int)Math.Floor(tiempoConsumidoSegundos / 3600));
            double esto = (tiempoConsumidoSegundos - (horas * 3600));
            // For example, 3725 s gives hours 1, minutes 2 and seconds 5, which becomes
            // "01:02:05".
            int minutos = ((int)Math.Floor(esto / 60)) % 60;
            int segundos = (int)(Math.Floor(esto - (minutos * 60))) % 60;

            if (horas < 10)
            {
                tiempoConsumido = tiempoConsumido + "0" + horas;
            }
            else tiempoConsumido += horas;
            tiempoConsumido += ":";
            if (minutos < 10)
            {
                tiempoConsumido = tiempoConsumido + "0" + minutos;
            }
            else tiempoConsumido += minutos;

            tiempoConsumido += ":";

            if (segundos < 10)
            {
                tiempoConsumido = tiempoConsumido + "0" + segundos;
            }
            else tiempoConsumido += segundos;

            return tiempoConsumido;
        }

        /// <summary>
        /// Method that calculates deviation  
        /// </summary>  
        private DatosHome calcularDesviacion(int tiempo, DatosHome maquinaActual)
        {
            // This is estimate minus elapsed, so finishing under the estimate is shown with "-".
            // For example, an estimate of 3600 s and 3000 s elapsed gives "-00:10:00"; 4000 s
            // elapsed gives "+00:06:40".
            int desvio = Convert.ToInt32(maquinaActual.tiempoEstimadoSegundos) - tiempo;
            if (desvio > 0)
            {
                maquinaActual.desvioLote = "-" + formatoHHmmSS(desvio);
            }
            else
            {
                maquinaActual.desvioLote = "+" + formatoHHmmSS(-desvio);
            }
            return maquinaActual;
        }

        /// <summary>
        /// Method that converts days to minutes  
        /// </summary>  
        private int tiempoFormatoDiasAMinutos(string tiempo)
        {
            // For example, "2d 05h" gives 2*1440 + 5*60 = 3180 min. When the text contains ":",
            // the hours are read from the third space-separated token instead. Any other shape
            // throws from Convert or the indexer.
            var split = tiempo.Split(' ');
            int dias = Convert.ToInt32(split[0].Replace("d", "")) * 24 * 60;
            int horas = 0;
            if (tiempo.Contains(":"))
            {
                horas = Convert.ToInt32(split[2].Split(':')[0]) * 60;
            }
            else
            {
                horas = Convert.ToInt32(split[1].Replace("h", "")) * 60;
            }
            return dias + horas;
        }

        /// <summary>
        /// Method that converts hours and minutes to minutes  
        /// </summary> 
        private int tiempoFormatoHorasAMinutos(string tiempo)
        {
            // This expects "HH:mm" or longer and ignores seconds. For example, "01:30:45" gives
            // 90.
            var split = tiempo.Split(':');
            int horas = Convert.ToInt32(split[0]) * 60; int minutos = Convert.ToInt32(split[1]);
            return horas + minutos;
        }

        /// <summary>
        ///  Puts on the labels the time used for the donnut graphics when machines aren't operating   
        /// </summary> 
        private DatosHome establecerLosTiempos(DatosHome maquinaActual)
        {
            maquinaActual.porcentajePieza = "-";
            maquinaActual.dataGraficoPieza = GetCategoricalDataLote(0, 100);
            maquinaActual.tiempoPiezaFormato = "--:--:--";
            maquinaActual.porcentajeLote = "-";
            maquinaActual.dataGraficoLote = GetCategoricalDataLote(0, 100);
            maquinaActual.tiempoLoteFormato = "--:--:--";
            maquinaActual.desvioLote = "--:--:--";
            maquinaActual.tiempoEstimado = "--:--:--";
            maquinaActual.tiempoPredictivo = "--:--:--";
            maquinaActual.tiempoEstimadoPieza = "--:--:--";
            maquinaActual.tiempoPredictivoPieza = "--:--:--";
            maquinaActual.tiempoCiclo = "--:--:--";
            // This is the zero deviation shown when there is no active operation.
            maquinaActual.desvioCiclo = "+00:00:00";
            return maquinaActual;
        }

        /// <summary>
        /// Method that fills the donunt chart used in a machine
        /// </summary>  
        private static ObservableCollection<MaquinasModel.CategoricalData> GetCategoricalDataLote(int v1, int v2)
        {
            return new ObservableCollection<MaquinasModel.CategoricalData>
            {
                new MaquinasModel.CategoricalData { Category = "Ejecucion", Value = v1 },
                new MaquinasModel.CategoricalData { Category = "Empty", Value = v2 }
            };
        }

        
        /// <summary>
        /// Connects to the /getEstadoMaquinas Node method sending the list of maquinas configured previously obtained in the login process
        /// Creates an item list of machines to show in the list
        /// </summary>  
        private async Task<bool> CargarMaquinas()
        {
            Stopwatch swCargarMaquinas = Stopwatch.StartNew(); 
            cargandoMaquinas = true;

            MaquinasModel.cargarMaquinasResponse response = await _maquinasService.cargarMaquinas();

            // A null response is turned into an empty one, so the single check below covers both a
            // null response and missing lists.
            response = response ?? new MaquinasModel.cargarMaquinasResponse(null, null);
            if (response.maquinas == null || response.maquinasTodas == null)
            {
                // The flag is cleared on failure so that the polling timer is not left stopped by
                // a load that never finished.
                cargandoMaquinas = false;
                return false;
            }

            maquinas = response.maquinas;
            maquinasTodas = response.maquinasTodas;
            // The list is walked from the end because entries are removed with RemoveAt inside the
            // loop; going backwards keeps the indices still to visit valid. A machine stays only
            // if its id is in idMaquinasL, the permission at the same index of permisosMaquinasL
            // is non-zero, and it is active, so those two lists must stay aligned index by index.
            for (int i = maquinas.data.Count - 1; i >= 0; i--)
            {

                maquinas.data[i].guardadaEnApp = true;

                if (maquinas.data[i].tiempoEjecucion == null)
                {
                    maquinas.data[i].tiempoEjecucion = "-";
                }
                // This is assigned before the entry may be removed, and because the loop runs
                // backwards the value left at the end comes from index 0 of the original list.
                horaServidor = Conversiones.stringToDate(maquinas.data[i].horaServidor);
                bool cAux = false;

                for (int j = 0; j < GlobalObject.UserData.idMaquinasL.Count; j++)
                {
                    if (GlobalObject.UserData.idMaquinasL[j].Equals(maquinas.data[i].id))
                    {
                        cAux = true;

                        //control de permisos
                        if (GlobalObject.UserData.permisosMaquinasL[j] == 0 || maquinas.data[i].activa == false)
                        {
                            maquinas.data.RemoveAt(i);
                            // Leaving the inner loop here keeps the removed index from being read
                            // again and skips the second RemoveAt below, since cAux is already
                            // true.
                            break;
                        }
                    }

                }
                if (!cAux)
                {
                    //si no ha encontrado la maquina la borra del listado de maquinas a mostrar
                    maquinas.data.RemoveAt(i);
                }
            }
            resultInstalaciones = await _instalacionesService.getInstalacionesAll();

            // The flag is cleared before building the items. cargarPerdidas must run before
            // EjecutarDatosBucle so that the sinJustificar flags are already set when the rows are
            // copied.
            cargandoMaquinas = false;
            await cargarPerdidas();
            
            EjecutarDatosBucle();

            swCargarMaquinas.Stop();

            return true;

        }

        public async Task TareasEnEjecucionYParadas(List<itemFichajeMaquinas> listaFichajes, List<int> indicesListaFichajes, bool Justificar_paradas_app, string nombre = "")
        {
            await _maquinasService.TareasEnEjecucionYParadas(listaFichajes, indicesListaFichajes, Justificar_paradas_app, nombre);
        }


        /// <summary>
        /// /// Loads TimeStopped Justified by the user before and costs of lost time
        /// </summary> 
        private async Task cargarPerdidas()
        {
            Stopwatch swCargarPerdidas = Stopwatch.StartNew(); ;
            try
            {
                // The request reuses the authorization header of the shared client so that it
                // carries the logged-in token. The HttpClient is disposed when the using block
                // ends.
                var getCierreTurnoURI = GlobalObject.UserData.mainPath + "XamarinApp/estadoPerdidasMaquinas";
                using (var httpClient = new HttpClient())
                {
                    //esta linea obtiene el token del cliente ya con las credenciales validas
                    httpClient.DefaultRequestHeaders.Authorization = GlobalObject.client.DefaultRequestHeaders.Authorization;

                    var response = await httpClient.GetAsync(getCierreTurnoURI);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = Webservices.getTempJsonWithNulls(await response.Content.ReadAsStringAsync());
                        var maquinasAJustificar = JsonConvert.DeserializeObject<List<MaquinaAJustificar>>(json);
                        //Esto lo hago para que se muevan en una, si no es muy lento y se cuelga la aplicacion
                        List<MaquinaModel.MaquinaData> maquinasAuxControl = new List<MaquinaModel.MaquinaData>(maquinas.data);

                        //recorrida del array
                        foreach (var maquinaActiva in maquinasAuxControl)
                        {
                            // A machine that is absent from the response is marked as not needing
                            // justification. If an idMaquina appears more than once, the first
                            // match wins.
                            MaquinaAJustificar resultadoMaquina = maquinasAJustificar.FirstOrDefault(maquinaAJustificar => maquinaAJustificar.idMaquina == maquinaActiva.id);
                            if (resultadoMaquina == null)
                            {
                                maquinaActiva.sinJustificar = false;
                                continue;
                            }
                            maquinaActiva.sinJustificar = resultadoMaquina.justificar;
                        }
                        //dejar la lista global de maquinas igual que la lista auxiliar
                        maquinas.data = new List<MaquinaModel.MaquinaData>(maquinasAuxControl);

                        swCargarPerdidas.Stop();
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// pone a 0 el valor del string que pasa a la cadena formateada
        /// </summary>
        private string addZero(int number)
        {
            // Only a single character is padded, so a negative single digit such as "-5" stays
            // unpadded.
            if (number.ToString().Length == 1)
            {
                return "0" + number.ToString();
            }
            else
            {
                return number.ToString();
            }
        }
        /// <summary>
        /// saca una cadena (HH:mm:ss) a partir de los segundos que le pasan
        /// </summary>
        private string formatoHHmmSS(int segundos)
        {
            int total = segundos;

            // Hours are not capped, so 90061 s gives "25:01:01". Negative input gives negative
            // parts, which is why callers negate before formatting.
            int hora = total / 3600;
            int minuto = (total - hora * 3600) / 60;
            int segundo = total - (hora * 3600 + minuto * 60);

            return addZero(hora) + ":" + addZero(minuto) + ":" + addZero(segundo);
        }

        private string formatoDHH(int segundos)
        {
            int total = segundos;

            // For example, 93600 s gives "1d 02h".
            int dia = total / 86400;
            int hora = (total - dia * 86400) / 3600;

            return dia.ToString() + "d " + addZero(hora) + "h";
        }

    }

}
