using Xamarin.Forms;

namespace FendaFen.Portable
{
	public partial class Instalaciones : ContentPage
	{
		// Valores del eje del termómetro y de la barra: las plantillas de valor.
		private object CrearPlantillaEjeTemperatura()
		{
			// Each call builds a new Label from a fresh template.
			return CrearPlantillaValor().CreateContent();
		}

		private object CrearPlantillaEjePosicion()
		{
			return CrearPlantillaValorCompacta().CreateContent();
		}
	}
}
