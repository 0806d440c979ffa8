using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 스테이지 선택의 전반적인 처리
/// </summary>
public class StageSelectManager : Singleton<StageSelectManager>
{
    private Manager _manager;         // 매니저

    public Transform coinImage;       // 코인 이미지
    public Text userCoinText;         // 유저의 코인 텍스트

    public Transform title;           // 타이틀

    private float totalProgressRate;  // 전체 진행도
    public Slider totalProgressRateBar;   // 전체 진행도 바

    public Transform stages;          // 각 스테이지 그룹
    public Image[] stageImage;        // 각 스테이지 이미지
    public GameObject[] stageClearCrown;   // 클리어 표시
    public Slider[] stageProgressRateBar; // 각 스테이지 진행도 바
    public Image[] stageProgressEmptyImage;   // 각 스테이지 진행도 빈 이미지

    // [_Start]--------------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// 객체 생성시 처리
    /// </summary>
    void Awake()
    {
        // 매니저 생성
        if (Manager.Instance == null)
            gameObject.AddComponent<Manager>();
        _manager = Manager.Instance;
    }

    /// <summary>
    /// 초기화
    /// </summary>
    void Start()
    {
        // 화면 페이드 인
        try
        {
            ScreenFade.Instance.FadeIn(0.7f);
            ScreenFade.Instance.FadeInPanel(0.5f);
        }
        catch
        {
        }

        // 각 스테이지 이미지 설정
        for (int i = 0; i < 12; i++)
        {
            stageProgressRateBar[i].value = (float)User.Instance.GetStageProgress(i);
            totalProgressRate += (float)User.Instance.GetStageProgress(i);

            // 진행중인 스테이지 이후의 스테이지 진행도는 0처리 및 잠금 표시
            if (i > 0 && (float)User.Instance.GetStageProgress(i - 1) != 1f)
            {
                stageImage[i].sprite = _manager.zodiacLockSprite[i];
                stageImage[i].GetComponent<Button>().enabled = false;
                stageProgressEmptyImage[i].color = _manager.colorGray;
                stageProgressRateBar[i].value = 0f;
            }

            // 별자리 완료시 크라운 표시
            if ((float)User.Instance.GetStageProgress(i) == 1f)
            {
                stageClearCrown[i].SetActive(true);
            }
            else
            {
                stageClearCrown[i].SetActive(false);
            }
        }

        // 비율 설정
        totalProgressRateBar.value = totalProgressRate;
        title.localPosition *= _manager.screenRate;
        title.localScale *= _manager.screenRate;
        totalProgressRateBar.transform.localPosition *= _manager.screenRate;
        totalProgressRateBar.transform.localScale *= _manager.screenRate;
        stages.localPosition *= _manager.screenRate;
        stages.localScale *= _manager.screenRate;
        coinImage.localScale *= Manager.Instance.screenRate;
        userCoinText.transform.localScale *= Manager.Instance.screenRate;

        // 유저 코인 표시
        userCoinText.text = "X" + User.Instance.GetUserCoin();
    }

    /// <summary>
    /// 디바이스 ESC 버튼 처리
    /// </summary>
    void Update()
    {
        // 로비로 이동
        if (Input.GetKeyDown(KeyCode.Escape) && !ScreenFade.Instance.fade)
        {
            StartCoroutine("GoToLobbyCoroutine");
        }
    }

    /// <summary>
    /// 로비로 이동
    /// </summary>
    public void GoToLobby()
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            StartCoroutine("GoToLobbyCoroutine");
        }
    }

    IEnumerator GoToLobbyCoroutine()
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

        // 로비로 이동
        SceneManager.LoadScene("02_Lobby");
    }

    /// <summary>
    /// 스테이지 확인으로 이동
    /// </summary>
    /// <param name="i">별자리</param>
    public void GoToStage(int i)
    {
        if (!ScreenFade.Instance.fade)
        {
            SoundManager.Instance.Click();
            _manager.selectStage = i;
            SoundManager.Instance.selectedBGM = i;
            if (i <= 12)
            {
                StartCoroutine("GoToStageLobbyCoroutine");
            }
        }
    }

    IEnumerator GoToStageLobbyCoroutine()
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

        // 스테이지 로비로 이동
        SceneManager.LoadScene("04_StageLobby");
    }
}
