// Stand-in for the Android Support Library v7: LinearLayoutManager, GridLayoutManager, StaggeredGridLayoutManager.
namespace Android.Support.V7.Widget
{
    using Android.Content;

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }

        /// <summary>Every item is visible, so the first visible one is the first item (-1 when there is none).</summary>
        public int FindFirstVisibleItemPosition() => ChildCount > 0 ? 0 : -1;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            // Any span count is kept as given, while the support library throws for a count below
            // 1.
            SpanCount = spanCount;
        }

        internal int SpanCount;
        internal SpanSizeLookup Lookup;

        public void SetSpanSizeLookup(SpanSizeLookup lookup) => Lookup = lookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    public class StaggeredGridLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        public const int GapHandlingNone = 0, GapHandlingMoveItemsBetweenSpans = 2;

        public StaggeredGridLayoutManager(int spanCount, int orientation)
        {
            SpanCount = spanCount;
            Orientation = orientation;
        }

        internal int SpanCount, Orientation;

        public int GapStrategy { get; set; } = GapHandlingMoveItemsBetweenSpans;
    }
}
