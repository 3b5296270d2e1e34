// Stands in for the station's backend: the content queries on its catalogue and the JSON shapes
// the app parses (stories, authors, tags, series, podcasts, schedule, newscast, announcements).
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace TALDANIA.Api;

public partial class Store
{
    readonly Catalogue cat;

    /// <summary>Every image path the catalogue names, under /images/.</summary>
    public bool IsImage(string path) => ImagePaths().Contains(path ?? "");

    IEnumerable<string> ImagePaths() =>
        cat.Stories.SelectMany(s => Enumerable.Range(1, s.Images).Select(n => StoryImage(s, n)))
            .Concat(cat.Authors.Select(a => $"authors/{a.Id}.png"))
            .Concat(cat.Series.Select(s => $"series/{s.Id}.png")).Concat(cat.Series.Select(s => $"series/{s.Id}-cover.png"))
            .Concat(cat.Podcasts.Select(p => $"podcasts/{p.Id}.png")).Concat(cat.Podcasts.Select(p => $"podcasts/{p.Id}-cover.png"))
            .Concat(cat.Schedule.Select((p, i) => $"programs/{i + 1}.png"))
            .Concat(cat.Ads.Select(a => $"ads/{a.Id}-300x250.png"));

    /// <summary>Seconds of the audio file with this name, or null if the catalogue has none.</summary>
    public int? AudioSeconds(string name)
    {
        foreach (var s in cat.Stories) if (s.DurationSeconds > 0 && name == $"story-{s.Id}.mp3") return s.DurationSeconds;
        foreach (var n in cat.Newscasts) if (name == $"newscast-{n.Id}.mp3") return n.DurationSeconds;
        foreach (var a in cat.Ads) if (name == $"ad-{a.Id}.mp3") return a.DurationSeconds;
        return null;
    }

    static string StoryImage(StoryData s, int n) => n == 1 ? $"stories/{s.Id}.png" : $"stories/{s.Id}-{n}.png";
    string SiteUrl(string section, int id) => $"{cat.Site}{section}/{id}";
    static string Iso(DateTimeOffset t) => t.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
    static string Humanize(int seconds) => seconds < 60 ? $"{seconds} sec" : $"{seconds / 60} min";

    IEnumerable<StoryData> Newest(IEnumerable<StoryData> stories) => stories.OrderByDescending(s => s.Date).ThenByDescending(s => s.Id);
    IEnumerable<StoryData> AuthorStories(int id) => cat.Stories.Where(s => s.AuthorIds.Contains(id));
    IEnumerable<StoryData> SeriesStories(SeriesData x) =>
        cat.Stories.Where(s => x is PodcastData ? s.PodcastIds.Contains(x.Id) : s.SeriesIds.Contains(x.Id));
    static IEnumerable<StoryData> Require(IEnumerable<StoryData> stories, bool image, bool audio) =>
        stories.Where(s => (!image || s.Images > 0) && (!audio || s.DurationSeconds > 0));
    static IEnumerable<T> Page<T>(IEnumerable<T> items, int page, int perPage) =>
        items.Skip(Math.Max(0, page) * Math.Max(1, perPage)).Take(Math.Max(1, perPage));

    static JsonObject Asset(string b, int id, string path, int width, int height, string title, string caption = "", string provider = "") => new()
    {
        ["id"] = id, ["src"] = b + "images/" + path, ["width"] = width, ["height"] = height, ["file_type"] = "image",
        ["caption"] = caption, ["copyright"] = "", ["provider"] = provider, ["title"] = title
    };

    JsonObject OrgJson(int id) =>
        cat.Organizations.Where(o => o.Id == id).Select(o => new JsonObject { ["id"] = o.Id, ["name"] = o.Name, ["internal"] = o.Internal }).FirstOrDefault();

