// Stands in for the station's backend: the audio files it serves (stories, newscasts, ads, live).
namespace TALDANIA.Api;

/// <summary>
/// Silent constant-bit-rate MP3: MPEG-1 Layer III, 32 kbit/s, 32 kHz, mono. Each frame is
/// 144 bytes (a 4-byte header and zeroed side info and main data, which decodes to silence) and
/// holds 1152 samples, i.e. 36 ms, so the byte length gives the duration at 4000 bytes a second.
/// </summary>
public static class Mp3
{
    public const int FrameBytes = 144;
    public const double FrameSeconds = 1152.0 / 32000.0;
    // sync + MPEG-1 + Layer III + no CRC | bitrate index 1 (32k), sample rate index 2 (32k) | mono
    static readonly byte[] Header = { 0xFF, 0xFB, 0x18, 0xC0 };

    public static byte[] Frames(int count)
    {
        var bytes = new byte[Math.Max(0, count) * FrameBytes];
        for (int i = 0; i < count; i++)
            Header.CopyTo(bytes, i * FrameBytes);
        return bytes;
    }

    public static byte[] Silence(int seconds) => Frames((int)Math.Round(seconds / FrameSeconds));

    /// <summary>An endless live stream: a few seconds at once, then one second's worth each second.</summary>
    public static async Task Stream(HttpContext ctx)
    {
        ctx.Response.ContentType = "audio/mpeg";
        ctx.Response.Headers["icy-name"] = "TALDANIA Live";
        var second = Frames((int)Math.Round(1 / FrameSeconds));
        try
        {
            for (int i = 0; !ctx.RequestAborted.IsCancellationRequested; i++)
            {
                await ctx.Response.Body.WriteAsync(second, ctx.RequestAborted);
                await ctx.Response.Body.FlushAsync(ctx.RequestAborted);
                if (i >= 3) await Task.Delay(1000, ctx.RequestAborted);
            }
        }
        catch (OperationCanceledException) { }
    }
}
