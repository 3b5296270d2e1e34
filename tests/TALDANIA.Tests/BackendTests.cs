using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Xunit;

namespace TALDANIA.Tests
{
    /// <summary>The app's services, as ViewModelLocator joins them, against the backend stand-in.</summary>
    public class BackendTests
    {
        static IAccountService Accounts
        {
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

        [Fact]
        public void AWrongPasswordReachesTheCallerAsTheBackendsMessage()
        {
            var error = Assert.Throws<ArgumentException>(() => Accounts.AuthenticateUser("listener@example.com", "wrong").Wait());

            Assert.Contains("password", error.Message);
            Assert.NotEqual(true, Accounts.CurrentToken().Take(1).Wait()?.IsUser);
        }

        [Fact]
        public void AQueueEventBatchIsAppliedInOrder()
        {
            var events = new List<PlaylistEvent> {
                new PlaylistEvent { EventAction = "add", StoryId = 101, Position = 0 },
                new PlaylistEvent { EventAction = "add", StoryId = 102, Position = 0 },
                new PlaylistEvent { EventAction = "add", StoryId = 103, Position = 2 },
                new PlaylistEvent { EventAction = "move", StoryId = 103, Position = 0 },
                new PlaylistEvent { EventAction = "remove", StoryId = 101 },
            };

            Assert.True(Accounts.SyncPlaylistEvents("backend_test", events).Wait());
            var stories = Accounts.FetchPlaylistForName("backend_test").Wait().QueuedStories.Value;

            Assert.Equal(new[] { 103, 102 }, stories.Select(story => story.Id));
        }

        [Fact]
        public void TermSearchPagesWithoutRepeats()
        {
            var stories = App.Locator.StoryService;
            var pages = Enumerable.Range(0, 4).Select(page => stories.StoriesForTerm("tags.id", 3, page * 3, 3).Wait()).ToList();

            var ids = pages.SelectMany(page => page.Select(story => story.Id)).ToList();
            Assert.Equal(3, pages[0].Count);
            Assert.NotEmpty(pages[1]);
            Assert.Empty(pages[3]);
            Assert.Equal(ids.Count, ids.Distinct().Count());
            Assert.All(pages.SelectMany(page => page), story => Assert.Contains(story.Tags, tag => tag.Id == 3));
        }
    }
}
