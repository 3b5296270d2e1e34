/*
 * Drives the Android app through its profile, sign-in, create-account, quick sign-in, preferences
 * and subscription screens, and checks both what the screens show and what the in-memory Store
 * backend holds. OpenProfile, SignIn, SignOut and Reloading walk the device through the profile
 * tab and wait for each change to settle. NewUser creates accounts directly on the Store and keeps
 * a token of their own, so a test can set up or check backend state without going through the app.
 * All tests share one App and one Store, so each test ends on home and, if it signed in, signs
 * out, leaving a guest for the next test.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using TALDANIA.Api;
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
        /// <summary>
        /// Must match a user in catalogue.json, because the Store builds its users from the
        /// catalogue when it is constructed; the first test expects this account to show as "Lee
        /// Listener".
        /// </summary>
        const string Email = "listener@example.com", Password = "secret";

        /// <summary>
        /// LastOrDefault gives null until a toast has been shown, so waits written as LastToast()
        /// == "..." are safe to poll from the start.
        /// </summary>
        static string LastToast() { lock (Platform.Toasts) return Platform.Toasts.LastOrDefault(); }

        static Platform.ShownDialog TopDialog() { lock (Platform.Dialogs) return Platform.Dialogs.LastOrDefault(); }

        /// <summary>
        /// Last() throws when nothing has been opened outside the app, so it is only called right
        /// after a tap that should open something.
        /// </summary>
        static Android.Content.Intent LastOutside() { lock (Platform.OpenedOutside) return Platform.OpenedOutside.Last(); }

        /// <summary>
        /// Reads catalogue.json from beside the test binaries so tests can pick real podcast and
        /// author ids and names by index.
        /// </summary>
        static Catalogue Catalogue() => TALDANIA.Api.Catalogue.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "catalogue.json"));

        static bool Guest => App.Locator.Account.CurrentUser.Value == null;

        /// <summary>
        /// Going home first makes the profile tab reachable from whatever screen the last step left
        /// open.
        /// </summary>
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
            // Compared by reference: the wait ends once the app has replaced the history playlist,
            // so a step that never makes it refetch will not satisfy this wait.
            var before = App.Locator.Listener.HistoryPlaylist.Value;
            step();
            App.Until(() => App.Locator.Listener.HistoryPlaylist.Value != before);
            // Extra time for the refetched playlists to be saved before the next step changes the
            // user again.
            App.Device.Wait(TimeSpan.FromMilliseconds(300));
        }

        static void SignIn(string email, string password)
        {
            OpenProfile();
            App.Device.Tap("loginBtnProfileFrag");
            App.Device.Type("email_phone_field", email);
            App.Device.Type("password_field", password);
            Reloading(() => App.Device.Tap("sign_in_button"));
            // Leaving the sign-in screen is not enough on its own; the wait also needs the app to
            // report a current user.
            App.Until(() => App.Device.TopActivity is HomeContentActivity && !Guest);
        }

        static void SignOut()
        {
            OpenProfile();
            App.Device.Tap("signOutProfileBtn");
            Reloading(() => App.Device.Tap("Sign Out"));
            // The guest profile shows the login button again only after the app has dropped its
            // current user.
            App.Until(() => Guest && App.Device.Find("loginBtnProfileFrag") != null);
            App.Home();
        }

        /// <summary>A new user on the backend, with a token of its own for checking what the backend keeps.</summary>
        static (string Email, string Token) NewUser(string first)
        {
            // Eight hex digits of a new GUID keep the address unique, because the shared Store
            // would otherwise refuse a repeat with "An account already exists for ...".
            var email = first.ToLowerInvariant() + Guid.NewGuid().ToString("N")[..8] + "@example.com";
            // With a null bearer, Store.CreateUser finds no caller and gives the user a new
            // listener of its own, so the app's current listener is left untouched.
            App.Backend.Store.CreateUser(null, new JsonObject { ["email_or_phone"] = email, ["first_name"] = first, ["last_name"] = "Test", ["password"] = Password });
            // This token belongs to the user's listener, so later Store calls made with it read
            // and change the same listener the app gets after signing in.
            var token = (string)App.Backend.Store.SignIn(new JsonObject { ["email_or_phone"] = email, ["password"] = Password })["token"];
            return (email, token);
        }

        [Fact]
        public void SignInShowsTheNameInTheProfileAndSignOutReturnsToTheGuestProfile()
        {
            SignIn(Email, Password);
            OpenProfile();
            Assert.Equal("Lee Listener", App.Device.Find<TextView>("profileNameTextView").Text);
            App.Device.Tap("profileEmailButton");
            Assert.Equal("mailto:letters@radio-station.example", LastOutside().Data.ToString());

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
            // An empty password keeps the button disabled even though the e-mail field is filled.
            Assert.False(App.Device.Find("sign_in_button").Enabled);
            App.Device.Type("password_field", "wrong");
            Assert.True(App.Device.Find("sign_in_button").Enabled);

            App.Device.Tap("sign_in_button");
            App.Until(() => TopDialog()?.Title == "Sign In Failed");
            // Store.SignIn throws a 422 with exactly this message when the password hash does not
            // match, and the app is expected to show the backend's text unchanged.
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
            // Only the last name is empty here, which alone is enough to keep account creation
            // disabled.
            Assert.False(App.Device.Find("create_account_button").Enabled);
            App.Device.Type("last_name_field", "New");
            Assert.True(App.Device.Find("create_account_button").Enabled);

            App.Device.Tap("create_account_button");
            App.Until(() => TopDialog()?.Title == "Account Creation Failed");
            // FindUser matches the seeded account case-insensitively by e-mail, so
            // Store.CreateUser refuses with this message before creating anything.
            Assert.Equal("An account already exists for " + Email + ".", TopDialog().Message);
            App.Device.Tap("Ok");
            Assert.IsType<SignInActivity>(App.Device.TopActivity);

            var email = "ann" + Guid.NewGuid().ToString("N")[..8] + "@example.com";
            // The name and password fields keep their earlier values, so only the address changes
            // for the second attempt.
            App.Device.Type("email_phone_field", email);
            Reloading(() => App.Device.Tap("create_account_button"));
            App.Until(() => App.Device.TopActivity is HomeContentActivity && !Guest);
            Assert.Equal("Account created", LastToast());
            Assert.Equal("New", App.Locator.Account.CurrentUser.Value.LastName);
            // Checks on the backend itself that the account was stored with the password typed
            // into the app.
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
            // Store.RequestMagicLink answers an empty object for any address but issues a token
            // only for a known user, so waiting for MagicTokenFor proves the request reached the
            // backend.
            App.Until(() => App.Backend.MagicTokenFor(email) != null && !(App.Device.TopActivity is SignInActivity));
            Assert.Equal("Quick Sign-In link Requested!", LastToast());
            Assert.True(Guest);

            // A link the backend refuses shows the failure and leaves the app as it was.
            var listener = App.Locator.Listener.Listener.Value.Id;
            // This value matches no issued token, so Store.ExchangeMagicToken throws a 422; an
            // unchanged listener id shows that the app kept its guest listener.
            App.Device.Open("https://auth.radiostation.example/login/not-a-real-token");
            App.Until(() => LastToast() == "Quick Sign-In failed!");
            Assert.True(Guest);
            Assert.Equal(listener, App.Locator.Listener.Listener.Value.Id);

            // MagicTokenFor returns the newest unused token, which is the one issued by the
            // request above.
            var link = "https://auth.radiostation.example/login/" + App.Backend.MagicTokenFor(email);
            Reloading(() => App.Device.Open(link));
            App.Until(() => App.Device.Find<TextView>("profileNameTextView")?.Text == "Quinn Test");
            Assert.Equal("Quick Sign-In successful!", LastToast());
            // Coming back to that screen later does not use the link again.
            App.Device.Tap("toolbar_my_queue");
            App.Device.Back();
            // If returning to the screen used the link again, a new toast would replace the
            // success message during this pause.
            App.Device.Wait(TimeSpan.FromSeconds(1));
            Assert.Equal("Quick Sign-In successful!", LastToast());
            // The successful exchange marked the token as used, so the backend now refuses it
            // while the app keeps the user signed in.
            App.Device.Open(link);
            App.Until(() => LastToast() == "Quick Sign-In failed!");
            Assert.Equal("Quinn", App.Locator.Account.CurrentUser.Value.FirstName);
            SignOut();
        }

        [Fact]
        public void SigningInLoadsThatUsersQueueFromTheBackend()
        {
            var (email, token) = NewUser("Queue");
            // Store.ApplyQueueEvents skips story ids missing from the catalogue, so 105 must be a
            // catalogue story; the base address only shapes the returned story JSON.
            App.Backend.Store.ApplyQueueEvents(App.Backend.BaseAddress.ToString(), token, new JsonObject {
                ["list_type"] = "listening",
                ["queue_events"] = new JsonArray(new JsonObject { ["action"] = "add", ["position"] = 0, ["story_id"] = 105 }),
            });

            SignIn(email, Password);
            App.Until(() => App.Locator.Listener.ListeningPlaylist.Value?.QueuedStories.Value.Select(story => story.Id).SequenceEqual(new[] { 105 }) == true);
            SignOut();
            // The guest is a new listener with a queue of its own.
            App.Until(() => App.Locator.Listener.ListeningPlaylist.Value?.QueuedStories.Value.Count == 0);
        }

        [Fact]
        public void GuestProfileOpensSignInScreensDonationAndMail()
        {
            OpenProfile();
            App.Device.Tap("createAccountBtn");
            Assert.NotNull(App.Device.Find("create_account_title"));
            App.Device.Back();
            App.Device.Tap("loginBtnProfileFrag");
            Assert.NotNull(App.Device.Find("sign_in_button"));
            App.Device.Back();

            App.Device.Tap("donate_header_action_btn");
            Assert.Equal("https://www.radio-station.example/donate", LastOutside().Data.ToString());
            App.Device.Tap("sendemail_btn");
            var mail = Assert.IsType<Android.Content.Intent>(LastOutside().GetParcelableExtra(Android.Content.Intent.ExtraIntent));
            Assert.Equal("mailto:letters@radio-station.example", mail.Data.ToString());
            App.Home();
        }

        [Fact]
        public void PreferencesShowTheBackendsSettingsAndSaveChanges()
        {
            var (email, token) = NewUser("Pref");
            // push_breaking is left at its default of false, so the three switches, in the order
            // this test expects them, should read false, true, false.
            App.Backend.Store.SaveListener(token, new JsonObject { ["push_announcements"] = true, ["wifi_story_download"] = false });
            SignIn(email, Password);
            OpenProfile();
            App.Device.Tap("PREFERENCES");
            Switch Option(int n) => App.Device.Find<Switch>("switchButton", n);
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(n => Option(n).Checked));

            App.Device.Tap("switchButton", 0);
            // Polls the backend with the user's own token, so the wait ends only once the app has
            // saved the change.
            App.Until(() => (bool)App.Backend.Store.CurrentListener(token)["push_breaking"]);
            App.Device.Tap("switchButton", 2);
            App.Until(() => (bool)App.Backend.Store.CurrentListener(token)["wifi_story_download"]);
            Assert.True(Option(0).Checked && Option(2).Checked);
            SignOut();

            // The guest has settings of its own, and its changes stay its own.
            OpenProfile();
            App.Device.Tap("PREFERENCES");
            // A new listener starts with both push settings false and Wi-Fi story download true,
            // matching ListenerRec's initial values.
            Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(n => Option(n).Checked));
            App.Device.Tap("switchButton", 2);
            // The guest's token lets the test read the guest listener directly, separately from
            // the signed-in user's.
            var guest = ((AccountService)App.Locator.AccountService).Token.Value.Value;
            App.Until(() => !(bool)App.Backend.Store.CurrentListener(guest)["wifi_story_download"]);
            // The user's listener still has the value saved before sign-out, so the guest's change
            // did not reach it.
            Assert.True((bool)App.Backend.Store.CurrentListener(token)["wifi_story_download"]);
            App.Home();
        }

        [Fact]
        public void ViewTutorialShowsTheTutorialAgain()
        {
            App.Home();
            // Dismisses any tutorial pages still showing so the check below starts with the
            // tutorial closed.
            foreach (var layout in new[] { "layout_tut1", "layout_tut2", "layout_tut3" })
                if (App.Device.Find(layout) != null) App.Device.Tap(layout);
            Assert.Null(App.Device.Find("layout_tut1"));
            OpenProfile();
            App.Device.Tap("PREFERENCES");
            var homes = Platform.Activities.Count;
            App.Device.Tap("viewTutorialButton");
            App.Until(() => App.Device.Find("layout_tut1") != null);
            // One new Home in place of the one finished.
            Assert.Equal(homes, Platform.Activities.Count);
            App.Home();
        }

        [Fact]
        public void SubscriptionsListWhatTheListenerFollowsAndUnsubscribeRemovesIt()
        {
            var (email, token) = NewUser("Subs");
            // Needs a catalogue with at least two podcasts and three authors.
            var podcast = Catalogue().Podcasts[1];
            var author = Catalogue().Authors[2];
            App.Backend.Store.Subscribe(token, new JsonObject { ["taxonomy_type"] = "podcast", ["taxonomy_id"] = podcast.Id });
            SignIn(email, Password);
            OpenProfile();
            // Header 0 is expected to count podcasts and header 1 authors; the wait covers loading
            // the subscriptions after sign-in.
            App.Until(() => App.Device.Find<TextView>("subsHeaderType", 0).Text == "1" && App.Device.Find<TextView>("subsHeaderType", 1).Text == "0");

            App.Device.Tap("accordianHeaderwas", 0);
            Assert.Equal(podcast.Name, App.Device.Find<TextView>("itemname").Text);
            // A second tap on the same header is expected to collapse it again.
            App.Device.Tap("accordianHeaderwas", 0);
            Assert.Null(App.Device.Find("itemname"));

            // Followed elsewhere (an author's page) while the profile is open.
            App.Locator.Listener.SubscribeToTaxonomy("author", author.Id).Subscribe();
            App.Until(() => App.Device.Find<TextView>("subsHeaderType", 1).Text == "1");
            App.Device.Tap("accordianHeaderwas", 1);
            Assert.Equal(author.Name, App.Device.Find<TextView>("itemname").Text);
            App.Device.Tap("unsubscribeItemButton");
            App.Until(() => App.Device.Find<TextView>("subsHeaderType", 1).Text == "0");
            Assert.Null(App.Device.Find("itemname"));
            // Store.Subscriptions filters by kind, so these checks confirm that only the author
            // subscription was removed.
            Assert.Empty(App.Backend.Store.Subscriptions(token, "author"));
            Assert.Single(App.Backend.Store.Subscriptions(token, "podcast"));
            // Once the tab is left, a change no longer reaches its views.
            var authors = App.Device.Find<TextView>("subsHeaderType", 1);
            App.Device.Tap("PREFERENCES");
            App.Locator.Listener.SubscribeToTaxonomy("author", author.Id).Subscribe();
            App.Until(() => App.Locator.Listener.SubscribedAuthorsList.Value.Count == 1);
            App.Device.Wait(TimeSpan.FromMilliseconds(300));
            // The app's list now holds the author, but the view kept from the left tab should
            // still show the old count.
            Assert.Equal("0", authors.Text);
            SignOut();
        }
    }
}
