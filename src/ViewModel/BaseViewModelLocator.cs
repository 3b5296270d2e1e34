/*
 * Builds the view models for the app's screens and wires each to the others it needs. Shared
 * services and screen view models come from the global ServiceLocator on every property read. The
 * getter then assigns this locator and any sibling view models, so reading one property can
 * resolve a chain: Player reads Listener, which reads Account. Per-item view models (stories,
 * podcasts, series and the rest) are built directly by the For methods. These return null for a
 * null model and hand this locator to the new instance, so it can reach services and build its own
 * children.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Subjects;
using CommonServiceLocator;

namespace TALDANIA.ViewModel
{
	public class BaseViewModelLocator : IViewModelLocator
	{
		public ISchedulerService SchedulerService {
			get {
				return ServiceLocator.Current.GetInstance<ISchedulerService>();
			}
		}

		public IAccountService AccountService {
			get {
				return ServiceLocator.Current.GetInstance<IAccountService>();
			}
		}

		public IStoryService StoryService {
			get {
				return ServiceLocator.Current.GetInstance<IStoryService>();
			}
		}

		public IDeviceService DeviceService {
			get {
				return ServiceLocator.Current.GetInstance<IDeviceService>();
			}
		}

		public IOfflineContentService OfflineContentService {
			get {
				return ServiceLocator.Current.GetInstance<IOfflineContentService>();
			}
		}

		public IAnalyticsService AnalyticsService {
			get {
				return ServiceLocator.Current.GetInstance<IAnalyticsService>();
			}
		}

		public IAudioPlayerService AudioService {
			get {
				return ServiceLocator.Current.GetInstance<IAudioPlayerService>();
			}
		}

		/// <summary>
		/// Resolved anew on each read; whether that yields a shared or fresh instance depends on
		/// the container registration. The locator is assigned so the account view model can build
		/// other view models.
		/// </summary>
		public AccountViewModel Account {
			get {
				var account = ServiceLocator.Current.GetInstance<AccountViewModel>();
				account.ViewModelLocator = this;
				return account;
			}
		}

		/// <summary>
		/// Reading Listener also reads Account, so the listener gets an account view model already
		/// wired to this locator.
		/// </summary>
		public ListenerViewModel Listener {
			get {
				var listener = ServiceLocator.Current.GetInstance<ListenerViewModel>();
				listener.Account = Account;
				return listener;
			}
		}

		public NewsViewModel News {
			get {
				var news = ServiceLocator.Current.GetInstance<NewsViewModel>();
				news.ViewModelLocator = this;
				news.Account = Account;
				news.Player = Player;
				return news;
			}
		}

		public PodcastsViewModel Podcasts {
			get {
				var podcasts = ServiceLocator.Current.GetInstance<PodcastsViewModel>();
				podcasts.ViewModelLocator = this;
				podcasts.Player = Player;
				return podcasts;
			}
		}

		public DiscoverViewModel Discover {
			get {
				var discover = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
				discover.ViewModelLocator = this;
				discover.Player = Player;
				return discover;
			}
		}

		public ChannelsViewModel Channels {
			get {
				var channels = ServiceLocator.Current.GetInstance<ChannelsViewModel>();
				channels.ViewModelLocator = this;
				channels.Player = Player;
				channels.Channel = Channel;
				return channels;
			}
		}

		/// <summary>
		/// Not taken from the container: a new ChannelViewModel is built around a
		/// default-constructed Settings on every read, so each caller gets its own instance.
		/// </summary>
		public ChannelViewModel Channel {
			get {
				var settings = new Settings();
				return ForSettings(settings);
			}
		}

		public MyQueueViewModel MyQueue {
			get {
				var myQueue = ServiceLocator.Current.GetInstance<MyQueueViewModel>();
				myQueue.ViewModelLocator = this;
				myQueue.Player = Player;
				myQueue.Listener = Listener;
				myQueue.Listening = Listening;
				return myQueue;
			}
		}

		public ListeningViewModel Listening {
			get {
				var listening = ServiceLocator.Current.GetInstance<ListeningViewModel>();
				listening.ViewModelLocator = this;
				listening.Player = Player;
				listening.Listener = Listener;
				return listening;
			}
		}

		/// <summary>
		/// Player needs Listener, which needs Account. News, Podcasts, Discover, Channels, MyQueue
		/// and Listening all read this property, so each of them pulls in that whole chain.
		/// </summary>
		public PlayerViewModel Player {
			get {
				var player = ServiceLocator.Current.GetInstance<PlayerViewModel>();
				player.Listener = Listener;
				return player;
			}
		}

		public TutorialSlidesViewModel TutorialSlides {
			get {
				return ServiceLocator.Current.GetInstance<TutorialSlidesViewModel>();
			}
		}

		public StoryViewModel ForStory(Story story)
		{
			if (story == null) {
				return null;
			}

			return new StoryViewModel(story, this);
		}

		public NewscastViewModel ForNewscast(Newscast newscast)
		{
			if (newscast == null) {
				return null;
			}

			return new NewscastViewModel(newscast, this);
		}

		public PlaylistViewModel ForPlaylist(Playlist playlist, Subject<PlaylistEvent> eventObserver)
		{
			if (playlist == null) {
				return null;
			}

			return new PlaylistViewModel(playlist, eventObserver, this);
		}

		public TaxonomyViewModel ForStoryCollection(Series storyCollection)
		{
			if (storyCollection == null) {
				return null;
			}

			return new TaxonomyViewModel(storyCollection, this);
		}

		public PodcastViewModel ForPodcast(Podcast podcast)
		{
			if (podcast == null) {
				return null;
			}

			return new PodcastViewModel(podcast, this);
		}

		public SeriesViewModel ForSeries(Series series)
		{
			if (series == null) {
				return null;
			}

			return new SeriesViewModel(series, this);
		}

		/// <summary>
		/// Built in two steps. The collection view model is created first; then every podcast in
		/// the model is wrapped via ForPodcast and the list is pushed into the collection's
		/// Podcasts stream, so subscribers get the full list as one emission. A null entry becomes
		/// a null item.
		/// </summary>
		public PodcastCollectionViewModel ForPodcastCollection(PodcastCollection podcastCollection)
		{
			if (podcastCollection == null) {
				return null;
			}

			var collection = new PodcastCollectionViewModel(podcastCollection, this);
			var podcastList = new List<PodcastViewModel>();
			foreach(var podcast in podcastCollection.Podcasts) {
				podcastList.Add(ForPodcast(podcast));
			}
			collection.Podcasts.OnNext(podcastList);
			return collection;
		}

		public TagViewModel ForTag(Tag tag)
		{
			if (tag == null) {
				return null;
			}

			return new TagViewModel(tag, this);
		}

		public AuthorViewModel ForAuthor(Author author)
		{
			if (author == null) {
				return null;
			}

			return new AuthorViewModel(author, this);
		}

		public ChannelViewModel ForSettings(Settings settings)
		{
			if (settings == null) {
				return null;
			}

			return new ChannelViewModel(settings, this);
		}

		public ProgramViewModel ForProgram(Program program)
		{
			if (program == null) {
				return null;
			}

			return new ProgramViewModel(program, this);
		}

		public AnnouncementViewModel ForAnnouncement(Announcement announcement)
		{
			if (announcement == null) {
				return null;
			}

			return new AnnouncementViewModel(announcement, this);
		}

		/// <summary>
		/// Getter-only with no initializer or assignment here, so it is null on this class; being
		/// virtual, a derived locator can supply the base address.
		/// </summary>
		public virtual Uri CdnBaseUri {
			get;
		}
	}
}
