// Stand-in for Telerik UI for Xamarin: RadDataGrid (Telerik.XamarinForms.DataGrid). It keeps its items, columns,
// styles and commands; its selection raises SelectionChanged; a tap on a row (from the platform) runs the grid's
// tap commands, the app's own ones in place of the built-in ones, and the built-in tap selects the row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataGrid.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Platform;

namespace Telerik.XamarinForms.DataGrid
{
    /// <summary>
    /// Selection, taps and the command chain work here, but no grid is painted. RowBackgroundStyle,
    /// AlternateRowBackgroundStyle and SelectionStyle are only stored, and the user sort, filter
    /// and group modes give the user no sorting, filtering or grouping. Telerik's grid paints rows
    /// with those styles and offers those actions to the user.
    /// </summary>
    public enum DataGridSelectionMode { None, Single, Multiple }
    public enum DataGridSelectionUnit { Row }
    public enum DataGridUserEditMode { None, Cell }
    public enum DataGridUserFilterMode { Auto, Disabled }
    public enum DataGridUserGroupMode { Auto, Disabled }
    public enum DataGridUserSortMode { Single }
    public enum DataGridColumnDataOperationsMode { None }

    public class DataGridSelectionChangedEventArgs : EventArgs
    {
        public DataGridSelectionChangedEventArgs(IEnumerable<object> addedItems, IEnumerable<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IEnumerable<object> AddedItems { get; }
        public IEnumerable<object> RemovedItems { get; }
    }

    // The cell that a gesture or a style selector is about: the row's item and the column.
    public class DataGridCellInfo
    {
        public DataGridCellInfo(object item, DataGridColumn column)
        {
            Item = item;
            Column = column;
        }

        public object Item { get; }
        public DataGridColumn Column { get; }
        public object Value => Column?.GetValueForInstance(Item);

        // Set once a built-in tap selected the row, so that one gesture selects once.
        internal bool Selected;
    }

    // A row of the grid: the item it shows.
    public class DataGridRow
    {
        public object Item { get; set; }
    }

    [ContentProperty(nameof(Columns))]
    public class RadDataGrid : View, IRowsView, IRowViews
    {
        public static readonly BindableProperty ItemsSourceProperty = Prop.Of<RadDataGrid, object>(nameof(ItemsSource), null, (g, o, n) => g.rows.SetSource(n as IEnumerable));
        public static readonly BindableProperty SelectedItemProperty = Prop.Of<RadDataGrid, object>(nameof(SelectedItem), null, (g, o, n) => g.OnSelectedItemSet(n), BindingMode.TwoWay);
        public static readonly BindableProperty SelectionModeProperty = Prop.Of<RadDataGrid, DataGridSelectionMode>(nameof(SelectionMode), DataGridSelectionMode.Single);
        public static readonly BindableProperty SelectionUnitProperty = Prop.Of<RadDataGrid, DataGridSelectionUnit>(nameof(SelectionUnit));
        public static readonly BindableProperty AutoGenerateColumnsProperty = Prop.Of<RadDataGrid, bool>(nameof(AutoGenerateColumns), true);
        public static readonly BindableProperty UserEditModeProperty = Prop.Of<RadDataGrid, DataGridUserEditMode>(nameof(UserEditMode));
        public static readonly BindableProperty UserFilterModeProperty = Prop.Of<RadDataGrid, DataGridUserFilterMode>(nameof(UserFilterMode));
        public static readonly BindableProperty UserGroupModeProperty = Prop.Of<RadDataGrid, DataGridUserGroupMode>(nameof(UserGroupMode));
        public static readonly BindableProperty UserSortModeProperty = Prop.Of<RadDataGrid, DataGridUserSortMode>(nameof(UserSortMode));
        public static readonly BindableProperty ColumnDataOperationsModeProperty = Prop.Of<RadDataGrid, DataGridColumnDataOperationsMode>(nameof(ColumnDataOperationsMode));
        public static readonly BindableProperty RowBackgroundStyleProperty = Prop.Of<RadDataGrid, DataGridBorderStyle>(nameof(RowBackgroundStyle));
        public static readonly BindableProperty AlternateRowBackgroundStyleProperty = Prop.Of<RadDataGrid, DataGridBorderStyle>(nameof(AlternateRowBackgroundStyle));
        public static readonly BindableProperty SelectionStyleProperty = Prop.Of<RadDataGrid, DataGridBorderStyle>(nameof(SelectionStyle));

