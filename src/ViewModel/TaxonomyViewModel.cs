/*
 * Exposes a taxonomy, a tag and a podcast collection to views as observable streams, each built
 * from a subject that holds the model. TaxonomyViewModel pages through the taxonomy's stories by
 * its type and id. It also tracks subscription state in its Subscribed subject and pushes the
 * taxonomy's website into ShareUrl on request. TagViewModel loads one fixed first page of a tag's
 * stories, and PodcastCollectionViewModel publishes its collection's name. Stories always become
 * view models through the locator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
    public class TaxonomyViewModel : ViewModelBase
    {

        public IViewModelLocator ViewModelLocator;
        public IStoryService StoryService;
        public ListenerViewModel Listener;
        public PlayerViewModel Player;

        public BehaviorSubject<Taxonomy> Taxonomy = new BehaviorSubject<Taxonomy>(null);
        /// <summary>
        /// Starts false; IsSubscribed, Subscribe and Unsubscribe write it.
        /// </summary>
        public BehaviorSubject<bool> Subscribed = new BehaviorSubject<bool>(false);

        public Subject<StoryViewModel> PresentStoryDetail = new Subject<StoryViewModel>();
        public Subject<string> ShareUrl = new Subject<string>();

        public TaxonomyViewModel(Taxonomy taxonomy, IViewModelLocator viewModelLocator)
        {
            ViewModelLocator = viewModelLocator;
            StoryService = viewModelLocator.StoryService;
            Listener = viewModelLocator.Listener;
            Player = viewModelLocator.Player;
            Taxonomy = new BehaviorSubject<Taxonomy>(taxonomy);
        }

        public IObservable<string> KindDisplayName
        {
            get
            {
                return Taxonomy.Select(taxonomy => taxonomy.TaxonomyType.ToUpper());
            }
        }

        public IObservable<string> Title
        {
            get
            {
                return Taxonomy.Select(taxonomy => taxonomy.Name.ToUpper());
            }
        }

        public IObservable<string> ButtonTitle
        {
            get
            {
                // A taxonomy named "Space" gives "SPACE ›".
                return Taxonomy.Select(taxonomy => taxonomy.Name.ToUpper() + " ›");
            }
        }

        public IObservable<string> Description
        {
            get
            {
                return Taxonomy.Select(taxonomy => taxonomy.Description);
            }
        }

        public IObservable<Asset> CoverImage
        {
            get
            {
                return Taxonomy.Select(taxonomy => taxonomy.CoverImage);
            }
        }

        public IObservable<String> StoryCollectionDetailButtonTitle
        {
            get
            {
                return Taxonomy.Select(taxonomy =>
                {
                    // A taxonomy named "Space" gives "SPACE STORIES ›".
                    return taxonomy.Name.ToUpper() + " STORIES ›";
                });
            }
        }

        public IObservable<StoryViewModel> FeaturedStory
        {
            get
            {
                return Taxonomy.Select(taxonomy =>
                {
                    return ViewModelLocator.ForStory(taxonomy.FeaturedStory);
                });
            }
        }

        public IObservable<IList<StoryViewModel>> Stories(IObservable<int> fetchNextWithLimit)
        {
            // The taxonomy is captured once per call, so values pushed into Taxonomy later do not
            // change the term or id this stream queries.
            Taxonomy taxonomy = Taxonomy.Value;
            List<Story> collectionStories = new List<Story>();
            List<StoryViewModel> viewModels = new List<StoryViewModel>();
            return fetchNextWithLimit.Select((limit) =>
            {
                // The taxonomy's type is the search term, and the offset is the number of stories
                // received so far. Limits of 5 then 5 with full pages ask for offsets 0 then 5.
                // Switch abandons an unfinished page, and because the count is unchanged, that
                // offset is requested again.
                return StoryService.StoriesForTerm(taxonomy.TaxonomyType, taxonomy.Id, collectionStories.Count, limit).Select((stories) =>
                {
                    collectionStories.AddRange(stories);
                    foreach (Story story in stories)
                    {
                        viewModels.Add(ViewModelLocator.ForStory(story));
                    }
                    return viewModels;
                });
            }).Switch();
        }

        public IObservable<bool> ShareCollection()
        {
            // Take(1) shares only the current taxonomy. Without a website URL it returns false and
            // emits nothing on ShareUrl.
            return Taxonomy.Select(collection =>
            {
                if (!String.IsNullOrEmpty(collection.WebsiteUrl))
                {
                    ShareUrl.OnNext(collection.WebsiteUrl);
                    return true;
                }

                return false;
            }).Take(1);
        }

        public IObservable<bool> IsSubscribed()
        {
            // For a taxonomy that allows subscribing, reads the first subscription list of its
            // type, records membership in Subscribed and emits it.
            return Observable.Concat(Taxonomy.Select(taxonomy =>
            {
                if (taxonomy.CanSubscribe)
                {
                    return Listener.TaxonomySubscriptions(taxonomy.TaxonomyType).Take(1).Select(subs =>
                    {
                        List<int> ids = subs.Select(sub => sub.TaxonomyId).ToList();
                        bool subbed = ids.Contains(taxonomy.Id);
                        Subscribed.OnNext(subbed);
                        return subbed;
                    });
                }
                // A taxonomy that cannot be subscribed to answers false without touching
                // Subscribed. After this first answer, Concat follows Subscribed, which replays
                // its current value first. DistinctUntilChanged hides that value when it equals
                // the last one, so a true answer followed by a replayed true shows once.
                return Observable.Return(false);
            }).Switch().Take(1), Subscribed).DistinctUntilChanged();
        }

        public IObservable<bool> Subscribe()
        {
            // Calls the listener with the type and id of the current taxonomy and any later one,
            // and Switch keeps only the newest call. A true result sets Subscribed to true.
            return Taxonomy.Select(taxonomy => Listener.SubscribeToTaxonomy(taxonomy.TaxonomyType, taxonomy.Id)).Switch().Select(did =>
            {
                if (did) Subscribed.OnNext(true);
                return did;
            });
        }

        public IObservable<bool> Unsubscribe()
        {

            // A successful call sets Subscribed to false.
            return Taxonomy.Select(taxonomy => Listener.UnsubscribeFromTaxonomy(taxonomy.TaxonomyType, taxonomy.Id)).Switch().Select(did =>
            {
                if (did) Subscribed.OnNext(false);
                return did;
            });
        }
    }

    public class TagViewModel : ViewModelBase
    {

        public IViewModelLocator ViewModelLocator;
        public IStoryService StoryService;
        /// <summary>
        /// Holds the tag that every public stream below reads from.
        /// </summary>
        private BehaviorSubject<Tag> Tag = new BehaviorSubject<Tag>(null);

        public Subject<StoryViewModel> PresentStoryDetail = new Subject<StoryViewModel>();

        public TagViewModel(Tag tag, IViewModelLocator viewModelLocator)
        {
            ViewModelLocator = viewModelLocator;
            StoryService = viewModelLocator.StoryService;
            Tag = new BehaviorSubject<Tag>(tag);
        }

        public IObservable<string> Name
        {
            get
            {
                return Tag.Select(tag => tag.Name.ToUpper());
            }
        }

        public IObservable<string> ShareUrl
        {
            get
            {
                return Tag.Select(tag => tag.WebsiteUrl);
            }
        }

        public IObservable<int> Count
        {
            get
            {
                return Tag.Select(tag => tag.StoryCount);
            }
        }

        public IObservable<IList<StoryViewModel>> Stories
        {
            get
            {
                // Requests only the first ten stories for the tag, starting at offset zero.
                // Take(1) completes the stream after the first list arrives, so there is no
                // paging.
                return Tag.SelectMany(tag => StoryService.StoriesForTerm("tags.id", tag.Id, 0, 10)).Select(stories =>
                {
                    List<StoryViewModel> viewModels = new List<StoryViewModel>();

                    foreach (Story story in stories)
                    {
                        viewModels.Add(ViewModelLocator.ForStory(story));
                    }

                    return viewModels;
                }).Take(1);
            }
        }
    }

    public class PodcastCollectionViewModel
    {

        public IViewModelLocator ViewModelLocator;

        private BehaviorSubject<PodcastCollection> PodcastCollection;

        /// <summary>
        /// Starts with an empty list, so subscribers receive a value immediately.
        /// </summary>
        public BehaviorSubject<IList<PodcastViewModel>> Podcasts = new BehaviorSubject<IList<PodcastViewModel>>(new List<PodcastViewModel>());

        public PodcastCollectionViewModel(PodcastCollection podcastCollection, IViewModelLocator viewModelLocator)
        {
            ViewModelLocator = viewModelLocator;
            PodcastCollection = new BehaviorSubject<PodcastCollection>(podcastCollection);
        }

        public IObservable<string> Name
        {
            get
            {
                // Passes the name through without upper-casing, unlike the other name streams.
                return PodcastCollection.Select(collection => collection.Name);
            }
        }

    }
}
