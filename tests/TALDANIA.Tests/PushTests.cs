/*
 * These tests drive the Android app end to end through a simulated device and platform. They push
 * remote messages and tap the notifications those raise, launch activities with intents, and steer
 * the audio player through its media session, its notification buttons and system broadcasts. Each
 * test begins with App.Home(), and most end with it so the next test starts from the home screen;
 * player tests end through StopAndGoHome so playback does not carry over. Shared platform lists,
 * Platform.Notifications and FirebaseAnalytics.Logged, are read under their own lock, and
 * analytics checks look only at entries logged after a mark taken before the action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android.Views;
using Android.Widget;
using Firebase.Analytics;
using Firebase.Messaging;
using TALDANIA.Api;
using TALDANIA.Droid;
using TALDANIA.Droid.Activities;
using Xunit;

namespace TALDANIA.Tests
{
    public class PushTests
    {
        /// <summary>
        /// Expression-bodied, so every access loads and parses the JSON file beside the test
        /// assembly again rather than sharing one instance.
        /// </summary>
        static Catalogue Catalogue => Catalogue.Load(Path.Combine(AppContext.BaseDirectory, "catalogue.json"));

        static KeyValuePair<int, Notification>[] Notifications()
        {
            // Copies the shared notification map under its lock, so the LINQ queries callers run
            // afterwards cannot race with the app adding or cancelling notifications; each pair is
            // notification id and notification.
            lock (Platform.Notifications) return Platform.Notifications.ToArray();
        }

        /// <summary>Taps the app's pushed notification with that text, as the shade shows it, by its title.</summary>
        static void TapPushed(string text)
        {
            var pushed = Notifications().Where(n => n.Value.Title == "TALDANIA").ToList();
            // The position is counted only among notifications titled with the app's name, because
            // the tap selects the index-th shade entry with that title. For example, with two such
            // notifications and the wanted one second, index is 1. This relies on the shade
            // listing them in snapshot order.
            var index = pushed.FindIndex(n => n.Value.Text == text);
            Assert.True(index >= 0, "no notification with " + text);
            App.Device.Tap("TALDANIA", index);
        }

        [Fact]
        public void PushedStoryOpensItsPageAndRemovesTheNotification()
        {
            App.Home();
            // First throws if the catalogue has no story 101.
            var story = Catalogue.Stories.First(s => s.Id == 101);

            App.Device.Push("101", "Breaking: transit");
            Assert.Contains(Notifications(), n => n.Value.Text == "Breaking: transit");

            TapPushed("Breaking: transit");
            // The Count check comes first so Find is never called while no headline view exists
            // yet.
            App.Until(() => App.Device.Count("story_headline") > 0 && App.Device.Find<TextView>("story_headline").Text == story.Title);
            Assert.IsType<HomeContentActivity>(App.Device.TopActivity);
            // Opening the story must also remove its notification from the platform.
            Assert.DoesNotContain(Notifications(), n => n.Value.Text == "Breaking: transit");
            // Coming back from another screen keeps the tab the user went to.
            App.Device.Tap("navigation_podcasts");
            App.Device.Tap("toolbar_my_queue");
            App.Device.Back();
            Assert.Equal("Podcasts", App.Device.Find<TextView>("toolbar_text_view").Text);

            App.Home();
        }

        [Fact]
        public void MessageWithoutStoryOpensHomeAndTakesItsTextFromMessage()
        {
            App.Home();
            // Counts the home activities already open so the assert below can require that exactly
            // one new one was created.
            var homes = Platform.Activities.Count(a => a is HomeContentActivity);

            // The message carries only "message" and no story id, so tapping it leads to the home
            // screen instead of a story page.
            App.Device.Push(new RemoteMessage(new Dictionary<string, string> { ["message"] = "Pledge drive today" }));
            TapPushed("Pledge drive today");

            Assert.Equal(homes + 1, Platform.Activities.Count(a => a is HomeContentActivity));
            App.Until(() => App.Device.Count("story_headline_small") > 0);
            Assert.Equal("News", App.Device.Find<TextView>("toolbar_text_view").Text);

            App.Home();
            // Cancelled so it cannot match in later tests; Single also fails if two notifications
            // carry this text.
            Platform.CancelNotification(Notifications().Single(n => n.Value.Text == "Pledge drive today").Key);

            // With no text at all the notification still shows, with the app's name alone.
            App.Device.Push(new RemoteMessage(new Dictionary<string, string> { ["story_id"] = "103" }));
            // A message holding only a story id yields a notification with null text; Single
            // requires exactly one such entry before it is cancelled.
            Platform.CancelNotification(Notifications().Single(n => n.Value.Title == "TALDANIA" && n.Value.Text == null).Key);
        }

        [Fact]
        public void LaunchFromNotificationClearsNotificationsAndPassesTheStoryOn()
        {
            App.Home();
            App.Device.Push("102", "Launch me");
            var story = Catalogue.Stories.First(s => s.Id == 102);

            var intent = new Intent(App.Device.Application, typeof(SplashActivity));
            intent.PutExtra(Intent.ExtraText, "102");
            // Records how many events are logged before the launch, so only events logged after it
            // are counted below.
            int mark; lock (FirebaseAnalytics.Logged) mark = FirebaseAnalytics.Logged.Count;
            App.Device.Launch(intent);
            // Launching the splash activity from the intent clears every notification with the
            // app's title, including the one pushed above.
            Assert.DoesNotContain(Notifications(), n => n.Value.Title == "TALDANIA");
            App.Until(() => App.Device.TopActivity is HomeContentActivity && App.Device.Count("story_headline") > 0
                && App.Device.Find<TextView>("story_headline").Text == story.Title);
            // The story page opened once.
            App.Device.Wait(TimeSpan.FromSeconds(1));
            // The one-second wait gives a second opening time to log; exactly one "view_item"
            // after the mark means the story page opened once.
            lock (FirebaseAnalytics.Logged) Assert.Single(FirebaseAnalytics.Logged.Skip(mark), e => e.Name == "view_item");

            App.Home();
        }

        [Fact]
        public void NewTokenReachesTheBackendOnceAPushOptionIsOn()
        {
            App.Home();
            // The phone gave the app its token at start.
            var token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            // Take(1).Wait() blocks for the first token emitted, which must match the token the
            // phone already handed out.
            Assert.Equal(token, App.Locator.DeviceService.RegisterForNotifications().Take(1).Wait());
            // While every push option is off, the backend has no record of the token.
            Assert.False(App.Backend.Store.DeviceTokens.ContainsKey(token));

            App.Device.Tap("navigation_profile");
            App.Device.Tap("PREFERENCES");
            var breaking = App.Device.Find<Switch>("switchButton", 0);
            Assert.False(breaking.Checked);
            App.Device.Tap("switchButton", 0);
            App.Until(() => App.Backend.Store.DeviceTokens.ContainsKey(token));
            // The backend stores the token against a value that starts with the listener's id
            // followed by ":android:".
            Assert.StartsWith(App.Locator.Listener.Listener.Value.Id + ":android:", App.Backend.Store.DeviceTokens[token]);

            App.Device.Tap("switchButton", 0);
            // Switching the option back off restores the preference for later tests.
            App.Until(() => !App.Locator.Listener.PushBreakingNews);
            App.Device.Tap("navigation_news");
        }

        static MediaSessionCompat Session => MediaSessionCompat.Current;

        /// <summary>
        /// Blocks for the player's current IsPlaying value.
        /// </summary>
        static bool Playing => App.Locator.Player.IsPlaying.Take(1).Wait();

        static void Broadcast(Intent intent)
        {
            Platform.SendBroadcast(intent);
            // Pumping lets the app handle the broadcast before the caller checks state.
            App.Device.Pump();
        }

        static Intent MediaButton(Keycode key)
        {
            var intent = new Intent(Intent.ActionMediaButton);
            // Only a key-down event is sent; no key-up follows.
            intent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(KeyEventActions.Down, key));
            return intent;
        }

        /// <summary>Plays the n-th story from News and waits past its pre-roll ad.</summary>
        static Story PlayNewsStory(int n)
        {
            var player = App.Locator.Player;
            App.Device.Tap("navigation_news");
            // Count must exceed n so that the zero-based index n exists.
            App.Until(() => App.Device.Count("story_play") > n);
            // The previous story id stops the wait from passing on a story that was already
            // playing.
            var before = player.PlayingStory.Value?.Id;
            App.Device.Tap("story_play", n);
            App.Until(() => player.PlayingStory.Value != null && player.PlayingStory.Value.Id != before
                && player.PlayingAd.Value == null && Playing, 40);
            return player.PlayingStory.Value;
        }

        static void StopAndGoHome()
        {
            App.Locator.Player.Pause();
            App.Until(() => !Playing);
            App.Home();
        }

        [Fact]
        public void MediaSessionFollowsThePlayerAndControlsIt()
        {
            App.Home();
            var player = App.Locator.Player;
            var story = PlayNewsStory(0);
            var data = Catalogue.Stories.First(s => s.Id == story.Id);

            var metadata = Session.Controller.Metadata;
            Assert.Equal(data.Title, metadata.Description.Title);
            Assert.Equal(string.Join(", ", story.Authors.Select(a => a.Name)), metadata.Description.Subtitle);
            Assert.NotNull(metadata.Description.IconBitmap);
            // The catalogue gives seconds and the metadata milliseconds, so 180 s must read as
            // 180000.
            Assert.Equal(data.DurationSeconds * 1000L, metadata.GetLong(MediaMetadataCompat.MetadataKeyDuration));
            Assert.Equal(PlaybackStateCompat.StatePlaying, Session.Controller.PlaybackState.State);
            // Notification id 1 is the one the player shows.
            var shown = Notifications().Single(n => n.Key == 1).Value;
            Assert.Equal(data.Title, shown.Title);
            Assert.Equal(new[] { "Restart", "Pause", "Skip" }, shown.Actions.Select(a => a.Title));

            Session.SessionCallback.OnPause();
            App.Until(() => Session.Controller.PlaybackState.State == PlaybackStateCompat.StatePaused);
            Assert.False(Playing);
            // After a pause the notification offers Play in place of Pause.
            Assert.Contains("Play", Notifications().Single(n => n.Key == 1).Value.Actions.Select(a => a.Title));

            Session.SessionCallback.OnSeekTo(3000);
            // Seeking to 3000 ms passes once the session reports a position within 300 ms of it.
            App.Until(() => Math.Abs(Session.Controller.PlaybackState.Position - 3000) < 300);
            // CurrentPosition is a fraction of the story's length, so multiplying by seconds gives
            // the position in seconds: 0.025 of a 120 s story is 3.0, inside the 2.7 to 3.3 range.
            Assert.InRange(player.CurrentPosition.Value * data.DurationSeconds, 2.7, 3.3);

            // The headset's play/pause button, then unplugging it.
            Broadcast(MediaButton(Keycode.MediaPlayPause));
            App.Until(() => Playing && Session.Controller.PlaybackState.State == PlaybackStateCompat.StatePlaying);
            // An "audio becoming noisy" broadcast, as when headphones are unplugged, must stop
            // playback.
            Broadcast(new Intent(AudioManager.ActionAudioBecomingNoisy));
            App.Until(() => !Playing);

            Session.SessionCallback.OnPlay();
            App.Until(() => Playing);
            // Next plays the story to its end; with nothing queued after it, playback stops.
            Session.SessionCallback.OnSkipToNext();
            App.Until(() => !Playing && Session.Controller.PlaybackState.State == PlaybackStateCompat.StatePaused);

            StopAndGoHome();
        }

        [Fact]
        public void NotificationButtonsControlThePlayer()
        {
            App.Home();
            var player = App.Locator.Player;
            PlayNewsStory(2);

            // Waits for the Pause action to appear before tapping it, since the notification is
            // rebuilt as playback starts.
            App.Until(() => Notifications().Any(n => n.Key == 1 && n.Value.Actions.Any(a => a.Title == "Pause")));
            App.Device.Tap("Pause");
            App.Until(() => !Playing);
            App.Device.Tap("Play");
            App.Until(() => Playing);
            // Plays past a tenth of the story, so Restart's drop back below 0.1 can be seen.
            App.Until(() => player.CurrentPosition.Value > 0.1);
            App.Device.Tap("Restart");
            App.Until(() => player.CurrentPosition.Value < 0.1);
            App.Device.Tap("Skip");
            App.Until(() => !Playing);
            App.Device.Tap("Play");
            App.Until(() => Playing);

            // Swiping the notification away stops the player and removes it.
            Notifications().Single(n => n.Key == 1).Value.DeleteIntent.Send();
            // Sending the notification's delete intent must both stop playback and remove
            // notification 1.
            App.Until(() => !Playing && !Notifications().Any(n => n.Key == 1));
            StopAndGoHome();
        }

        [Fact]
        public void ScreensLogTheirEventsWithContentTypeAndId()
        {
            App.Home();
            // Local helpers take the log count and read the events after a mark, each under the
            // log's lock.
            int Mark() { lock (FirebaseAnalytics.Logged) return FirebaseAnalytics.Logged.Count; }
            (string Name, string Parameters)[] Since(int mark) { lock (FirebaseAnalytics.Logged) return FirebaseAnalytics.Logged.Skip(mark).ToArray(); }

            var mark = Mark();
            App.Device.Tap("navigation_podcasts");
            App.Until(() => Since(mark).Any(e => e.Name == "view_item_list"));
            // The list event's parameters must name the Podcasts screen.
            Assert.Contains("Podcasts", Since(mark).First(e => e.Name == "view_item_list").Parameters);

            App.Device.Tap("navigation_news");
            App.Until(() => App.Device.Count("story_headline_small") > 0);
            // Matches the teaser shown on screen back to its catalogue entry so the logged id can
            // be checked.
            var id = Catalogue.Stories.First(s => s.TeaserTitle == App.Device.Find<TextView>("story_headline_small").Text).Id;
            mark = Mark();
            App.Device.Tap("story_headline_small");
            App.Until(() => Since(mark).Any(e => e.Name == "view_item"));
            var viewed = Since(mark).First(e => e.Name == "view_item").Parameters;
            Assert.Contains("Story", viewed);
            // The logged "view_item" must carry both the content type "Story" and that story's id.
            Assert.Contains(id.ToString(), viewed);

            App.Home();
        }
    }
}
