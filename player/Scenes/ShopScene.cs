/*
 * Builds the shop: the ShopController and its arrays, regrouped by the local In helper onto the
 * item panel, the group tab panel, the back panel and the cannot-connect panel. Four empty product
 * groups and the IAP script, linked back to the shop, follow.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // The shop: the item panel (item, texts, preview and buy buttons, pictures), the group tabs, the back panel
        // that asks before leaving, and the cannot-connect panel. The product groups and the store's glue are linked.
        static void ShopScene()
        {
            var shop = Build.Fill(Build.Add<ShopController>("ShopController"),
                "shopButtons", 3, "shopImages", 4, "shopSprites", 57, "tickSprites", 13, "itemInfoTexts", 11,
                "itemPanelImages", 16, "animalImages", 5, "crysImage", 2, "itemDetailImages", 6, "itemDetailButtons", 3,
                "moviePlayers", 2);
            // shopImages 0 and 1 become the first two buttons' images, so both arrays hold the
            // same images; shopImages 2 and 3 keep what Fill made.
            shop.shopImages[0] = shop.shopButtons[0].image;
            shop.shopImages[1] = shop.shopButtons[1].image;
            foreach (var movie in shop.moviePlayers) movie.With<Image>();
            In(shop.itemPanel, shop.shopButtons[0], shop.shopButtons[1], shop.itemImage, shop.itemImageInv,
                shop.itemInfoTexts[0], shop.itemInfoTexts[1], shop.itemInfoTexts[2], shop.itemInfoTexts[3],
                shop.itemInfoTexts[4], shop.itemInfoTexts[5], shop.itemInfoTexts[10], shop.itemPanelImages[15]);
            In(shop.itemPanel, shop.itemDetailImages);
            In(shop.itemPanel, shop.itemDetailButtons);
            // itemPanelImages 0 to 6 go on the item panel and 7 to 14 on the group tabs; 15 was
            // placed on the item panel above.
            for (int i = 0; i < 7; i++) In(shop.itemPanel, shop.itemPanelImages[i]);
            for (int i = 7; i < 15; i++) In(shop.groupButtonPanel, shop.itemPanelImages[i]);
            // itemInfoTexts 6 to 8 belong to the back panel, 9 to the cannot-connect panel, and
            // the rest to the item panel.
            In(shop.backPanel, shop.itemInfoTexts[6], shop.itemInfoTexts[7], shop.itemInfoTexts[8]);
            In(shop.backPanel, shop.crysImage);
            In(shop.cannotConeticPanel, shop.itemInfoTexts[9]);
            // Only the cannot-connect panel starts hidden.
            shop.cannotConeticPanel.gameObject.SetActive(false);

            string[] groups = { "goods", "themes", "collection", "other" };
            shop.shopProductGroups = new ShopProductScript[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                shop.shopProductGroups[i] = Build.Add<ShopProductScript>(groups[i]);
                // Each group starts with an empty product list.
                shop.shopProductGroups[i].productList = new System.Collections.Generic.List<ShopProductScript.ProductCore>();
            }

            shop.iapScript = Build.Add<IAPScript>("IAPScript");
            shop.iapScript.shopController = shop;

            // Moves each child's transform under the parent's transform.
            void In(Component parent, params Component[] children)
            {
                foreach (var child in children) child.transform.parent = parent.transform;
            }
        }
    }
}
