// Stand-in for Mono.Android: Android.Widget (text, buttons, images, progress, layouts, Toast).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android widgets in memory: text, checked state, images and progress are kept as set
    /// and reported through Describe, layouts differ only in the layout parameters they hand out,
    /// and a shown toast only adds its text to Platform.Toasts.
    /// </summary>
    public class TextView : View
    {
        string text = "";
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>The text; setting it runs the text watchers and raises the text events.</summary>
        public string Text
        {
            get => text;
            set
            {
                var old = text;
                var now = value ?? "";
                foreach (var w in watchers.ToArray()) w.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, now.Length);
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(old), 0, old.Length, now.Length));
                text = now;
                foreach (var w in watchers.ToArray()) w.OnTextChanged(new Java.Lang.String(now), 0, old.Length, now.Length);
                TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(now), 0, old.Length, now.Length));
                var editable = new Editable(now);
                foreach (var w in watchers.ToArray()) w.AfterTextChanged(editable);
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
            }
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public string Hint { get; set; }
        public Typeface Typeface { get; set; }
        public float TextSize { get; set; } = 14f;
        public int TextColor { get; private set; }
        public ColorStateList TextColors { get; private set; }
        public bool AllCaps { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetTextColor(Color color) { TextColor = color.ToArgb(); TextColors = null; }
        /// <summary>
        /// A null list is accepted here and gives color 0; Android throws on null.
        /// </summary>
        public void SetTextColor(ColorStateList colors) { TextColors = colors; TextColor = colors?.DefaultColor ?? 0; }
        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void AddTextChangedListener(ITextWatcher watcher) { if (watcher != null) watchers.Add(watcher); }

        public override string Describe() => Text.Length == 0 ? null : "\"" + Text + "\"";
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override string Describe() => "\"" + Text + "\"" + (Text.Length == 0 && !string.IsNullOrEmpty(Hint) ? " (" + Hint + ")" : "");
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Checked state; a change raises CheckedChange.</summary>
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the state, then raises Click.</summary>
        public override bool PerformClick()
        {
            // Returns true even when no Click handler exists; Android returns whether a click
            // listener handled it.
            Toggle();
            base.PerformClick();
            return true;
        }

        public override string Describe() => (Checked ? "[x]" : "[ ]") + (Text.Length > 0 ? " \"" + Text + "\"" : "");

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        /// <summary>The drawable resource shown (0 when none).</summary>
        public int ImageResource;
        /// <summary>The URL an image loader was asked to show here.</summary>
        public string ImageUrl;
        /// <summary>The bitmap (or other image object) set directly.</summary>
        public object ImageBitmap;

        public void SetImageResource(int resId) { ImageResource = resId; ImageUrl = null; ImageBitmap = null; }

        public override string Describe()
        {
            if (ImageUrl != null) return "img=" + ImageUrl;
            if (ImageResource != 0) return "img=" + (Platform.ResourceName(ImageResource) ?? ImageResource.ToString());
            if (ImageBitmap != null) return "img=" + ImageBitmap;
            return null;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override string Describe()
        {
            var d = base.Describe();
            return Selected ? (d == null ? "(selected)" : d + " (selected)") : d;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public override string Describe() => "progress=" + Progress;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// ScrollY is never changed in this stub, so it stays 0.
        /// </summary>
        public int ScrollY { get; private set; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        public string Text { get; set; }
        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text, Duration = duration };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, Platform.GetString(resId), duration);

        /// <summary>Puts the toast on the device's screen.</summary>
        public void Show() { lock (Platform.Toasts) Platform.Toasts.Add(Text); }
    }
}
