/*
 * Request values for theoretical frequencies: three int ids and two flags, left at 0 and false by
 * the empty constructor.
 */
namespace FendaFen.Portable.Models.Calidad
{
    public class CrearFrecuenciasTeoricasRequest
    {
        public int idOperacion { get; set; }
        public bool resetearEnCambioOperario { get; set; }
        public int idOperario { get; set; }
        public int idMaquina { get; set; }
        public bool cambioDeHerramienta { get; set; }

        public CrearFrecuenciasTeoricasRequest()
        {
        }
    }
}
