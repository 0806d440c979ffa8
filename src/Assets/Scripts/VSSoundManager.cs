/*
 * Forwards sound requests to the shared SoundManager. PlayBGM starts its background music, and
 * each other method plays one of the five clips set in the Inspector as a one-shot effect. Every
 * method first checks that SoundManager exists, so in a scene without one these calls do nothing.
 */
using UnityEngine;

public class VSSoundManager : Singleton<VSSoundManager>
{
    public AudioClip touch;
    public AudioClip banTouch;
    public AudioClip correct;
    public AudioClip incorrect;
    public AudioClip shield;

    public void PlayBGM()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.BGMPlay(true, true);
        }
    }

    public void PlayTouch()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(touch);
        }
    }

    public void PlayBanTouch()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(banTouch);
        }
    }

    public void PlayCorrect()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(correct);
        }
    }

    public void PlayIncorrect()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(incorrect);
        }
    }

    public void PlayShield()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(shield);
        }
    }
}
