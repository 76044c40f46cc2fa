/*
 * Builds in code the list-view cell template for one extruder: a title bound to "nombre", two
 * radial gauges side by side, and two text data blocks below them. CrearPlantillaExtrusora returns
 * a DataTemplate whose factory calls CrearBloqueGauge and CrearBloqueDato, and CrearBloqueDato
 * uses CrearEtiquetaAbsoluta to place its labels. Gauge bindings join a prefix with the suffixes
 * "_Max", "_Min", "_Valor", "_Color" and "_Unidad", so the bound item needs properties with those
 * names. Both colors are shared static fields.
 */
using System.Collections.Generic;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataVisualization.Gauges;
using Xamarin.Forms;

namespace FendaFen.Portable {
	public partial class HMIExtrusoras : ContentPage {
		/// <summary>
		/// Gray used for secondary text: gauge titles, gauge units and data-block units.
		/// </summary>
		private static readonly Color ColorTextoSecundario = Color.FromRgb (0x83, 0x83, 0x8B);
		/// <summary>
		/// Fill of the thin background bar drawn behind each gauge's value bar.
		/// </summary>
		private static readonly Color ColorFondoIndicador = Color.FromRgb (0x80, 0x86, 0x95);

		public HMIExtrusoras () {
			InitializeComponent ();
		}

