/*
 * Extends Series with a list of host Authors and reports its taxonomy type as "Podcast". The JSON
 * constructor lets Series read description, images and stories first, then appends each "hosts"
 * entry and reads Internal from the nested organization.
 */
using System.Collections.Generic;
using System.Json;

namespace TALDANIA {

    public class Podcast : Series {

        public Podcast() { }

        public Podcast(JsonObject obj) : base(obj) {
            if (obj.ValueForKey("hosts") is JsonArray hostsJson) {
                // The foreach casts each element to JsonObject, so a non-object host entry throws.
                foreach (JsonObject hostJson in hostsJson) {
                    var host = Author.FromJson(hostJson);
                    Authors.Add(host);
                }
            }
            if (obj.ValueForKey("organization") is JsonObject orgJson) {
                // Internal stays false when organization is absent or has no internal flag.
                Internal = (bool)(orgJson.ValueForKey("internal") ?? false);
            }
        }

        public static Podcast FromJson(JsonObject obj) {
            return new Podcast(obj);
        }

        public override string TaxonomyType {
            get { return "Podcast"; }
        }

        public override bool CanSubscribe {
            get { return true; }
        }

        private List<Author> _authors = new List<Author>();
        public IList<Author> Authors {
            get { return _authors; }
            set { _authors = value as List<Author>; }
        }
    }
}
