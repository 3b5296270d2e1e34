// Stand-in for Mono.Android: Android.Views.LayoutInflater, building views from Resources/layout/<name>.xml.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>Reads a layout: element names become view types (Android short names, android.support.* full names,
    /// app views by their C# names), and android:id/text/visibility/... set their state; &lt;include&gt;, &lt;merge&gt; and
    /// &lt;fragment&gt; (through the activity's OnCreateFragmentView) are followed.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = Platform.AndroidNs;
        static readonly ConcurrentDictionary<string, XElement> layouts = new ConcurrentDictionary<string, XElement>();
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        public Context Context { get; }

        LayoutInflater(Context context) { Context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Builds the layout; with attachToRoot the result is added to root and root is returned.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = Layout(resource);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(element, root);
                return root;
            }
            var view = Build(element, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        static XElement Layout(int resource)
        {
            var name = Platform.ResourceName(resource);
            if (name == null || Platform.ResourceType(resource) != "layout") throw new InflateException("No layout resource " + resource);
            // Layouts are read from plain XML files under ResourcesDirectory and cached by name
            // for the life of the process, where Android reads compiled layouts from the APK.
            return layouts.GetOrAdd(name, n =>
            {
                var path = Path.Combine(Platform.ResourcesDirectory, "layout", n + ".xml");
                if (!File.Exists(path)) throw new InflateException("Layout file missing: " + path);
                return XDocument.Load(path).Root;
            });
        }

        void AddChildren(XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                // A requestFocus element is skipped here, while Android gives focus to the
                // enclosing view.
                if (child.Name.LocalName == "include") Include(child, parent);
                else if (child.Name.LocalName == "requestFocus") continue;
                else parent.AddView(Build(child, parent));
            }
        }

        void Include(XElement include, ViewGroup parent)
        {
            var layoutId = Platform.ResolveReference((string)include.Attribute("layout"));
            var element = Layout(layoutId);
            if (element.Name.LocalName == "merge") { AddChildren(element, parent); return; }
            var view = Build(element, parent);
            var id = Platform.ResolveReference((string)include.Attribute(A + "id"));
            if (id != 0) view.Id = id;
            if (include.Attribute(A + "visibility") != null) view.Visibility = Visibility((string)include.Attribute(A + "visibility"));
            if (include.Attribute(A + "layout_width") != null && include.Attribute(A + "layout_height") != null)
                view.LayoutParameters = LayoutParams(include, parent);
            parent.AddView(view);
        }

        /// <summary>Creates the element's view with its state and children (not attached to parent).</summary>
        View Build(XElement e, ViewGroup parent)
        {
            var attrs = new XmlAttributeSet(e);
            var id = Platform.ResolveReference((string)e.Attribute(A + "id"));
            View view;
            if (e.Name.LocalName == "fragment")
            {
                var className = (string)e.Attribute(A + "name") ?? (string)e.Attribute("class");
                // A fragment is built only by the activity's OnCreateFragmentView. With no host,
                // an empty FrameLayout stands in, where Android creates the named Fragment class
                // itself.
                view = (Context as Activity)?.OnCreateFragmentView(className, id, parent);
                if (view == null)
                {
                    Log.Warn("LayoutInflater", "no host for <fragment " + className + ">");
                    view = new FrameLayout(Context, attrs);
                }
                if (id != 0) view.Id = id;
                view.LayoutParameters = LayoutParams(e, parent);
                return view;
            }
            var typeName = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
            view = Create(ViewType(typeName), attrs);
            if (id != 0) view.Id = id;
            view.LayoutParameters = LayoutParams(e, parent);
            // After construction, only the attributes read in Apply set state. Padding, gravity,
            // text size and the rest take effect only if the view's own constructor reads them
            // from the attribute set.
            Apply(e, view);
            if (view is ViewGroup group) AddChildren(e, group);
            view.OnFinishInflate();
            return view;
        }

        View Create(Type type, IAttributeSet attrs)
        {
            var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            try
            {
                if (withAttrs != null) return (View)withAttrs.Invoke(new object[] { Context, attrs });
                var plain = type.GetConstructor(new[] { typeof(Context) })
                    ?? throw new InflateException(type.FullName + " has no (Context) or (Context, IAttributeSet) constructor");
                return (View)plain.Invoke(new object[] { Context });
            }
            catch (TargetInvocationException ex) { throw new InflateException("Error inflating " + type.FullName + ": " + ex.InnerException.Message, ex.InnerException); }
        }

        static Type ViewType(string name) => types.GetOrAdd(name, n =>
        {
            var stubs = typeof(View).Assembly;
            Type t = null;
            if (!n.Contains('.'))
                t = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => stubs.GetType(ns + n)).FirstOrDefault(x => x != null);
            else if (n.StartsWith("android."))
            {
                var csName = string.Join(".", n.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));
                t = stubs.GetType(csName) ?? Platform.AppAssembly?.GetType(csName);
            }
            else
            {
                foreach (var asm in new[] { Platform.AppAssembly, stubs }.Where(a => a != null))
                {
                    t = asm.GetType(n) ?? asm.GetType(n, false, true);
                    if (t != null) break;
                }
            }
            if (t == null || !typeof(View).IsAssignableFrom(t)) throw new InflateException("Unknown view type <" + n + ">");
            return t;
        });

        static void Apply(XElement e, View view)
        {
            string Attr(string name) => (string)e.Attribute(A + name);
            if (Attr("visibility") is string vis) view.Visibility = Visibility(vis);
            if (Attr("enabled") == "false") view.Enabled = false;
            // Backgrounds are set only from app resource references. A literal colour such as
            // #FF0000, or an @android: reference, is ignored, unlike Android.
            if (Attr("background") is string bg && Platform.ResolveReference(bg) is int bgId && bgId != 0) view.SetBackgroundResource(bgId);
            if (view is TextView tv)
            {
                if (Attr("text") is string text) tv.Text = Platform.ResolveText(text);
                if (Attr("hint") is string hint) tv.Hint = Platform.ResolveText(hint);
                if (Attr("textAllCaps") == "true") tv.SetAllCaps(true);
                if (int.TryParse(Attr("maxLines"), out var lines)) tv.SetMaxLines(lines);
            }
            if (view is CompoundButton cb && Attr("checked") == "true") cb.Checked = true;
            if (view is ImageView iv)
            {
                var src = Attr("src") ?? (string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == "srcCompat");
                var srcId = Platform.ResolveReference(src);
                if (srcId != 0) iv.SetImageResource(srcId);
            }
            if (view is ProgressBar pb)
            {
                if (int.TryParse(Attr("max"), out var max)) pb.Max = max;
                if (int.TryParse(Attr("progress"), out var progress)) pb.Progress = progress;
            }
        }

        static ViewStates Visibility(string value) =>
            value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;

        static ViewGroup.LayoutParams LayoutParams(XElement e, ViewGroup parent)
        {
            int width = Dimension((string)e.Attribute(A + "layout_width")), height = Dimension((string)e.Attribute(A + "layout_height"));
            var lp = parent?.GenerateLayoutParams(width, height) ?? new ViewGroup.MarginLayoutParams(width, height);
            if (lp is ViewGroup.MarginLayoutParams m)
            {
                // Only the four physical sides and layout_margin are read. layout_marginStart,
                // End, Horizontal and Vertical are ignored here.
                int Margin(string side) => e.Attribute(A + ("layout_margin" + side)) is XAttribute a ? Dimension((string)a)
                    : e.Attribute(A + "layout_margin") is XAttribute all ? Dimension((string)all) : 0;
                m.LeftMargin = Margin("Left"); m.TopMargin = Margin("Top"); m.RightMargin = Margin("Right"); m.BottomMargin = Margin("Bottom");
            }
            return lp;
        }

        static int Dimension(string value)
        {
            switch (value)
            {
                case null: case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
                case "match_parent": case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
            }
            var metrics = Android.Content.Res.Resources.Instance.DisplayMetrics;
            foreach (var (suffix, unit) in new[] { ("dip", ComplexUnitType.Dip), ("dp", ComplexUnitType.Dip), ("sp", ComplexUnitType.Sp), ("px", ComplexUnitType.Px) })
                if (value.EndsWith(suffix) && float.TryParse(value.Substring(0, value.Length - suffix.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
                    return (int)Math.Round(TypedValue.ApplyDimension(unit, n, metrics));
            // Dimensions in in, mm or pt, and @dimen references, fall back to WrapContent, where
            // Android converts or resolves them.
            return ViewGroup.LayoutParams.WrapContent;
        }

        sealed class XmlAttributeSet : IAttributeSet
        {
            readonly XElement element;
            public XmlAttributeSet(XElement element) { this.element = element; }
            public int AttributeCount => element.Attributes().Count(a => !a.IsNamespaceDeclaration);
            public string GetAttributeValue(string namespaceUri, string attribute) =>
                (string)element.Attributes().FirstOrDefault(a => !a.IsNamespaceDeclaration && a.Name.LocalName == attribute &&
                    (namespaceUri == null || a.Name.NamespaceName == namespaceUri));
        }
    }
}
