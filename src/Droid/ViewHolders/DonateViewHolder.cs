/*
 * Holds the donate row of a list. The constructor finds its label and button views, ThemeViews
 * applies fonts, and Bind wires the button so that a tap opens the donate URL from Settings in
 * whatever app handles a view intent.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Theme;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.ViewHolders
{
    public class DonateViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        View donateLayout;
        TextView donateLabel;
        FrameLayout donateButton;
        TextView donateButtonText;

        DisposeBag DisposeBag = new DisposeBag();

        public DonateViewHolder(View inflated) : base(inflated)
        {
            donateLayout = inflated.FindViewById(Resource.Id.donateLayout);
            donateLabel = inflated.FindViewById<TextView>(Resource.Id.donateLabel);
            donateButton = inflated.FindViewById<FrameLayout>(Resource.Id.donateButton);
            donateButtonText = inflated.FindViewById<TextView>(Resource.Id.donate_button_text);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                DisposeBag?.Dispose();
            }
        }

        public void ThemeViews()
        {
            // Without the layout there is no context to look up the theme helper, so theming is
            // skipped entirely.
            if (donateLayout == null)
            {
                return;
            }

            var themeHelper = TALDANIAThemeHelper.GetInstance(donateLayout.Context);

            donateLabel.Typeface = themeHelper.GetTypeface(ThemeTypefaces.MontserratMedium);
            donateButtonText.Typeface = themeHelper.GetTypeface(ThemeTypefaces.MontserratSemiBold);
        }

        public void Bind()
        {
            // Each Bind disposes the previous bag, which runs the unhook below, so a recycled
            // holder has exactly one click handler no matter how often it is bound.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            donateButton.Click += DonateClick;

            DisposeBag.Add(Disposable.Create(() => {
                donateButton.Click -= DonateClick;
            }));

        }

        void DonateClick(object o, EventArgs ea)
        {
            var intent = new Intent(Intent.ActionView);
            // A fresh Settings instance is read on each tap, so the address is taken at click
            // time, not at bind time.
            intent.SetData(Android.Net.Uri.Parse(new Settings().DonateUrl));
            donateButton.Context.StartActivity(intent);
        }

    }
}
