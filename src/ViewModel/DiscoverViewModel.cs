/*
 * Loads the series list for the discover screen and signals navigation through subjects the view
 * observes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
	public class DiscoverViewModel : ViewModelBase
	{
		public IStoryService StoryService;
		public IViewModelLocator ViewModelLocator;
		public PlayerViewModel Player;

		public BehaviorSubject<IList<SeriesViewModel>> SeriesList = new BehaviorSubject<IList<SeriesViewModel>>(new List<SeriesViewModel>());
		public Subject<SeriesViewModel> PresentStoryCollectionDetail = new Subject<SeriesViewModel>();
		public Subject<StoryViewModel> PresentStoryDetail = new Subject<StoryViewModel>();
		public Subject<AuthorViewModel> PresentAuthorDetail = new Subject<AuthorViewModel>();

		public DiscoverViewModel(IStoryService storyService)
		{
			StoryService = storyService;
		}

		/// <summary>
		/// The log line runs at call time, but the query runs only on subscription. Take(1) keeps
		/// just the first result set, whose series are wrapped, published to SeriesList and
		/// returned. ViewModelLocator must be set before results arrive.
		/// </summary>
		public IObservable<IList<SeriesViewModel>> FetchSeries()
		{
			var series = new List<SeriesViewModel>();
			System.Console.WriteLine("Fetching series.");
			return StoryService.Series()
				.Select(seriesResults =>
				{
					foreach (Series seriesItem in seriesResults)
					{
						series.Add(ViewModelLocator.ForSeries(seriesItem));
					}
					SeriesList.OnNext(series);
					return series;
				})
				.Take(1);
		}

		public void SeriesSelected(SeriesViewModel storyCollection)
		{
			PresentStoryCollectionDetail.OnNext(storyCollection);
		}
	}
}
