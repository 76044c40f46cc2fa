/*
 * Supplies data templates that build centered white labels, each bound to a different property of
 * the displayed item. Each template property passes its own binding path to one shared label
 * builder.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.DataControls;

namespace FendaFen.Portable
{
	public partial class Incidencia : ContentPage
	{
        /// <summary>
        /// Every read returns a new template, and the template's factory builds a fresh label each
        /// time a cell is created from it.
        /// </summary>
        private DataTemplate PlantillaNombre
        {
            get { return new DataTemplate(() => CrearEtiquetaCentrada("nombre")); }
        }

        private DataTemplate PlantillaNombrePerdida
        {
            get { return new DataTemplate(() => CrearEtiquetaCentrada("nombrePerdida")); }
        }

        private DataTemplate PlantillaTexto
        {
            get { return new DataTemplate(() => CrearEtiquetaCentrada("text")); }
        }

        private static Label CrearEtiquetaCentrada(string ruta)
        {
            var etiqueta = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };
            // The path is resolved against whatever BindingContext the label receives once it is
            // placed.
            etiqueta.SetBinding(Label.TextProperty, ruta);
            return etiqueta;
        }
    }
}
