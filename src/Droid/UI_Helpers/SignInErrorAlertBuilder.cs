/*
 * Shows a one-button alert dialog for sign-in errors, with a caller-supplied title and either the
 * default or a custom message.
 */
using Android.Content;
using Android.Support.V7.App;

namespace TALDANIA.Droid.UI_Helpers
{
    public class SignInErrorAlertBuilder
    {
        private string title;
        private string message;

        public SignInErrorAlertBuilder(string title, string message = "Please check your account information and try again.")
        {
            this.title = title;
            this.message = message;
        }

        /// <summary>
        /// Creates and immediately shows the dialog. The Ok handler is empty, so the button only
        /// does its default dismissal.
        /// </summary>
        public  void Build(Context context)
        {
            var builder = new AlertDialog.Builder(context);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetPositiveButton("Ok", (sender, e) => { });
            var dialog = builder.Create();
            dialog.Show();
        }
    }
}
