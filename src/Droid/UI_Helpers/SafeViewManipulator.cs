/*
 * Sets the visibility of any number of views in one call. A null array or a null view is passed
 * over.
 */
using Android.Runtime;
using Android.Views;

namespace TALDANIA.Droid.UI_Helpers
{
    public class SafeViewManipulator
    {
        public static void HideViews(params View[] views)
        {
            if (views == null)
                return;
            VisibilityRunner(ViewStates.Invisible, views);
        }

        public static void SetViewsGone(params View[] views)
        {
            if (views == null)
                return;
            VisibilityRunner(ViewStates.Gone, views);
        }

        public static void ShowViews(params View[] views)
        {
            if (views == null)
                return;
            VisibilityRunner(ViewStates.Visible, views);
        }

        private static void VisibilityRunner(ViewStates state, params View[] views)
        {
            foreach (var view in views)
            {
                // A view is written only when its state differs. For example, HideViews(a, null)
                // makes only a invisible.
                if (view != null && view.Visibility != state)
                {
                    view.Visibility = state;
                }
            }
        }
    }
}
