using System;
using System.Collections;
using UnityEngine;

//모든 씬에서 쓰는 화면 페이드 (부트 씬에 배치, 씬이 바뀌어도 유지)
//FadeIn/FadeOut: 화면 전체, FadeInPanel/FadeOutPanel: 패널
//fade: 페이드가 진행 중이면 true (버튼들은 이 동안 입력을 받지 않음)
public class ScreenFade : Singleton<ScreenFade>
{
    public CanvasGroup screen;      // FadeIn / FadeOut 대상
    public CanvasGroup panel;       // FadeInPanel / FadeOutPanel 대상
    public GameObject indicator;    // 처리 중 표시 (isIndicator > 0)
    public GameObject cube;         // 인트로 ~ 로비에서 쓰는 큐브 (색은 로비가 바꿈)

    [NonSerialized]
    public bool fade = false;

    [NonSerialized]
    public int isIndicator = 0;     // 처리 중인 작업 수 (로그인 등)

    private int screenVersion, panelVersion;   // 새 페이드가 시작되면 이전 페이드는 멈춤
    private bool screenRunning, panelRunning;
    private bool hold;              // 페이드 아웃이 끝난 뒤에도 fade 유지 (다음 페이드 인까지)
    private int fadeInCount;        // 시작된 페이드 인 수

    void Awake()
    {
        DontDestroyOnLoad(this);

        // 앱 시작 시 화면은 가려진 상태 (스플래시가 패널을 페이드 인)
        if (panel != null)
        {
            panel.alpha = 1f;
            panel.blocksRaycasts = true;
        }
        if (screen != null)
        {
            screen.alpha = 0f;
            screen.blocksRaycasts = false;
        }
    }

    void Update()
    {
        if (indicator != null && indicator.activeSelf != (isIndicator > 0))
        {
            indicator.SetActive(isIndicator > 0);
        }
    }

    //화면 페이드 인 (가림막이 걷힘)
    public void FadeIn(float time)
    {
        StartCoroutine(FadeCoroutine(false, 0f, time, false));
    }

    //화면 페이드 아웃 (가림막이 덮음), b: 끝난 뒤에도 다음 페이드 인까지 fade 유지
    public void FadeOut(float time, bool b = true)
    {
        StartCoroutine(FadeCoroutine(false, 1f, time, b));
    }

    public void FadeInPanel(float time = 0.5f)
    {
        StartCoroutine(FadeCoroutine(true, 0f, time, false));
    }

    public void FadeOutPanel(float time = 0.5f, bool b = true)
    {
        StartCoroutine(FadeCoroutine(true, 1f, time, b));
    }

    IEnumerator FadeCoroutine(bool isPanel, float to, float time, bool keep)
    {
        int version;
        if (isPanel)
        {
            version = ++panelVersion;
            panelRunning = true;
        }
        else
        {
            version = ++screenVersion;
            screenRunning = true;
        }
        if (to == 0f)
        {
            fadeInCount++;
        }
        int fadeInCountAtStart = fadeInCount;
        hold = false;
        fade = true;

        CanvasGroup group = isPanel ? panel : screen;
        float from = group != null ? group.alpha : 1f - to;
        if (group != null)
        {
            group.blocksRaycasts = true;
        }

        // 일시정지(timeScale 0) 중에도 진행
        float elapsed = 0f;
        while (elapsed < time)
        {
            if (group != null)
            {
                group.alpha = from + (to - from) * (elapsed / time);
            }
            yield return null;

            if ((isPanel ? panelVersion : screenVersion) != version)
            {
                yield break;
            }
            elapsed += Time.unscaledDeltaTime;
        }

        if (group != null)
        {
            group.alpha = to;
            group.blocksRaycasts = to > 0f;
        }

        if (isPanel)
        {
            panelRunning = false;
        }
        else
        {
            screenRunning = false;
        }
        if (to > 0f && keep && fadeInCount == fadeInCountAtStart)
        {
            hold = true;
        }
        fade = screenRunning || panelRunning || hold;
    }
}
