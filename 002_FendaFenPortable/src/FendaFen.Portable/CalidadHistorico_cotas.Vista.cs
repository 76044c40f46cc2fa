/*
 * Builds a page in code with a load-on-demand list bound to ListaHistoricoCotas under a
 * twelve-column header, validate and save buttons, and two modal popups. All of its data and
 * actions come from bindings to the BindingContext's properties and commands.
 */
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class CalidadHistorico_cotas : ContentPage
    {
        private RadListView RadList_ValoresPieza1;
        private RadButton botonValidar;
        private RadButton botonGuardar;
        private StackLayout PopUpCargaStack;
        /// <summary>
        /// Opens while the bound IsBusy is true, and is attached to PopUpCargaStack.
        /// </summary>
        private RadPopup PopUpCarga;
        private StackLayout PopUpFotoStack;
        private RadPopup PopUpFoto;
        private Image Imagen_De_PopUp;
        private RadButton Btn_reemplazar_foto;
        private RadButton Btn_eliminar_foto;

        public CalidadHistorico_cotas ()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The popups appear only because each is attached to its stack.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetTitleView(this, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10,
                Children =
                {
                    new Label
                    {
                        Text = LangFile.HistoricoCalidad,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Center,
                        Style = (Style)Application.Current.Resources["titulo_key"],
                        TextColor = Color.White,
                    },
                },
            });
            var styleSheetStatic = StyleSheet.FromResource("Styles/estilos.css", typeof(CalidadHistorico_cotas).Assembly);
            Resources.Add(styleSheetStatic);

            // LISTADO
            RadList_ValoresPieza1 = new RadListView
            {
                StyleId = "RadList_ValoresPieza1",
                VerticalOptions = LayoutOptions.FillAndExpand,
                StyleClass = new[] { "linealist" },
                IsLoadOnDemandEnabled = true,
                LoadOnDemandMode = Telerik.XamarinForms.Common.LoadOnDemandMode.Automatic,
                ItemStyle = new ListViewItemStyle
                {
                    BackgroundColor = Color.FromRgba(49, 49, 57, 153),
                    BorderWidth = 5.0,
                },
                SelectedItemStyle = new ListViewItemStyle
                {
                    BackgroundColor = Color.FromRgba(49, 49, 57, 153),
                    BorderColor = Color.FromRgba(255, 245, 186, 136),
                },
                ItemTemplate = new DataTemplate(() =>
                {
                    return LoadDataTemplate();
                }),
            };
            RadList_ValoresPieza1.SetBinding(RadListView.ItemsSourceProperty, "ListaHistoricoCotas");

            botonValidar = new RadButton
            {
                StyleId = "botonValidar",
                Margin = new Thickness(5.0),
                Text = LangFile.Validar,
                BackgroundColor = Color.FromRgb(88, 87, 145),
            };
            botonValidar.SetBinding(Button.CommandProperty, "CValidarCotas");
            botonValidar.SetBinding(Button.CommandParameterProperty, ".");

            botonGuardar = new RadButton
            {
                StyleId = "botonGuardar",
                Margin = new Thickness(5.0),
                Text = LangFile.Guardar,
                BackgroundColor = Color.FromRgb(0, 192, 213),
            };
            botonGuardar.SetBinding(Button.CommandProperty, "CGuardarCotas");
            botonGuardar.SetBinding(Button.CommandParameterProperty, ".");

            var botones = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("58") },
                },
                Children =
                {
                    { botonValidar, 1, 0 },
                    { botonGuardar, 2, 0 },
                },
            };
            botones.SetBinding(VisualElement.IsVisibleProperty, "HabilitarBotones");

            // POP-UP-SAVE-CARGA
            PopUpCarga = new RadPopup
            {
                IsModal = true,
                OutsideBackgroundColor = Color.FromRgba(27, 37, 49, 149),
                VerticalOffset = 0,
                Placement = PlacementMode.Absolute,
                Content = new AbsoluteLayout
                {
                    Children =
                    {
                        new RadBorder
                        {
                            CornerRadius = new Thickness(8),
                            StyleClass = new[] { "popup" },
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            Content = new Grid
                            {
                                Padding = new Thickness(0),
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                                },
                                Children =
                                {
                                    new Grid
                                    {
                                        StyleClass = new[] { "bloque" },
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        RowDefinitions =
                                        {
                                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                                        },
                                        Children =
                                        {
                                            new ActivityIndicator
                                            {
                                                IsRunning = true,
                                                Color = Color.FromRgb(54, 168, 132),
                                                VerticalOptions = LayoutOptions.FillAndExpand,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                            },
                                        },
                                    },
                                },
                            },
                        },
                    },
                },
            };
            PopUpCarga.SetBinding(PopupBase.IsOpenProperty, "IsBusy");

            PopUpCargaStack = new StackLayout
            {
                StyleId = "PopUpCargaStack",
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true,
            };
            PopUpCargaStack.SetValue(RadPopup.PopupProperty, PopUpCarga);

            // POP-UP-FOTO-CARGA
            Imagen_De_PopUp = new Image
            {
                StyleId = "Imagen_De_PopUp",
                Margin = new Thickness(10),
            };
            Imagen_De_PopUp.SetBinding(Image.SourceProperty, "ImagenPopUp");

            Btn_reemplazar_foto = new RadButton
            {
                StyleId = "Btn_reemplazar_foto",
                Margin = new Thickness(5.0),
                Padding = new Thickness(5.0),
                Text = LangFile.reemplazarFoto,
                TextColor = new Color(1, 1, 1, 1),
                BackgroundColor = Color.FromRgb(54, 168, 132),
            };
            Btn_reemplazar_foto.SetBinding(Button.CommandProperty, "CImage_Reemplazar");

            Btn_eliminar_foto = new RadButton
            {
                StyleId = "Btn_eliminar_foto",
                Margin = new Thickness(5.0),
                Text = LangFile.Eliminar,
                TextColor = new Color(1, 1, 1, 1),
                BackgroundColor = Color.FromRgb(241, 106, 114),
            };
            Btn_eliminar_foto.SetBinding(Button.CommandProperty, "CImage_Eliminar");

            var cerrarFoto = new TapGestureRecognizer();
            cerrarFoto.SetBinding(TapGestureRecognizer.CommandProperty, "CImage_Close");

            PopUpFoto = new RadPopup
            {
                IsModal = true,
                OutsideBackgroundColor = Color.FromRgba(27, 37, 49, 149),
                VerticalOffset = 0,
                Placement = PlacementMode.Absolute,
                Content = new AbsoluteLayout
                {
                    Children =
                    {
                        new Grid
                        {
                            RowDefinitions =
                            {
                                new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                            },
                            Children =
                            {
                                new RadBorder
                                {
                                    BackgroundColor = Color.FromRgb(26, 33, 46),
                                    CornerRadius = new Thickness(8),
                                    StyleClass = new[] { "popup" },
                                    Padding = new Thickness(0),
                                    Content = new Grid
                                    {
                                        Padding = new Thickness(0),
                                        RowDefinitions =
                                        {
                                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("85*") },
                                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("15*") },
                                        },
                                        Children =
                                        {
                                            { Imagen_De_PopUp, 0, 0 },
                                            {
                                                new Grid
                                                {
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    RowDefinitions =
                                                    {
                                                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("58") },
                                                    },
                                                    Children =
                                                    {
                                                        { Btn_reemplazar_foto, 0, 0 },
                                                        { Btn_eliminar_foto, 1, 0 },
                                                    },
                                                },
                                                0, 1
                                            },
                                        },
                                    },
                                },
                            },
                        },
                        {
                            new Image
                            {
                                Source = "nook.png",
                                GestureRecognizers = { cerrarFoto },
                            },
                            new Rectangle(1, 0, 40, 40),
                            AbsoluteLayoutFlags.PositionProportional
                        },
                    },
                },
            };
            PopUpFoto.SetBinding(PopupBase.IsOpenProperty, "AbrirPopUpFoto");

            PopUpFotoStack = new StackLayout
            {
                StyleId = "PopUpFotoStack",
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true,
            };
            PopUpFotoStack.SetValue(RadPopup.PopupProperty, PopUpFoto);

            var grid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition{Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("5*") },
                    new RowDefinition{Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("85*") },
                    new RowDefinition{Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("10*") },
                },
                Children = {

                    // CABECERA-LISTADO
                    {
                        new RadBorder
                        {
                            BackgroundColor=Color.Transparent,
                            BorderThickness = 0,
                            Margin=new Thickness(5,5,5,0),
                            CornerRadius = new Thickness(0),
                            VerticalOptions=LayoutOptions.FillAndExpand,
                            Content=new Grid
                            {
                                StyleClass=new[] {"label-listado-cont"},
                                VerticalOptions=LayoutOptions.Center,
                                ColumnDefinitions=
                                {
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("5*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("10*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("5*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("9*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("7*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("7*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("14*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("14*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("5*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("14*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("5*")},
                                    new ColumnDefinition{Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("15*")},
                                },
                                Children=
                                {
                                    {
                                        new Label{
                                            Text=LangFile.critico,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        0, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.Valor,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        1, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.Tipo,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        2, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.valorNominal,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        3, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.menosTolerancia,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        4, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.masTolerancia,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        5, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.utillaje,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        6, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.nSerieUtillaje,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        7, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.medicion,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        8, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.medicionResponsable,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        9, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.Foto,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        10, 0
                                    },
                                    {
                                        new Label{
                                            Text=LangFile.Observaciones,
                                            StyleClass = new string[]{"label-listado"},
                                            HorizontalOptions=LayoutOptions.Center,
                                            Style=(Style)Application.Current.Resources["label-listado_key"],
                                        },
                                        11, 0
                                    },
                                },
                            },
                        },
                        0, 0
                    },
                    { RadList_ValoresPieza1, 0, 1 },
                    { botones, 0, 2 },
                    { PopUpCargaStack, 0, 0 },
                    PopUpFotoStack,
                },
            };
            this.Content = grid;
        }
    }
}
