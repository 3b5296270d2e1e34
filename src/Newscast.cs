/*
 * Turns a JSON news item into a Newscast whose Audio holds the duration and MP3 address, using
 * fixed defaults for any key the lookup returns nothing for: id 0, empty title, date and source.
 */
using System;
using System.Json;

namespace TALDANIA
{
    public class Newscast
    {
        public static Newscast FromJson(JsonObject newscast)
        {
            // A missing duration gives 180 seconds with the label "3 MINS".
            var audio = new Audio
            {
                DurationInSeconds = (int)(JsonHelper.ValueForKey(newscast, "duration_seconds") ?? 180),
                FormattedDuration = (string)(JsonHelper.ValueForKey(newscast, "duration_formatted") ?? "3 MINS"),
                Mp3Url = (string)(JsonHelper.ValueForKey(newscast, "high_quality_source") ?? "")
            };

            // ImageUrl and ImageRatio are not set here, so they stay null and zero unless
            // something assigns them later.
            return new Newscast
            {
                Id = (int)(JsonHelper.ValueForKey(newscast, "id") ?? 0),
                Title = (string)(JsonHelper.ValueForKey(newscast, "title") ?? ""),
                PublishDate = (string)(JsonHelper.ValueForKey(newscast, "last_updated") ?? ""),
                Audio = audio
            };
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public string PublishDate { get; set; }
        public string ImageUrl { get; set; }
        public Single ImageRatio { get; set; }
        public Audio Audio { get; set; }
    }
}
