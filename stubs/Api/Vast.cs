// Stands in for the station's ad server: the VAST 2.0 document answered to /ondemand/ars.
using System.Text;

namespace TALDANIA.Api;

/// <summary>
/// Builds the VAST the app's Ad.FromXml reads: no default namespace, an AdTitle, a Linear with an
/// HH:MM:SS Duration, its MediaFile and five tracking URLs (start, quartiles, complete), and a
/// 300x250 Companion with its image, creativeView tracking and click-through. Every tracking URL
/// carries the impression id and points back at the stand-in.
/// </summary>
public static class Vast
{
    public const string Empty = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<VAST version=\"2.0\"/>\n";

    static string Cdata(string text) => "<![CDATA[" + text + "]]>";

    public static string Document(string b, AdData ad, int impression)
    {
        string Track(string ev) => Cdata($"{b}ondemand/track?imp={impression}&ev={ev}");
        var duration = TimeSpan.FromSeconds(ad.DurationSeconds).ToString(@"hh\:mm\:ss");
        var xml = new StringBuilder()
            .Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<VAST version=\"2.0\">\n")
            .Append($"  <Ad id=\"ad-{ad.Id}\">\n    <InLine>\n      <AdSystem>TALDANIA stand-in</AdSystem>\n")
            .Append($"      <AdTitle>{System.Security.SecurityElement.Escape(ad.Title)}</AdTitle>\n")
            .Append($"      <Impression>{Track("impression")}</Impression>\n      <Creatives>\n")
            .Append($"        <Creative sequence=\"1\">\n          <Linear>\n            <Duration>{duration}</Duration>\n")
            .Append("            <TrackingEvents>\n");
        foreach (var ev in new[] { "start", "firstQuartile", "midpoint", "thirdQuartile", "complete" })
            xml.Append($"              <Tracking event=\"{ev}\">{Track(ev)}</Tracking>\n");
        return xml.Append("            </TrackingEvents>\n            <MediaFiles>\n")
            .Append($"              <MediaFile delivery=\"progressive\" type=\"audio/mpeg\" bitrate=\"32\">{Cdata($"{b}audio/ad-{ad.Id}.mp3")}</MediaFile>\n")
            .Append("            </MediaFiles>\n          </Linear>\n        </Creative>\n")
            .Append("        <Creative sequence=\"1\">\n          <CompanionAds>\n            <Companion width=\"300\" height=\"250\">\n")
            .Append($"              <StaticResource creativeType=\"image/png\">{Cdata($"{b}images/ads/{ad.Id}-300x250.png")}</StaticResource>\n")
            .Append($"              <TrackingEvents><Tracking event=\"creativeView\">{Track("creativeView")}</Tracking></TrackingEvents>\n")
            .Append($"              <CompanionClickThrough>{Cdata(ad.ClickUrl ?? "")}</CompanionClickThrough>\n")
            .Append("            </Companion>\n          </CompanionAds>\n        </Creative>\n")
            .Append("      </Creatives>\n    </InLine>\n  </Ad>\n</VAST>\n").ToString();
    }
}
