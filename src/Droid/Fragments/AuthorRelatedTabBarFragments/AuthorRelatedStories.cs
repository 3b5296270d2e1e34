/*
 * Shows an author's related stories in a vertical list and opens a full story list for that author
 * when the "see more" button is tapped. OnCreateView inflates the layout, attaches a
 * RelatedStoriesAdapter with a linear layout manager, then calls BindData. BindData subscribes to
 * the author's story stream, feeding it a page size through the pageLimit subject, and pushes each
 * non-null list into the adapter on the main thread. The subscription and the click-handler
 * removal share one DisposeBag, which is disposed on rebind and in OnDestroyView.
 */
using System;
using System.Reactive.Linq;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Adapters;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;

namespace TALDANIA.Droid.Fragments.AuthorRelatedTabBarFragments
{
    public class AuthorRelatedStories : BaseFragment
    {
        private AuthorViewModel author;
        private DisposeBag DisposeBag;
        private ViewPager viewPager;

        private RelatedStoriesAdapter relatedStoriesAdapter;
        private RecyclerView storiesRecycler;
        private Button seeMore;

        /// <summary>
        /// A plain Subject keeps no values, so a page size sent before Stories subscribes to it
        /// would be lost.
        /// </summary>
        System.Reactive.Subjects.Subject<int> pageLimit = new System.Reactive.Subjects.Subject<int>();
        private int fetchLimit = 20;

        /// <summary>
        /// Leaves author null, so BindData binds nothing for an instance built this way.
        /// </summary>
        public AuthorRelatedStories() : base() { }

        public AuthorRelatedStories(AuthorViewModel author, ViewPager viewPager) : base() {
            this.author = author;
            this.viewPager = viewPager;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var inflated = inflater.Inflate(Resource.Layout.fragment_related_stories, container, false);
            storiesRecycler = inflated.FindViewById<RecyclerView>(Resource.Id.authorDetailStoryList);
            seeMore = inflated.FindViewById<Button>(Resource.Id.authorDetailSeeMoreButton);

            relatedStoriesAdapter = new RelatedStoriesAdapter(Context, Resource.Layout.recycler_type_primary_story_preview);
            storiesRecycler.SetAdapter(relatedStoriesAdapter);
            var layoutManager = new LinearLayoutManager(Context);
            storiesRecycler.SetLayoutManager(layoutManager);

            BindData();

            return inflated;
        }

        public override void OnDestroyView() {
			base.OnDestroyView();
			DisposeBag?.Dispose();
        }

        public void BindData()
        {
            // Disposing the earlier bag drops its story subscription and detaches its click
            // handler, so a second call does not deliver lists twice or open two fragments per
            // tap.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            if (storiesRecycler != null && author != null) {
                DisposeBag.Add(author.Stories(pageLimit).Where(list => list != null)
                                 .ObserveOn(AndroidSchedulers.MainThread())
                                 .Subscribe(list => {
                    relatedStoriesAdapter.UpdateStories(list);
                }));

                // Sent only after the Stories subscription exists, because the subject does not
                // replay; this one emission asks for 20 stories.
                pageLimit.OnNext(fetchLimit);

                if (seeMore != null) {
                    seeMore.Click += SeeMoreStories;
                }
                	DisposeBag.Add(System.Reactive.Disposables.Disposable.Create(() => {
						seeMore.Click -= SeeMoreStories;
				}));
            }
        }

        /// <summary>
        /// Pushes the infinite list with the same author view model, but only while
        /// HomeContentActivity reports itself active.
        /// </summary>
        private void SeeMoreStories(object o, System.EventArgs ea) {
            if (HomeContentActivity.isActive) {
                var activity = Context as HomeContentActivity;
                activity.PushFragment(new AuthorInfiniteStoryListFragment(author), "AuthorList");
            }
        }

    }
}
