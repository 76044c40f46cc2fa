/*
 * Plain record of four per-machine time values, two of them for preparation, with no logic or
 * notification.
 */
namespace FendaFen.Portable.Models.MaquinaModel
{
    public class TiempoMaquina
    {
        public int idMaquina { get; set; }
        public int tiempoLotePrep { get; set; }
        public int tiempoLote { get; set; }
        public int tiempoUltimaPiezaPrep { get; set; }
        public int tiempoUltimaPieza { get; set; }
    }
}
