/*
 * Builds two row templates for the consumables planning page. The first shows a bound
 * estimated-time text in a per-item colour. The second shows a tappable icon that hands its row's
 * item to Lupa_clicked.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FendaFen.Portable.Models.Consumibles;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable
{
	public partial class Planificado_consumibles : ContentPage
	{
		private DataTemplate CrearPlantillaTiempoEstimado()
		{
			// The factory runs for each created cell, so every row gets its own controls, with
			// bindings resolved against that row's data.
			return new DataTemplate(() =>
			{
				var grid = new Grid();
				var label = new Label
				{
					FontSize = 20,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.TextProperty, "tiempoEstimadoConsumibleAuxi");
				label.SetBinding(Label.TextColorProperty, "tiempoEstimadoConsumibleColor");
				grid.Children.Add(label);
				return grid;
			});
		}

		private DataTemplate CrearPlantillaLupa()
		{
			return new DataTemplate(() =>
			{
				var label = new Label
				{
					FontFamily = "FontIcono",
					FontSize = 30,
					HorizontalTextAlignment = TextAlignment.Center,
					Text = "\uE906",
					TextColor = Color.FromRgb(54, 168, 132),
					VerticalTextAlignment = TextAlignment.Center
				};
				var tap = new TapGestureRecognizer();
				// Binding "." makes the whole row item the parameter, which the Tapped handler
				// receives as the event args' Parameter.
				tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				tap.Tapped += Lupa_clicked;
				label.GestureRecognizers.Add(tap);
				return label;
			});
		}
	}
}
