using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Android.App;
using Emulator;
using GalaSoft.MvvmLight.Ioc;
using TALDANIA.Api;
using TALDANIA.Droid;
using Xunit;

namespace TALDANIA.Tests
{
    /// <summary>
    /// The one backend and the one started app that the tests share (the app keeps static state),
    /// joined as stubs/Device joins them.
    /// </summary>
    public static class App
    {
        static readonly Lazy<Backend> backend = new Lazy<Backend>(() => {
            var started = Backend.Start();
            HttpClient.DefaultProxy = new WebProxy(started.BaseAddress);
            SimpleIoc.Default.Register<HttpClient>(() => new HttpClient(new Platform.HttpHandler()) { BaseAddress = started.ApiAddress });
            return started;
        });

        static readonly Lazy<Device> device = new Lazy<Device>(() => {
            _ = backend.Value;
            // A freshly installed app: no files left by an earlier run.
            if (Directory.Exists(Platform.FilesDirectory))
                Directory.Delete(Platform.FilesDirectory, true);
            var started = Device.Start(typeof(TALDANIAApp).Assembly);
            started.Launch();
            // At its first start the app resumes the live channel, after a pre-roll ad.
            var player = ViewModelLocator.SharedInstance.Player;
            started.PumpUntil(() => Platform.Activities.Any(activity => activity is HomeContentActivity)
                && player.PlayingChannel.Value && player.PlayingAd.Value == null, TimeSpan.FromSeconds(60));
            return started;
        });

        public static Backend Backend => backend.Value;

        public static Device Device => device.Value;

        public static ViewModelLocator Locator => ViewModelLocator.SharedInstance;

        /// <summary>Goes back to Home once no ad plays (an ad opens the queue screen over it).</summary>
        public static HomeContentActivity Home()
        {
            Until(() => Locator.Player.PlayingAd.Value == null, 60);
            for (var tries = 0; tries < 5 && !(Device.TopActivity is HomeContentActivity); tries++)
                Device.Back();
            return Assert.IsType<HomeContentActivity>(Device.TopActivity);
        }

        public static void Until(Func<bool> condition, double seconds = 20)
        {
            Device.PumpUntil(condition, TimeSpan.FromSeconds(seconds));
        }
    }
}
