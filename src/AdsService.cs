/*
 * Requests a preroll VAST ad for a tag from a fixed ad server, parses it into an Ad, and reports
 * confirmations and playback progress back through tracker URLs. GetAd builds its query from the
 * tag, the device's advertising id and fixed station and platform values. A success response
 * resets the tracking state shared by the other calls. ConfirmAd and TrackAd wrap task-based
 * helpers in observables, and both send URLs through TrackAdUrl, which skips any URL already
 * recorded since that reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Xml;

namespace TALDANIA
{
public class AdsService : IAdsService
    {
        public HttpClient HttpClient;
        public IDeviceService DeviceService;

        private const string adsEndpoint = "http://cmod684.live.streamtheworld.com/ondemand";
        
        // live
        private const string stationId = "215093";
        
        /// <summary>
        /// Shared by every tracking call and cleared only when GetAd gets a success status, so
        /// duplicate suppression covers one ad response at a time.
        /// </summary>
        private string lastTrackerUrl = "";
        private IList<string> trackedUrls = new List<string>();

        public AdsService (HttpClient client, IDeviceService deviceService)
        {
            HttpClient = client;
            DeviceService = deviceService;
        }

        public IObservable <Ad> GetAd(string tag)
        {
            if (string.IsNullOrEmpty(tag)) 
            {
                // A null or empty tag sends no request, and callers get a single null Ad.
                return Observable.Return<Ad> (null);
            }
           
            var adId = DeviceService.AdvertisingId();
            var platform = "app";
            
            var requestUri = $"{adsEndpoint}/ars?version=1.6.6&banners=300x250&type=preroll&fmt=vast&stid={stationId}&ttag={tag}&lsid={platform}:{adId}";

            Console.WriteLine ("Ad request URL " + requestUri);
            // Catch turns any failure into a single null Ad, whether it comes from the request,
            // reading the body or parsing, so the sequence does not end in an error.
            return Observable.FromAsync(() => HttpClient.GetAsync (requestUri))
                .Select (response => response.Content.ReadAsStringAsync ().ToObservable ().Select (content => new Tuple<HttpResponseMessage, string>(response, content)))
				.Switch ()
				.Select (tuple => 
				{
					var response = tuple.Item1;
					var content = tuple.Item2;
					if (response.IsSuccessStatusCode)
					{
                        // Tracking state is cleared before parsing, so a success response whose
                        // XML fails to load still resets it before Catch emits null.
                        lastTrackerUrl = "";
                        trackedUrls.Clear();
	                    var xmlDocument = new XmlDocument();
	                    xmlDocument.LoadXml(content);
	                    return Ad.FromXml(xmlDocument);
					}

					return null;
				})
				.Catch<Ad, Exception>(ex =>
				{
					return Observable.Return<Ad>(null);
				})
				.Take (1);
        }

        public IObservable<bool> ConfirmAd(Ad ad)
        {
			return Observable.FromAsync (async () => 
				{
                    return await ConfirmAdAsync(ad);
                });
        }

		async Task<bool> ConfirmAdAsync(Ad ad)
		{
			// Confirmation URLs go first, then banner ones, one at a time with 200 ms between
			// them; a request that throws ends the task with that exception rather than returning
			// false.
			foreach (var confirmationUrl in ad.ConfirmationUrls.Concat(ad.BannerConfirmationUrls)) {
				await TrackAdUrl (confirmationUrl);
				// ensure confirmations are called logically
				await Task.Delay(200);
			}

            return true;
		}

        public IObservable<bool> TrackAd(Ad ad, int percentage)
        {
			return Observable.FromAsync (async () => 
				{
                    return await TrackAdAsync(ad, percentage);
                });
        }

		async Task<bool> TrackAdAsync(Ad ad, int percentage)
		{
			try {
				// Only the exact milestones 10, 30, 50, 70 and 100 map to tracker indexes 0
				// through 4. For example, 50 with three URLs sends TrackerUrls[2], while 50 with
				// two URLs, or a value like 25, returns false.
				if (percentage == 10 && ad.TrackerUrls.Count() > 0) {
					return await TrackAdUrl (ad.TrackerUrls [0]);
				}

				if (percentage == 30 && ad.TrackerUrls.Count() > 1) {
					return await TrackAdUrl (ad.TrackerUrls [1]);
				}

				if (percentage == 50 && ad.TrackerUrls.Count() > 2) {
					return await TrackAdUrl (ad.TrackerUrls [2]);
				}

				if (percentage == 70 && ad.TrackerUrls.Count() > 3) {
					return await TrackAdUrl (ad.TrackerUrls [3]);
				}

				if (percentage == 100 && ad.TrackerUrls.Count() > 4) {
					return await TrackAdUrl (ad.TrackerUrls [4]);
				}
			} catch (Exception e) {
				return false;
			}

			return false;
		}

        async Task<bool> TrackAdUrl(string url)
        {
            // A URL is recorded only after its GET completes, so a request that throws is not
            // marked as sent and can be tried again.
            if (lastTrackerUrl != url && !trackedUrls.Contains(url)) {
				HttpResponseMessage httpResponse = await HttpClient.GetAsync(url);
					
                lastTrackerUrl = url;
                trackedUrls.Add(url);

                Console.WriteLine("Tracker: " + httpResponse.StatusCode.ToString() + ": " + url);
                return true;
            }
            return false;
        }
    }
}
