/*
 * Wraps a machine id, set once through the constructor, as a request object.
 */
namespace FendaFen.Portable
{
    public class DatosTiempoRealEjesRequest
    {
        public int IdMaquina { get; set; }

        public DatosTiempoRealEjesRequest(int idM)
        {
            IdMaquina = idM;
        }
    }
}
