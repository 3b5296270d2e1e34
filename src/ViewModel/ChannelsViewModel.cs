/*
 * Holds the channels screen's references plus two navigation subjects the view listens to; the
 * constructor takes only the story service, and the locator assigns the other fields afterwards.
 */
using System.Reactive.Subjects;
using GalaSoft.MvvmLight;

namespace TALDANIA.ViewModel
{
	public class ChannelsViewModel : ViewModelBase
	{
		public IStoryService StoryService;
		public IViewModelLocator ViewModelLocator;
		public PlayerViewModel Player;
		public ChannelViewModel Channel;

		public Subject<PodcastViewModel> PresentPodcastDetail = new Subject<PodcastViewModel>();
		public Subject<bool> PresentChannelDetail = new Subject<bool>();

		public ChannelsViewModel(IStoryService storyService)
		{
			StoryService = storyService;
		}
	}
}
