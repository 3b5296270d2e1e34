/*
 * Shows an author's name and round avatar in a list row and reports taps by adapter position.
 * BindToAuthor replaces the previous DisposeBag, so a recycled row stops following its old
 * AuthorViewModel.
 */
using System;
using System.Reactive.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load.Engine;
using Com.Bumptech.Glide.Request;
using Com.Bumptech.Glide.Request.Target;
using Android.Content;
namespace TALDANIA.Droid.ViewHolders
{
	public class AuthorRowViewHolder : RecyclerView.ViewHolder
	{
		private Context context;
		public ImageView authorImage { get; }
		public TextView authorName { get; }
		private DisposeBag DisposeBag;
		public AuthorRowViewHolder(View view, Action<int> action) : base(view)
		{
			authorImage = view.FindViewById<ImageView>(Resource.Id.authorImageRowView);
			authorName = view.FindViewById<TextView>(Resource.Id.authorNameTextView);
			context = view.Context;
			// LayoutPosition is read at click time, so the callback gets the row's current
			// position even after items move.
			view.Click += (sender, e) => action(LayoutPosition);
		}

		public void BindToAuthor(AuthorViewModel author)
		{
			DisposeBag?.Dispose();
			DisposeBag = new DisposeBag();

			if (authorName != null)
			{
				DisposeBag.Add(author.Name.Subscribe(t => authorName.Text = t));
			}

			if (authorImage != null)
			{
				// Image emissions switch to the main thread and are dropped while the context
				// cannot take a Glide load. Each one requests a 400 by 400 image, shows the avatar
				// placeholder until it arrives and crops it to a circle.
				DisposeBag.Add(author.Image
					.ObserveOn(AndroidSchedulers.MainThread())
                            .Where(asset => ImageHelper.isValidGlideContext(context))
                            .Subscribe(asset => Glide.With(context)
						.Load(ImageHelper.ImageUrlFromAsset(asset, 400, 400))
						.Apply(RequestOptions.PlaceholderOf(Resource.Drawable.avatar100_cutout))
						.Apply(RequestOptions.CircleCropTransform())
						.Into(authorImage))
				);
			}
		}

        public void ThemeViews()
        {
            TALDANIAThemeHelper helper = TALDANIAThemeHelper.GetInstance(context);
            helper.ThemeTextView(authorName, TALDANIAThemeHelper.TextStyle.Incidental);
        }
    }
}
