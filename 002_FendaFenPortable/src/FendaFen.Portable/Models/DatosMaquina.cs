/*
 * Holds one machine workstation's state as flat properties: current operation, route, process,
 * history ids, the numeroSerieHP, loteHP and coladaHP values, and the flags that decide what the
 * station asks for. Each constructor fills it from a different source model and copies a different
 * subset, so any property a given constructor does not touch stays at its default (0, false, null
 * or DateTime.MinValue). Only the MaquinaData constructor derives a value instead of copying it.
 * Only the OF-assignment constructor sets the previous-operation flags.
 */
using System;

using FendaFen.Portable.Models.AsignarOFModel;
namespace FendaFen.Portable.Models
{
    /// <summary>
    /// Plain property bag with public setters and no validation, so consumers must cope with the
    /// defaults left by whichever constructor built the instance.
    /// </summary>
    public class DatosMaquina
    {
        public int id { get; set; }
        public String nombre { get; set; }
        public int idOperacion { get; set; }
        public int idRuta { get; set; }
        public int ordenOperacion { get; set; }
        public int idProceso { get; set; }
        public int idProcesos_Tipo { get; set; }
        public int idHistoricoOperaciones { get; set; }
        /// <summary>
        /// These three are copied as-is from the source; the OF-assignment constructor fills only
        /// numeroSerieHP, taking it from its nSerie property.
        /// </summary>
        public string numeroSerieHP { get; set; }
        public string loteHP { get; set; }
        public string coladaHP { get; set; }
        public bool conteoPiezasManual { get; set; }
        public bool contadorAutomatico { get; set; }
        public bool puestoOffline { get; set; }
        public bool multipuesto { get; set; }
        public bool escaneoPegatina_hmi { get; set; }
        public bool usa_Lotes { get; set; }
        public bool solicitar_N_Serie { get; set; }
        public bool solicitar_Colada { get; set; }
        public bool solicitar_Lote { get; set; }

        public bool cambioDeHerramienta { get; set; }

        /// <summary>
        /// No constructor here assigns esSeriado, so it stays false unless a caller sets it.
        /// </summary>
        public bool esSeriado { get; set; }


        /// <summary>
        /// Filled only by the MaquinaData constructor, from its hechas value; it is a double, while
        /// the piezasTerminadas counter below is an int.
        /// </summary>
        public double piezasHechas { get; set; }

        /// <summary>
        /// Derived, not copied, in the MaquinaData constructor: true only when the source is
        /// neither semiAutomatica nor automatica. For example, semiAutomatica=false and
        /// automatica=false give manual=true, while automatica=true gives false whatever
        /// semiAutomatica is. The other constructors leave it false.
        /// </summary>
        public bool manual { get; set; }
        public bool semiAutomatica { get; set; }
        /// <summary>
        /// contadorEstimado, confirmadas, idOperario and idHistorico_piezas are filled only by the
        /// MaquinaData constructor.
        /// </summary>
        public double contadorEstimado { get; set; }
        public double confirmadas { get; set; }

        public int idOperario { get; set; }

        public int idHistorico_piezas { get; set; }

        /// <summary>
        /// Taken from _OF in the MaquinaData constructor and from of in the HornoInduccion one; the
        /// other two constructors leave it null.
        /// </summary>
        public string _OF { get; set; }

        public bool sugerirPiezas { get; set; }

        public bool tieneContadorAutomatico { get; set; }

