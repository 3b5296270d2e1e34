/*
 * Requests another page of list items through a reactive subject when the last item of a
 * RecyclerView scrolls into view. The owner passes the subject, the page size to emit and the
 * layout manager. Each scroll callback checks whether the last item is visible, emits the page
 * size once, and then stays quiet while requested is true.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Support.V7.Widget;

namespace TALDANIA.Droid.UI_Helpers
{
    public class EndlessScrollListener : RecyclerView.OnScrollListener
    {
        private Subject<int> fetchSubject;
        private int fetchLimit;
        private RecyclerView.LayoutManager layoutManager;
        /// <summary>
        /// Set once a fetch is emitted. Nothing in this class clears it, so another request is
        /// emitted only after code outside sets it back to false.
        /// </summary>
        public bool requested = false;

        public EndlessScrollListener(Subject<int> fetchSubject, int fetchLimit, RecyclerView.LayoutManager manager )
        {
            this.fetchSubject = fetchSubject;
            this.fetchLimit = fetchLimit;
            this.layoutManager = manager;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

                if (ScrollCondition() && !requested)
                    {
                        fetchSubject.OnNext(fetchLimit);
                        requested = true;
                    }

        }

        /// <summary>
        /// True when the view at position ItemCount - 1 is laid out and at least partly visible.
        /// With an empty list that position is -1, no view is found, and nothing is fetched.
        /// </summary>
        private bool ScrollCondition()
        {
            return     layoutManager != null &&
                        layoutManager.FindViewByPosition(layoutManager.ItemCount - 1 )  != null &&
                       layoutManager.IsViewPartiallyVisible(layoutManager.FindViewByPosition(layoutManager.ItemCount - 1), false, true);
        }
    }
}
