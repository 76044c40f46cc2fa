namespace FendaFen.Portable.Controls
{
    /// <summary>
    /// Posición del icono de una entrada de texto, que se avisa cuando cambia
    /// </summary>
    public enum EntryIconPosition
    {
    }
}
