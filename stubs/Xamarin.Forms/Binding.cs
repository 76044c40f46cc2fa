// Stand-in for Xamarin.Forms: bindings. A binding reads its path (dotted, with indexers) from its Source or from the
// target's BindingContext, follows INotifyPropertyChanged along the path, applies converters and StringFormat, and for
// two-way bindings writes the target's new value back to the source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        BindableObject target;
        BindableProperty property;

        /// <summary>
        /// These setters have no checks in this stub. In Xamarin.Forms, changing Mode,
        /// StringFormat, FallbackValue or TargetNullValue after the binding has been applied throws
        /// InvalidOperationException, and an undefined Mode throws ArgumentException.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }

        protected BindableObject Target => target;
        protected BindableProperty TargetProperty => property;

        internal BindingMode EffectiveMode(BindableProperty targetProperty)
            => Mode == BindingMode.Default ? targetProperty.DefaultBindingMode : Mode;

        internal void Apply(BindableObject bindable, BindableProperty targetProperty)
        {
            if (target != null && (target != bindable || property != targetProperty)) Unapply();
            target = bindable;
            property = targetProperty;
            Refresh();
        }

        internal void Unapply()
        {
            Detach();
            target = null;
            property = null;
        }

        internal abstract BindingBase Clone();
        internal abstract void Refresh();
        internal abstract void ValueChangedOnTarget(object value);
        internal virtual void Detach() { }

        protected void PushToTarget(object value)
        {
            if (target == null) return;
            if (value == null && TargetNullValue != null) value = TargetNullValue;
            if (StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentCulture, StringFormat, value);
            target.SetValueFromBinding(property, value);
        }

        protected void CopyTo(BindingBase other)
        {
            other.Mode = Mode;
            other.StringFormat = StringFormat;
            other.FallbackValue = FallbackValue;
            other.TargetNullValue = TargetNullValue;
        }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        readonly List<(INotifyPropertyChanged source, PropertyChangedEventHandler handler)> listeners =
            new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        bool updating;

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            // A null or blank path is taken here as a binding to the source itself. The
            // Xamarin.Forms constructor throws ArgumentNullException for a null path and
            // ArgumentException for a whitespace one.
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        /// <summary>
        /// This stub only stores this name and copies it in Clone; nothing subscribes to that
        /// event. In Xamarin.Forms the named event on the target is what triggers the write back to
        /// the source.
        /// </summary>
        public string UpdateSourceEventName { get; set; }

        internal override BindingBase Clone()
        {
            var copy = new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { UpdateSourceEventName = UpdateSourceEventName };
            CopyTo(copy);
            return copy;
        }

        object Root => Source ?? Target?.ContextFor(TargetProperty);

        static string[] Parts(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == SelfPath) return new string[0];
            var parts = new List<string>();
            foreach (var raw in path.Split('.'))
            {
                var part = raw.Trim();
                if (part.Length == 0) continue;
                int bracket = part.IndexOf('[');
                if (bracket > 0)
                {
                    parts.Add(part.Substring(0, bracket));
                    part = part.Substring(bracket);
                }
                while (part.StartsWith("["))
                {
                    int close = part.IndexOf(']');
                    parts.Add(part.Substring(0, close + 1));
                    part = part.Substring(close + 1);
                }
                if (part.Length > 0) parts.Add(part);
            }
            return parts.ToArray();
        }

        internal override void Detach()
        {
            foreach (var (source, handler) in listeners) source.PropertyChanged -= handler;
            listeners.Clear();
        }

        internal override void Refresh()
        {
            if (Target == null) return;
            Detach();
            var mode = EffectiveMode(TargetProperty);
            var parts = Parts(Path);
            object current = Root;
            bool resolved = current != null || parts.Length == 0;
            for (int i = 0; i < parts.Length && current != null; i++)
            {
                Listen(current, parts[i]);
                if (!TryRead(current, parts[i], out current)) { resolved = false; break; }
                if (current == null && i < parts.Length - 1) resolved = false;
            }
            if (mode == BindingMode.OneWayToSource)
            {
                ValueChangedOnTarget(Target.GetValue(TargetProperty));
                return;
            }
            object value = !resolved ? FallbackValue ?? TargetProperty.DefaultValue
                : Converter != null ? Converter.Convert(current, TargetProperty.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture)
                : current;
            if (value == BindableProperty.UnsetValue) value = TargetProperty.DefaultValue;
            updating = true;
            try { PushToTarget(value); }
            finally { updating = false; }
            if (mode == BindingMode.OneTime) Detach();
        }

        void Listen(object source, string part)
        {
            if (!(source is INotifyPropertyChanged npc)) return;
            string name = part.StartsWith("[") ? "Item" : part;
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == "Item" && e.PropertyName.StartsWith("Item[")))
                {
                    if (Target == null) return;
                    if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(Refresh);
                    else Refresh();
                }
            };
            npc.PropertyChanged += handler;
            listeners.Add((npc, handler));
        }

        internal static bool TryRead(object source, string part, out object value)
        {
            value = null;
            if (source == null) return false;
            var type = source.GetType();
            if (part.StartsWith("["))
            {
                string index = part.Substring(1, part.Length - 2).Trim();
                if (source is IList list && int.TryParse(index, out int i))
                {
                    if (i < 0 || i >= list.Count) return false;
                    value = list[i];
                    return true;
                }
                if (source is IDictionary dictionary)
                {
                    if (!dictionary.Contains(index)) return false;
                    value = dictionary[index];
                    return true;
                }
                var indexer = type.GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
                if (indexer == null) return false;
                var parameterType = indexer.GetIndexParameters()[0].ParameterType;
                value = indexer.GetValue(source, new[] { System.Convert.ChangeType(index, parameterType, CultureInfo.InvariantCulture) });
                return true;
            }
            var property = FindProperty(type, part);
            if (property != null && property.CanRead)
            {
                value = property.GetValue(source);
                return true;
            }
            var field = type.GetField(part, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
            {
                value = field.GetValue(source);
                return true;
            }
            return false;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0) return property;
            }
            return null;
        }

        internal override void ValueChangedOnTarget(object value)
        {
            if (updating || Target == null) return;
            var mode = EffectiveMode(TargetProperty);
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            var parts = Parts(Path);
            if (parts.Length == 0) return;
            object current = Root;
            for (int i = 0; i < parts.Length - 1 && current != null; i++)
                if (!TryRead(current, parts[i], out current)) return;
            if (current == null) return;
            string last = parts[parts.Length - 1];
            var property = last.StartsWith("[") ? null : FindProperty(current.GetType(), last);
            var field = property == null && !last.StartsWith("[") ? current.GetType().GetField(last) : null;
            Type type = property?.PropertyType ?? field?.FieldType;
            if (type == null) return;
            if (Converter != null) value = Converter.ConvertBack(value, type, ConverterParameter, CultureInfo.CurrentUICulture);
            object converted;
            try { converted = BindingValueConverter.ConvertTo(value, type); }
            catch (Exception) { return; }
            updating = true;
            try
            {
                if (property != null && property.CanWrite) property.SetValue(current, converted);
                else field?.SetValue(current, converted);
            }
            finally { updating = false; }
        }
    }

    public class TemplateBinding : BindingBase
    {
        public TemplateBinding() { }
        public TemplateBinding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        Binding inner;

        internal override BindingBase Clone()
        {
            var copy = new TemplateBinding(Path, Mode, Converter, ConverterParameter, StringFormat);
            CopyTo(copy);
            return copy;
        }

        // The templated parent is the nearest ancestor that has a ControlTemplate.
        internal override void Refresh()
        {
            inner?.Detach();
            object parent = null;
            for (var e = (Target as Element)?.Parent; e != null; e = e.Parent)
                if (e is ContentView || e is TemplatedPage) { parent = e; break; }
            if (parent == null) return;
            inner = new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, parent);
            inner.Apply(Target, TargetProperty);
        }

        internal override void ValueChangedOnTarget(object value) => inner?.ValueChangedOnTarget(value);
        internal override void Detach() => inner?.Unapply();
    }

    // Converts a value to the type of the property or member it is given to, the way the platform does for bindings.
    public static class BindingValueConverter
    {
        public static object ConvertTo(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (value == null) return null;
            if (type.IsInstanceOfType(value)) return value;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is string text)
            {
                if (text.Length == 0 && underlying.IsValueType) return Nullable.GetUnderlyingType(type) != null ? null : value;
                var converter = Internals.TypeConversion.FindConverter(underlying);
                if (converter != null) return converter.ConvertFromInvariantString(text);
                if (underlying.IsEnum) return Enum.Parse(underlying, text, true);
                try { return System.Convert.ChangeType(text, underlying, CultureInfo.CurrentCulture); }
                catch (FormatException) { return System.Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture); }
            }
            if (underlying.IsEnum) return Enum.ToObject(underlying, value);
            var implicitOperator = underlying.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == underlying
                    && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (implicitOperator != null) return implicitOperator.Invoke(null, new[] { value });
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                return System.Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
            return value;
        }
    }
}
