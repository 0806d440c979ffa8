/*
 * Selects the background track for the arcade select screen and stores it in ObscuredPrefs under
 * "SelectBGM". After each change it writes the track's localized name and BPM into
 * ArcadeSelectManager's bgmInfoText. Start restores the saved choice or a default, and PrevBGM and
 * NextBGM step through the choices. Each path ends in BGMInit, which replays the music from
 * SoundManager.selectedBGM.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class ArcadeSelectSoundManager : Singleton<ArcadeSelectSoundManager>
{
    private void Start()
    {
        AudioSetting();
    }

    private void AudioSetting()
    {
        if (ObscuredPrefs.HasKey("SelectBGM"))
        {
            Singleton<SoundManager>.Instance.selectedBGM = ObscuredPrefs.GetInt("SelectBGM");
        }
        else
        {
            // When no key is saved, the selection defaults to 13 and that default is saved at
            // once.
            Singleton<SoundManager>.Instance.selectedBGM = 13;
            ObscuredPrefs.SetInt("SelectBGM", 13);
        }

        BGMInit();
    }

    private void BGMInit()
    {
        Singleton<SoundManager>.Instance.BGMPlay(false, true);

        // The name is looked up in StringManager.stringList by the track's name key, then by the
        // app's country index.
        Singleton<ArcadeSelectManager>.Instance.bgmInfoText.text = string.Format("{0} - {1} BPM",
           Singleton<StringManager>.Instance.stringList[Singleton<SoundManager>.Instance.GetBGMInfo().name][(int)Singleton<AppInfomation>.Instance.countryIndex],
           Singleton<SoundManager>.Instance.GetBGMInfo().BPM);
    }

    public void PrevBGM()
    {
        // Backward cycle. 13 goes to the user's max stage, a positive value steps down by one, and
        // 0 wraps to 13. With max stage 5 the order is 13, 5, 4, 3, 2, 1, 0, 13.
        if (Singleton<SoundManager>.Instance.selectedBGM == 13)
        {
            Singleton<SoundManager>.Instance.selectedBGM = Singleton<User>.Instance.GetMaxStage();
            ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        else if (Singleton<SoundManager>.Instance.selectedBGM > 0)
        {
            Singleton<SoundManager>.Instance.selectedBGM--;
            ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        else if (Singleton<SoundManager>.Instance.selectedBGM == 0)
        {
            Singleton<SoundManager>.Instance.selectedBGM = 13;
            ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }

        BGMInit();
    }

    public void NextBGM()
    {
        // Forward cycle. Below both 13 and the max stage it steps up, at the max stage it jumps to
        // 13, and 13 wraps to 0. With max stage 5, a value of 7 matches no branch and stays.
        if (Singleton<SoundManager>.Instance.selectedBGM < 13 && Singleton<SoundManager>.Instance.selectedBGM < Singleton<User>.Instance.GetMaxStage())
        {
            Singleton<SoundManager>.Instance.selectedBGM++;
            ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        else if (Singleton<SoundManager>.Instance.selectedBGM == Singleton<User>.Instance.GetMaxStage())
        {
            Singleton<SoundManager>.Instance.selectedBGM = 13;
            ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        else if (Singleton<SoundManager>.Instance.selectedBGM == 13)
        {
            Singleton<SoundManager>.Instance.selectedBGM = 0;
            ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }

        BGMInit();
    }
}
