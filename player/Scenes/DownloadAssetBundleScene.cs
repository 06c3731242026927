using UnityEngine.UI;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // The download scene: the progress and count texts, the "download all" and cancel buttons with their labels
        // (the first hidden when a song is only updated; their onClick, GetAllWillDownloadConfig and SkipButton, is sent
        // with `click`), and the white image that fades in on the way back to song select.
        static void DownloadAssetBundleScene()
        {
            var download = Build.Add<DownloadSceneScript>("DownloadSceneScript");
            var downloadAll = Build.Add<Button>("downloadAllButton", download);
            var cancel = Build.Add<Button>("cancelButton", download);
            download.texts = new[]
            {
                Build.Add<Text>("texts[0]", download), Build.Add<Text>("texts[1]", download),
                Build.Add<Text>("texts[2]", downloadAll), Build.Add<Text>("texts[3]", cancel),
            };
            download.exitBlackImage = Build.Add<Image>("exitBlackImage", download);
            download.exitBlackImage.enabled = false;
        }
    }
}