    JsonObject AuthorJson(string b, AuthorData a)
    {
        var json = new JsonObject
        {
            ["id"] = a.Id, ["name"] = a.Name, ["description"] = a.Description ?? "", ["job_title"] = a.JobTitle ?? "",
            ["story_count"] = AuthorStories(a.Id).Count(), ["image"] = Asset(b, 1000 + a.Id, $"authors/{a.Id}.png", 800, 800, a.Name)
        };
        if (a.Email != null) json["email"] = a.Email;
        if (a.Twitter != null) json["twitter"] = a.Twitter;
        if (a.Url != null) json["url"] = a.Url;
        if (OrgJson(a.OrganizationId) is { } org) json["organization"] = org;
        return json;
    }

    JsonObject TagJson(TagData t) => new()
    {
        ["id"] = t.Id, ["name"] = t.Name, ["url"] = SiteUrl("tags", t.Id), ["story_count"] = cat.Stories.Count(s => s.TagIds.Contains(t.Id))
    };

    /// <summary>A series or podcast; its recent stories only where asked (never inside a story).</summary>
    JsonObject SeriesJson(string b, SeriesData x, bool withStories)
    {
        var podcast = x as PodcastData;
        var folder = podcast != null ? "podcasts" : "series";
        var (w, h) = podcast != null ? (1400, 1400) : (1200, 800);
        var json = new JsonObject
        {
            ["id"] = x.Id, ["name"] = x.Name, ["description"] = x.Description ?? "", ["url"] = SiteUrl(folder, x.Id),
            ["story_count"] = SeriesStories(x).Count(),
            ["image"] = Asset(b, 2000 + x.Id * 2, $"{folder}/{x.Id}.png", w, h, x.Name),
            ["cover_image"] = Asset(b, 2001 + x.Id * 2, $"{folder}/{x.Id}-cover.png", w, h, x.Name)
        };
        if (podcast != null)
        {
            json["hosts"] = Array(podcast.HostIds.Select(id => cat.Authors.FirstOrDefault(a => a.Id == id)).Where(a => a != null).Select(a => AuthorJson(b, a)));
            if (OrgJson(podcast.OrganizationId) is { } org) json["organization"] = org;
        }
        if (withStories)
            json["stories"] = Array(Newest(Require(SeriesStories(x), false, true)).Take(5).Select(s => StoryJson(b, s)));
        return json;
    }

    JsonObject AudioJson(string b, StoryData s)
    {
        var json = new JsonObject
        {
            ["duration_seconds"] = s.DurationSeconds, ["duration_humanized"] = Humanize(s.DurationSeconds),
            ["original_mp3_url"] = $"{b}audio/story-{s.Id}.mp3", ["include_ads"] = s.IncludeAds
        };
        if (s.TapStationId != null) json["tap_station_id"] = s.TapStationId;
        return json;
    }

    JsonObject StoryJson(string b, StoryData s)
    {
        var org = cat.Organizations.FirstOrDefault(o => o.Id == s.OrganizationId);
        var images = Enumerable.Range(1, s.Images)
            .Select(n => Asset(b, s.Id * 10 + n, StoryImage(s, n), 1600, 1067, s.TeaserTitle ?? s.Title, n == 1 ? s.Title : "", org?.Name ?? ""));
        var json = new JsonObject
        {
            ["id"] = s.Id, ["title"] = s.Title, ["teaser_title"] = s.TeaserTitle ?? s.Title, ["excerpt"] = s.Excerpt ?? "",
            ["url"] = SiteUrl("stories", s.Id), ["story_date"] = s.Date.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
            ["authors"] = Array(cat.Authors.Where(a => s.AuthorIds.Contains(a.Id)).Select(a => AuthorJson(b, a))),
            ["tags"] = Array(cat.Tags.Where(t => s.TagIds.Contains(t.Id)).Select(TagJson)),
            ["series"] = Array(cat.Series.Where(x => s.SeriesIds.Contains(x.Id)).Select(x => SeriesJson(b, x, false))),
            ["podcasts"] = Array(cat.Podcasts.Where(x => s.PodcastIds.Contains(x.Id)).Select(x => SeriesJson(b, x, false))),
            ["images"] = Array(images),
            ["story_audios"] = Array(s.DurationSeconds > 0 ? new[] { AudioJson(b, s) } : System.Array.Empty<JsonObject>())
        };
        if (OrgJson(s.OrganizationId) is { } orgJson) json["organization"] = orgJson;
        if (s.Images > 0) json["primary_image"] = images.First();
        if (s.DurationSeconds > 0) json["primary_audio"] = AudioJson(b, s);
        return json;
    }

