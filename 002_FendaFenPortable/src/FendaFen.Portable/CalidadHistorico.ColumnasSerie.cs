/*
 * Two shared templates each build a two-row grid with a size-20 label bound to a named property,
 * placed over an empty label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	public partial class CalidadHistorico : ContentPage
	{
		/// <summary>
		/// The lambda runs on each instantiation, so every item gets its own grid.
		/// </summary>
		private static readonly DataTemplate SerieTemplate = new DataTemplate (() => CreateTemplateGrid ("NSerie"));

		private static readonly DataTemplate CorrectasTemplate = new DataTemplate (() => CreateTemplateGrid ("correctas"));

		private static Grid CreateTemplateGrid (string path)
		{
			var header = new Label {
				Margin = new Thickness (0, 15, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				FontSize = 20
			};
			Grid.SetRow (header, 0);
			// The path resolves against each item's binding context.
			header.SetBinding (Label.TextProperty, path);

			var detail = new Label {
				Margin = new Thickness (0, 0, 0, 15),
				HorizontalOptions = LayoutOptions.Start,
				Text = "",
				FontSize = 20
			};
			Grid.SetRow (detail, 1);

			var grid = new Grid ();
			grid.Children.Add (header);
			grid.Children.Add (detail);
			return grid;
		}
	}
}
