/*
 * Builds the page's whole interface in code. A three-row grid with heights in the ratio 2:16:1
 * holds a navigation bar, a multi-select data grid and a button bar, plus a busy overlay that
 * spans all three rows. Each control binds to names on the binding context: BackCommand,
 * GridAsignacionMultiple, CAceptar, CAceptarTerminar, Terminar and IsBusy. Converters and the row
 * style selector are added to the page resources first, so lookups through ObtenerRecurso can find
 * them.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.Input;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    public partial class DistribucionPreparacion : ContentPage
    {
        /// <summary>
        /// Fields keep the controls that must stay reachable after construction; only main is also
        /// registered in the name scope.
        /// </summary>
        private Grid main;
        private RadButton back_button;
        private StackLayout Operario;
        private Label NombreOperario;
        private RadDataGrid gridAsignacionMultiple;
        private DataGridTemplateColumn columna_orden;
        private DataGridTemplateColumn columnaRefOF_2lineas;
        private DataGridTemplateColumn columna_nSerie;
        private DataGridTemplateColumn columna_colada;
        private DataGridTemplateColumn columna_lote;
        private DataGridTemplateColumn columna_porcentaje;
        private DataGridTemplateColumn columna_accion;
        private DataGridTemplateColumn columna_cantidadTerminada;
        private DataGridTemplateColumn columna_cantidadAchatarrada;
        private DataGridTemplateColumn columna_cantidadApartada;
        private StackLayout PopUpCargaStack;

        public DistribucionPreparacion()
        { 
            InitializeComponent();
        }

        /// <summary>
        /// The two accept frames share column 2, and their visibility is bound to Terminar and to
        /// its inverse, so only one shows at a time. The overlay is added last and spans rows 0 to
        /// 2, so it draws over everything while IsBusy is true, and main is disabled in the
        /// meantime.
        /// </summary>
        private void InitializeComponent()
        {
            base64ToImageSourceConverter base64Converter = new base64ToImageSourceConverter();
            InverseBoolConverter inverseBoolConverter = new InverseBoolConverter();
            MyCellDecorationStyleSelectorDistribucionPreparacion myStyleSelector = new MyCellDecorationStyleSelectorDistribucionPreparacion
            {
                Style1 = new DataGridBorderStyle
                {
                    BackgroundColor = Color.Transparent,
                    BorderColor = Color.Transparent,
                    BorderThickness = new Thickness(0)
                },
                Style2 = new DataGridBorderStyle
                {
                    BackgroundColor = Color.FromHex("#99313139"),
                    BorderColor = Color.Transparent,
                    BorderThickness = new Thickness(0)
                }
            };

            Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(DistribucionPreparacion).GetTypeInfo().Assembly));
            Resources.Add("base64ToImageSourceConverter", base64Converter);
            Resources.Add("InverseBoolConverter", inverseBoolConverter);
            Resources.Add("MyStyleSelector", myStyleSelector);

            main = new Grid { RowSpacing = 0 };
            main.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: inverseBoolConverter));
            main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16, GridUnitType.Star) });
            main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid barraNavegacion = new Grid
            {
                RowSpacing = 0,
                StyleClass = new List<string> { "navbar" }
            };

            Grid cabecera = new Grid();
            Grid.SetColumn(cabecera, 0);
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            back_button = new RadButton
            {
                FontFamily = (string)ObtenerRecurso("IconsFont"),
                Text = "\uE820",
                IsVisible = true,
                Style = (Style)ObtenerRecurso("boton-atras_key"),
                WidthRequest = 40,
                Rotation = 180,
                FontSize = 20
            };
            back_button.SetBinding(Button.CommandProperty, "BackCommand");
            cabecera.Children.Add(back_button);

            Image logo = new Image
            {
                StyleClass = new List<string> { "logo" },
                Source = "logo.png",
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(logo, 1);
            cabecera.Children.Add(logo);

            Label titulo = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)ObtenerRecurso("titulo_key"),
                Text = LangFile.AsignacionMultiple
            };
            Grid.SetColumn(titulo, 2);
            cabecera.Children.Add(titulo);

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
                Style = (Style)ObtenerRecurso("titulo_key"),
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
                Style = (Style)ObtenerRecurso("titulo_key"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(NombreOperario);

            cabecera.Children.Add(Operario);
            barraNavegacion.Children.Add(cabecera);
            main.Children.Add(barraNavegacion);

            Grid bloqueTabla = new Grid { StyleClass = new List<string> { "bloque" } };
            Grid.SetRow(bloqueTabla, 1);

            gridAsignacionMultiple = new RadDataGrid
            {
                AutoGenerateColumns = false,
                SelectionMode = DataGridSelectionMode.Multiple,
                SelectionUnit = DataGridSelectionUnit.Row,
                UserEditMode = DataGridUserEditMode.None,
                UserFilterMode = DataGridUserFilterMode.Disabled,
                WidthRequest = 700
            };
            gridAsignacionMultiple.SetBinding(RadDataGrid.ItemsSourceProperty, "GridAsignacionMultiple");

            columna_orden = CrearColumna(LangFile.orden, myStyleSelector);
            columna_orden.CellContentTemplate = PlantillaColumnaOrden();
            gridAsignacionMultiple.Columns.Add(columna_orden);

            columnaRefOF_2lineas = CrearColumna(LangFile.referencia, myStyleSelector);
            columnaRefOF_2lineas.CellContentTemplate = PlantillaColumnaRefOF2Lineas();
            gridAsignacionMultiple.Columns.Add(columnaRefOF_2lineas);

            columna_nSerie = CrearColumna(LangFile.Nserie, myStyleSelector);
            columna_nSerie.CellContentTemplate = PlantillaColumnaNSerie();
            gridAsignacionMultiple.Columns.Add(columna_nSerie);

            columna_colada = CrearColumna(LangFile.Colada, myStyleSelector);
            columna_colada.CellContentTemplate = PlantillaColumnaColada();
            gridAsignacionMultiple.Columns.Add(columna_colada);

            columna_lote = CrearColumna(LangFile.Lote, myStyleSelector);
            columna_lote.CellContentTemplate = CrearPlantilla(columna_lote, bloqueTabla, valores => new PlantillaLote { parentValues = valores, root = this }.LoadDataTemplate());
            gridAsignacionMultiple.Columns.Add(columna_lote);

            columna_porcentaje = CrearColumna("%", myStyleSelector);
            columna_porcentaje.CellContentTemplate = CrearPlantilla(columna_porcentaje, bloqueTabla, valores => new PlantillaPorcentaje { parentValues = valores, root = this }.LoadDataTemplate());
            gridAsignacionMultiple.Columns.Add(columna_porcentaje);

            columna_accion = CrearColumna(LangFile.Accion, myStyleSelector);
            columna_accion.CellContentTemplate = pCrearPlantillaAcciones();
            gridAsignacionMultiple.Columns.Add(columna_accion);

            columna_cantidadTerminada = CrearColumna(LangFile.Terminadas, myStyleSelector);
            columna_cantidadTerminada.CellContentTemplate = new DataTemplate(CrearPlantillaCantidadTerminada);
            gridAsignacionMultiple.Columns.Add(columna_cantidadTerminada);

            columna_cantidadAchatarrada = CrearColumna(LangFile.Achatarradas, myStyleSelector);
            columna_cantidadAchatarrada.CellContentTemplate = CrearPlantillaCantidadAchatarrada();
            gridAsignacionMultiple.Columns.Add(columna_cantidadAchatarrada);

            columna_cantidadApartada = CrearColumna(LangFile.Apartadas, myStyleSelector);
            columna_cantidadApartada.CellContentTemplate = CrearPlantillaCantidadApartada();
            gridAsignacionMultiple.Columns.Add(columna_cantidadApartada);

            bloqueTabla.Children.Add(gridAsignacionMultiple);
            main.Children.Add(bloqueTabla);

            Grid bloqueBotones = new Grid
            {
                StyleClass = new List<string> { "bloque" },
                Padding = new Thickness(0, 0, 5, 5)
            };
            Grid.SetRow(bloqueBotones, 2);

            Grid botones = new Grid();
            botones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            botones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            botones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            Frame botonCancelar = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 5,
                BackgroundColor = Color.FromHex("#3B3E4A")
            };
            Grid.SetColumn(botonCancelar, 1);
            TapGestureRecognizer tapCancelar = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapCancelar.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            botonCancelar.GestureRecognizers.Add(tapCancelar);
            botonCancelar.Triggers.Add(CrearTriggerOcupado());
            botonCancelar.Content = new Label
            {
                Style = (Style)ObtenerRecurso("boton-menu_key_Label"),
                HorizontalOptions = LayoutOptions.Center,
                Text = LangFile.Cancelar,
                TextColor = Color.FromHex("#CD5D5C"),
                VerticalOptions = LayoutOptions.Center
            };
            botones.Children.Add(botonCancelar);

            Frame botonAceptar = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 5
            };
            Grid.SetColumn(botonAceptar, 2);
            botonAceptar.SetBinding(VisualElement.IsVisibleProperty, new Binding("Terminar", converter: inverseBoolConverter));
            botonAceptar.Background = CrearDegradadoBoton();
            TapGestureRecognizer tapAceptar = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapAceptar.SetBinding(TapGestureRecognizer.CommandProperty, "CAceptar");
            botonAceptar.GestureRecognizers.Add(tapAceptar);
            botonAceptar.Triggers.Add(CrearTriggerOcupado());
            botonAceptar.Content = new Label
            {
                Style = (Style)ObtenerRecurso("boton-menu_key_Label"),
                HorizontalOptions = LayoutOptions.Center,
                Text = LangFile.Aceptar,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            botones.Children.Add(botonAceptar);

            Frame botonAceptarTerminar = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 5
            };
            Grid.SetColumn(botonAceptarTerminar, 2);
            botonAceptarTerminar.SetBinding(VisualElement.IsVisibleProperty, "Terminar");
            botonAceptarTerminar.Background = CrearDegradadoBoton();
            TapGestureRecognizer tapAceptarTerminar = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapAceptarTerminar.SetBinding(TapGestureRecognizer.CommandProperty, "CAceptarTerminar");
            botonAceptarTerminar.GestureRecognizers.Add(tapAceptarTerminar);
            botonAceptarTerminar.Triggers.Add(CrearTriggerOcupado());
            botonAceptarTerminar.Content = new Label
            {
                Style = (Style)ObtenerRecurso("boton-menu_key_Label"),
                HorizontalOptions = LayoutOptions.Center,
                Text = LangFile.Aceptar,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            botones.Children.Add(botonAceptarTerminar);

            bloqueBotones.Children.Add(botones);
            main.Children.Add(bloqueBotones);

            PopUpCargaStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#951B2531"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(PopUpCargaStack, 0);
            Grid.SetRowSpan(PopUpCargaStack, 3);
            PopUpCargaStack.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            ActivityIndicator indicadorCarga = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                Scale = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("#36A884")
            };
            indicadorCarga.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            PopUpCargaStack.Children.Add(indicadorCarga);

            main.Children.Add(PopUpCargaStack);

            Content = main;
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, new Xamarin.Forms.Internals.NameScope());
            Xamarin.Forms.Internals.NameScope.GetNameScope(this).RegisterName("main", main);
        }

        /// <summary>
        /// Checks the page resources first, then the application resources. The application
        /// dictionary indexer throws if the key is in neither.
        /// </summary>
        private object ObtenerRecurso(string clave)
        {
            if (Resources.TryGetValue(clave, out object valor))
            {
                return valor;
            }
            return Application.Current.Resources[clave];
        }

        /// <summary>
        /// Every column gets the same header style and the same selector instance passed in.
        /// </summary>
        private DataGridTemplateColumn CrearColumna(string cabecera, DataGridStyleSelector selector)
        {
            return new DataGridTemplateColumn
            {
                HeaderStyle = (DataGridColumnHeaderStyle)ObtenerRecurso("Cabecera-datagrid"),
                CellDecorationStyleSelector = selector,
                HeaderText = cabecera
            };
        }

        private DataTemplate CrearPlantilla(DataGridTemplateColumn columna, Grid bloque, Func<object[], object> cargar)
        {
            DataTemplate plantilla = null;
            // The lambda captures the plantilla variable and runs only when a cell is built, so it
            // sees the finished template. Loaders receive the template, column, grid, block, main
            // and page in this order.
            plantilla = new DataTemplate(() => cargar(new object[] { plantilla, columna, gridAsignacionMultiple, bloque, main, this }));
            return plantilla;
        }

        /// <summary>
        /// Builds a new trigger on each call, so each frame gets its own. While IsBusy is true, the
        /// trigger disables the frame and dims it to 0.6 opacity.
        /// </summary>
        private DataTrigger CrearTriggerOcupado()
        {
            DataTrigger trigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsBusy"),
                Value = "True"
            };
            trigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            trigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            return trigger;
        }

        private LinearGradientBrush CrearDegradadoBoton()
        {
            // With the default start point of (0,0), an end point of (0,1) runs the gradient from
            // top to bottom.
            LinearGradientBrush degradado = new LinearGradientBrush { EndPoint = new Point(0, 1) };
            // The first stop at 0.1 keeps the top tenth of the button in the lighter colour before
            // the blend begins.
            degradado.GradientStops.Add(new GradientStop { Offset = 0.1f, Color = Color.FromHex("#00F3FF") });
            degradado.GradientStops.Add(new GradientStop { Offset = 1f, Color = Color.FromHex("#007A80") });
            return degradado;
        }
    }
}
