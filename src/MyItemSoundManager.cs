using UnityEngine;

// MyItemSoundManager를 통해 음원을 관리하고있다.

public class MyItemSoundManager : Singleton<MyItemSoundManager>
{
    // BGM
    public AudioClip bgm;
    public AudioClip upgrade;

    // 초기화 함수
    void Start()
    {
        AudioSetting();   // 음향 설정
    }

    // 음향 설정
    void AudioSetting()
    {
        PlayBGM();
    }

    // BGM 재생
    public void PlayBGM()
    {
        // SoundManager는 게임의 Bgm과 효과음을 관리한다
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.BGMPlay(bgm, true);
        }
    }

    // 강화 사운드
    public void Upgrade()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(upgrade, 1f, 0f);
        }
    }

}
