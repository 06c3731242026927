// Starts a scene through the player's builders, as the program does, with a fresh save folder.
using System;
using System.IO;
using Musync.Player;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Musync.Tests
{
    public abstract class Play : IDisposable
    {
        static bool registered;
        protected readonly string data = Path.Combine(Path.GetTempPath(), "musync-test-" + Guid.NewGuid().ToString("N"));

        protected Play()
        {
            Environment.SetEnvironmentVariable("MUSYNC_DATA", data);
            Engine.Reset();
            UserMemory.SwitchUserMemory();
            if (!registered) Scenes.Register();
            registered = true;
        }

        protected static void Start(string scene) { Engine.Start(scene); }
        protected static void Run(params string[] commands) { foreach (var c in commands) Commands.Run(c); }

        /// <summary>Runs frames until the scene is asked for (a scene this build lacks stops there too).</summary>
        protected static void RunUntilLoad(string scene, int maxFrames = 6000)
        {
            for (int i = 0; i < maxFrames && !Engine.LoadedScenes.Contains(scene); i++)
            {
                try { Engine.Frame(); }
                catch (InvalidOperationException e) when (e.Message.Contains(scene)) { }
            }
            Xunit.Assert.Contains(scene, Engine.LoadedScenes);
        }

        /// <summary>A play scene started directly, with the setting the speed panel writes before every play.</summary>
        protected static T StartPlay<T>(string scene) where T : UnityEngine.Object
        {
            PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t0\n");
            Start(scene);
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>Runs frames until a play's clock is a frame short of the time, then a finger at x (y 500),
        /// held the given seconds (default one frame), then lifted.</summary>
        protected static void TouchAt(BMSLib.IBMSPlayer player, long ticks, float x, float seconds = 0)
        {
            while (player.PlayTicks + 166666L < ticks) Engine.Frame();
            Commands.Touch(x, 500, (int)(seconds * 60), x, 500);
        }

        /// <summary>Runs frames until a play's clock reaches the time.</summary>
        protected static void RunTo(BMSLib.IBMSPlayer player, long ticks)
        {
            while (player.PlayTicks < ticks) Engine.Frame();
        }

        public void Dispose()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("MUSYNC_DATA", null);
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }
    }
}
