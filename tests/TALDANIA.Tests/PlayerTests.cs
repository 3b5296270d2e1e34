/*
 * Exercises the player view model with the mini player, the expanded player and the My Queue
 * screen. The tests mix direct calls on App.Locator services with taps on App.Device. Get blocks
 * for the first value an observable gives and underlies every helper. StoryOf loads a story,
 * Queue() and History() read the listener's playlists, and Queue(ids) and ClearQueue change the
 * listening playlist and then wait until the listener shows the change. Most tests start at Home
 * with an empty queue and end with Done, so each one leaves the queue empty and nothing playing
 * for the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid;
using TALDANIA.Droid.Activities;
using Xunit;

namespace TALDANIA.Tests
{
    /// <summary>The player, the mini player and My Queue (listening, favourites, history).</summary>
    public class PlayerTests
    {
        static TALDANIA.ViewModel.PlayerViewModel Player => App.Locator.Player;

        /// <summary>
        /// Subscribes for one value and polls until it arrives; done is kept apart from value since
        /// default(T) can be a real value.
        /// </summary>
        static T Get<T>(IObservable<T> source)
        {
            var done = false;
            var value = default(T);
            using (source.Take(1).Subscribe(v => { value = v; done = true; }))
                App.Until(() => done);
            return value;
        }

        static Story StoryOf(int id) => Get(App.Locator.StoryService.Story(id));

        /// <summary>
        /// Reads QueuedStories.Value of the first playlist given: a snapshot at that moment.
        /// </summary>
        static int[] Ids(IObservable<Playlist> playlist) => Get(playlist).QueuedStories.Value.Select(story => story.Id).ToArray();

        static int[] Queue() => Ids(App.Locator.Listener.Listening);

        static int[] History() => Ids(App.Locator.Listener.History);

        /// <summary>
        /// Adds the stories one by one, then waits until the queue equals ids in that order, so the
        /// queue must start empty.
        /// </summary>
        static void Queue(params int[] ids)
        {
            foreach (var id in ids)
                Get(Get(App.Locator.Listening.Playlist).AddStory(StoryOf(id)));
            App.Until(() => Queue().SequenceEqual(ids));
        }

        static void ClearQueue()
        {
            Get(Get(App.Locator.Listening.Playlist).RemoveAllStories());
            App.Until(() => Queue().Length == 0);
        }

        /// <summary>Plays the story through the player (after any pre-roll ad) and waits until its audio runs.</summary>
        static void Play(Story story)
        {
            // PlayStory may begin with an ad, so the wait needs the story, no ad and loaded audio,
            // and it allows longer than usual.
            Player.PlayStory(story);
            App.Until(() => Player.PlayingStory.Value?.Id == story.Id && Player.PlayingAd.Value == null
                && Player.PlayingAudio.Value != null, 40);
        }

        /// <summary>
        /// n picks one of several views sharing the id.
        /// </summary>
        static string Text(string id, int n = 0) => App.Device.Find<TextView>(id, n).Text;

        /// <summary>Back to Home with the queue empty and nothing playing.</summary>
        static void Done()
        {
            ClearQueue();
            Player.Pause();
            App.Home();
        }

        [Fact]
        public void PlayingFromNewsShowsInMiniPlayerAndQueueAndSkipPlaysTheNext()
        {
            var device = App.Device;
            App.Home();
            ClearQueue();
            // Queueing and clearing another story gives each row its queue state once more.
            Queue(119);
            ClearQueue();
            App.Until(() => device.Count("story_toggleQueue") > 2);
            // Index 2 is tapped so the queued story is not the one played from index 0 below; the
            // NotEqual check depends on this.
            device.Tap("story_toggleQueue", 2);
            App.Until(() => Queue().Length == 1);
            // Screen gives a text dump, one line per element, and exactly one snackbar line must
            // be present.
            Assert.Equal("snackbar: \"Story added to queue\"", device.Screen().Split('\n').Single(line => line.StartsWith("snackbar")));
            var next = Queue()[0];

            device.Tap("story_play", 0);
            App.Until(() => Player.PlayingStory.Value != null && Player.PlayingAd.Value == null, 40);
            var playing = Player.PlayingStory.Value;
            Assert.NotEqual(next, playing.Id);
            App.Home();
            Assert.Equal(playing.Title, Text("storytitle_text"));
            Assert.Equal(playing.Organization.Name.ToUpper(), Text("category_title"));
            // The bar runs from 0 to 1000, and a value strictly inside shows the story is partly
            // played.
            App.Until(() => device.Find<ProgressBar>("mprogress").Progress is > 0 and < 1000, 5);

            device.Tap("toolbar_my_queue");
            Assert.IsType<MyQueueActivity>(device.TopActivity);
            Assert.Equal(playing.Title, Text("currentStoryTitleText"));
            Assert.Equal(string.Join(", ", playing.Authors.Select(author => author.Name)), Text("currentStoryAuthorsText"));
            // My Queue lists only the one queued story.
            Assert.Equal(1, device.Count("story_headline_small"));
            var elapsed = Text("expandInfoCurrent");
            // The elapsed label has to change while playing, proving it is updated.
            App.Until(() => Text("expandInfoCurrent") != elapsed, 5);

            device.Tap("Skip");
            // Skip moves on to the queued story.
            App.Until(() => Player.PlayingStory.Value?.Id == next && Player.PlayingAd.Value == null, 40);
            App.Until(() => Text("currentStoryTitleText") == Player.PlayingStory.Value.Title, 5);
            // History takes the new story on a later turn of the main looper.
            App.Until(() => History().Take(2).SequenceEqual(new[] { next, playing.Id }), 5);

            device.Tap("expandInfoPlaypauseButton");
            // The tap pauses, and the icon turns back to play.
            App.Until(() => device.Find<ImageButton>("expandInfoPlaypauseButton").ImageResource == Resource.Drawable.play_button);
            Done();
        }

        [Fact]
        public void EndedStoriesLeaveTheQueueAndTheLastStopsAtTheStartEachOnceInHistory()
        {
            App.Home();
            ClearQueue();
            // History changes on the main thread, as My Queue's own events do: from a backend
            // answer's thread the two could lock each other.
            var threads = new List<int>();
            // Each history event records its thread; all of them must match the test's thread at
            // the end.
            using var historyEvents = App.Locator.Listener.HistoryEvents.Subscribe(_ => threads.Add(Environment.CurrentManagedThreadId));
            Queue(102, 103);
            Play(StoryOf(102));
            Assert.Equal(102, History()[0]);

            Player.NextStory();
            App.Until(() => Player.PlayingStory.Value?.Id == 103 && Player.PlayingAd.Value == null, 40);
            // 102 left the queue when play moved on from it.
            Assert.Equal(new[] { 103 }, Queue());

            Player.NextStory();
            // Moving on from the last story empties the queue and stops playing instead of
            // starting another story.
            App.Until(() => Queue().Length == 0 && !Get(Player.IsPlaying));
            // The position rewinds to 0 while 103 stays the playing story.
            App.Until(() => Player.CurrentPosition.Value == 0);
            Assert.Equal(103, Player.PlayingStory.Value.Id);

            Play(StoryOf(102));
            var history = History();
            Assert.Equal(new[] { 102, 103 }, history.Take(2));
            // Playing 102 again moves it to the front instead of adding a second entry.
            Assert.Single(history, id => id == 102);
            Assert.NotEmpty(threads);
            Assert.All(threads, id => Assert.Equal(Environment.CurrentManagedThreadId, id));
            Done();
        }

        [Fact]
        public void PausingSavesProgressAndPlayingAgainResumesUnlessNearlyDone()
        {
            var device = App.Device;
            App.Home();
            var story = StoryOf(104);
            Play(story);
            App.Home();
            App.Until(() => Player.CurrentPosition.Value > 0.2, 15);
            // On a phone whose language writes a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            device.Tap("mplaypause_button");
            var paused = Player.CurrentPosition.Value;
            // The saved progress must match the paused position within 0.01; the culture is
            // restored straight after, so later tests keep theirs.
            App.Until(() => Math.Abs(Get(App.Locator.AccountService.StoryProgress(story.Id)).CurrentProgress - paused) < 0.01);
            CultureInfo.CurrentCulture = culture;

            Play(StoryOf(105));
            Play(story);
            // Playing again resumes at the saved point, allowing 0.01 below it.
            Assert.InRange(Player.CurrentPosition.Value, paused - 0.01, 1);

            Play(StoryOf(105));
            // At 0.97 the story counts as nearly done, so the next play starts near the beginning,
            // below 0.2.
            Get(App.Locator.AccountService.UpdateStoryProgress(story.Id, 0.97f));
            Play(story);
            Assert.InRange(Player.CurrentPosition.Value, 0, 0.2);
            Done();
        }

        [Fact]
        public void DraggingTheScrubberSeeksAStoryButNotTheLiveStream()
        {
            var device = App.Device;
            App.Home();
            Play(StoryOf(106));
            App.Home();
            device.Tap("expandplayer_button");
            var bar = device.Find<ProgressBar>("expandInfoProgress");
            // The drag is placed at 80% of the screen width in pixels, and any position past 0.75
            // is accepted.
            var width = bar.Context.Resources.DisplayMetrics.WidthPixels;

            // While a story plays, the bar takes the touch.
            Assert.True(bar.DispatchTouch(new MotionEvent(MotionEventActions.Down, 0, 0)));
            bar.DragListener.OnDrag(bar, new DragEvent(DragAction.Location, width * 0.8f));
            bar.DragListener.OnDrag(bar, new DragEvent(DragAction.Ended, width * 0.8f));
            App.Until(() => Player.CurrentPosition.Value > 0.75, 5);

            device.Tap("my_queue_toolbar_listen_live_button");
            App.Until(() => Player.PlayingChannel.Value && Player.PlayingAd.Value == null, 40);
            // On the live stream the bar refuses the touch and stays full at 1000.
            Assert.False(bar.DispatchTouch(new MotionEvent(MotionEventActions.Down, 0, 0)));
            Assert.Equal(1000, bar.Progress);
            App.Home();
        }

        /// <summary>The player's handler threads alive in this process, by the names the system lists.</summary>
        static int ExoThreads() => Directory.GetDirectories("/proc/self/task").Count(task => {
            try { return File.ReadAllText(task + "/comm") == "exoThread\n"; } catch (IOException) { return false; }
        });

        [Fact]
        public void MiniPlayerResumesTheLiveStreamAfterOneAdAndOnlyTheStreamKeepsAThread()
        {
            var device = App.Device;
            App.Home();
            // No ad at the start, so the impression counted below comes only from the later tap.
            Player.PlayChannel(prerollAd: false);
            App.Until(() => Get(Player.IsPlaying));
            // Home stops and starts again under the queue screen.
            device.Tap("expandplayer_button");
            App.Home();
            device.Tap("mplaypause_button");
            App.Until(() => !Get(Player.IsPlaying));

            // One tap asks for one pre-roll ad.
            int Impressions() => App.Backend.TrackingHits.Count(url => url.Contains("ev=impression"));
            var impressions = Impressions();
            device.Tap("mplaypause_button");
            App.Until(() => Player.PlayingAd.Value != null);
            App.Home();
            // Once the ad ends, the stream itself plays again.
            App.Until(() => Player.PlayingChannel.Value && Get(Player.IsPlaying));
            Assert.Equal(impressions + 1, Impressions());
            // Each audio played had its own handler thread; only the stream's is left.
            App.Until(() => ExoThreads() == 1, 5);
        }

        [Fact]
        public void RemoveTakesOneStoryAndClearQueueClearsOnlyOnce()
        {
            var device = App.Device;
            App.Home();
            ClearQueue();
            Queue(107, 108, 109);
            device.Tap("toolbar_my_queue");
            App.Until(() => device.Count("story_headline_small") == 3);

            // Index 1 is the middle row, so 108 is removed.
            device.Tap("story_toggleQueue", 1);
            App.Until(() => Queue().SequenceEqual(new[] { 107, 109 }) && device.Count("story_headline_small") == 2);

            device.Tap("clearQueueButton");
            App.Until(() => Queue().Length == 0 && device.Count("story_headline_small") == 0);
            Get(Get(App.Locator.Listening.Playlist).AddStory(StoryOf(110)));
            // The fixed wait gives a repeated clear time to act; the new story must survive it.
            device.Wait(TimeSpan.FromSeconds(1));
            Assert.Equal(new[] { 110 }, Queue());
            Assert.Equal(1, device.Count("story_headline_small"));
            Done();
        }

        [Fact]
        public void ARowMovedToAnotherStoryWhileAnAdPlaysShowsItsPlayButton()
        {
            var device = App.Device;
            App.Home();
            ClearQueue();
            Queue(107, 109, 108);
            device.Tap("toolbar_my_queue");
            App.Until(() => device.Count("story_headline_small") == 3);
            // 109 plays after an ad; removing 107 meanwhile moves the row that showed 109 to 108.
            device.Tap("story_play", 1);
            device.Tap("story_toggleQueue", 0);
            App.Until(() => Queue().SequenceEqual(new[] { 109, 108 }) && device.Count("story_headline_small") == 2);
            // Both remaining rows still show a play button.
            Assert.Equal(2, device.Count("story_play"));
            // The ad may answer late: Home waits it out only once it has begun.
            App.Until(() => Player.PlayingAd.Value != null || Player.PlayingStory.Value?.Id == 109);
            App.Home();   // waits out the ad before Done pauses the player
            Done();
        }

        [Fact]
        public void FavouriteToggleListsTheStoryAndClearHistoryEmptiesIt()
        {
            var device = App.Device;
            App.Home();
            var story = StoryOf(111);
            Play(story);
            App.Home();
            device.Tap("mplaypause_button");
            device.Tap("expandplayer_button");

            device.Tap("expandInfoFavButton");
            // The red heart confirms the favourite before the list is read.
            App.Until(() => device.Find<ImageButton>("expandInfoFavButton").ImageResource == Resource.Drawable.red_heart);
            Assert.Contains(story.Id, Ids(App.Locator.Listener.Favorites));
            device.Tap("Favorites");
            App.Until(() => device.Count("story_headline_small") > 0);
            // The Favorites tab is searched by teaser title, the text its rows show.
            Assert.Contains(story.TeaserTitle, Enumerable.Range(0, device.Count("story_headline_small")).Select(n => Text("story_headline_small", n)));
            device.Tap("Listening");
            device.Tap("expandInfoFavButton");
            App.Until(() => device.Find<ImageButton>("expandInfoFavButton").ImageResource == Resource.Drawable.normal_heart);
            Assert.DoesNotContain(story.Id, Ids(App.Locator.Listener.Favorites));

            device.Tap("History");
            App.Until(() => device.Count("story_headline_small") > 0);
            device.Tap("clearHistory");
            // The rows go as soon as the button is tapped; only the backend history is waited for.
            Assert.Equal(0, device.Count("story_headline_small"));
            App.Until(() => History().Length == 0);
            Done();
        }
    }
}