    // ---- queries -----------------------------------------------------------------------------

    public JsonArray HomeStories(string b, int page, int perPage, bool image, bool audio)
    {
        lock (gate) return Array(Page(Newest(Require(cat.Stories, image, audio)), page, perPage).Select(s => StoryJson(b, s)));
    }

    /// <summary>Featured stories by rank, topped up with the newest so there are always at least five.</summary>
    public JsonArray TopStories(string b, bool image, bool audio)
    {
        lock (gate)
        {
            var stories = Require(cat.Stories, image, audio).ToList();
            var top = stories.Where(s => s.FeaturedRank != null).OrderBy(s => s.FeaturedRank).ToList();
            top.AddRange(Newest(stories.Except(top)).Take(Math.Max(0, 5 - top.Count)));
            return Array(top.Select(s => StoryJson(b, s)));
        }
    }

    public JsonArray SearchTerm(string b, JsonObject body)
    {
        var term = (Str(body, "term") ?? "").ToLowerInvariant();
        int value = Int(body, "value") ?? 0;
        Func<StoryData, bool> match = term switch
        {
            "authors.id" => s => s.AuthorIds.Contains(value),
            "series.id" or "series" => s => s.SeriesIds.Contains(value),
            "podcasts.id" or "podcast" => s => s.PodcastIds.Contains(value),
            "tags.id" or "tag" => s => s.TagIds.Contains(value),
            _ => throw new ApiError(422, $"Unknown search term '{term}'.")
        };
        lock (gate)
        {
            var found = Require(cat.Stories.Where(match), Bool(body, "require_image") ?? false, Bool(body, "require_audio") ?? false);
            return Array(Page(Newest(found), Int(body, "page") ?? 0, Int(body, "per_page") ?? 10).Select(s => StoryJson(b, s)));
        }
    }

    public JsonObject Story(string b, int id)
    {
        lock (gate) return StoryJson(b, cat.Stories.FirstOrDefault(s => s.Id == id) ?? throw new ApiError(404, "Not found"));
    }

    /// <summary>Series ordered by their newest story, each with its recent stories.</summary>
    public JsonArray LatestSeries(string b)
    {
        lock (gate)
            return Array(cat.Series.OrderByDescending(x => SeriesStories(x).Select(s => s.Date).DefaultIfEmpty().Max())
                .Select(x => SeriesJson(b, x, true)));
    }

    public JsonArray PrioritizedPodcasts(string b, bool isInternal, int page, int perPage)
    {
        lock (gate)
            return Array(Page(cat.Podcasts.Where(p => cat.Organizations.Any(o => o.Id == p.OrganizationId && o.Internal == isInternal))
                .OrderBy(p => p.Priority).ThenBy(p => p.Name), page, perPage).Select(p => SeriesJson(b, p, true)));
    }

    public JsonArray AuthorPodcasts(string b, int authorId)
    {
        lock (gate) return Array(cat.Podcasts.Where(p => p.HostIds.Contains(authorId)).Select(p => SeriesJson(b, p, true)));
    }

    /// <summary>The tags of the author's stories, most frequent first.</summary>
    public JsonArray AuthorTags(int authorId, int perPage)
    {
        lock (gate)
            return Array(AuthorStories(authorId).SelectMany(s => s.TagIds).GroupBy(id => id)
                .OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Take(Math.Max(1, perPage))
                .Select(g => cat.Tags.FirstOrDefault(t => t.Id == g.Key)).Where(t => t != null).Select(TagJson));
    }

