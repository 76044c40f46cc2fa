// Stand-in for the Xamarin.Forms XAML build step: for each .xaml handed in as AdditionalFiles that names an x:Class,
// writes the partial class with its root type, one field per x:Name (outside templates) and InitializeComponent(),
// which loads the embedded XAML and then fills the fields from the page's name scope. A class that already has a
// written InitializeComponent() is left alone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Xamarin.Forms.Build
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        static readonly string[] XamlNs = { "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };

        static readonly Dictionary<string, string> XTypes = new Dictionary<string, string>
        {
            ["Object"] = "object", ["Boolean"] = "bool", ["Byte"] = "byte", ["Int16"] = "short", ["Int32"] = "int", ["Int64"] = "long",
            ["Single"] = "float", ["Double"] = "double", ["Decimal"] = "decimal", ["Char"] = "char", ["String"] = "string",
            ["TimeSpan"] = "global::System.TimeSpan", ["DateTime"] = "global::System.DateTime", ["Uri"] = "global::System.Uri", ["Array"] = "global::System.Array",
        };

        sealed class Page
        {
            public string Path, ClassName, BaseType;
            public List<(string Name, string Type, string Modifier)> Fields = new List<(string, string, string)>();
            // attributes that may name a handler: element type, attribute, method, line, column
            public List<(string Type, string Event, string Method, int Line, int Column)> Handlers = new List<(string, string, string, int, int)>();
            public string Error;
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var pages = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((t, ct) => Read(t.Path, t.GetText(ct)?.ToString()))
                .Where(p => p != null);
            context.RegisterSourceOutput(pages.Collect().Combine(context.CompilationProvider), (spc, pair) =>
            {
                // one class from one file: a second XAML for the same x:Class is reported, not built
                foreach (var group in pair.Left.GroupBy(p => p.ClassName ?? p.Path))
                {
                    var files = group.OrderBy(p => p.Path, StringComparer.Ordinal).ToList();
                    if (files.Count > 1)
                        spc.ReportDiagnostic(Diagnostic.Create(new DiagnosticDescriptor("XFG002", "Two XAML files for one class",
                            "{0} is the x:Class of {1}; only the first is built", "Xaml", DiagnosticSeverity.Error, true), Location.None,
                            group.Key, string.Join(", ", files.Select(f => f.Path))));
                    Emit(spc, files[0], pair.Right);
                }
            });
        }

        static Page Read(string path, string text)
        {
            if (text == null) return null;
            var page = new Page { Path = path };
            try
            {
                var root = XDocument.Parse(text, LoadOptions.SetLineInfo).Root;
                var cls = XAttr(root, "Class");
                if (cls == null) return null;
                page.ClassName = cls;
                page.BaseType = TypeName(root, root);
                foreach (var e in root.DescendantsAndSelf())
                {
                    if (!e.Name.LocalName.Contains("."))
                        foreach (var a in e.Attributes().Where(a => a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains(".")
                            && System.Text.RegularExpressions.Regex.IsMatch(a.Value, @"^[A-Za-z_]\w*$")))
                        {
                            var line = (System.Xml.IXmlLineInfo)a;
                            page.Handlers.Add((ClrName(e.Name, e).Substring(8), a.Name.LocalName, a.Value, line.LineNumber, line.LinePosition));
                        }
                    if (e == root) continue;
                    var name = XAttr(e, "Name");
                    if (name == null || InTemplate(e, root)) continue;
                    var modifier = (XAttr(e, "FieldModifier") ?? "private").ToLowerInvariant();
                    if (modifier == "notpublic") modifier = "internal";
                    page.Fields.Add((name, TypeName(e, e), modifier));
                }
            }
            catch (Exception ex)
            {
                page.Error = ex.Message;
            }
            return page;
        }

        static string XAttr(XElement e, string local)
            => XamlNs.Select(ns => (string)e.Attribute(XName.Get(local, ns))).FirstOrDefault(v => v != null);

        // Names inside a DataTemplate or ControlTemplate belong to each instance of the template, not to the page.
        static bool InTemplate(XElement e, XElement root)
        {
            for (var p = e.Parent; p != null && p != root; p = p.Parent)
                if (p.Name.LocalName == "DataTemplate" || p.Name.LocalName == "ControlTemplate") return true;
            return false;
        }

        // The C# type of an element: its xmlns gives the namespace, x:TypeArguments the generic arguments.
        static string TypeName(XElement e, XElement scope)
        {
            var type = ClrName(e.Name, scope);
            var args = XAttr(e, "TypeArguments");
            if (args == null) return type;
            var names = args.Split(',').Select(a => a.Trim()).Select(a =>
            {
                int colon = a.IndexOf(':');
                var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(a.Substring(0, colon));
                return ClrName(ns + a.Substring(colon + 1), scope);
            });
            return type + "<" + string.Join(", ", names) + ">";
        }

        static string ClrName(XName name, XElement scope)
        {
            var ns = name.NamespaceName;
            if (XamlNs.Contains(ns)) return XTypes.TryGetValue(name.LocalName, out var x) ? x : "global::System." + name.LocalName;
            if (ns == FormsNs || ns.Length == 0) return "global::Xamarin.Forms." + name.LocalName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var clr = ns.Substring(14);
                int semi = clr.IndexOf(';');
                if (semi >= 0) clr = clr.Substring(0, semi);
                return "global::" + clr.Trim() + "." + name.LocalName;
            }
            if (ns.StartsWith("using:", StringComparison.Ordinal)) return "global::" + ns.Substring(6) + "." + name.LocalName;
            return "global::" + ns + "." + name.LocalName;
        }

        // An event named in XAML is bound to a method of the class: a method missing there is reported (warning XFG003),
        // as the page would fail to load.
        static void CheckHandlers(SourceProductionContext spc, Page page, INamedTypeSymbol cls, Compilation compilation)
        {
            foreach (var h in page.Handlers)
            {
                var type = compilation.GetTypeByMetadataName(h.Type);
                bool isEvent = false;
                for (var t = type; t != null && !isEvent; t = t.BaseType) isEvent = t.GetMembers(h.Event).OfType<IEventSymbol>().Any();
                if (!isEvent) continue;
                bool found = false;
                for (var t = cls; t != null && !found; t = t.BaseType) found = t.GetMembers(h.Method).OfType<IMethodSymbol>().Any();
                if (found) continue;
                var position = new LinePosition(h.Line - 1, h.Column - 1);
                spc.ReportDiagnostic(Diagnostic.Create(new DiagnosticDescriptor("XFG003", "Handler not found",
                    "No method {0} found on type {1} for the event {2}", "Xaml", DiagnosticSeverity.Warning, true),
                    Location.Create(page.Path, new TextSpan(0, 0), new LinePositionSpan(position, position)), h.Method, page.ClassName, h.Event));
            }
        }

        static void Emit(SourceProductionContext spc, Page page, Compilation compilation)
        {
            if (page.Error != null)
            {
                spc.ReportDiagnostic(Diagnostic.Create(new DiagnosticDescriptor("XFG001", "XAML not read", "{0}: {1}", "Xaml",
                    DiagnosticSeverity.Warning, true), Location.None, page.Path, page.Error));
                return;
            }
            var existing = compilation.GetTypeByMetadataName(page.ClassName);
            if (existing != null) CheckHandlers(spc, page, existing, compilation);
            if (existing != null && existing.GetMembers("InitializeComponent").OfType<IMethodSymbol>().Any(m => m.Parameters.Length == 0)) return;

            int dot = page.ClassName.LastIndexOf('.');
            var ns = dot < 0 ? null : page.ClassName.Substring(0, dot);
            var name = page.ClassName.Substring(dot + 1);
            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated>written from " + System.IO.Path.GetFileName(page.Path) + "</auto-generated>");
            sb.AppendLine("#nullable disable");
            if (ns != null) sb.AppendLine("namespace " + ns + "\n{");
            sb.AppendLine("    partial class " + name + " : " + page.BaseType + "\n    {");
            // a field that the class already declares keeps its declaration (and its type) and is filled all the same
            var named = page.Fields.GroupBy(f => f.Name).Select(g => g.First()).ToList();
            var fields = named.Where(f => existing == null || existing.GetMembers(f.Name).IsEmpty).ToList();
            var filled = named.Select(f => (f.Name, Type: existing == null || existing.GetMembers(f.Name).IsEmpty ? f.Type
                : existing.GetMembers(f.Name).OfType<IFieldSymbol>().FirstOrDefault(x => !x.IsReadOnly && !x.IsConst)?.Type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)))
                .Where(f => f.Type != null).ToList();
            foreach (var f in fields)
                sb.AppendLine("        " + f.Modifier + " " + f.Type + " " + f.Name + ";");
            sb.AppendLine();
            sb.AppendLine("        private void InitializeComponent()\n        {");
            sb.AppendLine("            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(" + name + "));");
            foreach (var f in filled)
                sb.AppendLine("            " + f.Name + " = global::Xamarin.Forms.NameScopeExtensions.FindByName<" + f.Type + ">(this, \"" + f.Name + "\");");
            sb.AppendLine("        }\n    }");
            if (ns != null) sb.AppendLine("}");
            spc.AddSource(page.ClassName + ".xaml.g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
        }
    }
}
