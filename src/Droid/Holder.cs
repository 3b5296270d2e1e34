/*
 * Two RecyclerView row holders look up their child views once and then, on each bind, subscribe
 * those views to observable properties of a story or podcast view model. Each subscription, and
 * each click handler that a bind attaches with a removal action, goes into a disposal bag. The
 * next bind disposes that bag before creating a new one, so a recycled row stops reacting to the
 * item it showed before. FindViewById returns null for views a layout lacks, and each binding
 * checks for null, so the same holder works with layouts that contain only some of these views.
 * Story rows also start playback and queue changes through the view model, while theming is a
 * separate call to the shared theme helper.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using TALDANIA.Droid.UI_Helpers;
using Com.Bumptech.Glide.Load.Resource.Drawable;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Request;
using Android.Util;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load;
using Android.Animation;
using Com.Bumptech.Glide.Request.Target;
using Com.Bumptech.Glide.Load.Engine;
using System.Reactive.Concurrency;
using Android.Support.Design.Widget;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace TALDANIA.Droid
{
    /// <summary>
    /// Views are looked up once per holder, while the story, the bag and every subscription change
    /// with each BindToStory call.
    /// </summary>
    public class StoryViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Set by BindToStory and cleared on an explicit dispose. AddToQueue, RemoveFromQueue,
        /// PlayClick and ItemClickListener read this field when they run, so they always act on the
        /// story bound most recently.
        /// </summary>
        private StoryViewModel story;
        public TextView StoryHeadline { get; private set; }
        public TextView StoryHeadlineSmall { get; private set; }
        public TextView StoryTeaser { get; private set; }
        public ImageView StoryImage { get; private set; }
        public ImageView FeaturedStoryImage { get; private set; }
        public TextView FeaturedStoryLength { get; private set; }
        public TextView StoryLength { get; private set; }
        public TextView StoryDownloading { get; private set; }
        public ImageButton PlayPause { get; private set; }
        public ProgressBar PlayProgress { get; private set; }
        public ImageButton ToggleFromPlaylist { get; private set; }
        public TextView StoryListeningStatus { get; private set; }
        public TextView DiscoverLabel { get; private set; }
        public TextView LatestNewscastLabel { get; private set; }
        public TextView DateTimeLabel { get; private set; }
        public TextView UpdatedLabel { get; private set; }

        /// <summary>
        /// Replaced on every bind. Besides subscriptions, it holds the actions that remove
        /// PlayClick and ItemClickListener, so disposing it also detaches those handlers.
        /// </summary>
        public DisposeBag DisposeBag = new DisposeBag();

        /// <summary>
        /// The listener gets LayoutPosition when the click happens, not a position captured here,
        /// so it stays correct after the row moves or is reused. A null listener attaches nothing,
        /// and this handler is not in the bag, so it lasts as long as the item view.
        /// </summary>
        public StoryViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            StoryListeningStatus = itemView.FindViewById<TextView>(Resource.Id.story_listening);
            StoryHeadlineSmall = itemView.FindViewById<TextView>(Resource.Id.story_headline_small);
            StoryHeadline = itemView.FindViewById<TextView>(Resource.Id.story_headline);
            StoryTeaser = itemView.FindViewById<TextView>(Resource.Id.story_teaser);
            StoryImage = itemView.FindViewById<ImageView>(Resource.Id.story_image);
            StoryLength = itemView.FindViewById<TextView>(Resource.Id.story_length);
            FeaturedStoryImage = itemView.FindViewById<ImageView>(Resource.Id.featured_story_image);
            FeaturedStoryLength = itemView.FindViewById<TextView>(Resource.Id.featured_story_length);
            StoryDownloading = itemView.FindViewById<TextView>(Resource.Id.story_download);
            PlayPause = itemView.FindViewById<ImageButton>(Resource.Id.story_play);
            PlayProgress = itemView.FindViewById<ProgressBar>(Resource.Id.story_progress);
            ToggleFromPlaylist = itemView.FindViewById<ImageButton>(Resource.Id.story_toggleQueue);
            DiscoverLabel = itemView.FindViewById<TextView>(Resource.Id.discover_label);
            LatestNewscastLabel = itemView.FindViewById<TextView>(Resource.Id.latest_newscast_label);
            DateTimeLabel = itemView.FindViewById<TextView>(Resource.Id.datetime_label);
            UpdatedLabel = itemView.FindViewById<TextView>(Resource.Id.updated_label);

            if (listener != null)
            {
                itemView.Click += (object sender, EventArgs e) =>
                {
                    listener(this.LayoutPosition);
                };
            }
        }

        /// <summary>
        /// Each text view is paired with a named style from the shared helper instance for this
        /// context. The listening status and the latest newscast label both use the teal title
        /// style.
        /// </summary>
        public void ThemeViews()
        {
            if (ItemView == null)
                return;

            TALDANIAThemeHelper themeHelper = TALDANIAThemeHelper.GetInstance(this.ItemView.Context);

            themeHelper.ThemeTextView(StoryHeadline, TALDANIAThemeHelper.TextStyle.LargeHeadline);
            themeHelper.ThemeTextView(StoryHeadlineSmall, TALDANIAThemeHelper.TextStyle.SmallHeadline);
            themeHelper.ThemeTextView(StoryTeaser, TALDANIAThemeHelper.TextStyle.BodyCopySmall);
            themeHelper.ThemeTextView(StoryDownloading, TALDANIAThemeHelper.TextStyle.Incidental);
            themeHelper.ThemeTextView(StoryLength, TALDANIAThemeHelper.TextStyle.Incidental);
            themeHelper.ThemeTextView(FeaturedStoryLength, TALDANIAThemeHelper.TextStyle.Subtitle);
            themeHelper.ThemeTextView(StoryListeningStatus, TALDANIAThemeHelper.TextStyle.TealTitle);
            themeHelper.ThemeTextView(DiscoverLabel, TALDANIAThemeHelper.TextStyle.DiscoverTitle);
            themeHelper.ThemeTextView(LatestNewscastLabel, TALDANIAThemeHelper.TextStyle.TealTitle);
            themeHelper.ThemeTextView(DateTimeLabel, TALDANIAThemeHelper.TextStyle.LightGrayIncidental);
            themeHelper.ThemeTextView(UpdatedLabel, TALDANIAThemeHelper.TextStyle.UpdatedTitle);
        }

        /// <summary>
        /// The base class is disposed last, since the bag still detaches handlers from the item
        /// view. Only an explicit dispose clears the story and ends the subscriptions.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                story = null;
                this.DisposeBag?.Dispose();
            }
            base.Dispose(disposing);
        }

        public void BindToStory(StoryViewModel story)
        {
            // Disposing the old bag ends the previous story's subscriptions and removes its
            // PlayClick handler before new ones are added. Without this, a recycled row would
            // stack a second PlayClick, and late values from the old story could overwrite the new
            // text.
            this.DisposeBag?.Dispose();
            this.DisposeBag = new DisposeBag();
            this.story = story;
            if (this.StoryHeadline != null)
            {
                // TeaserTitle is subscribed with no ObserveOn, so the text is set on whichever
                // thread the observable emits on. The large and small headlines each get their own
                // subscription.
                var bagAddition = story.TeaserTitle.Subscribe((title) =>
                {
                    this.StoryHeadline.Text = title;
                });
                this.DisposeBag.Add(bagAddition);
            }
            if (this.StoryHeadlineSmall != null)
            {
                var bagAddition = story.TeaserTitle.Subscribe((title) =>
                {
                    StoryHeadlineSmall.Text = title;
                });
                DisposeBag.Add(bagAddition);
            }
            if (this.StoryImage != null)
            {
                // ObserveOn comes before Where, so both the context check and the Glide calls run
                // on the UI thread. Values that arrive while the image view's context fails the
                // Glide check are dropped. A null asset clears the view, so a recycled row does
                // not keep the previous story's picture. A non-null asset requests a 600 by 600
                // image with the square loading placeholder.
                var bagAddition = story.PrimaryImage.ObserveOn(AndroidSchedulers.MainThread())
                                                    .Where((asset) => { return ImageHelper.isValidGlideContext(StoryImage.Context); })
                                                    .Subscribe((asset) =>
                                                    {
                                                        if (asset != null)
                                                        {
                                                            Glide.With(StoryImage.Context)
                                                                 .Load(ImageHelper.ImageUrlFromAsset(asset, 600, 600))
                                                                 .Apply(RequestOptions.PlaceholderOf(Resource.Drawable.loading_image_square))
                                                                 .Into(StoryImage);
                                                        } else
                                                        {
                                                            Glide.With(StoryImage.Context)
                                                                 .Clear(StoryImage);
                                                        }
                                                    });
                DisposeBag.Add(bagAddition);
            }
            if (this.FeaturedStoryImage != null)
            {
                // Follows the same path as the square image, but requests 900 by 600 with the
                // fullscreen placeholder, and logs before clearing when the asset is null.
                var bagAddition = story.PrimaryImage.ObserveOn(AndroidSchedulers.MainThread())
                                                    .Where((asset) => { return ImageHelper.isValidGlideContext(this.FeaturedStoryImage.Context); })
                                                    .Subscribe((asset) =>
                                                    {
                                                        if (asset != null)
                                                        {
                                                            Glide.With(FeaturedStoryImage.Context)
                                                                 .Load(ImageHelper.ImageUrlFromAsset(asset, 900, 600))
                                                                 .Apply(RequestOptions.PlaceholderOf(Resource.Drawable.loading_image_fullscreen))
                                                                 .Into(FeaturedStoryImage);
                                                        } else
                                                        {
                                                            Log.Info("FeaturedStoryImg", "Image uri was null or empty");
                                                            Glide.With(FeaturedStoryImage.Context).Clear(FeaturedStoryImage);
                                                        }
                                                    });
                DisposeBag.Add(bagAddition);
            }
            if (this.FeaturedStoryLength != null)
            {
                // When a layout has both length views, Duration gets two separate subscriptions,
                // one here and one for StoryLength below.
                var bagAddition = story.Duration.Subscribe((duration) => { FeaturedStoryLength.Text = duration; });
                DisposeBag.Add(bagAddition);
            }
            if (this.StoryTeaser != null)
            {
                var bagAddition = story.TeaserText.Subscribe((teaser) => { StoryTeaser.Text = teaser; });
                DisposeBag.Add(bagAddition);
            }
            if (this.PlayPause != null)
            {
                // Each bind starts with the button, so a recycled row shows no spinner left by
                // a tap on the story it showed before.
                PlayProgress.Visibility = ViewStates.Gone;
                PlayPause.Visibility = ViewStates.Visible;
                // The playing state is mapped to a drawable resource id, and the subscriber
                // compares that id to decide whether the spinner can be hidden.
                var bagDisposable = story.IsPlaying()
                                         .ObserveOn(AndroidSchedulers.MainThread())
                                         .Select((isPlaying) =>
                                         {
                                             if (isPlaying == true)
                                             {
                                                return Resource.Drawable.button_yellow_pause;
                                             }
                                             return Resource.Drawable.button_yellow_play;
                                         })
                                         .Subscribe((imageResource) =>
                                         {
                                             // After the bind, the progress bar is hidden only
                                             // when the story is playing, because that is when the
                                             // request started by PlayClick has taken effect. A
                                             // play icon leaves whatever visibility PlayClick set.
                                             if (imageResource == Resource.Drawable.button_yellow_pause)
                                             {
                                                 PlayProgress.Visibility = ViewStates.Gone;
                                                 PlayPause.Visibility = ViewStates.Visible;
                                             }
                                             this.PlayPause.SetImageResource(imageResource);
                                         });
                this.DisposeBag.Add(bagDisposable);
                // The handler is attached once per bind, with its removal registered in the same
                // bag, so the button carries one PlayClick at a time.
                this.PlayPause.Click += PlayClick;
                this.DisposeBag.Add(Disposable.Create(() =>
                {
                    this.PlayPause.Click -= PlayClick;
                }));
            }
            if (this.StoryDownloading != null)
            {
                // CombineLatest emits only after both Downloaded and Downloading have produced a
                // value. Downloaded takes precedence: downloaded false with downloading true gives
                // "DOWNLOADING...", both true gives "DOWNLOADED", and both false gives a single
                // space.
                var bagAddition = story.Downloaded().CombineLatest(story.Downloading(), (downloaded, downloading) =>
                {
                    return downloaded ? "DOWNLOADED"
                        : downloading ? "DOWNLOADING..." : " ";
                }).ObserveOn(AndroidSchedulers.MainThread())
                .Subscribe((status) => { StoryDownloading.Text = status; });
                DisposeBag.Add(bagAddition);
            }

            if (this.StoryLength != null)
            {
                var bagAddition = story.Duration.Subscribe((duration) => { StoryLength.Text = duration; });
                DisposeBag.Add(bagAddition);
            }
            if (ToggleFromPlaylist != null)
            {
                // Each emission swaps which handler the button carries, so a tap always runs the
                // action that matches the icon. Both handlers are removed first so the button
                // carries exactly one, also when the same value comes again.
                var bagAddition = story.IsInPlaylist()
                                       .ObserveOn(AndroidSchedulers.MainThread())
                                       .Subscribe((inPlaylist) =>
                                       {
                                           var imageResource = inPlaylist ? Resource.Drawable.button_teal_minus : Resource.Drawable.button_teal_plus;
                                           ToggleFromPlaylist.SetImageResource(imageResource);
                                           if(inPlaylist)
                                           {
                                               ToggleFromPlaylist.Click -= AddToQueue;
                                               ToggleFromPlaylist.Click -= RemoveFromQueue;
                                               ToggleFromPlaylist.Click += RemoveFromQueue;
                                           } else
                                           {
                                               ToggleFromPlaylist.Click -= RemoveFromQueue;
                                               ToggleFromPlaylist.Click -= AddToQueue;
                                               ToggleFromPlaylist.Click += AddToQueue;
                                           }
                                       });
                DisposeBag.Add(bagAddition);
            }
            if (DateTimeLabel != null)
            {
                // DurationTimeStamp goes straight into the date label with no ObserveOn, like the
                // other text bindings.
                var bagAddition = story.DurationTimeStamp.Subscribe((timeStamp) => { DateTimeLabel.Text = timeStamp; });
                DisposeBag.Add(bagAddition);
            }
        }

        /// <summary>
        /// The playlist call is subscribed with no handlers, and that subscription goes into the
        /// current bag, so a rebind or dispose before it completes also disposes it. The snackbar
        /// is shown right away, without waiting for any result.
        /// </summary>
        void AddToQueue(Object sender, EventArgs ea)
        {
            var bagAddition = story.AddToPlaylist().Subscribe();
            DisposeBag.Add(bagAddition);
            Snackbar.Make(ToggleFromPlaylist, "Story added to queue", Snackbar.LengthShort)
                .Show();
        }

        /// <summary>
        /// Mirrors AddToQueue: the removal call's subscription is kept in the current bag, and the
        /// snackbar is shown without waiting for the result.
        /// </summary>
        void RemoveFromQueue(Object sender, EventArgs ea)
        {
            var bagAddition = story.RemoveFromPlaylist().Subscribe();
            DisposeBag.Add(bagAddition);
            Snackbar.Make(ToggleFromPlaylist, "Story remove from queue", Snackbar.LengthShort)
            .Show();
        }

        /// <summary>
        /// Does nothing until a story is bound. The removal action goes into the current bag, so
        /// the next BindToStory detaches the handler. This means it must be called again after each
        /// bind to keep item clicks working, and calling it twice within one bind attaches two
        /// handlers.
        /// </summary>
        public void ClickInit()
        {
            if (story != null)
            {
                this.ItemView.Click += ItemClickListener;
                this.DisposeBag.Add(Disposable.Create(() =>
                {
                    this.ItemView.Click -= ItemClickListener;
                }));
            }
        }

        /// <summary>
        /// Take(1) reads the current playing state once and then ends, so later state changes do
        /// not toggle playback again. If IsPlaying never emits, the tap does nothing. Only the play
        /// branch swaps the button for the progress bar. The IsPlaying subscription from
        /// BindToStory swaps them back once the story reports it is playing.
        /// </summary>
        void PlayClick(Object o, EventArgs ea)
        {
            var bagAddition = this.story.IsPlaying()
                                        .ObserveOn(AndroidSchedulers.MainThread())
                                        .Take(1)
                                        .Subscribe((isPlaying) =>
                                        {
                                            if (isPlaying == true)
                                            {
                                                this.story.Pause();
                                            } else
                                            {
                                                story.PlayNow();
                                                PlayProgress.Visibility = ViewStates.Visible;
                                                PlayPause.Visibility = ViewStates.Gone;
                                            }
                                        });
            DisposeBag.Add(bagAddition);
        }

        /// <summary>
        /// Only acts while HomeContentActivity.isActive is set. It then pushes a detail fragment
        /// for the currently bound story under the tag "StoryDetail", using the item view's context
        /// as the activity.
        /// </summary>
        void ItemClickListener(Object o, EventArgs ea)
        {
            if (HomeContentActivity.isActive)
            {
                HomeContentActivity activity = this.ItemView.Context as HomeContentActivity;
                activity.PushFragment(new StoryDetailFragment(story), "StoryDetail");
            }
        }


    }

    /// <summary>
    /// Binds rows the same way as the story holder, but its bag starts out null and every binding
    /// is observed on the main thread.
    /// </summary>
    public class PodcastViewHolder : RecyclerView.ViewHolder
    {
        public DisposeBag PodcastsDisposeBag;
        PodcastViewModel PodcastViewModel;

        public TextView PodcastName { get; private set; }
        public ImageView PodcastImage { get; private set; }
        public TextView podcastDescription { get; private set; }
        public View PodcastSubscribed { get; private set; }

        /// <summary>
        /// Captured from the item view at construction and reused for theming and for every Glide
        /// call in this holder.
        /// </summary>
        private Context context;

        /// <summary>
        /// As in the story holder, the position is read at click time, and a null listener leaves
        /// the row with no click handler.
        /// </summary>
        public PodcastViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            PodcastName = itemView.FindViewById<TextView>(Resource.Id.podcast_name);
            PodcastImage = itemView.FindViewById<ImageView>(Resource.Id.podcast_image);
            podcastDescription = itemView.FindViewById<TextView>(Resource.Id.podcast_description);
            PodcastSubscribed = itemView.FindViewById<View>(Resource.Id.podcast_subscribed);
            context = itemView.Context;

            if (listener != null)
            {
                itemView.Click += (object sender, EventArgs e) =>
                {
                    listener(this.LayoutPosition);
                };
            }
        }

        /// <summary>
        /// Styles only the name and the description. It uses the context captured at construction
        /// rather than reading it from the item view.
        /// </summary>
        public void ThemeViews()
        {
            TALDANIAThemeHelper themeHelper = TALDANIAThemeHelper.GetInstance(context);
            themeHelper.ThemeTextView(this.PodcastName, TALDANIAThemeHelper.TextStyle.LargeHeadline);
            themeHelper.ThemeTextView(podcastDescription, TALDANIAThemeHelper.TextStyle.BodyCopy);
        }

        public void BindToPodcast(PodcastViewModel podcast)
        {
            // On the first bind the field is still null, so the conditional call skips disposal
            // and only a new bag is created.
            PodcastsDisposeBag?.Dispose();
            PodcastsDisposeBag = new DisposeBag();
            PodcastViewModel = podcast;

            ISchedulerService schedulerService = podcast.ViewModelLocator.SchedulerService;

            var modelScheduler = schedulerService.NewThread();
            var mainScheduler = AndroidSchedulers.MainThread();
            if (this.PodcastName != null)
            {
                // Every podcast binding is moved to the Android main thread before it touches a
                // view, unlike the text bindings in the story holder.
                var bagDisposable = podcast.Name.ObserveOn(mainScheduler)
                                                .Subscribe((title) =>
                                                {
                                                    this.PodcastName.Text = title;
                                                });
                this.PodcastsDisposeBag.Add(bagDisposable);
            }
            if (this.PodcastImage != null)
            {
                // The Glide check runs against the stored context rather than the image view's own
                // context. A non-null asset loads a 600 by 600 image with a cross-fade and no
                // placeholder, and a null asset clears the view so a reused row shows no stale
                // cover.
                var bagDisposable = podcast.CoverImage.ObserveOn(mainScheduler)
                                                      .Where((asset) => { return ImageHelper.isValidGlideContext(this.context); })
                                                      .Subscribe((asset) =>
                                                      {
                                                          if (asset != null)
                                                          {
                                                            Glide.With(this.context)
                                                                  .Load(ImageHelper.ImageUrlFromAsset(asset, 600, 600))
                                                                  .Transition(DrawableTransitionOptions.WithCrossFade())
                                                                  .Into(PodcastImage);
                                                        }
                                                        else
                                                        {
                                                            Glide.With(this.context).Clear(this.PodcastImage);
                                                        }
                                                      });
                this.PodcastsDisposeBag.Add(bagDisposable);
            }
            if (this.podcastDescription != null)
            {
                var bagDisposable = podcast.Description.ObserveOn(mainScheduler)
                                                       .Subscribe((description) =>
                                                       {
                                                           this.podcastDescription.Text = description;
                                                       });
                this.PodcastsDisposeBag.Add(bagDisposable);
            }
            if (this.PodcastSubscribed != null)
            {
                // A true value shows the subscribed marker. A false value, or any other non-true
                // value, sets Gone, which also removes the marker's space from the layout.
                var bagDisposable = podcast.Subscribed.ObserveOn(mainScheduler)
                                                       .Subscribe((subscribed) =>
                                                       {
                                                           if (subscribed == true)
                                                           {
                                                               PodcastSubscribed.Visibility = ViewStates.Visible;
                                                           } else
                                                           {
                                                               PodcastSubscribed.Visibility = ViewStates.Gone;
                                                           }
                                                       });
                this.PodcastsDisposeBag.Add(bagDisposable);
            }
        }
    }
}
