using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Models.HistoricoCalidad;
using FendaFen.Portable.Functions;

namespace FendaFen.Portable
{
    /// <summary>
    /// Página que muestra el listado del historial de cotas de una Unidad.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalidadHistorico_cotas : ContentPage
    {
        /// <summary>
        /// Constructor de la página.
        /// </summary>
        /// <param name="nombreUnidad">Nombre de la unidad</param>
        /// <param name="cotas">Listado de las cotas de la unidad</param>
        public CalidadHistorico_cotas(string nombreUnidad, List<Cotas> cotas)
        {
            InitializeComponent();

            // The relative Uri only carries the file name, and OriginalString passes it unchanged
            // to FromFile, which resolves it among each platform's bundled images.
            Uri itemIconUri = new Uri("icono_listado_cotas_azul_verdadero.png", UriKind.Relative);
            ImageSource itemIcon = ImageSource.FromFile(itemIconUri.OriginalString);
            itemImage.Source = itemIcon;

            itemTitle.Text = nombreUnidad;

            // A List<Cotas> raises no change notifications, so items added or removed after this
            // point do not appear in the list view.
            itemListView.ItemsSource = cotas;
        }

        /// <summary>
        /// Plantilla de un elemento normal del listado de cotas.
        /// </summary>
        private DataTemplate CrearPlantillaCota()
        {
            return new DataTemplate(() => CrearCeldaCota(Color.Transparent));
        }

        /// <summary>
        /// Plantilla de un elemento seleccionado del listado de cotas.
        /// </summary>
        private DataTemplate CrearPlantillaCotaSeleccionada()
        {
            return new DataTemplate(() => CrearCeldaCota(Color.FromRgb(0x36, 0xA8, 0x84)));
        }

        /// <summary>
        /// Crea la celda con el número de serie de la cota.
        /// </summary>
        /// <param name="fondo">Color de fondo de la celda</param>
        private View CrearCeldaCota(Color fondo)
        {
            StackLayout contenedor = new StackLayout
            {
                BackgroundColor = fondo,
                HorizontalOptions = LayoutOptions.Start
            };

            Label etiqueta = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start
            };
            // The path must match the property name on Cotas exactly; a mismatch leaves the label
            // empty without raising an error.
            etiqueta.SetBinding(Label.TextProperty, "nSerie");
            // Values set directly on the label, such as TextColor and HorizontalOptions, take
            // precedence over setters in this style.
            etiqueta.Style = BuscarEstilo("valores-listado_key");
            etiqueta.Margin = new Thickness(10);

            contenedor.Children.Add(etiqueta);
            return contenedor;
        }

        /// <summary>
        /// Busca un estilo en los recursos de la página o de la aplicación.
        /// </summary>
        /// <param name="clave">Clave del estilo</param>
        private Style BuscarEstilo(string clave)
        {
            object valor;
            // Page resources are searched before application resources, so a page style with the
            // same key overrides the application one.
            if (Resources != null && Resources.TryGetValue(clave, out valor))
                return valor as Style;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(clave, out valor))
                return valor as Style;
            // Returning null here leaves the label with its default style.
            return null;
        }
    }
}
