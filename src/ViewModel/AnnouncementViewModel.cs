/*
 * Wraps one announcement in a BehaviorSubject and exposes its fields as observables for binding,
 * each derived by mapping the current and any later announcement. The constructor pushes the given
 * announcement, so every subscriber immediately receives values from it.
 */
using GalaSoft.MvvmLight;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System;

namespace TALDANIA.ViewModel
{
	public class AnnouncementViewModel : ViewModelBase
	{
		public IViewModelLocator ViewModelLocator;
		public BehaviorSubject<Announcement> Announcement = new BehaviorSubject<Announcement>(null);

		public AnnouncementViewModel(Announcement announcement, IViewModelLocator viewModelLocator)
		{
			ViewModelLocator = viewModelLocator;
			Announcement.OnNext(announcement);
			
		}

		public IObservable<string> Type => Announcement.Select(announcement => announcement.Type);

		public IObservable<string> Text => Announcement.Select(announcement => announcement.Text);

		/// <summary>
		/// Labels longer than 8 characters collapse to "VIEW"; shorter ones are uppercased, so
		/// "Listen" becomes "LISTEN" while "Read the story" becomes "VIEW".
		/// </summary>
		public IObservable<string> ButtonText => Announcement.Select(announcement => announcement.ButtonText.Length > 8 ? "VIEW" : announcement.ButtonText.ToUpper());

		/// <summary>
		/// Reads the current value synchronously with the same 8-character rule, but keeps short
		/// labels in their original case.
		/// </summary>
		public string ButtonTextWithoutBeingOverlyComplicated
		{
    		get 
			{
                return Announcement.Value.ButtonText.Length > 8 ? "VIEW" : Announcement.Value.ButtonText;
			}
		}

		public IObservable<string> Url => Announcement.Select(announcement => announcement.Url);
	} 
}
