/*
 * Request and response shapes for counting an operation's pieces and for finishing or stopping it
 * with the pieces done. Each request's constructor copies its arguments straight into public
 * settable properties, and the count answer comes as ConteoResponse items inside
 * ConteoResponseList.data. GuardarConteoRequest and FinalizarAsignacionOfflineRequest carry the
 * same piece counts and serial, colada and lote values, but the second one types every id as a
 * string.
 */
using System;
using System.Collections.Generic;

namespace FendaFen.Portable.Models.FinalizarPararOperacion
{
    /// <summary>
    /// Petición del conteo de piezas de una operación
    /// </summary>
    public class GetConteoRequest
    {
        public int idOperacion { get; set; }

        public GetConteoRequest(int idOperacion)
        {
            this.idOperacion = idOperacion;
        }
    }

    /// <summary>
    /// Conteo de piezas de una operación: las hechas y las que hay que producir
    /// </summary>
    public class ConteoResponse
    {
        public int hechos { get; set; }
        public int cantidad { get; set; }
    }

    public class ConteoResponseList
    {
        /// <summary>
        /// Starts as an empty list, so a ConteoResponseList built with new can be looped over
        /// without a null check.
        /// </summary>
        public List<ConteoResponse> data { get; set; } = new List<ConteoResponse>();
    }

    /// <summary>
    /// Guarda el conteo de la operación al finalizarla en un puesto offline
    /// </summary>
    public class GuardarConteoRequest
    {
        public int idProceso { get; set; }
        /// <summary>
        /// The only string id of this request; idProceso, idMaquina, idOperario and
        /// idHistoricoOperaciones are ints.
        /// </summary>
        public string idOperacion { get; set; }
        public int idMaquina { get; set; }
        public int idOperario { get; set; }
        public int piezasTerminadas { get; set; }
        public int piezasAchatarradas { get; set; }
        public int piezasApartadas { get; set; }
        public int idHistoricoOperaciones { get; set; }
        public string nSerie { get; set; }
        /// <summary>
        /// A DateTime the constructor requires, unlike FinalizarAsignacionOfflineRequest, where
        /// fecha may be left at its default.
        /// </summary>
        public DateTime fecha { get; set; }
        public bool terminarOperacion { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }

        /// <summary>
        /// All thirteen parameters are required and have no defaults. The three piece counts are
        /// adjacent ints, so they must come in the declared order: finished, scrapped, then set
        /// aside.
        /// </summary>
        public GuardarConteoRequest(int idProceso, string idOperacion, int idMaquina, int idOperario, int piezasTerminadas, int piezasAchatarradas, int piezasApartadas, int idHistoricoOperaciones, string nSerie, DateTime fecha, bool terminarOperacion, string colada, string lote)
        {
            this.idProceso = idProceso;
            this.idOperacion = idOperacion;
            this.idMaquina = idMaquina;
            this.idOperario = idOperario;
            this.piezasTerminadas = piezasTerminadas;
            this.piezasAchatarradas = piezasAchatarradas;
            this.piezasApartadas = piezasApartadas;
            this.idHistoricoOperaciones = idHistoricoOperaciones;
            this.nSerie = nSerie;
            this.fecha = fecha;
            this.terminarOperacion = terminarOperacion;
            this.colada = colada;
            this.lote = lote;
        }
    }

    /// <summary>
    /// Finaliza o para la operación de una máquina con las piezas hechas
    /// </summary>
    public class FinalizarAsignacionOfflineRequest
    {
        public string idMaquina { get; set; }
        public string idOperacion { get; set; }
        public string idProceso { get; set; }
        public string idHistoricoOperaciones { get; set; }
        public bool esSemiautomatica { get; set; }
        public int piezasTerminadas { get; set; }
        public int piezasAchatarradas { get; set; }
        public int piezasApartadas { get; set; }
        public string nSerie { get; set; }
        public bool puestoOffline { get; set; }
        public DateTime fecha { get; set; }
        public bool terminarOperacion { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }
        /// <summary>
        /// The constructor doesn't set these two flags, so they start false and must be assigned
        /// after construction.
        /// </summary>
        public bool finalizar_OFO { get; set; }
        public bool parar_OFO { get; set; }

        /// <summary>
        /// Nine parameters are required. If the rest are left out, puestoOffline and
        /// terminarOperacion are false, colada and lote are empty strings, and fecha is
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public FinalizarAsignacionOfflineRequest(string idMaquina, string idOperacion, string idProceso, string idHistoricoOperaciones, bool esSemiautomatica, int piezasTerminadas, int piezasAchatarradas, int piezasApartadas, string nSerie, bool puestoOffline = false, DateTime fecha = default, bool terminarOperacion = false, string colada = "", string lote = "")
        {
            this.idMaquina = idMaquina;
            this.idOperacion = idOperacion;
            this.idProceso = idProceso;
            this.idHistoricoOperaciones = idHistoricoOperaciones;
            this.esSemiautomatica = esSemiautomatica;
            this.piezasTerminadas = piezasTerminadas;
            this.piezasAchatarradas = piezasAchatarradas;
            this.piezasApartadas = piezasApartadas;
            this.nSerie = nSerie;
            this.puestoOffline = puestoOffline;
            this.fecha = fecha;
            this.terminarOperacion = terminarOperacion;
            this.colada = colada;
            this.lote = lote;
        }
    }
}
