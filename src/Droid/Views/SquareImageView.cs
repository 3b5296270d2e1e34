/*
 * An ImageView that measures its height with the same spec as its width, so it lays out square
 * whenever the width spec is exact.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace TALDANIA.Droid.Views
{
	public class SquareImageView : ImageView
	{
		public SquareImageView(Context context) : base(context)
		{
			Initialize();
		}

		public SquareImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public SquareImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, widthMeasureSpec);
		}
	}
}
