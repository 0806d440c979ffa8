/*
 * Runs one play session of a rhythm block-tapping mode. Start scales the UI to the screen, derives
 * beat timings from the background music's BPM, applies one-use and selected item buffs, and
 * starts four staggered repeating note animations. Each frame, Update drains HP, sends taps on
 * coloured blocks to the block manager or drag-rotates the block set, recomputes the score and
 * coin multipliers, and handles Escape for the pause and result popups. Public effect methods
 * animate combo, fever, miss and ban feedback, and fever runs as a coroutine that replaces the
 * gauge, background, music and block spawning. When HP reaches zero outside fever, GameOver stops
 * all scheduling and tweens, Result counts up and saves the totals, and an optional ad can
 * multiply the coins before Retry, Home or MyItem fade to the loading scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Derives from Singleton, so other scripts reach this controller through Instance. Most public
/// members below are shared state or entry points for them, and the ObscuredTypes fields keep
/// gameplay values in the Anti-Cheat Toolkit's obscured form rather than as plain numbers.
/// </summary>
public class OffBeatManager : Singleton<OffBeatManager>
{
    private Manager _manager;
    private ItemManager _itemManager;
    private OffBeatBlockManager _offBeatBlockManager;
    private OffBeatSoundManager _offBeatSoundManager;

    /// <summary>
    /// Cosines of the main camera's yaw and pitch, converted from degrees to radians and computed
    /// once in Start. No code in this class reads them, so they only serve as public values for
    /// other scripts.
    /// </summary>
    [NonSerialized] public ObscuredFloat cosX;
    [NonSerialized] public ObscuredFloat cosZ;

    // 일시정지
    public CanvasGroup pausePopup;
    public Transform pausePanel;
    public Text bgmText;
    /// <summary>
    /// Each `...FontSize` field holds the font size a Text had at scene start, captured in Start
    /// before the first FontChange call. That way every later FontChange call, including the ones
    /// in bgmInit and fxInit on each toggle, receives the same base size.
    /// </summary>
    int bgmTextFontSize;
    public Text fxText;
    int fxTextFontSize;

    // 결과
    public CanvasGroup resultPopup;
    public Transform resultPanel;
    public Text resultMaxComboText;
    int resultMaxComboTextFontSize;
    public Text resultScoreText;
    int resultScoreTextFontSize;
    public Text resultCoinText;
    int resultCoinTextFontSize;
    public Button resultAdsButton;
    public GameObject resultAD;
    public Text resultAdsText1;
    public Text resultAdsText2;
    public GameObject resultADEmptyPopup;

    // 게임
    public Slider hpGage;
    public Image hpGageImage;
    public Slider hpGageBack;
    /// <summary>
    /// HP lost per second once the start delay has passed, multiplied by Time.deltaTime in Update.
    /// For example, a gauge of 100 drains from full to empty in 10 seconds without healing.
    /// </summary>
    ObscuredFloat hpDecrease = 10;
    /// <summary>
    /// Set to 3 by the shield buff in Start and to 0 otherwise. The three feverShield icons are
    /// shown or hidden to match.
    /// </summary>
    [NonSerialized] public ObscuredInt feverShieldCount = 0;
    public Text scoreText;
    int scoreTextFontSize;
    public Image _fever;
    public Transform[] _feverBackground;
    public Transform _feverGaugeTransform;
    public Image[] _feverGauge;
    public Text _feverSizeRed;
    public Text _feverSizeYellow;
    public Image _combo;
    public Text _comboSizeRed;
    public Text _comboSizeYellow;
    public Text _missSizeRed;
    public Text _missSizeWhite;

    public Image[] movingNote;
    /// <summary>
    /// Starting local positions of the first two notes after screen scaling. ArriveNote returns
    /// every even-index note to [0] and every odd-index note to [1], so all four pairs share these
    /// two start points.
    /// </summary>
    Vector3[] notePosition = new Vector3[2];

    public Image[] blockImage;
    public Image[] banImage;
    public Image[] selectItem;
    public Image[] warning;
    /// <summary>
    /// One sprite per colour, indexed 0..3 for Y, R, G, B, matching the switch in RandomBan.
    /// </summary>
    public Sprite[] warningSprite = new Sprite[4];
    public Text scorePlusRateText;
    int scorePlusRateTextFontSize;
    public Text coinPlusRateText;
    int coinPlusRateTextFontSize;
    public Transform hpUp;
    public Image[] feverShield;
    public Image feverShieldEffect;
    public Image feverShieldEffectIn;
    public Image[] itemEffect;
    public Image[] itemInEffect;
    /// <summary>
    /// Original local position of the HP-buff icon. Start reads it before deciding the shield
    /// layout, so the shields can move into that slot when the HP buff is absent.
    /// </summary>
    Vector3 bufPosition;
    public Button hpPotion;
    public ParticleSystem[] floorParicle;

    Ray ray;
    RaycastHit hit;

    [NonSerialized] public int userMaxStage;
    [NonSerialized] public ObscuredFloat totalScorePlusRate;
    [NonSerialized] public ObscuredFloat totalCoinPlusRate;

    ObscuredFloat playTime = 0;
    /// <summary>
    /// The defaults assume 115 BPM: one beat is 60/115 ≈ 0.522 s and the start delay is 10 beats ≈
    /// 5.22 s. Start overwrites both from the actual BGM tempo, with startDelay becoming 15 beats.
    /// </summary>
    [NonSerialized] public ObscuredFloat beat = 60f / 115;
    [NonSerialized] public ObscuredFloat startDelay = 600f / 115;
    /// <summary>
    /// How long a note stays at the centre before ArriveNote hides it, set to 0.4 of a beat in
    /// Start.
    /// </summary>
    ObscuredFloat beatDelay;
    /// <summary>
    /// Length of one RandomBan cycle in seconds, which must be at least 3. The first 3 seconds are
    /// the warning phase and the rest is the time the ban is held, e.g. 10 gives 3 s of warning and
    /// 7 s of waiting before the next cycle.
    /// </summary>
    public ObscuredFloat banChangeTime = 10;
    public Block[] appearBlock;
    /// <summary>
    /// The order in which colours become banned. NONE entries leave a gap that BanInit records in
    /// banEmptyIndex, so ShowBan can map an order index to the right icon slot.
    /// </summary>
    public Block[] banOrder;
    [NonSerialized] public Block banBlock;
    /// <summary>
    /// -1 means no ban has been committed yet. RandomBan stores the index of the last committed
    /// cycle here, and ShowBan and ClearBan use it to restore that colour's normal materials.
    /// </summary>
    int banPrevIndex = -1;
    /// <summary>
    /// With the default 5, ShowBan applies no shift for any banIndex up to 5. A NONE entry lowers
    /// this value so later entries shift down one icon slot.
    /// </summary>
    int banEmptyIndex = 5;
    int banIndex;
    [NonSerialized] public ObscuredFloat banScoreRate = 1;
    [NonSerialized] public ObscuredFloat banCoinPlusRate = 1;
    /// <summary>
    /// Index 0 is the no-ban rate and 1..4 go with Y, R, G, B in ShowBan. Banning G, for example,
    /// multiplies the score and coin rates by 1.3.
    /// </summary>
    readonly ObscuredFloat[] banScoreRates = { 1, 1.1f, 1.3f, 1.5f, 1.7f };
    readonly ObscuredFloat[] banCoinPlusRates = { 1, 1.1f, 1.3f, 1.5f, 1.7f };
    /// <summary>
    /// Number of entries the fever combo list must reach before FeverCheck starts fever.
    /// </summary>
    [NonSerialized] public ObscuredInt feverCount = 10;
    /// <summary>
    /// Seconds added on top of the colour-based time that FeverAdd accumulates, when fever starts.
    /// </summary>
    ObscuredFloat feverBaseTime = 5;
    /// <summary>
    /// Rebuilt by FeverAdd from the combo list (Y 0.1, R 0.26, G 0.48, B 0.8, anything else 1
    /// second each). FeverCheck then adds the base time, and FeverOn uses the sum as the fever
    /// duration.
    /// </summary>
    [NonSerialized] public ObscuredFloat feverTime = 0;
    [NonSerialized] public ObscuredBool feverMode = false;
    [NonSerialized] public ObscuredInt feverCombo = 0;
    [NonSerialized] public ObscuredInt maxCombo = 0;
    [NonSerialized] public ObscuredInt score = 0;
    [NonSerialized] public ObscuredInt rewardCoin = 0;
    /// <summary>
    /// musicEnd alone stops HP drain, rate updates, new bans and fever starts. The result-skip tap
    /// in Update needs both this and gameOver, and GameOver sets both.
    /// </summary>
    [NonSerialized] public ObscuredBool musicEnd = false;
    ObscuredBool gameOver = false;
    Tweener comboTween;
    Tweener scoreTween;
    Tweener coinTween;
    /// <summary>
    /// Counters that the result tweens raise from 0 to the final values, while each tween's
    /// OnUpdate writes them into the result texts.
    /// </summary>
    int resultCombo, resultScore, resultCoin;
    ObscuredFloat adsRewardCoinRate = 1;
    /// <summary>
    /// Becomes true when the coin count-up finishes or a tap skips it. ViewAds, the result Escape
    /// path, and Retry, Home and MyItem after a game over all wait for it.
    /// </summary>
    ObscuredBool resultComplete = false;

    /// <summary>
    /// emptyClick is set when a press hits no collider outside fever and cleared on release, so
    /// only drags that began on empty space rotate the block set. prevClickPos and curClickPos hold
    /// the previous and current pointer positions for the drag.
    /// </summary>
    bool emptyClick = false;
    Vector3 prevClickPos;
    Vector3 curClickPos;
    float distanceX, distanceY;

    /// <summary>
    /// Runs before Start, so the Manager and ItemManager references are cached before Start reads
    /// screenRate, disposableItem and the selected items.
    /// </summary>
    private void Awake()
    {
        if (Manager.Instance == null)
        {
            // When no Manager instance exists yet, one is added to this object so the session can
            // still run.
            gameObject.AddComponent<Manager>();
        }

        if (_itemManager == null)
        {
            gameObject.AddComponent<ItemManager>();
        }

        // The Instance properties are read after any AddComponent call above, so the cached
        // references come from the components that are present.
        _manager = Manager.Instance;
        _itemManager = ItemManager.Instance;
    }

    /// <summary>
    /// The order matters here: positions and scales are multiplied by screenRate before
    /// notePosition and the ban layout read them, and beat must be known before BanInit and the
    /// InvokeRepeating calls that use it.
    /// </summary>
    void Start()
    {
        CRTManager.Instance.BasicNoise();

        _offBeatBlockManager = OffBeatBlockManager.Instance;
        _offBeatSoundManager = OffBeatSoundManager.Instance;

        // Converts the camera's Euler angles from degrees to radians before taking the cosine,
        // e.g. a pitch of 60° gives cosZ = 0.5.
        cosX = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.y);
        cosZ = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.x);

        // UI 위치 및 크기 세팅
        for (int i = 0; i < movingNote.Length; i++)
        {
            // Multiplies both position and scale, so each note keeps its place relative to the
            // screen centre as well as its size.
            movingNote[i].transform.localPosition *= _manager.screenRate;
            movingNote[i].transform.localScale *= _manager.screenRate;
        }

        // Captured after scaling, so ArriveNote resets notes to scaled start points and the next
        // slide covers the same scaled distance.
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

        // Sizes are read before the FontChange calls further down, so they hold the layout sizes
        // rather than the localised ones.
        scoreTextFontSize = scoreText.fontSize;
        scorePlusRateTextFontSize = scorePlusRateText.fontSize;
        coinPlusRateTextFontSize = coinPlusRateText.fontSize;
        bgmTextFontSize = bgmText.fontSize;
        fxTextFontSize = fxText.fontSize;
        resultMaxComboTextFontSize = resultMaxComboText.fontSize;
        resultScoreTextFontSize = resultScoreText.fontSize;
        resultCoinTextFontSize = resultCoinText.fontSize;
        
        // Example at 120 BPM: beat = 0.5 s, beatDelay = 0.2 s and startDelay = 7.5 s, so HP starts
        // draining after 8 s (startDelay plus one beat).
        beat = 60f / SoundManager.Instance.GetBGMInfo().BPM;
        beatDelay = beat * 0.4f;
        startDelay = beat * 15;

        // The highest stage minus 2, clamped at 0, and added directly to the score multiplier in
        // Update. A max stage of 5 adds 3, which shows as +300% on its own.
        userMaxStage = (int) User.Instance.GetMaxStage() - 2;
        if (userMaxStage < 0)
        {
            userMaxStage = 0;
        }

        // Must run after screen scaling and before any ban is shown, because ShowBan relies on the
        // icon slots that BanInit lays out.
        BanInit();

        // Slot 0 of the fever gauge pulses once per beat forever. Only DOTween.KillAll in GameOver
        // stops it.
        _feverGauge[0].transform.DOPunchScale(Vector3.one * 0.1f, beat, 1, 1).SetLoops(-1);

        bufPosition = hpUp.transform.localPosition;
        
        // HP 버프
        if (_itemManager.disposableItem[0])
        {
            _itemManager.disposableItem[0] = false;
            hpUp.gameObject.SetActive(true);
            
            // Raises the maximum by half, e.g. 100 becomes 150. Both the gauge and its trailing
            // back gauge start full at the new maximum so Update sees no gap between them.
            float maxHp = hpGage.maxValue * 1.5f;

            hpGage.maxValue = maxHp;
            hpGage.value = maxHp;
            hpGageBack.maxValue = maxHp;
            hpGageBack.value = maxHp;
        }
        else
        {
            hpUp.gameObject.SetActive(false);
        }

        // 보호막 버프
        if (_itemManager.disposableItem[1])
        {
            _itemManager.disposableItem[1] = false;
            feverShieldCount = 3;
            feverShield[0].gameObject.SetActive(true);
            feverShield[1].gameObject.SetActive(true);
            feverShield[2].gameObject.SetActive(true);
            
            // Without the HP buff its icon slot is empty, so the three shields shift left into it,
            // spaced 45 units apart from bufPosition.
            if (!hpUp.gameObject.activeSelf)
            {
                feverShield[0].transform.localPosition = bufPosition;
                feverShield[1].transform.localPosition = bufPosition + Vector3.right * 45;
                feverShield[2].transform.localPosition = bufPosition + Vector3.right * 90;
            }
        }
        else
        {
            feverShieldCount = 0;
            feverShield[0].gameObject.SetActive(false);
            feverShield[1].gameObject.SetActive(false);
            feverShield[2].gameObject.SetActive(false);
        }

        // HP 포션
        if (_itemManager.disposableItem[2])
        {
            _itemManager.disposableItem[2] = false;
            // The potion button is usable only when a potion was brought in. HpPotion turns it off
            // again after one use.
            hpPotion.interactable = true;
        }
        else
        {
            hpPotion.interactable = false;
        }

        // 타우러스 버프
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(1)))
        {
            _itemManager.Taurus(0);
        }

        // 버고 버프
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(5)))
        {
            _itemManager.Virgo(0);
        }

        // 피시스 버프
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(11)))
        {
            _itemManager.Pisces(0);
        }

        // Up to three selected-item icons are shown in order. Unused slots are hidden, so zero
        // selected items hides all three.
        if (_itemManager.selectedItems.Count > 0)
        {
            selectItem[0].gameObject.SetActive(true);
            selectItem[0].sprite = _itemManager.selectedItems[0].itemIcon;
        }
        else
        {
            selectItem[0].gameObject.SetActive(false);
        }

        if (_itemManager.selectedItems.Count > 1)
        {
            selectItem[1].gameObject.SetActive(true);
            selectItem[1].sprite = _itemManager.selectedItems[1].itemIcon;
        }
        else
        {
            selectItem[1].gameObject.SetActive(false);
        }

        if (_itemManager.selectedItems.Count > 2)
        {
            selectItem[2].gameObject.SetActive(true);
            selectItem[2].sprite = _itemManager.selectedItems[2].itemIcon;
        }
        else
        {
            selectItem[2].gameObject.SetActive(false);
        }

        StringManager.Instance.FontChange(scoreText, scoreTextFontSize);
        StringManager.Instance.FontChange(scorePlusRateText, scorePlusRateTextFontSize);
        StringManager.Instance.FontChange(coinPlusRateText, coinPlusRateTextFontSize);
        StringManager.Instance.FontChange(resultMaxComboText, resultMaxComboTextFontSize);
        StringManager.Instance.FontChange(resultScoreText, resultScoreTextFontSize);
        StringManager.Instance.FontChange(resultCoinText, resultCoinTextFontSize);

        // Starts the score label at 0, using the localised "Score" word for the current country
        // index.
        scoreText.text = string.Format("{0}:0", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex]);

        bgmInit();
        fxInit();
        
        // The empty catch swallows any exception from the fade, so the note scheduling below still
        // runs.
        try
        {
            ScreenFade.Instance.FadeInPanel();
        }
        catch
        {

        }

        // 노트 생성
        InvokeRepeating("MoveNote1", 0, beat * 4);
        InvokeRepeating("MoveNote2", beat, beat * 4);
        InvokeRepeating("MoveNote3", beat * 2, beat * 4);
        InvokeRepeating("MoveNote4", beat * 3, beat * 4);
    }

    /// <summary>
    /// Shows the pause popup when the app loses focus during play, but only if the game is not
    /// already paused (timeScale 1). The zero-length fade lets the completion callback freeze time
    /// and pause the music at once.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!musicEnd && pauseStatus && Time.timeScale == 1)
        {
            pausePopup.DOFade(1, 0).OnComplete(() =>
            {
                Time.timeScale = 0;
                SoundManager.Instance.BGMPause();
                if (feverMode)
                {
                    SoundManager.Instance.FeverPause();
                }
            });
            // Set right away so the popup takes UI input while it is shown.
            pausePopup.blocksRaycasts = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The back gauge trails the HP gauge downward at 20 units per second to show recent
        // damage. When HP rises above it, it snaps up to match.
        if (hpGage.value < hpGageBack.value)
        {
            hpGageBack.value -= 20 * Time.deltaTime;
        }
        else if (hpGage.value != hpGageBack.value)
        {
            hpGageBack.value = hpGage.value;
        }

        if (musicEnd && gameOver)
        {
            // After a game over, a tap during the count-up replaces the running tweens with
            // 0.1-second ones that jump each counter to its final value. comboTween is non-null
            // only once Result has begun its tweens.
            if (comboTween != null && !resultComplete)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // Set before the replacement tweens so the `!resultComplete` checks in Result
                    // skip any tweens it has not started yet.
                    resultComplete = true;

                    comboTween.Kill(false);
                    comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, (int)maxCombo, 0.1f).OnUpdate(() =>
                    {
                        resultMaxComboText.text = string.Format("{0} {1}", StringManager.Instance.stringList["MaxCombo"][AppInfomation.Instance.countryIndex], resultCombo);
                    });
                    scoreTween.Kill(false);
                    scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 0.1f).OnUpdate(() =>
                    {
                        resultScoreText.text = string.Format("{0} {1}", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], resultScore);
                    });

                    coinTween.Kill(false);
                    coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, (int)rewardCoin, 0.1f).OnUpdate(() =>
                    {
                        resultCoinText.text = string.Format("{0} {1}", StringManager.Instance.stringList["Coin"][AppInfomation.Instance.countryIndex], resultCoin);
                    });
                }
            }
        }
        else
        {
            // Board input is ignored while the pointer is over UI, so pause, potion and result
            // buttons do not also trigger a block tap or rotation.
            if (!_manager.IsPointerOverUIObject())
            {
                if (Input.GetMouseButtonDown(0))
                {
                    ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                    // Casts up to 100 units from the camera through the pointer. Colour-tagged
                    // blocks and item blocks, except those whose tag contains SCORPIUS, go to the
                    // block manager, and any other hit only prints its tag.
                    if (Physics.Raycast(ray, out hit, 100))
                    {
                        emptyClick = false;

                        if (hit.collider.tag.Equals("Y") || hit.collider.tag.Equals("R") || hit.collider.tag.Equals("G") || hit.collider.tag.Equals("B") || (hit.collider.tag.Contains("ITEM") && !hit.collider.tag.Contains("SCORPIUS")))
                        {
                            _offBeatBlockManager.InBlock(hit.transform.gameObject);
                        }
                        else
                        {
                            print(hit.collider.tag);
                        }
                    }
                    else if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
                    {
                        if (!feverMode)
                        {
                            curClickPos = Input.mousePosition;
                            prevClickPos = curClickPos;

                            emptyClick = true;
                        }
                    }
                }

                else if (Input.GetMouseButton(0))
                {
                    // While the press is held, every frame rotates the block set by the pointer's
                    // horizontal movement since the last frame.
                    if (emptyClick)
                    {
                        if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
                        {
                            BlockRotateSmooth();
                        }
                    }
                }

                else if (Input.GetMouseButtonUp(0))
                {
                    emptyClick = false;
                }
            }
            
            if (!musicEnd)
            {
                // playTime advances only until musicEnd, so the start-delay check below measures
                // time from scene start.
                playTime += Time.deltaTime;

                if (hpGage.value > 0)
                {
                    if (playTime > startDelay + beat)
                    {
                        hpGage.value -= hpDecrease * Time.deltaTime;

                        // HP 낮으면 Fade
                        if (!DOTween.IsTweening(hpGageImage))
                        {
                            if (hpGage.value < hpGage.maxValue * 0.3f)
                            {
                                hpGageImage.DOColor(Color.red, beat * 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
                            }
                        }
                        else
                        {
                            if (hpGage.value >= hpGage.maxValue * 0.3f)
                            {
                                hpGageImage.DOKill();
                                hpGageImage.color = Color.white;
                            }
                        }
                    }
                }
                else
                {
                    // At zero HP during fever the game goes on. Because this is checked every
                    // frame, the game ends on the first frame after fever if HP is still zero.
                    if (!feverMode)
                    {
                        GameOver();
                    }
                }

                // Item score rates are multiplied, scaled by the ban rate, then the stage bonus is
                // added. For example, taurus 1.2, pisces 1, ban 1.3 and stage bonus 0 give 1.56,
                // shown as "+56.00%", and score doubling adds 1 for 2.56.
                totalScorePlusRate = (_itemManager.taurusScoreRate * _itemManager.piscesScoreRate) * banScoreRate + userMaxStage;
                if (User.Instance.GetScoreDouble())
                {
                    totalScorePlusRate += 1;
                }
                if (totalScorePlusRate > 1)
                {
                    scorePlusRateText.text = string.Format("{0}+{1}%", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], ((totalScorePlusRate - 1) * 100).ToString("0.00"));
                }
                else
                {
                    scorePlusRateText.text = string.Empty;
                }

                // Unlike the score rate, coin doubling multiplies. For example, 1.1 × 1 × 1.3 =
                // 1.43 becomes 2.86, shown as "+186.00%". At a rate of 1 or less the label is
                // blank.
                totalCoinPlusRate = (_itemManager.geminiCoinPlusRate * _itemManager.piscesCoinPlusRate) * banCoinPlusRate;
                if (User.Instance.GetCoinDouble())
                {
                    totalCoinPlusRate *= 2;
                }
                if (totalCoinPlusRate > 1)
                {
                    coinPlusRateText.text = string.Format("{0}+{1}%", StringManager.Instance.stringList["Coin"][AppInfomation.Instance.countryIndex], ((totalCoinPlusRate - 1) * 100).ToString("0.00"));
                }
                else
                {
                    coinPlusRateText.text = string.Empty;
                }
            }
        }

        // Escape does nothing during a screen fade. After the music ends it acts only once the
        // result popup is fully shown and finished, first closing the empty-ad popup and otherwise
        // going home.
        if (Input.GetKeyDown(KeyCode.Escape) && !ScreenFade.Instance.fade)
        {
            if (musicEnd)
            {
                if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha == 1 && resultComplete)
                {
                    if (resultADEmptyPopup.activeSelf)
                    {
                        resultADEmptyPopup.SetActive(false);
                    }
                    else
                    {
                        // Starts the home transition directly, without the click sound and state
                        // checks that Home adds.
                        StartCoroutine("HomeCoroutine");
                    }
                }
            }
            else
            {
                if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1)
                {
                    // Fading in before freezing matters: DOTween runs on scaled time by default,
                    // so a timeScale of 0 set first would stall the fade itself.
                    pausePopup.DOFade(1, 0.3f).OnComplete(() =>
                    {
                        Time.timeScale = 0;
                        SoundManager.Instance.BGMPause();
                        if (feverMode)
                        {
                            SoundManager.Instance.FeverPause();
                        }
                    });
                    pausePopup.blocksRaycasts = true;
                }
                else if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0)
                {
                    // Time is unfrozen before the fade-out starts for the same reason, and raycast
                    // blocking is lifted only after the popup has fully faded.
                    Time.timeScale = 1;
                    SoundManager.Instance.BGMPause();
                    if (feverMode)
                    {
                        SoundManager.Instance.FeverPause();
                    }
                    pausePopup.DOFade(0, 0.3f).OnComplete(() =>
                    {
                        pausePopup.blocksRaycasts = false;
                    });
                }
            }
        }
    }

    /// <summary>
    /// Turns the block set a quarter turn over one beat for a horizontal swipe of more than 20 ×
    /// standardRate pixels with less than 50 × standardRate of vertical drift. Clearing emptyClick
    /// makes one swipe give at most one turn, and a turn already in progress is not stacked.
    /// </summary>
    void BlockRotate()
    {
        curClickPos = Input.mousePosition;

        distanceX = curClickPos.x - prevClickPos.x;
        distanceY = curClickPos.y - prevClickPos.y;

        if (distanceX > 20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
        {
            if (!DOTween.IsTweening(_offBeatBlockManager.blockSet))
            {
                // A rightward swipe adds Vector3.down × 90, i.e. −90° around Y, and a leftward
                // swipe adds +90°.
                _offBeatBlockManager.blockSet.DORotate(_offBeatBlockManager.blockSet.eulerAngles + Vector3.down * 90, beat);
            }
            emptyClick = false;
        }
        else if (distanceX < -20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
        {
            if (!DOTween.IsTweening(_offBeatBlockManager.blockSet))
            {
                _offBeatBlockManager.blockSet.DORotate(_offBeatBlockManager.blockSet.eulerAngles + Vector3.up * 90, beat); ;
            }
            emptyClick = false;
        }

        prevClickPos = curClickPos;
    }

    /// <summary>
    /// Maps one pixel of horizontal drag to one degree of Y rotation, in the opposite sign.
    /// Dragging 10 px right this frame rotates the set by −10°.
    /// </summary>
    void BlockRotateSmooth()
    {
        curClickPos = Input.mousePosition;

        distanceX = prevClickPos.x - curClickPos.x;

        _offBeatBlockManager.blockSet.Rotate(new Vector3(0, distanceX, 0));

        prevClickPos = curClickPos;
    }

    /// <summary>
    /// Gives each non-NONE entry in banOrder one coloured icon, in order, and records the index of
    /// the last NONE entry. It then centres the icons 45 × screenRate apart, with the ban overlays
    /// placed on top of them.
    /// </summary>
    void BanInit()
    {
        if (banOrder.Length > 0)
        {
            int visibleBanIndex = 0;
            
            for (int i = 0; i < banOrder.Length; i++)
            {
                if (banOrder[i] != Block.NONE)
                {
                    blockImage[visibleBanIndex].gameObject.SetActive(true);

                    switch (banOrder[i])
                    {
                        case Block.Y:
                            blockImage[visibleBanIndex].color = _manager.blockColors[0];
                            break;

                        case Block.R:
                            blockImage[visibleBanIndex].color = _manager.blockColors[1];
                            break;

                        case Block.G:
                            blockImage[visibleBanIndex].color = _manager.blockColors[2];
                            break;

                        case Block.B:
                            blockImage[visibleBanIndex].color = _manager.blockColors[3];
                            break;
                    }

                    visibleBanIndex++;
                }
                else
                {
                    banEmptyIndex = i;
                }
            }

            float _y;

            _y = blockImage[0].transform.localPosition.y;

            // Layouts by visible count: one icon at x = 0; two at ±22.5; three at −45, 0 and 45;
            // any other count puts four icons at ±22.5 and ±67.5, all multiplied by screenRate.
            if (visibleBanIndex == 1)
            {
                blockImage[0].transform.localPosition = new Vector3(0, _y, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
            
                banImage[0].transform.localPosition = new Vector3(0, _y, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
            }

            else if (visibleBanIndex == 2)
            {
                blockImage[0].transform.localPosition = new Vector3(-45f / 2 * _manager.screenRate, _y, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(45f / 2 * _manager.screenRate, _y, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;

                banImage[0].transform.localPosition = new Vector3(-45f / 2 * _manager.screenRate, _y, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(45f / 2 * _manager.screenRate, _y, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
            }

            else if (visibleBanIndex == 3)
            {
                blockImage[0].transform.localPosition = new Vector3(-45f * _manager.screenRate, _y, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(0, _y, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(45f * _manager.screenRate, _y, 0);
                blockImage[2].transform.localScale *= _manager.screenRate;

                banImage[0].transform.localPosition = new Vector3(-45f * _manager.screenRate, _y, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(0, _y, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(45f * _manager.screenRate, _y, 0);
                banImage[2].transform.localScale *= _manager.screenRate;
            }

            else
            {
                blockImage[0].transform.localPosition = new Vector3(-135f / 2 * _manager.screenRate, _y, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(-45f / 2 * _manager.screenRate, _y, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(45f / 2 * _manager.screenRate, _y, 0);
                blockImage[2].transform.localScale *= _manager.screenRate;
                blockImage[3].transform.localPosition = new Vector3(135f / 2 * _manager.screenRate, _y, 0);
                blockImage[3].transform.localScale *= _manager.screenRate;

                banImage[0].transform.localPosition = new Vector3(-135f / 2 * _manager.screenRate, _y, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(-45f / 2 * _manager.screenRate, _y, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(45f / 2 * _manager.screenRate, _y, 0);
                banImage[2].transform.localScale *= _manager.screenRate;
                banImage[3].transform.localPosition = new Vector3(135f / 2 * _manager.screenRate, _y, 0);
                banImage[3].transform.localScale *= _manager.screenRate;
            }
        }
        else
        {
            // With no ban order, all four colour icons are shown in Y, R, G, B order with their
            // layout positions and scales left unchanged.
            blockImage[0].color = _manager.blockColors[0];
            blockImage[1].color = _manager.blockColors[1];
            blockImage[2].color = _manager.blockColors[2];
            blockImage[3].color = _manager.blockColors[3];
        }
    }

    /// <summary>
    /// The pair slides to x = 0 over two beats at constant speed and appears only when its tween
    /// starts. The second note's completion starts ArriveNote, which resets both notes. MoveNote2
    /// to MoveNote4 do the same for notes 2–3, 4–5 and 6–7.
    /// </summary>
    void MoveNote1()
    {
        movingNote[0].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(() => { movingNote[0].gameObject.SetActive(true); }); ;
        movingNote[1].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(() => { movingNote[1].gameObject.SetActive(true); }).OnComplete(() => { StartCoroutine(ArriveNote(0)); });
    }

    void MoveNote2()
    {
        movingNote[2].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(() => { movingNote[2].gameObject.SetActive(true); }); ;
        movingNote[3].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(() => { movingNote[3].gameObject.SetActive(true); }).OnComplete(() => { StartCoroutine(ArriveNote(1)); });
    }

    void MoveNote3()
    {
        movingNote[4].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(() => { movingNote[4].gameObject.SetActive(true); }); ;
        movingNote[5].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(() => { movingNote[5].gameObject.SetActive(true); }).OnComplete(() => { StartCoroutine(ArriveNote(2)); });
    }

    void MoveNote4()
    {
        movingNote[6].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(() => { movingNote[6].gameObject.SetActive(true); }); ;
        movingNote[7].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(() => { movingNote[7].gameObject.SetActive(true); }).OnComplete(() => { StartCoroutine(ArriveNote(3)); });
    }

    /// <summary>
    /// Waits beatDelay so the notes visibly reach the centre, then hides pair `index` (notes
    /// 2×index and 2×index+1) and moves them back to their start points for the next repeat.
    /// </summary>
    IEnumerator ArriveNote(int index)
    {
        yield return new WaitForSeconds(beatDelay);

        switch (index)
        {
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
    /// One ban cycle, which restarts itself by name at the end. If the next colour differs from the
    /// current ban, two warning icons flash (five 0.6 s yoyo loops, about 3 s); after 3 s the ban
    /// is committed and ShowBan swaps the materials. A repeat colour gets no warning and no change.
    /// </summary>
    IEnumerator RandomBan()
    {
        if (banOrder.Length == 0)
        {
            // With an empty order the ban is cleared to NONE with 1× rates, and no further cycle
            // is scheduled.
            banBlock = Block.NONE;
            banScoreRate = banScoreRates[0];
            banCoinPlusRate = banCoinPlusRates[0];
        }
        else if (banOrder.Length > 0 && !musicEnd)
        {
            // 다음 금지가 현재와 다를 때
            if (banBlock != banOrder[banIndex])
            {
                switch (banOrder[banIndex])
                {
                    case Block.Y:
                        warning[0].color = _manager.colorA;
                        warning[1].color = _manager.colorA;
                        warning[0].sprite = warningSprite[0];
                        warning[1].sprite = warningSprite[0];
                        warning[0].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                        warning[1].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                        break;

                    case Block.R:
                        warning[0].color = _manager.colorA;
                        warning[1].color = _manager.colorA;
                        warning[0].sprite = warningSprite[1];
                        warning[1].sprite = warningSprite[1];
                        warning[0].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                        warning[1].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                        break;

                    case Block.G:
                        warning[0].color = _manager.colorA;
                        warning[1].color = _manager.colorA;
                        warning[0].sprite = warningSprite[2];
                        warning[1].sprite = warningSprite[2];
                        warning[0].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                        warning[1].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                        break;

                    case Block.B:
                        warning[0].color = _manager.colorA;
                        warning[1].color = _manager.colorA;
                        warning[0].sprite = warningSprite[3];
                        warning[1].sprite = warningSprite[3];
                        warning[0].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                        warning[1].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                        break;

                    default:
                        // For a NONE entry the warning is only tinted, with no flash. After 3 s
                        // the ban is still committed as NONE, which makes ShowBan reset the rates.
                        warning[0].color = _manager.colorA;
                        break;
                }
            }

            yield return new WaitForSeconds(3);

            // 다음 금지가 현재와 다를 때
            if (banBlock != banOrder[banIndex])
            {
                warning[0].DOFade(0, 1.0f).SetEase(Ease.Linear);
                warning[1].DOFade(0, 1.0f).SetEase(Ease.Linear);

                // banBlock changes only after the 3-second warning, so the player sees the warning
                // before the colour counts as banned.
                banBlock = banOrder[banIndex];
                ShowBan();
            }

            // 이전 인덱스 저장
            if (banIndex != -1)
            {
                // Updated after ShowBan, so during ShowBan banPrevIndex still points at the
                // previous cycle's colour, whose materials it restores.
                banPrevIndex = banIndex;
            }

            // Wraps to 0 after the last entry, so the order repeats for as long as the cycles
            // continue.
            banIndex++;

            if (banIndex >= banOrder.Length)
            {
                banIndex = 0;
            }

            // Holds the ban for the rest of the cycle, e.g. 7 s when banChangeTime is 10, before
            // the next cycle starts its warning.
            yield return new WaitForSeconds(banChangeTime - 3);

            StartCoroutine("RandomBan");
        }
    }

    /// <summary>
    /// Maps the order index to an icon slot while skipping the NONE gap. With banOrder {Y, NONE,
    /// R}, banEmptyIndex is 1, so banIndex 2 uses slot 1, where BanInit placed R.
    /// </summary>
    void ShowBan()
    {
        int bufIndex = banIndex;
        if (banIndex > banEmptyIndex)
        {
            bufIndex = banIndex - 1;
        }

        // All four overlays are hidden first, so at most one ban icon is visible, and none for
        // NONE.
        for (int i = 0; i < 4; i++)
        {
            banImage[i].gameObject.SetActive(false);
        }

        // The banned colour sets the score and coin rates and gives every block of that colour its
        // ban material. The inner renderer is swapped only for blocks that are not selected, so a
        // selected block keeps its current inner look.
        switch (banOrder[banIndex])
        {
            case Block.Y:
                banScoreRate = banScoreRates[1];
                banCoinPlusRate = banCoinPlusRates[1];
                for (int i = 0; i < _offBeatBlockManager.yBlockLists.Count; i++)
                {
                    _offBeatBlockManager.yBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterialBan[0];

                    if (!_offBeatBlockManager.yBlockLists[i].selected)
                    {
                        _offBeatBlockManager.yBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialInBan[0];
                    }
                }
                banImage[bufIndex].gameObject.SetActive(true);
                break;

            case Block.R:
                banScoreRate = banScoreRates[2];
                banCoinPlusRate = banCoinPlusRates[2];
                for (int i = 0; i < _offBeatBlockManager.rBlockLists.Count; i++)
                {
                    _offBeatBlockManager.rBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterialBan[1];

                    if (!_offBeatBlockManager.rBlockLists[i].selected)
                    {
                        _offBeatBlockManager.rBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialInBan[1];
                    }
                }
                banImage[bufIndex].gameObject.SetActive(true);
                break;

            case Block.G:
                banScoreRate = banScoreRates[3];
                banCoinPlusRate = banCoinPlusRates[3];
                for (int i = 0; i < _offBeatBlockManager.gBlockLists.Count; i++)
                {
                    _offBeatBlockManager.gBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterialBan[2];

                    if (!_offBeatBlockManager.gBlockLists[i].selected)
                    {
                        _offBeatBlockManager.gBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialInBan[2];
                    }
                }
                banImage[bufIndex].gameObject.SetActive(true);
                break;

            case Block.B:
                banScoreRate = banScoreRates[4];
                banCoinPlusRate = banCoinPlusRates[4];
                for (int i = 0; i < _offBeatBlockManager.bBlockLists.Count; i++)
                {
                    _offBeatBlockManager.bBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterialBan[3];

                    if (!_offBeatBlockManager.bBlockLists[i].selected)
                    {
                        _offBeatBlockManager.bBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialInBan[3];
                    }
                }
                banImage[bufIndex].gameObject.SetActive(true);
                break;
            
            default:
                banScoreRate = banScoreRates[0];
                banCoinPlusRate = banCoinPlusRates[0];
                break;
        }

        // Restores the normal materials for the colour banned in the previous cycle. This runs
        // after the new colour is set, and is reached only when the two colours differ.
        if (banPrevIndex >= 0)
        {
            switch (banOrder[banPrevIndex])
            {
                case Block.Y:
                    for (int i = 0; i < _offBeatBlockManager.yBlockLists.Count; i++)
                    {
                        _offBeatBlockManager.yBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterial[0];

                        if (!_offBeatBlockManager.yBlockLists[i].selected)
                        {
                            _offBeatBlockManager.yBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialIn[0];
                        }
                    }
                    break;

                case Block.R:
                    for (int i = 0; i < _offBeatBlockManager.rBlockLists.Count; i++)
                        {
                            _offBeatBlockManager.rBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterial[1];
                        
                            if (!_offBeatBlockManager.rBlockLists[i].selected)
                            {
                                _offBeatBlockManager.rBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialIn[1];
                            }
                        }
                    break;

                case Block.G:
                    for (int i = 0; i < _offBeatBlockManager.gBlockLists.Count; i++)
                        {
                            _offBeatBlockManager.gBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterial[2];
                        
                            if (!_offBeatBlockManager.gBlockLists[i].selected)
                            {
                                _offBeatBlockManager.gBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialIn[2];
                            }
                        }
                    break;

                case Block.B:
                    for (int i = 0; i < _offBeatBlockManager.bBlockLists.Count; i++)
                        {
                            _offBeatBlockManager.bBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterial[3];
                        
                            if (!_offBeatBlockManager.bBlockLists[i].selected)
                            {
                                _offBeatBlockManager.bBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialIn[3];
                            }
                        }
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Hides every ban overlay and restores the normal materials for the colour at banPrevIndex. It
    /// leaves banBlock and the ban rates unchanged, and expects banPrevIndex to be a valid index
    /// into banOrder, which RandomBan sets after its first commit.
    /// </summary>
    public void ClearBan()
    {
        for (int i = 0; i < banImage.Length; i++)
        {
            banImage[i].gameObject.SetActive(false);
        }
        
        switch (banOrder[banPrevIndex])
        {
            case Block.Y:
                for (int i = 0; i < _offBeatBlockManager.yBlockLists.Count; i++)
                {
                    _offBeatBlockManager.yBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterial[0];

                    if (!_offBeatBlockManager.yBlockLists[i].selected)
                    {
                        _offBeatBlockManager.yBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialIn[0];
                    }
                }
                break;

            case Block.R:
                for (int i = 0; i < _offBeatBlockManager.rBlockLists.Count; i++)
                    {
                        _offBeatBlockManager.rBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterial[1];
                        
                        if (!_offBeatBlockManager.rBlockLists[i].selected)
                        {
                            _offBeatBlockManager.rBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialIn[1];
                        }
                    }
                break;

            case Block.G:
                for (int i = 0; i < _offBeatBlockManager.gBlockLists.Count; i++)
                    {
                        _offBeatBlockManager.gBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterial[2];
                        
                        if (!_offBeatBlockManager.gBlockLists[i].selected)
                        {
                            _offBeatBlockManager.gBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialIn[2];
                        }
                    }
                break;

            case Block.B:
                for (int i = 0; i < _offBeatBlockManager.bBlockLists.Count; i++)
                    {
                        _offBeatBlockManager.bBlockLists[i].blockRenderer.material = _offBeatBlockManager.blockMaterial[3];
                        
                        if (!_offBeatBlockManager.bBlockLists[i].selected)
                        {
                            _offBeatBlockManager.bBlockLists[i].blockChildRenderer.material = _offBeatBlockManager.blockMaterialIn[3];
                        }
                    }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Killing the running tweens and snapping everything to hidden before starting lets each new
    /// combo restart the popup cleanly instead of mixing with the previous one. The label grows in
    /// over 0.8 s, then its scale snaps to zero while the fades run for another 0.8 s.
    /// </summary>
    public void ComboEffect()
    {
        float duaraion = 0.8f;
        // The combo count is the length of the block manager's combo list at the moment of the
        // call.
        int bufCombo = _offBeatBlockManager.combo.Count;

        _combo.transform.DOKill();
        _combo.DOKill();
        _comboSizeRed.transform.DOKill();
        _comboSizeRed.DOKill();
        _comboSizeYellow.DOKill();

        _combo.transform.DOScale(Vector3.zero, 0);
        _comboSizeRed.transform.DOScale(Vector3.zero, 0);
        _comboSizeRed.DOFade(0, 0);
        _comboSizeYellow.DOFade(0, 0);

        _comboSizeRed.text = "X" + bufCombo;
        _comboSizeYellow.text = "X" + bufCombo;

        _combo.transform.DOScale(Vector3.one, duaraion).OnComplete(() => 
        {
            _combo.transform.DOScale(Vector3.zero, 0);
        });
        
        _combo.DOFade(1, duaraion).OnComplete(() =>
        {
            _combo.DOFade(0, duaraion);
        });

        _comboSizeRed.transform.DOScale(Vector3.one, duaraion).OnComplete(() =>
        {
            _comboSizeRed.transform.DOScale(Vector3.zero, 0);
        });

        _comboSizeRed.DOFade(1, duaraion).OnComplete(() =>
        {
            _comboSizeRed.DOFade(0, duaraion);
        });

        _comboSizeYellow.DOFade(1, duaraion).OnComplete(() =>
        {
            _comboSizeYellow.DOFade(0, duaraion);
        });

        // maxCombo only ever grows, and the result screen counts up to it.
        if (maxCombo < bufCombo)
        {
            maxCombo = bufCombo;
        }
    }

    /// <summary>
    /// Same restart-and-animate pattern as ComboEffect, but 0.3 s long and showing the fever combo
    /// count from this class.
    /// </summary>
    public void FeverEffect()
    {
        float duaraion = 0.3f;

        _feverSizeRed.transform.DOKill();
        _feverSizeRed.DOKill();
        _feverSizeYellow.DOKill();

        _feverSizeRed.transform.DOScale(Vector3.zero, 0);
        _feverSizeRed.DOFade(0, 0);
        _feverSizeYellow.DOFade(0, 0);

        _feverSizeRed.text = "X" + feverCombo;
        _feverSizeYellow.text = "X" + feverCombo;

        _feverSizeRed.transform.DOScale(Vector3.one, duaraion).OnComplete(() =>
        {
            _feverSizeRed.transform.DOScale(Vector3.zero, 0);
        });

        _feverSizeRed.DOFade(1, duaraion).OnComplete(() =>
        {
            _feverSizeRed.DOFade(0, duaraion);
        });

        _feverSizeYellow.DOFade(1, duaraion).OnComplete(() =>
        {
            _feverSizeYellow.DOFade(0, duaraion);
        });
    }

    /// <summary>
    /// Uses the same two Text objects as IncorrectEffect, so a call to either one cancels the
    /// other's animation and replaces its text.
    /// </summary>
    public void MissEffect()
    {
        float duaraion = 0.3f;

        _missSizeRed.transform.DOKill();
        _missSizeRed.DOKill();
        _missSizeWhite.DOKill();

        _missSizeRed.transform.DOScale(Vector3.zero, 0);
        _missSizeRed.DOFade(0, 0);
        _missSizeWhite.DOFade(0, 0);

        _missSizeRed.text = "MISS";
        _missSizeWhite.text = "MISS";

        _missSizeRed.transform.DOScale(Vector3.one, duaraion).OnComplete(() =>
        {
            _missSizeRed.transform.DOScale(Vector3.zero, 0);
        });

        _missSizeRed.DOFade(1, duaraion).OnComplete(() =>
        {
            _missSizeRed.DOFade(0, duaraion);
        });

        _missSizeWhite.DOFade(1, duaraion).OnComplete(() =>
        {
            _missSizeWhite.DOFade(0, duaraion);
        });
    }

    public void IncorrectEffect()
    {
        float duaraion = 0.3f;

        _missSizeRed.transform.DOKill();
        _missSizeRed.DOKill();
        _missSizeWhite.DOKill();

        _missSizeRed.transform.DOScale(Vector3.zero, 0);
        _missSizeRed.DOFade(0, 0);
        _missSizeWhite.DOFade(0, 0);

        _missSizeRed.text = "INCORRECT";
        _missSizeWhite.text = "INCORRECT";

        _missSizeRed.transform.DOScale(Vector3.one, duaraion).OnComplete(() =>
        {
            _missSizeRed.transform.DOScale(Vector3.zero, 0);
        });

        _missSizeRed.DOFade(1, duaraion).OnComplete(() =>
        {
            _missSizeRed.DOFade(0, duaraion);
        });

        _missSizeWhite.DOFade(1, duaraion).OnComplete(() =>
        {
            _missSizeWhite.DOFade(0, duaraion);
        });
    }

    /// <summary>
    /// Only tweens on the note Images are killed. The movement tweens run on their transforms and
    /// keep going. All eight notes are tinted with the block colour and fade back to white over 0.5
    /// s; for NONE the tint is skipped but the fade still runs.
    /// </summary>
    public void ChangeMovingNoteColor(Block block)
    {
        movingNote[0].DOKill();
        movingNote[1].DOKill();
        movingNote[2].DOKill();
        movingNote[3].DOKill();
        movingNote[4].DOKill();
        movingNote[5].DOKill();
        movingNote[6].DOKill();
        movingNote[7].DOKill();

        if (block == Block.Y)
        {
            movingNote[0].color = _manager.blockColors[0];
            movingNote[1].color = _manager.blockColors[0];
            movingNote[2].color = _manager.blockColors[0];
            movingNote[3].color = _manager.blockColors[0];
            movingNote[4].color = _manager.blockColors[0];
            movingNote[5].color = _manager.blockColors[0];
            movingNote[6].color = _manager.blockColors[0];
            movingNote[7].color = _manager.blockColors[0];
        }
        else if (block == Block.R)
        {
            movingNote[0].color = _manager.blockColors[1];
            movingNote[1].color = _manager.blockColors[1];
            movingNote[2].color = _manager.blockColors[1];
            movingNote[3].color = _manager.blockColors[1];
            movingNote[4].color = _manager.blockColors[1];
            movingNote[5].color = _manager.blockColors[1];
            movingNote[6].color = _manager.blockColors[1];
            movingNote[7].color = _manager.blockColors[1];
        }
        else if (block == Block.G)
        {
            movingNote[0].color = _manager.blockColors[2];
            movingNote[1].color = _manager.blockColors[2];
            movingNote[2].color = _manager.blockColors[2];
            movingNote[3].color = _manager.blockColors[2];
            movingNote[4].color = _manager.blockColors[2];
            movingNote[5].color = _manager.blockColors[2];
            movingNote[6].color = _manager.blockColors[2];
            movingNote[7].color = _manager.blockColors[2];
        }
        else if (block == Block.B)
        {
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
    /// Ignores a block with the same colour as the last entry, so only alternating colours extend
    /// the fever combo. It appends `count` copies and rebuilds feverTime and the gauge colours from
    /// the start of the list.
    /// </summary>
    public void FeverAdd(Block block, int count = 1)
    {
        if ((_offBeatBlockManager.feverCombo.Count == 0) || (_offBeatBlockManager.feverCombo[_offBeatBlockManager.feverCombo.Count - 1] != block))
        {
            int bufFeverCombo = _offBeatBlockManager.feverCombo.Count + count;

            // The gauge shows at most 11 entries, so _feverGauge needs at least 11 slots. Entries
            // past the eleventh stay in the list but add no time.
            if (bufFeverCombo > 11)
            {
                bufFeverCombo = 11;
            }
            
            feverTime = 0;
            for (int i = 0; i < count; i++)
            {
                _offBeatBlockManager.feverCombo.Add(block);
            }

            // Entry i is drawn in slot bufFeverCombo−1−i, so the newest entry sits in slot 0 and
            // older ones move up. For [Y, R, G], feverTime = 0.1 + 0.26 + 0.48 = 0.84.
            for (int i = 0; i < bufFeverCombo; i++)
            {
                Block bufBlock = _offBeatBlockManager.feverCombo[i];

                switch (bufBlock)
                {
                    case Block.Y:
                        feverTime += 0.1f;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(_manager.blockColors[0], beat);
                        break;

                    case Block.R:
                        feverTime += 0.26f;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(_manager.blockColors[1], beat);
                        break;

                    case Block.G:
                        feverTime += 0.48f;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(_manager.blockColors[2], beat);
                        break;

                    case Block.B:
                        feverTime += 0.8f;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(_manager.blockColors[3], beat);
                        break;

                    default:
                        feverTime += 1;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(Color.magenta, beat);
                        break;
                }

                // Only the top `count` slots, the ones the gauge just grew into, are faded in. The
                // lower slots are already visible and only change colour.
                if (i < count)
                {
                    _feverGauge[bufFeverCombo - 1 - i].DOFade(1, beat);
                }
            }
        }
    }

    /// <summary>
    /// Starts fever once the combo list reaches feverCount and the music has not ended. Ten
    /// alternating Y/R entries give 5 × 0.1 + 5 × 0.26 = 1.8 s, plus the 5 s base, for 6.8 s.
    /// </summary>
    public void FeverCheck()
    {
        if (_offBeatBlockManager.feverCombo.Count >= feverCount && !musicEnd)
        {
            print("FEVER!!");
            feverTime += feverBaseTime;
            StartCoroutine("FeverOn");
        }
    }

    /// <summary>
    /// Runs one fever: it hides the note images, switches the music, floor and gauge, starts the
    /// background scroll and fever block spawning, fades everything out over the last 3.3 s, then
    /// restores normal play.
    /// </summary>
    IEnumerator FeverOn()
    {
        for (int i = 0; i < movingNote.Length; i++)
        {
            movingNote[i].enabled = false;
        }

        SoundManager.Instance.FeverPlay();

        // Sets feverMode before the scroll coroutine starts, because FeverBackGround does nothing
        // and stops once feverMode is false.
        _offBeatBlockManager.FloorChange(Block.NONE);
        feverMode = true;
        _fever.DOFade(1, 0.3f);
        _fever.transform.DOShakePosition(feverTime + _itemManager.virgoFeverTimePlus, 10, 10);

        _feverBackground[0].gameObject.SetActive(true);
        _feverBackground[1].gameObject.SetActive(true);

        _feverBackground[0].GetComponent<Image>().DOFade(1, 0.3f);
        _feverBackground[1].GetComponent<Image>().DOFade(1, 0.3f);

        StartCoroutine("FeverBackGround");
        _offBeatBlockManager.StartCoroutine("FeverBlockSpawn");

        // Passing true hides the gauge and keeps feverTime, which the wait below still needs. The
        // combo list is still cleared, so a new chain starts from empty after fever.
        FeverClear(true);

        // Duration includes the item's bonus fever time, and the last 3.3 s are spent fading out
        // the music and background.
        yield return new WaitForSeconds(feverTime + _itemManager.virgoFeverTimePlus - 3.3f);
        SoundManager.Instance.feverAudio.DOFade(0, 3.3f).SetEase(Ease.Linear);
        _feverBackground[0].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(() =>
        {
            _feverBackground[0].gameObject.SetActive(false);
        });
        _feverBackground[1].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(() =>
        {
            _feverBackground[1].gameObject.SetActive(false);
        });

        yield return new WaitForSeconds(3f);

        SoundManager.Instance.FeverStop();

        // State is reset only after the fade, so HP reaching zero during the fade still does not
        // end the game.
        feverMode = false;
        feverTime = 0;
        feverCombo = 0;

        StopCoroutine("FeverBackGround");
        _offBeatBlockManager.StopCoroutine("FeverBlockSpawn");

        _fever.DOFade(0, 0.3f);
        _fever.transform.DOKill();
        // Rotates the block set back to its rest orientation, undoing the spin that
        // FeverBackGround added.
        _offBeatBlockManager.blockSet.DORotate(Vector3.zero, 0.3f, RotateMode.FastBeyond360);

        _feverGaugeTransform.gameObject.SetActive(true);

        for (int i = 0; i < movingNote.Length; i++)
        {
            movingNote[i].enabled = true;
        }
    }

    /// <summary>
    /// Each frame during fever, both backgrounds move up 1000 units per second. When one passes y =
    /// 1280 it is placed 1280 below the other, so two 1280-tall tiles scroll endlessly, and the
    /// block set spins at 400° per second.
    /// </summary>
    IEnumerator FeverBackGround()
    {
        if (feverMode)
        {
            _feverBackground[0].localPosition += (Vector3.up * 1000) * Time.deltaTime;
            _feverBackground[1].localPosition += (Vector3.up * 1000) * Time.deltaTime;
            
            if (_feverBackground[0].localPosition.y >= 1280)
            {
                _feverBackground[0].localPosition = _feverBackground[1].localPosition + Vector3.down * 1280;
            }

            if (_feverBackground[1].localPosition.y >= 1280)
            {
                _feverBackground[1].localPosition = _feverBackground[0].localPosition + Vector3.down * 1280;
            }

            _offBeatBlockManager.blockSet.Rotate(Vector3.up * 400 * Time.deltaTime);

            yield return null;

            // Restarts itself by name after each frame, which is what lets FeverOn stop the chain
            // with StopCoroutine("FeverBackGround").
            StartCoroutine("FeverBackGround");
        }
    }

    /// <summary>
    /// Resets gauge slots 1 and up to white and invisible, and turns slot 0 gray while leaving it
    /// visible. Without fever it also zeroes feverTime, so a broken chain leaves no banked time.
    /// </summary>
    public void FeverClear(bool fever = false)
    {
        for (int i = 1; i < _feverGauge.Length; i++)
        {
            _feverGauge[i].DOKill();
            _feverGauge[i].DOColor(Color.white, 0.3f);
            _feverGauge[i].DOFade(0, 0.3f);
        }
        _feverGauge[0].DOKill();
        _feverGauge[0].DOColor(_manager.colorGray, 0.3f);

        if (fever)
        {
            _feverGaugeTransform.gameObject.SetActive(false);
        }
        else
        {
            feverTime = 0;
        }
        
        _offBeatBlockManager.feverCombo.Clear();
    }

    /// <summary>
    /// Healing is scaled by two item rates, e.g. 10 × (1.2 × 1.0) = 12. The Slider clamps the
    /// result to its maximum.
    /// </summary>
    public void HpIncrease(int value)
    {
        hpGage.value += value * (_itemManager.aquariusHealingRate * _itemManager.piscesHealingRate);
    }

    /// <summary>
    /// Damage is applied as given, with no item scaling.
    /// </summary>
    public void HpDecrease(int value)
    {
        hpGage.value -= value;
    }

    /// <summary>
    /// Restores 30% of the current maximum, e.g. 45 with the 150 HP buff, then uses up the potion
    /// and disables its button.
    /// </summary>
    public void HpPotion()
    {
        hpGage.value += hpGage.maxValue * 0.3f;
        _itemManager.disposableItem[2] = false;
        hpPotion.interactable = false;
    }

    /// <summary>
    /// CancelInvoke stops the note scheduling and the flags stop drain and input. DOTween.KillAll
    /// then ends every running tween, including the gauge pulse, the HP flash and any pause fade,
    /// before Result creates its own.
    /// </summary>
    public void GameOver()
    {
        CRTManager.Instance.GameOverNoise();

        CancelInvoke();
        musicEnd = true;
        gameOver = true;
        _offBeatSoundManager.GameOverBGM();
        DOTween.KillAll(false);

        if (!User.Instance.GetRemoveAD())
        {
            ADManager.Instance.ShowSimpleAD();
        }

        StartCoroutine("Result");
    }

    /// <summary>
    /// Runs only if the result popup is not already showing or fading. Coins are credited and the
    /// best score saved once, 0.3 s after the fade starts, and then the three totals count up one
    /// second apart.
    /// </summary>
    public IEnumerator Result()
    {
        if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha != 1)
        {
            resultComplete = false;

            resultPopup.DOFade(1, 0.3f);
            resultPopup.blocksRaycasts = true;

            yield return new WaitForSeconds(0.3f);

            StartCoroutine("ResultScoreSound");

            User.Instance.AddUserCoin(rewardCoin);

            // A new best is stored, folded into the total score, and sent to the server only when
            // it beats the saved value. Equal scores are not resent.
            if (User.Instance.GetUserOffBeatScore() < score)
            {
                User.Instance.SetUserOffBeatScore(score);
                User.Instance.SetUserTotalScore();
                ServerInterface_Secure.Instance.SetArcadeScore((int)Arcade.OffBeat, (int) score);
            }

            // Each count-up is skipped if a tap in Update has already completed the results. Only
            // the coin tween's completion marks the results complete without a tap.
            if (!resultComplete)
            {
                comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, (int)maxCombo, 1f).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    resultMaxComboText.text = string.Format("{0} {1}", StringManager.Instance.stringList["MaxCombo"][AppInfomation.Instance.countryIndex], resultCombo);
                });
            }
            
            yield return new WaitForSeconds(1f);

            if (!resultComplete)
            {
                scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 1f).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    resultScoreText.text = string.Format("{0} {1}", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], resultScore);
                });
            }

            yield return new WaitForSeconds(1f);

            if (!resultComplete)
            {
                coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, (int)rewardCoin, 1f).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    resultCoinText.text = string.Format("{0} {1}", StringManager.Instance.stringList["Coin"][AppInfomation.Instance.countryIndex], resultCoin);
                }).OnComplete(() =>
                {
                    resultComplete = true;
                });
            }
        }
    }

    /// <summary>
    /// Plays the score tick every 0.1 s until the results are complete.
    /// </summary>
    IEnumerator ResultScoreSound()
    {
        _offBeatSoundManager.PlayScore();
        yield return new WaitForSeconds(0.1f);

        if (musicEnd && gameOver && !resultComplete)
        {
            StartCoroutine("ResultScoreSound");
        }
    }

    /// <summary>
    /// Needs finished results and a network connection. With ads enabled, both callbacks go to
    /// GameOverResult, and a false return from ShowRewardedAD opens the empty-ad popup. Users who
    /// removed ads get the bonus directly.
    /// </summary>
    public void ViewAds()
    {
        if (resultComplete && Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (!User.Instance.GetRemoveAD())
            {
                SoundManager.Instance.Click();

                if (!ADManager.Instance.ShowRewardedAD(GameOverResult, GameOverResult))
                {
                    resultADEmptyPopup.SetActive(true);
                }
            }
            else
            {
                AdsComplete();
            }
        }
    }

    public void CloseADEmptyPopup()
    {
        SoundManager.Instance.Click();
        resultADEmptyPopup.SetActive(false);
    }

    /// <summary>
    /// A finished ad grants the bonus; a skipped or failed one disables the ad button.
    /// </summary>
    void GameOverResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                UnityEngine.Debug.Log("The ad was successfully shown.");
                AdsComplete();
                break;

            case ShowResult.Skipped:
                // The ad was skipped before reaching the end.
                UnityEngine.Debug.Log("The ad was skipped before reaching the end.");
                AdsInComplete();
                break;

            case ShowResult.Failed:
                // The ad failed to be shown.
                UnityEngine.Debug.LogError("The ad failed to be shown.");
                AdsInComplete();
                break;
        }
    }

    /// <summary>
    /// Grants the bonus only for a completed view. It then unsubscribes itself from the ad-finished
    /// event so a later ad does not call it again.
    /// </summary>
    void GameOverResult(AdFinishedEventArgs result)
    {
        if (result.IsCompletedView)
        {
            UnityEngine.Debug.Log("The ad was successfully shown.");
            AdsComplete();
        }
        else
        {
            UnityEngine.Debug.LogError("The ad failed to be shown.");
            AdsInComplete();
        }

        UnityEngine.Debug.Log(result.TimeWatched + " / " + result.TotalDuration);

        Vungle.onAdFinishedEvent -= GameOverResult;
    }

    /// <summary>
    /// Draws a multiplier from cumulative bands of a 0–100 roll: below 20 gives 1.5×, then 2× up to
    /// 37.78, 3× up to 53.33, and so on up to 8× below 97.78, with 9× for the remaining 2.22%.
    /// </summary>
    public void AdsComplete()
    {
        ObscuredFloat rate = UnityEngine.Random.Range(0f, 100f);

        if (rate < 20)
        {
            adsRewardCoinRate = 1.5f;
        }
        else if (rate < 37.78f)
        {
            adsRewardCoinRate = 2.0f;
        }
        else if (rate < 53.33f)
        {
            adsRewardCoinRate = 3.0f;
        }
        else if (rate < 66.67f)
        {
            adsRewardCoinRate = 4.0f;
        }
        else if (rate < 77.78f)
        {
            adsRewardCoinRate = 5.0f;
        }
        else if (rate < 86.67f)
        {
            adsRewardCoinRate = 6.0f;
        }
        else if (rate < 93.33f)
        {
            adsRewardCoinRate = 7.0f;
        }
        else if (rate < 97.78f)
        {
            adsRewardCoinRate = 8.0f;
        }
        else
        {
            adsRewardCoinRate = 9.0f;
        }

        // Result has already credited the base coins, so only the difference is added. For
        // example, 50 coins at 3× shows TOTAL 150 and adds 100.
        int rateBufOri = rewardCoin;
        int rateBuf = Mathf.RoundToInt((int) rewardCoin * adsRewardCoinRate);

        resultAdsText1.text = string.Format("{0} X {1}", rewardCoin, adsRewardCoinRate);
        resultAdsText2.text = string.Format("TOTAL {0}", rateBuf);

        resultAdsButton.gameObject.SetActive(false);
        resultAD.gameObject.SetActive(true);

        User.Instance.AddUserCoin(rateBuf - rateBufOri);
    }

    public void AdsInComplete()
    {
        // Disables the Button component itself, so the ad button no longer responds to clicks.
        resultAdsButton.enabled = false;
    }

    /// <summary>
    /// Allowed during play, or after a game over once the results are complete. timeScale is reset
    /// first, because a paused game would otherwise stall the scaled-time wait before loading.
    /// </summary>
    public void Retry()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            if ((musicEnd && gameOver && resultComplete) || (!musicEnd))
            {
                if (feverMode)
                {
                    SoundManager.Instance.FeverStop();
                }

                Time.timeScale = 1;
                StartCoroutine("RetryCoroutine");
            }
        }
    }

    /// <summary>
    /// Loads the loading scene without changing Manager.loadingSceneName, unlike HomeCoroutine and
    /// MyItemCoroutine, so whatever name is stored there is kept.
    /// </summary>
    IEnumerator RetryCoroutine()
    {
        try
        {
            ScreenFade.Instance.FadeOutPanel();
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Same toggle as the Escape key during play, plus a click sound. Fading in then freezing, and
    /// unfreezing before fading out, keeps both fades running on scaled time.
    /// </summary>
    public void Pause()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1)
            {
                pausePopup.DOFade(1, 0.3f).OnComplete(() =>
                {
                    Time.timeScale = 0;
                    SoundManager.Instance.BGMPause();
                    if (feverMode)
                    {
                        SoundManager.Instance.FeverPause();
                    }
                });
                pausePopup.blocksRaycasts = true;
            }
            else if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0)
            {
                Time.timeScale = 1;
                SoundManager.Instance.BGMPause();
                if (feverMode)
                {
                    SoundManager.Instance.FeverPause();
                }
                pausePopup.DOFade(0, 0.3f).OnComplete(() =>
                {
                    pausePopup.blocksRaycasts = false;
                });
            }
        }
    }

    /// <summary>
    /// Same conditions and timeScale reset as Retry, but HomeCoroutine sets the loading target to
    /// the arcade select scene.
    /// </summary>
    public void Home()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            if ((musicEnd && gameOver && resultComplete) || (!musicEnd))
            {
                if (feverMode)
                {
                    SoundManager.Instance.FeverStop();
                }

                Time.timeScale = 1;
                StartCoroutine("HomeCoroutine");
            }
        }
    }

    IEnumerator HomeCoroutine()
    {
        try
        {
            ScreenFade.Instance.FadeOutPanel();
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        _manager.loadingSceneName = "05_ArcadeSelect";

        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Unlike Retry and Home, this is refused during play. It needs the music to have ended and the
    /// results to be complete.
    /// </summary>
    public void MyItem()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            if (musicEnd && resultComplete)
            {
                if (feverMode)
                {
                    SoundManager.Instance.FeverStop();
                }

                Time.timeScale = 1;
                StartCoroutine("MyItemCoroutine");
            }
        }
    }

    IEnumerator MyItemCoroutine()
    {
        try
        {
            ScreenFade.Instance.FadeOutPanel();
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        _manager.loadingSceneName = "09_MyItem";

        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Flips the BGM setting, updates its label, applies it through AudioSetting, and saves it with
    /// ObscuredPrefs so it carries over to later sessions.
    /// </summary>
    public void BGM()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            if (SoundManager.Instance.soundBGM)
            {
                SoundManager.Instance.soundBGM = false;
            }
            else
            {
                SoundManager.Instance.soundBGM = true;
            }

            bgmInit();

            SoundManager.Instance.AudioSetting();

            ObscuredPrefs.SetBool("SoundBGM", SoundManager.Instance.soundBGM);
        }
    }

    /// <summary>
    /// Unlike BGM, the click sound is played after AudioSetting has applied the new FX setting.
    /// </summary>
    public void Sound()
    {
        if (!ScreenFade.Instance.fade)
        {
            if (SoundManager.Instance.soundFX)
            {
                SoundManager.Instance.soundFX = false;
            }
            else
            {
                SoundManager.Instance.soundFX = true;
            }

            fxInit();

            SoundManager.Instance.AudioSetting();

            SoundManager.Instance.Click();

            ObscuredPrefs.SetBool("SoundFX", SoundManager.Instance.soundFX);
        }
    }

    /// <summary>
    /// Builds the label from the localised "Bgm" word and "On" in yellow or "Off" in red, using
    /// rich-text colour tags. fxInit does the same for "Sound".
    /// </summary>
    void bgmInit()
    {
        StringManager.Instance.FontChange(bgmText, bgmTextFontSize);

        if (SoundManager.Instance.soundBGM)
        {
            bgmText.text = string.Format("{0} <color=yellow>{1}</color>", StringManager.Instance.stringList["Bgm"][AppInfomation.Instance.countryIndex], StringManager.Instance.stringList["On"][AppInfomation.Instance.countryIndex]);
        }
        else
        {
            bgmText.text = string.Format("{0} <color=red>{1}</color>", StringManager.Instance.stringList["Bgm"][AppInfomation.Instance.countryIndex], StringManager.Instance.stringList["Off"][AppInfomation.Instance.countryIndex]);
        }
    }

    void fxInit()
    {
        StringManager.Instance.FontChange(fxText, fxTextFontSize);

        if (SoundManager.Instance.soundFX)
        {
            fxText.text = string.Format("{0} <color=yellow>{1}</color>", StringManager.Instance.stringList["Sound"][AppInfomation.Instance.countryIndex], StringManager.Instance.stringList["On"][AppInfomation.Instance.countryIndex]);
        }
        else
        {
            fxText.text = string.Format("{0} <color=red>{1}</color>", StringManager.Instance.stringList["Sound"][AppInfomation.Instance.countryIndex], StringManager.Instance.stringList["Off"][AppInfomation.Instance.countryIndex]);
        }
    }
}
