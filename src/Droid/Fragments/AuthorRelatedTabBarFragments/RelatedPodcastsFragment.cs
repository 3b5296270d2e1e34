/*
 * Shows an author's podcasts in a two-column grid. OnCreateView inflates the layout, attaches a
 * RelatedPodcastsAdapter to the recycler and then calls BindData. BindData subscribes to the
 * author's Podcasts stream and hands each emitted list to the adapter on the Android main thread.
 * The subscription lives in DisposeBag, which BindData replaces on every call and OnDestroyView
 * disposes, so no list reaches the adapter after the view is torn down.
 */
using Android.OS;
using Android.Views;
using TALDANIA.Droid.Adapters;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using System;
using System.Reactive.Linq;

namespace TALDANIA.Droid.Fragments.AuthorRelatedTabBarFragments
{
    public class RelatedPodcastsFragment : BaseFragment
    {
        public AuthorViewModel author;
        private Android.Support.V4.View.ViewPager viewPager;
        private Android.Support.V7.Widget.RecyclerView recycler;

        private RelatedPodcastsAdapter adapter;

        private DisposeBag DisposeBag = new DisposeBag();
        
        public RelatedPodcastsFragment() { }

        /// <summary>
        /// The author and pager are kept only in fields, so a fragment rebuilt through the empty
        /// constructor has a null author and BindData binds nothing.
        /// </summary>
        public RelatedPodcastsFragment(AuthorViewModel author,
            Android.Support.V4.View.ViewPager viewPager)
        {
            this.author = author;
            this.viewPager = viewPager;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.author_view_pager_related_podcast_fragment, container, false);

            recycler = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.recycler);
            
            adapter = new RelatedPodcastsAdapter(Context);
            recycler.SetAdapter(adapter);

            var layoutManger = new Android.Support.V7.Widget.GridLayoutManager(Context, 2);
            recycler.SetLayoutManager(layoutManger);

            // Must run after the adapter is created, because the subscription's callback writes
            // straight into it.
            BindData();

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            DisposeBag?.Dispose();
        }

        public void BindData()
        {
            // Disposing the old bag first means a repeated call replaces the subscription instead
            // of adding a second one that would update the adapter twice per emission.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();
            if (author == null) return;

            DisposeBag.Add(
                author.Podcasts
                    .ObserveOn(AndroidSchedulers.MainThread())
                    .Subscribe((list) =>
                    {
                        adapter.UpdateList(list);
                    })
            );
        }
    }
}
