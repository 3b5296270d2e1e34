/*
 * Exposes one channel's name, stream and website URLs, its first podcasts and its program schedule
 * as observables, all derived from a single Settings subject. Services and the player come from
 * the locator in the constructor. Playback commands go to the shared PlayerViewModel, and share
 * requests leave through the ShareUrl subject for the view to handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
	public class ChannelViewModel : ViewModelBase
	{
		public IViewModelLocator ViewModelLocator;
		public IAccountService AccountService;
		public IStoryService StoryService;
		public PlayerViewModel Player;

		/// <summary>
		/// Seeded with null, but the constructor replaces it before anyone can subscribe. The
		/// Select projections below therefore never see the null seed, and late subscribers get the
		/// current value.
		/// </summary>
		public BehaviorSubject<Settings> Settings = new BehaviorSubject<Settings>(null);
		public Subject<PodcastViewModel> PresentPodcastDetail = new Subject<PodcastViewModel>();
		public Subject<string> ShareUrl = new Subject<string>();

		public ChannelViewModel(Settings settings, IViewModelLocator viewModelLocator)
		{
			ViewModelLocator = viewModelLocator;
			AccountService = viewModelLocator.AccountService;
			StoryService = viewModelLocator.StoryService;
			Player = viewModelLocator.Player;
			Settings.OnNext(settings);
		}

		public IObservable<string> Name
		{
			get {
				return Settings.Select(settings => settings.ChannelName);
			}
		}

		public IObservable<string> LiveStreamingUrl
		{
			get
			{
				return Settings.Select(settings => settings.LiveStreamUrl);
			}
		}

		public IObservable<string> WebsiteUrl
		{
			get
			{
				return Settings.Select(settings => settings.WebsiteUrl);
			}
		}

		public IObservable<IList<PodcastViewModel>> Podcasts
		{
			get
			{
				var podcastSubscriptions = AccountService
					.TaxonomySubscriptions("Podcast")
					.Select(subscriptions =>
						subscriptions.Select(arg => arg.TaxonomyId).ToList());
				
				// Re-emits whenever either source does. Subscribed podcast ids are matched against
				// the first six podcasts (offset 0, limit 6), and every emission builds fresh view
				// models, each with a new Subscribed subject.
				return podcastSubscriptions
					.CombineLatest(StoryService.Podcasts(true, 0, 6), 
						(subscribed, podcasts) =>
						{
							var podcastViewModels = new List<PodcastViewModel>();
							foreach (var p in podcasts.Podcasts)
							{
								var viewModel = ViewModelLocator.ForPodcast(p);
								var isSubscribed = subscribed.Contains(p.Id);
								viewModel.Subscribed = new BehaviorSubject<bool>(isSubscribed);

								podcastViewModels.Add(viewModel);
							}
							return podcastViewModels;

						});
			}
		}

		public IObservable<IList<ProgramViewModel>> ProgramSchedule
		{
			get
			{
				return StoryService.ChannelSchedule()
					.Select(programs => {
						var programViewModels = new List<ProgramViewModel>();
						foreach (var p in programs)
						{
							programViewModels.Add(ViewModelLocator.ForProgram(p));
						}
						return programViewModels;
					});
			}
		}

		public IObservable<bool> IsPlaying()
		{
			return Settings.SelectMany(settings => Player.IsPlayingUrl(settings.LiveStreamUrl));
		}

		public void PlayNow()
		{
			Player.PlayChannel(paused: false, prerollAd: false);
		}

		public void Pause()
		{
			Player.Pause();
		}

		public IObservable<bool> ShareChannel()
		{
			// Nothing is pushed until subscription. Take(1) then reads the current settings once:
			// a non-empty website URL goes to ShareUrl and the result is true; otherwise nothing
			// is shared and the result is false.
			return Settings
				.Select(settings =>
				{
					if (!string.IsNullOrEmpty(settings.WebsiteUrl))
					{
						ShareUrl.OnNext(settings.WebsiteUrl);
						return true;
					}
					return false;
				})
				.Take(1);
		}
	}
}
