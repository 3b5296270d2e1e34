/*
 * Tests the offline content service for a signed-in listener. The features covered are downloading
 * queued audio and playing it from its file with no network, holding playlist events made offline
 * and sending them in order once the network is back, and keeping story progress locally. Each
 * test signs in through the profile screen and signs out in a finally block. Signing out turns
 * wifi back on first, so network state and account data do not carry over to other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Android.App;
using Android.Widget;
using TALDANIA.Droid;
using Xunit;

namespace TALDANIA.Tests
{
    public class OfflineTests
    {
        // The featured story at the top of News (12 s of audio).
        const int Featured = 101;

        /// <summary>
        /// A story's downloaded audio lives at audio/&lt;id&gt;.mp3 under the app's files
        /// directory; the tests check this path exists and compare the player's URL with it as a
        /// file URI.
        /// </summary>
        static string AudioFile(int storyId) => Path.Combine(Platform.FilesDirectory, "audio", storyId + ".mp3");

        static void SignIn()
        {
            App.Device.Tap("navigation_profile");
            App.Device.Tap("loginBtnProfileFrag");
            App.Device.Type("email_phone_field", "listener@example.com");
            App.Device.Type("password_field", "secret");
            App.Device.Tap("sign_in_button");
            // Sign-in is taken as done once Home is on top and the listener has a value.
            App.Until(() => App.Device.TopActivity is HomeContentActivity && App.Locator.Listener.Listener.Value != null);
        }

        static void SignOut()
        {
            // Wifi comes back before signing out, as a test may have left the device offline.
            App.Device.SetNetwork("wifi");
            App.Locator.Account.SignOut().Wait();
            App.Home();
        }

        static bool Shows(string idName, string text) =>
            Enumerable.Range(0, App.Device.Count(idName)).Any(n => (App.Device.Find(idName, n) as TextView)?.Text == text);

        [Fact]
        public void QueuedStoryDownloadsAndPlaysFromItsFileOffline()
        {
            App.Home();
            SignIn();
            try
            {
                App.Device.Tap("navigation_news");
                App.Until(() => App.Device.Find("story_toggleQueue") != null);
                App.Device.Tap("story_toggleQueue");
                // The download label is polled because the file takes a while to arrive.
                App.Until(() => Shows("story_download", "DOWNLOADED"), 30);
                Assert.True(File.Exists(AudioFile(Featured)));

                App.Device.SetNetwork("none");
                App.Device.Tap("story_play");
                // With no network, the player must pick the local file: its audio URL has to equal
                // the file's absolute URI.
                App.Until(() => App.Locator.Player.PlayingStory.Value?.Id == Featured
                    && App.Locator.Player.PlayingAudio.Value?.Mp3Url == new Uri(AudioFile(Featured)).AbsoluteUri, 30);
                // A position above zero shows the audio really ran from the file, not only that it
                // was chosen.
                App.Until(() => App.Locator.Player.CurrentPosition.Value > 0, 10);
                App.Locator.Player.Pause();
            }
            finally
            {
                SignOut();
            }
            // Signing out (a change of account) removes every downloaded file.
            Assert.False(File.Exists(AudioFile(Featured)));
        }

        [Fact]
        public void PlaylistEventsMadeOfflineAreSentInOrderOnceTheNetworkReturns()
        {
            App.Home();
            SignIn();
            var service = App.Locator.OfflineContentService;
            // events feeds the service by hand, and fetched receives each playlist the service
            // reads back, which Ids then reports.
            var events = new Subject<PlaylistEvent>();
            var fetched = new BehaviorSubject<Playlist>(null);
            // null until the service pushes a playlist; the test sets fetched back to null so the
            // next non-null value can only come from a new sync.
            int[] Ids() => fetched.Value?.QueuedStories.Value.Select(story => story.Id).ToArray();
            try
            {
                // Disposing the returned handle ends the sync before signing out.
                using (service.SynchronizePlaylist("favorites", events, fetched, 1))
                {
                    App.Until(() => Ids() != null);
                    Assert.Empty(Ids());
                    fetched.OnNext(null);

                    App.Device.SetNetwork("none");
                    events.OnNext(new PlaylistEvent { EventAction = "add", StoryId = 102, Position = 0 });
                    events.OnNext(new PlaylistEvent { EventAction = "add", StoryId = 103, Position = 0 });
                    App.Device.Wait(TimeSpan.FromSeconds(2));
                    // Still null after two seconds offline, so the adds were held back.
                    Assert.Null(Ids());

                    App.Device.SetNetwork("wifi");
                    // Sent after the cached adds, the move puts 102 first; sent before them it would be skipped.
                    events.OnNext(new PlaylistEvent { EventAction = "move", StoryId = 102, Position = 0 });
                    App.Until(() => Ids() != null);
                    Assert.Equal(new[] { 102, 103 }, Ids());

                    events.OnNext(new PlaylistEvent { EventAction = "remove", StoryId = 102 });
                    events.OnNext(new PlaylistEvent { EventAction = "remove", StoryId = 103 });
                    App.Until(() => Ids()?.Length == 0);

                    // The network drops before the app hears of it, so a batch fails to go out; it is
                    // kept and sent ahead of the next one.
                    fetched.OnNext(null);
                    Platform.SetNetwork(Platform.Network.None);
                    events.OnNext(new PlaylistEvent { EventAction = "add", StoryId = 104, Position = 0 });
                    Thread.Sleep(2500);
                    App.Device.SetNetwork("wifi");
                    events.OnNext(new PlaylistEvent { EventAction = "add", StoryId = 105, Position = 0 });
                    App.Until(() => Ids() != null);
                    // Both stories went in at position 0, 104 first, so 105 leads only if the kept
                    // batch was sent before the new one.
                    Assert.Equal(new[] { 105, 104 }, Ids());
                    events.OnNext(new PlaylistEvent { EventAction = "remove", StoryId = 104 });
                    events.OnNext(new PlaylistEvent { EventAction = "remove", StoryId = 105 });
                    App.Until(() => Ids()?.Length == 0);
                }
            }
            finally
            {
                SignOut();
            }
        }

        [Fact]
        public void OfflineProgressIsSavedToAndReadFromTheLocalFile()
        {
            App.Home();
            SignIn();
            var service = App.Locator.OfflineContentService;
            try
            {
                App.Device.SetNetwork("none");
                // Wait gives the operation's single result; true means the progress was stored
                // with no network.
                Assert.True(service.UpdateStoryProgress(104, 0.4f).Wait());
                // Offline, progress is read back from the local file the update just wrote.
                Assert.Equal(0.4f, service.StoryProgress(104).Wait().CurrentProgress);

                // Online, progress is the backend's, which the offline update never reached.
                App.Device.SetNetwork("wifi");
                Assert.Equal(0f, service.StoryProgress(104).Wait().CurrentProgress);
            }
            finally
            {
                SignOut();
            }
        }
    }
}
