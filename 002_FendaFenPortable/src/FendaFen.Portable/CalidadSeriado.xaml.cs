/*
 * Builds the row templates for a list of serial numbers. Each row is a white label bound to the
 * item's "nSerie" inside a stack layout coloured with the given background, so the two public
 * templates differ only in that colour. The label style is looked up in the page resources first,
 * then in the application resources.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.ViewModels.Calidad;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
    public partial class CalidadSeriado : ContentPage
    {
        bool permitirResultadoSinInformarSolo;
        bool permitirCantidadOPeso;

        public CalidadSeriado()
        {
            InitializeComponent();
        }

        // Serial number row on a transparent background
        public DataTemplate PlantillaSerie => CrearPlantillaSerie(Color.Transparent);

        // Serial number row on a green background
        public DataTemplate PlantillaSerieResaltada => CrearPlantillaSerie(Color.FromRgb(54, 168, 132));

        private DataTemplate CrearPlantillaSerie(Color fondo)
        {
            // The factory runs once per row, so every row gets its own label and layout; each read
            // of either property also builds a new template.
            return new DataTemplate(() =>
            {
                var etiqueta = new Label
                {
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Start,
                    Style = BuscarEstilo("valores-listado_key"),
                    TextColor = Color.White
                };
                // The path is resolved against each row's binding context, which is the list item.
                etiqueta.SetBinding(Label.TextProperty, "nSerie");

                return new StackLayout
                {
                    BackgroundColor = fondo,
                    HorizontalOptions = LayoutOptions.Start,
                    Children = { etiqueta }
                };
            });
        }

        private Style BuscarEstilo(string clave)
        {
            // A page-level entry wins over the application one; if that entry is not a Style, the
            // result is null and the application resources are not tried.
            if (Resources != null && Resources.TryGetValue(clave, out var valor))
                return valor as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(clave, out valor))
                return valor as Style;
            // With no match the label keeps its default style.
            return null;
        }
    }
}
