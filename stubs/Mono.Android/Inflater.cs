// Stand-in for Android's resource system and layout inflater: builds views from the app's own layout,
// menu and string XML files in Resources/ next to its assembly, naming them through its Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Support.Design.Internal;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    static class Inflater
    {
        static readonly object gate = new();
        static Dictionary<(string, int), string> names;
        static Dictionary<string, int> ids;
        static Dictionary<string, string> strings;
        static int nextId = -2;

        /// <summary>
        /// A name the Resource class does not list gets a fresh negative id here, counting down
        /// from -2, whereas Android's resource ids are positive numbers that aapt generates.
        /// </summary>
        internal static string AppDir => Path.GetDirectoryName(Device.App.Location);

        /// <summary>Reads the app's Resource class (Xamarin's designer: nested Layout, Id, Menu, ... of int constants) once.</summary>
        static void Load()
        {
            if (names != null) return;
            var r = Device.App.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)
                ?? throw new InvalidOperationException("the app has no Resource class");
            var n = new Dictionary<(string, int), string>();
            ids = new Dictionary<string, int>();
            foreach (var kind in r.GetNestedTypes())
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    n[(kind.Name, (int)f.GetValue(null))] = f.Name;
                    if (kind.Name == "Id") ids[f.Name] = (int)f.GetValue(null);
                }
            var values = Path.Combine(AppDir, "Resources", "values");
            strings = (Directory.Exists(values) ? Directory.GetFiles(values, "*.xml") : new string[0])
                .SelectMany(f => XDocument.Load(f).Root.Elements("string"))
                .GroupBy(e => (string)e.Attribute("name")).ToDictionary(g => g.Key, g => g.Last().Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n"));
            names = n;
        }

        internal static string Name(string kind, int value)
        {
            lock (gate) { Load(); return names.GetValueOrDefault((kind, value)); }
        }

        /// <summary>The Resource.Id value of a name, or a new id for a name the code never looks up.</summary>
        static int IdOf(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = nextId--;
            return id;
        }

        internal static View Inflate(Context context, string kind, int resource)
        {
            lock (gate)
            {
                Load();
                var name = names.GetValueOrDefault((kind, resource)) ?? throw new InvalidOperationException($"no Resource.{kind} 0x{resource:x}");
                return Build(context, Xml("layout", name), null);
            }
        }

        static XElement Xml(string folder, string name)
        {
            var dir = Path.Combine(AppDir, "Resources", folder);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase)) : null;
            return XDocument.Load(file ?? throw new FileNotFoundException($"Resources/{folder}/{name}.xml not found")).Root;
        }

        static string Attr(XElement e, string name) =>
            e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName != "http://schemas.android.com/tools")?.Value;

        static string Ref(string value) => value?.Substring(value.IndexOf('/') + 1);

        static string Text(string value) => value != null && value.StartsWith("@string/") ? strings.GetValueOrDefault(Ref(value), value) : value;

        static View Build(Context context, XElement e, ViewGroup parent)
        {
            var tag = e.Name.LocalName;
            if (tag == "include")
            {
                // Only id and visibility carry over from the include tag, while Android also lets
                // an include's layout_ attributes override the included root's.
                var root = Xml("layout", Ref(Attr(e, "layout")));
                tag = root.Name.LocalName;
                var copy = new XElement(root);
                foreach (var a in e.Attributes().Where(a => a.Name.LocalName is "id" or "visibility")) copy.SetAttributeValue(a.Name, a.Value);
                e = copy;
            }
            // A merge root with no parent returns null here, where Android's inflater throws an
            // InflateException, because merge needs a root to attach to.
            if (tag == "merge")
            {
                foreach (var child in e.Elements()) Build(context, child, parent);
                return parent;
            }
            var v = (View)Activator.CreateInstance(Resolve(tag, e.HasElements));
            v.Context = context;
            if (Attr(e, "id") is string id) v.Id = IdOf(v.IdName = Ref(id));
            var vis = Attr(e, "visibility");
            v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (v is TextView t)
            {
                t.Text = Text(Attr(e, "text"));
                t.Hint = Text(Attr(e, "hint"));
            }
            if (v is NavigationView nav && Attr(e, "menu") is string menu)
                nav.menu.Items.AddRange(Xml("menu", Ref(menu)).Descendants().Where(i => i.Name.LocalName == "item" && Attr(i, "id") != null)
                    .Select(i => new Views.MenuItem(IdOf(Ref(Attr(i, "id"))), Ref(Attr(i, "id")), Text(Attr(i, "title"))) { Visible = Attr(i, "visible") != "false" }));
            parent?.AddView(v);
            if (v is ViewGroup g)
                foreach (var child in e.Elements()) Build(context, child, g);
            return v;
        }

        /// <summary>A plain tag names a class of Android.Widget, .Views or .Webkit; a Java name maps package by package.</summary>
        static Type Resolve(string tag, bool hasChildren)
        {
            if (tag == "ImageButton") return typeof(Android.Support.V7.Widget.AppCompatImageButton);
            var candidates = tag.Contains('.')
                ? new[] { string.Join(".", tag.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1))) }
                : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => ns + tag);
            // A tag that names no View class falls back to a plain View or ViewGroup in this stub,
            // whereas Android's inflater throws an InflateException for a class it cannot find.
            return candidates.Select(typeof(View).Assembly.GetType).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t))
                ?? (hasChildren ? typeof(ViewGroup) : typeof(View));
        }

        /// <summary>The view and all below it (not list rows, which belong to their list).</summary>
        internal static IEnumerable<View> All(View v)
        {
            if (v == null) yield break;
            yield return v;
            if (v is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var d in All(c)) yield return d;
        }
    }
}
