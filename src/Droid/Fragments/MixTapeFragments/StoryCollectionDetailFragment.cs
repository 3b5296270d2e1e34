/*
 * Shows one series with its cover image, title, expandable description, share action, subscribe
 * toggle and a list of related stories. The series arrives through the constructor or the public
 * property and must be set before OnCreateView, which locates views, themes them and binds them in
 * that order, then sets the action bar title through the host activity. BindToViews creates a
 * fresh DisposeBag and gives each view found in the layout a main-thread subscription, attaching
 * click handlers whose removal is recorded in the same bag. OnDestroyView disposes that bag.
 * Related stories are fetched through FetchNextWithLimit, which BindRelatedStories seeds with a
 * limit of 100.
 */
using System;

using Android.Support.V4.Content;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using static Android.Widget.LinearLayout;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace TALDANIA.Droid.Fragments.MixTapeFragments
{
    //This fragment corresponds to Series view in the mockups
    public class StoryCollectionDetailFragment : BaseFragment
    {
        /// <summary>
        /// Filled by LocateViews; any of these can be null when the layout lacks the id, and
        /// BindToViews skips such views.
        /// </summary>
        Button readMoreOrLessButton;
        Button subscribeButton;
        TextView storyCollectionDescription;
        View shareLayout;
        ImageView storyCollectionImageView;
        TextView storyCollectionTitle;
        View descriptionSpace;
        RecyclerView relatedStoriesRecycler;
        TextView relatedStoriesHeader;

        /// <summary>
        /// When null at view creation, BindToViews returns right after creating the bag and no view
        /// is filled.
        /// </summary>
        public SeriesViewModel storyCollection { get; set; }

        /// <summary>
        /// Each int pushed here is passed on to Stories as a further fetch limit; the first
        /// request, 100, comes from StartWith.
        /// </summary>
        public Subject<int> FetchNextWithLimit = new Subject<int>();
        DisposeBag DisposeBag = new DisposeBag();

        /// <summary>
        /// Leaves storyCollection null, so it must be assigned through the property before the view
        /// is created.
        /// </summary>
        public StoryCollectionDetailFragment()
        {

        }

        /// <summary>
        /// The series must be set before the view is created; without it binding leaves the views
        /// empty.
        /// </summary>
        public StoryCollectionDetailFragment(SeriesViewModel storyCollection)
        {
            this.storyCollection = storyCollection;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var _View = inflater.Inflate(Resource.Layout.MixTapeDetailFragment, container, false);

            LocateViews(_View);
            ThemeViews();
            BindToViews();

            // The host must be a HomeContentActivity; with any other host the as-cast gives null
            // and the next line throws NullReferenceException.
            var context = Context as HomeContentActivity;
            context.SetActionBarText("Series");

            return _View;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            DisposeBag?.Dispose();
        }

        void LocateViews(View rootView)
        {
            storyCollectionImageView = rootView.FindViewById<ImageView>(Resource.Id.storyCollectionImageView);
            storyCollectionTitle = rootView.FindViewById<TextView>(Resource.Id.storyCollectionTitle);
            storyCollectionDescription = rootView.FindViewById<TextView>(Resource.Id.storyCollectionDescription);
            readMoreOrLessButton = rootView.FindViewById<Button>(Resource.Id.readMoreOrLessButton);
            shareLayout = rootView.FindViewById(Resource.Id.shareLayout);
            relatedStoriesHeader = rootView.FindViewById<TextView>(Resource.Id.relatedStoriesHeader);
            relatedStoriesRecycler = rootView.FindViewById<RecyclerView>(Resource.Id.relatedStoriesRecycler);
            descriptionSpace = rootView.FindViewById(Resource.Id.descriptionSpace);
            subscribeButton = rootView.FindViewById<Button>(Resource.Id.subscribeButton);
        }

        void ThemeViews()
        {
            // Applies shared text styles to title, description and header; it runs before binding,
            // so the text set later shows in the themed style.
            var theme = TALDANIAThemeHelper.GetInstance(Context);
            theme.ThemeTextView(storyCollectionTitle, TALDANIAThemeHelper.TextStyle.LargeHeadline);
            theme.ThemeTextView(storyCollectionDescription, TALDANIAThemeHelper.TextStyle.BodyCopy);
            theme.ThemeTextView(relatedStoriesHeader, TALDANIAThemeHelper.TextStyle.Subtitle);
        }

        void BindToViews()
        {
            // The bag is created before the null check, so OnDestroyView always has one to dispose
            // even when nothing is bound.
            DisposeBag = new DisposeBag();
            if (storyCollection == null) return;

            if (storyCollectionTitle != null)
            {
                DisposeBag.Add(storyCollection.Name
                                              .ObserveOn(AndroidSchedulers.MainThread())
                                              .Subscribe((title) =>
                                              {
                                                  storyCollectionTitle.Text = title;
                                              }));
            }

            if (storyCollectionDescription != null)
            {
                DisposeBag.Add(storyCollection.Description
                                              .ObserveOn(AndroidSchedulers.MainThread())
                                              .Subscribe((description) => {
                                                  storyCollectionDescription.Text = description;

                                                  // A description that needs no toggle gets its button
                                                  // disabled and removed, and the spacer is shown
                                                  // instead.
                                                  if (!TextDescriptionHelper.NeedsToggle(description)) {
                                                      readMoreOrLessButton.Enabled = false;
                                                      SafeViewManipulator.SetViewsGone(readMoreOrLessButton);
                                                      SafeViewManipulator.ShowViews(descriptionSpace);
                                                  }
                                              }));

                if (readMoreOrLessButton != null)
                {
                    // The toggle is attached only when a description view exists, because
                    // ReadMoreToggle changes that view.
                    readMoreOrLessButton.Click += ReadMoreToggle;
                    DisposeBag.Add(Disposable.Create(() => {
                        readMoreOrLessButton.Click -= ReadMoreToggle;
                    }));
                }
            }

            if (storyCollectionImageView != null)
            {
                DisposeBag.Add(storyCollection.CoverImage
                                              .ObserveOn(AndroidSchedulers.MainThread())
                                              .Where((Asset asset) =>
                                              {
                                                  // Cover emissions are dropped while ImageHelper
                                                  // reports the context unfit for Glide, so no load
                                                  // starts against that context.
                                                  return ImageHelper.isValidGlideContext(Context);
                                              })
                                              .Subscribe((Asset asset) =>
                                              {
                                                  // A non-null asset loads a 900 by 600 image; null
                                                  // clears the view so an earlier cover does not stay
                                                  // visible.
                                                  if (asset != null)
                                                  {
                                                      Com.Bumptech.Glide.Glide.With(Context)
                                                             .Load(ImageHelper.ImageUrlFromAsset(asset, 900, 600))
                                                             .Into(storyCollectionImageView);
                                                  }
                                                  else
                                                  {
                                                      Com.Bumptech.Glide.Glide.With(Context).Clear(storyCollectionImageView);
                                                  }
                                              }));
            }

            if (shareLayout != null)
            {
                DisposeBag.Add(storyCollection.ShareUrl
                                              .ObserveOn(AndroidSchedulers.MainThread())
                                              .Subscribe((url) => {
                                                  // A null or empty url shows a toast and hides the
                                                  // share layout, so that emission starts no intent.
                                                  if (string.IsNullOrEmpty(url))
                                                  {
                                                      Toast.MakeText(Context, "Unfortunately this cannot be shared", ToastLength.Short).Show();
                                                      SafeViewManipulator.HideViews(shareLayout);
                                                      return;
                                                  }
                                                  // Any non-empty url emitted starts a plain-text
                                                  // ACTION_SEND intent carrying it.
                                                  Intent sendIntent = new Intent();
                                                  sendIntent.SetAction(Intent.ActionSend);
                                                  sendIntent.SetType("text/plain");
                                                  sendIntent.PutExtra(Intent.ExtraText, url);
                                                  StartActivity(sendIntent);
                                              }));

                // The click only asks the series to share; the intent comes from the ShareUrl
                // subscription above.
                shareLayout.Click += ShareLayout_Click;
                DisposeBag.Add(
                    Disposable.Create(() => {
                        shareLayout.Click -= ShareLayout_Click;
                    })
                );
            }

            if (subscribeButton != null) {
                DisposeBag.Add(storyCollection.IsSubscribed()
                                              .ObserveOn(AndroidSchedulers.MainThread())
                                              .Subscribe((isSubscribed) => {
                                                  // true shows Unsubscribe styling, false shows
                                                  // Subscribe styling; this runs on every state
                                                  // emission, including the one after a click.
                                                  if (isSubscribed)
                                                  {
                                                      subscribeButton.Text = "Unsubscribe";
                                                      subscribeButton.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.unsubscribeColor));
                                                      subscribeButton.SetBackgroundResource(Resource.Drawable.unsubscribe_story_bg);
                                                  }
                                                  else
                                                  {
                                                      subscribeButton.Text = "Subscribe";
                                                      subscribeButton.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.white));
                                                      subscribeButton.SetBackgroundResource(Resource.Drawable.subscribe_story_bg);
                                                  }
                                              }));
                subscribeButton.Click += SubscribeButton_Click;
                DisposeBag.Add(
                    Disposable.Create(() => {
                        subscribeButton.Click -= SubscribeButton_Click;
                    })
                );
            }

            if (relatedStoriesRecycler != null) {
                BindRelatedStories();
            }
        }

        void BindRelatedStories()
        {
            var adapter = new RelatedStoriesAdapter(Context, Resource.Layout.related_stories_list_item);
            relatedStoriesRecycler.SetAdapter(adapter);

            var layoutManager = new LinearLayoutManager(Context);
            relatedStoriesRecycler.SetLayoutManager(layoutManager);

            //Observable pump to query for next story elements
            DisposeBag.Add(storyCollection.Stories(FetchNextWithLimit.StartWith(100))
                                   .ObserveOn(AndroidSchedulers.MainThread())
                                   .Subscribe((stories) =>
                                   {
                                       // Each emission replaces the stories shown by the adapter.
                                       adapter.UpdateStories(stories);
                                   }));
        }

        void ReadMoreToggle(object o, EventArgs ea) {
            // A MaxLines of int.MaxValue marks the expanded state; any other value counts as
            // collapsed. Collapsed becomes unlimited with the spacer visible and "Read Less";
            // expanded goes back to 5 lines, hides the spacer and shows "Read More".
            if (storyCollectionDescription.MaxLines != int.MaxValue)
            {
                storyCollectionDescription.SetMaxLines(int.MaxValue);
                descriptionSpace.Visibility = ViewStates.Visible;
                readMoreOrLessButton.Text = "Read Less";
            }
            else
            {
                storyCollectionDescription.SetMaxLines(5);
                descriptionSpace.Visibility = ViewStates.Gone;
                readMoreOrLessButton.Text = "Read More";
            }
        }

        void ShareLayout_Click(object sender, EventArgs e)
        {
            // Take(1) keeps only the first share result; the subscription goes into the bag so it
            // is disposed with the view.
            DisposeBag.Add(storyCollection.ShareCollection().Take(1).Subscribe());
        }

        void SubscribeButton_Click(object sender, EventArgs e)
        {
            // The button stays disabled until the request yields a result. The current state picks
            // the call, for example true maps to Unsubscribe(), and Switch flattens it. Catch
            // turns any error into false, so the button is re-enabled even on failure.
            subscribeButton.Enabled = false;
            DisposeBag.Add(storyCollection.IsSubscribed()
                                          .Take(1)
                                          .Select((subscribed) => {
                                              return subscribed ? storyCollection.Unsubscribe() 
                                                                : storyCollection.Subscribe();
                                          })
                                          .Switch()
                                          .Catch((Exception ex) => {
                                              return Observable.Return<bool>(false);
                                          }).ObserveOn(AndroidSchedulers.MainThread())
                                          .Subscribe((result) => {
                                              subscribeButton.Enabled = true;
                                          }));
        }
    }
}
