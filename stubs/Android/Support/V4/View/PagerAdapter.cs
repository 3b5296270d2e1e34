// Stand-in for the Android Support Library v4: PagerAdapter.
namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        /// <summary>Shows the page at position inside the pager (replacing the page shown before).</summary>
        internal abstract void ShowPage(ViewPager pager, int position);

        /// <summary>Takes the shown page out of the pager (when the pager gets another adapter).</summary>
        internal abstract void HidePage(ViewPager pager);
    }
}
