/*
 * Builds the view for one module entry of the InstalacionesSinProceso page: a rounded Frame
 * holding a three-row by two-column grid. Every way of showing a module is created on each call
 * and then shown or hidden by DataTriggers on the item's tipoGrafico value: a title, a donut
 * chart, an icon with a value, a vertical thermometer, a horizontal bar, a bar chart and a line
 * chart. All child views take their data through bindings to properties of the item, such as
 * nombre, valor, dataGrafico and the alturaTemperatura pair. Static resources and named elements
 * are found by walking parentValues, the ancestor list this template receives, nearest first. The
 * two nested axis-label templates get that list with the new views placed in front. parentValues
 * must be set before LoadDataTemplate runs, and the convertirAGridLength resource and an element
 * named content must be reachable, or loading throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Chart;

namespace FendaFen.Portable
{
    public partial class InstalacionesSinProceso : ContentPage
    {
        private sealed partial class PlantillaModulo
        {
            /// <summary>
            /// Accent color shared by fills, icon glyphs, chart palettes and line strokes; being
            /// static readonly, every built item reuses the same value.
            /// </summary>
            private static readonly Color ColorTurquesa = Color.FromHex("#00D6BE");
            /// <summary>
            /// Color of the empty track drawn behind both the thermometer fill and the horizontal
            /// bar fill.
            /// </summary>
            private static readonly Color ColorFondoBarra = Color.FromHex("#252732");

            /// <summary>
            /// Creates a fresh view tree on every call, so each item gets its own controls. The
            /// returned Frame is the item's root view, and nothing in it holds data directly;
            /// values arrive only once the item is set as BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The Frame gets its own NameScope, so names registered below resolve per item.
                // Nested templates can still reach them because marco is placed in their
                // parentValues.
                var marco = new Frame();
                var ambito = new NameScope();
                NameScope.SetNameScope(marco, ambito);

                // Zero spacing lets the star rows and columns divide the whole frame with no gaps;
                // the style class "bloque" is the hook for stylesheet styling.
                var principal = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    StyleClass = new List<string> { "bloque" }
                };
                // Rows in a 1:2:2 ratio. For example, a frame 250 units high gives rows of 50, 100
                // and 100: row 0 holds the titles, and rows 1 and 2 hold the chosen visual.
                principal.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                // Columns in a 1:2 ratio, so a width of 300 gives 100 and 200. Column 0 hosts the
                // thermometer, and column 1 hosts the side title and the thermometer value.
                principal.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                principal.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                // Título a lo ancho
                var titulo = new Label
                {
                    FontSize = 30,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Spans both columns so the title is centred over the whole card.
                Grid.SetRow(titulo, 0);
                Grid.SetColumnSpan(titulo, 2);
                titulo.SetBinding(Label.TextProperty, new Binding("nombre"));
                // Visible by default; the trigger hides it only while tipoGrafico equals "6", when
                // tituloLateral takes its place beside the thermometer.
                titulo.Triggers.Add(VisibilidadSegunTipo(typeof(Label), "6", false));
                principal.Children.Add(titulo);

                // Título junto al termómetro
                var tituloLateral = new Label
                {
                    FontSize = 30,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Column 1 only, because for "6" column 0 is taken by the thermometer, which spans
                // all rows.
                Grid.SetRow(tituloLateral, 0);
                Grid.SetColumn(tituloLateral, 1);
                tituloLateral.SetBinding(Label.TextProperty, new Binding("nombre"));
                // Mirror of the trigger on titulo: it starts hidden and is shown only for "6".
                // When tipoGrafico changes to another value, the setter is withdrawn and IsVisible
                // falls back to false.
                tituloLateral.Triggers.Add(VisibilidadSegunTipo(typeof(Label), "6", true));
                principal.Children.Add(tituloLateral);

                // Gráfico circular
                var graficoCircular = new RadPieChart
                {
                    IsVisible = false,
                    Rotation = 130
                };
                // Covers rows 1 and 2 across both columns, i.e. everything below the title.
                Grid.SetRow(graficoCircular, 1);
                Grid.SetRowSpan(graficoCircular, 2);
                Grid.SetColumn(graficoCircular, 0);
                Grid.SetColumnSpan(graficoCircular, 2);
                // An InnerRadiusFactor of 0.85 leaves a thin ring instead of a full pie.
                // ValueBinding reads the Value property of each element of dataGrafico.
                var serieDonut = new DonutSeries
                {
                    AllowSelect = false,
                    InnerRadiusFactor = 0.85,
                    RadiusFactor = 1,
                    ShowLabels = false,
                    ValueBinding = new PropertyNameDataPointBinding("Value")
                };
                serieDonut.SetBinding(ChartSeries.ItemsSourceProperty, new Binding("dataGrafico"));
                graficoCircular.Series.Add(serieDonut);
                // Palette entries are applied to data points by position: the first point is drawn
                // in the accent color, the second in the dark shade and the third transparent. A
                // third point therefore leaves a visible gap in the ring.
                var paletaCircular = new ChartPalette();
                paletaCircular.Entries.Add(new PaletteEntry { FillColor = ColorTurquesa });
                paletaCircular.Entries.Add(new PaletteEntry { FillColor = Color.FromHex("#333333") });
                paletaCircular.Entries.Add(new PaletteEntry { FillColor = Color.Transparent });
                graficoCircular.Palette = paletaCircular;
                // Shown only for "5", together with valorCircular.
                graficoCircular.Triggers.Add(VisibilidadSegunTipo(typeof(RadPieChart), "5", true));
                principal.Children.Add(graficoCircular);

                // Valor sobre el gráfico circular
                var valorCircular = new Label
                {
                    FontSize = 25,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Occupies the same cells as the donut; it is added after it, so the value is
                // drawn over the ring's centre.
                Grid.SetRow(valorCircular, 1);
                Grid.SetRowSpan(valorCircular, 2);
                Grid.SetColumnSpan(valorCircular, 2);
                valorCircular.SetBinding(Label.TextProperty, new Binding("valor"));
                valorCircular.Triggers.Add(VisibilidadSegunTipo(typeof(Label), "5", true));
                principal.Children.Add(valorCircular);

                // Icono con valor
                var iconoValor = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Same cells as the donut; it is shown only for "8".
                Grid.SetRow(iconoValor, 1);
                Grid.SetRowSpan(iconoValor, 2);
                Grid.SetColumnSpan(iconoValor, 2);
                iconoValor.Triggers.Add(VisibilidadSegunTipo(typeof(StackLayout), "8", true));
                // Right-aligned in its half, while valorIcono is left-aligned in its half, so the
                // icon and the value meet in the middle of the horizontal stack.
                var icono = new Label
                {
                    BackgroundColor = Color.Transparent,
                    FontFamily = "FontIcono",
                    FontSize = 70,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = ColorTurquesa,
                    TextType = TextType.Html,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // With TextType.Html the bound codigoIcono is parsed as HTML rather than shown as
                // literal text, and it is rendered in the FontIcono font.
                icono.SetBinding(Label.TextProperty, new Binding("codigoIcono"));
                iconoValor.Children.Add(icono);
                var valorIcono = new Label
                {
                    BackgroundColor = Color.Transparent,
                    FontSize = 35,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                valorIcono.SetBinding(Label.TextProperty, new Binding("valor"));
                iconoValor.Children.Add(valorIcono);
                principal.Children.Add(iconoValor);

                // Termómetro
                var termometro = new Grid
                {
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Spans all three rows in column 0. The inner columns are in a 2:1 ratio: the
                // track and fill sit in the left column, and the axis labels sit in the right.
                Grid.SetRowSpan(termometro, 3);
                Grid.SetColumn(termometro, 0);
                termometro.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                termometro.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                termometro.Triggers.Add(VisibilidadSegunTipo(typeof(Grid), "6", true));
                // Having no column set, the track lands in inner column 0. It is added first, so
                // columnaTermometro is drawn over it.
                var fondoTermometro = new BoxView
                {
                    Margin = new Thickness(5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = ColorFondoBarra
                };
                termometro.Children.Add(fondoTermometro);
                // Placed in the same cell as the track, so the two fill rows overlay it.
                var columnaTermometro = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(columnaTermometro, 0);
                // Two rows sized by the converter: the top row follows
                // alturaTemperaturaTransparente and the bottom row follows alturaTemperatura, so
                // the fill grows upward from the bottom. If the converter yields star lengths such
                // as 3* and 7*, the accent part covers seven tenths of the height.
                var filaVacia = new RowDefinition();
                filaVacia.SetBinding(RowDefinition.HeightProperty, new Binding("alturaTemperaturaTransparente", converter: ConvertidorGridLength()));
                columnaTermometro.RowDefinitions.Add(filaVacia);
                var filaLlena = new RowDefinition();
                filaLlena.SetBinding(RowDefinition.HeightProperty, new Binding("alturaTemperatura", converter: ConvertidorGridLength()));
                columnaTermometro.RowDefinitions.Add(filaLlena);
                // The transparent upper part only reserves its row's height; nothing of it is
                // seen.
                var parteVacia = new BoxView
                {
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.Transparent
                };
                Grid.SetRow(parteVacia, 0);
                columnaTermometro.Children.Add(parteVacia);
                // A margin of 10 against the track's 5 keeps the fill narrower than the track, so
                // a band of track stays visible around it.
                var parteLlena = new BoxView
                {
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = ColorTurquesa
                };
                Grid.SetRow(parteLlena, 1);
                columnaTermometro.Children.Add(parteLlena);
                termometro.Children.Add(columnaTermometro);

                // Axis labels for the thermometer. A vertical layout with Span 1 puts one label
                // per row, and MeasureFirstItem gives every row the size measured for the first
                // item.
                var listaEje = new CollectionView
                {
                    Margin = new Thickness(0, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                    {
                        HorizontalItemSpacing = 5,
                        Span = 1
                    }
                };
                ((INameScope)ambito).RegisterName("parentLayoutLabel", listaEje);
                // The list is registered in the frame's NameScope as parentLayoutLabel. StyleId
                // receives the same text only if nothing has set it before.
                if (listaEje.StyleId == null)
                {
                    listaEje.StyleId = "parentLayoutLabel";
                }
                // Right-hand inner column of the thermometer grid; with no row definitions, the
                // grid has one row.
                Grid.SetRow(listaEje, 0);
                Grid.SetColumn(listaEje, 1);
                // The thermometer labels and the bar labels both read datosEjeTemperatura.
                listaEje.SetBinding(ItemsView.ItemsSourceProperty, new Binding("datosEjeTemperatura"));
                var plantillaEje = new DataTemplate();
                var cargadorEje = new PlantillaValorEjeTermometro();
                // The nested loader's ancestor list becomes plantillaEje, listaEje, termometro,
                // principal and marco, followed by this template's own parentValues. Its lookups
                // therefore check the nearest views first; for example, marco's NameScope answers
                // a search for parentLayoutLabel. root is passed along unchanged.
                cargadorEje.parentValues = Anteponer(plantillaEje, listaEje, termometro, principal, marco);
                cargadorEje.root = root;
                ((IDataTemplate)plantillaEje).LoadTemplate = cargadorEje.LoadDataTemplate;
                // The loader is attached to the DataTemplate before the template is given to the
                // list, so every label the list creates is built by cargadorEje.
                listaEje.ItemTemplate = plantillaEje;
                termometro.Children.Add(listaEje);
                principal.Children.Add(termometro);

                // Valor junto al termómetro
                var valorTermometro = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Right column, rows 1 and 2, next to the thermometer, which is also shown only
                // for "6".
                Grid.SetRow(valorTermometro, 1);
                Grid.SetRowSpan(valorTermometro, 2);
                Grid.SetColumn(valorTermometro, 1);
                valorTermometro.Triggers.Add(VisibilidadSegunTipo(typeof(Grid), "6", true));
                // A fixed glyph from FontIcono, bottom-aligned so it sits right above the bound
                // value placed under it.
                var iconoTermometro = new Label
                {
                    BackgroundColor = Color.Transparent,
                    FontFamily = "FontIcono",
                    FontSize = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = "\uE952",
                    TextColor = ColorTurquesa,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.End
                };
                Grid.SetRow(iconoTermometro, 0);
                valorTermometro.Children.Add(iconoTermometro);
                var textoTermometro = new Label
                {
                    BackgroundColor = Color.Transparent,
                    FontSize = 25,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(textoTermometro, 1);
                textoTermometro.SetBinding(Label.TextProperty, new Binding("valor"));
                valorTermometro.Children.Add(textoTermometro);
                principal.Children.Add(valorTermometro);

                // Valor con unidad sobre la barra
                var valorBarra = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Row 1 across both columns, split into two equal halves. The icon is
                // right-aligned in the left half, and the value with its unit is in the right
                // half. It is shown for "7" together with barra.
                Grid.SetRow(valorBarra, 1);
                Grid.SetColumn(valorBarra, 0);
                Grid.SetColumnSpan(valorBarra, 2);
                valorBarra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                valorBarra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                valorBarra.Triggers.Add(VisibilidadSegunTipo(typeof(Grid), "7", true));
                var iconoBarra = new Label
                {
                    FontFamily = "FontIcono",
                    FontSize = 25,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    Text = "\uE98A",
                    TextColor = ColorTurquesa,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(iconoBarra, 0);
                valorBarra.Children.Add(iconoBarra);
                var valorUnidad = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(valorUnidad, 1);
                // The value is bottom-aligned and the unit is top-aligned, so the two lines stay
                // together at the centre of the stack.
                var textoValorBarra = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.End
                };
                textoValorBarra.SetBinding(Label.TextProperty, new Binding("valor"));
                valorUnidad.Children.Add(textoValorBarra);
                // The bound unidad is shown in small grey text under the value.
                var textoUnidad = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex("#7C8593"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Start
                };
                textoUnidad.SetBinding(Label.TextProperty, new Binding("unidad"));
                valorUnidad.Children.Add(textoUnidad);
                valorBarra.Children.Add(valorUnidad);
                principal.Children.Add(valorBarra);

                // Barra horizontal con eje
                var barra = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    RowSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Row 2 across both columns. Its fixed rows of 20 and 50 hold the marker line and
                // then the bar with its labels.
                Grid.SetRow(barra, 2);
                Grid.SetColumn(barra, 0);
                Grid.SetColumnSpan(barra, 2);
                barra.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                barra.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                barra.Triggers.Add(VisibilidadSegunTipo(typeof(Grid), "7", true));

                // Wrapper for the marker grid, placed in the 20-unit top row.
                var filaMarcador = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(filaMarcador, 0);
                var marcador = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(marcador, 0);
                // Uses the same two bindings as the thermometer, but with the filled share first,
                // because the bar grows left to right. The marker icon is right-aligned in the
                // first column, so it sits at the end of the filled width; with 7* and 3*, for
                // example, it stands at seven tenths of the width.
                var columnaLlena = new ColumnDefinition();
                columnaLlena.SetBinding(ColumnDefinition.WidthProperty, new Binding("alturaTemperatura", converter: ConvertidorGridLength()));
                marcador.ColumnDefinitions.Add(columnaLlena);
                var columnaVacia = new ColumnDefinition();
                columnaVacia.SetBinding(ColumnDefinition.WidthProperty, new Binding("alturaTemperaturaTransparente", converter: ConvertidorGridLength()));
                marcador.ColumnDefinitions.Add(columnaVacia);
                var iconoMarcador = new Label
                {
                    BackgroundColor = Color.Transparent,
                    FontFamily = "FontIcono",
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.End,
                    Text = "\uE921",
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(iconoMarcador, 0);
                marcador.Children.Add(iconoMarcador);
                // Empty grid that only occupies the remaining column.
                var restoMarcador = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(restoMarcador, 1);
                marcador.Children.Add(restoMarcador);
                filaMarcador.Children.Add(marcador);
                barra.Children.Add(filaMarcador);

                // Split 2:1: the track and the fill sit in the upper row, and the axis labels sit
                // in the lower row.
                var filaBarra = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(filaBarra, 1);
                filaBarra.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                filaBarra.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                var fondoBarra = new BoxView
                {
                    Margin = new Thickness(5),
                    HeightRequest = 15,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = ColorFondoBarra
                };
                Grid.SetRow(fondoBarra, 0);
                filaBarra.Children.Add(fondoBarra);
                var relleno = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(relleno, 0);
                // The visible fill here is sized by maximo and margenDerechoPosicion, not by the
                // alturaTemperatura pair that positions the marker above it.
                var columnaMaximo = new ColumnDefinition();
                columnaMaximo.SetBinding(ColumnDefinition.WidthProperty, new Binding("maximo", converter: ConvertidorGridLength()));
                relleno.ColumnDefinitions.Add(columnaMaximo);
                var columnaMargen = new ColumnDefinition();
                columnaMargen.SetBinding(ColumnDefinition.WidthProperty, new Binding("margenDerechoPosicion", converter: ConvertidorGridLength()));
                relleno.ColumnDefinitions.Add(columnaMargen);
                // As in the thermometer, a margin of 10 against the track's 5 leaves a border of
                // track around the fill.
                var parteLlenaBarra = new BoxView
                {
                    Margin = new Thickness(10),
                    HeightRequest = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = ColorTurquesa
                };
                Grid.SetColumn(parteLlenaBarra, 0);
                relleno.Children.Add(parteLlenaBarra);
                var parteVaciaBarra = new BoxView
                {
                    Margin = new Thickness(10),
                    HeightRequest = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.Transparent
                };
                Grid.SetColumn(parteVaciaBarra, 1);
                relleno.Children.Add(parteVaciaBarra);
                filaBarra.Children.Add(relleno);

                // Span is bound to cantidadLabelEje, which sets how many labels share a row. For
                // example, with five labels and cantidadLabelEje equal to 5, they form one row of
                // five equal columns; a smaller span wraps the labels onto more rows.
                var distribucionEjeBarra = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    HorizontalItemSpacing = 5
                };
                distribucionEjeBarra.SetBinding(GridItemsLayout.SpanProperty, new Binding("cantidadLabelEje"));
                var listaEjeBarra = new CollectionView
                {
                    Margin = new Thickness(10, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ItemsLayout = distribucionEjeBarra
                };
                Grid.SetRow(listaEjeBarra, 1);
                listaEjeBarra.SetBinding(ItemsView.ItemsSourceProperty, new Binding("datosEjeTemperatura"));
                var plantillaEjeBarra = new DataTemplate();
                var cargadorEjeBarra = new PlantillaValorEjeBarra();
                // The nested ancestor list gets plantillaEjeBarra, listaEjeBarra, filaBarra,
                // barra, principal and marco in front of this template's parentValues, so its
                // lookups find the nearest views first.
                cargadorEjeBarra.parentValues = Anteponer(plantillaEjeBarra, listaEjeBarra, filaBarra, barra, principal, marco);
                cargadorEjeBarra.root = root;
                ((IDataTemplate)plantillaEjeBarra).LoadTemplate = cargadorEjeBarra.LoadDataTemplate;
                listaEjeBarra.ItemTemplate = plantillaEjeBarra;
                filaBarra.Children.Add(listaEjeBarra);
                barra.Children.Add(filaBarra);
                principal.Children.Add(barra);

                // Gráfico de barras
                var graficoBarras = new RadCartesianChart
                {
                    IsVisible = false,
                    HorizontalAxis = new CategoricalAxis
                    {
                        LabelFitMode = AxisLabelFitMode.Rotate
                    },
                    VerticalAxis = new NumericalAxis
                    {
                        LabelFitMode = AxisLabelFitMode.MultiLine,
                        LabelFormatter = new LabelFormatter()
                    }
                };
                Grid.SetRow(graficoBarras, 1);
                Grid.SetRowSpan(graficoBarras, 2);
                Grid.SetColumn(graficoBarras, 0);
                Grid.SetColumnSpan(graficoBarras, 2);
                var serieBarras = new BarSeries
                {
                    CategoryBinding = new PropertyNameDataPointBinding("Category"),
                    ValueBinding = new PropertyNameDataPointBinding("Value")
                };
                serieBarras.SetBinding(ChartSeries.ItemsSourceProperty, new Binding("dataGrafico"));
                graficoBarras.Series.Add(serieBarras);
                var paletaBarras = new ChartPalette();
                paletaBarras.Entries.Add(new PaletteEntry { FillColor = ColorTurquesa });
                graficoBarras.Palette = paletaBarras;
                // Shown only for "1".
                graficoBarras.Triggers.Add(VisibilidadSegunTipo(typeof(RadCartesianChart), "1", true));
                principal.Children.Add(graficoBarras);

                // Gráfico de líneas con media
                var graficoLineas = new RadCartesianChart
                {
                    IsVisible = false,
                    HorizontalAxis = new CategoricalAxis
                    {
                        LabelFitMode = AxisLabelFitMode.Rotate,
                        PlotMode = AxisPlotMode.OnTicks
                    },
                    VerticalAxis = new NumericalAxis
                    {
                        LabelFormatter = new LabelFormatter()
                    }
                };
                Grid.SetRow(graficoLineas, 1);
                Grid.SetRowSpan(graficoLineas, 2);
                Grid.SetColumn(graficoLineas, 0);
                Grid.SetColumnSpan(graficoLineas, 2);
                var serieLinea = new LineSeries
                {
                    CategoryBinding = new PropertyNameDataPointBinding("Category"),
                    Stroke = ColorTurquesa,
                    ValueBinding = new PropertyNameDataPointBinding("Value")
                };
                serieLinea.SetBinding(ChartSeries.ItemsSourceProperty, new Binding("dataGrafico"));
                graficoLineas.Series.Add(serieLinea);
                var serieMedia = new LineSeries
                {
                    CategoryBinding = new PropertyNameDataPointBinding("Category"),
                    Stroke = ColorTurquesa,
                    ValueBinding = new PropertyNameDataPointBinding("Value")
                };
                serieMedia.SetBinding(ChartSeries.ItemsSourceProperty, new Binding("dataGraficoMedia"));
                graficoLineas.Series.Add(serieMedia);
                graficoLineas.Triggers.Add(VisibilidadSegunTipo(typeof(RadCartesianChart), "4", true));
                principal.Children.Add(graficoLineas);

                // Capa que abre el gráfico al tocar
                var capaToque = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRowSpan(capaToque, 3);
                Grid.SetColumnSpan(capaToque, 2);
                var toque = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // The command is read from the BindingContext of the element named content, found
                // through parentValues. marco is not in that list, so the name must come from an
                // outer scope. The lookup runs while the view is built, and throws at that point
                // if no content element is found.
                toque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CommandAbrirGrafico", source: BuscarReferencia("content")));
                // The "." path passes the item itself, the card's BindingContext, as the command
                // parameter.
                toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                capaToque.GestureRecognizers.Add(toque);
                principal.Children.Add(capaToque);

                // Zero padding lets the grid fill the frame. An eight-digit hex value is read with
                // alpha first, which gives a translucent background.
                marco.Padding = new Thickness(0);
                marco.BackgroundColor = Color.FromHex("#99313139");
                marco.CornerRadius = 5f;
                marco.HasShadow = false;
                marco.HorizontalOptions = LayoutOptions.FillAndExpand;
                marco.VerticalOptions = LayoutOptions.FillAndExpand;
                // The grid is attached as the frame's content, and the frame is returned as the
                // item's root view.
                marco.Content = principal;
                return marco;
            }

            /// <summary>
            /// Builds a DataTrigger bound to the item's tipoGrafico. While that value equals the
            /// given string, the trigger sets IsVisible to visible; otherwise the setter is
            /// withdrawn and the element's own IsVisible applies. tipoDestino must match the type
            /// of the element the trigger is added to, which is why each call passes it.
            /// </summary>
            private static DataTrigger VisibilidadSegunTipo(Type tipoDestino, string tipoGrafico, bool visible)
            {
                var disparador = new DataTrigger(tipoDestino)
                {
                    Binding = new Binding("tipoGrafico"),
                    Value = tipoGrafico
                };
                disparador.Setters.Add(new Setter
                {
                    Property = VisualElement.IsVisibleProperty,
                    Value = visible
                });
                return disparador;
            }

            /// <summary>
            /// Returns a new array with the given elements first and parentValues after them. For
            /// example, passing (a, b) with parentValues [p, q] gives [a, b, p, q]. Order matters,
            /// because both lookups stop at the first match.
            /// </summary>
            private object[] Anteponer(params object[] elementos)
            {
                return elementos.Concat(parentValues).ToArray();
            }

            /// <summary>
            /// Repeats the resource search on each call. It throws if the key is missing, and the
            /// cast fails if the resource found is not an IValueConverter.
            /// </summary>
            private IValueConverter ConvertidorGridLength()
            {
                return (IValueConverter)BuscarRecurso("convertirAGridLength");
            }

            /// <summary>
            /// Searches the Resources of each VisualElement ancestor, nearest first, and returns
            /// the first match, so a nearer resource shadows one with the same key further out.
            /// Non-visual entries such as DataTemplate are skipped by OfType.
            /// </summary>
            private object BuscarRecurso(string clave)
            {
                foreach (var padre in parentValues.OfType<VisualElement>())
                {
                    if (padre.Resources != null && padre.Resources.TryGetValue(clave, out var recurso))
                    {
                        return recurso;
                    }
                }
                // Falls back to the application-wide dictionary only after every ancestor has been
                // checked.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(clave, out var recursoGlobal))
                {
                    return recursoGlobal;
                }
                // Reaching this line means no ancestor and no application resource had the key.
                throw new KeyNotFoundException("StaticResource not found for key " + clave);
            }

            /// <summary>
            /// Walks parentValues in order and asks each BindableObject's NameScope for the name,
            /// returning the first hit. Objects with no scope give null and are skipped, and if
            /// nothing matches, KeyNotFoundException is thrown.
            /// </summary>
            private object BuscarReferencia(string nombre)
            {
                foreach (var padre in parentValues.OfType<BindableObject>())
                {
                    var ambito = NameScope.GetNameScope(padre);
                    var encontrado = ambito?.FindByName(nombre);
                    if (encontrado != null)
                    {
                        return encontrado;
                    }
                }
                throw new KeyNotFoundException("Can not find the object referenced by " + nombre);
            }
        }
    }
}
