/*
 * Runs the email-or-phone and password sign-in form and links to the create-account and quick
 * sign-in screens. OnCreateView locates, themes and binds the views in that order. Bind rebuilds
 * DisposeBag, prefills the fields from the shared AccountViewModel, attaches text watchers, ties
 * the button to SignInActionEnabled and hooks three click handlers whose removal is kept in the
 * bag. A sign-in click runs SignIn and then IsGuest, and navigates home only for a signed-in
 * non-guest. Failures show an alert and leave the form open.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.OS;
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
    public class SignInFragment : Fragment
    {
        private TextView    signInTitle;
        private TextView    or_textView;
        private TextView    create_account_nav;

        private TextView    emailPhoneLabel;
        private EditText    emailPhoneField;

        private TextView    passwordLabel;
        private EditText    passwordField;

        private TextView    quick_signin_nav;

        private Button       signInButton;

        /// <summary>
        /// Shared across the sign-in screens, so the fields prefill with whatever it holds when
        /// this view is built.
        /// </summary>
        private AccountViewModel account = ViewModelLocator.SharedInstance.Account;
        private DisposeBag DisposeBag = new DisposeBag();

        //====================================================================================================
        // Create Views
        //====================================================================================================
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.sign_in_fragment, container, false);
            LocateViews(v);
            ThemeViews();
            Bind();
            return v;
        }

        //======================================
        // Dispose on destroyview
        //======================================
        public override void OnDestroyView(){
            base.OnDestroyView();
            DisposeBag?.Dispose();
        }

        //====================================================================================================
        // Locate
        //====================================================================================================
        private void LocateViews(View inflated)
        {
            // This layout reuses the quick sign-in title id, and the quick sign-in link below uses
            // the sign_in_nav id. The sign_in_fragment layout must define both, or these lookups
            // return null.
            signInTitle = inflated.FindViewById<TextView>(Resource.Id.quick_sign_in_title);
            or_textView = inflated.FindViewById<TextView>(Resource.Id.or_textView);
            create_account_nav = inflated.FindViewById<TextView>(Resource.Id.create_account_nav_link);

            emailPhoneLabel = inflated.FindViewById<TextView>(Resource.Id.email_phone_label);
            emailPhoneField = inflated.FindViewById<EditText>(Resource.Id.email_phone_field);

            passwordLabel = inflated.FindViewById<TextView>(Resource.Id.password_label);
            passwordField = inflated.FindViewById<EditText>(Resource.Id.password_field);

            quick_signin_nav = inflated.FindViewById<TextView>(Resource.Id.sign_in_nav);

            signInButton = inflated.FindViewById<Button>(Resource.Id.sign_in_button);
        }

        //====================================================================================================
        // Theme
        //====================================================================================================
        private void ThemeViews()
        {
            TALDANIAThemeHelper themeHelper = TALDANIAThemeHelper.GetInstance(Context);

            themeHelper.ThemeTextView(signInTitle, TALDANIAThemeHelper.TextStyle.LargeHeadline);
            themeHelper.ThemeTextView(or_textView, TALDANIAThemeHelper.TextStyle.Incidental);
            themeHelper.ThemeTextView(create_account_nav, TALDANIAThemeHelper.TextStyle.TextLink);

            themeHelper.ThemeTextView(emailPhoneLabel, TALDANIAThemeHelper.TextStyle.Subtitle);
            themeHelper.ThemeTextView(passwordLabel, TALDANIAThemeHelper.TextStyle.Subtitle);

            themeHelper.ThemeTextView(quick_signin_nav, TALDANIAThemeHelper.TextStyle.TextLink);
        }

        //====================================================================================================
        // Bind
        //====================================================================================================
        private void Bind()
        {
            // Starting from a fresh bag means a repeated Bind does not keep earlier handlers or
            // subscriptions. The first call disposes the empty bag created with the field.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            // Prefilling happens before the watchers are attached, so the watchers do not see
            // these assignments.
            if (!string.IsNullOrEmpty(account.EmailOrPhone))
            {
                emailPhoneField.Text = account.EmailOrPhone;
            }

            if (!string.IsNullOrEmpty(account.Password))
            {
                passwordField.Text = account.Password;
            }

            emailPhoneField.AddTextChangedListener(new SignInTextWatcher(UI_Helpers.SignInFieldType.EmailOrPhone));
            passwordField.AddTextChangedListener(new SignInTextWatcher(UI_Helpers.SignInFieldType.Password));

            // Observed on the main thread because the callback sets the button's Enabled state.
            DisposeBag.Add(account.SignInActionEnabled
                             .ObserveOn(AndroidSchedulers.MainThread())
                             .Subscribe(enabled => signInButton.Enabled = enabled));

            signInButton.Click += SignInButton_Click;
            DisposeBag.Add(Disposable.Create(() => signInButton.Click -= SignInButton_Click));

            create_account_nav.Click += Create_Account_Nav_Click;
            DisposeBag.Add(Disposable.Create(() => create_account_nav.Click -= Create_Account_Nav_Click));

            quick_signin_nav.Click += Quick_Signin_Nav_Click;
            DisposeBag.Add(Disposable.Create(() => quick_signin_nav.Click -= Quick_Signin_Nav_Click));
        }

        //====================================================================================================
        // Handle Events
        //====================================================================================================
        private void Create_Account_Nav_Click(object sender, EventArgs e)
        {
            (Context as SignInActivity).PushFragment(new CreateAccountFragment(), "CreateAcct");
        }

        /// <summary>
        /// Pushes the quick sign-in screen. Like the other navigation handlers, it needs the host
        /// to be a SignInActivity, or the as-cast yields null.
        /// </summary>
        private void Quick_Signin_Nav_Click(object sender, EventArgs e)
        {
            (Context as SignInActivity).PushFragment(new QuickSignInFragment(), "QuickSignIn");
        }

        private void SignInButton_Click(object sender, EventArgs e)
        {
            // Each click adds a chain to the bag that ends after one result through Take(1).
            // Select maps the signed-in user to a stream of bools that Switch flattens: true means
            // stay here, false means go home.
            DisposeBag.Add(account.SignIn()
                             .ObserveOn(AndroidSchedulers.MainThread())
                             .Select(user =>
                             {
                                 // A null user is a failed sign-in: the alert shows and true keeps
                                 // the user on the form.
                                 if (user == null)
                                 {
                                     new SignInErrorAlertBuilder("Sign In Failed", "Please check your credentials and try again.").Build(Context);
                                     return Observable.Return(true);
                                 }

                                 // For a real user the answer comes from IsGuest. If it first
                                 // emits false, the subscriber calls NavigateToHome; if it emits
                                 // true, the form stays open.
                                 return account.IsGuest();
                             }).Switch()
                             .Take(1)
                             .Catch<bool, Exception>(ex =>
                             {
                                 // Any error from SignIn, from the Select body or from IsGuest is
                                 // shown with its own message and mapped to true, so no navigation
                                 // follows.
                                 new SignInErrorAlertBuilder("Sign In Failed", ex.Message).Build(Context);
                                 return Observable.Return(true);
                             })
                             .Subscribe(guest =>
                             {
                                 // ReSharper disable once InvertIf
                                 if (!guest)
                                 {
                                     // Cast directly, so a host other than SignInActivity would
                                     // throw here.
                                     var activity = (SignInActivity)Context;
                                     activity.NavigateToHome();
                                 }
                             }));
        }
	}
}
