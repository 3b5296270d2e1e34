/*
 * Holds a lightweight author record: numeric id, display name and thumbnail URL.
 */
namespace TALDANIA;

public class AbbreviatedAuthor {
    public int Id { get; set; }
    public string Name { get; set; }
    public string ThumbnailUrl { get; set; }
}
