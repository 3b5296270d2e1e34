// Stand-in for the Android Support Library v4: NestedScrollView (a frame holding its scrolled content).
namespace Android.Support.V4.Widget
{
    using Android.Content;
    using Android.Util;
    using Android.Widget;

    public class NestedScrollView : FrameLayout
    {
        public interface IOnScrollChangeListener
        {
            void OnScrollChange(NestedScrollView v, int scrollX, int scrollY, int oldScrollX, int oldScrollY);
        }

        public NestedScrollView(Context context) : base(context) { }

        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
