/*
 * Drives the News screen and the story screen through App.Device. Each test opens News from Home
 * and waits until more than a page of small rows is listed. It then taps views by id or by their
 * text and checks the texts, icons, intents sent outside the app and listener playlists that
 * follow. App.Until polls a condition until it holds. Latest and Ids subscribe for the first value
 * an observable gives, block until it arrives and dispose the subscription, so every check reads
 * one current snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android.App;
using Android.Webkit;
using Android.Widget;
using Firebase.Analytics;
using TALDANIA.Droid;
using TALDANIA.Droid.Activities;
using TALDANIA.ViewModel;
using Xunit;

namespace TALDANIA.Tests
{
    public class NewsTests
    {
        // From the seed catalogue: 101 has three images, an author, a tag and a series and plays an
        // ad first; 104 plays without one.
        const string Site = "https://www.radio-station.example/";

        [Fact]
        public void NewsShowsItsCardsAndStoriesAndOpensAStory()
        {
            // OpenNews returns only once more than 24 small rows exist, so the header cards and
            // rows checked below are already bound.
            OpenNews();
            var device = App.Device;
            Assert.Equal("Spring pledge drive: help us tell the stories that need to be told.", device.Find<TextView>("announcement__tv").Text);
            // Only the ending that carries the newscast duration is compared.
            Assert.EndsWith("• 15 SEC", device.Find<TextView>("date_time_module_label").Text);
            Assert.Equal("Transit plan approved", device.Find<TextView>("story_headline").Text);
            Assert.Equal("Reservoir at record low", device.Find<TextView>("story_headline_small").Text);

            device.Tap("Later school start?");
            // The story screen counts as loaded once its web view has a URL; the null check covers
            // the moment before the view exists.
            App.Until(() => device.Find<WebView>("story_article")?.Url != null);
            Assert.Equal("Story", device.Find<TextView>("toolbar_text_view").Text);
            Assert.StartsWith("TALDANIA • ", device.Find<TextView>("datePublishedLabel").Text);
            Assert.Equal("7 SEC", device.Find<TextView>("story_duration_label").Text);
            // The article is requested by story id, so the URL names 104, the story behind the
            // tapped teaser.
            Assert.EndsWith("story_html?id=104", device.Find<WebView>("story_article").Url);
            Assert.True(device.Count("authorNameTextView") > 0);
            // Back must land on News again, not leave the app.
            device.Back();
            Assert.Equal("News", device.Find<TextView>("toolbar_text_view").Text);
        }

        [Fact]
        public void ScrollingToTheEndLoadsTheNextPageWithoutRepeatsPastAShortLastPage()
        {
            OpenNews();
            var device = App.Device;
            // first is the count before any scrolling, so the checks below measure only what the
            // next page adds.
            var first = device.Count("story_headline_small");
            // 40 stories have an image and audio: a page of 24, then a short page of 16; scrolling again adds nothing.
            device.Scroll("storiesRecyclerView");
            App.Until(() => device.Count("story_headline_small") == first + 16);
            device.Scroll("storiesRecyclerView");
            // A fixed wait rather than App.Until, since the check is that nothing more arrives,
            // which polling cannot prove.
            device.Wait(TimeSpan.FromSeconds(1));
            Assert.Equal(first + 16, device.Count("story_headline_small"));
        }

        [Fact]
        public void HeaderCardsOpenTheAnnouncementAndPlayTheNewscast()
        {
            OpenNews();
            var device = App.Device;
            // The announcement's action leaves the app, so its link is read from the last intent
            // sent outside.
            device.Tap("announcement_action_btn");
            var opened = Platform.OpenedOutside.Last();
            Assert.Equal(Site + "donate", opened.Data.ToString());

            int logged;
            // logged marks where this tap's analytics events begin; the list is read under a lock
            // on itself, as the check below also does.
            lock (FirebaseAnalytics.Logged) logged = FirebaseAnalytics.Logged.Count;
            device.Tap("newscast_play_pause_button");
            // Image gives 0 while the view is missing, so the wait keeps polling until the icon
            // turns to pause.
            App.Until(() => Image("newscast_play_pause_button") == Resource.Drawable.ic_pause);
            Assert.Equal("TALDANIA Newscast", device.Find<TextView>("storytitle_text").Text);
            // The card was bound again with each update of the list, and one tap still plays once.
            lock (FirebaseAnalytics.Logged) Assert.Single(FirebaseAnalytics.Logged.Skip(logged), e => e.Name == "select_content");
            device.Tap("newscast_play_pause_button");
            App.Until(() => Image("newscast_play_pause_button") == Resource.Drawable.ic_play);
            // Latest takes the first value IsPlaying gives, which must be false after the second
            // tap.
            Assert.False(Latest(App.Locator.Player.IsPlaying));
        }

        [Fact]
        public void WithoutAnAnnouncementTheDonateCardOpensTheDonateLink()
        {
            var announcements = App.Backend.Store.Catalogue.Announcements;
            // kept is a copy taken before Clear, so the finally block can put the announcements
            // back even when an assertion fails.
            var kept = announcements.ToList();
            announcements.Clear();
            try {
                // Opening Podcasts and then News makes News show after the catalogue has changed.
                App.Home();
                App.Device.Tap("navigation_podcasts");
                OpenNews();
                App.Until(() => App.Device.Find("donate_action_btn") != null);
                Assert.Null(App.Device.Find("announcement_action_btn"));
                App.Device.Tap("donate_action_btn");
                // This link is a fixed address, not one built from Site.
                Assert.Equal("https://taldania.org/donate", Platform.OpenedOutside.Last().Data.ToString());
            } finally {
                announcements.AddRange(kept);
            }
            // Back from My Queue, the same card takes the announcement and shows only its layout.
            App.Device.Tap("toolbar_my_queue");
            App.Device.Back();
            App.Until(() => App.Device.Find("announcement_action_btn") != null);
            Assert.Null(App.Device.Find("donate_action_btn"));
        }

        [Fact]
        public void StoryButtonsShowTheNewState()
        {
            // Each button below is tapped twice; waiting on its icon confirms each change before
            // the listener's list is read.
            OpenStory("Later school start?");
            var device = App.Device;

            device.Tap("play_button");
            App.Until(() => Image("play_button") == Resource.Drawable.ic_pause);
            Assert.Equal("School board weighs later start times", device.Find<TextView>("storytitle_text").Text);
            device.Tap("play_button");
            App.Until(() => Image("play_button") == Resource.Drawable.ic_play);

            device.Tap("story_playlist_button");
            App.Until(() => Image("story_playlist_button") == Resource.Drawable.ic_playlist_remove);
            // Ids reads a single snapshot, so it comes after the icon wait that shows the change
            // is done.
            Assert.Contains(104, Ids(App.Locator.Listener.Listening));
            device.Tap("story_playlist_button");
            App.Until(() => Image("story_playlist_button") == Resource.Drawable.ic_queue_add);
            Assert.DoesNotContain(104, Ids(App.Locator.Listener.Listening));

            device.Tap("story_favorite_button");
            App.Until(() => Image("story_favorite_button") == Resource.Drawable.ic_favorite_white);
            Assert.Contains(104, Ids(App.Locator.Listener.Favorites));
            device.Tap("story_favorite_button");
            App.Until(() => Image("story_favorite_button") == Resource.Drawable.ic_favorite_border_white);
            Assert.DoesNotContain(104, Ids(App.Locator.Listener.Favorites));
            device.Back();
        }

        [Fact]
        public void StoryLinksOpenOutsideAndInside()
        {
            OpenStory("Transit plan approved");
            var device = App.Device;
            device.Tap("story_overflow");
            // The overflow sends a share intent whose text extra is the story's web address.
            Assert.Equal(Site + "stories/101", Platform.OpenedOutside.Last().GetStringExtra(Android.Content.Intent.ExtraText));
            device.Tap("feedback_button");
            var mail = Platform.OpenedOutside.Last();
            // Feedback sends an ACTION_SENDTO intent with a mailto: URI, which opens a mail
            // composer.
            Assert.Equal(Android.Content.Intent.ActionSendto, mail.Action);
            Assert.StartsWith("mailto:", mail.Data.ToString());

            device.Tap("story_image");
            Assert.IsType<ImageDetailActivity>(device.TopActivity);
            App.Until(() => device.Find<TextView>("image_detail_caption").Text == "City council approves new transit plan");
            device.Back();

            // The author and tag names are read off the screen first, because the screens they
            // open are matched by that same text.
            var author = device.Find<TextView>("authorNameTextView").Text;
            device.Tap("authorNameTextView");
            App.Until(() => device.Find<TextView>("author_name_textview")?.Text == author);
            device.Back();
            var tag = device.Find<TextView>("tagName").Text;
            device.Tap("tagName");
            App.Until(() => device.Find<TextView>("toolbar_text_view").Text == tag);
            device.Back();
            // The series link is tapped by its text; any toolbar title other than Story shows a
            // new screen opened.
            device.Tap("City Hall Weekly ›");
            App.Until(() => device.Find<TextView>("toolbar_text_view").Text != "Story");
            device.Back();
            Assert.Equal("Story", device.Find<TextView>("toolbar_text_view").Text);
            device.Back();
        }

        [Fact]
        public void MoreMenuQueuesMovesRemovesAndFavours()
        {
            App.Home();
            var device = App.Device;
            // The Recommends tab is reached through the events navigation item; moreButton taps
            // hit its first story.
            device.Tap("navigation_events");
            App.Until(() => device.Count("moreButton") > 0);
            // The first featured story of the Recommends tab is 101.
            Assert.DoesNotContain(101, Ids(App.Locator.Listener.Listening));

            // Menu opens the more menu of the first story and leaves it open, so Add to Queue can
            // be tapped straight after.
            Assert.DoesNotContain("Remove from Queue", Menu());
            device.Tap("Add to Queue");
            // Add to Queue appends, so 101 is expected last.
            App.Until(() => Ids(App.Locator.Listener.Listening).LastOrDefault() == 101);

            Assert.Contains("Remove from Queue", Menu());
            device.Tap("Play Next");
            App.Until(() => Ids(App.Locator.Listener.Listening).FirstOrDefault() == 101);
            // Play Next must move 101 to the front, not add a second copy.
            Assert.Single(Ids(App.Locator.Listener.Listening), 101);

            // Called only to open the menu; its items are not checked here.
            Menu();
            device.Tap("Remove from Queue");
            App.Until(() => !Ids(App.Locator.Listener.Listening).Contains(101));

            Menu();
            device.Tap("Favorite");
            App.Until(() => Ids(App.Locator.Listener.Favorites).Contains(101));
            Assert.Contains("Unfavorite", Menu());
            device.Tap("Unfavorite");
            App.Until(() => !Ids(App.Locator.Listener.Favorites).Contains(101));
        }

        static void OpenNews()
        {
            App.Home();
            App.Device.Tap("navigation_news");
            // Every test starts from Home, so none depends on the screen another left; more than
            // 24 rows means the first page has loaded.
            App.Until(() => App.Device.Count("story_headline_small") > 24);
        }

        static void OpenStory(string teaser)
        {
            OpenNews();
            App.Device.Tap(teaser);
            App.Until(() => App.Device.Find<WebView>("story_article")?.Url != null);
        }

        /// <summary>Opens the first story's more menu and gives its items.</summary>
        static string[] Menu()
        {
            // The last dialog is the one this tap opened; its buttons are the menu items.
            App.Device.Tap("moreButton");
            return Platform.Dialogs.Last().Buttons.Select(button => button.Text).ToArray();
        }

        /// <summary>
        /// 0 stands for a view not on screen, which never equals a drawable id.
        /// </summary>
        static int Image(string id) => App.Device.Find<ImageView>(id)?.ImageResource ?? 0;

        static int Id(StoryViewModel story) => Latest(story.Id);

        /// <summary>
        /// Subscribes for one value, polls until the callback has run and disposes the subscription
        /// on leaving. got is kept apart from value because default(T), such as false, can be a
        /// real value.
        /// </summary>
        static T Latest<T>(IObservable<T> values)
        {
            var value = default(T);
            var got = false;
            using (values.Take(1).Subscribe(latest => { value = latest; got = true; }))
                App.Until(() => got);
            return value;
        }

        static int[] Ids(IObservable<Playlist> playlist)
        {
            int[] ids = null;
            // Takes the first playlist, then the first contents list of that playlist, and maps it
            // to story ids. ids stays null until that list arrives, which is what App.Until waits
            // on.
            using (playlist.Take(1).SelectMany(list => list.Contents().Take(1)).Subscribe(list => ids = list.Select(story => story.Id).ToArray()))
                App.Until(() => ids != null);
            return ids;
        }
    }
}
