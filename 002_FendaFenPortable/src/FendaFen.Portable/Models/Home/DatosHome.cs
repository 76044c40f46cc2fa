/*
 * Holds what the home screen shows about one machine or installation, as a flat set of public
 * properties grouped by theme: identity and connection, HMI permission flags, state and which
 * state chart is visible, current operation, quantities and quality progress, lot and piece times,
 * and performance. The class has no logic of its own. MaquinaData's constructor that takes a
 * DatosHome copies each property whose name matches one of MaquinaData's and whose type fits.
 * Renaming or retyping a property here therefore silently stops it from reaching MaquinaData.
 */
using System.Collections.ObjectModel;
using CategoricalData = FendaFen.Portable.Models.MaquinasModel.MaquinasModel.CategoricalData;

namespace FendaFen.Portable.Models.Home
{
    // Una maquina o instalacion de la pantalla de inicio, con lo que se ensenna de ella.
    public class DatosHome
    {
        public int id { get; set; }
        public string nombre { get; set; }
        public string marca { get; set; }
        public string ip { get; set; }
        public int puerto { get; set; }
        public string control { get; set; }
        public int tipo_maquina { get; set; }
        public string imagen { get; set; }
        public bool tieneImagen { get; set; }
        public int ordenModelo { get; set; }
        public string idERP { get; set; }
        public bool esInstalacion { get; set; }
        public bool tieneHistorico_Procesos { get; set; }
        public bool refreshed { get; set; }
        public bool guardadaEnApp { get; set; }
        public bool puestoOffline { get; set; }
        public bool automatico { get; set; }
        public bool excesoTemperatura { get; set; }
        /// <summary>
        /// horaServidor is a string, not a DateTime. MaquinaData declares it the same way, so it
        /// passes through the name-and-type copy.
        /// </summary>
        public string horaServidor { get; set; }

        public bool asignarOperaciones_hmi { get; set; }
        public bool preparacion_hmi { get; set; }
        public bool perdidas_hmi { get; set; }
        public bool mantenimiento_hmi { get; set; }
        public bool cambioPlaca_hmi { get; set; }
        public bool roturaHerramienta_hmi { get; set; }

        public string estadoNombre { get; set; }
        public string imagenestado { get; set; }
        /// <summary>
        /// Each state chart has its own visibility flag, and nothing in this class keeps only one
        /// of them true at a time.
        /// </summary>
        public bool ejecucionChartVisible { get; set; }
        public bool paradaChartVisible { get; set; }
        public bool preparacionChartVisible { get; set; }
        public bool mantenimientoChartVisible { get; set; }
        public bool alarmaChartVisible { get; set; }
        public bool apagadoChartVisible { get; set; }
        public int idMantenimiento { get; set; }
        public string textoMantenimiento { get; set; }

        public bool hasOperacion { get; set; }
        public bool finalizado { get; set; }
        public int idProceso { get; set; }
        public int idProcesos_Tipo { get; set; }
        public int idOperacion_Tipo { get; set; }
        public int idHistoricoOperaciones { get; set; }
        /// <summary>
        /// MaquinaData uses this exact name, underscore included, and the name-based copy needs
        /// that to carry it over.
        /// </summary>
        public string _OF { get; set; }
        public string Cliente { get; set; }
        public string Pieza { get; set; }
        public int idPieza { get; set; }
        public string Parte { get; set; }
        public string Operacion { get; set; }
        public string Operario { get; set; }
        public string nombrePrograma { get; set; }
        public string textoPrograma { get; set; }
        public int lineaPrograma { get; set; }
        public string inicioPrograma { get; set; }
        public string horaFinUltimaPieza { get; set; }
        public string nombreHerramienta { get; set; }
        public string numSerie { get; set; }
        public bool usa_Lotes { get; set; }
        public bool solicitar_N_Serie { get; set; }
        public bool solicitar_Colada { get; set; }
        public bool solicitar_Lote { get; set; }

        public int cantidad { get; set; }
        /// <summary>
        /// hechas is a double while cantidad is an int. MaquinaData declares cantidad, hechas and
        /// hechasCantidad with the same types, so all three are copied.
        /// </summary>
        public double hechas { get; set; }
        public string hechasCantidad { get; set; }
        public bool operacionCalidad { get; set; }
        public int numValoresCalidad { get; set; }
        public int numValoresGuardadosCalidad { get; set; }
        public int numValoresValidadosCalidad { get; set; }
        /// <summary>
        /// MaquinaData keeps tRestanteCalidad as an int under another name, so this formatted text
        /// is not copied to it.
        /// </summary>
        public string tRestanteCalidadFormato { get; set; }

        // Tiempos del lote y de la pieza
        public int tiempoAcumuladoOperacion { get; set; }
        /// <summary>
        /// Times are kept both as int seconds and as preformatted strings, and nothing here derives
        /// one from the other. Of this group, only tiempoAcumuladoOperacion,
        /// tiempoEstimadoSegundos, tiempoEstimado and tiempoPredictivo have same-named, same-typed
        /// properties in MaquinaData.
        /// </summary>
        public int tiempoEstimadoSegundos { get; set; }
        public string tiempoEstimado { get; set; }
        public string tiempoEstimadoPieza { get; set; }
        public string tiempoPredictivo { get; set; }
        public string tiempoPredictivoPieza { get; set; }
        public int tiempoLoteSegundos { get; set; }
        public string tiempoLoteFormato { get; set; }
        public int tiempoPiezaSegundos { get; set; }
        public string tiempoPiezaFormato { get; set; }
        public string tiempoCiclo { get; set; }
        public string desvioLote { get; set; }
        public string desvioCiclo { get; set; }
        public string porcentajeLote { get; set; }
        public string porcentajePieza { get; set; }
        /// <summary>
        /// Both chart collections are null until assigned. MaquinaData has no property with either
        /// name, so neither is copied.
        /// </summary>
        public ObservableCollection<CategoricalData> dataGraficoLote { get; set; }
        public ObservableCollection<CategoricalData> dataGraficoPieza { get; set; }

        // Rendimiento
        public double piezas_hora { get; set; }
        /// <summary>
        /// None of the performance values except piezas_hora has a same-named property in
        /// MaquinaData, so the others do not reach it.
        /// </summary>
        public int piezas_horaEstimado { get; set; }
        public double eurosHora { get; set; }
        public double eurosHoraEstimado { get; set; }
        public string porcentaje_euros_horaFormato { get; set; }
    }
}
