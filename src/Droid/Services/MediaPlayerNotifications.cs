/*
 * Turns ExoPlayer event callbacks into a boolean observer stream. It emits true when playback
 * reaches its end while the player is set to play, and false when the player reports an error. The
 * remaining IPlayerEventListener callbacks have empty bodies and are present only to satisfy the
 * interface.
 */
using System;
using Android.Util;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Java.Lang;

namespace TALDANIA.Droid.Services
{
    public class MediaPlayerNotifications : Java.Lang.Object, Com.Google.Android.Exoplayer2.IPlayerEventListener
    {
        private System.IObserver<bool> observer;
        private const string log_tag = "MediaPlayerNotification";

        public MediaPlayerNotifications(System.IObserver<bool> observer)
        {
            this.observer = observer;
        }

        public void OnLoadingChanged(bool isLoading)
        {}

        public void OnPlaybackParametersChanged(PlaybackParameters playbackParameters)
        {}

        /// <summary>
        /// The observer is never completed or errored here, so failures reach subscribers only as a
        /// false value.
        /// </summary>
        public void OnPlayerError(ExoPlaybackException e)
        {
            observer.OnNext(false);
            Log.Error(log_tag, "There was an error that occurred: " + e.Message);
            e.PrintStackTrace();
        }

        public void OnPlayerStateChanged(bool playWhenReady, int state)
        {
            // Because playWhenReady is required, reaching the end while paused emits nothing.
            if (playWhenReady && state == Com.Google.Android.Exoplayer2.Player.StateEnded)
            {
                observer.OnNext(true);
            }
        }

        public void OnPositionDiscontinuity()
        {}

        public void OnRepeatModeChanged(int p0)
        {}

        public void OnTimelineChanged(Timeline p0, Java.Lang.Object p1)
        {}

        public void OnTracksChanged(TrackGroupArray p0, TrackSelectionArray p1)
        {}

        public void OnPositionDiscontinuity(int p0)
        {}

        public void OnSeekProcessed()
        {}

        public void OnShuffleModeEnabledChanged(bool p0)
        {}
    }
}
