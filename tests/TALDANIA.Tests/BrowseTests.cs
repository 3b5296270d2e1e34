/*
 * Drives the running app through its browse screens and checks each one against the catalogue file
 * the tests load and against the subscriptions the backend stores. The screens are podcasts, the
 * series list, author pages and tag story lists. Expected lists are rebuilt from the catalogue
 * with the filters and order each screen should use, so most asserts compare whole sequences
 * rather than single items. A typical step taps a view by id or label, waits with App.Until for
 * the screen to show its data, then asserts. Every test begins and ends with App.Home, so the next
 * test starts from the home screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text.Json;
using Android.App;
using Android.Widget;
using Emulator;
using GalaSoft.MvvmLight.Ioc;
using TALDANIA.Api;
using TALDANIA.Droid;
using TALDANIA.Droid.Fragments.MixTapeFragments;
using Xunit;

namespace TALDANIA.Tests
{
    /// <summary>Podcasts, the Discover (series) tab, an author's page and a tag's stories (#10, #12).</summary>
    public class BrowseTests
    {
        /// <summary>
        /// Loaded once, when the class is first used, from catalogue.json beside the test assembly.
        /// Every expected name, headline and id below is derived from it.
        /// </summary>
        static readonly Catalogue catalogue = Catalogue.Load(Path.Combine(AppContext.BaseDirectory, "catalogue.json"));

        static Device Device => App.Device;

        /// <summary>
        /// Gives the text of the n-th view with that id, or null when Find returns no view.
        /// </summary>
        static string Text(string id, int n = 0) => Device.Find<TextView>(id, n)?.Text;

        /// <summary>
        /// Gives the texts of views 0 to Count-1 in index order. If the count shrinks between the
        /// two calls, a missing view gives null instead of throwing.
        /// </summary>
        static string[] Texts(string id) => Enumerable.Range(0, Device.Count(id)).Select(n => Text(id, n)).ToArray();

        /// <summary>The taxonomy ids the backend keeps for the app's listener (asked with the app's own client).</summary>
        static int[] Subscribed(string kind)
        {
            // Uses the app's own HttpClient, so the relative path resolves against its base
            // address and goes out with its default headers. Each array item must hold
            // taxonomy.id, or GetProperty throws.
            var body = SimpleIoc.Default.GetInstance<HttpClient>().GetStringAsync("listeners/me/subscriptions?taxonomy_type=" + kind).Result;
            return JsonDocument.Parse(body).RootElement.EnumerateArray()
                .Select(sub => sub.GetProperty("taxonomy").GetProperty("id").GetInt32()).ToArray();
        }

        /// <summary>
        /// Gives the story order a list is expected to show. It keeps stories that match the filter
        /// and have audio (DurationSeconds &gt; 0) and, unless requireImage is false, at least one
        /// image. It then sorts them newest first by HoursAgo and gives their teaser titles. For
        /// example, stories 5, 1 and 3 hours old come out as the 1-hour, then the 3-hour, then the
        /// 5-hour one.
        /// </summary>
        static string[] Headlines(Func<StoryData, bool> match, bool requireImage = true) =>
            catalogue.Stories.Where(match).Where(s => s.DurationSeconds > 0 && (!requireImage || s.Images > 0))
                .OrderBy(s => s.HoursAgo).Select(s => s.TeaserTitle).ToArray();

        /// <summary>
        /// Keeps podcasts whose organisation's Internal flag equals own, in ascending Priority.
        /// Single throws if a podcast's organisation id is missing from the catalogue or repeated
        /// in it.
        /// </summary>
        static string[] PodcastNames(bool own) => catalogue.Podcasts
            .Where(p => catalogue.Organizations.Single(o => o.Id == p.OrganizationId).Internal == own)
            .OrderBy(p => p.Priority).Select(p => p.Name).ToArray();

        static string LastOpenedOutside()
        {
            // Reads under the list's lock, so a concurrent add cannot interleave with
            // LastOrDefault. Gives the latest outside-opened item as text, or null if there is
            // none.
            lock (Platform.OpenedOutside) return Platform.OpenedOutside.LastOrDefault()?.ToString();
        }

        [Fact]
        public void PodcastsTabOpensAPodcastAndKeepsItsSubscription()
        {
            App.Home();
            Device.Tap("navigation_podcasts");
            App.Until(() => Device.Count("podcast_name") > 0);
            Assert.Equal(PodcastNames(true), Texts("podcast_name"));
            // Calling the service with (true, 1, 2) must return exactly the own podcasts after the
            // first two. With three own podcasts, as the count of 3 further down implies, that is
            // only the third.
            Assert.Equal(PodcastNames(true).Skip(2), App.Locator.StoryService.Podcasts(true, 1, 2).Take(1).Wait().Podcasts.Select(p => p.Name));
            Device.Tap("PARTNERS");
            // Switching to the partner tab and back must restore the own list in the same order.
            App.Until(() => Texts("podcast_name").SequenceEqual(PodcastNames(false)));
            Device.Tap("TALDANIA");
            App.Until(() => Texts("podcast_name").SequenceEqual(PodcastNames(true)));

            // This podcast is expected at index 1 of the own list, which is why the taps below use
            // index 1.
            var labNotes = catalogue.Podcasts.Single(p => p.Name == "Lab Notes");
            Device.Tap("podcast_name", 1);
            App.Until(() => Device.Count("story_headline") > 0);
            Assert.Equal("Lab Notes", Text("podcastName"));
            // Hosts show in uppercase, in the order of the podcast's HostIds.
            Assert.Equal(labNotes.HostIds.Select(id => catalogue.Authors.Single(a => a.Id == id).Name.ToUpper()), Texts("authorNameTextView"));
            // Unlike the series and author lists, a podcast's episode list does not require an
            // image.
            Assert.Equal(Headlines(s => s.PodcastIds.Contains(labNotes.Id), requireImage: false), Texts("story_headline"));

            Device.Tap("podcast_destination_share_button");
            Assert.Contains("/podcasts/" + labNotes.Id, LastOpenedOutside());
            Device.Tap("podcastSubscribe");
            App.Until(() => Text("podcastSubscribe") == "Unsubscribe");
            // The subscription is checked on the backend as well as on the button label.
            Assert.Contains(labNotes.Id, Subscribed("podcast"));
            Device.Back();
            // Back on the list, exactly one podcast is marked subscribed and all three are still
            // shown.
            App.Until(() => Device.Count("podcast_subscribed") == 1 && Device.Count("podcast_name") == 3);

            Device.Tap("podcast_name", 1);
            App.Until(() => Text("podcastSubscribe") == "Unsubscribe");
            Device.Tap("podcastSubscribe");
            // Waits for the button to be enabled again, not only relabelled, before the backend is
            // queried.
            App.Until(() => Text("podcastSubscribe") == "Subscribe" && Device.Find("podcastSubscribe").Enabled);
            Assert.DoesNotContain(labNotes.Id, Subscribed("podcast"));

            Device.Tap("story_headline", 0);
            App.Until(() => Text("toolbar_text_view") == "Story");
            // The story page shows the full Title rather than the teaser title the list used, so
            // the catalogue maps one to the other.
            Assert.Equal(catalogue.Stories.Single(s => s.TeaserTitle == Headlines(x => x.PodcastIds.Contains(labNotes.Id), false)[0]).Title, Text("story_headline"));
            App.Home();
        }

        [Fact]
        public void DiscoverListsEachSeriesOnceAndOpensItsPage()
        {
            App.Home();
            Device.Tap("navigation_events");
            App.Until(() => Device.Count("cell_title") > 0);
            var series = catalogue.Series;
            // Both sides are sorted, so this compares which names appear and how often, not their
            // display order.
            Assert.Equal(series.Select(x => x.Name).OrderBy(n => n), Texts("cell_title").OrderBy(n => n));

            var drought = series.Single(x => x.Name == "The Long Drought");
            // Gives the on-screen index of this series, used to pick its cell's headline and
            // button.
            var shown = Array.IndexOf(Texts("cell_title"), drought.Name);
            // A cell's headline is the newest story in the series, with or without an image.
            Assert.Equal(Headlines(s => s.SeriesIds.Contains(drought.Id), false)[0], Text("headline", shown));
            Device.Tap("cell_button", shown);
            App.Until(() => Device.Count("story_headline_small") > 0);
            Assert.Equal(drought.Name, Text("storyCollectionTitle"));
            Assert.Equal(drought.Description, Text("storyCollectionDescription"));
            // The detail page lists only stories that have an image.
            Assert.Equal(Headlines(s => s.SeriesIds.Contains(drought.Id)), Texts("story_headline_small"));
            Device.Tap("shareLayout");
            Assert.Contains("/series/" + drought.Id, LastOpenedOutside());

            // Coming back fetches the series again: they replace the list, not add to it.
            Device.Back();
            App.Until(() => Device.Count("cell_title") > 0);
            // The fixed wait gives a second fetch time to append duplicates, so a doubled list
            // would show as more cells than series.
            Device.Wait(TimeSpan.FromSeconds(1));
            Assert.Equal(series.Count, Device.Count("cell_title"));
            App.Home();
        }

        [Fact]
        public void SeriesSubscriptionIsKeptAndALongUnlinkedSeriesTogglesButCannotBeShared()
        {
            App.Home();
            Device.Tap("navigation_events");
            App.Until(() => Device.Count("cell_button") > 0);
            Device.Tap("cell_button", 0);
            App.Until(() => Text("subscribeButton") == "Subscribe");
            // Maps the opened page's title back to the series id that is then checked on the
            // backend.
            var id = catalogue.Series.Single(x => x.Name == Text("storyCollectionTitle")).Id;
            Device.Tap("subscribeButton");
            App.Until(() => Text("subscribeButton") == "Unsubscribe");
            Assert.Contains(id, Subscribed("series"));
            Device.Tap("subscribeButton");
            App.Until(() => Text("subscribeButton") == "Subscribe" && Device.Find("subscribeButton").Enabled);
            Assert.DoesNotContain(id, Subscribed("series"));

            var home = App.Home();
            // Twelve copies of a 32-character sentence make a 384-character description, long
            // enough to be cut off behind Read More.
            var description = string.Concat(Enumerable.Repeat("A long description of a series. ", 12));
            // The series is built in code with id 99 and an empty WebsiteUrl and pushed straight
            // onto the home activity, not reached through the list.
            home.PushFragment(new StoryCollectionDetailFragment(App.Locator.ForSeries(new Series { Id = 99, Name = "Unlinked", Description = description, WebsiteUrl = "" })));
            App.Until(() => Text("storyCollectionTitle") == "Unlinked");
            Assert.Equal("Read More", Text("readMoreOrLessButton"));
            Device.Tap("readMoreOrLessButton");
            // Expanded, the description has no line limit (int.MaxValue). Collapsed, it goes back
            // to 5 lines.
            Assert.Equal(("Read Less", int.MaxValue), (Text("readMoreOrLessButton"), Device.Find<TextView>("storyCollectionDescription").MaxLines));
            Device.Tap("readMoreOrLessButton");
            Assert.Equal(("Read More", 5), (Text("readMoreOrLessButton"), Device.Find<TextView>("storyCollectionDescription").MaxLines));
            Device.Tap("shareLayout");
            // A series without a website shows a toast instead of opening anything, and after that
            // no share view is found.
            lock (Platform.Toasts) Assert.Equal("Unfortunately this cannot be shared", Platform.Toasts.Last());
            Assert.Null(Device.Find("shareLayout"));
            App.Home();
        }

        [Fact]
        public void AuthorPageShowsTheAuthorsStoriesPodcastsAndTagsAndATagsStories()
        {
            App.Home();
            Device.Tap("navigation_podcasts");
            App.Until(() => Device.Count("podcast_name") > 1);
            Device.Tap("podcast_name", 1);
            App.Until(() => Device.Count("authorNameTextView") > 0);
            // Finds the author by the uppercase name the podcast page shows, so names must be
            // unique when case is ignored.
            var author = catalogue.Authors.Single(a => a.Name.ToUpper() == Text("authorNameTextView"));
            Device.Tap("authorNameTextView");
            App.Until(() => Device.Count("story_headline") > 0);

            Assert.Equal(author.Name.ToUpper(), Text("author_name_textview"));
            Assert.Equal(author.JobTitle.ToUpper(), Text("author_jobtitle_textview"));
            Assert.Equal(author.Description, Text("author_bio_textview"));
            // Each social button is present exactly when the catalogue holds that contact.
            Assert.Equal(author.Email != null, Device.Find("email_social_button") != null);
            Assert.Equal(author.Twitter != null, Device.Find("twitter_social_button") != null);
            // Kept so the See more list further down can be checked against the same stories.
            var stories = Headlines(s => s.AuthorIds.Contains(author.Id));
            Assert.Equal(stories, Texts("story_headline"));

            Device.Tap("email_social_button");
            Assert.Contains("mailto:" + author.Email, LastOpenedOutside());
            Device.Tap("author_share_header");
            Assert.Contains(author.Url, LastOpenedOutside());

            Device.Tap("subscribe_author_button");
            App.Until(() => Text("subscribe_author_button") == "Unsubscribe");
            Assert.Contains(author.Id, Subscribed("author"));
            Device.Tap("subscribe_author_button");
            App.Until(() => Text("subscribe_author_button") == "Subscribe" && Device.Find("subscribe_author_button").Enabled);
            Assert.DoesNotContain(author.Id, Subscribed("author"));

            Device.Tap("authorDetailSeeMoreButton");
            App.Until(() => Device.Count("story_headline_small") > 0);
            Assert.Equal(stories, Texts("story_headline_small"));
            Device.Back();

            Device.Tap("Podcasts");
            App.Until(() => Device.Count("podcast_name") > 0);
            // The Podcasts tab must list exactly the podcasts this author hosts, in catalogue
            // order.
            Assert.Equal(catalogue.Podcasts.Where(p => p.HostIds.Contains(author.Id)).Select(p => p.Name), Texts("podcast_name"));

            Device.Tap("Tags");
            App.Until(() => Device.Count("tagName") > 0);
            var tag = catalogue.Tags.Single(t => t.Name.ToUpper() == Text("tagName"));
            // The count on a tag covers every story with that tag, with no audio or image filter.
            Assert.Equal(catalogue.Stories.Count(s => s.TagIds.Contains(tag.Id)).ToString(), Text("tagCount"));
            Device.Tap("tagName");
            App.Until(() => Device.Count("story_headline_small") > 0);
            // The tag page shows at most ten stories with audio and an image, and its label counts
            // only those shown.
            var tagged = Headlines(s => s.TagIds.Contains(tag.Id)).Take(10).ToArray();
            Assert.Equal(tag.Name.ToUpper(), Text("toolbar_text_view"));
            Assert.Equal(tagged.Length + " Stories", Text("story_list_label"));
            Assert.Equal(tagged, Texts("story_headline_small"));
            Device.Tap("story_list_share");
            Assert.Contains("tags/" + tag.Id, LastOpenedOutside());

            Device.Tap("story_headline_small", 0);
            App.Until(() => Text("toolbar_text_view") == "Story");
            // Opening the first listed story shows its full title on the story page.
            Assert.Equal(catalogue.Stories.Single(s => s.TeaserTitle == tagged[0]).Title, Text("story_headline"));
            App.Home();
        }

        /// <summary>Opens the page of the second podcast's second host, and gives that author.</summary>
        static AuthorData OpenSecondHost()
        {
            App.Home();
            Device.Tap("navigation_podcasts");
            App.Until(() => Device.Count("podcast_name") > 1);
            Device.Tap("podcast_name", 1);
            App.Until(() => Device.Count("authorNameTextView") > 1);
            var author = catalogue.Authors.Single(a => a.Name.ToUpper() == Text("authorNameTextView", 1));
            Device.Tap("authorNameTextView", 1);
            return author;
        }

        [Fact]
        public void AuthorsTwitterHandleOpensTheirTwitterPage()
        {
            var author = OpenSecondHost();
            Assert.StartsWith("@", author.Twitter);
            App.Until(() => Device.Find("twitter_social_button") != null);
            Device.Tap("twitter_social_button");
            // Drops the handle's leading @ to build the profile address.
            Assert.Contains("https://twitter.com/" + author.Twitter.Substring(1), LastOpenedOutside());
            App.Home();
        }

        [Fact]
        public void ScrollingAnAuthorsStoriesLoadsTheNextPageWithoutRepeatsAndStopsAtTheEnd()
        {
            var author = OpenSecondHost();
            var expected = Headlines(s => s.AuthorIds.Contains(author.Id));
            // The catalogue must hold exactly 21 such stories, one more than a page of 20.
            Assert.Equal(21, expected.Length);
            App.Until(() => Device.Find("authorDetailSeeMoreButton") != null);
            Device.Tap("authorDetailSeeMoreButton");

            // Pages of 20: the second holds one story; scrolling again asks past it and adds nothing.
            App.Until(() => Device.Count("story_headline_small") == 20);
            Device.Scroll("stories_recyclerview");
            App.Until(() => Device.Count("story_headline_small") == 21);
            Device.Scroll("stories_recyclerview");
            // A fixed wait, because the point is that nothing more arrives after the last page.
            Device.Wait(TimeSpan.FromSeconds(1));
            Assert.Equal(expected, Texts("story_headline_small"));
            App.Home();
        }
    }
}
