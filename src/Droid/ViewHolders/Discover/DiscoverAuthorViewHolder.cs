/*
 * Fills a discover card for one author, with photo, job title, name, topics and the teaser title
 * of the newest story, each driven by an AuthorViewModel observable. BindAuthorData swaps in a
 * fresh DisposeBag before subscribing, so rebinding a recycled card cancels the old author's
 * streams, and Dispose releases the last bag. Taps are forwarded to the listener given at
 * construction as the holder's layout position. ThemeViews is separate from binding and only sets
 * text styles.
 */
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using static Android.Widget.AdapterView;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Request;

namespace TALDANIA.Droid.ViewHolders.Discover

{
    public class DiscoverAuthorViewHolder : RecyclerView.ViewHolder
    {
        Context context;

        private DisposeBag DisposeBag;
        public ImageView authorImageView { get; }
        public TextView authorTitle { get; }
        public TextView authorName { get; }
        public TextView mostRecentStoryLabel { get; }
        public TextView mostRecentStory { get; }
        public TextView topicList { get; }

        public DiscoverAuthorViewHolder(View view, Action<int> listener) : base(view)
        {
            authorImageView = view.FindViewById<ImageView>(Resource.Id.discoverauthorimageView);
            authorTitle = view.FindViewById<TextView>(Resource.Id.discoverauthortitletextview);
            authorName = view.FindViewById<TextView>(Resource.Id.discoverauthornametextview);
            mostRecentStoryLabel = view.FindViewById<TextView>(Resource.Id.discoverauthorstorylabel);
            mostRecentStory = view.FindViewById<TextView>(Resource.Id.discoverauthorstorytextview);
            topicList = view.FindViewById<TextView>(Resource.Id.discoverauthortopic);
            context = view.Context;

            // The position is read when tapped, not at construction, so it stays right after the
            // list changes.
            view.Click += (sender, e) => listener(LayoutPosition);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the last bind's subscriptions before the base view holder is torn down.
            if (disposing)
                DisposeBag?.Dispose();
            base.Dispose(disposing);
        }

        public void ThemeViews()
        {
            TALDANIAThemeHelper helper = TALDANIAThemeHelper.GetInstance(context);
            helper.ThemeTextView(authorTitle, TALDANIAThemeHelper.TextStyle.Subtitle);
            helper.ThemeTextView(authorName, TALDANIAThemeHelper.TextStyle.TealTitle);
            helper.ThemeTextView(mostRecentStoryLabel, TALDANIAThemeHelper.TextStyle.Incidental);
            helper.ThemeTextView(mostRecentStory, TALDANIAThemeHelper.TextStyle.SmallGreyHeadline);
            helper.ThemeTextView(topicList, TALDANIAThemeHelper.TextStyle.Incidental);
        }

        public void BindAuthorData(AuthorViewModel author)
        {
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            if (authorImageView != null)
            {
                // Emissions are handled on the main thread and skipped while the Glide context is
                // invalid. A null asset loads the bundled avatar directly; any other asset
                // requests a 400 by 400 image with that avatar as placeholder and a circle crop.
                DisposeBag.Add(author.Image
                    .ObserveOn(AndroidSchedulers.MainThread())
                            .Where(asset => ImageHelper.isValidGlideContext(context))
                            .Subscribe(asset => {
                                if (asset == null)
                                {
                                    Glide.With(context)
                            .Load(Resource.Drawable.avatar48_cutout)
                            .Into(authorImageView);
                                }
                                else
                                {
                                    Glide.With(context)
                                         .Load(ImageHelper.ImageUrlFromAsset(asset, 400, 400))
                                         .Apply(RequestOptions.PlaceholderOf(Resource.Drawable.avatar48_cutout))
                                         .Apply(RequestOptions.CircleCropTransform())
                                         .Into(authorImageView);
                                }
                            }));
            }
            // Text views not found in the layout are skipped, so one holder serves layouts that
            // omit any of them.
            if (authorTitle != null)
            {
                DisposeBag.Add(
                    author.JobTitle.Subscribe(title => authorTitle.Text = title)
                );
            }
            if (authorName != null)
            {
                DisposeBag.Add(
                    author.Name.Subscribe(name => authorName.Text = name)
                );
            }
            if (topicList != null)
            {
                DisposeBag.Add(
                    author.Topics.Subscribe(topics => topicList.Text = topics)
                );
            }
            // The author's newest story is asked for as a page of one; the text is cleared first
            // so a recycled card shows no story of the previous author.
            if (mostRecentStory != null)
            {
                mostRecentStory.Text = "";
                // An empty page emits nothing and the text stays cleared. Otherwise the first
                // story's TeaserTitle is itself an observable, and Switch follows only the one
                // from the latest page, so a late title from an earlier page is dropped. Titles
                // are set on the main thread.
                DisposeBag.Add(
                    author.Stories(Observable.Return(1))
                        .Where(stories => stories.Count > 0)
                        .Select(stories => stories[0].TeaserTitle).Switch()
                        .ObserveOn(AndroidSchedulers.MainThread())
                        .Subscribe(title => mostRecentStory.Text = title)
                );
            }
        }
    }
}
