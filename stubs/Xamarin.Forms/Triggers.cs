// Stand-in for Xamarin.Forms: the triggers (Trigger, DataTrigger, MultiTrigger) and their conditions. A condition
// watches its element (a property of it, or a binding from its BindingContext) and tells its trigger when it may
// have changed; the trigger is active while all its conditions hold.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Xamarin.Forms
{
    public abstract class Condition
    {
        internal abstract void Attach(BindableObject bindable, Action changed);
        internal abstract void Detach(BindableObject bindable);
        internal abstract bool IsMet(BindableObject bindable);

        // The value that the element has against the one the condition names (often text written in XAML).
        internal static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            try { return Equals(actual, BindingValueConverter.ConvertTo(expected, actual.GetType())); }
            catch (Exception) { return false; }
        }
    }

    // Holds while the binding, read from the element's context, gives Value.
    public sealed class BindingCondition : Condition
    {
        readonly BindableProperty probe;
        readonly Dictionary<BindableObject, Action> watched = new Dictionary<BindableObject, Action>();

        public BindingCondition()
        {
            probe = BindableProperty.CreateAttached("BindingConditionValue", typeof(object), typeof(BindingCondition), null,
                propertyChanged: (b, o, n) => { if (watched.TryGetValue(b, out var changed)) changed(); });
        }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject bindable, Action changed)
        {
            watched[bindable] = changed;
            if (Binding != null) bindable.SetBinding(probe, Binding);
        }

        internal override void Detach(BindableObject bindable)
        {
            watched.Remove(bindable);
            bindable.RemoveBinding(probe);
        }

        internal override bool IsMet(BindableObject bindable) => Matches(bindable.GetValue(probe), Value);
    }

    // Holds while the element's property has Value.
    public sealed class PropertyCondition : Condition
    {
        readonly Dictionary<BindableObject, PropertyChangedEventHandler> watched = new Dictionary<BindableObject, PropertyChangedEventHandler>();

        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject bindable, Action changed)
        {
            PropertyChangedEventHandler handler = (s, e) => { if (e.PropertyName == Property?.PropertyName) changed(); };
            watched[bindable] = handler;
            bindable.PropertyChanged += handler;
        }

        internal override void Detach(BindableObject bindable)
        {
            if (watched.TryGetValue(bindable, out var handler)) bindable.PropertyChanged -= handler;
            watched.Remove(bindable);
        }

        internal override bool IsMet(BindableObject bindable) => Property != null && Matches(bindable.GetValue(Property), Value);
    }

    [ContentProperty("Setters")]
    public sealed class Trigger : TriggerBase
    {
        public Trigger(Type targetType) : base(targetType) { }

        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override IList<Condition> CreateConditions() => new Condition[] { new PropertyCondition { Property = Property, Value = Value } };
    }

    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) : base(targetType) { }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override IList<Condition> CreateConditions() => new Condition[] { new BindingCondition { Binding = Binding, Value = Value } };
    }

    [ContentProperty("Setters")]
    public sealed class MultiTrigger : TriggerBase
    {
        public MultiTrigger(Type targetType) : base(targetType) { }

        public IList<Condition> Conditions { get; } = new List<Condition>();

        internal override IList<Condition> CreateConditions() => Conditions;
    }
}
