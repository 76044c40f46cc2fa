// Stand-in for Xamarin.Forms: type converters, which turn the text of XAML attributes (and strings given to bindings)
// into Color, Thickness, GridLength, LayoutOptions and the other value types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Interface)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) => ConverterTypeName = type.AssemblyQualifiedName;
        public TypeConverterAttribute(string typeName) => ConverterTypeName = typeName;
        public string ConverterTypeName { get; }
    }

    public abstract class TypeConverter
    {
        public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);
        public virtual object ConvertFromInvariantString(string value) => throw new NotImplementedException();
    }

    static class Parse
    {
        public static double Number(string text) => double.Parse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
        public static double[] Numbers(string text) => text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
    }

    public class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim();
            if (string.IsNullOrEmpty(value)) return Color.Default;
            if (value.StartsWith("#")) return Color.FromHex(value);
            if (value.StartsWith("Color.", StringComparison.Ordinal)) value = value.Substring(6);
            if (value.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                var parts = Parse.Numbers(value.Substring(value.IndexOf('(') + 1).TrimEnd(')'));
                return Color.FromRgba(parts[0] / 255, parts[1] / 255, parts[2] / 255, parts.Length > 3 ? parts[3] : 1);
            }
            // Text in hsl(...) or hsla(...) form gets no parsing of its own in this stub, unlike
            // Xamarin.Forms, which also reads those forms.
            if (Color.TryFromName(value, out var named)) return named;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(Color)}");
        }
    }

    public class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = Parse.Numbers(value);
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
                default: throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(Thickness)}");
            }
        }
    }

    public class CornerRadiusTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = Parse.Numbers(value);
            // Two or three numbers give a uniform radius from the first one here, whereas
            // Xamarin.Forms accepts only one or four values and throws InvalidOperationException
            // otherwise.
            return n.Length == 4 ? new CornerRadius(n[0], n[1], n[2], n[3]) : new CornerRadius(n[0]);
        }
    }

    public class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = Parse.Numbers(value);
            // Fewer than four numbers end in an index error here and extra numbers are ignored,
            // whereas Xamarin.Forms throws InvalidOperationException unless there are exactly
            // four.
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value.Trim();
            if (value.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (value == "*") return GridLength.Star;
            if (value.EndsWith("*")) return new GridLength(Parse.Number(value.TrimEnd('*')), GridUnitType.Star);
            return new GridLength(Parse.Number(value));
        }
    }

    public class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value.Trim();
            if (value.StartsWith("LayoutOptions.", StringComparison.Ordinal)) value = value.Substring(14);
            var field = typeof(LayoutOptions).GetField(value, BindingFlags.Public | BindingFlags.Static);
            if (field == null) throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(LayoutOptions)}");
            return field.GetValue(null);
        }
    }

    public class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
            => value?.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }
}

namespace Xamarin.Forms.Internals
{
    public static class TypeConversion
    {
        static readonly Dictionary<Type, TypeConverter> cache = new Dictionary<Type, TypeConverter>();

        // The converter that a type names with [TypeConverter], or null.
        public static TypeConverter FindConverter(Type type) => FindConverter((MemberInfo)type);

        public static TypeConverter FindConverter(MemberInfo member)
        {
            var key = member as Type ?? (member as PropertyInfo)?.PropertyType;
            var attribute = member.GetCustomAttribute<TypeConverterAttribute>();
            if (attribute == null) return member is PropertyInfo && key != null ? FindConverter(key) : null;
            lock (cache)
            {
                var converterType = Type.GetType(attribute.ConverterTypeName, true);
                if (member is Type && cache.TryGetValue(key, out var cached)) return cached;
                var converter = (TypeConverter)Activator.CreateInstance(converterType);
                if (member is Type) cache[key] = converter;
                return converter;
            }
        }
    }
}
