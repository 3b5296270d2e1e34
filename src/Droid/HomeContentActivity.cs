/*
 * Hosts the main screen: a toolbar, a bottom navigation bar, a mini-player and one content
 * container whose fragment PushFragment swaps. OnCreate builds the views and picks a starting
 * fragment. OnStart then acts on the launching intent: a sign-in link that exchanges a token and
 * opens the profile, a story id in ExtraText that opens news and then that story's detail, or a
 * story left in BagService. Bottom-bar taps and toolbar buttons go through PushFragment,
 * OpenMyQueue and the shared PlayerViewModel. Every Rx subscription here goes into one DisposeBag,
 * which OnDestroy disposes, and a first-run tutorial overlay is stepped through by taps and
 * remembered through DeviceService.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using TALDANIA.Droid.Fragments;
using TALDANIA.ViewModel;
using Android.Support.V7.Widget;

namespace TALDANIA.Droid
{
	[IntentFilter(new[] {Android.Content.Intent.ActionView }, 
		DataScheme = "https", DataHost = "auth.radiostation.example", DataPathPrefix = "/login", Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault })]
	[Activity(Label = "TALDANIA", ScreenOrientation = ScreenOrientation.Portrait)]
	public class HomeContentActivity : AppCompatActivity
	{
		// Intent extra key: when it is present and ExtraText is absent, InitDefaultFragment opens
		// the channels tab instead of news.
		public static string FRAGMENT_EXTRA = "StartFragment";
		// Set in OnCreate and OnStart and cleared in OnStop, so it tells whether this screen is
		// currently visible. Being static, it is shared by every instance of the activity.
		public static bool isActive = false;

		// Holds the Rx subscriptions and the livestream click-handler removal, all released
		// together in OnDestroy.
		private DisposeBag DisposeBag = new DisposeBag();
		private BottomNavigationView navigationBar;

		private ViewModelLocator ViewModelLocator;

		private MiniPlayerFragment miniPlayer;
		private TextView toolbarTextView;
        private ImageButton toolbarLivestream;
        private ImageButton toolbarMyQueue;

        //listening user experience stuff
        public static bool listeningInitComplete = false;

        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView (Resource.Layout.activity_main);

			ViewModelLocator = ViewModelLocator.SharedInstance;

			// The navigation bar must exist before InitDefaultFragment runs below, because that
			// method may click its channels item.
			SetUpNavigationBar();
			SetUpMiniPlayer();
			SetUpActionBar();

			isActive = true;
			// A story in ExtraText is opened by OnStart, which runs next, so it opens once.
			if (Intent.Extras == null || !Intent.Extras.ContainsKey(Android.Content.Intent.ExtraText))
				InitDefaultFragment();
            CheckTutorial();
		}

        // Shows the three-step overlay from the layout and wires the taps that advance it, unless
        // DeviceService already holds a value other than false.
        private void CheckTutorial()
        {
            // required fields.
            String tutorialKey = "homePageTutorial";
            // When the key has no stored value, this returns null and the overlay is skipped
            // entirely. Only a stored false lets the tutorial run.
            if (ViewModelLocator.DeviceService.BoolForKey(tutorialKey) == null) return;

            // if the tutorial has been completed already, then return
            if (ViewModelLocator.DeviceService.BoolForKey(tutorialKey) == true) return;

            TALDANIAThemeHelper helper = TALDANIAThemeHelper.GetInstance(this.ApplicationContext);
            View layout1 = FindViewById(Resource.Id.layout_tut1);
            View layout2 = FindViewById(Resource.Id.layout_tut2);
            View layout3 = FindViewById(Resource.Id.layout_tut3);

            // core tutorial has triggered. Display the tutorial overlay. 
            View tut1 = FindViewById(Resource.Id.tutLayout1);
            View tut2 = FindViewById(Resource.Id.tutLayout2);
            View tut4 = FindViewById(Resource.Id.tutLayout3);
            View tut5 = FindViewById(Resource.Id.tutLayout4);

            // setup the textstuff
            TextView t1 = tut1.FindViewById<TextView>(Resource.Id.tut_textview2);
            // Each label is filled only if the overlay contains it. A missing label is skipped
            // instead of throwing.
            if (t1 != null)
            {
                t1.Text = "1 of 3";
                helper.ThemeTextView(t1, TALDANIAThemeHelper.TextStyle.WhiteTextLink);
            }

            TextView t2 = tut2.FindViewById<TextView>(Resource.Id.tut_textview2);
            TextView t4 = tut4.FindViewById<TextView>(Resource.Id.tut_textview2);
            if (t2 != null && t4 != null)
            {
                t2.Text = "2 of 3";
                t4.Text = "2 of 3";
                helper.ThemeTextView(t2, TALDANIAThemeHelper.TextStyle.WhiteTextLink);
                helper.ThemeTextView(t4, TALDANIAThemeHelper.TextStyle.WhiteTextLink);
            }

            TextView t5 = tut5.FindViewById<TextView>(Resource.Id.tut_textview2);
            if (t5 != null)
            {
                t5.Text = "3 of 3";
                helper.ThemeTextView(t5, TALDANIAThemeHelper.TextStyle.WhiteTextLink);
            }

            TextView t1_2 = tut1.FindViewById<TextView>(Resource.Id.tut_textview1);
            if (t1_2 != null)
            {
                t1_2.Text = "Welcome to the TALDANIA app. Tap on any play icon to listen to a story.";
                helper.ThemeTextView(t1_2, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);
            }

            TextView t2_2 = tut2.FindViewById<TextView>(Resource.Id.tut_textview1);
            TextView t4_2 = tut4.FindViewById<TextView>(Resource.Id.tut_textview1);
            if (t2_2 != null && t4_2 != null)
            {
                t2_2.Text = "Tap this icon to listen to the current TALDANIA broadcast.";
                t4_2.Text = "Go to the TALDANIA tab to listen live, explore popular podcasts and see today’s schedule.";
                helper.ThemeTextView(t2_2, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);
                helper.ThemeTextView(t4_2, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);

                // The spotlight inside tut2 is hidden only when both the tut2 and tut4 headline
                // views were found.
                View spotlight = tut2.FindViewById(Resource.Id.tut2_spotlight);
                spotlight.Visibility = ViewStates.Gone;
            }

            TextView t5_2 = tut5.FindViewById<TextView>(Resource.Id.tut_textview1);
            if (t5_2 != null)
            {
                t5_2.Text = "Tap the playlist icon or the arrow on your mini-player to open your story queue.";
                helper.ThemeTextView(t5_2, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);
            }

            // Taps walk the overlay forward from layout1 to layout2 to layout3. The last tap hides
            // it and stores true, so CheckTutorial returns early on later launches.
            layout1.Click += (sender, e) =>
            {
                layout1.Visibility = ViewStates.Gone;
                layout2.Visibility = ViewStates.Visible;
            };
            layout2.Click += (sender, e) =>
            {
                layout2.Visibility = ViewStates.Gone;
                layout3.Visibility = ViewStates.Visible;
            };
            layout3.Click += (sender, e) => {
                layout3.Visibility = ViewStates.Gone;
                ViewModelLocator.DeviceService.SetBool(tutorialKey, true);
            };
            layout1.Visibility = ViewStates.Visible;
        }

		// Serves as both the notification id and the PendingIntent request code and is then
		// incremented. Each test notification therefore keeps its own intent instead of
		// overwriting an earlier one.
		private static int NextId = 10;
		private void GenerateTestNotification()
		{
			NotificationCompat.Builder builder = new NotificationCompat.Builder(this.ApplicationContext);
			builder.SetContentTitle(GetString(Resource.String.app_name))
				.SetContentText($"Hello World {NextId}")
				.SetSmallIcon(Resource.Drawable.ic_logo)
				.SetColor(Android.Support.V4.Content.ContextCompat.GetColor(ApplicationContext, Resource.Color.colorPrimary));

			Android.Content.Intent resultIntent = new Android.Content.Intent(this, typeof(HomeContentActivity));
			resultIntent.PutExtra(Android.Content.Intent.ExtraText, "10952");
			// ExtraText carries the story id that InitDefaultFragment parses. ExtraIndex carries
			// the notification id so OnStart can cancel the notification once it is opened: the
			// first call posts id 10, and opening it cancels 10.
			resultIntent.PutExtra(Android.Content.Intent.ExtraIndex, NextId);
			// UpdateCurrent replaces the extras of an existing pending intent that has the same
			// request code.
			PendingIntent pendingIntent = PendingIntent.GetActivity(ApplicationContext, NextId, resultIntent, PendingIntentFlags.UpdateCurrent);

			builder.SetContentIntent(pendingIntent);

			NotificationManagerCompat notificationManager = NotificationManagerCompat.From(this);
			notificationManager.Notify(NextId, builder.Build());
			NextId++;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Playback is paused and the player service is torn down together with this activity.
			// Disposing the bag ends the subscriptions and detaches the livestream tap handler.
			ViewModelLocator.Player.Pause();
			TALDANIAApp.PlayerServiceConnection.PlayerService.OnDestroy();
			DisposeBag?.Dispose();
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (Intent.Action == Android.Content.Intent.ActionView)
			{
				Android.Net.Uri data = Intent.Data;
				if (data.Host == "auth.radiostation.example")
				{
					// A path of /login/abc splits into the segments login and abc, so the token is
					// abc. Any other segment count leaves the link ignored.
					if (data.PathSegments.Count == 2)
					{
						string token = data.PathSegments[1];
						// The link is used once: a later OnStart must not exchange the spent token again.
						Intent.SetAction(null);
						AccountViewModel accountVM = ViewModelLocator.SharedInstance.Account;
						DisposeBag.Add(
							// A refused link reaches the failure toast as a null user.
							accountVM.SignInWithToken(token)
									 .Catch(Observable.Return<User>(null))
							 	     .ObserveOn(Rx.Xamarin.Android.Core.AndroidSchedulers.MainThread())
								     .Select(user => {
										// Each result shows a success or failure toast and is
										// rewrapped as an observable, which Switch flattens so the
										// user value continues down the chain.
										if (user != null)
										{
											Toast.MakeText(ApplicationContext, "Quick Sign-In successful!", ToastLength.Short).Show();
											return Observable.Return(user);
								        }
								        else
										{
											Toast.MakeText(ApplicationContext, "Quick Sign-In failed!", ToastLength.Short).Show(); 	
											return Observable.Return<User>(null);
								        }
								    })
								    .Switch()
								    .Take(1)
									.Subscribe((user) => 
									{
										// Take(1) ends the chain after the first result, and only
										// a signed-in user opens the profile screen.
										if (user != null)
										{
											PushFragment(new ProfileFragment());
										}
								    })
						);
					}
				}
			}

			// A story launch is handled here rather than in OnCreate: InitDefaultFragment shows
			// news and then the story detail.
			if (Intent.Extras != null && Intent.Extras.ContainsKey(Android.Content.Intent.ExtraText))
			{
				InitDefaultFragment();
				if (Intent.Extras.ContainsKey(Android.Content.Intent.ExtraIndex))
				{
					int notificationId = Intent.GetIntExtra(Android.Content.Intent.ExtraIndex, 0);
					NotificationManagerCompat notificationManager = NotificationManagerCompat.From(ApplicationContext);
					// GetIntExtra returns 0 when the value is missing, so 0 means there is no
					// notification to cancel.
					if (notificationId > 0)
					{
						notificationManager.Cancel(notificationId);
					}
				}
				// The story opens once: a later OnStart must not push it again.
				Intent.RemoveExtra(Android.Content.Intent.ExtraText);
			}
			else if (BagService.Instance().Item != null)
			{
				// A story placed in BagService opens on top under the StoryDetail tag, so Back
				// returns to the screen beneath it. Emptying the bag keeps it from reopening on
				// the next OnStart.
				var item = BagService.Instance().Item as StoryViewModel;
				PushFragment(new StoryDetailFragment(item), "StoryDetail");
				BagService.Instance().Empty();
			}

			isActive = true;
		}

		protected override void OnStop()
		{
			base.OnStop();
			isActive = false;
		}

		private void SetUpMiniPlayer()
		{
			// The cast gives null if the container holds a fragment of another type.
			miniPlayer = SupportFragmentManager.FindFragmentById(Resource.Id.mini_player_container) as MiniPlayerFragment;
		}
		private void SetUpActionBar()
		{
			Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			this.toolbarLivestream = FindViewById<ImageButton>(Resource.Id.toolbar_livestream);
            this.toolbarMyQueue = FindViewById<ImageButton>(Resource.Id.toolbar_my_queue);
			this.toolbarTextView = FindViewById<TextView>(Resource.Id.toolbar_text_view);

			TALDANIAThemeHelper.GetInstance(this.ApplicationContext).ThemeTextView(
				this.toolbarTextView, TALDANIAThemeHelper.TextStyle.ToolbarText);

			// Only the queue button is wired here. The livestream button is bound in
			// BindListenLive, which also keeps its icon in step with playback.
			this.toolbarMyQueue.Click += (sender, e) =>
            {
                this.OpenMyQueue();
            };

            this.BindListenLive();
		}

        public void OpenMyQueue()
        {
            Intent intent = new Intent(this.ApplicationContext, typeof(Activities.MyQueueActivity));
            // ReorderToFront brings an existing queue activity forward instead of stacking a
            // second copy.
            intent.AddFlags(ActivityFlags.ReorderToFront);
            this.StartActivity(intent);
            OverridePendingTransition(Resource.Animation.slideup_in, Resource.Animation.shrink_out);
		}
		public void SetActionBarText(string title)
		{
			this.toolbarTextView.Text = title;
		}

		private void SetUpNavigationBar()
		{
			navigationBar = FindViewById<BottomNavigationView>(Resource.Id.navigation);

			Helpers.BottomNavigationViewHelper.RemoveShiftMode(navigationBar);
			navigationBar.NavigationItemSelected += NavigationBar_NavigationItemSelected;
		}

		private void InitDefaultFragment()
		{
			// Three cases are handled in this order. ExtraText opens news and then tries to open
			// the story. FRAGMENT_EXTRA opens the channels tab. Anything else shows news.
			if (this.Intent.Extras != null && this.Intent.Extras.ContainsKey(Android.Content.Intent.ExtraText))
			{
				this.PushFragment(new NewsFragment());

				int storyId;
				// If the text is not an integer, the method ends with only news shown.
				if (int.TryParse(this.Intent.Extras.GetString(Android.Content.Intent.ExtraText), out storyId))
				{
					this.DisposeBag.Add(
						this.ViewModelLocator.StoryService.Story(storyId)
							.Select((story) => {
								// ForStory maps the loaded model to a view model. A null result
								// pushes nothing.
								return this.ViewModelLocator.ForStory(story);
							})
							.ObserveOn(Rx.Xamarin.Android.Core.AndroidSchedulers.MainThread())
							.Subscribe((story) => {
								if (story != null) {
									this.PushFragment(new StoryDetailFragment(story));
								}
							})
					);

					return;
				}
			}
			else if (this.Intent.Extras != null && this.Intent.Extras.ContainsKey(FRAGMENT_EXTRA))
			{
				View menuItem = this.navigationBar.FindViewById(Resource.Id.navigation_channels);
				// The click raises NavigationItemSelected, so channels opens through
				// SelectFragment along the same path as a user tap.
				menuItem.PerformClick();
				return;
			}
			else
			{
				this.PushFragment(new NewsFragment());
			}
		}

		private void NavigationBar_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
		{
			SelectFragment(e.Item);
		}

		protected void SelectFragment(IMenuItem item)
		{
			// Item ids not listed below change nothing. Every push here is untagged, so a tab
			// replaces the current content instead of stacking on it.
			switch (item.ItemId)
			{
				case (Resource.Id.navigation_news):
					this.PushFragment(new NewsFragment());
					break;
				case (Resource.Id.navigation_podcasts):
					this.PushFragment(new PodcastsFragment());
					break;
				case (Resource.Id.navigation_events):
					this.PushFragment(new MixTapeFragment());
					break;
				case (Resource.Id.navigation_channels):
					this.PushFragment(new ChannelsFragment());
					break;
				case (Resource.Id.navigation_profile):
					this.PushFragment(new ProfileFragment());
					break;
			}
		}

		// A null fragment is ignored. A tagged push goes onto the back stack with slide
		// animations, while an untagged one replaces the top-level content.
		public void PushFragment(Android.Support.V4.App.Fragment fragment, string fragmentTag = null)
		{
			if (fragment == null) return;

			Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager?.BeginTransaction();
			if (transaction != null)
			{
				if (fragmentTag != null)
				{
					// The arguments are enter, exit, pop-enter and pop-exit. A pop-enter of 0
					// means no animation when Back returns to the screen underneath.
					transaction.SetCustomAnimations(Resource.Animation.slidein_up, Resource.Animation.scale_out, 0, Resource.Animation.slideout_down);
					transaction.AddToBackStack(fragmentTag);
				}
				else
				{
					transaction.SetCustomAnimations(Resource.Animation.scale_in, Resource.Animation.scale_out);
					// Before the replace, the top back-stack entry is popped. With a null name and
					// no flags, only that one entry is removed.
					SupportFragmentManager.PopBackStack(null, 0);
				}
				transaction.Replace(Resource.Id.container, fragment);
				// CommitAllowingStateLoss lets a push go through even after state is saved, as can
				// happen from an Rx callback. ExecutePendingTransactions applies it at once.
				transaction.CommitAllowingStateLoss();
				SupportFragmentManager?.ExecutePendingTransactions();
			}
		}

        private void BindListenLive()
        {
            // Without the toolbar button, no icon binding and no tap handler are set up.
            if (this.toolbarLivestream == null)
                return;
            
            PlayerViewModel player = ViewModelLocator.SharedInstance.Player;

            DisposeBag.Add(player.IsPlayingDefaultChannel().ObserveOn(Rx.Xamarin.Android.Core.AndroidSchedulers.MainThread()).Subscribe((isPlaying) =>
            {
                // The icon shows pause while the default channel plays and play otherwise,
                // updating with every emitted state.
                int imgId = isPlaying ? Resource.Drawable.icon_pause : Resource.Drawable.icon_play;
                this.toolbarLivestream.SetImageResource(imgId);
            }));

            this.toolbarLivestream.Click += ListenToLivestream;
            // Disposing the bag in OnDestroy also detaches this tap handler.
            DisposeBag.Add(Disposable.Create(() =>
            {
                this.toolbarLivestream.Click -= ListenToLivestream;
            }));
        }

        private void ListenToLivestream(object obj, EventArgs ea)
        {
            PlayerViewModel player = ViewModelLocator.SharedInstance.Player;
            // Take(1) reads the current playing state once, so each tap toggles exactly once. If
            // the default channel is playing, the tap pauses it. Otherwise it plays the channel,
            // after a pre-roll ad, and opens the queue.
            DisposeBag.Add(
                player.IsPlayingDefaultChannel()
                      .ObserveOn(Rx.Xamarin.Android.Core.AndroidSchedulers.MainThread())
                      .Take(1)
                .Subscribe((isPlayingDefault) =>
                {
                    if (isPlayingDefault)
                    {
                        player.Pause();
                    }
                    else
                    {
                        player.PlayChannel(paused: false, prerollAd: true);

                        this.OpenMyQueue();
                    }
                }));
        }
    }
}
