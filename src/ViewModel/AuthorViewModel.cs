/*
 * Exposes one author's profile to views as observable streams, and loads that author's stories,
 * podcasts and tags through the story service, wrapping each item in a view model from the
 * locator. The profile streams read from the Author subject. The podcast, tag and story queries
 * read its current value when they are built. Subscription state lives in Subscribed: IsSubscribed
 * seeds it from the listener's author subscriptions, and Subscribe and Unsubscribe update it when
 * the listener reports success. ShareAuthor pushes the author's website into ShareUrl for the
 * view.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
    public class AuthorViewModel : ViewModelBase
    {
        public IViewModelLocator ViewModelLocator;
        public IStoryService StoryService;
        public IAccountService AccountService;
        public ListenerViewModel Listener;
        public PlayerViewModel Player;

        public BehaviorSubject<TaxonomiesSection> ShowingSection = new BehaviorSubject<TaxonomiesSection>(TaxonomiesSection.Stories);
        public BehaviorSubject<IList<StoryViewModel>> StoriesList = new BehaviorSubject<IList<StoryViewModel>>(new List<StoryViewModel>());
        public BehaviorSubject<PodcastCollectionViewModel> PodcastsList = new BehaviorSubject<PodcastCollectionViewModel>(null);
        public BehaviorSubject<IList<TagViewModel>> TagsList = new BehaviorSubject<IList<TagViewModel>>(new List<TagViewModel>());


        public Subject<StoryViewModel> PresentStoryDetail = new Subject<StoryViewModel>();
        public Subject<PodcastViewModel> PresentPodcastDetail = new Subject<PodcastViewModel>();
        public Subject<TagViewModel> PresentTagDetail = new Subject<TagViewModel>();
        public Subject<string> ShareUrl = new Subject<string>();

        /// <summary>
        /// Starts false until IsSubscribed seeds it; IsSubscribed, Subscribe and Unsubscribe all
        /// write it.
        /// </summary>
        public BehaviorSubject<bool> Subscribed = new BehaviorSubject<bool>(false);

        public BehaviorSubject<Author> Author = new BehaviorSubject<Author>(null);

        /// <summary>
        /// Leaves the services unset and Author holding null, so the null-filtered streams emit
        /// nothing and Id, Name and JobTitle return empty streams.
        /// </summary>
        public AuthorViewModel()
        {

        }

        public AuthorViewModel(Author author, IViewModelLocator viewModelLocator)
        {

            Author = new BehaviorSubject<Author>(author);

            ViewModelLocator = viewModelLocator;
            StoryService = viewModelLocator.StoryService;
            AccountService = viewModelLocator.AccountService;
            Listener = viewModelLocator.Listener;
            Player = viewModelLocator.Player;
        }

        public IObservable<int> Id
        {
            get
            {
                // The null check runs once, when the property is read. If Author is null at that
                // moment, the returned stream stays empty even if an author is pushed later.
                return Author.Value != null ? Author.Select(author => author.Id) : Observable.Empty<int>();
            }
        }

        public IObservable<string> Name
        {
            get
            {
                return Author.Value != null ? Author.Select(author => author.Name.ToUpper()) : Observable.Empty<string>();
            }
        }

        public IObservable<string> JobTitle
        {
            get
            {
                return Author.Value != null ? Author.Select(author => author.JobTitle.ToUpper()) : Observable.Empty<string>();
            }
        }

        public IObservable<string> OrganizationName
        {
            get
            {
                // An author without an organization yields an empty string rather than null.
                return Author.Where(author => author != null).Select(author => author.Organization == null ? "" : author.Organization.Name.ToUpper());
            }
        }

        public IObservable<string> Topics
        {
            get
            {
                return Author.Where(author => author != null).Select(author => author.Topics);
            }
        }

        public IObservable<string> Bio
        {
            get
            {
                return Author.Where(author => author != null).Select(author => author.Bio);
            }
        }

        public IObservable<string> Email
        {
            get
            {
                return Author.Where(author => author != null).Select(author => author.Email);
            }
        }

        public IObservable<bool> HasEmail
        {
            get
            {
                return Author.Where(author => author != null).Select(author => !String.IsNullOrEmpty(author.Email)).StartWith(false);
            }
        }

        public IObservable<string> TwitterUsername
        {
            get
            {
                return Author.Where(author => author != null).Select(author => author.TwitterUsername);
            }
        }

        public IObservable<bool> HasTwitter
        {
            get
            {
                return Author.Where(author => author != null).Select(author => !String.IsNullOrEmpty(author.TwitterUsername)).StartWith(false);
            }
        }

        public IObservable<string> WebsiteUrl
        {
            get
            {
                return Author.Where(author => author != null).Select(author => author.WebsiteUrl);
            }
        }

        public IObservable<bool> HasWebsiteUrl
        {
            get
            {
                return Author.Where(author => author != null).Select(author => !String.IsNullOrEmpty(author.WebsiteUrl)).StartWith(false);
            }
        }

        public IObservable<Asset> Image
        {
            get
            {
                return Author.Where(author => author != null).Select(author => author.Image);
            }
        }

        public IObservable<IList<PodcastViewModel>> Podcasts
        {
            get
            {
                // The author id is read when the property is read, so Author must already hold a
                // value. Each list from the service becomes a new list of podcast view models in
                // the same order. Tags below works the same way.
                return StoryService.AuthorPodcasts(Author.Value.Id).Select(podcasts =>
                {
                    List<PodcastViewModel> viewModels = new List<PodcastViewModel>();

                    foreach (Podcast podcast in podcasts)
                    {
                        viewModels.Add(ViewModelLocator.ForPodcast(podcast));
                    }

                    return viewModels;
                });
            }
        }

        public IObservable<IList<TagViewModel>> Tags
        {
            get
            {
                return StoryService.AuthorTags(Author.Value.Id).Select(tags =>
                {
                    List<TagViewModel> viewModels = new List<TagViewModel>();

                    foreach (Tag tag in tags)
                    {
                        viewModels.Add(ViewModelLocator.ForTag(tag));
                    }

                    return viewModels;
                });
            }
        }

        /// <summary>
        /// Pages through the author's stories. Every value from fetchNextWithLimit is a page size,
        /// and each page is requested at the offset equal to the number of stories already
        /// received.
        /// </summary>
        public IObservable<IList<StoryViewModel>> Stories(IObservable<int> fetchNextWithLimit)
        {
            // Created once per call and shared by every page of the returned stream, so separate
            // calls page independently.
            List<Story> authorStories = new List<Story>();
            List<StoryViewModel> viewModels = new List<StoryViewModel>();

            return fetchNextWithLimit.Select((limit) =>
            {
                // With limits 10 then 10 and full pages, this asks for offsets 0 then 10. Switch
                // drops a page still in flight when a new limit arrives. The count grows only when
                // results arrive, so the next request repeats that offset.
                return StoryService.StoriesForTerm("authors.id", Author.Value.Id, authorStories.Count, limit).Select((stories) =>
                {
                    authorStories.AddRange(stories);
                    foreach (Story story in stories)
                    {
                        viewModels.Add(ViewModelLocator.ForStory(story));
                    }
                    // The same growing list instance is emitted after each page and holds every
                    // story loaded so far.
                    return viewModels;
                });
            }).Switch();
        }

        public IObservable<bool> IsSubscribed()
        {
            // Takes the first pairing of the author with the listener's "Author" subscriptions,
            // stores in Subscribed whether the author's id is among them, and emits that. Concat
            // then follows Subscribed but skips its replayed value, which is the one just stored.
            // Only later changes from Subscribe or Unsubscribe come through.
            return Observable.Concat(Author.CombineLatest(Listener.TaxonomySubscriptions("Author"), (Author author, IList<TaxonomySubscription> subscribed) =>
            {
                List<int> taxonomyIds = subscribed.Select(sub => sub.TaxonomyId).ToList();
                Subscribed.OnNext(taxonomyIds.Contains(Author.Value.Id));
                return taxonomyIds.Contains(Author.Value.Id);
            }).Take(1), Subscribed.Skip(1));
        }

        public IObservable<bool> Subscribe()
        {
            // Calls the listener for the current author and for any author pushed later, and
            // Switch keeps only the newest call. A true result sets Subscribed; false leaves it
            // unchanged. Author replays its value, so each subscription to the returned stream
            // starts a new call.
            return Author.Select(author => Listener.SubscribeToTaxonomy("Author", author.Id)).Switch().Select(did =>
            {
                if (did) Subscribed.OnNext(true);
                return did;
            });
        }

        public IObservable<bool> Unsubscribe()
        {

            // Mirrors Subscribe; a successful call sets Subscribed to false.
            return Author.Select(author => Listener.UnsubscribeFromTaxonomy("Author", author.Id)).Switch().Select(did =>
            {
                if (did) Subscribed.OnNext(false);
                return did;
            });
        }

        public IObservable<bool> ShareAuthor()
        {
            // Take(1) limits sharing to the current author. An author without a website URL gives
            // false, and nothing reaches ShareUrl.
            return Author.Select(author =>
            {
                if (!String.IsNullOrEmpty(author.WebsiteUrl))
                {
                    ShareUrl.OnNext(author.WebsiteUrl);
                    return true;
                }

                return false;
            }).Take(1);
        }

        /// <summary>
        /// NumSections comes last and takes the default numbering, so its value 3 equals the number
        /// of real sections.
        /// </summary>
        public enum TaxonomiesSection
        {
            Stories,
            Podcasts,
            Tags,
            NumSections
        }

    }
}
