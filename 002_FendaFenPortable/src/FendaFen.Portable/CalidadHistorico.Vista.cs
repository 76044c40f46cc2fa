/*
 * Builds the quality-history page in code: a header, a filter row, a single-selection data grid
 * bound to ListaHistoricoPadre, action buttons, and a modal loading popup that is open while
 * IsBusy is true.
 */
using System.Collections.Generic;
using System.Reflection;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.StyleSheets;

namespace FendaFen.Portable
{
    public partial class CalidadHistorico : ContentPage
    {
        private static Style Estilo(string clave)
        {
            return (Style)Application.Current.Resources[clave];
        }

        /// <summary>
        /// The cast throws if the value stored under the key is of another type.
        /// </summary>
        private static T Recurso<T>(string clave)
        {
            return (T)Application.Current.Resources[clave];
        }

        /// <summary>
        /// The page height is split 10:10:70:10 across the header, filters, table and buttons; the
        /// loading popup's host stack also sits in row 0.
        /// </summary>
        private void InitializeComponent()
        {
            // Barra de título
            var cabeceraTitulo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10
            };
            cabeceraTitulo.Children.Add(new Label
            {
                Text = LangFile.HistoricoCalidad,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Style = Estilo("titulo_key"),
                TextColor = Color.White
            });
            NavigationPage.SetTitleView(this, cabeceraTitulo);

            Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(CalidadHistorico).GetTypeInfo().Assembly));

            var gridPrincipal = new Grid();
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Star) });
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });

            // Cabecera
            var gridCabecera = new Grid
            {
                RowSpacing = 0,
                StyleClass = new List<string> { "navbar" }
            };
            var tapAtras = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapAtras.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            gridCabecera.GestureRecognizers.Add(tapAtras);

            var gridNavbar = new Grid();
            Grid.SetColumn(gridNavbar, 0);
            gridNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var lblAtras = new Label
            {
                FontFamily = "FontIcono",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20),
                Style = Estilo("iconos-grid-l"),
                Text = "\uE948",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            gridNavbar.Children.Add(lblAtras);

            var imgLogo = new Image
            {
                Margin = new Thickness(20, 0, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Source = "logo.png",
                StyleClass = new List<string> { "logo" }
            };
            Grid.SetColumn(imgLogo, 1);
            gridNavbar.Children.Add(imgLogo);

            lbl_tituloVentana = new Label
            {
                Style = Estilo("titulo_key"),
                Text = LangFile.HistoricoCalidad,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(lbl_tituloVentana, 2);
            gridNavbar.Children.Add(lbl_tituloVentana);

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
            Operario.Children.Add(new Label
            {
                FontFamily = "FontIcono",
                Style = Estilo("titulo_key"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uE982",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            });
            NombreOperario = new Label
            {
                FontFamily = "FontIcono",
                HorizontalOptions = LayoutOptions.Center,
                Style = Estilo("titulo_key"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Operario.Children.Add(NombreOperario);
            gridNavbar.Children.Add(Operario);

            gridCabecera.Children.Add(gridNavbar);
            gridPrincipal.Children.Add(gridCabecera);

            // Filtros
            var gridFiltros = new Grid
            {
                BackgroundColor = Color.FromRgba(49, 49, 57, 153),
                Margin = new Thickness(0, 5, 0, 5)
            };
            Grid.SetRow(gridFiltros, 1);
            gridFiltros.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            gridFiltros.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) });
            gridFiltros.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            gridFiltros.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

            var txtBuscar = new Entry
            {
                Placeholder = "",
                BackgroundColor = Color.FromRgba(255, 255, 255, 80),
                TextColor = Color.White,
                PlaceholderColor = Color.White,
                FontSize = 20
            };
            txtBuscar.SetBinding(Entry.TextProperty, "PalabraBuscar", BindingMode.TwoWay);
            Grid.SetColumn(txtBuscar, 0);
            gridFiltros.Children.Add(txtBuscar);

            var gridIncorrectas = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetColumn(gridIncorrectas, 1);
            var lblIncorrectas = new Label
            {
                Style = Estilo("label-toggle_key"),
                Text = LangFile.incorrectas,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(lblIncorrectas, 0);
            gridIncorrectas.Children.Add(lblIncorrectas);
            var swIncorrectas = new Switch
            {
                Style = Estilo("switch_key"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            swIncorrectas.SetBinding(Switch.IsToggledProperty, "IncorrectasToggle", BindingMode.TwoWay);
            Grid.SetColumn(swIncorrectas, 1);
            gridIncorrectas.Children.Add(swIncorrectas);
            gridFiltros.Children.Add(gridIncorrectas);

            var btnLimpiarFiltro = new RadButton
            {
                Margin = new Thickness(5),
                Text = LangFile.LimpiarFiltro,
                BackgroundColor = Color.FromRgb(0, 192, 213)
            };
            Grid.SetColumn(btnLimpiarFiltro, 2);
            btnLimpiarFiltro.SetBinding(Button.CommandProperty, "CLimpiarFiltro");
            gridFiltros.Children.Add(btnLimpiarFiltro);

            var btnFiltrar = new RadButton
            {
                Margin = new Thickness(5),
                Text = LangFile.Filtrar,
                BackgroundColor = Color.FromRgb(54, 168, 132)
            };
            Grid.SetColumn(btnFiltrar, 3);
            btnFiltrar.SetBinding(Button.CommandProperty, "CFiltrar");
            gridFiltros.Children.Add(btnFiltrar);

            gridPrincipal.Children.Add(gridFiltros);

            // Tabla del histórico
            gridPadre = new RadDataGrid
            {
                IsVisible = true,
                AutoGenerateColumns = false,
                UserEditMode = DataGridUserEditMode.None,
                RowBackgroundStyle = Recurso<DataGridBorderStyle>("Linea-datagrid"),
                AlternateRowBackgroundStyle = Recurso<DataGridBorderStyle>("LineaAlt-datagrid"),
                UserFilterMode = DataGridUserFilterMode.Disabled,
                SelectionUnit = DataGridSelectionUnit.Row,
                SelectionMode = DataGridSelectionMode.Single
            };
            Grid.SetRow(gridPadre, 2);
            gridPadre.SetBinding(RadDataGrid.ItemsSourceProperty, "ListaHistoricoPadre");
            gridPadre.SelectionChanged += OnClickSeleccionarRow;

            var columnaSinCabecera = new DataGridTemplateColumn
            {
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro")
            };
            var plantillaSinCabecera = new DataTemplate();
            ((IDataTemplate)plantillaSinCabecera).LoadTemplate = templateSeleccionados.CreateContent;
            columnaSinCabecera.CellContentTemplate = plantillaSinCabecera;
            gridPadre.Columns.Add(columnaSinCabecera);

            var columnaOf = new DataGridTemplateColumn
            {
                HeaderText = LangFile.OF,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            var plantillaOf = new DataTemplate();
            ((IDataTemplate)plantillaOf).LoadTemplate = templateDosLabel.CreateContent;
            columnaOf.CellContentTemplate = plantillaOf;
            gridPadre.Columns.Add(columnaOf);

            var columnaPieza = new DataGridTemplateColumn
            {
                HeaderText = LangFile.Pieza,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            var plantillaPieza = new DataTemplate();
            ((IDataTemplate)plantillaPieza).LoadTemplate = templateDosLabel2.CreateContent;
            columnaPieza.CellContentTemplate = plantillaPieza;
            gridPadre.Columns.Add(columnaPieza);

            var columnaParte = new DataGridTemplateColumn
            {
                HeaderText = LangFile.Parte,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            columnaParte.SetBinding(DataGridColumn.IsVisibleProperty, "MostrarParte");
            var plantillaParte = new DataTemplate();
            ((IDataTemplate)plantillaParte).LoadTemplate = CrearPlantillaParte().CreateContent;
            columnaParte.CellContentTemplate = plantillaParte;
            gridPadre.Columns.Add(columnaParte);

            var columnaOperacion = new DataGridTemplateColumn
            {
                HeaderText = LangFile.Operacion,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            var plantillaOperacion = new DataTemplate();
            ((IDataTemplate)plantillaOperacion).LoadTemplate = CrearPlantillaOperacion().CreateContent;
            columnaOperacion.CellContentTemplate = plantillaOperacion;
            gridPadre.Columns.Add(columnaOperacion);

            var columnaLote = new DataGridTemplateColumn
            {
                HeaderText = LangFile.Lote,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            columnaLote.SetBinding(DataGridColumn.IsVisibleProperty, "MostrarLote");
            var plantillaLote = new DataTemplate();
            ((IDataTemplate)plantillaLote).LoadTemplate = LoadDataTemplate;
            columnaLote.CellContentTemplate = plantillaLote;
            gridPadre.Columns.Add(columnaLote);

            var columnaColada = new DataGridTemplateColumn
            {
                HeaderText = LangFile.Colada,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            columnaColada.SetBinding(DataGridColumn.IsVisibleProperty, "MostrarColada");
            var plantillaColada = new DataTemplate();
            ((IDataTemplate)plantillaColada).LoadTemplate = LoadColadaDataTemplate;
            columnaColada.CellContentTemplate = plantillaColada;
            gridPadre.Columns.Add(columnaColada);

            var columnaNserie = new DataGridTemplateColumn
            {
                HeaderText = LangFile.Nserie,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            columnaNserie.SetBinding(DataGridColumn.IsVisibleProperty, "MostrarNSerie");
            var plantillaNserie = new DataTemplate();
            ((IDataTemplate)plantillaNserie).LoadTemplate = SerieTemplate.CreateContent;
            columnaNserie.CellContentTemplate = plantillaNserie;
            gridPadre.Columns.Add(columnaNserie);

            var columnaCorrectos = new DataGridTemplateColumn
            {
                HeaderText = LangFile.Correctos,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            var plantillaCorrectos = new DataTemplate();
            ((IDataTemplate)plantillaCorrectos).LoadTemplate = CorrectasTemplate.CreateContent;
            columnaCorrectos.CellContentTemplate = plantillaCorrectos;
            gridPadre.Columns.Add(columnaCorrectos);

            var columnaOperario = new DataGridTemplateColumn
            {
                HeaderText = LangFile.Operario,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            var plantillaOperario = new DataTemplate();
            ((IDataTemplate)plantillaOperario).LoadTemplate = new OperarioTemplate { parentValues = new object[] { plantillaOperario, columnaOperario, gridPadre, gridPrincipal, this }, root = this }.LoadDataTemplate;
            columnaOperario.CellContentTemplate = plantillaOperario;
            gridPadre.Columns.Add(columnaOperario);

            var columnaFechaFin = new DataGridTemplateColumn
            {
                HeaderText = LangFile.FechaFin,
                HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Stretch
            };
            var plantillaFechaFin = new DataTemplate();
            ((IDataTemplate)plantillaFechaFin).LoadTemplate = new FechaFinTemplate { parentValues = new object[] { plantillaFechaFin, columnaFechaFin, gridPadre, gridPrincipal, this }, root = this }.LoadDataTemplate;
            columnaFechaFin.CellContentTemplate = plantillaFechaFin;
            gridPadre.Columns.Add(columnaFechaFin);

            gridPrincipal.Children.Add(gridPadre);

            // Botones de acción
            var gridBotones = new Grid { HorizontalOptions = LayoutOptions.Center };
            Grid.SetRow(gridBotones, 3);
            gridBotones.SetBinding(IsVisibleProperty, "HabilitarBotones");
            gridBotones.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

            var btnValidar = new RadButton
            {
                Margin = new Thickness(5),
                IsVisible = true,
                Text = LangFile.Validar,
                BackgroundColor = Color.FromRgb(88, 87, 145)
            };
            Grid.SetRow(btnValidar, 0);
            Grid.SetColumn(btnValidar, 1);
            btnValidar.SetBinding(Button.CommandProperty, "CValidarPadre");
            btnValidar.SetBinding(Button.CommandParameterProperty, ".");
            gridBotones.Children.Add(btnValidar);

            var btnApartar = new RadButton
            {
                Margin = new Thickness(5),
                IsVisible = false,
                Text = LangFile.apartar,
                BackgroundColor = Color.FromRgb(0, 192, 213)
            };
            Grid.SetRow(btnApartar, 0);
            Grid.SetColumn(btnApartar, 2);
            btnApartar.SetBinding(Button.CommandProperty, "CApartarPadre");
            btnApartar.SetBinding(Button.CommandParameterProperty, ".");
            gridBotones.Children.Add(btnApartar);

            var btnAchatarrar = new RadButton
            {
                Margin = new Thickness(5),
                IsVisible = false,
                Text = LangFile.Achatarrar,
                BackgroundColor = Color.FromRgb(54, 168, 132)
            };
            Grid.SetRow(btnAchatarrar, 0);
            Grid.SetColumn(btnAchatarrar, 3);
            btnAchatarrar.SetBinding(Button.CommandProperty, "CAchatarrarPadre");
            btnAchatarrar.SetBinding(Button.CommandParameterProperty, ".");
            gridBotones.Children.Add(btnAchatarrar);

            gridPrincipal.Children.Add(gridBotones);

            // Popup de carga
            PopUpCargaStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true
            };
            Grid.SetRow(PopUpCargaStack, 0);
            Grid.SetColumn(PopUpCargaStack, 0);

            PopUpCarga = new RadPopup
            {
                IsModal = true,
                OutsideBackgroundColor = Color.FromRgba(27, 37, 49, 149),
                VerticalOffset = 0,
                Placement = PlacementMode.Center
            };
            PopUpCarga.SetBinding(PopupBase.IsOpenProperty, "IsBusy");

            var bordePopup = new RadBorder
            {
                CornerRadius = new Thickness(8),
                StyleClass = new List<string> { "popup" },
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            var gridPopup = new Grid { Padding = new Thickness(0) };
            gridPopup.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridPopup.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var gridCarga = new Grid
            {
                StyleClass = new List<string> { "bloque" },
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            gridCarga.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            gridCarga.Children.Add(new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.FromRgb(54, 168, 132),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            gridPopup.Children.Add(gridCarga);
            bordePopup.Content = gridPopup;

            var capaPopup = new AbsoluteLayout();
            capaPopup.Children.Add(bordePopup);
            PopUpCarga.Content = capaPopup;

            PopUpCargaStack.SetValue(RadPopup.PopupProperty, PopUpCarga);
            gridPrincipal.Children.Add(PopUpCargaStack);

            Content = gridPrincipal;
        }
    }
}
