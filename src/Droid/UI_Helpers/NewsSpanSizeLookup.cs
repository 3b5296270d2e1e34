using Android.Support.V7.Widget;

namespace TALDANIA.Droid.UI_Helpers
{
    /// <summary>
    /// Header cards and the loading row fill a whole row, 4 spans on tablets and 2 on phones;
    /// each story cell takes one span.
    /// </summary>
    public class NewsSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private NewsAdapter adapter;

        public NewsSpanSizeLookup(NewsAdapter adapter)
        {
            this.adapter = adapter;
        }

        public override int GetSpanSize(int position)
        {
            if (adapter.GetItemViewType(position) == (int)NewsAdapter.ViewType.StorySquare)
            {
                return 1;
            }
            return TALDANIAApp.isTablet ? 4 : 2;
        }
    }
}
