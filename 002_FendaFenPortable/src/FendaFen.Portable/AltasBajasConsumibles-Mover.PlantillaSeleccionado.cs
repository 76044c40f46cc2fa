/*
 * Builds the selection-column template: a centered white checkbox two-way bound to each row's
 * "seleccionado" value, with changes also reported to the page's handler.
 */
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	public partial class AltasBajasConsumibles_Mover : ContentPage
	{
		private DataTemplate CrearPlantillaSeleccionado()
		{
			// The factory runs once per created cell, so each checkbox gets its own binding and
			// handler subscription.
			return new DataTemplate(() =>
			{
				var checkBox = new CheckBox
				{
					HorizontalOptions = LayoutOptions.Center,
					Color = Color.White
				};
				checkBox.SetBinding(CheckBox.IsCheckedProperty, "seleccionado", BindingMode.TwoWay);
				checkBox.CheckedChanged += CheckBox_CheckedChanged;
				return checkBox;
			});
		}
	}
}
