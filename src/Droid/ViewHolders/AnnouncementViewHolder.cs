/*
 * Binds one announcement card in a list to an AnnouncementViewModel, showing one of three
 * sub-layouts chosen by the string its Type observable emits. The public BindToAnnouncement resets
 * the DisposeBag and subscribes to Type. For each emitted type it hides all layouts, reveals the
 * matching one and wires its text and button, through the private overload or inline for donate.
 * Subscriptions and click-handler removals share the one bag, so the next bind or Dispose releases
 * them together. WebLinkClick reads the view model's Url when a button is pressed and opens it
 * with a view intent.
 */
using System;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Theme;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;

namespace TALDANIA.Droid.ViewHolders
{
    public class AnnouncementViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        /// <summary>
        /// Values matched with Equals against each Type emission, so a string that differs in any
        /// character selects no layout at all.
        /// </summary>
        const string announcementType = "announcement";
        const string breakingNewsType = "breaking_news";
        const string storyLinkType = "story";
        const string urlLinkType = "link";
        const string donateType = "donate";

        /// <summary>
        /// Each of the three root views is hidden or shown as a whole by the Type subscription; the
        /// fields that follow each root are the children filled in for it.
        /// </summary>
        View announcementLayout;
        TextView announcementText;
        Button announcementButton;

        View breakingNewsLayout;
        TextView breakingNewsLabel;
        TextView breakingNewsTitle;

        View donateLayout;
        TextView donateText;
        Button donateButton;

        AnnouncementViewModel announcement;
        /// <summary>
        /// Owns every subscription and every click-handler removal of the current bind; it is
        /// replaced, not cleared, on each bind.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();

        public AnnouncementViewHolder(View inflated, Action<int> click):base(inflated)
        {
            announcementLayout = inflated.FindViewById(Resource.Id.announcement_top_content);
            announcementText = inflated.FindViewById<TextView>(Resource.Id.announcement__tv);
            announcementButton = inflated.FindViewById<Button>(Resource.Id.announcement_action_btn);

            breakingNewsLayout = inflated.FindViewById(Resource.Id.breaking_news_top_content);
            breakingNewsLabel = inflated.FindViewById<TextView>(Resource.Id.breaking_news_alert_label);
            breakingNewsTitle = inflated.FindViewById<TextView>(Resource.Id.breaking_news__tv);

            donateLayout = inflated.FindViewById(Resource.Id.donate_top_content);
            donateText = inflated.FindViewById<TextView>(Resource.Id.donate__tv);
            donateButton = inflated.FindViewById<Button>(Resource.Id.donate_action_btn);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The bag is disposed only on an explicit dispose. This detaches the button handlers
            // and stops the subscriptions, so the view model no longer writes into these views.
            if (disposing) DisposeBag?.Dispose();
        }

        public void ThemeViews()
        {
            // Returns early when the announcement layout was not found, leaving every view
            // unthemed.
            if (announcementLayout == null)
                return;

            TALDANIAThemeHelper helper = TALDANIAThemeHelper.GetInstance(announcementLayout.Context);
            
            helper.ThemeTextView(breakingNewsTitle, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);
            
            breakingNewsLabel.Typeface = helper.GetTypeface(ThemeTypefaces.MontserratMedium);
            announcementButton.Typeface = helper.GetTypeface(ThemeTypefaces.MontserratMedium);
        }

        public void BindToAnnouncement(AnnouncementViewModel avm)
        {
            // Releasing the previous bag first drops the subscriptions and click handlers of
            // whatever view model this recycled holder showed before, so that model stops writing
            // into these views.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            announcement = avm;

            // Each emitted type adds more subscriptions to the same bag, and the button keeps one
            // click handler; they are only released on the next bind or on dispose.
            DisposeBag.Add(announcement.Type.Subscribe(type => {
                // A "link" type uses the announcement layout; "breaking_news" and "announcement"
                // both use the breaking-news layout; "donate" (the built-in card when the backend
                // has no announcement) uses the donate layout. The layout an earlier bind showed is
                // hidden first, and any other value shows none.
                announcementLayout.Visibility = ViewStates.Gone;
                breakingNewsLayout.Visibility = ViewStates.Gone;
                donateLayout.Visibility = ViewStates.Gone;
                if(type.Equals(urlLinkType))
                {
                    announcementLayout.Visibility = ViewStates.Visible;
                    BindToAnnouncement(AnnouncementType.Announcement);
                }
                else if(type.Equals(breakingNewsType) || type.Equals(announcementType))
                {
                    breakingNewsLayout.Visibility = ViewStates.Visible;
                    BindToAnnouncement(AnnouncementType.BreakingNews);
                }
                else if(type.Equals(donateType))
                {
                    donateLayout.Visibility = ViewStates.Visible;
                    DisposeBag.Add(announcement.Text.Subscribe(text => donateText.Text = text));
                    donateButton.Click -= WebLinkClick;
                    donateButton.Click += WebLinkClick;
                    DisposeBag.Add(System.Reactive.Disposables.Disposable.Create(() => donateButton.Click -= WebLinkClick));
                }
            }));
        }

        /// <summary>
        /// Wires a shown layout. Text goes to announcementText for Announcement or to
        /// breakingNewsTitle for BreakingNews; for example an emitted "link" writes
        /// announcementText, while "announcement" writes breakingNewsTitle. In both cases the
        /// shared announcementButton gets the label and the click handler.
        /// </summary>
        private void BindToAnnouncement(AnnouncementType type)
        {
            DisposeBag.Add(announcement.Text.Subscribe(text => {
                switch(type)
                {
                    case AnnouncementType.Announcement:
                        announcementText.Text = text;
                        break;
                    case AnnouncementType.BreakingNews:
                        breakingNewsTitle.Text = text;
                        break;
                }          
            }));

            if (announcementButton != null){
                // Null or empty labels are filtered out, so the button keeps its previous or
                // layout-defined label.
                DisposeBag.Add(announcement.ButtonText.Where(text=>!string.IsNullOrEmpty(text)).Subscribe(text =>
                {
                    announcementButton.Text = text;
                }));
                // Removing before adding keeps a single WebLinkClick on the button even when
                // several Type emissions call this overload; the disposable that follows removes
                // it when the bag is disposed.
                announcementButton.Click -= WebLinkClick;
                announcementButton.Click += WebLinkClick;
                DisposeBag.Add(
                    System.Reactive.Disposables.Disposable.Create(() =>
                    {
                        announcementButton.Click -= WebLinkClick;
                    })
                );
            }
        }   

        /// <summary>
        /// Shared by the announcement and donate buttons. The toast and the activity both use
        /// announcementButton's context whichever button was pressed, and each click adds one
        /// short-lived subscription to the current bag.
        /// </summary>
        void WebLinkClick(object o, EventArgs ea)
        {
            // Each click reads the URL once (Take(1)); a null or empty URL shows a toast instead
            // of starting an activity.
            DisposeBag.Add(announcement.Url.Take(1).Subscribe(url => {
                if(string.IsNullOrEmpty(url))
                {
                    Android.Widget.Toast.MakeText(announcementButton.Context, "Something went wrong, please try again later!", ToastLength.Short).Show();
                }
                else
                {
                    // Opens the URL with an ACTION_VIEW intent, so the system picks an app that
                    // handles that URI.
                    var uri = Android.Net.Uri.Parse(url);
                    var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                    intent.SetData(uri);
                    announcementButton.Context.StartActivity(intent);
                }
            }));
        }

    }
    
}
