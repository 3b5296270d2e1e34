// Stand-in for Glide: RequestOptions, transition options and the target/engine/bitmap types the app imports.
namespace Com.Bumptech.Glide.Request
{
    public class RequestOptions : Java.Lang.Object
    {
        public int Placeholder { get; private set; }
        public int Error { get; private set; }
        public string Transform { get; private set; }

        public static RequestOptions PlaceholderOf(int resourceId) => new RequestOptions { Placeholder = resourceId };
        public static RequestOptions ErrorOf(int resourceId) => new RequestOptions { Error = resourceId };
        public static RequestOptions CenterCropTransform() => new RequestOptions { Transform = "CenterCrop" };
        public static RequestOptions CircleCropTransform() => new RequestOptions { Transform = "CircleCrop" };
        public static RequestOptions FitCenterTransform() => new RequestOptions { Transform = "FitCenter" };

        // Values set in `other` win, like Glide's apply.
        public RequestOptions Merge(RequestOptions other) => other == null ? this : new RequestOptions
        {
            Placeholder = other.Placeholder != 0 ? other.Placeholder : Placeholder,
            Error = other.Error != 0 ? other.Error : Error,
            Transform = other.Transform ?? Transform,
        };
    }
}

namespace Com.Bumptech.Glide.Request.Target
{
    // What Into returns: the view and the request loaded into it.
    public class ViewTarget : Java.Lang.Object
    {
        public Android.Widget.ImageView View { get; }
        public RequestBuilder Request { get; }

        public ViewTarget(Android.Widget.ImageView view, RequestBuilder request) { View = view; Request = request; }
    }
}

namespace Com.Bumptech.Glide.Load.Resource.Drawable
{
    public class DrawableTransitionOptions : Java.Lang.Object
    {
        public bool CrossFade { get; private set; }

        public static DrawableTransitionOptions WithCrossFade() => new DrawableTransitionOptions { CrossFade = true };
    }
}

namespace Com.Bumptech.Glide.Load.Resource.Bitmap
{
    // Base of Glide's bitmap transforms (crop, fit); the app imports the namespace only.
    public abstract class BitmapTransformation : Java.Lang.Object { }
}

namespace Com.Bumptech.Glide.Load.Engine
{
    // Glide's disk cache choices; the app imports the namespace only.
    public sealed class DiskCacheStrategy : Java.Lang.Object
    {
        public static readonly DiskCacheStrategy All = new DiskCacheStrategy(), None = new DiskCacheStrategy();
    }
}
