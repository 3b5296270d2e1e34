/*
 * Drives the compact player bar. OnCreateView inflates its layout, OnViewCreated builds a view
 * holder over it, and each OnStart rebinds the holder's controls to the player streams of the
 * Listening view model. Every subscription and every click-handler detach goes into one
 * DisposeBag, which OnStop disposes, so the bar only reacts while the fragment is started. The
 * play state swaps the play and pause icons, and a tap reads that state once to toggle playback.
 * The titles follow the now-playing streams, and the progress bar follows the playback position
 * unless a channel is playing.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android.Views;
using Android.Widget;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using TALDANIA.Droid.ViewHolders;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ObservableExtensions = System.ObservableExtensions;

namespace TALDANIA.Droid.Fragments
{
	public class MiniPlayerFragment : BaseFragment
	{
        /// <summary>
        /// Holds everything BindData subscribes or attaches. BindData replaces it on each call and
        /// OnStop disposes it.
        /// </summary>
        public DisposeBag DisposeBag = new DisposeBag();

        /// <summary>
        /// Created in OnViewCreated. OnStart, which calls BindData, comes after view creation, so
        /// the holder exists by the time the bindings read it.
        /// </summary>
        MiniPlayerViewHolder MiniPlayerViewHolder;

        /// <summary>
        /// Read by the position subscription. While it is false, the progress bar is pinned at 1000
        /// instead of following the position.
        /// </summary>
        bool progressEnabled = true;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_miniplayer, container, false);
		}

		public override void OnViewCreated(View view,Bundle savedInstanceState)
		{
			base.OnViewCreated(view,savedInstanceState);
            MiniPlayerViewHolder = new MiniPlayerViewHolder(view);

        }

        public override void OnStart()
        {
            base.OnStart();
            BindData();
        }

        public override void OnStop()
        {
            base.OnStop();
            DisposeBag?.Dispose();
        }

        public void BindData() 
        {
            // Disposing the old bag first keeps a repeated BindData from stacking duplicate
            // subscriptions and click handlers.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            var Listening = ViewModelLocator.Listening;

            // Turns the progress display off while a channel plays and back on otherwise.
            DisposeBag.Add(Listening.Player.PlayingChannel.Subscribe(channel => {
                progressEnabled = !channel;
            }));

            // Each control may be absent from the layout, and a null control simply gets no
            // binding.
            if (MiniPlayerViewHolder.PlayPauseButton != null)
            {
                DisposeBag.Add(
                    Listening.Player.IsPlaying
                    .ObserveOn(AndroidSchedulers.MainThread())
                    .Subscribe(isPlaying => {
                        // While playing, PlayProgress is hidden and the button is shown. When not
                        // playing, only the icon changes and the visibility of both views is left
                        // alone.
                        int resId = isPlaying ? Resource.Drawable.playerbar_pause_icon_drawable : Resource.Drawable.playerbar_play_icon_drawable;
                        if(isPlaying) {
                            MiniPlayerViewHolder.PlayProgress.Visibility = Android.Views.ViewStates.Gone;
                            MiniPlayerViewHolder.PlayPauseButton.Visibility = Android.Views.ViewStates.Visible;

                            // If an ad is playing, the queue activity is opened with a slide-up
                            // transition unless its isActive flag shows it is already up.
                            // ReorderToFront brings an existing instance forward instead of
                            // stacking a new one.
                            if (Listening.Player.PlayingAd.Value != null)
                            {
                                if (!Activities.MyQueueActivity.isActive) {
                                    var myQueueActivityIntent = new Intent(Context, typeof(Activities.MyQueueActivity));
                                    myQueueActivityIntent.AddFlags(ActivityFlags.ReorderToFront);
                                    StartActivity(myQueueActivityIntent);
                                    Activity.OverridePendingTransition(Resource.Animation.push_up_in, Resource.Animation.no_animation);
                                }
                            }
                        }
                        MiniPlayerViewHolder.PlayPauseButton.SetImageResource(resId);
                    })
                );

                // Handler is attached on every BindData and detached when the bag is disposed, so
                // one handler runs per tap after each stop and start.
                EventHandler playPauseClick = delegate {
                    // Take(1) reads the current play state once per tap and completes, so each tap
                    // toggles playback exactly once. After Play, PlayProgress replaces the button
                    // until IsPlaying reports true, and then the subscription above swaps them
                    // back.
                    DisposeBag.Add(Listening.Player.IsPlaying
                                   .ObserveOn(AndroidSchedulers.MainThread()).Take(1)
                                   .Subscribe(playing =>
                    {
                        if (playing)
                        {
                            Listening.Player.Pause();
                        }
                        else
                        {
                            Listening.Player.Play();
                            MiniPlayerViewHolder.PlayProgress.Visibility = Android.Views.ViewStates.Visible;
                            MiniPlayerViewHolder.PlayPauseButton.Visibility = Android.Views.ViewStates.Gone;
                        }
                    }));
                };
                MiniPlayerViewHolder.PlayPauseButton.Click += playPauseClick;
                DisposeBag.Add(Disposable.Create(() => MiniPlayerViewHolder.PlayPauseButton.Click -= playPauseClick));
            }

            if(MiniPlayerViewHolder.CategoryTitle != null) {
                DisposeBag.Add(Listening.NowPlayingMiniPlayerSubTitle
                               .ObserveOn(AndroidSchedulers.MainThread())
                               .Subscribe(subtitle => {
                                   MiniPlayerViewHolder.CategoryTitle.Text = subtitle;
                               })
                              );
            }

            if (MiniPlayerViewHolder.StoryTitle != null)
            {
                DisposeBag.Add(Listening.NowPlayingTitle
                               .ObserveOn(AndroidSchedulers.MainThread())
                               .Subscribe(title => {
                                   MiniPlayerViewHolder.StoryTitle.Text = title;
                               })
                              );
            }

            if (MiniPlayerViewHolder.ExpandPlayerButton != null) {
                // Opens the queue screen on every tap, with the same flags and transition as the
                // ad case.
                EventHandler expandClick = delegate {
                    var myQueueActivityIntent = new Intent(Context, typeof(Activities.MyQueueActivity));
                    myQueueActivityIntent.AddFlags(ActivityFlags.ReorderToFront);
                    StartActivity(myQueueActivityIntent);
                    Activity.OverridePendingTransition(Resource.Animation.push_up_in, Resource.Animation.no_animation);
                }; 
                MiniPlayerViewHolder.ExpandPlayerButton.Click += expandClick;
                DisposeBag.Add(Disposable.Create(() => MiniPlayerViewHolder.ExpandPlayerButton.Click -= expandClick));
            }

            if (MiniPlayerViewHolder.ProgressBar != null) {
                // The position is multiplied by 1000 and truncated to an int, so 0.25 becomes 250.
                // With progress disabled the bar is set to 1000.
                DisposeBag.Add(Listening.CurrentPosition.Subscribe(progress => {
                    if(progressEnabled) {
                        MiniPlayerViewHolder.ProgressBar.Progress = (int)(progress * 1000);
                    } else {
                        MiniPlayerViewHolder.ProgressBar.Progress = 1000;
                    }
                }));
            }
        }      
	}
}
