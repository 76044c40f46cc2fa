/*
 * Builds the machine page in code: a right-hand drawer menu, a two-column machine list and a
 * loading overlay shown while IsBusy is true.
 */
namespace FendaFen.Portable
{
    public partial class MaquinasHome : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// The overlay is added to the grid after the drawer, so it sits on top and blocks the page
        /// while loading.
        /// </summary>
        private void InitializeComponent()
        {
            var container = new global::Xamarin.Forms.Grid { RowSpacing = 0 };
            var Drawer = new global::Telerik.XamarinForms.Primitives.RadSideDrawer();
            var ImageHolder = new global::Xamarin.Forms.Grid();
            var MaquinaslistView = new global::Xamarin.Forms.CollectionView();
            var lbl_empresa_menu = new global::Xamarin.Forms.Label();
            var lbl_operario_menu = new global::Xamarin.Forms.Label();
            var Historico_calidad_Menu_button = new global::Telerik.XamarinForms.Input.RadButton();
            var Turnos_Menu_button = new global::Telerik.XamarinForms.Input.RadButton();
            var Maquinas_Menu_button = new global::Telerik.XamarinForms.Input.RadButton();
            var LecturaEscritura_Menu_button = new global::Telerik.XamarinForms.Input.RadButton();
            var Ajustes_Menu_button = new global::Telerik.XamarinForms.Input.RadButton();
            var Cambiar_Servidor_button = new global::Telerik.XamarinForms.Input.RadButton();
            var CerrarSesion_Menu_button = new global::Telerik.XamarinForms.Input.RadButton();
            var lbl_version_menu = new global::Xamarin.Forms.Label();
            var PopUpCargaStack = new global::Xamarin.Forms.StackLayout();
            this.container = container;
            this.Drawer = Drawer;
            this.ImageHolder = ImageHolder;
            this.MaquinaslistView = MaquinaslistView;
            this.lbl_empresa_menu = lbl_empresa_menu;
            this.lbl_operario_menu = lbl_operario_menu;
            this.Historico_calidad_Menu_button = Historico_calidad_Menu_button;
            this.Turnos_Menu_button = Turnos_Menu_button;
            this.Maquinas_Menu_button = Maquinas_Menu_button;
            this.LecturaEscritura_Menu_button = LecturaEscritura_Menu_button;
            this.Ajustes_Menu_button = Ajustes_Menu_button;
            this.Cambiar_Servidor_button = Cambiar_Servidor_button;
            this.CerrarSesion_Menu_button = CerrarSesion_Menu_button;
            this.lbl_version_menu = lbl_version_menu;
            this.PopUpCargaStack = PopUpCargaStack;

            this.Resources.Add("convertirAGridLength", new global::FendaFen.Portable.Auxiliares.convertirAGridLength());
            this.Resources.Add("InverseBoolConverter", new global::FendaFen.Portable.Auxiliares.InverseBoolConverter());
            this.Resources.Add("superiorCien", new global::FendaFen.Portable.Auxiliares.superiorCien());

            container.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
            container.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });

            global::Xamarin.Forms.Grid.SetRow(Drawer, 0);
            global::Xamarin.Forms.Grid.SetColumn(Drawer, 0);
            Drawer.DrawerLength = 200.0;
            Drawer.DrawerLocation = global::Telerik.XamarinForms.Primitives.SideDrawer.SideDrawerLocation.Right;

            // Main content: navigation bar and machine list
            var mainContent = new global::Xamarin.Forms.Grid { RowSpacing = 0 };
            mainContent.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(10, global::Xamarin.Forms.GridUnitType.Star) });
            mainContent.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(70, global::Xamarin.Forms.GridUnitType.Star) });
            mainContent.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(20, global::Xamarin.Forms.GridUnitType.Star) });

            var navbar = new global::Xamarin.Forms.Grid { RowSpacing = 0, StyleClass = new[] { "navbar" } };

            var logoHolder = new global::Xamarin.Forms.Grid();
            global::Xamarin.Forms.Grid.SetColumn(logoHolder, 0);
            var logo = new global::Xamarin.Forms.Image
            {
                Margin = new global::Xamarin.Forms.Thickness(20, 0, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start,
                Source = global::Xamarin.Forms.ImageSource.FromFile("logo.png"),
                StyleClass = new[] { "logo" }
            };
            global::Xamarin.Forms.Grid.SetColumn(logo, 0);
            logoHolder.Children.Add(logo);
            navbar.Children.Add(logoHolder);

            global::Xamarin.Forms.Grid.SetColumn(ImageHolder, 1);
            ImageHolder.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
            ImageHolder.HeightRequest = 56;
            ImageHolder.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand;
            ImageHolder.WidthRequest = 56;
            var tap = new global::Xamarin.Forms.TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += HamburgetBtnPressed;
            ImageHolder.GestureRecognizers.Add(tap);
            ImageHolder.Children.Add(new global::Xamarin.Forms.Image
            {
                Aspect = global::Xamarin.Forms.Aspect.AspectFit,
                HeightRequest = 40,
                Source = global::Xamarin.Forms.ImageSource.FromFile("hamburgerBtn.png")
            });
            navbar.Children.Add(ImageHolder);
            mainContent.Children.Add(navbar);

            var listContainer = new global::Xamarin.Forms.Grid
            {
                Padding = new global::Xamarin.Forms.Thickness(2),
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                StyleClass = new[] { "contenedor" }
            };
            global::Xamarin.Forms.Grid.SetRow(listContainer, 1);
            global::Xamarin.Forms.Grid.SetRowSpan(listContainer, 2);

            MaquinaslistView.SetBinding(global::Xamarin.Forms.ItemsView.ItemsSourceProperty, new global::Xamarin.Forms.Binding("Items"));
            MaquinaslistView.StyleClass = new[] { "linealist" };
            MaquinaslistView.ItemsLayout = new global::Xamarin.Forms.GridItemsLayout(global::Xamarin.Forms.ItemsLayoutOrientation.Vertical)
            {
                HorizontalItemSpacing = 5,
                Span = 2,
                VerticalItemSpacing = 5
            };
            var maquinaTemplate = new global::Xamarin.Forms.DataTemplate();
            var maquinaTemplateLoader = new ItemTemplateLoader
            {
                parentValues = new object[] { maquinaTemplate, MaquinaslistView, listContainer, mainContent, Drawer, container, this },
                root = this
            };
            ((global::Xamarin.Forms.Internals.IDataTemplate)maquinaTemplate).LoadTemplate = maquinaTemplateLoader.LoadDataTemplate;
            MaquinaslistView.ItemTemplate = maquinaTemplate;
            listContainer.Children.Add(MaquinaslistView);
            mainContent.Children.Add(listContainer);
            Drawer.MainContent = mainContent;

            // Side menu
            var menuGrid = new global::Xamarin.Forms.Grid();

            var PopUpMenuStack = new global::Xamarin.Forms.StackLayout
            {
                BackgroundColor = new global::Xamarin.Forms.Color(0.1764705926179886, 0.1764705926179886, 0.2078431397676468, 1.0),
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start
            };
            lbl_empresa_menu.Margin = new global::Xamarin.Forms.Thickness(10, 5, 10, 0);
            lbl_empresa_menu.FontSize = 20;
            lbl_empresa_menu.TextColor = global::Xamarin.Forms.Color.White;
            PopUpMenuStack.Children.Add(lbl_empresa_menu);
            lbl_operario_menu.Margin = new global::Xamarin.Forms.Thickness(10, 0, 10, 5);
            lbl_operario_menu.FontSize = 16;
            lbl_operario_menu.TextColor = global::Xamarin.Forms.Color.White;
            PopUpMenuStack.Children.Add(lbl_operario_menu);
            menuGrid.Children.Add(PopUpMenuStack);

            var botonMenuStyle = (global::Xamarin.Forms.Style)global::Xamarin.Forms.Application.Current.Resources["boton-menu_key"];

            var PopUpContentStack = new global::Xamarin.Forms.StackLayout { VerticalOptions = global::Xamarin.Forms.LayoutOptions.End };

            Historico_calidad_Menu_button.Clicked += Calidad_clicked;
            Historico_calidad_Menu_button.IsVisible = false;
            Historico_calidad_Menu_button.Style = botonMenuStyle;
            Historico_calidad_Menu_button.StyleClass = new[] { "boton-menu" };
            Historico_calidad_Menu_button.Text = global::FendaFen.Portable.Idiomas.LangFile.HistoricoCalidad;
            Historico_calidad_Menu_button.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
            PopUpContentStack.Children.Add(Historico_calidad_Menu_button);

            Turnos_Menu_button.Clicked += Turnos_clicked;
            Turnos_Menu_button.IsVisible = true;
            Turnos_Menu_button.Style = botonMenuStyle;
            Turnos_Menu_button.StyleClass = new[] { "boton-menu" };
            Turnos_Menu_button.Text = global::FendaFen.Portable.Idiomas.LangFile.Turnos;
            Turnos_Menu_button.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
            PopUpContentStack.Children.Add(Turnos_Menu_button);

            var MenuButtonDiv = new global::Xamarin.Forms.StackLayout { Margin = new global::Xamarin.Forms.Thickness(0, 10, 0, 0) };

            Maquinas_Menu_button.Clicked += MaquinasActivas_clicked;
            Maquinas_Menu_button.IsVisible = true;
            Maquinas_Menu_button.Style = botonMenuStyle;
            Maquinas_Menu_button.StyleClass = new[] { "boton-maquinas" };
            Maquinas_Menu_button.Text = global::FendaFen.Portable.Idiomas.LangFile.MaquinasConfig;
            Maquinas_Menu_button.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
            MenuButtonDiv.Children.Add(Maquinas_Menu_button);

            LecturaEscritura_Menu_button.Clicked += LecturaEscritura_Clicked;
            LecturaEscritura_Menu_button.IsVisible = true;
            LecturaEscritura_Menu_button.Style = botonMenuStyle;
            LecturaEscritura_Menu_button.StyleClass = new[] { "boton-lecturaescritura" };
            LecturaEscritura_Menu_button.Text = global::FendaFen.Portable.Idiomas.LangFile.LecturaEscritura;
            LecturaEscritura_Menu_button.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
            MenuButtonDiv.Children.Add(LecturaEscritura_Menu_button);

            Ajustes_Menu_button.Clicked += Ajustes_Clicked;
            Ajustes_Menu_button.IsVisible = true;
            Ajustes_Menu_button.Style = botonMenuStyle;
            Ajustes_Menu_button.StyleClass = new[] { "boton-ajustes" };
            Ajustes_Menu_button.Text = global::FendaFen.Portable.Idiomas.LangFile.Ajustes;
            Ajustes_Menu_button.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
            MenuButtonDiv.Children.Add(Ajustes_Menu_button);

            Cambiar_Servidor_button.Clicked += Cambiar_Servidor_Clicked;
            Cambiar_Servidor_button.IsVisible = true;
            Cambiar_Servidor_button.Style = botonMenuStyle;
            Cambiar_Servidor_button.StyleClass = new[] { "boton-maquinas" };
            Cambiar_Servidor_button.Text = global::FendaFen.Portable.Idiomas.LangFile.CambiarServidor;
            Cambiar_Servidor_button.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
            MenuButtonDiv.Children.Add(Cambiar_Servidor_button);

            CerrarSesion_Menu_button.Clicked += CerrarSesion_Clicked;
            CerrarSesion_Menu_button.IsVisible = true;
            CerrarSesion_Menu_button.Style = botonMenuStyle;
            CerrarSesion_Menu_button.StyleClass = new[] { "boton-cerrarsesion" };
            CerrarSesion_Menu_button.Text = global::FendaFen.Portable.Idiomas.LangFile.CerrarSesion;
            CerrarSesion_Menu_button.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
            MenuButtonDiv.Children.Add(CerrarSesion_Menu_button);

            PopUpContentStack.Children.Add(MenuButtonDiv);

            lbl_version_menu.Margin = new global::Xamarin.Forms.Thickness(5, 5, 0, 8);
            lbl_version_menu.FontSize = 16;
            lbl_version_menu.TextColor = global::Xamarin.Forms.Color.White;
            PopUpContentStack.Children.Add(lbl_version_menu);
            menuGrid.Children.Add(PopUpContentStack);

            var menuScroll = new global::Xamarin.Forms.ScrollView { Content = menuGrid };
            Drawer.DrawerContent = menuScroll;
            container.Children.Add(Drawer);

            // Loading overlay
            global::Xamarin.Forms.Grid.SetRow(PopUpCargaStack, 0);
            global::Xamarin.Forms.Grid.SetColumn(PopUpCargaStack, 0);
            PopUpCargaStack.BackgroundColor = new global::Xamarin.Forms.Color(0.10588235408067703, 0.14509804546833038, 0.1921568661928177, 0.5843137502670288);
            PopUpCargaStack.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
            PopUpCargaStack.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("IsBusy"));
            PopUpCargaStack.Orientation = global::Xamarin.Forms.StackOrientation.Vertical;
            PopUpCargaStack.VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;

            var ActivityLoading = new global::Xamarin.Forms.ActivityIndicator
            {
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
                IsRunning = true,
                Scale = 1,
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Color = new global::Xamarin.Forms.Color(0.21176470816135406, 0.658823549747467, 0.5176470875740051, 1.0)
            };
            ActivityLoading.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("IsBusy"));
            PopUpCargaStack.Children.Add(ActivityLoading);
            container.Children.Add(PopUpCargaStack);

            this.Content = container;
        }
    }
}
