/*
 * Wraps one program in a BehaviorSubject and maps it to observable name, id, image and time values
 * for binding. Services and the shared player come from the locator passed to the constructor. The
 * exposed subjects let views react to requests to present story or author detail or to share a
 * URL.
 */
using System;
using GalaSoft.MvvmLight;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TALDANIA.ViewModel
{
	public class ProgramViewModel : ViewModelBase
	{
		public IViewModelLocator ViewModelLocator;
		public IStoryService StoryService;
		public PlayerViewModel Player;
		public Subject<StoryViewModel> PresentStoryDetail = new Subject<StoryViewModel>();
		public Subject<AuthorViewModel> PresentAuthorDetail = new Subject<AuthorViewModel>();
		public Subject<string> ShareUrl = new Subject<string>();
		
		public ProgramViewModel(Program program, IViewModelLocator viewModelLocator)
		{
			ViewModelLocator = viewModelLocator;
			StoryService = viewModelLocator.StoryService;
			Player = viewModelLocator.Player;
			Program = new BehaviorSubject<Program>(program);
		}

		public BehaviorSubject<Program> Program;

		public IObservable<string> Name => Program.Select(program => program.Name);
		public IObservable<int> Id => Program.Select(program => program.Id);
		public IObservable<Asset> Image => Program.Select(program => program.Image);
		/// <summary>
		/// ToShortTimeString formats the start time using the current culture.
		/// </summary>
		public IObservable<string> FormattedTime => Program.Select(program => program.StartTime.ToShortTimeString());
		public IObservable<DateTime> StartTime => Program.Select(program => program.StartTime);
		public IObservable<DateTime> EndTime => Program.Select(program => program.EndTime);
	}
}
