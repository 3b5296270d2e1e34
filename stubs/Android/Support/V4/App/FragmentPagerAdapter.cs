// Stand-in for the Android Support Library v4: FragmentPagerAdapter (pages are fragments).
namespace Android.Support.V4.App
{
    using System.Collections.Generic;
    using Android.Support.V4.View;

    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        readonly FragmentManager manager;
        readonly Dictionary<int, Fragment> pages = new Dictionary<int, Fragment>();
        Fragment shown;

        protected FragmentPagerAdapter(FragmentManager fm) { manager = fm; }

        public abstract Fragment GetItem(int position);

        // A page's fragment is made once (through GetItem) and added to the manager with the pager as
        // its container; a page left is detached (its view destroyed) and attached again when shown.
        internal override void ShowPage(ViewPager pager, int position)
        {
            if (!pages.TryGetValue(position, out var f)) pages[position] = f = GetItem(position);
            if (f == shown) return;
            var t = manager.BeginTransaction();
            if (shown != null && manager.Fragments.Contains(shown)) t.Detach(shown);
            if (manager.Fragments.Contains(f) && f.Container == pager) t.Attach(f);
            else t.Add(pager, f);
            shown = f;
            t.CommitNow();
        }

        internal override void HidePage(ViewPager pager)
        {
            if (shown == null || !manager.Fragments.Contains(shown)) return;
            var t = manager.BeginTransaction();
            t.Detach(shown);
            shown = null;
            t.CommitNow();
        }
    }
}
