/*
 * Builds the row template for a list of serial numbers: each row is a half-width, white-bordered
 * dark entry editing the bound item's nSerie.
 */
using Plugin.Media;
using Xamarin.Forms;

namespace FendaFen.Portable
{
	public partial class AltasBajasConsumibles_Alta : ContentPage
	{
		private DataTemplate CrearPlantillaNserie ()
		{
			// The factory runs once per created row, so rows never share controls.
			return new DataTemplate(() =>
			{
            Entry entryNserie = new Entry();
            Grid.SetColumn(entryNserie, 0);

            // TwoWay writes typed text back into the item's nSerie property.
            entryNserie.SetBinding(Entry.TextProperty, new Binding() { Path = "nSerie", Mode = BindingMode.TwoWay });

            entryNserie.BackgroundColor = Color.FromHex("#333");
            // Equal star widths split the row 50/50; the second column stays empty.
            Grid gridfila = new Grid() { 
                    ColumnDefinitions = { 
                        new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) } 
                        ,new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) }
                        } 
                };

            var radBorder = new Telerik.XamarinForms.Primitives.RadBorder()
            { BorderColor = Color.White, CornerRadius = 5, Margin = 15 };
            radBorder.Content = entryNserie;
            // Added without a column setting, the border lands in column 0.
            gridfila.Children.Add(radBorder);
            return gridfila;
			});
		}
	}
}
