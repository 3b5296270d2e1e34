/*
 * Turns an XML ad document into an Ad carrying its audio, companion banner and tracking URLs, or
 * returns null when the document is not a usable ad. FromXml locates nodes with XPath, packs the
 * linear media file and its duration into an Audio, and uses toSeconds to turn the duration text
 * into whole seconds.
 */
using System;
using System.Json;
using System.Xml;
using System.Linq;

namespace TALDANIA {

    public class Ad {

        /// <summary>
        /// Only Creative, Linear and the matching companion are checked for presence; AdTitle,
        /// Duration, MediaFile and StaticResource are read below without checks.
        /// </summary>
        public static Ad FromXml(XmlDocument document) {
            // check if this document is an ad
            var creativeNode = document.SelectSingleNode("//Creative");
            if (creativeNode == null)
            {
                return null;
            }

            // grab the main nodes that we need
            var linearNode = document.SelectSingleNode("//Linear");
            // contains() matches substrings, so any width containing "300" and height containing
            // "250" qualifies, and SelectSingleNode takes the first such companion in document
            // order.
            var companionNode = document.SelectSingleNode("//Companion[contains(@width, '300') and contains(@height, '250')]");

            // make sure that we have the main nodes
            if (linearNode == null || companionNode == null)
            {
                return null;
            }

            // grab the title and durations
            var name = document.SelectSingleNode("//AdTitle").InnerText;
            var duration = linearNode.SelectSingleNode("Duration").InnerText;
            
            // grab urls
            var mp3Url = linearNode.SelectSingleNode("//MediaFile").FirstChild.InnerText;
            // The click-through is optional and falls back to an empty string.
            var ctaUrl = companionNode.SelectSingleNode("CompanionClickThrough") != null ? companionNode.SelectSingleNode("CompanionClickThrough").InnerText : "";
            
            // grab image
            var imageUrl = companionNode.SelectSingleNode("StaticResource").InnerText;
            
            // grab the various tracking urls
            var confirmationUrls = document.SelectNodes("//Impression") != null ? document.SelectNodes("//Impression").Cast<XmlNode>().Select(node => node.InnerText).ToArray() : new string[0];
            // Impressions are collected from the whole document, while banner and linear trackers
            // are read relative to their own nodes, each taking a Tracking element's first child
            // text.
            var bannerConfirmationUrls = companionNode.SelectNodes("TrackingEvents/Tracking") != null ? companionNode.SelectNodes("TrackingEvents/Tracking").Cast<XmlNode>().Select(node => node.FirstChild.InnerText).ToArray() : new string[0];
            var trackerUrls = linearNode.SelectNodes("TrackingEvents/Tracking") != null ? linearNode.SelectNodes("TrackingEvents/Tracking").Cast<XmlNode>().Select((node) => node.FirstChild.InnerText).ToArray() : new string[0];

            // create our audio object
            var audio = new Audio {
                Mp3Url = mp3Url,
                DurationInSeconds = toSeconds(duration),
                FormattedDuration = ""
            };

            // create our ad object
            var ad = new Ad {
                SponsorName=name,
                ImageUrl=imageUrl,
                CtaUrl=ctaUrl,
                Audio=audio,
                ConfirmationUrls=confirmationUrls,
                BannerConfirmationUrls=bannerConfirmationUrls,
                TrackerUrls=trackerUrls
            };
            return ad;
        }

        public string SponsorName { get; set; }
        public string ImageUrl { get; set; }
        public string CtaUrl { get; set; }
        public string[] ConfirmationUrls { get; set; }
        public string[] BannerConfirmationUrls { get; set; }
        public string[] TrackerUrls { get; set; }
        public Audio Audio { get; set; }

        /// <summary>
        /// Expects "HH:MM:SS" with an optional fractional part, which is dropped: "00:01:30.500"
        /// becomes "00:01:30", giving 0*3600 + 1*60 + 30 = 90. Fewer than three colon-separated
        /// parts or non-numeric parts make the parse throw.
        /// </summary>
        static int toSeconds(string timeStr) { 
            // strip milliseconds
            string cleanedTimeStr = timeStr.Split('.')[0];
            string[] splitTimeStr = cleanedTimeStr.Split(':');

            return (int.Parse(splitTimeStr[0]) * 60 * 60) + 
                   (int.Parse(splitTimeStr[1]) * 60) + 
                   int.Parse(splitTimeStr[2]);
        }
    }
}
