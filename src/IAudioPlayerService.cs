using System;

namespace TALDANIA
{
    public interface IAudioPlayerService
    {
        /// <summary>
        /// Live stream needs no audio object; it may start paused with a display title.
        /// </summary>
        void PlayLiveStream(bool paused = false, string title = "Live Stream");

        /// <summary>
        /// Position is the start offset and paused allows loading without playing.
        /// </summary>
        IObservable<bool> PlayAudio(Audio audio, double position = 0.0, bool paused = false);

        void Pause();

        void Play();

        /// <summary>
        /// The drag handler passes a fraction of the track, between 0 and 1.
        /// </summary>
        void SeekToPosition(double position);

        IObservable<bool> PlayingAudio();

        IObservable<bool> BufferingAudio();

        IObservable<Audio> CurrentAudio();

        /**
         * Returns the observable of the current audio url
         *
         * @returns The observable of the current audio url
         */
        IObservable<string> CurrentAudioUrl();

        /**
         * Returns the observable of the current time in seconds
         *
         * @param updateIntervalSecs The interval at which the observable should emit
         *
         * @returns The observable of the current time in seconds
         */
        IObservable<TimeSpan> CurrentTime(int updateIntervalSecs = 1);
    }
}
