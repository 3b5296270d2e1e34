/*
 * A ViewPager whose height wraps its tallest child instead of following the parent's height spec.
 * It measures each child with an unconstrained height, keeps the largest, and re-measures itself
 * at exactly that height.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TALDANIA.Droid.Views
{
	public class WrapContentHeightViewPager : ViewPager
	{
		public WrapContentHeightViewPager(Context context) : base(context) {}
		public WrapContentHeightViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// The first pass sizes the pager and its children before their heights are read.
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			var height = 0;

			for (var i = 0; i < this.ChildCount; i++)
			{
				var child = GetChildAt(i);
				child.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));

				var h = child.MeasuredHeight;
				if (h > height) height = h;
			}

            // With no children the height stays 0, so the pager measures to zero height.
            heightMeasureSpec = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);

			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

	}
}
