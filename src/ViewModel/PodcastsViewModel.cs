/*
 * Pages through podcasts for the podcasts screen, marks each with whether the account subscribes
 * to it, and signals podcast selection to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
	public class PodcastsViewModel : ViewModelBase
	{
		public enum Section
		{
			TALDANIAPodcasts,
			PartnersPodcasts,
			NumSections
		}

		public IAccountService AccountService;
		public IStoryService StoryService;
		public IViewModelLocator ViewModelLocator;
		public PlayerViewModel Player;

		public BehaviorSubject<Section> ShowingSection = new BehaviorSubject<Section>(Section.TALDANIAPodcasts);
		public BehaviorSubject<bool> Subscribed = new BehaviorSubject<bool>(false);
		public Subject<PodcastViewModel> PresentPodcastDetail = new Subject<PodcastViewModel>();

		public PodcastsViewModel(IAccountService accountService, IStoryService storyService)
		{
			AccountService = accountService;
			StoryService = storyService;
		}

		public IObservable<PodcastCollectionViewModel> Podcasts(bool internalOnly, IObservable<int> fetchNextWithLimit)
		{
			// Lives as long as this call's observable is used; a new call starts an empty
			// accumulation.
			var loadedPodcasts = new List<Podcast>();
			var viewModels = new List<PodcastViewModel>();
			var podcastSubscriptions =
				AccountService.TaxonomySubscriptions("Podcast").Select(subscriptions =>
					subscriptions.Select(arg => arg.TaxonomyId).ToList());
			// Each emitted limit requests the next page, using the count already loaded as the
			// offset: limits 10 then 10 fetch offsets 0 and 10. Pages accumulate in this call's
			// lists, and the emitted collection carries every loaded podcast. Switch forwards only
			// the newest request.
			return fetchNextWithLimit
				.Select(limit => podcastSubscriptions.CombineLatest(StoryService.Podcasts(internalOnly, loadedPodcasts.Count, limit),
					(subscribed, podcastCollection) => {
						loadedPodcasts.AddRange(podcastCollection.Podcasts);

						foreach (var p in podcastCollection.Podcasts)
						{
							var viewModel = ViewModelLocator.ForPodcast(p);
							var isSubscribed = subscribed.Contains(p.Id);
							viewModel.Subscribed = new BehaviorSubject<bool>(isSubscribed);

							viewModels.Add(viewModel);
						}

						podcastCollection.Podcasts = loadedPodcasts;
						var viewModelCollection = ViewModelLocator.ForPodcastCollection(
							podcastCollection);
						// Replaces the list that ForPodcastCollection pushed with the accumulated
						// view models, which carry subscription flags.
						viewModelCollection.Podcasts.OnNext(viewModels);
						return viewModelCollection;
					}))
				.Switch();
		}

		public void PodcastSelected(PodcastViewModel podcast)
		{
			PresentPodcastDetail.OnNext(podcast);
		}
	}
}
