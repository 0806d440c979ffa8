/*
 * Plays this mode's assigned clips through the shared SoundManager, with a null check on
 * SoundManager.Instance in every method so nothing plays when it is missing. There is no clear
 * theme or clear effect: only stage music, the game-over theme and one-shot touch, answer, score
 * and shield sounds.
 */
using UnityEngine;

public class SuddenDeathSoundManager : Singleton<SuddenDeathSoundManager>
{
    public AudioClip gameOverBgm;
    public AudioClip touch;
    public AudioClip banTouch;
    public AudioClip correct;
    public AudioClip incorrect;
    public AudioClip score;
    public AudioClip shield;

    public void PlayBGM()
    {
        if (SoundManager.Instance != null)
        {
            // Both flags are true here, while the stage sound helper passes false as the second
            // one.
            SoundManager.Instance.BGMPlay(true, true);
        }
    }

    public void GameOverBGM()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.BGMPlay(gameOverBgm, false);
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

    public void PlayScore()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(score);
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
