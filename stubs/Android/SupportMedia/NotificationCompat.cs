// Stand-in for Android Support v4: NotificationCompat (Builder, Action, Style) and NotificationManagerCompat.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int VisibilityPrivate = 0;
        public const int VisibilityPublic = 1;

        // Keeps every value set; Build() fills an Android.App.Notification from them.
        public class Builder : Java.Lang.Object
        {
            public Context Context { get; }
            public string ChannelId { get; }
            public string ContentTitle { get; private set; }
            public string ContentText { get; private set; }
            public string SubText { get; private set; }
            public int SmallIcon { get; private set; }
            public int Argb { get; private set; }
            public PendingIntent ContentIntent { get; private set; }
            public PendingIntent DeleteIntent { get; private set; }
            public Bitmap LargeIcon { get; private set; }
            public int Visibility { get; private set; }
            public long[] Vibrate { get; private set; }
            public bool Ongoing { get; private set; }
            public Style Style { get; private set; }
            public IList<Action> MActions { get; } = new List<Action>();

            public Builder(Context context) : this(context, null) { }

            public Builder(Context context, string channelId)
            {
                Context = context;
                ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { ContentTitle = title; return this; }
            public Builder SetContentText(string text) { ContentText = text; return this; }
            public Builder SetSubText(string text) { SubText = text; return this; }
            public Builder SetSmallIcon(int icon) { SmallIcon = icon; return this; }
            public Builder SetColor(int argb) { Argb = argb; return this; }
            public Builder SetContentIntent(PendingIntent intent) { ContentIntent = intent; return this; }
            public Builder SetDeleteIntent(PendingIntent intent) { DeleteIntent = intent; return this; }
            public Builder SetLargeIcon(Bitmap icon) { LargeIcon = icon; return this; }
            public Builder SetVisibility(int visibility) { Visibility = visibility; return this; }
            public Builder SetVibrate(long[] pattern) { Vibrate = pattern; return this; }
            public Builder SetOngoing(bool ongoing) { Ongoing = ongoing; return this; }
            public Builder SetStyle(Style style) { Style = style; return this; }
            public Builder AddAction(Action action) { MActions.Add(action); return this; }

            public Notification Build()
            {
                var notification = new Notification
                {
                    ChannelId = ChannelId,
                    Title = ContentTitle,
                    Text = ContentText,
                    SubText = SubText,
                    SmallIcon = SmallIcon,
                    ContentIntent = ContentIntent,
                    DeleteIntent = DeleteIntent,
                    Ongoing = Ongoing,
                };
                notification.Actions.AddRange(MActions.Select(a => (a.Icon, a.Title, a.ActionIntent)));
                return notification;
            }
        }

        public class Action : Java.Lang.Object
        {
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }

            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }
        }

        public abstract class Style : Java.Lang.Object { }
    }

    // Posts and cancels notifications on the device's screen.
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public Context Context { get; }

        NotificationManagerCompat(Context context) { Context = context; }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);

        public void Notify(int id, Notification notification) => Platform.Notify(id, notification);

        public void Cancel(int id) => Platform.CancelNotification(id);

        public void CancelAll() => Platform.CancelAllNotifications();
    }
}
