// Stand-in for Telerik UI for Xamarin: the pickers (Telerik.XamarinForms.Input): RadListPicker, RadDateTimePicker,
// RadComboBox, their popup settings, and RadSpinner (Telerik.XamarinForms.DataControls). They keep their items and
// selection and raise SelectionChanged when it changes. The platform picks a date with
// SetValueFromRenderer(DateProperty, ...) and an item through IRowsView (TapRow selects the row, as the user's pick).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform;

namespace Telerik.XamarinForms.Input
{
    /// <summary>
    /// The Telerik pickers open a popup or drop-down for the user to choose from, but these
    /// controls show nothing. Their border, placeholder, label styles and popup settings are stored
    /// but used by no code here, and a choice arrives only through SetValueFromRenderer or
    /// IRowsView.TapRow.
    /// </summary>
    public class PickerContentView : View
    {
        public static readonly BindableProperty BorderColorProperty = Prop.Of<PickerContentView, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Prop.Of<PickerContentView, Thickness>(nameof(BorderThickness));
        public static readonly BindableProperty CornerRadiusProperty = Prop.Of<PickerContentView, Thickness>(nameof(CornerRadius));

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public class PickerPopupSelectorSettings : BindableObject
    {
        public static readonly BindableProperty HeaderLabelTextProperty = Prop.Of<PickerPopupSelectorSettings, string>(nameof(HeaderLabelText));
        public static readonly BindableProperty HeaderStyleProperty = Prop.Of<PickerPopupSelectorSettings, Style>(nameof(HeaderStyle));
        public static readonly BindableProperty HeaderLabelStyleProperty = Prop.Of<PickerPopupSelectorSettings, Style>(nameof(HeaderLabelStyle));
        public static readonly BindableProperty PopupViewStyleProperty = Prop.Of<PickerPopupSelectorSettings, Style>(nameof(PopupViewStyle));
        public static readonly BindableProperty AcceptButtonStyleProperty = Prop.Of<PickerPopupSelectorSettings, Style>(nameof(AcceptButtonStyle));
        public static readonly BindableProperty CancelButtonStyleProperty = Prop.Of<PickerPopupSelectorSettings, Style>(nameof(CancelButtonStyle));

        public string HeaderLabelText { get => (string)GetValue(HeaderLabelTextProperty); set => SetValue(HeaderLabelTextProperty, value); }
        public Style HeaderStyle { get => (Style)GetValue(HeaderStyleProperty); set => SetValue(HeaderStyleProperty, value); }
        public Style HeaderLabelStyle { get => (Style)GetValue(HeaderLabelStyleProperty); set => SetValue(HeaderLabelStyleProperty, value); }
        public Style PopupViewStyle { get => (Style)GetValue(PopupViewStyleProperty); set => SetValue(PopupViewStyleProperty, value); }
        public Style AcceptButtonStyle { get => (Style)GetValue(AcceptButtonStyleProperty); set => SetValue(AcceptButtonStyleProperty, value); }
        public Style CancelButtonStyle { get => (Style)GetValue(CancelButtonStyleProperty); set => SetValue(CancelButtonStyleProperty, value); }
    }

    public class RadPickerBase : PickerContentView
    {
        public static readonly BindableProperty PlaceholderProperty = Prop.Of<RadPickerBase, string>(nameof(Placeholder));
        public static readonly BindableProperty SelectorSettingsProperty = Prop.Of<RadPickerBase, PickerPopupSelectorSettings>(nameof(SelectorSettings));
        public static readonly BindableProperty DisplayLabelStyleProperty = Prop.Of<RadPickerBase, Style>(nameof(DisplayLabelStyle));
        public static readonly BindableProperty PlaceholderLabelStyleProperty = Prop.Of<RadPickerBase, Style>(nameof(PlaceholderLabelStyle));

        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public PickerPopupSelectorSettings SelectorSettings { get => (PickerPopupSelectorSettings)GetValue(SelectorSettingsProperty); set => SetValue(SelectorSettingsProperty, value); }
        public Style DisplayLabelStyle { get => (Style)GetValue(DisplayLabelStyleProperty); set => SetValue(DisplayLabelStyleProperty, value); }
        public Style PlaceholderLabelStyle { get => (Style)GetValue(PlaceholderLabelStyleProperty); set => SetValue(PlaceholderLabelStyleProperty, value); }

        public event EventHandler SelectionChanged;

