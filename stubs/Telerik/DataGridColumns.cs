// Stand-in for Telerik UI for Xamarin: the data grid's columns, styles and style selectors
// (Telerik.XamarinForms.DataGrid). A typed column shows its item's property; a template column builds its cell from
// its CellContentTemplate (any column that has one), with the row's item as BindingContext; styles and selectors are kept.
using System;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataGrid
{
    /// <summary>
    /// Each column here only yields a row's text or its templated view. SizeMode, Width,
    /// HeaderStyle, HeaderContentTemplate, CellContentStyle and CellDecorationStyleSelector are
    /// only kept, whereas Telerik's grid sizes its columns and styles headers and cells with them.
    /// </summary>
    public enum DataGridColumnSizeMode { Fixed, Stretch, Auto }

    public class DataGridColumn : BindableObject
    {
        public static readonly BindableProperty PropertyNameProperty = Prop.Of<DataGridColumn, string>(nameof(PropertyName));
        public static readonly BindableProperty HeaderProperty = Prop.Of<DataGridColumn, object>(nameof(Header));
        public static readonly BindableProperty BindingExpressionProperty = Prop.Of<DataGridColumn, string>(nameof(BindingExpression));
        public static readonly BindableProperty CellContentTemplateProperty = Prop.Of<DataGridColumn, DataTemplate>(nameof(CellContentTemplate));
        public static readonly BindableProperty HeaderTextProperty = Prop.Of<DataGridColumn, string>(nameof(HeaderText));
        public static readonly BindableProperty IsVisibleProperty = Prop.Of<DataGridColumn, bool>(nameof(IsVisible), true);
        public static readonly BindableProperty SizeModeProperty = Prop.Of<DataGridColumn, DataGridColumnSizeMode>(nameof(SizeMode), DataGridColumnSizeMode.Stretch);
        public static readonly BindableProperty WidthProperty = Prop.Of<DataGridColumn, double>(nameof(Width));
        public static readonly BindableProperty HeaderStyleProperty = Prop.Of<DataGridColumn, DataGridColumnHeaderStyle>(nameof(HeaderStyle));
        public static readonly BindableProperty HeaderContentTemplateProperty = Prop.Of<DataGridColumn, DataTemplate>(nameof(HeaderContentTemplate));
        public static readonly BindableProperty CellDecorationStyleSelectorProperty = Prop.Of<DataGridColumn, DataGridStyleSelector>(nameof(CellDecorationStyleSelector));

        public string PropertyName { get => (string)GetValue(PropertyNameProperty); set => SetValue(PropertyNameProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public string BindingExpression { get => (string)GetValue(BindingExpressionProperty); set => SetValue(BindingExpressionProperty, value); }
        public DataTemplate CellContentTemplate { get => (DataTemplate)GetValue(CellContentTemplateProperty); set => SetValue(CellContentTemplateProperty, value); }
        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public DataGridColumnSizeMode SizeMode { get => (DataGridColumnSizeMode)GetValue(SizeModeProperty); set => SetValue(SizeModeProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public DataGridColumnHeaderStyle HeaderStyle { get => (DataGridColumnHeaderStyle)GetValue(HeaderStyleProperty); set => SetValue(HeaderStyleProperty, value); }
        public DataTemplate HeaderContentTemplate { get => (DataTemplate)GetValue(HeaderContentTemplateProperty); set => SetValue(HeaderContentTemplateProperty, value); }
        public DataGridStyleSelector CellDecorationStyleSelector { get => (DataGridStyleSelector)GetValue(CellDecorationStyleSelectorProperty); set => SetValue(CellDecorationStyleSelectorProperty, value); }

        internal object GetValueForInstance(object instance) => Prop.Read(instance, PropertyName);

        // The cell's text: the item's property, formatted.
        internal virtual string FormatValue(object item) => GetValueForInstance(item)?.ToString() ?? "";
    }

    // A column bound to a property of the row's item.
    public abstract class DataGridTypedColumn : DataGridColumn
    {
        public static readonly BindableProperty CellContentStyleProperty = Prop.Of<DataGridTypedColumn, DataGridStyle>(nameof(CellContentStyle));
        public static readonly BindableProperty CellContentFormatProperty = Prop.Of<DataGridTypedColumn, string>(nameof(CellContentFormat));

        public DataGridStyle CellContentStyle { get => (DataGridStyle)GetValue(CellContentStyleProperty); set => SetValue(CellContentStyleProperty, value); }
        public string CellContentFormat { get => (string)GetValue(CellContentFormatProperty); set => SetValue(CellContentFormatProperty, value); }

        internal override string FormatValue(object item)
        {
            var value = GetValueForInstance(item);
            return string.IsNullOrEmpty(CellContentFormat) ? value?.ToString() ?? "" : string.Format(CellContentFormat, value);
        }
    }

    public class DataGridTextColumn : DataGridTypedColumn
    {
    }

    /// <summary>
    /// Empty here, so a number shows as the typed column's formatted text with no editor of its
    /// own, unlike Telerik's numerical column, which edits through a numeric input.
    /// </summary>
    public class DataGridNumericalColumn : DataGridTypedColumn
    {
    }

    /// <summary>
    /// Empty here, so a date shows as the typed column's formatted text with no editor of its own,
    /// unlike Telerik's date column, which edits through a date picker.
    /// </summary>
    public class DataGridDateColumn : DataGridTypedColumn
    {
    }

    // A column whose cells are built from its CellContentTemplate.
    public class DataGridTemplateColumn : DataGridColumn
    {
    }

    public class DataGridStyle : BindableObject
    {
    }

    public class DataGridBorderStyle : DataGridStyle
    {
        public static readonly BindableProperty BackgroundColorProperty = Prop.Of<DataGridBorderStyle, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty BorderColorProperty = Prop.Of<DataGridBorderStyle, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Prop.Of<DataGridBorderStyle, Thickness>(nameof(BorderThickness));

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    }

    public class DataGridCellDecorationStyle : DataGridBorderStyle
    {
    }

    public class DataGridColumnHeaderStyle : DataGridStyle
    {
        public static readonly BindableProperty BackgroundColorProperty = Prop.Of<DataGridColumnHeaderStyle, Color>(nameof(BackgroundColor), Color.Default);
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    }

    // The look of a text column's cells (the application's styles give one).
    public class DataGridTextCellStyle : DataGridStyle
    {
        public static readonly BindableProperty TextColorProperty = Prop.Of<DataGridTextCellStyle, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Prop.Of<DataGridTextCellStyle, double>(nameof(FontSize), 14d);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    // Chooses a cell's style from its DataGridCellInfo.
    public class DataGridStyleSelector
    {
        public virtual DataGridStyle SelectStyle(object item, BindableObject container) => GetStyle(item);
        public virtual DataGridCellDecorationStyle GetStyle(object item) => null;
    }
}
