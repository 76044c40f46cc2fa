namespace FendaFen.Portable
{
    // Auxiliares de la página de hornos: HMIHornos solo los crea.
    public class MetodosGlobales { }
    public class MetodosCiclo { }
    public class MetodosVista { }
    public class MetodosStandard { }
}
