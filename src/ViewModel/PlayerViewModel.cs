/*
 * Turns play requests for the live channel, stories, newscasts and pre-roll ads into calls on the
 * audio player service, and publishes what is playing through BehaviorSubjects that views
 * subscribe to. The constructor wires those subjects together, so setting PlayingStory,
 * PlayingNewscast, PlayingAd or PlayingChannel updates the title, subtitle, image and position
 * streams. Each Play* entry point first calls PrepareForAudioStreamChange, which saves story
 * progress and clears every "now playing" subject, and only then sets the new item. PlayAudio owns
 * the single live audio subscription. When a story finishes, it removes that story from the
 * listening queue and plays the queue's new head.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using System.Reactive;
using System.Linq;
using Tuple = System.Tuple;
using Object = System.Object;
using Math = System.Math;
using GalaSoft.MvvmLight.Command;

namespace TALDANIA.ViewModel
{
	public class PlayerViewModel
	{
		public IOfflineContentService OfflineContentService;
		public IStoryService StoryService;
		public IAudioPlayerService AudioPlayerService;
        public IAnalyticsService AnalyticsService;
        public IAccountService AccountService;
        public IAdsService AdsService;
        public ISchedulerService SchedulerService;

        public ListenerViewModel Listener;

		/// <summary>
		/// True only while the live stream itself is playing. A pre-roll ad runs with this still
		/// false, because PrepareForAudioStreamChange cleared it before the ad started.
		/// </summary>
		public BehaviorSubject<bool> PlayingChannel = new BehaviorSubject<bool>(false);
        public BehaviorSubject<Ad> PlayingAd = new BehaviorSubject<Ad>(null);
        public BehaviorSubject<Newscast> PlayingNewscast = new BehaviorSubject<Newscast>(null);
        public BehaviorSubject<Story> PlayingStory = new BehaviorSubject<Story>(null);
        public BehaviorSubject<StoryProgress> PlayingStoryProgress = new BehaviorSubject<StoryProgress>(null);
        public BehaviorSubject<Audio> PlayingAudio = new BehaviorSubject<Audio>(null);
	    public Subject<bool> PresentMyQueue = new Subject<bool>();
	    public Subject<bool> DismissMyQueue = new Subject<bool>();
	    public Subject<Story> PresentStoryDetail = new Subject<Story>();
	    public Subject<bool> PresentChannelDetail = new Subject<bool>();

		public BehaviorSubject<String> PlayingTitle = new BehaviorSubject<string>("");
		public BehaviorSubject<String> PlayingSubTitle = new BehaviorSubject<string>("TALDANIA Live Stream");
		public BehaviorSubject<Asset> PlayingImage = new BehaviorSubject<Asset>(null);
		public BehaviorSubject<TimeSpan> CurrentLength = new BehaviorSubject<TimeSpan>(TimeSpan.FromSeconds(0));
		/// <summary>
		/// Playback position as a fraction of the audio's duration, from 0 to 1, not seconds. The
		/// same fraction is passed to PlayAudio, SeekToPosition and UpdateStoryProgress.
		/// </summary>
		public BehaviorSubject<float> CurrentPosition = new BehaviorSubject<float>(0f);

	    /// <summary>
	    /// Holds the subscription to the current track's finished events. It is disposed before any
	    /// new audio starts, so an old track ending cannot advance the queue.
	    /// </summary>
	    private IDisposable PlayingAudioDisposable;

	    /// <summary>
	    /// Collects the constructor's wiring and every one-shot call made later, such as ad
	    /// confirmation, ad tracking, progress saves and history updates.
	    /// </summary>
	    private DisposeBag DisposeBag = new DisposeBag();
	    /// <summary>
	    /// Starts at -1 so the first position tick of an ad, even at 0, differs from it and is
	    /// reported.
	    /// </summary>
	    private int TrackedAdPosition = -1;

		public PlayerViewModel(IAudioPlayerService audioPlayerService, IOfflineContentService offlineContentService, IStoryService storyService, IAnalyticsService analytics, IAccountService account, IAdsService adsService, ISchedulerService schedulerService)
		{
		    AudioPlayerService = audioPlayerService;
		    StoryService = storyService;
            OfflineContentService = offlineContentService;
            AnalyticsService = analytics;
            AccountService = account;
            AdsService = adsService;
            SchedulerService = schedulerService;

            DisposeBag.Add(PlayingNewscast
				.Where(arg => arg != null)
				.Subscribe(newscast =>
				{
					PlayingTitle.OnNext(newscast.Title);
					// DateTime.Parse throws if PublishDate cannot be parsed, and that exception
					// surfaces inside this subscriber.
					var newscastDate = DateTime.Parse(newscast.PublishDate);
					// Formats the weekday and the month with the day number, then uppercases the
					// result. The names follow the current culture.
					var title = string.Format("{0:dddd}, {0:MMMM d}", newscastDate).ToUpper();
                    PlayingSubTitle.OnNext(title);
				}));

			DisposeBag.Add(PlayingStory
				.Where(story => story != null)
				.Subscribe(story =>
				{
					PlayingTitle.OnNext(story.Title);
					// The subtitle becomes null when the story has no organization or the
					// organization has no name.
					PlayingSubTitle.OnNext(story.Organization?.Name?.ToUpper());
				}));

		    DisposeBag.Add(PlayingAd
		        .Where(ad => ad != null)
		        .Select(ad => ad.SponsorName)
		        .Subscribe(title =>
		        {
                    PlayingTitle.OnNext(title);
                }));

		    DisposeBag.Add(PlayingChannel
		        .Where(playingChannel => playingChannel)
		        .Select(channel => string.Format("{0} Live Broadcast", "TALDANIA"))
		        .Subscribe(title =>
		        {
                    PlayingTitle.OnNext(title);
		        }));

		    // Switch drops the previous schedule subscription whenever PlayingChannel changes.
		    // Turning the channel off yields an empty list, so the subtitle stops updating.
		    DisposeBag.Add(PlayingChannel
		        .Select(playingChannel =>
		        {
		            if (playingChannel)
		                return StoryService.ChannelSchedule();
		            return Observable.Return(new List<Program>());
		        })
		        .Switch()
		        .Select(programSchedule =>
		        {
		            if (programSchedule.Count > 0)
		            {
		                IObservable<Program> sequence = Observable.Return(programSchedule[0]);
		                // Builds one chain that emits each program at about its start time. The
		                // first program is emitted at once. Each later one is delayed by the gap
		                // between its start and the previous start, with the first gap measured
		                // from now, and Concat makes these gaps add up. Example: now 10:00 with
		                // programs at 9:00, 10:30 and 11:00. The first is emitted immediately, the
		                // second 30 minutes later and the third 30 minutes after that.
		                return programSchedule.Skip(1).Aggregate(new Tuple<IObservable<Program>, DateTime>(sequence, DateTime.Now), (tuple, program) =>
		                {
		                    IObservable<Program> obs = tuple.Item1;
		                    DateTime previousTime = tuple.Item2;
		                    DateTime startTime = program.StartTime;
		                    TimeSpan delay = startTime.Subtract(previousTime);
		                    IObservable<Program> newObs = obs.Concat(Observable.Return(program).Delay(delay));
		                    return new Tuple<IObservable<Program>, DateTime>(newObs, startTime);
		                }).Item1;
		            }
		            // With no programs the subtitle is left as it was, because Never emits
		            // nothing.
		            return Observable.Never<Program>().AsObservable();
		        })
                .Switch()
                .Select(program => string.Format("Currently Playing: {0}", program.Name).ToUpper()).Subscribe(name => PlayingSubTitle.OnNext(name)));

		    // Each of the three subjects starts with null, so this emits at once and again on any
		    // change. A story's image wins over an ad's. A newscast alone gives a null image.
		    DisposeBag.Add(PlayingStory.CombineLatest(
		            PlayingNewscast,
                    PlayingAd,
		            (story, newscast, ad) =>
		            {
		                if (story != null) return story.PrimaryImage;
                        if(ad != null) return Asset.FromAd(ad);
                        return null;
                    })
				.Subscribe(image => 
				{ 
					PlayingImage.OnNext(image); 
				}));


            DisposeBag.Add(PlayingAudio
                .Select(audio =>
                {
					// Switch replaces the CurrentTime subscription whenever the audio changes.
					// Null audio or audio without a positive duration gives a single 0, which also
					// avoids dividing by zero.
					if (audio != null && audio.DurationInSeconds > 0)
                    {
                        return AudioPlayerService.CurrentTime()
                                .Select(currentTime => (float)currentTime.TotalSeconds / audio.DurationInSeconds);
                    }
                    return Observable.Never<float>().StartWith(0f);
                })
                .Switch()
                .Subscribe(position =>
                {
                    // Takes the position to whole percent, then rounds up to the next multiple of
                    // ten percent. Example: 0.37 gives floor 37, then 3.7, ceiling 4, so 40.
                    // Exactly 0.30 gives 30.
                    var roundedPosition = (int) Math.Ceiling( (Math.Floor(position * 100) / 10)) * 10;
                    CurrentPosition.OnNext(position);
                    if (PlayingAd.Value != null && roundedPosition != TrackedAdPosition)
                    { 
                        // Each rounded value is reported once, when the position first reaches it,
                        // rather than on every position tick.
                        TrackedAdPosition = roundedPosition;
                        DisposeBag.Add(AdsService.TrackAd(PlayingAd.Value, roundedPosition).Subscribe());
                    }
                }));
		}

		/// <summary>
		/// position is a fraction of the track. The player's observable may emit once the track
		/// finishes, and each emission decides what plays next.
		/// </summary>
		private void PlayAudio(Audio audio, double position = 0.0, bool paused = false)
		{
		    PlayingAudioDisposable?.Dispose();
		    PlayingAudioDisposable = AudioPlayerService?
                .PlayAudio(audio, position, paused)
                .Select(finished =>
                    {
                        // Take(1) reads the story that was current when the track finished.
                        // Listener must already be set, because its Listening queue is read here.
                        return PlayingStory
                            .Take(1)
                            .CombineLatest(Listener.Listening, 
                                (story, playlistQueue) =>
		                        {
		                            if (story != null)
		                            {
		                                // Removes the finished story from the listening queue and
		                                // announces the removal only if it happened. Then it emits
		                                // the queue's first remaining story once, which may be
		                                // null when the queue is empty.
		                                return playlistQueue.RemoveStory(story)
		                                    .Select(did =>
		                                    {
		                                        if (did)
		                                        {
		                                            Listener.ListeningEvents.OnNext(new PlaylistEvent()
		                                            {
		                                                PlaylistName = playlistQueue.Name,
		                                                StoryId = story.Id,
		                                                EventAction = "remove"
		                                            });
		                                        }
		                                        return playlistQueue.Head().Take(1);
                                            })
		                                    .Switch();
                                    }
		                            return Observable.Return((Story) null);
		                        }).Switch();
		            })
                .Switch()
                .Subscribe(nextStory =>
                {
                    if (nextStory != null)
                    {
                        PlayStory(nextStory);
                    }
                    else
                    {
                        // With nothing left to play, the player is paused and rewound, so pressing
                        // play restarts the last track.
                        Pause();
                        SeekToPosition(0);
                    }
                });

            // CurrentLength is set before PlayingAudio. Seeks and the IsSeekable check can then
            // see the new length as soon as the track is published.
            CurrentLength.OnNext(TimeSpan.FromSeconds(audio.DurationInSeconds));
			CurrentPosition.OnNext((float)position);
			PlayingAudio.OnNext(audio);
		}

        /// <summary>
        /// Plays the ad in place of the live stream. ConfirmAd is fired once and its result
        /// ignored. Take(1) reacts only to the first finished event, then starts the channel with
        /// prerollAd false, so no second ad is fetched.
        /// </summary>
        private void PreRollAdBeforeChannelLiveStream(Ad ad)
        {
            DisposeBag.Add(AdsService.ConfirmAd(ad).Subscribe());
            PlayingAd.OnNext(ad);
            PlayingAudioDisposable?.Dispose();
            PlayingAudioDisposable = AudioPlayerService?.
                PlayAudio(ad.Audio)
                .Take(1)
                .Subscribe(finished =>
                {
                    PlayChannel(prerollAd:false);
                });
            CurrentLength.OnNext(TimeSpan.FromSeconds(ad.Audio.DurationInSeconds));
            CurrentPosition.OnNext(0f);
            PlayingAudio.OnNext(ad.Audio);
        }

        /// <summary>
        /// Works like the live-stream pre-roll. After the ad, PlayStory runs with prerollAd false.
        /// PlayingStory is still null at that point, so the story starts fresh.
        /// </summary>
        private void PreRollAdBeforeStoryAudio(Story story, Ad ad)
        {
            DisposeBag.Add(AdsService.ConfirmAd(ad).Subscribe());
            PlayingAd.OnNext(ad);
            PlayingAudioDisposable?.Dispose();
            PlayingAudioDisposable = AudioPlayerService?
                .PlayAudio(ad.Audio)
                .Take(1)
                .Subscribe(finished =>
                {
                    PlayStory(story, prerollAd:false);
                });
            CurrentLength.OnNext(TimeSpan.FromSeconds(ad.Audio.DurationInSeconds));
            CurrentPosition.OnNext(0f);
            PlayingAudio.OnNext(ad.Audio); 
        }

		/// <summary>
		/// The analytics event at the end is sent immediately on every path, even while the ad
		/// lookup is still pending.
		/// </summary>
		public void PlayChannel(bool paused = false, bool prerollAd = true)
		{
			PrepareForAudioStreamChange();
            if (!paused)
            {
	            // A paused start skips the ad lookup. The pre-roll is instead fetched when Play
	            // resumes the channel.
	            if(prerollAd)
	            {
		            DisposeBag.Add(AdsService.GetAd("livestream").Subscribe(ad =>
		            {
			            if (ad != null)
			            {
				            PreRollAdBeforeChannelLiveStream(ad);
			            }
			            else
			            {
				            PlayingChannel.OnNext(true);
				            // A null ad from the service means none is scheduled, so the stream
				            // starts directly. Length 0 marks the stream as not seekable.
				            AudioPlayerService.PlayLiveStream(false, "Live Stream");
				            CurrentLength.OnNext(TimeSpan.FromSeconds(0));
				            CurrentPosition.OnNext(0);
			            }
		            }));
	            }
	            else
	            {
		            PlayingChannel.OnNext(true);
		            AudioPlayerService.PlayLiveStream(false, "Live Stream");
		            CurrentLength.OnNext(TimeSpan.FromSeconds(0));
		            CurrentPosition.OnNext(0);
	            }
            }
			else
			{
				PlayingChannel.OnNext(true);
				AudioPlayerService.PlayLiveStream(paused, "Live Stream");
				CurrentLength.OnNext(TimeSpan.FromSeconds(0));
				CurrentPosition.OnNext(0);
			}
            AnalyticsService.TrackContentSelected(AnalyticsContentType.Channels, "TALDANIA");
        }

        public void PlayStory(Story story, bool paused = false, bool prerollAd = true)
		{
			// Asking for the story that is already loaded only resumes it. Any other story
			// replaces the current item.
			if (PlayingStory.Value == null || PlayingStory.Value.Id != story.Id)
			{
				PrepareForAudioStreamChange();
				if (!paused)
                {
					Audio primaryAudio = OfflineContentService.PrimaryAudioForStory(story);
					var adTag = primaryAudio.AdTag;
                    if (prerollAd)
                    {
                        // CombineLatest waits until both the saved progress and the ad lookup have
                        // answered. A source that emits again would restart playback. The answer
                        // is handled on the main thread, where My Queue changes the same playlists.
                        DisposeBag.Add(OfflineContentService.StoryProgress(story.Id)
                            .CombineLatest(AdsService.GetAd(adTag), (progress, ad) => new Tuple<StoryProgress, Ad>(progress, ad))
                            .ObserveOn(SchedulerService.MainThread())
                            .Subscribe(tuple =>
                            {
                                var progress = tuple.Item1;
                                var ad = tuple.Item2;
                                if (ad != null)
                                {
                                    PreRollAdBeforeStoryAudio(story, ad);
                                }
                                else
                                {
                                    PlayingStory.OnNext(story);
                                    PlayingStoryProgress.OnNext(progress);
                                    // A saved progress of 0.95 or more is treated as finished, and
                                    // the story restarts from 0. Example: 0.97 starts at 0, while
                                    // 0.5 resumes halfway.
                                    PlayAudio(primaryAudio, progress.CurrentProgress < 0.95 ? progress.CurrentProgress : 0, paused);
                                    AddStoryToHistory(story);
                                }
                             }));
                    }
                    else
                    {
                        DisposeBag.Add(OfflineContentService.StoryProgress(story.Id)
                            .ObserveOn(SchedulerService.MainThread())
                            .Subscribe(progress =>
                            {
                                PlayingStory.OnNext(story);
                                PlayingStoryProgress.OnNext(progress);
                                PlayAudio(primaryAudio, progress.CurrentProgress < 0.95 ? progress.CurrentProgress : 0, paused);
                                AddStoryToHistory(story);
                            }));
                    }
					
				}
				else
				{
					// A paused start skips the progress lookup and history. PlayingStoryProgress
					// stays null, so a later Play loads the saved progress and restarts the track
					// from it.
					Audio primaryAudio = OfflineContentService.PrimaryAudioForStory(story);
					PlayingStory.OnNext(story);
					PlayAudio(primaryAudio, 0, paused);
				}
                AnalyticsService.TrackContentSelected(AnalyticsContentType.OnDemand, story.Title);
            }
			else
            {
				Play();
			}
		}

		public void PlayNewscast(Newscast newscast, bool paused = false)
		{
			PrepareForAudioStreamChange();
			PlayingNewscast.OnNext(newscast);
			PlayAudio(newscast.Audio, 0, paused);
            // The analytics title joins the newscast title with its raw PublishDate string.
            var title = string.Format("{0} - {1}", newscast.Title, newscast.PublishDate);
            AnalyticsService.TrackContentSelected(AnalyticsContentType.OnDemand, title);
        }



		/// <summary>
		/// Resumes whatever is loaded. It checks, in this order, the live channel, a story, a
		/// newscast, and finally the bare player.
		/// </summary>
		public void Play()
		{
		    var playingChannel = PlayingChannel.Value;
			var story = PlayingStory.Value;
            var newscast = PlayingNewscast.Value;
            var audio = PlayingAudio.Value;

            if (playingChannel && PlayingAd.Value == null)
            {
                // Resuming the live channel looks up a fresh pre-roll ad each time, so pausing and
                // resuming can insert an ad.
                DisposeBag.Add(AdsService.GetAd("livestream").Subscribe(ad =>
                {
                    if (ad != null)
                    {
                        PreRollAdBeforeChannelLiveStream(ad);
                    }
                    else
                    {
                        AudioPlayerService.Play();
                    }
                }));
            }
            else if (story != null)
            {
				var progress = PlayingStoryProgress.Value;
				// Progress is null after a paused PlayStory. The saved progress is fetched, and
				// the audio is reloaded at that point and added to history.
				if (progress == null)
				{
                    DisposeBag.Add(OfflineContentService.StoryProgress(story.Id).ObserveOn(SchedulerService.MainThread()).Subscribe(progressMain =>
                    {
                        var audioMain = OfflineContentService.PrimaryAudioForStory(story);
                        PlayingStory.OnNext(story);
                        PlayingStoryProgress.OnNext(progressMain);
                        PlayAudio(audioMain, progressMain.CurrentProgress < 0.95 ? progressMain.CurrentProgress : 0, false);
                        AddStoryToHistory(story);
                    }));
				}
				else
				{
					AudioPlayerService.Play();
				}
            }
            else if (newscast != null)
            {
				// A newscast without audio is played from the start through PlayNewscast.
				if (audio != null)
				{
					AudioPlayerService.Play();
				}
				else
				{
                    PlayNewscast(newscast);
				}
            }
            else
			{
				AudioPlayerService.Play();
			}
        }

		public void Pause()
		{
			var storyProgress = PlayingStoryProgress.Value;
			if (storyProgress != null)
			{
				// Saves the current fraction as the story's progress before pausing. Take(1) ends
				// the call after its first reply.
				DisposeBag.Add(OfflineContentService.UpdateStoryProgress(storyProgress.StoryId, CurrentPosition.Value).Take(1)
					.Subscribe(did => { }));
			}
			AudioPlayerService.Pause();
		}

		/// <summary>
		/// Reads the playing state once, then jumps to the end of the current story instead of
		/// choosing a story here. If playback was paused, Play is called afterwards.
		/// </summary>
		public void NextStory()
		{
            DisposeBag.Add(IsPlaying.Take(1).Subscribe(playing =>
            {
                var story = PlayingStory.Value;
                if (story != null)
                {
                    // SeekToPosition ignores this for ads and for the live stream, whose length is
                    // 0.
                    SeekToPosition(1.0);
                    if (!playing)
                    {
                        Play();
                    }
                }
            }));
		}

        public void SeekToBeginning()
        {
            var story = PlayingStory.Value;
            if (story != null)
            {
                SeekToPosition(0);
            }
        }

        public IObservable<bool> SeekToBeginningEnabled()
        {
            return PlayingStory.Select(story => story != null);
        }

		public IObservable<bool> NextStoryEnabled()
		{
            return PlayingStory.Select(story => story != null);
		}

        /// <summary>
        /// Moves the story to the front of the history: it removes any existing entry, then inserts
        /// at index 0, so it appears once. Each step answers once, Concat keeps the order, and the
        /// outer Take(2) ends after both answers. If History emits a new queue first, Switch
        /// restarts on that queue.
        /// </summary>
        public void AddStoryToHistory(Story story)
        {
            DisposeBag.Add(Listener.History.Select(historyQueue =>
            {
                var removeFirst = historyQueue.RemoveStory(story).Select(did =>
                {
                    if (did)
                    {
                        Listener.HistoryEvents.OnNext(new PlaylistEvent()
                        {
                            PlaylistName = historyQueue.Name,
                            Story = story,
                            StoryId = story.Id,
                            EventAction = "remove"
                        });
                    }
                    return did;
                }).Take(1);
                var then = historyQueue.AddStory(story,0).Select(did =>
                {
                    if (did)
                    {
                        Listener.HistoryEvents.OnNext(new PlaylistEvent()
                        {
                            PlaylistName = historyQueue.Name,
                            Story = story,
                            StoryId = story.Id,
                            EventAction = "add",
                            Position = 0
                        });
                    }
                    return did;
                }).Take(1);
                return removeFirst.Concat(then);
            }).Switch().Take(2).Subscribe(did => { }));
        }


		/// <summary>
		/// position is a fraction of the track. Seeks are ignored during ads and for the live
		/// stream.
		/// </summary>
		public void SeekToPosition(double position)
		{
            var length = CurrentLength.Value.TotalSeconds;
			if (length > 0 && PlayingAd.Value == null)
			{
				AudioPlayerService.SeekToPosition(position);
			}
		}

		/// <summary>
		/// Converts seconds into a fraction. Example: 90 seconds into a 300-second track seeks to
		/// 0.3.
		/// </summary>
		public void SeekToTime(double time)
		{
			var length = CurrentLength.Value.TotalSeconds;
			if (length > 0 && PlayingAd.Value == null)
			{
				AudioPlayerService.SeekToPosition(time / length);
			}
		}

		/// <summary>
		/// Emits false while an ad plays or the length is 0, as for the live stream. It changes
		/// whenever either source does.
		/// </summary>
		public IObservable<bool> IsSeekable
		{
			get
			{
				return CurrentLength
					.Select(arg => arg.TotalSeconds)
					.CombineLatest(PlayingAd, (length, playingAd) => length > 0 && playingAd == null);
			}
		}

		/// <summary>
		/// Must run before the new item is set. It saves the outgoing story's progress using the
		/// current position, then clears every "now playing" subject. Each clear fires the
		/// constructor's subscribers, so the schedule and image streams reset too.
		/// </summary>
		void PrepareForAudioStreamChange()
		{
            var storyProgress = PlayingStoryProgress.Value;
			if (storyProgress != null)
			{
				DisposeBag.Add(OfflineContentService.UpdateStoryProgress(storyProgress.StoryId, CurrentPosition.Value)
                    .Take(1)
                    .Subscribe(did => { }));
			}
            PlayingAd.OnNext(null);
            PlayingChannel.OnNext(false);
            PlayingStoryProgress.OnNext(null);
            PlayingStory.OnNext(null);
            PlayingNewscast.OnNext(null);
            PlayingAudio.OnNext(null);
        }

		public IObservable<bool> IsPlaying
		{
			get
			{
				return AudioPlayerService.PlayingAudio().AsObservable();
			}
		}
		public IObservable<bool> IsBuffering
		{
			get { return AudioPlayerService.BufferingAudio().AsObservable(); }
		}
		/// <summary>
		/// For null audio or a missing URL this never emits, so subscribers see no value rather
		/// than false. Otherwise it waits until the player reports a non-empty URL.
		/// </summary>
		public IObservable<bool> IsPlayingAudio(Audio audio)
		{
			if (audio == null || audio.Mp3Url == null)
			{
				return Observable.Never<bool>(false);
			}
			return AudioPlayerService.PlayingAudio()
                .CombineLatest(AudioPlayerService.CurrentAudioUrl().Where(audioUrl => !String.IsNullOrEmpty(audioUrl)), (isPlaying, audioUrl) => isPlaying && audioUrl.Equals(audio.Mp3Url));
		}
		/// <summary>
		/// Compares the URL exactly, with ordinal string equality. It emits nothing until the
		/// player reports a non-empty URL.
		/// </summary>
		public IObservable<bool> IsPlayingUrl(String url)
		{
			return AudioPlayerService.PlayingAudio()
                .CombineLatest(AudioPlayerService.CurrentAudioUrl().Where(audioUrl => !String.IsNullOrEmpty(audioUrl)), (isPlaying, playingAudioUrl) => isPlaying && playingAudioUrl.Equals(url));
        }

        /// <summary>
        /// True only while the channel flag is set and the player reports playing. It is false
        /// during a channel pre-roll ad.
        /// </summary>
        public IObservable<bool> IsPlayingDefaultChannel()
		{
			return new IObservable<bool>[] {PlayingChannel, IsPlaying}.CombineLatest()
				.Select(values => values[0] && values[1]);
		}

		private static int MIN_AD_SPACING_IN_MINS = 60;
	}
}
