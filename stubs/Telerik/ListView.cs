// Stand-in for Telerik UI for Xamarin: RadListView (Telerik.XamarinForms.DataControls and .DataControls.ListView)
// with its template cell, item styles and layouts, and the load-on-demand collection (Telerik.XamarinForms.Common).
// Each item gets the view built from ItemTemplate with the item as BindingContext; a tap on an item (from the
// platform) selects it and raises ItemTapped and SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Platform;

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>
    /// Telerik's RadListView lays out and shows its items on screen, but this one only keeps item
    /// views and the selection, and it acts only on the calls the platform makes through IRowsView
    /// and SendLoadOnDemand. ItemStyle, SelectedItemStyle and LayoutDefinition are stored but
    /// change nothing here. LoadOnDemandMode is ignored, and loading happens only when
    /// SendLoadOnDemand is called while IsLoadOnDemandEnabled is true.
    /// </summary>
    public class RadListView : View, IRowsView, IRowViews
    {
        public static readonly BindableProperty ItemsSourceProperty = Prop.Of<RadListView, object>(nameof(ItemsSource), null, (l, o, n) => l.rows.SetSource(n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = Prop.Of<RadListView, DataTemplate>(nameof(ItemTemplate), null, (l, o, n) => l.rows.Rebuild());
        public static readonly BindableProperty SelectedItemProperty = Prop.Of<RadListView, object>(nameof(SelectedItem), null, (l, o, n) => l.OnSelectedItemSet(o, n), BindingMode.TwoWay);
        public static readonly BindableProperty SelectionModeProperty = Prop.Of<RadListView, SelectionMode>(nameof(SelectionMode), SelectionMode.Single);
        public static readonly BindableProperty ItemStyleProperty = Prop.Of<RadListView, ListViewItemStyle>(nameof(ItemStyle));
        public static readonly BindableProperty SelectedItemStyleProperty = Prop.Of<RadListView, ListViewItemStyle>(nameof(SelectedItemStyle));
        public static readonly BindableProperty LayoutDefinitionProperty = Prop.Of<RadListView, ListViewLayoutBase>(nameof(LayoutDefinition));
        public static readonly BindableProperty IsLoadOnDemandEnabledProperty = Prop.Of<RadListView, bool>(nameof(IsLoadOnDemandEnabled));
        public static readonly BindableProperty LoadOnDemandModeProperty = Prop.Of<RadListView, LoadOnDemandMode>(nameof(LoadOnDemandMode));

        readonly Rows rows;
        bool updatingSelection;

        public RadListView()
        {
            rows = new Rows(this, item =>
            {
                var content = ItemTemplate?.CreateContent(item, this) as Element;
                return content == null ? new List<Element>() : new List<Element> { content };
            });
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public ListViewItemStyle ItemStyle { get => (ListViewItemStyle)GetValue(ItemStyleProperty); set => SetValue(ItemStyleProperty, value); }
        public ListViewItemStyle SelectedItemStyle { get => (ListViewItemStyle)GetValue(SelectedItemStyleProperty); set => SetValue(SelectedItemStyleProperty, value); }
        public ListViewLayoutBase LayoutDefinition { get => (ListViewLayoutBase)GetValue(LayoutDefinitionProperty); set => SetValue(LayoutDefinitionProperty, value); }
        public bool IsLoadOnDemandEnabled { get => (bool)GetValue(IsLoadOnDemandEnabledProperty); set => SetValue(IsLoadOnDemandEnabledProperty, value); }
        public LoadOnDemandMode LoadOnDemandMode { get => (LoadOnDemandMode)GetValue(LoadOnDemandModeProperty); set => SetValue(LoadOnDemandModeProperty, value); }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public event EventHandler<ListViewItemTapEventArgs> ItemTapped;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnSelectedItemSet(object old, object item)
        {
            if (updatingSelection) return;
            var removed = SelectedItems.ToList();
            SelectedItems.Clear();
            if (item != null) SelectedItems.Add(item);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(item == null ? new object[0] : new[] { item }, removed));
        }

        // What the platform reads and does: the items, the texts of their views, and a user's tap.
        int IRowsView.RowCount => rows.Items.Count;

        string IRowsView.RowText(int index)
        {
            var views = rows.ViewsOf(index);
            return views.Count > 0 ? ElementText.Of(views[0]) : rows.Items[index]?.ToString() ?? "";
        }

        IEnumerable<Element> IRowViews.RowViews(int index) => rows.ViewsOf(index);

        void IRowsView.TapRow(int index)
        {
            var item = rows.Items[index];
            ItemTapped?.Invoke(this, new ListViewItemTapEventArgs(item, index));
            if (SelectionMode == SelectionMode.None) return;
            var removed = new List<object>();
            var added = new List<object>();
            if (SelectionMode == SelectionMode.Multiple && SelectedItems.Contains(item))
            {
                SelectedItems.Remove(item);
                removed.Add(item);
            }
            else
            {
                if (SelectionMode == SelectionMode.Single) { removed.AddRange(SelectedItems.Where(i => !Equals(i, item))); SelectedItems.Clear(); }
                if (!SelectedItems.Contains(item)) { SelectedItems.Add(item); added.Add(item); }
            }
            if (added.Count == 0 && removed.Count == 0) return;
            updatingSelection = true;
            try { SetValueFromRenderer(SelectedItemProperty, SelectedItems.LastOrDefault()); }
            finally { updatingSelection = false; }
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(added, removed));
        }

        // The views of the items are built again from ItemTemplate.
        public void RefreshView() => rows.Rebuild();

        // The user reached the end of the list: a load-on-demand collection brings its next items.
        public void SendLoadOnDemand()
        {
            if (IsLoadOnDemandEnabled && ItemsSource is ILoadOnDemand source) source.LoadMore();
        }
    }
}

