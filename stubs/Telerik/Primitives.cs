// Stand-in for Telerik UI for Xamarin: the primitives (Telerik.XamarinForms.Primitives): RadBorder, RadPopup (also
// hung on a view through the attached RadPopup.Popup), RadSideDrawer, RadTabView, RadCheckBox and SvgImage. They keep their content
// as logical children, so that it takes their BindingContext and its page's names; nothing is drawn (the platform
// shows a popup's content while IsOpen).
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Primitives.SideDrawer;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public enum PlacementMode { Center, Absolute }

    public class RadBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = Prop.Of<RadBorder, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Prop.Of<RadBorder, Thickness>(nameof(BorderThickness));
        public static readonly BindableProperty CornerRadiusProperty = Prop.Of<RadBorder, Thickness>(nameof(CornerRadius));

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    // The popups' base: its IsOpen is the popup's.
    public abstract class PopupBase : View
    {
        public static BindableProperty IsOpenProperty => RadPopup.IsOpenProperty;
    }

    [ContentProperty(nameof(Content))]
    public class RadPopup : View
    {
        public static readonly BindableProperty ContentProperty = Prop.Of<RadPopup, View>(nameof(Content), null, (p, o, n) =>
        {
            p.RemoveLogicalChild((View)o);
            p.AddLogicalChild((View)n);
        });
        public static readonly BindableProperty IsOpenProperty = Prop.Of<RadPopup, bool>(nameof(IsOpen), false, (p, o, n) => p.OnIsOpenChanged((bool)n), BindingMode.TwoWay);
        public static readonly BindableProperty IsModalProperty = Prop.Of<RadPopup, bool>(nameof(IsModal));
        public static readonly BindableProperty OutsideBackgroundColorProperty = Prop.Of<RadPopup, Color>(nameof(OutsideBackgroundColor), Color.Default);
        public static readonly BindableProperty PlacementProperty = Prop.Of<RadPopup, PlacementMode>(nameof(Placement));
        public static readonly BindableProperty HorizontalOffsetProperty = Prop.Of<RadPopup, double>(nameof(HorizontalOffset));
        public static readonly BindableProperty VerticalOffsetProperty = Prop.Of<RadPopup, double>(nameof(VerticalOffset));
        public static readonly BindableProperty ClosedCommandProperty = Prop.Of<RadPopup, ICommand>(nameof(ClosedCommand));
        public static readonly BindableProperty CommandParameterProperty = Prop.Of<RadPopup, object>(nameof(CommandParameter));

        // The popup that a view carries: it becomes the view's logical child.
        public static readonly BindableProperty PopupProperty = BindableProperty.CreateAttached("Popup", typeof(RadPopup), typeof(RadPopup), null,
            propertyChanged: (b, o, n) =>
            {
                if (!(b is Element host)) return;
                host.RemoveLogicalChild((RadPopup)o);
                host.AddLogicalChild((RadPopup)n);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public bool IsModal { get => (bool)GetValue(IsModalProperty); set => SetValue(IsModalProperty, value); }
        public Color OutsideBackgroundColor { get => (Color)GetValue(OutsideBackgroundColorProperty); set => SetValue(OutsideBackgroundColorProperty, value); }
        public PlacementMode Placement { get => (PlacementMode)GetValue(PlacementProperty); set => SetValue(PlacementProperty, value); }
        public double HorizontalOffset { get => (double)GetValue(HorizontalOffsetProperty); set => SetValue(HorizontalOffsetProperty, value); }
        public double VerticalOffset { get => (double)GetValue(VerticalOffsetProperty); set => SetValue(VerticalOffsetProperty, value); }
        public ICommand ClosedCommand { get => (ICommand)GetValue(ClosedCommandProperty); set => SetValue(ClosedCommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        void OnIsOpenChanged(bool open)
        {
            if (open || ClosedCommand == null || !ClosedCommand.CanExecute(CommandParameter)) return;
            ClosedCommand.Execute(CommandParameter);
        }
    }

    [ContentProperty(nameof(MainContent))]
    public class RadSideDrawer : View
    {
        public static readonly BindableProperty MainContentProperty = Prop.Of<RadSideDrawer, View>(nameof(MainContent), null, (d, o, n) => d.Replace((View)o, (View)n));
        public static readonly BindableProperty DrawerContentProperty = Prop.Of<RadSideDrawer, View>(nameof(DrawerContent), null, (d, o, n) => d.Replace((View)o, (View)n));
        public static readonly BindableProperty IsOpenProperty = Prop.Of<RadSideDrawer, bool>(nameof(IsOpen), false, null, BindingMode.TwoWay);
        public static readonly BindableProperty DrawerLengthProperty = Prop.Of<RadSideDrawer, double>(nameof(DrawerLength));
        public static readonly BindableProperty DrawerLocationProperty = Prop.Of<RadSideDrawer, SideDrawerLocation>(nameof(DrawerLocation));

        public View MainContent { get => (View)GetValue(MainContentProperty); set => SetValue(MainContentProperty, value); }
        public View DrawerContent { get => (View)GetValue(DrawerContentProperty); set => SetValue(DrawerContentProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public double DrawerLength { get => (double)GetValue(DrawerLengthProperty); set => SetValue(DrawerLengthProperty, value); }
        public SideDrawerLocation DrawerLocation { get => (SideDrawerLocation)GetValue(DrawerLocationProperty); set => SetValue(DrawerLocationProperty, value); }

        void Replace(View old, View now)
        {
            RemoveLogicalChild(old);
            AddLogicalChild(now);
        }
    }

    // An SVG picture, kept by its address and colour.
    public class SvgImage : View
    {
        public static readonly BindableProperty UriProperty = Prop.Of<SvgImage, string>(nameof(Uri));
        public static readonly BindableProperty ColorProperty = Prop.Of<SvgImage, Color>(nameof(Color), Color.Default);

        public string Uri { get => (string)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class TabViewHeader : View
    {
        public static readonly BindableProperty IsScrollableProperty = Prop.Of<TabViewHeader, bool>(nameof(IsScrollable));
        public static readonly BindableProperty ItemSpacingProperty = Prop.Of<TabViewHeader, double>(nameof(ItemSpacing));

        public bool IsScrollable { get => (bool)GetValue(IsScrollableProperty); set => SetValue(IsScrollableProperty, value); }
        public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
    }

    public class TabViewHeaderItem : TemplatedView
    {
        public static readonly BindableProperty TextProperty = Prop.Of<TabViewHeaderItem, string>(nameof(Text));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    // A tab: its header and content; IsSelected follows its tab view's SelectedItem.
    [ContentProperty(nameof(Content))]
    public class TabViewItem : VisualElement
    {
        public static readonly BindableProperty HeaderTextProperty = Prop.Of<TabViewItem, string>(nameof(HeaderText));
        public static readonly BindableProperty HeaderProperty = Prop.Of<TabViewItem, TabViewHeaderItem>(nameof(Header));
        public static readonly BindableProperty IsSelectedProperty = Prop.Of<TabViewItem, bool>(nameof(IsSelected), false, (t, o, n) =>
        {
            if (!(t.Parent is RadTabView view)) return;
            if ((bool)n) view.SelectedItem = t;
            else if (view.SelectedItem == t) view.SelectedItem = null;
        });
        public static readonly BindableProperty ContentProperty = Prop.Of<TabViewItem, View>(nameof(Content), null, (t, o, n) =>
        {
            t.RemoveLogicalChild((View)o);
            t.AddLogicalChild((View)n);
        });

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public TabViewHeaderItem Header { get => (TabViewHeaderItem)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    // Tabs, each with its content; the platform picks one with SetValueFromRenderer(SelectedIndexProperty, ...) and
    // SelectedItem follows.
    [ContentProperty(nameof(Items))]
    public class RadTabView : View
    {
        public static readonly BindableProperty HeaderProperty = Prop.Of<RadTabView, TabViewHeader>(nameof(Header));
        public static readonly BindableProperty SelectedIndexProperty = Prop.Of<RadTabView, int>(nameof(SelectedIndex), -1,
            (t, o, n) => t.SelectedItem = (int)n >= 0 && (int)n < t.Items.Count ? t.Items[(int)n] : null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemProperty = Prop.Of<RadTabView, TabViewItem>(nameof(SelectedItem), null, (t, o, n) =>
        {
            t.SelectedIndex = t.Items.IndexOf((TabViewItem)n);
            foreach (var item in t.Items) item.IsSelected = item == n;
        }, BindingMode.TwoWay);

        public RadTabView()
        {
            Items.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (TabViewItem item in e.OldItems) RemoveLogicalChild(item);
                if (e.Action == NotifyCollectionChangedAction.Reset) foreach (var item in LogicalChildren.OfType<TabViewItem>().ToList()) RemoveLogicalChild(item);
                if (e.NewItems != null) foreach (TabViewItem item in e.NewItems) AddLogicalChild(item);
                if (SelectedItem == null && Items.Count > 0) SelectedItem = Items[0];
            };
        }

        public TabViewHeader Header { get => (TabViewHeader)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public TabViewItem SelectedItem { get => (TabViewItem)GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ObservableCollection<TabViewItem> Items { get; } = new ObservableCollection<TabViewItem>();
    }
}

namespace Telerik.XamarinForms.Primitives
{
    // A check box that can also be neither checked nor unchecked (null); the platform checks it with
    // SetValueFromRenderer(IsCheckedProperty, ...); every change raises IsCheckedChanged.
    public class RadCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = Prop.Of<RadCheckBox, bool?>(nameof(IsChecked), false,
            (c, o, n) => c.IsCheckedChanged?.Invoke(c, new CheckBox.IsCheckedChangedEventArgs()), BindingMode.TwoWay);

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event EventHandler<CheckBox.IsCheckedChangedEventArgs> IsCheckedChanged;
    }
}

namespace Telerik.XamarinForms.Primitives.CheckBox
{
    public class IsCheckedChangedEventArgs : EventArgs
    {
    }
}

namespace Telerik.XamarinForms.Primitives.SideDrawer
{
    /// <summary>
    /// This stub has no Top location, which Telerik's SideDrawerLocation offers beside Left, Right
    /// and Bottom, so markup or code that asks for a top drawer will not compile against it.
    /// </summary>
    public enum SideDrawerLocation { Left, Right, Bottom }
}

namespace Telerik.XamarinForms.DataControls.Primitives
{
    public class VisibilityChangedEventArgs : EventArgs
    {
    }
}
