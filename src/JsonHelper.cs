/*
 * Helpers that read optional values from a JsonObject, returning null or a fallback when the key
 * is absent.
 */
using System;
using System.Json;

namespace TALDANIA
{
    public static class JsonHelper
    {
        public static JsonValue ValueForKey(this JsonObject json, string key)
        {
            JsonValue value = null;
            if (json.TryGetValue(key, out value))
                return value;
            return null;
        }

        public static string FormattedDurationForKey(JsonObject json, string key)
        {
            var seconds = ValueForKey(json, key);
            if (seconds != null)
                return $"{seconds} sec";

            return null;
        }

        public static DateTime DateTimeForKey(JsonObject json, string key)
        {
            // A missing key yields the current local time; a present one is parsed with
            // DateTime.Parse in the current culture.
            var timestamp = (string)ValueForKey(json, key);
            if (timestamp != null)
                return DateTime.Parse(timestamp);
            else
                return DateTime.Now;
        }
    }
}
