// Stand-in for the Android Support Library v7 (appcompat): Toolbar (a view group holding its child views).
namespace Android.Support.V7.Widget
{
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
