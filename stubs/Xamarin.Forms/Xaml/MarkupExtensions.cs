// Stand-in for Xamarin.Forms.Xaml: the markup extension interfaces, the services that XAML gives them, the built-in
// extensions ({Binding}, {StaticResource}, {DynamicResource}, {TemplateBinding}, {x:Static}, {x:Reference}, {x:Type},
// {x:Null}, {x:Array}, {OnPlatform}, {OnIdiom}) and the attributes that pages carry.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
        bool TryResolve(string qualifiedTypeName, out Type type);
    }

    public interface IReferenceProvider
    {
        object FindByName(string name);
    }

    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") => FilePath = filePath;
        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException)
            => XmlInfo = xmlInfo;

        public IXmlLineInfo XmlInfo { get; }
    }

    static class Services
    {
        public static T Get<T>(IServiceProvider provider) where T : class => provider?.GetService(typeof(T)) as T;
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        BindingBase IMarkupExtension<BindingBase>.ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source)
            {
                UpdateSourceEventName = UpdateSourceEventName,
                TargetNullValue = TargetNullValue,
                FallbackValue = FallbackValue,
            };

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ((IMarkupExtension<BindingBase>)this).ProvideValue(serviceProvider);
    }

    [ContentProperty("Path")]
    public sealed class TemplateBindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }

        BindingBase IMarkupExtension<BindingBase>.ProvideValue(IServiceProvider serviceProvider)
            => new TemplateBinding(Path, Mode, Converter, ConverterParameter, StringFormat);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ((IMarkupExtension<BindingBase>)this).ProvideValue(serviceProvider);
    }

    // The value of a key in the resources of the XAML's elements, then of the application.
    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        public string ResourceKey { get => Key; set => Key = value; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null) throw new XamlParseException("you must specify a key in {StaticResource}", Services.Get<IXmlLineInfoProvider>(serviceProvider)?.XmlLineInfo);
            var resources = Services.Get<IResourceLookup>(serviceProvider);
            if (resources != null && resources.TryGetResource(Key, out var value)) return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(Key, out value)) return value;
            throw new XamlParseException($"StaticResource not found for key {Key}", Services.Get<IXmlLineInfoProvider>(serviceProvider)?.XmlLineInfo);
        }
    }

    [ContentProperty("Key")]
    public sealed class DynamicResourceExtension : IMarkupExtension<Internals.DynamicResource>
    {
        public string Key { get; set; }

        public Internals.DynamicResource ProvideValue(IServiceProvider serviceProvider)
            => new Internals.DynamicResource(Key ?? throw new XamlParseException("DynamicResource markup require a key", null));

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    // {x:Static prefix:Type.Member}: a static field, property, constant or enum value.
    [ContentProperty("Member")]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            int dot = Member?.LastIndexOf('.') ?? -1;
            if (dot < 0) throw new XamlParseException("Syntax for x:Static is [Member=][prefix:]typeName.staticMemberName", null);
            var type = Services.Get<IXamlTypeResolver>(serviceProvider).Resolve(Member.Substring(0, dot), serviceProvider);
            var name = Member.Substring(dot + 1);
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, BindingFlags.Public | BindingFlags.Static);
                if (field != null) return field.GetValue(null);
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
                if (property != null) return property.GetValue(null);
            }
            throw new XamlParseException($"No static member found for {Member}", Services.Get<IXmlLineInfoProvider>(serviceProvider)?.XmlLineInfo);
        }
    }

    [ContentProperty("Name")]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
            => Services.Get<IReferenceProvider>(serviceProvider)?.FindByName(Name)
               ?? throw new UnresolvedReferenceException($"Can not find the object referenced by `{Name}`", Services.Get<IXmlLineInfoProvider>(serviceProvider)?.XmlLineInfo);
    }

    // A name not (yet) in the name scopes: XAML tries again once the whole tree is built.
    sealed class UnresolvedReferenceException : XamlParseException
    {
        public UnresolvedReferenceException(string message, IXmlLineInfo xmlInfo) : base(message, xmlInfo) { }
    }

    [ContentProperty("TypeName")]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider) => Services.Get<IXamlTypeResolver>(serviceProvider).Resolve(TypeName, serviceProvider);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    [ContentProperty("Items")]
    public sealed class ArrayExtension : IMarkupExtension<Array>
    {
        public IList Items { get; } = new ArrayList();
        public Type Type { get; set; }

        public Array ProvideValue(IServiceProvider serviceProvider)
        {
            // Type falls back to object here, so an x:Array without Type yields an object array,
            // whereas Xamarin.Forms throws InvalidOperationException when Type is missing.
            var array = Array.CreateInstance(Type ?? typeof(object), Items.Count);
            Items.CopyTo(array, 0);
            return array;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    // {OnPlatform Android=..., iOS=...}: the value for the platform the app runs on (converted by XAML to the target's type).
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object UWP { get; set; }
        public object WinPhone { get; set; }
        public object macOS { get; set; }
        public object GTK { get; set; }
        public object Tizen { get; set; }
        public object WPF { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        /// <summary>
        /// A platform with neither its own value nor Default gives null here, and Converter
        /// receives typeof(object) as its target type, whereas Xamarin.Forms throws a
        /// XamlParseException when no value is given at all and passes the target property's type
        /// to the converter.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var property = GetType().GetProperty(Device.RuntimePlatform);
            var value = property?.GetValue(this) ?? Default;
            return Converter != null ? Converter.Convert(value, typeof(object), ConverterParameter, System.Globalization.CultureInfo.CurrentUICulture) : value;
        }
    }

    // {OnIdiom Phone=..., Tablet=...}: the value for the device's idiom.
    public sealed class OnIdiomExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Phone { get; set; }
        public object Tablet { get; set; }
        public object Desktop { get; set; }
        public object TV { get; set; }
        public object Watch { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        /// <summary>
        /// As with OnPlatform: no value gives null here instead of the XamlParseException that
        /// Xamarin.Forms throws, and the converter receives typeof(object) rather than the target
        /// property's type.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var value = GetType().GetProperty(Device.Idiom.ToString())?.GetValue(this) ?? Default;
            return Converter != null ? Converter.Convert(value, typeof(object), ConverterParameter, System.Globalization.CultureInfo.CurrentUICulture) : value;
        }
    }

    // Services that the loader gives to the built-in extensions besides the public ones.
    interface IXmlLineInfoProvider
    {
        IXmlLineInfo XmlLineInfo { get; }
    }

    interface IResourceLookup
    {
        bool TryGetResource(string key, out object value);
    }
}
