/*
 * Lists authors in a RecyclerView. Each row is inflated from holder_author_row and themed once
 * when created, then bound to the author at its position. Taps go to OnClick with that position,
 * and OnClick hands the hosting activity a new detail fragment.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.MainActivities;
using TALDANIA.Droid.ViewHolders;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.MainAdapters
{
    /// <summary>
    /// Rows of authors, such as a story's byline or a podcast's hosts; a tapped author opens the
    /// author's page.
    /// </summary>
    public class AuthorListAdapter : RecyclerView.Adapter
    {
        Context context;

        /// <summary>
        /// Empty until UpdateList, so ItemCount is 0 and no rows show before then.
        /// </summary>
        IList<AuthorViewModel> list = new List<AuthorViewModel>();

        public AuthorListAdapter(Context context)
        {
            this.context = context;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_author_row, parent, false);
            var holder = new AuthorRowViewHolder(inflatedView, OnClick);
            holder.ThemeViews();
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as AuthorRowViewHolder).BindToAuthor(list[position]);
        }

        public override int ItemCount {
            get {
                return list.Count;
            }
        }

        public void UpdateList(IList<AuthorViewModel> authors)
        {
            // Keeps the caller's list itself. A later change to it shows only after another
            // NotifyDataSetChanged.
            list = authors;
            NotifyDataSetChanged();
        }

        void OnClick(int position)
        {
            // The constructor's context is used as a HomeContentActivity. It pushes an
            // AuthorDetailFragment for the author at the tapped position under the name
            // AuthorDetail.
            var homeContentActivity = context as HomeContentActivity;
            homeContentActivity.PushFragment(new AuthorDetailFragment(list[position]), "AuthorDetail");
        }
    }
}
