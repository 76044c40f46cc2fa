/*
 * Declares a Xamarin.Forms page class with no members of its own here, plus two plain data types:
 * a wrapper that holds a list under the property data, and a flat record of readings for one
 * machine at one moment. Neither type has logic. Every property has a public getter and setter,
 * and each class has a public parameterless constructor, so code can create an instance and fill
 * it one property at a time.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class HMIImpresoras : ContentPage
    {
    }

    public class TiempoRealImpresoraList
    {
        /// <summary>
        /// The constructor does not create this list, so data is null until something assigns it.
        /// </summary>
        public List<TiempoRealImpresora> data { get; set; }

        public TiempoRealImpresoraList() { }

    }

    public class TiempoRealImpresora
    {
        public int id { get; set; }
        public int idMaquina { get; set; }
        /// <summary>
        /// fecha is a DateTime while horaServidor is kept as text, and nothing here converts
        /// between them.
        /// </summary>
        public DateTime fecha { get; set; }
        public string inicioPrograma { get; set; }
        public string nombrePrograma { get; set; }
        public int lineaPrograma { get; set; }
        public int herramientaActual { get; set; }
        public int idHistorico_Procesos { get; set; }
        public int idCanales { get; set; }
        public int idOperario { get; set; }
        public int tipoEjecucion { get; set; }
        public int tReal { get; set; }
        public int idProcesos_tipo { get; set; }
        public double desbobinadora { get; set; }
        public double tomaDeAlimentacion { get; set; }
        public double accionadorRodilloEnfriamiento { get; set; }
        public double bobinadora { get; set; }
        public double secadorTempBCD { get; set; }
        public double secadorTunelTempBCD { get; set; }
        public double potenciaInstantanea { get; set; }
        public double kwhTotales { get; set; }
        public double speed { get; set; }
        public string of { get; set; }
        public string cliente { get; set; }
        public string pieza { get; set; }
        public string parte { get; set; }
        public string operacion { get; set; }
        public string nSeriePieza { get; set; }
        public int tiempoEstimadoEjecucion { get; set; }
        public int tiempoPredictivoEjecucion { get; set; }
        public string horaServidor { get; set; }
        public TiempoRealImpresora() { }
    }
  
}
