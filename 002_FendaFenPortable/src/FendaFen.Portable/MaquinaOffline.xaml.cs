/*
 * Defines a page that loads its XAML in the constructor, reports any load failure through
 * ZentariaException.CapturarExeption under the page's full type name, and then rethrows it. A
 * private builder assembles, in code, the view for one item whose bindings resolve against that
 * item: a grid with a large top row and a smaller bottom row. An item whose id is "-1" shows a
 * bordered camera placeholder, and tapping it runs CAbrirCamara. Any other item shows its bound
 * imagen and a delete button that runs CBtn_Eliminar_Foto. Both commands come from the
 * BindingContext of main, with the item itself passed as the parameter.
 */
using System;
using FendaFen.Portable.ViewModels.Maquinas;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using ZXing.Aztec.Internal;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaquinaOffline : ContentPage
    {
        public MaquinaOffline()
        {
            // Only XAML loading is guarded, so a broken layout is recorded under this page's type
            // name before the exception leaves the constructor.
            try
            {
                InitializeComponent();
            }
            catch (Exception exe)
            {
                ZentariaException.CapturarExeption(exe, GetType().FullName);
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers still see the page fail to construct.
                throw;
            }
        }

        /// <summary>
        /// Builds a new view tree on each call, with no shared state. Every binding path here is
        /// relative to the item set as its BindingContext, except the two command bindings, which
        /// look up main.
        /// </summary>
        private View CrearPlantillaPopUpImage()
        {
            var popUpImage = new Grid
            {
                StyleId = "PopUpImage",
                Padding = new Thickness(0)
            };
            // Star rows share the leftover height 85:15. For example, a 400-unit-tall grid gives
            // 340 to the picture area and 60 to the button row.
            popUpImage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(85, GridUnitType.Star) });
            popUpImage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Star) });

            var imagenDePopUp = new Image
            {
                StyleId = "Imagen_De_PopUp",
                Margin = new Thickness(10)
            };
            Grid.SetRow(imagenDePopUp, 0);
            imagenDePopUp.SetBinding(Image.SourceProperty, "imagen");
            // When the item's id equals "-1", this trigger hides the image. Items without a real
            // picture therefore show nothing from imagen in row 0.
            var triggerImagen = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("id"),
                Value = "-1"
            };
            triggerImagen.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            imagenDePopUp.Triggers.Add(triggerImagen);
            popUpImage.Children.Add(imagenDePopUp);

            // The border starts hidden, and its trigger below shows it only for id "-1", the
            // opposite of the image's trigger. Both sit in row 0, so only one of the two is
            // visible for any item.
            var bordeCamara = new RadBorder
            {
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                BorderThickness = new Thickness(4),
                CornerRadius = new Thickness(5),
                BorderColor = Color.FromHex("#00C0D5"),
                IsVisible = false
            };
            Grid.SetRow(bordeCamara, 0);
            var triggerBorde = new DataTrigger(typeof(RadBorder))
            {
                Binding = new Binding("id"),
                Value = "-1"
            };
            triggerBorde.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            bordeCamara.Triggers.Add(triggerBorde);

            var tapCamara = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Using main as the source makes the path reach the page-level context instead of the
            // item. The "." binding then hands the command the item itself, so it knows which
            // entry to act on.
            tapCamara.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CAbrirCamara", source: main));
            tapCamara.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            bordeCamara.GestureRecognizers.Add(tapCamara);

            // In Color.FromHex, an eight-digit hex value is read as alpha first. A leading 0x60
            // gives about 38% opacity, a translucent wash of the border's color behind the icon.
            var fondoCamara = new Grid { BackgroundColor = Color.FromHex("#6000C0D5") };
            Grid.SetRow(fondoCamara, 0);

            // The geometry string is parsed with invariant culture, so decimal points read the
            // same on every device locale. Stretch.Fill then scales the shape into the 50×50
            // request.
            var iconoCamara = new Path
            {
                Aspect = Stretch.Fill,
                Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M34.44 48.6448C38.4642 48.6448 41.8419 47.2793 44.5734 44.5483C47.3043 41.8167 48.669" +
                        "8 38.442 48.6698 34.4243C48.6698 30.3513 47.3043 26.9595 44.5734 24.2489C41.8419" +
                        " 21.5389 38.4675 20.1839 34.45 20.1839C30.3772 20.1839 26.9855 21.5383 24.2751 24" +
                        ".2472C21.5652 26.9567 20.2103 30.3457 20.2103 34.4143C20.2103 38.4387 21.5647 41." +
                        "8167 24.2734 44.5483C26.9828 47.2793 30.3716 48.6448 34.44 48.6448ZM34.44 43.2674C" +
                        "31.863 43.2674 29.7433 42.4224 28.0809 40.7323C26.4186 39.0422 25.5874 36.9362 25" +
                        ".5874 34.4143C25.5874 31.8371 26.4186 29.714 28.0809 28.045C29.7433 26.3759 31.86" +
                        "3 25.5414 34.44 25.5414C36.9617 25.5414 39.0709 26.3759 40.7676 28.045C42.4642 29" +
                        ".714 43.3125 31.8371 43.3125 34.4143C43.3125 36.9362 42.4642 39.0422 40.7676 40.7" +
                        "323C39.0709 42.4224 36.9617 43.2674 34.44 43.2674ZM6.39642 61.225C4.8691 61.225 3" +
                        ".54488 60.6642 2.42374 59.5424C1.30206 58.4212 0.741211 57.0969 0.741211 55.5696V" +
                        "13.3422C0.741211 11.8646 1.30206 10.5494 2.42374 9.39666C3.54488 8.24337 4.8691 " +
                        "7.66673 6.39642 7.66673H18.1617L22.747 2.30757C23.2561 1.65899 23.8756 1.18638 24" +
                        ".6055 0.889759C25.3359 0.593135 26.1214 0.444824 26.962 0.444824H41.938C42.7636 0" +
                        ".444824 43.5419 0.593135 44.2729 0.889759C45.0039 1.18638 45.624 1.65899 46.1331 " +
                        "2.30757L50.7383 7.66673H62.4836C63.9611 7.66673 65.2762 8.24337 66.4289 9.39666C6" +
                        "7.5821 10.5494 68.1587 11.8646 68.1587 13.3422V55.5696C68.1587 57.0969 67.5821 58" +
                        ".4212 66.4289 59.5424C65.2762 60.6642 63.9611 61.225 62.4836 61.225H6.39642Z"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 50,
                HeightRequest = 50,
                Fill = new SolidColorBrush(Color.FromHex("#00C0D5"))
            };
            Grid.SetRow(iconoCamara, 0);
            fondoCamara.Children.Add(iconoCamara);
            bordeCamara.Content = fondoCamara;
            popUpImage.Children.Add(bordeCamara);

            // No column definitions are added, so the single implicit column is the column 0 that
            // the delete button sets. The button row gets a fixed 58-unit height within the bottom
            // star row.
            var gridBotones = new Grid { HorizontalOptions = LayoutOptions.Center };
            Grid.SetRow(gridBotones, 1);
            gridBotones.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

            var btnEliminarFoto = new RadButton
            {
                StyleId = "Btn_eliminar_foto",
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#F16A72"),
                Text = Idiomas.LangFile.Eliminar,
                TextColor = Color.White
            };
            Grid.SetRow(btnEliminarFoto, 0);
            Grid.SetColumn(btnEliminarFoto, 0);
            btnEliminarFoto.SetBinding(Button.CommandProperty, new Binding("BindingContext.CBtn_Eliminar_Foto", source: main));
            btnEliminarFoto.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // This trigger hides the delete button for id "-1", so the camera placeholder never
            // offers to delete a photo that does not exist.
            var triggerBoton = new DataTrigger(typeof(RadButton))
            {
                Binding = new Binding("id"),
                Value = "-1"
            };
            triggerBoton.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            btnEliminarFoto.Triggers.Add(triggerBoton);
            gridBotones.Children.Add(btnEliminarFoto);
            popUpImage.Children.Add(gridBotones);

            return popUpImage;
        }
    }
}
