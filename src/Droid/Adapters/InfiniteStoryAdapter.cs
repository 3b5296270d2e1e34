using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.ViewHolders;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// Story rows of the layout the caller names, then one loading row last. A tapped story opens
    /// its detail page through StoryViewHolder.ClickInit.
    /// </summary>
    public class InfiniteStoryAdapter : RecyclerView.Adapter
    {
        public enum ViewType
        {
            Story,
            Loading
        }

        /// <summary>
        /// The loading row's holder, null until that row is created; the caller hides it when
        /// paging stops and shows it again when paging resumes.
        /// </summary>
        public LoadingFrameViewHolder loading;

        int itemLayoutResId;

        IList<StoryViewModel> stories = new List<StoryViewModel>();

        public InfiniteStoryAdapter(Context context, int itemLayoutResId)
        {
            this.itemLayoutResId = itemLayoutResId;
        }

        public override int GetItemViewType(int position)
        {
            if (position == ItemCount - 1) {
                return (int)ViewType.Loading;
            } else {
                return (int)ViewType.Story;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if ((ViewType)viewType == ViewType.Loading) {
                var inflatedLoading = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_loading_frame, parent, false);
                loading = new LoadingFrameViewHolder(inflatedLoading);
                return loading;
            }
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(itemLayoutResId, parent, false);
            var holder = new StoryViewHolder(inflatedView, null);
            holder.ThemeViews();
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (position == ItemCount - 1) {
                (holder as LoadingFrameViewHolder).Init();
            } else {
                var storyViewHolder = holder as StoryViewHolder;
                storyViewHolder.BindToStory(stories[position]);
                storyViewHolder.ClickInit();
            }
        }

        public override int ItemCount {
            get {
                // The extra 1 is the loading row, which is present even before the first page.
                return stories.Count + 1;
            }
        }

        /// <summary>
        /// Takes the whole list loaded so far, not a delta, and redraws it.
        /// </summary>
        public void UpdateStories(IList<StoryViewModel> stories)
        {
            this.stories = stories;
            NotifyDataSetChanged();
        }
    }
}
