/*
 * Runs one play session of a beat-timed block game. Start scales the HUD to the screen, derives
 * the beat length from the track's BPM, applies one-shot items and schedules four repeating note
 * animations. Update then drains HP, sends taps on blocks to the block manager, turns drags on
 * empty space into block-set rotation and refreshes the bonus-rate labels. Fever, ban rotation,
 * clear and game-over run as coroutines that share the flags feverMode, musicEnd, gameOver,
 * clearComplete and resultComplete, and those flags decide which inputs and buttons respond.
 * Clearing or failing leads to the Result count-up, which must finish before retry, home,
 * next-stage or ad buttons act; each scene exit resets the time scale and loads the Loading scene
 * with a target scene name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameManager : Singleton<GameManager>
{
    //Setting Variable
    private Manager _manager;
    private ItemManager _itemManager;
    private GameBlockManager _gameBlockManager;
    private GameSoundManager _gameSoundManager;

    /// <summary>
    /// Cosines of the main camera's yaw and pitch, computed once in Start; they are public, so
    /// other components can read them.
    /// </summary>
    [System.NonSerialized]
    public ObscuredFloat cosX, cosZ;

    //Pause
    public CanvasGroup pausePopup;
    public Transform pausePanel;

    public Text bgmText;
    /// <summary>
    /// Each private ...FontSize field caches the font size the Text had before Start, so
    /// StringManager.FontChange and StringChange always get the same base size, however often the
    /// text is restyled.
    /// </summary>
    private int bgmTextFontSize;

    public Text fxText;
    private int fxTextFontSize;

    //GameClear
    public CanvasGroup gameClearPopup;
    public Transform gameClearPanel;

    public Text thisStageName;
    private int thisStageNameFontSize;

    public Image thisStageImage, thisStageClearImage;

    public CanvasGroup clearNextTextGroup;
    public Text clearNextText;
    private int clearNextTextFontSize;

    public Image clearNextStageImage;
    public Text clearNextStageName;
    private int clearNextStageNameFontSize;

    public Image clearNextItemImage;
    public Text clearNextItemName;
    private int clearNextItemNameFontSize;

    //Result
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
    public Text resultAdsText1, resultAdsText2;

    public GameObject resultRetryButton, resultNextButton;

    //ADEmpty
    public GameObject resultADEmptyPopup;

    //HpGage
    private readonly ObscuredFloat hpDecrease = 8f;
    /// <summary>
    /// hpGage falls by hpDecrease (8) per second of play outside fever. hpGageBack trails behind it
    /// in Update at 20 per second, so a sudden loss stays visible briefly before the back bar
    /// catches up.
    /// </summary>
    public Slider hpGage;
    public Image hpGageImage;
    public Slider hpGageBack;

    //Score
    [System.NonSerialized]
    public ObscuredInt feverShieldCount = 0;
    public Text scoreText;
    private int scoreTextFontSize;

    //Fever
    public Image _fever;
    /// <summary>
    /// Two panels that FeverBackGround scrolls upward and swaps, giving an endless strip during
    /// fever.
    /// </summary>
    public Transform[] _feverBackground;
    public Transform _feverGaugeTransform;
    /// <summary>
    /// Slot 0 gets a looping beat pulse in Start and is tinted gray by FeverClear. FeverAdd colours
    /// the slots in reverse order of the feverCombo list.
    /// </summary>
    public Image[] _feverGauge;
    public Text _feverSizeRed, _feverSizeYellow;

    //Combo
    public Image _combo;
    public Text _comboSizeRed, _comboSizeYellow;

    //Miss
    public Text _missSizeRed, _missSizeWhite;

    /// <summary>
    /// Eight images used as four pairs (0-1, 2-3, 4-5, 6-7), one pair per MoveNote method. The even
    /// member starts at notePosition[0] and the odd member at notePosition[1].
    /// </summary>
    public Image[] movingNote;
    /// <summary>
    /// Icons previewing the ban order, positioned by BanInit; banImage entries are placed at the
    /// same spots so a ban marker can cover its block icon.
    /// </summary>
    public Image[] blockImage;
    public Image[] banImage;
    public Image[] selectItem;
    public Image[] warning;
    /// <summary>
    /// Indexed 0..3 for Y, R, G and B by RandomBan when it shows the warning for the next banned
    /// colour.
    /// </summary>
    public Sprite[] warningSprite = new Sprite[4];

    //Plus Rate
    public Text scorePlusRateText;
    private int scorePlusRateTextFontSize;
    public Text coinPlusRateText;
    private int coinPlusRateTextFontSize;

    //Item Effect
    public Transform hpUp;
    public Image[] feverShield;
    public Image feverShieldEffect, feverShieldEffectIn;
    public Image[] itemEffect;
    public Image[] itemInEffect;
    /// <summary>
    /// Start position of the HP-up badge; when that item is absent, the shield icons are moved into
    /// this spot.
    /// </summary>
    private Vector3 bufPosition;
    public Button hpPotion;
    public ParticleSystem[] floorParicle;

    private Ray ray;
    private RaycastHit hit;

    //Time
    private ObscuredFloat playTime = 0;
    /// <summary>
    /// Clip length in seconds; stage progress is the BGM playback time divided by this value, so 0
    /// means not started and 1 means finished.
    /// </summary>
    private ObscuredFloat musicTotalTime = 0;
    private ObscuredFloat tempStageRate = 0;
    /// <summary>
    /// Seconds per beat, replaced in Start by 60 / BPM. The default equals 60 / 128, that is, a 128
    /// BPM track.
    /// </summary>
    [System.NonSerialized]
    public ObscuredFloat beat = 0.46875f;
    /// <summary>
    /// HP starts draining only once playTime exceeds startDelay plus one beat; Start picks 10 or 20
    /// beats depending on the stage.
    /// </summary>
    [System.NonSerialized]
    public ObscuredFloat startDelay = 4.6875f;

    /// <summary>
    /// Recomputed every frame in Update from the item rates, the current ban rate and the
    /// double-score or double-coin flags.
    /// </summary>
    [System.NonSerialized]
    public ObscuredFloat totalScorePlusRate, totalCoinPlusRate;

    //Script
    private ObscuredFloat beatDelay;

    //Ban
    public Block[] appearBlock;
    public Block[] banOrder;      //Block이 0인 경우 banOrder전체가 비어있다고 판단
    /// <summary>
    /// Length in seconds of one ban cycle; RandomBan spends 3 of them on the warning blink, then
    /// waits the remainder before it runs again.
    /// </summary>
    public ObscuredFloat banChangeTime = 10;
    //점수배율 기존 1/ bangray 1.1/ banred 1.2/ bangreen 1.3/ banblue 1.4
    [System.NonSerialized]
    public ObscuredFloat banScoreRate = 1;
    /// <summary>
    /// Index 0 applies when nothing is banned; ShowBan picks index 1, 2, 3 or 4 when Y, R, G or B
    /// is banned.
    /// </summary>
    private readonly ObscuredFloat[] banScoreRates = { 1, 1.1f, 1.2f, 1.3f, 1.4f };
    //코인배율 기존 1/ bangray 1.1/ banred 1.2/ bangreen 1.3/ banblue 1.4
    [System.NonSerialized]
    public ObscuredFloat banCoinPlusRate = 1;
    /// <summary>
    /// Indexed the same way as banScoreRates and chosen at the same moment in ShowBan.
    /// </summary>
    private readonly ObscuredFloat[] banCoinPlusRates = { 1, 1.1f, 1.2f, 1.3f, 1.4f };
    
    [System.NonSerialized]
    public Block banBlock;              //banOrder가 0이 아닌 경우 banOrder[banIndex]와 비교해 슈금지 블럭인지 체크하는 용도로 사용, banOrder가 0이면 NONE
    /// <summary>
    /// Stays -1 until RandomBan finishes its first cycle; afterwards it holds the slot whose colour
    /// ShowBan and ClearBan turn back to normal materials.
    /// </summary>
    private int banPrevIndex = -1;
    private int banIndex;
    /// <summary>
    /// Set by BanInit to the position of a NONE entry in banOrder. With the default of 5, ShowBan
    /// applies no slot shift to any index up to 5.
    /// </summary>
    private int banEmptyIndex = 5;  //공백

    //Fever
    [System.NonSerialized]
    public ObscuredInt feverCount = 10;
    /// <summary>
    /// FeverCheck starts fever once feverCombo holds feverCount (10) entries, and adds these 5 base
    /// seconds to the time that FeverAdd has accumulated.
    /// </summary>
    private ObscuredFloat feverBaseTime = 5;
    [System.NonSerialized]
    public ObscuredFloat feverTime = 0;
    [System.NonSerialized]
    public ObscuredBool feverMode = false;
    [System.NonSerialized]
    public ObscuredInt feverCombo = 0;

    //Result
    [System.NonSerialized]
    public ObscuredInt maxCombo = 0;
    [System.NonSerialized]
    public ObscuredInt score = 0;
    [System.NonSerialized]
    public ObscuredInt rewardCoin = 0;
    /// <summary>
    /// The three count-up tweens are kept in fields so Update can kill them and jump straight to
    /// the final result numbers.
    /// </summary>
    private DG.Tweening.Tweener comboTween;
    private DG.Tweening.Tweener scoreTween;
    private DG.Tweening.Tweener coinTween;
    private int resultCombo;
    private int resultScore;
    private int resultCoin;

    //GameOver & Clear
    [System.NonSerialized]
    public ObscuredBool musicEnd = false;
    [System.NonSerialized]
    public ObscuredBool gameOver = false;
    /// <summary>
    /// Coin multiplier rolled by AdsComplete after a rewarded ad or for users without ads.
    /// </summary>
    private ObscuredFloat adsRewardCoinRate = 1;
    /// <summary>
    /// Set at the end of GameClear; the Next button and Escape only leave the clear popup after it
    /// is true.
    /// </summary>
    private ObscuredBool clearComplete = false;
    /// <summary>
    /// Set when the result count-up ends or is skipped; Retry, Home, MyItem, NextStage and ViewAds
    /// all wait for it once the music has ended.
    /// </summary>
    private ObscuredBool resultComplete = false;

    //Touch
    private bool emptyClick;
    /// <summary>
    /// Screen positions used by the drag rotation; prevClickPos is updated after each step, so each
    /// rotation uses only the movement since the last frame.
    /// </summary>
    private Vector3 prevClickPos;
    private Vector3 curClickPos;
    private float distanceX;
    private float distanceY;

    /// <summary>
    /// Start positions of the note pair, captured in Start after screenRate scaling; ArriveNote
    /// snaps each note back to these positions.
    /// </summary>
    private Vector3[] notePosition = new Vector3[2];

    /// <summary>
    /// Makes sure a Manager and an ItemManager component are available before Start reads their
    /// settings, then caches both singletons.
    /// </summary>
    void Awake()
    {
        if (Manager.Instance == null)
        {
            gameObject.AddComponent<Manager>();
        }

        if (_itemManager == null)
        {
            gameObject.AddComponent<ItemManager>();
        }

        _manager = Singleton<Manager>.Instance;
        _itemManager = Singleton<ItemManager>.Instance;
    }

    /// <summary>
    /// Setup for one play session. Scaling happens before any positions are stored, the beat is
    /// derived before delays and tweens that depend on it, and the note loops are scheduled last,
    /// once all state is ready.
    /// </summary>
    void Start()
    {
        CRTManager.Instance.BasicNoise();

        _gameBlockManager = Singleton<GameBlockManager>.Instance;
        _gameSoundManager = Singleton<GameSoundManager>.Instance;

        // The yaw angle feeds cosX and the pitch angle feeds cosZ. For example, a camera pitched
        // 30 degrees gives cosZ of about 0.866.
        cosX = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.y);
        cosZ = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.x);

        // Positions and scales are multiplied once here. notePosition is read afterwards, so the
        // reset points stored for ArriveNote are already scaled.
        for (int i = 0; i < movingNote.Length; ++i)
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
        gameClearPanel.localScale *= _manager.screenRate;
        resultPanel.localScale *= _manager.screenRate;
        resultADEmptyPopup.transform.localScale *= _manager.screenRate;

        scoreTextFontSize = scoreText.fontSize;
        scorePlusRateTextFontSize = scorePlusRateText.fontSize;
        coinPlusRateTextFontSize = coinPlusRateText.fontSize;
        thisStageNameFontSize = thisStageName.fontSize;
        clearNextTextFontSize = clearNextText.fontSize;
        clearNextStageNameFontSize = clearNextStageName.fontSize;
        clearNextItemNameFontSize = clearNextItemName.fontSize;
        bgmTextFontSize = bgmText.fontSize;
        fxTextFontSize = fxText.fontSize;
        resultMaxComboTextFontSize = resultMaxComboText.fontSize;
        resultScoreTextFontSize = resultScoreText.fontSize;
        resultCoinTextFontSize = resultCoinText.fontSize;

        // For example, 128 BPM gives a beat of 0.46875 s and a beatDelay (0.4 beat) of 0.1875 s.
        beat = 60f / Singleton<SoundManager>.Instance.GetBGMInfo().BPM;
        beatDelay = beat * 0.4f;

        // Stages 2, 3 and 9 wait 20 beats before HP drains, and the rest wait 10. At 128 BPM that
        // is 9.375 s versus 4.6875 s.
        if (_manager.selectStage == 2)
        {
            startDelay = beat * 20;
        }
        else if (_manager.selectStage == 3 || _manager.selectStage == 9)
        {
            startDelay = beat * 20;
        }
        else
        {
            startDelay = beat * 10;
        }

        BanInit();

        // The clip is looked up by selectStage, the same index the stage progress calculations
        // use.
        musicTotalTime = Singleton<SoundManager>.Instance.bgms[Singleton<Manager>.Instance.selectStage].length;

        // A loop count of -1 repeats the one-beat pulse of gauge slot 0 until the tween is killed.
        _feverGauge[0].transform.DOPunchScale(Vector3.one * 0.1f, beat, 1, 1).SetLoops(-1, LoopType.Restart);

        bufPosition = hpUp.transform.localPosition;
        // Each one-shot item is switched off as soon as it is applied, so it is consumed by this
        // play. The HP-up item raises both bars' maximum and value by half, for example from 100
        // to 150.
        if (_itemManager.disposableItem[0])
        {
            _itemManager.disposableItem[0] = false;

            hpUp.gameObject.SetActive(true);
            float value = hpGage.maxValue * 1.5f;
            hpGage.maxValue = value;
            hpGage.value = value;
            hpGageBack.maxValue = value;
            hpGageBack.value = value;
        }
        else
        {
            hpUp.gameObject.SetActive(false);
        }

        if (_itemManager.disposableItem[1])
        {
            _itemManager.disposableItem[1] = false;

            feverShieldCount = 3;
            feverShield[0].gameObject.SetActive(true);
            feverShield[1].gameObject.SetActive(true);
            feverShield[2].gameObject.SetActive(true);

            // Without the HP-up badge, the three shield icons take its place, spaced 45 units
            // apart.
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

        if (_itemManager.disposableItem[2])
        {
            _itemManager.disposableItem[2] = false;

            hpPotion.interactable = true;
        }
        else
        {
            hpPotion.interactable = false;
        }

        // Items 1, 5 and 11 apply their start-of-play effects here, each with an argument of 0.
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(1))) { _itemManager.Taurus(0); }
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(5))) { _itemManager.Virgo(0); }
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(11))) { _itemManager.Pisces(0); }

        // Up to three selected item icons are shown; unused slots are hidden.
        if(_itemManager.selectedItems.Count > 0)
        {
            selectItem[0].gameObject.SetActive(true);
            selectItem[0].sprite = _itemManager.selectedItems[0].itemIcon;
        }
        else { selectItem[0].gameObject.SetActive(false); }

        if (_itemManager.selectedItems.Count > 1)
        {
            selectItem[1].gameObject.SetActive(true);
            selectItem[1].sprite = _itemManager.selectedItems[1].itemIcon;
        }
        else { selectItem[1].gameObject.SetActive(false); }

        if (_itemManager.selectedItems.Count > 2)
        {
            selectItem[2].gameObject.SetActive(true);
            selectItem[2].sprite = _itemManager.selectedItems[2].itemIcon;
        }
        else { selectItem[2].gameObject.SetActive(false); }

        Singleton<StringManager>.Instance.FontChange(scoreText, scoreTextFontSize);
        Singleton<StringManager>.Instance.FontChange(scorePlusRateText, scorePlusRateTextFontSize);
        Singleton<StringManager>.Instance.FontChange(coinPlusRateText, coinPlusRateTextFontSize);
        Singleton<StringManager>.Instance.FontChange(resultMaxComboText, resultMaxComboTextFontSize);
        Singleton<StringManager>.Instance.FontChange(resultScoreText, resultScoreTextFontSize);
        Singleton<StringManager>.Instance.FontChange(resultCoinText, resultCoinTextFontSize);

        // The score label starts at zero, using the localized "Score" word for the current country
        // index.
        scoreText.text = string.Format("{0}:0", Singleton<StringManager>.Instance.stringList["Score"][Singleton<AppInfomation>.Instance.countryIndex]);

        bgmInit();
        fxInit();

        // Any exception from the fade is swallowed, so Start still goes on to schedule the notes.
        try
        {
            Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
        }
        catch
        {
        }

        // Each note pair repeats every 4 beats, and the four pairs are offset by 0, 1, 2 and 3
        // beats, so a new pair starts on every beat. At 128 BPM a pair launches every 0.46875 s.
        InvokeRepeating("MoveNote1", 0, beat * 4);
        InvokeRepeating("MoveNote2", beat, beat * 4);
        InvokeRepeating("MoveNote3", beat * 2, beat * 4);
        InvokeRepeating("MoveNote4", beat * 3, beat * 4);
    }

    /// <summary>
    /// When the app is sent to the background during play, this opens the pause popup. The
    /// Time.timeScale == 1 check keeps it from pausing a game that is already paused.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!musicEnd && pauseStatus && Time.timeScale == 1)
        {
            // The fade takes zero seconds, but the time scale and sound are still paused in
            // OnComplete, the same order Pause uses.
            pausePopup.DOFade(1, 0).OnComplete(delegate
            {
                Time.timeScale = 0;
                Singleton<SoundManager>.Instance.BGMPause();
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverPause();
                }
            });
            pausePopup.blocksRaycasts = true;
        }
    }

    /// <summary>
    /// Per-frame driver. It animates the back HP bar, then either handles skipping the result
    /// count-up after the game ends, or handles input, HP drain, the clear check and the bonus
    /// labels during play. Escape is handled last.
    /// </summary>
    void Update()
    {
        // The back bar only shrinks gradually; if HP rises above it, it jumps up at once.
        if (hpGage.value < hpGageBack.value) { hpGageBack.value -= 20 * Time.deltaTime; }
        else if (hpGage.value != hpGageBack.value) { hpGageBack.value = hpGage.value; }

        // Once both flags are set, a tap only speeds up the result count-up; block input and HP
        // logic stop.
        if (musicEnd && gameOver)
        {
            // A tap during the count-up replaces each running tween with a 0.1 s tween to the
            // final value and marks the result as complete.
            if (comboTween != null && !resultComplete && Input.GetMouseButtonDown(0))
            {
                resultComplete = true;

                comboTween.Kill(false);
                comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, maxCombo, 0.1f).OnUpdate(delegate
                {
                    resultMaxComboText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["MaxCombo"][Singleton<AppInfomation>.Instance.countryIndex], resultCombo);
                });

                scoreTween.Kill(false);
                scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 0.1f).OnUpdate(delegate
                {
                    resultScoreText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["Score"][Singleton<AppInfomation>.Instance.countryIndex], resultScore);
                });

                coinTween.Kill(false);
                coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, rewardCoin, 0.1f).OnUpdate(delegate
                {
                    resultCoinText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["Coin"][Singleton<AppInfomation>.Instance.countryIndex], resultCoin);
                });
            }
        }
        else
        {
            // Taps that land on UI elements are not treated as block taps or drags.
            if (!_manager.IsPointerOverUIObject())
            {
                if (Input.GetMouseButtonDown(0))
                {
                    ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(ray, out hit, 100f))
                    {
                        emptyClick = false;
                        // && binds tighter than ||, so the SCORPIUS exclusion applies only to ITEM
                        // tags. Any Y, R, G or B tag always goes to InBlock.
                        if (hit.collider.tag.Equals("Y") || hit.collider.tag.Equals("R") || hit.collider.tag.Equals("G") || hit.collider.tag.Equals("B") 
                            || hit.collider.tag.Contains("ITEM") && !hit.collider.tag.Contains("SCORPIUS"))
                        {
                            _gameBlockManager.InBlock(hit.transform.gameObject);
                        }
                        else
                        {
                            print(hit.collider.tag);
                        }
                    }
                    else if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
                    {
                        // A tap on empty space starts a drag only outside fever; during fever
                        // FeverBackGround spins the block set itself.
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
                    // The drag keeps rotating only while it started on empty space and, on a
                    // device, exactly one finger is down.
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
                // playTime uses scaled delta time, so it stops advancing while the pause sets the
                // time scale to 0.
                playTime += Time.deltaTime;
                if (!feverMode)
                {
                    // HP drains only after the start delay plus one beat; for example, at 128 BPM
                    // on a 10-beat stage that is 4.6875 + 0.46875 ≈ 5.16 s.
                    if (hpGage.value > 0 && playTime > (startDelay + beat))
                    {
                        hpGage.value -= hpDecrease * Time.deltaTime;

                        // Below 30% of maximum HP (for example under 30 of 100), the bar blinks
                        // red once per beat. Once HP is back at or above that line, the blink is
                        // killed and the bar is reset to white.
                        if (!hpGageImage.IsTweening() && hpGage.value < hpGage.maxValue * 0.3f)
                        {
                            hpGageImage.DOColor(Color.red, beat * 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
                        }
                        else if (hpGageImage.IsTweening() && hpGage.value >= hpGage.maxValue * 0.3f)
                        {
                            hpGageImage.DOKill(false);
                            hpGageImage.color = Color.white;
                        }

                        // A ratio of 1 or more, or exactly 0, starts GameClear. GameClear sets
                        // musicEnd before its first yield when fever is off, which is the only
                        // case that reaches this line, so it is started once.
                        if (Singleton<SoundManager>.Instance.bgmAudio.time / musicTotalTime >= 1 || Singleton<SoundManager>.Instance.bgmAudio.time / musicTotalTime == 0)
                        {
                            StartCoroutine("GameClear");
                        }
                    }
                    else if (hpGage.value <= 0)
                    {
                        GameOver();
                    }
                }
                // Item and ban rates multiply, and double score adds a whole 1. For example, 1 × 1
                // × 1.2 shows "+20.00%", and with double score it becomes 2.2, shown as
                // "+120.00%".
                totalScorePlusRate = _itemManager.taurusScoreRate * _itemManager.piscesScoreRate * (ObscuredFloat)banScoreRate;
                if (Singleton<User>.Instance.GetScoreDouble())
                {
                    totalScorePlusRate += 1;
                }
                if (totalScorePlusRate > 1)
                {
                    scorePlusRateText.text = string.Format("{0}+{1}%", Singleton<StringManager>.Instance.stringList["Score"][Singleton<AppInfomation>.Instance.countryIndex], (((float)totalScorePlusRate - 1) * 100).ToString("0.00"));
                }
                else { scorePlusRateText.text = string.Empty; }
                // Unlike score, double coin multiplies the rate: with a ban rate of 1.2 it becomes
                // 2.4, shown as "+140.00%".
                totalCoinPlusRate = _itemManager.geminiCoinPlusRate * _itemManager.piscesCoinPlusRate * (ObscuredFloat)banCoinPlusRate;
                if (Singleton<User>.Instance.GetCoinDouble())
                {
                    totalCoinPlusRate *= 2;
                }
                if (totalCoinPlusRate > 1)
                {
                    coinPlusRateText.text = string.Format("{0}+{1}%", Singleton<StringManager>.Instance.stringList["Coin"][Singleton<AppInfomation>.Instance.countryIndex], (((float)totalCoinPlusRate - 1) * 100).ToString("0.00"));
                }
                else { coinPlusRateText.text = string.Empty; }
            }
        }

        // Escape is ignored while a screen fade is running. After the music ends it steps from the
        // clear popup to the result, then closes the ad-empty popup or goes home; during play it
        // toggles pause.
        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade)
        {
            if (musicEnd)
            {
                // Escape leaves the clear popup only when it is fully shown and GameClear has
                // finished.
                if (!gameClearPopup.IsTweening() && gameClearPopup.alpha == 1 && clearComplete)
                {
                    gameClearPopup.DOFade(0, 0.3f);
                    StartCoroutine("Result");
                }
                else if (!resultPopup.IsTweening() && resultPopup.alpha == 1 && resultComplete)
                {
                    if(resultADEmptyPopup.activeSelf)
                    {
                        resultADEmptyPopup.SetActive(false);
                    }
                    else
                    {
                        StartCoroutine("HomeCoroutine");
                    }
                }
            }
            else
            {
                // Pausing sets the time scale to 0 only after the 0.3 s fade completes; resuming
                // sets it back to 1 first, so the fade-out can run.
                if (!pausePopup.IsTweening() && pausePopup.alpha != 1)
                {
                    pausePopup.DOFade(1, 0.3f).OnComplete(delegate
                    {
                        Time.timeScale = 0;
                        Singleton<SoundManager>.Instance.BGMPause();
                        if (feverMode)
                        {
                            Singleton<SoundManager>.Instance.FeverPause();
                        }
                    });
                    pausePopup.blocksRaycasts = true;
                }
                else if (!pausePopup.IsTweening() && pausePopup.alpha != 0)
                {
                    Time.timeScale = 1;
                    Singleton<SoundManager>.Instance.BGMPause();
                    if (feverMode)
                    {
                        Singleton<SoundManager>.Instance.FeverPause();
                    }
                    pausePopup.DOFade(0, 0.3f).OnComplete(delegate { pausePopup.blocksRaycasts = false; });
                }
            }
        }
    }

    /// <summary>
    /// Swipe variant of rotation: a mostly horizontal move of more than 20 × standardRate pixels
    /// turns the block set 90 degrees over one beat and ends the drag.
    /// </summary>
    private void BlockRotate()
    {
        curClickPos = Input.mousePosition;
        distanceX = curClickPos.x - prevClickPos.x;
        distanceY = curClickPos.y - prevClickPos.y;

        // With standardRate 1, a move of 25 px right and 10 px up passes both tests and rotates by
        // -90 degrees around Y. A 25 px move with 60 px vertical does nothing and keeps the drag
        // alive.
        if (distanceX > 20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
        {
            if (!_gameBlockManager.blockSet.IsTweening())
            {
                // A new 90-degree turn starts only when no rotation tween is running, so fast
                // swipes do not stack.
                _gameBlockManager.blockSet.DORotate(_gameBlockManager.blockSet.eulerAngles + Vector3.down * 90f, beat, RotateMode.Fast);
            }
            emptyClick = false;
        }
        else if (distanceX < -20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
        {
            if (!_gameBlockManager.blockSet.IsTweening())
            {
                _gameBlockManager.blockSet.DORotate(_gameBlockManager.blockSet.eulerAngles + Vector3.up * 90f, beat, RotateMode.Fast);
            }
            emptyClick = false;
        }

        prevClickPos = curClickPos;
    }

    /// <summary>
    /// Rotates the block set about Y by one degree per pixel of horizontal movement since the last
    /// frame. Dragging left by 30 px turns it by +30 degrees.
    /// </summary>
    private void BlockRotateSmooth()
    {
        curClickPos = Input.mousePosition;
        distanceX = prevClickPos.x - curClickPos.x;

        _gameBlockManager.blockSet.Rotate(new Vector3(0, distanceX ,0));

        prevClickPos = curClickPos;
    }

    /// <summary>
    /// Lays out the ban-order preview icons. Non-NONE entries fill blockImage slots in order and
    /// take their block colour, and a NONE entry only records its index in banEmptyIndex.
    /// </summary>
    private void BanInit()
    {
        if (banOrder.Length > 0)
        {
            //Ban블럭 비어있는 칸 찾기, Order이미지 설정
            int emptyIndex = 0;
            // For the order [Y, NONE, R, G], slots 0, 1 and 2 get Y, R and G colours, emptyIndex
            // ends at 3, and banEmptyIndex becomes 1.
            for (int j = 0; j < banOrder.Length; j++)
            {
                if (banOrder[j] != Block.NONE)
                {
                    blockImage[emptyIndex].gameObject.SetActive(true);
                    switch (banOrder[j])
                    {
                        case Block.Y: blockImage[emptyIndex].color = _manager.blockColors[0]; break;
                        case Block.R: blockImage[emptyIndex].color = _manager.blockColors[1]; break;
                        case Block.G: blockImage[emptyIndex].color = _manager.blockColors[2]; break;
                        case Block.B: blockImage[emptyIndex].color = _manager.blockColors[3]; break;
                    }
                    emptyIndex++;
                }
                else
                {
                    banEmptyIndex = j;
                }
            }

            //Ban이미지 blockImage와 같은 위치에 놓기
            float yPos = blockImage[0].transform.localPosition.y * _manager.screenRate;
            // Icons are centred in a row 45 units apart (scaled): one at 0, two at ±22.5, three at
            // -45/0/45, and four or more at ±22.5 and ±67.5. Each banImage is placed over its
            // blockImage.
            if (emptyIndex == 1)
            {
                blockImage[0].transform.localPosition = new Vector3(0, yPos, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(0, yPos, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
            }
            else if (emptyIndex == 2)
            {
                blockImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, yPos, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, yPos, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, yPos, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, yPos, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
            }
            else if (emptyIndex == 3)
            {
                blockImage[0].transform.localPosition = new Vector3(-45f * _manager.screenRate, yPos, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(0, yPos, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(45f * _manager.screenRate, yPos, 0);
                blockImage[2].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-45f * _manager.screenRate, yPos, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(0, yPos, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(45f * _manager.screenRate, yPos, 0);
                banImage[2].transform.localScale *= _manager.screenRate;
            }
            else
            {
                blockImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, yPos, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, yPos, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, yPos, 0);
                blockImage[2].transform.localScale *= _manager.screenRate;
                blockImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, yPos, 0);
                blockImage[3].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, yPos, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, yPos, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, yPos, 0);
                banImage[2].transform.localScale *= _manager.screenRate;
                banImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, yPos, 0);
                banImage[3].transform.localScale *= _manager.screenRate;
            }
        }
        else
        {
            blockImage[0].color = _manager.blockColors[0];
            blockImage[0].color = _manager.blockColors[1];
            blockImage[0].color = _manager.blockColors[2];
            blockImage[0].color = _manager.blockColors[3];
        }
    }

    /// <summary>
    /// Starts note pair 0-1 sliding to x = 0 over two beats. Each note becomes visible when its
    /// tween starts, and the second note's completion hands the pair to ArriveNote for reset.
    /// </summary>
    private void MoveNote1()
    {
        movingNote[0].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(delegate
        {
            movingNote[0].gameObject.SetActive(true);
        });
        movingNote[1].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(delegate
        {
            movingNote[1].gameObject.SetActive(true);
        })
        .OnComplete(delegate
        {
            StartCoroutine(ArriveNote(0));
        });
    }
    /// <summary>
    /// Same as MoveNote1 for notes 2-3, reported to ArriveNote as index 1.
    /// </summary>
    private void MoveNote2()
    {
        movingNote[2].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(delegate
        {
            movingNote[2].gameObject.SetActive(true);
        });
        movingNote[3].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(delegate
        {
            movingNote[3].gameObject.SetActive(true);
        })
        .OnComplete(delegate
        {
            StartCoroutine(ArriveNote(1));
        });
    }

    /// <summary>
    /// Same as MoveNote1 for notes 4-5, reported to ArriveNote as index 2.
    /// </summary>
    private void MoveNote3()
    {
        movingNote[4].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(delegate
        {
            movingNote[4].gameObject.SetActive(true);
        });
        movingNote[5].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(delegate
        {
            movingNote[5].gameObject.SetActive(true);
        })
        .OnComplete(delegate
        {
            StartCoroutine(ArriveNote(2));
        });
    }

    /// <summary>
    /// Same as MoveNote1 for notes 6-7, reported to ArriveNote as index 3.
    /// </summary>
    private void MoveNote4()
    {
        movingNote[6].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(delegate
        {
            movingNote[6].gameObject.SetActive(true);
        });
        movingNote[7].transform.DOLocalMoveX(0, beat * 2, false).SetEase(Ease.Linear).OnStart(delegate
        {
            movingNote[7].gameObject.SetActive(true);
        })
        .OnComplete(delegate
        {
            StartCoroutine(ArriveNote(3));
        });
    }

    /// <summary>
    /// Keeps pair k (notes 2k and 2k+1) visible for 0.4 beat after arrival, then hides it and
    /// returns it to the stored start positions, ready for the next InvokeRepeating call four beats
    /// later.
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
    }

    /// <summary>
    /// One ban cycle: it warns about the next colour for 3 s, applies it, advances banIndex
    /// cyclically, waits out the rest of banChangeTime and then starts itself again by name.
    /// </summary>
    IEnumerator RandomBan()
    {
        // With an empty order nothing is banned, both ban rates are 1, and the coroutine does not
        // restart itself.
        if (banOrder.Length == 0)
        {
            banBlock = Block.NONE;
            banScoreRate = banScoreRates[0];
            banCoinPlusRate = banCoinPlusRates[0];
        }
        else if (banOrder.Length > 0 && !musicEnd)
        {
            // The warning plays only when the next entry differs from the current ban; a repeated
            // colour keeps the current ban without a new warning.
            if (banBlock != banOrder[banIndex])
            {
                switch (banOrder[banIndex])
                {
                    case Block.Y:
                        warning[0].color = _manager.colorA;
                        warning[1].color = _manager.colorA;
                        warning[0].sprite = warningSprite[0];
                        warning[1].sprite = warningSprite[0];
                        // Five yoyo loops of 0.6 s last 3 s, matching the wait below.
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
                    // A NONE entry only sets the warning colour; it has no sprite swap and no
                    // blink.
                    default:
                        warning[0].color = _manager.colorA;
                        break;
                }
            }

            yield return new WaitForSeconds(3);

            // After the warning, the new ban is applied. ShowBan still sees the previous slot in
            // banPrevIndex, because that index is updated only afterwards.
            if (banBlock != banOrder[banIndex])
            {
                warning[0].DOFade(0, 1f).SetEase(Ease.Linear);
                warning[1].DOFade(0, 1f).SetEase(Ease.Linear);
                banBlock = banOrder[banIndex];
                ShowBan();
            }

            if (banIndex != -1) { banPrevIndex = banIndex; }
            banIndex++;
            if (banIndex >= banOrder.Length) { banIndex = 0; }

            // With the default banChangeTime of 10, each cycle is 3 s of warning plus 7 s of
            // holding, and the order wraps from the last entry back to index 0.
            yield return new WaitForSeconds(banChangeTime - 3);
            StartCoroutine("RandomBan");
        }
    }

    /// <summary>
    /// Applies banOrder[banIndex]: it sets the ban score and coin rates, swaps that colour's blocks
    /// to ban materials, shows its marker, and returns the previous ban colour to normal materials.
    /// </summary>
    private void ShowBan()
    {
        int i = banIndex;
        // Markers are packed without the NONE slot, so indexes after it move one slot left. With
        // [Y, NONE, R, G], R at index 2 uses marker slot 1.
        if (banIndex > banEmptyIndex)   //Ban이미지 올바른 자리에 표시
        {
            i = banIndex - 1;
        }

        for (int j = 0; j < 4; j++)     //모든 Ban이미지 비표시
        {
            banImage[j].gameObject.SetActive(false);
        }

        // Blocks marked selected keep their inner material, and only the outer renderer changes. A
        // NONE entry resets both rates to 1 and shows no marker.
        switch (banOrder[banIndex])     //Ban블럭 Material 변경
        {
            case Block.Y:
                banScoreRate = banScoreRates[1];
                banCoinPlusRate = banCoinPlusRates[1];
                for (int j = 0; j < _gameBlockManager.yBlockLists.Count; j++)
                {
                    _gameBlockManager.yBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterialBan[0];
                    if (!_gameBlockManager.yBlockLists[j].selected)
                    {
                        _gameBlockManager.yBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialInBan[0];
                    }
                }
                banImage[i].gameObject.SetActive(true);
                break;
            case Block.R:
                banScoreRate = banScoreRates[2];
                banCoinPlusRate = banCoinPlusRates[2];
                for (int j = 0; j < _gameBlockManager.rBlockLists.Count; j++)
                {
                    _gameBlockManager.rBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterialBan[1];
                    if (!_gameBlockManager.rBlockLists[j].selected)
                    {
                        _gameBlockManager.rBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialInBan[1];
                    }
                }
                banImage[i].gameObject.SetActive(true);
                break;
            case Block.G:
                banScoreRate = banScoreRates[3];
                banCoinPlusRate = banCoinPlusRates[3];
                for (int j = 0; j < _gameBlockManager.gBlockLists.Count; j++)
                {
                    _gameBlockManager.gBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterialBan[2];
                    if (!_gameBlockManager.gBlockLists[j].selected)
                    {
                        _gameBlockManager.gBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialInBan[2];
                    }
                }
                banImage[i].gameObject.SetActive(true);
                break;
            case Block.B:
                banScoreRate = banScoreRates[4];
                banCoinPlusRate = banCoinPlusRates[4];
                for (int j = 0; j < _gameBlockManager.bBlockLists.Count; j++)
                {
                    _gameBlockManager.bBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterialBan[3];
                    if (!_gameBlockManager.bBlockLists[j].selected)
                    {
                        _gameBlockManager.bBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialInBan[3];
                    }
                }
                banImage[i].gameObject.SetActive(true);
                break;
            default:
                banScoreRate = banScoreRates[0];
                banCoinPlusRate = banCoinPlusRates[0];
                break;
        }

        // On the first cycle banPrevIndex is -1, so there is no earlier ban to revert.
        if (banPrevIndex >= 0)    //이전 Ban블럭은 원래 Material로 변경
        {
            switch (banOrder[banPrevIndex])
            {
                case Block.Y:
                    for (int j = 0; j < _gameBlockManager.yBlockLists.Count; j++)
                    {
                        _gameBlockManager.yBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterial[0];
                        if (!_gameBlockManager.yBlockLists[j].selected)
                        {
                            _gameBlockManager.yBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialIn[0];
                        }
                    }
                    break;
                case Block.R:
                    for (int j = 0; j < _gameBlockManager.rBlockLists.Count; j++)
                    {
                        _gameBlockManager.rBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterial[1];
                        if (!_gameBlockManager.rBlockLists[j].selected)
                        {
                            _gameBlockManager.rBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialIn[1];
                        }
                    }
                    break;
                case Block.G:
                    for (int j = 0; j < _gameBlockManager.gBlockLists.Count; j++)
                    {
                        _gameBlockManager.gBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterial[2];
                        if (!_gameBlockManager.gBlockLists[j].selected)
                        {
                            _gameBlockManager.gBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialIn[2];
                        }
                    }
                    break;
                case Block.B:
                    for (int j = 0; j < _gameBlockManager.bBlockLists.Count; j++)
                    {
                        _gameBlockManager.bBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterial[3];
                        if (!_gameBlockManager.bBlockLists[j].selected)
                        {
                            _gameBlockManager.bBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialIn[3];
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Hides every ban marker and returns the last applied ban colour to its normal materials. It
    /// reads banOrder[banPrevIndex], so banPrevIndex must already hold a valid slot, which happens
    /// after RandomBan's first full cycle.
    /// </summary>
    public void ClearBan()
    {
        //모든 Ban이미지 비표시
        for (int j = 0; j < banImage.Length; j++)
        {
            banImage[j].gameObject.SetActive(false);
        }

        //이전 Ban블럭은 원래 Material로 변경
        switch (banOrder[banPrevIndex])
        {
            case Block.Y:
                for (int j = 0; j < _gameBlockManager.yBlockLists.Count; j++)
                {
                    _gameBlockManager.yBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterial[0];
                    if (!_gameBlockManager.yBlockLists[j].selected)
                    {
                        _gameBlockManager.yBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialIn[0];
                    }
                }
                break;
            case Block.R:
                for (int j = 0; j < _gameBlockManager.rBlockLists.Count; j++)
                {
                    _gameBlockManager.rBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterial[1];
                    if (!_gameBlockManager.rBlockLists[j].selected)
                    {
                        _gameBlockManager.rBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialIn[1];
                    }
                }
                break;
            case Block.G:
                for (int j = 0; j < _gameBlockManager.gBlockLists.Count; j++)
                {
                    _gameBlockManager.gBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterial[2];
                    if (!_gameBlockManager.gBlockLists[j].selected)
                    {
                        _gameBlockManager.gBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialIn[2];
                    }
                }
                break;
            case Block.B:
                for (int j = 0; j < _gameBlockManager.bBlockLists.Count; j++)
                {
                    _gameBlockManager.bBlockLists[j].blockRenderer.material = _gameBlockManager.blockMaterial[3];
                    if (!_gameBlockManager.bBlockLists[j].selected)
                    {
                        _gameBlockManager.bBlockLists[j].blockChildRenderer.material = _gameBlockManager.blockMaterialIn[3];
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Restarts the combo popup from scale and alpha 0, shows "X" plus the block manager's combo
    /// count, grows it over 0.8 s, fades it out over another 0.8 s, and updates maxCombo.
    /// </summary>
    public void ComboEffect()
    {
        float time = 0.8f;

        int comboCount = _gameBlockManager.combo.Count;
        // Killing the running tweens first lets a new combo interrupt the previous popup instead
        // of overlapping it.
        _combo.transform.DOKill(false);
        _combo.DOKill(false);
        _comboSizeRed.transform.DOKill(false);
        _comboSizeRed.DOKill(false);
        _comboSizeYellow.DOKill(false);

        _combo.transform.DOScale(0, 0);
        _comboSizeRed.transform.DOScale(0, 0);
        _comboSizeRed.DOFade(0, 0);
        _comboSizeYellow.DOFade(0, 0);

        _comboSizeRed.text = "X" + comboCount;
        _comboSizeYellow.text = "X" + comboCount;

        _combo.transform.DOScale(Vector3.one, time).OnComplete(delegate
        {
            _combo.transform.DOScale(Vector3.zero, 0);
        });

        _combo.DOFade(1, time).OnComplete(delegate
        {
            _combo.DOFade(0, time);
        });

        _comboSizeRed.transform.DOScale(Vector3.one, time).OnComplete(delegate
        {
            _comboSizeRed.transform.DOScale(Vector3.zero, 0);
        });

        _comboSizeRed.DOFade(1, time).OnComplete(delegate
        {
            _comboSizeRed.DOFade(0, time);
        });

        _comboSizeYellow.DOFade(1, time).OnComplete(delegate
        {
            _comboSizeYellow.DOFade(0, time);
        });

        // maxCombo only rises; the result screen counts up to it.
        if (maxCombo < comboCount)
        {
            maxCombo = comboCount;
        }
    }

    /// <summary>
    /// Same popup pattern as ComboEffect, 0.3 s in and 0.3 s out, showing feverCombo and leaving
    /// maxCombo unchanged.
    /// </summary>
    public void FeverEffect()
    {
        float time = 0.3f;

        _feverSizeRed.transform.DOKill(false);
        _feverSizeRed.DOKill(false);
        _feverSizeYellow.DOKill(false);

        _feverSizeRed.transform.DOScale(0, 0);
        _feverSizeRed.DOFade(0, 0);
        _feverSizeYellow.DOFade(0, 0);

        _feverSizeRed.text = "X" + feverCombo;
        _feverSizeYellow.text = "X" + feverCombo;

        _feverSizeRed.transform.DOScale(Vector3.one, time).OnComplete(delegate
        {
            _feverSizeRed.transform.DOScale(Vector3.zero, 0);
        });

        _feverSizeRed.DOFade(1, time).OnComplete(delegate
        {
            _feverSizeRed.DOFade(0, time);
        });

        _feverSizeYellow.DOFade(1, time).OnComplete(delegate
        {
            _feverSizeYellow.DOFade(0, time);
        });
    }

    /// <summary>
    /// Reuses the miss texts for a 0.3 s "MISS" popup that restarts if it is triggered again.
    /// </summary>
    public void MissEffect()
    {
        float time = 0.3f;

        _missSizeRed.transform.DOKill(false);
        _missSizeRed.DOKill(false);
        _missSizeWhite.DOKill(false);

        _missSizeRed.transform.DOScale(0, 0);
        _missSizeRed.DOFade(0, 0);
        _missSizeWhite.DOFade(0, 0);

        _missSizeRed.text = "MISS";
        _missSizeWhite.text = "MISS";

        _missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(delegate
        {
            _missSizeRed.transform.DOScale(Vector3.zero, 0);
        });

        _missSizeRed.DOFade(1, time).OnComplete(delegate
        {
            _missSizeRed.DOFade(0, time);
        });

        _missSizeWhite.DOFade(1, time).OnComplete(delegate
        {
            _missSizeWhite.DOFade(0, time);
        });
    }

    /// <summary>
    /// Shares the same two Text objects as MissEffect, so a miss and an incorrect popup cut each
    /// other off.
    /// </summary>
    public void IncorrectEffect()
    {
        float time = 0.3f;

        _missSizeRed.transform.DOKill(false);
        _missSizeRed.DOKill(false);
        _missSizeWhite.DOKill(false);

        _missSizeRed.transform.DOScale(0, 0);
        _missSizeRed.DOFade(0, 0);
        _missSizeWhite.DOFade(0, 0);

        _missSizeRed.text = "INCORRECT";
        _missSizeWhite.text = "INCORRECT";

        _missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(delegate
        {
            _missSizeRed.transform.DOScale(Vector3.zero, 0);
        });

        _missSizeRed.DOFade(1, time).OnComplete(delegate
        {
            _missSizeRed.DOFade(0, time);
        });

        _missSizeWhite.DOFade(1, time).OnComplete(delegate
        {
            _missSizeWhite.DOFade(0, time);
        });
    }

    /// <summary>
    /// Flashes all eight notes in the given block's colour and fades them back to white over 0.5 s.
    /// Any other value skips the colour change, but the notes still fade to white from their
    /// current colour.
    /// </summary>
    public void ChangeMovingNoteColor(Block block)
    {
        movingNote[0].DOKill(false);
        movingNote[1].DOKill(false);
        movingNote[2].DOKill(false);
        movingNote[3].DOKill(false);
        movingNote[4].DOKill(false);
        movingNote[5].DOKill(false);
        movingNote[6].DOKill(false);
        movingNote[7].DOKill(false);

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
    /// Appends count entries of block to feverCombo, then recolours the gauge and rebuilds
    /// feverTime from the first entries. A block equal to the last entry is ignored completely, so
    /// the list never holds the same colour twice in a row.
    /// </summary>
    public void FeverAdd(Block block, int count = 1)
    {
        if (_gameBlockManager.feverCombo.Count == 0 || _gameBlockManager.feverCombo[_gameBlockManager.feverCombo.Count - 1] != block)
        {
            int feverSize = _gameBlockManager.feverCombo.Count + count;
            // At most 11 entries are shown and counted for time. Entries past the 11th are still
            // stored, but they add no fever time.
            if (feverSize > 11)
            {
                feverSize = 11;
            }

            feverTime = 0;

            for (int i = 0; i < count; ++i)
            {
                _gameBlockManager.feverCombo.Add(block);
            }

            // Entry i lands in gauge slot feverSize-1-i, so the oldest entry sits in the highest
            // slot. For [Y, R] plus G: slot 2 is Y, slot 1 is R, slot 0 is G, and feverTime = 0.1
            // + 0.26 + 0.48 = 0.84.
            for (int i = 0; i < feverSize; ++i)
            {
                Block type = _gameBlockManager.feverCombo[i];
                switch (type)
                {
                    case Block.Y:
                        feverTime += 0.1f;
                        _feverGauge[feverSize - 1 - i].DOColor(_manager.blockColors[0], beat);
                        break;
                    case Block.R:
                        feverTime += 0.26f;
                        _feverGauge[feverSize - 1 - i].DOColor(_manager.blockColors[1], beat);
                        break;
                    case Block.G:
                        feverTime += 0.48f;
                        _feverGauge[feverSize - 1 - i].DOColor(_manager.blockColors[2], beat);
                        break;
                    case Block.B:
                        feverTime += 0.8f;
                        _feverGauge[feverSize - 1 - i].DOColor(_manager.blockColors[3], beat);
                        break;
                    default:
                        feverTime += 1;
                        _feverGauge[feverSize - 1 - i].DOColor(Color.magenta, beat);
                        break;
                }

                // The gauge grows by count slots each call. The slots indexed feverSize-1 down to
                // feverSize-count are the newly occupied ones, and they are exactly the slots with
                // i < count, so only those fade in.
                if (i < count)
                {
                    _feverGauge[feverSize - 1 - i].DOFade(1, beat);
                }
            }
        }
    }

    /// <summary>
    /// Starts fever once enough combo entries exist and the music is still running, adding the 5
    /// base seconds to the time built up in FeverAdd.
    /// </summary>
    public void FeverCheck()
    {
        if (_gameBlockManager.feverCombo.Count >= feverCount && !musicEnd)
        {
            print("FEVER!!");
            feverTime += feverBaseTime;
            StartCoroutine("FeverOn");
        }
    }

    /// <summary>
    /// Fever lasts feverTime plus the Virgo bonus. Sound and background fade out over the last 3.3
    /// s; then fever mode ends, the block set spins back to zero rotation and the gauge returns.
    /// </summary>
    private IEnumerator FeverOn()
    {
        // The note images are disabled during fever, but their tweens and InvokeRepeating loops
        // keep running, so they reappear in step with the beat.
        for (int i = 0; i < movingNote.Length; i++)
        {
            movingNote[i].enabled = false;
        }

        Singleton<SoundManager>.Instance.FeverPlay();
        _gameBlockManager.FloorChange(Block.NONE);

        feverMode = true;

        _fever.DOFade(1, 0.3f);
        _fever.transform.DOShakePosition(feverTime + _itemManager.virgoFeverTimePlus, 10, 10, 90, false, false);

        _feverBackground[0].gameObject.SetActive(true);
        _feverBackground[1].gameObject.SetActive(true);
        _feverBackground[0].GetComponent<Image>().DOFade(1, 0.3f);
        _feverBackground[1].GetComponent<Image>().DOFade(1, 0.3f);
        StartCoroutine("FeverBackGround");

        _gameBlockManager.StartCoroutine("FeverBlockSpawn");
        // Passing true hides the gauge and leaves feverTime untouched, because the waits below
        // still read it. The cleared list stops FeverCheck from firing again right away.
        FeverClear(true);

        // For example, with feverTime 5.84 and no Virgo bonus, the fade starts after 2.54 s and
        // fever ends 3 s later, at about 5.54 s.
        yield return new WaitForSeconds(feverTime + _itemManager.virgoFeverTimePlus - 3.3f);

        Singleton<SoundManager>.Instance.feverAudio.DOFade(0, 3.3f).SetEase(Ease.Linear);
        _feverBackground[0].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(delegate
        {
            _feverBackground[0].gameObject.SetActive(false);
        });
        _feverBackground[1].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(delegate
        {
            _feverBackground[1].gameObject.SetActive(false);
        });

        yield return new WaitForSeconds(3);

        Singleton<SoundManager>.Instance.FeverStop();

        feverMode = false;
        feverTime = 0;
        feverCombo = 0;

        StopCoroutine("FeverBackGround");
        _gameBlockManager.StopCoroutine("FeverBlockSpawn");
        _fever.DOFade(0, 0.3f);
        _fever.transform.DOKill(false);
        _gameBlockManager.blockSet.DORotate(Vector3.zero, 0.3f, RotateMode.FastBeyond360);
        _feverGaugeTransform.gameObject.SetActive(true);

        for (int i = 0; i < movingNote.Length; i++)
        {
            movingNote[i].enabled = true;
        }
    }

    /// <summary>
    /// Runs one frame of the fever background: both panels move up 1000 units per second and the
    /// block set spins 400 degrees per second. The coroutine restarts itself by name each frame, so
    /// StopCoroutine("FeverBackGround") can end the chain.
    /// </summary>
    private IEnumerator FeverBackGround()
    {
        if (feverMode)
        {
            _feverBackground[0].localPosition += Vector3.up * 1000 * Time.deltaTime;
            _feverBackground[1].localPosition += Vector3.up * 1000 * Time.deltaTime;

            // A panel that reaches y = 1280 is placed 1280 units below the other one, so the two
            // panels leapfrog into a continuous strip.
            if (_feverBackground[0].localPosition.y >= 1280)
            {
                _feverBackground[0].localPosition = _feverBackground[1].localPosition + Vector3.down * 1280;
            }
            if (_feverBackground[1].localPosition.y >= 1280)
            {
                _feverBackground[1].localPosition = _feverBackground[0].localPosition + Vector3.down * 1280;
            }

            _gameBlockManager.blockSet.Rotate(Vector3.up * 400 * Time.deltaTime);

            yield return null;
            StartCoroutine("FeverBackGround");
        }
    }

    /// <summary>
    /// Resets the fever gauge: slots 1 and up fade to clear white, slot 0 turns gray, and the combo
    /// list is emptied. feverTime resets only for an ordinary clear, not at fever start.
    /// </summary>
    public void FeverClear(bool fever = false)
    {
        for (int i = 1; i < _feverGauge.Length; i++)
        {
            _feverGauge[i].DOKill(false);
            _feverGauge[i].DOColor(Color.white, 0.3f);
            _feverGauge[i].DOFade(0, 0.3f);
        }

        _feverGauge[0].DOKill(false);
        _feverGauge[0].DOColor(_manager.colorGray, 0.3f);

        if (fever)
        {
            _feverGaugeTransform.gameObject.SetActive(false);
        }
        else
        {
            feverTime = 0;
        }

        _gameBlockManager.feverCombo.Clear();
    }

    /// <summary>
    /// Healing is scaled by the Aquarius and Pisces rates; for example, 10 with rates 1.2 and 1
    /// gives 12. The slider clamps the result to its maximum.
    /// </summary>
    public void HpIncrease(int value)
    {
        hpGage.value += value * (_itemManager.aquariusHealingRate * _itemManager.piscesHealingRate);
    }

    public void HpDecrease(int value)
    {
        hpGage.value -= value;
    }

    /// <summary>
    /// Restores 30% of maximum HP, so 30 of 100 or 45 of 150 with the HP-up item, then uses up the
    /// potion.
    /// </summary>
    public void HpPotion()
    {
        hpGage.value += hpGage.maxValue * 0.3f;
        _itemManager.disposableItem[2] = false;
        hpPotion.interactable = false;
    }

    /// <summary>
    /// Clear sequence: it waits for fever to end, stops play, shakes the blocks for 10 beats, hides
    /// them, then records first-time progress and shows the clear popup, or goes straight to the
    /// result when the stage was already cleared.
    /// </summary>
    private IEnumerator GameClear()
    {
        // Fever must finish before musicEnd is set, so a clear that comes during fever is delayed
        // rather than lost.
        while (feverMode) { yield return null; }

        musicEnd = true;

        _gameSoundManager.Clear();

        for (int i = 0; i < _gameBlockManager.workBlockLists.Count; ++i)
        {
            _gameBlockManager.workBlockLists[i].blockTransform.DOShakeScale(beat * 10, 0.15f, 10, 90, false);
        }
        yield return new WaitForSeconds(beat * 10);

        // Every block is hidden, but only the first five get a particle burst.
        int count = 5;
        for (int i = 0; i < _gameBlockManager.workBlockLists.Count; ++i)
        {
            _gameBlockManager.workBlockLists[i].selected = false;
            _gameBlockManager.workBlockLists[i].blockCollider.enabled = false;
            _gameBlockManager.workBlockLists[i].blockRenderer.enabled = false;
            _gameBlockManager.workBlockLists[i].blockChildRenderer.enabled = false;

            if (count > 0)
            {
                --count;
                switch (_gameBlockManager.workBlockLists[i].type)
                {
                    case Block.Y:
                        _gameBlockManager.ParticleEffect(_gameBlockManager.workBlockLists[i].blockTransform.position, Block.Y);
                        break;
                    case Block.R:
                        _gameBlockManager.ParticleEffect(_gameBlockManager.workBlockLists[i].blockTransform.position, Block.R);
                        break;
                    case Block.G:
                        _gameBlockManager.ParticleEffect(_gameBlockManager.workBlockLists[i].blockTransform.position, Block.G);
                        break;
                    case Block.B:
                        _gameBlockManager.ParticleEffect(_gameBlockManager.workBlockLists[i].blockTransform.position, Block.B);
                        break;
                    default:
                        _gameBlockManager.ParticleEffect(_gameBlockManager.workBlockLists[i].blockTransform.position);
                        break;
                }
            }
        }

        yield return new WaitForSeconds(1);

        // CancelInvoke stops the four note loops; gameOver is set only here, after the clear
        // animation, which unlocks result skipping in Update.
        CancelInvoke();
        gameOver = true;

        _gameSoundManager.GameClearBGM();
        _gameSoundManager.PlayClapping();
        // Killing all tweens also ends the HP blink, the gauge pulse and any ban warnings before
        // the popups start their own tweens.
        DG.Tweening.DOTween.KillAll(false);

        // Stages 1-11 that were not cleared before (progress below 1) are marked fully cleared,
        // unlock the next stage, and show the next stage and the item it awards.
        if (_manager.selectStage > 0 && _manager.selectStage < 12 && (float)Singleton<User>.Instance.GetStageProgress(_manager.selectStage - 1) < 1f)
        {
            tempStageRate = 1;
            Singleton<User>.Instance.SetMaxStage(_manager.selectStage + 1);
            Singleton<User>.Instance.SetStageProgress(_manager.selectStage - 1, tempStageRate);

            Singleton<ServerInterface_Secure>.Instance.SetMaxStage();
            Singleton<ServerInterface_Secure>.Instance.SetStageProgress();

            Singleton<StringManager>.Instance.StringChange(clearNextText, clearNextTextFontSize, "StageClear");

            AchievementManager.Instance.ClearStage(_manager.selectStage);

            if (!gameClearPopup.IsTweening() && gameClearPopup.alpha != 1)
            {
                // Stage numbers start at 1 and ZODIAC values at 0, so stage 3 uses ZODIAC value 2;
                // the next stage's value is selectStage itself.
                Singleton<StringManager>.Instance.StringChange(thisStageName, thisStageNameFontSize, ((ZODIAC)(_manager.selectStage - 1)).ToString());

                thisStageImage.sprite = _manager.zodiacSprite[_manager.selectStage - 1];
                thisStageClearImage.sprite = _manager.zodiacClearSprite[_manager.selectStage - 1];

                clearNextStageImage.sprite = _manager.zodiacSprite[_manager.selectStage];
                Singleton<StringManager>.Instance.StringChange(clearNextStageName, clearNextStageNameFontSize, ((ZODIAC)_manager.selectStage).ToString());

                ItemInfo nextItem = _itemManager.GetItem(_manager.selectStage);
                clearNextItemImage.sprite = nextItem.itemIcon;
                Singleton<StringManager>.Instance.StringChange(clearNextItemName, clearNextItemNameFontSize, "ItemName" + ((int)nextItem.itemIndex + 1));

                gameClearPopup.DOFade(1, 0.3f);
                gameClearPopup.blocksRaycasts = true;
                yield return new WaitForSeconds(0.3f);

                if (!clearComplete)
                {
                    thisStageClearImage.DOFade(1, 1).OnComplete(delegate
                    {
                        thisStageImage.gameObject.SetActive(false);
                    });
                }
                yield return new WaitForSeconds(1);

                if (!clearComplete)
                {
                    clearNextTextGroup.DOFade(1, 0.5f);
                }
                yield return new WaitForSeconds(0.5f);

                if (!clearComplete)
                {
                    clearNextStageImage.DOFade(1, 0.5f);
                    clearNextStageName.DOFade(1, 0.5f);
                    clearNextItemImage.DOFade(1, 0.5f);
                    clearNextItemName.DOFade(1, 0.5f);
                }
                yield return new WaitForSeconds(0.5f);

                // After a first clear the result offers Next instead of Retry.
                resultNextButton.SetActive(true);
                resultRetryButton.SetActive(false);
            }
        }
        else if (_manager.selectStage == 12 && (float)Singleton<User>.Instance.GetStageProgress(_manager.selectStage - 1) < 1f)
        {
            // The last stage has no next stage to unlock, so only its progress is saved and the
            // all-clear text is shown.
            tempStageRate = 1;
            Singleton<User>.Instance.SetStageProgress(_manager.selectStage - 1, tempStageRate);
            Singleton<ServerInterface_Secure>.Instance.SetStageProgress();

            Singleton<StringManager>.Instance.StringChange(clearNextText, clearNextTextFontSize, "StageClearAll");

            if (!gameClearPopup.IsTweening() && gameClearPopup.alpha != 1)
            {
                Singleton<StringManager>.Instance.StringChange(thisStageName, thisStageNameFontSize, ((ZODIAC)(_manager.selectStage - 1)).ToString());

                thisStageImage.sprite = _manager.zodiacSprite[_manager.selectStage - 1];
                thisStageClearImage.sprite = _manager.zodiacClearSprite[_manager.selectStage - 1];

                gameClearPopup.DOFade(1, 0.3f);
                gameClearPopup.blocksRaycasts = true;
                yield return new WaitForSeconds(0.3f);

                if (!clearComplete)
                {
                    thisStageImage.DOFade(0, 1);
                    thisStageClearImage.DOFade(1, 1);
                }
                yield return new WaitForSeconds(1);

                if (!clearComplete)
                {
                    clearNextTextGroup.DOFade(1, 0.5f);
                }
                yield return new WaitForSeconds(0.5f);
            }
        }
        else
        {
            // A replayed stage that was already cleared skips the clear popup.
            StartCoroutine("Result");
        }

        // Set after the popup animation, so Next and Escape only work once it has fully played.
        clearComplete = true;
    }

    /// <summary>
    /// Button handler that leaves the fully shown clear popup and starts the result count-up.
    /// </summary>
    public void GameClearNext()
    {
        if (!gameClearPopup.IsTweening() && gameClearPopup.alpha == 1 && clearComplete)
        {
            Singleton<SoundManager>.Instance.Click();
            gameClearPopup.DOFade(0, 0.3f);
            StartCoroutine("Result");
        }
    }

    /// <summary>
    /// Ends play at once: it stops the note loops, sets both end flags, saves partial progress,
    /// kills all tweens, may show an interstitial ad, and starts the result.
    /// </summary>
    public void GameOver()
    {
        CRTManager.Instance.GameOverNoise();

        CancelInvoke();
        musicEnd = true;
        gameOver = true;

        _gameSoundManager.GameOverBGM();

        // Progress is the share of the track reached; failing at 60 s of a 120 s track stores 0.5.
        tempStageRate = Singleton<SoundManager>.Instance.bgmAudio.time / musicTotalTime;
        Singleton<User>.Instance.SetStageProgress(_manager.selectStage - 1, tempStageRate);
        Singleton<ServerInterface_Secure>.Instance.SetStageProgress();
        DG.Tweening.DOTween.KillAll(false);

        if (!Singleton<User>.Instance.GetRemoveAD())
        {      //GameOver Interstitial Ad
            Singleton<ADManager>.Instance.ShowSimpleAD(0.5f);
        }

        StartCoroutine("Result");
    }

    /// <summary>
    /// Fades in the result popup once, credits rewardCoin to the user, then counts up max combo,
    /// score and coins for one second each in turn. The final coin tween marks the result complete.
    /// </summary>
    public IEnumerator Result()
    {
        if (!resultPopup.IsTweening() && resultPopup.alpha != 1)
        {
            resultComplete = false;
            resultPopup.DOFade(1, 0.3f);
            resultPopup.blocksRaycasts = true;
            yield return new WaitForSeconds(0.3f);
            StartCoroutine("ResultScoreSound");

            // Coins are credited before the count-up, so skipping it loses nothing; AdsComplete
            // later adds only the extra amount.
            Singleton<User>.Instance.AddUserCoin(rewardCoin);

            if (!resultComplete)
            {
                // Each step is skipped if Update has already marked the result complete, so a tap
                // never leaves two tweens writing the same label.
                comboTween = DOTween.To(() => resultCombo, x => resultCombo = x, maxCombo, 1).SetEase(Ease.Linear).OnUpdate(delegate
                {
                    resultMaxComboText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["MaxCombo"][Singleton<AppInfomation>.Instance.countryIndex], resultCombo);
                });
            }
            yield return new WaitForSeconds(1);

            if (!resultComplete)
            {
                scoreTween = DOTween.To(() => resultScore, x => resultScore = x, score, 1).SetEase(Ease.Linear).OnUpdate(delegate
                {
                    resultScoreText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["Score"][Singleton<AppInfomation>.Instance.countryIndex], resultScore);
                });
            }
            yield return new WaitForSeconds(1);

            if (!resultComplete)
            {
                coinTween = DOTween.To(() => resultCoin, x => resultCoin = x, rewardCoin, 1).SetEase(Ease.Linear).OnUpdate(delegate
                {
                    resultCoinText.text = string.Format("{0} {1}", Singleton<StringManager>.Instance.stringList["Coin"][Singleton<AppInfomation>.Instance.countryIndex], resultCoin);
                }).OnComplete(delegate
                {
                    resultComplete = true;
                });
            }
        }
    }

    /// <summary>
    /// Plays the score tick every 0.1 s, restarting itself by name until the count-up completes.
    /// </summary>
    private IEnumerator ResultScoreSound()
    {
        _gameSoundManager.PlayScore();
        yield return new WaitForSeconds(0.1f);
        if (musicEnd && gameOver && !resultComplete)
        {
            StartCoroutine("ResultScoreSound");
        }
    }

    /// <summary>
    /// Works only once the result is complete and a network is available. Users without ads get the
    /// bonus roll directly; otherwise a rewarded ad is requested, and a false return opens the
    /// no-ad popup.
    /// </summary>
    public void ViewAds()
    {
        if (resultComplete && Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (!Singleton<User>.Instance.GetRemoveAD())
            {
                Singleton<SoundManager>.Instance.Click();

                if(!Singleton<ADManager>.Instance.ShowRewardedAD(GameOverResult, GameOverResult))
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
    /// Callback for the Unity Ads result: a finished ad grants the bonus, while a skipped or failed
    /// one disables the ad button.
    /// </summary>
    void GameOverResult(ShowResult result)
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

    /// <summary>
    /// Callback for the other ad provider's finished event; any view that is not complete counts as
    /// a failure.
    /// </summary>
    void GameOverResult(AdFinishedEventArgs result)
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

        // The handler removes itself from the event, so one ad grants at most one bonus through
        // this path.
        Vungle.onAdFinishedEvent -= GameOverResult;
    }

    /// <summary>
    /// Rolls a coin multiplier from 1.5 to 9, with smaller odds for larger values: 20% for 1.5,
    /// about 17.8% for 2, and about 2.2% for 9. It shows the result and credits the extra coins.
    /// </summary>
    public void AdsComplete()
    {
        ObscuredFloat percentage = Random.Range(0f, 100f);
        if (percentage < 20)
        {
            adsRewardCoinRate = 1.5f;
        }
        else if (percentage < 37.78f)
        {
            adsRewardCoinRate = 2;
        }
        else if (percentage < 53.33f)
        {
            adsRewardCoinRate = 3;
        }
        else if (percentage < 66.67f)
        {
            adsRewardCoinRate = 4;
        }
        else if (percentage < 77.78f)
        {
            adsRewardCoinRate = 5;
        }
        else if (percentage < 86.67f)
        {
            adsRewardCoinRate = 6;
        }
        else if (percentage < 93.33f)
        {
            adsRewardCoinRate = 7;
        }
        else if (percentage < 97.78f)
        {
            adsRewardCoinRate = 8;
        }
        else
        {
            adsRewardCoinRate = 9;
        }

        // For example, rewardCoin 40 and a roll of 50 give rate 3 and a total of 120. Only the 80
        // extra coins are added, because Result already credited the first 40.
        int temp = Mathf.RoundToInt((int)rewardCoin * (float)adsRewardCoinRate);

        resultAdsText1.text = string.Format("{0} X {1}", rewardCoin, adsRewardCoinRate);
        resultAdsText2.text = string.Format("TOTAL {0}", temp);
        resultAdsButton.gameObject.SetActive(false);
        resultAD.gameObject.SetActive(true);
        Singleton<User>.Instance.AddUserCoin((int)(temp - rewardCoin));
    }

    /// <summary>
    /// The Button component is disabled rather than hidden, so the button stays visible but no
    /// longer responds.
    /// </summary>
    public void AdsInComplete()
    {
        resultAdsButton.enabled = false;
    }

    /// <summary>
    /// Allowed during play, or after the end once the result is complete. Mid-song it first saves
    /// progress as playback time over track length.
    /// </summary>
    public void Retry()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();

            if (musicEnd && gameOver && resultComplete || !musicEnd)
            {
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverStop();
                }

                if (!musicEnd)
                {
                    tempStageRate = Singleton<SoundManager>.Instance.bgmAudio.time / musicTotalTime;
                    Singleton<User>.Instance.SetStageProgress(_manager.selectStage - 1, tempStageRate);
                    Singleton<ServerInterface_Secure>.Instance.SetStageProgress();
                }

                // The time scale is restored before the coroutine, because WaitForSeconds uses
                // scaled time and would never finish while paused.
                Time.timeScale = 1;
                StartCoroutine("RetryCoroutine");
            }
        }
    }

    /// <summary>
    /// Fades out for 0.5 s, then loads the Loading scene targeting the stage lobby; a failing fade
    /// is ignored.
    /// </summary>
    IEnumerator RetryCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {
        }
        yield return new WaitForSeconds(0.5f);
        _manager.loadingSceneName = "04_StageLobby";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Toggles the pause popup; the ordering of time scale and fade matches the Escape handling in
    /// Update.
    /// </summary>
    public void Pause()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            if (!pausePopup.IsTweening() && pausePopup.alpha != 1)
            {
                pausePopup.DOFade(1, 0.3f).OnComplete(delegate
                {
                    Time.timeScale = 0;
                    Singleton<SoundManager>.Instance.BGMPause();
                    if (feverMode)
                    {
                        Singleton<SoundManager>.Instance.FeverPause();
                    }
                });
                pausePopup.blocksRaycasts = true;
            }
            else if (!pausePopup.IsTweening() && pausePopup.alpha != 0)
            {
                Time.timeScale = 1;
                Singleton<SoundManager>.Instance.BGMPause();
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverPause();
                }
                pausePopup.DOFade(0, 0.3f).OnComplete(delegate { pausePopup.blocksRaycasts = false; });
            }
        }
    }

    /// <summary>
    /// Same gate and progress saving as Retry, but the exit leads to stage select.
    /// </summary>
    public void Home()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            if (musicEnd && gameOver && resultComplete || !musicEnd)
            {
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverStop();
                }

                if (!musicEnd)
                {
                    tempStageRate = Singleton<SoundManager>.Instance.bgmAudio.time / musicTotalTime;
                    Singleton<User>.Instance.SetStageProgress(_manager.selectStage - 1, tempStageRate);
                    Singleton<ServerInterface_Secure>.Instance.SetStageProgress();
                }

                Time.timeScale = 1;
                StartCoroutine("HomeCoroutine");
            }
        }
    }

    /// <summary>
    /// Fades out, then loads the Loading scene targeting stage select.
    /// </summary>
    IEnumerator HomeCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {
        }
        yield return new WaitForSeconds(0.5f);
        _manager.loadingSceneName = "03_StageSelect";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Only available after the result is complete; it leads to the item scene.
    /// </summary>
    public void MyItem()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            if (musicEnd && gameOver && resultComplete)
            {
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverStop();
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
    /// Only available after the result is complete; the coroutine decides where to go.
    /// </summary>
    public void NextStage()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            if (musicEnd && gameOver && resultComplete)
            {
                if (feverMode)
                {
                    Singleton<SoundManager>.Instance.FeverStop();
                }

                Time.timeScale = 1;
                StartCoroutine("NextStageCoroutine");
            }
        }
    }

    IEnumerator NextStageCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {
        }
        yield return new WaitForSeconds(0.5f);
        // Below stage 12 the stage and the selected BGM both move up by one and the lobby loads;
        // stage 12 returns to stage select.
        if (_manager.selectStage < 12)
        {
            _manager.selectStage += 1;
            Singleton<SoundManager>.Instance.selectedBGM += 1;
            _manager.loadingSceneName = "04_StageLobby";
            SceneManager.LoadScene("Loading");
        }
        else
        {
            _manager.loadingSceneName = "03_StageSelect";
            SceneManager.LoadScene("Loading");
        }
    }

    /// <summary>
    /// Flips the BGM setting, refreshes its label, applies the audio settings, and stores the
    /// choice in obscured prefs so it persists.
    /// </summary>
    public void BGM()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            if (Singleton<SoundManager>.Instance.soundBGM) { Singleton<SoundManager>.Instance.soundBGM = false; }
            else { Singleton<SoundManager>.Instance.soundBGM = true; }
            bgmInit();
            Singleton<SoundManager>.Instance.AudioSetting();
            ObscuredPrefs.SetBool("SoundBGM", Singleton<SoundManager>.Instance.soundBGM);
        }
    }

    /// <summary>
    /// Flips the effects setting. The click plays after AudioSetting, so turning sound off is
    /// silent and turning it on is heard.
    /// </summary>
    public void Sound()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            if (Singleton<SoundManager>.Instance.soundFX) { Singleton<SoundManager>.Instance.soundFX = false; }
            else { Singleton<SoundManager>.Instance.soundFX = true; }
            fxInit();
            Singleton<SoundManager>.Instance.AudioSetting();
            Singleton<SoundManager>.Instance.Click();
            ObscuredPrefs.SetBool("SoundFX", Singleton<SoundManager>.Instance.soundFX);
        }
    }

    /// <summary>
    /// Shows the localized "Bgm" label with a yellow on or red off word, resetting the font to its
    /// cached base size first.
    /// </summary>
    void bgmInit()
    {
        Singleton<StringManager>.Instance.FontChange(bgmText, bgmTextFontSize);
        if (Singleton<SoundManager>.Instance.soundBGM)
        {
            bgmText.text = string.Format("{0} <color=yellow>{1}</color>", Singleton<StringManager>.Instance.stringList["Bgm"][Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["On"][Singleton<AppInfomation>.Instance.countryIndex]);
        }
        else
        {
            bgmText.text = string.Format("{0} <color=red>{1}</color>", Singleton<StringManager>.Instance.stringList["Bgm"][Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["Off"][Singleton<AppInfomation>.Instance.countryIndex]);
        }
    }

    /// <summary>
    /// Same as bgmInit for the effects toggle, using the localized "Sound" label.
    /// </summary>
    void fxInit()
    {
        Singleton<StringManager>.Instance.FontChange(fxText, fxTextFontSize);
        if (Singleton<SoundManager>.Instance.soundFX)
        {
            fxText.text = string.Format("{0} <color=yellow>{1}</color>", Singleton<StringManager>.Instance.stringList["Sound"][Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["On"][Singleton<AppInfomation>.Instance.countryIndex]);
        }
        else
        {
            fxText.text = string.Format("{0} <color=red>{1}</color>", Singleton<StringManager>.Instance.stringList["Sound"][Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["Off"][Singleton<AppInfomation>.Instance.countryIndex]);
        }
    }
}
