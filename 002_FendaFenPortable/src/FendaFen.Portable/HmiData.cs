/*
 * Groups lists of MaquinaDat, Eje, Ejecucion and TiempoReal records; any list not assigned stays
 * null.
 */
using System.Collections.Generic;

namespace FendaFen.Portable
{
    public class HmiData
    {
        public List<MaquinaDat> maquinas { get; set; }
        public List<Eje> ejes { get; set; }
        public List<Ejecucion> ejecuciones { get; set; }
        public List<TiempoReal> tiempoReal { get; set; }
    }
}
