/*
 * Order, customer, part and operation identifiers for one operation. It derives from BaseModel,
 * but none of these setters notify, so bound views read each value once.
 */
using FendaFen.Portable.ViewModels;

namespace FendaFen.Portable.Models.MaquinaModels
{
    public class Operaciones : BaseModel
    {
        public int idOperacion { get; set; }
        public string numeroOF { get; set; }
        public string nombreCliente { get; set; }
        public string nombrePieza { get; set; }
        public string nombreParte { get; set; }
        public string nombreOperacion { get; set; }
        public int idParte { get; set; }
        public int idRuta { get; set; }
    }
}
