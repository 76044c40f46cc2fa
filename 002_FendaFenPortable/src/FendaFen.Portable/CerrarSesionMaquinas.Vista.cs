/*
 * Builds a screen in code that lists machine session records fetched with the stored token and
 * lets the user close sessions. The constructor lays out the header, the machine list, the buttons
 * and a loading overlay, binds the page to itself, and then starts loading the list from the
 * operators REST client. Async handlers show the overlay while they wait on the service and hide
 * it when done. Accepting calls the close endpoint and retries once if it returns null. On success
 * it leaves the navigation stack for a new Login page.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.modelo.cargadores;
using FendaFen.Portable.modelo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Xamarin.Forms;
using Telerik.XamarinForms.Input;

namespace FendaFen.Portable
{
    public partial class CerrarSesionMaquinas : ContentPage
    {
        double width;
        double height;

        RadButton back_button;
        StackLayout Operario;
        Label NombreOperario;
        CollectionView MaquinaslistView;
        StackLayout CerrarSesion_Cancelar;
        StackLayout CerrarSesion_Aceptar;
        StackLayout PopUpCargaStack;

        /// <summary>
        /// The layout must exist before the list is filled, so InitializeComponent runs before
        /// ItemsSource is set and before cargarMaquinasCerr starts.
        /// </summary>
        public CerrarSesionMaquinas(int sinOperario)
        {
            width = Constantes.width;
            height = Constantes.height;

            InitializeComponent();

            this.Title = LangFile.DatosPartes;

            NavigationPage.SetHasNavigationBar(this, false);

            this.BindingContext = this;
            // Shows the service's cached items until cargarMaquinasCerr replaces ItemsSource with
            // the fetched collection.
            MaquinaslistView.ItemsSource = CIS.servicioCIS.testtttttt;

            // The async void call returns at its first await, so the constructor finishes while
            // loading continues.
            cargarMaquinasCerr();
        }

        private void InitializeComponent()
        {
            Resources.Add("base64ToImageSourceConverter", new base64ToImageSourceConverter());
            Resources.Add("InverseBoolConverter", new InverseBoolConverter());

            Grid principal = new Grid { RowSpacing = 0 };
            principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });
            principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

            // Barra superior
            Grid barra = new Grid { RowSpacing = 0, StyleClass = new List<string> { "navbar" } };
            Grid cabecera = new Grid();
            Grid.SetColumn(cabecera, 0);
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            back_button = new RadButton
            {
                StyleId = "back_button",
                FontFamily = (string)BuscarRecurso("IconsFont"),
                Text = "\uE820",
                IsVisible = true,
                Style = (Style)BuscarRecurso("boton-atras_key"),
                WidthRequest = 40,
                Rotation = 180,
                FontSize = 20
            };
            back_button.SetBinding(Button.CommandProperty, new Binding("BackCommand"));
            cabecera.Children.Add(back_button);

            Image logo = new Image
            {
                StyleClass = new List<string> { "logo" },
                Source = ImageSource.FromFile("logo.png"),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(logo, 1);
            cabecera.Children.Add(logo);

            Label titulo = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)BuscarRecurso("titulo_key"),
                Text = LangFile.CerrarSesion
            };
            Grid.SetColumn(titulo, 2);
            cabecera.Children.Add(titulo);

            Operario = new StackLayout
            {
                StyleId = "Operario",
                Margin = new Thickness(10, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(Operario, 3);
            Operario.Children.Add(new Label
            {
                FontFamily = "FontIcono",
                Style = (Style)BuscarRecurso("titulo_key"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uE982",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            });
            NombreOperario = new Label
            {
                StyleId = "NombreOperario",
                FontFamily = "FontIcono",
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)BuscarRecurso("titulo_key"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(NombreOperario);
            cabecera.Children.Add(Operario);

            barra.Children.Add(cabecera);
            principal.Children.Add(barra);

            // Lista de maquinas
            Grid bloqueMaquinas = new Grid { StyleClass = new List<string> { "bloque" } };
            Grid.SetRow(bloqueMaquinas, 1);
            MaquinaslistView = new CollectionView
            {
                StyleId = "MaquinaslistView",
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    HorizontalItemSpacing = 7,
                    Span = 1,
                    VerticalItemSpacing = 7
                },
                ItemTemplate = new DataTemplate(new PlantillaMaquinaCerrarSesion { root = this }.LoadDataTemplate)
            };
            MaquinaslistView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("MaquinasGrid"));
            bloqueMaquinas.Children.Add(MaquinaslistView);
            principal.Children.Add(bloqueMaquinas);

            // Botones
            Grid bloqueBotones = new Grid { StyleClass = new List<string> { "bloque" }, Padding = new Thickness(10) };
            Grid.SetRow(bloqueBotones, 2);
            Grid botones = new Grid();
            botones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            botones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            botones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            CerrarSesion_Cancelar = new StackLayout
            {
                StyleId = "CerrarSesion_Cancelar",
                IsVisible = true,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                StyleClass = new List<string> { "boton-menu" },
                BackgroundColor = Color.FromRgba(49, 49, 57, 153),
                Padding = new Thickness(10),
                Style = (Style)BuscarRecurso("boton-menu_key_StackLayout")
            };
            Grid.SetColumn(CerrarSesion_Cancelar, 1);
            TapGestureRecognizer tapCancelar = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapCancelar.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BackCommand"));
            CerrarSesion_Cancelar.GestureRecognizers.Add(tapCancelar);
            CerrarSesion_Cancelar.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = LangFile.Cancelar,
                Style = (Style)BuscarRecurso("boton-menu_key_Label"),
                TextColor = Color.FromRgb(205, 93, 92)
            });
            botones.Children.Add(CerrarSesion_Cancelar);

            CerrarSesion_Aceptar = new StackLayout
            {
                StyleId = "CerrarSesion_Aceptar",
                IsVisible = true,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleClass = new List<string> { "boton-menu" },
                Padding = new Thickness(10),
                Style = (Style)BuscarRecurso("boton-menu_key_StackLayout")
            };
            Grid.SetColumn(CerrarSesion_Aceptar, 2);
            TapGestureRecognizer tapAceptar = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapAceptar.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CCerrarSesion_Aceptar"));
            CerrarSesion_Aceptar.GestureRecognizers.Add(tapAceptar);
            CerrarSesion_Aceptar.Background = new LinearGradientBrush
            {
                EndPoint = new Point(0, 1),
                GradientStops =
                {
                    new GradientStop(Color.FromRgb(0, 243, 255), 0.1f),
                    new GradientStop(Color.FromRgb(0, 122, 128), 1f)
                }
            };
            CerrarSesion_Aceptar.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = LangFile.CerrarSesion,
                Style = (Style)BuscarRecurso("boton-menu_key_Label")
            });
            botones.Children.Add(CerrarSesion_Aceptar);

            bloqueBotones.Children.Add(botones);
            principal.Children.Add(bloqueBotones);

            // Capa de carga
            PopUpCargaStack = new StackLayout
            {
                StyleId = "PopUpCargaStack",
                BackgroundColor = Color.FromRgba(27, 37, 49, 149),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(PopUpCargaStack, 0);
            Grid.SetRowSpan(PopUpCargaStack, 3);
            PopUpCargaStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
            ActivityIndicator indicador = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                Scale = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromRgb(54, 168, 132)
            };
            indicador.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
            PopUpCargaStack.Children.Add(indicador);
            principal.Children.Add(PopUpCargaStack);

            Content = principal;
        }

        /// <summary>
        /// Looks in the page's own dictionary first and falls back to the application dictionary.
        /// Returns null when neither has the key or there is no current application.
        /// </summary>
        object BuscarRecurso(string clave)
        {
            if (Resources.TryGetValue(clave, out object valor))
                return valor;
            Xamarin.Forms.Application.Current?.Resources.TryGetValue(clave, out valor);
            return valor;
        }

        public async void CargarOperario()
        {
            PopUpCargaStack.IsVisible = true;

            Operario operario = await GetOperarioWindows.getOperarioWindows();
            // On a nonzero error code the app goes back to Login and the overlay is not hidden,
            // since the whole page is replaced.
            if (operario.error != 0)
            {
                App.Current.MainPage = new Login();
                return;
            }

            NombreOperario.Text = operario.nombre;

            PopUpCargaStack.IsVisible = false;
        }

        async void Volver_Clicked(Object sender, EventArgs e)
        {
            // The flag stops a second tap from starting another navigation while the first is
            // awaited. It is reset to 0 only after the Login page is set.
            if (CIS.servicioCIS.InspectoresDoubleClick == 0)
            {
                CIS.servicioCIS.InspectoresDoubleClick = 1;

                await Navigation.PopToRootAsync(true);
                App.Current.MainPage = new Login();

                CIS.servicioCIS.InspectoresDoubleClick = 0;
            }
        }

        public async void Cancelar_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }


        public async void cargarMaquinasCerr()
        {
            PopUpCargaStack.IsVisible = true;
            string id_operariosesioniniciada = "";
            List<Operario_Sesion_Maquina_Def> lista_OperarioListaMaquinas = await CIS.servicioCIS.OperariosRest.Getooperariossesiones_maquinasdef(Constantes.jwt,
                id_operariosesioniniciada);
            ObservableCollection<MaquinaSesionDefBloque> lista_maquinas_colection = new ObservableCollection<MaquinaSesionDefBloque>();
            // Each block gets the token and a reference to this page so the item template can act
            // on it.
            foreach (var item in lista_OperarioListaMaquinas)
            {
                MaquinaSesionDefBloque maquinaSesionDefBloque = new MaquinaSesionDefBloque(item);
                maquinaSesionDefBloque.jwt = Constantes.jwt;
                maquinaSesionDefBloque.control = this;
                lista_maquinas_colection.Add(maquinaSesionDefBloque);
            }
            // Assigning ItemsSource directly replaces whatever the MaquinasGrid binding supplied.
            MaquinaslistView.ItemsSource = lista_maquinas_colection;
            PopUpCargaStack.IsVisible = false;
        }

        public async void OnAceptarTapped(Object sender, EventArgs e)
        {
            PopUpCargaStack.IsVisible = true;

            string resp = await CIS.servicioCIS.OperariosRest.GetCerrarTodasSesion(Constantes.jwt);
            // One retry only: if the second call also returns null, the overlay is hidden and the
            // user stays on this page.
            if (resp == null)
            {
                resp = await CIS.servicioCIS.OperariosRest.GetCerrarTodasSesion(Constantes.jwt); //Control repetivo
                if (resp == null)
                {
                    PopUpCargaStack.IsVisible = false;
                    return;
                }
            }

            await Navigation.PopToRootAsync();

            App.Current.MainPage = new Login();

            PopUpCargaStack.IsVisible = false;
        }
    }
}
