/*
 * Builds the cell templates for the part and operation columns, each a two-row grid of labels
 * bound to a pair of text properties on the row's item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable
{
	public partial class CalidadHistorico : ContentPage
	{
		private DataTemplate CrearPlantillaParte()
		{
			// The factory runs once per displayed item, so each row gets its own grid.
			return new DataTemplate(() => CrearRejillaDosLineas("PartePrimeraParte", "ParteSegundaParte"));
		}

		private DataTemplate CrearPlantillaOperacion()
		{
			return new DataTemplate(() => CrearRejillaDosLineas("OperacionPrimeraParte", "OperacionSegundaParte"));
		}

		private static View CrearRejillaDosLineas(string rutaPrimeraLinea, string rutaSegundaLinea)
		{
			var rejilla = new Grid();

			// The top margin here and the bottom margin on the second label pad the pair as one
			// block, with no gap between the lines.
			var primeraLinea = new Label
			{
				Margin = new Thickness(0, 15, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				FontSize = 20
			};
			Grid.SetRow(primeraLinea, 0);
			// Paths resolve against each row's binding context by name, so a misspelled path
			// leaves the label empty.
			primeraLinea.SetBinding(Label.TextProperty, rutaPrimeraLinea);
			rejilla.Children.Add(primeraLinea);

			var segundaLinea = new Label
			{
				Margin = new Thickness(0, 0, 0, 15),
				HorizontalOptions = LayoutOptions.Start,
				FontSize = 20
			};
			Grid.SetRow(segundaLinea, 1);
			segundaLinea.SetBinding(Label.TextProperty, rutaSegundaLinea);
			rejilla.Children.Add(segundaLinea);

			return rejilla;
		}
	}
}
