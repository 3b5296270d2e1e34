/*
 * Defines offline storage of stories. A story's state is observed as one of four
 * OfflineContentState values against a download-queue observable, and playlists are rebuilt from
 * streams of playlist events. The two Synchronize methods return an IDisposable that the caller
 * holds and disposes to end the work.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Json;
using System.Reactive;

namespace TALDANIA
{
    public enum OfflineContentState
    {
        Unavailable,
        QueuedForDownload,
        Downloading,
        Available
    }

    public interface IOfflineContentService
    {
        IObservable<bool> DownloadingContent();
        IObservable<OfflineContentState> OfflineContentState(Story story, IObservable<Playlist> downloadQueue);
        bool IsAvailableOffline(Story story);
        IObservable<string> UrlForStory(Story story);

        Audio PrimaryAudioForStory(Story story);

        IObservable<StoryProgress> StoryProgress(int storyId);
        IObservable<bool> UpdateStoryProgress(int storyId, float position);
        Playlist InitialStateForPlaylist(string playlistName);
        IObservable<Playlist> UpdatedPlaylist(Playlist playlist, IObservable<PlaylistEvent> playlistEvents);

        IDisposable SynchronizeOfflineContent(IObservable<Playlist> downloadQueue, IObservable<Listener> listener);
        /// <summary>
        /// bufferSeconds defaults to 30, and updated playlists are pushed into the given subject.
        /// </summary>
        IDisposable SynchronizePlaylist(string playlistName, IObservable<PlaylistEvent> playlistEvents, ISubject<Playlist> playlistUpdates, int bufferSeconds = 30);

        DateTime AdvertisementLastPlayed { get; set; }

        void RemoveAllOfflineContent();
    }
}
