/*
 * Runs one timed rhythm round: the player taps colored blocks on the beat, drags to spin the block
 * set, fills a fever gauge and keeps a draining HP bar above zero. Start scales the UI to the
 * screen and derives the beat length from the current track's BPM. It then applies one-use and
 * selected items and schedules four note pairs, each of which crosses the screen once every four
 * beats. Update handles taps, drags, HP drain, the rate labels and the Escape key, and the public
 * combo, fever, miss and HP methods change the round's state from outside. GameOver stops the note
 * schedule and every tween, then Result counts up the tallies, pays coins and records the best
 * score. Retry and home act while the round runs or once results are complete; the ad and item
 * buttons act only after results are complete.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Keeps all state for the round in one scene singleton. Fields marked NonSerialized are set in
/// code, not the inspector, and many are public so other components can read or change them during
/// play.
/// </summary>
public class DontStopManager : Singleton<DontStopManager>
{
    /// <summary>
    /// Cached singletons. Awake fills the first two and Start fills the block and sound managers,
    /// so those two are null until Start has run.
    /// </summary>
    private Manager _manager;
    private ItemManager _itemManager;
    private DontStopBlockManager _dontStopBlockManager;
    private DontStopSoundManager _dontStopSoundManager;

    /// <summary>
    /// Cosine of the main camera's Y (yaw) and X (pitch) Euler angles, worked out once in Start.
    /// For example, a camera yawed 45 degrees gives cosX of about 0.707.
    /// </summary>
    [System.NonSerialized]
    public ObscuredFloat cosX;
    [System.NonSerialized]
    public ObscuredFloat cosZ;
    public CanvasGroup pausePopup;
    public Transform pausePanel;
    public Text bgmText;
    /// <summary>
    /// Each cached font size is read once in Start, before any FontChange call, so later calls such
    /// as those in bgmInit and fxInit always start from the inspector size.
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
    public GameObject resultADEmptyPopup;

    /// <summary>
    /// Start positions of the left and right note of a pair, taken from the first pair after screen
    /// scaling. ArriveNote puts every pair back on these two spots, so all four pairs must share
    /// the same start layout.
    /// </summary>
    private Vector3[] notePosition = new Vector3[2];

    public Slider hpGage;
    public Image hpGageImage;
    public Slider hpGageBack;
    /// <summary>
    /// HP drained per second once the intro has passed. A bar with a maximum of 100 empties in 10
    /// seconds with no healing.
    /// </summary>
    private readonly ObscuredFloat hpDecrease = 10.0f;
    public Text scoreText;
    private int scoreTextFontSize;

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
    public Image[] blockImage;
    public Image[] banImage;
    public Image[] selectItem;

    public Image[] warning;
    /// <summary>
    /// Warning sprites in Y, R, G, B order, the same order RandomBan uses to pick them.
    /// </summary>
    public Sprite[] warningSprite = new Sprite[4];
    public Text scorePlusRateText;
    private int scorePlusRateTextFontSize;
    public Text coinPlusRateText;
    private int coinPlusRateTextFontSize;

    public Transform hpUp;

    [System.NonSerialized]
    public ObscuredInt feverShieldCount = 0;
    public Image[] feverShield;
    public Image feverShieldEffect;
    public Image feverShieldEffectIn;

    public Image[] itemEffect;
    public Image[] itemInEffect;

    /// <summary>
    /// Local position of the hpUp icon. The shield icons move there when hpUp is hidden, so they do
    /// not leave a gap.
    /// </summary>
    private Vector3 bufPosition;
    public Button hpPotion;

    public ParticleSystem[] floorParicle;

    /// <summary>
    /// Seconds played, advanced with scaled time in Update until musicEnd. A pause (time scale 0)
    /// therefore stops it. It is compared with startDelay to delay HP drain and missed-beat
    /// penalties.
    /// </summary>
    private ObscuredFloat playTime = 0.0f;
    [System.NonSerialized]
    public int userMaxStage;
    [System.NonSerialized]
    public ObscuredFloat totalScorePlusRate;
    [System.NonSerialized]
    public ObscuredFloat totalCoinPlusRate;
    /// <summary>
    /// Seconds per beat. The field starts at the value for 115 BPM, and Start replaces it with 60 /
    /// BPM of the current track, so 120 BPM gives 0.5.
    /// </summary>
    [System.NonSerialized]
    public ObscuredFloat beat = 60 / 115f;
    /// <summary>
    /// Grace time after a note pair reaches the centre before it is reset and checked for a tap:
    /// 0.4 beat, which is 0.2 s at 120 BPM.
    /// </summary>
    private ObscuredFloat beatDelay;
    [System.NonSerialized]
    public ObscuredFloat startDelay = 5.217391f;

    /// <summary>
    /// Length of one ban cycle in seconds, including the 3-second warning. RandomBan waits
    /// banChangeTime - 3 after the warning, so values below 3 make that wait non-positive.
    /// </summary>
    public ObscuredFloat banChangeTime = 10;
    public Block[] appearBlock;
    /// <summary>
    /// Repeating schedule of banned colors. BanInit builds one icon for each entry that is not
    /// NONE.
    /// </summary>
    public Block[] banOrder;
    [System.NonSerialized]
    public Block banBlock;
    private int banIndex;
    [System.NonSerialized]
    public ObscuredFloat banScoreRate = 1;
    /// <summary>
    /// Score multiplier for each ban state. Index 0 means no ban and 1 to 4 mean Y, R, G, B, as
    /// ShowBan picks them; a G ban gives 1.5.
    /// </summary>
    private readonly ObscuredFloat[] banScoreRates = { 1.0f, 1.1f, 1.3f, 1.5f, 1.7f };
    [System.NonSerialized]
    public ObscuredFloat banCoinPlusRate = 1;
    private readonly ObscuredFloat[] banCoinPlusRates = { 1.0f, 1.1f, 1.3f, 1.5f, 1.7f };
    /// <summary>
    /// Index in banOrder of the last applied ban, or -1 before the first one. ShowBan restores no
    /// materials while it is negative.
    /// </summary>
    private int banPrevIndex = -1;
    /// <summary>
    /// Index of the NONE entry in banOrder, recorded by BanInit. ShowBan subtracts one from later
    /// indices because no icon exists for that entry. The default of 5 means no shift for the first
    /// six entries.
    /// </summary>
    private int banEmptyIndex = 5;

    [System.NonSerialized]
    public ObscuredInt feverCount = 10;
    /// <summary>
    /// Seconds FeverCheck adds to the color-based feverTime when fever starts.
    /// </summary>
    private ObscuredFloat feverBaseTime = 5.0f;
    [System.NonSerialized]
    public ObscuredFloat feverTime = 0.0f;
    [System.NonSerialized]
    public ObscuredBool feverMode = false;
    [System.NonSerialized]
    public ObscuredInt feverCombo = 0;

    [System.NonSerialized]
    public ObscuredInt maxCombo = 0;
    /// <summary>
    /// Result count-up tween for the combo value. Update kills it and replaces it with a 0.1 s
    /// tween when the player taps to skip; scoreTween and coinTween below work the same way.
    /// </summary>
    private Tweener comboTween;
    [System.NonSerialized]
    public ObscuredInt score = 0;
    private Tweener scoreTween;
    [System.NonSerialized]
    public ObscuredInt rewardCoin = 0;
    private Tweener coinTween;
    [System.NonSerialized]
    public ObscuredBool musicEnd = false;
    /// <summary>
    /// Set together with musicEnd by GameOver. When both are set, Update handles result-screen
    /// input instead of gameplay input.
    /// </summary>
    private ObscuredBool gameOver = false;
    /// <summary>
    /// Values shown on the result screen. They start at zero and are tweened up to maxCombo, score
    /// and rewardCoin.
    /// </summary>
    private int resultCombo;
    private int resultScore;
    private int resultCoin;
    private ObscuredFloat adsRewardCoinRate = 1.0f;
    /// <summary>
    /// Becomes true when the coin count-up ends or the player taps to skip. It gates the
    /// Escape-to-home path, ViewAds, MyItem, and Retry and Home after the round ends.
    /// </summary>
    private ObscuredBool resultComplete = false;

    /// <summary>
    /// True while a press that began on empty space (no collider hit) is being dragged to rotate
    /// the block set.
    /// </summary>
    private bool emptyClick;
    private Vector3 prevClickPos;
    private Vector3 curClickPos;
    private float distanceX;
    private float distanceY;
    private Ray ray;
    private RaycastHit hit;
    /// <summary>
    /// Set by any press outside UI. ArriveNote reads it and clears it after each note arrival, so
    /// one press counts for one arrival window.
    /// </summary>
    public bool beatTouch;

    /// <summary>
    /// Adds the Manager and ItemManager components to this object if needed, so the singleton
    /// lookups below can find instances.
    /// </summary>
    private void Awake()
    {
        if (Singleton<Manager>.Instance == null) gameObject.AddComponent<Manager>();
        if (_itemManager == null) gameObject.AddComponent<ItemManager>();

        _manager = Singleton<Manager>.Instance;
        _itemManager = Singleton<ItemManager>.Instance;
    }

    private void Start()
    {
        // Start runs the setup steps in order. UI is scaled before notePosition is captured, and
        // beat is known before the note schedule at the end begins.
        Singleton<CRTManager>.Instance.BasicNoise();

        _dontStopBlockManager = Singleton<DontStopBlockManager>.Instance;
        _dontStopSoundManager = Singleton<DontStopSoundManager>.Instance;

        // Converts the camera's Euler angles from degrees to radians before taking the cosine.
        cosX = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.y);
        cosZ = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.x);

        // Scales every moving note's position and size by the screen ratio. notePosition is read
        // after this loop, so reset positions are already scaled.
        for (int i = 0; i < movingNote.Length; i++)
        {
            movingNote[i].transform.localPosition *= _manager.screenRate;
            movingNote[i].transform.localScale *= _manager.screenRate;
        }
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

        // Example: a BPM of 120 gives beat 0.5, beatDelay 0.2 and startDelay 7.5.
        beat = 60 / Singleton<SoundManager>.Instance.GetBGMInfo().BPM;
        beatDelay = beat * 0.4f;
        startDelay = beat * 15;

        // The max stage minus two becomes a score bonus; the floor at zero stops low stages from
        // lowering the rate.
        userMaxStage = (int)Singleton<User>.Instance.GetMaxStage() - 2;
        if (userMaxStage < 0) userMaxStage = 0;

        BanInit();

        // Pulses the first gauge slot once per beat with endless loops. The DOTween.KillAll call
        // in GameOver stops it.
        _feverGauge[0].transform.DOPunchScale(Vector3.one * 0.1f, beat, 1, 1).SetLoops(-1);

        bufPosition = hpUp.transform.localPosition;
        // HP-up item: the flag is cleared so the item is used up for this round. Max and current
        // HP on both bars go up by half; a max of 100 becomes 150, full.
        if (_itemManager.disposableItem[0])
        {
            _itemManager.disposableItem[0] = false;
            hpUp.gameObject.SetActive(true);
            float maxValue = hpGage.maxValue * 1.5f;
            hpGage.maxValue = maxValue;
            hpGage.value = maxValue;
            hpGageBack.maxValue = maxValue;
            hpGageBack.value = maxValue;
        }
        else
        {
            hpUp.gameObject.SetActive(false);
        }

        // Shield item: three shields. When the HP-up icon is hidden, the shields move into its
        // place, 45 units apart.
        if (_itemManager.disposableItem[1])
        {
            _itemManager.disposableItem[1] = false;
            feverShieldCount = 3;
            feverShield[0].gameObject.SetActive(true);
            feverShield[1].gameObject.SetActive(true);
            feverShield[2].gameObject.SetActive(true);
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

        // Potion item: the flag is cleared here, and the button stays usable until HpPotion spends
        // it.
        if (_itemManager.disposableItem[2])
        {
            _itemManager.disposableItem[2] = false;
            hpPotion.interactable = true;
        }
        else
        {
            hpPotion.interactable = false;
        }

        // Applies selected passive items that need a setup call at round start. Each is called
        // with argument 0.
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(1))) _itemManager.Taurus(0);
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(5))) _itemManager.Virgo(0);
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(11))) _itemManager.Pisces(0);

        // Shows the icon of each of the first three selected items and hides the unused slots.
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

        Singleton<StringManager>.Instance.FontChange(scoreText, scoreTextFontSize, 1.2f);
        Singleton<StringManager>.Instance.FontChange(scorePlusRateText, scorePlusRateTextFontSize, 1.2f);
        Singleton<StringManager>.Instance.FontChange(coinPlusRateText, coinPlusRateTextFontSize, 1.2f);
        Singleton<StringManager>.Instance.FontChange(resultMaxComboText, resultMaxComboTextFontSize, 1.2f);
        Singleton<StringManager>.Instance.FontChange(resultScoreText, resultScoreTextFontSize, 1.2f);
        Singleton<StringManager>.Instance.FontChange(resultCoinText, resultCoinTextFontSize, 1.2f);
        // Initial score label in the current language, showing zero.
        scoreText.text = $"{Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex]}:0";

        bgmInit();
        fxInit();
        // A failed fade-in is ignored so the round can still start.
        try
        {
            Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
        }
        catch
        {
        }

        // Four staggered repeating calls, one beat apart, each repeating every four beats, so one
        // note pair starts each beat. At 0.5 s per beat, pair 1 starts at 0 s, 2 s, 4 s and pair 2
        // at 0.5 s, 2.5 s, and so on.
        InvokeRepeating("MoveNote1", 0, beat * 4);
        InvokeRepeating("MoveNote2", beat, beat * 4);
        InvokeRepeating("MoveNote3", beat * 2, beat * 4);
        InvokeRepeating("MoveNote4", beat * 3, beat * 4);
    }

    /// <summary>
    /// When the app goes to the background during play, shows the pause popup at once (zero-length
    /// fade). It then freezes time and pauses the music, as the pause button does.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!musicEnd)
        {
            // The time-scale check skips this when the game is already paused.
            if (pauseStatus && Time.timeScale == 1.0f)
            {
                pausePopup.DOFade(1.0f, 0).OnComplete(() =>
                {
                    Time.timeScale = 0.0f;
                    Singleton<SoundManager>.Instance.BGMPause();
                    if (feverMode) Singleton<SoundManager>.Instance.FeverPause();
                });
                pausePopup.blocksRaycasts = true;
            }
        }
    }

    private void Update()
    {
        // The back HP bar trails the front one at 20 units per second when HP falls, and snaps to
        // it when HP rises. A drop from 80 to 60 takes the back bar one second to catch up.
        if (hpGage.value < hpGageBack.value)
        {
            hpGageBack.value -= 20.0f * Time.deltaTime;
        }
        else if (hpGage.value != hpGageBack.value)
        {
            hpGageBack.value = hpGage.value;
        }

        // Result mode: a press during the count-up jumps all three tallies to their final values.
        if (musicEnd && gameOver)
        {
            if (comboTween != null)
            {
                // Only possible once Result has created comboTween, about 0.3 s after the popup
                // starts fading in. Each count-up is killed where it stands and replaced by a 0.1
                // s tween from the current value to the final value.
                if (!resultComplete && Input.GetMouseButtonDown(0))
                {
                    resultComplete = true;
                    comboTween.Kill(false);
                    comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, maxCombo, 0.1f).OnUpdate(() =>
                    {
                        resultMaxComboText.text = $"{Singleton<StringManager>.Instance.stringList["MaxCombo"][(int)Singleton<AppInfomation>.Instance.countryIndex]} {resultCombo}";
                    });
                    scoreTween.Kill(false);
                    scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 0.1f).OnUpdate(() =>
                    {
                        resultScoreText.text = $"{Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex]} {resultScore}";
                    });
                    coinTween.Kill(false);
                    coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, rewardCoin, 0.1f).OnUpdate(() =>
                    {
                        resultCoinText.text = $"{Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex]} {resultCoin}";
                    });
                }
            }
        }
        else
        {
            // Gameplay input ignores presses that land on UI, so buttons do not also hit blocks.
            if (!_manager.IsPointerOverUIObject())
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // Any press outside UI counts as a beat tap for ArriveNote, whether or not it
                    // hits a block.
                    beatTouch = true;
                    ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                    // Ray from the touch point into the scene, up to 100 units long.
                    if (Physics.Raycast(ray, out hit, 100))
                    {
                        emptyClick = false;
                        // Colored blocks and item blocks go to the block manager; item tags that
                        // contain SCORPIUS are excluded. Other hit tags are only printed.
                        if (hit.collider.tag.Equals("Y") || hit.collider.tag.Equals("R") || hit.collider.tag.Equals("G") || hit.collider.tag.Equals("B")
                            || (hit.collider.tag.Contains("ITEM") && !hit.collider.tag.Contains("SCORPIUS")))
                        {
                            _dontStopBlockManager.InBlock(hit.transform.gameObject);
                        }
                        else
                        {
                            print(hit.collider.tag);
                        }
                    }
                    else
                    {
                        // A drag starts only with one finger down, or with the mouse in the
                        // Windows editor, so multi-touch presses do not rotate the set.
                        if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
                        {
                            // No drag starts during fever; FeverBackGround spins the set itself
                            // then.
                            if (!feverMode)
                            {
                                curClickPos = Input.mousePosition;
                                prevClickPos = curClickPos;
                                emptyClick = true;
                            }
                        }
                    }
                }
                else if (Input.GetMouseButton(0) && emptyClick)
                {
                    // While the drag continues, the same one-touch rule is checked each frame
                    // before the set is rotated.
                    if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
                    {
                        BlockRotateSmooth();
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    // Releasing ends the drag, so the next press must start a new one.
                    emptyClick = false;
                }
            }

            if (!musicEnd)
            {
                playTime += Time.deltaTime;

                // HP drains only after the intro plus one beat, and only while above zero.
                if (hpGage.value > 0 && playTime > startDelay + beat)
                {
                    hpGage.value -= hpDecrease * Time.deltaTime;
                    // Below 30% of max HP the bar pulses red, looping every half beat; at or above
                    // 30% the pulse is killed and the color goes back to white.
                    if (!DOTween.IsTweening(hpGageImage) && hpGage.value < hpGage.maxValue * 0.3f)
                    {
                        hpGageImage.DOColor(Color.red, beat * 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
                    }
                    else if (DOTween.IsTweening(hpGageImage) && hpGage.value >= hpGage.maxValue * 0.3f)
                    {
                        hpGageImage.DOKill();
                        hpGageImage.color = Color.white;
                    }
                }
                else if (!feverMode && hpGage.value <= 0)
                {
                    // Reached when HP is zero or below outside fever. During fever an empty bar
                    // does not end the round until fever is over.
                    GameOver();
                }

                // Item multipliers times the ban multiplier, plus the stage bonus, plus one for
                // the score-double perk. Example: 1 × 1 × 1.3 + 2 + 1 = 4.3, shown as
                // Score+330.00%.
                totalScorePlusRate = _itemManager.taurusScoreRate * _itemManager.piscesScoreRate * banScoreRate + userMaxStage;
                if (Singleton<User>.Instance.GetScoreDouble())
                {
                    totalScorePlusRate += 1;
                }
                if (totalScorePlusRate > 1)
                {
                    scorePlusRateText.text = $"{Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex]}+{((totalScorePlusRate - 1) * 100).ToString("0.00")}%";
                }
                else
                {
                    scorePlusRateText.text = string.Empty;
                }

                // Coin rate is fully multiplicative and the coin-double perk doubles it. Example:
                // 1 × 1 × 1.5 × 2 = 3.0, shown as Coin+200.00%.
                totalCoinPlusRate = _itemManager.geminiCoinPlusRate * _itemManager.piscesCoinPlusRate * banCoinPlusRate;
                if (Singleton<User>.Instance.GetCoinDouble())
                {
                    totalCoinPlusRate *= 2;
                }
                if (totalCoinPlusRate > 1)
                {
                    coinPlusRateText.text = $"{Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex]}+{((totalCoinPlusRate - 1) * 100).ToString("0.00")}%";
                }
                else
                {
                    coinPlusRateText.text = string.Empty;
                }
            }
        }


        // Escape is ignored while a screen fade is running.
        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade)
        {
            if (musicEnd)
            {
                // After the round, Escape acts only when the result popup is fully shown and the
                // count-up is done. It first closes the empty-ad popup if it is open, and
                // otherwise goes home.
                if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha == 1)
                {
                    if (resultComplete)
                    {
                        if (resultADEmptyPopup.activeSelf)
                        {
                            resultADEmptyPopup.SetActive(false);
                        }
                        else
                        {
                            StartCoroutine("HomeCoroutine");
                        }
                    }
                }
            }
            else
            {
                // During play, Escape toggles pause. Pausing fades the popup in over 0.3 s and
                // then sets time scale to 0; its completion callback is where the music pauses.
                if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1)
                {
                    pausePopup.DOFade(1.0f, 0.3f).OnComplete(() =>
                    {
                        Time.timeScale = 0.0f;
                        Singleton<SoundManager>.Instance.BGMPause();
                        if (feverMode) Singleton<SoundManager>.Instance.FeverPause();
                    });
                    pausePopup.blocksRaycasts = true;
                }
                else if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0)
                {
                    // Time scale is restored before the fade-out starts, because a scaled-time
                    // tween would not advance at time scale 0. The same BGMPause and FeverPause
                    // calls are used here as when pausing.
                    Time.timeScale = 1.0f;
                    Singleton<SoundManager>.Instance.BGMPause();
                    if (feverMode) Singleton<SoundManager>.Instance.FeverPause();
                    pausePopup.DOFade(0f, 0.3f).OnComplete(() =>
                    {
                        pausePopup.blocksRaycasts = false;
                    });
                }
            }
        }
    }

    private void BlockRotate()
    {
        curClickPos = Input.mousePosition;
        distanceX = curClickPos.x - prevClickPos.x;
        distanceY = curClickPos.y - prevClickPos.y;
        if (distanceX > 20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
        {
            if (!DOTween.IsTweening(_dontStopBlockManager.blockSet))
            {
                _dontStopBlockManager.blockSet.DORotate(_dontStopBlockManager.blockSet.eulerAngles + Vector3.down * 90, beat);
            }
            emptyClick = false;
        }
        else if (distanceX < -20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
        {
            if (!DOTween.IsTweening(_dontStopBlockManager.blockSet))
            {
                _dontStopBlockManager.blockSet.DORotate(_dontStopBlockManager.blockSet.eulerAngles + Vector3.up * 90, beat);
            }
            emptyClick = false;
        }
        prevClickPos = curClickPos;
    }

    /// <summary>
    /// Rotates the block set around Y by one degree per pixel of horizontal movement since the last
    /// frame. The sign is reversed, so a 30-pixel drag to the right turns the set by -30 degrees.
    /// </summary>
    private void BlockRotateSmooth()
    {
        curClickPos = Input.mousePosition;
        distanceX = prevClickPos.x - curClickPos.x;
        _dontStopBlockManager.blockSet.Rotate(new Vector3(0, distanceX, 0));
        prevClickPos = curClickPos;
    }

    /// <summary>
    /// Builds the ban-order icons. Each entry that is not NONE gets the next blockImage, colored
    /// for its block, and the index of a NONE entry is recorded for ShowBan.
    /// </summary>
    private void BanInit()
    {
        if (banOrder.Length > 0)
        {
            int index = 0;
            for (int i = 0; i < banOrder.Length; i++)
            {
                if (banOrder[i] != Block.NONE)
                {
                    blockImage[index].gameObject.SetActive(true);
                    switch (banOrder[i])
                    {
                        case Block.Y:
                            blockImage[index].color = _manager.blockColors[0];
                            break;
                        case Block.R:
                            blockImage[index].color = _manager.blockColors[1];
                            break;
                        case Block.G:
                            blockImage[index].color = _manager.blockColors[2];
                            break;
                        case Block.B:
                            blockImage[index].color = _manager.blockColors[3];
                            break;
                    }
                    index++;
                }
                else
                {
                    // Only the last NONE entry's index is kept.
                    banEmptyIndex = i;
                }
            }

            // Centres the icons on a 45-unit grid scaled to the screen. Two icons sit at ±22.5,
            // three at -45, 0, 45 and four at ±22.5 and ±67.5. The final else branch also handles
            // any other count with the four-icon layout.
            float y = blockImage[0].transform.localPosition.y;
            if (index == 1)
            {
                blockImage[0].transform.localPosition = new Vector3(0, y, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;

                banImage[0].transform.localPosition = new Vector3(0, y, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
            }
            else if (index == 2)
            {
                blockImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, y, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, y, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;

                banImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, y, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, y, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
            }
            else if (index == 3)
            {
                blockImage[0].transform.localPosition = new Vector3(-45 * _manager.screenRate, y, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(0, y, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(45 * _manager.screenRate, y, 0);
                blockImage[2].transform.localScale *= _manager.screenRate;

                banImage[0].transform.localPosition = new Vector3(-45 * _manager.screenRate, y, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(0, y, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(45 * _manager.screenRate, y, 0);
                banImage[2].transform.localScale *= _manager.screenRate;
            }
            else
            {
                blockImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, y, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, y, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, y, 0);
                blockImage[2].transform.localScale *= _manager.screenRate;
                blockImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, y, 0);
                blockImage[3].transform.localScale *= _manager.screenRate;

                banImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, y, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, y, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, y, 0);
                banImage[2].transform.localScale *= _manager.screenRate;
                banImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, y, 0);
                banImage[3].transform.localScale *= _manager.screenRate;
            }
        }
        else
        {
            // With no ban order, the four icons simply take the Y, R, G, B colors in order.
            blockImage[0].color = _manager.blockColors[0];
            blockImage[1].color = _manager.blockColors[1];
            blockImage[2].color = _manager.blockColors[2];
            blockImage[3].color = _manager.blockColors[3];
        }
    }

    private void MoveNote1()
    {
        // Both notes of a pair slide linearly to x = 0 over two beats and become visible when the
        // tween starts. The arrival check is tied to the second note's completion.
        movingNote[0].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(() =>
        {
            movingNote[0].gameObject.SetActive(true);
        });

        movingNote[1].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(() =>
        {
            movingNote[1].gameObject.SetActive(true);
        }).OnComplete(() =>
        {
            StartCoroutine(ArriveNote(0));
        });
    }

    private void MoveNote2()
    {
        movingNote[2].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(() =>
        {
            movingNote[2].gameObject.SetActive(true);
        });

        movingNote[3].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(() =>
        {
            movingNote[3].gameObject.SetActive(true);
        }).OnComplete(() =>
        {
            StartCoroutine(ArriveNote(1));
        });
    }

    private void MoveNote3()
    {
        movingNote[4].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(() =>
        {
            movingNote[4].gameObject.SetActive(true);
        });

        movingNote[5].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(() =>
        {
            movingNote[5].gameObject.SetActive(true);
        }).OnComplete(() =>
        {
            StartCoroutine(ArriveNote(2));
        });
    }

    private void MoveNote4()
    {
        movingNote[6].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(() =>
        {
            movingNote[6].gameObject.SetActive(true);
        });

        movingNote[7].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(() =>
        {
            movingNote[7].gameObject.SetActive(true);
        }).OnComplete(() =>
        {
            StartCoroutine(ArriveNote(3));
        });
    }

    /// <summary>
    /// Waits beatDelay after a pair arrives, hides it and puts it back at its start position. It
    /// then charges a miss if no tap came since the previous arrival.
    /// </summary>
    private IEnumerator ArriveNote(int index)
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

        // The penalty starts only three beats after the intro. It is sent by name to the block
        // manager with the value 5.
        if (!beatTouch)
        {
            if (playTime > startDelay + beat * 3)
            {
                _dontStopBlockManager.SendMessage("InCorrect", 5);
            }
        }
        // Cleared after each arrival, so a tap counts for one window only.
        beatTouch = false;
    }

    /// <summary>
    /// One ban cycle that restarts itself. When the next color differs from the current ban, it
    /// warns for 3 seconds, then applies the ban. It then moves to the next entry, wrapping to the
    /// start, and waits out the rest of banChangeTime.
    /// </summary>
    private IEnumerator RandomBan()
    {
        if (banOrder.Length == 0)
        {
            banBlock = Block.NONE;
            banScoreRate = banScoreRates[0];
            banCoinPlusRate = banCoinPlusRates[0];
        }
        else
        {
            if (banOrder.Length > 0 && !musicEnd)
            {
                // The warning flashes only when the ban actually changes, so repeated entries of
                // the same color keep the ban in place silently.
                if (banBlock != banOrder[banIndex])
                {
                    switch (banOrder[banIndex])
                    {
                        case Block.Y:
                            warning[0].color = _manager.colorA;
                            warning[1].color = _manager.colorA;

                            warning[0].sprite = warningSprite[0];
                            warning[1].sprite = warningSprite[0];
                            // Five yoyo loops of 0.6 s each last the same 3 seconds as the wait
                            // below, and an odd loop count leaves the warning at full alpha until
                            // the fade-out.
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
                            warning[0].color = _manager.colorA;
                            break;
                    }
                }

                // The warning period. The ban is applied only after this wait.
                yield return new WaitForSeconds(3);

                if (banBlock != banOrder[banIndex])
                {
                    warning[0].DOFade(0, 1).SetEase(Ease.Linear);
                    warning[1].DOFade(0, 1.0f).SetEase(Ease.Linear);

                    // banBlock is updated before ShowBan, which reads banOrder[banIndex] itself;
                    // banIndex must not advance before this call.
                    banBlock = banOrder[banIndex];

                    ShowBan();
                }

                // Records the entry just processed so the next ShowBan can restore its color's
                // materials.
                if (banIndex != -1)
                {
                    banPrevIndex = banIndex;
                }
                banIndex++;
                if (banIndex >= banOrder.Length) banIndex = 0;

                // With banChangeTime 10, this waits 7 more seconds, so each cycle lasts about 10
                // seconds.
                yield return new WaitForSeconds(banChangeTime - 3);
                StartCoroutine("RandomBan");
            }
        }
    }

    /// <summary>
    /// Shows the icon for the current ban, switches that color's blocks to ban materials and sets
    /// the ban multipliers. It then restores the previous ban color's blocks to their normal
    /// materials.
    /// </summary>
    private void ShowBan()
    {
        // Converts the banOrder index to an icon index by skipping the NONE slot. With the order
        // {Y, NONE, R}, the NONE is at 1, so R at index 2 uses icon 1.
        int index = banIndex;
        if (banIndex > banEmptyIndex)
        {
            index = banIndex - 1;
        }

        // Hides the first four ban icons, so banImage must hold at least four.
        for (int i = 0; i < 4; i++)
        {
            banImage[i].gameObject.SetActive(false);
        }

        switch (banOrder[banIndex])
        {
            case Block.Y:
                banScoreRate = banScoreRates[1];
                banCoinPlusRate = banCoinPlusRates[1];

                // Every block of the banned color gets the ban material. The inner child changes
                // only on unselected blocks, so selected blocks keep their selection look.
                for (int i = 0; i < _dontStopBlockManager.yBlockLists.Count; i++)
                {
                    _dontStopBlockManager.yBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterialBan[0];
                    if (!_dontStopBlockManager.yBlockLists[i].selected)
                    {
                        _dontStopBlockManager.yBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialInBan[0];
                    }
                }
                banImage[index].gameObject.SetActive(true);
                break;

            case Block.R:
                banScoreRate = banScoreRates[2];
                banCoinPlusRate = banCoinPlusRates[2];

                for (int i = 0; i < _dontStopBlockManager.rBlockLists.Count; i++)
                {
                    _dontStopBlockManager.rBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterialBan[1];
                    if (!_dontStopBlockManager.rBlockLists[i].selected)
                    {
                        _dontStopBlockManager.rBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialInBan[1];
                    }
                }
                banImage[index].gameObject.SetActive(true);
                break;

            case Block.G:
                banScoreRate = banScoreRates[3];
                banCoinPlusRate = banCoinPlusRates[3];

                for (int i = 0; i < _dontStopBlockManager.gBlockLists.Count; i++)
                {
                    _dontStopBlockManager.gBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterialBan[2];
                    if (!_dontStopBlockManager.gBlockLists[i].selected)
                    {
                        _dontStopBlockManager.gBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialInBan[2];
                    }
                }
                banImage[index].gameObject.SetActive(true);
                break;

            case Block.B:
                banScoreRate = banScoreRates[4];
                banCoinPlusRate = banCoinPlusRates[4];

                for (int i = 0; i < _dontStopBlockManager.bBlockLists.Count; i++)
                {
                    _dontStopBlockManager.bBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterialBan[3];
                    if (!_dontStopBlockManager.bBlockLists[i].selected)
                    {
                        _dontStopBlockManager.bBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialInBan[3];
                    }
                }
                banImage[index].gameObject.SetActive(true);
                break;

            default:
                banScoreRate = banScoreRates[0];
                banCoinPlusRate = banCoinPlusRates[0];
                break;
        }

        // Restores the blocks of the previous ban color. This runs after the new ban is applied,
        // and RandomBan calls ShowBan only when the color changes.
        if (banPrevIndex >= 0)
        {
            switch (banOrder[banPrevIndex])
            {
                case Block.Y:

                    for (int i = 0; i < _dontStopBlockManager.yBlockLists.Count; i++)
                    {
                        _dontStopBlockManager.yBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterial[0];
                        if (!_dontStopBlockManager.yBlockLists[i].selected)
                        {
                            _dontStopBlockManager.yBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialIn[0];
                        }
                    }
                    break;

                case Block.R:

                    for (int i = 0; i < _dontStopBlockManager.rBlockLists.Count; i++)
                    {
                        _dontStopBlockManager.rBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterial[1];
                        if (!_dontStopBlockManager.rBlockLists[i].selected)
                        {
                            _dontStopBlockManager.rBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialIn[1];
                        }
                    }
                    break;

                case Block.G:

                    for (int i = 0; i < _dontStopBlockManager.gBlockLists.Count; i++)
                    {
                        _dontStopBlockManager.gBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterial[2];
                        if (!_dontStopBlockManager.gBlockLists[i].selected)
                        {
                            _dontStopBlockManager.gBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialIn[2];
                        }
                    }
                    break;

                case Block.B:

                    for (int i = 0; i < _dontStopBlockManager.bBlockLists.Count; i++)
                    {
                        _dontStopBlockManager.bBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterial[3];
                        if (!_dontStopBlockManager.bBlockLists[i].selected)
                        {
                            _dontStopBlockManager.bBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialIn[3];
                        }
                    }
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Hides every ban icon and puts the normal materials back on the blocks of the color at
    /// banPrevIndex. Ban multipliers and banBlock are left as they are.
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
                for (int i = 0; i < _dontStopBlockManager.yBlockLists.Count; i++)
                {
                    _dontStopBlockManager.yBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterial[0];
                    if (!_dontStopBlockManager.yBlockLists[i].selected)
                    {
                        _dontStopBlockManager.yBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialIn[0];
                    }
                }
                break;

            case Block.R:
                for (int i = 0; i < _dontStopBlockManager.rBlockLists.Count; i++)
                {
                    _dontStopBlockManager.rBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterial[1];
                    if (!_dontStopBlockManager.rBlockLists[i].selected)
                    {
                        _dontStopBlockManager.rBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialIn[1];
                    }
                }
                break;

            case Block.G:
                for (int i = 0; i < _dontStopBlockManager.gBlockLists.Count; i++)
                {
                    _dontStopBlockManager.gBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterial[2];
                    if (!_dontStopBlockManager.gBlockLists[i].selected)
                    {
                        _dontStopBlockManager.gBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialIn[2];
                    }
                }
                break;

            case Block.B:
                for (int i = 0; i < _dontStopBlockManager.bBlockLists.Count; i++)
                {
                    _dontStopBlockManager.bBlockLists[i].blockRenderer.material = _dontStopBlockManager.blockMaterial[3];
                    if (!_dontStopBlockManager.bBlockLists[i].selected)
                    {
                        _dontStopBlockManager.bBlockLists[i].blockChildRenderer.material = _dontStopBlockManager.blockMaterialIn[3];
                    }
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Plays the combo popup with the block manager's current combo count and raises maxCombo when
    /// the count is higher.
    /// </summary>
    public void ComboEffect()
    {
        float time = 0.8f;
        int comboCount = _dontStopBlockManager.combo.Count;

        // Kills running tweens first, so a new combo restarts the animation instead of stacking on
        // a half-finished one.
        _combo.transform.DOKill();
        _combo.DOKill();
        _comboSizeRed.transform.DOKill();
        _comboSizeRed.DOKill();
        _comboSizeYellow.DOKill();
        _combo.transform.DOScale(0, 0);
        _comboSizeRed.transform.DOScale(0, 0);
        _comboSizeRed.DOFade(0, 0);
        _comboSizeYellow.DOFade(0, 0);
        _comboSizeRed.text = "X" + comboCount;
        _comboSizeYellow.text = "X" + comboCount;
        // Grows and fades in over 0.8 s, then the scale snaps to zero while the alpha fades out
        // over another 0.8 s.
        _combo.transform.DOScale(Vector3.one, time).OnComplete(() =>
        {
            _combo.transform.DOScale(Vector3.zero, 0);
        });
        _combo.DOFade(1, time).OnComplete(() =>
        {
            _combo.DOFade(0, time);
        });
        _comboSizeRed.transform.DOScale(Vector3.one, time).OnComplete(() =>
        {
            _comboSizeRed.transform.DOScale(Vector3.zero, 0);
        });
        _comboSizeRed.DOFade(1, time).OnComplete(() =>
        {
            _comboSizeRed.DOFade(0, time);
        });
        _comboSizeYellow.DOFade(1, time).OnComplete(() =>
        {
            _comboSizeYellow.DOFade(0, time);
        });

        // maxCombo only ever rises here. Result shows it as the best combo of the round.
        if (maxCombo < comboCount) maxCombo = comboCount;
    }

    /// <summary>
    /// Same popup pattern as ComboEffect, with the fever combo count and 0.3 s steps.
    /// </summary>
    public void FeverEffect()
    {
        float time = 0.3f;

        _feverSizeRed.transform.DOKill();
        _feverSizeRed.DOKill();
        _feverSizeYellow.DOKill();
        _feverSizeRed.transform.DOScale(0, 0);
        _feverSizeRed.DOFade(0, 0);
        _feverSizeYellow.DOFade(0, 0);
        _feverSizeRed.text = "X" + feverCombo;
        _feverSizeYellow.text = "X" + feverCombo;
        _feverSizeRed.transform.DOScale(Vector3.one, time).OnComplete(() =>
        {
            _feverSizeRed.transform.DOScale(Vector3.zero, 0);
        });
        _feverSizeRed.DOFade(1, time).OnComplete(() =>
        {
            _feverSizeRed.DOFade(0, time);
        });
        _feverSizeYellow.DOFade(1, time).OnComplete(() =>
        {
            _feverSizeYellow.DOFade(0, time);
        });
    }

    /// <summary>
    /// Shows MISS with the same kill, reset and pop pattern; IncorrectEffect uses the same two
    /// texts.
    /// </summary>
    public void MissEffect()
    {
        float time = 0.3f;

        _missSizeRed.transform.DOKill();
        _missSizeRed.DOKill();
        _missSizeWhite.DOKill();
        _missSizeRed.transform.DOScale(0, 0);
        _missSizeRed.DOFade(0, 0);
        _missSizeWhite.DOFade(0, 0);
        _missSizeRed.text = "MISS";
        _missSizeWhite.text = "MISS";
        _missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(() =>
        {
            _missSizeRed.transform.DOScale(Vector3.zero, 0);
        });
        _missSizeRed.DOFade(1, time).OnComplete(() =>
        {
            _missSizeRed.DOFade(0, time);
        });
        _missSizeWhite.DOFade(1, time).OnComplete(() =>
        {
            _missSizeWhite.DOFade(0, time);
        });
    }
    
    /// <summary>
    /// Shares the miss texts, so a new INCORRECT cuts off a MISS still on screen, and the other way
    /// round.
    /// </summary>
    public void IncorrectEffect()
    {
        float time = 0.3f;

        _missSizeRed.transform.DOKill();
        _missSizeRed.DOKill();
        _missSizeWhite.DOKill();
        _missSizeRed.transform.DOScale(0, 0);
        _missSizeRed.DOFade(0, 0);
        _missSizeWhite.DOFade(0, 0);
        _missSizeRed.text = "INCORRECT";
        _missSizeWhite.text = "INCORRECT";
        _missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(() =>
        {
            _missSizeRed.transform.DOScale(Vector3.zero, 0);
        });
        _missSizeRed.DOFade(1, time).OnComplete(() =>
        {
            _missSizeRed.DOFade(0, time);
        });
        _missSizeWhite.DOFade(1, time).OnComplete(() =>
        {
            _missSizeWhite.DOFade(0, time);
        });
    }

    /// <summary>
    /// Kills running tweens on all eight notes and tints them with the block's color. NONE and
    /// other values keep the current color. Every note then fades back to white over 0.5 s.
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

        switch (block)
        {
            case Block.Y:
                movingNote[0].color = _manager.blockColors[0];
                movingNote[1].color = _manager.blockColors[0];
                movingNote[2].color = _manager.blockColors[0];
                movingNote[3].color = _manager.blockColors[0];
                movingNote[4].color = _manager.blockColors[0];
                movingNote[5].color = _manager.blockColors[0];
                movingNote[6].color = _manager.blockColors[0];
                movingNote[7].color = _manager.blockColors[0];
                break;

            case Block.R:
                movingNote[0].color = _manager.blockColors[1];
                movingNote[1].color = _manager.blockColors[1];
                movingNote[2].color = _manager.blockColors[1];
                movingNote[3].color = _manager.blockColors[1];
                movingNote[4].color = _manager.blockColors[1];
                movingNote[5].color = _manager.blockColors[1];
                movingNote[6].color = _manager.blockColors[1];
                movingNote[7].color = _manager.blockColors[1];
                break;

            case Block.G:
                movingNote[0].color = _manager.blockColors[2];
                movingNote[1].color = _manager.blockColors[2];
                movingNote[2].color = _manager.blockColors[2];
                movingNote[3].color = _manager.blockColors[2];
                movingNote[4].color = _manager.blockColors[2];
                movingNote[5].color = _manager.blockColors[2];
                movingNote[6].color = _manager.blockColors[2];
                movingNote[7].color = _manager.blockColors[2];
                break;

            case Block.B:
                movingNote[0].color = _manager.blockColors[3];
                movingNote[1].color = _manager.blockColors[3];
                movingNote[2].color = _manager.blockColors[3];
                movingNote[3].color = _manager.blockColors[3];
                movingNote[4].color = _manager.blockColors[3];
                movingNote[5].color = _manager.blockColors[3];
                movingNote[6].color = _manager.blockColors[3];
                movingNote[7].color = _manager.blockColors[3];
                break;

            default:
                break;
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
    /// Adds count copies of block to the fever list, but only when it differs from the last entry,
    /// so the same color twice in a row is ignored. It then rebuilds feverTime and recolors the
    /// gauge.
    /// </summary>
    public void FeverAdd(Block block, int count = 1)
    {
        if (_dontStopBlockManager.feverCombo.Count == 0 || _dontStopBlockManager.feverCombo[_dontStopBlockManager.feverCombo.Count - 1] != block)
        {
            int feverComboCount = _dontStopBlockManager.feverCombo.Count + count;

            // The gauge has eleven slots, so at most the first eleven entries are drawn and timed;
            // _feverGauge must hold at least eleven images.
            if (feverComboCount > 11) feverComboCount = 11;

            // feverTime is rebuilt from zero each time, so it always matches the drawn entries.
            feverTime = 0.0f;
            for (int i = 0; i < count; i++)
            {
                _dontStopBlockManager.feverCombo.Add(block);
            }

            // Entry i is drawn in slot feverComboCount - 1 - i and adds its color's time. Example:
            // list [Y, R] plus B gives 0.1 + 0.26 + 0.8 = 1.16 s, with Y in slot 2, R in slot 1
            // and B in slot 0.
            for (int i = 0; i < feverComboCount; i++)
            {
                Block fever = _dontStopBlockManager.feverCombo[i];
                switch (fever)
                {
                    case Block.Y:
                        feverTime += 0.1f;
                        _feverGauge[feverComboCount - 1 - i].DOColor(_manager.blockColors[0], beat);
                        break;
                    case Block.R:
                        feverTime += 0.26f;
                        _feverGauge[feverComboCount - 1 - i].DOColor(_manager.blockColors[1], beat);
                        break;
                    case Block.G:
                        feverTime += 0.48f;
                        _feverGauge[feverComboCount - 1 - i].DOColor(_manager.blockColors[2], beat);
                        break;
                    case Block.B:
                        feverTime += 0.8f;
                        _feverGauge[feverComboCount - 1 - i].DOColor(_manager.blockColors[3], beat);
                        break;
                    default:
                        feverTime += 1;
                        _feverGauge[feverComboCount - 1 - i].DOColor(Color.magenta, beat);
                        break;
                }

                // Only the top count slots fade in. These are the slots newly filled by this call,
                // since the gauge grows by count.
                if (i < count)
                {
                    _feverGauge[feverComboCount - 1 - i].DOFade(1, beat);
                }
            }
        }
    }

    /// <summary>
    /// Starts fever once the list holds feverCount entries (10) and the round is still running. The
    /// 5-second base is added to the color time, so 1.16 becomes 6.16 s.
    /// </summary>
    public void FeverCheck()
    {
        if (_dontStopBlockManager.feverCombo.Count >= feverCount && !musicEnd)
        {
            print("FEVER!!");
            feverTime += feverBaseTime;
            StartCoroutine("FeverOn");
        }
    }

    /// <summary>
    /// Runs fever for feverTime plus the item bonus. Notes are hidden, fever music plays, the
    /// background scrolls and the set spins. It fades out over the last 3.3 s, then ends fever and
    /// restores the gauge and notes.
    /// </summary>
    private IEnumerator FeverOn()
    {
        // Hides the note images only; their scheduled tweens keep running, so the notes are back
        // in step when re-enabled.
        for (int i = 0; i < movingNote.Length; i++)
        {
            movingNote[i].enabled = false;
        }

        Singleton<SoundManager>.Instance.FeverPlay();

        _dontStopBlockManager.FloorChange(Block.NONE);
        feverMode = true;

        _fever.DOFade(1f, 0.3f);
        _fever.transform.DOShakePosition(feverTime + _itemManager.virgoFeverTimePlus, 10, 10, 90, false, false);
        _feverBackground[0].gameObject.SetActive(true);
        _feverBackground[1].gameObject.SetActive(true);
        _feverBackground[0].GetComponent<Image>().DOFade(1, 0.3f);
        _feverBackground[1].GetComponent<Image>().DOFade(1, 0.3f);
        StartCoroutine("FeverBackGround");
        _dontStopBlockManager.StartCoroutine("FeverBlockSpawn");
        // FeverClear(true) hides the gauge and keeps feverTime, because the wait below still reads
        // it.
        FeverClear(true);

        // Example: 6.16 s total waits 2.86 s here, starts 3.3 s fades, waits 3 s more and ends
        // about 0.3 s before the fades finish.
        yield return new WaitForSeconds(feverTime + _itemManager.virgoFeverTimePlus - 3.3f);
        Singleton<SoundManager>.Instance.feverAudio.DOFade(0.0f, 3.3f).SetEase(Ease.Linear);
        _feverBackground[0].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(() =>
        {
            _feverBackground[0].gameObject.SetActive(false);
        });
        _feverBackground[1].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(() =>
        {
            _feverBackground[1].gameObject.SetActive(false);
        });

        yield return new WaitForSeconds(3);

        Singleton<SoundManager>.Instance.FeverStop();

        // Clearing feverMode also ends the FeverBackGround restart loop and lets Update's
        // game-over check run again.
        feverMode = false;
        feverTime = 0.0f;
        feverCombo = 0;

        StopCoroutine("FeverBackGround");
        _dontStopBlockManager.StopCoroutine("FeverBlockSpawn");
        _fever.DOFade(0f, 0.3f);
        _fever.transform.DOKill();
        // Turns the spun block set back to zero rotation, taking the shortest path.
        _dontStopBlockManager.blockSet.DORotate(Vector3.zero, 0.3f, RotateMode.FastBeyond360);
        _feverGaugeTransform.gameObject.SetActive(true);

        for (int i = 0; i < movingNote.Length; i++)
        {
            movingNote[i].enabled = true;
        }
    }

    /// <summary>
    /// One frame of fever motion that restarts itself while feverMode is set. It scrolls both
    /// backgrounds up at 1000 units per second and spins the block set at 400 degrees per second.
    /// </summary>
    private IEnumerator FeverBackGround()
    {
        if (feverMode)
        {
            _feverBackground[0].localPosition += Vector3.up * 1000 * Time.deltaTime;
            _feverBackground[1].localPosition += Vector3.up * 1000 * Time.deltaTime;

            // When one background passes y = 1280, it jumps 1280 below the other, so the two
            // pieces keep looping.
            if (_feverBackground[0].localPosition.y >= 1280)
            {
                _feverBackground[0].localPosition = _feverBackground[1].localPosition + Vector3.down * 1280;
            }
            if(_feverBackground[1].localPosition.y >= 1280)
            {
                _feverBackground[1].localPosition = _feverBackground[0].localPosition + Vector3.down * 1280;
            }

            _dontStopBlockManager.blockSet.Rotate(Vector3.up * 400 * Time.deltaTime);

            yield return null;
            StartCoroutine("FeverBackGround");
        }
    }

    /// <summary>
    /// Empties the fever list and resets the gauge: slots 1 onward go white and transparent, and
    /// slot 0 goes gray. With fever set, the gauge is hidden and feverTime kept for FeverOn;
    /// otherwise feverTime is reset.
    /// </summary>
    public void FeverClear(bool fever = false)
    {
        for (int i = 1; i < _feverGauge.Length; i++)
        {
            _feverGauge[i].DOKill();
            _feverGauge[i].DOColor(Color.white, 0.3f);
            _feverGauge[i].DOFade(0f, 0.3f);
        }
        _feverGauge[0].DOKill();
        _feverGauge[0].DOColor(_manager.colorGray, 0.3f);
        if (fever)
        {
            _feverGaugeTransform.gameObject.SetActive(false);
        }
        else
        {
            feverTime = 0.0f;
        }
        _dontStopBlockManager.feverCombo.Clear();
    }

    /// <summary>
    /// Healing is scaled by two item rates, so 10 at rates 1.2 and 1 heals 12. The slider clamps
    /// the result to its maximum.
    /// </summary>
    public void HpIncrease(int value)
    {
        hpGage.value += value * _itemManager.aquariusHealingRate * _itemManager.piscesHealingRate;
    }

    public void HpDecrease(int value)
    {
        hpGage.value -= value;
    }

    /// <summary>
    /// Heals 30% of max HP (45 on a 150 bar) and uses up the potion for the round.
    /// </summary>
    public void HpPotion()
    {
        hpGage.value += hpGage.maxValue * 0.3f;
        _itemManager.disposableItem[2] = false;
        hpPotion.interactable = false;
    }

    /// <summary>
    /// Ends the round. It stops the four note schedules, sets both end flags, switches the music,
    /// kills every tween in the game including the HP pulse, shows an ad unless ads are removed,
    /// and starts the result sequence.
    /// </summary>
    public void GameOver()
    {
        Singleton<CRTManager>.Instance.GameOverNoise();

        CancelInvoke();
        musicEnd = true;
        gameOver = true;
        _dontStopSoundManager.GameOverBGM();
        DOTween.KillAll(false);

        if (!Singleton<User>.Instance.GetRemoveAD())
        {
            Singleton<ADManager>.Instance.ShowSimpleAD(0.5f);
        }

        StartCoroutine("Result");
    }

    /// <summary>
    /// Fades in the result popup, starts the tick sound and pays out. It then starts the combo,
    /// score and coin count-ups one second apart. A tap that sets resultComplete early skips the
    /// steps still to come.
    /// </summary>
    public IEnumerator Result()
    {
        // Does nothing if the popup is already shown or still fading, so a second call cannot pay
        // out twice.
        if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha != 1)
        {
            resultComplete = false;
            resultPopup.DOFade(1.0f, 0.3f);
            resultPopup.blocksRaycasts = true;

            yield return new WaitForSeconds(0.3f);

            StartCoroutine("ResultScoreSound");

            // The base coin reward is paid here, before any ad bonus; AdsComplete adds only the
            // extra part.
            Singleton<User>.Instance.AddUserCoin(rewardCoin);
            // Only a new personal best is saved and sent to the server with this mode's arcade id.
            if (Singleton<User>.Instance.GetUserDontStopScore() < score)
            {
                Singleton<User>.Instance.SetUserDontStopScore(score);
                Singleton<User>.Instance.SetUserTotalScore();
                Singleton<ServerInterface_Secure>.Instance.SetArcadeScore((int)Arcade.DONT_STOP_ME_NOW, (int)score);
            }

            if (!resultComplete)
            {
                comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, maxCombo, 1.0f).SetEase(Ease.Linear).OnUpdate(() =>
                 {
                     resultMaxComboText.text = $"{Singleton<StringManager>.Instance.stringList["MaxCombo"][(int)Singleton<AppInfomation>.Instance.countryIndex]} {resultCombo}";
                 });
            }

            yield return new WaitForSeconds(1f);

            if (!resultComplete)
            {
                scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 1.0f).SetEase(Ease.Linear).OnUpdate(() =>
                  {
                      resultScoreText.text = $"{Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex]} {resultScore}";
                  });
            }

            yield return new WaitForSeconds(1f);

            if (!resultComplete)
            {
                // Only the last count-up marks the results complete, which enables the
                // result-screen buttons.
                coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, rewardCoin, 1.0f).SetEase(Ease.Linear).OnUpdate(() =>
                   {
                       resultCoinText.text = $"{Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex]} {resultCoin}";
                   }).OnComplete(() =>
                   {
                       resultComplete = true;
                   });
            }
        }
    }

    /// <summary>
    /// Plays the score tick every 0.1 s while the results are still counting, then stops on its
    /// own.
    /// </summary>
    private IEnumerator ResultScoreSound()
    {
        _dontStopSoundManager.PlayScore();

        yield return new WaitForSeconds(0.1f);

        if (musicEnd && gameOver && !resultComplete)
        {
            StartCoroutine("ResultScoreSound");
        }
    }

    /// <summary>
    /// Works only after results are complete and with a network connection. Without ads removed, it
    /// shows a rewarded ad; with ads removed, it grants the bonus at once.
    /// </summary>
    public void ViewAds()
    {
        if (resultComplete && Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (!Singleton<User>.Instance.GetRemoveAD())
            {
                Singleton<SoundManager>.Instance.Click();

                // Two callbacks are passed because the ad can report back in either of two result
                // types. Each is routed to the matching GameOverResult overload. When the call
                // returns false, the empty-ad popup is shown instead.
                if (!Singleton<ADManager>.Instance.ShowRewardedAD(delegate (ShowResult result)
                {
                    GameOverResult(result);
                }, delegate (AdFinishedEventArgs result)
                {
                    GameOverResult(result);
                }))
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
        Singleton<SoundManager>.Instance.Click();
        resultADEmptyPopup.SetActive(false);
    }

    /// <summary>
    /// A finished ad grants the bonus; a skipped or failed one disables the ad button.
    /// </summary>
    private void GameOverResult(ShowResult result)
    {
        switch (result)
        {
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

    private void GameOverResult(AdFinishedEventArgs result)
    {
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
        // Detaches this handler from the static ad-finished event, so a later ad does not call it
        // again.
        Vungle.onAdFinishedEvent -= GameOverResult;
    }

    /// <summary>
    /// Picks a random coin multiplier and pays the extra coins. Cumulative cut-offs give 1.5x 20%,
    /// 2x 17.78%, 3x 15.55%, 4x 13.34%, 5x 11.11%, 6x 8.89%, 7x 6.66%, 8x 4.45% and 9x 2.22%.
    /// </summary>
    public void AdsComplete()
    {
        ObscuredFloat randomCoinRate = Random.Range(0.0f, 100.0f);
        if (randomCoinRate < 20.0f)
        {
            adsRewardCoinRate = 1.5f;
        }
        else if (randomCoinRate < 37.78f)
        {
            adsRewardCoinRate = 2.0f;
        }
        else if (randomCoinRate < 53.33f)
        {
            adsRewardCoinRate = 3.0f;
        }
        else if (randomCoinRate < 66.67f)
        {
            adsRewardCoinRate = 4.0f;
        }
        else if (randomCoinRate < 77.78f)
        {
            adsRewardCoinRate = 5.0f;
        }
        else if (randomCoinRate < 86.67f)
        {
            adsRewardCoinRate = 6.0f;
        }
        else if (randomCoinRate < 93.33f)
        {
            adsRewardCoinRate = 7.0f;
        }
        else if (randomCoinRate < 97.78f)
        {
            adsRewardCoinRate = 8.0f;
        }
        else
        {
            adsRewardCoinRate = 9.0f;
        }

        // Example: 40 coins at 1.5x gives 60, shown as 40 X 1.5 and TOTAL 60.
        int coin = Mathf.RoundToInt(rewardCoin * adsRewardCoinRate);

        resultAdsText1.text = $"{rewardCoin} X {adsRewardCoinRate}";
        resultAdsText2.text = $"TOTAL {coin}";
        resultAdsButton.gameObject.SetActive(false);
        resultAD.gameObject.SetActive(true);
        // Result already paid the base reward, so only the difference is added; in the example, 20
        // coins.
        Singleton<User>.Instance.AddUserCoin(coin - (int)rewardCoin);
    }

    /// <summary>
    /// Disables the button component, leaving it visible but not clickable.
    /// </summary>
    public void AdsInComplete()
    {
        resultAdsButton.enabled = false;
    }

    /// <summary>
    /// Allowed during play (for example from the pause popup) or once results are complete, but not
    /// while results are still counting.
    /// </summary>
    public void Retry()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();

            if ((musicEnd && gameOver && resultComplete) || !musicEnd)
            {
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverStop();
                }
                // Time scale must be 1 again before the coroutine, because WaitForSeconds uses
                // scaled time and would not finish while paused.
                Time.timeScale = 1.0f;
                StartCoroutine("RetryCoroutine");
            }
        }
    }

    /// <summary>
    /// Fades out, ignoring a failed fade. After 0.5 s it stores the lobby scene as the target on
    /// the shared Manager and loads the Loading scene; HomeCoroutine and MyItemCoroutine follow the
    /// same pattern with their own targets.
    /// </summary>
    private IEnumerator RetryCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {
        }
        yield return new WaitForSeconds(0.5f);

        _manager.loadingSceneName = "06_DontStopLobby";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Toggles pause on the same rules as the Escape key, plus a click sound.
    /// </summary>
    public void Pause()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();

            if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1)
            {
                pausePopup.DOFade(1.0f, 0.3f).OnComplete(() =>
                {
                    Time.timeScale = 0.0f;
                    Singleton<SoundManager>.Instance.BGMPause();
                    if (feverMode) Singleton<SoundManager>.Instance.FeverPause();
                });
                pausePopup.blocksRaycasts = true;
            }
            else if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0)
            {
                Time.timeScale = 1.0f;
                Singleton<SoundManager>.Instance.BGMPause();
                if (feverMode) Singleton<SoundManager>.Instance.FeverPause();
                pausePopup.DOFade(0f, 0.3f).OnComplete(() =>
                {
                    pausePopup.blocksRaycasts = false;
                });
            }
        }
    }

    /// <summary>
    /// Same guards as Retry, but goes back to arcade selection.
    /// </summary>
    public void Home()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();

            if ((musicEnd && gameOver && resultComplete) || !musicEnd)
            {
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverStop();
                }
                Time.timeScale = 1.0f;
                StartCoroutine("HomeCoroutine");
            }
        }
    }

    private IEnumerator HomeCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {
        }
        yield return new WaitForSeconds(0.5f);

        _manager.loadingSceneName = "05_ArcadeSelect";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Available only after results are complete.
    /// </summary>
    public void MyItem()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();

            if (musicEnd && resultComplete)
            {
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverStop();
                }
                Time.timeScale = 1.0f;
                StartCoroutine("MyItemCoroutine");
            }
        }
    }

    private IEnumerator MyItemCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {
        }
        yield return new WaitForSeconds(0.5f);

        _manager.loadingSceneName = "09_MyItem";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Flips the music setting, refreshes its label, applies it to the audio sources and saves it
    /// under SoundBGM.
    /// </summary>
    public void BGM()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();

            if (Singleton<SoundManager>.Instance.soundBGM)
            {
                Singleton<SoundManager>.Instance.soundBGM = false;
            }
            else
            {
                Singleton<SoundManager>.Instance.soundBGM = true;
            }
            bgmInit();
            Singleton<SoundManager>.Instance.AudioSetting();
            ObscuredPrefs.SetBool("SoundBGM", Singleton<SoundManager>.Instance.soundBGM);
        }
    }

    /// <summary>
    /// Flips the effects setting, applies it and saves it under SoundFX. The click plays after
    /// AudioSetting, so it follows the new setting.
    /// </summary>
    public void Sound()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            if (Singleton<SoundManager>.Instance.soundFX)
            {
                Singleton<SoundManager>.Instance.soundFX = false;
            }
            else
            {
                Singleton<SoundManager>.Instance.soundFX = true;
            }
            fxInit();
            Singleton<SoundManager>.Instance.AudioSetting();
            Singleton<SoundManager>.Instance.Click();

            ObscuredPrefs.SetBool("SoundFX", Singleton<SoundManager>.Instance.soundFX);
        }
    }

    /// <summary>
    /// Resets the font from the cached size, then writes the localized Bgm label with On in yellow
    /// or Off in red, using rich-text color tags.
    /// </summary>
    private void bgmInit()
    {
        Singleton<StringManager>.Instance.FontChange(bgmText, bgmTextFontSize, 1.2f);
        if (Singleton<SoundManager>.Instance.soundBGM)
        {
            bgmText.text = $"{Singleton<StringManager>.Instance.stringList["Bgm"][(int)Singleton<AppInfomation>.Instance.countryIndex]} <color=yellow>{Singleton<StringManager>.Instance.stringList["On"][(int)Singleton<AppInfomation>.Instance.countryIndex]}</color>";
        }
        else
        {
            bgmText.text = $"{Singleton<StringManager>.Instance.stringList["Bgm"][(int)Singleton<AppInfomation>.Instance.countryIndex]} <color=red>{Singleton<StringManager>.Instance.stringList["Off"][(int)Singleton<AppInfomation>.Instance.countryIndex]}</color>";
        }
    }

    /// <summary>
    /// Same as bgmInit for the Sound label and the effects setting.
    /// </summary>
    private void fxInit()
    {
        Singleton<StringManager>.Instance.FontChange(fxText, fxTextFontSize, 1.2f);
        if (Singleton<SoundManager>.Instance.soundFX)
        {
            fxText.text = $"{Singleton<StringManager>.Instance.stringList["Sound"][(int)Singleton<AppInfomation>.Instance.countryIndex]} <color=yellow>{Singleton<StringManager>.Instance.stringList["On"][(int)Singleton<AppInfomation>.Instance.countryIndex]}</color>";
        }
        else
        {
            fxText.text = $"{Singleton<StringManager>.Instance.stringList["Sound"][(int)Singleton<AppInfomation>.Instance.countryIndex]} <color=red>{Singleton<StringManager>.Instance.stringList["Off"][(int)Singleton<AppInfomation>.Instance.countryIndex]}</color>";
        }
    }
}
