/*
 * Runs the DoubleStep lobby screen. Start makes sure Manager and ItemManager exist, builds the
 * zodiac item and disposable item displays, scales the layout by the screen rate and shows the
 * coin count. Clicks toggle up to three owned items in ItemManager.selectedItems, and every change
 * rewrites a colon-separated list in ObscuredPrefs. Disposables are reserved at 1000 coins each in
 * disposablePrice, but the coins are only previewed until the stage is entered. Holding the
 * pointer on a button shows its explanation popup, and scene changes are blocked while ScreenFade
 * reports a fade.
 */
using System.Collections;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DoubleStepLobbyManager : Singleton<DoubleStepLobbyManager>
{	
	Manager							_manager;
	ItemManager						_itemManager;
	
	public Transform				coinImage;
	public Text						userCoinText;
	public Text						userCoinChangeText;
	/// <summary>
	/// Local position of the coin text, captured in Start; the change text snaps back here before
	/// each floating animation.
	/// </summary>
	Vector3							coinTextPosition;
	
	public Transform				title;
	public Transform				stageImage;
	public CanvasGroup				stageEnterHelp;
	public Transform				item;
	public Image[]					itemImage;
	public Image[]					itemOutlineImage;
	public GameObject[]				itemSelectedMark;
	public Image[]					disposableItemImage;
	public GameObject				itemExplainPopup;
	public Text						itemExplainText;
	/// <summary>
	/// Inspector font size, passed to StringChange as the base size for each explanation string.
	/// </summary>
	int								itemExplainTextFontSize;
	
	/// <summary>
	/// One flag per disposable slot; these start false whenever the lobby loads, so reservations do
	/// not carry over between visits.
	/// </summary>
	ObscuredBool[]	 				disposableCheck = new ObscuredBool[] { false, false, false };
	/// <summary>
	/// Total coins reserved, 1000 per checked slot; two checked slots give 2000.
	/// </summary>
	ObscuredInt						disposablePrice = 0;
	
	float							mousePressTime;
	int								selectIndex = -1;
	bool							itemExplain;

	void Start()
	{
		if(Singleton<Manager>.Instance == null)
		{
			this.gameObject.AddComponent<Manager>();
		}
		if(Singleton<ItemManager>.Instance == null)
		{
			this.gameObject.AddComponent<ItemManager>();
		}
		_manager = Singleton<Manager>.Instance;
		_itemManager = Singleton<ItemManager>.Instance;
		
		// The pulsing hint appears only while stage 0 has no progress; -1 loops with Yoyo make it
		// fade in and out endlessly.
		if(Singleton<User>.Instance.GetStageProgress(0) == 0f)
		{
			stageEnterHelp.gameObject.SetActive(true);
			stageEnterHelp.DOFade(1f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
		}
		
		ItemInit();
		SelectItemInit();
		DisposableItemInit();
		
		title.localPosition *= _manager.screenRate;
		title.localScale *= _manager.screenRate;
		stageImage.transform.localPosition *= _manager.screenRate;
		stageImage.transform.localScale *= _manager.screenRate;
		item.localPosition *= _manager.screenRate;
		item.localScale *= _manager.screenRate;
		coinImage.localScale *= _manager.screenRate;
		userCoinText.transform.localScale *= Singleton<Manager>.Instance.screenRate;
		userCoinChangeText.transform.localScale *= Singleton<Manager>.Instance.screenRate;
		
		itemExplainTextFontSize = itemExplainText.fontSize;
		
		// Captured after scaling, which changed only this text's scale and not its position.
		coinTextPosition = userCoinText.transform.localPosition;
		
		ShowCoin();
		
		// Exceptions from ScreenFade are swallowed so they cannot abort lobby setup.
		try
		{
		    Singleton<ScreenFade>.Instance.FadeIn(0.7f);
			Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
		}
		catch
		{
		}
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(!Singleton<ScreenFade>.Instance.fade)
			{
		    	StartCoroutine("GoToArcadeSelectCoroutine");
			}
		}
		
		if(Input.GetMouseButton(0))
		{
			if(_manager.IsPointerOverUIObject())
			{
				if(_manager.GetPointerOverUIObjectName().Contains("Item"))
				{
					// The index follows the four-letter prefix: "Item03" gives selectIndex 3 and
					// the key LobbyItemExplain4.
					selectIndex = int.Parse(_manager.GetPointerOverUIObjectName().Substring(4, 2));
					mousePressTime += Time.deltaTime;
					// Holding for 0.1 s or longer opens the explanation, so a quick tap does not
					// open it.
					if(mousePressTime >= 0.1f)
					{
						itemExplain = true;
						Singleton<StringManager>.Instance.StringChange(itemExplainText, itemExplainTextFontSize, "LobbyItemExplain" + (selectIndex + 1), 1.2f);
						itemExplainPopup.SetActive(true);
					}
				}
				if(_manager.GetPointerOverUIObjectName().Contains("Disposable"))
				{
					// One digit follows "Disposable": "Disposable1" gives index 1 and the key
					// DisposableItemExplain2.
					selectIndex = int.Parse(_manager.GetPointerOverUIObjectName().Substring(10, 1));
					mousePressTime += Time.deltaTime;
					if(mousePressTime >= 0.1f)
					{
						itemExplain = true;
						Singleton<StringManager>.Instance.StringChange(itemExplainText, itemExplainTextFontSize, "DisposableItemExplain" + (selectIndex + 1), 1.2f);
						itemExplainPopup.SetActive(true);
					}
				}
			}
		}
		
		// Release closes the popup and resets the hold state only if a hold was being timed.
		if(Input.GetMouseButtonUp(0) && mousePressTime > 0f)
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
	/// Previews a balance without changing the stored coins; 2500 coins with -1000 shows X1500.
	/// </summary>
	public void ShowCoin(int changeCoin)
	{
		userCoinText.text = "X" + (Singleton<User>.Instance.GetUserCoin() + changeCoin);
	}
	
	public void CoinChangeEffect(int coin)
	{
		// Killing running tweens lets repeated clicks restart the effect from the start position
		// instead of stacking animations.
		DOTween.Kill(userCoinChangeText.transform);
		DOTween.Kill(userCoinChangeText);
		userCoinChangeText.transform.DOLocalMove(coinTextPosition, 0f);
		userCoinChangeText.DOFade(1f, 0f);
		// Negative numbers already carry a minus sign, so only non-negative amounts get a plus.
		if(coin < 0)
		{
			userCoinChangeText.text = coin.ToString();
		}
		else
		{
			userCoinChangeText.text = "+" + coin.ToString();
		}
		userCoinChangeText.transform.DOLocalMoveY(coinTextPosition.y + 100f, 3f);
		userCoinChangeText.DOFade(0f, 3f).SetEase(Ease.Linear).OnComplete(()=>{userCoinChangeText.text = string.Empty;});
	}
	
	void ItemInit()
	{
		// Items with a level above zero show their sprite; the others show the lock sprite with a
		// gray outline.
		for(ZODIAC z = ZODIAC.ARIES; (int)z < 12; z++)
		{
			int zodiac = (int)z;
			if(_itemManager.GetItem(zodiac).level > 0)
			{
				itemImage[zodiac].sprite = Singleton<ItemManager>.Instance.itemSprite[zodiac];
			}
			else
			{
				itemImage[zodiac].sprite = Singleton<ItemManager>.Instance.itemLockSprite[zodiac];
				itemOutlineImage[zodiac].color = _manager.colorGray;
			}
		}
	}
	
	void SelectItemInit()
	{
		for(ZODIAC z = ZODIAC.ARIES; (int)z < 12; z++)
		{
			int zodiac = (int)z;
			// Everything is grayed first, then only the selected items are brightened, so removed
			// items lose their highlight.
			itemImage[zodiac].color = _manager.colorGray;
			itemSelectedMark[zodiac].SetActive(false);
		}
		
		int[] selectedIndex = new int[3] { -1, -1, -1 };
		
		for(int i=0; i<_itemManager.selectedItems.Count; i++)
		{
			int itemIndex = (int)_itemManager.selectedItems[i].itemIndex;
			selectedIndex[i] = itemIndex;
			itemImage[itemIndex].color = Color.white;
			itemSelectedMark[itemIndex].SetActive(true);
		}
		
		// Saves three indices with -1 for empty slots; selected items 2 and 7 give "2:7:-1".
		System.Text.StringBuilder str = new System.Text.StringBuilder();
		str.AppendFormat("{0}:{1}:{2}", selectedIndex[0], selectedIndex[1], selectedIndex[2]);
		ObscuredPrefs.SetString("SelectedItem", str.ToString());
	}
	
	void DisposableItemInit()
	{
		for(int i=0; i<disposableItemImage.Length; i++)
		{
			// Copies each slot's flag into ItemManager.disposableItem and colors the slot white
			// when it is reserved.
			_itemManager.disposableItem[i] = disposableCheck[i];
			if(disposableCheck[i])
			{
				disposableItemImage[i].color = Color.white;
			}
			else
			{
				disposableItemImage[i].color = _manager.colorGray;
			}
		}
	}
	
	public void SelectItem(int itemIndex)
	{
		if(!Singleton<ScreenFade>.Instance.fade)
		{
			ItemInfo item = _itemManager.GetItem(itemIndex);
			// An owned item is added when fewer than three are selected and it is not already
			// chosen; otherwise a selected item is removed, so clicks toggle.
			if(item.level > 0 && _itemManager.selectedItems.Count < 3 && !_itemManager.selectedItems.Contains(item))
			{
				Singleton<SoundManager>.Instance.Click();
				_itemManager.selectedItems.Add(item);
				SelectItemInit();
			}
			else if(_itemManager.selectedItems.Contains(item))
			{
				Singleton<SoundManager>.Instance.Click();
				_itemManager.selectedItems.Remove(item);
				SelectItemInit();
			}
		}
	}
	
	public void SelectDisposable(int index)
	{
		if(!Singleton<ScreenFade>.Instance.fade)
		{
			// The balance must cover every reservation including the new one: with 2500 coins and
			// one slot held, the second slot needs 2000 and passes, previewing X500.
			if(!disposableCheck[index] && (int)Singleton<User>.Instance.GetUserCoin() >= disposablePrice + 1000)
			{
				Singleton<SoundManager>.Instance.Click();
				disposablePrice += 1000;
				disposableCheck[index] = !disposableCheck[index];
				DisposableItemInit();
				ShowCoin(-disposablePrice);
				CoinChangeEffect(-1000);
			}
			else if(disposableCheck[index])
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
		if(!Singleton<ScreenFade>.Instance.fade)
		{
			Singleton<SoundManager>.Instance.Click();
			
			// Checks again that the balance covers the reserved disposables before leaving.
			if(Singleton<User>.Instance.GetUserCoin() >= disposablePrice)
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
		
		// Coins are deducted only here, after the fade, not when each disposable was reserved.
		if(disposablePrice > 0)
		{
			Singleton<User>.Instance.AddUserCoin(-disposablePrice);
		}
		
		_manager.loadingSceneName = "StageDoubleStep";
		SceneManager.LoadScene("Loading");
	}
	
	public void GoToArcadeSelect()
	{
		if(!Singleton<ScreenFade>.Instance.fade)
		{
			Singleton<SoundManager>.Instance.Click();
			
		    StartCoroutine("GoToArcadeSelectCoroutine");
		}
	}
	
	IEnumerator GoToArcadeSelectCoroutine()
	{
		try
		{
		    Singleton<ScreenFade>.Instance.FadeOut(0.7f);
		}
		catch
		{
		}
		// The scene switches after 0.5 s of waiting.
		yield return new WaitForSeconds(0.5f);
		
		SceneManager.LoadScene("05_ArcadeSelect");
	}
	
	public void GoToMyItem()
	{
		if(!Singleton<ScreenFade>.Instance.fade)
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
