using System.Collections.Generic;

using Android.Util;
using Android.Support.V4.App;
using Java.Lang;

/// <summary>
/// Supplies fragments and their tab titles to an Android ViewPager. AddFragment appends to two
/// parallel lists, so the fragment and title at each index belong together; GetItem and
/// GetPageTitleFormatted read that index and Count follows the fragment list.
/// </summary>
class ViewPagerAdapter : FragmentPagerAdapter {

    List<Android.Support.V4.App.Fragment> fragmentList = new List<Android.Support.V4.App.Fragment>();
    List<string> fragmentTitleList = new List<string>();

    public ViewPagerAdapter(FragmentManager manager) : base(manager) { }

    public override Android.Support.V4.App.Fragment GetItem(int position) {
        return fragmentList[position];
    }

    public override int Count {
        get { return fragmentList.Count; }
    }

    public void AddFragment(Android.Support.V4.App.Fragment fragment, string title) {
        fragmentList.Add(fragment);
        fragmentTitleList.Add(title);
    }

    public override ICharSequence GetPageTitleFormatted(int position) {
        // The title is wrapped in a Java String because the pager expects an ICharSequence.
        return new String(fragmentTitleList[position]);
    }
}
