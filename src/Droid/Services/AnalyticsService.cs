/*
 * Sends app analytics events to Firebase Analytics on Android. Init(Context) must run before any
 * other call, because it caches the FirebaseAnalytics instance that every method uses, and the
 * parameterless Init leaves that field unset. Each Track method builds a Bundle of standard
 * Firebase parameters and passes every string value through SanitizedValue. It then hands the
 * Bundle to LogEvent, which writes it to the Android log under the event name and forwards it to
 * Firebase.
 */
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Analytics;

namespace TALDANIA.Droid.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        private Context context;
        private Firebase.Analytics.FirebaseAnalytics analytics;

        public AnalyticsService()
        {
        }

        public void Init()
        {
        }

        public void Init(Context context) {
            this.context = context;
            // The instance is kept in this field, and every later call reads it from here.
            analytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(context);
        }

        public void SetUserId(string id)
        {
            analytics.SetUserId (id);
        }

        public void SetUserProperty(string key, string value)
        {
            analytics.SetUserProperty (key, value);
        }

        public void TrackContentSelected(AnalyticsContentType type, string id)
        {
            Bundle bundle = new Bundle ();
            // The category is the enum member's name after sanitizing, so a member whose name is
            // already alphanumeric and at most 40 characters long is sent unchanged.
            bundle.PutString (FirebaseAnalytics.Param.ItemCategory, SanitizedValue (type.ToString ()));
            bundle.PutString (FirebaseAnalytics.Param.ItemId, SanitizedValue (id));
            LogEvent (FirebaseAnalytics.Event.SelectContent, bundle);
        }

        public void TrackLogin()
        {
            // Login and sign-up carry no parameters, so an empty Bundle is sent.
            LogEvent (FirebaseAnalytics.Event.Login, new Bundle ());
        }

        public void TrackShare(AnalyticsContentType type, string id)
        {
            Bundle bundle = new Bundle ();
            bundle.PutString(FirebaseAnalytics.Param.ItemCategory, SanitizedValue(type.ToString()));
            bundle.PutString(FirebaseAnalytics.Param.ItemId, SanitizedValue(id));
            LogEvent(FirebaseAnalytics.Event.Share, bundle);
        }

        public void TrackSignUp()
        {
            LogEvent (FirebaseAnalytics.Event.SignUp, new Bundle ());
        }

        public void TrackViewItem(AnalyticsContentType type, string id, string name)
        {
            Bundle bundle = new Bundle ();
            bundle.PutString(FirebaseAnalytics.Param.ItemCategory, SanitizedValue(type.ToString()));
            bundle.PutString(FirebaseAnalytics.Param.ItemId, SanitizedValue(id));
            bundle.PutString(FirebaseAnalytics.Param.ItemName, SanitizedValue(name));
            LogEvent (FirebaseAnalytics.Event.ViewItem, bundle);
        }

        public void TrackViewList(AnalyticsContentType type)
        {
            Bundle bundle = new Bundle ();
            bundle.PutString(FirebaseAnalytics.Param.ItemCategory, SanitizedValue(type.ToString()));
            LogEvent(FirebaseAnalytics.Event.ViewItemList, bundle);
        }

        /// <summary>
        /// Removes every character that is not an ASCII letter or digit, then keeps at most the
        /// first 40 characters. For example, "Hello, World-2!" becomes "HelloWorld2". A null id or
        /// name reaches Regex.Replace, which throws ArgumentNullException.
        /// </summary>
        private string SanitizedValue(string value)
        {
            string sanitizedValue = Regex.Replace (value, @"[^A-Za-z0-9]+", "");
            if (sanitizedValue.Length > 40) {
                sanitizedValue = sanitizedValue.Substring (0, 40);
            }
            return sanitizedValue;
        }

        private void LogEvent(string name, Bundle bundle)
        {
            // The event name doubles as the log tag, so log entries can be filtered by event.
            Android.Util.Log.Info (name, bundle.ToString ());
            analytics.LogEvent (name, bundle);
        }
    }
}
