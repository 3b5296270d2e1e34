/*
 * Shows the images of one story full screen, one at a time. OnCreate reads the story id from the
 * intent and follows that story through the story service into its view model's image list. On the
 * main thread it stores each non-empty list in images and shows index 0, so every new list starts
 * again at the first image. The tap handler and ShowImage share current as the shown index, and
 * OnDestroy disposes the subscription kept in DisposeBag.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Com.Bumptech.Glide;
using Rx.Xamarin.Android.Core;
using TALDANIA.Droid.UI_Helpers;

namespace TALDANIA.Droid.Activities
{
    /// <summary>
    /// Full-screen images of the story whose id comes in ExtraText, one at a time with its caption
    /// and provider. Tapping the image shows the next one, and the last leads back to the first.
    /// </summary>
    [Activity(Label = "TALDANIA", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ImageDetailActivity : AppCompatActivity
    {
        DisposeBag DisposeBag = new DisposeBag();
        ImageView image;
        TextView caption;
        TextView provider;
        IList<Asset> images = new List<Asset>();
        int current;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_image_detail);

            image = FindViewById<ImageView>(Resource.Id.image_detail_image);
            caption = FindViewById<TextView>(Resource.Id.image_detail_caption);
            provider = FindViewById<TextView>(Resource.Id.image_detail_provider);

            var theme = TALDANIAThemeHelper.GetInstance(this);
            theme.ThemeTextView(caption, TALDANIAThemeHelper.TextStyle.ImageCaptionWhite);
            theme.ThemeTextView(provider, TALDANIAThemeHelper.TextStyle.ImageCaptionProviderWhite);

            var locator = ViewModelLocator.SharedInstance;
            // int.Parse throws when the extra is missing or is not a whole number, so callers must
            // pass the story id as a decimal string.
            int id = int.Parse(Intent.GetStringExtra(Android.Content.Intent.ExtraText));
            // Switch keeps only the image list of the latest story emitted and drops the earlier
            // one. The Count filter means ShowImage(0) is never called on an empty list.
            DisposeBag.Add(locator.StoryService.Story(id)
                                  .Select(story => locator.ForStory(story).Images)
                                  .Switch()
                                  .ObserveOn(AndroidSchedulers.MainThread())
                                  .Where(list => list.Count > 0 && ImageHelper.isValidGlideContext(this))
                                  .Subscribe(list =>
                                  {
                                      images = list;
                                      ShowImage(0);
                                  }));

            image.Click += (sender, e) =>
            {
                // images starts empty, so a tap before any list arrives is ignored instead of
                // taking a modulo by zero. With 3 images, current 2 gives (2 + 1) % 3 = 0.
                if (images.Count > 0)
                {
                    ShowImage((current + 1) % images.Count);
                }
            };
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            DisposeBag?.Dispose();
        }

        void ShowImage(int index)
        {
            current = index;
            var asset = images[index];
            Glide.With(this).Load(ImageHelper.ImageUrlFromAsset(asset, 1200)).Into(image);
            caption.Text = asset.Caption;
            provider.Text = asset.Provider;
        }
    }
}
