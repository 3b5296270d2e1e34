// Stand-in for ExoPlayer: the default data source (http(s) through HttpClient, or a local file) and the MP3 reader.
using System;
using System.IO;
using System.Net.Http;
using Android.Content;

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public interface IDataSource
    {
        // Opens the URI and returns its byte length, or C.LengthUnset when it has none.
        long Open(string uri);
        int Read(byte[] buffer, int offset, int count);
        void Close();
    }

    public class DefaultDataSourceFactory : Java.Lang.Object
    {
        public Context Context { get; }
        public string UserAgent { get; }

        public DefaultDataSourceFactory(Context context, string userAgent)
        {
            Context = context;
            UserAgent = userAgent;
        }

        public IDataSource CreateDataSource() => new DefaultDataSource(UserAgent);
    }

    // Reads http(s) URLs with HttpClient over the phone's network (HttpClient.DefaultProxy applies), and
    // file:// URIs or plain paths from disk.
    public class DefaultDataSource : Java.Lang.Object, IDataSource
    {
        readonly string userAgent;
        HttpClient client;
        HttpResponseMessage response;
        Stream stream;

        public DefaultDataSource(string userAgent) { this.userAgent = userAgent; }

        public long Open(string uri)
        {
            if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                client = new HttpClient(new global::Android.App.Platform.HttpHandler()) { Timeout = TimeSpan.FromSeconds(8) };
                // The proxy stands in for the network and serves plain http only (no CONNECT), so
                // an https request goes to it as http.
                var proxy = HttpClient.DefaultProxy;
                if (uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase) && proxy != null && !proxy.IsBypassed(new System.Uri(uri)))
                    uri = "http://" + uri.Substring("https://".Length);
                var request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                response = client.Send(request, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                    throw new IOException($"Response code: {(int)response.StatusCode}");
                stream = response.Content.ReadAsStream();
                return response.Content.Headers.ContentLength ?? C.LengthUnset;
            }
            var path = uri.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new System.Uri(uri).LocalPath : uri;
            var file = File.OpenRead(path);
            stream = file;
            return file.Length;
        }

        public int Read(byte[] buffer, int offset, int count) => stream.Read(buffer, offset, count);

        public void Close()
        {
            stream?.Dispose();
            response?.Dispose();
            client?.Dispose();
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Extractor
{
    public class DefaultExtractorsFactory : Java.Lang.Object { }

    public class UnrecognizedInputFormatException : IOException
    {
        public UnrecognizedInputFormatException(string message) : base(message) { }
    }

    // Finds the first MPEG audio frame after any ID3v2 tags and derives the duration as for a
    // constant bit rate: (bytes from that frame to the end) * 8 / bit rate.
    public static class Mp3Extractor
    {
        static readonly int[] V1L1 = { 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 };
        static readonly int[] V1L2 = { 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 };
        static readonly int[] V1L3 = { 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] V2L1 = { 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 };
        static readonly int[] V2L23 = { 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        const int SearchBytes = 128 * 1024;

        // Returns the duration in ms, or C.TimeUnset when the length is unknown (an endless stream).
        public static long DurationMs(Upstream.IDataSource source, long length)
        {
            long position = 0;
            var buffer = new byte[SearchBytes];
            var count = ReadFully(source, buffer, 0, 10);
            while (count == 10 && buffer[0] == 'I' && buffer[1] == 'D' && buffer[2] == '3')
            {
                long size = (buffer[6] & 0x7f) << 21 | (buffer[7] & 0x7f) << 14 | (buffer[8] & 0x7f) << 7 | (buffer[9] & 0x7f);
                if ((buffer[5] & 0x10) != 0) size += 10;
                Skip(source, size);
                position += 10 + size;
                count = ReadFully(source, buffer, 0, 10);
            }
            // Scans what has arrived for a frame header, reading more only while none is found.
            var scanned = 0;
            while (true)
            {
                for (; scanned + 3 <= count; scanned++)
                {
                    var kbps = Bitrate(buffer[scanned], buffer[scanned + 1], buffer[scanned + 2]);
                    if (kbps <= 0) continue;
                    if (length == C.LengthUnset) return C.TimeUnset;
                    return (length - position - scanned) * 8 / kbps;
                }
                var n = count < SearchBytes ? source.Read(buffer, count, SearchBytes - count) : 0;
                if (n <= 0) break;
                count += n;
            }
            throw new UnrecognizedInputFormatException("None of the available extractors could read the stream.");
        }

        // The bit rate in kbit/s of an MPEG audio frame header starting with these bytes, or 0.
        static int Bitrate(byte b0, byte b1, byte b2)
        {
            if (b0 != 0xFF || (b1 & 0xE0) != 0xE0) return 0;
            int version = (b1 >> 3) & 3, layer = (b1 >> 1) & 3, index = b2 >> 4, rate = (b2 >> 2) & 3;
            if (version == 1 || layer == 0 || index == 0 || index == 15 || rate == 3) return 0;
            var table = version == 3 ? (layer == 3 ? V1L1 : layer == 2 ? V1L2 : V1L3) : (layer == 3 ? V2L1 : V2L23);
            return table[index - 1];
        }

        static int ReadFully(Upstream.IDataSource source, byte[] buffer, int offset, int count)
        {
            var total = 0;
            while (total < count)
            {
                var n = source.Read(buffer, offset + total, count - total);
                if (n <= 0) break;
                total += n;
            }
            return total;
        }

        static void Skip(Upstream.IDataSource source, long count)
        {
            var scratch = new byte[8192];
            while (count > 0)
            {
                var n = source.Read(scratch, 0, (int)Math.Min(scratch.Length, count));
                if (n <= 0) throw new EndOfStreamException();
                count -= n;
            }
        }
    }
}
