/*
 * Turns the player's and listener's streams into display values for the now-playing and queue
 * views: titles, a publication line, an image, and position and remaining time as text. It also
 * maps the listening and favorites playlists to view models. Sharing the current item goes out
 * through ShareUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
	public class ListeningViewModel : ViewModelBase
	{
		public IOfflineContentService OfflineContentService;
		public IAccountService AccountService;
		public PlayerViewModel Player;
		public ListenerViewModel Listener;
		public IViewModelLocator ViewModelLocator;

		public Subject<StoryViewModel> PresentStoryDetail = new Subject<StoryViewModel>();
		public Subject<IList<StoryViewModel>> RemoveStoriesFromHistory = new Subject<IList<StoryViewModel>>();
		public Subject<string> ShareUrl = new Subject<string>();

		public ListeningViewModel(IOfflineContentService offlineContentService, IAccountService accountService)
		{
			OfflineContentService = offlineContentService;
			AccountService = accountService;
		}

		public IObservable<PlaylistViewModel> Playlist
		{
			get
			{
				// Each emitted playlist becomes a view model tied to the matching Listener event
				// subject; a null playlist maps to null.
				return Listener.Listening.Select(playlist => ViewModelLocator.ForPlaylist(playlist, Listener.ListeningEvents));
			}
		}

		public IObservable<PlaylistViewModel> Favorites
		{
			get
			{
				return Listener.Favorites.Select(playlist => ViewModelLocator.ForPlaylist(playlist, Listener.FavoritesEvents));
			}
		}

		public IObservable<string> NowPlayingTitle
		{
			get
			{
				return Player.PlayingTitle;
			}
		}

		public IObservable<string> NowPlayingSubTitle
		{
			get
			{
				// Shows whichever arrived last, the player's subtitle or the joined author names.
				// Empty or null values are dropped, so a story with no authors does not blank an
				// existing subtitle.
				return Player.PlayingSubTitle
					.Merge(NowPlayingAuthors)
					.Where(subtitle => subtitle != null && subtitle != "");
			}
		}

		public IObservable<string> NowPlayingMiniPlayerSubTitle
		{
			get
			{
				return Player.PlayingSubTitle;
			}
		}

		public IObservable<string> NowPlayingAuthors
		{
			get
			{
				// A null story or author list yields an empty string; authors named A and B yield
				// "A, B".
				return Player.PlayingStory
					.Select(story => {
						IList<Author> authors = story?.Authors;
						if (authors == null) {
							authors = new List<Author>();
						}
						return authors;
					})
					.Select(authors => string.Join(", ", authors.Select(author => author.Name)));
			}
		}

		public IObservable<string> NowPlayingPublishedAt
		{
			get
			{
				// Emits only once both streams have emitted. A story wins over a newscast and
				// shows the organization name (empty if missing), a bullet, the short time and the
				// date. A newscast shows the weekday and the month day. With neither, the result
				// is a single space. Output is upper-cased; DateTime.Parse uses the current
				// culture and throws on text it cannot parse.
				return Player.PlayingStory.CombineLatest(Player.PlayingNewscast,
					(story, newscast) => {
						if (story != null) {
							var time = DateTime.Parse(story.PublishedAt);
							return string.Format("{1} • {0:t}, {0:MMM d, yyyy}", time, story.Organization?.Name ?? "").ToUpper();
						}
						if (newscast != null) {
							var date = DateTime.Parse(newscast.PublishDate);

							return string.Format("{0:dddd}, {0:MMMM d}", date).ToUpper();
						}
						return " ";
					});
			}
		}

		public IObservable<Asset> NowPlayingImage
		{
			get
			{
				return Player.PlayingImage;
			}
		}

		public bool PlayingAd {
			get {
				// Read synchronously from the player's current value; true whenever an ad object
				// is set.
				return Player.PlayingAd.Value != null;
			}
		}

		public IObservable<bool> PlayingLiveStream
		{
			get
			{
				return Player.PlayingChannel;
			}
		}

		public IObservable<float> CurrentPosition
		{
			get
			{
				return Player.CurrentPosition;
			}
		}

		public IObservable<string> CurrentPositionTime
		{
			get
			{
				// Position is a fraction of the length: 600 s at 0.25 gives 150 s, shown as
				// "2:30".
				return Player.CurrentPosition
					.CombineLatest(
						Player.CurrentLength,
						(position, length) => TimeSpan.FromSeconds(length.TotalSeconds * position))
					.Select(positionTime => {
						// From one hour on, hours, minutes and seconds, for example "1:02:03"; below
						// that, minutes and seconds only.
						if (positionTime.Hours > 0) {
							return positionTime.ToString(@"h\:mm\:ss");
						}
						else {
							return positionTime.ToString(@"m\:ss");
						}
					});
			}
		}

		public IObservable<string> RemainingTime
		{
			get
			{
				// Same formatting as CurrentPositionTime, but for the unplayed part: 600 s at 0.25
				// leaves 450 s, shown as "7:30".
				return Player.CurrentPosition
					.CombineLatest(
						Player.CurrentLength,
						(position, length) => TimeSpan.FromSeconds(length.TotalSeconds * (1 - position)))
					.Select(positionTime => {
						if (positionTime.Hours > 0) {
							return positionTime.ToString(@"h\:mm\:ss");
						}
						else {
							return positionTime.ToString(@"m\:ss");
						}
					});
			}
		}

		public IObservable<bool> ShareNowPlaying()
		{
			// Waits for both streams and takes only the first pairing. The story URL comes first,
			// then the live stream URL from app settings when the channel is playing. A non-empty
			// result is pushed to ShareUrl and gives true; otherwise the result is false.
			return Player.PlayingStory
				.CombineLatest(Player.PlayingChannel, (story, channelPlaying) => {
					if (story != null) {
						return story.Url;
					}
					else if (channelPlaying) {
						return AccountService.AppSettings().LiveStreamUrl;
					}
					else {
						return (string)null;
					}
				})
				.Take(1)
				.Select((url) =>
				{
					if (!string.IsNullOrEmpty(url))
					{
						ShareUrl.OnNext(url);
						return true;
					}
					return false;
				});
		}
	}
}
