/*
 * A Taxonomy subclass: the base parses all JSON fields, and TaxonomyType reports "Tag".
 */
using System.Json;

namespace TALDANIA;

public class Tag : Taxonomy {

    public Tag() : base() { }

    public Tag(JsonObject tag) : base(tag) { }

    public static Tag FromJson(JsonObject obj) {
        return new Tag(obj);
    }

    public override string TaxonomyType {
        get { return "Tag"; }
    }
}
