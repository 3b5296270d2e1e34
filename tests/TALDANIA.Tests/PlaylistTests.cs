/*
 * Unit tests of Playlist on its own: stories carry only an id and a title, and Ids blocks on the
 * first list Contents gives. Each operation returns an observable whose one value tells whether
 * the playlist changed.
 */
using System.Linq;
using System.Reactive.Linq;
using Xunit;

namespace TALDANIA.Tests
{
    public class PlaylistTests
    {
        static Story StoryWith(int id) => new Story { Id = id, Title = "Story " + id };

        static int[] Ids(Playlist playlist) => playlist.Contents().Take(1).Wait().Select(story => story.Id).ToArray();

        [Fact]
        public void AddRefusesDuplicatesAndAppendsOutOfRange()
        {
            var playlist = new Playlist();
            Assert.True(playlist.AddStory(StoryWith(1)).Wait());
            Assert.True(playlist.AddStory(StoryWith(2), 0).Wait());
            // Position 5 lies past the two stories present, so 3 is appended.
            Assert.True(playlist.AddStory(StoryWith(3), 5).Wait());
            // This is a new object with an existing id, so stories are matched by id and the add
            // is refused.
            Assert.False(playlist.AddStory(StoryWith(1)).Wait());

            Assert.Equal(new[] { 2, 1, 3 }, Ids(playlist));
        }

        [Fact]
        public void MoveAndRemoveByStoryAndById()
        {
            var playlist = new Playlist();
            foreach (var id in new[] { 1, 2, 3, 4 })
                playlist.AddStory(StoryWith(id)).Wait();

            // 1 moves from index 0 to index 2, giving 2, 3, 1, 4: the index is the story's
            // position after the move.
            Assert.True(playlist.MoveStory(StoryWith(1), 2).Wait());
            Assert.Equal(new[] { 2, 3, 1, 4 }, Ids(playlist));
            Assert.True(playlist.MoveStory(StoryWith(2), 3).Wait());
            Assert.Equal(new[] { 3, 1, 4, 2 }, Ids(playlist));

            Assert.True(playlist.RemoveStory(StoryWith(4)).Wait());
            Assert.True(playlist.RemoveStory(3).Wait());
            // Removing an id that is no longer there gives false.
            Assert.False(playlist.RemoveStory(3).Wait());
            Assert.Equal(new[] { 1, 2 }, Ids(playlist));
            Assert.True(playlist.RemoveAllStories().Wait());
            Assert.Empty(Ids(playlist));
        }
    }
}
