/*
 * Builds a maintenance list page in code: a header with a back button, logo, title and operator
 * name, a single-column list of ArticuloUbicacion rows, a modal loading popup and a modal
 * observations popup. The constructor builds the view, binds the list to the shared `data` list
 * and fills it from MantenimientoInternosListas.CargaMantenimientos(true). Row taps, the
 * observation popup's accept button and its exit handler hand the work to
 * MantenimientoInternosListas. They then replace the row whose artubic_codigo equals
 * ErroresGuardado.guardadoTerminal. The Global flags vaciardatos, vaciardatosclick, filasenblanco,
 * terminadoguardado, datocambio and labelMantenimiento are shared with that code, and while
 * vaciardatosclick is true, row taps and back navigation are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FendaFen.Portable.CarteleraActual;
using static FendaFen.Portable.Global;
using static FendaFen.Portable.Idiomas.LanguageHelper;
using static FendaFen.Portable.Idiomas.LangFile;
using Newtonsoft.Json;
using FendaFen.Portable.DataBaseLocal;
using Xamarin.Forms.Internals;
using Telerik.XamarinForms.DataControls.Primitives;
using static FendaFen.Portable.MantenimientoInternosListas;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ZXing.Net.Mobile.Forms;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MantenimientosAsignar:ContentPage
	{
        /// <summary>
        /// Backing list for the list view; ItemsSource points at this same instance, so every
        /// handler edits it in place rather than building a new list.
        /// </summary>
        private List<ArticuloUbicacion> data = new List<ArticuloUbicacion>();

        private RadButton Back_button;
        private Label lbl_tituloVentana;
        private StackLayout Operario;
        private Label NombreOperario;
        private RadListView MantenimeintoslistView;
        private RadPopup PopUpCarga;
        private StackLayout stackPopUpObservacion;
        private RadPopup popUpObservacion;
        private Grid contentContainer_observaciones;
        private Label labelObservacion;
        private RadButton Btn_salir;

        public MantenimientosAsignar()
		{
            InitializeComponent();
    
            // Overwrites the title text set in InitializeComponent with the statically imported
            // `mantenimientos` value.
            lbl_tituloVentana.Text = mantenimientos;


            // Keeps the text after the first dash, e.g. "12-NAME" shows "NAME"; with no dash
            // IndexOf gives -1, so +1 yields 0 and the whole string is shown.
            NombreOperario.Text = User.Substring(User.IndexOf("-") + 1);
            MantenimeintoslistView.ItemsSource = this.data;

            // Runs after the list is bound, filling the already bound `data` list.
            CargaMantenimiento();

        }


        // Construimos la vista de la pagina
        private void InitializeComponent()
        {
            Grid contenido = new Grid { RowSpacing = 0 };
            contenido.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
            contenido.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

            Grid pagina = new Grid { RowSpacing = 0 };
            pagina.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            pagina.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });

            // Barra de navegacion
            Grid barra = new Grid { RowSpacing = 0, StyleClass = new List<string> { "navbar" } };

            Grid cabecera = new Grid();
            Grid.SetColumn(cabecera, 0);
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Back_button = new RadButton
            {
                FontFamily = (string)Application.Current.Resources["IconsFont"],
                FontSize = 20,
                IsVisible = true,
                Rotation = 180,
                Style = (Style)Application.Current.Resources["boton-atras_key"],
                Text = "\uE820",
                WidthRequest = 40
            };
            Back_button.Clicked += Back;
            cabecera.Children.Add(Back_button);

            Image logo = new Image
            {
                Margin = new Thickness(20, 0, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Source = "logo.png",
                StyleClass = new List<string> { "logo" }
            };
            Grid.SetColumn(logo, 1);
            cabecera.Children.Add(logo);

            lbl_tituloVentana = new Label
            {
                Style = (Style)Application.Current.Resources["titulo_key"],
                Text = Idiomas.LangFile.Mantenimientos,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(lbl_tituloVentana, 2);
            cabecera.Children.Add(lbl_tituloVentana);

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

            Label iconoOperario = new Label
            {
                FontFamily = "FontIcono",
                Style = (Style)Application.Current.Resources["titulo_key"],
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uE982",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(iconoOperario);

            NombreOperario = new Label
            {
                FontFamily = "FontIcono",
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["titulo_key"],
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(NombreOperario);
            cabecera.Children.Add(Operario);

            barra.Children.Add(cabecera);
            pagina.Children.Add(barra);

            // Listado de mantenimientos
            ScrollView scroll = new ScrollView
            {
                Padding = new Thickness(2),
                BackgroundColor = Color.Transparent,
                StyleClass = new List<string> { "contenedor" }
            };
            Grid.SetRow(scroll, 1);

            StackLayout listado = new StackLayout();

            Grid titulosListado = new Grid
            {
                BackgroundColor = Color.FromHex("#333333"),
                StyleClass = new List<string> { "label-listado-cont" },
                VerticalOptions = LayoutOptions.Center
            };
            titulosListado.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36, GridUnitType.Star) });
            titulosListado.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            titulosListado.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            titulosListado.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            titulosListado.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            titulosListado.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            titulosListado.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

            titulosListado.Children.Add(CrearTituloListado(Idiomas.LangFile.Mantenimiento, 0, LayoutOptions.Start));
            titulosListado.Children.Add(CrearTituloListado(Idiomas.LangFile.Fecha, 1, LayoutOptions.Start));
            titulosListado.Children.Add(CrearTituloListado(Idiomas.LangFile.TiempoRestante, 2, LayoutOptions.Start));
            titulosListado.Children.Add(CrearTituloListado(Idiomas.LangFile.tiempoEstimado, 3, LayoutOptions.Start));
            titulosListado.Children.Add(CrearTituloListado(Idiomas.LangFile.documento, 4, LayoutOptions.Center));
            titulosListado.Children.Add(CrearTituloListado(Idiomas.LangFile.Observacion, 5, LayoutOptions.Center));
            titulosListado.Children.Add(CrearTituloListado(Idiomas.LangFile.Finalizar, 6, LayoutOptions.Center));
            listado.Children.Add(titulosListado);

            MantenimeintoslistView = new RadListView
            {
                IsLoadOnDemandEnabled = true,
                LoadOnDemandMode = Telerik.XamarinForms.Common.LoadOnDemandMode.Automatic,
                SelectionMode = Telerik.XamarinForms.DataControls.ListView.SelectionMode.Single,
                ItemTemplate = new DataTemplate(LoadDataTemplate),
                LayoutDefinition = new ListViewGridLayout
                {
                    HorizontalItemSpacing = 5,
                    ItemLength = 100,
                    SpanCount = 1,
                    VerticalItemSpacing = 5
                }
            };
            MantenimeintoslistView.ItemTapped += (s, e) => ClickRow(s, new ItemTappedEventArgs(null, e.Item));
            listado.Children.Add(MantenimeintoslistView);

            scroll.Content = listado;
            pagina.Children.Add(scroll);
            contenido.Children.Add(pagina);

            // PopUp de carga
            StackLayout stackPopUpCarga = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(stackPopUpCarga, 0);
            Grid.SetColumn(stackPopUpCarga, 0);

            Grid bloqueCarga = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                StyleClass = new List<string> { "bloque" }
            };
            bloqueCarga.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bloqueCarga.Children.Add(new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsRunning = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#36A884")
            });

            Grid gridCarga = new Grid { Padding = new Thickness(0) };
            gridCarga.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridCarga.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridCarga.Children.Add(bloqueCarga);

            RadBorder bordeCarga = new RadBorder
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(8),
                StyleClass = new List<string> { "popup" },
                Content = gridCarga
            };

            AbsoluteLayout contenedorCarga = new AbsoluteLayout();
            contenedorCarga.Children.Add(bordeCarga);

            PopUpCarga = new RadPopup
            {
                IsModal = true,
                IsOpen = false,
                OutsideBackgroundColor = Color.FromHex("#951B2531"),
                Placement = PlacementMode.Center,
                VerticalOffset = 0,
                Content = contenedorCarga
            };
            stackPopUpCarga.SetValue(RadPopup.PopupProperty, PopUpCarga);
            contenido.Children.Add(stackPopUpCarga);

            // PopUp de observaciones
            stackPopUpObservacion = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Grid gridObservacion = new Grid { Padding = new Thickness(0) };
            gridObservacion.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75, GridUnitType.Star) });
            gridObservacion.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Star) });

            StackLayout textosObservacion = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(textosObservacion, 0);

            textosObservacion.Children.Add(new Label
            {
                Margin = new Thickness(30),
                FontSize = 25,
                Text = Idiomas.LangFile.Observaciones,
                TextColor = Color.White
            });

            labelObservacion = new Label
            {
                Margin = new Thickness(30),
                FontSize = 20,
                TextColor = Color.White
            };
            textosObservacion.Children.Add(labelObservacion);
            gridObservacion.Children.Add(textosObservacion);

            Btn_salir = new RadButton
            {
                Margin = new Thickness(30, 0, 30, 30),
                BackgroundColor = Color.FromHex("#36A884"),
                BorderThickness = new Thickness(0),
                Text = Idiomas.LangFile.Aceptar,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 58
            };
            Grid.SetRow(Btn_salir, 1);
            Btn_salir.Clicked += aceptar;
            gridObservacion.Children.Add(Btn_salir);

            RadBorder bordeObservacion = new RadBorder
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.FromHex("#1A212E"),
                BorderThickness = new Thickness(0),
                CornerRadius = new Thickness(8),
                StyleClass = new List<string> { "popup" },
                Content = gridObservacion
            };

            contentContainer_observaciones = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 600
            };
            contentContainer_observaciones.Children.Add(bordeObservacion);

            popUpObservacion = new RadPopup
            {
                HorizontalOffset = 0,
                IsModal = true,
                IsOpen = false,
                OutsideBackgroundColor = Color.FromHex("#951B2531"),
                Placement = PlacementMode.Center,
                VerticalOffset = 0,
                Content = contentContainer_observaciones
            };
            stackPopUpObservacion.SetValue(RadPopup.PopupProperty, popUpObservacion);
            contenido.Children.Add(stackPopUpObservacion);

            Content = contenido;
        }


        // Titulo de una columna del listado
        private Label CrearTituloListado(string texto, int columna, LayoutOptions horizontal)
        {
            Label titulo = new Label
            {
                HorizontalOptions = horizontal,
                Style = (Style)Application.Current.Resources["textolistado_key"],
                StyleClass = new List<string> { "label-listado" },
                Text = texto
            };
            // Only sets the attached column; it takes effect once the label is added to the
            // seven-column header grid (star widths 36/20/10/10/7/7/7).
            Grid.SetColumn(titulo, columna);
            return titulo;
        }


        //Cargamos los mantenimientos
        private void CargaMantenimiento()
        {
          
            List<ArticuloUbicacion> datos = new List<ArticuloUbicacion>();

            // The list created above is replaced by the loaded one.
            datos = MantenimientoInternosListas.CargaMantenimientos(true);
            int numFilas = datos.Count;
            int filasenblanco = 0;
            int i = 0;
          

            // This branch and the next do the same thing, so any count of 5 or more appends the
            // rows, enables load on demand and sets Global.vaciardatos.
            if (numFilas >= 100)
            {

                this.data.AddRange(datos);
                MantenimeintoslistView.IsLoadOnDemandEnabled = true;

                Global.vaciardatos = true;
                return;
            }
            if (numFilas >= 5)
            {

                this.data.AddRange(datos);
                MantenimeintoslistView.IsLoadOnDemandEnabled = true;

                Global.vaciardatos = true;
                return;
            }

            // With fewer than 5 rows, including none, ten blank placeholder rows are appended,
            // e.g. 3 loaded rows become 13, and ClickRow skips them because their code is empty.
            while (i < 10)
            {
                datos.Add(new ArticuloUbicacion { artubic_codigo = "" });
                filasenblanco++; i++;
            }
            Global.filasenblanco = filasenblanco;

            this.data.AddRange(datos);

            // Load on demand is turned off for the padded list.
            MantenimeintoslistView.IsLoadOnDemandEnabled = false;

        }


        #region IMPLEMENTACION DEL LOAD ON DEMAND


        public class LoadOnDemandListViewItemAppearingEventArgs : EventArgs
        {
            public bool LoadDataInBackground { get; set; }
        }

        /// <summary>
        /// Appends `count` generated rows whose codes restart at "0" on every call, e.g. count 3
        /// adds codes 0, 1 and 2 with descriptions "Manteniento0" to "Manteniento2".
        /// </summary>
        protected void LoadOnDemandListViewNextDataSource(int count)
        {

            for (int i = 0; i < count; i++)
            {
                this.data.Add(new ArticuloUbicacion
                {
                    artubic_codigo = i.ToString(),
                    artubic_descripcion = "Manteniento" + i

                });

            
            }
        }


        #endregion Implementación del Load On Demand




        //Click en la fila de la lista de mantenimientos
        public void ClickRow(object sender, ItemTappedEventArgs e)
        {
            // Any exception is swallowed, including a RemoveAt(-1) when no row matches
            // guardadoTerminal.
            try
            {
                if (Global.vaciardatosclick == true)
                {
                    return;
                }
                if (((ArticuloUbicacion)e.Item).artubic_codigo != "")
                {
                    // Only a result of 0 leads to a row replacement; any other value leaves the
                    // list unchanged.
                    int editable = MantenimientoInternosListas.EditarFila(((ArticuloUbicacion)e.Item).artubic_codigo);


                    if (editable == 0)
                    {
                        int indice = data.FindIndex(x => x.artubic_codigo == ErroresGuardado.guardadoTerminal);
                        // List<T> raises no change notifications, so ItemsSource is detached, the
                        // list is edited and then reattached and refreshed to make the view
                        // redraw.
                        MantenimeintoslistView.ItemsSource = null;
                        data.RemoveAt(indice);
                        data.Insert(indice, ((ArticuloUbicacion)e.Item));
                        this.MantenimeintoslistView.ItemsSource = data;
                        this.MantenimeintoslistView.RefreshView();
                    }

                }
            }
            catch 
            {

            }

        }





        /// <summary>
        /// Uses a fixed 450 height request. heightaux compares it with the container's current
        /// Height, which may not yet reflect that request.
        /// </summary>
        public void abrirPopupObservacion(object sender, VisibilityChangedEventArgs eventArgs)
        {

            this.popUpObservacion.IsOpen = true;            
            this.contentContainer_observaciones.HeightRequest = 450;
            this.stackPopUpObservacion.IsVisible = true;
            Global.vaciardatosclick = false;          

            double heightaux = 450 - this.contentContainer_observaciones.Height;
            double heightUsable = MantenimeintoslistView.Height;
            double widthUsable = MantenimeintoslistView.Width;

            Rectangle rect = new Rectangle(0, 0, widthUsable/2, heightUsable/2);
            // For a list 800 wide and 1000 high, rect is 400x500. The vertical offset is (1000 +
            // heightaux) / 2 - 250 and the horizontal offset is 400 - 100 = 300.
            this.popUpObservacion.VerticalOffset = ((heightUsable + heightaux) / 2) - (rect.Height/2);
            this.popUpObservacion.HorizontalOffset = (widthUsable / 2) - (rect.Width / 4);
            this.labelObservacion.Text = Global.labelMantenimiento;

        }


        public async void aceptar(object sender, EventArgs args)
        {
            int numFilas = data.Count;



                 // When the save result is not 0, nothing changes and the popup stays open.
                 int respuesta = MantenimientoInternosListas.guardarFila();

            

                if (respuesta == 0)
                {
                //actualizamos el data
                data.RemoveAt(0);
                // Row 0 is replaced by a blank placeholder.
                data.Insert(0, new ArticuloUbicacion { artubic_codigo = "" });

                numFilas = data.Count;
     
                this.popUpObservacion.IsOpen = false;


                // When the save finished, the row matching guardadoTerminal is replaced by
                // Global.datocambio using the same detach and reattach step as ClickRow.
                if (Global.terminadoguardado==true)
                {
                    int indice = data.FindIndex(x => x.artubic_codigo == ErroresGuardado.guardadoTerminal);
                    MantenimeintoslistView.ItemsSource = null;
                    data.RemoveAt(indice);
                    data.Insert(indice, ((ArticuloUbicacion)Global.datocambio));
                    this.MantenimeintoslistView.ItemsSource = data;
                    this.MantenimeintoslistView.RefreshView();
                    Global.vaciardatosclick = false;
                    return;


                }
                Global.vaciardatosclick = false;
                return;
                }

            
        }


            // Salimos del popUpObservaciones
            public void exitPopUpObserv(object sender, EventArgs args)
            {
                int guardadoCorrecto = MantenimientoInternosListas.QuitarEstadoMantenimiento();
       
                 // Replaces the row matching guardadoTerminal with Global.datocambio, then rebinds
                 // the list so the view redraws.
                 int indice = data.FindIndex(x => x.artubic_codigo == ErroresGuardado.guardadoTerminal);
                MantenimeintoslistView.ItemsSource = null;
                data.RemoveAt(indice);
                data.Insert(indice, ((ArticuloUbicacion)Global.datocambio));
                this.MantenimeintoslistView.ItemsSource = data;
                this.MantenimeintoslistView.RefreshView();
                //De esta forma Global.vaciardatos vale true y la actualizacion de datos se realiza correctamente            
                Global.vaciardatos = true;
                Global.vaciardatosclick = false;
            this.popUpObservacion.IsOpen = false;
            // Reverses abrirPopupObservacion's 450 height request and hides the popup's host
            // stack.
            this.contentContainer_observaciones.HeightRequest = 40;
            this.stackPopUpObservacion.IsVisible = false;

        }


        async protected void Back(object sender, EventArgs e)
        {
            // Navigation back is blocked while vaciardatosclick is set.
            if (Global.vaciardatosclick == true)
            {
                return;
            }
            await Navigation.PopAsync();

        }
    }
}
