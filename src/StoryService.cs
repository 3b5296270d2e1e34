/*
 * Loads catalog content: announcements, newscasts, stories, series, podcasts, author data and the
 * channel schedule. Every request goes through AccountService's HTTP helpers, and each response
 * text is parsed with System.Json and mapped with the model types' FromJson. Unlike
 * AccountService's methods, these observables add no Take(1), so how many values they emit follows
 * the underlying request observable. NewsStories and StoriesForTerm turn an offset and limit into
 * a page request and trim the page locally.
 */
using System;
using System.Net.Http;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Json;

namespace TALDANIA
{
    public class StoryService : IStoryService
    {
        public HttpClient HttpClient;
        public IDeviceService DeviceService;
        public IAccountService AccountService;


        /// <summary>
        /// All requests go through accountService, so it must be set before any method here is
        /// called.
        /// </summary>
        public StoryService(IAccountService accountService, IDeviceService deviceService, HttpClient client)
        {
            AccountService = accountService;
            DeviceService = deviceService;
            HttpClient = client;
        }

        public IObservable<Announcement> Announcement()
        {
            return AccountService.HttpGetRequest("announcements").Select(content => {
                var announcements = JsonValue.Parse(content) as JsonArray;
                // Only the first array element is used, and it is cast directly to JsonObject.
                var announcement = (announcements.Count > 0) ? (JsonObject)announcements[0] : null;
                if (announcement != null)
                {
                    return TALDANIA.Announcement.FromJson(announcement);
                }
                else
                {
                    // An empty array yields this built-in donate announcement instead of null.
                    return new Announcement() {
                        ButtonText = "DONATE",
                        Text = "Help us tell the stories that need to be told.",
                        Type = "donate",
                        Url = "https://taldania.org/donate"
                    };
                }
            });
        }

        public IObservable<Newscast> LatestNewscast()
        {
            return AccountService.HttpGetRequest("streams/newscast").Select(content => {
                var newscast = JsonValue.Parse(content) as JsonObject;
                return TALDANIA.Newscast.FromJson(newscast);
            });
        }

