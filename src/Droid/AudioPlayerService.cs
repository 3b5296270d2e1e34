/*
 * Plays one ExoPlayer-backed audio source at a time, either an on-demand Audio item or the
 * configured live stream, and exposes playback state as observables. Init stores the context and
 * builds the audio-focus listener and the becoming-noisy receiver, and it must run before any play
 * call. Each PlayAudio subscription or PlayLiveStream call disposes the previous player through
 * DisposeBag, builds a new player and publishes it on the player subject. Unless paused, it then
 * calls Play. Play and Pause set PlayWhenReady only after audio focus is granted or abandoned. The
 * focus listener and the noisy receiver share the player and is-playing subjects, so they can
 * pause or resume playback when the system reports a change.
 */
using System;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Audio;
using Com.Google.Android.Exoplayer2.Extractor;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Util;
using TALDANIA.Droid.Services;
using Rx.Xamarin.Android.Core;
using Uri = Android.Net.Uri;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TALDANIA.Droid
{
    public class AudioPlayerService : IAudioPlayerService
    {
        /// <summary>
        /// Holds the current player and is null until the first PlayAudio subscription or
        /// PlayLiveStream call. The focus listener, the noisy receiver, Play, Pause, SeekToPosition
        /// and CurrentTime all read it.
        /// </summary>
        BehaviorSubject<IExoPlayer> player = new BehaviorSubject<IExoPlayer>(null);
        /// <summary>
        /// Records whether playback is wanted, not whether sound is heard right now. Focus losses
        /// pause the player without clearing this flag, so a later focus gain can resume.
        /// </summary>
        BehaviorSubject<bool> IsPlayingAudioSubject = new BehaviorSubject<bool>(false);
        BehaviorSubject<Audio> CurrentAudioSubject = new BehaviorSubject<Audio>(null);
        BehaviorSubject<string> CurrentAudioUrlSubject = new BehaviorSubject<string>("string");

        /// <summary>
        /// Owns the teardown of the current player. It is replaced on every new PlayAudio
        /// subscription or PlayLiveStream call, after the old bag is disposed.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();

        AudioManager AudioManager;
        AudioFocusRequest AudioFocusRequest;
        OnAudioChangeListener AudioChangeListener;
        NoisyBroadcastReceiver NoisyReceiver;
        IntentFilter NoisyIntentFilter;

        Context context;

        /// <summary>
        /// Must be called before Play, PlayAudio or PlayLiveStream, which use context and
        /// AudioManager. The listener and the receiver get the subjects themselves, so they see
        /// later players without being rebuilt.
        /// </summary>
        public void Init(Context ctx)
        {
            context = ctx;
            AudioManager = (AudioManager)context.GetSystemService(Context.AudioService);
            AudioChangeListener = new OnAudioChangeListener(player, IsPlayingAudioSubject);
            NoisyReceiver = new NoisyBroadcastReceiver(player, IsPlayingAudioSubject);
            NoisyIntentFilter = new IntentFilter(AudioManager.ActionAudioBecomingNoisy);
        }

        /// <summary>
        /// Does nothing when no player exists. Playback starts only if the system grants
        /// music-stream focus. If focus is denied, the player stays as it was and no state is
        /// published.
        /// </summary>
        public void Play()
        {
            if (player.Value != null) {
                AudioFocusRequest res = AudioManager.RequestAudioFocus(AudioChangeListener, Stream.Music, AudioFocus.Gain);
                if (res == AudioFocusRequest.Granted) {
                    // Registered only while playing, so unplugging headphones pauses playback
                    // through NoisyReceiver.
                    context.RegisterReceiver(NoisyReceiver, NoisyIntentFilter);
                    player.Value.PlayWhenReady = true;
                    IsPlayingAudioSubject.OnNext(true);
                }
            }
        }

        /// <summary>
        /// Mirrors Play: the player is paused only when abandoning focus reports granted.
        /// </summary>
        public void Pause()
        {
            if (player.Value != null) {
                AudioFocusRequest res = AudioManager.AbandonAudioFocus(AudioChangeListener);
                if (res == AudioFocusRequest.Granted) {
                    // Unregistering a receiver that is not registered throws
                    // IllegalArgumentException, for example when Pause runs without a successful
                    // Play before it. That case is ignored so that pausing still goes ahead.
                    try {
                        context.UnregisterReceiver(NoisyReceiver);
                    } catch (Java.Lang.IllegalArgumentException) {
                        
                    }
                    player.Value.PlayWhenReady = false;
                    IsPlayingAudioSubject.OnNext(false);
                }
            }
        }

        /// <summary>
        /// position is a fraction of the track length. With DurationInSeconds 300 and position 0.5,
        /// the seek goes to 150 s, which is 150000 ms. The call is ignored when there is no current
        /// Audio, as during the live stream, or when its duration is not positive.
        /// </summary>
        public void SeekToPosition(double position)
        {
            if (player.Value != null) {
                var audio = CurrentAudioSubject.Value;
                if (audio != null && audio.DurationInSeconds > 0) {
                    player.Value.SeekTo((long) TimeSpan.FromSeconds(audio.DurationInSeconds * position).TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Cold observable: nothing is built until subscription, and each subscription replaces
        /// whatever player was running. position follows the same fraction-of-duration rule as
        /// SeekToPosition. The observer is handed to the player's listener, and the shared
        /// DisposeBag is returned as the subscription.
        /// </summary>
        public IObservable<bool> PlayAudio(Audio audio, double position = 0, bool paused = false)
        {
            return Observable.Create<bool>((observer) => {
                // Disposing the previous bag stops and releases the previous player, source and
                // thread before the new ones are created.
                DisposeBag?.Dispose();
                DisposeBag = new DisposeBag();
                // The media source reports its events on this dedicated thread's looper. The
                // thread is quit when the bag is disposed.
                var exoThread = new HandlerThread("exoThread");
                exoThread.Start();
                var exoHandler = new Android.OS.Handler(exoThread.Looper);

                DefaultDataSourceFactory dataSourceFactory = new DefaultDataSourceFactory(context.ApplicationContext, Util.GetUserAgent(context.ApplicationContext, "TALDANIA App"));
                DefaultExtractorsFactory extractorsFactory = new DefaultExtractorsFactory();
                DefaultTrackSelector trackSelector = new DefaultTrackSelector();

                SimpleExoPlayer exoPlayer = ExoPlayerFactory.NewSimpleInstance(context.ApplicationContext, trackSelector);
                ExtractorMediaSource mediaSource = new ExtractorMediaSource(Uri.Parse(audio.Mp3Url), dataSourceFactory, extractorsFactory, exoHandler, null);
                var audioAttributes = new Com.Google.Android.Exoplayer2.Audio.AudioAttributes.Builder()
                    .SetUsage((int)AudioUsageKind.Media)
                    .SetContentType((int)AudioContentType.Music)
                    .Build();
                exoPlayer.AudioAttributes = audioAttributes;

                // The seek is set before Prepare, and Prepare is called with resetPosition false
                // so this start position is kept. resetState true clears any earlier state.
                exoPlayer.SeekTo((long) TimeSpan.FromSeconds(audio.DurationInSeconds * position).TotalMilliseconds);

                exoPlayer.Prepare(mediaSource, false, true);

                exoPlayer.AddListener(new MediaPlayerNotifications(observer));

                // Published before Play because Play reads player.Value and does nothing while it
                // is null.
                player?.OnNext(exoPlayer);

                if (!paused) {
                    Play();
                } else {
                    // When starting paused, false is pushed so that subscribers and the focus
                    // listener do not treat the new player as wanted.
                    IsPlayingAudioSubject.OnNext(false);
                }

                // The same bag is returned to the subscriber, so unsubscribing stops and releases
                // this player, its source and its handler thread.
                DisposeBag.Add(Disposable.Create(() => {
                    exoPlayer.Stop();
                    exoPlayer.Release();
                    mediaSource.ReleaseSource();
                    exoThread.Quit();
                }));

                // Emitted after the player exists, so observers of CurrentAudio and
                // CurrentAudioUrl see values that match the player now in use.
                CurrentAudioSubject?.OnNext(audio);
                CurrentAudioUrlSubject?.OnNext(audio.Mp3Url);

                return DisposeBag;
            });
        }

        /// <summary>
        /// Same setup as PlayAudio, but it runs at once instead of on subscription, reads the URL
        /// from app settings and starts from the default position. Its player is torn down only
        /// when the next PlayAudio subscription or PlayLiveStream call disposes DisposeBag.
        /// </summary>
        public void PlayLiveStream(bool paused = false, string title = "Live Stream")
        {
            var url = ViewModelLocator.SharedInstance.AccountService.AppSettings().LiveStreamUrl;

            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();
            var exoThread = new HandlerThread("exoThread");
            exoThread.Start();
            var exoHandler = new Android.OS.Handler(exoThread.Looper);

            DefaultDataSourceFactory dataSourceFactory = new DefaultDataSourceFactory(context.ApplicationContext, Util.GetUserAgent(context.ApplicationContext, "TALDANIA App"));
            DefaultExtractorsFactory extractorsFactory = new DefaultExtractorsFactory();
            DefaultTrackSelector trackSelector = new DefaultTrackSelector();

            SimpleExoPlayer exoPlayer = ExoPlayerFactory.NewSimpleInstance(context.ApplicationContext, trackSelector);
            ExtractorMediaSource mediaSource = new ExtractorMediaSource(Uri.Parse(url), dataSourceFactory, extractorsFactory, exoHandler, null);
            var audioAttributes = new Com.Google.Android.Exoplayer2.Audio.AudioAttributes.Builder()
            .SetUsage((int)AudioUsageKind.Media)
            .SetContentType((int)AudioContentType.Music)
                .Build();
            exoPlayer.AudioAttributes = audioAttributes;
            exoPlayer.Prepare(mediaSource);

            player.OnNext(exoPlayer);

            if (!paused) {
                Play();
            } else {
                IsPlayingAudioSubject.OnNext(false);
            }

            DisposeBag.Add(Disposable.Create(() => {
                exoPlayer.Stop();
                exoPlayer.Release();
                mediaSource.ReleaseSource();
                exoThread.Quit();
            }));

            // CurrentAudio becomes null, which also makes SeekToPosition ignore seeks while the
            // stream plays.
            CurrentAudioSubject.OnNext(null);
            CurrentAudioUrlSubject.OnNext(url);
        }

        public IObservable<bool> PlayingAudio()
        {
            return IsPlayingAudioSubject;
        }

        public IObservable<Audio> CurrentAudio()
        {
            return CurrentAudioSubject;
        }

        /// <summary>
        /// Each new player switches to a fresh timer on the main thread, which stops the previous
        /// player's timer. Every updateIntervalSecs, the position in milliseconds becomes a
        /// TimeSpan, so 83500 gives 1 min 23.5 s. Null players are skipped.
        /// </summary>
        public IObservable<TimeSpan> CurrentTime(int updateIntervalSecs = 1)
        {
            return player.Where(p => p != null)
                .Select(p => Observable.Interval(TimeSpan.FromSeconds(updateIntervalSecs), AndroidSchedulers.MainThread())
                .Select(arg => p.CurrentPosition)
                .Select(position => TimeSpan.FromMilliseconds(position)))
                .Switch();
        }

        public IObservable<string> CurrentAudioUrl()
        {
            return CurrentAudioUrlSubject;
        }

        /// <summary>
        /// Emits false once and then never emits again or completes.
        /// </summary>
        public IObservable<bool> BufferingAudio()
        {
            return Observable.Never<bool>().StartWith(false);
        }


        /// <summary>
        /// Reacts to system focus changes while IsPlayingAudio keeps the record of whether playback
        /// is wanted.
        /// </summary>
        class OnAudioChangeListener : Java.Lang.Object, AudioManager.IOnAudioFocusChangeListener
        {
            BehaviorSubject<IExoPlayer> Player;
            BehaviorSubject<bool> IsPlayingAudio;

            public OnAudioChangeListener(BehaviorSubject<IExoPlayer> player, BehaviorSubject<bool> isPlayingAudio)
            {
                Player = player;
                IsPlayingAudio = isPlayingAudio;
            }

            /// <summary>
            /// A focus gain resumes the player only if playback is wanted. Each loss, including a
            /// loss that allows ducking, pauses the player without changing IsPlayingAudio, so the
            /// next gain resumes it. Other focus values are ignored.
            /// </summary>
            public void OnAudioFocusChange([GeneratedEnum] AudioFocus focusChange)
            {
                if (Player.Value is IExoPlayer player) {
                    switch (focusChange) {
                        case AudioFocus.Gain:
                            if (IsPlayingAudio.Value) {
                                player.PlayWhenReady = true;
                            }
                            break;
                        case AudioFocus.Loss:
                            if (IsPlayingAudio.Value) {
                                player.PlayWhenReady = false;
                            }
                            break;
                        case AudioFocus.LossTransientCanDuck:
                            if (IsPlayingAudio.Value) {
                                player.PlayWhenReady = false;
                            }
                            break;
                        case AudioFocus.LossTransient:
                            if (IsPlayingAudio.Value) {
                                player.PlayWhenReady = false;
                            }
                            break;
                        case AudioFocus.GainTransient:
                            if (IsPlayingAudio.Value) {
                                player.PlayWhenReady = true;
                            }
                            break;
                    }
                }
            }
        }

        class NoisyBroadcastReceiver : BroadcastReceiver
        {
            BehaviorSubject<IExoPlayer> Player;
            BehaviorSubject<bool> IsPlayingAudio;

            public NoisyBroadcastReceiver(BehaviorSubject<IExoPlayer> player, BehaviorSubject<bool> isPlayingAudio)
            {
                Player = player;
                IsPlayingAudio = isPlayingAudio;
            }

            /// <summary>
            /// Runs when audio becomes noisy. Unlike a focus loss, it also pushes false, so a later
            /// focus gain does not resume playback.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                if (Player.Value is IExoPlayer player && IsPlayingAudio.Value) {
                    player.PlayWhenReady = false;
                    IsPlayingAudio.OnNext(false);
                }
            }
        }
    }
}
