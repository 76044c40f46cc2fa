/*
 * Request and response shapes for machine shift data. `TurnoSemanaRequest` and
 * `UltimaOperacionRequest` send a machine id with a date or a date range. `TurnoDB` wraps one
 * `Turno` under a `data` property, and `TurnoRequestList` wraps a list of weekly `TurnoRequest`
 * calendars the same way. `CrearTipoFichajesRequest` is the only type with logic: its constructor
 * copies its arguments and parses an optional end date.
 */
using System;
using System.Collections.Generic;

namespace FendaFen.Portable
{
    public class TurnoSemanaRequest
    {
        public string idMaquina { get; set; }
        public DateTime fecha { get; set; }
    }

    public class TurnoDB
    {
        /// <summary>
        /// Nesting the shift under `data` means a payload with a top-level data object maps onto
        /// this type.
        /// </summary>
        public Turno data { get; set; }
    }

    public class Turno
    {
        public string idMaquina { get; set; }
        public string idOperario { get; set; }
        public DateTime fechaInicio { get; set; }
        public DateTime fechaFin { get; set; }
        public DateTime fecha { get; set; }
        public DateTime fechaIniTurno { get; set; }
        public DateTime horaActual { get; set; }
        /// <summary>
        /// Reports whether the machine has a shift at all; when it is false, the date fields above
        /// may hold only their defaults.
        /// </summary>
        public bool tieneTurno { get; set; }
    }

    public class UltimaOperacionRequest
    {
        public string idMaquina { get; set; }
        public DateTime fechaInicio { get; set; }
        public DateTime fechaFin { get; set; }
    }

    public class TurnoRequestList
    {
        /// <summary>
        /// Each entry is one machine's full weekly calendar, as laid out in TurnoRequest.
        /// </summary>
        public List<TurnoRequest> data { get; set; }
    }

    public class TurnoRequest
    {
        public int idCalendarioSemanas { get; set; }
        /// <summary>
        /// This id is an int, while the other requests in this file carry idMaquina as a string.
        /// </summary>
        public int idMaquina { get; set; }

        /// <summary>
        /// Seven days, each with morning, afternoon and night shifts and a start and end for each,
        /// give 42 DateTime properties in total.
        /// </summary>
        public DateTime lunesMannanaInicio { get; set; }
        public DateTime lunesMannanaFin { get; set; }
        public DateTime lunesTardeInicio { get; set; }
        public DateTime lunesTardeFin { get; set; }
        public DateTime lunesNocheInicio { get; set; }
        public DateTime lunesNocheFin { get; set; }

        public DateTime martesMannanaInicio { get; set; }
        public DateTime martesMannanaFin { get; set; }
        public DateTime martesTardeInicio { get; set; }
        public DateTime martesTardeFin { get; set; }
        public DateTime martesNocheInicio { get; set; }
        public DateTime martesNocheFin { get; set; }

        public DateTime miercolesMannanaInicio { get; set; }
        public DateTime miercolesMannanaFin { get; set; }
        public DateTime miercolesTardeInicio { get; set; }
        public DateTime miercolesTardeFin { get; set; }
        public DateTime miercolesNocheInicio { get; set; }
        public DateTime miercolesNocheFin { get; set; }

        public DateTime juevesMannanaInicio { get; set; }
        public DateTime juevesMannanaFin { get; set; }
        public DateTime juevesTardeInicio { get; set; }
        public DateTime juevesTardeFin { get; set; }
        public DateTime juevesNocheInicio { get; set; }
        public DateTime juevesNocheFin { get; set; }

        public DateTime viernesMannanaInicio { get; set; }
        public DateTime viernesMannanaFin { get; set; }
        public DateTime viernesTardeInicio { get; set; }
        public DateTime viernesTardeFin { get; set; }
        public DateTime viernesNocheInicio { get; set; }
        public DateTime viernesNocheFin { get; set; }

        public DateTime sabadoMannanaInicio { get; set; }
        public DateTime sabadoMannanaFin { get; set; }
        public DateTime sabadoTardeInicio { get; set; }
        public DateTime sabadoTardeFin { get; set; }
        public DateTime sabadoNocheInicio { get; set; }
        public DateTime sabadoNocheFin { get; set; }

        public DateTime domingoMannanaInicio { get; set; }
        public DateTime domingoMannanaFin { get; set; }
        public DateTime domingoTardeInicio { get; set; }
        public DateTime domingoTardeFin { get; set; }
        public DateTime domingoNocheInicio { get; set; }
        public DateTime domingoNocheFin { get; set; }
    }

    public class CrearTipoFichajesRequest
    {
        public int idClient;
        public int numoperario;

        public List<int> idActivos;
        public List<int> idTerminados;
        public List<int> idMaquinas;
        public List<string> notas;
        public bool terminadoAutomaticamente;
        public DateTime fechaFin;

        /// <summary>
        /// The lists are stored by reference and not copied, so later changes the caller makes to
        /// them also appear in this request. The idMaquina argument is stored in the idMaquinas
        /// field.
        /// </summary>
        public CrearTipoFichajesRequest(int idClient, int numoperario, List<int> idActivos, List<int> idTerminados, List<int> idMaquina, List<string> notas, bool terminadoAutomaticamente = false, string fechaFin =  "")
        {
            this.idClient = idClient;
            this.numoperario = numoperario;
            this.idActivos = idActivos;
            this.idTerminados = idTerminados;
            this.idMaquinas = idMaquina;
            this.notas = notas;
            this.terminadoAutomaticamente = terminadoAutomaticamente;

            // With the default empty string, fechaFin is never assigned and keeps
            // default(DateTime), which is DateTime.MinValue. A null argument does not equal "" and
            // so goes on to DateTime.Parse, which throws ArgumentNullException.
            if (fechaFin!="")
            {
                // DateTime.Parse reads the text using the current culture and throws
                // FormatException if it cannot parse it.
                this.fechaFin = DateTime.Parse(fechaFin);
            }
        }
    }
}
