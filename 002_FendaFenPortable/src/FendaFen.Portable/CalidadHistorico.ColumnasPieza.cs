/*
 * Builds three reusable cell layouts for this page, and each DataTemplate factory creates a new
 * view for every item it displays. The first centres a white, 50-wide checkbox whose checked state
 * is bound to the item's seleccionado property. The other two stack two 20-point labels in rows 0
 * and 1. One pair shows OFPrimeraParte and OFSegundaParte, and the other shows PiezaPrimeraParte
 * and PiezaSegundaParte.
 */
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class CalidadHistorico : ContentPage
    {
        //Creación de template con checkbox para cambiar si está seleccionado o no
        private readonly DataTemplate templateSeleccionados = new DataTemplate(() =>
        {
            var grid = new Grid();
            var checkbox = new CheckBox();

            // TwoWay makes ticking the box write the new state back to seleccionado on the bound
            // item instead of only displaying it, so the item's selection follows what the user
            // taps.
            checkbox.SetBinding(CheckBox.IsCheckedProperty, "seleccionado", BindingMode.TwoWay);
            checkbox.HorizontalOptions = LayoutOptions.Center;
            checkbox.Color = Color.White;
            checkbox.WidthRequest = 50;

            grid.Children.Add(checkbox);

            return grid;

        });

        //Creación de template para dos labels
        private readonly DataTemplate templateDosLabel = new DataTemplate(() =>
        {
            var grid = new Grid();

            // The 15 top margin here and the 15 bottom margin on the second label pad the two
            // lines as one block, with no gap between the rows.
            var label = new Label { Margin = new Thickness(0, 15, 0, 0) };
            label.SetBinding(Label.TextProperty, "OFPrimeraParte");
            Grid.SetRow(label, 0);
            label.HorizontalOptions = LayoutOptions.Start;
            label.FontSize = 20;
            grid.Children.Add(label);

            var label2 = new Label { Margin = new Thickness(0, 0, 0, 15) };
            label2.SetBinding(Label.TextProperty, "OFSegundaParte");
            Grid.SetRow(label2, 1);
            label2.HorizontalOptions = LayoutOptions.Start;
            label2.FontSize = 20;
            grid.Children.Add(label2);

            return grid;
        });

        /// <summary>
        /// Same two-row layout as templateDosLabel, differing only in the bound property names.
        /// </summary>
        private readonly DataTemplate templateDosLabel2 = new DataTemplate(() =>
        {
            var grid = new Grid();

            var label = new Label { Margin = new Thickness(0, 15, 0, 0) };
            label.SetBinding(Label.TextProperty, "PiezaPrimeraParte");
            Grid.SetRow(label, 0);
            label.HorizontalOptions = LayoutOptions.Start;
            label.FontSize = 20;
            grid.Children.Add(label);

            var label2 = new Label { Margin = new Thickness(0, 0, 0, 15) };
            label2.SetBinding(Label.TextProperty, "PiezaSegundaParte");
            Grid.SetRow(label2, 1);
            label2.HorizontalOptions = LayoutOptions.Start;
            label2.FontSize = 20;
            grid.Children.Add(label2);

            return grid;
        });
    }
}
