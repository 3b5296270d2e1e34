/*
 * Emits the page size on a reactive subject whenever a NestedScrollView is scrolled exactly to the
 * bottom of its content.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;

namespace TALDANIA.Droid.UI_Helpers
{
    public class EndlessViewScrollListener : Java.Lang.Object, NestedScrollView.IOnScrollChangeListener
    {
        private Subject<int> fetchSubject;
        private int fetchLimit;
        private RecyclerView.LayoutManager layoutManager;
        public bool requested = false;


        public EndlessViewScrollListener(Subject<int> fetchSubject, int fetchLimit, RecyclerView.LayoutManager manager)
        {
            this.fetchSubject = fetchSubject;
            this.fetchLimit = fetchLimit;
            this.layoutManager = manager;
        }


        public void OnScrollChange(NestedScrollView v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
        {
            // The bottom is reached when scrollY equals the last child's measured height minus the
            // scroll view's height. For example, content 2400 px tall in a 1600 px view matches at
            // scrollY 800. requested is set but not checked here, so each time this holds another
            // value is emitted.
            if (v.GetChildAt(v.ChildCount - 1) != null && scrollY == (v.GetChildAt(v.ChildCount - 1).MeasuredHeight - v.MeasuredHeight))
            {
                fetchSubject.OnNext(fetchLimit);
                requested = true;
            }
        }

        public bool ScrollCondition()
        {
            return  false;
        }
    }
}
