/*
 * Holds display text as public static string fields, which UI code reads directly; for example,
 * the characteristic-value rows take their Yes and No button labels from Si and No. The static
 * constructor fills every field once, before any of them is first read, so readers never see the
 * declared null. Almost every field gets a string equal to its own name. The exceptions are Si
 * ("SI"), No ("NO"), Nbsp ("nbsp;") and Si2 ("Si"). The fields are public and writable, so any
 * code can replace a value later, but controls that copied a value when they were built keep the
 * old text.
 */
using Plugin.DeviceInfo.Abstractions;

namespace FendaFen.Portable.Idiomas
{
    /// <summary>
    /// The class is not static, so instances can be created, yet every member is static and no
    /// instance state exists.
    /// </summary>
    public class LangFile
    {
        // messages here are declared public static and populated in the constructor
        
        public static string MenuOperaciones;
        public static string Si;
        public static string No;
        public static string Nbsp;
        public static string Cerrar;
        public static string Cantidad;
        public static string Confirm;
        public static string Cancelar;
        public static string Aceptar;
        public static string IconosGrid;
        
        /// <summary>
        /// Loading messages come in pairs: a base key, then the same name with the NOK suffix. A
        /// new loading message fits this pattern by adding both fields and both assignments.
        /// </summary>
        public static string Cargando;
        public static string CargandoNOK;
        public static string CargandoOperaciones;
        public static string CargandoOperacionesNOK;
        public static string CargandoCaracteristicas;
        public static string CargandoCaracteristicasNOK;
        public static string CargandoCambioEstado;
        public static string CargandoCambioEstadoNOK;
        public static string CargandoIndictrProduccion;
        public static string CargandoIndictrProduccionNOK;
        public static string CargandoIndictrProduccionTiempoEspera;
        public static string CargandoIndictrProduccionTiempoEsperaNOK;
        
        
        public static string CancelarIncidencia;
        
        /// <summary>
        /// HorasInternas and ReferenciaRequeridaVisible are declared in the opposite order from
        /// their constructor assignments. The order has no effect because no assignment reads
        /// another field.
        /// </summary>
        public static string Utillaje;
        public static string Pieza;
        public static string NSerieUtillaje;
        public static string NOFs;
        public static string NArticulo;
        public static string Operacion;
        /// <summary>
        /// Cantidad2 is a key separate from Cantidad and holds its own string, Cantidad2.
        /// </summary>
        public static string Cantidad2;
        public static string CantidadTC;
        public static string ReferenciaRequerida;
        public static string FechaFinPlan;
        public static string FechaFinPlanRequerida;
        public static string FechaFinPlanVisible;
        public static string HorasInternas;
        public static string ReferenciaRequeridaVisible;
        public static string CantidadNoPuedeSerNegativoOCero;
        
        
        public static string Producto;
        public static string BCarenciasTitulo;
        public static string ImpresionEtiqueta;
        /// <summary>
        /// Si2 differs from Si only in letter case: Si2 holds Si and Si holds SI.
        /// </summary>
        public static string Si2;
        
        /// <summary>
        /// This group of machine-operation keys includes Operacion2, which is separate from
        /// Operacion.
        /// </summary>
        public static string OperativaMaquina;
        public static string SelMaquina;
        public static string Maquina;
        public static string OF;
        public static string Referencia;
        public static string Operacion2;
        public static string ProxOperacion;
        public static string CantPedida;
        public static string VariosIds;
        public static string Varios;
        public static string CantidadRequerida;
        public static string CantDefecto;
        public static string FabricacionRealizada;
        public static string SeleccionMaquina;
        public static string SeleccionSubfase;
        public static string NSerie;
        public static string MotivoIncidencia;
        public static string IncidenciaResuelta;
        public static string IncidRelacionada;
        public static string IncidenciaAnyadir;
        
        
        /// <summary>
        /// Keys for scanning, location and estimated times.
        /// </summary>
        public static string Escanear;
        public static string FamTerm;
        public static string Area;
        public static string Ubicacion;
        public static string HorasEstimadas;
        public static string FechaInicioEstimado;
        public static string FechaFinEstimada;
        public static string ValoresProceso;
        public static string QuitarOperario;
        
