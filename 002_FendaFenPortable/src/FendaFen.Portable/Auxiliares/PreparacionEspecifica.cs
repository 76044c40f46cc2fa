namespace FendaFen.Portable.Auxiliares
{
    /// <summary>
    /// Línea de una preparación específica: si está completada ("1", "2") y si tiene alertas
    /// </summary>
    public class PreparacionEspecifica
    {
        /// <summary>
        /// It is a string, so compare it with "1" or "2" as text.
        /// </summary>
        public string Completada { get; set; }
        public bool ConAlertas { get; set; }
    }
}
