/*
 * Starts the splash scene and checks that it moves on to song select on its own within about a
 * second.
 */
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    public class SplashTests : Play
    {
        [Fact]
        public void SplashGoesOnToSongSelect()
        {
            Start("SplashScene");
            Run("wait 0.05");
            Assert.NotNull(GameObject.Find("ComeFromSplash"));
            Run("wait 1");
            // Only these two scenes have loaded, in this order.
            Assert.Equal(new[] { "SplashScene", "SelectSongScene" }, Engine.LoadedScenes);
            // The ComeFromSplash object found early is gone once song select has loaded.
            Assert.Null(GameObject.Find("ComeFromSplash"));
        }
    }
}
