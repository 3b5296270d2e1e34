/*
 * Holds the views of the expanded player screen: transport buttons, progress bars, current-story
 * details and the up-next list. The constructor looks each view up once by id and keeps the
 * inflated view's context. Callers attach handlers, fill in values and set up the up-next
 * RecyclerView themselves, since nothing here does. ThemeViews applies text styles only and leaves
 * buttons and bars alone.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace TALDANIA.Droid.ViewHolders.Player
{
    public class ListeningViewHolder
    {
        public ImageView currentStoryImage { get; }
        public TextView currentTime { get; }
        public TextView remainingTime { get; }
        public ProgressBar playbackProgress { get; }
        public ImageButton favoriteButton { get; }
        public ImageButton playPauseButton { get; }
        public ProgressBar playProgress { get; }
        public ImageButton shareButton { get; }
        public ImageButton moreButton { get; }

        public TextView currentStoryPublishText { get; }
        public TextView currentStoryTitle { get; }
        public TextView currentStoryAuthors { get; }
        public Button viewCurrentStoryButton { get; }
        public TextView upNextLabel { get; }
        public Button clearQueueButton { get; }
        public RecyclerView upNextRecycler { get; }
        /// <summary>
        /// Kept only so ThemeViews can get the theme helper for this screen's context.
        /// </summary>
        Context context;

        /// <summary>
        /// Views absent from the layout come back null from FindViewById and stay null, since these
        /// getter-only properties are assigned nowhere else.
        /// </summary>
        public ListeningViewHolder(View inflated)
        {
            favoriteButton = inflated.FindViewById<ImageButton>(Resource.Id.expandInfoFavButton);
            playPauseButton = inflated.FindViewById<ImageButton>(Resource.Id.expandInfoPlaypauseButton);
            playProgress = inflated.FindViewById<ProgressBar>(Resource.Id.expandInfoPlayProgress);
            shareButton = inflated.FindViewById<ImageButton>(Resource.Id.expandInfoShareButton);
            moreButton = inflated.FindViewById<ImageButton>(Resource.Id.expandInfoMoreButton);

            currentStoryImage = inflated.FindViewById<ImageView>(Resource.Id.currentStoryImageView);
            currentStoryPublishText = inflated.FindViewById<TextView>(Resource.Id.currentStoryPubText);
            currentStoryTitle = inflated.FindViewById<TextView>(Resource.Id.currentStoryTitleText);
            currentStoryAuthors = inflated.FindViewById<TextView>(Resource.Id.currentStoryAuthorsText);
            viewCurrentStoryButton = inflated.FindViewById<Button>(Resource.Id.currentStoryViewStory);
            currentTime = inflated.FindViewById<TextView>(Resource.Id.expandInfoCurrent);
            remainingTime = inflated.FindViewById<TextView>(Resource.Id.expandInfoRemaining);
            playbackProgress = inflated.FindViewById<ProgressBar>(Resource.Id.expandInfoProgress);

            upNextLabel = inflated.FindViewById<TextView>(Resource.Id.upNextText);
            clearQueueButton = inflated.FindViewById<Button>(Resource.Id.clearQueueButton);
            upNextRecycler = inflated.FindViewById<RecyclerView>(Resource.Id.playlistRecycler);
            context = inflated.Context;
        }

        /// <summary>
        /// Styles the six text views only; buttons, progress bars, the story image and the recycler
        /// keep their layout appearance.
        /// </summary>
        public void ThemeViews()
        {
            TALDANIAThemeHelper helper = TALDANIAThemeHelper.GetInstance(context);
            helper.ThemeTextView(currentStoryTitle, TALDANIAThemeHelper.TextStyle.SmallHeadline);
            helper.ThemeTextView(currentStoryPublishText, TALDANIAThemeHelper.TextStyle.TealIncidental);
            helper.ThemeTextView(currentStoryAuthors, TALDANIAThemeHelper.TextStyle.LightGrayIncidental);
            helper.ThemeTextView(upNextLabel, TALDANIAThemeHelper.TextStyle.UpdatedTitle);
            helper.ThemeTextView(currentTime, TALDANIAThemeHelper.TextStyle.CurrentTime);
            helper.ThemeTextView(remainingTime, TALDANIAThemeHelper.TextStyle.RemainingTime);
        }
    }
}
