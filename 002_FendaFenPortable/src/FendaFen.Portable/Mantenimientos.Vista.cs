/*
 * Builds the maintenance page's whole visual tree in code rather than from markup. A one-cell root
 * grid holds a bottom side drawer and a host layout for a loading popup. The drawer's main content
 * is a navbar above a load-on-demand list with one item per row. Its drawer content is a stack of
 * menu buttons, each wired to a click handler of this partial class.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Primitives.SideDrawer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Mantenimientos : ContentPage
    {
        /// <summary>
        /// Every control field stays null until InitializeComponent assigns it.
        /// </summary>
        private RadSideDrawer Drawer;
        private RadButton Back_button;
        private StackLayout Operario;
        private Label NombreOperario;
        private Grid ImageHolder;
        private RadListView MantenimeintoslistView;
        private RadButton Turnos_Menu_button;
        private RadButton Maquina_Menu_button;
        private RadButton Manuales_Menu_button;
        private RadButton Alarmas_Menu_button;
        private RadButton FueraTaller_Menu_button;
        private RadButton Procesos_Menu_button;
        private RadButton Notas_Menu_button;
        private RadButton Maquinas_Menu_button;
        private RadButton LecturaEscritura_Menu_button;
        private RadButton Ajustes_Menu_button;
        private RadButton CerrarSesion_Menu_button;
        /// <summary>
        /// Created closed; setting IsOpen shows a modal spinner over the dimmed page.
        /// </summary>
        private RadPopup PopUpCarga;

        private static object GetResource(string key)
        {
            // The call sites cast the result, so each key must map to a Style or, for the icon
            // font, a string.
            return Application.Current.Resources[key];
        }

        private static RadButton CreateMenuButton(string styleClass, string text, EventHandler clicked)
        {
            var button = new RadButton
            {
                StyleClass = new List<string> { styleClass },
                IsVisible = true,
                Style = (Style)GetResource("boton-menu_key"),
                Text = text,
                VerticalOptions = LayoutOptions.End
            };
            // The handler is attached once per new button, so each click raises it once.
            button.Clicked += clicked;
            return button;
        }

        /// <summary>
        /// The popup host is added to the root after the drawer.
        /// </summary>
        private void InitializeComponent()
        {
            var root = new Grid { RowSpacing = 0 };
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

            Drawer = new RadSideDrawer
            {
                DrawerLength = 200,
                DrawerLocation = SideDrawerLocation.Bottom
            };

            // Main content
            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });

            var navbar = new Grid
            {
                RowSpacing = 0,
                StyleClass = new List<string> { "navbar" }
            };

            var headerGrid = new Grid();
            Grid.SetColumn(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Back_button = new RadButton
            {
                FontFamily = (string)GetResource("IconsFont"),
                Text = "\uE820",
                IsVisible = true,
                Style = (Style)GetResource("boton-atras_key"),
                WidthRequest = 40,
                Rotation = 180,
                FontSize = 20
            };
            Back_button.Clicked += Back;
            headerGrid.Children.Add(Back_button);

            var logo = new Image
            {
                StyleClass = new List<string> { "logo" },
                Source = ImageSource.FromFile("logo.png"),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(logo, 1);
            headerGrid.Children.Add(logo);

            var titleLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)GetResource("titulo_key"),
                Text = Idiomas.LangFile.Mantenimiento
            };
            Grid.SetColumn(titleLabel, 2);
            headerGrid.Children.Add(titleLabel);

            Operario = new StackLayout
            {
                Margin = new Thickness(10, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(Operario, 3);

            var operarioIcon = new Label
            {
                FontFamily = "FontIcono",
                Style = (Style)GetResource("titulo_key"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uE982",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(operarioIcon);

            NombreOperario = new Label
            {
                FontFamily = "FontIcono",
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)GetResource("titulo_key"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(NombreOperario);

            headerGrid.Children.Add(Operario);
            navbar.Children.Add(headerGrid);

            ImageHolder = new Grid
            {
                HeightRequest = 56,
                WidthRequest = 56,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(ImageHolder, 1);
            ImageHolder.Children.Add(new Image
            {
                Source = ImageSource.FromFile("hamburgerBtn.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 40
            });
            navbar.Children.Add(ImageHolder);

            mainGrid.Children.Add(navbar);

            var listScroll = new ScrollView
            {
                StyleClass = new List<string> { "contenedor" },
                Padding = new Thickness(2),
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(listScroll, 1);

            var listFlex = new FlexLayout { Direction = FlexDirection.Column };

            MantenimeintoslistView = new RadListView
            {
                StyleClass = new List<string> { "linealist" },
                IsLoadOnDemandEnabled = true,
                LoadOnDemandMode = LoadOnDemandMode.Automatic,
                ItemTemplate = new DataTemplate(crearPlantillaMantenimiento),
                LayoutDefinition = new ListViewGridLayout
                {
                    HorizontalItemSpacing = 5,
                    ItemLength = 100,
                    SpanCount = 1,
                    VerticalItemSpacing = 5
                }
            };
            listFlex.Children.Add(MantenimeintoslistView);
            listScroll.Content = listFlex;
            mainGrid.Children.Add(listScroll);

            Drawer.MainContent = mainGrid;

            // Drawer menu
            var menuScroll = new ScrollView();
            var menuStack = new StackLayout { VerticalOptions = LayoutOptions.End };

            Turnos_Menu_button = CreateMenuButton("boton-menu", Idiomas.LangFile.Turnos, Turnos_clicked);
            menuStack.Children.Add(Turnos_Menu_button);
            Maquina_Menu_button = CreateMenuButton("boton-menu", Idiomas.LangFile.Maquina, Maquina_clicked);
            menuStack.Children.Add(Maquina_Menu_button);
            Manuales_Menu_button = CreateMenuButton("boton-menu", Idiomas.LangFile.Manuales, Manuales_clicked);
            menuStack.Children.Add(Manuales_Menu_button);
            Alarmas_Menu_button = CreateMenuButton("boton-menu", Idiomas.LangFile.Alarmas, Alarmas_clicked);
            menuStack.Children.Add(Alarmas_Menu_button);
            FueraTaller_Menu_button = CreateMenuButton("boton-menu", Idiomas.LangFile.FueraTaller, FueraTaller_clicked);
            menuStack.Children.Add(FueraTaller_Menu_button);
            Procesos_Menu_button = CreateMenuButton("boton-menu", Idiomas.LangFile.Procesos, HProcesos_clicked);
            menuStack.Children.Add(Procesos_Menu_button);
            Notas_Menu_button = CreateMenuButton("boton-menu", Idiomas.LangFile.Notas, Notas_clicked);
            menuStack.Children.Add(Notas_Menu_button);

            var bottomMenu = new StackLayout { Margin = new Thickness(0, 10, 0, 0) };
            Maquinas_Menu_button = CreateMenuButton("boton-maquinas", Idiomas.LangFile.MaquinasConfig, MaquinasActivas_clicked);
            bottomMenu.Children.Add(Maquinas_Menu_button);
            LecturaEscritura_Menu_button = CreateMenuButton("boton-lecturaescritura", Idiomas.LangFile.LecturaEscritura, LecturaEscritura_Clicked);
            bottomMenu.Children.Add(LecturaEscritura_Menu_button);
            Ajustes_Menu_button = CreateMenuButton("boton-ajustes", Idiomas.LangFile.Ajustes, Ajustes_Clicked);
            bottomMenu.Children.Add(Ajustes_Menu_button);
            CerrarSesion_Menu_button = CreateMenuButton("boton-cerrarsesion", Idiomas.LangFile.CerrarSesion, CerrarSesion_Clicked);
            bottomMenu.Children.Add(CerrarSesion_Menu_button);
            menuStack.Children.Add(bottomMenu);

            menuScroll.Content = menuStack;
            Drawer.DrawerContent = menuScroll;

            root.Children.Add(Drawer);

            // Loading popup
            var popupHost = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true
            };
            Grid.SetRow(popupHost, 0);
            Grid.SetColumn(popupHost, 0);

            PopUpCarga = new RadPopup
            {
                IsModal = true,
                OutsideBackgroundColor = Color.FromHex("#951B2531"),
                VerticalOffset = 0,
                Placement = PlacementMode.Center,
                IsOpen = false
            };

            var popupBorder = new RadBorder
            {
                CornerRadius = new Thickness(8),
                StyleClass = new List<string> { "popup" },
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            var popupGrid = new Grid { Padding = new Thickness(0) };
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var loadingBlock = new Grid
            {
                StyleClass = new List<string> { "bloque" },
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            loadingBlock.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            loadingBlock.Children.Add(new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.FromHex("#36A884"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });

            popupGrid.Children.Add(loadingBlock);
            popupBorder.Content = popupGrid;

            var popupLayout = new AbsoluteLayout();
            popupLayout.Children.Add(popupBorder);
            PopUpCarga.Content = popupLayout;

            popupHost.SetValue(RadPopup.PopupProperty, PopUpCarga);
            root.Children.Add(popupHost);

            Content = root;
        }
    }
}
