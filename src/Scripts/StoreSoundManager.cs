/*
 * Plays this scene's background clip through the shared SoundManager when the object starts;
 * PlayBGM can also be called directly and does nothing when no SoundManager instance exists.
 */
using UnityEngine;
using DG.Tweening;

public class StoreSoundManager : Singleton<StoreSoundManager>
{
    // 背景音樂
    public AudioClip bgm;

    private void Start()
    {
        // 音效設定
        AudioSetting();
    }

    /// <summary>
    /// 音效設定
    /// </summary>
    private void AudioSetting()
    {
        // 播放背景音樂
        PlayBGM();
    }

    /// <summary>
    /// 播放背景音樂 
    /// </summary>
    public void PlayBGM ()
    {
        if (Singleton<SoundManager>.Instance != null)
        {
            Singleton<SoundManager>.Instance.BGMPlay(bgm, true);
        }
    }
}
