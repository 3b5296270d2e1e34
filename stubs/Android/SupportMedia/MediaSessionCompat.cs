// Stand-in for Android Support v4 media sessions: MediaSessionCompat (+Callback, Token), MediaControllerCompat,
// PlaybackStateCompat and MediaButtonReceiver; media-button intents reach the session callback.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.Media.Session
{
    public class MediaSessionCompat : Java.Lang.Object
    {
        public const int FlagHandlesMediaButtons = 1;
        public const int FlagHandlesTransportControls = 2;

        // Sessions made active and not released, most recent last.
        static readonly List<MediaSessionCompat> active = new List<MediaSessionCompat>();

        bool isActive;

        public Context Context { get; }
        public string Tag { get; }
        public ComponentName MediaButtonReceiver { get; }
        public Token SessionToken { get; }
        public int Flags { get; private set; }
        public PlaybackStateCompat PlaybackState { get; private set; }
        public MediaMetadataCompat Metadata { get; private set; }
        public Callback SessionCallback { get; private set; }
        public PendingIntent SessionActivity { get; private set; }
        public MediaControllerCompat Controller { get; }
        public bool Released { get; private set; }

        public MediaSessionCompat(Context context, string tag, ComponentName mediaButtonEventReceiver, PendingIntent mbrIntent)
        {
            Context = context;
            Tag = tag;
            MediaButtonReceiver = mediaButtonEventReceiver;
            SessionToken = new Token(this);
            Controller = new MediaControllerCompat(this);
        }

        // The session of the media app the system would send media buttons to: the last one made active.
        public static MediaSessionCompat Current
        {
            get { lock (active) return active.LastOrDefault(); }
        }

        public bool Active
        {
            get => isActive;
            set
            {
                isActive = value && !Released;
                lock (active)
                {
                    active.Remove(this);
                    if (isActive) active.Add(this);
                }
            }
        }

        public void SetFlags(int flags) { Flags = flags; }
        public void SetPlaybackState(PlaybackStateCompat state) { PlaybackState = state; }
        public void SetMetadata(MediaMetadataCompat metadata) { Metadata = metadata; }
        public void SetSessionActivity(PendingIntent pi) { SessionActivity = pi; }

        public void SetCallback(Callback callback)
        {
            SessionCallback = callback;
            if (callback != null) callback.Session = this;
        }

        public void Release()
        {
            Active = false;
            Released = true;
            SessionCallback = null;
        }

        public class Token : Java.Lang.Object
        {
            public MediaSessionCompat Session { get; }
            internal Token(MediaSessionCompat session) { Session = session; }
        }

        // The transport controls: every callback does nothing unless overridden.
        public abstract class Callback : Java.Lang.Object
        {
            internal MediaSessionCompat Session;

            public virtual void OnPlay() { }
            public virtual void OnPause() { }
            public virtual void OnStop() { }
            public virtual void OnSkipToNext() { }
            public virtual void OnSkipToPrevious() { }
            public virtual void OnSkipToQueueItem(long id) { }
            public virtual void OnSeekTo(long pos) { }
            public virtual void OnPlayFromMediaId(string mediaId, Bundle extras) { }
            public virtual void OnCustomAction(string action, Bundle extras) { }
            public virtual void OnPlayFromSearch(string query, Bundle extras) { }

            // Turns a key-down media key into the matching transport control; play/pause toggles
            // on the session's playback state.
            public virtual bool OnMediaButtonEvent(Intent mediaButtonEvent)
            {
                if (!(mediaButtonEvent?.GetParcelableExtra(Intent.ExtraKeyEvent) is KeyEvent key) || key.Action != KeyEventActions.Down)
                    return false;
                switch (key.KeyCode)
                {
                    case Keycode.MediaPlay: OnPlay(); return true;
                    case Keycode.MediaPause: OnPause(); return true;
                    case Keycode.MediaStop: OnStop(); return true;
                    case Keycode.MediaNext: OnSkipToNext(); return true;
                    case Keycode.MediaPrevious: OnSkipToPrevious(); return true;
                    case Keycode.MediaPlayPause:
                        if (Session?.PlaybackState?.State == PlaybackStateCompat.StatePlaying) OnPause(); else OnPlay();
                        return true;
                    default: return false;
                }
            }
        }
    }

    public class MediaControllerCompat : Java.Lang.Object
    {
        readonly MediaSessionCompat session;

        public MediaControllerCompat(MediaSessionCompat session) { this.session = session; }

        public MediaMetadataCompat Metadata => session.Metadata;
        public PlaybackStateCompat PlaybackState => session.PlaybackState;
        public PendingIntent SessionActivity => session.SessionActivity;
    }

    public class PlaybackStateCompat : Java.Lang.Object
    {
        public const long ActionStop = 1;
        public const long ActionPause = 2;
        public const long ActionPlay = 4;
        public const long ActionSkipToPrevious = 16;
        public const long ActionSkipToNext = 32;
        public const long ActionPlayPause = 512;
        public const int StatePaused = 2;
        public const int StatePlaying = 3;

        public int State { get; }
        public long Position { get; }
        public float PlaybackSpeed { get; }
        public long Actions { get; }

        PlaybackStateCompat(int state, long position, float playbackSpeed, long actions)
        {
            State = state;
            Position = position;
            PlaybackSpeed = playbackSpeed;
            Actions = actions;
        }

        public class Builder : Java.Lang.Object
        {
            int state;
            long position, actions;
            float speed;

            public Builder SetActions(long value) { actions = value; return this; }

            public Builder SetState(int value, long positionMs, float playbackSpeed)
            {
                state = value;
                position = positionMs;
                speed = playbackSpeed;
                return this;
            }

            public PlaybackStateCompat Build() => new PlaybackStateCompat(state, position, speed, actions);
        }
    }

    // Forwards a media-button broadcast to the app's service whose intent filter has the media-button
    // action (starting it with the intent, so its OnStartCommand gets the key), or else to the active session.
    public class MediaButtonReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent?.Action != Intent.ActionMediaButton) return;
            if (context.StartService(new Intent(intent) { ComponentType = null }) == null && MediaSessionCompat.Current is MediaSessionCompat session)
                HandleIntent(session, intent);
        }

        // Passes the key of a media-button intent to the session's callback and returns it.
        public static KeyEvent HandleIntent(MediaSessionCompat mediaSessionCompat, Intent intent)
        {
            if (mediaSessionCompat == null || intent?.Action != Intent.ActionMediaButton) return null;
            mediaSessionCompat.SessionCallback?.OnMediaButtonEvent(intent);
            return intent.GetParcelableExtra(Intent.ExtraKeyEvent) as KeyEvent;
        }
    }
}
