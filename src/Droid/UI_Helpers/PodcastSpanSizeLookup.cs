/*
 * Tells a GridLayoutManager how many columns each podcast cell spans. The first and last cells are
 * widened, and their widths depend on whether the app runs on a tablet.
 */
using Android.Support.V7.Widget;

namespace TALDANIA.Droid.UI_Helpers
{
    public class PodcastSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private PodcastCollectionAdapter adapter;

        public PodcastSpanSizeLookup(PodcastCollectionAdapter adapter)
        {
            this.adapter = adapter;
        }

        public override int GetSpanSize(int position)
        {
            // Position 0 is checked first, so a single item takes the first-cell width: 4 spans on
            // tablets and 2 on phones. The last item spans 4 on tablets and 1 on phones.
            if (position == 0)
            {
                if(TALDANIAApp.isTablet)
                {
                    return 4;
                }
                else
                {
                    return 2;
                }
            }
            else if (position == adapter.ItemCount - 1)
            {
                if (TALDANIAApp.isTablet)
                {
                    return 4;
                }
                else
                {
                    return 1;
                }
            }
            return 1;
        }
    }
}
