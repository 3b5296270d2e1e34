/*
 * Defines one access point that hands out the app's services, its long-lived view models, factory
 * methods for per-item view models, and the CDN base address. ViewModelLocator.SharedInstance,
 * which the Android helpers use, exposes the same Listening and CdnBaseUri members.
 */
using System;
using System.Reactive.Subjects;
using TALDANIA.ViewModel;

namespace TALDANIA
{
    public interface IViewModelLocator
    {
        /*
         * Services
         */

        ISchedulerService SchedulerService { get; }
        IDeviceService DeviceService { get; }
        IAccountService AccountService { get; }
        IStoryService StoryService { get; }
        IOfflineContentService OfflineContentService { get; }
        IAnalyticsService AnalyticsService { get; }
        IAudioPlayerService AudioService { get; }

        AccountViewModel Account { get; }
        ListenerViewModel Listener { get; }
        PlayerViewModel Player { get; }

        //Helper ViewModels
        TutorialSlidesViewModel TutorialSlides { get; }

        NewsViewModel News { get; }
        PodcastsViewModel Podcasts { get; }
        DiscoverViewModel Discover { get; }
        ChannelsViewModel Channels { get; }
        ChannelViewModel Channel { get; }
        MyQueueViewModel MyQueue { get; }
        ListeningViewModel Listening { get; }

        /*
         * Child view model factory methods
         */
        StoryViewModel ForStory(Story story);
        /// <summary>
        /// Each For method takes one model object and returns the matching view model; ForPlaylist
        /// also takes a subject of playlist events.
        /// </summary>
        TaxonomyViewModel ForStoryCollection(Series storyCollection);
        NewscastViewModel ForNewscast(Newscast newscast);
        AnnouncementViewModel ForAnnouncement(Announcement announcement);
        /// <summary>
        /// ForSettings returns a ChannelViewModel, the same type as the Channel property.
        /// </summary>
        ChannelViewModel ForSettings(Settings settings);
        ProgramViewModel ForProgram(Program program);
        PlaylistViewModel ForPlaylist(Playlist playlist, Subject<PlaylistEvent> eventObserver);
        PodcastViewModel ForPodcast(Podcast podcast);
        PodcastCollectionViewModel ForPodcastCollection(PodcastCollection podcastCollection);
        TagViewModel ForTag(Tag tag);
        AuthorViewModel ForAuthor(Author author);
        SeriesViewModel ForSeries(Series series);

        /// <summary>
        /// Relative asset paths are appended to this base when image URLs are built.
        /// </summary>
        Uri CdnBaseUri { get; }
    }
}