        readonly Rows rows;
        readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        readonly List<object> selectedBefore = new List<object>();
        bool updatingSelection;

        public RadDataGrid()
        {
            rows = new Rows(this, BuildCells);
            CommandService = new DataGridCommandService(this);
            Columns.CollectionChanged += (s, e) =>
            {
                foreach (var column in Columns) SetInheritedBindingContext(column, BindingContext);
                rows.Rebuild();
            };
            Commands.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (DataGridCommand command in e.NewItems) command.Owner = this;
            };
            selectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public DataGridSelectionMode SelectionMode { get => (DataGridSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public DataGridSelectionUnit SelectionUnit { get => (DataGridSelectionUnit)GetValue(SelectionUnitProperty); set => SetValue(SelectionUnitProperty, value); }
        public bool AutoGenerateColumns { get => (bool)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public DataGridUserEditMode UserEditMode { get => (DataGridUserEditMode)GetValue(UserEditModeProperty); set => SetValue(UserEditModeProperty, value); }
        public DataGridUserFilterMode UserFilterMode { get => (DataGridUserFilterMode)GetValue(UserFilterModeProperty); set => SetValue(UserFilterModeProperty, value); }
        public DataGridUserGroupMode UserGroupMode { get => (DataGridUserGroupMode)GetValue(UserGroupModeProperty); set => SetValue(UserGroupModeProperty, value); }
        public DataGridUserSortMode UserSortMode { get => (DataGridUserSortMode)GetValue(UserSortModeProperty); set => SetValue(UserSortModeProperty, value); }
        public DataGridColumnDataOperationsMode ColumnDataOperationsMode { get => (DataGridColumnDataOperationsMode)GetValue(ColumnDataOperationsModeProperty); set => SetValue(ColumnDataOperationsModeProperty, value); }
        public DataGridBorderStyle RowBackgroundStyle { get => (DataGridBorderStyle)GetValue(RowBackgroundStyleProperty); set => SetValue(RowBackgroundStyleProperty, value); }
        public DataGridBorderStyle AlternateRowBackgroundStyle { get => (DataGridBorderStyle)GetValue(AlternateRowBackgroundStyleProperty); set => SetValue(AlternateRowBackgroundStyleProperty, value); }
        public DataGridBorderStyle SelectionStyle { get => (DataGridBorderStyle)GetValue(SelectionStyleProperty); set => SetValue(SelectionStyleProperty, value); }

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        public ObservableCollection<DataGridCommand> Commands { get; } = new ObservableCollection<DataGridCommand>();
        public ObservableCollection<object> SelectedItems => selectedItems;
        public DataGridCommandService CommandService { get; }

        public event EventHandler<DataGridSelectionChangedEventArgs> SelectionChanged;

        public void SelectItem(object item) => Select(SelectionMode == DataGridSelectionMode.Multiple ? selectedItems.Concat(new[] { item }) : new[] { item });
        void DeselectItem(object item) => Select(selectedItems.Where(i => !Equals(i, item)));
        public void DeselectAll() => Select(Enumerable.Empty<object>());

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns) SetInheritedBindingContext(column, BindingContext);
        }

        // The selection becomes the items given: one SelectionChanged tells what came and went.
        void Select(IEnumerable<object> wanted)
        {
            var list = wanted.Distinct().ToList();
            var removed = selectedItems.Where(i => !list.Contains(i)).ToList();
            var added = list.Where(i => !selectedItems.Contains(i)).ToList();
            if (added.Count == 0 && removed.Count == 0) return;
            updatingSelection = true;
            try
            {
                foreach (var item in removed) selectedItems.Remove(item);
                foreach (var item in added) selectedItems.Add(item);
            }
            finally { updatingSelection = false; }
            SelectionDone(added, removed);
        }

        void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (updatingSelection) return;
            var removed = selectedBefore.Where(i => !selectedItems.Contains(i)).ToList();
            var added = selectedItems.Where(i => !selectedBefore.Contains(i)).ToList();
            SelectionDone(added, removed);
        }

