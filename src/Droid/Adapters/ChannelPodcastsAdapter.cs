using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.Fragments.PodcastFragments;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// Tiles of the station's podcasts on the channel page; a tapped tile opens the podcast's
    /// detail page.
    /// </summary>
    public class ChannelPodcastsAdapter : RecyclerView.Adapter
    {
        Context context;

        IList<PodcastViewModel> list = new List<PodcastViewModel>();

        public ChannelPodcastsAdapter(Context context)
        {
            this.context = context;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_podcasts, parent, false);
            return new PodcastViewHolder(inflatedView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as PodcastViewHolder).BindToPodcast(list[position]);
        }

        public override int ItemCount {
            get {
                return list.Count;
            }
        }

        /// <summary>
        /// Only stores the list; the caller notifies the change.
        /// </summary>
        public void UpdatePodcastsList(IList<PodcastViewModel> podcasts)
        {
            list = podcasts;
        }

        /// <summary>
        /// The context must be a HomeContentActivity; otherwise the cast gives null and the next
        /// line throws.
        /// </summary>
        void OnClick(int position)
        {
            var homeContentActivity = context as HomeContentActivity;
            homeContentActivity.PushFragment(new PodcastDetailFragment(list[position]), "PodcastFragment");
        }
    }
}
