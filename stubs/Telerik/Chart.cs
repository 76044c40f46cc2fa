// Stand-in for Telerik UI for Xamarin: the charts (Telerik.XamarinForms.Chart). A chart keeps its series, axes and
// palette; each series keeps its items and the data point bindings that read a point's value and category.
// The series are the chart's logical children, so they take its BindingContext. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Chart
{
    /// <summary>
    /// These chart types only hold bindable values, with the defaults given here, and logical
    /// children. The Telerik charts turn each series' items into plotted points on computed axes,
    /// but no code here works out a point, an axis range or a palette colour from those values.
    /// </summary>
    public enum AxisLabelFitMode { None, MultiLine, Rotate }
    public enum AxisPlotMode { OnTicks }
    public enum AxisLocation { Left }

    public class PaletteEntry
    {
        public PaletteEntry() { }

        public PaletteEntry(Color fillColor, Color strokeColor)
        {
            FillColor = fillColor;
            StrokeColor = strokeColor;
        }

        public Color FillColor { get; set; }
        public Color StrokeColor { get; set; }
    }

    public class ChartPalette
    {
        public List<PaletteEntry> Entries { get; } = new List<PaletteEntry>();
    }

    public interface IContentFormatter
    {
        string Format(object owner, object content);
    }

    // Turns an axis label's value into its text.
    public abstract class LabelFormatterBase<T> : IContentFormatter
    {
        public abstract string FormatTypedValue(T value);

        public string Format(object owner, object content) => content is T value ? FormatTypedValue(value) : content?.ToString();
    }

    // Where a series reads a value from its item; XAML gives it as the property's name.
    [TypeConverter(typeof(DataPointBindingConverter))]
    public abstract class DataPointBinding
    {
        public abstract object GetValue(object item);
    }

    public class PropertyNameDataPointBinding : DataPointBinding
    {
        public PropertyNameDataPointBinding() { }
        public PropertyNameDataPointBinding(string propertyName) => PropertyName = propertyName;

        public string PropertyName { get; set; }

        public override object GetValue(object item) => Prop.Read(item, PropertyName);
    }

    public class DataPointBindingConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => new PropertyNameDataPointBinding(value?.Trim());
    }

    public abstract class RadChartBase : View
    {
        public static readonly BindableProperty PaletteProperty = Prop.Of<RadChartBase, ChartPalette>(nameof(Palette), null);

        protected RadChartBase()
        {
            Series.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (ChartSeries series in e.OldItems) RemoveLogicalChild(series);
                if (e.NewItems != null) foreach (ChartSeries series in e.NewItems) AddLogicalChild(series);
            };
        }

        public ChartPalette Palette { get => (ChartPalette)GetValue(PaletteProperty); set => SetValue(PaletteProperty, value); }
        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
    }

    public class RadPieChart : RadChartBase
    {
    }

    public class RadCartesianChart : RadChartBase
    {
        public static readonly BindableProperty HorizontalAxisProperty = Prop.Of<RadCartesianChart, Axis>(nameof(HorizontalAxis));
        public static readonly BindableProperty VerticalAxisProperty = Prop.Of<RadCartesianChart, Axis>(nameof(VerticalAxis));

        public Axis HorizontalAxis { get => (Axis)GetValue(HorizontalAxisProperty); set => SetValue(HorizontalAxisProperty, value); }
        public Axis VerticalAxis { get => (Axis)GetValue(VerticalAxisProperty); set => SetValue(VerticalAxisProperty, value); }
    }

    public abstract class ChartSeries : Element
    {
        public static readonly BindableProperty ItemsSourceProperty = Prop.Of<ChartSeries, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty ValueBindingProperty = Prop.Of<ChartSeries, DataPointBinding>(nameof(ValueBinding));
        public static readonly BindableProperty ShowLabelsProperty = Prop.Of<ChartSeries, bool>(nameof(ShowLabels));
        public static readonly BindableProperty AllowSelectProperty = Prop.Of<ChartSeries, bool>(nameof(AllowSelect), true);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataPointBinding ValueBinding { get => (DataPointBinding)GetValue(ValueBindingProperty); set => SetValue(ValueBindingProperty, value); }
        public bool ShowLabels { get => (bool)GetValue(ShowLabelsProperty); set => SetValue(ShowLabelsProperty, value); }
        public bool AllowSelect { get => (bool)GetValue(AllowSelectProperty); set => SetValue(AllowSelectProperty, value); }
    }

    public class PieSeries : ChartSeries
    {
        public static readonly BindableProperty RadiusFactorProperty = Prop.Of<PieSeries, double>(nameof(RadiusFactor), 1d);
        public double RadiusFactor { get => (double)GetValue(RadiusFactorProperty); set => SetValue(RadiusFactorProperty, value); }
    }

    public class DonutSeries : PieSeries
    {
        public static readonly BindableProperty InnerRadiusFactorProperty = Prop.Of<DonutSeries, double>(nameof(InnerRadiusFactor), 0.5d);
        public double InnerRadiusFactor { get => (double)GetValue(InnerRadiusFactorProperty); set => SetValue(InnerRadiusFactorProperty, value); }
    }

    public abstract class CategoricalSeries : ChartSeries
    {
        public static readonly BindableProperty CategoryBindingProperty = Prop.Of<CategoricalSeries, DataPointBinding>(nameof(CategoryBinding));
        public static readonly BindableProperty StrokeProperty = Prop.Of<CategoricalSeries, Color>(nameof(Stroke), Color.Default);
        public static readonly BindableProperty StrokeThicknessProperty = Prop.Of<CategoricalSeries, double>(nameof(StrokeThickness), 1d);

        public DataPointBinding CategoryBinding { get => (DataPointBinding)GetValue(CategoryBindingProperty); set => SetValue(CategoryBindingProperty, value); }
        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
    }

    public class LineSeries : CategoricalSeries
    {
    }

    public class BarSeries : CategoricalSeries
    {
    }

    public class AreaSeries : CategoricalSeries
    {
        public static readonly BindableProperty FillProperty = Prop.Of<AreaSeries, Color>(nameof(Fill), Color.Default);
        public Color Fill { get => (Color)GetValue(FillProperty); set => SetValue(FillProperty, value); }
    }

    public abstract class Axis : BindableObject
    {
        public static readonly BindableProperty LabelFitModeProperty = Prop.Of<Axis, AxisLabelFitMode>(nameof(LabelFitMode));
        public static readonly BindableProperty LabelFormatterProperty = Prop.Of<Axis, IContentFormatter>(nameof(LabelFormatter));
        public static readonly BindableProperty LabelFontSizeProperty = Prop.Of<Axis, double>(nameof(LabelFontSize), 10d);
        public static readonly BindableProperty LabelTextColorProperty = Prop.Of<Axis, Color>(nameof(LabelTextColor), Color.Default);
        public static readonly BindableProperty ShowLabelsProperty = Prop.Of<Axis, bool>(nameof(ShowLabels), true);

        public AxisLabelFitMode LabelFitMode { get => (AxisLabelFitMode)GetValue(LabelFitModeProperty); set => SetValue(LabelFitModeProperty, value); }
        public IContentFormatter LabelFormatter { get => (IContentFormatter)GetValue(LabelFormatterProperty); set => SetValue(LabelFormatterProperty, value); }
        public double LabelFontSize { get => (double)GetValue(LabelFontSizeProperty); set => SetValue(LabelFontSizeProperty, value); }
        public Color LabelTextColor { get => (Color)GetValue(LabelTextColorProperty); set => SetValue(LabelTextColorProperty, value); }
        public bool ShowLabels { get => (bool)GetValue(ShowLabelsProperty); set => SetValue(ShowLabelsProperty, value); }
    }

    public class CategoricalAxis : Axis
    {
        public static readonly BindableProperty PlotModeProperty = Prop.Of<CategoricalAxis, AxisPlotMode>(nameof(PlotMode));
        public AxisPlotMode PlotMode { get => (AxisPlotMode)GetValue(PlotModeProperty); set => SetValue(PlotModeProperty, value); }
    }

    public class NumericalAxis : Axis
    {
        public static readonly BindableProperty MinimumProperty = Prop.Of<NumericalAxis, double>(nameof(Minimum), double.NaN);
        public static readonly BindableProperty LocationProperty = Prop.Of<NumericalAxis, AxisLocation>(nameof(Location));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public AxisLocation Location { get => (AxisLocation)GetValue(LocationProperty); set => SetValue(LocationProperty, value); }
    }
}
