// The build's scene list: the order gives the build indexes (0 is the login scene). A scene whose builder is
// null is not in this build yet.
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene("LoginScene", null);
            Engine.RegisterScene("SplashScene", SplashScene);
        }
    }
}
