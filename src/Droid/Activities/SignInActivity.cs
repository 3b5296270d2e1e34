/*
 * Hosts the sign-in and create-account screens as fragments in a single content frame. OnCreate
 * reads a string extra from the launching intent: "SignIn" shows SignInFragment, "CreateAccount"
 * or a missing or empty extra shows CreateAccountFragment. PushFragment swaps the frame's content,
 * and NavigateToHome leaves for the home screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using TALDANIA.ViewModel;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.Droid.Fragments.SignInFragments;
using Android.Support.V7.App;
using Android.Support.V4.App;
using System.Reactive.Linq;
using Rx.Xamarin.Android.Core;

namespace TALDANIA.Droid.Activities
{
	[Activity (Label = "SignInActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class SignInActivity : AppCompatActivity
    {

        /// <summary>
        /// Set in OnCreate before the first PushFragment call; PushFragment does nothing while it
        /// is null.
        /// </summary>
        private Android.Support.V4.App.FragmentManager fragmentManager;
        /// <summary>
        /// Intent extra key whose value is one of the two prompt constants below.
        /// </summary>
        public const string SignInStringExtraTag = "SignInExtra";
        public const string PromptSignIn = "SignIn";
        public const string PromptCreateAccount = "CreateAccount";

        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.ActivitySignIn); 

            // Present the sign-in activity with a fragment
            fragmentManager = SupportFragmentManager;

            string extra = this.Intent.GetStringExtra(SignInStringExtraTag);

            if (!string.IsNullOrEmpty(extra))
            {
                if (extra.Equals(PromptSignIn))
                {
                    PushFragment(new SignInFragment());
                    return;
                }
                else if (extra.Equals(PromptCreateAccount))
                {
                    PushFragment(new CreateAccountFragment());
                    return;
                }
            }
            else
            {
                // With no extra, account creation is the default screen.
                PushFragment(new CreateAccountFragment());
            }
        }

		/// <summary>
		/// Replaces whatever fills frame_content with the given fragment; a null fragment is
		/// ignored.
		/// </summary>
		public void PushFragment(Android.Support.V4.App.Fragment fragment, string label = null)
		{
				if(fragment == null)
						return;

				if (fragmentManager != null)
				{
						var transaction = fragmentManager.BeginTransaction();
						if (transaction != null)
						{
								transaction.Replace(Resource.Id.frame_content, fragment);

								// A label puts the transaction on the back stack, so Back returns
								// to the previous fragment; without one, the top back-stack entry
								// is popped instead.
								if(label != null)
                            	{
                                	transaction.AddToBackStack(label);
								}
                            	else
                            	{
                                	fragmentManager.PopBackStack(null, 0);
                            	}
						
								// Commits even after the activity state has been saved, at the
								// cost of the change possibly being lost if that state is
								// restored.
								transaction.CommitAllowingStateLoss();
						}
				}
		}

        public void NavigateToHome()
        {
            // Launch the main activity
            Intent intent = new Intent(this.ApplicationContext, typeof(HomeContentActivity));
            StartActivity(intent);
            // Finish removes sign-in from the back stack once home is launched.
            Finish();
            
        }
    }
}