    /// <summary>Today's programmes (local time) from the one on air now to the end of the day.</summary>
    IEnumerable<(JsonObject Json, DateTimeOffset Start)> Today(string b, DateTimeOffset now)
    {
        var midnight = new DateTimeOffset(DateTime.Today);
        static int Minutes(string hhmm) => int.Parse(hhmm[..2]) * 60 + int.Parse(hhmm[3..]);
        return cat.Schedule.Select((p, i) => (p, i, start: midnight.AddMinutes(Minutes(p.Start)), end: midnight.AddMinutes(Minutes(p.End))))
            .Where(x => x.end > now).OrderBy(x => x.start)
            .Select(x => (new JsonObject
            {
                ["id"] = x.i + 1, ["name"] = x.p.Name, ["start_time"] = Iso(x.start), ["end_time"] = Iso(x.end),
                ["image"] = Asset(b, 3000 + x.i + 1, $"programs/{x.i + 1}.png", 600, 600, x.p.Name)
            }, x.start));
    }

    public JsonArray Schedule(string b) { lock (gate) return Array(Today(b, DateTimeOffset.Now).Select(p => p.Json)); }

    public JsonObject OnAir(string b)
    {
        lock (gate)
        {
            var now = DateTimeOffset.Now;
            return Today(b, now).Where(p => p.Start <= now).Select(p => p.Json).FirstOrDefault()
                ?? throw new ApiError(404, "Nothing is on air now.");
        }
    }

    public JsonObject Newscast(string b)
    {
        lock (gate)
        {
            var n = cat.Newscasts.OrderBy(x => x.MinutesAgo).FirstOrDefault() ?? throw new ApiError(404, "Not found");
            var updated = TruncateToSecond(DateTimeOffset.UtcNow.AddMinutes(-n.MinutesAgo));
            return new JsonObject
            {
                ["id"] = n.Id, ["title"] = n.Title, ["last_updated"] = updated.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                ["duration_seconds"] = n.DurationSeconds, ["duration_formatted"] = Humanize(n.DurationSeconds).ToUpperInvariant(),
                ["high_quality_source"] = $"{b}audio/newscast-{n.Id}.mp3"
            };
        }
    }

    public JsonArray Announcements()
    {
        lock (gate)
            return Array(cat.Announcements.Where(a => a.Active).OrderByDescending(a => a.BreakingNews).ThenByDescending(a => a.Id)
                .Select(a => new JsonObject
                {
                    ["id"] = a.Id, ["headline"] = a.Headline, ["button_text"] = a.ButtonText ?? "",
                    ["button_url"] = a.ButtonUrl ?? "", ["breaking_news"] = a.BreakingNews
                }));
    }

    /// <summary>The article page the app shows in its web view; null for an unknown story.</summary>
    public string StoryHtml(string b, int id)
    {
        lock (gate)
        {
            var s = cat.Stories.FirstOrDefault(x => x.Id == id);
            if (s == null) return null;
            static string E(string text) => WebUtility.HtmlEncode(text ?? "");
            var authors = string.Join(", ", cat.Authors.Where(a => s.AuthorIds.Contains(a.Id)).Select(a => a.Name));
            var html = new StringBuilder()
                .Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\">")
                .Append($"<title>{E(s.Title)}</title></head>\n<body><article>\n<h1>{E(s.Title)}</h1>\n")
                .Append($"<p class=\"byline\">By {E(authors)} &middot; <time datetime=\"{Iso(s.Date)}\">{s.Date:MMMM d, yyyy}</time></p>\n");
            if (s.Images > 0) html.Append($"<img src=\"{b}images/{StoryImage(s, 1)}\" alt=\"{E(s.Title)}\" width=\"100%\">\n");
            foreach (var paragraph in s.Body ?? new[] { s.Excerpt })
                html.Append($"<p>{E(paragraph)}</p>\n");
            return html.Append("</article></body></html>\n").ToString();
        }
    }
}
