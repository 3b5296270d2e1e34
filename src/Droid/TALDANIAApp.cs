using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using TALDANIA.Droid.Services;
using TALDANIA.Droid.UI_Helpers;

namespace TALDANIA.Droid
{
    /// <summary>
    /// Created before any activity. OnCreate does the start-up wiring: the services that need a
    /// context, the notification channel, the bound player service and the offline controller.
    /// </summary>
    [Application]
    public class TALDANIAApp : Application
    {
        /// <summary>
        /// Set in OnCreate, before any fragment reads it in a field initialiser.
        /// </summary>
        public static bool isTablet;
        public static string ChannelId = "TALDANIA";
        public static OSPlayerServiceConnection PlayerServiceConnection = new OSPlayerServiceConnection();

        public TALDANIAApp(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            var locator = ViewModelLocator.SharedInstance;

            isTablet = Resources.Configuration.SmallestScreenWidthDp >= 600;

            // Must come before anything resolves IAccountService, whose constructor reads the
            // stored token from the preferences opened here.
            (locator.DeviceService as DeviceService).Init(this);
            (locator.AudioService as AudioPlayerService).Init(this);
            (locator.AnalyticsService as AnalyticsService).Init(this);
            DpUtil.Init(Resources.DisplayMetrics);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(ChannelId, "TALDANIA", NotificationImportance.Low);
                ((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(channel);
            }

            // Started as well as bound, so the player service outlives the screens.
            var intent = new Intent(this, typeof(OSPlayerService));
            StartService(intent);
            BindService(intent, PlayerServiceConnection, Bind.AutoCreate);

            locator.OfflineContentController.BindToAccount(locator.Listener);
        }

        /// <summary>
        /// Hands the bound OSPlayerService the locator's services and player.
        /// </summary>
        public class OSPlayerServiceConnection : Java.Lang.Object, IServiceConnection
        {
            public OSPlayerService PlayerService { get; private set; }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                var locator = ViewModelLocator.SharedInstance;
                PlayerService = (service as OSPlayerServiceBinder).GetOSPlayerService();
                PlayerService.Init(locator.OfflineContentService, locator.StoryService);
                PlayerService.BindToPlayer(locator.Player);
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                PlayerService = null;
            }
        }
    }
}
