/*
 * Runs the lobby screen shown before the StageDontStop stage. It draws the twelve item slots and
 * the disposable-item slots, shows the user's coin count, and moves to other scenes. Start creates
 * any missing managers, draws the slots, scales the layout by the manager's screen rate and fades
 * in. Taps call SelectItem or SelectDisposable, which update ItemManager's state and redraw the
 * slots. Holding a slot for 0.1 s shows its explanation popup. Disposable prices are only totalled
 * here and are deducted from the user's coins in GoToStageCoroutine, just before the Loading scene
 * is entered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class DontStopLobbyManager : Singleton<DontStopLobbyManager>
{
    private Manager _manager;
    private ItemManager _itemManager;

    public Transform coinImage;
    public Text userCoinText;
    public Text userCoinChangeText;
    private Vector3 coinTextPosition;

    public Transform title;
    public Transform stageImage;
    public CanvasGroup stageEnterHelp;
    public Transform item;
    public Image[] itemImage;
    public Image[] itemOutlineImage;
    public GameObject[] itemSelectedMark;
    public Image[] disposableItemImage;
    public GameObject itemExplainPopup;
    public Text itemExplainText;
    private int itemExplainTextFontSize;

    /// <summary>
    /// Per-slot bought flag for the disposable items. DisposableItemInit copies it into
    /// ItemManager.disposableItem, so it must be at least as long as disposableItemImage.
    /// </summary>
    private ObscuredBool[] disposableCheck = { false, false, false };
    /// <summary>
    /// Running total of coins committed to disposables, 1000 per checked slot; for example, two
    /// checked slots give 2000. Nothing is charged until GoToStageCoroutine.
    /// </summary>
    private ObscuredInt disposablePrice = 0;

    /// <summary>
    /// Hold time in seconds accumulated across frames while the pointer is pressed over a slot; it
    /// is reset on release.
    /// </summary>
    private float mousePressTime = 0f;
    private bool itemExplain = false;
    private int selectIndex = -1;

    private void Start()
    {
        //매니져 없으면 생성
        if (Singleton<Manager>.Instance == null)
            gameObject.AddComponent<Manager>();

        if (Singleton<ItemManager>.Instance == null)
            gameObject.AddComponent<ItemManager>();

        _manager = Manager.Instance;
        _itemManager = Singleton<ItemManager>.Instance;

        // The looping hint is shown only while stage progress at index 0 is zero. The yoyo fade
        // runs forever between the group's current alpha and 1.
        if (Singleton<User>.Instance.GetStageProgress(0) == 0)
        {
            stageEnterHelp.gameObject.SetActive(true);
            stageEnterHelp.DOFade(1, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);

        }

        // DisposableItemInit pushes the local flags, all false on entry, into ItemManager, so
        // entering the lobby clears any earlier disposable choice.
        ItemInit();
        SelectItemInit();
        DisposableItemInit();

        // These lines multiply the current transform values, so they must run only once per scene
        // load; a screenRate of 1 leaves the layout unchanged.
        title.localPosition *= _manager.screenRate;
        title.localScale *= _manager.screenRate;
        stageImage.transform.localPosition *= _manager.screenRate;
        stageImage.transform.localScale *= _manager.screenRate;
        item.localPosition *= _manager.screenRate;
        item.localScale *= _manager.screenRate;
        coinImage.localScale *= _manager.screenRate;
        userCoinText.transform.localScale *= Singleton<Manager>.Instance.screenRate;
        userCoinChangeText.transform.localScale *= Singleton<Manager>.Instance.screenRate;

        // The designer's font size is cached here and passed to every StringChange call for the
        // popup text.
        itemExplainTextFontSize = itemExplainText.fontSize;

        // Resting position that CoinChangeEffect snaps the floating change text back to before
        // each animation.
        coinTextPosition = userCoinText.transform.localPosition;

        ShowCoin();

        // Exceptions from the fade calls are swallowed, so they do not propagate out of Start.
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
        // Escape returns to arcade select, but not while a fade is running.
        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade)
            StartCoroutine("GoToArcadeSelectCoroutine");

        if (Input.GetMouseButton(0) && _manager.IsPointerOverUIObject())
        {
            // The slot index comes from the object name. For example, "Item03" gives
            // Substring(4,2) = "03", so selectIndex is 3 and the key is "LobbyItemExplain4". Names
            // containing "Item" must carry two digits at positions 4–5, or int.Parse throws.
            if (_manager.GetPointerOverUIObjectName().Contains("Item"))
            {
                selectIndex = int.Parse(_manager.GetPointerOverUIObjectName().Substring(4, 2));
                mousePressTime += Time.deltaTime;
                // The popup appears once the total hold reaches 0.1 s, and its text is set again
                // on every later frame of the hold.
                if (mousePressTime >= 0.1f)
                {
                    itemExplain = true;
                    Singleton<StringManager>.Instance.StringChange(itemExplainText, itemExplainTextFontSize, "LobbyItemExplain" + (selectIndex + 1), 1.2f);
                    itemExplainPopup.SetActive(true);
                }
            }
            if (_manager.GetPointerOverUIObjectName().Contains("Disposable"))
            {
                // A single digit at position 10 is read; for example, "Disposable0" gives index 0
                // and the key "DisposableItemExplain1".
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

        // Release clears the popup and hold state only if a hold was being timed, so ordinary
        // clicks elsewhere skip this.
        if (Input.GetMouseButtonUp(0) && mousePressTime > 0f)
        {
            itemExplainPopup.SetActive(false);
            itemExplain = false;
            selectIndex = -1;
            mousePressTime = 0f;
        }
    }

    public void ShowCoin()
    {
        userCoinText.text = "X" + Singleton<User>.Instance.GetUserCoin();
    }

    /// <summary>
    /// Previews the balance plus a change without altering the stored coins; for example, 5000
    /// coins with a change of -2000 shows "X3000".
    /// </summary>
    public void ShowCoin(int changeCoin)
    {
        userCoinText.text = "X" + (int)((int)Singleton<User>.Instance.GetUserCoin() + changeCoin);
    }

    public void CoinChangeEffect(int coin)
    {
        // Killing the running tweens lets rapid taps restart the float from the resting spot. The
        // text then rises 100 units and fades over 3 s, after which it is cleared.
        userCoinChangeText.transform.DOKill();
        userCoinChangeText.DOKill();

        userCoinChangeText.transform.DOLocalMove(coinTextPosition, 0);
        userCoinChangeText.DOFade(1, 0);

        if (coin < 0)
            userCoinChangeText.text = coin.ToString();
        else
            userCoinChangeText.text = "+" + coin.ToString();

        userCoinChangeText.transform.DOLocalMoveY(coinTextPosition.y + 100, 3.0f);
        userCoinChangeText.DOFade(0, 3.0f).SetEase(Ease.Linear).OnComplete(() => { userCoinChangeText.text = string.Empty; });
    }

    private void ItemInit()
    {
        // The count of 12 is fixed, so every item array must hold at least 12 entries. A level
        // above 0 means the item is unlocked; otherwise the lock sprite and a gray outline are
        // shown.
        for (int i = 0; i < 12; i++)
        {
            if ((int)_itemManager.GetItem(i).level > 0)
                itemImage[i].sprite = Singleton<ItemManager>.Instance.itemSprite[i];
            else
            {
                itemImage[i].sprite = Singleton<ItemManager>.Instance.itemLockSprite[i];
                itemOutlineImage[i].color = _manager.colorGray;
            }
        }
    }

    /// <summary>
    /// All slots are dimmed first, and then only the selected ones are whitened and marked.
    /// </summary>
    private void SelectItemInit()
    {
        for (int i = 0; i < 12; i++)
        {
            itemImage[i].color = _manager.colorGray;
            itemSelectedMark[i].SetActive(false);
        }

        // There are three entries, so selectedItems must hold at most three, a limit SelectItem
        // enforces. Empty entries stay -1; for example, items 2 and 7 are saved as "2:7:-1".
        int[] index = { -1, -1, -1 };
        for (int i = 0; i < _itemManager.selectedItems.Count; i++)
        {
            int number = (int)_itemManager.selectedItems[i].itemIndex;

            index[i] = number;
            itemImage[number].color = Color.white;
            itemSelectedMark[number].SetActive(true);
        }

        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("{0}:{1}:{2}", index[0], index[1], index[2]);

        ObscuredPrefs.SetString("SelectedItem", sb.ToString());
    }

    private void DisposableItemInit()
    {
        for (int i = 0; i < disposableItemImage.Length; i++)
        {
            _itemManager.disposableItem[i] = disposableCheck[i];
            if (disposableCheck[i])
                disposableItemImage[i].color = Color.white;
            else
                disposableItemImage[i].color = _manager.colorGray;
        }
    }

    public void SelectItem(int itemIndex)
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            ItemInfo item = _itemManager.GetItem(itemIndex);

            //만약에 아이템이 잠겨있지 않고, 선택된 아이템이 3개 미만이며, 선택된 아이템에 이 아이템이 없다면
            if (item.level > 0 && _itemManager.selectedItems.Count < 3 && _itemManager.selectedItems.Contains(item) == false)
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
            // A purchase requires coins of at least the current total plus 1000. For example, with
            // 2500 coins the second purchase needs 2000 and passes, while the third needs 3000 and
            // fails.
            if (disposableCheck[index] == false && (int)Singleton<User>.Instance.GetUserCoin() >= (int)disposablePrice + 1000)
            {
                Singleton<SoundManager>.Instance.Click();
                disposablePrice += 1000;
                disposableCheck[index] = !disposableCheck[index];
                DisposableItemInit();
                // The coin label shows the balance minus the whole committed total, while the
                // floating text shows only this step's change.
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

    public void GoToStage()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            // The balance is checked again against the total before the charge happens in the
            // coroutine.
            if (Singleton<User>.Instance.GetUserCoin() >= disposablePrice)

                StartCoroutine("GoToStageCoroutine");
        }
    }

    private IEnumerator GoToStageCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        // This is the only place disposables are charged. Leaving through the other scene methods
        // discards the choices without any charge.
        if (disposablePrice > 0)
            Singleton<User>.Instance.AddUserCoin((ObscuredInt)(-disposablePrice));

        // The Loading scene is entered with loadingSceneName set to the stage to load next.
        _manager.loadingSceneName = "StageDontStop";
        SceneManager.LoadScene("Loading");
    }

    public void GoToArcadeSelect()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToArcadeSelectCoroutine");
        }
    }

    private IEnumerator GoToArcadeSelectCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch
        {

        }

        // Waits 0.5 s, so the scene loads before the 0.7 s fade ends.
        yield return new WaitForSeconds(0.5f);


        SceneManager.LoadScene("05_ArcadeSelect");
    }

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
        catch
        {
            
        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("09_MyItem");
    }
}
