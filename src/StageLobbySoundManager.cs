/// <summary>
/// Starts the lobby music in Start through SoundManager.BGMPlay(false, true), and skips it when no
/// SoundManager instance exists.
/// </summary>
public class StageLobbySoundManager : Singleton<StageLobbySoundManager>
{
    private void Start()
    {
        AudioSetting();
    }

    private void AudioSetting()
    {
        PlayBGM();
    }

    public void PlayBGM()
    {
        if (Singleton<SoundManager>.Instance != null)
        {
            Singleton<SoundManager>.Instance.BGMPlay(false, true);
        }
    }
}
