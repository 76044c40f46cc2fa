/*
 * Builds the card view used to show one installation. It is a Frame around a three-row, two-column
 * Grid, and several alternative layouts are stacked in the same cells: a bar chart, a line chart
 * with a second series, a donut chart, a thermometer, a position bar and an icon with a value. All
 * of them bind to the same item. CrearDisparadorVisibilidad attaches a DataTrigger keyed on the
 * bound "tipoGrafico" that shows the matching layout, and ObtenerConvertidorGridLength turns bound
 * sizes into the GridLength values that draw the thermometer, marker and bar levels.
 */
using FendaFen.Portable.Idiomas;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Telerik.XamarinForms.Chart;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Instalaciones : ContentPage
	{
		/// <summary>
		/// Shared fill and stroke colour for the donut's first slice, icons, thermometer fill,
		/// position bar fill and both line series, so a single change restyles every layout.
		/// </summary>
		private static readonly Color ColorAcento = Color.FromRgb(0, 214, 190);
		/// <summary>
		/// Background of the empty thermometer tube and of the position bar track, drawn behind the
		/// bound fill boxes.
		/// </summary>
		private static readonly Color ColorFondoBarra = Color.FromRgb(37, 39, 50);
		private static readonly Color ColorUnidad = Color.FromRgb(124, 133, 147);

		/// <summary>
		/// Builds a fresh visual tree each time it is called, so each item gets its own controls.
		/// Every layout except the default title starts hidden, and only the trigger whose value
		/// equals the item's "tipoGrafico" makes one visible. For a value with no trigger, only the
		/// title in row 0 shows. Star sizing splits the height 1:2:2; for example, a 250-pixel card
		/// gets rows of 50, 100 and 100.
		/// </summary>
		private View CrearPlantillaInstalacion()
		{
			var marco = new Frame
			{
				Padding = new Thickness(0),
				BackgroundColor = Color.FromRgba(49, 49, 57, 153),
				CornerRadius = 5,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Ties the card's height to the page element named "parentLayout", so cards follow
			// that element's height instead of their content.
			marco.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: this.FindByName<VisualElement>("parentLayout")));

			var rejilla = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				StyleClass = new List<string> { "bloque" }
			};
			// Row 0 holds the title, and rows 1 and 2 hold whichever layout is active. Columns
			// split 1:2, so a 300-pixel card has a 100-pixel left column, which the thermometer
			// uses.
			rejilla.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			rejilla.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			rejilla.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			rejilla.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			rejilla.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			// Título
			var titulo = CrearEtiqueta(30, TextAlignment.Center, TextAlignment.Center);
			// The default title spans both columns and is hidden only for type "6". There the
			// thermometer fills column 0, and tituloTemperatura shows the same name in column 1
			// instead.
			titulo.SetBinding(Label.TextProperty, "nombre");
			// A trigger's setter is undone when its condition stops holding. This label therefore
			// returns to its default visible state for every type other than "6".
			titulo.Triggers.Add(CrearDisparadorVisibilidad(typeof(Label), "6", false));
			Grid.SetRow(titulo, 0);
			Grid.SetColumnSpan(titulo, 2);
			rejilla.Children.Add(titulo);

			var tituloTemperatura = CrearEtiqueta(30, TextAlignment.Center, TextAlignment.Center);
			tituloTemperatura.IsVisible = false;
			tituloTemperatura.SetBinding(Label.TextProperty, "nombre");
			// The inverse of the default title's trigger: it is visible only for type "6", so
			// exactly one of the two titles shows.
			tituloTemperatura.Triggers.Add(CrearDisparadorVisibilidad(typeof(Label), "6", true));
			Grid.SetRow(tituloTemperatura, 0);
			Grid.SetColumn(tituloTemperatura, 1);
			rejilla.Children.Add(tituloTemperatura);

			// Gráfico circular
			var graficoCircular = new RadPieChart
			{
				IsVisible = false,
				Rotation = 130
			};
			// InnerRadiusFactor 0.85 leaves a thin ring, with the value label from row 1 drawn in
			// its centre. The chart's Rotation of 130 turns the whole ring, and with it the
			// starting point of the first slice.
			var serieDonut = new DonutSeries
			{
				AllowSelect = false,
				InnerRadiusFactor = 0.85,
				RadiusFactor = 1,
				ShowLabels = false,
				ValueBinding = new PropertyNameDataPointBinding("Value")
			};
			serieDonut.SetBinding(ChartSeries.ItemsSourceProperty, "dataGrafico");
			graficoCircular.Series.Add(serieDonut);
			// Palette entries are applied to the data points in order: the first point of
			// "dataGrafico" gets the accent colour, the second a dark grey and the third is
			// transparent.
			var paletaCircular = new ChartPalette();
			paletaCircular.Entries.Add(new PaletteEntry { FillColor = ColorAcento });
			paletaCircular.Entries.Add(new PaletteEntry { FillColor = Color.FromRgb(51, 51, 51) });
			paletaCircular.Entries.Add(new PaletteEntry { FillColor = Color.Transparent });
			graficoCircular.Palette = paletaCircular;
			// The donut and the centred value label below both use type "5", so they appear and
			// disappear together.
			graficoCircular.Triggers.Add(CrearDisparadorVisibilidad(typeof(RadPieChart), "5", true));
			Grid.SetRow(graficoCircular, 1);
			Grid.SetRowSpan(graficoCircular, 2);
			Grid.SetColumn(graficoCircular, 0);
			Grid.SetColumnSpan(graficoCircular, 2);
			rejilla.Children.Add(graficoCircular);

			// Occupies the same rows and columns as the donut and is added after it, so the text
			// is drawn on top of the ring.
			var valorCircular = CrearEtiqueta(25, TextAlignment.Center, TextAlignment.Center);
			valorCircular.IsVisible = false;
			valorCircular.SetBinding(Label.TextProperty, "valor");
			valorCircular.Triggers.Add(CrearDisparadorVisibilidad(typeof(Label), "5", true));
			Grid.SetRow(valorCircular, 1);
			Grid.SetRowSpan(valorCircular, 2);
			Grid.SetColumnSpan(valorCircular, 2);
			rejilla.Children.Add(valorCircular);

			// Icono con valor
			var panelIcono = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false,
				Orientation = StackOrientation.Horizontal
			};
			// Type "8" shows a horizontal pair: an end-aligned icon and a start-aligned value,
			// which meet in the middle of the card.
			panelIcono.Triggers.Add(CrearDisparadorVisibilidad(typeof(StackLayout), "8", true));
			var icono = CrearEtiqueta(70, TextAlignment.End, TextAlignment.Center);
			icono.BackgroundColor = Color.Transparent;
			icono.FontFamily = "FontIcono";
			icono.TextColor = ColorAcento;
			// "codigoIcono" is rendered as HTML, so the bound string can carry markup or character
			// entities for the icon font glyph.
			icono.TextType = TextType.Html;
			icono.SetBinding(Label.TextProperty, "codigoIcono");
			panelIcono.Children.Add(icono);
			var valorIcono = CrearEtiqueta(35, TextAlignment.Start, TextAlignment.Center);
			valorIcono.BackgroundColor = Color.Transparent;
			valorIcono.TextColor = Color.White;
			valorIcono.SetBinding(Label.TextProperty, "valor");
			panelIcono.Children.Add(valorIcono);
			Grid.SetRow(panelIcono, 1);
			Grid.SetRowSpan(panelIcono, 2);
			Grid.SetColumnSpan(panelIcono, 2);
			rejilla.Children.Add(panelIcono);

			// Termómetro
			var rejillaTermometro = new Grid
			{
				ColumnSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false
			};
			// The thermometer grid gives two thirds of the column-0 width to the tube and one
			// third to its axis labels.
			rejillaTermometro.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			rejillaTermometro.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// Type "6" shows both this grid and rejillaValorTemperatura. Together with
			// tituloTemperatura, they form the thermometer layout.
			rejillaTermometro.Triggers.Add(CrearDisparadorVisibilidad(typeof(Grid), "6", true));

			var fondoTermometro = new BoxView
			{
				Margin = new Thickness(5),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Color = ColorFondoBarra
			};
			rejillaTermometro.Children.Add(fondoTermometro);

			// Overlays the background tube in the same cell. Its two rows split the height between
			// an empty top and a filled bottom, so the filled box grows upward as
			// "alturaTemperatura" grows relative to "alturaTemperaturaTransparente".
			var nivelTermometro = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Both row heights come from the shared converter. The fill level is set only by the
			// bound values after conversion; no size is fixed here.
			var filaTransparente = new RowDefinition();
			filaTransparente.SetBinding(RowDefinition.HeightProperty, new Binding("alturaTemperaturaTransparente", converter: ObtenerConvertidorGridLength()));
			nivelTermometro.RowDefinitions.Add(filaTransparente);
			var filaTemperatura = new RowDefinition();
			filaTemperatura.SetBinding(RowDefinition.HeightProperty, new Binding("alturaTemperatura", converter: ObtenerConvertidorGridLength()));
			nivelTermometro.RowDefinitions.Add(filaTemperatura);
			var parteVacia = new BoxView
			{
				Margin = new Thickness(10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Color = Color.Transparent
			};
			Grid.SetRow(parteVacia, 0);
			nivelTermometro.Children.Add(parteVacia);
			var parteLlena = new BoxView
			{
				Margin = new Thickness(10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Color = ColorAcento
			};
			Grid.SetRow(parteLlena, 1);
			nivelTermometro.Children.Add(parteLlena);
			Grid.SetColumn(nivelTermometro, 0);
			rejillaTermometro.Children.Add(nivelTermometro);

			// Axis labels run in a single vertical column (Span 1) beside the tube.
			// MeasureFirstItem sizes every row from the first label, so all labels are assumed to
			// share its height.
			var etiquetasEjeTemperatura = new CollectionView
			{
				StyleId = "parentLayoutLabel",
				Margin = new Thickness(0, 10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
				ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
				{
					HorizontalItemSpacing = 5,
					Span = 1
				},
				ItemTemplate = new DataTemplate(CrearPlantillaEjeTemperatura)
			};
			// Each item of "datosEjeTemperatura" is rendered through CrearPlantillaEjeTemperatura.
			etiquetasEjeTemperatura.SetBinding(ItemsView.ItemsSourceProperty, "datosEjeTemperatura");
			Grid.SetRow(etiquetasEjeTemperatura, 0);
			Grid.SetColumn(etiquetasEjeTemperatura, 1);
			rejillaTermometro.Children.Add(etiquetasEjeTemperatura);
			// No row is set, so the grid starts at row 0 and spans all three rows of column 0,
			// title row included.
			Grid.SetRowSpan(rejillaTermometro, 3);
			Grid.SetColumn(rejillaTermometro, 0);
			rejilla.Children.Add(rejillaTermometro);

			// The thermometer icon and the temperature value stack in column 1, below
			// tituloTemperatura.
			var rejillaValorTemperatura = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false
			};
			// Same type "6" condition as the thermometer grid, keeping icon, value and tube in
			// step.
			rejillaValorTemperatura.Triggers.Add(CrearDisparadorVisibilidad(typeof(Grid), "6", true));
			var iconoTemperatura = CrearEtiqueta(40, TextAlignment.Center, TextAlignment.End);
			iconoTemperatura.BackgroundColor = Color.Transparent;
			iconoTemperatura.FontFamily = "FontIcono";
			iconoTemperatura.Text = "\uE952";
			iconoTemperatura.TextColor = ColorAcento;
			Grid.SetRow(iconoTemperatura, 0);
			rejillaValorTemperatura.Children.Add(iconoTemperatura);
			var valorTemperatura = CrearEtiqueta(25, TextAlignment.Center, TextAlignment.Start);
			valorTemperatura.BackgroundColor = Color.Transparent;
			valorTemperatura.TextColor = Color.White;
			valorTemperatura.SetBinding(Label.TextProperty, "valor");
			Grid.SetRow(valorTemperatura, 1);
			rejillaValorTemperatura.Children.Add(valorTemperatura);
			Grid.SetRow(rejillaValorTemperatura, 1);
			Grid.SetRowSpan(rejillaValorTemperatura, 2);
			Grid.SetColumn(rejillaValorTemperatura, 1);
			rejilla.Children.Add(rejillaValorTemperatura);

			// Posición
			var rejillaPosicion = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false
			};
			// Type "7" splits row 1 evenly: icon on the left, and on the right the value with its
			// unit underneath.
			rejillaPosicion.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			rejillaPosicion.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// Type "7" also shows rejillaBarraPosicion in row 2, which holds the marker and the
			// bar.
			rejillaPosicion.Triggers.Add(CrearDisparadorVisibilidad(typeof(Grid), "7", true));
			var iconoPosicion = CrearEtiqueta(25, TextAlignment.End, TextAlignment.Center);
			iconoPosicion.FontFamily = "FontIcono";
			iconoPosicion.Text = "\uE98A";
			iconoPosicion.TextColor = ColorAcento;
			Grid.SetColumn(iconoPosicion, 0);
			rejillaPosicion.Children.Add(iconoPosicion);
			var panelValorPosicion = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical
			};
			var valorPosicion = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.End
			};
			valorPosicion.SetBinding(Label.TextProperty, "valor");
			panelValorPosicion.Children.Add(valorPosicion);
			var unidadPosicion = CrearEtiqueta(10, TextAlignment.Center, TextAlignment.Start);
			unidadPosicion.TextColor = ColorUnidad;
			unidadPosicion.SetBinding(Label.TextProperty, "unidad");
			panelValorPosicion.Children.Add(unidadPosicion);
			Grid.SetColumn(panelValorPosicion, 1);
			rejillaPosicion.Children.Add(panelValorPosicion);
			Grid.SetRow(rejillaPosicion, 1);
			Grid.SetColumn(rejillaPosicion, 0);
			Grid.SetColumnSpan(rejillaPosicion, 2);
			rejilla.Children.Add(rejillaPosicion);

			var rejillaBarraPosicion = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false,
				RowSpacing = 0
			};
			// Fixed heights: a 20-pixel strip for the arrow marker and 50 pixels for the bar and
			// its labels, regardless of the card's size.
			rejillaBarraPosicion.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			rejillaBarraPosicion.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			rejillaBarraPosicion.Triggers.Add(CrearDisparadorVisibilidad(typeof(Grid), "7", true));

			var rejillaMarcador = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			var marcador = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The marker reuses the thermometer's two bound values as column widths. The
			// right-aligned arrow in the first column therefore sits where "alturaTemperatura"
			// ends along the bar, as the thermometer fill does vertically.
			var columnaMarcador = new ColumnDefinition();
			columnaMarcador.SetBinding(ColumnDefinition.WidthProperty, new Binding("alturaTemperatura", converter: ObtenerConvertidorGridLength()));
			marcador.ColumnDefinitions.Add(columnaMarcador);
			var columnaRestoMarcador = new ColumnDefinition();
			columnaRestoMarcador.SetBinding(ColumnDefinition.WidthProperty, new Binding("alturaTemperaturaTransparente", converter: ObtenerConvertidorGridLength()));
			marcador.ColumnDefinitions.Add(columnaRestoMarcador);
			// End alignment puts the arrow against the boundary between the two columns, which is
			// where the marker points.
			var flechaMarcador = new Label
			{
				BackgroundColor = Color.Transparent,
				FontFamily = "FontIcono",
				FontSize = 15,
				HorizontalTextAlignment = TextAlignment.End,
				Text = "\uE921",
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.End
			};
			Grid.SetColumn(flechaMarcador, 0);
			marcador.Children.Add(flechaMarcador);
			var espacioMarcador = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn(espacioMarcador, 1);
			marcador.Children.Add(espacioMarcador);
			Grid.SetRow(marcador, 0);
			rejillaMarcador.Children.Add(marcador);
			Grid.SetRow(rejillaMarcador, 0);
			rejillaBarraPosicion.Children.Add(rejillaMarcador);

			var rejillaBarra = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The bar takes two thirds of the 50-pixel row and the axis labels take the remaining
			// third.
			rejillaBarra.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			rejillaBarra.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			var fondoBarra = new BoxView
			{
				Margin = new Thickness(5),
				HeightRequest = 15,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Color = ColorFondoBarra
			};
			Grid.SetRow(fondoBarra, 0);
			rejillaBarra.Children.Add(fondoBarra);
			var nivelBarra = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The filled part's width comes from "maximo" and the transparent remainder from
			// "margenDerechoPosicion", both converted to GridLength. Their ratio sets how far the
			// accent fill extends across the track.
			var columnaMaximo = new ColumnDefinition();
			columnaMaximo.SetBinding(ColumnDefinition.WidthProperty, new Binding("maximo", converter: ObtenerConvertidorGridLength()));
			nivelBarra.ColumnDefinitions.Add(columnaMaximo);
			var columnaMargenDerecho = new ColumnDefinition();
			columnaMargenDerecho.SetBinding(ColumnDefinition.WidthProperty, new Binding("margenDerechoPosicion", converter: ObtenerConvertidorGridLength()));
			nivelBarra.ColumnDefinitions.Add(columnaMargenDerecho);
			var parteLlenaBarra = new BoxView
			{
				Margin = new Thickness(10),
				HeightRequest = 13,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Color = ColorAcento
			};
			Grid.SetColumn(parteLlenaBarra, 0);
			nivelBarra.Children.Add(parteLlenaBarra);
			var parteVaciaBarra = new BoxView
			{
				Margin = new Thickness(10),
				HeightRequest = 13,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Color = Color.Transparent
			};
			Grid.SetColumn(parteVaciaBarra, 1);
			nivelBarra.Children.Add(parteVaciaBarra);
			Grid.SetRow(nivelBarra, 0);
			rejillaBarra.Children.Add(nivelBarra);

			// The vertical layout's Span is bound to "cantidadLabelEje", so that many labels share
			// one row. This lays the axis labels out horizontally under the bar; for example, with
			// a span of 5, five labels share the width.
			var disposicionEjePosicion = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
			{
				HorizontalItemSpacing = 5
			};
			disposicionEjePosicion.SetBinding(GridItemsLayout.SpanProperty, "cantidadLabelEje");
			var etiquetasEjePosicion = new CollectionView
			{
				Margin = new Thickness(10, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
				ItemsLayout = disposicionEjePosicion,
				ItemTemplate = new DataTemplate(CrearPlantillaEjePosicion)
			};
			// The position axis takes its labels from the same "datosEjeTemperatura" list as the
			// thermometer, rendered with CrearPlantillaEjePosicion.
			etiquetasEjePosicion.SetBinding(ItemsView.ItemsSourceProperty, "datosEjeTemperatura");
			Grid.SetRow(etiquetasEjePosicion, 1);
			rejillaBarra.Children.Add(etiquetasEjePosicion);
			Grid.SetRow(rejillaBarra, 1);
			rejillaBarraPosicion.Children.Add(rejillaBarra);
			Grid.SetRow(rejillaBarraPosicion, 2);
			Grid.SetColumn(rejillaBarraPosicion, 0);
			Grid.SetColumnSpan(rejillaBarraPosicion, 2);
			rejilla.Children.Add(rejillaBarraPosicion);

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
			// Category and value come from the "Category" and "Value" properties of each item in
			// "dataGrafico". The palette gives every bar the accent colour.
			var serieBarras = new BarSeries
			{
				CategoryBinding = new PropertyNameDataPointBinding("Category"),
				ValueBinding = new PropertyNameDataPointBinding("Value")
			};
			serieBarras.SetBinding(ChartSeries.ItemsSourceProperty, "dataGrafico");
			graficoBarras.Series.Add(serieBarras);
			var paletaBarras = new ChartPalette();
			paletaBarras.Entries.Add(new PaletteEntry { FillColor = ColorAcento });
			graficoBarras.Palette = paletaBarras;
			// The bar chart is used for type "1", and the line chart below for type "4".
			graficoBarras.Triggers.Add(CrearDisparadorVisibilidad(typeof(RadCartesianChart), "1", true));
			Grid.SetRow(graficoBarras, 1);
			Grid.SetRowSpan(graficoBarras, 2);
			Grid.SetColumn(graficoBarras, 0);
			Grid.SetColumnSpan(graficoBarras, 2);
			rejilla.Children.Add(graficoBarras);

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
			// Both series read "Category" and "Value" and draw with the same stroke colour; only
			// their sources differ.
			var serieLinea = new LineSeries
			{
				CategoryBinding = new PropertyNameDataPointBinding("Category"),
				Stroke = ColorAcento,
				ValueBinding = new PropertyNameDataPointBinding("Value")
			};
			serieLinea.SetBinding(ChartSeries.ItemsSourceProperty, "dataGrafico");
			graficoLineas.Series.Add(serieLinea);
			var serieMedia = new LineSeries
			{
				CategoryBinding = new PropertyNameDataPointBinding("Category"),
				Stroke = ColorAcento,
				ValueBinding = new PropertyNameDataPointBinding("Value")
			};
			// The second line plots "dataGraficoMedia" over the main series; in the line chart,
			// its categories must match those of "dataGrafico" to line up on the shared
			// categorical axis.
			serieMedia.SetBinding(ChartSeries.ItemsSourceProperty, "dataGraficoMedia");
			graficoLineas.Series.Add(serieMedia);
			graficoLineas.Triggers.Add(CrearDisparadorVisibilidad(typeof(RadCartesianChart), "4", true));
			Grid.SetRow(graficoLineas, 1);
			Grid.SetRowSpan(graficoLineas, 2);
			Grid.SetColumn(graficoLineas, 0);
			Grid.SetColumnSpan(graficoLineas, 2);
			rejilla.Children.Add(graficoLineas);

			// Every layout has been added to the single grid, so the frame needs only this one
			// child; the triggers decide at run time which children are shown.
			marco.Content = rejilla;
			return marco;
		}

		/// <summary>
		/// Fill-and-expand label used for most texts, so that the text alignments, not the label's
		/// size, position the text inside its cell.
		/// </summary>
		private static Label CrearEtiqueta(double tamanoFuente, TextAlignment alineacionHorizontal, TextAlignment alineacionVertical)
		{
			return new Label
			{
				FontSize = tamanoFuente,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = alineacionHorizontal,
				VerticalTextAlignment = alineacionVertical
			};
		}

		/// <summary>
		/// Returns a trigger for elements of tipoDestino that sets IsVisible to visible while the
		/// item's "tipoGrafico" matches tipoGrafico. The target type must match the element the
		/// trigger is added to, which is why each call passes the element's own type.
		/// </summary>
		private static DataTrigger CrearDisparadorVisibilidad(Type tipoDestino, string tipoGrafico, bool visible)
		{
			var disparador = new DataTrigger(tipoDestino)
			{
				Binding = new Binding("tipoGrafico"),
				Value = tipoGrafico
			};
			// Only IsVisible is changed; when the condition no longer holds, the element returns
			// to the value it was created with.
			disparador.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = visible });
			return disparador;
		}

		/// <summary>
		/// Looks up the "convertirAGridLength" converter in the page's resources first, then in the
		/// application's resources.
		/// </summary>
		private IValueConverter ObtenerConvertidorGridLength()
		{
			// TryGetValue avoids an exception when the page does not define the key, letting the
			// lookup fall through.
			if (Resources != null && Resources.TryGetValue("convertirAGridLength", out object convertidor))
			{
				return (IValueConverter)convertidor;
			}
			// The application dictionary's indexer throws if the key is missing there too, and the
			// cast throws if the resource is not an IValueConverter, so the key must exist in one
			// of the two dictionaries.
			return (IValueConverter)Application.Current.Resources["convertirAGridLength"];
		}
	}
}
