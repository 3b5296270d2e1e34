using System.Collections.Generic;
using Android.Content;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// Tiles of the station's podcasts on the channel page; a tapped tile opens the podcast's
    /// detail page, as in RelatedPodcastsAdapter.
    /// </summary>
    public class ChannelPodcastsAdapter : RelatedPodcastsAdapter
    {
        public ChannelPodcastsAdapter(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only stores the list; the caller notifies the change.
        /// </summary>
        public void UpdatePodcastsList(IList<PodcastViewModel> podcasts)
        {
            list = podcasts;
        }
    }
}