        /// <summary>
        /// The offset becomes a page number by integer division, and the page's items before the
        /// offset are dropped. For example, offset 25 with limit 10 asks for page 2, which starts at
        /// item 20, and returns its items from 25 on. A limit of zero throws DivideByZeroException.
        /// </summary>
        public IObservable<IList<Story>> NewsStories(int offset = 0, int limit = 10)
        {
            int pagenum = offset / limit;
            string query;
            using (var requestContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("page", pagenum.ToString()),
                new KeyValuePair<string, string>("per_page", limit.ToString()),
                new KeyValuePair<string, string>("require_image", "true"),
                new KeyValuePair<string, string>("require_audio", "true")}))
            {
                // The pairs are URL-encoded into the query; for offset 25 and limit 10 this gives
                // stories/home?page=2&per_page=10&require_image=true&require_audio=true.
                query = $"stories/home?{requestContent.ReadAsStringAsync().Result}";
            }
            return AccountService.HttpGetRequest(query).Select(content => {
                var stories = new List<Story>();
                var results = JsonValue.Parse(content) as JsonArray;
                foreach (var result in results)
                {
                    stories.Add(TALDANIA.Story.FromJson(result as JsonObject));
                }
                // Math.Min keeps the range valid on a short page: with offset 25, limit 10 and
                // only 3 items returned, min(5, 3) = 3 removes all of them instead of throwing.
                stories.RemoveRange(0, Math.Min(offset % limit, stories.Count));
                return stories;
            });
        }

        public IObservable<IList<Story>> StoriesForTerm(string term, int value, int offset = 0, int limit = 10)
        {
            var query = $"stories/search_term";
            // The page is computed, and its items before the offset dropped, the same way as in
            // NewsStories. A limit of zero throws before any request is made.
            int pagenum = offset / limit;
            // Unlike NewsStories, page, per_page and the flags go as JSON numbers and booleans
            // rather than strings.
            var requestContent = new JsonObject();
            requestContent.Add("term", term);
            requestContent.Add("value", value);
            requestContent.Add("page", pagenum);
            requestContent.Add("per_page", limit);
            // Images are required except when term is exactly podcasts.id, so a search by podcast
            // id can return stories without images.
            requestContent.Add("require_image", term != "podcasts.id");
            requestContent.Add("require_audio", true);

            // This search is a POST with a JSON body, unlike the GET with a form-encoded query in
            // NewsStories.
            return AccountService.HttpPostRequest(query, requestContent).Select(content => {
                var stories = new List<Story>();
                var results = JsonValue.Parse(content) as JsonArray;
                foreach (var result in results)
                {
                    stories.Add(TALDANIA.Story.FromJson(result as JsonObject));
                }
                stories.RemoveRange(0, Math.Min(offset % limit, stories.Count));
                return stories;
            });
        }

        public IObservable<List<Story>> FeaturedStories()
        {
            string query;
            using (var requestContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("require_image", "true"),
                new KeyValuePair<string, string>("require_audio", "true")}))
            {
                query = $"stories/top?{requestContent.ReadAsStringAsync().Result}";
            }
            return AccountService.HttpGetRequest(query).Select(content => {
                var stories = new List<Story>();
                var results = JsonValue.Parse(content) as JsonArray;

                // A response that is not an array yields an empty list; the foreach casts each
                // element to JsonObject, so a non-object element throws.
                if (results != null)
					{
                    foreach (JsonObject result in results)
                    {
                        stories.Add(TALDANIA.Story.FromJson(result));
                    }
                }

                return stories;
            });
        }

        public IObservable<IList<Series>> Series()
        {
            var query = $"series/latest";
            return AccountService.HttpGetRequest(query).Select(content => {
                var series = new List<Series>();
                var results = JsonValue.Parse(content) as JsonArray;
                foreach (var result in results)
                {
                    series.Add(TALDANIA.Series.FromJson(result as JsonObject));
                }
                return series;
            });
        }


        public IObservable<PodcastCollection> Podcasts(bool internalPodcasts, int page = 1, int perPage = 50)
        {
            // The collection is created once per call and captured by the selector, so every
            // response overwrites Podcasts on the same instance and returns it. Its Name is fixed
            // from internalPodcasts before any request is made.
            var podcastCollection = new PodcastCollection() {Name = internalPodcasts ? "TALDANIA" : "Partners"};

            // The flag is written with bool.ToString, so internal podcasts on the first page give
            // internal=True&page=1&per_page=50.
            var query = $"podcasts/prioritized?internal={internalPodcasts}&page={page}&per_page={perPage}";
            return AccountService.HttpGetRequest(query).Select(content => {
                var podcasts = new List<Podcast>();
                var results = JsonValue.Parse(content) as JsonArray;
                foreach (var podcast in results)
                {
                    podcasts.Add(TALDANIA.Podcast.FromJson(podcast as JsonObject));
                }
                // podcasts is a List<Podcast>, so the setter's cast keeps it.
                podcastCollection.Podcasts = podcasts;
				return podcastCollection;
            });
        }

        public IObservable<IList<Podcast>> AuthorPodcasts(int authorId)
        {
            var query = $"authors/{authorId}/podcasts";
            return AccountService.HttpGetRequest(query).Select(content => {
                var podcasts = new List<Podcast>();
                var results = JsonValue.Parse(content) as JsonArray;

                // A response that is not an array yields an empty list instead of throwing.
                if (results != null)
					{
                    foreach (var result in results)
                    {
                        podcasts.Add(TALDANIA.Podcast.FromJson(result as JsonObject));
                    }
                }

                return podcasts;
            });
        }

        public IObservable<IList<Tag>> AuthorTags(int authorId)
        {
            // The query caps the page at 10 tags; as in AuthorPodcasts, a response that is not an
            // array gives an empty list.
            var query = $"authors/{authorId}/tags?per_page=10";
            return AccountService.HttpGetRequest(query).Select(content => {
                var tags = new List<Tag>();
                var results = JsonValue.Parse(content) as JsonArray;

                if (results != null)
					{
                    foreach (var result in results)
                    {
                        tags.Add(TALDANIA.Tag.FromJson(result as JsonObject));
                    }
                }

                return tags;
            });
        }

        public IObservable<Ad> ChannelAdvertisement()
        {
            // Emits a single null at once, with no request made.
            return Observable.Return<Ad>(null);
        }

        public IObservable<IList<Program>> ChannelSchedule()
        {
            var query = $"schedule_items";
            return AccountService.HttpGetRequest(query).Select(content => {
                var programs = new List<Program>();
                // The response must be an array; programs keep its order.
                var results = JsonValue.Parse(content) as JsonArray;
                foreach (var result in results)
                {
                    programs.Add(TALDANIA.Program.FromJson(result as JsonObject));
                }
                return programs;
            });
        }

        public IObservable<Program> ChannelNowPlaying()
        {
            var query = $"schedule_items/current";
            return AccountService.HttpGetRequest(query).Select(content => {
                var json = JsonValue.Parse(content) as JsonObject;
                return TALDANIA.Program.FromJson(json);
            });
        }

        public IObservable<Story> Story(int storyId)
        {
            var query = $"stories/{storyId}";
            // Parses one story object; the id is part of the path, so nothing is sent in a query
            // or body.
            return AccountService.HttpGetRequest(query).Select(content => {
                var storyJson = JsonValue.Parse(content) as JsonObject;
                return TALDANIA.Story.FromJson(storyJson);
            });
        }

        public IObservable<Author> Author(int authorId)
        {
            throw new NotImplementedException();
        }

        public IObservable<Tag> Tag(int tagId)
        {
            throw new NotImplementedException();
        }

        public IObservable<Podcast> Podcast(int podcastId)
        {
            throw new NotImplementedException();
        }
    }
}
