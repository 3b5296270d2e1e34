/*
 * Binds one story row in a list to a StoryViewModel. LocateViews finds the views once, ThemeViews
 * styles the text, and BindToStory subscribes each present view to the matching story stream
 * (title, duration, image, playing state, download state) and hooks the more and play/pause
 * buttons. Every subscription and handler goes into DisposeBag, which the next BindToStory or the
 * holder's disposal tears down, so a recycled row stops reacting to the story it showed before.
 * PlayPauseClick and ShowPopUpMenu act on the story stored by the latest bind.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using System;
using Rx.Xamarin.Android.Core;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace TALDANIA.Droid.ViewHolders
{
    public class StoryCellViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {

        /// <summary>
        /// Created by the first BindToStory; until then it is null, which the null-conditional
        /// disposals allow for.
        /// </summary>
        private DisposeBag DisposeBag;
        private StoryViewModel storyViewModel;
        private ImageView storyImage;
        private ImageButton playPauseButton;
        private TextView duration;
        private TextView storyTitle;
        private ImageView moreButton;
        private ImageView offlineStateImage;
        private ProgressBar playProgress;

        Context context;

        public StoryCellViewHolder(View itemView, Action<int> listener)
          : base(itemView)
        {
            LocateViews(itemView);
            context = itemView.Context;

            // LayoutPosition is read at click time, so the listener gets the row's current place
            // even after items have moved.
            itemView.Click += (sender, e) => {
                listener(base.LayoutPosition);
            };
        }

        void LocateViews(View itemView)
        {
            storyImage = itemView.FindViewById<ImageView>(Resource.Id.image);
            playPauseButton = itemView.FindViewById<ImageButton>(Resource.Id.playPauseButton);
            storyTitle = itemView.FindViewById<TextView>(Resource.Id.headline);
            duration = itemView.FindViewById<TextView>(Resource.Id.duration);
            moreButton = itemView.FindViewById<ImageView>(Resource.Id.moreButton);
            offlineStateImage = itemView.FindViewById<ImageView>(Resource.Id.offline_state_image);
            playProgress = itemView.FindViewById<ProgressBar>(Resource.Id.play_progress_indicator);
        }

        public void ThemeViews()
        {
            // Text styles only; the theme helper is fetched from the context saved in the
            // constructor.
            var theme = TALDANIAThemeHelper.GetInstance(context);

            theme.ThemeTextView(duration, TALDANIAThemeHelper.TextStyle.LightGrayIncidental);
            theme.ThemeTextView(storyTitle, TALDANIAThemeHelper.TextStyle.SmallHeadline);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                DisposeBag?.Dispose();
            }
        }

        public void BindToStory(StoryViewModel story)
        {
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            storyViewModel = story;

            // Each block checks its view first, since a layout using this holder may leave any of
            // these out and FindViewById then returns null.
            if (storyTitle != null)
            {
                DisposeBag.Add(
                    story.TeaserTitle
                        .Subscribe((title) =>
                        {
                            storyTitle.Text = title;
                        })
                    );
            }

            if (duration != null)
            {
                // Cleared up front so a recycled row does not show the previous story's length
                // until the new duration emits.
                duration.Text = "";
                DisposeBag.Add(
                    story.Duration
                        .Subscribe((duration) =>
                        {
                        this.duration.Text = duration;
                        })
                    );
            }

            if (storyImage != null)
            {
                DisposeBag.Add(
                    story.PrimaryImage
                        .ObserveOn(AndroidSchedulers.MainThread())
                        .Where((asset) =>
                        {
                            // Emissions arriving when the context can no longer serve a Glide load
                            // are dropped rather than passed on.
                            return ImageHelper.isValidGlideContext(context);
                        })
                        .Subscribe((asset) =>
                        {
                            // A null asset clears the view, so the row does not keep the image of
                            // a story it showed earlier; otherwise a 600 by 600 image is requested
                            // with a square placeholder.
                            if (asset != null)
                            {
                                Glide.With(context)
                                    .Load(ImageHelper.ImageUrlFromAsset(asset, 600, 600))
                                    .Apply(RequestOptions.PlaceholderOf(Resource.Drawable.placeholder_square))
                                    .Into(storyImage);
                            }
                            else
                            {
                                Glide.With(context).Clear(storyImage);
                            }
                        })
                    );
            }

            if (moreButton != null)
            {
                // The handler is removed again by the disposable below when the bag is disposed,
                // so repeated binds never stack handlers.
                moreButton.Click += ShowPopUpMenu;

                DisposeBag.Add(Disposable.Create(() =>
                {
                    moreButton.Click -= ShowPopUpMenu;
                }));
            }


            if (playPauseButton != null)
            {
                // Each bind starts with the button, so a recycled row shows no spinner left by a
                // tap on the story it showed before.
                playProgress.Visibility = ViewStates.Gone;
                playPauseButton.Visibility = ViewStates.Visible;
                DisposeBag.Add(
                    story.IsPlaying()
                        .ObserveOn(AndroidSchedulers.MainThread())
                           .Subscribe((isPlaying) =>
                           {
                               var playPauseImage = isPlaying ? Resource.Drawable.button_audio_pause : Resource.Drawable.button_audio_play;
                               // The spinner shown by PlayPauseClick is hidden once playback
                               // actually starts; a false value leaves the visibility untouched
                               // until the next bind.
                               if (isPlaying)
                               {
                                   playProgress.Visibility = ViewStates.Gone;
                                   playPauseButton.Visibility = ViewStates.Visible;
                               }
                               
                               playPauseButton.SetImageResource(playPauseImage);
                           })
                    );

                playPauseButton.Click += PlayPauseClick;

                DisposeBag.Add(Disposable.Create(() =>
                {
                    playPauseButton.Click -= PlayPauseClick;
                }));

            }

            if (offlineStateImage != null)
            {
                // CombineLatest emits only after both streams have produced a value, and then on
                // every change of either. Downloaded wins over downloading: for downloaded = true
                // and downloading = true the complete icon is chosen, and only false/false gives
                // the plain download icon.
                DisposeBag.Add(
                    story.Downloaded()
                        .CombineLatest(
                            story.Downloading(),
                            (downloaded, downloading) =>
                            {

                                if (downloaded)
                                {
                                    return Resource.Drawable.icon_download_complete;
                                }
                                else if (downloading)
                                {
                                    return Resource.Drawable.icon_download_inprogress;
                                }
                                else
                                {
                                    return Resource.Drawable.icon_download;
                                }
                            }
                    )
                    .ObserveOn(AndroidSchedulers.MainThread())
                    .Subscribe((imageResource) =>
                    {
                        offlineStateImage.SetImageResource(imageResource);
                    })
                );
            }



        }

        void ShowPopUpMenu(object o, EventArgs ea)
        {
            // A new menu is built on every tap, with a PopUpMenuHelper acting on the story from
            // the latest bind.
            var menu = new Android.Support.V7.Widget.PopupMenu(context, moreButton);
            menu.Inflate(Resource.Menu.story_options_menu);

            var popupMenuHelper = new PopUpMenuHelper(context, storyViewModel, menu, storyImage);

            menu.SetOnMenuItemClickListener(popupMenuHelper);

            // The listener is cleared when the bag is next disposed, so a menu left open from an
            // earlier bind stops forwarding item clicks.
            DisposeBag.Add(Disposable.Create(() => menu.SetOnMenuItemClickListener(null)));

            menu.Show();
        }


        void PlayPauseClick(object o, EventArgs ea)
        {

            // Take(1) reads the current playing state once and completes, so each tap issues
            // exactly one Pause or PlayNow; the subscription sits in the bag only until the next
            // bind.
            DisposeBag.Add(
                storyViewModel.IsPlaying()
                .ObserveOn(AndroidSchedulers.MainThread())
                .Take(1)
                .Subscribe((isPlaying) =>
                {
                    if (isPlaying)
                    {
                        storyViewModel.Pause();
                    }
                    else {
                        // While the button is gone it cannot be tapped, so no second PlayNow can
                        // be sent from this row until the button returns.
                        storyViewModel.PlayNow();
                        playProgress.Visibility = ViewStates.Visible;
                        playPauseButton.Visibility = ViewStates.Gone;
                    }
                })
            );
        }

    }
}
