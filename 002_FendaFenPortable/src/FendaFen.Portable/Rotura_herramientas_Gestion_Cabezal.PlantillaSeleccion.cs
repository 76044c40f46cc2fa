using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class Rotura_herramientas_Gestion_Cabezal : ContentPage
    {
        /// <summary>
        /// Plantilla de la celda de selección de cada herramienta de la lista.
        /// </summary>
        private DataTemplate CrearPlantillaSeleccion()
        {
            // The factory runs per cell, so every checkbox subscribes the shared handler.
            return new DataTemplate(() =>
            {
                CheckBox check = new CheckBox();
                // TwoWay writes each tick back to the item's "seleccionado"; the path is a string,
                // so renaming that property breaks it silently.
                check.SetBinding(CheckBox.IsCheckedProperty, "seleccionado", BindingMode.TwoWay);
                check.CheckedChanged += CheckBox_CheckedChanged;
                check.HorizontalOptions = LayoutOptions.Center;
                check.Color = Color.White;
                return check;
            });
        }
    }
}
