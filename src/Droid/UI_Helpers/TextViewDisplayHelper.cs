/*
 * Puts a string into a TextView, or hides the view when the string is null or empty; a null
 * TextView is logged and skipped.
 */
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TALDANIA.Droid.UI_Helpers
{
    public class TextViewDisplayHelper
    {
        public TextViewDisplayHelper()
        {
        }

        /// <summary>
        /// Missing data sets the view to Gone. Setting text leaves visibility untouched, so a view
        /// hidden by an earlier call stays hidden.
        /// </summary>
        public static void BindStringToTextView(TextView textView, string data)
        {
            if (textView == null)
            {
                Log.Info("TextViewDisplayHelper", "Textview was null");
                return;
            }

            if (!string.IsNullOrEmpty(data))
            {
                textView.Text = data;
            }
            else
            {
                SafeViewManipulator.SetViewsGone(textView); 
            }
        }

        /// <summary>
        /// Works like the first overload, except that empty data applies the caller's state;
        /// Invisible, for example, keeps the view's layout space.
        /// </summary>
        public static void BindStringToTextView(TextView textView, string data, ViewStates state)
        {
            if (textView == null)
            {
                Log.Info("TextViewDisplayHelper", "Textview was null");
                return;
            }

            if (!string.IsNullOrEmpty(data))
            {
                textView.Text = data;
            }
            else
            {
                textView.Visibility = state;
            }
        }

    }
}
