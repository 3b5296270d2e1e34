/*
 * Binds the profile tab's fragment when a ViewPager page is selected; scroll callbacks are
 * ignored.
 */
using System;
using Android.Support.V4.View;
using TALDANIA.Droid.Fragments;
using TALDANIA.Droid.Fragments.ProfileTabFragments;

namespace TALDANIA.Droid.UI_Helpers
{
    public class ProfilePageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
    {
        private BaseFragment[] pages;

        public ProfilePageChangeListener(BaseFragment[] pages)
        {
            this.pages = pages;
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageSelected(int position)
        {
            if (pages == null)
            {
                return;
            }

            // The casts expect pages[0] to be a SubscriptionsFragment and pages[1] a
            // PreferencesFragment; any other type throws InvalidCastException. Positions above 1
            // bind nothing, and a shorter array throws on indexing.
            if(position == 0)
            {
                var subsFrag = (SubscriptionsFragment) pages[position];
                subsFrag.BindData();
            }
            else if (position == 1)
            {
                var prefFrag = (PreferencesFragment) pages[position];
                prefFrag.BindData();
            }
        }
    }
}
