/*
 * Hosts the channels screen as a ViewPager with a single ChannelViewFragment page titled
 * "TALDANIA" and its tab strip hidden. OnCreateView finds the views and calls BindToChannels,
 * which rebuilds the adapter and records a channels view with the analytics service. OnResume
 * resets the action bar title.
 */
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using GalaSoft.MvvmLight.Helpers;
using TALDANIA.Droid.Fragments.ChannelsFragments;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;

namespace TALDANIA.Droid.Fragments
{
	public class ChannelsFragment : BaseFragment
	{
		/// <summary>
		/// Null until BindToChannels first runs, which is why OnDestroyView uses a null check.
		/// </summary>
		DisposeBag DisposeBag;
		ViewPager viewPager;
		ViewPagerAdapter adapter;
		TabLayout tabLayout;


		//======================================
		// Dispose ondestroyview
		//======================================
		public override void OnDestroyView()
		{
			base.OnDestroyView();
			DisposeBag?.Dispose();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.channels_list_view, container, false);
			viewPager = view.FindViewById<ViewPager>(Resource.Id.channels_viewpager);
			tabLayout = view.FindViewById<TabLayout>(Resource.Id.sign_in_tabs);
			viewPager.SetOnTouchListener(new EmptyOnTouchListener());
			tabLayout.Visibility = ViewStates.Gone;
			BindToChannels();
			return view;
		}

		public void BindToChannels()
		{
			DisposeBag?.Dispose();
			DisposeBag = new DisposeBag();

			// ChildFragmentManager keeps the page fragment nested under this fragment's lifecycle.
			adapter = new ViewPagerAdapter(ChildFragmentManager);
			adapter.AddFragment(ChannelViewFragment.NewInstance(), "TALDANIA");

			viewPager.Adapter = adapter;
			// Linked even though the tab strip is Gone, so it stays matched to the new adapter.
			tabLayout.SetupWithViewPager(viewPager);

		    ViewModelLocator.AnalyticsService.TrackViewList(AnalyticsContentType.Channels);
		}

	    public override void OnResume()
	    {
	        base.OnResume();
            (Activity as HomeContentActivity).SetActionBarText("TALDANIA");
	    }
	}
}
