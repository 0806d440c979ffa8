/*
 * Runs a settings screen with three toggles (background music, sound effects, CRT effect) and two
 * exits (tutorial and lobby). Start fades the screen in, keeps the labels' starting font sizes,
 * draws each toggle label from the current shared flags, shows the player ID and scales the layout
 * by the shared screen rate. Each Change method flips one flag on SoundManager or Manager, redraws
 * its label and saves the flag with ObscuredPrefs. The exits check the fade flag first, then run a
 * coroutine that fades out, waits and loads a scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class SettingManager : Singleton<SettingManager>
{
    // 音效管理器
    private SoundManager _soundManager;
    public Transform title;
    public Transform line;
    public Transform buttons;
    public Text bgmText;
    /// <summary>
    /// These sizes are read in Start before the first init call, so every later FontChange call
    /// gets the size the label had when the scene loaded.
    /// </summary>
    private int bgmTextFontSize;
    public Text fxText;
    private int fxTextFontSize;
    public Text crtText;
    private int crtTextFontSize;

    // 玩家 ID 文字
    public Text userIDText;


    /// <summary>
    /// Setting 參數初始化
    /// </summary>
    private void Start()
    {
        // Any exception from the fade is swallowed, so the rest of Start still runs; both
        // coroutines guard their fade-out calls the same way.
        try
        {
            // 螢幕漸層淡入, 持續 0.7 秒
            Singleton<ScreenFade>.Instance.FadeIn(0.7f);
        }
        catch
        {

        }

        // 宣告音效管理器
        _soundManager = Singleton<SoundManager>.Instance;

        // 取得字體大小
        bgmTextFontSize = bgmText.fontSize;
        fxTextFontSize = fxText.fontSize;
        crtTextFontSize = crtText.fontSize;

        // bgm 初始化
        bgmInit();
        // fx 初始化
        fxInit();
        // CRT 初始化
        CRTInit();

        // 顯示玩家 ID
        userIDText.text = "ID:" + Singleton<User>.Instance.GetUserID();

        // Each transform's position and scale are multiplied once by screenRate. For example, a
        // rate of 1.5 moves a title at local position (0, 200) to (0, 300) and turns scale 1 into
        // 1.5. Running this a second time would multiply by the rate again. The ID text is only
        // scaled, not moved.
        title.localPosition = title.localPosition * Singleton<Manager>.Instance.screenRate;
        title.localScale = title.localScale * Singleton<Manager>.Instance.screenRate;
        line.localPosition = line.localPosition * Singleton<Manager>.Instance.screenRate;
        line.localScale = line.localScale * Singleton<Manager>.Instance.screenRate;
        buttons.localPosition = buttons.localPosition * Singleton<Manager>.Instance.screenRate;
        buttons.localScale = buttons.localScale * Singleton<Manager>.Instance.screenRate;
        userIDText.transform.localScale = userIDText.transform.localScale * Singleton<Manager>.Instance.screenRate;
    }

    /// <summary>
    /// 函式在每個偵之前都會執行一次
    /// </summary>
    private void Update()
    {
        // 如果使用者按 返回鍵 不是正在淡出階段
        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade)
        {
            // 跳轉到 Lobby 場景
            StartCoroutine("GoToLobbyCoroutine");
        }
    }

    /// <summary>
    /// 初始 bgm
    /// </summary>
    private void bgmInit()
    {
        Singleton<StringManager>.Instance.FontChange(bgmText, bgmTextFontSize, 1.2f);
        // 換bgm
        if (Singleton<SoundManager>.Instance.soundBGM)
        {
            // The label shows the localized word for the current countryIndex, then On in yellow
            // or Off in red using rich-text color tags. The effect and CRT labels are built the
            // same way.
            bgmText.text = string.Format("{0} <color=yellow>{1}</color>", Singleton<StringManager>.Instance.stringList["Bgm"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["On"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
        }
        else
        {
            bgmText.text = string.Format("{0} <color=red>{1}</color>", Singleton<StringManager>.Instance.stringList["Bgm"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["Off"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
        }
    }

    /// <summary>
    /// 初始 fx
    /// </summary>
    private void fxInit()
    {
        Singleton<StringManager>.Instance.FontChange(fxText, fxTextFontSize, 1.2f);
        // 換fx
        if (Singleton<SoundManager>.Instance.soundFX)
        {
            fxText.text = string.Format("{0} <color=yellow>{1}</color>", Singleton<StringManager>.Instance.stringList["Sound"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["On"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
        }
        else
        {
            fxText.text = string.Format("{0} <color=red>{1}</color>", Singleton<StringManager>.Instance.stringList["Sound"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["Off"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
        }
    }

    /// <summary>
    /// 初始 CRT
    /// </summary>
    private void CRTInit()
    {
        // The CRT state comes from Manager.crtEffect, not from SoundManager.
        Singleton<StringManager>.Instance.FontChange(crtText, crtTextFontSize, 1.2f);
        // 換CRT
        if (Singleton<Manager>.Instance.crtEffect)
        {
            crtText.text = string.Format("{0} <color=yellow>{1}</color>", Singleton<StringManager>.Instance.stringList["CRT"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["On"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
        }
        else
        {
            crtText.text = string.Format("{0} <color=red>{1}</color>", Singleton<StringManager>.Instance.stringList["CRT"][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<StringManager>.Instance.stringList["Off"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
        }
    }

    /// <summary>
    /// 換BGM
    /// </summary>
    public void ChangeBGM()
    {
        // Here the click plays before the flag flips, while ChangeFX and ChangeCRT play it
        // afterwards.
        Singleton<SoundManager>.Instance.Click();
        // 如果要關閉bgm
        if (_soundManager.soundBGM)
        {
            // After the flip, the label is redrawn, AudioSetting applies the new state and the
            // value is saved under the SoundBGM key.
            _soundManager.soundBGM = false;
        }
        // 如果要開啟bgm
        else
        {
            _soundManager.soundBGM = true;
        }

        // bgm初始
        bgmInit();
        // 音效設置
        _soundManager.AudioSetting();

        // 存取是否為靜音模式
        ObscuredPrefs.SetBool("SoundBGM", _soundManager.soundBGM);
    }

    /// <summary>
    /// 換FX
    /// </summary>
    public void ChangeFX()
    {
        // 如果要關閉fx
        if (_soundManager.soundFX)
        {
            // As with BGM, the flip is followed by a redraw, AudioSetting and a save, here under
            // the SoundFX key.
            _soundManager.soundFX = false;
        }
        // 如果要開啟fx
        else
        {
            _soundManager.soundFX = true;
        }
        // fx初始
        fxInit();
        // 音效設置
        _soundManager.AudioSetting();
        // The click runs after AudioSetting has applied the new effects flag.
        Singleton<SoundManager>.Instance.Click();

        // 存取是否為靜音模式
        ObscuredPrefs.SetBool("SoundFX", _soundManager.soundFX);
    }

    /// <summary>
    /// 換CRT
    /// </summary>
    public void ChangeCRT()
    {
        // 如果要關閉CRT
        if (Singleton<Manager>.Instance.crtEffect)
        {
            // Unlike the sound toggles, no AudioSetting call follows; only the label is redrawn
            // and the value saved under CRTEffect.
            Singleton<Manager>.Instance.crtEffect = false;
        }
        // 如果要開啟CRT
        else
        {
            Singleton<Manager>.Instance.crtEffect = true;
        }
        // CRT初始
        CRTInit();
        Singleton<SoundManager>.Instance.Click();

        // 存取是否開啟 CRT 效果
        ObscuredPrefs.SetBool("CRTEffect", (bool)Singleton<Manager>.Instance.crtEffect);
    }

    /// <summary>
    /// 跳轉到 新手教學 場景
    /// </summary>
    public void GoToTutorial()
    {
        // Clicks are ignored while a fade is running; the Escape check in Update tests the same
        // flag.
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            // The coroutine is started by its name as a string, so renaming the method breaks this
            // call without any compile error.
            StartCoroutine("GoToTutorialWait");
        }
    }
    /// <summary>
    /// 跳轉到 新手教學 場景 的等待 協程 
    /// </summary>
    /// <returns></returns>
    private IEnumerator GoToTutorialWait()
    {
        try
        {
            // 漸層淡出, 持續0.5秒
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch
        {

        }

        // 等待0.5秒 (讓畫面淡出)
        yield return new WaitForSeconds(0.5f);

        // The selected background track index is reset to 0 before the scene changes.
        Singleton<SoundManager>.Instance.selectedBGM = 0;
        // 經由 Loading 場景進入 Tutorial 場景
        Singleton<Manager>.Instance.loadingSceneName = "Tutorial";
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// 跳轉到 Lobby 場景
    /// </summary>
    public void GoToLobby()
    {
        if (!Singleton<ScreenFade>.Instance.fade)
        {
            Singleton<SoundManager>.Instance.Click();
            // Pressing Escape in Update starts this same coroutine without playing the click.
            StartCoroutine("GoToLobbyCoroutine");
        }
    }
    /// <summary>
    /// 跳轉到 Lobby 場景 的等待 協程 
    /// </summary>
    /// <returns></returns>
    private IEnumerator GoToLobbyCoroutine()
    {
        try
        {
            // 螢幕漸層淡出, 持續 0.7 秒
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch
        {

        }

        // 等待0.5秒 (讓畫面淡出)
        yield return new WaitForSeconds(0.5f);

        // The scene loads after 0.5 seconds although the fade-out was given 0.7 seconds, so
        // loading begins before that fade's duration ends.
        SceneManager.LoadScene("02_Lobby");
    }
}
