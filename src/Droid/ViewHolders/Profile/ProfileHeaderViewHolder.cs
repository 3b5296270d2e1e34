/*
 * Drives the profile screen header in both its signed-out and signed-in forms. It looks up the
 * views of both layouts, and from the constructor BindViews wires every button and the name label.
 * Each click handler is paired with a disposable that removes it, and the name subscription and
 * later async calls go into the same DisposeBag, so CleanUp detaches all of them at once. The
 * handlers lead to the sign-in activity, the browser, an email app or a sign-out confirmation.
 * Switching between the two layouts is left to the caller through the exposed layout fields.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using TALDANIA.Droid.Activities;
using TALDANIA.Droid.Fragments;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;


namespace TALDANIA.Droid.ViewHolders.Profile
{
    public class ProfileHeaderViewHolder
    {
        public TextView noAccountHeader;
        public TextView noAccountDescription;
        public Button createAccountButton;
        public Button loginButton;

        public ImageView profilePicture;
        public TextView profileName;
        public ImageButton emailButton;
        public Button signOutButton;
        public Button editProfileButton;

        public View donateButton;
        public TextView donateButtonText;

        /// <summary>
        /// Taken from the shared locator when the holder is created, so every header reads the same
        /// account state.
        /// </summary>
        private AccountViewModel account = ViewModelLocator.SharedInstance.Account;
        private DisposeBag DisposeBag = new DisposeBag();
        private Context context;

        public View profileheadernoacct_layout;
        public View profileheaderwithacct_layout;

        public ProfileHeaderViewHolder(View inflated)
        {
            profileheadernoacct_layout = inflated.FindViewById(Resource.Id.profileheadernoacct_layout);
            profileheaderwithacct_layout = inflated.FindViewById(Resource.Id.profileheaderwithacct_layout);

            profilePicture = inflated.FindViewById<ImageView>(Resource.Id.profileimageImageView);
            profileName = inflated.FindViewById<TextView>(Resource.Id.profileNameTextView);
            emailButton = inflated.FindViewById<ImageButton>(Resource.Id.profileEmailButton);
            signOutButton = inflated.FindViewById<Button>(Resource.Id.signOutProfileBtn);
            editProfileButton = inflated.FindViewById<Button>(Resource.Id.editProfileBtn);

            donateButton = inflated.FindViewById<View>(Resource.Id.donate_header_action_btn);
            donateButtonText = inflated.FindViewById<TextView>(Resource.Id.donate_header_action_label);

            createAccountButton = inflated.FindViewById<Button>(Resource.Id.createAccountBtn);
            loginButton = inflated.FindViewById<Button>(Resource.Id.loginBtnProfileFrag);
            noAccountHeader = inflated.FindViewById<TextView>(Resource.Id.profilenoaccountheader);
            noAccountDescription = inflated.FindViewById<TextView>(Resource.Id.profilenoaccountdescription);

            context = inflated.Context;
            BindViews();
        }

        /// <summary>
        /// Styles the name and the signed-out heading, and sets typefaces on the four account
        /// buttons and the donate label. The fields are used directly, so these views must exist in
        /// the layout.
        /// </summary>
        public void ThemeViews()
        {
            TALDANIAThemeHelper helper = TALDANIAThemeHelper.GetInstance(context);
            helper.ThemeTextView(profileName, TALDANIAThemeHelper.TextStyle.WhiteLargeHeadline);
            helper.ThemeTextView(noAccountHeader, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);

            loginButton.Typeface = helper.GetTypeface(Theme.ThemeTypefaces.MontserratMedium);
            createAccountButton.Typeface = helper.GetTypeface(Theme.ThemeTypefaces.MontserratMedium);
            signOutButton.Typeface = helper.GetTypeface(Theme.ThemeTypefaces.MontserratMedium);
            editProfileButton.Typeface = helper.GetTypeface(Theme.ThemeTypefaces.MontserratMedium);
            donateButtonText.Typeface = helper.GetTypeface(Theme.ThemeTypefaces.MontserratSemiBold);
        }

        /// <summary>
        /// Runs once from the constructor. Disposing the existing bag first means a second run
        /// would not leave two copies of a handler on any button.
        /// </summary>
        void BindViews()
        {
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            if (createAccountButton != null)
            {
                createAccountButton.Click += Create_Account_Click;
                DisposeBag.Add(
                    Disposable.Create(() =>
                    createAccountButton.Click -= Create_Account_Click
                ));
            }
            if (loginButton != null)
            {
                loginButton.Click += Sign_In_Click;
                DisposeBag.Add(
                    Disposable.Create(() =>
                    loginButton.Click -= Sign_In_Click
                ));
            }
            if (emailButton != null)
            {
                emailButton.Click += Email_Click;
                DisposeBag.Add(
                    Disposable.Create(() =>
                    emailButton.Click -= Email_Click
                ));
            }

            if (donateButton != null)
            {
                donateButton.Click += Donate_Click;
                DisposeBag.Add(
                    Disposable.Create(() =>
                    donateButton.Click -= Donate_Click
                ));
            }

            if (editProfileButton != null)
            {
                editProfileButton.Click += EditProfile_Click;
                DisposeBag.Add(
                    Disposable.Create(() =>
                    editProfileButton.Click -= EditProfile_Click
                ));
            }
            if (signOutButton != null)
            {
                signOutButton.Click += SignOutClick;
                DisposeBag.Add(
                    Disposable.Create(()=>
                    signOutButton.Click -= SignOutClick
                ));
            }
            if (profileName != null)
            {
                // Null users are skipped, so after sign-out the last name stays shown; the name is
                // set on the main thread. With FirstName "A" and LastName null the label reads "A
                // ", because String.Format prints null as empty.
                DisposeBag.Add(account.CurrentUser.Where(user => user != null).Select(user => {
                    return String.Format("{0} {1}", user.FirstName, user.LastName);
                }).ObserveOn(AndroidSchedulers.MainThread()).Subscribe(fullName => profileName.Text = fullName));
            }
        }

        /// <summary>
        /// Detaches every handler BindViews added and stops the name subscription and any pending
        /// sign-out or email lookup; nothing here rebinds afterwards, so the header stays inert.
        /// </summary>
        public void CleanUp()
        {
            DisposeBag?.Dispose();
        }

        void SignOutClick(object o, EventArgs ea)
        {
            var confirm_dialog = new Android.App.AlertDialog.Builder(context);
            confirm_dialog.SetTitle("Sign out?");
            confirm_dialog.SetMessage("Your playlist will be cleared, and downloaded content will be removed from your device. Are you sure you want to sign out?");
            // Sign-out starts only after confirmation. Its result is observed on the main thread,
            // and when the header is hosted in HomeContentActivity a new ProfileFragment is pushed
            // there.
            confirm_dialog.SetPositiveButton("Sign Out", (sender, e) => {
                
                DisposeBag.Add(account.SignOut().ObserveOn(AndroidSchedulers.MainThread()).Subscribe(result => {
                    if (context is HomeContentActivity homeActivity)
                    {
                        homeActivity.PushFragment(new ProfileFragment());
                    }
                }));
            });
            confirm_dialog.SetNegativeButton("Cancel", (sender, e) => {
                // do nothing
            });
            confirm_dialog.Show();
        }

        void Donate_Click(object o, EventArgs ea)
        {
            // A new Settings object is read on each click; a null or empty DonateUrl reaches
            // OpenUrl's toast instead of a browser.
            var settings = new Settings();
            
            OpenUrl(settings.DonateUrl);
        }

        void Create_Account_Click(object o, EventArgs ea)
        {
            NavigateToSignIn("CreateAccount");
		}

        void Sign_In_Click(object o, EventArgs ea)
        {
            NavigateToSignIn("SignIn");
        }  
        void EditProfile_Click(object o, EventArgs ea)
        {
            string url = "https://taldania.org/me";
            // Android does not support setting account images then redirecting back so this must go to browser
            OpenUrl(url);
        }

        /// <summary>
        /// The prompt string, "CreateAccount" or "SignIn" from the two buttons, goes into the
        /// "SignInExtra" extra for SignInActivity to read.
        /// </summary>
        void NavigateToSignIn(string prompt)
        {
            var signInIntent = new Intent(context, typeof(SignInActivity));
            signInIntent.PutExtra("SignInExtra", prompt);
            context.StartActivity(signInIntent);
        }

        void Email_Click(object o, EventArgs ea)
        {
            // Waits for the first non-null account settings, then opens a mailto SENDTO intent
            // addressed to the feedback list, which is also put in ExtraEmail. If settings never
            // arrive, nothing opens.
            DisposeBag.Add(
            account.Settings.Where(settings => settings != null).Take(1).ObserveOn(AndroidSchedulers.MainThread()).Subscribe(settings => {
                var email = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", settings.FeedbackDistributionList, null));
                email.PutExtra(Intent.ExtraEmail, new string[] { settings.FeedbackDistributionList });
                context.StartActivity(email);
            }));
        }

        /// <summary>
        /// Shared by the donate and edit-profile buttons. A null or empty URL shows a short toast
        /// and returns; otherwise the URL opens through an ACTION_VIEW intent.
        /// </summary>
        void OpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Toast.MakeText(context, "Could not open the url", ToastLength.Short).Show();
                return;
            }
            var browserIntent = new Intent(Intent.ActionView);
            browserIntent.SetData(Android.Net.Uri.Parse(url));
            context.StartActivity(browserIntent);
        }
    }
}
