using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System;
using FendaFen.Portable.Models.AsignarOFModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.AsignarOFModel;
using ZXing.Mobile;
using Xamarin.Essentials;

namespace FendaFen.Portable
{
    public partial class Planificado : ContentPage
    {
        /// <summary>
        /// Builds only the view; vm and maquinaActual stay unset. OnAppearing and the click
        /// handlers that use them need the constructor that takes a DatosMaquina.
        /// </summary>
        public Planificado()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the observations popup and clears its text so the next one opens blank.
        /// </summary>
        private void salirObservacion(object sender, EventArgs e)
        {
            ((Telerik.XamarinForms.Primitives.RadPopup)this.FindByName("popUpObservacion")).IsOpen = false;
            ((StackLayout)this.FindByName("stackPopUpObservacion")).IsVisible = false;

            ((Label)this.FindByName("labelObservacion")).Text = "";
        }

        /// <summary>
        /// Navegar hacía tras el botón "Atrás" de la aplicación.
        /// </summary>
        /// <param name="sender">Objeto llama al método</param>
        /// <param name="e">Argumentos de la función</param>
        private void Back_pressed(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Devuelve el parámetro del botón o del gesto que ha lanzado el evento.
        /// </summary>
        private static object ParametroDe(object sender)
        {
            // Buttons and tap gestures both carry the row item as CommandParameter; any other
            // sender gives null.
            if (sender is Button boton)
                return boton.CommandParameter;
            return (sender as TapGestureRecognizer)?.CommandParameter;
        }

        /// <summary>
        /// Estilo de los iconos de las filas de la tabla.
        /// </summary>
        private Style EstiloBotonesMaquina()
        {
            object estilo;
            // Looks in the page resources first and then the application's. The application
            // indexer throws KeyNotFoundException if the key is missing there too.
            if (Resources != null && Resources.TryGetValue("img-botones-maquina_key", out estilo))
                return (Style)estilo;
            return (Style)Application.Current.Resources["img-botones-maquina_key"];
        }

        /// <summary>
        /// Plantilla de la celda con el icono del gestor documental.
        /// </summary>
        private DataTemplate PlantillaGestorDocumental()
        {
            return new DataTemplate(() =>
            {
                Image imagen = new Image();
                Grid.SetColumn(imagen, 0);
                imagen.Source = ImageSource.FromFile("documentoicono.png");
                imagen.Style = EstiloBotonesMaquina();

                TapGestureRecognizer toque = new TapGestureRecognizer();
                // The "." binding makes the whole row item the parameter that
                // GestorDocumental_Clicked reads from the tap arguments.
                toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                toque.Tapped += GestorDocumental_Clicked;
                imagen.GestureRecognizers.Add(toque);

                return imagen;
            });
        }

        /// <summary>
        /// Plantilla de la celda con el botón de consumibles.
        /// </summary>
        private DataTemplate PlantillaConsumible()
        {
            return new DataTemplate(() =>
            {
                Telerik.XamarinForms.Input.RadButton boton = new Telerik.XamarinForms.Input.RadButton();
                // The button colour follows the row's colorConsumible value.
                boton.SetBinding(VisualElement.BackgroundColorProperty, "colorConsumible");
                boton.Clicked += Consumible_Clicked;
                // Consumible_Clicked reads the row item back from CommandParameter.
                boton.SetBinding(Button.CommandParameterProperty, ".");
                boton.SetValue(Button.CornerRadiusProperty, 5);
                boton.HeightRequest = 50d;
                boton.HorizontalOptions = LayoutOptions.CenterAndExpand;
                boton.SetValue(Button.ImageSourceProperty, ImageSource.FromFile("herramientablanca"));
                boton.VerticalOptions = LayoutOptions.CenterAndExpand;

                return boton;
            });
        }

        /// <summary>
        /// Plantilla de la celda con el icono de observaciones.
        /// </summary>
        private DataTemplate PlantillaObservacion()
        {
            return new DataTemplate(() =>
            {
                Image imagen = new Image();
                imagen.Aspect = Aspect.AspectFit;
                imagen.Source = ImageSource.FromFile("ObservacionesMantenimiento.png");
                imagen.Style = EstiloBotonesMaquina();

                TapGestureRecognizer toque = new TapGestureRecognizer();
                // abrirObservacion reads this parameter through GestureRecognizers[0], so this tap
                // must stay the image's first recognizer.
                toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                toque.Tapped += abrirObservacion;
                imagen.GestureRecognizers.Add(toque);

                return imagen;
            });
        }
    }
}
