// Stand-in for the Android Support Design library: TabLayout (one tab per ViewPager page).
namespace Android.Support.Design.Widget
{
    using Android.Content;
    using Android.Support.V4.View;
    using Android.Util;
    using Android.Widget;

    public class TabLayout : FrameLayout
    {
        ViewPager pager;
        PagerAdapter tabsOf;

        public TabLayout(Context context) : base(context) { }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A tab: its title, selected while its page is shown; tapping it shows its page.</summary>
        internal sealed class TabView : TextView
        {
            public TabView(Context context) : base(context) { }

            public override string Describe() => Selected ? "[" + base.Describe() + "]" : base.Describe();
        }

        public void SetupWithViewPager(ViewPager viewPager) => SetupWithViewPager(viewPager, true);

        /// <summary>Makes a tab per page titled by the adapter's GetPageTitleFormatted, and follows the pager.</summary>
        public void SetupWithViewPager(ViewPager viewPager, bool autoRefresh)
        {
            if (pager != null) pager.Changed -= Refresh;
            pager = viewPager;
            tabsOf = null;
            RemoveAllViews();
            if (pager == null) return;
            pager.Changed += Refresh;
            Refresh();
        }

        void Refresh()
        {
            var adapter = pager.Adapter;
            if (adapter != tabsOf)
            {
                tabsOf = adapter;
                RemoveAllViews();
                for (int i = 0; adapter != null && i < adapter.Count; i++)
                {
                    int position = i;
                    var tab = new TabView(Context) { Text = adapter.GetPageTitleFormatted(i)?.ToString() };
                    tab.Click += (sender, e) => pager.CurrentItem = position;
                    AddView(tab);
                }
            }
            for (int i = 0; i < ChildCount; i++) GetChildAt(i).Selected = i == pager.CurrentItem;
        }
    }
}
