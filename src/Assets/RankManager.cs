/*
 * Drives the ranking screen: Start scales the layout by the device's screen rate, shows the
 * player's coin count and launches RankInit, which either waits for the server rank requests or,
 * when offline, fills each board's first slot with the player's own score. ShowRank then copies
 * one of seven per-mode nickname/score arrays into the UI text slots, chosen by selectedRank,
 * which PrevRank and NextRank step through while toggling the arrow buttons. The per-mode arrays
 * are public so other code can write into them, and GetRankIndex is the shared countdown that
 * RankInit waits on. Escape or GoToLobby fades out and loads the lobby scene.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene controller for the rank screen, reached as a singleton through RankManager.Instance.
/// </summary>
public class RankManager : Singleton<RankManager> {
    /// <summary>
    /// Cached in Awake so Start can read screenRate; Awake always runs before Start, so the
    /// reference is set by then.
    /// </summary>
    Manager _manager = null;

    public Transform coinImage;
    public Text userCoinText;
    public Transform title;
    public Text subTitle;
    /// <summary>
    /// The subtitle's font size as read in Start, passed to every StringChange call so each mode
    /// title starts from the same base size.
    /// </summary>
    int subTitleFontSize;

    public GameObject nextButton;
    public GameObject prevButton;
    public Transform line1;

    public Transform myRankText;
    public Transform line2;
    public Transform rankList;

    public Text myRank;
    public Text myNickname;
    public Text myScore;
    public Text[] nicknameText;
    public Text[] scoreText;

    /// <summary>
    /// Countdown of outstanding rank requests: RankInit sets it to 2 or 1 and then blocks until
    /// something else brings it to 0.
    /// </summary>
    public int GetRankIndex = 0;
    /// <summary>
    /// Index of the mode on screen: 0 Total, 1 Challenge, 2 NoMercy, 3 SuddenDeath, 4 DoubleStep, 5
    /// OffBeat, 6 DontStop; PrevRank and NextRank keep it within 0..6.
    /// </summary>
    int selectedRank = 0;

    /// <summary>
    /// NonSerialized keeps Unity from saving these public arrays with the scene, so the 20
    /// placeholder entries in the initializers are what each load starts with until the rank data
    /// replaces them.
    /// </summary>
    [NonSerialized]
    public ObscuredString[] totalNickname = { "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---" };
    [NonSerialized]
    public ObscuredString[] totalScore = { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
    [NonSerialized]
    public ObscuredString[] challengeNickname = { "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---" };
    [NonSerialized]
    public ObscuredString[] challengeScore = { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
    [NonSerialized]
    public ObscuredString[] noMercyNickname = { "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---" };
    [NonSerialized]
    public ObscuredString[] noMercyScore = { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
    [NonSerialized]
    public ObscuredString[] suddenDeathNickname = { "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---" };
    [NonSerialized]
    public ObscuredString[] suddenDeathScore = { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
    [NonSerialized]
    public ObscuredString[] doubleStepNickname = { "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---" };
    [NonSerialized]
    public ObscuredString[] doubleStepScore = { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
    [NonSerialized]
    public ObscuredString[] offBeatNickname = { "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---" };
    [NonSerialized]
    public ObscuredString[] offBeatScore = { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
    [NonSerialized]
    public ObscuredString[] dontStopNickname = { "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---", "---" };
    [NonSerialized]
    public ObscuredString[] dontStopScore = { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };

    /// <summary>
    /// Adds a Manager to this GameObject when none exists yet, so the _manager lookup below has an
    /// instance to find.
    /// </summary>
    void Awake () {
        if (Manager.Instance == null)
            gameObject.AddComponent<Manager>();

        _manager = Manager.Instance;
    }

    private void Start () {
        // Any exception from the fade is swallowed so the layout scaling and rank loading below
        // still run.
        try {
            ScreenFade.Instance.FadeIn (0.7f);
        } catch { }

        //받은 좌표 값을 기기 스크린의 비율에 맞춰서 곱해준다
        title.localPosition *= _manager.screenRate;
        // Positions and scales are multiplied in place, so this block must run once per scene
        // load; running it again would apply screenRate a second time.
        title.localScale *= _manager.screenRate;

        subTitle.transform.localPosition *= _manager.screenRate;
        subTitle.transform.localScale *= _manager.screenRate;

        nextButton.transform.localPosition *= _manager.screenRate;
        nextButton.transform.localScale *= _manager.screenRate;
        prevButton.transform.localPosition *= _manager.screenRate;
        prevButton.transform.localScale *= _manager.screenRate;

        line1.localPosition *= _manager.screenRate;
        line1.localScale *= _manager.screenRate;

        myRankText.localPosition *= _manager.screenRate;
        myRankText.localScale *= _manager.screenRate;

        line2.localPosition *= _manager.screenRate;
        line2.localScale *= _manager.screenRate;

        // rankList, coinImage and userCoinText are only rescaled; their local positions are left
        // as authored.
        rankList.localScale *= _manager.screenRate;

        coinImage.localScale *= _manager.screenRate;
        userCoinText.transform.localScale *= _manager.screenRate;

        // Read before any StringChange call, so later calls get the size the subtitle had at scene
        // start.
        subTitleFontSize = subTitle.fontSize;

        userCoinText.text = "X" + User.Instance.GetUserCoin().ToString();

        // Started by name, so it could be stopped with StopCoroutine("RankInit"); it yields, so
        // ShowRank runs only after the data wait ends.
        StartCoroutine ("RankInit");
    }

    private void Update () {
        // Escape is ignored while ScreenFade reports a fade in progress.
        if (Input.GetKeyDown (KeyCode.Escape) && !ScreenFade.Instance.fade) {
            StartCoroutine ("GoToLobbyCoroutine");
        }
    }

    /// <summary>
    /// Chooses between server data and local fallback, then draws the board once for the current
    /// selectedRank.
    /// </summary>
    IEnumerator RankInit () {
        myNickname.text = User.Instance.GetUserNickname ();

        //인터넷에 연결되어 있으면
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            // Two requests are expected when the player has a total score: their own rank and the
            // rank lists.
            GetRankIndex = 2;

            // With a total score of 0 the player's own rank is not requested, e.g. the counter
            // drops from 2 to 1 and only the list request is left to bring it to 0.
            if ((int) User.Instance.GetUserTotalScore () > 0) {
                StartCoroutine (ServerInterface_Secure.Instance.GetMyRankCoroutine ());

            } else {
                GetRankIndex -= 1;
            }

            StartCoroutine (ServerInterface_Secure.Instance.GetRankCoroutine ());

            // WaitUntil has no timeout, so if the counter never reaches 0 ShowRank is never called
            // and the text slots keep whatever they showed before.
            yield return new WaitUntil (() => GetRankIndex == 0);

        } else {
            // Offline, each mode's slot 0 gets the player's own nickname and score; slots 1 to 19
            // keep their "---" and "-" placeholders.
            totalNickname [0] = User.Instance.GetUserNickname ();
            totalScore [0] = User.Instance.GetUserTotalScore ().ToString ();

            challengeNickname [0] = User.Instance.GetUserNickname ();
            challengeScore [0] = User.Instance.GetUserChallengeScore ().ToString ();

            noMercyNickname [0] = User.Instance.GetUserNickname ();
            noMercyScore [0] = User.Instance.GetUserNoMercyScore ().ToString ();

            suddenDeathNickname [0] = User.Instance.GetUserNickname ();
            suddenDeathScore [0] = User.Instance.GetUserSuddenDeathScore ().ToString ();

            doubleStepNickname [0] = User.Instance.GetUserNickname ();
            doubleStepScore [0] = User.Instance.GetUserDoubleStepScore ().ToString ();

            offBeatNickname [0] = User.Instance.GetUserNickname ();
            offBeatScore [0] = User.Instance.GetUserOffBeatScore ().ToString ();

            dontStopNickname [0] = User.Instance.GetUserNickname ();
            dontStopScore [0] = User.Instance.GetUserDontStopScore ().ToString ();
        }
        // Draws the mode at selectedRank, which is still 0 (Total) unless PrevRank or NextRank ran
        // while data was loading.
        ShowRank ();
    }

    /// <summary>
    /// Steps back one mode; at 0 it does nothing, and reaching 0 hides the previous button.
    /// </summary>
    public void PrevRank () {
        if (selectedRank > 0) {
            selectedRank--;
            ShowRank ();

            if (selectedRank == 0) {
                prevButton.SetActive (false);
            }

            // Any step back leaves room to go forward again, so the next button is shown if it was
            // hidden at mode 6.
            if (!nextButton.gameObject.activeSelf) {
                nextButton.SetActive (true);
            }
        }
    }

    /// <summary>
    /// Mirror of PrevRank: steps forward up to mode 6, hides the next button on reaching 6 and
    /// makes sure the previous button is visible.
    /// </summary>
    public void NextRank () {
        if (selectedRank < 6) {
            selectedRank++;
            ShowRank ();

            if (selectedRank == 6) {
                nextButton.SetActive (false);
            }

            if (!prevButton.activeSelf) {
                prevButton.SetActive (true);
            }
        }
    }

    /// <summary>
    /// Sets the subtitle, the player's rank and score, then copies the chosen mode's arrays slot by
    /// slot into the list texts; any other selectedRank leaves the UI unchanged.
    /// </summary>
    void ShowRank () {
        switch (selectedRank) {
            case 0:
                StringManager.Instance.StringChange (subTitle, subTitleFontSize, "Total", 1.2f);

                // The rank is cast to int and formatted by OrdinalNumber, so a rank of 0 shows as
                // "-".
                myRank.text = OrdinalNumber ((int) User.Instance.GetUserTotalRank ());

                myScore.text = User.Instance.GetUserTotalScore ().ToString ();

                // Indexes the mode arrays with nicknameText's indices, so nicknameText may have at
                // most 20 entries and scoreText at least as many as nicknameText.
                for (int i = 0; i < nicknameText.Length; i++) {
                    nicknameText[i].text = totalNickname [i];
                    scoreText[i].text = totalScore [i];
                }
                break;

            case 1:
                StringManager.Instance.StringChange (subTitle, subTitleFontSize, "Challenge", 1.2f);

                myRank.text = OrdinalNumber ((int) User.Instance.GetUserChallengeRank ());

                myScore.text = User.Instance.GetUserChallengeScore ().ToString ();

                for (int i = 0; i < nicknameText.Length; i++) {
                    nicknameText[i].text = challengeNickname [i];
                    scoreText[i].text = challengeScore [i];
                }
                break;

            case 2:
                StringManager.Instance.StringChange (subTitle, subTitleFontSize, "NoMercy", 1.2f);

                myRank.text = OrdinalNumber ((int) User.Instance.GetUserNoMercyRank ());

                myScore.text = User.Instance.GetUserNoMercyScore ().ToString ();

                for (int i = 0; i < nicknameText.Length; i++) {
                    nicknameText[i].text = noMercyNickname [i];
                    scoreText[i].text = noMercyScore [i];
                }
                break;

            case 3:
                StringManager.Instance.StringChange (subTitle, subTitleFontSize, "SuddenDeath", 1.2f);

                myRank.text = OrdinalNumber ((int) User.Instance.GetUserSuddenDeathRank ());

                myScore.text = User.Instance.GetUserSuddenDeathScore ().ToString ();

                for (int i = 0; i < nicknameText.Length; i++) {
                    nicknameText[i].text = suddenDeathNickname [i];
                    scoreText[i].text = suddenDeathScore [i];
                }
                break;

            case 4:
                StringManager.Instance.StringChange (subTitle, subTitleFontSize, "DoubleStep", 1.2f);

                myRank.text = OrdinalNumber ((int) User.Instance.GetUserDoubleStepRank ());

                myScore.text = User.Instance.GetUserDoubleStepScore ().ToString ();

                for (int i = 0; i < nicknameText.Length; i++) {
                    nicknameText[i].text = doubleStepNickname [i];
                    scoreText[i].text = doubleStepScore [i];
                }
                break;

            case 5:
                StringManager.Instance.StringChange (subTitle, subTitleFontSize, "OffBeat", 1.2f);

                myRank.text = OrdinalNumber ((int) User.Instance.GetUserOffBeatRank ());

                myScore.text = User.Instance.GetUserOffBeatScore ().ToString ();

                for (int i = 0; i < nicknameText.Length; i++) {
                    nicknameText[i].text = offBeatNickname [i];
                    scoreText[i].text = offBeatScore [i];
                }
                break;

            case 6:
                StringManager.Instance.StringChange (subTitle, subTitleFontSize, "DontStop", 1.2f);

                myRank.text = OrdinalNumber ((int) User.Instance.GetUserDontStopRank ());

                myScore.text = User.Instance.GetUserDontStopScore ().ToString ();

                for (int i = 0; i < nicknameText.Length; i++) {
                    nicknameText[i].text = dontStopNickname [i];
                    scoreText[i].text = dontStopScore [i];
                }
                break;
        }
    }

    /// <summary>
    /// Same as ShowRank case 0 but leaves the subtitle unchanged; the six methods below do the same
    /// for the other modes.
    /// </summary>
    public void ShowTotalRank () {
        myRank.text = OrdinalNumber ((int) User.Instance.GetUserTotalRank ());

        myScore.text = User.Instance.GetUserTotalScore ().ToString ();

        for (int i = 0; i < nicknameText.Length; i++) {
            nicknameText[i].text = totalNickname [i];
            scoreText[i].text = totalScore [i];
        }
    }

    public void ShowChallengeRank () {
        myRank.text = OrdinalNumber ((int) User.Instance.GetUserChallengeRank ());

        myScore.text = User.Instance.GetUserChallengeScore ().ToString ();

        for (int i = 0; i < nicknameText.Length; i++) {
            nicknameText[i].text = challengeNickname [i];
            scoreText[i].text = challengeScore [i];
        }
    }

    public void ShowNoMercyRank () {
        myRank.text = OrdinalNumber ((int) User.Instance.GetUserNoMercyRank ());

        myScore.text = User.Instance.GetUserNoMercyScore ().ToString ();

        for (int i = 0; i < nicknameText.Length; i++) {
            nicknameText[i].text = noMercyNickname [i];
            scoreText[i].text = noMercyScore [i];
        }
    }

    public void ShowSuddenDeathRank () {
        myRank.text = OrdinalNumber ((int) User.Instance.GetUserSuddenDeathRank ());

        myScore.text = User.Instance.GetUserSuddenDeathScore ().ToString ();

        for (int i = 0; i < nicknameText.Length; i++) {
            nicknameText[i].text = suddenDeathNickname [i];
            scoreText[i].text = suddenDeathScore [i];
        }
    }

    public void ShowDoubleStepRank () {
        myRank.text = OrdinalNumber ((int) User.Instance.GetUserDoubleStepRank ());

        myScore.text = User.Instance.GetUserDoubleStepScore ().ToString ();

        for (int i = 0; i < nicknameText.Length; i++) {
            nicknameText[i].text = doubleStepNickname [i];
            scoreText[i].text = doubleStepScore [i];
        }
    }
    
    public void ShowOffBeatRank () {
        myRank.text = OrdinalNumber ((int) User.Instance.GetUserOffBeatRank ());

        myScore.text = User.Instance.GetUserOffBeatScore ().ToString ();

        for (int i = 0; i < nicknameText.Length; i++) {
            nicknameText[i].text = offBeatNickname [i];
            scoreText[i].text = offBeatScore [i];
        }
    }

    public void ShowDontStopRank () {
        myRank.text = OrdinalNumber ((int) User.Instance.GetUserDontStopRank ());

        myScore.text = User.Instance.GetUserDontStopScore ().ToString ();

        for (int i = 0; i < nicknameText.Length; i++) {
            nicknameText[i].text = dontStopNickname [i];
            scoreText[i].text = dontStopScore [i];
        }
    }

    /// <summary>
    /// Builds the rank label from the last digit, with 11, 12 and 13 taking "TH": 1 gives "1ST", 2
    /// "2ND", 23 "23RD", 12 "12TH", 40 "40TH"; the string result converts to ObscuredString on
    /// return.
    /// </summary>
    ObscuredString OrdinalNumber(int i) {
        // C# keeps the sign of the remainder, so a negative rank falls through to the default
        // case, e.g. -3 gives "-3TH".
        switch (i % 10) {
            case 0:
                // Zero is reported as "-" rather than "0TH"; the ranking cases above reach this
                // for a rank of 0.
                if (i == 0)
                    return "-";

                else
                    return i + "TH";
            // Only exactly 11 takes "TH" here; e.g. 21 gives "21ST".
            case 1:
                if (i == 11)
                    return i + "TH";

                else
                    return i + "ST";
            case 2:
                if (i == 12)
                    return i + "TH";

                else
                    return i + "ND";
            case 3:
                if (i == 13)
                    return i + "TH";

                else
                    return i + "RD";
            default:
                return i + "TH";
        }
    }

    /// <summary>
    /// Button handler: plays the click sound and starts the lobby transition, doing nothing while a
    /// fade is running.
    /// </summary>
    public void GoToLobby () {
        if (!ScreenFade.Instance.fade) {
            SoundManager.Instance.Click ();
            StartCoroutine ("GoToLobbyCoroutine");
        }
    }

    /// <summary>
    /// Starts a 0.7 s fade-out, waits 0.5 s and then loads the lobby scene.
    /// </summary>
    IEnumerator GoToLobbyCoroutine () {
        // An exception from the fade is swallowed so the scene change still happens.
        try {
            ScreenFade.Instance.FadeOut (0.7f, false);
        } catch { }

        yield return new WaitForSeconds (0.5f);

        // Loads the scene by name, so the scene must be in the build settings under exactly
        // "02_Lobby".
        SceneManager.LoadScene ("02_Lobby");
    }
}
