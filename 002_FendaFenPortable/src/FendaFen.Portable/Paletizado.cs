/*
 * Code-behind for a palletizing page: the constructor loads its XAML, and private helpers build
 * item templates. One template gives each item an unbound checkbox that reports changes to
 * CheckBox_CheckedChanged. Another pairs a two-way bound checkbox with an overlaid tap area that
 * runs a command from main's binding context. A third shows the item's "posicion" text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataGrid;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Plugin.LocalNotifications;
using static FendaFen.Portable.App;
using ZXing.Mobile;
using ZXing;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Controls;
namespace FendaFen.Portable
{
    public partial class Paletizado : ContentPage
    {
        public Paletizado()
        {
            InitializeComponent();
        }
        async void OnIconPositionChanged(object sender, Xamarin.Forms.Internals.EventArg<EntryIconPosition> e)
        {
            var test = e.Data;
        }

        // Casilla de selección de pedido a leer
        private DataTemplate PlantillaCheckBoxPedido()
        {
            return new DataTemplate(() =>
            {
                // No binding is set, so every created cell starts unchecked and its state lives
                // only in this control.
                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    IsChecked = false,
                    Color = Color.White
                };
                // Each control the factory creates gets its own subscription, so the handler must
                // read the sender to know which checkbox changed.
                checkBox.CheckedChanged += CheckBox_CheckedChanged;
                return checkBox;
            });
        }

        // Casilla de selección de paletizado con zona pulsable
        private DataTemplate PlantillaSeleccionPaletizado()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Color = Color.White
                };
                // TwoWay writes the user's toggle back to the item's "seleccionado" property.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "seleccionado", BindingMode.TwoWay);
                grid.Children.Add(checkBox);

                // Added after the checkbox in the same grid cell, so it is layered above it.
                var zonaPulsable = new Grid();
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The source is main, so the command is read from main's BindingContext, not from
                // the item.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CSeleccionarPaletizado", source: main));
                // "." passes the whole bound item as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                zonaPulsable.GestureRecognizers.Add(tap);
                grid.Children.Add(zonaPulsable);

                return grid;
            });
        }

        // Posición del paletizado
        private DataTemplate PlantillaPosicion()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { HorizontalOptions = LayoutOptions.Center };

                var etiqueta = new Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(etiqueta, 0);
                etiqueta.SetBinding(Label.TextProperty, "posicion");
                grid.Children.Add(etiqueta);

                return grid;
            });
        }
    }
}
