using UnityEngine;

/// <summary>
/// 로비의 사운드 관리
/// </summary>
public class LobbySoundManager : Singleton<LobbySoundManager>
{
    public AudioClip bgm;                     // 배경음
    public AudioClip insertCoin;              // 동전 투입

    // [_Start]--------------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// 화면 설정 사항 처리
    /// </summary>
    private void AudioSetting()
    {
        // 배경음 재생
        PlayBGM();
    }

    /// <summary>
    /// 배경음 재생
    /// </summary>
    public void PlayBGM()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.BGMPlay(bgm, true);
        }
    }

    /// <summary>
    /// 동전 투입 재생
    /// </summary>
    public void InsertCoin()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(insertCoin, 1f, 0f);
        }
    }
}
