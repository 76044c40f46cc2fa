/*
 * Quality settings for an operation: a reset flag, three control ids, a primerasPiezasNum count
 * and an inputarSoloDecimales flag, all at type defaults after the empty constructor.
 */
namespace FendaFen.Portable.Models.Calidad
{
    public class configuracionCalidadOperacion
    {
        public bool resetearFrecuencia { get; set; }
        public int IdControlarCotasNoCriticas { get; set; }
        public int IdControlarCotasCriticas { get; set; }
        public int primerasPiezasNum { get; set; }
        public int IdObservacionPiezas { get; set; }
        public bool inputarSoloDecimales { get; set; }

        public configuracionCalidadOperacion()
        {
        }
    }
}