        protected void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public class RadListPicker : RadPickerBase, IRowsView
    {
        public static readonly BindableProperty ItemsSourceProperty = Prop.Of<RadListPicker, IList>(nameof(ItemsSource));
        public static readonly BindableProperty SelectedItemProperty = Prop.Of<RadListPicker, object>(nameof(SelectedItem), null, (p, o, n) => p.OnSelectionChanged(), BindingMode.TwoWay);
        public static readonly BindableProperty DisplayMemberPathProperty = Prop.Of<RadListPicker, string>(nameof(DisplayMemberPath));
        public static readonly BindableProperty ItemTemplateProperty = Prop.Of<RadListPicker, DataTemplate>(nameof(ItemTemplate));
        public static readonly BindableProperty ItemStyleProperty = Prop.Of<RadListPicker, Style>(nameof(ItemStyle));
        public static readonly BindableProperty SelectedItemStyleProperty = Prop.Of<RadListPicker, Style>(nameof(SelectedItemStyle));
        public static readonly BindableProperty SelectionHighlightStyleProperty = Prop.Of<RadListPicker, Style>(nameof(SelectionHighlightStyle));

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public Style ItemStyle { get => (Style)GetValue(ItemStyleProperty); set => SetValue(ItemStyleProperty, value); }
        public Style SelectedItemStyle { get => (Style)GetValue(SelectedItemStyleProperty); set => SetValue(SelectedItemStyleProperty, value); }
        public Style SelectionHighlightStyle { get => (Style)GetValue(SelectionHighlightStyleProperty); set => SetValue(SelectionHighlightStyleProperty, value); }

        int IRowsView.RowCount => PickerItems.Of(ItemsSource).Count;
        string IRowsView.RowText(int index) => PickerItems.Text(PickerItems.Of(ItemsSource)[index], DisplayMemberPath, ItemTemplate, this);
        void IRowsView.TapRow(int index) => SetValueFromRenderer(SelectedItemProperty, PickerItems.Of(ItemsSource)[index]);
    }

    public class RadMultiSpinnerPickerBase : RadPickerBase
    {
        public static readonly BindableProperty SpinnerFormatProperty = Prop.Of<RadMultiSpinnerPickerBase, string>(nameof(SpinnerFormat));
        public static readonly BindableProperty DisplayStringFormatProperty = Prop.Of<RadMultiSpinnerPickerBase, string>(nameof(DisplayStringFormat));

        public string SpinnerFormat { get => (string)GetValue(SpinnerFormatProperty); set => SetValue(SpinnerFormatProperty, value); }
        public string DisplayStringFormat { get => (string)GetValue(DisplayStringFormatProperty); set => SetValue(DisplayStringFormatProperty, value); }
    }

    // A date and time; every change of Date raises SelectionChanged.
    public class RadDateTimePicker : RadMultiSpinnerPickerBase
    {
        public static readonly BindableProperty DateProperty = Prop.Of<RadDateTimePicker, DateTime?>(nameof(Date), null, (p, o, n) => p.OnSelectionChanged(), BindingMode.TwoWay);
        public static readonly BindableProperty MinimumDateProperty = Prop.Of<RadDateTimePicker, DateTime>(nameof(MinimumDate), DateTime.MinValue);
        public static readonly BindableProperty MaximumDateProperty = Prop.Of<RadDateTimePicker, DateTime>(nameof(MaximumDate), DateTime.MaxValue);

        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
    }

    /// <summary>
    /// Only Single exists in this stub, while Telerik's ComboBoxSelectionMode also has Multiple. So
    /// this combo box never holds more than one selected item.
    /// </summary>
    public enum ComboBoxSelectionMode { Single }

    public class ComboBoxSelectionChangedEventArgs : EventArgs
    {
        public ComboBoxSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    public delegate void ComboBoxSelectionChangedEventHandler(RadComboBox sender, ComboBoxSelectionChangedEventArgs e);

