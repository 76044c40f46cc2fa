/*
 * Data carrier for one installation: its identity, section, image, connection endpoint and
 * sampling and micro-stop timings, plus a block of HMI flags and current-operation fields. It has
 * auto-properties only, with no validation, logic or change notification. Values are whatever the
 * caller or deserializer put there, and otherwise default to 0, false or null.
 */
namespace FendaFen.Portable.Models.MaquinaModel
{
    public class Instalacion
    {
        public int id { get; set; }
        public string nombre { get; set; }
        public int idSeccion { get; set; }
        public string imagen { get; set; }
        public int orden { get; set; }
        public bool activo { get; set; }
        public int freq_captura_datos { get; set; }
        public int tiempoMicroParada { get; set; }
        public int tiempoMicroEjecucion { get; set; }
        public bool preparacionAutomatica { get; set; }

        public int usuario { get; set; }
        /// <summary>
        /// contraseña and contrasena further down are two unrelated properties whose names differ
        /// only by the ñ. Setting one leaves the other at 0, so readers and writers must agree on
        /// which one they use.
        /// </summary>
        public int contraseña { get; set; }

        public int rutaProgramas { get; set; }
        /// <summary>
        /// ip, port, rack and slot are kept as raw strings with no parsing or range checking. A
        /// malformed port only shows up at the point where the value is converted.
        /// </summary>
        public string ip { get; set; }
        public string port { get; set; }
        public string rack { get; set; }
        public string slot { get; set; }
        public int variable { get; set; }
        public bool tieneHistorico_Procesos { get; set; }
        public int contrasena { get; set; }
        public bool sinConexion { get; set; }
        public string rutaSinConexion { get; set; }
        public string rutaConConexion { get; set; }
        public bool multiproceso { get; set; }
        /// <summary>
        /// Separate from imagen, and nothing here derives one from the other, so both must be
        /// filled if both are read.
        /// </summary>
        public string imagenBase64 { get; set; }
        public string ultimaLectura { get; set; }

        public bool hasOperacion { get; set; }

        // ANTERIORES
        public int existeSiguiente { get; set; }
        public bool asignarOperaciones_hmi { get; set; }
        public bool semiAutomatica { get; set; }
        public bool conteoPiezasManual { get; set; }
        public bool preparacion_hmi { get; set; }
        public int idProcesos_Tipo { get; set; }

        public bool calidad_hmi { get; set; }
        public bool operacionCalidad { get; set; }
        public int numValoresCalidad { get; set; }
        public int numValoresGuardadosCalidad { get; set; }
        public int numValoresValidadosCalidad { get; set; }

        public bool perdidas_hmi { get; set; }
        public int idOperacion { get; set; }
        public bool hayFotoOperacion { get; set; }
        public bool camara_hmi { get; set; }
        public int idHistoricoOperaciones { get; set; }
        public bool gestorDocumental_hmi { get; set; }
        public bool planificado_hmi { get; set; }
        public int idProceso { get; set; }
        public string numeroSerieHP { get; set; }
        public string coladaHP { get; set; }
        public string loteHP { get; set; }

        public bool contadorAutomatico { get; set; }
        public bool puestoOffline { get; set; }
        public bool multipuesto { get; set; }
        public bool escaneoPegatina_hmi { get; set; }

        public bool usa_Lotes { get; set; }
        //----NUMERO SERIE-COLADA-LOTE------
        public bool solicitar_N_Serie { get; set; }
        public bool solicitar_Colada { get; set; }
        public bool solicitar_Lote { get; set; }

        public bool cambioDeHerramienta { get; set; }

        // Mantenimiento.
        public bool mantenimiento_hmi { get; set; }
        public bool alarma_hmi { get; set; }
        public int idMantenimiento { get; set; }
        /// <summary>
        /// Declared as string here but as DateTime in HornoInduccion.horaServidor, so copying
        /// between them needs a conversion with an agreed format.
        /// </summary>
        public string horaServidor { get; set; } 

        public string observaciones { get; set; }
        // Informacion preparacion.
        public string operario { get; set; }
        public string inicioPrograma { get; set; }

        public int cantidad { get; set; }
        /// <summary>
        /// A double while cantidad is an int, so comparing or subtracting them mixes numeric types.
        /// An (int) cast of hechas truncates toward zero, for example 7.9 becomes 7.
        /// </summary>
        public double hechas { get; set; }
        public int contadorEstimado { get; set; }
        public int piezasAchatarradas { get; set; }

        public string _OF { get; set; }
        public string cliente { get; set; }
        public string pieza { get; set; }
        public string parte { get; set; }
        public string operacion { get; set; }
        public int tiempoEstimado { get; set; }
        public int tiempoPredictivo { get; set; }
        public int tiempoAcumuladoOperacion { get; set; }
        public string horaFinUltimaPieza { get; set; }


        public string nombreHerramienta { get; set; }
        public bool herramientas_hmi { get; set; }
        public bool cabezal_hmi { get; set; }
    }
}
