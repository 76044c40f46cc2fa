namespace FendaFen.Portable
{
    // Las plantillas de los números de serie de los utillajes en los combos de cada fila: las de rg.rh y rg.ri
    public partial class pruebaTimer
    {
        private object CrearPlantillaSerieUtillaje()
        {
            return new rg.rh { parentValues = new object[] { this }, root = this }.LoadDataTemplate();
        }

        private object CrearPlantillaSerieUtillajeSeleccionada()
        {
            return new rg.ri { parentValues = new object[] { this }, root = this }.LoadDataTemplate();
        }
    }
}
