/*
 * Defines the content categories and the analytics calls a view can make: setup and user identity,
 * login and sign-up events, and selecting, sharing and viewing content tagged with a category.
 */
namespace TALDANIA
{
    public enum AnalyticsContentType
    {
        Ad,
        News,
        Podcasts,
        Discover,
        Investigations,
        Playlists,
        Authors,
        Channels,
        Story,
        OnDemand,
        LiveStream
    }

    /// <summary>
    /// All the analytics we're interested in tracking in any given view
    /// </summary>
    public interface IAnalyticsService
    {
        void Init();
        void SetUserId(string id);
        void SetUserProperty(string key, string value);

        void TrackLogin();
        void TrackSignUp();

        void TrackContentSelected(AnalyticsContentType type, string id);
        void TrackShare(AnalyticsContentType type, string id);

        void TrackViewList(AnalyticsContentType type);
        /// <summary>
        /// Unlike TrackViewList, an item view carries both the item's id and a display name.
        /// </summary>
        void TrackViewItem(AnalyticsContentType type, string id, string name);
    }
}
