/*
 * Request data for a transfer order. The departure date may be null, and the lines are carried as
 * a single string.
 */
using System;

namespace ZentariaLite.Schemas.Application.API.Request {
    public partial class GenerarPedidoTraspasoRequest {

        public int AlmacenOrigen { get; set; }
        public DateTime? FechaSalida { get; set; }
        public int AlmacenDestino { get; set; }
        public string Referencia { get; set; }
        public string Observacion { get; set; }
        public string Lstoflistlineastraspaso { get; set; }
    }
}
