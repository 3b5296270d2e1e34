/*
 * Raises LoadMoreEvent from RecyclerView scroll callbacks when the last adapter item falls within
 * the visible range of a LinearLayoutManager.
 */
using Android.Support.V7.Widget;
using System;

namespace TALDANIA.Droid.UI_Helpers
{
    public class PaginationScrollListener : RecyclerView.OnScrollListener
    {
        public event LoadMoreEventHandler LoadMoreEvent;

        /// <summary>
        /// Starts false, so the event fires once the last item is in view.
        /// </summary>
        private bool isLoading = false;

        private LinearLayoutManager layoutManager;

        public PaginationScrollListener(LinearLayoutManager layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            var visibleItemCount = layoutManager.ChildCount;
            var totalItemCount = recyclerView.GetAdapter().ItemCount;
            var firstVisibleItemPosition = layoutManager.FindFirstVisibleItemPosition();

            // Example: 10 children shown from position 40 with 50 items gives 50 >= 50, so the
            // event fires. A first position of -1 means nothing is laid out, and that case is
            // skipped. Nothing here sets isLoading, so every scroll callback at the end raises the
            // event again.
            if (!isLoading && (visibleItemCount + firstVisibleItemPosition) >= totalItemCount
                        && firstVisibleItemPosition >= 0)
            {
                LoadMoreEvent?.Invoke(this, null);
            }
        }

        public delegate void LoadMoreEventHandler(object sender, EventArgs e);
    }
}
