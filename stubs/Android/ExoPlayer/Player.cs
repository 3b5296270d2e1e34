// Stand-in for ExoPlayer: the player interfaces, constants, events and the factory.
using System;
using Android.Content;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;

namespace Com.Google.Android.Exoplayer2
{
    // Player states (Player.STATE_*).
    public static class Player
    {
        public const int StateIdle = 1;
        public const int StateBuffering = 2;
        public const int StateReady = 3;
        public const int StateEnded = 4;
    }

    public static class C
    {
        public const long TimeUnset = long.MinValue + 1;
        public const long LengthUnset = -1;
    }

    public interface IExoPlayer
    {
        bool PlayWhenReady { get; set; }
        long CurrentPosition { get; }
        long Duration { get; }
        int PlaybackState { get; }
        void SeekTo(long positionMs);
    }

    // Events reported on the main looper.
    public interface IPlayerEventListener
    {
        void OnLoadingChanged(bool isLoading);
        void OnPlaybackParametersChanged(PlaybackParameters playbackParameters);
        void OnPlayerError(ExoPlaybackException error);
        void OnPlayerStateChanged(bool playWhenReady, int playbackState);
        void OnPositionDiscontinuity();
        void OnPositionDiscontinuity(int reason);
        void OnRepeatModeChanged(int repeatMode);
        void OnTimelineChanged(Timeline timeline, Java.Lang.Object manifest);
        void OnTracksChanged(TrackGroupArray trackGroups, TrackSelectionArray trackSelections);
        void OnSeekProcessed();
        void OnShuffleModeEnabledChanged(bool shuffleModeEnabled);
    }

    public class PlaybackParameters : Java.Lang.Object
    {
        public float Speed { get; }
        public PlaybackParameters(float speed) { Speed = speed; }
    }

    // Duration of the single media item, in ms (C.TimeUnset for an endless stream).
    public class Timeline : Java.Lang.Object
    {
        /// <summary>
        /// Only a duration is kept. ExoPlayer's Timeline is an abstract class that describes
        /// windows and periods.
        /// </summary>
        public long DurationMs { get; }
        public Timeline(long durationMs) { DurationMs = durationMs; }
    }

    public class ExoPlaybackException : Java.Lang.Throwable
    {
        public const int TypeSource = 0;
        public int Type { get; }

        ExoPlaybackException(int type, string message, Exception cause) : base(message, cause) { Type = type; }

        // A failure to load or recognise the media.
        public static ExoPlaybackException CreateForSource(Exception cause) =>
            new ExoPlaybackException(TypeSource, cause.GetType().Name + ": " + cause.Message, cause);
    }

    public static class ExoPlayerFactory
    {
        public static SimpleExoPlayer NewSimpleInstance(Context context, DefaultTrackSelector trackSelector) =>
            new SimpleExoPlayer(context, trackSelector);
    }
}
