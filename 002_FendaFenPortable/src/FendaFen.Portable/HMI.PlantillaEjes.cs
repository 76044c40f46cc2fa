/*
 * Builds the visual tree for one axis entry of a Telerik list view, with every value control
 * data-bound by property name to the row's item. A four-row star grid stacks a name label, a
 * radial gauge with a large speed readout drawn over it, a temperature and power strip, and a
 * three-column position table. Each label comes from CreateAxisLabel, which pairs a dynamic style
 * resource key with a style class. The finished grid is wrapped in a ListViewTemplateCell and
 * returned.
 */
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataVisualization.Gauges;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class HMI : ContentPage
    {
        private sealed partial class PlantillaEje
        {
            /// <summary>
            /// Each call creates a new, independent control tree, so no controls are shared between
            /// rows. Bindings name properties but set no source, so the values come from whatever
            /// binding context the list view gives the cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid axisGrid = new Grid
                {
                    RowSpacing = 0,
                    StyleClass = new List<string> { "cont-eje" }
                };
                // Star heights 10/50/20/20 add up to 100, so the rows get 10%, 50%, 20% and 20% of
                // the cell height. On a 200-unit cell that is 20, 100, 40 and 40 units.
                axisGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
                axisGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
                axisGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                axisGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

                // The name label takes row 0, the top 10%.
                Label nameLabel = CreateAxisLabel("nombre-eje_key", "nombre-eje");
                nameLabel.SetBinding(Label.TextProperty, "nombre");
                Grid.SetRow(nameLabel, 0);
                axisGrid.Children.Add(nameLabel);

                // The axis runs from 0 to 100 and draws no labels or stroke, so only the
                // indicators are visible. A bound value is read as a share of that fixed range.
                RadRadialGauge gauge = new RadRadialGauge
                {
                    AxisRadiusFactor = 1.0,
                    Axis = new GaugeLinearAxis
                    {
                        Maximum = 100.0,
                        Minimum = 0.0,
                        ShowLabels = false,
                        StrokeThickness = 0.0
                    }
                };
                // This indicator has a fixed Value of 100, so it always fills the whole 0–100 arc.
                // It is a thin (1.0) full-length track in a fixed colour behind the live
                // indicator.
                gauge.Indicators.Add(new GaugeBarIndicator
                {
                    EndThickness = 1.0,
                    Fill = new Color(0.501960813999176, 0.5254902243614197, 0.5843137502670288, 1.0),
                    StartThickness = 1.0,
                    Offset = 5.0,
                    Value = 100.0
                });
                // The live indicator is thicker (5.0) than the track and has a different offset
                // (3.0 against 5.0), so it draws as a separate ring from the background arc.
                GaugeBarIndicator valueIndicator = new GaugeBarIndicator
                {
                    EndThickness = 5.0,
                    StartThickness = 5.0,
                    Offset = 3.0
                };
                // Fill and value both come from the item, so the item sets the ring's colour as
                // well as its length. For example, donut_Valor = 40 fills 40% of the arc.
                valueIndicator.SetBinding(GaugeIndicatorBase.FillProperty, "donut_Color");
                valueIndicator.SetBinding(GaugeSingleValueIndicatorBase.ValueProperty, "donut_Valor");
                gauge.Indicators.Add(valueIndicator);
                // Rows 1–2 together give the gauge 70% of the height. That region overlaps the
                // detail strip placed in row 2 below.
                Grid.SetRow(gauge, 1);
                Grid.SetRowSpan(gauge, 2);
                Grid.SetColumn(gauge, 0);
                axisGrid.Children.Add(gauge);

                // This grid takes the same rows 1–2 as the gauge and is added after it, so its
                // labels are drawn on top of the gauge's centre.
                Grid speedGrid = new Grid();
                Grid.SetRow(speedGrid, 1);
                Grid.SetRowSpan(speedGrid, 2);

                Label speedValue = CreateAxisLabel("valor-grande-eje_key", "valor-eje");
                speedValue.SetBinding(Label.TextProperty, "rpm");
                // Aligning the value to the bottom and the caption to the top brings the two
                // closer together near the middle of the speed grid.
                speedValue.VerticalTextAlignment = TextAlignment.End;
                Grid.SetRow(speedValue, 0);
                speedGrid.Children.Add(speedValue);

                Label speedCaption = CreateAxisLabel("dato-grande-eje_key", "dato-eje");
                speedCaption.VerticalTextAlignment = TextAlignment.Start;
                speedCaption.Text = "mmm/v";
                Grid.SetRow(speedCaption, 1);
                speedGrid.Children.Add(speedCaption);
                axisGrid.Children.Add(speedGrid);

                // Columns of 20/60/20 leave the middle 60% empty, so the temperature and power
                // readouts sit at the outer edges of row 2. This keeps them clear of the speed
                // text in the centre.
                Grid detailGrid = new Grid();
                Grid.SetRow(detailGrid, 2);
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

                // The temperature block has a fixed caption in row 0 and the bound temp value in
                // row 1.
                Grid temperatureGrid = new Grid { RowSpacing = 0 };
                Grid.SetColumn(temperatureGrid, 0);

                Label temperatureCaption = CreateAxisLabel("minidato-eje_key", "dato-eje");
                temperatureCaption.VerticalTextAlignment = TextAlignment.Center;
                temperatureCaption.Text = "Tº";
                Grid.SetRow(temperatureCaption, 0);
                temperatureGrid.Children.Add(temperatureCaption);

                Label temperatureValue = CreateAxisLabel("minivalor-eje_key", "valor-eje");
                temperatureValue.SetBinding(Label.TextProperty, "temp");
                temperatureValue.VerticalTextAlignment = TextAlignment.Center;
                Grid.SetRow(temperatureValue, 1);
                temperatureGrid.Children.Add(temperatureValue);
                detailGrid.Children.Add(temperatureGrid);

                // The power block sits in column 2 and mirrors the temperature block, with its
                // value bound to consumo.
                Grid powerGrid = new Grid { RowSpacing = 0 };
                Grid.SetColumn(powerGrid, 2);

                Label powerCaption = CreateAxisLabel("minidato-eje_key", "dato-eje");
                powerCaption.VerticalTextAlignment = TextAlignment.Center;
                powerCaption.Text = "Kw";
                Grid.SetRow(powerCaption, 0);
                powerGrid.Children.Add(powerCaption);

                Label powerValue = CreateAxisLabel("minivalor-eje_key", "valor-eje");
                powerValue.SetBinding(Label.TextProperty, "consumo");
                powerValue.VerticalTextAlignment = TextAlignment.Center;
                Grid.SetRow(powerValue, 1);
                powerGrid.Children.Add(powerValue);
                detailGrid.Children.Add(powerGrid);
                axisGrid.Children.Add(detailGrid);

                // Three equal columns by two equal rows: the bound values go in row 0 and their
                // fixed captions in row 1, with matching columns.
                Grid positionGrid = new Grid
                {
                    RowSpacing = 0,
                    StyleClass = new List<string> { "datos-eje" }
                };
                Grid.SetRow(positionGrid, 3);
                positionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                positionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                positionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                positionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                positionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label commandValue = CreateAxisLabel("valor-eje_key", "valor-eje");
                commandValue.SetBinding(Label.TextProperty, "poscomando");
                commandValue.VerticalTextAlignment = TextAlignment.Center;
                Grid.SetRow(commandValue, 0);
                Grid.SetColumn(commandValue, 0);
                positionGrid.Children.Add(commandValue);

                // Only the actual-position value uses the valor-actual-eje_key style. Its two
                // neighbours share valor-eje_key, so this one can be styled apart from them.
                Label actualValue = CreateAxisLabel("valor-actual-eje_key", "valor-eje");
                actualValue.SetBinding(Label.TextProperty, "posactual");
                actualValue.VerticalTextAlignment = TextAlignment.Center;
                Grid.SetRow(actualValue, 0);
                Grid.SetColumn(actualValue, 1);
                positionGrid.Children.Add(actualValue);

                Label remainingValue = CreateAxisLabel("valor-eje_key", "valor-eje");
                remainingValue.SetBinding(Label.TextProperty, "posrestante");
                remainingValue.VerticalTextAlignment = TextAlignment.Center;
                Grid.SetRow(remainingValue, 0);
                Grid.SetColumn(remainingValue, 2);
                positionGrid.Children.Add(remainingValue);

                Label commandCaption = CreateAxisLabel("dato-eje_key", "dato-eje");
                commandCaption.VerticalTextAlignment = TextAlignment.Center;
                commandCaption.Text = "Comando";
                Grid.SetRow(commandCaption, 1);
                Grid.SetColumn(commandCaption, 0);
                positionGrid.Children.Add(commandCaption);

                Label actualCaption = CreateAxisLabel("dato-eje_key", "dato-eje");
                actualCaption.VerticalTextAlignment = TextAlignment.Center;
                actualCaption.Text = "Actual";
                Grid.SetRow(actualCaption, 1);
                Grid.SetColumn(actualCaption, 1);
                positionGrid.Children.Add(actualCaption);

                Label remainingCaption = CreateAxisLabel("dato-eje_key", "dato-eje");
                remainingCaption.VerticalTextAlignment = TextAlignment.Center;
                remainingCaption.Text = "Resto";
                Grid.SetRow(remainingCaption, 1);
                Grid.SetColumn(remainingCaption, 2);
                positionGrid.Children.Add(remainingCaption);
                axisGrid.Children.Add(positionGrid);

                // The whole layout becomes the cell's View. The return type is object, so callers
                // receive the cell without its concrete type.
                ListViewTemplateCell cell = new ListViewTemplateCell();
                cell.View = axisGrid;
                return cell;
            }

            /// <summary>
            /// Gives every label two styling routes: a keyed Style looked up as a dynamic resource,
            /// and a style class. Several call sites pass the same pair, so matching labels share
            /// styling.
            /// </summary>
            private static Label CreateAxisLabel(string styleKey, string styleClass)
            {
                Label label = new Label();
                // A dynamic resource reference is looked up at runtime and updates when the
                // resource under that key is replaced. The key therefore does not have to exist
                // when the label is created.
                label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
                label.StyleClass = new List<string> { styleClass };
                return label;
            }
        }
    }
}
