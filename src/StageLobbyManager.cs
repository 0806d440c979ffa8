/*
 * Runs the lobby screen for the stage in Manager.selectStage. It shows the stage art and progress
 * and lets the player pick up to three unlocked items. The player can also reserve single-use
 * items at 1000 coins each. Start builds the screen from User, ItemManager and Manager state and
 * scales it by screenRate. Update reads the pointer each frame for swipes, which change stage, and
 * for press-and-hold explanations. Item choices go to ItemManager and ObscuredPrefs. The coin
 * reservation is only displayed until GoToStage spends it on the way to the Loading scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Text;

using DG.Tweening;

using CodeStage.AntiCheat.ObscuredTypes;

public class StageLobbyManager : Singleton<StageLobbyManager>
{
    private Manager _manager;
    private ItemManager _itemManager;

    public Transform coinImage;
    public Text userCoinText;
    public Text userCoinChangeText;
    private Vector3 coinTextPosition;

    public Text stageTitle;
    private int stageTitleFontSize;
    public Image stageImage;
    public CanvasGroup stageEnterHelp;

    public Transform item;
    public Image[] itemImage;
    public Image[] itemOutlineImage;
    public GameObject[] itemSelectedMark;

    public Image[] disposableItemImage;
    /// <summary>
    /// One flag per single-use item slot. SelectDisposable toggles the flags and DisposableItemInit
    /// copies them into ItemManager.disposableItem.
    /// </summary>
    private ObscuredBool[] disposableCheck =
    {
        false,
        false,
        false
    };

    /// <summary>
    /// Coins reserved for checked single-use items, 1000 per item. The amount is shown as a pending
    /// change and is only deducted in GoToStageCoroutine.
    /// </summary>
    private ObscuredInt disposablePrice = 0;

    public GameObject itemExplainPopup;
    public Text itemExplainText;
    private int itemExplainTextFontSize;
    /// <summary>
    /// Index of the item under a held pointer, or -1 when there is none; Update parses it from the
    /// UI object name.
    /// </summary>
    private int selectIndex = -1;

    public Image stageProgressRateBarImage;
    public Slider stageProgressRateBar;

    /// <summary>
    /// Vector3.zero means no drag is in progress; StageChange then seeds prevClickPos from the
    /// current position.
    /// </summary>
    private Vector3 prevClickPos;
    private Vector3 curClickPos;
    private float distanceX;
    private float distanceY;
    /// <summary>
    /// Set when a swipe starts a stage reload. It is only ever set in this class, so one drag
    /// cannot trigger a second change.
    /// </summary>
    private bool stageChange;

    /// <summary>
    /// Seconds the pointer has been held over an item slot. At 0.1 the explanation popup opens, and
    /// itemExplain then blocks swipes.
    /// </summary>
    private float mousePressTime;
    private bool itemExplain;

    private void Start()
    {
        // Missing Manager or ItemManager singletons are created on this object, so the fields
        // below get a value.
        if (Singleton<Manager>.Instance == null)
        {
            gameObject.AddComponent<Manager>();
        }

        if (Singleton<ItemManager>.Instance == null)
        {
            gameObject.AddComponent<ItemManager>();
        }

        _manager = Singleton<Manager>.Instance;
        _itemManager = Singleton<ItemManager>.Instance;

        stageTitleFontSize = stageTitle.fontSize;
        itemExplainTextFontSize = itemExplainText.fontSize;

        // selectStage is 1-based while the ZODIAC enum, sprite arrays and colors are 0-based,
        // hence each "- 1"; stage 1 maps to enum value 0.
        Singleton<StringManager>.Instance.StringChange(stageTitle, stageTitleFontSize, ((ZODIAC)(_manager.selectStage - 1)).ToString(), 1.2f);

        // Progress 1 shows the clear sprite. Otherwise the normal sprite is shown, and at progress
        // 0 the enter hint also fades in and out endlessly (0.5 s per leg, yoyo, linear).
        if (Singleton<User>.Instance.GetStageProgress(_manager.selectStage - 1) == 1)
        {
            stageImage.sprite = _manager.zodiacClearSprite[_manager.selectStage - 1];
        }
        else
        {
            stageImage.sprite = _manager.zodiacSprite[_manager.selectStage - 1];

            if (Singleton<User>.Instance.GetStageProgress(_manager.selectStage - 1) == 0)
            {
                stageEnterHelp.gameObject.SetActive(true);
                stageEnterHelp.DOFade(1.0f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
            }
        }

        // Order matters. ItemInit sets locked sprites and gray outlines, SelectItemInit then tints
        // by selection and saves it, and DisposableItemInit syncs the single-use flags.
        ItemInit();
        SelectItemInit();
        DisposableItemInit();

        stageProgressRateBarImage.color = _manager.zodiacColors[_manager.selectStage - 1];
        stageProgressRateBar.value = Singleton<User>.Instance.GetStageProgress(_manager.selectStage - 1);

        stageTitle.transform.localPosition *= _manager.screenRate;
        stageTitle.transform.localScale *= _manager.screenRate;

        stageProgressRateBar.transform.localPosition *= _manager.screenRate;
        stageProgressRateBar.transform.localScale *= _manager.screenRate;

        stageImage.transform.localPosition *= _manager.screenRate;
        stageImage.transform.localScale *= _manager.screenRate;

        item.localPosition *= _manager.screenRate;
        item.localScale *= _manager.screenRate;

        coinImage.localScale *= _manager.screenRate;
        userCoinText.transform.localScale *= Singleton<Manager>.Instance.screenRate;
        userCoinChangeText.transform.localScale *= Singleton<Manager>.Instance.screenRate;
        // Captured after scaling; CoinChangeEffect snaps the change text back to this position on
        // every call.
        coinTextPosition = userCoinText.transform.localPosition;

        ShowCoin();

        try
        {
            Singleton<ScreenFade>.Instance.FadeIn(0.7f);
            Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
        }
        catch
        {

        }
    }

    private void Update()
    {
        // Escape returns to stage select without a click sound, unless a fade is running.
        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade)
        {
            StartCoroutine("GoToStageSelectCoroutine");
        }
        

        // While the button is held, each frame first checks the drag for a swipe, then adds hold
        // time if the pointer is over an item slot.
        if (Input.GetMouseButton(0))
        {
            StageChange();

            if (_manager.IsPointerOverUIObject())
            {
                if (_manager.GetPointerOverUIObjectName().Contains("Item"))
                {
                    // The slot index comes from the object name. For a name like Item03,
                    // Substring(4, 2) gives "03", which is index 3 and text key LobbyItemExplain4.
                    selectIndex = int.Parse(_manager.GetPointerOverUIObjectName().Substring(4, 2));
                    mousePressTime += Time.deltaTime;

                    if (mousePressTime >= 0.1f)
                    {
                        itemExplain = true;
                        Singleton<StringManager>.Instance.StringChange(itemExplainText, itemExplainTextFontSize, "LobbyItemExplain" + (selectIndex + 1), 1.2f);
                        itemExplainPopup.SetActive(true);
                    }
                }

                if (_manager.GetPointerOverUIObjectName().Contains("Disposable"))
                {
                    // Single-use slots use one digit at position 10. A name like Disposable1 gives
                    // index 1 and key DisposableItemExplain2.
                    selectIndex = int.Parse(_manager.GetPointerOverUIObjectName().Substring(10, 1));
                    mousePressTime += Time.deltaTime;

                    if (mousePressTime >= 0.1f)
                    {
                        itemExplain = true;
                        Singleton<StringManager>.Instance.StringChange(itemExplainText, itemExplainTextFontSize, "DisposableItemExplain" + (selectIndex + 1), 1.2f);
                        itemExplainPopup.SetActive(true);
                    }
                }
            }
        }

        // Release resets the drag sentinels so the next press starts a fresh swipe, and closes the
        // popup if any hold time was counted.
        if (Input.GetMouseButtonUp(0))
        {
            curClickPos = Vector3.zero;
            prevClickPos = Vector3.zero;

            if (mousePressTime > 0)
            {
                itemExplainPopup.SetActive(false);
                itemExplain = false;
                selectIndex = -1;
                mousePressTime = 0;
            }
        }
    }

    /// <summary>
    /// Distances are measured per frame, because prevClickPos is replaced at the end of each call.
    /// A swipe must move more than 40 * standardRate sideways within one frame, with less than 20 *
    /// standardRate of vertical drift. With standardRate 1, a 50 px move right with 5 px of drift
    /// qualifies.
    /// </summary>
    private void StageChange()
    {
        curClickPos = Input.mousePosition;

        if (prevClickPos == Vector3.zero)
        {
            prevClickPos = curClickPos;
        }

        distanceX = curClickPos.x - prevClickPos.x;
        distanceY = curClickPos.y - prevClickPos.y;

        // A right swipe goes back one stage, down to stage 1. selectedBGM moves in step with
        // selectStage, then the lobby scene reloads for the new stage.
        if (distanceX > 40 * _manager.standardRate && Mathf.Abs(distanceY) < 20 * _manager.standardRate)
        {
            if (_manager.selectStage > 1 && !stageChange && !itemExplain)
            {
                stageChange = true;
                _manager.selectStage--;
                Singleton<SoundManager>.Instance.selectedBGM--;

                StartCoroutine("GoToStageLobbyCoroutine");
            }
        }
        else if (distanceX < -40 * _manager.standardRate && Mathf.Abs(distanceY) < 20 * _manager.standardRate)
        {
            // A left swipe advances only while the user's max stage is above the current stage.
            if (Singleton<User>.Instance.GetMaxStage() > _manager.selectStage && !stageChange && !itemExplain)
            {
                stageChange = true;
                _manager.selectStage++;
                Singleton<SoundManager>.Instance.selectedBGM++;

                StartCoroutine("GoToStageLobbyCoroutine");
            }
        }

        prevClickPos = curClickPos;
    }

    public void ShowCoin()
    {
        userCoinText.text = "X" + Singleton<User>.Instance.GetUserCoin().ToString();
    }
    /// <summary>
    /// Shows the balance adjusted by changeCoin without changing the stored coins. With 5000 coins
    /// and -2000 passed in, it shows X3000.
    /// </summary>
    public void ShowCoin(int changeCoin)
    {
        userCoinText.text = "X" + (Singleton<User>.Instance.GetUserCoin() + changeCoin).ToString();
    }

    /// <summary>
    /// Killing both sets of tweens first lets rapid calls restart the effect. The text then rises
    /// 100 units and fades over 3 s, after which it is cleared. A coin value of 0 shows +0.
    /// </summary>
    public void CoinChangeEffect(int coin)
    {
        userCoinChangeText.transform.DOKill();
        userCoinChangeText.DOKill();

        userCoinChangeText.transform.DOLocalMove(coinTextPosition, 0);
        userCoinChangeText.DOFade(1, 0);

        if (coin < 0)
        {
            userCoinChangeText.text = coin.ToString();
        }
        else
        {
            userCoinChangeText.text = "+" + coin.ToString();
        }

        userCoinChangeText.transform.DOLocalMoveY(coinTextPosition.y + 100, 3.0f);
        userCoinChangeText.DOFade(0, 3).SetEase(Ease.Linear).OnComplete(() =>
        {
            userCoinChangeText.text = string.Empty;
        });
    }

    private void ItemInit()
    {
        // Walks the 12 zodiac values. itemImage, itemOutlineImage, itemSprite and itemLockSprite
        // are all indexed by that value, so each needs at least 12 entries.
        for (ZODIAC i = ZODIAC.ARIES; (int)i < 12; i++)
        {
            int index = (int)i;

            if (_itemManager.GetItem(index).level > 0)
            {
                itemImage[index].sprite = Singleton<ItemManager>.Instance.itemSprite[index];
            }
            else
            {
                itemImage[index].sprite = Singleton<ItemManager>.Instance.itemLockSprite[index];
                itemOutlineImage[index].color = _manager.colorGray;
            }
        }
    }

    private void SelectItemInit()
    {
        // All items are grayed and unmarked first; then only the selected ones are turned white
        // and marked.
        for (ZODIAC i = ZODIAC.ARIES; (int)i < 12; i++)
        {
            int index = (int)i;
            itemImage[index].color = _manager.colorGray;
            itemSelectedMark[index].SetActive(false);
        }

        // This local array hides the field of the same name. Slots stay -1 when fewer than three
        // items are chosen, so choosing items 2 and 7 saves "2:7:-1". The array depends on
        // SelectItem keeping the count at three or less.
        int[] selectIndex = { -1, -1, -1 };

        for (int i = 0; i < _itemManager.selectedItems.Count; i++)
        {
            int index = (int)_itemManager.selectedItems[i].itemIndex;
            selectIndex[i] = index;

            itemImage[index].color = Color.white;
            itemSelectedMark[index].SetActive(true);
        }

        StringBuilder selectedItem = new StringBuilder();
        selectedItem.AppendFormat("{0}:{1}:{2}", selectIndex[0], selectIndex[1], selectIndex[2]);

        ObscuredPrefs.SetString("SelectedItem", selectedItem.ToString());
    }

    private void DisposableItemInit()
    {
        for (int i = 0; i < disposableItemImage.Length; i++)
        {
            _itemManager.disposableItem[i] = disposableCheck[i];

            if (disposableCheck[i])
            {
                disposableItemImage[i].color = Color.white;
            }
            else
            {
                disposableItemImage[i].color = _manager.colorGray;
            }
        }
    }

    /// <summary>
    /// Adds an unlocked item when fewer than three are chosen and the item is not already in the
    /// list; removes it when it is. A locked item or a fourth choice does nothing and plays no
    /// click.
    /// </summary>
    public void SelectItem(int itemIndex)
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

    public void SelectDisposable(int index)
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            // The check compares coins with the total after this purchase. With 2500 coins and one
            // item already reserved (1000), 2500 >= 2000 allows a second item, but a third would
            // need 3000. Unchecking releases 1000 of the reservation.
            if (!disposableCheck[index] && Singleton<User>.Instance.GetUserCoin() >= (disposablePrice + 1000))
            {
                Singleton<SoundManager>.Instance.Click();
                disposablePrice += 1000;
                disposableCheck[index] = !disposableCheck[index];

                DisposableItemInit();
                // The balance shown subtracts the whole reservation, while the floating effect
                // shows only this one step.
                ShowCoin(-disposablePrice);
                CoinChangeEffect(-1000);
            }
            else if (disposableCheck[index])
            {
                Singleton<SoundManager>.Instance.Click();
                disposablePrice -= 1000;
                disposableCheck[index] = !disposableCheck[index];

                DisposableItemInit();
                ShowCoin(-disposablePrice);
                CoinChangeEffect(1000);
            }
        }
    }

    public void GoToStageLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToStageLobbyCoroutine");
        }
    }

    /// <summary>
    /// This is also the reload path after a swipe. StageChange updates selectStage first, so the
    /// reloaded lobby builds itself for the new stage.
    /// </summary>
    IEnumerator GoToStageLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("04_StageLobby");
    }

    public void GoToStage()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();

            // The click plays even when coins fall short of the reservation; in that case nothing
            // else happens.
            if (Singleton<User>.Instance.GetUserCoin() >= disposablePrice)
            {
                StartCoroutine("GoToStageCoroutine");
            }
        }
    }

    IEnumerator GoToStageCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        // Coins are spent here, after the fade, and only when at least one single-use item is
        // reserved.
        if (disposablePrice > 0)
        {
            Singleton<User>.Instance.AddUserCoin(-disposablePrice);
        }

        // Stores a two-digit stage name on the shared Manager before the Loading scene opens;
        // selectStage 3 gives "Stage03".
        _manager.loadingSceneName = "Stage" + _manager.selectStage.ToString("00");

        SceneManager.LoadScene("Loading");
    }

    public void GoToStageSelect()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToStageSelectCoroutine");
        }
    }

    IEnumerator GoToStageSelectCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("03_StageSelect");
    }

    /// <summary>
    /// Leaves for the item screen. The pending single-use reservation is not spent on this path.
    /// </summary>
    public void GoToMyItem()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToMyItemCoroutine");
        }
    }

    IEnumerator GoToMyItemCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("09_MyItem");
    }
}
