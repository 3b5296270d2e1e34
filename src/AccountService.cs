/*
 * Wraps the account side of a REST API in Rx observables, built on the request helpers of the
 * authenticated base class. Each public method builds a relative path and, where needed, a
 * JsonObject body, sends it, and maps the response text to a model or a bool, with Take(1) capping
 * the result at one value. Calls that get a token back hand it to UpdateToken. CurrentListener
 * ties the token state together: it migrates a legacy token, fetches the listener when a token
 * exists, or creates an anonymous listener token and tries once more.
 * didRegisterForRemoteNotifications is the only state the class keeps itself.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Json;

namespace TALDANIA
{
    public class AccountService : AuthenticatedHttpService, IAccountService
    {
        /// <summary>
        /// Starts false in each instance and is set only inside RegisterForNotifications, after its
        /// PUT emits a response.
        /// </summary>
        bool didRegisterForRemoteNotifications;

        public AccountService(HttpClient client, IDeviceService deviceService) : base(client, deviceService)
        {
        }

        /// <summary>
        /// Sends the credentials to user_token; the bool is true only when the response parses into
        /// a token, and only then is the token stored.
        /// </summary>
        public IObservable<bool> AuthenticateUser(string username, string password)
        {
            var path = "user_token";

            var requestContent = new JsonObject();
            requestContent.Add("email_or_phone", username);
            requestContent.Add("password", password);

            return HttpPostRequest(path, requestContent).Select(content => {
                var json = JsonValue.Parse(content) as JsonObject;
                var token = TALDANIA.Token.FromJson(json);
                if (token != null)
                {
                    UpdateToken(token);
                }
                return (token != null);
            }).Take(1);
        }

        /// <summary>
        /// Same flow as the password overload, but the body carries just the given token under
        /// magic_token and goes to exchange_token.
        /// </summary>
        public IObservable<bool> AuthenticateUser(string token)
        {
            var path = "exchange_token";

            var requestContent = new JsonObject();
            requestContent.Add("magic_token", token);

            return HttpPostRequest(path, requestContent).Select(content => {
				var json = JsonValue.Parse(content) as JsonObject;
                var userToken = TALDANIA.Token.FromJson(json);
                if (userToken != null)
                {
                    UpdateToken(userToken);
                }
                return (userToken != null);
            }).Take(1);
        }

        public IObservable<Listener> CurrentListener()
        {
            return CurrentListener(true);
        }

        /// <summary>
        /// Three outcomes, checked in order: migrate a legacy token, fetch listeners/me with the
        /// current token, or create a listener token and recurse once.
        /// </summary>
        public IObservable<Listener> CurrentListener(bool autoCreateListener)
        {
            // If we have a legacy token, migrate it to a token.
            if (HasToken())
            {
                // Migration wins over the normal fetch, and MigrateLegacy itself ends by calling
                // CurrentListener again once the exchange is done.
                if (HasLegacyToken())
                    return MigrateLegacy();

                return HttpGetRequest("listeners/me").Select(content => {
                    var listenerJson = JsonValue.Parse(content) as JsonObject;
                    return TALDANIA.Listener.FromJson(listenerJson);
                }).Take(1);
            }
            else if (autoCreateListener)
            {
                // The nested call passes false, so if the new token still fails HasToken the chain
                // ends with a null listener instead of creating listeners over and over.
                return CreateListener().SelectMany(token => CurrentListener(false));
            }
            else
            {   
                // Observable.Return emits this null and completes without any request.
                return Observable.Return<Listener>(null);
            }
        }

        public IObservable<User> CurrentUser()
        {
            var path = "users/me";

            return HttpGetRequest(path).Select(content => {
                var json = JsonValue.Parse(content) as JsonObject;
                return TALDANIA.User.FromJson(json);
            }).Take(1);
        }

        public override IObservable<bool> SignOut()
        {
            // The cached token is removed first, so CurrentListener creates a new anonymous
            // listener whose token replaces the user's.
            RemoveCachedToken();
            // Every listener, a null one included, maps to true, so the bool reports that the
            // follow-up lookup finished, not what it found.
            return CurrentListener().Select(listener => true);
        }

        /// <summary>
        /// Posts with no body. Unlike AuthenticateUser, the parsed token goes to UpdateToken and is
        /// emitted without a null check.
        /// </summary>
        public IObservable<Token> CreateListener()
        {
            var path = "listener_token";

            return HttpPostRequest(path, null).Select(content => {
                var json = JsonValue.Parse(content) as JsonObject;
                var token = TALDANIA.Token.FromJson(json);
                UpdateToken(token);
                return token;
            }).Take(1);
        }

        /// <summary>
        /// Returns the parsed User but stores no token, so the current listener token stays in
        /// place.
        /// </summary>
        public IObservable<User> CreateUserAccount(string emailOrPhone, string firstName, string lastName, string password)
        {
            var path = "users/external";

            var requestContent = new JsonObject();
            requestContent.Add("email_or_phone", emailOrPhone);
            requestContent.Add("first_name", firstName);
            requestContent.Add("last_name", lastName);
            requestContent.Add("password", password);

            return HttpPostRequest(path, requestContent).Select(content => {
				var json = JsonValue.Parse(content) as JsonObject;
                return TALDANIA.User.FromJson(json);
            }).Take(1);
        }

        public IObservable<bool> RequestQuickAuthentication(string emailOrPhone)
        {
            var path = "users/recovery_requests";

            var requestContent = new JsonObject();
            // An email address or a phone number is sent under the same email key, with
            // recovery_method set to magic.
            requestContent.Add("email", emailOrPhone);
            requestContent.Add("recovery_method", "magic");

            // Here and in the other bool-returning writes below, the response body is ignored and
            // true only says that a response arrived.
            return HttpPostRequest(path, requestContent).Select(content => {
                return true;
            }).Take(1);
        }

        public IObservable<StoryProgress> StoryProgress(int storyId)
        {
            var path = $"listeners/me/story_progress?story_id={storyId}";

            return HttpGetRequest(path).Select(content => {
                var json = JsonValue.Parse(content) as JsonObject;
                return TALDANIA.StoryProgress.FromJson(json);
            }).Take(1);
        }

        public IObservable<bool> UpdateStoryProgress(int storyId, float position)
        {
            var path = $"listeners/me/story_progress";

            var requestContent = new JsonObject();
            // The percentage is sent as a string in the invariant culture, not as a JSON number.
            requestContent.Add("percent_played", position.ToString(CultureInfo.InvariantCulture));
            // story_id, by contrast, goes as a JSON number; for position 0.5f the body holds
            // percent_played "0.5" even where the device culture would write 0,5.
            requestContent.Add("story_id", storyId);

            return HttpPutRequest(path, requestContent).Select(content => {
                return true;
            }).Take(1);
        }

        public IObservable<IList<TaxonomySubscription>> TaxonomySubscriptions(string kind)
        {
            var path = $"listeners/me/subscriptions?taxonomy_type={kind}";

            return HttpGetRequest(path).Select(content => {
                var subscriptions = new List<TaxonomySubscription>();
                // The response must be a JSON array; each element becomes one subscription, in
                // array order.
                var results = JsonValue.Parse(content) as JsonArray;
                foreach (var result in results)
                {
                    subscriptions.Add(TALDANIA.TaxonomySubscription.FromJson(result as JsonObject));
                }
                return subscriptions;
            }).Take(1);
        }

        /// <summary>
        /// Subscribing posts both values in a body, while UnsubscribeFromTaxonomy sends the same
        /// two values in the query string of a DELETE.
        /// </summary>
        public IObservable<bool> SubscribeToTaxonomy(string kind, int taxonomyId)
        {
            var path = $"listeners/me/subscriptions";

            var requestContent = new JsonObject();
            requestContent.Add("taxonomy_id", taxonomyId);
            requestContent.Add("taxonomy_type", kind);

            return HttpPostRequest(path, requestContent).Select(content => {
                return true;
            }).Take(1);
        }

        public IObservable<bool> UnsubscribeFromTaxonomy(string kind, int taxonomyId)
        {
            var path  = $"listeners/me/subscriptions?taxonomy_type={kind}&taxonomy_id={taxonomyId}";

            return HttpDeleteRequest(path).Select(content => {
                return true;
            }).Take(1);
        }

        public IObservable<Playlist> FetchPlaylistForName(string listType)
        {
            var path = $"listeners/me/queues?list_type={listType}";

            return HttpGetRequest(path).Select(content => {
                var queueArray = JsonValue.Parse(content) as JsonArray;
                // FromJson receives only the array, so the name is set from listType afterwards.
                var playlist = TALDANIA.Playlist.FromJson(queueArray);
                playlist.Name = listType;
                return playlist;
            }).Take(1);
        }

        public IObservable<bool> SyncPlaylistEvents(string listType, IList<PlaylistEvent> playlistEvents)
        {
            var queueEvents = new JsonArray();
            // Events keep the order of playlistEvents; an empty list still sends an empty
            // queue_events array.
            foreach (var queueEvent in playlistEvents)
            {
                var evJson = new JsonObject();
                evJson.Add("action", queueEvent.EventAction);
                evJson.Add("position", queueEvent.Position);
                evJson.Add("story_id", queueEvent.StoryId);
                queueEvents.Add(evJson);
            }

            var requestContent = new JsonObject();
            requestContent.Add("list_type", listType);
            requestContent.Add("queue_events", queueEvents);

            var path = $"listeners/me/queues";

            return HttpPutRequest(path, requestContent).Select(content => {
                return true;
            }).Take(1);
        }

        // User Settings
        public Settings AppSettings()
        {
            // A new Settings instance is returned on every call; nothing is cached here.
            return new Settings();
        }

        public IObservable<bool> SaveListener(Listener listener)
        {
            var path = $"listeners/me";

            // Only the two push flags and the Wi-Fi download flag are sent; other Listener fields
            // are not saved by this call.
            var requestContent = new JsonObject();
            requestContent.Add("push_breaking", listener.PushBreakingNews);
            requestContent.Add("push_announcements", listener.PushAnnouncements);
            requestContent.Add("wifi_story_download", listener.WifiDownloadsOnly);

            return HttpPutRequest(path, requestContent).Select(content => {
                return true;
            }).Take(1);
        }

        public IObservable<bool> RegisterForNotifications()
        {
            var query = $"listeners/me/notification_tokens";
            // Each token DeviceService emits maps to an inner observable, and Switch drops a
            // pending PUT when a newer token arrives. Take(1) ends the result after the first
            // bool: false for a null token or an instance already registered, true after a PUT
            // that emits a response.
            return DeviceService.RegisterForNotifications().Select((token) => {
                // The flag is set once the PUT succeeds, so a failed PUT leaves a later
                // registration in this instance free to try again.
                if (token != null && !didRegisterForRemoteNotifications)
                {
                    // The environment is sent as the fixed string production.
                    var appEnv = "production";

                    var requestContent = new JsonObject();
                    requestContent.Add("platform", DeviceService.Platform());
                    requestContent.Add("device_token", token);
                    requestContent.Add("app_environment", appEnv);

                    return HttpPutRequest(query, requestContent).Select((content) => {
                        didRegisterForRemoteNotifications = true;
                        return true;
                    });
                }
                else
                {
                    return Observable.Return<bool>(false);
                }
            }).Switch().Take(1);
        }

        /// <summary>
        /// Exchanges the temporary token kept under the device key token for a listener token.
        /// Select yields an observable per response, which Switch flattens, and Take(1) keeps the
        /// first listener.
        /// </summary>
        private IObservable<Listener> MigrateLegacy()
        {
            var path = "exchange_listener_token";

            var requestContent = new JsonObject();
            requestContent.Add("temporary_token", DeviceService.StringForKey("token"));

            return HttpPostRequest(path, requestContent).Select(content => {
                var json = JsonValue.Parse(content) as JsonObject;
                var token = TALDANIA.Token.FromJson(json);
				if (token != null)
				{
                    // With the new token stored, CurrentListener runs again to fetch or create the
                    // listener.
                    UpdateToken(token);
                    return CurrentListener();
                }
                else
                {
                    // An exchange that parses to no token is handled like a failure: SignOut
                    // removes the cached token, then the listener is looked up again through
                    // CurrentListener.
                    SignOut();
                    return CurrentListener();
                }
            }).Switch().Take(1).Catch((Exception ex) => {
                SignOut();
                return CurrentListener();
            });
        }
    }
}
