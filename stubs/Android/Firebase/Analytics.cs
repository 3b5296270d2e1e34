// Stand-in for Firebase Analytics: records the events, user id and user properties logged (readable by tests).
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        // Every event logged, in order: its name and its parameters as Bundle.ToString() gave them.
        public static readonly List<(string Name, string Parameters)> Logged = new List<(string, string)>();
        public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();
        public static string UserId { get; private set; }

        static FirebaseAnalytics instance;

        public static FirebaseAnalytics GetInstance(Context context)
        {
            lock (Logged) return instance ??= new FirebaseAnalytics();
        }

        /// <summary>
        /// Names and parameters are stored as given, with no check of their length or characters.
        /// Firebase does not log events whose names break its naming rules.
        /// </summary>
        public void LogEvent(string name, Bundle parameters)
        {
            lock (Logged) Logged.Add((name, parameters?.ToString()));
        }

        public void SetUserId(string id)
        {
            lock (Logged) UserId = id;
        }

        public void SetUserProperty(string name, string value)
        {
            lock (Logged)
            {
                if (value == null) UserProperties.Remove(name);
                else UserProperties[name] = value;
            }
        }

        public static class Param
        {
            public const string ItemCategory = "item_category";
            public const string ItemId = "item_id";
            public const string ItemName = "item_name";
        }

        public static class Event
        {
            public const string Login = "login";
            public const string SelectContent = "select_content";
            public const string Share = "share";
            public const string SignUp = "sign_up";
            public const string ViewItem = "view_item";
            public const string ViewItemList = "view_item_list";
        }
    }
}
