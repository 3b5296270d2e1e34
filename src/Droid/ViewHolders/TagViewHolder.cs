/*
 * Binds one tag cell. The constructor finds the name, count and background views, forces a
 * wrap-content layout with a top margin, and reports clicks by position to the listener. BindToTag
 * subscribes the labels to the tag's Name and Count streams inside a DisposeBag that the next bind
 * or disposal clears. ThemeViews styles the cell for a dark or light tag theme.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.ViewHolders
{
    public class TagViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        TextView tagNameLabel;
        TextView tagCountLabel;
        RelativeLayout tagBackground;
        Context context;

        DisposeBag tagDisposeBag;

        TagViewModel tagViewModel;

        public TagViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            context = itemView.Context;
            LocateViews(itemView);
            ApplyLayoutMargins(itemView);

            // The position is read when the click happens, so moves after binding are reflected.
            itemView.Click += (sender, e) => {
                listener(base.LayoutPosition);
            };
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                tagDisposeBag?.Dispose();
            }
        }

        void LocateViews(View itemView)
        {
            tagNameLabel = itemView.FindViewById<TextView>(Resource.Id.tagName);
            tagCountLabel = itemView.FindViewById<TextView>(Resource.Id.tagCount);
            tagBackground = itemView.FindViewById<RelativeLayout>(Resource.Id.tagBackground);
        }

        public void BindToTag(TagViewModel tag)
        {
            // Disposing the old bag first stops the previous tag's name and count from overwriting
            // the labels of a recycled cell.
            tagDisposeBag?.Dispose();
            tagDisposeBag = new DisposeBag();
            tagViewModel = tag;

            if (tagNameLabel != null)
            {
                tagDisposeBag.Add(
                    tag.Name
                        .Subscribe((name) =>
                        {
                            tagNameLabel.Text = name;
                        })
                );
            }

            if (tagCountLabel != null)
            {
                tagDisposeBag.Add(
                    tag.Count
                        .Subscribe((count) =>
                        {
                            // The count is turned into text with ToString, so a count of 12 shows
                            // as "12".
                            tagCountLabel.Text = count.ToString();
                        })
                );
            }
        }

        void ApplyLayoutMargins(View view)
        {
            // These params replace whatever the inflater set, leaving the cell wrap-content in
            // both directions with a 5 dp top margin converted to pixels by DpUtil.
            var relativeLayoutParams = 
                new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent) {
                    TopMargin = (int)DpUtil.DpToPx(5),
                };


            view.LayoutParameters = relativeLayoutParams;
        }

        public void ThemeViews(TagThemeType themeType)
        {
            var theme = TALDANIAThemeHelper.GetInstance(context);

            // Only DARK gets the white name style; LIGHT and any other value fall through to the
            // pill background and the Subtitle and Incidental styles.
            switch (themeType) {
                case TagThemeType.DARK:
                    theme.ThemeTextView(tagNameLabel, TALDANIAThemeHelper.TextStyle.SubtitleWhite);
                    theme.ThemeTextView(tagCountLabel, TALDANIAThemeHelper.TextStyle.LightGrayIncidental);
                    break;
                case TagThemeType.LIGHT:
                default:
                    if (tagBackground != null)
                    {
                        tagBackground.SetBackgroundResource(Resource.Drawable.tag_pill_shape);
                    }
                    theme.ThemeTextView(tagNameLabel, TALDANIAThemeHelper.TextStyle.Subtitle);
                    theme.ThemeTextView(tagCountLabel, TALDANIAThemeHelper.TextStyle.Incidental);
                    break;
            }
        }
    }
}
