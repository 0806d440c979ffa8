/*
 * Starts the lobby background music on load through SoundManager.BGMPlay(false, true), doing
 * nothing when no SoundManager exists.
 */
using UnityEngine;

public class NoMercyLobbySoundManager : Singleton<NoMercyLobbySoundManager>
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
		if(Singleton<SoundManager>.Instance != null)
		{
		    Singleton<SoundManager>.Instance.BGMPlay(false, true);
		}
	}
}
