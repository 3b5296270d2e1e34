/*
 * Stores playback progress for one story and maps it to the server's JSON names:
 * last_percent_played becomes CurrentProgress and farthest_percent_played becomes
 * FurthestProgress. FromJson defaults the numbers to 0. ToJson writes all five fields, and its
 * output is what the offline service caches and reads back through FromJson.
 */
using System.Json; 
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALDANIA
{
    public class StoryProgress
    {
        public int Id { get; set; }
        public int StoryId { get; set; }
        public float CurrentProgress { get; set; }
		public float FurthestProgress { get; set; }
        public string UpdatedAt { get; set; }
        public static StoryProgress FromJson(JsonObject storyProgress) {
            var result = new StoryProgress {
                Id = JsonHelper.ValueForKey(storyProgress, "id") ?? 0, 
                StoryId = JsonHelper.ValueForKey(storyProgress, "story_id") ?? 0, 
                CurrentProgress = JsonHelper.ValueForKey(storyProgress, "last_percent_played") ?? 0.0, 
                FurthestProgress = JsonHelper.ValueForKey(storyProgress, "farthest_percent_played") ?? 0.0
            };
            // This is assigned outside the initializer with no fallback, so it keeps whatever the
            // helper returns, including null.
            result.UpdatedAt = JsonHelper.ValueForKey(storyProgress, "updated_at");
            return result;
        }

        public string ToJson()
        {
            var dictionary = new Dictionary<string, object>
            {
                { "id", Id },
                { "story_id", StoryId },
				{ "last_percent_played", CurrentProgress },
				{ "farthest_percent_played", FurthestProgress },
                { "updated_at", UpdatedAt }
            };
            return JsonConvert.SerializeObject(dictionary);
        }
    }
}
