/*
 * Turns each incoming Firebase data message into a local notification that opens
 * HomeContentActivity, and forwards refreshed Firebase instance tokens to the app's DeviceService.
 * The notification text comes from the message data, and an optional story id travels in the
 * launch intent.
 */
using System;

using Android.App;
using Android.Content;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;

using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace TALDANIA.Droid.Services.PushNotifications
{
    [Service(Label = "MessagingService")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MessagingService : FirebaseMessagingService
    {
        // A static counter shared by all instances in the process, starting at 10. Each message
        // takes the next value as both notification id and PendingIntent request code, so
        // notifications don't replace each other and each keeps its own extras.
        protected static int NextId = 10;

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            // build and send notification

            var notificationBuilder = new NotificationCompat.Builder(ApplicationContext);
            notificationBuilder.SetContentTitle(GetString(Resource.String.app_name));
            notificationBuilder.SetSmallIcon(Resource.Drawable.ixsatro_notification_logo_white)
                .SetColor(ContextCompat.GetColor(ApplicationContext, Resource.Color.notification_color));

            // The text is taken from "default" when present, otherwise from "message". If neither
            // key exists, the notification has no text.
            if (message.Data.ContainsKey("default"))
            {
                var text = message.Data["default"];
                notificationBuilder.SetContentText(text);
            }
            else
            {
                message.Data.TryGetValue("message", out var text);
                notificationBuilder.SetContentText(text);
            }

            var currID = NextId++;
            var intent = new Intent(ApplicationContext, typeof(HomeContentActivity));
            // The story id goes into ExtraText and the notification id into ExtraIndex; messages
            // without a story id open the activity with no extras.
            if (message.Data.ContainsKey("story_id"))
            {
                intent.PutExtra(Intent.ExtraText, message.Data["story_id"]);
                intent.PutExtra(Intent.ExtraIndex, currID);
            }

            var pending = PendingIntent.GetActivity(ApplicationContext, currID, intent, PendingIntentFlags.UpdateCurrent);
            notificationBuilder.SetContentIntent(pending);

            var notificationManager = NotificationManagerCompat.From(this);
            notificationManager.Notify(currID, notificationBuilder.Build());
        }
    }

    [Service(Label = "InstanceIdService")]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class InstanceIdService : FirebaseInstanceIdService
    {
        // Runs when Firebase issues a new token. The current token is read and handed to the
        // shared DeviceService, cast to the concrete type to reach SetToken.
        public override void OnTokenRefresh()
        {
            base.OnTokenRefresh();

            // Get updated InstanceID token.
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            var deviceService = ViewModelLocator.SharedInstance.DeviceService as DeviceService;
            deviceService.SetToken(refreshedToken);
        }
    }
}
