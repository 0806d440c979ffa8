/*
 * Runs a twelve-slot item upgrade screen. Start scales the layout by Manager.Instance.screenRate,
 * records baseline font sizes, and calls ItemInit on each slot to colour, enable or lock it from
 * the item's level and stage progress. Tapping a slot calls SelectUpgradeItem, which stores the
 * chosen ItemInfo in _selectItem and fills the upgrade popup with current and, when allowed,
 * next-level stats. UpgradeItem opens a confirmation, and UpgradeYes re-checks stage, level cap
 * and coins before it spends coins, raises the level, refreshes the slot and shows a looping
 * completion popup. Escape and the close buttons back out of these popups one layer at a time, and
 * every handler does nothing while ScreenFade.Instance.fade is true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The arrays itemButton, itemImage, itemLevel, itemName and itemExplain are parallel and indexed
/// by slot 0 to 11, and the loops in Start read the first twelve entries of each. No public field
/// is assigned in this class, so all of them must be set before Start runs.
/// </summary>
public class MyItemManager : Singleton<MyItemManager>
{
    /// <summary>
    /// Filled in Start from ItemManager.Instance, which Start creates on this GameObject if none
    /// exists yet.
    /// </summary>
    private ItemManager _itemManager;

    private User _user;

    public Transform coinImage;
    public Text userCoinText;
    public Text userCoinChangeText;
    /// <summary>
    /// Read from userCoinText in Start, not from the change text. CoinChangeEffect snaps the
    /// floating change text back to this spot each time, so it always starts from the coin counter.
    /// </summary>
    private Vector3 coinTextPosition;

    public Transform title;

    public Transform line;

    public Transform info;

    public Transform itemListTransform;
    public Button[] itemButton;
    public Image[] itemImage;
    public GameObject[] itemLevel;

    public Text[] itemName;
    /// <summary>
    /// This and the other private *FontSize fields hold the size each Text had at Start. They are
    /// passed into every StringManager call for that Text.
    /// </summary>
    private int itemNameFontSize;
    public Text[] itemExplain;
    private int itemExplainFontSize;

    /// <summary>
    /// Set only by SelectUpgradeItem. UpgradeItem, UpgradeYes, CloseUpgradeComplete and the Escape
    /// handler all read it, so they expect a slot to have been chosen first.
    /// </summary>
    private ItemInfo _selectItem;

    public GameObject upgradePopup;
    public Transform upgradePanel;
    public GameObject upgradeCheckPopup;

    public Text upgradeItemName;
    private int upgradeItemNameFontSize;
    public Image upgradeItemImage1;
    public Image upgradeItemImage2;
    public Text upgradeItemLevelText1;
    public Text upgradeItemLevelText2;
    public Text upgradeItemCostText;
    public Text upgradeItemLevelExplainText;
    private int upgradeItemLevelExplainTextFontSize;
    public Text upgradeItemNextLevelExplainText;
    private int upgradeItemNextLevelExplainTextFontSize;
    public Text upgradeItemExplainText;
    private int upgradeItemExplainTextFontSize;
    public Animator upgradeItemAnimator;

    public GameObject upgradeCompletePopup;
    public Transform upgradeCompletePanel;
    public Image upgradeCompleteItemImage;
    public Text upgradeCompleteItemLevelText;
    public Text upgradeCompleteItemNameText;
    private int upgradeCompleteItemNameTextFontSize;
    public Text upgradeCompleteItemSubText;
    private int upgradeCompleteItemSubTextFontSize;
    /// <summary>
    /// Two overlay groups that cross-fade while the completion popup is open. BE1 starts at alpha 1
    /// and BE2 at alpha 0, and both closing paths restore those values after killing the tweens.
    /// </summary>
    public CanvasGroup upgradeCompleteBE1;
    public CanvasGroup upgradeCompleteBE2;

    private void Start()
    {
        // The fade calls are wrapped in a try with an empty catch, so an exception there cannot
        // stop the rest of Start from running.
        try
        {
            ScreenFade.Instance.FadeIn(0.7f);
            ScreenFade.Instance.FadeInPanel(0.5f);
        }
        catch { }

        // The next line reads ItemManager.Instance straight after AddComponent, so the added
        // component must already report itself as Instance at that point.
        if (ItemManager.Instance == null)
        {
            gameObject.AddComponent<ItemManager>();
        }
        _itemManager = ItemManager.Instance;
        _user = User.Instance;

        // Must run after _itemManager and _user are set, because ItemInit reads both.
        for (int i = 0; i < 12; i++)
        {
            ItemInit(i);
        }

        // Scales position and size by the same factor. For example, a screenRate of 0.8 moves a
        // title at local (0, 500) to (0, 400) and shrinks a scale of 1 to 0.8.
        title.localPosition *= Manager.Instance.screenRate;
        title.localScale *= Manager.Instance.screenRate;

        line.localPosition *= Manager.Instance.screenRate;
        line.localScale *= Manager.Instance.screenRate;

        info.localPosition *= Manager.Instance.screenRate;
        info.localScale *= Manager.Instance.screenRate;

        // Only the list's scale changes here. Its child slots shrink with it, and its own position
        // is left as it was.
        itemListTransform.localScale *= Manager.Instance.screenRate;

        coinImage.localScale *= Manager.Instance.screenRate;
        userCoinText.transform.localScale *= Manager.Instance.screenRate;
        userCoinChangeText.transform.localScale *= Manager.Instance.screenRate;

        upgradePanel.localScale *= Manager.Instance.screenRate;

        upgradeCompletePanel.localScale *= Manager.Instance.screenRate;

        // Only the scale of userCoinText was changed above, so this stores its unscaled local
        // position.
        coinTextPosition = userCoinText.transform.localPosition;

        // Only the first element is sampled. All twelve name and explanation Texts share this one
        // baseline size.
        itemNameFontSize = itemName[0].fontSize;
        itemExplainFontSize = itemExplain[0].fontSize;

        upgradeItemNameFontSize = upgradeItemName.fontSize;
        upgradeItemLevelExplainTextFontSize = upgradeItemLevelExplainText.fontSize;
        upgradeItemNextLevelExplainTextFontSize = upgradeItemNextLevelExplainText.fontSize;
        upgradeItemExplainTextFontSize = upgradeItemExplainText.fontSize;

        upgradeCompleteItemNameTextFontSize = upgradeCompleteItemNameText.fontSize;
        upgradeCompleteItemSubTextFontSize = upgradeCompleteItemSubText.fontSize;

        //조디악
        for (int i = 0; i < 12; i++)
        {
            // String keys are 1-based ("ItemName1" to "ItemName12"), while slot indices are
            // 0-based.
            StringManager.Instance.StringChange(itemName[i], itemNameFontSize, "ItemName" + (i + 1), 1.5f);
            StringManager.Instance.StringChange(itemExplain[i], itemExplainFontSize, "ItemExplain" + (i + 1), 1.5f);
        }

        ShowCoin();
    }

    private void Update()
    {
        // Handles the topmost open layer first. The completion popup returns to the upgrade popup,
        // the confirmation closes, the upgrade popup closes, and only when nothing is open does
        // the screen leave for the lobby.
        if (Input.GetKeyDown(KeyCode.Escape) && !ScreenFade.Instance.fade)
        {
            if (upgradeCompletePopup.activeSelf)
            {
                upgradePopup.SetActive(true);
                // The Animator's "item" parameter takes the 1-based slot number and is sent again
                // each time the popup is shown.
                upgradeItemAnimator.SetInteger("item", _selectItem.itemIndex + 1);
                upgradeCompletePopup.SetActive(false);

                // DOKill(false) stops the endless yoyo without jumping to its end values. The
                // alphas are then reset to 1 and 0, which is the state UpgradeYes expects before
                // it starts new fades.
                upgradeCompleteBE1.DOKill(false);
                upgradeCompleteBE1.alpha = 1.0f;

                upgradeCompleteBE2.DOKill(false);
                upgradeCompleteBE2.alpha = 0.0f;
            }
            else if (upgradeCheckPopup.activeSelf)
            {
                upgradeCheckPopup.SetActive(false);
            }
            else if (upgradePopup.activeSelf)
            {
                upgradePopup.SetActive(false);
            }
            else
            {
                // The coroutine is started by its name as a string, so renaming GoToLobbyCoroutine
                // would break this call with no compile error.
                StartCoroutine("GoToLobbyCoroutine");
            }
        }
    }

    private void ItemInit(int index)
    {
        ItemInfo _item = _itemManager.GetItem(index);

        // Unity's GetComponentsInChildren also includes an Image on itemLevel[index] itself, if it
        // has one. These Images act as level pips, and a slot at level n needs at least n of them.
        Image[] _image = itemLevel[index].GetComponentsInChildren<Image>();

        // Upgraded slots stay clickable and colour their first level pips with the slot's zodiac
        // colour. For example, level 3 colours _image[0] to _image[2] and leaves the rest
        // unchanged.
        if (_item.level > 0)
        {
            itemButton[index].enabled = true;
            for (int i = 0; i < _item.level; i++)
            {
                _image[i].color = Manager.Instance.zodiacColors[index];
            }
        }
        else
        {
            // A slot at level 0 is open if it is the first slot or if the previous stage's
            // progress equals exactly 1.0f. For example, slot 4 unlocks when GetStageProgress(3)
            // returns 1.0f.
            if (index == 0 || _user.GetStageProgress(index - 1) == 1.0f)
            {
                itemButton[index].enabled = true;
            }
            else
            {
                // A locked slot gets its lock icon and has its name, explanation and every pip
                // greyed out.
                itemButton[index].enabled = false;

                itemImage[index].sprite = _item.itemLockIcon;

                itemName[index].color = Manager.Instance.colorGray;
                itemExplain[index].color = Manager.Instance.colorGray;
                for (int i = 0; i < _image.Length; i++)
                {
                    _image[i].color = Manager.Instance.colorGray;
                }
            }
        }
    }

    public void SelectUpgradeItem(int itemIndex)
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            _selectItem = _itemManager.GetItem(itemIndex);

            // The popup fonts use a factor of 1.2f or 1.5f, and these calls run on every selection
            // because the popup is shared by all twelve slots.
            StringManager.Instance.StringChange(upgradeItemName, upgradeItemNameFontSize, "ItemName" + (itemIndex + 1), 1.2f);

            upgradeItemImage1.sprite = _selectItem.itemIcon;
            // Shows the current level as "LV" plus the number, for example "LV3".
            upgradeItemLevelText1.text = "LV" + _selectItem.level.ToString();
            StringManager.Instance.StringChange(upgradeItemExplainText, upgradeItemExplainTextFontSize, "ItemUpgradeExplain" + (itemIndex + 1), 1.2f);
            StringManager.Instance.FontChange(upgradeItemLevelExplainText, upgradeItemLevelExplainTextFontSize, 1.5f);
            StringManager.Instance.FontChange(upgradeItemNextLevelExplainText, upgradeItemNextLevelExplainTextFontSize, 1.5f);

            // There are three cases. In the first, the item's stage is below GetMaxStage() and the
            // level is under 10, so the next level is previewed with its cost. In the second,
            // GetMaxStage() is at or below itemIndex, so only current stats are shown. Otherwise
            // the item is at level 10 or above. For example, with GetMaxStage() 3, slot 2 takes
            // the first case and slot 3 takes the second.
            if (_user.GetMaxStage() > _selectItem.itemIndex && _selectItem.level < 10)
            {
                upgradeItemImage2.gameObject.SetActive(true);
                upgradeItemLevelText2.gameObject.SetActive(true);

                upgradeItemImage2.sprite = _selectItem.itemIcon;
                upgradeItemLevelText2.text = "LV" + (_selectItem.level + 1).ToString();

                // The cost shows as "X" plus upgradeCost, for example "X300".
                upgradeItemCostText.text = "X" + _selectItem.upgradeCost;

                // The grey colour only signals that the player cannot afford the upgrade. The coin
                // check that actually blocks it is in UpgradeYes.
                if (_user.GetUserCoin() >= _selectItem.upgradeCost)
                {
                    upgradeItemCostText.color = Color.white;
                }
                else
                {
                    upgradeItemCostText.color = Manager.Instance.colorGray;
                }

                // A composite-format string chosen by key and by the language column countryIndex.
                // Each slot's string takes a different number of placeholders, and the branches
                // below match them.
                string _text = StringManager.Instance.stringList["ItemLevelExplain" + (itemIndex + 1)][(int)AppInfomation.Instance.countryIndex];

                // These slots show only the spawn rate from itemSpawnRates[item][level]. Reading
                // entry level + 1 needs each table to reach index 10 when the level is 9.
                if (itemIndex == 0 || itemIndex == 3 ||
                    itemIndex == 7 || itemIndex == 8 || itemIndex == 9)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat itemNextSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level + 1];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate);
                    upgradeItemNextLevelExplainText.text = string.Format(_text, itemNextSpawnRate);
                }
                else if (itemIndex == 1)
                {
                    ObscuredFloat taurusScoreRateLevel = ItemManager.Instance.taurusScoreRateLevel[_selectItem.level];
                    ObscuredFloat taurusNextScoreRateLevel = ItemManager.Instance.taurusScoreRateLevel[_selectItem.level + 1];

                    // Turns a multiplier into a bonus percent. For example, 1.25 gives 125 - 100 =
                    // 25. RoundToInt absorbs float noise, so 1.1f * 100 - 100 shows as 10.
                    upgradeItemLevelExplainText.text = string.Format(_text, Mathf.RoundToInt((taurusScoreRateLevel * 100) - 100));
                    upgradeItemNextLevelExplainText.text = string.Format(_text, Mathf.RoundToInt((taurusNextScoreRateLevel * 100) - 100));
                }
                else if (itemIndex == 2)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat geminiCoinRateLevel = ItemManager.Instance.geminiCoinRateLevel[_selectItem.level];
                    ObscuredFloat geminiHoldingTimeLevel = ItemManager.Instance.geminiHoldingTimeLevel[_selectItem.level];

                    ObscuredFloat itemNextSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level + 1];
                    ObscuredFloat geminiNextCoinRateLevel = ItemManager.Instance.geminiCoinRateLevel[_selectItem.level + 1];
                    ObscuredFloat geminiNextHoldingTimeLevel = ItemManager.Instance.geminiHoldingTimeLevel[_selectItem.level + 1];

                    // Gemini's string takes three values: the spawn rate, the coin bonus as a
                    // percent (converted as for Taurus), and the holding time.
                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, Mathf.RoundToInt((geminiCoinRateLevel * 100) - 100), geminiHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Format(_text, itemNextSpawnRate, Mathf.RoundToInt((geminiNextCoinRateLevel * 100) - 100), geminiNextHoldingTimeLevel);
                }
                else if (itemIndex == 4)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat leoHoldingTimeLevel = ItemManager.Instance.leoHoldingTimeLevel[_selectItem.level];

                    ObscuredFloat itemNextSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level + 1];
                    ObscuredFloat leoNextHoldingTimeLevel = ItemManager.Instance.leoHoldingTimeLevel[_selectItem.level + 1];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, leoHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Format(_text, itemNextSpawnRate, leoNextHoldingTimeLevel);
                }
                else if (itemIndex == 5)
                {
                    ObscuredFloat virgoFeverTimePlusLevel = ItemManager.Instance.virgoFeverTimePlusLevel[_selectItem.level];
                    ObscuredFloat virgoNextFeverTimePlusLevel = ItemManager.Instance.virgoFeverTimePlusLevel[_selectItem.level + 1];

                    upgradeItemLevelExplainText.text = string.Format(_text, virgoFeverTimePlusLevel);
                    upgradeItemNextLevelExplainText.text = string.Format(_text, virgoNextFeverTimePlusLevel);
                }
                else if (itemIndex == 6)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    // The destroy count is an integer table, unlike the float tables of the other
                    // slots.
                    ObscuredInt libraDestroyCountLevel = ItemManager.Instance.libraDestroyCountLevel[_selectItem.level];

                    ObscuredFloat itemNextSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level + 1];
                    ObscuredInt libraNextDestroyCountLevel = ItemManager.Instance.libraDestroyCountLevel[_selectItem.level + 1];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, libraDestroyCountLevel);
                    upgradeItemNextLevelExplainText.text = string.Format(_text, itemNextSpawnRate, libraNextDestroyCountLevel);
                }
                else if (itemIndex == 10)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat aquariusHealingRateLevel = ItemManager.Instance.aquariusHealingRateLevel[_selectItem.level];
                    ObscuredFloat aquariusHoldingTimeLevel = ItemManager.Instance.aquariusHoldingTimeLevel[_selectItem.level];

                    ObscuredFloat itemNextSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level + 1];
                    ObscuredFloat aquariusNextHealingRateLevel = ItemManager.Instance.aquariusHealingRateLevel[_selectItem.level + 1];
                    ObscuredFloat aquariusNextHoldingTimeLevel = ItemManager.Instance.aquariusHoldingTimeLevel[_selectItem.level + 1];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, aquariusHealingRateLevel, aquariusHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Format(_text, itemNextSpawnRate, aquariusNextHealingRateLevel, aquariusNextHoldingTimeLevel);
                }
                else if (itemIndex == 11)
                {
                    ObscuredFloat piscesCoinRateLevel = ItemManager.Instance.piscesCoinRateLevel[_selectItem.level];
                    ObscuredFloat piscesScoreRateLevel = ItemManager.Instance.piscesScoreRateLevel[_selectItem.level];
                    ObscuredFloat piscesHealingRateLevel = ItemManager.Instance.piscesHealingRateLevel[_selectItem.level];

                    ObscuredFloat piscesNextCoinRateLevel = ItemManager.Instance.piscesCoinRateLevel[_selectItem.level + 1];
                    ObscuredFloat piscesNextScoreRateLevel = ItemManager.Instance.piscesScoreRateLevel[_selectItem.level + 1];
                    ObscuredFloat piscesNextHealingRateLevel = ItemManager.Instance.piscesHealingRateLevel[_selectItem.level + 1];

                    // The three Pisces rates are passed as stored, without the percent conversion
                    // used for slots 1 and 2.
                    upgradeItemLevelExplainText.text = string.Format(_text, piscesCoinRateLevel, piscesScoreRateLevel, piscesHealingRateLevel);
                    upgradeItemNextLevelExplainText.text = string.Format(_text, piscesNextCoinRateLevel, piscesNextScoreRateLevel, piscesNextHealingRateLevel);
                }
            }
            else if (_user.GetMaxStage() <= _selectItem.itemIndex)
            {
                upgradeItemImage2.gameObject.SetActive(false);
                upgradeItemLevelText2.gameObject.SetActive(false);

                string _text = StringManager.Instance.stringList["ItemLevelExplain" + (itemIndex + 1)][(int)AppInfomation.Instance.countryIndex];

                // Slot 6 joins this group here, whereas the preview branch handles it on its own.
                if (itemIndex == 0 || itemIndex == 3 ||
                    itemIndex == 6 || itemIndex == 7 || itemIndex == 8 || itemIndex == 9)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, ItemManager.Instance.libraDestroyCountLevel[_selectItem.level]);
                    // The next-level line is cleared, so stale text from a previously selected
                    // item cannot remain.
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 1)
                {
                    ObscuredFloat taurusScoreRateLevel = ItemManager.Instance.taurusScoreRateLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, Mathf.RoundToInt((taurusScoreRateLevel * 100) - 100));
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 2)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat geminiCoinRateLevel = ItemManager.Instance.geminiCoinRateLevel[_selectItem.level];
                    ObscuredFloat geminiHoldingTimeLevel = ItemManager.Instance.geminiHoldingTimeLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, Mathf.RoundToInt((geminiCoinRateLevel * 100) - 100), geminiHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 4)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat leoHoldingTimeLevel = ItemManager.Instance.leoHoldingTimeLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, leoHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 5)
                {
                    ObscuredFloat virgoFeverTimePlusLevel = ItemManager.Instance.virgoFeverTimePlusLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, virgoFeverTimePlusLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 10)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat aquariusHealingRateLevel = ItemManager.Instance.aquariusHealingRateLevel[_selectItem.level];
                    ObscuredFloat aquariusHoldingTimeLevel = ItemManager.Instance.aquariusHoldingTimeLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, aquariusHealingRateLevel, aquariusHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 11)
                {
                    ObscuredFloat piscesCoinRateLevel = ItemManager.Instance.piscesCoinRateLevel[_selectItem.level];
                    ObscuredFloat piscesScoreRateLevel = ItemManager.Instance.piscesScoreRateLevel[_selectItem.level];
                    ObscuredFloat piscesHealingRateLevel = ItemManager.Instance.piscesHealingRateLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, piscesCoinRateLevel, piscesScoreRateLevel, piscesHealingRateLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
            }
            else
            {
                // Reached only when the stage is unlocked but level is 10 or more, so the cost is
                // replaced with "----" and greyed.
                upgradeItemCostText.text = "----";
                upgradeItemCostText.color = Manager.Instance.colorGray;

                upgradeItemImage2.gameObject.SetActive(false);
                upgradeItemLevelText2.gameObject.SetActive(false);

                string _text = StringManager.Instance.stringList["ItemLevelExplain" + (itemIndex + 1)][(int)AppInfomation.Instance.countryIndex];

                if (itemIndex == 0 || itemIndex == 3 ||
                    itemIndex == 6 || itemIndex == 7 || itemIndex == 8 || itemIndex == 9)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, ItemManager.Instance.libraDestroyCountLevel[_selectItem.level]);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 1)
                {
                    ObscuredFloat taurusScoreRateLevel = ItemManager.Instance.taurusScoreRateLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, Mathf.RoundToInt((taurusScoreRateLevel * 100) - 100));
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 2)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat geminiCoinRateLevel = ItemManager.Instance.geminiCoinRateLevel[_selectItem.level];
                    ObscuredFloat geminiHoldingTimeLevel = ItemManager.Instance.geminiHoldingTimeLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, Mathf.RoundToInt((geminiCoinRateLevel * 100) - 100), geminiHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 4)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat leoHoldingTimeLevel = ItemManager.Instance.leoHoldingTimeLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, leoHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 5)
                {
                    ObscuredFloat virgoFeverTimePlusLevel = ItemManager.Instance.virgoFeverTimePlusLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, virgoFeverTimePlusLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 10)
                {
                    ObscuredFloat itemSpawnRate = ItemManager.Instance.itemSpawnRates[_selectItem.itemIndex][_selectItem.level];
                    ObscuredFloat aquariusHealingRateLevel = ItemManager.Instance.aquariusHealingRateLevel[_selectItem.level];
                    ObscuredFloat aquariusHoldingTimeLevel = ItemManager.Instance.aquariusHoldingTimeLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, itemSpawnRate, aquariusHealingRateLevel, aquariusHoldingTimeLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
                else if (itemIndex == 11)
                {
                    ObscuredFloat piscesCoinRateLevel = ItemManager.Instance.piscesCoinRateLevel[_selectItem.level];
                    ObscuredFloat piscesScoreRateLevel = ItemManager.Instance.piscesScoreRateLevel[_selectItem.level];
                    ObscuredFloat piscesHealingRateLevel = ItemManager.Instance.piscesHealingRateLevel[_selectItem.level];

                    upgradeItemLevelExplainText.text = string.Format(_text, piscesCoinRateLevel, piscesScoreRateLevel, piscesHealingRateLevel);
                    upgradeItemNextLevelExplainText.text = string.Empty;
                }
            }
            // The popup is activated only after every text is filled. The Animator value is set
            // afterwards, and it is the same 1-based slot number used elsewhere.
            upgradePopup.SetActive(true);
            upgradeItemAnimator.SetInteger("item", _selectItem.itemIndex + 1);
        }
    }

    public void UpgradeItem()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            // Only the level cap is checked here. The stage and coin checks are left to
            // UpgradeYes, so the confirmation can open even when the upgrade will not go through.
            if (_selectItem.level < 10)
            {
                upgradeCheckPopup.SetActive(true);
            }
        }
    }

    public void UpgradeYes()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            upgradeCheckPopup.SetActive(false);
            // Re-checks all three conditions that SelectUpgradeItem used. If any fails, the
            // confirmation has already closed and nothing else happens.
            if (_user.GetMaxStage() > _selectItem.itemIndex && _selectItem.level < 10 && _user.GetUserCoin() >= _selectItem.upgradeCost)
            {
                MyItemSoundManager.Instance.Upgrade();

                upgradeCompleteItemImage.sprite = _selectItem.itemIcon;
                // Shows level + 1 because ItemLevelAdd has not run yet at this point.
                upgradeCompleteItemLevelText.text = "LV" + (_selectItem.level + 1).ToString();
                StringManager.Instance.StringChange(upgradeCompleteItemNameText, upgradeCompleteItemNameTextFontSize, "ItemName" + (_selectItem.itemIndex + 1), 1.2f);
                StringManager.Instance.FontChange(upgradeCompleteItemSubText, upgradeCompleteItemSubTextFontSize, 1.2f);
                // "YouGotTheItem" is a format string whose {0} receives the localized item name,
                // in the same language column as the other strings.
                upgradeCompleteItemSubText.text = string.Format(StringManager.Instance.stringList[("YouGotTheItem")][(int)AppInfomation.Instance.countryIndex],
                    StringManager.Instance.stringList["ItemName" + (_selectItem.itemIndex + 1)][(int)AppInfomation.Instance.countryIndex]);

                upgradeCompletePopup.SetActive(true);

                upgradeCompleteBE1.alpha = 1.0f;
                // SetLoops(-1, Yoyo) repeats forever, with each one-second linear leg reversing
                // the last. Because BE1 starts at 1 and BE2 at 0, the two stay in opposite phase.
                upgradeCompleteBE1.DOFade(0.0f, 1.0f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

                upgradeCompleteBE2.alpha = 0.0f;
                upgradeCompleteBE2.DOFade(1.0f, 1.0f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

                // The same negated cost is used for the deduction and the floating text. For
                // example, a cost of 300 calls AddUserCoin(-300) and shows "-300".
                _user.AddUserCoin(-(int)_selectItem.upgradeCost);

                CoinChangeEffect(-(int)_selectItem.upgradeCost);

                // Runs after AddUserCoin, so the counter shows the new balance.
                ShowCoin();

                // The level is raised before the calls that follow. ItemInit then colours the new
                // pip, and SelectUpgradeItem fetches the item again and rebuilds the popup for the
                // new level.
                _itemManager.ItemLevelAdd(_selectItem.itemIndex);

                ItemInit(_selectItem.itemIndex);

                SelectUpgradeItem(_selectItem.itemIndex);
                // SelectUpgradeItem re-activates the upgrade popup, so it is hidden again here to
                // leave the completion popup alone on screen.
                upgradePopup.SetActive(false);
                AchievementManager.Instance.Item(_selectItem.itemIndex);
            }
        }
    }

    /// <summary>
    /// Closes only the confirmation and leaves the upgrade popup open underneath.
    /// </summary>
    public void UpgradeNo()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            upgradeCheckPopup.SetActive(false);
        }
    }

    public void CloseUpgrade()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            upgradePopup.SetActive(false);
        }
    }

    /// <summary>
    /// Does the same as the first Escape branch in Update, plus the click sound. It returns to the
    /// upgrade popup and stops and resets the cross-fading groups.
    /// </summary>
    public void CloseUpgradeComplete()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            upgradePopup.SetActive(true);
            upgradeItemAnimator.SetInteger("item", _selectItem.itemIndex + 1);
            upgradeCompletePopup.SetActive(false);

            upgradeCompleteBE1.DOKill(false);
            upgradeCompleteBE1.alpha = 1.0f;

            upgradeCompleteBE2.DOKill(false);
            upgradeCompleteBE2.alpha = 0.0f;
        }
    }

    public void GoToLobby()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToLobbyCoroutine");
        }
    }
    /// <summary>
    /// The fade is requested inside a try so a failure there still lets the scene load. The scene
    /// name "02_Lobby" must be in the build's scene list for LoadScene to find it.
    /// </summary>
    private IEnumerator GoToLobbyCoroutine()
    {
        try
        {
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch { }

        yield return new WaitForSeconds(0.5f);
        UnityEngine.SceneManagement.SceneManager.LoadScene("02_Lobby");
    }

    public void GoToGetCoin()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToGetCoinCoroutine");
        }
    }
    /// <summary>
    /// Follows the same fade-and-wait steps as GoToLobbyCoroutine but loads "10_Store".
    /// </summary>
    private IEnumerator GoToGetCoinCoroutine()
    {
        try
        {
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch { }
        yield return new WaitForSeconds(0.5f);
        UnityEngine.SceneManagement.SceneManager.LoadScene("10_Store");
    }

    public void ShowCoin()
    {
        // Reads the balance from User each time, so it must be called again after any change to
        // the coins.
        userCoinText.text = "X" + _user.GetUserCoin().ToString();
    }

    public void CoinChangeEffect(int coin)
    {
        // Kills the running move and fade first, so a second call during the three-second effect
        // restarts it cleanly instead of stacking tweens.
        userCoinChangeText.transform.DOKill();
        userCoinChangeText.DOKill();

        // Zero-duration tweens snap the text back to the counter's position at full opacity.
        userCoinChangeText.transform.DOLocalMove(coinTextPosition, 0.0f);
        userCoinChangeText.DOFade(1.0f, 0.0f);

        // Negative numbers already carry their minus sign from ToString. Zero and positive values
        // get a "+", so 0 shows as "+0".
        if (coin < 0)
        {
            userCoinChangeText.text = coin.ToString();
        }
        else
        {
            userCoinChangeText.text = "+" + coin.ToString();
        }

        // Rises 100 local units over three seconds. For example, a y of 40 ends at 140.
        userCoinChangeText.transform.DOLocalMoveY(coinTextPosition.y + 100.0f, 3.0f);

        // Fades linearly over the same three seconds. The completion callback then clears the text
        // so nothing is left behind once it is invisible.
        userCoinChangeText.DOFade(0.0f, 3.0f).SetEase(Ease.Linear).OnComplete(delegate ()
        {
            userCoinChangeText.text = string.Empty;
        });
    }
}
