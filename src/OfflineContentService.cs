/*
 * Keeps playlists, story audio and story progress usable without a network, with files kept in a
 * file store under named kinds. Playlist edits are batched; while offline they are cached in the
 * sync folder, and once online they are replayed to the account service before the playlist is
 * fetched again. Queued stories are downloaded one at a time into a staging folder and then moved
 * into the audio folder, but only while the listener's network rules allow it. DownloadingStory
 * and the WebClient field are shared between the download pipeline and the state queries.
 * SynchronizeOfflineContent clears the staging folder before it starts.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Json;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace TALDANIA
{    
    public class OfflineContentService : IOfflineContentService
    {
        public IAccountService AccountService;
        public IStoryService StoryService;
        public IFileStore FileStore;
        public IDeviceService DeviceService;
        public HttpClient HttpClient;

        /// <summary>
        /// Each kind names a subfolder in the file store, and the cleanup methods delete whole
        /// folders by kind.
        /// </summary>
        private const string DOWNLOADING_KIND = "downloading";
        private const string AUDIO_KIND = "audio";
        private const string STORY_PROGRESS_KIND = "story_progress";
        private const string PLAYLIST_KIND = "playlist";
        private const string SYNCRONIZING_KIND = "sync";

        /// <summary>
        /// One transfer runs at a time through this field; DownloadStory replaces it when it is
        /// still busy.
        /// </summary>
        private WebClient WebClient = new WebClient();

        /// <summary>
        /// Holds the story being transferred, or null when idle; it starts as null so new
        /// subscribers get a value at once. DownloadStory sets it before each transfer, and
        /// SynchronizeOfflineContent resets it after each download result.
        /// </summary>
        public BehaviorSubject<Story> DownloadingStory = new BehaviorSubject<Story>(null);

        public OfflineContentService(
            IDeviceService deviceService,
            IAccountService accountService,             
            IStoryService storyService,
            IFileStore fileStore,
            HttpClient client
        ) {           
            AccountService = accountService;
            StoryService = storyService;
            DeviceService = deviceService;
            FileStore = fileStore;

            HttpClient = client;
        }

        // Offline Playlists ------------------

        public Playlist InitialStateForPlaylist(string playlistName) {
            // The same name.json is also used for cached sync events, but under the sync kind, so
            // the two files do not collide.
            var filename = string.Format("{0}.json", playlistName);
            if(FileStore.FileExists(filename, PLAYLIST_KIND)) {
                // Content that parses but is not a JSON object falls back to an empty playlist;
                // content that is not JSON makes Parse throw.
                JsonObject json = JsonValue.Parse(FileStore.ContentsOfFile(filename, PLAYLIST_KIND)) as JsonObject;
                if(json != null) { 
                    return Playlist.FromJson(json);
                } else {
                    return new Playlist { Name = playlistName };    
                }
            } else {
                return new Playlist { Name = playlistName };
            }
        }

        /// <summary>
        /// Events are collected into windows of bufferSeconds, and each window is paired with the
        /// latest network status. When offline, the window is appended to the sync cache. When
        /// online, cached and new events are sent together. A confirmed sync and an initial seed
        /// value each trigger a playlist fetch, and every non-null result is pushed to
        /// playlistUpdates. Disposing the result stops the whole chain.
        /// </summary>
        public IDisposable SynchronizePlaylist(
            string playlistName,
            IObservable<PlaylistEvent> playlistEvents,
            ISubject<Playlist> playlistUpdates,
            int bufferSeconds = 1
        ) {
            // The first Concat runs one sync request at a time in arrival order, so a later batch
            // is never sent before an earlier one finishes.
            return playlistEvents
            .Buffer(TimeSpan.FromSeconds(bufferSeconds))
            .CombineLatest(DeviceService.NetworkStatus, (events, networkStatus) => {
                // Buffer emits a window even when nothing happened, so empty lists are common;
                // they fall through to false and cause no fetch.
                if(events.Count > 0) {
                    if(networkStatus == NetworkStatus.NotReachable) {
                        Console.WriteLine(string.Format("Caching {0} Playlist Events", playlistName));
                        CachePlaylistEvents(playlistName, events);
                    } else {
                        Console.WriteLine(string.Format("Synchronizing {0} Playlist", playlistName));
                        var cachedEvents = CachedPlaylistEvents(playlistName);
                        // Cached events go first so the server receives them in the order they
                        // happened: for example, two adds made offline followed by a move made
                        // now.
                        var pendingEvents = cachedEvents.Concat(events).ToList();
                        // A failing request becomes false, so one error does not end the stream;
                        // the batch is then re-cached in the Select below.
                        return AccountService.SyncPlaylistEvents(playlistName, pendingEvents).Catch(Observable.Return(false)).Select(did => {
                            // The cache is cleared only after the server confirms; on failure the
                            // current batch is added to the cached events for the next try.
                            if(did) {
                                var filename = GetPlaylistEventsFilename(playlistName);
                                FileStore.DeleteFile(filename, SYNCRONIZING_KIND);
                            } else {
                                CachePlaylistEvents(playlistName, events);
                            }
                            return did;
                        });
                    }
                }
                return Observable.Return(false);
            }).Concat()
            .StartWith(true)
            .Select(did => {
                // True comes from the StartWith seed or from a confirmed sync, so the playlist is
                // fetched once on subscription and again after each successful sync.
                if(did) {
                    Console.WriteLine(string.Format("Fetching {0} Playlist", playlistName));
                    return AccountService.FetchPlaylistForName(playlistName);
                }
                return Observable.Return<Playlist>(null);    
            })
            .Concat()
            .Subscribe(updatedPlaylist => {
                if(updatedPlaylist != null) {
                    playlistUpdates.OnNext(updatedPlaylist);
                }                  
            });
        }

        /// <summary>
        /// Each event changes the same playlist instance, and that instance is emitted once the
        /// change observable emits. Switch keeps only the emission for the latest event. A null
        /// event or an unknown action re-emits the playlist unchanged.
        /// </summary>
        public IObservable<Playlist> UpdatedPlaylist(
            Playlist playlist,
            IObservable<PlaylistEvent> playlistEvents
        ) {
            return playlistEvents.Select(playlistEvent => {
                if (playlistEvent == null)
                {
					return Observable.Return(playlist);
                }
                if (playlistEvent.EventAction == "add")
                {
                    return playlist.AddStory(playlistEvent.Story, playlistEvent.Position).Select(_ => playlist);
                }
                else if (playlistEvent.EventAction == "remove")
                {
                    // Events read back from the sync cache carry only StoryId, since
                    // PlaylistEvent.FromJson sets no Story, so removal falls back to the id.
                    if(playlistEvent.Story != null) {
                        return playlist.RemoveStory(playlistEvent.Story).Select(__ => playlist);
                    } else {
                        return playlist.RemoveStory(playlistEvent.StoryId).Select(__ => playlist);
                    }
                }
                else if (playlistEvent.EventAction == "move")
                {
                    return playlist.MoveStory(playlistEvent.Story, playlistEvent.Position).Select(_ => playlist);
                }
                return Observable.Return(playlist);
            }).Switch();
        }

        // Advertisement Detection ---------------------

        public DateTime AdvertisementLastPlayed {
            // The value is written with ToString and read with DateTime.Parse, both of which
            // depend on the current culture. A missing key gives DateTime.MinValue, which means no
            // ad has been played.
            get {
                var dateString = DeviceService.StringForKey("last_played_ad");
                if(dateString != null) {
                    return DateTime.Parse(dateString);
                } else {
                    return DateTime.MinValue;
                }
            }
            set {
                DeviceService.SetString("last_played_ad", value.ToString());
            }
        }

        // Offline Content --------------------- 

        public IObservable<bool> DownloadingContent() {
            // Throttle reports a value only after a second of quiet, so brief null gaps between
            // back-to-back downloads do not flip the result.
            return DownloadingStory.Select(story => story != null).Throttle(TimeSpan.FromSeconds(1));
        }
        /// <summary>
        /// Recomputed when the network status, the downloading story or the playlist changes. The
        /// checks run in order: an active download of this story (queued if offline), then a
        /// finished file in the audio folder, then membership in the queue.
        /// </summary>
        public IObservable<OfflineContentState> OfflineContentState(Story story, IObservable<Playlist> offlinePlaylist) {
            return DeviceService.NetworkStatus.CombineLatest(DownloadingStory, offlinePlaylist, (networkStatus, downloadingStory, playlistQueue) => {
                if(downloadingStory != null && downloadingStory.Id == story.Id) {
                    if(networkStatus == NetworkStatus.NotReachable) {
                        return TALDANIA.OfflineContentState.QueuedForDownload;
                    } else {
                        return TALDANIA.OfflineContentState.Downloading;
                    }
                } else {
                    if(FileStore.FileExists(GetStoryFilename(story), AUDIO_KIND)) {
                        return TALDANIA.OfflineContentState.Available;
                    } else {
                        if(playlistQueue.QueuedStories.Value.Contains(story)) {
                            return TALDANIA.OfflineContentState.QueuedForDownload;
                        } else {
                            return TALDANIA.OfflineContentState.Unavailable;
                        }
                    }
                } 
            });
        }

        /// <summary>
        /// Only the audio folder counts; a partial file in the staging folder does not make a story
        /// available.
        /// </summary>
        public bool IsAvailableOffline(Story story)
        {
            var filenameForStory = GetStoryFilename(story);
            if (FileStore.FileExists(filenameForStory, AUDIO_KIND))
                return true;
            return false;
        }

        public IObservable<string> UrlForStory(Story story) {
            // BaseAddress is formatted into the string, and every "v1/" is then removed. For
            // example, a base ending in api/v1/ with id 42 yields a string ending in
            // api/story_html?id=42.
            var urlString = string.Format("{0}story_html?id={1}", HttpClient.BaseAddress, story.Id).Replace("v1/", "");
            return Observable.Return(urlString);
        }

        public Audio PrimaryAudioForStory(Story story)
        {
            if (IsAvailableOffline(story)) {
                // The local file is given as an absolute file URI, which replaces the story's mp3
                // URL in a copy of its audio.
                var filepath = GetStoryAudioUrl(story);
                return story.PrimaryAudio.CopyReplacingMp3Url(filepath);    
            } else {
                return story.PrimaryAudio;
            }
        }

        // Cleanup

        private void CleanupDownloadQueue() {
            // The cleanup methods delete whole kind folders recursively and skip folders that do
            // not exist.
            var downloadingPath = FileStore.FilePathForKind(DOWNLOADING_KIND);
            if (System.IO.Directory.Exists(downloadingPath))
            {
                System.IO.Directory.Delete(downloadingPath, true);
            }
        }

        private void CleanupOfflineStoryContent() {
            var audioPath = FileStore.FilePathForKind(AUDIO_KIND);
            if (System.IO.Directory.Exists(audioPath))
            {
                System.IO.Directory.Delete(audioPath, true);
            }

            var progressPath = FileStore.FilePathForKind(STORY_PROGRESS_KIND);
            if (System.IO.Directory.Exists(progressPath))
            {
                System.IO.Directory.Delete(progressPath, true);
            }
        }

        private void CleanupPlaylistSyncing() {
            var playlistPath = FileStore.FilePathForKind(PLAYLIST_KIND);
            if (System.IO.Directory.Exists(playlistPath))
            {
                System.IO.Directory.Delete(playlistPath, true);
            }

            var syncronizingPath = FileStore.FilePathForKind(SYNCRONIZING_KIND);
            if (System.IO.Directory.Exists(syncronizingPath))
            {
                System.IO.Directory.Delete(syncronizingPath, true);
            }
        }

        /// <summary>
        /// Wipes staged downloads, saved audio, cached progress, saved playlists and pending sync
        /// events, in that order.
        /// </summary>
        public void RemoveAllOfflineContent() {
            CleanupDownloadQueue();
            CleanupOfflineStoryContent();
            CleanupPlaylistSyncing();
        }

        /// <summary>
        /// Clears leftover staging files, then sets up two subscriptions in one DisposeBag. The
        /// first deletes files for stories that leave the queue. The second downloads queued
        /// stories whenever the listener and the network allow it.
        /// </summary>
        public IDisposable SynchronizeOfflineContent(IObservable<Playlist> downloadQueue, IObservable<Listener> listener)
        {
            var subscriptions = new DisposeBag();

            CleanupDownloadQueue();

            // The closure captures and updates previous, so the first queue removes nothing. For
            // example, if previous is A, B, C and the current queue is B, C, D, then A's staged
            // and saved audio files are deleted.
            IList<Story> previous = new List<Story>();
            subscriptions.Add(downloadQueue
            .Throttle(TimeSpan.FromSeconds(5))
            .Select(current => {
                var currentQueue = current.QueuedStories.Value;
                var removed = previous.Except(currentQueue).ToList();
                previous = currentQueue.ToList();
                return removed;
            }).Subscribe(removed => {
                foreach (var story in removed)
                {
                    var filename = GetStoryFilename(story);
                    FileStore.DeleteFile(filename, DOWNLOADING_KIND);
                    FileStore.DeleteFile(filename, AUDIO_KIND);
                }
            }));

            // Takes the latest queue's story list once it has been quiet for 5 seconds and emits
            // its stories one by one; a newer list replaces the rest of the older one. Each story
            // is paired with one snapshot of DownloadingStory, and Concat runs the downloads one
            // after another.
            IObservable<bool> downloadOfflineContent = downloadQueue
            .Select(playlist => playlist.QueuedStories)
            .Switch()
            .Throttle(TimeSpan.FromSeconds(5))
            .Select(stories => stories.ToObservable())
            .Switch()
            .CombineLatest(DownloadingStory.Throttle(TimeSpan.FromSeconds(1)).Take(1), (story, downloadingStory) => {
                var filename = GetStoryFilename(story);
                // Already downloaded, so this story is skipped.
                if(FileStore.FileExists(filename, AUDIO_KIND)) {
                    return Observable.Empty<bool>();
                }
                // The same story is already being transferred into the staging folder, so no
                // second download starts.
                if (downloadingStory != null && downloadingStory.Id == story.Id && FileStore.FileExists(filename, DOWNLOADING_KIND))
                {
                    return Observable.Empty<bool>();
                }
                return DownloadStory(story);
            }).Concat();

			subscriptions.Add(
            listener.CombineLatest(DeviceService.NetworkStatus, (currentListener, networkStatus) => {
                if(currentListener != null) {
                    if(networkStatus == NetworkStatus.ReachableViaWiFiNetwork || 
                       (
                           networkStatus == NetworkStatus.ReachableViaCarrierDataNetwork && 
                           !currentListener.WifiDownloadsOnly
                       )
                      ) {
                        return downloadOfflineContent;
                    } else {
                        return Observable.Never<bool>();
                    }
                } else {
                    return Observable.Never<bool>();
                }
            }).Switch().Subscribe(_ => {
                // Each download result, success or failure, marks the service as idle.
                DownloadingStory.OnNext(null);
            }));

            return subscriptions;
        }

        /// <summary>
        /// First fetches the server's progress for the story and saves it locally so the offline
        /// copy has a starting position; only then is the audio transfer subscribed.
        /// </summary>
        private IObservable<bool> DownloadStory(Story story)
        {
            var filename = GetStoryFilename(story);
            var downloadPath = FileStore.FilePathForNameOfKind(filename, DOWNLOADING_KIND);

            // FromAsync delays the work until subscription, so each subscription starts a new
            // transfer.
            IObservable<bool> downloadObservable = Observable.FromAsync(() => {
                Console.WriteLine(string.Format("Downloading story: {0}", downloadPath));
                FileStore.CreatePath(FileStore.FilePathForKind(DOWNLOADING_KIND));
                // A WebClient handles a single transfer and stays busy until a cancel completes,
                // so a busy one is cancelled and a new one takes the new file.
                if (WebClient.IsBusy) {
                    WebClient.CancelAsync();
                    WebClient = new WebClient();
                }
                // Any stale partial file is removed before the story is marked as downloading.
                FileStore.DeleteFile(filename, DOWNLOADING_KIND);
                DownloadingStory.OnNext(story);
                // The transfer writes into the staging folder, so a half-written file never
                // appears in the audio folder that availability checks read.
                return WebClient.DownloadFileTaskAsync(story.PrimaryAudio.Mp3Url, downloadPath);
            }).Select((unit) => {
                FileStore.CreatePath(FileStore.FilePathForKind(AUDIO_KIND));
                // File.Move throws if the destination exists, so any older audio copy is deleted
                // first.
                FileStore.DeleteFile(filename, AUDIO_KIND);
                FileStore.MoveFile(filename, DOWNLOADING_KIND, AUDIO_KIND);
                FileStore.DeleteFile(filename, DOWNLOADING_KIND);
                return true;
            }).Catch((Exception ex) => {
                Console.WriteLine(string.Format("Download Exception: {0}", ex.Message));
                FileStore.DeleteFile(filename, DOWNLOADING_KIND);
                return Observable.Return(false);
            });

            var progressFilename = GetStoryProgressFilename(story.Id);
            return AccountService.StoryProgress(story.Id).Select(storyProgress => {
                FileStore.DeleteFile(progressFilename, STORY_PROGRESS_KIND);
                FileStore.SaveToFile(progressFilename, STORY_PROGRESS_KIND, storyProgress.ToJson());
                return downloadObservable;
            }).Switch();
        }

        /// <summary>
        /// Audio is saved as id.mp3 and progress as id.json in separate kind folders; for example,
        /// story 42 uses 42.mp3 and 42.json.
        /// </summary>
        private static string GetStoryFilename(Story story) {
            return string.Format("{0}.mp3", story.Id);
        }

        private static string GetStoryProgressFilename(int storyId) {
            return string.Format("{0}.json", storyId);
        }

        private string GetStoryAudioUrl(Story story)
        {
            var filename = GetStoryFilename(story);
            var filepathForName = FileStore.FilePathForNameOfKind(filename, AUDIO_KIND);
            Uri uri = new Uri(filepathForName);
            return uri.AbsoluteUri;
        }

        // Story Progress -------------------

        public IObservable<StoryProgress> StoryProgress(int storyId) {
            // Online, the server is asked; offline, the cache is used. Take(1) answers once, based
            // on the status at subscription time.
            return DeviceService.NetworkStatus.Select(status => {
                if(status != NetworkStatus.NotReachable) {
                    return AccountService.StoryProgress(storyId);
                } else {
                    return Observable.Return(CachedStoryProgress(storyId));
                }
            }).Switch().Take(1);
        }

        /// <summary>
        /// With no cached file, progress starts at zero for this story.
        /// </summary>
        private StoryProgress CachedStoryProgress(int storyId) {
            var filename = GetStoryProgressFilename(storyId);
            if(FileStore.FileExists(filename, STORY_PROGRESS_KIND)) {
                JsonObject json = JsonValue.Parse(FileStore.ContentsOfFile(filename, STORY_PROGRESS_KIND)) as JsonObject;
                return TALDANIA.StoryProgress.FromJson(json);
            } else {
                return new StoryProgress { StoryId = storyId, CurrentProgress = 0 };
            }
        }

        /// <summary>
        /// Reads, changes and rewrites the cached record, so only CurrentProgress changes and
        /// fields such as FurthestProgress are kept. It always returns true.
        /// </summary>
        private bool CacheStoryProgress(int storyId, float progress) {
            var updatedProgress = CachedStoryProgress(storyId);
            updatedProgress.CurrentProgress = progress;
            var filename = GetStoryProgressFilename(storyId);
            FileStore.DeleteFile(filename, STORY_PROGRESS_KIND);
            var contents = updatedProgress.ToJson().ToString();
            FileStore.SaveToFile(filename, STORY_PROGRESS_KIND, contents);
            return true;
        }

        public IObservable<bool> UpdateStoryProgress(int storyId, float position) {
            var filename = GetStoryProgressFilename(storyId);
            // A cache that already exists, as it does for downloaded stories, is updated even when
            // online, so the offline copy stays current.
            if(FileStore.FileExists(filename, STORY_PROGRESS_KIND)) {
                CacheStoryProgress(storyId, position);
            }
            return DeviceService.NetworkStatus.Select(status => {
                if(status != NetworkStatus.NotReachable) {
                    return AccountService.UpdateStoryProgress(storyId, position);
                } else {
                    // Offline, the cache is written whether or not it existed, which creates it if
                    // needed.
                    return Observable.Return(CacheStoryProgress(storyId, position));
                }
            }).Switch().Take(1);
        }

        // Cached Playlist Events
        private static string GetPlaylistEventsFilename(string playlistName)
        {
            return string.Format("{0}.json", playlistName);
        }

        /// <summary>
        /// Appends the new events to the ones already stored and rewrites the file. Each event is
        /// first turned into its own JSON string, and the list of strings is then serialized, so
        /// the file holds a JSON array of strings.
        /// </summary>
        private void CachePlaylistEvents(string playlistName, IList<PlaylistEvent> playlistEvents) {
            var currentStoredEvents = CachedPlaylistEvents(playlistName);
            currentStoredEvents = currentStoredEvents.Concat(playlistEvents).ToList();
            var playlistEventJsons = new List<string>();
            foreach(var playlistEvent in currentStoredEvents) {
                playlistEventJsons.Add(playlistEvent.ToJson());
            }
            var playlistJson = Newtonsoft.Json.JsonConvert.SerializeObject(playlistEventJsons);
			var filename = GetPlaylistEventsFilename(playlistName);
            FileStore.DeleteFile(filename, SYNCRONIZING_KIND);
            FileStore.SaveToFile(filename, SYNCRONIZING_KIND, playlistJson);
        }

        private IList<PlaylistEvent> CachedPlaylistEvents(string playlistName)
        {
            var filename = GetPlaylistEventsFilename(playlistName);
            IList<PlaylistEvent> result = new List<PlaylistEvent>();

            if (FileStore.FileExists(filename, SYNCRONIZING_KIND))
            {
                // Each array element is a string holding one event's JSON, so it is parsed a
                // second time. The restored events carry only action, position and story id.
                JsonArray eventsJson = JsonValue.Parse(FileStore.ContentsOfFile(filename, SYNCRONIZING_KIND)) as JsonArray;
                foreach (JsonValue value in eventsJson)
                {
                    JsonObject eventJson = JsonValue.Parse((string)value) as JsonObject;
                    var playlistEvent = PlaylistEvent.FromJson(eventJson);
                    result.Add(playlistEvent);
                }
            }

            return result;
        }
    }
}