        public String nombreCliente { get; set; }
        public String nombrePieza { get; set; }
        public String nombreOperacion { get; set; }
        public int cantidad { get; set; }
        public int tiempoEstimado { get; set; }
        public int idSistemaDePaletizado { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue unless built from MaquinaData (converted from inicioPrograma) or
        /// HornoInduccion (copied from fecha).
        /// </summary>
        public DateTime fechaIni { get; set; }

        public int idOperacionManual { get; set; }

        /// <summary>
        /// Set only by the DatosMaquinaAsignarOF constructor; every other path leaves both false.
        /// </summary>
        public bool operacionPreviaFinalizada { get; set; }
        public bool operacionPreviaParada { get; set; }

        /// <summary>
        /// None of the constructors assign these three counters, so they start at 0.
        /// </summary>
        public int piezasTerminadas { get; set; }
        public int piezasAchatarradas{ get; set; }
        public int piezasApartadas { get; set; }

        public int id_contador_turno_tipo_DAT { get; set; }

        /// <summary>
        /// The MaquinaData constructor fills this from idProceso, so after that constructor it
        /// equals idProceso; the other constructors leave it 0.
        /// </summary>
        public int idHistorico_procesos { get; set; }

        public bool tieneCalidadTiempo { get; set; }

        public bool distribuirTiempoPreparacion { get; set; }
        public bool distribuirTiempoOperacion { get; set; }
        /// <summary>
        /// Leaves every property at its default; values must then be assigned one by one.
        /// </summary>
        public DatosMaquina()
        { 
        }

        // Desde la Maquinas.cs
        public DatosMaquina(FendaFen.Portable.Models.MaquinaModel.MaquinaModel.MaquinaData datosMaquina)
        {
            // Most complete mapping: copies nearly every property from MaquinaData, with renames
            // such as hechas to piezasHechas and Cliente, Pieza and Operacion to the nombre
            // properties.
            this.id = datosMaquina.id;
            this.nombre = datosMaquina.nombre;
            this.idOperacion = datosMaquina.idOperacion;
            this.idRuta = datosMaquina.idRuta;
            this.idProceso = datosMaquina.idProceso;
            this.idProcesos_Tipo = datosMaquina.idProcesos_Tipo;
            this.idHistoricoOperaciones = datosMaquina.idHistoricoOperaciones;
            this.numeroSerieHP = datosMaquina.numeroSerieHP;
            this.coladaHP = datosMaquina.coladaHP;
            this.loteHP = datosMaquina.loteHP;
            this.conteoPiezasManual = datosMaquina.conteoPiezasManual;
            this.contadorAutomatico = datosMaquina.contadorAutomatico;
            this.puestoOffline = datosMaquina.puestoOffline;
            this.multipuesto = datosMaquina.multipuesto;
            this.escaneoPegatina_hmi = datosMaquina.escaneoPegatina_hmi;
            this.usa_Lotes = datosMaquina.usa_Lotes;
            this.solicitar_N_Serie = datosMaquina.solicitar_N_Serie;
            this.solicitar_Colada = datosMaquina.solicitar_Colada;
            this.solicitar_Lote = datosMaquina.solicitar_Lote;
            this.cambioDeHerramienta = datosMaquina.cambioDeHerramienta;
            this.piezasHechas = datosMaquina.hechas;

            this.contadorEstimado = datosMaquina.contadorEstimado;
            this.confirmadas = datosMaquina.confirmadas;
            this.idOperario = datosMaquina.idOperario;
            // Reads only the source object, so its position among the assignments does not change
            // the result.
            this.manual = !datosMaquina.semiAutomatica && !datosMaquina.automatica;
            this.semiAutomatica = datosMaquina.semiAutomatica;
            this.idHistorico_piezas = datosMaquina.idHistorico_piezas;
            this.ordenOperacion = datosMaquina.ordenOperacion;
            this._OF = datosMaquina._OF;
            this.sugerirPiezas = datosMaquina.sugerirPiezas;
            this.tieneContadorAutomatico = datosMaquina.tieneContadorAutomatico;
            this.nombreCliente = datosMaquina.Cliente;
            this.nombrePieza = datosMaquina.Pieza;
            this.nombreOperacion = datosMaquina.Operacion;
            this.cantidad = datosMaquina.cantidad;
            this.tiempoEstimado = datosMaquina.tiempoEstimadoSegundos;
            // Convert.ToDateTime turns the source value into a date; a value it cannot convert
            // throws, and the whole constructor fails instead of leaving fechaIni at its default.
            this.fechaIni = Convert.ToDateTime(datosMaquina.inicioPrograma);
            this.idOperacionManual = datosMaquina.idOperacionManual;
            this.idSistemaDePaletizado = datosMaquina.idSistemaDePaletizado;
            this.id_contador_turno_tipo_DAT = datosMaquina.id_contador_turno_tipo_DAT;
            this.idHistorico_procesos = datosMaquina.idProceso;
            this.tieneCalidadTiempo = datosMaquina.tieneCalidadTiempo;
            this.distribuirTiempoOperacion = datosMaquina.distribuirTiempoOperacion;
            this.distribuirTiempoPreparacion = datosMaquina.distribuirTiempoPreparacion;       
        }

        /// <summary>
        /// Maps just ten values from an OF-assignment record; idRuta, the request flags, the
        /// counters, names, times and dates keep their defaults.
        /// </summary>
        public DatosMaquina(DatosMaquinaAsignarOF datosMaquina)
        {
            this.id = datosMaquina.id;
            this.nombre = datosMaquina.nombre;
            this.idOperacion = datosMaquina.idOperacion;
            this.idProceso = datosMaquina.idProceso;
            this.idHistoricoOperaciones = datosMaquina.idHistoricoOperaciones;
            this.numeroSerieHP = datosMaquina.nSerie;
            this.puestoOffline = datosMaquina.puestoOffline;
            this.multipuesto = datosMaquina.multipuesto;
            this.operacionPreviaFinalizada = datosMaquina.operacionPreviaFinalizada;
            this.operacionPreviaParada = datosMaquina.operacionPreviaParada;
        }
    

        // Desde la HornoInduccion.cs
        public DatosMaquina(FendaFen.Portable.Models.MaquinaModel.HornoInduccion datosMaquina)
        {
            // Copies the HornoInduccion fields; piece counts, manual, semiAutomatica, idOperario,
            // idHistorico_piezas, idSistemaDePaletizado and idHistorico_procesos are not mapped
            // and keep their defaults.
            this.id = datosMaquina.id;
            this.nombre = datosMaquina.nombre;
            this.idOperacion = datosMaquina.idOperacion;
            this.idRuta = datosMaquina.idRuta;
            this.idProceso = datosMaquina.idProceso;
            this.idProcesos_Tipo = datosMaquina.idProcesos_Tipo;
            this.idHistoricoOperaciones = datosMaquina.idHistoricoOperaciones;
            this.numeroSerieHP = datosMaquina.numeroSerieHP;
            this.coladaHP = datosMaquina.coladaHP;
            this.loteHP = datosMaquina.loteHP;
            this.conteoPiezasManual = datosMaquina.conteoPiezasManual;
            this.contadorAutomatico = datosMaquina.contadorAutomatico;
            this.puestoOffline = datosMaquina.puestoOffline;
            this.multipuesto = datosMaquina.multipuesto;
            this.escaneoPegatina_hmi = datosMaquina.escaneoPegatina_hmi;
            this.usa_Lotes = datosMaquina.usa_Lotes;
            this.solicitar_N_Serie = datosMaquina.solicitar_N_Serie;
            this.solicitar_Colada = datosMaquina.solicitar_Colada;
            this.solicitar_Lote = datosMaquina.solicitar_Lote;
            this.cambioDeHerramienta = datosMaquina.cambioDeHerramienta;
            this.ordenOperacion = datosMaquina.ordenOperacion;
            this._OF = datosMaquina.of;
            this.sugerirPiezas = datosMaquina.sugerirPiezas;
            this.tieneContadorAutomatico = datosMaquina.tieneContadorAutomatico;
            this.nombreCliente = datosMaquina.cliente;
            this.nombrePieza = datosMaquina.pieza;
            this.nombreOperacion = datosMaquina.nombreOperacion;
            this.cantidad = datosMaquina.cantidad;
            // tiempoEstimadoEjecucion goes straight into tiempoEstimado without unit conversion,
            // the same property that MaquinaData fills from tiempoEstimadoSegundos.
            this.tiempoEstimado = datosMaquina.tiempoEstimadoEjecucion;
            // fecha is assigned directly, with no conversion step.
            this.fechaIni = datosMaquina.fecha;
            this.idOperacionManual = datosMaquina.idOperacionManual;
            this.id_contador_turno_tipo_DAT = datosMaquina.id_contador_turno_tipo_DAT;

            this.tieneCalidadTiempo = datosMaquina.tieneCalidadTiempo;
            this.distribuirTiempoPreparacion = datosMaquina.distribuirTiempoPreparacion;
            this.distribuirTiempoOperacion = datosMaquina.distribuirTiempoOperacion;
        }

        // Desde la Instalacion.cs
        public DatosMaquina(FendaFen.Portable.Models.MaquinaModel.Instalacion datosMaquina)
        {
            // Narrowest of the source mappings: identity, operation, process, history id, the
            // serial, lot and colada values and the input flags only. idRuta, ordenOperacion, the
            // OF, the display names, times and dates keep their defaults.
            this.id = datosMaquina.id;
            this.nombre = datosMaquina.nombre;
            this.idOperacion = datosMaquina.idOperacion;
            this.idProceso = datosMaquina.idProceso;
            this.idProcesos_Tipo = datosMaquina.idProcesos_Tipo;
            this.idHistoricoOperaciones = datosMaquina.idHistoricoOperaciones;
            this.numeroSerieHP = datosMaquina.numeroSerieHP;
            this.coladaHP = datosMaquina.coladaHP;
            this.loteHP = datosMaquina.loteHP;
            this.conteoPiezasManual = datosMaquina.conteoPiezasManual;
            this.contadorAutomatico = datosMaquina.contadorAutomatico;
            this.puestoOffline = datosMaquina.puestoOffline;
            this.multipuesto = datosMaquina.multipuesto;
            this.escaneoPegatina_hmi = datosMaquina.escaneoPegatina_hmi;
            this.usa_Lotes = datosMaquina.usa_Lotes;
            this.solicitar_N_Serie = datosMaquina.solicitar_N_Serie;
            this.solicitar_Colada = datosMaquina.solicitar_Colada;
            this.solicitar_Lote = datosMaquina.solicitar_Lote;
            this.cambioDeHerramienta = datosMaquina.cambioDeHerramienta;
        }
    }
}
