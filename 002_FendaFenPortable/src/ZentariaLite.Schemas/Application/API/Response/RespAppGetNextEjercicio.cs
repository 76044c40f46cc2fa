/*
 * Response data carrying a single integer Ejercicio value.
 */
namespace ZentariaLite.Schemas.Application.API.Response {
    public partial class RespAppGetNextEjercicio {

        public int Ejercicio { get; set; }
    }
}
