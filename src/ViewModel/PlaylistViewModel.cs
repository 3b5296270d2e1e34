/*
 * Wraps a Playlist model for the view layer: read properties project its reactive contents into
 * StoryViewModel values through the locator, and each mutating method forwards to the matching
 * Playlist operation, then publishes a PlaylistEvent on the shared subject when the returned flag
 * is true. The events are raised inside Select, so nothing is announced until a caller subscribes
 * to the returned observable, and each true value it emits produces one event. The subject comes
 * from the constructor's caller, so several view models can report to one stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TALDANIA.ViewModel
{
    public class PlaylistViewModel
    {
		#region Properties
		public Playlist Playlist;
		/// <summary>
		/// Taken from the locator in the constructor rather than passed in separately.
		/// </summary>
		public IStoryService StoryService;
		public IViewModelLocator ViewModelLocator;

		/// <summary>
		/// Shared stream supplied by the constructor's caller; this class only pushes into it and
		/// never completes it.
		/// </summary>
		public Subject<PlaylistEvent> PlaylistEvents;

		public DisposeBag DisposeBag = new DisposeBag();
		#endregion

		#region Initializer
		public PlaylistViewModel(Playlist playlist, Subject<PlaylistEvent> eventObserver, IViewModelLocator viewModelLocator)
        {
            Playlist = playlist;
            PlaylistEvents = eventObserver;
            ViewModelLocator = viewModelLocator;
            // The locator must be non-null, since its StoryService is read here.
            StoryService = viewModelLocator.StoryService;
        }
        #endregion

        #region Exposed

        public IObservable<bool> ContainsStory(Story story)
        {
            // Re-evaluated on every emission of the playlist contents, so the flag follows later
            // adds and removes; matching uses the default equality for Story.
            return Playlist.Contents().Select((stories) => stories.Contains(story));
        }

		public IObservable<StoryViewModel> Head
		{
			get
			{
				return Playlist.Head().Select((story) => ViewModelLocator.ForStory(story));
			}
		}

        public IObservable<IList<StoryViewModel>> Contents
        {
            get
            {
                return Playlist.Contents().Select((stories) =>
                {
                    // A fresh list is built per emission, so subscribers never share one mutable
                    // list across updates.
                    IList<StoryViewModel> results = new List<StoryViewModel>();
                    foreach (var story in stories)
                    {
                        results.Add(ViewModelLocator.ForStory(story));
                    }

                    return results;
                });
            }
        }

        public IObservable<int> Count
        {
            get
            {
                return Playlist.Count();
            }
        }

        public IObservable<bool> AddStory(Story story, int position = -1)
        {
            return Playlist.AddStory(story, position).Select((added) =>
            {
                if (added)
                {
                    // Position is copied unchanged from the argument, so the default -1 is
                    // reported as-is rather than any index the playlist may have chosen.
                    PlaylistEvents.OnNext(new PlaylistEvent() { PlaylistName = this.Playlist.Name, Story = story, StoryId = story.Id, EventAction = "add", Position = position });
                }

                return added;
            });
        }

        public IObservable<bool> RemoveStory(Story story)
        {
            return Playlist.RemoveStory(story).Select((removed) =>
            {
                if (removed)
                {
                    // Remove events carry no Position, unlike add and move events.
                    PlaylistEvents.OnNext(new PlaylistEvent() { PlaylistName = this.Playlist.Name, Story = story, StoryId = story.Id, EventAction = "remove" });
                }

                return removed;
            });
        }

        public IObservable<bool> RemoveAllStories()
        {
            // The queued stories are captured once before clearing, so each one can still be
            // announced after the playlist is emptied, and stories queued later are kept.
            return Playlist.QueuedStories.Take(1).Select((queued) =>
            {
                    // Each captured story gets its own remove event only when the clear reports
                    // success, and a false result announces nothing; the inner observable is
                    // flattened with Switch so the caller receives the clear's flag directly.
                    return Playlist.RemoveAllStories().Select((did) =>
                    {
                        if (did)
                        {
                            foreach (var story in queued)
                            {
                                PlaylistEvents.OnNext(new PlaylistEvent() { PlaylistName = this.Playlist.Name, Story = story, StoryId = story.Id, EventAction = "remove" });
                            }
                        }

                        return did;
                    });
            }).Switch();
        }

        public IObservable<bool> MoveStory(Story story, int toPosition = -1)
        {
            return Playlist.MoveStory(story, toPosition).Select((moved) =>
            {
                if (moved)
                {
                    // Move events report the target position as requested, including the default
                    // -1.
                    PlaylistEvents.OnNext(new PlaylistEvent() { PlaylistName = this.Playlist.Name, Story = story, StoryId = story.Id, EventAction = "move", Position = toPosition });
                }

                return moved;
            });
        }
        #endregion
    }
}