namespace Telerik.XamarinForms.DataControls.ListView
{
    public enum SelectionMode { None, Single, Multiple }

    public class ListViewItemTapEventArgs : EventArgs
    {
        public ListViewItemTapEventArgs(object item, int itemIndex)
        {
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IEnumerable<object> addedItems, IEnumerable<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IEnumerable<object> AddedItems { get; }
        public IEnumerable<object> RemovedItems { get; }
    }

    // The cell that an item template gives: its View is what the item shows.
    [ContentProperty(nameof(View))]
    public class ListViewTemplateCell : Element
    {
        public static readonly BindableProperty ViewProperty = Prop.Of<ListViewTemplateCell, View>(nameof(View), null, (c, o, n) =>
        {
            c.RemoveLogicalChild((View)o);
            c.AddLogicalChild((View)n);
        });

        public View View { get => (View)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
    }

    public class ListViewItemStyle : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty = Prop.Of<ListViewItemStyle, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty BorderColorProperty = Prop.Of<ListViewItemStyle, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = Prop.Of<ListViewItemStyle, double>(nameof(BorderWidth));

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
    }

    public abstract class ListViewLayoutBase : BindableObject
    {
        public static readonly BindableProperty ItemLengthProperty = Prop.Of<ListViewLayoutBase, double>(nameof(ItemLength), -1d);
        public static readonly BindableProperty VerticalItemSpacingProperty = Prop.Of<ListViewLayoutBase, double>(nameof(VerticalItemSpacing));

        public double ItemLength { get => (double)GetValue(ItemLengthProperty); set => SetValue(ItemLengthProperty, value); }
        public double VerticalItemSpacing { get => (double)GetValue(VerticalItemSpacingProperty); set => SetValue(VerticalItemSpacingProperty, value); }
    }

    public class ListViewGridLayout : ListViewLayoutBase
    {
        public static readonly BindableProperty SpanCountProperty = Prop.Of<ListViewGridLayout, int>(nameof(SpanCount), 2);
        public static readonly BindableProperty HorizontalItemSpacingProperty = Prop.Of<ListViewGridLayout, double>(nameof(HorizontalItemSpacing));

        public int SpanCount { get => (int)GetValue(SpanCountProperty); set => SetValue(SpanCountProperty, value); }
        public double HorizontalItemSpacing { get => (double)GetValue(HorizontalItemSpacingProperty); set => SetValue(HorizontalItemSpacingProperty, value); }
    }
}

namespace Telerik.XamarinForms.Common
{
    interface ILoadOnDemand
    {
        void LoadMore();
    }

    // A collection that brings its items in batches from the function it was given, when the list asks for more.
    public class LoadOnDemandCollection<T> : ObservableCollection<T>, ILoadOnDemand
    {
        readonly Func<CancellationToken, IEnumerable<T>> load;

        public LoadOnDemandCollection(Func<CancellationToken, IEnumerable<T>> action) => load = action;

        void ILoadOnDemand.LoadMore()
        {
            // Telerik's collection runs its action on a background thread with a token it can
            // cancel. This stub calls the action synchronously on the caller's thread with
            // CancellationToken.None, which is never cancelled, and adds each item on that same
            // thread. A null batch adds nothing.
            var batch = load(CancellationToken.None);
            if (batch == null) return;
            foreach (var item in batch.ToList()) Add(item);
        }
    }
}
