/*
 * Backs the queue screen: it tracks which section is shown and maps the listener's history and
 * favorites playlists to view models.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
	public class MyQueueViewModel : ViewModelBase
	{
		public enum Section
		{
			Listening,
			Favorites,
			History,
			/// <summary>
			/// Not a section; its value, 3, is the count of the real ones.
			/// </summary>
			NumSections
		}

		public IOfflineContentService OfflineContentService;
		public IStoryService StoryService;
		public IViewModelLocator ViewModelLocator;
		public PlayerViewModel Player;
		public ListenerViewModel Listener;
		public ListeningViewModel Listening;

		public BehaviorSubject<Section> ShowingSection = new BehaviorSubject<Section>(Section.Listening);

		public MyQueueViewModel(IOfflineContentService offlineContentService, IStoryService storyService)
		{
			OfflineContentService = offlineContentService;
			StoryService = storyService;
		}

		public IObservable<PlaylistViewModel> History
		{
			get
			{
				// Listener and ViewModelLocator are assigned by the locator after construction and
				// must be set before this is read.
				return Listener.History.Select(playlist => ViewModelLocator.ForPlaylist(playlist, Listener.HistoryEvents));
			}
		}

		public IObservable<PlaylistViewModel> Favorites
		{
			get
			{
				return Listener.Favorites.Select(playlist => ViewModelLocator.ForPlaylist(playlist, Listener.FavoritesEvents));
			}
		}
	}
}
