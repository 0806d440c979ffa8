/*
 * Runs a two-player match on one screen. Start scales the UI by screenRate, derives beat timing
 * from the chosen track's BPM, prepares each player's ban icons, one-use items and zodiac buffs,
 * and schedules four note pairs. Each frame Update drains both HP bars, sends every touch to the
 * board of the player who owns the hit block or screen half, and calls GameOver when HP runs out
 * outside fever. Public effect, fever, HP and ban methods take a user index, and per-player state
 * lives in two-element arrays indexed the same way. After the result count-up, Retry or Home fades
 * out to a lobby.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

// 2인 대전: 플레이어 1(user 0)은 아래, 플레이어 2(user 1)는 위. 플레이어별 값은 [user] 배열, UI는 배열 또는 1/2 접미사
public class VSManager : Singleton<VSManager>
{
    private Manager _manager;
    private ItemManager _itemManager;
    private VSBlockManager _vsBlockManager;

    // 일시정지
    public CanvasGroup pausePopup;
    public Transform pausePanel;

    // 결과
    public CanvasGroup resultPopup;
    public Transform resultPanel;
    public Text resultWinnerText;
    public Text[] resultScoreText;
    public Text[] resultCoinText;

    // 게임
    public Slider[] hpGage;
    public Image[] hpGageImage;
    public Slider[] hpGageBack;
    /// <summary>
    /// HP drained per second from each bar once playTime passes startDelay plus one beat.
    /// </summary>
    ObscuredFloat hpDecrease = 10;
    /// <summary>
    /// Set to 3 by the shield buff in PlayerInit, or to 0 without it.
    /// </summary>
    [NonSerialized] public ObscuredInt[] feverShieldCount = { 0, 0 };
    public Text[] scoreText;
    public Image[] _fever;
    public Transform[] _feverGaugeTransform;
    public Image[] _feverGauge1;
    public Image[] _feverGauge2;
    public Text[] _feverSizeRed;
    public Text[] _feverSizeYellow;
    public Image[] _combo;
    public Text[] _comboSizeRed;
    public Text[] _comboSizeYellow;
    public Text[] _missSizeRed;
    public Text[] _missSizeWhite;

    public Image[] movingNote;
    /// <summary>
    /// Start positions of the first two notes, read after screen scaling. ArriveNote returns every
    /// even-numbered note to the first position and every odd-numbered note to the second.
    /// </summary>
    Vector3[] notePosition = new Vector3[2];

    public Image[] blockImage1;
    public Image[] blockImage2;
    public Image[] banImage1;
    public Image[] banImage2;
    public Image[] selectItem1;
    public Image[] selectItem2;
    public Image[] warning1;
    public Image[] warning2;
    /// <summary>
    /// Indexed by (int)block - 1, so only Y, R, G and B have warning sprites.
    /// </summary>
    public Sprite[] warningSprite = new Sprite[4];
    public Text[] scorePlusRateText;
    public Text[] coinPlusRateText;
    public Transform[] hpUp;
    public Image[] feverShield1;
    public Image[] feverShield2;
    public Image feverShieldEffect1;
    public Image feverShieldEffect2;
    public Image feverShieldEffectIn1;
    public Image feverShieldEffectIn2;
    public Image[] itemEffect1;
    public Image[] itemEffect2;
    public Image[] itemInEffect1;
    public Image[] itemInEffect2;
    public Button[] hpPotion;
    public ParticleSystem[] floorParicle1;
    public ParticleSystem[] floorParicle2;

    Ray ray;
    RaycastHit hit;

    /// <summary>
    /// Recomputed every frame by PlusRate while neither player is out of HP.
    /// </summary>
    [NonSerialized] public ObscuredFloat[] totalScorePlusRate = { 1, 1 };
    [NonSerialized] public ObscuredFloat[] totalCoinPlusRate = { 1, 1 };

    ObscuredFloat playTime = 0;
    /// <summary>
    /// Start replaces this with 60 / BPM. At 120 BPM a beat is 0.5 s, beatDelay is 0.2 s and
    /// startDelay is 7.5 s.
    /// </summary>
    [NonSerialized] public ObscuredFloat beat = 60f / 115;
    [NonSerialized] public ObscuredFloat startDelay = 600f / 115;
    /// <summary>
    /// How long a note pair stays at the centre before ArriveNote hides it and resets it.
    /// </summary>
    ObscuredFloat beatDelay;
    /// <summary>
    /// Seconds per ban step. The first 3 s are the warning blink and the rest is the wait before
    /// the next step.
    /// </summary>
    public ObscuredFloat banChangeTime = 10;
    public Block[] appearBlock;
    /// <summary>
    /// RandomBan cycles through this in order for each player. A NONE entry is a step with no ban
    /// and gets no icon.
    /// </summary>
    public Block[] banOrder;
    [NonSerialized] public Block[] banBlock = { Block.NONE, Block.NONE };
    /// <summary>
    /// Stays -1 until a step has been shown, which means there is no earlier ban to restore.
    /// </summary>
    int[] banPrevIndex = { -1, -1 };
    /// <summary>
    /// BanInit overwrites this with the position of the NONE entry in banOrder, the last one if
    /// there are several. ShowBan uses it to map entries to icons.
    /// </summary>
    int banEmptyIndex = 5;
    int[] banIndex = { 0, 0 };
    ObscuredFloat[] banScoreRate = { 1, 1 };
    ObscuredFloat[] banCoinPlusRate = { 1, 1 };
    /// <summary>
    /// Indexed by (int)Block, so slot 0 means no ban and slots 1 to 4 are Y, R, G and B. Banning G
    /// gives 1.3.
    /// </summary>
    readonly ObscuredFloat[] banScoreRates = { 1, 1.1f, 1.3f, 1.5f, 1.7f };
    readonly ObscuredFloat[] banCoinPlusRates = { 1, 1.1f, 1.3f, 1.5f, 1.7f };
    /// <summary>
    /// Length of the fever list that makes FeverCheck start fever.
    /// </summary>
    ObscuredInt feverCount = 10;
    /// <summary>
    /// Seconds added to the combo-built feverTime when fever starts.
    /// </summary>
    ObscuredFloat feverBaseTime = 5;
    /// <summary>
    /// Sum of per-block bonuses rebuilt by FeverAdd. FeverOn reads it as the length of the fever.
    /// </summary>
    ObscuredFloat[] feverTime = { 0, 0 };
    [NonSerialized] public ObscuredBool[] feverMode = { false, false };
    [NonSerialized] public ObscuredInt[] feverCombo = { 0, 0 };
    [NonSerialized] public ObscuredInt[] score = { 0, 0 };
    [NonSerialized] public ObscuredInt[] rewardCoin = { 0, 0 };
    [NonSerialized] public ObscuredBool musicEnd = false;
    ObscuredBool gameOver = false;
    /// <summary>
    /// 0 is player 1, 1 is player 2 and -1 is a draw. Result reads it for the winner text.
    /// </summary>
    int winner = -1;
    /// <summary>
    /// Kept so a tap on the result screen can kill the count-up tweens and replace them.
    /// </summary>
    Tweener[] scoreTween = new Tweener[2];
    Tweener[] coinTween = new Tweener[2];
    /// <summary>
    /// Values shown while counting up. ScoreCount and CoinCount tween these toward score and
    /// rewardCoin.
    /// </summary>
    int[] resultScore = { 0, 0 };
    int[] resultCoin = { 0, 0 };
    ObscuredBool resultComplete = false;

    /// <summary>
    /// Per-player drag state. It is set when a touch begins on empty space and cleared when the
    /// same finger ends.
    /// </summary>
    bool[] emptyClick = { false, false };
    int[] emptyClickFinger = { 0, 0 };
    Vector3[] prevClickPos = new Vector3[2];

    /// <summary>
    /// Adds Manager or ItemManager to this object when no instance exists, then caches whatever
    /// Instance returns, before any Start runs.
    /// </summary>
    private void Awake()
    {
        if (Manager.Instance == null)
        {
            gameObject.AddComponent<Manager>();
        }

        if (ItemManager.Instance == null)
        {
            gameObject.AddComponent<ItemManager>();
        }

        _manager = Manager.Instance;
        _itemManager = ItemManager.Instance;
    }

    void Start()
    {
        CRTManager.Instance.BasicNoise();

        _vsBlockManager = VSBlockManager.Instance;

        // UI 위치 및 크기 세팅
        for (int i = 0; i < movingNote.Length; i++)
        {
            // Positions are scaled before notePosition reads them, so later resets return the
            // notes to the scaled start.
            movingNote[i].transform.localPosition *= _manager.screenRate;
            movingNote[i].transform.localScale *= _manager.screenRate;
        }

        notePosition[0] = movingNote[0].transform.localPosition;
        notePosition[1] = movingNote[1].transform.localPosition;

        pausePanel.localScale *= _manager.screenRate;
        resultPanel.localScale *= _manager.screenRate;

        // VS 로비에서 고른 곡 (SoundManager.selectedBGM)
        beat = 60f / SoundManager.Instance.GetBGMInfo().BPM;
        // beat is seconds per beat, beatDelay is 0.4 of a beat, and startDelay is 15 beats.
        beatDelay = beat * 0.4f;
        startDelay = beat * 15;

        for (int user = 0; user < 2; user++)
        {
            PlayerInit(user);
        }

        // A failing fade is swallowed so the rest of setup still runs.
        try
        {
            ScreenFade.Instance.FadeInPanel();
        }
        catch
        {

        }

        // 노트 생성
        InvokeRepeating("MoveNote1", 0, beat * 4);
        // Four note pairs repeat every 4 beats, started 0, 1, 2 and 3 beats apart, so one pair
        // launches on each beat and each pair travels for 2 beats.
        InvokeRepeating("MoveNote2", beat, beat * 4);
        InvokeRepeating("MoveNote3", beat * 2, beat * 4);
        InvokeRepeating("MoveNote4", beat * 3, beat * 4);
    }

    // 플레이어별 UI, 일회용 아이템, 선택 아이템 (VS 로비에서 고른 selectedItems / selectedItems2)
    void PlayerInit(int user)
    {
        // Each player's combo, fever, miss, gauge and potion UI is scaled by screenRate in place.
        _combo[user].transform.localPosition *= _manager.screenRate;
        _combo[user].transform.localScale *= _manager.screenRate;
        _comboSizeRed[user].transform.localPosition *= _manager.screenRate;
        _comboSizeRed[user].transform.localScale *= _manager.screenRate;

        _fever[user].transform.localPosition *= _manager.screenRate;
        _fever[user].transform.localScale *= _manager.screenRate;
        _feverSizeRed[user].transform.localPosition *= _manager.screenRate;
        _feverSizeRed[user].transform.localScale *= _manager.screenRate;

        _missSizeRed[user].transform.localPosition *= _manager.screenRate;
        _missSizeRed[user].transform.localScale *= _manager.screenRate;

        _feverGaugeTransform[user].localPosition *= _manager.screenRate;
        _feverGaugeTransform[user].localScale *= _manager.screenRate;

        hpPotion[user].transform.localScale *= _manager.screenRate;

        // Lays out this player's ban icons from banOrder before any ban step runs.
        BanInit(user);

        Image[] _feverGauge = user == 0 ? _feverGauge1 : _feverGauge2;
        // The first gauge slot pulses once per beat with no end, and FeverClear only recolours it.
        _feverGauge[0].transform.DOPunchScale(Vector3.one * 0.1f, beat, 1, 1).SetLoops(-1);

        // Each one-use flag is cleared as it is applied, so it affects only this match.
        ObscuredBool[] disposableItem = user == 0 ? _itemManager.disposableItem : _itemManager.disposableItem2;
        List<ItemInfo> selectedItems = user == 0 ? _itemManager.selectedItems : _itemManager.selectedItems2;
        Image[] feverShield = user == 0 ? feverShield1 : feverShield2;
        Image[] selectItem = user == 0 ? selectItem1 : selectItem2;

        Vector3 bufPosition = hpUp[user].localPosition;

        // HP 버프
        if (disposableItem[0])
        {
            disposableItem[0] = false;
            hpUp[user].gameObject.SetActive(true);

            // Max HP grows by half and both bars start full, so 100 becomes 150.
            float maxHp = hpGage[user].maxValue * 1.5f;

            hpGage[user].maxValue = maxHp;
            hpGage[user].value = maxHp;
            hpGageBack[user].maxValue = maxHp;
            hpGageBack[user].value = maxHp;
        }
        else
        {
            hpUp[user].gameObject.SetActive(false);
        }

        // 보호막 버프
        if (disposableItem[1])
        {
            disposableItem[1] = false;
            feverShieldCount[user] = 3;
            feverShield[0].gameObject.SetActive(true);
            feverShield[1].gameObject.SetActive(true);
            feverShield[2].gameObject.SetActive(true);

            // Without the HP buff icon, the three shields move into its slot, spaced 45 units
            // apart.
            if (!hpUp[user].gameObject.activeSelf)
            {
                feverShield[0].transform.localPosition = bufPosition;
                feverShield[1].transform.localPosition = bufPosition + Vector3.right * 45;
                feverShield[2].transform.localPosition = bufPosition + Vector3.right * 90;
            }
        }
        else
        {
            feverShieldCount[user] = 0;
            feverShield[0].gameObject.SetActive(false);
            feverShield[1].gameObject.SetActive(false);
            feverShield[2].gameObject.SetActive(false);
        }

        // HP 포션
        if (disposableItem[2])
        {
            disposableItem[2] = false;
            hpPotion[user].interactable = true;
        }
        else
        {
            hpPotion[user].interactable = false;
        }

        // 타우러스 버프
        if (selectedItems.Contains(_itemManager.GetItem(1)))
        {
            // Contains compares ItemInfo structs by value, field by field, so the buff applies
            // only when a selected entry equals what GetItem returns.
            _itemManager.Taurus(user);
        }

        // 버고 버프
        if (selectedItems.Contains(_itemManager.GetItem(5)))
        {
            _itemManager.Virgo(user);
        }

        // 피시스 버프
        if (selectedItems.Contains(_itemManager.GetItem(11)))
        {
            _itemManager.Pisces(user);
        }

        // Up to three selected items get an icon, and unused slots are hidden.
        for (int i = 0; i < 3; i++)
        {
            if (selectedItems.Count > i)
            {
                selectItem[i].gameObject.SetActive(true);
                selectItem[i].sprite = selectedItems[i].itemIcon;
            }
            else
            {
                selectItem[i].gameObject.SetActive(false);
            }
        }

        StringManager.Instance.FontChange(scoreText[user], scoreText[user].fontSize);
        StringManager.Instance.FontChange(resultScoreText[user], resultScoreText[user].fontSize);
        StringManager.Instance.FontChange(resultCoinText[user], resultCoinText[user].fontSize);

        scoreText[user].text = string.Format("{0}:0", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex]);
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // When the app is backgrounded mid-match and not already paused, the pause popup appears
        // at once with a zero-length fade, and time freezes in its completion callback.
        if (!musicEnd && pauseStatus && Time.timeScale == 1)
        {
            pausePopup.DOFade(1, 0).OnComplete(() =>
            {
                Time.timeScale = 0;
                SoundManager.Instance.BGMPause();
                if (feverMode[0] || feverMode[1])
                {
                    SoundManager.Instance.FeverPause();
                }
            });
            pausePopup.blocksRaycasts = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < 2; i++)
        {
            // The back bar trails a falling HP bar at 20 per second and snaps to it when HP rises.
            if (hpGage[i].value < hpGageBack[i].value)
            {
                hpGageBack[i].value -= 20 * Time.deltaTime;
            }
            else if (hpGage[i].value != hpGageBack[i].value)
            {
                hpGageBack[i].value = hpGage[i].value;
            }
        }

        if (musicEnd && gameOver)
        {
            // A tap while the totals count up, once the score count has begun, restarts both
            // counts over 0.1 s from their current values so they jump to the end.
            if (scoreTween[0] != null && !resultComplete)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    resultComplete = true;

                    for (int i = 0; i < 2; i++)
                    {
                        scoreTween[i].Kill(false);
                        scoreTween[i] = ScoreCount(i, 0.1f);
                        coinTween[i].Kill(false);
                        coinTween[i] = CoinCount(i, 0.1f);
                    }
                }
            }
        }
        else
        {
            // 두 플레이어가 동시에 터치하므로 손가락마다 처리 (에디터는 마우스)
            if (Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    TouchBoard(touch.fingerId, new Vector3(touch.position.x, touch.position.y, 0), touch.phase);
                }
            }
            else if (Input.GetMouseButtonDown(0))
            {
                // Mouse input uses finger id -1 and is read only when there are no touches.
                TouchBoard(-1, Input.mousePosition, TouchPhase.Began);
            }
            else if (Input.GetMouseButton(0))
            {
                TouchBoard(-1, Input.mousePosition, TouchPhase.Moved);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                TouchBoard(-1, Input.mousePosition, TouchPhase.Ended);
            }

            if (!musicEnd)
            {
                // playTime uses scaled time, so a pause at timeScale 0 also halts the lead-in and
                // the drain.
                playTime += Time.deltaTime;

                bool[] hpOut = { false, false };

                for (int i = 0; i < 2; i++)
                {
                    // A player at zero HP only loses when not in fever, so fever keeps them in the
                    // match.
                    if (hpGage[i].value > 0)
                    {
                        if (playTime > startDelay + beat)
                        {
                            hpGage[i].value -= hpDecrease * Time.deltaTime;

                            // HP 낮으면 Fade
                            if (!DOTween.IsTweening(hpGageImage[i]))
                            {
                                // The red yoyo flash starts below 30% of max. Once HP is back at
                                // or above 30%, the flash is killed and the colour reset.
                                if (hpGage[i].value < hpGage[i].maxValue * 0.3f)
                                {
                                    hpGageImage[i].DOColor(Color.red, beat * 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
                                }
                            }
                            else
                            {
                                if (hpGage[i].value >= hpGage[i].maxValue * 0.3f)
                                {
                                    hpGageImage[i].DOKill();
                                    hpGageImage[i].color = Color.white;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!feverMode[i])
                        {
                            hpOut[i] = true;
                        }
                    }
                }

                // Rates are refreshed only while nobody is out.
                if (!hpOut[0] && !hpOut[1])
                {
                    PlusRate();
                }
                else if (hpOut[0] && hpOut[1])
                {
                    // 같은 프레임에 둘 다 HP가 다하면 점수로 가린다
                    GameOver(score[0] > score[1] ? 0 : (score[1] > score[0] ? 1 : -1));
                }
                else
                {
                    // Exactly one player is out, so the other wins: player 1 out gives winner 1.
                    GameOver(hpOut[0] ? 1 : 0);
                }
            }
        }

        // Escape is ignored during a screen fade. It goes home only once the result popup is fully
        // shown and counting is done; during play it toggles pause.
        if (Input.GetKeyDown(KeyCode.Escape) && !ScreenFade.Instance.fade)
        {
            if (musicEnd)
            {
                if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha == 1 && resultComplete)
                {
                    StartCoroutine("HomeCoroutine");
                }
            }
            else
            {
                PausePopup();
            }
        }
    }

    /// <summary>
    /// Each player's total is the product of item rates and the current ban rate. For example, 1.1
    /// × 1.0 × 1.1 gives 1.21, shown as Score+21.00%, and a total of 1 or less clears the label.
    /// </summary>
    void PlusRate()
    {
        for (int i = 0; i < 2; i++)
        {
            if (i == 0)
            {
                totalScorePlusRate[i] = (_itemManager.taurusScoreRate * _itemManager.piscesScoreRate) * banScoreRate[i];
                totalCoinPlusRate[i] = (_itemManager.geminiCoinPlusRate * _itemManager.piscesCoinPlusRate) * banCoinPlusRate[i];

                // 코인은 기기 주인(플레이어 1)에게만 지급되므로 코인 2배도 플레이어 1만
                if (User.Instance.GetCoinDouble())
                {
                    totalCoinPlusRate[i] *= 2;
                }
            }
            else
            {
                // Player 2 uses the second set of ItemManager rates, and the bought coin doubling
                // is not applied to player 2.
                totalScorePlusRate[i] = (_itemManager.taurusScoreRate2 * _itemManager.piscesScoreRate2) * banScoreRate[i];
                totalCoinPlusRate[i] = (_itemManager.geminiCoinPlusRate2 * _itemManager.piscesCoinPlusRate2) * banCoinPlusRate[i];
            }

            if (totalScorePlusRate[i] > 1)
            {
                scorePlusRateText[i].text = string.Format("{0}+{1}%", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], ((totalScorePlusRate[i] - 1) * 100).ToString("0.00"));
            }
            else
            {
                scorePlusRateText[i].text = string.Empty;
            }

            if (totalCoinPlusRate[i] > 1)
            {
                coinPlusRateText[i].text = string.Format("{0}+{1}%", StringManager.Instance.stringList["Coin"][AppInfomation.Instance.countryIndex], ((totalCoinPlusRate[i] - 1) * 100).ToString("0.00"));
            }
            else
            {
                coinPlusRateText[i].text = string.Empty;
            }
        }
    }

    // 두 보드의 블록 이름이 같으므로 맞은 블록이 어느 blockSet 아래에 있는지로 플레이어를 정한다
    void TouchBoard(int fingerId, Vector3 position, TouchPhase phase)
    {
        // Only a touch's first frame can hit a block or start a drag. Later phases only rotate the
        // board or end a drag.
        if (phase == TouchPhase.Began)
        {
            // Touches that land on UI are ignored.
            if (_manager.IsPointerOverUIObject(new Vector2(position.x, position.y)))
            {
                return;
            }

            ray = Camera.main.ScreenPointToRay(position);

            if (Physics.Raycast(ray, out hit, 100))
            {
                int user = BoardUser(hit.transform);

                // Only single-colour blocks and items other than Scorpius go to InBlock for the
                // owning board. Any other hit just prints its tag.
                if (user != -1 && (hit.collider.tag.Equals("Y") || hit.collider.tag.Equals("R") || hit.collider.tag.Equals("G") || hit.collider.tag.Equals("B") || (hit.collider.tag.Contains("ITEM") && !hit.collider.tag.Contains("SCORPIUS"))))
                {
                    _vsBlockManager.InBlock(user, hit.transform.gameObject);
                }
                else
                {
                    print(hit.collider.tag);
                }
            }
            else
            {
                // 빈 곳: 화면 아래 절반은 플레이어 1, 위 절반은 플레이어 2 (VS 로비와 같음)
                int user = position.y <= Screen.height * 0.5f ? 0 : 1;

                // During fever the board spins by itself, so no drag starts.
                if (!feverMode[user])
                {
                    prevClickPos[user] = position;
                    emptyClickFinger[user] = fingerId;
                    emptyClick[user] = true;
                }
            }
        }
        else if (phase == TouchPhase.Moved || phase == TouchPhase.Stationary)
        {
            // A move rotates the board of whichever player's drag uses this finger.
            for (int user = 0; user < 2; user++)
            {
                if (emptyClick[user] && emptyClickFinger[user] == fingerId)
                {
                    BlockRotateSmooth(user, position);
                }
            }
        }
        else
        {
            // Ended or cancelled phases release any drag held by this finger.
            for (int user = 0; user < 2; user++)
            {
                if (emptyClickFinger[user] == fingerId)
                {
                    emptyClick[user] = false;
                }
            }
        }
    }

    /// <summary>
    /// Walks up from the hit transform through its parents. The first blockSet it meets decides the
    /// player, and -1 means the block is on neither board.
    /// </summary>
    int BoardUser(Transform target)
    {
        for (Transform t = target; t != null; t = t.parent)
        {
            if (t == _vsBlockManager.blockSet[0])
            {
                return 0;
            }

            if (t == _vsBlockManager.blockSet[1])
            {
                return 1;
            }
        }

        return -1;
    }

    /// <summary>
    /// Horizontal movement in pixels becomes degrees about Y, so moving from x 300 to 280 rotates
    /// the board by +20 degrees.
    /// </summary>
    void BlockRotateSmooth(int user, Vector3 curClickPos)
    {
        float distanceX = prevClickPos[user].x - curClickPos.x;

        _vsBlockManager.blockSet[user].Rotate(new Vector3(0, distanceX, 0));

        prevClickPos[user] = curClickPos;
    }

    /// <summary>
    /// Shows one icon per non-NONE ban entry, coloured by blockColors[(int)block - 1], and centres
    /// the icons 45 units apart. With an empty banOrder it colours four icons Y, R, G and B
    /// instead.
    /// </summary>
    void BanInit(int user)
    {
        Image[] blockImage = user == 0 ? blockImage1 : blockImage2;
        Image[] banImage = user == 0 ? banImage1 : banImage2;

        if (banOrder.Length > 0)
        {
            int visibleBanIndex = 0;

            for (int i = 0; i < banOrder.Length; i++)
            {
                if (banOrder[i] != Block.NONE)
                {
                    blockImage[visibleBanIndex].gameObject.SetActive(true);
                    blockImage[visibleBanIndex].color = _manager.blockColors[(int)banOrder[i] - 1];

                    visibleBanIndex++;
                }
                else
                {
                    banEmptyIndex = i;
                }
            }

            float _y = blockImage[0].transform.localPosition.y;

            // 금지 블록 수에 맞춰 45 간격으로 가운데 정렬
            for (int i = 0; i < visibleBanIndex; i++)
            {
                // With three icons the offsets are -45, 0 and 45, times screenRate.
                float _x = (i - (visibleBanIndex - 1) / 2f) * 45f * _manager.screenRate;

                blockImage[i].transform.localPosition = new Vector3(_x, _y, 0);
                blockImage[i].transform.localScale *= _manager.screenRate;

                banImage[i].transform.localPosition = new Vector3(_x, _y, 0);
                banImage[i].transform.localScale *= _manager.screenRate;
            }
        }
        else
        {
            blockImage[0].color = _manager.blockColors[0];
            blockImage[1].color = _manager.blockColors[1];
            blockImage[2].color = _manager.blockColors[2];
            blockImage[3].color = _manager.blockColors[3];
        }
    }

    /// <summary>
    /// Slides the first pair to x 0 over 2 beats and shows each note as its tween starts. When the
    /// second note's tween completes, ArriveNote starts for pair 0; the other three MoveNote
    /// methods do the same for pairs 1 to 3.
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
    /// Pair k is notes 2k and 2k+1. They are hidden and reset 2.4 beats after launch, before the
    /// pair's next launch 4 beats later.
    /// </summary>
    IEnumerator ArriveNote(int index)
    {
        yield return new WaitForSeconds(beatDelay);

        movingNote[index * 2].gameObject.SetActive(false);
        movingNote[index * 2 + 1].gameObject.SetActive(false);

        movingNote[index * 2].transform.localPosition = notePosition[0];
        movingNote[index * 2 + 1].transform.localPosition = notePosition[1];
    }

    // ItemManager(레오)가 이름으로 멈추고 다시 시작한다
    IEnumerator RandomBan1()
    {
        // Separate names let each player's loop be started and stopped by string on its own.
        return RandomBan(0);
    }

    IEnumerator RandomBan2()
    {
        return RandomBan(1);
    }

    /// <summary>
    /// Runs one ban step per call: warn for 3 s, apply the upcoming banOrder entry, advance the
    /// index with wraparound, wait out the rest of banChangeTime, then restart itself by name. The
    /// loop ends when banOrder is empty, which also resets the ban to none, or once the music has
    /// ended.
    /// </summary>
    IEnumerator RandomBan(int user)
    {
        Image[] warning = user == 0 ? warning1 : warning2;

        if (banOrder.Length == 0)
        {
            banBlock[user] = Block.NONE;
            banScoreRate[user] = banScoreRates[0];
            banCoinPlusRate[user] = banCoinPlusRates[0];
        }
        else if (banOrder.Length > 0 && !musicEnd)
        {
            // 다음 금지가 현재와 다를 때
            if (banBlock[user] != banOrder[banIndex[user]])
            {
                warning[0].color = _manager.colorA;
                warning[1].color = _manager.colorA;

                // A NONE step only sets colorA on the warnings, because the blink needs a sprite.
                // Five 0.6 s yoyo loops fill the 3 s wait.
                if (banOrder[banIndex[user]] != Block.NONE)
                {
                    warning[0].sprite = warningSprite[(int)banOrder[banIndex[user]] - 1];
                    warning[1].sprite = warningSprite[(int)banOrder[banIndex[user]] - 1];
                    warning[0].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                    warning[1].DOFade(1, 0.6f).SetEase(Ease.Linear).SetLoops(5, LoopType.Yoyo);
                }
            }

            yield return new WaitForSeconds(3);

            // 다음 금지가 현재와 다를 때
            if (banBlock[user] != banOrder[banIndex[user]])
            {
                warning[0].DOFade(0, 1.0f).SetEase(Ease.Linear);
                warning[1].DOFade(0, 1.0f).SetEase(Ease.Linear);

                // ShowBan runs before the index moves, so banIndex still points to the new ban and
                // banPrevIndex to the one being replaced.
                banBlock[user] = banOrder[banIndex[user]];
                ShowBan(user);
            }

            // 이전 인덱스 저장
            banPrevIndex[user] = banIndex[user];

            banIndex[user]++;

            if (banIndex[user] >= banOrder.Length)
            {
                banIndex[user] = 0;
            }

            // With the default 10 s this waits 7 s, so each step lasts banChangeTime in total.
            yield return new WaitForSeconds(banChangeTime - 3);

            StartCoroutine(user == 0 ? "RandomBan1" : "RandomBan2");
        }
    }

    /// <summary>
    /// Icons exist only for non-NONE entries, so entries after the NONE slot shift down by one. For
    /// {Y, R, NONE, G}, G at entry 3 uses icon 2.
    /// </summary>
    void ShowBan(int user)
    {
        Image[] banImage = user == 0 ? banImage1 : banImage2;

        int bufIndex = banIndex[user];
        if (banIndex[user] > banEmptyIndex)
        {
            bufIndex = banIndex[user] - 1;
        }

        for (int i = 0; i < banImage.Length; i++)
        {
            banImage[i].gameObject.SetActive(false);
        }

        // 이전 금지 블록 복구
        if (banPrevIndex[user] >= 0)
        {
            BanMaterial(user, banOrder[banPrevIndex[user]], false);
        }

        // Rates are looked up in the tables by block value, and a NONE step resets both to 1.
        if (banOrder[banIndex[user]] != Block.NONE)
        {
            banScoreRate[user] = banScoreRates[(int)banOrder[banIndex[user]]];
            banCoinPlusRate[user] = banCoinPlusRates[(int)banOrder[banIndex[user]]];
            BanMaterial(user, banOrder[banIndex[user]], true);
            banImage[bufIndex].gameObject.SetActive(true);
        }
        else
        {
            banScoreRate[user] = banScoreRates[0];
            banCoinPlusRate[user] = banCoinPlusRates[0];
        }
    }

    /// <summary>
    /// Swaps every block of one colour on this player's board between normal and ban materials, and
    /// ignores other block types. Inner materials of selected blocks are left unchanged.
    /// </summary>
    void BanMaterial(int user, Block block, bool ban)
    {
        List<BlockComponents> blockLists;

        switch (block)
        {
            case Block.Y:
                blockLists = _vsBlockManager.yBlockLists[user];
                break;

            case Block.R:
                blockLists = _vsBlockManager.rBlockLists[user];
                break;

            case Block.G:
                blockLists = _vsBlockManager.gBlockLists[user];
                break;

            case Block.B:
                blockLists = _vsBlockManager.bBlockLists[user];
                break;

            default:
                return;
        }

        int index = (int)block - 1;

        for (int i = 0; i < blockLists.Count; i++)
        {
            blockLists[i].blockRenderer.material = ban ? _vsBlockManager.blockMaterialBan[index] : _vsBlockManager.blockMaterial[index];

            if (!blockLists[i].selected)
            {
                blockLists[i].blockChildRenderer.material = ban ? _vsBlockManager.blockMaterialInBan[index] : _vsBlockManager.blockMaterialIn[index];
            }
        }
    }

    /// <summary>
    /// Hides this player's ban icons and restores the materials of the last shown ban. banBlock and
    /// the ban rates are left unchanged.
    /// </summary>
    public void ClearBan(int user)
    {
        Image[] banImage = user == 0 ? banImage1 : banImage2;

        for (int i = 0; i < banImage.Length; i++)
        {
            banImage[i].gameObject.SetActive(false);
        }

        if (banPrevIndex[user] >= 0)
        {
            BanMaterial(user, banOrder[banPrevIndex[user]], false);
        }
    }

    /// <summary>
    /// Kills running tweens, resets the texts to hidden and sets the X count from VSBlockManager's
    /// combo list. The effect then grows and fades in over 0.8 s, snaps to zero and fades out over
    /// another 0.8 s.
    /// </summary>
    public void ComboEffect(int user)
    {
        float duaraion = 0.8f;
        int bufCombo = _vsBlockManager.combo[user].Count;

        Image _combo = this._combo[user];
        Text _comboSizeRed = this._comboSizeRed[user];
        Text _comboSizeYellow = this._comboSizeYellow[user];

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
    }

    public void FeverEffect(int user)
    {
        // Uses this class's feverCombo count, not the length of the fever list.
        PopText(_feverSizeRed[user], _feverSizeYellow[user], "X" + feverCombo[user]);
    }

    public void MissEffect(int user)
    {
        PopText(_missSizeRed[user], _missSizeWhite[user], "MISS");
    }

    public void IncorrectEffect(int user)
    {
        PopText(_missSizeRed[user], _missSizeWhite[user], "INCORRECT");
    }

    /// <summary>
    /// Follows the same kill, reset and pop pattern as ComboEffect on a red text and a companion
    /// text, with 0.3 s steps.
    /// </summary>
    void PopText(Text sizeRed, Text sizeOther, string text)
    {
        float duaraion = 0.3f;

        sizeRed.transform.DOKill();
        sizeRed.DOKill();
        sizeOther.DOKill();

        sizeRed.transform.DOScale(Vector3.zero, 0);
        sizeRed.DOFade(0, 0);
        sizeOther.DOFade(0, 0);

        sizeRed.text = text;
        sizeOther.text = text;

        sizeRed.transform.DOScale(Vector3.one, duaraion).OnComplete(() =>
        {
            sizeRed.transform.DOScale(Vector3.zero, 0);
        });

        sizeRed.DOFade(1, duaraion).OnComplete(() =>
        {
            sizeRed.DOFade(0, duaraion);
        });

        sizeOther.DOFade(1, duaraion).OnComplete(() =>
        {
            sizeOther.DOFade(0, duaraion);
        });
    }

    /// <summary>
    /// Single-colour blocks tint every note at once. For any block, the notes then fade back to
    /// white over 0.5 s.
    /// </summary>
    public void ChangeMovingNoteColor(Block block)
    {
        for (int i = 0; i < movingNote.Length; i++)
        {
            movingNote[i].DOKill();

            if (block == Block.Y || block == Block.R || block == Block.G || block == Block.B)
            {
                movingNote[i].color = _manager.blockColors[(int)block - 1];
            }

            movingNote[i].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
        }
    }

    /// <summary>
    /// The block is added only if it differs from the last entry, so repeats of one colour don't
    /// grow the combo.
    /// </summary>
    public void FeverAdd(int user, Block block, int count = 1)
    {
        List<Block> feverComboList = _vsBlockManager.feverCombo[user];
        Image[] _feverGauge = user == 0 ? _feverGauge1 : _feverGauge2;

        if ((feverComboList.Count == 0) || (feverComboList[feverComboList.Count - 1] != block))
        {
            // Only the first 11 entries are shown and timed. Any more stay in the list but are not
            // used here.
            int bufFeverCombo = feverComboList.Count + count;

            if (bufFeverCombo > 11)
            {
                bufFeverCombo = 11;
            }

            // feverTime is rebuilt from scratch: Y adds 0.1 s, R 0.26 s, G 0.48 s, B 0.8 s and
            // anything else 1 s. So [R, G] gives 0.74 s.
            feverTime[user] = 0;
            for (int i = 0; i < count; i++)
            {
                feverComboList.Add(block);
            }

            // Entry i goes to slot n - 1 - i, so the newest entry sits in slot 0 and older colours
            // move up on each add. The first count entries fade their slots in.
            for (int i = 0; i < bufFeverCombo; i++)
            {
                Block bufBlock = feverComboList[i];

                switch (bufBlock)
                {
                    case Block.Y:
                        feverTime[user] += 0.1f;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(_manager.blockColors[0], beat);
                        break;

                    case Block.R:
                        feverTime[user] += 0.26f;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(_manager.blockColors[1], beat);
                        break;

                    case Block.G:
                        feverTime[user] += 0.48f;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(_manager.blockColors[2], beat);
                        break;

                    case Block.B:
                        feverTime[user] += 0.8f;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(_manager.blockColors[3], beat);
                        break;

                    default:
                        feverTime[user] += 1;
                        _feverGauge[bufFeverCombo - 1 - i].DOColor(Color.magenta, beat);
                        break;
                }

                if (i < count)
                {
                    _feverGauge[bufFeverCombo - 1 - i].DOFade(1, beat);
                }
            }
        }
    }

    public void FeverCheck(int user)
    {
        // Fever starts when the list reaches feverCount. Ten alternating R and G give 3.7 s, and
        // the 5 s base makes 8.7 s before Virgo's bonus.
        if (_vsBlockManager.feverCombo[user].Count >= feverCount && !musicEnd)
        {
            print("FEVER!!");
            feverTime[user] += feverBaseTime;
            StartCoroutine(FeverOn(user));
        }
    }

    IEnumerator FeverOn(int user)
    {
        // Virgo's per-player bonus is added to the combo-built time.
        float bufFeverTime = feverTime[user] + (user == 0 ? _itemManager.virgoFeverTimePlus : _itemManager.virgoFeverTimePlus2);

        // 피버 음악은 하나: 상대가 피버가 아닐 때만 새로 튼다
        if (!feverMode[1 - user])
        {
            SoundManager.Instance.FeverPlay();
        }
        else
        {
            // When the opponent already has fever, its music fade-out is cancelled and the volume
            // restored.
            SoundManager.Instance.feverAudio.DOKill();
            SoundManager.Instance.feverAudio.DOFade(1, 0.3f);
        }

        _vsBlockManager.FloorChange(Block.NONE, user);
        feverMode[user] = true;
        _fever[user].DOFade(1, 0.3f);
        _fever[user].transform.DOShakePosition(bufFeverTime, 10, 10);

        StartCoroutine(FeverBackGround(user));
        _vsBlockManager.StartCoroutine(user == 0 ? "FeverBlockSpawn1" : "FeverBlockSpawn2");

        // Clears and hides the gauge but keeps feverTime, which has already been read into
        // bufFeverTime.
        FeverClear(user, true);

        // The music fades over the last 3.3 s unless the opponent is still in fever. Fever itself
        // ends 0.3 s before bufFeverTime.
        yield return new WaitForSeconds(bufFeverTime - 3.3f);
        if (!feverMode[1 - user])
        {
            SoundManager.Instance.feverAudio.DOFade(0, 3.3f).SetEase(Ease.Linear);
        }

        yield return new WaitForSeconds(3f);

        // Fever ends here: flags reset, the music stops only if the opponent isn't in fever,
        // spawning stops, the board turns back to zero and the gauge reappears.
        feverMode[user] = false;
        feverTime[user] = 0;
        feverCombo[user] = 0;

        if (!feverMode[1 - user])
        {
            SoundManager.Instance.FeverStop();
        }

        _vsBlockManager.StopCoroutine(user == 0 ? "FeverBlockSpawn1" : "FeverBlockSpawn2");

        _fever[user].DOFade(0, 0.3f);
        _fever[user].transform.DOKill();
        _vsBlockManager.blockSet[user].DORotate(Vector3.zero, 0.3f, RotateMode.FastBeyond360);

        _feverGaugeTransform[user].gameObject.SetActive(true);
    }

    /// <summary>
    /// Spins the board 400 degrees per second about Y each frame until feverMode ends.
    /// </summary>
    IEnumerator FeverBackGround(int user)
    {
        while (feverMode[user])
        {
            _vsBlockManager.blockSet[user].Rotate(Vector3.up * 400 * Time.deltaTime);

            yield return null;
        }
    }

    /// <summary>
    /// Slots from 1 upward fade out to white, while slot 0 stays and turns gray. fever = true hides
    /// the gauge and keeps feverTime; false zeroes it.
    /// </summary>
    public void FeverClear(int user, bool fever = false)
    {
        Image[] _feverGauge = user == 0 ? _feverGauge1 : _feverGauge2;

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
            _feverGaugeTransform[user].gameObject.SetActive(false);
        }
        else
        {
            feverTime[user] = 0;
        }

        _vsBlockManager.feverCombo[user].Clear();
    }

    /// <summary>
    /// Healing is scaled by the Aquarius and Pisces rates, so 10 with rates 1.2 and 1.0 adds 12.
    /// The slider clamps at maxValue.
    /// </summary>
    public void HpIncrease(int user, int value)
    {
        if (user == 0)
        {
            hpGage[user].value += value * (_itemManager.aquariusHealingRate * _itemManager.piscesHealingRate);
        }
        else
        {
            hpGage[user].value += value * (_itemManager.aquariusHealingRate2 * _itemManager.piscesHealingRate2);
        }
    }

    /// <summary>
    /// Damage gets no multiplier, and the slider stops at its minimum.
    /// </summary>
    public void HpDecrease(int user, int value)
    {
        hpGage[user].value -= value;
    }

    /// <summary>
    /// Restores 30% of max HP (45 of 150) and disables the button. It is ignored after the match
    /// has ended.
    /// </summary>
    public void HpPotion(int user)
    {
        if (!musicEnd)
        {
            hpGage[user].value += hpGage[user].maxValue * 0.3f;
            hpPotion[user].interactable = false;
        }
    }

    // winner: 0 플레이어 1, 1 플레이어 2, -1 무승부
    void GameOver(int winner)
    {
        // Stops note scheduling, records the result and kills every tween without completing it.
        // It then stops the fever and stage music, shows an ad unless ads were removed, and starts
        // Result by name.
        CRTManager.Instance.GameOverNoise();

        CancelInvoke();
        musicEnd = true;
        gameOver = true;
        this.winner = winner;
        DOTween.KillAll(false);

        if (feverMode[0] || feverMode[1])
        {
            SoundManager.Instance.FeverStop();
        }
        SoundManager.Instance.BGMStop();

        if (!User.Instance.GetRemoveAD())
        {
            ADManager.Instance.ShowSimpleAD();
        }

        StartCoroutine("Result");
    }

    IEnumerator Result()
    {
        // Runs only when the popup is neither fading nor already shown.
        if (!DOTween.IsTweening(resultPopup) && resultPopup.alpha != 1)
        {
            resultComplete = false;

            if (winner == -1)
            {
                resultWinnerText.text = "DRAW";
            }
            else
            {
                resultWinnerText.text = string.Format("PLAYER {0} WIN", winner + 1);
            }

            resultPopup.DOFade(1, 0.3f);
            resultPopup.blocksRaycasts = true;

            yield return new WaitForSeconds(0.3f);

            // VS 점수는 저장하지 않는다. 코인은 기기 주인(플레이어 1)의 것만 지급
            User.Instance.AddUserCoin(rewardCoin[0]);

            // A tap-to-skip in Update sets resultComplete, which skips these normal-speed counts.
            if (!resultComplete)
            {
                scoreTween[0] = ScoreCount(0, 1f);
                scoreTween[1] = ScoreCount(1, 1f);
            }

            yield return new WaitForSeconds(1f);

            if (!resultComplete)
            {
                coinTween[0] = CoinCount(0, 1f);
                // When the last coin count finishes, the result is marked complete, which enables
                // Escape, Retry and Home.
                coinTween[1] = CoinCount(1, 1f).OnComplete(() =>
                {
                    resultComplete = true;
                });
            }
        }
    }

    Tweener ScoreCount(int user, float duration)
    {
        // Counts from the value currently shown, so a restarted tween continues from where the
        // last one stopped.
        return DOTween.To(() => resultScore[user], x => resultScore[user] = x, (int)score[user], duration).SetEase(Ease.Linear).OnUpdate(() =>
        {
            resultScoreText[user].text = string.Format("{0} {1}", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], resultScore[user]);
        });
    }

    Tweener CoinCount(int user, float duration)
    {
        return DOTween.To(() => resultCoin[user], x => resultCoin[user] = x, (int)rewardCoin[user], duration).SetEase(Ease.Linear).OnUpdate(() =>
        {
            resultCoinText[user].text = string.Format("{0} {1}", StringManager.Instance.stringList["Coin"][AppInfomation.Instance.countryIndex], resultCoin[user]);
        });
    }

    public void Retry()
    {
        // Ignored while the screen fades, and allowed during play or after the results finish.
        // timeScale is reset first because the coroutine's WaitForSeconds uses scaled time and
        // would never end while paused.
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            if ((musicEnd && gameOver && resultComplete) || (!musicEnd))
            {
                if (feverMode[0] || feverMode[1])
                {
                    SoundManager.Instance.FeverStop();
                }

                Time.timeScale = 1;
                StartCoroutine("RetryCoroutine");
            }
        }
    }

    IEnumerator RetryCoroutine()
    {
        // Fades out, waits 0.5 s, then loads the Loading scene with the VS lobby set as its
        // target.
        try
        {
            ScreenFade.Instance.FadeOutPanel();
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        _manager.loadingSceneName = "07_VSLobby";

        SceneManager.LoadScene("Loading");
    }

    public void Pause()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            PausePopup();
        }
    }

    void PausePopup()
    {
        // Pausing fades in at normal speed and freezes time only when the fade completes, since
        // the fade runs on scaled time. Resuming restores timeScale before fading out for the same
        // reason. Both branches call BGMPause, and FeverPause when either player is in fever.
        if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 1)
        {
            pausePopup.DOFade(1, 0.3f).OnComplete(() =>
            {
                Time.timeScale = 0;
                SoundManager.Instance.BGMPause();
                if (feverMode[0] || feverMode[1])
                {
                    SoundManager.Instance.FeverPause();
                }
            });
            // Raycasts are blocked as soon as the popup opens, but released only after the
            // fade-out.
            pausePopup.blocksRaycasts = true;
        }
        else if (!DOTween.IsTweening(pausePopup) && pausePopup.alpha != 0)
        {
            Time.timeScale = 1;
            SoundManager.Instance.BGMPause();
            if (feverMode[0] || feverMode[1])
            {
                SoundManager.Instance.FeverPause();
            }
            pausePopup.DOFade(0, 0.3f).OnComplete(() =>
            {
                pausePopup.blocksRaycasts = false;
            });
        }
    }

    public void Home()
    {
        // Uses the same fade and match-state checks as Retry, but goes to the main lobby.
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();

            if ((musicEnd && gameOver && resultComplete) || (!musicEnd))
            {
                if (feverMode[0] || feverMode[1])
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
        // Fades out, waits 0.5 s, then loads the Loading scene with the main lobby set as its
        // target.
        try
        {
            ScreenFade.Instance.FadeOutPanel();
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        _manager.loadingSceneName = "02_Lobby";

        SceneManager.LoadScene("Loading");
    }
}
