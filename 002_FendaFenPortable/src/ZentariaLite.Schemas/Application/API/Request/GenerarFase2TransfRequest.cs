/*
 * Data-only request carrying origin and destination ids, a date held as text, a reference and
 * document, series and number identifiers. No defaults are set beyond the type defaults.
 */
namespace ZentariaLite.Schemas.Application.API.Request {
    public partial class GenerarFase2TransfRequest {
        public int IdOrigen { get; set; }
        public string Fecha { get; set; }
        public int IdDestino { get; set; }
        public string Referencia { get; set; }
        public string Fase1 { get; set; }
        public bool Parametro { get; set; }
        public int IdDocumento { get; set; }
        public int IdLINDocumento { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public string Emp { get; set; }
        public string Suc { get; set; }
        public string Alm { get; set; }
    }
}
