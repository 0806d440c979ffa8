/*
 * Runs one play session of a beat-timed block game. Start scales the UI to the screen, derives the
 * beat length from the current track's BPM, applies one-use and selected items, then uses
 * InvokeRepeating to send four staggered pairs of beat markers toward the centre. Each frame
 * Update drains HP, recalculates the score and coin bonus rates, and turns taps on block colliders
 * into DoubleStepBlockManager.InBlock calls, or turns empty drags into rotation of that manager's
 * blockSet. Other scripts report back through public methods such as FeverAdd, FeverCheck,
 * ComboEffect and the Hp methods. GameOver sets musicEnd and gameOver, which switches Update into
 * result mode and starts Result; buttons then lead to ads, retry, home or items through a screen
 * fade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Public fields without NonSerialized are assigned in the Inspector. Public NonSerialized fields
/// are runtime state that other scripts read or write during play.
/// </summary>
public class DoubleStepManager : Singleton<DoubleStepManager> {
	//매니저
	private Manager _manager;
	private ItemManager _itemManager;
	private DoubleStepBlockManager _doubleStepBlockManager;
	private DoubleStepSoundManager _doubleStepSoundManager;
	//게임데이터
	[System.NonSerialized]
	public ObscuredFloat cosX;
	[System.NonSerialized]
	public ObscuredFloat cosZ;
	//UI
	public CanvasGroup pausePopup;
	public Transform pausePanel;
	public Text bgmText;
	/// <summary>
	/// Each ...FontSize field holds the Inspector size, captured in Start before any
	/// StringManager.FontChange call. bgmInit and fxInit run again on every toggle and pass this
	/// same stored size each time.
	/// </summary>
	private int bgmTextFontSize;
	public Text fxText;
	private int fxTextFontSize;

	public CanvasGroup resultPopup;
	public Transform resultPanel;
	public Text resultMaxComboText;
	private int resultMaxComboTextFontSize;
	public Text resultScoreText;
	private int resultScoreTextFontSize;
	public Text resultCoinText;
	private int resultCoinTextFontSize;
	public Button resultAdsButton;
	public GameObject resultAD;
	public Text resultAdsText1;
	public Text resultAdsText2;
	/// <summary>
	/// Shown when ViewAds cannot get a rewarded ad. Escape or CloseADEmptyPopup hides it.
	/// </summary>
	public GameObject resultADEmptyPopup;

	/// <summary>
	/// hpGage is the live HP. Update moves hpGageBack down toward it at 20 units per second, so
	/// recent damage stays visible as a trailing bar.
	/// </summary>
	public Slider hpGage;
	public Image hpGageImage;
	public Slider hpGageBack;
	/// <summary>
	/// Passive HP loss per second of scaled time. A bar with a maximum of 100 would empty in about
	/// 6.7 s without healing.
	/// </summary>
	private readonly ObscuredFloat hpDecrease = 15.0f;

	public Text scoreText;
	private int scoreTextFontSize;

	public Image _fever;
	/// <summary>
	/// Two scrolling panels that FeverBackGround leapfrogs to give an endless scroll.
	/// </summary>
	public Transform[] _feverBackground;

	public Transform _feverGaugeTransform;
	/// <summary>
	/// Cells coloured by FeverAdd, which can address up to eleven of them. Cell 0 pulses every beat
	/// from Start and turns grey in FeverClear; the other cells fade in and out.
	/// </summary>
	public Image[] _feverGauge;
	public Text _feverSizeRed;
	public Text _feverSizeYellow;

	public Image _combo;
	public Text _comboSizeRed;
	public Text _comboSizeYellow;

	public Text _missSizeRed;
	public Text _missSizeWhite;

	/// <summary>
	/// Start positions of a pair's left and right marker, read from pair 0 after scaling.
	/// ArriveNote resets every pair to these, so all four pairs must start from the same places.
	/// </summary>
	private Vector3[] notePosition = new Vector3[2];
	/// <summary>
	/// Eight markers in four pairs (0-1, 2-3, 4-5, 6-7); each pair is driven by one MoveNote
	/// method.
	/// </summary>
	public Image[] movingNote;
	
	public Image[] blockImage;
	/// <summary>
	/// Overlays placed at the same positions as blockImage, marking the colour that is currently
	/// banned.
	/// </summary>
	public Image[] banImage;
	public Image[] selectItem;
	/// <summary>
	/// Two images flashed before a ban changes. warningSprite is indexed 0 to 3 in Y, R, G, B
	/// order.
	/// </summary>
	public Image[] warning;
	public Sprite[] warningSprite = new Sprite[4];

	public Text scorePlusRateText;
	private int scorePlusRateTextFontSize;
	public Text coinPlusRateText;
	private int coinPlusRateTextFontSize;

	public Transform hpUp;
	public Image[] feverShield;
	public Image feverShieldEffect;
	public Image feverShieldEffectIn;
	public Image[] itemEffect;
	public Image[] itemInEffect;
	/// <summary>
	/// hpUp's original position, reused by Start to place the shield icons when hpUp is hidden.
	/// </summary>
	private Vector3 bufPosition;
	public Button hpPotion;
	public ParticleSystem[] floorParicle;
	[System.NonSerialized]
	public ObscuredInt feverShieldCount = 0;
	//게임 변수
	private Ray ray;
	private RaycastHit hit;

	/// <summary>
	/// Scaled seconds since Start, advanced only while music has not ended. While paused,
	/// Time.timeScale is 0, so paused time adds nothing.
	/// </summary>
	private ObscuredFloat playTime = 0f;

	[System.NonSerialized]
	public ObscuredFloat beat = 60f/115f;
	[System.NonSerialized]
	public ObscuredFloat startDelay = 60f/115f*10;

	[System.NonSerialized]
	public int userMaxStage;
	[System.NonSerialized]
	public ObscuredFloat totalScorePlusRate;
	[System.NonSerialized]
	public ObscuredFloat totalCoinPlusRate;

	/// <summary>
	/// Full length in seconds of one RandomBan cycle: a 3 s warning followed by a banChangeTime - 3
	/// wait. The default 10 gives a 7 s second wait.
	/// </summary>
	public ObscuredFloat banChangeTime = 10.0f;
	public Block[] appearBlock;
	/// <summary>
	/// Cyclic sequence of colours to ban. NONE entries are gaps that get no icon in BanInit.
	/// </summary>
	public Block[] banOrder;
	[System.NonSerialized]
	public Block banBlock;
	/// <summary>
	/// Position in banOrder of the ban that RandomBan applies next. It wraps back to 0 after the
	/// last entry.
	/// </summary>
	private int banIndex;
	[System.NonSerialized]
	public ObscuredFloat banScoreRate = 1.0f;
	[System.NonSerialized]
	public ObscuredFloat banCoinPlusRate = 1.0f;
	/// <summary>
	/// Indexed by ShowBan as 0 no ban, 1 Y, 2 R, 3 G, 4 B. Banning B gives the largest bonus, 1.7.
	/// </summary>
	private readonly ObscuredFloat[] banScoreRates = new ObscuredFloat[5] { 1.0f, 1.1f, 1.3f, 1.5f, 1.7f };
	private readonly ObscuredFloat[] banCoinPlusRates = new ObscuredFloat[5] { 1.0f, 1.1f, 1.3f, 1.5f, 1.7f };
	/// <summary>
	/// -1 means no earlier ban exists whose materials ShowBan must restore.
	/// </summary>
	private int banPrevIndex = -1;
	/// <summary>
	/// Position of the last NONE entry in banOrder, found by BanInit. The default 5 keeps ShowBan's
	/// index shift inactive for the first six positions when no NONE entry exists.
	/// </summary>
	private int banEmptyIndex = 5;

	[System.NonSerialized]
	public ObscuredInt feverCount = 10;
	/// <summary>
	/// Seconds added on top of the gauge-derived feverTime when fever triggers.
	/// </summary>
	private ObscuredFloat feverBaseTime = 5.0f;
	[System.NonSerialized]
	public ObscuredFloat feverTime = 0f;
	[System.NonSerialized]
	public ObscuredBool feverMode = false;
	[System.NonSerialized]
	public ObscuredInt feverCombo = 0;
	[System.NonSerialized]
	public ObscuredInt maxCombo = 0;

	private Tweener comboTween;
	private Tweener scoreTween;
	private Tweener coinTween;
	/// <summary>
	/// Display counters that Result tweens up from 0 to maxCombo, score and rewardCoin. The tap
	/// skip in Update retargets them.
	/// </summary>
	private int resultCombo;
	private int resultScore;
	private int resultCoin;

	[System.NonSerialized]
	public ObscuredInt score = 0;
	[System.NonSerialized]
	public ObscuredInt rewardCoin = 0;
	[System.NonSerialized]
	public ObscuredBool musicEnd = false;
	private ObscuredBool gameOver = false;
	private ObscuredFloat adsRewardCoinRate = 1.0f;
	/// <summary>
	/// True once the result count-up has finished or been skipped by a tap. It gates Escape to
	/// home, Retry, Home, MyItem, ViewAds and the score tick sound loop.
	/// </summary>
	private ObscuredBool resultComplete = false;

	/// <summary>
	/// True while a press that hit no collider may still drag-rotate the block set.
	/// </summary>
	private bool emptyClick;
	private Vector3 prevClickPos;
	private Vector3 curClickPos;
	private float distanceX, distanceY;

	/// <summary>
	/// Adds Manager and ItemManager to this object when no instance exists yet, then caches both
	/// instances for the rest of the class.
	/// </summary>
	private void Awake() {
		if (Manager.Instance == null) {
			gameObject.AddComponent<Manager>();
		}
		if (ItemManager.Instance == null) {
			gameObject.AddComponent<ItemManager>();
		}
		_manager = Manager.Instance;
		_itemManager = ItemManager.Instance;
	}
	/// <summary>
	/// Order matters here. Screen scaling must happen before notePosition is read, and beat must be
	/// taken from the track before the gauge pulse and the InvokeRepeating timers use it.
	/// </summary>
	private void Start() {
		CRTManager.Instance.BasicNoise();

		//매니저 초기화
		_doubleStepBlockManager = DoubleStepBlockManager.Instance;
		_doubleStepSoundManager = DoubleStepSoundManager.Instance;
		
		//각종 각도 초기화
		cosX = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.y);
		cosZ = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.x);
		//UI 해상도 초기화
		for (int i = 0; i < movingNote.Length; i++) {
			movingNote[i].transform.localPosition *= _manager.screenRate;
			movingNote[i].transform.localScale *= _manager.screenRate;
		}
		// Captured after scaling, so ArriveNote returns markers to their scaled start points.
		notePosition[0] = movingNote[0].transform.localPosition;
		notePosition[1] = movingNote[1].transform.localPosition;
		
		_combo.transform.localPosition *= _manager.screenRate;
		_combo.transform.localScale *= _manager.screenRate;
		_comboSizeRed.transform.localPosition *= _manager.screenRate;
		_comboSizeRed.transform.localScale *= _manager.screenRate;
		_fever.transform.localPosition *= _manager.screenRate;
		_fever.transform.localScale *= _manager.screenRate;
		_feverSizeRed.transform.localPosition *= _manager.screenRate;
		_feverSizeRed.transform.localScale *= _manager.screenRate;
		_missSizeRed.transform.localPosition *= _manager.screenRate;
		_missSizeRed.transform.localScale *= _manager.screenRate;
		_feverGaugeTransform.localPosition *= _manager.screenRate;
		_feverGaugeTransform.localScale *= _manager.screenRate;

		hpPotion.transform.localScale *= _manager.screenRate;

		pausePanel.localScale *= _manager.screenRate;

		resultPanel.localScale *= _manager.screenRate;
		resultADEmptyPopup.transform.localScale *= _manager.screenRate;

		scoreTextFontSize = scoreText.fontSize;
		scorePlusRateTextFontSize = scorePlusRateText.fontSize;
		coinPlusRateTextFontSize = coinPlusRateText.fontSize;
		bgmTextFontSize = bgmText.fontSize;
		fxTextFontSize = fxText.fontSize;
		resultMaxComboTextFontSize = resultMaxComboText.fontSize;
		resultScoreTextFontSize = resultScoreText.fontSize;
		resultCoinTextFontSize = resultCoinText.fontSize;

		// Example: a 128 BPM track gives a beat of 60/128 = 0.46875 s.
		beat = 60f / SoundManager.Instance.GetBGMInfo().BPM;
		// After a marker arrives, it stays visible for 0.4 beat before ArriveNote hides it; at a
		// 0.5 s beat that is 0.2 s.
		beatDelay = (float)beat * 0.4f;
		// HP drain waits 15 beats plus one more, measured by playTime in Update.
		startDelay = (float)beat * 15;
		// Example: max stage 1 gives -1, which is clamped to 0, so it adds no bonus.
		userMaxStage = (int)User.Instance.GetMaxStage() - 2;
		if (userMaxStage < 0) {
			userMaxStage = 0;
		}
		
		BanInit();
		// A punch that loops forever, one beat per cycle, on gauge cell 0's transform. It only
		// stops through GameOver's DOTween.KillAll.
		_feverGauge[0].transform.DOPunchScale(Vector3.one * 0.1f, (float)beat, 1, 1.0f).SetLoops(-1);

		bufPosition = hpUp.transform.localPosition;
		//HP회복
		if (_itemManager.disposableItem[0]) {
			_itemManager.disposableItem[0] = false;
			hpUp.gameObject.SetActive(true);
			float hpGageMax = hpGage.maxValue * 1.5f;
			hpGage.maxValue = hpGageMax;
			hpGage.value = hpGageMax;
			hpGageBack.maxValue = hpGageMax;
			hpGageBack.value = hpGageMax;
		} else {
			hpUp.gameObject.SetActive(false);
		}
		//피버쉴드
		if (_itemManager.disposableItem[1]) {
			_itemManager.disposableItem[1] = false;
			feverShieldCount = 3;
			feverShield[0].gameObject.SetActive(true);
			feverShield[1].gameObject.SetActive(true);
			feverShield[2].gameObject.SetActive(true);
			// Without the HP-up icon, the three shield icons move into its slot at 45-unit
			// spacing.
			if (!hpUp.gameObject.activeSelf) {
				feverShield[0].transform.localPosition = bufPosition;
				feverShield[1].transform.localPosition = bufPosition + Vector3.right * 45;
				feverShield[2].transform.localPosition = bufPosition + Vector3.right * 90;
			}
		} else {
			feverShieldCount = 0;
			feverShield[0].gameObject.SetActive(false);
			feverShield[1].gameObject.SetActive(false);
			feverShield[2].gameObject.SetActive(false);
		}
		//체력물약
		if (_itemManager.disposableItem[2]) {
			_itemManager.disposableItem[2] = false;
			hpPotion.interactable = true;
		} else {
			hpPotion.interactable = false;
		}
		//황소궁
		if (_itemManager.selectedItems.Contains(_itemManager.GetItem(1))) {
			_itemManager.Taurus(0);
		}
		//처녀궁
		if (_itemManager.selectedItems.Contains(_itemManager.GetItem(5))) {
			_itemManager.Virgo(0);
		}
		//물고기궁
		if (_itemManager.selectedItems.Contains(_itemManager.GetItem(11))) {
			_itemManager.Pisces(0);
		}

		// Up to three selected-item icons are shown in list order; unused slots are hidden.
		if (_itemManager.selectedItems.Count > 0) {
			selectItem[0].gameObject.SetActive(true);
			selectItem[0].sprite = _itemManager.selectedItems[0].itemIcon;
		} else {
			selectItem[0].gameObject.SetActive(false);
		}
		if (_itemManager.selectedItems.Count > 1) {
			selectItem[1].gameObject.SetActive(true);
			selectItem[1].sprite = _itemManager.selectedItems[1].itemIcon;
		} else {
			selectItem[1].gameObject.SetActive(false);
		}
		if (_itemManager.selectedItems.Count > 2) {
			selectItem[2].gameObject.SetActive(true);
			selectItem[2].sprite = _itemManager.selectedItems[2].itemIcon;
		} else {
			selectItem[2].gameObject.SetActive(false);
		}

		//UI초기화
		StringManager.Instance.FontChange(scoreText, scoreTextFontSize, 1.2f);
		StringManager.Instance.FontChange(scorePlusRateText, scorePlusRateTextFontSize, 1.2f);
		StringManager.Instance.FontChange(coinPlusRateText, coinPlusRateTextFontSize, 1.2f);
		StringManager.Instance.FontChange(resultMaxComboText, resultMaxComboTextFontSize, 1.2f);
		StringManager.Instance.FontChange(resultScoreText, resultScoreTextFontSize, 1.2f);
		StringManager.Instance.FontChange(resultCoinText, resultCoinTextFontSize, 1.2f);
		scoreText.text = string.Format("{0}:0", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex]);
		bgmInit();
		fxInit();

		// Any exception from the fade is swallowed so that Start still reaches the note timers
		// below.
		try {
			ScreenFade.Instance.FadeInPanel(0.5f);
		} catch {
		
		}

		// Pair k starts k beats after Start and then repeats every 4 beats, so one pair launches
		// on each beat. Each slide takes 2 beats plus a 0.4-beat hold, which finishes before that
		// pair's next launch.
		InvokeRepeating("MoveNote1", 0f, (float)beat * 4);
		InvokeRepeating("MoveNote2", (float)beat, (float)beat * 4);
		InvokeRepeating("MoveNote3", (float)beat * 2, (float)beat * 4);
		InvokeRepeating("MoveNote4", (float)beat * 3, (float)beat * 4);
	}
	/// <summary>
	/// When the app is backgrounded mid-song and not already paused, this shows the pause popup at
	/// once and freezes time and music from the tween callback. The timeScale check stops it from
	/// pausing twice.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus) {
		if (!musicEnd && pauseStatus && Time.timeScale == 1.0f) {
			pausePopup.DOFade(1.0f, 0f).OnComplete(() => {
				Time.timeScale = 0f;
				SoundManager.Instance.BGMPause();
				if (feverMode) {
					SoundManager.Instance.FeverPause();
				}
			});
			pausePopup.blocksRaycasts = true;
		}
	}
	void Update() {
		// The trailing bar falls 20 units per second toward the live value and snaps up at once
		// when HP rises above it.
		if (hpGage.value < hpGageBack.value) {
			hpGageBack.value -= 20 * Time.deltaTime;
		} else if (hpGage.value != hpGageBack.value) {
			hpGageBack.value = hpGage.value;
		}

		if (musicEnd && gameOver) {
			//결과창 터치 스킵
			if (comboTween != null && !resultComplete && Input.GetMouseButtonDown(0)) {
				resultComplete = true;
				comboTween.Kill(false);
				comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, maxCombo, 0.1f).OnUpdate(() => {
					resultMaxComboText.text = string.Format("{0} {1}", StringManager.Instance.stringList["MaxCombo"][AppInfomation.Instance.countryIndex], resultCombo);
				});
				scoreTween.Kill(false);
				scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 0.1f).OnUpdate(() => {
					resultScoreText.text = string.Format("{0} {1}", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], resultScore);
				});
				coinTween.Kill(false);
				coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, rewardCoin, 0.1f).OnUpdate(() => {
					resultCoinText.text = string.Format("{0} {1}", StringManager.Instance.stringList["Coin"][AppInfomation.Instance.countryIndex], resultCoin);
				});
			}
		} else {
			//블럭 회전 키패드 버전
			if (!_manager.IsPointerOverUIObject()) {
				if (Input.GetMouseButtonDown(0)) {
					ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					// Only colliders within 100 units along the camera ray count.
					if (Physics.Raycast(ray, out hit, 100)) {
						emptyClick = false;
						// Accepts the four colour tags and any tag containing ITEM, unless that
						// tag also contains SCORPIUS. Other hits only print their tag.
						if (hit.collider.tag.Equals("Y") || hit.collider.tag.Equals("R") || hit.collider.tag.Equals("G") || hit.collider.tag.Equals("B") || (hit.collider.tag.Contains("ITEM") && !hit.collider.tag.Contains("SCORPIUS"))) {
							_doubleStepBlockManager.InBlock(hit.transform.gameObject);
						} else {
							print(hit.collider.tag);
						}
					} else if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1) {
						if (!feverMode) {
							curClickPos = Input.mousePosition;
							prevClickPos = curClickPos;
							emptyClick = true;
						}
					}
				} else if (Input.GetMouseButton(0) && emptyClick) {
					if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1) {
						BlockRotateSmooth();
					}
				} else if (Input.GetMouseButtonUp(0)) {
					emptyClick = false;
				}
			}

			if (!musicEnd) {
				//곡 진행
				playTime += Time.deltaTime;
				//HP CHECK
				if (hpGage.value > 0 && playTime > startDelay + beat) {
					hpGage.value -= hpDecrease * Time.deltaTime;
					// Below 30% of maximum, the bar colour yo-yos to red every half beat; with a
					// maximum of 150 that is below 45. The flash stops and resets to white once HP
					// is back at or above the line.
					if (!DOTween.IsTweening(hpGageImage) && hpGage.value < hpGage.maxValue * 0.3f) {
						hpGageImage.DOColor(Color.red, (float)beat * 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
					} else if (DOTween.IsTweening(hpGageImage) && hpGage.value >= hpGage.maxValue * 0.3f) {
						hpGageImage.DOKill(false);
						hpGageImage.color = Color.white;
					}
				} else if (!feverMode && hpGage.value <= 0) {
					GameOver();
				}
				//점수
				totalScorePlusRate = _itemManager.taurusScoreRate * _itemManager.piscesScoreRate * banScoreRate + userMaxStage;
				if ((bool)User.Instance.GetScoreDouble()) {
					totalScorePlusRate += 1;
				}
				if (totalScorePlusRate > 1) {
					scorePlusRateText.text = string.Format("{0}+{1}%", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], ((totalScorePlusRate - 1) * 100).ToString("0.00"));
				} else {
					scorePlusRateText.text = string.Empty;
				}
				//코인
				totalCoinPlusRate = _itemManager.geminiCoinPlusRate * _itemManager.piscesCoinPlusRate * banCoinPlusRate;
				if ((bool)User.Instance.GetCoinDouble()) {
					totalCoinPlusRate = totalCoinPlusRate * 2;
				}
				if (totalCoinPlusRate > 1) {
					coinPlusRateText.text = string.Format("{0}+{1}%", StringManager.Instance.stringList["Coin"][AppInfomation.Instance.countryIndex], ((totalCoinPlusRate - 1) * 100).ToString("0.00"));
				} else {
					coinPlusRateText.text = string.Empty;
				}
			}
		}

		//뒤로가기 버튼
		if (Input.GetKeyDown(KeyCode.Escape) && !ScreenFade.Instance.fade) {
			if (musicEnd) {
				// On the result screen, Escape acts only after the popup is fully shown and the
				// count-up is done. It closes the empty-ad popup first and otherwise goes home.
				if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha == 1 && resultComplete) {
					if (resultADEmptyPopup.activeSelf) {
						resultADEmptyPopup.SetActive(false);
					} else {
						StartCoroutine("HomeCoroutine");
					}
				}
			} else {
				// During play, Escape toggles the pause popup the same way Pause does.
				if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1) {
					pausePopup.DOFade(1.0f, 0.3f).OnComplete(() => {
						Time.timeScale = 0;
						SoundManager.Instance.BGMPause();
						if (feverMode) {
							SoundManager.Instance.FeverPause();
						}
					});
					pausePopup.blocksRaycasts = true;
				} else if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0) {
					Time.timeScale = 1;
					SoundManager.Instance.BGMPause();
					if (feverMode) {
						SoundManager.Instance.FeverPause();
					}
					pausePopup.DOFade(0f, 0.3f).OnComplete(() => {
						pausePopup.blocksRaycasts = false;
					});
				}
			}
		}
	}
	/// <summary>
	/// A swipe wider than 20 * standardRate with less than 50 * standardRate vertical drift turns
	/// blockSet by 90 degrees over one beat. A rightward swipe adds Vector3.down. A new turn is
	/// refused while the previous one is still tweening.
	/// </summary>
	private void BlockRotate() {
		curClickPos = Input.mousePosition;
		distanceX = curClickPos.x - prevClickPos.x;
		distanceY = curClickPos.y - prevClickPos.y;
		if (distanceX > (20 * _manager.standardRate) && Mathf.Abs(distanceY) < (50 * _manager.standardRate)) {
			if (!DOTween.IsTweening(_doubleStepBlockManager.blockSet)) {
				_doubleStepBlockManager.blockSet.DORotate(_doubleStepBlockManager.blockSet.eulerAngles + Vector3.down * 90, (float)beat);
			}
			emptyClick = false;
		} else if (distanceX < (-20 * _manager.standardRate) && Mathf.Abs(distanceY) < (50 * _manager.standardRate)) {
			if (!DOTween.IsTweening(_doubleStepBlockManager.blockSet)) {
				_doubleStepBlockManager.blockSet.DORotate(_doubleStepBlockManager.blockSet.eulerAngles + Vector3.up * 90, (float)beat);
			}
			emptyClick = false;
		}
		prevClickPos = curClickPos;
	}
	/// <summary>
	/// Rotates blockSet about Y by one degree per pixel of horizontal movement since the last
	/// frame. Dragging 30 px left adds +30 degrees.
	/// </summary>
	private void BlockRotateSmooth() {
		curClickPos = Input.mousePosition;
		distanceX = prevClickPos.x - curClickPos.x;
		_doubleStepBlockManager.blockSet.Rotate(new Vector3(0, distanceX, 0));
		prevClickPos = curClickPos;
	}
	/// <summary>
	/// Colours one icon per non-NONE banOrder entry, in order, and centres them 45 units apart.
	/// With an empty banOrder, all four icons keep their places and take the four colours.
	/// </summary>
	private void BanInit() {
		if (banOrder.Length > 0) {
			int length = 0;
			for (int i = 0; i < banOrder.Length; ++i) {
				if (banOrder[i] != Block.NONE) {
					blockImage[length].gameObject.SetActive(true);
					switch (banOrder[i]) {
						case Block.Y: blockImage[length].color = _manager.blockColors[0]; break;
						case Block.R: blockImage[length].color = _manager.blockColors[1]; break;
						case Block.G: blockImage[length].color = _manager.blockColors[2]; break;
						case Block.B: blockImage[length].color = _manager.blockColors[3]; break;
					}
					++length;
				} else {
					// Only the last NONE position is kept, and ShowBan uses it to shift indexes.
					banEmptyIndex = i;
				}
			}
			// One icon is placed at x 0, two at ±22.5, three at -45/0/45; any other count uses the
			// four-slot layout at ±22.5 and ±67.5, each multiplied by screenRate.
			float blockY = blockImage[0].transform.localPosition.y;
			if (length == 1) {
				blockImage[0].transform.localPosition = new Vector3(0 * _manager.screenRate, blockY, 0);
				blockImage[0].transform.localScale *= _manager.screenRate;
				banImage[0].transform.localPosition = new Vector3(0 * _manager.screenRate, blockY, 0);
				banImage[0].transform.localScale *= _manager.screenRate;
			} else if (length == 2) {
				blockImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, blockY, 0);
				blockImage[0].transform.localScale *= _manager.screenRate;
				blockImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, blockY, 0);
				blockImage[1].transform.localScale *= _manager.screenRate;
				banImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, blockY, 0);
				banImage[0].transform.localScale *= _manager.screenRate;
				banImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, blockY, 0);
				banImage[1].transform.localScale *= _manager.screenRate;
			} else if (length == 3) {
				blockImage[0].transform.localPosition = new Vector3(-45 * _manager.screenRate, blockY, 0);
				blockImage[0].transform.localScale *= _manager.screenRate;
				blockImage[1].transform.localPosition = new Vector3(0 * _manager.screenRate, blockY, 0);
				blockImage[1].transform.localScale *= _manager.screenRate;
				blockImage[2].transform.localPosition = new Vector3(45 * _manager.screenRate, blockY, 0);
				blockImage[2].transform.localScale *= _manager.screenRate;
				banImage[0].transform.localPosition = new Vector3(-45 * _manager.screenRate, blockY, 0);
				banImage[0].transform.localScale *= _manager.screenRate;
				banImage[1].transform.localPosition = new Vector3(0 * _manager.screenRate, blockY, 0);
				banImage[1].transform.localScale *= _manager.screenRate;
				banImage[2].transform.localPosition = new Vector3(45 * _manager.screenRate, blockY, 0);
				banImage[2].transform.localScale *= _manager.screenRate;
			} else {
				blockImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, blockY, 0);
				blockImage[0].transform.localScale *= _manager.screenRate;
				blockImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, blockY, 0);
				blockImage[1].transform.localScale *= _manager.screenRate;
				blockImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, blockY, 0);
				blockImage[2].transform.localScale *= _manager.screenRate;
				blockImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, blockY, 0);
				blockImage[3].transform.localScale *= _manager.screenRate;
				banImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, blockY, 0);
				banImage[0].transform.localScale *= _manager.screenRate;
				banImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, blockY, 0);
				banImage[1].transform.localScale *= _manager.screenRate;
				banImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, blockY, 0);
				banImage[2].transform.localScale *= _manager.screenRate;
				banImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, blockY, 0);
				banImage[3].transform.localScale *= _manager.screenRate;
			}
		} else {
			blockImage[0].color = _manager.blockColors[0];
			blockImage[1].color = _manager.blockColors[1];
			blockImage[2].color = _manager.blockColors[2];
			blockImage[3].color = _manager.blockColors[3];
		}
	}
	/// <summary>
	/// Both markers slide linearly to x = 0 over two beats and become visible when the tweens
	/// start. Only the second tween's completion schedules ArriveNote, which hides and resets the
	/// pair. MoveNote2 to MoveNote4 do the same for the next pairs.
	/// </summary>
	private void MoveNote1() {
		movingNote[0].transform.DOLocalMoveX(0, (float)beat * 2).SetEase(Ease.Linear).OnStart(() => {
			movingNote[0].gameObject.SetActive(true);
		});
		movingNote[1].transform.DOLocalMoveX(0, (float)beat * 2).SetEase(Ease.Linear).OnStart(() => {
			movingNote[1].gameObject.SetActive(true);
		}).OnComplete(() => {
			StartCoroutine(ArriveNote(0));
		});
	}
	private void MoveNote2() {
		movingNote[2].transform.DOLocalMoveX(0, (float)beat * 2).SetEase(Ease.Linear).OnStart(() => {
			movingNote[2].gameObject.SetActive(true);
		});
		movingNote[3].transform.DOLocalMoveX(0, (float)beat * 2).SetEase(Ease.Linear).OnStart(() => {
			movingNote[3].gameObject.SetActive(true);
		}).OnComplete(() => {
			StartCoroutine(ArriveNote(1));
		});
	}
	private void MoveNote3() {
		movingNote[4].transform.DOLocalMoveX(0, (float)beat * 2).SetEase(Ease.Linear).OnStart(() => {
			movingNote[4].gameObject.SetActive(true);
		});
		movingNote[5].transform.DOLocalMoveX(0, (float)beat * 2).SetEase(Ease.Linear).OnStart(() => {
			movingNote[5].gameObject.SetActive(true);
		}).OnComplete(() => {
			StartCoroutine(ArriveNote(2));
		});
	}
	private void MoveNote4() {
		movingNote[6].transform.DOLocalMoveX(0, (float)beat * 2).SetEase(Ease.Linear).OnStart(() => {
			movingNote[6].gameObject.SetActive(true);
		});
		movingNote[7].transform.DOLocalMoveX(0, (float)beat * 2).SetEase(Ease.Linear).OnStart(() => {
			movingNote[7].gameObject.SetActive(true);
		}).OnComplete(() => {
			StartCoroutine(ArriveNote(3));
		});
	}
	ObscuredFloat beatDelay;
	/// <summary>
	/// Waits beatDelay after a pair reaches the centre, then hides both markers and moves them back
	/// to notePosition so the next InvokeRepeating launch starts from the edge.
	/// </summary>
	private IEnumerator ArriveNote(int index) {
		yield return new WaitForSeconds((float)beatDelay);
		switch (index) {
			case 0:
				movingNote[0].gameObject.SetActive(false);
				movingNote[1].gameObject.SetActive(false);
				movingNote[0].transform.localPosition = notePosition[0];
				movingNote[1].transform.localPosition = notePosition[1];
				break;
			case 1:
				movingNote[2].gameObject.SetActive(false);
				movingNote[3].gameObject.SetActive(false);
				movingNote[2].transform.localPosition = notePosition[0];
				movingNote[3].transform.localPosition = notePosition[1];
				break;
			case 2:
				movingNote[4].gameObject.SetActive(false);
				movingNote[5].gameObject.SetActive(false);
				movingNote[4].transform.localPosition = notePosition[0];
				movingNote[5].transform.localPosition = notePosition[1];
				break;
			case 3:
				movingNote[6].gameObject.SetActive(false);
				movingNote[7].gameObject.SetActive(false);
				movingNote[6].transform.localPosition = notePosition[0];
				movingNote[7].transform.localPosition = notePosition[1];
				break;
		}
	}
	/// <summary>
	/// One ban cycle: warn, wait 3 s, apply the ban, advance banIndex, wait the rest of
	/// banChangeTime, then start again by name. The loop ends once musicEnd is set.
	/// </summary>
	private IEnumerator RandomBan() {
		// With no ban order, the ban and both rates are cleared and the coroutine ends.
		if (banOrder.Length == 0) {
			banBlock = Block.NONE;
			banScoreRate = banScoreRates[0];
			banCoinPlusRate = banCoinPlusRates[0];
		} else if (banOrder.Length > 0 && !musicEnd) {
			// The warning appears only when the next entry differs from the current ban. Five 0.6
			// s yo-yo loops last about 3 s, matching the wait below.
			if (banBlock != banOrder[banIndex]) {
				switch (banOrder[banIndex]) {
					case Block.Y:
						warning[0].color = _manager.colorA;
						warning[1].color = _manager.colorA;
						warning[0].sprite = warningSprite[0];
						warning[1].sprite = warningSprite[0];
						warning[0].DOFade(1f, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
						warning[1].DOFade(1f, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
						break;
					case Block.R:
						warning[0].color = _manager.colorA;
						warning[1].color = _manager.colorA;
						warning[0].sprite = warningSprite[1];
						warning[1].sprite = warningSprite[1];
						warning[0].DOFade(1f, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
						warning[1].DOFade(1f, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
						break;
					case Block.G:
						warning[0].color = _manager.colorA;
						warning[1].color = _manager.colorA;
						warning[0].sprite = warningSprite[2];
						warning[1].sprite = warningSprite[2];
						warning[0].DOFade(1f, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
						warning[1].DOFade(1f, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
						break;
					case Block.B:
						warning[0].color = _manager.colorA;
						warning[1].color = _manager.colorA;
						warning[0].sprite = warningSprite[3];
						warning[1].sprite = warningSprite[3];
						warning[0].DOFade(1f, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
						warning[1].DOFade(1f, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
						break;
					// For NONE, the colour is set with no flash.
					default:
						warning[0].color = _manager.colorA;
						break;
				}
			}
			yield return new WaitForSeconds(3);
			// The ban is applied only on a change. Repeating the same colour keeps the existing
			// materials and rates.
			if (banBlock != banOrder[banIndex]) {
				warning[0].DOFade(0f, 1f).SetEase(Ease.Linear);
				warning[1].DOFade(0f, 1f).SetEase(Ease.Linear);
				banBlock = banOrder[banIndex];
				ShowBan();
			}
			// banPrevIndex is updated after ShowBan has run, so ShowBan still restores the entry
			// before this one.
			if (banIndex != -1) {
				banPrevIndex = banIndex;
			}
			++banIndex;
			if (banIndex >= banOrder.Length) {
				banIndex = 0;
			}
			// With the default banChangeTime of 10, this waits 7 s, making each cycle 10 s.
			yield return new WaitForSeconds(banChangeTime - 3);
			StartCoroutine("RandomBan");
		}
	}
	/// <summary>
	/// Swaps the current banOrder colour's blocks to ban materials, sets that colour's score and
	/// coin rates, shows its ban icon, and then restores the colour at banPrevIndex. It relies on
	/// banIndex still pointing at the entry just applied.
	/// </summary>
	private void ShowBan() {
		// Maps a banOrder position to an icon index by skipping the NONE slot. For [Y, NONE, R],
		// banEmptyIndex is 1, so R at position 2 uses icon 1.
		int banIndexPlus = banIndex;
		if (banIndex > banEmptyIndex) {
			banIndexPlus = banIndex - 1;
		}
		//초기화
		for (int i = 0; i < 4; ++i) {
			banImage[i].gameObject.SetActive(false);
		}
		// Every block of the banned colour gets the ban outer material. Inner material changes
		// only on blocks that are not selected, so selected blocks keep their inner look.
		switch (banOrder[banIndex]) {
			case Block.Y:
				banScoreRate = banScoreRates[1];
				banCoinPlusRate = banCoinPlusRates[1];
				//블럭 오브젝트 변경
				for (int i = 0; i < _doubleStepBlockManager.yBlockLists.Count; ++i) {
					_doubleStepBlockManager.yBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterialBan[0];
					if (!_doubleStepBlockManager.yBlockLists[i].selected) {
						_doubleStepBlockManager.yBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialInBan[0];
					}
				}
				//밴 이미지 변경
				banImage[banIndexPlus].gameObject.SetActive(true);
				break;
			case Block.R:
				banScoreRate = banScoreRates[2];
				banCoinPlusRate = banCoinPlusRates[2];
				//블럭 오브젝트 변경
				for (int i = 0; i < _doubleStepBlockManager.rBlockLists.Count; ++i) {
					_doubleStepBlockManager.rBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterialBan[1];
					if (!_doubleStepBlockManager.rBlockLists[i].selected) {
						_doubleStepBlockManager.rBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialInBan[1];
					}
				}
				//밴 이미지 변경
				banImage[banIndexPlus].gameObject.SetActive(true);
				break;
			case Block.G:
				banScoreRate = banScoreRates[3];
				banCoinPlusRate = banCoinPlusRates[3];
				//블럭 오브젝트 변경
				for (int i = 0; i < _doubleStepBlockManager.gBlockLists.Count; ++i) {
					_doubleStepBlockManager.gBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterialBan[2];
					if (!_doubleStepBlockManager.gBlockLists[i].selected) {
						_doubleStepBlockManager.gBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialInBan[2];
					}
				}
				//밴 이미지 변경
				banImage[banIndexPlus].gameObject.SetActive(true);
				break;
			case Block.B:
				banScoreRate = banScoreRates[4];
				banCoinPlusRate = banCoinPlusRates[4];
				//블럭 오브젝트 변경
				for (int i = 0; i < _doubleStepBlockManager.bBlockLists.Count; ++i) {
					_doubleStepBlockManager.bBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterialBan[3];
					if (!_doubleStepBlockManager.bBlockLists[i].selected) {
						_doubleStepBlockManager.bBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialInBan[3];
					}
				}
				//밴 이미지 변경
				banImage[banIndexPlus].gameObject.SetActive(true);
				break;
			default:
				banScoreRate = banScoreRates[0];
				banCoinPlusRate = banCoinPlusRates[0];
 				break;
		}
		//복구
		if (banPrevIndex >= 0) {
			switch (banOrder[banPrevIndex]) {
				case Block.Y:
					//블럭 오브젝트 변경
					for (int i = 0; i < _doubleStepBlockManager.yBlockLists.Count; ++i) {
						_doubleStepBlockManager.yBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterial[0];
						if (!_doubleStepBlockManager.yBlockLists[i].selected) {
							_doubleStepBlockManager.yBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialIn[0];
						}
					}
					break;
				case Block.R:
					//블럭 오브젝트 변경
					for (int i = 0; i < _doubleStepBlockManager.rBlockLists.Count; ++i) {
						_doubleStepBlockManager.rBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterial[1];
						if (!_doubleStepBlockManager.rBlockLists[i].selected) {
							_doubleStepBlockManager.rBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialIn[1];
						}
					}
					break;
				case Block.G:
					//블럭 오브젝트 변경
					for (int i = 0; i < _doubleStepBlockManager.gBlockLists.Count; ++i) {
						_doubleStepBlockManager.gBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterial[2];
						if (!_doubleStepBlockManager.gBlockLists[i].selected) {
							_doubleStepBlockManager.gBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialIn[2];
						}
					}
					break;
				case Block.B:
					//블럭 오브젝트 변경
					for (int i = 0; i < _doubleStepBlockManager.bBlockLists.Count; ++i) {
						_doubleStepBlockManager.bBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterial[3];
						if (!_doubleStepBlockManager.bBlockLists[i].selected) {
							_doubleStepBlockManager.bBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialIn[3];
						}
					}
					break;default:
					break;
			}
		}
	}
	/// <summary>
	/// Hides every ban icon and restores normal materials for the colour at banPrevIndex. It relies
	/// on RandomBan having already set banPrevIndex to a valid position.
	/// </summary>
	public void ClearBan() {
		//밴 초기화
		for (int i = 0; i < banImage.Length; ++i) {
			banImage[i].gameObject.SetActive(false);
		}
		switch (banOrder[banPrevIndex]) {
			case Block.Y:
				//블럭 오브젝트 변경
				for (int i = 0; i < _doubleStepBlockManager.yBlockLists.Count; ++i) {
					_doubleStepBlockManager.yBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterial[0];
					if (!_doubleStepBlockManager.yBlockLists[i].selected) {
						_doubleStepBlockManager.yBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialIn[0];
					}
				}
				break;
			case Block.R:
				//블럭 오브젝트 변경
				for (int i = 0; i < _doubleStepBlockManager.rBlockLists.Count; ++i) {
					_doubleStepBlockManager.rBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterial[1];
					if (!_doubleStepBlockManager.rBlockLists[i].selected) {
						_doubleStepBlockManager.rBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialIn[1];
					}
				}
				break;
			case Block.G:
				//블럭 오브젝트 변경
				for (int i = 0; i < _doubleStepBlockManager.gBlockLists.Count; ++i) {
					_doubleStepBlockManager.gBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterial[2];
					if (!_doubleStepBlockManager.gBlockLists[i].selected) {
						_doubleStepBlockManager.gBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialIn[2];
					}
				}
				break;
			case Block.B:
				//블럭 오브젝트 변경
				for (int i = 0; i < _doubleStepBlockManager.bBlockLists.Count; ++i) {
					_doubleStepBlockManager.bBlockLists[i].blockRenderer.material = _doubleStepBlockManager.blockMaterial[3];
					if (!_doubleStepBlockManager.bBlockLists[i].selected) {
						_doubleStepBlockManager.bBlockLists[i].blockChildRenderer.material = _doubleStepBlockManager.blockMaterialIn[3];
					}
				}
				break; default:
				break;
		}
	}
	/// <summary>
	/// Restarts the combo pop-up with the size of the block manager's combo list and records the
	/// largest size as maxCombo.
	/// </summary>
	public void ComboEffect() {
		float time = 0.8f;
		int comboNum = _doubleStepBlockManager.combo.Count;
		// Running tweens are killed first, so repeated calls restart the animation instead of
		// stacking.
		_combo.transform.DOKill(false);
		_combo.DOKill(false);
		_comboSizeRed.transform.DOKill(false);
		_comboSizeRed.DOKill(false);
		_comboSizeYellow.DOKill(false);
		// Zero-duration tweens snap scale and alpha to 0 before the 0.8 s grow and fade-in.
		_combo.transform.DOScale(0, 0);
		_comboSizeRed.transform.DOScale(0, 0);
		_comboSizeRed.DOFade(0, 0);
		_comboSizeYellow.DOFade(0, 0);
		_comboSizeRed.text = "X" + comboNum;
		_comboSizeYellow.text = "X" + comboNum;
		// The icon and red label collapse to zero scale as soon as they finish growing. The yellow
		// label is only faded, so it is the one that visibly fades out over the next 0.8 s.
		_combo.transform.DOScale(Vector3.one, time).OnComplete(()=> {
			_combo.transform.DOScale(Vector3.zero, 0);
		});
		_combo.DOFade(1, time).OnComplete(()=> {
			_combo.DOFade(0, time);
		});
		_comboSizeRed.transform.DOScale(Vector3.one, time).OnComplete(()=> {
			_comboSizeRed.transform.DOScale(Vector3.zero, 0);
		});
		_comboSizeRed.DOFade(1, time).OnComplete(()=> {
			_comboSizeRed.DOFade(0, time);
		});
		_comboSizeYellow.DOFade(1, time).OnComplete(()=> {
			_comboSizeYellow.DOFade(0, time);
		});

		if (maxCombo < comboNum) {
			maxCombo = comboNum;
		}
	}
	/// <summary>
	/// Same pop-up pattern as ComboEffect, at 0.3 s, showing the current feverCombo count.
	/// </summary>
	public void FeverEffect() {
		float time = 0.3f;
		_feverSizeRed.transform.DOKill(false);
		_feverSizeRed.DOKill(false);
		_feverSizeYellow.DOKill(false);
		_feverSizeRed.transform.DOScale(0, 0);
		_feverSizeRed.DOFade(0, 0);
		_feverSizeYellow.DOFade(0, 0);
		_feverSizeRed.text = "X" + feverCombo;
		_feverSizeYellow.text = "X" + feverCombo;
		_feverSizeRed.transform.DOScale(Vector3.one, time).OnComplete(()=> {
			_feverSizeRed.transform.DOScale(Vector3.zero, 0);
		});
		_feverSizeRed.DOFade(1, time).OnComplete(()=> {
			_feverSizeRed.DOFade(0, time);
		});
		_feverSizeYellow.DOFade(1, time).OnComplete(()=> {
			_feverSizeYellow.DOFade(0, time);
		});
	}
	/// <summary>
	/// Pop-up for a miss at 0.3 s. It shares its labels with IncorrectEffect, so whichever is
	/// called last replaces the other.
	/// </summary>
	public void MissEffect() {
		float time = 0.3f;
		_missSizeRed.transform.DOKill(false);
		_missSizeRed.DOKill(false);
		_missSizeWhite.DOKill(false);
		_missSizeRed.transform.DOScale(0, 0);
		_missSizeRed.DOFade(0, 0);
		_missSizeWhite.DOFade(0, 0);
		_missSizeRed.text = "MISS";
		_missSizeWhite.text = "MISS";
		_missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(()=> {
			_missSizeRed.transform.DOScale(Vector3.zero, 0);
		});
		_missSizeRed.DOFade(1, time).OnComplete(()=> {
			_missSizeRed.DOFade(0, time);
		});
		_missSizeWhite.DOFade(1, time).OnComplete(()=> {
			_missSizeWhite.DOFade(0, time);
		});
	}
	public void IncorrectEffect() {
		float time = 0.3f;
		_missSizeRed.transform.DOKill(false);
		_missSizeRed.DOKill(false);
		_missSizeWhite.DOKill(false);
		_missSizeRed.transform.DOScale(0, 0);
		_missSizeRed.DOFade(0, 0);
		_missSizeWhite.DOFade(0, 0);
		_missSizeRed.text = "INCORRECT";
		_missSizeWhite.text = "INCORRECT";
		_missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(()=> {
			_missSizeRed.transform.DOScale(Vector3.zero, 0);
		});
		_missSizeRed.DOFade(1, time).OnComplete(()=> {
			_missSizeRed.DOFade(0, time);
		});
		_missSizeWhite.DOFade(1, time).OnComplete(()=> {
			_missSizeWhite.DOFade(0, time);
		});
	}
	/// <summary>
	/// Kills any running colour tween on the eight markers, tints them all with the block's colour,
	/// then fades them to white over 0.5 s. For a value other than the four colours, they keep
	/// their current colour and still fade to white.
	/// </summary>
	public void ChangeMovingNoteColor(Block block) {
		movingNote[0].DOKill(false);
		movingNote[1].DOKill(false);
		movingNote[2].DOKill(false);
		movingNote[3].DOKill(false);
		movingNote[4].DOKill(false);
		movingNote[5].DOKill(false);
		movingNote[6].DOKill(false);
		movingNote[7].DOKill(false);
		if (block == Block.Y) {
			movingNote[0].color = _manager.blockColors[0];
			movingNote[1].color = _manager.blockColors[0];
			movingNote[2].color = _manager.blockColors[0];
			movingNote[3].color = _manager.blockColors[0];
			movingNote[4].color = _manager.blockColors[0];
			movingNote[5].color = _manager.blockColors[0];
			movingNote[6].color = _manager.blockColors[0];
			movingNote[7].color = _manager.blockColors[0];
		} else if (block == Block.R) {
			movingNote[0].color = _manager.blockColors[1];
			movingNote[1].color = _manager.blockColors[1];
			movingNote[2].color = _manager.blockColors[1];
			movingNote[3].color = _manager.blockColors[1];
			movingNote[4].color = _manager.blockColors[1];
			movingNote[5].color = _manager.blockColors[1];
			movingNote[6].color = _manager.blockColors[1];
			movingNote[7].color = _manager.blockColors[1];
		} else if (block == Block.G) {
			movingNote[0].color = _manager.blockColors[2];
			movingNote[1].color = _manager.blockColors[2];
			movingNote[2].color = _manager.blockColors[2];
			movingNote[3].color = _manager.blockColors[2];
			movingNote[4].color = _manager.blockColors[2];
			movingNote[5].color = _manager.blockColors[2];
			movingNote[6].color = _manager.blockColors[2];
			movingNote[7].color = _manager.blockColors[2];
		} else if (block == Block.B) {
			movingNote[0].color = _manager.blockColors[3];
			movingNote[1].color = _manager.blockColors[3];
			movingNote[2].color = _manager.blockColors[3];
			movingNote[3].color = _manager.blockColors[3];
			movingNote[4].color = _manager.blockColors[3];
			movingNote[5].color = _manager.blockColors[3];
			movingNote[6].color = _manager.blockColors[3];
			movingNote[7].color = _manager.blockColors[3];
		}
		movingNote[0].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[1].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[2].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[3].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[4].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[5].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[6].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[7].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
	}

	/// <summary>
	/// Appends count copies of block to the fever list only when it differs from the last entry, so
	/// the same colour twice in a row adds nothing. It then recolours the gauge and rebuilds
	/// feverTime from at most the first eleven entries.
	/// </summary>
	public void FeverAdd(Block block, int count = 1) {
		//피버 콤보 갱신
		if (_doubleStepBlockManager.feverCombo.Count == 0 || _doubleStepBlockManager.feverCombo[_doubleStepBlockManager.feverCombo.Count-1] != block) {
			// Capped at 11 entries, so _feverGauge needs at least eleven cells. Any entries past
			// eleven stay in the list but do not count toward time or colour.
			int length = (_doubleStepBlockManager.feverCombo.Count + count);
			if (length > 11) {
				length = 11;
			}
			// feverTime is recomputed from scratch: Y adds 0.1, R 0.26, G 0.48, B 0.8, and
			// anything else 1.0. Ten B entries give 8.0 s.
			feverTime = 0;
			for (int i = 0; i < count; ++i) {
				_doubleStepBlockManager.feverCombo.Add(block);
			}
			// Entry i colours cell length - 1 - i, so the list appears reversed on the gauge.
			// Example: [Y] plus R gives length 2, Y in cell 1 and R in cell 0, for 0.36 s.
			for (int i = 0; i < length; ++i) {
				Block feverComboBlock = _doubleStepBlockManager.feverCombo[i];
				switch(feverComboBlock) {
					case Block.Y:
						feverTime += 0.1f;
						_feverGauge[length - 1 - i].DOColor(_manager.blockColors[0], (float)beat);
						break;
					case Block.R:
						feverTime += 0.26f;
						_feverGauge[length - 1 - i].DOColor(_manager.blockColors[1], (float)beat);
						break;
					case Block.G:
						feverTime += 0.48f;
						_feverGauge[length - 1 - i].DOColor(_manager.blockColors[2], (float)beat);
						break;
					case Block.B:
						feverTime += 0.8f;
						_feverGauge[length - 1 - i].DOColor(_manager.blockColors[3], (float)beat);
						break;
					default:
						feverTime += 1.0f;
						_feverGauge[length - 1 - i].DOColor(Color.magenta, (float)beat);
						break;
				}
				// Only the first count iterations fade their cell in.
				if (i < count) {
					_feverGauge[length - 1 - i].DOFade(1, (float)beat);
				}
			}
		}
	}
	/// <summary>
	/// Once the list reaches feverCount entries during play, this adds feverBaseTime and starts
	/// fever. Ten B entries give 8.0 + 5 = 13 s.
	/// </summary>
	public void FeverCheck() {
		if (_doubleStepBlockManager.feverCombo.Count >= feverCount && !musicEnd) {
			print("FEVER!!");
			feverTime += feverBaseTime;
			StartCoroutine("FeverOn");
		}
	}
	/// <summary>
	/// Hides the markers, starts fever music, background scrolling and fever block spawning, and
	/// clears the gauge. After the fever length it fades out over 3.3 s and restores normal play.
	/// </summary>
	private IEnumerator FeverOn() {
		for (int i = 0; i < movingNote.Length; ++i) {
			movingNote[i].enabled = false;
		}
		SoundManager.Instance.FeverPlay();
		_doubleStepBlockManager.FloorChange(Block.NONE);
		feverMode = true;
		_fever.DOFade(1, 0.3f);
		_fever.transform.DOShakePosition((float)feverTime + _itemManager.virgoFeverTimePlus, 10, 10, 90, false, false);
		_feverBackground[0].gameObject.SetActive(true);
		_feverBackground[1].gameObject.SetActive(true);
		_feverBackground[0].GetComponent<Image>().DOFade(1, 0.3f);
		_feverBackground[1].GetComponent<Image>().DOFade(1, 0.3f);
		StartCoroutine("FeverBackGround");
		// The spawner is started by name on the block manager, so it must also be stopped by name
		// there, as is done below.
		_doubleStepBlockManager.StartCoroutine("FeverBlockSpawn");
		// FeverClear(true) hides the gauge but keeps feverTime, which the waits below still need.
		FeverClear(true);
		// With 13 s and no Virgo bonus, this waits 9.7 s; the fade and the 3 s wait end fever at
		// about 12.7 s.
		yield return new WaitForSeconds((float)feverTime + _itemManager.virgoFeverTimePlus - 3.3f);
		SoundManager.Instance.feverAudio.DOFade(0, 3.3f).SetEase(Ease.Linear);
		_feverBackground[0].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(() => {
			_feverBackground[0].gameObject.SetActive(false);
		});
		_feverBackground[1].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(() => {
			_feverBackground[1].gameObject.SetActive(false);
		});
		// Waits 3 s rather than 3.3 s, so the reset below happens 0.3 s before the fades finish.
		yield return new WaitForSeconds(3);
		SoundManager.Instance.FeverStop();
		feverMode = false;
		feverTime = 0;
		feverCombo = 0;
		StopCoroutine("FeverBackGround");
		_doubleStepBlockManager.StopCoroutine("FeverBlockSpawn");
		_fever.DOFade(0, 0.3f);
		_fever.transform.DOKill(false);
		// Returns blockSet to zero rotation after the fever spin.
		_doubleStepBlockManager.blockSet.DORotate(Vector3.zero, 0.3f, RotateMode.FastBeyond360);
		_feverGaugeTransform.gameObject.SetActive(true);
		for (int i = 0; i < movingNote.Length; ++i) {
			movingNote[i].enabled = true;
		}
	}
	/// <summary>
	/// Moves both panels up 1000 units per second and spins blockSet 400 degrees per second. It
	/// restarts itself by name each frame until feverMode is false or StopCoroutine stops it.
	/// </summary>
	private IEnumerator FeverBackGround() {
		if (feverMode) {
			_feverBackground[0].localPosition += Vector3.up * 1000 * Time.deltaTime;
			_feverBackground[1].localPosition += Vector3.up * 1000 * Time.deltaTime;
			// A panel that passes y 1280 jumps to 1280 below the other panel, so the two keep
			// leapfrogging.
			if (_feverBackground[0].localPosition.y >= 1280) {
				_feverBackground[0].localPosition = _feverBackground[1].localPosition + Vector3.down * 1280;
			}
			if (_feverBackground[1].localPosition.y >= 1280) {
				_feverBackground[1].localPosition = _feverBackground[0].localPosition + Vector3.down * 1280;
			}
			_doubleStepBlockManager.blockSet.Rotate(Vector3.up * 400 * Time.deltaTime);
			yield return null;
			StartCoroutine("FeverBackGround");
		}
	}
	/// <summary>
	/// Returns cells 1 and up to transparent white and cell 0 to grey, then empties the fever list.
	/// Without the fever flag, feverTime is also reset; with it, the gauge is hidden for the fever.
	/// </summary>
	public void FeverClear(bool fever = false) {
		for (int i = 1; i < _feverGauge.Length; ++i) {
			_feverGauge[i].DOKill(false);
			_feverGauge[i].DOColor(Color.white, 0.3f);
			_feverGauge[i].DOFade(0, 0.3f);
		}
		_feverGauge[0].DOKill(false);
		_feverGauge[0].DOColor(_manager.colorGray, 0.3f);

		if (fever) {
			_feverGaugeTransform.gameObject.SetActive(false);
		} else {
			feverTime = 0;
		}
		_doubleStepBlockManager.feverCombo.Clear();
	}
	/// <summary>
	/// Healing is scaled by the Aquarius and Pisces rates. 10 with rates 1.2 and 1.0 heals 12; the
	/// Slider clamps the value at its maximum.
	/// </summary>
	public void HpIncrease(int value) {
		hpGage.value += value * ((float)_itemManager.aquariusHealingRate * _itemManager.piscesHealingRate);
	}
	/// <summary>
	/// Damage is applied unscaled; the Slider clamps the value at its minimum.
	/// </summary>
	public void HpDecrease(int value) {
		hpGage.value -= value;
	}
	/// <summary>
	/// Restores 30% of maximum HP, 45 on a 150 bar, and disables the button so the potion works
	/// once.
	/// </summary>
	public void HpPotion() {
		hpGage.value += hpGage.maxValue * 0.3f;
		_itemManager.disposableItem[2] = false;
		hpPotion.interactable = false;
	}
	/// <summary>
	/// Stops the beat markers and every tween, switches Update into result mode, plays the
	/// game-over music, shows an interstitial unless ads were removed, then starts Result.
	/// </summary>
	public void GameOver() {
		CRTManager.Instance.GameOverNoise();
		// CancelInvoke stops all four MoveNote repeats started in Start.
		CancelInvoke();
		musicEnd = true;
		gameOver = true;
		_doubleStepSoundManager.GameOverBGM();
		// KillAll stops every running tween, including the endless gauge pulse and any HP flash.
		DOTween.KillAll(false);
		if (!User.Instance.GetRemoveAD()) {
			//광고
			ADManager.Instance.ShowSimpleAD(0.5f);
		}
		StartCoroutine("Result");
	}
	/// <summary>
	/// Fades the result popup in, pays rewardCoin, saves a new best score, and then starts
	/// count-ups one second apart. The popup guard stops the body from running twice.
	/// </summary>
	public IEnumerator Result() {
		if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha != 1) {
			resultComplete = false;
			resultPopup.DOFade(1, 0.3f);
			resultPopup.blocksRaycasts = true;
			yield return new WaitForSeconds(0.3f);
			StartCoroutine("ResultScoreSound");
			//유저 재화 지급
			User.Instance.AddUserCoin(rewardCoin);
			//점수 갱신
			if (User.Instance.GetUserDoubleStepScore() < score) {
				User.Instance.SetUserDoubleStepScore(score);
				User.Instance.SetUserTotalScore();

				//해당 아케이드 점수 갱신
				ServerInterface_Secure.Instance.SetArcadeScore(4, score);
			}
			// Each stage is skipped when a tap has already set resultComplete, because the tap
			// replaced these tweens.
			if (!resultComplete) {
				comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, maxCombo, 1f).SetEase(Ease.Linear).OnUpdate(() => {
					resultMaxComboText.text = string.Format("{0} {1}", StringManager.Instance.stringList["MaxCombo"][AppInfomation.Instance.countryIndex], resultCombo);
				});
			}
			yield return new WaitForSeconds(1);
			if (!resultComplete) {
				scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 1).SetEase(Ease.Linear).OnUpdate(() => {
					resultScoreText.text = string.Format("{0} {1}", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], resultScore);
				});
			}
			yield return new WaitForSeconds(1);
			if (!resultComplete) {
				coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, rewardCoin, 1).SetEase(Ease.Linear).OnUpdate(() => {
					resultCoinText.text = string.Format("{0} {1}", StringManager.Instance.stringList["Coin"][AppInfomation.Instance.countryIndex], resultCoin);
				}).OnComplete(()=> {
					resultComplete = true;
				});
			}
		}
	}
	/// <summary>
	/// Plays a score tick every 0.1 s until the count-up completes.
	/// </summary>
	private IEnumerator ResultScoreSound() {
		_doubleStepSoundManager.PlayScore();
		yield return new WaitForSeconds(0.1f);
		if (musicEnd && gameOver && !resultComplete) {
			StartCoroutine("ResultScoreSound");
		}
	}
	/// <summary>
	/// Only works after the count-up finishes and when a network is reachable. When ads were
	/// removed, the bonus is granted directly without an ad.
	/// </summary>
	public void ViewAds() {
		if (resultComplete && Application.internetReachability != NetworkReachability.NotReachable) {
			if (!User.Instance.GetRemoveAD()) {
				SoundManager.Instance.Click();
				// GameOverResult is passed for both callbacks, and each binds to the overload that
				// matches its delegate type. A false return shows the no-ad popup.
				if (!ADManager.Instance.ShowRewardedAD(GameOverResult, GameOverResult)) {
					resultADEmptyPopup.SetActive(true);
				}
			} else {
				AdsComplete();
			}
		}
	}
	public void CloseADEmptyPopup() {
		SoundManager.Instance.Click();
		resultADEmptyPopup.SetActive(false);
	}
	/// <summary>
	/// A finished ad grants the bonus. A skipped or failed ad disables the ad button.
	/// </summary>
	private void GameOverResult(ShowResult result) {
		switch (result) {
			case ShowResult.Finished:
				Debug.Log("The ad was successfully shown.");
				AdsComplete();
				break;
			case ShowResult.Skipped:
				Debug.Log("The ad was skipped before reaching the end.");
				AdsInComplete();
				break;
			case ShowResult.Failed:
				Debug.LogError("The ad failed to be shown.");
				AdsInComplete();
				break;
		}
	}
	/// <summary>
	/// A completed view grants the bonus. The handler then removes itself from onAdFinishedEvent so
	/// it runs once per subscription.
	/// </summary>
	private void GameOverResult(AdFinishedEventArgs result) {
        if (result.IsCompletedView)
        {
            Debug.Log("The ad was successfully shown.");
            AdsComplete();
        }
        else
        {
            Debug.LogError("The ad failed to be shown.");
            AdsInComplete();
        }
        Debug.Log(result.TimeWatched + " / " + result.TotalDuration);

        Vungle.onAdFinishedEvent -= GameOverResult;
    }
	/// <summary>
	/// Draws a coin multiplier from cumulative bands: about 20% for 1.5, 17.78% for 2, 15.55% for
	/// 3, 13.34% for 4, and so on down to about 2.22% for 9.
	/// </summary>
	public void AdsComplete() {
		ObscuredFloat rate = UnityEngine.Random.Range(0f, 100f);
		if (rate < 20) {
			adsRewardCoinRate = 1.5f;
		} else if (rate < 37.78f) {
			adsRewardCoinRate = 2;
		} else if (rate < 53.33f) {
			adsRewardCoinRate = 3;
		} else if (rate < 66.67f) {
			adsRewardCoinRate = 4;
		} else if (rate < 77.78f) {
			adsRewardCoinRate = 5;
		} else if (rate < 86.67f) {
			adsRewardCoinRate = 6;
		} else if (rate < 93.33f) {
			adsRewardCoinRate = 7;
		} else if (rate < 97.78f) {
			adsRewardCoinRate = 8;
		} else {
			adsRewardCoinRate = 9;
		}
		// Example: 120 base coins at 3 gives 360, but only 240 is added because Result already
		// paid the 120.
		int adsReward = Mathf.RoundToInt((float)rewardCoin * adsRewardCoinRate);
		//광고보기 버튼 안보이게
		resultAdsText1.text = string.Format("{0} X {1}", rewardCoin, adsRewardCoinRate);
		resultAdsText2.text = string.Format("TOTAL {0}", adsReward);
		resultAdsButton.gameObject.SetActive(false);
		resultAD.gameObject.SetActive(true);
		User.Instance.AddUserCoin(adsReward - rewardCoin);
    }
	/// <summary>
	/// Turns off the Button component so later clicks do nothing, while the button stays on screen.
	/// </summary>
	public void AdsInComplete() {
		resultAdsButton.enabled = false;
	}
	/// <summary>
	/// Allowed during play, or after the result count-up has finished.
	/// </summary>
	public void Retry() {
		if (!ScreenFade.Instance.fade) {
			SoundManager.Instance.Click();
			if ((musicEnd && gameOver && resultComplete) || !musicEnd) {
				if (feverMode) {
					SoundManager.Instance.FeverStop();
				}
				// timeScale is reset because WaitForSeconds uses scaled time and would never end
				// while paused.
				Time.timeScale = 1;
				StartCoroutine("RetryCoroutine");
			}
		}
	}
	/// <summary>
	/// Fades out for 0.5 s, stores the target scene on Manager, and loads the Loading scene.
	/// HomeCoroutine and MyItemCoroutine follow the same pattern.
	/// </summary>
	private IEnumerator RetryCoroutine() {
		try {
			ScreenFade.Instance.FadeOutPanel(0.5f, false);
		} catch {
		
		}
		yield return new WaitForSeconds(0.5f);
		_manager.loadingSceneName = "06_DoubleStepLobby";
		SceneManager.LoadScene("Loading");
	}
	/// <summary>
	/// Toggles the pause popup. Pausing fades it in and freezes time only when the fade completes.
	/// Resuming restores timeScale first so the fade-out can run. BGMPause, and FeverPause during
	/// fever, are called in both directions.
	/// </summary>
	public void Pause() {
		if (!ScreenFade.Instance.fade) {
			SoundManager.Instance.Click();
			if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1) {
				pausePopup.DOFade(1.0f, 0.3f).OnComplete(()=> {
					Time.timeScale = 0;
					SoundManager.Instance.BGMPause();
					if (feverMode) {
						SoundManager.Instance.FeverPause();
					}
				});
				pausePopup.blocksRaycasts = true;
			} else if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0) {
				Time.timeScale = 1;
				SoundManager.Instance.BGMPause();
				if (feverMode) {
					SoundManager.Instance.FeverPause();
				}
				pausePopup.DOFade(0.0f, 0.3f).OnComplete(()=> {
					pausePopup.blocksRaycasts = false;
				});
			}
		}
	}
	/// <summary>
	/// Same rules as Retry, but it returns to the arcade selection scene.
	/// </summary>
	public void Home() {
		if (!ScreenFade.Instance.fade) {
			SoundManager.Instance.Click();
			if ((musicEnd && gameOver && resultComplete) || !musicEnd) {
				if (feverMode) {
					SoundManager.Instance.FeverStop();
				}
				Time.timeScale = 1;
				StartCoroutine("HomeCoroutine");
			}
		}
	}
	private IEnumerator HomeCoroutine() {
		try {
			ScreenFade.Instance.FadeOutPanel(0.5f, false);
		} catch {
		
		}
		yield return new WaitForSeconds(0.5f);
		_manager.loadingSceneName = "05_ArcadeSelect";
		SceneManager.LoadScene("Loading");
	}
	/// <summary>
	/// Only available after the result count-up has finished.
	/// </summary>
	public void MyItem() {
		if (!ScreenFade.Instance.fade) {
			SoundManager.Instance.Click();
			if (musicEnd && resultComplete) {
				if (feverMode) {
					SoundManager.Instance.FeverStop();
				}
				Time.timeScale = 1;
				StartCoroutine("MyItemCoroutine");
			}
		}
	}
	private IEnumerator MyItemCoroutine() {
		try {
			ScreenFade.Instance.FadeOutPanel(0.5f, false);
		} catch {
		
		}
		yield return new WaitForSeconds(0.5f);
		_manager.loadingSceneName = "09_MyItem";
		SceneManager.LoadScene("Loading");
	}
	/// <summary>
	/// Toggles the music flag, refreshes its label, applies the setting, and saves it under
	/// SoundBGM.
	/// </summary>
	public void BGM() {
		if (!ScreenFade.Instance.fade) {
			SoundManager.Instance.Click();
			if (SoundManager.Instance.soundBGM) {
				SoundManager.Instance.soundBGM = false;
			} else {
				SoundManager.Instance.soundBGM = true;
			}
			bgmInit();
			SoundManager.Instance.AudioSetting();
			ObscuredPrefs.SetBool("SoundBGM", SoundManager.Instance.soundBGM);
		}
	}
	/// <summary>
	/// Toggles the effects flag, refreshes its label, and applies the setting. Unlike BGM, the
	/// click plays after the change. The value is saved under SoundFX.
	/// </summary>
	public void Sound() {
		if (!ScreenFade.Instance.fade) {
			if (SoundManager.Instance.soundFX) {
				SoundManager.Instance.soundFX = false;
			} else {
				SoundManager.Instance.soundFX = true;
			}
			fxInit();
			SoundManager.Instance.AudioSetting();
			SoundManager.Instance.Click();
			ObscuredPrefs.SetBool("SoundFX", SoundManager.Instance.soundFX);
		}
	}
	/// <summary>
	/// Builds the label from localized strings, with a yellow rich-text On or a red Off. fxInit
	/// does the same for effects.
	/// </summary>
	private void bgmInit() {
		StringManager.Instance.FontChange(bgmText, bgmTextFontSize, 1.2f);
		if (SoundManager.Instance.soundBGM) {
			bgmText.text = string.Format("{0} <color=yellow>{1}</color>", StringManager.Instance.stringList["Bgm"][AppInfomation.Instance.countryIndex], StringManager.Instance.stringList["On"][AppInfomation.Instance.countryIndex]);
		} else {
			bgmText.text = string.Format("{0} <color=red>{1}</color>", StringManager.Instance.stringList["Bgm"][AppInfomation.Instance.countryIndex], StringManager.Instance.stringList["Off"][AppInfomation.Instance.countryIndex]);
		}
	}
	private void fxInit() {
		StringManager.Instance.FontChange(fxText, fxTextFontSize, 1.2f);
		if (SoundManager.Instance.soundFX) {
			fxText.text = string.Format("{0} <color=yellow>{1}</color>", StringManager.Instance.stringList["Sound"][AppInfomation.Instance.countryIndex], StringManager.Instance.stringList["On"][AppInfomation.Instance.countryIndex]);
		} else {
			fxText.text = string.Format("{0} <color=red>{1}</color>", StringManager.Instance.stringList["Sound"][AppInfomation.Instance.countryIndex], StringManager.Instance.stringList["Off"][AppInfomation.Instance.countryIndex]);
		}
	}
}
