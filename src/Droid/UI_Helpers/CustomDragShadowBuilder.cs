/*
 * Supplies a drag shadow of one by one pixel touched at its top-left corner, so a drag shows
 * almost nothing under the finger.
 */
using Android.Graphics;
using Android.Views;

namespace TALDANIA.Droid.UI_Helpers
{

    public class CustomDragShadowBuilder : View.DragShadowBuilder
    {
        public override void OnProvideShadowMetrics(Point outShadowSize, Point outShadowTouchPoint)
        {
            outShadowSize.Set(1, 1);
            outShadowTouchPoint.Set(0, 0);
        }
    }


}
