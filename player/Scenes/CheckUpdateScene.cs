using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // The iOS build's first scene: the announcement panel (hidden until shown) with its text in three languages
        // (0 default, 1 cn, 2 jp), the skip button and its label, the don't-show toggle and its label.
        static void CheckUpdateScene()
        {
            var check = Build.Add<CheckUpdateScript>("CheckUpdateScript");
            string[] announcements =
            {
                "Your save data could not be read: it is damaged. Purchases can be restored in the shop.",
                "存档已损坏，无法读取。已购买的内容可在商店中恢复购买。",
                "セーブデータが破損しているため読み込めません。購入済みのアイテムはショップで復元できます。",
            };
            check.memoryDamageAnnouncementObjects = announcements.Select((text, i) =>
            {
                var announcement = Build.Add<Text>("memoryDamageAnnouncementObjects[" + i + "]", check);
                announcement.text = text;
                announcement.gameObject.SetActive(false);
                return new CheckUpdateScript.Announcement { announcementText = announcement };
            }).ToArray();
            Build.Fill(check, "texts", 3, "buttons", 1, "images", 3);
            var parts = check.texts.Concat<Component>(check.buttons).Concat(check.images).Append(check.dontShowNextToggle)
                .Concat(check.memoryDamageAnnouncementObjects.Select(a => a.announcementText));
            foreach (var part in parts) part.transform.parent = check.canvasObject.transform;
            check.canvasObject.SetActive(false);
        }
    }
}
