// Stand-in for Telerik UI for Xamarin: what the controls share (Telerik.XamarinForms.Common): the bindable-property
// helper of this stand-in, gradient stops, load-on-demand modes and the reading of an item's property by path.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common
{
    // Shortens the declarations: Prop.Of<Owner>(name, default, changed) is BindableProperty.Create with the type taken
    // from the default value's declared type.
    static class Prop
    {
        internal static BindableProperty Of<TOwner, T>(string name, T defaultValue = default, Action<TOwner, object, object> changed = null,
            BindingMode mode = BindingMode.OneWay)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, mode,
                propertyChanged: changed == null ? null : (BindableProperty.BindingPropertyChangedDelegate)((b, o, n) => changed((TOwner)(object)b, o, n)));

        // The value at a dotted path of an object's public properties (null when a step is missing).
        internal static object Read(object item, string path)
        {
            if (string.IsNullOrEmpty(path) || path == ".") return item;
            foreach (var step in path.Split('.'))
            {
                if (item == null) return null;
                var property = item.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance);
                if (property != null) item = property.GetValue(item);
                else
                {
                    var field = item.GetType().GetField(step, BindingFlags.Public | BindingFlags.Instance);
                    if (field == null) return null;
                    item = field.GetValue(item);
                }
            }
            return item;
        }
    }

    public enum LoadOnDemandMode { Manual, Automatic }

    public class RadGradientStop : BindableObject
    {
        public static readonly BindableProperty ColorProperty = Prop.Of<RadGradientStop, Color>(nameof(Color), Color.Default);
        public static readonly BindableProperty OffsetProperty = Prop.Of<RadGradientStop, double>(nameof(Offset));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    }
}
