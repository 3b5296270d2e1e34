/*
 * Shows one podcast section as a grid. OnCreateView builds the RecyclerView, the adapter and the
 * span lookup, adds a pagination scroll listener and starts the first load. LoadFirstPage
 * subscribes to the view model's collection for this section, puts a null header item in front and
 * appends the list to the adapter. Pushing PAGE_SIZE into pageLimit is what triggers that
 * subscription.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using ObservableExtensions = System.ObservableExtensions;
using TALDANIA.Droid.Helpers;
using TALDANIA.Droid.UI_Helpers;
using Android.Support.V7.App;
using System.Reactive.Subjects;

namespace TALDANIA.Droid.Fragments
{
	public class PodcastCollectionFragment : BaseFragment
	{
		/// <summary>
		/// Page size pushed into pageLimit, and also used as the RecyclerView's view cache size.
		/// </summary>
		const int PAGE_SIZE = 20;

		RecyclerView recyclerView;
		GridLayoutManager layoutManager;
		PodcastCollectionAdapter adapter;

		bool isLoading;
		bool isLastPage;
		int currPage = 1;

		PodcastsViewModel Podcasts;
		PodcastsViewModel.Section section;

		readonly int spanCount = TALDANIAApp.isTablet ? 4 : 2;

        System.Reactive.Subjects.Subject<int> pageLimit = new System.Reactive.Subjects.Subject<int>();
        DisposeBag DisposeBag = new DisposeBag();

		public PodcastCollectionFragment() : base()
		{
		}

		/// <summary>
		/// The section chooses which list is requested. The parameterless constructor leaves it at
		/// the enum's default value.
		/// </summary>
		public PodcastCollectionFragment(PodcastsViewModel.Section section) : base()
		{
			this.section = section;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_podcast_collection,container,false);
            Podcasts = ViewModelLocator.Podcasts;

			recyclerView = view.FindViewById<RecyclerView> (Resource.Id.podcastCollectionRecyclerView);
			adapter = new PodcastCollectionAdapter (this.Context);
			layoutManager = new GridLayoutManager (this.Activity, spanCount);

			layoutManager.SetSpanSizeLookup (new PodcastSpanSizeLookup (adapter));

			recyclerView.SetAdapter (adapter);
			recyclerView.SetLayoutManager (layoutManager);
            recyclerView.SetItemViewCacheSize(PAGE_SIZE);

			var scrollListener = new PaginationScrollListener (layoutManager);
			// Marks loading before asking for the next page. The first-page subscription clears
			// the flag whenever a collection arrives.
			scrollListener.LoadMoreEvent += (sender, e) => {
				this.isLoading = true;
				this.LoadNextPage ();
			};
			recyclerView.AddOnScrollListener (scrollListener);
			this.LoadFirstPage ();

			return view;
		}

		// WARNING: We are using Position 0 with a null podcast as our recyclerView header, this may change in the future.
		void LoadFirstPage()
		{
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

			// Any section other than TALDANIAPodcasts is requested as the partners list.
			bool isTALDANIA = section == PodcastsViewModel.Section.TALDANIAPodcasts;

			DisposeBag.Add(
				Podcasts.Podcasts(isTALDANIA,pageLimit).Where(collection => collection != null)
                     .ObserveOn(AndroidSchedulers.MainThread())
					.Subscribe(collection => {
					var podcasts = collection.Podcasts.Value;
					podcasts.Insert(0,null);
					this.isLoading = false;
					adapter.AddAll(podcasts);
				})
			);

            // Pushed after subscribing, because a Subject keeps no earlier values. This call is
            // what starts the load.
            pageLimit.OnNext(PAGE_SIZE);
		}

        void LoadNextPage()
        {
            Log.Info("+TALDANIA", "LoadNextPage()");
        }
	}
}
