// Stand-in for ExoPlayer: media sources, track selection, audio attributes and Util.
using Android.Content;
using Android.OS;
using Com.Google.Android.Exoplayer2.Extractor;
using Com.Google.Android.Exoplayer2.Upstream;
using Uri = Android.Net.Uri;

namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSource { void ReleaseSource(); }

    // A single media item at a URI, read through the data source the factory creates.
    public class ExtractorMediaSource : Java.Lang.Object, IMediaSource
    {
        public interface IEventListener { void OnLoadError(System.IO.IOException error); }

        public Uri Uri { get; }
        public DefaultDataSourceFactory DataSourceFactory { get; }
        public DefaultExtractorsFactory ExtractorsFactory { get; }
        public Handler EventHandler { get; }
        public IEventListener EventListener { get; }
        public bool Released { get; private set; }

        public ExtractorMediaSource(Uri uri, DefaultDataSourceFactory dataSourceFactory, DefaultExtractorsFactory extractorsFactory,
                                    Handler eventHandler, IEventListener eventListener)
        {
            Uri = uri;
            DataSourceFactory = dataSourceFactory;
            ExtractorsFactory = extractorsFactory;
            EventHandler = eventHandler;
            EventListener = eventListener;
        }

        public void ReleaseSource() { Released = true; }
    }

    public class TrackGroupArray : Java.Lang.Object { }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public class DefaultTrackSelector : Java.Lang.Object { }

    public class TrackSelectionArray : Java.Lang.Object { }
}

namespace Com.Google.Android.Exoplayer2.Audio
{
    public class AudioAttributes : Java.Lang.Object
    {
        public int Usage { get; }
        public int ContentType { get; }

        AudioAttributes(int usage, int contentType) { Usage = usage; ContentType = contentType; }

        public class Builder : Java.Lang.Object
        {
            int usage = 1, contentType;

            public Builder SetUsage(int value) { usage = value; return this; }
            public Builder SetContentType(int value) { contentType = value; return this; }
            public AudioAttributes Build() => new AudioAttributes(usage, contentType);
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public static class Util
    {
        public const string LibraryVersion = "2.6.1";

        /// <summary>
        /// The context is ignored and the app version and Android release are fixed text here.
        /// ExoPlayer instead reads the package's version name and the device's release.
        /// </summary>
        public static string GetUserAgent(Context context, string applicationName) =>
            $"{applicationName}/1.0 (Linux;Android 8.1.0) ExoPlayerLib/{LibraryVersion}";
    }
}
