/*
 * Binds a discover-page series cell: cover image, title, description, a button and an embedded
 * featured-story cell. The constructor wires the button to report the row's position. It also
 * builds a nested story holder whose click opens the featured story's detail page. BindData
 * subscribes to the series streams and hides the nested cell until a non-null featured story
 * arrives, then binds and shows it. Subscriptions live in a bag that is replaced on every bind and
 * disposed with the holder.
 */
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Reactive.Linq;
using GalaSoft.MvvmLight.Helpers;
using TALDANIA.ViewModel;
using TALDANIA.Droid.UI_Helpers;
using Android.Util;
using TALDANIA.Droid.Theme;
using Android.Graphics.Drawables;
using Android.Content;
using Rx.Xamarin.Android.Core;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request;

namespace TALDANIA.Droid.ViewHolders.Discover
{
    public class DiscoverCollectionCellViewHolder : RecyclerView.ViewHolder
    {
        public ImageView cellImageView;
        public TextView cellTitle;
        public TextView cellDescription;
        public Button cellButton;
        private StoryCellViewHolder storyCellViewHolder;
        private StoryViewModel featuredStory;
        private Android.Content.Context context;

        /// <summary>
        /// Null until the first BindData, which is why Dispose uses a null-conditional call.
        /// </summary>
        private DisposeBag DisposeBag { get; set; }

        public DiscoverCollectionCellViewHolder(View view, Action<int> listener) : base(view)
        {
            cellImageView = view.FindViewById<ImageView>(Resource.Id.cell_image);
            cellTitle = view.FindViewById<TextView>(Resource.Id.cell_title);
            cellDescription = view.FindViewById<TextView>(Resource.Id.cell_description);
            cellButton = view.FindViewById<Button>(Resource.Id.cell_button);
            var featuredStoryView = view.FindViewById(Resource.Id.featured_story);
            // The nested holder is themed once here, not on each bind.
            storyCellViewHolder = new StoryCellViewHolder(featuredStoryView, (int position) => StoryCellOnClick(position));
            storyCellViewHolder.ThemeViews();
            this.context = view.Context;

            // Only the button reports clicks, not the whole row, and it passes the LayoutPosition
            // read at click time.
            if (cellButton != null)
                cellButton.Click += (object sender, EventArgs e) => {
                    listener(base.LayoutPosition);
                };
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                DisposeBag?.Dispose();
        }

        public void BindData(SeriesViewModel series)
        {
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            Log.Info("+TALDANIA", "story: " + (series == null));

            // Cover images are requested at 900 by 600, with the app glyph as placeholder, and
            // only while the context can host Glide.
            if (cellImageView != null)
                DisposeBag.Add(series.CoverImage.ObserveOn(AndroidSchedulers.MainThread()).Where(asset => ImageHelper.isValidGlideContext(context)).Subscribe(asset => {
                    Glide.With(context).Load(ImageHelper.ImageUrlFromAsset(asset, 900, 600)).Apply(RequestOptions.PlaceholderOf(Resource.Drawable.TALDANIAGlyph)).Into(cellImageView);
                }));

            if (cellTitle != null)
                DisposeBag.Add(series.Name.Subscribe(title => {
                    cellTitle.Text = title;
                }));

            if (cellDescription != null)
                DisposeBag.Add(series.Description.Subscribe(description => {
                    cellDescription.Text = description;
                }));

            if (cellButton != null)
                DisposeBag.Add(series.ButtonTitle.Subscribe(title => {
                    cellButton.Text = title;
                }));

            // Hiding first means a series with no featured story, or one still loading, shows no
            // leftover story from an earlier bind.
            SafeViewManipulator.SetViewsGone(storyCellViewHolder.ItemView);
            DisposeBag.Add(series.FeaturedStory
                .Where(featured => featured != null)
                .Subscribe(featured => {
                    this.featuredStory = featured;
                    BindStoryCell(featured);
                }));
        }

        private void BindStoryCell(StoryViewModel story)
        {
            SafeViewManipulator.ShowViews(storyCellViewHolder.ItemView);
            storyCellViewHolder.BindToStory(story);
        }

        /// <summary>
        /// The nested holder's position is ignored, and the click opens featuredStory, the last
        /// non-null story received. The context must be a HomeContentActivity, since the as cast
        /// gives null otherwise.
        /// </summary>
        private void StoryCellOnClick(int layoutPosition)
        {
            var homeContentActivity = context as HomeContentActivity;
            homeContentActivity.PushFragment(new StoryDetailFragment(featuredStory), "StoryDetail");
        }

        public void ThemeViews()
        {
            var theme = TALDANIAThemeHelper.GetInstance(context);
            theme.ThemeTextView(cellTitle, TALDANIAThemeHelper.TextStyle.MediumHeadline);
            theme.ThemeTextView(cellDescription, TALDANIAThemeHelper.TextStyle.BodyCopy);
        }
    }
}
