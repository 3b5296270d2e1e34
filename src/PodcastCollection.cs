/*
 * A named group of podcasts; StoryService.Podcasts names one and then fills its list.
 */
using System.Json;
using System.Collections.Generic;

namespace TALDANIA
{
    public class PodcastCollection
    {
        public int Id {get;set;}
        public string Name {get;set;}
		public string Description {get;set;}
        public string PhotoUrl {get;set;}

        List<Podcast> _podcasts = new List<Podcast>();
        /// <summary>
        /// The setter keeps a value only if it is a List&lt;Podcast&gt;; any other IList leaves the
        /// field null.
        /// </summary>
        public IList<Podcast> Podcasts {get {return _podcasts;} set {_podcasts = value as List<Podcast>; }}

        public static PodcastCollection FromJson(JsonObject podcastCollection)
        {
            return new PodcastCollection();
        }
    }
}
