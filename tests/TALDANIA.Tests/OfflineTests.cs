using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Widget;
using TALDANIA.Droid;
using Xunit;

namespace TALDANIA.Tests
{
    public class OfflineTests
    {
        // The featured story at the top of News (12 s of audio).
        const int Featured = 101;

        static string AudioFile(int storyId) => Path.Combine(Platform.FilesDirectory, "audio", storyId + ".mp3");

        static void SignIn()
        {
            App.Device.Tap("navigation_profile");
            App.Device.Tap("loginBtnProfileFrag");
            App.Device.Type("email_phone_field", "listener@example.com");
            App.Device.Type("password_field", "secret");
            App.Device.Tap("sign_in_button");
            App.Until(() => App.Device.TopActivity is HomeContentActivity && App.Locator.Listener.Listener.Value != null);
        }

        static void SignOut()
        {
            App.Device.SetNetwork("wifi");
            App.Locator.Account.SignOut().Wait();
            App.Home();
        }

        static bool Shows(string idName, string text) =>
            Enumerable.Range(0, App.Device.Count(idName)).Any(n => (App.Device.Find(idName, n) as TextView)?.Text == text);

        [Fact]
        public void QueuedStoryDownloadsAndPlaysFromItsFileOffline()
        {
            App.Home();
            SignIn();
            try
            {
                App.Device.Tap("navigation_news");
                App.Until(() => App.Device.Find("story_toggleQueue") != null);
                App.Device.Tap("story_toggleQueue");
                App.Until(() => Shows("story_download", "DOWNLOADED"), 30);
                Assert.True(File.Exists(AudioFile(Featured)));

                App.Device.SetNetwork("none");
                App.Device.Tap("story_play");
                App.Until(() => App.Locator.Player.PlayingStory.Value?.Id == Featured
                    && App.Locator.Player.PlayingAudio.Value?.Mp3Url == new Uri(AudioFile(Featured)).AbsoluteUri, 30);
                App.Locator.Player.Pause();
            }
            finally
            {
                SignOut();
            }
            // Signing out (a change of account) removes every downloaded file.
            Assert.False(File.Exists(AudioFile(Featured)));
        }
    }
}
