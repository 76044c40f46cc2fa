/*
 * Builds, in code, the list view cell template that shows one parameter as a 220-wide block. The
 * block has four stacked rows: the parameter name, the current value, three captioned figures, and
 * a horizontal gauge. Every changing value comes from a binding by property name, so the item
 * bound to each cell must expose nombre, valorActualStr, dim, programado, toler, minimo, middle,
 * maximo, step and valorActual. Those bindings resolve against the cell's binding context, which
 * the child views inherit. Only the caption texts and the colors are fixed when the template is
 * built.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataVisualization.Gauges;
using FendaFen.Portable.Idiomas;
namespace FendaFen.Portable {
	public partial class HMIInyectoras : ContentPage {
		private sealed partial class PlantillaCampo {
			/// <summary>
			/// Each call creates a new cell with its own views and keeps no state, so the list view
			/// can call it once for every cell it needs.
			/// </summary>
			internal object LoadDataTemplate () {
				var cell = new ListViewTemplateCell ();
				// Color components are doubles in the 0–1 range, with alpha 1. This color is
				// shared by the four small caption labels.
				var captionColor = new Color (0.5137255191802979, 0.5137255191802979, 0.545098066329956, 1);
				// Used for both stops of the lower gauge range and for the start stop of the upper
				// one, so the two ranges meet without a visible seam.
				var gaugeColor = new Color (0, 0.7529411911964417, 0.8352941274642944, 1);

				var bloque = new Grid {
					WidthRequest = 220,
					StyleClass = new List<string> { "bloque", },
				};
				// The star heights add up to 100, so the rows take 19%, 28%, 22% and 31% of the
				// block's height.
				bloque.RowDefinitions.Add (new RowDefinition { Height = new GridLength (19, GridUnitType.Star), });
				bloque.RowDefinitions.Add (new RowDefinition { Height = new GridLength (28, GridUnitType.Star), });
				bloque.RowDefinitions.Add (new RowDefinition { Height = new GridLength (22, GridUnitType.Star), });
				bloque.RowDefinitions.Add (new RowDefinition { Height = new GridLength (31, GridUnitType.Star), });

				// Row 0: parameter name
				var nombreLayout = new AbsoluteLayout ();
				Grid.SetRow (nombreLayout, 0);
				var lblNombre = new Label {
					FontSize = 12,
					LineBreakMode = LineBreakMode.TailTruncation,
				};
				// With PositionProportional, x 0.5 centers the label and y 1 puts it at the bottom
				// of its row. A width and height of -1 let the label size itself to its text.
				AbsoluteLayout.SetLayoutBounds (lblNombre, new Rectangle (0.5, 1, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblNombre, AbsoluteLayoutFlags.PositionProportional);
				lblNombre.SetBinding (Label.TextProperty, "nombre");
				nombreLayout.Children.Add (lblNombre);
				bloque.Children.Add (nombreLayout);

				// Row 1: current value
				var actualLayout = new AbsoluteLayout ();
				Grid.SetRow (actualLayout, 1);
				var lblActualTitulo = new Label {
					FontSize = 8,
					Text = LangFile.Actual,
					TextColor = captionColor,
				};
				// Each caption sits at y 0 (the top) and its value at y 1 (the bottom) of the same
				// AbsoluteLayout, so the two stack without overlapping.
				AbsoluteLayout.SetLayoutBounds (lblActualTitulo, new Rectangle (0.5, 0, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblActualTitulo, AbsoluteLayoutFlags.PositionProportional);
				actualLayout.Children.Add (lblActualTitulo);
				var lblActualValor = new Label {
					FontSize = 17,
				};
				AbsoluteLayout.SetLayoutBounds (lblActualValor, new Rectangle (0.5, 1, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblActualValor, AbsoluteLayoutFlags.PositionProportional);
				// The label shows the text property valorActualStr, while the gauge below binds
				// the numeric valorActual.
				lblActualValor.SetBinding (Label.TextProperty, "valorActualStr");
				actualLayout.Children.Add (lblActualValor);
				bloque.Children.Add (actualLayout);

				// Row 2: dimension, programmed value and tolerance
				var datosGrid = new Grid ();
				Grid.SetRow (datosGrid, 2);
				// The three columns split 30/40/30, giving the programmed value in the middle the
				// widest share.
				datosGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30, GridUnitType.Star), });
				datosGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (40, GridUnitType.Star), });
				datosGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30, GridUnitType.Star), });

				var dimLayout = new AbsoluteLayout ();
				Grid.SetColumn (dimLayout, 0);
				var lblDimTitulo = new Label {
					FontSize = 8,
					Text = LangFile.Dim,
					TextColor = captionColor,
				};
				AbsoluteLayout.SetLayoutBounds (lblDimTitulo, new Rectangle (0.5, 0, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblDimTitulo, AbsoluteLayoutFlags.PositionProportional);
				dimLayout.Children.Add (lblDimTitulo);
				var lblDimValor = new Label {
					FontSize = 10,
				};
				AbsoluteLayout.SetLayoutBounds (lblDimValor, new Rectangle (0.5, 1, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblDimValor, AbsoluteLayoutFlags.PositionProportional);
				lblDimValor.SetBinding (Label.TextProperty, "dim");
				dimLayout.Children.Add (lblDimValor);
				datosGrid.Children.Add (dimLayout);

				var programadoLayout = new AbsoluteLayout ();
				Grid.SetColumn (programadoLayout, 1);
				var lblProgramadoTitulo = new Label {
					FontSize = 8,
					Text = LangFile.Programado,
					TextColor = captionColor,
				};
				AbsoluteLayout.SetLayoutBounds (lblProgramadoTitulo, new Rectangle (0.5, 0, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblProgramadoTitulo, AbsoluteLayoutFlags.PositionProportional);
				programadoLayout.Children.Add (lblProgramadoTitulo);
				var lblProgramadoValor = new Label {
					FontSize = 10,
				};
				AbsoluteLayout.SetLayoutBounds (lblProgramadoValor, new Rectangle (0.5, 1, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblProgramadoValor, AbsoluteLayoutFlags.PositionProportional);
				lblProgramadoValor.SetBinding (Label.TextProperty, "programado");
				programadoLayout.Children.Add (lblProgramadoValor);
				datosGrid.Children.Add (programadoLayout);

				var tolerLayout = new AbsoluteLayout ();
				Grid.SetColumn (tolerLayout, 2);
				var lblTolerTitulo = new Label {
					FontSize = 8,
					Text = LangFile.Toler,
					TextColor = captionColor,
				};
				AbsoluteLayout.SetLayoutBounds (lblTolerTitulo, new Rectangle (0.5, 0, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblTolerTitulo, AbsoluteLayoutFlags.PositionProportional);
				tolerLayout.Children.Add (lblTolerTitulo);
				var lblTolerValor = new Label {
					FontSize = 10,
				};
				AbsoluteLayout.SetLayoutBounds (lblTolerValor, new Rectangle (0.5, 1, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags (lblTolerValor, AbsoluteLayoutFlags.PositionProportional);
				lblTolerValor.SetBinding (Label.TextProperty, "toler");
				tolerLayout.Children.Add (lblTolerValor);
				datosGrid.Children.Add (tolerLayout);

				bloque.Children.Add (datosGrid);

				// Row 3: gauge
				var gaugeGrid = new Grid ();
				Grid.SetRow (gaugeGrid, 3);
				// The margin keeps the gauge 5 units from the side edges and 3 from the bottom of
				// the block.
				var gaugeContenedor = new Grid {
					Margin = new Thickness (5, 0, 5, 3),
				};
				Grid.SetColumn (gaugeContenedor, 0);

				var axis = new GaugeLinearAxis {
					LabelPosition = GaugeElementPosition.Start,
					TickPosition = GaugeElementPosition.Start,
				};
				// The literal 6d passes the font size as a double.
				axis.SetValue (GaugeAxisBase.FontSizeProperty, 6d);
				// The axis spans minimo to maximo, with labels and ticks every step units.
				axis.SetBinding (GaugeAxisBase.MaximumProperty, "maximo");
				axis.SetBinding (GaugeAxisBase.MinimumProperty, "minimo");
				axis.SetBinding (GaugeLinearAxis.StepProperty, "step");

				var ranges = new GaugeRangesDefinition {
					Position = GaugeElementPosition.End,
				};

				// IsOffsetRelative makes stop offsets 0 and 1 mean the start and end of this
				// range. Because both stops share one color, the lower range from minimo to middle
				// is solid.
				var rangoInferior = new GaugeGradientRange {
					IsOffsetRelative = true,
				};
				rangoInferior.SetBinding (GaugeRangeBase.FromProperty, "minimo");
				rangoInferior.SetBinding (GaugeRangeBase.ToProperty, "middle");
				rangoInferior.GradientStops.Add (new RadGradientStop { Offset = 0, Color = gaugeColor, });
				rangoInferior.GradientStops.Add (new RadGradientStop { Offset = 1, Color = gaugeColor, });
				ranges.Ranges.Add (rangoInferior);

				// From middle to maximo, the color fades from the gauge color to red. For example,
				// with minimo 0, middle 50 and maximo 100, 0–50 is solid and 50–100 turns
				// gradually red.
				var rangoSuperior = new GaugeGradientRange {
					IsOffsetRelative = true,
				};
				rangoSuperior.SetBinding (GaugeRangeBase.FromProperty, "middle");
				rangoSuperior.SetBinding (GaugeRangeBase.ToProperty, "maximo");
				rangoSuperior.GradientStops.Add (new RadGradientStop { Offset = 0, Color = gaugeColor, });
				rangoSuperior.GradientStops.Add (new RadGradientStop { Offset = 1, Color = Color.Red, });
				ranges.Ranges.Add (rangoSuperior);

				// Covers the span from the current value up to maximo in a dark color. It is added
				// after the two colored ranges, so the colored part reads as a bar filled up to
				// valorActual. For example, with valorActual 70 and maximo 100, 70–100 is dark.
				var rangoRestante = new GaugeRange ();
				rangoRestante.SetValue (GaugeRange.ColorProperty, new Color (0.23137255012989044, 0.26274511218070984, 0.27450981736183167, 1));
				rangoRestante.SetBinding (GaugeRangeBase.FromProperty, "valorActual");
				rangoRestante.SetBinding (GaugeRangeBase.ToProperty, "maximo");
				ranges.Ranges.Add (rangoRestante);

				var gauge = new RadHorizontalGauge ();
				// The axis and the ranges are attached through their bindable properties.
				gauge.SetValue (RadGaugeBase.AxisProperty, axis);
				gauge.SetValue (RadGaugeBase.RangesProperty, ranges);

				gaugeContenedor.Children.Add (gauge);
				gaugeGrid.Children.Add (gaugeContenedor);
				bloque.Children.Add (gaugeGrid);

				// The finished block becomes the cell's only view.
				cell.View = bloque;
				return cell;
			}
		}
	}
}
