/*
 * Gives challenge-mode code one place to play its music and sound effects, each public method
 * handing a clip set on this component to the shared SoundManager. Every method first checks
 * SoundManager.Instance and does nothing when it is null, so a scene without a SoundManager stays
 * silent instead of throwing. The music methods call BGMPlay and the effect methods call
 * PlayOneShotFX; none of them keeps any state of its own.
 */
using UnityEngine;

public class ChallengeSoundManager : Singleton<ChallengeSoundManager>
{

    // publicな変数

    /// <summary>
    /// Soundオブジェクトをセットする変数
    /// </summary>
    public UnityEngine.AudioClip gameClearBgm;		// ゲームクリアBGM

    public UnityEngine.AudioClip gameOverBgm;		// ゲームオーバーBGM

    public UnityEngine.AudioClip touch;				// 文字タッチ時の効果音

    public UnityEngine.AudioClip banTouch;			// 文字タッチ禁止時の効果音

    public UnityEngine.AudioClip correct;			// 正解時の効果音

    public UnityEngine.AudioClip incorrect;			// 不正解時の効果音

    public UnityEngine.AudioClip clapping;			// 拍手再生時の効果音

	public UnityEngine.AudioClip score;				// スコア加算時の効果音

	public UnityEngine.AudioClip shield;			// シールド使用時の効果音

    // =================================================== //
    // ========== プレイ中BGM再生メソッド(ここから) ========== //

    /// <summary>
    /// BGMを再生する(通常)
    /// </summary>
    public void PlayBGM()
    {
        if (SoundManager.Instance != null)
        {
            // This overload takes no clip from this class, unlike the clear and game-over calls,
            // which pass their own clips.
            SoundManager.Instance.BGMPlay(true, true);
        }
    }

    /// <summary>
    /// BGMを再生する(ゲームクリア)
    /// </summary>
    public void GameClearBGM()
    {
        if (SoundManager.Instance != null)
        {
            // The clear track passes true as the second argument, while GameOverBGM passes false;
            // the two calls differ only in the clip and this flag.
            SoundManager.Instance.BGMPlay(gameClearBgm, true);
        }
    }

    /// <summary>
    /// BGMを再生する(ゲームオーバー)
    /// </summary>
    public void GameOverBGM()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.BGMPlay(gameOverBgm, false);
        }
    }
    // ========== プレイ中BGM再生メソッド(ここまで) ========== //
    // =================================================== //

    // =================================================== //
    // ========== プレイ中 SE再生メソッド(ここから) =========== //

    /// <summary>
    /// SE「文字タッチ」
    /// </summary>
    public void PlayTouch()
    {
        if (SoundManager.Instance != null)
        {
            // Every effect method uses this same call with 1f and 0f, so only the clip changes
            // between effects.
            SoundManager.Instance.PlayOneShotFX(touch,1f,0f);
        }
    }

    /// <summary>
    /// SE「文字タッチ禁止」
    /// </summary>
    public void PlayBanTouch()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(banTouch, 1f, 0f);
        }
    }

    /// <summary>
    /// SE「正解」
    /// </summary>
    public void PlayCorrect()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(correct, 1f, 0f);
        }
    }

    /// <summary>
    /// SE「不正解」
    /// </summary>
    public void PlayIncorrect()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayOneShotFX(incorrect, 1f, 0f);
        }
    }

	/// <summary>
	/// SE「拍手」
	/// </summary>
	public void PlayClapping()
	{
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.PlayOneShotFX(clapping, 1f, 0f);
		}
	}

	/// <summary>
	/// SE「スコア」
	/// </summary>
	public void PlayScore()
	{
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.PlayOneShotFX(score, 1f, 0f);
		}
	}

	/// <summary>
	/// SE「シールド」
	/// </summary>
	public void PlayShield()
	{
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.PlayOneShotFX(shield, 1f, 0f);
		}
	}

	// ========== プレイ中 SE再生メソッド(ここまで) =========== //
	// =================================================== //
}
