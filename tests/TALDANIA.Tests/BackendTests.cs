/*
 * Checks that the account service, taken from the app's locator, creates an anonymous listener and
 * that the current token names that same listener and is not a user's.
 */
using System;
using System.Reactive.Linq;
using Xunit;

namespace TALDANIA.Tests
{
    /// <summary>The app's services, as ViewModelLocator joins them, against the backend stand-in.</summary>
    public class BackendTests
    {
        static IAccountService Accounts
        {
            // App.Device is read only for what reading it does. Its value is discarded before the
            // locator is asked for the service.
            get { _ = App.Device; return App.Locator.AccountService; }
        }

        [Fact]
        public void TheAnonymousListenerIsCreatedAndReadBack()
        {
            var listener = Accounts.CurrentListener().Wait();
            var token = Accounts.CurrentToken().Take(1).Wait();

            Assert.False(token.IsUser);
            Assert.Equal(token.ListenerId, listener.Id);
        }
    }
}
