/*
 * Plain settable record of one machine's live readings such as rpm, temp and consumo, plus
 * operator, potenciometro values, program line and avanceGeneral. It has no logic.
 */
namespace FendaFen.Portable
{
    public class TiempoReal
    {
        public double rpm { get; set; }
        public double temp { get; set; }
        public double consumo { get; set; }
        public int idmaquina { get; set; }
        public int idoperario { get; set; }
        public int potenciometro { get; set; }
        public int potenciometro2 { get; set; }
        public int lineaPrograma { get; set; }
        public string operario { get; set; }
        public double avanceGeneral { get; set; }

    }
}
