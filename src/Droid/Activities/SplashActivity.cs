/*
 * Launcher screen that waits for a listener user to be available and then opens
 * HomeContentActivity, forwarding any push-notification text from the launching intent. OnStart
 * subscribes to network status (showing a toast when unreachable) and to the first non-null user,
 * and also clears all shown notifications. Because the user can arrive while the activity is
 * stopped, the shouldContinue flag lets OnResume finish the hand-off later, and ContinueToHome
 * checks isActive so navigation happens only while started.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using TALDANIA.ViewModel;
using Android.Support.V7.App;
using System.Reactive.Linq;
using Rx.Xamarin.Android.Core;
using System.Reactive.Disposables;
using GalaSoft.MvvmLight.Ioc;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace TALDANIA.Droid.Activities
{
	[Activity (Label = "TALDANIA", MainLauncher = true, Exported = true, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/SplashTheme")]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        /// Replaced with a new bag on every OnStart and disposed when leaving for home.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();
        /// <summary>
        /// isActive is true between OnStart and OnStop; shouldContinue becomes true once a user has
        /// arrived.
        /// </summary>
        bool isActive, shouldContinue;
        /// <summary>
        /// Text extra from the launching intent, forwarded to the home screen when present.
        /// </summary>
        string pushNotificationData;

        protected override void OnCreate (Bundle savedInstanceState)
        {

            base.OnCreate (savedInstanceState);

            var player = ViewModelLocator.SharedInstance.Player;

        }

        protected override void OnStop ()
        {
            base.OnStop ();
            isActive = false;

        }

        protected override void OnStart ()
        {
            base.OnStart ();
            // A restart replaces the earlier subscriptions instead of adding to them.
            this.DisposeBag?.Dispose();
            this.DisposeBag = new DisposeBag();
            this.DisposeBag.Add(ViewModelLocator.SharedInstance.DeviceService.NetworkStatus.Subscribe (networkStatus => {
                if (networkStatus == NetworkStatus.NotReachable)
                    Android.Widget.Toast.MakeText (this.ApplicationContext, "No internet Connection", ToastLength.Long).Show ();
            }));
            isActive = true;
            var listener = ViewModelLocator.SharedInstance.Listener;

            HandlePushNotification();
            // Take(1) acts on the first non-null user only, on the main thread.
            this.DisposeBag.Add(listener.Listener.Where(arg => arg != null).Take(1).ObserveOn(AndroidSchedulers.MainThread()).Subscribe (user => {
                if (isActive)
                    ContinueToHome();
                
                // Set even when navigation happened, so a later OnResume retries the navigation,
                // which ContinueToHome allows only while isActive is true.
                shouldContinue = true;
            }));
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (shouldContinue)
                ContinueToHome();
        }

        private void HandlePushNotification()
        {
            // Only the ExtraText value of a notification intent is kept; other extras are ignored.
            if (this.Intent.Extras != null && this.Intent.Extras.ContainsKey(Intent.ExtraText))
            {
                pushNotificationData = this.Intent.Extras.GetString(Intent.ExtraText);
            }

			NotificationManagerCompat notificationManager = NotificationManagerCompat.From(this.ApplicationContext);
			// Clears every notification posted by the app, whether or not this launch came from
			// one.
			notificationManager.CancelAll();
        }

        private void ContinueToHome()
        {
            // Starting an activity while stopped is skipped; OnResume calls again via
            // shouldContinue.
            if (!isActive)
                return;
            
            Intent intent = new Intent(this, typeof(HomeContentActivity));

            if (!string.IsNullOrEmpty(pushNotificationData))
            {
                intent.PutExtra(Intent.ExtraText, pushNotificationData);
            }

            StartActivity(intent);
            // Ends the network and user subscriptions, including the one whose callback may be
            // running this method.
            DisposeBag?.Dispose();
            Finish();
        }
    }
}
