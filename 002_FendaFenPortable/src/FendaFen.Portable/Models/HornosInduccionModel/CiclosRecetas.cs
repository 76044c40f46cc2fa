/*
 * Plain mutable data holder for one cycle record, keeping the cycle time both as an integer and as
 * preformatted text, plus counts, a timestamp and a cut-off flag.
 */
using Newtonsoft.Json;
using System;

namespace FendaFen.Portable.Models.HornosInduccionModel
{
    public class CiclosRecetas
    {
        public int numeroCiclo { get; set; }
        public int piezas { get; set; }
        public int cantidadTotal { get; set; }
        public int tiempoCiclo { get; set; }
        public DateTime fechaHora { get; set; }
        public bool cicloCortado { get; set; }
        public string piezasAcumuladas { get; set; }
        public string tiempoCicloFormatoHoras { get; set; }

        public CiclosRecetas()
        {

        }
    }
}
