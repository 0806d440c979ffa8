/*
 * Sends the mini-game's background music and one-shot sound effects through the shared
 * SoundManager, using the clips held on this singleton. Every method checks for a SoundManager
 * instance first and does nothing when there is none, so calls are harmless in scenes without one.
 */
using UnityEngine;

public class NoMercySoundManager : Singleton<NoMercySoundManager>
{
    /// <summary>
    /// Public clip fields read by the play methods below. A clip left unassigned is passed on to
    /// SoundManager unchanged.
    /// </summary>
    public AudioClip gameClearBgm;
    public AudioClip gameOverBgm;
    public AudioClip touch;
    public AudioClip banTouch;
    public AudioClip correct;
    public AudioClip incorrect;
    public AudioClip clapping;
    public AudioClip score;
    public AudioClip shield;

    public void PlayBGM()
    {
        if (SoundManager.Instance != null)
        {
            // Passes no clip from this class, unlike the clear and game-over methods.
            SoundManager.Instance.BGMPlay(true, true);
        }
    }

    public void GameClearBGM()
    {
        if (SoundManager.Instance != null)
        {
            // The second argument is true here but false in GameOverBGM.
            SoundManager.Instance.BGMPlay(gameClearBgm, true);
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
            // Every effect method passes 1f and 0f in the same way and differs only in the clip.
            SoundManager.Instance.PlayOneShotFX(touch, 1f, 0f);
        }
    }

    public void PlayBanTouch()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(banTouch, 1f, 0f);
        }
    }

    public void PlayCorrect()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(correct, 1f, 0f);
        }
    }

    public void PlayIncorrect()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(incorrect, 1f, 0f);
        }
    }

    public void PlayClapping()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(clapping, 1f, 0f);
        }
    }

    public void PlayScore()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(score, 1f, 0f);
        }
    }

    public void PlayShield()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(shield, 1f, 0f);
        }
    }
}
