/*
 * Shows one newscast in a RecyclerView cell. The constructor looks up the views once and hooks the
 * row click. BindToNewsCast subscribes each view it found to the matching view model stream, and
 * it keeps every subscription and the play-button handler in one DisposeBag. Rebinding disposes
 * that bag first, so a recycled cell follows only its newest view model. A tap on play reads the
 * playing state once and then pauses or starts playback. When it starts, the button is swapped for
 * the progress bar until the playing stream reports true.
 */
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;

namespace TALDANIA.Droid
{
	public class NewscastViewHolder : RecyclerView.ViewHolder
	{
		public TextView LatestNewscastLabel { get; private set; }
		public TextView DateTimeLabel { get; private set; }
		public TextView UpdatedLabel { get; private set; }
		public ImageButton PlayPauseButton { get; private set; }
		public ProgressBar PlayProgress { get; private set; }
		/// <summary>
		/// Kept for ThemeViews, which needs it to get the theme helper.
		/// </summary>
		Context Context;

		/// <summary>
		/// Everything bound in BindToNewsCast, including the play click handler, is held here so
		/// the next bind can dispose it when the cell is recycled.
		/// </summary>
		public DisposeBag newscastDisposeBag;
		NewscastViewModel newscastViewModel;

		public NewscastViewHolder(View itemView, Action<int> listener) : base(itemView)
		{
			LatestNewscastLabel = itemView.FindViewById<TextView>(Resource.Id.latest_newscast_label);
			DateTimeLabel = itemView.FindViewById<TextView>(Resource.Id.date_time_module_label);
			UpdatedLabel = itemView.FindViewById<TextView>(Resource.Id.updated_module_label);
			PlayPauseButton = itemView.FindViewById<ImageButton>(Resource.Id.newscast_play_pause_button);
			PlayProgress = itemView.FindViewById<ProgressBar>(Resource.Id.newscast_play_progress);
			Context = itemView.Context;

			// The row click reports LayoutPosition at tap time rather than at construction, so the
			// position stays right after items move. A null listener leaves the row without a
			// click handler.
			if (listener != null)
			itemView.Click += (object sender, EventArgs e) =>
			{
				listener(base.LayoutPosition);
			};
		}

		public void BindToNewsCast(NewscastViewModel latestNewscast)
		{
			// The previous bag is disposed first, so earlier subscriptions and click handlers do
			// not stay attached.
			newscastDisposeBag?.Dispose();
			newscastDisposeBag = new DisposeBag();

			newscastViewModel = latestNewscast;

			if (LatestNewscastLabel != null)
			{
				newscastDisposeBag.Add(
				    newscastViewModel.Title.Subscribe(title =>
				{
					LatestNewscastLabel.Text = title;
				}));
			}
			if (DateTimeLabel != null)
			{
				newscastDisposeBag.Add(
				    newscastViewModel.PublishDateAndDuration.Subscribe(dateAndDuration =>
				{
					DateTimeLabel.Text = dateAndDuration;
				}));
			}
			if (UpdatedLabel != null)
			{
				newscastDisposeBag.Add(
					newscastViewModel.PublishTime.Subscribe(updateTime =>
				{
					UpdatedLabel.Text = updateTime;
				}));
			}
			if (PlayPauseButton != null)
			{
				// A true value hides the progress bar and shows the button again. A false value
				// only swaps the icon, so the button stays replaced by the progress bar after
				// PlayNewscast until playback actually reports true.
				newscastDisposeBag.Add(
				    latestNewscast.IsPlaying()
				         .ObserveOn(AndroidSchedulers.MainThread())
				         .Select(playingNewscast => { return playingNewscast ? Resource.Drawable.ic_pause : Resource.Drawable.ic_play; })
				         .Subscribe(imageResource =>
				        {
							if (imageResource == Resource.Drawable.ic_pause)
							{
								PlayProgress.Visibility = ViewStates.Gone;
								PlayPauseButton.Visibility = ViewStates.Visible;
							}
							PlayPauseButton.SetImageResource(imageResource);
				        })
				        );

				// Each bind attaches this handler, and the Disposable below detaches it when the
				// bag is disposed. Without that, a recycled cell would run PlayNewscast once per
				// past bind on each tap.
				PlayPauseButton.Click += PlayNewscast;

				newscastDisposeBag.Add(System.Reactive.Disposables.Disposable.Create(() =>
				{
					PlayPauseButton.Click -= PlayNewscast;
				}));
			}
		}

		/// <summary>
		/// Take(1) reads the current playing state once and acts on it. The subscription goes into
		/// the bag, so a rebind before it emits cancels the pending toggle.
		/// </summary>
		void PlayNewscast(object o, EventArgs ea)
		{
			newscastDisposeBag.Add(newscastViewModel.IsPlaying().ObserveOn(AndroidSchedulers.MainThread())
								   .Take(1)
			               .Subscribe(playingNewscast =>
			{
				// if IsPlaying then pause
				if (playingNewscast)
				{
					newscastViewModel.Pause();
				}
				// else play
				else
				{
					newscastViewModel.PlayNow();

					// The progress bar stands in for the button until the IsPlaying subscription
					// in BindToNewsCast sees true and reverses these two settings.
					PlayProgress.Visibility = ViewStates.Visible;
					PlayPauseButton.Visibility = ViewStates.Gone;
				}
			}));
		}

		public void ThemeViews()
		{
			var helper = TALDANIAThemeHelper.GetInstance(Context);
			helper.ThemeTextView(LatestNewscastLabel, TALDANIAThemeHelper.TextStyle.TealTitle);
			helper.ThemeTextView(DateTimeLabel, TALDANIAThemeHelper.TextStyle.ImageCaptionProvider);
			helper.ThemeTextView(UpdatedLabel, TALDANIAThemeHelper.TextStyle.LightGrayIncidental);
		}
	}
}
