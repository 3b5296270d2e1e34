/*
 * Defines read access to stories, newscasts, series, authors, podcasts, tags, the channel schedule
 * and announcements, each delivered as an observable.
 */
using System;
using System.Collections.Generic;
namespace TALDANIA
{
    public interface IStoryService
    {
        /// <summary>
        /// Paged lists default to offset 0 and limit 10; Podcasts pages by page number instead,
        /// starting at page 0 with 10 per page.
        /// </summary>
        IObservable<IList<Story>> NewsStories(int offset = 0, int limit = 10);
        IObservable<Newscast> LatestNewscast();
        IObservable<List<Story>> FeaturedStories();
        IObservable<Story> Story(int storyId);
        IObservable<IList<Series>> Series();

        IObservable<IList<Story>> StoriesForTerm(string term, int value, int offset = 0, int limit = 10);

        IObservable<Author> Author(int authorId);
        IObservable<IList<Podcast>> AuthorPodcasts(int authorId);

        /// <summary>
        /// ChannelAdvertisement yields an Ad, the same type IAdsService serves.
        /// </summary>
        IObservable<Ad> ChannelAdvertisement();

        IObservable<IList<Program>> ChannelSchedule();
        IObservable<Program> ChannelNowPlaying();

        IObservable<IList<Tag>> AuthorTags(int authorId);

        IObservable<PodcastCollection> Podcasts(bool internalPodcasts, int page = 0, int perPage = 10);
        IObservable<Podcast> Podcast(int podcastId);
        IObservable<Tag> Tag(int tagId);
        IObservable<Announcement> Announcement();
    }
}