        void SelectionDone(List<object> added, List<object> removed)
        {
            selectedBefore.Clear();
            selectedBefore.AddRange(selectedItems);
            updatingSelection = true;
            try { SetValueFromRenderer(SelectedItemProperty, added.Count > 0 ? added.Last() : selectedItems.Contains(SelectedItem) ? SelectedItem : selectedItems.LastOrDefault()); }
            finally { updatingSelection = false; }
            SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs(added, removed));
        }

        void OnSelectedItemSet(object item)
        {
            if (updatingSelection) return;
            if (item == null) DeselectAll();
            else SelectItem(item);
        }

        // The built-in tap: the row is selected (in multiple selection a selected row is deselected), once per gesture.
        internal void TapSelect(DataGridCellInfo info)
        {
            if (info == null || info.Selected || SelectionMode == DataGridSelectionMode.None) return;
            info.Selected = true;
            if (SelectionMode == DataGridSelectionMode.Multiple && selectedItems.Contains(info.Item)) DeselectItem(info.Item);
            else SelectItem(info.Item);
        }

        // The columns that show: the ones given, or, when there are none and the grid makes them, one per property.
        IEnumerable<DataGridColumn> ShownColumns(object item)
        {
            if (Columns.Count > 0 || !AutoGenerateColumns || item == null) return Columns.Where(c => c.IsVisible);
            return item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => new DataGridTextColumn { PropertyName = p.Name, HeaderText = p.Name });
        }

        // A row's views: one per column with a cell template, built from it with the item as BindingContext.
        IList<Element> BuildCells(object item)
            => Columns.Where(c => c.CellContentTemplate != null)
                .Select(c => (c.CellContentTemplate.CreateContent(item, this) as Element) ?? new ContentView())
                .ToList();

        // What the platform reads and does: the rows, their cells' texts by column, and a user's taps (a double tap too).
        int IRowsView.RowCount => rows.Items.Count;

        string IRowsView.RowText(int index)
        {
            var item = rows.Items[index];
            var cells = rows.ViewsOf(index);
            var templated = Columns.Where(c => c.CellContentTemplate != null).ToList();
            return string.Join(" | ", ShownColumns(item).Select(column =>
                column.CellContentTemplate != null ? ElementText.Of(cells[templated.IndexOf(column)]) : column.FormatValue(item)));
        }

        // The views a user reaches in a row: those of the columns shown.
        IEnumerable<Element> IRowViews.RowViews(int index)
            => Columns.Where(c => c.CellContentTemplate != null).Zip(rows.ViewsOf(index), (column, view) => (column, view)).Where(p => p.column.IsVisible).Select(p => p.view);

        void IRowsView.TapRow(int index)
        {
            var info = CellInfo(index);
            foreach (var id in new[] { DataGridCommandId.CellTap, DataGridCommandId.RowTap, DataGridCommandId.ItemTap, DataGridCommandId.TapRowSelectionGesture })
                CommandService.ExecuteCommand(id, info);
        }

        public void DoubleTapRow(int index)
        {
            var info = CellInfo(index);
            CommandService.ExecuteCommand(DataGridCommandId.CellDoubleTap, info);
            // The built-in BeginEdit does nothing in this stub, so no editor opens in the cell
            // unless the app's own BeginEdit command opens one, whereas Telerik's grid puts the
            // cell into edit mode.
            if (UserEditMode != DataGridUserEditMode.None) CommandService.ExecuteCommand(DataGridCommandId.BeginEdit, new EditContext(info));
        }

        DataGridCellInfo CellInfo(int index)
        {
            var item = rows.Items[index];
            return new DataGridCellInfo(item, ShownColumns(item).FirstOrDefault());
        }
    }
}
