// Stand-in for the Android Support Library v7: RecyclerView (every item laid out as a child, in order).
namespace Android.Support.V7.Widget
{
    using System.Collections.Generic;
    using System.Linq;
    using Android.Content;
    using Android.OS;
    using Android.Util;
    using Android.Views;

    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        LayoutManager layout;
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        bool layoutPosted;
        int itemViewCacheSize = 2;

        public RecyclerView(Context context) : base(context) { }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter?.Owner == this) this.adapter.Owner = null;
            this.adapter = adapter;
            if (adapter != null) adapter.Owner = this;
            holders.Clear();
            RemoveAllViews();
            RequestItemsLayout();
        }

        public Adapter GetAdapter() => adapter;

        public void SetLayoutManager(LayoutManager layout)
        {
            if (this.layout != null) this.layout.Owner = null;
            this.layout = layout;
            if (layout != null) layout.Owner = this;
            RequestItemsLayout();
        }

        /// <summary>
        /// The size is only stored, since this layout keeps no view cache, unlike the support
        /// library, which holds that many off-screen views for reuse.
        /// </summary>
        public void SetItemViewCacheSize(int size) => itemViewCacheSize = size;

        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);

        /// <summary>For the device: the user scrolls down to the end of the list (all items are visible, so scrolling
        /// only tells the scroll listeners).</summary>
        public void ScrollToEnd() => DispatchScrolled(0, 1);

        void DispatchScrolled(int dx, int dy)
        {
            LayoutItems();
            foreach (var l in scrollListeners.ToArray()) l.OnScrolled(this, dx, dy);
        }

        // Like a layout pass, the items are laid out on the next main-looper turn.
        internal void RequestItemsLayout()
        {
            if (layoutPosted) return;
            layoutPosted = true;
            Looper.MainLooper.Post(LayoutItems);
        }

        /// <summary>Asks the adapter for every item and holds the item views as children in order,
        /// reusing the holders of the previous layout by view type.</summary>
        void LayoutItems()
        {
            if (!layoutPosted) return;
            layoutPosted = false;
            var old = holders.ToList();
            holders.Clear();
            RemoveAllViews();
            // Items are laid out here even when no layout manager is set, unlike the support
            // library, which skips layout until one is attached.
            if (adapter == null) return;
            int count = adapter.ItemCount;
            for (int position = 0; position < count; position++)
            {
                int type = adapter.GetItemViewType(position);
                var holder = old.FirstOrDefault(h => h.ItemViewType == type);
                if (holder != null) old.Remove(holder);
                else
                {
                    holder = adapter.OnCreateViewHolder(this, type);
                    holder.ItemViewType = type;
                }
                holder.ItemView.Parent?.RemoveView(holder.ItemView);
                holder.LayoutPosition = position;
                holders.Add(holder);
                AddView(holder.ItemView);
                adapter.OnBindViewHolder(holder, position);
            }
            foreach (var h in old) h.LayoutPosition = -1;
        }

        internal View ItemViewAt(int position)
        {
            LayoutItems();
            return position >= 0 && position < holders.Count ? holders[position].ItemView : null;
        }

        internal int LaidOutCount
        {
            get { LayoutItems(); return holders.Count; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner;

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public void NotifyDataSetChanged() => Owner?.RequestItemsLayout();

            /// <summary>
            /// Both of these notices redo the whole layout and rebind every item, just as
            /// NotifyDataSetChanged does, while the support library updates and animates only the
            /// affected items.
            /// </summary>
            public void NotifyItemInserted(int position) => Owner?.RequestItemsLayout();

            public void NotifyItemRemoved(int position) => Owner?.RequestItemsLayout();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            public ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }

            /// <summary>The position it was last laid out at (-1 when not laid out).</summary>
            public int LayoutPosition { get; internal set; } = -1;


            internal int ItemViewType;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner;

            public int ItemCount => Owner?.GetAdapter()?.ItemCount ?? 0;

            public int ChildCount => Owner?.LaidOutCount ?? 0;

            public View FindViewByPosition(int position) => Owner?.ItemViewAt(position);

            /// <summary>Every laid-out item counts as visible.</summary>
            public bool IsViewPartiallyVisible(View child, bool completelyVisible, bool acceptEndPointInclusion)
                => child != null && Owner != null && child.Parent == Owner;
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }
    }
}
