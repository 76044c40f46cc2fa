namespace FendaFen.Portable.Converters
{
    // Línea de cantidades que muestra el selector de acciones de cantidades (FormatActionCantidadesPickerConverter).
    public class LINEASCANTIDAD
    {
    }
}
