using Xamarin.Forms;

namespace FendaFen.Portable
{
    // Plantillas de los números de serie de los utillajes en el combo de cada fila: las de CrearPlantillaSerie
    public partial class CalidadTiempo : ContentPage
    {
        /// <summary>
        /// CreateContent builds a fresh view tree each call, so every combo item gets its own view.
        /// </summary>
        private object CrearPlantillaSerieUtillaje()
        {
            return CrearPlantillaSerie().CreateContent();
        }

        private object CrearPlantillaSerieUtillajeSeleccionada()
        {
            return CrearPlantillaSerieSeleccionada().CreateContent();
        }
    }
}
