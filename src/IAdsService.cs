/*
 * Defines fetching an ad by tag, confirming it, and tracking it with a percentage.
 */
using System;

namespace TALDANIA
{
    public interface IAdsService
    {
        IObservable<Ad> GetAd(string tag);
        IObservable<bool> ConfirmAd(Ad ad);
        IObservable<bool> TrackAd(Ad ad, int percentage);
    }
}
