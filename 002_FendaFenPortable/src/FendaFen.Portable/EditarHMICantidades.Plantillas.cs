/*
 * Builds the item template for date rows. Each row holds an editable date-time picker and a
 * read-only label in the same grid cell, and the item's "insertar" flag decides which one is
 * visible. Styles and the inverse converter are found by key, first in the page's resources and
 * then in the application's.
 */
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class EditarHMICantidades : ContentPage
    {
        private DataTemplate CrearPlantillaFecha()
        {
            // The factory runs once for each item, so every row gets its own picker and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                var picker = new RadDateTimePicker
                {
                    BorderColor = Color.FromRgb(15, 18, 26),
                    DisplayLabelStyle = (Style)BuscarRecurso("labelDatePicker"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    PlaceholderLabelStyle = (Style)BuscarRecurso("labelDatePicker"),
                    SpinnerFormat = "g",
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    SelectorSettings = new PickerPopupSelectorSettings
                    {
                        AcceptButtonStyle = (Style)BuscarRecurso("combo-aceptar_key"),
                        CancelButtonStyle = (Style)BuscarRecurso("combo-cancelar_key")
                    }
                };
                // The picker is visible when "insertar" is true, and the label below is visible
                // when it is false, so only one of them shows in row 0.
                picker.SetBinding(VisualElement.IsVisibleProperty, "insertar");
                Grid.SetRow(picker, 0);
                picker.SetBinding(RadDateTimePicker.DateProperty, "fecha");
                // The selectable range comes from the item's "fechaini" and "fechafin".
                picker.SetBinding(RadDateTimePicker.MaximumDateProperty, "fechafin");
                picker.SetBinding(RadDateTimePicker.MinimumDateProperty, "fechaini");
                // The placeholder is bound to the same "fecha" value, so an empty picker still
                // shows the current date text.
                picker.SetBinding(RadPickerBase.PlaceholderProperty, "fecha");
                grid.Children.Add(picker);

                var etiqueta = new Label
                {
                    Margin = new Thickness(0, 15, 0, 0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The inverse converter flips "insertar", which keeps the label hidden while the
                // picker is shown.
                etiqueta.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("insertar", converter: (IValueConverter)BuscarRecurso("InverseBoolConverter")));
                Grid.SetRow(etiqueta, 0);
                etiqueta.SetBinding(Label.TextProperty, "fecha");
                grid.Children.Add(etiqueta);

                return grid;
            });
        }

        /// <summary>
        /// Page resources win over application resources with the same key. A missing key returns
        /// null, so the style or converter is simply left unset.
        /// </summary>
        private object BuscarRecurso(string clave)
        {
            object valor;
            if (Resources != null && Resources.TryGetValue(clave, out valor))
            {
                return valor;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(clave, out valor))
            {
                return valor;
            }
            return null;
        }
    }
}
