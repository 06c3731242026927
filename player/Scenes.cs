// The build's scene list: the order gives the build indexes (0 is the login scene). A scene whose builder is
// null is not in this build yet.
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene("LoginScene", LoginScene);
            // the iOS build's first scene (its index 0, in place of LoginScene); start it by name here
            Engine.RegisterScene("CheckUpdateScene", CheckUpdateScene);
            Engine.RegisterScene("SplashScene", SplashScene);
            Engine.RegisterScene("SelectSongScene", SelectSongScene);
            Engine.RegisterScene("ShopScene", ShopScene);
            Engine.RegisterScene("DownloadAssetBundleScene", DownloadAssetBundleScene);
            Engine.RegisterScene("SettlementScene", SettlementScene);
            Engine.RegisterScene("UIA_PlayingScene", UIA_PlayingScene);
            Engine.RegisterScene("UIB_PlayingScene", UIB_PlayingScene);
            Engine.RegisterScene("UIC_PlayingScene", UIC_PlayingScene);
            Engine.RegisterScene("UID_PlayingScene", UID_PlayingScene);
            Engine.RegisterScene("UIE_PlayingScene", UIE_PlayingScene);
            Engine.RegisterScene("ALVOVIO_PlayingScene", ALVOVIO_PlayingScene);
            Engine.RegisterScene("UIG_PlayingScene", UIG_PlayingScene);
            Engine.RegisterScene("UIH_PlayingScene", UIH_PlayingScene);
            Engine.RegisterScene("UII_PlayingScene", UII_PlayingScene);
            Engine.RegisterScene("UIJ_PlayingScene", UIJ_PlayingScene);
            Engine.RegisterScene("UI0_PlayingScene", UI0_PlayingScene);
        }
    }
}
