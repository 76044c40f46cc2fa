// Stand-in for Xamarin.Forms.Xaml: LoadFromXaml, which reads a page's embedded .xaml and builds its element tree by
// reflection: xmlns mappings, attributes and property elements, attached properties, content properties, collections
// and resource dictionaries, type converters, markup extensions, templates (built anew at each CreateContent()),
// event handlers bound to the root object's methods and x:Name registered in the root's name scope.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.StyleSheets;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        // Loads the embedded .xaml whose x:Class is the calling type.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            // The path is found by reading every embedded .xaml and matching its x:Class text,
            // with the first file kept for each class, whereas Xamarin.Forms takes the path from
            // the assembly's XamlResourceId attributes.
            var path = XamlResources.PathOfClass(callingType.Assembly, callingType.FullName)
                ?? throw new XamlParseException($"No embedded XAML found for {callingType.FullName}", null);
            XamlLoader.Load(view, XamlResources.Read(callingType.Assembly, path), callingType.Assembly, path);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, xaml, view.GetType().Assembly, null);
            return view;
        }
    }

    // The embedded files of an assembly by their path (the csproj names each resource by its path under src/).
    static class XamlResources
    {
        static readonly Dictionary<Assembly, Dictionary<string, string>> classes = new Dictionary<Assembly, Dictionary<string, string>>();

        public static string PathOfClass(Assembly assembly, string className)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(assembly, out var map))
                {
                    classes[assembly] = map = new Dictionary<string, string>();
                    foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        var match = System.Text.RegularExpressions.Regex.Match(Read(assembly, name), @"\b[A-Za-z_]\w*:Class\s*=\s*""([^""]+)""");
                        if (match.Success && !map.ContainsKey(match.Groups[1].Value)) map[match.Groups[1].Value] = name;
                    }
                }
                return map.TryGetValue(className, out var path) ? path : null;
            }
        }

        public static string Read(Assembly assembly, string resourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new System.IO.StreamReader(stream ?? throw new XamlParseException($"No embedded resource {resourceName}", null)))
                return reader.ReadToEnd();
        }

        // A path named by a file: relative to that file's folder first, then any embedded file that ends with the path.
        public static string Find(Assembly assembly, string path, string relativeTo)
        {
            var names = assembly.GetManifestResourceNames();
            var wanted = path.Replace('\\', '/').TrimStart('/');
            var dir = relativeTo == null ? "" : relativeTo.Replace('\\', '/');
            dir = dir.Contains("/") ? dir.Substring(0, dir.LastIndexOf('/') + 1) : "";
            var parts = new List<string>();
            foreach (var part in (dir + wanted).Split('/'))
                if (part == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); }
                else if (part != "." && part.Length > 0) parts.Add(part);
            var full = string.Join("/", parts);
            var found = names.FirstOrDefault(n => n.Replace('\\', '/') == full)
                ?? names.FirstOrDefault(n => n.Replace('\\', '/') == wanted)
                ?? names.FirstOrDefault(n => n.Replace('\\', '/').EndsWith("/" + wanted, StringComparison.Ordinal));
            return found;
        }
    }

    sealed class XamlLoader
    {
        internal const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        internal static readonly string[] XNs = { "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };
        const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        const string DesignNs = "http://xamarin.com/schemas/2014/forms/design";

        static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type>
        {
            ["Object"] = typeof(object), ["Boolean"] = typeof(bool), ["Byte"] = typeof(byte), ["Int16"] = typeof(short), ["Int32"] = typeof(int),
            ["Int64"] = typeof(long), ["Single"] = typeof(float), ["Double"] = typeof(double), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char),
            ["String"] = typeof(string), ["TimeSpan"] = typeof(TimeSpan), ["DateTime"] = typeof(DateTime), ["Uri"] = typeof(Uri), ["Array"] = typeof(ArrayExtension),
        };
        static readonly string[] FormsNamespaces = { "Xamarin.Forms", "Xamarin.Forms.Xaml", "Xamarin.Forms.Shapes", "Xamarin.Forms.StyleSheets" };
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static bool probed;

        readonly object root;
        readonly Assembly assembly;
        readonly string path;
        // The objects being built, outermost first: resources and TargetTypes are looked up along them.
        readonly List<object> nodes;
        // The name scopes in force, innermost first: a template instance has its own, then the page's.
        readonly List<INameScope> scopes;
        // Attributes that name an x:Reference further down: set once the whole tree is built.
        readonly List<Action> deferred = new List<Action>();
        bool deferring = true;

        XamlLoader(object root, Assembly assembly, string path, List<object> nodes, List<INameScope> scopes)
        {
            this.root = root;
            this.assembly = assembly;
            this.path = path;
            this.nodes = nodes;
            this.scopes = scopes;
        }

        public static void Load(object view, string xaml, Assembly assembly, string path)
        {
            XDocument document;
            try { document = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException e) { throw new XamlParseException(e.Message, null, e); }
            INameScope scope = view is BindableObject bindable ? NameScope.GetNameScope(bindable) : null;
            if (scope == null)
            {
                scope = new NameScope();
                if (view is BindableObject b) NameScope.SetNameScope(b, scope);
            }
            var loader = new XamlLoader(view, assembly, path, new List<object>(), new List<INameScope> { scope });
            try
            {
                loader.Fill(view, document.Root);
                loader.ApplyDeferred();
            }
            catch (XamlParseException e) when (path != null && !e.Message.StartsWith(path, StringComparison.Ordinal))
            {
                throw new XamlParseException(path + ": " + e.Message, null, e);
            }
        }

        // ---- elements

        void Create(XElement e, Action<object> link)
        {
            try
            {
                var type = ElementType(e);
                if (typeof(ElementTemplate).IsAssignableFrom(type) && type.GetConstructor(new[] { typeof(Func<object>) }) != null)
                {
                    var content = e.Elements().Where(c => !IsPropertyElement(c) && !Ignored(c)).ToList();
                    var fork = new XamlLoader(root, assembly, path, new List<object>(nodes), scopes);
                    Func<object> load = () => content.Count == 0 ? null : fork.CreateTemplateContent(content[0]);
                    var template = Activator.CreateInstance(type, load);
                    Register(e, template);
                    nodes.Add(template);
                    ApplyAttributes(template, e, null);
                    foreach (var child in e.Elements().Where(IsPropertyElement)) ApplyPropertyElement(template, child);
                    nodes.RemoveAt(nodes.Count - 1);
                    link(template);
                    return;
                }
                if (type == typeof(StyleSheet))
                {
                    var source = (string)e.Attribute("Source");
                    link(source != null ? StyleSheet.FromString(ReadFile(source, e)) : StyleSheet.FromString(e.Value));
                    return;
                }
                if (type == typeof(string) || (!e.HasElements && IsValueType(type) && e.Value.Trim().Length > 0))
                {
                    link(type == typeof(string) ? e.Value : Convert(e.Value.Trim(), type, null, e));
                    return;
                }
                var obj = Construct(type, e, out var consumed);
                Fill(obj, e, consumed, link);
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw new XamlParseException(Inner(ex).Message, e, Inner(ex)); }
        }

        static Exception Inner(Exception e) => e is TargetInvocationException && e.InnerException != null ? Inner(e.InnerException) : e;

        static bool IsValueType(Type type)
            => type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal) || type == typeof(TimeSpan)
               || type == typeof(DateTime) || type == typeof(Uri) || (type.IsValueType && type.GetConstructor(Type.EmptyTypes) == null);

        object CreateTemplateContent(XElement content)
        {
            var scope = new NameScope();
            var loader = new XamlLoader(root, assembly, path, new List<object>(nodes), new[] { (INameScope)scope }.Concat(scopes).ToList());
            object result = null;
            loader.Create(content, v => result = v);
            loader.ApplyDeferred();
            if (result is BindableObject bindable && NameScope.GetNameScope(bindable) == null) NameScope.SetNameScope(bindable, scope);
            return result;
        }

        // Fills an object from its element: resources first (as they serve the rest), then attributes, then the other
        // children. An Element is given to its parent before its own children are built, so that they join a tree that
        // already reaches the page (implicit styles and resources); other objects are given once complete.
        void Fill(object obj, XElement e, ICollection<string> consumed = null, Action<object> link = null)
        {
            Register(e, obj);
            nodes.Add(obj);
            try
            {
                var children = e.Elements().Where(c => !Ignored(c)).ToList();
                foreach (var child in children.Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources")))
                    ApplyPropertyElement(obj, child);
                ApplyAttributes(obj, e, consumed);
                bool early = link != null && obj is Element;
                if (early) link(obj);
                var content = new List<XElement>();
                foreach (var child in children)
                {
                    // x:Arguments children are skipped and never reach a constructor: a type with
                    // a default constructor is always built with it, and otherwise only from
                    // attributes named like a constructor's parameters, while Xamarin.Forms passes
                    // x:Arguments to the constructor.
                    if (XNs.Contains(child.Name.NamespaceName) && child.Name.LocalName == "Arguments") continue;
                    if (!IsPropertyElement(child)) content.Add(child);
                    else if (!child.Name.LocalName.EndsWith(".Resources")) ApplyPropertyElement(obj, child);
                }
                if (content.Count > 0) ApplyContent(obj, content, e);
                else if (!e.HasElements && e.Value.Trim().Length > 0 && ContentMember(obj.GetType()) is Member text)
                    SetMember(obj, text, e.Value.Trim(), e);
                if (!early) link?.Invoke(Simplify(obj));
            }
            finally { nodes.RemoveAt(nodes.Count - 1); }
        }

        // An OnPlatform gives way to its value for the platform the app runs on.
        static object Simplify(object obj)
            => obj != null && obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(OnPlatform<>)
                ? obj.GetType().GetMethod("op_Implicit").Invoke(null, new[] { obj }) : obj;

        void Register(XElement e, object obj)
        {
            var name = XAttr(e, "Name");
            if (name == null) return;
            scopes[0].RegisterName(name, obj);
            if (obj is Element element && element.StyleId == null) element.StyleId = name;
        }

        object Construct(Type type, XElement e, out ICollection<string> consumed)
        {
            consumed = null;
            if (type.IsAbstract) throw new XamlParseException($"Cannot create an instance of the abstract type {type.FullName}", e);
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            // no default constructor: the one whose parameters the attributes name (Style TargetType, triggers ...)
            var attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None).ToList();
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var values = parameters.Select(p => attributes.FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (values.Any(v => v == null)) continue;
                consumed = values.Select(v => v.Name.LocalName).ToList();
                return ctor.Invoke(parameters.Select((p, i) => Convert(Evaluate(values[i].Value, null, null, e), p.ParameterType, null, e)).ToArray());
            }
            throw new XamlParseException($"No constructor of {type.FullName} can be called from XAML", e);
        }

        // ---- attributes and members

        sealed class Member
        {
            public string Name;
            public Type Type;
            public BindableProperty Property;
            public PropertyInfo Clr;
            public EventInfo Event;
            public MemberInfo ConverterSource;
            public bool Writable => (Property != null && !Property.IsReadOnly) || (Clr != null && Clr.CanWrite && Clr.GetSetMethod() != null);
        }

        static Member FindMember(Type type, string name, bool attachedOnly = false)
        {
            var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var bp = field?.GetValue(null) as BindableProperty ?? (field?.GetValue(null) as BindablePropertyKey)?.BindableProperty;
            if (attachedOnly)
            {
                if (bp == null) return null;
                var getter = type.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                return new Member { Name = name, Type = bp.ReturnType, Property = bp, ConverterSource = getter };
            }
            var clr = ClrProperty(type, name);
            var ev = clr == null ? type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance) : null;
            if (bp == null && clr == null && ev == null) return null;
            return new Member { Name = name, Type = clr?.PropertyType ?? bp?.ReturnType, Property = bp, Clr = clr, Event = ev, ConverterSource = clr };
        }

        static PropertyInfo ClrProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static Member ContentMember(Type type)
        {
            var attribute = type.GetCustomAttribute<ContentPropertyAttribute>(true);
            return attribute == null ? null : FindMember(type, attribute.Name);
        }

        static bool Ignored(XObject node)
        {
            var ns = node is XElement el ? el.Name.Namespace : ((XAttribute)node).Name.Namespace;
            if (ns == McNs || ns == DesignNs) return true;
            var element = node as XElement ?? node.Parent;
            for (var e = element; e != null; e = e.Parent)
            {
                var ignorable = (string)e.Attribute(XName.Get("Ignorable", McNs));
                if (ignorable == null) continue;
                foreach (var prefix in ignorable.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    if (e.GetNamespaceOfPrefix(prefix) == ns) return true;
            }
            return false;
        }

        static bool IsPropertyElement(XElement e) => e.Name.LocalName.Contains(".");

        internal static string XAttr(XElement e, string name)
            => XNs.Select(ns => (string)e.Attribute(XName.Get(name, ns))).FirstOrDefault(v => v != null);

        void ApplyAttributes(object obj, XElement e, ICollection<string> consumed)
        {
            // a setter's or trigger's Property before its Value, which takes the property's type
            foreach (var attribute in e.Attributes().OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1))
            {
                if (attribute.IsNamespaceDeclaration || XNs.Contains(attribute.Name.NamespaceName) || Ignored(attribute)) continue;
                var name = attribute.Name.LocalName;
                if (consumed != null && consumed.Contains(name)) continue;
                try
                {
                    if (obj is ResourceDictionary dictionary && name == "Source")
                    {
                        var loaded = new ResourceDictionary();
                        var file = XamlResources.Find(assembly, attribute.Value, path) ?? throw new XamlParseException($"Resource \"{attribute.Value}\" not found", e);
                        Load(loaded, XamlResources.Read(assembly, file), assembly, file);
                        dictionary.MergedDictionaries.Add(loaded);
                        dictionary.Source = new Uri(attribute.Value, UriKind.RelativeOrAbsolute);
                        continue;
                    }
                    var member = MemberOf(obj, attribute.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : attribute.Name.Namespace, name, e)
                        ?? throw new XamlParseException($"No property, bindable property, or event found for '{name}'", attribute);
                    var nodesHere = new List<object>(nodes);
                    Action apply = () => SetMember(obj, member, member.Event != null ? attribute.Value : Evaluate(attribute.Value, obj, member, e), e);
                    try { apply(); }
                    catch (UnresolvedReferenceException) when (deferring)
                    {
                        deferred.Add(() =>
                        {
                            var saved = new List<object>(nodes);
                            nodes.Clear();
                            nodes.AddRange(nodesHere);
                            try { apply(); }
                            finally { nodes.Clear(); nodes.AddRange(saved); }
                        });
                    }
                }
                catch (XamlParseException) { throw; }
                catch (Exception ex) { throw new XamlParseException($"{name}: {Inner(ex).Message}", attribute, Inner(ex)); }
            }
        }

        // "Name" on the object, or "Owner.Name": a property of the object when it is an Owner, else an attached property.
        Member MemberOf(object obj, XNamespace ns, string name, IXmlLineInfo line)
        {
            int dot = name.LastIndexOf('.');
            if (dot < 0) return FindMember(obj.GetType(), name);
            var owner = ResolveType(ns, name.Substring(0, dot), line);
            var local = name.Substring(dot + 1);
            if (owner.IsInstanceOfType(obj))
            {
                var own = FindMember(obj.GetType(), local);
                if (own != null) return own;
            }
            return FindMember(owner, local, attachedOnly: true);
        }

        void ApplyPropertyElement(object obj, XElement e)
        {
            var member = MemberOf(obj, e.Name.Namespace, e.Name.LocalName, e)
                ?? throw new XamlParseException($"No property, bindable property, or event found for '{e.Name.LocalName}'", e);
            var children = e.Elements().Where(c => !Ignored(c)).ToList();
            if (children.Count == 0)
            {
                if (e.Value.Trim().Length > 0) SetMember(obj, member, e.Value.Trim(), e);
                return;
            }
            ApplyValues(obj, member, children, e);
        }

        void ApplyContent(object obj, List<XElement> children, XElement e)
        {
            var member = ContentMember(obj.GetType());
            if (member != null) ApplyValues(obj, member, children, e);
            else foreach (var child in children) Create(child, value => AddTo(obj, value, child));
        }

        // One child sets the member; several children, or a child that isn't of the member's type, go into its collection.
        void ApplyValues(object obj, Member member, List<XElement> children, XElement e)
        {
            bool collection = !member.Writable || children.Count > 1
                || (typeof(IEnumerable).IsAssignableFrom(member.Type) && member.Type != typeof(string) && !IsAssignableElement(children[0], member.Type));
            if (!collection)
            {
                Create(children[0], value => SetMember(obj, member, value, children[0]));
                return;
            }
            var target = Get(obj, member);
            if (target == null)
            {
                if (!member.Writable || member.Type.IsAbstract || member.Type.IsInterface) throw new XamlParseException($"{member.Name} holds no collection to add to", e);
                target = Activator.CreateInstance(member.Type);
                SetMember(obj, member, target, e);
            }
            foreach (var child in children) Create(child, value => AddTo(target, value, child));
        }

        bool IsAssignableElement(XElement child, Type type)
        {
            try { return type.IsAssignableFrom(ElementType(child)); }
            catch (XamlParseException) { return false; }
        }

        static object Get(object obj, Member member)
            => member.Clr != null ? member.Clr.GetValue(obj) : ((BindableObject)obj).GetValue(member.Property);

        void AddTo(object collection, object value, XElement child)
        {
            value = Provide(value, collection, null, child);
            var key = XAttr(child, "Key");
            if (collection is ResourceDictionary dictionary)
            {
                if (key != null) dictionary.Add(key, value);
                else if (value is Style style) dictionary.Add(style);
                else if (value is ResourceDictionary merged) dictionary.MergedDictionaries.Add(merged);
                else if (value is StyleSheet sheet) dictionary.Add(sheet);
                else throw new XamlParseException("Resources in ResourceDictionary require a x:Key attribute", child);
                return;
            }
            if (key != null && collection is IDictionary map)
            {
                map.Add(key, value);
                return;
            }
            var add = collection.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "Add" && m.GetParameters().Length == 1)
                .OrderBy(m => m.GetParameters()[0].ParameterType.IsInstanceOfType(value) ? 0 : 1).FirstOrDefault();
            if (add == null) throw new XamlParseException($"Cannot add a {value?.GetType().Name} to {collection.GetType().Name}", child);
            add.Invoke(collection, new[] { Convert(value, add.GetParameters()[0].ParameterType, null, child) });
        }

        void SetMember(object obj, Member member, object value, IXmlLineInfo line)
        {
            if (member.Event != null)
            {
                member.Event.AddEventHandler(obj, Handler(member.Event, (string)value, line));
                return;
            }
            value = Provide(value, obj, member, line);
            var bindable = obj as BindableObject;
            var bp = bindable != null ? member.Property : null;
            if (value is BindingBase binding)
            {
                if (bp == null)
                {
                    if (member.Clr != null && member.Clr.PropertyType.IsInstanceOfType(binding) && member.Clr.CanWrite) { member.Clr.SetValue(obj, binding); return; }
                    throw new XamlParseException($"Cannot assign a binding to {member.Name}: it is not a bindable property", line);
                }
                bindable.SetBinding(bp, binding);
                return;
            }
            if (value is DynamicResource dynamic && bp != null && bindable is Element element)
            {
                element.SetDynamicResource(bp, dynamic.Key);
                return;
            }
            var type = member.Type;
            // a setter's or trigger's value takes the type of its property
            if (member.Name == "Value" && type == typeof(object) && ClrProperty(obj.GetType(), "Property")?.GetValue(obj) is BindableProperty target
                && !(value is DynamicResource) && !(value is BindingBase))
                value = Convert(value, target.ReturnType, ClrProperty(target.DeclaringType, target.PropertyName), line);
            else
                value = Convert(value, type, member.ConverterSource, line);
            if (bp != null && !bp.IsReadOnly) bindable.SetValue(bp, value);
            else if (member.Clr != null && member.Clr.CanWrite && member.Clr.GetSetMethod() != null) member.Clr.SetValue(obj, value);
            else if (member.Clr != null && value is IEnumerable items && !(value is string) && member.Clr.GetValue(obj) is object existing)
                foreach (var item in items) AddTo(existing, item, line as XElement);
            else throw new XamlParseException($"{member.Name} is read-only", line);
        }

        Delegate Handler(EventInfo ev, string methodName, IXmlLineInfo line)
        {
            for (var t = root.GetType(); t != null; t = t.BaseType)
                foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != methodName) continue;
                    var handler = method.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, method, false)
                        : Delegate.CreateDelegate(ev.EventHandlerType, root, method, false);
                    if (handler != null) return handler;
                }
            throw new XamlParseException($"No method {methodName} with correct signature found on type {root.GetType()}", line);
        }

        object Provide(object value, object target, Member member, IXmlLineInfo line)
            => value is IMarkupExtension extension ? extension.ProvideValue(new ServiceProvider(this, target, member?.Property ?? (object)member?.Clr, line)) : value;

        // ---- values

        // An attribute's text: a markup extension when it starts with '{' ("{}" escapes a literal text).
        object Evaluate(string text, object target, Member member, XElement e)
        {
            if (text.StartsWith("{}", StringComparison.Ordinal)) return text.Substring(2);
            if (!text.TrimStart().StartsWith("{", StringComparison.Ordinal)) return text;
            int pos = text.IndexOf('{');
            return new MarkupParser(this, e, target, member?.Property ?? (object)member?.Clr, text).Parse(ref pos);
        }

        internal object Convert(object value, Type type, MemberInfo converterSource, IXmlLineInfo line)
        {
            try
            {
                if (value is string text && converterSource?.GetCustomAttribute<TypeConverterAttribute>() is TypeConverterAttribute attribute)
                    return ((TypeConverter)Activator.CreateInstance(Type.GetType(attribute.ConverterTypeName, true))).ConvertFromInvariantString(text);
                if (value is string s && type == typeof(Type)) return ResolveTypeName(s, line);
                if (value is string p && type == typeof(BindableProperty)) return ResolveProperty(p, line);
                return XamlValues.ConvertTo(value, type);
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw new XamlParseException($"Cannot convert \"{value}\" into {type}: {Inner(ex).Message}", line, Inner(ex)); }
        }

        // A setter's or trigger's property: "Name" of the nearest TargetType, or "Owner.Name".
        BindableProperty ResolveProperty(string text, IXmlLineInfo line)
        {
            int dot = text.LastIndexOf('.');
            Type owner = null;
            if (dot > 0) owner = ResolveTypeName(text.Substring(0, dot), line);
            else
                for (int i = nodes.Count - 1; i >= 0 && owner == null; i--)
                    owner = ClrProperty(nodes[i].GetType(), "TargetType")?.GetValue(nodes[i]) as Type;
            var name = text.Substring(dot + 1);
            var member = owner == null ? null : FindMember(owner, name);
            return member?.Property ?? throw new XamlParseException($"Cannot resolve property \"{text}\"", line);
        }

        internal string ReadFile(string source, IXmlLineInfo line)
        {
            var file = XamlResources.Find(assembly, source, path) ?? throw new XamlParseException($"Resource \"{source}\" not found", line);
            return XamlResources.Read(assembly, file);
        }

        // ---- types

        Type ElementType(XElement e)
        {
            var type = ResolveType(e.Name.Namespace, e.Name.LocalName, e, extension: false, arity: TypeArguments(e).Length);
            return type.IsGenericTypeDefinition ? type.MakeGenericType(TypeArguments(e)) : type;
        }

        Type[] TypeArguments(XElement e)
        {
            var args = XAttr(e, "TypeArguments");
            return args == null ? Type.EmptyTypes : args.Split(',').Select(a => ResolveTypeName(a.Trim(), e)).ToArray();
        }

        // "prefix:Name" (or "Name" in the default namespace) as seen from the element being built.
        internal Type ResolveTypeName(string qualified, IXmlLineInfo line, bool extension = false)
        {
            int colon = qualified.IndexOf(':');
            var element = line as XElement ?? (line as XAttribute)?.Parent;
            XNamespace ns = colon < 0 ? element?.GetDefaultNamespace() ?? FormsNs : element?.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null) throw new XamlParseException($"Undeclared xmlns prefix in \"{qualified}\"", line);
            return ResolveType(ns, qualified.Substring(colon + 1), line, extension);
        }

        internal Type ResolveType(XNamespace ns, string name, IXmlLineInfo line, bool extension = false, int arity = 0)
            => TryResolveType(ns, name, extension, arity) ?? throw new XamlParseException($"Type {name} not found in xmlns {ns.NamespaceName}", line);

        internal Type TryResolveType(XNamespace ns, string name, bool extension, int arity = 0)
        {
            var names = extension ? new[] { name + "Extension", name } : new[] { name, name + "Extension" };
            if (arity > 0) names = names.Select(n => n + "`" + arity).ToArray();
            var uri = ns.NamespaceName;
            // The assembly= part of a clr-namespace or using: URI is dropped, and any other URI is
            // used as a CLR namespace name; FindType then searches by full name across Forms, this
            // assembly, its references and the loaded assemblies, whereas Xamarin.Forms loads the
            // named assembly and maps URIs through XmlnsDefinition attributes.
            string[] clrNamespaces;
            if (XNs.Contains(uri))
            {
                if (arity == 0 && XTypes.TryGetValue(name, out var x)) return x;
                clrNamespaces = new[] { "Xamarin.Forms.Xaml", "System" };
            }
            else if (uri == FormsNs || uri.Length == 0) clrNamespaces = FormsNamespaces;
            else if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal) || uri.StartsWith("using:", StringComparison.Ordinal))
                clrNamespaces = new[] { uri.Substring(uri.IndexOf(':') + 1).Split(';')[0].Trim() };
            else clrNamespaces = new[] { uri };
            foreach (var n in names)
                foreach (var clr in clrNamespaces)
                {
                    var type = FindType(clr + "." + n);
                    if (type != null) return type;
                }
            return null;
        }

        Type FindType(string fullName)
        {
            lock (typeCache)
            {
                if (typeCache.TryGetValue(fullName, out var cached)) return cached;
                Type found = typeof(Element).Assembly.GetType(fullName) ?? assembly.GetType(fullName);
                if (found == null)
                    foreach (var reference in assembly.GetReferencedAssemblies())
                    {
                        try { found = Assembly.Load(reference).GetType(fullName); }
                        catch (Exception) { }
                        if (found != null) break;
                    }
                if (found == null) found = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
                // an assembly that nothing has loaded yet: those beside the application
                if (found == null && !probed)
                {
                    probed = true;
                    foreach (var file in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                        try { Assembly.LoadFrom(file); } catch (Exception) { }
                    found = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
                }
                if (found != null) typeCache[fullName] = found;
                return found;
            }
        }

        // ---- services for markup extensions

        internal bool TryGetResource(string key, out object value)
        {
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                var node = nodes[i];
                if (node is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value)) return true;
                if (node is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out value)) return true;
            }
            value = null;
            return false;
        }

        void ApplyDeferred()
        {
            deferring = false;
            foreach (var action in deferred) action();
            deferred.Clear();
        }

        internal object FindByName(string name)
        {
            foreach (var scope in scopes)
            {
                var found = scope.FindByName(name);
                if (found != null) return found;
            }
            return null;
        }

        internal object Root => root;

        sealed class ServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider, IXamlTypeResolver, IReferenceProvider,
            IXmlLineInfoProvider, IResourceLookup
        {
            readonly XamlLoader loader;

            public ServiceProvider(XamlLoader loader, object target, object property, IXmlLineInfo line)
            {
                this.loader = loader;
                TargetObject = target;
                TargetProperty = property;
                XmlLineInfo = line;
            }

            public object TargetObject { get; }
            public object TargetProperty { get; }
            public object RootObject => loader.Root;
            public IXmlLineInfo XmlLineInfo { get; }

            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
            public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null) => loader.ResolveTypeName(qualifiedTypeName, XmlLineInfo);

            public bool TryResolve(string qualifiedTypeName, out Type type)
            {
                try { type = loader.ResolveTypeName(qualifiedTypeName, XmlLineInfo); }
                catch (XamlParseException) { type = null; }
                return type != null;
            }

            public object FindByName(string name) => loader.FindByName(name);
            public bool TryGetResource(string key, out object value) => loader.TryGetResource(key, out value);
        }

        // {Type positional, Name=value, Name={Nested ...}}: values in single quotes may hold commas and braces.
        sealed class MarkupParser
        {
            readonly XamlLoader loader;
            readonly XElement element;
            readonly object target;
            readonly object property;
            readonly string text;

            public MarkupParser(XamlLoader loader, XElement element, object target, object property, string text)
            {
                this.loader = loader;
                this.element = element;
                this.target = target;
                this.property = property;
                this.text = text;
            }

            public object Parse(ref int pos)
            {
                pos++; // '{'
                SkipSpaces(ref pos);
                int start = pos;
                while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && text[pos] != ',' && text[pos] != '}') pos++;
                var typeName = text.Substring(start, pos - start);
                var type = loader.ResolveTypeName(typeName, element, extension: true);
                var instance = Activator.CreateInstance(type);
                bool first = true;
                while (true)
                {
                    SkipSpaces(ref pos);
                    if (pos >= text.Length) throw new XamlParseException($"Unterminated markup extension: {text}", element);
                    if (text[pos] == '}') { pos++; break; }
                    if (text[pos] == ',') { pos++; SkipSpaces(ref pos); }
                    var name = NameBeforeEquals(ref pos);
                    var member = name != null ? FindMember(type, name) : first ? ContentMember(type) : null;
                    if (member == null) throw new XamlParseException($"{type.Name} has no property {name ?? "for its positional value"}", element);
                    first = false;
                    object value;
                    SkipSpaces(ref pos);
                    if (pos < text.Length && text[pos] == '{') value = Parse(ref pos);
                    else value = ReadText(ref pos);
                    loader.SetMember(instance, member, value, element);
                }
                return instance is IMarkupExtension extension ? extension.ProvideValue(new ServiceProvider(loader, target, property, element)) : instance;
            }

            void SkipSpaces(ref int pos)
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
            }

            string NameBeforeEquals(ref int pos)
            {
                int i = pos;
                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.' || text[i] == ':')) i++;
                int end = i;
                while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                if (end == pos || i >= text.Length || text[i] != '=') return null;
                var name = text.Substring(pos, end - pos);
                pos = i + 1;
                return name;
            }

            string ReadText(ref int pos)
            {
                var sb = new System.Text.StringBuilder();
                if (pos < text.Length && (text[pos] == '\'' || text[pos] == '"'))
                {
                    char quote = text[pos++];
                    while (pos < text.Length && text[pos] != quote)
                    {
                        if (text[pos] == '\\' && pos + 1 < text.Length) pos++;
                        sb.Append(text[pos++]);
                    }
                    pos++;
                    return sb.ToString();
                }
                while (pos < text.Length && text[pos] != ',' && text[pos] != '}')
                {
                    if (text[pos] == '\\' && pos + 1 < text.Length) pos++;
                    sb.Append(text[pos++]);
                }
                return sb.ToString().Trim();
            }
        }
    }

    // Conversions of XAML values to the type of what they are given to: type converters, enums, numbers (invariant),
    // and the implicit conversions of values such as OnPlatform<T>.
    static class XamlValues
    {
        public static T ConvertTo<T>(object value) => (T)ConvertTo(value, typeof(T));

        public static object ConvertTo(object value, Type type)
        {
            if (type == null || value == null) return value;
            if (type.IsInstanceOfType(value)) return value;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            var conversion = Implicit(value.GetType(), value.GetType(), underlying) ?? Implicit(underlying, value.GetType(), underlying);
            if (value is string text)
            {
                if (underlying == typeof(object)) return text;
                var converter = TypeConversion.FindConverter(underlying);
                if (converter != null) return converter.ConvertFromInvariantString(text);
                if (underlying.IsEnum)
                {
                    var parts = text.Split(',', '|').Select(p => p.Trim()).Select(p => p.Substring(p.LastIndexOf('.') + 1));
                    return Enum.Parse(underlying, string.Join(",", parts), true);
                }
                if (underlying == typeof(TimeSpan)) return TimeSpan.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                if (underlying == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
                if (underlying.IsAssignableFrom(typeof(List<string>))) return new ListStringTypeConverter().ConvertFromInvariantString(text);
                if (typeof(IConvertible).IsAssignableFrom(underlying))
                    return System.Convert.ChangeType(text.Trim(), underlying, System.Globalization.CultureInfo.InvariantCulture);
                if (conversion != null) return conversion.Invoke(null, new[] { value });
                throw new InvalidOperationException($"no converter from text to {type}");
            }
            if (conversion != null) return ConvertTo(conversion.Invoke(null, new[] { value }), type);
            if (underlying == typeof(string)) return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (underlying.IsEnum) return Enum.ToObject(underlying, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                return System.Convert.ChangeType(value, underlying, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        static MethodInfo Implicit(Type declaring, Type from, Type to)
            => declaring.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit"
                && to.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
    }
}
