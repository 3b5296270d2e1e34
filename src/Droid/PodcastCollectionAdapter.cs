/*
 * Shows podcasts in a RecyclerView, with a donate card in the first row and an optional loading
 * row at the end for paging. Row positions map directly onto list indices. The loading footer is a
 * placeholder entry appended to the list and recognised by the isLoadingAdded flag. Tapping a
 * podcast pushes a detail fragment through the hosting HomeContentActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Fragments.PodcastFragments;
using TALDANIA.Droid.ViewHolders;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid
{
    public class PodcastCollectionAdapter : RecyclerView.Adapter
    {
        public enum ViewType
        {
            Item,
            Donate,
            Loading
        }

        Context context;

        /// <summary>
        /// True between AddLoadingFooter and RemoveLoadingFooter. While it is set, the last list
        /// entry is the placeholder shown as the loading row.
        /// </summary>
        bool isLoadingAdded;

        IList<PodcastViewModel> list = new List<PodcastViewModel>();

        public PodcastCollectionAdapter(Context context)
        {
            this.context = context;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            RecyclerView.ViewHolder viewHolder;
            switch ((ViewType)viewType) {
                case ViewType.Item:
                    var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_podcasts, parent, false);
                    viewHolder = new PodcastViewHolder(inflatedView, OnClick);
                    break;
                case ViewType.Donate:
                    return CreateDonate(parent);
                default:
                    var loadingView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_loading_frame, parent, false);
                    viewHolder = new LoadingFrameViewHolder(loadingView);
                    break;
            }
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            switch ((ViewType)GetItemViewType(position)) {
                case ViewType.Item:
                    (holder as PodcastViewHolder).BindToPodcast(list[position]);
                    break;
                case ViewType.Donate:
                    (holder as DonateViewHolder).Bind();
                    break;
                default:
                    (holder as LoadingFrameViewHolder).Init();
                    break;
            }
        }

        /// <summary>
        /// Position 0 shows the donate card whatever the list holds at index 0. The last position
        /// is the loading row only while the footer flag is set. Every other position is a podcast
        /// bound to the list entry at the same index.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == 0) {
                return (int)ViewType.Donate;
            } else if (position == (list.Count - 1) && isLoadingAdded) {
                return (int)ViewType.Loading;
            } else {
                return (int)ViewType.Item;
            }
        }

        RecyclerView.ViewHolder CreateDonate(ViewGroup parent)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_donate, parent, false);
            var holder = new DonateViewHolder(inflatedView);
            holder.ThemeViews();
            return holder;
        }

        /// <summary>
        /// Appends and notifies only the new last row, so existing rows are not redrawn.
        /// </summary>
        public void Add(PodcastViewModel item)
        {
            list.Add(item);
            NotifyItemInserted(list.Count-1);
        }

        public void AddAll(IList<PodcastViewModel> itemList)
        {
            foreach (var podcast in itemList) {
                Add(podcast);
            }
        }

        public void Remove(PodcastViewModel item)
        {
            int index = list.IndexOf(item);
            if (index > -1) {
                list.RemoveAt(index);
                NotifyItemRemoved(index);
            }
        }

        /// <summary>
        /// The placeholder PodcastViewModel, built from two nulls, takes the last index. The flag
        /// is set before Add so that this row is typed as loading.
        /// </summary>
        public void AddLoadingFooter()
        {
            isLoadingAdded = true;
            Add(new PodcastViewModel(null, null));
        }

        /// <summary>
        /// Removes whatever sits at the last index after clearing the flag. GetItem uses ElementAt,
        /// which throws on an empty list.
        /// </summary>
        public void RemoveLoadingFooter()
        {
            isLoadingAdded = false;

            int position = list.Count - 1;
            var item = GetItem(position);

            if (item != null) {
                list.RemoveAt(position);
                NotifyItemRemoved(position);
            }
        }

        public PodcastViewModel GetItem(int position)
        {
            return list.ElementAt(position);
        }

        public override int ItemCount {
            get {
                if (list != null) {
                    return list.Count;
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Requires the adapter's context to be a HomeContentActivity. The tapped list entry is
        /// passed to the new PodcastDetailFragment.
        /// </summary>
        void OnClick(int position)
        {
            var homeContentActivity = context as HomeContentActivity;
            homeContentActivity.PushFragment(new PodcastDetailFragment(list[position]), "PodcastFragment");
        }
    }
}
