/*
 * Pairs a machine id with a process-history id, both set as strings through the constructor.
 */
namespace FendaFen.Portable
{
    public class OFRequestClass
    {

        public string idMaquina { get; set; }
        public string idHistoricoProcesos { get; set; }


        public OFRequestClass(string idMaquina, string idHistoricoProcesos)
        {
            this.idMaquina = idMaquina;
            this.idHistoricoProcesos = idHistoricoProcesos;
        }
    }
}
