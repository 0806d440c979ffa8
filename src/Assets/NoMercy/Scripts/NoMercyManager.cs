/*
 * Runs one round of the NoMercy mode: Start scales the HUD by the screen rate, derives the beat
 * from the BGM's BPM, spends items and schedules four note animations one beat apart. Update
 * drains HP after a lead-in, sends taps on colored blocks to NoMercyBlockManager.InBlock, turns
 * empty-space drags into block-set rotation and refreshes the bonus labels. RandomBan cycles
 * banned colors through ShowBan, and FeverAdd, FeverCheck and FeverOn fill the fever gauge and run
 * a timed fever phase. GameOver sets musicEnd and gameOver, switching Update to result mode;
 * Result counts up the totals, then resultComplete unlocks the exit and ad buttons.
 */
#pragma warning disable
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;
using DG.Tweening;
using UnityEngine.SceneManagement;
using BriveLio;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Purchasing.Security;
using System.Linq;
/// <summary>
/// Reaches its collaborators through the same Singleton&lt;T&gt;.Instance pattern it derives from;
/// the Obscured fields hold gameplay numbers in the anti-cheat library's wrapped form and are read
/// back with explicit casts such as (float) and (bool).
/// </summary>
public class NoMercyManager : Singleton<NoMercyManager> {
	/// <summary>
	/// _manager and _itemManager are cached in Awake, the block and sound managers only in Start,
	/// so code that runs before Start must not use the latter two.
	/// </summary>
	Manager _manager = null;
	ItemManager _itemManager = null;
	NoMercyBlockManager _noMercyBlockManager = null;
	NoMercySoundManager _noMercySoundManager = null;

	/// <summary>
	/// Set in Start to the cosine of the main camera's yaw (Euler Y converted to radians); a yaw of
	/// 45 degrees gives about 0.707.
	/// </summary>
	[NonSerialized] public ObscuredFloat cosX; //블럭 방향키에 사용하는 값
	/// <summary>
	/// Set in Start to the cosine of the camera's pitch (Euler X); a 30 degree tilt gives about
	/// 0.866.
	/// </summary>
	[NonSerialized] public ObscuredFloat cosZ; //블럭 방향키에 사용하는 값

	/// <summary>
	/// Alpha 1 marks the paused state: Pause, the Escape key and OnApplicationPause fade it in and
	/// only then set Time.timeScale to 0, and blocksRaycasts makes the open popup catch clicks.
	/// </summary>
	public CanvasGroup pausePopup; //일시정지 팝업 Canvas Group

	//Screen rate
	public Transform pausePanel = null;
	public Transform resultPanel = null;
	public Text bgmText = null; //bgm 설정 텍스트
	/// <summary>
	/// Start records each text's inspector font size in these fields and every FontChange call
	/// passes the recorded size, so repeated label refreshes in bgmInit and fxInit start from the
	/// same base value rather than the text's current size.
	/// </summary>
	int bgmTextFontSize = 0;
	public Text fxText = null; //sound 설정 텍스트
	int fxTextFontSize = 0;

	public CanvasGroup resultPopup; //결과 팝업 Canvas Group
	public Text resultMaxComboText = null; //결과_최대콤보 텍스트
	int resultMaxComboTextFontSize = 0;
	public Text resultScoreText = null; //결과_점수 텍스트
	int resultScoreTextFontSize = 0;
	public Text resultCoinText = null; //결과_코인 텍스트
	int resultCoinTextFontSize = 0;
	/// <summary>
	/// Hidden by AdsComplete once the bonus is granted; AdsInComplete instead disables the Button
	/// component, which leaves it visible.
	/// </summary>
	public Button resultAdsButton = null; //16년 점수 X 10개 얻기
	public GameObject resultAD = null; //16년 점수 X 10개 얻기 결과창
	public Text resultAdsText1 = null; //16년 점수 X 10개 얻기 결과창 1줄 텍스트
	public Text resultAdsText2 = null; //16년 점수 X 10개 얻기 결과창 2줄 텍스트
	/// <summary>
	/// Shown by ViewAds when ShowRewardedAD returns false; CloseADEmptyPopup or Escape on the
	/// result screen hides it.
	/// </summary>
	public GameObject resultADEmptyPopup = null; //애드팝콘 없을 시 팝업

	/// <summary>
	/// Drained by hpDecrease per second in Update and raised by HpIncrease and HpPotion; a Unity
	/// Slider clamps its value between min and max, so overheal and overdrain are cut off.
	/// </summary>
	public Slider hpGage = null; //체력게이지
	public Image hpGageImage = null; //체력게이지 이미지
	/// <summary>
	/// Trails hpGage: Update lowers it 20 units per second while it is above hpGage, so a hit shows
	/// as a shrinking band, and snaps it to hpGage when hpGage is higher.
	/// </summary>
	public Slider hpGageBack = null; //체력게이지 미리보기
	public Text scoreText = null; //스코어 텍스트
	int scoreTextFontSize = 0;

	//Screen rate
	public Image _fever = null; //Fever 이미지
	/// <summary>
	/// Two panels that FeverBackGround scrolls upward and leapfrogs one above the other.
	/// </summary>
	public Transform[] _feverBackground = null;
	public Transform _feverGaugeTransform = null;
	/// <summary>
	/// Slot 0 pulses from Start and is set back to gray by FeverClear; FeverAdd colors slots from
	/// index temp-1 down to 0, and since temp is capped at 11 it touches indexes up to 10.
	/// </summary>
	public Image[] _feverGauge = null; //Fever 게이지 이미지
	public Text _feverSizeRed = null; //Fever Size 빨간색 글씨
	public Text _feverSizeYellow = null; //Fever Size 노란색 글씨
	public Image _combo = null; //스페셜 콤보
	public Text _comboSizeRed = null; //Special Combo Size 빨간색 글씨
	public Text _comboSizeYellow = null; //Special Combo Size 노란색 글씨
	public Text _missSizeRed = null; //Miss Size 빨간색 글씨
	public Text _missSizeWhite = null; //Miss Size 흰색 글씨
	/// <summary>
	/// Eight images in four pairs: MoveNote1 to MoveNote4 move pairs (0,1), (2,3), (4,5) and (6,7),
	/// and ArriveNote with index k resets pair (2k, 2k+1).
	/// </summary>
	public Image[] movingNote = null; //흘러가는 노트 이미지
	/// <summary>
	/// The scaled start positions of notes 0 and 1, captured in Start; ArriveNote puts every even
	/// note back at the first and every odd note at the second, so all pairs share these two home
	/// positions.
	/// </summary>
	private Vector3[] notePosition = new Vector3[2];
	/// <summary>
	/// BanInit activates one entry per non-NONE color in banOrder, in order, and lays them out in a
	/// centered row.
	/// </summary>
	public Image[] blockImage = null; //금지블럭 상단에 나오는 이미지
	/// <summary>
	/// Laid out like blockImage; ShowBan hides the first four and activates the one for the banned
	/// color.
	/// </summary>
	public Image[] banImage = null; //금지블럭 원형 이미지

	//Screen rate
	public Image[] selectItem = null; //아이템 이미지 슬롯
	/// <summary>
	/// HP lost per second once draining starts; a gauge at 50 with no healing reaches 0 in 5
	/// seconds.
	/// </summary>
	private readonly ObscuredFloat hpDecrease = 10f; //체력 단계별 감소량
	/// <summary>
	/// Start sets this to 3 when the shield item was spent for this round, otherwise 0.
	/// </summary>
	[NonSerialized] public ObscuredInt feverShieldCount = 0;

	/// <summary>
	/// The two warning images RandomBan flashes with the upcoming banned color's sprite;
	/// warningSprite indexes 0 to 3 match Y, R, G and B.
	/// </summary>
	public Image[] warning = null; //경고 이미지
	public Sprite[] warningSprite = new Sprite[4];

	//Score Plus Rate & Coin Plus Rate
	public Text scorePlusRateText = null; //점수 증가량 텍스트
	int scorePlusRateTextFontSize = 0;
	public Text coinPlusRateText = null; //코인 증가량 텍스트
	int coinPlusRateTextFontSize = 0;

	//Screen rate
	public Transform hpUp = null;
	/// <summary>
	/// Three shield icons; Start shows them when the shield item was spent and, if the HP-up icon
	/// is hidden, slides them into its place.
	/// </summary>
	public Image[] feverShield = null;
	public Image feverShieldEffect = null;
	public Image feverShieldEffectIn = null;
	public Image[] itemEffect = null;
	public Image[] itemInEffect = null;
	/// <summary>
	/// hpUp's local position saved in Start; with hpUp hidden the shields go to this point and to
	/// 45 and 90 units right of it.
	/// </summary>
	Vector3 bufPosition = new Vector3();
	/// <summary>
	/// Interactable only when the potion item was spent at the start of this round, and HpPotion
	/// disables it after one use.
	/// </summary>
	public Button hpPotion = null;

	public ParticleSystem[] floorParicle = null;

