/*
 * Checks the client's XAML against the compiled view model types read with Mono.Cecil. Walk
 * descends each view's element tree and keeps the data-context type in effect at each element,
 * together with the chain of ancestors and the x:Name elements. Check queues every binding path,
 * and the queued actions run only after a file has been walked, so ElementName lookups also see
 * names declared further down. Follow then resolves each path one member at a time through
 * FindMember and records every missing member or unknown type. A second test requires every
 * FindName("...") literal in the client's C# to be some view's x:Name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Mono.Cecil;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// WPF can't run here, so each view is checked by reading it: every binding path of the
    /// client's XAML is followed, member by member, through the view model type that is its data
    /// context (a view's d:DataContext, a DataTemplate's DataType, a DataContext binding, or the
    /// element an ElementName or RelativeSource names), read from the client assembly's metadata.
    /// </summary>
    public class ViewBindingsTests
    {
        /// <summary>
        /// XAML language namespace, used for x:Name.
        /// </summary>
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// Designer namespace, used for d:DataContext.
        /// </summary>
        private static readonly XNamespace D = "http://schemas.microsoft.com/expression/blend/2008";

        private readonly ModuleDefinition client;
        private readonly string src;
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// Deferred checks, run after every file has been walked.
        /// </summary>
        private readonly List<Action> checks = new List<Action>();
        /// <summary>
        /// Counts member steps resolved, not bindings.
        /// </summary>
        private int checkedPaths;
        /// <summary>
        /// Data-context type of MainWindow, used when a RelativeSource names Window and no Window
        /// ancestor exists in the file.
        /// </summary>
        private TypeReference mainWindowScope;

        public ViewBindingsTests()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(dir.FullName);
            // Reads each exe in the output folder and keeps the one that defines
            // InteractiveGameClientWPF.MainWindow; First throws if none does. The resolver
            // searches the same folder so that base types from referenced assemblies there can be
            // resolved.
            client = Directory.GetFiles(dir.FullName, "*.exe")
                .Select(f => ModuleDefinition.ReadModule(f, new ReaderParameters { AssemblyResolver = resolver }))
                .First(m => m.GetType("InteractiveGameClientWPF.MainWindow") != null);
            while (!File.Exists(Path.Combine(dir.FullName, "InteractiveGame.sln")))
                dir = dir.Parent;
            src = Path.Combine(dir.FullName, "InteractiveGameClientWPF", "src");
        }

        /// <summary>
        /// Sorted so files, and therefore errors, come in a stable order.
        /// </summary>
        private IEnumerable<string> XamlFiles() => Directory.GetFiles(src, "*.xaml", SearchOption.AllDirectories).OrderBy(f => f);

        [Fact]
        public void EveryBindingPathIsAMemberOfItsViewModel()
        {
            var main = XDocument.Load(Path.Combine(src, "MainWindow.xaml"), LoadOptions.SetLineInfo);
            mainWindowScope = DesignType(main.Root);
            Assert.NotNull(mainWindowScope);
            foreach (var file in XamlFiles())
            {
                var doc = XDocument.Load(file, LoadOptions.SetLineInfo);
                // Popups whose designer sample data (Design*VM) is all they declare are left out.
                if ((DesignType(doc.Root)?.Name ?? "").StartsWith("Design"))
                    continue;
                // x:Name to data-context type, kept separately for each file.
                var names = new Dictionary<string, TypeReference>();
                Walk(doc.Root, null, new List<(XElement, TypeReference)>(), names, Path.GetFileName(file));
            }
            checks.ForEach(c => c());
            // A low count means the walk reached few bindings, so the test fails instead of
            // passing on little.
            Assert.True(checkedPaths > 700, "bindings checked: " + checkedPaths);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        [Fact]
        public void NamesTheCodeFindsExistInTheViews()
        {
            var names = new HashSet<string>(XamlFiles().SelectMany(f => XDocument.Load(f).Descendants())
                .Select(e => (string)e.Attribute(X + "Name")).Where(n => n != null));
            var wanted = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"FindName\(""(\w+)""\)").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            // Guards against the regex finding nothing, which would make the check below pass
            // trivially.
            Assert.Contains("EventHistoryList", wanted);
            Assert.All(wanted, n => Assert.Contains(n, names));
        }

        private void Walk(XElement e, TypeReference scope, List<(XElement el, TypeReference scope)> up, Dictionary<string, TypeReference> names, string file)
        {
            // Location label, used in error messages, from the line info that
            // LoadOptions.SetLineInfo keeps.
            string where = file + ":" + ((System.Xml.IXmlLineInfo)e).LineNumber;
            var dataContext = e.Attribute("DataContext");
            if (dataContext != null)
                scope = Check(dataContext.Value, scope, up, names, where);
            var design = DesignType(e);
            // A d:DataContext overrides the scope, and a DataTemplate's DataType overrides both.
            if (design != null)
                scope = design;
            if (e.Name.LocalName == "DataTemplate" && e.Attribute("DataType") != null)
                scope = TypeOf(e, e.Attribute("DataType").Value, where);
            // The name records the scope after this element's own context changes.
            if (e.Attribute(X + "Name") != null)
                names[e.Attribute(X + "Name").Value] = scope;
            // A copy that includes this element, so siblings never see each other's entries and
            // RelativeSource lookups can match the element itself.
            var upHere = new List<(XElement, TypeReference)>(up) { (e, scope) };
            foreach (var a in e.Attributes().Where(a => a.Name.LocalName != "DataContext"))
            {
                if (a.Value.StartsWith("{Binding"))
                    Check(a.Value, scope, upHere, names, where);
                // Each x:Static reference is checked later by confirming the named member exists
                // on its type; "+" marks a nested type.
                foreach (Match m in Regex.Matches(a.Value, @"\{x:Static (\w+):([\w.+]+)\.(\w+)\}"))
                    checks.Add(() => { var t = Resolve(TypeOf(e, "{x:Type " + m.Groups[1].Value + ":" + m.Groups[2].Value + "}", where)); if (t != null) Member(t, m.Groups[3].Value, where); });
            }
            // Binding written as an element is rebuilt as markup: <Binding Path="Name"
            // ElementName="list"/> becomes "{Binding Path=Name, ElementName=list}".
            if (e.Name.LocalName == "Binding")
                Check("{Binding " + string.Join(", ", e.Attributes().Select(a => a.Name.LocalName + "=" + a.Value)) + "}", scope, upHere, names, where);
            foreach (var child in e.Elements())
                Walk(child, scope, upHere, names, file);
        }

        /// <summary>Queues the check of one binding; returns the type its path leads to, where known.</summary>
        private TypeReference Check(string binding, TypeReference scope, List<(XElement el, TypeReference scope)> up, Dictionary<string, TypeReference> names, string where)
        {
            // Strips "{Binding" and the final "}" before splitting.
            var parts = SplitTop(binding.Substring("{Binding".Length, binding.Length - "{Binding".Length - 1));
            // The positional path is the first part without "="; otherwise Path= is used; failing
            // both, "" means the data context itself.
            string path = parts.FirstOrDefault(p => !p.Contains("=")) ?? Value(parts, "Path") ?? "";
            string element = Value(parts, "ElementName"), relative = Value(parts, "RelativeSource"), source = Value(parts, "Source");
            // Only Source={x:Static ...} is followed, and the static member's type becomes the
            // scope; any other Source leaves the binding unchecked.
            if (source != null)
            {
                var m = Regex.Match(source, @"\{x:Static (\w+):([\w.]+)\.(\w+)\}");
                if (!m.Success) return null;
                // The namespace prefix is resolved on the innermost element of the chain.
                var owner = Resolve(TypeOf(up.Last().el, "{x:Type " + m.Groups[1].Value + ":" + m.Groups[2].Value + "}", where));
                scope = owner == null ? null : Member(owner, m.Groups[3].Value, where);
            }
            else if (element != null || relative != null)
            {
                // ElementName and RelativeSource bindings are checked only when they go through
                // DataContext; bindings to control properties are skipped.
                if (!path.StartsWith("DataContext.")) return null;
                path = path.Substring("DataContext.".Length);
                if (element != null)
                {
                    // Deferred so that an element named later in the same file is still found.
                    checks.Add(() => { if (names.TryGetValue(element, out var s)) Follow(s, path, where); else errors.Add(where + ": no element " + element); });
                    return null;
                }
                var ancestor = Regex.Match(relative, @"AncestorType=(\w+)(?:, AncestorLevel=(\d+))?");
                int level = ancestor.Groups[2].Success ? int.Parse(ancestor.Groups[2].Value) : 1;
                // Nearest ancestor first. With AncestorType=UserControl, AncestorLevel=2, the
                // first matching UserControl is skipped and the second one's scope is used.
                var found = up.Where(u => u.el.Name.LocalName == ancestor.Groups[1].Value).Reverse().Skip(level - 1).Select(u => u.scope).FirstOrDefault();
                // A Window ancestor that is not in this file, or one without a known scope, falls
                // back to the main window's type.
                scope = found ?? (ancestor.Groups[1].Value == "Window" ? mainWindowScope : null);
                if (scope == null) { errors.Add(where + ": no " + relative); return null; }
            }
            else if (scope == null)
            {
                errors.Add(where + ": binding " + binding + " has no known data context");
                return null;
            }
            var target = scope;
            checks.Add(() => Follow(target, path, where));
            // Returns the path's type at once, without reporting errors, so a DataContext binding
            // can set the scope for the rest of the walk; the queued Follow reports problems.
            return FollowQuiet(scope, path);
        }

        /// <summary>
        /// "Settings.Name" takes two steps. The walk stops silently at a type the resolver cannot
        /// load, and stops after a missing member because Member has already recorded the error.
        /// </summary>
        private void Follow(TypeReference type, string path, string where)
        {
            foreach (var step in Steps(path))
            {
                var t = Resolve(type);
                if (t == null) return;
                checkedPaths++;
                type = Member(t, step, where);
                if (type == null) return;
            }
        }

        private TypeReference FollowQuiet(TypeReference type, string path)
        {
            foreach (var step in Steps(path))
            {
                var t = Resolve(type);
                type = t == null ? null : FindMember(t, step);
                if (type == null) return null;
            }
            return type;
        }

        /// <summary>
        /// "." binds to the context itself and has no steps.
        /// </summary>
        private static IEnumerable<string> Steps(string path) =>
            path == "." ? Enumerable.Empty<string>() : path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

        private TypeReference Member(TypeDefinition t, string name, string where)
        {
            var type = FindMember(t, name);
            if (type == null) errors.Add(where + ": " + t.FullName + " has no member " + name);
            return type;
        }

        /// <summary>A public property (or static field) of the type, its bases or its interfaces.</summary>
        private static TypeReference FindMember(TypeDefinition t, string name)
        {
            for (var cur = t; cur != null; cur = Resolve(cur.BaseType))
            {
                var p = cur.Properties.FirstOrDefault(x => x.Name == name && x.GetMethod != null && x.GetMethod.IsPublic);
                if (p != null) return p.PropertyType;
                var f = cur.Fields.FirstOrDefault(x => x.Name == name && x.IsPublic && x.IsStatic);
                if (f != null) return f.FieldType;
                foreach (var i in cur.Interfaces.Select(i => Resolve(i.InterfaceType)).Where(i => i != null))
                {
                    var found = FindMember(i, name);
                    if (found != null) return found;
                }
            }
            return null;
        }

        private static TypeDefinition Resolve(TypeReference t)
        {
            if (t == null) return null;
            // Generic instances are resolved through their open definition, so List<Foo> is looked
            // up as List`1.
            if (t is GenericInstanceType g) t = g.ElementType;
            // A type whose assembly cannot be found resolves to null, and checks through it stop
            // without error.
            try { return t.Resolve(); } catch (AssemblyResolutionException) { return null; }
        }

        private TypeReference DesignType(XElement e)
        {
            var a = e.Attribute(D + "DataContext");
            // Rewrites {d:DesignInstance Type=p:Name, ...} into {x:Type p:Name} so that TypeOf can
            // resolve it.
            return a == null ? null : TypeOf(e, Regex.Replace(a.Value, @"\{d:DesignInstance (Type=)?([\w:.+`]+)[^}]*\}", "{x:Type $2}"), "d:DataContext");
        }

        /// <summary>The client type an {x:Type p:Name} names, through the prefix's clr-namespace.</summary>
        private TypeReference TypeOf(XElement e, string markup, string where)
        {
            var m = Regex.Match(markup, @"\{x:Type (\w+):([\w.+`]+)\}");
            var ns = m.Success ? e.GetNamespaceOfPrefix(m.Groups[1].Value) : null;
            // Only a plain "clr-namespace:N" is accepted; a namespace with any other form is
            // reported as an unknown type.
            var clr = ns == null ? null : Regex.Match(ns.NamespaceName, @"^clr-namespace:([\w.]+)$");
            // Cecil separates nested types with "/", so "+" is replaced.
            var type = clr != null && clr.Success ? client.GetType(clr.Groups[1].Value + "." + m.Groups[2].Value.Replace('+', '/')) : null;
            if (type == null) errors.Add(where + ": unknown type " + markup);
            return type;
        }

        /// <summary>
        /// Value of the first "key=" part, or null when there is none.
        /// </summary>
        private static string Value(List<string> parts, string key) =>
            parts.Where(p => p.StartsWith(key + "=")).Select(p => p.Substring(key.Length + 1)).FirstOrDefault();

        /// <summary>Comma-separated parts of a markup extension, nested braces kept whole.</summary>
        private static List<string> SplitTop(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            // Running one step past the end flushes the last part. "Path=A,
            // Converter={StaticResource C}" gives two parts because commas are split only at depth
            // zero; empty parts are dropped.
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    var part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0) parts.Add(part);
                    start = i + 1;
                }
                else if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
            }
            return parts;
        }
    }
}
