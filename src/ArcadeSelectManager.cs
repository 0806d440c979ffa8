/*
 * Runs the arcade mode select screen. On load it makes sure a Manager exists, fades the screen in
 * and scales the title, stage list, track label, arrow buttons and coin display by
 * Manager.screenRate. It then shows the user's coin count. Public GoTo methods, wired to buttons,
 * and the Escape key each start a coroutine that fades out and loads the named lobby scene.
 * ScreenFade.fade is the shared gate that keeps input out while a fade runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class ArcadeSelectManager : Singleton<ArcadeSelectManager>
{
    private Manager _manager;

    public Transform coinImage;
    public Text userCoinText;

    public Transform title;
    public Text bgmInfoText;
    private int bgmInfoTextFontSize;
    public Transform nextButton;
    public Transform prevButton;

    public Transform stages;

    /// <summary>
    /// Adds a Manager to this object when none is registered, so _manager is set before Start reads
    /// screenRate from it.
    /// </summary>
    private void Awake()
    {
        if (Singleton<Manager>.Instance == null)
        {
            gameObject.AddComponent<Manager>();
        }

        _manager = Singleton<Manager>.Instance;
    }

    private void Start()
    {
        // The fade calls are wrapped so a missing or failing ScreenFade cannot stop the layout
        // scaling below; any exception is discarded.
        try
        {
            Singleton<ScreenFade>.Instance.FadeIn(0.7f);
            Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
        }
        catch
        {

        }

        // Each scaling step multiplies the current value, so it must run only once per load; with
        // screenRate 1.5 a position of (100, 200) becomes (150, 300). stages and coinImage get
        // only their scale changed, not their position.
        title.localPosition *= _manager.screenRate;
        title.localScale *= _manager.screenRate;

        stages.localScale *= _manager.screenRate;

        bgmInfoText.transform.localPosition *= _manager.screenRate;
        bgmInfoText.transform.localScale *= _manager.screenRate;

        nextButton.localPosition *= _manager.screenRate;
        nextButton.localScale *= _manager.screenRate;

        prevButton.localPosition *= _manager.screenRate;
        prevButton.localScale *= _manager.screenRate;

        coinImage.localScale *= _manager.screenRate;
        userCoinText.transform.localScale *= _manager.screenRate;

        // fontSize is not changed by the transform scaling above; it is read here and passed to
        // FontChange as the base size, together with the factor 1.2.
        bgmInfoTextFontSize = bgmInfoText.fontSize;
        Singleton<StringManager>.Instance.FontChange(bgmInfoText, bgmInfoTextFontSize, 1.2f);

        userCoinText.text = "X" + Singleton<User>.Instance.GetUserCoin().ToString();
    }

    private void Update()
    {
        // Escape takes the same route as GoToLobby but plays no click sound, and it is ignored
        // while ScreenFade.fade is set.
        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade)
        {
            StartCoroutine("GoToLobbyCoroutine");
        }
    }

    public void GoToLobby()
    {
        // Each GoTo method follows one pattern: it does nothing while ScreenFade.fade is set,
        // otherwise it plays the click and starts the matching coroutine by name.
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToLobbyCoroutine");
        }
    }

    /// <summary>
    /// The scene loads 0.5 s after a 0.7 s fade-out starts, so loading begins before the fade time
    /// has passed; a failing FadeOut still leads to the load.
    /// </summary>
    IEnumerator GoToLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("02_Lobby");
    }

    /// <summary>
    /// Same pattern as GoToLobby, with 06_ChallengeLobby as the target; the mode lobbies below
    /// differ only in their scene names.
    /// </summary>
    public void GoToChallengeLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToChallengeLobbyCoroutine");
        }
    }

    IEnumerator GoToChallengeLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("06_ChallengeLobby");
    }

    public void GoToNoMercyLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToNoMercyLobbyCoroutine");
        }
    }

    IEnumerator GoToNoMercyLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("06_NoMercyLobby");
    }

    public void GoToSuddenDeathLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToSuddenDeathLobbyCoroutine");
        }
    }

    IEnumerator GoToSuddenDeathLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("06_SuddenDeathLobby");
    }

    public void GoToDoubleStepLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToDoubleStepLobbyCoroutine");
        }
    }

    IEnumerator GoToDoubleStepLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("06_DoubleStepLobby");
    }

    public void GoToOffBeatLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToOffBeatLobbyCoroutine");
        }
    }

    IEnumerator GoToOffBeatLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("06_OffBeatLobby");
    }

    public void GoToDontStopLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToDontStopLobbyCoroutine");
        }
    }

    IEnumerator GoToDontStopLobbyCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f);
        }
        catch
        {

        }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("06_DontStopLobby");
    }
}
