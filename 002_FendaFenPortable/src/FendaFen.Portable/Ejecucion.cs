/*
 * Flat, settable record describing one execution entry, with ids for operation, machine, operator,
 * project and process type, plus descriptive texts, dates, counters and times. It has no behavior.
 * Value-type members such as DateTime, int and bool cannot be null, so any left unset read as
 * their defaults (DateTime.MinValue, 0 and false).
 */
using System;
namespace FendaFen.Portable
{
    public class Ejecucion
    {
        public int ordenPorMaquina { get; set; }
        public DateTime fechafin { get; set; }
        public int id { get; set; }
        public int idOperacion { get; set; }
        public int idMaquina { get; set; }
        public int idCanales { get; set; }
        public string nombreprograma { get; set; }
        public string descripcion { get; set; }
        public string parada { get; set; }
        public string mantenimiento { get; set; }
        public DateTime fechainicio { get; set; }
        public int tiempoAcumuladoOperacion { get; set; }
        public DateTime fechaIniAcumuladoOperacion { get; set; }
        public int tiemporeal { get; set; }
        public int duracionOtros { get; set; }
        public bool finalizado { get; set; }
        public int idOperario { get; set; }
        public bool validado { get; set; }
        public string lote { get; set; }
        public bool modificado { get; set; }
        public int idProyecto { get; set; }
        /// <summary>
        /// Several times appear twice, once as a string and once as an int with a Segundos suffix.
        /// Nothing here keeps each pair consistent, so whoever fills the object must set both.
        /// </summary>
        public string tiempoEst { get; set; }
        public int tiempoEstimadoSegundos { get; set; }
        public string tiempoPrep { get; set; }
        public int tiempoPreparacionSegundos { get; set; }
        public string procesos_Tipo { get; set; }
        public int idProcesos_Tipo { get; set; }
        public string operacion { get; set; }
        public string pieza { get; set; }
        public string refOF { get; set; }
        public string cliente { get; set; }
        public string subcliente { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword ref serve as a property name; the property's name
        /// itself is ref.
        /// </summary>
        public string @ref { get; set; }
        public string proyecto { get; set; }
        public string parte { get; set; }
        public string operario { get; set; }
        public int cantidad { get; set; }
        /// <summary>
        /// hechas is a double, unlike the int counters cantidad and repetidas, so it can hold
        /// fractional values.
        /// </summary>
        public double hechas { get; set; }      
        public int repetidas { get; set; }
        public string numeroSerie { get; set; }
        public string nombre { get; set; }
        public string linkCamara { get; set; }
        public string imagen { get; set; }
        public int ordenModelo { get; set; }
        public string logo { get; set; }
        public string tiempoProgramado { get; set; }

        public int potenMax { get; set; }
        public int potenmax2 { get; set; }

        public string textoPrograma { get; set; }
        public int numero { get; set; }
        public string tiempoPred { get; set; }
        public int tiempoPredSegundos { get; set; }
        public string inicioPrograma { get; set; }

        public string horaServidor { get; set; }




    }
}
