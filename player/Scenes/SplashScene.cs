/*
 * Creates the splash controller; the scene holds nothing else.
 */
namespace Musync.Player
{
    public static partial class Scenes
    {
        static void SplashScene()
        {
            Build.Add<SplashController>("SplashController");
        }
    }
}
