/*
 * Runs the intro ("press to start") screen and the lobby in one scene, switching between them
 * through the shared Manager.insertCoin flag. Awake scales every layout transform by
 * Manager.screenRate. It then builds either the intro (random cube colour, blinking prompt,
 * shaking titles) or, when insertCoin is already set, the lobby with BGM and a possible review
 * prompt. Update turns the first logged-in tap into a coin insert that leads to the tutorial or
 * the GoToLobby coroutine. Each navigation button checks ScreenFade.fade, plays a click, fades out
 * and loads another scene, and the reveiw index links the review prompt to its saved "ReviewN"
 * keys.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;

/// <summary>
/// 로비의 전반적인 처리
/// </summary>
public class LobbyManager : Singleton<LobbyManager>
{
    /// <summary>
    /// Cached in Awake; if no Manager exists yet, one is added to this GameObject first, so every
    /// later method can use it without a null check.
    /// </summary>
    private Manager _manager;         // 매니저

    public GameObject introCanvas;    // 인트로 캔버스 (PRESS BUTTON TO START 전)

    public GameObject lobbyCanvas;    // 로비 캔버스 (PRESS BUTTON TO START 후)

    public Transform[] introTitle1;   // 타이틀1 (인트로)
    public Transform[] introTitle2;   // 타이틀2 (인트로)

    public Transform[] lobbyTitle1;   // 타이틀1 (로비)
    public Transform[] lobbyTitle2;   // 타이틀2 (로비)

    public Text pressText;            // 화면 누르라는 문구
    public Text copyrightText;        // 카피라이트 텍스트
    public Text creditText;           // 크레딧 텍스트
    public Text versionText;          // 버전 텍스트

    public Transform coinImage;       // 코인 이미지
    public Text userCoinText;         // 유저의 코인 텍스트
    public Text userMaxStageText;     // 유저의 최고 지역, 최고 별자리 진행 정보 텍스트

    /// <summary>
    /// Not serialized, so any inspector value is discarded; Start fills it from
    /// userMaxStageText.fontSize before FontChange runs, keeping the original size as the base
    /// value.
    /// </summary>
    [NonSerialized]
    public int userMaxStageTextFontSize;  // 텍스트 최대크기

    public Transform buttons;         // 각 버튼들

    public GameObject logInButton;    // 로그인 버튼
    public GameObject androidAchievmentButton;   // 안드로이드 업적 버튼
    public GameObject iosAchievmentButton;   // IOS 업적버튼

    public GameObject reviewPopup;  // 게임을 구매한 것에 대한 평가팝업

    public GameObject exitCheckPopup;   // 종료 확인 팝업

    /// <summary>
    /// Set to 1, 2 or 3 in Awake when a review prompt is chosen. GoToReview and OpenReview build
    /// the key "Review" + reveiw from it, so it stays 0 (key "Review0") if the popup is opened
    /// without Awake choosing a tier.
    /// </summary>
    private int reveiw;   // 평가팝업을 위한 함수

    // 인트로 선 색상
    private readonly Color[] boxColor = new[] {new Color(1f, 0f, 0f), new Color(0.97f, 0.415f, 0f), new Color(0.972f, 0.835f, 0f), new Color(0.807f, 1f, 0f),
                                                new Color(0.212f, 0.968f, 0f), new Color(0f, 1f, 0.678f), new Color(0f, 0.859f, 1f), new Color(0f, 0.525f, 1f),
                                                new Color(0f, 0.2f, 1f), new Color(0.39f, 0f, 0.98f), new Color(0.603f, 0.027f, 1f), new Color(1f, 0f, 0.678f)};

    // [_Start]--------------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// 객체 생성시 처리
    /// </summary>
    void Awake()
    {
        // 매니저 생성
        if (Manager.Instance == null)
            gameObject.AddComponent<Manager>();
        // Read back after the possible AddComponent so the field and Manager.Instance refer to the
        // same object for the rest of the scene.
        _manager = Manager.Instance;

        // 비율 설정
        pressText.transform.localPosition *= _manager.screenRate;
        // Each transform is multiplied exactly once per scene load, since Awake runs once per load
        // on the scene's authored values. For example, screenRate 1.2 turns localPosition (0, 100)
        // into (0, 120) and scale 1 into 1.2. The credit, version, button, coin and stage texts
        // get only their scale changed, not their position.
        pressText.transform.localScale *= _manager.screenRate;
        copyrightText.transform.localPosition *= _manager.screenRate;
        copyrightText.transform.localScale *= _manager.screenRate;
        creditText.transform.localScale *= _manager.screenRate;
        versionText.transform.localScale *= _manager.screenRate;
        introTitle1[0].localPosition *= _manager.screenRate;
        introTitle1[0].localScale *= _manager.screenRate;
        introTitle1[1].localPosition *= _manager.screenRate;
        introTitle1[1].localScale *= _manager.screenRate;
        introTitle1[2].localPosition *= _manager.screenRate;
        introTitle1[2].localScale *= _manager.screenRate;
        introTitle1[3].localPosition *= _manager.screenRate;
        introTitle1[3].localScale *= _manager.screenRate;
        introTitle2[0].localPosition *= _manager.screenRate;
        introTitle2[0].localScale *= _manager.screenRate;
        introTitle2[1].localPosition *= _manager.screenRate;
        introTitle2[1].localScale *= _manager.screenRate;
        introTitle2[2].localPosition *= _manager.screenRate;
        introTitle2[2].localScale *= _manager.screenRate;
        introTitle2[3].localPosition *= _manager.screenRate;
        introTitle2[3].localScale *= _manager.screenRate;
        lobbyTitle1[0].localPosition *= _manager.screenRate;
        lobbyTitle1[0].localScale *= _manager.screenRate;
        lobbyTitle1[1].localPosition *= _manager.screenRate;
        lobbyTitle1[1].localScale *= _manager.screenRate;
        lobbyTitle1[2].localPosition *= _manager.screenRate;
        lobbyTitle1[2].localScale *= _manager.screenRate;
        lobbyTitle1[3].localPosition *= _manager.screenRate;
        lobbyTitle1[3].localScale *= _manager.screenRate;
        lobbyTitle2[0].localPosition *= _manager.screenRate;
        lobbyTitle2[0].localScale *= _manager.screenRate;
        lobbyTitle2[1].localPosition *= _manager.screenRate;
        lobbyTitle2[1].localScale *= _manager.screenRate;
        lobbyTitle2[2].localPosition *= _manager.screenRate;
        lobbyTitle2[2].localScale *= _manager.screenRate;
        lobbyTitle2[3].localPosition *= _manager.screenRate;
        lobbyTitle2[3].localScale *= _manager.screenRate;
        buttons.localPosition *= _manager.screenRate;
        buttons.localScale *= _manager.screenRate;
        logInButton.transform.localScale *= _manager.screenRate;
        androidAchievmentButton.transform.localScale *= _manager.screenRate;
        iosAchievmentButton.transform.localScale *= _manager.screenRate;
        exitCheckPopup.transform.localPosition *= _manager.screenRate;
        exitCheckPopup.transform.localScale *= _manager.screenRate;
        coinImage.localScale *= Manager.Instance.screenRate;
        userCoinText.transform.localScale *= _manager.screenRate;
        userMaxStageText.transform.localScale *= _manager.screenRate;

        // 인트로 초기화
        if (!_manager.insertCoin)
        {
            // 화면 페이드 아웃
            try
            {
                // Any exception from ScreenFade is swallowed by the empty catch, so the intro
                // still builds if the fade object is unavailable.
                ScreenFade.Instance.cube.gameObject.SetActive(true);
                // The int overload of Random.Range excludes the upper bound, so with 12 colours
                // the index is 0 to 11.
                var colorIndex = UnityEngine.Random.Range(0, boxColor.Length);
                ScreenFade.Instance.cube.GetComponent<MeshRenderer>().material.SetColor("_Color", boxColor[colorIndex]);
                ScreenFade.Instance.FadeInPanel(0.5f);
            }
            catch
            {
            }

            // PRESS BUTTON TO START 페이드인
            pressText.DOFade(1f, 1f).SetLoops(-1, LoopType.Yoyo);

            // 인트로 타이틀들 흔들기
            introTitle1[1].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            // Only elements 1 to 3 of each title shake; element 0 is scaled but stays still. Each
            // shake lasts 3.28125 s with strength 8, vibrato 3 and randomness 180, with snapping
            // and fade-out, and restarts forever.
            introTitle1[2].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            introTitle1[3].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            introTitle2[1].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            introTitle2[2].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            introTitle2[3].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);

        }
        // 로비 초기화
        else
        {
            // 로비 UI 표시 / 로고 UI 비표시
            introCanvas.SetActive(false);
            // This branch runs when insertCoin was already set earlier in the session, for example
            // on returning from another scene, so the intro is skipped and the lobby shows at
            // once.
            lobbyCanvas.SetActive(true);

            pressText.gameObject.SetActive(false);

            // 로비 BGM 재생
            LobbySoundManager.Instance.PlayBGM();

            // 화면 Fade In
            try
            {
                ScreenFade.Instance.FadeIn(0.7f);
                ScreenFade.Instance.FadeInPanel(0.5f);
            }
            catch
            {
            }

            // 평가 팝업
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                // The review tiers depend on stage progress equal to exactly 1f and on the saved
                // "ReviewN" keys. GoToReview stores true and OpenReview's close stores false, so a
                // later tier appears only if the previous prompt was dismissed rather than
                // followed. Example: stages 0 and 5 cleared with Review1 saved as false gives
                // reveiw = 2. Closing with Escape in Update writes no key, so the same tier shows
                // again on the next lobby load.
                if (User.Instance.GetStageProgress(0) == 1f && !ObscuredPrefs.HasKey("Review1"))
                {
                    reveiw = 1;
                    OpenReview();
                }
                else if (User.Instance.GetStageProgress(5) == 1f && !ObscuredPrefs.HasKey("Review2") && !ObscuredPrefs.GetBool("Review1"))
                {
                    reveiw = 2;
                    OpenReview();
                }
                else if (User.Instance.GetStageProgress(11) == 1f && !ObscuredPrefs.HasKey("Review3") && !ObscuredPrefs.GetBool("Review2"))
                {
                    reveiw = 3;
                    OpenReview();
                }
            }
        }

        // 로비 타이틀들 흔들기
        lobbyTitle1[1].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        // These run in both branches, so the lobby titles are already shaking when GoToLobby later
        // switches from the intro canvas to the lobby canvas.
        lobbyTitle1[2].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        lobbyTitle1[3].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        lobbyTitle2[1].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        lobbyTitle2[2].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        lobbyTitle2[3].DOShakePosition(3.28125f, 8f, 3, 180f, true, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);

        // 디바이스 초기화
        if (ObscuredPrefs.HasKey("UniqueID"))
        {
            // A stored ID is reused. Otherwise a new one is generated and written back, so the
            // same ID is used on later launches.
            User.Instance.SetUserUniqueID(ObscuredPrefs.GetString("UniqueID"));
        }
        else
        {
            User.Instance.SetUserUniqueID(User.Instance.GetUniqueID());

            // UniqueID 기기에 저장
            ObscuredPrefs.SetString("UniqueID", User.Instance.GetUserUniqueID());
        }

        // 버전 텍스트
        versionText.text = string.Format("VER.{0:F2}", AppInfomation.Instance.version);
    }

    /// <summary>
    /// 초기화
    /// </summary>
    void Start()
    {
        // Google Play Game 초기화
        if (!_manager.insertCoin)
        {
            // Runs only on the intro pass, so returning to the lobby does not start Google Play
            // Games initialization a second time.
            ScreenFade.Instance.isIndicator++;
            GooglePlayGameManager.Instance.InitializeGPGS();
        }

        // 최고 지역, 최고 별자리 진행도 텍스트 초기화
        userMaxStageTextFontSize = userMaxStageText.fontSize;

        // 유저 코인 표시
        userCoinText.text = "X" + User.Instance.GetUserCoin();

        // StringManager
        StringManager.Instance.FontChange(userMaxStageText, userMaxStageTextFontSize, 1.2f);

        // 최고 지역, 최고 별자리 진행도 텍스트
        userMaxStageText.text = string.Format("{0} - {1} ({2:F1}%)", StringManager.Instance.stringList["Stage"][(int)AppInfomation.Instance.countryIndex],
                                     User.Instance.GetMaxStage(), User.Instance.GetMaxStageProgress());
        // Runs after the texts are set, so the lobby opens with either the login button or the
        // Android achievement button shown.
        GameServiceButtonInit();
    }

    /// <summary>
    /// 디바이스 ESC 버튼 처리
    /// </summary>
    void Update()
    {
        // Tap handling applies only before the coin is inserted. Taps are ignored until User.login
        // is true, so the intro waits for login.
        if (!_manager.insertCoin)
        {
            // 동전처리
            if (Input.GetMouseButtonUp(0) && User.Instance.login)
            {
                AchievementManager.Instance.Welcome();        // Welcome Zodiac 업적 해금

                // 동전 투입 사운드 재생
                LobbySoundManager.Instance.InsertCoin();

                // 버튼 배치 및 화면 누르라는 문구 페이드
                pressText.DOKill(false);
                // DOKill stops the endless yoyo fade and DOFade(0, 0) hides the text at once. Ten
                // 0.1 s fade-ins then blink it for about 1 s, which matches the 1 s wait in
                // GoToLobby and GoToTutorialWait.
                pressText.DOFade(0f, 0f);
                pressText.DOFade(1f, 0.1f).SetLoops(10);

                // 크레딧
                creditText.text = "CREDIT(S) 01";

                // insertCoin = true
                _manager.insertCoin = true;    // 화면 누르기 전과 후 UI처리를 다르게 해야하므로

                Manager.Instance.sw.Start();

                // 튜토리얼 미완료시 튜토리얼 씬으로 이동
                if (ItemManager.Instance.GetItem(0).level == 0)
                {
                    GoToTutorial();
                }
                else
                {
                    // StartCoroutine by string needs the name to match the IEnumerator method
                    // exactly; renaming the method without updating this string breaks it
                    // silently.
                    StartCoroutine("GoToLobby");
                }
            }
        }

        // 게임 종료
        if (Input.GetKeyDown(KeyCode.Escape) && !ScreenFade.Instance.fade)
        {
            // 인트로에서 화면 한번 터치로 로비그려지기 전, 인풋 막음
            if (!_manager.insertCoin)
            {
                // Before a coin is inserted, Escape quits at once with no confirmation popup.
                Application.Quit();
            }
            else
            {
                // 리뷰 팝업 떠있을 때
                if (reviewPopup.activeSelf)
                {
                    // Escape closes the popup on top first: the review popup, then the exit popup,
                    // which it toggles. While a fade runs, Escape is ignored entirely.
                    reviewPopup.SetActive(false);
                }
                // 종료 확인 팝업
                else
                {
                    // 종료 확인 팝업 활성화되어있을 때
                    if (exitCheckPopup.activeSelf)
                    {
                        exitCheckPopup.SetActive(false);
                    }
                    // 종료 확인 팝업 비활성화되어있을 때
                    else
                    {
                        exitCheckPopup.SetActive(true);
                    }
                }
            }
        }
    }

    public void GameServiceButtonInit()
    {
        // Public so it can be called again after a sign-in attempt. Only the Android achievement
        // button and the login button are toggled; the iOS button is left as it is.
        if (GooglePlayGameManager.Instance.isAuthenticated())
        {
            androidAchievmentButton.SetActive(true);
            logInButton.SetActive(false);
        }
        else
        {
            androidAchievmentButton.SetActive(false);
            logInButton.SetActive(true);
        }


    }

    public void GameServiceLogIn()
    {
        SoundManager.Instance.Click();
        // The click sound plays before the login request is sent.
        GooglePlayGameManager.Instance.LoginGPGS(true);

    }

    public void OpenAchievmentUI()
    {
        SoundManager.Instance.Click();
        GooglePlayGameManager.Instance.ShowAchievmentUI();
    }

    /// <summary>
    /// 로비로 이동
    /// </summary>
    IEnumerator GoToLobby()
    {
        // The 1 s wait lets the blinking prompt finish before the lobby appears.
        yield return new WaitForSeconds(1f);

        // 인트로 페이드인
        try
        {
            // Setting fade here makes the navigation buttons and Escape handling, which all check
            // this flag, ignore input during the transition.
            ScreenFade.Instance.fade = true;
            ScreenFade.Instance.FadeIn(0.7f);
            ScreenFade.Instance.FadeInPanel(0.5f);
        }
        catch
        {
        }

        // 로비 BGM 재생
        LobbySoundManager.Instance.PlayBGM();

        // 인트로 UI 비표시 / 로고 UI 표시
        introCanvas.SetActive(false);
        lobbyCanvas.SetActive(true);

        // PRESS BUTTON TO START 비표시
        pressText.DOKill(false);
        // Killing the tweens before hiding keeps the blink loop from running on a disabled object.
        pressText.gameObject.SetActive(false);

        // 유저의 코인 텍스트
        userCoinText.text = "X" + User.Instance.GetUserCoin();

        // 최고 지역, 최고 별자리 진행도 텍스트
        userMaxStageText.text = string.Format("{0} - {1} ({2:F1}%)", StringManager.Instance.stringList["Stage"][(int)AppInfomation.Instance.countryIndex],
                                     User.Instance.GetMaxStage(), User.Instance.GetMaxStageProgress());

        // 인트로 ~ 로비에서 사용하는 큐브 색 변경
        yield return new WaitForSeconds(0.7f);
        // After 0.7 s, the length of the FadeIn above, the cube's random intro colour is replaced
        // by the fixed dark grey used from the lobby onward.
        ScreenFade.Instance.cube.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(0.059f, 0.059f, 0.059f));
    }

    public void GoToTutorial()
    {
        StartCoroutine("GoToTutorialWait");
    }

    IEnumerator GoToTutorialWait()
    {
        // Waits 1 s for the coin-insert blink, then sets the cube to the same dark grey that
        // GoToLobby uses.
        yield return new WaitForSeconds(1f);

        // 인트로 ~ 로비에서 사용하는 큐브 색 변경
        ScreenFade.Instance.cube.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(0.059f, 0.059f, 0.059f));

        // 화면 페이드 아웃
        try
        {
            ScreenFade.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {
        }

        // Waits the 0.5 s length of FadeOutPanel. loadingSceneName is assigned before the Loading
        // scene is loaded, so that scene can find "Tutorial" as its target.
        yield return new WaitForSeconds(0.5f);

        // 튜토리얼로 이동
        SoundManager.Instance.selectedBGM = 0;
        _manager.loadingSceneName = "Tutorial";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// 스테이지 선택으로 이동
    /// </summary>
    public void GoToStageSelect()
    {
        // The fade guard keeps a second tap during a transition from starting another coroutine
        // and loading a scene twice.
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToStageSelectCoroutine");
        }
    }

    IEnumerator GoToStageSelectCoroutine()
    {
        // 화면 페이드 아웃
        try
        {
            // The fade-out is 0.7 s but the wait is 0.5 s, so the scene loads before the fade
            // finishes; the other navigation coroutines use the same timing.
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch
        {
        }

        yield return new WaitForSeconds(0.5f);

        // 스테이지 선택 씬으로 이동
        SceneManager.LoadScene("03_StageSelect");
    }

    /// <summary>
    /// 아케이드 선택으로 이동
    /// </summary>
    public void GoToArcadeSelect()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToArcadeSelectCoroutine");
        }
    }

    IEnumerator GoToArcadeSelectCoroutine()
    {
        // 화면 페이드 아웃
        try
        {
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch
        {
        }

        yield return new WaitForSeconds(0.5f);

        // 아케이드로 이동
        _manager.selectStage = 13;
        // The nickname "NONE" sends the player to CreateNickname first; arcade, VS and rank all
        // check it the same way.
        if (User.Instance.GetUserNickname() != "NONE")
        {
            SceneManager.LoadScene("05_ArcadeSelect");
        }
        else
        {
            SceneManager.LoadScene("CreateNickname");
        }
    }

    public void GoToVS()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToVSCoroutine");
        }
    }

    IEnumerator GoToVSCoroutine()
    {
        // 화면 페이드 아웃
        try
        {
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch
        {
        }

        yield return new WaitForSeconds(0.5f);

        // vs로 이동
        _manager.selectStage = 13;
        // Unlike arcade, VS also sets selectedBGM to 13 before leaving.
        SoundManager.Instance.selectedBGM = 13;
        if (User.Instance.GetUserNickname() != "NONE")
        {
            SceneManager.LoadScene("07_VSLobby");
        }
        else
        {
            SceneManager.LoadScene("CreateNickname");
        }
    }

    /// <summary>
    /// 실시간 랭킹으로 이동
    /// </summary>
    public void GoToRank()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToRankCoroutine");
        }
    }

    IEnumerator GoToRankCoroutine()
    {
        // 화면 페이드 아웃
        try
        {
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch
        {
        }

        yield return new WaitForSeconds(0.5f);

        // 랭킹으로 이동
        if (User.Instance.GetUserNickname() != "NONE")
        {
            // Only the rank path skips setting selectStage before loading.
            SceneManager.LoadScene("08_Rank");
        }
        else
        {
            SceneManager.LoadScene("CreateNickname");
        }
    }

    /// <summary>
    /// 아이템 제작으로 이동
    /// </summary>
    public void GoToMyItem()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToMyItemCoroutine");
        }
    }

    IEnumerator GoToMyItemCoroutine()
    {
        // 화면 페이드 아웃
        try
        {
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch
        {
        }

        yield return new WaitForSeconds(0.5f);

        // 아이템 제작으로 이동
        SceneManager.LoadScene("09_MyItem");
    }

    /// <summary>
    /// 코인획득으로 이동
    /// </summary>
    public void GoToGetCoin()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToGetCoinCoroutine");
        }
    }

    IEnumerator GoToGetCoinCoroutine()
    {
        // 화면 페이드 아웃
        try
        {
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch
        {
        }

        yield return new WaitForSeconds(0.5f);

        // 코인획득으로 이동
        SceneManager.LoadScene("10_Store");
    }

    /// <summary>
    /// 설정으로 이동
    /// </summary>
    public void GoToSetting()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToSettingCoroutine");
        }
    }

    IEnumerator GoToSettingCoroutine()
    {
        // 화면 페이드 아웃
        try
        {
            ScreenFade.Instance.FadeOut(0.7f, false);
        }
        catch
        {
        }

        yield return new WaitForSeconds(0.5f);

        // 설정으로 이동
        SceneManager.LoadScene("11_Setting");
    }

    /// <summary>
    /// 게임 종료
    /// </summary>
    public void GoToExit()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            // This button quits directly, while the Escape path shows the confirmation popup
            // first.
            Application.Quit();
        }
    }

    /// <summary>
    /// 종료 팝업 활성화, 비활성화
    /// </summary>
    public void ExitCheck()
    {
        SoundManager.Instance.Click();
        // The same toggle Escape performs in Update, but here it also plays the click sound.
        if (exitCheckPopup.activeSelf)
        {
            exitCheckPopup.SetActive(false);
        }
        else
        {
            exitCheckPopup.SetActive(true);
        }
    }

    // 스토어 사이트로 이동
    public void GoToReview()
    {
        // Storing true for the current tier stops every later tier, because each later condition
        // requires the previous key to be false.
        ObscuredPrefs.SetBool("Review" + reveiw, true);
        Application.OpenURL(Manager.Instance.playStoreAdress);
        reviewPopup.SetActive(false);
    }

    // 리뷰 팝업 열기, 닫기
    public void OpenReview()
    {
        // 리뷰 팝업 비활성화되어있을 때
        if (!reviewPopup.activeSelf)
        {
            reviewPopup.SetActive(true);
        }
        else
        {
            reviewPopup.SetActive(false);
            // Closing through this method saves false for the current tier. The key then exists,
            // so the same tier is not shown again, while the next tier becomes possible.
            ObscuredPrefs.SetBool("Review" + reveiw, false);
        }
    }
}
