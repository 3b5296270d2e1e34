/*
 * Asks for a quick sign-in link using only an email or phone value. OnCreateView locates the
 * views, a step that also prefills the field from the shared AccountViewModel and attaches its
 * text watcher. It then themes the views and binds the button and the link back to SignInFragment.
 * The button's Enabled state follows RequestQuickSignInActionEnabled. A click runs
 * RequestQuickSignIn: a result shows a toast and closes the SignInActivity, while a failure shows
 * an alert. DisposeBag ends the hooks and any pending requests in OnDestroyView.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using TALDANIA.Droid.Activities;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
// ReSharper disable InconsistentNaming

using Fragment = Android.Support.V4.App.Fragment;

namespace TALDANIA.Droid.Fragments.SignInFragments
{
    /// <summary>
    /// The view fields are filled by LocateViews and are null until OnCreateView runs.
    /// </summary>
    public class QuickSignInFragment : Fragment
    {
        private TextView signInTitle;
        private TextView or_textView;

        private TextView sign_in_nav;
        private TextView quick_sign_in_description;

        private TextView emailPhoneLabel;
        private EditText emailPhoneField;
        private Button signInButton;

        /// <summary>
        /// The shared account view model is read once per fragment instance and never replaced.
        /// </summary>
        private readonly AccountViewModel account = ViewModelLocator.SharedInstance.Account;
        private DisposeBag DisposeBag = new DisposeBag();

        //====================================================================================================
        // Create Views
        //====================================================================================================
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.sign_in_quick_fragment, container, false);
            LocateViews(v);
            ThemeViews();
            Bind();
            return v;
        }

        //======================================
        // Dispose on destroyview
        //======================================
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            DisposeBag?.Dispose();
        }

        //====================================================================================================
        // Locate
        //====================================================================================================
        private void LocateViews(View inflated)
        {
            signInTitle = inflated.FindViewById<TextView>(Resource.Id.quick_sign_in_title);
            or_textView = inflated.FindViewById<TextView>(Resource.Id.or_textView);

            sign_in_nav = inflated.FindViewById<TextView>(Resource.Id.sign_in_nav);
            quick_sign_in_description = inflated.FindViewById<TextView>(Resource.Id.quick_sign_in_description);

            emailPhoneLabel = inflated.FindViewById<TextView>(Resource.Id.email_phone_label);
            emailPhoneField = inflated.FindViewById<EditText>(Resource.Id.email_phone_field);

            // Filled before the watcher is added on the next step, so prefilling does not go
            // through it.
            if(!string.IsNullOrEmpty(account.EmailOrPhone)){
                emailPhoneField.Text = account.EmailOrPhone;
            }

            emailPhoneField.AddTextChangedListener(new UI_Helpers.SignInTextWatcher(UI_Helpers.SignInFieldType.EmailOrPhone));

            signInButton = inflated.FindViewById<Button>(Resource.Id.quick_sign_in_button);
        }

        //====================================================================================================
        // Theme
        //====================================================================================================
        private void ThemeViews()
        {
            var themeHelper = TALDANIAThemeHelper.GetInstance(Context);

            themeHelper.ThemeTextView(signInTitle, TALDANIAThemeHelper.TextStyle.LargeHeadline);
            themeHelper.ThemeTextView(or_textView, TALDANIAThemeHelper.TextStyle.Incidental);
            themeHelper.ThemeTextView(sign_in_nav, TALDANIAThemeHelper.TextStyle.TextLink);
            themeHelper.ThemeTextView(emailPhoneLabel, TALDANIAThemeHelper.TextStyle.Subtitle);
        }

        //====================================================================================================
        // Bind
        //====================================================================================================
        private void Bind()
        {
            // Bind starts from a fresh bag and drops anything held before. The first call disposes
            // the empty bag created with the field.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            sign_in_nav.Click += SignInNavClick;
            // The handler's removal is stored in the bag, so OnDestroyView detaches the click
            // along with the streams.
            DisposeBag.Add(Disposable.Create(() => sign_in_nav.Click -= SignInNavClick));

            signInButton.Click += QuickSignInClick;
            DisposeBag.Add(Disposable.Create(() => signInButton.Click -= QuickSignInClick));

            // Observed on the main thread since the callback sets a view property.
            DisposeBag.Add(account.RequestQuickSignInActionEnabled
                             .ObserveOn(AndroidSchedulers.MainThread())
                             .Subscribe(enabled => signInButton.Enabled = enabled));
        }

        //====================================================================================================
        // Handle Events
        //====================================================================================================
        private void SignInNavClick(object sender, EventArgs e)
        {
            (Context as SignInActivity).PushFragment(new SignInFragment(), "SignIn");
        }

        private void QuickSignInClick(object sender, EventArgs e)
        {
            // Each click adds one request subscription to the bag. Disposing the bag when the view
            // is destroyed unsubscribes from a request that is still pending.
            DisposeBag.Add(account.RequestQuickSignIn()
                             .ObserveOn(AndroidSchedulers.MainThread())
                             .Subscribe(did =>
                             {
                                 // Any value emitted counts as success: the toast is shown and the
                                 // whole SignInActivity is closed, not just this fragment.
                                 Toast.MakeText(Context, "Quick Sign-In link Requested!", ToastLength.Long).Show();
                                 (Context as SignInActivity).Finish();
                             },
                             // A failed request shows its message and leaves this screen open.
                             ex => new SignInErrorAlertBuilder("Quick Sign-In Failed", ex.Message).Build(Context)));
        }
    }
}
