/*
 * Runs the create-account form: first name, last name, email or phone, and password. OnCreateView
 * locates, themes and binds the views in that order, because theming and binding use the fields
 * that LocateViews fills. Bind prefills the fields from the shared AccountViewModel, attaches a
 * SignInTextWatcher to each field, ties the button's Enabled state to CreateAccountActionEnabled
 * and hooks the click handlers. A create click runs CreateAccount. Once a user is returned, it
 * moves to the sign-in screen and goes home if the account is not a guest. Everything hooked is
 * undone through DisposeBag in OnDestroyView.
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
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
// ReSharper disable NotAccessedField.Local
// ReSharper disable InconsistentNaming

using Fragment = Android.Support.V4.App.Fragment;

namespace TALDANIA.Droid.Fragments.SignInFragments
{
    public class CreateAccountFragment : Fragment
    {
        private TextView createAccountTitle;
        private TextView or_textview;
        private TextView sign_in_nav_link;

        private TextView firstNameLabel;
        private TextView lastNameLabel;
        private TextView emailPhoneLabel;
        private TextView passwordLabel;

        private EditText firstNameField;
        private EditText lastNameField;
        private EditText emailPhoneField;
        private EditText passwordField;
        private Button createAccountButton;

        /// <summary>
        /// Same shared instance the other sign-in screens use, so the prefilled values are whatever
        /// it holds when this view is built.
        /// </summary>
        AccountViewModel account = ViewModelLocator.SharedInstance.Account;
        DisposeBag DisposeBag = new DisposeBag();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.create_account_fragment, container, false);
            LocateViews(v);
            ThemeViews();
            Bind();
            return v;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            DisposeBag?.Dispose();
        }

        private void LocateViews(View inflated)
        {
            createAccountTitle = inflated.FindViewById<TextView>(Resource.Id.create_account_title);
            or_textview = inflated.FindViewById<TextView>(Resource.Id.or_textview);
            sign_in_nav_link = inflated.FindViewById<TextView>(Resource.Id.sign_in_nav_link);

            firstNameLabel = inflated.FindViewById<TextView>(Resource.Id.first_name_label);
            firstNameField = inflated.FindViewById<EditText>(Resource.Id.first_name_field);
            lastNameLabel = inflated.FindViewById<TextView>(Resource.Id.last_name_label);
            lastNameField = inflated.FindViewById<EditText>(Resource.Id.last_name_field);
            emailPhoneLabel = inflated.FindViewById<TextView>(Resource.Id.email_phone_label);
            emailPhoneField = inflated.FindViewById<EditText>(Resource.Id.email_phone_field);
            passwordLabel = inflated.FindViewById<TextView>(Resource.Id.password_label);
            passwordField = inflated.FindViewById<EditText>(Resource.Id.password_field);

            createAccountButton = inflated.FindViewById<Button>(Resource.Id.create_account_button);
        }

        private void ThemeViews()
        {
            TALDANIAThemeHelper themeHelper = TALDANIAThemeHelper.GetInstance(Context);

            themeHelper.ThemeTextView(createAccountTitle, TALDANIAThemeHelper.TextStyle.LargeHeadline);
            themeHelper.ThemeTextView(or_textview, TALDANIAThemeHelper.TextStyle.Incidental);
            themeHelper.ThemeTextView(sign_in_nav_link, TALDANIAThemeHelper.TextStyle.TextLink);

            themeHelper.ThemeTextView(firstNameLabel, TALDANIAThemeHelper.TextStyle.Subtitle);
            themeHelper.ThemeTextView(lastNameLabel, TALDANIAThemeHelper.TextStyle.Subtitle);
            themeHelper.ThemeTextView(emailPhoneLabel, TALDANIAThemeHelper.TextStyle.Subtitle);
            themeHelper.ThemeTextView(passwordLabel, TALDANIAThemeHelper.TextStyle.Subtitle);
        }

        private void Bind()
        {
            // Prefilling comes before the text watchers are attached, so these assignments do not
            // reach the watchers; only the user's edits do.
            if (!string.IsNullOrEmpty(account.FirstName))
            {
                firstNameField.Text = account.FirstName;
            }

            if (!string.IsNullOrEmpty(account.LastName))
            {
                lastNameField.Text = account.LastName;
            }

            if (!string.IsNullOrEmpty(account.EmailOrPhone))
            {
                emailPhoneField.Text = account.EmailOrPhone;
            }

            if (!string.IsNullOrEmpty(account.Password))
            {
                passwordField.Text = account.Password;
            }

            firstNameField.AddTextChangedListener(new UI_Helpers.SignInTextWatcher(UI_Helpers.SignInFieldType.FirstName));
            lastNameField.AddTextChangedListener(new UI_Helpers.SignInTextWatcher(UI_Helpers.SignInFieldType.LastName));
            emailPhoneField.AddTextChangedListener(new UI_Helpers.SignInTextWatcher(UI_Helpers.SignInFieldType.EmailOrPhone));
            passwordField.AddTextChangedListener(new UI_Helpers.SignInTextWatcher(UI_Helpers.SignInFieldType.Password));

            // The button follows the view model's stream, observed on the main thread because the
            // callback touches a view.
            DisposeBag.Add(account.CreateAccountActionEnabled
                             .ObserveOn(AndroidSchedulers.MainThread())
                             .Subscribe(enabled => createAccountButton.Enabled = enabled));

			createAccountButton.Click += CreateAccountButton_Click;
            // Putting the handler's removal in the bag means OnDestroyView unhooks it along with
            // the subscriptions.
            DisposeBag.Add(Disposable.Create(() => createAccountButton.Click -= CreateAccountButton_Click));

            sign_in_nav_link.Click += Sign_In_Nav_Link_Click;
            DisposeBag.Add(Disposable.Create(() => sign_in_nav_link.Click -= Sign_In_Nav_Link_Click));
        }

        private void CreateAccountButton_Click(object sender, EventArgs e)
        {
            // Each click adds a new chain to the bag, and Take(1) ends each chain after its first
            // result. ObserveOn comes before Select so the alert, toast and fragment push run on
            // the main thread.
            DisposeBag.Add(account.CreateAccount()
                                  .ObserveOn(AndroidSchedulers.MainThread())
                                  .Select(user =>
                                  {
                                      // A null user means creation failed. Mapping it to true
                                      // treats it like a guest, so the subscriber below does not
                                      // navigate.
                                      if (user == null)
                                      {
                                          new UI_Helpers.SignInErrorAlertBuilder("Account Creation Failed",
                                                                                 "Please check your account information and try again.").Build(Context);
                                          return Observable.Return(true);
                                      }

                                      Toast.MakeText(Context,"Account created",ToastLength.Short).Show();
                                      ((SignInActivity) Context).PushFragment(new SignInFragment(),"SignIn");
                                      // On success the sign-in screen is pushed first, and the
                                      // result then comes from IsGuest. If IsGuest first emits
                                      // false, the subscriber also calls NavigateToHome.
                                      return account.IsGuest();
                                  }).Switch()
                                  .Take(1)
                                  .Catch<bool,Exception>(ex =>
                                  {
                                      // Catch sits after Take, so errors from CreateAccount, from
                                      // the Select body or from IsGuest all land here. An
                                      // ArgumentException shows its own message, and any other
                                      // exception shows the generic text. Returning true means no
                                      // navigation follows.
                                      if(ex is ArgumentException)
                                      { 
                                          new UI_Helpers.SignInErrorAlertBuilder("Account Creation Failed",
                                                                                 ex.Message).Build(Context);
                                      }
                                      else
                                      {
                                          new UI_Helpers.SignInErrorAlertBuilder("Account Creation Failed",
                                                                                 "Please check your account information and try again.").Build(Context);
                                      }
                                      return Observable.Return(true);
                                  })
                                  .Subscribe( guest => {
                                      // True comes from failures or guest accounts; only false
                                      // leads home. The direct cast requires the host to be a
                                      // SignInActivity.
                                      if(!guest){
                                          ((SignInActivity)Context).NavigateToHome();
                                      }
                                  }) );
            

        }


        /// <summary>
        /// Goes back to the sign-in screen without running any account call.
        /// </summary>
        private void Sign_In_Nav_Link_Click(object sender, EventArgs e)
        {
            ((SignInActivity)Context).PushFragment(new SignInFragment(), "SignIn");
        }
    }
}
