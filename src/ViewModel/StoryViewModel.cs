using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TALDANIA.ViewModel
{
	public class StoryViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		public IViewModelLocator ViewModelLocator;
		public IOfflineContentService OfflineContentService;
		public PlayerViewModel Player;
		public ListenerViewModel Listener;

		/// <summary>
		/// Holds the current story; subscribers get it immediately, and each getter below returns a
		/// fresh projection of it.
		/// </summary>
		public BehaviorSubject<Story> Story;

		public Subject<AuthorViewModel> PresentAuthorDetail = new Subject<AuthorViewModel>();
		public Subject<TagViewModel> PresentTagDetail = new Subject<TagViewModel>();
		public Subject<SeriesViewModel> PresentStoryCollectionDetail = new Subject<SeriesViewModel>();
		public BehaviorSubject<PlaylistViewModel> Playlist = new BehaviorSubject<PlaylistViewModel>(null);
		public Subject<string> ShareUrl = new Subject<string>();
		public Subject<StoryViewModel> ShowStoryActions = new Subject<StoryViewModel>();

		DisposeBag DisposeBag = new DisposeBag();

		public StoryViewModel(Story story, IViewModelLocator viewModelLocator)
		{
			ViewModelLocator = viewModelLocator;
			OfflineContentService = viewModelLocator.OfflineContentService;
			Player = viewModelLocator.Player;
			Listener = viewModelLocator.Listener;

			Story = new BehaviorSubject<Story>(story);
		}

		public IObservable<int> Id
		{
			get
			{
				return Story.Select(story => story.Id);
			}
		}

		public IObservable<string> Title
		{
			get
			{
				return Story.Select(story => story.Title);
			}
		}

		public IObservable<string> TeaserTitle
		{
			get
			{
				return Story.Select(story => story.TeaserTitle);
			}
		}

		public IObservable<string> TeaserText
		{
			get
			{
				return Story.Select(story => story.TeaserText);
			}
		}

		public IObservable<Asset> PrimaryImage
		{
			get
			{
				return Story.Select(story => story.PrimaryImage);
			}
		}

		public IObservable<string> FeedbackHeadline
		{
			get
			{
				return Story.Select(story => story.FeedbackHeadline);
			}
		}

		public IObservable<string> FeedbackDetails
		{
			get
			{
				return Story.Select(story => story.FeedbackDetails);
			}
		}

		public IObservable<string> FeedbackButtonText
		{
			get
			{
				// Upper-cases the button text for display.
				return Story.Select(story => story.FeedbackButtonText.ToUpper());
			}
		}

		public IObservable<string> FeedbackDistributionList
		{
			get
			{
				return Story.Select(story => story.FeedbackDistributionList);
			}
		}

		public IObservable<IList<Asset>> Images
		{
			get
			{
				return Story.Select(story => story.Images);
			}
		}

		public IObservable<string> Url
		{
			get
			{
				return Story.Select(story => story.Url);
			}
		}

		public IObservable<string> AudioUrl
		{
			get
			{
				return Story.Select(story => story.PrimaryAudio.Mp3Url);
			}
		}

		public IObservable<string> Duration
		{
			get
			{
				return Story.Select(story => story.PrimaryAudio.FormattedDuration.ToUpper());
			}
		}

		public IObservable<string> DurationTimeStamp
		{
			get
			{
				return Story.Select(story => {
					// Splits the total into whole minutes and leftover seconds, e.g. 185 seconds
					// gives 3 minutes and 5 seconds, printed "3:05".
					var seconds = story.PrimaryAudio.DurationInSeconds % 60;
					var minutes = (story.PrimaryAudio.DurationInSeconds - seconds) / 60;
					return string.Format("{0}:{1:00}", minutes, seconds);
				});
			}
		}

		public IObservable<string> PublishedAt
		{
			get
			{
				// Skips null stories before parsing. The result is the organization name (empty if
				// there is none), a bullet, the short time, then month, day and year, all
				// upper-cased.
				return Story.Where(arg => arg != null).Select(story => {
					var date = DateTime.Parse(story.PublishedAt);
					var presentation = string.Format("{1} • {0:t}, {0:MMM d, yyyy}", date, story.Organization?.Name ?? "");
					return presentation.ToUpper();
				});
			}
		}

		public IObservable<string> ContentUrl
		{
			get
			{
				// Uses the story current at the time of the call, so later changes to Story are
				// not reflected in the returned stream.
				return OfflineContentService.UrlForStory(Story.Value);
			}
		}

		/// <summary>
		/// Builds new author view models on every story emission instead of reusing earlier ones.
		/// </summary>
		public IObservable<IList<AuthorViewModel>> Authors
		{
			get
			{
				return Story.Select(story => {
					var viewModels = new List<AuthorViewModel>();
					foreach (var author in story.Authors)
					{
						viewModels.Add(ViewModelLocator.ForAuthor(author));
					}
					return viewModels;
				});
			}
		}

		public IObservable<IList<TagViewModel>> Tags
		{
			get
			{
				return Story.Select(story => {
					var viewModels = new List<TagViewModel>();
					foreach (var tag in story.Tags)
					{
						viewModels.Add(ViewModelLocator.ForTag(tag));
					}
					return viewModels;
				});
			}
		}

		public IObservable<IList<SeriesViewModel>> Series
		{
			get
			{
				return Story.Select(story => {
					var viewModels = new List<SeriesViewModel>();
					foreach (var series in story.Series)
					{
						viewModels.Add(ViewModelLocator.ForSeries(series));
					}
					return viewModels;
				});
			}
		}

		/// <summary>
		/// Switch follows only the state stream for the latest story; the result is true while that
		/// state is Downloading.
		/// </summary>
		public IObservable<bool> Downloading()
		{
			return Story.Where(story => story != null).Select(story => {
				return OfflineContentService.OfflineContentState(story, Listener.Listening);
			}).Switch().Select(state => {
				return state == OfflineContentState.Downloading;
			});
		}

		/// <summary>
		/// True only while the offline state is Available.
		/// </summary>
		public IObservable<bool> Downloaded()
		{
			return Story.Where(story => story != null).Select(story => {
				return OfflineContentService.OfflineContentState(story, Listener.Listening);
			}).Switch().Select(state => {
				return state == OfflineContentState.Available;
			});
		}

		/// <summary>
		/// The story may be playing from its offline copy or from its online audio, so either one
		/// counts; Switch moves to the latest story's pair of player streams.
		/// </summary>
		public IObservable<bool> IsPlaying()
		{
			return Story.Where(story => story != null).Select(story => {
				var offlineAudio = OfflineContentService.PrimaryAudioForStory(story);
				var onlineAudio = story.PrimaryAudio;

				return Player.IsPlayingAudio(offlineAudio).CombineLatest(Player.IsPlayingAudio(onlineAudio), (playingOffline, playingOnline) => {
					return playingOffline || playingOnline;
				});
			}).Switch();
		}

		/// <summary>
		/// Synchronous check against the current story value, not a stream.
		/// </summary>
		public bool HasAudio
		{
			get
			{
				return Story.Value.PrimaryAudio != null;
			}
		}

		/// <summary>
		/// While not playing, it emits false once and never completes, so Switch holds that value
		/// until the playing state changes; while playing, it follows Player.IsBuffering.
		/// </summary>
		public IObservable<bool> IsBuffering()
		{
			return IsPlaying().Select(isPlaying => {
				return isPlaying ? Player.IsBuffering : Observable.Never<bool>().StartWith(false);
			}).Switch();
		}

		public void PlayNow()
		{
			Player.PlayStory(Story.Value, paused: false);
		}

		public void Pause()
		{
			Player.Pause();
		}

		/// <summary>
		/// Recomputes whenever the story or the listening playlist changes, and then follows the
		/// ContainsStory stream for the latest pair.
		/// </summary>
		public IObservable<bool> IsInPlaylist()
		{
			var listening = Listener.Listening.Select(playlist => {
				return ViewModelLocator.ForPlaylist(playlist, Listener.ListeningEvents);
			});

			return Story.CombineLatest(listening, (story, playlist) => {
				return playlist.ContainsStory(story);
			}).Switch();
		}

		/// <summary>
		/// Take(1) uses only the first listening playlist emitted, so each subscription inserts the
		/// story once, at position 0.
		/// </summary>
		public IObservable<bool> PlayNext()
		{
			return Listener.Listening.Select(playlist => {
				return ViewModelLocator.ForPlaylist(playlist, Listener.ListeningEvents);
			}).Select(playlistViewModel => {
				return playlistViewModel.AddStory(Story.Value, 0);
			}).Take(1).Switch();
		}

		/// <summary>
		/// Same flow as PlayNext, but passes -1 as the position instead of 0.
		/// </summary>
		public IObservable<bool> AddToPlaylist()
		{
			return Listener.Listening.Select(playlist => {
				return ViewModelLocator.ForPlaylist(playlist, Listener.ListeningEvents);
			}).Select(playlistViewModel => {
				return playlistViewModel.AddStory(Story.Value, -1);
			}).Take(1).Switch();
		}

		/// <summary>
		/// Removes the current story from the first listening playlist emitted and returns that
		/// removal's result.
		/// </summary>
		public IObservable<bool> RemoveFromPlaylist()
		{
			return Listener.Listening.Select(playlist => {
				return ViewModelLocator.ForPlaylist(playlist, Listener.ListeningEvents);
			}).Select(playlist => {
				return playlist.RemoveStory(Story.Value);
			}).Take(1).Switch();
		}

		/// <summary>
		/// Mirrors IsInPlaylist, but uses the favorites playlist and its events.
		/// </summary>
		public IObservable<bool> IsInFavorites()
		{
			var favorites = Listener.Favorites.Select(playlist => {
				return ViewModelLocator.ForPlaylist(playlist, Listener.FavoritesEvents);
			});

			return Story.CombineLatest(favorites, (story, playlist) => {
				return playlist.ContainsStory(story);
			}).Switch();
		}

		/// <summary>
		/// Adds once to the first favorites playlist emitted, using the -1 position.
		/// </summary>
		public IObservable<bool> AddToFavorites()
		{
			return Listener.Favorites.Select(playlist => {
				return ViewModelLocator.ForPlaylist(playlist, Listener.FavoritesEvents);
			}).Select(playlist => {
				return playlist.AddStory(Story.Value, -1);
			}).Take(1).Switch();
		}

		public IObservable<bool> RemoveFromFavorites()
		{
			return Listener.Favorites.Select(playlist => {
				return ViewModelLocator.ForPlaylist(playlist, Listener.FavoritesEvents);
			}).Select(playlist => {
				return playlist.RemoveStory(Story.Value);
			}).Take(1).Switch();
		}

		public void AuthorSelected(AuthorViewModel author)
		{
			PresentAuthorDetail.OnNext(author);
		}

		/// <summary>
		/// Publishes the current story's Url for the view to share.
		/// </summary>
		public void Share()
		{
			ShareUrl.OnNext(Story.Value.Url);
		}

		/// <summary>
		/// Emits this view model itself so the receiver can act on the same instance.
		/// </summary>
		public void ShowActions()
		{
			ShowStoryActions.OnNext(this);
		}
	}
}
