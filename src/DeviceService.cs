using System;
namespace TALDANIA
{
    /// <summary>
    /// Reachability states, reported through the NetworkStatus observable.
    /// </summary>
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaWiFiNetwork,
    }

    public interface IDeviceService
    {
		IObservable<NetworkStatus> NetworkStatus { get; }

		IObservable<string> RegisterForNotifications();

        IObservable<DeviceInfo> DeviceInfo();


        /**
         * The advertisingId identifies the mobile device. On iOS,
         * this identifier is guaranteed to be unique on the device
         * and will not be cross-app.
         *
         * @returns The advertisingId
         */
        string AdvertisingId();

        /// <summary>
        /// Key-value storage; the int and bool getters return null when a key is absent.
        /// </summary>
        void SetString(string key, string value);

        string StringForKey(string key);

        void SetInt(string key, int value);

        int? IntForKey(string key);

        void SetBool(string key, bool value);

        bool? BoolForKey(string key);

        /// <summary>
        /// Name of the running platform.
        /// </summary>
        string Platform();
    }
}
