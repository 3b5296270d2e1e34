// Stand-in for Glide: Glide.With(context) and the request chain; Into records the requested image on the view (no download).
using Android.Content;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide.Load.Resource.Drawable;
using Com.Bumptech.Glide.Request;
using Com.Bumptech.Glide.Request.Target;

namespace Com.Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context) => new RequestManager(context);
    }

    public class RequestManager : Java.Lang.Object
    {
        public Context Context { get; }

        public RequestManager(Context context) { Context = context; }

        public RequestBuilder Load(string url) => new RequestBuilder(url, 0);

        public RequestBuilder Load(int resourceId) => new RequestBuilder(null, resourceId);

        // Cancels any request for the view and leaves it empty.
        public void Clear(View view)
        {
            if (view is ImageView image)
            {
                image.ImageUrl = null;
                image.ImageResource = 0;
                image.ImageBitmap = null;
            }
        }
    }

    public class RequestBuilder : Java.Lang.Object
    {
        public string Url { get; }
        public int ResourceId { get; }
        public RequestOptions Options { get; private set; } = new RequestOptions();
        public DrawableTransitionOptions TransitionOptions { get; private set; }

        public RequestBuilder(string url, int resourceId) { Url = url; ResourceId = resourceId; }

        public RequestBuilder Apply(RequestOptions options)
        {
            Options = Options.Merge(options);
            return this;
        }

        public RequestBuilder Transition(DrawableTransitionOptions options)
        {
            TransitionOptions = options;
            return this;
        }

        // A URL is recorded as the view's image; a resource id is set as its image resource; a
        // null URL shows the error drawable (else the placeholder), as Glide does for a null model.
        public ViewTarget Into(ImageView view)
        {
            view.ImageBitmap = null;
            if (Url != null)
            {
                view.ImageResource = 0;
                view.ImageUrl = Url;
            }
            else
            {
                view.ImageUrl = null;
                view.ImageResource = ResourceId != 0 ? ResourceId : Options.Error != 0 ? Options.Error : Options.Placeholder;
            }
            return new ViewTarget(view, this);
        }
    }
}
