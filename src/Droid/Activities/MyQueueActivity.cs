/*
 * Shows the queue screen: a toolbar with a back button and a live-channel play/pause toggle, three
 * swipeable tabs (Listening, Favorites, History), and a two-page tutorial overlay. OnCreate builds
 * the toolbar, the tabs and the tutorial in that order, then pushes a "nop" PlaylistEvent into the
 * listener view model's three event streams. Each click-handler hookup and Rx subscription made
 * here is paired with an undo action in DisposeBag, and OnDestroy disposes them together. The
 * public static isActive flag is true only between OnStart and OnStop.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Fragments.PlayerFragments;
using TALDANIA.ViewModel;
using Android.Support.V7.App;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using TALDANIA.Droid.UI_Helpers;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Rx.Xamarin.Android.Core;
using GalaSoft.MvvmLight.Ioc;
using Android.Content;
using Android.Support.V4.App;


namespace TALDANIA.Droid.Activities
{
	[Activity(Label = "TALDANIA", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class
        MyQueueActivity : AppCompatActivity
    {
        /// <summary>
        /// Shared locator that supplies the device service for the tutorial flag and the player for
        /// the toolbar toggle.
        /// </summary>
        ViewModelLocator locator = ViewModelLocator.SharedInstance;
        /// <summary>
        /// Static, so it can be read without an instance; set true in OnStart and false in OnStop
        /// and OnDestroy.
        /// </summary>
        public static bool isActive = false;
        /// <summary>
        /// Holds the player subscriptions and the undo actions for the toolbar click handlers, so
        /// one Dispose call in OnDestroy detaches them all.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.ActivityMyQueue);

            SetUpToolbar();
            SetUpPlayerTabs();
            // Runs after SetContentView because both tutorial overlays are looked up in this
            // activity's layout.
            CheckTutorial();

            // Set list events to force consider event loading content
            var nopEvent = new PlaylistEvent { EventAction = "nop" };
            var listenerVM = ViewModelLocator.SharedInstance.Listener;

            // The same event object goes to all three streams, one per tab.
            listenerVM.ListeningEvents.OnNext(nopEvent);
            listenerVM.FavoritesEvents.OnNext(nopEvent);
            listenerVM.HistoryEvents.OnNext(nopEvent);
        }

        /// <summary>
        /// Device-storage key whose value becomes true once the user has tapped through both
        /// tutorial pages.
        /// </summary>
        string tutorialKey = "myQueueTutorial";
        private void CheckTutorial ()
        {
            var complete = locator.DeviceService.BoolForKey(tutorialKey);
            // A null result means the key was never stored, and it is handled the same as false,
            // so a first launch shows the tutorial.
            if (complete == null || !complete.Value)
            {
                // Both overlays include the same toast layout, so each is searched separately for
                // its own page number and title.
                var tutorialLayout1 = this.FindViewById(Resource.Id.my_queue_tutorial_layout1);
                var tutorialLayout2 = this.FindViewById(Resource.Id.my_queue_tutorial_layout2);

                var toastLayout1 = tutorialLayout1.FindViewById(Resource.Id.tutorial_toast_layout);
                var toastLayout2 = tutorialLayout2.FindViewById(Resource.Id.tutorial_toast_layout);

                var pageNum1 = toastLayout1.FindViewById<TextView>(Resource.Id.tutorial_toast_pagenum);

                if (pageNum1 != null)
                    pageNum1.Text = "1 of 2";

                var tutorialTitle1 = toastLayout1.FindViewById<TextView>(Resource.Id.tutorial_toast_title);

                if (tutorialTitle1 != null)
                    tutorialTitle1.Text = "Tap this arrow to dismiss your queue and return to your last viewed screen.";

                var pageNum2 = toastLayout2.FindViewById<TextView>(Resource.Id.tutorial_toast_pagenum);

                if (pageNum2 != null)
                    pageNum2.Text = "2 of 2";

                var tutorialTitle2 = toastLayout2.FindViewById<TextView>(Resource.Id.tutorial_toast_title);

                if (tutorialTitle2 != null)
                    tutorialTitle2.Text = "Tap and hold on the progress bar to seek through the story, release to play from that position.";


                TALDANIAThemeHelper themeHelper = TALDANIAThemeHelper.GetInstance(this.ApplicationContext);
                themeHelper.ThemeTextView(pageNum1, TALDANIAThemeHelper.TextStyle.WhiteTextLink);
                themeHelper.ThemeTextView(tutorialTitle1, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);
                themeHelper.ThemeTextView(pageNum2, TALDANIAThemeHelper.TextStyle.WhiteTextLink);
                themeHelper.ThemeTextView(tutorialTitle2, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);

                // Only the first page is shown here; the second becomes visible when the first is
                // tapped.
                tutorialLayout1.Visibility = ViewStates.Visible;

                tutorialLayout1.Click += (object sender, EventArgs e) =>
                {
                    tutorialLayout1.Visibility = ViewStates.Gone;
                    tutorialLayout2.Visibility = ViewStates.Visible;
                };

                // The flag is stored only when the second page is tapped, so leaving the screen
                // before that shows the tutorial again the next time this activity is created.
                tutorialLayout2.Click += (object sender, EventArgs e) =>
                {
                    tutorialLayout2.Visibility = ViewStates.Gone;
                    locator.DeviceService.SetBool(tutorialKey, true);
                };
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            isActive = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            isActive = false;
        }

        protected override void
        OnDestroy()
        {
            base.OnDestroy();
            isActive = false;
            // Removes the toolbar click handlers and ends the play-state subscription.
            DisposeBag?.Dispose();
            // Plays the slide-to-bottom animation as the screen closes, matching NavigateToHome.
            this.OverridePendingTransition(Resource.Animation.slide_in_top, Resource.Animation.slide_out_bottom);
        }

        private void SetUpToolbar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.my_queue_toolbar);

            TALDANIAThemeHelper themeHelper = TALDANIAThemeHelper.GetInstance(this.ApplicationContext);
            var title = FindViewById<TextView>(Resource.Id.my_queue_toolbar_title);

            if (title != null)
                title.Text = "My Queue";

            themeHelper.ThemeTextView(title, TALDANIAThemeHelper.TextStyle.ToolbarText);
            
            var myQueueButton = FindViewById<ImageButton>(Resource.Id.my_queue_toolbar_close_button);

            if (myQueueButton != null)
            {
                myQueueButton.SetImageResource(Resource.Drawable.icon_nav_back);
                // NavigateToHome is attached as a method group so the undo action below can detach
                // the same delegate.
                myQueueButton.Click += NavigateToHome;
                DisposeBag.Add(Disposable.Create(() =>
                {
                    myQueueButton.Click -= this.NavigateToHome;
                }));
            }
            
            var listenLive = FindViewById<ImageButton>(Resource.Id.my_queue_toolbar_listen_live_button);

            if (listenLive != null)
            {
                // Each play-state change swaps the icon on the main thread: pause while the
                // default channel plays, play otherwise.
                this.DisposeBag.Add(locator.Player.IsPlayingDefaultChannel().ObserveOn(AndroidSchedulers.MainThread()).Subscribe(isPlaying =>
                {
                    int resource = isPlaying ? Resource.Drawable.icon_pause_2 : Resource.Drawable.icon_play_medium;
                    listenLive.SetImageResource(resource);
                }));

                listenLive.Click += this.ListenLive;
                DisposeBag.Add(Disposable.Create(() =>
                {
                    listenLive.Click -= this.ListenLive;
                }));
            }
        }

        private void ListenLive (object o, EventArgs ea)
        {
            // Take(1) reads the current play state once per tap, toggles it, and then ends its
            // subscription.
            DisposeBag.Add(locator.Listening.Player.IsPlayingDefaultChannel().ObserveOn(AndroidSchedulers.MainThread()).Take(1).Subscribe((isPlaying) =>
            {
                if (isPlaying)
                    locator.Listening.Player.Pause();
                else
                    locator.Listening.Player.PlayChannel(false, true);
                
            }));
        }

        public void ViewStory(StoryViewModel story)
        {
            Intent intent = new Intent(this.ApplicationContext, typeof(HomeContentActivity));
            // The story is passed through BagService's shared Item, not the intent, and is set
            // before the activity starts.
            BagService.Instance().Item = story;
            StartActivity(intent);
            // Finish removes the queue from the back stack, so Back from the new screen does not
            // return here.
            Finish();
        }

        public void ViewChannel() 
        {
            Intent intent = new Intent(this.ApplicationContext, typeof(HomeContentActivity));
            // The extra tells HomeContentActivity which fragment to open.
            intent.PutExtra(HomeContentActivity.FRAGMENT_EXTRA, "Channels");
            StartActivity(intent);
            Finish();
        }

        private void NavigateToHome(object o, EventArgs ea)
        {
            Intent intent = new Intent(this.ApplicationContext, typeof(HomeContentActivity));
            StartActivity(intent);
            // Gives this exit the same slide animation used in OnDestroy.
            OverridePendingTransition(Resource.Animation.slide_in_top, Resource.Animation.slide_out_bottom);
            Finish();
        }

        private void SetUpPlayerTabs()
        {
            ViewPager viewPager = FindViewById<ViewPager>(Resource.Id.my_queue_playlist_viewpager);
            TabLayout tabLayout = FindViewById<TabLayout>(Resource.Id.my_queue_tablayout);

            // Tab order follows the order of AddFragment calls: Listening, Favorites, History.
            ViewPagerAdapter adapter = new ViewPagerAdapter(this.SupportFragmentManager);
            adapter.AddFragment(new ListeningFragment(), "Listening");
            adapter.AddFragment(new FavoritesFragment(), "Favorites");
            adapter.AddFragment(new HistoryFragment(), "History");
            viewPager.Adapter = adapter;

            // Tab titles come from the labels given to the adapter.
            tabLayout.SetupWithViewPager(viewPager);
        }

    }
}
