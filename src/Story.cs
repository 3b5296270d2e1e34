/*
 * Builds a Story from a JSON object by first parsing each nested list and single object through
 * its own FromJson method, then assembling everything in one object initializer. Errors inside
 * that initializer are caught, printed to the console and turn into a null return, which Series
 * relies on when it filters stories. Equality and hash code use only Id, so two stories with the
 * same id count as the same item in sets and as dictionary keys.
 */
using System;
using static System.Console;
using System.Json;
using System.Collections.Generic;

namespace TALDANIA;

public class Story {

    /// <summary>
    /// Exceptions thrown while parsing the nested lists and objects happen before the try block and
    /// propagate to the caller instead of producing null.
    /// </summary>
    public static Story FromJson(JsonObject story) {
        var authors = new List<Author>();
        if (story.ValueForKey("authors") is JsonArray authorsJson) {
            foreach (JsonValue authorJson in authorsJson) {
                // Author entries are converted with as, so a non-object element reaches
                // Author.FromJson as null, whereas the tag, series, podcast and audio loops cast
                // in foreach and throw on such an element.
                var author = Author.FromJson(authorJson as JsonObject);
                authors.Add(author);
            }
        }

        var tags = new List<Tag>();
        if (story.ValueForKey("tags") is JsonArray tagsJson) {
            foreach (JsonObject tagJson in tagsJson) {
                var tag = Tag.FromJson(tagJson);
                tags.Add(tag);
            }
        }

        var series = new List<Series>();
        if (story.ValueForKey("series") is JsonArray seriesJson) {
            foreach (JsonObject seriesItemJson in seriesJson) {
                // global:: is needed because inside this class Series also names the IList<Series>
                // property, so a plain Series.FromJson would resolve against the property.
                var seriesItem = global::TALDANIA.Series.FromJson(seriesItemJson);
                series.Add(seriesItem);
            }
        }

        var podcasts = new List<Podcast>();
        if (story.ValueForKey("podcasts") is JsonArray podcastsJson) {
            foreach (JsonObject podcastJson in podcastsJson) {
                var podcast = Podcast.FromJson(podcastJson);
                podcasts.Add(podcast);
            }
        }

        var audios = new List<Audio>();
        if (story.ValueForKey("story_audios") is JsonArray audiosJson) {
            foreach (JsonObject audioJson in audiosJson) {
                var audio = Audio.FromJson(audioJson);
                audios.Add(audio);
            }
        }

        Asset primaryImage = null;
        if (story.ValueForKey("primary_image") is JsonObject primaryImageJson) {
            primaryImage = Asset.FromJson(primaryImageJson);
        }

        var images = new List<Asset>();
        if (story.ValueForKey("images") is JsonArray imagesJson) {
            foreach (JsonObject imageJson in imagesJson) {
                var image = Asset.FromJson(imageJson);
                images.Add(image);
            }
        }
        
        Audio primaryAudio = null;
        if (story.ValueForKey("primary_audio") is JsonObject primaryAudioJson) {
            primaryAudio = Audio.FromJson(primaryAudioJson);
        }
        
        Organization organization = null;
        if (story.ValueForKey("organization") is JsonObject organizationJson) {
            organization = Organization.FromJson(organizationJson);
        }

        Story result = null;
        // An explicit cast throws when a value has another JSON type, for example an id sent as a
        // string; that is caught below and the method returns null.
        try {
            result = new Story {
                Id = (int)(story.ValueForKey("id") ?? 0),
                Title = (string)(story.ValueForKey("title") ?? ""),
                TeaserTitle = (string)(story.ValueForKey("teaser_title") ?? ""),
                TeaserText = (string)(story.ValueForKey("excerpt") ?? ""),
                Url = (string) (story.ValueForKey("url") ?? ""),
                PublishedAt = (string)(story.ValueForKey("story_date") ?? ""),
                PrimaryAudio = primaryAudio,
                Audios = audios,
                PrimaryImage = primaryImage,
                Images = images,
                Authors = authors,
                Tags = tags,
                Series = series,
                Organization = organization,

                // Default feedback details.
                FeedbackButtonText = "Send an Email",
                FeedbackDistributionList = (new Settings ()).FeedbackDistributionList,
                FeedbackDetails = "Tell us!",
                FeedbackHeadline = "Have a story that we should be talking about?",

                // keep original json object
                Json = story
            };
        } catch (Exception e) {
            // Only the message is written to the console; the stack trace and exception type are
            // discarded.
            WriteLine (e.Message);
        }
        return result;
    }

    public JsonValue Json { get; set; }
    
    public int Id { get; set; }
    public string Title { get; set; }
    public string TeaserTitle { get; set; }
    public string TeaserText { get; set; }
    public string Url { get; set; }
    public Audio PrimaryAudio { get; set; }
    public Organization Organization { get; set; }

    private List<Audio> _audios = new List<Audio>();
    public IList<Audio> Audios {
        get { return _audios; }
        set { _audios = value as List<Audio>; }
    }

    public Asset PrimaryImage { get; set; }
        
    private List<Asset> _images = new List<Asset>();
    public IList<Asset> Images {
        get { return _images; }
        set { _images = value as List<Asset>; }
    }

    private List<Author> _authors = new List<Author>();
    public IList<Author> Authors {
        get { return _authors; }
        set { _authors = value as List<Author>; }
    }

    private List<Tag> _tags = new List<Tag>();
    public IList<Tag> Tags {
        get { return _tags; }
        set { _tags = value as List<Tag>; }
    }

    private List<Series> _series = new List<Series>();
    public IList<Series> Series {
        get { return _series; }
        set { _series = value as List<Series>; }
    }

    public string PublishedAt { get; set; }
    public string FeedbackButtonText { get; set; }
    public string FeedbackDistributionList { get; set; }
    public string FeedbackDetails { get; set; }
    public string FeedbackHeadline { get; set; }

    /// <summary>
    /// Two stories are equal when their Ids match, so every story parsed without an "id" key gets
    /// Id 0 and equals every other such story.
    /// </summary>
    public override bool Equals (object obj)
    {
        Story other = obj as Story;
        if (other != null && other.Id == this.Id) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hashing on Id alone keeps GetHashCode consistent with Equals.
    /// </summary>
    public override int GetHashCode ()
    {
        return this.Id.GetHashCode ();
    }
}
