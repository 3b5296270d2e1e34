// Stand-in for the phone's push channel: the device delivers Firebase messages and issues instance-id tokens.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Firebase.Iid;
using Firebase.Messaging;

namespace Emulator
{
    public partial class Device
    {
        /// <summary>Delivers a push message with the data the station sends ({"default": text, "story_id": id;
        /// no story_id when storyId is null or empty}) to the app's messaging service, then pumps.</summary>
        public void Push(string storyId, string text)
        {
            var data = new Dictionary<string, string> { ["default"] = text };
            if (!string.IsNullOrEmpty(storyId)) data["story_id"] = storyId;
            Push(new RemoteMessage(data));
        }

        /// <summary>Delivers any data message to the app's service whose [IntentFilter] has the messaging event, then pumps.</summary>
        public void Push(RemoteMessage message)
        {
            Mark();
            Pump();
            var intent = new Intent(FirebaseMessagingService.MessagingEvent);
            intent.PutExtra(FirebaseMessagingService.ExtraMessage, message);
            StartAppService(intent);
            Pump();
        }

        /// <summary>Issues a new instance-id token, has the app's service whose [IntentFilter] has the instance-id
        /// event run OnTokenRefresh, pumps, and returns the token.</summary>
        public string IssueToken()
        {
            Pump();
            var token = FirebaseInstanceId.Instance.IssueToken();
            StartAppService(new Intent(FirebaseInstanceIdService.InstanceIdEvent));
            Pump();
            return token;
        }

        /// <summary>As a phone's push service does, gives the app its first token once the phone has network.</summary>
        void IssueFirstToken()
        {
            if (FirebaseInstanceId.Instance.Token == null && Platform.CurrentNetwork != Platform.Network.None)
                IssueToken();
        }

        static void StartAppService(Intent intent)
        {
            if (Platform.Application.StartService(intent) == null)
                throw new DeviceException("The app has no service with an intent filter for " + intent.Action);
        }
    }
}
