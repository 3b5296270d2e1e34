/*
 * Notification and download preferences screen: three switches mirror flags on the shared listener
 * view model, and a button replays the tutorials. OnCreateView finds the views, takes the listener
 * from ViewModelLocator, then binds. Changing a switch writes its flag to the listener, saves it,
 * and when the save reports back writes the model's value into the switch again. All handlers and
 * pending saves sit in one DisposeBag that OnDestroyView disposes.
 */
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;

namespace TALDANIA.Droid.Fragments.ProfileTabFragments
{
    public class PreferencesFragment : BaseFragment
    {
        /// <summary>
        /// This first bag is replaced by BindData before anything is added to it.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();

        private ListenerViewModel listener;

        private View breakingNewsPreference;
        private TextView breakingNewsSwitchLabel;
        private Switch breakingNewsSwitch;

        private View announcementPreference;
        private TextView announcementsSwitchLabel;
        private Switch announcementsSwitch;

        private View downloadPreference;
        private TextView downloadSwitchLabel;
        private Switch downloadSwitch;

        private Button viewTutorial;


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var inflated = inflater.Inflate(Resource.Layout.fragment_preferences, container, false);
            LocateViews(inflated);
            listener = ViewModelLocator.Listener;
            BindData();
            return inflated;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            DisposeBag?.Dispose();
        }

        /// <summary>
        /// Each preference row reuses the ids switchLabel and switchButton, so the lookup is scoped
        /// to the row view; a missing row leaves its label and switch null.
        /// </summary>
        private void LocateViews(View inflated)
        {
            breakingNewsPreference = inflated.FindViewById(Resource.Id.breakingNewsPreference);
            if (breakingNewsPreference != null)
            {
                breakingNewsSwitchLabel = breakingNewsPreference.FindViewById<TextView>(Resource.Id.switchLabel);
                breakingNewsSwitch = breakingNewsPreference.FindViewById<Switch>(Resource.Id.switchButton);
            }

            announcementPreference = inflated.FindViewById(Resource.Id.announcementsPreference);
            if (announcementPreference != null)
            {
                announcementsSwitchLabel = announcementPreference.FindViewById<TextView>(Resource.Id.switchLabel);
                announcementsSwitch = announcementPreference.FindViewById<Switch>(Resource.Id.switchButton);
            }

            downloadPreference = inflated.FindViewById(Resource.Id.downloadPreference);
            if (downloadPreference != null)
            {
                downloadSwitchLabel = downloadPreference.FindViewById<TextView>(Resource.Id.switchLabel);
                downloadSwitch = downloadPreference.FindViewById<Switch>(Resource.Id.switchButton);
            }

            viewTutorial = inflated.FindViewById<Button>(Resource.Id.viewTutorialButton);
        }

        public void BindData()
        {
            // A bind replaces the earlier one, whose disposable detaches its handlers.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            if (breakingNewsSwitchLabel != null) { breakingNewsSwitchLabel.Text = "Breaking News"; }
            if (breakingNewsSwitch != null)
            {
                // Checked is set before the handler is attached so that showing the stored value
                // does not trigger a save.
                breakingNewsSwitch.Checked = listener.PushBreakingNews;
                breakingNewsSwitch.CheckedChange += BreakingNewsSwitch_CheckedChange;
            }

            if (announcementsSwitchLabel != null) { announcementsSwitchLabel.Text = "TALDANIA Announcements"; }
            if (announcementsSwitch != null)
            {
                announcementsSwitch.Checked = listener.PushAnnouncements;
                announcementsSwitch.CheckedChange += AnnouncementsSwitch_CheckedChange;
            }

            if (downloadSwitchLabel != null) { downloadSwitchLabel.Text = "Only when connected to WiFi"; }
            if (downloadSwitch != null)
            {
                downloadSwitch.Checked = listener.WifiDownloadsOnly;
                downloadSwitch.CheckedChange += DownloadSwitch_CheckedChange;
            }

            if (viewTutorial != null)
            {
                viewTutorial.Click += ViewTutorial_Click;
            }

            // One disposable detaches all three switch handlers and the tutorial handler; it
            // assumes every switch was found in the layout.
            DisposeBag.Add(System.Reactive.Disposables.Disposable.Create(() => {
                viewTutorial.Click -= ViewTutorial_Click;
                announcementsSwitch.CheckedChange -= AnnouncementsSwitch_CheckedChange;
                breakingNewsSwitch.CheckedChange -= BreakingNewsSwitch_CheckedChange;
                downloadSwitch.CheckedChange -= DownloadSwitch_CheckedChange;
            }));
        }

        private void ViewTutorial_Click(object sender, EventArgs e)
        {
            // Detached at once so a second tap before the activity finishes does not start it
            // again.
            viewTutorial.Click -= ViewTutorial_Click;
            
            // Reset the 1st app use bools.
            ViewModelLocator.DeviceService.SetBool("homePageTutorial", false);
            // Clearing both flags makes the tutorials count as not yet seen.
            ViewModelLocator.DeviceService.SetBool("myQueueTutorial", false);

            // Starts a fresh HomeContentActivity and finishes the current one so the home flow
            // runs again from the start.
            var intent = new Intent(Context, typeof(HomeContentActivity));
            StartActivity(intent);
            (Context as HomeContentActivity).Finish();
        }

        private void AnnouncementsSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // The model is updated before saving, so Save works on the new value.
            listener.PushAnnouncements = announcementsSwitch.Checked;

            // Pending saves go into the bag and are cancelled with the view; the bag gains one
            // entry per toggle until it is disposed.
            DisposeBag.Add(listener.Save().ObserveOn(AndroidSchedulers.MainThread()).Subscribe(result => {
                // Resyncs the switch to the model after saving; setting Checked to the value it
                // already has raises no CheckedChange, so the usual round trip does not start
                // another save.
                announcementsSwitch.Checked = listener.PushAnnouncements;
            }));
        }

        private void BreakingNewsSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            listener.PushBreakingNews = breakingNewsSwitch.Checked;

            DisposeBag.Add(listener.Save().ObserveOn(AndroidSchedulers.MainThread()).Subscribe(result => {
                breakingNewsSwitch.Checked = listener.PushBreakingNews;
            }));
        }

        private void DownloadSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            listener.WifiDownloadsOnly = downloadSwitch.Checked;

            DisposeBag.Add(listener.Save().ObserveOn(AndroidSchedulers.MainThread()).Subscribe(result => {
                downloadSwitch.Checked = listener.WifiDownloadsOnly;
            }));
        }
    }
}
