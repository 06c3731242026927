/*
 * Opens the shop scene at a chosen group and item through ShopController's static arguments, then
 * checks the title, the buy button's sprite and the panels against purchase records set
 * beforehand. The constructor sets the static price text before each test, and a test can clear it
 * to run the shop without prices; in these tests a title shows a price only when an entry in that
 * text covers the item. No store answers here, so buying a priced item ends on the connection
 * panel, while equipping, reward codes and previews work without it.
 */
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The shop's data (Resources/Text/productInfoList): goods 00, 001, 003; themes JAPAN01, UNIVERSE01, HOUSE01,
    // JPQ01-03, STAGE01; collection 0010, 0032, 00sp01; other entity_mikuCode01, entity_goods01. English art:
    // shopSprites[0] buy, [3] purchased, [23] equip, [26] take off, [56] copy code.
    public class ShopTests : Play
    {
        ShopController shop;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from this price text.
        /// </summary>
        public ShopTests()
        {
            // the game server's price list, as MsdkObjectScript hands it on
            IAPScript._productPriceText = "00\t$9.99\n001\t$2.99\nHOUSE0\t$0.99\nJPQ02\t$0.99\n";
        }

        /// <summary>
        /// The static arguments must be set before Start, since the scene reads them when it loads;
        /// the 2 s wait lets the item show.
        /// </summary>
        void Open(int group = 0, int item = 0)
        {
            ShopController.shopArgGroupIndex = group;
            ShopController.shopArgItemIndex = item;
            Start("ShopScene");
            shop = Object.FindObjectOfType<ShopController>();
            Run("wait 2");
        }

        /// <summary>
        /// Index 1 holds the title with its price.
        /// </summary>
        string Title { get { return shop.itemInfoTexts[1].text; } }
        Sprite BuyButton { get { return shop.shopImages[1].sprite; } }
        bool BuyShown { get { return shop.shopButtons[1].gameObject.activeSelf; } }

        [Fact]
        public void StoreRefusesThePurchaseAndRestoresNothing()
        {
            // Owning JPQ03 makes the save differ from an empty one, so an unchanged save after
            // Restore shows nothing was added.
            UserMemory.AddPurchaseId("JPQ03");
            string save = PlayerPrefs.GetString("saveContent");
            Open();
            Assert.Equal("Forever Friends  $9.99", Title);
            Run("click ShopController.Buy");
            Assert.False(UserMemory.HasPurchaseId("00"));
            // The button stays on the buy sprite because the purchase failed.
            Assert.Same(shop.shopSprites[0], BuyButton);
            Assert.True(shop.cannotConeticPanel.gameObject.activeSelf);
            Assert.Equal("Please connect to the network", shop.itemInfoTexts[9].text);
            Run("click ShopController.Restore");
            Assert.Equal(save, PlayerPrefs.GetString("saveContent"));
        }

        [Fact]
        public void WithoutPricesTheStoreIsNotAsked()
        {
            // With no prices the title loses its price, and Buy waits for the network instead of
            // asking the store.
            IAPScript._productPriceText = null;
            Open();
            Assert.Equal("Forever Friends", Title);
            Run("click ShopController.Buy");
            Assert.True(shop.cannotConeticPanel.gameObject.activeSelf);
            Assert.Equal("Waiting for the network", shop.itemInfoTexts[9].text);
        }

        [Fact]
        public void FriendsDiscountTheThemesAndAnOwnedThemeShowsOwned()
        {
            UserMemory.AddPurchaseId("00");
            UserMemory.AddPurchaseId("HOUSE01");
            Open(1, 2);
            // Owning 00 discounts the themes, and the owned House theme shows the purchased
            // sprite.
            Assert.Equal("House Plan(discount)  $0.99", Title);
            Assert.Same(shop.shopSprites[3], BuyButton);
            Run("click ShopController.ChangeItem false");
            // The theme before House is Universe, which no price entry covers and which isn't
            // owned.
            Assert.Equal("Universe(discount)", Title);
            Assert.Same(shop.shopSprites[0], BuyButton);
        }

        [Fact]
        public void ThemeMarkerWithoutFriendsDiscountsFriends()
        {
            UserMemory.AddPurchaseId("00SPHOUSE0");
            Open();
            Assert.Equal("Forever Friends(discount)", Title);
            Assert.Same(shop.shopSprites[0], BuyButton);
        }

        [Fact]
        public void PackFamiliesShowOwnedOrCannotBuy()
        {
            // 0010 and 0011 come under Song Pack 1, whose buy button is hidden; 003 owns the
            // pack-3 song shown next.
            UserMemory.AddPurchaseId("0010");
            UserMemory.AddPurchaseId("0011");
            UserMemory.AddPurchaseId("003");
            Open(0, 1);
            Assert.Equal("Song Pack 1  $2.99", Title);
            Assert.False(BuyShown);
            // Group 2 is the collection group; ChangeItem true moves to its next item.
            Run("click ShopController.SetProductGroupList 2", "click ShopController.ChangeItem true");
            Assert.Equal("Pack 3, song 3", Title);
            Assert.Same(shop.shopSprites[3], BuyButton);
            Run("click ShopController.ChangeItem true");
            Assert.False(BuyShown);
        }

        [Fact]
        public void MetronomeFigureEquipsOnlyWhenOwned()
        {
            UserMemory.AddPurchaseId("JPQ01");
            Open(1, 3);
            // An owned figure offers equip instead of buy.
            Assert.Same(shop.shopSprites[23], BuyButton);
            Run("click ShopController.Buy");
            Assert.Equal("JPQ01", PlayerPrefs.GetString("MetronomeSquipment"));
            Assert.Same(shop.shopSprites[26], BuyButton);
            // A second press takes it off and clears the stored figure.
            Run("click ShopController.Buy");
            Assert.Equal("", PlayerPrefs.GetString("MetronomeSquipment"));
            // The next figure, JPQ02, isn't owned, so Buy neither equips it nor adds a purchase.
            Run("click ShopController.ChangeItem true", "click ShopController.Buy");
            Assert.Equal("", PlayerPrefs.GetString("MetronomeSquipment"));
            Assert.False(UserMemory.HasPurchaseId("JPQ02"));
        }

        [Fact]
        public void RewardCodeShowsAndCopiesWithoutTheStore()
        {
            PlayerPrefs.SetString("RewardMikuCode", "MIKU-42");
            Open(3);
            Assert.Equal("Your reward code: MIKU-42", shop.itemInfoTexts[3].text);
            // Group 3 shows the saved code with the copy button, and Buy copies without asking the
            // store.
            Assert.Same(shop.shopSprites[56], BuyButton);
            Run("click ShopController.Buy");
            Assert.False(shop.cannotConeticPanel.gameObject.activeSelf);
        }

        [Fact]
        public void PreviewShowsThePicturesAndPlaysTheChosenSong()
        {
            Open(0, 1);
            // Each wait lets the preview's opening or closing finish before it is read.
            Run("click ShopController.GotoPreview", "wait 1.2", "click ShopController.PlayItemPreview 2", "wait 1");
            Assert.Equal("pack1_2", shop.itemDetailImages[2].sprite.name);
            Assert.Equal("Pack 1, song 3", shop.itemInfoTexts[5].text);
            Assert.Equal("pack1_2", shop.previewAudioSourceCri.cueName);
            Run("click ShopController.BackPreview", "wait 1.2");
            Assert.False(shop.itemDetailImages[0].gameObject.activeSelf);
        }

        [Fact]
        public void BackAsksFirstWhenNothingWasBought()
        {
            Open();
            Run("click ShopController.Back");
            Assert.True(shop.backPanel.gameObject.activeSelf);
            Assert.False(shop.itemPanel.gameObject.activeSelf);
            // Compared with whatever MultilingualText returns for that key, so the check holds in
            // any language.
            Assert.Equal(MultilingualText.lt("真的什么都不买吗"), shop.itemInfoTexts[6].text);
            Run("click ShopController.LookAgain", "wait 1");
            // LookAgain reloads the shop instead of leaving, so the scene appears twice among the
            // loaded scenes.
            Assert.Equal(new[] { "ShopScene", "ShopScene" }, Engine.LoadedScenes);
            // The reload made a new controller, so the reference is looked up again.
            shop = Object.FindObjectOfType<ShopController>();
            Run("wait 2", "click ShopController.Back", "click ShopController.ConframBack");
            RunUntilLoad("SelectSongScene", 60);
        }

        [Fact]
        public void BackAfterAPurchaseGoesStraightToSongSelect()
        {
            // With any purchase on record, Back skips the prompt.
            UserMemory.AddPurchaseId("JPQ01");
            Open();
            Run("click ShopController.Back");
            Assert.False(shop.backPanel.gameObject.activeSelf);
            RunUntilLoad("SelectSongScene", 60);
        }
    }
}
