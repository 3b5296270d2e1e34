/*
 * Shows one author's stories as a scrolling list that grows a page at a time. OnCreateView builds
 * a RecyclerView with an InfiniteStoryAdapter and gives an EndlessScrollListener the shared
 * fetchSubject and the page size of 20. BindData subscribes to the author's Stories stream, which
 * is driven by that subject, and then sends the first request. Each emitted list replaces the
 * adapter's contents, and listSize is compared with prevSize to decide whether the listener's
 * requested flag is cleared and the loading row is shown again. The subscriptions are kept in
 * DisposeBag and end in OnDestroyView.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using System.Reactive.Subjects;

namespace TALDANIA.Droid.Fragments
{
	public class AuthorInfiniteStoryListFragment : BaseFragment
	{
		//====================================================================================================
		// Get an AuthorViewModel by passing it in directly
		//====================================================================================================
		private AuthorViewModel author;

		public AuthorInfiniteStoryListFragment(AuthorViewModel author)
		{
			this.author = author;
		}

		//====================================================================================================
		// Blank constructor allows fragment to be loaded from PushFragment
		//====================================================================================================
		public AuthorInfiniteStoryListFragment() : base() { }

		RecyclerView recycler;
		InfiniteStoryAdapter adapter;
		EndlessScrollListener endless;

		int listSize;
		/// <summary>
		/// Starts at -1 so the first list always counts as grown; the page-size test in BindData
		/// still decides whether it qualifies.
		/// </summary>
		int prevSize = -1;
		int fetchLimit = 20;
		/// <summary>
		/// Carries page-size requests. The same subject goes to the scroll listener and to
		/// author.Stories, which links scrolling to fetching.
		/// </summary>
		Subject<int> fetchSubject = new Subject<int>();

		//======================================
		// Create starting view, initialize recycler
		//======================================
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.infinite_story_list, container, false);

			recycler = v.FindViewById<RecyclerView>(Resource.Id.stories_recyclerview);
			adapter = new InfiniteStoryAdapter(Context, Resource.Layout.no_image_story_item);
			recycler.SetAdapter(adapter);

			var layoutManager = new LinearLayoutManager(Context);
			recycler.SetLayoutManager(layoutManager);

			endless = new EndlessScrollListener(fetchSubject, fetchLimit, layoutManager);
			recycler.AddOnScrollListener(endless);

			BindData();
			(Activity as HomeContentActivity).SetActionBarText("Stories");
			return v;
		}

		//======================================
		// Dispose on destroy
		//======================================
		public override void OnDestroyView()
		{
			base.OnDestroyView();
			DisposeBag?.Dispose();
		}

		DisposeBag DisposeBag = new DisposeBag();

		//======================================
		// Subscribing to stream of paged data that updates the recycler view
		//======================================
		void BindData()
		{
			// A fragment rebuilt through the blank constructor has no author, so nothing is listed.
			if (author == null) return;
			DisposeBag.Add(author.Stories(fetchSubject)
							.ObserveOn(AndroidSchedulers.MainThread())
							.Subscribe(stories =>
							{
								listSize = stories.Count;

								adapter.UpdateStories(stories);

								// The loading row is hidden after every update and is shown again
								// below only when a full page arrived and more may follow.
								if (adapter.loading != null)
									adapter.loading.Hide(adapter.loading.rootView);

								// Only a list that grew past the last accepted size and holds at
								// least one full page re-arms the listener and shows the loading
								// row. A first list of 20 after -1 qualifies, and 35 after 20
								// qualifies. A second list of 35 does not, and neither does a
								// first list of 7, so the row stays hidden.
								if (listSize > prevSize && listSize >= fetchLimit)
								{
									endless.requested = false;
									prevSize = listSize;

									if (adapter.loading != null)
										adapter.loading.Show(adapter.loading.rootView);
								}
							}));
			// A plain Subject does not replay, so this first request for 20 is sent only after the
			// subscription above exists.
			fetchSubject.OnNext(fetchLimit);
		}
	}
}
