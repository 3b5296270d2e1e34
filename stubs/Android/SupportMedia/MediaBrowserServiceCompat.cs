// Stand-in for Android Support v4 media: MediaBrowserServiceCompat, MediaMetadataCompat, MediaDescriptionCompat and the media notification style.
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Media.Session;

namespace Android.Support.V4.Media
{
    public abstract class MediaBrowserServiceCompat : Service
    {
        public const string ServiceInterface = "android.media.browse.MediaBrowserService";

        // The session browser clients and the notification's media style connect to.
        public MediaSessionCompat.Token SessionToken { get; set; }

        public abstract BrowserRoot OnGetRoot(string clientPackageName, int clientUid, Bundle rootHints);

        public abstract void OnLoadChildren(string parentId, Result result);

        public class BrowserRoot : Java.Lang.Object
        {
            public string RootId { get; }
            public Bundle Extras { get; }

            public BrowserRoot(string rootId, Bundle extras) { RootId = rootId; Extras = extras; }
        }

        // Receives the children a browser client asked for.
        public class Result : Java.Lang.Object
        {
            public bool IsDone { get; private set; }
            public Java.Lang.Object Value { get; private set; }

            /// <summary>
            /// Each call simply overwrites the value, while the support library throws when a
            /// result is sent a second time.
            /// </summary>
            public void SendResult(Java.Lang.Object result)
            {
                Value = result;
                IsDone = true;
            }
        }
    }

    public class MediaMetadataCompat : Java.Lang.Object
    {
        public const string MetadataKeyTitle = "android.media.metadata.TITLE";
        public const string MetadataKeyArtist = "android.media.metadata.ARTIST";
        public const string MetadataKeyComposer = "android.media.metadata.COMPOSER";
        public const string MetadataKeyDuration = "android.media.metadata.DURATION";
        public const string MetadataKeyArt = "android.media.metadata.ART";
        public const string MetadataKeyAlbumArt = "android.media.metadata.ALBUM_ART";

        // Texts a description takes its title, subtitle and description from, in this order
        // (title, artist, album, album artist, writer, author, composer), skipping empty ones.
        static readonly string[] TextOrder =
        {
            MetadataKeyTitle, MetadataKeyArtist, "android.media.metadata.ALBUM", "android.media.metadata.ALBUM_ARTIST",
            "android.media.metadata.WRITER", "android.media.metadata.AUTHOR", MetadataKeyComposer,
        };

        readonly Dictionary<string, object> values;

        MediaMetadataCompat(Dictionary<string, object> values) { this.values = values; }

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public long GetLong(string key) => values.TryGetValue(key, out var v) && v is long l ? l : 0;

        public Bitmap GetBitmap(string key) => values.TryGetValue(key, out var v) ? v as Bitmap : null;

        public MediaDescriptionCompat Description
        {
            get
            {
                // The display title, subtitle, description and icon keys are never consulted here,
                // while the support library uses them first whenever they are set.
                var texts = new List<string>();
                foreach (var key in TextOrder)
                    if (texts.Count < 3 && !string.IsNullOrEmpty(GetString(key))) texts.Add(GetString(key));
                while (texts.Count < 3) texts.Add(null);
                return new MediaDescriptionCompat(texts[0], texts[1], texts[2], GetBitmap(MetadataKeyArt) ?? GetBitmap(MetadataKeyAlbumArt));
            }
        }

        // Keeps what is put; Build() takes a copy, so the builder can be changed and built again.
        public class Builder : Java.Lang.Object
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            /// <summary>
            /// Keys are not checked against their known types, while the support library throws
            /// when, for example, a duration key is given a string.
            /// </summary>
            public Builder PutString(string key, string value) { values[key] = value; return this; }
            public Builder PutLong(string key, long value) { values[key] = value; return this; }
            public Builder PutBitmap(string key, Bitmap value) { values[key] = value; return this; }
            public MediaMetadataCompat Build() => new MediaMetadataCompat(new Dictionary<string, object>(values));
        }
    }

    public class MediaDescriptionCompat : Java.Lang.Object
    {
        public string Title { get; }
        public string Subtitle { get; }
        public string Description { get; }
        public Bitmap IconBitmap { get; }

        public MediaDescriptionCompat(string title, string subtitle, string description, Bitmap iconBitmap)
        {
            Title = title;
            Subtitle = subtitle;
            Description = description;
            IconBitmap = iconBitmap;
        }
    }
}

namespace Android.Support.V4.Media.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        // Keeps the compact-view actions, the session and the cancel button set on it.
        public class MediaStyle : global::Android.Support.V4.App.NotificationCompat.Style
        {
            public int[] ActionsInCompactView { get; private set; } = new int[0];
            public MediaSessionCompat.Token MediaSession { get; private set; }
            public bool ShowCancelButton { get; private set; }
            public PendingIntent CancelButtonIntent { get; private set; }

            public MediaStyle SetShowActionsInCompactView(params int[] actions) { ActionsInCompactView = actions; return this; }
            public MediaStyle SetMediaSession(MediaSessionCompat.Token token) { MediaSession = token; return this; }
            public MediaStyle SetShowCancelButton(bool show) { ShowCancelButton = show; return this; }
            public MediaStyle SetCancelButtonIntent(PendingIntent intent) { CancelButtonIntent = intent; return this; }
        }
    }
}
