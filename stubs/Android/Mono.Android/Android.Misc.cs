// Stand-in for Mono.Android: Android.Text, Android.Graphics, Android.Util, Android.Webkit, Android.Provider
// and the anchor types of namespaces the app imports without using.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence { }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        readonly string text;
        public Editable(string text) { this.text = text ?? ""; }
        public override string ToString() => text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public Java.Lang.ICharSequence Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }
}

namespace Android.Text.Style
{
    public class UnderlineSpan : Java.Lang.Object { }
}

namespace Android.Text.Method
{
    public class LinkMovementMethod : Java.Lang.Object
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Animation
{
    public class ValueAnimator : Java.Lang.Object { }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b) : this(unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b) { }
        public byte A => (byte)(argb >> 24);
        public int ToArgb() => argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public sealed class Typeface : Java.Lang.Object
    {
        public string Path { get; }
        Typeface(string path) { Path = path; }
        public static Typeface Default { get; } = new Typeface(null);
        /// <summary>A typeface naming the asset font; never throws (fonts are placeholders).</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface(path);
        public override string ToString() => Path ?? "default";
    }

    public class Bitmap : Java.Lang.Object
    {
        public int Width { get; }
        public int Height { get; }
        public int ResourceId { get; }
        internal Bitmap(int width, int height, int resourceId = 0) { Width = width; Height = height; ResourceId = resourceId; }

        /// <summary>
        /// The config argument is ignored.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public override string ToString() => ResourceId != 0 ? Platform.ResourceName(ResourceId) ?? "bitmap" : "bitmap " + Width + "x" + Height;

        public sealed class Config : Java.Lang.Object
        {
            readonly string name;
            Config(string name) { this.name = name; }
            public static Config Rgb565 { get; } = new Config("RGB_565");
            public override string ToString() => name;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Every resource id gives a 1x1 bitmap that only records the id; nothing is decoded.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(1, 1, id);
    }

    public class Point : Java.Lang.Object
    {
        public int X, Y;
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
        public void Set(int x, int y) { X = x; Y = y; }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }
}

namespace Android.Util
{
    /// <summary>The app's log: set TALDANIA_LOG=1 to echo it to stderr.</summary>
    public static class Log
    {
        static readonly bool echo = Environment.GetEnvironmentVariable("TALDANIA_LOG") == "1";

        /// <summary>
        /// Lines are echoed to stderr only when the variable is set; otherwise the line is just
        /// measured and dropped.
        /// </summary>
        static int Write(string level, string tag, string msg)
        {
            var line = level + "/" + tag + ": " + msg;
            if (echo) Console.Error.WriteLine(line);
            return line.Length;
        }

        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }

    public interface IAttributeSet
    {
        /// <summary>The attribute's raw value; namespaceUri null matches the local name in any namespace.</summary>
        string GetAttributeValue(string namespaceUri, string attribute);
        int AttributeCount { get; }
    }

    public enum DisplayMetricsDensity { Low = 120, Medium = 160, High = 240, Xhigh = 320, Xxhigh = 480 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
        public float Density { get; set; } = 2f;
        public float ScaledDensity { get; set; } = 2f;
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xhigh;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                // The point, inch and millimetre cases scale by DensityDpi, where Android uses the
                // xdpi metric. With Xhigh (320), 72 pt gives 320 px and 25.4 mm gives 320 px.
                case ComplexUnitType.Pt: return value * (int)metrics.DensityDpi / 72f;
                case ComplexUnitType.In: return value * (int)metrics.DensityDpi;
                case ComplexUnitType.Mm: return value * (int)metrics.DensityDpi / 25.4f;
                default: return value;
            }
        }
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }
        public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The page asked for last.</summary>
        public string Url { get; private set; }
        /// <summary>
        /// Only the URL is recorded; nothing is fetched or shown.
        /// </summary>
        public void LoadUrl(string url) => Url = url;
        public override string Describe() => Url == null ? null : "web=" + Url;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Only the Android ID is answered; every other name gives null.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Platform.AndroidId : null;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager { }
}
