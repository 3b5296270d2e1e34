/*
 * Feeds a RecyclerView of series in which position 0 is always a donate card and every later
 * position is a series cell bound to list[position]. GetItemViewType picks the layout by position,
 * and OnCreateViewHolder inflates and themes the matching holder. OnBindViewHolder casts the
 * holder by the same position rule. ItemCount is the list's own count, so the list needs a spare
 * entry at index 0 for the card. A cell's click reaches OnClick, which pushes a story collection
 * detail fragment on the hosting activity.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.Fragments.MixTapeFragments;
using TALDANIA.Droid.ViewHolders;
using TALDANIA.Droid.ViewHolders.Discover;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// The recommended series, one cell each; a cell's button opens the series.
    /// </summary>
    public class DiscoverCollectionAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// These values travel as the int view type, with Item 0 and Donate 1, and
        /// OnCreateViewHolder casts the int back.
        /// </summary>
        public enum ViewType
        {
            Item,
            Donate
        }

        Context context;

        IList<SeriesViewModel> list = new List<SeriesViewModel>();

        public DiscoverCollectionAdapter(Context context)
        {
            this.context = context;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if ((ViewType)viewType == ViewType.Donate) {
                var inflatedDonate = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_donate, parent, false);
                var donateViewHolder = new DonateViewHolder(inflatedDonate);
                donateViewHolder.ThemeViews();
                return donateViewHolder;
            }
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_discover_collection, parent, false);
            var holder = new DiscoverCollectionCellViewHolder(inflatedView, OnClick);
            holder.ThemeViews();
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast relies on GetItemViewType giving Donate exactly at position 0. If the two
            // rules disagree, the as-cast gives null and the call throws.
            if (position == 0) {
                (holder as DonateViewHolder).Bind();
            } else {
                (holder as DiscoverCollectionCellViewHolder).BindData(list[position]);
            }
        }

        /// <summary>
        /// Position 0 is the donate card, so list[0], the caller's null placeholder, is never
        /// bound.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == 0) {
                return (int)ViewType.Donate;
            } else {
                return (int)ViewType.Item;
            }
        }

        public override int ItemCount {
            get {
                return list.Count;
            }
        }

        public void UpdateList(IList<SeriesViewModel> series)
        {
            // Kept by reference, not copied. An empty list gives ItemCount 0, so not even the
            // donate card shows. A list of 4 gives the card plus cells for list[1] to list[3].
            list = series;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// The context must be a HomeContentActivity; otherwise the cast gives null and the next
        /// line throws.
        /// </summary>
        void OnClick(int position)
        {
            var homeContentActivity = context as HomeContentActivity;
            homeContentActivity.PushFragment(new StoryCollectionDetailFragment(list[position]), "Stories list");
        }
    }
}
