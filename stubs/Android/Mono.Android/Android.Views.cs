// Stand-in for Mono.Android: Android.Views (View, ViewGroup, menus, key/touch/drag events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android views as plain in-memory objects: properties keep what they are set to,
    /// events and listeners are called directly on the calling thread, measuring uses only specs,
    /// layout parameters and summed child heights, and nothing is drawn or laid out.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }
    public enum DrawingCacheQuality { Auto = 0, Low = 0x80000, High = 0x100000 }

    /// <summary>A view that keeps its state and raises its events.</summary>
    public class View : Java.Lang.Object
    {
        static int nextGeneratedId = 1;

        ViewGroup.LayoutParams layoutParams;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { Attributes = attrs; }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }

        public Context Context { get; }
        /// <summary>The layout attributes the view was inflated with (null when made in code).</summary>
        public IAttributeSet Attributes { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup Parent { get; internal set; }
        public float RotationX { get; set; }
        public Animations.Animation Animation { get; set; }
        public DrawingCacheQuality DrawingCacheQuality { get; set; }
        public int BackgroundResource { get; private set; }
        public IOnTouchListener TouchListener { get; private set; }
        public IOnDragListener DragListener { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters
        {
            // A view with no layout parameters gets wrap-content margin parameters here, where
            // Android returns null.
            get => layoutParams ??= new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            set => layoutParams = value;
        }

        /// <summary>
        /// The first id returned here is 2, since the counter starts at 1 and is incremented before
        /// use; Android returns 1 first.
        /// </summary>
        public static int GenerateViewId() => Interlocked.Increment(ref nextGeneratedId);

        /// <summary>True when this view and all its ancestors are visible.</summary>
        public bool IsShown
        {
            get
            {
                // A visible view with no parent counts as shown here; Android returns false for a
                // view not attached to a window.
                for (View v = this; v != null; v = v.Parent)
                    if (v.Visibility != ViewStates.Visible) return false;
                return true;
            }
        }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        public virtual bool PerformClick()
        {
            var handler = Click;
            if (handler == null) return false;
            handler(this, EventArgs.Empty);
            return true;
        }

        public bool HasClickHandler => Click != null;

        /// <summary>Delivers a touch (Touch event, then the touch listener).</summary>
        public bool DispatchTouch(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            Touch?.Invoke(this, args);
            // The args are always made with Handled true and the value a handler leaves is never
            // read; with no listener the result is only whether a Touch handler exists.
            return TouchListener?.OnTouch(this, e) ?? Touch != null;
        }

        /// <summary>
        /// Ids default to 0 here and 0 is treated as no id, whereas Android's default id is NO_ID
        /// (-1).
        /// </summary>
        public virtual View FindViewById(int id) => id != 0 && Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void SetBackgroundResource(int resid) => BackgroundResource = resid;
        public void SetOnTouchListener(IOnTouchListener l) => TouchListener = l;
        public void SetOnDragListener(IOnDragListener l) => DragListener = l;

        /// <summary>Starts a drag: the view's drag listener gets Started (at x = 0).</summary>
        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            // Only this view's own drag listener hears the drag, once, with Started at x 0; the
            // shadow metrics go into throwaway points and no further drag actions follow.
            shadowBuilder?.OnProvideShadowMetrics(new Point(), new Point());
            DragListener?.OnDrag(this, new DragEvent(DragAction.Started, 0, data, myLocalState));
            return true;
        }

        public bool Post(Action action) { Android.OS.Looper.MainLooper.Post(action); return true; }

        // Measuring: sizes come from the spec, else from the layout parameters, else from the children.
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        /// <summary>
        /// Width and Height repeat the measured size; Android takes them from layout, which this
        /// stub never performs.
        /// </summary>
        public int Width => MeasuredWidth;
        public int Height => MeasuredHeight;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(Resolve(widthMeasureSpec, LayoutParameters.Width, ContentWidth(widthMeasureSpec)),
                                 Resolve(heightMeasureSpec, LayoutParameters.Height, ContentHeight(widthMeasureSpec)));

        static int Resolve(int spec, int wanted, int content)
        {
            var mode = MeasureSpec.GetMode(spec);
            var size = MeasureSpec.GetSize(spec);
            // Unlike Android's default measuring, AtMost clamps the view's own size instead of
            // taking the spec size, and MatchParent (-1) falls back to content size; AtMost 100
            // with wanted 40 gives 40.
            if (mode == MeasureSpecMode.Exactly) return size;
            var own = wanted >= 0 ? wanted : content;
            return mode == MeasureSpecMode.AtMost ? Math.Min(own, size) : own;
        }

        internal virtual int ContentWidth(int widthSpec) => 0;
        internal virtual int ContentHeight(int widthSpec) => 0;

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        /// <summary>Called by LayoutInflater once the view's children from the layout are added.</summary>
        protected internal virtual void OnFinishInflate() { }

        /// <summary>What the device's screen shows for this view (text, checked state, image...); null for nothing.</summary>
        public virtual string Describe() => null;

        public override string ToString()
        {
            var name = Id != 0 ? Android.App.Platform.ResourceName(Id) : null;
            return GetType().Name + (name != null ? " #" + name : "");
        }

        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }
        public interface IOnDragListener { bool OnDrag(View v, DragEvent e); }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder() { }
            public DragShadowBuilder(View view) { View = view; }
            public View View { get; }
            public virtual void OnProvideShadowMetrics(Point outShadowSize, Point outShadowTouchPoint)
            {
                outShadowSize?.Set(View?.Width ?? 0, View?.Height ?? 0);
                outShadowTouchPoint?.Set((View?.Width ?? 0) / 2, (View?.Height ?? 0) / 2);
            }
        }

        public static class MeasureSpec
        {
            const int ModeMask = unchecked((int)0xC0000000);
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }
    }

    /// <summary>A view holding child views in order.</summary>
    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public IReadOnlyList<View> Children => children;

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
            child.Parent = this;
        }
        public void AddView(View child, LayoutParams layoutParams) { child.LayoutParameters = layoutParams; AddView(child); }

        public virtual void RemoveView(View view)
        {
            if (view != null && children.Remove(view)) view.Parent = null;
        }
        public virtual void RemoveAllViews()
        {
            foreach (var c in children) c.Parent = null;
            children.Clear();
        }

        public override View FindViewById(int id)
        {
            if (id == 0) return null;
            if (Id == id) return this;
            foreach (var child in children.ToList())
            {
                var found = child.FindViewById(id);
                if (found != null) return found;
            }
            return null;
        }

        internal override int ContentHeight(int widthSpec)
        {
            int sum = 0;
            foreach (var c in children.Where(c => c.Visibility != ViewStates.Gone))
            {
                c.Measure(widthSpec, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                sum += c.MeasuredHeight;
            }
            return sum;
        }

        /// <summary>The layout parameters the inflater gives this group's children.</summary>
        protected internal virtual LayoutParams GenerateLayoutParams(int width, int height) => new MarginLayoutParams(width, height);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    public interface IMenu
    {
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        int Size();
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool isChecked);
    }

    /// <summary>A menu built from Resources/menu (see Platform.InflateMenu).</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public int Size() => Items.Count;
        public MenuItem Add(int id, string title) { var item = new MenuItem(id, title); Items.Add(item); return item; }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, string title) { ItemId = itemId; Title = title; }

        public int ItemId { get; }
        public string Title { get; set; }
        public int Icon { get; set; }
        public bool Visible { get; set; } = true;
        public bool Checked { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsVisible => Visible;
        public bool IsChecked => Checked;
        public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);

        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
        public IMenuItem SetChecked(bool isChecked) { Checked = isChecked; return this; }

        public event EventHandler Click;
        public bool PerformClick()
        {
            var handler = Click;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        public override string ToString() => Title;
    }

    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }

    public enum Keycode
    {
        Unknown = 0, Back = 4, Headsethook = 79, MediaPlayPause = 85, MediaStop = 86, MediaNext = 87,
        MediaPrevious = 88, MediaRewind = 89, MediaFastForward = 90, MediaPlay = 126, MediaPause = 127,
    }

    public class KeyEvent : Java.Lang.Object, Android.OS.IParcelable
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public override string ToString() => "KeyEvent { action=" + Action + ", keyCode=" + KeyCode + " }";
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public float X { get; }
        public float Y { get; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public enum DragAction { Started = 1, Location = 2, Drop = 3, Ended = 4, Entered = 5, Exited = 6 }

    public class DragEvent : Java.Lang.Object
    {
        readonly float x;
        public DragEvent(DragAction action, float x, ClipData clipData = null, Java.Lang.Object localState = null)
        {
            Action = action; this.x = x; ClipData = clipData; LocalState = localState;
        }
        public DragAction Action { get; }
        public ClipData ClipData { get; }
        public Java.Lang.Object LocalState { get; }
        public float GetX() => x;
        /// <summary>
        /// Y is always 0 in this stub.
        /// </summary>
        public float GetY() => 0;
    }
}

namespace Android.Views.Animations
{
    /// <summary>An animation resource; views keep it, nothing moves.</summary>
    public class Animation : Java.Lang.Object
    {
        public Animation(int resourceId) { ResourceId = resourceId; }
        public int ResourceId { get; }
        public long Duration { get; set; }
        public override string ToString() => Android.App.Platform.ResourceName(ResourceId) ?? "animation";
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id) => new Animation(id);
    }
}
