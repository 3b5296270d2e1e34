/*
 * Collects the views of a story detail screen into public fields in one pass, so the code that
 * fills the screen can reach each view directly instead of calling FindViewById repeatedly. It is
 * a plain class rather than a RecyclerView holder, built once from the screen's root view, and it
 * binds nothing itself.
 */
using Android.Views;
using Android.Support.V7.Widget;
using Android.Webkit;
using Android.Widget;

namespace TALDANIA.Droid.ViewHolders
{
    public class StoryDetailViewHolder
    {
        /// <summary>
        /// The fields stay public and mutable; each holds whatever the constructor found and is
        /// null when the inflated layout lacks that id.
        /// </summary>
        public RecyclerView authorListView;
        public RecyclerView tagRecyclerView;
        public TextView storyHeadline;
        public ImageView storyImage;
        public ImageView slideshow_icon;
        public ImageView expand_icon;
        public TextView storyLengthLabel;
        public TextView storyOfflineStateLabel;
        public ImageButton playPauseButton;
        public ProgressBar playProgress;
        public ImageButton shareButton;
        public ImageButton favoriteButton;
        public ImageButton toggleFromPlaylist;
        public TextView storyListeningStatus;
        public TextView caption;
        public TextView captionAuthor;
        public TextView datePublishedLabel;
        public TextView tagsHeader;
        public LinearLayout feedbackLayout;
        public TextView feedbackTitle;
        public TextView feedbackText;
        public Button feedbackButton;
        public TextView heardOnHeader;
        /// <summary>
        /// Entries under the heard-on header are child views of a LinearLayout, with no adapter or
        /// recycling, unlike the two RecyclerView fields.
        /// </summary>
        public LinearLayout heardOnContent;
        
        /// <summary>
        /// The article body is a WebView; this class only locates it and sets no web settings or
        /// content.
        /// </summary>
        public WebView storyArticle;



        /// <summary>
        /// Every lookup is scoped to rootView, so the holder must be built after that view has been
        /// inflated; all 25 fields are assigned here.
        /// </summary>
        public StoryDetailViewHolder(View rootView)
        {
            authorListView = rootView.FindViewById<RecyclerView>(Resource.Id.author_list);
            tagRecyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.tagsRecyclerView);
            storyHeadline = rootView.FindViewById<TextView>(Resource.Id.story_headline);
            storyImage = rootView.FindViewById<ImageView>(Resource.Id.story_image);
            slideshow_icon = rootView.FindViewById<ImageView>(Resource.Id.slideshow_icon);
            expand_icon = rootView.FindViewById<ImageView>(Resource.Id.expand_icon);
            storyLengthLabel = rootView.FindViewById<TextView>(Resource.Id.story_duration_label);
            storyOfflineStateLabel = rootView.FindViewById<TextView>(Resource.Id.story_offline_state_label);
            playPauseButton = rootView.FindViewById<ImageButton>(Resource.Id.play_button);
            playProgress = rootView.FindViewById<ProgressBar>(Resource.Id.play_progress_indicator);
            // The share button is found through the story_overflow id, not an id named for
            // sharing.
            shareButton = rootView.FindViewById<ImageButton>(Resource.Id.story_overflow);
            favoriteButton = rootView.FindViewById<ImageButton>(Resource.Id.story_favorite_button);
            toggleFromPlaylist = rootView.FindViewById<ImageButton>(Resource.Id.story_playlist_button);
            caption = rootView.FindViewById<TextView>(Resource.Id.caption);
            captionAuthor = rootView.FindViewById<TextView>(Resource.Id.captionAuthor);
            storyListeningStatus = rootView.FindViewById<TextView>(Resource.Id.story_status_label);
            feedbackLayout = rootView.FindViewById<LinearLayout>(Resource.Id.feedback_layout);
            feedbackTitle = rootView.FindViewById<TextView>(Resource.Id.feedback_title);
            feedbackText = rootView.FindViewById<TextView>(Resource.Id.feedback_copy);
            feedbackButton = rootView.FindViewById<Button>(Resource.Id.feedback_button);
            datePublishedLabel = rootView.FindViewById<TextView>(Resource.Id.datePublishedLabel);
            storyArticle = rootView.FindViewById<WebView>(Resource.Id.story_article);
            tagsHeader = rootView.FindViewById<TextView>(Resource.Id.tags_header);
            heardOnHeader = rootView.FindViewById<TextView>(Resource.Id.heard_on_header);
            heardOnContent = rootView.FindViewById<LinearLayout>(Resource.Id.heard_on_content);
        }

    }
}
