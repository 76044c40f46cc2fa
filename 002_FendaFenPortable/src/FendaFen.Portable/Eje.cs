/*
 * Plain settable record for one entry tied to a machine by iDmaquina, with identity, display order
 * and numeric limits given as paired maximum and alarm values. It has no logic or validation.
 */
using System;

namespace FendaFen.Portable
{
    public class Eje
    {
        public int id { get; set; }
        public int iDmaquina { get; set; }
        public String nombre { get; set; }
        public bool motor { get; set; }

        public int orden { get; set; }
        public double feedMinimo { get; set; }
        public double feedMaximo { get; set; }
        public double tempMax { get; set; }
        public double tempAlarm { get; set; }
        public double consumMax { get; set; }
        public double consumAlarm { get; set; }
        public bool principal { get; set; }
        public int potenMin { get; set; }
        public int potenMax { get; set; }


    }
}
