/*
 * Holds the views of the mini player bar, looked up once from an inflated layout and exposed for
 * other code to bind and wire; it sets no values or handlers itself.
 */
using TALDANIA.Droid.UI_Helpers;
using Android.Widget;
using Android.Graphics;
using System.Reactive.Linq;
using Android.Views;
using Android.Content;

namespace TALDANIA.Droid.ViewHolders
{
    public class MiniPlayerViewHolder
    {
        public ProgressBar ProgressBar { get; private set; }
        public ProgressBar PlayProgress { get; private set; }
        public ImageButton PlayPauseButton { get; private set; }
        public TextView CategoryTitle { get; private set; }
        public TextView StoryTitle { get; private set; }
        public ImageButton ExpandPlayerButton { get; private set; }

        /// <summary>
        /// FindViewById returns null for an id missing from the layout, so any property may be
        /// null; the setters are private and only this constructor assigns them.
        /// </summary>
        public MiniPlayerViewHolder(View inflatedView)
        {
            PlayPauseButton = inflatedView.FindViewById<ImageButton>(Resource.Id.mplaypause_button);
            CategoryTitle = inflatedView.FindViewById<TextView>(Resource.Id.category_title);
            StoryTitle = inflatedView.FindViewById<TextView>(Resource.Id.storytitle_text);
            ExpandPlayerButton = inflatedView.FindViewById<ImageButton>(Resource.Id.expandplayer_button);
            ProgressBar = inflatedView.FindViewById<ProgressBar>(Resource.Id.mprogress);
            PlayProgress = inflatedView.FindViewById<ProgressBar>(Resource.Id.mplayprogress);
        }
    }
}
