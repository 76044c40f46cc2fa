// Stand-in for Xamarin.Forms: BindableObject and BindableProperty. Values are stored per object and property;
// setting one raises PropertyChanging/PropertyChanged and the property's own callbacks; bindings are applied and kept.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly, bool isAttached)
        {
            // Arguments are not checked in this stub. Xamarin.Forms throws ArgumentNullException
            // for a null name, return type or declaring type, and ArgumentException when the
            // default value does not match the return type.
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsReadOnly = isReadOnly;
            IsAttached = isAttached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        public bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode,
                validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        public static BindablePropertyKey CreateAttachedReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode,
                validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, true));

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) => BindableProperty = property;
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.OnBindingContextPropertyChanged());

        sealed class Slot
        {
            public object Value;
            public bool IsSet;
            public BindingBase Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        object inheritedContext;
        bool contextSetExplicitly;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public IDispatcher Dispatcher => MainThreadDispatcher.Instance;

        public object BindingContext
        {
            get => contextSetExplicitly ? GetValue(BindingContextProperty) : inheritedContext;
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (slots.TryGetValue(property, out var slot) && slot.IsSet) return slot.Value;
            if (property.DefaultValueCreator != null)
            {
                var created = property.DefaultValueCreator(this);
                SlotOf(property).Value = created;
                // The created default is stored as set, so IsSet and SetProperties report it from
                // then on. In Xamarin.Forms a value from DefaultValueCreator is cached, but IsSet
                // stays false for it.
                SlotOf(property).IsSet = true;
                return created;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            // A null property fails on this line with NullReferenceException before SetValueCore's
            // own check is reached, whereas Xamarin.Forms throws ArgumentNullException.
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueCore(property, value, fromBinding: false);
        }

        /// <summary>
        /// A null key gives NullReferenceException here, where Xamarin.Forms throws
        /// ArgumentNullException.
        /// </summary>
        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value, fromBinding: false);

        public void ClearValue(BindableProperty property)
        {
            // Unlike Xamarin.Forms, this clear does not refuse a read-only property (Xamarin.Forms
            // throws InvalidOperationException for one) and raises no PropertyChanging. It also
            // raises PropertyChanged even when the default equals the cleared value, which
            // Xamarin.Forms skips.
            if (!slots.TryGetValue(property, out var slot) || !slot.IsSet) return;
            var old = slot.Value;
            slot.IsSet = false;
            slot.Value = null;
            Changed(property, old, GetValue(property));
        }

        public void ClearValue(BindablePropertyKey propertyKey) => ClearValue(propertyKey.BindableProperty);

        public bool IsSet(BindableProperty targetProperty) => slots.TryGetValue(targetProperty, out var slot) && slot.IsSet;

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var slot = SlotOf(targetProperty);
            slot.Binding?.Unapply();
            slot.Binding = binding.Clone();
            slot.Binding.Apply(this, targetProperty);
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (slots.TryGetValue(property, out var slot) && slot.Binding != null)
            {
                slot.Binding.Unapply();
                slot.Binding = null;
            }
        }

        internal BindingBase GetBinding(BindableProperty property) => slots.TryGetValue(property, out var slot) ? slot.Binding : null;

        internal IEnumerable<BindableProperty> SetProperties
        {
            get { foreach (var pair in slots) if (pair.Value.IsSet) yield return pair.Key; }
        }

        // Called by a binding: sets the value without removing the binding.
        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, fromBinding: true);

        // What a renderer does when the user changes a value (an entry's text, a switch ...): the value is set and two-way
        // bindings carry it back to their source.
        public void SetValueFromRenderer(BindableProperty property, object value) => SetValueCore(property, value, fromBinding: false);

        void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            value = BindingValueConverter.ConvertTo(value, property.ReturnType);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);

            var slot = SlotOf(property);
            var old = GetValue(property);
            if (property == BindingContextProperty) contextSetExplicitly = true;
            // Values are compared with Equals for every property here, BindingContext included,
            // while Xamarin.Forms compares BindingContext by reference. An equal value is stored
            // and marked set with no events raised.
            if (Equals(old, value))
            {
                slot.Value = value;
                slot.IsSet = true;
                return;
            }
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            // SetValue and SetValueFromRenderer take the same path here, so a direct SetValue
            // leaves a one-way binding in place. Xamarin.Forms removes a binding that is neither
            // TwoWay nor OneWayToSource when code sets the value through SetValue.
            slot.Value = value;
            slot.IsSet = true;
            // As Xamarin.Forms does, a two-way binding carries the value to its source before the change is announced.
            if (!fromBinding && slot.Binding != null) slot.Binding.ValueChangedOnTarget(value);
            Changed(property, old, value);
        }

        void Changed(BindableProperty property, object old, object value)
        {
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        Slot SlotOf(BindableProperty property)
        {
            if (!slots.TryGetValue(property, out var slot)) slots[property] = slot = new Slot();
            return slot;
        }

        void OnBindingContextPropertyChanged()
        {
            ApplyBindings();
            OnBindingContextChanged();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable.contextSetExplicitly)
            {
                // an explicit context that is itself bound follows the parent's context
                var binding = bindable.GetBinding(BindingContextProperty);
                if (binding == null) return;
                bindable.inheritedContext = value;
                binding.Apply(bindable, BindingContextProperty);
                return;
            }
            if (ReferenceEquals(bindable.inheritedContext, value)) return;
            bindable.inheritedContext = value;
            bindable.OnPropertyChanged(nameof(BindingContext));
            bindable.ApplyBindings();
            bindable.OnBindingContextChanged();
        }

        // The context that a binding without Source reads: the parent's one for the BindingContext property itself.
        internal object ContextFor(BindableProperty property)
            => property == BindingContextProperty ? inheritedContext : BindingContext;

        protected void ApplyBindings()
        {
            foreach (var pair in new List<KeyValuePair<BindableProperty, Slot>>(slots))
                if (pair.Value.Binding != null && pair.Key != BindingContextProperty)
                    pair.Value.Binding.Apply(this, pair.Key);
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        protected void UnapplyBindings()
        {
            foreach (var slot in slots.Values) slot.Binding?.Unapply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        public static T GetPropertyIfSet<T>(this BindableObject bindableObject, BindableProperty bindableProperty, T returnIfNotSet)
            => bindableObject != null && bindableObject.IsSet(bindableProperty) ? (T)bindableObject.GetValue(bindableProperty) : returnIfNotSet;
    }
}
