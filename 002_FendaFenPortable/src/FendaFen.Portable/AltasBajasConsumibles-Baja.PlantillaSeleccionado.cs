/*
 * Builds the grid's selection cell: a centred white check box whose checked state follows each
 * row's seleccionado value through a one-way binding, so ticking it writes nothing back to the
 * row.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles_Baja : ContentPage
    {
        private static DataTemplate CrearPlantillaSeleccionado()
        {
            return new DataTemplate(() =>
            {
                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Color = Color.White
                };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("seleccionado", BindingMode.OneWay));
                return checkBox;
            });
        }
    }
}
