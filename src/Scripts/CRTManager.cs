using System.Collections;
using UnityEngine;

//CRT 노이즈 효과 (설정의 CRT 효과(Manager.crtEffect)가 켜져 있을 때만)
//DOTween.KillAll에 끊기지 않도록 코루틴으로 처리
public class CRTManager : Singleton<CRTManager>
{
    public CanvasGroup noise;              // 노이즈 화면

    private const float basicNoise = 0.1f;      // 게임 중 노이즈 세기
    private const float gameOverNoise = 0.6f;   // 게임 오버 순간 노이즈 세기
    private const float gameOverNoiseTime = 1f; // 게임 오버 노이즈가 잦아드는 시간

    void Awake()
    {
        DontDestroyOnLoad(this);
        SetNoise(0f);
    }

    //게임 시작: 기본 노이즈
    public void BasicNoise()
    {
        StopCoroutine("GameOverNoiseCoroutine");
        SetNoise(basicNoise);
    }

    //게임 오버: 강한 노이즈 후 기본 노이즈로
    public void GameOverNoise()
    {
        StopCoroutine("GameOverNoiseCoroutine");
        StartCoroutine("GameOverNoiseCoroutine");
    }

    IEnumerator GameOverNoiseCoroutine()
    {
        float elapsed = 0f;
        while (elapsed < gameOverNoiseTime)
        {
            SetNoise(gameOverNoise + (basicNoise - gameOverNoise) * (elapsed / gameOverNoiseTime));
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        SetNoise(basicNoise);
    }

    void SetNoise(float value)
    {
        if (noise != null)
        {
            noise.alpha = Manager.Instance != null && Manager.Instance.crtEffect ? value : 0f;
        }
    }
}
