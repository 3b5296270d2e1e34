/*
 * Binds a listener account's playlists to local storage and to offline synchronization.
 * BindToAccount first disposes any subscriptions left from an earlier binding. It then subscribes
 * to the queue, favorites and history playlists so that each change is written to a JSON file, and
 * starts playlist and offline-content synchronization through IOfflineContentService. Finally it
 * wires queue removals into the history playlist. All of these subscriptions live in DisposeBag,
 * so the next BindToAccount call ends them.
 */
using System.Linq;
using TALDANIA.ViewModel;
using Android.Util;
using System.Reactive.Linq;
using System;
using Newtonsoft.Json.Linq;

namespace TALDANIA.Droid.Services
{
    public class OfflineContentController
    {

        private const string log_tag = "OfflineController";
        public IOfflineContentService OfflineContentService;
		public IStoryService StoryService;
        public IFileStore FileStore;
        public ListenerViewModel Listener;
        private DisposeBag DisposeBag = new DisposeBag ();

		public OfflineContentController(IOfflineContentService offlineContentService, IFileStore fileStore, IStoryService storyService) {
			this.OfflineContentService = offlineContentService;
			this.StoryService = storyService;
			this.FileStore = fileStore;
            Log.Info(log_tag, "OCC created");
		}

		public void BindToAccount(ListenerViewModel listener) {
            if(DisposeBag != null)
            {
                DisposeBag.Dispose();
            }
			DisposeBag = new DisposeBag ();
			Log.Info (log_tag, "OCC BindToAccount");
			// save any changes to the playlist to the file store
			DisposeBag.Add(listener.Listening.Skip(1).Subscribe(playlist => {
				Log.Info(log_tag, "Saving Queue");
				FileStore.SaveToFile("listening.json", "playlist", playlist.Json.ToString());
				Log.Info(log_tag, "Queue Saved");
			}));
			DisposeBag.Add(listener.Favorites.Skip(1).Subscribe(playlist => {
				Log.Info(log_tag, "Saving Favorites");
				FileStore.SaveToFile("favorites.json", "playlist", playlist.Json.ToString());
				Log.Info(log_tag, "Favorites Saved");
			}));
			DisposeBag.Add(listener.History.Skip(1).Subscribe(playlist => {
				Log.Info(log_tag, "Saving History");
				FileStore.SaveToFile("history.json", "playlist", playlist.Json.ToString());
				Log.Info(log_tag, "History Saved");
			}));
			// sync all minutes viewed events for all playlists
			DisposeBag.Add(OfflineContentService.SynchronizePlaylist ("listening", listener.ListeningEvents,
				listener.ListeningPlaylist, 30));
			DisposeBag.Add(OfflineContentService.SynchronizePlaylist ("favorites", listener.FavoritesEvents,
				listener.FavoritesPlaylist, 30));
			DisposeBag.Add(OfflineContentService.SynchronizePlaylist ("history", listener.HistoryEvents,
				listener.HistoryPlaylist, 30));
			// synchronize all story list segments in the playlist not marked offline with offline content
			DisposeBag.Add(OfflineContentService.SynchronizeOfflineContent(listener.Listening, listener.Listener));

            // Removal requests come from the shared MyQueue view model, not from the listener
            // passed in.
            MyQueueViewModel queue = ViewModelLocator.SharedInstance.MyQueue;
            
            // For each batch of stories to remove, this takes the current history once and removes
            // each story one after another. The outer Concat keeps the batches in order, and each
            // removal result is printed. The error handler is empty, so an error ends this
            // subscription without output.
            DisposeBag.Add(queue.Listening.RemoveStoriesFromHistory
                          .SelectMany(removeStories => queue.History.Take(1)
                                      .Select(history => removeStories
                                              .Select(story => history.RemoveStory(story.Story.Value))
                                              .Concat()))
                          .Concat()
                          .Subscribe(removed =>{
                              Console.WriteLine("True or False? History is History: {0}", removed);
            }, ex=> {
            }, () => {
                Console.WriteLine("Oh no! History is Finished");
            }));

		}

    }
}
