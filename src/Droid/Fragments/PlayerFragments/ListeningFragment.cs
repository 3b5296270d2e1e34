/*
 * Drives the now-playing panel of the player: artwork, title, subtitle, publish time, elapsed and
 * remaining time, the progress bar, play/pause, favorite, share, clear-queue and the up-next list.
 * OnCreateView wraps the inflated layout in a ListeningViewHolder. OnViewCreated fetches the
 * listening view model and calls BindData, which subscribes each view present in the layout to a
 * player or view-model stream and moves the UI updates to the main thread. Three streams
 * (channel-or-ad, playing story and the seekable flag) decide which views are shown and which
 * handlers are attached, and the public progressEnabled flag decides whether position updates move
 * the bar. Every subscription, including the one-shot ones started by click handlers, and every
 * handler detach goes into one DisposeBag that BindData recreates and OnDestroyView disposes.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.OS;
using Android.Widget;
using Rx.Xamarin.Android.Core;
using System.Reactive.Linq;
using System;
using TALDANIA.ViewModel;
using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.Droid.ViewHolders.Player;
using TALDANIA.Droid.Activities;
using Android.Net;
using Android.Content;
using System.Reactive.Disposables;
using System.IO;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request;

namespace TALDANIA.Droid.Fragments.PlayerFragments
{
    public class ListeningFragment : BaseFragment
    {
        ListeningViewHolder listeningViewHolder;
        ListeningViewModel listening;
        RelatedStoriesAdapter storiesAdapter;
        /// <summary>
        /// Cleared while a live channel plays or while the user touches the bar, so position
        /// emissions stop overwriting the bar. It is set true again by a story, an ad or a
        /// non-channel emission.
        /// </summary>
        public bool progressEnabled = true;
        /// <summary>
        /// Holds every subscription and handler detach of the current binding; BindData replaces it
        /// and OnDestroyView disposes it.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var view = inflater.Inflate(Resource.Layout.fragment_listening, container, false);
            // The holder looks up the child views; most of them are null-checked in BindData, so a
            // layout that lacks some of them still binds.
            listeningViewHolder = new ListeningViewHolder(view);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);
            listeningViewHolder?.ThemeViews();
            listening = ViewModelLocator.Listening;
            BindData();
        }

        public override void OnDestroyView() {
            base.OnDestroyView();
            DisposeBag?.Dispose();
        }

        void BindData() {
            // Drops the subscriptions of any earlier bind, so repeated calls do not stack
            // subscriptions or handlers.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            var player = listening.Player;

            // Starts with favorite, view button and both time labels hidden until a stream reports
            // what is playing.
            SafeViewManipulator.HideViews(listeningViewHolder.favoriteButton, listeningViewHolder.viewCurrentStoryButton, listeningViewHolder.currentTime, listeningViewHolder.remainingTime);

            // CombineLatest emits only after both the channel flag and the ad stream have produced
            // a value, then again whenever either changes; the tuple lets one handler see both.
            DisposeBag.Add(listening.Player.PlayingChannel
                           .CombineLatest(listening.Player.PlayingAd, (channel, ad) => { return new Tuple<bool, Ad>(channel, ad); })
                           .ObserveOn(AndroidSchedulers.MainThread()).Subscribe(tuple => {
                               var channel = tuple.Item1;
                               var ad = tuple.Item2;

                               // A live stream has no position, so the bar is filled and
                               // progressEnabled is cleared so later position emissions leave it
                               // full.
                               if (channel) {
                                   // Analytics SDK returns a story id and type = content for M3U8 URI for live broadcast so we're faking the data
                                   // there is not real metadata associated with live stream
                                   ViewModelLocator.AnalyticsService.TrackViewItem(AnalyticsContentType.LiveStream, "", "TALDANIA");

                                   // Glide loads only when the helper accepts the context;
                                   // otherwise the image view keeps its current content.
                                   if (ImageHelper.isValidGlideContext(Context))
                                       Glide.With(Context).Load(Resource.Drawable.taldania_default_logo).Apply(RequestOptions.CenterCropTransform())
                                                            .Apply(RequestOptions.ErrorOf(Resource.Drawable.taldania_default_logo))
                                                            .Apply(RequestOptions.PlaceholderOf(Resource.Drawable.taldania_default_logo))
                                                            .Transition(Com.Bumptech.Glide.Load.Resource.Drawable.DrawableTransitionOptions.WithCrossFade())
                                                            .Into(listeningViewHolder.currentStoryImage);

                                   SafeViewManipulator.HideViews(listeningViewHolder.favoriteButton, listeningViewHolder.currentTime,
                                                                 listeningViewHolder.remainingTime);

                                   SafeViewManipulator.ShowViews(listeningViewHolder.shareButton, listeningViewHolder.viewCurrentStoryButton, listeningViewHolder.currentStoryAuthors);

                                   listeningViewHolder.viewCurrentStoryButton.Text = "View channel page";
                                   // 1000 matches what the position subscription writes for a
                                   // position of 1.0 (progress × 1000).
                                   listeningViewHolder.playbackProgress.Progress = 1000;
                                   progressEnabled = false;
                               } else {
                                   // Outside a channel the time labels are shown again and the
                                   // position stream may drive the bar.
                                   SafeViewManipulator.ShowViews(listeningViewHolder.currentTime, listeningViewHolder.remainingTime);
                                   progressEnabled = true;
                               }

                               // An ad takes over the artwork and hides favorite and share. The
                               // image becomes clickable, and the view button visible, only when
                               // the ad has a non-empty CtaUrl.
                               if (ad != null) {
                                   if (ImageHelper.isValidGlideContext(Context))
                                       Glide.With(Context).Load(ImageHelper.ImageUrlFromAsset(Asset.FromAd(ad), 1024, 0)).Apply(RequestOptions.FitCenterTransform())
                                                            .Apply(RequestOptions.ErrorOf(Resource.Drawable.taldania_default_logo))
                                                            .Apply(RequestOptions.PlaceholderOf(Resource.Drawable.taldania_default_logo))
                                                            .Into(listeningViewHolder.currentStoryImage);

                                   SafeViewManipulator.HideViews(listeningViewHolder.favoriteButton, listeningViewHolder.shareButton);

                                   SafeViewManipulator.ShowViews(listeningViewHolder.currentTime, listeningViewHolder.remainingTime);

                                   // Removing first keeps at most one ViewStoryClick on the image
                                   // across repeated emissions, and none when the next ad has no
                                   // link.
                                   listeningViewHolder.currentStoryImage.Click -= ViewStoryClick;

                                   if (!string.IsNullOrEmpty(ad.CtaUrl))
                                       listeningViewHolder.currentStoryImage.Click += ViewStoryClick;

                                   listeningViewHolder.viewCurrentStoryButton.Text = "View ad";

                                   listeningViewHolder.viewCurrentStoryButton.Visibility = string.IsNullOrEmpty(ad.CtaUrl) ? ViewStates.Gone : ViewStates.Visible;

                                   progressEnabled = true;
                               }
                           }));

            // A non-null story restores story artwork and shows favorite, the view button and the
            // times; a null story changes nothing, so the channel or ad state stays on screen.
            DisposeBag.Add(listening.Player.PlayingStory.ObserveOn(AndroidSchedulers.MainThread())
                                                        .Subscribe(story => {
                                                            if (story != null) {
                                                                if (ImageHelper.isValidGlideContext(Context))
                                                                    Glide.With(Context).Load(ImageHelper.ImageUrlFromAsset(story.PrimaryImage, 1024, 0)).
                                                                    Apply(RequestOptions.CenterCropTransform())
                                                                        .Apply(RequestOptions.ErrorOf(Resource.Drawable.taldania_default_logo))
                                                                        .Apply(RequestOptions.PlaceholderOf(Resource.Drawable.taldania_default_logo))
                                                                        .Into(listeningViewHolder.currentStoryImage);

                                                                SafeViewManipulator.ShowViews(listeningViewHolder.favoriteButton,
                                                                                              listeningViewHolder.viewCurrentStoryButton, listeningViewHolder.currentTime,
                                                                                              listeningViewHolder.remainingTime);
                                                                listeningViewHolder.viewCurrentStoryButton.Text = "View story";
                                                                progressEnabled = true;
                                                            }
                                                        }));

            if (listeningViewHolder.currentTime != null) {
                // The elapsed and remaining labels show preformatted strings from the view model;
                // the fragment does no time formatting itself.
                DisposeBag.Add(listening.CurrentPositionTime.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(current => {
                    listeningViewHolder.currentTime.Text = current;
                }));
            }

            if (listeningViewHolder.remainingTime != null) {
                DisposeBag.Add(listening.RemainingTime.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(remaining => {
                    listeningViewHolder.remainingTime.Text = remaining;
                }));
            }

            if (listeningViewHolder.playPauseButton != null) {
                // Only a true value forces the button visible and the spinner hidden. A false
                // value just swaps the icon, so the spinner shown by PlayPauseButtonClick stays
                // until playback reports true.
                DisposeBag.Add(player.IsPlaying.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(isPlaying => {
                    var drawableId = isPlaying ? Resource.Drawable.pause_button : Resource.Drawable.play_button;

                    if (isPlaying) {
                        listeningViewHolder.playPauseButton.Visibility = global::Android.Views.ViewStates.Visible;
                        listeningViewHolder.playProgress.Visibility = global::Android.Views.ViewStates.Gone;
                    }
                    listeningViewHolder.playPauseButton.SetImageResource(drawableId);
                }));
                // The matching detach is put in the bag so the click handler is removed with the
                // view.
                listeningViewHolder.playPauseButton.Click += PlayPauseButtonClick;
                DisposeBag.Add(Disposable.Create(() => {
                    listeningViewHolder.playPauseButton.Click -= PlayPauseButtonClick;
                }));
            }

            if (listeningViewHolder.favoriteButton != null) {
                // Each non-null story is mapped to its story view model and that model's
                // IsInFavorites stream. Switch drops the previous story's stream, so only the
                // story now playing sets the heart and the click action.
                DisposeBag.Add(player.PlayingStory.Where(story => story != null).Select(story => listening.ViewModelLocator.ForStory(story))
                                                  .Select(story => story.IsInFavorites()).Switch().ObserveOn(AndroidSchedulers.MainThread())
                                                  .Subscribe(isInFavorites => {

                                                      var drawableId = isInFavorites ? Resource.Drawable.red_heart : Resource.Drawable.normal_heart;

                                                      listeningViewHolder.favoriteButton.SetImageResource(drawableId);

                                                      // Exactly one of the two handlers stays attached:
                                                      // on each emission one is detached and added again
                                                      // and the other removed, and removing a handler
                                                      // that is not attached has no effect.
                                                      if (isInFavorites) {
                                                          listeningViewHolder.favoriteButton.Click -= RemoveFromFavorites;
                                                          listeningViewHolder.favoriteButton.Click += RemoveFromFavorites;
                                                          listeningViewHolder.favoriteButton.Click -= AddToFavorites;
                                                      } else {
                                                          listeningViewHolder.favoriteButton.Click -= AddToFavorites;
                                                          listeningViewHolder.favoriteButton.Click += AddToFavorites;
                                                          listeningViewHolder.favoriteButton.Click -= RemoveFromFavorites;
                                                      }
                                                  }));
                // Disposing the bag removes whichever favorite handler is attached at that moment.
                DisposeBag.Add(Disposable.Create(() => {
                    listeningViewHolder.favoriteButton.Click -= AddToFavorites;
                    listeningViewHolder.favoriteButton.Click -= RemoveFromFavorites;
                }));
            }

            if (listeningViewHolder.playbackProgress != null)
                DisposeBag.Add(listening.CurrentPosition.Subscribe(progress => {
                    if (progressEnabled)
                        listeningViewHolder.playbackProgress.Progress = (int)(progress * 1000);
                }));

            if (listeningViewHolder.shareButton != null) {
                // Every URL that ShareUrl emits starts a plain-text send intent; the button click
                // only asks the view model to produce one.
                DisposeBag.Add(listening.ShareUrl.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(url => {
                    var share = new Intent(Intent.ActionSend);
                    share.SetType("text/plain");
                    share.PutExtra(Intent.ExtraText, url);
                    StartActivity(share);
                }));
                listeningViewHolder.shareButton.Click += ShareButtonClick;
                DisposeBag.Add(Disposable.Create(() => {
                    listeningViewHolder.shareButton.Click -= ShareButtonClick;
                }));
            }

            if (listeningViewHolder.currentStoryPublishText != null) {
                DisposeBag.Add(listening.NowPlayingPublishedAt.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(publishedAt => {
                    listeningViewHolder.currentStoryPublishText.Text = publishedAt;
                }));
            }

            if (listeningViewHolder.currentStoryTitle != null) {
                DisposeBag.Add(listening.NowPlayingTitle.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(title => {
                    listeningViewHolder.currentStoryTitle.Text = title;
                }));
            }

            if (listeningViewHolder.currentStoryAuthors != null) {
                DisposeBag.Add(listening.NowPlayingSubTitle.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(subtitle => {
                    listeningViewHolder.currentStoryAuthors.Text = subtitle;
                }));
            }

            if (listeningViewHolder.viewCurrentStoryButton != null) {
                // Removing first keeps a single handler if BindData runs again on the same holder.
                listeningViewHolder.viewCurrentStoryButton.Click -= ViewStoryClick;
                listeningViewHolder.viewCurrentStoryButton.Click += ViewStoryClick;
            }

            if (listeningViewHolder.moreButton != null)
                SafeViewManipulator.HideViews(listeningViewHolder.moreButton);

            if (listeningViewHolder.clearQueueButton != null) {
                // The detach is registered in the bag so the handler goes away with the view.
                listeningViewHolder.clearQueueButton.Click += ClearQueueClick;
                DisposeBag.Add(Disposable.Create(() => listeningViewHolder.clearQueueButton.Click -= ClearQueueClick));
            }

            if (listeningViewHolder.playbackProgress != null) {
                // The scrubber gets both the bar and this fragment and receives the drag events
                // that PlaybackProgress_OnTouch starts.
                var dragListener = new AudioScrubber(listeningViewHolder.playbackProgress, this);
                listeningViewHolder.playbackProgress.SetOnDragListener(dragListener);
                // Touch starts a drag on the bar only while the player reports the current item as
                // seekable; detach-then-attach keeps a single handler across repeated emissions.
                DisposeBag.Add(listening.Player.IsSeekable.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(seekable => {
                    if (seekable) {
                        listeningViewHolder.playbackProgress.Touch -= PlaybackProgress_OnTouch;
                        listeningViewHolder.playbackProgress.Touch += PlaybackProgress_OnTouch;
                    } else {
                        listeningViewHolder.playbackProgress.Touch -= PlaybackProgress_OnTouch;
                    }
                }));
                DisposeBag.Add(Disposable.Create(() => listeningViewHolder.playbackProgress.Touch -= PlaybackProgress_OnTouch));
            }

            if (listeningViewHolder.upNextRecycler != null) {
                // The up-next list is bound only when the layout contains its recycler.
                BindRecycler();
            }
        }

        /// <summary>
        /// Reads the favorites playlist and the playing story once each, calls AddStory, and Switch
        /// subscribes to the returned operation. The heart itself is updated by the IsInFavorites
        /// subscription, not here.
        /// </summary>
        void AddToFavorites(object o, EventArgs ea) {
            DisposeBag.Add(listening.Favorites.Take(1).CombineLatest(listening.Player.PlayingStory.Take(1), (favorites, story)
                                                                   => { return favorites.AddStory(story); })
                           .Take(1).Switch().Subscribe(added => {

                           }));
        }

        /// <summary>
        /// Same flow as AddToFavorites, calling RemoveStory on the favorites playlist for the story
        /// now playing.
        /// </summary>
        void RemoveFromFavorites(object o, EventArgs ea) {
            DisposeBag.Add(listening.Favorites.Take(1).CombineLatest(listening.Player.PlayingStory.Take(1), (favorites, story)
                                                                   => { return favorites.RemoveStory(story); })
                           .Take(1).Switch().Subscribe(removed => {

                           }));
        }


        void ClearQueueClick(object o, EventArgs ea) {
            // Take(1) clears the playlist once, so later queue changes are kept.
            DisposeBag.Add(listening.Playlist.Take(1).Subscribe(playlist => {
                // The removal observable is subscribed only for its effect; its subscription also
                // goes in the bag so it ends with the view.
                DisposeBag.Add(playlist.RemoveAllStories().Subscribe());
            }));
        }

        /// <summary>
        /// Builds the up-next adapter and layout manager, then follows the newest playlist's
        /// contents: each Switch drops the older inner stream, so only the latest playlist feeds
        /// the adapter.
        /// </summary>
        void BindRecycler() {
            storiesAdapter = new RelatedStoriesAdapter(Context, Resource.Layout.listitem_related_story);
            listeningViewHolder.upNextRecycler.SetAdapter(storiesAdapter);
            listeningViewHolder.upNextRecycler.SetLayoutManager(new LinearLayoutManager(Context));
            DisposeBag.Add(listening.Playlist.Select(playlist => listening.Playlist).Switch()
                                            .Select(playlist => playlist.Contents).Switch().ObserveOn(AndroidSchedulers.MainThread())
                                            .Subscribe(list => {
                                                storiesAdapter.UpdateStories(list);

                                                // The recycler height is set to 100 dp per item,
                                                // converted to pixels. For example, 4 stories set it
                                                // to the pixel value of 400 dp, and an empty list
                                                // sets it to 0.
                                                listeningViewHolder.upNextRecycler.LayoutParameters.Height = (int)(DpUtil.DpToPx(100)
                                                                                                         * storiesAdapter.ItemCount);
                                            }));
        }

        /// <summary>
        /// Reads story, channel and ad once at the tap; whichever of them is active then triggers
        /// its own navigation.
        /// </summary>
        void ViewStoryClick(object o, EventArgs ea) {
            // A null story yields nothing, so while a channel or ad plays only the other two
            // subscriptions can act.
            DisposeBag.Add(listening.Player.PlayingStory.Take(1).Where(story => story != null).Select(story => ViewModelLocator.ForStory(story))
                           .Subscribe(storyViewModel => {
                               if (storyViewModel != null) {
                                   var myQueueActiivty = Context as MyQueueActivity;
                                   myQueueActiivty?.ViewStory(storyViewModel);
                               }
                           }));
            // A true channel flag asks the hosting MyQueueActivity to show the channel page; any
            // other host is ignored through the null-conditional call.
            DisposeBag.Add(listening.Player.PlayingChannel.Take(1).Subscribe(playingChannel => {
                if (playingChannel) {
                    var myQueueActiivty = Context as MyQueueActivity;
                    myQueueActiivty?.ViewChannel();
                }
            }));
            // Where runs before Take(1), so the first non-null ad this stream yields opens its
            // CtaUrl in a view intent; a null CtaUrl returns without navigating.
            DisposeBag.Add(listening.Player.PlayingAd.Where(ad => ad != null).Take(1).Subscribe(ad => {
                if (ad.CtaUrl == null)
                    return;

                Intent i = new Intent(Intent.ActionView);
                i.SetData(Android.Net.Uri.Parse(ad.CtaUrl));
                StartActivity(i);
            }));
        }

        void PlayPauseButtonClick(object o, EventArgs ea) {
            // Reads the playing state once at the tap. Starting playback swaps the button for the
            // spinner, which the IsPlaying subscription in BindData reverses once playback reports
            // true.
            DisposeBag.Add(listening.Player.IsPlaying.ObserveOn(AndroidSchedulers.MainThread()).Take(1).Subscribe(isPlaying => {
                if (isPlaying) {
                    listening.Player.Pause();
                } else {
                    listening.Player.Play();
                    listeningViewHolder.playPauseButton.Visibility = global::Android.Views.ViewStates.Gone;
                    listeningViewHolder.playProgress.Visibility = global::Android.Views.ViewStates.Visible;
                }
            }));
        }

        void ShareButtonClick(object o, EventArgs ea) {
            // The share URL arrives through the ShareUrl subscription in BindData, which starts
            // the send intent.
            DisposeBag.Add(listening.ShareNowPlaying().Subscribe());
        }

        void PlaybackProgress_OnTouch(object sender, EventArgs e) {
            var touch = new FrameLayout(Context);
            var dragShadowBuilder = new View.DragShadowBuilder(touch);
            var mClipData = ClipData.NewPlainText("", "");

            // Starts a drag on the bar with CustomDragShadowBuilder and no local state; the
            // AudioScrubber attached in BindData receives the resulting drag events.
            listeningViewHolder.playbackProgress.StartDrag(null, new CustomDragShadowBuilder(), null, 0);

            // Stops position updates from moving the bar during the drag; the next story, ad or
            // non-channel emission sets the flag back.
            progressEnabled = false;
        }
    }
}
