/*
 * Podcasts tab screen. OnCreateView fills a ViewPager with two PodcastCollectionFragment pages,
 * one per section and each titled for the tab strip, links a TabLayout to the pager and logs an
 * analytics list view. OnResume sets the action bar title, so the title is restored every time the
 * screen returns.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Views;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using ObservableExtensions = System.ObservableExtensions;

namespace TALDANIA.Droid.Fragments
{
	public class PodcastsFragment : BaseFragment
	{
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
			
		public override void OnResume()
		{
			base.OnResume();
			(Activity as HomeContentActivity).SetActionBarText("Podcasts");
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_podcasts,container,false);
			var viewPager = view.FindViewById<ViewPager>(Resource.Id.podcastsViewPager);
			// Using ChildFragmentManager makes this fragment the owner of the pages, so their
			// lifecycle follows it rather than the activity.
			var adapter = new ViewPagerAdapter(this.ChildFragmentManager);
			adapter.AddFragment(new PodcastCollectionFragment(PodcastsViewModel.Section.TALDANIAPodcasts), "TALDANIA");
			adapter.AddFragment(new PodcastCollectionFragment(PodcastsViewModel.Section.PartnersPodcasts), "PARTNERS");
			viewPager.Adapter = adapter;

			var tabLayout = view.FindViewById<TabLayout>(Resource.Id.kuownewstablayout);
			tabLayout.SetupWithViewPager(viewPager);					
			this.ViewModelLocator.AnalyticsService.TrackViewList(AnalyticsContentType.Podcasts);
			return view;
		}
	}
}
