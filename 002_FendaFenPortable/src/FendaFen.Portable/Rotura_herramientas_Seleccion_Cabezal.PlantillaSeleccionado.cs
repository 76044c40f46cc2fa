/*
 * Builds the item template for a selection column: each item shows a centred white check box bound
 * two-way to its "seleccionado" property, and changes are reported to CheckBox_CheckedChanged.
 */
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class Rotura_herramientas_Seleccion_Cabezal : ContentPage
    {
        private DataTemplate CrearPlantillaSeleccionado()
        {
            // The factory runs once per rendered item, so each row gets its own check box and its
            // own handler subscription.
            return new DataTemplate(() =>
            {
                CheckBox check = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Color = Color.White
                };
                // TwoWay means a tap writes the new state back to the item, not only the reverse.
                check.SetBinding(CheckBox.IsCheckedProperty, "seleccionado", BindingMode.TwoWay);
                check.CheckedChanged += CheckBox_CheckedChanged;
                return check;
            });
        }
    }
}
