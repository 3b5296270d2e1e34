/*
 * Provides Android device facilities: a locally generated advertising id, key-value storage in
 * SharedPreferences, the push-notification token, device and screen details, and a stream of
 * network reachability. Init(Context) must be called before the other members, because it stores
 * the context, opens the preferences file, replays any saved token into the token subject, and
 * creates and registers the connectivity receiver. DeInit unregisters that receiver. The receiver
 * pushes a fresh status into its BehaviorSubject on each connectivity broadcast, and NetworkStatus
 * exposes that subject so subscribers get the latest value at once.
 */
using System;
using System.Reactive.Subjects;
using System.Text;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Newtonsoft.Json;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;

namespace TALDANIA.Droid.Services
{
	public class DeviceService : IDeviceService
	{
		/// <summary>
		/// Reads the id from its own preferences file, not from sharedPrefs. A missing or rejected
		/// stored value is replaced by a new random GUID that is saved with Apply, so later calls
		/// return the same id. This method uses context, so Init must have run first.
		/// </summary>
		public string AdvertisingId()
		{
			string APP_AD_ID = "APP_AD_ID";
			var preferences = context.GetSharedPreferences("TALDANIA_adPreferences", 0);
			var advertisingId = preferences.GetString(APP_AD_ID, "");
			if (String.IsNullOrEmpty(advertisingId) || advertisingId == "00000000-0000-0000-0000-000000000000")
			{
				advertisingId = Guid.NewGuid().ToString();
				var editor = preferences.Edit();
				editor.PutString(APP_AD_ID, advertisingId);
				editor.Apply();
			}
			return advertisingId;
		}

		private ISharedPreferences sharedPrefs;
		private ISharedPreferencesEditor editor;

		private string shared_pref_filename = "shared_prefs";
		private string sns_token_filename = "sns_token";
		public ConnectivityBroadcastReceiver ConnectivityReceiver;
		private Context context;
		/// <summary>
		/// Starts at null, so subscribers to RegisterForNotifications see null first unless Init
		/// found a stored token or SetToken has already run.
		/// </summary>
		private BehaviorSubject<string> token = new BehaviorSubject<string>(null);
		public HttpClient httpClient;

		public DeviceService(HttpClient httpClient)
		{
			this.httpClient = httpClient;
		}

		public void Init(Context context)
		{
			this.context = context;

			sharedPrefs = context.GetSharedPreferences(shared_pref_filename, 0);
			editor = sharedPrefs.Edit();

			// The token is read from the key held in sns_token_filename, the same key SetToken
			// writes.
			string stored_token = StringForKey(sns_token_filename);
			if(!String.IsNullOrEmpty(stored_token)) {
				token.OnNext(stored_token);
			}

			ConnectivityReceiver = new ConnectivityBroadcastReceiver(context);
			context.RegisterReceiver(ConnectivityReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
		}

		public void DeInit(Context context)
		{
			context.UnregisterReceiver(ConnectivityReceiver);
		}

		/// <summary>
		/// ConnectivityReceiver is null until Init runs, so this property can only be read after
		/// Init.
		/// </summary>
		public IObservable<NetworkStatus> NetworkStatus
		{
			get
			{
				return ConnectivityReceiver.NetworkStatus;
			}
		}

		[BroadcastReceiver(Enabled = true)]
		public class ConnectivityBroadcastReceiver : BroadcastReceiver
		{
			public BehaviorSubject<NetworkStatus> NetworkStatus = new BehaviorSubject<NetworkStatus>(TALDANIA.NetworkStatus.NotReachable);

			/// <summary>
			/// With this constructor the status stays at its initial NotReachable value until the
			/// first broadcast arrives.
			/// </summary>
			public ConnectivityBroadcastReceiver() { }

			public ConnectivityBroadcastReceiver (Context context)
			{
				NetworkStatus.OnNext (NetworkStatusForContext (context));
			}
				
			public override void OnReceive (Context context, Intent intent)
			{
				this.NetworkStatus.OnNext (NetworkStatusForContext (context));
			}

			private TALDANIA.NetworkStatus NetworkStatusForContext (Context context)
			{
				TALDANIA.NetworkStatus status = TALDANIA.NetworkStatus.NotReachable;
				ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService (Context.ConnectivityService);
				NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;
				// Any connected network other than Wi-Fi counts as carrier data. When there is no
				// active network, the NotReachable default is kept.
				if (networkInfo != null && networkInfo.IsConnected) {
					if (networkInfo.Type != ConnectivityType.Wifi) {
						status = TALDANIA.NetworkStatus.ReachableViaCarrierDataNetwork;
					} else {
						status = TALDANIA.NetworkStatus.ReachableViaWiFiNetwork;
					}
				} else if (networkInfo != null && !networkInfo.IsConnected) {
					status = TALDANIA.NetworkStatus.NotReachable;
				}
				return status;
			}
		}

		public string SDKVersion
		{
			get
			{
				return Android.OS.Build.VERSION.SdkInt.ToString();
			}
		}

		/// <summary>
		/// An absent key reads as false, and the nullable result is never null.
		/// </summary>
		public bool? BoolForKey(string key)
		{
			return sharedPrefs.GetBoolean(key, false);
		}

		public IObservable<DeviceInfo> DeviceInfo()
		{
			return Observable.Return(new DeviceInfo(){
				Identifier = Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId),
				ScreenWidth = context.Resources.DisplayMetrics.WidthPixels,
				ScreenHeight = context.Resources.DisplayMetrics.HeightPixels,
				ScreenDpi = (int)context.Resources.DisplayMetrics.DensityDpi
			});
		}

		public int? IntForKey(string key)
		{
			// An absent key reads as -1, and the nullable result is never null.
			return sharedPrefs.GetInt(key, -1);
		}

		public string Platform()
		{
			return "android";
		}

		public IObservable<string> RegisterForNotifications()
		{
			return token;
		}

		public void SetToken(string token)
		{
			this.token.OnNext(token);
			this.SetString(sns_token_filename, token);
		}

		public void SetBool(string key, bool value)
		{
			// Each setter takes a fresh editor and calls Commit, which writes synchronously before
			// returning.
			editor = sharedPrefs.Edit();
			editor.PutBoolean(key, value);
			editor.Commit();
		}

		public void SetInt(string key, int value) {
			editor = sharedPrefs.Edit ();
			editor.PutInt (key, value);
			editor.Commit ();
		}

		public void SetString (string key, string value) {
			editor = sharedPrefs.Edit ();
			editor.PutString (key, value);
			editor.Commit ();
		}

		public string StringForKey(string key)
		{
			return sharedPrefs.GetString(key, null);
		}
	}
}
