/*
 * Maps an audio JSON object to a model of duration, MP3 URL and ad settings, with a fallback value
 * for every missing key.
 */
using System;
using System.Json;

namespace TALDANIA
{
    public class Audio
    {
        public int DurationInSeconds {get;set;}
        public string FormattedDuration {get;set;}
        public string Mp3Url {get;set;}
        public string TapTag {get;set;}
        public bool IncludeAds {get;set;}
        /// <summary>
        /// Yields TapTag only when it is non-empty and IncludeAds is true, otherwise null; a
        /// FromJson result without tap_station_id therefore has no ad tag.
        /// </summary>
        public string AdTag {
            get {
				if (String.IsNullOrEmpty(TapTag) || IncludeAds == false)
					return null;

                return TapTag;
            }
        }

        public static Audio FromJson(JsonObject audio)
        {
            return new Audio() {
                DurationInSeconds = (int)(JsonHelper.ValueForKey(audio, "duration_seconds") ?? 0),
                FormattedDuration = (string)(JsonHelper.ValueForKey(audio, "duration_humanized") ?? "0 sec"),
                Mp3Url = (string)(JsonHelper.ValueForKey(audio, "original_mp3_url") ?? ""),
                TapTag = (string)(JsonHelper.ValueForKey(audio, "tap_station_id") ?? ""),
                IncludeAds = (bool)(JsonHelper.ValueForKey(audio, "include_ads") ?? false)
            };
        }

        public Audio CopyReplacingMp3Url(string mp3Url)
        {
            // Copies the two duration fields and the new URL; TapTag and IncludeAds keep their
            // defaults, so the copy's AdTag is null.
            return new Audio() {
				DurationInSeconds = DurationInSeconds,
				FormattedDuration = FormattedDuration,
				Mp3Url = mp3Url
            };
        }
    }
}
