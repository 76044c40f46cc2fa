// Stand-in for Telerik UI for Xamarin: the input controls (Telerik.XamarinForms.Input): RadButton and RadEntry (the
// Xamarin.Forms button and entry with Telerik's extra properties, so the platform clicks and types into them the
// same way: SendClicked(), SetValueFromRenderer(TextProperty, ...), SendCompleted()), RadNumericInput,
// RadSegmentedControl, RadCalendar, the entry's BorderStyle and the validation outcome.
using System;
using System.Collections;
using System.Collections.Generic;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadButton : Button
    {
        public static readonly BindableProperty BorderThicknessProperty = Prop.Of<RadButton, Thickness>(nameof(BorderThickness));
        public static readonly BindableProperty HorizontalContentAlignmentProperty = Prop.Of<RadButton, TextAlignment>(nameof(HorizontalContentAlignment), TextAlignment.Center);
        public static readonly BindableProperty VerticalContentAlignmentProperty = Prop.Of<RadButton, TextAlignment>(nameof(VerticalContentAlignment), TextAlignment.Center);
        public static readonly BindableProperty MinWidthRequestProperty = Prop.Of<RadButton, double>(nameof(MinWidthRequest), -1d);

        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public TextAlignment HorizontalContentAlignment { get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
        public TextAlignment VerticalContentAlignment { get => (TextAlignment)GetValue(VerticalContentAlignmentProperty); set => SetValue(VerticalContentAlignmentProperty, value); }
        public double MinWidthRequest { get => (double)GetValue(MinWidthRequestProperty); set => SetValue(MinWidthRequestProperty, value); }
    }

    // The look of a RadEntry's border, kept as a resource.
    public class BorderStyle : BindableObject
    {
    }

    // Its text starts empty, not null (GestorDocumentalFiltro reads the text of the entries the user left alone).
    public class RadEntry : Entry
    {
        public RadEntry() => Text = string.Empty;

        public static readonly BindableProperty WatermarkTextProperty = Prop.Of<RadEntry, string>(nameof(WatermarkText));
        public static readonly BindableProperty BorderStyleProperty = Prop.Of<RadEntry, BorderStyle>(nameof(BorderStyle));

        public string WatermarkText { get => (string)GetValue(WatermarkTextProperty); set => SetValue(WatermarkTextProperty, value); }
        public BorderStyle BorderStyle { get => (BorderStyle)GetValue(BorderStyleProperty); set => SetValue(BorderStyleProperty, value); }
    }

    // A number with its limits: a value set outside Minimum..Maximum is brought inside; each change raises ValueChanged.
    public class RadNumericInput : TemplatedView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double?), typeof(RadNumericInput), null, BindingMode.TwoWay,
            coerceValue: (b, v) => ((RadNumericInput)b).Clamp((double?)v),
            propertyChanged: (b, o, n) => ((RadNumericInput)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs(((double?)o) ?? 0, ((double?)n) ?? 0)));
        public static readonly BindableProperty MinimumProperty = Prop.Of<RadNumericInput, double>(nameof(Minimum), double.MinValue, (n, o, v) => n.Value = n.Value);
        public static readonly BindableProperty MaximumProperty = Prop.Of<RadNumericInput, double>(nameof(Maximum), double.MaxValue, (n, o, v) => n.Value = n.Value);
        public static readonly BindableProperty StepProperty = Prop.Of<RadNumericInput, double>(nameof(Step), 1d);
        public static readonly BindableProperty PlaceholderProperty = Prop.Of<RadNumericInput, string>(nameof(Placeholder));

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Step { get => (double)GetValue(StepProperty); set => SetValue(StepProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        double? Clamp(double? value) => value == null ? null : (double?)Math.Max(Minimum, Math.Min(Maximum, value.Value));
    }

    // A row of segments, one per item of ItemsSource; the platform picks one with SetValueFromRenderer(SelectedIndexProperty, ...).
    public class RadSegmentedControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Prop.Of<RadSegmentedControl, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty SelectedIndexProperty = Prop.Of<RadSegmentedControl, int>(nameof(SelectedIndex), -1, null, BindingMode.TwoWay);
        public static readonly BindableProperty SegmentTextColorProperty = Prop.Of<RadSegmentedControl, Color>(nameof(SegmentTextColor), Color.Default);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public Color SegmentTextColor { get => (Color)GetValue(SegmentTextColorProperty); set => SetValue(SegmentTextColorProperty, value); }
    }

    // The outcome of validating entries: whether all are valid, and each failing entry with its message.
    public class ValidatedEventArgs : EventArgs
    {
        public ValidatedEventArgs(IList<ValidationError> errors) => Errors = errors;

        public IList<ValidationError> Errors { get; }
        public bool IsValid => Errors.Count == 0;
    }

    public class ValidationError
    {
        public ValidationError(Entry entry, string message)
        {
            Entry = entry;
            Message = message;
        }

        public Entry Entry { get; }
        public string Message { get; }
    }

    public class CalendarCellStyle : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty = Prop.Of<CalendarCellStyle, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = Prop.Of<CalendarCellStyle, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Prop.Of<CalendarCellStyle, double>(nameof(FontSize), 14d);

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    // A month to pick a day from: the platform picks with SetValueFromRenderer(SelectedDateProperty, ...); every change
    // of SelectedDate raises SelectionChanged.
    public class RadCalendar : View
    {
        public static readonly BindableProperty SelectedDateProperty = Prop.Of<RadCalendar, DateTime?>(nameof(SelectedDate), null,
            (c, o, n) => c.SelectionChanged?.Invoke(c, EventArgs.Empty), BindingMode.TwoWay);
        public static readonly BindableProperty GridLinesColorProperty = Prop.Of<RadCalendar, Color>(nameof(GridLinesColor), Color.Default);
        public static readonly BindableProperty DayCellStyleProperty = Prop.Of<RadCalendar, CalendarCellStyle>(nameof(DayCellStyle));
        public static readonly BindableProperty DayNameCellStyleProperty = Prop.Of<RadCalendar, CalendarCellStyle>(nameof(DayNameCellStyle));
        public static readonly BindableProperty TitleCellStyleProperty = Prop.Of<RadCalendar, CalendarCellStyle>(nameof(TitleCellStyle));

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public Color GridLinesColor { get => (Color)GetValue(GridLinesColorProperty); set => SetValue(GridLinesColorProperty, value); }
        public CalendarCellStyle DayCellStyle { get => (CalendarCellStyle)GetValue(DayCellStyleProperty); set => SetValue(DayCellStyleProperty, value); }
        public CalendarCellStyle DayNameCellStyle { get => (CalendarCellStyle)GetValue(DayNameCellStyleProperty); set => SetValue(DayNameCellStyleProperty, value); }
        public CalendarCellStyle TitleCellStyle { get => (CalendarCellStyle)GetValue(TitleCellStyleProperty); set => SetValue(TitleCellStyleProperty, value); }

        public event EventHandler SelectionChanged;
    }
}
