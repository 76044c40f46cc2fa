/*
 * Builds the selection column cell: each row gets a centred white CheckBox bound two-way to the
 * item's seleccionado. CheckBox_CheckedChangedModal runs whenever IsChecked changes, including
 * changes pushed from the item.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class Roturadeherramienta : ContentPage
    {
        private DataTemplate CreateSeleccionadoTemplate()
        {
            return new DataTemplate(() =>
            {
                CheckBox checkBox = new CheckBox();
                checkBox.CheckedChanged += CheckBox_CheckedChangedModal;
                checkBox.HorizontalOptions = LayoutOptions.Center;
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("seleccionado", BindingMode.TwoWay));
                checkBox.Color = Color.White;
                return checkBox;
            });
        }
    }
    
}