        /// <summary>
        /// Selection prompts; the three operator entries differ by their suffix only.
        /// </summary>
        public static string SeleccionarMaquina;
        public static string SeleccionarOperacion;
        public static string SeleccionarOperario;
        public static string SeleccionarOperarioEditar;
        public static string SeleccionarOperarioRetirar;
        public static string DejaVHE;
        
        
        /// <summary>
        /// The _Planificador fields repeat names from the machine group, such as CantPedida,
        /// CantDefecto and FabricacionRealizada, with a suffix, so the two groups stay independent
        /// keys.
        /// </summary>
        public static string ReferenciaCrea_Planificador;
        public static string DescripcionCrea_Planificador;
        public static string CantPedida_Planificador;
        public static string CantDefecto_Planificador;
        public static string StockSeguridad_Planificador;
        public static string LoteMinimo_Planificador;
        public static string FabricacionRealizada_Planificador;
        public static string SeleccionarPlanificador;
        
        
        public static string IdMaquinaIds;
        public static string DescMaquinaIds;
        public static string SelManual;
        
        /// <summary>
        /// These fields take no part in any calculation here; TiempoEsperaMaximo is a plain string
        /// like the others.
        /// </summary>
        public static string TiempoEsperaMaximo;
        public static string MotivoEstado;
        
        public static string LineaOF;
        public static string Fecha;
        public static string CantidadIncidencia;
        
        /// <summary>
        /// Reinicialicar is the field name as it stands, and its assigned string uses the identical
        /// spelling.
        /// </summary>
        public static string Reinicialicar;
        public static string ValoresPorDefecto;
        public static string CalidadProducto;
        public static string CalidadPlano;
        
        public static string SeleccioneUnaOpcion;
        

