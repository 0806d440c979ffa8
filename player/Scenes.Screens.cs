// The item, store, setting and rank screens: 09_MyItem, 10_Store, 11_Setting, 08_Rank (what their scene files hold
// beyond the loader's filling: lists with their fixed lengths, popups closed at start, the clips).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Each screen's scene adds a plain main camera first, not the BlockCamera of the block scenes.
    /// </summary>
    [Scene("09_MyItem")]
    static void MyItemScene()
    {
        MainCamera();
        // The manager and its sound manager sit on one object, so both are reached with
        // GetComponent on go.
        GameObject go = Obj("MyItemManager", typeof(MyItemManager), typeof(MyItemSoundManager));
        MyItemManager item = go.GetComponent<MyItemManager>();
        MyItemSoundManager sound = go.GetComponent<MyItemSoundManager>();
        // Clip's second argument is the length in seconds, as in GameSounds: a 60-second music
        // clip and a one-second upgrade effect.
        sound.bgm = Clip("MyItem", 60f);
        sound.upgrade = Clip("Upgrade", 1f);
        // The title label is made with the key MyItem and stored in the manager's title field
        // through Set.
        Set(item, "title", Localized(go, "title", "MyItem"));

        // one row an item (0 Aries .. 11 Pisces): its button, icon, ten level pips, name and explanation
        GameObject list = FieldObject(item, "itemListTransform");
        // Twelve slots an array; the loop fills index i of every array from the same row, so all
        // five stay aligned by item.
        item.itemButton = new Button[12];
        item.itemImage = new Image[12];
        item.itemLevel = new GameObject[12];
        item.itemName = new Text[12];
        item.itemExplain = new Text[12];
        for (int i = 0; i < 12; i++)
        {
            // Row i is named from the same index: i = 4 gives item4 holding itemImage4,
            // itemLevel4, itemName4 and itemExplain4.
            GameObject row = Child(list, "item" + i, typeof(Button));
            item.itemButton[i] = row.GetComponent<Button>();
            item.itemImage[i] = Child(row, "itemImage" + i, typeof(Image)).GetComponent<Image>();
            item.itemLevel[i] = Child(row, "itemLevel" + i);
            // Ten Image children LV1..LV10 under the level object, one pip a level; no field keeps
            // them.
            for (int level = 1; level <= 10; level++) Child(item.itemLevel[i], "LV" + level, typeof(Image));
            item.itemName[i] = Label(row, "itemName" + i, "");
            item.itemExplain[i] = Label(row, "itemExplain" + i, "");
        }

        GameObject popup = FieldObject(item, "upgradePopup");
        Under(popup, item, "upgradePanel", "upgradeItemName", "upgradeItemImage1", "upgradeItemImage2", "upgradeItemLevelText1",
            "upgradeItemLevelText2", "upgradeItemCostText", "upgradeItemLevelExplainText", "upgradeItemNextLevelExplainText",
            "upgradeItemExplainText", "upgradeItemAnimator");
        // The confirm popup gets only its Yes and No buttons, with the shared keys Yes and No.
        GameObject check = FieldObject(item, "upgradeCheckPopup");
        Localized(check, "UpgradeYes", "Yes");
        Localized(check, "UpgradeNo", "No");
        GameObject complete = FieldObject(item, "upgradeCompletePopup");
        Under(complete, item, "upgradeCompletePanel", "upgradeCompleteItemImage", "upgradeCompleteItemLevelText",
            "upgradeCompleteItemNameText", "upgradeCompleteItemSubText", "upgradeCompleteBE1", "upgradeCompleteBE2");
        // All three upgrade popups start closed, after their parts have been made under them.
        Inactive(item, "upgradePopup", "upgradeCheckPopup", "upgradeCompletePopup");
    }

    [Scene("10_Store")]
    static void StoreScene()
    {
        MainCamera();
        GameObject go = Obj("StoreManager", typeof(StoreManager), typeof(StoreSoundManager));
        StoreManager store = go.GetComponent<StoreManager>();
        go.GetComponent<StoreSoundManager>().bgm = Clip("Store", 60f);
        Set(store, "title", Localized(go, "title", "GetCoin"));

        // the products kept once bought (0 remove ads, 1 score double, 2 coin double, 3 zodiac set): button, price, sold-out mark
        GameObject list = FieldObject(store, "purchaseList");
        // The order sets the index: productButtons[0] is removeAD's button and productSoldOut[3]
        // is zodiacSet's mark.
        string[] owned = { "removeAD", "scoreDouble", "coinDouble", "zodiacSet" };
        store.productButtons = new Button[owned.Length];
        store.productSoldOut = new GameObject[owned.Length];
        for (int i = 0; i < owned.Length; i++)
        {
            GameObject button = Child(list, owned[i] + "Button", typeof(Button));
            store.productButtons[i] = button.GetComponent<Button>();
            // The price label goes under its button and into the store field named from the
            // product, e.g. removeADPriceText.
            Set(store, owned[i] + "PriceText", Label(button, owned[i] + "PriceText", ""));
            // The sold-out mark starts hidden, so each product shows as buyable until the manager
            // shows its mark.
            store.productSoldOut[i] = Inactive(Child(button, owned[i] + "SoldOut"));
        }
        // The coin packs get price texts only; they have no slot in productButtons or
        // productSoldOut.
        Under(list, store, "coin10000PriceText", "coin30000PriceText", "coin50000PriceText", "coin100000PriceText");

        // a popup a kind of purchase, each with its panel, and the popup that says it is done, with its panel
        string[] kinds = { "zodiacSet", "scoreDouble", "coinDouble", "removeAD", "viewAD", "purchase" };
        // Panels follow the kinds order: index 4 is viewAD, with viewADPopup, viewADPanel,
        // viewADYes, viewADNo and viewADCompletePopup.
        store.purchasePanel = new Transform[kinds.Length];
        store.purchaseCompletePanel = new Transform[kinds.Length];
        for (int i = 0; i < kinds.Length; i++)
        {
            GameObject popup = FieldObject(store, kinds[i] + "Popup");
            store.purchasePanel[i] = Child(popup, kinds[i] + "Panel").transform;
            Localized(store.purchasePanel[i].gameObject, kinds[i] + "Yes", "Yes");
            Localized(store.purchasePanel[i].gameObject, kinds[i] + "No", "No");
            GameObject complete = FieldObject(store, kinds[i] + "CompletePopup");
            store.purchaseCompletePanel[i] = Child(complete, kinds[i] + "CompletePanel").transform;
            Under(complete, store, kinds[i] + "CompleteBE1", kinds[i] + "CompleteBE2");
            Inactive(popup);
            Inactive(complete);
        }
        // store.purchasePopup and purchaseCompletePopup come from the loop's last pass (kind
        // purchase), so these lines must stay after the loop.
        Under(store.purchasePopup, store, "purchasePriceText", "purchaseCoinText", "purchaseCoinBonusText", "purchaseCoinExplainText1", "purchaseCoinExplainText2");
        Under(store.purchaseCompletePopup, store, "purchaseCompleteCoinText", "purchaseCompleteCoinBonusText", "purchaseCompleteExplainText");
        Localized(FieldObject(store, "purchaseADEmptyPopup"), "ADEmptyOK", "OK");
        Localized(FieldObject(store, "purchaseFailPopup"), "FailOK", "OK");
        Inactive(store, "purchaseADEmptyPopup", "purchaseFailPopup");
    }

    [Scene("11_Setting")]
    static void SettingScene()
    {
        MainCamera();
        GameObject go = Obj("SettingManager", typeof(SettingManager), typeof(SettingSoundManager));
        SettingManager setting = go.GetComponent<SettingManager>();
        go.GetComponent<SettingSoundManager>().bgm = Clip("Setting", 60f);
        Set(setting, "title", Localized(go, "title", "Setting"));
        GameObject buttons = FieldObject(setting, "buttons");
        // The three setting labels bgmText, fxText and crtText go under the buttons object.
        Under(buttons, setting, "bgmText", "fxText", "crtText");
        Localized(buttons, "tutorialButton", "Tutorial");
    }

    [Scene("08_Rank")]
    static void RankScene()
    {
        MainCamera();
        GameObject go = Obj("RankManager", typeof(RankManager), typeof(RankSoundManager));
        RankManager rank = go.GetComponent<RankManager>();
        go.GetComponent<RankSoundManager>().bgm = Clip("Rank", 60f);
        Set(rank, "title", Localized(go, "title", "Rank"));

        // a row a place of the boards (the server answers as many places as the boards hold)
        GameObject list = FieldObject(rank, "rankList");
        // The row count follows the length of rank.totalNickname, so both text arrays match it one
        // to one; a length of zero makes no rows.
        int rows = rank.totalNickname.Length;
        rank.nicknameText = new Text[rows];
        rank.scoreText = new Text[rows];
        for (int i = 0; i < rows; i++)
        {
            // Rows are numbered from 1 but their labels from 0: i = 0 gives row rank1 holding
            // nicknameText0 and scoreText0.
            GameObject row = Child(list, "rank" + (i + 1));
            rank.nicknameText[i] = Label(row, "nicknameText" + i, "");
            rank.scoreText[i] = Label(row, "scoreText" + i, "");
        }
        Under(FieldObject(rank, "myRankText"), rank, "myRank", "myNickname", "myScore");
        Label(FieldObject(rank, "prevButton"), "prevText", "<");
        Label(FieldObject(rank, "nextButton"), "nextText", ">");
        // Only the previous button starts inactive; the next button stays active.
        Inactive(rank, "prevButton");
    }
}
