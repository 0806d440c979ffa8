/*
 * Forwards game sound requests to the shared SoundManager singleton, using the clips assigned to
 * this component's public fields. Each method first checks that the SoundManager instance exists
 * and quietly does nothing if it doesn't, so callers need no check of their own. Music goes
 * through BGMPlay and effects through one-shot playback.
 */
using UnityEngine;

public class OffBeatSoundManager : Singleton<OffBeatSoundManager> {
    /// <summary>
    /// Clips are assigned on the component; any clip left unassigned is passed along as null.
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
    /// <summary>
    /// BGM再生
    /// </summary>
    public void PlayBGM() {
        if (Singleton<SoundManager>.Instance != null) {
            // Unlike the other music methods, this one supplies no clip and passes true for both
            // flags.
            Singleton<SoundManager>.Instance.BGMPlay(true,true);
        }
    }
    public void GameClearBGM() {
        if (Singleton<SoundManager>.Instance != null) {
            Singleton<SoundManager>.Instance.BGMPlay(gameClearBgm);
        }
    }
    public void GameOverBGM() {
        if (Singleton<SoundManager>.Instance != null) {
            // Game-over music passes false as the second argument, while clear music uses the
            // overload with the clip alone.
            Singleton<SoundManager>.Instance.BGMPlay(gameOverBgm, false);
        }
    }
    /// <summary>
    /// touch再生
    /// </summary>
    public void PlayTouch() {
        if (Singleton<SoundManager>.Instance != null) {
            // Each effect method differs only in which clip field it plays.
            Singleton<SoundManager>.Instance.PlayOneShotFX(touch);
        }
    }
    public void PlayBanTouch() {
        if (Singleton<SoundManager>.Instance != null) {
            Singleton<SoundManager>.Instance.PlayOneShotFX(banTouch);
        }
    }
    public void PlayCorrect() {
        if (Singleton<SoundManager>.Instance != null) {
            Singleton<SoundManager>.Instance.PlayOneShotFX(correct);
        }
    }
    public void PlayIncorrect() {
        if (Singleton<SoundManager>.Instance != null) {
            Singleton<SoundManager>.Instance.PlayOneShotFX(incorrect);
        }
    }
    public void PlayClapping() {
        if (Singleton<SoundManager>.Instance != null) {
            Singleton<SoundManager>.Instance.PlayOneShotFX(clapping);
        }
    }
    public void PlayScore() {
        if (Singleton<SoundManager>.Instance != null) {
            Singleton<SoundManager>.Instance.PlayOneShotFX(score);
        }
    }
    public void PlayShield() {
        if (Singleton<SoundManager>.Instance != null) {
            Singleton<SoundManager>.Instance.PlayOneShotFX(shield);
        }
    }
}
