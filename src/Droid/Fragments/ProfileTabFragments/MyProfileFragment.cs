/*
 * Declares AccordianType with three section kinds and SubscriptionType with two kinds.
 */
namespace TALDANIA.Droid.Fragments.ProfileTabFragments
{
    internal enum AccordianType
    {
        Podcasts,
        Authors,
        Playlists
    }


    public enum SubscriptionType
    {
        Author,
        StoryCollection
    }
}
