using FendaFen.Portable.Idiomas;
using System.Dynamic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Perdidas : ContentPage
    {
		public Perdidas ()
		{
			InitializeComponent ();
		}

        private DataTemplate PlantillaDescripcion => CrearPlantillaDosLineas("descripcionPrimeraLinea", "descripcionSegundaLinea");

        private DataTemplate PlantillaFechaInicio => CrearPlantillaDosLineas("fechainitxtSinHora", "horainitxt");

        private DataTemplate PlantillaFechaFin => CrearPlantillaDosLineas("fechafintxtSinHora", "horafintxt");

        private static DataTemplate CrearPlantillaDosLineas(string rutaPrimeraLinea, string rutaSegundaLinea)
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                var primeraLinea = new Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20
                };
                Grid.SetRow(primeraLinea, 0);
                primeraLinea.SetBinding(Label.TextProperty, rutaPrimeraLinea);
                grid.Children.Add(primeraLinea);

                var segundaLinea = new Label
                {
                    Margin = new Thickness(0, 0, 5, 15),
                    FontSize = 20
                };
                Grid.SetRow(segundaLinea, 1);
                segundaLinea.SetBinding(Label.TextProperty, rutaSegundaLinea);
                grid.Children.Add(segundaLinea);

                return grid;
            });
        }
    }
}
