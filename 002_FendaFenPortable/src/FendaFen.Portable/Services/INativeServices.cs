namespace FendaFen.Portable.Services
{
    // Servicios que da la plataforma (DependencyService): el formato de los números del dispositivo.
    public interface INativeServices
    {
        /// <summary>
        /// Each platform registers the implementation. Callers display the returned text as it is.
        /// </summary>
        string FormatDouble(double value);
    }
}
