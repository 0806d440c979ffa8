// The item, store, setting and rank screens, played from the lobby with the player's commands.
using System;
using System.Globalization;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ScreenTests
{
    // a returning player's saved data: coins, item levels, the highest stage open (the stages before it cleared)
    static Action Returning(int coin, string itemLevel = null, int maxStage = 1, string nickname = "ABC")
    {
        // Passes nickname, item levels, coins, MaxStage and progress to Game.Returning by
        // position, with no seed. Progress has twelve fields, and the first maxStage − 1 are
        // "1.00": for maxStage 3 that is "1.00:1.00:0.00" followed by nine more "0.00". A null
        // itemLevel keeps Game.Returning's default, with Aries at 1.
        return Game.Returning(nickname, itemLevel, coin, maxStage, string.Join(":", new string[12].Select((_, i) => i < maxStage - 1 ? "1.00" : "0.00")));
    }

    [Fact]
    public void ItemUpgradePaysRaisesSavesAndReachesTheEffects()
    {
        using (var g = new Game(beforeBoot: Returning(500)))
        {
            g.ToMenu().Do("click LobbyManager.GoToMyItem", "wait 2", "click MyItemManager.SelectUpgradeItem 0");
            MyItemManager items = g.Find<MyItemManager>();
            // Aries (item 0) at level 1 shows the step to level 2 and its price of 200.
            Assert.Equal("LV1 LV2 X200", items.upgradeItemLevelText1.text + " " + items.upgradeItemLevelText2.text + " " + items.upgradeItemCostText.text);
            Assert.Equal("Appears: 3% / Appears: 3.5%", items.upgradeItemLevelExplainText.text + " / " + items.upgradeItemNextLevelExplainText.text);

            // UpgradeItem opens the check popup and UpgradeYes pays: 500 − 200 = 300 coins, saved
            // at once, and the first ItemLevel field becomes 02.
            g.Do("click MyItemManager.UpgradeItem", "click MyItemManager.UpgradeYes");
            Assert.True(items.upgradeCompletePopup.activeSelf);
            Assert.Equal("X300", items.userCoinText.text);
            Assert.Equal(300, (int)ObscuredPrefs.GetInt("Coin"));
            Assert.StartsWith("02:00", ObscuredPrefs.GetString("ItemLevel"));
            // The new level reaches ItemManager too, with the 3.5% spawn rate the popup showed for
            // level 2.
            ItemInfo aries = g.Find<ItemManager>().GetItem(0);
            Assert.Equal(2, (int)aries.level);
            Assert.Equal(3.5f, (float)aries.spawnRate);

            // GoToGetCoin and GoToMyItem move between the item screen and the store both ways, and
            // GoToLobby leaves for the lobby.
            g.Do("click MyItemManager.GoToGetCoin", "wait 2");
            Assert.Equal("10_Store", g.Scene);
            g.Do("click StoreManager.GoToMyItem", "wait 2", "click MyItemManager.GoToLobby", "wait 1");
            Assert.Equal("02_Lobby", g.Scene);
        }
    }

    [Fact]
    public void ItemUpgradeNeedsTheStageTheCoinsAndALevelUnderTen()
    {
        // The player has 350 coins, Aries at level 10 and MaxStage 2.
        using (var g = new Game(beforeBoot: Returning(350, "10:00:00:00:00:00:00:00:00:00:00:00", 2)))
        {
            g.ToMenu().Do("click LobbyManager.GoToMyItem", "wait 2");
            MyItemManager items = g.Find<MyItemManager>();
            ItemManager effects = g.Find<ItemManager>();
            // With MaxStage 2, item 1's button is enabled and item 2's is not.
            Assert.True(items.itemButton[1].enabled);
            Assert.False(items.itemButton[2].enabled);
            // At level 10, UpgradeItem opens no check popup and the cost reads "----".
            g.Do("click MyItemManager.SelectUpgradeItem 0", "click MyItemManager.UpgradeItem");
            Assert.False(items.upgradeCheckPopup.activeSelf);
            Assert.Equal("----", items.upgradeItemCostText.text);

            // Gemini's stage is not open: 200 coins are there but nothing is paid
            g.Do("click MyItemManager.SelectUpgradeItem 2", "click MyItemManager.UpgradeItem", "click MyItemManager.UpgradeYes");
            // Even after UpgradeYes, the level-2 label stays hidden and Gemini stays at level 0.
            Assert.False(items.upgradeItemLevelText2.gameObject.activeSelf);
            Assert.Equal(0, (int)effects.GetItem(2).level);
            // Item 1 goes from level 0 to 1 for 150: 350 − 150 leaves the 200 noted below.
            g.Do("click MyItemManager.SelectUpgradeItem 1", "click MyItemManager.UpgradeItem", "click MyItemManager.UpgradeYes");
            Assert.Equal(1, (int)effects.GetItem(1).level);
            // 200 coins left, the next level costs 300
            g.Do("click MyItemManager.CloseUpgradeComplete", "click MyItemManager.UpgradeItem", "click MyItemManager.UpgradeYes");
            // UpgradeYes with too few coins changes nothing: level 1 and 200 coins remain.
            Assert.Equal(1, (int)effects.GetItem(1).level);
            Assert.Equal(200, (int)g.Find<User>().GetUserCoin());
        }
    }

    // a player who left the tutorial early (Aries at level 0) opens the screen with Aries open
    [Fact]
    public void ItemScreenOpensWithAriesAtLevelZero()
    {
        // There is no beforeBoot, so no ItemLevel, Coin or Nickname pref is set and the screen
        // reads the defaults. The test uses ToIntro, since ToMenu's intro tap is for a player past
        // the tutorial.
        using (var g = new Game())
        {
            g.ToIntro().Do("click LobbyManager.GoToMyItem", "wait 2");
            Assert.Equal("09_MyItem", g.Scene);
            MyItemManager items = g.Find<MyItemManager>();
            Assert.True(items.itemButton[0].enabled);
            Assert.False(items.itemButton[1].enabled);
            Assert.Equal("X0", items.userCoinText.text);
            // The log holds no line with "Exception" in it.
            Assert.False(g.Printed("Exception"));
        }
    }

    /// <summary>
    /// Libra is item 6. At level 10 with MaxStage 7 it shows 7.5% and 12 blocks; at level 0 under
    /// MaxStage 1 it is locked and shows 0% and 0 blocks. Under de-DE the rate is written with a
    /// decimal comma, as the current culture formats it.
    /// </summary>
    [Theory]
    [InlineData("00:00:00:00:00:00:10:00:00:00:00:00", 7, "Appears: 7.5%\nClears 12 blocks")]
    [InlineData("01:00:00:00:00:00:00:00:00:00:00:00", 1, "Appears: 0%\nClears 0 blocks")]
    [InlineData("00:00:00:00:00:00:10:00:00:00:00:00", 7, "Appears: 7,5%\nClears 12 blocks", "de-DE")]
    public void LibraShowsItsDestroyCountAtTheTopAndLocked(string itemLevel, int maxStage, string text, string culture = null)
    {
        // The culture is swapped for the whole Game run and restored in finally, so a failed
        // assert does not leave de-DE set for later tests. Tests run one at a time under Harness's
        // CollectionBehavior.
        CultureInfo before = CultureInfo.CurrentCulture;
        if (culture != null) CultureInfo.CurrentCulture = new CultureInfo(culture);
        try
        {
            using (var g = new Game(beforeBoot: Returning(0, itemLevel, maxStage)))
            {
                g.ToIntro().Do("click LobbyManager.GoToMyItem", "wait 2", "click MyItemManager.SelectUpgradeItem 6");
                MyItemManager items = g.Find<MyItemManager>();
                Assert.True(items.upgradePopup.activeSelf);
                Assert.Equal(text, items.upgradeItemLevelExplainText.text);
            }
        }
        finally { CultureInfo.CurrentCulture = before; }
    }

    [Fact]
    public void StoreCreditsFiveHundredCoinsForAnAd()
    {
        using (var g = new Game(beforeBoot: Returning(100)))
        {
            // Product 0 is the ad: after PurchaseYes an ad is shown, and 100 + 500 = 600 coins are
            // displayed and saved.
            g.ToMenu().Do("click LobbyManager.GoToGetCoin", "wait 2", "click StoreManager.Purchase 0", "click StoreManager.PurchaseYes");
            StoreManager store = g.Find<StoreManager>();
            Assert.True(g.Printed("ad shown"));
            Assert.True(store.viewADCompletePopup.activeSelf);
            Assert.Equal("X600", store.userCoinText.text);
            Assert.Equal(600, (int)ObscuredPrefs.GetInt("Coin"));
        }
    }

    [Fact]
    public void StoreWithMoneyFailsUnpaidAndRefusesWhatIsOwned()
    {
        using (var g = new Game(beforeBoot: Returning(100)))
        {
            g.ToMenu().Do("click LobbyManager.GoToGetCoin", "wait 2");
            StoreManager store = g.Find<StoreManager>();
            // The same cash product is tried under both markets set on AppInfomation. With
            // UnityPurchasing.Pays false each attempt fails, so two "unpaid" lines are printed and
            // the coins stay at 100.
            foreach (Market market in new[] { Market.ONESTORE, Market.GOOGLEPLAY })
            {
                g.Find<AppInfomation>().market = market;
                g.Do("click StoreManager.Purchase 3", "click StoreManager.PurchaseYes");
                Assert.True(store.purchaseFailPopup.activeSelf);
                g.Do("click StoreManager.ClosePurchaseFailPopup", "click StoreManager.PurchaseNo");
            }
            Assert.Equal(2, g.Lines.FindAll(l => l == "purchase cash5000 failed: unpaid").Count);
            Assert.Equal("X100", store.userCoinText.text);

            g.Do("click StoreManager.Purchase 8");
            // Pays is true only around PurchaseYes and is set back in finally, so no later step or
            // test gets a paid purchase.
            UnityPurchasing.Pays = true;
            try { g.Do("click StoreManager.PurchaseYes"); }
            finally { UnityPurchasing.Pays = false; }
            // Product 8 removes ads: its complete popup shows and RemoveAD is saved.
            Assert.True(store.removeADCompletePopup.activeSelf);
            Assert.True(ObscuredPrefs.GetBool("RemoveAD"));
            // The store scene is left and reopened, so StoreManager is looked up again. The first
            // product now shows sold out and its button is disabled.
            g.Do("click StoreManager.PurchaseCompleteClose", "click StoreManager.GoToLobby", "wait 2", "click LobbyManager.GoToGetCoin", "wait 2");
            store = g.Find<StoreManager>();
            Assert.True(store.productSoldOut[0].activeSelf);
            Assert.False(store.productButtons[0].enabled);
            // Purchase 8 on an owned product no longer opens its popup.
            g.Do("click StoreManager.Purchase 8");
            Assert.False(store.removeADPopup.activeSelf);
        }
    }

    // what MyInApp / OneStoreIapManager credit is what the popups promise
    [Fact]
    public void PaidCoinsAndTheZodiacSetAreWhatThePopupsPromise()
    {
        using (var g = new Game(beforeBoot: Returning(0)))
        {
            // Product 4's popup promises 130,000 coins, written with the thousands separator.
            g.ToMenu().Do("click LobbyManager.GoToGetCoin", "wait 2", "click StoreManager.Purchase 4");
            StoreManager store = g.Find<StoreManager>();
            Assert.Equal("130,000 coins?", store.purchaseCoinExplainText2.text);
            UnityPurchasing.Pays = true;
            // Buys product 4, then product 5, the zodiac set, both paid.
            try { g.Do("click StoreManager.PurchaseYes", "click StoreManager.PurchaseCompleteClose", "click StoreManager.Purchase 5", "click StoreManager.PurchaseYes"); }
            finally { UnityPurchasing.Pays = false; }
            Assert.Equal("You got 130,000 coins!", store.purchaseCompleteExplainText.text);
            // 0 + 130,000: the zodiac set adds no coins but grants remove-ads, double score and
            // double coins.
            Assert.Equal(130000, (int)ObscuredPrefs.GetInt("Coin"));
            User user = g.Find<User>();
            Assert.True(user.GetRemoveAD() && user.GetScoreDouble() && user.GetCoinDouble());
            // Every product shows sold out afterwards, and products 5, 6 and 7 open none of their
            // popups.
            Assert.True(Array.TrueForAll(store.productSoldOut, s => s.activeSelf));
            g.Do("click StoreManager.PurchaseCompleteClose", "click StoreManager.Purchase 5", "click StoreManager.Purchase 6", "click StoreManager.Purchase 7");
            Assert.False(store.zodiacSetPopup.activeSelf || store.scoreDoublePopup.activeSelf || store.coinDoublePopup.activeSelf);
        }
    }

    [Fact]
    public void SettingsSwitchSaveAndRelabel()
    {
        using (var g = new Game(beforeBoot: Returning(0)))
        {
            g.ToMenu().Do("click LobbyManager.GoToSetting", "wait 2");
            SettingManager setting = g.Find<SettingManager>();
            // The ID label is "ID:" followed by the User's ID.
            Assert.Equal("ID:" + g.Find<User>().GetUserID(), setting.userIDText.text);
            // Each switch starts on, and one click turns it off. The label turns red, the pref is
            // saved as false, and for BGM the music is muted. A second click turns BGM back on in
            // yellow.
            g.Do("click SettingManager.ChangeBGM", "click SettingManager.ChangeFX", "click SettingManager.ChangeCRT");
            Assert.Equal("BGM <color=red>OFF</color>|SOUND <color=red>OFF</color>|CRT <color=red>OFF</color>",
                setting.bgmText.text + "|" + setting.fxText.text + "|" + setting.crtText.text);
            Assert.False(ObscuredPrefs.GetBool("SoundBGM") || ObscuredPrefs.GetBool("SoundFX") || ObscuredPrefs.GetBool("CRTEffect"));
            Assert.True(g.Find<SoundManager>().bgmAudio.mute);
            g.Do("click SettingManager.ChangeBGM");
            Assert.Equal("BGM <color=yellow>ON</color>", setting.bgmText.text);
            Assert.True(ObscuredPrefs.GetBool("SoundBGM"));

            // GoToTutorial goes through the Loading scene with Tutorial as its target.
            g.Do("click SettingManager.GoToTutorial", "wait 1");
            Assert.Equal("Tutorial", g.Find<Manager>().loadingSceneName);
            Assert.True(g.Printed("scene Loading"));
        }
    }

    [Theory]
    [InlineData(false, "1ST")]
    [InlineData(true, "-")]
    public void RankingShowsTheSevenBoards(bool offline, string myRank)
    {
        // A null nickname leaves no Nickname pref, so the rank screen first asks for one, and
        // CreateNickame gives "AAA". ChallengeScore 700 is saved before boot.
        Action beforeBoot = () => { Returning(0, nickname: null)(); ObscuredPrefs.SetInt("ChallengeScore", 700); };
        // Online, the player's Challenge rank reads 1ST; with ZBM_OFFLINE set, it reads "-".
        using (var g = new Game(offline: offline, beforeBoot: beforeBoot))
        {
            g.ToMenu().Do("click LobbyManager.GoToRank", "wait 2", "click CreateNicknameManager.CreateNickame", "wait 2");
            Assert.Equal("08_Rank", g.Scene);
            RankManager rank = g.Find<RankManager>();
            // The first board has no previous button, and one NextRank reaches Challenge.
            Assert.False(rank.prevButton.activeSelf);
            g.Do("click RankManager.NextRank");
            Assert.Equal("Challenge AAA 700 " + myRank, rank.subTitle.text + " " + rank.nicknameText[0].text + " " + rank.scoreText[0].text + " " + rank.myRank.text);
            // Six more NextRank clicks reach the seventh and last board, which hides the next
            // button; PrevRank goes back one.
            for (int i = 0; i < 6; i++) g.Do("click RankManager.NextRank");
            Assert.Equal("Don't Stop Me Now", rank.subTitle.text);
            Assert.False(rank.nextButton.activeSelf);
            g.Do("click RankManager.PrevRank");
            Assert.Equal("Off Beat", rank.subTitle.text);
            // Escape leaves the rank screen for the lobby.
            g.Do("key Escape", "wait 1");
            Assert.Equal("02_Lobby", g.Scene);
        }
    }
}
