/*
 * Exercises live and story playback through the player and audio service taken from the locator:
 * the channel tab's listen button, the toolbar live button with its pre-roll ad, and stories that
 * do or do not play an ad first. The player's reactive values are read through .Value or by
 * subscribing and taking one value. The audio service's current time shows whether playback is
 * advancing or held. Intents and toasts recorded by Platform show what sharing, donating and the
 * ad's call-to-action opened. Each test returns home, and the story tests also pause, so playback
 * does not carry into the next test.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid;
using TALDANIA.Droid.Activities;
using Xunit;

namespace TALDANIA.Tests
{
    public class ChannelTests
    {
        [Fact]
        public void ChannelTabShowsTheScheduleAndPodcastsAndItsButtonPlaysAndPausesTheLiveStream()
        {
            var device = App.Device;
            App.Home();
            device.Tap("navigation_channels");
            App.Until(() => device.Count("program_title") > 0 && device.Count("podcast_name") > 0);
            Assert.Equal("TALDANIA", device.Find<TextView>("channel_name").Text);

            // Whatever plays, two taps end on the live stream, playing.
            device.Tap("channel_listen_button");
            App.Until(() => App.Locator.Player.PlayingChannel.Value);
            if (!IsPlayingLive()) device.Tap("channel_listen_button");
            // A position past one second shows the stream is actually advancing, not just
            // selected.
            App.Until(() => IsPlayingLive() && Position() > TimeSpan.FromSeconds(1), 20);
            Assert.Equal(Resource.Drawable.ic_pause_live, device.Find<ImageView>("channel_listen_icon").ImageResource);
            Assert.Equal("TALDANIA Live Broadcast", device.Find<TextView>("storytitle_text").Text);
            // The schedule starts with the program on air, the one the mini player names.
            App.Until(() => device.Find<TextView>("category_title").Text
                == "CURRENTLY PLAYING: " + device.Find<TextView>("program_title").Text.ToUpper());

            device.Tap("channel_listen_button");
            App.Until(() => device.Find<ImageView>("channel_listen_icon").ImageResource == Resource.Drawable.ic_play_live);
            Assert.Equal(Resource.Drawable.playerbar_play_icon_drawable, device.Find<ImageView>("mplaypause_button").ImageResource);
            // Reads the position, waits 1.5 seconds and reads it again. Equal values mean playback
            // stopped, not just that the icon changed.
            var paused = Position();
            device.Wait(TimeSpan.FromSeconds(1.5));
            Assert.Equal(paused, Position());
            device.Tap("channel_listen_button");
            App.Until(() => IsPlayingLive() && Position() > paused);
            // Resuming the stream from the channel button does not start an ad.
            Assert.Null(App.Locator.Player.PlayingAd.Value);

            // Counting before the tap lets Skip isolate what this tap opened. Single fails if
            // sharing opened nothing or more than one thing.
            var opened = Platform.OpenedOutside.Count;
            device.Tap("channel_share_button");
            Assert.Equal(Android.Content.Intent.ActionSend, Platform.OpenedOutside.Skip(opened).Single().Action);
            // Donate opens the page each time, as on coming back from the browser.
            opened = Platform.OpenedOutside.Count;
            device.Tap("donate_button");
            device.Tap("donate_button");
            Assert.Equal(2, Platform.OpenedOutside.Skip(opened).Count(intent => intent.Data?.ToString() == "https://taldania.org/donate"));

            // The second podcast on the channel page opens the page of the podcast with that name.
            var podcast = device.Find<TextView>("podcast_name", 1).Text;
            device.Tap("podcast_name", 1);
            App.Until(() => device.Count("podcastName") > 0);
            Assert.Equal(podcast, device.Find<TextView>("podcastName").Text);
            App.Home();
        }

        [Fact]
        public void ToolbarLiveButtonPlaysAPreRollAdOnceThroughThenTheStream()
        {
            var device = App.Device;
            var player = App.Locator.Player;
            App.Home();
            // Stops a live stream left playing by an earlier test, so the toolbar button starts
            // from its play icon.
            if (player.PlayingChannel.Value && IsPlayingLive())
                device.Tap("toolbar_livestream");
            App.Until(() => device.Find<ImageView>("toolbar_livestream").ImageResource == Resource.Drawable.icon_play);

            device.Tap("toolbar_livestream");
            // The toolbar tap both starts an ad and brings up the queue screen.
            App.Until(() => player.PlayingAd.Value != null && device.TopActivity is MyQueueActivity);
            var ad = player.PlayingAd.Value;
            App.Until(() => device.Find<TextView>("currentStoryTitleText")?.Text == ad.SponsorName);
            Assert.Equal(ad.ImageUrl, device.Find<ImageView>("currentStoryImageView").ImageUrl);
            // "View ad" opens the sponsor's page, and only that.
            device.Tap("currentStoryViewStory");
            Assert.Equal(ad.CtaUrl, Platform.OpenedOutside.Last().Data.ToString());

            // Seeking is refused while the ad plays.
            player.SeekToPosition(0.95);
            // For example, with a 30-second ad, asking for 95% (28.5 s) must leave the position
            // under 15 seconds.
            Assert.True(Position() < TimeSpan.FromSeconds(ad.Audio.DurationInSeconds / 2));

            // The ad must end by itself and hand over to the live channel.
            App.Until(() => player.PlayingAd.Value == null && player.PlayingChannel.Value, 30);
            App.Until(() => IsPlayingLive() && Position() > TimeSpan.FromSeconds(1));
            Assert.IsType<MyQueueActivity>(device.TopActivity);
            // Cuts the impression id from the first confirmation URL, taking the text after imp=
            // up to the next &. For example, "x?imp=abc&ev=y" gives "abc".
            var impression = ad.ConfirmationUrls[0].Split("imp=")[1].Split('&')[0];
            // Gives each tracking hit's ev value for this impression, in the order the backend
            // received them. Matching "imp=...&" keeps out ids that only share a prefix.
            string[] Hits() => App.Backend.TrackingHits.Where(url => url.Contains($"imp={impression}&"))
                .Select(url => url.Split("ev=")[1]).ToArray();
            App.Until(() => Hits().Length >= 7);
            // All seven events, each once, in playback order.
            Assert.Equal(new[] { "impression", "creativeView", "start", "firstQuartile", "midpoint", "thirdQuartile", "complete" }, Hits());
            App.Home();
        }

        [Fact]
        public void StoryWithAnAdTagPlaysItsAdFirst()
        {
            var device = App.Device;
            var player = App.Locator.Player;
            App.Home();
            TapPlay("Ferry terminal murals");   // story 105, tagged TALDANIA_OD, ads on
            App.Until(() => player.PlayingAd.Value != null);
            // The ad plays first, and no story is set while it plays.
            Assert.Equal("Acme Hardware", player.PlayingAd.Value.SponsorName);
            Assert.Null(player.PlayingStory.Value);
            // Once the ad ends, the tagged story itself becomes the playing story.
            App.Until(() => player.PlayingStory.Value?.Id == 105 && player.PlayingAd.Value == null, 30);
            App.Until(() => Position() > TimeSpan.Zero, 5);
            App.Home();
            // Pausing after going home keeps the story from playing into the next test.
            PauseIfPlaying();
        }

        [Fact]
        public void StoriesWithoutAnAdStartAtOnce()
        {
            var device = App.Device;
            var player = App.Locator.Player;
            // No ad tag: no request. A tag the ad server has no ad for: an empty answer.
            foreach (var (headline, id) in new[] { ("Reservoir at record low", 102), ("The last keeper", 113) }) {
                App.Home();
                TapPlay(headline);
                // The story becomes current at once, with no ad set, and its position then
                // advances.
                App.Until(() => player.PlayingStory.Value?.Id == id, 5);
                Assert.Null(player.PlayingAd.Value);
                App.Until(() => Position() > TimeSpan.Zero, 5);
            }
            App.Home();
            PauseIfPlaying();
        }

        static void PauseIfPlaying()
        {
            var playing = false;
            // The subscription is disposed as soon as Subscribe returns, so a value is read only
            // if IsPlaying delivers it synchronously. Otherwise playing stays false and nothing is
            // tapped.
            using (App.Locator.Player.IsPlaying.Take(1).Subscribe(value => playing = value)) { }
            if (playing) App.Device.Tap("mplaypause_button");
        }

        static bool IsPlayingLive()
        {
            var playing = false;
            // Same read-on-subscribe pattern: it gives false when no value arrives during
            // Subscribe.
            using (App.Locator.Player.IsPlayingDefaultChannel().Take(1).Subscribe(value => playing = value)) { }
            return playing;
        }

        // The player's own position at its next tick (the live stream only moves once its media has loaded).
        static TimeSpan Position()
        {
            TimeSpan? position = null;
            // Unlike the helpers above, this keeps the subscription open while App.Until waits for
            // a tick, then disposes it. position.Value throws if it is still null.
            using (App.Locator.AudioService.CurrentTime().Subscribe(value => position = value))
                App.Until(() => position != null, 3);
            return position.Value;
        }

        // Taps the play button of the Home row (or featured card) with that headline.
        static void TapPlay(string headline)
        {
            // Resource ids are looked up once so each visible view can be compared by its integer
            // id.
            int play = Platform.ResourceId("id", "story_play"), small = Platform.ResourceId("id", "story_headline_small"),
                big = Platform.ResourceId("id", "story_headline");
            App.Device.Tap("navigation_news");
            App.Until(() => App.Device.Count("story_play") > 10);
            string last = null;
            var n = 0;
            // Walks the visible views in order, remembering the last headline seen. Each play
            // button belongs to the headline before it, and n counts play buttons so the right one
            // is tapped by index. For example, with headline A, play, headline B, play, asking for
            // B taps play index 1.
            foreach (var view in App.Device.VisibleViews()) {
                if (view.Id == small || view.Id == big) last = ((TextView)view).Text;
                else if (view.Id == play) {
                    if (last == headline) { App.Device.Tap("story_play", n); return; }
                    n++;
                }
            }
            // Reached when no visible play button follows that headline.
            throw new InvalidOperationException("No play button for " + headline);
        }
    }
}
