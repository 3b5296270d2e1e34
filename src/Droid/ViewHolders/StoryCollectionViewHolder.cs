/*
 * Binds a list row that shows a story collection together with its featured story.
 * BindToStoryCollection replaces the previous DisposeBag, then subscribes each view that the
 * layout provides. The collection's title, button title, description and cover image are
 * subscribed on a new background thread from the collection's scheduler service and delivered on
 * the Android main thread. The featured story's image, length, headline and playing state follow
 * whichever story FeaturedStory last emitted. ThemeViews applies text styles with a theme helper
 * supplied by the caller.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using System;
using Rx.Xamarin.Android.Core;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace TALDANIA.Droid.ViewHolders
{
    public class StoryCollectionViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        Context context;

        DisposeBag disposeBag;
        DisposeBag storyCollectionDisposeBag;

        TaxonomyViewModel storyCollectionViewModel;

        TextView collectionNameLabel;
        Button collectionNameButton;
        TextView collectionDescriptionLabel;
        ImageView collectionImageView;
        ImageView featuredStoryImageView;
        TextView featuredStoryLengthLabel;
        TextView featuredStoryHeadlineLabel;
        ImageButton playPauseFeaturedStoryButton;

        public StoryCollectionViewHolder(View itemView, Action<int> listener, Context context)
          : base(itemView)
        {
            // The context is passed in rather than taken from the item view, and every Glide call
            // below loads through it.
            this.context = context;
            LocateViews(itemView);
        }

        /// <summary>
        /// Disposing the bag ends every subscription made by the last bind, so a disposed holder
        /// stops receiving updates.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                disposeBag?.Dispose();
            base.Dispose(disposing);
        }

        void LocateViews(View itemView)
        {
            collectionNameLabel = itemView.FindViewById<TextView>(Resource.Id.collectionNameLabel);
            collectionNameButton = itemView.FindViewById<Button>(Resource.Id.collectionNameButton);
            collectionDescriptionLabel = itemView.FindViewById<TextView>(Resource.Id.collectionDescriptionLabel);
            collectionImageView = itemView.FindViewById<ImageView>(Resource.Id.collectionImageView);
            featuredStoryImageView = itemView.FindViewById<ImageView>(Resource.Id.featuredStoryImageView);
            featuredStoryLengthLabel = itemView.FindViewById<TextView>(Resource.Id.featured_story_length_label);
            featuredStoryHeadlineLabel = itemView.FindViewById<TextView>(Resource.Id.featured_story_headline_label);
            playPauseFeaturedStoryButton = itemView.FindViewById<ImageButton>(Resource.Id.playButtonImage);
        }

        public void BindToStoryCollection(TaxonomyViewModel collection)
        {

            // The collection's own ViewModelLocator supplies the scheduler service, so the
            // collection must be non-null and carry a locator before anything is bound.
            var schedulerService = collection.ViewModelLocator.SchedulerService;
            // A new-thread scheduler is requested on every bind and used only for subscribing;
            // ObserveOn then moves each value to the main thread before a view is touched.
            var backgroundScheduler = schedulerService.NewThread();
            var mainThreadScheduler = AndroidSchedulers.MainThread();

            // The old bag is disposed first, so a recycled row stops showing the previous
            // collection's values as soon as it is rebound.
            if (disposeBag != null) {
                disposeBag.Dispose();
            }

            disposeBag = new DisposeBag();

            // Kept in a field as the holder's current collection and replaced on each bind.
            storyCollectionViewModel = collection;

            if (collectionNameLabel != null)
            {
                // Each title emission overwrites the label text, so the label shows the latest
                // value rather than the first.
                disposeBag.Add(
                    collection.Title
                        .SubscribeOn(backgroundScheduler)
                        .ObserveOn(mainThreadScheduler)
                        .Subscribe((title) =>
                        {
                            collectionNameLabel.Text = title;
                        })
                );
            }

            if (collectionNameButton != null)
            {
                disposeBag.Add(
                    collection.ButtonTitle
                        .SubscribeOn(backgroundScheduler)
                        .ObserveOn(mainThreadScheduler)
                        .Subscribe((title) =>
                        {
                            collectionNameButton.Text = title;
                        })
                );
            }

            if (collectionDescriptionLabel != null)
            {

                disposeBag.Add(
                    collection.Description
                        .SubscribeOn(backgroundScheduler)
                        .ObserveOn(mainThreadScheduler)
                        .Subscribe((description) =>
                        {
                            collectionDescriptionLabel.Text = description;
                        })
                );
            }

            if (collectionImageView != null)
            {
                disposeBag.Add(
                    collection.CoverImage
                        .SubscribeOn(backgroundScheduler)
                        .ObserveOn(mainThreadScheduler)
                        .Where((asset) =>
                        {
                            // Values are dropped while the context cannot host a Glide load; a
                            // null asset that passes clears the cover instead.
                            return ImageHelper.isValidGlideContext(context);
                        })
                        .Subscribe((asset) =>
                        {
                            // Cover images are requested at 600 by 600 with no placeholder.
                            if (asset != null)
                            {
                                Glide.With(context)
                                     .Load(ImageHelper.ImageUrlFromAsset(asset, 600, 600))
                                     .Into(collectionImageView);
                            }
                            else
                            {
                                Glide.With(context).Clear(collectionImageView);
                            }
                        })
                );
            }

            if (featuredStoryImageView != null)
            {
                // Switch keeps only the image stream of the latest featured story: if story A is
                // replaced by story B, a late image from A is ignored and only B's images reach
                // the view.
                disposeBag.Add(
                    collection.FeaturedStory
                    .Select(story => story.PrimaryImage)
                    .Switch()
                       .Where((asset) =>
                       {
                           return ImageHelper.isValidGlideContext(context);
                       })
                    .Subscribe((asset) =>
                    {
                        if (asset != null)
                        {
                            Glide.With(context)
                                 .Load(ImageHelper.ImageUrlFromAsset(asset, 600, 600))
                                 .Into(featuredStoryImageView);
                        }
                        else
                        {
                            Glide.With(context).Clear(featuredStoryImageView);
                        }
                    })
                );
            }

            if (featuredStoryLengthLabel != null)
            {
                // The same pattern as the image: the length always belongs to the newest featured
                // story, because Switch drops the previous story's Duration stream when another
                // story arrives.
                disposeBag.Add(
                    collection.FeaturedStory
                    .SubscribeOn(backgroundScheduler)
                    .ObserveOn(mainThreadScheduler)
                    .Select(story => story.Duration)
                    .Switch()
                    .Subscribe((duration) =>
                    {
                        featuredStoryLengthLabel.Text = duration;
                    })
                );
            }

            if (featuredStoryHeadlineLabel != null)
            {
                disposeBag.Add(
                    collection.FeaturedStory
                    .SubscribeOn(backgroundScheduler)
                    .ObserveOn(mainThreadScheduler)
                    .Select(story => story.TeaserTitle)
                    .Switch()
                    .Subscribe((title) =>
                    {
                        featuredStoryHeadlineLabel.Text = title;
                    })
                );
            }

            if (playPauseFeaturedStoryButton != null)
            {
                // The playing state is shown through the button's Selected flag, true while the
                // newest featured story plays; no click handler is attached here.
                disposeBag.Add(
                    collection.FeaturedStory
                    .SubscribeOn(backgroundScheduler)
                    .ObserveOn(mainThreadScheduler)
                    .Select(story => story.IsPlaying())
                    .Switch()
                    .Subscribe((isPlaying) =>
                    {
                        playPauseFeaturedStoryButton.Selected = isPlaying;
                    })
                );
            }

        }

        /// <summary>
        /// Each label is null-checked because a layout may omit it; the theme helper comes from the
        /// caller, so one instance can serve many rows.
        /// </summary>
        public void ThemeViews(TALDANIAThemeHelper theme)
        {
            if(collectionNameLabel != null)
            {
                theme.ThemeTextView(collectionNameLabel, TALDANIAThemeHelper.TextStyle.LargeHeadline);
            }
            if(collectionDescriptionLabel != null)
            {
                theme.ThemeTextView(collectionDescriptionLabel, TALDANIAThemeHelper.TextStyle.BodyCopy);
            }
            if(featuredStoryLengthLabel != null)
            {
                theme.ThemeTextView(featuredStoryLengthLabel, TALDANIAThemeHelper.TextStyle.LightGrayIncidental);
            }
            if(featuredStoryHeadlineLabel != null)
            {
                theme.ThemeTextView(featuredStoryHeadlineLabel, TALDANIAThemeHelper.TextStyle.MediumHeadline);
            }
        }
    }
}
