/*
 * Builds the machines page in code: a bottom side drawer holds a nav bar, a two-column machine
 * list bound to Items and a debug row, with menu buttons in the drawer and an IsBusy overlay added
 * last so it covers the drawer.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.Generic;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Primitives.SideDrawer;

namespace FendaFen.Portable
{
    public partial class Maquinas : ContentPage
    {
        private void InitializeComponent()
        {
            var convertirAGridLength = new Auxiliares.convertirAGridLength();
            var convertirGridLengthDoble = new ViewModels.Maquinas.convertirGridLengthDoble();
            Resources = new ResourceDictionary();
            Resources.Add("convertirAGridLength", convertirAGridLength);
            Resources.Add("convertirGridLengthDoble", convertirGridLengthDoble);

            container = new Grid { RowSpacing = 0 };
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Drawer = new RadSideDrawer
            {
                DrawerLength = 200,
                DrawerLocation = SideDrawerLocation.Bottom
            };
            Grid.SetRow(Drawer, 0);
            Grid.SetColumn(Drawer, 0);

            // Contenido principal
            var principal = new Grid { RowSpacing = 0 };
            principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });
            var filaDepuracion = new RowDefinition();
            filaDepuracion.SetBinding(RowDefinition.HeightProperty, new Binding("ShowDebugg", converter: convertirAGridLength));
            principal.RowDefinitions.Add(filaDepuracion);

            var barraNavegacion = new Grid
            {
                RowSpacing = 0,
                StyleClass = new List<string> { "navbar" }
            };
            barraNavegacion.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            barraNavegacion.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            barraNavegacion.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var logoContenedor = new Grid();
            Grid.SetColumn(logoContenedor, 0);
            var logo = new Image
            {
                Margin = new Thickness(20, 0, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Source = "logo.png",
                StyleClass = new List<string> { "logo" }
            };
            Grid.SetColumn(logo, 0);
            logoContenedor.Children.Add(logo);
            dispositivo = new Label
            {
                FontSize = 20,
                IsVisible = false,
                TextColor = Color.White
            };
            logoContenedor.Children.Add(dispositivo);
            barraNavegacion.Children.Add(logoContenedor);

            var estiloTitulo = (Style)Application.Current.Resources["titulo_key"];
            Operario = new StackLayout
            {
                Margin = new Thickness(10, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(Operario, 1);
            Operario.Children.Add(new Label
            {
                FontFamily = "FontIcono",
                Style = estiloTitulo,
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uE982",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            });
            NombreOperario = new Label
            {
                FontFamily = "FontIcono",
                HorizontalOptions = LayoutOptions.Center,
                Style = estiloTitulo,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(NombreOperario);
            barraNavegacion.Children.Add(Operario);

            ImageHolder = new Grid
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 56
            };
            Grid.SetColumn(ImageHolder, 2);
            var tapHamburguesa = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapHamburguesa.Tapped += HamburgetBtnPressed;
            ImageHolder.GestureRecognizers.Add(tapHamburguesa);
            ImageHolder.Children.Add(new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 40,
                Source = "hamburgerBtn.png"
            });
            barraNavegacion.Children.Add(ImageHolder);
            principal.Children.Add(barraNavegacion);

            // Lista de máquinas
            var contenedorLista = new Grid
            {
                Padding = new Thickness(2),
                BackgroundColor = Color.Transparent,
                StyleClass = new List<string> { "contenedor" }
            };
            Grid.SetRow(contenedorLista, 1);
            Grid.SetRowSpan(contenedorLista, 2);

            MaquinaslistView = new CollectionView
            {
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
                StyleClass = new List<string> { "linealist" },
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    HorizontalItemSpacing = 5,
                    Span = 2,
                    VerticalItemSpacing = 5
                }
            };
            MaquinaslistView.SetBinding(ItemsView.ItemsSourceProperty, "Items");
            MaquinaslistView.Scrolled += OnCollectionViewScrolled;
            var cargadorPlantilla = new PlantillaListaMaquinas();
            var plantilla = new DataTemplate(cargadorPlantilla.LoadDataTemplate);
            cargadorPlantilla.parentValues = new object[] { plantilla, MaquinaslistView, contenedorLista, principal, Drawer, container, this };
            cargadorPlantilla.root = this;
            MaquinaslistView.ItemTemplate = plantilla;
            contenedorLista.Children.Add(MaquinaslistView);
            principal.Children.Add(contenedorLista);

            // Datos de depuración
            var panelDepuracion = new Grid { IsVisible = false };
            Grid.SetRow(panelDepuracion, 3);
            var disparadorDepuracion = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("ShowDebugg"),
                Value = "true"
            };
            disparadorDepuracion.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            panelDepuracion.Triggers.Add(disparadorDepuracion);
            panelDepuracion.Children.Add(CrearDatoDepuracion(0, "getMaquinas: ", "DiferenciaTiempo"));
            panelDepuracion.Children.Add(CrearDatoDepuracion(1, "bonos: ", "DiferenciaBonos"));
            panelDepuracion.Children.Add(CrearDatoDepuracion(2, "timer: ", "StartTimer"));
            principal.Children.Add(panelDepuracion);

            Drawer.MainContent = principal;

            // Menú lateral
            var menu = new Grid();
            menu.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var cabeceraMenu = new StackLayout
            {
                BackgroundColor = Color.FromHex("#2D2D35"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(cabeceraMenu, 0);
            lbl_empresa_menu = new Label
            {
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = 20,
                TextColor = Color.White
            };
            cabeceraMenu.Children.Add(lbl_empresa_menu);
            lbl_operario_menu = new Label
            {
                Margin = new Thickness(10, 0, 10, 5),
                FontSize = 16,
                TextColor = Color.White
            };
            cabeceraMenu.Children.Add(lbl_operario_menu);
            menu.Children.Add(cabeceraMenu);

            var botonesMenu = new StackLayout { VerticalOptions = LayoutOptions.End };
            Grid.SetRow(botonesMenu, 1);
            var estiloBotonMenu = (Style)Application.Current.Resources["boton-menu_key"];

            RadButton CrearBotonMenu(string texto, string claseEstilo, bool visible, EventHandler alPulsar)
            {
                var boton = new RadButton
                {
                    IsVisible = visible,
                    Style = estiloBotonMenu,
                    StyleClass = new List<string> { claseEstilo },
                    Text = texto,
                    VerticalOptions = LayoutOptions.End
                };
                boton.Clicked += alPulsar;
                return boton;
            }

            Historico_calidad_Menu_button = CrearBotonMenu(Idiomas.LangFile.HistoricoCalidad, "boton-menu", false, Calidad_clicked);
            botonesMenu.Children.Add(Historico_calidad_Menu_button);
            Turnos_Menu_button = CrearBotonMenu(Idiomas.LangFile.Turnos, "boton-menu", true, Turnos_clicked);
            botonesMenu.Children.Add(Turnos_Menu_button);

            var opcionesMenu = new StackLayout { Margin = new Thickness(0, 10, 0, 0) };
            Maquinas_Menu_button = CrearBotonMenu(Idiomas.LangFile.MaquinasConfig, "boton-maquinas", true, MaquinasActivas_clicked);
            opcionesMenu.Children.Add(Maquinas_Menu_button);
            LecturaEscritura_Menu_button = CrearBotonMenu(Idiomas.LangFile.LecturaEscritura, "boton-lecturaescritura", true, LecturaEscritura_Clicked);
            opcionesMenu.Children.Add(LecturaEscritura_Menu_button);
            Ajustes_Menu_button = CrearBotonMenu(Idiomas.LangFile.Ajustes, "boton-ajustes", true, Ajustes_Clicked);
            opcionesMenu.Children.Add(Ajustes_Menu_button);
            Cambiar_Servidor_button = CrearBotonMenu(Idiomas.LangFile.CambiarServidor, "boton-maquinas", true, Cambiar_Servidor_Clicked);
            opcionesMenu.Children.Add(Cambiar_Servidor_button);
            CerrarSesion_Menu_button = CrearBotonMenu(Idiomas.LangFile.CerrarSesion, "boton-cerrarsesion", true, CerrarSesion_Clicked);
            opcionesMenu.Children.Add(CerrarSesion_Menu_button);
            botonesMenu.Children.Add(opcionesMenu);

            lbl_version_menu = new Label
            {
                Margin = new Thickness(5, 5, 0, 8),
                FontSize = 16,
                TextColor = Color.White
            };
            botonesMenu.Children.Add(lbl_version_menu);
            menu.Children.Add(botonesMenu);

            Drawer.DrawerContent = new ScrollView { Content = menu };
            container.Children.Add(Drawer);

            // Capa de carga
            PopUpCargaStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#951B2531"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(PopUpCargaStack, 0);
            Grid.SetColumn(PopUpCargaStack, 0);
            PopUpCargaStack.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            var indicadorCarga = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                Scale = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("#36A884")
            };
            indicadorCarga.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            PopUpCargaStack.Children.Add(indicadorCarga);
            container.Children.Add(PopUpCargaStack);

            Content = container;
        }

        private static Grid CrearDatoDepuracion(int columna, string titulo, string propiedad)
        {
            var dato = new Grid();
            Grid.SetColumn(dato, columna);
            var etiqueta = new Label { Text = titulo };
            Grid.SetColumn(etiqueta, 0);
            dato.Children.Add(etiqueta);
            var valor = new Label();
            Grid.SetColumn(valor, 1);
            // The path resolves against the BindingContext inherited from the page, so each value
            // label shows the named view-model property.
            valor.SetBinding(Label.TextProperty, propiedad);
            dato.Children.Add(valor);
            return dato;
        }
    }
}
