using Android.Support.Design.BottomNavigation;
using Android.Support.Design.Widget;

namespace TALDANIA.Droid.Helpers
{
    /// <summary>
    /// With more than three items the bar shifts them and labels only the selected one.
    /// RemoveShiftMode keeps every item labelled and in place.
    /// </summary>
    public class BottomNavigationViewHelper
    {
        public static void RemoveShiftMode(BottomNavigationView view)
        {
            view.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
            view.ItemHorizontalTranslationEnabled = false;
        }
    }
}
