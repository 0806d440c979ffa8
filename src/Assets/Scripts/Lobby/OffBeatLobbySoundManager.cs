/*
 * Plays lobby background music through the shared SoundManager singleton once Unity calls Start on
 * this component.
 */
using UnityEngine;

public class OffBeatLobbySoundManager : Singleton<OffBeatLobbySoundManager>
{
    void Start()
    {
        AudioSetting();
    }

    void AudioSetting()
    {
        PlayBGM();
    }

    public void PlayBGM()
    {
        // Without a SoundManager instance, playback is silently skipped.
        if (Singleton<SoundManager>.Instance != null)
        {
            Singleton<SoundManager>.Instance.BGMPlay(false, true);
        }
    }
}
