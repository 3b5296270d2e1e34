/*
 * Shows podcasts as tiles in a RecyclerView, each inflated from holder_podcasts and bound to the
 * PodcastViewModel at its position. UpdateList stores the caller's list without copying it and
 * redraws every row, and a subclass may also assign the protected list directly. Each holder is
 * given OnClick, which opens a PodcastDetailFragment for the tapped podcast in the hosting
 * activity.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.Fragments.PodcastFragments;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// Grid of an author's podcasts; a tapped podcast opens its detail page.
    /// </summary>
    public class RelatedPodcastsAdapter : RecyclerView.Adapter
    {
        Context context;

        /// <summary>
        /// Starts empty so ItemCount is 0 before the first update.
        /// </summary>
        protected IList<PodcastViewModel> list = new List<PodcastViewModel>();

        public RelatedPodcastsAdapter(Context context)
        {
            this.context = context;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_podcasts, parent, false);
            // OnClick is passed so that taps are looked up in this adapter's current list.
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

        public void UpdateList(IList<PodcastViewModel> podcasts)
        {
            list = podcasts;
            // The whole list is redrawn because the new list may differ in size and order.
            NotifyDataSetChanged();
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
