// Stand-in for Telerik UI for Xamarin: the rows of an items control (list view, data grid). It follows the control's
// ItemsSource (also its collection changes) and keeps, for each item, the views built from the control's templates,
// as logical children of the control, so that they take the item as BindingContext and their page's names and
// resources, and so that the platform finds them. As a renderer realizes its cells when it lays them out, a row's views
// are built when the platform first reaches them, not while the code that set the items still runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common
{
    sealed class Rows
    {
        readonly Element host;
        readonly Func<object, IList<Element>> build;
        readonly List<object> items = new List<object>();
        readonly List<IList<Element>> views = new List<IList<Element>>();
        IEnumerable source;

        internal Rows(Element host, Func<object, IList<Element>> build)
        {
            this.host = host;
            this.build = build;
        }

        internal IReadOnlyList<object> Items => items;
        internal IList<Element> ViewsOf(int index)
        {
            if (views[index] == null)
            {
                views[index] = build(items[index]) ?? new List<Element>();
                foreach (var view in views[index]) host.AddLogicalChild(view);
            }
            return views[index];
        }

        internal event EventHandler Changed;

        internal void SetSource(IEnumerable value)
        {
            if (source is INotifyCollectionChanged old) old.CollectionChanged -= OnCollectionChanged;
            source = value;
            if (source is INotifyCollectionChanged changing) changing.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        // Builds every row's views again (the templates or the columns changed).
        internal void Rebuild()
        {
            for (var i = items.Count - 1; i >= 0; i--) RemoveAt(i);
            if (source != null)
                foreach (var item in source.Cast<object>().ToList()) Insert(items.Count, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A change made off the UI thread reaches the rows later, when the source may have changed again: the rows
            // are then built from the source as it is (a later change brings its own rebuild).
            if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(() => { try { Rebuild(); } catch (InvalidOperationException) { } });
            else Apply(e);
        }

        void Apply(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (var i = 0; i < e.NewItems.Count; i++) Insert(e.NewStartingIndex + i, e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    for (var i = 0; i < e.OldItems.Count; i++) RemoveAt(e.OldStartingIndex);
                    break;
                default:
                    Rebuild();
                    return;
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        void Insert(int index, object item)
        {
            items.Insert(index, item);
            views.Insert(index, null);
        }

        void RemoveAt(int index)
        {
            foreach (var view in views[index] ?? new List<Element>()) host.RemoveLogicalChild(view);
            items.RemoveAt(index);
            views.RemoveAt(index);
        }
    }
}
