/*
 * Maps an announcement JSON object to display fields, defaulting missing strings to empty and a
 * missing breaking flag to false.
 */
using System.Json;

namespace TALDANIA {

    public class Announcement {

        public static Announcement FromJson(JsonObject announcement) {
            var news = new Announcement();

            bool isBreaking = (bool)(announcement.ValueForKey("breaking_news") ?? false);
            // A true breaking_news value marks the item "announcement"; anything else makes it a
            // plain "link".
            news.Type = (isBreaking) ? "announcement" : "link";
            news.ButtonText = (string)(announcement.ValueForKey("button_text") ?? "");
            news.Url = (string)(announcement.ValueForKey("button_url") ?? "");
            news.Text = (string)(announcement.ValueForKey("headline") ?? "");
            return news;
        }

        public string Type { get; set; }
        public string Text { get; set; }
        public string ButtonText { get; set; }
        public string Url { get; set; }
    }
}
