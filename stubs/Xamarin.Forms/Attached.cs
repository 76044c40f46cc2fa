// Stand-in for Xamarin.Forms: what attaches to an element (behaviors, triggers, gesture recognizers) and the small
// types that go with it.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    public abstract class Behavior : BindableObject, IAttachedObject
    {
        protected Behavior(Type associatedType) => AssociatedType = associatedType;
        protected Behavior() : this(typeof(BindableObject)) { }

        protected Type AssociatedType { get; }

        void IAttachedObject.AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) => OnAttachedTo((T)bindable);
        protected override void OnDetachingFrom(BindableObject bindable) => OnDetachingFrom((T)bindable);
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    [ContentProperty("Setters")]
    // Base of the triggers: each kind decides when it is active; while it is, its setters' values stand on the element.
    public abstract class TriggerBase : BindableObject, IAttachedObject
    {
        readonly Dictionary<BindableObject, Dictionary<BindableProperty, object>> saved = new Dictionary<BindableObject, Dictionary<BindableProperty, object>>();

        protected TriggerBase(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerAction> EnterActions { get; } = new List<TriggerAction>();
        public IList<TriggerAction> ExitActions { get; } = new List<TriggerAction>();

        void IAttachedObject.AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        internal virtual void OnAttachedTo(BindableObject bindable) { }
        internal virtual void OnDetachingFrom(BindableObject bindable) => Deactivate(bindable);

        internal void Activate(BindableObject bindable)
        {
            if (saved.ContainsKey(bindable)) return;
            var old = new Dictionary<BindableProperty, object>();
            foreach (var setter in Setters)
            {
                if (setter.Property == null) continue;
                old[setter.Property] = bindable.GetValue(setter.Property);
                if (setter.Value is BindingBase binding) bindable.SetBinding(setter.Property, binding);
                else bindable.SetValue(setter.Property, setter.Value);
            }
            saved[bindable] = old;
            foreach (var action in EnterActions) action.DoInvoke(bindable);
        }

        internal void Deactivate(BindableObject bindable)
        {
            if (!saved.TryGetValue(bindable, out var old)) return;
            saved.Remove(bindable);
            foreach (var pair in old)
            {
                bindable.RemoveBinding(pair.Key);
                bindable.SetValue(pair.Key, pair.Value);
            }
            foreach (var action in ExitActions) action.DoInvoke(bindable);
        }
    }

    public abstract class TriggerAction
    {
        protected TriggerAction(Type associatedType) => AssociatedType = associatedType;
        protected Type AssociatedType { get; }
        protected abstract void Invoke(object sender);
        internal void DoInvoke(object sender) => Invoke(sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected TriggerAction() : base(typeof(T)) { }
        protected override void Invoke(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }
}

namespace Xamarin.Forms.Internals
{
    // A value that XAML gave as {DynamicResource Key}.
    public class DynamicResource
    {
        public DynamicResource(string key) => Key = key;
        public string Key { get; }
    }
}
