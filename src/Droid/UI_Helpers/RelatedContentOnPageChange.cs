/*
 * Binds the related-content tab's fragment when a ViewPager page is selected; scroll callbacks are
 * left empty.
 */
using System;
using Android.Support.V4.View;
using TALDANIA.Droid.Fragments;
using TALDANIA.Droid.Fragments.AuthorRelatedTabBarFragments;

namespace TALDANIA.Droid.UI_Helpers
{
    public class RelatedContentOnPageChange : Java.Lang.Object, ViewPager.IOnPageChangeListener
    {
        private BaseFragment[] pages;

        public RelatedContentOnPageChange(BaseFragment[] pages)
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
            // A null array turns off binding, so selecting a page does nothing.
            if(pages == null)
            {
                return;
            }

            // The array order must match the tabs: stories at 0, podcasts at 1 and tags at 2, or
            // the casts throw. Tags bind through BindTags rather than BindData, and other
            // positions do nothing.
            switch (position)
            {
                case 0:
                    var stories = (AuthorRelatedStories) pages[position];
                    stories.BindData();
                    break;
                case 1:
                    var podcasts = (RelatedPodcastsFragment) pages[position];
                    podcasts.BindData();
                    break;
                case 2:
                    var tags = (RelatedTagsFragment) pages[position];
                    tags.BindTags();
                    break;
            }
        }
    }
}