	Ray ray;
	RaycastHit hit;
	/// <summary>
	/// GetMaxStage() minus 2, clamped at 0, added straight onto totalScorePlusRate; a max stage of
	/// 5 gives 3, which alone shows as +300.00% on the score label.
	/// </summary>
	[NonSerialized] public int userMaxStage = 0;
	/// <summary>
	/// Recomputed every frame in Update while music plays; values above 1 are shown as a percentage
	/// bonus.
	/// </summary>
	[NonSerialized] public ObscuredFloat totalScorePlusRate = 0; //총 점수 10% 증가
	[NonSerialized] public ObscuredFloat totalCoinPlusRate = 0; //총 코인 증가량
	/// <summary>
	/// Accumulates scaled deltaTime only while music has not ended, so it stops while paused and
	/// after game over; it gates the start of HP drain.
	/// </summary>
	private ObscuredFloat playTime = 0f; //실행된 시간
	/// <summary>
	/// Seconds per beat; Start replaces the initializer with 60 / BPM, so a 120 BPM track gives
	/// 0.5.
	/// </summary>
	[NonSerialized] public ObscuredFloat beat = 0.52173912525177f; //비트
	/// <summary>
	/// 0.4 of a beat; at 0.5 s per beat ArriveNote hides a note pair 0.2 s after it reaches the
	/// center.
	/// </summary>
	private ObscuredFloat beatDelay; //비트에 의한 노트연출 텀
	/// <summary>
	/// Start sets this to 15 beats, and Update drains HP only after playTime passes startDelay +
	/// beat, so drain starts after 16 beats, 8 seconds at 120 BPM.
	/// </summary>
	[NonSerialized] public ObscuredFloat startDelay = 5.2173912525177f; //시작한지 5박자 후에 체력 닳기 시작
	/// <summary>
	/// Length in seconds of one RandomBan step: a 3 second warning plus a banChangeTime - 3 hold,
	/// so 3 + 7 for the default of 10.
	/// </summary>
	public ObscuredFloat banChangeTime = 10f; //금지블럭 변경 주기

	//Screen rate
	public Block[] appearBlock = null; //블럭
	/// <summary>
	/// Cyclic order of banned colors used by RandomBan and ShowBan; a NONE entry is a step with no
	/// ban and a gap that BanInit leaves out of the image row.
	/// </summary>
	public Block[] banOrder = null; //밴 블록
	/// <summary>
	/// The color currently banned; RandomBan compares it with the next entry to skip the warning
	/// and ShowBan when the color would not change.
	/// </summary>
	[NonSerialized] public Block banBlock = Block.NONE; //현재 밴 블록

	[NonSerialized] public ObscuredFloat banScoreRate = 1f; //금지블록 점수
	/// <summary>
	/// Indexed 0 for no ban and 1 to 4 for a Y, R, G or B ban, so banning B multiplies score by
	/// 1.7.
	/// </summary>
	readonly ObscuredFloat[] banScoreRates = { 1f, 1.1f, 1.3f, 1.5f, 1.7f }; //블록 컬러 별 점수

	[NonSerialized] public ObscuredFloat banCoinPlusRate = 1f; //금지블록 코인량
	/// <summary>
	/// Same indexing as banScoreRates, read into banCoinPlusRate by ShowBan.
	/// </summary>
	readonly ObscuredFloat[] banCoinPlusRates = { 1f, 1.1f, 1.3f, 1.5f, 1.7f }; //블록 컬러 별 점수
	/// <summary>
	/// Position in banOrder that the next RandomBan step applies; wraps to 0 after the last entry.
	/// </summary>
	private int banIndex = 0; //밴 블록 인덱스
	/// <summary>
	/// banOrder index applied in the previous step; -1 until the first step, which makes ShowBan
	/// skip restoring materials, and ClearBan indexes banOrder with it, so it needs a step to have
	/// run first.
	/// </summary>
	private int banPrevIndex = -1; //이전 밴 블록 인덱스
	/// <summary>
	/// Index of the NONE entry found by BanInit (the last one if several); 5 by default, above any
	/// index a four-entry order reaches, so without a gap ShowBan shifts nothing.
	/// </summary>
	private int banEmptyIndex = 5; //블럭 사이에 빈칸이 있을 시 인덱스

	/// <summary>
	/// Number of fever-gauge entries at which FeverCheck starts fever.
	/// </summary>
	[NonSerialized] public ObscuredInt feverCount = 10; //피버 발동 소서 개수
    private ObscuredFloat feverBaseTime = 5f; //기본 피버 타임
	/// <summary>
	/// Rebuilt by FeverAdd as a per-color sum (Y 0.1, R 0.26, G 0.48, B 0.8, anything else 1) over
	/// the filled entries; Y, R, G and B once each give 1.64, and FeverCheck adds 5 for 6.64
	/// seconds of fever.
	/// </summary>
	[NonSerialized] public ObscuredFloat feverTime = 0f; //피버 타임

	/// <summary>
	/// True while FeverOn runs; it blocks starting a drag rotation and keeps a zero HP gauge from
	/// ending the game until fever finishes.
	/// </summary>
	[NonSerialized] public ObscuredBool feverMode = false; //피버 타임 체크
	[NonSerialized] public ObscuredInt feverCombo = 0; 
	/// <summary>
	/// Highest combo.Count seen by ComboEffect; the result screen counts up to it.
	/// </summary>
	[NonSerialized] public ObscuredInt maxCombo = 0; //최대 콤보 계산
	[NonSerialized] public ObscuredInt score = 0; //점수
	/// <summary>
	/// Coins granted by Result at game over and the base that AdsComplete multiplies.
	/// </summary>
	[NonSerialized] public ObscuredInt rewardCoin = 0; //획득 코인
	/// <summary>
	/// Set together with gameOver in GameOver; Update, RandomBan, FeverCheck, OnApplicationPause
	/// and the buttons read it to tell play from the result screen.
	/// </summary>
	[NonSerialized] public ObscuredBool musicEnd = false; //음악 끝 체크
	ObscuredBool gameOver = false; //게임 오버 체크
	/// <summary>
	/// Multiplier drawn in AdsComplete; 1 until an ad completes.
	/// </summary>
	ObscuredFloat adsRewardCoinRate = 1f; //광고 획득 코인량 배율

	/// <summary>
	/// Count-up tweens built by Result; a tap in Update kills each and replaces it with a 0.1
	/// second tween to the final value.
	/// </summary>
	Tweener comboTween = null;
	Tweener scoreTween = null;
	Tweener coinTween = null;
	/// <summary>
	/// Values currently shown by the count-ups, starting at 0 and written by the tweens.
	/// </summary>
	int resultCombo = 0;
	int resultScore = 0;
	int resultCoin = 0;
	/// <summary>
	/// Set when the coin count-up completes or when a tap skips the count-up; Retry, Home, MyItem,
	/// ViewAds and Escape on the result screen wait for it.
	/// </summary>
	ObscuredBool resultComplete = false;

	/// <summary>
	/// True between a press on empty space outside fever and the release or a swipe; while true,
	/// holding rotates the block set.
	/// </summary>
	private bool emptyClick = false;
	//Screen rate
	private Vector3 prevClickPos;
    /// <summary>
    /// Screen positions and deltas shared by BlockRotate and BlockRotateSmooth; prevClickPos is set
    /// on press and after every step, so each step sees only the movement since the previous frame.
    /// </summary>
    private Vector3 curClickPos;
    private float distanceX;
    private float distanceY;

	/// <summary>
	/// Adds Manager to this GameObject when no instance exists yet, then caches the Manager and
	/// ItemManager singletons so Start and Update can use them.
	/// </summary>
	void Awake() {
		if(Singleton<Manager>.Instance == null) {
			gameObject.AddComponent<Manager>();
		}
		if(_itemManager == null) {
			gameObject.AddComponent<ItemManager>();
		}
		_manager = Singleton<Manager>.Instance;
		_itemManager = Singleton<ItemManager>.Instance;
    }

