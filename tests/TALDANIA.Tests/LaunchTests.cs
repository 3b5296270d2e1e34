/*
 * Opens the news tab from home and checks that a listed headline is one of the catalogue's teaser
 * titles. It then checks that the shared HttpClient holds exactly one x-platform default header
 * value, so the header was not added more than once.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using GalaSoft.MvvmLight.Ioc;
using Android.Widget;
using TALDANIA.Api;
using Xunit;

namespace TALDANIA.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LauncherOpensNewsWithTheBackendsStories()
        {
            var device = App.Device;
            App.Home();
            device.Tap("navigation_news");
            App.Until(() => device.Count("story_headline_small") > 2);
            var titles = Catalogue.Load(Path.Combine(AppContext.BaseDirectory, "catalogue.json")).Stories.Select(story => story.TeaserTitle);
            Assert.Contains(device.Find<TextView>("story_headline_small", 2).Text, titles);
            // Every request went out with the platform headers once.
            Assert.Single(SimpleIoc.Default.GetInstance<HttpClient>().DefaultRequestHeaders.GetValues("x-platform"));
        }
    }
}
