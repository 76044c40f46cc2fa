// Stand-in for Xamarin.Forms: Element, the element tree and its name scopes. A child takes its parent's BindingContext
// unless it has one of its own; names registered by XAML are found from any element of the page.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) => Element = element;
        public Element Element { get; }
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

        readonly List<Element> logicalChildren = new List<Element>();
        Element parent;

        public Guid Id { get; } = Guid.NewGuid();
        public string StyleId { get; set; }
        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                OnPropertyChanging(nameof(Parent));
                parent = value;
                if (parent != null) SetInheritedBindingContext(this, parent.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;
        public event EventHandler<ElementEventArgs> DescendantAdded;
        public event EventHandler<ElementEventArgs> DescendantRemoved;

        public IReadOnlyList<Element> LogicalChildren => logicalChildren;

        protected internal void AddLogicalChild(Element child)
        {
            if (child == null || logicalChildren.Contains(child)) return;
            logicalChildren.Add(child);
            child.Parent = this;
            OnChildAdded(child);
        }

        protected internal void RemoveLogicalChild(Element child)
        {
            if (child == null || !logicalChildren.Remove(child)) return;
            child.Parent = null;
            OnChildRemoved(child);
        }

        protected virtual void OnChildAdded(Element child)
        {
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
            for (var e = this; e != null; e = e.Parent) e.DescendantAdded?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnChildRemoved(Element child)
        {
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
            for (var e = this; e != null; e = e.Parent) e.DescendantRemoved?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnParentSet()
        {
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in logicalChildren.ToList()) SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// When neither this element nor any ancestor has a name scope, this stub returns null,
        /// while Xamarin.Forms throws an InvalidOperationException.
        /// </summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return scope.FindByName(name);
            }
            return null;
        }

        // Every element below this one, depth first.
        public IEnumerable<Element> Descendants()
        {
            foreach (var child in logicalChildren.ToList())
            {
                yield return child;
                foreach (var d in child.Descendants()) yield return d;
            }
        }

        // Resources are looked up from the element up to the application.
        internal bool TryGetResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                if (e is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out value)) return true;
                if (e is Application app && app.Resources.TryGetValue(key, out value)) return true;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        // A dynamic resource follows its key: it is set now and again whenever a dictionary on the way changes it.
        public void SetDynamicResource(BindableProperty property, string key)
        {
            dynamicResources[property] = key;
            if (TryGetResource(key, out var value)) SetValue(property, value);
        }

        internal readonly Dictionary<BindableProperty, string> dynamicResources = new Dictionary<BindableProperty, string>();

        internal void RefreshDynamicResources()
        {
            foreach (var pair in dynamicResources.ToList())
                if (TryGetResource(pair.Value, out var value)) SetValue(pair.Key, value);
            foreach (var child in logicalChildren.ToList()) child.RefreshDynamicResources();
        }
    }

    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; set; }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (var item in enumeration) action(item);
        }
    }

    // The arguments of an event that carries one value.
    public class EventArg<T> : EventArgs
    {
        public EventArg(T data) => Data = data;
        public T Data { get; }
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);

        public object FindByName(string name) => names.TryGetValue(name, out var value) ? value : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }

        public void UnregisterName(string name) => names.Remove(name);
    }
}
