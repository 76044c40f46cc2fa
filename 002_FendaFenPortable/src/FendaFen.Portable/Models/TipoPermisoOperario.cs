namespace FendaFen.Portable.Models
{
    // Permiso del operario en una máquina (GlobalObject.UserData.permisosMaquinasL): 2, realiza y ficha en ella
    public enum TipoPermisoOperario
    {
        RealizadorYCodigos = 2
    }
}
