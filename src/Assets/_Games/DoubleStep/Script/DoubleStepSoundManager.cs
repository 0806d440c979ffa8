/*
 * Forwards music and sound-effect requests to the shared SoundManager singleton, using clips held
 * in public fields. Each method does nothing when no SoundManager instance exists.
 */
using UnityEngine;

public class DoubleStepSoundManager : Singleton<DoubleStepSoundManager> {
	
	/// <summary>
	/// No method checks these clips for null before passing them on.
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
	/// Unlike the next two methods, this passes no clip of its own, only two flags to the
	/// SoundManager overload.
	/// </summary>
	public void PlayBGM()		{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.BGMPlay (true, true);}}
	public void GameClearBGM()	{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.BGMPlay (gameClearBgm, true);}}
	/// <summary>
	/// Differs from the clear music only in passing false rather than true as the second argument.
	/// </summary>
	public void GameOverBGM()	{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.BGMPlay (gameOverBgm, false);}}

	/// <summary>
	/// Every effect below uses the same 1f and 0f arguments, so they differ only in which clip is
	/// played.
	/// </summary>
	public void PlayTouch()		{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.PlayOneShotFX (touch, 1f, 0f);}}
	public void PlayBanTouch()	{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.PlayOneShotFX (banTouch, 1f, 0f);}}
	public void PlayCorrect()	{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.PlayOneShotFX (correct, 1f, 0f);}}
	public void PlayIncorrect(){if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.PlayOneShotFX (incorrect, 1f, 0f);}}
	public void PlayClapping()	{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.PlayOneShotFX (clapping, 1f, 0f);}}
	public void PlayScore()		{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.PlayOneShotFX (score, 1f, 0f);}}
	public void PlayShield()	{if (Singleton<SoundManager>.Instance != null) {Singleton<SoundManager>.Instance.PlayOneShotFX (shield, 1f, 0f);}}
}
