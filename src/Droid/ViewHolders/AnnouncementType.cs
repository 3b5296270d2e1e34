/*
 * Distinguishes two announcement kinds: breaking news and ordinary announcements.
 */
namespace TALDANIA.Droid.ViewHolders
{
    internal enum AnnouncementType
    {
        BreakingNews,
        Announcement
    }
}
