/*
 * Defines the account operations, all but AppSettings returning observables. They cover token and
 * listener creation, sign-up, sign-in by password or token, sign-out and quick authentication
 * requests, and user and settings access. They also cover notification registration, story
 * progress, playlist syncing, taxonomy subscriptions and raw HTTP calls.
 */
using System;
using System.Collections.Generic;
using System.Json;

namespace TALDANIA
{
    public interface IAccountService
    {
        IObservable<Token> CurrentToken();
        IObservable<Token> CreateListener();

        IObservable<User> CreateUserAccount(string emailOrPhone, string firstName, string lastName, string password);
        IObservable<bool> AuthenticateUser(string username, string password);
        /// <summary>
        /// This overload signs in with a token alone, in place of a username and password.
        /// </summary>
        IObservable<bool> AuthenticateUser(string token);
        IObservable<bool> SignOut();
        IObservable<bool> RequestQuickAuthentication(string emailOrPhone);

        IObservable<Listener> CurrentListener();
        IObservable<User> CurrentUser();
        Settings AppSettings();

        IObservable<bool> RegisterForNotifications();

        IObservable<StoryProgress> StoryProgress(int storyId);
        IObservable<bool> UpdateStoryProgress(int storyId, float position);

        IObservable<Playlist> FetchPlaylistForName(string listType);
        IObservable<bool> SyncPlaylistEvents(string playlistName, IList<PlaylistEvent> events);

        IObservable<IList<TaxonomySubscription>> TaxonomySubscriptions(string kind);
        IObservable<bool> SubscribeToTaxonomy(string kind, int taxonomyId);
        IObservable<bool> UnsubscribeFromTaxonomy(string kind, int taxonomyId);

        IObservable<bool> SaveListener(Listener listener);

        /// <summary>
        /// The flags deleteInstead and putInstead, both false by default, let these two methods
        /// stand in for delete and put requests.
        /// </summary>
        IObservable<string> HttpGetRequest(string requestUri, bool deleteInstead = false);
        IObservable<string> HttpPostRequest(string requestUri, JsonValue body, bool putInstead = false);
    }
}
