/*
 * Displays story rows. Each holder is inflated from the layout id given to the constructor and
 * themed once when created, then bound on every display to the story at its position.
 * UpdateStories swaps in a whole new list.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// Plain list of story rows, each inflated from the layout the caller names. A tapped row
    /// opens the story's detail page through StoryViewHolder.ClickInit.
    /// </summary>
    public class RelatedStoriesAdapter : RecyclerView.Adapter
    {
        int itemLayoutResId;

        /// <summary>
        /// Empty until the first UpdateStories, so ItemCount is 0 and no rows show.
        /// </summary>
        IList<StoryViewModel> stories = new List<StoryViewModel>();

        public RelatedStoriesAdapter(Context context, int itemLayoutResId)
        {
            this.itemLayoutResId = itemLayoutResId;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(itemLayoutResId, parent, false);
            var holder = new StoryViewHolder(inflatedView, null);
            holder.ThemeViews();
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var storyViewHolder = holder as StoryViewHolder;
            // Runs on every bind, so a recycled holder takes the story now at this position.
            storyViewHolder.BindToStory(stories[position]);
            storyViewHolder.ClickInit();
        }

        public override int ItemCount {
            get {
                return stories.Count;
            }
        }

        public void UpdateStories(IList<StoryViewModel> stories)
        {
            // Keeps the caller's list itself, not a copy. NotifyDataSetChanged then rebinds every
            // visible row.
            this.stories = stories;
            NotifyDataSetChanged();
        }
    }
}
