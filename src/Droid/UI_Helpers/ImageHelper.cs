/*
 * Builds image URLs for assets and checks whether a context can still host Glide image loading.
 * Asset sources containing "http" pass through as given; others are joined to the CDN base with
 * width, height and face-crop query parameters.
 */
using System;
using Android.Content;

namespace TALDANIA.Droid.UI_Helpers
{
    public static class ImageHelper
    {
        public static string ImageUrlFromAsset(this Asset asset, int width, int height = 0)
        {
            if (asset == null || asset.Src == null || asset.Src.Length == 0)
            {
                return null;
            }

            if (height == 0)
            {
                // Height follows the asset's ratio: width 600 with Ratio 2 gives 300, and the cast
                // drops any fraction.
                height = (int)(width / asset.Ratio);
            }

            string imageStr = "";
            if (asset.Src.Contains("http"))
            {
                imageStr = asset.Src;
            }
            else
            {
                imageStr = string.Format("{0}{1}?w={2}&h={3}&fit=crop&crop=faces", ViewModelLocator.SharedInstance.CdnBaseUri.ToString(), asset.Src, width, height);
            }

            return imageStr;
        }

        public static Boolean isValidGlideContext(Context context)
        {
            if (context == null)
            {
                return false;
            }

            if (context is Android.App.Activity)
            {
                var activity = (Android.App.Activity)context;
                // A destroyed or finishing activity fails the check; any other non-null context
                // passes.
                if (activity.IsDestroyed || activity.IsFinishing)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
