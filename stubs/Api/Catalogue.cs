// Stands in for the station's backend: the shape of its catalogue, seeded from catalogue.json.
using System.Text.Json;

namespace TALDANIA.Api;

public record Catalogue(string Site, List<OrgData> Organizations, List<AuthorData> Authors, List<TagData> Tags,
    List<SeriesData> Series, List<PodcastData> Podcasts, List<StoryData> Stories, List<ProgramData> Schedule,
    List<NewscastData> Newscasts, List<AnnouncementData> Announcements, List<AdData> Ads, List<UserData> Users)
{
    public static Catalogue Load(string path) =>
        JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(path),
            new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower });
}

public record OrgData(int Id, string Name, bool Internal);

public record AuthorData(int Id, string Name, string Description, string JobTitle, string Email, string Twitter, string Url, int OrganizationId);

public record TagData(int Id, string Name);

public record SeriesData(int Id, string Name, string Description);

public record PodcastData(int Id, string Name, string Description, int OrganizationId, int[] HostIds, int Priority)
    : SeriesData(Id, Name, Description);

/// <summary>
/// A story: <c>Images</c> counts its images (0: none; the first is the primary one) and
/// <c>DurationSeconds</c> its audio (0: no audio). <c>Date</c> is set at load from <c>HoursAgo</c>.
/// </summary>
public record StoryData(int Id, string Title, string TeaserTitle, string Excerpt, string[] Body, double HoursAgo,
    int OrganizationId, int[] AuthorIds, int[] TagIds, int[] SeriesIds, int[] PodcastIds, int Images,
    int DurationSeconds, string TapStationId, bool IncludeAds, int? FeaturedRank)
{
    public int[] SeriesIds { get; init; } = SeriesIds ?? System.Array.Empty<int>();
    public int[] PodcastIds { get; init; } = PodcastIds ?? System.Array.Empty<int>();
    public DateTimeOffset Date { get; set; }
}

/// <summary>A slot of the daily schedule, "HH:MM" local time ("24:00" ends the day).</summary>
public record ProgramData(string Name, string Start, string End);

public record NewscastData(int Id, string Title, double MinutesAgo, int DurationSeconds);

public record AnnouncementData(int Id, string Headline, string ButtonText, string ButtonUrl, bool BreakingNews, bool Active);

public record AdData(int Id, string Title, int DurationSeconds, string ClickUrl, string[] Ttags, int Weight);

public record UserData(string Email, string PhoneNumber, string FirstName, string LastName, string Password);
