/*
 * Holds fixed app settings: the channel name and the addresses for donations, feedback mail,
 * member login, the website and the live stream. All are set in the constructor and can be changed
 * through public setters.
 */
using System;
namespace TALDANIA
{
    public class Settings
    {
        public Settings() {
            ChannelName = "TALDANIA";
			DonateUrl = "https://www.radio-station.example/donate";
			FeedbackDistributionList = "letters@radio-station.example";
			MemberLoginUrl = "https://www.radio-station.example/me";
			WebsiteUrl = "https://www.radio-station.example";
			LiveStreamUrl = "https://playerservices.streamtheworld.com/api/livestream-redirect/KUOWFM_HIGH_MP3.mp3?dist=taldania";
        }
        public String ChannelName { get; set; }
        public String DonateUrl { get; set; }
        public String FeedbackDistributionList { get; set; }
        public String MemberLoginUrl { get; set; }
        public String LiveStreamUrl { get; set; }
        public String WebsiteUrl { get; set; }
    }
}
