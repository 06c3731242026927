using System;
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
            var e = Assert.Throws<InvalidOperationException>(() => Run("wait 1"));
            Assert.Contains("SelectSongScene", e.Message);
            Assert.Equal(new[] { "SplashScene", "SelectSongScene" }, Engine.LoadedScenes);
        }
    }
}
