/*
 * Wraps a list of InyectoraEjecuciones records; the list stays null until assigned.
 */
using System.Collections.Generic;

namespace FendaFen.Portable
{
    public class InyectoraDataList
    {
        public List<InyectoraEjecuciones> ejecuciones { get; set; }

        public InyectoraDataList()
        {
           

        }

    }
}
