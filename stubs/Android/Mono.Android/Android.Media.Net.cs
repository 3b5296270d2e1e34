// Stand-in for Mono.Android: Android.Media (AudioManager) and Android.Net (Uri, ConnectivityManager).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Android.Media
{
    public enum AudioFocusRequest { Failed = 0, Granted = 1, Delayed = 2 }
    public enum AudioFocus { None = 0, Gain = 1, GainTransient = 2, GainTransientMayDuck = 3, Loss = -1, LossTransient = -2, LossTransientCanDuck = -3 }
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
    public enum AudioUsageKind { Unknown = 0, Media = 1 }
    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2 }

    /// <summary>Audio focus is always granted.</summary>
    public class AudioManager : Java.Lang.Object
    {
        public const string ActionAudioBecomingNoisy = "android.media.AUDIO_BECOMING_NOISY";

        internal static readonly AudioManager Instance = new AudioManager();

        public IOnAudioFocusChangeListener FocusHolder { get; private set; }

        /// <summary>
        /// Focus is always granted, and the stream and duration hint are ignored. Unlike Android,
        /// the previous holder is replaced without its listener being told it lost focus.
        /// </summary>
        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint)
        {
            FocusHolder = l;
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l)
        {
            if (FocusHolder == l) FocusHolder = null;
            return AudioFocusRequest.Granted;
        }

        public interface IOnAudioFocusChangeListener
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text, string scheme, string host, string path, string query, string fragment, string ssp)
        {
            this.text = text; Scheme = scheme; Host = host; Path = path; Query = query; Fragment = fragment; SchemeSpecificPart = ssp;
        }

        public string Scheme { get; }
        public string Host { get; }
        public string Path { get; }
        public string Query { get; }
        public string Fragment { get; }
        public string SchemeSpecificPart { get; }
        public IList<string> PathSegments => (Path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();

        public static Uri Parse(string uriString)
        {
            // A null string is parsed as empty here, while Android throws a NullPointerException.
            // Path and Query keep their percent escapes, whereas Android's accessors return
            // decoded text.
            var s = uriString ?? "";
            string scheme = null, rest = s, fragment = null, query = null, host = null, path;
            var hash = rest.IndexOf('#');
            if (hash >= 0) { fragment = rest.Substring(hash + 1); rest = rest.Substring(0, hash); }
            var colon = rest.IndexOf(':');
            var slash = rest.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash)) { scheme = rest.Substring(0, colon); rest = rest.Substring(colon + 1); }
            var ssp = rest;
            var q = rest.IndexOf('?');
            if (q >= 0) { query = rest.Substring(q + 1); rest = rest.Substring(0, q); }
            if (rest.StartsWith("//"))
            {
                rest = rest.Substring(2);
                var end = rest.IndexOf('/');
                host = end < 0 ? rest : rest.Substring(0, end);
                rest = end < 0 ? "" : rest.Substring(end);
                var at = host.LastIndexOf('@'); if (at >= 0) host = host.Substring(at + 1);
                var port = host.LastIndexOf(':'); if (port >= 0) host = host.Substring(0, port);
            }
            path = rest;
            return new Uri(s, scheme, host, path, query, fragment, ssp);
        }

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            // The parts are joined as given, with no encoding. Android encodes them, so a space in
            // ssp would become %20 there.
            var text = scheme + ":" + ssp + (fragment != null ? "#" + fragment : "");
            return new Uri(text, scheme, null, null, null, fragment, ssp);
        }

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, Ethernet = 9 }

    public class NetworkInfo : Java.Lang.Object
    {
        public NetworkInfo(ConnectivityType type) { Type = type; }
        /// <summary>
        /// Every network reports itself as connected.
        /// </summary>
        public bool IsConnected => true;
        public ConnectivityType Type { get; }
    }

    /// <summary>Answers from the device's network (Platform.CurrentNetwork).</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        internal static readonly ConnectivityManager Instance = new ConnectivityManager();

        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                switch (Platform.CurrentNetwork)
                {
                    case Platform.Network.Wifi: return new NetworkInfo(ConnectivityType.Wifi);
                    case Platform.Network.Cell: return new NetworkInfo(ConnectivityType.Mobile);
                    default: return null;
                }
            }
        }
    }
}
