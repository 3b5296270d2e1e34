/*
 * Shows an author's tags as light-themed pills in a two-column staggered grid. OnCreateView builds
 * the recycler and a TagCollectionAdapter, then calls BindTags. BindTags subscribes to the
 * author's Tags stream and passes each list to the adapter on the Android main thread. The
 * subscription is held in DisposeBag, which is replaced on each BindTags call and disposed in
 * OnDestroyView, so tag updates stop once the view is gone.
 */
using System;
using Android.OS;
using Android.Views;
using TALDANIA.Droid.Adapters;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using System.Reactive.Linq;
using TALDANIA.Droid.UI_Helpers;
using Android.Support.V4.View;

namespace TALDANIA.Droid.Fragments.AuthorRelatedTabBarFragments
{
    public class RelatedTagsFragment : BaseFragment
    {
        AuthorViewModel author;
        TagCollectionAdapter adapter;
        Android.Support.V7.Widget.RecyclerView recyclerView;
        ViewPager viewPager;

        private DisposeBag DisposeBag = new DisposeBag();

        public RelatedTagsFragment() { }

        /// <summary>
        /// As with the podcast tab, the author lives only in a field; the empty constructor leaves
        /// it null and BindTags binds nothing.
        /// </summary>
        public RelatedTagsFragment(AuthorViewModel author, ViewPager viewPager)
        {
            this.author = author;
            this.viewPager = viewPager;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.author_view_pager_related_tags_fragment, container, false);

            recyclerView = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.tagsRecyclerView);
            adapter = new TagCollectionAdapter(Context, TagThemeType.LIGHT);
            recyclerView.SetAdapter(adapter);
            var columnCount = 2;
            // A staggered grid lets pills of unequal size pack into the two vertical columns
            // without forcing every cell in a row to the same height.
            var layoutManager = new Android.Support.V7.Widget.StaggeredGridLayoutManager(columnCount, Android.Support.V7.Widget.StaggeredGridLayoutManager.Vertical);
            recyclerView.SetLayoutManager(layoutManager);

            BindTags();

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            DisposeBag?.Dispose();
        }

        public void BindTags()
        {
            // Dropping the previous subscription before making a new one keeps a repeated call
            // from leaving two live feeds into the adapter.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();
            if (author == null) return;

            DisposeBag.Add(
                author.Tags
                    .ObserveOn(AndroidSchedulers.MainThread())
                    .Subscribe((tagList) =>
                    {
                        adapter.UpdateList(tagList);
                    })
            );
        }
    }
}
