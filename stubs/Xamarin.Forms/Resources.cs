// Stand-in for Xamarin.Forms: ResourceDictionary, Style and Setter. Dictionaries keep keyed values, implicit styles
// (keyed by their target type) and merged dictionaries; a style sets its setters' values on the element it is given to,
// below the element's own values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<ResourceDictionary> merged = new List<ResourceDictionary>();

        public event EventHandler ValuesChanged;

        public ICollection<ResourceDictionary> MergedDictionaries => merged;
        public Uri Source { get; set; }
        public Type MergedWith { get; set; }

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var value)) return value;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set
            {
                values[key] = value;
                ValuesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ICollection<string> Keys => values.Keys;
        public ICollection<object> Values => values.Values;
        public int Count => values.Count;
        public bool IsReadOnly => false;

        public void Add(string key, object value)
        {
            if (values.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            values.Add(key, value);
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        // An implicit style, or a class style when it names a Class.
        public void Add(Style style)
        {
            string key = string.IsNullOrEmpty(style.Class) ? style.TargetType.FullName : Style.StyleClassPrefix + style.Class;
            // Writes over any style already stored under the key, so a second implicit style for
            // one type replaces the first. Xamarin.Forms throws in that case, as Add(string,
            // object) does here. A class style is also stored on its own here, while Xamarin.Forms
            // keeps a list of styles for each class.
            values[key] = style;
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Add(ResourceDictionary mergedResourceDictionary) => merged.Add(mergedResourceDictionary);

        // CSS style sheets: their rules go to the elements below the owner of this dictionary.
        internal readonly List<StyleSheets.StyleSheet> Sheets = new List<StyleSheets.StyleSheet>();

        public void Add(StyleSheets.StyleSheet styleSheet)
        {
            Sheets.Add(styleSheet);
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool TryGetValue(string key, out object value)
        {
            if (key != null && values.TryGetValue(key, out value)) return true;
            for (int i = merged.Count - 1; i >= 0; i--)
                if (merged[i].TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public bool Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => values.Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
            => ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => values.Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public const string StyleClassPrefix = "Xamarin.Forms.StyleClass.";

        public Style(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }

        // The setters of this style and the ones it is based on, the closest last so that it wins.
        internal IEnumerable<Setter> AllSetters(Element target)
        {
            var basedOn = BasedOn;
            if (basedOn == null && BaseResourceKey != null && target != null && target.TryGetResource(BaseResourceKey, out var found))
                basedOn = found as Style;
            return (basedOn?.AllSetters(target) ?? Enumerable.Empty<Setter>()).Concat(Setters);
        }
    }
}
