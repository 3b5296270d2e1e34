// Stand-in for Firebase Cloud Messaging and Instance ID: the services the app subclasses, the message and the token.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    // A data message as delivered to the app.
    public class RemoteMessage : Java.Lang.Object, IParcelable
    {
        public IDictionary<string, string> Data { get; }

        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = new Dictionary<string, string>(data);
        }
    }

    // Started with the action MessagingEvent and the message in ExtraMessage, it hands the message to OnMessageReceived.
    public class FirebaseMessagingService : Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        public const string ExtraMessage = "firebase.messaging.message";

        public virtual void OnMessageReceived(RemoteMessage message) { }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var result = base.OnStartCommand(intent, flags, startId);
            if (intent?.Action == MessagingEvent && intent.GetParcelableExtra(ExtraMessage) is RemoteMessage message)
                OnMessageReceived(message);
            return result;
        }

        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        // The current instance-id token: null until one is issued.
        public string Token { get; private set; }

        // Issues a new random token (what the device does; see Emulator.Device.IssueToken).
        public string IssueToken()
        {
            var bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(24);
            return Token = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');
        }
    }

    // Started with the action InstanceIdEvent, it calls OnTokenRefresh.
    public class FirebaseInstanceIdService : Service
    {
        public const string InstanceIdEvent = "com.google.firebase.INSTANCE_ID_EVENT";

        public virtual void OnTokenRefresh() { }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var result = base.OnStartCommand(intent, flags, startId);
            if (intent?.Action == InstanceIdEvent) OnTokenRefresh();
            return result;
        }

        public override IBinder OnBind(Intent intent) => null;
    }
}
