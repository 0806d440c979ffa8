/*
 * Plays the tutorial's music and sound effects by passing the clips assigned to its public fields
 * to the shared SoundManager instance. Each public method first checks that SoundManager.Instance
 * exists and otherwise does nothing, so calls made without a sound manager are quietly ignored.
 */
using UnityEngine;
using DG;

public class TutorialSoundManager : Singleton<TutorialSoundManager> {
	public AudioClip gameClearBgm; // ゲームクリア時のBGM
	
	public AudioClip gameOverBgm; // ゲームオーバー時のBGM
	
	public AudioClip touch; // タッチ時のSE
	public AudioClip banTouch; // クリック禁止時のSE
	public AudioClip correct; // 正解時のSE
	public AudioClip incorrect; // 不正解時のSE
	public AudioClip clapping; // 拍手時のSE
	public AudioClip score; // スコア加算時のSE
	public AudioClip clearFX; // ステージクリア時のSE
	public AudioClip allDestoryFX; // 全ブロック破壊時のSE
	
	//BGM再生
	public void PlayBGM() 
    {
		// Every method below uses this guard: when no SoundManager instance exists, the request is
		// dropped instead of throwing.
		if( SoundManager.Instance != null ) 
        {
			SoundManager.Instance.BGMPlay( false , true );
		}
	}

	//ゲームクリア時のBGM
	public void GameClearBGM() 
    {
		if( SoundManager.Instance != null ) 
        {
			SoundManager.Instance.BGMPlay( gameClearBgm , true );
		}
	}
	
	//ゲームオーバー時のBGM
	public void GameOverBGM() 
    {
		if( SoundManager.Instance != null ) 
        {
			// Unlike GameClearBGM, this passes false as the second argument.
			SoundManager.Instance.BGMPlay( gameOverBgm , false );
		}
	}
	
	//タッチ時のSE
	public void PlayTouch() 
    {
		if( SoundManager.Instance != null ) 
        {
			SoundManager.Instance.PlayOneShotFX( touch );
		}
	}
	
	//クリック禁止時のSE
	public void PlayBanTouch() 
    {
		if( SoundManager.Instance != null ) 
        {
			SoundManager.Instance.PlayOneShotFX( banTouch );
		}
	}
	
	//正解時のSE
	public void PlayCorrect() 
    {
		if( SoundManager.Instance != null ) 
        {
			SoundManager.Instance.PlayOneShotFX( correct );
		}
	}
	
	//不正解時のSE
	public void PlayIncorrect() 
    {
		if( SoundManager.Instance != null ) 
        {
			SoundManager.Instance.PlayOneShotFX( incorrect );
		}
	}
	
	//拍手時のSE
	public void PlayClapping() 
    {
		if( SoundManager.Instance != null ) 
        {
			SoundManager.Instance.PlayOneShotFX( clapping );
		}
	}

	//スコア加算時のSE
	public void PlayScore() 
    {
		if( SoundManager.Instance != null ) 
        {
			SoundManager.Instance.PlayOneShotFX( score );
		}
	}

	//ステージクリア時のSE
	public void Clear() 
    {
        if (SoundManager.Instance != null)
        {
            // Both calls use four times the clear clip's length, so a 0.5-second clip gives 2
            // seconds. clearFX must be assigned because its length is read directly.
            SoundManager.Instance.PlayTermFX(clearFX, clearFX.length * 4);
            SoundManager.Instance.PlayOneShotFX(allDestoryFX, 1, clearFX.length * 4);
		}
	}
}
