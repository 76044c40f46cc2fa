// Stand-in for Xamarin.Forms: the concrete layouts (Grid with its row and column definitions, StackLayout,
// AbsoluteLayout, FlexLayout, ScrollView, Frame). They keep their children and the attached values that place them
// (Grid.Row/Column/RowSpan/ColumnSpan, AbsoluteLayout bounds and flags); nothing is measured or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public RowDefinition() { }
        public RowDefinition(GridLength height) => Height = height;

        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) => Width = width;

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    // The definitions of a grid; they take the grid's BindingContext, as its children do.
    public class DefinitionCollection<T> : ObservableCollection<T> where T : BindableObject
    {
        internal object Context;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            BindableObject.SetInheritedBindingContext(item, Context);
        }
    }

    [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }

    [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    // "Auto,*,2*,40" as XAML writes the definitions of a grid.
    public class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var rows = new RowDefinitionCollection();
            // A null value fails here with a NullReferenceException from Split, unlike the
            // Xamarin.Forms converter, which throws InvalidOperationException when given null.
            foreach (var part in value.Split(','))
                rows.Add(new RowDefinition((GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(part)));
            return rows;
        }
    }

    public class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var columns = new ColumnDefinitionCollection();
            // As with rows, a null value gives a NullReferenceException from Split here, where
            // Xamarin.Forms throws InvalidOperationException.
            foreach (var part in value.Split(','))
                columns.Add(new ColumnDefinition((GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(part)));
            return columns;
        }
    }

    // A layout's children as a list, for the layouts that add their own ways of adding a child.
    abstract class ChildList : IList<View>
    {
        protected readonly IList<View> inner;
        protected ChildList(IList<View> inner) => this.inner = inner;

        public View this[int index] { get => inner[index]; set => inner[index] = value; }
        public int Count => inner.Count;
        public bool IsReadOnly => false;
        public void Add(View item) => inner.Add(item);
        public void Clear() => inner.Clear();
        public bool Contains(View item) => inner.Contains(item);
        public void CopyTo(View[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
        public IEnumerator<View> GetEnumerator() => inner.GetEnumerator();
        public int IndexOf(View item) => inner.IndexOf(item);
        public void Insert(int index, View item) => inner.Insert(index, item);
        public bool Remove(View item) => inner.Remove(item);
        public void RemoveAt(int index) => inner.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Only the left-and-top Add is declared here; the Xamarin.Forms IGridList also has an Add that
    /// takes right and bottom bounds, plus AddHorizontal and AddVertical.
    /// </summary>
    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((Grid)b).Adopt((RowDefinitionCollection)n), defaultValueCreator: b => ((Grid)b).Adopt(new RowDefinitionCollection()));
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((Grid)b).Adopt((ColumnDefinitionCollection)n), defaultValueCreator: b => ((Grid)b).Adopt(new ColumnDefinitionCollection()));

        readonly GridChildren children;

        public Grid() => children = new GridChildren(base.Children);

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public new IGridList<View> Children => children;
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }

        T Adopt<T>(T definitions) where T : IList
        {
            if (definitions is DefinitionCollection<RowDefinition> rows) rows.Context = BindingContext;
            if (definitions is DefinitionCollection<ColumnDefinition> columns) columns.Context = BindingContext;
            if (definitions != null) foreach (BindableObject d in definitions) SetInheritedBindingContext(d, BindingContext);
            return definitions;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Adopt(RowDefinitions);
            Adopt(ColumnDefinitions);
        }

        // The children of a grid, with the ways to add a child in its cell.
        sealed class GridChildren : ChildList, IGridList<View>
        {
            public GridChildren(IList<View> inner) : base(inner) { }

            /// <summary>
            /// Xamarin.Forms rejects a negative left or top with ArgumentOutOfRangeException and
            /// also resets the row and column spans to 1. This stub does neither: it leaves
            /// negative values to the attached properties' validation and keeps any span the view
            /// already has.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                inner.Add(view);
            }

        }
    }

    public enum StackOrientation { Vertical, Horizontal }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = XProportional | YProportional, SizeProportional = WidthProportional | HeightProportional,
        All = PositionProportional | SizeProportional
    }

    /// <summary>
    /// Only the bounds-and-flags Add is declared here; the Xamarin.Forms IAbsoluteList also has
    /// Add(View, Point), which places a child at a position.
    /// </summary>
    public interface IAbsoluteList<T> : IList<T> where T : View
    {
        void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
    }

    public class AbsoluteLayout : Layout<View>
    {
        // A width or height that the child's own size gives.
        public static double AutoSize => -1;

        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout),
            new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        readonly AbsoluteChildren children;

        public AbsoluteLayout() => children = new AbsoluteChildren(base.Children);

        public new IAbsoluteList<View> Children => children;

        // The children of an absolute layout, with the way to add a child at its bounds.
        sealed class AbsoluteChildren : ChildList, IAbsoluteList<View>
        {
            public AbsoluteChildren(IList<View> inner) : base(inner) { }

            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                inner.Add(view);
            }

        }
    }

    public enum FlexDirection { Row, RowReverse, Column, ColumnReverse }
    public enum FlexWrap { NoWrap, Wrap, Reverse }
    public enum FlexJustify { Start = 1, Center, End, SpaceBetween, SpaceAround, SpaceEvenly }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(FlexDirection), typeof(FlexLayout), FlexDirection.Row);
        public static readonly BindableProperty WrapProperty = BindableProperty.Create(nameof(Wrap), typeof(FlexWrap), typeof(FlexLayout), FlexWrap.NoWrap);
        public static readonly BindableProperty JustifyContentProperty = BindableProperty.Create(nameof(JustifyContent), typeof(FlexJustify), typeof(FlexLayout), FlexJustify.Start);

        public FlexDirection Direction { get => (FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public FlexWrap Wrap { get => (FlexWrap)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }
        public FlexJustify JustifyContent { get => (FlexJustify)GetValue(JustifyContentProperty); set => SetValue(JustifyContentProperty, value); }
    }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) =>
            {
                var view = (ScrollView)b;
                view.RemoveLogicalChild((View)o);
                view.AddLogicalChild((View)n);
            });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public event EventHandler<ScrolledEventArgs> Scrolled;

        // The user scrolls the content to the offsets given.
        public void SendScrolled(double x, double y) => Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

        public Frame() => Padding = new Thickness(20);

        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
