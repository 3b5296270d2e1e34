/*
 * Runs the app's background media playback as a media browser service that owns a
 * MediaSessionCompat. It mirrors a PlayerViewModel into session metadata, playback state and a
 * media-style notification, and routes transport controls back to the player. OnCreate sets up the
 * session and its callback. BindToPlayer must then attach a player; it subscribes to the player's
 * observables and keeps the subscriptions in DisposeBag. Notification buttons and the cancel
 * action are media-button broadcasts built by GetActionIntent, and OnStartCommand turns
 * media-button key-down intents into calls on the same session callback. MediaNotificationBuilder
 * fills the shared metadata builder for each kind of item, and the notification reads that
 * metadata back from the session controller.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Android.Util;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using System.Linq;
using System.Reactive.Linq;

namespace TALDANIA.Droid.Services
{
    [Service(Label = "OSPlayerService", Exported = true)]
    [IntentFilter(new[] { "android.media.browse.MediaBrowserService", "android.intent.action.MEDIA_BUTTON" })]
    public class OSPlayerService : MediaBrowserServiceCompat
    {
        public IOfflineContentService OfflineContentService;
        public IStoryService StoryService;
        // Null until BindToPlayer. Every session callback reaches the player through the
        // null-conditional operator, so controls do nothing before a player is bound.
        public PlayerViewModel Player;
        OSPlayerServiceBinder Binder;
        MediaSessionCompat MediaSession;
        MediaSessionCallback SessionCallback;
        // Kept for the service's lifetime and mutated in place; each playback update sets the
        // state and actions, then rebuilds.
        PlaybackStateCompat.Builder PlaybackStateBuilder;
        MediaMetadataCompat.Builder MediaMetadataBuilder;
        // Null until playback first starts under BindToPlayer, and reset to null by the stop
        // callback. The playback-state subscription treats null as a signal to remove the
        // foreground notification.
        NotificationCompat.Builder NotificationBuilder;
        TALDANIAMediaButtonReceiver MediaButtonReceiver;

        // Holds every subscription of the current player binding; it is replaced on each
        // BindToPlayer and disposed in OnDestroy.
        DisposeBag DisposeBag;

        public override void OnCreate()
        {
            base.OnCreate();
            MediaButtonReceiver = new TALDANIAMediaButtonReceiver();

            // Passing the receiver component registers it as the session's media-button receiver.
            var mbrCN = new ComponentName(ApplicationContext, Java.Lang.Class.FromType(typeof(TALDANIAMediaButtonReceiver)));
            MediaSession = new MediaSessionCompat(ApplicationContext, "TALDANIA", mbrCN, null);
            // Publishing the token lets browser clients and the MediaStyle notification connect to
            // this session.
            SessionToken = MediaSession.SessionToken;

            MediaSession.SetFlags(MediaSessionCompat.FlagHandlesMediaButtons | MediaSessionCompat.FlagHandlesTransportControls);

            MediaMetadataBuilder = new MediaMetadataCompat.Builder();

            // The initial state advertises play, stop and the transport actions before any player
            // is bound; the playback subscription later replaces these.
            PlaybackStateBuilder = new PlaybackStateCompat.Builder()
                .SetActions(PlaybackStateCompat.ActionPlay | PlaybackStateCompat.ActionStop | PlaybackStateCompat.ActionPlayPause | PlaybackStateCompat.ActionSkipToPrevious | PlaybackStateCompat.ActionSkipToNext);
            MediaSession.SetPlaybackState(PlaybackStateBuilder.Build());

            // Transport controls map onto the player. Seek positions arrive in milliseconds and
            // are converted to seconds (90000 becomes 90.0), and previous restarts the current
            // item. Stop pauses and drops the notification builder, so the next playback-state
            // update calls StopForeground(true).
            SessionCallback = new MediaSessionCallback
            {
                OnPlayImpl = () => { Player?.Play(); },
                OnSeekToImpl = pos => { Player?.SeekToTime(pos / 1000.0); },
                OnPauseImpl = () => { Player?.Pause(); },
                OnStopImpl = () => { Player?.Pause(); NotificationBuilder = null; },
                OnSkipToNextImpl = () => { Player?.NextStory(); },
                OnSkipToPreviousImpl = () => { Player?.SeekToBeginning(); }
            };

            MediaSession.SetFlags(MediaSessionCompat.FlagHandlesMediaButtons | MediaSessionCompat.FlagHandlesTransportControls);
            MediaSession.SetCallback(SessionCallback);

            // Tapping the session UI opens HomeContentActivity. Request code 99 with UpdateCurrent
            // means repeated calls refresh one PendingIntent.
            var intent = new Intent(ApplicationContext, typeof(HomeContentActivity));

            var pending = PendingIntent.GetActivity(ApplicationContext, 99, intent, PendingIntentFlags.UpdateCurrent);
            MediaSession.SetSessionActivity(pending);
            MediaSession.Active = true;
        }

        // Only stores the two services; it touches no session or player state.
        public void Init(IOfflineContentService offlineContentService, IStoryService storyService)
        {
            this.OfflineContentService = offlineContentService;
            this.StoryService = storyService;
        }

        // Builds a broadcast that replays one key-down press of a media key to this app's package.
        // The key code doubles as the request code, so previous, play, pause, next and stop each
        // keep a separate PendingIntent instead of overwriting one another.
        static PendingIntent GetActionIntent(Context context, Keycode mediaKeyEvent)
        {
            var intent = new Intent(Intent.ActionMediaButton);

            intent.SetPackage(context.PackageName);
            intent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(KeyEventActions.Down, mediaKeyEvent));

            return PendingIntent.GetBroadcast(context, (int)mediaKeyEvent, intent, 0);
        }

        // Attaches a player. It first disposes the previous binding's subscriptions, then wires
        // three pipelines: item metadata, playback state with the notification, and a one-time
        // autostart from the listener's playlist. Calling it again rebinds without keeping the old
        // subscriptions alive.
        public void BindToPlayer(PlayerViewModel player)
        {
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            Player = player;

            // Decoded once per binding and reused as artwork for every item.
            var logo = BitmapFactory.DecodeResource(Resources, 2131165275);

            // create meta for current story or ad
            DisposeBag.Add(
                player.PlayingAd
                    .StartWith((Ad)null).CombineLatest(
                    player.PlayingStory.StartWith((Story)null),
                    player.PlayingChannel.StartWith(false),
                    player.PlayingNewscast.StartWith((Newscast)null),
                    player.IsPlaying.StartWith(false),
                    (Ad ad, Story story, bool channel, Newscast newscast, bool isPlaying) => Tuple.Create(ad, story, channel, newscast, isPlaying))
                 .ObserveOn(AndroidSchedulers.MainThread())
                 .Subscribe(tuple =>
                 {
                     var (ad, story, channel, newscast, isPlaying) = tuple;
                     // Nothing identifies an item yet, as with the seeded tuple, so the existing
                     // metadata is left unchanged.
                     if (ad == null && story == null && !channel && newscast == null) return;

                     // The builder is shared and mutated in place, so keys from the previous item
                     // stay unless they are overwritten. Every branch sets a title.
                     var builder = new MediaNotificationBuilder(MediaMetadataBuilder, logo);

                     // Priority runs ad, then story, then channel, then newscast; an ad playing
                     // over a story shows the ad.
                     if (ad != null)
                     {
                         MediaMetadataBuilder = builder.MetaDataFor(ad);
                     }
                     else if (story != null)
                     {
                         MediaMetadataBuilder = builder.MetaDataFor(story);
                     }
                     else if (channel)
                     {
                         MediaMetadataBuilder = builder.MetaDataForChannel();
                     }
                     else if (newscast != null)
                     {
                         MediaMetadataBuilder = builder.MetaDataFor(newscast);
                     }

                     // This must happen before CreateNotificationBuilder, which reads the title,
                     // subtitle and icon back from the session controller's metadata.
                     MediaSession.SetMetadata(MediaMetadataBuilder.Build());


                     // A new notification builder is created only while playing; when paused, the
                     // existing one keeps its content.
                     if (isPlaying)
                     {
                         CreateNotificationBuilder();
                         // Restart and skip buttons appear only for stories.
                         UpdateNotificationBuilderActions(story != null, isPlaying);
                         UpdateNotificationBuilder();
                     }
                 })
            );

            // There is no StartWith here, so nothing emits until all five sources have produced a
            // value. PlayingAudio is dropped from the tuple, but its emissions still trigger a
            // refresh.
            DisposeBag.Add(
                player.IsPlaying.CombineLatest(player.CurrentLength, player.CurrentPosition, player.PlayingAudio, player.PlayingStory,
                                               (isPlaying, length, position, audio, story) => Tuple.Create(isPlaying, length, position, story))
                    .ObserveOn(AndroidSchedulers.MainThread())
                    .Subscribe(tuple =>
                    {
                        var (isPlaying, length, position, story) = tuple;

                        // -1 is sent while the length is zero or negative.
                        var duration = -1L;

                        if (length.TotalSeconds > 0)
                        {
                            // This is passed to SetState as the position. The length in
                            // milliseconds is scaled by position; for example, a 200 s length and
                            // a position of 0.25 give 50000.
                            duration = (long)(length.TotalMilliseconds * position);
                        }

                        PlaybackStateBuilder
                            .SetState(isPlaying ? PlaybackStateCompat.StatePlaying : PlaybackStateCompat.StatePaused, duration, 1.0f);

                        // While playing, Pause replaces Play and Stop is not offered.
                        if (isPlaying)
                        {
                            PlaybackStateBuilder
                                .SetActions(PlaybackStateCompat.ActionPause | PlaybackStateCompat.ActionPlayPause | PlaybackStateCompat.ActionSkipToNext | PlaybackStateCompat.ActionSkipToPrevious);
                        }
                        else
                        {
                            PlaybackStateBuilder.SetActions(PlaybackStateCompat.ActionPlay | PlaybackStateCompat.ActionStop | PlaybackStateCompat.ActionPlayPause | PlaybackStateCompat.ActionSkipToNext | PlaybackStateCompat.ActionSkipToPrevious);
                        }

                        MediaSession.SetPlaybackState(PlaybackStateBuilder.Build());

                        // Notification and foreground handling run only on Lollipop and later.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                        {
                            if (NotificationBuilder != null)
                            {
                                UpdateNotificationBuilderActions(story != null, isPlaying);
                                UpdateNotificationBuilder();

                                NotificationBuilder.SetVibrate(new long[0]);
                                // Each update re-posts notification id 1 and promotes the service
                                // to the foreground. When paused, StopForeground(false) leaves the
                                // foreground but keeps the notification, which SetOngoing(false)
                                // lets the user dismiss.
                                StartForeground(1, NotificationBuilder.Build());

                                if (!isPlaying)
                                {
                                    StopForeground(false);
                                }
                            }
                            else
                            {
                                // With no builder, as after stop or before the first playback, any
                                // foreground notification is removed.
                                StopForeground(true);
                            }
                        }
                    })
            );

            // Autostart takes the head of the first playlist the listener emits. Switch follows
            // the observable returned by Head, and Take(1) limits this to one value per binding.
            DisposeBag.Add(
                player.Listener.Listening
                    .Select(playlist => playlist.Head())
                    .Switch()
                    .Take(1)
                    .Select(story =>
                    {
                        // A head story starts playing and yields false; with no story the result
                        // is true, so the live channel plays instead.
                        if (story != null)
                        {
                            player.PlayStory(story, paused: false);
                            return Observable.Return(false);
                        }
                        return Observable.Return(true);
                    })
                    .Switch()
                    .Take(1)
                    .ObserveOn(AndroidSchedulers.MainThread())
                    .Subscribe(playingChannel =>
                    {
                        if (playingChannel)
                        {
                            player.PlayChannel(paused: false);
                        }
                    })
            );
        }

        // Rebuilds the button row: restart, play-or-pause and skip when nextPrevEnabled, otherwise
        // play-or-pause alone. Both callers run it only while NotificationBuilder is set, because
        // AddAction is not null-guarded.
        void UpdateNotificationBuilderActions(bool nextPrevEnabled, bool isPlaying)
        {
            // Clearing first keeps actions from piling up across repeated updates.
            NotificationBuilder?.MActions?.Clear();

            if (nextPrevEnabled)
            {
                NotificationBuilder.AddAction(new NotificationCompat.Action(Resource.Drawable.ixsatro_play_back_big, "Restart", GetActionIntent(ApplicationContext, Keycode.MediaPrevious)));
            }

            // Play and pause send different key codes, so each gets its own PendingIntent.
            NotificationBuilder.AddAction(new NotificationCompat.Action(isPlaying ? Resource.Drawable.ixsatro_play_pause : Resource.Drawable.ixsatro_play_play, isPlaying ? "Pause" : "Play", GetActionIntent(ApplicationContext, isPlaying ? Keycode.MediaPause : Keycode.MediaPlay)));

            if (nextPrevEnabled)
            {
                NotificationBuilder.AddAction(new NotificationCompat.Action(Resource.Drawable.ixsatro_skip_next_big, "Skip", GetActionIntent(ApplicationContext, Keycode.MediaNext)));
            }
        }

        // Starts a fresh builder from the current session metadata and discards any previous
        // builder with its actions.
        void CreateNotificationBuilder()
        {
            NotificationBuilder = NotificationBuilderFrom(ApplicationContext, MediaSession);
        }


        void UpdateNotificationBuilder()
        {
            // Picks the index of the middle action for the compact view. Three actions give 1, the
            // play/pause button; a single action gives 0, which is also play/pause.
            var showActions = NotificationBuilder.MActions.Count / 2;
            // The cancel button and the delete intent set in NotificationBuilderFrom both send a
            // stop key, which ends in OnStopImpl.
            NotificationBuilder
                .SetStyle(new Android.Support.V4.Media.App.NotificationCompat.MediaStyle()
                    .SetShowActionsInCompactView(showActions)
                    .SetMediaSession(SessionToken)
                    .SetShowCancelButton(true)
                    .SetCancelButtonIntent(GetActionIntent(ApplicationContext, Keycode.MediaStop)))
                .SetVibrate(new long[0]);
        }

        // Builds the notification from whatever metadata the session holds, so SetMetadata must
        // run first. A missing icon bitmap falls back to a blank 250×250 RGB565 bitmap.
        NotificationCompat.Builder NotificationBuilderFrom(Context context, MediaSessionCompat mediaSession)
        {

            var ctrl = mediaSession.Controller;

            var mediaMetadata = ctrl.Metadata;

            var description = mediaMetadata.Description;

            return new NotificationCompat.Builder(context, TALDANIAApp.ChannelId)
                .SetSmallIcon(Resource.Drawable.ixsatro_notification_logo_white)
                .SetColor(ContextCompat.GetColor(ApplicationContext, Resource.Color.notification_color))
                .SetContentTitle(description.Title)
                .SetContentText(description.Subtitle)
                .SetSubText(description.Description)
                .SetLargeIcon(description.IconBitmap ?? Bitmap.CreateBitmap(250, 250, Bitmap.Config.Rgb565))
                .SetContentIntent(ctrl.SessionActivity)
                .SetVisibility(NotificationCompat.VisibilityPublic)
                .SetDeleteIntent(GetActionIntent(context, Keycode.MediaStop))
                .SetVibrate(new long[0])
                .SetOngoing(false);
        }

        // Only key-down media-button intents with one of the six handled keys reach the session
        // callback; any other intent, including a null one, falls through. Sticky asks the system
        // to recreate the service after it is killed.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (!string.IsNullOrEmpty(intent?.Action))
            {
                if (Intent.ActionMediaButton == intent.Action)
                {
                    if (intent.GetParcelableExtra(Intent.ExtraKeyEvent) is KeyEvent keyEvent)
                    {
                        if (keyEvent.Action == KeyEventActions.Down)
                        {
                            if (SessionCallback != null)
                            {
                                if (keyEvent.KeyCode == Keycode.MediaPlay)
                                {
                                    SessionCallback.OnPlay();
                                }
                                else if (keyEvent.KeyCode == Keycode.MediaPause)
                                {
                                    SessionCallback.OnPause();
                                }
                                else if (keyEvent.KeyCode == Keycode.MediaStop)
                                {
                                    SessionCallback.OnStop();
                                }
                                else if (keyEvent.KeyCode == Keycode.MediaPlayPause)
                                {
                                    // Toggle reads the player's current IsPlaying once and then
                                    // does the opposite. The subscription goes into the bag so it
                                    // is disposed together with the player binding; before any
                                    // player is bound there is neither, and the key does nothing.
                                    DisposeBag?.Add(
                                        Player?.IsPlaying.Take(1).Subscribe(playing =>
                                        {
                                            if (playing)
                                            {
                                                SessionCallback.OnPause();
                                            }
                                            else
                                            {
                                                SessionCallback.OnPlay();
                                            }
                                        }));
                                }
                                else if (keyEvent.KeyCode == Keycode.MediaNext)
                                {
                                    SessionCallback.OnSkipToNext();
                                }
                                else if (keyEvent.KeyCode == Keycode.MediaPrevious)
                                {
                                    SessionCallback.OnSkipToPrevious();
                                }
                            }
                        }
                    }
                }
            }

            return StartCommandResult.Sticky;
        }


        // Teardown leaves the foreground, removes the notification, releases the session and
        // disposes the player subscriptions.
        public override void OnDestroy()
        {
            base.OnDestroy();
            Log.Info("+TALDANIA", "Service.OnDestroy()");

            StopSelf();
            StopForeground(true);

            NotificationBuilder?.Dispose();
            MediaSession.Release();
            DisposeBag?.Dispose();
        }

        // Every bind intent gets the same lazily created local binder, so callers in this process
        // reach the service instance directly.
        public override Android.OS.IBinder OnBind(Intent intent)
        {
            if (Binder == null)
            {
                Binder = new OSPlayerServiceBinder(this);
            }
            return Binder;
        }

        // Every client gets the same root id with no extras.
        public override BrowserRoot OnGetRoot(string clientPackageName, int clientUid, Bundle rootHints)
        {
            return new BrowserRoot("empty_root_id", null);
        }

        // The root has no browsable children, so a null result is sent for it.
        public override void OnLoadChildren(string parentId, MediaBrowserServiceCompat.Result result)
        {
            if (parentId.Equals("empty_root_id"))
            {
                result.SendResult(null);
                return;
            }
        }

        // Adapts the session callback to settable delegates. Each override calls its delegate with
        // no null check, and OnCreate assigns six of the ten.
        public class MediaSessionCallback : MediaSessionCompat.Callback
        {
            public Action OnPlayImpl { get; set; }
            public Action<long> OnSkipToQueueItemImpl { get; set; }
            public Action<long> OnSeekToImpl { get; set; }
            public Action<string, Bundle> OnPlayFromMediaIdImpl { get; set; }
            public Action OnPauseImpl { get; set; }
            public Action OnStopImpl { get; set; }
            public Action OnSkipToNextImpl { get; set; }
            public Action OnSkipToPreviousImpl { get; set; }
            public Action<string, Bundle> OnCustomActionImpl { get; set; }
            public Action<string, Bundle> OnPlayFromSearchImpl { get; set; }

            public override void OnPlay() => OnPlayImpl();
            public override void OnSkipToQueueItem(long id) => OnSkipToQueueItemImpl(id);
            public override void OnSeekTo(long pos) => OnSeekToImpl(pos);
            public override void OnPlayFromMediaId(string mediaId, Bundle extras) => OnPlayFromMediaIdImpl(mediaId, extras);
            public override void OnPause() => OnPauseImpl();
            public override void OnStop() => OnStopImpl();
            public override void OnSkipToNext() => OnSkipToNextImpl();
            public override void OnSkipToPrevious() => OnSkipToPreviousImpl();
            public override void OnCustomAction(string action, Bundle extras) => OnCustomActionImpl(action, extras);
            public override void OnPlayFromSearch(string query, Bundle extras) => OnPlayFromSearchImpl(query, extras);
        }
    }

    /// <summary>
    /// Lets a bound client in the same process fetch the service instance itself.
    /// </summary>
    public class OSPlayerServiceBinder : Binder
    {
        readonly OSPlayerService service;

        public OSPlayerServiceBinder(OSPlayerService service)
        {
            this.service = service;
        }

        public OSPlayerService GetOSPlayerService()
        {
            return service;
        }
    }

    /// <summary>
    /// Receiver registered for media-button broadcasts; OnCreate also names it as the session's
    /// media-button component. All of its behavior comes from the base MediaButtonReceiver.
    /// </summary>
    [BroadcastReceiver(Exported = true)]
    [IntentFilter(new[] { Intent.ActionMediaButton })]
    public class TALDANIAMediaButtonReceiver : MediaButtonReceiver
    {
        public TALDANIAMediaButtonReceiver()
        {
        }
    }

    /// <summary>
    /// Writes metadata for one kind of item into the builder it wraps and returns that same
    /// builder, so each call layers onto the keys left by the previous item.
    /// </summary>
    public class MediaNotificationBuilder
    {
        MediaMetadataCompat.Builder MediaMetadataBuilder;
        Bitmap logo;

        public MediaNotificationBuilder(MediaMetadataCompat.Builder mediaMetadataBuilder, Bitmap logo)
        {
            MediaMetadataBuilder = mediaMetadataBuilder;
            this.logo = logo;
        }

        /// <summary>
        /// Ads use the sponsor name as both artist and title. Durations convert seconds to
        /// milliseconds, so 30.5 s gives 30500.
        /// </summary>
        public MediaMetadataCompat.Builder MetaDataFor(Ad ad)
        {
            MediaMetadataBuilder.PutBitmap(MediaMetadataCompat.MetadataKeyArt, logo);
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyArtist, ad.SponsorName);
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyTitle, ad.SponsorName);
            // The empty composer overwrites a previous story's organization.
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyComposer, "");
            MediaMetadataBuilder.PutLong(MediaMetadataCompat.MetadataKeyDuration, (long)(ad.Audio.DurationInSeconds * 1000));

            return MediaMetadataBuilder;
        }

        public MediaMetadataCompat.Builder MetaDataFor(Story story)
        {
            // Stories set album art while the other kinds set art, and each key stays in the
            // shared builder once set.
            MediaMetadataBuilder.PutBitmap(MediaMetadataCompat.MetadataKeyAlbumArt, logo);
            // Authors are joined with a comma and space, so two authors named A and B become "A,
            // B", and no authors give an empty string.
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyArtist, string.Join(", ", from author in story.Authors select author.Name));
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyTitle, story.Title);
            // A missing organization becomes empty, clearing any earlier value.
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyComposer, story.Organization?.Name ?? "");
            MediaMetadataBuilder.PutLong(MediaMetadataCompat.MetadataKeyDuration, (long)(story.PrimaryAudio.DurationInSeconds * 1000));

            return MediaMetadataBuilder;
        }

        public MediaMetadataCompat.Builder MetaDataForChannel()
        {
            MediaMetadataBuilder.PutBitmap(MediaMetadataCompat.MetadataKeyArt, logo);
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyArtist, "TALDANIA");
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyTitle, "TALDANIA Live Stream");
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyComposer, "");
            // The live stream gets -1 instead of a length.
            MediaMetadataBuilder.PutLong(MediaMetadataCompat.MetadataKeyDuration, -1);

            return MediaMetadataBuilder;
        }

        public MediaMetadataCompat.Builder MetaDataFor(Newscast newscast)
        {
            MediaMetadataBuilder.PutBitmap(MediaMetadataCompat.MetadataKeyArt, logo);
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyArtist, "TALDANIA");
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyTitle, newscast.Title);
            MediaMetadataBuilder.PutString(MediaMetadataCompat.MetadataKeyComposer, "");
            MediaMetadataBuilder.PutLong(MediaMetadataCompat.MetadataKeyDuration, (long)(newscast.Audio.DurationInSeconds * 1000));

            return MediaMetadataBuilder;
        }
    }
}
