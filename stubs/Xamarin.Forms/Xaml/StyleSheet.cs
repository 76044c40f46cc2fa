// Stand-in for Xamarin.Forms.StyleSheets: a CSS style sheet read from text or from an embedded file. Its rules with
// type and class selectors (".clase", "label", "label.clase", lists with commas) give their declarations to the
// elements that join a tree whose resources hold the sheet; an element's own values stay.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace Xamarin.Forms.StyleSheets
{
    public sealed class StyleSheet
    {
        sealed class Rule
        {
            public List<(string Type, string Class)> Selectors;
            public List<KeyValuePair<string, string>> Declarations;
        }

        // CSS property -> the element property it sets.
        static readonly Dictionary<string, string> Properties = new Dictionary<string, string>
        {
            ["background-color"] = "BackgroundColor", ["color"] = "TextColor", ["font-size"] = "FontSize", ["font-family"] = "FontFamily",
            ["font-attributes"] = "FontAttributes", ["font-style"] = "FontAttributes", ["margin"] = "Margin", ["padding"] = "Padding",
            ["width"] = "WidthRequest", ["height"] = "HeightRequest", ["min-width"] = "MinimumWidthRequest", ["min-height"] = "MinimumHeightRequest",
            ["opacity"] = "Opacity", ["text-align"] = "HorizontalTextAlignment", ["vertical-text-alignment"] = "VerticalTextAlignment",
            ["border-color"] = "BorderColor", ["border-radius"] = "CornerRadius", ["border-width"] = "BorderWidth",
            ["horizontal-options"] = "HorizontalOptions", ["vertical-options"] = "VerticalOptions", ["visibility"] = "IsVisible",
            ["row-gap"] = "RowSpacing", ["column-gap"] = "ColumnSpacing", ["-xf-spacing"] = "Spacing", ["-xf-placeholder-color"] = "PlaceholderColor",
        };

        readonly List<Rule> rules = new List<Rule>();

        StyleSheet() { }

        public static StyleSheet FromString(string stylesheet)
        {
            var sheet = new StyleSheet();
            var text = Regex.Replace(stylesheet ?? "", @"/\*.*?\*/", "", RegexOptions.Singleline);
            // Any selector holding a space or '>' is dropped, and a leading '^' is only stripped,
            // so '^label' matches Label itself and no derived type; Xamarin.Forms keeps descendant
            // and child selectors and lets '^' match derived types too.
            foreach (Match m in Regex.Matches(text, @"([^{}]+)\{([^}]*)\}"))
                sheet.rules.Add(new Rule
                {
                    Selectors = m.Groups[1].Value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0 && !s.Contains(" ") && !s.Contains(">"))
                        .Select(s => s.StartsWith("^") ? s.Substring(1) : s)
                        .Select(s => s.Contains(".") ? (s.Substring(0, s.IndexOf('.')), s.Substring(s.IndexOf('.') + 1)) : (s, (string)null)).ToList(),
                    Declarations = m.Groups[2].Value.Split(';').Select(d => d.Split(new[] { ':' }, 2)).Where(d => d.Length == 2)
                        .Select(d => new KeyValuePair<string, string>(d[0].Trim().ToLowerInvariant(), d[1].Trim())).ToList(),
                });
            return sheet;
        }

        public static StyleSheet FromReader(TextReader reader) => FromString(reader.ReadToEnd());

        // An embedded file by its path ("Styles/estilos.css").
        public static StyleSheet FromResource(string resourcePath, Assembly assembly, IXmlLineInfo lineInfo = null)
        {
            var name = Xaml.XamlResources.Find(assembly, resourcePath, null)
                ?? throw new Xaml.XamlParseException($"Resource '{resourcePath}' not found.", lineInfo);
            return FromString(Xaml.XamlResources.Read(assembly, name));
        }

        // Gives an element the declarations of the sheets in the resources above it and in the application's.
        internal static void Apply(VisualElement element)
        {
            var seen = new HashSet<ResourceDictionary>();
            for (Element e = element; e != null; e = e.Parent)
                if (e is IResourcesProvider provider && provider.IsResourcesCreated) ApplySheets(provider.Resources, element, seen);
            if (Application.Current != null) ApplySheets(Application.Current.Resources, element, seen);
        }

        static void ApplySheets(ResourceDictionary dictionary, VisualElement element, HashSet<ResourceDictionary> seen)
        {
            if (!seen.Add(dictionary)) return;
            foreach (var sheet in dictionary.Sheets) sheet.ApplyTo(element);
            foreach (var merged in dictionary.MergedDictionaries) ApplySheets(merged, element, seen);
        }

        void ApplyTo(VisualElement element)
        {
            foreach (var rule in rules.Where(r => r.Selectors.Any(s => Matches(s, element))))
                foreach (var declaration in rule.Declarations)
                {
                    if (!Properties.TryGetValue(declaration.Key, out var name)) continue;
                    var field = element.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    if (!(field?.GetValue(null) is BindableProperty property) || property.IsReadOnly || element.IsSet(property)) continue;
                    try { element.SetValue(property, Value(declaration.Value, property.ReturnType)); }
                    catch (Exception) { }
                }
        }

        static bool Matches((string Type, string Class) selector, VisualElement element)
        {
            if (selector.Class != null && !element.StyleClass.Contains(selector.Class)) return false;
            // An id selector such as '#name' is compared as a type name and so matches no element
            // here, while Xamarin.Forms matches it against the element's StyleId.
            return selector.Type.Length == 0 || selector.Type == "*" || string.Equals(selector.Type, element.GetType().Name, StringComparison.OrdinalIgnoreCase);
        }

        // CSS values: "px" sizes, and margins and paddings in CSS order (top right bottom left).
        static object Value(string text, Type type)
        {
            text = Regex.Replace(text, @"(\d)px\b", "$1");
            if (type == typeof(Thickness))
            {
                var n = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                switch (n.Length)
                {
                    case 1: return new Thickness(n[0]);
                    case 2: return new Thickness(n[1], n[0]);
                    case 3: return new Thickness(n[1], n[0], n[1], n[2]);
                    default: return new Thickness(n[3], n[0], n[1], n[2]);
                }
            }
            if (type == typeof(bool)) return text != "hidden" && text != "collapse" && text != "false";
            return Xaml.XamlValues.ConvertTo(text, type);
        }
    }
}
