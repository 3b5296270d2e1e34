/*
 * Presents a podcast series to the UI, rebuilding its author list from each series value and
 * loading stories page by page whenever the paging signal emits.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace TALDANIA.ViewModel
{
    public class PodcastViewModel : SeriesViewModel
    {
        public PodcastViewModel(Series series, IViewModelLocator viewModelLocator) : base(series, viewModelLocator)
        {
        }

        public override string SeriesType => "Podcast";

        public Podcast Podcast => Series.Value as Podcast;

        /// <summary>
        /// The list stays empty unless the emitted series is internal.
        /// </summary>
        public IObservable<IList<AuthorViewModel>> Authors => Series.Select((series) =>
        {
            var authors = new List<AuthorViewModel>();
            if (series.Internal)
            {
                var podcast = series as Podcast;
                foreach (var author in podcast.Authors)
                {
                    authors.Add(ViewModelLocator.ForAuthor(author));
                }
            }
            return authors;
        });

        public override IObservable<IList<StoryViewModel>> Stories(IObservable<int> fetchNextWithLimit)
        {
            // Paging state is kept per call, so each returned stream has its own offset and
            // results.
            var podcastStories = new List<Story>();
            var viewModels = new List<StoryViewModel>();
            // Switch follows only the newest request, dropping a page still in flight.
            return fetchNextWithLimit.Select((limit) =>
            {
                // After pages of 20 and 20, the offset is 40.
                return StoryService.StoriesForTerm("podcasts.id", Series.Value.Id, podcastStories.Count, limit).Select((stories) =>
                {
                    podcastStories.AddRange(stories);
                    foreach (var story in stories)
                    {
                        viewModels.Add(ViewModelLocator.ForStory(story));
                    }
                    // The same growing list is emitted each time.
                    return viewModels;
                });
            }).Switch();
        }
    }
}
