/*
 * Response data holding a numeric result code, header id, description, and an integer state with
 * its reason.
 */
namespace ZentariaLite.Schemas.Application.API.Response {
    public partial class AppGenerarFase2TransfRespuesta {

        public int Respuesta { get; set; }
        public int IdCabecera { get; set; }
        public string Descripcion { get; set; }
        public int Estado { get; set; }
        public string MotivoEstado { get; set; }
    }
}
