/*
 * Author profile page: it binds an AuthorViewModel's observables to name, job title, bio,
 * portrait, share, email, Twitter, read-more and subscribe views, and shows the author's stories,
 * podcasts and tags in three tabs. OnCreateView finds the views, binds them, sets the host's
 * action-bar title and builds the tabs, in that order. Each subscription and click handler is
 * stored in authorDisposeBag, which is replaced on every BindToAuthor call and disposed in
 * OnDestroyView. Click handlers read the current value of an observable once with Take(1) and then
 * launch an email, browser or share intent, or toggle the subscription.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request;
using TALDANIA.Droid.Fragments;
using TALDANIA.Droid.Fragments.AuthorRelatedTabBarFragments;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using System.Reactive.Linq;
using Rx.Xamarin.Android.Core;
using System.Reactive.Disposables;
using GalaSoft.MvvmLight.Ioc;
using Android.Content;
using System.Linq;

namespace TALDANIA.Droid.MainActivities
{
    public class AuthorDetailFragment : BaseFragment
    {
        /// <summary>
        /// Recreated by BindToAuthor, so every rebinding starts from an empty set of subscriptions
        /// and handlers.
        /// </summary>
        DisposeBag authorDisposeBag;
        AuthorViewModel author;
        TextView authorNameLabel;
        TextView authorJobTitleLabel;
        TextView authorBioTextView;
        ImageView authorBioImageView;

        ViewPager viewPager;
        TabLayout tabLayout;

        View authorShareLayout;
        View socialLayout;

        ImageView emailButton;
        ImageView twitterButton;
        Button readMoreButton;
        Button subscribeButton;

        /// <summary>
        /// Reset to false each time the tabs are rebuilt.
        /// </summary>
        public bool initialLoad;

        /// <summary>
        /// The three tab fragments in tab order, handed to the page-change listener.
        /// </summary>
        BaseFragment[] pages;
        ViewPagerAdapter adapter;

        RelatedContentOnPageChange pageChangeListener;

        /// <summary>
        /// The parameterless constructor leaves author null, so BindToAuthor binds nothing if the
        /// fragment is ever created this way and shown.
        /// </summary>
        public AuthorDetailFragment () { }

		/// <summary>
		/// The author cannot be changed after construction; BindToAuthor always binds this
		/// instance.
		/// </summary>
		public AuthorDetailFragment (AuthorViewModel author)
		{
            this.author = author;
        }

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var rootView = inflater.Inflate (Resource.Layout.FragmentAuthorDetail, container, false);
            // Views must be found before binding, because BindToAuthor skips any view field that
            // is still null.
            GetViews(rootView);
            BindToAuthor();

            // Requires HomeContentActivity as the host; with any other host the cast gives null.
            var activity = Activity as HomeContentActivity;
            activity.SetActionBarText("Author");

            SetUpTabLayout();

			return rootView;
		}

		public override void OnDestroyView ()
		{
			base.OnDestroyView ();
            // Removes every subscription and click handler added by BindToAuthor and the click
            // handlers.
            authorDisposeBag?.Dispose();
		}

        private void SetUpTabLayout()
        {
            initialLoad = false;
            

            // The child fragment manager outlives the view, so fragments from an earlier
            // OnCreateView are still attached here.
            var manager = ChildFragmentManager;

            if (manager.Fragments != null && manager.Fragments.Count > 0)
            {
                var localTransaction = manager.BeginTransaction();

                foreach (var fragment in manager.Fragments)
                {
                    // Removing the old tab fragments lets the new adapter below start with fresh
                    // instances.
                    localTransaction.Remove(fragment);
                }
                localTransaction.Commit();
            }

            adapter = new ViewPagerAdapter(manager);
            // Each tab fragment gets the author and the view pager; the adapter is attached to the
            // pager only afterwards.
            adapter.AddFragment(new AuthorRelatedStories(author, viewPager), "Stories");
            adapter.AddFragment(new RelatedPodcastsFragment(author, viewPager), "Podcasts");
            adapter.AddFragment(new RelatedTagsFragment(author, viewPager), "Tags");

            pages = new BaseFragment[3];
            // GetItem indexes follow the AddFragment order, so pages[0..2] are Stories, Podcasts
            // and Tags.
            pages[0] = adapter.GetItem(0) as AuthorRelatedStories;
            pages[1] = adapter.GetItem(1) as RelatedPodcastsFragment;
            pages[2] = adapter.GetItem(2) as RelatedTagsFragment;


            viewPager.Adapter = adapter;
            viewPager.AddOnPageChangeListener(pageChangeListener = new RelatedContentOnPageChange(pages));

            // The second argument lets the tabs refresh when the adapter's contents change.
            tabLayout.SetupWithViewPager(viewPager, true);
        }

        private void GetViews (View rootView)
        {
            tabLayout = rootView.FindViewById<TabLayout>(Resource.Id.sliding_tabs);
            viewPager = rootView.FindViewById<ViewPager>(Resource.Id.author_viewpager);
            authorNameLabel = rootView.FindViewById<TextView>(Resource.Id.author_name_textview);
            authorJobTitleLabel = rootView.FindViewById<TextView>(Resource.Id.author_jobtitle_textview);
            authorBioTextView = rootView.FindViewById<TextView>(Resource.Id.author_bio_textview);
            authorBioImageView = rootView.FindViewById<ImageView>(Resource.Id.author_bio_imageview);
            authorShareLayout = rootView.FindViewById(Resource.Id.author_share_header);
            socialLayout = rootView.FindViewById(Resource.Id.social_linearlayout);
            emailButton = rootView.FindViewById<ImageView>(Resource.Id.email_social_button);
            twitterButton = rootView.FindViewById<ImageView>(Resource.Id.twitter_social_button);
            readMoreButton = rootView.FindViewById<Button>(Resource.Id.read_more_button);
            subscribeButton = rootView.FindViewById<Button>(Resource.Id.subscribe_author_button);
        }

        public void BindToAuthor()
        {
            // Disposing first keeps a second call from doubling every subscription and click
            // handler.
            authorDisposeBag?.Dispose();
            authorDisposeBag = new DisposeBag();
            // The new bag is created before this check, so OnDestroyView always has a bag to
            // dispose.
            if (author == null) return;

            if (authorNameLabel != null)
            {
                authorDisposeBag.Add(author.Name.Subscribe((name) =>
                {
                    authorNameLabel.Text = name;
                }));
            }

            if (authorJobTitleLabel != null)
            {
                authorDisposeBag.Add(author.JobTitle.Subscribe((jobTitle) =>
                {
                    authorJobTitleLabel.Text = jobTitle;
                }));
            }

            if (authorBioTextView != null)
            {
                authorDisposeBag.Add(author.Bio.Subscribe((bio) =>
                {
                    authorBioTextView.Text = bio;
                    // A bio that needs no toggle hides the read-more button and shows the social
                    // links at once; otherwise they wait for ToggleShowMore.
                    bool needToggle = bio.NeedsToggle();
                    if (!needToggle)
                    {
                        readMoreButton.Enabled = false;
                        SafeViewManipulator.HideViews(new View[] { readMoreButton });
                        SafeViewManipulator.ShowViews(new View[] { socialLayout });
                    }
                }));
            }

            if (authorBioImageView != null)
            {
                // Each image runs on the main thread and is skipped when the context can no longer
                // host Glide; a 400x400 URL is requested, cropped to a circle, with the default
                // podcast art as placeholder.
                authorDisposeBag.Add(author.Image.ObserveOn(AndroidSchedulers.MainThread()).Where(asset => ImageHelper.isValidGlideContext(this.Context)).Subscribe((asset) =>
                {
                    Glide.With(this.Context).Load(asset.ImageUrlFromAsset(400, 400)).Apply(RequestOptions.PlaceholderOf(Resource.Drawable.default_podcast_art)).Apply(RequestOptions.CircleCropTransform()).Into(authorBioImageView);
                }));
            }

            if (authorShareLayout != null)
            {
                authorDisposeBag.Add(author.HasWebsiteUrl.Subscribe((result) =>
                {
                    if (result)
                        SafeViewManipulator.ShowViews(new View[] { authorShareLayout });
                    else
                        SafeViewManipulator.SetViewsGone(new View[] { authorShareLayout });
                }));

                // Each URL ShareUrl emits opens a plain-text send intent; ShareClick itself only
                // calls ShareAuthor.
                authorDisposeBag.Add(author.ShareUrl.Subscribe(url =>
                {
                    var ShareIntent = new Intent(Intent.ActionSend);
                    ShareIntent.SetType("text/plain");
                    ShareIntent.PutExtra(Intent.ExtraText, url);
                    StartActivity(ShareIntent);
                }));

                authorShareLayout.Click += this.ShareClick;
                authorDisposeBag.Add(Disposable.Create(() =>
                {
                    authorShareLayout.Click -= this.ShareClick;
                }));
            }

            if (emailButton != null)
            {
                authorDisposeBag.Add(author.HasEmail.Subscribe((hasEmail) =>
                {
                    if (hasEmail)
                        SafeViewManipulator.ShowViews(new View[] { emailButton });
                    else
                        SafeViewManipulator.SetViewsGone(new View[] { emailButton });
                }));

                emailButton.Click += this.EmailOnClick;
                authorDisposeBag.Add(Disposable.Create(() =>
                {
                    emailButton.Click -= this.EmailOnClick;
                }));
            }

            if (twitterButton != null)
            {
                authorDisposeBag.Add(author.HasTwitter.Subscribe((hasTwitter) =>
                {
                    if (hasTwitter)
                        SafeViewManipulator.ShowViews(new View[] { twitterButton });
                    else
                        SafeViewManipulator.SetViewsGone(new View[] { twitterButton });
                }));

                // Intent for Twitter Button Click
                twitterButton.Click += this.ViewTwitter;
                authorDisposeBag.Add(Disposable.Create(() =>
                {
                    twitterButton.Click -= this.ViewTwitter;
                }));
            }

            if (readMoreButton != null)
            {
                readMoreButton.Click += this.ToggleShowMore;
                authorDisposeBag.Add(Disposable.Create(() =>
                {
                    readMoreButton.Click -= this.ToggleShowMore;
                }));
            }

            if (subscribeButton != null)
            {
                // Button text, color and background follow each subscription state on the main
                // thread, so the click handler never sets them itself.
                authorDisposeBag.Add(author.IsSubscribed().ObserveOn(AndroidSchedulers.MainThread()).Subscribe(isSubscribed => 
                {
                    if (isSubscribed)
                    {
                        subscribeButton.Text = "Unsubscribe";
                        subscribeButton.SetTextColor(ContextCompat.GetColorStateList(this.Context, Resource.Color.TALDANIADarkBeigeTextColor));
                        subscribeButton.SetBackgroundResource(Resource.Drawable.unsubscribe_button);
                    }
                    else
                    {
                        subscribeButton.Text = "Subscribe";
                        subscribeButton.SetTextColor(ContextCompat.GetColorStateList(this.Context, Resource.Color.TALDANIATextColor));
                        subscribeButton.SetBackgroundResource(Resource.Drawable.subscribe_button_selector);
                    }

                }));

                subscribeButton.Click += SubscribeButton_Click;
                authorDisposeBag.Add(Disposable.Create(() =>
                {
                    subscribeButton.Click -= SubscribeButton_Click;
                }));
            }

            // Runs only when an author is bound, because the null check above returns before this
            // point.
            ThemeViews();

            // CombineLatest reports a view once both id and name have emitted, and again whenever
            // either changes; a null or empty name is sent as "".
            authorDisposeBag.Add(author.Id.CombineLatest(author.Name, (id, name) => new Tuple<int, string>(id, name)).Subscribe((tuple) =>
            {
                ViewModelLocator.AnalyticsService.TrackViewItem(AnalyticsContentType.Authors, tuple.Item1.ToString(), string.IsNullOrEmpty(tuple.Item2) ? "" : tuple.Item2);
            }));
        }

        private void EmailOnClick(object o, EventArgs ea)
        {
            // Reads the current email once per tap and opens a mailto intent with it as the
            // recipient.
            authorDisposeBag.Add(author.Email.Take(1).Subscribe((email) =>
            {
                Intent emailIntent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", email, null));
                emailIntent.PutExtra(Intent.ExtraEmail, new String[] { email });
                StartActivity(emailIntent);
            }));
        }

        public void ToggleShowMore(object o, EventArgs ea)
        {
            // int.MaxValue marks the expanded state; any other limit counts as collapsed, so the
            // first tap expands.
            if (authorBioTextView.MaxLines != int.MaxValue)
            {
                authorBioTextView.SetMaxLines(int.MaxValue);
                readMoreButton.Text = "Read Less";
                SafeViewManipulator.ShowViews(new View[] { socialLayout });
            }
            else
            {
                // Collapsing restores a five-line limit and hides the social links shown while
                // expanded.
                authorBioTextView.SetMaxLines(5);
                readMoreButton.Text = "Read More";
                SafeViewManipulator.SetViewsGone(new View[] { socialLayout });
            }
        }

        private void ViewTwitter (object o, EventArgs ea)
        {
            authorDisposeBag.Add(author.TwitterUsername.Take(1).Subscribe((username) =>
            {
                Android.Net.Uri uri;
                if (!string.IsNullOrEmpty(username) && username[0] == '@')
                    uri = Android.Net.Uri.Parse("https://twitter.com/" + username.Substring(1));
                else
                    uri = Android.Net.Uri.Parse(username);
                
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(uri);
                StartActivity(intent);
            }));
        }

        private void ShareClick (object o, EventArgs ea)
        {
            author.ShareAuthor().Subscribe();
        }

        private void SubscribeButton_Click (object sender, EventArgs e)
        {
            // Disabled until the request finishes, so repeated taps cannot send overlapping
            // subscribe and unsubscribe calls.
            subscribeButton.Enabled = false;
            // The current state picks the request, Switch runs it, and an error becomes false so
            // the button is re-enabled either way; the button's text is updated by the
            // IsSubscribed subscription in BindToAuthor.
            authorDisposeBag.Add(author.IsSubscribed()
                                    .Take(1)
                                    .Select((subscribed) => !subscribed ? author.Subscribe() : author.Unsubscribe())
                                    .Switch()
                                    .ObserveOn(AndroidSchedulers.MainThread())
                                    .Catch<bool, Exception>((ex) => Observable.Return(false))
                                    .Subscribe((result) =>
            {
                subscribeButton.Enabled = true;
            }));
        }

        /// <summary>
        /// Applies the app's text styles to the name, job title and bio; the other views keep their
        /// layout styling.
        /// </summary>
        public void ThemeViews ()
        {
            TALDANIAThemeHelper styleHelper = TALDANIAThemeHelper.GetInstance(Context);
            styleHelper.ThemeTextView(authorNameLabel, TALDANIAThemeHelper.TextStyle.MediumHeadline);
            styleHelper.ThemeTextView(authorJobTitleLabel, TALDANIAThemeHelper.TextStyle.SmallHeadline);
            styleHelper.ThemeTextView(authorBioTextView, TALDANIAThemeHelper.TextStyle.BodyCopy);
        }
    }
}
