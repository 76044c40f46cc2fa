namespace FendaFen.Portable.Clases
{
    // Operación que está fuera del taller (una fila de la lista de operaciones fuera)
    public class Fuera
    {
    }
}
