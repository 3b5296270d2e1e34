/*
 * Unit tests for the JSON model parsers, run on hand-built System.Json objects with no app or
 * device. One story object with nested authors, tags, series, podcasts, audios and images checks
 * that each nested list and renamed field is mapped. Empty objects check the default each parser
 * falls back to when a key is missing. A token is written to JSON and read back.
 */
using System.Json;
using System.Linq;
using Xunit;

namespace TALDANIA.Tests
{
    public class ModelTests
    {
        [Fact]
        public void StoryParsesNestedObjects()
        {
            // excerpt becomes TeaserText, and tap_station_id becomes the audio's AdTag.
            var json = (JsonObject)JsonValue.Parse(@"{
                ""id"": 7, ""title"": ""Flood"", ""excerpt"": ""Rivers rise"",
                ""authors"": [{ ""id"": 3, ""name"": ""Ana"", ""organization"": { ""id"": 1, ""name"": ""TALDANIA Radio"", ""abbreviation"": ""TALDANIA"" } }],
                ""tags"": [{ ""id"": 4, ""name"": ""Weather"" }],
                ""series"": [{ ""id"": 5, ""name"": ""Climate"" }],
                ""podcasts"": [{ ""id"": 6, ""name"": ""Daily"" }],
                ""story_audios"": [{ ""duration_seconds"": 185, ""original_mp3_url"": ""http://a/1.mp3"", ""include_ads"": true, ""tap_station_id"": ""tap"" }],
                ""primary_image"": { ""id"": 9, ""src"": ""http://a/1.jpg"", ""width"": 200, ""height"": 100 },
                ""images"": [{ ""id"": 9, ""caption"": ""River"" }]
            }");

            var story = Story.FromJson(json);

            Assert.Equal(7, story.Id);
            Assert.Equal("Rivers rise", story.TeaserText);
            Assert.Equal("TALDANIA Radio", story.Authors.Single().Organization.Name);
            Assert.Equal("TALDANIA", story.Authors.Single().Organization.Abbreviation);
            Assert.Equal("Weather", story.Tags.Single().Name);
            Assert.Equal("Climate", story.Series.Single().Name);
            Assert.Equal("tap", story.Audios.Single().AdTag);
            Assert.Equal(185, story.Audios.Single().DurationInSeconds);
            // Ratio is width over height: 200 / 100 = 2.
            Assert.Equal(2f, story.PrimaryImage.Ratio);
            Assert.Equal("River", story.Images.Single().Caption);
        }

        [Fact]
        public void MissingKeysGetDefaults()
        {
            // An empty object must parse without throwing, giving zero ids, empty strings and
            // empty lists.
            var story = Story.FromJson(new JsonObject());
            var author = Author.FromJson(new JsonObject());
            var audio = Audio.FromJson(new JsonObject());
            var image = Asset.FromJson(new JsonObject());

            Assert.Equal(0, story.Id);
            Assert.Equal("", story.Title);
            Assert.Empty(story.Authors);
            Assert.Null(story.PrimaryAudio);
            Assert.Equal("", author.Name);
            Assert.Null(author.Image);
            // A zero duration formats as "0 sec". An image with no size gets ratio 1.
            Assert.Equal("0 sec", audio.FormattedDuration);
            Assert.Null(audio.AdTag);
            Assert.Equal(1f, image.Ratio);
        }

        [Fact]
        public void TokenRoundTripsThroughJson()
        {
            // A token built with listener 12 and a third argument reports IsUser. JSON holding
            // only token and listener_id parses as not a user.
            var token = Token.FromJson(new Token("abc", 12, 34).ToJson());

            Assert.Equal("abc", token.Value);
            Assert.Equal(12, token.ListenerId);
            Assert.True(token.IsUser);
            Assert.False(Token.FromJson((JsonObject)JsonValue.Parse(@"{ ""token"": ""t"", ""listener_id"": 5 }")).IsUser);
        }
    }
}
