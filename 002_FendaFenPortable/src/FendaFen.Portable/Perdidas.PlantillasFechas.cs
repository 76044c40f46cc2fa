/*
 * Constructs the Perdidas page and exposes three two-line templates (description, start date, end
 * date), each built from a pair of string keys.
 */
using FendaFen.Portable.Idiomas;
using System.Dynamic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Perdidas : ContentPage
    {
		public Perdidas ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Expression-bodied, so every read calls CrearPlantillaDosLineas again instead of caching
        /// one template.
        /// </summary>
        private DataTemplate PlantillaDescripcion => CrearPlantillaDosLineas("descripcionPrimeraLinea", "descripcionSegundaLinea");

        private DataTemplate PlantillaFechaInicio => CrearPlantillaDosLineas("fechainitxtSinHora", "horainitxt");

        private DataTemplate PlantillaFechaFin => CrearPlantillaDosLineas("fechafintxtSinHora", "horafintxt");
    }
}
