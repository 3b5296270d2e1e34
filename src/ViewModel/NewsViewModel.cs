/*
 * Turns a story service's feeds into reactive streams of view models, mapping each announcement,
 * newscast and story through ViewModelLocator. The running story list lives in the Stories
 * subject, which FetchNewsStories grows page by page and re-emits. The overload of NewsStories
 * that takes limits keeps its own lists for each call instead. ViewModelLocator is a public field
 * that the constructor does not set, so it must be assigned before any of these streams emit a
 * value. Story selection is pushed out through a subject for the view layer to handle.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TALDANIA.ViewModel
{
	public class NewsViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		public IStoryService StoryService;
		public ISchedulerService SchedulerService;
		public IOfflineContentService OfflineContentService;

		public IViewModelLocator ViewModelLocator;
		public AccountViewModel Account;
		public PlayerViewModel Player;

		/// <summary>
		/// Seeded with an empty list so new subscribers get a value at once; FetchNewsStories
		/// appends to this same list instance and emits it again.
		/// </summary>
		public BehaviorSubject<IList<StoryViewModel>> Stories = new BehaviorSubject<IList<StoryViewModel>>(new List<StoryViewModel>());
		public Subject<StoryViewModel> PresentStoryDetail = new Subject<StoryViewModel>();
		public Subject<bool> PresentAppTutorial = new Subject<bool>();

		public NewsViewModel(IStoryService storyService, IOfflineContentService offlineContentService, ISchedulerService schedulerService)
		{
			StoryService = storyService;
			SchedulerService = schedulerService;
			OfflineContentService = offlineContentService;
		}

		public IObservable<AnnouncementViewModel> Announcement()
		{
			return StoryService.Announcement().Select(announcement => {
				return ViewModelLocator.ForAnnouncement(announcement);
			});
		}

		public IObservable<NewscastViewModel> LatestNewscast()
		{
			return StoryService.LatestNewscast().Select(newscast => {
				return ViewModelLocator.ForNewscast(newscast);
			});
		}

		public IObservable<List<StoryViewModel>> FeaturedStories()
		{
			return StoryService.FeaturedStories().Select(stories => {
				var viewModels = new List<StoryViewModel>();
				foreach (var story in stories)
				{
					viewModels.Add(ViewModelLocator.ForStory(story));
				}
				return viewModels;
			});
		}

		public IObservable<IList<StoryViewModel>> NewsStories()
		{
			return Stories;
		}

		/// <summary>
		/// Each limit requests the next page at an offset equal to the number of stories already
		/// loaded, e.g. after 10 stories a limit of 5 asks for offset 10, limit 5. Switch drops a
		/// pending page request once a newer limit arrives. Both lists are captured for the
		/// lifetime of the returned stream and the same growing list is emitted each time.
		/// </summary>
		public IObservable<IList<StoryViewModel>> NewsStories(IObservable<int> fetchNextWithLimit)
		{
			var newsStories = new List<Story>();
			var viewModels = new List<StoryViewModel>();

			return fetchNextWithLimit.Select(limit => {
				return StoryService.NewsStories(offset:newsStories.Count, limit:limit).Select(stories => {
					newsStories.AddRange(stories);
					foreach (var story in stories)
					{
						viewModels.Add(ViewModelLocator.ForStory(story));
					}
					return viewModels;
				});
			}).Switch();
		}

		/// <summary>
		/// Requests 10 more stories at an offset equal to the current count, adds them to the list
		/// held by Stories, and pushes that list through Stories so NewsStories() subscribers see
		/// the growth. Take(1) ends the stream after the first page.
		/// </summary>
		public IObservable<IList<StoryViewModel>> FetchNewsStories()
		{
			var newsStories = Stories.Value;

			Console.WriteLine("Fetching stories.");

			return StoryService.NewsStories(offset:newsStories.Count, limit: 10).Select(stories => {
				foreach (var story in stories)
				{
					newsStories.Add(ViewModelLocator.ForStory(story));
				}

				Stories.OnNext(newsStories);

				return newsStories;
			}).Take(1);
		}

		public void StorySelected(StoryViewModel story)
		{
			PresentStoryDetail.OnNext(story);
		}
	}
}
