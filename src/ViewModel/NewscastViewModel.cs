/*
 * Exposes one newscast as observable display strings and connects it to the shared player taken
 * from the locator. The constructor replaces the field's null-seeded subject with one holding the
 * given newscast. Date strings are built by parsing PublishDate and formatting it with the current
 * culture.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace TALDANIA.ViewModel
{
	public class NewscastViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		public IViewModelLocator ViewModelLocator;
		public IOfflineContentService OfflineContentService;
		public PlayerViewModel Player;

		public NewscastViewModel(Newscast newscast, IViewModelLocator viewModelLocator)
		{
			ViewModelLocator = viewModelLocator;
			OfflineContentService = viewModelLocator.OfflineContentService;
			Player = viewModelLocator.Player;

			Newscast = new BehaviorSubject<Newscast>(newscast);
		}

		BehaviorSubject<Newscast> Newscast = new BehaviorSubject<Newscast>(null);
        /// <summary>
        /// The title is a fixed string and does not depend on the newscast.
        /// </summary>
        public IObservable<string> Title => Newscast.Select(newscast => "TALDANIA Latest News");
        public IObservable<string> ImageUrl => Newscast.Select(newscast => newscast.ImageUrl);
        public IObservable<float> ImageRatio => Newscast.Select(newscast => newscast.ImageRatio);
		public IObservable<string> AudioUrl => Newscast.Select(newscast => newscast.Audio.Mp3Url);
		public IObservable<string> Duration => Newscast.Select(newscast => newscast.Audio.FormattedDuration);
        public IObservable<string> PublishTime => Newscast.Select(newscast => {
            // DateTime.Parse uses the current culture and throws if PublishDate cannot be parsed.
            // The "t" format gives the short time, which is then uppercased.
            DateTime timestamp = DateTime.Parse(newscast.PublishDate);
            var timeString = $"{timestamp:t}";
            return timeString.ToUpper();
        });
        public IObservable<string> PublishDateAndDuration => Newscast.Select(newscast => {
            DateTime timestamp = DateTime.Parse(newscast.PublishDate);
            // Produces the weekday, then the month name and day, then "•" and the formatted
            // duration, all uppercased.
            var publishDateAndDurationString = $"{timestamp:dddd}, {timestamp:MMMM d} • {newscast.Audio.FormattedDuration}";
            return publishDateAndDurationString.ToUpper();
        });
		
		/// <summary>
		/// Null newscasts are skipped. Switch follows the player's playing state for the latest
		/// newscast's audio only.
		/// </summary>
		public IObservable<bool> IsPlaying() =>
			Newscast.Where(newscast => newscast != null).Select(newscast =>
				Player.IsPlayingAudio(newscast.Audio))
			.Switch();
		
		/// <summary>
		/// Does nothing when the newscast has no audio; the newscast itself must be non-null.
		/// </summary>
		public void PlayNow()
		{
			if (Newscast.Value.Audio != null)
				{
				Player.PlayNewscast(Newscast.Value, false);
			}
		}

		public void Pause()
		{
			Player.Pause();
		}
	}
}
