// The start: registers the scenes, loads build index 0 (or the scene named on the command line, as the
// editor's Play button would), then runs the commands read from stdin, one a line.
using System;
using UnityEngine;

namespace Musync.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.Register();
            try
            {
                Engine.Start(args.Length > 0 ? args[0] : null);
                string line;
                while (!Engine.HasQuit && (line = Console.ReadLine()) != null) Commands.Run(line);
                Engine.Quit();
                return 0;
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine("error: " + e.Message);
                return 1;
            }
        }
    }
}
