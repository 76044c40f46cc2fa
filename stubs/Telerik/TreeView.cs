// Stand-in for Telerik UI for Xamarin: RadTreeView (Telerik.XamarinForms.DataControls and .DataControls.TreeView).
// Each item is shown through its descriptor's template with a node (the item, its level, whether it is expanded or a
// leaf) as BindingContext; the shown rows are the top items and the children of the expanded ones. A tap on a row
// (from the platform) expands or collapses it and raises ItemTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.TreeView;
using Xamarin.Forms;
using Xamarin.Forms.Platform;

namespace Telerik.XamarinForms.DataControls
{
    public class TreeViewDescriptor : BindableObject
    {
        public static readonly BindableProperty TargetTypeProperty = Prop.Of<TreeViewDescriptor, Type>(nameof(TargetType));
        public static readonly BindableProperty ItemsSourcePathProperty = Prop.Of<TreeViewDescriptor, string>(nameof(ItemsSourcePath));
        public static readonly BindableProperty ItemTemplateProperty = Prop.Of<TreeViewDescriptor, DataTemplate>(nameof(ItemTemplate));

        public Type TargetType { get => (Type)GetValue(TargetTypeProperty); set => SetValue(TargetTypeProperty, value); }
        public string ItemsSourcePath { get => (string)GetValue(ItemsSourcePathProperty); set => SetValue(ItemsSourcePathProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    }

    public class RadTreeView : View, IRowsView
    {
        public static readonly BindableProperty ItemsSourceProperty = Prop.Of<RadTreeView, IEnumerable>(nameof(ItemsSource), null, (t, o, n) => t.Show());

        readonly List<(TreeViewDataItem node, Element view)> rows = new List<(TreeViewDataItem, Element)>();
        readonly Dictionary<object, TreeViewDataItem> nodes = new Dictionary<object, TreeViewDataItem>();

        public RadTreeView() => Descriptors.CollectionChanged += (s, e) => Show();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ObservableCollection<TreeViewDescriptor> Descriptors { get; } = new ObservableCollection<TreeViewDescriptor>();

        public event EventHandler<TreeViewItemEventArgs> ItemTapped;

        TreeViewDescriptor DescriptorOf(object item)
            => Descriptors.FirstOrDefault(d => d.TargetType?.IsInstanceOfType(item) == true) ?? Descriptors.FirstOrDefault();

        IEnumerable<object> ChildrenOf(object item)
            => (Prop.Read(item, DescriptorOf(item)?.ItemsSourcePath) as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

        // Builds the shown rows again: the top items and, below each expanded one, its children.
        void Show()
        {
            foreach (var row in rows) RemoveLogicalChild(row.view);
            rows.Clear();
            void Add(IEnumerable<object> items, int level)
            {
                foreach (var item in items.ToList())
                {
                    if (!nodes.TryGetValue(item, out var node)) nodes[item] = node = new TreeViewDataItem(item);
                    node.Level = level;
                    node.IsLeaf = !string.IsNullOrEmpty(DescriptorOf(item)?.ItemsSourcePath) ? !ChildrenOf(item).Any() : true;
                    var view = (DescriptorOf(item)?.ItemTemplate?.CreateContent(node, this) as Element) ?? new Label { Text = item?.ToString() };
                    AddLogicalChild(view);
                    rows.Add((node, view));
                    if (node.IsExpanded) Add(ChildrenOf(item), level + 1);
                }
            }
            Add(ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>(), 0);
        }

        int IRowsView.RowCount => rows.Count;

        string IRowsView.RowText(int index) => ElementText.Of(rows[index].view);

        void IRowsView.TapRow(int index)
        {
            var node = rows[index].node;
            if (!node.IsLeaf)
            {
                node.IsExpanded = !node.IsExpanded;
                Show();
            }
            ItemTapped?.Invoke(this, new TreeViewItemEventArgs(node.Item));
        }
    }
}

namespace Telerik.XamarinForms.DataControls.TreeView
{
    public class TreeViewItemEventArgs : EventArgs
    {
        public TreeViewItemEventArgs(object item) => Item = item;
        public object Item { get; }
    }

    // What an item's template binds to: the item and its place in the tree.
    public class TreeViewDataItem : INotifyPropertyChanged
    {
        int level;
        bool isExpanded, isLeaf;

        internal TreeViewDataItem(object item) => Item = item;

        public object Item { get; }
        public int Level { get => level; internal set => Set(ref level, value, nameof(Level)); }
        public bool IsExpanded { get => isExpanded; set => Set(ref isExpanded, value, nameof(IsExpanded)); }
        public bool IsLeaf { get => isLeaf; internal set => Set(ref isLeaf, value, nameof(IsLeaf)); }
        /// <summary>
        /// Load on demand is not modelled in this stub: both flags are fixed at false, so a
        /// template bound to them never sees a node that loads its children on demand, which
        /// Telerik's tree view supports.
        /// </summary>
        public bool IsLoadOnDemandEnabled => false;
        public bool IsLoading => false;

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T field, T value, string name)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// In this stub the indicator only stores the four flags and draws nothing from them, whereas
    /// Telerik's indicator shows an expand or collapse glyph that follows the node's state.
    /// </summary>
    public class ExpandCollapseIndicator : Label
    {
        public static readonly BindableProperty IsExpandedProperty = Prop.Of<ExpandCollapseIndicator, bool>(nameof(IsExpanded));
        public static readonly BindableProperty IsLeafProperty = Prop.Of<ExpandCollapseIndicator, bool>(nameof(IsLeaf));
        public static readonly BindableProperty IsLoadOnDemandEnabledProperty = Prop.Of<ExpandCollapseIndicator, bool>(nameof(IsLoadOnDemandEnabled));
        public static readonly BindableProperty IsLoadingProperty = Prop.Of<ExpandCollapseIndicator, bool>(nameof(IsLoading));

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public bool IsLeaf { get => (bool)GetValue(IsLeafProperty); set => SetValue(IsLeafProperty, value); }
        public bool IsLoadOnDemandEnabled { get => (bool)GetValue(IsLoadOnDemandEnabledProperty); set => SetValue(IsLoadOnDemandEnabledProperty, value); }
        public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }
    }

    public class ItemText : Label
    {
    }

    // A node's level as its indentation.
    public class LevelToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => new Thickness(System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture) * 20, 0, 0, 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