    // SelectedItem and SelectedIndex follow each other; a change raises SelectionChanged with the item that came and went.
    // New items leave an item already chosen as it is (Incidencia's filters give their combos new lists after a choice).
    public class RadComboBox : View, IRowsView
    {
        public static readonly BindableProperty ItemsSourceProperty = Prop.Of<RadComboBox, IEnumerable>(nameof(ItemsSource), null, (c, o, n) =>
        {
            if (c.SelectedItem == null) c.OnSelectedIndexChanged(c.SelectedIndex);
        });
        public static readonly BindableProperty SelectedItemProperty = Prop.Of<RadComboBox, object>(nameof(SelectedItem), null, (c, o, n) => c.OnSelectedItemChanged(o, n), BindingMode.TwoWay);
        public static readonly BindableProperty SelectedIndexProperty = Prop.Of<RadComboBox, int>(nameof(SelectedIndex), -1, (c, o, n) => c.OnSelectedIndexChanged((int)n), BindingMode.TwoWay);
        public static readonly BindableProperty DisplayMemberPathProperty = Prop.Of<RadComboBox, string>(nameof(DisplayMemberPath));
        public static readonly BindableProperty ItemTemplateProperty = Prop.Of<RadComboBox, DataTemplate>(nameof(ItemTemplate));
        public static readonly BindableProperty SelectedItemTemplateProperty = Prop.Of<RadComboBox, DataTemplate>(nameof(SelectedItemTemplate));
        public static readonly BindableProperty SelectionModeProperty = Prop.Of<RadComboBox, ComboBoxSelectionMode>(nameof(SelectionMode));
        public static readonly BindableProperty IsClearButtonVisibleProperty = Prop.Of<RadComboBox, bool>(nameof(IsClearButtonVisible), true);
        public static readonly BindableProperty DropDownBackgroundColorProperty = Prop.Of<RadComboBox, Color>(nameof(DropDownBackgroundColor), Color.Default);

        bool syncing;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }
        public ComboBoxSelectionMode SelectionMode { get => (ComboBoxSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool IsClearButtonVisible { get => (bool)GetValue(IsClearButtonVisibleProperty); set => SetValue(IsClearButtonVisibleProperty, value); }
        public Color DropDownBackgroundColor { get => (Color)GetValue(DropDownBackgroundColorProperty); set => SetValue(DropDownBackgroundColorProperty, value); }

        public event ComboBoxSelectionChangedEventHandler SelectionChanged;

        // The item at SelectedIndex (again when the items come after the index and nothing is chosen).
        void OnSelectedIndexChanged(int index)
        {
            if (syncing) return;
            var items = PickerItems.Of(ItemsSource);
            syncing = true;
            try { SetValueFromRenderer(SelectedItemProperty, index >= 0 && index < items.Count ? items[index] : null); }
            finally { syncing = false; }
        }

        void OnSelectedItemChanged(object old, object item)
        {
            if (!syncing)
            {
                syncing = true;
                try { SetValueFromRenderer(SelectedIndexProperty, PickerItems.Of(ItemsSource).IndexOf(item)); }
                finally { syncing = false; }
            }
            SelectionChanged?.Invoke(this, new ComboBoxSelectionChangedEventArgs(
                item == null ? new List<object>() : new List<object> { item }, old == null ? new List<object>() : new List<object> { old }));
        }

        int IRowsView.RowCount => PickerItems.Of(ItemsSource).Count;
        string IRowsView.RowText(int index) => PickerItems.Text(PickerItems.Of(ItemsSource)[index], DisplayMemberPath, ItemTemplate, this);
        void IRowsView.TapRow(int index) => SetValueFromRenderer(SelectedItemProperty, PickerItems.Of(ItemsSource)[index]);
    }

    static class PickerItems
    {
        internal static List<object> Of(IEnumerable source) => source?.Cast<object>().ToList() ?? new List<object>();

        // What a row of the drop-down shows: the member at DisplayMemberPath, the texts of the item's template, or the item.
        internal static string Text(object item, string path, DataTemplate template, BindableObject container)
        {
            if (!string.IsNullOrEmpty(path)) return Prop.Read(item, path)?.ToString() ?? "";
            if (template?.CreateContent(item, container) is Element view) return ElementText.Of(view);
            return item?.ToString() ?? "";
        }
    }
}

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>
    /// This stub has only the two item styles. Telerik's RadSpinner also has its own items and
    /// selected item, which are absent here.
    /// </summary>
    public class RadSpinner : View
    {
        public static readonly BindableProperty ItemStyleProperty = Prop.Of<RadSpinner, Style>(nameof(ItemStyle));
        public static readonly BindableProperty SelectedItemStyleProperty = Prop.Of<RadSpinner, Style>(nameof(SelectedItemStyle));

        public Style ItemStyle { get => (Style)GetValue(ItemStyleProperty); set => SetValue(ItemStyleProperty, value); }
        public Style SelectedItemStyle { get => (Style)GetValue(SelectedItemStyleProperty); set => SetValue(SelectedItemStyleProperty, value); }
    }

    // One item of a spinner, as its styles see it.
    public class SpinnerItemView : Telerik.XamarinForms.Primitives.RadBorder
    {
        public static readonly BindableProperty TextColorProperty = Prop.Of<SpinnerItemView, Color>(nameof(TextColor), Color.Default);
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }
}
