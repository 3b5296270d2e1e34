/*
 * Reads an organization's id, name and abbreviation from JSON, using 0 and empty-string fallbacks,
 * and keeps the source object in Json for any fields not mapped to properties.
 */
using System;
using System.Json;

namespace TALDANIA
{
    public class Organization
    {
        public static Organization FromJson(JsonObject organization) {
            Organization result = new Organization {
                Id = JsonHelper.ValueForKey(organization, "id") ?? 0, 
                Name = JsonHelper.ValueForKey(organization, "name") ?? "",
                Abbreviation = JsonHelper.ValueForKey(organization, "abbreviation") ?? "",
                Json = organization
            };
            return result;
        }

		public JsonValue Json { get; set; }
        public int Id { get; set; }
        public String Name { get; set; }
        public String Abbreviation { get; set; }
    }
}
