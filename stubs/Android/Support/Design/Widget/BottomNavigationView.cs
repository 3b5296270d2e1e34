// Stand-in for the Android Support Design library: BottomNavigationView (items from its menu resource) and LabelVisibilityMode.
namespace Android.Support.Design.Widget
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    public class BottomNavigationView : FrameLayout
    {
        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>One of the LabelVisibilityMode values (how item labels show; kept, the stand-in shows them all).</summary>
        public int LabelVisibilityMode { get; set; } = BottomNavigation.LabelVisibilityMode.LabelVisibilityAuto;

        public bool ItemHorizontalTranslationEnabled { get; set; } = true;

        public BottomNavigationView(Context context) : base(context) { }

        /// <summary>Builds an item view per item of the menu named by the app:menu attribute.</summary>
        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var menu = attrs?.GetAttributeValue(null, "menu");
            if (menu == null || !menu.StartsWith("@menu/")) return;
            var items = Platform.InflateMenu(Platform.ResourceId("menu", menu.Substring("@menu/".Length)));
            for (int i = 0; i < items.Size(); i++) AddView(new ItemView(context, this, items.GetItem(i)));
            if (ChildCount > 0) GetChildAt(0).Selected = true;
        }

        /// <summary>A navigation item: its id is the menu item's id; tapping it selects the item.</summary>
        internal sealed class ItemView : TextView
        {
            public ItemView(Context context, BottomNavigationView bar, IMenuItem item) : base(context)
            {
                Id = item.ItemId;
                Text = item.TitleFormatted?.ToString();
                if (!item.IsVisible) Visibility = ViewStates.Gone;
                Click += (sender, e) =>
                {
                    for (int i = 0; i < bar.ChildCount; i++) bar.GetChildAt(i).Selected = bar.GetChildAt(i) == this;
                    bar.NavigationItemSelected?.Invoke(bar, new NavigationItemSelectedEventArgs(true, item));
                };
            }

            public override string Describe() => Selected ? "[" + base.Describe() + "]" : base.Describe();
        }
    }
}

namespace Android.Support.Design.BottomNavigation
{
    public static class LabelVisibilityMode
    {
        public const int LabelVisibilityAuto = -1, LabelVisibilitySelected = 0, LabelVisibilityLabeled = 1, LabelVisibilityUnlabeled = 2;
    }
}
