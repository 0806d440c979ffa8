/*
 * Lets the player pick a three-character nickname, each slot cycling through A–Z and 0–9, then
 * stores it and moves to another scene. Start scales the layout and seeds the ascii codes from the
 * slot texts. Up and Down change one code and rewrite its Text, and CreateNickame joins the codes
 * into the nickname. Every scene change goes through a fade coroutine, and the entry points do
 * nothing while a fade is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class CreateNicknameManager : MonoBehaviour {

    public Transform title;
    public Transform line;
    public Transform nicknameSlot;
    public Transform infoText;
    public Transform createButton;
    public Text[] nicknameText;

    /// <summary>
    /// Character codes of the three slots, kept in step with nicknameText and indexed by slot 0–2.
    /// </summary>
    private int[] ascii = new int[3];

    private void Start()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeIn(0.7f);
        }
        catch { }

        // Each element's position and scale are multiplied in place by the shared screenRate
        // factor.
        title.localPosition *= Singleton<Manager>.Instance.screenRate;
        title.localScale *= Singleton<Manager>.Instance.screenRate;

        line.localPosition *= Singleton<Manager>.Instance.screenRate;
        line.localScale *= Singleton<Manager>.Instance.screenRate;

        nicknameSlot.localPosition *= Singleton<Manager>.Instance.screenRate;
        nicknameSlot.localScale *= Singleton<Manager>.Instance.screenRate;

        infoText.localPosition *= Singleton<Manager>.Instance.screenRate;
        infoText.localScale *= Singleton<Manager>.Instance.screenRate;

        createButton.localPosition *= Singleton<Manager>.Instance.screenRate;
        createButton.localScale *= Singleton<Manager>.Instance.screenRate;

        // Seeds each code from the first character already shown in its slot; an empty Text makes
        // the [0] index throw.
        ascii[0] = nicknameText[0].text.ToCharArray()[0];
        ascii[1] = nicknameText[1].text.ToCharArray()[0];
        ascii[2] = nicknameText[2].text.ToCharArray()[0];
    }

    private void Update()
    {
        // Escape takes the same lobby route as GoToLobby, without the click sound, and is skipped
        // while a fade is active.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!Singleton<ScreenFade>.Instance.fade)
            {
                StartCoroutine("GoToLobbyCoroutine");
            }
        }
    }

    /// <summary>
    /// Steps slot i backward through 9…1, 0, Z…A and back to 9: '0' (48) wraps to 'Z' (90) and 'A'
    /// (65) wraps to '9' (57), undoing Down.
    /// </summary>
    public void Up(int i)
    {
        Singleton<SoundManager>.Instance.Click();

        if (ascii[i] <= 57 && ascii[i] > 48)
        {
            ascii[i]--;
            nicknameText[i].text = ((char)ascii[i]).ToString();
        }
        else if (ascii[i] <= 48)
        {
            ascii[i] = 90;
            nicknameText[i].text = ((char)ascii[i]).ToString();
        }
        else if (ascii[i] <= 90 && ascii[i] > 65)
        {
            ascii[i]--;
            nicknameText[i].text = ((char)ascii[i]).ToString();
        }
        else if (ascii[i] <= 65)
        {
            ascii[i] = 57;
            nicknameText[i].text = ((char)ascii[i]).ToString();
        }
    }

    /// <summary>
    /// Steps slot i forward through A…Z, 0…9 and back to A: 'Z' (90) wraps to '0' (48) and '9' (57)
    /// wraps to 'A' (65).
    /// </summary>
    public void Down(int i)
    {
        Singleton<SoundManager>.Instance.Click();

        if (ascii[i] >= 65 && ascii[i] < 90)
        {
            ascii[i]++;
            nicknameText[i].text = ((char)ascii[i]).ToString();
        }
        else if (ascii[i] >= 90)
        {
            ascii[i] = 48;
            nicknameText[i].text = ((char)ascii[i]).ToString();
        }
        else if(ascii[i] >= 48 && ascii[i] < 57)
        {
            ascii[i]++;
            nicknameText[i].text = ((char)ascii[i]).ToString();
        }
        else if(ascii[i] >= 57)
        {
            ascii[i] = 65;
            nicknameText[i].text = ((char)ascii[i]).ToString();
        }
    }

    public void CreateNickame()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();

            // Casts each code back to a char, so {65, 66, 49} becomes "AB1".
            string s = string.Format("{0}{1}{2}", (char)ascii[0], (char)ascii[1], (char)ascii[2]);

            Singleton<User>.Instance.SetUserNickname(s);

            // The server is only told when a network is reachable, but the nickname is stored
            // locally either way.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                Singleton<ServerInterface_Secure>.Instance.SetNickname();
            }

            AchievementManager.Instance.Challenge();

            // A selectStage of 13 leads to arcade select, and any other value leads to the rank
            // scene.
            if (Singleton<Manager>.Instance.selectStage == 13)
            {
                StartCoroutine("GoToArcadeSelectCoroutine");
            }
            else
            {
                StartCoroutine("GoToRankCoroutine");
            }
        }
    }

    private IEnumerator GoToArcadeSelectCoroutine()
    {
        // The empty catch lets the scene load go ahead even if the fade call throws.
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch { }

        // The load starts after 0.5 s, before the 0.7 s fade-out has finished.
        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("05_ArcadeSelect");
    }

    private IEnumerator GoToRankCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch { }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("08_Rank");
    }

    /// <summary>
    /// Button entry for going back to the lobby, ignored while a fade is running.
    /// </summary>
    public void GoToLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToLobbyCoroutine");
        }
    }

    private IEnumerator GoToLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch { }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("02_Lobby");
    }
}
