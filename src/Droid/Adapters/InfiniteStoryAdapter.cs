using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.ViewHolders;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// The story rows of RelatedStoriesAdapter, then one loading row last. UpdateStories takes the
    /// whole list loaded so far, not a delta.
    /// </summary>
    public class InfiniteStoryAdapter : RelatedStoriesAdapter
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

        public InfiniteStoryAdapter(Context context, int itemLayoutResId) : base(context, itemLayoutResId)
        {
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
            return base.OnCreateViewHolder(parent, viewType);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (position == ItemCount - 1) {
                (holder as LoadingFrameViewHolder).Init();
            } else {
                base.OnBindViewHolder(holder, position);
            }
        }

        public override int ItemCount {
            get {
                // The extra 1 is the loading row, which is present even before the first page.
                return base.ItemCount + 1;
            }
        }
    }
}
