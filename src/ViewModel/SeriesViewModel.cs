/*
 * Exposes a single Series to the view layer through a BehaviorSubject, so every read property is a
 * projection of the current series and follows any later value pushed into it. Subscription state
 * is kept in a second BehaviorSubject that starts false, is set from the listener's stored
 * subscriptions by IsSubscribed, and is updated when Subscribe or Unsubscribe succeed. Stories
 * pages through the series with an offset held in a closure, and share and navigation requests go
 * out through plain subjects the view observes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
    public class SeriesViewModel: ViewModelBase
    {

		#region Properties
		public IViewModelLocator ViewModelLocator;
		public IStoryService StoryService;
		public ListenerViewModel Listener;
		public PlayerViewModel Player;

		public Subject<StoryViewModel> PresentStoryDetail = new Subject<StoryViewModel>();
		public Subject<AuthorViewModel> PresentAuthorDetail = new Subject<AuthorViewModel>();

		public Subject<string> ShareUrl = new Subject<string>();

		/// <summary>
		/// Starts false and changes only through IsSubscribed, Subscribe or Unsubscribe.
		/// </summary>
		public BehaviorSubject<bool> Subscribed;
		/// <summary>
		/// Holds the current series; Stories and IsSubscribed read Series.Value directly, so they
		/// use whichever series is current when they run.
		/// </summary>
		public BehaviorSubject<Series> Series;
		#endregion

		#region Initializer 

		public SeriesViewModel(Series series, IViewModelLocator viewModelLocator)
		{
			ViewModelLocator = viewModelLocator;
			StoryService = viewModelLocator.StoryService;
			Listener = viewModelLocator.Listener;
			Player = viewModelLocator.Player;

			Series = new BehaviorSubject<Series>(series);
			Subscribed = new BehaviorSubject<bool>(false);
		}

        #endregion

        #region Exposed

		#region Series Properties

		#region Subscription Object Specific
		/// <summary>
		/// Key passed to the listener's taxonomy calls; virtual so a derived class can track a
		/// different kind of subscription with the same logic.
		/// </summary>
		public virtual string SeriesType
		{
			get
			{
				return "Series";
			}
		}
		#endregion

		public IObservable<int> Id
		{
			get {
				return this.Series.Select(series => series.Id);
			}
		}

		public IObservable<string> Name
		{
			get {
				return this.Series.Select(series => series.Name);
			}
		}

		public IObservable<string> ButtonTitle
		{
			get {
				// With a series named "News" this emits "News ›".
				return this.Series.Select(series => series.Name + " ›");
			}
		}

		public IObservable<int> StoryCount
		{
			get {
				return this.Series.Select(series => series.StoryCount);
			}
		}

		public IObservable<string> WebsiteUrl
		{
			get {
				return this.Series.Select(series => series.WebsiteUrl);
			}
		}

		public IObservable<Asset> CoverImage
		{
			get {
				return this.Series.Select(series => series.CoverImage);
			}
		}

		public IObservable<Asset> Image
		{
			get
			{
				return this.Series.Select(series => series.Image);
			}
		}

		public IObservable<string> Description
		{
			get {
				return this.Series.Select(series => series.Description);
			}
		}

		public IObservable<IList<StoryViewModel>> RecentStories
		{
			get {
				// Builds a new list each time the series changes.
				return this.Series.Select(series => series.RecentStories).Select((stories) => {
					var results = new List<StoryViewModel>();
					foreach (var story in stories)
					{
						results.Add(ViewModelLocator.ForStory(story));
					}

					return results;
				});
			}
		}

		public IObservable<StoryViewModel> FeaturedStory
		{
			get {
				return this.Series.Select(series => ViewModelLocator.ForStory(series.FeaturedStory));
			}
		}

		#endregion
		/// <summary>
		/// Each call gets its own pair of lists, so paging state belongs to that returned
		/// observable only. Every limit value fetches the next page starting at the number of
		/// stories loaded so far: limits 10 then 10 request offsets 0 and 10. The same viewModels
		/// list is returned each time, growing by each page. Switch drops a page still in flight
		/// when a new limit arrives, so its stories are never added and the offset does not
		/// advance.
		/// </summary>
		public virtual IObservable<IList<StoryViewModel>> Stories(IObservable<Int32> fetchNextWithLimit)
        {
            List<Story> seriesStories = new List<Story>();
            List<StoryViewModel> viewModels = new List<StoryViewModel>();

            return fetchNextWithLimit.Select(limit =>
            {
                return StoryService.StoriesForTerm("series.id", Series.Value.Id, seriesStories.Count, limit).Select((stories) =>
                {
                    seriesStories.AddRange(stories);

                    foreach (var story in stories)
                    {
                        viewModels.Add(ViewModelLocator.ForStory(story));
                    }

                    return viewModels;
                });
            }).Switch();
        }

		public IObservable<bool> Share()
		{
			// Take(1) reads the current series once and completes, so sharing happens once per
			// subscription; an empty url emits nothing on ShareUrl and returns false.
			return Series.Select((collection) =>
			{
				if (!String.IsNullOrEmpty(collection.WebsiteUrl))
				{
					ShareUrl.OnNext(collection.WebsiteUrl);
					return true;
				}

				return false;
			}).Take(1);

		}

		/// <summary>
		/// Reads the stored subscriptions once, matches their TaxonomyId values against the current
		/// series id and records the result in Subscribed; Concat then follows Subscribed, which
		/// replays its current value and any later changes from Subscribe or Unsubscribe.
		/// </summary>
		public IObservable<bool> IsSubscribed()
		{
			return Listener.TaxonomySubscriptions(SeriesType).Take(1).Select((subscribedSeries) => {
				var ids = subscribedSeries.Select((sub) => { return sub.TaxonomyId; }).ToList();
				var subscribed = ids.Contains(Series.Value.Id);

				Subscribed.OnNext(subscribed);
				return subscribed;
			}).Concat(Subscribed);
		}

		public IObservable<bool> Subscribe()
		{
			// Without Take(1), pushing a new series into Series issues a fresh subscribe request
			// for it; a false result leaves Subscribed unchanged.
			return Series.Select((series) => Listener.SubscribeToTaxonomy(SeriesType, series.Id)).Switch().Select(did =>
			{
				if (did)
				{
					Subscribed.OnNext(true);
				}

				return did;
			});
		}

		public IObservable<bool> Unsubscribe()
		{
			// Mirrors Subscribe, setting Subscribed to false only on success.
			return Series.Select((series) => Listener.UnsubscribeFromTaxonomy(SeriesType, series.Id)).Switch().Select(did =>
			{
				if (did)
				{
					Subscribed.OnNext(false);
				}

				return did;
			});
		}

		public void AuthorSelected(AuthorViewModel author)
		{
			PresentAuthorDetail.OnNext(author);
		}

		public IObservable<bool> ShareCollection()
		{
			// Also reads the current series once and completes; the result is true only for a
			// non-empty url.
			return Series.Select((series) =>
			{
				if (!String.IsNullOrEmpty(series.WebsiteUrl))
				{
					ShareUrl.OnNext(series.WebsiteUrl);
					return true;
				}

				ShareUrl.OnNext(series.WebsiteUrl);
				return false;
			}).Take(1);

		}
		#endregion
    }
}
