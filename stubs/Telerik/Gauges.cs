// Stand-in for Telerik UI for Xamarin: the gauges (Telerik.XamarinForms.DataVisualization.Gauges). A gauge keeps its
// axis, ranges and indicators as logical children, so that their bindings read the gauge's BindingContext; each keeps
// its values. Nothing is drawn.
using System.Collections.ObjectModel;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataVisualization.Gauges
{
    /// <summary>
    /// Setting Axis or Ranges moves the logical child from the old element to the new one, and the
    /// Indicators and Ranges collections add and remove logical children as items come and go.
    /// Limits, steps, range bounds, colors, gradient stops and indicator values are only stored as
    /// given, whereas Telerik's gauges lay out labels, ticks, colored or gradient ranges and
    /// indicators from them.
    /// </summary>
    public enum GaugeElementPosition { Start, End }

    public abstract class RadGaugeBase : View
    {
        public static readonly BindableProperty AxisProperty = Prop.Of<RadGaugeBase, GaugeAxisBase>(nameof(Axis), null, (g, o, n) => g.Replace((Element)o, (Element)n));
        public static readonly BindableProperty RangesProperty = Prop.Of<RadGaugeBase, GaugeRangesDefinition>(nameof(Ranges), null, (g, o, n) => g.Replace((Element)o, (Element)n));

        protected RadGaugeBase()
        {
            Indicators.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (Element indicator in e.OldItems) RemoveLogicalChild(indicator);
                if (e.NewItems != null) foreach (Element indicator in e.NewItems) AddLogicalChild(indicator);
            };
        }

        public GaugeAxisBase Axis { get => (GaugeAxisBase)GetValue(AxisProperty); set => SetValue(AxisProperty, value); }
        public GaugeRangesDefinition Ranges { get => (GaugeRangesDefinition)GetValue(RangesProperty); set => SetValue(RangesProperty, value); }
        public ObservableCollection<GaugeIndicatorBase> Indicators { get; } = new ObservableCollection<GaugeIndicatorBase>();

        void Replace(Element old, Element now)
        {
            RemoveLogicalChild(old);
            AddLogicalChild(now);
        }
    }

    public class RadRadialGauge : RadGaugeBase
    {
        public static readonly BindableProperty AxisRadiusFactorProperty = Prop.Of<RadRadialGauge, double>(nameof(AxisRadiusFactor), 1d);
        public double AxisRadiusFactor { get => (double)GetValue(AxisRadiusFactorProperty); set => SetValue(AxisRadiusFactorProperty, value); }
    }

    public class RadHorizontalGauge : RadGaugeBase
    {
    }

    public class RadVerticalGauge : RadGaugeBase
    {
    }

    public abstract class GaugeAxisBase : Element
    {
        public static readonly BindableProperty MinimumProperty = Prop.Of<GaugeAxisBase, double>(nameof(Minimum));
        public static readonly BindableProperty MaximumProperty = Prop.Of<GaugeAxisBase, double>(nameof(Maximum), 100d);
        public static readonly BindableProperty FontSizeProperty = Prop.Of<GaugeAxisBase, double>(nameof(FontSize), 10d);
        public static readonly BindableProperty ShowLabelsProperty = Prop.Of<GaugeAxisBase, bool>(nameof(ShowLabels), true);
        public static readonly BindableProperty StrokeThicknessProperty = Prop.Of<GaugeAxisBase, double>(nameof(StrokeThickness), 1d);
        public static readonly BindableProperty LabelPositionProperty = Prop.Of<GaugeAxisBase, GaugeElementPosition>(nameof(LabelPosition));
        public static readonly BindableProperty TickPositionProperty = Prop.Of<GaugeAxisBase, GaugeElementPosition>(nameof(TickPosition));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public bool ShowLabels { get => (bool)GetValue(ShowLabelsProperty); set => SetValue(ShowLabelsProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        public GaugeElementPosition LabelPosition { get => (GaugeElementPosition)GetValue(LabelPositionProperty); set => SetValue(LabelPositionProperty, value); }
        public GaugeElementPosition TickPosition { get => (GaugeElementPosition)GetValue(TickPositionProperty); set => SetValue(TickPositionProperty, value); }
    }

    public class GaugeLinearAxis : GaugeAxisBase
    {
        public static readonly BindableProperty StepProperty = Prop.Of<GaugeLinearAxis, double>(nameof(Step));
        public double Step { get => (double)GetValue(StepProperty); set => SetValue(StepProperty, value); }
    }

    [ContentProperty(nameof(Ranges))]
    public class GaugeRangesDefinition : Element
    {
        public static readonly BindableProperty PositionProperty = Prop.Of<GaugeRangesDefinition, GaugeElementPosition>(nameof(Position));

        public GaugeRangesDefinition()
        {
            Ranges.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (Element range in e.OldItems) RemoveLogicalChild(range);
                if (e.NewItems != null) foreach (Element range in e.NewItems) AddLogicalChild(range);
            };
        }

        public GaugeElementPosition Position { get => (GaugeElementPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public ObservableCollection<GaugeRangeBase> Ranges { get; } = new ObservableCollection<GaugeRangeBase>();
    }

    public abstract class GaugeRangeBase : Element
    {
        public static readonly BindableProperty FromProperty = Prop.Of<GaugeRangeBase, double>(nameof(From));
        public static readonly BindableProperty ToProperty = Prop.Of<GaugeRangeBase, double>(nameof(To));

        public double From { get => (double)GetValue(FromProperty); set => SetValue(FromProperty, value); }
        public double To { get => (double)GetValue(ToProperty); set => SetValue(ToProperty, value); }
    }

    public class GaugeRange : GaugeRangeBase
    {
        public static readonly BindableProperty ColorProperty = Prop.Of<GaugeRange, Color>(nameof(Color), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class GaugeGradientRange : GaugeRangeBase
    {
        public static readonly BindableProperty IsOffsetRelativeProperty = Prop.Of<GaugeGradientRange, bool>(nameof(IsOffsetRelative));

        public bool IsOffsetRelative { get => (bool)GetValue(IsOffsetRelativeProperty); set => SetValue(IsOffsetRelativeProperty, value); }
        public ObservableCollection<RadGradientStop> GradientStops { get; } = new ObservableCollection<RadGradientStop>();
    }

    public abstract class GaugeIndicatorBase : Element
    {
        public static readonly BindableProperty FillProperty = Prop.Of<GaugeIndicatorBase, Color>(nameof(Fill), Color.Default);
        public static readonly BindableProperty OffsetProperty = Prop.Of<GaugeIndicatorBase, double>(nameof(Offset));

        public Color Fill { get => (Color)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    }

    public abstract class GaugeSingleValueIndicatorBase : GaugeIndicatorBase
    {
        public static readonly BindableProperty ValueProperty = Prop.Of<GaugeSingleValueIndicatorBase, double>(nameof(Value));
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }

    public class GaugeBarIndicator : GaugeSingleValueIndicatorBase
    {
        public static readonly BindableProperty StartThicknessProperty = Prop.Of<GaugeBarIndicator, double>(nameof(StartThickness));
        public static readonly BindableProperty EndThicknessProperty = Prop.Of<GaugeBarIndicator, double>(nameof(EndThickness));

        public double StartThickness { get => (double)GetValue(StartThicknessProperty); set => SetValue(StartThicknessProperty, value); }
        public double EndThickness { get => (double)GetValue(EndThicknessProperty); set => SetValue(EndThicknessProperty, value); }
    }
}
