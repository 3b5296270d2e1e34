/*
 * Represents one add, remove or move action on a named playlist. ToJson and FromJson round-trip
 * only the action, position and story id; PlaylistName and the Story object are not written, so
 * events read back carry a bare StoryId.
 */
using System.Json; 
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALDANIA
{
    public class PlaylistEvent
    {
		public string PlaylistName;
		public string EventAction;
		public Story Story;
		public int StoryId;
		public int Position;

		public static PlaylistEvent FromJson(JsonObject playlistEvent)
        {
            var result = new PlaylistEvent
            {
                StoryId = JsonHelper.ValueForKey(playlistEvent, "story_id") ?? 0,
                EventAction = JsonHelper.ValueForKey(playlistEvent, "action") ?? "",
                Position = JsonHelper.ValueForKey(playlistEvent, "position") ?? 0
            };
            return result;
        }

		public string ToJson()
		{
			var dictionary = new Dictionary<string, object>
			{
				{ "action", EventAction },
				{ "position", Position },
				{ "story_id", StoryId }
			};
			return JsonConvert.SerializeObject(dictionary);
		}
    }
}
