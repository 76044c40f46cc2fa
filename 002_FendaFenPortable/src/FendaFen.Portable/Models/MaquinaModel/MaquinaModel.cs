/*
 * Declares the contract that machine-page view models implement and nests the data shapes those
 * pages use: the full machine record, parameter rows, axis readings, an axis progress chart and
 * alarm lists. MaquinaData is the central record. Its three constructors build it empty, as a
 * property-by-property copy of another MaquinaData through copy, or from a home-screen DatosHome
 * by matching property names and types through reflection. HMIParametrosClass is the only nested
 * type that raises change notifications. Apart from the series built by ViewModel_ChartEjes, every
 * collection in these types starts null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using CategoricalData = FendaFen.Portable.Models.MaquinasModel.MaquinasModel.CategoricalData;

namespace FendaFen.Portable.Models.MaquinaModel
{
    // Los ViewModels de las paginas de maquina la implementan (NavegacionMaquina les avisa al volver a primer plano)
    // y agrupa los datos de maquina que devuelve el servidor.
    public interface MaquinaModel
    {
        /// <summary>
        /// The interface gives no default body, so every implementing class must provide this
        /// method itself.
        /// </summary>
        void onAppearing();

        /// <summary>
        /// nombre and Nombre are separate properties, as are automatica and automatico; nothing
        /// keeps them in step. DatosHome only has nombre and automatico, so built from the home
        /// screen, Nombre stays null and automatica false.
        /// </summary>
        public class MaquinaData
        {
            // Maquina
            public int id { get; set; }
            public string nombre { get; set; }
            public string Nombre { get; set; }
            public string marca { get; set; }
            public string ip { get; set; }
            public int puerto { get; set; }
            public string control { get; set; }
            public int tipo_maquina { get; set; }
            public string imagen { get; set; }
            public bool tieneImagen { get; set; }
            public int ordenModelo { get; set; }
            public string idERP { get; set; }
            public string GrupoApp { get; set; }
            public bool activa { get; set; }
            public bool guardadaEnApp { get; set; }
            public bool refreshed { get; set; }
            public bool puestoOffline { get; set; }
            public bool multipuesto { get; set; }
            public bool automatica { get; set; }
            public bool automatico { get; set; }
            public bool semiAutomatica { get; set; }
            public bool manual { get; set; }
            public bool conteoPiezasManual { get; set; }
            public bool contadorAutomatico { get; set; }
            public bool tieneContadorAutomatico { get; set; }
            public bool excesoTemperatura { get; set; }
            public string horaServidor { get; set; }

            // Permisos del HMI
            public bool asignarOperaciones_hmi { get; set; }
            public bool preparacion_hmi { get; set; }
            public bool calidad_hmi { get; set; }
            public bool perdidas_hmi { get; set; }
            public bool camara_hmi { get; set; }
            public bool gestorDocumental_hmi { get; set; }
            public bool planificado_hmi { get; set; }
            public bool mantenimiento_hmi { get; set; }
            public bool herramientas_hmi { get; set; }
            public bool cabezal_hmi { get; set; }
            public bool cambioPlaca_hmi { get; set; }
            public bool roturaHerramienta_hmi { get; set; }
            public bool observaciones_hmi { get; set; }
            public bool escaneoPegatina_hmi { get; set; }
            public bool justificar_paradas_app { get; set; }

            // Estado
            public string estadoNombre { get; set; }
            /// <summary>
            /// colorEstado is a Xamarin.Forms Color with no DatosHome counterpart. After
            /// construction from a DatosHome it stays at default(Color).
            /// </summary>
            public Color colorEstado { get; set; }
            public string imagenestado { get; set; }
            public bool ejecucionChartVisible { get; set; }
            public bool paradaChartVisible { get; set; }
            public bool preparacionChartVisible { get; set; }
            public bool mantenimientoChartVisible { get; set; }
            public bool alarmaChartVisible { get; set; }
            public bool apagadoChartVisible { get; set; }
            public ObservableCollection<CategoricalData> circuloEjecucionData { get; set; }
            public string porcentaje { get; set; }
            public string tiempoEjecucion { get; set; }
            public bool sinJustificar { get; set; }
            public int idMantenimiento { get; set; }
            public string textoMantenimiento { get; set; }

            // Operacion
            public bool hasOperacion { get; set; }
            public bool finalizado { get; set; }
            public bool achatarrada { get; set; }
            public bool terminadoAnterior { get; set; }
            public int idOperacion { get; set; }
            public int idOperacion_Tipo { get; set; }
            public int idOperacionManual { get; set; }
            public int idRuta { get; set; }
            public int ordenOperacion { get; set; }
            public int idProceso { get; set; }
            public int idProcesos_Tipo { get; set; }
            public int idProcesos_tipoAnterior { get; set; }
            public int idHistoricoOperaciones { get; set; }
            public int idHistorico_piezas { get; set; }
            public int id_contador_turno_tipo_DAT { get; set; }
            public int idSistemaDePaletizado { get; set; }
            public int idOperario { get; set; }
            public int existeSiguiente { get; set; }
            public string _OF { get; set; }
            public string Cliente { get; set; }
            public string Pieza { get; set; }
            public int idPieza { get; set; }
            public string referenciaPieza { get; set; }
            public string numeroPlano { get; set; }
            public string NombrePiezaEnsennar { get; set; }
            public string Parte { get; set; }
            public string Operacion { get; set; }
            public string secuencia { get; set; }
            public string Operario { get; set; }
            public string observaciones { get; set; }
            public string nombrePrograma { get; set; }
            public string textoPrograma { get; set; }
            public int lineaPrograma { get; set; }
            public string inicioPrograma { get; set; }
            /// <summary>
            /// DatosHome has no fechaIni, so built from the home screen this stays at
            /// DateTime.MinValue.
            /// </summary>
            public DateTime fechaIni { get; set; }
            public string horaFinUltimaPieza { get; set; }
            public string nombreHerramienta { get; set; }
            public bool cambioDeHerramienta { get; set; }
            public bool hayFotoOperacion { get; set; }
            public bool distribuirTiempoPreparacion { get; set; }
            public bool distribuirTiempoOperacion { get; set; }

            // Numero de serie, colada y lote
            public string numSerie { get; set; }
            public string numeroSerieHP { get; set; }
            public string labelNumeroSerieHP { get; set; }
            public string coladaHP { get; set; }
            public string loteHP { get; set; }
            public bool usa_Lotes { get; set; }
            public bool solicitar_N_Serie { get; set; }
            public bool solicitar_Colada { get; set; }
            public bool solicitar_Lote { get; set; }
            public bool EnsennarNSerie { get; set; }

            // Cantidades y contadores
            public int cantidad { get; set; }
            public double hechas { get; set; }
            public string hechasCantidad { get; set; }
            public int piezasAchatarradas { get; set; }
            public double confirmadas { get; set; }
            public string confirmadasLabel { get; set; }
            public double contadorEstimado { get; set; }
            public string contadorEstimadoLabel { get; set; }
            public bool sugerirPiezas { get; set; }
            public int contadorManualTotal { get; set; }
            public int contadorAutomaticoTotal { get; set; }
            public string contadorManualBlanco { get; set; }
            public string contadorManualGris { get; set; }
            public string contadorAutomaticoBlanco { get; set; }
            public string contadorAutomaticoGris { get; set; }
            public string contadorAchatarradasBlanco { get; set; }
            public string contadorAchatarradasGris { get; set; }
            public string contadorTotalConfirmadas { get; set; }
            public bool ensennarContadorTurnoConfirmadas { get; set; }

            // Tiempos y rendimiento
            public string tiempoEstimado { get; set; }
            public int tiempoEstimadoSegundos { get; set; }
            public string tiempoPredictivo { get; set; }
            public int tiempoPredictivoSegundos { get; set; }
            public int tiempoAcumuladoOperacion { get; set; }
            public double piezas_hora { get; set; }
            public double coste { get; set; }
            public double porcentaje_euros_hora { get; set; }

            // Calidad
            public bool operacionCalidad { get; set; }
            public bool tieneCalidadTiempo { get; set; }
            public int numValoresCalidad { get; set; }
            public int numValoresGuardadosCalidad { get; set; }
            public int numValoresValidadosCalidad { get; set; }
            public int tRestanteCalidad { get; set; }

            /// <summary>
            /// Leaves every property at its type's default: null for strings, collections and
            /// references, 0 for numbers, false for flags, and default for Color and DateTime.
            /// </summary>
            public MaquinaData()
            {
            }

            /// <summary>
            /// Delegates to copy, so a null maq throws on the first property read. Collections such
            /// as circuloEjecucionData end up as the same instance in both objects, so changing the
            /// list through one shows through the other.
            /// </summary>
            public MaquinaData(MaquinaData maq)
            {
                copy(maq);
            }

            // Desde la pantalla de inicio: los datos que la maquina comparte con su DatosHome.
            public MaquinaData(Home.DatosHome datos)
            {
                // Looks up each of MaquinaData's public properties by exact, case-sensitive name
                // on DatosHome. For example, MaquinaData.nombre finds DatosHome.nombre and is
                // copied, while MaquinaData.Nombre finds nothing and stays null.
                foreach (var propiedad in typeof(MaquinaData).GetProperties())
                {
                    var origen = typeof(Home.DatosHome).GetProperty(propiedad.Name);
                    // Copies only when the source type can be stored in the target as is. An int
                    // source would not go into a double target, because IsAssignableFrom does not
                    // consider numeric conversion. Properties found only in MaquinaData keep their
                    // defaults.
                    if (origen != null && propiedad.PropertyType.IsAssignableFrom(origen.PropertyType))
                    {
                        // Reads from datos, so a null DatosHome throws on the first matched
                        // property.
                        propiedad.SetValue(this, origen.GetValue(datos));
                    }
                }
            }

            public void copy(MaquinaData maq)
            {
                // No name or type check is needed because source and target are the same type.
                // Every property is overwritten, including values already set on this object, and
                // the auto-property setters do not depend on each other, so the order of
                // GetProperties does not matter.
                foreach (var propiedad in typeof(MaquinaData).GetProperties())
                {
                    propiedad.SetValue(this, propiedad.GetValue(maq));
                }
            }
        }

        // Las filas de parametros activan su boton de validar con guardarActivado.
        public class HMIParametrosClass : System.ComponentModel.INotifyPropertyChanged
        {
            public int id { get; set; }
            public int idMaquinas_parametros { get; set; }
            public int idOperario { get; set; }
            public string nombre { get; set; }
            public string valor { get; set; }
            public string valorAntiguo { get; set; }
            public DateTime fecha { get; set; }
            public DateTime fechaMinimo { get; set; }
            public string ultimaFecha { get; set; }
            public bool isValido { get; set; }
            private bool _guardarActivado;
            /// <summary>
            /// Only this property raises PropertyChanged, and it does so on every set, even when
            /// the value does not change. Changes to valor, isValido or any other property reach a
            /// bound view only when it reads them again.
            /// </summary>
            public bool guardarActivado
            {
                get { return _guardarActivado; }
                set { _guardarActivado = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(guardarActivado))); }
            }
            public bool primeraVez { get; set; }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// data is null until assigned; nothing here creates the list.
        /// </summary>
        public class ValoresEjesMaquinaList
        {
            public List<ValoresEjesMaquina> data { get; set; }
        }

        /// <summary>
        /// The three circle collections are null until assigned, and nothing here fills them from
        /// the numeric readings.
        /// </summary>
        public class ValoresEjesMaquina
        {
            public bool principal { get; set; }
            public double rpm { get; set; }
            public double fmin { get; set; }
            public double fmax { get; set; }
            public double posactual { get; set; }
            public double temp { get; set; }
            public double consumo { get; set; }
            public int potenciometro { get; set; }
            public int potenMax { get; set; }
            public int potenciometro2 { get; set; }
            public int potenMax2 { get; set; }
            public ObservableCollection<CategoricalData> circuloCabezalAvance { get; set; }
            public ObservableCollection<CategoricalData> circuloPoten1 { get; set; }
            public ObservableCollection<CategoricalData> circuloPoten2 { get; set; }
        }

        // Grafico de avance de un eje: parte hecha y parte que falta.
        public class ViewModel_ChartEjes
        {
            public ObservableCollection<CategoricalData> Data { get; set; }

            /// <summary>
            /// Builds a two-slice series: Ejecucion holds hecho and Empty holds resto, so the first
            /// slice's share is hecho/(hecho+resto). For example, hecho 30 and resto 70 give slices
            /// of 30 and 70, a 30% share. The caller passes the remainder, not the total, and no
            /// values are checked, so 0 and 0 gives two empty slices.
            /// </summary>
            public ViewModel_ChartEjes(int hecho, int resto)
            {
                Data = new ObservableCollection<CategoricalData>
                {
                    new CategoricalData { Category = "Ejecucion", Value = hecho },
                    new CategoricalData { Category = "Empty", Value = resto }
                };
            }
        }

        /// <summary>
        /// data is null until assigned, and each AlarmaDescripcion in it carries one description
        /// string.
        /// </summary>
        public class AlarmaData
        {
            public List<AlarmaDescripcion> data { get; set; }
        }

        public class AlarmaDescripcion
        {
            public string descripcion { get; set; }
        }
    }
}
