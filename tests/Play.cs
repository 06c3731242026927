// Starts a scene through the player's builders, as the program does, with a fresh save folder.
using System;
using System.IO;
using Musync.Player;
using Musync.Server;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Musync.Tests
{
    /// <summary>
    /// Base of every scene test. Each instance gets its own save folder through MUSYNC_DATA, and
    /// the engine is reset both on construction and in Dispose. Engine state is static, so the
    /// assembly attribute above turns off parallel runs.
    /// </summary>
    public abstract class Play : IDisposable
    {
        static bool registered;
        /// <summary>
        /// Read once, when the type loads. Dispose can then put back the process's own proxy after
        /// Serve has replaced it.
        /// </summary>
        static readonly string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
        protected StandInServer server;
        protected readonly string data = Path.Combine(Path.GetTempPath(), "musync-test-" + Guid.NewGuid().ToString("N"));

        protected Play()
        {
            // This must be set before SwitchUserMemory, so that the save is read from the new,
            // empty folder.
            Environment.SetEnvironmentVariable("MUSYNC_DATA", data);
            Engine.Reset();
            UserMemory.SwitchUserMemory();
            AdvSettingScript.ChooseSceneInt = 0;    // as the game starts; a song select before sets it from the save
            AssetBundleManager.assetBundleMap.Clear();  // a fresh start has no bundle loaded (Engine.Reset unloads the stand-in's)
            // The flag is static and outlives each test instance, so the scenes are registered
            // only once per process.
            if (!registered) Scenes.Register();
            registered = true;
        }

        /// <summary>A stand-in server of the test's own, answering from the folder (default: its own answers), as HTTP_PROXY.</summary>
        protected void Serve(string answers = null)
        {
            server = new StandInServer(0, answers);
            Environment.SetEnvironmentVariable("HTTP_PROXY", server.Address);
        }

        protected static void Start(string scene) { Engine.Start(scene); }
        protected static void Run(params string[] commands) { foreach (var c in commands) Commands.Run(c); }

        /// <summary>Runs frames until the scene is asked for (a scene this build lacks stops there too).</summary>
        protected static void RunUntilLoad(string scene, int maxFrames = 6000)
        {
            // The loop stops as soon as the scene is listed. An InvalidOperationException whose
            // message names the scene is swallowed, and the Contains check below decides the
            // outcome.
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
            // Scene choice 0 is written here, as the speed panel would, because a play started
            // directly never passes through that panel.
            PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t0\n");
            Start(scene);
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        // The play clock counts ticks of 100 ns. A touch lands on a note when PlayTicks + JudgeCompensate (-43 ms)
        // meets the note's time (display -1 ms): OnTime after it.
        protected const long Second = 10000000L, Frame = 166666L, OnTime = 420000L;

        /// <summary>Runs frames until the play clock is within a frame of the ticks, then touches x (held the given seconds while it moves to x2).</summary>
        protected static void TouchAt(BMSLib.IBMSPlayer player, long ticks, float x, float seconds = 0, float x2 = -1)
        {
            while (player.PlayTicks + Frame < ticks) Engine.Frame();
            // Hold time is counted in frames at 60 per second, so 1.2 s gives 72 frames. A
            // negative x2 means a tap in place. Both ends use y 500.
            Commands.Touch(x, 500, (int)(seconds * 60), x2 < 0 ? x : x2, 500);
        }

        /// <summary>Runs frames until a play's clock reaches the time.</summary>
        protected static void RunTo(BMSLib.IBMSPlayer player, long ticks)
        {
            while (player.PlayTicks < ticks) Engine.Frame();
        }

        public void Dispose()
        {
            // This undoes Serve in reverse order: the server is stopped first, then the proxy the
            // process started with is put back.
            server?.Dispose();
            Environment.SetEnvironmentVariable("HTTP_PROXY", proxy);
            Engine.Reset();
            Environment.SetEnvironmentVariable("MUSYNC_DATA", null);
            Environment.SetEnvironmentVariable("MUSYNC_NETWORK", null);
            // The save folder is removed last, after the engine reset and the clearing of the
            // variables that point to it.
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }
    }
}
