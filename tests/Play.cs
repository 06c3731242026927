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

        public void Dispose()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("MUSYNC_DATA", null);
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }
    }
}
