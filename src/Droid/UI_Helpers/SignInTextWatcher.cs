/*
 * Copies the text of a sign-in field into the account view model after every edit. The field type
 * given to the constructor chooses which property receives the text.
 */
using Android.Text;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.UI_Helpers
{
    public class SignInTextWatcher : Java.Lang.Object, ITextWatcher
    {
        private SignInFieldType type;
        /// <summary>
        /// Taken from ViewModelLocator.SharedInstance when the watcher is created and kept for the
        /// watcher's lifetime.
        /// </summary>
        private AccountViewModel account = ViewModelLocator.SharedInstance.Account;
        

        public SignInTextWatcher(SignInFieldType type)
        {
            this.type = type;
        }

        public void AfterTextChanged(IEditable s)
        {
            // The full text is copied on each change, not just the part that changed. Field types
            // not listed here are ignored.
            switch (type)
            {
                case SignInFieldType.FirstName:
                    account.FirstName = s.ToString();
                    break;
                case SignInFieldType.LastName:
                    account.LastName = s.ToString();
                    break;
                case SignInFieldType.EmailOrPhone:
                    account.EmailOrPhone = s.ToString();
                    break;
                case SignInFieldType.Password:
                    account.Password = s.ToString();
                    break;
            }
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
        }
    }
}
