/*
 * Holds a listener's push and download preferences read from JSON. Missing flags default to false,
 * except WifiDownloadsOnly, which defaults to true so that downloads stay off carrier data unless
 * the listener opted in.
 */
using System;
using System.Json; 

namespace TALDANIA
{
    public class Listener
    {
        public int Id { get; set; }
        public Boolean PushBreakingNews { get; set; }
        public Boolean PushAnnouncements { get; set; }
        public Boolean WifiDownloadsOnly { get; set; }
        public static Listener FromJson(JsonObject listener) {
            Listener result = new Listener {
                Id = JsonHelper.ValueForKey(listener, "id") ?? 0, 
                PushBreakingNews = JsonHelper.ValueForKey(listener, "push_breaking") ?? false,
                PushAnnouncements = JsonHelper.ValueForKey(listener, "push_announcements") ?? false,
                WifiDownloadsOnly = JsonHelper.ValueForKey(listener, "wifi_story_download") ?? true
            };
            return result;
        }
    }
}
