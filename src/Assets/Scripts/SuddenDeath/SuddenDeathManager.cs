/*
 * Runs one sudden-death play session: it sets up the HUD and one-shot items when the scene starts,
 * routes taps and drags to the block set, keeps the HP, fever and bonus-rate displays current
 * every frame, and finally shows the result popup and leaves the scene. Block hits go to
 * SuddenDeathBlockManager, which calls back into the public combo, fever, HP and GameOver methods
 * here. A self-restarting RandomBan coroutine cycles through banOrder, swapping block materials
 * and the score and coin multipliers. Play state is held in shared flags: musicEnd and gameOver
 * switch Update from play input to the result screen, feverMode gates swipes and fever audio, and
 * resultComplete gates every exit button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Start indexes feverShield and selectItem up to 2 and BanInit indexes blockImage up to 3, so
/// those inspector arrays need enough entries; banImage needs at least four, because ShowBan hides
/// banImage[0..3].
/// </summary>
public class SuddenDeathManager : Singleton<SuddenDeathManager>
{
    /// <summary>
    /// Cached singletons, filled in Awake and Start and used for the rest of the session.
    /// </summary>
    Manager _manager;
    ItemManager _itemManager;
    SuddenDeathBlockManager _suddenDeathBlockManager;
    SuddenDeathSoundManager _suddenDeathSoundManager;
    /// <summary>
    /// Cosines of the camera's yaw and pitch, computed once in Start; this class stores them for
    /// other scripts and does not read them itself.
    /// </summary>
    [NonSerialized] public ObscuredFloat cosX;
    [NonSerialized] public ObscuredFloat cosZ;
    /// <summary>
    /// Fever shields left in this run: set to 3 by the one-shot shield item in Start, otherwise 0.
    /// </summary>
    [NonSerialized] public ObscuredInt feverShieldCount = 0;
    public CanvasGroup pausePopup;
    public Transform pausePanel;
    public Text bgmText;
    /// <summary>
    /// Each ...FontSize field caches the inspector font size in Start before any FontChange call,
    /// so repeated FontChange calls (as in bgmInit and fxInit) always scale from the original size
    /// rather than from an already changed one.
    /// </summary>
    int bgmTextFontSize;
    public Text fxText;
    int fxTextFontSize;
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
    public Slider hpGage;
    public Image hpGageImage;
    public Slider hpGageBack;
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
    /// <summary>
    /// Four HUD slots each for the ban order colours (blockImage) and the marker over the currently
    /// banned colour (banImage); BanInit packs them left to right, skipping NONE entries.
    /// </summary>
    public Image[] blockImage;
    public Image[] banImage;
    public Image[] selectItem;
    public Image[] warning;
    public Sprite[] warningSprite = new Sprite[4]; //0 = Y,1 = R,2=G,3=B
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
    /// Inspector position of the clover HP icon; the shield icons move there when the clover item
    /// is not in use.
    /// </summary>
    Vector3 bufPosition;
    public Button hpPotion;
    public ParticleSystem[] floorParicle;
    /// <summary>
    /// Seconds since the scene started, counted only while the music runs; the HP warning pulse
    /// waits until it passes startDelay + beat.
    /// </summary>
    ObscuredFloat playTime = 0;
    Ray ray;
    RaycastHit hit;
    /// <summary>
    /// 플레이어의 최고 스테이지
    /// </summary>
    [NonSerialized] public int userMaxStage;
    /// <summary>
    /// 모든 점수증가 퍼센트
    /// </summary>
    [NonSerialized] public ObscuredFloat totalScorePlusRate;
    /// <summary>
    /// 모든 골드증가 퍼센트
    /// </summary>
    [NonSerialized] public ObscuredFloat totalCoinPlusRate;
    /// <summary>
    /// Seconds per beat; the default equals 60 / 115. Start replaces it with 60 divided by the
    /// current BGM's BPM, and most UI tweens here last one beat or a fraction of one.
    /// </summary>
    [NonSerialized] public ObscuredFloat beat = 0.5217391f; //1분에115BPM
    /// <summary>
    /// Start overwrites this with 15 beats.
    /// </summary>
    [NonSerialized] public ObscuredFloat startDelay = 5.217391f;
    /// <summary>
    /// Seconds between ban changes; each RandomBan cycle waits 3 s for the warning and then
    /// banChangeTime - 3 s more.
    /// </summary>
    public ObscuredFloat banChangeTime = 10f;
    /// <summary>
    /// 출현 블록
    /// </summary>
    public Block[] appearBlock;
    /// <summary>
    /// 출현 블록 배열
    /// </summary>
    public Block[] banOrder;
    /// <summary>
    /// Colour that is banned right now; NONE when banOrder is empty.
    /// </summary>
    [NonSerialized] public Block banBlock;
    /// <summary>
    /// banIndex is the next banOrder entry to apply and wraps to 0 past the end. banPrevIndex is
    /// the entry applied in the previous cycle and stays -1 until the first cycle.
    /// </summary>
    int banIndex = 0;
    int banPrevIndex = -1;
    /// <summary>
    /// Position in banOrder of the NONE entry BanInit found; ShowBan subtracts 1 from ban indexes
    /// past it to reach the packed HUD slot. The default 5 leaves indexes 0 to 5 unshifted.
    /// </summary>
    int banEmptyIndex = 5;
    [NonSerialized] public ObscuredFloat banScoreRate = 1;
    /// <summary>
    /// Multipliers picked by ShowBan: index 0 when nothing is banned, then Y 1.1, R 1.3, G 1.5, B
    /// 1.7. Banning a colour raises both score and coin rates.
    /// </summary>
    readonly ObscuredFloat[] banScoreRates = { 1.0f, 1.1f, 1.3f, 1.5f, 1.7f };
    [NonSerialized] public ObscuredFloat banCoinPlusRate = 1;
    readonly ObscuredFloat[] banCoinPlusRates = { 1.0f, 1.1f, 1.3f, 1.5f, 1.7f };
    /// <summary>
    /// 피버 조건수
    /// </summary>
    [NonSerialized] public ObscuredInt feverCount = 10;
    /// <summary>
    /// Seconds FeverCheck adds on top of the per-block time collected by FeverAdd.
    /// </summary>
    ObscuredFloat feverBaseTime = 5;
    /// <summary>
    /// Fever length in seconds, rebuilt by FeverAdd from the gauge contents; FeverOn adds
    /// virgoFeverTimePlus and waits on this value.
    /// </summary>
    [NonSerialized] public ObscuredFloat feverTime = 0;
    [NonSerialized] public ObscuredBool feverMode = false;
    /// <summary>
    /// Combo count during fever, shown by FeverEffect and reset to 0 when fever ends.
    /// </summary>
    [NonSerialized] public ObscuredInt feverCombo = 0;
    /// <summary>
    /// 현재 플레이중 콤보
    /// </summary>
    [NonSerialized] public ObscuredInt maxCombo = 0;
    [NonSerialized] public ObscuredInt score = 0;
    /// <summary>
    /// Count-up tweens of the result popup; Update kills and replaces them when the player taps to
    /// skip.
    /// </summary>
    DG.Tweening.Tweener comboTween;
    DG.Tweening.Tweener scoreTween;
    DG.Tweening.Tweener coinTween;
    /// <summary>
    /// Values the count-up tweens write each frame; they start at 0 and end at maxCombo, score and
    /// rewardCoin.
    /// </summary>
    int resultCombo;
    int resultScore;
    int resultCoin;
    /// <summary>
    /// Coins earned this run; Result credits them once, and AdsComplete adds only the multiplied
    /// surplus.
    /// </summary>
    [NonSerialized] public ObscuredInt rewardCoin = 0;
    /// <summary>
    /// musicEnd stops play input and timers; with gameOver also set, Update switches to
    /// result-screen handling. GameOver sets both.
    /// </summary>
    [NonSerialized] public ObscuredBool musicEnd = false;
    ObscuredBool gameOver = false;
    /// <summary>
    /// Multiplier rolled by AdsComplete; it only affects the surplus coins and the text shown.
    /// </summary>
    ObscuredFloat adsRewardCoinRate = 1;
    /// <summary>
    /// False while the result count-up runs; set by the coin tween's OnComplete or by a tap in
    /// Update. Retry, Home, MyItem, ViewAds and the Escape key wait for it.
    /// </summary>
    ObscuredBool resultComplete = false;
    /// <summary>
    /// True while a drag that started on empty space (no collider hit) may rotate the block set.
    /// </summary>
    bool emptyClick;
    Vector3 prevClickPos;
    Vector3 curClickPos;
    float distanceX;
    float distanceY;

    /// <summary>
    /// Makes sure Manager exists, adding it to this object when there is no instance, and adds an
    /// ItemManager when the cached field is empty, before caching both singletons for Start.
    /// </summary>
    private void Awake()
    {
        if (Manager.Instance == null)
        {
            gameObject.AddComponent<Manager>();
        }

        if (_itemManager == null)
        {
            gameObject.AddComponent<ItemManager>();
        }

        _manager = Manager.Instance;
        _itemManager = ItemManager.Instance;
    }

    private void Start()
    {
        // Start reads _manager.screenRate, which is why Awake ensures Manager first; every
        // following UI block multiplies position and scale by it once.
        CRTManager.Instance.BasicNoise();
        _suddenDeathBlockManager = SuddenDeathBlockManager.Instance;
        _suddenDeathSoundManager = SuddenDeathSoundManager.Instance;
        cosX = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.y);
        cosZ = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.x);

        //콤보
        _combo.transform.localPosition *= _manager.screenRate;
        _combo.transform.localScale *= _manager.screenRate;
        _comboSizeRed.transform.localPosition *= _manager.screenRate;
        _comboSizeRed.transform.localScale *= _manager.screenRate;
        //피버
        _fever.transform.localPosition *= _manager.screenRate;
        _fever.transform.localScale *= _manager.screenRate;
        _feverSizeRed.transform.localPosition *= _manager.screenRate;
        _feverSizeRed.transform.localScale *= _manager.screenRate;
        //피버 미스
        _missSizeRed.transform.localPosition *= _manager.screenRate;
        _missSizeRed.transform.localScale *= _manager.screenRate;
        //피버게이지
        _feverGaugeTransform.localPosition *= _manager.screenRate;
        _feverGaugeTransform.localScale *= _manager.screenRate;
        //포션
        hpPotion.transform.localScale *= _manager.screenRate;
        //팝업
        pausePanel.localScale *= _manager.screenRate;
        resultPanel.localScale *= _manager.screenRate;
        resultADEmptyPopup.transform.localScale *= _manager.screenRate;
        //텍스트
        scoreTextFontSize = scoreText.fontSize;
        scorePlusRateTextFontSize = scorePlusRateText.fontSize;
        coinPlusRateTextFontSize = coinPlusRateText.fontSize;
        bgmTextFontSize = bgmText.fontSize;
        fxTextFontSize = fxText.fontSize;
        resultMaxComboTextFontSize = resultMaxComboText.fontSize;
        resultScoreTextFontSize = resultScoreText.fontSize;
        resultCoinTextFontSize = resultCoinText.fontSize;
        //bgm bpm에 따른 속도 변경
        beat = 60 / SoundManager.Instance.GetBGMInfo().BPM;
        startDelay = beat * 15;
        //유저 최고 스테이지
        userMaxStage = User.Instance.GetMaxStage() - 2;

        if (userMaxStage < 0)
        {
            userMaxStage = 0;
        }

        //ban 아이템 설정
        BanInit();
        //피버게이지 박동 설정
        _feverGauge[0].transform.DOPunchScale(Vector3.one * 0.1f, beat).SetLoops(-1);
        //클로버 아이템
        bufPosition = hpUp.transform.localPosition;

        // disposableItem flags are consumed on read, so each one-shot item lasts one run. Clover
        // multiplies both HP sliders' max by 1.5 and fills them; a max of 100 becomes 150.
        if (_itemManager.disposableItem[0])
        {
            _itemManager.disposableItem[0] = false;
            hpUp.gameObject.SetActive(true);
            float bufValue = hpGage.maxValue * 1.5f;
            hpGage.maxValue = bufValue;
            hpGage.value = bufValue;
            hpGageBack.maxValue = bufValue;
            hpGageBack.value = bufValue;
        }
        else
        {
            hpUp.gameObject.SetActive(false);
        }

        //피버보호막 아이템
        if (_itemManager.disposableItem[1])
        {
            _itemManager.disposableItem[1] = false;
            feverShieldCount = 3;
            feverShield[0].gameObject.SetActive(true);
            feverShield[1].gameObject.SetActive(true);
            feverShield[2].gameObject.SetActive(true);

            // With the clover icon hidden, the three shield icons move into its place, 45 units
            // apart, so no gap is left in the row.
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

        //체력회복 아이템
        if (_itemManager.disposableItem[2])
        {
            _itemManager.disposableItem[2] = false;
            hpPotion.interactable = true;
        }
        else
        {
            hpPotion.interactable = false;
        }

        //황소자리 아이템
        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(1)))
        {
            _itemManager.Taurus();
        }

        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(5)))
        {
            _itemManager.Virgo();
        }

        if (_itemManager.selectedItems.Contains(_itemManager.GetItem(11)))
        {
            _itemManager.Pisces();
        }

        // Up to three selected item icons are shown in order; empty slots are hidden.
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

        //텍스트 설정
        StringManager.Instance.FontChange(scoreText, scoreTextFontSize, 1.2f);
        StringManager.Instance.FontChange(scorePlusRateText, scorePlusRateTextFontSize, 1.2f);
        StringManager.Instance.FontChange(coinPlusRateText, coinPlusRateTextFontSize, 1.2f);
        StringManager.Instance.FontChange(resultMaxComboText, resultMaxComboTextFontSize, 1.2f);
        StringManager.Instance.FontChange(resultScoreText, resultScoreTextFontSize, 1.2f);
        StringManager.Instance.FontChange(resultCoinText, resultCoinTextFontSize, 1.2f);
        // Score label text is looked up by key and indexed by the current country index, like
        // every other localized string in this class.
        scoreText.text = $"{StringManager.Instance.stringList["Score"][(int)AppInfomation.Instance.countryIndex]}:0";
        bgmInit();
        fxInit();

        // Any exception from the fade is caught and dropped, so Start still finishes.
        try
        {
            ScreenFade.Instance.FadeInPanel();
        }
        catch { }
    }

    /// <summary>
    /// When the app is sent to the background during play, the pause popup appears at once (0 s
    /// fade) and the callback then freezes time and pauses BGM and fever audio. The timeScale == 1
    /// test skips this when the game is already paused.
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
            pausePopup.blocksRaycasts = true;
        }
    }

    private void Update()
    {
        //체력게이지 조절
        if (hpGage.value < hpGageBack.value)
        {
            hpGageBack.value -= (20 * Time.deltaTime);
        }
        else if (hpGage.value != hpGageBack.value)
        {
            hpGageBack.value = hpGage.value;
        }

        //결과팝업
        if (musicEnd && gameOver)
        {
            if (comboTween != null)
            {
                if (!resultComplete)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        resultComplete = true;
                        comboTween.Kill();
                        comboTween = DOTween
                       .To(() => resultCombo, x => resultCombo = x, maxCombo, 0.1f)
                       .OnUpdate(() =>
                       {
                           resultMaxComboText.text = $"{StringManager.Instance.stringList["MaxCombo"][(int)AppInfomation.Instance.countryIndex]} {resultCombo}";
                       });
                        scoreTween.Kill();
                        scoreTween = DOTween
                       .To(() => resultScore, x => resultScore = x, score, 0.1f)
                       .OnUpdate(() =>
                       {
                           resultScoreText.text = $"{StringManager.Instance.stringList["Score"][(int)AppInfomation.Instance.countryIndex]} {resultScore}";
                       });
                        coinTween.Kill();
                        coinTween = DOTween
                       .To(() => resultCoin, x => resultCoin = x, rewardCoin, 0.1f)
                       .OnUpdate(() =>
                       {
                           resultCoinText.text = $"{StringManager.Instance.stringList["Coin"][(int)AppInfomation.Instance.countryIndex]} {resultCoin}";
                       });
                    }
                }
            }
        }
        //게임진행
        else
        {
            //블록클릭
            if (!_manager.IsPointerOverUIObject())
            {
                if (Input.GetMouseButtonDown(0))
                {
                    ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    // Rays reach 100 units. Because && binds tighter than ||, the SCORPIUS
                    // exclusion applies only to ITEM tags; the four colour tags always go to
                    // InBlock.
                    if (Physics.Raycast(ray, out hit, 100))
                    {
                        emptyClick = false;

                        if (hit.collider.tag.Equals("Y") ||
                            hit.collider.tag.Equals("R") ||
                            hit.collider.tag.Equals("G") ||
                            hit.collider.tag.Equals("B") ||
                            hit.collider.tag.Contains("ITEM") && !hit.collider.tag.Contains("SCORPIUS"))
                        {
                            _suddenDeathBlockManager.InBlock(hit.transform.gameObject);
                        }
                        else
                        {
                            Debug.Log(hit.collider.tag);
                        }
                    }
                    else
                    {
                        // Empty-space drags start only with a single touch (or in the Windows
                        // editor) and never during fever, when FeverBackGround spins the block set
                        // itself.
                        if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
                        {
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
                    if (Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
                {
                    BlockRotateSmooth();
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    emptyClick = false;
                }

            }

            // Per-frame timers and bonus readouts stop once the music ends.
            if (!musicEnd)
            {
                playTime += Time.deltaTime;

                if (hpGage.value > 0 && playTime > startDelay + beat)
                {
                    //hp게이지 박동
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

                // Items and ban multiply; stage bonus and score double add. Example: taurus 1,
                // pisces 1, ban R 1.3, bonus 0 gives 1.3, shown as "+30.00%"; with score double it
                // becomes 2.3, shown as "+130.00%".
                totalScorePlusRate = _itemManager.taurusScoreRate * _itemManager.piscesScoreRate * banScoreRate + userMaxStage;

                if (User.Instance.GetScoreDouble())
                {
                    totalScorePlusRate++;
                }

                if (totalScorePlusRate > 1)
                {
                    scorePlusRateText.text =
                    $"{StringManager.Instance.stringList["Score"][(int)AppInfomation.Instance.countryIndex]}+{((totalScorePlusRate - 1) * 100).ToString("0.00")}%";
                }
                else
                {
                    scorePlusRateText.text = string.Empty;
                }

                // Coin rate is purely multiplicative and coin double doubles it; 1.3 from an R ban
                // becomes 2.6, shown as "+160.00%". A rate of 1 or less shows no label.
                totalCoinPlusRate = _itemManager.geminiCoinPlusRate * _itemManager.piscesCoinPlusRate * banCoinPlusRate;

                if (User.Instance.GetCoinDouble())
                {
                    totalCoinPlusRate *= 2;
                }

                if (totalCoinPlusRate > 1)
                {
                    coinPlusRateText.text =
                    $"{StringManager.Instance.stringList["Coin"][(int)AppInfomation.Instance.countryIndex]}+{((totalCoinPlusRate - 1) * 100).ToString("0.00")}%";
                }
                else
                {
                    coinPlusRateText.text = string.Empty;
                }
            }
        }

        //뒤로가기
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
                        StartCoroutine("HomeCoroutine");
                    }
                }
            }
            else
            {
                // Pausing freezes time only after the 0.3 s fade ends, because the fade itself
                // needs unscaled progress before timeScale reaches 0.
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
                    pausePopup.DOFade(0, 0.3f).OnComplete(() => { pausePopup.blocksRaycasts = false; });
                }
            }
        }
    }

    //회전바꾸기(스와이프)
    void BlockRotate()
    {
        // Step swipe: a horizontal move of more than 20 × standardRate px with less than 50 ×
        // standardRate px vertical turns the set by 90° over one beat. A rightward swipe adds
        // Vector3.down × 90 (−90° yaw) and a leftward one adds +90°. A turn still in progress is
        // not stacked on.
        curClickPos = Input.mousePosition;
        distanceX = curClickPos.x - prevClickPos.x;
        distanceY = curClickPos.y - prevClickPos.y;

        if (distanceX > 20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
        {
            if (!DOTween.IsTweening(_suddenDeathBlockManager.blockSet))
            {
                _suddenDeathBlockManager.blockSet.DORotate(_suddenDeathBlockManager.blockSet.eulerAngles + Vector3.down * 90, beat);
            }

            // The swipe ends after one recognised step, so holding the finger down cannot chain
            // several turns.
            emptyClick = false;
        }
        else if (distanceX < -20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
        {
            if (!DOTween.IsTweening(_suddenDeathBlockManager.blockSet))
            {
                _suddenDeathBlockManager.blockSet.DORotate(_suddenDeathBlockManager.blockSet.eulerAngles + Vector3.up * 90, beat);
            }

            emptyClick = false;
        }

        prevClickPos = curClickPos;
    }

    //스와이프 회전 변경
    void BlockRotateSmooth()
    {
        // Free rotation: each frame the set yaws by the pixel delta, one degree per pixel, in the
        // opposite sign; dragging 10 px right gives −10°.
        curClickPos = Input.mousePosition;
        distanceX = prevClickPos.x - curClickPos.x;
        _suddenDeathBlockManager.blockSet.Rotate(new Vector3(0, distanceX, 0));
        prevClickPos = curClickPos;
    }

    //현재 출현 블록 UI
    void BanInit()
    {
        //출현 블록이 있다면
        if (banOrder.Length > 0)
        {
            // hideCount counts the non-NONE entries and is also the next packed slot, so
            // blockImage slots fill left to right without gaps. For example, [Y, NONE, R] colours
            // slot 0 yellow and slot 1 red, and sets banEmptyIndex to 1.
            int hideCount = 0;
            //숨김 블록 갯수 계산
            for (int i = 0; i < banOrder.Length; i++)
            {
                if (banOrder[i] != Block.NONE)
                {
                    blockImage[hideCount].gameObject.SetActive(true);

                    switch (banOrder[i])
                    {
                        case Block.Y:
                            blockImage[hideCount].color = _manager.blockColors[0];

                            break;
                        case Block.R:
                            blockImage[hideCount].color = _manager.blockColors[1];

                            break;
                        case Block.G:
                            blockImage[hideCount].color = _manager.blockColors[2];

                            break;
                        case Block.B:
                            blockImage[hideCount].color = _manager.blockColors[3];

                            break;
                    }

                    hideCount++;
                }
                else
                {
                    banEmptyIndex = i;
                }
            }

            // Slots are centred on x = 0 and spaced 45 × screenRate apart: one slot at 0, two at
            // ±22.5, three at −45/0/45. The last branch (any other count) places four at ±22.5 and
            // ±67.5. The inspector y is kept.
            float posY = blockImage[0].transform.localPosition.y;

            //출현 블록에 따른 UI 위치 조절
            if (hideCount == 1)
            {
                blockImage[0].transform.localPosition = new Vector3(0, posY, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(0, posY, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
            }
            else if (hideCount == 2)
            {
                blockImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, posY, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, posY, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, posY, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(22.5f * _manager.screenRate, posY, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
            }
            else if (hideCount == 3)
            {
                blockImage[0].transform.localPosition = new Vector3(-45 * _manager.screenRate, posY, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(0, posY, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(45 * _manager.screenRate, posY, 0);
                blockImage[2].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-45 * _manager.screenRate, posY, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(0, posY, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(45 * _manager.screenRate, posY, 0);
                banImage[2].transform.localScale *= _manager.screenRate;
            }
            else
            {
                blockImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, posY, 0);
                blockImage[0].transform.localScale *= _manager.screenRate;
                blockImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, posY, 0);
                blockImage[1].transform.localScale *= _manager.screenRate;
                blockImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, posY, 0);
                blockImage[2].transform.localScale *= _manager.screenRate;
                blockImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, posY, 0);
                blockImage[3].transform.localScale *= _manager.screenRate;
                banImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, posY, 0);
                banImage[0].transform.localScale *= _manager.screenRate;
                banImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, posY, 0);
                banImage[1].transform.localScale *= _manager.screenRate;
                banImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, posY, 0);
                banImage[2].transform.localScale *= _manager.screenRate;
                banImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, posY, 0);
                banImage[3].transform.localScale *= _manager.screenRate;
            }
        }
        else
        {
            // With no ban order, only the first four slot colours are set; their visibility stays
            // as in the inspector.
            blockImage[0].color = _manager.blockColors[0];
            blockImage[1].color = _manager.blockColors[1];
            blockImage[2].color = _manager.blockColors[2];
            blockImage[3].color = _manager.blockColors[3];
        }
    }

    //출현 블록 공개
    IEnumerator RandomBan()
    {
        // With an empty banOrder the rates reset to 1 and the coroutine ends without restarting,
        // so no ban cycle runs.
        if (banOrder.Length == 0)
        {
            banBlock = Block.NONE;
            banScoreRate = banScoreRates[0];
            banCoinPlusRate = banCoinPlusRates[0];
        }
        else if (banOrder.Length > 0 && !musicEnd)
        {
            //출현 경고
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
                        warning[0].color = _manager.colorA;

                        break;
                }
            }

            yield return new WaitForSeconds(3);

            //출현 반투명으로 변경
            if (banBlock != banOrder[banIndex])
            {
                warning[0].DOFade(0, 1f).SetEase(Ease.Linear);
                warning[1].DOFade(0, 1f).SetEase(Ease.Linear);
                banBlock = banOrder[banIndex];
                ShowBan();
            }

            // banPrevIndex records the entry just handled, so the next ShowBan can restore that
            // colour's normal materials.
            if (banIndex != -1)
            {
                banPrevIndex = banIndex;
            }

            //출현 블록 제어
            banIndex++;

            if (banIndex >= banOrder.Length)
            {
                banIndex = 0;
            }

            // Together with the 3 s above, one cycle lasts banChangeTime seconds (10 by default).
            // The coroutine then restarts itself by name, which is how the loop continues; it
            // stops once musicEnd is set.
            yield return new WaitForSeconds(banChangeTime - 3f);
            StartCoroutine("RandomBan");
        }
    }

    void ShowBan()
    {
        // Turns the banOrder index into a packed HUD slot. With [Y, NONE, R] (banEmptyIndex 1) and
        // banIndex 2, the R marker goes in slot 1.
        int banIndexValue = banIndex;

        if (banIndex > banEmptyIndex)
        {
            banIndexValue = banIndex - 1;
        }

        for (int i = 0; i < 4; i++)
        {
            banImage[i].gameObject.SetActive(false);
        }

        // The banned colour gets the Y/R/G/B ban multipliers and ban materials. Child renderers
        // change only on unselected blocks, so a selected block keeps its selection look. NONE
        // falls to default, resets both rates to 1 and shows no marker.
        switch (banOrder[banIndex])
        {
            case Block.Y:
                banScoreRate = banScoreRates[1];
                banCoinPlusRate = banCoinPlusRates[1];

                for (int i = 0; i < _suddenDeathBlockManager.yBlockLists.Count; i++)
                {
                    _suddenDeathBlockManager.yBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterialBan[0];

                    if (!_suddenDeathBlockManager.yBlockLists[i].selected)
                    {
                        _suddenDeathBlockManager.yBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialInBan[0];
                    }
                }

                banImage[banIndexValue].gameObject.SetActive(true);

                break;
            case Block.R:
                banScoreRate = banScoreRates[2];
                banCoinPlusRate = banCoinPlusRates[2];

                for (int i = 0; i < _suddenDeathBlockManager.rBlockLists.Count; i++)
                {
                    _suddenDeathBlockManager.rBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterialBan[1];

                    if (!_suddenDeathBlockManager.rBlockLists[i].selected)
                    {
                        _suddenDeathBlockManager.rBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialInBan[1];
                    }
                }

                banImage[banIndexValue].gameObject.SetActive(true);

                break;
            case Block.G:
                banScoreRate = banScoreRates[3];
                banCoinPlusRate = banCoinPlusRates[3];

                for (int i = 0; i < _suddenDeathBlockManager.gBlockLists.Count; i++)
                {
                    _suddenDeathBlockManager.gBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterialBan[2];

                    if (!_suddenDeathBlockManager.gBlockLists[i].selected)
                    {
                        _suddenDeathBlockManager.gBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialInBan[2];
                    }
                }

                banImage[banIndexValue].gameObject.SetActive(true);

                break;
            case Block.B:
                banScoreRate = banScoreRates[4];
                banCoinPlusRate = banCoinPlusRates[4];

                for (int i = 0; i < _suddenDeathBlockManager.bBlockLists.Count; i++)
                {
                    _suddenDeathBlockManager.bBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterialBan[3];

                    if (!_suddenDeathBlockManager.bBlockLists[i].selected)
                    {
                        _suddenDeathBlockManager.bBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialInBan[3];
                    }
                }

                banImage[banIndexValue].gameObject.SetActive(true);

                break;
            default:
                banScoreRate = banScoreRates[0];
                banCoinPlusRate = banCoinPlusRates[0];

                break;
        }

        // Restores the normal materials for the colour banned in the previous cycle. On the first
        // cycle banPrevIndex is -1 and this is skipped.
        if (banPrevIndex >= 0)
        {
            switch (banOrder[banPrevIndex])
            {
                case Block.Y:
                    for (int i = 0; i < _suddenDeathBlockManager.yBlockLists.Count; i++)
                    {
                        _suddenDeathBlockManager.yBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterial[0];

                        if (!_suddenDeathBlockManager.yBlockLists[i].selected)
                        {
                            _suddenDeathBlockManager.yBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialIn[0];
                        }
                    }

                    break;
                case Block.R:
                    for (int i = 0; i < _suddenDeathBlockManager.rBlockLists.Count; i++)
                    {
                        _suddenDeathBlockManager.rBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterial[1];

                        if (!_suddenDeathBlockManager.rBlockLists[i].selected)
                        {
                            _suddenDeathBlockManager.rBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialIn[1];
                        }
                    }

                    break;
                case Block.G:
                    for (int i = 0; i < _suddenDeathBlockManager.gBlockLists.Count; i++)
                    {
                        _suddenDeathBlockManager.gBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterial[2];

                        if (!_suddenDeathBlockManager.gBlockLists[i].selected)
                        {
                            _suddenDeathBlockManager.gBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialIn[2];
                        }
                    }

                    break;
                case Block.B:
                    for (int i = 0; i < _suddenDeathBlockManager.bBlockLists.Count; i++)
                    {
                        _suddenDeathBlockManager.bBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterial[3];

                        if (!_suddenDeathBlockManager.bBlockLists[i].selected)
                        {
                            _suddenDeathBlockManager.bBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialIn[3];
                        }
                    }

                    break;
                default:

                    break;
            }
        }
    }

    /// <summary>
    /// Hides every ban marker and restores normal materials for the colour at banPrevIndex. It
    /// indexes banOrder directly, so it expects at least one RandomBan cycle to have run. The ban
    /// multipliers are left as they are.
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
                for (int i = 0; i < _suddenDeathBlockManager.yBlockLists.Count; i++)
                {
                    _suddenDeathBlockManager.yBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterial[0];

                    if (!_suddenDeathBlockManager.yBlockLists[i].selected)
                    {
                        _suddenDeathBlockManager.yBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialIn[0];
                    }
                }

                break;
            case Block.R:
                for (int i = 0; i < _suddenDeathBlockManager.rBlockLists.Count; i++)
                {
                    _suddenDeathBlockManager.rBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterial[1];

                    if (!_suddenDeathBlockManager.rBlockLists[i].selected)
                    {
                        _suddenDeathBlockManager.rBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialIn[1];
                    }
                }

                break;
            case Block.G:
                for (int i = 0; i < _suddenDeathBlockManager.gBlockLists.Count; i++)
                {
                    _suddenDeathBlockManager.gBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterial[2];

                    if (!_suddenDeathBlockManager.gBlockLists[i].selected)
                    {
                        _suddenDeathBlockManager.gBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialIn[2];
                    }
                }

                break;
            case Block.B:
                for (int i = 0; i < _suddenDeathBlockManager.bBlockLists.Count; i++)
                {
                    _suddenDeathBlockManager.bBlockLists[i].blockRenderer.material = _suddenDeathBlockManager.blockMaterial[3];

                    if (!_suddenDeathBlockManager.bBlockLists[i].selected)
                    {
                        _suddenDeathBlockManager.bBlockLists[i].blockChildRenderer.material = _suddenDeathBlockManager.blockMaterialIn[3];
                    }
                }

                break;
            default:

                break;
        }
    }

    //콤보 표시
    public void ComboEffect()
    {
        // Kills any running combo animation so a quick second combo restarts from scale 0 and
        // alpha 0 instead of blending. Each piece grows or fades in over 0.8 s, then the scale
        // snaps to 0 and the alpha fades out over another 0.8 s.
        float time = 0.8f;
        int comboCount = _suddenDeathBlockManager.combo.Count;
        _combo.transform.DOKill();
        _combo.DOKill();
        _comboSizeRed.transform.DOKill();
        _comboSizeRed.DOKill();
        _comboSizeYellow.DOKill();
        _combo.transform.DOScale(0, 0);
        _comboSizeRed.transform.DOScale(0, 0);
        _comboSizeRed.DOFade(0, 0);
        _comboSizeYellow.DOFade(0, 0);
        _comboSizeRed.text = $"X{comboCount}";
        _comboSizeYellow.text = $"X{comboCount}";
        _combo.transform.DOScale(1, time).OnComplete(()=> { _combo.transform.DOScale(0, 0);});
        _combo.DOFade(1, time).OnComplete(() => { _combo.DOFade(0, time); });
        _comboSizeRed.transform.DOScale(1, time).OnComplete(() => { _comboSizeRed.transform.DOScale(0, 0); });
        _comboSizeRed.DOFade(1, time).OnComplete(()=> { _comboSizeRed.DOFade(0, time); });
        _comboSizeYellow.DOFade(1, time).OnComplete(() => { _comboSizeYellow.DOFade(0, time); });

        // maxCombo keeps the best combo of the run, which is the value the result popup counts up
        // to.
        if (maxCombo < comboCount)
        {
            maxCombo = comboCount;
        }
    }

    //피버 콤보 표시
    public void FeverEffect()
    {
        // Same restart-then-pop pattern as ComboEffect but 0.3 s, showing feverCombo. No maximum
        // is tracked here.
        float time = 0.3f;
        _feverSizeRed.transform.DOKill();
        _feverSizeRed.DOKill();
        _feverSizeYellow.DOKill();
        _feverSizeRed.transform.DOScale(0, 0);
        _feverSizeRed.DOFade(0, 0);
        _feverSizeYellow.DOFade(0, 0);
        _feverSizeRed.text = $"X{feverCombo}";
        _feverSizeYellow.text = $"X{feverCombo}";
        _feverSizeRed.transform.DOScale(1, time).OnComplete(()=> { _feverSizeRed.transform.DOScale(0, 0);});
        _feverSizeRed.DOFade(1, time).OnComplete(() => { _feverSizeRed.DOFade(0, time); });
        _feverSizeYellow.DOFade(1, time).OnComplete(() => { _feverSizeYellow.DOFade(0, time); });
    }

    //미스 표시
    public void MissEffect()
    {
        // MissEffect and IncorrectEffect share the same two text objects and kill each other's
        // tweens, so only the latest label shows.
        float time = 0.3f;
        _missSizeRed.transform.DOKill();
        _missSizeRed.DOKill();
        _missSizeWhite.DOKill();
        _missSizeRed.transform.DOScale(0, 0);
        _missSizeRed.DOFade(0, 0);
        _missSizeWhite.DOFade(0, 0);
        _missSizeRed.text = "MISS";
        _missSizeWhite.text = "MISS";
        _missSizeRed.transform.DOScale(1, time).OnComplete(() => { _missSizeRed.transform.DOScale(0, 0); });
        _missSizeRed.DOFade(1, time).OnComplete(() => { _missSizeRed.DOFade(0, time); });
        _missSizeWhite.DOFade(1, time).OnComplete(() => { _missSizeWhite.DOFade(0, time); });
    }

    //잘못입력 표시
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
        _missSizeRed.transform.DOScale(1, time).OnComplete(() => { _missSizeRed.transform.DOScale(0, 0); });
        _missSizeRed.DOFade(1, time).OnComplete(() => { _missSizeRed.DOFade(0, time); });
        _missSizeWhite.DOFade(1, time).OnComplete(() => { _missSizeWhite.DOFade(0, time); });
    }

    //픠버게이지 증가
    public void FeverAdd(Block block, int count = 1)
    {
        //겹치는 데이터가 없을 경우에만
        if (_suddenDeathBlockManager.feverCombo.Count == 0 || _suddenDeathBlockManager.feverCombo[_suddenDeathBlockManager.feverCombo.Count - 1] != block)
        {
            // Only the first 11 entries count: feverTime is rebuilt from scratch over them. Per
            // entry: Y 0.10 s, R 0.26 s, G 0.48 s, B 0.80 s, anything else 1 s. For example, [Y,
            // R, B] gives 1.16 s.
            int max = _suddenDeathBlockManager.feverCombo.Count + count;

            if (max > 11)
            {
                max = 11;
            }

            feverTime = 0;

            for (int i = 0; i < count; i++)
            {
                _suddenDeathBlockManager.feverCombo.Add(block);
            }

            for (int i = 0; i < max; i++)
            {
                switch (_suddenDeathBlockManager.feverCombo[i])
                {
                    case Block.Y:
                        feverTime += 0.10f;
                        // Entry i colours slot max−1−i, so the oldest entry sits in the highest
                        // slot and the newest in slot 0. With [Y, R], Y goes to slot 1 and R to
                        // slot 0.
                        _feverGauge[max - 1 - i].DOColor(_manager.blockColors[0], beat);

                        break;
                    case Block.R:
                        feverTime += 0.26f;
                        _feverGauge[max - 1 - i].DOColor(_manager.blockColors[1], beat);

                        break;
                    case Block.G:
                        feverTime += 0.48f;
                        _feverGauge[max - 1 - i].DOColor(_manager.blockColors[2], beat);

                        break;
                    case Block.B:
                        feverTime += 0.80f;
                        _feverGauge[max - 1 - i].DOColor(_manager.blockColors[3], beat);

                        break;
                    default:
                        feverTime += 1f;
                        _feverGauge[max - 1 - i].DOColor(Color.magenta, beat);

                        break;
                }

                // Only the slots for loop indexes below count are faded in.
                if (i < count)
                {
                    _feverGauge[max - 1 - i].DOFade(1, beat);
                }
            }
        }
    }

    //피버조건 채움
    public void FeverCheck()
    {
        // Fever starts once the gauge holds feverCount (10) entries and the music is still
        // running. The 5 s base time is added to the time built up by FeverAdd; [Y, R, B] plus
        // padding would give at least 6.16 s.
        if (_suddenDeathBlockManager.feverCombo.Count >= feverCount && !musicEnd)
        {
            Debug.Log("FEVER!!");
            feverTime += feverBaseTime;
            StartCoroutine("FeverOn");
        }
    }

    //피버진입
    IEnumerator FeverOn()
    {
        // Fever sequence: start fever music, reset the floor, spin the backgrounds and start fever
        // block spawns. Then clear the gauge with fever=true, which keeps feverTime because the
        // waits below still read it.
        SoundManager.Instance.FeverPlay();
        _suddenDeathBlockManager.FloorChange(Block.NONE);
        feverMode = true;
        _fever.DOFade(1, 0.3f);
        _fever.transform.DOShakePosition(feverTime + (float)_itemManager.virgoFeverTimePlus, 10, 10, 90, false, false);
        _feverBackground[0].gameObject.SetActive(true);
        _feverBackground[1].gameObject.SetActive(true);
        _feverBackground[0].GetComponent<Image>().DOFade(1, 0.3f);
        _feverBackground[1].GetComponent<Image>().DOFade(1, 0.3f);
        StartCoroutine("FeverBackGround");
        _suddenDeathBlockManager.StartCoroutine("FeverBlockSpawn");
        FeverClear(true);
        // The run lasts feverTime + virgoFeverTimePlus. The last 3.3 s is a fade, but cleanup runs
        // 3 s into it. Example: 8 s total gives 4.7 s of play, then a 3.3 s fade, then cleanup at
        // 7.7 s.
        yield return new WaitForSeconds(feverTime + (float)_itemManager.virgoFeverTimePlus - 3.3f);
        SoundManager.Instance.feverAudio.DOFade(0, 3.3f).SetEase(Ease.Linear);
        _feverBackground[0].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(() => { _feverBackground[0].gameObject.SetActive(false); });
        _feverBackground[1].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(() => { _feverBackground[1].gameObject.SetActive(false); });
        yield return new WaitForSeconds(3);
        // Cleanup resets the fever state, stops both looping coroutines by name, snaps the block
        // set back to zero rotation and shows the gauge again.
        SoundManager.Instance.FeverStop();
        feverMode = false;
        feverTime = 0;
        feverCombo = 0;
        StopCoroutine("FeverBackGround");
        _suddenDeathBlockManager.StopCoroutine("FeverBlockSpawn");
        _fever.DOFade(0, 0.3f);
        _fever.transform.DOKill();
        _suddenDeathBlockManager.blockSet.DORotate(Vector3.zero, 0.3f, RotateMode.FastBeyond360);
        _feverGaugeTransform.gameObject.SetActive(true);
    }

    IEnumerator FeverBackGround()
    {
        // One frame per run: both backgrounds move up 1000 units per second, and one that reaches
        // y 1280 jumps 1280 below the other, so the pair tiles endlessly. The set also spins
        // 400°/s. The routine restarts itself each frame until feverMode is false or FeverOn stops
        // it.
        if (feverMode)
        {
            _feverBackground[0].localPosition += Vector3.up * 1000 * Time.deltaTime;
            _feverBackground[1].localPosition += Vector3.up * 1000 * Time.deltaTime;

            if (_feverBackground[0].localPosition.y >= 1280)
            {
                _feverBackground[0].localPosition = _feverBackground[1].localPosition + Vector3.down * 1280;
            }

            if (_feverBackground[1].localPosition.y >= 1280)
            {
                _feverBackground[1].localPosition = _feverBackground[0].localPosition + Vector3.down * 1280;
            }

            _suddenDeathBlockManager.blockSet.Rotate(Vector3.up * 400 * Time.deltaTime);
            yield return null;
            StartCoroutine("FeverBackGround");
        }
    }

    //피버게이지 초기화
    public void FeverClear(bool fever = false)
    {
        // Slots 1 and up fade to clear white. Slot 0 keeps its looping pulse from Start until
        // DOKill and turns gray. fever=true hides the whole gauge but keeps feverTime for FeverOn;
        // otherwise feverTime resets to 0.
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

        _suddenDeathBlockManager.feverCombo.Clear();
    }

    //체력 증가
    public void HpIncrease(int value)
    {
        // Healing is scaled by both item rates; 10 with aquarius 1.2 and pisces 1.0 heals 12. The
        // Slider clamps the result to its max.
        hpGage.value += value * ((float)_itemManager.aquariusHealingRate * (float)_itemManager.piscesHealingRate);
    }

    //체력 감소
    public void HpDecrease(int value)
    {
        // Damage is not scaled. The back bar in Update animates the loss, and the slider does not
        // go below its minimum.
        hpGage.value -= value;
    }

    //체력회복 아이템 사용
    public void HpPotion()
    {
        // Heals 30% of the current max (45 with the clover's 150), consumes the one-shot item and
        // disables the button for the rest of the run.
        hpGage.value += hpGage.maxValue * 0.3f;
        _itemManager.disposableItem[2] = false;
        hpPotion.interactable = false;
    }

    //게임 종료
    public void GameOver()
    {
        CRTManager.Instance.GameOverNoise();
        // Stops pending Invoke calls on this behaviour and kills every tween, including the HP
        // pulse and gauge loops, before the result tweens start. Setting musicEnd and gameOver
        // switches Update to result handling.
        CancelInvoke();
        musicEnd = true;
        gameOver = true;
        _suddenDeathSoundManager.GameOverBGM();
        DOTween.KillAll();

        if (!User.Instance.GetRemoveAD())
        {
            ADManager.Instance.ShowSimpleAD(0.5f);
        }

        StartCoroutine("Result");
    }

    //결과팝업
    public IEnumerator Result()
    {
        // Runs only when the popup is neither fading nor already shown, so a second GameOver call
        // cannot credit coins twice.
        if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha != 1)
        {
            resultComplete = false;
            resultPopup.DOFade(1, 0.3f);
            resultPopup.blocksRaycasts = true;

            yield return new WaitForSeconds(0.3f);

            StartCoroutine("ResultScoreSound");

            //보급상자 보상
            User.Instance.AddUserCoin(rewardCoin);

            //개인 최고기록 갱신
            if (User.Instance.GetUserSuddenDeathScore() < score)
            {
                User.Instance.SetUserSuddenDeathScore(score);

                //전체 최고기록 갱신
                User.Instance.SetUserTotalScore();

                //랭킹 반영
                ServerInterface_Secure.Instance.SetArcadeScore(3, score);
            }

            // The count-ups are staged one second apart: combo, then score, then coins. A tap in
            // Update sets resultComplete and stops the later stages from starting here.
            if (!resultComplete)
            {
                comboTween = DOTween
                .To(() => resultCombo, x => resultCombo = x, maxCombo, 1f)
                .SetEase(Ease.Linear)
                .OnUpdate(() =>
                {
                    resultMaxComboText.text = $"{StringManager.Instance.stringList["MaxCombo"][(int)AppInfomation.Instance.countryIndex]} {resultCombo}";
                });
            }

            yield return new WaitForSeconds(1f);

            if (!resultComplete)
            {
                scoreTween = DOTween
                .To(() => resultScore, x => resultScore = x, score, 1f)
                .SetEase(Ease.Linear)
                .OnUpdate(() =>
                {
                    resultScoreText.text = $"{StringManager.Instance.stringList["Score"][(int)AppInfomation.Instance.countryIndex]} {resultScore}";
                });
            }

            yield return new WaitForSeconds(1f);

            if (!resultComplete)
            {
                coinTween = DOTween
                .To(() => resultCoin, x => resultCoin = x, rewardCoin, 1f)
                .SetEase(Ease.Linear)
                .OnUpdate(() =>
                {
                    resultCoinText.text = $"{StringManager.Instance.stringList["Coin"][(int)AppInfomation.Instance.countryIndex]} {resultCoin}";
                })
                .OnComplete(() =>
                {
                    // The coin count-up finishing is the normal way the result screen unlocks its
                    // buttons.
                    resultComplete = true;
                });
            }
        }
    }

    IEnumerator ResultScoreSound()
    {
        // Ticks the score sound every 0.1 s, restarting itself while the result counts up, and
        // stops once resultComplete is set.
        _suddenDeathSoundManager.PlayScore();

        yield return new WaitForSeconds(0.1f);

        if (musicEnd && gameOver && !resultComplete)
        {
            StartCoroutine("ResultScoreSound");
        }
    }

    //광고 보고 획득
    public void ViewAds()
    {
        // Works only after the count-up has finished and with network access. Players with ads
        // removed get the bonus roll straight away.
        if (resultComplete && Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (!User.Instance.GetRemoveAD())
            {
                SoundManager.Instance.Click();

                // Both reward callbacks are passed, one for each ad result type. When no ad is
                // available, the empty-ad popup is shown.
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

    //보상형 광고 획득
    void GameOverResult(ShowResult result)
    {
        // Handle the result of the ad
        switch (result)
        {
            // Only a finished ad pays out; a skipped or failed one disables the ad button.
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
    /// Handler for the ad SDK's finished event: a completed view pays out, anything else disables
    /// the button. It removes itself from onAdFinishedEvent so it runs only once per ad.
    /// </summary>
    void GameOverResult(AdFinishedEventArgs result)
    {
        // Reward the user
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
        // Remove the listener 
        Vungle.onAdFinishedEvent -= GameOverResult;
    }

    public void AdsComplete()
    {
        // Weighted roll over [0, 100): 1.5× 20%, 2× 17.78%, 3× 15.55%, 4× 13.34%, 5× 11.11%, 6×
        // 8.89%, 7× 6.66%, 8× 4.45%, 9× 2.22%.
        ObscuredFloat random = UnityEngine.Random.Range(0, 100f);

        if (random < 20)
        {
            adsRewardCoinRate = 1.5f;
        }
        else if (random < 37.78f)
        {
            adsRewardCoinRate = 2;
        }
        else if (random < 53.33f)
        {
            adsRewardCoinRate = 3;
        }
        else if (random < 66.67f)
        {
            adsRewardCoinRate = 4;
        }
        else if (random < 77.78f)
        {
            adsRewardCoinRate = 5;
        }
        else if (random < 86.67f)
        {
            adsRewardCoinRate = 6;
        }
        else if (random < 93.33f)
        {
            adsRewardCoinRate = 7;
        }
        else if (random < 97.78f)
        {
            adsRewardCoinRate = 8;
        }
        else
        {
            adsRewardCoinRate = 9;
        }

        // Example: rewardCoin 40 at 1.5× rounds to a total of 60. Only 20 is added, because Result
        // already credited the base 40.
        int total = Mathf.RoundToInt(rewardCoin * adsRewardCoinRate);
        resultAdsText1.text = $"{rewardCoin} X {adsRewardCoinRate}";
        resultAdsText2.text = $"TOTAL {total}";
        resultAdsButton.gameObject.SetActive(false);
        resultAD.gameObject.SetActive(true);
        User.Instance.AddUserCoin(total - (int)rewardCoin);
    }

    public void AdsInComplete()
    {
        // Disabling the Button component stops further clicks, so a skipped or failed ad cannot be
        // retried from this screen.
        resultAdsButton.enabled = false;
    }

    public void Retry()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            // Leaving is allowed during play or after the result count-up, but not while it is
            // still counting.
            if ((musicEnd && gameOver && resultComplete) || !musicEnd)
            {
                if (feverMode)
                {
                    SoundManager.Instance.FeverStop();
                }

                // timeScale goes back to 1 first. Leaving from the pause popup would otherwise
                // keep time at 0, and the WaitForSeconds in the scene coroutine would never
                // finish.
                Time.timeScale = 1f;
                StartCoroutine("RetryCoroutine");
            }
        }
    }

    IEnumerator RetryCoroutine()
    {
        try
        {
            ScreenFade.Instance.FadeOutPanel();
        }
        catch { }

        yield return new WaitForSeconds(0.5f);
        // Scene changes go through the Loading scene, which reads loadingSceneName after the 0.5 s
        // fade-out.
        _manager.loadingSceneName = "06_SuddenDeathLobby";
        SceneManager.LoadScene("Loading");
    }

    //게임 정지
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

    //홈으로 돌아가기
    public void Home()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            if ((musicEnd && gameOver && resultComplete) || !musicEnd)
            {
                if (feverMode)
                {
                    SoundManager.Instance.FeverStop();
                }

                Time.timeScale = 1f;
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
        catch { }

        yield return new WaitForSeconds(0.5f);
        _manager.loadingSceneName = "05_ArcadeSelect";
        SceneManager.LoadScene("Loading");
    }

    //아이템창으로 돌아가기
    public void MyItem()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            // Unlike Retry and Home, this exit is open only after the result count-up has
            // finished.
            if (musicEnd && resultComplete)
            {
                if (feverMode)
                {
                    SoundManager.Instance.FeverStop();
                }

                Time.timeScale = 1f;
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
        catch { }

        yield return new WaitForSeconds(0.5f);
        _manager.loadingSceneName = "09_MyItem";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Flips the BGM setting, refreshes the label, applies it to audio and saves it with
    /// ObscuredPrefs. The click plays before the change.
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
    /// Same as BGM() for effects, except the click plays after AudioSetting.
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

    void bgmInit()
    {
        // The label is rebuilt from the cached original font size, so calling this again never
        // compounds the size change. On is shown in yellow rich text and Off in red.
        StringManager.Instance.FontChange(bgmText, bgmTextFontSize, 1.2f);

        if (SoundManager.Instance.soundBGM)
        {
            bgmText.text = $"{StringManager.Instance.stringList["Bgm"][(int)AppInfomation.Instance.countryIndex]} <color=yellow>{StringManager.Instance.stringList["On"][(int)AppInfomation.Instance.countryIndex]}</color>";
        }
        else
        {
            bgmText.text = $"{StringManager.Instance.stringList["Bgm"][(int)AppInfomation.Instance.countryIndex]} <color=red>{StringManager.Instance.stringList["Off"][(int)AppInfomation.Instance.countryIndex]}</color>";
        }
    }

    void fxInit()
    {
        StringManager.Instance.FontChange(fxText, fxTextFontSize, 1.2f);

        if (SoundManager.Instance.soundFX)
        {
            fxText.text = $"{StringManager.Instance.stringList["Sound"][(int)AppInfomation.Instance.countryIndex]} <color=yellow>{StringManager.Instance.stringList["On"][(int)AppInfomation.Instance.countryIndex]}</color>";
        }
        else
        {
            fxText.text = $"{StringManager.Instance.stringList["Sound"][(int)AppInfomation.Instance.countryIndex]} <color=red>{StringManager.Instance.stringList["Off"][(int)AppInfomation.Instance.countryIndex]}</color>";
        }
    }
}
