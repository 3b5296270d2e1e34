/*
 * Hosts the discover screen. OnCreateView inflates a layout, places a playlists
 * DiscoverCollectionFragment in its placeholder through the child fragment manager, and logs an
 * analytics list view. OnStart sets the action bar title and assumes the host is a
 * HomeContentActivity.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using TALDANIA.Droid.Activities;
using TALDANIA.Droid.Fragments.MixTapeFragments;
using Rx.Xamarin.Android.Core;
using ObservableExtensions = System.ObservableExtensions;

namespace TALDANIA.Droid.Fragments
{
	public class MixTapeFragment : BaseFragment
	{
		public override void OnStart()
		{
			base.OnStart();
			(Activity as HomeContentActivity).SetActionBarText("TALDANIA Recommends");
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_mixtape, container,false);
			var transaction = this.ChildFragmentManager.BeginTransaction();
			// Replace removes any fragment already in the placeholder, so recreating the view
			// leaves only one child there.
			transaction.Replace(Resource.Id.mixtape_placeholer, new TALDANIA.Droid.Fragments.MixTapeFragments.DiscoverCollectionFragment(DiscoverType.Playlists));
			transaction.Commit();
			this.ViewModelLocator.AnalyticsService.TrackViewList(AnalyticsContentType.Discover);
			return view;
		}
	}
}
