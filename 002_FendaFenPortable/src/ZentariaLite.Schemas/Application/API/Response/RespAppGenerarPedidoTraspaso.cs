/*
 * Response data holding a numeric result, a description and a textual state.
 */
namespace ZentariaLite.Schemas.Application.API.Response {
    public partial class RespAppGenerarPedidoTraspaso {

        public int Respuesta { get; set; }
        public string Descripcion { get; set; }
        public string Estado { get; set; }
    }
}
