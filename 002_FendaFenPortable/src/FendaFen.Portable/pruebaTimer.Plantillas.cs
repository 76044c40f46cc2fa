namespace FendaFen.Portable
{
    // Las plantillas de los números de serie de los utillajes en los combos de cada fila: las de PlantillaSerie y PlantillaSerieSeleccionada
    public partial class pruebaTimer
    {
        private object CrearPlantillaSerieUtillaje()
        {
            return new PlantillaValoresPieza1.PlantillaSerie { parentValues = new object[] { this }, root = this }.LoadDataTemplate();
        }

        private object CrearPlantillaSerieUtillajeSeleccionada()
        {
            return new PlantillaValoresPieza1.PlantillaSerieSeleccionada { parentValues = new object[] { this }, root = this }.LoadDataTemplate();
        }
    }
}
