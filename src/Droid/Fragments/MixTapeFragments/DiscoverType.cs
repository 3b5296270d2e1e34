/*
 * Lists the two kinds of discover content: investigations and playlists.
 */
namespace TALDANIA.Droid.Fragments.MixTapeFragments
{
    public enum DiscoverType
    {
        Investigations,
        Playlists
    }
}
