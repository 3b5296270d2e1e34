/*
 * Holds the views of a channel page header, each looked up once from the inflated root. ThemeViews
 * applies theme text styles and a typeface to them. It gets the theme helper from the root's
 * context, which the constructor stores. Views whose ids are missing from the layout leave their
 * property null.
 */
using Android.Widget;
using Android.Runtime;
using Android.Views;
using TALDANIA.Droid.Theme;

namespace TALDANIA.Droid.ViewHolders.Channels
{
    public class ChannelHeaderViewHolder
    {
        public TextView channelNameTextView { get;}

        public View channelShareButton { get; }
        public View channelListenButton { get; }
        public ImageView channelListenIcon { get; }
        public RelativeLayout listenBorder { get; }
        public RelativeLayout listenFill { get; }
        public RelativeLayout listenRadioBackground { get; }

        /// <summary>
        /// donateButtonText and channelDonateText are looked up by the same id, donate_button_text,
        /// so both refer to one view.
        /// </summary>
        public View donateButton { get; }
        public TextView donateButtonText { get; }
        public TextView channelListenText { get; }
        public TextView channelDonateText { get; }

        private Android.Content.Context context;

        public ChannelHeaderViewHolder(View rootView)
        {
            channelNameTextView = rootView.FindViewById<TextView>(Resource.Id.channel_name);
            channelListenButton = rootView.FindViewById(Resource.Id.channel_listen_button);
            donateButton = rootView.FindViewById(Resource.Id.donate_button);
            donateButtonText =rootView.FindViewById<TextView>(Resource.Id.donate_button_text);
            channelListenText = rootView.FindViewById<TextView>(Resource.Id.channel_listen_text);
            channelDonateText = rootView.FindViewById<TextView>(Resource.Id.donate_button_text);
            channelShareButton = rootView.FindViewById(Resource.Id.channel_share_button);
            listenFill = rootView.FindViewById<RelativeLayout>(Resource.Id.listenFill);
            listenBorder= rootView.FindViewById<RelativeLayout>(Resource.Id.listen_border);
            listenRadioBackground= rootView.FindViewById<RelativeLayout>(Resource.Id.listen_radio_background);
            channelListenIcon = rootView.FindViewById<ImageView>(Resource.Id.channel_listen_icon);
            this.context = rootView.Context;
        }

        /// <summary>
        /// The donate label gets the TextLink style through channelDonateText, then the
        /// MontserratSemiBold typeface through donateButtonText. The typeface is set last, so it
        /// replaces any typeface the style set. The listen button's border, fill and icon views are
        /// not themed here.
        /// </summary>
        public void ThemeViews()
        {
            var theme = TALDANIAThemeHelper.GetInstance(context);
            theme.ThemeTextView(channelNameTextView, TALDANIAThemeHelper.TextStyle.WhiteHugeHeadline);
            theme.ThemeTextView(channelDonateText, TALDANIAThemeHelper.TextStyle.TextLink);
            theme.ThemeTextView(channelListenText, TALDANIAThemeHelper.TextStyle.WhiteTextLink);
            this.donateButtonText.Typeface = theme.GetTypeface(Theme.ThemeTypefaces.MontserratSemiBold);
        }
    }
}
