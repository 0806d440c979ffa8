using UnityEngine;

/// <summary>
/// 스테이지 선택의 사운드 관리
/// </summary>
public class StageSelectSoundManager : Singleton<StageSelectSoundManager>
{
    public AudioClip bgm;                     // 배경음

    // [_Start]--------------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// 객체 생성시 처리
    /// </summary>
    void Start()
    {
        AudioSetting();
    }

    /// <summary>
    /// 화면 설정 사항 처리
    /// </summary>
    private void AudioSetting()
    {
        // 화면 설정 사항 처리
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

}
