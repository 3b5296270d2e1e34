/*
 * Builds a Series taxonomy from JSON on top of what the Taxonomy base reads, adding description,
 * image, cover image and recent stories. Only stories that parse to a non-null Story with a
 * primary audio are kept, and the first kept one becomes FeaturedStory.
 */
using System.Collections.Generic;
using System.Json;

namespace TALDANIA;

public class Series : Taxonomy {

    public Series() : base() { }

    public Series(JsonObject obj) : base(obj) {
        Description = (string)(obj.ValueForKey("description") ?? "");
        if (obj.ValueForKey("image") is JsonObject imageJson) {
            Image = Asset.FromJson(imageJson);
        }
        if (obj.ValueForKey("cover_image") is JsonObject coverImageJson) {
            CoverImage = Asset.FromJson (coverImageJson);
        }
        
        // RecentStories is created only here, so an instance made with the parameterless
        // constructor has it null.
        RecentStories = new List<Story>();
        if (obj.ValueForKey("stories") is JsonArray storiesJson) {
            foreach (JsonValue storyJson in storiesJson) {
                Story story = Story.FromJson (storyJson as JsonObject);
                // Story.FromJson returns null when its initializer throws, so this check skips
                // those as well as stories without a primary audio.
                if (story != null && story.PrimaryAudio != null) {
                    RecentStories.Add(story);
                }
            }
        }
        // With no qualifying stories FeaturedStory is not assigned here at all.
        if (RecentStories.Count > 0) {
            FeaturedStory = RecentStories [0];
        }
    }

    public static Series FromJson(JsonObject obj) {
        return new Series(obj);
    }

    public override string TaxonomyType {
        get { return "Series"; }
    }

    public override bool CanSubscribe {
        get { return true; }
    }

    public Asset Image { get; set; }
    public IList<Story> RecentStories { get; set; }
    public bool Internal { get; set; }
}
