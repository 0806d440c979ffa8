/*
 * Holds this scene's inspector-assigned clips and plays them through the shared SoundManager.
 * Every method first checks that SoundManager.Instance exists, so with no SoundManager loaded each
 * call does nothing. Stage music and the clear and game-over themes go through BGMPlay. Touch,
 * answer, score and shield sounds are played as one-shot effects.
 */
using UnityEngine;

public class GameSoundManager : Singleton<GameSoundManager>
{
    public AudioClip gameClearBgm;
    public AudioClip gameOverBgm;
    public AudioClip touch;
    public AudioClip banTouch;
    public AudioClip correct;
    public AudioClip incorrect;
    public AudioClip clapping;
    public AudioClip score;
    public AudioClip shield;
    public AudioClip clearFX;
    public AudioClip allDestoryFX;

    //스테이지 BGM 재생 (반복하지 않음: 곡이 끝나면 스테이지 클리어)
    public void PlayBGM()
    {
        if (SoundManager.Instance != null)
        {
            // Passes no clip, only two flags. The second flag is false here, where the
            // sudden-death sound helper passes true.
            SoundManager.Instance.BGMPlay(true, false);
        }
    }

    public void GameClearBGM()
    {
        if (SoundManager.Instance != null)
        {
            // The clear and game-over themes differ only in their clip and in the second argument,
            // which is true here and false for game over.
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

    //스테이지 클리어 효과음
    public void Clear()
    {
        if (SoundManager.Instance != null)
        {
            // Both calls get the same duration, four times the clear clip's length, so a 0.5 s
            // clip gives 2 s. clearFX has to be assigned because its length is read before either
            // call.
            SoundManager.Instance.PlayTermFX(clearFX, clearFX.length * 4);
            SoundManager.Instance.PlayOneShotFX(allDestoryFX, 1, clearFX.length * 4);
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

    public void PlayClapping()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(clapping);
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
