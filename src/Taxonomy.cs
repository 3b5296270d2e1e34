/*
 * Builds taxonomy records from JSON objects read through JsonHelper. One is a subscription wrapper
 * that copies fields from a nested taxonomy object. The other is a base Taxonomy whose virtual
 * members let subtypes supply a description, cover image, type and subscription support.
 */
using System;
using System.Json;

namespace TALDANIA
{
	public class TaxonomySubscription
	{	
		public int Id { get; set; }
		public int TaxonomyId { get; set;}
		public string Name { get; set;}
		public string Url { get; set;}
		public string Type { get; set;}
		public int StoryCount{ get; set;}

		public static TaxonomySubscription FromJson(JsonObject subscription)
		{
			var result = new TaxonomySubscription ();
			// Only the subscription id falls back to 0. The nested fields are read without
			// fallbacks, and a missing taxonomy object leaves them at their defaults.
			result.Id = (int)(JsonHelper.ValueForKey (subscription, "id") ?? 0);
			var taxonomyObject = JsonHelper.ValueForKey (subscription, "taxonomy") as JsonObject;
			if (taxonomyObject != null) {
				result.TaxonomyId = (int)JsonHelper.ValueForKey (taxonomyObject, "id");
				result.Name = (string)JsonHelper.ValueForKey (taxonomyObject, "name");
				result.Url = (string)JsonHelper.ValueForKey (taxonomyObject, "url");
				result.Type = (string)JsonHelper.ValueForKey (taxonomyObject, "taxonomy_type");
				result.StoryCount = (int)JsonHelper.ValueForKey (taxonomyObject, "story_count");
			}
			return result;
		}
	}

	public class Taxonomy
	{
		public Taxonomy()
		{
		}

		public Taxonomy(JsonObject obj)
		{
			// Missing values fall back to 0 or an empty string.
			this.Id = (int)(JsonHelper.ValueForKey (obj, "id") ?? 0);
			this.Name = (string)(JsonHelper.ValueForKey (obj, "name") ?? "");
			this.StoryCount = (int)(JsonHelper.ValueForKey (obj, "story_count") ?? 0);
			this.WebsiteUrl = (string)(JsonHelper.ValueForKey (obj, "url") ?? "");
		}

		public int Id { get; set; }
		public string Name { get; set; }
		public int StoryCount { get; set; }
		public string WebsiteUrl { get; set; }
		public Story FeaturedStory { get; set;}

		public virtual string Description{ get; set;}
		/// <summary>
		/// By default the base type cannot be subscribed to and its TaxonomyType is null; both are
		/// virtual so subtypes can override them.
		/// </summary>
		public virtual bool CanSubscribe { get { return false; } }
		public virtual string TaxonomyType{ get; }
		public virtual Asset CoverImage{ get; set;}
	}
}
