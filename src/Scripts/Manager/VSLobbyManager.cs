/*
 * Runs a two-player versus lobby. Each player uses their own half of the screen to pick up to
 * three unlocked items, holds a finger on a slot to read its description, and taps a ready button.
 * When both players are ready, the scene fades and loads the versus stage through the loading
 * scene. Start makes sure the Manager and ItemManager singletons exist, draws item sprites by lock
 * state, marks current selections and scales the layout. Selections are kept in ItemManager
 * (selectedItems for player one, selectedItems2 for player two); SelectItem1 and SelectItem2
 * change these lists, and SelectItemInit redraws the grid from them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class VSLobbyManager : Singleton<VSLobbyManager>
{
    private Manager _manager;
    private ItemManager _itemManager;

    public Transform center;

    /// <summary>
    /// Indexed by player, 0 or 1. In readyButtonSprite, entry 0 is the not-ready look and entry 1
    /// is the ready look, as GoToStage sets them.
    /// </summary>
    public Image[] readyButton;
    public Sprite[] readyButtonSprite;

    public Text bgmInfoText;
    /// <summary>
    /// Taken from the inspector value in Start, so FontChange always gets the base size.
    /// </summary>
    private int bgmInfoTextFontSize;

    public Transform[] item;

    /// <summary>
    /// Grids for player one (suffix 1) and player two (suffix 2), indexed by item index; the loops
    /// that use them stop before 12.
    /// </summary>
    public Image[] itemImage1;
    public Image[] itemImage2;
    public Image[] itemOutlineImage1;
    public Image[] itemOutlineImage2;
    public GameObject[] itemSelectedMark1;
    public GameObject[] itemSelectedMark2;

    public Image[] disposableItemImage1;
    public Image[] disposableItemImage2;

    public GameObject[] itemExplainPopup;
    public Text[] itemExplainText;

    /// <summary>
    /// Read once from player one's popup text and used for both players' popups.
    /// </summary>
    private int itemExplainTextFontSize;

    /// <summary>
    /// Per-player state, with 0 for the lower half and 1 for the upper half. clickedIndex holds the
    /// fingerId of the touch that player's popup follows, or -1 when no touch is claimed;
    /// selectIndex is the slot parsed from the UI object name; mousePressTime adds up how long the
    /// finger has been held.
    /// </summary>
    private bool[] ready            = { false, false };
    private int[] selectIndex       = { -1, -1 };
    private float[] mousePressTime  = { 0, 0 };
    private bool[] itemExplain      = { false, false };
    private int[] clickedIndex      = { -1, -1 };

    private void Start()
    {
        // If no instance exists yet, one is added to this object so the lookups below have
        // something to return.
        if (Singleton<Manager>.Instance == null)
        {
            this.gameObject.AddComponent<Manager>();
        }

        if (Singleton<ItemManager>.Instance == null)
        {
            this.gameObject.AddComponent<ItemManager>();
        }

        _manager        = Singleton<Manager>.Instance;
        _itemManager    = Singleton<ItemManager>.Instance;

        // Must run after both managers are assigned. ItemInit runs first because it grays locked
        // outlines, and SelectItemInit then sets each image's fill color on top of that.
        ItemInit();
        SelectItemInit(0);
        SelectItemInit(1);

        // Position and scale are both multiplied once. For example, a screenRate of 0.5 halves
        // both the offset from the parent and the size. Running this again would compound the
        // scaling.
        center.transform.localPosition *= _manager.screenRate;
        center.transform.localScale *= _manager.screenRate;
        readyButton[0].transform.localPosition  *= _manager.screenRate;
        readyButton[0].transform.localScale     *= _manager.screenRate;
        readyButton[1].transform.localPosition  *= _manager.screenRate;
        readyButton[1].transform.localScale     *= _manager.screenRate;
        
        item[0].localPosition   *= _manager.screenRate;
        item[0].localScale      *= _manager.screenRate;
        item[1].localPosition   *= _manager.screenRate;
        item[1].localScale      *= _manager.screenRate;

        // Base sizes are stored before any font change, so later StringChange calls scale from the
        // original size each time.
        itemExplainTextFontSize = itemExplainText[0].fontSize;
        bgmInfoTextFontSize     = bgmInfoText.fontSize;

        Singleton<StringManager>.Instance.FontChange(bgmInfoText, bgmInfoTextFontSize, 1.2f);

        // Any exception from the fade calls is discarded.
        try
        {
            Singleton<ScreenFade>.Instance.FadeIn(0.7f);
            Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
        }
        catch { }
    }

    private void Update()
    {
        // Escape returns to the lobby, but not while a fade is running.
        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade)
        {
            StartCoroutine("GoToLobbyCoroutine");
        }

        foreach (Touch touch in Input.touches)
        {
            // User1
            if (clickedIndex[0] == -1 && touch.phase == TouchPhase.Began)
            {
                // Unity measures touch y from the bottom. A new touch at or below half the screen
                // height claims player one's slot, and one strictly above it claims player two's.
                // Each player's slot is claimed only if it is free, and continue stops further
                // handling of that touch for this frame.
                if (touch.position.y <= Screen.height * 0.5f)
                {
                    clickedIndex[0] = touch.fingerId;
                    continue;
                }
            }
            // User2
            if (clickedIndex[1] == -1 && touch.phase == TouchPhase.Began)
            {
                if (touch.position.y > Screen.height * 0.5f)
                {
                    clickedIndex[1] = touch.fingerId;
                    continue;
                }
            }
            // User1, 손가락 press
            if (clickedIndex[0] == touch.fingerId)
            {
                // Only Stationary and Moved count as holding, so the Began frame adds no time.
                if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
                {
                    // The finger must still be on player one's half and over a UI object.
                    // Otherwise nothing happens and any popup stays open until the finger lifts.
                    if (touch.position.y <= Screen.height * 0.5f && _manager.GetPointerOverUIObjectName(touch.position) != null)
                    {
                        if (_manager.GetPointerOverUIObjectName(touch.position).Contains("Item"))
                        {
                            // Characters 4 and 5 of the name are read as the index. For example, a
                            // name starting "Item03" gives 3, which selects the text key
                            // "LobbyItemExplain4".
                            selectIndex[0] = int.Parse(_manager.GetPointerOverUIObjectName(touch.position).Substring(4, 2));
                            // Time builds from frame deltas, so at 60 fps about six frames reach
                            // 0.1 seconds. The total is not reset when the finger slides onto
                            // another slot, so that slot's text shows at once.
                            mousePressTime[0] += Time.deltaTime;
                            if (mousePressTime[0] >= 0.1f)
                            {
                                itemExplain[0] = true;
                                Singleton<StringManager>.Instance.StringChange(itemExplainText[0], itemExplainTextFontSize, "LobbyItemExplain" + (selectIndex[0] + 1), 1.2f);
                                itemExplainPopup[0].SetActive(true);
                            }
                        }
                        if (_manager.GetPointerOverUIObjectName(touch.position).Contains("Disposable"))
                        {
                            // A single digit follows the ten-character prefix. For example,
                            // "Disposable2" gives 2 and the key "DisposableItemExplain3".
                            selectIndex[0] = int.Parse(_manager.GetPointerOverUIObjectName(touch.position).Substring(10, 1));
                            mousePressTime[0] += Time.deltaTime;
                            if (mousePressTime[0] >= 0.1f)
                            {
                                itemExplain[0] = true;
                                Singleton<StringManager>.Instance.StringChange(itemExplainText[0], itemExplainTextFontSize, "DisposableItemExplain" + (selectIndex[0] + 1), 1.2f);
                                itemExplainPopup[0].SetActive(true);
                            }
                        }
                        // Skips the release check below for this touch.
                        continue;
                    }
                }
            }
            // User2, 손가락 press
            if (clickedIndex[1] == touch.fingerId)
            {
                // Same logic as player one, for the upper half (strictly above the midline).
                if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
                {
                    if (touch.position.y > Screen.height * 0.5f && _manager.GetPointerOverUIObjectName(touch.position) != null)
                    {
                        if (_manager.GetPointerOverUIObjectName(touch.position).Contains("Item"))
                        {
                            selectIndex[1] = int.Parse(_manager.GetPointerOverUIObjectName(touch.position).Substring(4, 2));
                            mousePressTime[1] += Time.deltaTime;
                            if (mousePressTime[1] >= 0.1f)
                            {
                                itemExplain[1] = true;
                                Singleton<StringManager>.Instance.StringChange(itemExplainText[1], itemExplainTextFontSize, "LobbyItemExplain" + (selectIndex[1] + 1), 1.2f);
                                itemExplainPopup[1].SetActive(true);
                            }
                        }
                        if (_manager.GetPointerOverUIObjectName(touch.position).Contains("Disposable"))
                        {
                            selectIndex[1] = int.Parse(_manager.GetPointerOverUIObjectName(touch.position).Substring(10, 1));
                            mousePressTime[1] += Time.deltaTime;
                            if (mousePressTime[1] >= 0.1f)
                            {
                                itemExplain[1] = true;
                                Singleton<StringManager>.Instance.StringChange(itemExplainText[1], itemExplainTextFontSize, "DisposableItemExplain" + (selectIndex[1] + 1), 1.2f);
                                itemExplainPopup[1].SetActive(true);
                            }
                        }
                        continue;
                    }
                }
            }
            // 손가락 떼기
            if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
            {
                // When a claimed finger ends or is cancelled, that player's popup is hidden and
                // all their state goes back to its initial values, freeing the slot for a new
                // touch. Touches that were never claimed change nothing.
                if (clickedIndex[0] != -1 || clickedIndex[1] != -1)
                {
                    if (clickedIndex[0] != -1 && touch.fingerId == clickedIndex[0])
                    {
                        itemExplainPopup[0].SetActive(false);
                        itemExplain[0]          = false;
                        selectIndex[0]          = -1;
                        mousePressTime[0]       = 0;
                        clickedIndex[0]         = -1;
                    }
                    if (clickedIndex[1] != -1 && touch.fingerId == clickedIndex[1])
                    {
                        itemExplainPopup[1].SetActive(false);
                        itemExplain[1]          = false;
                        selectIndex[1]          = -1;
                        mousePressTime[1]       = 0;
                        clickedIndex[1]         = -1;
                    }
                }
            }
        }

        // Both flags are toggled by GoToStage; once both are set, the move to the stage begins.
        if (ready[0] && ready[1])
        {
            StartCoroutine("GoToStageCoroutine");
        }
    }

    private void ItemInit()
    {
        // Unlock state comes from a single ItemManager, so both players' grids show the same
        // sprites. Items with level 0 get the lock sprite and a gray outline.
        for (int i = (int)ZODIAC.ARIES; i < 12; i++)
        {
            if (_itemManager.GetItem(i).level > 0)
            {
                itemImage1[i].sprite = Singleton<ItemManager>.Instance.itemSprite[i];
                itemImage2[i].sprite = Singleton<ItemManager>.Instance.itemSprite[i];
            }
            else
            {
                itemImage1[i].sprite = Singleton<ItemManager>.Instance.itemLockSprite[i];
                itemImage2[i].sprite = Singleton<ItemManager>.Instance.itemLockSprite[i];
                itemOutlineImage1[i].color = _manager.colorGray;
                itemOutlineImage2[i].color = _manager.colorGray;
            }
        }
    }

    private void SelectItemInit(int user = 0)
    {
        // Every image is reset to gray with its mark hidden, then each selected item is turned
        // white and marked. This redraws the grid fully after any add or remove.
        if (user == 0)
        {
            for (int i = (int)ZODIAC.ARIES; i < 12; i++)
            {
                itemImage1[i].color = _manager.colorGray;
                itemSelectedMark1[i].SetActive(false);
            }

            // Three slots, matching the cap of three that SelectItem1 enforces; -1 marks an empty
            // slot.
            int[] itemList = { -1, -1, -1 };
            for (int i = 0; i < _itemManager.selectedItems.Count; i++)
            {
                int index       = (int)_itemManager.selectedItems[i].itemIndex;
                itemList[i]     = index;
                itemImage1[index].color = Color.white;
                itemSelectedMark1[index].SetActive(true);
            }
            System.Text.StringBuilder tempString = new System.Text.StringBuilder();
            // Player one's list is saved in a colon-separated form. For example, picks 2 and 7
            // give "2:7:-1".
            tempString.AppendFormat("{0}:{1}:{2}", itemList[0], itemList[1], itemList[2]);
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("SelectedItem", tempString.ToString());
        }
        else
        {
            for (int i = (int)ZODIAC.ARIES; i < 12; i++)
            {
                itemImage2[i].color = _manager.colorGray;
                itemSelectedMark2[i].SetActive(false);
            }

            int[] itemList = { -1, -1, -1 };
            for (int i = 0; i < _itemManager.selectedItems2.Count; i++)
            {
                int index       = (int)_itemManager.selectedItems2[i].itemIndex;
                itemList[i]     = index;
                itemImage2[index].color = Color.white;
                itemSelectedMark2[index].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Toggles an item for player one. It is added if unlocked, not already chosen and fewer than
    /// three are chosen; otherwise it is removed if already chosen. A locked item, or a new item
    /// when three are already chosen, does nothing and plays no sound. All input is ignored during
    /// a fade.
    /// </summary>
    public void SelectItem1(int itemIndex)
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            ItemInfo item = _itemManager.GetItem(itemIndex);

            if (item.level > 0 && _itemManager.selectedItems.Count < 3 && !_itemManager.selectedItems.Contains(item))
            {
                Singleton<SoundManager>.Instance.Click();
                _itemManager.selectedItems.Add(item);
                SelectItemInit();
            }
            else if (_itemManager.selectedItems.Contains(item))
            {
                Singleton<SoundManager>.Instance.Click();
                _itemManager.selectedItems.Remove(item);
                SelectItemInit();
            }
        }
    }

    /// <summary>
    /// Same toggle for player two, using selectedItems2 and redrawing grid 1.
    /// </summary>
    public void SelectItem2(int itemIndex)
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            ItemInfo item = _itemManager.GetItem(itemIndex);

            if (item.level > 0 && _itemManager.selectedItems2.Count < 3 && !_itemManager.selectedItems2.Contains(item))
            {
                Singleton<SoundManager>.Instance.Click();
                _itemManager.selectedItems2.Add(item);
                SelectItemInit(1);
            }
            else if (_itemManager.selectedItems2.Contains(item))
            {
                Singleton<SoundManager>.Instance.Click();
                _itemManager.selectedItems2.Remove(item);
                SelectItemInit(1);
            }
        }
    }

    /// <summary>
    /// Only flips player i's ready flag and button sprite; Update starts the scene change once both
    /// flags are true.
    /// </summary>
    public void GoToStage(int i)
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            if (ready[i] == false)
            {
                ready[i] = true;
                readyButton[i].sprite = readyButtonSprite[1];
            }
            else
            {
                ready[i] = false;
                readyButton[i].sprite = readyButtonSprite[0];
            }
        }
    }

    /// <summary>
    /// Fades out the panel, waits 0.5 seconds, then loads the loading scene. loadingSceneName is
    /// set first so that scene knows to continue to "StageVS".
    /// </summary>
    private IEnumerator GoToStageCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch { }
        yield return new WaitForSeconds(0.5f);
        _manager.loadingSceneName = "StageVS";
        SceneManager.LoadScene("Loading");
    }

    public void GoToLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToLobbyCoroutine");
        }
    }

    /// <summary>
    /// The fade is given 0.7 seconds, but the lobby scene loads after a 0.5 second wait.
    /// </summary>
    private IEnumerator GoToLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch { }
        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene("02_Lobby");
    }

    /// <summary>
    /// Plays the click sound and moves to the item screen with the same fade-and-wait pattern,
    /// unless a fade is already running.
    /// </summary>
    public void GoToMyItem()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToMyItemCoroutine");
        }
    }
    private IEnumerator GoToMyItemCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch { }
        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene("09_MyItem");
    }
}
