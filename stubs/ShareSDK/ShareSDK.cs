// Stand-in for ShareSDK (cn.sharesdk.unity3d), the share service: the content setters hold their values, and
// every share answers Fail (there is no service here).
using System.Collections;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType { Any = 0 }
    public enum ContentType { Auto = 0, Text = 1, Image = 2, Webpage = 4 }
    public enum ResponseState { Begin, Success, Fail, Cancel }

    public class ShareContent
    {
        public readonly Hashtable values = new Hashtable();
        public void SetText(string v) { values["text"] = v; }
        public void SetTitle(string v) { values["title"] = v; }
        public void SetTitleUrl(string v) { values["titleUrl"] = v; }
        public void SetComment(string v) { values["comment"] = v; }
        public void SetImagePath(string v) { values["imagePath"] = v; }
        public void SetUrl(string v) { values["url"] = v; }
        public void SetSite(string v) { values["site"] = v; }
        public void SetSiteUrl(string v) { values["siteUrl"] = v; }
        public void SetShareType(int v) { values["type"] = v; }
    }

    public class ShareSDK : MonoBehaviour
    {
        public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);
        public EventHandler shareHandler;
        int reqID;

        /// <summary>
        /// No platform list is shown, and platforms, x and y are ignored; the real ShareSDK opens
        /// its platform menu here.
        /// </summary>
        public int ShowPlatformList(PlatformType[] platforms, ShareContent content, int x, int y)
        {
            reqID++;
            Debug.Log("[ShareSDK] share \"" + content.values["text"] + "\" image " + content.values["imagePath"] + ": Fail");
            if (shareHandler != null) shareHandler(reqID, ResponseState.Fail, PlatformType.Any, new Hashtable { { "error", "no share service" } });
            return reqID;
        }
    }
}
