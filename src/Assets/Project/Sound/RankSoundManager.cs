using UnityEngine;

public class RankSoundManager : Singleton<RankSoundManager>
{    
    /// <summary>
    /// RANKEDシーンのみで再生するBGM
    /// </summary>
    public AudioClip bgm;

    // Use this for initialization
    void Start () {
        AudioSetting();
    }

    /// <summary>
    /// サウンド周りの設定
    /// </summary>
    private void AudioSetting()
    {
        PlayBGM();
    }

    /// <summary>
    /// RANKEDシーンのBGM再生
    /// BGMの音量はすでに設定している音量を流用
    /// </summary>
    public void PlayBGM()
    {
        if(SoundManager.Instance != null)
        {
            SoundManager.Instance.BGMPlay(bgm, true);
        }
    }
}
