/*
 * Builds the news grid. Header items (announcement, latest newscast, featured and discover
 * stories) come first, followed by the story list. OnViewCreated wires the RecyclerView, the span
 * lookup and an endless-scroll listener that is given fetchSubject and the page size. OnStart
 * binds the view model streams into a DisposeBag, which OnStop disposes. BindData pushes the first
 * fetch itself once the story subscription exists, and picking a story pushes a detail fragment
 * onto the host activity.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using TALDANIA;
using TALDANIA.Droid.Helpers;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using ObservableExtensions = System.ObservableExtensions;

namespace TALDANIA.Droid.Fragments
{
	public class NewsFragment : BaseFragment 
	{
		public NewsViewModel News { get; set; }
		public DisposeBag DisposeBag { get; set; }
		RecyclerView storyRecyclerView;
		NewsAdapter storyAdapter;
		EndlessScrollListener endless;

		/// <summary>
		/// Number of grid columns: 4 on tablets and 2 otherwise. The span lookup decides how many
		/// columns each item takes.
		/// </summary>
		int spanCount = TALDANIAApp.isTablet ? 4 : 2;
		/// <summary>
		/// Page size used for the first fetch and handed to the scroll listener.
		/// </summary>
		int fetchNumber = 24;
		/// <summary>
		/// Passed to NewsStories as its trigger. BindData pushes the first value into it.
		/// </summary>
		System.Reactive.Subjects.Subject<int> fetchSubject = new System.Reactive.Subjects.Subject<int>();

        public NewsFragment() : base()
        {
			News = ViewModelLocator.News;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,Bundle savedInstanceState)
		{
            (Activity as HomeContentActivity).SetActionBarText("News");
			return inflater.Inflate(Resource.Layout.fragment_stories,container,false);
		}

		public override void OnViewCreated(View view,Bundle savedInstanceState)
		{
			base.OnViewCreated(view,savedInstanceState);
			storyRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.storiesRecyclerView);
			storyAdapter = new NewsAdapter ();
			storyRecyclerView.SetAdapter(storyAdapter);
			var manager = new GridLayoutManager (this.Activity, this.spanCount);
			storyRecyclerView.SetLayoutManager(manager);
			manager.SetSpanSizeLookup (new NewsSpanSizeLookup (storyAdapter));
			this.endless = new EndlessScrollListener (this.fetchSubject,fetchNumber,manager);
			storyRecyclerView.AddOnScrollListener (endless);
			storyRecyclerView.SetItemViewCacheSize (20);
			storyRecyclerView.DrawingCacheQuality = Android.Views.DrawingCacheQuality.Low;
		}
			
		public override void OnStart()
		{
			base.OnStart();
			BindData();
		}

		public override void OnStop()
		{
			base.OnStop();
			DisposeBag?.Dispose();
		}

		public void BindData()
		{
			DisposeBag?.Dispose();
			DisposeBag = new DisposeBag();

			// StartWith seeds each source, so CombineLatest emits as soon as any one of them
			// delivers instead of waiting for all three. Null entries are skipped below, so each
			// header field keeps its last real value.
			DisposeBag.Add(
				News.Announcement().
				StartWith(default(AnnouncementViewModel))
				.CombineLatest(
					News.LatestNewscast().StartWith(default(NewscastViewModel)),
					News.FeaturedStories().StartWith(new List<StoryViewModel>()),
					(announcement,newscast,featured) => new Tuple<AnnouncementViewModel,NewscastViewModel,List<StoryViewModel>>(announcement,newscast,featured)
				)
				.ObserveOn(AndroidSchedulers.MainThread())
				.Subscribe(tuple => {
                    var announcement = tuple.Item1;
					var newscast = tuple.Item2;
                    // The first item of the featured list is the featured story and the second is
                    // the discover story. A list with 0 or 1 items leaves the missing slot null,
                    // and the adapter keeps its earlier value for that slot.
                    var featured = tuple.Item3.Count > 0 ? tuple.Item3[0] : null;
                    var discover = tuple.Item3.Count > 1 ? tuple.Item3[1] : null;
					if (announcement != null)
					{
						this.storyAdapter.announcement = announcement;
					}
					if (newscast != null)
					{
						this.storyAdapter.latestNewscast = newscast;
					}

                    if (featured != null)
                    {
                        this.storyAdapter.featuredStory = featured;
                    }
                    if (discover != null)
                    {
                        this.storyAdapter.discoverStory = discover;
                    }

					this.storyAdapter.buildHeaderItems();

					this.storyAdapter.NotifyDataSetChanged();
				}
			)); 

			DisposeBag.Add(
				News.NewsStories (fetchSubject)
				.ObserveOn (AndroidSchedulers.MainThread ())
				.Subscribe(list => {
					this.storyAdapter.UpdateStories (list);
					this.endless.requested = false;
				})
			);

			// On dispose (from OnStop or a rebind), the adapter is emptied and a garbage
			// collection is forced, which drops the story data while the screen is not shown.
			DisposeBag.Add(
				System.Reactive.Disposables.Disposable.Create(()=>{
					this.storyAdapter.UpdateStories (new List<StoryViewModel>());
					GC.Collect();
				})
			);

			// Sent only after the stories subscription is added. A Subject does not replay values,
			// so a value pushed earlier would be lost.
			this.fetchSubject.OnNext (fetchNumber);

			// Story Link Pressed
			DisposeBag.Add(
				News.PresentStoryDetail.Subscribe(story => {
					// Assumes the hosting context is a HomeContentActivity.
					var activity = this.Context as HomeContentActivity;
					activity.PushFragment(new StoryDetailFragment(story),"StoryDetail");
				})
			);

			this.ViewModelLocator.AnalyticsService.TrackViewList(AnalyticsContentType.News);
		}
	}
}
