/*
 * Tracks a fixed count of tutorial slides and the current index, signalling EndOfShow once
 * advancing passes the last slide.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TALDANIA.ViewModel
{
	public class TutorialSlidesViewModel
	{
		public BehaviorSubject<int> SlideCount = new BehaviorSubject<int>(3);
		public BehaviorSubject<int> CurrentSlide = new BehaviorSubject<int>(0);
        public Subject<bool> EndOfShow = new Subject<bool>();

        /// <summary>
        /// With 3 slides, indexes run 0 to 2. Calling this at 2 fires EndOfShow, and CurrentSlide
        /// stays at 2.
        /// </summary>
        public void NextSlide() {
			int nextSlide = CurrentSlide.Value + 1;
			if (nextSlide < SlideCount.Value) {
				CurrentSlide.OnNext(nextSlide);
			}
			else {
				EndOfShow.OnNext(true);
			}
		}
    }
}
