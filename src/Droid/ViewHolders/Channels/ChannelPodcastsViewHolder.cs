/*
 * Holds a channel page's podcast section: the section title and the RecyclerView that lists the
 * podcasts. ThemeViews styles the title as a medium headline. The context kept from the view is
 * used only to get the theme helper.
 */
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using TALDANIA.Droid.Theme;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.ViewHolders.Channels
{
    public class ChannelPodcastsViewHolder
    {   
        public TextView podcastsSectionTitle { get; }

        public RecyclerView podcastsRecyclerView { get; }

        private Android.Content.Context context;

        public ChannelPodcastsViewHolder(View view)
        {
            podcastsSectionTitle = view.FindViewById<TextView>(Resource.Id.pods_section_title);
            podcastsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.channel_pod_recycler);
            context = view.Context;
        }

        public void ThemeViews()
        {
            var theme = TALDANIAThemeHelper.GetInstance(context);
            theme.ThemeTextView(podcastsSectionTitle, TALDANIAThemeHelper.TextStyle.MediumHeadline);
        }
    }

}