	/// <summary>
	/// Order matters here: HUD elements are scaled before notePosition is captured, font sizes are
	/// recorded before FontChange uses them, and beat is computed before the punch loop and the
	/// InvokeRepeating schedule read it.
	/// </summary>
	void Start() {
        Singleton<CRTManager>.Instance.BasicNoise();
		_noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;
        _noMercySoundManager = Singleton<NoMercySoundManager>.Instance;

		cosX = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.y); //블럭 방향키에 사용하는 값
		cosZ = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.x); //블럭 방향키에 사용하는 값

		//Screen rate
		for(int i=0; i<movingNote.Length; i++) {
			// Multiplies each note's local position and scale by screenRate once; a rate of 0.8
			// moves a note at x = 300 to x = 240.
			movingNote[i].transform.localPosition *= _manager.screenRate;
			movingNote[i].transform.localScale *= _manager.screenRate;
		}
		// Captured after scaling so ArriveNote resets notes to the scaled home positions.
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

		// 60 divided by BPM gives seconds per beat and the timings below derive from it: at 100
		// BPM beat is 0.6, beatDelay 0.24 and startDelay 9.
		beat = 60f / Singleton<SoundManager>.Instance.GetBGMInfo().BPM;
		beatDelay = beat * 0.4f;
		startDelay = beat * 15f;

		// Subtracting 2 and clamping to 0 means stage 1 or 2 adds nothing and stage 4 adds 2 to
		// the score rate.
		userMaxStage = (int)Singleton<User>.Instance.GetMaxStage() - 2;
		if(userMaxStage < 0) {
			userMaxStage = 0;
		}

		// Runs after _manager is cached because it reads Manager.blockColors and screenRate.
		BanInit();

		// A one-beat punch repeated without end on slot 0's transform; FeverClear kills tweens on
		// the Image only, so this loop runs until GameOver's DOTween.KillAll.
		_feverGauge[0].transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), (float)beat, 1, 1f).SetLoops(-1); //반복 도장찍기 연출

		bufPosition = hpUp.transform.localPosition;
		// Spending the HP-up item clears its flag so it lasts one round, and raises max and
		// current values of both bars by half, so 100 becomes 150 with the gauge full.
		if(_itemManager.disposableItem[0]) {
			_itemManager.disposableItem[0] = false;
			hpUp.gameObject.SetActive(true);
			float temp = hpGage.maxValue * 1.5f;
			hpGage.maxValue = temp;
			hpGage.value = temp;
			hpGageBack.maxValue = temp;
			hpGageBack.value = temp;
		} else {
			hpUp.gameObject.SetActive(false);
		}
		// The shield item likewise lasts one round; with no HP-up icon the three shields move into
		// its slot at 0, 45 and 90 units to the right.
		if(_itemManager.disposableItem[1]) {
			_itemManager.disposableItem[1] = false;
			feverShieldCount = 3;
			feverShield[0].gameObject.SetActive(true);
			feverShield[1].gameObject.SetActive(true);
			feverShield[2].gameObject.SetActive(true);
			if(!hpUp.gameObject.activeSelf) {
				feverShield[0].transform.localPosition = bufPosition;
				feverShield[1].transform.localPosition = bufPosition + Vector3.right * 45f;
				feverShield[2].transform.localPosition = bufPosition + Vector3.right * 90f;
			}
		} else {
			feverShieldCount = 0;
			feverShield[0].gameObject.SetActive(false);
			feverShield[1].gameObject.SetActive(false);
			feverShield[2].gameObject.SetActive(false);
		}
		// The potion is consumed on entry too; the button stays usable until HpPotion is pressed.
		if(_itemManager.disposableItem[2]) {
			_itemManager.disposableItem[2] = false;
			hpPotion.interactable = true;
		} else {
			hpPotion.interactable = false;
		}

		// Items returned by GetItem(1), GetItem(5) and GetItem(11) trigger their ItemManager
		// effect once at round start when they are in the loadout.
		if(_itemManager.selectedItems.Contains(_itemManager.GetItem(1))) {
			_itemManager.Taurus(0);
		}
		if(_itemManager.selectedItems.Contains(_itemManager.GetItem(5))) {
			_itemManager.Virgo(0);
		}
		if(_itemManager.selectedItems.Contains(_itemManager.GetItem(11))) {
			_itemManager.Pisces(0);
		}
		// Shows up to three loadout icons; a slot with no item is hidden.
		if(_itemManager.selectedItems.Count > 0) {
			selectItem[0].gameObject.SetActive(true);
			selectItem[0].sprite = _itemManager.selectedItems[0].itemIcon;
		} else {
			selectItem[0].gameObject.SetActive(false);
		}
		if(_itemManager.selectedItems.Count > 1) {
			selectItem[1].gameObject.SetActive(true);
			selectItem[1].sprite = _itemManager.selectedItems[1].itemIcon;
		} else {
			selectItem[1].gameObject.SetActive(false);
		}
		if(_itemManager.selectedItems.Count > 2) {
			selectItem[2].gameObject.SetActive(true);
			selectItem[2].sprite = _itemManager.selectedItems[2].itemIcon;
		} else {
			selectItem[2].gameObject.SetActive(false);
		}


		Singleton<StringManager>.Instance.FontChange(scoreText, scoreTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(scorePlusRateText, scorePlusRateTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(coinPlusRateText, coinPlusRateTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(resultMaxComboText, resultMaxComboTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(resultScoreText, resultScoreTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(resultCoinText, resultCoinTextFontSize, 1.2f);
		// The label word comes from StringManager.stringList for the current countryIndex,
		// followed by ":0".
		scoreText.text = string.Format("{0}:0", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex]); //점수 0 : 타입으로 한번 초기화 시켜줌

		// Called after the sizes above are recorded because they pass bgmTextFontSize and
		// fxTextFontSize.
		bgmInit();
		fxInit();

		//화면 전환
		try {
			// Any exception from the fade is swallowed so the note schedule below is still set up.
			Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
		} catch {}

		// Each pair repeats every 4 beats and the four start one beat apart, so one pair launches
		// per beat; at 0.5 s per beat they first start at 0, 0.5, 1 and 1.5 s, and each pair
		// travels 2 beats plus beatDelay, back home before its next launch.
		InvokeRepeating("MoveNote1", 0f, beat * 4);
		InvokeRepeating("MoveNote2", beat, beat * 4);
		InvokeRepeating("MoveNote3", beat * 2, beat * 4);
		InvokeRepeating("MoveNote4", beat * 3, beat * 4);
	}

	/// <summary>
	/// When the app is backgrounded mid-play at normal speed, opens the pause popup with a
	/// zero-length fade and freezes time on its completion; the timeScale check keeps an already
	/// paused game from being paused again.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if(!(bool)musicEnd && pauseStatus && Time.timeScale == 1f) { //게임오버 상태가 아니고 일시정지 처리시에만 적용
			pausePopup.DOFade(1, 0f).OnComplete(() => {
				Time.timeScale = 0f;
				Singleton<SoundManager>.Instance.BGMPause();
				if((bool)feverMode) {
					Singleton<SoundManager>.Instance.FeverPause();
				}
			});
			pausePopup.blocksRaycasts = true;
		}
    }

	//마우스 & 터치 감지해서 넣어주기
	void Update() {
		//체력 감소 연출
		if(hpGage.value < hpGageBack.value) {
			// 20 units per second of scaled time, so the trailing bar freezes while paused.
			hpGageBack.value -= 20f * Time.deltaTime;
		} else if(hpGage.value != hpGageBack.value) {
			hpGageBack.value = hpGage.value;
		}

		//게임오버부터 버튼 누를 수 있을때까지의 연출에 사용
		if((bool)musicEnd && (bool)gameOver) { //게임오버 상태일때에만 적용되는 체크(중복 활성화 방지)
			//resultComplete가 한번만 실행되도록
			if(comboTween != null && !(bool)resultComplete && Input.GetMouseButtonDown(0)) {
				// Set first so the skip runs once; the comboTween check ignores taps until Result
				// has started counting up.
				resultComplete = true;
				// Kills the 1 second count-up without completing it, so the replacement 0.1 second
				// tween starts from the value on screen.
				comboTween.Kill(false);
				comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, maxCombo, 0.1f).OnUpdate(() => {
					resultMaxComboText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["MaxCombo"][(int)Singleton<AppInfomation>.Instance.countryIndex], resultCombo);
				});

				scoreTween.Kill(false);
				scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 0.1f).OnUpdate(() => {
					resultScoreText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], resultScore);
				});

				coinTween.Kill(false);
				coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, rewardCoin, 0.1f).OnUpdate(() => {
					resultCoinText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex], resultCoin);
				});
			}
		} else {
			//UI를 통하지 않은 Input 처리하기
			if(!_manager.IsPointerOverUIObject()) {
				if(Input.GetMouseButtonDown(0)) { //처음 눌렀을 때
					// A fresh press casts a ray from the pointer up to 100 units into the scene.
					ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					if(Physics.Raycast(ray, out hit, 100f)) {
						emptyClick = false;
						// Colored blocks and item blocks go to InBlock; a tag containing SCORPIUS
						// is excluded even if it also contains ITEM, and other tags are only
						// printed.
						if(hit.collider.tag.Equals("Y") || hit.collider.tag.Equals("R") || hit.collider.tag.Equals("G") || hit.collider.tag.Equals("B") ||
						   (hit.collider.tag.Contains("ITEM") && !hit.collider.tag.Contains("SCORPIUS"))) {
							_noMercyBlockManager.InBlock(hit.transform.gameObject);
						} else {
							print(hit.collider.tag);
						}
					} else { //비어있는 홈을 터치하였을 때 블럭 통째로 돌릴 수 있도록
						// An empty-space press starts a drag only in the Windows editor or with
						// exactly one touch, and not during fever, when FeverBackGround is
						// spinning the block set.
						if(Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1) {
							//이 조건들을 넣지 않으면 UI 조작할 때만 빠르게 처리가 돼서 UI 조작이 잘 되다 안되다 하는 문제가 있었습니다.
							if(!(bool)feverMode) {
								curClickPos = Input.mousePosition;
								prevClickPos = curClickPos;
								emptyClick = true;
							}
						}
					}
				} else if(Input.GetMouseButton(0) && emptyClick == true) { //누른 상태를 유지할 때
					if(Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1) {
						// Holding after an empty-space press turns the block set by the pointer's
						// frame-to-frame movement.
						BlockRotateSmooth();
					}
				} else if(Input.GetMouseButtonUp(0)) {
					// Release ends the drag, so the next hold does nothing until a new empty-space
					// press.
					emptyClick = false;
				}
			}

			//체력
			if(!(bool)musicEnd) {
				//bgm이 끝났으면 체력에 대한 연산 처리를 안해줌
				playTime += Time.deltaTime;
				// Drain waits for playTime to pass startDelay plus one beat and stops at 0; at 0
				// with fever off the else branch ends the game, so during fever the game over is
				// deferred until feverMode clears.
				if(hpGage.value > 0 && playTime > startDelay + beat) {
					hpGage.value -= hpDecrease * Time.deltaTime;

					// Below 30% of max, under 30 on a 100 gauge, the bar pulses to red and back
					// every half beat; once HP climbs back the pulse is killed and the color reset
					// to white.
					if(!DOTween.IsTweening(hpGageImage) && hpGage.value < hpGage.maxValue * 0.3f) {
						hpGageImage.DOColor(Color.red, (float)beat * 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
					} else if(DOTween.IsTweening(hpGageImage) && hpGage.value >= hpGage.maxValue * 0.3f) {
						hpGageImage.DOKill();
						hpGageImage.color = Color.white;
					}
				} else if(!(bool)feverMode && hpGage.value <= 0) {
					GameOver();
				}
				//점수 획득량
				totalScorePlusRate = (float)_itemManager.taurusScoreRate * (float)_itemManager.piscesScoreRate * (float)banScoreRate + userMaxStage; //다른 스코어 증가 아이템들 곱 + 외부 플러스하는 부분 플러스(아직 없음)
				// The paid score double adds a flat 1, so 1.56 becomes 2.56, shown as +156.00%.
				if((bool)Singleton<User>.Instance.GetScoreDouble()) { //인앱 결제시 수치형으로 적용
					totalScorePlusRate++;
				}
				if((float)totalScorePlusRate > 1f) {
					scorePlusRateText.text = string.Format("{0}+{1}%", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], (((float)totalScorePlusRate - 1f) * 100).ToString("0.00"));
				} else {
					scorePlusRateText.text = string.Empty;
				}
				//코인 획득량
				totalCoinPlusRate = (float)_itemManager.geminiCoinPlusRate * (float)_itemManager.piscesCoinPlusRate * (float)banCoinPlusRate; //다른 코인 증가 아이템들 곱
				if((bool)Singleton<User>.Instance.GetCoinDouble()) { //인앱 결제시 코인 적용
					totalCoinPlusRate = (float)totalCoinPlusRate * 2;
				}
				if((float)totalCoinPlusRate > 1f) {
					coinPlusRateText.text = string.Format("{0}+{1}%", Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex], (((float)totalCoinPlusRate - 1f) * 100).ToString("0.00"));
				} else {
					coinPlusRateText.text = string.Empty;
				}
			}
		}

		//ESC 키 적용
		if(Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade) {
			// After the game ends, Escape acts only once the result popup is fully shown and the
			// count-up has finished: it closes the empty-ad popup if open, otherwise starts
			// HomeCoroutine.
			if((bool)musicEnd) {
				if(!DOTween.IsTweening(resultPopup) && resultPopup.alpha == 1 && (bool)resultComplete) { //게임 끝나면 결과팝업 ESC키로 ON/OFF
	                if (!resultADEmptyPopup.activeSelf)
	                    StartCoroutine("HomeCoroutine");
					else
	                    resultADEmptyPopup.SetActive(false);
	            }
			}
			else if(!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1f) { //일반 재생 중
				// During play, Escape opens the pause popup when it is neither open nor animating,
				// with the same fade-then-freeze order as Pause.
				pausePopup.DOFade(1, 0.3f).OnComplete(() => { //일시정지 팝업 ON
					Time.timeScale = 0f;
					Singleton<SoundManager>.Instance.BGMPause();
					if((bool)feverMode) {
						Singleton<SoundManager>.Instance.FeverPause();
					}
				});
				pausePopup.blocksRaycasts = true;
			}
			else if(!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0f) {
				// Time is restored before the fade-out starts because DOTween tweens run on scaled
				// time by default and would not advance at timeScale 0; resuming makes the same
				// BGMPause and FeverPause calls used when pausing.
				Time.timeScale = 1f;
				Singleton<SoundManager>.Instance.BGMPause();
				if((bool)feverMode) {
					Singleton<SoundManager>.Instance.FeverPause();
				}
				pausePopup.DOFade(0, 0.3f).OnComplete(() => { //일시정지 팝업 OFF
					pausePopup.blocksRaycasts = false;
				});
			}
		}
	}

	/// <summary>
	/// Swipe turn: a horizontal move over 20 × standardRate pixels with under 50 × standardRate
	/// vertical drift turns the block set a quarter turn over one beat, rightward swipes by -90
	/// degrees of yaw and leftward by +90; at standardRate 1 a move 30 px right and 10 px up
	/// qualifies.
	/// </summary>
	void BlockRotate() { //스케일을 곱하지 않아도 만약을 위해 가로/세로 픽셀 증가량을 기준으로 넣어줌
        curClickPos = Input.mousePosition;
        distanceX = curClickPos.x - prevClickPos.x;
        distanceY = curClickPos.y - prevClickPos.y;
        if (distanceX > 20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate) {
            // A turn already in progress is not stacked, but the swipe still ends the drag.
            if (!DOTween.IsTweening(_noMercyBlockManager.blockSet))
                _noMercyBlockManager.blockSet.DORotate(_noMercyBlockManager.blockSet.eulerAngles + Vector3.down * 90, (float)beat);
            emptyClick = false;
        }
        else if (distanceX < -20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate) {
            if (!DOTween.IsTweening(_noMercyBlockManager.blockSet))
                _noMercyBlockManager.blockSet.DORotate(_noMercyBlockManager.blockSet.eulerAngles + Vector3.up * 90, (float)beat);
            emptyClick = false;
        }

        prevClickPos = curClickPos;
    }
	/// <summary>
	/// Free rotation: each pixel of horizontal movement since the last frame turns the block set
	/// one degree about its local Y axis, opposite to the drag, so 15 px right gives -15 degrees.
	/// </summary>
	void BlockRotateSmooth() {
        curClickPos = Input.mousePosition;
        distanceX = prevClickPos.x - curClickPos.x;
        _noMercyBlockManager.blockSet.Rotate(new Vector3(0, distanceX, 0));

        prevClickPos = curClickPos;
    }

	/// <summary>
	/// Builds the ban-color strip: non-NONE entries fill blockImage from index 0 in banOrder order,
	/// NONE entries are skipped with their index stored in banEmptyIndex, then the row is centered
	/// with 45 unit spacing scaled by screenRate.
	/// </summary>
	private void BanInit() { //금지된 블록에 대한 컨트롤
        if (banOrder.Length > 0) {
            int imageCount = 0;
            //순서대로 보이는 이미지 - (Y,R,G,B)순서로 보여지게(인덱스 0부터 초기화)
            for (int i = 0; i < banOrder.Length; i++) {
                if (banOrder[i] != Block.NONE) {
                    this.blockImage[imageCount].gameObject.SetActive(true);
                    switch (banOrder[i]) {
                        case Block.Y:
                            this.blockImage[imageCount].color = _manager.blockColors[0];
                            break;
                        case Block.R:
                            blockImage[imageCount].color = _manager.blockColors[1];
                            break;
                        case Block.G:
                            blockImage[imageCount].color = _manager.blockColors[2];
                            break;
                        case Block.B:
                            blockImage[imageCount].color = _manager.blockColors[3];
                            break;
                    }

                    imageCount++;
                }
                else {
                    // With several NONE entries the last one wins, and ShowBan shifts only indexes
                    // after it.
                    banEmptyIndex = i;
                }
            }

            // The first image's y is kept for the whole row; only x changes.
            float posY = blockImage[0].transform.localPosition.y;
            // One image sits at the center, two at ±22.5, three at -45, 0 and 45.
            if (imageCount == 1) {
                blockImage[0].transform.localPosition = new Vector3(0f, posY, 0f);
                blockImage[0].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(0f, posY, 0f);
                banImage[0].transform.localScale *= _manager.screenRate;
            }
            else if (imageCount == 2) {
                blockImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, posY, 0f);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, posY, 0f);
                blockImage[1].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, posY, 0f);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, posY, 0f);
                banImage[1].transform.localScale *= _manager.screenRate;
            }
            else if (imageCount == 3) {
                blockImage[0].transform.localPosition = new Vector3(-45f * _manager.screenRate, posY, 0f);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(0f, posY, 0f);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(45f * _manager.screenRate, posY, 0f);
                blockImage[2].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-45f * _manager.screenRate, posY, 0f);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(0f, posY, 0f);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(45f * _manager.screenRate, posY, 0f);
                banImage[2].transform.localScale *= _manager.screenRate;
            }
            else {
                // Four images, and also zero when every entry is NONE, use the four-slot layout at
                // ±22.5 and ±67.5, which needs four entries in both arrays.
                blockImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, posY, 0f);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, posY, 0f);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, posY, 0f);
                blockImage[2].transform.localScale *= _manager.screenRate;
                blockImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, posY, 0f);
                blockImage[3].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, posY, 0f);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, posY, 0f);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, posY, 0f);
                banImage[2].transform.localScale *= _manager.screenRate;
                banImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, posY, 0f);
                banImage[3].transform.localScale *= _manager.screenRate;
            }
        }
        else
        {
            // With an empty ban order the four images just take the four block colors, with no
            // layout or scaling.
            this.blockImage[0].color = _manager.blockColors[0];
            this.blockImage[1].color = _manager.blockColors[1];
            this.blockImage[2].color = _manager.blockColors[2];
            this.blockImage[3].color = _manager.blockColors[3];
        }
    }

	/// <summary>
	/// Tweens both notes of pair 0 to x = 0 over two beats at constant speed, activating each as
	/// its tween starts; only the second note's completion starts ArriveNote, as both share one
	/// duration.
	/// </summary>
	private void MoveNote1() {
		movingNote[0].transform.DOLocalMoveX(0, (float)beat * 2f).SetEase(Ease.Linear).OnStart(() => {
			movingNote[0].gameObject.SetActive(true);
		});
		movingNote[1].transform.DOLocalMoveX(0, (float)beat * 2f).SetEase(Ease.Linear).OnStart(() => {
			movingNote[1].gameObject.SetActive(true);
		}).OnComplete(() => {
			StartCoroutine(ArriveNote(0));
		});
	}

	/// <summary>
	/// Same as MoveNote1 for notes 2 and 3, finishing with ArriveNote(1).
	/// </summary>
	private void MoveNote2() {
		movingNote[2].transform.DOLocalMoveX(0, (float)beat * 2f).SetEase(Ease.Linear).OnStart(() => {
			movingNote[2].gameObject.SetActive(true);
		});
		movingNote[3].transform.DOLocalMoveX(0, (float)beat * 2f).SetEase(Ease.Linear).OnStart(() => {
			movingNote[3].gameObject.SetActive(true);
		}).OnComplete(() => {
			StartCoroutine(ArriveNote(1));
		});
	}

	private void MoveNote3() {
		movingNote[4].transform.DOLocalMoveX(0, (float)beat * 2f).SetEase(Ease.Linear).OnStart(() => {
			movingNote[4].gameObject.SetActive(true);
		});
		movingNote[5].transform.DOLocalMoveX(0, (float)beat * 2f).SetEase(Ease.Linear).OnStart(() => {
			movingNote[5].gameObject.SetActive(true);
		}).OnComplete(() => {
			StartCoroutine(ArriveNote(2));
		});
	}

	private void MoveNote4() {
		movingNote[6].transform.DOLocalMoveX(0, (float)beat * 2f).SetEase(Ease.Linear).OnStart(() => {
			movingNote[6].gameObject.SetActive(true);
		});
		movingNote[7].transform.DOLocalMoveX(0, (float)beat * 2f).SetEase(Ease.Linear).OnStart(() => {
			movingNote[7].gameObject.SetActive(true);
		}).OnComplete(() => {
			StartCoroutine(ArriveNote(3));
		});
	}

	/// <summary>
	/// Waits beatDelay after a pair reaches the center, then hides it and moves it back to
	/// notePosition, ready for its next launch.
	/// </summary>
	private IEnumerator ArriveNote(int index) {
		yield return new WaitForSeconds((float)beatDelay);

		switch(index) {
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
	/// One ban step that restarts itself by name at the end, forming a loop that stops once
	/// musicEnd is true; an empty banOrder clears the ban and both rates and ends at once.
	/// </summary>
	private IEnumerator RandomBan() {
        if(banOrder.Length == 0) {
			banBlock = Block.NONE;
			banScoreRate = banScoreRates[0];
			banCoinPlusRate = banCoinPlusRates[0];
			yield break;
        } else if(banOrder.Length > 0 && !(bool)musicEnd) {
			if (banBlock != banOrder[banIndex]) {
				// The warning plays only when the next color differs from the current ban; each
				// image fades over 5 yoyo loops of 0.6 s, matching the 3 s wait below, and the odd
				// loop count leaves it fully visible.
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
					// A NONE entry shows no warning sprite and leads to a step with no ban.
					default:
						warning[0].color = _manager.colorA;
						break;
				}
			}

			yield return new WaitForSeconds(3f);
			
			// Applies the new ban after the warning: the warnings fade out over 1 s, banBlock is
			// updated and ShowBan swaps the materials.
			if (banBlock != banOrder[banIndex]) {
				warning[0].DOFade(0f, 1f).SetEase(Ease.Linear);
				warning[1].DOFade(0f, 1f).SetEase(Ease.Linear);
				banBlock = banOrder[banIndex];
				ShowBan();
			}

			// Recorded after ShowBan so ShowBan still sees the previous step's index and can
			// restore that color.
			if (banIndex != -1)
				banPrevIndex = banIndex;

			// Advances with wrap-around; with four entries index 3 goes back to 0.
			banIndex++; //밴 블록 인덱스 증가
			if (banIndex >= banOrder.Length)
				banIndex = 0;

			// Waits the rest of the step so the whole step lasts banChangeTime seconds.
			yield return new WaitForSeconds(banChangeTime - 3);

			StartCoroutine("RandomBan"); //밴 블록 랜덤으로 보이게 하는 코루틴 실행
		}
    }

	/// <summary>
	/// Applies the ban at banIndex: sets both rates, gives every block of that color the ban
	/// material and unselected ones the ban inner material, shows the matching banImage, then
	/// restores the banPrevIndex color to normal materials.
	/// </summary>
	private void ShowBan() { //블럭 보이기
		// temp maps a banOrder index to a banImage index by skipping the gap; with banOrder {Y,
		// NONE, G, B}, banEmptyIndex is 1, so G at index 2 uses image 1, the slot BanInit gave G.
		int temp = banIndex;
		if(banIndex > banEmptyIndex) { //블럭 사이에 빈칸이 있을 시 인덱스 -1
			temp = banIndex - 1;
		}
		// Hides four images, so banImage needs at least four entries.
		for(int i = 0; i < 4; i++) { //순서대로 보이는 이미지 - 모두 비활성화 후 랜덤 인덱스에 의한 활성화
			banImage[i].gameObject.SetActive(false);
		}
		
        switch (banOrder[this.banIndex]) {
            case Block.Y:
				banScoreRate = banScoreRates[1];
				banCoinPlusRate = banCoinPlusRates[1];
				//Ban Y
				for(int i = 0; i < _noMercyBlockManager.yBlockLists.Count; i++)
					_noMercyBlockManager.yBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterialBan[0];
				for(int i = 0; i < _noMercyBlockManager.yBlockLists.Count; i++) {
					// Selected blocks keep their current inner material; only their outer renderer
					// changes.
					if (!_noMercyBlockManager.yBlockLists[i].selected)
						_noMercyBlockManager.yBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialInBan[0];
				}
                banImage[temp].gameObject.SetActive(true); //해당 인덱스 밴 블록 이미지 활성화
                break;
            case Block.R:
				banScoreRate = banScoreRates[2];
				banCoinPlusRate = banCoinPlusRates[2];
				//Ban R
				for(int i = 0; i < _noMercyBlockManager.rBlockLists.Count; i++)
					_noMercyBlockManager.rBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterialBan[1];
				for(int i = 0; i < _noMercyBlockManager.rBlockLists.Count; i++) {
					if(!_noMercyBlockManager.rBlockLists[i].selected)
						_noMercyBlockManager.rBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialInBan[1];
				}
				banImage[temp].gameObject.SetActive(true); //해당 인덱스 밴 블록 이미지 활성화
				break;
            case Block.G:
				banScoreRate = banScoreRates[3];
				banCoinPlusRate = banCoinPlusRates[3];
				//Ban G
				for(int i = 0; i < _noMercyBlockManager.gBlockLists.Count; i++)
					_noMercyBlockManager.gBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterialBan[2];
				for(int i = 0; i < _noMercyBlockManager.gBlockLists.Count; i++) {
					if (!_noMercyBlockManager.gBlockLists[i].selected)
						_noMercyBlockManager.gBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialInBan[2];
				}
				banImage[temp].gameObject.SetActive(true); //해당 인덱스 밴 블록 이미지 활성화
				break;
            case Block.B:
				banScoreRate = banScoreRates[4];
				banCoinPlusRate = banCoinPlusRates[4];
				//Ban B
				for(int i = 0; i < _noMercyBlockManager.bBlockLists.Count; i++)
					_noMercyBlockManager.bBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterialBan[3];
				for(int i = 0; i < _noMercyBlockManager.bBlockLists.Count; i++) {
					if (!_noMercyBlockManager.bBlockLists[i].selected)
						_noMercyBlockManager.bBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialInBan[3];
				}
				banImage[temp].gameObject.SetActive(true); //해당 인덱스 밴 블록 이미지 활성화
				break;
            // A NONE entry bans nothing and resets both rates to 1.
            default:
				banScoreRate = banScoreRates[0];
				banCoinPlusRate = banCoinPlusRates[0];
				break;
        }

		//이전 밴 블럭 효과 지워주기
		if(banPrevIndex >= 0) {
			// Restores the previous entry's color after the new ban is applied; because RandomBan
			// skips ShowBan when the color would not change, the color restored here differs from
			// the one just banned.
			switch(banOrder[banPrevIndex]) {
				case Block.Y:
					for(int i = 0; i < _noMercyBlockManager.yBlockLists.Count; i++)
						_noMercyBlockManager.yBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterial[0];
					for(int i = 0; i < _noMercyBlockManager.yBlockLists.Count; i++) {
						if (!_noMercyBlockManager.yBlockLists[i].selected)
							_noMercyBlockManager.yBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialIn[0];
					}
					break;
				case Block.R:
					for(int i = 0; i < _noMercyBlockManager.rBlockLists.Count; i++)
						_noMercyBlockManager.rBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterial[1];
					for(int i = 0; i < _noMercyBlockManager.rBlockLists.Count; i++) {
						if (!_noMercyBlockManager.rBlockLists[i].selected)
							_noMercyBlockManager.rBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialIn[1];
					}
					break;
				case Block.G:
					for(int i = 0; i < _noMercyBlockManager.gBlockLists.Count; i++)
						_noMercyBlockManager.gBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterial[2];
					for(int i = 0; i < _noMercyBlockManager.gBlockLists.Count; i++) {
						if (!_noMercyBlockManager.gBlockLists[i].selected)
							_noMercyBlockManager.gBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialIn[2];
					}
					break;
				case Block.B:
					for(int i = 0; i < _noMercyBlockManager.bBlockLists.Count; i++)
						_noMercyBlockManager.bBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterial[3];
					for(int i = 0; i < _noMercyBlockManager.bBlockLists.Count; i++) {
						if (!_noMercyBlockManager.bBlockLists[i].selected)
							_noMercyBlockManager.bBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialIn[3];
					}
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Ends the ban display: hides every banImage and restores materials for the color at
	/// banPrevIndex; it leaves banBlock and the rates as they are, and needs a RandomBan step to
	/// have run so banPrevIndex is a real index.
	/// </summary>
	public void ClearBan()
    {
		for(int i = 0; i < banImage.Length; i++) {
			banImage[i].gameObject.SetActive(false);
		}

		switch (this.banOrder[banPrevIndex]) {
			case Block.Y:
				for (int i = 0; i < _noMercyBlockManager.yBlockLists.Count; i++)
					_noMercyBlockManager.yBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterial[0];
				for(int i = 0; i < _noMercyBlockManager.yBlockLists.Count; i++) {
					if (!_noMercyBlockManager.yBlockLists[i].selected)
						_noMercyBlockManager.yBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialIn[0];
				}
				break;
			case Block.R:
				for (int i = 0; i < _noMercyBlockManager.rBlockLists.Count; i++)
					_noMercyBlockManager.rBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterial[1];
				for(int i = 0; i < _noMercyBlockManager.rBlockLists.Count; i++) {
					if (!_noMercyBlockManager.rBlockLists[i].selected)
						_noMercyBlockManager.rBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialIn[1];
				}
				break;
			case Block.G:
				for (int i = 0; i < _noMercyBlockManager.gBlockLists.Count; i++)
					_noMercyBlockManager.gBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterial[2];
				for(int i = 0; i < _noMercyBlockManager.gBlockLists.Count; i++) {
					if (!_noMercyBlockManager.gBlockLists[i].selected)
						_noMercyBlockManager.gBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialIn[2];
				}
				break;
			case Block.B:
				for (int i = 0; i < _noMercyBlockManager.bBlockLists.Count; i++)
					_noMercyBlockManager.bBlockLists[i].blockRenderer.material = _noMercyBlockManager.blockMaterial[3];
				for(int i = 0; i < _noMercyBlockManager.bBlockLists.Count; i++) {
					if (!_noMercyBlockManager.bBlockLists[i].selected)
						_noMercyBlockManager.bBlockLists[i].blockChildRenderer.material = _noMercyBlockManager.blockMaterialIn[3];
				}
				break;
			default:
				break;
		}
    }

	/// <summary>
	/// Shows the special-combo popup for combo.Count: running tweens are killed so a new combo
	/// restarts it, scale and alpha are set to 0, the image and "X" count grow and fade in over 0.8
	/// s, then snap to scale 0 and fade out over another 0.8 s.
	/// </summary>
	public void ComboEffect() {
        float time = 0.8f;
		int temp = this._noMercyBlockManager.combo.Count;

		//이전 효과가 진행중이라면 취소시켜주기
		_combo.transform.DOKill(false);
		_combo.DOKill(false);
		_comboSizeRed.transform.DOKill(false);
		_comboSizeRed.DOKill(false);
		_comboSizeYellow.DOKill(false);

		//공통 셋팅값
		_combo.transform.DOScale(0f, 0f);
		_comboSizeRed.transform.DOScale(0f, 0f);
		_comboSizeRed.DOFade(0f, 0f);
		_comboSizeYellow.DOFade(0f, 0f);
		_comboSizeRed.text = "X" + temp;
		_comboSizeYellow.text = "X" + temp;

		//동작 코드 작성
		_combo.transform.DOScale(Vector3.one, time).OnComplete(() => { //콤보 이미지 ON
			_combo.transform.DOScale(0f, 0f);
		});
		_combo.DOFade(1f, time).OnComplete(() => { //콤보 이미지 OFF
			_combo.DOFade(0f, time);
		});
		
		_comboSizeRed.transform.DOScale(Vector3.one, time).OnComplete(() => { //콤보 수치 이미지 NumRed ON
			_comboSizeRed.transform.DOScale(0f, 0f);
		});
        _comboSizeRed.DOFade(1f, time).OnComplete(() => { //콤보 수치 이미지 NumRed OFF
			_comboSizeRed.DOFade(0f, time);
		});
        _comboSizeYellow.DOFade(1f, time).OnComplete(() => { //콤보 수치 이미지 NumYellow OFF
			_comboSizeYellow.DOFade(0f, time);
		});
		
		// maxCombo only rises, so it ends as the largest combo shown.
		if((int)maxCombo < temp) {
			maxCombo = temp;
		}
	}

	/// <summary>
	/// Same popup pattern as ComboEffect for feverCombo, at 0.3 s per phase.
	/// </summary>
	public void FeverEffect() {
        float time = 0.3f;

		//이전 효과가 진행중이라면 취소시켜주기
		_feverSizeRed.transform.DOKill(false);
		_feverSizeRed.DOKill(false);
		_feverSizeYellow.DOKill(false);

		//공통 셋팅값
		_feverSizeRed.transform.DOScale(0f, 0f);
		_feverSizeRed.DOFade(0f, 0f);
		_feverSizeYellow.DOFade(0f, 0f);
        _feverSizeRed.text = "X" + feverCombo;
        _feverSizeYellow.text = "X" + feverCombo;

		//동작 코드 작성
		_feverSizeRed.transform.DOScale(Vector3.one, time).OnComplete(() => { //피버 수치 이미지 NumRed ON
			_feverSizeRed.transform.DOScale(0f, 0f);
		});
        _feverSizeRed.DOFade(1f, time).OnComplete(() => { //피버 수치 이미지 NumRed OFF
			_feverSizeRed.DOFade(0f, time);
		});
        _feverSizeYellow.DOFade(1f, time).OnComplete(() => { //피버 수치 이미지 NumYellow OFF
			_feverSizeYellow.DOFade(0f, time);
		});
    }

    /// <summary>
    /// MISS popup in the same pattern; it shares its two texts with IncorrectEffect, so either call
    /// cuts off the other's animation.
    /// </summary>
    public void MissEffect() {
        float time = 0.3f;

		//이전 효과가 진행중이라면 취소시켜주기
		_missSizeRed.transform.DOKill(false);
		_missSizeRed.DOKill(false);
		_missSizeWhite.DOKill(false);

		//공통 셋팅값
		_missSizeRed.transform.DOScale(0f, 0f);
		_missSizeRed.DOFade(0f, 0f);
		_missSizeWhite.DOFade(0f, 0f);
        _missSizeRed.text = "MISS";
        _missSizeWhite.text = "MISS";

		//동작 코드 작성
		_missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(() => { //미스 수치 이미지 NumRed ON
			_missSizeRed.transform.DOScale(0f, 0f);
		});
        _missSizeRed.DOFade(1f, time).OnComplete(() => { //미스 수치 이미지 NumRed OFF
			_missSizeRed.DOFade(0f, time);
		});
        _missSizeWhite.DOFade(1f, time).OnComplete(() => { //미스 수치 이미지 NumYellow OFF
			_missSizeWhite.DOFade(0f, time);
		});
    }

    /// <summary>
    /// Same as MissEffect with the text INCORRECT.
    /// </summary>
    public void IncorrectEffect() {
        float time = 0.3f;
		
		//이전 효과가 진행중이라면 취소시켜주기
		_missSizeRed.transform.DOKill(false);
		_missSizeRed.DOKill(false);
		_missSizeWhite.DOKill(false);

		//공통 셋팅값
		_missSizeRed.transform.DOScale(0f, 0f);
		_missSizeRed.DOFade(0f, 0f);
		_missSizeWhite.DOFade(0f, 0f);
        _missSizeRed.text = "INCORRECT";
        _missSizeWhite.text = "INCORRECT";

		//동작 코드 작성
		_missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(() => { //미스 수치 이미지 NumRed ON
			_missSizeRed.transform.DOScale(0f, 0f);
		});
        _missSizeRed.DOFade(1f, time).OnComplete(() => { //미스 수치 이미지 NumRed OFF
			_missSizeRed.DOFade(0f, time);
		});
        _missSizeWhite.DOFade(1f, time).OnComplete(() => { //미스 수치 이미지 NumYellow OFF
			_missSizeWhite.DOFade(0f, time);
		});
    }

    /// <summary>
    /// Kills color tweens on all eight notes, tints them with the block's color and fades them back
    /// to white over 0.5 s; for a color not listed they keep their current color and still fade to
    /// white.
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
	/// Adds count entries of a color to the block manager's feverCombo list only when the list is
	/// empty or ends with a different color, so repeating a color adds nothing; it then rebuilds
	/// feverTime and the gauge colors from the first temp entries.
	/// </summary>
	public void FeverAdd(Block block, int count = 1) { //8소서까지(모든 소서가 1칸씩 다 차면 8소서가 되므로) 채우고 9소서 이후는 불빛 흐름으로 연출
        if (this._noMercyBlockManager.feverCombo.Count == 0 || this._noMercyBlockManager.feverCombo[this._noMercyBlockManager.feverCombo.Count - 1] != block) {
            // The new entry count, capped at 11 to match gauge slots 0 to 10.
            int temp = this._noMercyBlockManager.feverCombo.Count + count;
            if(temp > 11) {
				temp = 11;
            }

            // feverTime is rebuilt from scratch on each call rather than added to.
            feverTime = 0;
            for(int i = 0; i < count; i++) {
                this._noMercyBlockManager.feverCombo.Add(block);
            }

            for(int i = 0; i < temp; i++) {
                // Slot temp-1-i puts the oldest entry in the highest slot and the newest in slot
                // 0; adding Y to an empty list fills slot 0 with Y for 0.1, then adding R moves Y
                // to slot 1, puts R in slot 0 and gives 0.36.
                Block chk = this._noMercyBlockManager.feverCombo[i];
                switch(chk) {
                    case Block.Y:
                        feverTime += 0.1f;
						_feverGauge[temp - 1 - i].DOColor(_manager.blockColors[0], (float)beat);
                        break;
                    case Block.R:
                        feverTime += 0.26f;
						_feverGauge[temp - 1 - i].DOColor(_manager.blockColors[1], (float)beat);
                        break;
                    case Block.G:
                        feverTime += 0.48f;
						_feverGauge[temp - 1 - i].DOColor(_manager.blockColors[2], (float)beat);
                        break;
                    case Block.B:
                        feverTime += 0.8f;
						_feverGauge[temp - 1 - i].DOColor(_manager.blockColors[3], (float)beat);
                        break;
                    default:
                        feverTime += 1f;
                        _feverGauge[temp - 1 - i].DOColor(Color.magenta, (float)beat);
                        break;
                }

                if(i < count) {
                    _feverGauge[temp - 1 - i].DOFade(1f, (float)beat);
                }
            }
        }
    }

	/// <summary>
	/// Starts fever when feverCombo holds at least feverCount entries and music is still playing;
	/// FeverOn's FeverClear empties the list, so it will not fire again until the gauge refills.
	/// </summary>
	public void FeverCheck() {
        if(this._noMercyBlockManager.feverCombo.Count >= feverCount && !(bool)musicEnd) {
            print("FEVER!!");
            feverTime += feverBaseTime;
            StartCoroutine("FeverOn");
        }
    }

    /// <summary>
    /// Runs one fever phase: disables the notes' Image components while their tweens keep moving,
    /// plays fever music, starts the background loop and the block manager's FeverBlockSpawn, then
    /// after feverTime + virgoFeverTimePlus - 3.3 s fades music and background over 3.3 s and ends
    /// fever 3 s later; feverTime 6.64 with no Virgo bonus waits 3.34 s and ends at 6.34 s.
    /// </summary>
    private IEnumerator FeverOn() {
		for(int i=0; i<movingNote.Length; i++) {
			movingNote[i].enabled = false;
		}
        Singleton<SoundManager>.Instance.FeverPlay();
        _noMercyBlockManager.FloorChange(Block.NONE);
        feverMode = true;

        _fever.DOFade(1f, 0.3f);
        // The shake spans the whole planned fever length.
        _fever.transform.DOShakePosition((float)feverTime + _itemManager.virgoFeverTimePlus, 10f, 10, 90f);
        _feverBackground[0].gameObject.SetActive(true);
        _feverBackground[1].gameObject.SetActive(true);
        _feverBackground[0].GetComponent<Image>().DOFade(1f, 0.3f);
        _feverBackground[1].GetComponent<Image>().DOFade(1f, 0.3f);

        StartCoroutine("FeverBackGround");
        _noMercyBlockManager.StartCoroutine("FeverBlockSpawn");

        // FeverClear(true) hides the gauge and empties the list but keeps feverTime, which the
        // wait below still reads.
        FeverClear(true);

        // With the 5 s base added in FeverCheck this wait is at least 1.7 s when
        // virgoFeverTimePlus is zero.
        yield return new WaitForSeconds((float)feverTime + _itemManager.virgoFeverTimePlus - 3.3f);

        Singleton<SoundManager>.Instance.feverAudio.DOFade(0, 3.3f).SetEase(Ease.Linear);
        _feverBackground[0].GetComponent<Image>().DOFade(0f, 3.3f).OnComplete(()=> {
            _feverBackground[0].gameObject.SetActive(false);
        });
        _feverBackground[1].GetComponent<Image>().DOFade(0f, 3.3f).OnComplete(()=> {
            _feverBackground[1].gameObject.SetActive(false);
        });

        yield return new WaitForSeconds(3f);

        // Fever music stops 0.3 s before the 3.3 s fades end.
        Singleton<SoundManager>.Instance.FeverStop();
        
        // Clearing feverMode lets FeverBackGround's next restart find it false, and the
        // StopCoroutine call below ends any pending run by name.
        feverMode = false;
        feverTime = 0;
        feverCombo = 0;
        
        StopCoroutine("FeverBackGround");
        _noMercyBlockManager.StopCoroutine("FeverBlockSpawn");
        _fever.DOFade(0f, 0.3f);
        _fever.transform.DOKill(false);
        // Turns the spun block set back to zero rotation over 0.3 s; FastBeyond360 lets the tween
        // rotate past 360 degrees.
        _noMercyBlockManager.blockSet.DORotate(Vector3.zero, 0.3f, RotateMode.FastBeyond360);
        _feverGaugeTransform.gameObject.SetActive(true);
		for(int i=0; i<movingNote.Length; i++) {
			movingNote[i].enabled = true;
		}
    }

    /// <summary>
    /// One frame of the fever background: both panels move up 1000 units per second, a panel
    /// reaching y 1280 is placed 1280 below the other so they leapfrog, and the block set spins 400
    /// degrees per second; it restarts itself by name until feverMode is false or StopCoroutine
    /// ends it.
    /// </summary>
    private IEnumerator FeverBackGround() {
        if(feverMode) {
            _feverBackground[0].localPosition += Vector3.up * 1000 * Time.deltaTime;
            _feverBackground[1].localPosition += Vector3.up * 1000 * Time.deltaTime;
            if (_feverBackground[0].localPosition.y >= 1280f)
                _feverBackground[0].localPosition = _feverBackground[1].localPosition + Vector3.down * 1280;
            if (_feverBackground[1].localPosition.y >= 1280f)
                _feverBackground[1].localPosition = _feverBackground[0].localPosition + Vector3.down * 1280;
            _noMercyBlockManager.blockSet.Rotate(Vector3.up * 400f * Time.deltaTime);

            yield return null;
            StartCoroutine("FeverBackGround");
        }
    }

    /// <summary>
    /// Resets the fever gauge: slots from 1 up fade to invisible white, slot 0 returns to gray and
    /// feverCombo is emptied; with fever true the gauge is also hidden and feverTime kept for the
    /// running fever, otherwise feverTime is zeroed.
    /// </summary>
    public void FeverClear(bool fever = false) {
        for(int i = 1; i < _feverGauge.Length; i++) {
			_feverGauge[i].DOKill(false);
			_feverGauge[i].DOColor(Color.white, 0.3f);
			_feverGauge[i].DOFade(0f, 0.3f);
		}
		// DOKill here targets the Image, so the punch-scale loop on slot 0's transform from Start
		// keeps running.
		_feverGauge[0].DOKill(false);
		_feverGauge[0].DOColor(_manager.colorGray, 0.3f);
        if(fever)
            _feverGaugeTransform.gameObject.SetActive(false);
        else
            feverTime = 0;
        _noMercyBlockManager.feverCombo.Clear();
    }

    public void HpIncrease(int value) {
        // Healing is scaled by aquariusHealingRate × piscesHealingRate; 10 with rates 1.2 and 1
        // adds 12, and the slider clamps at its max.
        hpGage.value += value * ((float)_itemManager.aquariusHealingRate * (float)_itemManager.piscesHealingRate); //회복률(=Add - 체력에 대한 수치)
    }
    
    public void HpDecrease(int value) { //획득 시에 체력 깎이는 소서 체크용
        // Raw damage with no multiplier; the slider clamps at its min, and Update ends the game at
        // 0 outside fever.
        hpGage.value -= value;
    }

    public void HpPotion() {
        // Restores 30% of the max, 45 on a 150 gauge, then consumes the item flag and disables the
        // button so it works once per round.
        hpGage.value += hpGage.maxValue * 0.3f;
        _itemManager.disposableItem[2] = false;
        hpPotion.interactable = false;
    }

	public void GameOver() {
        // Ends play: CancelInvoke stops the four note schedules, the two flags switch Update to
        // result mode and stop RandomBan and FeverCheck, and DOTween.KillAll stops every running
        // tween before the ad and the result coroutine start.
        Singleton<CRTManager>.Instance.GameOverNoise();
		CancelInvoke(); //광고 호출이 겹칠 시 오류가 나기 때문에 invoke 실행 전부 취소
		musicEnd = true; //게임 끝
		gameOver = true; //게임 오버
        _noMercySoundManager.GameOverBGM();
		DOTween.KillAll(false);
        // The interstitial is skipped for users with the remove-ads flag.
        if(!(bool)Singleton<User>.Instance.GetRemoveAD()) {
            Singleton<ADManager>.Instance.ShowSimpleAD(0.5f);
        }
        StartCoroutine("Result");
	}

	//Result 값 실행시키기
	public IEnumerator Result() {
		// A second call does nothing while the result popup is showing or fading; otherwise it
		// fades the popup in over 0.3 s, starts the tick sound, grants rewardCoin and records a
		// new best before counting up combo, score and coins one second apart.
		if(!DOTween.IsTweening(resultPopup) && resultPopup.alpha != 1) {
			// Reset before the count-up so the result buttons stay locked until it finishes.
			resultComplete = false;
			resultPopup.DOFade(1, 0.3f);
			resultPopup.blocksRaycasts = true;
			yield return new WaitForSeconds(0.3f);

			StartCoroutine("ResultScoreSound");

			// Coins are granted in full here before any ad, which is why AdsComplete later adds
			// only the difference.
			Singleton<User>.Instance.AddUserCoin(rewardCoin);
			// Only a higher score replaces the stored best, updates the total and is sent to the
			// server.
			if(Singleton<User>.Instance.GetUserNoMercyScore() < score) {
				Singleton<User>.Instance.SetUserNoMercyScore(score);
				Singleton<User>.Instance.SetUserTotalScore();
				Singleton<ServerInterface_Secure>.Instance.SetArcadeScore(2, score);
			}

			// Each later step checks resultComplete, so once a tap has skipped the count-up no new
			// 1 second tween is started.
			if(!(bool)resultComplete) {
				comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, maxCombo, 1f).SetEase(Ease.Linear).OnUpdate(() => {
					resultMaxComboText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["MaxCombo"][(int)Singleton<AppInfomation>.Instance.countryIndex], resultCombo);
				});
			}
			
			yield return new WaitForSeconds(1f);
			if(!(bool)resultComplete) {
				scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 1f).SetEase(Ease.Linear).OnUpdate(() => {
					resultScoreText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], resultScore);
				});
			}
			
			yield return new WaitForSeconds(1f);
			if(!(bool)resultComplete) {
				coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, rewardCoin, 1f).SetEase(Ease.Linear).OnUpdate(() => {
					resultCoinText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex], resultCoin);
				}).OnComplete(() => {
					// The coin count-up finishing is what unlocks the result buttons.
					resultComplete = true;
				});
			}
		}
	}
	/// <summary>
	/// Plays one tick every 0.1 s by restarting itself until resultComplete is set, about 30 ticks
	/// over a 3 s count-up.
	/// </summary>
	private IEnumerator ResultScoreSound() {
		_noMercySoundManager.PlayScore();
		yield return new WaitForSeconds(0.1f);

		if((bool)musicEnd && (bool)gameOver && !(bool)resultComplete) {
			StartCoroutine("ResultScoreSound");
		}
	}

	public void ViewAds() {
        // Works only after the count-up has finished and with network access; ad-free users get
        // the bonus directly, others request a rewarded ad with both GameOverResult overloads as
        // callbacks, and the empty popup shows when ShowRewardedAD returns false.
        if ((bool)resultComplete && Application.internetReachability != NetworkReachability.NotReachable)
        {
			if(!(bool)Singleton<User>.Instance.GetRemoveAD()) { //광고 제거 대상이 아닐 시 실행
				Singleton<SoundManager>.Instance.Click();
				if(!Singleton<ADManager>.Instance.ShowRewardedAD(GameOverResult, GameOverResult)) {
					resultADEmptyPopup.SetActive(true);
				}
			} else {
				AdsComplete();
			}
        }
    }

	public void CloseADEmptyPopup() {
        Singleton<SoundManager>.Instance.Click();
        resultADEmptyPopup.SetActive(false);
    }

    /// <summary>
    /// Callback for a ShowResult outcome: a finished ad grants the bonus, a skipped or failed one
    /// disables the ad button.
    /// </summary>
    private void GameOverResult(ShowResult result) { //16년 결과창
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
    /// Callback for AdFinishedEventArgs: a completed view grants the bonus, anything else disables
    /// the button; it then unsubscribes from onAdFinishedEvent so a later ad does not call it
    /// again.
    /// </summary>
    private void GameOverResult(AdFinishedEventArgs result) { //17년 결과창
        if (result.IsCompletedView) {
            Debug.Log("The ad was successfully shown.");
            AdsComplete();
        }
        else {
            Debug.LogError("The ad failed to be shown.");
            AdsInComplete();
        }
        Debug.Log(result.TimeWatched + " / " + result.TotalDuration);
        Vungle.onAdFinishedEvent -= GameOverResult;
    }

	/// <summary>
	/// Picks a random coin multiplier, shows base, multiplier and total, swaps the ad button for
	/// the bonus panel and grants the extra coins.
	/// </summary>
	public void AdsComplete() { //광고 보기 완료 시
        // Draws a value in [0, 100] and maps it by cumulative thresholds to 1.5x, 2x, 3x, 4x, 5x,
        // 6x, 7x, 8x or 9x with widths of 20, 17.78, 15.55, 13.34, 11.11, 8.89, 6.66, 4.45 and
        // 2.22 percent.
        ObscuredFloat adPercent = UnityEngine.Random.Range(0f, 100f);
        //광고 배율 랜덤 부여
        if(adPercent < 20f)
            adsRewardCoinRate = 1.5f;
        else if(adPercent < 37.78f)
            adsRewardCoinRate = 2f;
        else if(adPercent < 53.33f)
            adsRewardCoinRate = 3f;
        else if(adPercent < 66.67f)
            adsRewardCoinRate = 4f;
        else if(adPercent < 77.78f)
            adsRewardCoinRate = 5f;
        else if(adPercent < 86.67f)
            adsRewardCoinRate = 6f;
        else if(adPercent < 93.33f)
            adsRewardCoinRate = 7f;
        else if(adPercent < 97.78f)
            adsRewardCoinRate = 8f;
        else
            adsRewardCoinRate = 9f;
        
        // Rounded to the nearest integer; 37 coins at 1.5x gives 55.5, which Mathf.RoundToInt
        // turns into 56.
        int reCoin = Mathf.RoundToInt((rewardCoin * (float)adsRewardCoinRate));
        resultAdsText1.text = string.Format("{0} X {1}", rewardCoin, adsRewardCoinRate);
        resultAdsText2.text = string.Format("TOTAL {0}", reCoin);
        resultAdsButton.gameObject.SetActive(false);
        resultAD.gameObject.SetActive(true);
        // Adds only reCoin - rewardCoin because Result already granted the base; in the example
        // that is 56 - 37 = 19.
        Singleton<User>.Instance.AddUserCoin(reCoin - (int)rewardCoin);
    }

	public void AdsInComplete() { //광고 보기를 끝까지 보지 않았을 경우
        // Disables the Button component rather than hiding it, so the button stays visible but
        // stops responding.
        resultAdsButton.enabled = false;
    }

	//버튼 연결------------------------------------

	//Retry
	public void Retry() {
        // Ignored during a screen fade; allowed during play or after the count-up finishes, but
        // not in between.
        if(!Singleton<ScreenFade>.Instance.fade) {
			Singleton<SoundManager>.Instance.Click();

			if(((bool)musicEnd && (bool)gameOver && (bool)resultComplete) || !(bool)musicEnd) { //게임 종료 상태일 resultComplete = false인 경우를 제외하고 버튼 사용
				if((bool)feverMode) {
					Singleton<SoundManager>.Instance.FeverStop();
				}
				// Restores normal time so the 0.5 s WaitForSeconds in RetryCoroutine, which counts
				// scaled time, can elapse when leaving from the pause popup.
				Time.timeScale = 1f;
				StartCoroutine("RetryCoroutine");
			}
		}
	}
	/// <summary>
	/// Fades out, waits 0.5 s, then stores the target scene in Manager.loadingSceneName and loads
	/// the Loading scene.
	/// </summary>
	private IEnumerator RetryCoroutine() {
		//화면 전환
		try {
			// A failing fade is ignored so the scene change still happens.
			Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
		} catch {}
        yield return new WaitForSeconds(0.5f);
		_manager.loadingSceneName = "06_NoMercyLobby";
		SceneManager.LoadScene("Loading");
	}

	//Pause
	public void Pause() {
        // Button version of the Escape pause toggle with a click sound; it checks only the fade
        // state and the popup, not musicEnd.
        if(!Singleton<ScreenFade>.Instance.fade) {
			Singleton<SoundManager>.Instance.Click();

			if(!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1f) { //일시정지
				pausePopup.DOFade(1, 0.3f).OnComplete(() => {
					Time.timeScale = 0f;
					Singleton<SoundManager>.Instance.BGMPause();
					if((bool)feverMode) {
						Singleton<SoundManager>.Instance.FeverPause();
					}
				});
				pausePopup.blocksRaycasts = true;
			}
			else if(!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0f) { //일시정지 종료
				// timeScale is restored before the fade-out for the same reason as in Update: the
				// fade would not advance at 0.
				Time.timeScale = 1f;
				Singleton<SoundManager>.Instance.BGMPause();
				if((bool)feverMode) {
					Singleton<SoundManager>.Instance.FeverPause();
				}
				pausePopup.DOFade(0, 0.3f).OnComplete(() => {
					pausePopup.blocksRaycasts = false;
				});
			}
		}
	}

	//Home
	public void Home() {
        // Same guard and cleanup as Retry, leading to HomeCoroutine instead.
        if(!Singleton<ScreenFade>.Instance.fade) {
			Singleton<SoundManager>.Instance.Click();

			if(((bool)musicEnd && (bool)gameOver && (bool)resultComplete) || !(bool)musicEnd) { //게임 종료 상태일 resultComplete = false인 경우를 제외하고 버튼 사용
				if((bool)feverMode) {
					Singleton<SoundManager>.Instance.FeverStop();
				}
				Time.timeScale = 1f;
				StartCoroutine("HomeCoroutine");
			}
		}
	}
	/// <summary>
	/// Same steps as RetryCoroutine with the 05_ArcadeSelect target.
	/// </summary>
	private IEnumerator HomeCoroutine() {
		//화면 전환
		try {
			Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
		} catch {}
		yield return new WaitForSeconds(0.5f);
		_manager.loadingSceneName = "05_ArcadeSelect";
		SceneManager.LoadScene("Loading");
	}

	//MyItem
	public void MyItem() {
        // Unlike Retry and Home, usable only on the finished result screen, not during play.
        if(!Singleton<ScreenFade>.Instance.fade) {
			Singleton<SoundManager>.Instance.Click();

			if((bool)musicEnd && (bool)resultComplete) { //게임 종료 상태일 resultComplete = false인 경우를 제외하고 버튼 사용
				if((bool)feverMode) {
					Singleton<SoundManager>.Instance.FeverStop();
				}
				Time.timeScale = 1f;
				StartCoroutine("MyItemCoroutine");
			}
		}
	}
	/// <summary>
	/// Same steps as RetryCoroutine with the 09_MyItem target.
	/// </summary>
	private IEnumerator MyItemCoroutine() {
		//화면 전환
		try {
			Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
		} catch {}
		yield return new WaitForSeconds(0.5f);
		_manager.loadingSceneName = "09_MyItem";
		SceneManager.LoadScene("Loading");
	}

	/// <summary>
	/// Flips the BGM flag, refreshes its label, applies the audio settings and saves the flag in
	/// ObscuredPrefs under SoundBGM; the click plays before the change.
	/// </summary>
	public void BGM() {
        if(!Singleton<ScreenFade>.Instance.fade) {
			Singleton<SoundManager>.Instance.Click();
			
			if (Singleton<SoundManager>.Instance.soundBGM)
				Singleton<SoundManager>.Instance.soundBGM = false;
			else
				Singleton<SoundManager>.Instance.soundBGM = true;
			
			bgmInit();
			Singleton<SoundManager>.Instance.AudioSetting();
			ObscuredPrefs.SetBool("SoundBGM", Singleton<SoundManager>.Instance.soundBGM);
		}
	}

	//Sound - FX on/off
	public void Sound() {
        // Flips the FX flag the same way, but plays the click only after the new setting is
        // applied, then saves it under SoundFX.
        if(!Singleton<ScreenFade>.Instance.fade) {
			if (Singleton<SoundManager>.Instance.soundFX)
				Singleton<SoundManager>.Instance.soundFX = false;
			else
				Singleton<SoundManager>.Instance.soundFX = true;

			fxInit();
			Singleton<SoundManager>.Instance.AudioSetting();
			Singleton<SoundManager>.Instance.Click();
			ObscuredPrefs.SetBool("SoundFX", Singleton<SoundManager>.Instance.soundFX);
		}
	}

	//BGM 초기화
	private void bgmInit() {
		// Rebuilds the label from the localized Bgm word and an On in yellow or Off in red, using
		// Unity rich-text color tags.
		Singleton<StringManager>.Instance.FontChange(bgmText, bgmTextFontSize, 1.2f);

		if (Singleton<SoundManager>.Instance.soundBGM)
			bgmText.text = string.Format("{0} <color=yellow>{1}</color>", Singleton<StringManager>.Instance.stringList["Bgm"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["On"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
		else
			bgmText.text = string.Format("{0} <color=red>{1}</color>", Singleton<StringManager>.Instance.stringList["Bgm"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["Off"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
	}

	//FX(Sound) 초기화
	private void fxInit() {
		// Same as bgmInit for the Sound word and the FX flag.
		Singleton<StringManager>.Instance.FontChange(fxText, fxTextFontSize, 1.2f);

		if (Singleton<SoundManager>.Instance.soundFX)
			fxText.text = string.Format("{0} <color=yellow>{1}</color>", Singleton<StringManager>.Instance.stringList["Sound"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["On"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
		else
			fxText.text = string.Format("{0} <color=red>{1}</color>", Singleton<StringManager>.Instance.stringList["Sound"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["Off"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
	}
}
