// Stand-in for Xamarin.Forms: the base layouts. A layout keeps its children in order and makes them its logical
// children, so that they inherit its BindingContext and its page's names and resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public static readonly BindableProperty CascadeInputTransparentProperty = BindableProperty.Create(nameof(CascadeInputTransparent), typeof(bool), typeof(Layout), true);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public bool CascadeInputTransparent { get => (bool)GetValue(CascadeInputTransparentProperty); set => SetValue(CascadeInputTransparentProperty, value); }

        int heavyLoading;
        bool changedWhileLoading;

        public event EventHandler LayoutChanged;

        public void ForceLayout() => OnLayoutChanged();
        protected void UpdateChildrenLayout() => OnLayoutChanged();
        /// <summary>
        /// This is empty and never called here. In Xamarin.Forms it is abstract and arranges the
        /// children, and ForceLayout and InvalidateLayout lead to a real measure and layout pass.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected virtual void InvalidateLayout() => OnLayoutChanged();

        // While the app loads much into the layout (BeginHeavyLoading ... EndHeavyLoading) the layout holds its changes
        // and tells them once at the end.
        public void BeginHeavyLoading() => heavyLoading++;

        public void EndHeavyLoading()
        {
            if (heavyLoading == 0 || --heavyLoading > 0 || !changedWhileLoading) return;
            changedWhileLoading = false;
            OnLayoutChanged();
        }

        void OnLayoutChanged()
        {
            if (heavyLoading > 0) changedWhileLoading = true;
            else LayoutChanged?.Invoke(this, EventArgs.Empty);
        }
        protected virtual void OnChildMeasureInvalidated() { }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ObservableCollection<T> children = new ObservableCollection<T>();

        protected Layout()
        {
            children.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var old in LogicalChildren.OfType<T>().ToList()) { RemoveLogicalChild(old); OnRemoved(old); }
                    InvalidateLayout();
                    return;
                }
                if (e.OldItems != null) foreach (T old in e.OldItems) { RemoveLogicalChild(old); OnRemoved(old); }
                if (e.NewItems != null) foreach (T added in e.NewItems) { AddLogicalChild(added); OnAdded(added); }
                InvalidateLayout();
            };
        }

        public IList<T> Children => children;

        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }

        public void RaiseChild(View view)
        {
            if (view is T child && children.Remove(child)) children.Add(child);
        }

        public void LowerChild(View view)
        {
            if (view is T child && children.Remove(child)) children.Insert(0, child);
        }
    }

    [ContentProperty("Content")]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) =>
            {
                var view = (ContentView)b;
                view.RemoveLogicalChild((View)o);
                view.AddLogicalChild((View)n);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class TemplatedView : Layout
    {
        /// <summary>
        /// Setting ControlTemplate builds no templated children in this stub, unlike Xamarin.Forms.
        /// </summary>
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedView), null);
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
    }
}
