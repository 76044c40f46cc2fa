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

        /// <summary>
        /// There is no check here that the element is of AssociatedType. Xamarin.Forms throws
        /// InvalidOperationException when it is not, while here a plain Behavior attaches to
        /// anything and a Behavior&lt;T&gt; fails only at its cast, with InvalidCastException.
        /// </summary>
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
    // Base of the triggers: each kind gives the conditions under which it is active; while they all hold, its setters'
    // values stand on the element, and when they stop holding the element's former values come back.
    public abstract class TriggerBase : BindableObject, IAttachedObject
    {
        readonly Dictionary<BindableObject, List<(BindableProperty property, bool wasSet, object value)>> saved =
            new Dictionary<BindableObject, List<(BindableProperty, bool, object)>>();
        IList<Condition> conditions;

        protected TriggerBase(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerAction> EnterActions { get; } = new List<TriggerAction>();
        public IList<TriggerAction> ExitActions { get; } = new List<TriggerAction>();
        public bool IsSealed { get; private set; }

        // The conditions of the trigger, made when it is first attached (its values are set by then).
        internal virtual IList<Condition> CreateConditions() => null;

        void IAttachedObject.AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        internal virtual void OnAttachedTo(BindableObject bindable)
        {
            IsSealed = true;
            conditions = conditions ?? CreateConditions();
            if (conditions == null) return;
            foreach (var condition in conditions) condition.Attach(bindable, () => Evaluate(bindable));
            Evaluate(bindable);
        }

        internal virtual void OnDetachingFrom(BindableObject bindable)
        {
            if (conditions != null) foreach (var condition in conditions) condition.Detach(bindable);
            Deactivate(bindable);
        }

        void Evaluate(BindableObject bindable)
        {
            bool met = true;
            foreach (var condition in conditions) met &= condition.IsMet(bindable);
            if (met) Activate(bindable);
            else Deactivate(bindable);
        }

        internal void Activate(BindableObject bindable)
        {
            if (saved.ContainsKey(bindable)) return;
            var old = new List<(BindableProperty, bool, object)>();
            saved[bindable] = old;
            foreach (var setter in Setters)
            {
                var target = setter.TargetName == null ? bindable : (bindable as Element)?.FindByName(setter.TargetName) as BindableObject;
                if (setter.Property == null || target == null) continue;
                old.Add((setter.Property, target.IsSet(setter.Property), target.GetValue(setter.Property)));
                if (setter.Value is BindingBase binding) target.SetBinding(setter.Property, binding);
                else target.SetValue(setter.Property, setter.Value);
            }
            foreach (var action in EnterActions) action.DoInvoke(bindable);
        }

        internal void Deactivate(BindableObject bindable)
        {
            if (!saved.TryGetValue(bindable, out var old)) return;
            saved.Remove(bindable);
            int i = 0;
            foreach (var setter in Setters)
            {
                var target = setter.TargetName == null ? bindable : (bindable as Element)?.FindByName(setter.TargetName) as BindableObject;
                if (setter.Property == null || target == null || i >= old.Count) continue;
                var (property, wasSet, value) = old[i++];
                if (setter.Value is BindingBase) target.RemoveBinding(property);
                if (target.GetBinding(property) is BindingBase own) own.Refresh();   // the property's own binding shows its source's value now
                else if (wasSet) target.SetValue(property, value);
                else target.ClearValue(property);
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

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) => Parameter = parameter;
        public object Parameter { get; }
    }

    // Tapping: the platform calls SendTapped with the view tapped; Tapped is raised with the CommandParameter and the
    // Command runs.
    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            var parameter = CommandParameter;
            if (Command?.CanExecute(parameter) ?? false) Command.Execute(parameter);
            Tapped?.Invoke(sender, new TappedEventArgs(parameter));
        }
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
