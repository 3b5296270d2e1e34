/*
 * Holds the signed-in listener's settings, taxonomy subscriptions and three named playlists
 * ("listening", "favorites", "history") as subjects that views observe. The constructor keeps the
 * Listener subject in step with the account service. Setting Account once wires a reload that
 * clears offline content and refetches all three playlists whenever the token changes.
 * Subscription changes go through the account service and then refetch the list, pushing it into
 * the matching per-section subject, so any stream from TaxonomySubscriptions sees the change.
 * Playlist getters seed from offline state and merge in the matching event subject through the
 * offline content service.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace TALDANIA.ViewModel
{
	public class ListenerViewModel : ViewModelBase
	{
		private IDeviceService DeviceService;
		private IAccountService AccountService;
		private IOfflineContentService OfflineContentService;

        private AccountViewModel _account;

        public Subject<bool> PresentAppTutorial = new Subject<bool>();
		
		public BehaviorSubject<Listener> Listener = new BehaviorSubject<Listener>(null);

		/// <summary>
		/// Collects the long-lived subscriptions made in the constructor and the Account setter.
		/// </summary>
		private DisposeBag DisposeBag = new DisposeBag();

        /// <summary>
        /// NumSections is not a real section: the section-to-subject and section-to-kind mappings
        /// throw for it.
        /// </summary>
        public enum SubscriptionSection
        {
            Podcasts, 
            Authors, 
            Series, 
            NumSections
        }

        public BehaviorSubject<IList<TaxonomySubscription>> SubscribedAuthorsList = new BehaviorSubject<IList<TaxonomySubscription>>(new List<TaxonomySubscription>());
        public BehaviorSubject<IList<TaxonomySubscription>> SubscribedPodcastsList = new BehaviorSubject<IList<TaxonomySubscription>>(new List<TaxonomySubscription>());
        public BehaviorSubject<IList<TaxonomySubscription>> SubscribedSeriesList = new BehaviorSubject<IList<TaxonomySubscription>>(new List<TaxonomySubscription>());

		public BehaviorSubject<Playlist> ListeningPlaylist = new BehaviorSubject<Playlist>(null);
        public BehaviorSubject<Playlist> HistoryPlaylist = new BehaviorSubject<Playlist>(null);
        public BehaviorSubject<Playlist> FavoritesPlaylist = new BehaviorSubject<Playlist>(null);

        public Subject<PlaylistEvent> ListeningEvents = new Subject<PlaylistEvent>();
        public Subject<PlaylistEvent> HistoryEvents = new Subject<PlaylistEvent>();
        public Subject<PlaylistEvent> FavoritesEvents = new Subject<PlaylistEvent>();

        public ListenerViewModel(IAccountService accountService, IDeviceService deviceService, IOfflineContentService offlineContentService)
		{
			DeviceService = deviceService;
			AccountService = accountService;
			OfflineContentService = offlineContentService;

			// Forwards every listener the account service reports, including the initial one.
			DisposeBag.Add(AccountService.CurrentListener().Subscribe(listener =>
			{
				Listener.OnNext(listener);
			}));
			// A signed-in user's listener replaces it.
			DisposeBag.Add(AccountService.CurrentToken().Where(token => token != null).DistinctUntilChanged()
				.Select(token => AccountService.CurrentListener()).Switch().Subscribe(listener => Listener.OnNext(listener)));
		}

		public AccountViewModel Account
		{
			// Only the first assignment takes effect; later assignments are ignored once _account
			// is non-null, so the reload is wired at most once. There is no getter.
			set
			{
				if (_account == null)
				{
					_account = value;
					// DistinctUntilChanged drops repeated tokens and Skip(1) drops the first one
					// seen after subscribing, so only a later token change triggers the reload.
					DisposeBag.Add(AccountService.CurrentToken().DistinctUntilChanged().Skip(1).Select(token =>
																									{
																										// Offline content is removed before the new
																										// playlists are requested.
																										OfflineContentService.RemoveAllOfflineContent();
																										// CombineLatest emits only after all three fetches
																										// have each produced a value. Switch discards a
																										// still-pending fetch when a newer token arrives.
																										return Observable.CombineLatest(
																											 AccountService.FetchPlaylistForName("listening"),
																											  AccountService.FetchPlaylistForName("favorites"),
																											  AccountService.FetchPlaylistForName("history"),
																											   (listening, favorites, history) => new Tuple<Playlist, Playlist, Playlist>(listening, favorites, history));
									
																								   })
														 .Switch()
														 .Subscribe(playlists =>
														 {
															 ListeningPlaylist.OnNext(playlists.Item1);
                                                             FavoritesPlaylist.OnNext(playlists.Item2);
															 HistoryPlaylist.OnNext(playlists.Item3);
														 }));
	            }
			}
		}

		/// <summary>
		/// The getter reports false while no listener is loaded. The setter writes straight to
		/// Listener.Value and needs a loaded listener; the change is only sent to the server by
		/// Save.
		/// </summary>
		public bool PushBreakingNews
        {
			get
			{
                if (Listener.Value == null)
                {
                    return false;
                }
                return Listener.Value.PushBreakingNews;
			}
			set
			{
				Listener.Value.PushBreakingNews = value;
			}
		}

		public bool PushAnnouncements
        {
			get
			{
                if (Listener.Value == null)
                {
                    return false;
                }
				return Listener.Value.PushAnnouncements;
			}
			set
			{
				Listener.Value.PushAnnouncements = value;
			}
		}
		
        public bool WifiDownloadsOnly
        {
			get
			{
				if (Listener.Value == null)
				{
					return false;
				}
				return Listener.Value.WifiDownloadsOnly;
			}
			set
			{
				Listener.Value.WifiDownloadsOnly = value;
			}
		}

		/// <summary>
		/// The save starts after the permission step emits, whatever value it emits. Take(1)
		/// completes the stream after the first save result.
		/// </summary>
		public IObservable<bool> Save()
		{
			return EnsureNotificationsPermission().Select(ensured => AccountService.SaveListener(Listener.Value)).Switch().Take(1);
		}

		/// <summary>
		/// Registration is requested only when at least one push option is on; otherwise this emits
		/// true at once. It needs a loaded listener.
		/// </summary>
		public IObservable<bool> EnsureNotificationsPermission()
		{
			var listener = Listener.Value;
			if (listener.PushAnnouncements || listener.PushBreakingNews)
			{
				return RegisterForNotifications();
			}
			return Observable.Return(true);
		}
		
		public IObservable<bool> RegisterForNotifications() => AccountService.RegisterForNotifications();
		
		/// <summary>
		/// Kind matching is case-insensitive, so "Podcast" and "podcast" both select the Podcasts
		/// subject.
		/// </summary>
		public IObservable<IList<TaxonomySubscription>> TaxonomySubscriptions(string kind)
        {
			return TaxonomySubscriptions(kind, TaxonomyBehaviorSubjectForSection(TaxonomySectionForKind(kind)));
		}

		public IObservable<IList<TaxonomySubscription>> TaxonomySubscriptions(SubscriptionSection section)
        {
			return TaxonomySubscriptions(TaxonomyKindForSection(section), TaxonomyBehaviorSubjectForSection(section));
		}

		/// <summary>
		/// The fetched list is stored in the section subject and emitted. After the fetch
		/// completes, Concat switches to the subject and its later updates flow through. Skip(1)
		/// drops the subject's current value, which is the list just emitted. Null lists are
		/// filtered out.
		/// </summary>
		public IObservable<IList<TaxonomySubscription>> TaxonomySubscriptions(string kind, BehaviorSubject<IList<TaxonomySubscription>> subscribedTaxonomyList)
        {
			return FetchTaxonomySubscriptions(kind).Select(taxonomySubscriptions =>
                                                           {
                                                               subscribedTaxonomyList.OnNext(taxonomySubscriptions);
                                                               return taxonomySubscriptions;
                                                           })
													.Concat(subscribedTaxonomyList.Skip(1)).Where(arg => arg != null);
		}

		private IObservable<IList<TaxonomySubscription>> FetchTaxonomySubscriptions(string kind) => AccountService.TaxonomySubscriptions(kind);
		
		public IObservable<bool> SubscribeToTaxonomy(string kind, int taxonomyId)
        {
			return SubscribeToTaxonomy(TaxonomySectionForKind(kind), taxonomyId);
		}

		/// <summary>
		/// Notification registration runs first, then the subscribe call, then a refetch of that
		/// kind. Take(1) keeps only the first refetched list, which replaces the section subject's
		/// value before true is returned.
		/// </summary>
		public IObservable<bool> SubscribeToTaxonomy(SubscriptionSection section, int taxonomyId)
        {
			BehaviorSubject<IList<TaxonomySubscription>> subscribedTaxonomyList = TaxonomyBehaviorSubjectForSection(section);
			string kind = TaxonomyKindForSection(section);
			return RegisterForNotifications().Select(arg => AccountService.SubscribeToTaxonomy(kind, taxonomyId)).Switch()
					.Select(did => FetchTaxonomySubscriptions(kind)).Switch().Take(1).Select(taxonomySubscriptions =>
                                                                                             {
                                                                                                 subscribedTaxonomyList.OnNext(taxonomySubscriptions);
                                                                                                 return true;
                                                                                             });
		}

		public IObservable<bool> UnsubscribeFromTaxonomy(TaxonomySubscription taxonomySubscription)
        {
			return UnsubscribeFromTaxonomy(taxonomySubscription.Type, taxonomySubscription.TaxonomyId);
		}

		public IObservable<bool> UnsubscribeFromTaxonomy(string kind, int taxonomyId)
        {
			return UnsubscribeFromTaxonomy(TaxonomySectionForKind(kind), taxonomyId);
		}

		public IObservable<bool> UnsubscribeFromTaxonomy(SubscriptionSection section, int taxonomyId)
        {
			BehaviorSubject<IList<TaxonomySubscription>> subscribedTaxonomyList = TaxonomyBehaviorSubjectForSection(section);
			string kind = TaxonomyKindForSection(section);
			// Unlike subscribing, this skips notification registration. The refreshed list
			// replaces the section subject's value before true is emitted.
			return AccountService.UnsubscribeFromTaxonomy(kind, taxonomyId).Select(did => FetchTaxonomySubscriptions(kind))
					.Switch().Take(1).Select(taxonomySubscriptions =>
                                             {
                                                 subscribedTaxonomyList.OnNext(taxonomySubscriptions);
                                                 return true;
                                             });
		}

		private BehaviorSubject<IList<TaxonomySubscription>> TaxonomyBehaviorSubjectForSection(SubscriptionSection section)
        {
			switch (section)
			{
				case SubscriptionSection.Podcasts:
					return SubscribedPodcastsList;
				case SubscriptionSection.Authors:
					return SubscribedAuthorsList;
				case SubscriptionSection.Series:
					return SubscribedSeriesList;
				default:
					throw new InvalidOperationException("What is it you want?");
			}
		}

		private string TaxonomyKindForSection(SubscriptionSection section)
        {
			switch (section)
			{
				case SubscriptionSection.Podcasts:
					return "podcast";
				case SubscriptionSection.Authors:
					return "author";
				case SubscriptionSection.Series:
					return "series";
				default:
					throw new InvalidOperationException("What is it you want?");
			}
		}

		/// <summary>
		/// The kind is lowercased before matching. Anything other than "podcast", "author" or
		/// "series" throws, and a null kind fails on ToLower.
		/// </summary>
		private SubscriptionSection TaxonomySectionForKind(string kind)
        {
			kind = kind.ToLower();
			if (kind == "podcast")
			{
				return SubscriptionSection.Podcasts;
			}
			if (kind == "author")
			{
				return SubscriptionSection.Authors;
			}
			if (kind == "series")
			{
				return SubscriptionSection.Series;
			}
			throw new InvalidOperationException("What is it you want?");
		}
		
		/// <summary>
		/// When no playlist has been loaded yet, the offline initial state is pushed first, so the
		/// stream has something to emit. Null playlists are skipped.
		/// </summary>
		public IObservable<Playlist> Listening
        {
			get
			{
                if (ListeningPlaylist.Value == null)
                {
                    ListeningPlaylist.OnNext(OfflineContentService.InitialStateForPlaylist("listening"));
                }
				return ListeningPlaylist.Where(arg => arg != null)
                    .Select(playlist => OfflineContentService.UpdatedPlaylist(playlist, ListeningEvents.StartWith(new PlaylistEvent { EventAction = "nop" })))
                                        .Switch();
			}
		}

		public IObservable<Playlist> Favorites
        {
			get
			{
                if (FavoritesPlaylist.Value == null)
                {
                    FavoritesPlaylist.OnNext(OfflineContentService.InitialStateForPlaylist("favorites"));
                }
				return FavoritesPlaylist.Where(arg => arg != null)
                    .Select(playlist => OfflineContentService.UpdatedPlaylist(playlist, FavoritesEvents.StartWith(new PlaylistEvent { EventAction = "nop" })))
                                        .Switch();
			}
		}

		public IObservable<Playlist> History
        {
			get
			{
				if (HistoryPlaylist.Value == null)
                {
					HistoryPlaylist.OnNext(OfflineContentService.InitialStateForPlaylist("history"));
				}
				return HistoryPlaylist.Where(arg => arg != null)
					.Select(playlist => OfflineContentService.UpdatedPlaylist(playlist, HistoryEvents.StartWith(new PlaylistEvent { EventAction = "nop" })))
                                      .Switch();
			}
		}
	}
}
