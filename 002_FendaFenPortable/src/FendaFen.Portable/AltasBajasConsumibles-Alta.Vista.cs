/*
 * Builds the whole page in code: a main grid split 10 to 90 into a header row and a content row,
 * holding navigation, filter pickers, a hidden serial-number grid, action buttons and a loading
 * overlay. Controls the page needs later are kept in fields, and their events are wired here.
 * Every style or template comes through one lookup that tries page resources first.
 */
using FendaFen.Portable.Idiomas;
using System.Collections.Generic;
using System.Reflection;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles_Alta : ContentPage
    {
        private RadButton test_Menu_button;
        private Label lbl_tituloVentana;
        private StackLayout Operario;
        private Label NombreOperario;
        private RadListPicker comboTipoConsumibles;
        private RadListPicker comboConsumibles;
        private RadListPicker comboAlmacenes;
        private RadNumericInput Cantidad;
        private Label Label_Data_Almacen;
        private RadDataGrid gridNseries;
        private RadButton Btn_Aceptar;
        private RadButton Btn_Cancelar;
        private RadButton Btn_Autocompletar;
        /// <summary>
        /// The overlay is added to the main grid last and spans both rows, so it draws over
        /// everything and the page opens behind a running spinner.
        /// </summary>
        private StackLayout PopUpCargaStack;
        private ActivityIndicator PopUpCarga;

        private void InitializeComponent()
        {
            Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(AltasBajasConsumibles_Alta).GetTypeInfo().Assembly));

            var gridPrincipal = new Grid { RowSpacing = 0 };
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });

            // Barra de navegación
            var barraNavegacion = new Grid { RowSpacing = 0, StyleClass = new List<string> { "navbar" } };
            var cabecera = new Grid();
            Grid.SetColumn(cabecera, 0);
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            test_Menu_button = new RadButton
            {
                FontFamily = BuscarRecurso<string>("IconsFont"),
                Text = "\uE820",
                IsVisible = true,
                Style = BuscarRecurso<Style>("boton-atras_key"),
                WidthRequest = 40,
                Rotation = 180,
                FontSize = 20
            };
            test_Menu_button.Clicked += Back;
            cabecera.Children.Add(test_Menu_button);

            var logo = new Image
            {
                StyleClass = new List<string> { "logo" },
                Source = ImageSource.FromFile("logo.png"),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(logo, 1);
            cabecera.Children.Add(logo);

            lbl_tituloVentana = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Style = BuscarRecurso<Style>("titulo_key"),
                Text = LangFile.Alta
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
            var iconoOperario = new Label
            {
                FontFamily = "FontIcono",
                Style = BuscarRecurso<Style>("titulo_key"),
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
                Style = BuscarRecurso<Style>("titulo_key"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(NombreOperario);
            cabecera.Children.Add(Operario);

            barraNavegacion.Children.Add(cabecera);
            gridPrincipal.Children.Add(barraNavegacion);

            // Contenido
            var contenido = new Grid();
            Grid.SetRow(contenido, 1);
            contenido.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            contenido.RowDefinitions.Add(new RowDefinition { Height = new GridLength(82, GridUnitType.Star) });
            contenido.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });

            var filtros = new Grid();
            Grid.SetRow(filtros, 0);
            for (int columna = 0; columna < 5; columna++)
            {
                filtros.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            }

            comboTipoConsumibles = new RadListPicker();
            ConfigurarCombo(comboTipoConsumibles, LangFile.Tipo, 0);
            comboTipoConsumibles.SelectionChanged += handle_cambio_tipo;
            filtros.Children.Add(comboTipoConsumibles);

            comboConsumibles = new RadListPicker();
            ConfigurarCombo(comboConsumibles, LangFile.Consumible, 1);
            comboConsumibles.SelectionChanged += handle_cambio_consumible;
            comboConsumibles.IsEnabled = false;
            filtros.Children.Add(comboConsumibles);

            comboAlmacenes = new RadListPicker();
            ConfigurarCombo(comboAlmacenes, LangFile.Almacen, 2);
            comboAlmacenes.SelectionChanged += handle_cambio_almacen;
            filtros.Children.Add(comboAlmacenes);

            Cantidad = new RadNumericInput
            {
                IsVisible = false,
                Minimum = 1,
                ControlTemplate = BuscarRecurso<ControlTemplate>("OriginalRadNumericInputControlTemplate")
            };
            Grid.SetColumn(Cantidad, 3);
            Cantidad.ValueChanged += handle_Cantidad_Changed;
            filtros.Children.Add(Cantidad);

            Label_Data_Almacen = new Label
            {
                IsVisible = false,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = BuscarRecurso<Style>("titulo_key")
            };
            Grid.SetColumn(Label_Data_Almacen, 4);
            filtros.Children.Add(Label_Data_Almacen);

            contenido.Children.Add(filtros);

            // Grid de números de serie
            gridNseries = new RadDataGrid
            {
                IsVisible = false,
                AutoGenerateColumns = false,
                UserEditMode = DataGridUserEditMode.None,
                RowBackgroundStyle = BuscarRecurso<DataGridBorderStyle>("Linea-datagrid"),
                AlternateRowBackgroundStyle = BuscarRecurso<DataGridBorderStyle>("LineaAlt-datagrid"),
                UserFilterMode = DataGridUserFilterMode.Disabled
            };
            Grid.SetRow(gridNseries, 1);

            var columnaOrden = new DataGridTextColumn
            {
                PropertyName = "orden",
                HeaderText = "",
                HeaderStyle = BuscarRecurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                CellContentStyle = BuscarRecurso<DataGridStyle>("Contenido-datagrid"),
                SizeMode = DataGridColumnSizeMode.Fixed,
                Width = 30
            };
            gridNseries.Columns.Add(columnaOrden);

            var columnaNserie = new DataGridTextColumn
            {
                PropertyName = "nSerie",
                HeaderText = LangFile.Nserie,
                HeaderStyle = BuscarRecurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                CellContentStyle = BuscarRecurso<DataGridStyle>("Contenido-datagrid"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            columnaNserie.CellContentTemplate = CrearPlantillaNserie();
            gridNseries.Columns.Add(columnaNserie);

            contenido.Children.Add(gridNseries);

            // Botones
            var botones = new Grid { HorizontalOptions = LayoutOptions.Center };
            Grid.SetRow(botones, 2);
            botones.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

            Btn_Aceptar = new RadButton
            {
                Margin = new Thickness(5),
                Text = LangFile.Aceptar,
                BackgroundColor = Color.FromRgb(0x36, 0xA8, 0x84)
            };
            Grid.SetRow(Btn_Aceptar, 0);
            Grid.SetColumn(Btn_Aceptar, 1);
            Btn_Aceptar.Clicked += Btn_Aceptar_Clicked;
            botones.Children.Add(Btn_Aceptar);

            Btn_Cancelar = new RadButton
            {
                Margin = new Thickness(5),
                Text = LangFile.Cancelar,
                BackgroundColor = Color.FromRgb(0xF1, 0x6A, 0x72)
            };
            Grid.SetRow(Btn_Cancelar, 0);
            Grid.SetColumn(Btn_Cancelar, 2);
            Btn_Cancelar.Clicked += Btn_Cancelar_Clicked;
            botones.Children.Add(Btn_Cancelar);

            Btn_Autocompletar = new RadButton
            {
                Margin = new Thickness(5),
                Text = LangFile.Autocompletar,
                BackgroundColor = Color.FromRgb(0x00, 0xC0, 0xD5),
                IsVisible = false
            };
            Grid.SetRow(Btn_Autocompletar, 0);
            Grid.SetColumn(Btn_Autocompletar, 3);
            Btn_Autocompletar.Clicked += Btn_autocompletar_Clicked;
            botones.Children.Add(Btn_Autocompletar);

            contenido.Children.Add(botones);
            gridPrincipal.Children.Add(contenido);

            // Capa de carga
            PopUpCargaStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0x1B, 0x25, 0x31, 0x95)
            };
            Grid.SetRow(PopUpCargaStack, 0);
            Grid.SetColumn(PopUpCargaStack, 0);
            Grid.SetRowSpan(PopUpCargaStack, 2);
            PopUpCarga = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromRgb(0x36, 0xA8, 0x84),
                Scale = 1
            };
            PopUpCargaStack.Children.Add(PopUpCarga);
            gridPrincipal.Children.Add(PopUpCargaStack);

            Content = gridPrincipal;
        }

        /// <summary>
        /// Gives each picker the same look; the title serves as both the placeholder and the popup
        /// header, and items are shown by their nombre property.
        /// </summary>
        private void ConfigurarCombo(RadListPicker combo, string titulo, int columna)
        {
            combo.SetValue(RadPickerBase.PlaceholderProperty, titulo);
            Grid.SetColumn(combo, columna);
            combo.StyleClass = new List<string> { "combo" };
            combo.ItemStyle = BuscarRecurso<Style>("Elementolist");
            combo.SetValue(RadListPicker.DisplayMemberPathProperty, "nombre");
            combo.SelectionHighlightStyle = BuscarRecurso<Style>("Elementolistdestacado");
            combo.DisplayLabelStyle = BuscarRecurso<Style>("Elementolistlabel");
            combo.PlaceholderLabelStyle = BuscarRecurso<Style>("Elementolistlabel");
            combo.SelectedItemStyle = BuscarRecurso<Style>("Elementolistseleccionado");
            combo.SetValue(PickerContentView.BorderColorProperty, Color.White);
            combo.SetValue(PickerContentView.BorderThicknessProperty, new Thickness(2));
            combo.SetValue(PickerContentView.CornerRadiusProperty, new Thickness(5));
            combo.SetValue(PickerContentView.BackgroundColorProperty, Color.FromRgb(0x33, 0x33, 0x33));

            var ajustesPopup = new PickerPopupSelectorSettings
            {
                PopupViewStyle = BuscarRecurso<Style>("combo-cont_key"),
                HeaderStyle = BuscarRecurso<Style>("combo-header_key"),
                HeaderLabelStyle = BuscarRecurso<Style>("combo-titulo_key"),
                AcceptButtonStyle = BuscarRecurso<Style>("combo-aceptar_key"),
                CancelButtonStyle = BuscarRecurso<Style>("combo-cancelar_key"),
                HeaderLabelText = titulo
            };
            combo.SetValue(RadPickerBase.SelectorSettingsProperty, ajustesPopup);
        }

        /// <summary>
        /// Page resources win over application resources with the same key; a key found in neither,
        /// or a value of another type, makes the lookup or the cast throw.
        /// </summary>
        private T BuscarRecurso<T>(string clave)
        {
            if (Resources.TryGetValue(clave, out object valor))
            {
                return (T)valor;
            }
            return (T)Application.Current.Resources[clave];
        }
    }
}
