/*
 * Shows tags in a RecyclerView. Every cell is inflated from holder_tag and themed with the theme
 * type fixed at construction, then bound to the tag at its position. A tap reaches OnClick with
 * that position, which reads the list as it stands at tap time.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.Fragments;
using TALDANIA.Droid.ViewHolders;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// Tag cells in the given theme; a tapped tag opens the list of its stories.
    /// </summary>
    public class TagCollectionAdapter : RecyclerView.Adapter
    {
        Context context;

        TagThemeType themeType;

        /// <summary>
        /// Empty until UpdateList, so ItemCount is 0 before the first tags arrive.
        /// </summary>
        IList<TagViewModel> list = new List<TagViewModel>();

        public TagCollectionAdapter(Context context, TagThemeType themeType)
        {
            this.context = context;
            this.themeType = themeType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_tag, parent, false);
            // The holder gets OnClick, which takes a position rather than a tag.
            var holder = new TagViewHolder(inflatedView, OnClick);
            holder.ThemeViews(themeType);
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as TagViewHolder).BindToTag(list[position]);
        }

        public override int ItemCount {
            get {
                return list.Count;
            }
        }

        public void UpdateList(IList<TagViewModel> tags)
        {
            // Stores the caller's list itself, not a copy, and redraws every row.
            list = tags;
            NotifyDataSetChanged();
        }

        void OnClick(int position)
        {
            // The constructor's context is used as a HomeContentActivity. It pushes a stories list
            // for the tapped tag under the name StoriesList.
            var homeContentActivity = context as HomeContentActivity;
            homeContentActivity.PushFragment(new StoriesListFragment(list[position]), "StoriesList");
        }
    }
}
