/*
 * Plain data carrier for one machine's state, its running operation, HMI option flags and quality
 * counters, made only of auto-properties. It does no validation, raises no change notifications
 * and holds no logic. Anything left unset keeps the type default: 0 for numbers, false for flags,
 * null for strings and DateTime.MinValue for the two dates.
 */
using System;

namespace FendaFen.Portable.Models.MaquinaModel
{
    public class HornoInduccion
    {
        public int id { get; set; }
        public int idMaquina { get; set; }
        public int tipoMaquinaInduccion { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset fecha reads as DateTime.MinValue and never as
        /// null. Code that checks for a missing date has to compare against that value.
        /// </summary>
        public DateTime fecha { get; set; }
        public int idHistorico_Procesos { get; set; }
        public int numOperario { get; set; }
        public string operario { get; set; }

        public int tipoEjecucion { get; set; }
        public int tReal { get; set; }
        public int idProcesos_Tipo { get; set; }

        ///PROCESO - PROGRAMA
        public double euros_hora { get; set; }   //Si es preparacion
        public double coste { get; set; }   // Si es preparacion
        public double porcentaje_euros_hora { get; set; }   //Si es preparacion

        public double piezas_hora { get; set; }   //Si es Ejecucion
        /// <summary>
        /// Held as int while porcentaje_euros_hora above is double, so this percentage carries
        /// whole numbers only.
        /// </summary>
        public int porcentaje_piezas_hora { get; set; }   //Si es Ejecucion

        //INFORMACION OPERACIONES
        public string of { get; set; }
        public string cliente { get; set; }
        public string pieza { get; set; }
        public int cantidad { get; set; }
        public int cuantasHechas { get; set; }
        public string nombreOperacion { get; set; }
        public int tiempoEstimadoEjecucion { get; set; }
        public int tiempoEstimadoPreparacion { get; set; }
        public int tiempoPredictivoEjecucion { get; set; }
        /// <summary>
        /// Typed DateTime here, while Instalacion declares a horaServidor of type string. Moving
        /// the value between the two classes needs an explicit format or parse step.
        /// </summary>
        public DateTime horaServidor { get; set; }
        public int tiempoAcumuladoOperacion { get; set; }

        //INFORMACION PESTAÑA HMI
        public string coladaHP { get; set; }
        public string loteHP { get; set; }
        public string numeroSerieHP { get; set; }

        public string nombreParte { get; set; }
        public string receta { get; set; }
        public string nombre { get; set; }

        // Si la máquina es automática:
        public int idOperacion { get; set; }
        public int idRuta { get; set; }
        public int idProceso { get; set; }
        public int idHistoricoOperaciones { get; set; }

        //SERIADOS
        public bool usa_Lotes { get; set; }

        //card
        public bool solicitar_N_Serie { get; set; }
        public bool solicitar_Colada { get; set; }
        public bool solicitar_Lote { get; set; }

        //maquina
        public bool conteoPiezasManual { get; set; }
        public bool contadorAutomatico { get; set; }
        public bool puestoOffline { get; set; }
        public bool multipuesto { get; set; }
        public bool cambioDeHerramienta { get; set; }

        public bool fueraTaller_hmi { get; set; }
        /// <summary>
        /// Spelled with upper-case HMI, unlike the other *_hmi flags and unlike
        /// Instalacion.planificado_hmi, so a case-sensitive name mapping will not pair these two.
        /// </summary>
        public bool planificado_HMI { get; set; }
        public bool gestorDocumental_hmi { get; set; }
        public bool camara_hmi { get; set; }
        public bool observaciones_hmi { get; set; }
        public bool asignarOperaciones_hmi { get; set; }
        public bool preparacion_hmi { get; set; }
        public bool perdidas_hmi { get; set; }
        public bool mantenimiento_hmi { get; set; }
        public bool calidad_hmi { get; set; }
        public bool herramientas_hmi { get; set; }
        public bool cabezal_hmi { get; set; }
        public bool escaneoPegatina_hmi { get; set; }
        public string nombrePrograma { get; set; }
        public bool hayFotoOperacion { get; set; }
        /// <summary>
        /// An int, not a bool like the neighbouring flags. Instalacion also declares
        /// existeSiguiente as int, so the two copy directly.
        /// </summary>
        public int existeSiguiente { get; set; }

        public string observaciones { get; set; }

        /// <summary>
        /// These are three separate quality counts with no link or check between them. Nothing here
        /// keeps numValoresValidadosCalidad at or below numValoresGuardadosCalidad or
        /// numValoresCalidad.
        /// </summary>
        public int numValoresCalidad { get; set; }
        public int numValoresGuardadosCalidad { get; set; }
        public int numValoresValidadosCalidad { get; set; }
        public bool operacionCalidad { get; set; }


        public int idMantenimiento { get; set; }

        public int idOperacionManual { get; set; }

        public int ordenOperacion { get; set; }
        public bool sugerirPiezas { get; set; }
        public bool tieneContadorAutomatico { get; set; }


        public int id_contador_turno_tipo_DAT { get; set; }
        public bool tieneCalidadTiempo { get; set; }
        public bool distribuirTiempoPreparacion { get; set; }
        public bool distribuirTiempoOperacion { get; set; }
    }
}
