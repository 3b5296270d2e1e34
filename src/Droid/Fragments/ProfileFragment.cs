/*
 * Profile screen. OnCreateView builds a themed header view holder, a two-tab pager for
 * subscriptions and preferences linked to a TabLayout, and a feedback email button, then binds the
 * account state. BindData shows either the guest header or the signed-in header according to
 * IsGuest, and it rebinds itself whenever the account reports a change of user. OnDestroyView
 * cleans up the header holder and disposes the bindings.
 */
using System.Reactive.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.ViewHolders.Profile;
using Android.Support.V4.View;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.Droid.Fragments.ProfileTabFragments;
using System;
using TALDANIA.Droid.Views;
using Rx.Xamarin.Android.Core;

namespace TALDANIA.Droid.Fragments
{
	public class ProfileFragment : BaseFragment
	{
		ProfileHeaderViewHolder headerViewHolder;
        WrapContentHeightViewPager viewPager;
        private ImageButton sendEmailBtn;
        TabLayout tabLayout;
        DisposeBag DisposeBag = new DisposeBag();

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_profile, container,false);

			headerViewHolder = new ProfileHeaderViewHolder(view);
			headerViewHolder.ThemeViews();

            viewPager = view.FindViewById<WrapContentHeightViewPager>(Resource.Id.profileviewpager);
            tabLayout = view.FindViewById<TabLayout>(Resource.Id.profiletablayout);
            sendEmailBtn = view.FindViewById<ImageButton>(Resource.Id.sendemail_btn);
            var adapter = new ViewPagerAdapter(ChildFragmentManager);
            adapter.AddFragment(new Fragments.ProfileTabFragments.SubscriptionsFragment(), "SUBSCRIPTIONS");
            adapter.AddFragment(new Fragments.ProfileTabFragments.PreferencesFragment(), "PREFERENCES");
            viewPager.Adapter = adapter;
            // The page-change listener receives both tab fragments, fetched from the adapter by
            // position and cast to BaseFragment.
            viewPager.AddOnPageChangeListener(new ProfilePageChangeListener(new BaseFragment[] { adapter.GetItem(0) as BaseFragment, adapter.GetItem(1) as BaseFragment }));
            tabLayout.SetupWithViewPager(viewPager);

            // The feedback address list is read from Settings on every tap.
            this.sendEmailBtn.Click += (sender, e) =>
            {
                var settings = new Settings();
                var distribution = settings.FeedbackDistributionList;
                this.ComposeEmail(distribution);
            };

			this.BindData();

            // The title is set only while a context is attached, and that context is assumed to be
            // a HomeContentActivity.
            if (Context != null)
				(Context as HomeContentActivity).SetActionBarText("Profile");

            return view;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			headerViewHolder?.CleanUp();
			this.DisposeBag?.Dispose();
		}

        private void ComposeEmail(string distribution)
        {
            Intent emailIntent = new Intent(Intent.ActionSendto);
            // ACTION_SENDTO with a mailto URI limits the handlers to email apps, and the
            // distribution string becomes the recipient.
            emailIntent.SetData(Android.Net.Uri.Parse("mailto:" + distribution));
            try
            {
                // A chooser lets the user pick the mail app. If no activity can handle the intent,
                // a short toast is shown instead.
                StartActivity(Intent.CreateChooser(emailIntent, "Send mail..."));
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                Android.Widget.Toast.MakeText(this.Context, "There are no email applications installed.", Android.Widget.ToastLength.Short).Show();
            }
        }

        void BindData()
		{
			DisposeBag?.Dispose();
			DisposeBag = new DisposeBag();

			var account = ViewModelLocator.Account;

			// A user change rebuilds the whole binding. That disposes this bag, including this
			// subscription, and subscribes afresh to the new account's state.
			DisposeBag.Add(
				account.ChangingUser()
				.ObserveOn(AndroidSchedulers.MainThread())
				.Subscribe(_ => {
					this.BindData();
				})
			);

			//User Profile 
			DisposeBag.Add(
				account.IsGuest()
				.ObserveOn(AndroidSchedulers.MainThread())
				.Subscribe(isGuest => {
                    // The two header layouts exclude each other: exactly one is visible for the
                    // current guest state.
                    if (isGuest) {
                        this.headerViewHolder.profileheadernoacct_layout.Visibility = Android.Views.ViewStates.Visible;
                        this.headerViewHolder.profileheaderwithacct_layout.Visibility = Android.Views.ViewStates.Gone;
                    } else
                    {
                        this.headerViewHolder.profileheaderwithacct_layout.Visibility = Android.Views.ViewStates.Visible;
                        this.headerViewHolder.profileheadernoacct_layout.Visibility = Android.Views.ViewStates.Gone; 
                    }
                })
			);
        }
	}
}
