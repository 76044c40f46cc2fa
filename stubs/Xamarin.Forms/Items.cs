// Stand-in for Xamarin.Forms: ItemsView and CollectionView with their layouts. The view builds one item view per item
// of ItemsSource from ItemTemplate (the item as its BindingContext, parented to the list so that resources and
// bindings resolve) and keeps them in step with an INotifyCollectionChanged source. The platform reads and taps the
// rows through IRowsView; scrolling raises Scrolled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Platform;

namespace Xamarin.Forms
{
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum ItemsUpdatingScrollMode { KeepItemsInView, KeepScrollOffset, KeepLastItemInView }

    public abstract class ItemsLayout : BindableObject
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ItemsLayoutOrientation), typeof(ItemsLayout), ItemsLayoutOrientation.Vertical);

        protected ItemsLayout(ItemsLayoutOrientation orientation) => Orientation = orientation;

        public ItemsLayoutOrientation Orientation { get => (ItemsLayoutOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public static readonly BindableProperty SpanProperty = BindableProperty.Create(nameof(Span), typeof(int), typeof(GridItemsLayout), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty VerticalItemSpacingProperty = BindableProperty.Create(nameof(VerticalItemSpacing), typeof(double), typeof(GridItemsLayout), 0d);
        public static readonly BindableProperty HorizontalItemSpacingProperty = BindableProperty.Create(nameof(HorizontalItemSpacing), typeof(double), typeof(GridItemsLayout), 0d);

        public GridItemsLayout() : base(ItemsLayoutOrientation.Vertical) { }
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) => Span = span;

        public int Span { get => (int)GetValue(SpanProperty); set => SetValue(SpanProperty, value); }
        public double VerticalItemSpacing { get => (double)GetValue(VerticalItemSpacingProperty); set => SetValue(VerticalItemSpacingProperty, value); }
        public double HorizontalItemSpacing { get => (double)GetValue(HorizontalItemSpacingProperty); set => SetValue(HorizontalItemSpacingProperty, value); }
    }

    /// <summary>
    /// Only FirstVisibleItemIndex is set here. The Xamarin.Forms arguments also carry the scroll
    /// deltas and offsets and the center and last visible item indexes.
    /// </summary>
    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public int FirstVisibleItemIndex { get; set; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public abstract class ItemsView : View, IRowsView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty ItemsUpdatingScrollModeProperty = BindableProperty.Create(nameof(ItemsUpdatingScrollMode), typeof(ItemsUpdatingScrollMode), typeof(ItemsView), ItemsUpdatingScrollMode.KeepItemsInView);

        readonly List<Element> rows = new List<Element>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ItemsUpdatingScrollMode ItemsUpdatingScrollMode { get => (ItemsUpdatingScrollMode)GetValue(ItemsUpdatingScrollModeProperty); set => SetValue(ItemsUpdatingScrollModeProperty, value); }

        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotifier) oldNotifier.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newNotifier) newNotifier.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        // A change made on another thread reaches the UI loop later, when the source may have changed again: the rows are
        // then built anew from what the source holds.
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(Rebuild);
            else Apply(e);
        }

        void Apply(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 && e.NewStartingIndex <= rows.Count:
                    int at = e.NewStartingIndex;
                    foreach (var item in e.NewItems) rows.Insert(at++, Realize(item));
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= rows.Count:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveLogicalChild(rows[e.OldStartingIndex]);
                        rows.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                default:
                    Rebuild();
                    return;
            }
        }

        void Rebuild()
        {
            foreach (var row in rows) RemoveLogicalChild(row);
            rows.Clear();
            if (ItemsSource != null)
                foreach (var item in ItemsSource.Cast<object>().ToList()) rows.Add(Realize(item));
        }

        // The item's view: its template's content, or a label with the item's text.
        Element Realize(object item)
        {
            var template = ItemTemplate;
            var view = template != null ? template.CreateContent(item, this) as Element : new Label { Text = item?.ToString(), BindingContext = item };
            AddLogicalChild(view);
            return view;
        }

        /// <summary>
        /// This stub ignores groupIndex, position and animate, drops an index outside the rows and
        /// raises Scrolled itself. In Xamarin.Forms, ScrollTo raises ScrollToRequested for the
        /// renderer to act on.
        /// </summary>
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
            if (index < 0 || index >= rows.Count) return;
            SendScrolled(index);
        }

        // The list now shows its rows from the one given: Scrolled tells which rows are visible.
        public void SendScrolled(int firstVisibleItemIndex)
            => Scrolled?.Invoke(this, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = firstVisibleItemIndex });

        int IRowsView.RowCount => rows.Count;

        // The view built for a row (the platform finds what the user taps inside it).
        public Element RowView(int index) => rows[index];

        string IRowsView.RowText(int index) => ElementText.Of(rows[index]);

        // A tap on a row reaches the tap gestures of its view: the row's own, else the first view inside it that has one.
        void IRowsView.TapRow(int index)
        {
            var view = rows[index];
            var target = new[] { view }.Concat(view.Descendants()).OfType<View>()
                .FirstOrDefault(v => v.IsVisible && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            if (target == null) return;
            foreach (var tap in target.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(target);
        }
    }

    public class CollectionView : ItemsView
    {
        /// <summary>
        /// Xamarin.Forms defaults this to a vertical LinearItemsLayout. This stub gives a vertical
        /// GridItemsLayout with a span of 1.
        /// </summary>
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(ItemsLayout), typeof(CollectionView), null,
            defaultValueCreator: b => new GridItemsLayout(ItemsLayoutOrientation.Vertical));
        public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Create(nameof(ItemSizingStrategy), typeof(ItemSizingStrategy), typeof(CollectionView), ItemSizingStrategy.MeasureAllItems);

        public ItemsLayout ItemsLayout { get => (ItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty); set => SetValue(ItemSizingStrategyProperty, value); }
    }
}
