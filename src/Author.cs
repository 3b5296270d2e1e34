/*
 * Builds an Author from JSON, parsing the optional nested organization and image with
 * Organization.FromJson and Asset.FromJson. Scalar fields fall back to 0 or an empty string when
 * absent.
 */
using System.Json;

namespace TALDANIA;

public class Author {

    public static Author FromJson(JsonObject author) {
        Organization organization = null;
        // The type pattern both checks and binds, so a missing or non-object value leaves
        // organization null instead of being passed on.
        if (author.ValueForKey("organization") is JsonObject organizationJson) {
            organization = Organization.FromJson(organizationJson);
        }

        Asset image = null;
        if (author.ValueForKey("image") is JsonObject imageJson) {
            image = Asset.FromJson(imageJson);
        }

        // Several properties take differently named keys: Bio from "description", TwitterUsername
        // from "twitter" and WebsiteUrl from "url".
        return new Author {
            Id = (int)(author.ValueForKey("id") ?? 0),
            Name = (string)(author.ValueForKey("name") ?? ""),
            Bio = (string)(author.ValueForKey("description") ?? ""),
            JobTitle = (string)(author.ValueForKey("job_title") ?? ""),
            Email = (string)(author.ValueForKey("email") ?? ""),
            TwitterUsername = (string)(author.ValueForKey("twitter") ?? ""),
            StoryCount = (int)(author.ValueForKey("story_count") ?? 0),
            WebsiteUrl = (string)(author.ValueForKey("url") ?? ""),
            Image = image,
            Organization = organization,
        };
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public string Bio { get; set; }
    public string JobTitle { get; set; }
    public string Topics { get; set; }
    public int StoryCount { get; set; }

    public string Email { get; set; }
    public string TwitterUsername { get; set; }
    public string WebsiteUrl { get; set; }
    public Asset Image { get; set; }
    public Organization Organization { get; set; }
}
