/*
 * Builds a Xamarin.Forms item template that shows each item's "orden" value as a large, centered
 * label inside a centered grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Idiomas;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Net.Sockets;
using Plugin.Connectivity;
using FendaFen.Portable.Auxiliares;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.PdfViewer;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    public partial class Paletizado : ContentPage
    {
        private DataTemplate CrearPlantillaOrden()
        {
            // The factory lambda runs for every item the template creates, so each item gets its
            // own label and grid rather than sharing one view.
            return new DataTemplate(() =>
            {
                var etiquetaOrden = new Xamarin.Forms.Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The path is resolved against each item's binding context.
                etiquetaOrden.SetBinding(Xamarin.Forms.Label.TextProperty, "orden");

                var contenedor = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center
                };
                contenedor.Children.Add(etiquetaOrden);
                return contenedor;
            });
        }
    }
}
