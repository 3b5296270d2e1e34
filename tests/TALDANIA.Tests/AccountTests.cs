using System;
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Android.Widget;
using TALDANIA.Droid;
using TALDANIA.Droid.Activities;
using Xunit;

namespace TALDANIA.Tests
{
    public class AccountTests
    {
        const string Email = "listener@example.com", Password = "secret";

        static string LastToast() { lock (Platform.Toasts) return Platform.Toasts.LastOrDefault(); }

        static Platform.ShownDialog TopDialog() { lock (Platform.Dialogs) return Platform.Dialogs.LastOrDefault(); }

        static bool Guest => App.Locator.Account.CurrentUser.Value == null;

        static void OpenProfile()
        {
            App.Home();
            App.Device.Tap("navigation_profile");
            App.Until(() => App.Device.Find("profileviewpager") != null);
        }

        /// <summary>Runs a step that changes the user, then waits until the playlists it refetches are in (and saved),
        /// as a user would before the next change.</summary>
        static void Reloading(Action step)
        {
            var before = App.Locator.Listener.HistoryPlaylist.Value;
            step();
            App.Until(() => App.Locator.Listener.HistoryPlaylist.Value != before);
            App.Device.Wait(TimeSpan.FromMilliseconds(300));
        }

        static void SignIn(string email, string password)
        {
            OpenProfile();
            App.Device.Tap("loginBtnProfileFrag");
            App.Device.Type("email_phone_field", email);
            App.Device.Type("password_field", password);
            Reloading(() => App.Device.Tap("sign_in_button"));
            App.Until(() => App.Device.TopActivity is HomeContentActivity && !Guest);
        }

        static void SignOut()
        {
            OpenProfile();
            App.Device.Tap("signOutProfileBtn");
            Reloading(() => App.Device.Tap("Sign Out"));
            App.Until(() => Guest && App.Device.Find("loginBtnProfileFrag") != null);
            App.Home();
        }

        /// <summary>A new user on the backend, with a token of its own for checking what the backend keeps.</summary>
        static (string Email, string Token) NewUser(string first)
        {
            var email = first.ToLowerInvariant() + Guid.NewGuid().ToString("N")[..8] + "@example.com";
            App.Backend.Store.CreateUser(null, new JsonObject { ["email_or_phone"] = email, ["first_name"] = first, ["last_name"] = "Test", ["password"] = Password });
            var token = (string)App.Backend.Store.SignIn(new JsonObject { ["email_or_phone"] = email, ["password"] = Password })["token"];
            return (email, token);
        }

        [Fact]
        public void SignInShowsTheNameInTheProfileAndSignOutReturnsToTheGuestProfile()
        {
            SignIn(Email, Password);
            OpenProfile();
            Assert.Equal("Lee Listener", App.Device.Find<TextView>("profileNameTextView").Text);

            SignOut();
            OpenProfile();
            Assert.NotNull(App.Device.Find("createAccountBtn"));
            Assert.Null(App.Device.Find("signOutProfileBtn"));
            App.Home();
        }

        [Fact]
        public void SignInNeedsBothFieldsAndAWrongPasswordShowsTheBackendsMessage()
        {
            OpenProfile();
            App.Device.Tap("loginBtnProfileFrag");
            Assert.IsType<SignInActivity>(App.Device.TopActivity);
            App.Device.Type("email_phone_field", Email);
            App.Device.Type("password_field", "");
            Assert.False(App.Device.Find("sign_in_button").Enabled);
            App.Device.Type("password_field", "wrong");
            Assert.True(App.Device.Find("sign_in_button").Enabled);

            App.Device.Tap("sign_in_button");
            App.Until(() => TopDialog()?.Title == "Sign In Failed");
            Assert.Equal("Invalid email/phone or password.", TopDialog().Message);
            App.Device.Tap("Ok");
            Assert.IsType<SignInActivity>(App.Device.TopActivity);
            Assert.True(Guest);
            App.Device.Back();
            App.Home();
        }

        [Fact]
        public void CreateAccountRefusesATakenAddressThenCreatesAndSignsIn()
        {
            OpenProfile();
            App.Device.Tap("createAccountBtn");
            App.Device.Type("first_name_field", "Ann");
            App.Device.Type("last_name_field", "");
            App.Device.Type("email_phone_field", Email);
            App.Device.Type("password_field", "secret1");
            Assert.False(App.Device.Find("create_account_button").Enabled);
            App.Device.Type("last_name_field", "New");
            Assert.True(App.Device.Find("create_account_button").Enabled);

            App.Device.Tap("create_account_button");
            App.Until(() => TopDialog()?.Title == "Account Creation Failed");
            Assert.Equal("An account already exists for " + Email + ".", TopDialog().Message);
            App.Device.Tap("Ok");
            Assert.IsType<SignInActivity>(App.Device.TopActivity);

            var email = "ann" + Guid.NewGuid().ToString("N")[..8] + "@example.com";
            App.Device.Type("email_phone_field", email);
            Reloading(() => App.Device.Tap("create_account_button"));
            App.Until(() => App.Device.TopActivity is HomeContentActivity && !Guest);
            Assert.Equal("Account created", LastToast());
            Assert.Equal("New", App.Locator.Account.CurrentUser.Value.LastName);
            Assert.NotNull(App.Backend.Store.SignIn(new JsonObject { ["email_or_phone"] = email, ["password"] = "secret1" })["token"]);
            SignOut();
        }

        [Fact]
        public void TheEmailedLinkSignsIn()
        {
            var (email, _) = NewUser("Quinn");
            OpenProfile();
            App.Device.Tap("loginBtnProfileFrag");
            App.Device.Tap("sign_in_nav");
            App.Device.Type("email_phone_field", email);
            App.Device.Tap("quick_sign_in_button");
            App.Until(() => App.Backend.MagicTokenFor(email) != null && !(App.Device.TopActivity is SignInActivity));
            Assert.Equal("Quick Sign-In link Requested!", LastToast());
            Assert.True(Guest);

            Reloading(() => App.Device.Open("https://auth.radiostation.example/login/" + App.Backend.MagicTokenFor(email)));
            App.Until(() => App.Device.Find<TextView>("profileNameTextView")?.Text == "Quinn Test");
            Assert.Equal("Quick Sign-In successful!", LastToast());
            SignOut();
        }

        [Fact]
        public void SigningInLoadsThatUsersQueueAndSettingsFromTheBackend()
        {
            var (email, token) = NewUser("Queue");
            App.Backend.Store.ApplyQueueEvents(App.Backend.BaseAddress.ToString(), token, new JsonObject {
                ["list_type"] = "listening",
                ["queue_events"] = new JsonArray(new JsonObject { ["action"] = "add", ["position"] = 0, ["story_id"] = 105 }),
            });
            App.Backend.Store.SaveListener(token, new JsonObject { ["wifi_story_download"] = false });

            SignIn(email, Password);
            App.Until(() => App.Locator.Listener.ListeningPlaylist.Value?.QueuedStories.Value.Select(story => story.Id).SequenceEqual(new[] { 105 }) == true);
            App.Until(() => App.Locator.Listener.Listener.Value?.WifiDownloadsOnly == false);
            SignOut();
        }
    }
}
