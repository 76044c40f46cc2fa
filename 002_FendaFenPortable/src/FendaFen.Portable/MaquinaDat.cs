/*
 * Plain settable record for one machine, with identity, brand fields, network address and port,
 * control and status texts, a type code, and the canalesActivos and ejesActivos counts. It carries
 * no logic, and unset int and bool members read as 0 and false.
 */
using System;
namespace FendaFen.Portable
{
    public class MaquinaDat
    {
        public int id { get; set; }
        public String marca { get; set; }  
        public String nombre { get; set; }
        public String ip { get; set; }
        public int puerto { get; set; }
        public String control { get; set; }
        public bool puestoOffline { get; set; }
        public int tipo_maquina { get; set; }
        public String log { get; set; }
        public String alarma { get; set; }
        public String programado { get; set; }
        public String imagen{ get; set; }
        public String logo { get; set; }
        public String marca1 { get; set; }
        public int idMarca { get; set; }
        public int canalesActivos { get; set; }
        public int ejesActivos { get; set; }



    }
}