        /// <summary>
        /// The runtime runs this static constructor once, before the first access to any static
        /// member of LangFile. The assignments are independent of each other, so their order is
        /// free.
        /// </summary>
        static LangFile()
        {
            MenuOperaciones = "MenuOperaciones";
            // The row buttons copy Si and No into Text when each cell is built, so they show the
            // upper-case SI and NO.
            Si = "SI";
            No = "NO";
            // Nbsp holds nbsp; with no leading ampersand, so it is shown as literal text.
            Nbsp = "nbsp;";
            Cerrar = "Cerrar";
            Cantidad = "Cantidad";
            Confirm = "Confirm";
            Cancelar = "Cancelar";
            Aceptar = "Aceptar";
            IconosGrid = "IconosGrid";

            // Each loading key holds exactly its own field name.
            Cargando = "Cargando";
            CargandoNOK = "CargandoNOK";
            CargandoOperaciones = "CargandoOperaciones";
            CargandoOperacionesNOK = "CargandoOperacionesNOK";
            CargandoCaracteristicas = "CargandoCaracteristicas";
            CargandoCaracteristicasNOK = "CargandoCaracteristicasNOK";
            CargandoCambioEstado = "CargandoCambioEstado";
            CargandoCambioEstadoNOK = "CargandoCambioEstadoNOK";
            CargandoIndictrProduccion = "CargandoIndictrProduccion";
            CargandoIndictrProduccionNOK = "CargandoIndictrProduccionNOK";
            CargandoIndictrProduccionTiempoEspera = "CargandoIndictrProduccionTiempoEspera";
            CargandoIndictrProduccionTiempoEsperaNOK = "CargandoIndictrProduccionTiempoEsperaNOK";

            
            CancelarIncidencia = "CancelarIncidencia";
            
            Utillaje = "Utillaje";
            Pieza = "Pieza";
            NSerieUtillaje = "NSerieUtillaje";
            NOFs = "NOFs";
            NArticulo = "NArticulo";
            Operacion = "Operacion";
            Cantidad2 = "Cantidad2";
            CantidadTC = "CantidadTC";
            ReferenciaRequerida = "ReferenciaRequerida";
            FechaFinPlan = "FechaFinPlan";
            FechaFinPlanRequerida = "FechaFinPlanRequerida";
            FechaFinPlanVisible = "FechaFinPlanVisible";
            // This assignment comes before HorasInternas, which is declared after it; nothing
            // depends on the order.
            ReferenciaRequeridaVisible = "ReferenciaRequeridaVisible";
            HorasInternas = "HorasInternas";
            CantidadNoPuedeSerNegativoOCero = "CantidadNoPuedeSerNegativoOCero";
            
            
            Producto = "Producto";
            BCarenciasTitulo = "BCarenciasTitulo";
            ImpresionEtiqueta = "ImpresionEtiqueta";
            // Si2 is assigned the mixed-case Si, unlike the upper-case SI in Si.
            Si2 = "Si";
            
            OperativaMaquina = "OperativaMaquina";
            SelMaquina = "SelMaquina";
            Maquina = "Maquina";
            OF = "OF";
            Referencia = "Referencia";
            Operacion2 = "Operacion2";
            ProxOperacion = "ProxOperacion";
            CantPedida = "CantPedida";
            VariosIds = "VariosIds";
            Varios = "Varios";
            CantidadRequerida = "CantidadRequerida";
            CantDefecto = "CantDefecto";
            FabricacionRealizada = "FabricacionRealizada";
            SeleccionMaquina = "SeleccionMaquina";
            SeleccionSubfase = "SeleccionSubfase";
            NSerie = "NSerie";
            MotivoIncidencia = "MotivoIncidencia";
            IncidenciaResuelta = "IncidenciaResuelta";
            IncidRelacionada = "IncidRelacionada";
            IncidenciaAnyadir = "IncidenciaAnyadir";
            
            
            Escanear = "Escanear";
            FamTerm = "FamTerm";
            Area = "Area";
            Ubicacion = "Ubicacion";
            HorasEstimadas = "HorasEstimadas";
            FechaInicioEstimado = "FechaInicioEstimado";
            FechaFinEstimada = "FechaFinEstimada";
            ValoresProceso = "ValoresProceso";
            QuitarOperario = "QuitarOperario";
            
            SeleccionarMaquina = "SeleccionarMaquina";
            SeleccionarOperacion = "SeleccionarOperacion";
            SeleccionarOperario = "SeleccionarOperario";
            SeleccionarOperarioEditar = "SeleccionarOperarioEditar";
            SeleccionarOperarioRetirar = "SeleccionarOperarioRetirar";
            DejaVHE = "DejaVHE";


            // The planner strings keep the _Planificador suffix, so they never equal the
            // machine-group strings of the same stem.
            ReferenciaCrea_Planificador = "ReferenciaCrea_Planificador";
            DescripcionCrea_Planificador = "DescripcionCrea_Planificador";
            CantPedida_Planificador = "CantPedida_Planificador";
            CantDefecto_Planificador = "CantDefecto_Planificador";
            StockSeguridad_Planificador = "StockSeguridad_Planificador";
            LoteMinimo_Planificador = "LoteMinimo_Planificador";
            FabricacionRealizada_Planificador = "FabricacionRealizada_Planificador";
            SeleccionarPlanificador = "SeleccionarPlanificador";
            
            // The machine-id keys hold their own names.
            IdMaquinaIds = "IdMaquinaIds";
            DescMaquinaIds = "DescMaquinaIds";
            SelManual = "SelManual";

            TiempoEsperaMaximo = "TiempoEsperaMaximo";
            MotivoEstado = "MotivoEstado";
            
            LineaOF = "LineaOF";
            Fecha = "Fecha";
            CantidadIncidencia = "CantidadIncidencia";
            
            // The assigned string matches the field name letter for letter.
            Reinicialicar = "Reinicialicar";
            ValoresPorDefecto = "ValoresPorDefecto";
            CalidadProducto = "CalidadProducto";
            CalidadPlano = "CalidadPlano";
            
            // This is the last assignment. A new field declared above needs its own line in this
            // constructor, or it stays null.
            SeleccioneUnaOpcion = "SeleccioneUnaOpcion";
        }
    }
}