		private static DataTemplate CrearPlantillaExtrusora () {
			// The factory runs for each cell it creates, so each cell gets its own views rather
			// than sharing one tree.
			return new DataTemplate (() => {
				var bloque = new Grid { WidthRequest = 200 };
				bloque.StyleClass = new List<string> { "bloque" };
				// Star heights are relative, so 15 and 85 give the title row 15% of the cell
				// height and the content 85%.
				bloque.RowDefinitions.Add (new RowDefinition { Height = new GridLength (15, GridUnitType.Star) });
				bloque.RowDefinitions.Add (new RowDefinition { Height = new GridLength (85, GridUnitType.Star) });

				var nombre = new Label ();
				nombre.StyleClass = new List<string> { "titulo-poten" };
				nombre.SetBinding (Label.TextProperty, "nombre");
				Grid.SetRow (nombre, 0);
				bloque.Children.Add (nombre);

				var contenido = new Grid { BackgroundColor = Color.Transparent };
				Grid.SetRow (contenido, 1);
				// The gauges take 65% of the content height and the data blocks take 35%.
				contenido.RowDefinitions.Add (new RowDefinition { Height = new GridLength (65, GridUnitType.Star) });
				contenido.RowDefinitions.Add (new RowDefinition { Height = new GridLength (35, GridUnitType.Star) });

				var gauges = new Grid { BackgroundColor = Color.Transparent };
				Grid.SetRow (gauges, 0);
				gauges.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50, GridUnitType.Star) });
				gauges.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50, GridUnitType.Star) });
				// The title is shown as literal text and is separate from the binding prefix; for
				// example, "presion" binds presion_Max, presion_Min, presion_Valor, presion_Color
				// and presion_Unidad.
				gauges.Children.Add (CrearBloqueGauge (0, "presionFiltro", "presion"));
				gauges.Children.Add (CrearBloqueGauge (1, "revolucionesMotor", "revolucionesMotor"));
				contenido.Children.Add (gauges);

				var datos = new Grid ();
				Grid.SetRow (datos, 1);
				datos.StyleClass = new List<string> { "bloque" };
				datos.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50, GridUnitType.Star) });
				datos.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50, GridUnitType.Star) });
				// Only the value is bound here; the two title lines and the unit are fixed
				// strings.
				datos.Children.Add (CrearBloqueDato (0, "Rendimiento/", "Tasa transporte", "rendimientoTasaTransporte_Valor", "kg/h/rpm"));
				datos.Children.Add (CrearBloqueDato (1, "Carga", "motor", "cargaMotor_Valor", "A"));
				contenido.Children.Add (datos);

				bloque.Children.Add (contenido);

				return new ListViewTemplateCell { View = bloque };
			});
		}

		/// <summary>
		/// columna places the block in the parent grid, titulo is literal label text, and prefijo
		/// is the start of every binding path in this block.
		/// </summary>
		private static Grid CrearBloqueGauge (int columna, string titulo, string prefijo) {
			var bloque = new Grid ();
			Grid.SetColumn (bloque, columna);
			bloque.RowDefinitions.Add (new RowDefinition { Height = new GridLength (15, GridUnitType.Star) });
			bloque.RowDefinitions.Add (new RowDefinition { Height = new GridLength (85, GridUnitType.Star) });

			var etiquetaTitulo = new Label { FontSize = 8, Text = titulo, TextColor = ColorTextoSecundario };
			etiquetaTitulo.StyleClass = new List<string> { "titulo-poten" };
			Grid.SetRow (etiquetaTitulo, 0);
			bloque.Children.Add (etiquetaTitulo);

			var eje = new GaugeLinearAxis { ShowLabels = false, StrokeThickness = 0 };
			// The axis range comes from the item's _Min and _Max values, with labels and stroke
			// hidden.
			eje.SetBinding (GaugeAxisBase.MaximumProperty, prefijo + "_Max");
			eje.SetBinding (GaugeAxisBase.MinimumProperty, prefijo + "_Min");

			var fondo = new GaugeBarIndicator { EndThickness = 1, Fill = ColorFondoIndicador, StartThickness = 1, Offset = 5 };
			// Binding this bar's value to _Max makes it run the full axis as a track 1 unit thick.
			fondo.SetBinding (GaugeSingleValueIndicatorBase.ValueProperty, prefijo + "_Max");

			// The value bar is 5 units thick and takes its fill color from the bound item, so the
			// item decides the color for each reading.
			var valor = new GaugeBarIndicator { EndThickness = 5, StartThickness = 5, Offset = 3 };
			valor.SetBinding (GaugeIndicatorBase.FillProperty, prefijo + "_Color");
			valor.SetBinding (GaugeSingleValueIndicatorBase.ValueProperty, prefijo + "_Valor");

			var gauge = new RadRadialGauge { AxisRadiusFactor = 1, Axis = eje };
			gauge.Indicators.Add (fondo);
			gauge.Indicators.Add (valor);

			// A Frame with zero margin and padding holds the gauge in row 1.
			var marco = new Frame { Margin = 0, Padding = 0, BackgroundColor = Color.Transparent, Content = gauge };
			Grid.SetRow (marco, 1);
			bloque.Children.Add (marco);

			var etiquetaValor = new Label {
				Margin = new Thickness (0, 0, 0, 5),
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// The value label shares row 1 with the gauge and is centered over it.
			etiquetaValor.SetBinding (Label.TextProperty, prefijo + "_Valor");
			Grid.SetRow (etiquetaValor, 1);
			bloque.Children.Add (etiquetaValor);

			var etiquetaUnidad = new Label {
				Margin = new Thickness (0, 22, 0, 0),
				FontSize = 10,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = ColorTextoSecundario,
				VerticalOptions = LayoutOptions.Center
			};
			// The 22-unit top margin moves the unit label below the value label in the same cell.
			etiquetaUnidad.SetBinding (Label.TextProperty, prefijo + "_Unidad");
			Grid.SetRow (etiquetaUnidad, 1);
			bloque.Children.Add (etiquetaUnidad);

			return bloque;
		}

		/// <summary>
		/// The labels are stacked in an AbsoluteLayout at proportional heights 0, 0.25, 0.65 and
		/// 0.95.
		/// </summary>
		private static AbsoluteLayout CrearBloqueDato (int columna, string linea1, string linea2, string rutaValor, string unidad) {
			var bloque = new AbsoluteLayout ();
			Grid.SetColumn (bloque, columna);

			var etiquetaLinea1 = CrearEtiquetaAbsoluta (0, 8);
			etiquetaLinea1.HorizontalTextAlignment = TextAlignment.Center;
			etiquetaLinea1.Text = linea1;
			bloque.Children.Add (etiquetaLinea1);

			var etiquetaLinea2 = CrearEtiquetaAbsoluta (0.25, 8);
			etiquetaLinea2.HorizontalTextAlignment = TextAlignment.Center;
			etiquetaLinea2.Text = linea2;
			bloque.Children.Add (etiquetaLinea2);

			var etiquetaValor = CrearEtiquetaAbsoluta (0.65, 13);
			etiquetaValor.SetBinding (Label.TextProperty, rutaValor);
			bloque.Children.Add (etiquetaValor);

			var etiquetaUnidad = CrearEtiquetaAbsoluta (0.95, 8);
			etiquetaUnidad.Text = unidad;
			etiquetaUnidad.TextColor = ColorTextoSecundario;
			bloque.Children.Add (etiquetaUnidad);

			return bloque;
		}

		private static Label CrearEtiquetaAbsoluta (double posicionY, double tamano) {
			var etiqueta = new Label { Margin = 0, Padding = 0, FontSize = tamano };
			// With PositionProportional, X and Y are fractions of the layout while the size stays
			// automatic, so X 0.5 centers the label horizontally.
			AbsoluteLayout.SetLayoutBounds (etiqueta, new Rectangle (0.5, posicionY, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (etiqueta, AbsoluteLayoutFlags.PositionProportional);
			return etiqueta;
		}
	}
}
