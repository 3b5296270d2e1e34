// Stand-in for the Android Support Library v4: ViewPager (shows one page of its adapter at a time).
namespace Android.Support.V4.View
{
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public class ViewPager : ViewGroup
    {
        public interface IOnPageChangeListener
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageScrollStateChanged(int state);
            void OnPageSelected(int position);
        }

        PagerAdapter adapter;
        int currentItem;
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();

        /// <summary>Raised when the adapter or the current page changes (TabLayout follows it).</summary>
        internal event Action Changed;

        public ViewPager(Context context) : base(context) { }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Setting an adapter shows its first page.</summary>
        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.HidePage(this);
                adapter = value;
                currentItem = 0;
                if (adapter != null && adapter.Count > 0) adapter.ShowPage(this, 0);
                Changed?.Invoke();
            }
        }

        /// <summary>Switching the page shows it and tells the page-change listeners.</summary>
        public int CurrentItem
        {
            get => currentItem;
            set
            {
                if (adapter == null || adapter.Count == 0) return;
                int item = Math.Clamp(value, 0, adapter.Count - 1);
                if (item == currentItem) return;
                currentItem = item;
                adapter.ShowPage(this, item);
                foreach (var l in listeners.ToArray()) l.OnPageSelected(item);
                Changed?.Invoke();
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);

    }
}
