// Stand-in for ExoPlayer: the player. It loads the media through its data source, learns the length
// like a constant-bit-rate MP3 player, moves its position with the real clock while playing, and
// reports state changes, the end and errors to its listeners on the main looper.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Com.Google.Android.Exoplayer2.Extractor;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;

namespace Com.Google.Android.Exoplayer2
{
    public class SimpleExoPlayer : Java.Lang.Object, IExoPlayer
    {
        readonly object gate = new object();
        readonly List<IPlayerEventListener> listeners = new List<IPlayerEventListener>();
        bool playWhenReady;
        int state = Player.StateIdle;
        long duration = C.TimeUnset;
        long basePosition;   // position when the clock was last read
        long clockStart;     // Environment.TickCount64 at that moment
        int endCheck;        // generation of the pending end-of-media check
        int loadId;          // generation of the current load
        IDataSource source;
        bool released;

        public Context Context { get; }
        public DefaultTrackSelector TrackSelector { get; }
        /// <summary>
        /// Only stored, and nothing in this stub reads it. ExoPlayer hands the attributes to its
        /// audio renderers.
        /// </summary>
        public Audio.AudioAttributes AudioAttributes { get; set; }
        public IMediaSource MediaSource { get; private set; }

        public SimpleExoPlayer(Context context, DefaultTrackSelector trackSelector)
        {
            Context = context;
            TrackSelector = trackSelector;
        }

        static long Now => Environment.TickCount64;

        bool Moving => playWhenReady && state == Player.StateReady;

        bool Known => duration != C.TimeUnset;

        long Position()
        {
            var p = basePosition + (Moving ? Now - clockStart : 0);
            if (Known && p > duration) p = duration;
            return Math.Max(0, p);
        }

        // Fixes the position before a change of playWhenReady or state.
        void Rebase()
        {
            basePosition = Position();
            clockStart = Now;
        }

        public bool PlayWhenReady
        {
            get { lock (gate) return playWhenReady; }
            set
            {
                lock (gate)
                {
                    if (value == playWhenReady) return;
                    Rebase();
                    playWhenReady = value;
                    StateChanged();
                }
            }
        }

        public long CurrentPosition { get { lock (gate) return Position(); } }

        public long Duration { get { lock (gate) return duration; } }

        public int PlaybackState { get { lock (gate) return state; } }

        public void AddListener(IPlayerEventListener listener)
        {
            lock (gate) listeners.Add(listener);
        }

        public void SeekTo(long positionMs)
        {
            lock (gate)
            {
                Rebase();
                basePosition = Math.Max(0, Known ? Math.Min(positionMs, duration) : positionMs);
                var before = state;
                Settle();
                if (state != before) StateChanged(); else ScheduleEndCheck();
                Dispatch(l => l.OnSeekProcessed());
            }
        }

        public void Prepare(IMediaSource mediaSource) => Prepare(mediaSource, true, true);

        public void Prepare(IMediaSource mediaSource, bool resetPosition, bool resetState)
        {
            // Any source other than ExtractorMediaSource makes this cast throw. ExoPlayer prepares
            // any MediaSource.
            var media = (ExtractorMediaSource)mediaSource;
            int id;
            lock (gate)
            {
                if (released) return;
                source?.Close();
                source = null;
                MediaSource = media;
                Rebase();
                if (resetPosition) basePosition = 0;
                duration = C.TimeUnset;
                state = Player.StateBuffering;
                id = ++loadId;
                Dispatch(l => l.OnLoadingChanged(true));
                StateChanged();
            }
            Task.Run(() => Load(media, id));
        }

        // Runs off the main thread: opens the data source and reads the first MPEG audio frame.
        void Load(ExtractorMediaSource media, int id)
        {
            IDataSource ds = null;
            try
            {
                ds = media.DataSourceFactory.CreateDataSource();
                lock (gate)
                {
                    if (id != loadId) return;
                    source = ds;
                }
                var length = ds.Open(media.Uri.ToString());
                var mediaDuration = Mp3Extractor.DurationMs(ds, length);
                lock (gate)
                {
                    if (id != loadId) return;
                    source = null;
                    Rebase();
                    duration = mediaDuration;
                    state = Player.StateReady;
                    Settle();
                    var timeline = new Timeline(mediaDuration);
                    Dispatch(l => l.OnTimelineChanged(timeline, null));
                    Dispatch(l => l.OnLoadingChanged(false));
                    StateChanged();
                }
            }
            catch (Exception e)
            {
                lock (gate)
                {
                    if (id != loadId) return;
                    source = null;
                    Rebase();
                    state = Player.StateIdle;
                    var error = ExoPlaybackException.CreateForSource(e);
                    Dispatch(l => l.OnLoadingChanged(false));
                    Dispatch(l => l.OnPlayerError(error));
                    StateChanged();
                }
            }
            finally
            {
                ds?.Close();
            }
        }

        // Once loaded, the player is ready before the end and ended at it.
        void Settle()
        {
            if (state == Player.StateReady || state == Player.StateEnded)
                state = Known && basePosition >= duration ? Player.StateEnded : Player.StateReady;
        }

        void StateChanged()
        {
            var pwr = playWhenReady;
            var st = state;
            Dispatch(l => l.OnPlayerStateChanged(pwr, st));
            ScheduleEndCheck();
        }

        // While playing media of known length, one check is posted for the moment it should end;
        // any later change of state, seek or release makes it stale.
        void ScheduleEndCheck()
        {
            var generation = ++endCheck;
            if (released || !Moving || !Known) return;
            Looper.MainLooper.Post(() => CheckEnded(generation), Math.Max(0, duration - Position()));
        }

        void CheckEnded(int generation)
        {
            lock (gate)
            {
                if (generation != endCheck || !Moving) return;
                if (Position() < duration) { ScheduleEndCheck(); return; }
                Rebase();
                Settle();
                StateChanged();
            }
        }

        void Dispatch(Action<IPlayerEventListener> callback)
        {
            // Every event reaches listeners later through a posted message, even one caused on the
            // main thread. ExoPlayer calls listeners at once for some changes, such as a change of
            // PlayWhenReady.
            Looper.MainLooper.Post(() =>
            {
                IPlayerEventListener[] targets;
                lock (gate)
                {
                    if (released) return;
                    targets = listeners.ToArray();
                }
                foreach (var listener in targets) callback(listener);
            });
        }

        public void Stop()
        {
            lock (gate)
            {
                if (released) return;
                loadId++;
                source?.Close();
                source = null;
                Rebase();
                if (state == Player.StateIdle) return;
                state = Player.StateIdle;
                StateChanged();
            }
        }

        /// <summary>
        /// The prepared media source is not released here, unlike ExoPlayer, whose Release also
        /// releases that source.
        /// </summary>
        public void Release()
        {
            lock (gate)
            {
                Rebase();
                released = true;
                loadId++;
                endCheck++;
                source?.Close();
                source = null;
                state = Player.StateIdle;
                listeners.Clear();
            }
        }
    }
}
